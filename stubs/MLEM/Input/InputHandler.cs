// Part of the replacement for the MLEM library, written from the game's calls.
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace MLEM.Input;

/// <summary>
/// Keeps this frame's and last frame's keyboard, mouse and gamepad state. An input is "down" while held and
/// "pressed" in the frame it went down. A press can be consumed (by the UI) so that <see cref="IsPressedAvailable"/>
/// no longer reports it to the game's tools; consumption is cleared every <see cref="Update"/>.
/// </summary>
public class InputHandler {

    private static readonly Buttons[] AllButtons = Enum.GetValues<Buttons>();

    public readonly Game Game;
    /// <summary>How far a trigger or thumbstick axis must be pushed (0..1) for its <see cref="Buttons"/> value to count as down.</summary>
    public float GamepadButtonDeadzone;

    public KeyboardState KeyboardState { get; private set; }
    public KeyboardState LastKeyboardState { get; private set; }
    public MouseState MouseState { get; private set; }
    public MouseState LastMouseState { get; private set; }
    /// <summary>One more than the highest index of a connected gamepad.</summary>
    public int ConnectedGamepads { get; private set; }

    public Point MousePosition => this.MouseState.Position;
    public Point LastMousePosition => this.LastMouseState.Position;
    public int ScrollWheel => this.MouseState.ScrollWheelValue;
    public int LastScrollWheel => this.LastMouseState.ScrollWheelValue;

    private readonly GamePadState[] gamepads = new GamePadState[Math.Min(4, GamePad.MaximumGamePadCount)];
    private readonly GamePadState[] lastGamepads = new GamePadState[Math.Min(4, GamePad.MaximumGamePadCount)];
    private readonly HashSet<GenericInput> down = [];
    private readonly HashSet<GenericInput> consumed = [];
    private readonly Dictionary<GenericInput, TimeSpan> downSince = new();
    private readonly Dictionary<GenericInput, TimeSpan> heldBeforeRelease = new();
    private readonly Stopwatch clock = Stopwatch.StartNew();

    public InputHandler(Game game) {
        this.Game = game;
    }

    /// <summary>Reads the devices. Called once per frame, before anything asks about input.</summary>
    public void Update() {
        this.LastKeyboardState = this.KeyboardState;
        this.LastMouseState = this.MouseState;
        this.KeyboardState = Keyboard.GetState();
        this.MouseState = Mouse.GetState();
        this.ConnectedGamepads = 0;
        for (var i = 0; i < this.gamepads.Length; i++) {
            this.lastGamepads[i] = this.gamepads[i];
            this.gamepads[i] = GamePad.GetState(i);
            if (this.gamepads[i].IsConnected)
                this.ConnectedGamepads = i + 1;
        }
        this.consumed.Clear();

        this.down.Clear();
        foreach (var key in this.KeyboardState.GetPressedKeys())
            this.down.Add(key);
        foreach (var button in MouseExtensions.MouseButtons) {
            if (this.MouseState.GetState(button) == ButtonState.Pressed)
                this.down.Add(button);
        }
        for (var i = 0; i < this.ConnectedGamepads; i++) {
            foreach (var button in AllButtons) {
                if (this.IsGamepadButtonDown(this.gamepads[i], button))
                    this.down.Add(button);
            }
        }

        // remember when each input went down, and for how long the ones released this frame were held
        var now = this.clock.Elapsed;
        this.heldBeforeRelease.Clear();
        foreach (var input in this.down)
            this.downSince.TryAdd(input, now);
        foreach (var (input, since) in this.downSince) {
            if (!this.down.Contains(input))
                this.heldBeforeRelease[input] = now - since;
        }
        foreach (var input in this.heldBeforeRelease.Keys)
            this.downSince.Remove(input);
    }

    public GamePadState GetGamepadState(int index) => this.gamepads[index];

    /// <summary>Whether the input is held. For gamepad buttons, <paramref name="index"/> picks a gamepad; -1 means any.</summary>
    public bool IsDown(GenericInput input, int index = -1) => this.IsDown(input, index, false);
    /// <summary>Whether the input went down this frame.</summary>
    public bool IsPressed(GenericInput input, int index = -1) => this.IsDown(input, index, false) && !this.IsDown(input, index, true);
    /// <summary>Whether the input went up this frame.</summary>
    public bool IsReleased(GenericInput input, int index = -1) => !this.IsDown(input, index, false) && this.IsDown(input, index, true);

    /// <summary>Whether the input was released this frame after being held for less than <paramref name="time"/> (a click rather than a drag).</summary>
    public bool WasPressedForLess(GenericInput input, TimeSpan time, int index = -1) {
        return this.IsReleased(input, index) && this.heldBeforeRelease.TryGetValue(input, out var held) && held < time;
    }

    /// <summary>Whether the input was pressed this frame and nothing consumed the press yet.</summary>
    public bool IsPressedAvailable(GenericInput input, int index = -1) => !this.consumed.Contains(input) && this.IsPressed(input, index);

    /// <summary>If the input was pressed this frame and not consumed yet, consumes it and returns true.</summary>
    public bool TryConsumePressed(GenericInput input, int index = -1) => this.IsPressedAvailable(input, index) && this.consumed.Add(input);

    public bool IsAnyDown(params GenericInput[] inputs) => inputs.Any(i => this.IsDown(i));
    public bool IsAnyPressed(params GenericInput[] inputs) => inputs.Any(i => this.IsPressed(i));
    public bool IsAnyPressedAvailable(params GenericInput[] inputs) => inputs.Any(i => this.IsPressedAvailable(i));

    public bool IsModifierKeyDown(ModifierKey modifier) => modifier.GetKeys().Any(k => this.KeyboardState.IsKeyDown(k));

    private bool IsDown(GenericInput input, int index, bool last) {
        switch (input.Type) {
            case GenericInput.InputType.Keyboard:
                return (last ? this.LastKeyboardState : this.KeyboardState).IsKeyDown(input.Key);
            case GenericInput.InputType.Mouse:
                return (last ? this.LastMouseState : this.MouseState).GetState(input.MouseButton) == ButtonState.Pressed;
            case GenericInput.InputType.Gamepad:
                var states = last ? this.lastGamepads : this.gamepads;
                if (index >= 0)
                    return index < states.Length && this.IsGamepadButtonDown(states[index], input.Button);
                for (var i = 0; i < states.Length; i++) {
                    if (this.IsGamepadButtonDown(states[i], input.Button))
                        return true;
                }
                return false;
            default:
                return false;
        }
    }

    private bool IsGamepadButtonDown(GamePadState state, Buttons button) {
        var dz = this.GamepadButtonDeadzone;
        return button switch {
            Buttons.LeftTrigger => state.Triggers.Left > dz,
            Buttons.RightTrigger => state.Triggers.Right > dz,
            Buttons.LeftThumbstickUp => state.ThumbSticks.Left.Y > dz,
            Buttons.LeftThumbstickDown => state.ThumbSticks.Left.Y < -dz,
            Buttons.LeftThumbstickLeft => state.ThumbSticks.Left.X < -dz,
            Buttons.LeftThumbstickRight => state.ThumbSticks.Left.X > dz,
            Buttons.RightThumbstickUp => state.ThumbSticks.Right.Y > dz,
            Buttons.RightThumbstickDown => state.ThumbSticks.Right.Y < -dz,
            Buttons.RightThumbstickLeft => state.ThumbSticks.Right.X < -dz,
            Buttons.RightThumbstickRight => state.ThumbSticks.Right.X > dz,
            _ => state.IsButtonDown(button)
        };
    }

}
