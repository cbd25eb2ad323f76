/*
 * The bathtub draws as normal furniture and, while its serialized HasWater flag is set, draws a
 * water layer over it. That layer comes from a texture set loaded once in the constructor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Graphics;
using MLEM.Misc;
using MLEM.Textures;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using TinyLife.World;

namespace TinyLife.Objects;

public class Bathtub : Furniture
{
    [DataMember]
    public bool HasWater;

    private readonly Dictionary<Direction2, TextureRegion[]> waterTextures;

    public Bathtub(Guid id, FurnitureType type, int[] colors, Map map, Vector2 pos, float floor) : base(id, type, colors, map, pos, floor)
    {
        // Loads textures named after the type's settings name plus "Water", with a single color
        // layer.
        this.waterTextures = FurnitureType.GetTextures($"{type.Settings.Name}Water", 1);
    }

    public override void Draw(GameTime time, object batch, Vector2 pos, float floor, Vector2 drawPos, Color? overrideColor,
        Direction2 rotation, int[] colors, float drawScale, bool pivot, ParentInfo parent, float depthOffset,
        List<StaticSpriteBatch.Item> items)
    {
        base.Draw(time, batch, pos, floor, drawPos, overrideColor, rotation, colors, drawScale, pivot, parent, depthOffset, items);

        // If there is no water texture for this rotation, nothing extra is drawn. The +0.001 depth
        // offset sorts the water just above the tub, and it is tinted white unless an override
        // color is given.
        if (this.HasWater && this.waterTextures.TryGetValue(rotation, out var waterTexture))
            this.Type.DrawColumns(this.Map, pos, floor, batch, drawPos, rotation, waterTexture[0], overrideColor ?? Color.White, drawScale, items,
                                  pivot, parent, depthOffset + 0.001f);
    }
}
