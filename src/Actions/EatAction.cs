/*
 * Runs a person eating or drinking a Food item once a GetAndSitDownBehavior has fetched it and
 * seated them. Each update restores hunger, scaled by the food type and its quality, depletes the
 * toilet need, uses up part of the item and plays eating or sipping sounds. The action stays
 * active while food remains. When it ends, the person may gain a good or bad food emotion, the
 * food type's eaten hook runs, and an emptied item is replaced by its empty container, either in
 * the hand or on its parent furniture.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Extensions;
using MLEM.Misc;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.Skills;
using System;
using TinyLife.Actions.Behaviors;
using TinyLife.Utilities;

namespace TinyLife.Actions;

class EatAction : BehaviorAction<GetAndSitDownBehavior>
{
    /// <summary>
    /// Sound handle kept across updates so the eat sound starts only once and a sip does not
    /// restart while one is playing; AndThenOnCompleted stops it.
    /// </summary>
    private SoundEffectInstance playingSound;

    public EatAction(ActionType type, ActionInfo info) : base(type, info)
    {
        // The containers from FoodType.GetAllContainers() are the items the behavior may fetch for
        // the person.
        this.Behavior = new GetAndSitDownBehavior(this, false, false, FoodType.GetAllContainers());
    }

    protected override CompletionType AndThenIsCompleted()
    {
        // Fails when no Food is being interacted with, stays active while FoodLeft is positive,
        // and completes once it drops to zero or below.
        Food food = this.Behavior.GetInteractingItem<Food>();
        if(food == null)
            return CompletionType.Failed;
        if(food.FoodLeft > 0)
            return CompletionType.Active;
        return CompletionType.Completed;
    }

    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);

        Food food = this.Behavior.GetInteractingItem<Food>();
        if(food == null)
            return;

        // Worked example: a saturation modifier of 1.2 on Great food gives 1.2 * 1.5 = 1.8, so 60
        // * 1.8 = 108 goes to RestoreNeed. Qualities not listed use 1.
        float bonus = food.FoodType.SaturationModifier * (food.Quality switch
        {
            Quality.Terrible => 0.75f,
            Quality.Good => 1.25f,
            Quality.Great => 1.5f,
            Quality.Perfect => 1.75f,
            Quality.Masterpiece => 2f,
            _ => 1f
        });
        this.Person.RestoreNeed(NeedType.Hunger, 60f * bonus, this.Info, speedMultiplier);
        // Drinks deplete the toilet need at 10, solid food at 5.
        this.Person.DepleteNeed(NeedType.Toilet, food.FoodType.Container.IsDrink ? 10 : 5, speedMultiplier);
        this.Person.CurrentPose = this.Person.CurrentPose.ToWorking();

        this.Person.OccupyFreeActionSpot(food);

        float oldFood = food.FoodLeft;
        // Drinks are used up at 0.075 per unit of speedMultiplier and solid food at 0.1, so a
        // drink lasts longer than a meal of the same size.
        food.FoodLeft -= (food.FoodType.Container.IsDrink ? 0.075f : 0.1f) * speedMultiplier;

        if(food.FoodType.Container.IsDrink)
        {
            // A sip plays when no sound is active and the integer part of FoodLeft moves onto or
            // off a multiple of ten. For example, 30.05 to 29.975 gives 30 then 29, and 21.0 to
            // 20.925 gives 21 then 20; both changes trigger a sip.
            if((this.playingSound == null || this.playingSound.State == SoundState.Stopped) && (int)oldFood % 10 == 0 != ((int)food.FoodLeft % 10 == 0))
                this.playingSound = this.Person.Map.PlaySound("Sounds/SipDrink", this.Person.VisualPosition, this.Person.Floor);
        }
        else
        {
            // The eat sound is created only while no handle exists yet, so it is not restarted on
            // every update.
            if(this.playingSound == null)
                this.playingSound = this.Person.Map.PlaySound("Sounds/Eat", this.Person.VisualPosition, this.Person.Floor, 1, 0, true);
        }
    }

    protected override void AndThenOnCompleted(CompletionType type)
    {
        // The sound is stopped before the food check, so it ends even if the food has disappeared.
        this.playingSound?.Stop();

        Food food = this.Behavior.GetInteractingItem<Food>();

        if(food == null)
            return;

        // Emotions and the eaten hook apply only if the main part ran for at least 5 minutes or
        // the food was finished.
        if(this.MainElapsedTime.TotalMinutes >= 5 || food.FoodLeft <= 0)
        {
            if(!food.FoodType.Container.IsDrink)
            {
                // Foodies need Great quality and everyone else needs Good. Anything below that
                // gives a bad-food emotion lasting 1 to 2 hours, with a separate variant for
                // child-stove food.
                if(food.Quality < (this.Person.HasPersonality(PersonalityType.Foodie) ? Quality.Great : Quality.Good))
                {
                    this.Person.AddEmotion(food.FoodType.Sources.Contains(FoodType.IngredientSource.ChildStove) ? EmotionModifier.BadChildFood : EmotionModifier.BadFood, 4, TimeSpan.FromHours(Random.NextSingle(1, 2)), food.Type);
                }
                else
                {
                    // Child-stove food of Good quality or better always gives GoodChildFood. Other
                    // food gives GoodFood at Perfect or above, or otherwise with a 60% chance
                    // (NextSingle >= 0.4).
                    if(food.FoodType.Sources.Contains(FoodType.IngredientSource.ChildStove) && food.Quality >= Quality.Good)
                        this.Person.AddEmotion(EmotionModifier.GoodChildFood, 3, TimeSpan.FromHours(2), food.Type);
                    else if(food.Quality >= Quality.Perfect || Random.NextSingle() >= 0.4f)
                        this.Person.AddEmotion(EmotionModifier.GoodFood, 3, TimeSpan.FromHours(Random.NextSingle(1, 2)), food.Type);
                }
            }

            food.FoodType.InvokeOnEaten(this, food);
        }

        // A finished item is swapped for its empty container under the same Id. If the person
        // holds it, the held object is replaced; otherwise the item is removed from the map and
        // the empty container is placed in the same spot on the parent furniture, facing away from
        // the person.
        if(food.FoodLeft <= 0)
        {
            FurnitureType emptyType = food.FoodType.Container.GetEmpty(false);
            if(this.Person.GetHeldObject<Food>(true) == food)
            {
                this.Person.RemoveHeldObject<Food>();
                this.Person.SetHeldObject<Furniture>(emptyType, null, food.Id, false);
            }
            else
            {
                food.Map.RemoveObject(food);
                food.ParentFurniture?.SetChild<Furniture>(food.ParentObjectSpot, emptyType, this.Person.Rotation.Opposite(), null, food.Id);
            }
        }
    }

    /// <summary>
    /// Eating can run alongside social actions only.
    /// </summary>
    public override bool CanMultitask(Action other)
        => other is SocialAction;
}
