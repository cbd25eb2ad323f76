// Part of the replacement for the MLEM.Ui library, written from the game's calls: an empty spacer line.
using Microsoft.Xna.Framework;

namespace MLEM.Ui.Elements;

/// <summary>An empty, full-width, auto-anchored element of the given height.</summary>
public class VerticalSpace : Element {

    public VerticalSpace(float height) : base(Anchor.AutoCenter, new Vector2(1, height)) {
        this.CanBeSelected = false;
        this.CanBeMoused = false;
    }

}
