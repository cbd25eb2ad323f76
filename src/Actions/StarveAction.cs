/*
 * Replaces a starvation death with restored hunger when a person outside the current household is
 * on a lot that is not visible, where food cannot be reached. Otherwise the normal death runs.
 */
using TinyLife.Objects;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Actions;

class StarveAction : DieAction
{
    public StarveAction(ActionType type, ActionInfo info) : base(type, info)
    {
        this.Reason = DeathReason.Starvation;
    }

    public override void Initialize()
    {
        // cancel starving when person can't reach food because it's on a lot that's not loaded
        if (this.Person.IsCurrentHousehold is false && this.Person.CurrentLot is { } lot && !GameImpl.Instance.IsLotVisible(lot))
        {
            // Restores 25000 hunger and cancels this action. Returning here skips base.Initialize,
            // so no death is set up.
            this.Person.RestoreNeed(NeedType.Hunger, 25000, this.Info);
            this.Person.CancelAction(this, null, true);
            ProgramConfig.Logger.Info($"{this.Person.FullName} was about to starve at {lot.Name}, so their hunger was restored");
            return;
        }
        base.Initialize();
    }
}
