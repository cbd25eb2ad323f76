/*
 * Has the person walk to a breakable object and tinker with it while holding a spanner, gaining
 * Repair skill each update. The work lasts up to 30 minutes and ends early on boredom or
 * discomfort. Afterwards a skill-based roll decides whether the object breaks or the person gets a
 * focused emotion.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Utilities;

namespace TinyLife.Actions;

internal class TinkerWithAction : MultiAction
{
    public TinkerWithAction(ActionType type, ActionInfo info) : base(type, info) { }

    protected override IEnumerable<Action> CreateFirstActions() => GoToActionLocation();

    protected override void AndThenInitialize()
    {
        this.Person.SetHeldObject<Furniture>(FurnitureType.Spanner);
    }

    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);

        // If the action object is gone or is not breakable, the action is forced to fail instead
        // of continuing to work.
        if (this.Info.GetActionObject<BreakableFurniture>() != null)
        {
            this.Person.CurrentPose = Pose.WorkingStanding;
            this.Person.GainSkill(SkillType.Repair, 20, this.Info, speedMultiplier);

            this.Person.OccupyFreeActionSpot(this.Info);
        }
        else
        {
            this.ForceResult = CompletionType.Failed;
        }
    }

    protected override CompletionType AndThenIsCompleted() => this.CompleteIfTimeUp(TimeSpan.FromMinutes(30), false, null, 0.1f, true).AnyInactive(this.CancelIfEmotional(EmotionType.Bored, EmotionType.Uncomfortable));

    protected override void AndThenOnCompleted(CompletionType type)
    {
        // The spanner is removed for every completion type, before the early return below.
        this.Person.RemoveHeldObject<Furniture>();

        if (!this.FullyInProgress)
            return;

        // Higher skill means a lower chance of breaking. For example, a Repair percentage of 0.3
        // gives a 0.7 chance.
        var chanceOfBreaking = 1f - this.Person.GetSkillTotalPercentage(SkillType.Repair);

        if (Random.NextSingle() <= chanceOfBreaking)
        {
            var breakable = this.Info.GetInvolvedObject<BreakableFurniture>();
            if (breakable != null)
            {
                breakable.Broken = true;
                this.Person.AddEmotion(EmotionModifier.TinkerFail, 3, TimeSpan.FromHours(2), this.Type);
            }
        }
        else if (Random.NextSingle() <= 0.5f)
        {
            this.Person.AddEmotion(EmotionModifier.TinkerFocused, 3, TimeSpan.FromHours(2), this.Type);
        }
    }
}
