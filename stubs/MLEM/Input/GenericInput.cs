// Part of the replacement for the MLEM library, written from the game's calls.
using Microsoft.Xna.Framework.Input;

namespace MLEM.Input;

/// <summary>One input of any device: a keyboard key, a mouse button or a gamepad button.</summary>
public readonly struct GenericInput : IEquatable<GenericInput> {

    public readonly InputType Type;
    private readonly int value;

    public Keys Key => this.Type == InputType.Keyboard ? (Keys) this.value : Keys.None;
    public MouseButton MouseButton => (MouseButton) (this.Type == InputType.Mouse ? this.value : 0);
    public Buttons Button => this.Type == InputType.Gamepad ? (Buttons) this.value : 0;

    /// <summary>Creates an input from a <see cref="Keys"/>, <see cref="MLEM.Input.MouseButton"/> or <see cref="Buttons"/> value.</summary>
    public GenericInput(Enum value) {
        this.Type = value switch {
            Keys _ => InputType.Keyboard,
            MLEM.Input.MouseButton _ => InputType.Mouse,
            Buttons _ => InputType.Gamepad,
            _ when value is null => InputType.None,
            _ => throw new ArgumentException($"{value.GetType()} is not a keyboard, mouse or gamepad input", nameof(value))
        };
        this.value = value == null ? 0 : Convert.ToInt32(value);
    }

    public override string ToString() {
        return this.Type switch {
            InputType.Keyboard => this.Key.ToString(),
            InputType.Mouse => this.MouseButton.ToString(),
            InputType.Gamepad => this.Button.ToString(),
            _ => "None"
        };
    }

    /// <summary>A string that <see cref="Parse"/> reads back, such as "Keyboard.R" or "Mouse.Left".</summary>
    public string ToSaveString() => this.Type + "." + this;

    public static GenericInput Parse(string s) {
        var dot = s.IndexOf('.');
        var name = s[(dot + 1)..];
        return Enum.Parse<InputType>(s[..dot]) switch {
            InputType.Keyboard => Enum.Parse<Keys>(name),
            InputType.Mouse => Enum.Parse<MouseButton>(name),
            InputType.Gamepad => Enum.Parse<Buttons>(name),
            _ => default
        };
    }

    public bool Equals(GenericInput other) => this.Type == other.Type && this.value == other.value;
    public override bool Equals(object obj) => obj is GenericInput other && this.Equals(other);
    public override int GetHashCode() => HashCode.Combine(this.Type, this.value);
    public static bool operator ==(GenericInput left, GenericInput right) => left.Equals(right);
    public static bool operator !=(GenericInput left, GenericInput right) => !left.Equals(right);

    public static implicit operator GenericInput(Keys key) => new(key);
    public static implicit operator GenericInput(MouseButton button) => new(button);
    public static implicit operator GenericInput(Buttons button) => new(button);

    public enum InputType {
        None,
        Mouse,
        Keyboard,
        Gamepad
    }

}
