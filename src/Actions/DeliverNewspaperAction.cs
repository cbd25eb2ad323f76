/*
 * Picks the household that needs a newspaper and has a free tile near its front door closest to
 * the person, walks there, and then works for one in-game minute before dropping a newspaper and
 * recording the delivery time. The chosen lot's id is the only state carried from the walk to
 * completion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using TinyLife.Objects;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Actions;

[DataContract]
internal class DeliverNewspaperAction : MultiAction
{
    [DataMember]
    private Guid lotId;

    public DeliverNewspaperAction(ActionType type, ActionInfo info) : base(type, info)
    {
    }

    /// <summary>
    /// Each household is paired with the closest empty tile within range 0 to 5 of its front door.
    /// Households with no lot, no door item or no free tile drop out, and the remaining one nearest
    /// by squared distance wins. If none qualifies, no actions are yielded.
    /// </summary>
    protected override IEnumerable<Action> CreateFirstActions()
    {
        (Household target, Point? spot) = Person.Map.GetHouseholds().Select(
                h => (h, spot: h.Lot?.GetFrontDoor() is { Item1: not null } frontDoor
                         ? Person.Map.GetClosestEmptyTile(frontDoor.Item2, 0, 5)
                         : null))
            .Where(kv => kv.h.NeedsNewspaper && kv.spot.HasValue)
            .OrderBy(kv => Vector2.DistanceSquared(kv.spot.Value.ToVector2(), this.Person.Position)).FirstOrDefault();

        if (target is not null && spot is not null)
        {
            // The lot is stored by id, so it is looked up again at completion.
            this.lotId = target.Lot!.Id;
            yield return ActionType.GoHere.Construct<Action>(ActionInfo.FromLocation(this.Person, this.Person.Map, spot.Value));
        }
    }

    protected override void AndThenUpdate(
        GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);
        this.Person.CurrentPose = this.Person.CurrentPose.ToWorking();
    }

    protected override CompletionType AndThenIsCompleted() =>
        this.CompleteIfTimeUp(TimeSpan.FromMinutes(1));

    protected override void AndThenOnCompleted(CompletionType type)
    {
        // A canceled delivery changes nothing, and nothing is dropped if the lot or its household
        // can no longer be found.
        if (type != CompletionType.Canceled && this.Person.Map.GetLot(this.lotId)?.Household is { } h)
        {
            h.LastNewspaper = this.Person.Map.Time;
            var newspaper = FurnitureType.Newspaper.Construct<Newspaper>(new int[1], this.Person.Map, this.Person.Position, this.Person.Floor);
            newspaper.Day = this.Person.Map.Time;
            this.Person.Map.AddObject(newspaper);
        }
    }
}
