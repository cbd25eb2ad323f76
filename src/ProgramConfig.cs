/*
 * Reads command-line arguments once at start-up into static settings and builds the logging
 * pipeline. Initialize must run before any property is read. It sets the game data directory, logs
 * unhandled exceptions, creates console, directory and in-memory sinks, and sends Console output
 * and errors through the logger. It then reads the flags. Cheat arguments become a callback that
 * the caller runs once loading has finished.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ExtremelySimpleLogger;

namespace TinyLife;

internal static class ProgramConfig {
    public static DirectoryInfo GameDataDir { get; private set; }

    public static ConsoleSink ConsoleSink { get; private set; }
    public static DirectorySink DirectorySink { get; private set; }
    public static StringSink StringSink { get; private set; }
    public static List<Sink> Sinks { get; private set; }
    public static Logger Logger { get; private set; }
    public static bool SkipSplash { get; private set; }
    public static bool SkipPreloads { get; private set; }
    public static bool DebugSaves { get; private set; }
    public static string DocsPathOverride { get; private set; }
    public static string SaveToLaunch { get; private set; }

    public static void Initialize(string[] args, string defaultGameDataDir, out Action onFinishedLoading) {
        onFinishedLoading = null;
        
        // SingleOrDefault throws if more than one value follows the flag: "--game-dir a b" raises
        // InvalidOperationException.
        GameDataDir = new DirectoryInfo(ParseSimpleArguments(args, "--game-dir").SingleOrDefault() ?? defaultGameDataDir);
        
        // Uses a null-conditional call because an exception may occur before Logger is assigned
        // further down.
        AppDomain.CurrentDomain.UnhandledException += (_, a) => {
            Logger?.Fatal("There was an unhandled exception", a.ExceptionObject as Exception);
        };

        Sinks = [
            ConsoleSink = new ConsoleSink(false, false) {
                ConsoleColors = {
                    { LogLevel.Debug, ConsoleColor.DarkMagenta },
                },
            },
            DirectorySink = new DirectorySink(System.IO.Path.Combine(SaveHandler.GetGameDir().FullName, "Logs"), 10, false, "yy-MM-dd_HH-mm-ss"),
            StringSink = new StringSink(),
        ];

        // Writes the console's colour for each level as ANSI codes into the log files as well.
        if (args.Contains("--ansi")) {
            DirectorySink.Formatter = (l, lv, s, e) => {
                string formatted = l.DefaultFormatter(l, lv, s, e);
                ConsoleColor? color = ConsoleSink.GetColor(lv);
                return color.HasValue ? formatted.WrapAnsiCode(color.Value) : formatted;
            };
        }

        Logger = new Logger("") {
            Sinks = Sinks,
            DefaultFormatter = FormatLogMessage,
            MinimumLevel = LogLevel.Info,
        };

        // Plain Console writes are logged at Info, and error-stream writes at Error.
        Console.SetOut(new LogWriter(Logger, LogLevel.Info));
        Console.SetError(new LogWriter(Logger, LogLevel.Error));
        
        if (args.Contains("--verbose") || args.Contains("-v")) {
            Logger.MinimumLevel = LogLevel.Trace;
        }
        
        if (args.Contains("--skip-splash") || args.Contains("--no-splash")) {
            SkipSplash = true;
        }
        
        if (args.Contains("--skip-preloads") || args.Contains("--skip-preloading") ||
            args.Contains("--no-preloads") || args.Contains("--no-preloading")) {
            SkipPreloads = true;
        }
            
        if (args.Contains("--debug-saves")) {
            DebugSaves = true;
        }

        // Each value becomes its own delegate, so "-c a b" runs the cheat for a and then for b.
        // With no cheats, onFinishedLoading stays null and the caller must check for that.
        foreach (string cheat in ParseSimpleArguments(args, "--cheats", "-c")) {
            onFinishedLoading += () => Debug.TryCheat(cheat);
        }

        DocsPathOverride = ParseSimpleArguments(args, "--docs-path", "--news-path", "--changelog-path").SingleOrDefault();
        SaveToLaunch = ParseSimpleArguments(args, "--save", "--load").SingleOrDefault();
    }

    public static FileInfo GetCrashMarker() => new FileInfo(System.IO.Path.Combine(SaveHandler.GetGameDir().FullName, "_CrashMarker"));

    /// <summary>
    /// The demystified stack trace is appended to the message, and null is then passed as the
    /// exception so the trace is not printed a second time.
    /// </summary>
    public static string FormatLogMessage(Logger logger, LogLevel level, object message, Exception e) {
        if (e != null) {
            message += $"\n{e.Demystify()}";
        }

        return Logger.FormatDefault(logger, level, message, null);
    }

    /// <summary>
    /// Yields the values after the first matching flag until the next option. An argument counts as
    /// an option when it starts with '-' and is either two characters long or has '-' as its second
    /// character. For example, "--cheats money -v" yields "money" and stops at "-v", but a value
    /// like "-10" is still returned.
    /// </summary>
    private static IEnumerable<string> ParseSimpleArguments(IEnumerable<string> args, params string[] argNames) {
        bool found = false;
        foreach (string arg in args) {
            if (!found) {
                if (argNames.Contains(arg)) {
                    found = true;
                }
            } else {
                if (arg.StartsWith('-') && (arg.Length == 2 || arg.Length > 1 && arg[1] == '-')) {
                    break;
                }
    
                yield return arg;
            }
        }
    }
}
