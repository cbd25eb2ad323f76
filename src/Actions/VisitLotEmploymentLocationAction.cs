/*
 * Takes the person to their lot employment. If the employment has a lot, they walk to its home
 * location. Otherwise they travel to the employment's map. Afterwards the action chains
 * LotEmploymentIdle unless the employment type's idle object category is Nothing.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using TinyLife.Objects;

namespace TinyLife.Actions;

internal class VisitLotEmploymentLocationAction : MultiAction
{
    public VisitLotEmploymentLocationAction(ActionType type, ActionInfo info) : base(type, info)
    {
    }

    protected override IEnumerable<Action> CreateFirstActions()
    {
        if (this.Person.LotEmployment.Lot != null)
        {
            var pos = this.Person.LotEmployment.Lot.GetHomeLocation(this.Person);
            yield return ActionType.GoHere.Construct<Action>(ActionInfo.FromLocation(this.Person, this.Person.LotEmployment.Map, pos));
        }
        else
        {
            yield return ActionType.TravelToMap.Construct<Action>(ActionInfo.FromLocation(this.Person, this.Person.LotEmployment.Map, Point.Zero));
        }
    }

    protected override CompletionType AndThenIsCompleted() => CompletionType.Completed;

    public override Action GetNextAction(CompletionType completion) => this.Person.LotEmployment?.Type.IdleObjects != ObjectCategory.Nothing ? ActionType.LotEmploymentIdle.Construct<Action>(ActionInfo.FromSelf(this.Person)) : null;
}
