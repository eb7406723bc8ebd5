// Stand-in for DarkTonic's Master Audio plug-in (MasterAudio): plays nothing, only remembers the names of the last sounds asked for.
using System.Collections.Generic;

namespace DarkTonic.MasterAudio
{
    public class PlaySoundResult
    {
        public bool SoundPlayed;
    }

    public class Playlist
    {
        public string playlistName;
    }

    public static class MasterAudio
    {
        private const int MaxRecentSounds = 50;

        // Not part of Master Audio: the last sound names played, oldest first, for a host to read.
        public static readonly List<string> RecentSounds = new List<string>();

        private static void Record(string sType)
        {
            RecentSounds.Add(sType);
            if (RecentSounds.Count > MaxRecentSounds)
            {
                RecentSounds.RemoveAt(0);
            }
        }

        public static bool PlaySoundAndForget(string sType, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null, double? timeToSchedulePlay = null)
        {
            Record(sType);
            return true;
        }

        public static PlaySoundResult PlaySound(string sType, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null, double? timeToSchedulePlay = null, bool isChaining = false, bool isSingleSubscribedPlay = false)
        {
            Record(sType);
            return new PlaySoundResult { SoundPlayed = true };
        }

        // No playlist controller exists here.
        public static Playlist GrabPlaylist(string playlistName, bool logErrorIfNotFound = true)
        {
            return null;
        }

        public static void StopPlaylist(string playlistControllerName)
        {
        }
    }
}
