/*
 * Keeps a goal's progress as a stored number that rises only when MakeProgress is called. Reset
 * sets it back to zero.
 */
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Ui;
using MLEM.Ui.Elements;
using TinyLife.Actions;
using TinyLife.Objects;
using TinyLife.Skills;

namespace TinyLife.Goals;

public class ManualProgressGoal : Goal
{
    [DataMember] private float progress;
    
    public ManualProgressGoal(GoalSet set, GoalInfo info) : base(set, info)
    {
    }

    public override float GetProgress()
    {
        return this.progress;
    }

    public override void Reset()
    {
        this.progress = 0;
    }

    public void MakeProgress(Person person, float amount, float speedMultiplier, ActionInfo info = null, SkillType skill = null, float levelModifier = 0.1f)
    {
        // The raw amount is scaled by the person's efficiency for this speed, action, skill and
        // level modifier before it is added, so equal calls can add different progress.
        this.progress += amount * person.GetEfficiencyModifier(speedMultiplier, info, skill, levelModifier);
    }
}
