/*
 * Sends a person to a jungle gym, where each update trains Fitness, restores Entertainment and
 * lowers boredom, with occasional wiggles tracked by a countdown. As on the sandbox, the first
 * occupant chats with another and rolls a talk outcome at each five-minute mark, here with higher
 * friendship gain. The action ends after 30 minutes with a 45% chance of a positive emotion.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Utilities;
using TimeSpan = System.TimeSpan;

namespace TinyLife.Actions;

/// <summary>
/// Action which lets a person play on a jungle gym.
/// </summary>
class PlayOnJungleGymAction : MultiAction
{
    /// <summary>
    /// Remaining in-game time of the current wiggle. While it is positive the pose is
    /// WorkingStanding at half speed and it counts down by passedInGame. At zero or below, each
    /// update has a 1% chance to restart it at Random.Next(1, 10) minutes.
    /// </summary>
    private TimeSpan wiggleTimer;

    public PlayOnJungleGymAction(ActionType type, ActionInfo info) : base(type, info) { }

    protected override IEnumerable<Action> CreateFirstActions()
        => this.GoToActionLocation();

    protected override void AndThenUpdate(Microsoft.Xna.Framework.GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);

        var jungleGym = this.Info.GetActionObject<Furniture>();
        // Losing the spot forces failure before any gains are applied this update.
        if (!this.Person.OccupyFreeActionSpot(jungleGym))
        {
            this.ForceResult = CompletionType.Failed;
            return;
        }

        this.Person.GainSkill(SkillType.Fitness, 5, this.Info, speedMultiplier);
        this.Person.RestoreNeed(NeedType.Entertainment, 65, this.Info, speedMultiplier);
        this.Person.LowerEmotion(EmotionType.Bored, .0002f, speedMultiplier);

        // wiggle every now and then
        if (this.wiggleTimer > TimeSpan.Zero)
        {
            this.Person.CurrentPose = Pose.WorkingStanding;
            this.Person.AnimationSpeed = .5f;
            this.wiggleTimer -= passedInGame;
        }
        else if (Random.NextSingle() <= .01f)
            this.wiggleTimer = TimeSpan.FromMinutes(Random.Next(1, 10));

        var occupants = jungleGym.GetOccupants().ToArray();

        // if we are the first occupant, and there is at least one other person, talk to them
        if (occupants[0] == this.Person && occupants.Length > 1)
        {
            // Unlike the sandbox, the partner is drawn at random from every occupant after the
            // first.
            var other = occupants[Random.Next(1, occupants.Length)];
            this.SpeakInConversation(other, time, speedMultiplier, EmoteCategory.General | EmoteCategory.Travel | EmoteCategory.Unable,
                                     SpeakStyle.Affirmative | SpeakStyle.Angry | SpeakStyle.Excited | SpeakStyle.Happy);
            this.Person.RestoreNeed(NeedType.Social, 20, this.Info, speedMultiplier);
            // Fires once when the in-progress minutes cross a multiple of five, for example from
            // 9:58 to 10:01.
            if ((this.InProgressTime + passedInGame).Minutes % 5 == 0 && this.InProgressTime.Minutes % 5 != 0)
            {
                new TalkAction.TalkSettings
                {
                    // Friendship gain is 150 with a 15% chance of going badly, against 20 and 20%
                    // in the sandbox.
                    FriendshipGain = _ => 150,
                    GoBadlyChance = _ => .15f,
                    OnFailure = (a, o) =>
                    {
                        if (Random.NextSingle() <= .3f)
                            (Random.NextSingle() <= .5f ? a.Person : o).AddEmotion(EmotionModifier.JungleGymSocialNegative, 2, TimeSpan.FromHours(1), a.Type);
                    },
                    OnSuccess = (a, o) =>
                    {
                        if (Random.NextSingle() <= .3f)
                            InvokeForBoth(a.Person, o, (p, _) => p.AddEmotion(EmotionModifier.JungleGymSocialPositive, 3, TimeSpan.FromHours(1), a.Type));
                    },
                }.EvaluateSimple(this, other);
            }
        }
    }

    public override bool CanMultitask(Action other) => other is SocialAction;

    protected override CompletionType AndThenIsCompleted()
        => this.CompleteIfTimeUp(TimeSpan.FromMinutes(30));

    protected override void AndThenOnCompleted(CompletionType type)
    {
        // add emotions
        if (Random.NextSingle() <= .45f)
            this.Person.AddEmotion(EmotionModifier.JungleGymPositive, 3, TimeSpan.FromHours(1), this.Type);
    }
}
