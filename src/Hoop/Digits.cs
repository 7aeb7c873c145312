/*
 * Builds three-digit seven-segment readouts for score, time and high under a given GameObject and
 * lights them by swapping segment materials. Build must run before Show: it creates the named
 * hierarchy hp_Disp_<name>/Digit<d>/Seg<s> that Show looks up by name, and it creates the shared
 * unlit material in _off. Each display's lit material is stored on a MeshRenderer added to its
 * root, and Show reads it back from there.
 */
using System;
using UnityEngine;

namespace OpenForBusinessMod.Hoop;

/// <summary>
///   Seven-segment displays for score / time / high.
///   7 flat quads per digit, lit/unlit swapped by material.
/// </summary>
internal static class Digits
{
    /// <summary>
    ///   Segments on/off per digit 0-9, bit order = segment order
    ///   (0 top, 1 top-right, 2 bottom-right, 3 bottom, 4 bottom-left,
    ///   5 top-left, 6 middle).
    /// </summary>
    private static readonly int[] Masks =
    {
        0b0111111, 0b0000110, 0b1011011, 0b1001111, 0b1100110,
        0b1101101, 0b1111101, 0b0000111, 0b1111111, 0b1101111,
    };

    /// <summary>Displays: name, local position, lit colour.</summary>
    private static readonly (string Name, Vector3 At, Color Color)[] Displays =
    {
        ("Score", new Vector3(-0.38f, 2.94f, 2.828f), new Color(1.00f, 0.55f, 0.10f)),
        ("Time",  new Vector3(0.00f,  2.94f, 2.828f), new Color(0.30f, 0.75f, 1.00f)),
        ("High",  new Vector3(0.38f,  2.94f, 2.828f), new Color(1.00f, 0.25f, 0.20f)),
    };

    /// <summary>
    /// _off is shared by every segment of every display and is created only on the first Build,
    /// because ??= skips the call once it is set.
    /// </summary>
    private static Material _on, _off;

    public static void Build(GameObject go)
    {
        // Shared material for unlit segments.
        _off ??= FybCommon.FortifyApi.Mat("hp_seg_off", new Color(0.06f, 0.03f, 0.03f), 0f, 0.30f);

        foreach (var (name, at, color) in Displays)
        {
            var lit = FybCommon.FortifyApi.Emissive("hp_seg_" + name, color, color * 3f, .4f);

            var root = new GameObject("hp_Disp_" + name);
            root.transform.SetParent(go.transform, false);
            root.transform.localPosition = at;

            // Digit0 sits at x = -0.085, Digit1 at 0 and Digit2 at +0.085, so Digit0 is the
            // leftmost place and Show treats it as the hundreds.
            for (var d = 0; d < 3; d++)
            {
                var digit = new GameObject("Digit" + d);
                digit.transform.SetParent(root.transform, false);
                digit.transform.localPosition = new Vector3((d - 1) * 0.085f, 0, 0);

                for (var s = 0; s < 7; s++)
                {
                    var seg = GameObject.CreatePrimitive(PrimitiveType.Cube);
                    UnityEngine.Object.Destroy(seg.GetComponent<Collider>());
                    seg.name = "Seg" + s;
                    seg.transform.SetParent(digit.transform, false);

                    // Seven strokes of a 7-segment display.
                    float w = 0.050f, h = 0.055f, thick = 0.011f;
                    Vector3 pos, scale;
                    // Vertical strokes are h tall and centred at ±w/2, ±h/2, so each one spans
                    // from the middle bar at y = 0 to the top bar at y = h or the bottom bar at y
                    // = -h. s = 6 falls to the default case and becomes the middle bar.
                    switch (s)
                    {
                        case 0: pos = new Vector3(0,  h, 0);     scale = new Vector3(w, thick, .005f); break;
                        case 1: pos = new Vector3( w/2,  h/2, 0); scale = new Vector3(thick, h, .005f); break;
                        case 2: pos = new Vector3( w/2, -h/2, 0); scale = new Vector3(thick, h, .005f); break;
                        case 3: pos = new Vector3(0, -h, 0);     scale = new Vector3(w, thick, .005f); break;
                        case 4: pos = new Vector3(-w/2, -h/2, 0); scale = new Vector3(thick, h, .005f); break;
                        case 5: pos = new Vector3(-w/2,  h/2, 0); scale = new Vector3(thick, h, .005f); break;
                        default: pos = Vector3.zero;             scale = new Vector3(w, thick, .005f); break;
                    }
                    seg.transform.localPosition = pos;
                    seg.transform.localScale = scale;
                    var r = seg.GetComponent<Renderer>();
                    // Every segment starts unlit, so a display stays blank until Show is called
                    // for it.
                    r.sharedMaterial = _off;
                    r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                }

                digit.SetActive(true);
            }

            // This renderer holds the display's lit colour, and Show fetches it as sharedMaterial.
            root.AddComponent<MeshRenderer>().sharedMaterial = lit;
        }
    }

    /// <summary>Set a display to a value (clamped 0-999).</summary>
    public static void Show(GameObject go, string display, int value)
    {
        var root = go.transform.Find("hp_Disp_" + display);
        if (root == null) return;

        var lit = root.GetComponent<MeshRenderer>()?.sharedMaterial;
        // A value of -5 shows 0 and a value of 1234 shows 999.
        value = Mathf.Clamp(value, 0, 999);

        for (var d = 0; d < 3; d++)
        {
            var digit = root.Find("Digit" + d);
            var place = 2 - d;                 // hundreds, tens, ones
            var div = place == 2 ? 100 : place == 1 ? 10 : 1;

            // Leading zeros are blank.
            var leading = place > 0 && value < div;
            var mask = leading ? 0 : Masks[value / div % 10];

            for (var s = 0; s < 7; s++)
            {
                var seg = digit?.Find("Seg" + s);
                if (seg != null)
                    seg.GetComponent<Renderer>().sharedMaterial = (mask & (1 << s)) != 0 ? lit : _off;
            }
        }
    }
}
