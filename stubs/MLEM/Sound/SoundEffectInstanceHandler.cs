// Part of the replacement for the MLEM library, written from the game's calls.
using System.Collections;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace MLEM.Sound;

/// <summary>
/// Keeps track of playing <see cref="SoundEffectInstance"/>s: plays them, keeps the 3D position of those with an
/// emitter up to date for the listeners, pauses/resumes/stops them all, and forgets the ones that have stopped.
/// Enumerating gives the entries currently tracked.
/// </summary>
public class SoundEffectInstanceHandler : IEnumerable<SoundEffectInstanceHandler.Entry> {

    private readonly List<Entry> playing = new();
    private AudioListener[] listeners = [];
    private bool paused;

    public SoundEffectInstanceHandler(Game game) {
    }

    /// <summary>The listeners that 3D sounds are heard by.</summary>
    public void SetListeners(params AudioListener[] listeners) {
        this.listeners = listeners ?? [];
    }

    /// <summary>Starts playing the instance (3D at the emitter, if given) and tracks it until it stops.</summary>
    public SoundEffectInstance Add(SoundEffectInstance instance, Action<SoundEffectInstance> onStopped = null, AudioEmitter emitter = null) {
        var entry = new Entry(instance, onStopped, emitter);
        this.Apply3D(entry);
        if (!this.paused)
            instance.Play();
        lock (this.playing)
            this.playing.Add(entry);
        return instance;
    }

    /// <summary>Creates an instance of the sound, plays it and tracks it.</summary>
    public SoundEffectInstance Add(SoundEffect effect, Action<SoundEffectInstance> onStopped = null, AudioEmitter emitter = null) =>
        this.Add(effect.CreateInstance(), onStopped, emitter);

    /// <summary>Applies the emitters' current positions and forgets (and disposes) instances that have stopped.</summary>
    public void Update() {
        foreach (var entry in this.Snapshot()) {
            if (entry.Instance.IsDisposed || entry.Instance.State == SoundState.Stopped) {
                this.Forget(entry);
            } else {
                this.Apply3D(entry);
            }
        }
    }

    public void Pause() {
        this.paused = true;
        foreach (var entry in this.Snapshot()) {
            if (!entry.Instance.IsDisposed && entry.Instance.State == SoundState.Playing)
                entry.Instance.Pause();
        }
    }

    public void Resume() {
        this.paused = false;
        foreach (var entry in this.Snapshot()) {
            if (!entry.Instance.IsDisposed && entry.Instance.State != SoundState.Playing)
                entry.Instance.Resume();
        }
    }

    /// <summary>Stops and forgets every sound.</summary>
    public void Stop() {
        foreach (var entry in this.Snapshot()) {
            if (!entry.Instance.IsDisposed)
                entry.Instance.Stop(true);
            this.Forget(entry);
        }
    }

    public IEnumerator<Entry> GetEnumerator() => ((IEnumerable<Entry>) this.Snapshot()).GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

    private Entry[] Snapshot() {
        lock (this.playing)
            return this.playing.ToArray();
    }

    private void Forget(Entry entry) {
        lock (this.playing)
            this.playing.Remove(entry);
        entry.OnStopped?.Invoke(entry.Instance);
        if (!entry.Instance.IsDisposed)
            entry.Instance.Dispose();
    }

    private void Apply3D(Entry entry) {
        if (entry.Emitter != null && this.listeners.Length > 0 && !entry.Instance.IsDisposed)
            entry.Instance.Apply3D(this.listeners, entry.Emitter);
    }

    /// <summary>A tracked sound: the instance, what to do when it stops, and its emitter (or null).</summary>
    public readonly record struct Entry(SoundEffectInstance Instance, Action<SoundEffectInstance> OnStopped, AudioEmitter Emitter);

}
