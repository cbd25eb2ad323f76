// Part of the replacement for the MLEM library, written from the game's calls.
using Microsoft.Xna.Framework.Audio;

namespace MLEM.Sound;

/// <summary>A sound effect together with the volume, pitch and pan to play it with.</summary>
public class SoundEffectInfo {

    public readonly SoundEffect Sound;
    public float Volume;
    public float Pitch;
    public float Pan;

    public SoundEffectInfo(SoundEffect sound, float volume = 1, float pitch = 0, float pan = 0) {
        this.Sound = sound;
        this.Volume = volume;
        this.Pitch = pitch;
        this.Pan = pan;
    }

    /// <summary>Plays the sound once; false if it could not be played (e.g. too many sounds at once).</summary>
    public bool Play(float volumeMultiplier = 1) => this.Sound.Play(Math.Clamp(this.Volume * volumeMultiplier, 0, 1), this.Pitch, this.Pan);

}
