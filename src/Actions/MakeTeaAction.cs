/*
 * Walks to the kettle's spot, starts the kettle sound from the action object, and brews for five
 * minutes of main-stage time. On success, a tea item is created with Cooking-based quality,
 * expiring 12 game hours later, and the price is deducted. The tea is then handed to an Eat
 * action. OnEaten grants a tasty-tea emotion and restores energy.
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

class MakeTeaAction : MultiAction {

    [DataMember]
    private FoodType foodType;

    private SoundEffectInstance playingSound;

    public MakeTeaAction( ActionType type, ActionInfo info, FoodType foodType ) : base( type, info ) {
        this.foodType = foodType;
    }

    protected override IEnumerable<Action> CreateFirstActions() {
        return this.GoToActionLocation();
    }

    protected override void AndThenInitialize() {
        base.AndThenInitialize();
        Furniture fur = this.Info.GetActionObject<Furniture>();
        // Without an action object no sound is played, and the later Stop call is skipped through
        // the null-conditional.
        if( fur != null )
            this.playingSound = this.Person.Map.PlaySound( "Sounds/Kettle", fur.Position, fur.Floor, 1, 0, false );
    }

    protected override void AndThenUpdate( Microsoft.Xna.Framework.GameTime time, TimeSpan passedInGame, float speedMultiplier ) {
        base.AndThenUpdate( time, passedInGame, speedMultiplier );
        this.Person.CurrentPose = Pose.WorkingStanding;
        this.Person.AnimationSpeed = 0.75f;
        this.Person.OccupyFreeActionSpot( this.Info );
    }

    protected override CompletionType AndThenIsCompleted() {
        if( this.foodType == null )
            return CompletionType.Failed;
        return this.CompleteIfTimeUp( TimeSpan.FromMinutes( 5 ) );
    }

    protected override void AndThenOnCompleted( CompletionType type ) {
        this.playingSound?.Stop();
        // The sound is stopped first, so a failed or cancelled brew still silences the kettle but
        // creates and charges nothing.
        if( type != CompletionType.Completed )
            return;
        Food food = this.foodType.Construct( this.Person.Map, SkillType.Cooking.GetRandomQuality( this.Person, Random, source: this.Type ),
                                             this.Person.Map.Time + TimeSpan.FromHours( 12 ), 1, this.Person );
        this.Person.Map.AddObject( food );
        this.Person.SetHeldObject( food );

        food.FoodType.GetPrice( this.Person, food.ServingSize, 1, out float money, out float? initialDebt );
        this.Person.Money -= initialDebt ?? money;
    }

    public override Action GetNextAction( CompletionType completion ) {
        // Eat targets the held object, which is the tea just set as held in AndThenOnCompleted.
        return completion == CompletionType.Completed ? ActionType.Eat.Construct<Action>( this.Person.GetHeldActionInfo() ) : null;
    }

    public static void OnEaten( Action action, FoodTypedItem food ) {
        action.Person.AddEmotion( EmotionModifier.TastyTea, 3, TimeSpan.FromHours( 2 ), food.FoodType );
        // The need restore passes the eating action's info, not the brewing one.
        action.Person.RestoreNeed( NeedType.Energy, 15000, action.Info );
    }

}
