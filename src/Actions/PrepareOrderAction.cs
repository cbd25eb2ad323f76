/*
 * Runs a supplied preparation action followed by a put-down step that places the prepared item
 * halfway between the preparer and the person who ordered it. The put-down step also hands the
 * placed object to that person's waiting action. While the action runs the preparer emotes, and
 * its own completion check is a two-minute timer.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.Skills;

namespace TinyLife.Actions;

/// <summary>
/// An action for preparing an order and then putting it down close to the person who ordered it.
/// </summary>
internal class PrepareOrderAction : MultiAction {

    /// <summary>
    /// Held only until the first actions are created and then cleared; EmitDefaultValue=false
    /// leaves it out of serialized data once it is null.
    /// </summary>
    [DataMember(EmitDefaultValue = false)] private Action firstAction;

    public PrepareOrderAction(ActionType type, ActionInfo info, Action firstAction) : base(type, info) {
        this.firstAction = firstAction;
    }

    protected override IEnumerable<Action> CreateFirstActions() {
        yield return this.firstAction;
        yield return new PutDown(this.Info);
        // Runs only when enumeration resumes past the second item, so an enumeration that stops
        // early keeps the field set.
        this.firstAction = null;
    }

    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier) {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);

        this.Person.DisplayEmoteAndSpeak(EmoteCategory.Travel, SpeakStyle.Affirmative | SpeakStyle.Confident | SpeakStyle.Happy, 1f, 3f);
    }

    protected override CompletionType AndThenIsCompleted() {
        return this.CompleteIfTimeUp(TimeSpan.FromMinutes(2), false);
    }

    private class PutDown : DeferredAction {
        public PutDown(ActionInfo info) : base(info) { }

        protected override Action CreateAction() {
            // The target point is the midpoint between preparer and orderer, for example (2,4) and
            // (6,8) give (4,6).
            var pos = Vector2.Lerp(this.Person.Position, this.Info.GetActionObject<Person>().Position, .5f);
            // Takes the first valid put-down object found near that point; with none, this
            // deferred step produces no action.
            var item = FindValidActionObjects(this.Person, ActionType.PutDown, this.StartedAutomatically, null, pos).FirstOrDefault();

            if (item == null)
                return null;

            return ActionType.PutDown.Construct<Action>(item);
        }

        public override void Initialize() {
            var heldObject = this.Person.GetHeldObject<Furniture>();

            // Records the held item on the action info before base initialization runs.
            if (heldObject != null)
                this.Info.AddAuxiliaryObject(heldObject);

            base.Initialize();
        }

        public override void OnCompleted(CompletionType type) {
            base.OnCompleted(type);

            var obj = this.Info.GetInvolvedObject<Furniture>();

            // Only the orderer's first WaitForOrderAction, if there is one, receives the placed
            // object.
            if (obj != null && this.Info.GetActionObject<Person>().CurrentActions.OfType<WaitForOrderAction>().FirstOrDefault() is WaitForOrderAction waitAct)
                waitAct.Info.AddAuxiliaryObject(obj);
        }
    }

}
