/*
 * Runs both sides of a diaper change, branching on IsHelper(wasOffered). The helper walks to a
 * free changing-station spot, puts down the held baby, works for ten minutes and loses hygiene
 * along the way. The baby sits on the station. On finishing, the helper picks the baby up again,
 * and a completed change clears the diaper with random chances of disgust for the helper and
 * diaper rash for the baby.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Utilities;

namespace TinyLife.Actions;

/// <summary>
/// Enqueued on a <see cref="Person"/>; change the diaper of an infant
/// </summary>
internal class ChangeDiaperAction : HoldingPersonAction
{
    /// <summary>
    /// Serialized so each party keeps its role across saving.
    /// </summary>
    [DataMember] private readonly bool wasOffered;

    protected override bool IsHoldingParty => this.IsHelper(this.wasOffered);
    
    public ChangeDiaperAction(ActionType type, ActionInfo info, bool wasOffered, Person person = null) : base(type, info)
    {
        this.wasOffered = wasOffered;
        if (person != null)
            this.Info.AddAuxiliaryObject(person);
    }

    protected override IEnumerable<Action> CreateFirstActions()
    {
        var first = base.CreateFirstActions();

        if (this.IsHelper(this.wasOffered))
        {
            var loc = this.MainAction?.Info.GetActionObject<Furniture>()?.GetFreeActionSpotInfo(this.Person, ObjectCategory.ChangingStation);
            // Without a free station spot, the helper gets no first actions at all, which drops
            // the base's steps too.
            if (loc == null)
                return Enumerable.Empty<Action>();

            first = first.Append(ActionType.GoHere.Construct<Action>(loc));
        }

        return first;
    }

    protected override void InitializeConversation()
    {
        if (this.IsHelper(this.wasOffered))
            this.Person.SetHeldObject((MapObject)null);
    }

    protected override void UpdateConversation(Microsoft.Xna.Framework.GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.UpdateConversation(time, passedInGame, speedMultiplier);

        if (this.IsHelper(this.wasOffered))
        {
            this.Person.AnimationSpeed = 0.75F;
            this.Person.CurrentPose = this.Person.CurrentPose.ToWorking();

            // Applied on every update, so the hygiene loss grows with the time spent changing.
            this.Person.DepleteNeed(NeedType.Hygiene, 20, speedMultiplier);
        }
        else
        {
            if (this.MainAction?.Info.GetActionObject<Furniture>() is { } changingStation)
            {
                var (spot, dir) = changingStation.GetFreeActionSpot(this.Person, ObjectCategory.ChangingStation);
                if (spot != null)
                {
                    this.Person.OccupyActionSpot(changingStation, spot, true, dir);
                    this.Person.CurrentPose = Pose.SittingGround;
                }
            }
        }
    }

    protected override CompletionType IsConversationCompleted() => this.CompleteIfTimeUp(TimeSpan.FromMinutes(10));

    protected override void AndThenOnCompleted(CompletionType type)
    {
        // The base completion logic runs before the helper re-holds the baby.
        base.AndThenOnCompleted(type);

        if (this.IsHelper(this.wasOffered))
        {
            // The baby is picked up again on any completion type, not only a successful one.
            this.Person.SetHeldObject((MapObject)this.Partner);

            if (type == CompletionType.Completed)
            {
                this.Partner.DiaperDirty = false;

                // There is a 65% chance of disgust, skipped entirely at cleaning level 4 or above.
                // Rash is an independent 5% roll.
                if (Action.Random.NextSingle() <= 0.65F && !this.Person.HasSkillLevel(SkillType.Cleaning, 4))
                    this.Person.AddEmotion(EmotionModifier.GrossDiaperChange, 2, TimeSpan.FromMinutes(30), this.Type);
                if (Action.Random.NextSingle() <= 0.05F)
                    this.Partner.AddEmotion(EmotionModifier.DiaperRash, 3, TimeSpan.FromHours(4), this.Type);
            }
        }
    }
}
