/*
 * Moves to a counter, table or ground spot and places the held item there. The item goes onto the
 * target furniture as a child when there is one, otherwise at the centre of the action location's
 * tile. The action completes only if the person no longer holds anything.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using TinyLife.Objects;
using TinyLife.World;
using MLEM.Extensions;
using Newtonsoft.Json;

namespace TinyLife.Actions;

/// <summary>
/// An action to put down an item that a person is holding
/// </summary>
internal class PutDownAction : MultiAction {

    public PutDownAction(ActionInfo info) : base(info) { }

    [JsonConstructor]
    public PutDownAction(ActionType type, ActionInfo info) : base(type, info) { }

    protected override IEnumerable<Action> CreateFirstActions() {
        return this.GoToActionLocation(ObjectCategory.Counter | ObjectCategory.Table | ObjectCategory.Ground);
    }

    protected override void AndThenInitialize() {
        var heldObject = this.Person.GetHeldObject<Furniture>();

        if (heldObject == null)
            return;

        var target = this.Info.GetActionObject<Furniture>();

        // If the target refuses the child, the item stays held and the completion check reports
        // failure.
        if (target != null) {
            if (!target.AddChild(heldObject, target.Rotation, this.Person.Position))
                return;
        } else {
            // Floors to the tile corner and adds half a tile, for example (3.7, 5.2) becomes (3.5,
            // 5.5).
            heldObject.Position = this.Info.ActionLocation.FloorCopy() + Vector2.One / 2;
        }

        this.Person.SetHeldObject(null, false);
    }

    protected override CompletionType AndThenIsCompleted() {
        // Holding nothing from the start also counts as completed.
        return this.Person.GetHeldObject<Furniture>() == null ? CompletionType.Completed : CompletionType.Failed;
    }
}
