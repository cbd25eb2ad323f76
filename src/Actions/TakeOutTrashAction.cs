/*
 * Carries trash to an outdoor can. If the action object is a trash can, the person walks to it and
 * spends three minutes emptying it into a new held bag; otherwise they pick the object up. They
 * then walk to an outdoor can, where the bag's content is added to that can, cleaning skill is
 * gained and the bag is removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Utilities;

namespace TinyLife.Actions;

class TakeOutTrashAction : MultiAction
{
    public TakeOutTrashAction(ActionType type, ActionInfo info) : base(type, info) { }

    protected override IEnumerable<Action?> CreateFirstActions()
    {
        // A trash can counts as outdoor when it has no room.
        var outdoorCan = Action.FindAllFreeFurniture(this.Person, ObjectCategory.TrashCan).FirstOrDefault(t => t.CurrentRoom is null);

        var outdoorCanSpot = outdoorCan?.GetFreeActionSpotInfo(this.Person);
        // Without a free spot at an outdoor can there are no first actions at all.
        if (outdoorCanSpot is null)
            yield break;

        // Registered as an auxiliary object so that AndThenOnCompleted can find it among the
        // involved objects.
        this.Info.AddAuxiliaryObject(outdoorCan!);

        if (this.Info.GetActionObject<TrashCan>() != null)
        {
            var spot = this.Info.ToFreeActionSpot();
            if (spot is null)
                yield break;

            yield return ActionType.GoHere.Construct<Action>(spot);
            yield return new SpawnItem(spot);
        }
        else
            yield return ActionType.PickUp.Construct<Action>(this.Info);

        yield return ActionType.GoHere.Construct<Action>(outdoorCanSpot);
    }

    protected override CompletionType AndThenIsCompleted()
    {
        // All the work happens in the first actions and in OnCompleted, so the action completes as
        // soon as it reaches this stage.
        return CompletionType.Completed;
    }

    protected override void AndThenOnCompleted(CompletionType type)
    {
        if (type is CompletionType.Completed)
        {
            var trashBag = this.Person.GetHeldObject<TrashBag>();
            // Excludes the action object, so an indoor can that was just emptied is not chosen as
            // the destination.
            var trashCan = this.Info.GetInvolvedObject<TrashCan>(null, true, true, c => c != this.Info.GetActionObject<TrashCan>());
            if (trashCan != null && trashBag != null)
            {
                trashCan.Content.AddRange(trashBag.Content);
                // Grants 10000 cleaning skill points for each bag delivered.
                this.Person.GainSkill(SkillType.Cleaning, 10000, this.Info);
                trashBag.RemoveAndUnlink();
            }
        }
    }

    private class SpawnItem : Action
    {
        public SpawnItem(ActionInfo info) : base(info) { }

        public override CompletionType IsCompleted()
        {
            return this.CompleteIfTimeUp(TimeSpan.FromMinutes(3), false);
        }

        public override void Update(GameTime time, TimeSpan passedInGame, float speedMultiplier)
        {
            base.Update(time, passedInGame, speedMultiplier);

            this.Person.CurrentPose = this.Person.CurrentPose.ToWorking();
        }

        public override void OnCompleted(CompletionType type)
        {
            if (type is CompletionType.Completed && this.Info.GetActionObject<TrashCan>() is { } trashCan)
            {
                // The content is copied into the new bag before the can is cleared, so nothing is
                // lost.
                this.Person.SetHeldObject<TrashBag>(FurnitureType.TrashBag).Content.AddRange(trashCan.Content);
                trashCan.Content.Clear();
            }
        }
    }
}
