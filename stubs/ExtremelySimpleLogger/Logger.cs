// Part of the replacement for the ExtremelySimpleLogger library, written from the game's calls.
namespace ExtremelySimpleLogger;

/// <summary>Log levels, from least to most severe.</summary>
public enum LogLevel {
    Trace,
    Debug,
    Info,
    Warn,
    Error,
    Fatal
}

/// <summary>Turns a log call into the line a sink writes.</summary>
public delegate string LogFormatter(Logger logger, LogLevel level, object message, Exception e);

/// <summary>
/// A named logger that hands every message at or above <see cref="MinimumLevel"/> to each of its <see cref="Sinks"/>.
/// Sinks may be shared between loggers, so a logger never disposes its sinks; <see cref="Dispose"/> only stops it.
/// </summary>
public class Logger : IDisposable {

    public string Name { get; set; }
    public LogLevel MinimumLevel { get; set; } = LogLevel.Info;
    public List<Sink> Sinks { get; set; } = new();
    /// <summary>The formatter used by sinks that have no <see cref="Sink.Formatter"/> of their own.</summary>
    public LogFormatter DefaultFormatter { get; set; } = FormatDefault;
    private bool disposed;

    public Logger(string name = "") {
        this.Name = name;
    }

    public void Log(LogLevel level, object message, Exception e = null) {
        if (this.disposed || level < this.MinimumLevel)
            return;
        foreach (var sink in this.Sinks.ToArray())
            sink.Log(this, level, message, e);
    }

    public void Trace(object message, Exception e = null) => this.Log(LogLevel.Trace, message, e);
    public void Debug(object message, Exception e = null) => this.Log(LogLevel.Debug, message, e);
    public void Info(object message, Exception e = null) => this.Log(LogLevel.Info, message, e);
    public void Warn(object message, Exception e = null) => this.Log(LogLevel.Warn, message, e);
    public void Error(object message, Exception e = null) => this.Log(LogLevel.Error, message, e);
    public void Fatal(object message, Exception e = null) => this.Log(LogLevel.Fatal, message, e);

    /// <summary>"[time] [name] [level] message", followed by the exception on the next line if there is one.</summary>
    public static string FormatDefault(Logger logger, LogLevel level, object message, Exception e) {
        var name = string.IsNullOrEmpty(logger?.Name) ? "" : $" [{logger.Name}]";
        var ret = $"[{DateTime.Now:HH:mm:ss}]{name} [{level}] {message}";
        return e == null ? ret : $"{ret}\n{e}";
    }

    public void Dispose() {
        this.disposed = true;
        GC.SuppressFinalize(this);
    }

}
