/*
 * Has the person read jokes from a Newspaper, fetched and sat down with through
 * GetAndSitDownBehavior. Every update restores entertainment and trains Humor, and the action may
 * run alongside social actions. After 5 in-game minutes, if fully in progress, a random joke is
 * shown to the player's household and a funny-joke emotion is likely.
 */
using System;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MLEM.Extensions;
using TinyLife.Actions.Behaviors;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Uis;
using TinyLife.World;

namespace TinyLife.Actions;

internal class ReadJokesAction : BehaviorAction<GetAndSitDownBehavior>
{
    public ReadJokesAction(ActionType type, ActionInfo info) : base(type, info)
    {
        this.Behavior = new GetAndSitDownBehavior(this, false, false, FurnitureType.Newspaper);
    }

    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);

        this.Person.RestoreNeed(NeedType.Entertainment, 25, this.Info, speedMultiplier);
        this.Person.GainSkill(SkillType.Humor, 10, this.Info, speedMultiplier);
        this.ThinkAlone(time, speedMultiplier, EmoteCategory.Object | EmoteCategory.Emotion);
    }

    public override bool CanMultitask(Action other) => other is SocialAction;

    protected override CompletionType AndThenIsCompleted() => this.CompleteIfTimeUp(TimeSpan.FromMinutes(5));

    protected override void AndThenOnCompleted(CompletionType type)
    {
        base.AndThenOnCompleted(type);

        if (this.FullyInProgress)
        {
            if (this.Person.IsCurrentHousehold)
            {
                // Picks keys in the Actions localization category that contain "Joke" followed by
                // digits. The count check below avoids drawing from an empty list.
                List<string> jokes = Localization.GetKeys(LnCategory.Actions).Where(k => Regex.IsMatch(k, "Joke\\d+")).ToList();
                if (jokes.Count > 0)
                {
                    string joke = Localization.Get(LnCategory.Actions, Random.GetRandomEntry(jokes));
                    Notifications.Add("Newspaper", joke);
                }
            }

            // This roll is independent of the notification, so people outside the current
            // household also get the emotion 75% of the time.
            if (Random.NextSingle() <= 0.75f)
                this.Person.AddEmotion(EmotionModifier.FunnyNewspaperJoke, 3, TimeSpan.FromHours(1), this.Type);
        }
    }
}
