using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using TinyLife.Objects;
using static TinyLife.Actions.Action;

namespace TinyLife.Actions.Behaviors;

/// <summary>
/// A <see cref="PickUpOrSpawnBehavior"/> that also sits down and opens the book being read.
/// </summary>
/// <param name="itemToSpawn">A function to get the item to spawn.</param>
/// <param name="colorsToSpawn">The colors of the object to spawn.</param>
/// <param name="isValid">A custom function to check if a given item is valid.</param>
public class ReadBehavior(
    Action action,
    Func<FurnitureType> itemToSpawn,
    int[] colorsToSpawn = null,
    Func<Furniture, bool> isValid = null) : PickUpOrSpawnBehavior(action, itemToSpawn, colorsToSpawn, isValid)
{
    /// <summary>
    /// Id of the sit action queued in Initialize; stays empty when no free seat was found.
    /// </summary>
    [DataMember]
    private Guid sitAction;

	/// <summary>
	/// Also waits for the queued sit action; if that action no longer exists, the ?? true lets
	/// reading count as in progress.
	/// </summary>
	public override bool FullyInProgress => base.FullyInProgress && (this.Action.Person.GetAction<Action>(this.sitAction)?.FullyInProgress ?? true);

	public override void Initialize()
    {
        // Initialize does not call the base, so seating is added on top of the pick-up or spawn
        // steps set up in CreateFirstActions.
        var info = FindFreeFurniture(this.Action.Person, GetSeatCategory(this.Action.Person));
        if (info != null)
        {
            var sitAction = this.Action.Person.EnqueueAction<Action>(ActionType.Sit, info, true, true, false);
            if (sitAction != null)
                this.sitAction = sitAction.Id;
        }
    }
        
    public override void Update(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.Update(time, passedInGame, speedMultiplier);

        // Open the book if fully in progress.
		if (this.FullyInProgress)
        {
            var book = this.Action.Info.GetInvolvedObject<Book>();
            if (book != null)
                book.IsOpen = true;
        }
    }

	public override bool CanMultitask(Action other)
	{
        return other is SocialAction && this.Action.FullyInProgress || other is SitAction && other.Id == this.sitAction;
	}

	/// <summary>
	/// The base OnCompleted is not called, so only the book is closed here.
	/// </summary>
	public override void OnCompleted(CompletionType completion)
    {
		// Close book when done reading.
		var book = Action.Info.GetInvolvedObject<Book>();
		if (book != null)
			book.IsOpen = false;
    }
}
