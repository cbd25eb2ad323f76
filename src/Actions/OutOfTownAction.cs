/*
 * Abstract multi-action that sends a person off the map. Its only first step walks to the closest
 * free exit point. After that, each update removes all worn clothing layers and restores the needs
 * in NeedsToTakeCareOf. These needs are either restored together, or one at a time starting with
 * the lowest. Afterwards the person goes home, or goes home as a visitor, and the game runs
 * extremely fast while the action is fully in progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.Uis;
using TinyLife.World;

namespace TinyLife.Actions;

/// <summary>
/// An <see cref="Action"/> that allows a <see cref="Person"/> to leave town for a while.
/// </summary>
public abstract class OutOfTownAction : MultiAction
{
    /// <summary>
    /// Needs restored while away. An empty array skips need restoration entirely.
    /// </summary>
    protected readonly NeedType[] NeedsToTakeCareOf;
    private readonly bool restoreNeedsEqually;

    /// <summary>
    /// Need currently being focused on in unequal mode. It is a data member, so the choice is kept
    /// with the action's serialized state, while the two readonly fields come from the constructor.
    /// </summary>
    [DataMember]
    private NeedType restoringNeed;

    /// <summary> Creates a new out of town action. </summary>
    /// <param name="info"> The action info. </param>
    /// <param name="restoreNeedsEqually"> Whether to restore needs equally (<see langword="true"/>) or based on which is lowest (<see langword="false"/>. </param>
    /// <param name="needsToTakeCareOf"> The needs to take care of. </param>
    public OutOfTownAction(ActionType type, ActionInfo info, bool restoreNeedsEqually, params NeedType[] needsToTakeCareOf) : base(
        type, info)
    {
        this.restoreNeedsEqually = restoreNeedsEqually;
        this.NeedsToTakeCareOf = needsToTakeCareOf;
    }

    public OutOfTownAction(ActionInfo info, bool restoreNeedsEqually, params NeedType[] needsToTakeCareOf) : base(info)
    {
        this.restoreNeedsEqually = restoreNeedsEqually;
        this.NeedsToTakeCareOf = needsToTakeCareOf;
    }

    protected override IEnumerable<Action> CreateFirstActions()
    {
        var exitPoint = this.Person.Map.GetClosestFreeExitPoint(this.Person.Position);
        var actionInfo = ActionInfo.FromLocation(this.Person, this.Person.Map, exitPoint);
        yield return ActionType.GoHere.Construct(actionInfo);
    }

    protected override void AndThenInitialize()
    {
        if (this.Person.IsCurrentHousehold)
            InGameHint.OutOfTownActions.Display();
    }

    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);

        // Set again on every update, so the person wears no clothing layers for the whole time
        // away.
        this.Person.WornLayers = ClothesLayer.None;

        if (this.NeedsToTakeCareOf.Length != 0)
        {
            if (this.restoreNeedsEqually)
            {
                // Each listed need gets thirty times its passive reduction on every update, with
                // speedMultiplier passed along. For example, a passive reduction of 0.01 gives 0.3
                // per call.
                foreach (var need in this.NeedsToTakeCareOf)
                    this.Person.RestoreNeed(need, need.GetPassiveReduction(this.Person) * 30, this.Info,
                        speedMultiplier);
            }
            else
            {
                if (this.restoringNeed != null)
                {
                    this.Person.RestoreNeed(this.restoringNeed,
                        this.restoringNeed.GetPassiveReduction(this.Person) * 30, this.Info, speedMultiplier);
                    // Focus lasts until the need reaches 95%. Clearing it lets the next update
                    // pick a new lowest need.
                    if (this.Person.GetNeedPercentage(this.restoringNeed) >= 0.95f)
                        this.restoringNeed = null;
                }
                else
                {
                    // The minimum is taken over raw need values, while the threshold uses the
                    // percentage. If the lowest need is at 40%, nothing is chosen and no need is
                    // restored on this update.
                    var n = this.NeedsToTakeCareOf.MinBy(n => this.Person.GetNeed(n));
                    if (this.Person.GetNeedPercentage(n) <= 0.35f)
                        this.restoringNeed = n;
                }
            }
        }
    }

    /// <summary>
    /// Chosen regardless of completion type: GoHome when the person has a home lot, otherwise
    /// VisitorGoHome.
    /// </summary>
    public override Action GetNextAction(CompletionType completion) =>
        (this.Person.HomeLot != null ? ActionType.GoHome : ActionType.VisitorGoHome).Construct(
            ActionInfo.FromSelf(this.Person));

    public override bool CanEnqueueConversation(Person person, ActionType type) => false;

    public override bool CausesExtremelyFastSpeed() => this.FullyInProgress;
}
