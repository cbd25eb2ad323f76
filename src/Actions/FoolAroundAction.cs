/*
 * Runs a two-person social action in four phases. First the main person talks flirtily and the
 * partner may decline. Next, each person walks to one of two free spots on a double bed through an
 * underlying GoHere action. Then a TellPeopleToLeaveRoomAction runs. Finally both lie on the bed,
 * restoring entertainment, until 20 in-game minutes have accumulated. The main instance drives
 * every phase change and writes into the partner's handler and phase. On completion both people
 * get emotions and romance and may start a pregnancy. Phase, timer and handler are persisted
 * through DataMember.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using Coroutine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Extensions;
using MLEM.Misc;
using MLEM.Startup;
using TinyLife.Actions.Handlers;
using TinyLife.Emotions;
using TinyLife.Goals;
using TinyLife.Objects;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Actions;

class FoolAroundAction : SocialAction
{
    /// <summary>
    /// Accumulated only by the main instance during DoIt. It sets the 20-minute completion
    /// threshold and gates the end-of-action effects.
    /// </summary>
    [DataMember]
    private TimeSpan foolAroundTime;

    [DataMember]
    private readonly UnderlyingActionHandler underlying;

    /// <summary>
    /// Only the main instance advances this. The partner's phase is copied over only when Shoo
    /// ends, and until then the partner's cases do nothing because they check IsMain.
    /// </summary>
    [DataMember]
    private Phase phase;

    public FoolAroundAction(ActionType type, ActionInfo info) : base(type, info)
    {
        this.underlying = new UnderlyingActionHandler(this);
    }

    protected override void UpdateConversation(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.UpdateConversation(time, passedInGame, speedMultiplier);

        switch(this.phase)
        {
            case Phase.Talk:
                if(this.IsMain)
                {
                    if(this.SpeakInConversation(this.Partner, time, speedMultiplier, EmoteCategory.Flirty, SpeakStyle.Affirmative | SpeakStyle.Childish))
                    {
                        // An asexual partner declines 65% of the time. Both people get an emotion,
                        // the partner emotes, and the action is canceled.
                        if(this.Partner.HasPersonality(PersonalityType.Asexual))
                        {
                            if(Action.Random.NextSingle() <= 0.65f)
                            {
                                this.Person.AddEmotion(EmotionModifier.AsexualFoolingPartner, 3, TimeSpan.FromHours(1), this.Type, true);
                                this.Partner.AddEmotion(EmotionModifier.AsexualFoolingDeclined, 3, TimeSpan.FromHours(1), this.Type, true);
                                this.Partner.DisplayEmoteAndSpeak(EmoteCategory.Negative, SpeakStyle.Annoyed | SpeakStyle.Confused, 1, 3);
                                this.ForceResult = CompletionType.Canceled;
                                return;
                            }
                        }
                        else
                        {
                            // Otherwise the decline chance is 15%, rising to 60% (0.15 * 4) when
                            // the partner's current emotion is negative.
                            if(Action.Random.NextSingle() <= 0.15f * (this.Partner.Emotion.Category == EmotionType.TypeCategory.Negative ? 4 : 1))
                            {
                                this.Person.AddEmotion(EmotionModifier.FoolingDeclined, 4, TimeSpan.FromHours(1), this.Type, true);
                                this.ForceResult = CompletionType.Canceled;
                                return;
                            }
                        }

                        // Takes the first free double bed with exactly two free spots. The main
                        // person gets the first spot and the partner the second, and the bed is
                        // recorded as an auxiliary object so DoIt can find it later.
                        foreach(Furniture bed in Action.FindAllFreeFurniture(this.Person, ObjectCategory.DoubleBed))
                        {
                            var spots = bed.GetFreeActionSpots(this.Person, ObjectCategory.DoubleBed).ToArray();
                            if(spots.Length == 2)
                            {
                                this.underlying.Initialize<Action>(ActionType.GoHere, bed.GetActionSpotInfo(this.Person, spots[0].Item1, spots[0].Item2), true);
                                ((FoolAroundAction)this.PartnerAction).underlying.Initialize<Action>(ActionType.GoHere, bed.GetActionSpotInfo(this.Partner, spots[1].Item1, spots[1].Item2), true);

                                this.Info.AddAuxiliaryObject(bed, spots[0].Item1);
                                this.PartnerAction.Info.AddAuxiliaryObject(bed, spots[1].Item1);
                                break;
                            }
                        }

                        this.phase++;
                    }
                }
                break;

            case Phase.GoToBed:
                if(this.IsMain)
                {
                    // Waits until both people arrive. If either walk fails, the whole action
                    // fails.
                    CompletionType person = this.underlying.IsCompleted(), partner = ((FoolAroundAction)this.PartnerAction).underlying.IsCompleted();
                    if(person == CompletionType.Completed && partner == CompletionType.Completed)
                    {
                        // Only the main instance's handler runs the shooing action, which is given
                        // the partner's Id.
                        this.underlying.InitializeExact(new TellPeopleToLeaveRoomAction(ActionInfo.FromSelf(this.Person), this.Partner.Id));
                        this.phase++;
                    }
                    else if(person == CompletionType.Failed || partner == CompletionType.Failed)
                        this.ForceResult = CompletionType.Failed;
                }
                break;

            case Phase.Shoo:
                if(this.IsMain)
                {
                    CompletionType shooing = this.underlying.IsCompleted();
                    if(shooing == CompletionType.Completed)
                    {
                        // The partner's phase is synced here so the partner instance also enters
                        // DoIt and lies down.
                        this.phase++;
                        ((FoolAroundAction)this.PartnerAction).phase = this.phase;
                    }
                    else if(shooing == CompletionType.Failed)
                        this.ForceResult = CompletionType.Failed;
                }
                break;

            case Phase.DoIt:
            {
                // Both instances run this branch, each finding the bed among its own involved
                // objects.
                Furniture bed = this.Info.GetInvolvedObject<Furniture>(ObjectCategory.DoubleBed, true);
                if(bed != null)
                {
                    // sit down
                    this.Person.OccupyActionSpot(bed, this.Info.GetInvolvedActionSpot(bed), true, bed.Rotation.Opposite());

                    // get naked
                    this.Person.WornLayers = ClothesLayer.Body | ClothesLayer.Eyes | ClothesLayer.Arms | ClothesLayer.FacialHair | ClothesLayer.Hair;

                    this.Person.CurrentPose = Pose.Laying;

                    this.Person.RestoreNeed(NeedType.Entertainment, 50, this.Info, speedMultiplier);

                    this.Person.DepleteNeed(NeedType.Hygiene, 30, speedMultiplier);

                    if(this.IsMain)
                    {
                        // Only the main instance adds time and spawns particles, so a pair has one
                        // timer and one particle stream.
                        this.foolAroundTime += passedInGame;

                        const int interval = 3;
                        const int animationTime = 5;

                        // Each update has a 1 in 3 chance to spawn a particle at a random point
                        // within the bed's area, lasting 5 seconds.
                        if(Action.Random.Next(interval) == 0)
                        {
                            Vector2 pos = new(Action.Random.NextSingle(bed.Area.Left, bed.Area.Right), Action.Random.NextSingle(bed.Area.Top, bed.Area.Bottom));
                            Particle.Spawn(bed.Map, pos, p => new Particle(TextureHandler.ParticleTexture[6, 0], TimeSpan.FromSeconds(animationTime), p, bed.Floor)
                            {
                                DrawOffset = new Vector2(-Tile.Width / 4f, -Tile.Height) + TextureHandler.ParticleTexture[6, 0].Size.ToVector2() / 2,
                                DepthPosOffset = new Vector2(0, 2),
                                ScaleFunction = Easings.AndReverse(Easings.InOutSine)
                            });
                        }
                    }
                }
                else
                    this.ForceResult = CompletionType.Failed;
                break;
            }
        }

        // The underlying handler updates after the phase logic on every call, which keeps the
        // GoHere and shoo actions running.
        this.underlying.Update(time, passedInGame, speedMultiplier);
    }

    /// <summary>
    /// Depends on foolAroundTime, which only the main instance increases.
    /// </summary>
    protected override CompletionType IsConversationCompleted()
        => this.foolAroundTime.TotalMinutes >= 20 ? CompletionType.Completed : CompletionType.Active;

    protected override void AndThenOnCompleted(CompletionType type)
    {
        base.AndThenOnCompleted(type);

        this.underlying.OnCompleted(type);

        // Runs the effects once, from the main instance, for both people. It is skipped when DoIt
        // never added any time.
        if(this.IsMain && this.foolAroundTime > TimeSpan.Zero)
        {
            this.InvokeForBoth((p, o) =>
            {
                // On completion, there is an 85% chance (17% for an asexual person) of a fun
                // emotion plus +2000 romance, applied on a later update. Any other outcome,
                // including cancel or failure, gives the fail emotion.
                if(type == CompletionType.Completed && Action.Random.NextSingle() < 0.85f * (p.HasPersonality(PersonalityType.Asexual) ? 0.2f : 1))
                {
                    p.AddEmotion(EmotionModifier.FunFoolingAround, 8, TimeSpan.FromHours(2), this.Type);
                    CoroutineHandler.InvokeLater(CoroutineEvents.Update, () => p.ChangeRomance(o, 2000));
                }
                else
                    p.AddEmotion(EmotionModifier.FoolAroundFail, 6, TimeSpan.FromHours(2), this.Type);

                // Pregnancy needs p able to get pregnant, o able to get others pregnant, the
                // relationship trying for a baby, p not already pregnant, and a household of fewer
                // than 8 members. The MayBePregnant memory is always added in that case, and 35%
                // of the time p becomes pregnant, which clears TryingForBaby in both directions.
                if(type == CompletionType.Completed && p.PregnancyAbility == PregnancyAbility.GetPregnant && o.PregnancyAbility == PregnancyAbility.GetOthersPregnant)
                {
                    Relationship rel = p.GetRelationship(o, true);
                    if(rel.TryingForBaby && !p.IsPregnant && p.Household != null && p.Household.TotalMemberAmount < 8)
                    {
                        p.AddMemory<Memory>(MemoryType.MayBePregnant, this.Info);
                        if(Action.Random.NextSingle() <= 0.35f)
                        {
                            p.SetPregnancyStatus(p.LifeSpan.GetPregnancyHours(), o.Id);
                            o.GetRelationship(p, true).TryingForBaby = rel.TryingForBaby = false;
                        }
                    }
                }
            });
        }
    }

    public override bool Validate(Person person)
        => base.Validate(person) && this.underlying.Validate(this, person);

    /// <summary>
    /// This action never runs alongside another.
    /// </summary>
    public override bool CanMultitask(Action other)
        => false;

    private enum Phase
    {
        Talk,
        GoToBed,
        Shoo,
        DoIt
    }
}
