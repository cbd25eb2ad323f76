/*
 * Builds the registry of built-in emotion modifiers. Each static field creates an EmotionModifier
 * from a name, an icon region and an EmotionType, then passes it through Register. Register stores
 * it in PrivateTypes, which is exposed read-only as Types, and also in ConditionedTypes when it
 * has a Condition. Apart from DarkRoom and WritingFrenzy, the fields carry no condition. The
 * static constructor then registers conditioned modifiers that keep no field and are reachable
 * only by name through Types; most of their conditions are built from GetWorseWithNeed,
 * IfHasPersonality and IsObjectAround, which turn a person into a source and an integer amount.
 * Field initializers in this part run top to bottom and all finish before the static constructor
 * body, so the two collections must stay declared above the first Register call, and every name
 * must be unique because Register uses Dictionary.Add, which throws on a repeated key.
 */
using System.Collections.ObjectModel;
using DynamicEnums;
using Microsoft.Xna.Framework;
using MLEM.Textures;
using TinyLife.Actions;
using TinyLife.Goals;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Emotions;

public partial class EmotionModifier {

	/// <summary>
	/// Keyed by Name. The class's StaticJsonConverter attribute is given this field through nameof,
	/// so the keys added here are the ones that converter works with. It must be initialized before
	/// any Register call below, because initializers run in order and Register would otherwise find
	/// a null dictionary.
	/// </summary>
	private static readonly Dictionary<string, EmotionModifier> PrivateTypes = new();
	/// <summary>
	/// The ReadOnlyDictionary wraps PrivateTypes instead of copying it. Modifiers registered after
	/// this line, including everything the static constructor adds, therefore still appear here,
	/// while outside code cannot add or remove entries through it.
	/// </summary>
	public static readonly ReadOnlyDictionary<string, EmotionModifier> Types = new(PrivateTypes);

	/// <summary>
	/// Receives only modifiers whose Condition is non-null, in registration order. The two
	/// field-held conditioned modifiers, DarkRoom and WritingFrenzy, therefore come before those
	/// the static constructor adds. Like PrivateTypes, it has to be initialized above the first
	/// Register call.
	/// </summary>
	internal static readonly List<EmotionModifier> ConditionedTypes = new();

	// Basic needs
	public static readonly EmotionModifier Asleep = Register(new EmotionModifier(nameof(Asleep), TextureHandler.UiTexture[0, 11], EmotionType.Asleep));

	/// <summary>
	/// Passes no condition, so Condition stays null and Register keeps it out of ConditionedTypes;
	/// nothing in this registry ever evaluates it.
	/// </summary>
	public static readonly EmotionModifier PeedSelf = Register(new EmotionModifier(nameof(PeedSelf), TextureHandler.UiTexture[1, 11], EmotionType.Embarrassed));
	public static readonly EmotionModifier PassedOut = Register(new EmotionModifier(nameof(PassedOut), TextureHandler.UiTexture[2, 11], EmotionType.Embarrassed));
	public static readonly EmotionModifier ReadBook = Register(new EmotionModifier(nameof(ReadBook), TextureHandler.UiTexture[3, 11], EmotionType.Creative));

	// Action modifiers
	public static readonly EmotionModifier FailedJoke = Register(new EmotionModifier(nameof(FailedJoke), TextureHandler.UiTexture[8, 11], EmotionType.Embarrassed));
	public static readonly EmotionModifier DirtyDishes = Register(new EmotionModifier(nameof(DirtyDishes), TextureHandler.UiTexture[9, 11], EmotionType.Uncomfortable));

	// Creativity
	public static readonly EmotionModifier BadCreation = Register(new EmotionModifier(nameof(BadCreation), TextureHandler.UiTexture[10, 11], EmotionType.Embarrassed));

	/// <summary>
	/// Uses the same icon as BadCreation and differs only in its emotion. The name still has to be
	/// distinct, because Register rejects a repeated key.
	/// </summary>
	public static readonly EmotionModifier BadCreationAngry = Register(new EmotionModifier(nameof(BadCreationAngry), TextureHandler.UiTexture[10, 11], EmotionType.Angry));

	public static readonly EmotionModifier PerfectCreation = Register(new EmotionModifier(nameof(PerfectCreation), TextureHandler.UiTexture[11, 11], EmotionType.Creative));

	// Deaths
	public static readonly EmotionModifier EnemyDied = Register(new EmotionModifier(nameof(EnemyDied), TextureHandler.UiTexture[14, 11], EmotionType.Energetic));

	/// <summary>
	/// AcquaintanceDied, FriendDied and ClosePersonDied share one icon and one emotion. Only their
	/// names differ, and GetDisplayName looks up each one's localized text by that name in
	/// LnCategory.Emotions.
	/// </summary>
	public static readonly EmotionModifier AcquaintanceDied = Register(new EmotionModifier(nameof(AcquaintanceDied), TextureHandler.UiTexture[14, 11], EmotionType.Sad));
	public static readonly EmotionModifier FriendDied = Register(new EmotionModifier(nameof(FriendDied), TextureHandler.UiTexture[14, 11], EmotionType.Sad));
	public static readonly EmotionModifier ClosePersonDied = Register(new EmotionModifier(nameof(ClosePersonDied), TextureHandler.UiTexture[14, 11], EmotionType.Sad));

	// Misc
	public static readonly EmotionModifier SleptOutside = Register(new EmotionModifier(nameof(SleptOutside), TextureHandler.UiTexture[1, 13], EmotionType.Angry));

	public static readonly EmotionModifier DirtyConversationPartner = Register(new EmotionModifier(nameof(DirtyConversationPartner), TextureHandler.UiTexture[6, 11], EmotionType.Uneasy));
	public static readonly EmotionModifier CaughtBeingInappropriate = Register(new EmotionModifier(nameof(CaughtBeingInappropriate), TextureHandler.UiTexture[2, 13], EmotionType.Embarrassed));

	// Work
	public static readonly EmotionModifier BoringWork = Register(new EmotionModifier(nameof(BoringWork), TextureHandler.UiTexture[3, 13], EmotionType.Bored));

	// Clothes
	public static readonly EmotionModifier SawSomethingPersonal = Register(new EmotionModifier(nameof(SawSomethingPersonal), TextureHandler.UiTexture[4, 13], EmotionType.Embarrassed));

	// Interactions
	public static readonly EmotionModifier GoodFood = Register(new EmotionModifier(nameof(GoodFood), TextureHandler.UiTexture[5, 13], EmotionType.Happy));

	public static readonly EmotionModifier PleasantInteraction = Register(new EmotionModifier(nameof(PleasantInteraction), TextureHandler.UiTexture[6, 13], EmotionType.Happy));
	/// <summary>
	/// Frisky modifiers are remapped by GetCausedEmotion for asexual persons and for those younger
	/// than Adult.
	/// </summary>
	public static readonly EmotionModifier LovelyInteraction = Register(new EmotionModifier(nameof(LovelyInteraction), TextureHandler.UiTexture[7, 13], EmotionType.Frisky));
	public static readonly EmotionModifier FailedRomance = Register(new EmotionModifier(nameof(FailedRomance), TextureHandler.UiTexture[8, 13], EmotionType.Embarrassed));
	/// <summary>
	/// Frisky, like LovelyInteraction. GetCausedEmotion tests the Asexual personality before age,
	/// so an asexual person of any age sees Happy, and only a non-asexual person below Adult sees
	/// Embarrassed. The stored Emotion stays Frisky either way.
	/// </summary>
	public static readonly EmotionModifier StartedDating = Register(new EmotionModifier(nameof(StartedDating), TextureHandler.UiTexture[7, 13], EmotionType.Frisky));
	public static readonly EmotionModifier BrokenUpWith = Register(new EmotionModifier(nameof(BrokenUpWith), TextureHandler.UiTexture[8, 13], EmotionType.Sad));
	/// <summary>
	/// Promoted and GotRaise share icon and emotion and differ only in name and localized text.
	/// </summary>
	public static readonly EmotionModifier Promoted = Register(new EmotionModifier(nameof(Promoted), TextureHandler.UiTexture[9, 13], EmotionType.Confident));
	public static readonly EmotionModifier GotRaise = Register(new EmotionModifier(nameof(GotRaise), TextureHandler.UiTexture[9, 13], EmotionType.Confident));
	public static readonly EmotionModifier Demoted = Register(new EmotionModifier(nameof(Demoted), TextureHandler.UiTexture[10, 13], EmotionType.Sad));
	public static readonly EmotionModifier Fired = Register(new EmotionModifier(nameof(Fired), TextureHandler.UiTexture[11, 13], EmotionType.Angry));

	public static readonly EmotionModifier BadFood = Register(new EmotionModifier(nameof(BadFood), TextureHandler.UiTexture[12, 13], EmotionType.Uncomfortable));
	/// <summary>
	/// Frisky, so it goes through the same GetCausedEmotion remapping as StartedDating.
	/// </summary>
	public static readonly EmotionModifier FunFoolingAround = Register(new EmotionModifier(nameof(FunFoolingAround), TextureHandler.UiTexture[7, 13], EmotionType.Frisky));

	public static readonly EmotionModifier FinishedMod = Register(new EmotionModifier(nameof(FinishedMod), TextureHandler.UiTexture[13, 13], EmotionType.Focused));
	public static readonly EmotionModifier FinishedApp = Register(new EmotionModifier(nameof(FinishedApp), TextureHandler.UiTexture[13, 13], EmotionType.Focused));
	public static readonly EmotionModifier HackingFail = Register(new EmotionModifier(nameof(HackingFail), TextureHandler.UiTexture[13, 13], EmotionType.Embarrassed));
	public static readonly EmotionModifier PositiveGauge = Register(new EmotionModifier(nameof(PositiveGauge), TextureHandler.UiTexture[6, 13], EmotionType.Confident));
	public static readonly EmotionModifier NegativeGauge = Register(new EmotionModifier(nameof(NegativeGauge), TextureHandler.UiTexture[14, 13], EmotionType.Sad));
	public static readonly EmotionModifier MeanConversationPartner = Register(new EmotionModifier(nameof(MeanConversationPartner), TextureHandler.UiTexture[14, 13], EmotionType.Sad));
	public static readonly EmotionModifier RepairFail = Register(new EmotionModifier(nameof(RepairFail), TextureHandler.UiTexture[0, 14], EmotionType.Stunned));
	public static readonly EmotionModifier FoolAroundFail = Register(new EmotionModifier(nameof(FoolAroundFail), TextureHandler.UiTexture[8, 13], EmotionType.Embarrassed));

	// Writing books
	public static readonly EmotionModifier WritersBlock = Register(new EmotionModifier(nameof(WritersBlock), TextureHandler.UiTexture[1, 14], EmotionType.Uneasy));

	public static readonly EmotionModifier FinishedBook = Register(new EmotionModifier(nameof(FinishedBook), TextureHandler.UiTexture[2, 14], EmotionType.Happy));
	public static readonly EmotionModifier ScrappedBook = Register(new EmotionModifier(nameof(ScrappedBook), TextureHandler.UiTexture[1, 14], EmotionType.Creative));
	public static readonly EmotionModifier SuccessfullyPublished = Register(new EmotionModifier(nameof(SuccessfullyPublished), TextureHandler.UiTexture[2, 14], EmotionType.Confident));
	public static readonly EmotionModifier FailedPublishing = Register(new EmotionModifier(nameof(FailedPublishing), TextureHandler.UiTexture[1, 14], EmotionType.Uneasy));
	public static readonly EmotionModifier InspiringIdeas = Register(new EmotionModifier(nameof(InspiringIdeas), TextureHandler.UiTexture[3, 14], EmotionType.Creative));

	public static readonly EmotionModifier CreativelyInspired = Register(new EmotionModifier(nameof(CreativelyInspired), TextureHandler.UiTexture[15, 13], EmotionType.Creative));
	public static readonly EmotionModifier StrokeOfGenius = Register(new EmotionModifier(nameof(StrokeOfGenius), TextureHandler.UiTexture[4, 14], EmotionType.Focused));
	public static readonly EmotionModifier IntrovertedOverstimulated = Register(new EmotionModifier(nameof(IntrovertedOverstimulated), TextureHandler.UiTexture[5, 14], EmotionType.Uneasy));

	// TV
	public static readonly EmotionModifier InspiredByPride = Register(new EmotionModifier(nameof(InspiredByPride), TextureHandler.UiTexture[6, 14], EmotionType.Creative));

	public static readonly EmotionModifier TvInspiredToCook = Register(new EmotionModifier(nameof(TvInspiredToCook), TextureHandler.UiTexture[5, 13], EmotionType.Creative));
	public static readonly EmotionModifier SaddenedByNews = Register(new EmotionModifier(nameof(SaddenedByNews), TextureHandler.UiTexture[7, 14], EmotionType.Sad));
	public static readonly EmotionModifier ExcitedByNews = Register(new EmotionModifier(nameof(ExcitedByNews), TextureHandler.UiTexture[7, 14], EmotionType.Happy));
	/// <summary>
	/// Frisky, so it shares StartedDating's remapping.
	/// </summary>
	public static readonly EmotionModifier TvRomantic = Register(new EmotionModifier(nameof(TvRomantic), TextureHandler.UiTexture[8, 14], EmotionType.Frisky));

	// PC
	public static readonly EmotionModifier GoodWalkthrough = Register(new EmotionModifier(nameof(GoodWalkthrough), TextureHandler.UiTexture[9, 14], EmotionType.Focused));

	public static readonly EmotionModifier BoringWalkthrough = Register(new EmotionModifier(nameof(BoringWalkthrough), TextureHandler.UiTexture[9, 14], EmotionType.Bored));
	public static readonly EmotionModifier BadTeammates = Register(new EmotionModifier(nameof(BadTeammates), TextureHandler.UiTexture[9, 14], EmotionType.Uneasy));
	public static readonly EmotionModifier RageQuit = Register(new EmotionModifier(nameof(RageQuit), TextureHandler.UiTexture[9, 14], EmotionType.Angry));
	public static readonly EmotionModifier WonTournament = Register(new EmotionModifier(nameof(WonTournament), TextureHandler.UiTexture[9, 14], EmotionType.Confident));
	public static readonly EmotionModifier LostTournament = Register(new EmotionModifier(nameof(LostTournament), TextureHandler.UiTexture[9, 14], EmotionType.Embarrassed));

	/// <summary>
	/// Embarrassed rather than Frisky, so GetCausedEmotion returns it unchanged for every person;
	/// the same holds for AsexualFoolingDeclined below.
	/// </summary>
	public static readonly EmotionModifier AsexualFoolingPartner = Register(new EmotionModifier(nameof(AsexualFoolingPartner), TextureHandler.UiTexture[8, 13], EmotionType.Embarrassed));
	public static readonly EmotionModifier AsexualFoolingDeclined = Register(new EmotionModifier(nameof(AsexualFoolingDeclined), TextureHandler.UiTexture[8, 13], EmotionType.Embarrassed));

	public static readonly EmotionModifier FoolingDeclined = Register(new EmotionModifier(nameof(FoolingDeclined), TextureHandler.UiTexture[8, 13], EmotionType.Embarrassed));

	// Exercise
	public static readonly EmotionModifier EnergizingJog = Register(new EmotionModifier(nameof(EnergizingJog), TextureHandler.UiTexture[10, 14], EmotionType.Energetic));

	public static readonly EmotionModifier EnergizingDumbbells = Register(new EmotionModifier(nameof(EnergizingDumbbells), TextureHandler.UiTexture[10, 14], EmotionType.Energetic));
	/// <summary>
	/// PulledMuscle, StandingDeskSore and LazyWorkout share one icon, while the energizing exercise
	/// modifiers around them share another.
	/// </summary>
	public static readonly EmotionModifier PulledMuscle = Register(new EmotionModifier(nameof(PulledMuscle), TextureHandler.UiTexture[4, 11], EmotionType.Uncomfortable));
	public static readonly EmotionModifier StandingDeskPositive = Register(new EmotionModifier(nameof(StandingDeskPositive), TextureHandler.UiTexture[10, 14], EmotionType.Energetic));
	public static readonly EmotionModifier StandingDeskSore = Register(new EmotionModifier(nameof(StandingDeskSore), TextureHandler.UiTexture[4, 11], EmotionType.Uncomfortable));
	public static readonly EmotionModifier FitnessLevelUp = Register(new EmotionModifier(nameof(FitnessLevelUp), TextureHandler.UiTexture[10, 14], EmotionType.Energetic));
	public static readonly EmotionModifier LazyWorkout = Register(new EmotionModifier(nameof(LazyWorkout), TextureHandler.UiTexture[4, 11], EmotionType.Uneasy));

	// Protein shake
	public static readonly EmotionModifier ProteinShakeEnergetic = Register(new EmotionModifier(nameof(ProteinShakeEnergetic), TextureHandler.UiTexture[11, 14], EmotionType.Energetic));

	/// <summary>
	/// The only Frisky protein shake modifier, so GetCausedEmotion remaps it.
	/// ProteinShakeFriskyAsexual below is Stunned and is never remapped.
	/// </summary>
	public static readonly EmotionModifier ProteinShakeFrisky = Register(new EmotionModifier(nameof(ProteinShakeFrisky), TextureHandler.UiTexture[11, 14], EmotionType.Frisky));
	public static readonly EmotionModifier ProteinShakeFocused = Register(new EmotionModifier(nameof(ProteinShakeFocused), TextureHandler.UiTexture[11, 14], EmotionType.Focused));
	public static readonly EmotionModifier ProteinShakeFine = Register(new EmotionModifier(nameof(ProteinShakeFine), TextureHandler.UiTexture[11, 14], EmotionType.Fine));
	public static readonly EmotionModifier ProteinShakeRelaxed = Register(new EmotionModifier(nameof(ProteinShakeRelaxed), TextureHandler.UiTexture[11, 14], EmotionType.Relaxed));
	public static readonly EmotionModifier ProteinShakeCreative = Register(new EmotionModifier(nameof(ProteinShakeCreative), TextureHandler.UiTexture[11, 14], EmotionType.Creative));
	public static readonly EmotionModifier TooMuchProtein = Register(new EmotionModifier(nameof(TooMuchProtein), TextureHandler.UiTexture[12, 14], EmotionType.Stunned));
	public static readonly EmotionModifier ProteinShakeFriskyAsexual = Register(new EmotionModifier(nameof(ProteinShakeFriskyAsexual), TextureHandler.UiTexture[12, 14], EmotionType.Stunned));

	// Sanitation
	public static readonly EmotionModifier DirtyHandsAfterToilet = Register(new EmotionModifier(nameof(DirtyHandsAfterToilet), TextureHandler.UiTexture[4, 13], EmotionType.Uncomfortable));

	/// <summary>
	/// One of the two field-held modifiers with a condition, so Register also puts it in
	/// ConditionedTypes. The lambda returns a plain int, which selects the second constructor; that
	/// constructor wraps the result as (null, amount), so DarkRoom reports no source.
	/// </summary>
	public static readonly EmotionModifier DarkRoom = Register(new EmotionModifier(nameof(DarkRoom), TextureHandler.UiTexture[13, 14], EmotionType.Uncomfortable, (p) => {
		// Hours is the hour component, 0 to 23. The test below therefore covers 21, 22 and 23 plus
		// 0 through 6, which is ten hours from 21:00 until 7:00.
		int hour = p.Map.Time.Hours;
		// A null CurrentRoom means the person is not in a room, and that never counts. A room with
		// no lights at all does count as dark, because Any over an empty sequence is false.
		// Example: at hour 22, in a room whose only lamp has IsDisabled true, the inner Any finds
		// nothing, its negation is true, and the amount is 5.
		if ((hour >= 21 || hour < 7) && p.CurrentRoom != null && !p.CurrentRoom.GetLights().Any(l => !l.IsDisabled))
			return 5;

		// Daytime, being outside a room, or any enabled light in the room each give 0.
		return 0;
	}));
	public static readonly EmotionModifier ThrewAwayInsteadOfCleaning = Register(new EmotionModifier(nameof(ThrewAwayInsteadOfCleaning), TextureHandler.UiTexture[0, 13], EmotionType.Uneasy));

	// Personalities

	// Introverted
	public static readonly EmotionModifier IntrovertedCloseConversation = Register(new EmotionModifier(nameof(IntrovertedCloseConversation), TextureHandler.UiTexture[7, 13], EmotionType.Happy));

	public static readonly EmotionModifier IntrovertedStrangerDanger = Register(new EmotionModifier(nameof(IntrovertedStrangerDanger), TextureHandler.UiTexture[14, 13], EmotionType.Uneasy));

	public static readonly EmotionModifier IntrovertedHomeLong = Register(new EmotionModifier(nameof(IntrovertedHomeLong), TextureHandler.UiTexture[14, 14], EmotionType.Energetic));

	// Extroverted
	public static readonly EmotionModifier ExtrovertedNewRelationship = Register(new EmotionModifier(nameof(ExtrovertedNewRelationship), TextureHandler.UiTexture[7, 13], EmotionType.Confident));

	public static readonly EmotionModifier ExtrovertedConfusedByIntroversion = Register(new EmotionModifier(nameof(ExtrovertedConfusedByIntroversion), TextureHandler.UiTexture[14, 13], EmotionType.Uneasy));

	// Handyman
	public static readonly EmotionModifier DirtyObject = Register(new EmotionModifier(nameof(DirtyObject), TextureHandler.UiTexture[0, 13], EmotionType.Uncomfortable));

	/// <summary>
	/// The four crafted-furniture modifiers share one icon. ScrappedSomeonesProject reuses the icon
	/// of DirtyObject.
	/// </summary>
	public static readonly EmotionModifier UncomfortableCraftedFurniture = Register(new EmotionModifier(nameof(UncomfortableCraftedFurniture), TextureHandler.UiTexture[15, 14], EmotionType.Uncomfortable));
	public static readonly EmotionModifier AmazingCraftedFurniture = Register(new EmotionModifier(nameof(AmazingCraftedFurniture), TextureHandler.UiTexture[15, 14], EmotionType.Confident));
	public static readonly EmotionModifier SelfCraftedFurniture = Register(new EmotionModifier(nameof(SelfCraftedFurniture), TextureHandler.UiTexture[15, 14], EmotionType.Happy));
	public static readonly EmotionModifier WoodworkingSplinter = Register(new EmotionModifier(nameof(WoodworkingSplinter), TextureHandler.UiTexture[15, 14], EmotionType.Uncomfortable));
	public static readonly EmotionModifier ScrappedSomeonesProject = Register(new EmotionModifier(nameof(ScrappedSomeonesProject), TextureHandler.UiTexture[0, 13], EmotionType.Uneasy));

	// Child only
	public static readonly EmotionModifier RoughSchoolDay = Register(new EmotionModifier(nameof(RoughSchoolDay), TextureHandler.UiTexture[15, 15], EmotionType.Sad));

	public static readonly EmotionModifier FunSchoolDay = Register(new EmotionModifier(nameof(FunSchoolDay), TextureHandler.UiTexture[15, 15], EmotionType.Happy));
	public static readonly EmotionModifier TerribleAtSchool = Register(new EmotionModifier(nameof(TerribleAtSchool), TextureHandler.UiTexture[15, 15], EmotionType.Embarrassed));
	public static readonly EmotionModifier GradesDown = Register(new EmotionModifier(nameof(GradesDown), TextureHandler.UiTexture[15, 15], EmotionType.Embarrassed));
	public static readonly EmotionModifier GradesUp = Register(new EmotionModifier(nameof(GradesUp), TextureHandler.UiTexture[15, 15], EmotionType.Energetic));
	public static readonly EmotionModifier BoringHomework = Register(new EmotionModifier(nameof(BoringHomework), TextureHandler.UiTexture[15, 15], EmotionType.Bored));
	public static readonly EmotionModifier HomeworkHelp = Register(new EmotionModifier(nameof(HomeworkHelp), TextureHandler.UiTexture[15, 15], EmotionType.Focused));
	public static readonly EmotionModifier ForgotHomework = Register(new EmotionModifier(nameof(ForgotHomework), TextureHandler.UiTexture[15, 15], EmotionType.Embarrassed));
	public static readonly EmotionModifier InterestingStory = Register(new EmotionModifier(nameof(InterestingStory), TextureHandler.UiTexture[2, 13], EmotionType.Creative));
	public static readonly EmotionModifier FunnyCartoons = Register(new EmotionModifier(nameof(FunnyCartoons), TextureHandler.UiTexture[7, 14], EmotionType.Goofy));
	public static readonly EmotionModifier FunPlaying = Register(new EmotionModifier(nameof(FunPlaying), TextureHandler.UiTexture[14, 15], EmotionType.Goofy));
	public static readonly EmotionModifier InspiringPlaying = Register(new EmotionModifier(nameof(InspiringPlaying), TextureHandler.UiTexture[14, 15], EmotionType.Creative));
	public static readonly EmotionModifier PsychedUp = Register(new EmotionModifier(nameof(PsychedUp), TextureHandler.UiTexture[10, 14], EmotionType.Energetic));
	public static readonly EmotionModifier AggravatingConversation = Register(new EmotionModifier(nameof(AggravatingConversation), TextureHandler.UiTexture[5, 14], EmotionType.Angry));
	public static readonly EmotionModifier UpsettingConversation = Register(new EmotionModifier(nameof(UpsettingConversation), TextureHandler.UiTexture[5, 14], EmotionType.Sad));
	public static readonly EmotionModifier HadToGetFoodSomewhereElse = Register(new EmotionModifier(nameof(HadToGetFoodSomewhereElse), TextureHandler.UiTexture[12, 13], EmotionType.Uneasy));
	public static readonly EmotionModifier UsefulProgrammingResearch = Register(new EmotionModifier(nameof(UsefulProgrammingResearch), TextureHandler.UiTexture[13, 13], EmotionType.Focused));
	public static readonly EmotionModifier PublishedApp = Register(new EmotionModifier(nameof(PublishedApp), TextureHandler.UiTexture[13, 13], EmotionType.Confident));
	public static readonly EmotionModifier EmergencyFood = Register(new EmotionModifier(nameof(EmergencyFood), TextureHandler.UiTexture[12, 6], EmotionType.Uneasy));
	public static readonly EmotionModifier ChildChef = Register(new EmotionModifier(nameof(ChildChef), TextureHandler.UiTexture[5, 13], EmotionType.Creative));
	public static readonly EmotionModifier SomeoneTriedMyFood = Register(new EmotionModifier(nameof(SomeoneTriedMyFood), TextureHandler.UiTexture[5, 13], EmotionType.Confident));
	public static readonly EmotionModifier BadChildFood = Register(new EmotionModifier(nameof(BadChildFood), TextureHandler.UiTexture[12, 13], EmotionType.Uneasy));
	public static readonly EmotionModifier GoodChildFood = Register(new EmotionModifier(nameof(GoodChildFood), TextureHandler.UiTexture[5, 13], EmotionType.Energetic));

	public static readonly EmotionModifier SandboxPositive = Register(new EmotionModifier(nameof(SandboxPositive), TextureHandler.UiTexture[13, 15], EmotionType.Creative));

	public static readonly EmotionModifier SandboxNegative = Register(new EmotionModifier(nameof(SandboxNegative), TextureHandler.UiTexture[13, 15], EmotionType.Uncomfortable));
	public static readonly EmotionModifier SandboxSocialPositive = Register(new EmotionModifier(nameof(SandboxSocialPositive), TextureHandler.UiTexture[13, 15], EmotionType.Goofy));
	public static readonly EmotionModifier SandboxSocialNegative = Register(new EmotionModifier(nameof(SandboxSocialNegative), TextureHandler.UiTexture[13, 15], EmotionType.Sad));
	public static readonly EmotionModifier PuzzlePositive = Register(new EmotionModifier(nameof(PuzzlePositive), TextureHandler.UiTexture[4, 14], EmotionType.Focused));

	public static readonly EmotionModifier PuzzleNegative = Register(new EmotionModifier(nameof(PuzzleNegative), TextureHandler.UiTexture[12, 15], EmotionType.Bored));
	public static readonly EmotionModifier PuzzleNegativeChild = Register(new EmotionModifier(nameof(PuzzleNegativeChild), TextureHandler.UiTexture[12, 15], EmotionType.Angry));
	public static readonly EmotionModifier ShoodChild = Register(new EmotionModifier(nameof(ShoodChild), TextureHandler.UiTexture[12, 10], EmotionType.Confident));
	public static readonly EmotionModifier ReadNewspaperChild = Register(new EmotionModifier(nameof(ReadNewspaperChild), TextureHandler.UiTexture[10, 15], EmotionType.Bored));

	public static readonly EmotionModifier FunnyNewspaperJoke = Register(new EmotionModifier(nameof(FunnyNewspaperJoke), TextureHandler.UiTexture[10, 15], EmotionType.Goofy));
	public static readonly EmotionModifier EnergizingCoffee = Register(new EmotionModifier(nameof(EnergizingCoffee), TextureHandler.UiTexture[10, 14], EmotionType.Energetic));
	/// <summary>
	/// TooMuchCoffee shares its icon with TooMuchProtein and ProteinShakeFriskyAsexual.
	/// </summary>
	public static readonly EmotionModifier TooMuchCoffee = Register(new EmotionModifier(nameof(TooMuchCoffee), TextureHandler.UiTexture[12, 14], EmotionType.Uncomfortable));
	public static readonly EmotionModifier OrderCanceled = Register(new EmotionModifier(nameof(OrderCanceled), TextureHandler.UiTexture[9, 15], EmotionType.Uneasy));
	public static readonly EmotionModifier SkilledOrder = Register(new EmotionModifier(nameof(SkilledOrder), TextureHandler.UiTexture[8, 15], EmotionType.Creative));
	public static readonly EmotionModifier TinkerFocused = Register(new EmotionModifier(nameof(TinkerFocused), TextureHandler.UiTexture[4, 15], EmotionType.Focused));
	public static readonly EmotionModifier TinkerFail = Register(new EmotionModifier(nameof(TinkerFail), TextureHandler.UiTexture[0, 14], EmotionType.Embarrassed));

	public static readonly EmotionModifier PineappleOnPizzaNegative = Register(new EmotionModifier(nameof(PineappleOnPizzaNegative), TextureHandler.UiTexture[12, 13], EmotionType.Angry));

	// Food requirement choice
	public static readonly EmotionModifier AdmiredFood = Register(new EmotionModifier(nameof(AdmiredFood), TextureHandler.UiTexture[5, 13], EmotionType.Creative));

	public static readonly EmotionModifier AteNonPescetarianFood = Register(new EmotionModifier(nameof(AteNonPescetarianFood), TextureHandler.UiTexture[16, 9], EmotionType.Uneasy));
	public static readonly EmotionModifier AteNonVegetarianFood = Register(new EmotionModifier(nameof(AteNonVegetarianFood), TextureHandler.UiTexture[17, 9], EmotionType.Uneasy));
	public static readonly EmotionModifier AteNonVeganFood = Register(new EmotionModifier(nameof(AteNonVeganFood), TextureHandler.UiTexture[18, 9], EmotionType.Uneasy));
	/// <summary>
	/// DisplayName is set in an object initializer, which the init-only property allows.
	/// GetDisplayName passes it the localized name and the instance. WorkOrSchool then formats that
	/// name with the localized word School when any job of the instance's person is a
	/// StudentJobType, and Work otherwise, filling a {0} placeholder in the localized text.
	/// </summary>
	public static readonly EmotionModifier JobChoicePromptFailed = Register(new EmotionModifier(nameof(JobChoicePromptFailed), TextureHandler.UiTexture[11, 13], EmotionType.Uneasy) { DisplayName = WorkOrSchool });
	public static readonly EmotionModifier JobChoicePromptFailedPerformance = Register(new EmotionModifier(nameof(JobChoicePromptFailedPerformance), TextureHandler.UiTexture[11, 13], EmotionType.Embarrassed) { DisplayName = WorkOrSchool });
	public static readonly EmotionModifier JobChoicePromptSuccess = Register(new EmotionModifier(nameof(JobChoicePromptSuccess), TextureHandler.UiTexture[9, 13], EmotionType.Happy) { DisplayName = WorkOrSchool });
	public static readonly EmotionModifier JobChoicePromptSuccessPerformance = Register(new EmotionModifier(nameof(JobChoicePromptSuccessPerformance), TextureHandler.UiTexture[9, 13], EmotionType.Focused) { DisplayName = WorkOrSchool });
	public static readonly EmotionModifier SuccessfulRummaging = Register(new EmotionModifier(nameof(SuccessfulRummaging), TextureHandler.UiTexture[12, 13], EmotionType.Confident));
	public static readonly EmotionModifier UnsuccessfulRummaging = Register(new EmotionModifier(nameof(UnsuccessfulRummaging), TextureHandler.UiTexture[12, 13], EmotionType.Uncomfortable));
	public static readonly EmotionModifier FirstKiss = Register(new EmotionModifier(nameof(FirstKiss), TextureHandler.UiTexture[7, 13], EmotionType.Frisky));
	public static readonly EmotionModifier AgedUp = Register(new EmotionModifier(nameof(AgedUp), TextureHandler.UiTexture[7, 15], EmotionType.Happy));
	public static readonly EmotionModifier BeenAdopted = Register(new EmotionModifier(nameof(BeenAdopted), TextureHandler.UiTexture[11, 15], EmotionType.Confident));
	public static readonly EmotionModifier AdoptedChild = Register(new EmotionModifier(nameof(AdoptedChild), TextureHandler.UiTexture[11, 15], EmotionType.Happy));
	public static readonly EmotionModifier GoodStudyBook = Register(new EmotionModifier(nameof(GoodStudyBook), TextureHandler.UiTexture[3, 11], EmotionType.Focused));
	public static readonly EmotionModifier BadStudyBook = Register(new EmotionModifier(nameof(BadStudyBook), TextureHandler.UiTexture[3, 11], EmotionType.Bored));
	public static readonly EmotionModifier InspiringSkillBook = Register(new EmotionModifier(nameof(InspiringSkillBook), TextureHandler.UiTexture[3, 11], EmotionType.Creative));
	public static readonly EmotionModifier FocusingSkillBook = Register(new EmotionModifier(nameof(FocusingSkillBook), TextureHandler.UiTexture[3, 11], EmotionType.Focused));
	public static readonly EmotionModifier BoringSkillBook = Register(new EmotionModifier(nameof(BoringSkillBook), TextureHandler.UiTexture[3, 11], EmotionType.Bored));
	public static readonly EmotionModifier StressfulSkillBook = Register(new EmotionModifier(nameof(StressfulSkillBook), TextureHandler.UiTexture[3, 11], EmotionType.Uneasy));
	/// <summary>
	/// Also named through WorkOrSchool, so its text can change with whether the person's jobs
	/// include a student job.
	/// </summary>
	public static readonly EmotionModifier EmbarrassingWorkConversation = Register(new EmotionModifier(nameof(EmbarrassingWorkConversation), TextureHandler.UiTexture[14, 13], EmotionType.Embarrassed) { DisplayName = WorkOrSchool });
	public static readonly EmotionModifier FocusingLibraryInfo = Register(new EmotionModifier(nameof(FocusingLibraryInfo), TextureHandler.UiTexture[2, 15], EmotionType.Focused));
	public static readonly EmotionModifier InspiringLibraryInfo = Register(new EmotionModifier(nameof(InspiringLibraryInfo), TextureHandler.UiTexture[2, 15], EmotionType.Creative));
	public static readonly EmotionModifier BadLibraryInfo = Register(new EmotionModifier(nameof(BadLibraryInfo), TextureHandler.UiTexture[2, 15], EmotionType.Uneasy));
	public static readonly EmotionModifier AdmittedToCheating = Register(new EmotionModifier(nameof(AdmittedToCheating), TextureHandler.UiTexture[8, 13], EmotionType.Uneasy));
	public static readonly EmotionModifier CheatedOn = Register(new EmotionModifier(nameof(CheatedOn), TextureHandler.UiTexture[8, 13], EmotionType.Sad));
	public static readonly EmotionModifier BrokeUpWithSomeone = Register(new EmotionModifier(nameof(BrokeUpWithSomeone), TextureHandler.UiTexture[8, 13], EmotionType.Sad));
	public static readonly EmotionModifier SawPeopleKissing = Register(new EmotionModifier(nameof(SawPeopleKissing), TextureHandler.UiTexture[0, 15], EmotionType.Embarrassed));
	public static readonly EmotionModifier JungleGymPositive = Register(new EmotionModifier(nameof(JungleGymPositive), TextureHandler.UiTexture[13, 15], EmotionType.Creative));
	public static readonly EmotionModifier JungleGymSocialPositive = Register(new EmotionModifier(nameof(JungleGymSocialPositive), TextureHandler.UiTexture[13, 15], EmotionType.Goofy));
	public static readonly EmotionModifier JungleGymSocialNegative = Register(new EmotionModifier(nameof(JungleGymSocialNegative), TextureHandler.UiTexture[13, 15], EmotionType.Sad));
	public static readonly EmotionModifier ColoringBookRelaxing = Register(new EmotionModifier(nameof(ColoringBookRelaxing), TextureHandler.UiTexture[16, 15], EmotionType.Relaxed));
	public static readonly EmotionModifier ColoringBookPositive = Register(new EmotionModifier(nameof(ColoringBookPositive), TextureHandler.UiTexture[16, 15], EmotionType.Creative));
	public static readonly EmotionModifier ColoringBookNegative = Register(new EmotionModifier(nameof(ColoringBookNegative), TextureHandler.UiTexture[16, 15], EmotionType.Angry));
	public static readonly EmotionModifier ThriftyBoughtCheapItem = Register(new EmotionModifier(nameof(ThriftyBoughtCheapItem), TextureHandler.UiTexture[8, 10], EmotionType.Confident));
	/// <summary>
	/// The two thrifty modifiers share one icon and split into Confident for a cheap item and Angry
	/// for an expensive one.
	/// </summary>
	public static readonly EmotionModifier ThriftyBoughtExpensiveItem = Register(new EmotionModifier(nameof(ThriftyBoughtExpensiveItem), TextureHandler.UiTexture[8, 10], EmotionType.Angry));
	public static readonly EmotionModifier TastyTea = Register(new EmotionModifier(nameof(TastyTea), TextureHandler.UiTexture[10, 14], EmotionType.Energetic));
	/// <summary>
	/// The three vacation modifiers share one icon with BoringWork.
	/// </summary>
	public static readonly EmotionModifier OnVacation = Register(new EmotionModifier(nameof(OnVacation), TextureHandler.UiTexture[3, 13], EmotionType.Relaxed));
	public static readonly EmotionModifier ParentalLeave = Register(new EmotionModifier(nameof(ParentalLeave), TextureHandler.UiTexture[3, 13], EmotionType.Happy));
	public static readonly EmotionModifier VacationDaysAgain = Register(new EmotionModifier(nameof(VacationDaysAgain), TextureHandler.UiTexture[3, 13], EmotionType.Energetic));
	public static readonly EmotionModifier GymTrainerPositive = Register(new EmotionModifier(nameof(GymTrainerPositive), TextureHandler.UiTexture[10, 14], EmotionType.Confident));
	public static readonly EmotionModifier GymTrainerNegative = Register(new EmotionModifier(nameof(GymTrainerNegative), TextureHandler.UiTexture[2, 13], EmotionType.Embarrassed));

	// Toddler potty
	public static readonly EmotionModifier PottySuccess = Register(new EmotionModifier(nameof(PottySuccess), TextureHandler.UiTexture[19, 4], EmotionType.Goofy));

	/// <summary>
	/// The three potty modifiers share one icon and differ only in emotion: Goofy, Sad and Angry.
	/// </summary>
	public static readonly EmotionModifier PottyFail = Register(new EmotionModifier(nameof(PottyFail), TextureHandler.UiTexture[19, 4], EmotionType.Sad));
	public static readonly EmotionModifier PottyNotListening = Register(new EmotionModifier(nameof(PottyNotListening), TextureHandler.UiTexture[19, 4], EmotionType.Angry));

	// Abortion
	public static readonly EmotionModifier[] AbortionEmotions = new[] { EmotionType.Happy, EmotionType.Sad, EmotionType.Stunned, EmotionType.Uneasy }.Select(e => Register(new EmotionModifier("HadAbortion" + e.Name, TextureHandler.UiTexture[18, 3], e))).ToArray();

	// Babysitting
	public static readonly EmotionModifier DiaperRash = Register(new EmotionModifier(nameof(DiaperRash), TextureHandler.UiTexture[1, 11], EmotionType.Angry));

	public static readonly EmotionModifier GrossDiaperChange = Register(new EmotionModifier(nameof(GrossDiaperChange), TextureHandler.UiTexture[1, 11], EmotionType.Angry));
	/// <summary>
	/// SuddenlyPregnant, PregnancyTestPositive and PregnancyTestNegative share the icon that the
	/// pregnancy-stage modifiers in the static constructor also use.
	/// </summary>
	public static readonly EmotionModifier SuddenlyPregnant = Register(new EmotionModifier(nameof(SuddenlyPregnant), TextureHandler.UiTexture[17, 3], EmotionType.Stunned));
	public static readonly EmotionModifier PregnancyTestPositive = Register(new EmotionModifier(nameof(PregnancyTestPositive), TextureHandler.UiTexture[17, 3], EmotionType.Happy));
	public static readonly EmotionModifier PregnancyTestNegative = Register(new EmotionModifier(nameof(PregnancyTestNegative), TextureHandler.UiTexture[17, 3], EmotionType.Uneasy));

	// Wellness store
	public static readonly EmotionModifier SlightlyDrunk = Register(new EmotionModifier(nameof(SlightlyDrunk), TextureHandler.UiTexture[20, 4], EmotionType.Relaxed));

	/// <summary>
	/// SlightlyDrunk, Drunk and VeryDrunk share an icon and step from Relaxed to Goofy to
	/// Uncomfortable.
	/// </summary>
	public static readonly EmotionModifier Drunk = Register(new EmotionModifier(nameof(Drunk), TextureHandler.UiTexture[20, 4], EmotionType.Goofy));
	public static readonly EmotionModifier VeryDrunk = Register(new EmotionModifier(nameof(VeryDrunk), TextureHandler.UiTexture[20, 4], EmotionType.Uncomfortable));
	public static readonly EmotionModifier NoBabyBathtub = Register(new EmotionModifier(nameof(NoBabyBathtub), TextureHandler.UiTexture[6, 11], EmotionType.Angry));

	public static readonly EmotionModifier BabyBookPositive = Register(new EmotionModifier(nameof(BabyBookPositive), TextureHandler.UiTexture[17, 4], EmotionType.Creative));

	public static readonly EmotionModifier BabyBookNegative = Register(new EmotionModifier(nameof(BabyBookNegative), TextureHandler.UiTexture[17, 4], EmotionType.Angry));
	public static readonly EmotionModifier BabyBookHelpNegative = Register(new EmotionModifier(nameof(BabyBookHelpNegative), TextureHandler.UiTexture[17, 4], EmotionType.Angry));
	/// <summary>
	/// Only for the Writer personality. IfHasPersonality yields (Writer, 8) while any current
	/// action whose type is in ActionType.WriteBook has been in progress for at least one hour, and
	/// (Writer, 0) otherwise; a person without the personality gets (null, 0). When the condition
	/// stops being met, OnConditionUnmet calls AddEmotion on the instance's person with
	/// WritingFrenzy, 8, a two-hour span and the Writer personality. The initializer can refer to
	/// WritingFrenzy itself because the lambda reads the field when it runs, not when it is
	/// created.
	/// </summary>
	public static readonly EmotionModifier WritingFrenzy = Register(new EmotionModifier(nameof(WritingFrenzy), TextureHandler.UiTexture[16, 14], EmotionType.Creative, p => EmotionModifier.IfHasPersonality(p, PersonalityType.Writer, () => p.CurrentActions.Any(a => ActionType.WriteBook.Contains(a.Type) && a.InProgressTime.TotalHours >= 1) ? 8 : 0)) { OnConditionUnmet = i => i.Person.AddEmotion(WritingFrenzy, 8, TimeSpan.FromHours(2), PersonalityType.Writer, false) });

	/// <summary>
	/// Runs after every field initializer in this part, so all named modifiers are already in
	/// PrivateTypes by then. The modifiers registered here keep no field and are looked up by name
	/// through Types. Most of them pass a lambda and so also land in ConditionedTypes, after
	/// DarkRoom and WritingFrenzy.
	/// </summary>
	static EmotionModifier() {
		// Needs
		Register(new EmotionModifier("VeryTired", TextureHandler.UiTexture[4, 11], EmotionType.Uncomfortable, p => EmotionModifier.GetWorseWithNeed(p, NeedType.Energy, AgeGroup.Child | AgeGroup.Adult)));

		// GetWorseWithNeed returns (null, 0) unless the person's age is among the given flags.
		// Otherwise the need itself is the source, and at or below the default threshold of 0.35
		// the amount is ceil((1 - percentage / 0.35) * 15). Example: hunger at 0.1 gives 1 -
		// 0.2857 = 0.714, times 15 is 10.7, rounded up to 11. At 0 the amount reaches 15, and at
		// exactly 0.35 it is 0.
		Register(new EmotionModifier("VeryHungry", TextureHandler.UiTexture[5, 11], EmotionType.Uncomfortable, p => EmotionModifier.GetWorseWithNeed(p, NeedType.Hunger, AgeGroup.Child | AgeGroup.Adult)));
		// Hygiene uses a lower threshold of 0.25, so it starts later and climbs faster. At 0.1 the
		// amount is ceil((1 - 0.4) * 15) = 9, where the default threshold would give 11.
		Register(new EmotionModifier("VeryDirty", TextureHandler.UiTexture[6, 11], EmotionType.Uncomfortable, p => EmotionModifier.GetWorseWithNeed(p, NeedType.Hygiene, AgeGroup.Child | AgeGroup.Adult, 0.25f)));
		Register(new EmotionModifier("NeedsToilet", TextureHandler.UiTexture[7, 11], EmotionType.Uncomfortable, p => EmotionModifier.GetWorseWithNeed(p, NeedType.Toilet, AgeGroup.Child | AgeGroup.Adult)));
		// Child | Adult combines two AgeGroup flags, and HasAnyFlags matches a person in either
		// group. A person whose age has neither flag gets (null, 0); babies are covered by the
		// Baby variants further down.
		Register(new EmotionModifier("VeryLonely", TextureHandler.UiTexture[12, 11], EmotionType.Sad, p => EmotionModifier.GetWorseWithNeed(p, NeedType.Social, AgeGroup.Child | AgeGroup.Adult)));

		Register(new EmotionModifier("VeryBored", TextureHandler.UiTexture[13, 11], EmotionType.Bored, p => EmotionModifier.GetWorseWithNeed(p, NeedType.Entertainment, AgeGroup.Child | AgeGroup.Adult)));
		// IfHasPersonality truncates the double toward zero. With no memory of a Logical skill
		// use, ?? TimeSpan.Zero makes the value 0 - 2 = -2. With 2.9 days since the last use the
		// value is 0.9, truncated to 0. The amount first turns positive at 3 days (3 - 2 = 1) and
		// then rises by one per further day.
		Register(new EmotionModifier("NoLogicalActivities", TextureHandler.UiTexture[4, 14], EmotionType.Sad, p => EmotionModifier.IfHasPersonality(p, PersonalityType.Thinker, () => (p.GetTimeSinceMemory<Memory>(MemoryType.UsedSkillCategory[SkillCategory.Logical]) ?? TimeSpan.Zero).TotalDays - 2)));
		// Same pattern with a one-day offset: 1.5 days since the last social action gives (int)0.5
		// = 0, and the amount first reaches 1 at 2 days.
		Register(new EmotionModifier("ExtrovertedUnderstimulated", TextureHandler.UiTexture[14, 13], EmotionType.Sad, p => EmotionModifier.IfHasPersonality(p, PersonalityType.Extroverted, () => (p.GetTimeSinceMemory<Memory>(MemoryType.SocialAction) ?? TimeSpan.Zero).TotalDays - 1)));

		// Yields 1 for an ambitious person with an empty Jobs collection and 0 once any job
		// exists; a person without Ambitious gets (null, 0).
		Register(new EmotionModifier("Jobless", TextureHandler.UiTexture[10, 13], EmotionType.Uneasy, p => EmotionModifier.IfHasPersonality(p, PersonalityType.Ambitious, () => p.Jobs.Count > 0 ? 0 : 1)));
		// Uses a fourteen-day offset on the time since a promotion or raise memory, so 15.2 days
		// gives (int)1.2 = 1. The ! only silences the nullable warning on
		// MemoryType.PromotionOrRaise and does not change the value.
		Register(new EmotionModifier("NoPromotion", TextureHandler.UiTexture[10, 13], EmotionType.Sad, p => EmotionModifier.IfHasPersonality(p, PersonalityType.Ambitious, () => (p.GetTimeSinceMemory<Memory>(MemoryType.PromotionOrRaise!) ?? TimeSpan.Zero).TotalDays - 14)));
		// Same as NoLogicalActivities, but counts from the last Creative skill use; the amount is
		// positive from 3 days on.
		Register(new EmotionModifier("NotEnoughCreative", TextureHandler.UiTexture[15, 13], EmotionType.Sad, p => EmotionModifier.IfHasPersonality(p, PersonalityType.Creative, () => (p.GetTimeSinceMemory<Memory>(MemoryType.UsedSkillCategory[SkillCategory.Creative]) ?? TimeSpan.Zero).TotalDays - 2)));

		// Rooms rated 5 or higher give 2. A rating strictly between -5 and 5 triggers neither this
		// modifier nor UglySurroundings.
		Register(new EmotionModifier("NicelyDecorated", TextureHandler.UiTexture[15, 11], EmotionType.Happy, p => p.Age >= AgeGroup.Child && p.CurrentRoomDecorativeRating >= 5 ? 2 : 0));
		// Ugly surroundings weigh more (6) than nice ones (2), and both apply only to Child and
		// older.
		Register(new EmotionModifier("UglySurroundings", TextureHandler.UiTexture[0, 13], EmotionType.Uncomfortable, p => p.Age >= AgeGroup.Child && p.CurrentRoomDecorativeRating <= -5 ? 6 : 0));
		// Builds the tuple itself instead of using IfHasPersonality, which lets it add a second
		// requirement: at least one relationship whose Genealogy is not Unrelated. Hours are
		// truncated to int before 12 is subtracted, so 20.7 hours gives 20 - 12 = 8. With no
		// FamilySocial memory, ?.TotalHours is null, ?? 0 applies, and the amount is -12. Without
		// the personality or any relatives it returns (null, 0).
		Register(new EmotionModifier("TooLongAwayFromFamily", TextureHandler.UiTexture[11, 15], EmotionType.Sad, p => p.HasPersonality(PersonalityType.FamilyFocused) && p.Relationships.Any(r => r.Genealogy != GenealogyType.Unrelated) ? (PersonalityType.FamilyFocused, (int) (p.GetTimeSinceMemory<Memory>(MemoryType.FamilySocial)?.TotalHours ?? 0) - 12) : (null, 0)));
		// Comparing a nullable TimeSpan with <= gives false when there is no FamilySocial memory,
		// so having no memory yields 0, not 4. Within two hours of such a memory it yields 4.
		Register(new EmotionModifier("WithFamily", TextureHandler.UiTexture[11, 15], EmotionType.Happy, p => EmotionModifier.IfHasPersonality(p, PersonalityType.FamilyFocused, () => p.GetTimeSinceMemory<Memory>(MemoryType.FamilySocial) <= TimeSpan.FromHours(2) ? 4 : 0)));
		// Always reports HatesChildren as the source, even when the amount is 0. The range of 8
		// applies only outside rooms; inside a room, IsObjectAround scans the whole current room.
		// A match needs another person whose WornLayers is not None and whose age is Child or
		// younger.
		Register(new EmotionModifier("HasToBeAroundChildren", TextureHandler.UiTexture[12, 10], EmotionType.Angry, p => (PersonalityType.HatesChildren, p.HasPersonality(PersonalityType.HatesChildren) && EmotionModifier.IsObjectAround<Person>(p, 8, o => o.WornLayers != ClothesLayer.None && o.Age <= AgeGroup.Child) ? 4 : 0)));
		// CalmingLighting and ScaryLighting look for the same kind of light: enabled, not
		// electrical and flickering. They split on age, with Child or older getting Relaxed 3 and
		// anyone younger getting Uneasy 2, so a person gets at most one of the two.
		Register(new EmotionModifier("CalmingLighting", TextureHandler.UiTexture[5, 15], EmotionType.Relaxed, p => p.Age >= AgeGroup.Child && EmotionModifier.IsObjectAround<LightFurniture>(p, 5, f => !f.IsDisabled && !f.LightSettings.IsElectrical && f.LightSettings.Flickers) ? 3 : 0));
		Register(new EmotionModifier("ScaryLighting", TextureHandler.UiTexture[5, 15], EmotionType.Uneasy, p => p.Age < AgeGroup.Child && EmotionModifier.IsObjectAround<LightFurniture>(p, 5, f => !f.IsDisabled && !f.LightSettings.IsElectrical && f.LightSettings.Flickers) ? 2 : 0));
		// Uses an eight-hour offset on the time since being outside: 10.5 hours gives (int)2.5 =
		// 2. With no WasOutside memory the amount is -8.
		Register(new EmotionModifier("OutdoorsyInsideTooMuch", TextureHandler.UiTexture[3, 15], EmotionType.Uncomfortable, p => EmotionModifier.IfHasPersonality(p, PersonalityType.Outdoorsy, () => (p.GetTimeSinceMemory<Memory>(MemoryType.WasOutside) ?? TimeSpan.Zero).TotalHours - 8)));
		// A null CurrentRoom is the only test, so any spot outside a room counts, whatever lot it
		// is on.
		Register(new EmotionModifier("OutdoorsyOutside", TextureHandler.UiTexture[10, 10], EmotionType.Happy, p => EmotionModifier.IfHasPersonality(p, PersonalityType.Outdoorsy, () => p.CurrentRoom == null ? 1 : 0)));
		// When CurrentLot is null, ?. gives null, which never equals LotType.Park, so the amount
		// is 0.
		Register(new EmotionModifier("OutdoorsyAtPark", TextureHandler.UiTexture[10, 10], EmotionType.Creative, p => EmotionModifier.IfHasPersonality(p, PersonalityType.Outdoorsy, () => p.CurrentLot?.Type == LotType.Park ? 2 : 0)));
		// GetTimeSinceMemory is given two memory types, computer use and working the Programmer
		// job. Its result is offset by 8 hours, so 9 hours gives 1, and a null result becomes zero
		// hours and an amount of -8.
		Register(new EmotionModifier("TechieWithdrawal", TextureHandler.UiTexture[1, 15], EmotionType.Sad, p => EmotionModifier.IfHasPersonality(p, PersonalityType.Techie, () => (p.GetTimeSinceMemory<Memory>(MemoryType.UsedFurniture[ObjectCategory.Computer], MemoryType.WorkedAtJob[JobType.Programmer]) ?? TimeSpan.Zero).TotalHours - 8)));
		// Uses the same two memory types as TechieWithdrawal. A null result is also read as zero
		// hours, which satisfies <= 1, so this yields 3 both within an hour of such a memory and
		// when no such memory exists.
		Register(new EmotionModifier("TechieFocused", TextureHandler.UiTexture[9, 10], EmotionType.Focused, p => EmotionModifier.IfHasPersonality(p, PersonalityType.Techie, () => (p.GetTimeSinceMemory<Memory>(MemoryType.UsedFurniture[ObjectCategory.Computer], MemoryType.WorkedAtJob[JobType.Programmer]) ?? TimeSpan.Zero).TotalHours <= 1 ? 3 : 0)));
		// Looks for broken furniture whose type has an ElectricityRating above 0, within range 5
		// outside or anywhere in the person's room.
		Register(new EmotionModifier("TechieBrokenObjectNear", TextureHandler.UiTexture[1, 15], EmotionType.Uneasy, p => EmotionModifier.IfHasPersonality(p, PersonalityType.Techie, () => EmotionModifier.IsObjectAround<BreakableFurniture>(p, 5, f => f.Broken && f.Type.Settings.ElectricityRating > 0) ? 4 : 0)));

		// Other
		Register(new EmotionModifier("PerfectPainting", TextureHandler.UiTexture[17, 10], EmotionType.Creative, p => p.Age >= AgeGroup.Child && EmotionModifier.IsObjectAround<Painting>(p, 5, f => f.EmitsCreativeEmotion) ? 4 : 0));
		// Unlike PerfectPainting, there is no age test, so a person of any age near
		// BottledSunlight furniture gets 2.
		Register(new EmotionModifier("SunlightAura", TextureHandler.UiTexture[17, 15], EmotionType.Energetic, p => EmotionModifier.IsObjectAround<Furniture>(p, 5, f => f.Type == FurnitureType.BottledSunlight) ? 2 : 0));

		// Baby
		Register(new EmotionModifier("DirtyDiaperClose", TextureHandler.UiTexture[1, 11], EmotionType.Uncomfortable, p => p.Age >= AgeGroup.Child && EmotionModifier.IsObjectAround<Person>(p, 5, o => o.DiaperDirty) ? 4 : 0));
		// Checks the person's own DiaperDirty flag with no age test, whereas DirtyDiaperClose
		// above looks at others and needs Child or older.
		Register(new EmotionModifier("DiaperDirty", TextureHandler.UiTexture[1, 11], EmotionType.Sad, p => p.DiaperDirty ? 3 : 0));

		// The source is always AfraidOfStrangers. A clothed nearby person (WornLayers not None)
		// counts when no relationship exists, or when they are outside the household and the
		// absolute value of FriendPercentage is under 0.2. Example: a non-household person at
		// -0.15 counts, one at 0.3 does not, and a household member with any relationship never
		// counts. The outdoor range is 10.
		Register(new EmotionModifier("AfraidOfStrangers", TextureHandler.UiTexture[22, 9], EmotionType.Uneasy, p => (PersonalityType.AfraidOfStrangers, p.HasPersonality(PersonalityType.AfraidOfStrangers) && EmotionModifier.IsObjectAround<Person>(p, 10, o => o.WornLayers != ClothesLayer.None && (p.GetRelationship(o, false) is not { } r || (p.Household != o.Household && Math.Abs(r.FriendPercentage) < 0.2f))) ? 5 : 0)));
		// Needs only a relationship with FriendPercentage of 0.25 or more and has no household
		// test; the outdoor range is 5, half that of AfraidOfStrangers. A known non-household
		// person between 0.2 and 0.25 triggers neither modifier.
		Register(new EmotionModifier("AfraidOfStrangersHome", TextureHandler.UiTexture[22, 9], EmotionType.Relaxed, p => (PersonalityType.AfraidOfStrangers, p.HasPersonality(PersonalityType.AfraidOfStrangers) && EmotionModifier.IsObjectAround<Person>(p, 5, o => { return o.WornLayers != ClothesLayer.None && (p.GetRelationship(o, false) is { } r && r.FriendPercentage >= 0.25f); }) ? 3 : 0)));
		// The Baby variants pass AgeGroup.Baby with their own thresholds. With energy's threshold
		// of 0.4, energy at 0.1 gives ceil((1 - 0.25) * 15) = 12.
		Register(new EmotionModifier("VeryTiredBaby", TextureHandler.UiTexture[4, 11], EmotionType.Angry, p => EmotionModifier.GetWorseWithNeed(p, NeedType.Energy, AgeGroup.Baby, 0.4f)));

		Register(new EmotionModifier("VeryHungryBaby", TextureHandler.UiTexture[5, 11], EmotionType.Angry, p => EmotionModifier.GetWorseWithNeed(p, NeedType.Hunger, AgeGroup.Baby, 0.4f)));
		// Baby hygiene uses 0.2, so it starts only at that percentage; at 0.05 the amount is
		// ceil(0.75 * 15) = 12.
		Register(new EmotionModifier("VeryDirtyBaby", TextureHandler.UiTexture[6, 11], EmotionType.Sad, p => EmotionModifier.GetWorseWithNeed(p, NeedType.Hygiene, AgeGroup.Baby, 0.2f)));
		Register(new EmotionModifier("NeedsToiletBaby", TextureHandler.UiTexture[7, 11], EmotionType.Uncomfortable, p => EmotionModifier.GetWorseWithNeed(p, NeedType.Toilet, AgeGroup.Baby, 0.35f)));
		// Social and Entertainment for babies use 0.5, the highest threshold in this constructor,
		// so they start as soon as the percentage drops to 0.5.
		Register(new EmotionModifier("VeryLonelyBaby", TextureHandler.UiTexture[12, 11], EmotionType.Sad, p => EmotionModifier.GetWorseWithNeed(p, NeedType.Social, AgeGroup.Baby, 0.5f)));
		Register(new EmotionModifier("VeryBoredBaby", TextureHandler.UiTexture[13, 11], EmotionType.Angry, p => EmotionModifier.GetWorseWithNeed(p, NeedType.Entertainment, AgeGroup.Baby, 0.5f)));

		// Pregnancy
		Register(new EmotionModifier("PregnancyEarlyStage", TextureHandler.UiTexture[17, 3], EmotionType.Happy, p => p.IsPregnant && p.GetMemories<Memory>(MemoryType.FoundOutPregnancy).Any() && p.PregnancyHoursRemaining > p.LifeSpan.GetPregnancyHours() * 0.65f ? 1 : 0));
		// Splits at 65 percent of LifeSpan.GetPregnancyHours. With 100 total hours,
		// PregnancyEarlyStage holds while more than 65 remain, and this modifier applies from 65
		// down. Only the early stage also needs a FoundOutPregnancy memory, so this modifier
		// applies below the split whether or not that memory exists.
		Register(new EmotionModifier("PregnancyLateStage", TextureHandler.UiTexture[17, 3], EmotionType.Uncomfortable, p => p.IsPregnant && p.PregnancyHoursRemaining <= p.LifeSpan.GetPregnancyHours() * 0.65f ? 1 : 0));
		// Overlaps the late stage: with 4 or fewer hours remaining, both this modifier (amount 3)
		// and PregnancyLateStage (amount 1) apply.
		Register(new EmotionModifier("PregnancyAlmostLabor", TextureHandler.UiTexture[17, 3], EmotionType.Uneasy, p => p.IsPregnant && p.PregnancyHoursRemaining <= 4 ? 3 : 0));

		// The condition comes from FollowAdultAction.GetEmotionStrength, called once here: with
		// false for the positive modifier and with true for the negative one below. Its return
		// type decides which constructor overload is used.
		Register(new EmotionModifier("FollowAdultPositive", TextureHandler.UiTexture[17, 3], EmotionType.Relaxed, FollowAdultAction.GetEmotionStrength(false)));
		Register(new EmotionModifier("FollowAdultNegative", TextureHandler.UiTexture[18, 3], EmotionType.Uneasy, FollowAdultAction.GetEmotionStrength(true)));
	}
}
