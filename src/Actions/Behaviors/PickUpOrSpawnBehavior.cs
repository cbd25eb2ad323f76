using Microsoft.Xna.Framework;
using TinyLife.Objects;
using TinyLife.Utilities;

namespace TinyLife.Actions.Behaviors;

/// <summary>
/// A behavior that picks up the target item if it is valid, or goes to it and spawns a new item otherwise, and puts an item away afterwards.
/// </summary>
/// <param name="itemToSpawn">A function to get the item to spawn.</param>
/// <param name="colorsToSpawn">The colors of the object to spawn.</param>
/// <param name="isValid">A custom function to check if a given item is valid.</param>
public class PickUpOrSpawnBehavior(
    Action action,
    Func<FurnitureType> itemToSpawn,
    int[] colorsToSpawn = null,
    Func<Furniture, bool> isValid = null) : ActionBehavior(action)
{
    /// <summary>
    /// The default validity check compares against itemToSpawn, which is invoked on every check
    /// rather than captured once.
    /// </summary>
    private readonly Func<Furniture, bool> isValid = isValid ?? (f => f.Type == itemToSpawn());
    private readonly Func<FurnitureType> itemToSpawn = itemToSpawn ?? throw new ArgumentNullException(nameof(itemToSpawn));
    private readonly int[] colorsToSpawn = colorsToSpawn;

	/// <summary>
	/// Yields nothing when there is no action object or no free spot, so the action has no lead-up
	/// steps.
	/// </summary>
	public override IEnumerable<Action> CreateFirstActions()
	{
		var a = this.Action.Info.GetActionObject<Furniture>();
		var spot = a?.GetFreeActionSpotInfo(this.Action.Person);
		if (spot != null)
		{
			// A valid item is picked up directly; otherwise the person walks to the spot and a
			// SpawnItem step creates a new one.
			if (isValid(a))
				yield return ActionType.PickUp.Construct<Action>(spot);
			else
			{
				yield return ActionType.GoHere.Construct<Action>(spot);
				yield return new SpawnItem(spot);
			}
		}
	}

	public override Action GetNextAction(CompletionType completion)
	{
		// A canceled action skips putting the item away; completed and failed ones both look for
		// something to put away.
		if (completion == CompletionType.Canceled)
			return null;

		var @object = Action.FindValidActionObjects(this.Action.Person, ActionType.PutAway).FirstOrDefault();
		if (@object == null)
			return null;

		return ActionType.PutAway.Construct<Action>(@object);
	}

	/// <summary>
	/// Placeholder step that keeps the person in a working pose for three in-game minutes, then
	/// gives them the spawned item.
	/// </summary>
	private class SpawnItem : Action
	{
		public SpawnItem(ActionInfo info) : base(info)
		{
		}

		public override CompletionType IsCompleted()
		{
			return CompleteIfTimeUp(TimeSpan.FromMinutes(3));
		}

		public override void Update(GameTime time, TimeSpan passedInGame, float speedMultiplier)
		{
			base.Update(time, passedInGame, speedMultiplier);
			
			this.Person.CurrentPose = this.Person.CurrentPose.ToWorking();
		}

		public override void OnCompleted(CompletionType type)
		{
			base.OnCompleted(type);
			if (type == CompletionType.Completed)
			{
				// The spawned item comes from the parent behavior, so this step does nothing if it
				// is not run under a BehaviorAction with this behavior.
				var behavior = (PickUpOrSpawnBehavior) ((BehaviorAction) this.Parent)?.Behavior;
				if (behavior != null)
				{
					var item = behavior.itemToSpawn();
					// A null item from itemToSpawn leaves the person's hands unchanged.
					if (item != null)
						this.Person.SetHeldObject<Furniture>(item, behavior.colorsToSpawn);
				}
			}
		}
	}
}
