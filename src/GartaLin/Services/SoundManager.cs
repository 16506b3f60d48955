using System.Collections.Generic;
using UnityEngine;

namespace GartaLin.Services
{
    /// <summary>
    /// Plays sounds by key from Resources/Sounds through reused AudioPoolable objects, and the
    /// music playlist from Resources/Music.
    /// </summary>
    public class SoundManager
    {
        private static SoundManager instance;

        private GameObject root;
        private List<AudioPoolable> sounds = new List<AudioPoolable>();
        private AudioSource music;
        private string[] tracks = new string[0];
        private int trackIndex;

        public static SoundManager GetInstance()
        {
            if (instance == null)
            {
                instance = new SoundManager();
            }
            return instance;
        }

        /// <summary>
        /// The holder object lives across scene loads; it is made again if it was destroyed.
        /// </summary>
        private GameObject GetRoot()
        {
            if (root == null)
            {
                root = new GameObject("SoundManager");
                Object.DontDestroyOnLoad(root);
                music = root.AddComponent<AudioSource>();
                sounds.Clear();
            }
            return root;
        }

        public AudioPoolable PlaySound(string key, bool loop = false, float time = -1f)
        {
            return PlaySound(GetRoot().transform.position, key, loop, time);
        }

        /// <summary>
        /// A positive time stops the sound after that many seconds.
        /// </summary>
        public AudioPoolable PlaySound(Vector3 position, string key, bool loop = false, float time = -1f)
        {
            GetRoot();
            AudioPoolable sound = sounds.Find(x => !x.gameObject.activeSelf);
            if (sound == null)
            {
                var go = new GameObject("sound");
                go.transform.parent = root.transform;
                sound = go.AddComponent<AudioPoolable>();
                sounds.Add(sound);
            }
            sound.transform.position = position;
            sound.Play(Resources.Load<AudioClip>("Sounds/" + key), loop, time);
            return sound;
        }

        public void PlayMusic(string[] tracks)
        {
            GetRoot();
            this.tracks = tracks;
            trackIndex = 0;
            music.Stop();
        }

        /// <summary>
        /// Starts the next track of the playlist when nothing is playing.
        /// </summary>
        public void Update()
        {
            GetRoot();
            if (!music.isPlaying && tracks.Length > 0)
            {
                music.clip = Resources.Load<AudioClip>("Music/" + tracks[trackIndex % tracks.Length]);
                trackIndex++;
                music.Play();
            }
        }

        public void MusicRandomOffset()
        {
            GetRoot();
            if (music.clip != null)
            {
                music.time = Random.Range(0f, music.clip.length);
            }
        }
    }
}
