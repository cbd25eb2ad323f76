/*
 * Abstract social action in which a main person orders from a partner who works at furniture of
 * the subclass's ImportantObject category. The main person walks to within MaxDistanceFromObject
 * tiles of the first free such furniture on the goal map and starts the partner's side. The
 * partner puts down any held furniture and walks to a free action spot on it. After a five-minute
 * conversation, the partner moves on to a PrepareOrder action wrapping CreatePrepareAction, while
 * the main person waits to perform PickUpOrderAction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using MLEM.Extensions;
using TinyLife.Objects;
using TinyLife.Uis;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Actions;

/// <summary>
/// An <see cref="Action"/> that allows a <see cref="Person"/> to order something from a staff member.
/// </summary>
public abstract class OrderFromStaffAction : SocialAction
{
    /// <summary>
    /// Furniture category the order is placed at. It is used to find the furniture, to pick the
    /// partner's action spot, and to find furniture again when preparing.
    /// </summary>
    protected abstract ObjectCategory ImportantObject { get; }

    /// <summary>
    /// Action the ordering person waits to perform once the order is ready. It is handed to
    /// WaitForOrder together with its settings name.
    /// </summary>
    protected abstract ActionType PickUpOrderAction { get; }

    /// <summary> The maximum tile distance that the ordering person can stand from the staff's object. </summary>
    protected virtual int MaxDistanceFromObject => 2;

    /// <summary> Creates a new order from staff action. </summary>
    /// <param name="type"> The type of the action. </param>
    /// <param name="info"> The info of the action. </param>
    public OrderFromStaffAction(ActionType type, ActionInfo info) : base(type, info)
    {
    }

    protected OrderFromStaffAction(ActionInfo info) : base(info)
    {
    }

    protected override IEnumerable<Action> CreateFirstActions()
    {
        // Only the first free furniture on the goal map is used. If there is none, neither side
        // gets any first actions.
        var centerFurniture = Action.FindAllFreeFurniture(this.Person, this.ImportantObject, map: this.Info.GoalMap)
                                    .FirstOrDefault();
        if (centerFurniture == null)
            yield break;

        if (this.IsMain)
        {
            // Candidate standing tiles around the furniture on its floor. If the person already
            // stands on one of them, the walk is skipped.
            var positions = centerFurniture.Map.GetTilesAround(centerFurniture.Position, centerFurniture.Floor,
                this.MaxDistanceFromObject).ToList();
            if (!positions.Contains(this.Person.Position.ToPoint()))
                yield return new TryGoHereAction(
                    ActionInfo.FromSelf(this.Person),
                    positions.Select(p => (p, centerFurniture.Floor.Floor()))
                             .ToList());

            // Yielded whether or not a walk was needed, so the partner is always started once the
            // main person is in range.
            yield return new StartPartnerAction(this.Info);
        }
        else
        {
            // Partner side: held furniture has to be put down first. If no valid put-down spot
            // exists, the partner yields nothing further and does not walk to the furniture.
            if (this.Person.GetHeldObject<Furniture>() != null)
            {
                var putDownSpot =
                    Action.FindValidActionObjects(this.Person, ActionType.PutDown).FirstOrDefault();
                if (putDownSpot == null)
                    yield break;

                yield return ActionType.PutDown.Construct(putDownSpot);
            }

            // A null spot means the partner stays where it is instead of walking.
            var spot = centerFurniture.GetFreeActionSpotInfo(this.Person, this.ImportantObject);
            if (spot != null)
                yield return ActionType.GoHere.Construct(spot);
        }
    }

    protected override void UpdateConversation(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.UpdateConversation(time, passedInGame, speedMultiplier);

        // Only the main person speaks, so the conversation is driven from one side.
        if (this.IsMain)
        {
            this.SpeakInConversation(this.Partner, time, speedMultiplier,
                emoteCategories: EmoteCategory.General | EmoteCategory.Travel,
                speakStyles: SpeakStyle.Affirmative | SpeakStyle.Disagreeing | SpeakStyle.Happy | SpeakStyle.Questioning
            );
        }
    }

    protected override CompletionType IsConversationCompleted() =>
        this.CompleteIfTimeUp(TimeSpan.FromMinutes(5));

    public override bool CanMultitask(Action other) => false;

    /// <summary>
    /// A follow-up exists only for a Completed conversation. Any other completion type returns
    /// null.
    /// </summary>
    public override Action GetNextAction(CompletionType completion)
    {
        if (completion == CompletionType.Completed)
        {
            if (!this.IsMain)
            {
                // This search is not limited to the goal map, unlike the one in
                // CreateFirstActions. A null result is passed on, and the shown subclasses then
                // return no prepare action.
                var centerFurnitureInfo =
                    Action.FindFreeFurniture(this.Person, this.ImportantObject);
                var prepareAction = this.CreatePrepareAction(centerFurnitureInfo);
                if (prepareAction != null)
                    return ActionType.PrepareOrder.Construct(
                        ActionInfo.FromObjectGeneric(this.Person, this.Partner), new ActionArgument(prepareAction));
            }
            else
            {
                // The main person waits for the order, which is identified by PickUpOrderAction's
                // settings name and type.
                return ActionType.WaitForOrder.Construct(ActionInfo.FromSelf(this.Person),
                    new ActionArgument(this.PickUpOrderAction.Settings.Name, this.PickUpOrderAction));
            }
        }

        return null;
    }

    /// <summary>
    /// Returning null means the partner gets no follow-up action.
    /// </summary>
    protected abstract Action CreatePrepareAction(ActionInfo importantObject);
}
