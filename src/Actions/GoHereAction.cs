/*
 * Moves a person to the action's location, which may be on another map, by yielding sub-actions
 * that the multi-action runs in sequence. The sequence is an optional map transfer, then an
 * optional walk to a road followed by a drive, then a final walk. A drive is considered only for
 * persons whose age value is at least 4, and only when the distance and road layout make it
 * worthwhile. Both serialized speed multipliers are copied onto the walk and drive actions it
 * creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using MLEM.Extensions;
using TinyLife.Objects;
using TinyLife.World;

namespace TinyLife.Actions;

/// <summary>
///     An action a person uses to go to a specific location on a map.<br/>
///     For longer distances, a drive is used if the person is old enough.
/// </summary>
public class GoHereAction : MultiAction
{
    /// <summary>
    /// Applied to every WalkAction yielded, including the final one.
    /// </summary>
    [DataMember]
    public float WalkSpeedMultiplier = 1f;
    /// <summary>
    /// Applied only to the DriveAction, which exists only on the road route.
    /// </summary>
    [DataMember]
    public float DriveSpeedMultiplier = 1f;
        
    public GoHereAction(ActionType type, ActionInfo info) : base(type, info)
    {
    }

    protected override IEnumerable<Action> CreateFirstActions()
    {
        // Age is compared by its underlying integer value. Lower values never drive and go
        // straight to the final walk.
        if ((int)this.Person.Age >= 4)
        {
            var startPos = this.Person.Position;
            if (this.Info.CurrentMap != this.Info.GoalMap)
            {
                yield return ActionType.TravelToMap.Construct<Action>(this.Info);
                        
                // After travelling, distance is measured from the goal map's free exit point
                // nearest the target, shifted by half a tile to that tile's center.
                startPos = this.Info.GoalMap.GetClosestFreeExitPoint(this.Info.ActionLocation).ToVector2() + Vector2.One / 2;
            }

            var dst = Vector2.Distance(startPos, this.Info.ActionLocation);
            // Under 25 units the person just walks.
            if (dst >= 25)
            {
                // Up to 64 roads nearest the start are kept as entry candidates, while only the
                // single road closest to the target is used as the drive goal.
                var startRoads = this.Info.GoalMap.GetClosestRoads(startPos.ToPoint()).Take(64).ToArray();
                var goalRoad = this.Info.GoalMap.GetClosestRoads(this.Info.ActionLocation.ToPoint()).Cast<Point?>().FirstOrDefault();
                if (startRoads.Length > 0 && goalRoad is { } gr)
                {
                    var roadDiff = startRoads.Average(s => Vector2.Distance(s.ToVector2(), gr.ToVector2()));
                    // make sure the roads aren't to close together, or it isn't worth calling a drive action
                    if (roadDiff >= 25)
                    {
                        // Driving is chosen only if three parts together are at most twice the
                        // direct distance: the average walk to the start roads, the road-to-road
                        // gap, and the walk from the goal road. For example, with dst 30, the
                        // parts 5 + 5 + 40 = 50 are at most 60, so the check passes; with a gap of
                        // 55 the total is 65, so it fails.
                        if (startRoads.Average(s => Vector2.Distance(startPos, s.ToVector2())) + Vector2.Distance(gr.ToVector2(), this.Info.ActionLocation) + roadDiff <= dst * 2)
                        {
                            // Start roads with no roadside position are dropped. The first
                            // remaining position becomes the walk target and the rest are added as
                            // auxiliary locations.
                            var roadEntries = startRoads.Select(s => this.Info.GoalMap.GetClosestRoadsidePosition(s, startPos)).Where(p => p.HasValue).ToArray();
                            if (roadEntries.Length > 0)
                            {
                                var walkTo = ActionInfo.FromLocation(this.Person, this.Info.GoalMap, roadEntries[0].Value);
                                foreach (var s in roadEntries.Skip(1))
                                    walkTo.AddAuxiliaryLocation(this.Info.GoalMap, s.Value);
                                        
                                yield return new WalkAction(walkTo) { SpeedMultiplier = this.WalkSpeedMultiplier };
                                yield return new DriveAction(ActionInfo.FromLocation(this.Person, this.Info.GoalMap, gr)) { SpeedMultiplier = this.DriveSpeedMultiplier };
                            }
                        }
                    }
                }
            }
        }

        // For a top-level action with no target object, the goal is snapped to the center of its
        // tile, keeping its floor.
        var info = this.Info;
        if (this.Parent == null && info.GetActionObject<MapObject>() is null)
            info = ActionInfo.FromLocation(this.Person, info.GoalMap, ((Vector2)info.ActionLocation).FloorCopy() + Vector2.One / 2, info.ActionFloor);
        yield return new WalkAction(info) { SpeedMultiplier = this.WalkSpeedMultiplier };
    }

    protected override CompletionType AndThenIsCompleted()
    {
        // Adds no completion condition of its own.
        return CompletionType.Completed;
    }

    public override bool CanCancel(Action cancelSource)
    {
        // Can be canceled with no source or by a social action; any other source is refused.
        return cancelSource == null || cancelSource is SocialAction;
    }
}
