using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MLEM.Data.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TinyLife.Actions;
using TinyLife.Emotions;
using TinyLife.Objects;

namespace TinyLife;

/// <summary>
/// A type of a <see cref="Need"/> that a <see cref="Person"/> tries to satisfy,
/// and a very important source of influence on their <see cref="Emotion"/>, where being satisfied has a positive effect while having unsolved needs causes negative emotions.
/// </summary>
/// <remarks>
/// <para>While <see cref="Person"/> stores instances of <see cref="Need"/>, this class provides metadata for those instances.</para>
/// <para>While this class is technically not a singleton, basically all of the logic is always the same for every instance of the same type (comparing on <see cref="Name"/>).</para>
/// </remarks>
[JsonConverter(typeof(Converter))]
public class NeedType : IEmotionSource
{
	/// <summary>
	/// The name of this type.
	/// Used for localization and display purposes.
	/// </summary>
	public readonly string Name;
	/// <summary>
	/// The passive change of this need in a person per second, not including any actions.
	/// </summary>
	public readonly Func<Person, float> PassiveReduction;
	/// <summary>
	/// The action that starts if any person's need of this type reaches 0 and no other action is currently taking priority.
	/// </summary>
	public readonly Func<Person, ActionType> NeedLowAction;
	/// <summary>
	/// The time after which the <see cref="NeedLowAction"/> starts if the need is below 10% and no other action is taking priority.
	/// </summary>
	public readonly Func<Person, TimeSpan> NeedLowTime;
	/// <summary>
	/// The emotional importance of a need being solved, where the accumulated <see cref="SolveImportance"/> of all unsolved needs subtracts from the overall <see cref="Emotion"/> score.
	/// All <see cref="Types"/> will be scaled relatively to each other so their combination results in an overall score of 0 to 100.
	/// </summary>
	public readonly float SolveImportance;
	/// <summary>
	/// The percentage by which actions and other things filling this need solved should solve this need. 1 = 100% solved, 0.5 = 50% solved, etc. Should never be 0, and should generally be at or above 0.5.
	/// </summary>
	public readonly float SolvePercentage;

	/// <summary>
	/// The need's name is localized first and then inserted into the "NeedSource" template.
	/// </summary>
	public string SourceString => Localization.Get(LnCategory.Ui, "NeedSource", Localization.Get(LnCategory.Ui, this.Name));

	/// <summary>
	/// Called whenever any person queries their passive reduction, to allow modifications to all instances of a certain <see cref="NeedType"/>.
	/// Please use with caution!
	/// </summary>
	public static event PassiveReductionDelegate OnGetPassiveReduction;

	/// <summary>
	/// Kept private so only Register can add to it; Types is a read-only view over this same list
	/// and reflects later additions.
	/// </summary>
	private static readonly List<NeedType> PrivateTypes = new();

	/// <summary>
	/// All registered need types.
	/// </summary>
	public static readonly ReadOnlyCollection<NeedType> Types = PrivateTypes.AsReadOnly();

	/// <summary>
	/// See <see cref="Actions.Need.Energy"/>! Don't call this constructor multiple times for the same property!
	/// </summary>
	public static readonly NeedType Energy = Register(new NeedType("Energy", p => p.Age != AgeGroup.Baby ? p.IsPregnant ? 1f : p.HasEmotionModifier(EmotionModifier.WritingFrenzy) ? 0.2f : p.Emotion == EmotionType.Energetic ? 0.25f : 0.5f : 0.75f, _ => ActionType.PassOut, p => p.HasPersonality(PersonalityType.GymRat) ? TimeSpan.MaxValue : p.HasPersonality(PersonalityType.Energetic) ? TimeSpan.FromHours(1) : TimeSpan.Zero, 10));
	/// <summary>
	/// See <see cref="Actions.Need.Hunger"/>! Don't call this constructor multiple times for the same property!
	/// </summary>
	public static readonly NeedType Hunger = Register(new NeedType("Hunger", p => p.IsPregnant ? 1.5f : 0.85f, p => p.Age > AgeGroup.Child ? p.IsAllowedToDie ? ActionType.Starve : null : ActionType.GetFoodSomewhereElse, _ => TimeSpan.FromHours(5), 30, 0.75f));
	/// <summary>
	/// See <see cref="Actions.Need.Social"/>! Don't call this constructor multiple times for the same property!
	/// </summary>
	public static readonly NeedType Social = Register(new NeedType("Social", p => p.Age < AgeGroup.Child ? p.HasPersonality(PersonalityType.Independent) ? .5f : p.HasPersonality(PersonalityType.Clingy) ? 5 : 2 : p.HasPersonality(PersonalityType.Introverted) ? .3f : p.HasPersonality(PersonalityType.Extroverted) ? 1.5f : .6f));
	/// <summary>
	/// See <see cref="Actions.Need.Toilet"/>! Don't call this constructor multiple times for the same property!
	/// </summary>
	public static readonly NeedType Toilet = Register(new NeedType("Toilet", p => p.IsPregnant ? 2.5f : 1.5f, _ => ActionType.PeeSelf, solveImportance: 50, solvePercentage: 0.65f));
	/// <summary>
	/// See <see cref="Actions.Need.Hygiene"/>! Don't call this constructor multiple times for the same property!
	/// </summary>
	public static readonly NeedType Hygiene = Register(new NeedType("Hygiene", p => p.DiaperDirty ? 4 : p.Age < AgeGroup.Child ? 0.6f : 0.35f));
	/// <summary>
	/// See <see cref="Actions.Need.Entertainment"/>! Don't call this constructor multiple times for the same property!
	/// </summary>
	public static readonly NeedType Entertainment = Register(new NeedType("Entertainment", p => p.HasPersonality(PersonalityType.CreativeChild) ? 0.625f : 1.25f));

	/// <summary>
	/// A need type with no low action or low time gets a null action and a zero delay; the shown
	/// registrations without solveImportance contribute 0 to the emotion weighting.
	/// </summary>
	public NeedType(string name, Func<Person, float> passiveReduction, Func<Person, ActionType> needLowAction = null, Func<Person, TimeSpan> needLowTime = null, float solveImportance = 0, float solvePercentage = 0.5f)
	{
		this.Name = name;
		this.PassiveReduction = passiveReduction;
		this.SolveImportance = solveImportance;
		this.SolvePercentage = solvePercentage;
		this.NeedLowAction = needLowAction;
		// The fallback keeps NeedLowTime non-null, so callers can invoke it without a null check.
		this.NeedLowTime = needLowTime ?? (_ => TimeSpan.Zero);
	}

	/// <summary>
	/// Gets the passive reduction of this need in a person per second, not including any actions.
	/// </summary>
	public float GetPassiveReduction(Person person)
	{
		// The base rate comes first and every OnGetPassiveReduction subscriber then edits it in
		// place through the ref argument, so handlers see the results of earlier handlers.
		var ret = this.PassiveReduction(person);
		// With no subscribers the event is null and the base rate is returned unchanged.
		OnGetPassiveReduction?.Invoke(person, ref ret);
		return ret;
	}

	/// <summary>
	/// Registers a new <see cref="NeedType"/>.
	/// Do not call more than once per need type!
	/// </summary>
	public static NeedType Register(NeedType type)
	{
		// Registration order is the order of Types, and the static fields above register in
		// declaration order, so Energy is always first among these six.
		SaveHandler.EnsureModdedName(type.Name);
		// No duplicate check happens here; registering the same name twice leaves two entries, and
		// the converter's ToDictionary would then throw on the duplicate key.
		PrivateTypes.Add(type);
		return type;
	}

	private class Converter : StaticJsonConverter<NeedType>
	{
		/// <summary>
		/// The name lookup is built once from Types when the converter is created, so a type
		/// registered after that cannot be read or written by name.
		/// </summary>
		public Converter() : base(Types.ToDictionary(t => t.Name)) { }
	}

	/// <param name="person">The person that owns this need.</param>
	/// <param name="reduction">The reduction, which be changed. The value is measured in units per second (so it will always be multiplied with delta time before use).</param>
	public delegate void PassiveReductionDelegate(Person person, ref float reduction);
}
