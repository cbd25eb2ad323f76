/*
 * Sets up crash handling and configuration under the local application data folder, records the
 * install directory in the game directory, installs the desktop platform, then runs the game with
 * the Steam SDK until it exits.
 */
using System;
using System.IO;
using MLEM.Misc;

namespace TinyLife;

static class Program
{
    public static void Main(string[] args)
    {
        // Before the logger exists the full exception text is dumped to a file; afterwards only a
        // crash marker file is written.
        AppDomain.CurrentDomain.UnhandledException += (_, a) =>
                                                      {
                                                          if (ProgramConfig.Logger == null)
                                                              File.WriteAllText("_UnhandledException.txt", a.ExceptionObject.ToString()!);
                                                          else File.WriteAllText(ProgramConfig.GetCrashMarker().FullName, "I crashed last time I was launched :(");
                                                      };

        var dir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        ProgramConfig.Initialize(args, Path.Combine(dir, "Tiny Life"), out var onDone);

        File.WriteAllText(Path.Combine(SaveHandler.GetGameDir().FullName, "GameDir"), AppDomain.CurrentDomain.BaseDirectory);

        MlemPlatform.Current = new DesktopPlatform((w, c) => w.TextInput += c);
        using var game = new GameImpl(new SteamSdk());
        // The callback from ProgramConfig.Initialize runs once the game finishes loading.
        game.OnFinishedLoading += onDone;

        game.Run();
    }
}
