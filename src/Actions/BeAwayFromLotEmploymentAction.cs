/*
 * Keeps a lot employee off the map until their shift should start. On start it logs the departure
 * and shows the leaving notification, then runs the base out-of-town steps with every need type
 * passed in. Once those steps initialize, it clears the visited lot and waits while
 * LotEmployment.ShouldWorkRightNow is false. When the wait completes, it chains into
 * VisitLotEmploymentLocation if the employment has a lot or sits on another map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using TinyLife.Objects;
using TinyLife.Utilities;

namespace TinyLife.Actions;

/// <summary>
/// Keeps a lot employee away until work should start
/// </summary>
internal class BeAwayFromLotEmploymentAction : OutOfTownAction
{
    public BeAwayFromLotEmploymentAction(ActionType type, ActionInfo info) : base(type, info, true, NeedType.Types.ToArray()) { }

    protected override IEnumerable<Action> CreateFirstActions()
    {
        ProgramConfig.Logger.Trace($"{this.Person.LotEmployment.Type.Name} employee {this.Person.FullName} is leaving {this.Person.Map.Info.Name} at {this.Person.Map.Time}");
        GoHomeAction.DisplayLeavingNotification(this.Person);

        return base.CreateFirstActions();
    }

    protected override void AndThenInitialize()
    {
        base.AndThenInitialize();
        // Clearing the visited lot detaches the employee from the lot while they are away.
        this.Person.VisitLot(null);
    }

    protected override CompletionType AndThenIsCompleted()
    {
        // If the employment is removed during the wait, the action cancels. GetNextAction then
        // finds no employment and queues nothing.
        if (this.Person.LotEmployment == null)
            return CompletionType.Canceled;

        if (!this.Person.LotEmployment.ShouldWorkRightNow())
            return CompletionType.Active;

        return CompletionType.Completed;
    }

    protected override void AndThenOnCompleted(CompletionType type)
    {
        if (this.Person.LotEmployment != null)
            ProgramConfig.Logger.Trace($"{this.Person.LotEmployment.Type.Name} employee {this.Person.FullName} is entering {this.Person.Map.Info.Name} at {this.Person.Map.Time}");
    }

    public override Action GetNextAction(CompletionType completion)
    {
        // The next action reuses this action's info, so the visit starts with the same context.
        if (this.Person.LotEmployment != null &&
            (this.Person.LotEmployment.Lot != null || this.Person.LotEmployment.Map != this.Person.Map))
            return ActionType.VisitLotEmploymentLocation.Construct<Action>(this.Info);

        return null;
    }
}
