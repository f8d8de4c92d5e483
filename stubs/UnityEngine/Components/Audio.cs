// Part of the stand-in for Unity's engine: AudioSource and AudioListener. No sound is made; a source
// keeps its clip and settings and counts as playing until the clip's length has passed (real time).
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1f;
        public float maxDistance = 500f;
        bool started;
        float startTime;

        public static (AudioClip clip, Vector3 position, float volume) lastPlayedAtPoint { get; private set; }

        static AudioSource() => Engine.Resetting += () => lastPlayedAtPoint = default;

        // A disabled or inactive source does not play, and disabling one stops it.
        public bool isPlaying => started && clip != null && enabled && gameObject.activeInHierarchy
            && (loop || Time.unscaledTime < startTime + clip.length);

        public void Play() => PlayDelayed(0);

        public void PlayDelayed(float delay)
        {
            if (!enabled || !gameObject.activeInHierarchy || clip == null) return;
            started = true;
            startTime = Time.unscaledTime + delay;
        }

        public void Stop() => started = false;

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f) =>
            lastPlayedAtPoint = (clip, position, volume);
    }

    public class AudioListener : Behaviour { }
}
