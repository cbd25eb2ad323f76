/*
 * Checks ProgramConfig.Initialize in three passes: a full set of options, an empty argument list
 * that falls back to the directory given as the second argument, and an option given too many
 * values. The game directory is a unique folder under the temp path.
 */
using ExtremelySimpleLogger;
using TinyLife;
using Xunit;

namespace Game.Tests;

public class ProgramConfigTests {

    [Fact]
    public void ArgumentsAreReadAsDocumented() {
        var dir = Path.Combine(Path.GetTempPath(), "game-tests-config-" + Guid.NewGuid().ToString("N"));
        try {
            ProgramConfig.Initialize(["--game-dir", dir, "--no-splash", "-v", "--debug-saves", "--cheats", "Money 100", "-", "--save", "My Save", "--docs-path", "docs"], "unused", out var onDone);
            Assert.Equal(dir, ProgramConfig.GameDataDir.FullName);
            Assert.True(ProgramConfig.SkipSplash);
            Assert.True(ProgramConfig.DebugSaves);
            // The -v flag lowers the minimum log level to Trace, and the second pass shows Info
            // without it.
            Assert.Equal(LogLevel.Trace, ProgramConfig.Logger.MinimumLevel);
            // a value runs until the next option; a lone "-" is still a value
            Assert.Equal(2, onDone.GetInvocationList().Length);
            Assert.Equal("My Save", ProgramConfig.SaveToLaunch);
            Assert.Equal("docs", ProgramConfig.DocsPathOverride);

            ProgramConfig.Initialize([], dir, out onDone);
            Assert.Equal(dir, ProgramConfig.GameDataDir.FullName);
            Assert.Equal(LogLevel.Info, ProgramConfig.Logger.MinimumLevel);
            // With no arguments, no completion callback is registered, so onDone stays null.
            Assert.Null(onDone);

            // an option that takes one value refuses two
            Assert.Throws<InvalidOperationException>(() => ProgramConfig.Initialize(["--game-dir", dir, "--save", "a", "b"], dir, out _));
        } finally {
            // The recursive delete runs in finally, so the temp folder is removed even when an
            // assertion fails.
            Directory.Delete(dir, true);
        }
    }

}
