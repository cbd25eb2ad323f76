/*
 * Provides two call-out actions that show a travel emote and finish when that emote ends.
 * CallOverAction then sends the target person to a free spot next to the caller. CallToMealAction
 * first walks to the food. Afterwards it queues GrabServing for each person on the caller's lot
 * who is visible and either at or below 75% hunger need or likeable.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Utilities;

namespace TinyLife.Actions;

internal class CallOverAction : Action
{
    public CallOverAction(ActionType type, ActionInfo info) : base(type, info) { }

    public override void Initialize() => this.Person.DisplayEmoteAndSpeak(EmoteCategory.Travel, SpeakStyle.Annoyed | SpeakStyle.Excited, 1, 3);

    public override void OnCompleted(CompletionType type)
    {
        base.OnCompleted(type);

        // Only a completed call sends the target. The target's GoHere reuses whether this call
        // started automatically.
        if (type == CompletionType.Completed)
        {
            var target = this.Info.GetActionObject<Person>();
            var loc = this.Person.GetFreeActionSpotInfo(target);
            if (loc != null)
                target.EnqueueAction<Action>(ActionType.GoHere, loc, this.StartedAutomatically, false, false);
        }
    }

    /// <summary>
    /// Completion is tied to the emote, so the call lasts exactly as long as the emote is
    /// displayed.
    /// </summary>
    public override CompletionType IsCompleted() => this.Person.CurrentEmote == null ? CompletionType.Completed : CompletionType.Active;
}

internal class CallToMealAction : MultiAction
{
    public CallToMealAction(ActionType type, ActionInfo info) : base(type, info) { }

    protected override System.Collections.Generic.IEnumerable<Action> CreateFirstActions() => this.GoToActionLocation();

    protected override void AndThenInitialize() => this.Person.DisplayEmoteAndSpeak(EmoteCategory.Travel, SpeakStyle.Annoyed | SpeakStyle.Excited, 1, 3);

    protected override CompletionType AndThenIsCompleted() => this.Person.CurrentEmote == null ? CompletionType.Completed : CompletionType.Active;

    protected override void AndThenOnCompleted(CompletionType type)
    {
        if (this.Info.GetActionObject<Food>() is { } food && this.Person.CurrentLot is { } lot)
            foreach (var person in lot.GetObjects<Person>())
                if (Action.IsLotContentVisible(lot, person) && (person.GetNeedPercentage(NeedType.Hunger) <= 0.75F || person.HasPersonality(PersonalityType.Likeable)))
                    person.EnqueueAction<Action>(ActionType.GrabServing, ActionInfo.FromObjectGeneric(person, food), true, true, false);
    }
}
