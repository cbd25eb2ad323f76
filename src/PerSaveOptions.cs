using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using DynamicEnums;
using MLEM.Data.Json;
using Newtonsoft.Json;
using TinyLife.Mods;
using TinyLife.Objects;

namespace TinyLife;

/// <summary>
/// Options local to a game save.
/// </summary>
[DataContract]
public class PerSaveOptions : JsonTypeSafeGenericDataHolder
{
/// <summary>
/// Entries are compared by both Name and Custom, so a built-in map and a custom map with the same
/// name count as different entries.
/// </summary>
public class MapInfo : JsonTypeSafeGenericDataHolder
{
	public readonly string Name;
	public readonly bool Custom;

	public MapInfo(string name, bool custom)
	{
		this.Name = name;
		this.Custom = custom;
	}
}

/// <summary>The current instance of the per-save options.</summary>
public static PerSaveOptions Instance { get; internal set; }

	[DataMember] public readonly HashSet<string> DisplayedHints = new();
	[DataMember] public readonly List<MapInfo> Maps = new();

	[DataMember] public bool DisableAiHousehold;
	/// <summary>
	/// AI control of the selected person is disabled by default, while the other AI options default
	/// to on.
	/// </summary>
	[DataMember] public bool DisableAiSelected = true;
	[DataMember] public bool AiImportantActions;
	[DataMember] public bool AiSkillBuilding = true;
	[DataMember] public bool AiRelationships = true;
	[DataMember] public Dictionary<string, string> LoadedMods;
	[DataMember] public int MaxRegularVisitors = 50;
	[DataMember] public LifeSpan PlayedLifespan = LifeSpan.Normal;
	[DataMember] public LifeSpan OtherLifespan = LifeSpan.Normal;

	[DataMember, Obsolete("Use the new Maps collection instead")] public string MapName;
	[DataMember, Obsolete("Use the new Maps collection instead")] public bool MapCustom;

	[DataMember] public string LastGameVersion;
	[DataMember] public string LastMap;

	/// <summary>
	/// Saves the current state of the options.
	/// </summary>
	public void Save(string save)
	{
		using var writer = GetFile(save).CreateText();
		SaveHandler.CreateSerializer().Serialize(writer, this);
	}

	/// <summary>
	/// Loads the per-save options for the given save.
	/// </summary>
	public static PerSaveOptions Load(string save, bool create = false)
	{
		PerSaveOptions ret = null;
		// read without GetFile, which creates the save's folder: a missing save stays missing
		var file = new FileInfo(Path.Combine(SaveHandler.GetSavesDir().FullName, save, "Options.json"));
		if(file.Exists)
		{
			// A broken file is logged and treated as missing, so it is either replaced by defaults
			// or causes null to be returned.
			try
			{ 
				using var str = file.OpenText();
				using var reader = new JsonTextReader(str);
				ret = SaveHandler.CreateSerializer().Deserialize<PerSaveOptions>(reader);
			}
			catch(Exception e)
			{
				ProgramConfig.Logger.Error("Error loading per-save options for save " + save, e);
			}
		}
		if(ret is null)
		{
			// Callers passing create = false get null for a missing or unreadable file and must
			// handle that case.
			if(!create)
				return null;
			ret = new PerSaveOptions();
		}
		// The legacy MapName is added to Maps only when no matching entry exists, so repeated
		// loads do not add duplicates.
		if(ret.MapName is not null && !ret.Maps.Any(m => m.Name == ret.MapName && m.Custom == ret.MapCustom))
		{
			// if this setting still exists, it happened in v0.37 when this was briefly part of the save file, so as a one-time conversion add the added map here and re-save
			ret.Maps.Add(new MapInfo(ret.MapName, ret.MapCustom));
			// Re-saving persists the converted Maps entry; the obsolete fields are still written
			// out too.
			ret.Save(save);
		}
		return ret;
	}

	/// <summary>
	/// Gets the save file.
	/// </summary>
	internal static FileInfo GetFile(string save) => new(Path.Combine(SaveHandler.GetSaveDir(save).FullName, "Options.json"));
}
