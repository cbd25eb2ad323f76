/*
 * Walks the waking person to a free spot taken from the action info, then shows an annoyed,
 * questioning travel emote. After two in-game minutes it cancels each SleepAction that the target
 * person is running. The sleep cancellation happens only on normal completion, not on failure or
 * cancel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MLEM.Extensions;
using TinyLife.Emotions;
using TinyLife.Objects;

namespace TinyLife.Actions
{
    class WakeUpAction : MultiAction
    {
        public WakeUpAction(ActionType type, ActionInfo info) : base(type, info) {}

        protected override IEnumerable<Action> CreateFirstActions()
        {
            var freeSpot = this.Info.ToFreeActionSpot();
            // If there is no free spot, no walk is yielded.
            if (freeSpot != null)
                yield return ActionType.GoHere.Construct(freeSpot);
        }

        protected override void AndThenInitialize()
        {
            this.Person.DisplayEmoteAndSpeak(EmoteCategory.Travel, SpeakStyle.Annoyed | SpeakStyle.Questioning, 1, 3);
        }

        protected override CompletionType AndThenIsCompleted()
        {
            return this.CompleteIfTimeUp(TimeSpan.FromMinutes(2));
        }

        protected override void AndThenOnCompleted(CompletionType type)
        {
            if (type == CompletionType.Completed)
            {
                var person = this.Info.GetActionObject<Person>();
                // The sleep actions are copied to an array first, so the loop does not enumerate
                // CurrentActions while CancelAction runs on it. A missing target person gives an
                // empty array, and nothing is cancelled.
                foreach (var sleep in person?.CurrentActions.OfType<SleepAction>().ToArray() ?? Array.Empty<SleepAction>())
                    person.CancelAction(sleep);
            }
        }
    }
}
