// Part of the replacement for the MLEM.Ui library, written from the game's calls: the set of root elements, updated and drawn each frame.
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Formatting;
using MLEM.Graphics;
using MLEM.Misc;
using MLEM.Startup;
using MLEM.Ui.Elements;
using MLEM.Ui.Style;

namespace MLEM.Ui;

/// <summary>Holds the named root elements. <see cref="MlemGame"/> calls <see cref="Update"/> after its input update and
/// <see cref="Draw"/> at the end of its draw. All positions are screen pixels; absolute element sizes are multiplied by
/// <see cref="ActualScale"/>.</summary>
public class UiSystem {

    private readonly List<RootElement> rootElements = new();
    private List<RootElement> sortedRoots;
    private float globalScale = 1;
    private bool autoScaleWithScreen;
    private Rectangle lastViewport;
    private Tooltip hoverTooltip;
    private Element hoverOwner;
    private TimeSpan hoverTime;

    public readonly MlemGame Game;
    public GraphicsDevice GraphicsDevice => this.Game.GraphicsDevice;
    public UiStyle Style { get; set; } = new();
    public UiControls Controls { get; }
    public TextFormatter TextFormatter { get; } = new();
    public UiMetrics Metrics { get; private set; }
    /// <summary>The screen size the UI is designed for: with <see cref="AutoScaleWithScreen"/>, the scale follows the window relative to it.</summary>
    public Point AutoScaleReferenceSize { get; set; } = new(1280, 720);

    /// <summary>Called after the selected element of a root is drawn, inside the UI batch.</summary>
    public Element.DrawCallback OnSelectedElementDrawn;

    public Rectangle Viewport => this.GraphicsDevice.Viewport.Bounds;

    public float GlobalScale {
        get => this.globalScale;
        set {
            this.globalScale = value;
            this.SetAllDirty();
        }
    }

    public bool AutoScaleWithScreen {
        get => this.autoScaleWithScreen;
        set {
            this.autoScaleWithScreen = value;
            this.SetAllDirty();
        }
    }

    public float ActualScale {
        get {
            if (!this.AutoScaleWithScreen)
                return this.GlobalScale;
            var vp = this.Viewport;
            return this.GlobalScale * Math.Min(vp.Width / (float) this.AutoScaleReferenceSize.X, vp.Height / (float) this.AutoScaleReferenceSize.Y);
        }
    }

    public UiSystem(MlemGame game) {
        this.Game = game;
        this.Controls = new UiControls(this, game.InputHandler);
        MlemPlatform.Current?.AddTextInputListener(game.Window, (_, key, character) => this.Controls.SelectedElement?.OnTextInput(key, character));
    }

    /// <summary>Adds the element as a root under the name; returns null (and adds nothing) if the name is taken.</summary>
    public RootElement Add(string name, Element element) {
        if (this.Get(name) != null)
            return null;
        var root = new RootElement(name, element, this);
        this.rootElements.Add(root);
        this.sortedRoots = null;
        element.AddedToUiAsRoot(this, root);
        root.OnAddedToUi?.Invoke(root);
        return root;
    }

    public void Remove(string name) {
        var root = this.Get(name);
        if (root == null)
            return;
        this.rootElements.Remove(root);
        this.sortedRoots = null;
        root.Element.AndChildren(e => e.RemovedFromUi());
        root.OnRemovedFromUi?.Invoke(root);
    }

    public RootElement Get(string name) => this.rootElements.FirstOrDefault(r => r.Name == name);

    /// <summary>A snapshot of the roots, highest priority (topmost) first.</summary>
    public IEnumerable<RootElement> GetRootElements() => this.SortedRoots.AsEnumerable().Reverse().ToArray();

    public void ApplyToAll(Action<Element> action) {
        foreach (var root in this.SortedRoots)
            root.Element.AndChildren(action);
    }

    public void Update(GameTime time) {
        var watch = Stopwatch.StartNew();
        if (this.Viewport != this.lastViewport) {
            this.lastViewport = this.Viewport;
            this.SetAllDirty();
        }
        this.Controls.Update();
        foreach (var root in this.SortedRoots) {
            if (this.rootElements.Contains(root))
                root.Element.Update(time);
        }
        this.UpdateHoverTooltip(time);
        this.Metrics = this.Metrics with {UpdateTime = watch.Elapsed};
    }

    public void Draw(GameTime time, SpriteBatch batch) {
        var watch = Stopwatch.StartNew();
        var context = CreateContext();
        foreach (var root in this.SortedRoots) {
            if (root.Element.IsHidden)
                continue;
            context.Begin(batch);
            root.Element.DrawTransformed(time, batch, root.Element.DrawAlpha, context);
            batch.End();
        }
        this.Metrics = this.Metrics with {DrawTime = watch.Elapsed};
    }

    internal void SortRoots() => this.sortedRoots = null;

    private List<RootElement> SortedRoots => this.sortedRoots ??= this.rootElements.Select((r, i) => (r, i)).OrderBy(t => t.r.Priority).ThenBy(t => t.i).Select(t => t.r).ToList();

    private void SetAllDirty() => this.ApplyToAll(e => e.SetAreaDirty());

    /// <summary>Shows the tooltip attached to the hovered element (or, in auto-nav mode, the selected one) or its
    /// nearest ancestor that has one, after the tooltip's delay, and keeps it beside the mouse or the element.</summary>
    private void UpdateHoverTooltip(GameTime time) {
        var autoNav = this.Controls.IsAutoNavMode;
        Element owner = null;
        for (var e = autoNav ? this.Controls.SelectedElement : this.Controls.MousedElement; e != null; e = e.Parent) {
            if (e.AttachedTooltip != null) {
                owner = e;
                break;
            }
        }
        var tooltip = owner?.AttachedTooltip;
        if (tooltip != null && (autoNav && !tooltip.DisplayInAutoNavMode || owner.System == null))
            tooltip = null;
        if (tooltip != this.hoverTooltip || owner != this.hoverOwner) {
            this.hoverTooltip?.Remove();
            this.hoverTooltip = tooltip;
            this.hoverOwner = owner;
            this.hoverTime = TimeSpan.Zero;
        }
        if (tooltip == null)
            return;
        if (tooltip.System == null) {
            this.hoverTime += time.ElapsedGameTime;
            if (this.hoverTime < tooltip.GetDelay(this.Style))
                return;
            tooltip.Display(this, "Tooltip" + RuntimeHelpers.GetHashCode(tooltip));
            tooltip.Update(time);
        }
        if (autoNav)
            tooltip.SnapPositionToElement(owner);
        else
            tooltip.SnapPosition = this.Controls.Input.MousePosition.ToVector2();
    }

    // ---- sprite batch state (SpriteBatchContext comes from MLEM.Graphics) ----

    internal static SpriteBatchContext CreateContext() => new(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp);

}
