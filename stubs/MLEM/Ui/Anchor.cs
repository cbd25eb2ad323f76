// Part of the replacement for the MLEM.Ui library, written from the game's calls: where an element sits in its parent.
namespace MLEM.Ui;

/// <summary>Fixed anchors place an element inside its parent's child-padded area (PositionOffset points inward);
/// Auto anchors place it after the closest older visible sibling that allows attaching.</summary>
public enum Anchor {
    TopLeft,
    TopCenter,
    TopRight,
    CenterLeft,
    Center,
    CenterRight,
    BottomLeft,
    BottomCenter,
    BottomRight,
    /// <summary>Below the previous sibling, left-aligned.</summary>
    AutoLeft,
    /// <summary>Below the previous sibling, centred.</summary>
    AutoCenter,
    /// <summary>Below the previous sibling, right-aligned.</summary>
    AutoRight,
    /// <summary>Right of the previous sibling when it fits, otherwise on a new line.</summary>
    AutoInline,
    /// <summary>Right of the previous sibling, even past the parent's edge.</summary>
    AutoInlineIgnoreOverflow,
    /// <summary>Right of the previous sibling, bottom-aligned with it, even past the parent's edge.</summary>
    AutoInlineBottomIgnoreOverflow
}
