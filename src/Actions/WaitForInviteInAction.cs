/*
 * Keeps a visitor waiting to be invited in, finishing once they were invited or an InviteIn action
 * is running for them, and failing after one in-game hour. On success it passes the person and
 * this action to VisitLotAction.CancelOtherActions. On failure a follow-up action sends the person
 * away.
 */
using System.Linq;
using TinyLife.Objects;

namespace TinyLife.Actions;

class WaitForInviteInAction : Action
{
    public WaitForInviteInAction(ActionType type, ActionInfo info) : base(type, info) {}

    public override bool CanMultitask(Action other) => other is SocialAction;

    public override CompletionType IsCompleted()
    {
        // A running InviteIn action also counts as success, so the wait ends as soon as the invite
        // starts rather than when it finishes.
        if (Person.WasInvitedIn || this.Person.CurrentActions.Any(a => a.Type == ActionType.InviteIn))
            return CompletionType.Completed;
        if (this.InProgressTime.TotalHours >= 1)
            return CompletionType.Failed;

        return CompletionType.Active;
    }

    public override void OnCompleted(CompletionType type)
    {
        if (type == CompletionType.Completed)
            VisitLotAction.CancelOtherActions(this.Person, this);
    }

    public override Action GetNextAction(CompletionType completion)
    {
        if (completion == CompletionType.Failed)
        {
            // The choice is checked in order: regular visitors get VisitorGoHome, people with a
            // lot employment get BeAwayFromLotEmployment, and everyone else gets GoHome.
            return (this.Person.IsRegularVisitor ? ActionType.VisitorGoHome :
                this.Person.LotEmployment != null ? ActionType.BeAwayFromLotEmployment : ActionType.GoHome).Construct(ActionInfo.FromSelf(this.Person));
        }
            
        return null;
    }
}
