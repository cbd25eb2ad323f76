/*
 * Sends a person to the mailbox nearest to them that is due to receive outgoing mail, works there
 * for two minutes, and then moves that mail into the receiving household's unopened mail. The mail
 * is tracked by its serialized id between choosing it and delivering it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using MLEM.Misc;
using TinyLife.Objects;
using TinyLife.Tools;
using TinyLife.Uis;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Actions;

class DeliverMailAction : MultiAction {
    [DataMember]
    private Guid mailId;

    public DeliverMailAction(ActionType type, ActionInfo info) : base(type, info) {
    }

    protected override IEnumerable<Action> CreateFirstActions() {
        // Mail without a receiving mailbox is skipped, and squared distance is enough for
        // ordering. With no candidates, the default tuple holds a null mail, so no actions are
        // yielded.
        var next = this.Person.Map.MailToSend
            .Select(m => (m, m.GetReceivingMailbox()))
            .Where(kv => kv.Item2 != null)
            .OrderBy(kv => Vector2.DistanceSquared(kv.Item2!.Position, this.Person.Position))
            .FirstOrDefault();
        if (next.m != null) {
            this.mailId = next.m.Id;
            var info = next.Item2?.GetFreeActionSpotInfo(this.Person);
            if (info != null) {
                this.Info.AddAuxiliaryObject(next.Item2);
                yield return ActionType.GoHere.Construct(info);
            }
        }
    }

    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier) {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);
        this.Person.CurrentPose = this.Person.CurrentPose.ToWorking();
        this.Person.OccupyFreeActionSpot(this.Info);
    }

    protected override CompletionType AndThenIsCompleted() {
        return this.CompleteIfTimeUp(TimeSpan.FromMinutes(2));
    }

    protected override void AndThenOnCompleted(CompletionType type) {
        // Failed deliveries still hand the mail over; only a cancel leaves it waiting. On failure,
        // the current household also gets a warning.
        if (type != CompletionType.Canceled) {
            var mail = this.Person.Map.MailToSend.SingleOrDefault(m => m.Id == this.mailId);
            var household = mail?.GetReceivingLot().Household;
            if (household != null) {
                household.UnopenedMail.Add(mail);
                this.Person.Map.MailToSend.Remove(mail!);
                mail!.OnReceived();
                if (type == CompletionType.Failed && household.IsCurrent) {
                    Notifications.Add(this.Person, Localization.Get(LnCategory.Ui, "MailboxUnreachable"), NotifType.Warning);
                }
                // The sound plays at a point offset from the person in the direction they are
                // facing.
                this.Person.Map.PlaySound("Sounds/MailboxOpen", this.Person.Position + this.Person.Rotation.Offset().ToVector2(), this.Person.Floor);
            }
        }
    }
}
