using Microsoft.Xna.Framework;
using MLEM.Extended.Tiled;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using TinyLife.Actions.Behaviors;
using TinyLife.Actions.Handlers;
using TinyLife.Emotions;
using TinyLife.Objects;

namespace TinyLife.Actions;

/// <summary>
/// An action for one person helping the other one.
/// </summary>
public abstract class HelpAction : SocialAction
{
	/// <summary>
	/// Holds the helped action, which only the person being helped creates and runs; the helper
	/// uses it only to walk to the partner.
	/// </summary>
	[DataMember]
	private readonly UnderlyingActionHandler underlying;

	[DataMember]
	private Guid talkId;
	/// <summary>
	/// Which side started the exchange, an offer or a request; it picks out the helper and
	/// recipient, so it must survive loading.
	/// </summary>
	[DataMember]
	private bool wasOffered;

	// not serialized, as it's only relevant 'right now'
	private Action nextAction;

	/// <summary>
	/// Whether this action's person is the helper in this action (otherwise, they're being helped)
	/// </summary>
	protected bool IsHelper => this.Helper == this.Person;

	/// <summary>
	/// The action the helper is helping the recipient person with.
	/// </summary>
	protected Action HelpedAction => ((HelpAction) this.GetRecipientAction(this.wasOffered))?.underlying.Action;

	/// <summary>
	/// The helping person, which should always exist and be the partner for the non-helping person, or the recipient
	/// person for the helping person.
	/// </summary>
	protected Person Helper => this.GetHelper(this.wasOffered);

	/// <summary>
	/// A person passed in is added as an auxiliary object of the action info.
	/// </summary>
	public HelpAction(ActionInfo info, bool wasOffered, Person person = null) : base(info)
	{
		this.underlying = new UnderlyingActionHandler(this);
		this.wasOffered = wasOffered;
		if (person != null)
			this.Info.AddAuxiliaryObject(person);
	}

	public HelpAction(ActionType type, ActionInfo info, bool wasOffered, Person person = null) : base(type, info)
	{
		this.underlying = new UnderlyingActionHandler(this);
		this.wasOffered = wasOffered;
		if (person != null)
			this.Info.AddAuxiliaryObject(person);
	}

	/// <summary>
	/// Called when the helped action is completed.
	/// </summary>
	protected virtual void OnHelpedActionCompleted(Action helpedAction, CompletionType type)
	{
	}

	/// <summary>
	/// Creates the action that the recipient person executes while being helped.
	/// </summary>
	protected abstract Action CreateHelpedAction(ActionInfo mainInfo);
	/// <summary>
	/// Updates the helped action that the person is executing independently.
	/// </summary>
	protected abstract void UpdateHelpedAction(Action helpedAction, GameTime time, TimeSpan passedInGame, float speedMultiplier);

	/// <summary>
	/// The helper can never multitask, while the recipient multitasks as the helped action would,
	/// or as the base action when none exists yet.
	/// </summary>
	public override bool CanMultitask(Action other)
	{
		if (this.IsHelper)
			return false;
		return this.HelpedAction?.CanMultitask(other) ?? base.CanMultitask(other);
	}

	public override bool Validate(Person person)
	{
		return base.Validate(person) && this.underlying.Validate(this, person);
	}

	/// <summary>
	/// Stays null unless the helped action finished as a child of this action, so only the
	/// recipient hands on a follow-up action.
	/// </summary>
	public override Action GetNextAction(CompletionType completion)
	{
		return this.nextAction;
	}

	/// <summary>
	/// The helper reads the helped action through the recipient's action, so both sides report the
	/// same progress.
	/// </summary>
	public override float? GetProgress()
	{
		return this.HelpedAction?.GetProgress();
	}

	/// <summary>
	/// The talk's id is stored so the partner's side can look up this child and end it when the
	/// main talk ends.
	/// </summary>
	protected override IEnumerable<Action> CreateFirstActions()
	{
		var talk = new Talk(this.Info);
		this.talkId = talk.Id;
		return base.CreateFirstActions().Append(talk);
	}

	/// <summary>
	/// Only the recipient creates the helped action, using the main action's info with this person
	/// swapped in.
	/// </summary>
	protected override void InitializeConversation()
	{
		if (!this.IsHelper)
		{
			var info = ActionInfo.FromActionInfo(this.Person, this.MainAction.Info, false);
			this.underlying.InitializeExact(this.CreateHelpedAction(info));
		}
	}

	protected override void UpdateConversation(GameTime time, TimeSpan passedInGame, float speedMultiplier)
	{
		base.UpdateConversation(time, passedInGame, speedMultiplier);
		this.underlying.Update(time, passedInGame, speedMultiplier);

		// if it's modifying another person, make sure we go to that person first
		if (this.IsHelper)
		{
			// The helper first walks to the partner, matching the partner's walking speed. A new
			// walk is only started once the previous underlying action is no longer active.
			if (!this.Partner.IsCloseForTalking(this.Person.Position, this.Person.Floor))
			{
				if (this.underlying.IsCompleted() != CompletionType.Active)
					this.underlying.InitializeExact(new PathfindToPersonAction(ActionInfo.FromObjectGeneric(this.Person, (MapObject)this.Partner)) { WalkSpeedMultiplier = this.Partner.GetWalkSpeed() / this.Person.GetWalkSpeed() });

				return;
			}
			else if (this.HelpedAction?.FullyInProgress == true)
			{
				this.FacePartner(this.Partner);

				this.SpeakAlone(time, speedMultiplier, EmoteCategory.General | EmoteCategory.Travel | EmoteCategory.Negative,
					SpeakStyle.Affirmative | SpeakStyle.Confident | SpeakStyle.Confused | SpeakStyle.Disagreeing | SpeakStyle.Excited | SpeakStyle.Happy | SpeakStyle.Neutral, int.MaxValue);
				return;
			}
		}
		else
		{
			if (this.HelpedAction?.FullyInProgress == true)
			{
				this.UpdateHelpedAction(this.HelpedAction, time, passedInGame, speedMultiplier);
				return;
			}
		}
	}

	protected override void AndThenOnCompleted(CompletionType type)
	{
		base.AndThenOnCompleted(type);
		this.underlying.OnCompleted(type);
	}

	protected override void OnChildCompleted(Action child, CompletionType type, bool grandchild)
	{
		base.OnChildCompleted(child, type, grandchild);

		// The completed helped action decides both the follow-up action and this action's result,
		// so finishing the task finishes the help.
		if (!this.IsHelper && child == this.HelpedAction)
		{
			this.OnHelpedActionCompleted(child, type);
			this.nextAction = child.GetNextAction(type);
			// need to let it know that this action is successful
			this.ForceResult = type;
		}
	}

	public static new IEnumerable<ActionType.TypeSettings> CreateActions(string name, ObjectCategory context, Type constructedType, ActionType.CanExecuteDelegate canRecipientExecute,
		ActionType.CanExecuteDelegate canHelperExecute, ActionType.AiSettings? askAi = null, ActionType.AiSettings? offerAi = null)
	{
		// Creates both the ask and the offer variants; when nobody is around to help, the result
		// is reported as invalid.
		return CreateAskOffer(name, context, constructedType, canRecipientExecute, canHelperExecute, askAi, offerAi, new CanExecuteResult("NoOneAroundToHelp", CanExecuteResult.ResultType.Invalid));
	}

	private class Talk : Action
	{
		public Talk(ActionInfo info) : base(info)
		{
		}

		public override void Update(GameTime time, TimeSpan passedInGame, float speedMultiplier)
		{
			base.Update(time, passedInGame, speedMultiplier);

			if (!(this.Parent is HelpAction parent) || parent.Partner == null)
				return;

			this.FacePartner(parent.Partner);

			// Only the main side speaks and ends the talk, and its OnCompleted then ends the
			// partner's talk with the same result.
			if (parent.IsMain)
			{
				if (this.SpeakInConversation(parent.Partner, time, speedMultiplier,
					    EmoteCategory.General | EmoteCategory.Travel,
					    SpeakStyle.Confused | SpeakStyle.Excited | SpeakStyle.Neutral | SpeakStyle.Questioning))
					this.ForceResult = CompletionType.Completed;
			}
		}

		public override void OnCompleted(CompletionType type)
		{
			base.OnCompleted(type);

			// if this action was canceled for whatever reason, also stop the other talking action
			if (this.Parent is HelpAction { IsMain: true } parent)
			{
				if (parent.PartnerAction is HelpAction partner)
					partner.GetChild<Action>(partner.talkId)?.TryForceResult(type);
			}
		}
	}
}
