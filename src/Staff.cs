using System;
using System.Collections.Generic;
using MelonLoader;
using UnityEngine;
using S1API.Entities;
using Il2CppInterop.Runtime.InteropTypes.Fields;
using FybCommon;
using EldeLio.Compat;

namespace OpenForBusinessMod;

/// <summary>One staffer's look, position, and where they spawn.</summary>
internal sealed class StaffDef
{
    /// <summary>
    /// Venue must equal a Venue.Key, or SlotOf never finds this staffer and Show and Hide do
    /// nothing. Id must start with "ofb_staff_" for IsOurs to match it.
    /// </summary>
    public string Venue, Id, First, Last;
    public float Gender;
    public float Height, Weight; // avatar build
    public Color32 Skin;
    public string Hair, Face, FacialHair, Top, Bottom, Shoes, Hat, Extra;
    public Color HairColor, TopColor, BottomColor, ShoeColor, HatColor, ExtraColor;
    public Vector3 Spawn;
}

/// <summary>
/// The staff are their own NPCs (S1API). While the shop is closed they're put away out of sight,
/// and they only appear when you open it. Shared state lives here; the five StaffNpc
/// classes carry the per-venue slot.
/// </summary>
internal static class Staff
{
    // Dex at the arcade, Gino at the pizzeria. Spawn = where they belong behind the counter.
    internal static readonly StaffDef[] Defs =
    {
        new StaffDef
        {
            // Array order is the slot number. Index i here must match the Slot of the StaffNpc
            // subclass for this person, so reordering entries gives NPCs the wrong look and venue.
            Venue = "arcade", Id = "ofb_staff_dex", First = "Dex", Last = "Navarro",
            Gender = 0f, Height = 0.98f, Weight = 0.35f,
            Skin = new Color32(190, 140, 105, 255), Hair = "Avatar/Hair/Spiky/Spiky", HairColor = new Color(0.08f, 0.06f, 0.05f),
            Face = "Avatar/Layers/Face/Face_SlightSmile",
            Top = "Avatar/Layers/Top/T-Shirt", TopColor = new Color(0.55f, 0.1f, 0.5f),
            Bottom = "Avatar/Layers/Bottom/CargoPants", BottomColor = new Color(0.12f, 0.12f, 0.14f),
            Shoes = "Avatar/Accessories/Feet/Sneakers/Sneakers", ShoeColor = new Color(0.9f, 0.9f, 0.9f),
            Hat = "Avatar/Accessories/Head/Cap/Cap", HatColor = new Color(0.1f, 0.75f, 0.9f),
            Spawn = new Vector3(-44.8f, -3.9f, 134.6f),
        },
        new StaffDef
        {
            Venue = "pizza", Id = "ofb_staff_gino", First = "Gino", Last = "Bauer",
            Gender = 0f, Height = 0.96f, Weight = 0.85f,
            Skin = new Color32(222, 180, 150, 255), Hair = "Avatar/Hair/balding/Balding", HairColor = new Color(0.25f, 0.2f, 0.16f),
            Face = "Avatar/Layers/Face/Face_Smile", FacialHair = "Avatar/Layers/Face/FacialHair_Stubble",
            Top = "Avatar/Layers/Top/Tucked T-Shirt", TopColor = new Color(0.93f, 0.93f, 0.9f),
            Bottom = "Avatar/Layers/Bottom/Jeans", BottomColor = new Color(0.2f, 0.22f, 0.3f),
            Shoes = "Avatar/Accessories/Feet/Sneakers/Sneakers", ShoeColor = new Color(0.1f, 0.1f, 0.1f),
            Hat = "Avatar/Accessories/Head/ChefHat/ChefHat", HatColor = Color.white,
            Extra = "Avatar/Accessories/Waist/Apron/Apron", ExtraColor = new Color(0.1f, 0.4f, 0.15f),
            Spawn = new Vector3(-35f, -3.9f, 143.8f),
        },
        // Darlene at the diner.
        new StaffDef
        {
            Venue = "diner", Id = "ofb_staff_darlene", First = "Darlene", Last = "Pruitt",
            Gender = 1f, Height = 0.95f, Weight = 0.5f,
            Skin = new Color32(232, 196, 170, 255), Hair = "Avatar/Hair/highbun/HighBun", HairColor = new Color(0.72f, 0.45f, 0.2f),
            Face = "Avatar/Layers/Face/Face_SlightSmile",
            Top = "Avatar/Layers/Top/Buttonup", TopColor = new Color(0.4f, 0.75f, 0.75f),
            Bottom = "Avatar/Layers/Bottom/Jeans", BottomColor = new Color(0.15f, 0.15f, 0.18f),
            Shoes = "Avatar/Accessories/Feet/Flats/Flats", ShoeColor = new Color(0.1f, 0.1f, 0.1f),
            Extra = "Avatar/Accessories/Waist/Apron/Apron", ExtraColor = new Color(0.95f, 0.95f, 0.95f),
            Spawn = new Vector3(-8.5f, 0.05f, 33.4f),
        },
        // Earl at the Piss Hut: flannel over-shirt, jeans and boots.
        new StaffDef
        {
            Venue = "pisshut", Id = "ofb_staff_earl", First = "Earl", Last = "Mabry",
            Gender = 0f, Height = 1f, Weight = 0.7f,
            Skin = new Color32(200, 160, 130, 255), Hair = "Avatar/Hair/receding/Receding", HairColor = new Color(0.5f, 0.48f, 0.45f),
            Face = "Avatar/Layers/Face/Face_NeutralPout", FacialHair = "Avatar/Layers/Face/FacialHair_Goatee",
            Top = "Avatar/Layers/Top/FlannelButtonUp", TopColor = new Color(0.55f, 0.15f, 0.1f),
            Bottom = "Avatar/Layers/Bottom/Jeans", BottomColor = new Color(0.22f, 0.25f, 0.35f),
            Shoes = "Avatar/Accessories/Feet/CombatBoots/CombatBoots", ShoeColor = new Color(0.25f, 0.18f, 0.1f),
            Hat = "Avatar/Accessories/Head/Cap/Cap", HatColor = new Color(0.8f, 0.65f, 0.1f),
            Spawn = new Vector3(-42.6f, 0.1f, 50.6f),
        },
        // Bud at the bar, shirt rolled and a vest open over it.
        new StaffDef
        {
            Venue = "bar", Id = "ofb_staff_bud", First = "Bud", Last = "Hollis",
            Gender = 0f, Height = 1.02f, Weight = 0.75f,
            Skin = new Color32(160, 115, 85, 255), Hair = "Avatar/Hair/closebuzzcut/CloseBuzzCut", HairColor = new Color(0.15f, 0.12f, 0.1f),
            Face = "Avatar/Layers/Face/Face_Neutral", FacialHair = "Avatar/Layers/Face/FacialHair_Stubble",
            Top = "Avatar/Layers/Top/RolledButtonUp", TopColor = new Color(0.12f, 0.12f, 0.14f),
            Bottom = "Avatar/Layers/Bottom/Jeans", BottomColor = new Color(0.1f, 0.1f, 0.12f),
            Shoes = "Avatar/Accessories/Feet/DressShoes/DressShoes", ShoeColor = new Color(0.2f, 0.12f, 0.06f),
            Extra = "Avatar/Accessories/Chest/OpenVest/OpenVest", ExtraColor = new Color(0.35f, 0.08f, 0.06f),
            Spawn = new Vector3(-27f, -3.9f, 126.8f),
        },
    };

    // People[slot] is the NPC built in that StaffNpc.OnCreated.
    private static readonly NPC[] People = new NPC[16];
    /// <summary>
    /// Only venues with an entry here get their untracked staffer put away by LateUpdate.
    /// </summary>
    private static readonly Dictionary<string, Vector3> ParkAt = new(); // venue key -> where they go while closed

    /// <summary>
    /// An out-of-range slot is silently dropped. A registered slot beyond Defs.Length has no venue,
    /// so LateUpdate hides that NPC where it stands.
    /// </summary>
    public static void Register(NPC n, int slot) { if (slot >= 0 && slot < People.Length) People[slot] = n; }

    /// <summary>Forget the tracked staffer posts.</summary>
    public static void Reset() => Posts.Clear();

    /// <summary>
    /// Takes the first Def whose Venue equals v.Key. It returns -1 when none does, so Of gives null
    /// and every per-venue call becomes a no-op.
    /// </summary>
    private static int SlotOf(Venue v)
    {
        for (int i = 0; i < Defs.Length; i++) if (Defs[i].Venue == v.Key) return i;
        return -1;
    }
    private static NPC Of(Venue v) { int i = SlotOf(v); return i < 0 ? null : People[i]; }

    /// <summary>
    /// Reaching gameObject on a destroyed native object can throw, so a throw counts as not alive.
    /// </summary>
    public static bool Alive(NPC n) { try { return n != null && n.gameObject != null; } catch { return false; } }

    /// Native NPC component behind the wrapper.
    private static Il2CppScheduleOne.NPCs.NPC Native(NPC n)
    {
        try { return Alive(n) ? n.gameObject.GetComponent<Il2CppScheduleOne.NPCs.NPC>() : null; }
        catch { return null; }
    }
    /// This staffer's NavMeshAgent (Movement._agent). We turn it off whenever we place them.
    private static UnityEngine.AI.NavMeshAgent Agent(Il2CppScheduleOne.NPCs.NPC nat)
    {
        try { return nat?.Movement?._agent; } catch { return null; }
    }

    /// <summary>True for this mod's own staffers (ids ofb_staff_*).</summary>
    public static bool IsOurs(Il2CppScheduleOne.NPCs.NPC nat)
    {
        // Ordinal prefix test. A null NPC or null ID gives false.
        try { return nat?.ID?.StartsWith("ofb_staff_", StringComparison.Ordinal) == true; } catch { return false; }
    }

    /// A staffer we hold in place. Shown = working out in the open; hidden = put away.
    private sealed class Post
    {
        /// <summary>
        /// Pos and Yaw are re-applied every frame by LateUpdate, so changing them is how a tracked
        /// staffer is moved or turned.
        /// </summary>
        public NPC N;
        public Vector3 Pos;
        public float Yaw;
        public bool Shown;
    }
    // Keyed by the GameObject's native pointer.
    private static readonly Dictionary<nint, Post> Posts = new();

    /// <summary>Working out in the open. Hide() puts them away; Show() brings them out.</summary>
    public static bool Present(Venue v)
    {
        NPC n = Of(v);
        // False for a staffer that was never shown or hidden, not just for a hidden one.
        return Alive(n) && Posts.TryGetValue(n.gameObject.Pointer, out Post p) && p.Shown;
    }

    /// <summary>Remember where this venue's staffer gets put away while the shop is closed.</summary>
    public static void Park(Venue v, Vector3 at) => ParkAt[v.Key] = at;

    /// The shop opened: the staffer comes out behind the counter.
    /// Gated by the Staffed setting so they can be switched off entirely.
    public static void Show(Venue v)
    {
        // Only an explicit false blocks this. A null setting lets the staffer come out.
        if (OfbCore.Staffed is { Value: false }) return;
        NPC n = Of(v);
        Il2CppScheduleOne.NPCs.NPC nat = Native(n);
        if (nat == null) return;
        // StaffSpot is an offset from Pocket with no rotation. Pocket (10,0,20) plus StaffSpot
        // (0,0,3) gives (10,0,23).
        Vector3 spot = v.W(v.StaffSpot);
        // Revive first so the staffer doesn't stay down at the counter.
        try { if (!n.IsConscious) n.Revive(); } catch { }
        // Stop the game's own schedule walking them away.
        try { n.Schedule.Disable(); } catch { }
        FortifyApi.Pin(n.gameObject, true);
        // Stop the agent before we set their position, or it drags the transform back.
        UnityEngine.AI.NavMeshAgent ag = Agent(nat);
        try { if (ag != null) ag.enabled = false; } catch { }
        // The rotation is yaw only, so the staffer stays upright.
        try { n.gameObject.transform.SetPositionAndRotation(spot, Quaternion.Euler(0f, v.StaffYaw, 0f)); } catch { }
        try
        {
            // Hide turns the collider off, so it has to come back on here.
            UnityEngine.CapsuleCollider c = nat.Movement == null ? null : WS_Compat.Cap(nat.Movement);
            if (c != null) c.enabled = true;
        } catch { }
        try { FortifyApi.KeepDrawn(nat); nat.SetVisible(true, false); } catch { }
        // Replaces any earlier entry for this GameObject, including a hidden one, so LateUpdate
        // now holds them at the counter.
        Posts[n.gameObject.Pointer] = new Post { N = n, Pos = spot, Yaw = v.StaffYaw, Shown = true };
    }

    /// Done for the day: the staffer is put away again.
    public static void Hide(Venue v) => HideOne(Of(v), v.Key);

    /// <summary>
    /// Mirrors Show step for step, but parks, disables the collider and hides. A null or dead NPC
    /// is ignored.
    /// </summary>
    private static void HideOne(NPC n, string venue)
    {
        Il2CppScheduleOne.NPCs.NPC nat = Native(n);
        if (nat == null) return;
        try { if (!n.IsConscious) n.Revive(); } catch { }
        try { n.Schedule.Disable(); } catch { }
        FortifyApi.Pin(n.gameObject, true);
        UnityEngine.AI.NavMeshAgent ag = Agent(nat);
        try { if (ag != null) ag.enabled = false; } catch { }      // turn the agent off before we move them
        // Park at the venue's put-away spot if one is known, else where they stand.
        Vector3 at = ParkAt.TryGetValue(venue ?? "", out Vector3 pk)
            ? pk : n.gameObject.transform.position;
        // Yaw is reset to 0, matching the identity rotation used here.
        try { n.gameObject.transform.SetPositionAndRotation(at, Quaternion.identity); } catch { }
        try
        {
            UnityEngine.CapsuleCollider c = nat.Movement == null ? null : WS_Compat.Cap(nat.Movement);
            if (c != null) c.enabled = false;
        } catch { }
        try { nat.SetVisible(false, false); } catch { }
        // Tracking the hidden staffer keeps LateUpdate's untracked sweep from hiding them again
        // every frame, and pins them at the park spot.
        Posts[n.gameObject.Pointer] = new Post { N = n, Pos = at, Yaw = 0f, Shown = false };
    }

    /// <summary>The staffer turns to face the player.</summary>
    public static void Nod(Venue v)
    {
        NPC n = Of(v);
        // Only a shown staffer turns. Hidden or untracked ones are left facing as they are.
        if (!Alive(n) || !Posts.TryGetValue(n.gameObject.Pointer, out Post p) || !p.Shown) return;
        try
        {
            Il2CppScheduleOne.PlayerScripts.Player player = Il2CppScheduleOne.PlayerScripts.Player.Local;
            if (player == null) return;
            // The direction is flattened to the ground plane, and anything within 0.1 m (0.01
            // squared) is ignored so LookRotation never gets a near-zero vector. The new yaw takes
            // effect at the next LateUpdate.
            Vector3 toCustomer = player.transform.position - p.Pos;
            toCustomer.y = 0f;
            if (toCustomer.sqrMagnitude > 0.01f)
                p.Yaw = Quaternion.LookRotation(toCustomer.normalized, Vector3.up).eulerAngles.y;
        }
        catch { }
    }

    /// Every frame, after the game's own update: put each tracked staffer back on their post.
    private static float _nextCheck;
    /// <summary>
    /// The untracked sweep runs before the Posts loop, because HideOne adds to Posts.
    /// </summary>
    public static void LateUpdate()
    {
        // Untracked staffers are put away, if their venue has a park spot or they map to no venue.
        for (int i = 0; i < People.Length; i++)
        {
            NPC n = People[i];
            if (!Alive(n) || Posts.ContainsKey(n.gameObject.Pointer)) continue;
            // A slot that has a Def but no park spot is left alone until Park or Show is called
            // for its venue. A slot with no Def gets a null venue and is parked in place.
            if (i >= Defs.Length || ParkAt.ContainsKey(Defs[i].Venue)) HideOne(n, i < Defs.Length ? Defs[i].Venue : null);
        }
        // Uses unscaled time so pausing or a time-scale change doesn't stretch the check. A check
        // at 12.3 s schedules the next for 13.3 s.
        bool check = UnityEngine.Time.unscaledTime >= _nextCheck;
        if (check) _nextCheck = UnityEngine.Time.unscaledTime + 1f;
        foreach (Post p in Posts.Values)
        {
            // Entries for destroyed NPCs stay in Posts until Reset and are skipped here.
            if (!Alive(p.N)) continue;
            Il2CppScheduleOne.NPCs.NPC nat = Native(p.N);
            UnityEngine.AI.NavMeshAgent ag = Agent(nat);
            // While we have them placed the agent stays off.
            try { if (ag != null && ag.enabled) ag.enabled = false; } catch { }
            // Set every frame to override anything else that moved or turned them during the
            // game's update.
            try { p.N.gameObject.transform.SetPositionAndRotation(p.Pos, Quaternion.Euler(0f, p.Yaw, 0f)); } catch { }
            // Once a second, make sure hidden staffers stay invisible and without a collider.
            if (!p.Shown && check)
            {
                // Only calls SetVisible when something made them visible again.
                try { if (nat != null && nat.isVisible) nat.SetVisible(false, false); } catch { }
                try { UnityEngine.CapsuleCollider cap = nat?.Movement == null ? null : WS_Compat.Cap(nat.Movement); if (cap != null && cap.enabled) cap.enabled = false; } catch { }
            }
        }
    }
}
