// Stand-in for the Unity engine: ParticleSystem and its renderer (particles are counted, not drawn).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class ParticleSystemRenderer : Renderer { }

    // Emits rate particles a second while playing and emission is enabled (for main.duration
    // seconds unless main.loop); each lives startLifetime seconds. Stop ends emitting; Clear removes particles.
    public class ParticleSystem : Component, ITick
    {
        [SerializeField] bool emissionEnabled = true;
        [SerializeField] float rate = 10f;
        [SerializeField] float duration = 5f, startLifetime = 1f;
        [SerializeField] bool loop = true, playOnAwake = true;
        readonly List<float> deaths = new List<float>();
        bool playing;
        float playTime, owed;

        public struct EmissionModule
        {
            internal ParticleSystem ps;
            public bool enabled { get { return ps.emissionEnabled; } set { ps.emissionEnabled = value; } }
        }

        public struct MainModule
        {
            internal ParticleSystem ps;
            public float duration { get { return ps.duration; } set { ps.duration = value; } }
            public bool loop { get { return ps.loop; } set { ps.loop = value; } }
        }

        public EmissionModule emission { get { return new EmissionModule { ps = this }; } }
        public MainModule main { get { return new MainModule { ps = this }; } }
        public int particleCount { get { return deaths.Count(d => d > Time.time); } }

        IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }

        public void Play(bool withChildren = true)
        {
            foreach (var ps in Systems(withChildren))
            {
                if (!ps.playing) { ps.playing = true; ps.playTime = 0f; ps.owed = 0f; }
            }
        }

        public void Stop(bool withChildren = true)
        {
            foreach (var ps in Systems(withChildren)) ps.playing = false;
        }

        public void Clear(bool withChildren = true)
        {
            foreach (var ps in Systems(withChildren)) ps.deaths.Clear();
        }

        // Advances the systems by t seconds and leaves them paused (restart: from empty).
        public void Simulate(float t, bool withChildren = true, bool restart = true)
        {
            foreach (var ps in Systems(withChildren))
            {
                if (restart) { ps.deaths.Clear(); ps.playTime = 0f; ps.owed = 0f; }
                ps.playing = true;
                // Each particle made during this call gets its death time from the current
                // Time.time plus startLifetime. None ages or dies within the t simulated, unlike
                // Unity, which fast-forwards particle ages.
                ps.Advance(t);
                ps.playing = false;
            }
        }

        internal override void OnLive()
        {
            if (playOnAwake) Play(false);
        }

        void ITick.Tick()
        {
            deaths.RemoveAll(d => d <= Time.time);
            if (playing) Advance(Time.deltaTime);
        }

        void Advance(float dt)
        {
            playTime += dt;
            if (emissionEnabled && (loop || playTime <= duration))
            {
                owed += rate * dt;
                for (; owed >= 1f; owed -= 1f) deaths.Add(Time.time + startLifetime);
            }
            if (!loop && playTime > duration && deaths.Count == 0) playing = false;
        }
    }
}
