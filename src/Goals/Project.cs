/*
 * Tracks a person's named work in progress of a given type. Setting Progress fires a
 * project-completed goal trigger once progress reaches 100. Projects can also earn a daily pay
 * that shrinks each day until the project is archived. The static helpers build the start,
 * continue and scrap action types for a project kind, and they supply the projects those actions
 * may target. The internal OnNewDay pays every project of a person and then lets each one decay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using MLEM.Data.Json;
using MLEM.Extensions;
using TinyLife.Actions;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Uis;
using TinyLife.Utilities;

namespace TinyLife.Goals;

[DataContract]
public class Project : JsonTypeSafeGenericDataHolder
{
    [DataMember] public readonly string Type;
    [DataMember] public readonly string Name;
    [DataMember(EmitDefaultValue = false)] public Quality Quality;

    [DataMember] private float progress;

    /// <summary>
    /// Completion is fixed at a progress of 100, whatever the project type.
    /// </summary>
    public virtual bool Completed => this.Progress >= 100;

    public float Progress
    {
        get => this.progress;
        set
        {
            // The old state is read before the write, so OnCompleted fires only when the value
            // crosses from incomplete to complete. Setting a higher value on a finished project,
            // or going below 100 and back, behaves accordingly.
            bool oldComplete = this.Completed;
            this.progress = value;
            if (oldComplete != this.Completed && this.Completed)
                this.OnCompleted();
        }
    }

    [DataMember(EmitDefaultValue = false)] public float DailyPay { get; protected set; }
    [DataMember(EmitDefaultValue = false)] public float DailyPayReductionFactor { get; protected set; }

    public Person Person { get; protected set; }

    [DataMember] public bool Archived { get; protected set; }

    public Project(Person person, string type, string name)
    {
        this.Person = person;
        this.Type = type;
        this.Name = name;
    }

    public virtual bool Validate(Person person)
    {
        // Person is not a data member, so it has to be set again here after loading.
        this.Person = person;
        return true;
    }

    public virtual void MakeProgress(float amount, float speedMultiplier, ActionInfo info = null,
        SkillType skill = null, float levelModifier = 0.1f)
    {
        this.Progress += amount * this.Person.GetEfficiencyModifier(speedMultiplier, info, skill, levelModifier);
    }

    public virtual void Remove()
    {
        this.Person.Projects.Remove(this);
    }

    /// <summary>
    /// For example, pay 10 with factor 0.5 falls to 5, 2.5, 1.25, then 0.625. Since that is below
    /// 1, the project is archived and its pay is set to 0, and the early return keeps it from
    /// changing again.
    /// </summary>
    public virtual void OnNewDay()
    {
        if (this.DailyPay <= 0)
            return;

        this.DailyPay *= 1 - this.DailyPayReductionFactor;
        if (this.DailyPay < 1)
        {
            this.Archived = true;
            this.DailyPay = 0;
        }
    }

    protected virtual void OnCompleted()
    {
        IGoalTriggerable.Trigger(this.Person.GetCurrentGoals(), this, GoalTrigger.ProjectCompleted, true, this, 1f);
    }

    public void SetDailyPay(float amount, float dailyReductionFactor, bool influencedByQuality = true)
    {
        if (influencedByQuality)
        {
            // Quality raises or lowers the pay by its price modifier. The reduction factor is
            // multiplied by 1.5 minus the chance modifier, so a higher chance modifier gives
            // slower decay.
            amount *= this.Quality.GetPriceModifier();
            dailyReductionFactor *= 1.5f - this.Quality.GetChanceModifier();
        }

        this.DailyPay = amount;
        this.DailyPayReductionFactor = dailyReductionFactor;
    }

    public struct ActionSettings
    {
        public string Name;
        public ObjectCategory Context;
        public string Type;
        public Type ConstructedType;
        public Type ConstructedTypeScrap;
        
        public ActionType.CanExecuteDelegate CanExecute;
        public (SkillType skill, int level) RequiredSkill;
        public AgeGroup RequiredAges;
        
        public Func<Project, string> ProjectDisplayName;
        
        public Predicate<Project> CanContinue;
        public Predicate<Project> IncludeProject;

        public ActionSettings(string name, ObjectCategory context, string type, Type constructedType)
        {
            this.Name = name;
            this.Context = context;
            this.Type = type;
            this.ConstructedType = constructedType;
        }
    }

    public static IEnumerable<ActionType.TypeSettings> CreateActions(ActionSettings settings)
    {
        // Unset settings fall back to defaults. Every person may execute the action. Only
        // non-archived, unpaid projects are included. Only incomplete projects can be continued.
        ActionType.CanExecuteDelegate canExecute = settings.CanExecute ?? ((_, _) => CanExecuteResult.Valid);
        Predicate<Project> includeProject = settings.IncludeProject ?? (project => !project.Archived && project.DailyPay <= 0);
        Predicate<Project> canContinue = settings.CanContinue ?? (p => !p.Completed);

        // The base action takes no project argument. The Continue variant offers only projects
        // that pass both the include and continue checks.
        List<ActionType.TypeSettings> types = new List<ActionType.TypeSettings>
        {
            new ActionType.TypeSettings(settings.Name, settings.Context, settings.ConstructedType)
            {
                CanExecute = canExecute,
                RequiredSkill = settings.RequiredSkill,
                RequiredAges = settings.RequiredAges
            },
            new ActionType.TypeSettings(settings.Name + "Continue", settings.Context, settings.ConstructedType)
            {
                CanExecute = canExecute,
                PossibleArguments = (i, _) => GetPossibleArguments(i, settings.Type, p => includeProject(p) && canContinue(p), settings.ProjectDisplayName),
                RequiredSkill = settings.RequiredSkill,
                RequiredAges = settings.RequiredAges
            }
        };

        // A Scrap action exists only when a scrap type is given. It skips the continue check, so
        // completed projects can still be scrapped.
        if (settings.ConstructedTypeScrap != null)
            types.Add(new ActionType.TypeSettings(settings.Name + "Scrap", settings.Context, settings.ConstructedTypeScrap)
            {
                CanExecute = canExecute,
                PossibleArguments = (i, _) => GetPossibleArguments(i, settings.Type, includeProject, settings.ProjectDisplayName),
                RequiredSkill = settings.RequiredSkill,
                RequiredAges = settings.RequiredAges
            });

        return types;
    }

    public static IEnumerable<ActionArgument> GetPossibleArguments(ActionInfo info, string type, Predicate<Project> condition = null, Func<Project, string> projectDisplayName = null)
    {
        // By default the display name is the project name with its progress, cast to int, e.g.
        // 57.9 shows as 57. The text is built lazily each time it is shown.
        return info.Person.GetProjects(type).Where(p => condition == null || condition(p)).Select(p =>
            new ActionArgument(p.Name, p.Name) { DisplayName = () => ((projectDisplayName?.Invoke(p) ?? p.Name + " ("+Localization.Get(LnCategory.Ui, "PercentDone", (int)p.Progress)+")")) });
    }

    public static void OpenNamePrompt(Actions.Action action, string type, Action<Project> onNameChosen, string defaultName = null)
    {
        // The name validator rejects any name this person already uses for a project of the same
        // type.
        action.OpenTextPrompt(Localization.Get(LnCategory.Ui, type + "Name", action.Person.FirstName),
            name =>
            {
                Project project = action.Person.StartProject(new Project(action.Person, type, name));
                onNameChosen?.Invoke(project);
            },
            s => action.Person.GetProject(type, s) == null,
            defaultText: defaultName);
    }

    public static void OpenScrapPrompt(Actions.Action action, string type, string name, System.Action onScrapped = null)
    {
        action.OpenYesNoPrompt(Localization.Get(LnCategory.Ui, "Scrap" + type + "AreYouSure", action.Person.FirstName, name), () =>
        {
            // If the project is no longer found, nothing is removed, but onScrapped still runs.
            action.Person.GetProject(type, name)?.Remove();
            onScrapped?.Invoke();
        });
    }

    internal static void OnNewDay(Person person)
    {
        float earnings = 0;
        List<string> entries = new List<string>();
        // Iterates over an array copy ordered by pay, so the notification lists the highest-paying
        // projects first.
        foreach (Project project in person.Projects.OrderByDescending(p => p.DailyPay).ToArray())
        {
            // Only whole amounts are paid, e.g. 12.8 pays 12. Pay is taken before
            // project.OnNewDay, so today uses the value from before the decay.
            int floored = project.DailyPay.Floor();
            if (floored > 0)
            {
                entries.Add($"  - {project.Name} ({floored:C})");
                earnings += floored;
                person.EarnMoney(floored, project);
            }
            project.OnNewDay();
        }

        // Money is earned for any person, but only the current household is notified.
        if (entries.Count > 0 && person.IsCurrentHousehold)
            Notifications.Add(person, Localization.Get(LnCategory.Ui, "RoyaltyPayment", person.FullName, earnings.ToString("C"), string.Join('\n', entries)), NotifType.Info);
    }
}
