/*
 * Static rule helpers for object and social actions: checks that decide whether an action is
 * valid, hidden or invalid with a reason, priority weights taken from a person's traits, skills,
 * needs or the clock, generators for selectable arguments, fixed amount/rate pairs, and success or
 * failure callbacks. None of the helpers keep state; each reads the person, household, lot,
 * relationship or map passed in through ActionInfo or Person. Most checks first return Hidden when
 * the object or situation does not fit, and only then fall through to shared checks such as
 * IsEmptyHanded or IsNotEmotional. Because of that order, an action that does not apply stays out
 * of view instead of showing a reason it is unavailable.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using TinyLife.Emotions;
using TinyLife.Goals;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Uis;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Actions
{
    public partial class ActionType : IEmotionSource
    {
        private static CanExecuteResult CanEmptyTrashCan(ActionInfo i, bool a)
        {
            // The lifted comparison is false when there is no TrashCan, so a missing can and an
            // empty can are both hidden.
            if (!(i.GetActionObject<TrashCan>(true)?.Content.Count > 0))
                return CanExecuteResult.Hidden;
            return ActionType.IsEmptyHanded(i, a);
        }

        private static float AddCandlePriority(Person p) => 5f;

        private static CanExecuteResult CanAddCandle(ActionInfo i, bool a)
        {
            Food? food = i.GetActionObject<Food>(true);
            // CanHaveCandle is an optional delegate, and comparing with true treats a missing
            // delegate as "no". The food also needs no candle yet and at least 5 servings, so a
            // serving size of 4 stays hidden.
            if (food != null && food.FoodType.CanHaveCandle?.Invoke(food) == true && !food.HasCandle && food.ServingSize >= 5)
                return CanExecuteResult.Valid;
            return CanExecuteResult.Hidden;
        }

        private static CanExecuteResult CanPutFoodInFridge(ActionInfo i, bool a)
        {
            // The target must be a Fridge and the carried or picked-up item must be unexpired food
            // without a candle. When no fridge qualifies, the invalid result carries the
            // "NoFridgeAround" reason.
            return ActionType.CanPickUpOrIsHoldingForTarget(i,
                kv => kv.Item1 is Fridge,
                o => o is Food food && !food.Expired && !food.HasCandle,
                new CanExecuteResult("NoFridgeAround", CanExecuteResult.ResultType.Invalid), false, false);
        }

        private static CanExecuteResult CanClearFridge(ActionInfo i, bool a)
        {
            Fridge? fridge = i.GetActionObject<Fridge>(true);
            // There is something to clear when any item is not food at all or is expired food. A
            // fridge holding only fresh food stays hidden.
            if (fridge == null || !fridge.Items.Any(c => c is not Food food || food.Expired))
                return CanExecuteResult.Hidden;
            return ActionType.IsEmptyHanded(i, a);
        }

        private static float AdoptPriority(Person p) => 20000f;

        private static CanExecuteResult CanAdopt(ActionInfo i, bool a)
        {
            return ActionType.CanExecuteAll(i, a, new CanExecuteDelegate[] { ActionType.HasSpaceInHousehold, ActionType.CanWorkAtDeskObject });
        }

        private static IEnumerable<ActionArgument> GetAdoptableChildren(ActionInfo i, bool a)
        {
            // Each adoptable child becomes an argument keyed by its Id. The display name is a
            // lambda, so name and age are read when shown, with the localized age in italics on a
            // second line.
            return i.GoalMap.AdoptableChildren.Select(p => new ActionArgument(p.Id)
            {
                CustomLayout = ActionArgument.PortraitLayout(p),
                DisplayName = () => p.FullNamePronouns + "\n<i>" + Localization.Get(LnCategory.Ui, $"{p.Age}Age") + "</i>",
            });
        }

        private static CanExecuteResult CanDoDeskWork(ActionInfo i, bool a)
        {
            // Desk work needs the desk-object check and the person being neither uncomfortable nor
            // sad.
            return TinyLife.Utilities.Extensions.BothValid(ActionType.CanWorkAtDeskObject(i, a), ActionType.IsNotEmotional(i, new[] { EmotionType.Uncomfortable, EmotionType.Sad }));
        }

        private static float ReasoningPriority(Person p) => ActionType.GetSkillPriorityMod(p, SkillType.Reasoning) * 20f;

        private static CanExecuteResult IsNotUpset(ActionInfo i, bool a)
        {
            return ActionType.IsNotEmotional(i, new[] { EmotionType.Uncomfortable, EmotionType.Sad, EmotionType.Angry });
        }

        private static float CharismaPriority(Person p) => ActionType.GetSkillPriorityMod(p, SkillType.Charisma) * 20f;

        /// <summary>
        /// Takes the largest priority modifier across all registered skill types and scales it by
        /// 50, so one strong skill is enough to raise the weight.
        /// </summary>
        private static float BestSkillPriority(Person p) => SkillType.Types.Values.Max(s => ActionType.GetSkillPriorityMod(p, s)) * 50f;

        /// <summary>
        /// Inserts into the format string the display name of an involved furniture piece whose
        /// type is a skill book. It falls back to the localized "SkillBook" text when the info is
        /// null or no such piece is found.
        /// </summary>
        private static string GetSkillBookDisplayName(string st, ActionInfo? i) => string.Format(st, i?.GetInvolvedObject<TinyLife.Objects.Furniture>(null, true, true, (TinyLife.Objects.Furniture f) => TinyLife.Objects.FurnitureType.SkillBooks.ContainsKey(f.Type))?.DisplayName ?? Localization.Get(LnCategory.Ui, "SkillBook"));

        private static CanExecuteResult CanToggleNewspaper(ActionInfo i, bool a)
        {
            // Only households may toggle newspapers, and only from furniture standing on their own
            // home lot.
            if (i.Person.Household == null || i.GetActionObject<Furniture>(true)?.CurrentLot != i.Person.HomeLot)
                return CanExecuteResult.Hidden;
            return ActionType.IsNotEmotional(i, new[] { EmotionType.Uncomfortable });
        }

        private static string GetNewspaperToggleDisplayName(string s, ActionInfo i)
        {
            // Shows "On" while newspapers are disallowed, so the label reflects the current
            // setting.
            return string.Format(s, Localization.Get(LnCategory.Ui, i.Person.Household.DisallowNewspapers ? "On" : "Off"));
        }

        private static ActionType RegisterToggleVisitors(bool strangers)
        {
            // Registers one of two toggle actions. The strangers flag picks the name suffix, is
            // captured by the lambdas below, and is passed as the third constructor argument to
            // ToggleVisitorsAction.
            return Register(new TypeSettings("ToggleVisitors" + (strangers ? "Strangers" : "Friends"), ObjectCategory.Walls, typeof(ToggleVisitorsAction))
            {
                ConstructorArguments = (t, i) => new object[] { t, i, strangers },
                Texture = TextureHandler.UiTexture[new Point(3, 4)],
                RequiredAges = AgeGroup.Adult,
                CanExecute = (i, _) => i.Person.HomeLot != null && i.GetActionObject<Wall>(true) == i.Person.HomeLot.GetFrontDoor().Item1 ? ActionType.IsNotEmotional(i, new[] { EmotionType.Uncomfortable }) : CanExecuteResult.Hidden,
                GetDisplayName = (st, i) => string.Format(st, Localization.Get(LnCategory.Ui, (strangers ? i.Person.Household.DisallowStrangersVisiting : i.Person.Household.DisallowFriendsVisiting) ? "On" : "Off")),
            });
        }

        /// <summary>
        /// Lazy people weigh this at 5 instead of 50, ten times less.
        /// </summary>
        private static float TakeOutTrashPriority(Person p) => p.HasPersonality(PersonalityType.Lazy) ? 5 : 50;

        private static CanExecuteResult CanTakeOutTrash(ActionInfo i, bool a)
        {
            Furniture? furniture = i.GetActionObject<Furniture>(true);
            // A trash can counts only when it sits in a room and holds content, while a trash bag
            // always counts. Any other furniture, or none, is hidden.
            bool hasTrash = furniture is TrashCan can ? can.CurrentRoom != null && can.Content.Count > 0 : furniture is TrashBag;
            if (!hasTrash)
                return CanExecuteResult.Hidden;
            return ActionType.IsEmptyHanded(i, a);
        }

        private static CanExecuteResult IsEmptyHandedAndCalm(ActionInfo i, bool a)
        {
            return TinyLife.Utilities.Extensions.BothValid(ActionType.IsEmptyHanded(i, a), ActionType.IsNotEmotional(i, new[] { EmotionType.Uncomfortable, EmotionType.Sad, EmotionType.Stunned }));
        }

        private static float TimeOfDayPriority(Person p)
        {
            int hour = p.Map.Time.Hours;
            // Late night and early morning give a low weight: hour 5 gives 15, hour 6 gives 110,
            // hour 21 gives 110 and hour 22 gives 15.
            return hour <= 5 || hour >= 22 ? 15 : 110;
        }

        private static CanExecuteResult CanUseColoringBook(ActionInfo i, bool a)
        {
            if (i.GetActionObject<ColoringBook>(true) == null)
                return CanExecuteResult.Hidden;
            // The desk and empty-handed checks run together through CanExecuteAll. The emotion
            // check is passed as a delegate rather than as a computed result.
            return TinyLife.Utilities.Extensions.BothValid(ActionType.CanExecuteAll(i, a, new CanExecuteDelegate[] { ActionType.CanWorkAtDeskObject, ActionType.IsEmptyHanded }), () => ActionType.IsNotEmotional(i, new[] { EmotionType.Uncomfortable }));
        }

        private static CanExecuteResult CanQuitJob(ActionInfo i, bool a)
        {
            // Hidden unless at least one job's type allows quitting.
            if (!i.Person.Jobs.Any(j => j.Type.CanQuitOrBeFired))
                return CanExecuteResult.Hidden;
            return TinyLife.Utilities.Extensions.BothValid(ActionType.IsEmptyHanded(i, a), ActionType.IsNotEmotional(i, new[] { EmotionType.Uncomfortable }));
        }

        private static CanExecuteResult CanTakeVacation(ActionInfo i, bool a)
        {
            // Needs a job that is not currently on vacation and still has vacation days left.
            if (!i.Person.Jobs.Any(j => j.DaysOnVacation <= 0 && j.VacationDaysAvailable > 0))
                return CanExecuteResult.Hidden;
            return ActionType.IsEmptyHanded(i, a);
        }

        private static CanExecuteResult HasHomeLotAndEmptyHanded(ActionInfo i, bool a)
        {
            return i.Person.HomeLot != null ? ActionType.IsEmptyHanded(i, a) : CanExecuteResult.Hidden;
        }

        private static IEnumerable<ActionArgument> GetRelationshipPartners(ActionInfo i, bool a)
        {
            // Only relationships with a resolved partner become arguments, each shown with a
            // portrait and pronoun name.
            return i.Person.Relationships.Where(r => r.Partner != null).Select(r => new ActionArgument(r.Partner)
            {
                CustomLayout = ActionArgument.PortraitLayout(r.Partner),
                DisplayName = () => r.Partner.FullNamePronouns,
                CanExecute = (_, _) => r.Partner.Age >= AgeGroup.Child
                    ? r.Partner.CurrentLot != i.Person.CurrentLot && (r.Partner.CurrentLot != null || !(Vector2.Distance(r.Partner.Position, i.Person.Position) <= 30f))
                        ? CanExecuteResult.Valid
                        : new CanExecuteResult("AlreadyHere", CanExecuteResult.ResultType.Invalid)
                    : CanExecuteResult.Hidden,
            });
        }

        private static CanExecuteResult IsNotPsychedUp(ActionInfo i, bool a)
        {
            return !i.Person.HasEmotionModifier(EmotionModifier.PsychedUp) ? CanExecuteResult.Valid : CanExecuteResult.Hidden;
        }

        /// <summary>
        /// Reading always has a base weight of 10; for example, a modifier of 0.5 gives 10 + 25 =
        /// 35.
        /// </summary>
        private static float ReadingPriority(Person p) => 10f + 50f * ActionType.GetSkillPriorityMod(p, SkillType.Reading);

        private static CanExecuteResult CanReadBook(ActionInfo i, bool a)
        {
            Furniture? furniture = i.GetActionObject<Furniture>(true);
            // Hidden when there is no furniture, or when it is neither in the bookshelf category
            // nor a baby book.
            if (furniture == null || !furniture.Type.HasCategory(ObjectCategory.Bookshelf) && furniture.Type != FurnitureType.BabyBook)
                return CanExecuteResult.Hidden;
            return TinyLife.Utilities.Extensions.BothValid(ActionType.IsEmptyHandedOrHoldingActionObject(i, a), ActionType.IsNotEmotional(i, new[] { EmotionType.Sad }));
        }

        private static float ToiletAlonePriority(Person p) => 1000f;

        private static CanExecuteResult HasPottySkill(ActionInfo i, bool a)
        {
            // Independent people skip the skill requirement entirely.
            if (i.Person.HasPersonality(PersonalityType.Independent))
                return CanExecuteResult.Valid;
            // Everyone else needs potty skill level 2, or the action shows as invalid with
            // "NotEnoughPottySkill".
            return i.Person.HasSkillLevel(SkillType.Potty, 2) ? CanExecuteResult.Valid : new CanExecuteResult("NotEnoughPottySkill", CanExecuteResult.ResultType.Invalid);
        }

        /// <summary>
        /// Training is weighted 500 until potty skill reaches level 4, then drops to 0.
        /// </summary>
        private static float PottyTrainingPriority(Person p) => p.GetSkillLevel(SkillType.Potty) < 4 ? 500 : 0;

        private static CanExecuteResult CanPracticePotty(ActionInfo i, bool a)
        {
            // Practice is offered only while the toilet need is below 80 percent.
            return i.Person.GetNeedPercentage(NeedType.Toilet) < 0.8f ? CanExecuteResult.Valid : CanExecuteResult.Hidden;
        }

        private static CanExecuteResult IsInFirstHalfOfKnownPregnancy(ActionInfo i, bool a)
        {
            // Valid only while more than half of the pregnancy length for this life span remains
            // and the person already has a FoundOutPregnancy memory.
            return i.Person.PregnancyHoursRemaining > TinyLife.Utilities.Extensions.GetPregnancyHours(i.Person.LifeSpan) / 2 && i.Person.GetMemories<Memory>(MemoryType.FoundOutPregnancy).Any() ? CanExecuteResult.Valid : CanExecuteResult.Hidden;
        }

        private static float PregnancyTestPriority(Person p) => 20f;

        private static CanExecuteResult CanTakePregnancyTest(ActionInfo i, bool a)
        {
            // Null when there is no MayBePregnant memory, which makes the comparison below false
            // and hides the action.
            double? hoursSince = i.Person.GetTimeSinceMemory<Memory>(MemoryType.MayBePregnant, (Func<Memory, bool>)null)?.TotalHours;
            double halfPregnancy = TinyLife.Utilities.Extensions.GetPregnancyHours(i.Person.LifeSpan) / 2;
            // Hidden if the suspicion is older than half a pregnancy or the pregnancy is already
            // known. For example, with 100 pregnancy hours, a memory 60 hours old is hidden.
            if (!(hoursSince <= halfPregnancy) || i.Person.GetMemories<Memory>(MemoryType.FoundOutPregnancy).Any())
                return CanExecuteResult.Hidden;
            return ActionType.CanExecuteAll(i, a, new CanExecuteDelegate[] { ActionType.IsEmptyHanded, ActionType.CanDoImportantAction });
        }

        private static CanExecuteResult IsPartnerInCrib(ActionInfo i, bool a)
        {
            // Checks the first element of the partner's visually occupied spot; no occupied object
            // counts as not in a crib.
            if (!(ActionType.Partner(i).VisuallyOccupiedSpot.Item1?.Type.HasCategory(ObjectCategory.Crib) ?? false))
                return CanExecuteResult.Hidden;
            return ActionType.IsEmptyHanded(i, a);
        }

        private static float TakeOutOfCribPriority(Person p) => 100f;

        private static CanExecuteResult CanAskToTakeOutOfCrib(ActionInfo i, bool a)
        {
            // When the flag a is set, a request already among the person's actions hides a second
            // one, so the same request is not added twice.
            if (a && i.Person.AllActions.Any(q => q.Type == ActionType.AskToTakeOutOfCrib))
                return CanExecuteResult.Hidden;
            if (!(i.Person.VisuallyOccupiedSpot.Item1?.Type.HasCategory(ObjectCategory.Crib) ?? false))
                return CanExecuteResult.Hidden;
            return CanExecuteResult.Valid;
        }

        /// <summary>
        /// Nearly full energy (95 percent or more) removes the weight; anything lower gives 100.
        /// </summary>
        private static float EnergyPriority(Person p) => p.GetNeedPercentage(NeedType.Energy) >= 0.95f ? 0 : 100;

        private static IEnumerable<ActionArgument> GetMixologyKitArguments(ActionInfo i, bool a)
        {
            // Offers mixology-kit recipes for the person with the fixed arguments shown.
            return FoodType.GetPossibleArguments(i.Person, 1, FoodType.IngredientSource.MixologyKit, 1f, null, false);
        }

        private static float ProteinShakePriority(Person p) => 10f;

        private static CanExecuteResult CanUseProteinShakeKit(ActionInfo i, bool a)
        {
            // Only the protein shake kit furniture type qualifies.
            if (i.GetActionObject<Furniture>(true)?.Type != FurnitureType.ProteinShakeKit)
                return CanExecuteResult.Hidden;
            return ActionType.IsEmptyHanded(i, a);
        }

        private static IEnumerable<ActionArgument> GetProteinShakeArguments(ActionInfo i, bool a)
        {
            return FoodType.GetPossibleArguments(i.Person, 1, FoodType.IngredientSource.ProteinShakeMaker, 1f, null, false);
        }

        private static float FitnessPriority(Person p) => ActionType.GetSkillPriorityMod(p, SkillType.Fitness) * 10f;

        private static float FirstTaskPriority(Person p) => 100f;

        /// <summary>
        /// Each task pairs a fixed amount with a fixed rate, independent of the ActionInfo:
        /// 2000/0.02, 2500/0.1 and 3000/0.05, with inspiration at 2000/0.01.
        /// </summary>
        private static uint FirstTaskAmount(ActionInfo a) => 2000;

        private static float FirstTaskRate(ActionInfo a) => 0.02f;

        private static float SecondTaskPriority(Person p) => 100f;

        private static uint SecondTaskAmount(ActionInfo a) => 2500;

        private static float SecondTaskRate(ActionInfo a) => 0.1f;

        private static float ThirdTaskPriority(Person p) => 100f;

        private static uint ThirdTaskAmount(ActionInfo a) => 3000;

        private static float ThirdTaskRate(ActionInfo a) => 0.05f;

        private static float InspirationPriority(Person p) => 100f;

        private static uint InspirationAmount(ActionInfo a) => 2000;

        private static float InspirationRate(ActionInfo a) => 0.01f;

        private static void AddInspiringIdeas(Action a, Person p)
        {
            // Grants the InspiringIdeas modifier at strength 3 for two hours, attributed to the
            // action's type.
            p.AddEmotion(EmotionModifier.InspiringIdeas, 3, TimeSpan.FromHours(2), a.Type, false);
        }

        private static float GaugeRelationshipPriority(Person p) => 0f;

        private static uint GaugeRelationshipAmount(ActionInfo a) => 0;

        private static float GaugeRelationshipRate(ActionInfo a) => 0.01f;

        private static CanExecuteResult HasRelationship(ActionInfo i, bool a)
        {
            // Hidden when the person has no relationship with the partner.
            return ActionType.Relationship(i, false) != null ? CanExecuteResult.Valid : CanExecuteResult.Hidden;
        }

        private static void OnGaugeRelationshipSucceeded(Action a, Person p)
        {
            // A missing relationship falls back to Acquaintances and so takes the positive branch.
            // Relationship types not listed below produce no notification or emotion.
            RelationshipType type = ActionType.Relationship(a.Info, false)?.Type ?? RelationshipType.Acquaintances;
            switch (type)
            {
                case RelationshipType.Enemies:
                case RelationshipType.Disliked:
                    // The notification goes to p, while the emotion goes to the acting person.
                    // Mean people get the negative notification but not the NegativeGauge emotion.
                    Notifications.Add(p, Localization.Get(LnCategory.Ui, "GaugeRelationshipNegative", new object[] { p.FirstName, a.Person.FirstName }), NotifType.Info);
                    if (!a.Person.HasPersonality(PersonalityType.Mean))
                        a.Person.AddEmotion(EmotionModifier.NegativeGauge, 3, TimeSpan.FromHours(1), a.Type, false);
                    break;
                case RelationshipType.Acquaintances:
                case RelationshipType.Friends:
                case RelationshipType.GoodFriends:
                    Notifications.Add(p, Localization.Get(LnCategory.Ui, "GaugeRelationshipPositive", new object[] { p.FirstName, a.Person.FirstName }), NotifType.Info);
                    a.Person.AddEmotion(EmotionModifier.PositiveGauge, 3, TimeSpan.FromHours(1), a.Type, false);
                    break;
            }
        }

        private static void GaugeRelationshipFailed(Action a, Person p)
        {
            Notifications.Add(p, Localization.Get(LnCategory.Ui, "GaugeRelationshipFail", new object[] { p.FirstName, a.Person.FirstName }), NotifType.Info);
        }

        private static CanExecuteResult IsGuestOnHomeLot(ActionInfo i, bool a)
        {
            Person partner = ActionType.Partner(i);
            // Only non-household partners standing on the person's home lot count as guests.
            if (i.Person.HasHouseholdMember(partner) || partner.CurrentLot != i.Person.HomeLot)
                return CanExecuteResult.Hidden;
            return CanExecuteResult.Valid;
        }

        private static CanExecuteResult CanCallOver(ActionInfo i, bool a)
        {
            float distance = Vector2.Distance(i.Person.Position, ActionType.Partner(i).Position);
            // More than 32 units away is invalid with "PersonTooFar". 4 units or less is hidden as
            // already close. For example, 10 units is valid and 3 units is hidden.
            if (!(distance <= 32f))
                return new CanExecuteResult("PersonTooFar", CanExecuteResult.ResultType.Invalid);
            if (!(distance <= 4f))
                return CanExecuteResult.Valid;
            return CanExecuteResult.Hidden;
        }

        private static CanExecuteResult IsPartnerMisbehavingAtHome(ActionInfo i, bool a)
        {
            Person partner = ActionType.Partner(i);
            // Needs the partner on the person's home lot and doing at least one action that
            // Action.IsInappropriate flags.
            if (partner.CurrentLot != i.Person.HomeLot || !partner.CurrentActions.Any(c => Action.IsInappropriate(c.Type, c.Info)))
                return CanExecuteResult.Hidden;
            return CanExecuteResult.Valid;
        }

        private static float WakeUpPriority(Person p) => 10000f;

        private static CanExecuteResult IsPartnerSleeping(ActionInfo i, bool a)
        {
            // The check looks for a SleepAction instance among the partner's current actions.
            if (!ActionType.Partner(i).CurrentActions.Any(b => b is SleepAction))
                return CanExecuteResult.Hidden;
            return CanExecuteResult.Valid;
        }

        private static float LearnPersonalityPriority(Person p) => 0f;

        private static uint LearnPersonalityAmount(ActionInfo a) => 1000;

        private static float LearnPersonalityRate(ActionInfo a) => 0.02f;

        private static CanExecuteResult HasUnknownPersonalityTypes(ActionInfo i, bool a)
        {
            // Null when there is no relationship, which makes the comparison false and hides the
            // action. Otherwise it is valid while fewer personality types are known than the
            // partner has, for example 2 known of 3.
            int? known = ActionType.Relationship(i, false)?.KnownPersonalityTypes.Count;
            int total = ActionType.Partner(i).PersonalityTypes.Count;
            if (!(known < total))
                return CanExecuteResult.Hidden;
            return CanExecuteResult.Valid;
        }
    }
}
