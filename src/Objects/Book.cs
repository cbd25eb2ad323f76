/*
 * A book draws either its normal furniture sprite or, while IsOpen is set, an alternate open-book
 * texture set.
 */
using Microsoft.Xna.Framework;
using MLEM.Graphics;
using MLEM.Misc;
using MLEM.Textures;
using System;
using System.Collections.Generic;
using System.Linq;
using TinyLife.World;

namespace TinyLife.Objects;

public class Book : Furniture
{
    public bool IsOpen;

    private readonly Dictionary<Direction2, TextureRegion[]> openTextures;

    public Book(Guid id, FurnitureType type, int[] colors, Map map, Vector2 pos, float floor) : base(id, type, colors, map, pos, floor)
    {
        // Loads textures named "Open" plus the texture name, with one layer per color, and only
        // for rotations the type supports.
        this.openTextures = FurnitureType.GetTextures($"Open{type.Settings.TextureName}", colors.Length, type.Rotations.Contains);
    }

    public override void Draw(GameTime time, object batch, Vector2 pos, float floor, Vector2 drawPos, Color? overrideColor, Direction2 rotation, int[] colors,
        float drawScale, bool pivot, ParentInfo parent, float depthOffset, System.Collections.Generic.List<StaticSpriteBatch.Item> items)
    {
        // When open, the base draw is replaced entirely, not layered on. The rotation must be one
        // the type supports, because openTextures holds only those keys.
        if (this.IsOpen)
            this.Type.DrawLayers(this.Map, pos, floor, batch, drawPos, rotation, this.openTextures[rotation], colors, drawScale, items,
                                 pivot, parent, overrideColor, depthOffset);
        else
            base.Draw(time, batch, pos, floor, drawPos, overrideColor, rotation, colors, drawScale, pivot, parent, depthOffset, items);
    }
}
