/*
 * Runs an out-of-town action lasting two in-game hours that ends a person's pregnancy. For the
 * player's household a yes/no prompt comes first, and declining cancels the action; other persons
 * proceed directly. Execution clears the pregnancy status and records a memory. The nested memory
 * type may add a random emotion from a fixed set during the first three days.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using MLEM.Extensions;
using TinyLife.Emotions;
using TinyLife.Goals;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Utilities;
using Action = TinyLife.Actions.Action;

namespace TinyLife.Actions;

class HaveAbortionAction : OutOfTownAction
{
    public HaveAbortionAction(ActionType type, ActionInfo info) : base(type, info, false)
    {
    }

    public override bool CanCancel(Action cancelSource)
    {
        // Cancelable only until the action is fully in progress.
        return !this.FullyInProgress;
    }

    protected override void AndThenInitialize()
    {
        base.AndThenInitialize();
        
        if (this.Person.IsCurrentHousehold)
        {
            this.OpenYesNoPrompt(Localization.Get(LnCategory.Ui, "AbortionAreYouSure", this.Person.FirstName), () =>
            {
                this.Execute();
            }, () =>
            {
                this.ForceResult = CompletionType.Canceled;
            });
        }
        else
        {
            this.Execute();
        }
    }

    protected override CompletionType AndThenIsCompleted()
    {
        return this.CompleteIfTimeUp(TimeSpan.FromHours(2));
    }

    private void Execute()
    {
        this.Person.SetPregnancyStatus(0, Guid.Empty);
        this.Person.AddMemory<Memory>(MemoryType.HadAbortion, this.Info);
    }

    public class AbortionMemory : Memory
    {
        public AbortionMemory(MemoryType type, ActionInfo info, TimeSpan timeOccured) : base(type, info, timeOccured)
        {
        }

        public override void Update(GameTime time, TimeSpan passedInGame, float speedMultiplier)
        {
            if (this.TimeSinceOccured.TotalDays > 3)
                return;

            // No new emotion is added while one from the set is already active.
            if (this.Info.Person.EmotionModifiers.Any(e => EmotionModifier.AbortionEmotions.Contains(e.Type)))
                return;
            
            // The 1% per-update chance is divided by the speed multiplier, giving for example 0.5%
            // at speed 2.
            if (Action.Random.NextSingle() <= 0.01f / speedMultiplier)
            {
                var emotion = Action.Random.GetRandomEntry(EmotionModifier.AbortionEmotions);
                // The emotion has a strength of 2 to 5 and lasts 0.5 to 5 hours.
                this.Info.Person.AddEmotion(emotion, Action.Random.Next(2, 6), TimeSpan.FromHours(Action.Random.NextSingle(0.5f, 5)), this.Type);
            }
        }
    }
}
