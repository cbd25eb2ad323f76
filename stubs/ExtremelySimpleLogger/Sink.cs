// Part of the replacement for the ExtremelySimpleLogger library, written from the game's calls.
namespace ExtremelySimpleLogger;

/// <summary>Where log lines go. Sinks are thread-safe: loggers are used from background tasks too.</summary>
public abstract class Sink : IDisposable {

    /// <summary>Messages below this level are skipped by this sink.</summary>
    public LogLevel MinimumLevel { get; set; } = LogLevel.Trace;
    /// <summary>If set, used instead of the logger's <see cref="Logger.DefaultFormatter"/>.</summary>
    public LogFormatter Formatter { get; set; }

    public void Log(Logger logger, LogLevel level, object message, Exception e = null) {
        if (level < this.MinimumLevel)
            return;
        var formatter = this.Formatter ?? logger.DefaultFormatter ?? Logger.FormatDefault;
        var line = formatter(logger, level, message, e);
        lock (this)
            this.Write(logger, level, line);
    }

    /// <summary>Writes one formatted message; called under the sink's lock.</summary>
    protected abstract void Write(Logger logger, LogLevel level, string line);

    public virtual void Dispose() {
        GC.SuppressFinalize(this);
    }

}
