using System.Collections.Generic;
using TinyLife.Objects;

namespace TinyLife.Actions;

/// <summary>
/// Action which makes a person pick up an object.
/// </summary>
class PickUpAction : MultiAction
{
    public PickUpAction(ActionType type, ActionInfo info) : base(type, info) { }

    /// <summary>
    /// Yields nothing when there is neither a free spot nor a free chair, so the pick-up happens
    /// from where the person stands.
    /// </summary>
    protected override IEnumerable<Action> CreateFirstActions()
    {
        // if there is a free spot next to the holdable, go there
        if (this.Info.ToFreeActionSpot(ObjectCategory.Holdable) is { } spotInfo)
            yield return ActionType.GoHere.Construct<Action>(spotInfo);
        else if (this.Info.GetActionObject<Furniture>() is { ParentFurniture: not null } obj && GetFreeChair(this.Person, obj) is var (chair, spot, direction) && chair != null)
            // if the object sits on other furniture, go to a free chair next to it
            yield return ActionType.GoHere.Construct<Action>(chair.GetActionSpotInfo(this.Person, spot, direction));
    }

    protected override CompletionType AndThenIsCompleted()
    {
        // if the object doesn't exist anymore, fail
        return this.Info.GetActionObject<Furniture>() == null ? CompletionType.Failed : CompletionType.Completed;
    }

    protected override void AndThenOnCompleted(CompletionType type)
    {
        if (type != CompletionType.Completed)
            return;

        // pick up object
        var obj = this.Info.GetActionObject<Furniture>();
        // Unlinking first detaches the object from any furniture it sat on, so it isn't held and
        // parented at once.
        obj.UnlinkParentsAndChildren();
        this.Person.SetHeldObject(obj);
    }
}
