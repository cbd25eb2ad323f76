/*
 * Talk action in which the main person offers food to the partner to taste. The main side first
 * picks up the food. On completion it hands the food to the partner and feels pleased. The partner
 * then eats what it is holding.
 */
using System.Collections.Generic;
using TinyLife.Objects;

namespace TinyLife.Actions;

internal class AskToTasteAction : TalkAction
{
    public AskToTasteAction(ActionType type, ActionInfo info, Person? person = null) : base(type, info) {
        if(person != null) this.Info.AddAuxiliaryObject(person);
    }

    protected override IEnumerable<Action> CreateFirstActions() {
        if (this.IsMain && this.Info.GetActionObject<Furniture>() is { } food) {
            // With no free spot the yield break ends the whole sequence, so the base talk actions
            // are skipped too.
            if (food.GetFreeActionSpotInfo(this.Person) is not { } info)
                yield break;
            yield return ActionType.PickUp.Construct<Action>(info);
        }
        foreach (var action in base.CreateFirstActions())
            yield return action;
    }

    protected override void AndThenOnCompleted(CompletionType type) {
        base.AndThenOnCompleted(type);
        if (this.IsMain && type == CompletionType.Completed && this.Person.GetHeldObject<Furniture>() is { } f) {
            // Unlinks the food before handing it over, so it no longer stays attached to where it
            // sat.
            f.UnlinkParentsAndChildren();
            this.Partner.SetHeldObject(f);
            this.Person.AddEmotion(Emotions.EmotionModifier.SomeoneTriedMyFood, 3, System.TimeSpan.FromHours(2), this.Type);
        }
    }

    /// <summary>
    /// Only the partner's side has a follow-up: Eat, on the held object.
    /// </summary>
    public override Action? GetNextAction(CompletionType completion) => this.IsMain || completion != CompletionType.Completed ? null : ActionType.Eat.Construct<Action>(this.Person.GetHeldActionInfo());
}
