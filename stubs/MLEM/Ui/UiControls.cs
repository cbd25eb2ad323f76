// Part of the replacement for the MLEM.Ui library, written from the game's calls: mouse, keyboard and gamepad input for the UI.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MLEM.Input;
using MLEM.Ui.Elements;

namespace MLEM.Ui;

/// <summary>Finds the element under the mouse (hover enter/exit, clicks), and moves and presses the selection with the
/// keyboard (Tab, arrows, Space/Enter) and the gamepad (d-pad, <see cref="GamepadButtons"/>). Inputs it acts on are
/// consumed so they don't also reach the game world.</summary>
public class UiControls {

    public readonly UiSystem System;
    private bool isAutoNavMode;

    public InputHandler Input { get; }
    public Keybind KeyboardButtons { get; } = new Keybind(Keys.Space).Add(Keys.Enter);
    public Keybind GamepadButtons { get; } = new Keybind(Buttons.A);
    public Keybind SecondaryGamepadButtons { get; } = new Keybind(Buttons.X);
    public Keybind UpButtons { get; } = new Keybind(Buttons.DPadUp);
    public Keybind DownButtons { get; } = new Keybind(Buttons.DPadDown);
    public Keybind LeftButtons { get; } = new Keybind(Buttons.DPadLeft);
    public Keybind RightButtons { get; } = new Keybind(Buttons.DPadRight);

    public bool HandleMouse { get; set; } = true;
    public bool HandleKeyboard { get; set; } = true;
    /// <summary>
    /// This flag is never read in this stub, so touch input is not handled whatever its value.
    /// MLEM's UiControls does handle touch input while the flag is set.
    /// </summary>
    public bool HandleTouch { get; set; } = true;
    public bool HandleGamepad { get; set; } = true;

    /// <summary>The highest-priority visible root that holds something selectable or has CanBeActive; null if none.</summary>
    public RootElement ActiveRoot { get; private set; }
    public Element MousedElement { get; private set; }
    public Element SelectedElement => this.ActiveRoot?.SelectedElement;

    /// <summary>True while the UI is driven by keyboard/gamepad navigation, false after mouse use.</summary>
    public bool IsAutoNavMode {
        get => this.isAutoNavMode;
        set {
            if (this.isAutoNavMode == value)
                return;
            this.isAutoNavMode = value;
            this.AutoNavModeChanged?.Invoke(value);
        }
    }

    public event Action<bool> AutoNavModeChanged;

    public UiControls(UiSystem system, InputHandler input) {
        this.System = system;
        this.Input = input;
    }

    public virtual void Update() {
        this.ActiveRoot = this.System.GetRootElements().FirstOrDefault(r => !r.Element.IsHidden && (r.CanBeActive || r.CanSelectContent));

        if (this.HandleMouse) {
            this.SetMousedElement(this.GetElementUnderPos(this.Input.MousePosition.ToVector2()));
            if (this.Input.MousePosition != this.Input.LastMousePosition)
                this.IsAutoNavMode = false;
            if (this.Input.IsPressedAvailable(MouseButton.Left)) {
                this.IsAutoNavMode = false;
                var moused = this.MousedElement;
                if (moused != null) {
                    this.Input.TryConsumePressed(MouseButton.Left);
                    moused.Root?.SelectElement(moused.CanBeSelected ? moused : null);
                    if (moused.CanBePressed)
                        moused.Press(false);
                } else {
                    this.ActiveRoot?.SelectElement(null);
                }
            } else if (this.Input.IsPressedAvailable(MouseButton.Right)) {
                this.IsAutoNavMode = false;
                var moused = this.MousedElement;
                if (moused != null) {
                    this.Input.TryConsumePressed(MouseButton.Right);
                    if (moused.CanBePressed)
                        moused.Press(true);
                }
            }
        } else {
            this.SetMousedElement(null);
        }

        if (this.HandleKeyboard && this.ActiveRoot != null) {
            if (this.Input.IsPressedAvailable(Keys.Tab)) {
                this.Input.TryConsumePressed(Keys.Tab);
                this.Navigate(null, this.Input.IsModifierKeyDown(ModifierKey.Shift));
            } else if (this.SelectedElement is not TextField) {
                if (this.SelectedElement is {CanBePressed: true} selected && this.ConsumeIfPressed(this.KeyboardButtons)) {
                    selected.Press(this.Input.IsModifierKeyDown(ModifierKey.Shift));
                } else {
                    var dir = this.TryConsume(Keys.Up) ? -Vector2.UnitY : this.TryConsume(Keys.Down) ? Vector2.UnitY :
                        this.TryConsume(Keys.Left) ? -Vector2.UnitX : this.TryConsume(Keys.Right) ? Vector2.UnitX : Vector2.Zero;
                    if (dir != Vector2.Zero)
                        this.Navigate(dir, false);
                }
            }
        }

        if (this.HandleGamepad && this.ActiveRoot != null) {
            if (this.SelectedElement is {CanBePressed: true} selected && this.ConsumeIfPressed(this.GamepadButtons)) {
                this.IsAutoNavMode = true;
                selected.Press(false);
            } else if (this.SelectedElement is {CanBePressed: true} secondary && this.ConsumeIfPressed(this.SecondaryGamepadButtons)) {
                this.IsAutoNavMode = true;
                secondary.Press(true);
            } else {
                var dir = this.ConsumeIfPressed(this.UpButtons) ? -Vector2.UnitY : this.ConsumeIfPressed(this.DownButtons) ? Vector2.UnitY :
                    this.ConsumeIfPressed(this.LeftButtons) ? -Vector2.UnitX : this.ConsumeIfPressed(this.RightButtons) ? Vector2.UnitX : Vector2.Zero;
                if (dir != Vector2.Zero)
                    this.Navigate(dir, false);
            }
        }
    }

    /// <summary>The element under the position in the topmost root that has one, or null.</summary>
    public Element GetElementUnderPos(Vector2 position) {
        foreach (var root in this.System.GetRootElements()) {
            var moused = root.Element.GetElementUnderPos(position);
            if (moused != null)
                return moused;
        }
        return null;
    }

    /// <summary>Moves the selection of the active root: along <paramref name="direction"/> to the nearest selectable
    /// element of the same AutoNavGroup, or (direction null) to the next/previous one in tree order.</summary>
    private void Navigate(Vector2? direction, bool backwards) {
        var root = this.ActiveRoot;
        var current = root.SelectedElement;
        if (current != null && !this.IsAutoNavMode) {
            // the first navigation input only shows where the selection is
            this.IsAutoNavMode = true;
            return;
        }
        this.IsAutoNavMode = true;
        var candidates = new List<Element>();
        CollectSelectable(root.Element, candidates);
        if (current != null)
            candidates.RemoveAll(c => c != current && c.AutoNavGroup != current.AutoNavGroup);
        if (candidates.Count <= 0)
            return;
        Element next;
        if (current == null || !candidates.Contains(current)) {
            next = candidates[0];
        } else if (direction == null) {
            var index = candidates.IndexOf(current) + (backwards ? -1 : 1);
            next = candidates[(index + candidates.Count) % candidates.Count];
        } else {
            var dir = direction.Value;
            var from = current.DisplayArea.Center;
            next = null;
            var best = float.MaxValue;
            foreach (var c in candidates) {
                if (c == current)
                    continue;
                var d = c.DisplayArea.Center - from;
                var along = Vector2.Dot(d, dir);
                if (along <= 0.5F)
                    continue;
                var across = Math.Abs(d.X * dir.Y - d.Y * dir.X);
                var score = along + across * 2;
                if (score < best) {
                    best = score;
                    next = c;
                }
            }
        }
        if (next != null)
            root.SelectElement(next);
    }

    private static void CollectSelectable(Element element, List<Element> list) {
        if (element.IsHidden)
            return;
        if (element.CanBeSelected && element.DisplayArea.Width > 0 && element.DisplayArea.Height > 0)
            list.Add(element);
        foreach (var child in element.Children)
            CollectSelectable(child, list);
    }

    private void SetMousedElement(Element element) {
        if (element == this.MousedElement)
            return;
        var oldTree = Chain(this.MousedElement);
        var newTree = Chain(element);
        this.MousedElement = element;
        foreach (var e in oldTree) {
            if (!newTree.Contains(e)) {
                e.IsMouseOver = false;
                e.OnMouseExit?.Invoke(e);
            }
        }
        foreach (var e in newTree) {
            if (!oldTree.Contains(e)) {
                e.IsMouseOver = true;
                e.OnMouseEnter?.Invoke(e);
            }
        }
    }

    /// <summary>The element and its ancestors: hovering a child also hovers its parents.</summary>
    private static List<Element> Chain(Element element) {
        var ret = new List<Element>();
        for (var e = element; e != null; e = e.Parent)
            ret.Add(e);
        return ret;
    }

    private bool TryConsume(Keys key) => this.Input.TryConsumePressed(key);

    private bool ConsumeIfPressed(Keybind keybind) => keybind.TryConsumePressed(this.Input);

}
