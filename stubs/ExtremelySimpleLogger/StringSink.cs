// Part of the replacement for the ExtremelySimpleLogger library, written from the game's calls.
using System.Text;

namespace ExtremelySimpleLogger;

/// <summary>Collects every line in memory; <see cref="Value"/> is the whole log so far.</summary>
public class StringSink : Sink {

    private readonly StringBuilder builder = new();

    public string Value {
        get {
            lock (this)
                return this.builder.ToString();
        }
    }

    protected override void Write(Logger logger, LogLevel level, string line) {
        this.builder.Append(line).Append('\n');
    }

}
