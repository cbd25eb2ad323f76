// Part of the replacement for the ExtremelySimpleLogger library, written from the game's calls.
using System.Text;

namespace ExtremelySimpleLogger;

/// <summary>A <see cref="TextWriter"/> that logs each line written to it at one level, e.g. for <see cref="Console.SetOut"/>.</summary>
public class LogWriter : TextWriter {

    [ThreadStatic]
    private static bool logging;
    private readonly Logger logger;
    private readonly LogLevel level;
    private readonly StringBuilder line = new();

    public override Encoding Encoding => Encoding.UTF8;

    public LogWriter(Logger logger, LogLevel level) {
        this.logger = logger;
        this.level = level;
    }

    public override void Write(char value) {
        string done = null;
        lock (this.line) {
            if (value == '\n') {
                done = this.line.ToString().TrimEnd('\r');
                this.line.Clear();
            } else {
                this.line.Append(value);
            }
        }
        // a sink that writes to the console again must not loop back here
        if (done != null && !logging) {
            logging = true;
            try {
                this.logger.Log(this.level, done);
            } finally {
                logging = false;
            }
        }
    }

    public override void Write(string value) {
        foreach (var c in value ?? "")
            this.Write(c);
    }

    public override void Write(char[] buffer, int index, int count) {
        for (var i = 0; i < count; i++)
            this.Write(buffer[index + i]);
    }

}
