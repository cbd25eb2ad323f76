/*
 * Walks to the action object, takes a working pose for three minutes, and switches to the stored
 * outfit index only if that time runs out and the action completes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using TinyLife.Objects;
using TinyLife.Utilities;

namespace TinyLife.Actions;

/// <summary>
/// Changes the person's current outfit to the one at the given index
/// </summary>
internal class ChangeOutfitAction : MultiAction
{
    /// <summary>
    /// Serialized so the chosen outfit survives saving mid-action.
    /// </summary>
    [DataMember]
    private int index;

    public ChangeOutfitAction(ActionType type, ActionInfo info, int index) : base(type, info) => this.index = index;

    protected override IEnumerable<Action> CreateFirstActions() => this.GoToActionLocation();

    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);
        this.Person.CurrentPose = this.Person.CurrentPose.ToWorking();
    }

    protected override CompletionType AndThenIsCompleted() => this.CompleteIfTimeUp(TimeSpan.FromMinutes(3));

    protected override void AndThenOnCompleted(CompletionType type)
    {
        // A canceled or failed change keeps the current outfit.
        if (type == CompletionType.Completed)
            this.Person.SetCurrentOutfit(this.index);
    }
}
