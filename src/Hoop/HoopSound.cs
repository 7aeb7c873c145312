/*
 * Synthesises short mono sound effects from per-sample formulas and plays them at world positions.
 * Each property builds its clip on first access through Make and caches it in its field. Make
 * samples the formula at 22050 Hz and passes it a random source seeded from the clip name and a
 * fresh LowPass filter state. A null clip from a failed build is stored as null, so the next
 * access tries again, and Play ignores null clips.
 */
using System;
using UnityEngine;

namespace OpenForBusinessMod.Hoop;

/// <summary>
///   Procedural sound for Hoop Heat, synthesised at runtime.
/// </summary>
internal static class HoopSound
{
    private const float Tau = Mathf.PI * 2f;

    private static AudioClip _swish, _clank, _board, _bounce, _toss, _beep, _go, _buzzer, _tickets;

    public static AudioClip Swish
    {
        get
        {
            return _swish ??= Make("hp_swish", .4f, (t, r, s) =>
            {
                // The envelope is sin(pi·t/0.4)·0.8: it rises from 0 to 0.8 at 0.2 s and falls
                // back to 0 at 0.4 s.
                var env = Mathf.Sin(Mathf.Clamp01(t / .4f) * Mathf.PI) * .8f;   // swell IN and OUT
                return s.Low(Noise(r), .45f) * env;
            });
        }
    }

    public static AudioClip Clank
    {
        get
        {
            return _clank ??= Make("hp_clank", .5f, (t, r, s) =>
            {
                // Two partials at 740 and 1620 Hz ring down with exp(-9t), while a noise click
                // dies out much faster with exp(-90t).
                var ring = (Mathf.Sin(Tau * 740 * t) * .4f
                          + Mathf.Sin(Tau * 1620 * t) * .25f) * Mathf.Exp(-t * 9f);
                return ring + Noise(r) * Mathf.Exp(-t * 90f) * .3f;
            });
        }
    }

    public static AudioClip Board
    {
        get
        {
            return _board ??= Make("hp_board", .3f, (t, r, s) =>
                s.Low(Noise(r), .2f) * Mathf.Exp(-t * 22f) * 1.4f
                + Mathf.Sin(Tau * 160 * t) * Mathf.Exp(-t * 18f) * .3f);
        }
    }

    public static AudioClip Bounce
    {
        get
        {
            return _bounce ??= Make("hp_bounce", .2f, (t, r, s) =>
                Mathf.Sin(Tau * (120f - 200f * t) * t) * Mathf.Exp(-t * 25f) * .8f);
        }
    }

    public static AudioClip Toss
    {
        get
        {
            return _toss ??= Make("hp_toss", .15f, (t, r, s) =>
                s.Low(Noise(r), .15f) * Mathf.Sin(t / .15f * Mathf.PI) * .7f);
        }
    }

    public static AudioClip Beep
    {
        get
        {
            return _beep ??= Make("hp_beep", .14f, (t, r, s) =>
                Mathf.Sin(Tau * 880 * t) * .4f * Mathf.Clamp01((.14f - t) * 30f));
        }
    }

    public static AudioClip Go
    {
        get
        {
            return _go ??= Make("hp_go", .35f, (t, r, s) =>
                Mathf.Sin(Tau * 1320 * t) * .4f * Mathf.Clamp01((.35f - t) * 15f));
        }
    }

    public static AudioClip Buzzer
    {
        get
        {
            return _buzzer ??= Make("hp_buzzer", .9f, (t, r, s) =>
                (Mathf.Sign(Mathf.Sin(Tau * 196 * t)) * .25f + Mathf.Sin(Tau * 392 * t) * .1f)
                * Mathf.Clamp01((.9f - t) * 8f));
        }
    }

    /// <summary>Ticket-printing chatter — noise gated into ragged bursts.</summary>
    public static AudioClip Tickets
    {
        get
        {
            return _tickets ??= Make("hp_tickets", 1.2f, (t, r, s) =>
            {
                // tick is a sawtooth repeating 40 times a second, so each 25 ms the noise jumps
                // back to full level and decays. That makes 48 bursts in 1.2 s.
                var tick = t * 40f % 1f;
                return Noise(r) * Mathf.Exp(-tick * 30f) * .5f;
            });
        }
    }

    /// <summary>Uniform noise in [-1, 1).</summary>
    private static float Noise(System.Random r) => (float)(r.NextDouble() * 2 - 1);

    private static AudioClip Make(string name, float seconds, Func<float, System.Random, LowPass, float> f)
    {
        try
        {
            const int rate = 22050;
            // For example, 0.4 s becomes 8820 samples, and CeilToInt rounds a partial sample up.
            var count = Mathf.CeilToInt(seconds * rate);
            // Seeding from the name gives each clip its own noise sequence within a run.
            var rnd = new System.Random(name.GetHashCode());
            var state = new LowPass();

            // SetData is given an Il2Cpp array rather than a managed float[].
            var samples = new Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppStructArray<float>(count);
            for (var i = 0; i < count; i++)
                samples[i] = Mathf.Clamp(f(i / (float)rate, rnd, state), -1f, 1f);

            var clip = AudioClip.Create(name, count, 1, rate, false);
            clip.SetData(samples, 0);
            // This flag keeps the clip from being unloaded by unused-asset cleanup while only the
            // static field refers to it.
            clip.hideFlags = HideFlags.DontUnloadUnusedAsset;

            return clip;
        }
        catch { return null; }
    }

    /// <summary>Plays a clip at a point at half the given volume.</summary>
    public static void Play(AudioClip c, Vector3 at, float volume)
    {
        if (c == null) return;
        // The volume is halved, and any exception from playback is swallowed.
        try { UnityEngine.AudioSource.PlayClipAtPoint(c, at, volume * .5f); }
        catch { }
    }

    private sealed class LowPass
    {
        public float L;
        /// <summary>
        /// One-pole low-pass: each call moves L a fraction k toward x and returns it. With k = 0.2
        /// and a step from 0 to 1, it outputs 0.2, then 0.36.
        /// </summary>
        public float Low(float x, float k) => L += (x - L) * k;
    }
}
