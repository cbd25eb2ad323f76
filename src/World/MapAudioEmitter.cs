using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using TinyLife.Utilities;

namespace TinyLife.World;

/// <summary>
/// Audio emitter that also stores the floor and world position, since this is also required for sound conversion.
/// </summary>
public class MapAudioEmitter : AudioEmitter
{
    /// <summary>
    /// The base Position is kept in sound space, so the raw world position and floor are stored
    /// here to rebuild it whenever either one changes.
    /// </summary>
    private Vector2 worldPos;
    private float floor;

    public Vector2 WorldPosition
    {
        get => this.worldPos;
        set
        {
            this.worldPos = value;
            this.Position = value.ToSoundPos(this.Floor);
        }
    }

    public float Floor
    {
        get => this.floor;
        set
        {
            this.floor = value;
            this.Position = this.WorldPosition.ToSoundPos(value);
        }
    }

    /// <summary>
    /// Initializes a new map audio emitter.
    /// </summary>
    /// <param name="worldPosition">Position that will be used for the emitter.</param>
    /// <param name="floor">Current floor the emitter is located in.</param>
    public MapAudioEmitter(Vector2 worldPosition, float floor)
    {
        // Setting WorldPosition first converts with the default floor of 0. Setting Floor
        // afterwards recomputes Position with the real floor.
        this.WorldPosition = worldPosition;
        this.Floor = floor;
    }
}
