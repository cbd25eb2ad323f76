/*
 * Sends a person to a sandbox and hands them a randomly colored small shovel. While they sit
 * there, it restores Entertainment, lowers boredom and sprinkles dirt particles tinted with the
 * sandbox's colors. The first occupant also chats with the second and rolls a simple talk outcome
 * at each five-minute mark. After 20 minutes the shovel is taken away and an emotion may be added.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using MLEM.Extensions;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Utilities;
using TimeSpan = System.TimeSpan;

namespace TinyLife.Actions;

/// <summary>
/// Action which lets a person play with toys in a sandbox.
/// </summary>
class PlayInSandboxAction : MultiAction
{
    public PlayInSandboxAction(ActionType type, ActionInfo info) : base(type, info) { }

    protected override IEnumerable<Action> CreateFirstActions()
        => this.GoToActionLocation();

    /// <summary>
    /// Picks one random index below each color scheme's count, giving the shovel one random color
    /// per scheme.
    /// </summary>
    protected override void AndThenInitialize()
        => this.Person.SetHeldObject<Furniture>(FurnitureType.SmallShovel, FurnitureType.SmallShovel.Settings.ColorSchemes.Select(c => Random.Next(c.Count)).ToArray(), null, true);

    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);

        var sandbox = this.Info.GetActionObject<Furniture>();
        // Losing the spot forces failure and skips the rest of this update.
        if (!this.Person.OccupyFreeActionSpot(sandbox))
        {
            this.ForceResult = CompletionType.Failed;
            return;
        }

        this.Person.CurrentPose = Pose.WorkingSittingGround;
        this.Person.AnimationSpeed = .5f;
        this.Person.RestoreNeed(NeedType.Entertainment, 50, this.Info, speedMultiplier);
        this.Person.LowerEmotion(EmotionType.Bored, .00015f, speedMultiplier);

        var occupants = sandbox.GetOccupants().ToArray();

        // if we are the first occupant, and there is at least one other person, talk to them
        if (occupants[0] == this.Person && occupants.Length > 1)
        {
            // Only the occupant listed first runs this block, and it always addresses the second,
            // so with three occupants the third is never talked to here.
            var other = occupants[1];
            this.SpeakInConversation(other, time, speedMultiplier, EmoteCategory.General | EmoteCategory.Travel | EmoteCategory.Unable,
                                     SpeakStyle.Affirmative | SpeakStyle.Angry | SpeakStyle.Excited | SpeakStyle.Happy);
            this.Person.RestoreNeed(NeedType.Social, 20, this.Info, speedMultiplier);
            // True only on the update that crosses into a multiple of five minutes. At 4:59 plus a
            // 2 second step, 5:01 has Minutes 5 and 4:59 has Minutes 4, so it fires once. At the
            // very start both values are 0, so it does not fire.
            if ((this.InProgressTime + passedInGame).Minutes % 5 == 0 && this.InProgressTime.Minutes % 5 != 0)
            {
                new TalkAction.TalkSettings
                {
                    FriendshipGain = _ => 20,
                    GoBadlyChance = _ => .2f,
                    OnFailure = (a, o) =>
                    {
                        // On a bad talk there is a 30% chance that one of the two, picked 50/50,
                        // gets a negative emotion.
                        if (Random.NextSingle() <= .3f)
                            (Random.NextSingle() <= .5f ? a.Person : o).AddEmotion(EmotionModifier.SandboxSocialNegative, 2, TimeSpan.FromHours(1), a.Type);
                    },
                    OnSuccess = (a, o) =>
                    {
                        if (Random.NextSingle() <= .3f)
                            InvokeForBoth(a.Person, o, (p, _) => p.AddEmotion(EmotionModifier.SandboxSocialPositive, 3, TimeSpan.FromHours(1), a.Type));
                    },
                }.EvaluateSimple(this, other);
            }
        }

        // occasionally spawn dirt particles
        if (Random.NextSingle() <= .1f)
        {
            var pos = sandbox.Area.Location + new Vector2(.25f + Random.NextSingle(sandbox.Area.Width - .5f), .25f + Random.NextSingle(sandbox.Area.Height - .5f));
            Particle.Spawn(this.Person.Map, pos,
                           p => new Particle(TextureHandler.ParticleTexture[0, 2], TimeSpan.FromSeconds(3), p, this.Person.Floor)
                           {
                               CameraMotion = new(-.04f * Random.NextSingle(1, 1.15f), -.04f * Random.NextSingle(1, 1.15f)),
                               Gravity = .002f,
                               ParentInfo = this.Person.ParentInfo,
                               Color = sandbox.Type.GetColor(sandbox.Colors)
                           });
        }
    }

    public override bool CanMultitask(Action other) => other is SocialAction;

    protected override CompletionType AndThenIsCompleted()
        => this.CompleteIfTimeUp(TimeSpan.FromMinutes(20));

    protected override void AndThenOnCompleted(CompletionType type)
    {
        base.AndThenOnCompleted(type);

        // The shovel is removed for every completion type. The roll below then gives
        // SandboxPositive half the time and SandboxNegative 0.5 × 0.2 = 10% of the time, leaving
        // 40% with no emotion.
        this.Person.RemoveHeldObject<Furniture>();

        // add emotions
        if (Random.NextSingle() <= .5f)
            this.Person.AddEmotion(EmotionModifier.SandboxPositive, 3, TimeSpan.FromHours(1), this.Type);
        else if (Random.NextSingle() <= .2f)
            this.Person.AddEmotion(EmotionModifier.SandboxNegative, 3, TimeSpan.FromHours(1), this.Type);
    }
}
