/*
 * Sends a person to clear away trash in public places. GetNextTrashItem picks a target, and
 * CreateFirstActions either walks to it or picks it up. After a minute in a working pose,
 * AndThenOnCompleted either empties the trash can or discards the held item. The chosen target is
 * added to the action info as an auxiliary object before any movement starts.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using TinyLife.Objects;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Actions;

class CollectTrashAction : MultiAction {
    public CollectTrashAction(ActionType type, ActionInfo info) : base(type, info) {
    }

    protected override IEnumerable<Action> CreateFirstActions() {
        var trash = GetNextTrashItem(this.Info.GoalMap, this.Person);
        if (trash != null) {
            this.Info.AddAuxiliaryObject(trash);
            // Trash cans are emptied where they stand, so the person only walks to a free spot
            // beside one. Loose items have to be picked up and carried.
            if (trash.Type.HasCategory(ObjectCategory.TrashCan)) {
                yield return ActionType.GoHere.Construct(trash.GetFreeActionSpotInfo(this.Person));
            } else {
                yield return ActionType.PickUp.Construct(ActionInfo.FromObjectGeneric(this.Person, trash));
            }
        }
    }

    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier) {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);
        this.Person.CurrentPose = this.Person.CurrentPose.ToWorking();
    }

    protected override CompletionType AndThenIsCompleted() {
        return this.CompleteIfTimeUp(TimeSpan.FromMinutes(1), false);
    }

    protected override void AndThenOnCompleted(CompletionType type) {
        if (type == CompletionType.Completed) {
            var trashCan = this.Info.GetInvolvedObject<TrashCan>();
            // A null trash can means the target was a loose item picked up earlier, so that item
            // is dropped from the hand instead.
            if (trashCan != null) {
                trashCan.Content.Clear();
                this.Person.Map.PlaySound("Sounds/TrashCan", trashCan.Position, trashCan.Floor);
            } else {
                this.Person.RemoveHeldObject<Furniture>();
            }
        }
    }

    public static Furniture? GetNextTrashItem(Map map, Person person) {
        // Trash cans that hold something and are outside any room take priority over loose items.
        var trashCan = Action.FindAllFreeFurniture(person, ObjectCategory.TrashCan, null, true, map, null, null, 100000, false, true).OfType<TrashCan>()
            .FirstOrDefault(t => t.Content.Count > 0 && t.CurrentRoom == null);
        if (trashCan != null) {
            return trashCan;
        }
        // IsResidential != true also admits items that are on no lot at all, because a null
        // CurrentLot yields null, which is not true.
        return Action.FindAllFreeFurniture(person, ObjectCategory.CanBeThrownAway, null, false, map, null, null, 100000, false, true)
            .FirstOrDefault(f => f.CurrentLot?.Type.IsResidential != true && CleanDishAction.ShouldClean(f, true, ObjectCategory.CanBeThrownAway));
    }
}
