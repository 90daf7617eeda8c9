// Stand-in for UnityEngine.AudioSource and AudioClip (Unity cannot run here): nothing is heard;
// a source holds its mute flag and remembers the clips it was asked to play.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public bool mute { get; set; }
        /// <summary>Stand-in only: the clips played, in order.</summary>
        public readonly List<AudioClip> Played = new List<AudioClip>();
        public void PlayOneShot(AudioClip clip) { if (!mute) { Played.Add(clip); } }
    }
}
