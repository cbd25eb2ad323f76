// Part of the replacement for the MLEM.Ui library, written from the game's calls: a checkbox with a label.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Graphics;
using MLEM.Misc;
using MLEM.Textures;
using MLEM.Ui.Style;

namespace MLEM.Ui.Elements;

/// <summary>A square box (as high as the element) that shows a checkmark while <see cref="Checked"/>, followed by a label.
/// Pressing it toggles <see cref="Checked"/>; <see cref="OnCheckStateChange"/> fires only when the value really changes.</summary>
public class Checkbox : Element {

    public delegate void CheckStateChange(Checkbox box, bool checkd);

    private bool isChecked;
    private StyleProp<NinePatch> texture;
    private StyleProp<TextureRegion> checkmark;

    public CheckStateChange OnCheckStateChange;
    public readonly Paragraph Label;
    public bool IsDisabled;
    public bool CanSelectDisabled;

    public bool Checked {
        get => this.isChecked;
        set {
            if (this.isChecked == value)
                return;
            this.isChecked = value;
            this.OnCheckedChanged(value);
            this.OnCheckStateChange?.Invoke(this, value);
        }
    }

    public NinePatch Texture {
        get => this.texture.OrDefault(this.StyleTexture);
        set => this.texture = value;
    }

    public TextureRegion Checkmark {
        get => this.checkmark.OrDefault(this.StyleCheckmark);
        set => this.checkmark = value;
    }

    public override bool CanBePressed {
        get => base.CanBePressed && !this.IsDisabled;
        set => base.CanBePressed = value;
    }

    public override bool CanBeSelected {
        get => base.CanBeSelected && (!this.IsDisabled || this.CanSelectDisabled);
        set => base.CanBeSelected = value;
    }

    public Checkbox(Anchor anchor, Vector2 size, string label, bool defaultChecked = false) : base(anchor, size) {
        this.isChecked = defaultChecked;
        if (label != null)
            this.Label = this.AddChild(new Paragraph(Anchor.CenterLeft, 1, label));
        // the press toggles the box (an OnPressed callback, so the controls press it and play the sound)
        this.OnPressed += _ => this.Toggle();
    }

    protected virtual NinePatch StyleTexture => this.Style.Value?.CheckboxTexture;
    protected virtual TextureRegion StyleCheckmark => this.Style.Value?.CheckboxCheckmark;

    /// <summary>Called when <see cref="Checked"/> changes, before <see cref="OnCheckStateChange"/>.</summary>
    protected virtual void OnCheckedChanged(bool value) {
    }

    /// <summary>What a press does: a checkbox toggles.</summary>
    protected virtual void Toggle() {
        if (!this.IsDisabled)
            this.Checked = !this.Checked;
    }

    /// <summary>The box: a square as high as the element, at its left.</summary>
    private RectangleF BoxArea {
        get {
            var area = this.DisplayArea;
            return new RectangleF(area.Location, new Vector2(area.Height, area.Height));
        }
    }

    public override void ForceUpdateArea() {
        // the label starts after the box
        if (this.Label != null && this.System != null) {
            var box = this.Size.Y > 1 ? this.Size.Y : this.BoxArea.Height / this.Scale;
            var offset = new Vector2(box + 3 - this.ChildPadding.Left, 0);
            this.Label.PositionOffset = offset;
            this.Label.AutoSizeAddedAbsolute = new Vector2(-offset.X, 0);
        }
        base.ForceUpdateArea();
    }

    public override void Draw(GameTime time, SpriteBatch batch, float alpha, SpriteBatchContext context) {
        var box = this.BoxArea;
        var color = (this.IsDisabled ? Color.Gray : this.IsMouseOver ? Color.LightGray : Color.White) * alpha;
        if (this.Texture != null)
            batch.Draw(this.Texture, box, color, this.Scale);
        var mark = this.Checkmark;
        if (this.Checked && mark != null) {
            var pad = box.Width / 6;
            batch.Draw(mark, new RectangleF(box.X + pad, box.Y + pad, box.Width - pad * 2, box.Height - pad * 2), Color.White * alpha);
        }
        base.Draw(time, batch, alpha, context);
    }

}
