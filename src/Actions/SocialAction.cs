/*
 * Runs an interaction between two people, where each person has their own SocialAction instance:
 * one is main and the other passive, and the two are linked by saved ids. The main side walks to
 * its partner, then a StartPartnerAction enqueues the counterpart on the partner, links the two
 * instances and waits until the counterpart has started; meanwhile the passive side walks over or
 * waits. Once the partner's action is in its main stage, both sides initialize and advance the
 * conversation and the main side decides when it ends. Completion and forced results are passed
 * from one side to the other so the pair finishes together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.Tools;
using TinyLife.Utilities;

namespace TinyLife.Actions;

public abstract class SocialAction : MultiAction
{
    protected SocialAction(ActionInfo info) : base(info) { }

    protected SocialAction(ActionType type, ActionInfo info) : base(type, info) { }

    /// <summary>
    /// The involved person who is not the acting person. The null-forgiving operator hides that
    /// this can be null, so the methods below check it explicitly.
    /// </summary>
    public Person Partner => this.Info.GetInvolvedObject<Person>(~ObjectCategory.Self)!;

    /// <summary>
    /// Looks up the counterpart through the saved id, so it stays null until StartPartnerAction
    /// links the two instances.
    /// </summary>
    public SocialAction? PartnerAction => this.Partner?.GetAction<SocialAction>(this.partnerAction, true);

    /// <summary>
    /// Gives the main instance of the pair, whichever person is running it.
    /// </summary>
    public SocialAction? MainAction => this.IsMain ? this : this.PartnerAction;

    /// <summary>
    /// Id of the counterpart on the partner. It is serialized so the link survives saving and
    /// loading.
    /// </summary>
    [DataMember]
    private Guid partnerAction;

    /// <summary>
    /// Grows only while the partner's action is in its main stage (see AndThenUpdate), so walking
    /// and waiting are not counted. It is also reported as InProgressTime.
    /// </summary>
    [DataMember]
    public TimeSpan ConversationTime { get; protected set; }
    public override TimeSpan InProgressTime => this.ConversationTime;

    /// <summary>
    /// Starts true; StartPartnerAction sets it to false on the counterpart it enqueues.
    /// </summary>
    [DataMember]
    public bool IsMain { get; protected set; } = true;


    /// <summary>
    /// The main side skips pathfinding when it already holds the partner, then starts the partner's
    /// action. The passive side skips pathfinding when the partner holds it and instead yields
    /// null.
    /// </summary>
    protected override IEnumerable<Action?> CreateFirstActions()
    {
        if (this.Partner is null)
            yield break;

        if (this.IsMain)
        {
            if (this.Person.GetHeldObject<Person>() != this.Partner)
                yield return new PathfindToPersonAction(ActionInfo.FromObjectGeneric(this.Person, this.Partner));

            yield return new StartPartnerAction(this.Info);
        }
        else if (this.Person.HoldingPerson != this.Partner)
            yield return new PathfindToPersonAction(ActionInfo.FromObjectGeneric(this.Person, this.Partner));
        else
            yield return null; // wait until main partner is ready
    }

    protected virtual void InitializeConversation() { }
    protected virtual void UpdateConversation(GameTime time, TimeSpan passedInGame, float speedMultiplier) => this.ConversationTime += passedInGame;
    protected virtual CompletionType IsConversationCompleted() => CompletionType.Active;
    /// <summary>
    /// Example: the limit is 30 minutes for an automatically started interaction and 120 minutes
    /// for one the player started.
    /// </summary>
    protected virtual TimeSpan GetMaxWaitTime() => TimeSpan.FromMinutes(30) * (this.StartedAutomatically ? 1 : 4);
    /// <summary>
    /// Enqueues an action of this same type on the partner, with whatever arguments a subclass
    /// supplies through GetPartnerArguments.
    /// </summary>
    protected virtual Action EnqueuePartnerAction(ActionInfo info) => this.Partner.EnqueueAction<Action>(this.Type, info, chosenArguments: this.GetPartnerArguments(info).ToArray());
    protected virtual IEnumerable<ActionArgument> GetPartnerArguments(ActionInfo info) { yield break; }
    protected virtual void OnBothCompleted(CompletionType type) { }

    /// <summary>
    /// Sealed, so subclasses hook in through UpdateConversation instead. The conversation only
    /// advances while the partner's action is in its main stage, so neither side counts time while
    /// the other is still walking.
    /// </summary>
    protected sealed override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);

        if (this.Partner != null && this.PartnerAction?.CurrentStage is Stage.Main)
            this.UpdateConversation(time, passedInGame, speedMultiplier);
    }

    /// <summary>
    /// Both sides fail as soon as the partner or its action is gone. Main waits while the partner
    /// is still in its first stage, then asks IsConversationCompleted. Passive only ever returns
    /// Active or Failed, so it ends through the result the main side forces on it. It fails if the
    /// main action has no elapsed time.
    /// </summary>
    protected sealed override CompletionType AndThenIsCompleted()
    {
        if (this.Partner is null || this.PartnerAction is null)
            return CompletionType.Failed;

        if (this.IsMain)
        {
            if (this.PartnerAction.CurrentStage is Stage.First)
                return CompletionType.Active; // don't start until partner is ready

            return this.IsConversationCompleted();
        }
        else
        {
            if (this.PartnerAction.ElapsedTime <= TimeSpan.Zero)
                return CompletionType.Failed;

            return CompletionType.Active;
        }
    }

    /// <summary>
    /// Runs only when the partner's action has reached its main stage. It initializes the partner's
    /// conversation first and then its own.
    /// </summary>
    protected sealed override void AndThenInitialize()
    {
        if (this.Partner != null && this.PartnerAction?.CurrentStage is Stage.Main)
        {
            this.PartnerAction.InitializeConversation();
            this.InitializeConversation();
        }
    }

    protected override void AndThenOnCompleted(CompletionType type)
    {
        // Runs only while the partner's action is still in its first or main stage. Both
        // completion hooks fire, then the partner is forced to the same completion type.
        if (this.PartnerAction?.CurrentStage is Stage.First or Stage.Main)
        {
            this.OnBothCompleted(type);
            this.PartnerAction.OnBothCompleted(type);
            this.PartnerAction.ForceResult = type;
        }
    }

    /// <summary>
    /// Any non-social action may cancel this one. A social action may cancel it only if it is the
    /// passive side of an interaction with the same partner.
    /// </summary>
    public override bool CanCancel(Action? cancelSource) => cancelSource is not SocialAction interaction || (this.Partner == interaction.Partner && !interaction.IsMain);
    /// <summary>
    /// Multitasking is allowed only with non-social actions and only before this action has any
    /// elapsed time. The main side also has to be close enough to talk to its partner.
    /// </summary>
    public override bool CanMultitask(Action other) => other is not SocialAction && (!this.IsMain || this.Partner is null || this.Person.IsCloseForTalking(this.Partner.Position, this.Partner.Floor)) && this.ElapsedTime <= TimeSpan.Zero;

    /// <summary>
    /// The action can start when there is no partner, when the person is neither held nor on
    /// furniture, when the partner is holding them, or when they are already close enough to talk.
    /// </summary>
    public override bool CanStartNow() => this.Partner is null || (this.Person.HoldingPerson is null && this.Person.VisuallyOccupiedSpot.furniture == null) || this.Person.HoldingPerson == this.Partner || this.Person.IsCloseForTalking(this.Partner.Position, this.Partner.Floor);

    /// <summary>
    /// The passive side shows a separate localized name, built from the type's name without
    /// category plus "Passive".
    /// </summary>
    public override string GetDisplayName() => this.IsMain ? base.GetDisplayName() : this.Type.GetDisplayName(this.Info, this.Type.Settings.NameWithoutCategory + "Passive", true);

    /// <summary>
    /// Forcing a result on the main side also forces it on the partner's action. Forcing the
    /// passive side does not reach back to the main side.
    /// </summary>
    public override bool TryForceResult(CompletionType result, CanExecuteResult? reason = null, MapObject? source = null)
    {
        if (!base.TryForceResult(result, reason, source))
            return false;
        if (this.IsMain)
            this.PartnerAction?.TryForceResult(result, reason, source);
        return true;
    }

    public void InvokeForBoth(Action<Person, Person> action) => Action.InvokeForBoth(this.Person, this.Partner, action);

    /// <summary>
    /// In an offer the main side is the helper; in an ask the passive side is.
    /// </summary>
    protected bool IsHelper(bool wasOffered) => wasOffered ? this.IsMain : !this.IsMain;
    protected Person GetHelper(bool wasOffered) => this.IsHelper(wasOffered) ? this.Person : this.Partner;

    /// <summary>
    /// Example: for an ask run from the main side, IsHelper is false, so the recipient is this
    /// instance.
    /// </summary>
    protected SocialAction GetRecipientAction(bool wasOffered) => this.IsHelper(wasOffered) ? this.PartnerAction : this;

    /// <summary>
    /// Builds two action types, "&lt;name&gt;Ask" and "&lt;name&gt;Offer", whose constructors get a
    /// trailing false and true respectively. In an ask the acting person is the recipient, so
    /// candidate partners are filtered with canHelperExecute on info re-rooted at each candidate.
    /// The offer does the reverse. Only the ask sets a NoValidArgumentsResult, and it defaults to
    /// Hidden.
    /// </summary>
    public static IEnumerable<ActionType.TypeSettings> CreateAskOffer(string name, ObjectCategory context, Type constructedType, ActionType.CanExecuteDelegate canRecipientExecute, ActionType.CanExecuteDelegate canHelperExecute, ActionType.AiSettings? askAi = null, ActionType.AiSettings? offerAi = null, CanExecuteResult? noValidArgumentsResult = null)
    {
        var asOffers = new ActionType.TypeSettings[]
        {
            new(name + "Ask", context, constructedType)
            {
                ConstructorArguments = (t, i) => new object[] { t, i, false },
                CanExecute = (i, a) => (i.GetInvolvedObject<Person>(~ObjectCategory.Self) is { } p ? canHelperExecute(ActionInfo.FromActionInfo(p, i, false), a) : CanExecuteResult.Valid).BothValid(canRecipientExecute(i, a)),
                PossibleArguments = (i, a) => ActionArgument.FreePeople(i, a, kv => canHelperExecute(ActionInfo.FromActionInfo(kv.person, i, false), kv.automatic)),
                NoValidArgumentsResult = noValidArgumentsResult ?? CanExecuteResult.Hidden,
                Ai = askAi ?? new ActionType.AiSettings(),
                RequiredAges = ~AgeGroup.None,
            },
            new(name + "Offer", context, constructedType)
            {
                ConstructorArguments = (t, i) => new object[] { t, i, true },
                CanExecute = (i, a) => canHelperExecute(i, a).BothValid(() => i.GetInvolvedObject<Person>(~ObjectCategory.Self) is { } p ? canRecipientExecute(ActionInfo.FromActionInfo(p, i, false), a) : CanExecuteResult.Valid),
                PossibleArguments = (i, a) => ActionArgument.FreePeople(i, a, kv => canRecipientExecute(ActionInfo.FromActionInfo(kv.person, i, false), kv.automatic)),
                Ai = offerAi ?? new ActionType.AiSettings(),
                RequiredAges = ~AgeGroup.None,
            },
        };

        foreach (var setting in asOffers)
            _ = Localization.Get(LnCategory.Actions, setting.Name + "Passive"); // this ensures that the passive interactions aren't marked as missing translations

        return asOffers;
    }

    /// <summary>
    /// The main side's last first action. It enqueues and links the counterpart, then completes
    /// once the counterpart has run for any time, or fails after GetMaxWaitTime.
    /// </summary>
    protected class StartPartnerAction : Action
    {
        public StartPartnerAction(ActionInfo info) : base(info) { }

        public override void Initialize()
        {
            // Without a social parent nothing is enqueued, and IsCompleted then reports Failed.
            if (this.Parent is not SocialAction interaction)
                return;

            var partnerSpot = this.Person.GetFreeActionSpotInfo(interaction.Partner);

            // If the partner has no free action spot, the interaction cannot start.
            if (partnerSpot is null)
            {
                this.ForceResult = CompletionType.Failed;
                return;
            }

            var partnerInteraction = (SocialAction?)interaction.EnqueuePartnerAction(partnerSpot);

            if (partnerInteraction != null)
            {
                // Both ids have to be set, because PartnerAction on each side resolves through its
                // own field. Setting IsMain to false makes the counterpart take the passive
                // branches.
                interaction.partnerAction = partnerInteraction.Id;
                partnerInteraction.partnerAction = interaction.Id;
                partnerInteraction.IsMain = false;

                if (interaction.Partner != Tool.PlayModeTool.SelectedPerson)
                {
                    // don't cancel actions the player may want to keep doing
                    foreach (var action in interaction.Partner.CurrentActions.ToArray())
                        if (action != partnerInteraction && !Action.CanMultitask(action, partnerInteraction))
                            interaction.Partner.CancelAction(action, partnerInteraction);
                }
            }
            else
                this.ForceResult = CompletionType.Failed;
        }

        public override CompletionType IsCompleted()
        {
            var state = base.IsCompleted();
            if (state != CompletionType.Active)
                return state;

            if (this.Parent is not SocialAction interaction || interaction.PartnerAction is null)
                return CompletionType.Failed;

            // Once the counterpart has elapsed time, the main side leaves its first stage and the
            // conversation can begin.
            if (interaction.PartnerAction.ElapsedTime > TimeSpan.Zero)
                return CompletionType.Completed;

            // Example: an automatically started interaction fails here after 30 minutes of elapsed
            // waiting, and a player-started one after 120.
            if (this.ElapsedTime > interaction.GetMaxWaitTime())
                return CompletionType.Failed;

            return CompletionType.Active;
        }
    }
}
