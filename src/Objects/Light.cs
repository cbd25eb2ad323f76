/*
 * Describes a light drawn as a tinted, scaled texture at a map position and floor, listed in the
 * lights of the map section it lies in. Setting Position keeps that listing in step; Draw skips
 * disabled lights and turns the size in tiles into a pixel scale.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Extensions;
using MLEM.Misc;
using MLEM.Textures;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Objects;

public class Light
{
    public readonly Map Map;
    public readonly TextureRegion Texture;

    public Vector2 CameraOffset;
    public float Floor;

    public Vector2 DrawPosOffset;

    public Vector2 Size;
    public float Rotation;
    public Color Color;
    public bool IsDisabled;

    public static readonly TextureRegion CircleTexture = TextureHandler.LightTexture[0, 0];

    private Vector2 position;
    public Vector2 Position
    {
        get => this.position;
        set
        {
            var prevSection = Map.GetSectionPos(this.position.ToPoint());
            var sect = Map.GetSectionPos(value.ToPoint());
            if (prevSection != sect)
            {
                // The light is only added to the new section if it was listed in the old one, so
                // setting Position in the constructor, before any registration, adds nothing.
                if (this.Map.GetSection(this.position.ToPoint()).Lights.Remove(this))
                    this.Map.GetSection(value.ToPoint()).Lights.Add(this);
            }

            this.position = value;
        }
    }
    public float Scale = 1f;

    public Light(Map map, Vector2 position, float floor, TextureRegion texture, Vector2 size, Color color)
    {
        this.Map = map;
        this.Texture = texture;
        this.Position = position;
        this.Floor = floor;
        this.Size = size;
        this.Color = color;
    }

    public virtual void Draw(GameTime time, SpriteBatch batch)
    {
        if (this.IsDisabled)
            return;

        var origin = this.Texture.Size.ToVector2() / 2f;
        var drawPos = (this.Position + this.DrawPosOffset).ToScreenPos(this.Floor) - this.CameraOffset.ToScreenPos(0, false, false);
        // Size is in tiles: with Size (2, 1), Scale 1 and a 32×32 texture, the scale is
        // (2/32·Tile.Width, 1/32·Tile.Height), so the texture spans two tiles wide and one high.
        var scale = this.Size * this.Scale / this.Texture.Size.ToVector2() * new Vector2(Tile.Width, Tile.Height);
        batch.Draw(this.Texture, drawPos, this.Color.Invert(), this.Rotation, origin, scale, SpriteEffects.None, 0);
    }
}
