// Stand-in for Dark Tonic's MasterAudio sound manager: it plays nothing, and keeps the volume and the sounds asked for.
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public static class MasterAudio
    {
        internal static readonly List<string> Played = new List<string>();

        static MasterAudio() => Engine.Resetting += () =>
        {
            Played.Clear();
            MasterVolumeLevel = 1f;
        };

        public static float MasterVolumeLevel { get; set; } = 1f;

        public static void PlaySound(string sType) => Played.Add(sType);

        public static void PlaySound3DAtVector3(string sType, Vector3 sourcePosition) => Played.Add(sType);
    }
}
