// Part of the replacement for the DynamicEnums library, written from the game's calls.
using System.Runtime.CompilerServices;

namespace DynamicEnums;

/// <summary>Helpers for ordinary (<see cref="Enum"/>) enums.</summary>
public static class EnumHelper {

    /// <summary>All values of the enum, as a new array each call.</summary>
    public static T[] GetValues<T>() where T : struct, Enum => Enum.GetValues<T>();

    /// <summary>True if the value has at least one of the given flag bits.</summary>
    public static bool HasAnyFlags<T>(this T value, T flags) where T : struct, Enum => (Bits(value) & Bits(flags)) != 0;

    private static ulong Bits<T>(T value) where T : struct, Enum => Unsafe.SizeOf<T>() switch {
        1 => Unsafe.As<T, byte>(ref value),
        2 => Unsafe.As<T, ushort>(ref value),
        4 => Unsafe.As<T, uint>(ref value),
        _ => Unsafe.As<T, ulong>(ref value)
    };

}
