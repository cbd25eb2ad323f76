using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using DynamicEnums;
using TinyLife.Emotions;
using TinyLife.Goals;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Utilities;
using TinyLife.World;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MLEM.Data.Json;
using MLEM.Extensions;
using MLEM.Misc;
using MLEM.Textures;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TinyLife.Actions;

public partial class ActionType : IEmotionSource
{
	/// <summary>
	/// Every Register call writes into this dictionary, so it must be declared before any of the
	/// static action fields; C# runs static field initializers in the order they appear in the
	/// file, and if this came later it would still be null when the first registration runs.
	/// </summary>
	private static readonly Dictionary<string, ActionType> PrivateTypes = new();
	/// <summary>
	/// Read-only view over PrivateTypes rather than a copy, so any type registered later shows up
	/// here too. Outside code can look types up but cannot add to or remove from the catalogue
	/// through this view.
	/// </summary>
	public static readonly IReadOnlyDictionary<string, ActionType> Types = new ReadOnlyDictionary<string, ActionType>(ActionType.PrivateTypes);

	/// <summary>
	/// The debug entries use the same registry as the gameplay actions. Their context decides what
	/// they can be used on: DebugTeleport targets the ground, and DebugDie targets other people as
	/// well as oneself.
	/// </summary>
	public static readonly ActionType DebugTeleport = ActionType.Register(DebugAction.Create("DebugTeleport", ObjectCategory.Ground, typeof(DebugAction.Teleport)));
	public static readonly ActionType DebugDie = ActionType.Register(DebugAction.Create("DebugDie", ObjectCategory.People | ObjectCategory.Self, typeof(DebugAction.Die)));
	public static readonly ActionType DebugAddToHousehold = ActionType.Register(DebugAction.Create("DebugAddToHousehold", ObjectCategory.People, typeof(DebugAction.AddToHousehold), ActionType.HasSpaceInHousehold));
	/// <summary>
	/// ~ObjectCategory.Ground means every category except ground. The extra check also requires the
	/// target to have a Repairable component, so objects that can never break do not offer the
	/// toggle.
	/// </summary>
	public static readonly ActionType DebugToggleBroken = ActionType.Register(DebugAction.Create("DebugToggleBroken", ~ObjectCategory.Ground, typeof(DebugAction.ToggleBroken), (a, _, o) => o.MapObject?.GetComponent<Repairable>() != null));
	/// <summary>
	/// This entry is offered only when the target map object implements ICleanable.
	/// </summary>
	public static readonly ActionType DebugToggleDirty = ActionType.Register(DebugAction.Create("DebugToggleDirty", ~ObjectCategory.Ground, typeof(DebugAction.ToggleDirty), (a, _, o) => o.MapObject is ICleanable));

	/// <summary>
	/// PassOut, PeeSelf and Starve have ObjectCategory.Nothing as context, no CanExecute and no AI
	/// settings. They cannot be picked from an object and are not chosen through passive priority.
	/// </summary>
	public static readonly ActionType PassOut = ActionType.Register(new TypeSettings("PassOut", ObjectCategory.Nothing, typeof(PassOutAction)));
	public static readonly ActionType PeeSelf = ActionType.Register(new TypeSettings("PeeSelf", ObjectCategory.Nothing, typeof(PeeSelfAction)));
	public static readonly ActionType Starve = ActionType.Register(new TypeSettings("Starve", ObjectCategory.Nothing, typeof(StarveAction)));

	/// <summary>
	/// The urgency-scaled priority is 2.2 when the lot has PaidToBeAway set and 1.35 otherwise.
	/// With urgency 0.5 that works out to 1.1 against 0.675.
	/// </summary>
	public static readonly ActionType BeAwayFromLotEmployment = ActionType.Register(new("BeAwayFromLotEmployment", ObjectCategory.Nothing, typeof(BeAwayFromLotEmploymentAction))
	{
		CanExecute = (a, p, o) => p.LotComponent.Occupation != null ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		Ai =
		{
			PassivePriority = p => (p.LotComponent.Needs.PaidToBeAway ? 2.2f : 1.35f) * (float)GetUrgency(p),
			CanDoRandomly = true,
			SolvedNeeds = NeedType.Types.ToArray()
		}
	});
	public static readonly ActionType VisitLotEmploymentLocation = ActionType.Register(new("VisitLotEmploymentLocation", ObjectCategory.Nothing, typeof(VisitLotEmploymentLocationAction)));

	/// <summary>
	/// The property pattern requires Occupation and its Type to be non-null and the profession to
	/// be Mail. A null anywhere in that chain simply fails the match rather than throwing.
	/// </summary>
	public static readonly ActionType DeliverMail = ActionType.Register(new("DeliverMail", ObjectCategory.Nothing, typeof(DeliverMailAction))
	{
		CanExecute = (a, p, o) => p.LotComponent.Occupation is { Type: { Type: LotType.ProfessionType.Mail } },
		Ai = { PassivePriority = p => p.LotComponent.Needs.Work * (float)GetUrgency(p) }
	});

	public static readonly ActionType DeliverNewspaper = ActionType.Register(new("DeliverNewspaper", ObjectCategory.Nothing, typeof(DeliverNewspaperAction))
	{
		CanExecute = (a, p, o) => p.LotComponent.Occupation is { Type: { Type: LotType.ProfessionType.Newspaper } },
		Ai = { PassivePriority = p => p.LotComponent.Needs.Work * (float)GetUrgency(p) }
	});

	public static readonly ActionType Die = ActionType.Register(new("Die", ObjectCategory.Nothing, typeof(DieAction)));
	public static readonly ActionType CollectTrash = ActionType.Register(new("CollectTrash", ObjectCategory.Nothing, typeof(CollectTrashAction))
	{
		CanExecute = (a, p, o) => p.LotComponent.Occupation is { Type: { TrashRoutes: "LocalLot" } },
		Ai = { PassivePriority = p => p.LotComponent.Needs.Work * (float)GetUrgency(p) }
	});

	/// <summary>
	/// This is the counterpart of BeAwayFromLotEmployment: it is open only to characters with no
	/// lot occupation.
	/// </summary>
	public static readonly ActionType VisitorGoHome = ActionType.Register(new ActionType.TypeSettings("VisitorGoHome", ObjectCategory.Nothing, typeof(VisitorGoHomeAction))
	{
		CanExecute = (a, p, o) => p.LotComponent.Occupation == null ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		Ai =
		{
			CanDoRandomly = true,
			SolvedNeeds = NeedType.Types.ToArray(),
			PassivePriority = GoHomeAction.GetPassivePriority,
		}
	});

	public static readonly ActionType GetFoodSomewhereElse = ActionType.Register(new("GetFoodSomewhereElse", ObjectCategory.Nothing, typeof(GetFoodSomewhereElseAction)));

	public static readonly ActionType LotEmploymentIdle = ActionType.Register(new("LotEmploymentIdle", ObjectCategory.Nothing, typeof(LotEmploymentIdleAction))
	{
		Ai = { PassivePriority = p => (float)GetUrgency(p) }
	});

	public static readonly ActionType PrepareOrder = ActionType.Register(new("PrepareOrder", ObjectCategory.Nothing, typeof(PrepareOrderAction)));
	public static readonly ActionType WaitForOrder = ActionType.Register(new("WaitForOrder", ObjectCategory.Nothing, typeof(WaitForOrderAction)));
	public static readonly ActionType GetFoodFromDisplayCase = ActionType.Register(new("GetFoodFromDisplayCase", ObjectCategory.Nothing, typeof(GetFoodFromDisplayCaseAction)));

	/// <summary>
	/// ~AgeGroup.Empty is every age flag set, so no age restriction applies. The same idiom appears
	/// throughout this file.
	/// </summary>
	public static readonly ActionType AgeUp = ActionType.Register(new("AgeUp", ObjectCategory.Nothing, typeof(AgeUpAction)) { RequiredAges = ~AgeGroup.Empty });
	public static readonly ActionType CelebrateBirthday = ActionType.Register(new("CelebrateBirthday", ObjectCategory.Nothing, typeof(CelebrateBirthdayAction)));

	public static readonly ActionType WaitForInviteIn = ActionType.Register(new("WaitForInviteIn", ObjectCategory.Nothing, typeof(WaitForInviteInAction)));
	public static readonly ActionType HelpWithTraining = ActionType.Register(new("HelpWithTraining", ObjectCategory.Nothing, typeof(HelpWithTrainingAction))
	{
		CanExecute = (a, p, o) => o is PersonObjectProvider po && LotType.Types["FamilyTrainingCenter"].FindById(pId => po.People.TryFind(pId) == p) != null ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		Ai = { PassivePriority = p => LotType.Types["FamilyTrainingCenter"].FindById(pId => p.LotComponent.Map.World.Persons.TryFind(pId) == p) != null ? 0.3f : 0.001f }
	});

	/// <summary>
	/// The texture is a UI atlas cell looked up by grid coordinate. VisitLot uses the same cell.
	/// </summary>
	public static readonly ActionType GoHere = ActionType.Register(new("GoHere", ObjectCategory.Ground, typeof(GoHereAction)) { Texture = TextureHandler.UiTexture[new(0, 2)], RequiredAges = ~AgeGroup.Empty });
	public static readonly ActionType Sit = ActionType.Register(new("Sit", ObjectCategory.Chair | ObjectCategory.BabySittable, typeof(SitAction))
	{
		Ai = { CanDoRandomly = true, PassivePriority = SitAction.GetPassivePriority },
		CanExecute = (a, p, t) => t.MapObject is Chair c && c.IsOccupied ? CanExecuteResult.Occupied : CanExecuteResult.Yes,
		RequiredAges = ~AgeGroup.Empty
	});
	public static readonly ActionType SitToilet = ActionType.Register(new("SitToilet", ObjectCategory.Toilet, typeof(SitToiletAction))
	{
		Ai = { SolvedNeeds = new[] { NeedType.Toilet }, PassivePriority = p => p.Needs[NeedType.Toilet].Value <= MathHelper.Clamp(2048 - p.Aspirations.Hygiene * 64, 512, 1536) ? 1 : 0.001f },
		CanExecute = ActionType.IsEmptyHanded
	});
	public static readonly ActionType Sleep = ActionType.Register(new("Sleep", ObjectCategory.SingleBed | ObjectCategory.DoubleBed, typeof(SleepAction))
	{
		IsInappropriateElsewhere = a => a.GetSpentTime() < ActionInfo.MinuteToSpentSeconds(30) && a.SharedData.Get("InvalidLocationTime", TimeSpan.Zero).TotalMinutes < 10,
		Ai = { SolvedNeeds = new[] { NeedType.Energy }, PassivePriority = SleepAction.GetPassivePriority },
		CanExecute = SleepAction.CanExecute
	});
	public static readonly ActionType TakeShower = ActionType.Register(new("TakeShower", ObjectCategory.Shower, typeof(ShowerAction))
	{
		IsInappropriateElsewhere = a => a.GetSpentTime() < ActionInfo.MinuteToSpentSeconds(30) && a.SharedData.Get("InvalidLocationTime", TimeSpan.Zero).TotalMinutes < 10,
		CanExecute = ActionType.IsEmptyHanded,
		Ai = { SolvedNeeds = new[] { NeedType.Hygiene }, PassivePriority = p => p.Needs[NeedType.Hygiene].Value <= 2048 - p.Aspirations.Hygiene * 128 ? 1 : 0.001f }
	});

	public static readonly ActionType GetIngredientsSingle = ActionType.Register(GetIngredientsAction.Create("GetIngredientsSingle", 1, SkillType.Cooking, p => p.Needs[NeedType.Hunger].Urgency));
	/// <summary>
	/// The priority falls by 2 for each hour counted by IngredientBuyCount. At 1 hour it is 8; at 5
	/// hours it is 0; beyond that it goes negative. When hunger is above 1024 it drops to 0.0001.
	/// GetBakingIngredients uses the same formula.
	/// </summary>
	public static readonly ActionType GetIngredientsFamily = ActionType.Register(GetIngredientsAction.Create("GetIngredientsFamily", 5, SkillType.Cooking, p => p.Needs[NeedType.Hunger].Value <= 1024 ? (5 - p.LotComponent.IngredientBuyCount.ElapsedHours) * 2 : 0.0001f));
	public static readonly ActionType GetBakingIngredients = ActionType.Register(GetIngredientsAction.Create("GetBakingIngredients", 8, SkillType.Baking, p => p.Needs[NeedType.Hunger].Value <= 1024 ? (5 - p.LotComponent.IngredientBuyCount.ElapsedHours) * 2 : 0.0001f));

	/// <summary>
	/// Every category except people and self.
	/// </summary>
	public static readonly ActionType PutDown = ActionType.Register(new TypeSettings("PutDown", ~(ObjectCategory.People | ObjectCategory.Self), typeof(PutDownAction))
	{
		Ai = { CanDoRandomly = true, PassivePriority = p => 1.2f * (1f - p.PathableSurroundingsCache.InverseSurroundingsCoziness) * (float)GetUrgency(p) },
		CanExecute = CanPlaceHeldItem,
		IgnoreObjectConditions = t => !t.Item4,
		RequiredAges = ~AgeGroup.Empty
	});

	public static readonly ActionType PrepareFood = ActionType.Register(new("PrepareFood", ObjectCategory.CounterObject | ObjectCategory.Counter, typeof(PrepareFoodAction))
	{
		Ai = { SolvedNeeds = new[] { NeedType.Hunger }, PassivePriority = p => p.Needs[NeedType.Hunger].Value <= 2048 - p.LotComponent.CapabilityComponent.PrepareFoodSpeed() * 128 ? MathHelper.Clamp(1f - p.Needs[NeedType.Hunger].Value / 2048f, 0.1f, 1) * p.LotComponent.CapabilityComponent.PrepareFoodSpeed(0.7f) : 0.001f },
		CanExecute = (a, p, o) => PrepareFoodAction.CanExecute(a, p, o),
		GetDisplayName = (n, a) => SharedStrings.Action[n.Replace("{Food}", a.Action.Data.Food.InternalName, StringComparison.Ordinal)],
		RequiredAges = AgeGroup.Adult
	});

	public static readonly ActionType CookFood = ActionType.Register(new("CookFood", ObjectCategory.CounterObject | ObjectCategory.Stove, typeof(CookFoodAction))
	{
		Ai = { SolvedNeeds = new[] { NeedType.Hunger }, PassivePriority = p => p.Needs[NeedType.Hunger].Value <= 2048 - p.LotComponent.CapabilityComponent.CookFoodSpeed() * 64 ? MathHelper.Clamp(1f - p.Needs[NeedType.Hunger].Value / 2048f, 0.1f, 1) * p.LotComponent.CapabilityComponent.CookFoodSpeed(0.2f) : 0.001f },
		CanExecute = (a, p, o) => CookFoodAction.CanExecute(a, p, o, 3),
		GetDisplayName = (n, a) => SharedStrings.Action[n.Replace("{Food}", a.Action.Data.Food.InternalName, StringComparison.Ordinal)],
		RequiredAges = AgeGroup.Adult
	});

	public static readonly ActionType BakeFood = ActionType.Register(new("BakeFood", ObjectCategory.CounterObject | ObjectCategory.Oven, typeof(BakeFoodAction))
	{
		Ai = { SolvedNeeds = new[] { NeedType.Hunger }, PassivePriority = p => p.Needs[NeedType.Hunger].Value <= 2048 - p.LotComponent.CapabilityComponent.BakeFoodSpeed() * 256 ? MathHelper.Clamp(1f - p.Needs[NeedType.Hunger].Value / 2048f, 0.1f, 1) * p.LotComponent.CapabilityComponent.BakeFoodSpeed() * 0.85f : 0.001f },
		CanExecute = (a, p, o) => BakeFoodAction.CanExecute(a, p, o),
		GetDisplayName = (n, a) => SharedStrings.Action[n.Replace("{Food}", a.Action.Data.Food.InternalName, StringComparison.Ordinal)],
		RequiredAges = AgeGroup.Adult
	});

	public static readonly ActionType PickUp = ActionType.Register(new("PickUp", ObjectCategory.Holdable, typeof(PickUpAction))
	{
		CanExecute = (a, p, o) => o.MapObject is not Stacked && o.MapObject is not Rag || !(o.MapObject.Position != o.MapObject.StartLayer.ToMap(p.LotComponent.Map).GetNearestPoint(o.MapObject.Position, p.LotComponent.Map.TileSize)) ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		RequiredAges = ~AgeGroup.Empty
	});

	public static readonly ActionType Eat = ActionType.Register(new TypeSettings("Eat", ObjectCategory.SmallObject | ObjectCategory.Chair | ObjectCategory.BabySittable, typeof(EatAction))
	{
		Ai = { SolvedNeeds = new[] { NeedType.Hunger }, PassivePriority = p => p.Needs[NeedType.Hunger].Value <= (p.LotComponent.Equals(p.Map.GetPlayerLot()) ? 6000 : 2048) - p.Weight * 16 ? 1 * p.Story.Goals.GetPriorityMultiplier(Priority.NoKids) : 0.001f },
		CanExecute = (a, p, o) => o.MapObject is IEdible { IsEaten: false },
		GetDisplayName = (n, a) => SharedStrings.Action[n.Replace("{Food}", SharedStrings.Food[o => o == a.GetTargetMapObject()?.GetNameThingComponent()?.Name?.ToLowerInvariant(), ((ActionObjectProvider)a.TargetObjectProvider).InternalFakedObject!.Data.Type.Key.InternalName], StringComparison.Ordinal)],
		IconName = a => a.TargetObjectProvider is ActionObjectProvider aop ? "Food_" + aop.InternalFakedObject!.Data.Type.Key.InternalName : null,
		RequiredAges = ~AgeGroup.Empty
	});
	public static readonly ActionType GrabServing = ActionType.Register(new TypeSettings("GrabServing", ObjectCategory.SmallObject, typeof(GrabServingAction))
	{
		Ai = { SolvedNeeds = new[] { NeedType.Hunger }, PassivePriority = p => 0.75f },
		CanExecute = (a, p, o) => o.MapObject is IEdible { IsEaten: false },
		GetDisplayName = (n, a) => SharedStrings.Action[n.Replace("{Food}", a.Action.Data.Food == null ? "ERROR" : SharedStrings.Food[o => o == a.GetTargetMapObject()?.GetNameThingComponent()?.Name?.ToLowerInvariant(), (a.TargetObjectProvider.InternalFakedObject ?? ((ActionObjectProvider)a.TargetObjectProvider).InternalFakedObject)!.Data.Type.Key.InternalName], StringComparison.Ordinal)],
		IconName = a => a.TargetObjectProvider is ActionObjectProvider aop ? aop.InternalFakedObject!.Data.Type.Key.InternalName : null,
		RequiredAges = ~AgeGroup.Empty
	});
	public static readonly ActionType CallToMeal = ActionType.Register(new("CallToMeal", ObjectCategory.SmallObject, typeof(CallToMealAction))
	{
		CanExecute = (a, p, o) => o.MapObject is IEdible { IsEaten: false },
		RequiredAges = AgeGroup.Child | AgeGroup.Adult
	});

	public static readonly ActionType PlaySingleplayerGames = ActionType.Register(GamingAction.Create("PlaySingleplayerGames", 40, typeof(PlaySingleplayerGamesAction)));
	public static readonly ActionType PlayOnlineGames = ActionType.Register(GamingAction.Create("PlayOnlineGames", 30, typeof(PlayOnlineGamesAction), 2));
	/// <summary>
	/// The with expression copies PlayOnlineGames' settings and then layers on the invitation
	/// arguments: at most 3 invitees, and NoOneFree when none can be found.
	/// </summary>
	public static readonly ActionType PlayOnlineGamesWith = ActionType.Register(GamingAction.Create("PlayOnlineGamesWith", 30, typeof(PlayOnlineGamesAction), 2) with
	{
		PossibleArguments = ChatOnPhoneAction.GetPossibleArg(PlayOnlineGames),
		MaximumArguments = 3,
		NoValidArgumentsResult = CanExecuteResult.NoOneFree
	});
	public static readonly ActionType WatchWalkthroughs = ActionType.Register(GamingAction.Create("WatchWalkthroughs", 20, typeof(WatchWalkthroughsAction), 1, true));

	/// <summary>
	/// For the easy tournament the argument is fixed to false and for the advanced one to true. Any
	/// other action type that gets here receives the full set of options.
	/// </summary>
	public static readonly ActionType JoinEasyTournament = ActionType.Register(GamingAction.Create("JoinEasyTournament", 5, typeof(JoinTournamentAction), 3, true, (a, _) => a == ActionType.JoinEasyTournament ? new object[] { false } : ActionType.TournamentTypeOptions()));
	public static readonly ActionType JoinAdvancedTournament = ActionType.Register(GamingAction.Create("JoinAdvancedTournament", 10, typeof(JoinTournamentAction), 6, true, (a, _) => a == ActionType.JoinAdvancedTournament ? new object[] { true } : ActionType.TournamentTypeOptions()));

	public static readonly ActionType Chat = ActionType.Register(new TypeSettings("Social/Chat", ObjectCategory.Computer, typeof(ChatAction))
	{
		Ai = { SolvedNeeds = new[] { NeedType.Social }, PassivePriority = p => p.Needs[NeedType.Social].Value + p.Age.YoungerThan(AgeGroup.Teen).Then(900, 0) <= 1536 ? 1 : 0.001f, CanDoRandomly = true },
		CanExecute = ActionType.CanWorkAtDeskObject
	});
	public static readonly ActionType ChatWith = ActionType.Register(new TypeSettings("Social/ChatWith", ObjectCategory.Computer, typeof(ChatAction))
	{
		PossibleArguments = ChatAction.GetPossibleArguments,
		CanExecute = ActionType.CanWorkAtDeskObject,
	});

	public static readonly ActionType CleanDish = ActionType.Register(new TypeSettings("CleanDish", ObjectCategory.Cleanable | ObjectCategory.Sink, typeof(CleanDishAction))
	{
		Ai = { SolvedNeeds = new[] { NeedType.Hunger }, PassivePriority = p => p.LotComponent.DishCount <= 0.06f * p.LotComponent.Map.WalkableTiles ? 0.1f : 2f, CanDoRandomly = true },
		CanExecute = (a, p, o) => o.MapObject is Cleanable c && c.CleanedAmount >= 0.7f,
	});

	public static readonly ActionType ChangeOutfit = ActionType.Register(new("ChangeOutfit", ObjectCategory.Self | ObjectCategory.Mirror | ObjectCategory.Wardrobe, typeof(ChangeOutfitAction))
	{
		CanExecute = (a, p, o) => o.MapObject is ClothingContainer cc && ((ChangeOutfitAction.IModifier)a.Data.SubActionModifier).CheckClothing(a, p, cc.Outfits) != null ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		PossibleArguments = ChangeOutfitAction.GetPossibleArguments,
	});

	public static readonly ActionType EditOutfits = ActionType.Register(new("EditOutfits", ObjectCategory.Mirror | ObjectCategory.Wardrobe, typeof(EditOutfitsAction))
	{
		CanExecute = (a, p, o) => o.MapObject is ClothingContainer && !p.Map.World.RoomTypes.Any(rt => p.Map.RoomIntTypes.Any(e => rt.Color.PackedValue == e.Key)) ? CanExecuteResult.AdultOnly : CanExecuteResult.Yes,
	});

	public static readonly ActionType GoHome = ActionType.Register(new("GoHome", ObjectCategory.Self, typeof(GoHomeAction))
	{
		ConstructorArguments = GoHomeAction.CreateArgs,
		Texture = TextureHandler.UiTexture[new(2, 2)],
		CanExecute = (a, p, o) => p.LotComponent.Type != p.World.VisitingLot.Type ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		Ai = { CanDoRandomly = true, PassivePriority = GoHomeAction.GetPassivePriority },
		RequiredAges = ~AgeGroup.Empty
	});

	public static readonly ActionType VisitLot = ActionType.Register(new ActionType.TypeSettings("VisitLot", ObjectCategory.Ground | ObjectCategory.Self, typeof(VisitLotAction))
	{
		Texture = TextureHandler.UiTexture[new Point(0, 2)],
		CanExecute = (a, p, o) => CanExecuteResult.Yes,
		Ai = { SolvedNeeds = new[] { NeedType.Social }, PassivePriority = p => p.Needs[NeedType.Social].Value + p.Age.YoungerThan(AgeGroup.Teen).Then(900, 0) <= 1536 ? 0.8f : 0.001f, CanDoRandomly = true },
		GetDisplayName = (n, a) => SharedStrings.Action[n.Replace("{Lot}", (a.Action.Data.LotType as PremadeLotType)?.Name ?? SharedStrings.Lot.Household.CommunityLot)],
		IconName = a => a.Action.Data.LotType.Id
	});

	public static readonly ActionType Paint = ActionType.Register(new("Paint", ObjectCategory.Easel | ObjectCategory.WallHanging, typeof(PaintAction))
	{
		Ai = { PassivePriority = p => ((float)p.Needs[NeedType.Entertainment].TimeSinceSufficient.TotalHours + 1) * p.Skills.CreativityW, SolvedNeeds = new[] { NeedType.Entertainment }, CanDoRandomly = true },
		CanExecute = PaintAction.CanExecute,
		GetDisplayName = (n, a) => SharedStrings.Action[n.Replace("{Subject}", a.Action.Data.PaintSubject)],
		RequiredAges = ~AgeGroup.Child
	});

	public static readonly ActionType Sell = ActionType.Register(new("Sell", ~ObjectCategory.Ground, typeof(SellAction))
	{
		Ai = { PassivePriority = p => 1.5f * p.LotComponent.EcoActivities.MoneyDeficit, CanDoRandomly = true },
		CanExecute = SellAction.CanExecute,
		RequiredAges = AgeGroup.Adult
	});

	public static readonly ActionType PracticeSpeech = ActionType.Register(new("PracticeSpeech", ObjectCategory.Mirror, typeof(PracticeSpeechAction))
	{
		CanExecute = (a, p, o) => p.Traits.Speech == SpeechTrait.Stutter && !o.HasAnyFlag(ObjectCategory.ObstructsPlayerPath) ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		Ai = { CanDoRandomly = true, PassivePriority = p => p.Needs[NeedType.Entertainment].TimeSinceSufficient.Minutes > 60 ? 1.25f : 0.1f },
		RequiredAges = AgeGroup.Adult
	});

	public static readonly ActionType Read = ActionType.Register(new TypeSettings("Read", ObjectCategory.Bookshelf | ObjectCategory.SmallObject, typeof(ReadAction))
	{
		Ai = { SolvedNeeds = new[] { NeedType.Entertainment }, PassivePriority = ActionType.ReadBookPriority, CanDoRandomly = true },
		CanExecute = ActionType.IsEmptyHanded
	});

	public static readonly ActionType StudyBook = ActionType.Register(new TypeSettings("StudyBook", ObjectCategory.Bookshelf | ObjectCategory.SmallObject, typeof(StudyBookAction))
	{
		Ai = { CanDoRandomly = true },
		CanExecute = ActionType.IsEmptyHanded,
		RequiredJob = JobType.PrimarySchoolStudent
	});

	public static readonly ActionType PutAway = ActionType.Register(new("PutAway", ~ObjectCategory.Ground, typeof(PutAwayAction))
	{
		Ai = { PassivePriority = p => (2.2f - p.PathableSurroundingsCache.InverseSurroundingsCoziness) * (float)GetUrgency(p), CanDoRandomly = true },
		CanExecute = (a, p, o) => PutDownAction.CanPlaceHeldItem(o.MapObject),
		RequiredAges = ~AgeGroup.Empty
	});

	public static readonly ActionType PracticeJokes = ActionType.Register(new("PracticeJokes", ObjectCategory.Mirror, typeof(PracticeJokesAction))
	{
		CanExecute = (a, p, o) => ((p.Traits.Speech == SpeechTrait.Meme && !o.HasAnyFlag(ObjectCategory.ObstructsPlayerPath)) || SpecialOccasion.Halloween.IsOccuring()) ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		Ai = { CanDoRandomly = true, PassivePriority = p => p.Needs[NeedType.Entertainment].TimeSinceSufficient.Minutes > 60 ? 1.25f : 0.1f },
		RequiredAges = AgeGroup.Adult
	});

	public static readonly ActionType Work = ActionType.Register(new("Work", ObjectCategory.Self, typeof(WorkAction))
	{
		CanExecute = (a, p, o) => CanExecuteResult.Yes,
		Ai = { PassivePriority = p => p.Job?.GetHourlyEarnings() == 0 && p.Job.VacationDays <= 0 ? p.LotComponent.Needs.Work * (float)GetUrgency(p) : p.LotComponent.Needs.Work, CanDoAtAnyPoint = true, EnqueuePriority = true },
		GetDisplayName = (n, a) => SharedStrings.Action[SharedStrings.Action.TryGetValue(n + "_" + StringUtils.RemoveUnderscores(a.Action.Person.Job.Type.Name), out var ret) ? ret : n]
	});

	public static readonly ActionType GetJob = ActionType.Register(GetJobAction.Create("Job/GetJob", ObjectCategory.Computer, typeof(GetJobAction), ActionType.CanWorkAtDeskObject));
	/// <summary>
	/// Mail carriers are left out because the newspaper object is tied to their own route.
	/// </summary>
	public static readonly ActionType GetJobFromNewspaper = ActionType.Register(GetJobAction.Create("GetJobFromNewspaper", ObjectCategory.Newspaper, typeof(GetJobFromNewspaperAction), canExecute: (a, p, o) => p.Job?.Type.Type is not LotType.ProfessionType.Mail));

	public static readonly ActionType TakeVacationDay = ActionType.Register(new("Job/TakeVacationDay", ObjectCategory.Computer, typeof(TakeVacationDayAction))
	{
		CanExecute = (a, p, o) => p.Job != null && p.VacationDayCooldown == TimeSpan.Zero && !p.TimeManager.IsWeekend && p.Needs.AsList.Sum(n => 1f - n.Urgency) > 2 && p.Needs[NeedType.Energy].Urgency > 0.3f && p.Needs[NeedType.Hunger].Value >= 1024 && p.Needs.Bladder <= 512 && p.Mail.Any(m => m.IsFurnitureOrder == false) ? CanExecuteResult.Yes : CanExecuteResult.Invalid
	});

	public static readonly ActionType TakeParentalLeave = ActionType.Register(new("Job/TakeParentalLeave", ObjectCategory.Computer, typeof(TakeParentalLeaveAction))
	{
		CanExecute = (a, p, o) => p.Job is { IsOnParentalLeave: false } && p.VacationDayCooldown == TimeSpan.Zero && !p.TimeManager.IsWeekend && (p.Household.Count <= 0 || p.Household.AsList.Any(p => p.IsPlayer || p.LotComponent.Map == o.MapObject.Map)) && p.HomeLot.IsCurrentlyTheVisitingLot && p.Pregnancy?.IsPregnantForParentalLeave.Then(p.Pregnancy.PartnerId.HasValue && p.Household.Count <= 0) != true && p.LotComponent.ShouldBeShy ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		RequiredAges = AgeGroup.Adult
	});

	public static readonly ActionType QuitJob = ActionType.Register(new("Job/QuitJob", ObjectCategory.Computer, typeof(QuitJobAction))
	{
		CanExecute = (a, p, o) => p.Job != null ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
	});

	public static readonly ActionType MopPuddle = ActionType.Register(new TypeSettings("MopPuddle", ObjectCategory.NonColliding, typeof(MopPuddleAction))
	{
		CanExecute = (a, p, o) => o.MapObject is not Puddle { WaterAmount: > 10 } ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		Ai = { CanDoRandomly = true, PassivePriority = p => 0.75f }
	});

	public static readonly ActionType PracticeProgramming = ActionType.Register(new TypeSettings("Programming/PracticeProgramming", ObjectCategory.Computer, typeof(PracticeProgrammingAction))
	{
		CanExecute = (a, p, o) => o.MapObject is Project { WasStarted: false } or SharedProject { CurrentPerson: { } } ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		Ai = { CanDoRandomly = true, PassivePriority = p => p.Skills.Programming.Level <= 1 ? 2f : 1f },
		RequiredAges = AgeGroup.Adult
	});

	#region Project Actions
	public static readonly ActionType[] ModGame = Project.CreateActions(new(
				"Programming/Mods/ModGame",
				ObjectCategory.Computer,
				"Mod",
				typeof(ModGameAction))
		{
			ConstructedTypeScrap = typeof(ScrapModAction),
			CanExecute = (a, p, o) => o.MapObject is not (null or Project or ActionAlternative or SharedProject) || p.LotComponent.Map.WalkableTiles - p.LotComponent.Map.Objects.OfType<Project>().Sum(p => p is SharedProject sp ? sp.SkillPointsTarget / sp.PeopleEnabled : p.RequiredSkillPoints) >= 4 * 64 ? CanExecuteResult.Yes : CanExecuteResult.NoRoom,
			RequiredSkill = (SkillType.Programming, 3),
			RequiredAges = AgeGroup.Adult
		})
		.Select(ActionType.Register)
		.ToArray();
	public static readonly ActionType[] CreateApp = Project.CreateActions(new(
				"Programming/Apps/CreateApp",
				ObjectCategory.Computer,
				"App",
				typeof(CreateAppAction))
		{
			ConstructedTypeScrap = typeof(ScrapAppAction),
			CanExecute = (a, p, o) => o.MapObject is not (null or Project or ActionAlternative or SharedProject) || p.LotComponent.Map.WalkableTiles - p.LotComponent.Map.Objects.OfType<Project>().Sum(p => p is SharedProject sp ? sp.SkillPointsTarget / sp.PeopleEnabled : p.RequiredSkillPoints) >= 4 * 64 ? CanExecuteResult.Yes : CanExecuteResult.NoRoom,
			RequiredSkill = (SkillType.Programming, 7),
			RequiredAges = AgeGroup.Adult
		})
		.Select(ActionType.Register)
		.ToArray();
	public static readonly ActionType PublishApp = ActionType.Register(new TypeSettings("Programming/Apps/PublishApp", ObjectCategory.Computer, typeof(PublishAppAction))
	{
		CanExecute = (a, p, o) => o.MapObject is App { HasBeenPublished: false, IsCompleted: true } ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		RequiredSkill = (SkillType.Programming, 7),
		RequiredAges = AgeGroup.Adult,
		PossibleArguments = PublishAppAction.GetPossibleArguments
	});
	#endregion

	public static readonly ActionType HackSomeone = ActionType.Register(new TypeSettings("Programming/HackSomeone", ObjectCategory.Computer, typeof(HackSomeoneAction))
	{
		CanExecute = (a, p, o) => o.MapObject is Computer ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		RequiredSkill = (SkillType.Programming, 5),
		RequiredAges = AgeGroup.Adult
	});
	public static readonly ActionType ResearchProgrammingPatterns = ActionType.Register(new TypeSettings("Programming/ResearchProgrammingPatterns", ObjectCategory.Computer, typeof(ResearchProgrammingPatternsAction))
	{
		CanExecute = (a, p, o) => o.MapObject is Computer ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		RequiredSkill = (SkillType.Programming, 2),
		RequiredAges = AgeGroup.Adult
	});

	public static readonly ActionType[] WatchTv = DynamicEnums.EnumHelper.GetValues<WatchTvAction.Channel>().Select(c => ActionType.Register(new ActionType.TypeSettings("WatchTv/" + c.InternalName, ObjectCategory.Television, typeof(WatchTvAction))
	{
		PossibleArguments = WatchTvAction.GetPossibleArguments,
		ConstructorArguments = (a, d) => new object[] { c },
		GetDisplayName = WatchTvAction.GetDisplayName,
		RequiredAges = AgeGroup.Child | AgeGroup.Adult | AgeGroup.Elder
	})).ToArray();

	public static readonly ActionType Repair = ActionType.Register(new ActionType.TypeSettings("Repair", ~ObjectCategory.Ground, typeof(RepairAction))
	{
		Ai = { SolvedNeeds = new[] { NeedType.Hunger, NeedType.Toilet, NeedType.Hygiene }, PassivePriority = p => p.LotComponent.MapCleanupScore + p.LotComponent.MapRepairScore < 0.5f ? 0.1f : 2f, CanDoRandomly = true },
		CanExecute = (a, p, o) => CanExecuteResult.Yes,
		RequiredAges = AgeGroup.Adult,
		IgnoreObjectConditions = t => t.Item3 is Repairable { HeldItem: null } r && r.CurrentRepairProject is null or { MapObject: null },
	});

	public static readonly ActionType PayBills = ActionType.Register(new("PayBills", ObjectCategory.Mailbox, typeof(PayBillsAction))
	{
		CanExecute = (a, p, o) => p.LotComponent.EcoActivities.Bills.Any() ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		Ai = { PassivePriority = p => p.LotComponent.EcoActivities.Bills.Sum(b => b.Amount) > p.LotComponent.EcoActivities.Money ? 1 : 0, CanDoRandomly = true },
		GetDisplayName = (n, a) => SharedStrings.Action[n].Replace("{Amount}", ((PayBillsAction)a.Action).Amount.ToString()),
		RequiredAges = AgeGroup.Adult
	});

	public static readonly ActionType PracticeWriting = ActionType.Register(new("Writing/PracticeWriting", ObjectCategory.Computer, typeof(PracticeWritingAction))
	{
		CanExecute = (a, p, o) => o.MapObject is NovelWriting { WasStarted: false } ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		Ai = { PassivePriority = p => p.Skills.Writing.Level <= 1 ? 1.65f : p.Skills.Writing.Level <= 4 ? 1 : 0.7f, CanDoRandomly = true },
		RequiredAges = AgeGroup.Adult
	});

	public static readonly ActionType[] WriteBook = Project.CreateActions(new(
				"Writing/WriteBook",
				ObjectCategory.Computer,
				"Book",
				typeof(WriteBookAction))
		{
			ConstructedTypeScrap = typeof(ScrapBookAction),
			CanExecute = (a, p, o) => o.MapObject is not (null or Project or ActionAlternative) || p.LotComponent.Map.WalkableTiles - p.LotComponent.Map.Objects.OfType<Project>().Sum(p => p.RequiredSkillPoints) >= 4 * 64 ? CanExecuteResult.Yes : CanExecuteResult.NoRoom,
			RequiredSkill = (SkillType.Writing, 2),
			RequiredAges = AgeGroup.Adult
		})
		.Select(ActionType.Register)
		.ToArray();

	public static readonly ActionType SelfPublishBook = ActionType.Register(PublishBookAction.Create("Writing/SelfPublishBook", true));
	public static readonly ActionType HaveBookPublished = ActionType.Register(PublishBookAction.Create("Writing/HaveBookPublished", false));

	public static readonly ActionType LockDoor = ActionType.Register(new("LockDoor", ObjectCategory.Walls, typeof(LockDoorAction))
	{
		CanExecute = (a, p, o) => p.LotComponent.Type.LotArea is ConstrainedLotArea && o.MapObject is Wall ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		Texture = TextureHandler.UiTexture[new(4, 2)],
		RequiredAges = AgeGroup.Adult
	});

	public static readonly ActionType AdmireLgbtFlag = ActionType.Register(new("AdmireLgbtFlag", ObjectCategory.WallHanging, typeof(AdmireLgbtFlagAction))
	{
		CanExecute = (a, p, o) => StaticObjectData.TryFind(o.MapObject, o2 => o2.InternalName.Contains("Lgbt", StringComparison.Ordinal)) != null && p.SharedPersonality.QueerPositivity > 0 || p.Personality.Intro != PersonalityType.Unfriendly ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
	});

	public static readonly ActionType GetWater = ActionType.Register(new TypeSettings("GetWater", ObjectCategory.Sink, typeof(GetWaterAction))
	{
		CanExecute = ActionType.IsEmptyHanded,
		Ai = { SolvedNeeds = new[] { NeedType.Hunger }, PassivePriority = p => p.Needs[NeedType.Hunger].Value <= 2048 - p.LotComponent.CapabilityComponent.DrinkWaterNeedRestore() * 32 ? MathHelper.Clamp(1f - p.Needs[NeedType.Hunger].Value / 2048f, 0.1f, 1) * p.LotComponent.CapabilityComponent.DrinkWaterNeedRestore(0.4f) : 0.001f, CanDoRandomly = true }
	});
	public static readonly ActionType WashHands = ActionType.Register(new TypeSettings("WashHands", ObjectCategory.Sink, typeof(WashHandsAction))
	{
		CanExecute = ActionType.IsEmptyHanded,
		Ai = { SolvedNeeds = new[] { NeedType.Hygiene }, PassivePriority = p => p.Needs[NeedType.Hygiene].Value <= 2048 - p.LotComponent.CapabilityComponent.WashHandsNeedRestore() * 16 ? MathHelper.Clamp(1f - p.Needs[NeedType.Hygiene].Value / 2048f, 0.1f, 1) * p.LotComponent.CapabilityComponent.WashHandsNeedRestore() : 0.001f },
	});

	public static readonly ActionType ToggleLight = ActionType.Register(new("ToggleLight", ObjectCategory.Lamp, typeof(ToggleLightAction))
	{
		CanExecute = ActionType.IsEmptyHanded
	});
	public static readonly ActionType ToggleAllLights = ActionType.Register(new("ToggleAllLights", ObjectCategory.Lamp, typeof(ToggleAllLightsAction))
	{
		CanExecute = (a, p, o) => o.MapObject is Light && p.Map.Objects.OfType<Light>().Any(l => DateTimeUtils.IsNight != l.IsOn) ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		Ai = { PassivePriority = p => p.Personality.Conscientiousness.Value * 0.8f + DateTimeUtils.NightTime.Minutes, CanDoRandomly = true }
	});

	public static readonly ActionType GrillFood = ActionType.Register(new("GrillFood", ObjectCategory.Barbecue, typeof(GrillAction))
	{
		Ai = { SolvedNeeds = new[] { NeedType.Hunger }, PassivePriority = p => p.Needs[NeedType.Hunger].Value <= 2048 - p.Aspirations.Cooking * 64 ? 1 : 0.001f, CanDoRandomly = true },
		PossibleArguments = GrillAction.PossibleArguments,
		CanExecute = ActionType.IsEmptyHanded,
		RequiredAges = AgeGroup.Adult
	});

	public static readonly ActionType ThrowAway = ActionType.Register(new("ThrowAway", ObjectCategory.CanBeThrownAway | ObjectCategory.TrashCan, typeof(ThrowAwayAction))
	{
		Ai = { SolvedNeeds = new[] { NeedType.Hunger }, PassivePriority = p => 1.2f * (1f - p.PathableSurroundingsCache.InverseSurroundingsCoziness), CanDoRandomly = true },
		CanExecute = (a, p, o) => o.HeldItem?.MapObject != null ? CanExecuteResult.Yes : CanExecuteResult.Invalid
	});
	public static readonly ActionType Scrap = ActionType.Register(new("Scrap", ObjectCategory.CanBeScrapped | ObjectCategory.TrashCan, typeof(ScrapObjectAction))
	{
		CanExecute = (a, p, o) => CanExecuteResult.Yes
	});

	public static readonly ActionType CleanEverything = ActionType.Register(new("CleanEverything", ObjectCategory.Self | ObjectCategory.Ground, typeof(CleanEverythingAction))
	{
		RequiredSkill = (SkillType.Cleaning, 5),
		Texture = SkillType.Cleaning.Texture,
		CanExecute = ActionType.IsEmptyHanded,
		RequiredAges = AgeGroup.Adult
	});

	public static readonly ActionType Clean = ActionType.Register(new("Clean", ~ObjectCategory.Ground, typeof(CleanAction))
	{
		Ai = { PassivePriority = p => p.LotComponent.MapCleanupScore <= 0.45f ? 0.5f : 2f, CanDoRandomly = true },
		CanExecute = (a, p, o) => o.MapObject is ICleanable c && (!c.LastUsedSinceLastCleaned.IsZero || c.CleanedAmount <= 0.7f) ? CanExecuteResult.Yes : CanExecuteResult.NotCleanable,
		RequiredAges = AgeGroup.Adult
	});

	public static readonly ActionType Light = ActionType.Register(new("Light", ObjectCategory.FireLight, typeof(LightAction))
	{
		GetDisplayName = (n, a) => ((FireLight)a.TargetObjectProvider).IsOn ? SharedStrings.Action["PutOut"] : n,
		CanExecute = ActionType.IsEmptyHanded,
		Ai = { PassivePriority = p => 0.55f, CanDoRandomly = true },
		RequiredAges = AgeGroup.Adult
	});

	public static readonly ActionType DoHomework = ActionType.Register(new TypeSettings("DoHomework", ObjectCategory.Self, typeof(DoHomeworkAction))
	{
		CanExecute = (a, p, o) => p.Story.CurrentHomework > 0 ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		Ai = { CanDoRandomly = true, PassivePriority = p => (float)p.Needs[NeedType.Entertainment].TimeSinceSufficient.TotalHours + (Math.Abs(9 - p.TimeManager.Hour % 24) - 6) * -0.2f },
	});
	public static readonly ActionType PlayWithToy = ActionType.Register(new TypeSettings("PlayWithToy", ObjectCategory.ToyBox | ObjectCategory.SmallObject, typeof(PlayWithToyAction))
	{
		CanExecute = (a, p, o) => o.MapObject switch { Toybox toybox => toybox.Toy != null, PlayItem => o.MapObject.Map != p.LotComponent.Map, _ => false } ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		Ai = { SolvedNeeds = new[] { NeedType.Entertainment }, PassivePriority = p => (p.Age.OlderThanOrEqual(AgeGroup.Child) ? 0.02f : 1) * p.LotComponent.CapabilityComponent.PlayWithToyEntertainmentRestore() * (float)p.Needs[NeedType.Entertainment].ElapsedHours, CanDoRandomly = true },
		RequiredAges = ~AgeGroup.Adult
	});
	public static readonly ActionType CookChildFood = ActionType.Register(new TypeSettings("CookChildFood", ObjectCategory.ChildStove, typeof(CookChildFoodAction))
	{
		CanExecute = (a, p, o) => o.MapObject is ChildStove ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		PossibleArguments = ChildStove.GetPossibleFoods,
		Ai = { SolvedNeeds = new[] { NeedType.Hunger }, PassivePriority = p => p.Needs[NeedType.Hunger].Value <= 2048 - p.Aspirations.Cooking * 64 ? (float)p.Needs[NeedType.Hunger].ElapsedHours * 20 : 0.001f, CanDoRandomly = true },
		RequiredAges = AgeGroup.Child
	});
	public static readonly ActionType PlayInSandbox = ActionType.Register(new TypeSettings("PlayInSandbox", ObjectCategory.Sandbox, typeof(PlayInSandboxAction))
	{
		CanExecute = (a, p, o) => o.MapObject is not Sandbox s || s.UsableBy(p) ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		Ai = { SolvedNeeds = new[] { NeedType.Entertainment, NeedType.Social }, PassivePriority = p => ((float)p.Needs[NeedType.Entertainment].TimeSinceSufficient.TotalHours + 5) * 10, CanDoRandomly = true },
		RequiredAges = ~AgeGroup.Adult
	});

	public static readonly ActionType ShufflePuzzle = ActionType.Register(new TypeSettings("ShufflePuzzle", ObjectCategory.SmallObject, typeof(PuzzleAction.Shuffle))
	{
		Ai = { SolvedNeeds = new[] { NeedType.Entertainment }, PassivePriority = p => 1, CanDoRandomly = true },
		CanExecute = (a, p, o) => o.MapObject is Puzzle u ? u.State == Puzzle.STATE.SOLVED ? CanExecuteResult.Yes : CanExecuteResult.NotSolved : CanExecuteResult.Invalid
	});
	public static readonly ActionType Puzzle = ActionType.Register(new("Puzzle", ObjectCategory.SmallObject | ObjectCategory.DeskObject, typeof(PuzzleAction))
	{
		Ai = { SolvedNeeds = new[] { NeedType.Entertainment }, PassivePriority = p => 0.001f, CanDoRandomly = true },
		CanExecute = (a, p, o) => o.MapObject is Puzzle { State: Puzzle.STATE.UNSOLVED } ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
	});

	public static readonly ActionType Store = ActionType.Register(new("Store", ~ObjectCategory.Ground, typeof(StoreAction))
	{
		CanExecute = (a, p, o) => p.LotComponent.Type.LotArea is ConstrainedLotArea && o.MapObject is not ILot and not Wall ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		RequiredAges = AgeGroup.Adult
	});

	public static readonly ActionType GetFurnitureMail = ActionType.Register(new("GetFurnitureMail", ObjectCategory.Mailbox, typeof(GetFurnitureMailAction))
	{
		CanExecute = (a, p, o) => p.Mail.Any(m => m.IsFurnitureOrder != null) ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		PossibleArguments = GetFurnitureMailAction.GetPossibleArguments,
		Ai = { CanDoRandomly = true, PassivePriority = p => p.LotComponent.EcoActivities.Bills.Any() ? 1.2f : 0.35f }
	});

	public static readonly ActionType ReadNewspaper = ActionType.Register(new("ReadNewspaper", ObjectCategory.Newspaper, typeof(ReadNewspaperAction))
	{
		CanExecute = (a, p, o) => o.MapObject is Newspaper { IsRead: false } ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		Ai = { CanDoRandomly = true, SolvedNeeds = new[] { NeedType.Entertainment }, PassivePriority = p => (float)p.Needs[NeedType.Entertainment].TimeSinceSufficient.TotalHours }
	});

	public static readonly ActionType ReadJokes = ActionType.Register(new("ReadJokes", ObjectCategory.Newspaper, typeof(ReadJokesAction))
	{
		CanExecute = (a, p, o) => o.MapObject is Newspaper { IsRead: false } ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		Ai = { CanDoRandomly = true, SolvedNeeds = new[] { NeedType.Entertainment }, PassivePriority = p => (1 - p.Needs.Social) * p.Traits.Speech.MemeProbability * p.Skills.Humor.Percentages[1] }
	});

	public static readonly ActionType BrewCoffee = ActionType.Register(new("BrewCoffee", ObjectCategory.CoffeeMachine, typeof(BrewCoffeeAction))
	{
		CanExecute = ActionType.IsEmptyHanded,
		PossibleArguments = BrewCoffeeAction.GetPossibleArguments,
		Ai = { SolvedNeeds = new[] { NeedType.Energy }, PassivePriority = p => p.Needs.Energy <= 0.6f && p.Job?.GetTypeSpecificVariable("HoursSinceForcedNap", 0.0f) <= 0 ? 1 : 0.001f, CanDoRandomly = true },
		RequiredAges = AgeGroup.Adult
	});

	public static readonly ActionType MakeTea = ActionType.Register(new("MakeTea", ObjectCategory.TeaKit, typeof(MakeTeaAction))
	{
		CanExecute = ActionType.IsEmptyHanded,
		PossibleArguments = MakeTeaAction.GetPossibleArguments,
		Ai = { SolvedNeeds = new[] { NeedType.Energy }, PassivePriority = p => p.Needs.Energy <= 0.6f && p.Job?.GetTypeSpecificVariable("HoursSinceForcedNap", 0.0f) <= 0 ? 1 : 0.001f, CanDoRandomly = true },
		RequiredAges = AgeGroup.Adult
	});

	public static readonly ActionType TinkerWith = ActionType.Register(new TypeSettings("TinkerWith", ~(ObjectCategory.Ground | ObjectCategory.People), typeof(TinkerWithAction))
	{
		Ai = { PassivePriority = p => 1.2f * (1f - p.PathableSurroundingsCache.InverseSurroundingsCoziness), CanDoRandomly = true },
		CanExecute = (a, p, o) => p.LotComponent.Type.LotArea is ConstrainedLotArea ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		RequiredAges = AgeGroup.Adult
	});

	public static readonly ActionType AdmireFood = ActionType.Register(new TypeSettings("AdmireFood", ObjectCategory.SmallObject, typeof(AdmireFoodAction))
	{
		Ai = { PassivePriority = p => p.Needs[NeedType.Hunger].Value * 0.0005f, CanDoRandomly = true },
		RequiredPersonality = PersonalityType.Foodie,
		CanExecute = (a, p, o) => o.MapObject is IEdible { IsEaten: false } ? CanExecuteResult.Yes : CanExecuteResult.Invalid
	});

	public static readonly ActionType AddALittleSomething = ActionType.Register(new TypeSettings("AddALittleSomething", ObjectCategory.SmallObject, typeof(AddALittleSomethingAction))
	{
		Ai = { PassivePriority = p => p.Needs[NeedType.Hunger].Value * 0.0005f, CanDoRandomly = true, SolvedNeeds = new[] { NeedType.Hunger } },
		RequiredSkill = (SkillType.Cooking, 8),
		CanExecute = (a, p, o) => o.MapObject is SmallObject so && so.FoodInventory.Storage is Item i && o.MapObject.Map.GetObjects<Stove>().Where(s => s.CurrentMeal is IngredientInPreparation i2 && i2.TypedKey == i).ToArray() is { Length: > 0 } s && s.Any(s => s.TemperatureModifier is >= 3f and <= 7f) ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
	});
	public static readonly ActionType RunAround = ActionType.Register(new TypeSettings("RunAround", ObjectCategory.Self, typeof(RunAroundAction))
	{
		CanExecute = (a, p, o) => p.Age.YoungerThan(AgeGroup.Teen) ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		Ai = { SolvedNeeds = new[] { NeedType.Entertainment }, PassivePriority = p => ((float)p.Needs[NeedType.Entertainment].TimeSinceSufficient.TotalHours + 2) * p.SharedTraits.Playfulness, CanDoRandomly = true },
		RequiredAges = AgeGroup.Child
	});

	public static readonly ActionType Rummage = ActionType.Register(new TypeSettings("Rummage", ObjectCategory.TrashCan, typeof(RummageAction))
	{
		CanExecute = (a, p, o) => o.MapObject is TrashCan tc && tc.Contained.Count > 0 ? CanExecuteResult.Yes : CanExecuteResult.EmptyTrashCan,
		Ai = { PassivePriority = p => 0.15f, CanDoRandomly = true }
	});

	public static readonly ActionType AddCandle = ActionType.Register(new("AddCandle", ObjectCategory.SmallObject, typeof(AddCandleAction))
	{
		CanExecute = (a, p, o) => o.MapObject is Cake { CandleCount: < Cake.MaxCandleCount } && p.Inventory.GetAmount(ItemType.Types["Candle"]) > 0 ? CanExecuteResult.Yes : CanExecuteResult.Invalid
	});

	public static readonly ActionType BlowOutCandles = ActionType.Register(new("BlowOutCandles", ObjectCategory.SmallObject, typeof(BlowOutCandlesAction))
	{
		CanExecute = BlowOutCandlesAction.CanExecute,
		RequiredAges = ~AgeGroup.Empty
	});

	public static readonly ActionType PutInFridge = ActionType.Register(new("PutInFridge", ObjectCategory.SmallObject | ObjectCategory.Fridge, typeof(PutInFridgeAction))
	{
		CanExecute = (a, p, o) => o.MapObject is IEdible { IsRaw: false, IsEaten: false } ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		Ai = { PassivePriority = p => 0.1f, CanDoRandomly = true }
	});

	public static readonly ActionType TakeFromFridge = ActionType.Register(new("TakeFromFridge", ObjectCategory.Fridge, typeof(TakeFromFridgeAction))
	{
		CanExecute = ActionType.IsEmptyHanded,
		PossibleArguments = TakeFromFridgeAction.GetPossibleArguments,
	});
	public static readonly ActionType CleanOutFridge = ActionType.Register(new("CleanOutFridge", ObjectCategory.Fridge, typeof(CleanOutFridgeAction))
	{
		CanExecute = (a, p, o) => o.MapObject is Fridge { Contained.Count: > 0 } ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		Ai = { PassivePriority = p => p.Personality.Conscientiousness, CanDoRandomly = true }
	});

	public static readonly ActionType GetLeftovers = ActionType.Register(new("GetLeftovers", ObjectCategory.Fridge, typeof(GetLeftoversAction))
	{
		CanExecute = (a, p, o) => o.MapObject is KitchenObject { OutputObject: Produce { LeavesLeftovers: true } } ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		Ai = { SolvedNeeds = new[] { NeedType.Hunger }, PassivePriority = p => p.Needs.Hunger <= 0.1f ? 1.75f : 0.1f }
	});

	public static readonly ActionType AdoptChild = ActionType.Register(new("Social/AdoptChild", ObjectCategory.Computer, typeof(AdoptChildAction))
	{
		CanExecute = (a, p, o) => CanExecuteResult.Yes,
		PossibleArguments = (a, automatic) => a.Person.Household.Count <= Household.LargeHouseholdSize ? a.Person.LotComponent.Type.LotArea.World.People.FindAll(pE => pE.IsAdoptable && !pE.IsVisitor) : Array.Empty<Person>(),
		RequiredAges = AgeGroup.Adult
	});

	public static readonly ActionType ResearchBusinessPlans = ActionType.Register(new("ResearchBusinessPlans", ObjectCategory.Computer, typeof(ResearchBusinessPlansAction))
	{
		CanExecute = (a, p, o) => !p.IsOnlineRetailer && p.LotComponent.Map.GetObjects<Computer>().Any() ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		Ai = { CanDoRandomly = true, PassivePriority = p => p.LotComponent.ProjectVariables.TryGetValue(ResearchBusinessPlansAction.VariableName, out var lastD) && lastD.GetValue(p.Map.World) + ResearchBusinessPlansAction.ResearchInterval > p.Map.World.ElapsedTime ? 0 : 1f },
		RequiredJob = JobType.Businessperson
	});
	public static readonly ActionType PracticeSalesPitch = ActionType.Register(new("PracticeSalesPitch", ObjectCategory.Mirror, typeof(PracticeSalesPitchAction))
	{
		CanExecute = (a, p, o) => !o.HasAnyFlag(ObjectCategory.ObstructsPlayerPath) ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		Ai = { CanDoRandomly = true, PassivePriority = p => (200 - p.Needs.Social) * 0.001f },
		RequiredJob = JobType.RetailWorker
	});

	public static readonly ActionType ReadSkillBook = ActionType.Register(new("ReadSkillBook", ObjectCategory.Bookshelf | ObjectCategory.SmallObject, typeof(ReadSkillBookAction))
	{
		Ai = { CanDoRandomly = true, PassivePriority = p => 0.2f },
		CanExecute = ReadSkillBookAction.CanExecute,
		PossibleArguments = ReadSkillBookAction.GetPossibleArguments,
		GetDisplayName = (n, a) => ((ReadSkillBookAction)a.Action).Type != null ? n.Replace("{Skill}", SharedStrings.Skill[s => s == ((ReadSkillBookAction)a.Action).Type + "Book"]) : n.Replace("{Skill}", SharedStrings.Skill[a.TargetObjectProvider]),
	});

	public static readonly ActionType ToggleNewspapers = ActionType.Register(new ActionType.TypeSettings("ToggleNewspapers", ObjectCategory.Mailbox, typeof(ToggleNewspapersAction))
	{
		RequiredAges = AgeGroup.Adult,
		CanExecute = (a, p, o) => p.Map.Objects.Any(e => e is Mailbox { IsBeingDoneWith: false }) ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		GetDisplayName = (n, a) => SharedStrings.Action[n + (a.Action.Person.Age.YoungerThan(AgeGroup.Adult) || a.Action.Person.LotComponent.Occupation is { Type: { Type: LotType.ProfessionType.Newspaper } } || a.Action.Person.LotComponent.Occupation is { Type: { Type: LotType.ProfessionType.Mail } } ? "_Cancel" : null)]
	});

	/// <summary>
	/// Two entries are registered, "Browse" for true and "Shoo" for false. Each lambda captures its
	/// own flag as the constructor argument.
	/// </summary>
	public static readonly ActionType[] ToggleVisitors = new bool[] { true, false }.Select(browsing => ActionType.Register(new ActionType.TypeSettings("ToggleVisitors/" + (browsing ? "Browse" : "Shoo"), ObjectCategory.Mailbox, typeof(ToggleVisitorsAction))
	{
		CanExecute = (a, p, o) => CanExecuteResult.Yes,
		ConstructorArguments = (a, ad) => new object[] { browsing }
	})).ToArray();

	public static readonly ActionType TakeOutTrash = ActionType.Register(new ActionType.TypeSettings("TakeOutTrash", ObjectCategory.TrashCan | ObjectCategory.NonBuyable, typeof(TakeOutTrashAction))
	{
		Ai = { PassivePriority = p => (p.LotComponent.TrashBags.TotalHours - 9f) * 0.6f, CanDoRandomly = true },
		CanExecute = (a, p, o) => p.LotComponent.HasCurrentTrashBag && p.LotComponent.Map.GetWorldPosition(p.LotComponent.Position).DistanceSquared(o.MapObject.Center) < Town.SpriteSize * Town.SpriteSize ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		RequiredAges = AgeGroup.Child | AgeGroup.Adult
	});

	public static readonly ActionType PlayOnJungleGym = ActionType.Register(new TypeSettings("PlayOnJungleGym", ObjectCategory.JungleGym, typeof(PlayOnJungleGymAction))
	{
		Ai = { SolvedNeeds = new[] { NeedType.Entertainment, NeedType.Social }, PassivePriority = p => ((float)p.Needs[NeedType.Entertainment].TimeSinceSufficient.TotalHours + 5) * 7.5f, CanDoRandomly = true },
		CanExecute = (a, p, o) => o.MapObject is JungleGym s && s.UsableBy(p) ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		RequiredAges = AgeGroup.Child
	});

	public static readonly ActionType ColorColoringBook = ActionType.Register(new TypeSettings("ColorColoringBook", ObjectCategory.SmallObject | ObjectCategory.DeskObject, typeof(ColoringBookAction))
	{
		CanExecute = (a, p, o) => o.MapObject is ColoringBook { IsFinished: false } ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		Ai = { SolvedNeeds = new[] { NeedType.Entertainment }, PassivePriority = p => p.Needs[NeedType.Entertainment].TimeSinceSufficient.Hours > 1 ? 0.05f : 0.001f, CanDoRandomly = true }
	});

	public static readonly ActionType CollectSunlight = ActionType.Register(new("CollectSunlight", ObjectCategory.Self, typeof(CollectSunlightAction))
	{
		CanExecute = (a, p, o) => CanExecuteResult.Yes
	});

	public static readonly ActionType GoJogging = ActionType.Register(new("GoJogging", ObjectCategory.Self, typeof(GoJoggingAction))
	{
		CanExecute = WorkoutAction.CanExecute,
		Ai = { PassivePriority = p => p.Skills.Fitness.Level >= p.SharedAspirations.Health ? 0 : 1.1f, CanDoRandomly = true },
		RequiredAges = AgeGroup.Adult
	});

	public static readonly ActionType MoveHere = ActionType.Register(new("MoveHere", ObjectCategory.Ground, typeof(MoveHereAction))
	{
		Texture = TextureHandler.UiTexture[new(2, 2)],
		CanExecute = MoveHereAction.CanExecute,
		RequiredAges = AgeGroup.Adult,
		GetDisplayName = (n, a) => SharedStrings.Action[n].Replace("{Cost}", a.Action.Person.LotComponent.Type.PurchaseCost(((MoveHereAction)a.Action).Area.WalkableArea).ToString())
	});

	public static readonly ActionType ChatOnPhone = ActionType.Register(new TypeSettings("Phone/ChatOnPhone", ObjectCategory.Self, typeof(ChatOnPhoneAction))
	{
		Ai = { SolvedNeeds = new[] { NeedType.Social }, PassivePriority = p => (200 - p.Needs.Social) * 0.1f + 0.5f, CanDoRandomly = true },
		CanExecute = ActionType.IsEmptyHanded,
	});
	public static readonly ActionType ChatOnPhoneWith = ActionType.Register(new TypeSettings("Phone/ChatOnPhoneWith", ObjectCategory.Self, typeof(ChatOnPhoneAction))
	{
		PossibleArguments = ChatAction.GetPossibleArguments,
		MaximumArguments = 3,
		NoValidArgumentsResult = CanExecuteResult.NoOneFree,
		CanExecute = ActionType.IsEmptyHanded
	});

	public static readonly ActionType SetPhoneColor = ActionType.Register(new ActionType.TypeSettings("Phone/SetPhoneColor", ObjectCategory.Self, typeof(SetPhoneColorAction))
	{
		CanExecute = (a, p, o) => p.LotComponent.Type.LotArea is ConstrainedLotArea || p.IsOnlineRetailer ? CanExecuteResult.Yes : CanExecuteResult.DisabledInSandbox,
		GetDisplayName = (n, a) => SharedStrings.Action[n].Replace("{Cost}", ((SetPhoneColorAction)a.Action).PhoneColor.GetCost().ToString())
	});

	public static readonly ActionType GetJobPhone = ActionType.Register(GetJobAction.Create("Phone/Job/GetJobPhone", ObjectCategory.Self, typeof(GetJobPhoneAction), ActionType.IsEmptyHanded));
	public static readonly ActionType QuitJobPhone = ActionType.Register(new ActionType.TypeSettings("Phone/Job/QuitJobPhone", ObjectCategory.Self | ObjectCategory.LandlinePhone, typeof(QuitJobPhoneAction))
	{
		CanExecute = (a, p, o) => p.Job != null ? CanExecuteResult.Yes : CanExecuteResult.Invalid
	});
	public static readonly ActionType TakeVacationDayPhone = ActionType.Register(new("Phone/Job/TakeVacationDayPhone", ObjectCategory.Self | ObjectCategory.LandlinePhone, typeof(TakeVacationDayPhoneAction))
	{
		CanExecute = (a, p, o) => p.Job is { VacationDays: > 0 } && p.Needs.AsList.Sum(n => 1f - n.Urgency) > 2 && p.Needs[NeedType.Energy].Urgency > 0.3f && p.Needs[NeedType.Hunger].Value >= 1024 && p.Needs.Bladder <= 512 && p.Mail.Any(m => m.IsFurnitureOrder == false) ? CanExecuteResult.Yes : CanExecuteResult.Invalid
	});

	public static readonly ActionType InviteOver = ActionType.Register(new("Phone/InviteOver", ObjectCategory.Self | ObjectCategory.LandlinePhone, typeof(InviteOverAction))
	{
		CanExecute = (a, p, o) => o.MapObject is not ILandlinePhone p2 || p2.FindOwner(p.LotComponent.Map) is not Person { IsVisitor: false } owner && p2.FindOwner(p.LotComponent.Map)?.HomeLot == p2.FindOwner(p.LotComponent.Map)?.LotComponent ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		PossibleArguments = (a, automatic) => a.Person.LotComponent.Map.Objects.OfType<LotOccupancyTrigger>().Where(l => l.People.Any() && l.LotType != LotType.Types["VetClinic"]),
		MaximumArguments = 5,
		NoValidArgumentsResult = CanExecuteResult.NoOneFree
	});

	public static readonly ActionType TravelToMap = ActionType.Register(new("TravelToMap", ObjectCategory.Self, typeof(TravelToMapAction))
	{
		PossibleArguments = TravelToMapAction.GetPossibleArguments,
		Texture = TextureHandler.UiTexture[new(19, 3)]
	});

	public static readonly ActionType PsychSelfUp = ActionType.Register(new("PsychSelfUp", ObjectCategory.Self, typeof(PsychSelfUpAction))
	{
		CanExecute = (a, p, o) => p.Emotions.HasEmotion(EmotionType.Itchy) ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		RequiredPersonality = PersonalityType.GymRat
	});

	public static readonly ActionType ReadBabyBook = ActionType.Register(new TypeSettings("ReadBabyBook", ObjectCategory.Bookshelf | ObjectCategory.SmallObject, typeof(ReadBabyBookAction))
	{
		Ai = { SolvedNeeds = new[] { NeedType.Entertainment }, PassivePriority = p => (float)(p.Needs[NeedType.Entertainment].ElapsedHours + 1), CanDoRandomly = true },
		CanExecute = (a, p, o) => p.LotComponent.LivingArea == o.MapObject.MapArea ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		RequiredAges = AgeGroup.Baby
	});

	public static readonly ActionType Potty = ActionType.Register(new("Potty", ObjectCategory.Potty, typeof(PottyAction))
	{
		Ai = { SolvedNeeds = new[] { NeedType.Toilet }, PassivePriority = p => p.Needs.Bladder <= 0.5f ? 1f : 0, },
		RequiredAges = AgeGroup.Baby,
		CanExecute = (a, p, o) => o.MapObject is Potty potty && potty.Processed <= 0 && (!potty.ProcessesUrine || p.Needs[NeedType.Toilet].Added <= 0) && (!potty.ProcessesFeces || p.Stomach.ReadyToPoop) ? CanExecuteResult.Yes : CanExecuteResult.Invalid
	});

	public static readonly ActionType UseDiaper = ActionType.Register(new("UseDiaper", ObjectCategory.Self, typeof(UseDiaperAction))
	{
		Ai = { SolvedNeeds = new[] { NeedType.Toilet }, PassivePriority = p => p.Needs.Bladder <= 0.5f ? 1f : 0.1f, },
		RequiredAges = AgeGroup.Baby,
		CanExecute = (a, p, o) => a.SharedData.TryGet("Diaper", out var d) && d != null && (!d.OnlyForUrine && p.Stomach.ReadyToPoop || p.Needs.Bladder <= 0.5f) ? CanExecuteResult.Yes : CanExecuteResult.Invalid
	});

	public static readonly ActionType FollowAdult = ActionType.Register(new TypeSettings("FollowAdult", ObjectCategory.People, typeof(FollowAdultAction))
	{
		Ai = { SolvedNeeds = new[] { NeedType.Social }, PassivePriority = p => (1f - p.Needs.Social) * 0.5f, CanDoRandomly = true, IgnoreAiDisabled = true },
		CanExecute = (a, p, o) => o is PersonObjectProvider po && po.People.Any(p => p.Age.YoungerThan(AgeGroup.Child)) ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		RequiredAges = AgeGroup.Baby,
		RequiredPersonality = PersonalityType.Clingy
	});
	public static readonly ActionType HaveBaby = ActionType.Register(new("HaveBaby", ObjectCategory.Self, typeof(HaveBabyAction))
	{
		Ai = { PassivePriority = HaveBabyAction.GetPassivePriority, IgnoreAiDisabled = true, CanDoAtAnyPoint = true },
		CanExecute = (a, p, o) => CanExecuteResult.Yes
	});
	public static readonly ActionType HaveAbortion = ActionType.Register(new("HaveAbortion", ObjectCategory.Self, typeof(HaveAbortionAction))
	{
		CanExecute = (a, p, o) => CanExecuteResult.Yes
	});

	public static readonly ActionType TakePregnancyTest = ActionType.Register(new("TakePregnancyTest", ObjectCategory.Toilet, typeof(TakePregnancyTestAction))
	{
		CanExecute = (a, p, o) => CanExecuteResult.Yes,
		Ai = { SolvedNeeds = new[] { NeedType.Toilet }, PassivePriority = p => p.Female?.IsPregnant != false && p.Female.PregnancyCheckUrgency == PregnancyCheckUrgency.NotEvenSure ? 1.2f : 0f }
	});

	public static readonly ActionType TakeOutOfCrib = ActionType.Register(new TypeSettings("TakeOutOfCrib", ObjectCategory.People, typeof(TakeOutOfCribAction))
	{
		CanExecute = (a, p, o) => p.PartnerId != null && p.World.Persons.TryFind(p.PartnerId.GetValueOrDefault()) is { Age: > AgeGroup.Toddler } ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		RequiredAges = AgeGroup.Adult,
		RequiredPartnerAges = ~(AgeGroup.Child | AgeGroup.Adult),
		Ai = { CanDoRandomly = true, PassivePriority = p => p.TimeManager.IsNight && p.TimeManager.Hour >= 8 && p.TimeManager.Hour <= 18 ? 0.1f : 2f }
	});

	public static readonly ActionType SleepInCrib = ActionType.Register(new("SleepInCrib", ObjectCategory.Crib, typeof(SleepInCribAction))
	{
		CanExecute = (a, p, o) => o.MapObject is Crib c && (p.Family.MostImportantCaretaker == p || c.Children.Count > 1) ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		RequiredAges = AgeGroup.Baby,
		Ai = { CanDoAtAnyPoint = true, SolvedNeeds = new[] { NeedType.Energy }, PassivePriority = p => p.Needs.Energy <= 0.5f ? 1.2f : 0f }
	});

	public static readonly ActionType MakeDrinks = ActionType.Register(new("MakeDrinks", ObjectCategory.BartendingObject, typeof(MakeDrinksAction))
	{
		CanExecute = ActionType.IsEmptyHanded,
		PossibleArguments = MakeDrinksAction.PossibleArguments,
		Ai = { PassivePriority = p => 0.1f, CanDoRandomly = true },
		RequiredAges = AgeGroup.Adult
	});
	public static readonly ActionType MixProteinShake = ActionType.Register(new("MixProteinShake", ObjectCategory.SmallObject, typeof(MixProteinShakeAction))
	{
		CanExecute = (a, p, o) => o.MapObject is ProteinPowder or ProteinShaker,
		PossibleArguments = MixProteinShakeAction.PossibleArguments,
		Ai = { PassivePriority = p => 0.01f, CanDoRandomly = true },
		RequiredAges = AgeGroup.Adult
	});

	public static readonly ActionType Woodworking = ActionType.Register(new TypeSettings("Woodworking", ObjectCategory.WoodworkingItem, typeof(WoodworkingAction))
	{
		Ai = { PassivePriority = p => MathHelper.Clamp((500 - p.Needs.Entertainment) / 1000, 0.1f, 1), CanDoRandomly = true },
		PossibleArguments = WoodworkingAction.PossibleArguments,
		CanExecute = (a, p, o) => o.MapObject is WoodworkingItem { WasStarted: false } ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		RequiredAges = AgeGroup.Adult
	});

	public static readonly ActionType ShakeTree = ActionType.Register(new TypeSettings("ShakeTree", ObjectCategory.Tree, typeof(ShakeTreeAction))
	{
		RequiredEmotion = EmotionType.Energetic
	});

	public static readonly ActionType RunOnTreadmill = ActionType.Register(new TypeSettings("RunOnTreadmill", ObjectCategory.Treadmill, typeof(RunOnTreadmillAction))
	{
		CanExecute = WorkoutAction.CanExecute,
		Ai = { PassivePriority = p => p.Skills.Fitness.Level >= p.SharedAspirations.Health ? 0 : 1.1f, CanDoRandomly = true },
		RequiredAges = AgeGroup.Adult
	});
	public static readonly ActionType LiftWeights = ActionType.Register(new TypeSettings("LiftWeights", ObjectCategory.DumbbellHolder, typeof(LiftWeightsAction))
	{
		CanExecute = WorkoutAction.CanExecute,
		Ai = { PassivePriority = p => p.Skills.Fitness.Level >= p.SharedAspirations.Health ? 0 : 1.1f, CanDoRandomly = true },
		RequiredAges = AgeGroup.Adult
	});

	public static readonly ActionType ConfideIn = ActionType.Register(TalkAction.Create("ConfideIn", p => p.Personality.AgreeableDisagreeable > 0 && p.Needs.Social <= 0.3f ? 2 : 0.1f, new()
	{
		FriendshipGain = a => 50,
		GoBadlyChance = a => 0.5f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Sad,
		PartnerSpeakStyle = SpeakStyle.Affirmative | SpeakStyle.Confused,
		RequiredEmotion = EmotionType.Embarrassed,
		LoweredEmotion = (EmotionType.Embarrassed, 0.2f),
		RequiredAges = AgeGroup.Adult
	}));

	public static readonly ActionType ComplainAboutLife = ActionType.Register(TalkAction.Create("ComplainAboutLife", p => p.Personality.AgreeableDisagreeable <= 0 && p.Needs.Social <= 0.3f ? 2 : 0.1f, new()
	{
		FriendshipGain = a => 25,
		GoBadlyChance = a => 0.35f,
		TalkMinutes = 15,
		EmoteCategory = EmoteCategory.Negative,
		SpeakStyle = SpeakStyle.Angry | SpeakStyle.Annoyed | SpeakStyle.Sad,
		PartnerSpeakStyle = SpeakStyle.Affirmative | SpeakStyle.Confused,
		RequiredEmotion = EmotionType.Uncomfortable,
		LoweredEmotion = (EmotionType.Uncomfortable, 0.1f),
	}));

	public static readonly ActionType TalkAboutFeelings = ActionType.Register(TalkAction.Create("TalkAboutFeelings", p => p.Needs.Social <= 0.3f ? 3 : 0.1f, new()
	{
		FriendshipGain = a => 20,
		GoBadlyChance = a => 0.3f,
		TalkMinutes = 20,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Negative,
		SpeakStyle = SpeakStyle.Annoyed | SpeakStyle.Sad,
		PartnerSpeakStyle = SpeakStyle.Affirmative | SpeakStyle.Confused,
		RequiredEmotion = EmotionType.Sad,
		LoweredEmotion = (EmotionType.Sad, 0.4f),
	}));

	public static readonly ActionType ShareIdeas = ActionType.Register(TalkAction.Create("ShareIdeas", p => p.Needs.Entertainment > 0.65f ? 4.5f : 0.1f, new()
	{
		FriendshipGain = a => 40,
		GoBadlyChance = a => 0.1f,
		TalkMinutes = 15,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Confident | SpeakStyle.Excited,
		PartnerSpeakStyle = SpeakStyle.Confused | SpeakStyle.Questioning,
		RequiredEmotion = EmotionType.Creative,
		OnSuccess = (a, p) => a.Role.Person.Pepify(Pep.IdeaExchange)
	}));

	public static readonly ActionType GaugeRelationship = ActionType.Register(TalkAction.Create("GaugeRelationship", p => p.Needs.Social <= 0.3f ? 1.75f : 0.1f, new()
	{
		FriendshipGain = a => 0,
		GoBadlyChance = a => 0.94f,
		TalkMinutes = 5,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Confused | SpeakStyle.Questioning,
		PartnerSpeakStyle = SpeakStyle.Happy | SpeakStyle.Neutral,
		CanExecute = (a, p, o) => (Action?)p.ActiveAction == a ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		OnSuccess = (a, p) => a.Role.Person.Pepify(Pep.GaugedFriend),
		OnFailure = (a, p) => a.Role.Person.Pepify(Pep.AwkwardSilence)
	}));
	public static readonly ActionType AskToLeave = ActionType.Register(new TypeSettings("AskToLeave", ObjectCategory.People, typeof(AskToLeaveAction))
	{
		CanExecute = (ap, p, o) => o is PersonObjectProvider d && d.People.All(p => p.IsVisitor) ? CanExecuteResult.Yes : CanExecuteResult.Invalid
	});
	public static readonly ActionType CallOver = ActionType.Register(new TypeSettings("CallOver", ObjectCategory.People, typeof(CallOverAction))
	{
		CanExecute = (a, p, o) => o is PersonObjectProvider d && d.People.All(p => !p.IsVisitor) && d.People.Any(q => q.IsAsleep) ? CanExecuteResult.Yes : CanExecuteResult.Invalid
	});
	public static readonly ActionType ThisIsInappropriate = ActionType.Register(new ActionType.TypeSettings("ThisIsInappropriate", ObjectCategory.People, typeof(ThisIsInappropriateAction))
	{
		Texture = TextureHandler.UiTexture[new(11, 0)],
		CanExecute = (a, p, o) => o is PersonObjectProvider d && d.People.Any(q => q.IsVisitor && MatchmakingHelper.CheckAgeAppropriateness(p, q).Type == CanExecuteResult.ResultType.Invalid) ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		Ai = { PassivePriority = p => (float)p.Personality.AgreeableDisagreeable / (AttributeType.Friendliness.Max - 1), CanDoAtAnyPoint = true },
		RequiredAges = AgeGroup.Adult
	});
	public static readonly ActionType WakeUp = ActionType.Register(new ActionType.TypeSettings("WakeUp", ObjectCategory.People, typeof(WakeUpAction))
	{
		CanExecute = (a, p, o) => o is PersonObjectProvider d && d.People.All(p2 => p2.IsAsleep && p2.Age.YoungerThanOrEqual(AgeGroup.Child) && p2.LotComponent.LivingArea.FindEmpty(p2, 1f) is MapObject mo && mo != p2.PathableSurroundingsCache.AllFurnitureAndItems.tryFind(p3 => p3.Area == mo.Area) && p2.IsProcessing == false && a.Role.Object.IsEyeColliding(p2.Map.AsList, p3 => p3 != p2 && p3.LotComponent.LivingArea == p2.LotComponent.LivingArea && p3.IsAsleep == false && p3.IsProcessing == false, p2.Line.Between(mo.FrontCenter), false)) ? CanExecuteResult.Yes : CanExecuteResult.Invalid
	});

	public static readonly ActionType AskAboutPersonality = ActionType.Register(TalkAction.Create("AskAboutPersonality", p => 0.3f, new()
	{
		FriendshipGain = a => 10,
		GoBadlyChance = a => 0.35f,
		TalkMinutes = 10,
		EmoteCategory = ~EmoteCategory.None,
		SpeakStyle = SpeakStyle.Confused | SpeakStyle.Happy | SpeakStyle.Questioning,
		PartnerSpeakStyle = SpeakStyle.Happy | SpeakStyle.Neutral | SpeakStyle.Questioning,
		CanExecute = (a, p, o) => CanExecuteResult.Yes,
		OnSuccess = (a, p) =>
		{
			// The cast assumes the target provider is an ActionObjectProvider with a faked person;
			// that person's whole personality is then revealed.
			p.Personality.Reveal(((ActionObjectProvider)a.TargetObjectProvider).InternalFakedObject!.Personality.Flags());
			p.Pepify(Pep.FoundOutPersonality);
		},
		OnFailure = (a, p) => p.Pepify(Pep.QuestionUnwelcome)
	}));
	public static readonly ActionType AskAboutJob = ActionType.Register(TalkAction.Create("AskAboutJob", p => 0.4f, new()
	{
		FriendshipGain = a => 10,
		GoBadlyChance = a => 0.2f,
		TalkMinutes = 5,
		EmoteCategory = ~EmoteCategory.None,
		SpeakStyle = SpeakStyle.Confused | SpeakStyle.Happy | SpeakStyle.Questioning,
		PartnerSpeakStyle = SpeakStyle.Confident | SpeakStyle.Happy | SpeakStyle.Neutral | SpeakStyle.Questioning,
		CanExecute = (a, p, o) => p.Job != null && o is PersonObjectProvider d && d.People.TryFind(pL => pL.Job) != null ? CanExecuteResult.Yes : CanExecuteResult.NoOneFree,
		OnSuccess = (a, p) =>
		{
			p.Memories.GainMemory(Memory.MemoryType.TalkedCareer, a.Role.Object);
			p.Pepify(Pep.GotCareerIdea);
		},
		OnFailure = (a, p) => p.Pepify(Pep.UncomfortableCareer),
		RequiredPartnerAges = AgeGroup.Adult
	}));

	/// <summary>
	/// The threshold rises by 128 for each point of Cooking aspiration, on top of 256. With
	/// aspiration 2, any hunger value at or below 512 qualifies.
	/// </summary>
	public static readonly ActionType AskToTaste = ActionType.Register(TalkAction.Create("AskToTaste", p => p.Needs[NeedType.Hunger].Value <= p.Aspirations.Cooking * 128 + 256 ? p.Needs.Hunger * 0.5f : 0, new TalkAction.TalkSettings
	{
		FriendshipGain = a => 10,
		TalkMinutes = 5,
		RequiredAges = AgeGroup.Child,
		GoBadlyChance = a => 0.35f,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Excited | SpeakStyle.Happy | SpeakStyle.Questioning,
		PartnerSpeakStyle = SpeakStyle.Confused | SpeakStyle.Excited | SpeakStyle.Questioning,
		CanExecute = (a, p, o) => o is PersonObjectProvider po && po.People.All(p2 => p2.LotComponent.LivingArea == p.LotComponent.LivingArea && !(p2.ActiveAction?.Data.Action is CookFoodAction or BakeFoodAction or ShowerAction) && p2.Age != AgeGroup.Infant && p2 is { IsSleeping: false, ActiveAction.Data.BaseType.IsBusy: null }) ? CanExecuteResult.Yes : CanExecuteResult.NoOneFree
	}) with
	{
		Context = ObjectCategory.People | ObjectCategory.SmallObject,
		ConstructedType = typeof(AskToTasteAction),
		PossibleArguments = AskToTasteAction.GetPossibleArgs,
		NoValidArgumentsResult = new("NoOneAroundToTaste", CanExecuteResult.ResultType.Invalid),
	});

	public static readonly ActionType OrderCoffee = ActionType.Register(new ActionType.TypeSettings("OrderCoffee", ObjectCategory.People, typeof(OrderCoffeeAction))
	{
		PossibleArguments = OrderCoffeeAction.PossibleArguments,
		RequiredPartnerEmployment = LotType.Cafe,
		Ai = { SolvedNeeds = new[] { NeedType.Energy }, PassivePriority = p => p.Needs.Energy <= 0.6f && p.Job?.GetTypeSpecificVariable("HoursSinceForcedNap", 0.0f) <= 0 ? 1 : 0.001f, CanDoRandomly = true },
		RequiredAges = AgeGroup.Adult
	});

	public static readonly ActionType OrderTea = ActionType.Register(new ActionType.TypeSettings("OrderTea", ObjectCategory.People, typeof(OrderTeaAction))
	{
		PossibleArguments = OrderTeaAction.PossibleArguments,
		CanExecute = (a, p, o) => (Action?)p.ActiveAction == a ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		RequiredPartnerEmployment = LotType.Cafe,
		Ai = { SolvedNeeds = new[] { NeedType.Energy }, PassivePriority = p => p.Needs.Energy <= 0.6f && p.Job?.GetTypeSpecificVariable("HoursSinceForcedNap", 0.0f) <= 0 ? 1 : 0.001f, CanDoRandomly = true }
	});

	public static readonly ActionType OrderCafeFood = ActionType.Register(new ActionType.TypeSettings("OrderCafeFood", ObjectCategory.People, typeof(OrderCafeFoodAction))
	{
		PossibleArguments = OrderCafeFoodAction.PossibleArguments,
		RequiredPartnerEmployment = LotType.Cafe,
		Ai = { SolvedNeeds = new[] { NeedType.Hunger }, PassivePriority = p => p.Needs[NeedType.Hunger].Value <= p.Aspirations.Cooking * 128 + 256 ? p.Needs.Hunger * 0.5f : 0.001f, CanDoRandomly = true }
	});

	public static readonly ActionType AskAboutNonfictionBooks = ActionType.Register(TalkAction.Create("AskAboutNonfictionBooks", p => 0.25f, new()
	{
		GoBadlyChance = a => 0.35f,
		TalkMinutes = 5,
		FriendshipGain = a => 15,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Confident | SpeakStyle.Happy | SpeakStyle.Neutral | SpeakStyle.Questioning,
		RequiredPartnerEmployment = LotType.Library,
		OnSuccess = (a, p) =>
		{
			p.Memories.GainMemory(Memory.MemoryType.TalkedCareer, a.Role.Object);
			p.Pepify(Pep.RecommendedNonfictionBook);
		}
	}));
	public static readonly ActionType AskAboutFictionBooks = ActionType.Register(TalkAction.Create("AskAboutFictionBooks", p => 0.25f, new()
	{
		GoBadlyChance = a => 0.35f,
		TalkMinutes = 5,
		FriendshipGain = a => 15,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Confident | SpeakStyle.Happy | SpeakStyle.Neutral | SpeakStyle.Questioning,
		RequiredPartnerEmployment = LotType.Library,
		OnSuccess = (a, p) =>
		{
			p.Memories.GainMemory(Memory.MemoryType.TalkedCareer, a.Role.Object);
			p.Pepify(Pep.RecommendedFictionBook);
		}
	}));

	public static readonly ActionType PickUpPerson = ActionType.Register(new ActionType.TypeSettings("PickUpPerson", ObjectCategory.People, typeof(PickUpPersonAction))
	{
		CanExecute = (a, p, o) => p.Baby == null && p.ActiveAction is not WatchTvAction ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		RequiredAges = AgeGroup.Adult,
		RequiredPartnerAges = ~(AgeGroup.Child | AgeGroup.Adult)
	});
	public static readonly ActionType PutDownPerson = ActionType.Register(new ActionType.TypeSettings("PutDownPerson", ObjectCategory.People | ObjectCategory.Ground, typeof(PutDownPersonAction))
	{
		Ai = { CanDoRandomly = true, PassivePriority = p => 1.2f * (1f - p.PathableSurroundingsCache.InverseSurroundingsCoziness) * (float)GetUrgency(p) },
		CanExecute = (ap, p, o) => PutDownPersonAction.CanPlaceHeldItem(o.HeldItem?.MapObject),
	});

	/// <summary>
	/// Valid only at home, while the person is in a homework action whose kid is older than teen,
	/// is someone else and passes the age-appropriateness check. Otherwise ChildActive is returned.
	/// </summary>
	public static readonly ActionType[] HomeworkHelp = HelpAction.CreateActions("HomeworkHelp", ObjectCategory.People, typeof(DoHomeworkAction.Help), (a, p, _) => p.HomeLot.IsCurrentlyTheVisitingLot && p.ActiveAction is DoHomeworkAction ah && p.Map.World.TryGetPersonReference(ah.KidId) is { Age: > AgeGroup.Teen } kid && kid != p && MatchmakingHelper.CheckAgeAppropriateness(p, kid).Type != CanExecuteResult.ResultType.Invalid ? CanExecuteResult.Yes : CanExecuteResult.ChildActive, (a, p, _) => p.GetActiveHomework() > 0, new() { CanDoRandomly = true, PassivePriority = p => 0.2f }).Select(ActionType.Register).ToArray();

	public static readonly ActionType AskToCook = ActionType.Register(TalkAction.Create("AskToCook", p => p.Needs[NeedType.Hunger].Value <= 1024 ? p.Needs.Hunger * 0.25f : 0.001f, new TalkAction.TalkSettings
	{
		FriendshipGain = a => 5,
		TalkMinutes = 5f,
		GoBadlyChance = a => 0.55f,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Annoyed | SpeakStyle.Confused | SpeakStyle.Questioning,
		PartnerSpeakStyle = SpeakStyle.Affirmative | SpeakStyle.Annoyed | SpeakStyle.Happy,
		RestoredNeed = (NeedType.Hunger, 0),
		RequiredAges = AgeGroup.Child,
		RequiredPartnerAges = AgeGroup.Adult,
		CanDoRandomly = false,
		OnSuccess = (a, p) => a.Role.Person.Pepify(Pep.HelpedCook),
		CanExecute = (a, p, o) => o is PersonObjectProvider po && po.People.All(p2 => p2.Job == null || p2.GetActiveEmploymentType() == null || p2.GetActiveEmploymentType() is LotType.ProfessionType.Shepherd or LotType.ProfessionType.Mail or LotType.ProfessionType.Newspaper or LotType.ProfessionType.Garbageperson) ? CanExecuteResult.Yes : CanExecuteResult.BusyWorking
	}));

	public static readonly ActionType InviteIn = ActionType.Register(TalkAction.Create("InviteIn", p => p.Needs.Social <= 0.3f ? 4.2f : 0, new()
	{
		FriendshipGain = a => 5,
		TalkMinutes = 3,
		GoBadlyChance = a => 0.2f,
		EmoteCategory = EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Excited | SpeakStyle.Happy | SpeakStyle.Neutral | SpeakStyle.Questioning,
		CanExecute = (a, p, o) => o is PersonObjectProvider po && po.People.All(p2 => p2.IsVisitor && p2.LotComponent.Map != p.LotComponent.Map) ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		OnSuccess = (a, p) => a.Role.Person.Pepify(Pep.InvitedInFriend)
	}) with { IconName = a => "Say_WelcomeIn" });
	public static readonly ActionType BribeForFriendship = ActionType.Register(TalkAction.Create("BribeForFriendship", p => p.Needs.Social <= 0.3f ? 4.2f : 0, new()
	{
		FriendshipGain = a => 25,
		TalkMinutes = 5,
		GoBadlyChance = a => 0.05f,
		RequiredAges = AgeGroup.Adult,
		RequiredPersonality = PersonalityType.Millionaire,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Excited | SpeakStyle.Questioning,
		PartnerSpeakStyle = SpeakStyle.Confident | SpeakStyle.Confused | SpeakStyle.Happy,
		CanExecute = (a, p, o) => o is PersonObjectProvider po && po.People.All(p2 => p2.IsVisitor && p2.LotComponent.Map != p.LotComponent.Map) ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		OnSuccess = (a, p) =>
		{
			// The bribe costs the lot 100 money, and only when the talk succeeds.
			p.LotComponent.ChangeMoney(-100);
			a.Role.Person.Pepify(Pep.BribedFriendship);
		}
	}));
	public static readonly ActionType InspectBaby = ActionType.Register(TalkAction.Create("InspectBaby", p => 5, new()
	{
		FriendshipGain = a => 10,
		TalkMinutes = 5,
		GoBadlyChance = a => 0.15f,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Confused | SpeakStyle.Excited | SpeakStyle.Happy,
		RequiredAges = AgeGroup.Child,
		RequiredPartnerAges = AgeGroup.Baby,
	}));
	public static readonly ActionType AnnouncePregnancy = ActionType.Register(TalkAction.Create("AnnouncePregnancy", (Func<Person, float>)(p => 5), new()
	{
		FriendshipGain = a => 50,
		TalkMinutes = 10,
		GoBadlyChance = a => 0.15f,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Excited | SpeakStyle.Happy | SpeakStyle.Shocked,
		CanExecute = (a, p, o) => o is PersonObjectProvider po && po.People.All(p2 => p2.Map != p.Map),
		OnSuccess = (a, p) => a.Role.Person.Pepify(Pep.FriendIsPregnant)
	}));

	public static readonly ActionType OrderDrinks = ActionType.Register(new ActionType.TypeSettings("OrderDrinks", ObjectCategory.People, typeof(OrderDrinkAction))
	{
		PossibleArguments = OrderDrinkAction.PossibleArguments,
		RequiredPartnerEmployment = LotType.Bar,
		Ai = { PassivePriority = p => 0.2f, CanDoRandomly = true },
		RequiredAges = AgeGroup.Adult
	});


	public static readonly ActionType Talk = ActionType.Register(TalkAction.Create("Friendly/Talk", p => 2, new()
	{
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 10,
		FriendshipGain = a => 15,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Happy | SpeakStyle.Neutral | SpeakStyle.Questioning,
	}));

	public static readonly ActionType AskAboutDay = ActionType.Register(TalkAction.Create("Friendly/AskAboutDay", p => 2, new()
	{
		FriendshipGain = a => 10,
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 15,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Happy | SpeakStyle.Questioning,
		PartnerSpeakStyle = SpeakStyle.Happy | SpeakStyle.Neutral,
		RequiredPartnerAges = ~AgeGroup.Empty,
	}));

	public static readonly ActionType TellEngagingStory = ActionType.Register(TalkAction.Create("Friendly/TellEngagingStory", (Func<Person, float>)(p => p.Skills.Communication.CurrentPercentage), new()
	{
		FriendshipGain = a => 15,
		GoBadlyChance = a => 0.3f,
		TalkMinutes = 20,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Confident | SpeakStyle.Excited | SpeakStyle.Happy | SpeakStyle.Neutral,
		PartnerSpeakStyle = SpeakStyle.Excited | SpeakStyle.Questioning,
		RequiredSkill = (SkillType.Charisma, 2)
	}));
	public static readonly ActionType TellStory = ActionType.Register(TalkAction.Create("Friendly/TellStory", (Func<Person, float>)(p => p.Skills.Communication.CurrentPercentage), new()
	{
		FriendshipGain = a => 10,
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 20,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Excited | SpeakStyle.Happy | SpeakStyle.Neutral,
		PartnerSpeakStyle = SpeakStyle.Excited | SpeakStyle.Questioning,
	}));

	public static readonly ActionType TalkAboutWork = ActionType.Register(TalkAction.Create("Friendly/TalkAboutWork", p => 1.25f, new()
	{
		FriendshipGain = a => 10,
		GoBadlyChance = a => 0.25f,
		TalkMinutes = 15,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Negative,
		SpeakStyle = SpeakStyle.Confident | SpeakStyle.Happy | SpeakStyle.Neutral,
		CanExecute = (a, p, o) => p.Job != null && o.People.Any(p2 => p2.Job?.Type.EconomyType == p.Job.Type.EconomyType) ? CanExecuteResult.Yes : CanExecuteResult.NoOneFree,
		RequiredAges = AgeGroup.Adult
	}));

	public static readonly ActionType TalkAboutNeighborhood = ActionType.Register(TalkAction.Create("Friendly/TalkAboutNeighborhood", p => 2, new()
	{
		FriendshipGain = a => 25,
		GoBadlyChance = a => 0.1f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Happy | SpeakStyle.Neutral | SpeakStyle.Questioning,
		RequiredAges = AgeGroup.Adult,
	}));
	public static readonly ActionType TalkAboutOutdoors = ActionType.Register(TalkAction.Create("Friendly/TalkAboutOutdoors", p => 1, new()
	{
		FriendshipGain = a => 15,
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 5,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Happy | SpeakStyle.Neutral | SpeakStyle.Questioning,
	}));
	public static readonly ActionType TalkAboutFood = ActionType.Register(TalkAction.Create("Friendly/TalkAboutFood", p => p.Needs[NeedType.Hunger].Value <= p.Aspirations.Cooking * 128 + 256 ? p.Needs.Hunger * 0.5f : 0, new()
	{
		FriendshipGain = a => 5,
		GoBadlyChance = a => 0.35f,
		TalkMinutes = 5,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Excited | SpeakStyle.Happy | SpeakStyle.Neutral | SpeakStyle.Questioning,
	}));

	public static readonly ActionType DiscussWorkoutRegimen = ActionType.Register(TalkAction.Create("Friendly/DiscussWorkoutRegimen", p => p.Skills.Fitness.CurrentPercentage, new()
	{
		FriendshipGain = a => 10,
		TalkMinutes = 5,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Confident | SpeakStyle.Questioning,
		GoBadlyChance = a => 0.25f,
		RequiredSkill = (SkillType.Fitness, 5),
		RequiredAges = AgeGroup.Adult
	}));

	public static readonly ActionType CompareMuscleSize = ActionType.Register(TalkAction.Create("Friendly/CompareMuscleSize", p => p.Skills.Fitness.CurrentPercentage, new()
	{
		FriendshipGain = a => 20,
		TalkMinutes = 10,
		GoBadlyChance = a => 0.45f,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Confident | SpeakStyle.Excited | SpeakStyle.Questioning,
		RequiredSkill = (SkillType.Fitness, 3),
		CanExecute = (a, p, o) => p.SharedTraits.PlayerCharacterness.Value + o.People.FirstOrDefault()?.SharedTraits.PlayerCharacterness.Value > 0.8f && !SpecialOccasion.Halloween.IsOccuring() ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		RequiredAges = AgeGroup.Adult
	}));

	public static readonly ActionType GushAboutPartner = ActionType.Register(TalkAction.Create("Friendly/GushAboutPartner", p => 0.35f, new()
	{
		FriendshipGain = a => 5,
		TalkMinutes = 5,
		GoBadlyChance = a => 0.8f,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Flirty,
		SpeakStyle = SpeakStyle.Bored | SpeakStyle.Childish | SpeakStyle.Excited,
		PartnerSpeakStyle = SpeakStyle.Excited | SpeakStyle.Questioning,
		CanExecute = (a, p, o) => p.Partner != null && o.People.Any(q => q != p.Partner && q.InteractingPeople.Contains(p.Partner)) ? CanExecuteResult.Yes : CanExecuteResult.NoOneFree,
		RequiredAges = AgeGroup.Adult
	}));

	public static readonly ActionType AskAboutGamingRig = ActionType.Register(TalkAction.Create("Friendly/AskAboutGamingRig", p => 0.75f, new()
	{
		FriendshipGain = a => 10,
		TalkMinutes = 5,
		GoBadlyChance = a => 0.25f,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Excited | SpeakStyle.Questioning,
		PartnerSpeakStyle = SpeakStyle.Bored | SpeakStyle.Confused | SpeakStyle.Happy,
		RequiredSkill = (SkillType.Gaming, 3)
	}));
	public static readonly ActionType AskAboutComputerSpecs = ActionType.Register(TalkAction.Create("Friendly/AskAboutComputerSpecs", p => 0.75f, new()
	{
		FriendshipGain = a => 10,
		TalkMinutes = 5,
		GoBadlyChance = a => 0.15f,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Excited | SpeakStyle.Questioning,
		PartnerSpeakStyle = SpeakStyle.Bored | SpeakStyle.Confused | SpeakStyle.Happy,
		RequiredSkill = (SkillType.Programming, 3)
	}));

	public static readonly ActionType BoastAboutPagesWritten = ActionType.Register(TalkAction.Create("Friendly/BoastAboutPagesWritten", p => 0.75f, new()
	{
		FriendshipGain = a => 10,
		TalkMinutes = 5,
		GoBadlyChance = a => 0.25f,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Confident | SpeakStyle.Excited | SpeakStyle.Happy,
		PartnerSpeakStyle = SpeakStyle.Bored | SpeakStyle.Confused | SpeakStyle.Happy,
		RequiredSkill = (SkillType.Writing, 3),
		RequiredAges = AgeGroup.Adult
	}));

	public static readonly ActionType PoseMathPuzzle = ActionType.Register(TalkAction.Create("Friendly/PoseMathPuzzle", p => 0.65f, new()
	{
		FriendshipGain = a => 25,
		TalkMinutes = 10,
		GoBadlyChance = a => 0.15f,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Confident | SpeakStyle.Happy,
		PartnerSpeakStyle = SpeakStyle.Confident | SpeakStyle.Confused | SpeakStyle.Happy,
		RequiredPersonality = PersonalityType.Thinker
	}));
	public static readonly ActionType ExpressFearOfCrowds = ActionType.Register(TalkAction.Create("Friendly/ExpressFearOfCrowds", p => 0.65f, new()
	{
		FriendshipGain = a => 20,
		TalkMinutes = 10,
		GoBadlyChance = a => 0.1f,
		EmoteCategory = EmoteCategory.Negative,
		SpeakStyle = SpeakStyle.Confused | SpeakStyle.Scared,
		PartnerSpeakStyle = SpeakStyle.Affirmative | SpeakStyle.Confused | SpeakStyle.Happy,
		RequiredPersonality = PersonalityType.Introverted,
	}));
	public static readonly ActionType TalkAboutNaps = ActionType.Register(TalkAction.Create("Friendly/TalkAboutNaps", p => 0.85f, new()
	{
		FriendshipGain = a => 10,
		TalkMinutes = 5,
		GoBadlyChance = a => 0.15f,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Bored | SpeakStyle.Happy,
		PartnerSpeakStyle = SpeakStyle.Affirmative | SpeakStyle.Confused | SpeakStyle.Happy | SpeakStyle.Questioning,
		RequiredPersonality = PersonalityType.Lazy
	}));
	public static readonly ActionType TalkAboutWatchingTv = ActionType.Register(TalkAction.Create("Friendly/TalkAboutWatchingTv", p => 0.65f, new()
	{
		FriendshipGain = a => 10,
		TalkMinutes = 5,
		GoBadlyChance = a => 0.15f,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Bored | SpeakStyle.Excited | SpeakStyle.Happy,
		PartnerSpeakStyle = SpeakStyle.Affirmative | SpeakStyle.Happy | SpeakStyle.Questioning,
		RequiredPersonality = PersonalityType.Lazy
	}));

	public static readonly ActionType InviteToHousehold = ActionType.Register(new ActionType.TypeSettings("Friendly/InviteToHousehold", ObjectCategory.People, typeof(InviteToHouseholdAction))
	{
		CanExecute = (ap, p, o) => o is PersonObjectProvider d && d.People.All(p => p.IsVisitor) && ActionType.HasSpaceInHousehold(ap, p, o) ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		IconName = a => ((PersonObjectProvider)a.TargetObjectProvider).InternalFakedObject!.Personality.PlayerFriendly.HasValue ? "Action_AlwaysDelight" : "Action_Delight",
		RequiredAges = AgeGroup.Adult
	});

	/// <summary>
	/// A photographic memory makes this four times as likely; introversion scales it from 1.5 down
	/// to 0.2.
	/// </summary>
	public static readonly ActionType AskToTellStory = ActionType.Register(TalkAction.Create("Friendly/AskToTellStory", p => (p.Traits.PhotographicMemory == true ? 2f : 0.5f) * p.Personality.IntroExtro.ToUntypedLerp(1.5f, 0.2f), new()
	{
		FriendshipGain = a => 15,
		GoBadlyChance = a => 0.88f,
		TalkMinutes = 20,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Excited | SpeakStyle.Questioning | SpeakStyle.Thinking,
		PartnerSpeakStyle = SpeakStyle.Excited | SpeakStyle.Happy | SpeakStyle.Neutral | SpeakStyle.Thinking,
		RequiredAges = AgeGroup.Child,
		RequiredPartnerAges = AgeGroup.Adult,
		SuccessEmotion = (EmotionModifier.InterestingStory, 3, TimeSpan.FromHours(1))
	}));

	public static readonly ActionType ComplainAboutAdults = ActionType.Register(TalkAction.Create("Friendly/ComplainAboutAdults", p => (200 - p.Needs.Social) * 0.1f, new()
	{
		FriendshipGain = a => 15,
		GoBadlyChance = a => 0.45f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Angry | SpeakStyle.Annoyed | SpeakStyle.Happy | SpeakStyle.Questioning,
		RequiredAges = AgeGroup.Child,
		RequiredPartnerAges = AgeGroup.Child,
	}));
	public static readonly ActionType ComplainAboutParent = ActionType.Register(TalkAction.Create("Friendly/ComplainAboutParent", p => (200 - p.Needs.Social) * 0.1f, new()
	{
		FriendshipGain = a => 15,
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Angry | SpeakStyle.Annoyed | SpeakStyle.Happy | SpeakStyle.Questioning,
		CanExecute = (a, p, o) => o is PersonObjectProvider d && d.People.Any(q => q.Age.IsAdult && (q.PartnerId == p.Family.ParentId[0] || q.PartnerId == p.Family.ParentId[1])) ? CanExecuteResult.Yes : CanExecuteResult.NoOneFree,
		RequiredAges = AgeGroup.Child
	}));
	/// <summary>
	/// This falls off as the entertainment value rises and goes negative above 33.
	/// </summary>
	public static readonly ActionType TalkAboutCartoons = ActionType.Register(TalkAction.Create("Friendly/TalkAboutCartoons", p => (33 - p.Needs[NeedType.Entertainment].Value) * 0.05f, new()
	{
		FriendshipGain = a => 15,
		GoBadlyChance = a => 0.3f,
		TalkMinutes = 20,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Excited | SpeakStyle.Happy | SpeakStyle.Thinking,
		RequiredAges = AgeGroup.Child,
		RequiredPartnerAges = AgeGroup.Child,
	}));
	public static readonly ActionType TalkAboutSchool = ActionType.Register(TalkAction.Create("Friendly/TalkAboutSchool", p => (33 - p.Needs[NeedType.Entertainment].Value) * 0.05f, new()
	{
		FriendshipGain = a => 15,
		GoBadlyChance = a => 0.25f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Affirmative | SpeakStyle.Excited | SpeakStyle.Happy | SpeakStyle.Thinking,
		RequiredAges = AgeGroup.Child,
		RequiredPartnerAges = AgeGroup.Child,
	}));
	public static readonly ActionType TalkAboutFavoriteToys = ActionType.Register(TalkAction.Create("Friendly/TalkAboutFavoriteToys", p => (33 - p.Needs[NeedType.Entertainment].Value) * 0.05f, new()
	{
		FriendshipGain = a => 10,
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 20,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Excited | SpeakStyle.Happy | SpeakStyle.Thinking,
		PartnerSpeakStyle = SpeakStyle.Affirmative | SpeakStyle.Excited | SpeakStyle.Happy,
		RequiredAges = AgeGroup.Child,
		RequiredPartnerAges = ~AgeGroup.Empty,
	}));

	public static readonly ActionType AskAboutFamilyWellbeing = ActionType.Register(TalkAction.Create("Friendly/AskAboutFamilyWellbeing", p => 1.65f, new()
	{
		FriendshipGain = a => 15,
		GoBadlyChance = a => 0.5f,
		TalkMinutes = 15,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Affirmative | SpeakStyle.Confused | SpeakStyle.Excited | SpeakStyle.Happy | SpeakStyle.Questioning,
		RequiredPersonality = PersonalityType.FamilyFocused,
		CanExecute = (a, p, o) => p.Family.Members.Any(p2 => p2 != p && !p2.HasDied) ? CanExecuteResult.Yes : CanExecuteResult.FamilyDead
	}));

	public static readonly ActionType TalkAboutFamily = ActionType.Register(TalkAction.Create("Friendly/TalkAboutFamily", p => 1.65f, new()
	{
		FriendshipGain = a => 15,
		GoBadlyChance = a => 0.5f,
		TalkMinutes = 15,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Affirmative | SpeakStyle.Confused | SpeakStyle.Excited | SpeakStyle.Happy | SpeakStyle.Questioning,
		RequiredPersonality = PersonalityType.FamilyFocused,
		CanExecute = (a, p, o) => p.Family.Members.Any(p2 => p2 != p && !p2.HasDied) ? CanExecuteResult.Yes : CanExecuteResult.FamilyDead
	}));

	public static readonly ActionType DebatePineappleOnPizza = ActionType.Register(TalkAction.Create("Friendly/DebatePineappleOnPizza", p => 1.2f, new()
	{
		FriendshipGain = a => 10,
		GoBadlyChance = a => 0.1f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Affirmative | SpeakStyle.Annoyed | SpeakStyle.Confident | SpeakStyle.Confused | SpeakStyle.Disagreeing | SpeakStyle.Excited,
		RequiredPersonality = PersonalityType.Foodie,
		OnFailure = (a, p) => a.Role.Person.Pepify(Pep.NonFoodie)
	}));
	public static readonly ActionType DiscussFineDining = ActionType.Register(TalkAction.Create("Friendly/DiscussFineDining", p => 1.2f, new()
	{
		FriendshipGain = a => 15,
		GoBadlyChance = a => 0.25f,
		TalkMinutes = 15,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Disagreeing | SpeakStyle.Excited | SpeakStyle.Happy | SpeakStyle.Neutral,
		RequiredPersonality = PersonalityType.Foodie
	}));
	public static readonly ActionType TalkAboutSpicyFood = ActionType.Register(TalkAction.Create("Friendly/TalkAboutSpicyFood", p => 1.2f, new()
	{
		FriendshipGain = a => 10,
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Disagreeing | SpeakStyle.Excited | SpeakStyle.Happy | SpeakStyle.Neutral,
		RequiredPersonality = PersonalityType.Foodie
	}));
	/// <summary>
	/// A fixed priority of 0 means the AI never picks this on its own.
	/// </summary>
	public static readonly ActionType AskMedicalHistory = ActionType.Register(TalkAction.Create("Friendly/AskMedicalHistory", p => 0, new()
	{
		FriendshipGain = a => 5,
		GoBadlyChance = a => 0.7f,
		TalkMinutes = 15,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Affirmative | SpeakStyle.Neutral | SpeakStyle.Questioning,
		RequiredJob = JobType.Doctor
	}));

	public static readonly ActionType TalkAboutNatureWalks = ActionType.Register(TalkAction.Create("Friendly/TalkAboutNatureWalks", p => 1.2f, new()
	{
		FriendshipGain = a => 10,
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Excited | SpeakStyle.Happy,
		RequiredPersonality = PersonalityType.Outdoorsy
	}));
	public static readonly ActionType CriticizeDeforestation = ActionType.Register(TalkAction.Create("Friendly/CriticizeDeforestation", p => 1.2f, new()
	{
		FriendshipGain = a => 10,
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Angry | SpeakStyle.Annoyed | SpeakStyle.Disagreeing | SpeakStyle.Sad,
		RequiredPersonality = PersonalityType.Outdoorsy
	}));

	public static readonly ActionType DiscussNpP = ActionType.Register(TalkAction.Create("Friendly/DiscussNpP", p => 1.2f, new()
	{
		FriendshipGain = a => 15,
		GoBadlyChance = a => 0.25f,
		TalkMinutes = 15,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Confident | SpeakStyle.Disagreeing | SpeakStyle.Excited | SpeakStyle.Thinking,
		RequiredPersonality = PersonalityType.Thinker,
		RequiredSkill = (SkillType.Reasoning, 5)
	}));
	public static readonly ActionType BragAboutComputer = ActionType.Register(TalkAction.Create("Friendly/BragAboutComputer", p => 1.2f, new()
	{
		FriendshipGain = a => 15,
		GoBadlyChance = a => 0.25f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Confident | SpeakStyle.Excited,
		RequiredPersonality = PersonalityType.Techie,
	}));
	public static readonly ActionType DiscussHomeAutomation = ActionType.Register(TalkAction.Create("Friendly/DiscussHomeAutomation", p => 1.2f, new()
	{
		FriendshipGain = a => 10,
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Affirmative | SpeakStyle.Confident | SpeakStyle.Confused | SpeakStyle.Neutral | SpeakStyle.Questioning,
		RequiredPersonality = PersonalityType.Techie,
	}));

	public static readonly ActionType AskIfSingle = ActionType.Register(TalkAction.Create("Friendly/AskIfSingle", p => 1, new()
	{
		FriendshipGain = a => 15,
		TalkMinutes = 5,
		GoBadlyChance = a => 0.1f,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Flirty,
		SpeakStyle = SpeakStyle.Childish | SpeakStyle.Happy | SpeakStyle.Neutral | SpeakStyle.Questioning,
		OnSuccess = (a, p) => p.Memories.GainMemory(Memory.MemoryType.AskedForRelationship, a.Role.Object),
		OnFailure = (a, p) => a.Role.Person.Pepify(Pep.PersonInRelationship),
		CanExecute = (a, p, o) => o is PersonObjectProvider d && d.People.All(pE => pE.Age.IsAdult && pE.Partner == null) && p.LotComponent.Map.Objects.OfType<LotOccupancyTrigger>().Any(l => l.People.Any() && l.LotType != LotType.Types["VetClinic"]) ? CanExecuteResult.Yes : CanExecuteResult.NoOneFree,
		RequiredPartnerAges = AgeGroup.Adult
	}));

	public static readonly ActionType SuggestThriftstores = ActionType.Register(TalkAction.Create("Friendly/SuggestThriftstores", p => 1.2f, new()
	{
		FriendshipGain = a => 10,
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 5,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Affirmative | SpeakStyle.Confident | SpeakStyle.Questioning,
		RequiredPersonality = PersonalityType.Thrifty
	}));
	public static readonly ActionType EnthuseAboutCoupons = ActionType.Register(TalkAction.Create("Friendly/EnthuseAboutCoupons", p => 1.2f, new()
	{
		FriendshipGain = a => 10,
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 5,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Affirmative | SpeakStyle.Confident | SpeakStyle.Questioning,
		RequiredPersonality = PersonalityType.Thrifty
	}));
	public static readonly ActionType TalkAboutBestSpots = ActionType.Register(TalkAction.Create("Friendly/TalkAboutBestSpots", p => 1.2f, new()
	{
		FriendshipGain = a => 15,
		GoBadlyChance = a => 0.2f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Confident | SpeakStyle.Excited | SpeakStyle.Happy | SpeakStyle.Thinking,
		RequiredPersonality = PersonalityType.CityNative
	}));

	public static readonly ActionType TalkAboutBestToy = ActionType.Register(TalkAction.Create("Friendly/TalkAboutBestToy", p => 1.2f, new()
	{
		FriendshipGain = a => 15,
		GoBadlyChance = a => 0.2f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Affirmative | SpeakStyle.Excited | SpeakStyle.Happy | SpeakStyle.Thinking,
		RequiredAges = AgeGroup.Child,
	}));
	public static readonly ActionType TeachLifeLesson = ActionType.Register(TalkAction.Create("Friendly/TeachLifeLesson", p => 1.2f * p.SharedPersonality.IntroExtro.ToUntypedLerp(0.5f, 2f), new()
	{
		FriendshipGain = a => 15,
		GoBadlyChance = a => 0.55f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Confident | SpeakStyle.Disagreeing | SpeakStyle.Excited | SpeakStyle.Happy,
		PartnerSpeakStyle = SpeakStyle.Angry | SpeakStyle.Annoyed | SpeakStyle.Bored | SpeakStyle.Happy | SpeakStyle.Neutral,
		RequiredAges = AgeGroup.Adult,
		RequiredPartnerAges = ~AgeGroup.Adult,
	}));

	public static readonly ActionType HowYouveGrown = ActionType.Register(TalkAction.Create("Friendly/HowYouveGrown", p => 1.2f, new()
	{
		FriendshipGain = a => 10,
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 5,
		EmoteCategory = EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Excited | SpeakStyle.Happy | SpeakStyle.Shocked,
		PartnerSpeakStyle = SpeakStyle.Annoyed | SpeakStyle.Bored,
		RequiredAges = AgeGroup.Adult,
		RequiredPartnerAges = ~AgeGroup.Adult,
	}));
	public static readonly ActionType ComparePhysicalFeatures = ActionType.Register(TalkAction.Create("Friendly/ComparePhysicalFeatures", p => 1.2f, new()
	{
		FriendshipGain = a => 10,
		GoBadlyChance = a => 0.1f,
		TalkMinutes = 5,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Affirmative | SpeakStyle.Confused | SpeakStyle.Excited | SpeakStyle.Questioning,
		RequiredPartnerAges = ~AgeGroup.Adult,
		CanExecute = (a, p, o) => p.PhysicalAge.IsAdult || o.People.TryFind(p2 => p2.PhysicalAge.IsAdult) != null ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
	}));

	public static readonly ActionType AskAboutCareerDreams = ActionType.Register(TalkAction.Create("Friendly/AskAboutCareerDreams", p => 1.2f, new()
	{
		FriendshipGain = a => 15,
		GoBadlyChance = a => 0.3f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Affirmative | SpeakStyle.Confused | SpeakStyle.Excited | SpeakStyle.Happy | SpeakStyle.Questioning,
		PartnerSpeakStyle = SpeakStyle.Annoyed | SpeakStyle.Confused | SpeakStyle.Excited | SpeakStyle.Happy | SpeakStyle.Thinking,
		RequiredAges = AgeGroup.Adult,
		RequiredPartnerAges = AgeGroup.Child,
	}));
	public static readonly ActionType AskAboutParenting = ActionType.Register(TalkAction.Create("Friendly/AskAboutParenting", p => 1.2f, new()
	{
		FriendshipGain = a => 15,
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 15,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Confused | SpeakStyle.Questioning | SpeakStyle.Scared,
		PartnerSpeakStyle = SpeakStyle.Affirmative | SpeakStyle.Confident | SpeakStyle.Happy | SpeakStyle.Neutral,
		RequiredAges = AgeGroup.Adult,
		RequiredPartnerAges = AgeGroup.Adult,
		CanExecute = (a, p, o) => p.Pregnancy?.IsPregnantForParentalLeave != true || p.Family.Any(p2 => p2 is { Age: > AgeGroup.Teen, IsPlayer: true }) ? CanExecuteResult.Yes : CanExecuteResult.FutureParent
	}));

	/// <summary>
	/// Five explain topics are registered, each with its own action name. CanExecute always returns
	/// Invalid, so none can be started from the menu.
	/// </summary>
	public static readonly ActionType[] ExplainActivities = new[] { "Skills", "Travel", "Cooking", "Relaxing", "Games" }.Select(s => ActionType.Register(TalkAction.Create("Friendly/Explain" + s, _ => 0, new()
	{
		FriendshipGain = a => 0,
		GoBadlyChance = a => 0,
		TalkMinutes = 60,
		CanExecute = (a, p, o) => CanExecuteResult.Invalid,
		CanDoRandomly = false,
		FakeDisplayNames = (_, name) => SharedStrings.Action["Friendly/Explain/" + name + "_F"]
	}))).ToArray();

	public static readonly ActionType ExpressPregnancyConcerns = ActionType.Register(TalkAction.Create("Friendly/ExpressPregnancyConcerns", p => 1.2f, new()
	{
		FriendshipGain = a => 15,
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Confused | SpeakStyle.Questioning | SpeakStyle.Scared,
		PartnerSpeakStyle = SpeakStyle.Affirmative | SpeakStyle.Confident | SpeakStyle.Happy | SpeakStyle.Neutral,
		RequiredPartnerAges = AgeGroup.Adult,
		CanExecute = (a, p, o) => p.Pregnancy?.IsPregnantForParentalLeave != true && p.Family.Any(p2 => p2 is { Age: > AgeGroup.Teen, IsPlayer: true }) ? CanExecuteResult.Yes : CanExecuteResult.Invalid
	}));

	public static readonly ActionType TellJoke = ActionType.Register(TalkAction.CreateFunny("TellJoke", p => 1.35f, new()
	{
		FriendshipGain = a => 5,
		GoBadlyChance = a => 0.25f,
		TalkMinutes = 5,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Childish | SpeakStyle.Happy,
		PartnerSpeakStyle = SpeakStyle.Happy | SpeakStyle.Questioning,
	}, 5000));
	public static readonly ActionType TellFunnyStory = ActionType.Register(TalkAction.CreateFunny("TellFunnyStory", p => 1.35f, new()
	{
		FriendshipGain = a => 5,
		GoBadlyChance = a => 0.35f,
		TalkMinutes = 20,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Childish | SpeakStyle.Happy,
		PartnerSpeakStyle = SpeakStyle.Happy | SpeakStyle.Questioning,
	}, 15000));
	public static readonly ActionType TellRidiculousStory = ActionType.Register(TalkAction.CreateFunny("TellRidiculousStory", p => 1.0f, new()
	{
		FriendshipGain = a => 25,
		GoBadlyChance = a => 0.45f,
		TalkMinutes = 20,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Childish | SpeakStyle.Confident | SpeakStyle.Happy,
		PartnerSpeakStyle = SpeakStyle.Confused | SpeakStyle.Happy | SpeakStyle.Questioning,
	}, 15000, 3));
	public static readonly ActionType TellComplexJoke = ActionType.Register(TalkAction.CreateFunny("TellComplexJoke", p => 1.0f, new()
	{
		FriendshipGain = a => 10,
		GoBadlyChance = a => 0.85f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Childish | SpeakStyle.Happy,
		PartnerSpeakStyle = SpeakStyle.Confused | SpeakStyle.Happy | SpeakStyle.Questioning,
	}, 10000, 2));
	public static readonly ActionType PlayTrick = ActionType.Register(TalkAction.CreateFunny("PlayTrick", p => 1.25f, new()
	{
		FriendshipGain = a => 15,
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 15,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Childish | SpeakStyle.Happy | SpeakStyle.Neutral,
		PartnerSpeakStyle = SpeakStyle.Annoyed | SpeakStyle.Happy | SpeakStyle.Shocked,
	}, 20000, 4));
	public static readonly ActionType JokeAboutWork = ActionType.Register(TalkAction.CreateFunny("JokeAboutWork", p => p.Job == null ? 0 : 1.35f, new()
	{
		FriendshipGain = a => 20,
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 20,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Bored | SpeakStyle.Childish | SpeakStyle.Happy,
		PartnerSpeakStyle = SpeakStyle.Bored | SpeakStyle.Happy | SpeakStyle.Questioning,
		CanExecute = (a, p, o) => p.Job != null && o.People.Any(p2 => p2.Job?.Type.EconomyType == p.Job.Type.EconomyType) ? CanExecuteResult.Yes : CanExecuteResult.NoOneFree,
		RequiredAges = AgeGroup.Adult,
	}, 12000));
	/// <summary>
	/// A jobless asker gets at least 1.35, or 350 minus their humour skill if that is higher;
	/// someone with a job gets 0.
	/// </summary>
	public static readonly ActionType JokeAboutOwnUnemployment = ActionType.Register(TalkAction.CreateFunny("JokeAboutOwnUnemployment", p => p.Job != null ? 0 : Math.Max(1.35f, 350 - p.Story.Skills.Get(SkillType.Humor)), new()
	{
		FriendshipGain = a => 20,
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 20,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Bored | SpeakStyle.Childish | SpeakStyle.Happy | SpeakStyle.Sad,
		PartnerSpeakStyle = SpeakStyle.Happy | SpeakStyle.Questioning | SpeakStyle.Sad,
		CanExecute = (a, p, o) => p.Job == null ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		RequiredAges = AgeGroup.Adult,
	}, 12000));
	public static readonly ActionType JokeAboutTreadmillAccidents = ActionType.Register(TalkAction.CreateFunny("JokeAboutTreadmillAccidents", p => 1.35f, new()
	{
		FriendshipGain = a => 25,
		GoBadlyChance = a => 0.3f,
		TalkMinutes = 15,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Childish | SpeakStyle.Confident | SpeakStyle.Happy,
		PartnerSpeakStyle = SpeakStyle.Annoyed | SpeakStyle.Happy | SpeakStyle.Shocked,
		RequiredSkill = (SkillType.Fitness, 2),
		RequiredAges = AgeGroup.Adult,
	}, 15000));
	public static readonly ActionType JokeAboutWritingStyle = ActionType.Register(TalkAction.CreateFunny("JokeAboutWritingStyle", p => 1.35f, new()
	{
		FriendshipGain = a => 10,
		GoBadlyChance = a => 0.3f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Childish | SpeakStyle.Confident | SpeakStyle.Happy,
		PartnerSpeakStyle = SpeakStyle.Happy | SpeakStyle.Neutral | SpeakStyle.Questioning,
		RequiredSkill = (SkillType.Writing, 3),
		RequiredAges = AgeGroup.Adult,
	}, 13000));
	public static readonly ActionType JokeAboutAromance = ActionType.Register(TalkAction.CreateFunny("JokeAboutAromance", p => 1.35f, new()
	{
		FriendshipGain = a => 15,
		GoBadlyChance = a => 0.53f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Childish | SpeakStyle.Confident | SpeakStyle.Happy | SpeakStyle.Neutral,
		PartnerSpeakStyle = SpeakStyle.Confused | SpeakStyle.Happy | SpeakStyle.Questioning,
		RequiredPersonality = PersonalityType.Aromantic,
		RequiredAges = AgeGroup.Adult,
	}, 16000));
	public static readonly ActionType JokeAboutAsexuality = ActionType.Register(TalkAction.CreateFunny("JokeAboutAsexuality", p => 1.35f, new()
	{
		FriendshipGain = a => 15,
		GoBadlyChance = a => 0.53f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Childish | SpeakStyle.Confident | SpeakStyle.Happy | SpeakStyle.Neutral,
		PartnerSpeakStyle = SpeakStyle.Confused | SpeakStyle.Happy | SpeakStyle.Questioning,
		RequiredPersonality = PersonalityType.Asexual,
		RequiredAges = AgeGroup.Adult,
	}, 16000));

	/// <summary>
	/// A required level of 0 is a Humor check, 5 and above checks Intelligence, and anything else
	/// checks Reasoning. Each tuple becomes its own "TellJokeAbout…" entry.
	/// </summary>
	public static readonly ActionType[] TellJokeAboutSomething = new[] { ("Grammar", 3, AgeGroup.Adult), ("Semantics", 3, AgeGroup.Adult), ("Chemistry", 5, AgeGroup.Adult), ("Physics", 5, AgeGroup.Adult), ("AdultActivities", 0, AgeGroup.Child), ("School", 1, AgeGroup.Child), ("Jobs", 1, AgeGroup.Child), ("Food", 2, AgeGroup.Child), ("HairColor", 1, AgeGroup.Child | AgeGroup.Adult), ("MenInBars", 1, AgeGroup.Child | AgeGroup.Adult), ("Pets", 2, AgeGroup.Child | AgeGroup.Adult), ("Animals", 2, AgeGroup.Child | AgeGroup.Adult) }.Select(d => ActionType.Register(TalkAction.CreateFunny("TellJokeAbout" + d.Item1, p => 1.35f, new()
	{
		FriendshipGain = a => 15,
		GoBadlyChance = a => 0.2f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Childish | SpeakStyle.Confident | SpeakStyle.Happy,
		PartnerSpeakStyle = SpeakStyle.Happy | SpeakStyle.Neutral | SpeakStyle.Questioning,
		RequiredSkill = (d.Item2 == 0 ? SkillType.Humor : d.Item2 >= 5 ? SkillType.Intelligence : SkillType.Reasoning, d.Item2),
		RequiredAges = d.Item3,
	}))).ToArray();

	public static readonly ActionType TellDadJoke = ActionType.Register(TalkAction.CreateFunny("TellDadJoke", p => 1.35f, new()
	{
		FriendshipGain = a => 20,
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 5,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Childish | SpeakStyle.Confident | SpeakStyle.Happy,
		PartnerSpeakStyle = SpeakStyle.Annoyed | SpeakStyle.Happy | SpeakStyle.Questioning,
		RequiredAges = AgeGroup.Adult,
		RequiredPartnerAges = AgeGroup.Child,
		CanExecute = (a, p, o) => o is PersonObjectProvider d && d.People.Any(q => q.Personality.Humorless != Humorless.Stripped) ? CanExecuteResult.Yes : CanExecuteResult.NoOneFree
	}, 10000));
	public static readonly ActionType JokeAboutFamilyGatherings = ActionType.Register(TalkAction.CreateFunny("JokeAboutFamilyGatherings", p => 1.35f, new()
	{
		FriendshipGain = a => 10,
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Childish | SpeakStyle.Excited | SpeakStyle.Happy,
		RequiredPersonality = PersonalityType.FamilyFocused,
		CanExecute = (a, p, o) => p.Family.Members.Any(p2 => p2 != p && !p2.HasDied) ? CanExecuteResult.Yes : CanExecuteResult.FamilyDead
	}, 10000));
	public static readonly ActionType JokeAboutTrees = ActionType.Register(TalkAction.CreateFunny("JokeAboutTrees", p => 1.35f, new()
	{
		FriendshipGain = a => 10,
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 5,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Childish | SpeakStyle.Excited | SpeakStyle.Happy,
		RequiredPersonality = PersonalityType.Outdoorsy
	}, 10000));
	public static readonly ActionType JokeAboutSmartHome = ActionType.Register(TalkAction.CreateFunny("JokeAboutSmartHome", p => 1.35f, new()
	{
		FriendshipGain = a => 10,
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 5,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Annoyed | SpeakStyle.Childish | SpeakStyle.Excited | SpeakStyle.Happy,
		RequiredPersonality = PersonalityType.Techie
	}, 10000));
	public static readonly ActionType JokeAboutOverspending = ActionType.Register(TalkAction.CreateFunny("JokeAboutOverspending", p => 1.35f, new()
	{
		FriendshipGain = a => 10,
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 5,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Childish | SpeakStyle.Disagreeing | SpeakStyle.Excited,
		RequiredPersonality = PersonalityType.Thrifty
	}, 10000));
	public static readonly ActionType TalkAboutFunnyCityName = ActionType.Register(TalkAction.CreateFunny("TalkAboutFunnyCityName", p => 1.35f, new()
	{
		FriendshipGain = a => 10,
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 5,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Childish | SpeakStyle.Confused | SpeakStyle.Excited,
		RequiredPersonality = PersonalityType.CityNative
	}, 10000));

	/// <summary>
	/// Disagreeableness raises the likelihood and neuroticism adds to it, using fixed weights.
	/// </summary>
	public static readonly ActionType Insult = ActionType.Register(TalkAction.CreateMean("Insult", p => p.Personality.AgreeableDisagreeable * -0.402935f + p.Personality.Neuroticism * 0.6720265f, new()
	{
		FriendshipGain = a => 25,
		GoBadlyChance = a => 0.25f,
		TalkMinutes = 5,
		EmoteCategory = EmoteCategory.Negative,
		SpeakStyle = SpeakStyle.Angry | SpeakStyle.Childish | SpeakStyle.Confident,
		PartnerSpeakStyle = SpeakStyle.Annoyed | SpeakStyle.Sad | SpeakStyle.Scared | SpeakStyle.Shocked,
		RequiredPartnerAges = ~AgeGroup.Empty,
	}));
	public static readonly ActionType ImplyMotherIsCamel = ActionType.Register(TalkAction.CreateMean("ImplyMotherIsCamel", p => p.Personality.Neuroticism * 0.3365135f + p.Personality.Humorless.PersonalityValue() * -0.40264642f, new()
	{
		FriendshipGain = a => 15,
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 5,
		EmoteCategory = EmoteCategory.Negative,
		SpeakStyle = SpeakStyle.Angry | SpeakStyle.Childish | SpeakStyle.Confident,
		PartnerSpeakStyle = SpeakStyle.Annoyed | SpeakStyle.Sad | SpeakStyle.Scared | SpeakStyle.Shocked,
	}));
	/// <summary>
	/// At humour skill 350 or below a small bonus is added.
	/// </summary>
	public static readonly ActionType MakeFunOfUnemployment = ActionType.Register(TalkAction.CreateMean("MakeFunOfUnemployment", p => p.Personality.Neuroticism * 0.3583774f + p.Personality.Humorless.PersonalityValue() * -0.85251874f + (p.Story.Skills.Get(SkillType.Humor) <= 350 ? 0.19057207f : 0), new()
	{
		FriendshipGain = a => 25,
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.Travel | EmoteCategory.Negative,
		SpeakStyle = SpeakStyle.Angry | SpeakStyle.Childish | SpeakStyle.Confident,
		PartnerSpeakStyle = SpeakStyle.Annoyed | SpeakStyle.Sad | SpeakStyle.Scared | SpeakStyle.Shocked,
		CanExecute = (a, p, o) => o is PersonObjectProvider po && po.People.Any(p2 => p2.Job != null || p2.LotComponent.HasMoneyIncome) ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		RequiredAges = AgeGroup.Child | AgeGroup.Adult,
	}));
	public static readonly ActionType MakeFunOfLaziness = ActionType.Register(TalkAction.CreateMean("MakeFunOfLaziness", p => p.Personality.Neuroticism * 0.42260018f + p.Personality.Conscientiousness * -0.29936627f + p.Personality.Humorless.PersonalityValue() * -0.65493315f, new()
	{
		FriendshipGain = a => 20,
		GoBadlyChance = a => 0.25f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.Travel | EmoteCategory.Negative,
		SpeakStyle = SpeakStyle.Angry | SpeakStyle.Childish | SpeakStyle.Confident,
		PartnerSpeakStyle = SpeakStyle.Annoyed | SpeakStyle.Sad | SpeakStyle.Scared | SpeakStyle.Shocked,
		CanExecute = (a, p, o) => o is PersonObjectProvider po && po.People.Any(p2 => p2.Skills.Conscientiousness.Percentages[1] <= 33) ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
	}));
	public static readonly ActionType MakeFunOfIntroversion = ActionType.Register(TalkAction.CreateMean("MakeFunOfIntroversion", p => p.Personality.Neuroticism * 0.28999087f + p.Personality.IntroExtro.ToUntypedLerp(0.3f, 0) + p.Personality.Humorless.PersonalityValue() * -0.61872286f, new()
	{
		FriendshipGain = a => 40,
		GoBadlyChance = a => 0.25f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.Negative,
		SpeakStyle = SpeakStyle.Angry | SpeakStyle.Childish | SpeakStyle.Confident,
		PartnerSpeakStyle = SpeakStyle.Annoyed | SpeakStyle.Sad | SpeakStyle.Scared | SpeakStyle.Shocked,
		CanExecute = (a, p, o) => o is PersonObjectProvider po && po.People.Any(p2 => p2.SharedPersonality.IntroExtro.ToUntypedLerp() <= 0.5f) ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		RequiredAges = AgeGroup.Adult
	}));
	public static readonly ActionType MakeFunOfNiceness = ActionType.Register(TalkAction.CreateMean("MakeFunOfNiceness", p => p.Personality.Neuroticism * 0.47041163f + p.Personality.AgreeableDisagreeable.ToUntypedLerp(0.3f, 0) + p.Personality.Humorless.PersonalityValue() * -0.2725568f, new()
	{
		FriendshipGain = a => 30,
		GoBadlyChance = a => 0.25f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.Negative,
		SpeakStyle = SpeakStyle.Angry | SpeakStyle.Childish | SpeakStyle.Confident,
		PartnerSpeakStyle = SpeakStyle.Annoyed | SpeakStyle.Sad | SpeakStyle.Scared | SpeakStyle.Shocked,
		CanExecute = (a, p, o) => o is PersonObjectProvider po && po.People.Any(p2 => p2.SharedPersonality.AgreeableDisagreeable.ToUntypedLerp() <= 0.5f) ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
	}));
	public static readonly ActionType ComplainAboutRelationship = ActionType.Register(TalkAction.CreateMean("ComplainAboutRelationship", p => p.Personality.Neuroticism * 1.93053f, new()
	{
		FriendshipGain = a => 25,
		GainRomancePercentage = a => -0.05f,
		GoBadlyChance = a => 0.25f,
		TalkMinutes = 5,
		EmoteCategory = EmoteCategory.Negative,
		SpeakStyle = SpeakStyle.Angry | SpeakStyle.Childish | SpeakStyle.Confident,
		PartnerSpeakStyle = SpeakStyle.Annoyed | SpeakStyle.Confused | SpeakStyle.Questioning | SpeakStyle.Sad | SpeakStyle.Shocked,
		CanExecute = AreDating,
		RequiredAges = AgeGroup.Adult
	}));
	public static readonly ActionType MakeFunOfPoorFitness = ActionType.Register(TalkAction.CreateMean("MakeFunOfPoorFitness", p => p.Personality.Neuroticism * 0.92235804f + p.Skills.Fitness.Percentages[1] * 1.1303164f, new()
	{
		FriendshipGain = a => 15,
		GoBadlyChance = a => 0.3f,
		TalkMinutes = 4,
		EmoteCategory = EmoteCategory.Travel | EmoteCategory.Negative,
		SpeakStyle = SpeakStyle.Angry | SpeakStyle.Childish | SpeakStyle.Confident,
		PartnerSpeakStyle = SpeakStyle.Annoyed | SpeakStyle.Sad | SpeakStyle.Scared | SpeakStyle.Shocked,
		RequiredSkill = (SkillType.Fitness, 3),
		RequiredAges = AgeGroup.Child | AgeGroup.Adult,
		CanExecute = (a, p, o) => o.People.Any(p2 => p2.Skills.Fitness.Percentages[1] >= p.Skills.Fitness.Percentages[1]) ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
	}));
	public static readonly ActionType MakeFunOfFriends = ActionType.Register(TalkAction.CreateMean("MakeFunOfFriends", p => p.Personality.Neuroticism * 0.123820896f + p.Personality.AgreeableDisagreeable * -0.14787565f + p.Personality.Humorless.PersonalityValue() * -0.46918368f, new()
	{
		FriendshipGain = a => 35,
		GoBadlyChance = a => 0.25f,
		TalkMinutes = 5,
		EmoteCategory = EmoteCategory.Negative,
		SpeakStyle = SpeakStyle.Angry | SpeakStyle.Childish | SpeakStyle.Confident,
		PartnerSpeakStyle = SpeakStyle.Annoyed | SpeakStyle.Sad | SpeakStyle.Shocked,
		RequiredAges = AgeGroup.Child,
		RequiredPartnerAges = AgeGroup.Child,
	}));
	public static readonly ActionType MakeFunOfBeingNerd = ActionType.Register(TalkAction.CreateMean("MakeFunOfBeingNerd", p => p.Personality.Neuroticism * 0.31511825f + p.Skills.Conscientiousness.Percentages[1] * 1.4131769f, new()
	{
		FriendshipGain = a => 30,
		GoBadlyChance = a => 0.35f,
		TalkMinutes = 5,
		EmoteCategory = EmoteCategory.Negative,
		SpeakStyle = SpeakStyle.Angry | SpeakStyle.Childish | SpeakStyle.Confident,
		PartnerSpeakStyle = SpeakStyle.Annoyed | SpeakStyle.Sad | SpeakStyle.Shocked,
		CanExecute = (a, p, o) => o.People.Any(p2 => p2.Skills.Conscientiousness.Percentages[1] <= p.Skills.Conscientiousness.Percentages[1]) ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		RequiredAges = AgeGroup.Child,
		RequiredPartnerAges = AgeGroup.Child,
	}));
	public static readonly ActionType MakeFunOfBeingBadAtSchool = ActionType.Register(TalkAction.CreateMean("MakeFunOfBeingBadAtSchool", p => p.Personality.Neuroticism * 0.28263402f + p.Skills.Conscientiousness.Percentages[1] * 0.9711455f, new()
	{
		FriendshipGain = a => 25,
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 5,
		EmoteCategory = EmoteCategory.Negative,
		SpeakStyle = SpeakStyle.Angry | SpeakStyle.Childish | SpeakStyle.Confident,
		PartnerSpeakStyle = SpeakStyle.Annoyed | SpeakStyle.Sad | SpeakStyle.Shocked,
		CanExecute = (a, p, o) => o.People.Any(p2 => p2.Skills.Conscientiousness.Percentages[1] >= p.Skills.Conscientiousness.Percentages[1]) ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		RequiredAges = AgeGroup.Child,
		RequiredPartnerAges = AgeGroup.Child,
	}));
	public static readonly ActionType ShooChild = ActionType.Register(TalkAction.CreateMean("ShooChild", p => p.Personality.Neuroticism * 0.25244963f + p.Personality.Humorless.PersonalityValue() * -0.30315626f, new()
	{
		FriendshipGain = a => 5,
		GoBadlyChance = a => 0.25f,
		TalkMinutes = 3,
		EmoteCategory = EmoteCategory.Travel | EmoteCategory.Negative,
		SpeakStyle = SpeakStyle.Angry | SpeakStyle.Confident,
		PartnerSpeakStyle = SpeakStyle.Annoyed | SpeakStyle.Childish | SpeakStyle.Sad,
		RequiredPersonality = PersonalityType.HatesChildren,
		RequiredPartnerAges = ~AgeGroup.Adult,
		FailEmotion = (EmotionModifier.ShoodChild, 4, TimeSpan.FromHours(1))
	}));
	/// <summary>
	/// One entry per intolerance that is not a lifestyle intolerance. The matching lifestyle
	/// entries are below. Because the array is still being built, PreferredPartnerActionType reads
	/// the field before it has been assigned.
	/// </summary>
	public static readonly ActionType[] MakeFunOfFoodIntolerance = FoodType.AllIntolerances.Where(i => i is not FoodType.LifestyleIntolerance and not FoodType.PrimaryLifestyleIntolerance).Select(i => ActionType.Register(TalkAction.CreateMean("MakeFunOfFoodIntolerance/" + i.Type.InternalName, p => p.Personality.Neuroticism * 0.10170743f + p.Personality.Humorless.PersonalityValue() * -0.45275164f, new()
	{
		FriendshipGain = a => 25,
		GoBadlyChance = a => 0.45f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.Negative,
		SpeakStyle = SpeakStyle.Angry | SpeakStyle.Childish | SpeakStyle.Confident,
		PartnerSpeakStyle = SpeakStyle.Confident | SpeakStyle.Sad | SpeakStyle.Shocked,
		CanExecute = ActionType.ShitheadAsPartner,
		PreferredPartnerActionType = MakeFunOfFoodIntolerance
	}, fakeDisplayNameKey: i is FoodType.LifestyleIntolerance l ? "_" + l.LifestyleType.GetTags().First().Trim().Replace(" ", "", StringComparison.Ordinal) : null))).ToArray();
	/// <summary>
	/// This is the lifestyle half of the split above, with the same self-referencing preferred
	/// partner type.
	/// </summary>
	public static readonly ActionType[] ChastiseForFoodBeliefs = FoodType.AllIntolerances.Where(i => i is FoodType.LifestyleIntolerance or FoodType.PrimaryLifestyleIntolerance).Select(i => ActionType.Register(TalkAction.CreateMean("ChastiseForFoodBeliefs/" + i.Type.InternalName, p => p.Personality.Neuroticism * 0.81121206f + p.Personality.AgreeableDisagreeable * -0.7652699f + p.Personality.Humorless.PersonalityValue() * -0.82525307f, new()
	{
		FriendshipGain = a => 25,
		GoBadlyChance = a => 0.65f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Negative,
		SpeakStyle = SpeakStyle.Angry | SpeakStyle.Childish | SpeakStyle.Confident,
		PartnerSpeakStyle = SpeakStyle.Confident | SpeakStyle.Sad | SpeakStyle.Shocked,
		CanExecute = ActionType.ShitheadAsPartner,
		PreferredPartnerActionType = ChastiseForFoodBeliefs
	}, fakeDisplayNameKey: i is FoodType.LifestyleIntolerance l ? "_" + l.LifestyleType.GetTags().First().Trim().Replace(" ", "", StringComparison.Ordinal) : null))).ToArray();
	public static readonly ActionType MakeFunOfBeingOutdoorsy = ActionType.Register(TalkAction.CreateMean("MakeFunOfBeingOutdoorsy", p => p.Personality.Neuroticism * 0.5258983f + p.Personality.IntroExtro.ToUntypedLerp(0.1f, 0) + p.Personality.Humorless.PersonalityValue() * -0.3523469f, new()
	{
		FriendshipGain = a => 30,
		GoBadlyChance = a => 0.45f,
		TalkMinutes = 5,
		EmoteCategory = EmoteCategory.Travel | EmoteCategory.Negative,
		SpeakStyle = SpeakStyle.Angry | SpeakStyle.Childish | SpeakStyle.Confident,
		PartnerSpeakStyle = SpeakStyle.Annoyed | SpeakStyle.Sad | SpeakStyle.Shocked,
		CanExecute = (a, p, o) => o is PersonObjectProvider po && po.People.Any(p2 => p2.SharedPersonality.IntroExtro.ToUntypedLerp() >= 0.7f) ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
	}));
	public static readonly ActionType ImplyHomeSmarter = ActionType.Register(TalkAction.CreateMean("ImplyHomeSmarter", p => p.Personality.Neuroticism * 0.2522124f + p.Personality.Humorless.PersonalityValue() * -0.24181949f, new()
	{
		FriendshipGain = a => 15,
		GoBadlyChance = a => 0.65f,
		TalkMinutes = 5,
		EmoteCategory = EmoteCategory.Travel | EmoteCategory.Negative,
		SpeakStyle = SpeakStyle.Childish | SpeakStyle.Confident,
		PartnerSpeakStyle = SpeakStyle.Annoyed | SpeakStyle.Confused | SpeakStyle.Sad | SpeakStyle.Shocked,
		RequiredPersonality = PersonalityType.Techie,
	}));
	public static readonly ActionType ArgueAboutToyOwnership = ActionType.Register(TalkAction.CreateMean("ArgueAboutToyOwnership", p => p.Personality.Neuroticism * 0.15174957f + p.Personality.AgreeableDisagreeable * -0.15605368f + p.Personality.Humorless.PersonalityValue() * -0.20123397f, new()
	{
		FriendshipGain = a => 5,
		GoBadlyChance = a => 0.35f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.Negative,
		SpeakStyle = SpeakStyle.Angry | SpeakStyle.Annoyed | SpeakStyle.Childish | SpeakStyle.Confident,
		RequiredAges = AgeGroup.Child,
		RequiredPartnerAges = AgeGroup.Child
	}));

	public static readonly ActionType Flirt = ActionType.Register(TalkAction.CreateRomantic("Flirt", p => 1.25f, new()
	{
		FriendshipGain = a => 5,
		TalkMinutes = 5,
		GoBadlyChance = a => 0.1f,
		EmoteCategory = EmoteCategory.Flirty,
		SpeakStyle = SpeakStyle.Childish | SpeakStyle.Excited | SpeakStyle.Happy,
	}));
	public static readonly ActionType ComplimentLooks = ActionType.Register(TalkAction.CreateRomantic("ComplimentLooks", p => 1.25f, new()
	{
		FriendshipGain = a => 15,
		GainRomancePercentage = a => 0.1f,
		TalkMinutes = 10,
		GoBadlyChance = a => 0.2f,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Flirty,
		SpeakStyle = SpeakStyle.Childish | SpeakStyle.Excited | SpeakStyle.Happy,
	}));
	public static readonly ActionType MakeRisqueRemark = ActionType.Register(TalkAction.CreateRomantic("MakeRisqueRemark", p => 1.25f, new()
	{
		FriendshipGain = a => 15,
		GainRomancePercentage = a => 0.1f,
		TalkMinutes = 5,
		EmoteCategory = EmoteCategory.Flirty,
		SpeakStyle = SpeakStyle.Childish | SpeakStyle.Excited | SpeakStyle.Happy,
		GoBadlyChance = a => 0.65f,
		CanExecute = CanBeSexual,
		RequiredEmotion = EmotionType.Frisky
	}));
	public static readonly ActionType BeEnticing = ActionType.Register(TalkAction.CreateRomantic("BeEnticing", p => 1.25f, new()
	{
		FriendshipGain = a => 25,
		GainRomancePercentage = a => 0.1f,
		TalkMinutes = 5,
		GoBadlyChance = a => 0.25f,
		EmoteCategory = EmoteCategory.Flirty,
		SpeakStyle = SpeakStyle.Affirmative | SpeakStyle.Childish | SpeakStyle.Excited | SpeakStyle.Happy,
		RequiredSkill = (SkillType.Charisma, 3)
	}));
	public static readonly ActionType CasualCompliment = ActionType.Register(TalkAction.CreateRomantic("CasualCompliment", p => 1.25f, new()
	{
		FriendshipGain = a => 10,
		GainRomancePercentage = a => 0.05f,
		TalkMinutes = 5,
		GoBadlyChance = a => 0.15f,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Flirty,
		SpeakStyle = SpeakStyle.Confident | SpeakStyle.Happy | SpeakStyle.Thinking,
		RequiredSkill = (SkillType.Charisma, 5)
	}));
	public static readonly ActionType ReciteLovePoem = ActionType.Register(TalkAction.CreateRomantic("ReciteLovePoem", p => 0.95f, new()
	{
		FriendshipGain = a => 10,
		GainRomancePercentage = a => 0.1f,
		TalkMinutes = 10,
		GoBadlyChance = a => 0.2f,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel | EmoteCategory.Flirty,
		SpeakStyle = SpeakStyle.Confident | SpeakStyle.Excited | SpeakStyle.Happy,
		RequiredSkill = (SkillType.Writing, 3)
	}));
	public static readonly ActionType DeepCompliment = ActionType.Register(TalkAction.CreateRomantic("DeepCompliment", p => 0.95f, new()
	{
		FriendshipGain = a => 25,
		GainRomancePercentage = a => 0.15f,
		TalkMinutes = 10,
		GoBadlyChance = a => 0.1f,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Flirty,
		SpeakStyle = SpeakStyle.Confident | SpeakStyle.Excited | SpeakStyle.Happy,
		RequiredSkill = (SkillType.Writing, 6)
	}));
	public static readonly ActionType FlirtyJoke = ActionType.Register(TalkAction.CreateRomantic("FlirtyJoke", p => 0.95f, new()
	{
		FriendshipGain = a => 15,
		GainRomancePercentage = a => 0.1f,
		TalkMinutes = 5,
		GoBadlyChance = a => 0.45f,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Flirty,
		SpeakStyle = SpeakStyle.Childish | SpeakStyle.Confident | SpeakStyle.Happy,
		GainedSkill = (SkillType.Humor, 8000),
		RestoredNeed = (NeedType.Entertainment, 3),
		RequiredSkill = (SkillType.Humor, 3),
		CanExecute = (a, p, o) => o is PersonObjectProvider { People.Count: > 0 } ? CanExecuteResult.Yes : CanExecuteResult.Invalid
	}));
	public static readonly ActionType StartDating = ActionType.Register(TalkAction.CreateRomantic("StartDating", p => 1.25f, new()
	{
		FriendshipGain = a => 25,
		GoBadlyChance = a => 0.5f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Flirty,
		SpeakStyle = SpeakStyle.Childish | SpeakStyle.Excited | SpeakStyle.Happy,
		CanExecute = (a, p, o) => p.Partner == null && p.Family.Ancestors.TryFind(p2 => p2 == ((ActionObjectProvider)a.TargetObjectProvider).InternalFakedObject) == null && ((ActionObjectProvider)a.TargetObjectProvider).InternalFakedObject!.Family.Ancestors.TryFind(p2 => p2 == p) == null ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		OnSuccess = (a, p2) =>
		{
			var p = a.Role.Person;
			// Raises both the good and the bad romantic relationship value by 100 toward the
			// asker. If the result is romantic, the target's current partner also gains romantic
			// value toward the asker.
			p2.RelationshipManager.ChangeValue(Person.Person.Relationship.Type.PartnerRomantic, p2.RelationshipManager.GetValue(p), 100);
			p2.RelationshipManager.ChangeValue(Person.Person.Relationship.Type.BadPartnerRomantic, p2.RelationshipManager.GetValue(p), 100);
			if (p2.RelationshipManager.GetValue(p).Type is Person.Person.Relationship.Type.PartnerRomantic or Person.Person.Relationship.Type.BadPartnerRomantic)
				p2.Partner?.RelationshipManager.ChangeValue(Person.Person.Relationship.Type.PartnerRomantic, p2.Partner.RelationshipManager.GetValue(p), 100);
		}
	}));

	public static readonly ActionType FoolAround = ActionType.Register(new ActionType.TypeSettings("Romantic/FoolAround", ObjectCategory.People, typeof(FoolAroundAction))
	{
		CanExecute = (a, p, o) => o is PersonObjectProvider d && d.People.All(p => p.Partner == null || p.Partner.IsSleeping) ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		Ai = { CanDoRandomly = true, PassivePriority = p => (200 - p.Needs.Entertainment) * 0.0075f + (200 - p.Needs.Social) * 0.0075f, SolvedNeeds = new[] { NeedType.Social, NeedType.Entertainment } }
	});
	public static readonly ActionType Kiss = ActionType.Register(new ActionType.TypeSettings("Romantic/Kiss", ObjectCategory.People, typeof(KissAction))
	{
		CanExecute = (a, p, o) => o is PersonObjectProvider d && d.People.All(p => p.IsSleeping == false) ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		Ai = { CanDoRandomly = true, SolvedNeeds = new[] { NeedType.Social } },
		GetDisplayName = (n, a) => SharedStrings.Action[n.Replace("{Partner}", ((ActionObjectProvider)a.Action.TargetObjectProvider).InternalFakedObject!.Name)]
	});

	public static readonly ActionType AdmitToBeingRomanticWithSomeoneElse = ActionType.Register(TalkAction.Create("Romantic/AdmitToBeingRomanticWithSomeoneElse", p => p.Traits.Loyalty != Loyalty.Loyalist ? 0.7f : 0.01f, new()
	{
		FriendshipGain = a => 25,
		TalkMinutes = 15,
		GoBadlyChance = a => a.Person.Traits.Loyalty == Loyalty.Cheater ? 1f : a.Role.Person.Traits.Loyalty == Loyalty.Loyalist ? 0.8f : 0.6f,
		GainRomancePercentage = a => -0.7f,
		EmoteCategory = EmoteCategory.Travel | EmoteCategory.Negative | EmoteCategory.Flirty,
		SpeakStyle = SpeakStyle.Neutral | SpeakStyle.Questioning | SpeakStyle.Sad | SpeakStyle.Scared,
		PartnerSpeakStyle = SpeakStyle.Angry | SpeakStyle.Sad | SpeakStyle.Shocked | SpeakStyle.Thinking,
		CanExecute = (a, p, o) => p.RelationshipManager.Values.Any(v => v.Type.IsRomantic() && v.Target != p.Partner) ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		OnFailure = (a, p) => a.Role.Person.Pepify(Pep.NonCheaterPartner)
	}) with { GetDisplayName = (n, a) => ((ActionObjectProvider)a.TargetObjectProvider).InternalFakedObject!.RelationshipManager.TryGetValue(a.Action.Person, out var r) && r.Type.IsRomantic() ? n + "_F_Partner" : n + "_F" });
	public static readonly ActionType BreakUp = ActionType.Register(TalkAction.Create("Romantic/BreakUp", (Func<Person, float>)(p => 0.5f), new()
	{
		FriendshipGain = a => 5,
		GainRomancePercentage = a => -0.5f,
		GoBadlyChance = a => 0.5f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.Negative,
		SpeakStyle = SpeakStyle.Angry | SpeakStyle.Childish | SpeakStyle.Confident,
		PartnerSpeakStyle = SpeakStyle.Annoyed | SpeakStyle.Confused | SpeakStyle.Sad | SpeakStyle.Shocked,
		CanExecute = (a, p, o) => p.RelationshipManager.GetValue(((ActionObjectProvider)a.TargetObjectProvider).InternalFakedObject!).Type.IsRomantic() ? CanExecuteResult.Yes : CanExecuteResult.NotPartners,
		OnFailure = (a, p) => a.Role.Person.Pepify(Pep.RomanticFailpage),
		RequiredAges = AgeGroup.Adult
	}));

	public static readonly ActionType ToggleTryingForBaby = ActionType.Register(TalkAction.CreateRomantic("ToggleTryingForBaby", (Func<Person, float>)(p => 0.4f), new()
	{
		FriendshipGain = a => 10,
		GainRomancePercentage = a => 0.25f,
		TalkMinutes = 10,
		GoBadlyChance = a => 0.25f,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel | EmoteCategory.Flirty,
		SpeakStyle = SpeakStyle.Excited | SpeakStyle.Happy | SpeakStyle.Questioning,
		CanExecute = (a, p, o) => p.Map.RoomTypes.Find(r => r.Type == "Bedroom" && r.Has(p) && r.Has(((ActionObjectProvider)a.TargetObjectProvider).InternalFakedObject!)) is { } r && ((ObjectGroup)r.ObjectGroups["Intimacy"]).Values.OfType<Condom>().Any() && ((ObjectGroup)r.ObjectGroups["Intimacy"]).Values.OfType<ContraceptionPill>().Any() ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		OnSuccess = (a, p) =>
		{
			// Flips the trying-for-baby state and costs 500 relationship value with the partner.
			// When the state read afterwards is not positive, the relationship is also stained for
			// 10 days.
			p.PregnancyKnowledgeToggle(!(p.Family.Get("TryingForBaby", 0) > 0));
			p.RelationshipManager.GetValue(((ActionObjectProvider)a.TargetObjectProvider).InternalFakedObject!).ChangeValue(-500);
			if (!(p.Family.Get("TryingForBaby", 0) > 0))
				p.RelationshipManager.GetValue(((ActionObjectProvider)a.TargetObjectProvider).InternalFakedObject!).StainteFor(TimeSpan.FromDays(10));
		}
	}) with
	{
		GetDisplayName = (n, a) => SharedStrings.Action[n + "_" + (a.TargetObjectProvider.Get("TryingForBaby", 0) > 0 ? 0 : 1)]
	});

	public static readonly ActionType Babble = ActionType.Register(TalkAction.Create("Babble", p => 0.95f, new()
	{
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 10,
		FriendshipGain = a => 10,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Happy | SpeakStyle.Neutral,
		PartnerSpeakStyle = SpeakStyle.Confused | SpeakStyle.Excited | SpeakStyle.Happy | SpeakStyle.Neutral | SpeakStyle.Questioning,
		RequiredAges = AgeGroup.Baby
	}));

	public static readonly ActionType CryAt = ActionType.Register(TalkAction.Create("CryAt", p => 0.95f, new()
	{
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 5,
		FriendshipGain = a => 0,
		EmoteCategory = EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Annoyed | SpeakStyle.Childish | SpeakStyle.Sad | SpeakStyle.Scared | SpeakStyle.Shocked,
		PartnerSpeakStyle = SpeakStyle.Disagreeing |  SpeakStyle.Happy | SpeakStyle.Neutral | SpeakStyle.Thinking,
		RequiredAges = AgeGroup.Baby,
		RequiredEmotion = EmotionType.Sad,
	}));
	public static readonly ActionType AskWhy = ActionType.Register(TalkAction.Create("AskWhy", p => 0.95f, new()
	{
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 5,
		FriendshipGain = a => 10,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Confused | SpeakStyle.Excited | SpeakStyle.Happy,
		RequiredAges = AgeGroup.Baby,
		RequiredPartnerAges = ~AgeGroup.Baby,
		RequiredSkill = (SkillType.Communication, 1)
	}));
	public static readonly ActionType AskHow = ActionType.Register(TalkAction.Create("AskHow", p => 0.95f, new()
	{
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 10,
		FriendshipGain = a => 20,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Confused | SpeakStyle.Excited | SpeakStyle.Happy,
		RequiredAges = AgeGroup.Baby,
		RequiredPartnerAges = ~AgeGroup.Baby,
		RequiredSkill = (SkillType.Communication, 2)
	}));
	public static readonly ActionType TalkAboutPlaying = ActionType.Register(TalkAction.Create("TalkAboutPlaying", p => 0.95f, new()
	{
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 10,
		FriendshipGain = a => 15,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Affirmative | SpeakStyle.Excited | SpeakStyle.Happy,
		RequiredAges = AgeGroup.Baby,
		RequiredSkill = (SkillType.Communication, 3)
	}));
	public static readonly ActionType YoureSoTall = ActionType.Register(TalkAction.Create("YoureSoTall", p => 0.95f, new()
	{
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 5,
		FriendshipGain = a => 10,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Confused | SpeakStyle.Excited | SpeakStyle.Happy,
		RequiredAges = AgeGroup.Baby,
		RequiredPartnerAges = AgeGroup.Adult,
		RequiredSkill = (SkillType.Communication, 2),
	}));

	/// <summary>
	/// The helper must be a parent or guardian of the baby, or be on the baby's map. Help stops
	/// being wanted once the book has been read several times.
	/// </summary>
	public static readonly ActionType[] HelpBabyBook = HelpAction.CreateActions("HelpBabyBook", ObjectCategory.Bookshelf | ObjectCategory.SmallObject, typeof(ReadBabyBookAction.Help), (a, p, _) => p.RelationshipManager.GetValue(a.Action.Role.Person) is (Person.Person.Relationship.Type.Parent or Person.Person.Relationship.Type.Guardian) || p.LotComponent == a.RemainingAllowedMapArea!.Map ? CanExecuteResult.Yes : CanExecuteResult.ChildInvalidRelationship, (a, p, _) => a.Get("ReadBookProgress", ReadBabyBookAction.TimesRead.None) < ReadBabyBookAction.TimesRead.Multiple, new()
	{
		SolvedNeeds = new[] { NeedType.Entertainment },
		PassivePriority = p => (Book.GetBestFavoriteBook(p, include: AgeGroup.Baby)?.Score ?? 0) * 0.5f,
		CanDoRandomly = true
	}).Select(ActionType.Register).ToArray();

	public static readonly ActionType[] HelpPotty = HelpAction.CreateActions("HelpPotty", ObjectCategory.Potty, typeof(PottyAction.Help), (a, p, _) => p.RelationshipManager.GetValue(a.Action.Role.Person) is (Person.Person.Relationship.Type.Parent or Person.Person.Relationship.Type.Guardian) || p.LotComponent == a.RemainingAllowedMapArea!.Map ? CanExecuteResult.Yes : CanExecuteResult.ChildInvalidRelationship, (a, p, _) => a.Get("DoesPotty", false), new()
	{
		SolvedNeeds = new[] { NeedType.Toilet },
		PassivePriority = p => p.Needs.Bladder <= 0.5f || p.Stomach.ReadyToPoop ? 7 : 0,
	}).Select(ActionType.Register).ToArray();

	/// <summary>
	/// Each CreateAskOffer call yields both the asking and the offering variant, and every one of
	/// them is registered. The priorities are clamped to 0–1.
	/// </summary>
	public static readonly ActionType[] ChangeDiaper = SocialAction.CreateAskOffer("ChangeDiaper", ObjectCategory.ChangingStation, typeof(ChangeDiaperAction), (a, p, _) => p.RelationshipManager.GetValue(a.Action.Role.Person) is (Person.Person.Relationship.Type.Parent or Person.Person.Relationship.Type.Guardian) || p.LotComponent == a.RemainingAllowedMapArea!.Map ? CanExecuteResult.Yes : CanExecuteResult.ChildInvalidRelationship, (a, p, _) => a.Get("GetsChangedOrCleaned", false), ai: new() { PassivePriority = p => MathHelper.Clamp((p.Needs.Bladder - 0.5f) * (p.HaseHadHygieneNeed ? 1.75f : 0) - 0.01f + p.Needs.Hygiene * 0.25f, 0, 1), CanDoRandomly = true, SolvedNeeds = new[] { NeedType.Hygiene } }, fAi: new() { PassivePriority = p => MathHelper.Clamp(p.Needs.Bladder - 0.5f - 0.01f + (1 - p.Needs.Hygiene) * 0.75f, 0, 1), CanDoRandomly = true }).Select(ActionType.Register).ToArray();
	public static readonly ActionType[] CleanUpBaby = SocialAction.CreateAskOffer("CleanUpBaby", ObjectCategory.Sink, typeof(CleanUpBabyAction), (a, p, _) => p.RelationshipManager.GetValue(a.Action.Role.Person) is (Person.Person.Relationship.Type.Parent or Person.Person.Relationship.Type.Guardian) || p.LotComponent == a.RemainingAllowedMapArea!.Map ? CanExecuteResult.Yes : CanExecuteResult.ChildInvalidRelationship, (a, p, _) => a.Get("GetsChangedOrCleaned", false), ai: new() { PassivePriority = p => MathHelper.Clamp((p.Needs.Bladder - 0.5f) * (p.HaseHadHygieneNeed ? 1.75f : 0) - 0.01f + p.Needs.Hygiene * 0.25f, 0, 1), SolvedNeeds = new[] { NeedType.Hygiene } }, fAi: null).Select(ActionType.Register).ToArray();
	/// <summary>
	/// Besides a parent or guardian, someone may bathe the baby if a parent or guardian in the
	/// containing constrained lot area has this baby as its BabyId.
	/// </summary>
	public static readonly ActionType[] BatheBaby = SocialAction.CreateAskOffer("BatheBaby", ObjectCategory.BabyBathtub, typeof(BatheBabyAction), (a, p, _) => p.RelationshipManager.GetValue(a.Action.Role.Person) is (Person.Person.Relationship.Type.Parent or Person.Person.Relationship.Type.Guardian) || p.Map.Layers.Find(l => l.LotArea is ConstrainedLotArea cla && cla.ContainedMapAreas.Contains(o => o == SharedAllowedMapArea.FromMapArea(a.RemainingAllowedMapArea!.Map, l.LotArea))) is { } layer && layer.LotArea.World.Persons.TryFind(p => p.RelationshipManager.GetValue(a.Action.Role.Person) is (Person.Person.Relationship.Type.Parent or Person.Person.Relationship.Type.Guardian), p => p.Map.Layers.Find(l => l.LotArea is ConstrainedLotArea cla && cla.ContainedMapAreas.Contains(o => o == SharedAllowedMapArea.FromMapArea(a.RemainingAllowedMapArea!.Map, l.LotArea))) is { } layer && layer.LotArea.World.Persons.TryFind(p => p.BabyId == a.Action.Role.PersonID) == a.Action.Role.Person) != null ? CanExecuteResult.Yes : CanExecuteResult.ChildInvalidRelationship, (a, p, _) => a.Get("GetsChangedOrCleaned", false), ai: new() { PassivePriority = p => MathHelper.Clamp(p.Needs.Hygiene - 0.05f - (p.Needs.Bladder - 0.5f) * 0.75f, 0, 1), SolvedNeeds = new[] { NeedType.Hygiene } }, fAi: null).Select(ActionType.Register).ToArray();
	public static readonly ActionType[] PutInCrib = SocialAction.CreateAskOffer("PutInCrib", ObjectCategory.Crib, typeof(PutInCribAction), (a, p, _) => p.RelationshipManager.GetValue(a.Action.Role.Person) is (Person.Person.Relationship.Type.Parent or Person.Person.Relationship.Type.Guardian) || p.LotComponent == a.RemainingAllowedMapArea!.Map ? CanExecuteResult.Yes : CanExecuteResult.ChildInvalidRelationship, (a, p, _) => a.Get("GetsChangedOrCleaned", false), ai: new() { SolvedNeeds = new[] { NeedType.Energy }, PassivePriority = p => p.Map.IsNight ? 0.75f : 0.2f }, fAi: null).Select(ActionType.Register).ToArray();
	public static readonly ActionType AskToTakeOutOfCrib = ActionType.Register(new ActionType.TypeSettings("AskToTakeOutOfCrib", ObjectCategory.Crib, typeof(AskToTakeOutOfCribAction))
	{
		CanExecute = (a, p, o) => o is PersonObjectProvider d && d.People.Any(p2 => p2.Baby == p) ? CanExecuteResult.Yes : CanExecuteResult.Invalid,
		PossibleArguments = (a, automatic) => a.Person.World.Persons.FindAll(p2 => p2.Baby == a.Person && p2.Age.YoungerThanOrEqual(AgeGroup.Toddler) && p2 != a.Person.PlayerParentCaretaker),
		Ai = { CanDoAtAnyPoint = true, PassivePriority = p => 0.2f },
		NoValidArgumentsResult = new("NoOneAroundToHelp", CanExecuteResult.ResultType.Invalid),
		RequiredAges = AgeGroup.Baby
	});

	public static readonly ActionType AskFood = ActionType.Register(TalkAction.Create("AskFood", p => p.Needs[NeedType.Hunger].Value <= 1024 ? p.Needs.Hunger * 0.25f : 0.001f, new TalkAction.TalkSettings
	{
		FriendshipGain = a => 5,
		TalkMinutes = 5f,
		GoBadlyChance = a => 0.25f,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Annoyed | SpeakStyle.Confused | SpeakStyle.Questioning,
		PartnerSpeakStyle = SpeakStyle.Affirmative | SpeakStyle.Annoyed | SpeakStyle.Happy,
		RestoredNeed = (NeedType.Hunger, 0),
		RequiredAges = AgeGroup.Baby,
		RequiredPartnerAges = AgeGroup.Adult,
		CanDoRandomly = false,
		OnSuccess = (a, p) => a.Role.Person.Pepify(Pep.HelpedBabyWithFood),
		CanExecute = (a, p, o) => o is PersonObjectProvider po && po.People.All(p2 => (p2.RelationshipManager.GetValue(a.Role.Person) is (Person.Person.Relationship.Type.Parent or Person.Person.Relationship.Type.Guardian) || p2.LotComponent == a.Role.Person.LotComponent.Map || p.LotComponent.Map.World.TryGetPersonReference(p2.BabyId)?.Baby == p2) && (p2.Job == null || p2.GetActiveEmploymentType() == null || p2.GetActiveEmploymentType() is LotType.ProfessionType.Shepherd or LotType.ProfessionType.Mail or LotType.ProfessionType.Newspaper or LotType.ProfessionType.Garbageperson)) ? CanExecuteResult.Yes : CanExecuteResult.BusyWorking
	}));
}
