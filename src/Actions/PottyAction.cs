/*
 * Runs potty training as a sitting action, with a nested Help action that lets another person
 * supervise. Each update strips the pants layer, trains the Potty skill and depletes Hygiene, and
 * the skill level shortens the wait before the Toilet need starts recovering. The action ends
 * after at least 10 minutes, once Toilet is full. Completion may dirty the potty and add an
 * emotion.
 */
using System;
using Microsoft.Xna.Framework;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.Skills;
using TimeSpan = System.TimeSpan;

namespace TinyLife.Actions;

/// <summary>
/// Action which trains the NPC to use the potty.
/// </summary>
class PottyAction : SitAction
{
    /// <inheritdoc cref="HelpAction"/>
    public class Help : HelpAction
    {
        public Help(ActionType type, ActionInfo info, bool wasOffered, Person person = null) : base(type, info, wasOffered, person) { }

        protected override Action CreateHelpedAction(ActionInfo mainInfo) => ActionType.Potty.Construct<PottyAction>(mainInfo);

        protected override void UpdateHelpedAction(Action helpedAction, GameTime time, TimeSpan passedInGame, float speedMultiplier)
        {
            // raise their social a little
            this.InvokeForBoth((p, _) => p.RestoreNeed(NeedType.Social, 3, helpedAction.Info, speedMultiplier));
            // train potty skill
            helpedAction.Person.GainSkill(SkillType.Potty, 60, helpedAction.Info, speedMultiplier);
        }

        /// <summary>
        /// Friendship changes scale with the helped action's Minutes component. After 12 minutes,
        /// the 35% roll costs each person 240 and gives the helper PottyNotListening; otherwise
        /// each gains 120.
        /// </summary>
        protected override void OnHelpedActionCompleted(Action helpedAction, CompletionType type)
        {
            // give the helper some emotions based on "success"
            if (Random.NextSingle() <= .35f)
            {
                this.Helper.AddEmotion(EmotionModifier.PottyNotListening, 4, TimeSpan.FromMinutes(30), helpedAction.Type);
                this.InvokeForBoth((p, o) => p.ChangeFriendship(o, -helpedAction.InProgressTime.Minutes * 20));
            }
            else
                this.InvokeForBoth((p, o) => p.ChangeFriendship(o, helpedAction.InProgressTime.Minutes * 10));
        }
    }

    public PottyAction(ActionType type, ActionInfo info) : base(type, info) { }

    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);

        // undress
        this.Person.WornLayers &= ~ClothesLayer.Pants;

        // With Potty level 3, the toilet starts recovering after 15 - 6 = 9 minutes and hygiene
        // drains at 10 - 6 = 4.
        var pottyLevel = this.Person.GetSkillLevel(SkillType.Potty);

        // pee after a while
        if (this.InProgressTime.TotalMinutes >= 15 - pottyLevel * 2)
            this.Person.RestoreNeed(NeedType.Toilet, 20, this.Info, speedMultiplier);

        // deplete hygiene
        this.Person.DepleteNeed(NeedType.Hygiene, 10 - pottyLevel * 2, speedMultiplier);

        // train potty skill slowly
        this.Person.GainSkill(SkillType.Potty, 20, this.Info, speedMultiplier);
    }

    /// <summary>
    /// The 10 minute floor still holds when a high skill level lets Toilet fill sooner.
    /// </summary>
    protected override CompletionType AndThenIsCompleted()
    {
        // don't complete until 10 minutes are over
        if (this.InProgressTime < TimeSpan.FromMinutes(10))
            return CompletionType.Active;

        // complete when toilet was lowered
        return this.CompleteIfNeedFull(NeedType.Toilet);
    }

    /// <summary>
    /// The potty is always marked dirty below Potty level 2, and otherwise with a 60% chance.
    /// PottyFail then comes 25% of the time and PottySuccess 0.75 × 0.75 = 56.25% of the time.
    /// </summary>
    protected override void AndThenOnCompleted(CompletionType type)
    {
        // mark potty as dirty
        if (Random.NextSingle() <= .6f || !this.Person.HasSkillLevel(SkillType.Potty, 2))
        {
            if (this.Info.GetInvolvedObject<Furniture>(ObjectCategory.Potty) is { } potty)
                potty.Dirty = true;
        }

        // add emotions
        if (Random.NextSingle() <= .25f)
            this.Person.AddEmotion(EmotionModifier.PottyFail, 5, TimeSpan.FromMinutes(30), this.Type, true);
        else if (Random.NextSingle() <= .75f)
            this.Person.AddEmotion(EmotionModifier.PottySuccess, 3, TimeSpan.FromMinutes(30), this.Type);
    }

    /// <summary>
    /// Cancelable only until the action is fully in progress.
    /// </summary>
    public override bool CanCancel(Action cancelSource) => !this.FullyInProgress;
}
