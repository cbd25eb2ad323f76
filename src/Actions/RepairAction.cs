/*
 * Walks the person to the broken object and, holding a Spanner, raises its RepairProgress each
 * update, scaled by Repair efficiency, while training Repair. Objects with electrocution behavior
 * roll for failure: a failure cancels the action with RepairFail, or queues death if that modifier
 * is already present and the person may die. The action completes once progress reaches 1 or the
 * object is no longer broken, then removes the spanner and resets the object.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using MLEM.Extensions;
using TinyLife.Actions.Handlers;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.Skills;

namespace TinyLife.Actions;

internal class RepairAction : MultiAction
{
    public RepairAction(ActionType type, ActionInfo info) : base(type, info)
    {
    }

    public override float? GetProgress() => this.Info.GetActionObject<BreakableFurniture>()?.RepairProgress;

    protected override IEnumerable<Action> CreateFirstActions() => this.GoToActionLocation();

    protected override void AndThenInitialize()
    {
        this.Person.SetHeldObject<Furniture>(FurnitureType.Spanner);
    }

    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);

        BreakableFurniture obj = this.Info.GetActionObject<BreakableFurniture>();
        if (obj != null)
        {
            this.Person.CurrentPose = Pose.WorkingStanding;
            this.Person.GainSkill(SkillType.Repair, 30, this.Info, speedMultiplier);
            this.Person.OccupyFreeActionSpot(this.Info);

            // At an efficiency of 1, each update adds 0.0002, so reaching 1 takes 5000 updates.
            obj.RepairProgress += 0.0002f * this.Person.GetEfficiencyModifier(speedMultiplier, this.Info, SkillType.Repair);

            if (obj.Type.Settings.BrokenBehavior.HasFlag(BreakableFurniture.BrokenBehavior.Electrocution))
            {
                int level = this.Person.GetSkillLevel(SkillType.Repair);
                // Only levels 0 to 9 are at risk. The roll range grows with level and shrinks with
                // speed: level 0 at speed 1 draws from 1500 and level 4 from 7500, so failures get
                // rarer with skill.
                if (level <= 9 && Random.NextSingle((level + 1) * 1500 / speedMultiplier) < 1)
                {
                    if (this.Person.HasEmotionModifier(EmotionModifier.RepairFail) && this.Person.IsAllowedToDie)
                        DieAction.Enqueue(this.Person, DeathReason.Electrocution);
                    else
                    {
                        this.Person.AddEmotion(EmotionModifier.RepairFail, 15, TimeSpan.FromHours(3), this.Type, true);
                        this.ForceResult = CompletionType.Canceled;
                    }
                }
            }
        }
        else
            this.ForceResult = CompletionType.Failed;
    }

    protected override CompletionType AndThenIsCompleted()
    {
        BreakableFurniture obj = this.Info.GetActionObject<BreakableFurniture>();
        if (obj == null)
            return CompletionType.Failed;
        else if (obj.RepairProgress >= 1 || !obj.Broken)
            return CompletionType.Completed;

        return CompletionType.Active;
    }

    protected override void AndThenOnCompleted(CompletionType type)
    {
        base.AndThenOnCompleted(type);

        // The spanner set in AndThenInitialize is removed on every completion type.
        this.Person.RemoveHeldObject<Furniture>();

        if (type == CompletionType.Completed)
        {
            BreakableFurniture obj = this.Info.GetActionObject<BreakableFurniture>();
            if (obj != null)
            {
                // Progress is reset so that a later breakage starts its repair from zero.
                obj.RepairProgress = 0;
                obj.Broken = false;
            }
        }
    }
}
