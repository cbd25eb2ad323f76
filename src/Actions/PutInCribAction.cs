/*
 * Handles a carried-person interaction. The helping side walks to a free crib spot on the main
 * action's furniture. Once both sides complete, the helper lets go of the held person and places
 * the partner into that crib spot. Which side counts as helper depends on whether the action was
 * offered.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using TinyLife.Emotions;
using TinyLife.Objects;

namespace TinyLife.Actions;

/// <summary>
/// An action for a person to put another person into a crib
/// </summary>
internal class PutInCribAction : HoldingPersonAction {

    /// <summary>
    /// Serialized so that the helper role resolves the same way after loading.
    /// </summary>
    [DataMember] private readonly bool wasOffered;

    /// <summary>
    /// The helper is the party that holds the other person.
    /// </summary>
    protected override bool IsHoldingParty => this.IsHelper(this.wasOffered);

    public PutInCribAction(ActionType type, ActionInfo info, bool wasOffered, Person person = null) : base(type, info) {
        this.wasOffered = wasOffered;

        // An explicitly given person is recorded as an auxiliary object on the info.
        if (person != null)
            this.Info.AddAuxiliaryObject(person);
    }

    protected override IEnumerable<Action> CreateFirstActions() {
        var actions = base.CreateFirstActions();

        if (this.IsHelper(this.wasOffered)) {
            var info = this.MainAction?.Info.GetActionObject<Furniture>()?.GetFreeActionSpotInfo(this.Person, ObjectCategory.Crib);

            // Without a free crib spot the helper gets no first actions at all, dropping even the
            // base ones.
            if (info == null)
                return [];

            actions = actions.Append(ActionType.GoHere.Construct<Action>(info));
        }

        return actions;
    }

    protected override CompletionType IsConversationCompleted() {
        // There is no conversation phase, so this part counts as done immediately.
        return CompletionType.Completed;
    }

    protected override void OnBothCompleted(CompletionType type) {
        // Only the helper releases and places the partner; the other side does nothing here.
        if (type == CompletionType.Completed && this.IsHelper(this.wasOffered)) {

            var furniture = this.MainAction?.Info.GetActionObject<Furniture>();

            // If the main action or its furniture is gone, the partner stays held.
            if (furniture != null) {
                this.Person.SetHeldObject(null, false);
                this.Partner.OccupyFreeActionSpot(furniture, ObjectCategory.Crib);
            }
        }
    }
}
