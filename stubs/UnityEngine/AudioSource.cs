// Stand-in for UnityEngine.AudioSource and AudioClip: they keep the values set on them and play nothing; a source counts as
// playing from Play until Stop.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = clip != null;
        public void Stop() => isPlaying = false;
    }
}
