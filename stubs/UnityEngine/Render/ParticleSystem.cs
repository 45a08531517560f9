// Stand-in for UnityEngine.ParticleSystem, written from this project's calls; not Unity's code. No particles are simulated: the system keeps its settings and whether it is playing.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Playing state on scaled time. A looping system plays until Stop; a non-looping one ends after
    /// main.duration (when loop is turned off while playing, at the end of the current cycle). Particle
    /// lifetimes are not modelled. With main.playOnAwake (default) it starts when its object becomes active,
    /// and it stops when the object is deactivated. Modules are structs whose setters write through to the system.
    /// </summary>
    public sealed class ParticleSystem : Component
    {
        bool loop = true;
        bool playOnAwake = true;
        float duration = 5f;
        float shapeRadius = 1f;

        [NonSerialized] bool playing;
        [NonSerialized] float playStart;
        [NonSerialized] float endsAt = float.PositiveInfinity;

        public bool isPlaying => playing && Time.time < endsAt;

        public MainModule main => new MainModule(this);
        public ShapeModule shape => new ShapeModule(this);

        public void Play(bool withChildren = true)
        {
            foreach (var ps in Targets(withChildren)) ps.PlaySelf();
        }

        public void Stop(bool withChildren = true)
        {
            foreach (var ps in Targets(withChildren)) ps.playing = false;
        }

        ParticleSystem[] Targets(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };

        void PlaySelf()
        {
            if (gameObject == null || !gameObject.activeInHierarchy || isPlaying) return;
            playing = true;
            playStart = Time.time;
            endsAt = loop ? float.PositiveInfinity : playStart + duration;
        }

        void SetLoop(bool value)
        {
            loop = value;
            if (!isPlaying) return;
            if (loop) endsAt = float.PositiveInfinity;
            else
            {
                // finish the cycle under way
                float cycles = duration <= 0 ? 1 : Mathf.Max(1f, Mathf.Ceil((Time.time - playStart) / duration));
                endsAt = playStart + cycles * duration;
            }
        }

        // called by the player loop like a script's OnEnable / OnDisable
        void OnEnable() { if (playOnAwake) PlaySelf(); }
        void OnDisable() => playing = false;

        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }
            public bool loop { get => system.loop; set => system.SetLoop(value); }
            public float duration { get => system.duration; set => system.duration = value; }
            public bool playOnAwake { get => system.playOnAwake; set => system.playOnAwake = value; }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem system;
            internal ShapeModule(ParticleSystem system) { this.system = system; }
            public float radius { get => system.shapeRadius; set => system.shapeRadius = value; }
        }
    }
}
