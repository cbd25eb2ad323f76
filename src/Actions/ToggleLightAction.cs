/*
 * Toggles a light. If the person is not yet in the light's room, they first walk to free ground in
 * that room. They then stand working at the light for one minute, and on completion the light's
 * disabled flag flips and a switch sound plays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using MLEM.Extensions;
using TinyLife.Objects;
using TinyLife.World;

namespace TinyLife.Actions;

internal class ToggleLightAction : MultiAction
{
    public ToggleLightAction(ActionType type, ActionInfo info) : base(type, info) { }

    protected override IEnumerable<Action> CreateFirstActions()
    {
        var light = this.Info.GetActionObject<Furniture>();
        // Without an action object or a position there are no first actions.
        if (light?.Position is not { } pos)
            yield break;

        // if the person isn't in the right room, move them closer to the light first
        var room = this.Info.GoalMap.GetRoom(pos.ToPoint(), light.Floor.Floor());
        if (room == null || room != this.Person.CurrentRoom)
        {
            // The search covers free ground within 10 tiles of the light and keeps only the first
            // tile that lies in the light's room.
            var (p, f, tile) = FindAllFreeGround(this.Person, this.Info.GoalMap, pos, light.Floor, 10, true).FirstOrDefault(p => this.Person.Map.GetRoom(p.pos, p.floor) == room);
            // An all-default tuple means FirstOrDefault found nothing, so no walk is queued.
            if (p != default || f != 0 || tile != null)
            {
                var info = ActionInfo.FromLocation(this.Person, this.Info.GoalMap, p, f);
                yield return ActionType.GoHere.Construct<Action>(info);
            }
        }
        else
        {
            yield return null;
        }
    }

    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);

        this.Person.CurrentPose = Pose.WorkingStanding;
        this.Person.OccupyFreeActionSpot(this.Info);
    }

    protected override CompletionType AndThenIsCompleted() => this.CompleteIfTimeUp(TimeSpan.FromMinutes(1));

    protected override void AndThenOnCompleted(CompletionType type)
    {
        // Only a completed run flips the light, so a canceled or failed one leaves it unchanged.
        if (this.Info.GetActionObject<LightFurniture>() is { } light && type == CompletionType.Completed)
        {
            light.IsDisabled = !light.IsDisabled;
            this.Person.Map.PlaySound("Sounds/LightSwitch", light.Position, light.Floor);
        }
    }
}
