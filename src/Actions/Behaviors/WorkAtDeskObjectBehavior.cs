using Microsoft.Xna.Framework;
using TinyLife.Objects;
using TinyLife.Utilities;
using static TinyLife.Actions.Action;

namespace TinyLife.Actions.Behaviors;

/// <summary>
/// A behavior makes the attached person to work at a certain object as part of a <see cref="Job"/>.
/// </summary>
/// <param name="action">The action to attach to.</param>
public class WorkAtDeskObjectBehavior : ActionBehavior
{
    /// <summary>
    /// workTime of TimeSpan.MaxValue or breakTime of zero turns off the work and break cycle.
    /// </summary>
    private readonly TimeSpan workTime, breakTime;
    private TimeSpan workingTimer;

	/// <summary>
	/// Whether the person working currently is supposed to be working or breaking. If not, they stop work animation, but still work at the object.
	/// </summary>
	protected bool IsWorking { get; private set; } = true;

    /// <summary>
    /// Creates a new work at object behavior.
    /// </summary>
    /// <param name="action">The action to attach to.</param>
    public WorkAtDeskObjectBehavior(Action action) : this(action, TimeSpan.MaxValue, TimeSpan.Zero)
    {
    }
        
    /// <summary>
    /// Creates a new work at object behavior.
    /// </summary>
    /// <param name="action">The action to attach to.</param>
    /// <param name="workTime">The time to work on the object for until a break should be taken.</param>
    /// <param name="breakTime">The time to pause work for.</param>
    public WorkAtDeskObjectBehavior(Action action, TimeSpan workTime, TimeSpan breakTime) : base(action)
    {
        this.workTime = workTime;
        this.breakTime = breakTime;
    }

    public override IEnumerable<Action> CreateFirstActions()
    {
        var obj = this.Action.Info.GetActionObject<Furniture>();
        // Desk objects must sit on a parent furniture; without one no lead-up action is created.
        if (obj?.ParentFurniture == null)
            yield break;

        // On a standing desk, the first free desk spot whose direction matches one of the object's
        // own action-spot directions at its current rotation is used; otherwise a free chair is
        // searched for.
        var info = obj.ParentFurniture.Type.HasCategory(ObjectCategory.StandingDesk)
	        ? obj.ParentFurniture.GetFreeActionSpots(this.Action.Person, ObjectCategory.StandingDesk).
		        FirstOrDefault(kv => obj.Type.Settings.ActionSpots.Any(s => s.GetValidDirections(obj.Rotation).Contains(kv.Item2))) is var (spot, dir) && spot != null
		        ? obj.ParentFurniture.GetActionSpotInfo(this.Action.Person, spot, dir)
		        : null
	        : GetFreeChair(this.Action.Person, obj) is var (furniture, actionSpot, actionDir) ? furniture?.GetActionSpotInfo(this.Action.Person, actionSpot, actionDir) : null;
        if (info != null)
            yield return ActionType.GoHere.Construct<Action>(info);
    }

    public override void Update(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        var obj = this.Action.Info.GetActionObject<Furniture>();
        // Standing desks need a free spot each update and chairs need a successful Sit; either
        // failure fails the action with NoSpace or NoChair.
        if (obj?.ParentFurniture?.Type.HasCategory(ObjectCategory.StandingDesk) is true)
        {
            if (!this.Action.Person.OccupyFreeActionSpot(obj.ParentFurniture, default))
	            this.Action.TryForceResult(CompletionType.Failed, new CanExecuteResult("NoSpace", CanExecuteResult.ResultType.Invalid), obj.ParentFurniture);
        }
        else if (!this.Action.Sit(GetFreeChair(this.Action.Person, obj).Item1, speedMultiplier))
	        this.Action.TryForceResult(CompletionType.Failed, new CanExecuteResult("NoChair", CanExecuteResult.ResultType.Invalid));

        // Timer example: workTime 2h, breakTime 15m gives 2h working, then 15m resting, then it
        // repeats. Leftover time past the threshold is dropped on each switch.
        if (this.workTime < TimeSpan.MaxValue && this.breakTime > TimeSpan.Zero)
        {
            this.workingTimer += passedInGame;
            if (this.workingTimer >= (this.IsWorking ? this.workTime : this.breakTime))
            {
                this.IsWorking = !this.IsWorking;
                this.workingTimer = TimeSpan.Zero;
            }
        }

        // During a break the pose is left as it is, so the working animation stops while the
        // person stays at the object.
        if (this.IsWorking)
            this.Action.Person.CurrentPose = this.Action.Person.CurrentPose.ToWorking();
    }

    /// <summary>
    /// After finishing, the person sits on the same free chair if there is one, whatever the
    /// completion type.
    /// </summary>
    public override Action GetNextAction(CompletionType completion)
    {
        var (furniture, actionSpot, actionDir) = GetFreeChair(this.Action.Person, this.Action.Info.GetActionObject<Furniture>());
        if (furniture == null)
            return null;

        return ActionType.Sit.Construct<Action>(furniture.GetActionSpotInfo(this.Action.Person, actionSpot, actionDir));
    }
}
