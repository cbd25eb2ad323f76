// Part of the replacement for the MLEM.Ui library, written from the game's calls: a progress bar.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Extensions;
using MLEM.Graphics;
using MLEM.Misc;

namespace MLEM.Ui.Elements;

/// <summary>A bar filled with <see cref="ProgressColor"/> in <see cref="Direction"/> by <see cref="CurrentValue"/> / <see cref="MaxValue"/>,
/// over a <see cref="Color"/> background.</summary>
public class ProgressBar : Element {

    private float currentValue;

    public readonly Direction2 Direction;
    public float MaxValue;
    public Color Color = Color.Black * 0.5F;
    public Color ProgressColor = Color.Red;

    public float CurrentValue {
        get => this.currentValue;
        set => this.currentValue = MathHelper.Clamp(value, 0, this.MaxValue);
    }

    public ProgressBar(Anchor anchor, Vector2 size, Direction2 direction, float maxValue, float currentValue = 0) : base(anchor, size) {
        this.Direction = direction;
        this.MaxValue = maxValue;
        this.CurrentValue = currentValue;
        this.CanBeSelected = false;
        this.CanBeMoused = false;
    }

    public override void Draw(GameTime time, SpriteBatch batch, float alpha, SpriteBatchContext context) {
        var area = this.DisplayArea;
        var blank = batch.GetBlankTexture();
        // Background and fill are plain blank-texture rectangles in fixed colours, with no
        // nine-patch texture or padding, whereas MLEM takes its textures, colours and progress
        // padding from the UI style.
        batch.Draw(blank, area.Location, null, this.Color * alpha, 0, Vector2.Zero, new Vector2(area.Width, area.Height), SpriteEffects.None, 0);
        var progress = this.MaxValue > 0 ? this.CurrentValue / this.MaxValue : 0;
        var fill = this.Direction switch {
            Direction2.Left => new RectangleF(area.Right - area.Width * progress, area.Y, area.Width * progress, area.Height),
            Direction2.Up => new RectangleF(area.X, area.Bottom - area.Height * progress, area.Width, area.Height * progress),
            Direction2.Down => new RectangleF(area.X, area.Y, area.Width, area.Height * progress),
            _ => new RectangleF(area.X, area.Y, area.Width * progress, area.Height)
        };
        batch.Draw(blank, fill.Location, null, this.ProgressColor * alpha, 0, Vector2.Zero, new Vector2(fill.Width, fill.Height), SpriteEffects.None, 0);
        base.Draw(time, batch, alpha, context);
    }

}
