/*
 * Runs a queue of child actions one after another for a containing action. Initialize cancels
 * whatever was queued, lets OnInitialize subscribers see the list, drops nulls, links each child
 * to the containing action and starts the first. Update ticks only the head; when the head
 * completes, it is dequeued and the next one starts in the same call. A null queue means failure
 * and an empty queue means completion. Because the queue is serialized, Validate links the
 * children to the containing action again after loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using TinyLife.Objects;

namespace TinyLife.Actions.Handlers;

[DataContract]
public class MultiActionHandler
{
    [DataMember]
    public Queue<Action> Actions { get; private set; }

    public Action Current
    {
        get
        {
            if (this.Actions?.TryPeek(out var action) != true)
                return null;

            return action;
        }
    }

    public static event Action<MultiActionHandler, global::TinyLife.Actions.Action, ICollection<global::TinyLife.Actions.Action>> OnInitialize;

    private global::TinyLife.Actions.Action containingAction;

    public MultiActionHandler(global::TinyLife.Actions.Action containingAction)
    {
        this.containingAction = containingAction;
    }

    public CompletionType Initialize(ICollection<global::TinyLife.Actions.Action> actions)
    {
        // fail can execute if somebody already doing things
        this.OnCompleted(CompletionType.Canceled);
        // Subscribers get the collection before it is read, so any changes they make to it are
        // used below.
        OnInitialize?.Invoke(this, this.containingAction, actions);

        if (actions.Count > 0)
        {
            // A list made only of nulls counts as done at once, leaving an empty queue.
            if (actions.All(a => a == null))
            {
                this.Actions = new Queue<global::TinyLife.Actions.Action>();
                return CompletionType.Completed;
            }

            this.Actions = new Queue<global::TinyLife.Actions.Action>(actions.Where(a => a != null));

            foreach (var a in this.Actions)
            {
                a.StartedAutomatically = this.containingAction.StartedAutomatically;
                a.Parent = this.containingAction;
            }
            this.containingAction.Children.UnionWith(this.Actions);
            return this.InitializeCurrent();
        }

        // An empty list fails and leaves no queue.
        this.Actions = null;
        return CompletionType.Failed;
    }

    public CompletionType Update(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        if (this.Actions == null)
            return CompletionType.Failed;

        if (!this.Actions.TryPeek(out var current))
            return CompletionType.Completed;

        current.Update(time, passedInGame, speedMultiplier);
        return this.CheckCurrentCompletion(current);
    }

    public bool Validate(global::TinyLife.Actions.Action containingAction, Person person)
    {
        this.containingAction = containingAction;

        if (this.Actions != null)
        {
            foreach (var a in this.Actions)
            {
                a.Parent = containingAction;
                if (!a.Validate(person))
                {
                    this.Actions = null;
                    return false;
                }
            }

            containingAction.Children.UnionWith(this.Actions);
        }

        return true;
    }

    public CompletionType IsCompleted()
    {
        if (this.Actions == null)
            return CompletionType.Failed;

        // Reports Failed with no queue, Completed once the queue is empty, and Active while any
        // action remains.
        return this.Actions.Count <= 0 ? CompletionType.Completed : CompletionType.Active;
    }

    public bool OnCompleted(CompletionType type)
    {
        if (this.Actions != null && this.Actions.TryPeek(out var action))
        {
            // Only the head has been initialized, so only it receives OnCompleted; the rest are
            // dropped without it.
            action.OnCompleted(type);

            this.containingAction.Children.ExceptWith(this.Actions);
            this.Actions.Clear();
            return true;
        }

        return false;
    }

    private CompletionType InitializeCurrent()
    {
        if (this.Actions.TryPeek(out var current))
        {
            current.Initialize();
            return this.CheckCurrentCompletion(current);
        }

        return CompletionType.Completed;
    }

    private CompletionType CheckCurrentCompletion(global::TinyLife.Actions.Action current)
    {
        CompletionType type;
        if ((type = current.IsCompleted()) != CompletionType.Active)
        {
            current.OnCompleted(type);
            // On completion the next action is started and checked at once, so several actions
            // that finish immediately all complete within one call through recursion.
            if (type == CompletionType.Completed)
            {
                this.containingAction.Children.Remove(current);
                this.Actions.Dequeue();
                return this.InitializeCurrent();
            }

            // Any other non-active result, such as Failed or Canceled, drops the whole queue and
            // reports Failed.
            this.containingAction.Children.ExceptWith(this.Actions);
            this.Actions = null;
            return CompletionType.Failed;
        }

        return CompletionType.Active;
    }
}
