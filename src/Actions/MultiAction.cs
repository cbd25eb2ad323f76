/*
 * Runs an action in stages: preparatory sub-actions through Handler, a main part through the
 * AndThen hooks, follow-up sub-actions, then Done. Initialize starts the First stage, and the
 * sealed Update moves from stage to stage as each part finishes. IsCompleted reports Active during
 * those hand-offs, so Update keeps being called until Done. OnCompleted passes an early end to
 * whichever part is running and then marks the action Done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using Microsoft.Xna.Framework;
using Newtonsoft.Json;
using TinyLife.Actions.Handlers;
using TinyLife.Objects;
using TinyLife.Skills;

namespace TinyLife.Actions;

/**
 * A {@link Action} that consists of multiple other actions.
 */
public abstract class MultiAction : Action {

    /** Gets the handler containing the Actions that this MultiAction is based on */
    [DataMember]
    public readonly MultiActionHandler Handler;

    /** Gets the time that the main part of this action had proceeded */
    [DataMember]
    public TimeSpan MainElapsedTime { get; protected set; }

    /// <summary>
    /// Serialized, so a loaded action resumes in the stage it was saved in.
    /// </summary>
    [DataMember]
    protected Stage CurrentStage { get; private set; }

    protected MultiAction( ActionInfo info ) : base( info ) {
        this.Handler = new MultiActionHandler( this );
    }

    protected MultiAction( ActionType type, ActionInfo info ) : base( type, info ) {
        this.Handler = new MultiActionHandler( this );
    }

    protected abstract IEnumerable<Action> CreateFirstActions();

    /// <summary>
    /// By default this yields one null entry, which reaches Handler.Initialize as a one-element
    /// array. Subclasses override it to queue follow-up actions.
    /// </summary>
    protected virtual IEnumerable<Action> CreateLastActions() {
        yield return null;
    }

    protected virtual void AndThenInitialize() {}

    protected abstract CompletionType AndThenIsCompleted();

    /// <summary>
    /// Overrides must call base, or MainElapsedTime, and so InProgressTime, stops advancing.
    /// </summary>
    protected virtual void AndThenUpdate( GameTime time, TimeSpan passedInGame, float speedMultiplier ) {
        this.MainElapsedTime += passedInGame;
    }

    protected virtual void AndThenOnCompleted( CompletionType type ) {}
    protected virtual void PreInitialize() {}
    protected virtual void PreCompleted( CompletionType type ) {}

    public override TimeSpan InProgressTime => this.MainElapsedTime;

    public sealed override void Update( GameTime time, TimeSpan passedInGame, float speedMultiplier ) {
        base.Update( time, passedInGame, speedMultiplier );
        // The stage checks are separate ifs, so one Update can finish First, initialize Main and
        // run its first main update in the same tick.
        if( this.CurrentStage == Stage.First && this.Handler.Update( time, passedInGame, speedMultiplier ) == CompletionType.Completed ) {
            this.CurrentStage = Stage.Main;
            this.AndThenInitialize();
        }

        if( this.CurrentStage == Stage.Main ) {
            this.AndThenUpdate( time, passedInGame, speedMultiplier );
            if( this.AndThenIsCompleted() == CompletionType.Completed ) {
                // The main part's completion hook runs here, before the stage leaves Main, so
                // OnCompleted will not call it a second time.
                this.AndThenOnCompleted( CompletionType.Completed );
                this.CurrentStage = Stage.Last;
                // Follow-up actions that finish at once skip straight to Done.
                if( this.Handler.Initialize( this.CreateLastActions().ToArray() ) == CompletionType.Completed )
                    this.CurrentStage = Stage.Done;
            }
        }

        if( this.CurrentStage == Stage.Last && this.Handler.Update( time, passedInGame, speedMultiplier ) == CompletionType.Completed )
            this.CurrentStage = Stage.Done;
    }

    public sealed override void Initialize() {
        this.PreInitialize();
        this.CurrentStage = Stage.First;
        // Sub-actions that finish immediately skip the First stage and start the main part right
        // away.
        if( this.Handler.Initialize( this.CreateFirstActions().ToArray() ) == CompletionType.Completed ) {
            this.CurrentStage = Stage.Main;
            this.AndThenInitialize();
        }
    }

    public sealed override CompletionType IsCompleted() {
        CompletionType baseCompleted = base.IsCompleted();
        // A non-Active base result overrides every stage.
        if( baseCompleted != CompletionType.Active )
            return baseCompleted;

        switch( this.CurrentStage ) {
            case Stage.First:
            case Stage.Last:
                CompletionType comp = this.Handler.IsCompleted();
                if( comp != CompletionType.Completed )
                    return comp;
                // A finished sub-action list means Update still has to advance the stage, so the
                // status stays Active. Failed or Active results pass through.
                return CompletionType.Active;
            case Stage.Main:
                CompletionType comp2 = this.AndThenIsCompleted();
                if( comp2 != CompletionType.Completed )
                    return comp2;
                // Main completion is reported as Active for the same reason: Update runs the hook
                // and the Last stage.
                return CompletionType.Active;
            case Stage.Done:
                return CompletionType.Completed;
            default:
                return CompletionType.Failed;
        }
    }

    public sealed override void OnCompleted( CompletionType type ) {
        // PreCompleted runs before the base handling and for every stage, including Done.
        this.PreCompleted( type );
        base.OnCompleted( type );

        switch( this.CurrentStage ) {
            case Stage.First:
            case Stage.Last:
                this.Handler.OnCompleted( type );
                break;
            case Stage.Main:
                this.AndThenOnCompleted( type );
                break;
        }

        // Marking Done makes later IsCompleted calls return Completed.
        this.CurrentStage = Stage.Done;
    }

    public override bool Validate( Person person ) {
        return base.Validate( person ) && this.Handler.Validate( this, person );
    }

    public override bool CanCancel( [CanBeNull] Action cancelSource ) {
        // An action may always cancel itself with no source. Another action can cancel it only
        // while no sub-action is running.
        return cancelSource == null || this.Handler.IsCompleted() == CompletionType.Completed;
    }

    public override bool CanStartNow() {
        // The action cannot start while the person is being held or while the third element of
        // VisuallyOccupiedSpot is set.
        return this.Person.HoldingPerson == null && !this.Person.VisuallyOccupiedSpot.Item3;
    }

    protected IEnumerable<Action> GoToActionLocation( [CanBeNull] ObjectCategory context = null ) {
        // Yields nothing when no free action spot is found.
        ActionInfo info = this.Info.ToFreeActionSpot( context );
        if( info != null )
            yield return ActionType.GoHere.Construct<Action>( info );
    }

    protected enum Stage {

        /** The action is performed before the main part */
        First,

        /** The main part of the action */
        Main,

        /** The action is performed after the main part */
        Last,

        /** This action is completed */
        Done

    }

}
