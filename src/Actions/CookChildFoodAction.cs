/*
 * Has a person cook on a child stove. After walking to the action location, an unfinished pot of
 * the chosen food is placed on the stove and cooked for 20 minutes while skill and entertainment
 * rise, and then it becomes a plate in the person's hand. Each update checks that the stove still
 * holds food and is not broken, and fails the action otherwise.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.Skills;

namespace TinyLife.Actions;

class CookChildFoodAction : MultiAction {
    [DataMember]
    private FoodType foodType;
    private SoundEffectInstance? playingSound;

    public CookChildFoodAction(ActionType type, ActionInfo info, FoodType foodType) : base(type, info) {
        this.foodType = foodType;
    }

    protected override IEnumerable<Action> CreateFirstActions() {
        return this.GoToActionLocation();
    }

    protected override void AndThenInitialize() {
        var stove = this.Info.GetInvolvedObject<Furniture>(ObjectCategory.ChildStove);
        if (stove != null) {
            // The pot expires 12 hours after the current map time and holds a single serving.
            var food = this.foodType.ConstructUnfinished(FurnitureType.Pot, this.Person.Map, this.Person.Map.Time + TimeSpan.FromHours(12), 1, this.Person);
            this.Person.Map.AddObject(food);
            stove.AddChild(food, stove.Rotation, this.Person.Position);
        } else {
            // Without a child stove there is nothing to cook on, so the action fails immediately.
            this.ForceResult = CompletionType.Failed;
        }
    }

    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier) {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);
        var furniture = this.Info.GetInvolvedObject<BreakableFurniture>(ObjectCategory.ChildStove);
        var food = furniture?.GetChildren<FoodTypedItem>().FirstOrDefault();
        if (food != null && !furniture.Broken) {
            // ??= starts the looping sound only once. AndThenOnCompleted stops it for every
            // outcome, before its early return.
            this.playingSound ??= this.Person.Map.PlaySound("Sounds/StoveCooking", furniture.Position, furniture.Floor, loop: true);
            this.Person.GainSkill(food.FoodType.RequiredSkill, 60, this.Info, speedMultiplier);
            this.Person.RestoreNeed(NeedType.Entertainment, 20f, this.Info, food.FoodType.RequiredSkill, speedMultiplier);
            this.Person.OccupyFreeActionSpot(this.Info);
        } else {
            this.ForceResult = CompletionType.Failed;
        }
    }

    protected override CompletionType AndThenIsCompleted() {
        return this.CompleteIfTimeUp(TimeSpan.FromMinutes(20));
    }

    protected override void AndThenOnCompleted(CompletionType type) {
        this.playingSound?.Stop();
        if (type != CompletionType.Completed) {
            return;
        }

        var stove = this.Info.GetInvolvedObject<Furniture>(ObjectCategory.ChildStove);
        var preparedFood = stove?.GetChildren<FoodTypedItem>().FirstOrDefault(f => f.Type == FurnitureType.Pot);
        if (preparedFood != null) {
            preparedFood.RemoveAndUnlink();
            var plate = CookFoodAction.CreateFoodPlate(this, preparedFood);
            // NextSingle is at least 0.2 four times in five, so a plate of Good quality or better
            // gives ChildChef with an 80% chance.
            if (plate is { Quality: >= Quality.Good } && Random.NextSingle() >= 0.2f) {
                this.Person.AddEmotion(EmotionModifier.ChildChef, 3, TimeSpan.FromHours(3), this.Type);
            }
        }
    }

    public override Action? GetNextAction(CompletionType completion) {
        // A single-serving plate is eaten right away if hunger is at or below 75%. Otherwise it is
        // put on a free counter or table, if one exists.
        return completion != CompletionType.Completed ? null : CookFoodAction.GetNextAction(this.Person);
    }
}
