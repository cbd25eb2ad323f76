/*
 * Sends a person back to their home lot, reusing GoHereAction's routing. It adds a leaving
 * notification at the start and lot bookkeeping on arrival. On arrival it cancels the person's
 * other lot-visit actions. For the player's household it also hides every lot no member is on,
 * then records the visit home. A static passive priority rises steeply as needs run low.
 */
using System;
using System.Linq;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.Uis;
using TinyLife.World;

namespace TinyLife.Actions;

class GoHomeAction : GoHereAction
{
    public GoHomeAction(ActionType type, ActionInfo info) : base(type, info)
    {
    }

    protected override System.Collections.Generic.IEnumerable<Action> CreateFirstActions()
    {
        DisplayLeavingNotification(this.Person);
        return base.CreateFirstActions();
    }

    protected override void AndThenOnCompleted(CompletionType type)
    {
        if (type == CompletionType.Completed)
        {
            VisitLotAction.CancelOtherActions(this.Person, this);

            if (this.Person.IsCurrentHousehold) // in case we're an NPC, only hide the lots when the player returns home
            {
                // mark all non-household lots as not visible anymore
                foreach (var lot in this.Person.Map.Neighborhood.Values.SelectMany(m => m.GetLots()))
                {
                    // A lot stays visible while any household member is still on it.
                    if (this.Person.Household.Members.All(p => p.CurrentLot != lot))
                        GameImpl.Instance.MarkLotNonVisible(lot);
                }
            }
            this.Person.VisitLot(this.Person.HomeLot);
        }
    }
        
    /// <inheritdoc />
    public override bool CanCancel(Action cancelSource)
    {
        // Unlike the base, any non-social source, including null, may cancel this.
        return cancelSource is not SocialAction; // social actions can't cancel going home
    }

    public static float GetPassivePriority(Person person)
    {
        // Each need at or below 50% adds 100, each at or below 40% adds another 1000, and each at
        // or below 30% adds another 10000. For example, one need at 35% gives 10 + 100 + 1000 =
        // 1110.
        return 10 + person.Needs.Values.Count(n => n.Percentage <= 0.5f) * 100 + person.Needs.Values.Count(n => n.Percentage <= 0.4f) * 1000 + person.Needs.Values.Count(n => n.Percentage <= 0.3f) * 10000;
    }

    public static void DisplayLeavingNotification(Person person)
    {
        if (person.CurrentLot == GameImpl.Instance.CurrentLot && person.WasInvitedIn)
            Notifications.Add(person, Localization.Get(LnCategory.Ui, "PersonLeaving", person.FullName));
    }
}
