/*
 * Makes a person watch a TV on a chosen channel. The first stage either queues a sit on nearby
 * seating that faces the TV, or walks to a random free tile in front of it. Then the screen is
 * turned on with content that matches the channel. Each update restores entertainment, lowers
 * boredom and trains channel skills while the person is settled in view, and keeps speech and
 * cooking sounds going. It ends when the screen goes off or changes content, when entertainment is
 * full, or after 30 minutes. On completion it may add a channel emotion, and it turns the TV off
 * when no one else is watching.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using MLEM.Extensions;
using MLEM.Misc;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Utilities;

namespace TinyLife.Actions;

public class WatchTvAction : MultiAction
{
    /// <summary>
    /// These handles let a new clip start only after the previous one stopped, and let both be
    /// stopped on completion. They carry no DataMember attribute.
    /// </summary>
    private SoundEffectInstance speechSound;
    private SoundEffectInstance ambientSound;

    /// <summary>
    /// Serialized, and used to choose the screen content, entertainment amount, skills, sounds and
    /// end emotion.
    /// </summary>
    [DataMember]
    private readonly Channel channel;

    /// <summary>
    /// A person who is still moving does not count, which pauses all gains in AndThenUpdate.
    /// </summary>
    public override bool FullyInProgress => base.FullyInProgress && !this.Person.IsMoving;

    /// <summary>
    /// Romance, Drama and Cartoons fall to the default and share Landscape with Comedy.
    /// AndThenIsCompleted cancels the action when the screen shows anything else, so this value
    /// must match what AndThenInitialize turned on.
    /// </summary>
    private string ScreenContent => this.channel switch
    {
        Channel.News => "News",
        Channel.Comedy => "Landscape",
        Channel.Cooking => "Food",
        _ => "Landscape"
    };

    public WatchTvAction(ActionType type, ActionInfo info, Channel channel) : base(type, info)
    {
        this.channel = channel;
    }

    protected override IEnumerable<Action> CreateFirstActions()
    {
        var tv = this.Info.GetActionObject<Furniture>();
        if (tv == null)
            yield break;

        // GetSeating uses the default range of 5. If it returns null, the null-conditional gives
        // no spot and the walking branch runs.
        var free = GetSeating(this.Person, tv)?.GetFreeActionSpotInfo(this.Person);
        if (free != null)
        {
            this.Person.EnqueueAction<Action>(ActionType.Sit, free);
            // Sitting is queued as a separate action. The lone null ends this first stage at once; an
            // empty list would fail the action.
            yield return null;
        }
        else
        {
            // Without seating, a smaller range-3 area is used, and the person walks only if they
            // are not already standing inside it.
            var viewingArea = GetViewingArea(tv, 3).ToList();
            if (!viewingArea.Contains(this.Person.Position.ToPoint()))
            {
                // Random tiles are tried and dropped one at a time until a free one is found. If
                // none is free, the loop ends without yielding anything.
                while (viewingArea.Count > 0)
                {
                    var idx = Random.Next(viewingArea.Count);
                    if (tv.Map.IsFreeSpot(viewingArea[idx], tv.Floor.Floor()))
                    {
                        yield return ActionType.GoHere.Construct(ActionInfo.FromLocation(this.Person, tv.Map, viewingArea[idx], tv.Floor.Floor()));
                        break;
                    }
                    viewingArea.RemoveAt(idx);
                }
            }
        }
    }

    protected override void AndThenInitialize()
    {
        var screen = this.Info.GetActionObject<ScreenObject>();
        // The person faces the screen, using the direction from person to screen snapped to 90
        // degrees.
        this.Person.Rotation = (screen.Position - this.Person.Position).To90Direction();

        screen.TurnOn(this.ScreenContent);
    }

    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);

        var screen = this.Info.GetActionObject<ScreenObject>();
        if (screen != null)
        {
            // Gains apply only while the person has stopped moving, is on the screen's floor, and
            // has a visual position inside the default range-5 viewing area.
            if (this.FullyInProgress && screen.Floor.Floor() == this.Person.Floor.Floor() &&
                GetViewingArea(screen).Contains(this.Person.VisualPosition.ToPoint()))
            {
                // Entertainment per channel: Cartoons 50, Comedy 30, Cooking 10, News 5, and
                // Romance or Drama 20.
                var amount = this.channel switch
                {
                    Channel.News => 5,
                    Channel.Comedy => 30,
                    Channel.Cooking => 10,
                    Channel.Cartoons => 50,
                    _ => 20
                };
                this.Person.RestoreNeed(NeedType.Entertainment, amount, this.Info, speedMultiplier);
                this.Person.LowerEmotion(EmotionType.Bored, 0.0002f, speedMultiplier);

                if (this.channel == Channel.Cooking)
                {
                    // The skill depends on the clock hour: hours divisible by 3 (0, 3, 6 and so
                    // on) train Baking, and all other hours train Cooking.
                    var cooking = screen.Map.Time.Hours % 3 == 0 ? SkillType.Baking : SkillType.Cooking;
                    this.Person.GainSkill(cooking, 20, this.Info, speedMultiplier);
                }

                if (this.channel == Channel.News)
                    this.Person.GainSkill(SkillType.Reasoning, 5, this.Info, speedMultiplier);
            }

            if (screen.IsOn)
            {
                // A new clip starts only if none has played yet or the last one has stopped, so
                // clips never overlap.
                if (this.speechSound == null || this.speechSound.State == SoundState.Stopped)
                {
                    // Voice styles are weighted 10 to 1. Cartoons favour Child voices, and every
                    // other channel favours High and Low voices.
                    var sound = Person.GetRandomSpeakSound(Random.GetRandomWeightedEntry(Person.VoiceStyles, s => this.channel == Channel.Cartoons
                        ? s == VoiceStyle.Child ? 10 : 1
                        : s == VoiceStyle.High || s == VoiceStyle.Low ? 10 : 1));
                    if (sound != null)
                    {
                        var pitch = Random.NextSingle(0.15f, 0.5f);
                        this.speechSound = screen.Map.PlaySound(sound, screen.Position, screen.Floor, 0.35f, pitch, false, true);
                    }
                }

                if (this.ambientSound == null || this.ambientSound.State == SoundState.Stopped)
                {
                    // Only Cooking has ambient sound: about a quarter of the clips are
                    // StoveCooking, and the rest are ChopFood.
                    var sound = this.channel == Channel.Cooking
                        ? (Random.NextSingle() <= 0.25f ? "StoveCooking" : "ChopFood") : null;
                    if (sound != null)
                        this.ambientSound = screen.Map.PlaySound("Sounds/" + sound, screen.Position, screen.Floor, 0.35f, 0, false, true);
                }
            }
        }
        else
        {
            // A missing screen object forces a Failed result.
            this.ForceResult = CompletionType.Failed;
        }
    }

    protected override CompletionType AndThenIsCompleted()
    {
        var screen = this.Info.GetActionObject<ScreenObject>();
        // A screen that is off or shows another channel's content cancels the action rather than
        // failing it.
        if (screen == null || !screen.IsOn || screen.Content != this.ScreenContent)
            return CompletionType.Canceled;

        // Completes when entertainment is full or after 30 minutes; the time check is passed as a
        // delegate.
        return Extensions.AnyActive(
            this.CompleteIfNeedFull(NeedType.Entertainment),
            () => this.CompleteIfTimeUp(TimeSpan.FromMinutes(30))
        );
    }

    public override bool CanMultitask(Action other)
    {
        // A sit may run alongside only if the chair is on the TV's floor and overlaps a tile of
        // its default range-5 viewing area.
        if (other is SitAction)
        {
            var tv = this.Info.GetActionObject<Furniture>();
            var chair = other.Info.GetActionObject<Furniture>();
                
            return tv != null && chair != null && GetViewingArea(tv).Any(p => chair.Floor.Floor() == tv.Floor.Floor() && chair.Intersects(new RectangleF(p.ToVector2(), Vector2.One)));
        }

        // Social actions can always run alongside.
        return other is SocialAction;
    }

    protected override void AndThenOnCompleted(CompletionType type)
    {
        // An emotion needs at least 10 minutes of watching. Each case fires with its own chance
        // (News 65%, Cooking 75%, Romance and Cartoons 50%), and Comedy and Drama give none.
        if (this.InProgressTime.TotalMinutes >= 10)
        {
            switch (this.channel)
            {
                case Channel.News when Action.Random.NextSingle() <= 0.65f:
                    GiveNewsEmotions(this.Person, this.Type);
                    break;
                case Channel.Cooking when Action.Random.NextSingle() <= 0.75f:
                    this.Person.AddEmotion(EmotionModifier.TvInspiredToCook, 2, TimeSpan.FromHours(2), this.Type);
                    break;
                case Channel.Romance when Action.Random.NextSingle() <= 0.5f:
                    this.Person.AddEmotion(EmotionModifier.TvRomantic, 4, TimeSpan.FromHours(1), this.Type);
                    break;
                case Channel.Cartoons when Action.Random.NextSingle() <= 0.5f:
                    this.Person.AddEmotion(EmotionModifier.FunnyCartoons, 3, TimeSpan.FromHours(1), this.Type);
                    break;
            }
        }

        var tv = this.Info.GetActionObject<ScreenObject>();
        // The TV turns off only if every viewer found is this person. With no viewers found, All
        // returns true, so it turns off then as well.
        if (tv != null && GetViewers(tv).All(v => v == this.Person))
            tv.TurnOff();

        // Both sounds stop on every completion type.
        this.speechSound?.Stop();
        this.ambientSound?.Stop();
    }

    internal static void GiveNewsEmotions(Person person, ActionType type)
    {
        var src = new SeedSource();
        // The mood is drawn from a SeedSource fed with the in-game day count, not from
        // Action.Random. A value below 0.5 saddens the person; any other value excites them.
        person.AddEmotion(SingleRandom.Single(src.Add(person.Map.Time.Days)) < 0.5f ? EmotionModifier.SaddenedByNews : EmotionModifier.ExcitedByNews, 2, TimeSpan.FromHours(2), type);
    }

    /// <summary>
    /// Covers the rectangle from range tiles to one side of the TV to range tiles to the other side
    /// and range tiles in front, limited to points in the TV's room. With range 5 this is about 10
    /// by 5 tiles.
    /// </summary>
    public static IEnumerable<Point> GetViewingArea(Furniture tv, int range = 5) => ((Rectangle) RectangleF.FromCorners(
        tv.Position + tv.Rotation.RotateCcw().Offset().ToVector2() * range,
        tv.Position + tv.Rotation.RotateCw().Offset().ToVector2() * range + tv.Rotation.Offset().ToVector2() * range)).GetPoints().Where(
        p => tv.Map.GetRoom(p, tv.Floor.Floor()) == tv.CurrentRoom);

    public static Furniture GetSeating(Person person, Furniture tv, int range = 5)
    {
        var category = GetSeatCategory(person);
        // A seat qualifies if it is on the TV's floor, has the person's seat category, faces the
        // TV and has a free spot for the person. The one nearest the TV by squared distance is
        // chosen.
        return GetViewingArea(tv, range).SelectMany(p => tv.Map.GetObjects<Furniture>(new RectangleF(p.ToVector2(), Vector2.One))).Where(
            f => f.Floor.Floor() == tv.Floor.Floor() && f.Type.HasCategory(category) && f.Rotation == (tv.Position - f.Position).To90Direction() && f.GetFreeActionSpots(person, category).Any()).MinBy(f => Vector2.DistanceSquared(tv.Position, f.Position));
    }

    public static IEnumerable<Person> GetViewers(Furniture tv, int range = 5) => GetViewingArea(tv, range).SelectMany(p => tv.Map.GetObjects<Person>(new RectangleF(p.ToVector2(), Vector2.One))).Where(
        p => p.Floor.Floor() == tv.Floor.Floor() && p.CurrentActions.Any(a => a is WatchTvAction && a.Info.GetActionObject<Furniture>() == tv));

    public enum Channel
    {
        Comedy,
        Cooking,
        Romance,
        Drama,
        News,
        Cartoons
    }
}
