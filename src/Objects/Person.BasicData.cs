/*
 * Declares the delegate shapes that let outside code adjust a person's need restoration, walk
 * speed, efficiency, action priority, relationship change and skill boost by rewriting a ref
 * value, plus a notice for emotion modifiers being added or removed. It also loads the talking
 * sound clips for every voice and speak style pair, reads outfits and memories from JSON in either
 * of two layouts, and pairs stored memories with the action types that produce them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Audio;
using MLEM.Extensions;
using MLEM.Startup;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TinyLife.Actions;
using TinyLife.Emotions;
using TinyLife.Goals;
using TinyLife.Skills;
using TinyLife.Tools;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Objects {
	public partial class Person {

		public delegate void RestoreNeedDelegate(NeedType type, ref float amount, float speedMultiplier);

		public delegate void WalkSpeedDelegate(ref float walkSpeed);

		public delegate void EfficiencyModifierDelegate(float speedMultiplier, ActionInfo info, SkillType skill, float levelModifier, ref float efficiency);

		public delegate void PassiveActionPriorityDelegate(ActionType type, ref float priority);

		public delegate void RelationshipChangeDelegate(Person person, Relationship relationship, ref float amount);

		public delegate void SkillBoostDelegate(SkillType type, ref float modifier);

		public delegate void EmotionModifiersChangedDelegate(EmotionModifier.Instance instance, bool removed);

		internal static void LoadSpeakSounds() {
			foreach(var voice in VoiceStyles) {
				foreach(var speak in SpeakStyles) {
					var sounds = new List<SoundEffect>();
					// The loop has no end condition: it loads numbered clips from 1 upward, and
					// the first load that throws ends the list, so a gap in the numbering hides
					// every clip after it.
					for(var i = 1; ; i++) {
						try {
							sounds.Add(MlemGame.LoadContent<SoundEffect>($"Sounds/Talk/{voice}/{speak}{i}"));
						} catch {
							break;
						}
					}

					// A pair whose first clip is missing still gets an entry, holding an empty
					// list.
					SpeakSounds.Add((voice, speak), sounds);
				}
			}
			
			// Groups entries by voice and sums their clip counts, so a voice with two speak styles
			// of 3 clips each logs as "6 voice".
			ProgramConfig.Logger.Info("Speak sounds: " + string.Join(", ", SpeakSounds.GroupBy(kv => kv.Key.Item1).Select(g => $"{g.Sum(kv => kv.Value.Count)} {g.Key}")));
		}

		private class OutfitsConverter : JsonConverter<List<Outfit>> {
			public override void WriteJson(JsonWriter writer, List<Outfit> value, JsonSerializer serializer) {
				serializer.Serialize(writer, value);
			}

			public override List<Outfit> ReadJson(JsonReader reader, Type objectType, List<Outfit> existingValue, bool hasExistingValue, JsonSerializer serializer) {
				// The array is read into a JArray first so it can be converted again if the first
				// layout fails.
				var json = serializer.Deserialize<JArray>(reader);
				try {
					// First tries each outfit as a bare layer-to-clothes dictionary and wraps each
					// one in an Outfit; if that throws, the same array is read as serialized
					// Outfit objects.
					return json.ToObject<List<Dictionary<ClothesLayer, WornClothes>>>().Select(o => new Outfit(o)).ToList();
				} catch {
					return json.ToObject<List<Outfit>>(serializer);
				}
			}
		}

		private class MemoriesConverter : JsonConverter<Dictionary<string, List<Memory>>> {

			public override void WriteJson(JsonWriter writer, Dictionary<string, List<Memory>> value, JsonSerializer serializer) {
				serializer.Serialize(writer, value);
			}

			public override Dictionary<string, List<Memory>> ReadJson(JsonReader reader, Type objectType, Dictionary<string, List<Memory>> existingValue, bool hasExistingValue, JsonSerializer serializer) {
				// Reading a JContainer accepts either a JSON array or a JSON object, which the two
				// branches below handle.
				var json = serializer.Deserialize<JContainer>(reader);
				try {
					var dict = new Dictionary<string, List<Memory>>();
					// A flat list of memories is grouped by the name of its memory type, and
					// memories whose type is null are dropped.
					foreach(var mem in json.ToObject<List<Memory>>().Where(m => m.Type != null)) {
						if(!dict.TryGetValue(mem.Type.Name, out var list))
							dict.Add(mem.Type.Name, list = new List<Memory>());

						list.Add(mem);
					}
					return dict;
				}catch {
					// If reading the data as a list throws, it is read as the already-grouped
					// dictionary instead.
					return json.ToObject<Dictionary<string, List<Memory>>>();
				}
			}
		}

		/// <summary>
		/// Yields memories in the order of MemoryType.ActionDone, each tagged with its action type;
		/// memory types with no stored list are skipped.
		/// </summary>
		internal static IEnumerable<(ActionType, Memory)> GetMemories(Person person) {
			foreach(var (type, memory) in MemoryType.ActionDone) {
				if(person.Memories.TryGetValue(memory.Name, out var mems))
					foreach(var mem in mems)
						yield return (type, mem);
			}
		}
	}
}
