/*
 * Plays a clip on an AudioSource that is added the first time and then reused, and stops the
 * playback itself. Stopping deactivates the object, which halts Update until Play activates it
 * again.
 */
using UnityEngine;

namespace GartaLin.Services
{
    /// <summary>
    /// One playing sound; it goes back to SoundManager's pool (inactive) when stopped, when its
    /// time runs out or when a one-shot clip ends.
    /// </summary>
    public class AudioPoolable : MonoBehaviour
    {
        private AudioSource source;
        private float timeout;
        private bool isPaused;

        public void Play(AudioClip clip, bool loop, float time)
        {
            gameObject.SetActive(true);
            if (source == null)
            {
                source = gameObject.AddComponent<AudioSource>();
            }
            source.clip = clip;
            source.loop = loop;
            timeout = time;
            isPaused = false;
            source.Play();
        }

        public void Stop()
        {
            source.Stop();
            gameObject.SetActive(false);
        }

        public void Pause()
        {
            isPaused = true;
            source.Pause();
        }

        public void Continue()
        {
            isPaused = false;
            source.UnPause();
        }

        void Update()
        {
            // Time spent paused is not counted against the timeout.
            if (isPaused)
            {
                return;
            }
            // A positive time ends playback after that many unpaused seconds, whether or not the
            // clip loops. For example, time 3 with loop true stops after 3 seconds. With time 0,
            // only a non-looping clip that has finished stops by itself.
            if (timeout > 0f)
            {
                timeout -= Time.deltaTime;
                if (timeout <= 0f)
                {
                    Stop();
                }
            }
            else if (!source.loop && !source.isPlaying)
            {
                Stop();
            }
        }
    }
}
