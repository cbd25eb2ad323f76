/*
 * Walks to the bar spot and mixes a drink for five minutes of main-stage time, gaining
 * drink-mixing skill throughout. From the third minute the person shakes: faster animation, energy
 * drain, a little fitness, a held shaker and the shaker sound. On success, a drink item is made
 * with skill-based quality that expires after 24 game hours, the price is deducted, and the drink
 * is put down on a free counter or table if one is found. OnEaten raises drunkenness one step per
 * drink for drinks marked not for children.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using Microsoft.Xna.Framework.Audio;
using Newtonsoft.Json;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.World;

namespace TinyLife.Actions;

class MakeDrinksAction : MultiAction {

    /// <summary>
    /// Serialized so the drink to make survives saving; a null value makes the main stage fail.
    /// </summary>
    [DataMember]
    private FoodType foodType;

    /// <summary>
    /// Held only in memory and started once; stopped on completion whatever the outcome.
    /// </summary>
    private SoundEffectInstance playingSound;

    public MakeDrinksAction( ActionType type, ActionInfo info, FoodType foodType ) : base( type, info ) {
        this.foodType = foodType;
    }

    protected override IEnumerable<Action> CreateFirstActions() {
        return this.GoToActionLocation();
    }

    protected override void AndThenUpdate( Microsoft.Xna.Framework.GameTime time, TimeSpan passedInGame, float speedMultiplier ) {
        base.AndThenUpdate( time, passedInGame, speedMultiplier );
        this.Person.CurrentPose = Pose.WorkingStanding;
        this.Person.OccupyFreeActionSpot( this.Info );
        this.Person.GainSkill( SkillType.DrinkMixing, 100, this.Info, speedMultiplier );
        // Minutes is the minutes component of the elapsed main time. It switches to the shaking
        // phase after three minutes.
        if( this.InProgressTime.Minutes >= 3 ) {
            this.Person.AnimationSpeed = 1.5f;
            this.Person.DepleteNeed( NeedType.Energy, 25, speedMultiplier );
            this.Person.GainSkill( SkillType.Fitness, 0.5f, this.Info, speedMultiplier );
            // Checked every update, so the shaker is created only when the hands are empty and is
            // not replaced each frame.
            if( this.Person.GetHeldObject<Furniture>() == null )
                this.Person.SetHeldObject<Furniture>( FurnitureType.CocktailShaker );
            // The null check starts the sound a single time rather than on every update.
            if( this.playingSound == null )
                this.playingSound = this.Person.Map.PlaySound( "Sounds/CocktailShaker", this.Person.Position, this.Person.Floor, 1, 0, true );
        }
        else
            this.Person.AnimationSpeed = 0.5f;
    }

    protected override CompletionType AndThenIsCompleted() {
        if( this.foodType == null )
            return CompletionType.Failed;
        return this.CompleteIfTimeUp( TimeSpan.FromMinutes( 5 ) );
    }

    protected override void AndThenOnCompleted( CompletionType type ) {
        // The shaker is removed on any outcome, which frees the hands before the finished drink is
        // set as held.
        this.Person.RemoveHeldObject<Furniture>();
        this.playingSound?.Stop();
        if( type == CompletionType.Completed ) {
            Food food = this.foodType.Construct( this.Person.Map, SkillType.DrinkMixing.GetRandomQuality( this.Person, Random, source: this.Type ),
                                                 this.Person.Map.Time + TimeSpan.FromHours( 24 ), 1, this.Person );
            this.Person.Map.AddObject( food );
            this.Person.SetHeldObject( food );

            // When GetPrice reports an initial debt, that amount is taken instead of the full
            // price.
            food.FoodType.GetPrice( this.Person, food.ServingSize, 1, out float money, out float? initialDebt );
            this.Person.Money -= initialDebt ?? money;
        }
    }

    public override Action GetNextAction( CompletionType completion ) {
        if( completion == CompletionType.Completed ) {
            // After completion the held object is the new drink, so a spot is sought for that
            // drink's type; with none found, nothing follows.
            ActionInfo info = FindFreeFurniture( this.Person, ObjectCategory.Counter | ObjectCategory.Table, this.Person.GetHeldObject<Furniture>().Type );
            if( info != null )
                return ActionType.PutDown.Construct<Action>( info );
        }

        return null;
    }

    /// <summary>
    /// Escalation per drink: none, then SlightlyDrunk (2 h), then Drunk (3 h), then VeryDrunk (5
    /// h). One more while VeryDrunk queues death if the person may die.
    /// </summary>
    public static void OnEaten( Action action, FoodTypedItem food ) {
        if( food.FoodType.Intolerances.HasFlag( FoodType.FoodIntolerance.NotForChildren ) ) {
            if( action.Person.HasEmotionModifier( EmotionModifier.VeryDrunk ) ) {
                if( action.Person.IsAllowedToDie )
                    DieAction.Enqueue( action.Person, DeathReason.TooMuchBrew );
            }
            else if( action.Person.RemoveEmotion( EmotionModifier.Drunk ) )
                action.Person.AddEmotion( EmotionModifier.VeryDrunk, 10, TimeSpan.FromHours( 5 ), action.Type );
            else if( action.Person.RemoveEmotion( EmotionModifier.SlightlyDrunk ) )
                action.Person.AddEmotion( EmotionModifier.Drunk, 4, TimeSpan.FromHours( 3 ), action.Type );
            else
                action.Person.AddEmotion( EmotionModifier.SlightlyDrunk, 2, TimeSpan.FromHours( 2 ), action.Type );
        }
    }

}
