/*
 * Supplies the condition checks, factory helpers, outcome callbacks and display-name functions
 * used by social talk actions. Factory methods fill in TalkAction settings and pass the result to
 * Register. Condition checks return Valid or Hidden based on a person's jobs, memories, genealogy,
 * skills, relationships and emotions, and several chain base checks through CanExecuteAll and
 * BothValid before adding their own tests. Outcome callbacks update the Relationship record held
 * by each side, then add emotions and notifications. Display-name functions turn relationship or
 * memory state into a localized label.
 */
using System;
using System.Linq;
using DynamicEnums;
using Microsoft.Xna.Framework;
using MLEM.Data.Json;
using MLEM.Misc;
using Newtonsoft.Json;
using TinyLife.Emotions;
using TinyLife.Goals;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Uis;
using TinyLife.Utilities;

namespace TinyLife.Actions;

public partial class ActionType : IEmotionSource {

	/// <summary>
	/// The action id is "Friendly/Explain" plus the topic, with a fixed weight of 50 and a flat 2%
	/// chance of going badly, and the partner must be in the Baby age group.
	/// </summary>
	private static ActionType CreateExplainAction(string topic) {
		return Register(TalkAction.Create("Friendly/Explain" + topic, _ => 50, new TalkAction.TalkSettings {
			FriendshipGain = _ => 2500,
			GoBadlyChance = _ => 0.02F,
			TalkMinutes = 10,
			EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
			SpeakStyle = SpeakStyle.Affirmative | SpeakStyle.Excited | SpeakStyle.Happy | SpeakStyle.Thinking,
			PartnerSpeakStyle = SpeakStyle.Annoyed | SpeakStyle.Childish | SpeakStyle.Excited | SpeakStyle.Happy | SpeakStyle.Neutral,
			RequiredPartnerAges = AgeGroup.Baby
		}));
	}

	/// <summary>
	/// Pregnancy alone is not enough: a FoundOutPregnancy memory must also exist, so a pregnancy
	/// nobody has found out about keeps the action hidden.
	/// </summary>
	private static CanExecuteResult IsKnownPregnant(ActionInfo i, bool automatic) {
		return i.Person.IsPregnant && i.Person.GetMemories<Memory>(MemoryType.FoundOutPregnancy).Any() ? CanExecuteResult.Valid : CanExecuteResult.Hidden;
	}

	private static CanExecuteResult HasJob(ActionInfo i, bool automatic) {
		return i.Person.Jobs.Count > 0 ? CanExecuteResult.Valid : CanExecuteResult.Hidden;
	}

	/// <summary>
	/// This is the exact complement of HasJob, so exactly one of the two is Valid for any person.
	/// </summary>
	private static CanExecuteResult HasNoJob(ActionInfo i, bool automatic) {
		return i.Person.Jobs.Count <= 0 ? CanExecuteResult.Valid : CanExecuteResult.Hidden;
	}

	/// <summary>
	/// Higher joke levels go badly less often. At level 4 the chance is 0.1 - 0.02 = 0.08, and
	/// CreateFunny also receives 10000 + 4000 = 14000 and the level itself.
	/// </summary>
	private static ActionType CreateJokeAction((string Name, int Level, AgeGroup Ages) joke) {
		return Register(TalkAction.CreateFunny("TellJokeAbout" + joke.Name, _ => 15, new TalkAction.TalkSettings {
			FriendshipGain = _ => 2500,
			GoBadlyChance = _ => 0.1F - joke.Level * 0.005F,
			TalkMinutes = 10,
			EmoteCategory = EmoteCategory.General | EmoteCategory.Travel,
			SpeakStyle = SpeakStyle.Childish | SpeakStyle.Confident | SpeakStyle.Happy | SpeakStyle.Neutral,
			PartnerSpeakStyle = SpeakStyle.Childish | SpeakStyle.Confident | SpeakStyle.Confused | SpeakStyle.Happy,
			RequiredAges = joke.Ages
		}, 10000 + joke.Level * 1000, joke.Level));
	}

	private static CanExecuteResult IsParent(ActionInfo i, bool automatic) {
		return Genealogy(i) == GenealogyType.Parent ? CanExecuteResult.Valid : CanExecuteResult.Hidden;
	}

	/// <summary>
	/// Only Unrelated hides the action, so every other genealogy value counts as related.
	/// </summary>
	private static CanExecuteResult IsRelated(ActionInfo i, bool automatic) {
		return Genealogy(i) == GenealogyType.Unrelated ? CanExecuteResult.Hidden : CanExecuteResult.Valid;
	}

	/// <summary>
	/// With no partner the null-conditional gives a null int?, and null &lt;= 0 is false, so a
	/// missing partner is Hidden just like a partner who has a job.
	/// </summary>
	private static CanExecuteResult PartnerHasNoJob(ActionInfo i, bool automatic) {
		if (!(Partner(i)?.Jobs.Count <= 0))
			return CanExecuteResult.Hidden;
		return CanExecuteResult.Valid;
	}

	/// <summary>
	/// This and the next three methods adapt CanMakeFunOfPersonality to the CanExecuteDelegate
	/// signature, ignoring the automatic flag.
	/// </summary>
	private static CanExecuteResult CanMakeFunOfLazy(ActionInfo i, bool automatic) {
		return CanMakeFunOfPersonality(i, PersonalityType.Lazy);
	}

	private static CanExecuteResult CanMakeFunOfIntroverted(ActionInfo i, bool automatic) {
		return CanMakeFunOfPersonality(i, PersonalityType.Introverted);
	}

	private static CanExecuteResult CanMakeFunOfLikeable(ActionInfo i, bool automatic) {
		return CanMakeFunOfPersonality(i, PersonalityType.Likeable);
	}

	private static CanExecuteResult CanMakeFunOfOutdoorsy(ActionInfo i, bool automatic) {
		return CanMakeFunOfPersonality(i, PersonalityType.Outdoorsy);
	}

	/// <summary>
	/// The comparison is strict, so equal fitness levels hide the action.
	/// </summary>
	private static CanExecuteResult PartnerIsLessFit(ActionInfo i, bool automatic) {
		return Partner(i).GetSkillLevel(SkillType.Fitness) < i.Person.GetSkillLevel(SkillType.Fitness) ? CanExecuteResult.Valid : CanExecuteResult.Hidden;
	}

	/// <summary>
	/// Level 3 is the boundary between a high job and a low one. A partner with jobs at levels 2
	/// and 4 passes both this check and PartnerHasLowJob.
	/// </summary>
	private static CanExecuteResult PartnerHasHighJob(ActionInfo i, bool automatic) {
		if (!Partner(i).Jobs.Any(j => j.Level >= 3))
			return CanExecuteResult.Hidden;
		return CanExecuteResult.Valid;
	}

	private static CanExecuteResult PartnerHasLowJob(ActionInfo i, bool automatic) {
		if (!Partner(i).Jobs.Any(j => j.Level < 3))
			return CanExecuteResult.Hidden;
		return CanExecuteResult.Valid;
	}

	/// <summary>
	/// CreateMakeFunOfAction and CreateChastiseAction dereference GetPersonality(), so only
	/// intolerances that pass this check should be passed to them.
	/// </summary>
	private static bool IntoleranceHasPersonality(FoodType.FoodIntolerance intolerance) {
		return intolerance.GetPersonality() != null;
	}

	/// <summary>
	/// Availability is checked at run time by CanMakeFunOfPersonality for the intolerance's
	/// personality, while the action id embeds that personality's name.
	/// </summary>
	private static ActionType CreateMakeFunOfAction(FoodType.FoodIntolerance intolerance) {
		return Register(TalkAction.CreateMean("MakeFunOf" + intolerance.GetPersonality().Name, _ => 30, new TalkAction.TalkSettings {
			FriendshipGain = _ => 6000,
			GoBadlyChance = _ => 3,
			TalkMinutes = 5,
			EmoteCategory = EmoteCategory.Travel | EmoteCategory.Negative,
			SpeakStyle = SpeakStyle.Angry | SpeakStyle.Childish | SpeakStyle.Confident,
			PartnerSpeakStyle = SpeakStyle.Angry | SpeakStyle.Annoyed | SpeakStyle.Confused | SpeakStyle.Sad,
			CanExecute = (i, _) => CanMakeFunOfPersonality(i, intolerance.GetPersonality())
		}));
	}

	/// <summary>
	/// Unlike the make-fun-of variant, this action is gated only by RequiredPersonality, so the
	/// speaker must have the personality tied to the intolerance.
	/// </summary>
	private static ActionType CreateChastiseAction(FoodType.FoodIntolerance intolerance) {
		return Register(TalkAction.CreateMean("ChastiseForNotBeing" + intolerance.GetPersonality().Name, _ => 30, new TalkAction.TalkSettings {
			FriendshipGain = _ => 6000,
			GoBadlyChance = _ => 4,
			TalkMinutes = 10,
			EmoteCategory = EmoteCategory.Travel | EmoteCategory.Negative,
			SpeakStyle = SpeakStyle.Angry | SpeakStyle.Annoyed | SpeakStyle.Confident,
			PartnerSpeakStyle = SpeakStyle.Annoyed | SpeakStyle.Bored | SpeakStyle.Sad,
			RequiredPersonality = intolerance.GetPersonality()
		}));
	}

	/// <summary>
	/// An asexual partner raises the returned value from 0.6 to 2.5.
	/// </summary>
	private static float GetAsexualPartnerChance(ActionInfo i) {
		return Partner(i).HasPersonality(PersonalityType.Asexual) ? 2.5F : 0.6F;
	}

	private static CanExecuteResult IsNotEmbarrassed(ActionInfo i, bool automatic) {
		return IsNotEmotional(i, new[] {EmotionType.Embarrassed});
	}

	/// <summary>
	/// Either person already dating anyone hides the action, including dating each other. Otherwise
	/// the relationship needs a romance of at least 0.75.
	/// </summary>
	private static CanExecuteResult CanAskToDate(ActionInfo i, bool automatic) {
		if (i.Person.Relationships.Any(r => r.Dating) || Partner(i).Relationships.Any(r => r.Dating))
			return CanExecuteResult.Hidden;
		// A missing relationship record also hides the action.
		Relationship relationship = Relationship(i, false);
		if (relationship == null || relationship.Dating || !(relationship.RomancePercentage >= 0.75F))
			return CanExecuteResult.Hidden;
		return CanExecuteResult.Valid;
	}

	/// <summary>
	/// InvokeForBoth runs the body for each direction, so both Relationship records get Dating set
	/// and both people get the StartedDating emotion for two days.
	/// </summary>
	private static void OnStartedDating(Action action, Person partner) {
		Action.InvokeForBoth(action.Person, partner, (first, second) => {
			first.GetRelationship(second, true).Dating = true;
			first.AddEmotion(EmotionModifier.StartedDating, 6, TimeSpan.FromDays(2), action.Type, false);
		});
		ProgramConfig.Logger.Info(action.Person.FullName + " and " + partner.FullName + " started dating");
	}

	private static CanExecuteResult CanGoToBedTogether(ActionInfo i, bool automatic) {
		// After the four base checks pass, the lambda requires the pair to be dating or to have a
		// romance of at least 0.75, plus a reachable free double bed.
		return CanExecuteAll(i, automatic, new CanExecuteDelegate[] {IsReadyForRomance, CanBeSexual, CanDoSocialAction, IsEmptyHanded}).BothValid(() => {
			Relationship relationship = Relationship(i, false);
			if (relationship == null || !relationship.Dating && relationship.RomancePercentage < 0.75F)
				return CanExecuteResult.Hidden;
			var beds = Action.FindAllFreeFurniture(i.Person, ObjectCategory.DoubleBed, null, true, i.GoalMap);
			// The bed must have exactly two free spots for this category, so a double bed with one
			// side already taken does not count.
			if (!beds.Any(b => b.GetFreeActionSpots(i.Person, ObjectCategory.DoubleBed).Count() == 2))
				return CanExecuteResult.Hidden;
			return CanExecuteResult.Valid;
		});
	}

	/// <summary>
	/// Asexual people get a weight of 5 instead of 50.
	/// </summary>
	private static float GetRomanticWeight(Person person) {
		return person.HasPersonality(PersonalityType.Asexual) ? 5 : 50;
	}

	private static CanExecuteResult CanKiss(ActionInfo i, bool automatic) {
		return CanExecuteAll(i, automatic, new CanExecuteDelegate[] {IsReadyForRomance, CanDoSocialAction}).BothValid(() => {
			Relationship relationship = Relationship(i, false);
			// Kissing needs a romance of only 0.5, a lower bar than the 0.75 used for dating and
			// bed checks.
			if (relationship != null && !(relationship.RomancePercentage < 0.5F))
				return CanExecuteResult.Valid;
			return CanExecuteResult.Hidden;
		});
	}

	/// <summary>
	/// The FirstKiss label is shown until the relationship holds a HadFirstKiss memory, and also
	/// whenever no relationship exists.
	/// </summary>
	private static string GetKissDisplayName(string name, ActionInfo i) {
		Relationship relationship = Relationship(i, false);
		var hadFirstKiss = relationship != null && relationship.GetMemories<Memory>(MemoryType.HadFirstKiss, true).Any();
		if (!hadFirstKiss)
			return Localization.Get(LnCategory.Actions, "FirstKiss");
		return name;
	}

	private static CanExecuteResult CanAdmitCheating(ActionInfo i, bool automatic) {
		// The person must carry a WasRomanticWithSomeoneElse memory, and the final answer then
		// depends on AreDating.
		return i.Person.GetMemories<Memory>(MemoryType.WasRomanticWithSomeoneElse).Any() ? AreDating(i, automatic) : CanExecuteResult.Hidden;
	}

	private static void AdmitCheating(Action action, Person partner) {
		Notifications.Add(partner, Localization.Get(LnCategory.Ui, "AdmittedToBeingRomanticWithSomeoneElse", action.Person.FirstName, partner.FirstName), NotifType.Info);
		// Removing the memory is what lets CanAdmitCheating hide the action once no such memory
		// remains. The CheatedOn emotion given to the partner below is what CanBreakUp looks for
		// in automatic breakups.
		action.Person.RemoveMemory<Memory>(MemoryType.WasRomanticWithSomeoneElse, 0, null);
		action.Person.AddEmotion(EmotionModifier.AdmittedToCheating, 3, TimeSpan.FromDays(1), action.Type, false);
		partner.AddEmotion(EmotionModifier.CheatedOn, 5, TimeSpan.FromDays(3), action.Type, false);
	}

	/// <summary>
	/// i may be null. The first memory's person fills the {0} placeholder, falling back to the
	/// localized "Someone".
	/// </summary>
	private static string GetAdmitCheatingDisplayName(string name, ActionInfo i) {
		var other = i?.Person.GetMemories<Memory>(MemoryType.WasRomanticWithSomeoneElse).FirstOrDefault()?.Info.GetActionObject<Person>(true)?.FullName;
		return string.Format(name, other ?? Localization.Get(LnCategory.Ui, "Someone"));
	}

	private static CanExecuteResult CanBreakUp(ActionInfo i, bool automatic) {
		// An automatic breakup needs the AiRelationships save option and a CheatedOn modifier,
		// while a player-chosen breakup only needs AreDating.
		if (automatic) {
			if (!PerSaveOptions.Instance.AiRelationships || !i.Person.HasEmotionModifier(EmotionModifier.CheatedOn))
				return CanExecuteResult.Hidden;
		}
		return AreDating(i, automatic);
	}

	private static void OnBrokeUp(Action action, Person partner) {
		// Both sides' records are cleared, since each person holds a separate Relationship to the
		// other.
		action.Person.GetRelationship(partner, true).Dating = false;
		partner.GetRelationship(action.Person, true).Dating = false;
		partner.AddEmotion(EmotionModifier.BrokenUpWith, 9, TimeSpan.FromDays(2), action.Type, false);
		// Mean people skip the BrokeUpWithSomeone emotion, while the partner always gets
		// BrokenUpWith at intensity 9.
		if (!action.Person.HasPersonality(PersonalityType.Mean))
			action.Person.AddEmotion(EmotionModifier.BrokeUpWithSomeone, 6, TimeSpan.FromDays(2), action.Type, false);
		// A notification is added only for breakups that started automatically.
		if (action.StartedAutomatically)
			Notifications.Add(action.Person, Localization.Get(LnCategory.Ui, "AutomaticBreakup", action.Person.FirstName, partner.FirstName), NotifType.Info);
	}

	private static CanExecuteResult CanToggleTryingForBaby(ActionInfo i, bool automatic) {
		Relationship relationship = Relationship(i, false);
		if (relationship == null)
			return CanExecuteResult.Hidden;
		var romantic = relationship.Dating || relationship.RomancePercentage >= 0.75F;
		// The two abilities must complement each other in either order. For example, two people
		// who can both only GetPregnant are hidden.
		var canConceive = i.Person.PregnancyAbility == PregnancyAbility.GetPregnant && relationship.Partner.PregnancyAbility == PregnancyAbility.GetOthersPregnant ||
		                  i.Person.PregnancyAbility == PregnancyAbility.GetOthersPregnant && relationship.Partner.PregnancyAbility == PregnancyAbility.GetPregnant;
		if (!romantic || !canConceive)
			return CanExecuteResult.Hidden;
		// If the pair is already trying, the action stays Valid so they can stop. Starting
		// additionally needs room in the household.
		return CanBeSexual(i, automatic).BothValid(() => relationship.TryingForBaby ? CanExecuteResult.Valid : HasSpaceInHousehold(i, automatic));
	}

	private static void OnToggledTryingForBaby(Action action, Person partner) {
		Relationship relationship = action.Person.GetRelationship(partner, true);
		// Both records are set to the negation of the initiator's value, so they end up equal even
		// if they differed before.
		partner.GetRelationship(action.Person, true).TryingForBaby = relationship.TryingForBaby = !relationship.TryingForBaby;
		// The Started/Stopped notification appears only when either person belongs to the current
		// household.
		if (action.Person.IsCurrentHousehold || partner.IsCurrentHousehold)
			Notifications.Add(partner, Localization.Get(LnCategory.Ui, (relationship.TryingForBaby ? "Started" : "Stopped") + "TryingForBaby", action.Person.FirstName, partner.FirstName), NotifType.Info);
	}

	private static string GetTryingForBabyDisplayName(string name, ActionInfo i) {
		// With no relationship, the ?? false treats the pair as not trying, so the label shows
		// Start.
		return string.Format(name, Localization.Get(LnCategory.Actions, ((Relationship(i, false)?.TryingForBaby ?? false) ? "Stop" : "Start") + "TryingForBaby"));
	}

}
