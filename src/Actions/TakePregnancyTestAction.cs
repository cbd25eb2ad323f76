/*
 * A toilet action that, after the base completion handling, clears the may-be-pregnant memory and
 * reports the test result. The result comes as an emotion plus, for the current household, a
 * notification. This runs for any completion type.
 */
using System;
using TinyLife.Emotions;
using TinyLife.Goals;
using TinyLife.Objects;
using TinyLife.Uis;
using TinyLife.Utilities;

namespace TinyLife.Actions;

class TakePregnancyTestAction : SitToiletAction
{
    public TakePregnancyTestAction(ActionType type, ActionInfo info) : base(type, info) { }

    protected override void AndThenOnCompleted(CompletionType type)
    {
        base.AndThenOnCompleted(type);

        this.Person.RemoveMemory<Memory>(MemoryType.MayBePregnant);

        if (this.Person.IsPregnant)
        {
            // Only a positive result records a FoundOutPregnancy memory.
            this.Person.AddMemory<Memory>(MemoryType.FoundOutPregnancy, this.Info);
            this.Person.AddEmotion(EmotionModifier.PregnancyTestPositive, 3, TimeSpan.FromHours(2), this.Type);

            if (this.Person.IsCurrentHousehold)
                Notifications.Add(this.Person, Localization.Get(LnCategory.Ui, "PregnancyTestPositive", this.Person.FirstName), NotifType.VeryPositive);
        }
        else
        {
            this.Person.AddEmotion(EmotionModifier.PregnancyTestNegative, 3, TimeSpan.FromHours(2), this.Type);

            if (this.Person.IsCurrentHousehold)
                Notifications.Add(this.Person, Localization.Get(LnCategory.Ui, "PregnancyTestNegative", this.Person.FirstName), NotifType.Info);
        }
    }
}
