/*
 * Extends the single-light toggle so that, after the target light flips, every light in its room
 * is set to that light's new state.
 */
using TinyLife.Objects;

namespace TinyLife.Actions;

internal class ToggleAllLightsAction : ToggleLightAction
{
    public ToggleAllLightsAction(ActionType type, ActionInfo info) : base(type, info) { }

    protected override void AndThenOnCompleted(CompletionType type)
    {
        base.AndThenOnCompleted(type);

        if (type != CompletionType.Completed)
            return;

        if (this.Info.GetActionObject<LightFurniture>()?.CurrentRoom is not { } room)
            return;

        // Each light copies the state rather than flipping, so a room with mixed states becomes
        // uniform.
        foreach (var light in room.GetObjects<LightFurniture>())
            light.IsDisabled = this.Info.GetActionObject<LightFurniture>().IsDisabled;
    }
}
