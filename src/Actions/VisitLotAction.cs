/*
 * Sends a person to visit a lot. Automatic starts pick a random valid lot from the whole
 * neighborhood, and manual starts use the info's lot. The chosen lot's id is saved and the person
 * walks near its home location. AndThenInitialize registers the visit, with a doorbell and
 * notification when it is the viewed lot. Automatic visits to residential lots other than home
 * then chain WaitForInviteIn. IsValidLot filters the candidate lots, and CancelOtherActions is a
 * static helper that drops a person's automatically started actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using MLEM.Extensions;
using TinyLife.Objects;
using TinyLife.Uis;
using TinyLife.World;

namespace TinyLife.Actions;

internal class VisitLotAction : MultiAction
{
    [DataMember]
    private Guid chosenLot;

    public VisitLotAction(ActionType type, ActionInfo info) : base(type, info) { }

    protected override IEnumerable<Action> CreateFirstActions()
    {
        Lot lot = null;
        if (this.StartedAutomatically)
        {
            var lots = this.Person.Map.Neighborhood.Values.SelectMany(l => l.GetLots()).Where(this.IsValidLot).ToList();
            if (lots.Count > 0)
                lot = Random.GetRandomWeightedEntry(lots, l =>
                {
                    var prio = l.Type.GetCurrentVisitPriority(l, this.Person);
                    // Lots on another map weigh half. For example, a priority of 4 becomes 2.
                    if (l.Map != this.Person.Map)
                        prio *= 0.5f;
                    return prio;
                });
        }
        else
        {
            lot = this.Info.Lot;
        }

        if (lot != null)
        {
            this.chosenLot = lot.Id;

            var pos = lot.GetHomeLocation(this.Person);
            // Prefers a nearby empty tile, centered by adding half a tile, and falls back to the
            // home location when none is found.
            pos = lot.Map.GetClosestEmptyTile(pos, 0, 5, false, false, true, true)?.ToVector2() + Vector2.One / 2 ?? pos;

            yield return ActionType.GoHere.Construct<Action>(ActionInfo.FromLocation(this.Person, lot.Map, pos));
        }
    }

    protected override void AndThenInitialize()
    {
        // Looked up on the person's current map. If the lot is not found there, no visit is
        // registered.
        var lot = this.Person.Map.GetLot(this.chosenLot);
        if (lot != null)
        {
            this.Person.VisitLot(lot);
            // The notification and doorbell happen only for the lot currently viewed in the game.
            if (lot == GameImpl.Instance.CurrentLot)
            {
                Notifications.Add(this.Person, Localization.Get(LnCategory.Ui, "PersonVisiting", this.Person.FullName), NotifType.Info);
                this.Person.Map.PlaySound("Sounds/Doorbell", this.Person.Position, this.Person.Floor);
            }
        }
    }

    protected override CompletionType AndThenIsCompleted() => CompletionType.Completed;

    public override Action GetNextAction(CompletionType completion)
    {
        // Only automatic visits to a residential lot that is not the person's home wait to be
        // invited in.
        if (this.StartedAutomatically && this.Person.Map.GetLot(this.chosenLot) is { Type.IsResidential: true } lot && lot != this.Person.HomeLot)
            return ActionType.WaitForInviteIn.Construct<Action>(ActionInfo.FromSelf(this.Person));
        return null;
    }

    public static void CancelOtherActions(Person person, Action except = null)
    {
        // Iterates a copy, so cancelling actions does not disturb the enumeration.
        foreach (var (action, _) in person.ActionQueue.ToArray())
        {
            if (action == except || !action.StartedAutomatically)
                continue;
            // A social action's partner also has its matching action canceled.
            if (action is SocialAction { PartnerAction: not null } social)
                social.Partner.CancelAction(social.PartnerAction);
            person.CancelAction(action);
        }
    }

    private bool IsValidLot(Lot lot)
    {
        // Home and the last visited lot are never chosen.
        if (lot == this.Person.HomeLot || lot == this.Person.LastVisitedLot)
            return false;

        // resident lots
        if (lot.Type.IsResidential)
        {
            if (lot.Household == null)
                return false;

            // A relationship of Friends or above counts as friend or relative, and this decides
            // which household flag can block the visit.
            var isFriendOrRelative = lot.Household.Members.Any(m => this.Person.GetRelationship(m, false) is { Type: >= RelationshipType.Friends });
            if ((lot.Household.DisallowFriendsVisiting && isFriendOrRelative) || (lot.Household.DisallowStrangersVisiting && !isFriendOrRelative))
                return false;
        }

        return true;
    }
}
