// Part of the replacement for the MLEM library, written from the game's calls.
using Microsoft.Xna.Framework.Input;

namespace MLEM.Input;

/// <summary>A modifier that either of its left and right keys satisfies.</summary>
public enum ModifierKey {
    Shift,
    Control,
    Alt
}

public static class ModifierKeyExtensions {

    /// <summary>The left and right keys that make up the given modifier.</summary>
    public static Keys[] GetKeys(this ModifierKey modifier) {
        return modifier switch {
            ModifierKey.Shift => [Keys.LeftShift, Keys.RightShift],
            ModifierKey.Control => [Keys.LeftControl, Keys.RightControl],
            ModifierKey.Alt => [Keys.LeftAlt, Keys.RightAlt],
            _ => []
        };
    }

    /// <summary>Whether the key is a left or right shift, control or alt key, and which modifier it belongs to.</summary>
    public static bool TryGetModifier(this Keys key, out ModifierKey modifier) {
        foreach (var m in Enum.GetValues<ModifierKey>()) {
            if (Array.IndexOf(m.GetKeys(), key) >= 0) {
                modifier = m;
                return true;
            }
        }
        modifier = default;
        return false;
    }

}
