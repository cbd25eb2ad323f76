/*
 * Walks to the blender spot and mixes a protein shake for five minutes of main-stage time, gaining
 * drink-mixing skill. The blender sound starts once after two minutes. On success the shake is
 * made with skill-based quality and a 24-hour expiry, then charged and handed to Eat. OnDrink
 * decides the emotion the drinker gets, escalating toward death when shakes are stacked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework.Audio;
using Newtonsoft.Json;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.Skills;

namespace TinyLife.Actions;

class MixProteinShakeAction : MultiAction {

    [DataMember]
    private FoodType foodType;

    /// <summary>
    /// Memory-only handle, so the blender starts at most once per action and is stopped on
    /// completion.
    /// </summary>
    private SoundEffectInstance sound;

    public MixProteinShakeAction( ActionType type, ActionInfo info, FoodType foodType ) : base( type, info ) {
        this.foodType = foodType;
    }

    protected override IEnumerable<Action> CreateFirstActions() {
        return this.GoToActionLocation();
    }

    protected override void AndThenUpdate( Microsoft.Xna.Framework.GameTime time, TimeSpan passedInGame, float speedMultiplier ) {
        base.AndThenUpdate( time, passedInGame, speedMultiplier );
        this.Person.CurrentPose = Pose.WorkingStanding;
        this.Person.OccupyFreeActionSpot( this.Info );
        this.Person.GainSkill( SkillType.DrinkMixing, 60, this.Info, speedMultiplier );
        // All three conditions are needed: two minutes elapsed, no sound yet, and an action object
        // found. A missing object means no sound, not a failure.
        if( this.InProgressTime.TotalMinutes >= 2 && this.sound == null && this.Info.GetActionObject<Furniture>( true ) is { } f )
            this.sound = this.Person.Map.PlaySound( "Sounds/Blender", f.Position, f.Floor, 1, 0, false );
    }

    protected override CompletionType AndThenIsCompleted() {
        if( this.foodType == null )
            return CompletionType.Failed;
        return this.CompleteIfTimeUp( TimeSpan.FromMinutes( 5 ) );
    }

    protected override void AndThenOnCompleted( CompletionType type ) {
        this.sound?.Stop();
        // Stopping before the check silences the blender even when the mix failed.
        if( type != CompletionType.Completed )
            return;
        Food food = this.foodType.Construct( this.Person.Map, SkillType.DrinkMixing.GetRandomQuality( this.Person, Random, source: this.Type ),
                                             this.Person.Map.Time + TimeSpan.FromHours( 24 ), 1, this.Person );
        this.Person.Map.AddObject( food );
        this.Person.SetHeldObject( food );

        food.FoodType.GetPrice( this.Person, food.ServingSize, 1, out float money, out float? initialDebt );
        this.Person.Money -= initialDebt ?? money;
    }

    public override Action GetNextAction( CompletionType completion ) {
        return completion == CompletionType.Completed ? ActionType.Eat.Construct<Action>( this.Person.GetHeldActionInfo() ) : null;
    }

    /// <summary>
    /// A drinker already under any shake emotion gets TooMuchProtein for 3 h instead. If they
    /// already had it and may die, death is queued instead. Otherwise, an asexual person whose
    /// shake emotion would be Frisky gets a special variant. Everyone else gets mod at strength 4
    /// for 2 h.
    /// </summary>
    public static void OnDrink( IEnumerable<EmotionModifier> shakes, EmotionModifier mod, Action action ) {
        if( shakes.Any( action.Person.HasEmotionModifier ) ) {
            if( action.Person.HasEmotionModifier( EmotionModifier.TooMuchProtein ) && action.Person.IsAllowedToDie )
                DieAction.Enqueue( action.Person, DeathReason.TooMuchProtein );
            else
                action.Person.AddEmotion( EmotionModifier.TooMuchProtein, 9, TimeSpan.FromHours( 3 ), action.Type, true );
        }
        else if( action.Person.HasPersonality( PersonalityType.Asexual ) && mod.Emotion == EmotionType.Frisky )
            action.Person.AddEmotion( EmotionModifier.ProteinShakeFriskyAsexual, 8, TimeSpan.FromHours( 3 ), action.Type, true );
        else
            action.Person.AddEmotion( mod, 4, TimeSpan.FromHours( 2 ), action.Type );
    }

}
