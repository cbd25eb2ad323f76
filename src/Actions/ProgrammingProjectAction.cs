/*
 * Base for actions tied to a named programming project. The project is looked up by type and name
 * on each access rather than stored, and a name prompt opens at initialization when none is found.
 * Each update advances the project's progress alongside the inherited skill and need gains. The
 * action completes once the project reports itself completed, unless discomfort cancels it first.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Extensions;
using System;
using System.Runtime.Serialization;
using TinyLife.Emotions;
using TinyLife.Goals;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Actions;

/// <summary>
/// A default class for anything related to programming projects, at a computer.
/// </summary>
internal abstract class ProgrammingProjectAction : ProgrammingAction {

    /// <summary>
    /// A key such as "App" or "Mod" that, together with ProjectName, identifies the project on the
    /// person.
    /// </summary>
    protected readonly string ProjectType;
    private readonly string[] defaultNameChoices;
    private readonly float progressGain;
    private readonly int needGain;

    /// <summary>
    /// The only serialized project state; the name prompt's callback fills it in.
    /// </summary>
    [DataMember] protected string ProjectName;

    /// <summary>
    /// Resolved again on every read and null until a name is set, so all callers must tolerate
    /// null.
    /// </summary>
    protected Project Project => this.ProjectName == null ? null : this.Person.GetProject(this.ProjectType, this.ProjectName);

    public ProgrammingProjectAction(ActionType type, ActionInfo info, string projectName, int skillGain, float progressGain, int needGain, string projectType, string[] defaultNameChoices = null) : base(type, info, skillGain) {
        this.defaultNameChoices = defaultNameChoices;
        this.ProjectType = projectType;
        this.progressGain = progressGain;
        this.needGain = needGain;
        this.ProjectName = projectName;
    }

    public override float? GetProgress() {
        if (this.Project == null)
            return null;

        // Progress is on a 0–100 scale, for example 40 becomes 0.4.
        return this.Project.Progress / 100f;
    }

    protected override void AndThenInitialize() {
        base.AndThenInitialize();

        if (this.Project == null) {
            // Only preselects a suggestion for the prompt; subclasses without a name list pass
            // null.
            var preAssignedName = this.defaultNameChoices == null ? null : Random.GetRandomEntry(this.defaultNameChoices);
            // Until the callback sets the name, Project stays null and updates make no progress.
            Project.OpenNamePrompt(this, this.ProjectType, p => this.ProjectName = p.Name, preAssignedName);
        }
    }

    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier) {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);

        // Runs in addition to the base's fixed restore of 20, so project actions restore
        // entertainment twice per update.
        this.Person.RestoreNeed(NeedType.Entertainment, this.needGain, this.Info, SkillType.Programming, speedMultiplier);
        this.Project?.MakeProgress(this.progressGain, speedMultiplier, this.Info, SkillType.Programming);
    }

    protected override CompletionType AndThenIsCompleted() {
        // A missing project counts as still active, leaving subclass timers or cancellation to end
        // the action.
        return base.AndThenIsCompleted().AnyInactive(() => this.Project?.Completed ?? false ? CompletionType.Completed : CompletionType.Active);
    }

}
