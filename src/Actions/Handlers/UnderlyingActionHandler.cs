/*
 * Holds a single child action running under a containing action. Initialize builds the child from
 * an action type, by default without checking whether the person may run it. InitializeExact
 * cancels any current child, links the new one to the containing action and initializes it. Update
 * ticks the child and, once it stops being active, completes and clears it. Because the child is
 * serialized, Validate links it to the containing action again after loading.
 */
using System;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using TinyLife.Objects;

namespace TinyLife.Actions.Handlers
{
    [DataContract]
    public class UnderlyingActionHandler
    {
        [DataMember]
        public Action Action { get; private set; }

        private Action containingAction;

        public UnderlyingActionHandler(Action containingAction)
        {
            this.containingAction = containingAction;
        }

        public T Initialize<T>(ActionType type, ActionInfo info, bool force = true)
            where T : Action
        {
            if (!force)
            {
                // With force off, a check that is not Valid returns null and leaves the current
                // child untouched.
                if (info.Person.CanExecuteAction(type, info, this.containingAction.StartedAutomatically).Type != CanExecuteResult.ResultType.Valid)
                    return null;
            }

            var action = type.Construct<T>(info);
            this.InitializeExact(action);
            return action;
        }

        public void InitializeExact(Action action)
        {
            // fail can execute if somebody already doing things
            this.OnCompleted(CompletionType.Canceled);

            this.Action = action;
            // Passing null just clears the handler after the old child is canceled.
            if (this.Action != null)
            {
                this.Action.StartedAutomatically = this.containingAction.StartedAutomatically;
                this.Action.Parent = this.containingAction;
                this.containingAction.Children.Add(this.Action);

                this.Action.Initialize();
            }
        }

        public void Update(GameTime time, TimeSpan passedInGame, float speedMultiplier)
        {
            if (this.Action != null)
            {
                this.Action.Update(time, passedInGame, speedMultiplier);

                var res = this.Action.IsCompleted();
                if (res != CompletionType.Active)
                    this.OnCompleted(res);
            }
        }

        public bool Validate(Action containingAction, Person person)
        {
            this.containingAction = containingAction;
            if (this.Action != null)
            {
                this.Action.Parent = containingAction;
                if (!this.Action.Validate(person))
                {
                    // A child that fails validation is dropped, and the handler reports the
                    // failure to its caller.
                    this.Action = null;
                    return false;
                }

                containingAction.Children.Add(this.Action);
            }

            return true;
        }

        public CompletionType IsCompleted() =>
            this.Action?.IsCompleted() ?? CompletionType.Completed;

        public bool OnCompleted(CompletionType type)
        {
            if (this.Action != null)
            {
                this.Action.OnCompleted(type);
                this.containingAction.Children.Remove(this.Action);
                this.Action = null;
                return true;
            }

            return false;
        }
    }
}
