using System.Runtime.Serialization;
using DynamicEnums;
using Microsoft.Xna.Framework;
using MLEM.Data.Json;
using MLEM.Extensions;
using MLEM.Misc;
using MLEM.Textures;
using Newtonsoft.Json;
using TinyLife.Actions;
using TinyLife.Goals;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Emotions {
	/// <summary>
	///     Represents a modifier for an <see cref="Emotion" />.
	/// </summary>
	[JsonConverter(typeof(StaticJsonConverter<EmotionModifier>), typeof(EmotionModifier), nameof(PrivateTypes))]
	public partial class EmotionModifier {

		/// <summary>
		///     The name of this modifier.
		/// </summary>
		public readonly string Name;

		/// <summary>
		///     The icon displayed in the UI.
		/// </summary>
		public readonly TextureRegion Icon;

		/// <summary>
		///     The emotion this modifier causes.
		/// </summary>
		public readonly EmotionType Emotion;

		/// <summary>
		///     The condition of this modifier, or <see langword="null" /> if it is applied manually.
		/// </summary>
		public readonly Func<Person, (IEmotionSource source, int amount)>? Condition;

		/// <summary>
		///     An optional function that modifies the localized display name of an instance.
		/// </summary>
		public Func<string, Instance, string>? DisplayName { get; init; }

		/// <summary>
		///     An optional action that is invoked when an instance of this modifier runs out.
		/// </summary>
		public Action<Instance>? OnRanOut { get; init; }

		/// <summary>
		///     An optional action that is invoked when the <see cref="Condition" /> of this modifier is no longer met.
		/// </summary>
		public Action<Instance>? OnConditionUnmet { get; init; }

		/// <summary>
		///     Creates a new emotion modifier.
		/// </summary>
		/// <param name="name">The name of the modifier.</param>
		/// <param name="icon">The icon to be displayed in the UI.</param>
		/// <param name="emotion">The emotion this modifier caused.</param>
		/// <param name="condition">
		///     The condition of this modifier. If <see langword="null" />, the modifier will be applied manually
		///     using the add-methods of <see cref="Person" />.
		/// </param>
		public EmotionModifier(string name, TextureRegion icon, EmotionType emotion, Func<Person, (IEmotionSource source, int amount)>? condition = null) {
			this.Name = name;
			this.Icon = icon;
			this.Emotion = emotion;
			this.Condition = condition;
		}

		/// <summary>
		/// Convenience overload for conditions that only produce an amount, wrapping them so that
		/// the emotion source is always null.
		/// </summary>
		public EmotionModifier(string name, TextureRegion icon, EmotionType emotion, Func<Person, int> condition) : this(name, icon, emotion, p => (null, condition(p))) { }

		/// <summary>
		///     Gets the emotion this modifier is supposed to display.<br />
		///     This may be a different emotion than <see cref="Emotion" />, e.g. for a Frisky emotion on a person with the
		///     Asexual personality.
		/// </summary>
		public EmotionType GetCausedEmotion(Person person) {
			// Only Frisky is remapped, and Asexual is checked before age, so an asexual person
			// under Adult gets Happy rather than Embarrassed.
			if (this.Emotion == EmotionType.Frisky) {
				if (person.HasPersonality(PersonalityType.Asexual))
					return EmotionType.Happy;

				// Relies on AgeGroup values being ordered by age, so every group below Adult
				// counts as younger.
				if (person.Age < AgeGroup.Adult)
					return EmotionType.Embarrassed;
			}

			return this.Emotion;
		}

		/// <summary>
		///     Gets the display name for the given <paramref name="instance" />.
		/// </summary>
		/// <param name="instance">The instance to get the display name for.</param>
		/// <exception cref="ArgumentException">If the given instance is not a modifier of this type.</exception>
		public string GetDisplayName(Instance instance) {
			// Another modifier's DisplayName delegate must not be handed this instance, so a type
			// mismatch is rejected instead of being formatted.
			if (instance.Type != this)
				throw new ArgumentException(null, nameof(instance));

			var name = Localization.Get(LnCategory.Emotions, this.Name);
			// The localized name is passed into DisplayName as its first argument, so the delegate
			// can use it as a format string or return it unchanged.
			return this.DisplayName?.Invoke(name, instance) ?? name;
		}

		public static EmotionModifier Register(EmotionModifier modifier) {
			// Runs before the dictionary insert, so the name check happens before the modifier is
			// visible in Types.
			SaveHandler.EnsureModdedName(modifier.Name);

			// Dictionary.Add throws on a duplicate key, so two modifiers registered under the same
			// Name fail at type initialization.
			PrivateTypes.Add(modifier.Name, modifier);
			// Only modifiers with a Condition go into ConditionedTypes; manual ones are reachable
			// just through Types or their static field.
			if (modifier.Condition != null)
				ConditionedTypes.Add(modifier);
			return modifier;
		}

		/// <summary>
		/// A person outside the given age groups always gets amount 0 and a null source.
		/// </summary>
		private static (IEmotionSource, int) GetWorseWithNeed(Person person, NeedType need, AgeGroup ages, float thresh = 0.35f) {
			if (!person.Age.HasAnyFlags(ages))
				return (null, 0);

			var percentage = person.GetNeedPercentage(need);
			// Scales from 0 at the threshold up to 15 at an empty need, rounded up. With thresh
			// 0.35, a need of 0.175 gives (1 - 0.5) * 15 = 7.5, which becomes 8; anything above
			// the threshold gives 0.
			return (need, percentage <= thresh ? ((1 - percentage / thresh) * 15).Ceil() : 0);
		}

		/// <summary>
		/// The value delegate is only evaluated when the person has the personality, and the double
		/// result is truncated toward zero by the int cast.
		/// </summary>
		private static (IEmotionSource, int) IfHasPersonality(Person person, PersonalityType type, Func<double> value) =>
			person.HasPersonality(type) ? (type, (int) value()) : (null!, 0);

		/// <summary>
		/// The localized name must contain a format placeholder that takes "School" for anyone
		/// holding a StudentJobType job and "Work" for everyone else.
		/// </summary>
		private static string WorkOrSchool(string name, Instance instance) => string.Format(name, Localization.Get(LnCategory.Ui, instance.Person.Jobs.Any(j => j.Type is StudentJobType) ? "School" : "Work"));

		private static bool IsObjectAround<T>(Person person, int outdoorsRange, Func<T, bool> condition) where T : MapObject {
			// Indoors the whole current room is searched and outdoorsRange plays no part.
			if (person.CurrentRoom != null)
				return person.CurrentRoom.GetObjects<T>().Any(o => o != person && condition(o));

			// A zero-size rectangle at the person's position, inflated by the range on each side,
			// so the outdoor search covers a square 2 * outdoorsRange wide.
			var area = new RectangleF(person.Position, Vector2.Zero);
			area.Inflate(outdoorsRange, outdoorsRange);
			// Objects inside a room are left out of the outdoor search, so someone standing
			// outside does not react to things indoors. The person is always excluded from their
			// own search.
			return person.Map.GetObjects<T>(area).Any(o => o != person && o.CurrentRoom == null && condition(o));
		}

		/// <summary>
		///     Represents an instance of an emotion modifier, holding additional data, such as the remaining time.
		/// </summary>
		[DataContract]
		public class Instance {

			/// <summary>
			/// Persisted by reference to the registered type; Types is keyed by Name, so renaming a
			/// modifier changes what saved data has to match.
			/// </summary>
			[DataMember]
			public readonly EmotionModifier Type;

			[DataMember]
			public readonly int Amount;

			[DataMember]
			public readonly TimeSpan TotalTime;

			[DataMember]
			public TimeSpan Time { get; protected set; }

			[DataMember]
			public string? SourceString { get; protected set; }

			/// <summary>
			/// Not serialized; Validate restores it after loading.
			/// </summary>
			public Person Person { get; protected set; }

			/// <summary>
			/// Time starts equal to TotalTime on construction. Since Time is also a DataMember, a
			/// saved remaining time has to be applied after this constructor runs.
			/// </summary>
			[JsonConstructor]
			internal Instance(Person person, EmotionModifier type, int amount, TimeSpan time, string? sourceString) {
				this.Person = person;
				this.Type = type;
				this.Amount = amount;
				this.TotalTime = time;
				this.SourceString = sourceString;
				this.Time = time;
			}

			public void PassTime(TimeSpan passedInGame) {
				// TimeSpan.MaxValue means the instance never runs out, and it is left untouched so
				// the subtraction cannot change it.
				if (this.Time == TimeSpan.MaxValue)
					return;

				this.Time -= passedInGame;
				// Clamped so the remaining time never goes negative; zero is the run-out state.
				if (this.Time < TimeSpan.Zero)
					this.Time = TimeSpan.Zero;
			}

			/// <summary>
			/// Sets the owner before checking, so even an instance that fails validation points at
			/// the person. Returns false when the type could not be resolved or the amount is not
			/// positive.
			/// </summary>
			public bool Validate(Person person) {
				this.Person = person;
				return this.Type != null && this.Amount > 0;
			}
		}

	}
}
