// Part of the replacement for the MLEM library, written from the game's calls.
using Newtonsoft.Json;

namespace MLEM.Input;

/// <summary>
/// A list of alternative <see cref="Combination"/>s, each a key plus modifiers that must all be held with it.
/// Saved as JSON as an array of combinations, each an array of inputs (key first, then modifiers) in
/// <see cref="GenericInput.ToSaveString"/> form, e.g. <c>[["Keyboard.S", "Keyboard.LeftControl"], ["Gamepad.X"]]</c>.
/// </summary>
[JsonConverter(typeof(KeybindConverter))]
public class Keybind {

    private readonly List<Combination> combinations = [];

    public Keybind() { }

    public Keybind(GenericInput input, params GenericInput[] modifiers) {
        this.Add(input, modifiers);
    }

    /// <summary>Adds an alternative combination and returns this keybind.</summary>
    public Keybind Add(GenericInput input, params GenericInput[] modifiers) {
        this.combinations.Add(new Combination(input, modifiers));
        return this;
    }

    /// <summary>Inserts an alternative combination at the given position (clamped to the end) and returns this keybind.</summary>
    public Keybind Insert(int index, GenericInput input, params GenericInput[] modifiers) {
        this.combinations.Insert(Math.Min(index, this.combinations.Count), new Combination(input, modifiers));
        return this;
    }

    /// <summary>Removes every combination for which <paramref name="predicate"/> (combination, index) is true and returns this keybind.</summary>
    public Keybind Remove(Func<Combination, int, bool> predicate) {
        for (var i = this.combinations.Count - 1; i >= 0; i--) {
            if (predicate(this.combinations[i], i))
                this.combinations.RemoveAt(i);
        }
        return this;
    }

    public Keybind Clear() {
        this.combinations.Clear();
        return this;
    }

    /// <summary>Appends the other keybind's combinations to this one and returns this keybind.</summary>
    public Keybind CopyFrom(Keybind other) {
        this.combinations.AddRange(other.combinations);
        return this;
    }

    public Combination[] GetCombinations() => this.combinations.ToArray();

    public bool IsDown(InputHandler handler, int gamepadIndex = -1) => this.combinations.Any(c => c.IsDown(handler, gamepadIndex));

    public bool IsPressed(InputHandler handler, int gamepadIndex = -1) => this.combinations.Any(c => c.IsPressed(handler, gamepadIndex));

    public bool IsPressedAvailable(InputHandler handler, int gamepadIndex = -1) => this.combinations.Any(c => c.IsModifierDown(handler, gamepadIndex) && handler.IsPressedAvailable(c.Key, gamepadIndex));

    /// <summary>Consumes the key press of the first combination that is pressed and available; true if there was one.</summary>
    public bool TryConsumePressed(InputHandler handler, int gamepadIndex = -1) => this.combinations.Any(c => c.IsModifierDown(handler, gamepadIndex) && handler.TryConsumePressed(c.Key, gamepadIndex));

    /// <summary>The combinations joined by <paramref name="joiner"/>, each as its inputs joined by <paramref name="combinationJoiner"/>.</summary>
    public string ToString(string joiner, string combinationJoiner = " + ", Func<GenericInput, string> inputName = null) {
        return string.Join(joiner, this.combinations.Select(c => c.ToString(combinationJoiner, inputName)));
    }

    public override string ToString() => this.ToString(", ");

    /// <summary>A key and the modifiers that must all be held with it.</summary>
    public class Combination {

        public readonly GenericInput Key;
        public readonly GenericInput[] Modifiers;

        public Combination(GenericInput key, params GenericInput[] modifiers) {
            this.Key = key;
            this.Modifiers = modifiers ?? [];
        }

        public bool IsDown(InputHandler handler, int gamepadIndex = -1) => this.IsModifierDown(handler, gamepadIndex) && handler.IsDown(this.Key, gamepadIndex);

        public bool IsPressed(InputHandler handler, int gamepadIndex = -1) => this.IsModifierDown(handler, gamepadIndex) && handler.IsPressed(this.Key, gamepadIndex);

        /// <summary>Whether every modifier is held; a shift, control or alt key modifier is satisfied by either its left or right key.</summary>
        public bool IsModifierDown(InputHandler handler, int gamepadIndex = -1) {
            return this.Modifiers.All(m => m.Type == GenericInput.InputType.Keyboard && m.Key.TryGetModifier(out var mod) ? handler.IsModifierKeyDown(mod) : handler.IsDown(m, gamepadIndex));
        }

        /// <summary>The modifiers, then the key, joined by <paramref name="joiner"/>.</summary>
        public string ToString(string joiner, Func<GenericInput, string> inputName = null) {
            return string.Join(joiner, this.Modifiers.Append(this.Key).Select(i => inputName?.Invoke(i) ?? i.ToString()));
        }

        public override string ToString() => this.ToString(" + ");

    }

    private class KeybindConverter : JsonConverter<Keybind> {

        public override void WriteJson(JsonWriter writer, Keybind value, JsonSerializer serializer) {
            writer.WriteStartArray();
            foreach (var c in value.combinations) {
                writer.WriteStartArray();
                foreach (var input in c.Modifiers.Prepend(c.Key))
                    writer.WriteValue(input.ToSaveString());
                writer.WriteEndArray();
            }
            writer.WriteEndArray();
        }

        public override Keybind ReadJson(JsonReader reader, Type objectType, Keybind existingValue, bool hasExistingValue, JsonSerializer serializer) {
            var inputs = serializer.Deserialize<string[][]>(reader);
            if (inputs == null)
                return null;
            var ret = new Keybind();
            foreach (var c in inputs.Where(c => c.Length > 0))
                ret.Add(GenericInput.Parse(c[0]), c.Skip(1).Select(GenericInput.Parse).ToArray());
            return ret;
        }

    }

}
