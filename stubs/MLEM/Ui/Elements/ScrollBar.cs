// Part of the replacement for the MLEM.Ui library, written from the game's calls: a scroll bar (a Panel's, or a Slider).
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MLEM.Graphics;
using MLEM.Input;
using MLEM.Misc;
using MLEM.Textures;
using MLEM.Ui.Style;

namespace MLEM.Ui.Elements;

/// <summary>A bar with a scroller that picks a value between 0 and <see cref="MaxValue"/>: dragged with the mouse, moved by the wheel
/// (for a Panel's bar, by the panel) and, when it is a selected <see cref="Horizontal"/> slider, by gamepad left and right.</summary>
public class ScrollBar : Element {

    public delegate void ValueChanged(Element element, float value);

    private float currentValue;
    private float maxValue;
    private StyleProp<NinePatch> background;
    private StyleProp<NinePatch> scrollerTexture;

    public ValueChanged OnValueChanged;
    /// <summary>The length of the scroller along the bar, in units.</summary>
    public float ScrollerSize;
    public readonly bool Horizontal;
    /// <summary>How much one wheel notch (or gamepad step) changes the value.</summary>
    public float StepPerScroll = 1;
    /// <summary>Hide the bar while <see cref="MaxValue"/> is 0.</summary>
    public bool AutoHideWhenEmpty;
    /// <summary>True while the scroller is being dragged.</summary>
    public bool IsBeingScrolled { get; private set; }

    public float CurrentValue {
        get => this.currentValue;
        set {
            var val = MathHelper.Clamp(value, 0, this.maxValue);
            if (val == this.currentValue)
                return;
            this.currentValue = val;
            this.OnValueChanged?.Invoke(this, val);
        }
    }

    public float MaxValue {
        get => this.maxValue;
        set {
            this.maxValue = Math.Max(0, value);
            if (this.currentValue > this.maxValue)
                this.CurrentValue = this.maxValue;
            if (this.AutoHideWhenEmpty && this.IsHidden != this.maxValue <= 0)
                this.IsHidden = this.maxValue <= 0;
        }
    }

    public NinePatch Background {
        get => this.background.OrDefault(this.Style.Value?.ScrollBarBackground);
        set => this.background = value;
    }

    public NinePatch ScrollerTexture {
        get => this.scrollerTexture.OrDefault(this.Style.Value?.ScrollBarScrollerTexture);
        set => this.scrollerTexture = value;
    }

    public ScrollBar(Anchor anchor, Vector2 size, int scrollerSize, float maxValue, bool horizontal = false) : base(anchor, size) {
        this.ScrollerSize = scrollerSize;
        this.maxValue = Math.Max(0, maxValue);
        this.Horizontal = horizontal;
        this.CanBeSelected = false;
    }

    /// <summary>Where the scroller is drawn.</summary>
    private RectangleF ScrollerArea {
        get {
            var area = this.DisplayArea;
            var progress = this.maxValue > 0 ? this.currentValue / this.maxValue : 0;
            var size = this.ScrollerSize * this.Scale;
            return this.Horizontal
                ? new RectangleF(area.X + (area.Width - size) * progress, area.Y, size, area.Height)
                : new RectangleF(area.X, area.Y + (area.Height - size) * progress, area.Width, size);
        }
    }

    public override void Update(GameTime time) {
        var input = this.Input;
        if (input != null) {
            if (this.IsMouseOver && input.IsPressed(MouseButton.Left))
                this.IsBeingScrolled = true;
            if (this.IsBeingScrolled) {
                if (input.IsDown(MouseButton.Left)) {
                    var area = this.DisplayArea;
                    var mouse = WidgetHelper.GetMousePosition(this);
                    var size = this.ScrollerSize * this.Scale;
                    var progress = this.Horizontal ? (mouse.X - area.X - size / 2) / (area.Width - size) : (mouse.Y - area.Y - size / 2) / (area.Height - size);
                    this.CurrentValue = MathHelper.Clamp(progress, 0, 1) * this.maxValue;
                } else {
                    this.IsBeingScrolled = false;
                }
            }
            if (this.Horizontal && this.IsSelected && this.Controls.IsAutoNavMode) {
                if (input.IsPressed(Buttons.DPadLeft) || input.IsPressed(Buttons.LeftThumbstickLeft))
                    this.CurrentValue -= this.StepPerScroll;
                else if (input.IsPressed(Buttons.DPadRight) || input.IsPressed(Buttons.LeftThumbstickRight))
                    this.CurrentValue += this.StepPerScroll;
            }
        }
        base.Update(time);
    }

    public override void Draw(GameTime time, SpriteBatch batch, float alpha, SpriteBatchContext context) {
        if (this.Background != null)
            batch.Draw(this.Background, this.DisplayArea, Color.White * alpha, this.Scale);
        if (this.ScrollerTexture != null)
            batch.Draw(this.ScrollerTexture, this.ScrollerArea, Color.White * alpha, this.Scale);
        base.Draw(time, batch, alpha, context);
    }

}
