// Stand-in for the Unity engine: AudioSource, AudioClip and AudioListener (values kept, nothing played).
namespace UnityEngine
{
    // A blank clip lasts 0 seconds; the host may set length.
    public class AudioClip : Object
    {
        public float length;
    }

    public static class AudioListener
    {
        public static float volume = 1f;
    }

    // Plays on simulated time: isPlaying holds while looping or until the clip's length has passed.
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        bool playing, paused;
        float startedAt, pausedPos;

        public float time
        {
            get
            {
                if (!playing) return 0f;
                var t = paused ? pausedPos : Time.time - startedAt;
                var len = clip == null ? 0f : clip.length;
                return loop && len > 0f ? t % len : System.Math.Min(t, len);
            }
            set
            {
                startedAt = Time.time - value;
                pausedPos = value;
            }
        }

        public bool isPlaying
        {
            get { return playing && !paused && clip != null && (loop || Time.time - startedAt < clip.length); }
        }

        public void Play()
        {
            playing = clip != null;
            paused = false;
            startedAt = Time.time;
        }

        public void Stop() { playing = paused = false; }

        public void Pause()
        {
            if (!playing || paused) return;
            pausedPos = Time.time - startedAt;
            paused = true;
        }

        public void UnPause()
        {
            if (!paused) return;
            startedAt = Time.time - pausedPos;
            paused = false;
        }
    }
}
