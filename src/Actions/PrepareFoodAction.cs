using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Audio;
using TinyLife.Objects;
using TinyLife.Skills;
using Action = TinyLife.Actions.Action;

namespace TinyLife.Actions;

/// <summary>
/// Action which makes a person prepare food.
/// </summary>
class PrepareFoodAction : MultiAction
{
    private SoundEffectInstance playingSound;

    public PrepareFoodAction(ActionType type, ActionInfo info) : base(type, info) { }

    protected override IEnumerable<Action> CreateFirstActions()
        => PickUpAndGoTo(this.Info, ObjectCategory.Counter, ObjectCategory.SmallObject);

    protected override void AndThenUpdate(Microsoft.Xna.Framework.GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        // Taken before the base update advances elapsed time, so the comparison below detects the
        // crossing of 4 minutes.
        var wasNotDone = this.MainElapsedTime.TotalMinutes >= 4;
        base.AndThenUpdate(time, passedInGame, speedMultiplier);

        var counter = this.Info.GetInvolvedObject<Furniture>(ObjectCategory.Counter);
        // Fails if the counter or its food item vanished during preparation.
        if (counter?.GetChildren<FoodTypedItem>().FirstOrDefault() is not { } item)
        {
            this.ForceResult = CompletionType.Failed;
            return;
        }

        // when done after 4 minutes, replace all ingredients with prepared food
        if (wasNotDone != this.MainElapsedTime.TotalMinutes >= 4)
        {
            // The prepared food keeps the expiration, serving size and id of the ingredient item
            // it replaces.
            var newItem = item.FoodType.ConstructUnfinished(FurnitureType.PreparedFood, item.Map, item.ExpirationTime, item.ServingSize, this.Person, item.Id);
            item.RemoveAndUnlink();
            item.Map.AddObject(newItem);
            counter.AddChild(newItem, counter.Rotation, this.Person.Position);
        }

        this.Person.GainSkill(item.FoodType.RequiredSkill, 40, this.Info, speedMultiplier);
        this.Person.CurrentPose = Pose.WorkingStanding;
        this.Person.OccupyFreeActionSpot(item, null, false);

        // start chopping sound
        this.playingSound ??= item.Map.PlaySound("Sounds/ChopFood", counter.Position, counter.Floor, 1, 0, true, true);
    }

    protected override CompletionType AndThenIsCompleted()
    {
        // Still holding something means the ingredients were never put down, so preparing fails.
        if (this.Person.GetHeldObject<Furniture>() != null)
            return CompletionType.Failed;

        return this.CompleteIfTimeUp(TimeSpan.FromMinutes(5));
    }

    protected override void AndThenOnCompleted(CompletionType type)
    {
        // The sound is stopped even when the action failed or was cancelled.
        this.playingSound?.Stop();

        if (type != CompletionType.Completed)
            return;

        // grab new food and give it to the actor
        if (this.Info.GetInvolvedObject<Furniture>(ObjectCategory.Counter)?.GetChildren<FoodTypedItem>()
                .FirstOrDefault(f => f.Type == FurnitureType.PreparedFood) is { } food)
        {
            // Food needing another object, such as a stove or oven, is carried there; otherwise it
            // is plated directly.
            if (food.FoodType.AdditionalObject != null)
            {
                // if we need to cook food, give food to actor
                food.UnlinkParentsAndChildren();
                this.Person.SetHeldObject(food);
            }
            else
            {
                // if we don't need to cook, remove food and spawn food plate
                food.RemoveAndUnlink();
                CookFoodAction.CreateFoodPlate(this, food);
            }
        }
    }

    public override Action GetNextAction(CompletionType completion)
    {
        // A failed preparation never leads to cooking or serving.
        if (completion != CompletionType.Completed)
            return null;

        // if we have no food, return nothing
        if (this.Person.GetHeldObject<FoodTypedItem>() is not { } item)
            return null;

        // if we need to cook the food, go cook the food
        if (item.FoodType.AdditionalObject == ObjectCategory.Stove)
            return FindFreeFurniture(this.Person, ObjectCategory.Stove, item.Type) is { } info ? ActionType.CookFood.Construct<Action>(info) : null;

        // if we need to bake the food, go bake the food
        if (item.FoodType.AdditionalObject == ObjectCategory.Oven)
            return FindFreeFurniture(this.Person, ObjectCategory.Oven, item.Type) is { } info ? ActionType.BakeFood.Construct<Action>(info) : null;

        // if we don't need to cook, assumedly we just added it to another food
        return CookFoodAction.GetNextAction(this.Person);
    }
}
