/*
 * Runs a timed basketball shooting round inside a booth model, with all state held in static
 * fields so only one round runs at a time. Start places and freezes the player, spawns four
 * physics balls on the tray and begins a three-second countdown. Update then moves through
 * Countdown, Playing and Over back to Off, puts the next tray ball in hand, shoots on click and
 * ends the round at the time limit or on X. FixedUpdate watches every ball not in hand for impact
 * sounds, downward passes through the rim that score, and balls that escape or stall, which it
 * puts back on the tray. Draw paints the HUD from the same fields, and Stop destroys the balls and
 * gives back movement and equipping.
 */
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.PlayerScripts;
using UnityEngine;
using UnityEngine.Rendering;

namespace OpenForBusinessMod.Hoop;

/// <summary>
/// Hoop Heat: a timed basketball shooting game played in a built-in booth.
/// The next ball is taken from the tray automatically; click to shoot with the power meter.
/// Score is recorded when a ball actually goes through the net. 60 seconds,
/// three points a basket in the final ten, a ticket per two points.
/// </summary>
internal static class HoopGame
{
    /// <summary>
    /// Length of the Playing phase in seconds. Score and Draw treat the last HeatSeconds of it as
    /// heat time, so with 60 and 10 any basket after 50 s of play is worth 3.
    /// </summary>
    public const float GameSeconds = 60f;
    public const float HeatSeconds = 10f;
    /// <summary>
    /// Rim ring radius and ball radius in machine-local metres. RimR places the rim colliders and
    /// sets the clank band, and BallR is both the sphere collider radius and the length of each rim
    /// segment.
    /// </summary>
    public const float RimR = 0.21f;
    public const float BallR = 0.09f;

    /// <summary>Loads a model by file name.</summary>
    public static System.Func<string, GameObject> Loader;

    /// <summary>Best score so far.</summary>
    public static int High;
    /// <summary>
    /// Grows across rounds; End adds at least one ticket per round and is never reset here.
    /// </summary>
    public static int TotalTickets;

    /// <summary>
    /// Off is idle, Countdown lasts 3 s, Playing lasts GameSeconds, and Over shows the result for 4
    /// s before Stop returns to Off.
    /// </summary>
    private enum St { Off, Countdown, Playing, Over }
    private static St _st = St.Off;
    private static Transform _m;
    /// <summary>
    /// _t0 first marks the countdown start and is reset to the moment Playing begins. _heldAt is
    /// when the current ball came into hand and drives both Meter and the hand glide. _lastShot
    /// enforces the 0.25 s gap between shots.
    /// </summary>
    private static float _t0, _overAt, _heldAt, _lastShot;
    private static int _score, _baskets, _shots, _lastPoints;
    private static System.Action<int, int> _onEnd;
    private static string _title = "HOOP HEAT";

    /// <summary>
    /// Starting far in the past makes the pop text's age large, so nothing shows before the first
    /// basket.
    /// </summary>
    private static float _popAt = -10f;
    private static string _pop = "";
    /// <summary>
    /// Last countdown number that beeped, so each of 3, 2, 1 beeps only once.
    /// </summary>
    private static int _lastBeep;
    private static int _endTickets;
    /// <summary>
    /// End copies its ticket count and high-score result here for the Over panel to read.
    /// </summary>
    private static bool _endBest;

    // Geometry in machine-local space: +Z is the back wall the hoop is on, and
    // the cabinet front (where the player stands) is -Z.
    public static readonly Vector3 Rim = new Vector3(0f, 2.08f, 2.60f);
    /// <summary>
    /// Where Start teleports the player, 0.45 m in front of the machine origin. TraySpot is where
    /// balls spawn and are put back.
    /// </summary>
    public static readonly Vector3 Stand = new Vector3(0f, 0f, -0.45f);
    private static readonly Vector3 TraySpot = new Vector3(0f, 1f, 0.36f);

    /// <summary>
    /// True during Countdown and Over as well as Playing; Start uses it to refuse a second round.
    /// </summary>
    public static bool Playing => _st != St.Off;

    public static string State() =>
        $"st={_st} score={_score} baskets={_baskets}/{_shots} high={High} tickets={TotalTickets} held={_held != null} meter={Meter:0.00}";

    /// <summary>Dev-only: shoot the ball already in hand at the given meter value.</summary>
    public static string DevShot(float meter)
    {
        if (_held == null) return "no ball in hand";
        // Backdates the pickup time so Meter returns the requested value: Meter is
        // PingPong(elapsed × 1.8, 1), so an elapsed time of meter / 1.8 gives meter back. For
        // example, 0.5 means 0.278 s ago.
        _heldAt = Time.time - meter / 1.8f;
        Shoot();
        return $"shot at {meter}";
    }

    /// <summary>
    /// Created once in MakeBalls and shared by every ball in every round.
    /// </summary>
    private static PhysicMaterial _bouncy;

    /// <summary>
    /// Adds child box colliders named hp_ in machine-local space, laid out to match Rim, Stand and
    /// TraySpot, so the thrown balls have a deck, walls, backboard and rim to hit.
    /// </summary>
    public static void AddColliders(GameObject go)
    {
        // Makes one child object with a box collider of size s, at local position l and Euler
        // rotation euler.
        void Box(string n, Vector3 l, Vector3 s, Vector3 euler)
        {
            var g = new GameObject("hp_" + n);
            g.transform.SetParent(go.transform, false);
            g.transform.localPosition = l;
            g.transform.localRotation = Quaternion.Euler(euler);
            g.AddComponent<BoxCollider>().size = s;
        }
        // The ramp is tilted 7 degrees about X. A ball that comes to rest on it beyond z 0.75 is
        // sent back to the tray by FixedUpdate.
        Box("Base", new Vector3(0f, 0.41f, 1.45f), new Vector3(1.24f, 0.82f, 2.90f), Vector3.zero);
        Box("Ramp", new Vector3(0f, 0.99f, 1.65f), new Vector3(1.12f, 0.04f, 2.55f), new Vector3(-7f, 0f, 0f));
        Box("Tray", new Vector3(0f, 0.86f, 0.34f), new Vector3(1.00f, 0.08f, 0.32f), Vector3.zero);
        Box("TrayLip", new Vector3(0f, 0.92f, 0.17f), new Vector3(1.04f, 0.16f, 0.04f), Vector3.zero);

        Box("Panel", new Vector3(0f, 0.85f, 0.08f), new Vector3(1.24f, 0.12f, 0.20f), Vector3.zero);
        // Side walls at x ±0.6 keep balls inside. FixedUpdate counts a ball as lost once it passes
        // x ±0.8.
        Box("NetL", new Vector3(-0.6f, 1.85f, 1.6f), new Vector3(0.04f, 2.1f, 2.6f), Vector3.zero);
        Box("NetR", new Vector3(0.6f, 1.85f, 1.6f), new Vector3(0.04f, 2.1f, 2.6f), Vector3.zero);
        Box("Back", new Vector3(0f, 1.42f, 2.95f), new Vector3(1.24f, 1.2f, 0.06f), Vector3.zero);
        Box("Board", new Vector3(0f, 2.32f, 2.88f), new Vector3(1.05f, 0.72f, 0.04f), Vector3.zero);
        Box("Score", new Vector3(0f, 3.10f, 2.92f), new Vector3(1.30f, 0.70f, 0.20f), Vector3.zero);
        Box("Roof", new Vector3(0f, 3.30f, 1.60f), new Vector3(1.24f, 0.05f, 2.6f), Vector3.zero);
        // Arm reaching out from the back wall to the rim.
        Box("Bracket", new Vector3(0f, 2.07f, 2.74f), new Vector3(0.12f, 0.03f, 0.27f), Vector3.zero);

        // Rim as 16 segments so balls bounce rather than slide.
        for (int i = 0; i < 16; i++)
        {
            // Segment i sits at angle a on a circle of radius RimR around Rim. A yaw of −a turns
            // its long local Z axis along the tangent. Segments are 2π·0.21/16 ≈ 0.082 m apart,
            // and each is 0.09 m long, so neighbours overlap and close the ring.
            float a = i / 16f * Mathf.PI * 2f;
            Vector3 p = Rim + new Vector3(Mathf.Cos(a) * RimR, 0f, Mathf.Sin(a) * RimR);
            Box($"Rim{i}", p, new Vector3(0.024f, 0.024f, BallR), new Vector3(0f, -a * Mathf.Rad2Deg, 0f));
        }
        Digits.Build(go);
    }

    /// <summary>
    /// Does nothing while a round is active or when no machine is given. _m must be set before
    /// MakeBalls and the Digits calls, because both place things through it.
    /// </summary>
    public static void Start(Transform machine, string title, System.Action<int, int> onEnd)
    {
        if (Playing || machine == null) return;
        _m = machine;
        _title = title;
        _onEnd = onEnd;
        _score = _baskets = _shots = 0;
        _st = St.Countdown;
        _t0 = Time.time;
        _pop = "";
        _lastBeep = 0;

        // Teleports the player to Stand facing the machine's forward direction, which points
        // toward the hoop, then locks movement, aims the camera and turns off equipping. Any
        // exception is swallowed so the balls and displays are still set up.
        var player = Player.Local;
        try
        {
            var pm = PlayerSingleton<PlayerMovement>.Instance;
            var pos = _m.TransformPoint(Stand);
            var rot = Quaternion.LookRotation(_m.forward, Vector3.up);
            pm?.Teleport(pos, rot, true);
            if (pm != null) pm.CanMove = false;
            if (player != null) player.transform.rotation = rot;
            var cam = PlayerSingleton<PlayerCamera>.Instance;
            // Aim a quarter metre below the rim.
            cam?.LookAt(_m.TransformPoint(Rim + new Vector3(0f, -0.25f, 0f)), 0.25f);
            var inv = PlayerSingleton<PlayerInventory>.Instance;
            inv?.SetEquippingEnabled(false);
        }
        catch { }

        // Loader must already be assigned, since MakeBalls calls it for every ball.
        MakeBalls();
        Digits.Show(_m.gameObject, "Score", 0);
        Digits.Show(_m.gameObject, "Time", (int)GameSeconds);
        Digits.Show(_m.gameObject, "High", High);
        HoopSound.Play(HoopSound.Beep, _m.TransformPoint(Rim), 0.3f);
    }

    /// <summary>
    /// Safe to call more than once. Update calls it when the machine disappears and 4 s into Over.
    /// </summary>
    public static void Stop()
    {
        if (_st == St.Off) return;
        _st = St.Off;
        // Destroys every ball and clears the hand, so the next Start spawns a fresh set.
        foreach (var b in Balls)
            if (b.Go != null) Object.Destroy(b.Go);
        Balls.Clear();
        _held = null;
        try
        {
            var pm = PlayerSingleton<PlayerMovement>.Instance;
            if (pm != null) pm.CanMove = true;
            PlayerSingleton<PlayerInventory>.Instance?.SetEquippingEnabled(true);
        }
        catch { }
    }

    /// <summary>
    /// Per-ball tracking shared by Update, FixedUpdate, HoldNext and Shoot.
    /// </summary>
    private sealed class Ball
    {
        public GameObject Go;
        public Rigidbody Rb;
        /// <summary>
        /// Held means the ball is kinematic and posed at the hand. Flying lasts from Shoot until
        /// the ball is back on the tray. Scored stops one shot from counting twice.
        /// </summary>
        public bool Held, Flying, Scored;
        /// <summary>
        /// LastY is the previous local height, used to detect a pass through the rim plane. LastV
        /// is the previous velocity, used to detect impacts.
        /// </summary>
        public float LastY, ShotAt;
        public Vector3 LastV;
        /// <summary>
        /// A value of −1 means the ball is not currently lost or stalled.
        /// </summary>
        public float StuckSince = -1f;
    }
    private static readonly System.Collections.Generic.List<Ball> Balls = new System.Collections.Generic.List<Ball>();
    private static Ball _held;

    /// <summary>
    /// Spawns four balls through Loader, spaced 0.2 m apart from x −0.3 to 0.3 along the tray and
    /// 0.05 m above it.
    /// </summary>
    private static void MakeBalls()
    {
        if (_bouncy == null)
        {
            _bouncy = new PhysicMaterial("hp_ball")
            {
                bounciness = 0.62f,
                dynamicFriction = 0.45f,
                staticFriction = 0.5f,
                bounceCombine = PhysicMaterialCombine.Average,
            };
        }
        for (int i = 0; i < 4; i++)
        {
            var go = Loader("AB_Ball.glb");
            go.name = "hp_Ball";
            foreach (var r in go.GetComponentsInChildren<Renderer>(true))
            {
                r.shadowCastingMode = ShadowCastingMode.On;
                // Tone bright orange materials down to a match-ball colour.
                foreach (var m in r.sharedMaterials)
                {
                    // Only materials whose red is above 0.5 and green above 0.3 are recoloured.
                    // These are sharedMaterials, so other renderers that use the same materials
                    // change too.
                    if (m != null && m.color.r > 0.5f && m.color.g > 0.3f)
                    {
                        var col = new Color(0.78f, 0.27f, 0.05f);
                        m.color = col;
                        if (m.HasProperty("_BaseColor")) m.SetColor("_BaseColor", col);
                    }
                }
            }
            var sphere = go.AddComponent<SphereCollider>();
            sphere.radius = BallR;
            sphere.material = _bouncy;
            var rb = go.AddComponent<Rigidbody>();
            rb.mass = 0.6f;                 // ~0.62 kg regulation
            rb.drag = 0.02f;
            rb.angularDrag = 0.3f;
            rb.interpolation = RigidbodyInterpolation.Interpolate;
            // Continuous detection keeps a fast ball from passing through the thin 0.024 m rim
            // segments in one step.
            rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            go.transform.position = _m.TransformPoint(TraySpot + new Vector3(-0.3f + i * 0.2f, 0.05f, 0f));
            Balls.Add(new Ball { Go = go, Rb = rb });
        }
    }

    public static void Update()
    {
        if (_st == St.Off) { return; }
        // The machine was destroyed, so end everything rather than reference it.
        if (_m == null) { Stop(); return; }

        try
        {
            // Movement is locked again every frame in case something else has turned it back on.
            var pm = PlayerSingleton<PlayerMovement>.Instance;
            if (pm != null && pm.CanMove) pm.CanMove = false;
        }
        catch { }

        float now = Time.time;
        switch (_st)
        {
            case St.Countdown:
            {
                // left runs from 3 down to 0, and its ceiling gives the number shown. For example,
                // left = 2.4 gives 3, so 3, 2 and 1 each beep once.
                float left = 3f - (now - _t0);
                int n = Mathf.CeilToInt(left);
                if (n != _lastBeep && n > 0) { _lastBeep = n; HoopSound.Play(HoopSound.Beep, Cam().position, 0.25f); }
                // Resetting _t0 here makes the 60 s count from GO, not from the start of the
                // countdown.
                if (left <= 0f) { _st = St.Playing; _t0 = now; HoopSound.Play(HoopSound.Go, Cam().position, 0.3f); }
                // Picking up during the countdown means a ball is already in hand when play
                // begins.
                HoldNext();
                break;
            }
            case St.Playing:
            {
                float left = GameSeconds - (now - _t0);
                Digits.Show(_m.gameObject, "Time", Mathf.Max(0, Mathf.CeilToInt(left)));
                HoldNext();
                // Click with the cursor locked to shoot. Cursor.visible turns
                // true when another HUD opens, and we skip then so one click
                // cannot both put a dialog away and throw a shot.
                if (!Cursor.visible && FybCommon.Keys.MouseDown(0) && _held != null && now - _lastShot > 0.25f) Shoot();
                // When time runs out, End moves to Over. Balls still in the air after this cannot
                // score.
                if (left <= 0f) End();
                break;
            }
            case St.Over:
                // The result panel stays up for 4 s.
                if (now - _overAt > 4f) Stop();
                break;
        }
        // Over is excluded so pressing X during the result screen cannot run End again and pay
        // tickets twice.
        if (_st != St.Off && FybCommon.FortifyApi.KeyDown(KeyCode.X) && _st != St.Over) End();
        PoseHeld();
    }

    /// <summary>
    /// Runs per physics step over balls not in hand, sharing the Ball fields with Shoot and
    /// HoldNext.
    /// </summary>
    public static void FixedUpdate()
    {
        if (_st == St.Off || _m == null) return;
        foreach (var b in Balls)
        {
            if (b.Go == null || b.Held) continue;
            var p = b.Go.transform.position;
            var v = b.Rb.velocity;
            // A velocity change above 2.2 m/s in one step counts as an impact. Within 0.15 m of
            // rim height and 0.14 m of the ring it plays a clank. Behind z 2.75 and above 1.9 m it
            // plays the board sound. Anything else bounces at a volume of change / 8 × 0.25, so a
            // 4 m/s change gives 0.125, capped at 0.25.
            if ((v - b.LastV).magnitude > 2.2f)
            {
                var mp = _m.InverseTransformPoint(p);
                var flat = new Vector2(mp.x - Rim.x, mp.z - Rim.z);
                if (Mathf.Abs(mp.y - Rim.y) < 0.15f && Mathf.Abs(flat.magnitude - RimR) < 0.14f)
                    HoopSound.Play(HoopSound.Clank, p, 0.35f);
                else if (mp.z > 2.75f && mp.y > 1.9f)
                    HoopSound.Play(HoopSound.Board, p, 0.4f);
                else
                    HoopSound.Play(HoopSound.Bounce, p, Mathf.Clamp01((v - b.LastV).magnitude / 8f) * 0.25f);
            }
            b.LastV = v;
            // Score on a crossing through the hoop plane moving down, inside the ring, while the
            // round runs: a ball still in the air when it ends scores nothing.
            var local = _m.InverseTransformPoint(p);
            // A basket needs a falling ball whose local height crossed from above rim height to at
            // or below it during this step, horizontally within 0.1785 m (0.85 × RimR) of the rim
            // centre. Only shots in flight during Playing count.
            if (_st == St.Playing && b.Flying && !b.Scored)
            {
                var d = new Vector3(local.x - Rim.x, 0f, local.z - Rim.z);
                if (b.LastY > Rim.y && local.y <= Rim.y && v.y < 0f && d.magnitude < 0.1785f)
                {
                    b.Scored = true;
                    Score(p);
                }
            }
            // LastY updates every step, so each crossing is judged between consecutive steps. The
            // 0.6 s wait on the next test gives a fresh shot time to leave the front zone before
            // it can be marked as landed.
            b.LastY = local.y;
            // A shot that has come back down to the tray is no longer in flight.
            if (b.Flying && local.z < 0.75f && local.y < 1.25f && Time.time - b.ShotAt > 0.6f) b.Flying = false;
            // A ball that leaves the booth, or sits still on the deck, is
            // returned to the tray.
            bool lost = Mathf.Abs(local.x) > 0.8f || local.z < -0.6f || local.z > 3.2f || local.y < 0.3f || local.y > 4f;
            // Lost means outside the booth bounds, which sit past the walls, deck and roof. Stuck
            // means nearly still (speed below about 0.22 m/s) beyond the tray at z 0.75.
            bool stuck = v.sqrMagnitude < 0.05f && local.z > 0.75f;
            if (lost || stuck)
            {
                // A lost ball returns at once, but a stuck one returns only after 1.2 s of
                // continuous stillness. StuckSince holds when that began.
                if (b.StuckSince < 0f) b.StuckSince = Time.time;
                if (lost || Time.time - b.StuckSince > 1.2f)
                {
                    // The ball goes back at a random x within ±0.3 m, 0.1 m above TraySpot, and is
                    // no longer in flight.
                    b.Rb.velocity = Vector3.zero;
                    b.Go.transform.position = _m.TransformPoint(TraySpot + new Vector3(Random.Range(-0.3f, 0.3f), 0.1f, 0f));
                    b.Flying = false;
                    b.StuckSince = -1f;
                }
            }
            else b.StuckSince = -1f;
        }
    }

    /// <summary>
    /// Falls back to the machine transform when there is no main camera, so positions and sounds
    /// still have a reference.
    /// </summary>
    private static Transform Cam()
    {
        var c = Camera.main;
        return c != null ? c.transform : _m;
    }

    // ---- throwing mechanic ----------------------------------------------

    private static void HoldNext()
    {
        // Only one ball is in hand at a time.
        if (_held != null) return;
        // Next ball nearest the middle of the tray that is not in hand or in play.
        Ball best = null;
        // The starting distance of 9 is larger than any x offset inside the booth, so any eligible
        // ball beats it.
        float bestD = 9f;
        foreach (var b in Balls)
        {
            if (b.Go == null || b.Held || b.Flying) continue;
            var l = _m.InverseTransformPoint(b.Go.transform.position);
            // Only balls in the front tray region qualify, and of those the one with the smallest
            // |x| wins. If none is there, the hand stays empty and clicks do nothing.
            if (l.z >= 0.75f || l.y >= 1.4f) continue;   // only once it has been delivered
            float d = Mathf.Abs(l.x);
            if (d < bestD) { bestD = d; best = b; }
        }
        if (best == null) return;
        _held = best;
        best.Held = true;
        best.Scored = false;
        // Kinematic so PoseHeld can move the ball without physics. Resetting _heldAt restarts the
        // meter at 0.
        best.Rb.isKinematic = true;
        _heldAt = Time.time;
    }

    /// <summary>
    /// A point 0.42 m in front of the camera, 0.20 m below it and 0.12 m to its right.
    /// </summary>
    private static Vector3 HandPos()
    {
        var cam = Cam();
        return cam.position + cam.forward * 0.42f - cam.up * 0.20f + cam.right * 0.12f;
    }

    private static void PoseHeld()
    {
        if (_held?.Go == null) return;
        // t rises from 0 to 1 over 0.15 s after pickup, so the ball glides up from the tray and
        // then tracks the hand exactly.
        float t = Mathf.Clamp01((Time.time - _heldAt) / 0.15f);
        _held.Go.transform.position = Vector3.Lerp(_held.Go.transform.position, HandPos(), t);
    }

    /// <summary>
    /// Sweeps from 0 to 1 in about 0.556 s and back. For example, 0.7 s after pickup gives 1.26,
    /// which folds back to 0.74.
    /// </summary>
    public static float Meter => Mathf.PingPong((Time.time - _heldAt) * 1.8f, 1f);

    /// <summary>
    /// Releases the held ball from the hand with a velocity worked out from the distance to the rim
    /// and the meter value.
    /// </summary>
    private static void Shoot()
    {
        var b = _held;
        _held = null;
        // Stamped before anything else so Update's 0.25 s gap applies from this shot.
        _lastShot = Time.time;
        _shots++;
        var from = HandPos();

        // Aim blends where the player is looking with the line to the rim so a
        // shot drifts in rather than needing pixel accuracy.
        var target = _m.TransformPoint(Rim + new Vector3(0f, 0f, 0.02f));
        // The aim point is 0.02 m behind the rim centre.
        var toRim = target - from;
        var flatToRim = new Vector3(toRim.x, 0f, toRim.z);
        var flatLook = Cam().forward; flatLook.y = 0f;
        // The flat direction is 78% toward the rim and 22% toward the player's flat look
        // direction.
        var ray = Vector3.Slerp(flatToRim.normalized, flatLook.normalized, 0.22f).normalized;

        // Speed from ballistics so a release at the middle of the meter arcs
        // through the centre of the rim, with the meter scaling either side of that.
        float dist = flatToRim.magnitude;
        float rise = toRim.y;
        const float angle = 0.9075712f;      // 52 degree release angle
        float cos = Mathf.Cos(angle), sin = Mathf.Sin(angle);
        // Projectile range equation solved for launch speed at a fixed angle: v² = 9.81·dist² /
        // (2·cos²angle·(dist·tan angle − rise)), with dist the horizontal distance to the rim. For
        // example, dist = 2.8 and rise = 0.9 give den ≈ 2.04 and v ≈ 6.15 m/s.
        float den = 2f * cos * cos * (dist * Mathf.Tan(angle) - rise);
        // When den is 0.01 or less, the rim is too high for a 52 degree arc at this distance, so 6
        // m/s is used instead.
        float baseSpeed = den > 0.01f ? Mathf.Sqrt(9.81f * dist * dist / den) : 6f;

        float m = Meter;
        // The meter scales speed from 0.87× to 1.13× of baseSpeed, and 0.5 gives exactly 1.0×.
        // Draw's orange band (0.45 to 0.55) covers 0.987× to 1.013×, and the green band (0.36 to
        // 0.64) covers 0.964× to 1.036×.
        float speed = baseSpeed * (0.87f + 0.26f * m);
        // Splits speed at the fixed angle into a horizontal part along ray and a vertical part.
        var vel = ray * (speed * cos) + Vector3.up * (speed * sin);

        b.Held = false;
        b.Flying = true;
        b.Scored = false;
        b.ShotAt = Time.time;
        b.Rb.isKinematic = false;
        b.Go.transform.position = from;
        b.Rb.velocity = vel;
        // Spins at 8 rad/s about −(up × ray), which is backspin for a ball moving along ray.
        b.Rb.angularVelocity = Vector3.Cross(Vector3.up, ray) * -8f;
        // Seeding LastY and LastV from the release keeps the first physics step from seeing a
        // false crossing or impact left over from the ball's earlier motion.
        b.LastY = _m.InverseTransformPoint(from).y;
        b.LastV = vel;
        HoopSound.Play(HoopSound.Toss, from, 0.18f);
    }

    private static void Score(Vector3 at)
    {
        // Compares time since Playing began with 50 s (GameSeconds − HeatSeconds). _lastPoints and
        // _popAt feed the floating pop text in Draw.
        bool heat = Time.time - _t0 > (GameSeconds - HeatSeconds);
        int pts = heat ? 3 : 2;
        _score += pts;
        _baskets++;
        _lastPoints = pts;
        _pop = heat ? "+3  HEAT!" : "+2";
        _popAt = Time.time;
        Digits.Show(_m.gameObject, "Score", _score);
        HoopSound.Play(HoopSound.Swish, at, 0.4f);
    }

    /// <summary>
    /// Switches to Over, drops the hand, pays tickets, updates the high score and reports to the
    /// callback.
    /// </summary>
    private static void End()
    {
        _st = St.Over;
        _overAt = Time.time;
        _held = null;
        HoopSound.Play(HoopSound.Buzzer, Cam().position, 0.3f);

        // One ticket per two points, rounded down with a minimum of one. A score of 7 gives 3, and
        // 0 gives 1.
        int earn = Mathf.Max(1, _score / 2);
        bool best = _score > High;
        // Only a strictly higher score replaces High.
        if (best) { High = _score; Digits.Show(_m.gameObject, "High", High); }
        TotalTickets += earn;
        _endTickets = earn;
        _endBest = best;
        HoopSound.Play(HoopSound.Tickets, _m.TransformPoint(new Vector3(0.45f, 0.70f, -0.02f)), 0.25f);

        // Exceptions from the callback are swallowed so the round still finishes normally.
        try { _onEnd?.Invoke(_score, earn); } catch { }
    }

    // ---- 2D ---------------------------------------------------------------

    public static string EndNote = "";

    /// <summary>
    /// Draws nothing when idle or when the cursor is visible, which means another HUD is open.
    /// EndNote, if not empty, is appended to the result line.
    /// </summary>
    public static void Draw()
    {
        if (_st == St.Off || Cursor.visible) return;
        float W = Screen.width, H = Screen.height;
        // Sizes scale against a 1080-pixel-high layout. For example, a 1440-pixel-high screen
        // gives s ≈ 1.333.
        float s = H / 1080f;
        var panel = new Color(0.03f, 0.06f, 0.13f, 0.74f);
        var orange = new Color(1f, 0.55f, 0.1f);
        float now = Time.time;

        var band = new Rect(W / 2f - 310f * s, 18f * s, 620f * s, 58f * s);
        FybCommon.Ui.Fill(band, panel);
        FybCommon.Ui.Fill(new Rect(band.x, band.yMax - 2f * s, band.width, 2f * s), orange);
        FybCommon.Ui.Text(new Rect(band.x + 18f * s, band.y, 240f * s, band.height), _title,
            Mathf.RoundToInt(20f * s), orange, TextAnchor.MiddleLeft, true, false);
        // During the countdown the full GameSeconds is shown, and during Over it shows 0.
        float left = _st == St.Playing ? Mathf.Max(0f, GameSeconds - (now - _t0))
                   : _st == St.Countdown ? GameSeconds : 0f;
        // Turns the time text red and enables the heat banner in the last HeatSeconds.
        bool heat = _st == St.Playing && left <= HeatSeconds;
        FybCommon.Ui.Text(new Rect(band.x, band.y, band.width - 18f * s, band.height),
            $"SCORE {_score}    TIME {Mathf.CeilToInt(left)}",
            Mathf.RoundToInt(18f * s), heat ? new Color(1f, 0.45f, 0.30f) : Color.white,
            TextAnchor.MiddleRight, true, false);

        if (_st == St.Countdown)
        {
            int t = Mathf.CeilToInt(3f - (now - _t0));
            Shadow(new Rect(0f, H * 0.30f, W, 140f * s), t > 0 ? t.ToString() : "GO!",
                Mathf.RoundToInt(110f * s), Color.white);
            Shadow(new Rect(0f, H * 0.30f + 130f * s, W, 40f * s), "Click when the meter hits the orange",
                Mathf.RoundToInt(22f * s), new Color(1f, 1f, 1f, 0.9f));
        }

        if (heat && _st == St.Playing)
        {
            // Banner alpha pulses between 0.2 and 1.0.
            float p = 0.6f + 0.4f * Mathf.Sin(now * 8f);
            Shadow(new Rect(0f, 90f * s, W, 40f * s), "HEAT TIME - 3 POINTS A BASKET",
                Mathf.RoundToInt(22f * s), new Color(1f, 0.45f, 0.2f, p));
        }

        float age = now - _popAt;
        if (age < 0.9f && _pop.Length > 0)
        {
            // The pop fades over 0.9 s while it drifts up 60·s pixels per second and shrinks from
            // 90·s to 70·s. A 3-point pop is a deeper orange.
            float a = 1f - age / 0.9f;
            Shadow(new Rect(0f, H * 0.36f - age * 60f * s, W, 90f * s), _pop,
                Mathf.RoundToInt((70f + 20f * a) * s), new Color(1f, _lastPoints == 3 ? 0.55f : 0.85f, 0.2f, a));
        }

        // Shot meter along the bottom while a ball is in hand.
        if (_st == St.Playing && _held != null)
        {
            float w = 420f * s, h = 16f * s;
            var bar = new Rect(W / 2f - w / 2f, H - 190f * s, w, h);
            FybCommon.Ui.Fill(new Rect(bar.x - 4f * s, bar.y - 4f * s, bar.width + 8f * s, bar.height + 8f * s), panel);
            FybCommon.Ui.Fill(bar, new Color(1f, 1f, 1f, 0.16f));
            // The green band spans 0.36 to 0.64 of the bar, and the orange sweet spot spans 0.45
            // to 0.55. These match the speed factors in Shoot.
            FybCommon.Ui.Fill(new Rect(bar.x + w * 0.36f, bar.y, w * 0.28f, h), new Color(0.40f, 0.90f, 0.55f, 0.55f));
            FybCommon.Ui.Fill(new Rect(bar.x + w * 0.45f, bar.y, w * 0.10f, h), orange);
            // The white marker sits at Meter × bar width.
            FybCommon.Ui.Fill(new Rect(bar.x + Meter * w - 2.5f * s, bar.y - 8f * s, 5f * s, h + 16f * s), Color.white);
            FybCommon.Ui.Text(new Rect(bar.x - 90f * s, bar.y - 6f * s, 80f * s, 28f * s), "SHORT",
                Mathf.RoundToInt(12f * s), new Color(1f, 1f, 1f, 0.7f), TextAnchor.MiddleRight, true, false);
            FybCommon.Ui.Text(new Rect(bar.xMax + 10f * s, bar.y - 6f * s, 80f * s, 28f * s), "LONG",
                Mathf.RoundToInt(12f * s), new Color(1f, 1f, 1f, 0.7f), TextAnchor.MiddleLeft, true, false);
        }

        if (_st == St.Over)
        {
            // The result panel fades in over about a third of a second.
            float fade = Mathf.Clamp01((now - _overAt) * 3f);
            var box = new Rect(W / 2f - 300f * s, H * 0.26f, 600f * s, 250f * s);
            FybCommon.Ui.Fill(box, new Color(0.03f, 0.06f, 0.13f, 0.85f * fade));
            FybCommon.Ui.Fill(new Rect(box.x, box.y, box.width, 4f * s), new Color(orange.r, orange.g, orange.b, fade));
            FybCommon.Ui.Text(new Rect(box.x, box.y + 18f * s, box.width, 30f * s), "FINAL SCORE",
                Mathf.RoundToInt(18f * s), new Color(1f, 0.6f, 0.15f, fade), TextAnchor.MiddleCenter, true, true);
            FybCommon.Ui.Text(new Rect(box.x, box.y + 50f * s, box.width, 90f * s), _score.ToString(),
                Mathf.RoundToInt(80f * s), new Color(1f, 1f, 1f, fade), TextAnchor.MiddleCenter, true, true);
            FybCommon.Ui.Text(new Rect(box.x, box.y + 140f * s, box.width, 30f * s),
                $"{_baskets} of {_shots} shots    {_endTickets} tickets",
                Mathf.RoundToInt(20f * s), new Color(1f, 1f, 1f, 0.9f * fade), TextAnchor.MiddleCenter, false, true);
            string note = _endBest ? "NEW HIGH SCORE!" : $"High score {High}";
            if (EndNote.Length > 0) note += "    " + EndNote;
            FybCommon.Ui.Text(new Rect(box.x, box.y + 180f * s, box.width, 40f * s), note,
                Mathf.RoundToInt(22f * s),
                _endBest ? new Color(1f, 0.8f, 0.25f, fade) : new Color(0.75f, 0.8f, 0.9f, fade),
                TextAnchor.MiddleCenter, true, true);
        }

        if (_st == St.Playing)
        {
            FybCommon.Ui.Text(new Rect(28f * s, H - 128f * s, 400f * s, 28f * s),
                "[Click] Shoot    [X] Stop",
                Mathf.RoundToInt(16f * s), new Color(1f, 1f, 1f, 0.85f), TextAnchor.MiddleLeft, true, false);
        }
    }

    /// <summary>
    /// Draws a dark copy of the text 2 px right and 3 px down at 55% of its alpha, then the text
    /// itself on top.
    /// </summary>
    private static void Shadow(Rect r, string t, int size, Color c)
    {
        FybCommon.Ui.Text(new Rect(r.x + 2f, r.y + 3f, r.width, r.height), t, size, new Color(0, 0, 0, c.a * 0.55f), TextAnchor.MiddleCenter, true, false);
        FybCommon.Ui.Text(r, t, size, c, TextAnchor.MiddleCenter, true, false);
    }
}
