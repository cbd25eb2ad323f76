/*
 * Provides the game's translated text: Reload loads the base game's JSON strings for English and
 * for the chosen language, merges strings from loaded mods into both, and sets the thread default
 * cultures. Get looks a key up in the chosen language first, then in English, then returns a
 * visible placeholder. Because the two string tables stay null until Reload runs, SetLanguage or
 * Reload has to be called before any lookup. ValidateLanguages checks every listed language file
 * against English and only logs what it finds.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using DynamicEnums;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using MLEM.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

// ReSharper disable PossibleNullReferenceException
namespace TinyLife {
	public static class Localization {
		/// <summary>
		/// Read from the Overrides category; a missing key yields the placeholder text, which fails
		/// to parse, so the result is false.
		/// </summary>
		internal static bool HasGenderedPronouns => bool.TryParse(Get(LnCategory.Overrides, nameof(HasGenderedPronouns)), out var has) && has;
		internal static bool DisplayLastNameFirst => bool.TryParse(Get(LnCategory.Overrides, nameof(DisplayLastNameFirst)), out var has) && has;

		public static readonly Dictionary<string, string> LanguageNames = GameImpl.Instance.Content.LoadJson<Dictionary<string, string>>("Localization/LanguageNames");

		public static readonly Dictionary<NameCategory, string[]> Names =
			GameImpl.Instance.Content.LoadJson<Dictionary<NameCategory, string[]>>("Localization/Names");

		internal static readonly string[] Credits = LoadCredits();

		/// <summary>
		/// Each table is keyed by category and then by key; defaultStrings always holds English and
		/// is the fallback for strings.
		/// </summary>
		private static Dictionary<LnCategory, Dictionary<string, string>> defaultStrings,
			strings;

		private static readonly LnCategory[] Categories = EnumHelper.GetValues<LnCategory>();

		private static string language;

		/// <summary>
		/// Records each missing category and key pair, so every unlocalized string is logged once,
		/// not on every lookup.
		/// </summary>
		private static readonly HashSet<(LnCategory, string)> MissingStrings = new();

		public static void SetLanguage(string language) {
			// Setting the same language again skips the reload entirely.
			if (language != Localization.language) {
				Localization.language = language;
				Reload();
			}
		}

		public static void Reload() {
			defaultStrings = LoadAll("en");
			strings = LoadAll(language);

			CultureInfo culture;
			try {
				// Language file names use underscores, but culture names need hyphens, so "pt_BR"
				// becomes "pt-BR".
				culture = new CultureInfo(language.Replace('_', '-'), true);
			} catch (CultureNotFoundException e) {
				ProgramConfig.Logger.Error("Couldn't find culture for language " + language + ", using invariant instead", e);
				// The invariant culture is read-only, so a clone is needed before its number
				// format can be changed.
				culture = (CultureInfo) CultureInfo.InvariantCulture.Clone();
			}

			culture.NumberFormat.CurrencySymbol = "<tb>";
			CultureInfo.DefaultThreadCurrentCulture = culture;
			CultureInfo.DefaultThreadCurrentUICulture = culture;
			ProgramConfig.Logger.Info($"Set language to {language} ({culture.EnglishName})");
		}

		public static string Get(LnCategory category, string key) {
			// An empty translated value counts as missing here and falls through to English.
			if (strings.TryGetValue(category, out var dict) && dict.TryGetValue(key, out var value) && !string.IsNullOrEmpty(value))
				return value;
			// Unlike the first lookup, an empty English value is still returned as it is.
			if (defaultStrings.TryGetValue(category, out dict) && dict.TryGetValue(key, out value))
				return value;
			if (MissingStrings.Add((category, key)))
				ProgramConfig.Logger.Debug($"Unlocalized string {category}.{key}");
			// For example, category Hints with key Foo yields "??Hints.Foo??".
			return $"??{category}.{key}??";
		}

		public static string Get(LnCategory category, string key, params object[] args)
			=> string.Format(Get(category, key), args);

		public static IEnumerable<string> GetKeys(LnCategory category)
			=> defaultStrings.TryGetValue(category, out var dict) ? dict.Keys : Enumerable.Empty<string>();

		internal static void Validate(LnCategory category, IEnumerable<string> keys) {
			// Each result is discarded; the lookup is done only so that Get logs any keys that are
			// missing.
			foreach (var key in keys)
				Get(category, key);
		}

		internal static void ValidateLanguages() {
			// Counts distinct placeholders in braces, so "{0} of {1}, {0}" gives 2.
			static int CountFormatItems(string s)
				=> Regex.Matches(s, @"(\{[^\}]+\})")
					.Select(m => m.Groups[1].Value)
					.Distinct()
					.Count();

			foreach (var (file, name) in LanguageNames) {
				var langStrings = LoadAll(file);
				if (langStrings.TryGetValue(LnCategory.Overrides, out var langOverrides))
					ProgramConfig.Logger.Trace(
						$"Settings for {file} ({name}): {string.Join(", ", langOverrides.Select(o => o.Key + ": " + o.Value))}");

				foreach (var (category, langValues) in langStrings) {
					foreach (var (key, value) in langValues)
						if (defaultStrings.TryGetValue(category, out var defValues) && defValues.TryGetValue(key, out var defValue))
							if (CountFormatItems(defValue) != CountFormatItems(value))
								ProgramConfig.Logger.Debug($"String {category}.{key} has mismatched format items for {file} ({name})");
				}

				if (langStrings.TryGetValue(LnCategory.Names, out var nameStrings)) {
					// langOverrides is null when the file has no Overrides section, and parsing
					// null fails, so the pronoun check is skipped.
					if (bool.TryParse(langOverrides?.GetValueOrDefault("HasGenderedPronouns"), out var has) && has
					    && nameStrings.TryGetValue("DefaultPronouns", out var defaultPronouns)
					    && defaultPronouns.Split(',').Length < 2)
						ProgramConfig.Logger.Debug($"Default pronouns {defaultPronouns} should have two or more entries separated by commas for {file} ({name})");
					// Keys ending in FirstLast must hold exactly two comma-separated parts, such
					// as "a,b".
					foreach (var (key, value) in nameStrings.Where(kv => kv.Key.EndsWith("FirstLast")))
						if (value.Split(',').Length != 2)
							ProgramConfig.Logger.Debug($"Name {key} with value {value} should have exactly two entries separated by commas for {file} ({name})");
				}
			}
		}

		internal static IEnumerable<string> GetHintsKeys()
			=> GetKeys(LnCategory.Hints)
				.Where(k => !k.StartsWith(GameImpl.Instance.UiSystem.Controls.IsAutoNavMode ? "Keyboard" : "Gamepad"));

		private static Dictionary<LnCategory, Dictionary<string, string>> LoadAll(string language) {
			var baseContent = Load(language, GameImpl.Instance.Content, Categories);
			foreach (var mod in Mods.ModLoader.LoadedMods.Values) {
				try {
					// Mods cannot supply Overrides; a mod without a file for this language throws
					// ContentLoadException and is skipped.
					foreach (var (category, values) in Load(language, mod.Content, Categories.Where(c => c != LnCategory.Overrides))) {
						foreach (var (key, value) in values)
							baseContent[category].TryAdd(key, value);
					}
				} catch (ContentLoadException) { }
			}

			return baseContent;
		}

		private static Dictionary<LnCategory, Dictionary<string, string>> Load(string language, ContentManager contentManager, IEnumerable<LnCategory> categories) {
			var content = contentManager.LoadJson<JObject>("Localization/" + language);

			// Every requested category gets a dictionary, empty if the file lacks it, so the
			// indexing in LoadAll always finds one.
			return categories
				.ToDictionary(c => c, c =>
					content[c.ToString()]?.ToObject<Dictionary<string, string>>()
					?? new Dictionary<string, string>());
		}

		private static string[] LoadCredits() {
			using var reader = new StreamReader(TitleContainer.OpenStream(GameImpl.Instance.Content.RootDirectory + "/Localization/Credits.txt"));
			// Each line of the credits file becomes one array entry.
			return reader.ReadToEnd().Split('\n');
		}
	}
}
