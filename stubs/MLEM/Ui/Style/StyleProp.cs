// Part of the replacement for the MLEM.Ui library, written from the game's calls: a value that is either set on an element or taken from the style.
namespace MLEM.Ui.Style;

/// <summary>A style value; <see cref="HasValue"/> tells an explicitly set value (even null) from "use the style's".</summary>
public readonly struct StyleProp<T> {

    public T Value { get; }
    public bool HasValue { get; }

    public StyleProp(T value) {
        this.Value = value;
        this.HasValue = true;
    }

    public T OrDefault(T fallback) => this.HasValue ? this.Value : fallback;

    public static implicit operator StyleProp<T>(T value) => new(value);

    public override string ToString() => this.Value?.ToString() ?? "null";

}
