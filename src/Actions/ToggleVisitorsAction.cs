/*
 * Walks the person to the action location and has them work there for five minutes. On completion
 * it flips one of the household's visitor flags, chosen by isStrangers: DisallowStrangersVisiting
 * when it is true, DisallowFriendsVisiting otherwise. A notification naming the household is
 * shown.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using TinyLife.Skills;
using TinyLife.Uis;
using TinyLife.Utilities;

namespace TinyLife.Actions;

internal class ToggleVisitorsAction : MultiAction
{
    /// <summary>
    /// Fixed at construction and saved with the action, so a restored action still toggles the same
    /// flag.
    /// </summary>
    [DataMember]
    private bool isStrangers;

    public ToggleVisitorsAction(ActionType type, ActionInfo info, bool isStrangers) : base(type, info) => this.isStrangers = isStrangers;

    protected override IEnumerable<Action> CreateFirstActions() => GoToActionLocation();

    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);

        this.Person.CurrentPose = this.Person.CurrentPose.ToWorking();
    }

    protected override CompletionType AndThenIsCompleted() => this.CompleteIfTimeUp(TimeSpan.FromMinutes(5), true);

    protected override void AndThenOnCompleted(CompletionType type)
    {
        base.AndThenOnCompleted(type);

        if (type != CompletionType.Completed || this.Person.Household == null)
            return;

        if (this.isStrangers)
        {
            this.Person.Household.DisallowStrangersVisiting = !this.Person.Household.DisallowStrangersVisiting;
            // Unlike the newspaper toggle, this notification is added whether or not the person
            // belongs to the current household.
            Notifications.Add("Speech", Localization.Get(LnCategory.Ui, "StrangersVisiting" + (this.Person.Household.DisallowStrangersVisiting ? "Disabled" : "Enabled"), this.Person.Household.Name), NotifType.Info);
        }
        else
        {
            this.Person.Household.DisallowFriendsVisiting = !this.Person.Household.DisallowFriendsVisiting;
            Notifications.Add("Speech", Localization.Get(LnCategory.Ui, "FriendsVisiting" + (this.Person.Household.DisallowFriendsVisiting ? "Disabled" : "Enabled"), this.Person.Household.Name), NotifType.Info);
        }
    }
}
