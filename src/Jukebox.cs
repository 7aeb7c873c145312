/*
 * Plays the songs from FortifyApi.YourSongs one after another, moving on a song with each Use,
 * through one AudioSource made the first time in the current room. Stop silences the source and
 * drops it, so the next Use makes a new one in whatever room is current.
 */
using UnityEngine;
using Il2CppFishNet.Connection;
using Il2CppScheduleOne.Networking;
using Il2CppScheduleOne.PlayerScripts;
using WoodKit;

namespace OpenForBusinessMod
{
    // A jukebox that plays Fortify Your Base's own songs ("Your Songs") in
    // turn, through one speaker in the room.
    internal static class Jukebox
    {
        private static AudioSource _src;
        private static int _next;
        /// <summary>
        /// Name of the playing song, shown in the hint while the source plays.
        /// </summary>
        private static string _name;
        public static string Hint
        {
            get
            {
                var key = FybCommon.FortifyApi.UseKey;
                return _src != null && _src.isPlaying
                    ? "[" + key + "] Jukebox: next song   (playing " + _name + ")"
                    : "[" + key + "] Put a song on the jukebox";
            }
        }

        public static void Use()
        {
            var songs = FybCommon.FortifyApi.YourSongs;
            // With no songs there is only a message.
            if (songs == null || songs.Count == 0)
            {
                Counter.Say("The jukebox eats your quarter. Bud shrugs: \"Bring your own records.\" (Fortify Your Base's own songs play here.)", 4f);
                return;
            }
            Room r = Rooms.Current;
            if (r == null) return;
            // The speaker is made once and reused until Stop drops it.
            if (_src == null)
            {
                // One speaker for the whole pocket.
                _src = Models.AddAudio(r.Root.transform, "Jukebox",
                    new Vector3(-r.V.HX + 0.5f, 1.2f, 1.6f), null, false, false,
                    0.6f, 18f);
                _src.spatialBlend = 0.6f;
            }
            // _next wraps with modulo, so with 3 songs a count of 4 plays index 1.
            var song = songs[_next % songs.Count];
            _next++;
            // Stopped before the clip is swapped so the new song starts from the beginning.
            _src.Stop();
            _src.clip = song.Item2;
            _name = song.Item1;
            _src.Play();
        }

        public static void Stop()
        {
            // Errors from Stop are ignored, and the reference is dropped either way.
            try { if (_src != null) _src.Stop(); } catch { }
            _src = null;
        }
    }
}
