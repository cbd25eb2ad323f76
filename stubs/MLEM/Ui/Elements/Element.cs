// Part of the replacement for the MLEM.Ui library, written from the game's calls: the base of every UI element
// (tree, layout by anchors and sizes, drawing, input hooks and callbacks).
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MLEM.Graphics;
using MLEM.Input;
using MLEM.Misc;
using MLEM.Sound;
using MLEM.Textures;
using MLEM.Ui.Style;

namespace MLEM.Ui.Elements;

public abstract class Element : GenericDataHolder {

    public delegate void GenericCallback(Element element);
    public delegate void DrawCallback(Element element, GameTime time, SpriteBatch batch, float alpha);
    public delegate void TimeCallback(Element element, GameTime time);
    public delegate void OtherElementCallback(Element element, Element otherElement);

    /// <summary>The children in the order they were added (GetChildren order). Change only through AddChild/RemoveChild.</summary>
    protected internal readonly List<Element> Children = new();
    private List<Element> sortedChildren;

    private Anchor anchor;
    private Vector2 size;
    private Vector2 positionOffset;
    private Padding padding;
    private Padding childPadding;
    private Vector2 autoSizeAddedAbsolute;
    private bool setWidthBasedOnChildren, setHeightBasedOnChildren, treatSizeAsMinimum, preventParentSpill, isHidden;
    private bool canAutoAnchorsAttach = true;
    private int priority;
    private bool areaDirty = true;
    private RectangleF area;
    private bool styleInitialized;
    private StyleProp<UiStyle> style;
    private StyleProp<SoundEffectInfo> actionSound;

    public GenericCallback OnPressed;
    public GenericCallback OnSecondaryPressed;
    public GenericCallback OnSelected;
    public GenericCallback OnDeselected;
    public GenericCallback OnMouseEnter;
    public GenericCallback OnMouseExit;
    public GenericCallback OnAreaUpdated;
    public GenericCallback OnAddedToUi;
    /// <summary>Fired for every element of a subtree leaving the UI (root removed, RemoveChild, RemoveChildren),
    /// and also on an element whose children are cleared with RemoveChildren (the game disposes per-tab watchers there).</summary>
    public GenericCallback OnRemovedFromUi;
    public TimeCallback OnUpdated;
    public DrawCallback OnDrawn;
    public OtherElementCallback OnChildAdded;

    protected Element(Anchor anchor, Vector2 size) {
        this.anchor = anchor;
        this.size = size;
    }

    // ---- tree ----

    public Element Parent { get; private set; }
    public RootElement Root { get; private set; }
    public UiSystem System { get; private set; }
    public UiControls Controls => this.System?.Controls;
    public InputHandler Input => this.Controls?.Input;

    public StyleProp<UiStyle> Style {
        get => this.style.HasValue ? this.style : new StyleProp<UiStyle>(this.System?.Style);
        set => this.style = value;
    }

    /// <summary>The sound played when the element is pressed; defaults to <see cref="UiStyle.ActionSound"/>, null silences it.</summary>
    public StyleProp<SoundEffectInfo> ActionSound {
        get => this.actionSound.HasValue ? this.actionSound : new StyleProp<SoundEffectInfo>(this.System?.Style?.ActionSound);
        set => this.actionSound = value;
    }

    /// <summary>The tooltip shown while this element (or one of its children) is hovered or selected.</summary>
    internal Tooltip AttachedTooltip;

    // ---- layout properties ----

    public Anchor Anchor { get => this.anchor; set => this.SetLayout(ref this.anchor, value); }
    /// <summary>Each component ≤ 1 is a fraction of the parent's inner area, > 1 is absolute units (× Scale); a negative component is that multiple of the other one.</summary>
    public Vector2 Size { get => this.size; set => this.SetLayout(ref this.size, value); }
    public Vector2 PositionOffset { get => this.positionOffset; set => this.SetLayout(ref this.positionOffset, value); }
    public Padding Padding { get => this.padding; set => this.SetLayout(ref this.padding, value); }
    public Padding ChildPadding { get => this.childPadding; set => this.SetLayout(ref this.childPadding, value); }
    public Vector2 AutoSizeAddedAbsolute { get => this.autoSizeAddedAbsolute; set => this.SetLayout(ref this.autoSizeAddedAbsolute, value); }
    public bool SetWidthBasedOnChildren { get => this.setWidthBasedOnChildren; set => this.SetLayout(ref this.setWidthBasedOnChildren, value); }
    public bool SetHeightBasedOnChildren { get => this.setHeightBasedOnChildren; set => this.SetLayout(ref this.setHeightBasedOnChildren, value); }
    public bool TreatSizeAsMinimum { get => this.treatSizeAsMinimum; set => this.SetLayout(ref this.treatSizeAsMinimum, value); }
    public bool PreventParentSpill { get => this.preventParentSpill; set => this.SetLayout(ref this.preventParentSpill, value); }
    public bool CanAutoAnchorsAttach { get => this.canAutoAnchorsAttach; set => this.SetLayout(ref this.canAutoAnchorsAttach, value); }
    public virtual bool IsHidden { get => this.isHidden; set => this.SetLayout(ref this.isHidden, value); }

    public int Priority {
        get => this.priority;
        set {
            if (this.priority == value)
                return;
            this.priority = value;
            if (this.Parent != null)
                this.Parent.sortedChildren = null;
        }
    }

    /// <summary>Scroll displacement applied on top of the laid-out area (set by scrolling panels on their content).</summary>
    public Vector2 ScrollOffset { get; set; }

    public virtual bool CanBeSelected { get; set; } = true;
    public virtual bool CanBeMoused { get; set; } = true;
    public virtual bool CanBePressed { get; set; } = true;
    public string AutoNavGroup { get; set; }
    public float DrawAlpha { get; set; } = 1;
    public Matrix Transform { get; set; } = Matrix.Identity;

    public bool IsMouseOver { get; internal set; }
    public bool IsSelected => this.Root != null && this.Root.SelectedElement == this;
    public float Scale => this.System?.ActualScale ?? 1;

    // ---- areas ----

    /// <summary>The laid-out area (including <see cref="Padding"/>) before <see cref="ScrollOffset"/> is applied.</summary>
    public RectangleF UnscrolledArea {
        get {
            this.UpdateAreaIfDirty();
            return this.area;
        }
    }
    public RectangleF Area => this.UnscrolledArea.OffsetCopy(this.ScrollOffset);
    public RectangleF DisplayArea => ElementHelper.Shrink(this.Area, this.Padding, this.Scale);
    /// <summary>The area children are laid out in: the unscrolled area without Padding and ChildPadding.</summary>
    public virtual RectangleF ChildPaddedArea => ElementHelper.Shrink(ElementHelper.Shrink(this.UnscrolledArea, this.Padding, this.Scale), this.ChildPadding, this.Scale);
    public bool AreaDirty => this.areaDirty;

    // ---- children ----

    public T AddChild<T>(T element, int index = -1) where T : Element {
        if (element.Parent != null)
            element.Parent.RemoveChild(element);
        if (index < 0 || index > this.Children.Count)
            index = this.Children.Count;
        this.Children.Insert(index, element);
        element.Parent = this;
        this.sortedChildren = null;
        if (this.System != null)
            element.AndChildren(e => e.AddedToUi(this.System, this.Root));
        this.OnChildAdded?.Invoke(this, element);
        element.SetAreaDirty();
        return element;
    }

    public virtual void RemoveChild(Element element) {
        if (element.Parent != this)
            return;
        this.Children.Remove(element);
        this.sortedChildren = null;
        element.Parent = null;
        if (this.System != null)
            element.AndChildren(e => e.RemovedFromUi());
        this.SetAreaDirty();
    }

    /// <summary>Removes the matching children (all by default). When this element is in a UI, its own
    /// OnRemovedFromUi also fires: the game relies on it to release resources it tied to a container's contents.</summary>
    public virtual void RemoveChildren(Func<Element, bool> condition = null) {
        foreach (var child in this.Children.ToArray()) {
            if (condition == null || condition(child))
                this.RemoveChild(child);
        }
        if (this.System != null)
            this.OnRemovedFromUi?.Invoke(this);
    }

    public IEnumerable<Element> GetChildren(Func<Element, bool> condition = null, bool regardGrandchildren = false, bool ignoreFalseGrandchildren = false) {
        return this.GetChildren<Element>(condition, regardGrandchildren, ignoreFalseGrandchildren);
    }

    public IEnumerable<Element> GetChildren(bool recursive) => this.GetChildren<Element>(null, recursive);

    public IEnumerable<T> GetChildren<T>(bool recursive) where T : Element => this.GetChildren<T>(null, recursive);

    public IEnumerable<T> GetChildren<T>(Func<T, bool> condition = null, bool regardGrandchildren = false, bool ignoreFalseGrandchildren = false) where T : Element {
        var ret = new List<T>();
        this.CollectChildren(ret, condition, regardGrandchildren, ignoreFalseGrandchildren);
        return ret;
    }

    private void CollectChildren<T>(List<T> list, Func<T, bool> condition, bool recursive, bool ignoreFalse) where T : Element {
        foreach (var child in this.Children) {
            var matches = child is T t && (condition == null || condition(t));
            if (matches)
                list.Add((T) child);
            if (recursive && (matches || !ignoreFalse))
                child.CollectChildren(list, condition, true, ignoreFalse);
        }
    }

    /// <summary>The ancestors of this element, nearest first.</summary>
    public IEnumerable<Element> GetParentTree() {
        var ret = new List<Element>();
        for (var p = this.Parent; p != null; p = p.Parent)
            ret.Add(p);
        return ret;
    }

    public void AndChildren(Action<Element> action) {
        action(this);
        foreach (var child in this.Children.ToArray())
            child.AndChildren(action);
    }

    /// <summary>The children ordered by <see cref="Priority"/> (stable): drawn and updated in this order, hit-tested in reverse.</summary>
    protected IReadOnlyList<Element> SortedChildren {
        get {
            if (this.sortedChildren == null) {
                var list = new List<Element>(this.Children);
                if (list.Any(c => c.priority != 0))
                    list = list.Select((c, i) => (c, i)).OrderBy(t => t.c.priority).ThenBy(t => t.i).Select(t => t.c).ToList();
                this.sortedChildren = list;
            }
            return this.sortedChildren;
        }
    }

    public Tooltip AddTooltip(Tooltip tooltip) {
        tooltip.AddToElement(this);
        return tooltip;
    }

    public Group[] MakeColumns(Vector2 size, int amount, bool setHeightBasedOnChildren = false) {
        var cols = new Group[amount];
        for (var i = 0; i < amount; i++)
            cols[i] = this.AddChild(new Group(i == 0 ? Anchor.AutoLeft : Anchor.AutoInlineIgnoreOverflow, new Vector2(size.X / amount, size.Y), setHeightBasedOnChildren));
        return cols;
    }

    // ---- transforms ----

    public void ScaleTransform(float scale, Vector2? origin = null) {
        var o = origin ?? this.DisplayArea.Center;
        this.Transform = Matrix.CreateScale(scale, scale, 1) * Matrix.CreateTranslation(new Vector3(o * (1 - scale), 0));
    }

    /// <summary>Maps a position through the inverse of this element's <see cref="Transform"/>.</summary>
    public Vector2 TransformInverse(Vector2 position) {
        return this.Transform == Matrix.Identity ? position : Vector2.Transform(position, Matrix.Invert(this.Transform));
    }

    // ---- layout ----

    protected void SetLayout<T>(ref T field, T value) {
        if (EqualityComparer<T>.Default.Equals(field, value))
            return;
        field = value;
        this.SetAreaDirty();
    }

    public void SetAreaDirty() {
        this.areaDirty = true;
        this.Parent?.OnChildAreaDirty(this);
    }

    /// <summary>A child's area changed: this element lays out its children again, and its own area changes too when
    /// it sizes itself after them (or a squishing parent sets it).</summary>
    protected virtual void OnChildAreaDirty(Element child) {
        if (this.SetWidthBasedOnChildren || this.SetHeightBasedOnChildren || this.Parent is SquishingGroup)
            this.SetAreaDirty();
        else
            this.areaDirty = true;
    }

    public void UpdateAreaIfDirty() {
        if (this.areaDirty)
            this.ForceUpdateArea();
    }

    public virtual void ForceUpdateArea() {
        if (this.System == null)
            return;
        if (this.Parent != null && this.Parent.areaDirty) {
            // the parent lays out all of its children, this one included
            this.Parent.ForceUpdateArea();
            if (!this.areaDirty)
                return;
        }
        this.areaDirty = false;

        var parentArea = this.Parent?.ChildPaddedArea ?? (RectangleF) this.System.Viewport;
        var actualSize = this.CalcActualSize(parentArea);
        this.SetAreaAndUpdateChildren(this.CalcPosition(parentArea, actualSize), actualSize);

        if (this.SetWidthBasedOnChildren || this.SetHeightBasedOnChildren) {
            var autoSize = actualSize;
            var inner = this.ChildPaddedArea;
            var outerW = this.area.Width - inner.Width;
            var outerH = this.area.Height - inner.Height;
            // without children, a size given in units is kept by an element drawn in OnDrawn (an icon); others collapse
            var empty = this.Children.Count == 0 && this.OnDrawn != null;
            if (this.SetWidthBasedOnChildren && !(empty && this.Size.X > 1))
                autoSize.X = this.GetChildrenExtent(inner, true) + outerW;
            if (this.SetHeightBasedOnChildren && !(empty && this.Size.Y > 1))
                autoSize.Y = this.GetChildrenExtent(inner, false) + outerH;
            if (this.TreatSizeAsMinimum)
                autoSize = Vector2.Max(autoSize, actualSize);
            if (Math.Abs(autoSize.X - actualSize.X) > 0.01F || Math.Abs(autoSize.Y - actualSize.Y) > 0.01F)
                this.SetAreaAndUpdateChildren(this.CalcPosition(parentArea, autoSize), autoSize);
        }
        this.OnAreaUpdated?.Invoke(this);
    }

    /// <summary>Sets this element's laid-out area and lays out all children inside it.</summary>
    internal void SetAreaAndUpdateChildren(Vector2 position, Vector2 actualSize) {
        this.area = new RectangleF(position, actualSize);
        this.areaDirty = false;
        foreach (var child in this.Children)
            child.ForceUpdateArea();
    }

    /// <summary>The pixel size of this element (Padding included) for the given parent area.</summary>
    protected virtual Vector2 CalcActualSize(RectangleF parentArea) {
        var scale = this.Scale;
        var add = this.AutoSizeAddedAbsolute * scale;
        var ret = new Vector2(
            this.Size.X > 1 ? this.Size.X * scale : parentArea.Width * this.Size.X + add.X,
            this.Size.Y > 1 ? this.Size.Y * scale : parentArea.Height * this.Size.Y + add.Y);
        if (this.Size.X < 0)
            ret.X = -this.Size.X * ret.Y + add.X;
        if (this.Size.Y < 0)
            ret.Y = -this.Size.Y * ret.X + add.Y;
        return ret;
    }

    /// <summary>The top-left corner of this element for the given parent area and pixel size, following <see cref="Anchor"/>.</summary>
    protected virtual Vector2 CalcPosition(RectangleF parentArea, Vector2 actualSize) {
        var off = this.PositionOffset * this.Scale;
        var hor = ElementHelper.Horizontal(this.Anchor);
        var ver = ElementHelper.Vertical(this.Anchor);
        var x = hor switch {
            0 => parentArea.X + off.X,
            1 => parentArea.X + (parentArea.Width - actualSize.X) / 2 + off.X,
            _ => parentArea.Right - actualSize.X - off.X
        };
        var y = ver switch {
            0 => parentArea.Y + off.Y,
            1 => parentArea.Y + (parentArea.Height - actualSize.Y) / 2 + off.Y,
            _ => parentArea.Bottom - actualSize.Y - off.Y
        };
        if (this.Anchor >= Anchor.AutoLeft) {
            var prev = this.GetOlderSibling(e => !e.IsHidden && e.CanAutoAnchorsAttach);
            if (prev != null) {
                var prevArea = prev.UnscrolledArea;
                switch (this.Anchor) {
                    case Anchor.AutoLeft:
                    case Anchor.AutoCenter:
                    case Anchor.AutoRight:
                        y = prevArea.Bottom + off.Y;
                        break;
                    case Anchor.AutoInline:
                        var nx = prevArea.Right + off.X;
                        if (nx + actualSize.X <= parentArea.Right + 0.01F) {
                            x = nx;
                            y = prevArea.Y + off.Y;
                        } else {
                            y = prevArea.Bottom + off.Y;
                        }
                        break;
                    case Anchor.AutoInlineIgnoreOverflow:
                        x = prevArea.Right + off.X;
                        y = prevArea.Y + off.Y;
                        break;
                    case Anchor.AutoInlineBottomIgnoreOverflow:
                        x = prevArea.Right + off.X;
                        y = prevArea.Bottom - actualSize.Y - off.Y;
                        break;
                }
            }
        }
        if (this.PreventParentSpill) {
            x = Math.Max(parentArea.X, Math.Min(x, parentArea.Right - actualSize.X));
            y = Math.Max(parentArea.Y, Math.Min(y, parentArea.Bottom - actualSize.Y));
        }
        return new Vector2(x, y);
    }

    /// <summary>How far the visible children reach into <paramref name="inner"/> (width or height), measured from the side they are anchored to.</summary>
    private float GetChildrenExtent(RectangleF inner, bool horizontal) {
        var ret = 0F;
        foreach (var child in this.Children) {
            if (child.IsHidden)
                continue;
            var a = child.UnscrolledArea;
            var off = child.PositionOffset * child.Scale;
            float extent;
            if (horizontal) {
                var hor = ElementHelper.Horizontal(child.Anchor);
                extent = hor == 0 ? a.Right - inner.X : a.Width + Math.Abs(off.X) * (hor == 1 ? 2 : 1);
            } else {
                var ver = ElementHelper.Vertical(child.Anchor);
                extent = ver == 0 || child.Anchor >= Anchor.AutoLeft ? a.Bottom - inner.Y : a.Height + Math.Abs(off.Y) * (ver == 1 ? 2 : 1);
            }
            ret = Math.Max(ret, extent);
        }
        return ret;
    }

    /// <summary>The closest older sibling matching the condition (auto anchors attach to it).</summary>
    public Element GetOlderSibling(Func<Element, bool> condition = null) {
        if (this.Parent == null)
            return null;
        Element older = null;
        foreach (var child in this.Parent.Children) {
            if (child == this)
                break;
            if (condition == null || condition(child))
                older = child;
        }
        return older;
    }

    /// <summary>The visible child reaching lowest (used by scrolling panels to find their content height).</summary>
    public Element GetLowestChild(Func<Element, bool> condition = null) {
        Element lowest = null;
        foreach (var child in this.Children) {
            if (child.IsHidden || condition != null && !condition(child))
                continue;
            if (lowest == null || child.UnscrolledArea.Bottom > lowest.UnscrolledArea.Bottom)
                lowest = child;
        }
        return lowest;
    }

    // ---- update, draw, input ----

    public virtual void Update(GameTime time) {
        this.OnUpdated?.Invoke(this, time);
        // callbacks may remove elements or whole roots meanwhile (which builds a new sorted list and leaves this one as it is):
        // only what is still in this tree and a UI goes on
        foreach (var child in this.SortedChildren) {
            if (child.Parent == this && child.System != null)
                child.Update(time);
        }
    }

    /// <summary>Draws this element: subclasses draw their own background first and then call this, which runs
    /// <see cref="OnDrawn"/> and then draws the children.</summary>
    public virtual void Draw(GameTime time, SpriteBatch batch, float alpha, SpriteBatchContext context) {
        this.OnDrawn?.Invoke(this, time, batch, alpha);
        this.DrawChildren(time, batch, alpha, context);
    }

    protected virtual void DrawChildren(GameTime time, SpriteBatch batch, float alpha, SpriteBatchContext context) {
        foreach (var child in this.SortedChildren) {
            if (!child.IsHidden)
                child.DrawTransformed(time, batch, alpha * child.DrawAlpha, context);
        }
    }

    /// <summary>Draws this element with its <see cref="Transform"/> applied (restarting the batch when there is one).</summary>
    public void DrawTransformed(GameTime time, SpriteBatch batch, float alpha, SpriteBatchContext context) {
        this.UpdateAreaIfDirty();
        if (this.Transform == Matrix.Identity) {
            this.Draw(time, batch, alpha, context);
        } else {
            batch.End();
            var transformed = context;
            transformed.TransformMatrix = this.Transform * context.TransformMatrix;
            transformed.Begin(batch);
            this.Draw(time, batch, alpha, transformed);
            batch.End();
            context.Begin(batch);
        }
        if (this.IsSelected && this.System != null) {
            var indicator = this.System.Style.SelectionIndicator;
            if (indicator != null && this.Controls.IsAutoNavMode && this.Controls.SelectedElement == this)
                batch.Draw(indicator, this.DisplayArea, Color.White * alpha, this.Scale / 2);
            this.System.OnSelectedElementDrawn?.Invoke(this, time, batch, alpha);
        }
    }

    /// <summary>The deepest visible element under the position that can be moused (children first, highest priority first).</summary>
    public virtual Element GetElementUnderPos(Vector2 position) {
        if (this.IsHidden)
            return null;
        position = this.TransformInverse(position);
        var children = this.SortedChildren;
        for (var i = children.Count - 1; i >= 0; i--) {
            var ret = children[i].GetElementUnderPos(position);
            if (ret != null)
                return ret;
        }
        return this.CanBeMoused && this.DisplayArea.Contains(position) ? this : null;
    }

    /// <summary>Called by <see cref="UiControls"/> when the element is pressed by mouse, keyboard or gamepad
    /// (secondary: right click / secondary buttons). Plays the action sound and fires the callback.</summary>
    protected internal virtual void Press(bool secondary) {
        var callback = secondary ? this.OnSecondaryPressed : this.OnPressed;
        if (callback == null)
            return;
        if (!secondary)
            this.ActionSound.Value?.Play();
        callback(this);
    }

    /// <summary>A character typed while this element is selected (TextField overrides this).</summary>
    public virtual void OnTextInput(Keys key, char character) {
    }

    /// <summary>Called once, when the element first joins a UI system, to take defaults from the style.</summary>
    protected virtual void InitStyle(UiStyle style) {
    }

    private void AddedToUi(UiSystem system, RootElement root) {
        this.System = system;
        this.Root = root;
        if (!this.styleInitialized) {
            this.styleInitialized = true;
            this.InitStyle(system.Style);
            system.Style.ApplyCustomStyle(this);
        }
        this.SetAreaDirty();
        this.OnAddedToUi?.Invoke(this);
    }

    internal void AddedToUiAsRoot(UiSystem system, RootElement root) => this.AndChildren(e => e.AddedToUi(system, root));

    internal void RemovedFromUi() {
        var root = this.Root;
        if (root != null && root.SelectedElement == this)
            root.SelectElement(null);
        this.IsMouseOver = false;
        this.OnRemovedFromUi?.Invoke(this);
        this.System = null;
        this.Root = null;
    }

}
