// Part of the replacement for the MLEM library, written from the game's calls.
using Microsoft.Xna.Framework.Input;

namespace MLEM.Input;

/// <summary>The buttons of a mouse, as a value a <see cref="GenericInput"/> can hold.</summary>
public enum MouseButton {
    Left,
    Middle,
    Right,
    XButton1,
    XButton2
}

public static class MouseExtensions {

    /// <summary>Every mouse button, in declaration order.</summary>
    public static readonly MouseButton[] MouseButtons = Enum.GetValues<MouseButton>();

    public static ButtonState GetState(this MouseState state, MouseButton button) {
        return button switch {
            MouseButton.Left => state.LeftButton,
            MouseButton.Middle => state.MiddleButton,
            MouseButton.Right => state.RightButton,
            MouseButton.XButton1 => state.XButton1,
            MouseButton.XButton2 => state.XButton2,
            _ => ButtonState.Released
        };
    }

}
