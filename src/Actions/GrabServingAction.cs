/*
 * Takes one serving from a shared food object and puts a single-serving copy in the person's
 * hands, then chains an eat action on it. When the last serving is taken, the food is replaced by
 * its empty container at the same spot and parent, with the same id.
 */
using System;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.World;

namespace TinyLife.Actions;

class GrabServingAction : PickUpAction
{
    public GrabServingAction(ActionType type, ActionInfo info) : base(type, info)
    {
    }

    protected override void AndThenOnCompleted(CompletionType type)
    {
        if (type == CompletionType.Completed)
        {
            var food = this.Info.GetActionObject<Food>();
            if (food == null)
                return;
            food.HasCandle = false;
            // For example, a food with 4 servings drops to 3. One with a single serving drops to 0
            // and is swapped for its empty container.
            food.ServingSize -= 1;
            if (food.ServingSize <= 0)
            {
                var empty = food.FoodType.Container.GetEmpty().Construct<Furniture>(food.Colors, this.Person.Map, food.Position, food.Floor, food.Id);
                food.ParentFurniture?.SetChild(food.ParentObjectSpot, empty, food.Rotation);
                food.RemoveAndUnlink();
                this.Person.Map.AddObject(empty);
            }

            // The held copy has one serving and keeps the source's expiration and creator. It
            // keeps the source's quality, or uses Average if there is none.
            var newFood = food.FoodType.Construct(this.Person.Map, food.Quality ?? Quality.Average, food.ExpirationTime, 1, food.Creator, default, false);
            this.Person.Map.AddObject(newFood);

            this.Person.SetHeldObject(newFood);
        }
    }
        
    public override Action GetNextAction(CompletionType completion)
    {
        if (completion != CompletionType.Completed)
            return null;

        var info = this.Person.GetHeldActionInfo();
        // Returns null if nothing ended up held.
        if (info == null)
            return null;
        return ActionType.Eat.Construct<Action>(info);
    }
}
