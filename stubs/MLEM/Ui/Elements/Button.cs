// Part of the replacement for the MLEM.Ui library, written from the game's calls: a pressable button.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Graphics;
using MLEM.Formatting;
using MLEM.Textures;
using MLEM.Ui.Style;

namespace MLEM.Ui.Elements;

/// <summary>A button drawn with <see cref="Texture"/>, tinted when hovered or disabled, with an optional centred <see cref="Text"/> and <see cref="Tooltip"/>.
/// A disabled button can't be pressed (and is only selectable with <see cref="CanSelectDisabled"/>); <see cref="AutoDisableCondition"/> sets it every update.</summary>
public class Button : Element {

    private StyleProp<NinePatch> texture;
    private bool isDisabled;

    /// <summary>The text paragraph (null when the button was made without text).</summary>
    public Paragraph Text;
    /// <summary>The tooltip (null when the button was made without tooltip text).</summary>
    public Tooltip Tooltip;
    public Func<Button, bool> AutoDisableCondition;
    public bool CanSelectDisabled;

    public NinePatch Texture {
        get => this.texture.OrDefault(this.Style.Value?.ButtonTexture);
        set => this.texture = value;
    }

    public bool IsDisabled {
        get => this.isDisabled;
        set => this.isDisabled = value;
    }

    public bool TruncateTextIfLong {
        get => this.Text?.TruncateIfLong ?? false;
        set {
            if (this.Text != null)
                this.Text.TruncateIfLong = value;
        }
    }

    public override bool CanBePressed {
        get => base.CanBePressed && !this.IsDisabled;
        set => base.CanBePressed = value;
    }

    public override bool CanBeSelected {
        get => base.CanBeSelected && (!this.IsDisabled || this.CanSelectDisabled);
        set => base.CanBeSelected = value;
    }

    public Button(Anchor anchor, Vector2 size, string text = null, string tooltipText = null) : base(anchor, size) {
        if (text != null) {
            this.Text = this.AddChild(new Paragraph(Anchor.Center, 1, text, true) {
                Alignment = TextAlignment.Center
            });
        }
        if (tooltipText != null)
            this.Tooltip = new Tooltip(tooltipText, this);
    }

    public override void Update(GameTime time) {
        if (this.AutoDisableCondition != null)
            this.IsDisabled = this.AutoDisableCondition(this);
        base.Update(time);
    }

    public override void Draw(GameTime time, SpriteBatch batch, float alpha, SpriteBatchContext context) {
        var tex = this.Texture;
        if (tex != null) {
            var style = this.Style.Value;
            var color = Color.White;
            if (this.IsDisabled)
                color = style?.ButtonDisabledColor ?? Color.Gray;
            else if (this.IsMouseOver || this.IsSelected && this.Controls?.IsAutoNavMode == true)
                color = style?.ButtonHoveredColor ?? Color.LightGray;
            batch.Draw(tex, this.DisplayArea, color * alpha, this.Scale);
        }
        base.Draw(time, batch, alpha, context);
    }

}
