using System;

namespace TinyLife.Actions;

/// <summary>
/// A social action which makes a person pick up their partner.
/// </summary>
class PickUpPersonAction : SocialAction
{
    public PickUpPersonAction(ActionType type, ActionInfo info) : base(type, info) { }

    protected override void InitializeConversation()
    {
        // if we are the main, pick partner up
        if (this.IsMain)
        {
            // The partner's action spot is released before they are held so they don't stay
            // registered on a spot.
            this.Partner.OccupyActionSpot(null, null, true);
            this.Person.SetHeldObject(this.Partner);
        }
    }

    protected override CompletionType IsConversationCompleted() => CompletionType.Completed;

    public override bool CanMultitask(Action other) => false;
}
