/*
 * Defines a catalogue of social action types as static, preconfigured ActionType instances. Each
 * one is set up with delegates: CanExecute decides whether the action is Valid, Hidden or Invalid
 * for an interaction; GetMin, GetWeight and GetShakeTarget return tuning values; OnExecute and
 * OnFail apply side effects to the acting person and the partner p. Several actions read and write
 * shared per-relationship state, such as known personality types, the known job string and
 * memories. That state is what hides an action again once it has run. Random outcomes come from
 * the shared Action.Random, and results are reported through Uis.Notifications with localized
 * strings.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using MLEM.Data.Json;
using MLEM.Extensions;
using Newtonsoft.Json;
using TinyLife.Actions.Events;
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
        /// Reveals one personality type of the partner that the relationship does not yet record as
        /// known, chosen at random.
        /// </summary>
        public static readonly ActionType AskAboutPersonality = new(4002) {
            ShowHeart = false,
            GetShakeTarget = _ => 0.01f,
            GetMin = p => 0,
            GetWeight = _ => 1000,
            OnExecute = (action, p) => {
                var relationship = Relationship(action.Info);
                // Set difference of the partner's types minus the known ones, with duplicates
                // removed. Example: partner types {A, B, C} and known {A} give {B, C}, and one of
                // those two is picked.
                var newTypes = p.PersonalityTypes.Except(relationship.KnownPersonalityTypes).ToArray();

                // Once every type is known the action succeeds silently: no notification is shown
                // and nothing is added.
                if (newTypes.Length == 0) return;
                var type = Action.Random.GetRandomEntry(newTypes);
                Uis.Notifications.Add(p, Localization.Get(LnCategory.Ui, "AskAboutPersonalitySuccess", action.Person.FirstName, p.FirstName, Localization.Get(LnCategory.Personalities, type.Name)));
                // Recording the type here means later asks can only draw from the remaining
                // unknown types.
                relationship.KnownPersonalityTypes.Add(type);
            },
            OnFail = (action, p) => Uis.Notifications.Add(p, Localization.Get(LnCategory.Ui, "AskAboutPersonalityFail", p.FirstName, action.Person.FirstName)),
        };

        /// <summary>
        /// Hidden when there is no relationship or the partner has a LotEmployment. Otherwise it is
        /// Valid only while the stored KnownJobType differs from the name of the partner's first
        /// job, with "None" used when there is no job. Example: no job and known "None" gives
        /// Hidden; after the partner gets a job the names differ and it becomes Valid again.
        /// </summary>
        public static readonly ActionType AskAboutJob = new(4003) {
            ShowHeart = false,
            GetShakeTarget = _ => 0f,
            CanExecute = (i, socialPossible) => Relationship(i) == null || Relationship(i)!.Partner.LotEmployment != null ? CanExecuteResult.Hidden : (Relationship(i)!.KnownJobType != (Relationship(i)!.Partner.Jobs.FirstOrDefault()?.Type.Name ?? "None") ? CanExecuteResult.Valid : CanExecuteResult.Hidden),
            GetMin = p => 100f,
            GetWeight = _ => 1600,
            OnExecute = (action, p) => {
                // Only the first job is considered, matching the comparison in CanExecute.
                var job = p.Jobs.FirstOrDefault();
                // A job-less partner selects the "NoJob" variant of the key, and the display-name
                // argument is then null.
                Uis.Notifications.Add(p, Localization.Get(LnCategory.Ui, "AskAboutJobSuccess" + (job == null ? "NoJob" : ""), action.Person.FirstName, p.FirstName, job?.Type.GetDisplayName())
                );
                // Stores exactly the string CanExecute compares against, so the action hides until
                // the partner's first job changes. The null-forgiving operator relies on
                // CanExecute having rejected a missing relationship.
                Relationship(action.Info)!.KnownJobType = job?.Type.Name ?? "None";
            },
            OnFail = (action, p) => Uis.Notifications.Add(p, Localization.Get(LnCategory.Ui, "AskAboutJobFail", p.FirstName, action.Person.FirstName)),
        };
        
        /// <summary>
        /// Needs a food the person can pick up or already holds, whose type is among
        /// FoodType.GetAllContainers(1) and which the person created themselves; only then is the
        /// expiry check combined in through BothValid. Targets are limited to free people whose age
        /// group is Adult or above, and all others are hidden. Ingredients come from the coffee
        /// machine source.
        /// </summary>
        public static readonly ActionType GiveCoffee = new(4004) {
            ShowHeart = false,
            CanExecute = (i, socialPossible) => CanPickUpOrIsHoldingForTarget(i, f => FoodType.GetAllContainers(1).Contains(f.Type) && f.Creator == i.Person).BothValid(() => IsNotExpired(i, socialPossible)),
            GetArguments = (i, socialPossible) => ActionArgument.FreePeople(i, socialPossible, kv => kv.Item2.Age >= AgeGroup.Adult ? CanExecuteResult.Valid : CanExecuteResult.Hidden),
            GetPossibleIngredients = (i, socialPossible) => FoodType.GetPossibleArguments(i.Person, 1, FoodType.IngredientSource.CoffeeMachine, 3),
            GetMin = p => 15,
        };
        
        /// <summary>
        /// The null-conditional chain compared with == true turns a missing employment, missing lot
        /// or missing tea kit into the Invalid result with reason "NoTeaKitAround", rather than
        /// Hidden. Only furniture on the partner's employment lot is checked.
        /// </summary>
        public static readonly ActionType HaveTeaTogether = new(4005) {
            CanExecute = (i, socialPossible) => Partner(i).LotEmployment?.Lot?.GetObjects<Furniture>().Any(f => f.Type.HasCategory(ObjectCategory.TeaKit)) == true ? CanExecuteResult.Valid : new CanExecuteResult("NoTeaKitAround", CanExecuteResult.ResultType.Invalid),
            GetPossibleIngredients = (i, socialPossible) => FoodType.GetPossibleArguments(i.Person, 1, FoodType.IngredientSource.TeaKit, 3),
            GetMin = p => 15,
        };
        
        /// <summary>
        /// Has no CanExecute of its own; only its ingredient source (the cafe display case) and
        /// minimum are set here.
        /// </summary>
        public static readonly ActionType HaveCafeDate = new(4006) {
            GetPossibleIngredients = (i, socialPossible) => FoodType.GetPossibleArguments(i.Person, 1, FoodType.IngredientSource.CafeDisplayCase, 3),
            GetMin = p => 50,
        };
        
        /// <summary>
        /// OnExecute affects the acting person, not the partner.
        /// </summary>
        public static readonly ActionType FocusingConversation = new(4008) {
            EmotionSourceType = EmotionSourceType.Intelligent, EmotionSourceInfo = ActionEmotionSources.Library,
            GetShakeTarget = _ => 0f,
            GetMin = p => 50,
            GetWeight = _ => 250,
            OnExecute = (action, p) => {
                // NextSingle yields a value in [0, 1), so this branch is taken about 80% of the
                // time: strength 2 for one hour. The remaining ~20% gives the bad library emotion
                // at strength 1 for 30 minutes.
                if (Action.Random.NextSingle() <= 0.8F) {
                    action.Person.AddEmotion(EmotionModifier.FocusingLibraryInfo, 2, TimeSpan.FromHours(1), action.Type);
                } else {
                    action.Person.AddEmotion(EmotionModifier.BadLibraryInfo, 1, TimeSpan.FromMinutes(30), action.Type);
                }
            },
        };
        
        /// <summary>
        /// Mirrors FocusingConversation with a lower success chance but a stronger positive
        /// emotion.
        /// </summary>
        public static readonly ActionType InspiredConversation = new(4009) {
            EmotionSourceType = EmotionSourceType.Creative, EmotionSourceInfo = ActionEmotionSources.Library,
            GetShakeTarget = _ => 0f,
            GetMin = p => 50,
            GetWeight = _ => 250,
            OnExecute = (action, p) => {
                // Roughly 65% of rolls fall here and give strength 3 for one hour; the rest give
                // the bad library emotion at strength 1 for 30 minutes.
                if (Action.Random.NextSingle() <= 0.65F) {
                    action.Person.AddEmotion(EmotionModifier.InspiringLibraryInfo, 3, TimeSpan.FromHours(1), action.Type);
                } else {
                    action.Person.AddEmotion(EmotionModifier.BadLibraryInfo, 1, TimeSpan.FromMinutes(30), action.Type);
                }
            },
        };

        /// <summary>
        /// Hidden if the person is already holding this partner. It is also hidden when both the
        /// genealogy is None and the friend level is below 0.5. With a null relationship both
        /// lifted comparisons are false, so the check falls through to IsEmptyHanded. The base
        /// weight is 2500 while any person is held and 0 otherwise.
        /// </summary>
        public static readonly ActionType HelpHandsFree = new(EventType.HelpHandsFree, 2500) {
            AiUsable = true,
            RequireLot = true,
            CanExecute = (i, socialPossible) => i.Person.GetHeldObject<Person>() == Partner(i) ? CanExecuteResult.Hidden :
                Relationship(i, true)?.Genealogy == GenealogyType.None && Relationship(i)?.FriendLevel < 0.5f ? CanExecuteResult.Hidden : IsEmptyHanded(i, socialPossible),
            GetBaseWeight = p => p.GetHeldObject<Person>() != null ? 2500 : 0,
            EmotionSourceType = EmotionSourceType.Helpful,
        };
        /// <summary>
        /// Counterpart to HelpHandsFree, and not usable by the AI.
        /// </summary>
        public static readonly ActionType StopHelp = new(EventType.StopHelp, 2500) {
            AiUsable = false,
            CanExecute = (i, socialPossible) => {
                var p = i.Person.GetHeldObject<Person>();
                // Valid only when the held person is the same object as the person involved in
                // this interaction. Holding nobody, or holding someone else, hides the action.
                return p == null || p != i.GetInvolvedObject<Person>() ? CanExecuteResult.Hidden : CanExecuteResult.Valid;
            },
        };

        /// <summary>
        /// Availability is delegated entirely to whether the acting person could run DoHomework
        /// with the same info and flag. Spawning additionally requires the Adult age group or
        /// above.
        /// </summary>
        public static readonly ActionType TeachingHomework = new(4010) {
            CanExecute = (i, av) => i.Person.CanExecuteAction(DoHomework, i, av),
            CanSpawnFrom = (i, av) => i.Person.Age >= AgeGroup.Adult ? CanExecuteResult.Valid : CanExecuteResult.Hidden,
            GetMin = p => 1500,
        };

        public static readonly ActionType AskForFood = new(4011) {
            ShowHeart = false,
            GetShakeTarget = _ => 0.05f,
            GetMin = p => 1000,
            GetWeight = _ => 500,
            OnExecute = (a, p) => {
                // TakeFromFridge is tried first on the partner. GetIngredientsFamily is started
                // only if that call reports false.
                if (!p.StartAutomatically(TakeFromFridge))
                    p.StartAutomatically(GetIngredientsFamily);
                // The memory goes to the asker and feeds the cooldown in CanExecute.
                a.Person.AddMemory<Memory>(MemoryType.AskedForFood, a.Info);
            },
            CanExecute = (i, a) => a && i.Person.GetTimeSinceMemory<Memory>(MemoryType.AskedForFood)?.Hours <= 1 ? CanExecuteResult.Hidden : CanExecuteResult.Valid,
        };
        /// <summary>
        /// Only tuning and flags are set here. It is built from EventType.AskForMoney and has no
        /// CanExecute or OnExecute in this file.
        /// </summary>
        public static readonly ActionType AskForMoneyy = new(EventType.AskForMoney) {
            AiUsable = true,
            ShowHeart = false,
            GetMin = p => 500,
            GetWeight = _ => 500,
            GetShakeTarget = _ => 0f,
        };

        public static readonly ActionType GroupHangoutRequestOwn = new(EventType.DoGroupHangoutOwn) {
            CanExecute = (i, socialPossible) => {
                var partner = Partner(i);
                // Hidden unless the partner last visited this person's home lot, lives elsewhere
                // and has not already been invited in. Any one failing condition hides it before
                // the important-action check runs.
                if (partner.LastVisitedLot != i.Person.HomeLot || partner.HomeLot == i.Person.HomeLot || partner.WasInvitedIn) return CanExecuteResult.Hidden;
                return CanDoImportantAction(i, socialPossible);
            },
            OnExecute = (action, p) => {
                // Setting this flag makes the guard above hide the action for this partner
                // afterwards.
                p.WasInvitedIn = true;
                // If the action is not a SocialAction the second argument is null.
                VisitLotAction.CancelOtherActions(p, (action as SocialAction)?.PartnerAction);
            },
        };

        /// <summary>
        /// Hidden for non-household members whose friend percentage is at most 0.85. A null
        /// relationship makes that comparison false, so the check moves on to money. With at least
        /// 5000 money it is Valid; otherwise it is NotEnoughMoney, for example 4999.
        /// </summary>
        public static readonly ActionType BuyHouseAnny = new(EventType.BuyLot, 50000) {
            RequireLot = true, AiUsable = true,
            GetDestination = _ => "House",
            GetMin = p => 0,
            GetWeight = _ => 50000,
            GetShakeTarget = _ => 0.01f,
            EmotionSourceType = EmotionSourceType.Generous,
            CanExecute = (i, socialPossible) => !i.Person.HasHouseholdMember(Partner(i)) && Relationship(i)?.FriendPercentage <= 0.85f ? CanExecuteResult.Hidden : (i.Person.Money >= 5000 ? CanExecuteResult.Valid : CanExecuteResult.NotEnoughMoney),
            OnExecute = (action, p) => {
                // Moves the same 5000 checked in CanExecute from the actor to the partner, leaving
                // their combined money unchanged.
                action.Person.Money -= 5000;
                p.Money += 5000;
            },
        };

        /// <summary>
        /// A main social with weight 0; only minimum and shake are tuned.
        /// </summary>
        public static readonly ActionType HouseWarming = new(4013) {
            MainSocial = true,
            GetMin = p => 50,
            GetWeight = _ => 0,
            GetShakeTarget = _ => 0f,
        };

        public static readonly ActionType TellAboutPregnancy = new(4015) {
            GetMin = p => 200,
            GetWeight = _ => 3000,
            GetShakeTarget = _ => 0.005f,
            CanExecute = (i, socialPossible) => i.Person.IsPregnant && i.Person.GetMemories<Memory>(MemoryType.FoundOutPregnancy).Any() && Relationship(i)?.GetMemories<Memory>(MemoryType.ToldAboutPregnancy, true).Any() != true ? CanExecuteResult.Valid : CanExecuteResult.Hidden,
            OnExecute = (action, p) => Relationship(action.Info, true).AddMemory<Memory>(MemoryType.ToldAboutPregnancy, true),
        };

        /// <summary>
        /// Ingredients come from the mixology kit source; otherwise it is just tuning.
        /// </summary>
        public static readonly ActionType SharedMixing = new(4050) {
            GetPossibleIngredients = (i, socialPossible) => FoodType.GetPossibleArguments(i.Person, 1, FoodType.IngredientSource.MixologyKit, 3),
            GetMin = p => 15,
            EmotionSourceType = EmotionSourceType.Artful,
        };

        /// <summary>
        /// A main social with only tuning values set.
        /// </summary>
        public static readonly ActionType Visiting = new(4014) {
            GetShakeTarget = _ => 0.01f,
            MainSocial = true,
            GetMin = p => 90,
            GetWeight = _ => 1600,
        };

        /// <summary>
        /// Only tuning values, with no heart shown.
        /// </summary>
        public static readonly ActionType GroupHangout = new(4012) {
            ShowHeart = false,
            GetShakeTarget = _ => 0.05f,
            GetMin = p => 80,
            GetWeight = _ => 2000,
        };

        /// <summary>
        /// ApplyOnLotLeave is false for this and the other game, instrument and grooming actions
        /// below.
        /// </summary>
        public static readonly ActionType VideoGameScary = new(4031) {
            GetShakeTarget = _ => 0.02f,
            GetMin = p => 50,
            GetWeight = _ => 3000,
            ApplyOnLotLeave = false,
            EmotionSourceType = EmotionSourceType.Gamer,
        };
        public static readonly ActionType ConsoleVideoGame = new(4032) {
            GetShakeTarget = _ => 0.01f,
            GetMin = p => 40,
            GetWeight = _ => 2400,
            ApplyOnLotLeave = false,
            EmotionSourceType = EmotionSourceType.Gamer,
        };
        public static readonly ActionType VideoGame = new(4030) {
            GetShakeTarget = _ => 0.01f,
            GetMin = p => 70,
            GetWeight = _ => 1800,
            ApplyOnLotLeave = false,
            CanExecute = (i, socialPossible) => i.Person.Jobs.Count > 0 ? CanExecuteResult.Valid : CanExecuteResult.Hidden,
        };
        public static readonly ActionType ConsoleVideoGameScary = new(4033) {
            GetShakeTarget = _ => 0.02f,
            GetMin = p => 70,
            GetWeight = _ => 1600,
            ApplyOnLotLeave = false,
            EmotionSourceType = EmotionSourceType.Gamer,
        };

        public static readonly ActionType YogaExercise = new(4044) {
            GetShakeTarget = _ => 0.01f,
            GetMin = p => 60,
            GetWeight = _ => 1700,
        };
        public static readonly ActionType HomeExercise = new(4046) {
            GetShakeTarget = _ => 0.01f,
            GetMin = p => 60,
            GetWeight = _ => 1700,
            EmotionSourceType = EmotionSourceType.Active,
        };
        public static readonly ActionType SportsExercise = new(4045) {
            GetShakeTarget = i => Partner(i).HasPersonality(PersonalityType.Lazy) ? 0.1f : 0.01f,
            GetMin = p => 80,
            GetWeight = _ => 1700,
            EmotionSourceType = EmotionSourceType.Sporty,
        };
        public static readonly ActionType Exercise = new(4043) {
            GetShakeTarget = _ => 0.1f,
            GetMin = p => 60,
            GetWeight = _ => 1700,
            EmotionSourceType = EmotionSourceType.Active,
            CanExecute = (i, socialPossible) => Partner(i).HasSkillLevel(SkillType.Fitness, 1) ? CanExecuteResult.Valid : CanExecuteResult.Hidden,
        };

        public static readonly ActionType ThrowingParty = new(4035) {
            GetShakeTarget = _ => 0.05f,
            CanExecute = (i, socialPossible) => i.Person.Relationships.Any(r => r.Dating && r.RomancePercentage >= 0.85f && Partner(i) != r.Partner) ? CanExecuteResult.Valid : CanExecuteResult.Hidden,
            GetMin = p => 60,
            GetWeight = _ => 1600,
            EmotionSourceType = EmotionSourceType.Kind,
        };
        public static readonly ActionType PartnerThrowingParty = new(4036) {
            GetShakeTarget = _ => 0.05f,
            GetMin = p => 60,
            GetWeight = _ => 1700,
        };

        public static readonly ActionType Listening = new(4037) {
            GetShakeTarget = _ => 0.05f,
            GetMin = p => 60,
            GetWeight = _ => 1700,
            EmotionSourceType = EmotionSourceType.Honest,
        };
        public static readonly ActionType SingingKaraoke = new(4038) {
            GetShakeTarget = _ => 0.1f,
            GetMin = p => 60,
            GetWeight = _ => 1500,
            EmotionSourceType = EmotionSourceType.Creative,
        };
        public static readonly ActionType CheeringUp = new(4039) {
            GetShakeTarget = _ => 0.15f,
            GetMin = p => 60,
            GetWeight = _ => 1000,
            EmotionSourceType = EmotionSourceType.Kind,
        };

        public static readonly ActionType Flirt = new(4040) {
            GetShakeTarget = _ => 0.2f,
            GetMin = p => 60,
            GetWeight = _ => 1200,
            EmotionSourceType = EmotionSourceType.Amorous,
        };
        public static readonly ActionType HoldHands = new(4042) {
            GetShakeTarget = i => Partner(i).HasPersonality(PersonalityType.Energetic) ? 0.1f : 0.05f,
            GetMin = p => 60,
            GetWeight = _ => 1200,
            EmotionSourceType = EmotionSourceType.Playful,
        };

        public static readonly ActionType AskToMoveIn = new(4016) {
            GetMin = p => 60,
            GetWeight = _ => 1200,
            GetShakeTarget = _ => 0.05f,
            CanExecute = (i, socialPossible) => !i.Person.HasHouseholdMember(Partner(i)) && Partner(i).GetRelationship(i.Person)?.Type >= RelationshipType.Partner ? HasSpaceInHousehold(i, socialPossible) : CanExecuteResult.Hidden,
            GetDestination = _ => "House",
        };

        public static readonly ActionType FarArmAround = new(4041) {
            GetShakeTarget = _ => 0.01f,
            GetMin = p => 80,
            GetWeight = _ => 2400,
            EmotionSourceType = EmotionSourceType.Relaxed,
        };
        public static readonly ActionType YogaHomeExercise = new(4047) {
            GetShakeTarget = _ => 0.02f,
            GetMin = p => 60,
            GetWeight = _ => 4000,
            EmotionSourceType = EmotionSourceType.Active,
        };

        public static readonly ActionType TalkAboutChildren = new(4017) {
            GetMin = p => 60,
            GetWeight = _ => 4000,
            GetShakeTarget = _ => 0.02f,
            CanExecute = (i, socialPossible) => i.Person.Relationships.Any(r => r.Partner != Partner(i) && r.Genealogy == GenealogyType.Child) ? CanExecuteResult.Valid : CanExecuteResult.Hidden,
        };

        public static readonly ActionType HomeSportsExercise = new(4048) {
            GetShakeTarget = _ => 0.01f,
            GetMin = p => 60,
            GetWeight = _ => 3500,
            EmotionSourceType = EmotionSourceType.Sporty,
        };

        public static readonly ActionType SharedBaking = new(4051) {
            GetShakeTarget = _ => 0.03f,
            GetMin = p => 60,
            GetWeight = _ => 3500,
            EmotionSourceType = EmotionSourceType.Cooking,
        };
        public static readonly ActionType SharedCooking = new(4052) {
            GetShakeTarget = _ => 0.05f,
            GetMin = p => 60,
            GetWeight = _ => 4000,
            EmotionSourceType = EmotionSourceType.Cooking,
        };

        public static readonly ActionType TalkAboutFamily = new(4018) {
            GetMin = p => 60,
            GetWeight = _ => 2500,
            GetShakeTarget = _ => 0.05f,
            CanExecute = (i, socialPossible) => Genealogy(i) == GenealogyType.None ? CanExecuteResult.Hidden : CanExecuteResult.Valid,
        };
        public static readonly ActionType AskAboutFamily = new(4019) {
            GetMin = p => 60,
            GetWeight = _ => 1600,
            GetShakeTarget = _ => 0.02f,
            CanExecute = (i, socialPossible) => Genealogy(i) == GenealogyType.None ? CanExecuteResult.Valid : CanExecuteResult.Hidden,
        };

        public static readonly ActionType DiscussPineapplePizza = new(4021) {
            GetMin = p => 60,
            GetWeight = _ => 2500,
            GetShakeTarget = _ => 0.15f,
            OnExecute = (action, p) => p.AddEmotion(EmotionModifier.PineappleOnPizzaNegative, 2, TimeSpan.FromHours(1), action.Type),
        };

        public static readonly ActionType SharedTeaCooking = new(4053) {
            GetShakeTarget = _ => 0.05f,
            GetMin = p => 60,
            GetWeight = _ => 1600,
            EmotionSourceType = EmotionSourceType.Cooking,
        };

        /// <summary>
        /// Instrument actions differ only in shake, minimum and weight.
        /// </summary>
        public static readonly ActionType PlayPiano = new(4060) {
            GetShakeTarget = _ => 0.1f,
            GetMin = p => 60,
            GetWeight = _ => 1600,
            ApplyOnLotLeave = false,
            EmotionSourceType = EmotionSourceType.Artful,
        };
        public static readonly ActionType PlayGuitar = new(4062) {
            GetShakeTarget = _ => 0.25f,
            GetMin = p => 25,
            GetWeight = _ => 1200,
            ApplyOnLotLeave = false,
            EmotionSourceType = EmotionSourceType.Artful,
        };
        public static readonly ActionType PlayCello = new(4064) {
            GetShakeTarget = _ => 0.05f,
            GetMin = p => 60,
            GetWeight = _ => 1600,
            ApplyOnLotLeave = false,
            EmotionSourceType = EmotionSourceType.Artful,
        };
        public static readonly ActionType PlayBanjo = new(4066) {
            GetShakeTarget = _ => 0.1f,
            GetMin = p => 40,
            GetWeight = _ => 2500,
            ApplyOnLotLeave = false,
            EmotionSourceType = EmotionSourceType.Artful,
        };
        public static readonly ActionType PlayDrums = new(4068) {
            GetShakeTarget = _ => 0.2f,
            GetMin = p => 60,
            GetWeight = _ => 1600,
            ApplyOnLotLeave = false,
            EmotionSourceType = EmotionSourceType.Artful,
        };

        public static readonly ActionType ConsoleVideoGameSports = new(4034) {
            GetShakeTarget = _ => 0.1f,
            GetMin = p => 60,
            GetWeight = _ => 1400,
            ApplyOnLotLeave = false,
            EmotionSourceType = EmotionSourceType.Gamer,
        };

        public static readonly ActionType BrushTeeth = new(4070) {
            GetShakeTarget = _ => 0.05f,
            GetMin = p => 60,
            GetWeight = _ => 1600,
            ApplyOnLotLeave = false,
        };

        public static readonly ActionType AskIfSingle = new(4022) {
            GetMin = p => 0,
            GetWeight = _ => 1000,
            GetShakeTarget = _ => 0.2f,
            OnExecute = (action, p) => {
                // Takes the first dating relationship of the partner that has a non-null partner.
                var dating = p.Relationships.FirstOrDefault(r => r.Dating && r.Partner != null);
                // The key suffix is "No" when such a relationship exists, with that person's full
                // name as an argument, and "Yes" otherwise with a null name.
                Uis.Notifications.Add(p, Localization.Get(LnCategory.Ui, "AskIfSingle" + (dating != null ? "No" : "Yes"), p.FirstName, action.Person.FirstName, dating?.Partner?.FullName));
            },
            OnFail = (action, p) => Uis.Notifications.Add(p, Localization.Get(LnCategory.Ui, "AskIfSingleFail", p.FirstName, action.Person.FirstName)),
            CanExecute = (i, socialPossible) => Relationship(i)?.Dating == true ? CanExecuteResult.Hidden : CanExecuteResult.Valid,
        };

        public static readonly ActionType CleanHair = new(4071) {
            GetShakeTarget = _ => 0.05f,
            GetMin = p => 50,
            GetWeight = _ => 1600,
            ApplyOnLotLeave = false,
        };
        public static readonly ActionType Shower = new(4072) {
            GetShakeTarget = _ => 0.01f,
            GetMin = p => 50,
            GetWeight = _ => 1500,
            ApplyOnLotLeave = false,
        };
        public static readonly ActionType FullDress = new(4073) {
            GetShakeTarget = _ => 0.01f,
            GetMin = p => 50,
            GetWeight = _ => 1600,
            ApplyOnLotLeave = false,
        };
        public static readonly ActionType PoseHair = new(4074) {
            GetShakeTarget = _ => 0.02f,
            GetMin = p => 50,
            GetWeight = _ => 3500,
            ApplyOnLotLeave = false,
        };
        public static readonly ActionType ApplyMakeup = new(4075) {
            GetShakeTarget = _ => 0.05f,
            GetMin = p => 50,
            GetWeight = _ => 2500,
            ApplyOnLotLeave = false,
        };
        public static readonly ActionType BrushHair = new(4076) {
            GetShakeTarget = _ => 0.01f,
            GetMin = p => 50,
            GetWeight = _ => 2500,
            ApplyOnLotLeave = false,
        };
        public static readonly ActionType WashHair = new(4077) {
            GetShakeTarget = _ => 0.01f,
            GetMin = p => 50,
            GetWeight = _ => 2000,
            ApplyOnLotLeave = false,
            CanExecute = (i, socialPossible) => Relationship(i) is { Genealogy: GenealogyType.None } ? CanExecuteResult.Hidden : CanExecuteResult.Valid,
        };

        public static readonly ActionType MakingPizza = new(4090) {
            GetShakeTarget = _ => 0.02f,
            GetMin = p => 50,
            GetWeight = _ => 2000,
            EmotionSourceType = EmotionSourceType.Cooking,
        };

        public static readonly ActionType AskAboutParents = new(4023) {
            GetMin = p => 50,
            GetWeight = _ => 3000,
            GetShakeTarget = _ => 0.02f,
            CanExecute = (i, socialPossible) => Partner(i)?.Relationships.Any(r => r.Genealogy == GenealogyType.Parent) == true ? CanExecuteResult.Valid : CanExecuteResult.Hidden,
        };
    }
}
