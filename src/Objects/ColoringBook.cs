/*
 * Draws a coloring book whose sprite follows its saved Completion value. It chooses between the
 * furniture type's own textures and two progress stages taken from the same sheet, one and two
 * sprite widths to the right.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using MLEM.Extensions;
using MLEM.Misc;
using MLEM.Textures;
using TinyLife.World;

namespace TinyLife.Objects;

class ColoringBook : Furniture
{
    [DataMember]
    public float Completion;

    private readonly Dictionary<Direction2, TextureRegion[]>[] progressTextures;

    public ColoringBook(Guid id, FurnitureType type, int[] colors, Map map, Vector2 pos, float floor)
        : base(id, type, colors, map, pos, floor)
    {
        this.progressTextures = Enumerable.Range(1, 2).Select(i => this.Type.Textures.ToDictionary(kv => kv.Key, kv => Array.ConvertAll(kv.Value, t => t.OffsetCopy(new Point(t.Area.Width * i, 0))))).ToArray();
    }

    public override void Draw(GameTime time, object batch, Vector2 pos, float floor, Vector2 drawPos, Color? overrideColor,
        Direction2 rotation, int[] colors, float drawScale, bool pivot, ParentInfo parent, float depthOffset,
        List<MLEM.Graphics.StaticSpriteBatch.Item> items)
    {
        // Completion is scaled by the two stages and floored: 0.3 gives 0 and the plain texture,
        // 0.6 gives 1 and the first stage, and 1.0 gives 2 and the second.
        var progIndex = (int)(this.Completion * this.progressTextures.Length).Floor();
        var texture = progIndex <= 0 ? this.Type.Textures[rotation] : this.progressTextures[progIndex - 1][rotation];
        this.Type.DrawLayers(this.Map, pos, floor, batch, drawPos, rotation, texture, colors, drawScale, items, pivot, parent, overrideColor, depthOffset);
    }
}
