/*
 * Social action in which the main person asks the partner to leave. Only the main person speaks,
 * annoyed, while the partner answers confused. On completion the partner's visit actions are
 * cancelled and the partner is sent away. Visitors go home through the visitor route, lot
 * employees go away from their job, and everyone else goes home.
 */
using System;
using Microsoft.Xna.Framework;
using TinyLife.Objects;

namespace TinyLife.Actions;

internal class AskToLeaveAction : SocialAction
{
    public AskToLeaveAction(ActionType type, ActionInfo info) : base(type, info) {
    }

    protected override void UpdateConversation(GameTime time, TimeSpan passedInGame, float speedMultiplier) {
        base.UpdateConversation(time, passedInGame, speedMultiplier);
        this.FacePartner(this.Partner);

        if (this.IsMain) {
            this.SpeakInConversation(this.Partner, time, speedMultiplier, EmoteCategory.Travel, SpeakStyle.Annoyed | SpeakStyle.Disagreeing, partnerSpeakStyles: SpeakStyle.Confused);
        }
    }

    protected override CompletionType IsConversationCompleted() => CompleteIfTimeUp(TimeSpan.FromMinutes(3));

    protected override void AndThenOnCompleted(CompletionType type) {
        base.AndThenOnCompleted(type);
        this.ResetSpeech();

        // Only the main side enqueues the leave, so the partner's own copy of the action does not
        // repeat it.
        if (type == CompletionType.Completed && this.IsMain) {
            VisitLotAction.CancelOtherActions(this.Partner);
            var goHome = this.Partner.IsRegularVisitor ? ActionType.VisitorGoHome : this.Partner.LotEmployment is not null ? ActionType.BeAwayFromLotEmployment : ActionType.GoHome;
            this.Partner.EnqueueAction<Action>(goHome, ActionInfo.FromSelf(this.Partner), true, true, true);
        }
    }

    /// <summary>
    /// Only a null cancel source may cancel this action.
    /// </summary>
    public override bool CanCancel(Action cancelSource) => cancelSource is null;
}
