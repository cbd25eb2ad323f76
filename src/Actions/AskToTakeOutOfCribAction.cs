/*
 * Shows an emote and, once it ends, has another person come take this one out of the crib.
 */
using System;
using Microsoft.Xna.Framework;
using TinyLife.Objects;

namespace TinyLife.Actions;

internal class AskToTakeOutOfCribAction : Action
{
    public AskToTakeOutOfCribAction(ActionType type, ActionInfo info, Person person = null) : base(type, info) {
        // The optional person is stored as an auxiliary object so GetInvolvedObject can find it on
        // completion.
        if (person != null) this.Info.AddAuxiliaryObject(person);
    }

    public override void Initialize() => this.Person.DisplayEmoteAndSpeak(EmoteCategory.Travel, SpeakStyle.Annoyed | SpeakStyle.Excited);

    public override void OnCompleted(CompletionType type) {
        base.OnCompleted(type);
        if (type != CompletionType.Completed) return;
        var person = this.Info.GetInvolvedObject<Person>();
        var info = this.Person.GetFreeActionSpotInfo(person);
        // Nothing is queued when no free action spot next to this person exists for the helper.
        if (info is not null)
            person.EnqueueAction<Action>(ActionType.TakeOutOfCrib, info, this.StartedAutomatically, true, false);
    }

    public override CompletionType IsCompleted() => this.Person.CurrentEmote == null ? CompletionType.Completed : CompletionType.Active;
}
