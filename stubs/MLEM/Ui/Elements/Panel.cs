// Part of the replacement for the MLEM.Ui library, written from the game's calls: a textured box that lays out
// its children and can scroll them.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Graphics;
using MLEM.Misc;
using MLEM.Textures;
using MLEM.Ui.Style;

namespace MLEM.Ui.Elements;

/// <summary>A box drawn with <see cref="Texture"/> (none when null). With scrollOverflow, children are clipped to the panel and scrolled by
/// its <see cref="ScrollBar"/> (a child of the panel that stays through <see cref="RemoveChildren"/>), which the mouse wheel moves;
/// the content area leaves room for the bar on the right. It is a <see cref="Group"/> (the game picks "a group or the panel" with ??).</summary>
public class Panel : Group {

    /// <summary>The width of a scroll bar, in units.</summary>
    private const float ScrollBarWidth = 4;

    private StyleProp<NinePatch> texture;
    private readonly bool scrollOverflow;
    private Element lastSelected;

    public Color DrawColor = Color.White;
    /// <summary>The bar that scrolls the content (null unless the panel was made with scrollOverflow).</summary>
    public readonly ScrollBar ScrollBar;
    /// <summary>The gap between the content area and the scroll bar, in units.</summary>
    public float ScrollBarOffset = 1;

    public NinePatch Texture {
        get => this.texture.OrDefault(this.Style.Value?.PanelTexture);
        set => this.texture = value;
    }

    public Panel(Anchor anchor, Vector2 size, Vector2 positionOffset = default, bool setHeightBasedOnChildren = false, bool scrollOverflow = false, bool autoHideScrollbar = true) : base(anchor, size, setHeightBasedOnChildren) {
        this.PositionOffset = positionOffset;
        this.ChildPadding = new Padding(5);
        this.scrollOverflow = scrollOverflow;
        if (scrollOverflow) {
            this.ScrollBar = this.AddChild(new ScrollBar(Anchor.TopRight, new Vector2(ScrollBarWidth, 1), 8, 0) {
                StepPerScroll = 10,
                AutoHideWhenEmpty = autoHideScrollbar,
                IsHidden = autoHideScrollbar,
                CanAutoAnchorsAttach = false
            });
        }
    }

    /// <summary>Removes the matching children, but never the panel's own <see cref="ScrollBar"/>.</summary>
    public override void RemoveChildren(Func<Element, bool> condition = null) {
        base.RemoveChildren(c => c != this.ScrollBar && (condition == null || condition(c)));
        // a panel emptied of its content starts at the top again
        if (this.ScrollBar != null && this.Children.Count == 1)
            this.ScrollBar.CurrentValue = 0;
    }

    public override void ForceUpdateArea() {
        if (this.ScrollBar != null)
            this.ScrollBar.PositionOffset = new Vector2(-ScrollBarWidth - this.ScrollBarOffset, 0);
        base.ForceUpdateArea();
        if (this.ScrollBar != null && this.System != null) {
            var lowest = this.GetLowestChild(c => c != this.ScrollBar);
            var inner = this.ChildPaddedArea;
            this.ScrollBar.MaxValue = lowest == null ? 0 : Math.Max(0, lowest.UnscrolledArea.Bottom - inner.Bottom) / this.Scale;
            this.ApplyScrollOffset();
        }
    }

    /// <summary>The content area: with a scroll bar, it leaves room for the bar on the right.</summary>
    public override RectangleF ChildPaddedArea {
        get {
            var area = base.ChildPaddedArea;
            if (this.ScrollBar != null)
                area.Width = Math.Max(0, area.Width - (ScrollBarWidth + this.ScrollBarOffset) * this.Scale);
            return area;
        }
    }

    /// <summary>Moves every element inside the panel by the scroll amount (added to the panel's own scroll offset).</summary>
    private void ApplyScrollOffset() {
        var offset = this.ScrollOffset - new Vector2(0, this.ScrollBar.CurrentValue * this.Scale);
        foreach (var child in this.Children) {
            if (child != this.ScrollBar)
                SetScrollOffset(child, offset);
        }
    }

    private static void SetScrollOffset(Element element, Vector2 offset) {
        element.ScrollOffset = offset;
        if (element is Panel { ScrollBar: not null } panel) {
            panel.ApplyScrollOffset();
            return;
        }
        foreach (var child in element.Children)
            SetScrollOffset(child, offset);
    }

    public override void Update(GameTime time) {
        if (this.ScrollBar != null && this.System != null) {
            this.UpdateAreaIfDirty();
            // the mouse wheel scrolls the innermost scrolling panel under the mouse
            var input = this.Input;
            var wheel = input.ScrollWheel - input.LastScrollWheel;
            if (wheel != 0 && !this.ScrollBar.IsHidden && this.IsInnermostScrollingPanel(this.Controls.MousedElement))
                this.ScrollBar.CurrentValue -= Math.Sign(wheel) * this.ScrollBar.StepPerScroll;
            // keep a newly selected element in view
            var selected = this.Root?.SelectedElement;
            if (selected != this.lastSelected) {
                this.lastSelected = selected;
                if (selected != null && selected != this.ScrollBar && this.Controls.IsAutoNavMode && this.IsInnermostScrollingPanel(selected)) {
                    var inner = this.ChildPaddedArea;
                    var area = selected.Area;
                    if (area.Y < inner.Y)
                        this.ScrollBar.CurrentValue -= (inner.Y - area.Y) / this.Scale;
                    else if (area.Bottom > inner.Bottom)
                        this.ScrollBar.CurrentValue += (area.Bottom - inner.Bottom) / this.Scale;
                }
            }
            this.ApplyScrollOffset();
        }
        base.Update(time);
    }

    private bool IsInnermostScrollingPanel(Element element) {
        for (var e = element; e != null; e = e.Parent) {
            if (e is Panel { ScrollBar: not null } panel)
                return panel == this;
        }
        return false;
    }

    public override void Draw(GameTime time, SpriteBatch batch, float alpha, SpriteBatchContext context) {
        if (this.Texture != null)
            batch.Draw(this.Texture, this.DisplayArea, this.DrawColor * alpha, this.Scale);
        if (this.ScrollBar != null)
            this.ApplyScrollOffset();
        base.Draw(time, batch, alpha, context);
    }

    protected override void DrawChildren(GameTime time, SpriteBatch batch, float alpha, SpriteBatchContext context) {
        if (this.ScrollBar == null) {
            base.DrawChildren(time, batch, alpha, context);
            return;
        }
        WidgetHelper.DrawClipped(batch, context, this.ClipArea, c => base.DrawChildren(time, batch, alpha, c));
    }

    /// <summary>Where a scrolling panel's children are visible: the panel's width and its content area's height.</summary>
    private RectangleF ClipArea {
        get {
            var display = this.DisplayArea;
            var inner = ElementHelper.Shrink(display, this.ChildPadding, this.Scale);
            return new RectangleF(display.X, inner.Y, display.Width, inner.Height);
        }
    }

    /// <summary>For a scrolling panel, children are only found inside the visible area.</summary>
    public override Element GetElementUnderPos(Vector2 position) {
        if (this.ScrollBar == null || this.IsHidden)
            return base.GetElementUnderPos(position);
        var pos = this.TransformInverse(position);
        if (this.ClipArea.Contains(pos))
            return base.GetElementUnderPos(position);
        return this.CanBeMoused && this.DisplayArea.Contains(pos) ? this : null;
    }

}
