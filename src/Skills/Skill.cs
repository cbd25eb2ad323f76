using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MLEM.Extensions;
using TinyLife.Actions;
using TinyLife.Objects;
using TinyLife.Uis;

namespace TinyLife.Skills;

/// <summary>A persons (learned) skill</summary>
[DataContract]
public class Skill {

    /// <summary>The type of skill</summary>
    [DataMember]
    public readonly SkillType Type;

    /// <summary>The amount of points gained towards the next level</summary>
    [DataMember]
    public float PointsToNextLevel { get; internal set; }

    /// <summary>The skill level of this skill</summary>
    [DataMember]
    public int Level { get; set; }

    /// <summary>The amount of points required to go from the current level to the next one</summary>
    public int RequiredPointsToNextLevel => 100000 * (this.Level + 1);

    /// <summary>The percentage towards the next level. 0-1</summary>
    public float PointPercentage => this.PointsToNextLevel / (float)this.RequiredPointsToNextLevel;
    
    /// <summary>The percentage of the entire progress. 0-1</summary>
    public float TotalPercentage => (this.Level + this.PointPercentage) / (float)this.Type.MaxLevel;

    /// <summary>
    /// Handlers may add or remove (level, action) entries in the list; only entries whose level
    /// equals the newly reached level are shown.
    /// </summary>
    public static event Action<Person, Skill, List<(int level, string)>> OnAdditionalEarnedActions;
    
    public Skill(SkillType type) {
        this.Type = type;
    }

    /// <summary>Adds some points to this skill</summary>
    /// <returns>Whether the points were added, or the skill is maxed</returns>
    internal bool Gain(Person person, float amount) {
        // The cap depends on the current age, so a person who outgrows a lower cap can keep
        // gaining again later.
        var maxLevel = this.Type.GetMaxLevel(person.Age);
        if (this.Level >= maxLevel)
            return false;

        // Only one level is granted per call, so a gain of more than the required points leaves
        // the surplus for the next call. Example: at level 0 with 150000 points added, the level
        // becomes 1 with 50000 left over.
        this.PointsToNextLevel += amount;

        var requiredPoints = this.RequiredPointsToNextLevel;
        if (this.PointsToNextLevel >= requiredPoints) {
            this.PointsToNextLevel -= requiredPoints;
            this.Level++;

            // At the cap, leftover points are dropped so the progress bar does not show partial
            // progress that can never be used.
            if (this.Level >= maxLevel)
                this.PointsToNextLevel = 0;

            // Building the notification is skipped for people outside the current household,
            // though the level is still raised.
            if (person.IsCurrentHousehold) {
                var notif = Localization.Get(LnCategory.Ui, "SkillEarned", person.FirstName, Localization.Get(LnCategory.Skills, this.Type.Name), this.Level);
                // Actions are listed only when they require exactly this skill at exactly this
                // level, and only if allowed for the person's age (0 means any age).
                var actions = ActionType.Types.Values
                    .Where(t => t.Settings.RequiredSkill == (this.Type, this.Level))
                    .Where(t => t.Settings.RequiredAges == 0 || t.Settings.RequiredAges.HasFlag(person.Age))
                    .Select(t => t.GetDisplayName(null))
                    .ToList();
                // The skill type's own extra actions are collected before the event, so event
                // handlers can see and change them.
                var addOnActions = new List<(int level, string action)>();
                if (this.Type.AdditionalEarnedActions != null)
                    addOnActions.AddRange(this.Type.AdditionalEarnedActions(person, this));
                OnAdditionalEarnedActions?.Invoke(person, this, addOnActions);
                foreach (var (level, action) in addOnActions) {
                    if (level == this.Level)
                        actions.Add(action);
                }
                if (actions.Count > 0)
                    notif += "\n" + Localization.Get(LnCategory.Ui, "SkillEarnedActions", string.Join('\n', actions.Select(s => "- "+s)));
                Notifications.Add(this.Type.Name, notif, NotifType.Info);
            }
        }
        return true;
    }
}
