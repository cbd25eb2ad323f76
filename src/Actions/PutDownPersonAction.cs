/*
 * Sets a carried person down on the nearest empty tile in front of the carrier. When the person to
 * put down is the one already held, no walk is queued; otherwise the carrier first goes to a
 * ground location.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Misc;
using System.Collections.Generic;
using TinyLife.Objects;

namespace TinyLife.Actions;

/// <summary>
/// An action for putting down a person
/// </summary>
internal class PutDownPersonAction : MultiAction {

    public PutDownPersonAction(ActionType type, ActionInfo info) : base(type, info) { }

    protected override IEnumerable<Action> CreateFirstActions() {
        // In the held case the array has a single null entry instead of a walk.
        return this.Person.GetHeldObject<Person>() == this.Info.GetActionObject<Person>()
            ? new Action[1]
            : this.GoToActionLocation(ObjectCategory.Ground);
    }

    protected override void AndThenInitialize() {
        var heldObject = this.Person.GetHeldObject<Person>();

        // Nothing happens unless the held person is the involved person.
        if (heldObject == this.Info.GetInvolvedObject<Person>()) {
            this.Person.SetHeldObject(null, false);
            // Searches from half a tile ahead of the carrier in its facing direction, on the
            // carrier's floor.
            var pos = this.Person.Map.GetClosestEmptyTile(this.Person.Position + this.Person.Rotation.Offset().ToVector2() * .5f, this.Person.Floor)?.ToVector2();

            // With no empty tile found, the person is released but keeps their previous position.
            if (pos.HasValue)
                heldObject.Position = pos.Value + Vector2.One / 2;
        }
    }

    protected override CompletionType AndThenIsCompleted() {
        return CompletionType.Completed;
    }
}
