// Part of the replacement for the MLEM.Ui library, written from the game's calls: ready-made buttons, the
// string/callback forms of AddTooltip, and rectangle/anchor helpers of the layout.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MLEM.Input;
using MLEM.Misc;
using MLEM.Textures;

namespace MLEM.Ui.Elements;

public static class ElementHelper {

    // AddTooltip(string) and AddTooltip(TextCallback) are extensions so that AddTooltip(new(...)) binds to the
    // instance AddTooltip(Tooltip) alone instead of being ambiguous.
    public static Tooltip AddTooltip(this Element element, string text) => element.AddTooltip(new Tooltip(text));

    public static Tooltip AddTooltip(this Element element, Paragraph.TextCallback text) => element.AddTooltip(new Tooltip(text));

    /// <summary>A button showing a square image at its left (filling it when it is square), with optional text and tooltip.</summary>
    public static Button ImageButton(Anchor anchor, Vector2 size, TextureRegion texture, string text = null, string tooltipText = null, float imagePadding = 2) {
        var button = new Button(anchor, size, text, tooltipText);
        var image = new Image(Anchor.CenterLeft, Vector2.One, texture) { Padding = new Padding(imagePadding) };
        button.OnAreaUpdated += e => {
            var side = Math.Max(e.ChildPaddedArea.Height / e.Scale, 1.001F);
            image.Size = new Vector2(side);
        };
        button.AddChild(image, 0);
        return button;
    }

    /// <summary>A button showing the keybind's combination at <paramref name="index"/>. Pressing it waits for the next
    /// input (data "Active" is true meanwhile) and binds it there with the modifier keys held; <paramref name="unbindKey"/> clears it.</summary>
    public static Button KeybindButton(Anchor anchor, Vector2 size, Keybind keybind, InputHandler inputHandler, string activePlaceholder, Keybind unbindKey, string unboundPlaceholder, Func<GenericInput, string> inputName, int index, Func<GenericInput, Keybind.Combination, bool> isKeybindAllowed) {
        var button = new Button(anchor, size, string.Empty);
        var active = false;
        var skipFrame = false;
        button.OnPressed = e => {
            active = true;
            skipFrame = true;
            e.SetData("Active", true);
        };
        button.OnUpdated = (e, _) => {
            var current = keybind.GetCombinations().ElementAtOrDefault(index);
            var text = active ? activePlaceholder : current?.ToString(" + ", inputName) ?? unboundPlaceholder;
            if (button.Text.Text != text)
                button.Text.Text = text;
            if (!active)
                return;
            if (skipFrame) {
                skipFrame = false;
                return;
            }
            if (unbindKey.IsPressed(inputHandler)) {
                if (current != null)
                    keybind.Remove((_, i) => i == index);
                Finish();
                return;
            }
            var pressed = GetPressedInput(inputHandler);
            if (pressed == null || isKeybindAllowed != null && !isKeybindAllowed(pressed.Value, current))
                return;
            var modifiers = ModifierKeys.Where(k => inputHandler.IsDown(k)).Select(k => (GenericInput) k).ToArray();
            if (current != null)
                keybind.Remove((_, i) => i == index);
            keybind.Insert(Math.Min(index, keybind.GetCombinations().Count()), pressed.Value, modifiers);
            Finish();
        };
        return button;

        void Finish() {
            active = false;
            button.SetData("Active", false);
        }
    }

    private static readonly Keys[] ModifierKeys = {Keys.LeftShift, Keys.RightShift, Keys.LeftControl, Keys.RightControl, Keys.LeftAlt, Keys.RightAlt};
    private static readonly Keys[] AllKeys = Enum.GetValues<Keys>().Where(k => k != Keys.None && !ModifierKeys.Contains(k)).ToArray();

    private static GenericInput? GetPressedInput(InputHandler input) {
        foreach (var key in AllKeys) {
            if (input.IsPressed(key))
                return key;
        }
        foreach (var button in Enum.GetValues<MouseButton>()) {
            if (input.IsPressed(button))
                return button;
        }
        foreach (var button in Enum.GetValues<Buttons>()) {
            if (input.IsPressed(button))
                return button;
        }
        return null;
    }

    // ---- layout helpers ----

    internal static RectangleF Shrink(RectangleF rect, Padding padding, float scale) {
        return new RectangleF(
            new Vector2(rect.X + padding.Left * scale, rect.Y + padding.Top * scale),
            new Vector2(Math.Max(0, rect.Width - (padding.Left + padding.Right) * scale), Math.Max(0, rect.Height - (padding.Top + padding.Bottom) * scale)));
    }

    /// <summary>0 for left-aligned anchors, 1 for centred ones, 2 for right-aligned ones.</summary>
    internal static int Horizontal(Anchor anchor) => anchor switch {
        Anchor.TopCenter or Anchor.Center or Anchor.BottomCenter or Anchor.AutoCenter => 1,
        Anchor.TopRight or Anchor.CenterRight or Anchor.BottomRight or Anchor.AutoRight => 2,
        _ => 0
    };

    /// <summary>0 for top-aligned (and auto) anchors, 1 for centred ones, 2 for bottom-aligned ones.</summary>
    internal static int Vertical(Anchor anchor) => anchor switch {
        Anchor.CenterLeft or Anchor.Center or Anchor.CenterRight => 1,
        Anchor.BottomLeft or Anchor.BottomCenter or Anchor.BottomRight => 2,
        _ => 0
    };

}
