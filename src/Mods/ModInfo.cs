/*
 * Holds what the loader creates for one mod: its id, instance, logger, content manager, optional
 * Harmony instance and options file. It owns the logger and content manager and releases both in
 * Dispose, either when called explicitly or from the finalizer. Options are stored as JSON in
 * OptionsFile. ToString builds a summary for logs that marks errored mods and lists any methods
 * patched through Harmony.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using ExtremelySimpleLogger;
using HarmonyLib;
using MLEM.Data.Content;
using Newtonsoft.Json;
using TinyLife.Utilities;

namespace TinyLife.Mods;

public class ModInfo : IDisposable
{
    public readonly string Id;
    public readonly Mod Mod;
    public readonly Logger Logger;
    public readonly RawContentManager Content;
    public readonly Harmony Harmony;
    public readonly FileInfo OptionsFile;

    internal readonly DirectoryInfo OriginalDirectory;
    internal readonly Assembly Assembly;

    internal ModInfo(string id, Mod mod, Logger logger, RawContentManager content, Harmony harmony, FileInfo optionsFile, DirectoryInfo originalDirectory, Assembly assembly)
    {
        this.Id = id;
        this.Mod = mod;
        this.Logger = logger;
        this.Content = content;
        this.Harmony = harmony;
        this.OptionsFile = optionsFile;
        this.Assembly = assembly;
        this.OriginalDirectory = originalDirectory;
    }

    /// <summary>
    /// This runs only if Dispose was never called, because Dispose suppresses finalization once it
    /// has run.
    /// </summary>
    ~ModInfo()
    {
        this.Dispose();
    }

    public void Dispose()
    {
        this.Logger?.Dispose();
        this.Content?.Dispose();
        GC.SuppressFinalize(this);
    }

    public override string ToString()
    {
        var builder = new StringBuilder($"{this.Mod.Name} (id {this.Id}, tested versions {this.Mod.TestedVersionRange})");

        if (ModLoader.ErroredMods.Any(kv => kv.LoadedInfo == this))
            builder.Append(" (Errored)");

        if (this.Harmony is { } harmony)
        {
            var patches = harmony.GetPatchedMethods().ToArray();
            if (patches.Length > 0)
                builder.Append($"\n  Patches: {string.Join(", ", patches.Select(p => p.DeclaringType.Name + "." + p.Name))}");
        }

        return builder.ToString();
    }

    public void SaveOptions<T>(T options)
    {
        try
        {
            // The options folder is created first because CreateText fails when the directory does
            // not exist.
            this.OptionsFile.Directory.Create();

            using var writer = new JsonTextWriter(this.OptionsFile.CreateText());
            SaveHandler.CreateSerializer().Serialize(writer, options);
        }
        catch (Exception e)
        {
            ProgramConfig.Logger.Error("Error saving mod options for " + this.Id, e);
        }
    }

    public T LoadOptions<T>(Func<T> createDefaultInstance)
    {
        if (this.OptionsFile.Exists)
        {
            try
            {
                using var reader = new JsonTextReader(this.OptionsFile.OpenText());
                // Stored options are returned directly. A file that fails to open or deserialize
                // is logged and falls through to the defaults below.
                return SaveHandler.CreateSerializer().Deserialize<T>(reader);
            }
            catch (Exception e)
            {
                ProgramConfig.Logger.Error("Error loading mod options for " + this.Id, e);
            }
        }

        // Defaults are written straight back, replacing a missing or unreadable file, so the next
        // load finds valid JSON. A failed save is only logged.
        var options = createDefaultInstance();
        this.SaveOptions(options);
        return options;
    }
}
