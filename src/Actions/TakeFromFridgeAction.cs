/*
 * Takes one specific item out of a fridge. The person walks there and works for two minutes; on
 * success the item is found by its saved id, moved from the fridge onto the map and held. Then a
 * put-down action is chained onto a free surface.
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

class TakeFromFridgeAction : MultiAction
{
    /// <summary>
    /// Saved so the same item can be found again after loading, since fridge items are matched
    /// against this id.
    /// </summary>
    [DataMember]
    private readonly Guid itemToTakeId;

    public TakeFromFridgeAction(ActionType type, ActionInfo info, Furniture? itemToTake) : base(type, info)
    {
        if (itemToTake != null)
            this.itemToTakeId = itemToTake.Id;
    }

    protected override IEnumerable<Action?> CreateFirstActions()
    {
        return this.GoToActionLocation();
    }

    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);

        this.Person.CurrentPose = this.Person.CurrentPose.ToWorking();
    }

    protected override CompletionType AndThenIsCompleted()
    {
        return this.CompleteIfTimeUp(TimeSpan.FromMinutes(2), true);
    }

    protected override void AndThenOnCompleted(CompletionType type)
    {
        if (type is not CompletionType.Completed)
            return;

        var fridge = this.Info.GetInvolvedObject<Fridge>(null, true);
        // If the item is no longer in the fridge, nothing is taken.
        var item = fridge?.Items.FirstOrDefault(i => i.Id == this.itemToTakeId);
        if (item != null)
        {
            // The item leaves the fridge before it joins the map, so it is never in both places.
            fridge.Items.Remove(item);
            this.Person.Map!.AddObject(item);
            this.Person.SetHeldObject(item);
        }
    }

    public override Action? GetNextAction(CompletionType completion)
    {
        if (completion is not CompletionType.Completed)
            return null;

        // Looks for free furniture that accepts the held item's type. If none is found there is no
        // follow-up, and the person keeps holding the item.
        var spot = FindFreeFurniture(this.Person, ObjectCategory.Nothing, this.Person.GetHeldObject<Furniture>()?.Type, null);
        if (spot is null)
            return null;

        return ActionType.PutDown.Construct<Action>(spot);
    }
}
