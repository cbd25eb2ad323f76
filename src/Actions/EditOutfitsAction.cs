/*
 * Walks to the action object and, on arrival, opens the character creator for the person only when
 * they belong to the current household. The person then stands working at a free spot for five
 * minutes. Once fully in progress, the action cannot be canceled.
 */
using System;
using System.Collections.Generic;
using MLEM.Misc;
using Microsoft.Xna.Framework;
using TinyLife.Objects;
using TinyLife.Utilities;

namespace TinyLife.Actions;

/// <summary>
/// Performed by residents; opens the character creator to edit your outfits
/// </summary>
internal class EditOutfitsAction : MultiAction
{
    public EditOutfitsAction(ActionType type, ActionInfo info) : base(type, info) { }

    protected override IEnumerable<Action> CreateFirstActions() => this.GoToActionLocation();

    protected override void AndThenInitialize()
    {
        // Other households still play out the action but never open the editor.
        if (this.Person.Household == GameImpl.Instance.CurrentHousehold) // only for main player household
            Uis.Menus.Transition(() => Uis.CharacterCreator.Open(this.Person, false));
    }

    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);

        this.Person.CurrentPose = this.Person.CurrentPose.ToWorking();
        this.Person.OccupyFreeActionSpot(this.Info);
    }

    protected override CompletionType AndThenIsCompleted() => this.CompleteIfTimeUp(TimeSpan.FromMinutes(5));

    /// <summary>
    /// Cancelling is only allowed before the action is fully in progress, which keeps the action
    /// running alongside the open editor.
    /// </summary>
    public override bool CanCancel(Action cancelSource) => !this.FullyInProgress;
}
