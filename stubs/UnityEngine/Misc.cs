// Stand-in for the Unity engine's clock, input, screen, camera, rendering data (materials, meshes,
// renderers, lights, textures, sprites) and audio. Time and input are driven by the host.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        // Kept in double, as the engine does, so the float clocks don't drift as they grow.
        private static double _time;
        public static float time => (float)_time;
        public static float unscaledTime => (float)_time;
        public static float unscaledDeltaTime { get; private set; }

        // host: one frame of dt seconds.
        public static void Advance(float dt)
        {
            _time += dt;
            unscaledDeltaTime = dt;
        }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();
        private static readonly HashSet<int> MouseDown = new HashSet<int>();

        // host: the key goes down this frame and stays held until Release.
        public static void Press(KeyCode k) { Held.Add(k); Down.Add(k); }
        // host: the key is held, without a "down" frame.
        public static void Hold(KeyCode k) => Held.Add(k);
        // host: the key comes up.
        public static void Release(KeyCode k) => Held.Remove(k);
        // host: the mouse button goes down this frame.
        public static void Click(int button) => MouseDown.Add(button);
        // host: the frame is over; "down" lasts one frame.
        public static void EndFrame() { Down.Clear(); MouseDown.Clear(); }

        // host: readers.
        public static bool GetKey(KeyCode k) => Held.Contains(k);
        public static bool GetKeyDown(KeyCode k) => Down.Contains(k);
        public static bool GetMouseButtonDown(int button) => MouseDown.Contains(button);
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }

    public class Camera : Behaviour
    {
        public static Camera main { get; set; }
    }

    public enum LightShadows { None, Hard, Soft }

    public class Light : Behaviour
    {
        public LightShadows shadows { get; set; } = LightShadows.Soft;
    }

    public class Material : Object
    {
        // The colour properties of the lit shader the stand-in materials are made with.
        private readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>
        {
            ["_Color"] = Color.white, ["_BaseColor"] = Color.white, ["_EmissionColor"] = Color.black,
        };

        // host: a material named name.
        public Material(string name) { this.name = name; }
        private Material() { }

        public Color color { get => _colors["_Color"]; set => _colors["_Color"] = value; }

        public bool HasProperty(string name) => name != null && _colors.ContainsKey(name);

        public void SetColor(string name, Color value)
        {
            if (name == null) throw new ArgumentNullException(nameof(name));
            _colors[name] = value;
        }
    }

    public class Mesh : Object
    {
        // host: settable (the glTF loader fills it from the positions).
        public Bounds bounds { get; set; }
    }

    public class MeshFilter : Component
    {
        // host: settable.
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        private Material[] _materials = new Material[0];

        public Material[] sharedMaterials => (Material[])_materials.Clone();

        // host: settable.
        public Material sharedMaterial
        {
            get => _materials.Length > 0 ? _materials[0] : null;
            set => _materials = new[] { value };
        }

        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
    }

    public class MeshRenderer : Renderer
    {
    }

    public enum TextureFormat { RGBA32 = 4 }

    // Nothing here draws a texture: it checks the pixels it is given and keeps none.
    public class Texture2D : Object
    {
        private readonly int _size;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) => _size = width * height;

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length != _size)
                throw new ArgumentException("SetPixels32 needs width * height colours.");
        }

        public void Apply() { }
    }

    public class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite();
    }

    public class AudioClip : Object
    {
        // host: the clip's samples (channels interleaved).
        public float[] Data;

        // host: a clip of that name and size.
        public AudioClip(string name, int samples, int channels, int frequency)
        {
            this.name = name;
            Data = new float[samples * channels];
        }
        private AudioClip() { }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip(name, lengthSamples, channels, frequency);

        // Copies the samples in from offsetSamples on; what runs past the clip's end is dropped.
        public bool SetData(Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppStructArray<float> data, int offsetSamples)
        {
            var src = data.ToArray();
            int n = Math.Min(src.Length, Data.Length - offsetSamples);
            if (n > 0) Array.Copy(src, 0, Data, offsetSamples, n);
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        // host: fired with the clip's name whenever a sound starts.
        public static event Action<string> Played;

        public AudioClip clip { get; set; }
        public float spatialBlend { get; set; }
        public bool isPlaying { get; private set; }

        public void Play()
        {
            if (clip == null) return;
            isPlaying = true;
            Played?.Invoke(clip.name);
        }

        public void Stop() => isPlaying = false;

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            if (clip == null) return;
            Played?.Invoke(clip.name);
        }
    }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
}

namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}
