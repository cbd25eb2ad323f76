/*
 * Walks the person to the door's action spot, then asks the player which lock types the door
 * should have. One checkbox is built for each LockType value, pre-ticked from the door's current
 * flags. The main stage finishes after one minute of main-stage time in a working pose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DynamicEnums;
using Microsoft.Xna.Framework;
using MLEM.Misc;
using MLEM.Ui;
using MLEM.Ui.Elements;
using Newtonsoft.Json;
using TinyLife.Objects;
using TinyLife.World;

namespace TinyLife.Actions;

class LockDoorAction : MultiAction {

    public LockDoorAction( ActionType type, ActionInfo info ) : base( type, info ) {}

    protected override IEnumerable<Action> CreateFirstActions() {
        return this.GoToActionLocation();
    }

    protected override void AndThenInitialize() {
        // Only a swinging door opening gets the prompt; any other opening, or a missing wall, lets
        // the action just run its minute.
        Opening o = this.Info.GetActionObject<WallLike>()?.Opening;
        if( o is SwingingDoor d ) {
            Element[] elements = DynamicEnums.EnumHelper.GetValues<LockType>().Select( Element (t) => {
                Checkbox c = new Checkbox( Anchor.AutoLeft, new Vector2( 1, 12 ), Localization.Get( LnCategory.Ui, $"LockType{t}" ), d.Lock.HasFlag( t ) );
                c.PositionOffset = new Vector2( 0, 1 );
                // The flag is stored on the checkbox itself, so the confirm callback reads each
                // box's type from the box rather than from its position in the list.
                c.SetData( "LockType", t );
                return c;
            } ).ToArray();
            this.OpenPlayerPrompt( Localization.Get( LnCategory.Ui, "LockForWhichPeople" ), _ => true, p => {
                // Clearing to None first means unticked boxes remove their flag; without it, flags
                // could only ever be added. Example: Lock was A|B, only B ticked, giving None then
                // B.
                d.Lock = LockType.None;
                foreach( Checkbox c in p.GetChildren<Checkbox>() )
                    if( c.Checked )
                        d.Lock |= c.GetData<LockType>( "LockType" );
            }, true, _ => elements );
        }
    }

    protected override CompletionType AndThenIsCompleted() {
        return this.CompleteIfTimeUp( TimeSpan.FromMinutes( 1 ) );
    }

    protected override void AndThenUpdate( GameTime time, TimeSpan passedInGame, float speedMultiplier ) {
        base.AndThenUpdate( time, passedInGame, speedMultiplier );
        this.Person.CurrentPose = Pose.WorkingStanding;
    }

}
