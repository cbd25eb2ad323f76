/*
 * Tracks one person's employment in a JobType: level, performance, raises, vacation and daily
 * tasks. Update runs every tick to announce upcoming work, pay out and count down vacation when
 * work hours end, punish absence and grant weekly vacation days. UpdateWorking runs during a
 * WorkAction to raise performance, and AddPerformance turns crossed thresholds into promotion,
 * raise or demotion. Person is not serialized, so Validate must set it after loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using MLEM.Data.Json;
using MLEM.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using TinyLife.Actions;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Uis;
using TinyLife.Utilities;

namespace TinyLife.Goals;

[DataContract]
public class Job : JsonTypeSafeGenericDataHolder
{
	/// <summary>
	/// Handlers receive the per-hour performance rate by reference and may change it before it is
	/// applied.
	/// </summary>
	public delegate void JobPerformanceDelegate(WorkAction action, TimeSpan passedInGame, ref float performance);

	public static event JobPerformanceDelegate OnGetWorkingPerformance;

	[DataMember]
	public readonly JobType Type;

	private static readonly Random Random = new();

	[DataMember]
	private TimeSpan choicePromptTimer;

    [DataMember]
    public float Performance { get; internal set; } = 0.5f;

    [DataMember]
    public int Level { get; private set; }

	/// <summary>
	/// Example: level 2 with one raise needs 1 + 0.5 + 0.25 = 1.75.
	/// </summary>
	public float RequiredPromotionPerformance => 1 + (this.Level * 0.25f) + (this.AmountOfRaises * 0.25f);

    [DataMember]
	public GoalSet DailyTasks { get; private set; }

    [DataMember]
	public int AmountOfRaises { get; private set; }

	/// <summary>
	/// Example: a base pay of 10 at level 2 with one raise gives 10 × 1.6 = 16.
	/// </summary>
	public float CurrentHourlyPay => this.Type.HourlyPay * (1 + (this.Level * 0.25f) + (this.AmountOfRaises * 0.1f));

    [DataMember]
    public int DaysOnVacation { get; private set; }

	[DataMember]
	public int VacationDaysAvailable = 3;
	[DataMember]
	private float vacationPayModifier;

	public Person Person { get; private set; }

	public Job(JobType type, Person person, int level)
	{
		this.Type = type;
		this.Person = person;
		this.Level = level;
		if (type?.DailyTasks != null)
			this.DailyTasks = type.DailyTasks.Construct();
	}

	public void Update(TimeSpan passedInGame)
	{
		var time = this.Person.Map.Time;
		var aheadTime = time + TimeSpan.FromHours(1);
		var prevTime = time - TimeSpan.FromHours(12);

		// Fires once, on the tick whose one-hour lookahead crosses into work hours. It is skipped
		// while on vacation.
		if (this.DaysOnVacation <= 0 && !this.Type.IsTimeToWork(aheadTime) && this.Type.IsTimeToWork(aheadTime + passedInGame))
			this.Type.OnWorkStartsInAnHour(this);

		// True only on the tick that leaves work hours, since the time one tick back was inside
		// them.
		if (this.Type.IsTimeToWork(time - passedInGame) && !this.Type.IsTimeToWork(time))
		{
			this.Type.OnWorkHoursOver(this);
			if (this.DaysOnVacation > 0)
			{
				var pay = this.CurrentHourlyPay * this.Type.WorkHours.Length() * this.vacationPayModifier;
				if (pay > 0)
				{
					this.Person.EarnMoney(pay, this);
					if (this.Person.IsCurrentHousehold)
						Notifications.Add(this.Person, Localization.Get(LnCategory.Ui, this.Type.GetLocalizationKey("VacationPay"), this.Person.FullName, pay.ToString("C")), NotifType.Info);
				}
				// Each end of work hours uses up one vacation day, paid or not.
				this.DaysOnVacation--;
			}
		}

		// Being in work hours without a WorkAction costs 0.05 per in-game hour, so two missed
		// hours subtract 0.1.
		if (this.DaysOnVacation <= 0 && this.Type.IsTimeToWork(time))
			if (!Enumerable.Any(this.Person.CurrentActions, a => a is WorkAction))
				this.AddPerformance((float)passedInGame.TotalHours * -0.05f);
		
		// add one off-day per week
		if ((prevTime - passedInGame).Days != prevTime.Days && prevTime.Weekday() == DayOfWeek.Friday && this.VacationDaysAvailable < 20)
		{
			this.VacationDaysAvailable++;
			if (this.VacationDaysAvailable == 1)
				this.Person.AddEmotion(EmotionModifier.VacationDaysAgain, 4, TimeSpan.FromHours(2), this.Type);
			if (this.Person.IsCurrentHousehold)
				Notifications.Add(Person, Localization.Get(LnCategory.Ui, this.Type.GetLocalizationKey("VacationDayReceived"), Person.FullName, this.VacationDaysAvailable), NotifType.Info);
		}
	}

	public void UpdateWorking(WorkAction action, TimeSpan passedInGame, float speedMultiplier)
	{
		// Base 0.01 plus 0.0075 per need at 60% or more. Four such needs give 0.04, a positive
		// emotion raises that to 0.06, and Ambitious to 0.075 per in-game hour.
		var perf = 0.01f + (this.Person.Needs.Values.Count(n => n.Percentage >= 0.6f) * 0.0075f);
		if (this.Person.Emotion.Category == EmotionType.TypeCategory.Positive)
			perf *= 1.5f;
		if (this.Person.HasPersonality(PersonalityType.Lazy))
			perf *= 0.9f;
		if (this.Person.HasPersonality(PersonalityType.Ambitious))
			perf *= 1.25f;
		if (this.DailyTasks != null)
			perf *= MathHelper.Lerp(1, this.DailyTasks.GetProgress(), this.Type.DailyTaskImportance);
		OnGetWorkingPerformance?.Invoke(action, passedInGame, ref perf);
		this.AddPerformance((float)passedInGame.TotalHours * perf);
		
		if (this.Type.ChoicePrompts != null && this.Person.IsCurrentHousehold && !Debug.SkipChoicePrompts)
		{
			this.choicePromptTimer += passedInGame;
			// Once an hour has built up there is a 10% chance of a prompt, and the timer resets
			// either way.
			if (this.choicePromptTimer.TotalHours >= 1)
			{
				if (Random.NextSingle() <= 0.1f)
					action.OpenChoicePrompt(Random.GetRandomEntry(this.Type.ChoicePrompts));
				this.choicePromptTimer = TimeSpan.Zero;
			}
		}
		this.Type.UpdateWorking(this, action, passedInGame, speedMultiplier);
		this.Person.AddMemory<Memory>(MemoryType.WorkedAtJob[this.Type], action.Info);
	}

    public void AddPerformance(float performance)
    {
        this.Performance += performance;
        if (this.Performance >= this.RequiredPromotionPerformance)
        {
            if (this.HasRequiredPromotionSkills())
            {
                // At max level AddLevel returns false, so a raise is tried instead. The threshold
                // is read after the change, so performance becomes half the new requirement; if
                // neither succeeds, performance stays above the threshold.
                if (this.AddLevel(1) || this.GetRaise())
                    this.Performance = this.RequiredPromotionPerformance / 2;
            }
            else
                this.Performance = this.RequiredPromotionPerformance;
        }
        else if (this.Performance < 0)
        {
            // Falling below zero demotes and restarts at 0.25. If no lower level is possible,
            // performance is held at 0.
            if (this.AddLevel(-1))
                this.Performance = 0.25f;
            else
                this.Performance = 0;
        }
    }

	public bool AddLevel(int level)
	{
		// level is a change, not a target. The result is capped at MaxLevel and can drop below
		// zero only when the job type allows quitting or firing.
		var newLev = MathHelper.Min(this.Level + level, this.Type.MaxLevel);
		if (!this.Type.CanQuitOrBeFired && newLev < 0)
			newLev = 0;

		if (this.Level == newLev)
			return false;
		this.Level = newLev;
		this.Type.OnLevelChanged(this, level);
		
		if (this.Level < 0)
		{
			this.Person.RemoveJob(this.Type);
			this.Person.AddEmotion(EmotionModifier.Fired, 6, TimeSpan.FromDays(3), this.Type);
			if (this.Person.IsCurrentHousehold)
				Notifications.Add(this.Person, Localization.Get(LnCategory.Ui, this.Type.GetLocalizationKey("Fired"),
					this.Person.FullName, this.Type.GetDisplayName(null)), NotifType.Warning);
			ProgramConfig.Logger.Info($"{this.Person.FullName} was fired from {this.Type.Name}");
		}
		else
		{
			if (level > 0)
			{
				// The promotion bonus is 30 hours of the new hourly pay.
				var reward = this.CurrentHourlyPay * 30;
				this.Person.Money += reward;
				this.Person.AddMemory<Memory>(MemoryType.PromotionOrRaise);
				if (this.Person.IsCurrentHousehold)
					Notifications.Add(this.Person, Localization.Get(LnCategory.Ui, this.Type.GetLocalizationKey("Promoted"), this.Person.FullName, this.Type.GetDisplayName(this.Level), reward.ToString("C")), NotifType.VeryPositive);
			}
			else if (this.Person.IsCurrentHousehold)
				Notifications.Add(this.Person, Localization.Get(LnCategory.Ui, this.Type.GetLocalizationKey("Demoted"), this.Person.FullName, this.Type.GetDisplayName(this.Level)), NotifType.Warning);
			ProgramConfig.Logger.Info($"{this.Person.FullName} was {(level < 0 ? "demoted" : "promoted")} to level {this.Level} of {this.Type.Name}");
		}

		return true;
	}

	public bool GetRaise()
	{
		// Raises come only at the top level and when the type allows them.
		if (this.Level < this.Type.MaxLevel)
			return false;
		if (!this.Type.CanGetRaise)
			return false;

		this.AmountOfRaises++;
		this.Type.OnRaiseReceived(this);
		this.Person.AddMemory<Memory>(MemoryType.PromotionOrRaise);
		
		if (this.Person.IsCurrentHousehold)
			Notifications.Add(this.Person, Localization.Get(LnCategory.Ui, this.Type.GetLocalizationKey("GotRaise"), this.Person.FullName, Localization.Get(LnCategory.Ui, "PerHour", this.CurrentHourlyPay.ToString("C"))), NotifType.VeryPositive);

		return true;
	}

	public bool HasRequiredPromotionSkills()
	{
		foreach (var (skill, level) in this.Type.GetRequiredPromotionSkills(this))
			if (!this.Person.HasSkillLevel(skill, level))
				return false;
		return true;
	}

	/// <summary>
	/// Searches every map in the neighborhood for other people holding a job of the same type.
	/// </summary>
	public IEnumerable<Person> GetCoworkers()
		=> this.Person.Map.Neighborhood.Values.SelectMany(m => m.GetPeople())
			.Where(p => p != this.Person && p.Jobs.Any(j => j.Type == this.Type));

	public IEnumerable<Person> GetCoworkersAtWork()
		=> this.GetCoworkers().Where(p => p.CurrentActions.Any(a => a is WorkAction {Job.Type: var type} && type == this.Type));

	public bool Validate(Person person)
	{
		this.Person = person;
		if (this.Type == null)
			return false;
		if (this.Type.DailyTasks != null)
		{
			// A stored set that fails validation is dropped. A null set compares as null rather
			// than false, and the next line rebuilds either case.
			if (this.DailyTasks?.Validate(this.Type.DailyTasks) == false)
				this.DailyTasks = null;
			this.DailyTasks ??= this.Type.DailyTasks.Construct();
		}
		else
			this.DailyTasks = null;

		return true;
	}

	public void StartVacation(int days, float payModifier = 1)
	{
		// Days add up across calls, but the pay modifier is replaced and applies to all remaining
		// days.
		this.DaysOnVacation += days;
		this.vacationPayModifier = payModifier;
	}
}
