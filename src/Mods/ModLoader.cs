/*
 * Discovers, loads and tracks mods from the game's Mods folder. LoadMods runs first: it unpacks
 * each archive into a freshly cleared _Extracted folder, loads every .dll, instantiates each
 * exported Mod subclass and records it in LoadedMods, and it adds every failure to ErroredMods.
 * DisplayStartupInfo then reads both collections to show failure and untested-version notices, or
 * a warning when mod files exist but mods are disabled. GetExecutingMod maps a call stack back to
 * the loaded mod whose assembly appears on it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using MLEM.Misc;
using ExtremelySimpleLogger;
using MLEM.Data.Content;
using System.IO;
using Newtonsoft.Json;
using System.IO.Compression;
using System.Reflection;
using HarmonyLib;
using MLEM.Data;
using MLEM.Ui;
using MLEM.Ui.Elements;
using Microsoft.Xna.Framework;
using NuGet.Versioning;
using TinyLife.Uis;
using Microsoft.Xna.Framework.Content;
using TinyLife.Utilities;

namespace TinyLife.Mods;

public static class ModLoader
{
    /// <summary>
    /// Entries are keyed by the mod class's type name, so a second class with the same name makes
    /// Add throw and is recorded as errored.
    /// </summary>
    internal static readonly Dictionary<string, ModInfo> LoadedMods = new();
    internal static readonly List<(string Id, ModInfo LoadedInfo, Exception Exception)> ErroredMods = new();

    public static bool TryGetModInfo(string id, out ModInfo info)
    {
        return LoadedMods.TryGetValue(id, out info);
    }

    public static DirectoryInfo GetModsFolder()
    {
        return SaveHandler.GetGameDir().CreateSubdirectory("Mods");
    }

    /// <summary>
    /// Walks the frames from innermost outward and returns the first loaded mod whose assembly
    /// declared a frame's method. Frames from this assembly are skipped, but reaching one of its
    /// static constructors stops the search and returns null.
    /// </summary>
    public static ModInfo GetExecutingMod(StackFrame[] frames = null)
    {
        frames ??= new StackTrace().GetFrames();

        foreach (var frame in frames)
        {
            var method = frame.GetMethod();
            if (method?.DeclaringType == null)
                continue;
            var caller = method.DeclaringType.Assembly;

            if (caller == Assembly.GetExecutingAssembly())
            {
                if (method.MemberType == MemberTypes.Constructor && method.IsStatic)
                    break;
                else
                    continue;
            }

            if (LoadedMods.Values.FirstOrDefault(m => m.Assembly == caller) is { } mod)
                return mod;
        }

        return null;
    }

    internal static void LoadMods(GameImpl game)
    {
        if (!Options.Instance.AllowMods)
            return;

        var folder = GetModsFolder();
        var assemblies = new List<(FileInfo File, DirectoryInfo ParentFolder)>();
        // The folder is deleted on every load so extractions from removed or changed archives are
        // not loaded again.
        var extractionFolder = new DirectoryInfo(Path.Combine(folder.FullName, "_Extracted"));
        if (extractionFolder.Exists)
            extractionFolder.Delete(true);

        // The file list is taken before any extraction happens, so files unpacked into _Extracted
        // during this loop are not queued a second time. Non-archive files are queued as they are,
        // and the second loop keeps only .dll files.
        foreach (var file in folder.GetFiles("*", SearchOption.AllDirectories))
        {
            if (Path.GetExtension(file.Name) == ".zip")
            {
                try
                {
                    var extraction = extractionFolder.CreateSubdirectory(Path.GetFileNameWithoutExtension(file.Name));
                    ZipFile.ExtractToDirectory(file.FullName, extraction.FullName, true);

                    foreach (var extracted in extraction.GetFiles("*", SearchOption.AllDirectories))
                        assemblies.Add((extracted, file.Directory));
                }
                catch (Exception e)
                {
                    ProgramConfig.Logger.Error("Unable to extract archive " + file.Name, e);
                    ErroredMods.Add((Path.GetFileNameWithoutExtension(file.Name), null, e));
                }
            }
            else
            {
                assemblies.Add((file, file.Directory));
            }
        }

        // Sorting by file name gives a fixed load order, e.g. A.dll loads before B.dll whichever
        // folder or archive holds each one.
        foreach (var (file, dir) in assemblies.OrderBy(kv => kv.File.Name))
        {
            if (Path.GetExtension(file.Name) != ".dll")
                continue;

            try
            {
                var asm = Assembly.LoadFrom(file.FullName);
                // One assembly may hold several Mod subclasses, and each becomes a separate mod
                // with its own logger, content manager and options file.
                foreach (var type in asm.GetExportedTypes())
                {
                    if (!type.IsSubclassOf(typeof(Mod)))
                        continue;

                    var mod = (Mod)Activator.CreateInstance(type);
                    var logger = new Logger(mod.Name)
                    {
                        Sinks = ProgramConfig.Sinks,
                        DefaultFormatter = ProgramConfig.FormatLogMessage,
                    };
                    // Content is looked up next to the loaded .dll in Content/<type name>, which
                    // for an archive lies inside its extracted folder.
                    var content = new RawContentManager(game.Services, new DirectoryInfo(Path.Combine(file.Directory.FullName, "Content", type.Name)).FullName);
                    var harmony = mod.RequiresHarmony ? new Harmony(type.Name) : null;
                    // Patching happens before the mod is registered, so the patches stay applied
                    // even if a later step for this type throws.
                    harmony?.PatchAll(asm);
                    var info = new ModInfo(type.Name, mod, logger, content, harmony, new FileInfo(Path.Combine(folder.FullName, "Options", type.Name + ".json")), dir, asm);
                    game.GraphicsDevice.Disposing += (_, _) => info.Dispose();
                    LoadedMods.Add(info.Id, info);
                    ProgramConfig.Logger.Info("Loaded mod " + mod.Name + " with id " + info.Id);

                    if (string.IsNullOrWhiteSpace(mod.IssueTrackerUrl))
                        ProgramConfig.Logger.Warn($"Mod {mod.Name} with id {info.Id} doesn't have an {nameof(Mod.IssueTrackerUrl)} set. Mods are encouraged to do so to allow users to report modded issues more easily.");
                }
            }
            catch (Exception e)
            {
                ProgramConfig.Logger.Error("Unable to load mod from file " + file.Name, e);
                // An exception ends the loading of any remaining types in the same assembly, and
                // the error is recorded under the file name without its extension.
                ErroredMods.Add((Path.GetFileNameWithoutExtension(file.Name), null, e));
            }
        }
    }

    internal static void DisplayStartupInfo()
    {
        if (!Options.Instance.AllowMods)
        {
            // With mods disabled, the warning appears only when the folder holds a .zip or .dll
            // file. Its button closes the warning and opens the custom content options tab.
            if (GetModsFolder().EnumerateFiles("*", SearchOption.AllDirectories).Any(f => Path.GetExtension(f.Name) is ".zip" or ".dll"))
            {
                var warningGroup = new CoveringGroup(true, null, true, true);
                var panel = warningGroup.AddChild(new Panel(Anchor.Center, new(120), Vector2.Zero, true));
                panel.AddChild(new Paragraph(Anchor.AutoLeft, 1, Localization.Get(LnCategory.Ui, "ModsDisabled")));
                var button = new Button(Anchor.AutoCenter, new(50, 12), Localization.Get(LnCategory.Ui, "Yes"));
                button.PositionOffset = new(0, 3);
                button.OnPressed = e =>
                {
                    warningGroup.Close(true);
                    OptionsMenu.Initialize(e.System, true, OptionsMenu.Tab.CustomContent);
                };
                panel.AddChild(button);
                GameImpl.Instance.UiSystem.Add("ModsDisabledWarning", warningGroup);
            }

            return;
        }
        
        if (ErroredMods.Count > 0)
        {
            Menus.DisplayErrorInfo(Localization.Get(LnCategory.Ui, "FailedMods", string.Join('\n', ErroredMods.Select(kv =>
            {
                var info = kv.LoadedInfo?.Mod;
                var text = "- " + (info?.Name ?? kv.Id);
                if (!string.IsNullOrWhiteSpace(info?.IssueTrackerUrl))
                    text += $" (<l {info.IssueTrackerUrl}>{Localization.Get(LnCategory.Ui, "Report")}</l>)";
                
                return text;
            }))), null, "FailedModsInfo");
        }

        // A mod counts as untested when its range fails to parse or excludes the game version. For
        // example, the range [1.0,2.0) excludes game version 2.0, so that mod is listed.
        var outdated = LoadedMods.Values.Where(i =>
        {
            var versions = i.Mod.TestedVersionRange;
            if (!VersionRange.TryParse(versions, out var range))
            {
                ProgramConfig.Logger.Warn($"Mod {i.Mod.Name} with id {i.Id} doesn't have a valid {nameof(Mod.TestedVersionRange)} ({versions})");
                return true;
            }

            if (!range.HasUpperBound)
                ProgramConfig.Logger.Warn($"Mod {i.Mod.Name} with id {i.Id} has a {nameof(Mod.TestedVersionRange)} without an upper bound, which is not recommended ({versions})");

            return !range.Satisfies(GameImpl.Version);
        }).ToArray();
        if (outdated.Length > 0)
        {
            Notifications.Add("Debug", Localization.Get(LnCategory.Ui, "UntestedMods", string.Join('\n', outdated.Select(m =>
            {
                var text = "- <b>" + m.Mod.Name + "</b>";
                if (!string.IsNullOrWhiteSpace(m.Mod.IssueTrackerUrl))
                    text += $" (<l {m.Mod.IssueTrackerUrl}>{Localization.Get(LnCategory.Ui, "ReportShort")}</l>)";

                return text;
            }))), NotifType.Warning);
        }
    }
}
