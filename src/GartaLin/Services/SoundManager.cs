using System.Collections.Generic;
using UnityEngine;

namespace GartaLin.Services
{
    /// <summary>
    /// Plays sounds by key from Resources/Sounds through reused AudioPoolable objects, and the
    /// music playlist from Resources/Music.
    /// </summary>
    public class SoundManager : MonoBehaviour
    {
        private static SoundManager instance;

        private List<AudioPoolable> sounds = new List<AudioPoolable>();
        private AudioSource music;
        private string[] tracks = new string[0];
        private int trackIndex;

        /// <summary>
        /// The manager lives on its own object across scene loads; it is made again if that object
        /// was destroyed.
        /// </summary>
        public static SoundManager GetInstance()
        {
            if (instance == null)
            {
                var root = new GameObject("SoundManager");
                DontDestroyOnLoad(root);
                instance = root.AddComponent<SoundManager>();
                instance.music = root.AddComponent<AudioSource>();
            }
            return instance;
        }

        public AudioPoolable PlaySound(string key, bool loop = false, float time = -1f)
        {
            return PlaySound(transform.position, key, loop, time);
        }

        /// <summary>
        /// A positive time stops the sound after that many seconds.
        /// </summary>
        public AudioPoolable PlaySound(Vector3 position, string key, bool loop = false, float time = -1f)
        {
            AudioPoolable sound = sounds.Find(x => !x.gameObject.activeSelf);
            if (sound == null)
            {
                var go = new GameObject("sound");
                go.transform.parent = transform;
                sound = go.AddComponent<AudioPoolable>();
                sounds.Add(sound);
            }
            sound.transform.position = position;
            sound.Play(Resources.Load<AudioClip>("Sounds/" + key), loop, time);
            return sound;
        }

        public void PlayMusic(string[] tracks)
        {
            this.tracks = tracks;
            trackIndex = 0;
            music.Stop();
        }

        /// <summary>
        /// Starts the next track of the playlist when nothing is playing; the engine calls it
        /// every frame.
        /// </summary>
        public void Update()
        {
            if (!music.isPlaying && tracks.Length > 0)
            {
                music.clip = Resources.Load<AudioClip>("Music/" + tracks[trackIndex % tracks.Length]);
                trackIndex++;
                music.Play();
            }
        }

        public void MusicRandomOffset()
        {
            if (music.clip != null)
            {
                music.time = Random.Range(0f, music.clip.length);
            }
        }
    }
}
