// Stand-in for the maker's sound-effect helper: makes audio clips and fills their samples.
using System;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine;

namespace Schedule2.Game
{
    public static class Sfx
    {
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip(name, lengthSamples, channels, frequency);

        // Copies the samples in from offsetSamples on; what runs past the clip's end is dropped.
        public static void SetData(AudioClip clip, Il2CppStructArray<float> data, int offsetSamples)
        {
            var src = data.ToArray();
            int n = Math.Min(src.Length, clip.Data.Length - offsetSamples);
            if (n > 0) Array.Copy(src, 0, clip.Data, offsetSamples, n);
        }
    }
}
