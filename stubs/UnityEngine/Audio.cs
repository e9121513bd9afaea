// Stand-in for Unity written for this project: audio types that play nothing and only hold their state.
namespace UnityEngine
{
    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public void PlayOneShot(AudioClip clip, float volumeScale) { }

        void OnDisable() => isPlaying = false;
    }
}

namespace UnityEngine.Audio
{
    // src imports this namespace but uses none of its types.
    internal static class NamespaceMarker { }
}
