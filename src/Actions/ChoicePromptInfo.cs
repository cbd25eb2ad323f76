/*
 * Describes a named prompt with options and turns each option into a button. Pressing a button
 * rolls a random number against that option's success chance, runs the success or failure action,
 * posts a notification and closes the prompt. Localization keys are built by joining the prompt
 * name, the option name and an optional "Success" or "Fail" suffix. GetLocalizationStrings lists
 * exactly those keys.
 */
using Microsoft.Xna.Framework;
using MLEM.Ui;
using MLEM.Ui.Elements;
using System;
using System.Collections.Generic;
using System.Linq;
using TinyLife.Emotions;
using TinyLife.Goals;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Uis;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Actions;

public class ChoicePromptInfo(string name, params ChoicePromptInfo.Option[] options)
{
	private static readonly Random Random = new();

	public readonly string Name = name;
	public readonly Option[] Options = options;

	public IEnumerable<Element> CreatePromptContent(Person person, CoveringGroup prompt)
	{
		foreach (var option in this.Options)
		{
			yield return new Button(Anchor.AutoLeft, new Vector2(1, 12), Localization.Get(LnCategory.ChoicePrompts, this.Name + option.Name))
			{
				OnPressed = _ =>
				{
					// NextSingle returns a value in [0, 1), so any chance of 1 or more always
					// succeeds.
					var successful = Random.NextSingle() <= option.SuccessChance(person);
					option.Execute(this, person, successful);
					// The prompt may be null, so the buttons also work without a covering group to
					// close.
					prompt?.Close();
				},
				PositionOffset = new Vector2(0, 1),
			};
		}
	}

	internal IEnumerable<string> GetLocalizationStrings()
	{
		yield return this.Name;
		foreach (var option in this.Options)
		{
			yield return this.Name + option.Name;
			yield return this.Name + option.Name + "Success";
			yield return this.Name + option.Name + "Fail";
		}
	}

	public class Option(string name, Action<ChoicePromptInfo, Person> successAction, Action<ChoicePromptInfo, Person> failAction, Func<Person, float> successChance)
	{
		public readonly string Name = name;
		public readonly Action<ChoicePromptInfo, Person> SuccessAction = successAction;
		public readonly Action<ChoicePromptInfo, Person> FailAction = failAction;
		public readonly Func<Person, float> SuccessChance = successChance;

		/// <summary>
		/// Uses a job-performance payout. The job is chosen by MaxBy on a bool key: the first job
		/// that is not on vacation and is in working hours wins, and if none match, the first job
		/// is used. A gain or loss above zero changes performance and gives the stronger emotion;
		/// otherwise only the milder emotion is added.
		/// </summary>
		public Option(string name, Func<Person, float> jobPerformanceGained, Func<Person, float> jobPerformanceLost, Func<Person, float> successChance) : this(name, (_, p) =>
		{
			var job = p.Jobs.MaxBy(j => j.DaysOnVacation <= 0 && j.Type.IsTimeToWork(p.Map.Time));
			var gained = jobPerformanceGained(p);
			if (gained > 0)
			{
				p.AddEmotion(EmotionModifier.JobChoicePromptSuccessPerformance, 4, TimeSpan.FromHours(8), job.Type);
				job.AddPerformance(gained);
			}
			else
				p.AddEmotion(EmotionModifier.JobChoicePromptSuccess, 2, TimeSpan.FromHours(8), job.Type);
		}, (_, p) =>
		{
			var job = p.Jobs.MaxBy(j => j.DaysOnVacation <= 0 && j.Type.IsTimeToWork(p.Map.Time));
			var lost = jobPerformanceLost(p);
			if (lost > 0)
			{
				p.AddEmotion(EmotionModifier.JobChoicePromptFailedPerformance, 5, TimeSpan.FromHours(8), job.Type);
				job.AddPerformance(-lost);
			}
			else
				p.AddEmotion(EmotionModifier.JobChoicePromptFailed, 3, TimeSpan.FromHours(8), job.Type);
		}, successChance)
		{
		}

		/// <summary>
		/// The chance is the base value, plus .25 if the person's current emotion matches, plus .05
		/// per skill level. For example, a base of .5 with a matching emotion and skill level 3
		/// gives .5 + .25 + .15 = .9. Totals above 1 always succeed.
		/// </summary>
		public Option(string name, EmotionType successIncreaseEmotion = null, SkillType successIncreaseSkill = null, float jobPerformanceGained = .1F, float jobPerformanceLost = .1F, float successChance = .5F) : this(name, _ => jobPerformanceGained, _ => jobPerformanceLost, p =>
		{
			var chance = successChance;
			if (p.Emotion == successIncreaseEmotion)
				chance += .25F;
			if (successIncreaseSkill is not null)
				chance += p.GetSkillLevel(successIncreaseSkill) * .05F;
			return chance;
		})
		{
		}

		public void Execute(ChoicePromptInfo info, Person person, bool successful)
		{
			ProgramConfig.Logger.Trace($"Executing choice prompt {info.Name} option {this.Name} for {person.FullName} which {(successful ? "succeeded" : "failed")}");

			if (successful)
			{
				// Either action may be null; in that case only the notification is shown.
				this.SuccessAction?.Invoke(info, person);
				Notifications.Add(person, Localization.Get(LnCategory.ChoicePrompts, info.Name + this.Name + "Success", person.FirstName));
			}
			else
			{
				this.FailAction?.Invoke(info, person);
				Notifications.Add(person, Localization.Get(LnCategory.ChoicePrompts, info.Name + this.Name + "Fail", person.FirstName));
			}
		}
	}
}
