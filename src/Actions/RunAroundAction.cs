/*
 * Keeps a person running between random nearby tiles for 15 in-game minutes by chaining walk
 * actions through an UnderlyingActionHandler, which this action updates, validates and completes.
 * Whenever the current walk is no longer active, a new walk at 1.5x speed starts toward a tile
 * within 10 of the person on the same floor. While walking, fitness and entertainment rise and
 * energy and hygiene fall.
 */
using System;
using Microsoft.Xna.Framework;
using MLEM.Extensions;
using MLEM.Misc;
using System.Runtime.Serialization;
using TinyLife.Actions.Handlers;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Actions;

internal class RunAroundAction : Action
{
    /// <summary>
    /// Marked as a data member so the current walk is stored with the action.
    /// </summary>
    [DataMember] private readonly UnderlyingActionHandler underlying;

    public RunAroundAction(ActionType type, ActionInfo info) : base(type, info)
    {
        this.underlying = new UnderlyingActionHandler(this);
    }

    public override bool Validate(Person person) => base.Validate(person) && this.underlying.Validate(this, person);

    public override void Update(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.Update(time, passedInGame, speedMultiplier);
        this.underlying.Update(time, passedInGame, speedMultiplier);

        if (this.underlying.IsCompleted() != CompletionType.Active)
        {
            Point? targetPos = this.Person.Map.GetRandomTile(Random, this.Person.Position, this.Person.Floor.Floor(), 10);
            // If no tile is found, the whole action fails instead of retrying.
            if (!targetPos.HasValue)
                this.ForceResult = CompletionType.Failed;
            else
            {
                ActionInfo info = ActionInfo.FromLocation(this.Person, this.Person.Map, targetPos.Value, this.Person.Floor);
                this.underlying.InitializeExact(new WalkAction(info) { SpeedMultiplier = 1.5f });
            }
        }
        else
        {
            this.Person.GainSkill(SkillType.Fitness, 10, this.Info, speedMultiplier);
            this.Person.RestoreNeed(NeedType.Entertainment, 10, this.Info, speedMultiplier);
            this.Person.DepleteNeed(NeedType.Energy, 20, speedMultiplier);
            this.Person.DepleteNeed(NeedType.Hygiene, 30, speedMultiplier);

            // About 1% of updates without a current emote trigger a childish, excited emote.
            if (this.Person.CurrentEmote == null && Random.NextSingle() <= 0.01f)
                this.Person.DisplayEmoteAndSpeak(EmoteCategory.General | EmoteCategory.Travel, SpeakStyle.Childish | SpeakStyle.Excited);
        }
    }

    public override CompletionType IsCompleted() => this.CompleteIfTimeUp(TimeSpan.FromMinutes(15)).AnyInactive(this.CancelIfEmotional(EmotionType.Uncomfortable, EmotionType.Sad));

    public override void OnCompleted(CompletionType type)
    {
        base.OnCompleted(type);

        // Forwarded so the underlying walk is completed with the same type.
        this.underlying.OnCompleted(type);
    }
}
