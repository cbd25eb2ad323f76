/*
 * Declares the game's built-in action types as static fields of the partial ActionType class. Each
 * field is built from a TypeSettings record, either directly, through a factory such as
 * TalkAction.Create, GamingAction.Create or Project.CreateActions, or as a copy made with a `with`
 * expression. Most are handed to Register; a few go through helpers such as RegisterToggleVisitors
 * or CreateJokeAction. A settings record bundles the object categories it applies to, the Action
 * subclass to construct, a CanExecute check that returns Valid, Hidden or a named Invalid result,
 * and optional AI settings whose PassivePriority turns a person's needs, skills, personality or
 * the clock into a weight. All of this runs during static field initialization, so the dictionary
 * fields at the top must exist first, and every LINQ pipeline ends in ToArray so its registrations
 * happen then too.
 */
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
	/// Declared before every other field in this part. Static initializers within one part of a
	/// partial class run in textual order, so Types on the next line and every initializer below it
	/// find this dictionary already created.
	/// </summary>
	private static readonly Dictionary<string, ActionType> PrivateTypes = new();
	/// <summary>
	/// Types wraps PrivateTypes instead of copying it. Entries added to PrivateTypes later are
	/// therefore visible through Types at once, while outside code cannot add or remove anything
	/// through it. The ReadOnlyDictionary constructor throws on a null dictionary, so this line
	/// must stay below PrivateTypes.
	/// </summary>
	public static readonly IReadOnlyDictionary<string, ActionType> Types = new ReadOnlyDictionary<string, ActionType>(ActionType.PrivateTypes);

	/// <summary>
	/// DebugAction.Create takes a name, the object categories the entry applies to and the nested
	/// Action class to construct. Teleport is offered on the ground.
	/// </summary>
	public static readonly ActionType DebugTeleport = ActionType.Register(DebugAction.Create("DebugTeleport", ObjectCategory.Ground, typeof(DebugAction.Teleport)));
	/// <summary>
	/// Die accepts either another person or the actor themself, because the two categories are
	/// OR-ed into one flag value.
	/// </summary>
	public static readonly ActionType DebugDie = ActionType.Register(DebugAction.Create("DebugDie", ObjectCategory.People | ObjectCategory.Self, typeof(DebugAction.Die)));
	/// <summary>
	/// The optional last argument is an extra check. Here it is HasSpaceInHousehold, the same check
	/// InviteToHousehold falls back to once the partner is known to live elsewhere.
	/// </summary>
	public static readonly ActionType DebugAddToHousehold = ActionType.Register(DebugAction.Create("DebugAddToHousehold", ObjectCategory.People, typeof(DebugAction.AddToHousehold), ActionType.HasSpaceInHousehold));
	/// <summary>
	/// ~ObjectCategory.Ground means every category except ground. The extra check also requires the
	/// target to be breakable furniture, so objects that can never break do not offer the toggle.
	/// </summary>
	public static readonly ActionType DebugToggleBroken = ActionType.Register(DebugAction.Create("DebugToggleBroken", ~ObjectCategory.Ground, typeof(DebugAction.ToggleBroken), (i, _) => i.GetActionObject<BreakableFurniture>() != null ? CanExecuteResult.Valid : CanExecuteResult.Hidden));
	/// <summary>
	/// This entry is offered only when the target furniture can get dirty.
	/// </summary>
	public static readonly ActionType DebugToggleDirty = ActionType.Register(DebugAction.Create("DebugToggleDirty", ~ObjectCategory.Ground, typeof(DebugAction.ToggleDirty), (i, _) => i.GetActionObject<Furniture>() is { CanBeDirty: true } ? CanExecuteResult.Valid : CanExecuteResult.Hidden));

	/// <summary>
	/// PassOut, PeeSelf and Starve have ObjectCategory.Nothing as context and set neither
	/// CanExecute nor Ai in this file. They carry only a name and the Action subclass to construct.
	/// </summary>
	public static readonly ActionType PassOut = ActionType.Register(new TypeSettings("PassOut", ObjectCategory.Nothing, typeof(PassOutAction)));
	public static readonly ActionType PeeSelf = ActionType.Register(new TypeSettings("PeeSelf", ObjectCategory.Nothing, typeof(PeeSelfAction)));
	public static readonly ActionType Starve = ActionType.Register(new TypeSettings("Starve", ObjectCategory.Nothing, typeof(StarveAction)));

	/// <summary>
	/// Open only to people with a lot employment; the priority is a fixed 13.5.
	/// </summary>
	public static readonly ActionType BeAwayFromLotEmployment = ActionType.Register(new("BeAwayFromLotEmployment", ObjectCategory.Nothing, typeof(BeAwayFromLotEmploymentAction))
	{
		CanExecute = (i, _) => i.Person.LotEmployment != null ? CanExecuteResult.Valid : CanExecuteResult.Hidden,
		Ai =
		{
			PassivePriority = _ => 13.5f,
			CanDoRandomly = true,
			SolvedNeeds = NeedType.Types.ToArray()
		}
	});
	/// <summary>
	/// This entry keeps every default: no check, no AI block and no object context.
	/// </summary>
	public static readonly ActionType VisitLotEmploymentLocation = ActionType.Register(new("VisitLotEmploymentLocation", ObjectCategory.Nothing, typeof(VisitLotEmploymentLocationAction)));

	/// <summary>
	/// The employment actions are offered only to people whose lot employment lists them. A missing
	/// employment or type simply fails the check rather than throwing.
	/// </summary>
	public static readonly ActionType DeliverMail = ActionType.Register(new("DeliverMail", ObjectCategory.Nothing, typeof(DeliverMailAction))
	{
		CanExecute = (i, _) => i.Person.LotEmployment?.Type?.Actions().Contains(ActionType.DeliverMail) == true ? CanExecuteResult.Valid : CanExecuteResult.Hidden,
		Ai = { PassivePriority = _ => 10 }
	});

	/// <summary>
	/// This uses the same gate as DeliverMail. The lambda reads the field
	/// ActionType.DeliverNewspaper only when it is invoked, after static initialization has
	/// assigned it, so the comparison sees the registered instance rather than null.
	/// </summary>
	public static readonly ActionType DeliverNewspaper = ActionType.Register(new("DeliverNewspaper", ObjectCategory.Nothing, typeof(DeliverNewspaperAction))
	{
		CanExecute = (i, _) => i.Person.LotEmployment?.Type?.Actions().Contains(ActionType.DeliverNewspaper) == true ? CanExecuteResult.Valid : CanExecuteResult.Hidden,
		Ai = { PassivePriority = _ => 10 }
	});

	/// <summary>
	/// Die is registered with defaults only, unlike DebugDie, which has its own debug check and
	/// categories.
	/// </summary>
	public static readonly ActionType Die = ActionType.Register(new("Die", ObjectCategory.Nothing, typeof(DieAction)));
	/// <summary>
	/// This is the third use of the employment-list gate. Like DeliverMail and DeliverNewspaper, it
	/// has a flat passive priority of 10 once the check passes.
	/// </summary>
	public static readonly ActionType CollectTrash = ActionType.Register(new("CollectTrash", ObjectCategory.Nothing, typeof(CollectTrashAction))
	{
		CanExecute = (i, _) => i.Person.LotEmployment?.Type?.Actions().Contains(ActionType.CollectTrash) == true ? CanExecuteResult.Valid : CanExecuteResult.Hidden,
		Ai = { PassivePriority = _ => 10 }
	});

	/// <summary>
	/// This is the counterpart of BeAwayFromLotEmployment: it is open only to regular visitors,
	/// characters with no household and no lot employment.
	/// </summary>
	public static readonly ActionType VisitorGoHome = ActionType.Register(new ActionType.TypeSettings("VisitorGoHome", ObjectCategory.Nothing, typeof(VisitorGoHomeAction))
	{
		CanExecute = (i, _) => i.Person.IsRegularVisitor ? CanExecuteResult.Valid : CanExecuteResult.Hidden,
		Ai =
		{
			CanDoRandomly = true,
			SolvedNeeds = NeedType.Types.ToArray(),
			PassivePriority = GoHomeAction.GetPassivePriority,
		}
	});

	/// <summary>
	/// Like the context-free entries above, this sets no check and no priority here.
	/// </summary>
	public static readonly ActionType GetFoodSomewhereElse = ActionType.Register(new("GetFoodSomewhereElse", ObjectCategory.Nothing, typeof(GetFoodSomewhereElseAction)));

	/// <summary>
	/// No CanExecute is given, only the flat priority of 10 that the employment tasks also use.
	/// </summary>
	public static readonly ActionType LotEmploymentIdle = ActionType.Register(new("LotEmploymentIdle", ObjectCategory.Nothing, typeof(LotEmploymentIdleAction))
	{
		Ai = { PassivePriority = _ => 10 }
	});

	/// <summary>
	/// PrepareOrder, WaitForOrder and GetFoodFromDisplayCase are registered with
	/// ObjectCategory.Nothing and no further settings.
	/// </summary>
	public static readonly ActionType PrepareOrder = ActionType.Register(new("PrepareOrder", ObjectCategory.Nothing, typeof(PrepareOrderAction)));
	public static readonly ActionType WaitForOrder = ActionType.Register(new("WaitForOrder", ObjectCategory.Nothing, typeof(WaitForOrderAction)));
	public static readonly ActionType GetFoodFromDisplayCase = ActionType.Register(new("GetFoodFromDisplayCase", ObjectCategory.Nothing, typeof(GetFoodFromDisplayCaseAction)));

	/// <summary>
	/// AgeGroup.All includes babies, whom the default RequiredAges leaves out. The same value appears
	/// throughout this file.
	/// </summary>
	public static readonly ActionType AgeUp = ActionType.Register(new("AgeUp", ObjectCategory.Nothing, typeof(AgeUpAction)) { RequiredAges = AgeGroup.All });
	/// <summary>
	/// CelebrateBirthday sets no RequiredAges, unlike AgeUp directly above it.
	/// </summary>
	public static readonly ActionType CelebrateBirthday = ActionType.Register(new("CelebrateBirthday", ObjectCategory.Nothing, typeof(CelebrateBirthdayAction)));

	/// <summary>
	/// InviteIn further down is valid only toward a partner whose CurrentActions contain a
	/// WaitForInviteInAction. That makes this entry the waiting half of that pair.
	/// </summary>
	public static readonly ActionType WaitForInviteIn = ActionType.Register(new("WaitForInviteIn", ObjectCategory.Nothing, typeof(WaitForInviteInAction)));
	/// <summary>
	/// The check and the priority repeat the same employment-list test. The priority is 3 when the
	/// person's employment lists HelpWithTraining and 0.01 otherwise. Since CanExecute hides the
	/// action in that second case, the 0.01 branch is reached only where the action is hidden
	/// anyway.
	/// </summary>
	public static readonly ActionType HelpWithTraining = ActionType.Register(new("HelpWithTraining", ObjectCategory.Nothing, typeof(HelpWithTrainingAction))
	{
		CanExecute = (i, _) => i.Person.LotEmployment?.Type?.Actions().Contains(ActionType.HelpWithTraining) == true ? CanExecuteResult.Valid : CanExecuteResult.Hidden,
		Ai = { PassivePriority = p => p.LotEmployment?.Type?.Actions().Contains(ActionType.HelpWithTraining) == true ? 3 : 0.01f }
	});

	/// <summary>
	/// The icon is cell (0, 2) of the UI texture, which VisitLot also uses. Ground is the only
	/// context, and RequiredAges is AgeGroup.All, so every age can be sent somewhere.
	/// </summary>
	public static readonly ActionType GoHere = ActionType.Register(new("GoHere", ObjectCategory.Ground, typeof(GoHereAction)) { Texture = TextureHandler.UiTexture[new(0, 2)], RequiredAges = AgeGroup.All });
	/// <summary>
	/// When the target resolves to furniture, GetFreeActionSpot is asked for a spot of the seat
	/// category chosen for this person. A null spot means no fitting seat is free, and the result
	/// is the named Invalid "Occupied". When no furniture resolves, the pattern fails and the
	/// result is Valid. The AI weighs sitting at 20 while the person's current emotion is
	/// Uncomfortable and 10 otherwise.
	/// </summary>
	public static readonly ActionType Sit = ActionType.Register(new("Sit", ObjectCategory.Chair | ObjectCategory.BabySittable, typeof(SitAction))
	{
		Ai = { CanDoRandomly = true, PassivePriority = p => p.Emotion == EmotionType.Uncomfortable ? 20 : 10 },
		CanExecute = (i, _) => i.GetActionObject<Furniture>(true) is { } chair && chair.GetFreeActionSpot(i.Person, Action.GetSeatCategory(i.Person)).spot == null ? new CanExecuteResult("Occupied", CanExecuteResult.ResultType.Invalid) : CanExecuteResult.Valid,
		RequiredAges = AgeGroup.All
	});
	/// <summary>
	/// The priority switches at NeedType.Toilet.SolvePercentage: 10 at or below it, 0.01 above.
	/// That tiny non-zero weight recurs through this file as the "not needed now" value.
	/// IsEmptyHanded is the only check.
	/// </summary>
	public static readonly ActionType SitToilet = ActionType.Register(new("SitToilet", ObjectCategory.Toilet, typeof(SitToiletAction))
	{
		Ai = { SolvedNeeds = new[] { NeedType.Toilet }, PassivePriority = p => p.GetNeedPercentage(NeedType.Toilet) <= NeedType.Toilet.SolvePercentage ? 10 : 0.01f },
		CanExecute = ActionType.IsEmptyHanded
	});
	/// <summary>
	/// IsInappropriateElsewhere returns true for every input. The energy weight uses the same
	/// 10/0.01 switch at NeedType.Energy.SolvePercentage, and SleepAction.CanExecute decides
	/// availability.
	/// </summary>
	public static readonly ActionType Sleep = ActionType.Register(new("Sleep", ObjectCategory.SingleBed | ObjectCategory.DoubleBed, typeof(SleepAction))
	{
		IsInappropriateElsewhere = _ => true,
		Ai = { SolvedNeeds = new[] { NeedType.Energy }, PassivePriority = p => p.GetNeedPercentage(NeedType.Energy) <= NeedType.Energy.SolvePercentage ? 10 : 0.01f },
		CanExecute = SleepAction.CanExecute
	});
	/// <summary>
	/// This is built like Sleep: always inappropriate elsewhere, with a 10/0.01 hygiene switch at
	/// the hygiene solve percentage, and hands must be empty.
	/// </summary>
	public static readonly ActionType TakeShower = ActionType.Register(new("TakeShower", ObjectCategory.Shower, typeof(ShowerAction))
	{
		IsInappropriateElsewhere = _ => true,
		CanExecute = ActionType.IsEmptyHanded,
		Ai = { SolvedNeeds = new[] { NeedType.Hygiene }, PassivePriority = p => p.GetNeedPercentage(NeedType.Hygiene) <= NeedType.Hygiene.SolvePercentage ? 10 : 0.01f }
	});

	/// <summary>
	/// The weight falls linearly as the hunger percentage rises: 10 * (1 - hunger). A hunger
	/// percentage of 0.3 gives 7, and 1.0 gives 0. The family and baking variants below use a step
	/// function instead.
	/// </summary>
	public static readonly ActionType GetIngredientsSingle = ActionType.Register(GetIngredientsAction.Create("GetIngredientsSingle", 1, SkillType.Cooking, p => 10 * (1 - p.GetNeedPercentage(NeedType.Hunger))));
	/// <summary>
	/// The priority is 100 while hunger is at or below half and 0.001 above that.
	/// GetBakingIngredients uses the same formula.
	/// </summary>
	public static readonly ActionType GetIngredientsFamily = ActionType.Register(GetIngredientsAction.Create("GetIngredientsFamily", 5, SkillType.Cooking, p => p.GetNeedPercentage(NeedType.Hunger) <= 0.5f ? 100 : 0.001f));
	/// <summary>
	/// This differs from GetIngredientsFamily only in its numeric argument (8) and in passing
	/// SkillType.Baking instead of SkillType.Cooking.
	/// </summary>
	public static readonly ActionType GetBakingIngredients = ActionType.Register(GetIngredientsAction.Create("GetBakingIngredients", 8, SkillType.Baking, p => p.GetNeedPercentage(NeedType.Hunger) <= 0.5f ? 100 : 0.001f));

	/// <summary>
	/// The context is every category except People and Self, built by complementing their OR. The
	/// AI weighs 12 while a Furniture is held (GetHeldObject with false) and 0 otherwise.
	/// IgnoreObjectConditions returns true whenever the fourth element of the tuple it receives is
	/// false. CanPlaceHeldItem decides whether the held item may go on the target.
	/// </summary>
	public static readonly ActionType PutDown = ActionType.Register(new TypeSettings("PutDown", ~(ObjectCategory.People | ObjectCategory.Self), typeof(PutDownAction))
	{
		Ai = { CanDoRandomly = true, PassivePriority = p => p.GetHeldObject<Furniture>(false) != null ? 12 : 0 },
		CanExecute = CanPlaceHeldItem,
		IgnoreObjectConditions = t => !t.Item4,
		RequiredAges = AgeGroup.All
	});

	/// <summary>
	/// Below the hunger solve percentage, the weight is 10 * clamp(1 - hunger, 0.1, 1). A hunger
	/// percentage of 0.3 gives 10 * 0.7 = 7, and the clamp keeps the weight from dropping under 1
	/// however close hunger gets to full. The check accepts unprepared food either picked up or
	/// held, provided a Counter is around; otherwise it returns "NoCounterAround". The display name
	/// formats the food type's name into the template, preferring the held item over the target. A
	/// null info gives a null argument, which string.Format renders as empty. Only adults may
	/// prepare food.
	/// </summary>
	public static readonly ActionType PrepareFood = ActionType.Register(new("PrepareFood", ObjectCategory.CounterObject | ObjectCategory.Counter, typeof(PrepareFoodAction))
	{
		Ai = { SolvedNeeds = new[] { NeedType.Hunger }, PassivePriority = p => p.GetNeedPercentage(NeedType.Hunger) <= NeedType.Hunger.SolvePercentage ? 10 * MathHelper.Clamp(1f - p.GetNeedPercentage(NeedType.Hunger), 0.1f, 1) : 0.01f },
		CanExecute = (i, _) => ActionType.CanPickUpOrIsHoldingForTarget(i, ObjectCategory.Counter, f => f.Type == FurnitureType.UnpreparedFood, new CanExecuteResult("NoCounterAround", CanExecuteResult.ResultType.Invalid), false, true),
		GetDisplayName = (n, i) => string.Format(n, (i?.Person.GetHeldObject<FoodTypedItem>(true) ?? i?.GetActionObject<FoodTypedItem>(true))?.FoodType.DisplayName),
		RequiredAges = AgeGroup.Adult
	});

	/// <summary>
	/// The weight is identical to PrepareFood. The predicate accepts only prepared food whose
	/// FoodType.AdditionalObject is Stove, so oven recipes never match here. Without a stove
	/// nearby, the result is "NoStoveAround".
	/// </summary>
	public static readonly ActionType CookFood = ActionType.Register(new("CookFood", ObjectCategory.CounterObject | ObjectCategory.Stove, typeof(CookFoodAction))
	{
		Ai = { SolvedNeeds = new[] { NeedType.Hunger }, PassivePriority = p => p.GetNeedPercentage(NeedType.Hunger) <= NeedType.Hunger.SolvePercentage ? 10 * MathHelper.Clamp(1f - p.GetNeedPercentage(NeedType.Hunger), 0.1f, 1) : 0.01f },
		CanExecute = (i, _) => ActionType.CanPickUpOrIsHoldingForTarget(i, ObjectCategory.Stove, f => f is FoodTypedItem food && food.Type == FurnitureType.PreparedFood && food.FoodType.AdditionalObject == ObjectCategory.Stove, new CanExecuteResult("NoStoveAround", CanExecuteResult.ResultType.Invalid)),
		GetDisplayName = (n, i) => string.Format(n, (i?.Person.GetHeldObject<FoodTypedItem>(true) ?? i?.GetActionObject<FoodTypedItem>(true))?.FoodType.DisplayName),
		RequiredAges = AgeGroup.Adult
	});

	/// <summary>
	/// This mirrors CookFood with Oven in place of Stove and a factor of 8.5 instead of 10. At a
	/// hunger percentage of 0.2, baking weighs 8.5 * 0.8 = 6.8, while cooking weighs 8.
	/// </summary>
	public static readonly ActionType BakeFood = ActionType.Register(new("BakeFood", ObjectCategory.CounterObject | ObjectCategory.Oven, typeof(BakeFoodAction))
	{
		Ai = { SolvedNeeds = new[] { NeedType.Hunger }, PassivePriority = p => p.GetNeedPercentage(NeedType.Hunger) <= NeedType.Hunger.SolvePercentage ? 8.5f * MathHelper.Clamp(1f - p.GetNeedPercentage(NeedType.Hunger), 0.1f, 1) : 0.01f },
		CanExecute = (i, _) => ActionType.CanPickUpOrIsHoldingForTarget(i, ObjectCategory.Oven, f => f is FoodTypedItem food && food.Type == FurnitureType.PreparedFood && food.FoodType.AdditionalObject == ObjectCategory.Oven, new CanExecuteResult("NoOvenAround", CanExecuteResult.ResultType.Invalid)),
		GetDisplayName = (n, i) => string.Format(n, (i?.Person.GetHeldObject<FoodTypedItem>(true) ?? i?.GetActionObject<FoodTypedItem>(true))?.FoodType.DisplayName),
		RequiredAges = AgeGroup.Adult
	});

	/// <summary>
	/// The action is offered only for furniture that nobody is holding (HoldingPerson is null);
	/// IsEmptyHanded then decides. A held object, or a target that is not Furniture, gives Hidden.
	/// </summary>
	public static readonly ActionType PickUp = ActionType.Register(new("PickUp", ObjectCategory.Holdable, typeof(PickUpAction))
	{
		CanExecute = (i, a) => i.GetActionObject<Furniture>(true) is { HoldingPerson: null } ? ActionType.IsEmptyHanded(i, a) : CanExecuteResult.Hidden,
		RequiredAges = AgeGroup.All
	});

	/// <summary>
	/// The hunger threshold depends on place. On a known current lot that equals the home lot,
	/// eating weighs 10 up to a hunger percentage of 0.75; elsewhere only up to
	/// NeedType.Hunger.SolvePercentage. A null current lot always takes the solve-percentage
	/// branch. The food type's own CanEat decides whether this person may eat this food.
	/// </summary>
	public static readonly ActionType Eat = ActionType.Register(new TypeSettings("Eat", ObjectCategory.SmallObject | ObjectCategory.Chair | ObjectCategory.BabySittable, typeof(EatAction))
	{
		Ai = { SolvedNeeds = new[] { NeedType.Hunger }, PassivePriority = p => p.GetNeedPercentage(NeedType.Hunger) <= (p.CurrentLot != null && p.CurrentLot == p.HomeLot ? 0.75f : NeedType.Hunger.SolvePercentage) ? 10 : 0.01f },
		CanExecute = (i, a) => i.GetActionObject<FoodTypedItem>(true) is { } food ? food.FoodType.CanEat(i.Person, food, a) : CanExecuteResult.Hidden,
		GetDisplayName = (n, i) => string.Format(n, i?.GetActionObject<FoodTypedItem>(true)?.FoodType.DisplayName),
		RequiredAges = AgeGroup.All
	});
	/// <summary>
	/// The weight is a flat 7.5 whatever the hunger. The display name falls back to the literal
	/// "ERROR" when no food resolves, and the icon is the food type's Name.
	/// </summary>
	public static readonly ActionType GrabServing = ActionType.Register(new TypeSettings("GrabServing", ObjectCategory.SmallObject, typeof(GrabServingAction))
	{
		Ai = { SolvedNeeds = new[] { NeedType.Hunger }, PassivePriority = p => 7.5f },
		CanExecute = (i, a) => i.GetActionObject<FoodTypedItem>(true) is { } food ? food.FoodType.CanEat(i.Person, food, a) : CanExecuteResult.Hidden,
		GetDisplayName = (n, i) => string.Format(n, i?.GetActionObject<FoodTypedItem>(true)?.FoodType.DisplayName ?? "ERROR"),
		IconName = i => i?.GetActionObject<FoodTypedItem>(true)?.FoodType.Name,
		RequiredAges = AgeGroup.All
	});
	/// <summary>
	/// This uses the same CanEat check as Eat and GrabServing, but has no AI block, and only
	/// children and adults can call others to a meal.
	/// </summary>
	public static readonly ActionType CallToMeal = ActionType.Register(new("CallToMeal", ObjectCategory.SmallObject, typeof(CallToMealAction))
	{
		CanExecute = (i, a) => i.GetActionObject<FoodTypedItem>(true) is { } food ? food.FoodType.CanEat(i.Person, food, a) : CanExecuteResult.Hidden,
		RequiredAges = AgeGroup.Child | AgeGroup.Adult
	});

	public static readonly ActionType PlaySingleplayerGames = ActionType.Register(GamingAction.Create("PlaySingleplayerGames", 40, typeof(PlaySingleplayerGamesAction)));
	public static readonly ActionType PlayOnlineGames = ActionType.Register(GamingAction.Create("PlayOnlineGames", 30, typeof(PlayOnlineGamesAction), 2));
	/// <summary>
	/// This copies the PlayOnlineGames settings, with identical GamingAction.Create arguments,
	/// through a `with` expression. It adds partner arguments from ChatAction.GetPossibleArguments,
	/// up to three partners, and the NoOneFree result when nobody qualifies.
	/// </summary>
	public static readonly ActionType PlayOnlineGamesWith = ActionType.Register(GamingAction.Create("PlayOnlineGamesWith", 30, typeof(PlayOnlineGamesAction), 2) with
	{
		PossibleArguments = ChatAction.GetPossibleArguments,
		MaximumArguments = 3,
		NoValidArgumentsResult = CanExecuteResult.NoOneFree
	});
	public static readonly ActionType WatchWalkthroughs = ActionType.Register(GamingAction.Create("WatchWalkthroughs", 20, typeof(WatchWalkthroughsAction), 1, true));

	/// <summary>
	/// For the easy tournament the constructor argument is fixed to false and for the advanced one
	/// to true.
	/// </summary>
	public static readonly ActionType JoinEasyTournament = ActionType.Register(GamingAction.Create("JoinEasyTournament", 5, typeof(JoinTournamentAction), 3, true, (t, i) => new object[] { t, i, false }));
	/// <summary>
	/// Apart from the fixed constructor flag, the tournaments differ only in the two numbers passed
	/// to GamingAction.Create.
	/// </summary>
	public static readonly ActionType JoinAdvancedTournament = ActionType.Register(GamingAction.Create("JoinAdvancedTournament", 10, typeof(JoinTournamentAction), 6, true, (t, i) => new object[] { t, i, true }));

	/// <summary>
	/// A child-or-younger age check (by the enum's order) adds 0.44 to the social percentage before
	/// comparing with 0.75. An adult with social at 0.4 gets 10, but a child at 0.4 reaches 0.84
	/// and gets 0.01. Children therefore need social at or below 0.31 to get the higher weight.
	/// </summary>
	public static readonly ActionType Chat = ActionType.Register(new TypeSettings("Social/Chat", ObjectCategory.Computer, typeof(ChatAction))
	{
		Ai = { SolvedNeeds = new[] { NeedType.Social }, PassivePriority = p => p.GetNeedPercentage(NeedType.Social) + (p.Age <= AgeGroup.Child ? 0.44f : 0) <= 0.75f ? 10 : 0.01f, CanDoRandomly = true },
		CanExecute = ActionType.CanWorkAtDeskObject
	});
	/// <summary>
	/// This constructs the same ChatAction as Chat but supplies partner arguments and sets no Ai
	/// block in this file.
	/// </summary>
	public static readonly ActionType ChatWith = ActionType.Register(new TypeSettings("Social/ChatWith", ObjectCategory.Computer, typeof(ChatAction))
	{
		PossibleArguments = ChatAction.GetPossibleArguments,
		CanExecute = ActionType.CanWorkAtDeskObject,
	});

	/// <summary>
	/// The check accepts a cleanable item either picked up or held when a Sink is near.
	/// CleanDishAction.ShouldClean receives the automatic flag as well as the item. The AI weight
	/// is a flat 1.
	/// </summary>
	public static readonly ActionType CleanDish = ActionType.Register(new TypeSettings("CleanDish", ObjectCategory.Cleanable | ObjectCategory.Sink, typeof(CleanDishAction))
	{
		Ai = { SolvedNeeds = new[] { NeedType.Hunger }, PassivePriority = p => 1, CanDoRandomly = true },
		CanExecute = (i, a) => ActionType.CanPickUpOrIsHoldingForTarget(i, ObjectCategory.Sink, f => CleanDishAction.ShouldClean(f, a, ObjectCategory.Cleanable), new CanExecuteResult("NoSinkAround", CanExecuteResult.ResultType.Invalid)),
	});

	/// <summary>
	/// With one outfit or fewer the whole action is hidden. Otherwise each outfit becomes an
	/// argument whose name is its 1-based position and whose data is its 0-based index. Each
	/// argument lambda keeps its own index, so with three outfits and CurrentOutfitIndex 1, the
	/// arguments are "1", "2" and "3", and only "2" is hidden.
	/// </summary>
	public static readonly ActionType ChangeOutfit = ActionType.Register(new("ChangeOutfit", ObjectCategory.Self | ObjectCategory.Mirror | ObjectCategory.Wardrobe, typeof(ChangeOutfitAction))
	{
		CanExecute = (i, _) => i.Person.Outfits.Count > 1 ? CanExecuteResult.Valid : CanExecuteResult.Hidden,
		PossibleArguments = (i, _) => i.Person.Outfits.Select((_, index) => new ActionArgument((index + 1).ToString(), index)
		{
			DisplayName = () => (index + 1).ToString(),
			CanExecute = (i2, _) => i2.Person.CurrentOutfitIndex != index ? CanExecuteResult.Valid : CanExecuteResult.Hidden
		}),
	});

	/// <summary>
	/// Only members of a household can edit outfits; a null Household gives Hidden.
	/// </summary>
	public static readonly ActionType EditOutfits = ActionType.Register(new("EditOutfits", ObjectCategory.Mirror | ObjectCategory.Wardrobe, typeof(EditOutfitsAction))
	{
		CanExecute = (i, _) => i.Person.Household != null ? CanExecuteResult.Valid : CanExecuteResult.Hidden,
	});

	/// <summary>
	/// Valid only when a home lot exists and the person is currently somewhere else. The priority
	/// function is shared with VisitorGoHome, so residents and regular visitors weigh going home
	/// the same way.
	/// </summary>
	public static readonly ActionType GoHome = ActionType.Register(new("GoHome", ObjectCategory.Self, typeof(GoHomeAction))
	{
		Texture = TextureHandler.UiTexture[new(2, 2)],
		CanExecute = (i, _) => i.Person.HomeLot != null && i.Person.CurrentLot != i.Person.HomeLot ? CanExecuteResult.Valid : CanExecuteResult.Hidden,
		Ai = { CanDoRandomly = true, PassivePriority = GoHomeAction.GetPassivePriority },
		RequiredAges = AgeGroup.All
	});

	/// <summary>
	/// The check always returns Valid. The social weight uses the same child offset as Chat, with 8
	/// in place of 10. The display name falls back to the localized "CommunityLot" text when no lot
	/// is attached, and the icon is the lot type's Name.
	/// </summary>
	public static readonly ActionType VisitLot = ActionType.Register(new ActionType.TypeSettings("VisitLot", ObjectCategory.Ground | ObjectCategory.Self, typeof(VisitLotAction))
	{
		Texture = TextureHandler.UiTexture[new Point(0, 2)],
		CanExecute = (_, _) => CanExecuteResult.Valid,
		Ai = { SolvedNeeds = new[] { NeedType.Social }, PassivePriority = p => p.GetNeedPercentage(NeedType.Social) + (p.Age <= AgeGroup.Child ? 0.44f : 0) <= 0.75f ? 8 : 0.01f, CanDoRandomly = true },
		GetDisplayName = (n, i) => string.Format(n, i?.Lot?.Name ?? Localization.Get(LnCategory.Ui, "CommunityLot")),
		IconName = i => i?.Lot?.Type.Name
	});

	/// <summary>
	/// The weight is 10 * ((1 - entertainment) * 10 + 1) * (1 + skill modifier). At an
	/// entertainment percentage of 0.5 this is 60 * (1 + modifier). ~AgeGroup.Child admits every
	/// group except children.
	/// </summary>
	public static readonly ActionType Paint = ActionType.Register(new("Paint", ObjectCategory.Easel | ObjectCategory.WallHanging, typeof(PaintAction))
	{
		Ai = { PassivePriority = p => 10 * ((1 - p.GetNeedPercentage(NeedType.Entertainment)) * 10 + 1) * (1 + ActionType.GetSkillPriorityMod(p, SkillType.Painting)), SolvedNeeds = new[] { NeedType.Entertainment }, CanDoRandomly = true },
		CanExecute = PaintAction.CanExecute,
		RequiredAges = ~AgeGroup.Child
	});

	/// <summary>
	/// The AI weighs selling at 15 only while money is zero or negative; otherwise it weighs 0.
	/// </summary>
	public static readonly ActionType Sell = ActionType.Register(new("Sell", ~ObjectCategory.Ground, typeof(SellAction))
	{
		Ai = { PassivePriority = p => p.Money <= 0 ? 15 : 0, CanDoRandomly = true },
		CanExecute = SellAction.CanExecute,
		RequiredAges = AgeGroup.Adult
	});

	/// <summary>
	/// The weight is 12.5 at or below the entertainment solve percentage and 1 above it, never the
	/// 0.01 used elsewhere. PracticeJokes uses the same numbers.
	/// </summary>
	public static readonly ActionType PracticeSpeech = ActionType.Register(new("PracticeSpeech", ObjectCategory.Mirror, typeof(PracticeSpeechAction))
	{
		CanExecute = ActionType.IsEmptyHanded,
		Ai = { CanDoRandomly = true, PassivePriority = p => p.GetNeedPercentage(NeedType.Entertainment) <= NeedType.Entertainment.SolvePercentage ? 12.5f : 1 },
		RequiredAges = AgeGroup.Adult
	});

	/// <summary>
	/// The ReadingPriority method also drives ReadBabyBook, so the two reading actions are weighed
	/// alike.
	/// </summary>
	public static readonly ActionType Read = ActionType.Register(new TypeSettings("Read", ObjectCategory.Bookshelf | ObjectCategory.SmallObject, typeof(ReadAction))
	{
		Ai = { SolvedNeeds = new[] { NeedType.Entertainment }, PassivePriority = ActionType.ReadingPriority, CanDoRandomly = true },
		CanExecute = ActionType.IsEmptyHanded
	});

	/// <summary>
	/// The Ai block marks the action as random-capable but sets no PassivePriority in this file.
	/// RequiredJob restricts it to primary school students.
	/// </summary>
	public static readonly ActionType StudyBook = ActionType.Register(new TypeSettings("StudyBook", ObjectCategory.Bookshelf | ObjectCategory.SmallObject, typeof(StudyBookAction))
	{
		Ai = { CanDoRandomly = true },
		CanExecute = ActionType.IsEmptyHanded,
		RequiredJob = JobType.PrimarySchoolStudent
	});

	/// <summary>
	/// The check looks at the involved objects for any furniture whose type is a key of
	/// PutAwayAction.Items, then lets the person act either empty-handed or holding the action
	/// object. The weight is a flat 15.
	/// </summary>
	public static readonly ActionType PutAway = ActionType.Register(new("PutAway", ~ObjectCategory.Ground, typeof(PutAwayAction))
	{
		Ai = { PassivePriority = p => 15, CanDoRandomly = true },
		CanExecute = (i, a) => i.GetInvolvedObject<Furniture>(null, true, true, f => PutAwayAction.Items.ContainsKey(f.Type)) != null ? ActionType.IsEmptyHandedOrHoldingActionObject(i, a) : CanExecuteResult.Hidden,
		RequiredAges = AgeGroup.All
	});

	/// <summary>
	/// This carries the same settings as PracticeSpeech.
	/// </summary>
	public static readonly ActionType PracticeJokes = ActionType.Register(new("PracticeJokes", ObjectCategory.Mirror, typeof(PracticeJokesAction))
	{
		CanExecute = ActionType.IsEmptyHanded,
		Ai = { CanDoRandomly = true, PassivePriority = p => p.GetNeedPercentage(NeedType.Entertainment) <= NeedType.Entertainment.SolvePercentage ? 12.5f : 1 },
		RequiredAges = AgeGroup.Adult
	});

	/// <summary>
	/// The weight jumps to 10000 while any job is not on vacation (DaysOnVacation at or below 0)
	/// and its type reports work time on the map's clock. Otherwise it is 0. CanDoAtAnyPoint and
	/// EnqueuePriority are set as well. The display name shows only the first job's type.
	/// </summary>
	public static readonly ActionType Work = ActionType.Register(new("Work", ObjectCategory.Self, typeof(WorkAction))
	{
		CanExecute = ActionType.HasJob,
		Ai = { PassivePriority = p => p.Jobs.Any(j => j.DaysOnVacation <= 0 && j.Type.IsTimeToWork(p.Map.Time)) ? 10000 : 0, CanDoAtAnyPoint = true, EnqueuePriority = true },
		GetDisplayName = (n, i) => string.Format(n, i?.Person.Jobs.FirstOrDefault()?.Type.GetDisplayName())
	});

	/// <summary>
	/// The computer-desk check is passed to GetJobAction.Create, which uses it for the computer
	/// variant; the phone variant further down passes IsEmptyHanded instead.
	/// </summary>
	public static readonly ActionType GetJob = ActionType.Register(GetJobAction.Create("Job/GetJob", ObjectCategory.Computer, typeof(GetJobAction), ActionType.CanWorkAtDeskObject));
	/// <summary>
	/// This inverts the employment-list gate: anyone whose lot employment lists DeliverNewspaper
	/// gets Hidden, and everyone else, including people with no employment, gets Valid.
	/// </summary>
	public static readonly ActionType GetJobFromNewspaper = ActionType.Register(GetJobAction.Create("GetJobFromNewspaper", ObjectCategory.Newspaper, typeof(GetJobFromNewspaperAction), canExecuteAdditional: (i, _) => i.Person.LotEmployment?.Type?.Actions().Contains(ActionType.DeliverNewspaper) == true ? CanExecuteResult.Hidden : CanExecuteResult.Valid));

	/// <summary>
	/// CanTakeVacation is shared with the phone variant, so both ways of taking a day off have the
	/// same conditions.
	/// </summary>
	public static readonly ActionType TakeVacationDay = ActionType.Register(new("Job/TakeVacationDay", ObjectCategory.Computer, typeof(TakeVacationDayAction))
	{
		CanExecute = ActionType.CanTakeVacation
	});

	/// <summary>
	/// Availability depends only on TakeParentalLeaveAction.CanTake, and only adults qualify.
	/// </summary>
	public static readonly ActionType TakeParentalLeave = ActionType.Register(new("Job/TakeParentalLeave", ObjectCategory.Computer, typeof(TakeParentalLeaveAction))
	{
		CanExecute = (i, _) => TakeParentalLeaveAction.CanTake(i.Person) ? CanExecuteResult.Valid : CanExecuteResult.Hidden,
		RequiredAges = AgeGroup.Adult
	});

	/// <summary>
	/// CanQuitJob is shared with QuitJobPhone.
	/// </summary>
	public static readonly ActionType QuitJob = ActionType.Register(new("Job/QuitJob", ObjectCategory.Computer, typeof(QuitJobAction))
	{
		CanExecute = ActionType.CanQuitJob,
	});

	/// <summary>
	/// The context NonColliding admits many objects, but the check narrows it to the Puddle
	/// furniture type. The weight is a flat 7.5.
	/// </summary>
	public static readonly ActionType MopPuddle = ActionType.Register(new TypeSettings("MopPuddle", ObjectCategory.NonColliding, typeof(MopPuddleAction))
	{
		CanExecute = (i, _) => i.GetActionObject<Furniture>(true)?.Type == FurnitureType.Puddle ? CanExecuteResult.Valid : CanExecuteResult.Hidden,
		Ai = { CanDoRandomly = true, PassivePriority = p => 7.5f }
	});

	/// <summary>
	/// Beginners are pushed harder: at programming level 0 or 1 the weight is 20, and from level 2
	/// on it is 10.
	/// </summary>
	public static readonly ActionType PracticeProgramming = ActionType.Register(new TypeSettings("Programming/PracticeProgramming", ObjectCategory.Computer, typeof(PracticeProgrammingAction))
	{
		CanExecute = ActionType.CanWorkAtDeskObject,
		Ai = { CanDoRandomly = true, PassivePriority = p => p.GetSkillLevel(SkillType.Programming) <= 1 ? 20 : 10 },
		RequiredAges = AgeGroup.Adult
	});

	#region Project Actions
	/// <summary>
	/// One template yields several settings from Project.CreateActions, and each is registered. The
	/// "Mod" string is the project kind that this family shares. ToArray forces the lazy Select to
	/// run now, so registration happens during static initialization and not on first enumeration.
	/// </summary>
	public static readonly ActionType[] ModGame = Project.CreateActions(new(
				"Programming/Mods/ModGame",
				ObjectCategory.Computer,
				"Mod",
				typeof(ModGameAction))
		{
			ConstructedTypeScrap = typeof(ScrapModAction),
			CanExecute = ActionType.CanWorkAtDeskObject,
			RequiredSkill = (SkillType.Programming, 3),
			RequiredAges = AgeGroup.Adult
		})
		.Select(ActionType.Register)
		.ToArray();
	/// <summary>
	/// This follows the same pattern with "App" projects and a programming requirement of 7, the
	/// level PublishApp also requires.
	/// </summary>
	public static readonly ActionType[] CreateApp = Project.CreateActions(new(
				"Programming/Apps/CreateApp",
				ObjectCategory.Computer,
				"App",
				typeof(CreateAppAction))
		{
			ConstructedTypeScrap = typeof(ScrapAppAction),
			CanExecute = ActionType.CanWorkAtDeskObject,
			RequiredSkill = (SkillType.Programming, 7),
			RequiredAges = AgeGroup.Adult
		})
		.Select(ActionType.Register)
		.ToArray();
	/// <summary>
	/// Arguments are the person's "App" projects that are completed, not archived and not yet
	/// paying (DailyPay at or below 0). An app already earning is therefore not offered again.
	/// </summary>
	public static readonly ActionType PublishApp = ActionType.Register(new TypeSettings("Programming/Apps/PublishApp", ObjectCategory.Computer, typeof(PublishAppAction))
	{
		CanExecute = ActionType.CanWorkAtDeskObject,
		RequiredSkill = (SkillType.Programming, 7),
		RequiredAges = AgeGroup.Adult,
		PossibleArguments = (i, _) => Project.GetPossibleArguments(i, "App", p => p.Completed && !p.Archived && p.DailyPay <= 0)
	});
	#endregion

	/// <summary>
	/// This sits between the levels of ModGame (3) and CreateApp (7) at programming level 5.
	/// </summary>
	public static readonly ActionType HackSomeone = ActionType.Register(new TypeSettings("Programming/HackSomeone", ObjectCategory.Computer, typeof(HackSomeoneAction))
	{
		CanExecute = ActionType.CanWorkAtDeskObject,
		RequiredSkill = (SkillType.Programming, 5),
		RequiredAges = AgeGroup.Adult
	});
	/// <summary>
	/// Programming level 2 is the lowest requirement among the programming actions that set one.
	/// </summary>
	public static readonly ActionType ResearchProgrammingPatterns = ActionType.Register(new TypeSettings("Programming/ResearchProgrammingPatterns", ObjectCategory.Computer, typeof(ResearchProgrammingPatternsAction))
	{
		CanExecute = ActionType.CanWorkAtDeskObject,
		RequiredSkill = (SkillType.Programming, 2),
		RequiredAges = AgeGroup.Adult
	});

	/// <summary>
	/// One entry is registered per value of WatchTvAction.Channel and named "WatchTv/" plus the
	/// value's name. Each lambda keeps its own channel c and passes it as a third constructor
	/// argument. ToArray performs every registration now.
	/// </summary>
	public static readonly ActionType[] WatchTv = Enum.GetValues<WatchTvAction.Channel>().Select(c => ActionType.Register(new ActionType.TypeSettings("WatchTv/" + c, ObjectCategory.Television, typeof(WatchTvAction))
	{
		ConstructorArguments = (t, i) => new object[] { t, i, c },
		RequiredAges = AgeGroup.Child | AgeGroup.Adult
	})).ToArray();

	/// <summary>
	/// The check requires a BreakableFurniture that is currently broken, then empty hands. Because
	/// that target is by definition broken, IgnoreObjectConditions drops the ObjectBroken result,
	/// which would otherwise block the very object being repaired. The weight is a flat 20.
	/// </summary>
	public static readonly ActionType Repair = ActionType.Register(new ActionType.TypeSettings("Repair", ~ObjectCategory.Ground, typeof(RepairAction))
	{
		Ai = { SolvedNeeds = new[] { NeedType.Hunger, NeedType.Toilet, NeedType.Hygiene }, PassivePriority = p => 20, CanDoRandomly = true },
		CanExecute = (i, a) => i.GetActionObject<BreakableFurniture>(true) is { Broken: true } ? ActionType.IsEmptyHanded(i, a) : CanExecuteResult.Hidden,
		RequiredAges = AgeGroup.Adult,
		IgnoreObjectConditions = t => t.Item5 == CanExecuteResult.ObjectBroken,
	});

	/// <summary>
	/// Check and priority both test for unopened BillsMail in the household. The display name sums
	/// their totals, and without a household it formats 0.
	/// </summary>
	public static readonly ActionType PayBills = ActionType.Register(new("PayBills", ObjectCategory.Mailbox, typeof(PayBillsAction))
	{
		CanExecute = (i, _) => i.Person.Household?.UnopenedMail.OfType<BillsMail>().Any() == true ? CanExecuteResult.Valid : CanExecuteResult.Hidden,
		Ai = { PassivePriority = p => p.Household?.UnopenedMail.OfType<BillsMail>().Any() == true ? 10 : 0, CanDoRandomly = true },
		GetDisplayName = (n, i) => string.Format(n, i?.Person.Household?.UnopenedMail.OfType<BillsMail>().Sum(b => b.Total) ?? 0),
		RequiredAges = AgeGroup.Adult
	});

	/// <summary>
	/// The weight is a three-step ladder by writing level: 16.5 up to level 1, 10 up to level 4,
	/// and 7 above that. Level 3, for example, gets 10.
	/// </summary>
	public static readonly ActionType PracticeWriting = ActionType.Register(new("Writing/PracticeWriting", ObjectCategory.Computer, typeof(PracticeWritingAction))
	{
		CanExecute = ActionType.CanWorkAtDeskObject,
		Ai = { PassivePriority = p => p.GetSkillLevel(SkillType.Writing) <= 1 ? 16.5f : p.GetSkillLevel(SkillType.Writing) <= 4 ? 10 : 7, CanDoRandomly = true },
		RequiredAges = AgeGroup.Adult
	});

	/// <summary>
	/// This works like ModGame with "Book" projects, needing writing level 2.
	/// </summary>
	public static readonly ActionType[] WriteBook = Project.CreateActions(new(
				"Writing/WriteBook",
				ObjectCategory.Computer,
				"Book",
				typeof(WriteBookAction))
		{
			ConstructedTypeScrap = typeof(ScrapBookAction),
			CanExecute = ActionType.CanWorkAtDeskObject,
			RequiredSkill = (SkillType.Writing, 2),
			RequiredAges = AgeGroup.Adult
		})
		.Select(ActionType.Register)
		.ToArray();

	/// <summary>
	/// The two publishing entries differ only in the boolean passed to PublishBookAction.Create.
	/// </summary>
	public static readonly ActionType SelfPublishBook = ActionType.Register(PublishBookAction.Create("Writing/SelfPublishBook", true));
	public static readonly ActionType HaveBookPublished = ActionType.Register(PublishBookAction.Create("Writing/HaveBookPublished", false));

	/// <summary>
	/// Valid only on the person's own home lot and on a wall whose Opening is set. Without a home
	/// lot the first test fails and the result is Hidden.
	/// </summary>
	public static readonly ActionType LockDoor = ActionType.Register(new("LockDoor", ObjectCategory.Walls, typeof(LockDoorAction))
	{
		CanExecute = (i, _) => i.Person.HomeLot != null && i.Lot == i.Person.HomeLot && i.GetActionObject<WallLike>(true)?.Opening != null ? CanExecuteResult.Valid : CanExecuteResult.Hidden,
		Texture = TextureHandler.UiTexture[new(4, 2)],
		RequiredAges = AgeGroup.Adult
	});

	/// <summary>
	/// The test is an ordinal, case-sensitive search for "Lgbt" in the furniture type's string
	/// form. A Mean personality hides the action even on a matching object.
	/// </summary>
	public static readonly ActionType AdmireLgbtFlag = ActionType.Register(new("AdmireLgbtFlag", ObjectCategory.WallHanging, typeof(AdmireLgbtFlagAction))
	{
		CanExecute = (i, _) => i.GetActionObject<Furniture>(true)?.Type.ToString().Contains("Lgbt", StringComparison.Ordinal) == true && !i.Person.HasPersonality(PersonalityType.Mean) ? CanExecuteResult.Valid : CanExecuteResult.Hidden,
	});

	/// <summary>
	/// This uses the clamp formula of PrepareFood with a factor of 4. At a hunger percentage of
	/// 0.3, water weighs 2.8 against 7 for preparing food.
	/// </summary>
	public static readonly ActionType GetWater = ActionType.Register(new TypeSettings("GetWater", ObjectCategory.Sink, typeof(GetWaterAction))
	{
		CanExecute = ActionType.IsEmptyHanded,
		Ai = { SolvedNeeds = new[] { NeedType.Hunger }, PassivePriority = p => p.GetNeedPercentage(NeedType.Hunger) <= NeedType.Hunger.SolvePercentage ? 4 * MathHelper.Clamp(1f - p.GetNeedPercentage(NeedType.Hunger), 0.1f, 1) : 0.01f, CanDoRandomly = true }
	});
	/// <summary>
	/// This applies the clamp formula to hygiene with a factor of 10, below the hygiene solve
	/// percentage.
	/// </summary>
	public static readonly ActionType WashHands = ActionType.Register(new TypeSettings("WashHands", ObjectCategory.Sink, typeof(WashHandsAction))
	{
		CanExecute = ActionType.IsEmptyHanded,
		Ai = { SolvedNeeds = new[] { NeedType.Hygiene }, PassivePriority = p => p.GetNeedPercentage(NeedType.Hygiene) <= NeedType.Hygiene.SolvePercentage ? 10 * MathHelper.Clamp(1f - p.GetNeedPercentage(NeedType.Hygiene), 0.1f, 1) : 0.01f },
	});

	/// <summary>
	/// Only empty hands are required; no AI block is set.
	/// </summary>
	public static readonly ActionType ToggleLight = ActionType.Register(new("ToggleLight", ObjectCategory.Lamp, typeof(ToggleLightAction))
	{
		CanExecute = ActionType.IsEmptyHanded
	});
	/// <summary>
	/// The lamp must resolve to a LightFurniture that has a CurrentRoom; a lamp outside any room
	/// gives Hidden.
	/// </summary>
	public static readonly ActionType ToggleAllLights = ActionType.Register(new("ToggleAllLights", ObjectCategory.Lamp, typeof(ToggleAllLightsAction))
	{
		CanExecute = (i, _) => i.GetActionObject<LightFurniture>(true)?.CurrentRoom != null ? CanExecuteResult.Valid : CanExecuteResult.Hidden,
		Ai = { PassivePriority = p => 5, CanDoRandomly = true }
	});

	/// <summary>
	/// Arguments come from FoodType.GetPossibleArguments with the Barbecue ingredient source. The
	/// weight uses the plain 10/0.01 hunger switch.
	/// </summary>
	public static readonly ActionType GrillFood = ActionType.Register(new("GrillFood", ObjectCategory.Barbecue, typeof(GrillAction))
	{
		Ai = { SolvedNeeds = new[] { NeedType.Hunger }, PassivePriority = p => p.GetNeedPercentage(NeedType.Hunger) <= NeedType.Hunger.SolvePercentage ? 10 : 0.01f, CanDoRandomly = true },
		PossibleArguments = (i, _) => FoodType.GetPossibleArguments(i.Person, 4, FoodType.IngredientSource.Barbecue),
		CanExecute = ActionType.IsEmptyHanded,
		RequiredAges = AgeGroup.Adult
	});

	/// <summary>
	/// The check accepts an item of a type with the CanBeThrownAway category, picked up or held,
	/// when a TrashCan is around. Otherwise it returns "NoTrashCanAround". The weight is a flat 12.
	/// </summary>
	public static readonly ActionType ThrowAway = ActionType.Register(new("ThrowAway", ObjectCategory.CanBeThrownAway | ObjectCategory.TrashCan, typeof(ThrowAwayAction))
	{
		Ai = { SolvedNeeds = new[] { NeedType.Hunger }, PassivePriority = p => 12, CanDoRandomly = true },
		CanExecute = (i, _) => ActionType.CanPickUpOrIsHoldingForTarget(i, ObjectCategory.TrashCan, f => f.Type.HasCategory(ObjectCategory.CanBeThrownAway), new CanExecuteResult("NoTrashCanAround", CanExecuteResult.ResultType.Invalid))
	});
	/// <summary>
	/// The check always returns Valid, so the CanBeScrapped and TrashCan context alone decides
	/// where Scrap appears.
	/// </summary>
	public static readonly ActionType Scrap = ActionType.Register(new("Scrap", ObjectCategory.CanBeScrapped | ObjectCategory.TrashCan, typeof(ScrapObjectAction))
	{
		CanExecute = (_, _) => CanExecuteResult.Valid
	});

	/// <summary>
	/// The icon is the Cleaning skill's own texture, and cleaning level 5 is required.
	/// </summary>
	public static readonly ActionType CleanEverything = ActionType.Register(new("CleanEverything", ObjectCategory.Self | ObjectCategory.Ground, typeof(CleanEverythingAction))
	{
		RequiredSkill = (SkillType.Cleaning, 5),
		Texture = SkillType.Cleaning.Texture,
		CanExecute = ActionType.IsEmptyHanded,
		RequiredAges = AgeGroup.Adult
	});

	/// <summary>
	/// Three outcomes are possible. Furniture that can get dirty and is dirty gives Valid.
	/// Dirt-capable but clean furniture gives the named Invalid "NotCleanable". Anything else gives
	/// Hidden.
	/// </summary>
	public static readonly ActionType Clean = ActionType.Register(new("Clean", ~ObjectCategory.Ground, typeof(CleanAction))
	{
		Ai = { PassivePriority = p => 20, CanDoRandomly = true },
		CanExecute = (i, _) => i.GetActionObject<Furniture>(true) is { CanBeDirty: true } f ? f.Dirty ? CanExecuteResult.Valid : new CanExecuteResult("NotCleanable", CanExecuteResult.ResultType.Invalid) : CanExecuteResult.Hidden,
		RequiredAges = AgeGroup.Adult
	});

	/// <summary>
	/// The same entry lights and puts out. While the LightFurniture is not disabled, the display
	/// name becomes the localized "PutOut"; otherwise the given name is kept.
	/// </summary>
	public static readonly ActionType Light = ActionType.Register(new("Light", ObjectCategory.FireLight, typeof(LightAction))
	{
		GetDisplayName = (n, i) => i?.GetActionObject<LightFurniture>(true) is { IsDisabled: false } ? Localization.Get(LnCategory.Actions, "PutOut") : n,
		CanExecute = ActionType.IsEmptyHanded,
		Ai = { PassivePriority = p => 5.5f, CanDoRandomly = true },
		RequiredAges = AgeGroup.Adult
	});

	/// <summary>
	/// Valid while any student job has daily tasks left. The weight is 10 * ((1 - entertainment) *
	/// 10 + (|9 - hour| - 6) * -0.2), so the time term is largest at 9 o'clock and is 0 six hours
	/// away. At an entertainment percentage of 0.5, hour 9 gives 62, hour 15 gives 50 and hour 21
	/// gives 38.
	/// </summary>
	public static readonly ActionType DoHomework = ActionType.Register(new TypeSettings("DoHomework", ObjectCategory.Self, typeof(DoHomeworkAction))
	{
		CanExecute = (i, _) => i.Person.Jobs.Any(j => j.Type is StudentJobType && !j.DailyTasks.IsCompleted()) ? CanExecuteResult.Valid : CanExecuteResult.Hidden,
		Ai = { CanDoRandomly = true, PassivePriority = p => 10 * ((1 - p.GetNeedPercentage(NeedType.Entertainment)) * 10 + (Math.Abs(9 - p.Map.Time.Hours) - 6) * -0.2f) },
	});
	/// <summary>
	/// Valid for toy boxes and for the ToyCar type only. The age factor is 0.2 for Child and any
	/// group ordered above it, and 10 otherwise. At an entertainment percentage of 0.4, a child
	/// weighs 0.2 * 0.6 * 10 = 1.2 and a baby weighs 60.
	/// </summary>
	public static readonly ActionType PlayWithToy = ActionType.Register(new TypeSettings("PlayWithToy", ObjectCategory.ToyBox | ObjectCategory.SmallObject, typeof(PlayWithToyAction))
	{
		CanExecute = (i, _) => i.GetActionObject<Furniture>(true) is { } f && (f.Type.HasCategory(ObjectCategory.ToyBox) || f.Type == FurnitureType.ToyCar) ? CanExecuteResult.Valid : CanExecuteResult.Hidden,
		Ai = { SolvedNeeds = new[] { NeedType.Entertainment }, PassivePriority = p => (p.Age >= AgeGroup.Child ? 0.2f : 10) * (1 - p.GetNeedPercentage(NeedType.Entertainment)) * 10, CanDoRandomly = true },
		RequiredAges = ~AgeGroup.Adult
	});
	/// <summary>
	/// Below the hunger solve percentage the weight is (1 - hunger) * 2000. A hunger percentage of
	/// 0.2 gives 1600, far above ordinary 10-based weights. Arguments come from the ChildStove
	/// ingredient source.
	/// </summary>
	public static readonly ActionType CookChildFood = ActionType.Register(new TypeSettings("CookChildFood", ObjectCategory.ChildStove, typeof(CookChildFoodAction))
	{
		CanExecute = (i, _) => i.GetActionObject<Furniture>(true)?.Type.HasCategory(ObjectCategory.ChildStove) == true ? CanExecuteResult.Valid : CanExecuteResult.Hidden,
		PossibleArguments = (i, _) => FoodType.GetPossibleArguments(i.Person, 1, FoodType.IngredientSource.ChildStove),
		Ai = { SolvedNeeds = new[] { NeedType.Hunger }, PassivePriority = p => p.GetNeedPercentage(NeedType.Hunger) <= NeedType.Hunger.SolvePercentage ? (1 - p.GetNeedPercentage(NeedType.Hunger)) * 10 * 200 : 0.01f, CanDoRandomly = true },
		RequiredAges = AgeGroup.Child
	});
	/// <summary>
	/// The weight is ((1 - entertainment) * 10 + 5) * 100, which is never below 500. An
	/// entertainment percentage of 0.5 gives 1000.
	/// </summary>
	public static readonly ActionType PlayInSandbox = ActionType.Register(new TypeSettings("PlayInSandbox", ObjectCategory.Sandbox, typeof(PlayInSandboxAction))
	{
		CanExecute = ActionType.IsEmptyHanded,
		Ai = { SolvedNeeds = new[] { NeedType.Entertainment, NeedType.Social }, PassivePriority = p => ((1 - p.GetNeedPercentage(NeedType.Entertainment)) * 10 + 5) * 100, CanDoRandomly = true },
		RequiredAges = ~AgeGroup.Adult
	});

	/// <summary>
	/// This is the counterpart of Puzzle. A puzzle with Completion of 1 or more can be shuffled, an
	/// unfinished one gives the named Invalid "NotSolved", and a non-puzzle gives Hidden.
	/// </summary>
	public static readonly ActionType ShufflePuzzle = ActionType.Register(new TypeSettings("ShufflePuzzle", ObjectCategory.SmallObject, typeof(PuzzleAction.Shuffle))
	{
		Ai = { SolvedNeeds = new[] { NeedType.Entertainment }, PassivePriority = p => 10, CanDoRandomly = true },
		CanExecute = (i, _) => i.GetActionObject<Puzzle>(true) is { } u ? u.Completion >= 1 ? CanExecuteResult.Valid : new CanExecuteResult("NotSolved", CanExecuteResult.ResultType.Invalid) : CanExecuteResult.Hidden
	});
	/// <summary>
	/// Valid only while Completion is below 1, which is exactly where ShufflePuzzle turns invalid.
	/// The flat 0.01 weight keeps the AI from preferring it.
	/// </summary>
	public static readonly ActionType Puzzle = ActionType.Register(new("Puzzle", ObjectCategory.SmallObject | ObjectCategory.DeskObject, typeof(PuzzleAction))
	{
		Ai = { SolvedNeeds = new[] { NeedType.Entertainment }, PassivePriority = p => 0.01f, CanDoRandomly = true },
		CanExecute = (i, _) => i.GetActionObject<Objects.Puzzle>(true) is { Completion: < 1 } ? CanExecuteResult.Valid : CanExecuteResult.Hidden,
	});

	/// <summary>
	/// Storing needs a household and a furniture type that has an entry in StoreAction.Items. That
	/// entry's own check then decides the result. A type without an entry gives Hidden.
	/// </summary>
	public static readonly ActionType Store = ActionType.Register(new("Store", ~ObjectCategory.Ground, typeof(StoreAction))
	{
		CanExecute = (i, a) => i.Person.Household != null && i.GetActionObject<Furniture>(true) is { } f && StoreAction.Items.TryGetValue(f.Type, out var canStore) ? canStore(i, a) : CanExecuteResult.Hidden,
		RequiredAges = AgeGroup.Adult
	});

	/// <summary>
	/// Valid only while the household has unopened FurnitureMail. Arguments are built by
	/// GetFurnitureMailAction.
	/// </summary>
	public static readonly ActionType GetFurnitureMail = ActionType.Register(new("GetFurnitureMail", ObjectCategory.Mailbox, typeof(GetFurnitureMailAction))
	{
		CanExecute = (i, _) => i.Person.Household?.UnopenedMail.OfType<FurnitureMail>().Any() == true ? CanExecuteResult.Valid : CanExecuteResult.Hidden,
		PossibleArguments = GetFurnitureMailAction.GetPossibleArguments,
		Ai = { CanDoRandomly = true, PassivePriority = p => p.Household?.UnopenedMail.OfType<BillsMail>().Any() == true ? 12 : 3.5f }
	});

	/// <summary>
	/// An expired newspaper gives Hidden. The weight is (1 - entertainment) * 100, so an
	/// entertainment percentage of 0.3 gives 70.
	/// </summary>
	public static readonly ActionType ReadNewspaper = ActionType.Register(new("ReadNewspaper", ObjectCategory.Newspaper, typeof(ReadNewspaperAction))
	{
		CanExecute = (i, _) => i.GetActionObject<Newspaper>(true) is { IsExpired: false } ? CanExecuteResult.Valid : CanExecuteResult.Hidden,
		Ai = { CanDoRandomly = true, SolvedNeeds = new[] { NeedType.Entertainment }, PassivePriority = p => (1 - p.GetNeedPercentage(NeedType.Entertainment)) * 100 }
	});

	/// <summary>
	/// The weight multiplies the unfilled social share by the humor total percentage. Social at 0.5
	/// with a humor total of 0.4 gives 10 * 0.5 * 0.4 = 2.
	/// </summary>
	public static readonly ActionType ReadJokes = ActionType.Register(new("ReadJokes", ObjectCategory.Newspaper, typeof(ReadJokesAction))
	{
		CanExecute = (i, _) => i.GetActionObject<Newspaper>(true) is { IsExpired: false } ? CanExecuteResult.Valid : CanExecuteResult.Hidden,
		Ai = { CanDoRandomly = true, SolvedNeeds = new[] { NeedType.Entertainment }, PassivePriority = p => 10 * (1 - p.GetNeedPercentage(NeedType.Social)) * p.GetSkillTotalPercentage(SkillType.Humor) }
	});

	/// <summary>
	/// The energy switch uses a fixed 0.6 rather than NeedType.Energy.SolvePercentage. MakeTea,
	/// OrderCoffee and OrderTea use the same threshold.
	/// </summary>
	public static readonly ActionType BrewCoffee = ActionType.Register(new("BrewCoffee", ObjectCategory.CoffeeMachine, typeof(BrewCoffeeAction))
	{
		CanExecute = ActionType.IsEmptyHanded,
		PossibleArguments = (i, _) => FoodType.GetPossibleArguments(i.Person, 1, FoodType.IngredientSource.CoffeeMachine),
		Ai = { SolvedNeeds = new[] { NeedType.Energy }, PassivePriority = p => p.GetNeedPercentage(NeedType.Energy) <= 0.6f ? 10 : 0.01f, CanDoRandomly = true },
		RequiredAges = AgeGroup.Adult
	});

	/// <summary>
	/// This mirrors BrewCoffee with the TeaKit ingredient source.
	/// </summary>
	public static readonly ActionType MakeTea = ActionType.Register(new("MakeTea", ObjectCategory.TeaKit, typeof(MakeTeaAction))
	{
		CanExecute = ActionType.IsEmptyHanded,
		PossibleArguments = (i, _) => FoodType.GetPossibleArguments(i.Person, 1, FoodType.IngredientSource.TeaKit),
		Ai = { SolvedNeeds = new[] { NeedType.Energy }, PassivePriority = p => p.GetNeedPercentage(NeedType.Energy) <= 0.6f ? 10 : 0.01f, CanDoRandomly = true },
		RequiredAges = AgeGroup.Adult
	});

	/// <summary>
	/// Valid only on the person's own home lot and for breakable furniture that is not broken, the
	/// opposite of Repair's condition. The weight is a flat 12.
	/// </summary>
	public static readonly ActionType TinkerWith = ActionType.Register(new TypeSettings("TinkerWith", ~(ObjectCategory.Ground | ObjectCategory.People), typeof(TinkerWithAction))
	{
		Ai = { PassivePriority = p => 12, CanDoRandomly = true },
		CanExecute = (i, _) => i.Person.HomeLot != null && i.Lot == i.Person.HomeLot && i.GetActionObject<BreakableFurniture>(true) is { Broken: false } ? CanExecuteResult.Valid : CanExecuteResult.Hidden,
		RequiredAges = AgeGroup.Adult
	});

	/// <summary>
	/// RequiredPersonality limits this to foodies, and the food must have FoodLeft above 0. The
	/// weight is 10 * hunger percentage, so 0.8 gives 8.
	/// </summary>
	public static readonly ActionType AdmireFood = ActionType.Register(new TypeSettings("AdmireFood", ObjectCategory.SmallObject, typeof(AdmireFoodAction))
	{
		Ai = { PassivePriority = p => 10 * p.GetNeedPercentage(NeedType.Hunger), CanDoRandomly = true },
		RequiredPersonality = PersonalityType.Foodie,
		CanExecute = (i, _) => i.GetActionObject<Food>(true) is { FoodLeft: > 0 } ? CanExecuteResult.Valid : CanExecuteResult.Hidden
	});

	/// <summary>
	/// Beyond cooking level 8, the food needs a non-null Quality and some food left. Its stored
	/// "AddedALittleSomething" flag must also be false; once that data is true, the action is
	/// hidden for that food.
	/// </summary>
	public static readonly ActionType AddALittleSomething = ActionType.Register(new TypeSettings("AddALittleSomething", ObjectCategory.SmallObject, typeof(AddALittleSomethingAction))
	{
		Ai = { PassivePriority = p => 10 * p.GetNeedPercentage(NeedType.Hunger), CanDoRandomly = true, SolvedNeeds = new[] { NeedType.Hunger } },
		RequiredSkill = (SkillType.Cooking, 8),
		CanExecute = (i, _) => i.GetActionObject<Food>(true) is { Quality: not null, FoodLeft: > 0 } food && !food.GetData<bool>("AddedALittleSomething") ? CanExecuteResult.Valid : CanExecuteResult.Hidden,
	});
	/// <summary>
	/// The check compares ages by the enum's order, passing Child and anything ordered below it.
	/// The weight is ((1 - entertainment) * 10 + 2) * 10, so 0.5 gives 70.
	/// </summary>
	public static readonly ActionType RunAround = ActionType.Register(new TypeSettings("RunAround", ObjectCategory.Self, typeof(RunAroundAction))
	{
		CanExecute = (i, _) => i.Person.Age <= AgeGroup.Child ? CanExecuteResult.Valid : CanExecuteResult.Hidden,
		Ai = { SolvedNeeds = new[] { NeedType.Entertainment }, PassivePriority = p => ((1 - p.GetNeedPercentage(NeedType.Entertainment)) * 10 + 2) * 10, CanDoRandomly = true },
		RequiredAges = AgeGroup.Child
	});

	/// <summary>
	/// CanEmptyTrashCan is the only check, and the weight is a flat 1.5.
	/// </summary>
	public static readonly ActionType Rummage = ActionType.Register(new TypeSettings("Rummage", ObjectCategory.TrashCan, typeof(RummageAction))
	{
		CanExecute = ActionType.CanEmptyTrashCan,
		Ai = { PassivePriority = p => 1.5f, CanDoRandomly = true }
	});

	/// <summary>
	/// The check and the priority come from the CanAddCandle and AddCandlePriority methods of this
	/// class.
	/// </summary>
	public static readonly ActionType AddCandle = ActionType.Register(new("AddCandle", ObjectCategory.SmallObject, typeof(AddCandleAction))
	{
		CanExecute = ActionType.CanAddCandle,
		Ai = { PassivePriority = ActionType.AddCandlePriority }
	});

	/// <summary>
	/// BlowOutCandlesAction decides availability, and every age may do it.
	/// </summary>
	public static readonly ActionType BlowOutCandles = ActionType.Register(new("BlowOutCandles", ObjectCategory.SmallObject, typeof(BlowOutCandlesAction))
	{
		CanExecute = BlowOutCandlesAction.CanExecute,
		RequiredAges = AgeGroup.All
	});

	/// <summary>
	/// The AI weight is a flat 1, and CanPutFoodInFridge decides whether the item and fridge fit.
	/// </summary>
	public static readonly ActionType PutInFridge = ActionType.Register(new("PutInFridge", ObjectCategory.SmallObject | ObjectCategory.Fridge, typeof(PutInFridgeAction))
	{
		CanExecute = ActionType.CanPutFoodInFridge,
		Ai = { PassivePriority = p => 1, CanDoRandomly = true }
	});

	/// <summary>
	/// Arguments list the fridge's stored Items. When no Fridge resolves, the ?. chain passes null
	/// to StoredFurniture.
	/// </summary>
	public static readonly ActionType TakeFromFridge = ActionType.Register(new("TakeFromFridge", ObjectCategory.Fridge, typeof(TakeFromFridgeAction))
	{
		CanExecute = ActionType.IsEmptyHanded,
		PossibleArguments = (i, _) => ActionArgument.StoredFurniture(i.GetActionObject<Fridge>(true)?.Items),
	});
	/// <summary>
	/// CanClearFridge gates a flat weight of 10.
	/// </summary>
	public static readonly ActionType CleanOutFridge = ActionType.Register(new("CleanOutFridge", ObjectCategory.Fridge, typeof(CleanOutFridgeAction))
	{
		CanExecute = ActionType.CanClearFridge,
		Ai = { PassivePriority = p => 10, CanDoRandomly = true }
	});

	/// <summary>
	/// There must be valid leftovers for this person in the fridge before IsEmptyHanded is asked.
	/// The weight is 17.5 only when the hunger percentage is at or below 0.1, and 1 otherwise.
	/// </summary>
	public static readonly ActionType GetLeftovers = ActionType.Register(new("GetLeftovers", ObjectCategory.Fridge, typeof(GetLeftoversAction))
	{
		CanExecute = (i, a) => i.GetActionObject<Fridge>(true) is { } fridge && GetLeftoversAction.GetValidLeftovers(fridge, i.Person).Any() ? ActionType.IsEmptyHanded(i, a) : CanExecuteResult.Hidden,
		Ai = { SolvedNeeds = new[] { NeedType.Hunger }, PassivePriority = p => p.GetNeedPercentage(NeedType.Hunger) <= 0.1f ? 17.5f : 1 }
	});

	/// <summary>
	/// The check, the adoptable-child arguments and the priority all come from methods of this
	/// class, and only adults qualify.
	/// </summary>
	public static readonly ActionType AdoptChild = ActionType.Register(new("Social/AdoptChild", ObjectCategory.Computer, typeof(AdoptChildAction))
	{
		CanExecute = ActionType.CanAdopt,
		PossibleArguments = ActionType.GetAdoptableChildren,
		Ai = { PassivePriority = ActionType.AdoptPriority },
		RequiredAges = AgeGroup.Adult
	});

	/// <summary>
	/// RequiredJob limits this to businesspeople, and ReasoningPriority supplies the weight.
	/// </summary>
	public static readonly ActionType ResearchBusinessPlans = ActionType.Register(new("ResearchBusinessPlans", ObjectCategory.Computer, typeof(ResearchBusinessPlansAction))
	{
		CanExecute = ActionType.CanDoDeskWork,
		Ai = { CanDoRandomly = true, PassivePriority = ActionType.ReasoningPriority },
		RequiredJob = JobType.Businessperson
	});
	/// <summary>
	/// RequiredJob limits this to retail workers. IsNotUpset is the only check, and
	/// CharismaPriority supplies the weight.
	/// </summary>
	public static readonly ActionType PracticeSalesPitch = ActionType.Register(new("PracticeSalesPitch", ObjectCategory.Mirror, typeof(PracticeSalesPitchAction))
	{
		CanExecute = ActionType.IsNotUpset,
		Ai = { CanDoRandomly = true, PassivePriority = ActionType.CharismaPriority },
		RequiredJob = JobType.RetailWorker
	});

	/// <summary>
	/// The check and the arguments come from ReadSkillBookAction, and the display name from
	/// GetSkillBookDisplayName.
	/// </summary>
	public static readonly ActionType ReadSkillBook = ActionType.Register(new("ReadSkillBook", ObjectCategory.Bookshelf | ObjectCategory.SmallObject, typeof(ReadSkillBookAction))
	{
		Ai = { CanDoRandomly = true, PassivePriority = ActionType.BestSkillPriority },
		CanExecute = ReadSkillBookAction.CanExecute,
		PossibleArguments = ReadSkillBookAction.GetPossibleArguments,
		GetDisplayName = ActionType.GetSkillBookDisplayName,
	});

	/// <summary>
	/// The display name comes from GetNewspaperToggleDisplayName, so one entry can read differently
	/// depending on the current state.
	/// </summary>
	public static readonly ActionType ToggleNewspapers = ActionType.Register(new ActionType.TypeSettings("ToggleNewspapers", ObjectCategory.Mailbox, typeof(ToggleNewspapersAction))
	{
		RequiredAges = AgeGroup.Adult,
		CanExecute = ActionType.CanToggleNewspaper,
		GetDisplayName = ActionType.GetNewspaperToggleDisplayName
	});

	/// <summary>
	/// Two entries are registered, one for strangers (true) and one for friends (false). Each
	/// captures its own flag as the constructor argument.
	/// </summary>
	public static readonly ActionType[] ToggleVisitors = new[] { true, false }.Select(ActionType.RegisterToggleVisitors).ToArray();

	/// <summary>
	/// Context combines TrashCan with NonBuyable, and only children and adults may take out trash.
	/// </summary>
	public static readonly ActionType TakeOutTrash = ActionType.Register(new ActionType.TypeSettings("TakeOutTrash", ObjectCategory.TrashCan | ObjectCategory.NonBuyable, typeof(TakeOutTrashAction))
	{
		Ai = { PassivePriority = ActionType.TakeOutTrashPriority, CanDoRandomly = true },
		CanExecute = ActionType.CanTakeOutTrash,
		RequiredAges = AgeGroup.Child | AgeGroup.Adult
	});

	/// <summary>
	/// Weighted by TimeOfDayPriority. IsEmptyHandedAndCalm requires both conditions that method
	/// checks, and only children play here.
	/// </summary>
	public static readonly ActionType PlayOnJungleGym = ActionType.Register(new TypeSettings("PlayOnJungleGym", ObjectCategory.JungleGym, typeof(PlayOnJungleGymAction))
	{
		Ai = { SolvedNeeds = new[] { NeedType.Entertainment, NeedType.Social }, PassivePriority = ActionType.TimeOfDayPriority, CanDoRandomly = true },
		CanExecute = ActionType.IsEmptyHandedAndCalm,
		RequiredAges = AgeGroup.Child
	});

	/// <summary>
	/// The weight is 0.5 while (1 - entertainment) * 10 exceeds 1, which means entertainment below
	/// 0.9, and 0.01 from there on. At 0.95 the product is 0.5, so the weight is 0.01.
	/// </summary>
	public static readonly ActionType ColorColoringBook = ActionType.Register(new TypeSettings("ColorColoringBook", ObjectCategory.SmallObject | ObjectCategory.DeskObject, typeof(ColoringBookAction))
	{
		CanExecute = ActionType.CanUseColoringBook,
		Ai = { SolvedNeeds = new[] { NeedType.Entertainment }, PassivePriority = p => (1 - p.GetNeedPercentage(NeedType.Entertainment)) * 10 > 1 ? 0.5f : 0.01f, CanDoRandomly = true }
	});

	/// <summary>
	/// The check always returns Valid, with Self as the only context.
	/// </summary>
	public static readonly ActionType CollectSunlight = ActionType.Register(new("CollectSunlight", ObjectCategory.Self, typeof(CollectSunlightAction))
	{
		CanExecute = (_, _) => CanExecuteResult.Valid
	});

	/// <summary>
	/// WorkoutAction.CanExecute and FitnessPriority are shared with RunOnTreadmill and LiftWeights,
	/// so all three workouts are gated and weighed alike.
	/// </summary>
	public static readonly ActionType GoJogging = ActionType.Register(new("GoJogging", ObjectCategory.Self, typeof(GoJoggingAction))
	{
		CanExecute = WorkoutAction.CanExecute,
		Ai = { PassivePriority = ActionType.FitnessPriority, CanDoRandomly = true },
		RequiredAges = AgeGroup.Adult
	});

	/// <summary>
	/// The display name formats the lot's price into the template, or 0 when no lot is attached.
	/// </summary>
	public static readonly ActionType MoveHere = ActionType.Register(new("MoveHere", ObjectCategory.Ground, typeof(MoveHereAction))
	{
		Texture = TextureHandler.UiTexture[new(2, 2)],
		CanExecute = MoveHereAction.CanExecute,
		RequiredAges = AgeGroup.Adult,
		GetDisplayName = (n, i) => string.Format(n, i?.Lot?.GetPrice() ?? 0)
	});

	/// <summary>
	/// The weight is (1 - social) * 200 + 5 and never falls below 5. Social at 0.5 gives 105.
	/// </summary>
	public static readonly ActionType ChatOnPhone = ActionType.Register(new TypeSettings("Phone/ChatOnPhone", ObjectCategory.Self, typeof(ChatOnPhoneAction))
	{
		Ai = { SolvedNeeds = new[] { NeedType.Social }, PassivePriority = p => (1 - p.GetNeedPercentage(NeedType.Social)) * 200 + 5, CanDoRandomly = true },
		CanExecute = ActionType.IsEmptyHanded,
	});
	/// <summary>
	/// This is the argument-taking twin of ChatOnPhone: up to three partners from
	/// ChatAction.GetPossibleArguments, and the NoOneFree result when none qualify.
	/// </summary>
	public static readonly ActionType ChatOnPhoneWith = ActionType.Register(new TypeSettings("Phone/ChatOnPhoneWith", ObjectCategory.Self, typeof(ChatOnPhoneAction))
	{
		PossibleArguments = ChatAction.GetPossibleArguments,
		MaximumArguments = 3,
		NoValidArgumentsResult = CanExecuteResult.NoOneFree,
		CanExecute = ActionType.IsEmptyHanded
	});

	/// <summary>
	/// Without a household, the result is the named Invalid "DisabledInSandbox" rather than Hidden.
	/// The price is formatted into the display name.
	/// </summary>
	public static readonly ActionType SetPhoneColor = ActionType.Register(new ActionType.TypeSettings("Phone/SetPhoneColor", ObjectCategory.Self, typeof(SetPhoneColorAction))
	{
		CanExecute = (i, _) => i.Person.Household != null ? CanExecuteResult.Valid : new CanExecuteResult("DisabledInSandbox", CanExecuteResult.ResultType.Invalid),
		GetDisplayName = (n, _) => string.Format(n, SetPhoneColorAction.Price)
	});

	/// <summary>
	/// The phone variant passes IsEmptyHanded where the computer variant passes the desk check.
	/// </summary>
	public static readonly ActionType GetJobPhone = ActionType.Register(GetJobAction.Create("Phone/Job/GetJobPhone", ObjectCategory.Self, typeof(GetJobPhoneAction), ActionType.IsEmptyHanded));
	/// <summary>
	/// Allowed on the person themself or on a landline phone, with the same CanQuitJob check as the
	/// computer entry.
	/// </summary>
	public static readonly ActionType QuitJobPhone = ActionType.Register(new ActionType.TypeSettings("Phone/Job/QuitJobPhone", ObjectCategory.Self | ObjectCategory.LandlinePhone, typeof(QuitJobPhoneAction))
	{
		CanExecute = ActionType.CanQuitJob
	});
	/// <summary>
	/// The categories are the same as QuitJobPhone; CanTakeVacation is shared with the computer
	/// entry.
	/// </summary>
	public static readonly ActionType TakeVacationDayPhone = ActionType.Register(new("Phone/Job/TakeVacationDayPhone", ObjectCategory.Self | ObjectCategory.LandlinePhone, typeof(TakeVacationDayPhoneAction))
	{
		CanExecute = ActionType.CanTakeVacation
	});

	/// <summary>
	/// Up to five relationship partners can be invited at once; when none qualify, the result is
	/// NoOneFree.
	/// </summary>
	public static readonly ActionType InviteOver = ActionType.Register(new("Phone/InviteOver", ObjectCategory.Self | ObjectCategory.LandlinePhone, typeof(InviteOverAction))
	{
		CanExecute = ActionType.HasHomeLotAndEmptyHanded,
		PossibleArguments = ActionType.GetRelationshipPartners,
		MaximumArguments = 5,
		NoValidArgumentsResult = CanExecuteResult.NoOneFree
	});

	/// <summary>
	/// There is no CanExecute here; destinations come from TravelToMapAction.GetPossibleArguments.
	/// </summary>
	public static readonly ActionType TravelToMap = ActionType.Register(new("TravelToMap", ObjectCategory.Self, typeof(TravelToMapAction))
	{
		PossibleArguments = TravelToMapAction.GetPossibleArguments,
		Texture = TextureHandler.UiTexture[new(19, 3)]
	});

	/// <summary>
	/// RequiredPersonality limits this to GymRats, and IsNotPsychedUp is the only check.
	/// </summary>
	public static readonly ActionType PsychSelfUp = ActionType.Register(new("PsychSelfUp", ObjectCategory.Self, typeof(PsychSelfUpAction))
	{
		CanExecute = ActionType.IsNotPsychedUp,
		RequiredPersonality = PersonalityType.GymRat
	});

	/// <summary>
	/// Weighed by ReadingPriority like Read, but gated by CanReadBook and limited to babies.
	/// </summary>
	public static readonly ActionType ReadBabyBook = ActionType.Register(new TypeSettings("ReadBabyBook", ObjectCategory.Bookshelf | ObjectCategory.SmallObject, typeof(ReadBabyBookAction))
	{
		Ai = { SolvedNeeds = new[] { NeedType.Entertainment }, PassivePriority = ActionType.ReadingPriority, CanDoRandomly = true },
		CanExecute = ActionType.CanReadBook,
		RequiredAges = AgeGroup.Baby
	});

	/// <summary>
	/// Both Potty and UseDiaper solve the toilet need for babies. HasPottySkill gates this one, and
	/// CanPracticePotty gates UseDiaper and the HelpPotty family.
	/// </summary>
	public static readonly ActionType Potty = ActionType.Register(new("Potty", ObjectCategory.Potty, typeof(PottyAction))
	{
		Ai = { SolvedNeeds = new[] { NeedType.Toilet }, PassivePriority = ActionType.ToiletAlonePriority, },
		RequiredAges = AgeGroup.Baby,
		CanExecute = ActionType.HasPottySkill
	});

	/// <summary>
	/// Weighted by PottyTrainingPriority, and available on the person themself.
	/// </summary>
	public static readonly ActionType UseDiaper = ActionType.Register(new("UseDiaper", ObjectCategory.Self, typeof(UseDiaperAction))
	{
		Ai = { SolvedNeeds = new[] { NeedType.Toilet }, PassivePriority = ActionType.PottyTrainingPriority, },
		RequiredAges = AgeGroup.Baby,
		CanExecute = ActionType.CanPracticePotty
	});

	/// <summary>
	/// Only clingy babies follow, and only a target Person whose Age is Adult. IgnoreAiDisabled is
	/// set, and the weight is (1 - social) * 5, so social at 0.2 gives 4.
	/// </summary>
	public static readonly ActionType FollowAdult = ActionType.Register(new TypeSettings("FollowAdult", ObjectCategory.People, typeof(FollowAdultAction))
	{
		Ai = { SolvedNeeds = new[] { NeedType.Social }, PassivePriority = p => (1f - p.GetNeedPercentage(NeedType.Social)) * 5, CanDoRandomly = true, IgnoreAiDisabled = true },
		CanExecute = (i, _) => i.GetActionObject<Person>(true) is { Age: AgeGroup.Adult } ? CanExecuteResult.Valid : CanExecuteResult.Hidden,
		RequiredAges = AgeGroup.Baby,
		RequiredPersonality = PersonalityType.Clingy
	});
	/// <summary>
	/// Like Work, the weight jumps to 10000 while IsInLabor is true and is 0 otherwise.
	/// IgnoreAiDisabled and CanDoAtAnyPoint are also set.
	/// </summary>
	public static readonly ActionType HaveBaby = ActionType.Register(new("HaveBaby", ObjectCategory.Self, typeof(HaveBabyAction))
	{
		Ai = { PassivePriority = p => p.IsInLabor ? 10000 : 0, IgnoreAiDisabled = true, CanDoAtAnyPoint = true },
		CanExecute = (i, _) => i.Person.IsInLabor ? CanExecuteResult.Valid : CanExecuteResult.Hidden
	});
	/// <summary>
	/// IsInFirstHalfOfKnownPregnancy is the only check, and there is no AI block.
	/// </summary>
	public static readonly ActionType HaveAbortion = ActionType.Register(new("HaveAbortion", ObjectCategory.Self, typeof(HaveAbortionAction))
	{
		CanExecute = ActionType.IsInFirstHalfOfKnownPregnancy
	});

	/// <summary>
	/// Done at a toilet and listed as solving the toilet need, weighted by PregnancyTestPriority.
	/// </summary>
	public static readonly ActionType TakePregnancyTest = ActionType.Register(new("TakePregnancyTest", ObjectCategory.Toilet, typeof(TakePregnancyTestAction))
	{
		CanExecute = ActionType.CanTakePregnancyTest,
		Ai = { SolvedNeeds = new[] { NeedType.Toilet }, PassivePriority = ActionType.PregnancyTestPriority }
	});

	/// <summary>
	/// ~(Child | Adult) admits every partner age except child and adult. IsPartnerInCrib decides
	/// the rest, and only adults take someone out.
	/// </summary>
	public static readonly ActionType TakeOutOfCrib = ActionType.Register(new TypeSettings("TakeOutOfCrib", ObjectCategory.People, typeof(TakeOutOfCribAction))
	{
		CanExecute = ActionType.IsPartnerInCrib,
		RequiredAges = AgeGroup.Adult,
		RequiredPartnerAges = ~(AgeGroup.Child | AgeGroup.Adult),
		Ai = { CanDoRandomly = true, PassivePriority = ActionType.TakeOutOfCribPriority }
	});

	/// <summary>
	/// Limited to babies with CanDoAtAnyPoint set. The check repeats the Crib category test on the
	/// resolved furniture.
	/// </summary>
	public static readonly ActionType SleepInCrib = ActionType.Register(new("SleepInCrib", ObjectCategory.Crib, typeof(SleepInCribAction))
	{
		CanExecute = (i, _) => i.GetActionObject<Furniture>(true)?.Type.HasCategory(ObjectCategory.Crib) == true ? CanExecuteResult.Valid : CanExecuteResult.Hidden,
		RequiredAges = AgeGroup.Baby,
		Ai = { CanDoAtAnyPoint = true, SolvedNeeds = new[] { NeedType.Energy }, PassivePriority = ActionType.EnergyPriority }
	});

	/// <summary>
	/// Arguments come from GetMixologyKitArguments, and the weight is a flat 1.
	/// </summary>
	public static readonly ActionType MakeDrinks = ActionType.Register(new("MakeDrinks", ObjectCategory.BartendingObject, typeof(MakeDrinksAction))
	{
		CanExecute = ActionType.IsEmptyHanded,
		PossibleArguments = ActionType.GetMixologyKitArguments,
		Ai = { PassivePriority = p => 1, CanDoRandomly = true },
		RequiredAges = AgeGroup.Adult
	});
	/// <summary>
	/// CanUseProteinShakeKit, GetProteinShakeArguments and ProteinShakePriority are all methods of
	/// this class.
	/// </summary>
	public static readonly ActionType MixProteinShake = ActionType.Register(new("MixProteinShake", ObjectCategory.SmallObject, typeof(MixProteinShakeAction))
	{
		CanExecute = ActionType.CanUseProteinShakeKit,
		PossibleArguments = ActionType.GetProteinShakeArguments,
		Ai = { PassivePriority = ActionType.ProteinShakePriority, CanDoRandomly = true },
		RequiredAges = AgeGroup.Adult
	});

	/// <summary>
	/// The weight is 10 * clamp(1 - entertainment, 0.1, 1), so it never drops below 1. Varieties
	/// come from WoodworkingRecipe.
	/// </summary>
	public static readonly ActionType Woodworking = ActionType.Register(new TypeSettings("Woodworking", ObjectCategory.WoodworkingItem, typeof(WoodworkingAction))
	{
		Ai = { PassivePriority = p => 10 * MathHelper.Clamp(1 - p.GetNeedPercentage(NeedType.Entertainment), 0.1f, 1), CanDoRandomly = true },
		PossibleArguments = (i, _) => WoodworkingRecipe.GetVarieties(i),
		CanExecute = ActionType.IsEmptyHanded,
		RequiredAges = AgeGroup.Adult
	});

	/// <summary>
	/// Only RequiredEmotion is set: the person must feel Energetic.
	/// </summary>
	public static readonly ActionType ShakeTree = ActionType.Register(new TypeSettings("ShakeTree", ObjectCategory.Tree, typeof(ShakeTreeAction))
	{
		RequiredEmotion = EmotionType.Energetic
	});

	/// <summary>
	/// This uses the shared workout check and FitnessPriority.
	/// </summary>
	public static readonly ActionType RunOnTreadmill = ActionType.Register(new TypeSettings("RunOnTreadmill", ObjectCategory.Treadmill, typeof(RunOnTreadmillAction))
	{
		CanExecute = WorkoutAction.CanExecute,
		Ai = { PassivePriority = ActionType.FitnessPriority, CanDoRandomly = true },
		RequiredAges = AgeGroup.Adult
	});
	/// <summary>
	/// This is the same as RunOnTreadmill apart from the furniture category and the Action class.
	/// </summary>
	public static readonly ActionType LiftWeights = ActionType.Register(new TypeSettings("LiftWeights", ObjectCategory.DumbbellHolder, typeof(LiftWeightsAction))
	{
		CanExecute = WorkoutAction.CanExecute,
		Ai = { PassivePriority = ActionType.FitnessPriority, CanDoRandomly = true },
		RequiredAges = AgeGroup.Adult
	});

	/// <summary>
	/// Priority, friendship gain and bad-outcome chance come from members of this class. A success
	/// lowers Embarrassed by 0.2, the emotion this talk requires.
	/// </summary>
	public static readonly ActionType ConfideIn = ActionType.Register(TalkAction.Create("ConfideIn", ActionType.FirstTaskPriority, new()
	{
		FriendshipGain = ActionType.FirstTaskAmount,
		GoBadlyChance = ActionType.FirstTaskRate,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Sad,
		PartnerSpeakStyle = SpeakStyle.Affirmative | SpeakStyle.Confused,
		RequiredEmotion = EmotionType.Embarrassed,
		LoweredEmotion = (EmotionType.Embarrassed, 0.2f),
		RequiredAges = AgeGroup.Adult
	}));

	/// <summary>
	/// This requires Uncomfortable and lowers it by 0.1 on success, less than the other emotional
	/// talks.
	/// </summary>
	public static readonly ActionType ComplainAboutLife = ActionType.Register(TalkAction.Create("ComplainAboutLife", ActionType.SecondTaskPriority, new()
	{
		FriendshipGain = ActionType.SecondTaskAmount,
		GoBadlyChance = ActionType.SecondTaskRate,
		TalkMinutes = 15,
		EmoteCategory = EmoteCategory.Negative,
		SpeakStyle = SpeakStyle.Angry | SpeakStyle.Annoyed | SpeakStyle.Sad,
		PartnerSpeakStyle = SpeakStyle.Affirmative | SpeakStyle.Confused,
		RequiredEmotion = EmotionType.Uncomfortable,
		LoweredEmotion = (EmotionType.Uncomfortable, 0.1f),
	}));

	/// <summary>
	/// This requires Sad and lowers it by 0.4, the largest reduction of the three emotional talks.
	/// </summary>
	public static readonly ActionType TalkAboutFeelings = ActionType.Register(TalkAction.Create("TalkAboutFeelings", ActionType.ThirdTaskPriority, new()
	{
		FriendshipGain = ActionType.ThirdTaskAmount,
		GoBadlyChance = ActionType.ThirdTaskRate,
		TalkMinutes = 20,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Negative,
		SpeakStyle = SpeakStyle.Annoyed | SpeakStyle.Sad,
		PartnerSpeakStyle = SpeakStyle.Affirmative | SpeakStyle.Confused,
		RequiredEmotion = EmotionType.Sad,
		LoweredEmotion = (EmotionType.Sad, 0.4f),
	}));

	/// <summary>
	/// This requires the Creative emotion, and AddInspiringIdeas runs on success.
	/// </summary>
	public static readonly ActionType ShareIdeas = ActionType.Register(TalkAction.Create("ShareIdeas", ActionType.InspirationPriority, new()
	{
		FriendshipGain = ActionType.InspirationAmount,
		GoBadlyChance = ActionType.InspirationRate,
		TalkMinutes = 15,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Confident | SpeakStyle.Excited,
		PartnerSpeakStyle = SpeakStyle.Confused | SpeakStyle.Questioning,
		RequiredEmotion = EmotionType.Creative,
		OnSuccess = ActionType.AddInspiringIdeas
	}));

	/// <summary>
	/// The relationship must already exist (HasRelationship). Separate callbacks handle success and
	/// failure.
	/// </summary>
	public static readonly ActionType GaugeRelationship = ActionType.Register(TalkAction.Create("GaugeRelationship", ActionType.GaugeRelationshipPriority, new()
	{
		FriendshipGain = ActionType.GaugeRelationshipAmount,
		GoBadlyChance = ActionType.GaugeRelationshipRate,
		TalkMinutes = 5,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Confused | SpeakStyle.Questioning,
		PartnerSpeakStyle = SpeakStyle.Happy | SpeakStyle.Neutral,
		CanExecute = ActionType.HasRelationship,
		OnSuccess = ActionType.OnGaugeRelationshipSucceeded,
		OnFailure = ActionType.GaugeRelationshipFailed
	}));
	/// <summary>
	/// IsGuestOnHomeLot is the only check.
	/// </summary>
	public static readonly ActionType AskToLeave = ActionType.Register(new TypeSettings("AskToLeave", ObjectCategory.People, typeof(AskToLeaveAction))
	{
		CanExecute = ActionType.IsGuestOnHomeLot
	});
	/// <summary>
	/// CanCallOver is the only check.
	/// </summary>
	public static readonly ActionType CallOver = ActionType.Register(new TypeSettings("CallOver", ObjectCategory.People, typeof(CallOverAction))
	{
		CanExecute = ActionType.CanCallOver
	});
	/// <summary>
	/// Priority is checked in order: Likeable gives 10, then Mean gives 0, and anyone else gets 5,
	/// so a person with both traits gets 10. CanDoAtAnyPoint lets the AI react mid-activity.
	/// </summary>
	public static readonly ActionType ThisIsInappropriate = ActionType.Register(new ActionType.TypeSettings("ThisIsInappropriate", ObjectCategory.People, typeof(ThisIsInappropriateAction))
	{
		Texture = TextureHandler.UiTexture[new(11, 0)],
		CanExecute = ActionType.IsPartnerMisbehavingAtHome,
		Ai = { PassivePriority = p => p.HasPersonality(PersonalityType.Likeable) ? 10 : p.HasPersonality(PersonalityType.Mean) ? 0 : 5, CanDoAtAnyPoint = true },
		RequiredAges = AgeGroup.Adult
	});
	/// <summary>
	/// IsPartnerSleeping gates it, and WakeUpPriority weighs it.
	/// </summary>
	public static readonly ActionType WakeUp = ActionType.Register(new ActionType.TypeSettings("WakeUp", ObjectCategory.People, typeof(WakeUpAction))
	{
		CanExecute = ActionType.IsPartnerSleeping,
		Ai = { PassivePriority = ActionType.WakeUpPriority }
	});

	/// <summary>
	/// ~EmoteCategory.None sets every category bit. The talk is offered only while some of the
	/// partner's personality types are still unknown.
	/// </summary>
	public static readonly ActionType AskAboutPersonality = ActionType.Register(TalkAction.Create("AskAboutPersonality", ActionType.LearnPersonalityPriority, new()
	{
		FriendshipGain = ActionType.LearnPersonalityAmount,
		GoBadlyChance = ActionType.LearnPersonalityRate,
		TalkMinutes = 10,
		EmoteCategory = ~EmoteCategory.None,
		SpeakStyle = SpeakStyle.Confused | SpeakStyle.Happy | SpeakStyle.Questioning,
		PartnerSpeakStyle = SpeakStyle.Happy | SpeakStyle.Neutral | SpeakStyle.Questioning,
		CanExecute = ActionType.HasUnknownPersonalityTypes,
		// The partner's whole personality is revealed to the asker.
		OnSuccess = (a, p) => a.Person.GetRelationship(p, true).KnownPersonalityTypes.UnionWith(p.PersonalityTypes)
	}));
	/// <summary>
	/// Both people must have at least one job. A null partner makes the ?. comparison false, so the
	/// result is NoOneFree. Success stores only the partner's first job type name, or "None".
	/// </summary>
	public static readonly ActionType AskAboutJob = ActionType.Register(TalkAction.Create("AskAboutJob", p => 4, new()
	{
		FriendshipGain = a => 1000,
		GoBadlyChance = a => 0.2f,
		TalkMinutes = 5,
		EmoteCategory = ~EmoteCategory.None,
		SpeakStyle = SpeakStyle.Confused | SpeakStyle.Happy | SpeakStyle.Questioning,
		PartnerSpeakStyle = SpeakStyle.Confident | SpeakStyle.Happy | SpeakStyle.Neutral | SpeakStyle.Questioning,
		CanExecute = (i, _) => i.Person.Jobs.Count > 0 && ActionType.Partner(i)?.Jobs.Count > 0 ? CanExecuteResult.Valid : CanExecuteResult.NoOneFree,
		OnSuccess = (a, p) => a.Person.GetRelationship(p, true).KnownJobType = p.Jobs.FirstOrDefault()?.Type.Name ?? "None",
		RequiredPartnerAges = AgeGroup.Adult
	}));

	/// <summary>
	/// Only a hunger at or below 12.5% qualifies; the priority then grows with the hunger
	/// percentage.
	/// </summary>
	public static readonly ActionType AskToTaste = ActionType.Register(TalkAction.Create("AskToTaste", p => p.GetNeedPercentage(NeedType.Hunger) <= 0.125f ? p.GetNeedPercentage(NeedType.Hunger) * 5 : 0, new TalkAction.TalkSettings
	{
		FriendshipGain = a => 1000,
		TalkMinutes = 5,
		RequiredAges = AgeGroup.Child,
		GoBadlyChance = a => 0.35f,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Excited | SpeakStyle.Happy | SpeakStyle.Questioning,
		PartnerSpeakStyle = SpeakStyle.Confused | SpeakStyle.Excited | SpeakStyle.Questioning,
		CanExecute = (i, _) => ActionType.Partner(i) is not { } p2 || p2.Age != AgeGroup.Baby && !p2.CurrentActions.Any(c => c is CookFoodAction or BakeFoodAction or ShowerAction or SleepAction) ? CanExecuteResult.Valid : CanExecuteResult.NoOneFree
	}) with
	{
		Context = ObjectCategory.People | ObjectCategory.SmallObject,
		ConstructedType = typeof(AskToTasteAction),
		PossibleArguments = (i, a) => ActionArgument.FreePeople(i, a),
		NoValidArgumentsResult = new("NoOneAroundToTaste", CanExecuteResult.ResultType.Invalid),
	});

	/// <summary>
	/// Ordering needs a partner employed at a Cafe. Up to three drinks come from the CoffeeMachine
	/// ingredient source.
	/// </summary>
	public static readonly ActionType OrderCoffee = ActionType.Register(new ActionType.TypeSettings("OrderCoffee", ObjectCategory.People, typeof(OrderCoffeeAction))
	{
		PossibleArguments = (i, _) => FoodType.GetPossibleArguments(i.Person, 1, FoodType.IngredientSource.CoffeeMachine, 3),
		RequiredPartnerEmployment = LotType.Cafe,
		Ai = { SolvedNeeds = new[] { NeedType.Energy }, PassivePriority = p => p.GetNeedPercentage(NeedType.Energy) <= 0.6f ? 10 : 0.01f, CanDoRandomly = true },
		RequiredAges = AgeGroup.Adult
	});

	/// <summary>
	/// This is OrderCoffee with the TeaKit source and no age restriction set.
	/// </summary>
	public static readonly ActionType OrderTea = ActionType.Register(new ActionType.TypeSettings("OrderTea", ObjectCategory.People, typeof(OrderTeaAction))
	{
		PossibleArguments = (i, _) => FoodType.GetPossibleArguments(i.Person, 1, FoodType.IngredientSource.TeaKit, 3),
		RequiredPartnerEmployment = LotType.Cafe,
		Ai = { SolvedNeeds = new[] { NeedType.Energy }, PassivePriority = p => p.GetNeedPercentage(NeedType.Energy) <= 0.6f ? 10 : 0.01f, CanDoRandomly = true }
	});

	/// <summary>
	/// Orders come from the CafeDisplayCase source and use the plain 10/0.01 hunger switch.
	/// </summary>
	public static readonly ActionType OrderCafeFood = ActionType.Register(new ActionType.TypeSettings("OrderCafeFood", ObjectCategory.People, typeof(OrderCafeFoodAction))
	{
		PossibleArguments = (i, _) => FoodType.GetPossibleArguments(i.Person, 1, FoodType.IngredientSource.CafeDisplayCase, 3),
		RequiredPartnerEmployment = LotType.Cafe,
		Ai = { SolvedNeeds = new[] { NeedType.Hunger }, PassivePriority = p => p.GetNeedPercentage(NeedType.Hunger) <= NeedType.Hunger.SolvePercentage ? 10 : 0.01f, CanDoRandomly = true }
	});

	/// <summary>
	/// This needs a library-employed partner. Success adds FocusingLibraryInfo for two hours,
	/// passing the action type itself as the emotion source, which the class's IEmotionSource
	/// interface allows.
	/// </summary>
	public static readonly ActionType AskAboutNonfictionBooks = ActionType.Register(TalkAction.Create("AskAboutNonfictionBooks", p => 2.5f, new()
	{
		GoBadlyChance = a => 0.35f,
		TalkMinutes = 5,
		FriendshipGain = a => 1500,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Confident | SpeakStyle.Happy | SpeakStyle.Neutral | SpeakStyle.Questioning,
		RequiredPartnerEmployment = LotType.Library,
		OnSuccess = (a, p) => a.Person.AddEmotion(EmotionModifier.FocusingLibraryInfo, 3, TimeSpan.FromHours(2), a.Type)
	}));
	/// <summary>
	/// This mirrors the nonfiction entry but grants InspiringLibraryInfo.
	/// </summary>
	public static readonly ActionType AskAboutFictionBooks = ActionType.Register(TalkAction.Create("AskAboutFictionBooks", p => 2.5f, new()
	{
		GoBadlyChance = a => 0.35f,
		TalkMinutes = 5,
		FriendshipGain = a => 1500,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Confident | SpeakStyle.Happy | SpeakStyle.Neutral | SpeakStyle.Questioning,
		RequiredPartnerEmployment = LotType.Library,
		OnSuccess = (a, p) => a.Person.AddEmotion(EmotionModifier.InspiringLibraryInfo, 3, TimeSpan.FromHours(2), a.Type)
	}));

	/// <summary>
	/// Only adults pick up others, and only partners of an age other than child or adult.
	/// </summary>
	public static readonly ActionType PickUpPerson = ActionType.Register(new ActionType.TypeSettings("PickUpPerson", ObjectCategory.People, typeof(PickUpPersonAction))
	{
		CanExecute = ActionType.IsEmptyHanded,
		RequiredAges = AgeGroup.Adult,
		RequiredPartnerAges = ~(AgeGroup.Child | AgeGroup.Adult)
	});
	/// <summary>
	/// The weight is 12 while a Person is held and 0 otherwise, mirroring PutDown for furniture.
	/// </summary>
	public static readonly ActionType PutDownPerson = ActionType.Register(new ActionType.TypeSettings("PutDownPerson", ObjectCategory.People | ObjectCategory.Ground, typeof(PutDownPersonAction))
	{
		Ai = { CanDoRandomly = true, PassivePriority = p => p.GetHeldObject<Person>(false) != null ? 12 : 0 },
		CanExecute = (i, _) => i.Person.GetHeldObject<Person>(true) != null ? CanExecuteResult.Valid : CanExecuteResult.Hidden,
	});

	/// <summary>
	/// The recipient must have unfinished homework, otherwise ChildActive is returned; the helper
	/// must be an adult at home.
	/// </summary>
	public static readonly ActionType[] HomeworkHelp = HelpAction.CreateActions("HomeworkHelp", ObjectCategory.People, typeof(DoHomeworkAction.Help), (i, _) => i.Person.Jobs.Any(j => j.Type is StudentJobType && !j.DailyTasks.IsCompleted()) ? CanExecuteResult.Valid : new CanExecuteResult("ChildActive", CanExecuteResult.ResultType.Invalid), (i, _) => i.Person.Age == AgeGroup.Adult && i.Person.HomeLot != null && i.Person.CurrentLot == i.Person.HomeLot ? CanExecuteResult.Valid : CanExecuteResult.Hidden, new ActionType.AiSettings { CanDoRandomly = true, PassivePriority = p => 2 }).Select(ActionType.Register).ToArray();

	/// <summary>
	/// The weight is hunger * 2.5 up to a hunger percentage of 0.5 and 0.01 above that, so 0.4
	/// gives 1.0. When no partner is chosen yet, the check passes; a partner busy with a WorkAction
	/// gives the named Invalid "BusyWorking". Success records an AskedForFood memory.
	/// </summary>
	public static readonly ActionType AskToCook = ActionType.Register(TalkAction.Create("AskToCook", p => p.GetNeedPercentage(NeedType.Hunger) <= 0.5f ? p.GetNeedPercentage(NeedType.Hunger) * 2.5f : 0.01f, new TalkAction.TalkSettings
	{
		FriendshipGain = a => 500,
		TalkMinutes = 5f,
		GoBadlyChance = a => 0.55f,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Annoyed | SpeakStyle.Confused | SpeakStyle.Questioning,
		PartnerSpeakStyle = SpeakStyle.Affirmative | SpeakStyle.Annoyed | SpeakStyle.Happy,
		RestoredNeed = (NeedType.Hunger, 0),
		RequiredAges = AgeGroup.Child,
		RequiredPartnerAges = AgeGroup.Adult,
		CanDoRandomly = false,
		OnSuccess = (a, _) => a.Person.AddMemory<Memory>(MemoryType.AskedForFood, a.Info),
		CanExecute = (i, _) => ActionType.Partner(i) is not { } p2 || !p2.CurrentActions.Any(c => c is WorkAction) ? CanExecuteResult.Valid : new CanExecuteResult("BusyWorking", CanExecuteResult.ResultType.Invalid)
	}));

	/// <summary>
	/// The weight is 42 while social is at or below 0.3, and 0 otherwise. The partner must not be
	/// in the asker's household and must be running WaitForInviteInAction; success sets the
	/// partner's WasInvitedIn. The `with` copy adds the "House" icon.
	/// </summary>
	public static readonly ActionType InviteIn = ActionType.Register(TalkAction.Create("InviteIn", p => p.GetNeedPercentage(NeedType.Social) <= 0.3f ? 42 : 0, new()
	{
		FriendshipGain = a => 500,
		TalkMinutes = 3,
		GoBadlyChance = a => 0.2f,
		EmoteCategory = EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Excited | SpeakStyle.Happy | SpeakStyle.Neutral | SpeakStyle.Questioning,
		CanExecute = (i, _) => ActionType.Partner(i) is { } p2 && !i.Person.HasHouseholdMember(p2) && p2.CurrentActions.Any(c => c is WaitForInviteInAction) ? CanExecuteResult.Valid : CanExecuteResult.Hidden,
		OnSuccess = (_, p) => p.WasInvitedIn = true
	}) with { IconName = a => "House" });
	/// <summary>
	/// Only millionaire adults bribe, and only people outside their own household.
	/// </summary>
	public static readonly ActionType BribeForFriendship = ActionType.Register(TalkAction.Create("BribeForFriendship", p => p.GetNeedPercentage(NeedType.Social) <= 0.3f ? 42 : 0, new()
	{
		FriendshipGain = a => 2500,
		TalkMinutes = 5,
		GoBadlyChance = a => 0.05f,
		RequiredAges = AgeGroup.Adult,
		RequiredPersonality = PersonalityType.Millionaire,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Excited | SpeakStyle.Questioning,
		PartnerSpeakStyle = SpeakStyle.Confident | SpeakStyle.Confused | SpeakStyle.Happy,
		CanExecute = (i, _) => ActionType.Partner(i) is { } p2 && !i.Person.HasHouseholdMember(p2) ? CanExecuteResult.Valid : CanExecuteResult.Hidden,
		// The bribe costs 100 money, and only when the talk succeeds.
		OnSuccess = (a, _) => a.Person.Money -= 100
	}));
	/// <summary>
	/// A flat 50 makes this one of the heaviest talks, limited to children addressing babies.
	/// </summary>
	public static readonly ActionType InspectBaby = ActionType.Register(TalkAction.Create("InspectBaby", p => 50, new()
	{
		FriendshipGain = a => 1000,
		TalkMinutes = 5,
		GoBadlyChance = a => 0.15f,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Confused | SpeakStyle.Excited | SpeakStyle.Happy,
		RequiredAges = AgeGroup.Child,
		RequiredPartnerAges = AgeGroup.Baby,
	}));
	/// <summary>
	/// The same flat 50 applies, gated by IsKnownPregnant. Success adds a ToldAboutPregnancy
	/// memory, and the friendship gain of 5000 is the largest among the talks here.
	/// </summary>
	public static readonly ActionType AnnouncePregnancy = ActionType.Register(TalkAction.Create("AnnouncePregnancy", (Func<Person, float>)(p => 50), new()
	{
		FriendshipGain = a => 5000,
		TalkMinutes = 10,
		GoBadlyChance = a => 0.15f,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Excited | SpeakStyle.Happy | SpeakStyle.Shocked,
		CanExecute = ActionType.IsKnownPregnant,
		OnSuccess = (a, _) => a.Person.AddMemory<Memory>(MemoryType.ToldAboutPregnancy, a.Info)
	}));

	/// <summary>
	/// This needs a partner employed at a Bar; up to three drinks come from the MixologyKit source.
	/// The weight is a flat 2.
	/// </summary>
	public static readonly ActionType OrderDrinks = ActionType.Register(new ActionType.TypeSettings("OrderDrinks", ObjectCategory.People, typeof(OrderDrinkAction))
	{
		PossibleArguments = (i, _) => FoodType.GetPossibleArguments(i.Person, 1, FoodType.IngredientSource.MixologyKit, 3),
		RequiredPartnerEmployment = LotType.Bar,
		Ai = { PassivePriority = p => 2, CanDoRandomly = true },
		RequiredAges = AgeGroup.Adult
	});


	/// <summary>
	/// This is a plain talk with a flat priority of 20 and no extra check.
	/// </summary>
	public static readonly ActionType Talk = ActionType.Register(TalkAction.Create("Friendly/Talk", p => 20, new()
	{
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 10,
		FriendshipGain = a => 1500,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Happy | SpeakStyle.Neutral | SpeakStyle.Questioning,
	}));

	/// <summary>
	/// RequiredPartnerAges is AgeGroup.All, so even babies can be asked.
	/// </summary>
	public static readonly ActionType AskAboutDay = ActionType.Register(TalkAction.Create("Friendly/AskAboutDay", p => 20, new()
	{
		FriendshipGain = a => 1000,
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 15,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Happy | SpeakStyle.Questioning,
		PartnerSpeakStyle = SpeakStyle.Happy | SpeakStyle.Neutral,
		RequiredPartnerAges = AgeGroup.All,
	}));

	/// <summary>
	/// The priority is 10 times the communication total percentage, but the requirement is charisma
	/// level 2.
	/// </summary>
	public static readonly ActionType TellEngagingStory = ActionType.Register(TalkAction.Create("Friendly/TellEngagingStory", (Func<Person, float>)(p => 10 * p.GetSkillTotalPercentage(SkillType.Communication)), new()
	{
		FriendshipGain = a => 1500,
		GoBadlyChance = a => 0.3f,
		TalkMinutes = 20,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Confident | SpeakStyle.Excited | SpeakStyle.Happy | SpeakStyle.Neutral,
		PartnerSpeakStyle = SpeakStyle.Excited | SpeakStyle.Questioning,
		RequiredSkill = (SkillType.Charisma, 2)
	}));
	/// <summary>
	/// This has the same priority as TellEngagingStory but no skill requirement and a lower
	/// bad-outcome chance.
	/// </summary>
	public static readonly ActionType TellStory = ActionType.Register(TalkAction.Create("Friendly/TellStory", (Func<Person, float>)(p => 10 * p.GetSkillTotalPercentage(SkillType.Communication)), new()
	{
		FriendshipGain = a => 1000,
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 20,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Excited | SpeakStyle.Happy | SpeakStyle.Neutral,
		PartnerSpeakStyle = SpeakStyle.Excited | SpeakStyle.Questioning,
	}));

	/// <summary>
	/// The check passes when the two people share at least one job type. A null partner makes the
	/// inner ?. comparison false, giving NoOneFree.
	/// </summary>
	public static readonly ActionType TalkAboutWork = ActionType.Register(TalkAction.Create("Friendly/TalkAboutWork", p => 12.5f, new()
	{
		FriendshipGain = a => 1000,
		GoBadlyChance = a => 0.25f,
		TalkMinutes = 15,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Negative,
		SpeakStyle = SpeakStyle.Confident | SpeakStyle.Happy | SpeakStyle.Neutral,
		CanExecute = (i, _) => i.Person.Jobs.Any(j => ActionType.Partner(i)?.Jobs.Any(k => k.Type == j.Type) == true) ? CanExecuteResult.Valid : CanExecuteResult.NoOneFree,
		RequiredAges = AgeGroup.Adult
	}));

	/// <summary>
	/// This is a plain adult talk with the larger friendship gain of 2500.
	/// </summary>
	public static readonly ActionType TalkAboutNeighborhood = ActionType.Register(TalkAction.Create("Friendly/TalkAboutNeighborhood", p => 20, new()
	{
		FriendshipGain = a => 2500,
		GoBadlyChance = a => 0.1f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Happy | SpeakStyle.Neutral | SpeakStyle.Questioning,
		RequiredAges = AgeGroup.Adult,
	}));
	/// <summary>
	/// This is a plain talk with a flat priority of 10.
	/// </summary>
	public static readonly ActionType TalkAboutOutdoors = ActionType.Register(TalkAction.Create("Friendly/TalkAboutOutdoors", p => 10, new()
	{
		FriendshipGain = a => 1500,
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 5,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Happy | SpeakStyle.Neutral | SpeakStyle.Questioning,
	}));
	/// <summary>
	/// This uses the same priority as AskToTaste: a hunger percentage of 0.1 gives 0.5, and
	/// anything above 0.125 gives 0.
	/// </summary>
	public static readonly ActionType TalkAboutFood = ActionType.Register(TalkAction.Create("Friendly/TalkAboutFood", p => p.GetNeedPercentage(NeedType.Hunger) <= 0.125f ? p.GetNeedPercentage(NeedType.Hunger) * 5 : 0, new()
	{
		FriendshipGain = a => 500,
		GoBadlyChance = a => 0.35f,
		TalkMinutes = 5,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Excited | SpeakStyle.Happy | SpeakStyle.Neutral | SpeakStyle.Questioning,
	}));

	/// <summary>
	/// The priority scales with the fitness total percentage, and fitness level 5 is required.
	/// </summary>
	public static readonly ActionType DiscussWorkoutRegimen = ActionType.Register(TalkAction.Create("Friendly/DiscussWorkoutRegimen", p => 10 * p.GetSkillTotalPercentage(SkillType.Fitness), new()
	{
		FriendshipGain = a => 1000,
		TalkMinutes = 5,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Confident | SpeakStyle.Questioning,
		GoBadlyChance = a => 0.25f,
		RequiredSkill = (SkillType.Fitness, 5),
		RequiredAges = AgeGroup.Adult
	}));

	/// <summary>
	/// This needs fitness level 3 but has a 0.45 bad-outcome chance, against 0.25 for
	/// DiscussWorkoutRegimen.
	/// </summary>
	public static readonly ActionType CompareMuscleSize = ActionType.Register(TalkAction.Create("Friendly/CompareMuscleSize", p => 10 * p.GetSkillTotalPercentage(SkillType.Fitness), new()
	{
		FriendshipGain = a => 2000,
		TalkMinutes = 10,
		GoBadlyChance = a => 0.45f,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Confident | SpeakStyle.Excited | SpeakStyle.Questioning,
		RequiredSkill = (SkillType.Fitness, 3),
		RequiredAges = AgeGroup.Adult
	}));

	/// <summary>
	/// Valid only when the person is dating someone other than the current conversation partner.
	/// The 0.8 bad-outcome chance is among the highest here.
	/// </summary>
	public static readonly ActionType GushAboutPartner = ActionType.Register(TalkAction.Create("Friendly/GushAboutPartner", p => 3.5f, new()
	{
		FriendshipGain = a => 500,
		TalkMinutes = 5,
		GoBadlyChance = a => 0.8f,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Flirty,
		SpeakStyle = SpeakStyle.Bored | SpeakStyle.Childish | SpeakStyle.Excited,
		PartnerSpeakStyle = SpeakStyle.Excited | SpeakStyle.Questioning,
		CanExecute = (i, _) => i.Person.Relationships.Any(r => r.Dating && r.Partner != ActionType.Partner(i)) ? CanExecuteResult.Valid : CanExecuteResult.NoOneFree,
		RequiredAges = AgeGroup.Adult
	}));

	/// <summary>
	/// This needs gaming level 3.
	/// </summary>
	public static readonly ActionType AskAboutGamingRig = ActionType.Register(TalkAction.Create("Friendly/AskAboutGamingRig", p => 7.5f, new()
	{
		FriendshipGain = a => 1000,
		TalkMinutes = 5,
		GoBadlyChance = a => 0.25f,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Excited | SpeakStyle.Questioning,
		PartnerSpeakStyle = SpeakStyle.Bored | SpeakStyle.Confused | SpeakStyle.Happy,
		RequiredSkill = (SkillType.Gaming, 3)
	}));
	/// <summary>
	/// This needs programming level 3.
	/// </summary>
	public static readonly ActionType AskAboutComputerSpecs = ActionType.Register(TalkAction.Create("Friendly/AskAboutComputerSpecs", p => 7.5f, new()
	{
		FriendshipGain = a => 1000,
		TalkMinutes = 5,
		GoBadlyChance = a => 0.15f,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Excited | SpeakStyle.Questioning,
		PartnerSpeakStyle = SpeakStyle.Bored | SpeakStyle.Confused | SpeakStyle.Happy,
		RequiredSkill = (SkillType.Programming, 3)
	}));

	/// <summary>
	/// This needs writing level 3 and is limited to adults.
	/// </summary>
	public static readonly ActionType BoastAboutPagesWritten = ActionType.Register(TalkAction.Create("Friendly/BoastAboutPagesWritten", p => 7.5f, new()
	{
		FriendshipGain = a => 1000,
		TalkMinutes = 5,
		GoBadlyChance = a => 0.25f,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Confident | SpeakStyle.Excited | SpeakStyle.Happy,
		PartnerSpeakStyle = SpeakStyle.Bored | SpeakStyle.Confused | SpeakStyle.Happy,
		RequiredSkill = (SkillType.Writing, 3),
		RequiredAges = AgeGroup.Adult
	}));

	/// <summary>
	/// Limited to the Thinker personality, with a friendship gain of 2500.
	/// </summary>
	public static readonly ActionType PoseMathPuzzle = ActionType.Register(TalkAction.Create("Friendly/PoseMathPuzzle", p => 6.5f, new()
	{
		FriendshipGain = a => 2500,
		TalkMinutes = 10,
		GoBadlyChance = a => 0.15f,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Confident | SpeakStyle.Happy,
		PartnerSpeakStyle = SpeakStyle.Confident | SpeakStyle.Confused | SpeakStyle.Happy,
		RequiredPersonality = PersonalityType.Thinker
	}));
	/// <summary>
	/// Only introverts express this fear.
	/// </summary>
	public static readonly ActionType ExpressFearOfCrowds = ActionType.Register(TalkAction.Create("Friendly/ExpressFearOfCrowds", p => 6.5f, new()
	{
		FriendshipGain = a => 2000,
		TalkMinutes = 10,
		GoBadlyChance = a => 0.1f,
		EmoteCategory = EmoteCategory.Negative,
		SpeakStyle = SpeakStyle.Confused | SpeakStyle.Scared,
		PartnerSpeakStyle = SpeakStyle.Affirmative | SpeakStyle.Confused | SpeakStyle.Happy,
		RequiredPersonality = PersonalityType.Introverted,
	}));
	/// <summary>
	/// TalkAboutNaps and TalkAboutWatchingTv are both limited to the Lazy personality.
	/// </summary>
	public static readonly ActionType TalkAboutNaps = ActionType.Register(TalkAction.Create("Friendly/TalkAboutNaps", p => 8.5f, new()
	{
		FriendshipGain = a => 1000,
		TalkMinutes = 5,
		GoBadlyChance = a => 0.15f,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Bored | SpeakStyle.Happy,
		PartnerSpeakStyle = SpeakStyle.Affirmative | SpeakStyle.Confused | SpeakStyle.Happy | SpeakStyle.Questioning,
		RequiredPersonality = PersonalityType.Lazy
	}));
	/// <summary>
	/// This has a priority of 6.5 against 8.5 for TalkAboutNaps.
	/// </summary>
	public static readonly ActionType TalkAboutWatchingTv = ActionType.Register(TalkAction.Create("Friendly/TalkAboutWatchingTv", p => 6.5f, new()
	{
		FriendshipGain = a => 1000,
		TalkMinutes = 5,
		GoBadlyChance = a => 0.15f,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Bored | SpeakStyle.Excited | SpeakStyle.Happy,
		PartnerSpeakStyle = SpeakStyle.Affirmative | SpeakStyle.Happy | SpeakStyle.Questioning,
		RequiredPersonality = PersonalityType.Lazy
	}));

	/// <summary>
	/// The partner must live outside the asker's household. Household space is then checked with
	/// the same method DebugAddToHousehold uses.
	/// </summary>
	public static readonly ActionType InviteToHousehold = ActionType.Register(new ActionType.TypeSettings("Friendly/InviteToHousehold", ObjectCategory.People, typeof(InviteToHouseholdAction))
	{
		CanExecute = (i, a) => ActionType.Partner(i) is { } p2 && !i.Person.HasHouseholdMember(p2) ? ActionType.HasSpaceInHousehold(i, a) : CanExecuteResult.Hidden,
		IconName = _ => "Happy",
		RequiredAges = AgeGroup.Adult
	});

	/// <summary>
	/// Introversion scales it from 1.5 for extroverts down to 0.2 for introverts.
	/// </summary>
	public static readonly ActionType AskToTellStory = ActionType.Register(TalkAction.Create("Friendly/AskToTellStory", p => 5 * (p.HasPersonality(PersonalityType.Introverted) ? 0.2f : p.HasPersonality(PersonalityType.Extroverted) ? 1.5f : 0.85f), new()
	{
		FriendshipGain = a => 1500,
		GoBadlyChance = a => 0.88f,
		TalkMinutes = 20,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Excited | SpeakStyle.Questioning | SpeakStyle.Thinking,
		PartnerSpeakStyle = SpeakStyle.Excited | SpeakStyle.Happy | SpeakStyle.Neutral | SpeakStyle.Thinking,
		RequiredAges = AgeGroup.Child,
		RequiredPartnerAges = AgeGroup.Adult,
		SuccessEmotion = (EmotionModifier.InterestingStory, 3, TimeSpan.FromHours(1))
	}));

	/// <summary>
	/// The priority is (1 - social) * 200, so social at 0.5 gives 100. Only children talk with
	/// children here.
	/// </summary>
	public static readonly ActionType ComplainAboutAdults = ActionType.Register(TalkAction.Create("Friendly/ComplainAboutAdults", p => (1 - p.GetNeedPercentage(NeedType.Social)) * 200, new()
	{
		FriendshipGain = a => 1500,
		GoBadlyChance = a => 0.45f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Angry | SpeakStyle.Annoyed | SpeakStyle.Happy | SpeakStyle.Questioning,
		RequiredAges = AgeGroup.Child,
		RequiredPartnerAges = AgeGroup.Child,
	}));
	/// <summary>
	/// Valid only when Genealogy for this info reports Child; otherwise the result is NoOneFree.
	/// </summary>
	public static readonly ActionType ComplainAboutParent = ActionType.Register(TalkAction.Create("Friendly/ComplainAboutParent", p => (1 - p.GetNeedPercentage(NeedType.Social)) * 200, new()
	{
		FriendshipGain = a => 1500,
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Angry | SpeakStyle.Annoyed | SpeakStyle.Happy | SpeakStyle.Questioning,
		CanExecute = (i, _) => ActionType.Genealogy(i) == GenealogyType.Child ? CanExecuteResult.Valid : CanExecuteResult.NoOneFree,
		RequiredAges = AgeGroup.Child
	}));
	/// <summary>
	/// This falls off as the entertainment percentage rises and goes negative above 33.
	/// </summary>
	public static readonly ActionType TalkAboutCartoons = ActionType.Register(TalkAction.Create("Friendly/TalkAboutCartoons", p => (33 - p.GetNeedPercentage(NeedType.Entertainment) * 100) * 0.5f, new()
	{
		FriendshipGain = a => 1500,
		GoBadlyChance = a => 0.3f,
		TalkMinutes = 20,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Excited | SpeakStyle.Happy | SpeakStyle.Thinking,
		RequiredAges = AgeGroup.Child,
		RequiredPartnerAges = AgeGroup.Child,
	}));
	/// <summary>
	/// This uses the same entertainment-based priority as TalkAboutCartoons.
	/// </summary>
	public static readonly ActionType TalkAboutSchool = ActionType.Register(TalkAction.Create("Friendly/TalkAboutSchool", p => (33 - p.GetNeedPercentage(NeedType.Entertainment) * 100) * 0.5f, new()
	{
		FriendshipGain = a => 1500,
		GoBadlyChance = a => 0.25f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Affirmative | SpeakStyle.Excited | SpeakStyle.Happy | SpeakStyle.Thinking,
		RequiredAges = AgeGroup.Child,
		RequiredPartnerAges = AgeGroup.Child,
	}));
	/// <summary>
	/// This has the same priority as the other cartoon and school talks, but any partner age is
	/// allowed.
	/// </summary>
	public static readonly ActionType TalkAboutFavoriteToys = ActionType.Register(TalkAction.Create("Friendly/TalkAboutFavoriteToys", p => (33 - p.GetNeedPercentage(NeedType.Entertainment) * 100) * 0.5f, new()
	{
		FriendshipGain = a => 1000,
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 20,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Excited | SpeakStyle.Happy | SpeakStyle.Thinking,
		PartnerSpeakStyle = SpeakStyle.Affirmative | SpeakStyle.Excited | SpeakStyle.Happy,
		RequiredAges = AgeGroup.Child,
		RequiredPartnerAges = AgeGroup.All,
	}));

	/// <summary>
	/// The person needs a relation other than Unrelated whose Partner is alive; otherwise the
	/// result is the named Invalid "FamilyDead". The twin entry TalkAboutFamily uses the identical
	/// check.
	/// </summary>
	public static readonly ActionType AskAboutFamilyWellbeing = ActionType.Register(TalkAction.Create("Friendly/AskAboutFamilyWellbeing", p => 16.5f, new()
	{
		FriendshipGain = a => 1500,
		GoBadlyChance = a => 0.5f,
		TalkMinutes = 15,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Affirmative | SpeakStyle.Confused | SpeakStyle.Excited | SpeakStyle.Happy | SpeakStyle.Questioning,
		RequiredPersonality = PersonalityType.FamilyFocused,
		CanExecute = (i, _) => i.Person.Relationships.Any(r => r.Genealogy != GenealogyType.Unrelated && r.Partner is { IsDead: false }) ? CanExecuteResult.Valid : new CanExecuteResult("FamilyDead", CanExecuteResult.ResultType.Invalid)
	}));

	/// <summary>
	/// This is the twin of AskAboutFamilyWellbeing with identical settings.
	/// </summary>
	public static readonly ActionType TalkAboutFamily = ActionType.Register(TalkAction.Create("Friendly/TalkAboutFamily", p => 16.5f, new()
	{
		FriendshipGain = a => 1500,
		GoBadlyChance = a => 0.5f,
		TalkMinutes = 15,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Affirmative | SpeakStyle.Confused | SpeakStyle.Excited | SpeakStyle.Happy | SpeakStyle.Questioning,
		RequiredPersonality = PersonalityType.FamilyFocused,
		CanExecute = (i, _) => i.Person.Relationships.Any(r => r.Genealogy != GenealogyType.Unrelated && r.Partner is { IsDead: false }) ? CanExecuteResult.Valid : new CanExecuteResult("FamilyDead", CanExecuteResult.ResultType.Invalid)
	}));

	/// <summary>
	/// Foodies only. On failure, the partner, not the asker, gets the PineappleOnPizzaNegative
	/// emotion for an hour.
	/// </summary>
	public static readonly ActionType DebatePineappleOnPizza = ActionType.Register(TalkAction.Create("Friendly/DebatePineappleOnPizza", p => 12, new()
	{
		FriendshipGain = a => 1000,
		GoBadlyChance = a => 0.1f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Affirmative | SpeakStyle.Annoyed | SpeakStyle.Confident | SpeakStyle.Confused | SpeakStyle.Disagreeing | SpeakStyle.Excited,
		RequiredPersonality = PersonalityType.Foodie,
		OnFailure = (a, p) => p.AddEmotion(EmotionModifier.PineappleOnPizzaNegative, 3, TimeSpan.FromHours(1), a.Type)
	}));
	/// <summary>
	/// This is a foodie talk with a flat priority of 12.
	/// </summary>
	public static readonly ActionType DiscussFineDining = ActionType.Register(TalkAction.Create("Friendly/DiscussFineDining", p => 12, new()
	{
		FriendshipGain = a => 1500,
		GoBadlyChance = a => 0.25f,
		TalkMinutes = 15,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Disagreeing | SpeakStyle.Excited | SpeakStyle.Happy | SpeakStyle.Neutral,
		RequiredPersonality = PersonalityType.Foodie
	}));
	/// <summary>
	/// This is a foodie talk with a flat priority of 12.
	/// </summary>
	public static readonly ActionType TalkAboutSpicyFood = ActionType.Register(TalkAction.Create("Friendly/TalkAboutSpicyFood", p => 12, new()
	{
		FriendshipGain = a => 1000,
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Disagreeing | SpeakStyle.Excited | SpeakStyle.Happy | SpeakStyle.Neutral,
		RequiredPersonality = PersonalityType.Foodie
	}));
	/// <summary>
	/// The priority is a flat 0, and RequiredJob limits the talk to doctors.
	/// </summary>
	public static readonly ActionType AskMedicalHistory = ActionType.Register(TalkAction.Create("Friendly/AskMedicalHistory", p => 0, new()
	{
		FriendshipGain = a => 500,
		GoBadlyChance = a => 0.7f,
		TalkMinutes = 15,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Affirmative | SpeakStyle.Neutral | SpeakStyle.Questioning,
		RequiredJob = JobType.Doctor
	}));

	/// <summary>
	/// This is an outdoorsy talk with a flat priority of 12.
	/// </summary>
	public static readonly ActionType TalkAboutNatureWalks = ActionType.Register(TalkAction.Create("Friendly/TalkAboutNatureWalks", p => 12, new()
	{
		FriendshipGain = a => 1000,
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Excited | SpeakStyle.Happy,
		RequiredPersonality = PersonalityType.Outdoorsy
	}));
	/// <summary>
	/// This is an outdoorsy talk with a negative speaking style.
	/// </summary>
	public static readonly ActionType CriticizeDeforestation = ActionType.Register(TalkAction.Create("Friendly/CriticizeDeforestation", p => 12, new()
	{
		FriendshipGain = a => 1000,
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Angry | SpeakStyle.Annoyed | SpeakStyle.Disagreeing | SpeakStyle.Sad,
		RequiredPersonality = PersonalityType.Outdoorsy
	}));

	/// <summary>
	/// This needs both the Thinker personality and reasoning level 5.
	/// </summary>
	public static readonly ActionType DiscussNpP = ActionType.Register(TalkAction.Create("Friendly/DiscussNpP", p => 12, new()
	{
		FriendshipGain = a => 1500,
		GoBadlyChance = a => 0.25f,
		TalkMinutes = 15,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Confident | SpeakStyle.Disagreeing | SpeakStyle.Excited | SpeakStyle.Thinking,
		RequiredPersonality = PersonalityType.Thinker,
		RequiredSkill = (SkillType.Reasoning, 5)
	}));
	/// <summary>
	/// This is a techie talk with a flat priority of 12.
	/// </summary>
	public static readonly ActionType BragAboutComputer = ActionType.Register(TalkAction.Create("Friendly/BragAboutComputer", p => 12, new()
	{
		FriendshipGain = a => 1500,
		GoBadlyChance = a => 0.25f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Confident | SpeakStyle.Excited,
		RequiredPersonality = PersonalityType.Techie,
	}));
	/// <summary>
	/// This is a techie talk with a friendship gain of 1000.
	/// </summary>
	public static readonly ActionType DiscussHomeAutomation = ActionType.Register(TalkAction.Create("Friendly/DiscussHomeAutomation", p => 12, new()
	{
		FriendshipGain = a => 1000,
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Affirmative | SpeakStyle.Confident | SpeakStyle.Confused | SpeakStyle.Neutral | SpeakStyle.Questioning,
		RequiredPersonality = PersonalityType.Techie,
	}));

	/// <summary>
	/// The partner must be an adult with no dating relationship; a null partner fails the pattern
	/// and gives NoOneFree.
	/// </summary>
	public static readonly ActionType AskIfSingle = ActionType.Register(TalkAction.Create("Friendly/AskIfSingle", p => 10, new()
	{
		FriendshipGain = a => 1500,
		TalkMinutes = 5,
		GoBadlyChance = a => 0.1f,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Flirty,
		SpeakStyle = SpeakStyle.Childish | SpeakStyle.Happy | SpeakStyle.Neutral | SpeakStyle.Questioning,
		CanExecute = (i, _) => ActionType.Partner(i) is { Age: AgeGroup.Adult } p2 && !p2.Relationships.Any(r => r.Dating) ? CanExecuteResult.Valid : CanExecuteResult.NoOneFree,
		RequiredPartnerAges = AgeGroup.Adult
	}));

	/// <summary>
	/// SuggestThriftstores and EnthuseAboutCoupons are both limited to the Thrifty personality.
	/// </summary>
	public static readonly ActionType SuggestThriftstores = ActionType.Register(TalkAction.Create("Friendly/SuggestThriftstores", p => 12, new()
	{
		FriendshipGain = a => 1000,
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 5,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Affirmative | SpeakStyle.Confident | SpeakStyle.Questioning,
		RequiredPersonality = PersonalityType.Thrifty
	}));
	/// <summary>
	/// This has the same numbers as SuggestThriftstores.
	/// </summary>
	public static readonly ActionType EnthuseAboutCoupons = ActionType.Register(TalkAction.Create("Friendly/EnthuseAboutCoupons", p => 12, new()
	{
		FriendshipGain = a => 1000,
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 5,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Affirmative | SpeakStyle.Confident | SpeakStyle.Questioning,
		RequiredPersonality = PersonalityType.Thrifty
	}));
	/// <summary>
	/// Limited to the CityNative personality.
	/// </summary>
	public static readonly ActionType TalkAboutBestSpots = ActionType.Register(TalkAction.Create("Friendly/TalkAboutBestSpots", p => 12, new()
	{
		FriendshipGain = a => 1500,
		GoBadlyChance = a => 0.2f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Confident | SpeakStyle.Excited | SpeakStyle.Happy | SpeakStyle.Thinking,
		RequiredPersonality = PersonalityType.CityNative
	}));

	/// <summary>
	/// A child-only talk with a flat priority of 12.
	/// </summary>
	public static readonly ActionType TalkAboutBestToy = ActionType.Register(TalkAction.Create("Friendly/TalkAboutBestToy", p => 12, new()
	{
		FriendshipGain = a => 1500,
		GoBadlyChance = a => 0.2f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Affirmative | SpeakStyle.Excited | SpeakStyle.Happy | SpeakStyle.Thinking,
		RequiredAges = AgeGroup.Child,
	}));
	/// <summary>
	/// The priority is 12 times a personality factor: 0.5 for introverts, 2 for extroverts and 1.25
	/// otherwise, giving 6, 24 or 15. Adults teach non-adult partners only.
	/// </summary>
	public static readonly ActionType TeachLifeLesson = ActionType.Register(TalkAction.Create("Friendly/TeachLifeLesson", p => 12 * (p.HasPersonality(PersonalityType.Introverted) ? 0.5f : p.HasPersonality(PersonalityType.Extroverted) ? 2 : 1.25f), new()
	{
		FriendshipGain = a => 1500,
		GoBadlyChance = a => 0.55f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Confident | SpeakStyle.Disagreeing | SpeakStyle.Excited | SpeakStyle.Happy,
		PartnerSpeakStyle = SpeakStyle.Angry | SpeakStyle.Annoyed | SpeakStyle.Bored | SpeakStyle.Happy | SpeakStyle.Neutral,
		RequiredAges = AgeGroup.Adult,
		RequiredPartnerAges = ~AgeGroup.Adult,
	}));

	/// <summary>
	/// Adults speak to non-adults only.
	/// </summary>
	public static readonly ActionType HowYouveGrown = ActionType.Register(TalkAction.Create("Friendly/HowYouveGrown", p => 12, new()
	{
		FriendshipGain = a => 1000,
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 5,
		EmoteCategory = EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Excited | SpeakStyle.Happy | SpeakStyle.Shocked,
		PartnerSpeakStyle = SpeakStyle.Annoyed | SpeakStyle.Bored,
		RequiredAges = AgeGroup.Adult,
		RequiredPartnerAges = ~AgeGroup.Adult,
	}));
	/// <summary>
	/// The partner must be a non-adult, and the check passes when either side is an adult. A null
	/// partner passes only through the person's own age.
	/// </summary>
	public static readonly ActionType ComparePhysicalFeatures = ActionType.Register(TalkAction.Create("Friendly/ComparePhysicalFeatures", p => 12, new()
	{
		FriendshipGain = a => 1000,
		GoBadlyChance = a => 0.1f,
		TalkMinutes = 5,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Affirmative | SpeakStyle.Confused | SpeakStyle.Excited | SpeakStyle.Questioning,
		RequiredPartnerAges = ~AgeGroup.Adult,
		CanExecute = (i, _) => i.Person.Age == AgeGroup.Adult || ActionType.Partner(i)?.Age == AgeGroup.Adult ? CanExecuteResult.Valid : CanExecuteResult.Hidden,
	}));

	/// <summary>
	/// Adults ask children only.
	/// </summary>
	public static readonly ActionType AskAboutCareerDreams = ActionType.Register(TalkAction.Create("Friendly/AskAboutCareerDreams", p => 12, new()
	{
		FriendshipGain = a => 1500,
		GoBadlyChance = a => 0.3f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Affirmative | SpeakStyle.Confused | SpeakStyle.Excited | SpeakStyle.Happy | SpeakStyle.Questioning,
		PartnerSpeakStyle = SpeakStyle.Annoyed | SpeakStyle.Confused | SpeakStyle.Excited | SpeakStyle.Happy | SpeakStyle.Thinking,
		RequiredAges = AgeGroup.Adult,
		RequiredPartnerAges = AgeGroup.Child,
	}));
	/// <summary>
	/// The asker must be pregnant or in a relationship that is trying for a baby. Otherwise the
	/// result is the named Invalid "FutureParent".
	/// </summary>
	public static readonly ActionType AskAboutParenting = ActionType.Register(TalkAction.Create("Friendly/AskAboutParenting", p => 12, new()
	{
		FriendshipGain = a => 1500,
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 15,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Confused | SpeakStyle.Questioning | SpeakStyle.Scared,
		PartnerSpeakStyle = SpeakStyle.Affirmative | SpeakStyle.Confident | SpeakStyle.Happy | SpeakStyle.Neutral,
		RequiredAges = AgeGroup.Adult,
		RequiredPartnerAges = AgeGroup.Adult,
		CanExecute = (i, _) => i.Person.IsPregnant || i.Person.Relationships.Any(r => r.TryingForBaby) ? CanExecuteResult.Valid : new CanExecuteResult("FutureParent", CanExecuteResult.ResultType.Invalid)
	}));

	/// <summary>
	/// Five explain topics are registered, each with its own action name, aimed at babies.
	/// </summary>
	public static readonly ActionType[] ExplainActivities = new[] { "Skills", "Travel", "Cooking", "Relaxing", "Games" }.Select(ActionType.CreateExplainAction).ToArray();

	/// <summary>
	/// IsKnownPregnant gates this talk, and only adults can be the partner.
	/// </summary>
	public static readonly ActionType ExpressPregnancyConcerns = ActionType.Register(TalkAction.Create("Friendly/ExpressPregnancyConcerns", p => 12, new()
	{
		FriendshipGain = a => 1500,
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Confused | SpeakStyle.Questioning | SpeakStyle.Scared,
		PartnerSpeakStyle = SpeakStyle.Affirmative | SpeakStyle.Confident | SpeakStyle.Happy | SpeakStyle.Neutral,
		RequiredPartnerAges = AgeGroup.Adult,
		CanExecute = ActionType.IsKnownPregnant
	}));

	/// <summary>
	/// CreateFunny takes one more number after the settings than Create does. TellJoke passes 5000
	/// and TellFunnyStory 15000.
	/// </summary>
	public static readonly ActionType TellJoke = ActionType.Register(TalkAction.CreateFunny("TellJoke", p => 13.5f, new()
	{
		FriendshipGain = a => 500,
		GoBadlyChance = a => 0.25f,
		TalkMinutes = 5,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Childish | SpeakStyle.Happy,
		PartnerSpeakStyle = SpeakStyle.Happy | SpeakStyle.Questioning,
	}, 5000));
	/// <summary>
	/// This has the same priority and styles as TellJoke but is longer, at 20 minutes, with a 0.35
	/// bad-outcome chance.
	/// </summary>
	public static readonly ActionType TellFunnyStory = ActionType.Register(TalkAction.CreateFunny("TellFunnyStory", p => 13.5f, new()
	{
		FriendshipGain = a => 500,
		GoBadlyChance = a => 0.35f,
		TalkMinutes = 20,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Childish | SpeakStyle.Happy,
		PartnerSpeakStyle = SpeakStyle.Happy | SpeakStyle.Questioning,
	}, 15000));
	/// <summary>
	/// Here CreateFunny gets a second extra number, 3, as do TellComplexJoke (2) and PlayTrick (4).
	/// </summary>
	public static readonly ActionType TellRidiculousStory = ActionType.Register(TalkAction.CreateFunny("TellRidiculousStory", p => 10, new()
	{
		FriendshipGain = a => 2500,
		GoBadlyChance = a => 0.45f,
		TalkMinutes = 20,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Childish | SpeakStyle.Confident | SpeakStyle.Happy,
		PartnerSpeakStyle = SpeakStyle.Confused | SpeakStyle.Happy | SpeakStyle.Questioning,
	}, 15000, 3));
	/// <summary>
	/// Its 0.85 bad-outcome chance is among the highest of the funny talks.
	/// </summary>
	public static readonly ActionType TellComplexJoke = ActionType.Register(TalkAction.CreateFunny("TellComplexJoke", p => 10, new()
	{
		FriendshipGain = a => 1000,
		GoBadlyChance = a => 0.85f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Childish | SpeakStyle.Happy,
		PartnerSpeakStyle = SpeakStyle.Confused | SpeakStyle.Happy | SpeakStyle.Questioning,
	}, 10000, 2));
	/// <summary>
	/// This has a lower priority of 12.5 and a 0.15 bad-outcome chance.
	/// </summary>
	public static readonly ActionType PlayTrick = ActionType.Register(TalkAction.CreateFunny("PlayTrick", p => 12.5f, new()
	{
		FriendshipGain = a => 1500,
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 15,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Childish | SpeakStyle.Happy | SpeakStyle.Neutral,
		PartnerSpeakStyle = SpeakStyle.Annoyed | SpeakStyle.Happy | SpeakStyle.Shocked,
	}, 20000, 4));
	/// <summary>
	/// The priority drops to 0 when the person has no job, matching the HasJob check.
	/// </summary>
	public static readonly ActionType JokeAboutWork = ActionType.Register(TalkAction.CreateFunny("JokeAboutWork", p => p.Jobs.Count == 0 ? 0 : 13.5f, new()
	{
		FriendshipGain = a => 2000,
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 20,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Bored | SpeakStyle.Childish | SpeakStyle.Happy,
		PartnerSpeakStyle = SpeakStyle.Bored | SpeakStyle.Happy | SpeakStyle.Questioning,
		CanExecute = ActionType.HasJob,
		RequiredAges = AgeGroup.Adult,
	}, 12000));
	/// <summary>
	/// A jobless asker gets 13.5; someone with a job gets 0.
	/// </summary>
	public static readonly ActionType JokeAboutOwnUnemployment = ActionType.Register(TalkAction.CreateFunny("JokeAboutOwnUnemployment", p => p.Jobs.Count > 0 ? 0 : 13.5f, new()
	{
		FriendshipGain = a => 2000,
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 20,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Bored | SpeakStyle.Childish | SpeakStyle.Happy | SpeakStyle.Sad,
		PartnerSpeakStyle = SpeakStyle.Happy | SpeakStyle.Questioning | SpeakStyle.Sad,
		CanExecute = ActionType.HasNoJob,
		RequiredAges = AgeGroup.Adult,
	}, 12000));
	/// <summary>
	/// This needs fitness level 2 and is limited to adults.
	/// </summary>
	public static readonly ActionType JokeAboutTreadmillAccidents = ActionType.Register(TalkAction.CreateFunny("JokeAboutTreadmillAccidents", p => 13.5f, new()
	{
		FriendshipGain = a => 2500,
		GoBadlyChance = a => 0.3f,
		TalkMinutes = 15,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Childish | SpeakStyle.Confident | SpeakStyle.Happy,
		PartnerSpeakStyle = SpeakStyle.Annoyed | SpeakStyle.Happy | SpeakStyle.Shocked,
		RequiredSkill = (SkillType.Fitness, 2),
		RequiredAges = AgeGroup.Adult,
	}, 15000));
	/// <summary>
	/// This needs writing level 3.
	/// </summary>
	public static readonly ActionType JokeAboutWritingStyle = ActionType.Register(TalkAction.CreateFunny("JokeAboutWritingStyle", p => 13.5f, new()
	{
		FriendshipGain = a => 1000,
		GoBadlyChance = a => 0.3f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Childish | SpeakStyle.Confident | SpeakStyle.Happy,
		PartnerSpeakStyle = SpeakStyle.Happy | SpeakStyle.Neutral | SpeakStyle.Questioning,
		RequiredSkill = (SkillType.Writing, 3),
		RequiredAges = AgeGroup.Adult,
	}, 13000));
	/// <summary>
	/// JokeAboutAromance and JokeAboutAsexuality share every number and differ only in the required
	/// personality.
	/// </summary>
	public static readonly ActionType JokeAboutAromance = ActionType.Register(TalkAction.CreateFunny("JokeAboutAromance", p => 13.5f, new()
	{
		FriendshipGain = a => 1500,
		GoBadlyChance = a => 0.53f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Childish | SpeakStyle.Confident | SpeakStyle.Happy | SpeakStyle.Neutral,
		PartnerSpeakStyle = SpeakStyle.Confused | SpeakStyle.Happy | SpeakStyle.Questioning,
		RequiredPersonality = PersonalityType.Aromantic,
		RequiredAges = AgeGroup.Adult,
	}, 16000));
	/// <summary>
	/// Limited to the Asexual personality.
	/// </summary>
	public static readonly ActionType JokeAboutAsexuality = ActionType.Register(TalkAction.CreateFunny("JokeAboutAsexuality", p => 13.5f, new()
	{
		FriendshipGain = a => 1500,
		GoBadlyChance = a => 0.53f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Childish | SpeakStyle.Confident | SpeakStyle.Happy | SpeakStyle.Neutral,
		PartnerSpeakStyle = SpeakStyle.Confused | SpeakStyle.Happy | SpeakStyle.Questioning,
		RequiredPersonality = PersonalityType.Asexual,
		RequiredAges = AgeGroup.Adult,
	}, 16000));

	/// <summary>
	/// The level is the required humor skill and raises the humor gained. Each tuple becomes its
	/// own "TellJokeAbout…" entry.
	/// </summary>
	public static readonly ActionType[] TellJokeAboutSomething = new[] { ("Grammar", 3, AgeGroup.Adult), ("Semantics", 3, AgeGroup.Adult), ("Chemistry", 5, AgeGroup.Adult), ("Physics", 5, AgeGroup.Adult), ("AdultActivities", 0, AgeGroup.Child), ("School", 1, AgeGroup.Child), ("Jobs", 1, AgeGroup.Child), ("Food", 2, AgeGroup.Child), ("HairColor", 1, AgeGroup.Child | AgeGroup.Adult), ("MenInBars", 1, AgeGroup.Child | AgeGroup.Adult), ("Pets", 2, AgeGroup.Child | AgeGroup.Adult), ("Animals", 2, AgeGroup.Child | AgeGroup.Adult) }.Select(ActionType.CreateJokeAction).ToArray();

	/// <summary>
	/// Adults joke with children only, and IsParent must pass.
	/// </summary>
	public static readonly ActionType TellDadJoke = ActionType.Register(TalkAction.CreateFunny("TellDadJoke", p => 13.5f, new()
	{
		FriendshipGain = a => 2000,
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 5,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Childish | SpeakStyle.Confident | SpeakStyle.Happy,
		PartnerSpeakStyle = SpeakStyle.Annoyed | SpeakStyle.Happy | SpeakStyle.Questioning,
		RequiredAges = AgeGroup.Adult,
		RequiredPartnerAges = AgeGroup.Child,
		CanExecute = ActionType.IsParent
	}, 10000));
	/// <summary>
	/// FamilyFocused only, and IsRelated must pass.
	/// </summary>
	public static readonly ActionType JokeAboutFamilyGatherings = ActionType.Register(TalkAction.CreateFunny("JokeAboutFamilyGatherings", p => 13.5f, new()
	{
		FriendshipGain = a => 1000,
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Childish | SpeakStyle.Excited | SpeakStyle.Happy,
		RequiredPersonality = PersonalityType.FamilyFocused,
		CanExecute = ActionType.IsRelated
	}, 10000));
	/// <summary>
	/// Outdoorsy only.
	/// </summary>
	public static readonly ActionType JokeAboutTrees = ActionType.Register(TalkAction.CreateFunny("JokeAboutTrees", p => 13.5f, new()
	{
		FriendshipGain = a => 1000,
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 5,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Childish | SpeakStyle.Excited | SpeakStyle.Happy,
		RequiredPersonality = PersonalityType.Outdoorsy
	}, 10000));
	/// <summary>
	/// Techie only.
	/// </summary>
	public static readonly ActionType JokeAboutSmartHome = ActionType.Register(TalkAction.CreateFunny("JokeAboutSmartHome", p => 13.5f, new()
	{
		FriendshipGain = a => 1000,
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 5,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Annoyed | SpeakStyle.Childish | SpeakStyle.Excited | SpeakStyle.Happy,
		RequiredPersonality = PersonalityType.Techie
	}, 10000));
	/// <summary>
	/// Thrifty only.
	/// </summary>
	public static readonly ActionType JokeAboutOverspending = ActionType.Register(TalkAction.CreateFunny("JokeAboutOverspending", p => 13.5f, new()
	{
		FriendshipGain = a => 1000,
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 5,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Childish | SpeakStyle.Disagreeing | SpeakStyle.Excited,
		RequiredPersonality = PersonalityType.Thrifty
	}, 10000));
	/// <summary>
	/// CityNative only.
	/// </summary>
	public static readonly ActionType TalkAboutFunnyCityName = ActionType.Register(TalkAction.CreateFunny("TalkAboutFunnyCityName", p => 13.5f, new()
	{
		FriendshipGain = a => 1000,
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 5,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Childish | SpeakStyle.Confused | SpeakStyle.Excited,
		RequiredPersonality = PersonalityType.CityNative
	}, 10000));

	/// <summary>
	/// Mean talks come from CreateMean with a flat priority of 30. Insult alone allows every
	/// partner age.
	/// </summary>
	public static readonly ActionType Insult = ActionType.Register(TalkAction.CreateMean("Insult", _ => 30, new()
	{
		FriendshipGain = a => 2500,
		GoBadlyChance = a => 0.25f,
		TalkMinutes = 5,
		EmoteCategory = EmoteCategory.Negative,
		SpeakStyle = SpeakStyle.Angry | SpeakStyle.Childish | SpeakStyle.Confident,
		PartnerSpeakStyle = SpeakStyle.Annoyed | SpeakStyle.Sad | SpeakStyle.Scared | SpeakStyle.Shocked,
		RequiredPartnerAges = AgeGroup.All,
	}));
	/// <summary>
	/// This has no extra check and the default partner ages.
	/// </summary>
	public static readonly ActionType ImplyMotherIsCamel = ActionType.Register(TalkAction.CreateMean("ImplyMotherIsCamel", _ => 30, new()
	{
		FriendshipGain = a => 1500,
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 5,
		EmoteCategory = EmoteCategory.Negative,
		SpeakStyle = SpeakStyle.Angry | SpeakStyle.Childish | SpeakStyle.Confident,
		PartnerSpeakStyle = SpeakStyle.Annoyed | SpeakStyle.Sad | SpeakStyle.Scared | SpeakStyle.Shocked,
	}));
	/// <summary>
	/// PartnerHasNoJob gates it, and only children and adults can use it.
	/// </summary>
	public static readonly ActionType MakeFunOfUnemployment = ActionType.Register(TalkAction.CreateMean("MakeFunOfUnemployment", _ => 30, new()
	{
		FriendshipGain = a => 2500,
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.Travel | EmoteCategory.Negative,
		SpeakStyle = SpeakStyle.Angry | SpeakStyle.Childish | SpeakStyle.Confident,
		PartnerSpeakStyle = SpeakStyle.Annoyed | SpeakStyle.Sad | SpeakStyle.Scared | SpeakStyle.Shocked,
		CanExecute = ActionType.PartnerHasNoJob,
		RequiredAges = AgeGroup.Child | AgeGroup.Adult,
	}));
	/// <summary>
	/// CanMakeFunOfLazy is the only check.
	/// </summary>
	public static readonly ActionType MakeFunOfLaziness = ActionType.Register(TalkAction.CreateMean("MakeFunOfLaziness", _ => 30, new()
	{
		FriendshipGain = a => 2000,
		GoBadlyChance = a => 0.25f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.Travel | EmoteCategory.Negative,
		SpeakStyle = SpeakStyle.Angry | SpeakStyle.Childish | SpeakStyle.Confident,
		PartnerSpeakStyle = SpeakStyle.Annoyed | SpeakStyle.Sad | SpeakStyle.Scared | SpeakStyle.Shocked,
		CanExecute = ActionType.CanMakeFunOfLazy,
	}));
	/// <summary>
	/// This has the largest friendship gain of the mean talks, 4000, and is limited to adults.
	/// </summary>
	public static readonly ActionType MakeFunOfIntroversion = ActionType.Register(TalkAction.CreateMean("MakeFunOfIntroversion", _ => 30, new()
	{
		FriendshipGain = a => 4000,
		GoBadlyChance = a => 0.25f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.Negative,
		SpeakStyle = SpeakStyle.Angry | SpeakStyle.Childish | SpeakStyle.Confident,
		PartnerSpeakStyle = SpeakStyle.Annoyed | SpeakStyle.Sad | SpeakStyle.Scared | SpeakStyle.Shocked,
		CanExecute = ActionType.CanMakeFunOfIntroverted,
		RequiredAges = AgeGroup.Adult
	}));
	/// <summary>
	/// CanMakeFunOfLikeable is the only check.
	/// </summary>
	public static readonly ActionType MakeFunOfNiceness = ActionType.Register(TalkAction.CreateMean("MakeFunOfNiceness", _ => 30, new()
	{
		FriendshipGain = a => 3000,
		GoBadlyChance = a => 0.25f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.Negative,
		SpeakStyle = SpeakStyle.Angry | SpeakStyle.Childish | SpeakStyle.Confident,
		PartnerSpeakStyle = SpeakStyle.Annoyed | SpeakStyle.Sad | SpeakStyle.Scared | SpeakStyle.Shocked,
		CanExecute = ActionType.CanMakeFunOfLikeable,
	}));
	/// <summary>
	/// AreDating gates it, and GainRomancePercentage is -0.05, a small romance loss.
	/// </summary>
	public static readonly ActionType ComplainAboutRelationship = ActionType.Register(TalkAction.CreateMean("ComplainAboutRelationship", _ => 30, new()
	{
		FriendshipGain = a => 2500,
		GainRomancePercentage = a => -0.05f,
		GoBadlyChance = a => 0.25f,
		TalkMinutes = 5,
		EmoteCategory = EmoteCategory.Negative,
		SpeakStyle = SpeakStyle.Angry | SpeakStyle.Childish | SpeakStyle.Confident,
		PartnerSpeakStyle = SpeakStyle.Annoyed | SpeakStyle.Confused | SpeakStyle.Questioning | SpeakStyle.Sad | SpeakStyle.Shocked,
		CanExecute = AreDating,
		RequiredAges = AgeGroup.Adult
	}));
	/// <summary>
	/// This needs fitness level 3, and PartnerIsLessFit must pass.
	/// </summary>
	public static readonly ActionType MakeFunOfPoorFitness = ActionType.Register(TalkAction.CreateMean("MakeFunOfPoorFitness", _ => 30, new()
	{
		FriendshipGain = a => 1500,
		GoBadlyChance = a => 0.3f,
		TalkMinutes = 4,
		EmoteCategory = EmoteCategory.Travel | EmoteCategory.Negative,
		SpeakStyle = SpeakStyle.Angry | SpeakStyle.Childish | SpeakStyle.Confident,
		PartnerSpeakStyle = SpeakStyle.Annoyed | SpeakStyle.Sad | SpeakStyle.Scared | SpeakStyle.Shocked,
		RequiredSkill = (SkillType.Fitness, 3),
		RequiredAges = AgeGroup.Child | AgeGroup.Adult,
		CanExecute = ActionType.PartnerIsLessFit,
	}));
	/// <summary>
	/// Child-to-child only.
	/// </summary>
	public static readonly ActionType MakeFunOfFriends = ActionType.Register(TalkAction.CreateMean("MakeFunOfFriends", _ => 30, new()
	{
		FriendshipGain = a => 3500,
		GoBadlyChance = a => 0.25f,
		TalkMinutes = 5,
		EmoteCategory = EmoteCategory.Negative,
		SpeakStyle = SpeakStyle.Angry | SpeakStyle.Childish | SpeakStyle.Confident,
		PartnerSpeakStyle = SpeakStyle.Annoyed | SpeakStyle.Sad | SpeakStyle.Shocked,
		RequiredAges = AgeGroup.Child,
		RequiredPartnerAges = AgeGroup.Child,
	}));
	/// <summary>
	/// PartnerHasHighJob gates it; the talk is child-to-child.
	/// </summary>
	public static readonly ActionType MakeFunOfBeingNerd = ActionType.Register(TalkAction.CreateMean("MakeFunOfBeingNerd", _ => 30, new()
	{
		FriendshipGain = a => 3000,
		GoBadlyChance = a => 0.35f,
		TalkMinutes = 5,
		EmoteCategory = EmoteCategory.Negative,
		SpeakStyle = SpeakStyle.Angry | SpeakStyle.Childish | SpeakStyle.Confident,
		PartnerSpeakStyle = SpeakStyle.Annoyed | SpeakStyle.Sad | SpeakStyle.Shocked,
		CanExecute = ActionType.PartnerHasHighJob,
		RequiredAges = AgeGroup.Child,
		RequiredPartnerAges = AgeGroup.Child,
	}));
	/// <summary>
	/// PartnerHasLowJob gates it; the talk is child-to-child.
	/// </summary>
	public static readonly ActionType MakeFunOfBeingBadAtSchool = ActionType.Register(TalkAction.CreateMean("MakeFunOfBeingBadAtSchool", _ => 30, new()
	{
		FriendshipGain = a => 2500,
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 5,
		EmoteCategory = EmoteCategory.Negative,
		SpeakStyle = SpeakStyle.Angry | SpeakStyle.Childish | SpeakStyle.Confident,
		PartnerSpeakStyle = SpeakStyle.Annoyed | SpeakStyle.Sad | SpeakStyle.Shocked,
		CanExecute = ActionType.PartnerHasLowJob,
		RequiredAges = AgeGroup.Child,
		RequiredPartnerAges = AgeGroup.Child,
	}));
	/// <summary>
	/// Limited to the HatesChildren personality, toward non-adults. FailEmotion sets ShoodChild for
	/// an hour.
	/// </summary>
	public static readonly ActionType ShooChild = ActionType.Register(TalkAction.CreateMean("ShooChild", _ => 30, new()
	{
		FriendshipGain = a => 500,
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
	/// One entry per intolerance that belongs to a diet personality, making fun of a partner who
	/// has that diet.
	/// </summary>
	public static readonly ActionType[] MakeFunOfFoodIntolerance = FoodType.AllIntolerances.Where(ActionType.IntoleranceHasPersonality).Select(ActionType.CreateMakeFunOfAction).ToArray();
	/// <summary>
	/// The same intolerances as above, chastising a partner for not following one's own diet.
	/// </summary>
	public static readonly ActionType[] ChastiseForFoodBeliefs = FoodType.AllIntolerances.Where(ActionType.IntoleranceHasPersonality).Select(ActionType.CreateChastiseAction).ToArray();
	/// <summary>
	/// CanMakeFunOfOutdoorsy gates it, with a 0.45 bad-outcome chance.
	/// </summary>
	public static readonly ActionType MakeFunOfBeingOutdoorsy = ActionType.Register(TalkAction.CreateMean("MakeFunOfBeingOutdoorsy", _ => 30, new()
	{
		FriendshipGain = a => 3000,
		GoBadlyChance = a => 0.45f,
		TalkMinutes = 5,
		EmoteCategory = EmoteCategory.Travel | EmoteCategory.Negative,
		SpeakStyle = SpeakStyle.Angry | SpeakStyle.Childish | SpeakStyle.Confident,
		PartnerSpeakStyle = SpeakStyle.Annoyed | SpeakStyle.Sad | SpeakStyle.Shocked,
		CanExecute = ActionType.CanMakeFunOfOutdoorsy,
	}));
	/// <summary>
	/// Techie only, with a 0.65 bad-outcome chance.
	/// </summary>
	public static readonly ActionType ImplyHomeSmarter = ActionType.Register(TalkAction.CreateMean("ImplyHomeSmarter", _ => 30, new()
	{
		FriendshipGain = a => 1500,
		GoBadlyChance = a => 0.65f,
		TalkMinutes = 5,
		EmoteCategory = EmoteCategory.Travel | EmoteCategory.Negative,
		SpeakStyle = SpeakStyle.Childish | SpeakStyle.Confident,
		PartnerSpeakStyle = SpeakStyle.Annoyed | SpeakStyle.Confused | SpeakStyle.Sad | SpeakStyle.Shocked,
		RequiredPersonality = PersonalityType.Techie,
	}));
	/// <summary>
	/// Child-to-child only.
	/// </summary>
	public static readonly ActionType ArgueAboutToyOwnership = ActionType.Register(TalkAction.CreateMean("ArgueAboutToyOwnership", _ => 30, new()
	{
		FriendshipGain = a => 500,
		GoBadlyChance = a => 0.35f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.Negative,
		SpeakStyle = SpeakStyle.Angry | SpeakStyle.Annoyed | SpeakStyle.Childish | SpeakStyle.Confident,
		RequiredAges = AgeGroup.Child,
		RequiredPartnerAges = AgeGroup.Child
	}));

	/// <summary>
	/// Romantic talks come from CreateRomantic. Flirt sets no GainRomancePercentage here, unlike
	/// the compliments below.
	/// </summary>
	public static readonly ActionType Flirt = ActionType.Register(TalkAction.CreateRomantic("Flirt", p => 12.5f, new()
	{
		FriendshipGain = a => 500,
		TalkMinutes = 5,
		GoBadlyChance = a => 0.1f,
		EmoteCategory = EmoteCategory.Flirty,
		SpeakStyle = SpeakStyle.Childish | SpeakStyle.Excited | SpeakStyle.Happy,
	}));
	/// <summary>
	/// This gains 0.1 romance per success.
	/// </summary>
	public static readonly ActionType ComplimentLooks = ActionType.Register(TalkAction.CreateRomantic("ComplimentLooks", p => 12.5f, new()
	{
		FriendshipGain = a => 1500,
		GainRomancePercentage = a => 0.1f,
		TalkMinutes = 10,
		GoBadlyChance = a => 0.2f,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Flirty,
		SpeakStyle = SpeakStyle.Childish | SpeakStyle.Excited | SpeakStyle.Happy,
	}));
	/// <summary>
	/// Requires Frisky and CanBeSexual. The bad-outcome chance comes from GetAsexualPartnerChance
	/// instead of a constant.
	/// </summary>
	public static readonly ActionType MakeRisqueRemark = ActionType.Register(TalkAction.CreateRomantic("MakeRisqueRemark", p => 12.5f, new()
	{
		FriendshipGain = a => 1500,
		GainRomancePercentage = a => 0.1f,
		TalkMinutes = 5,
		EmoteCategory = EmoteCategory.Flirty,
		SpeakStyle = SpeakStyle.Childish | SpeakStyle.Excited | SpeakStyle.Happy,
		GoBadlyChance = ActionType.GetAsexualPartnerChance,
		CanExecute = CanBeSexual,
		RequiredEmotion = EmotionType.Frisky
	}));
	/// <summary>
	/// This needs charisma level 3.
	/// </summary>
	public static readonly ActionType BeEnticing = ActionType.Register(TalkAction.CreateRomantic("BeEnticing", p => 12.5f, new()
	{
		FriendshipGain = a => 2500,
		GainRomancePercentage = a => 0.1f,
		TalkMinutes = 5,
		GoBadlyChance = a => 0.25f,
		EmoteCategory = EmoteCategory.Flirty,
		SpeakStyle = SpeakStyle.Affirmative | SpeakStyle.Childish | SpeakStyle.Excited | SpeakStyle.Happy,
		RequiredSkill = (SkillType.Charisma, 3)
	}));
	/// <summary>
	/// This needs charisma level 5 and gains only 0.05 romance.
	/// </summary>
	public static readonly ActionType CasualCompliment = ActionType.Register(TalkAction.CreateRomantic("CasualCompliment", p => 12.5f, new()
	{
		FriendshipGain = a => 1000,
		GainRomancePercentage = a => 0.05f,
		TalkMinutes = 5,
		GoBadlyChance = a => 0.15f,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Flirty,
		SpeakStyle = SpeakStyle.Confident | SpeakStyle.Happy | SpeakStyle.Thinking,
		RequiredSkill = (SkillType.Charisma, 5)
	}));
	/// <summary>
	/// This needs writing level 3.
	/// </summary>
	public static readonly ActionType ReciteLovePoem = ActionType.Register(TalkAction.CreateRomantic("ReciteLovePoem", p => 9.5f, new()
	{
		FriendshipGain = a => 1000,
		GainRomancePercentage = a => 0.1f,
		TalkMinutes = 10,
		GoBadlyChance = a => 0.2f,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel | EmoteCategory.Flirty,
		SpeakStyle = SpeakStyle.Confident | SpeakStyle.Excited | SpeakStyle.Happy,
		RequiredSkill = (SkillType.Writing, 3)
	}));
	/// <summary>
	/// This needs writing level 6 and gains 0.15 romance, the most among the compliments.
	/// </summary>
	public static readonly ActionType DeepCompliment = ActionType.Register(TalkAction.CreateRomantic("DeepCompliment", p => 9.5f, new()
	{
		FriendshipGain = a => 2500,
		GainRomancePercentage = a => 0.15f,
		TalkMinutes = 10,
		GoBadlyChance = a => 0.1f,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Flirty,
		SpeakStyle = SpeakStyle.Confident | SpeakStyle.Excited | SpeakStyle.Happy,
		RequiredSkill = (SkillType.Writing, 6)
	}));
	/// <summary>
	/// This also grants humor skill and restores entertainment, needs humor level 3, and
	/// IsNotEmbarrassed must pass.
	/// </summary>
	public static readonly ActionType FlirtyJoke = ActionType.Register(TalkAction.CreateRomantic("FlirtyJoke", p => 9.5f, new()
	{
		FriendshipGain = a => 1500,
		GainRomancePercentage = a => 0.1f,
		TalkMinutes = 5,
		GoBadlyChance = a => 0.45f,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Flirty,
		SpeakStyle = SpeakStyle.Childish | SpeakStyle.Confident | SpeakStyle.Happy,
		GainedSkill = (SkillType.Humor, 8000),
		RestoredNeed = (NeedType.Entertainment, 3),
		RequiredSkill = (SkillType.Humor, 3),
		CanExecute = ActionType.IsNotEmbarrassed
	}));
	/// <summary>
	/// CanAskToDate gates it, and OnStartedDating runs on success.
	/// </summary>
	public static readonly ActionType StartDating = ActionType.Register(TalkAction.CreateRomantic("StartDating", p => 12.5f, new()
	{
		FriendshipGain = a => 2500,
		GoBadlyChance = a => 0.5f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Flirty,
		SpeakStyle = SpeakStyle.Childish | SpeakStyle.Excited | SpeakStyle.Happy,
		CanExecute = ActionType.CanAskToDate,
		OnSuccess = ActionType.OnStartedDating
	}));

	/// <summary>
	/// The weight is (1 - entertainment) * 15 + (1 - social) * 15. Entertainment at 0.4 and social
	/// at 0.6 give 9 + 6 = 15.
	/// </summary>
	public static readonly ActionType FoolAround = ActionType.Register(new ActionType.TypeSettings("Romantic/FoolAround", ObjectCategory.People, typeof(FoolAroundAction))
	{
		CanExecute = ActionType.CanGoToBedTogether,
		Ai = { CanDoRandomly = true, PassivePriority = p => (1 - p.GetNeedPercentage(NeedType.Entertainment)) * 15 + (1 - p.GetNeedPercentage(NeedType.Social)) * 15, SolvedNeeds = new[] { NeedType.Social, NeedType.Entertainment } }
	});
	/// <summary>
	/// CanKiss gates it. The weight comes from GetRomanticWeight, and GetKissDisplayName supplies
	/// the name.
	/// </summary>
	public static readonly ActionType Kiss = ActionType.Register(new ActionType.TypeSettings("Romantic/Kiss", ObjectCategory.People, typeof(KissAction))
	{
		CanExecute = ActionType.CanKiss,
		Ai = { CanDoRandomly = true, SolvedNeeds = new[] { NeedType.Social }, PassivePriority = ActionType.GetRomanticWeight },
		GetDisplayName = ActionType.GetKissDisplayName
	});

	/// <summary>
	/// GainRomancePercentage is -0.7, the largest romance loss here. The `with` copy replaces the
	/// display name.
	/// </summary>
	public static readonly ActionType AdmitToBeingRomanticWithSomeoneElse = ActionType.Register(TalkAction.Create("Romantic/AdmitToBeingRomanticWithSomeoneElse", p => 7, new()
	{
		FriendshipGain = a => 2500,
		TalkMinutes = 15,
		GoBadlyChance = a => 0.6f,
		GainRomancePercentage = a => -0.7f,
		EmoteCategory = EmoteCategory.Travel | EmoteCategory.Negative | EmoteCategory.Flirty,
		SpeakStyle = SpeakStyle.Neutral | SpeakStyle.Questioning | SpeakStyle.Sad | SpeakStyle.Scared,
		PartnerSpeakStyle = SpeakStyle.Angry | SpeakStyle.Sad | SpeakStyle.Shocked | SpeakStyle.Thinking,
		CanExecute = ActionType.CanAdmitCheating,
		OnSuccess = ActionType.AdmitCheating
	}) with { GetDisplayName = ActionType.GetAdmitCheatingDisplayName });
	/// <summary>
	/// Romance drops by 0.5, and OnBrokeUp runs on success.
	/// </summary>
	public static readonly ActionType BreakUp = ActionType.Register(TalkAction.Create("Romantic/BreakUp", (Func<Person, float>)(p => 5), new()
	{
		FriendshipGain = a => 500,
		GainRomancePercentage = a => -0.5f,
		GoBadlyChance = a => 0.5f,
		TalkMinutes = 10,
		EmoteCategory = EmoteCategory.Negative,
		SpeakStyle = SpeakStyle.Angry | SpeakStyle.Childish | SpeakStyle.Confident,
		PartnerSpeakStyle = SpeakStyle.Annoyed | SpeakStyle.Confused | SpeakStyle.Sad | SpeakStyle.Shocked,
		CanExecute = ActionType.CanBreakUp,
		OnSuccess = ActionType.OnBrokeUp,
		RequiredAges = AgeGroup.Adult
	}));

	/// <summary>
	/// The `with` copy only swaps in a display-name function.
	/// </summary>
	public static readonly ActionType ToggleTryingForBaby = ActionType.Register(TalkAction.CreateRomantic("ToggleTryingForBaby", (Func<Person, float>)(p => 4), new()
	{
		FriendshipGain = a => 1000,
		GainRomancePercentage = a => 0.25f,
		TalkMinutes = 10,
		GoBadlyChance = a => 0.25f,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel | EmoteCategory.Flirty,
		SpeakStyle = SpeakStyle.Excited | SpeakStyle.Happy | SpeakStyle.Questioning,
		CanExecute = ActionType.CanToggleTryingForBaby,
		OnSuccess = ActionType.OnToggledTryingForBaby
	}) with
	{
		GetDisplayName = ActionType.GetTryingForBabyDisplayName
	});

	/// <summary>
	/// Baby talks have a flat priority of 9.5.
	/// </summary>
	public static readonly ActionType Babble = ActionType.Register(TalkAction.Create("Babble", p => 9.5f, new()
	{
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 10,
		FriendshipGain = a => 1000,
		EmoteCategory = EmoteCategory.General,
		SpeakStyle = SpeakStyle.Happy | SpeakStyle.Neutral,
		PartnerSpeakStyle = SpeakStyle.Confused | SpeakStyle.Excited | SpeakStyle.Happy | SpeakStyle.Neutral | SpeakStyle.Questioning,
		RequiredAges = AgeGroup.Baby
	}));

	/// <summary>
	/// FriendshipGain is 0, and the baby must be Sad.
	/// </summary>
	public static readonly ActionType CryAt = ActionType.Register(TalkAction.Create("CryAt", p => 9.5f, new()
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
	/// <summary>
	/// Babies ask non-babies, and communication level 1 is required.
	/// </summary>
	public static readonly ActionType AskWhy = ActionType.Register(TalkAction.Create("AskWhy", p => 9.5f, new()
	{
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 5,
		FriendshipGain = a => 1000,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Confused | SpeakStyle.Excited | SpeakStyle.Happy,
		RequiredAges = AgeGroup.Baby,
		RequiredPartnerAges = ~AgeGroup.Baby,
		RequiredSkill = (SkillType.Communication, 1)
	}));
	/// <summary>
	/// This needs communication level 2.
	/// </summary>
	public static readonly ActionType AskHow = ActionType.Register(TalkAction.Create("AskHow", p => 9.5f, new()
	{
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 10,
		FriendshipGain = a => 2000,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Confused | SpeakStyle.Excited | SpeakStyle.Happy,
		RequiredAges = AgeGroup.Baby,
		RequiredPartnerAges = ~AgeGroup.Baby,
		RequiredSkill = (SkillType.Communication, 2)
	}));
	/// <summary>
	/// This needs communication level 3.
	/// </summary>
	public static readonly ActionType TalkAboutPlaying = ActionType.Register(TalkAction.Create("TalkAboutPlaying", p => 9.5f, new()
	{
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 10,
		FriendshipGain = a => 1500,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Affirmative | SpeakStyle.Excited | SpeakStyle.Happy,
		RequiredAges = AgeGroup.Baby,
		RequiredSkill = (SkillType.Communication, 3)
	}));
	/// <summary>
	/// Babies speak to adults only, and communication level 2 is required.
	/// </summary>
	public static readonly ActionType YoureSoTall = ActionType.Register(TalkAction.Create("YoureSoTall", p => 9.5f, new()
	{
		GoBadlyChance = a => 0.15f,
		TalkMinutes = 5,
		FriendshipGain = a => 1000,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Confused | SpeakStyle.Excited | SpeakStyle.Happy,
		RequiredAges = AgeGroup.Baby,
		RequiredPartnerAges = AgeGroup.Adult,
		RequiredSkill = (SkillType.Communication, 2),
	}));

	/// <summary>
	/// The helper must be a parent or guardian of the baby.
	/// </summary>
	public static readonly ActionType[] HelpBabyBook = HelpAction.CreateActions("HelpBabyBook", ObjectCategory.Bookshelf | ObjectCategory.SmallObject, typeof(ReadBabyBookAction.Help), (i, _) => i.Person.Age == AgeGroup.Baby ? CanExecuteResult.Valid : CanExecuteResult.Hidden, ActionType.IsParentOrGuardian, new ActionType.AiSettings
	{
		SolvedNeeds = new[] { NeedType.Entertainment },
		PassivePriority = p => 5,
		CanDoRandomly = true
	}).Select(ActionType.Register).ToArray();

	/// <summary>
	/// The recipient check is CanPracticePotty. The weight is 70 while the toilet percentage is at
	/// or below 0.5, and 0 above it.
	/// </summary>
	public static readonly ActionType[] HelpPotty = HelpAction.CreateActions("HelpPotty", ObjectCategory.Potty, typeof(PottyAction.Help), ActionType.CanPracticePotty, ActionType.IsParentOrGuardian, new ActionType.AiSettings
	{
		SolvedNeeds = new[] { NeedType.Toilet },
		PassivePriority = p => p.GetNeedPercentage(NeedType.Toilet) <= 0.5f ? 70 : 0,
	}).Select(ActionType.Register).ToArray();

	/// <summary>
	/// Each CreateAskOffer call yields both the asking and the offering variant, and every one of
	/// them is registered.
	/// </summary>
	public static readonly ActionType[] ChangeDiaper = SocialAction.CreateAskOffer("ChangeDiaper", ObjectCategory.ChangingStation, typeof(ChangeDiaperAction), (i, _) => i.Person.DiaperDirty ? CanExecuteResult.Valid : CanExecuteResult.Hidden, ActionType.IsParentOrGuardian, askAi: new ActionType.AiSettings { PassivePriority = p => p.DiaperDirty ? 10 : 0, CanDoRandomly = true, SolvedNeeds = new[] { NeedType.Hygiene } }, offerAi: new ActionType.AiSettings { PassivePriority = p => 5, CanDoRandomly = true }).Select(ActionType.Register).ToArray();
	/// <summary>
	/// The ask AI is weighted 10 while hygiene is at or below 0.5. No offer AI is given.
	/// </summary>
	public static readonly ActionType[] CleanUpBaby = SocialAction.CreateAskOffer("CleanUpBaby", ObjectCategory.Sink, typeof(CleanUpBabyAction), (i, _) => i.Person.GetNeedPercentage(NeedType.Hygiene) <= NeedType.Hygiene.SolvePercentage ? CanExecuteResult.Valid : CanExecuteResult.Hidden, ActionType.IsParentOrGuardian, askAi: new ActionType.AiSettings { PassivePriority = p => p.GetNeedPercentage(NeedType.Hygiene) <= 0.5f ? 10 : 0, SolvedNeeds = new[] { NeedType.Hygiene } }, offerAi: null).Select(ActionType.Register).ToArray();
	/// <summary>
	/// Only a parent or guardian may bathe the baby.
	/// </summary>
	public static readonly ActionType[] BatheBaby = SocialAction.CreateAskOffer("BatheBaby", ObjectCategory.BabyBathtub, typeof(BatheBabyAction), (i, _) => i.Person.GetNeedPercentage(NeedType.Hygiene) <= NeedType.Hygiene.SolvePercentage ? CanExecuteResult.Valid : CanExecuteResult.Hidden, ActionType.IsParentOrGuardian, askAi: new ActionType.AiSettings { PassivePriority = p => p.GetNeedPercentage(NeedType.Hygiene) <= 0.5f ? 10 : 0, SolvedNeeds = new[] { NeedType.Hygiene } }, offerAi: null).Select(ActionType.Register).ToArray();
	/// <summary>
	/// Asking to be put in the crib weighs 7.5 from 20:00 until before 6:00 and 2 during the day.
	/// </summary>
	public static readonly ActionType[] PutInCrib = SocialAction.CreateAskOffer("PutInCrib", ObjectCategory.Crib, typeof(PutInCribAction), (i, _) => i.Person.GetNeedPercentage(NeedType.Energy) <= NeedType.Energy.SolvePercentage ? CanExecuteResult.Valid : CanExecuteResult.Hidden, ActionType.IsParentOrGuardian, askAi: new ActionType.AiSettings { SolvedNeeds = new[] { NeedType.Energy }, PassivePriority = p => p.Map.Time.Hours is >= 20 or < 6 ? 7.5f : 2 }, offerAi: null).Select(ActionType.Register).ToArray();
	/// <summary>
	/// The arguments are free people filtered to adults, and each non-adult is Hidden. With none
	/// left, the result is "NoOneAroundToHelp".
	/// </summary>
	public static readonly ActionType AskToTakeOutOfCrib = ActionType.Register(new ActionType.TypeSettings("AskToTakeOutOfCrib", ObjectCategory.Crib, typeof(AskToTakeOutOfCribAction))
	{
		CanExecute = ActionType.CanAskToTakeOutOfCrib,
		PossibleArguments = (i, a) => ActionArgument.FreePeople(i, a, kv => kv.person.Age == AgeGroup.Adult ? CanExecuteResult.Valid : CanExecuteResult.Hidden),
		Ai = { CanDoAtAnyPoint = true, PassivePriority = p => 2 },
		NoValidArgumentsResult = new("NoOneAroundToHelp", CanExecuteResult.ResultType.Invalid),
		RequiredAges = AgeGroup.Baby
	});

	/// <summary>
	/// This is the baby version of AskToCook. The partner must be related as Child by Genealogy or
	/// share the household, and must not be working. When that combined test fails for either
	/// reason, the result is "BusyWorking". With no partner chosen yet, the check passes.
	/// </summary>
	public static readonly ActionType AskFood = ActionType.Register(TalkAction.Create("AskFood", p => p.GetNeedPercentage(NeedType.Hunger) <= 0.5f ? p.GetNeedPercentage(NeedType.Hunger) * 2.5f : 0.01f, new TalkAction.TalkSettings
	{
		FriendshipGain = a => 500,
		TalkMinutes = 5f,
		GoBadlyChance = a => 0.25f,
		EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
		SpeakStyle = SpeakStyle.Annoyed | SpeakStyle.Confused | SpeakStyle.Questioning,
		PartnerSpeakStyle = SpeakStyle.Affirmative | SpeakStyle.Annoyed | SpeakStyle.Happy,
		RestoredNeed = (NeedType.Hunger, 0),
		RequiredAges = AgeGroup.Baby,
		RequiredPartnerAges = AgeGroup.Adult,
		CanDoRandomly = false,
		OnSuccess = (a, _) => a.Person.AddMemory<Memory>(MemoryType.AskedForFood, a.Info),
		CanExecute = (i, _) => ActionType.Partner(i) is not { } p2 || (ActionType.Genealogy(i) == GenealogyType.Child || i.Person.HasHouseholdMember(p2)) && !p2.CurrentActions.Any(c => c is WorkAction) ? CanExecuteResult.Valid : new CanExecuteResult("BusyWorking", CanExecuteResult.ResultType.Invalid)
	}));


	/// <summary>
	/// The helper must be an adult who is a parent of the baby or lives in its household. Before a
	/// baby is chosen, only the age is checked.
	/// </summary>
	private static CanExecuteResult IsParentOrGuardian(ActionInfo i, bool automatic)
	{
		// A non-adult gets Hidden rather than a named reason. The automatic flag is not read.
		if (i.Person.Age != AgeGroup.Adult)
			return CanExecuteResult.Hidden;
		// The baby is whoever Partner resolves for this info; it can be null before a target is
		// picked.
		var baby = ActionType.Partner(i);
		// A failed relationship test returns the named Invalid "ChildInvalidRelationship" rather
		// than Hidden. An adult outsider can therefore be told why they may not help instead of
		// losing the entry.
		return baby == null || ActionType.Genealogy(i) == GenealogyType.Parent || i.Person.HasHouseholdMember(baby) ? CanExecuteResult.Valid : new CanExecuteResult("ChildInvalidRelationship", CanExecuteResult.ResultType.Invalid);
	}
}
