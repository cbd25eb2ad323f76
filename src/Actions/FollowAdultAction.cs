/*
 * Makes a person pathfind to and follow another person for up to 15 minutes, restoring the Social
 * need as they go. GetEmotionStrength builds a function that reports an emotion source when
 * someone nearby is following an adult.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using TinyLife.Emotions;
using TinyLife.Objects;

namespace TinyLife.Actions;

class FollowAdultAction : PathfindToPersonAction
{
    public FollowAdultAction(ActionType type, ActionInfo info) : base(type, info)
    {
    }

    public override CompletionType IsCompleted()
        => this.CompleteIfTimeUp(TimeSpan.FromMinutes(15));

    public override void Update(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.Update(time, passedInGame, speedMultiplier);

        this.Person.RestoreNeed(NeedType.Social, 2, this.Info, speedMultiplier);
    }

    /// <summary>
    /// If negative equals the person's FamilyFocused trait, the result is default. So the positive
    /// variant applies only to family-focused people and the negative variant only to everyone
    /// else. Either way, it yields (FollowAdult, 2) when another person within distance 3 (squared
    /// 9) has a fully in-progress FollowAdultAction.
    /// </summary>
    public static Func<Person, (IEmotionSource, int)> GetEmotionStrength(bool negative)
        => p => negative == p.HasPersonality(PersonalityType.FamilyFocused)
            ? default
            : p.Map.GetPeople().Any(o => o != p && Vector2.DistanceSquared(p.Position, o.Position) <= 9 && o.CurrentActions.Any(a => a is FollowAdultAction && a.FullyInProgress))
                ? (ActionType.FollowAdult, 2)
                : default;
}
