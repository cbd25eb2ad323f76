/*
 * Defines debug-only actions and a wrapper action. DebugAction subclasses report Completed at
 * their first check and apply their effect in Run, but only for that outcome. Create builds their
 * type settings so they stay hidden unless debug actions are shown. DeferredAction builds an inner
 * action in Initialize through CreateAction. It then forwards update, validation, multitasking,
 * completion and timing to that inner action through an UnderlyingActionHandler.
 */
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using MLEM.Extensions;
using TinyLife.Actions.Handlers;
using TinyLife.Objects;
using TinyLife.Tools;
using TinyLife.World;

namespace TinyLife.Actions;

public abstract class DebugAction : Action {
    protected DebugAction(ActionType type, ActionInfo info) : base(type, info) {
    }

    public override CompletionType IsCompleted() {
        return CompletionType.Completed;
    }

    public override void OnCompleted(CompletionType type) {
        base.OnCompleted(type);
        if (type == CompletionType.Completed) {
            // Run is skipped for any outcome other than Completed, such as a cancel.
            this.Run();
        }
    }

    protected abstract void Run();

    public static ActionType.TypeSettings Create(string name, ObjectCategory context, Type constructedType, ActionType.CanExecuteDelegate? canExecute = null) {
        return new ActionType.TypeSettings(name, context, constructedType) {
            CanExecute = (i, a) => {
                if (!Debug.ShowDebugActions) {
                    return CanExecuteResult.Hidden;
                }
                // A null canExecute makes the action valid whenever debug actions are shown.
                return canExecute?.Invoke(i, a) ?? CanExecuteResult.Valid;
            },
            IgnoreObjectConditions = i => i.Item5 == CanExecuteResult.ObjectBroken,
            IconName = _ => "Debug",
            RequiredAges = AgeGroup.All,
        };
    }

    internal class Teleport : DebugAction {
        public Teleport(ActionType type, ActionInfo info) : base(type, info) {
        }

        protected override void Run() {
            // If moving to the goal map fails, the person's position and floor are set directly
            // instead.
            if (!this.Person.MoveToMap(this.Info.GoalMap, this.Info.ActionLocation, this.Info.ActionFloor.Floor())) {
                this.Person.Position = this.Info.ActionLocation;
                this.Person.Floor = this.Info.ActionFloor;
            }
        }
    }

    internal class Die : DebugAction {
        public Die(ActionType type, ActionInfo info) : base(type, info) {
        }

        protected override void Run() {
            var target = this.Info.GetActionObject<Person>();
            // People who are not allowed to die are left untouched.
            if (target is { IsAllowedToDie: true }) {
                DieAction.Enqueue(target, DeathReason.InexplicableReasons);
            }
        }
    }

    internal class AddToHousehold : DebugAction {
        public AddToHousehold(ActionType type, ActionInfo info) : base(type, info) {
        }

        protected override void Run() {
            var target = this.Info.GetActionObject<Person>();
            if (target != null && !target.IsCurrentHousehold) {
                // The person leaves any previous household first, and the play mode tool is
                // reloaded after the current household changes.
                target.Household?.Remove(target);
                GameImpl.Instance.CurrentHousehold.Add(target);
                PlayModeTool.Reload();
            }
        }
    }

    internal class ToggleBroken : DebugAction {
        public ToggleBroken(ActionType type, ActionInfo info) : base(type, info) {
        }

        protected override void Run() {
            var target = this.Info.GetActionObject<BreakableFurniture>();
            if (target != null) {
                target.Broken = !target.Broken;
                // Repair progress restarts at 0 on every toggle, in either direction.
                target.RepairProgress = 0f;
            }
        }
    }

    internal class ToggleDirty : DebugAction {
        public ToggleDirty(ActionType type, ActionInfo info) : base(type, info) {
        }

        protected override void Run() {
            var target = this.Info.GetActionObject<Furniture>();
            if (target is { CanBeDirty: true }) {
                // Furniture that cannot be dirty is left unchanged.
                target.Dirty = !target.Dirty;
            }
        }
    }
}

public abstract class DeferredAction : Action {
    [DataMember]
    private readonly UnderlyingActionHandler underlying;
    /// <summary>
    /// These fall back to the base values while no inner action exists.
    /// </summary>
    public override bool FullyInProgress => this.Action?.FullyInProgress ?? base.FullyInProgress;
    public override TimeSpan InProgressTime => this.Action?.InProgressTime ?? base.InProgressTime;
    public Action? Action => this.underlying.Action;

    protected DeferredAction(ActionInfo info) : base(info) {
        // Both constructors create the handler; it is serialized along with the action.
        this.underlying = new UnderlyingActionHandler(this);
    }

    protected DeferredAction(ActionType type, ActionInfo info) : base(type, info) {
        this.underlying = new UnderlyingActionHandler(this);
    }

    public override void Initialize() {
        // Action stays whatever the handler holds until Initialize passes it the result of
        // CreateAction.
        this.underlying.InitializeExact(this.CreateAction());
    }

    protected abstract Action CreateAction();

    public override void Update(GameTime time, TimeSpan passedInGame, float speedMultiplier) {
        base.Update(time, passedInGame, speedMultiplier);
        this.underlying.Update(time, passedInGame, speedMultiplier);
    }

    public override bool CanMultitask(Action other) {
        return this.Action?.CanMultitask(other) ?? base.CanMultitask(other);
    }

    public override bool Validate(Person person) {
        // Validation requires both the base check and the handler's check to pass.
        return base.Validate(person) && this.underlying.Validate(this, person);
    }

    public override CompletionType IsCompleted() {
        return this.underlying.IsCompleted();
    }

    public override void OnCompleted(CompletionType type) {
        base.OnCompleted(type);
        this.underlying.OnCompleted(type);
    }
}
