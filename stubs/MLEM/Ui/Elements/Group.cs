// Part of the replacement for the MLEM.Ui library, written from the game's calls: an invisible container.
using Microsoft.Xna.Framework;

namespace MLEM.Ui.Elements;

/// <summary>An invisible element holding others; by default its height follows its children. It can be moused
/// (so it counts as UI under the cursor) unless CanBeMoused is cleared, but it is never selected.</summary>
public class Group : Element {

    public Group(Anchor anchor, Vector2 size, bool setHeightBasedOnChildren = true) : base(anchor, size) {
        this.SetHeightBasedOnChildren = setHeightBasedOnChildren;
        this.CanBeSelected = false;
    }

}
