// Part of the replacement for the MLEM.Ui library, written from the game's calls: a button that opens a panel of options.
using Microsoft.Xna.Framework;
using MLEM.Input;
using MLEM.Misc;

namespace MLEM.Ui.Elements;

/// <summary>A <see cref="Button"/> that opens and closes its <see cref="Panel"/> of elements below itself, drawn over the elements after it.
/// Pressing the button toggles it, and a click outside of it closes it.</summary>
public class Dropdown : Button {

    public readonly Panel Panel;

    public bool IsOpen {
        get => !this.Panel.IsHidden;
        set {
            this.Panel.IsHidden = !value;
            // draw (and hit-test) the open panel above the dropdown's later siblings
            this.Priority = value ? 10000 : 0;
        }
    }

    public Dropdown(Anchor anchor, Vector2 size, string text = null, string tooltipText = null) : base(anchor, size, text, tooltipText) {
        this.Panel = this.AddChild(new DropdownPanel(this));
        this.OnPressed += _ => this.IsOpen = !this.IsOpen;
    }

    /// <summary>Adds an option to the panel.</summary>
    public void AddElement(Element element) {
        this.Panel.AddChild(element);
    }

    public override void Update(GameTime time) {
        // a click anywhere outside of the dropdown closes it
        if (this.IsOpen && this.Input?.IsPressed(MouseButton.Left) == true) {
            var moused = this.Controls.MousedElement;
            if (moused != this && (moused == null || !moused.GetParentTree().Contains(this)))
                this.IsOpen = false;
        }
        base.Update(time);
    }

    /// <summary>The option panel: as wide as the dropdown, directly below it, its height following its options.</summary>
    private sealed class DropdownPanel : Panel {

        private readonly Dropdown dropdown;

        public DropdownPanel(Dropdown dropdown) : base(Anchor.TopLeft, Vector2.One, Vector2.Zero, true) {
            this.dropdown = dropdown;
            this.IsHidden = true;
            this.CanAutoAnchorsAttach = false;
        }

        private RectangleF DropdownArea => ElementHelper.Shrink(this.dropdown.UnscrolledArea, this.dropdown.Padding, this.Scale);

        protected override Vector2 CalcActualSize(RectangleF parentArea) {
            return new Vector2(this.DropdownArea.Width, base.CalcActualSize(parentArea).Y);
        }

        protected override Vector2 CalcPosition(RectangleF parentArea, Vector2 actualSize) {
            var area = this.DropdownArea;
            return new Vector2(area.X, area.Bottom);
        }

    }

}
