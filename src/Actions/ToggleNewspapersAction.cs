/*
 * Walks the person to the action location and has them work there for five minutes. On completion
 * it flips their household's DisallowNewspapers flag and notifies the player if it is their
 * household.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using TinyLife.Skills;
using TinyLife.Uis;
using TinyLife.Utilities;

namespace TinyLife.Actions;

internal class ToggleNewspapersAction : MultiAction
{
    public ToggleNewspapersAction(ActionType type, ActionInfo info) : base(type, info) { }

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

        // People without a household change nothing.
        if (type != CompletionType.Completed || this.Person.Household == null)
            return;

        this.Person.Household.DisallowNewspapers = !this.Person.Household.DisallowNewspapers;

        if (this.Person.IsCurrentHousehold)
            Notifications.Add("Newspaper", Localization.Get(LnCategory.Ui, "Newspapers" + (this.Person.Household.DisallowNewspapers ? "Disabled" : "Enabled"), this.Person.Household.Name), NotifType.Info);
    }
}
