/*
 * Gets a person to a seat, or for adults a standing desk, where they can use a work item, and
 * keeps them there while the action runs. CreateFirstActions plans the walk, plus a pick-up when
 * needed. The plan depends on whether the person already holds a matching item or the item stands
 * on a table, and the chosen seat is recorded as an auxiliary object on the action info.
 * Initialize puts a held item on the empty table spot in front of that seat. Update keeps the
 * person seated or at the desk and fails the action when the seat can't be used. After any
 * completion but a failure, GetNextAction returns a sit action for the same seat.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using MLEM.Misc;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.World;

namespace TinyLife.Actions.Behaviors
{
    public class GetAndSitDownBehavior : ActionBehavior
    {
        private readonly FurnitureType[] workItems;
        private readonly bool forceTable;
        private readonly bool allowStandingDesk;

        public GetAndSitDownBehavior(Action action, bool forceTable, bool allowStandingDesk, params FurnitureType[] workItems)
            : base(action)
        {
            this.workItems = workItems;
            this.forceTable = forceTable;
            // Standing desks are allowed only when requested and the person is at least an adult,
            // or when there is no person to check.
            this.allowStandingDesk = allowStandingDesk && (action?.Person == null || action.Person.Age >= AgeGroup.Adult);
        }

        public override IEnumerable<Action> CreateFirstActions()
        {
            var item = this.Action.Info.GetActionObject<Furniture>();
            var held = this.Action.Person.GetHeldObject<Furniture>();
            var seatCategory = Actions.Action.GetSeatCategory(this.Action.Person);

            // Case one: the person already holds one of the work items.
            if (held != null && this.workItems.Contains(held.Type))
            {
                // If the target is the held item itself, or there is no target, any free seat on
                // the map will do.
                if (item == held || item == null)
                {
                    var chair = FindFreeChairOrStandingDesk(this.Action.Person.Map);
                    if (chair != null)
                        yield return ActionType.GoHere.Construct(chair);
                }
                else if (item.Type.HasCategory(seatCategory))
                {
                    // When a table is required and the target seat has neither a table nor a table
                    // spot, nothing is planned.
                    if (this.forceTable && Actions.Action.GetTableSpot(item, this.Action.Info.ActionSpot) is { item: null, obj: null })
                        yield break;

                    // The seat is swapped for a free action spot of the seat category, and that
                    // spot is written back to the info so the walk and later steps agree on it.
                    var freeTable = this.Action.Info.ToFreeActionSpot(seatCategory);
                    if (freeTable == null)
                        yield break;

                    this.Action.Info.ActionSpot = freeTable.ActionSpot;
                    yield return ActionType.GoHere.Construct(freeTable);
                }
                else if (item.Type.HasCategory(ObjectCategory.StandingDesk) && this.allowStandingDesk)
                {
                    var chair = this.Action.Info.ToFreeActionSpot(ObjectCategory.StandingDesk);
                    if (chair == null)
                        yield break;

                    yield return ActionType.GoHere.Construct(chair);
                }
            }
            else if (held == null && item != null && this.workItems.Contains(item.Type))
            {
                // If the item already stands on a table, the person goes to that table without
                // picking the item up: to the standing desk when allowed, otherwise to a free
                // chair beside the item.
                if (item.ParentFurniture is { } parent && parent.Type.HasCategory(ObjectCategory.Table))
                {
                    if (parent.Type.HasCategory(ObjectCategory.StandingDesk) && this.allowStandingDesk)
                    {
                        var chair = parent.GetFreeActionSpotInfo(this.Action.Person, ObjectCategory.StandingDesk);
                        if (chair != null)
                        {
                            yield return ActionType.GoHere.Construct(chair);
                            yield break;
                        }
                    }
                    else if (Actions.Action.GetFreeChair(this.Action.Person, item) is {furniture: { } chair, spot: var spot, direction: var dir})
                    {
                        // The chair is stored with its spot so Initialize, Update and
                        // GetNextAction can find it again through GetInvolvedObject and
                        // GetInvolvedActionSpot.
                        this.Action.Info.AddAuxiliaryObject(chair, spot);
                        yield return ActionType.GoHere.Construct(chair.GetActionSpotInfo(this.Action.Person, spot, dir));
                        yield break;
                    }
                }

                // Otherwise the person looks for a seat near the item. They pick the item up
                // first, then carry it there.
                var freeChair = FindFreeChairOrStandingDesk(item.Map, item.Position);
                if (freeChair != null)
                {
                    yield return ActionType.PickUp.Construct(this.Action.Info);
                    yield return ActionType.GoHere.Construct(freeChair);
                }
                else if (!this.forceTable)
                {
                    yield return ActionType.PickUp.Construct(this.Action.Info);
                }
            }
        }

        public override void Initialize()
        {
            var chair = this.Action.Info.GetInvolvedObject<Furniture>(Actions.Action.GetSeatCategory(this.Action.Person));
            var item = this.Action.Person.GetHeldObject<Furniture>(true);

            // This only goes ahead when there is an involved chair, the held item is a work item,
            // and the chair's table spot exists.
            if (chair != null && item != null && this.workItems.Contains(item.Type) && Actions.Action.GetTableSpot(chair, this.Action.Info.GetInvolvedActionSpot(chair)) is {item: var furniture, obj: { } spot})
            {
                // The item is placed only on an empty spot. It is first unlinked from its parent
                // and children, then set facing opposite the chair's rotation.
                if (!spot.GetContents<Furniture>(furniture).Any())
                {
                    item.UnlinkParentsAndChildren();
                    furniture.SetChild(spot, item, chair.Rotation.Opposite());
                }
            }
        }

        public override void Update(GameTime time, TimeSpan passedInGame, float speedMultiplier)
        {
            var chair = this.Action.Info.GetInvolvedObject<Furniture>(Actions.Action.GetSeatCategory(this.Action.Person));
            if (chair != null)
            {
                // If sitting fails on any tick, the action is forced to fail with the NoChair
                // reason.
                if (!this.Action.Sit(chair, speedMultiplier, this.Action.Info.GetInvolvedActionSpot(chair)))
                    this.Action.TryForceResult(CompletionType.Failed, new CanExecuteResult("NoChair", CanExecuteResult.ResultType.Invalid), chair);
            }
            else
            {
                if (this.allowStandingDesk)
                {
                    var desk = this.Action.Info.GetInvolvedObject<Furniture>(ObjectCategory.StandingDesk);
                    if (desk != null)
                    {
                        // A standing desk is occupied again every tick, and the early return keeps
                        // the NoTable check below from applying.
                        this.Action.Person.OccupyFreeActionSpot(desk, ObjectCategory.StandingDesk);
                        return;
                    }
                }

                // With no chair and no desk, the action fails only when a table is required;
                // otherwise it keeps running without a seat.
                if (this.forceTable)
                    this.Action.TryForceResult(CompletionType.Failed, new CanExecuteResult("NoTable", CanExecuteResult.ResultType.Invalid));
            }
        }

        public override MapObject GetIconObject()
        {
            // example: Coding
            // in this case we want an icon of the computer being worked at and not of the chair that we are sitting at
            return this.GetInteractingItem<Furniture>();
        }

        public override Action GetNextAction(CompletionType completion)
        {
            // A failed action never leads to sitting down.
            if (completion == CompletionType.Failed)
                return null;

            // example: Reading Book
            // here the next action is being sat down at a chair after the book has been picked up (in CreateFirstActions)
            var chair = this.Action.Info.GetInvolvedObject<Furniture>(Actions.Action.GetSeatCategory(this.Action.Person));
            if (chair == null)
                return null;

            var spot = this.Action.Info.GetInvolvedActionSpot(chair);
            if (spot == null)
                return null;

            // The sit action targets the same chair and spot that were recorded as involved.
            return ActionType.Sit.Construct(chair.GetActionSpotInfo(this.Action.Person, spot));
        }

        public T GetInteractingItem<T>()
            where T : Furniture =>
            GetInteractingItemForAction<T>(this.Action.Info, this.workItems);

        private ActionInfo FindFreeChairOrStandingDesk(Map map, Vector2? position = null)
        {
            var category = Actions.Action.GetSeatCategory(this.Action.Person);

            // go anywhere with a table that's free and prefer ones close to the item
            var tables = Actions.Action.FindAllFreeFurniture(this.Action.Person, category, map: map, position: position)
                .SelectMany(c => c.GetFreeActionSpots(this.Action.Person, category), (c, s) => (item: c, spot: s.spot, direction: s.rotation));
            // With forceTable, only spots whose table spot exists and is empty qualify. Otherwise
            // every spot qualifies, but those spots come first, since true sorts before false in
            // descending order.
            var table = (this.forceTable ? tables.Where(HasTable) : tables.OrderByDescending(HasTable)).FirstOrDefault();

            // When nothing matches, FirstOrDefault gives a default tuple whose item is null.
            if (table.item != null)
            {
                this.Action.Info.AddAuxiliaryObject(table.item, table.spot);
                return table.item.GetActionSpotInfo(this.Action.Person, table.spot, table.direction);
            }

            // As a fallback, the first free standing desk is used when allowed, recorded with no
            // particular spot.
            if (this.allowStandingDesk && Actions.Action.FindAllFreeFurniture(this.Action.Person, ObjectCategory.StandingDesk, map: map, position: position).FirstOrDefault() is { } desk && desk.GetFreeActionSpotInfo(this.Action.Person, ObjectCategory.StandingDesk) is { } spotInfo)
            {
                this.Action.Info.AddAuxiliaryObject(desk, null);
                return spotInfo;
            }

            return null;
        }

        public static T GetInteractingItemForAction<T>(ActionInfo info, params FurnitureType[] workItems)
            where T : Furniture
        {
            // First looks among the involved objects for a T whose type is one of the work items.
            var item = info.GetInvolvedObject<T>(null, false, true, f => workItems.Contains(f.Type));
            if (item != null)
                return item;

            // Failing that, returns the first matching item sitting on the table spot in front of
            // the involved seat.
            if (info.GetInvolvedObject<Furniture>(Actions.Action.GetSeatCategory(info.Person)) is { } chair &&
                Actions.Action.GetTableSpot(chair, info.GetInvolvedActionSpot(chair)) is { obj: { } spot, item: var furniture })
                return spot.GetContents<T>(furniture).FirstOrDefault(f => workItems.Contains(f.Type));

            return null;
        }

        /// <summary>
        /// A seat spot counts as having a table only when its table spot exists and nothing is on
        /// it yet.
        /// </summary>
        private static bool HasTable((Furniture item, ActionSpot spot, Direction2 dir) kv) =>
            Actions.Action.GetTableSpot(kv.item, kv.spot) is { obj: { } o, item: var f } && !o.GetContents<Furniture>(f).Any();
    }
}
