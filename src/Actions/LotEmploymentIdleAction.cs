/*
 * Sends an employee to a random free idle object of their lot employment's type, then idles there
 * until the employment type's idle time has passed. If the employment is gone, no movement is
 * queued and the action fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MLEM.Extensions;
using TinyLife.Objects;

namespace TinyLife.Actions;

class LotEmploymentIdleAction : MultiAction {

    public LotEmploymentIdleAction( ActionType type, ActionInfo info ) : base( type, info ) {}

    protected override IEnumerable<Action> CreateFirstActions() {
        if( this.Person.LotEmployment == null )
            yield break;

        List<Furniture> all = FindAllFreeFurniture( this.Person, this.Person.LotEmployment.Type.IdleObjects,
                                                    map: this.Person.LotEmployment.Map ).ToList();
        while( all.Count > 0 ) {
            // Weight falls with list position, so earlier objects are likelier. Example with three
            // left: weights 3, 2, 1, so the first has a 3/6 chance.
            Furniture f = Random.GetRandomWeightedEntry( all, f => all.Count - all.IndexOf( f ) );
            ActionInfo info = f.GetFreeActionSpotInfo( this.Person );
            if( info != null ) {
                this.Info.AddAuxiliaryObject( f, info.ActionSpot );
                yield return ActionType.GoHere.Construct<Action>( info );
                break;
            }

            // A candidate with no free spot is dropped, so the loop ends once one works or the
            // list is empty.
            all.Remove( f );
        }
    }

    protected override CompletionType AndThenIsCompleted() {
        if( this.Person.LotEmployment == null )
            return CompletionType.Failed;
        // Something waiting in the queue ends idling at once; otherwise the person idles until the
        // time is up.
        return this.Person.ActionQueue.Count <= 0 ? this.CompleteIfTimeUp( this.Person.LotEmployment.Type.IdleTime ) : CompletionType.Completed;
    }

}
