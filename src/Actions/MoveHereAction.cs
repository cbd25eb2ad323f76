/*
 * Completes at once and, on success, opens the split menu between the person's home lot and the
 * target lot. Confirming saves the game and swipes to household selection. CanExecute hides the
 * action unless the target is a residential lot without a household.
 */
using System;
using MLEM.Extensions;
using TinyLife.Uis;

namespace TinyLife.Actions;

class MoveHereAction : Action {

    public MoveHereAction( ActionType type, ActionInfo info ) : base( type, info ) {}

    public override CompletionType IsCompleted() {
        return CompletionType.Completed;
    }

    public override void OnCompleted( CompletionType type ) {
        base.OnCompleted( type );

        if( type == CompletionType.Completed )
            MapSelectUi.OpenSplitMenu( this.Person.HomeLot, this.Info.Lot, _ => {
                // Saving and switching modes are wrapped so the transition can run them at its
                // midpoint.
                System.Action a = () => {
                    SaveHandler.Save( GameImpl.Instance );
                    GameImpl.Instance.SwitchGameMode( GameImpl.GameMode.SelectHousehold );
                };
                Menus.Transition( a, null, Menus.TransitionType.Swipe, Menus.TransitionType.Swipe );
            } );
    }

    public static CanExecuteResult CanExecute( ActionInfo info, bool automatic ) {
        // Hidden rather than invalid, so the option does not show for unsuitable lots.
        if( info.Lot == null || !info.Lot.Type.IsResidential || info.Lot.Household != null )
            return CanExecuteResult.Hidden;
        return CanExecuteResult.Valid;
    }

}
