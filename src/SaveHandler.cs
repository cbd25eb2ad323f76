/*
 * Persists the game state to a per-save folder under the game data directory and reads it back.
 * Save converts each map to a JObject under its access lock, wraps the maps, global time and
 * achievements in SaveData, and writes that as BSON through a Deflate stream, with optional plain
 * JSON for debugging. Load reverses this and falls back to text JSON when the BSON read yields
 * null. Both raise Pre and Post events, copy the existing save file to a backup first, and use a
 * serializer from CreateSerializer whose error hook counts or flags failures instead of aborting.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using MLEM.Data.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using TinyLife.Goals;
using TinyLife.Mods;
using TinyLife.Uis;
using TinyLife.World;
using ErrorEventArgs = Newtonsoft.Json.Serialization.ErrorEventArgs;

namespace TinyLife;

public static class SaveHandler
{
    /// <summary>
    /// Raised with Pre at the start of Save and with Post after it, whether or not saving
    /// succeeded.
    /// </summary>
    public static event System.Action<GameImpl, EventPhase> OnGameSaved;
    /// <summary>
    /// Raised with Pre when Load starts and with Post once loading ends; Load returns before the
    /// Post phase when no save file exists.
    /// </summary>
    public static event System.Action<GameImpl, EventPhase> OnGameLoaded;

    /// <summary>
    /// Receives the SaveData after it is built from the game and before it is serialized.
    /// </summary>
    public static event System.Action<GameImpl, SaveData> OnSaveDataCreated;
    /// <summary>
    /// Receives the deserialized SaveData before its maps, achievements and time are applied to the
    /// game.
    /// </summary>
    public static event System.Action<GameImpl, SaveData> OnSaveDataLoaded;
    /// <summary>
    /// Raised with Pre before and Post after the caller's error handler runs; errors skipped by the
    /// wrapper-dictionary rule only get the Pre phase.
    /// </summary>
    public static event System.EventHandler<(ErrorEventArgs error, EventPhase phase)> OnSaveLoadError;

    /// <summary>
    /// Root object of Save.dat; TypeNameHandling.Auto in the serializer settings records type names
    /// where a value's type differs from the declared one.
    /// </summary>
    public class SaveData : JsonTypeSafeGenericDataHolder
    {
        /// <summary>
        /// Maps are kept as JObjects keyed by id so Load can convert them one by one with the same
        /// serializer.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, JObject> Maps
        {
            get;
            init;
        }

        public System.TimeSpan Time
        {
            get;
            init;
        }

        public Achievement[] Achievements
        {
            get;
            init;
        }

        /// <summary>
        /// Single-map field from older saves; Save never sets it, and Load files it under the
        /// per-save options' map name.
        /// </summary>
        [System.Obsolete("Deprecated, use the new property Maps instead.")]
        public Map Map
        {
            get;
            init;
        }
    }

    /// <summary>
    /// Returns the configured game data directory, creating it first if it does not exist.
    /// </summary>
    public static DirectoryInfo GetGameDir()
    {
        var dir = ProgramConfig.GameDataDir;
        if (!dir.Exists)
            dir.Create();

        return dir;
    }

    /// <summary>
    /// CreateSubdirectory returns the existing folder or creates it, so these helpers always hand
    /// back a folder that exists.
    /// </summary>
    public static DirectoryInfo GetSavesDir() => GetGameDir().CreateSubdirectory("Saves");

    public static DirectoryInfo GetSaveDir(string name) => GetSavesDir().CreateSubdirectory(name);

    public static JsonSerializerSettings CreateSerializerSettings(System.EventHandler<ErrorEventArgs> errorHandler)
    {
        return new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            Error = (o, a) =>
            {
                OnSaveLoadError?.Invoke(o, (a, EventPhase.Pre));

                // Errors inside a Dictionary<string, JsonTypeSafeWrapper> caused by an
                // ArgumentException are marked handled and only traced, as the log text relates
                // them to the switch to JsonTypeSafeGenericDataHolder.
                if (a.CurrentObject is System.Collections.Generic.Dictionary<string, JsonTypeSafeWrapper>)
                {
                    if (a.ErrorContext.Error is JsonSerializationException { InnerException: System.ArgumentException })
                    {
                        a.ErrorContext.Handled = true;
                        ProgramConfig.Logger.Trace("Ignoring errors from switch to JsonTypeSafeGenericDataHolder for path " + a.ErrorContext.Path);
                        return;
                    }
                }
                
                // The caller's handler decides whether the error is marked handled; if none does,
                // Json.NET rethrows it after this hook returns.
                errorHandler?.Invoke(o, a);
                OnSaveLoadError?.Invoke(o, (a, EventPhase.Post));
            },
        };
    }

    public static JsonSerializer CreateSerializer(System.EventHandler<ErrorEventArgs> errorHandler = null)
    {
        return JsonSerializer.Create(SaveHandler.CreateSerializerSettings(errorHandler));
    }

    /// <summary>
    /// Returns false when any serializer error was reported or an exception escaped. The current
    /// file is first copied to Save.dat.old so the previous state survives a failed write.
    /// </summary>
    internal static bool Save(GameImpl game)
    {
        OnGameSaved?.Invoke(game, EventPhase.Pre);

        FileInfo file = SaveHandler.GetSaveFile(game.SaveName);
        if (file.Exists)
        {
            FileInfo backupFile = new(file.FullName + ".old");
            try
            {
                // A failed backup copy is only logged; saving continues.
                file.CopyTo(backupFile.FullName, true);
                ProgramConfig.Logger.Trace($"Copied save file {file.Name} to {backupFile.Name}");
            }
            catch (System.Exception e)
            {
                ProgramConfig.Logger.Error($"Error copying save file {file.Name} to {backupFile.Name}", e);
            }
        }

        bool errored = false;
        try
        {
            ProgramConfig.Logger.Trace($"Saving game to {file}");
            // Every error is marked handled so one bad object does not stop the whole save, but
            // errored is set and a notification shown so the result reports failure.
            JsonSerializer serializer = SaveHandler.CreateSerializer((_, a) =>
            {
                a.ErrorContext.Handled = true;
                errored = true;
                ProgramConfig.Logger.Warn($"Error saving {a.CurrentObject}", a.ErrorContext.Error);
                SaveHandler.AddErrorNotification("SaveException");
            });

            var save = new SaveData
            {
                Maps = game.CurrentMaps.ToDictionary(m => m.Key, m =>
                {
                    // Holding the map's AccessLock keeps code that also locks it from changing the
                    // map while it is converted.
                    lock (m.Value.AccessLock)
                    {
                        return JObject.FromObject(m.Value, serializer);
                    }
                }),
                Time = game.CurrentGlobalTime,
                Achievements = game.Achievements.ToArray(),
            };
            OnSaveDataCreated?.Invoke(game, save);

            using (MemoryStream data = new())
            using (BsonDataWriter writer = new(data))
            {
                // The BSON bytes are built fully in memory first; only then is Save.dat recreated
                // and written through a Deflate stream at fastest compression.
                serializer.Serialize(writer, save);

                using DeflateStream fs = new(file.Create(), CompressionLevel.Fastest);
                fs.Write(data.GetBuffer());
            }

            // With DebugSaves on, the same data is also written as readable JSON beside the save
            // with a .json extension.
            if (ProgramConfig.DebugSaves)
            {
                using StringWriter sw = new();
                serializer.Serialize(sw, save);

                using StreamWriter json = File.CreateText(Path.ChangeExtension(file.FullName, ".json"));
                json.Write(sw.GetStringBuilder());
            }
            
            // Per-save options, notification history and each SDK's hook only run when no
            // exception was thrown by the write above.
            PerSaveOptions.Instance.Save(game.SaveName);
            Notifications.SaveHistory(game.SaveName);

            foreach (Sdk sdk in game.Sdks)
                sdk.OnGameSaved(game.SaveName, PerSaveOptions.Instance);

            ProgramConfig.Logger.Info("Done saving");
        }
        catch (System.Exception e)
        {
            ProgramConfig.Logger.Error($"Error saving game to {file}", e);
            errored = true;
        }

        OnGameSaved?.Invoke(game, EventPhase.Post);
        return !errored;
    }

    /// <summary>
    /// Returns maps keyed by id, or null when no save file exists or loading threw; handled
    /// serializer errors are only counted and reported in one notification at the end.
    /// </summary>
    internal static System.Collections.Generic.Dictionary<string, Map> Load(GameImpl game)
    {
        OnGameLoaded?.Invoke(game, EventPhase.Pre);

        FileInfo file = SaveHandler.GetSaveFile(game.SaveName);
        if (!file.Exists)
            return null;

        // Copies the file to Save.dat.bak before reading, separate from the .old copy that Save
        // makes.
        FileInfo backupFile = new(file.FullName + ".bak");
        try
        {
            file.CopyTo(backupFile.FullName, true);
            ProgramConfig.Logger.Trace($"Backed up save file {file.Name} to {backupFile.Name}");
        }
        catch (System.Exception e)
        {
            ProgramConfig.Logger.Error($"Error backing up save file {file.Name} to {backupFile.Name}", e);
        }

        PerSaveOptions options = PerSaveOptions.Instance;
        // A game version or mod list that differs from the per-save record triggers an extra
        // backup; mod ids are sorted on both sides so order does not matter, and a null LoadedMods
        // counts as a change.
        if (options.LastGameVersion != GameImpl.Version.ToString() || options.LoadedMods?.Keys.Order().SequenceEqual(ModLoader.LoadedMods.Keys.Order()) != true)
        {
            // Named with the last game version and the current day, so repeated loads on one day
            // with the same old version overwrite one backup.
            FileInfo modsFile = new($"{file.FullName}-{options.LastGameVersion}-{System.DateTime.Now:yy-MM-dd}.bak");
            try
            {
                file.CopyTo(modsFile.FullName, true);
                ProgramConfig.Logger.Trace($"Backed up save file {file.Name} to {modsFile.Name} due to mod or version change");
                Notifications.Add("Wrench", Localization.Get(LnCategory.Ui, "SaveFileBackup", modsFile.Name), NotifType.Info);
            }
            catch (System.Exception e)
            {
                ProgramConfig.Logger.Error($"Error backing up save file {file.Name} to {modsFile.Name}", e);
            }
        }

        int errors = 0;

        JsonSerializer serializer = SaveHandler.CreateSerializer((_, a) =>
        {
            a.ErrorContext.Handled = true;
            // An InvalidDataException is treated as the legacy format; it is logged but not
            // counted as an error.
            if (a.ErrorContext.Error is InvalidDataException)
            {
                ProgramConfig.Logger.Warn($"Loading save {file} that is using legacy save format, will save in new format");
                return;
            }
            // Errors inside HashSet<(string, Vector2)> objects are dropped silently and not
            // counted.
            if (a.CurrentObject is System.Collections.Generic.HashSet<(string type, Vector2 dir)>)
                return;

            ProgramConfig.Logger.Warn($"Error loading {a.CurrentObject}", a.ErrorContext.Error);
            errors++;
        });

        System.Collections.Generic.Dictionary<string, Map> maps = new();
        try
        {
            ProgramConfig.Logger.Trace($"Loading game from {file}");

            using DeflateStream fs = new(file.OpenRead(), CompressionMode.Decompress);
            using BsonDataReader bsonReader = new(fs);

            // If the BSON read yields null, the file is reopened as text and read as plain JSON.
            SaveData save = serializer.Deserialize<SaveData>(bsonReader);
            if (save == null)
            {
                using JsonTextReader jsonReader = new(file.OpenText());
                save = serializer.Deserialize<SaveData>(jsonReader);
            }

            OnSaveDataLoaded?.Invoke(game, save);

            // A save holding both Map and Maps keeps both; a duplicate id makes Add throw, which
            // fails the whole load.
            if (save.Map != null)
                maps.Add(options.MapName, save.Map);

            if (save.Maps != null)
                foreach ((string id, JObject jMap) in save.Maps)
                {
                    // A map that converts to null throws into the catch below, which sets maps to
                    // null, so a partial set of maps is never returned.
                    Map map = jMap.ToObject<Map>(serializer);
                    if (map == null)
                        throw new System.NullReferenceException("Save data contains an invalid map");
                    
                    maps.Add(id, map);
                }

            // Achievements are merged into the game's set, not replacing it.
            if (save.Achievements != null)
                game.Achievements.UnionWith(save.Achievements);

            game.CurrentGlobalTime = save.Time;

            ProgramConfig.Logger.Info("Done loading");
        }
        catch (System.Exception e)
        {
            ProgramConfig.Logger.Error($"Error loading game from {file}", e);
            maps = null;
        }

        if (errors > 0)
            AddErrorNotification("LoadException", errors);
        
        OnGameLoaded?.Invoke(game, EventPhase.Post);
        return maps;
    }

    /// <summary>
    /// The household is exported on the calling thread and then written to LastPlayed.dat on a
    /// worker thread; write failures are only logged, and nothing happens without a current
    /// household.
    /// </summary>
    internal static async void SaveLastPlayed()
    {
        if (GameImpl.Instance.CurrentHousehold == null)
            return;

        ExportedHousehold export = GameImpl.Instance.CurrentHousehold.Export(false, true, true);
        await Task.Run(() =>
        {
            try
            {
                using StreamWriter writer = GetLastPlayedFile(GameImpl.Instance.SaveName).CreateText();
                SaveHandler.CreateSerializer().Serialize(writer, export);
            }
            catch (System.Exception e)
            {
                ProgramConfig.Logger.Warn("Error saving last played household", e);
            }
        });
    }

    /// <summary>
    /// Reads the last write time of Save.dat, local unless utc is set.
    /// </summary>
    internal static System.DateTime GetLastSaveTime(string name, bool utc = false)
    {
        FileInfo info = GetSaveFile(name);
        return utc ? info.LastWriteTimeUtc : info.LastWriteTime;
    }

    internal static FileInfo GetLastPlayedFile(string name)
    {
        DirectoryInfo folder = SaveHandler.GetSaveDir(name);
        return new FileInfo(Path.Combine(folder.FullName, "LastPlayed.dat"));
    }

    internal static FileInfo GetSaveFile(string name)
    {
        DirectoryInfo folder = SaveHandler.GetSaveDir(name);
        return new FileInfo(Path.Combine(folder.FullName, "Save.dat"));
    }

    /// <summary>
    /// The feedback link is inserted as the first format argument ahead of additionalArgs, so the
    /// localized text for type must expect it in that place.
    /// </summary>
    internal static void AddErrorNotification(string type, params object[] additionalArgs) => Notifications.Add("Error", Localization.Get(LnCategory.Ui, type, additionalArgs.Prepend(GetFeedbackLink(true)).ToArray()), NotifType.VeryImportant);

    /// <summary>
    /// Builds a bug report or feedback address carrying the full game version and the URL-encoded
    /// log, which defaults to the in-memory log sink.
    /// </summary>
    internal static string GetFeedbackLink(bool bugReport = false, string logText = null)
    {
        string encodedLog = System.Web.HttpUtility.UrlEncode(logText ?? ProgramConfig.StringSink.Value);
        // Encoded logs over 5000 characters keep a head cut near an encoded newline at or before
        // index 2000, a [...] marker, and a tail starting after the first encoded newline in the
        // last 3000 characters.
        if (encodedLog.Length > 5000)
        {
            string newLine = System.Web.HttpUtility.UrlEncode("\n");
            encodedLog = encodedLog[..(encodedLog.LastIndexOf(newLine, 2000, System.StringComparison.Ordinal) - newLine.Length)] + $"{newLine}{newLine}[...]{newLine}{newLine}" + encodedLog[(encodedLog.IndexOf(newLine, encodedLog.Length - 3000, System.StringComparison.Ordinal) + newLine.Length)..];
        }
        return $"https://feedback.example/{(bugReport ? "bugreport" : "feedback")}?ver={GameImpl.Version.ToFullString()}&log={encodedLog}";
    }

    /// <summary>
    /// Watches directory and its subdirectories for files matching pattern and calls refreshContent
    /// on creation, deletion or rename; changes to an existing file's contents are not subscribed.
    /// </summary>
    internal static FileSystemWatcher WatchForCustomContentChanges(string directory, FileSystemEventHandler refreshContent, string pattern = "*.json")
    {
        FileSystemWatcher watcher = new FileSystemWatcher(directory, pattern)
        {
            EnableRaisingEvents = true,
            IncludeSubdirectories = true,
        };
        watcher.Created += refreshContent;
        watcher.Deleted += refreshContent;
        // Renamed uses a different delegate type, so refreshContent is wrapped in a lambda to
        // attach it.
        watcher.Renamed += (o, a) => refreshContent(o, a);
        return watcher;
    }
    
    /// <summary>
    /// Throws only while a mod is executing and name starts with neither its id nor its mod name;
    /// calls made outside any mod pass.
    /// </summary>
    internal static void EnsureModdedName(string name)
    {
        ModInfo executing = ModLoader.GetExecutingMod();
        if (executing != null && !name.StartsWith(executing.Id) && !name.StartsWith(executing.Mod.Name))
            throw new System.ArgumentException($"The mod {executing.Mod.Name} tried to register something with name {name} that doesn't start with the mod's name or id");
    }
}
