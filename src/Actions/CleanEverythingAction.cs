/*
 * Runs one cleaning action at a time through an underlying handler. Whenever that action is no
 * longer active, it scans the types in CleaningActions in list order, and the free furniture for
 * each, and starts the first action that initializes. The list order sets the priority. Validation
 * and completion come straight from the handler, so the whole action ends once a scan starts
 * nothing new.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using TinyLife.Actions.Handlers;
using TinyLife.Objects;
using TinyLife.Utilities;

namespace TinyLife.Actions;

public class CleanEverythingAction : Action
{
	public static readonly List<ActionType> CleaningActions = [
		ActionType.CleanDish,
		ActionType.ThrowAway,
		ActionType.MopPuddle,
		ActionType.Clean,
	];

	[DataMember]
	private readonly UnderlyingActionHandler underlying;

	public CleanEverythingAction(ActionType type, ActionInfo info) : base(type, info)
	{
		this.underlying = new UnderlyingActionHandler(this);
	}

	public override void Update(GameTime time, TimeSpan passedInGame, float speedMultiplier)
	{
		base.Update(time, passedInGame, speedMultiplier);
		this.underlying.Update(time, passedInGame, speedMultiplier);

		if (this.underlying.IsCompleted() != CompletionType.Active)
		{
			foreach (var type in CleaningActions)
			{
				foreach (var furniture in FindAllFreeFurniture(this.Person, type.Settings.Context))
				{
					var info = ActionInfo.FromObjectGeneric(this.Person, furniture);
					// Initialize returns null when no action can be made for this object. The
					// first action that does start ends the scan for this update.
					if (this.underlying.Initialize<Action>(type, info) is not null)
						return;
				}
			}
		}
	}

	public override bool Validate(Person person) => base.Validate(person) && this.underlying.Validate(this, person);

	public override CompletionType IsCompleted()
	{
		return this.underlying.IsCompleted();
	}

	public override void OnCompleted(CompletionType type)
	{
		// The underlying action is finished before this action's own completion runs.
		this.underlying.OnCompleted(type);
		base.OnCompleted(type);
	}
}
