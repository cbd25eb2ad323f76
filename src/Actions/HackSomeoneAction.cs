/*
 * Runs a two-hour hacking session at a computer that trains programming through the base class and
 * restores extra entertainment each update. On normal completion, a roll weighted by programming
 * skill decides the outcome. A success pays money and shows a notification. A failure lowers the
 * friendship of someone the hacker does not like and adds a negative emotion.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Extensions;
using System;
using System.Linq;
using TinyLife.Actions.Behaviors;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Uis;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Actions;

/// <summary>
/// An action for hacking someone at a computer, which either earns some money or, on failure, upsets a random person.
/// </summary>
internal class HackSomeoneAction : ProgrammingAction {

    /// <summary>
    /// Passes a programming skill gain of 20 to the shared programming base.
    /// </summary>
    public HackSomeoneAction(ActionType type, ActionInfo info) : base(type, info, 20) { }

    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier) {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);

        // This restore is added on top of the base one, and unlike the base restore it is not tied
        // to the programming skill.
        this.Person.RestoreNeed(NeedType.Entertainment, 15f, this.Info, speedMultiplier);
    }

    protected override CompletionType AndThenIsCompleted() {
        // The base discomfort check runs first; only while it stays active does the two-hour timer
        // decide completion.
        return base.AndThenIsCompleted().AnyInactive(() =>
            this.CompleteIfTimeUp(TimeSpan.FromHours(2), true, SkillType.Programming));
    }

    protected override void AndThenOnCompleted(CompletionType type) {
        base.AndThenOnCompleted(type);

        if (type == CompletionType.Completed) {
            // Random.Next(n) returns 0 to n-1, and the level is divided as an integer, so failure
            // odds are 1 in (level/4 + 1): levels 0 to 3 always fail, and level 8 gives Next(3),
            // failing one time in three.
            if (Random.Next(this.Person.GetSkillLevel(SkillType.Programming) / 4 + 1) != 0) {
                // success
                var moneyGained = Random.Next(25, 300);

                Notifications.Add(this.Person, Localization.Get(LnCategory.Ui, "HackSomeoneSuccess", this.Person.FirstName, moneyGained.ToString("C")));
                this.Person.EarnMoney(moneyGained, this);

            } else {
                // fail
                var friend = this.Person.Map.Neighborhood.Values.SelectMany(m => m.GetPeople())
                    .Where(p => p != this.Person && (this.Person.GetRelationship(p, false)?.FriendPercentage ?? 0) <= 0).ToArray();

                // Candidates are people on every map of the neighborhood, other than the hacker,
                // whose friendship from the hacker is zero or below, with a missing relationship
                // counting as 0; with no candidates only the emotion below applies.
                if (friend.Length != 0) {
                    var p = Random.GetRandomEntry(friend);
                    Notifications.Add(this.Person, Localization.Get(LnCategory.Ui, "HackSomeoneFail", this.Person.FirstName, p.FullName));
                    // Applies a large negative change to the chosen person's friendship toward the
                    // hacker.
                    p.ChangeFriendship(this.Person, -25000f);
                }

                this.Person.AddEmotion(EmotionModifier.HackingFail, 6, TimeSpan.FromHours(2), this.Type);
            }
        }
    }
}
