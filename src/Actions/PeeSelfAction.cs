/*
 * Makes a person relieve themselves where they stand. Each update raises the Toilet need and
 * lowers Hygiene, both at rate 500, and the action ends once Toilet is full. On completion it
 * drops a puddle on a nearby empty tile and adds a PeedSelf emotion lasting three hours.
 */
using System;
using Microsoft.Xna.Framework;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.Utilities;

namespace TinyLife.Actions;

/// <summary>
/// Action which makes a person pee on themselves.
/// </summary>
class PeeSelfAction : Action
{
    public PeeSelfAction(ActionType type, ActionInfo info) : base(type, info) { }

    /// <summary>
    /// No cancel source can interrupt this action, and CanEnqueueConversation refuses every
    /// conversation, so neither can cut it short.
    /// </summary>
    public override bool CanCancel(Action cancelSource) => false;

    public override bool CanEnqueueConversation(Person person, ActionType type) => false;

    public override void Update(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.Update(time, passedInGame, speedMultiplier);

        // raise toilet, lower hygiene
        this.Person.RestoreNeed(NeedType.Toilet, 500, this.Info, speedMultiplier);
        this.Person.DepleteNeed(NeedType.Hygiene, 500, speedMultiplier);
    }

    public override CompletionType IsCompleted() => this.CompleteIfNeedFull(NeedType.Toilet);

    public override void OnCompleted(CompletionType type)
    {
        base.OnCompleted(type);

        // spawn puddle
        if (this.Person.Map.GetClosestEmptyTile(this.Person.Position, this.Person.Floor, 2, true, false, true, true) is { } tile)
            this.Person.Map.AddObject(FurnitureType.Puddle.Construct<Furniture>(new[] { 1 }, this.Person.Map, tile.ToVector2() + Vector2.One / 2, this.Person.Floor));

        // add sadness
        this.Person.AddEmotion(EmotionModifier.PeedSelf, 6, TimeSpan.FromHours(3), this.Type);
    }
}
