/*
 * Hands an action's lifecycle to an ActionBehavior that is created lazily from a stored type. Each
 * override forwards to the behavior when one exists and otherwise falls back to the MultiAction
 * base. The generic subclass fixes the behavior type through T and exposes the behavior already
 * cast. Replacing the behavior first completes the old one as Canceled, so its cleanup runs before
 * the new behavior takes over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.Xna.Framework;
using TinyLife.Actions.Behaviors;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Utilities;

namespace TinyLife.Actions;

/// <summary>
/// Action that uses an <see cref="ActionBehavior"/> to control its behavior
/// </summary>
public abstract class BehaviorAction : MultiAction
{
    /// <summary>
    /// Fixed at construction and only read when the default behavior has to be created.
    /// </summary>
    private readonly Type behaviorType;
    private ActionBehavior behavior;

    /// <inheritdoc />
    public override bool FullyInProgress => this.Behavior?.FullyInProgress ?? base.FullyInProgress;

    /// <summary>
    /// The associated <see cref="ActionBehavior"/>
    /// </summary>
    public ActionBehavior Behavior
    {
        // The first read creates the default instance. If creation yields null, the field stays
        // null, and each later read tries creation again.
        get => this.behavior ??= ActionBehavior.CreateDefaultInstance(this.behaviorType, this);
        protected set
        {
            // The outgoing behavior gets its Canceled completion before the new one replaces it.
            this.behavior?.OnCompleted(CompletionType.Canceled);
            this.behavior = value;
        }
    }

    protected BehaviorAction(ActionType type, ActionInfo info, Type behaviorType) : base(type, info)
        => this.behaviorType = behaviorType;

    protected BehaviorAction(ActionInfo info, Type behaviorType) : base(info)
        => this.behaviorType = behaviorType;

    /// <inheritdoc />
    protected override IEnumerable<Action> CreateFirstActions() => this.Behavior != null ? this.Behavior.CreateFirstActions() : Enumerable.Empty<Action>();

    /// <inheritdoc />
    protected override IEnumerable<Action> CreateLastActions() => this.Behavior != null ? this.Behavior.CreateLastActions() : base.CreateLastActions();

    /// <inheritdoc />
    protected override void AndThenInitialize() => this.Behavior?.Initialize();

    /// <inheritdoc />
    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        // The base update runs before the behavior's update on each tick.
        base.AndThenUpdate(time, passedInGame, speedMultiplier);
        this.Behavior?.Update(time, passedInGame, speedMultiplier);
    }

    /// <inheritdoc />
    public override MapObject GetIconObject() => this.Behavior != null ? this.Behavior.GetIconObject() : base.GetIconObject();

    /// <inheritdoc />
    public override bool CanMultitask(Action other) => this.Behavior?.CanMultitask(other) ?? base.CanMultitask(other);

    /// <inheritdoc />
    protected override void AndThenOnCompleted(CompletionType type)
    {
        // The base completion logic runs first, then the behavior's.
        base.AndThenOnCompleted(type);
        this.Behavior?.OnCompleted(type);
    }

    /// <inheritdoc />
    public override Action GetNextAction(CompletionType completion) => this.Behavior != null ? this.Behavior.GetNextAction(completion) : base.GetNextAction(completion);
}

/// <inheritdoc />
public abstract class BehaviorAction<T> : BehaviorAction where T : ActionBehavior
{
    public new T Behavior
    {
        // This returns null when the stored behavior is not a T, for example one assigned through
        // the non-generic base setter.
        get => base.Behavior as T;
        protected set => base.Behavior = value;
    }

    protected BehaviorAction(ActionInfo info) : base(info, typeof(T)) { }

    protected BehaviorAction(ActionType type, ActionInfo info) : base(type, info, typeof(T)) { }
}
