// Part of the replacement for the MLEM.Ui library, written from the game's calls: a group whose children give way to each other.
using Microsoft.Xna.Framework;
using MLEM.Misc;

namespace MLEM.Ui.Elements;

/// <summary>A group whose children are laid out as usual and then squished so they don't overlap: a child gives way
/// to every child added after it, shrinking from the side the later child covers.</summary>
public class SquishingGroup : Group {

    public SquishingGroup(Anchor anchor, Vector2 size) : base(anchor, size, false) {
    }

    public override void ForceUpdateArea() {
        base.ForceUpdateArea();
        if (this.AreaDirty)
            return;
        var children = this.GetChildren(c => !c.IsHidden).ToList();
        for (var i = 0; i < children.Count; i++) {
            var area = children[i].UnscrolledArea;
            var (l, t, r, b) = (area.X, area.Y, area.Right, area.Bottom);
            for (var j = i + 1; j < children.Count; j++) {
                var o = children[j].UnscrolledArea;
                if (o.X >= r || o.Right <= l || o.Y >= b || o.Bottom <= t)
                    continue;
                // give way along the axis that loses the least
                var cutBottom = b - o.Y;
                var cutTop = o.Bottom - t;
                var cutRight = r - o.X;
                var cutLeft = o.Right - l;
                var min = Math.Min(Math.Min(cutBottom, cutTop), Math.Min(cutRight, cutLeft));
                if (min == cutBottom)
                    b = o.Y;
                else if (min == cutTop)
                    t = o.Bottom;
                else if (min == cutRight)
                    r = o.X;
                else
                    l = o.Right;
            }
            if (l != area.X || t != area.Y || r != area.Right || b != area.Bottom)
                children[i].SetAreaAndUpdateChildren(new Vector2(l, t), new Vector2(Math.Max(0, r - l), Math.Max(0, b - t)));
        }
    }

}
