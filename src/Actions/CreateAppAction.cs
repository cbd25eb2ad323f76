/*
 * Defines the app-making programming project. It passes fixed skill, progress and need rates plus
 * the app name list to the shared project base. Once the project reports completion, it adds a
 * day-long emotion and rolls a quality from the person's programming skill.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using TinyLife.Actions.Behaviors;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Actions;

/// <summary>
/// An action for creating an app
/// </summary>
internal class CreateAppAction : ProgrammingProjectAction {

    /// <summary>
    /// The arguments after projectName are skill gain 15, progress gain .003, need gain 20, the
    /// project type key "App" and the default name choices.
    /// </summary>
    public CreateAppAction(ActionType type, ActionInfo info, string projectName = null) : base(type, info, projectName, 15, .003f, 20, "App", Localization.Names[NameCategory.AppNames]) { }

    protected override void AndThenOnCompleted(CompletionType type) {
        base.AndThenOnCompleted(type);

        // Project is null while no name is set, and the null-coalescing check counts that as not
        // finished.
        if (this.Project?.Completed ?? false) {
            this.Person.AddEmotion(EmotionModifier.FinishedApp, 3, TimeSpan.FromDays(1), this.Type);
            this.Project.Quality = SkillType.Programming.GetRandomQuality(this.Person, Random);
        }
    }

}
