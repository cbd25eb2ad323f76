// Part of the replacement for the MLEM.Ui library, written from the game's calls: a radio button.
using Microsoft.Xna.Framework;
using MLEM.Textures;

namespace MLEM.Ui.Elements;

/// <summary>A <see cref="Checkbox"/> of which only one of a <see cref="Group"/> is checked: checking one unchecks the other radio buttons with the
/// same group name anywhere in the same UI root (they may sit in different containers). Pressing it only ever checks it.</summary>
public class RadioButton : Checkbox {

    public string Group;

    public RadioButton(Anchor anchor, Vector2 size, string label, bool defaultChecked = false, string group = "") : base(anchor, size, label, defaultChecked) {
        this.Group = group;
    }

    protected override NinePatch StyleTexture => this.Style.Value?.RadioTexture;
    protected override TextureRegion StyleCheckmark => this.Style.Value?.RadioCheckmark;

    protected override void Toggle() {
        if (!this.IsDisabled)
            this.Checked = true;
    }

    protected override void OnCheckedChanged(bool value) {
        if (!value)
            return;
        var top = this.Root?.Element ?? this.GetParentTree().LastOrDefault();
        if (top == null)
            return;
        foreach (var other in top.GetChildren<RadioButton>(b => b != this && b.Group == this.Group, true))
            other.Checked = false;
    }

}
