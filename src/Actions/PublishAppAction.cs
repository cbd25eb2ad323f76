/*
 * Publishes an existing named app after thirty minutes at the computer. On completion it sets the
 * project's daily pay and adds an emotion. It shows a notification only when the person is in the
 * current household.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using TinyLife.Actions.Behaviors;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Uis;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Actions;

/// <summary>
/// An action for publishing an app, so that other may use it and buy it
/// </summary>
internal class PublishAppAction : ProgrammingProjectAction {

    /// <summary>
    /// All three gain rates are zero, so only the project lookup and the timer matter here.
    /// </summary>
    public PublishAppAction(ActionType type, ActionInfo info, string projectName) : base(type, info, projectName, 0, 0, 0, "App") { }

    protected override CompletionType AndThenIsCompleted() {
        // The base completes once the project reports completed; otherwise the 30-minute timer
        // ends the action.
        return base.AndThenIsCompleted().AnyInactive(() => this.CompleteIfTimeUp(TimeSpan.FromMinutes(30), true));
    }

    protected override void AndThenOnCompleted(CompletionType type) {
        base.AndThenOnCompleted(type);

        if (type == CompletionType.Completed) {
            // Requires the project to still resolve at completion, since Project is used here
            // without a null check.
            this.Project.SetDailyPay(2, .075f);

            if (this.Person.IsCurrentHousehold)
                Notifications.Add(this.Person, Localization.Get(LnCategory.Ui, "PublishedApp", this.Person.FirstName, this.Project.Name));

            this.Person.AddEmotion(EmotionModifier.PublishedApp, 3, TimeSpan.FromHours(16), this.Type);
        }
    }
}
