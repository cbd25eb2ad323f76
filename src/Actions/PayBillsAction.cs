using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using MLEM.Misc;
using TinyLife.Objects;
using TinyLife.World;
using TinyLife.Utilities;

namespace TinyLife.Actions;

/// <summary>
/// An <see cref="Action"/> that allows a <see cref="Person"/> to pay bills.
/// </summary>
internal class PayBillsAction : MultiAction
{
    /// <summary> Creates a new pay bills action. </summary>
    /// <param name="type"> The type of the action. </param>
    /// <param name="info"> The info of the action. </param>
    public PayBillsAction(ActionType type, ActionInfo info) : base(type, info)
    {
    }

    protected override IEnumerable<Action> CreateFirstActions() =>
        this.GoToActionLocation(ObjectCategory.Mailbox);

    /// <summary>
    /// Paying at the mailbox always takes five in-game minutes.
    /// </summary>
    protected override CompletionType AndThenIsCompleted() => this.CompleteIfTimeUp(TimeSpan.FromMinutes(5));

    protected override void AndThenOnCompleted(CompletionType type)
    {
        if (type != CompletionType.Completed)
            return;

        var bill = this.Person.Household.UnopenedMail.OfType<BillsMail>().FirstOrDefault();
        // Only the first unopened bill is paid, and only if the person can cover its full total;
        // otherwise it stays in the mail.
        if (bill != null && this.Person.Money >= bill.Total)
        {
            this.Person.Household.UnopenedMail.Remove(bill);
            this.Person.Money -= bill.Total;
            this.Person.Map.PlaySound("Sounds/MailboxOpen",this. Person.Position + this.Person.Rotation.Offset().ToVector2() ,this.Person.Floor,1);
        }
    }

    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);

        this.Person.CurrentPose = this.Person.CurrentPose.ToWorking();
        this.Person.OccupyFreeActionSpot(this.Info);
    }
}
