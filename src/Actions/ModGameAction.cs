/*
 * Defines the game-mod programming project with its own rates and mod name list. Unlike an app, a
 * finished mod grants a day-long emotion and then has Remove called on its project rather than
 * being kept.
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
/// An action for modding a game
/// </summary>
internal class ModGameAction : ProgrammingProjectAction {

    /// <summary>
    /// Sets skill gain 10, progress gain .005 and need gain 25 per update, under project type
    /// "Mod".
    /// </summary>
    public ModGameAction(ActionType type, ActionInfo info, string projectName = null) : base(type, info, projectName, 10, .005f, 25, "Mod", Localization.Names[NameCategory.ModNames]) { }

    protected override void AndThenOnCompleted(CompletionType type) {
        base.AndThenOnCompleted(type);

        if (this.Project?.Completed ?? false) {
            this.Person.AddEmotion(EmotionModifier.FinishedMod, 3, TimeSpan.FromDays(1), this.Type);
            this.Project.Remove();
        }
    }
}
