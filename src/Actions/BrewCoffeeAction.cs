/*
 * Brews coffee at a machine and hands it over for drinking. The person walks to the action object
 * and stands at a free spot with the machine sound playing for five minutes. On completion, a food
 * of the stored type is created with cooking-based quality, added to the map, held and paid for,
 * and the next action eats it. OnEaten applies the effect: the first coffee energizes, while a
 * coffee taken during that energized state gives TooMuchCoffee and drains the toilet need instead.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Utilities;

namespace TinyLife.Actions;

/// <summary>
/// Brews a coffee at the action object and drinks it afterwards
/// </summary>
internal class BrewCoffeeAction : MultiAction
{
    /// <summary>
    /// Serialized with the action. A null value makes the action fail in AndThenIsCompleted.
    /// </summary>
    [DataMember]
    private FoodType foodType;

    /// <summary>
    /// Started once per run and stopped on any completion, including failure.
    /// </summary>
    private SoundEffectInstance playingSound;

    public BrewCoffeeAction(ActionType type, ActionInfo info, FoodType foodType) : base(type, info) => this.foodType = foodType;

    protected override IEnumerable<Action> CreateFirstActions() => this.GoToActionLocation();

    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);

        if (this.Info.GetActionObject<Furniture>() is { } coffeeMachine)
        {
            this.Person.CurrentPose = Pose.WorkingStanding;
            this.Person.OccupyFreeActionSpot(this.Info);

            if (this.playingSound == null)
                this.playingSound = this.Person.Map.PlaySound("Sounds/CoffeeMachine", coffeeMachine.Position, coffeeMachine.Floor);
        }
        else
            this.ForceResult = CompletionType.Failed;
    }

    protected override CompletionType AndThenIsCompleted()
    {
        if (this.foodType == null)
            return CompletionType.Failed;

        return this.CompleteIfTimeUp(TimeSpan.FromMinutes(5));
    }

    protected override void AndThenOnCompleted(CompletionType type)
    {
        this.playingSound?.Stop();

        if (type != CompletionType.Completed)
            return;

        // The coffee expires twelve hours after the current map time, and its quality is rolled
        // from the person's cooking skill.
        var food = this.foodType.Construct(this.Person.Map, SkillType.Cooking.GetRandomQuality(this.Person, Action.Random, source: this.Type), this.Person.Map.Time + TimeSpan.FromHours(12), creator: this.Person);
        this.Person.Map.AddObject(food);
        this.Person.SetHeldObject(food);

        food.FoodType.GetPrice(this.Person, food.ServingSize, 1, out var price, out var actualPrice);
        // The charge is actualPrice when GetPrice provides one; otherwise it is price.
        this.Person.Money -= actualPrice ?? price;
    }

    public override Action GetNextAction(CompletionType completion)
    {
        if (completion != CompletionType.Completed)
            return null;

        // The eat step uses the held item set just above, so it only follows a completed brew.
        return ActionType.Eat.Construct<Action>(this.Person.GetHeldActionInfo());
    }

    public static void OnEaten(Action action, FoodTypedItem food)
    {
        // A person still energized from an earlier coffee gets the overdose branch instead of a
        // second boost.
        if (action.Person.HasEmotionModifier(EmotionModifier.EnergizingCoffee))
        {
            action.Person.AddEmotion(EmotionModifier.TooMuchCoffee, 5, TimeSpan.FromHours(1), food.FoodType);
            action.Person.DepleteNeed(NeedType.Toilet, 5000);
        }
        else
        {
            action.Person.AddEmotion(EmotionModifier.EnergizingCoffee, 3, TimeSpan.FromHours(3), food.FoodType);
            action.Person.RestoreNeed(NeedType.Energy, 25000, action.Info);
        }
    }
}
