// Part of the replacement for the ExtremelySimpleLogger library, written from the game's calls.
namespace ExtremelySimpleLogger;

/// <summary>
/// Starts a new log file in a folder each time it is created (named by the start time), and deletes the oldest
/// files so that at most <c>maxFiles</c> remain, counting the new one.
/// </summary>
public class DirectorySink : Sink {

    /// <summary>The file this run writes to.</summary>
    public FileInfo CurrentFile { get; }
    /// <summary>The log files of earlier runs that were kept, oldest first.</summary>
    public IEnumerable<FileInfo> OldFiles { get; }
    private readonly bool reopenOnWrite;
    private StreamWriter writer;

    /// <param name="directory">The folder, created if needed.</param>
    /// <param name="maxFiles">How many log files to keep, including the new one.</param>
    /// <param name="reopenOnWrite">Open and close the file for every message instead of keeping it open.</param>
    /// <param name="dateFormat">The format of the start time that names the file.</param>
    public DirectorySink(string directory, int maxFiles = 10, bool reopenOnWrite = false, string dateFormat = "yy-MM-dd_HH-mm-ss") {
        var dir = Directory.CreateDirectory(directory);
        var old = dir.GetFiles("*.txt").OrderBy(f => f.LastWriteTimeUtc).ThenBy(f => f.Name).ToList();
        while (old.Count > 0 && old.Count >= maxFiles) {
            try {
                old[0].Delete();
            } catch (IOException) {
                // still in use by another running instance: keep it
            }
            old.RemoveAt(0);
        }
        this.OldFiles = old;

        var name = DateTime.Now.ToString(dateFormat);
        var file = new FileInfo(Path.Combine(dir.FullName, name + ".txt"));
        for (var i = 1; file.Exists; i++)
            file = new FileInfo(Path.Combine(dir.FullName, $"{name}_{i}.txt"));
        this.CurrentFile = file;
        this.reopenOnWrite = reopenOnWrite;
        this.writer = new StreamWriter(file.Open(FileMode.Append, FileAccess.Write, FileShare.ReadWrite)) {AutoFlush = true};
        if (reopenOnWrite) {
            this.writer.Dispose();
            this.writer = null;
        }
    }

    protected override void Write(Logger logger, LogLevel level, string line) {
        if (this.reopenOnWrite) {
            File.AppendAllText(this.CurrentFile.FullName, line + Environment.NewLine);
        } else {
            this.writer?.WriteLine(line);
        }
    }

    public override void Dispose() {
        lock (this) {
            this.writer?.Dispose();
            this.writer = null;
        }
        base.Dispose();
    }

}
