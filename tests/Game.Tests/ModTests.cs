using System.Diagnostics;
using System.IO.Compression;
using Xunit;

namespace Game.Tests;

/// <summary>
/// Builds a mod from source, packs it into a zip in a subfolder of the mods folder, and launches
/// the game twice: once with mods off and once with them on.
/// </summary>
public class ModTests {

    // a mod as modders write one: content added through the game's API, and a Harmony patch of the game
    private const string ModSource = """
        using System.Text.RegularExpressions;
        using ExtremelySimpleLogger;
        using HarmonyLib;
        using MLEM.Data;
        using MLEM.Data.Content;
        using MLEM.Textures;
        using Microsoft.Xna.Framework.Graphics;
        using TinyLife;
        using TinyLife.Mods;

        public class ProbeMod : Mod {
            public override string Name => "Probe";
            public override string Description => "A mod made by a test";
            public override string TestedVersionRange => "[0.0.1,1000.0.0]";
            public override bool RequiresHarmony => true;
            private TextureRegion icon;
            public override void Initialize(Logger logger, RawContentManager content, RuntimeTexturePacker texturePacker, ModInfo info) {
                // content comes from Content/<mod type> beside the mod's dll
                logger.Info(content.LoadJson<string>("Probe"));
                texturePacker.Add(content.Load<Texture2D>("Icon"), r => this.icon = r);
            }
            public override void AddGameContent(GameImpl game, ModInfo info) {
                Debug.Cheats.Add(new Regex("^Probe$"), (g, p, m) => info.SaveOptions("cheat ran"));
                // what a mod registers has to carry its name
                TinyLife.Uis.Notifications.RegisterIcon("ProbeIcon", this.icon);
                info.Logger.Info($"Icon packed: {this.icon.Width}x{this.icon.Height}");
                info.Logger.Info(Localization.Get(LnCategory.Ui, "ProbeGreeting"));
                try {
                    TinyLife.Uis.Notifications.RegisterIcon("Icon", null);
                } catch (ArgumentException e) {
                    info.Logger.Info(e.Message);
                }
            }
        }

        [HarmonyPatch(typeof(GameImpl), nameof(GameImpl.SwitchGameMode))]
        public static class ProbePatch {
            public static void Postfix(GameImpl.GameMode mode) => File.AppendAllText(Path.Combine(ModLoader.GetModsFolder().FullName, "modes.txt"), mode + "\n");
        }
        """;

    [Fact]
    public void ModsLoadFromZipsAndExtendTheGame() {
        var dir = GameProcess.TempDir("mods");
        try {
            var dll = BuildMod(Path.Combine(dir, "build"));
            // The zip goes into Mods/Sub, so the loader has to find zips in subfolders too. Parent
            // is the Mods folder itself.
            var mods = Directory.CreateDirectory(Path.Combine(dir, "data", "Mods", "Sub")).Parent!.FullName;
            using (var zip = ZipFile.Open(Path.Combine(mods, "Sub", "probe.zip"), ZipArchiveMode.Create)) {
                zip.CreateEntryFromFile(dll, "ProbeMod.dll");
                // Entry paths follow Content/<mod type> from the mod's own comment. The type is
                // ProbeMod, which is also the id the log reports.
                using (var json = new StreamWriter(zip.CreateEntry("Content/ProbeMod/Probe.json").Open()))
                    json.Write("\"Probe initialized with its content\"");
                using (var localization = new StreamWriter(zip.CreateEntry("Content/ProbeMod/Localization/en.json").Open()))
                    localization.Write("""{"Ui": {"ProbeGreeting": "Hello from the probe's translations"}}""");
                // The assertion below expects the packed icon to be 1x1.
                using (var png = zip.CreateEntry("Content/ProbeMod/Icon.png").Open())
                    png.Write(Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg=="));
            }
            // A file that is not an assembly. The loader has to report it and still load the zip.
            File.WriteAllText(Path.Combine(mods, "Broken.dll"), "not an assembly");

            // with mods off (the default), nothing is loaded
            var gameDir = Path.GetDirectoryName(mods)!;
            // No Options.json exists yet, so mods are off. The Probe cheat is requested but
            // nothing registers it.
            var off = GameProcess.Start(dir, "--game-dir", gameDir, "--skip-splash", "--cheats", "Probe");
            try {
                GameProcess.WaitUntil(off, () => GameProcess.Log(gameDir).Contains("Mods: 0 total"));
            } finally {
                GameProcess.Stop(off);
            }

            // The game reads Options.json from the game dir, and this turns mods on for the second
            // launch.
            File.WriteAllText(Path.Combine(gameDir, "Options.json"), """{"AllowMods": true}""");
            var on = GameProcess.Start(dir, "--game-dir", gameDir, "--skip-splash", "--cheats", "Probe");
            try {
                // modes.txt is written only by the Harmony postfix, so MainMenu appearing in it
                // proves the patch ran.
                GameProcess.WaitUntil(on, () => File.Exists(Path.Combine(mods, "modes.txt")) && File.ReadAllText(Path.Combine(mods, "modes.txt")).Contains("MainMenu"));
            } finally {
                GameProcess.Stop(on);
            }
            var log = GameProcess.Log(gameDir);
            Assert.Contains("Loaded mod Probe with id ProbeMod", log);
            Assert.Contains("[Probe] [Info] Probe initialized with its content", log);
            Assert.Contains("[Probe] [Info] Icon packed: 1x1", log);
            Assert.Contains("[Probe] [Info] Hello from the probe's translations", log);
            Assert.Contains("Patches: GameImpl.SwitchGameMode", log);
            // This is the ArgumentException message for the unprefixed name "Icon", which the mod
            // caught and logged.
            Assert.Contains("[Probe] [Info] The mod Probe tried to register something with name Icon", log);
            // The rejected registration was caught inside AddGameContent, so it must not count as
            // a failed mod.
            Assert.DoesNotContain("Unable to add game content", log);
            // the broken file is reported, the others still load
            Assert.Contains("Unable to load mod from file Broken.dll", log);
            // the cheat the mod added ran at launch and stored the mod's options
            Assert.Equal("\"cheat ran\"", File.ReadAllText(Path.Combine(mods, "Options", "ProbeMod.json")));
        } finally {
            Directory.Delete(dir, true);
        }
    }

    /// <summary>Builds the mod's source against the game beside the tests, as a modder's project does.</summary>
    private static string BuildMod(string dir) {
        Directory.CreateDirectory(dir);
        // Private="false" keeps the game's dlls out of the output, so the zip carries only
        // ProbeMod.dll.
        var refs = string.Concat(new[] {"TinyLife", "Stubs", "0Harmony", "MonoGame.Framework", "Newtonsoft.Json"}.Select(r =>
            $"<Reference Include=\"{Path.Combine(AppContext.BaseDirectory, r + ".dll")}\" Private=\"false\" />"));
        File.WriteAllText(Path.Combine(dir, "ProbeMod.csproj"), $"""
            <Project Sdk="Microsoft.NET.Sdk">
              <PropertyGroup><TargetFramework>net10.0</TargetFramework><ImplicitUsings>enable</ImplicitUsings></PropertyGroup>
              <ItemGroup>{refs}</ItemGroup>
            </Project>
            """);
        File.WriteAllText(Path.Combine(dir, "ProbeMod.cs"), ModSource);
        // Without build servers, no process outlives the build and holds files in dir open. The
        // separate artifacts path keeps outputs inside dir, which is deleted afterwards.
        var info = new ProcessStartInfo("dotnet", ["build", "--disable-build-servers", "-o", Path.Combine(dir, "out"), "--artifacts-path", Path.Combine(dir, "art")]) {
            WorkingDirectory = dir, RedirectStandardOutput = true
        };
        using var build = Process.Start(info)!;
        // Stdout is read to the end before waiting, otherwise a full pipe buffer would block the
        // build forever.
        var output = build.StandardOutput.ReadToEnd();
        build.WaitForExit();
        // The build output is the failure message, so compiler errors show in the test result.
        Assert.True(build.ExitCode == 0, output);
        return Path.Combine(dir, "out", "ProbeMod.dll");
    }

}
