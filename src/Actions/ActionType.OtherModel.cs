/*
 * Registers action types as static members of the partial ActionType class. Each is built from a
 * TypeSettings object that names the action, the object category or furniture type it targets, and
 * the action class to run. Static initializers in one file run in textual order, so entries that
 * copy delegates from an earlier field, and the WatchTvChannels array that registers during
 * initialization, depend on where they sit. Each entry's delegates receive an info i and a bool a.
 * User checks return Valid, Hidden or a named Invalid result. Argument retrievers build choice
 * lists, and Ai or BasePriority lambdas score the action for a person.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using MLEM.Data.Json;
using MLEM.Extensions;
using Newtonsoft.Json;
using TinyLife.Emotions;
using TinyLife.Goals;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Actions
{
    [JsonConverter(typeof(StaticJsonConverter<ActionType>), typeof(ActionType), "PrivateTypes")]
    public partial class ActionType : IEmotionSource
    {
        /// <summary>
        /// Passive priority is a flat 50. The check accepts a bookshelf-category object or the
        /// single Book furniture type, and hides the action for anything else. Otherwise the result
        /// comes from IsEmptyHandedOrHoldingActionObject.
        /// </summary>
        public static ActionType ReadBook { get; } = Register(new TypeSettings("ReadBook", ObjectCategory.Bookshelf, typeof(ReadBookAction))
            {
                Ai = { SolvedNeeds = new[] { NeedType.Entertainment }, PassivePriority = _ => 50 },
                AdditionalUserCheck = (i, a) => i.GetActionObject<Furniture>(true) is { } bookshelf && (bookshelf.Type.HasCategory(ObjectCategory.Bookshelf) || bookshelf.Type == FurnitureType.Book) ? IsEmptyHandedOrHoldingActionObject(i, a) : CanExecuteResult.Hidden
            });

        /// <summary>
        /// Mirrors ReadBook, but accepts StudyBook instead of Book and sets no PassivePriority.
        /// </summary>
        public static ActionType StudyBook { get; } = Register(new TypeSettings("StudyBook", ObjectCategory.Bookshelf, typeof(ReadBookStudyAction))
            {
                Ai = { SolvedNeeds = new[] { NeedType.Entertainment } },
                AdditionalUserCheck = (i, a) => i.GetActionObject<Furniture>(true) is { } bookshelf && (bookshelf.Type.HasCategory(ObjectCategory.Bookshelf) || bookshelf.Type == FurnitureType.StudyBook) ? IsEmptyHandedOrHoldingActionObject(i, a) : CanExecuteResult.Hidden
            });

        /// <summary>
        /// No object category is given, so applicability comes entirely from the user check. The
        /// pair predicate looks up the second item's type in PutAwayAction.Items. When found, it
        /// asks that delegate whether the person may put the first item's type there. The
        /// single-item predicate only requires the type to be a key, and the last argument supplies
        /// the NoPutAwayDestination Invalid result.
        /// </summary>
        public static ActionType PutAway { get; } = Register(new TypeSettings("PutAway", typeof(PutAwayAction))
            {
                Ai = { PassivePriority = _ => 50 },
                AdditionalUserCheck = (i, a) => CanPickUpOrIsHoldingForTarget(i,
                    ((Furniture, Furniture) kv) => PutAwayAction.Items.TryGetValue(kv.Item2.Type, out var canPutAway) && canPutAway(i.Person, kv.Item1.Type),
                    f => PutAwayAction.Items.ContainsKey(f.Type),
                    new CanExecuteResult("NoPutAwayDestination", CanExecuteResult.ResultType.Invalid))
            });

        /// <summary>
        /// Priority scales with the humor skill modifier: a modifier of 1.5 gives 75, and 0 gives
        /// 0. The action is blocked while uncomfortable or sad.
        /// </summary>
        public static ActionType Watch80sShow { get; } = Register(new TypeSettings("Tv80sShow", ObjectCategory.Television, typeof(TvAction80sShow))
            {
                AdditionalUserCheck = (i, a) => IsNotEmotional(i, EmotionType.Uncomfortable, EmotionType.Sad),
                Ai = { SolvedNeeds = new[] { NeedType.Entertainment }, PassivePriority = p => GetSkillPriorityMod(p, SkillType.Humor) * 50 }
            });

        /// <summary>
        /// Visible only while at least one job has DaysOnVacation of zero or less and its type
        /// reports it is time to work at the map's current time; otherwise it is hidden.
        /// </summary>
        public static ActionType GoToWork { get; } = Register(new TypeSettings("GoToWork", typeof(GoToWorkAction))
            {
                AdditionalUserCheck = (i, a) => i.Person.Jobs.Any(j => j.DaysOnVacation <= 0 && j.Type.IsTimeToWork(i.GoalMap.Time)) ? CanExecuteResult.Valid : CanExecuteResult.Hidden
            });

        /// <summary>
        /// Priority is fixed at 10000. A missing newspaper makes the null-to-false comparison fail,
        /// so it also yields NewspaperTooOld. The description key comes from the first job after
        /// sorting by whether it is due now, descending, so a due job wins. With no jobs,
        /// FirstOrDefault gives null and the plain Work key is used.
        /// </summary>
        public static ActionType Newspaper { get; } = Register(new TypeSettings("Newspaper", ObjectCategory.Newspaper, typeof(NewspaperAction))
            {
                Ai = { SolvedNeeds = new[] { NeedType.Entertainment }, PassivePriority = p => 10000 },
                AdditionalUserCheck = (i, a) => i.GetActionObject<Newspaper>(true)?.IsExpired == false ? CanExecuteResult.Valid : new CanExecuteResult("NewspaperTooOld", CanExecuteResult.ResultType.Invalid),
                TranslateDescFunc = (s, info) => Localization.Get(LnCategory.Actions, (info.Person.Jobs.OrderByDescending(j => j.DaysOnVacation <= 0 && j.Type.IsTimeToWork(info.GoalMap.Time)).Select(j => j.Type.GetLocalizationKey("Work")).FirstOrDefault() ?? "Work"))
            });

        /// <summary>
        /// Needs a job not on vacation that still has vacation days; with VacationDaysAvailable at
        /// 0 the option is hidden rather than invalid. Otherwise the desk-object check decides.
        /// </summary>
        public static ActionType WorkVacation { get; } = Register(new TypeSettings("WorkVacation", ObjectCategory.DeskObject, typeof(WorkVacationAction))
            {
                AdditionalUserCheck = (i, a) => i.Person.Jobs.Any(j => j.DaysOnVacation <= 0 && j.VacationDaysAvailable > 0) ? CanWorkAtDeskObject(i, a) : CanExecuteResult.Hidden
            });

        /// <summary>
        /// Requires any job not on vacation plus TakeParentalLeaveAction.CanTake for the person
        /// before falling through to the desk-object check.
        /// </summary>
        public static ActionType WorkParentalLeave { get; } = Register(new TypeSettings("WorkParentalLeave", ObjectCategory.DeskObject, typeof(WorkParentalLeaveAction))
            {
                AdditionalUserCheck = (i, a) => i.Person.Jobs.Any(j => j.DaysOnVacation <= 0) && TakeParentalLeaveAction.CanTake(i.Person) ? CanWorkAtDeskObject(i, a) : CanExecuteResult.Hidden
            });

        /// <summary>
        /// Only jobs whose type CanQuitOrBeFired make this visible. The desk check is then combined
        /// with not being uncomfortable.
        /// </summary>
        public static ActionType LookForNewJob { get; } = Register(new TypeSettings("LookForNewJob", ObjectCategory.DeskObject, typeof(LookForNewJobAction))
            {
                AdditionalUserCheck = (i, a) => i.Person.Jobs.Any(j => j.Type.CanQuitOrBeFired) ? CanWorkAtDeskObject(i, a).BothValid(IsNotEmotional(i, EmotionType.Uncomfortable)) : CanExecuteResult.Hidden
            });

        /// <summary>
        /// Passive priority drops from 250 to 5 for lazy people.
        /// </summary>
        public static ActionType WashPuddle { get; } = Register(new TypeSettings("WashPuddle", FurnitureType.Puddle, typeof(WashPuddleAction))
            {
                AdditionalUserCheck = (i, a) =>
                {
                    // A null object fails the type comparison below, which hides the action.
                    var puddle = i.GetActionObject<Furniture>(true);
                    // The null-conditional comparison is true for a null puddle as well as for
                    // other furniture.
                    if (puddle?.Type != FurnitureType.Puddle)
                        return CanExecuteResult.Hidden;
                    // A puddle outside any room on a tile flagged Natural cannot be washed. The
                    // tile is looked up at the puddle position as a point on its floored floor
                    // level. Puddles inside rooms skip this lookup, and a missing tile makes the
                    // comparison false, so the check passes.
                    if (puddle.CurrentRoom == null && i.GoalMap.GetTile(puddle.Position.ToPoint(), puddle.Floor.Floor())?.Categories.HasFlag(Tile.Category.Natural) == true)
                        return new CanExecuteResult("PuddleNaturalGround", CanExecuteResult.ResultType.Invalid);
                    return IsEmptyHanded(i, a);
                },
                Ai = { PassivePriority = p => p.HasPersonality(PersonalityType.Lazy) ? 5 : 250 }
            });

        /// <summary>
        /// Priority is the programming skill modifier times 100. The desk check and not being
        /// uncomfortable or sad must both hold.
        /// </summary>
        public static ActionType PlayPuzzle { get; } = Register(new TypeSettings("PlayPuzzle", ObjectCategory.Puzzle, typeof(PlayPuzzleAction))
            {
                AdditionalUserCheck = (i, a) => CanWorkAtDeskObject(i, a).BothValid(IsNotEmotional(i, EmotionType.Uncomfortable, EmotionType.Sad)),
                Ai = { PassivePriority = p => GetSkillPriorityMod(p, SkillType.Programming) * 100 }
            });

        /// <summary>
        /// Uses the same gate as HangOut, MakeMoney and Chat: the desk-object check combined with
        /// not being uncomfortable or sad.
        /// </summary>
        public static ActionType PlayComputer { get; } = Register(new TypeSettings("PlayComputer", ObjectCategory.Computer, typeof(PlayComputerAction))
            {
                AdditionalUserCheck = (i, a) => CanWorkAtDeskObject(i, a).BothValid(IsNotEmotional(i, EmotionType.Uncomfortable, EmotionType.Sad))
            });

        public static ActionType HangOut { get; } = Register(new TypeSettings("HangOut", ObjectCategory.Laptop, typeof(HangOutAction))
            {
                AdditionalUserCheck = (i, a) => CanWorkAtDeskObject(i, a).BothValid(IsNotEmotional(i, EmotionType.Uncomfortable, EmotionType.Sad))
            });

        /// <summary>
        /// Lists two categories, so both computers and laptops offer it.
        /// </summary>
        public static ActionType MakeMoney { get; } = Register(new TypeSettings("MakeMoney", new[] { ObjectCategory.Computer, ObjectCategory.Laptop }, typeof(MakeMoneyAction))
            {
                AdditionalUserCheck = (i, a) => CanWorkAtDeskObject(i, a).BothValid(IsNotEmotional(i, EmotionType.Uncomfortable, EmotionType.Sad))
            });

        public static ActionType RunApp { get; } = Register(new TypeSettings("RunApp", new[] { ObjectCategory.Computer, ObjectCategory.Laptop }, typeof(RunAppAction))
            {
                // Arguments are App projects that are completed, not archived, and have a DailyPay
                // of zero or less. The check additionally rules out embarrassment.
                Args = (i, a) => Project.GetPossibleArguments(i, "App", p => p.Completed && !p.Archived && p.DailyPay <= 0),
                AdditionalUserCheck = (i, a) => CanWorkAtDeskObject(i, a).BothValid(IsNotEmotional(i, EmotionType.Uncomfortable, EmotionType.Sad, EmotionType.Embarrassed))
            });

        /// <summary>
        /// Unlike MakeMoney and RunApp, Chat lists only the Computer category, so laptops do not
        /// offer it.
        /// </summary>
        public static ActionType Chat { get; } = Register(new TypeSettings("Chat", ObjectCategory.Computer, typeof(ChatAction))
            {
                AdditionalUserCheck = (i, a) => CanWorkAtDeskObject(i, a).BothValid(IsNotEmotional(i, EmotionType.Uncomfortable, EmotionType.Sad))
            });

        /// <summary>
        /// Builds and registers a WatchTvAction variant for one channel. The id is WatchTv followed
        /// by the enum name, for example WatchTvHockeyGame. ConstructorArguments appends the
        /// channel after the type and info, so the action instance receives it.
        /// </summary>
        private static ActionType WatchTvChannel(WatchTvAction.Channel channel)
        {
            // The variant may be done randomly and needs no free action spot. HockeyGame and the
            // two radio features are limited to young adults and adults; every other channel
            // allows all ages.
            var settings = new TypeSettings($"WatchTv{channel}", ObjectCategory.Television, typeof(WatchTvAction))
            {
                ConstructorArguments = (type, info) => new object[]
                {
                    type,
                    info,
                    channel
                },
                Ai =
                {
                    SolvedNeeds = new[] { NeedType.Entertainment },
                    PassivePriority = _ => 25,
                    CanDoRandomly = true,
                    NeedsFreeActionSpot = false
                },
                RequiredAges = channel is WatchTvAction.Channel.HockeyGame or WatchTvAction.Channel.RadioFeatureUnderwaterCity or WatchTvAction.Channel.RadioFeatureHouseFire ? AgeGroup.YoungAdult | AgeGroup.Adult : AgeGroup.All
            };
            // Registration happens here rather than in the caller, so evaluating the array below
            // is what registers the variants.
            return Register(settings);
        }

        /// <summary>
        /// The generic entry passes no channel argument. Lazy people score 50 and others 200.
        /// </summary>
        public static ActionType WatchTv { get; } = Register(new TypeSettings("WatchTv", ObjectCategory.Television, typeof(WatchTvAction))
            {
                Ai =
                {
                    SolvedNeeds = new[] { NeedType.Entertainment },
                    PassivePriority = p => p.HasPersonality(PersonalityType.Lazy) ? 50 : 200
                }
            });

        /// <summary>
        /// Initializing this field calls WatchTvChannel five times, registering five channel
        /// variants during static construction. Removing an entry removes that variant's
        /// registration.
        /// </summary>
        private static readonly ActionType[] WatchTvChannels =
        {
            WatchTvChannel(WatchTvAction.Channel.FakeInfomercial),
            WatchTvChannel(WatchTvAction.Channel.FakeUnderwaterCity),
            WatchTvChannel(WatchTvAction.Channel.HockeyGame),
            WatchTvChannel(WatchTvAction.Channel.RadioFeatureUnderwaterCity),
            WatchTvChannel(WatchTvAction.Channel.RadioFeatureHouseFire)
        };

        /// <summary>
        /// Visible only for a broken BreakableFurniture. When a is true, a person with the
        /// RepairFail modifier is hidden too. Then CanDoImportantAction and IsEmptyHanded run
        /// through CanExecuteAll. IgnoreObjectConditions skips the condition whose fifth tuple item
        /// is ObjectBroken, because a broken object is the precondition here.
        /// </summary>
        public static ActionType Repair { get; } = Register(new TypeSettings("Repair", ObjectCategory.BreakableFurniture, typeof(RepairAction))
            {
                AdditionalUserCheck = (i, a) => i.GetActionObject<BreakableFurniture>(true) is { Broken: true } && (!a || !i.Person.HasEmotionModifier(EmotionModifier.RepairFail)) ? CanExecuteAll(i, a, CanDoImportantAction, IsEmptyHanded) : CanExecuteResult.Hidden,
                IgnoreObjectConditions = t => t.Item5 == CanExecuteResult.ObjectBroken
            });

        /// <summary>
        /// Passive priority is 500 times (number of needs below 50% plus 0.5): zero low needs give
        /// 250, and two give 1250. The name inserts the bill total formatted as currency, or ???
        /// when info, household or bill is missing.
        /// </summary>
        public static ActionType PayBills { get; } = Register(new TypeSettings("PayBills", ObjectCategory.Mailbox, typeof(PayBillsAction))
        {
            AdditionalUserCheck = (i, a) =>
            {
                // Only the first unopened BillsMail counts. A person without a household yields
                // null, which hides the action.
                var bills = i.Person.Household?.UnopenedMail.OfType<BillsMail>().FirstOrDefault();
                if (bills == null)
                    return CanExecuteResult.Hidden;
                // The negated comparison lets only money at or above the total pass; for example,
                // 80 money against a 100 total returns NotEnoughMoney.
                if (!(i.Person.Money >= bills.Total))
                    return CanExecuteResult.NotEnoughMoney;
                return CanExecuteAll(i, a, IsEmptyHanded, CanDoImportantAction);
            },
            Ai =
            {
                PassivePriority = p => 500 * (p.Needs.Values.Count(n => n.Percentage < 0.5f) + 0.5f)
            },
            NameFunc = (s, i) => string.Format(s, (i?.Person.Household?.UnopenedMail.OfType<BillsMail>().FirstOrDefault())?.Total.ToString("C") ?? "???")
        });

        /// <summary>
        /// Shares the desk check but blocks only on being uncomfortable, and lists just the
        /// Computer category.
        /// </summary>
        public static ActionType Work { get; } = Register(new TypeSettings("Work", ObjectCategory.Computer, typeof(WorkAction))
            {
                AdditionalUserCheck = (i, a) => CanWorkAtDeskObject(i, a).BothValid(IsNotEmotional(i, EmotionType.Uncomfortable))
            });

        public static ActionType WritePost { get; } = Register(new TypeSettings("WritePost", new[] { ObjectCategory.Computer, ObjectCategory.Laptop }, typeof(WritePostAction))
            {
                // Priority is the writing skill modifier times 100. The WritersBlock modifier
                // returns BlockedByWritersBlock before any desk check runs.
                Ai = { PassivePriority = p => GetSkillPriorityMod(p, SkillType.Writing) * 100 },
                AdditionalUserCheck = (i, a) => !i.Person.HasEmotionModifier(EmotionModifier.WritersBlock) ? CanWorkAtDeskObject(i, a).BothValid(IsNotEmotional(i, EmotionType.Uncomfortable)) : new CanExecuteResult("BlockedByWritersBlock", CanExecuteResult.ResultType.Invalid)
            });

        /// <summary>
        /// CanExecuteInAnyRoom is set. The action shows only on the person's home lot, and only
        /// when the wall-like object's opening is a SwingingDoor.
        /// </summary>
        public static ActionType RepairDoor { get; } = Register(new TypeSettings("RepairDoor", ObjectCategory.WallLike, typeof(RepairDoorAction))
            {
                CanExecuteInAnyRoom = true,
                AdditionalUserCheck = (i, a) => i.Lot == i.Person.HomeLot && i.GetActionObject<WallLike>(true)?.Opening is SwingingDoor ? CanExecuteResult.Valid : CanExecuteResult.Hidden
            });

        public static ActionType PlayLgbtFlag { get; } = Register(new TypeSettings("PlayLgbtFlag", FurnitureType.LgbtFlags, typeof(PlayLgbtFlagAction))
            {
                AdditionalUserCheck = (i, a) =>
                {
                    var f = i.GetActionObject<Furniture>(true);
                    // Membership of the object's type in the LgbtFlags group decides visibility,
                    // and the emotion check then applies.
                    return (FurnitureType.LgbtFlags.Contains(f?.Type) ? IsNotEmotional(i, EmotionType.Uncomfortable, EmotionType.Sad) : CanExecuteResult.Hidden);
                },
                Ai = { PassivePriority = p => 30 }
            });

        /// <summary>
        /// Defines no AdditionalUserCheck; priority is fixed at 60.
        /// </summary>
        public static ActionType OpenTab { get; } = Register(new TypeSettings("OpenTab", ObjectCategory.Computer, typeof(OpenTabAction))
            {
                Ai = { PassivePriority = p => 60 }
            });

        /// <summary>
        /// Passive priority is 500 while the person has the DarkRoom modifier and 0 otherwise.
        /// </summary>
        public static ActionType SwitchLight { get; } = Register(new TypeSettings("SwitchLight", ObjectCategory.LightFurniture, typeof(SwitchLightAction))
            {
                AdditionalUserCheck = (i, a) =>
                {
                    var light = i.GetActionObject<LightFurniture>(true);
                    // When a is true, only a disabled light keeps the action. The property pattern
                    // also fails for a null light, which hides it.
                    if (a && light is not { IsDisabled: true })
                        return CanExecuteResult.Hidden;
                    // A light outside any room is hidden; otherwise the empty-hand check decides.
                    return light?.CurrentRoom != null ? IsEmptyHanded(i, a) : CanExecuteResult.Hidden;
                },
                Ai = { PassivePriority = p => p.HasEmotionModifier(EmotionModifier.DarkRoom) ? 500 : 0 }
            });

        /// <summary>
        /// Priority is 50 from hour 8 through hour 23 inclusive and 5 otherwise; at 2:00 it scores
        /// 5.
        /// </summary>
        public static ActionType WatchAlien { get; } = Register(new TypeSettings("WatchAlien", ObjectCategory.RetroRadio, typeof(WatchAlienAction))
            {
                Ai = { PassivePriority = p => p.Map.Time.Hours is >= 8 and <= 23 ? 50 : 5 }
            });

        /// <summary>
        /// Food arguments use the Barbecue ingredient source. Lazy people score 5 and others 50.
        /// </summary>
        public static ActionType BarbeQue { get; } = Register(new TypeSettings("BarbeQue", FurnitureType.BarbeQue, typeof(BarbequeAction))
            {
                Args = (i, a) => FoodType.GetPossibleArguments(i.Person, 4, FoodType.IngredientSource.Barbecue, 1),
                Ai =
                {
                    SolvedNeeds = new[] { NeedType.Food },
                    PassivePriority = p => p.HasPersonality(PersonalityType.Lazy) ? 5 : 50
                }
            });

        /// <summary>
        /// Uses the trash-can target helper. Its single-object predicate delegates to
        /// CleanDishAction.ShouldClean with the CanBeThrownAway category and the bool a.
        /// </summary>
        public static ActionType CatPee { get; } = Register(new TypeSettings("CatPee", FurnitureType.TrashBin, typeof(CatPeeAction))
            {
                AdditionalUserCheck = (i, a) => CanPickUpOrIsHoldingForTarget(i, ObjectCategory.TrashCan, f => CleanDishAction.ShouldClean(f, a, ObjectCategory.CanBeThrownAway), new CanExecuteResult("NoTrashCanAround", CanExecuteResult.ResultType.Invalid))
            });

        /// <summary>
        /// Passes canBeDone: true to the target helper. The lambda given to BothValid then locates
        /// the scrappable furniture involved in the action.
        /// </summary>
        public static ActionType ScrapFurniture { get; } = Register(new TypeSettings("ScrapFurniture", ObjectCategory.TrashCan, typeof(ScrapFurnitureAction))
            {
                AdditionalUserCheck = (i, a) => CanPickUpOrIsHoldingForTarget(i, ObjectCategory.TrashCan, f => f.Type.HasCategory(ObjectCategory.CanBeScrapped), new CanExecuteResult("NoTrashCanAround", CanExecuteResult.ResultType.Invalid), canBeDone: true).BothValid(() =>
                {
                    var furniture = i.GetInvolvedObject<Furniture>(ObjectCategory.CanBeScrapped, true, true, null);
                    // NotYours needs all three conditions: another person created the item, it is
                    // off the person's home lot, and its lot is residential. The same item on a
                    // non-residential lot, or with a null CurrentLot, passes.
                    return furniture.Creator != i.Person && furniture.CurrentLot != i.Person.HomeLot && furniture.CurrentLot?.Type.IsResidential == true ? CanExecuteResult.NotYours : CanExecuteResult.Valid;
                })
            });

        /// <summary>
        /// Hidden unless the action object is dirty furniture. Lazy people score 30 and others 400.
        /// </summary>
        public static ActionType CleanFurniture { get; } = Register(new TypeSettings("CleanFurniture", ObjectCategory.Furniture, typeof(CleanFurnitureAction))
            {
                Ai = { PassivePriority = p => p.HasPersonality(PersonalityType.Lazy) ? 30 : 400 },
                AdditionalUserCheck = (i, a) => i.GetActionObject<Furniture>(true) is { Dirty: true } ? CanExecuteAll(i, a, IsEmptyHanded, CanDoImportantAction) : CanExecuteResult.Hidden
            });

        /// <summary>
        /// While the light is disabled the name keeps the given string; otherwise it uses the
        /// localized PutOut name. Null info also fails the pattern and gives PutOut. Priority
        /// follows SwitchLight's DarkRoom rule.
        /// </summary>
        public static ActionType PutOut { get; } = Register(new TypeSettings("PutOut", ObjectCategory.LightFurniture, typeof(PutOutAction))
            {
                NameFunc = (s, i) => i?.GetActionObject<LightFurniture>(true) is { IsDisabled: true } ? s : Localization.Get(LnCategory.Actions, "PutOut"),
                Ai = { PassivePriority = p => p.HasEmotionModifier(EmotionModifier.DarkRoom) ? 500 : 0 }
            });

        /// <summary>
        /// Builds unregistered homework settings for a desk type, which the caller then registers.
        /// The desk type is appended to the extra position objects, so the desk itself always
        /// counts. When a and children are both true, arguments are child-stove foods. Otherwise
        /// they are Subject projects, excluding Hobby and PocketMoney, and matching the daily
        /// Subject task when the task table exists.
        /// </summary>
        private static TypeSettings StudyStudentActions(FurnitureType deskType, string id, FurnitureType[] addedActionObjects, FurnitureType[] addedPositionObjects, bool children)
        {
            return new TypeSettings(id, deskType, typeof(StudyHomeworkAction))
            {
                AdditionalPositionObjects = addedPositionObjects.Concat(new[] { deskType }).ToArray(),
                AdditionalActionObjects = addedActionObjects,
                AdditionalUserCheck = (i, a) =>
                {
                    // Only a job whose type is StudentJobType counts; without one the action is
                    // never shown.
                    var job = i.Person.Jobs.FirstOrDefault(j => j.Type is StudentJobType);
                    if (job == null)
                        return CanExecuteResult.Hidden;

                    // Completed daily tasks give an Invalid HomeworkDone result instead of hiding
                    // the action.
                    if (job.DailyTasks.IsCompleted())
                        return new CanExecuteResult("HomeworkDone", CanExecuteResult.ResultType.Invalid);

                    // Requires empty hands or holding the action object, and also not being
                    // uncomfortable or sad.
                    return IsEmptyHandedOrHoldingActionObject(i, a).BothValid(IsNotEmotional(i, EmotionType.Uncomfortable, EmotionType.Sad));
                },
                Args = (i, a) => a && children ? FoodType.GetPossibleArguments(i.Person, 1, FoodType.IngredientSource.ChildStove, 1) : Project.GetPossibleArguments(i, "Subject", p => (i.Person.Jobs.FirstOrDefault(j => j.Type is StudentJobType)?.DailyTasks.Tasks is var tasks && tasks == null || tasks.TryGetValue("Subject", out Project.Subject f) && f == p.Subject) && p is not { Subject: Project.Subject.Hobby or Project.Subject.PocketMoney }, "ProjectQuality")
            };
        }

        /// <summary>
        /// Adds the study book as an action object and computers and laptops as position objects.
        /// Because children is false, arguments are always projects.
        /// </summary>
        public static ActionType StudyDesk { get; } = Register(StudyStudentActions(FurnitureType.Desk, "StudyDesk", new[] { FurnitureType.StudyBook }, new[] { FurnitureType.Computer, FurnitureType.Laptop }, false));

        /// <summary>
        /// Adds the child study book and no extra position objects. Because children is true, a
        /// switches arguments to child-stove foods.
        /// </summary>
        public static ActionType StudyChildDesk { get; } = Register(StudyStudentActions(FurnitureType.ChildStudyDesk, "StudyChildDesk", new[] { FurnitureType.StudyBookChild }, Array.Empty<FurnitureType>(), true));

        /// <summary>
        /// Priority is 1000. Accepts a ToyCar or any ToyBox-category object, then requires empty
        /// hands and not being sad.
        /// </summary>
        public static ActionType ToyReceive { get; } = Register(new TypeSettings("ToyReceive", ObjectCategory.ToyBox, typeof(ToyReceiveAction))
            {
                Ai =
                {
                    PassivePriority = p => 1000
                },
                AdditionalUserCheck = (i, a) => i.GetActionObject<Furniture>(true) is { Type: var type } f && (type == FurnitureType.ToyCar || type.HasCategory(ObjectCategory.ToyBox)) ? IsEmptyHanded(i, a).BothValid(IsNotEmotional(i, EmotionType.Sad)) : CanExecuteResult.Hidden
            });

        /// <summary>
        /// Visible only when the action object has a free spot for a Pot. It then requires empty
        /// hands and none of sad, angry, uncomfortable or stunned.
        /// </summary>
        public static ActionType DisposePot { get; } = Register(new TypeSettings("DisposePot", FurnitureType.TrashBin, typeof(DisposePotAction))
            {
                Ai =
                {
                    PassivePriority = p => 100
                },
                AdditionalUserCheck = (i, a) => i.GetActionObject<Furniture>(true)?.GetFreeObjectSpot(FurnitureType.Pot) != null ? IsEmptyHanded(i, a).BothValid(IsNotEmotional(i, EmotionType.Sad, EmotionType.Angry, EmotionType.Uncomfortable, EmotionType.Stunned)) : CanExecuteResult.Hidden
            });

        /// <summary>
        /// Targets the ChildStove furniture type with ChildStove food arguments and priority 100.
        /// It is blocked by uncomfortable, sad or angry.
        /// </summary>
        public static ActionType BakeProper { get; } = Register(new TypeSettings("BakeProper", FurnitureType.ChildStove, typeof(BakeCookiesAction))
            {
                Args = (i, a) => FoodType.GetPossibleArguments(i.Person, 1, FoodType.IngredientSource.ChildStove, 1),
                Ai =
                {
                    SolvedNeeds = new[] { NeedType.Food },
                    PassivePriority = p => 100
                },
                AdditionalUserCheck = (i, a) => IsEmptyHanded(i, a).BothValid(IsNotEmotional(i, EmotionType.Uncomfortable, EmotionType.Sad, EmotionType.Angry))
            });

        /// <summary>
        /// Applies only to a Puzzle with Completion of 1 or more. It scores 10 up to hour 5 and
        /// from hour 22 on, and 100 otherwise; 23:00 gives 10.
        /// </summary>
        public static ActionType DisassemblePuzzle { get; } = Register(new TypeSettings("DisassemblePuzzle", ObjectCategory.Puzzle, typeof(DisassemblePuzzleAction))
            {
                Ai = { PassivePriority = p => p.Map.Time.Hours is <= 5 or >= 22 ? 10 : 100 },
                AdditionalUserCheck = (i, a) => i.GetActionObject<Puzzle>(true) is { Completion: >= 1 } ? CanWorkAtDeskObject(i, a) : CanExecuteResult.Hidden
            });

        /// <summary>
        /// The complement of DisassemblePuzzle: Completion must be below 1. It is blocked by
        /// uncomfortable or angry, with a fixed priority of 20.
        /// </summary>
        public static ActionType ContinuePuzzle { get; } = Register(new TypeSettings("ContinuePuzzle", ObjectCategory.Puzzle, typeof(ContinuePuzzleAction))
            {
                Ai = { PassivePriority = p => 20 },
                AdditionalUserCheck = (i, a) => i.GetActionObject<Puzzle>(true) is { Completion: < 1 } ? CanWorkAtDeskObject(i, a).BothValid(IsNotEmotional(i, EmotionType.Uncomfortable, EmotionType.Angry)) : CanExecuteResult.Hidden
            });

        public static ActionType Store { get; } = Register(new TypeSettings("Store", typeof(StoreAction))
            {
                Ai = { PassivePriority = p => 80 },
                AdditionalUserCheck = (i, a) =>
                {
                    var furniture = i.GetActionObject<Furniture>(true);
                    // Hidden unless the object's type has an entry in StoreAction.Items. That
                    // entry's delegate makes the final decision below.
                    if (furniture == null || !StoreAction.Items.TryGetValue(furniture.Type, out var canStore))
                        return CanExecuteResult.Hidden;
                    // Furniture with no creator can be stored by anyone; otherwise the creator
                    // must be in the person's household.
                    if (furniture.Creator != null && !i.Person.HasHouseholdMember(furniture.Creator))
                        return CanExecuteResult.NotYours;
                    return canStore(i, a).BothValid(IsNotEmotional(i, EmotionType.Uncomfortable));
                }
            });

        /// <summary>
        /// Requires a household with unopened mail that includes at least one FurnitureMail, so
        /// BillsMail alone does not qualify.
        /// </summary>
        public static ActionType Claim { get; } = Register(new TypeSettings("Claim", ObjectCategory.Mailbox, typeof(ClaimMailAction))
            {
                AdditionalUserCheck = (i, a) => i.Person.Household is { UnopenedMail.Count: > 0 } h && h.UnopenedMail.OfType<FurnitureMail>().Any() ? CanExecuteAll(i, a, IsEmptyHanded, CanDoImportantAction) : CanExecuteResult.Hidden,
                Ai = { PassivePriority = p => 1000 }
            });

        /// <summary>
        /// Uses the same freshness rule as Newspaper. Ages up to Child score 0 and others 15.
        /// </summary>
        public static ActionType Crossword { get; } = Register(new TypeSettings("Crossword", ObjectCategory.Newspaper, typeof(CrosswordAction))
            {
                AdditionalUserCheck = (i, a) => i.GetActionObject<Newspaper>(true)?.IsExpired == false ? CanExecuteResult.Valid : new CanExecuteResult("NewspaperTooOld", CanExecuteResult.ResultType.Invalid),
                Ai = { PassivePriority = p => p.Age <= AgeGroup.Child ? 0 : 15 }
            });

        /// <summary>
        /// Shares the freshness rule and, unlike Crossword, lists Entertainment as a solved need.
        /// </summary>
        public static ActionType Comic { get; } = Register(new TypeSettings("Comic", ObjectCategory.Newspaper, typeof(ComicAction))
            {
                AdditionalUserCheck = (i, a) => i.GetActionObject<Newspaper>(true)?.IsExpired == false ? CanExecuteResult.Valid : new CanExecuteResult("NewspaperTooOld", CanExecuteResult.ResultType.Invalid),
                Ai = { SolvedNeeds = new[] { NeedType.Entertainment }, PassivePriority = p => 50 }
            });

        /// <summary>
        /// Offers one-food arguments from the CoffeeMachine ingredient source with priority 30.
        /// </summary>
        public static ActionType MakeCoffee { get; } = Register(new TypeSettings("MakeCoffee", FurnitureType.CoffeeMachine, typeof(MakeCoffeeAction))
            {
                Args = (i, a) => FoodType.GetPossibleArguments(i.Person, 1, FoodType.IngredientSource.CoffeeMachine, 1),
                Ai =
                {
                    SolvedNeeds = new[] { NeedType.Food },
                    PassivePriority = p => 30
                }
            });

        /// <summary>
        /// Targets the Teapot furniture type but draws ingredients from the TeaKit source.
        /// </summary>
        public static ActionType MakeTea { get; } = Register(new TypeSettings("MakeTea", FurnitureType.Teapot, typeof(MakeTeaAction))
            {
                Args = (i, a) => FoodType.GetPossibleArguments(i.Person, 1, FoodType.IngredientSource.TeaKit, 1),
                Ai =
                {
                    SolvedNeeds = new[] { NeedType.Food },
                    PassivePriority = p => 30
                }
            });

        /// <summary>
        /// Defines no arguments or user check; it only solves Food, with priority 10.
        /// </summary>
        public static ActionType Microwave { get; } = Register(new TypeSettings("Microwave", FurnitureType.Microwave, typeof(MicrowaveAction))
            {
                Ai =
                {
                    SolvedNeeds = new[] { NeedType.Food },
                    PassivePriority = p => 10
                }
            });

        /// <summary>
        /// Accepts any BreakableFurniture, broken or not, then requires empty hands and not being
        /// pregnant.
        /// </summary>
        public static ActionType Maintain { get; } = Register(new TypeSettings("Maintain", ObjectCategory.BreakableFurniture, typeof(MaintainAction))
            {
                AdditionalUserCheck = (i, a) => i.GetActionObject<BreakableFurniture>(true) != null ? CanExecuteAll(i, a, IsEmptyHanded, IsNotPregnant) : CanExecuteResult.Hidden,
                Ai =
                {
                    PassivePriority = p => 20,
                }
            });

        /// <summary>
        /// Applies only to food of Perfect quality or higher; IsNotExpired then decides.
        /// </summary>
        public static ActionType CookPerfect { get; } = Register(new TypeSettings("CookPerfect", ObjectCategory.Food, typeof(CookPerfectAction))
            {
                AdditionalUserCheck = (i, a) => i.GetActionObject<Food>(true) is { Quality: >= Quality.Perfect } ? IsNotExpired(i, a) : CanExecuteResult.Hidden,
                Ai =
                {
                    PassivePriority = p => 50
                }
            });

        /// <summary>
        /// The negated comparison hides Masterpiece food and lets lower qualities through. Food
        /// already flagged with AddedALittleSomething gets an Invalid result, so seasoning happens
        /// once; otherwise IsNotExpired decides.
        /// </summary>
        public static ActionType SeasonFood { get; } = Register(new TypeSettings("SeasonFood", ObjectCategory.Food, typeof(SeasonFoodAction))
            {
                AdditionalUserCheck = (i, a) => i.GetActionObject<Food>(true) is { } f && !(f.Quality >= Quality.Masterpiece) ? f.GetData<bool>("AddedALittleSomething") ? new CanExecuteResult("AlreadyAddedALittleSomething", CanExecuteResult.ResultType.Invalid) : IsNotExpired(i, a) : CanExecuteResult.Hidden
            });

        /// <summary>
        /// Has no object category and a fixed priority of 50, and is blocked by uncomfortable or
        /// sad.
        /// </summary>
        public static ActionType Daydream { get; } = Register(new TypeSettings("Daydream", typeof(DaydreamAction))
            {
                AdditionalUserCheck = (i, a) => IsNotEmotional(i, EmotionType.Uncomfortable, EmotionType.Sad),
                Ai = { PassivePriority = p => 50 }
            });

        // Moved here from ActionType.ObjectRules.cs: these ten fields belong to the same other object model as this file.
        // Fridge
        public static readonly ActionType UseFridge = Register(new TypeSettings("UseFridge", ObjectCategory.Fridge)
        {
            BasePriority = p => p.HasPersonality(PersonalityType.Lazy) ? 100 : 500,
            Texture = TextureHandler.UiTexture[new Point(0, 5)],
            CanExecute = (i, a) => ActionType.IsEmptyHanded(i, a),
            ArgumentOptionsRetriever = (i, _) => ActionArgument.StoredFurniture(i.GetActionObject<Fridge>()?.Items),
        });

        /// <summary>
        /// Lazy people score 100 and others 500. The leftovers test runs before the hand check, so
        /// an empty fridge reports NoLeftovers even when hands are full.
        /// </summary>
        public static readonly ActionType FindLeftoversInFridge = Register(new TypeSettings("FindLeftoversInFridge", ObjectCategory.Fridge, typeof(GetLeftoversAction))
        {
            BasePriority = p => p.HasPersonality(PersonalityType.Lazy) ? 100 : 500,
            Texture = TextureHandler.UiTexture[new Point(1, 7)],
            CanExecute = (i, a) =>
            {
                // Any leftover that GetValidLeftovers returns for this person is enough to pass.
                if (!GetLeftoversAction.GetValidLeftovers(i.GetActionObject<Fridge>(true), i.Person).Any())
                {
                    return new CanExecuteResult("NoLeftovers", CanExecuteResult.ResultType.Invalid);
                }

                return ActionType.IsEmptyHanded(i, a);
            },
        });

        /// <summary>
        /// Priority is 25 for anyone older than a child and 50 otherwise.
        /// </summary>
        public static readonly ActionType PlaceGlassInBoilerRoom = Register(new TypeSettings("PlaceGlassInBoilerRoom", ObjectCategory.Boiler, typeof(GlassPlacementAction))
        {
            BasePriority = p => p.Age > AgeGroup.Child ? 25 : 50,
            Texture = TextureHandler.UiTexture[new Point(1, 6)],
            CanExecute = (i, a) => { if ((!(i.Person.GetHeldObject<Furniture>(true)?.Type == FurnitureType.EmptyGlass && i.Person.CurrentRoom == null)))
                        { return CanExecuteResult.Hidden; }
                    // Reached only when the held object is an EmptyGlass and the person is outside
                    // any room; every other state hides the action.
                    return CanExecuteResult.Valid; },
        });

        /// <summary>
        /// Lazy people score 0 and others 50. The name inserts the info's lot name, falling back to
        /// the localized Lot label when info or lot is null.
        /// </summary>
        public static readonly ActionType BringChildToFamilyFun = Register(new TypeSettings("BringChildToFamilyFun", ObjectCategory.FamilyFun, typeof(FamilyFunAction))
        {
            BasePriority = p => p.HasPersonality(PersonalityType.Lazy) ? 0 : 50,
            Texture = TextureHandler.UiTexture[new Point(5, 2)],
            GetDisplayName = (s, i) => string.Format(s, i?.Lot?.Name ?? Localization.Get(LnCategory.Ui, "Lot")),
        });

        /// <summary>
        /// The money check and the name both use 20: under 20 money gives NotEnoughMoney, and the
        /// name appends 20 formatted as currency.
        /// </summary>
        public static readonly ActionType TakePill = Register(new TypeSettings("TakePill", ObjectCategory.MedicineCabinet, typeof(TakePillAction))
        {
            BasePriority = p => 100f,
            Texture = TextureHandler.UiTexture[new Point(1, 6)],
            CanExecute = (i, a) => i.Person.Money < 20f ? CanExecuteResult.NotEnoughMoney : ActionType.IsEmptyHanded(i, a),
            GetDisplayName = (s, a) => $"{s} ({20:C})",
        });

        public static readonly ActionType CheckRelationship = Register(new TypeSettings("CheckRelationship", ObjectCategory.SpecialActions, typeof(CheckRelationshipAction))
        {
            BasePriority = p => 20f,
            CanExecute = (i, a) =>
            {
                Relationship? relationship = ActionType.Relationship(i, false);
                // Hidden with no relationship, a partner younger than Adult, or a non-family
                // partner below 0.25 friendship. For example, no genealogy with 0.2 friendship is
                // hidden, while a family member at 0 friendship passes.
                if ((relationship == null) || (relationship.Partner.Age < AgeGroup.Adult) || ((relationship.Genealogy == GenealogyRelationship.None) && (relationship.FriendPercentage < 0.25f)))
                {
                    return CanExecuteResult.Hidden;
                }
                // Valid within 8 units; at 10 units it returns PersonTooFar.
                return (Vector2.Distance(i.Person.Position, relationship.Partner.Position) <= 8f) ? CanExecuteResult.Valid : new CanExecuteResult("PersonTooFar", CanExecuteResult.ResultType.Invalid);
            },
            Texture = TextureHandler.UiTexture[new Point(0, 4)],
        });

        /// <summary>
        /// Valid only while the person is in labor, otherwise hidden; priority is 500.
        /// </summary>
        public static readonly ActionType IncreaseAge = Register(new TypeSettings("IncreaseAge", ObjectCategory.SpecialActions, typeof(IncreaseAgeAction))
        {
            BasePriority = p => 500f,
            CanExecute = (i, a) => i.Person.IsInLabor ? CanExecuteResult.Valid : CanExecuteResult.Hidden,
            Texture = TextureHandler.UiTexture[new Point(3, 6)],
        });

        // Woodwork
        public static readonly ActionType WoodworkNutcracker = Register(new TypeSettings("WoodworkNutcracker", ObjectCategory.Woodworking, typeof(StartWoodworkAction))
        {
            BasePriority = p => ActionType.GetSkillPriorityMod(p, SkillType.Woodworking) * 100,
            Texture = TextureHandler.UiTexture[new Point(1, 6)],
            ArgumentOptionsRetriever = (i, _) =>
            {
                // When an unfinished woodwork is already involved, no argument choices are
                // offered; otherwise the recipe varieties are returned.
                if (i.GetInvolvedObject<UnfinishedWoodwork>(null, true, true, null) is not null) return null;

                return WoodworkingRecipe.GetVarieties(i);
            },
            CanExecute = (i, a) =>
            {
                // The splinter modifier blocks with an Invalid result before any other test.
                if (i.Person.HasEmotionModifier(EmotionModifier.WoodworkingSplinter))
                    return new CanExecuteResult("BlockedBySplinter", CanExecuteResult.ResultType.Invalid);

                UnfinishedWoodwork? uw = i.GetInvolvedObject<UnfinishedWoodwork>(null, true, true, null);
                if (uw is not null)
                {
                    // Existing unfinished work must be the person's own and sit on a
                    // WoodworkingTable. Someone else's piece gives NotYours, and a piece elsewhere
                    // hides the action.
                    if (uw.Creator != i.Person)
                        return CanExecuteResult.NotYours;
                    else if (uw.ParentFurniture?.Type != FurnitureType.WoodworkingTable)
                        return CanExecuteResult.Hidden;
                }

                // The final gate combines not being uncomfortable or sad with not being pregnant.
                return TinyLife.Utilities.Extensions.BothValid(ActionType.IsNotEmotional(i, new[] { EmotionType.Uncomfortable, EmotionType.Sad }), ActionType.IsNotPregnant(i, a));
            },
        });

        /// <summary>
        /// Copies WoodworkNutcracker's retriever and check delegates. Static initializers run in
        /// textual order, so WoodworkNutcracker must stay above this field or the field is read
        /// before it is set. Lazy people score 0 and others 100.
        /// </summary>
        public static readonly ActionType WoodworkCandlestick = Register(new TypeSettings("WoodworkCandlestick", ObjectCategory.Woodworking, typeof(StartWoodworkAction))
        {
            BasePriority = p => p.HasPersonality(PersonalityType.Lazy) ? 0 : 100,
            Texture = TextureHandler.UiTexture[new Point(1, 6)],
            ArgumentOptionsRetriever = WoodworkNutcracker.ArgumentOptionsRetriever,
            CanExecute = WoodworkNutcracker.CanExecute,
        });

        /// <summary>
        /// Reuses the same shared delegates and scores 80 unless the person is lazy.
        /// </summary>
        public static readonly ActionType WoodworkBirdHouse = Register(new TypeSettings("WoodworkBirdHouse", ObjectCategory.Woodworking, typeof(StartWoodworkAction))
        {
            BasePriority = p => p.HasPersonality(PersonalityType.Lazy) ? 0 : 80,
            Texture = TextureHandler.UiTexture[new Point(1, 6)],
            ArgumentOptionsRetriever = WoodworkNutcracker.ArgumentOptionsRetriever,
            CanExecute = WoodworkNutcracker.CanExecute,
        });
    }
}
