using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using MLEM.Misc;
using TinyLife.Objects;
using TinyLife.Skills;

namespace TinyLife.Actions;

/// <summary>
/// Swaps the prepared food on the stove for a pot, cooks for ten minutes, and then hands out a
/// plate.
/// </summary>
class CookFoodAction : MultiAction {
    private SoundEffectInstance? playingSound;

    public CookFoodAction(ActionType type, ActionInfo info) : base(type, info) {
    }

    protected override IEnumerable<Action> CreateFirstActions() {
        // The small object being carried is taken to the stove first.
        return PickUpAndGoTo(this.Info, ObjectCategory.Stove, ObjectCategory.SmallObject);
    }

    protected override void AndThenInitialize() {
        var stove = this.Info.GetInvolvedObject<Furniture>(ObjectCategory.Stove);
        var food = stove?.GetChildren<FoodTypedItem>().FirstOrDefault(c => c.Type == FurnitureType.PreparedFood);
        if (food != null) {
            food.RemoveAndUnlink();
            // The pot carries over the food's expiry, serving size and id, so the identity of the
            // dish survives cooking.
            var pot = food.FoodType.ConstructUnfinished(FurnitureType.Pot, this.Person.Map, food.ExpirationTime, food.ServingSize, this.Person, food.Id);
            this.Person.Map.AddObject(pot);
            stove.AddChild(pot, stove.Rotation, this.Person.Position);
        }
    }

    protected override CompletionType AndThenIsCompleted() {
        // Still holding something means the food was never put down on the stove, so cooking
        // cannot take place.
        if (this.Person.GetHeldObject<Furniture>() != null) {
            return CompletionType.Failed;
        }
        return this.CompleteIfTimeUp(TimeSpan.FromMinutes(10));
    }

    protected override void AndThenOnCompleted(CompletionType type) {
        this.playingSound?.Stop();
        if (type != CompletionType.Completed) {
            return;
        }

        var stove = this.Info.GetInvolvedObject<Furniture>(ObjectCategory.Stove);
        var preparedFood = stove?.GetChildren<FoodTypedItem>().FirstOrDefault(f => f.Type == FurnitureType.Pot);
        if (preparedFood != null) {
            preparedFood.RemoveAndUnlink();
            CreateFoodPlate(this, preparedFood);
        }
    }

    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier) {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);
        var furniture = this.Info.GetInvolvedObject<BreakableFurniture>(ObjectCategory.Stove);
        if (furniture != null && !furniture.Broken) {
            this.playingSound ??= this.Person.Map.PlaySound("Sounds/StoveCooking", furniture.Position, furniture.Floor, loop: true);
            this.Person.GainSkill(SkillType.Cooking, 100, this.Info, speedMultiplier);
            // The spot is taken by furniture here, not by the action info as in the child version.
            this.Person.OccupyFreeActionSpot(furniture);
        } else {
            this.ForceResult = CompletionType.Failed;
        }
    }

    public override Action? GetNextAction(CompletionType completion) {
        // A next action is chained only when a plate was really placed in the hand.
        return completion != CompletionType.Completed || this.Person.GetHeldObject<Furniture>() == null ? null : GetNextAction(this.Person);
    }

    /// <summary>
    /// Creates a food plate of the given food type and places it in the person's hand.
    /// <param name="action">The action for which the food plate is constructed.</param>
    /// <param name="food">The contained food.</param>
    /// </summary>
    /// <returns>The constructed food plate.</returns>
    public static Furniture? CreateFoodPlate(Action action, FoodTypedItem food) {
        // MasterChef always produces a masterpiece; anyone else gets a random quality from the
        // skill. The plate expires 12 hours from now.
        var plate = food.FoodType.Construct(action.Person.Map, action.Person.HasPersonality(PersonalityType.MasterChef) ? Quality.Masterpiece : food.FoodType.RequiredSkill.GetRandomQuality(action.Person, Random, true, action.Type), action.Person.Map.Time + TimeSpan.FromHours(12), food.ServingSize, action.Person, food.Id);
        action.Person.Map.AddObject(plate);
        action.Person.SetHeldObject(plate);
        return plate;
    }

    /// <summary>
    /// Gets the next action for a person based on whether they are holding food.
    /// If the person is holding a single serving of food and is hungry enough, the person will eat it.
    /// Otherwise, they will try to put the food down on a free counter or table.
    /// </summary>
    /// <param name="person">The person for whom to get the next action.</param>
    public static Action? GetNextAction(Person person) {
        var food = person.GetHeldObject<FoodTypedItem>();
        if (food == null) {
            return null;
        }
        // Eat straight away at or below 75% hunger, and only for single servings; larger dishes
        // get put down for sharing.
        if (person.GetNeedPercentage(NeedType.Hunger) <= 0.75f && food.ServingSize <= 1) {
            return ActionType.Eat.Construct(person.GetHeldActionInfo());
        }
        var table = Action.FindFreeFurniture(person, ObjectCategory.Counter | ObjectCategory.Table, food.Type);
        // When no counter or table is free, the person keeps holding the food.
        return table == null ? null : ActionType.PutDown.Construct(table);
    }
}
