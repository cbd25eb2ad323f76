// Part of the replacement for the MLEM.Ui library, written from the game's calls: a picture.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Graphics;
using MLEM.Misc;
using MLEM.Textures;

namespace MLEM.Ui.Elements;

/// <summary>Draws a <see cref="TextureRegion"/> (or the result of <see cref="GetTextureCallback"/>, asked every update; null draws nothing)
/// fitted into the element, keeping its aspect ratio and centred. With scaleToImage, the element takes the texture's size.</summary>
public class Image : Element {

    public delegate TextureRegion TextureCallback(Image image);

    private TextureRegion texture;
    private readonly bool scaleToImage;

    public TextureCallback GetTextureCallback;
    public Color Color = Color.White;
    public SpriteEffects ImageEffects = SpriteEffects.None;
    public bool MaintainImageAspect = true;

    public TextureRegion Texture {
        get => this.texture;
        set {
            if (this.texture == value)
                return;
            var resize = this.scaleToImage && (this.texture == null || value == null || this.texture.Size != value.Size);
            this.texture = value;
            if (resize)
                this.SetAreaDirty();
        }
    }

    public Image(Anchor anchor, Vector2 size, TextureRegion texture, bool scaleToImage = false) : base(anchor, size) {
        this.texture = texture;
        this.scaleToImage = scaleToImage;
        this.CanBeSelected = false;
        this.CanBeMoused = false;
    }

    public Image(Anchor anchor, Vector2 size, TextureCallback getTextureCallback, bool scaleToImage = false) : this(anchor, size, (TextureRegion) null, scaleToImage) {
        this.GetTextureCallback = getTextureCallback;
    }

    protected override Vector2 CalcActualSize(RectangleF parentArea) {
        var tex = this.Texture;
        if (!this.scaleToImage || tex == null)
            return base.CalcActualSize(parentArea);
        return tex.Size.ToVector2() * this.Scale + new Vector2(this.Padding.Width, this.Padding.Height) * this.Scale;
    }

    public override void Update(GameTime time) {
        if (this.GetTextureCallback != null)
            this.Texture = this.GetTextureCallback(this);
        base.Update(time);
    }

    public override void Draw(GameTime time, SpriteBatch batch, float alpha, SpriteBatchContext context) {
        // the texture callback runs in Update only: callers render into textures there (the lot import preview), which can't happen inside a draw
        var tex = this.Texture;
        if (tex != null && tex.Width > 0 && tex.Height > 0) {
            var area = this.DisplayArea;
            var scale = new Vector2(area.Width / tex.Width, area.Height / tex.Height);
            if (this.MaintainImageAspect)
                scale = new Vector2(Math.Min(scale.X, scale.Y));
            var size = new Vector2(tex.Width, tex.Height) * scale;
            var pos = area.Location + (new Vector2(area.Width, area.Height) - size) / 2;
            batch.Draw(tex.Texture, pos, tex.Area, this.Color * alpha, 0, Vector2.Zero, scale, this.ImageEffects, 0);
        }
        base.Draw(time, batch, alpha, context);
    }

}
