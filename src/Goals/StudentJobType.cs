/*
 * Defines a school job for students. A weekday timetable decides which skill is trained during
 * each part of the school hours. Daily homework is tracked as one manual-progress goal. After each
 * school day, random and performance-based emotions are added, and level changes show up as grade
 * emotions. Students cannot quit, be fired or get raises.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using MLEM.Textures;
using TinyLife.Actions;
using TinyLife.Emotions;
using TinyLife.Skills;
using TinyLife.Utilities;

namespace TinyLife.Goals;

public class StudentJobType : JobType
{
    /// <summary>
    /// Days missing from this table, such as weekends, give no skill gain.
    /// </summary>
    public static readonly Dictionary<DayOfWeek, List<SkillType>> Schedule = new()
    {
        { DayOfWeek.Monday, [SkillType.Writing, SkillType.Reasoning] },
        { DayOfWeek.Tuesday, [SkillType.Cooking, SkillType.Writing] },
        { DayOfWeek.Wednesday, [SkillType.Painting, SkillType.Fitness] },
        { DayOfWeek.Thursday, [SkillType.Charisma, SkillType.Reasoning] },
        { DayOfWeek.Friday, [SkillType.Writing, SkillType.Fitness] }
    };

    public StudentJobType(string name, TextureRegion icon, float hourlyPay, (int, int) workHours, params DayOfWeek[] offWorkDays) : base(name, icon, hourlyPay, workHours, offWorkDays)
    {
        this.DailyTasks = new GoalSetInfo(
            new GoalInfo("DoHomework", (set, info) => new ManualProgressGoal(set, info)));
        this.DailyTaskImportance = 0.6f;

        this.HasSpecialLocalization = true;

        this.CanQuitOrBeFired = false;
        this.CanGetRaise = false;

        this.MaxLevel = 4;
    }

    public override void OnWorkFinished(Job job, WorkAction action)
    {
        // A draw of 0.25 or less gives a rough day, and a draw above 0.25 up to 0.5 gives a fun
        // day. Anything higher adds no day emotion.
        float mood = Actions.Action.Random.NextSingle();
        if (mood <= 0.25F)
            action.Person.AddEmotion(EmotionModifier.RoughSchoolDay, 3, TimeSpan.FromHours(2), job.Type);
        else if (mood <= 0.5F)
            action.Person.AddEmotion(EmotionModifier.FunSchoolDay, 3, TimeSpan.FromHours(2), job.Type);

        if (job.Level <= 0 && job.Performance <= 0.25F)
            action.Person.AddEmotion(EmotionModifier.TerribleAtSchool, 4, TimeSpan.FromHours(5), job.Type);
        // Daily task progress at or below 0.75 counts as forgotten homework.
        if (job.DailyTasks.GetProgress() <= 0.75F)
            action.Person.AddEmotion(EmotionModifier.ForgotHomework, 4, TimeSpan.FromHours(2), job.Type);
    }

    public override void OnLevelChanged(Job job, int levelDifference)
    {
        job.Person.AddEmotion(levelDifference < 0 ? EmotionModifier.GradesDown: EmotionModifier.GradesUp, 5, TimeSpan.FromDays(2), job.Type);
    }

    public override void UpdateWorking(Job job, WorkAction action, TimeSpan passedInGame, float speedMultiplier)
    {
        if (!Schedule.TryGetValue(action.Person.Map.Time.Weekday(), out List<SkillType> skills))
            return;

        // The hours since school started, divided by the work hours' Length, give the fraction of
        // the school day passed.
        float customDays = (float) (action.Person.Map.Time.Hours - this.WorkHours.Item1) / this.WorkHours.Length();
        // Outside the school hours the fraction is below 0 or at least 1, and no skill is gained.
        if (customDays is < 0 or >= 1)
            return;

        // The day is split evenly among the listed skills. For example, WorkHours (8, 16) with a
        // Length of 8, at hour 12, gives 0.5, which selects index 1 of two skills.
        SkillType skill = skills[(int) (customDays * skills.Count)];
        action.Person.GainSkill(skill, 10, action.Info, speedMultiplier);
    }
}
