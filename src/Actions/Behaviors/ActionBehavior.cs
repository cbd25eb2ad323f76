/*
 * Defines the abstract base for behaviors that plug into an Action. A subclass must supply the
 * actions to run first, and may override hooks for actions to run last, initialization, per-tick
 * updates, completion, follow-up actions, multitasking and the icon object. Every hook reads its
 * state through the owning action held in the Action field. CreateDefaultInstance builds a
 * behavior by reflection from its type, passing the action as the single constructor argument.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using TinyLife.Objects;

namespace TinyLife.Actions.Behaviors
{
    public abstract class ActionBehavior
    {
        protected readonly Action Action;

        protected ActionBehavior(Action action)
        {
            this.Action = action;
        }

        public virtual IEnumerable<Action> CreateLastActions()
        {
            // The default yields one null element rather than an empty sequence, so a caller
            // enumerating it receives a single null.
            yield return null;
        }

        public virtual void Initialize()
        {
        }

        public virtual void Update(GameTime time, TimeSpan passedInGame, float speedMultiplier)
        {
        }

        public abstract IEnumerable<Action> CreateFirstActions();

        public virtual MapObject GetIconObject() =>
            this.Action.Info.GetInvolvedObject<MapObject>();

        public virtual bool CanMultitask(Action other) => false;

        public virtual void OnCompleted(CompletionType completion)
        {
        }

        public virtual Action GetNextAction(CompletionType completion) => null;

        /// <summary>
        /// Counts as fully in progress as soon as the owning action has built up any positive
        /// in-progress time.
        /// </summary>
        public virtual bool FullyInProgress => this.Action.InProgressTime > TimeSpan.Zero;

        public static ActionBehavior CreateDefaultInstance(Type type, Action action)
        {
            try
            {
                // The flags let public and non-public instance constructors be considered, with
                // the action passed as the only argument.
                return (ActionBehavior)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.CreateInstance | BindingFlags.OptionalParamBinding, null, new object[] { action }, null);
            }
            catch (Exception e)
            {
                // Any reflection failure, such as no constructor taking just the action, is
                // rethrown with a message naming the type and the original exception as its inner
                // exception.
                throw new InvalidOperationException($"Cannot find a suitable constructor for {type}, it might have to be constructed manually", e);
            }
        }
    }
}
