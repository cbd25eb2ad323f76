// Part of the replacement for the ExtremelySimpleLogger library, written from the game's calls.
namespace ExtremelySimpleLogger;

/// <summary>
/// Writes to the process's real standard output (or error) stream, opened directly, so it keeps working after
/// <see cref="Console.SetOut"/> sends the console through a <see cref="LogWriter"/>. Lines of levels that have
/// an entry in <see cref="ConsoleColors"/> are coloured.
/// </summary>
public class ConsoleSink : Sink {

    private static readonly object ConsoleLock = new();

    /// <summary>Colours per level; levels without an entry use the terminal's colour.</summary>
    public Dictionary<LogLevel, ConsoleColor> ConsoleColors { get; } = new() {
        {LogLevel.Warn, ConsoleColor.DarkYellow},
        {LogLevel.Error, ConsoleColor.Red},
        {LogLevel.Fatal, ConsoleColor.DarkRed}
    };
    private readonly TextWriter writer;
    private readonly bool useAnsiCodes;

    /// <param name="useStandardError">Write to standard error instead of standard output.</param>
    /// <param name="useAnsiCodes">Colour with ANSI escape codes instead of <see cref="Console.ForegroundColor"/>.</param>
    public ConsoleSink(bool useStandardError = false, bool useAnsiCodes = false) {
        this.writer = new StreamWriter(useStandardError ? Console.OpenStandardError() : Console.OpenStandardOutput()) {AutoFlush = true};
        this.useAnsiCodes = useAnsiCodes;
    }

    public ConsoleColor? GetColor(LogLevel level) => this.ConsoleColors.TryGetValue(level, out var color) ? color : null;

    protected override void Write(Logger logger, LogLevel level, string line) {
        var color = this.GetColor(level);
        lock (ConsoleLock) {
            if (color.HasValue && this.useAnsiCodes) {
                this.writer.WriteLine(line.WrapAnsiCode(color.Value));
            } else if (color.HasValue && !Console.IsOutputRedirected) {
                Console.ForegroundColor = color.Value;
                this.writer.WriteLine(line);
                Console.ResetColor();
            } else {
                this.writer.WriteLine(line);
            }
        }
    }

    public override void Dispose() {
        this.writer.Dispose();
        base.Dispose();
    }

}
