/*
 * A chimney spawns smoke particles while it is drawn, in the world and in a room with at least one
 * Fireplace that is not disabled. All() returns true for an empty sequence, so a room with no
 * fireplaces gives no smoke.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using MLEM.Extensions;
using MLEM.Misc;
using TinyLife.Actions;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Objects;

public class Chimney : Furniture, IUpdatingObject
{
    public Chimney(Guid id, FurnitureType type, int[] colors, Map map, Vector2 pos, float floor) : base(id, type, colors, map, pos, floor)
    {
    }

    public void Update(Microsoft.Xna.Framework.GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        if (this.HideFromDraw || !this.IsInWorld)
            return;

        if (this.CurrentRoom == null || this.CurrentRoom.GetObjects<Fireplace>().All(f => f.IsDisabled))
            return;

        // Each Update has a 15% chance to spawn one particle, lasting 5 to 15 seconds.
        if (Random.NextSingle() <= 0.15f)
            Particle.Spawn(this.Map, this.Position, p => new Particle(TextureHandler.ParticleTexture[2, 0], TimeSpan.FromSeconds(Random.NextSingle(5, 15)), p, this.Floor)
            {
                // The x offset falls in [-0.25, 0.25) and the y offset in [-0.3, 0.2) around the
                // chimney position.
                CameraOffset = new Vector2(Random.NextSingle(0, 0.5f) - 0.25f, Random.NextSingle(0, 0.5f) - 0.3f),
                CameraMotion = new Vector2(-0.005f * Random.NextSingle(1, 1.5f), -0.005f * Random.NextSingle(1, 1.5f)),
                ScaleFunction = Easings.AndReverse(Easings.ScaleOutput(Easings.InOutSine, 0, 2f)),
                ParentInfo = this.ParentInfo,
                ForceOutside = true,
                DepthOffset = 0.01f
            });
    }
}
