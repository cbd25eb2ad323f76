// Part of the replacement for the ExtremelySimpleLogger library, written from the game's calls.
namespace ExtremelySimpleLogger;

public static class AnsiExtensions {

    // ANSI foreground codes, indexed by ConsoleColor (Black, DarkBlue, DarkGreen, DarkCyan, DarkRed, DarkMagenta,
    // DarkYellow, Gray, DarkGray, Blue, Green, Cyan, Red, Magenta, Yellow, White)
    private static readonly int[] Codes = [30, 34, 32, 36, 31, 35, 33, 37, 90, 94, 92, 96, 91, 95, 93, 97];

    /// <summary>Wraps the text in the ANSI escape codes that colour it and reset the colour after it.</summary>
    public static string WrapAnsiCode(this string s, ConsoleColor color) => $"\u001b[{Codes[(int) color]}m{s}\u001b[0m";

}
