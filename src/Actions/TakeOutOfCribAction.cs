/*
 * A social action in which the main side lifts the partner out, holding them once the conversation
 * starts. It ends after 15 seconds, and then the main side chains a PutDownPerson action; the
 * passive side yields null as its last action.
 */
using System;
using System.Collections.Generic;
using TinyLife.Objects;
using TinyLife.Utilities;

namespace TinyLife.Actions;

class TakeOutOfCribAction : SocialAction
{
    public TakeOutOfCribAction(ActionType type, ActionInfo info) : base(type, info) { }

    protected override void InitializeConversation()
    {
        base.InitializeConversation();

        if (this.IsMain)
        {
            this.Partner.OccupyActionSpot();
            this.Person.SetHeldObject(this.Partner);
        }
    }

    protected override IEnumerable<Action?> CreateLastActions()
    {
        if (this.IsMain)
            yield return ActionType.PutDownPerson.Construct<Action>(this.Info);
        else
            yield return null;
    }

    protected override CompletionType IsConversationCompleted() => this.CompleteIfTimeUp(TimeSpan.FromSeconds(15), false);
}
