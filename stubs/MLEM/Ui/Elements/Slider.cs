// Part of the replacement for the MLEM.Ui library, written from the game's calls: a horizontal value slider.
using Microsoft.Xna.Framework;

namespace MLEM.Ui.Elements;

/// <summary>A horizontal <see cref="ScrollBar"/> used to pick a value; it can be selected, and a selected slider moves by gamepad left and right.</summary>
public class Slider : ScrollBar {

    public Slider(Anchor anchor, Vector2 size, int scrollerSize, float maxValue) : base(anchor, size, scrollerSize, maxValue, true) {
        this.CanBeSelected = true;
    }

}
