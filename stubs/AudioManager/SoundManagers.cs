// Stand-in for KanKikuchi AudioManager's SEManager and BGMManager, written from this project's calls; not the package's code.
// No sound device: Play prints "[frame] SE <path>" / "[frame] BGM <path>" (Debug.Log) and keeps what plays.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace KanKikuchi.AudioManager
{
    /// <summary>One sound being played, as kept by a manager.</summary>
    public sealed class PlayingAudio
    {
        public string path;
        public float volumeRate, pitch;
        public bool isLoop;
        /// <summary>Unscaled time at which the sound starts (the time of Play plus its delay).</summary>
        public float startTime;
        /// <summary>Current volume rate (lowered by a fade).</summary>
        public float volume;
        internal Action callback;

        internal PlayingAudio(string path, float volumeRate, float delay, float pitch, bool isLoop, Action callback)
        {
            this.path = path; this.volumeRate = volumeRate; volume = volumeRate; this.pitch = pitch;
            this.isLoop = isLoop; this.callback = callback; startTime = Time.unscaledTime + delay;
        }
        public override string ToString() => $"{path} (volume {volume}, pitch {pitch}{(isLoop ? ", loop" : "")})";
    }

    /// <summary>Common part of the two managers: the sounds kept and a per-frame hook on the player loop.</summary>
    public abstract class SoundManager<T> : SingletonMonoBehaviour<T>, ICreatesItself where T : MonoBehaviourWithInit
    {
        protected readonly List<PlayingAudio> playing = new List<PlayingAudio>();
        Action tick;

        protected override void Init()
        {
            base.Init();
            tick = () => { if (this == null) Unhook(); else Tick(); };
            Hook(tick);
        }
        void OnDestroy() => Unhook();
        void Unhook() { if (tick != null) Unhook(tick); tick = null; }

        protected abstract void Hook(Action a);
        protected abstract void Unhook(Action a);
        protected abstract void Tick();

        protected static void Call(Action callback)
        {
            if (callback == null) return;
            try { callback(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    /// <summary>Sound effects. Any number play at once.</summary>
    public class SEManager : SoundManager<SEManager>
    {
        /// <summary>Plays the SE at `path` (a path under Resources/, e.g. "SE/ThreeWay").</summary>
        public void Play(string audioPath, float volumeRate = 1, float delay = 0, float pitch = 1, bool isLoop = false, Action callback = null)
        {
            Debug.Log("SE " + audioPath);
            playing.Add(new PlayingAudio(audioPath, volumeRate, delay, pitch, isLoop, callback));
        }

        // Clips are placeholders with no length, so when a non-looping SE ends cannot be known: it counts as finished
        // at the end of the frame in which it starts (after its delay); it is dropped then and its callback called.
        // A looping SE plays on until the manager is gone.
        protected override void Hook(Action a) => Engine.EndOfFrameTick += a;
        protected override void Unhook(Action a) => Engine.EndOfFrameTick -= a;
        protected override void Tick()
        {
            var ended = playing.FindAll(p => !p.isLoop && p.startTime <= Time.unscaledTime);
            foreach (var p in ended) playing.Remove(p);
            foreach (var p in ended) Call(p.callback);
        }
    }

    /// <summary>Background music: one track at a time, playing until it fades out.</summary>
    public class BGMManager : SoundManager<BGMManager>
    {
        sealed class Fade { public List<PlayingAudio> tracks; public float duration, left; public Action callback; }
        readonly List<Fade> fades = new List<Fade>();

        /// <summary>Plays the BGM at `path` (e.g. "BGM/maou_bgm_cyber01") in place of the current one. It plays until
        /// faded out, looped or not (a placeholder clip has no length).</summary>
        public void Play(string audioPath, float volumeRate = 1, float delay = 0, float pitch = 1, bool isLoop = true)
        {
            Debug.Log("BGM " + audioPath);
            playing.Clear();
            playing.Add(new PlayingAudio(audioPath, volumeRate, delay, pitch, isLoop, null));
        }

        /// <summary>True while a track plays (or waits out its delay).</summary>
        public bool IsPlaying() => playing.Count > 0;

        /// <summary>Lowers the volume of what plays now to 0 over `duration` seconds of unscaled time, then stops it and
        /// calls `callback` (also when nothing was playing or the track was replaced meanwhile).</summary>
        public void FadeOut(float duration = 1, Action callback = null)
        {
            fades.Add(new Fade { tracks = new List<PlayingAudio>(playing), duration = duration, left = duration, callback = callback });
        }

        protected override void Hook(Action a) => Engine.UpdateTick += a;
        protected override void Unhook(Action a) => Engine.UpdateTick -= a;
        protected override void Tick()
        {
            foreach (var f in fades.ToArray())
            {
                f.left -= Time.unscaledDeltaTime;
                float rate = f.duration > 0 ? Mathf.Clamp01(f.left / f.duration) : 0f;
                foreach (var p in f.tracks) p.volume = p.volumeRate * rate;
                if (f.left > 0) continue;
                fades.Remove(f);
                foreach (var p in f.tracks) playing.Remove(p);
                Call(f.callback);
            }
        }
    }
}
