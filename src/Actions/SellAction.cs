/*
 * Sells a finished item, such as a completed custom painting, by taking it to the home lot's
 * mailbox and turning it into money for the person. CanExecute finds the sold object, which is the
 * target itself or the item being held when the target is a mailbox. It then requires the type to
 * have an entry in Items and a creator in the person's household. CreateFirstActions queues a
 * pickup when the target is the sellable item, then a walk to the mailbox, and AndThenInitialize
 * makes the sale on arrival.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using MLEM.Misc;
using TinyLife.Goals;
using TinyLife.Objects;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Actions;

public class SellAction : MultiAction
{
	/// <summary>
	/// Sell rules per furniture type; a type without an entry can never be sold. A painting needs
	/// Progress of at least 1, and when the action starts automatically it must also have a
	/// ParentFurniture; otherwise the action is hidden.
	/// </summary>
	public static readonly Dictionary<FurnitureType, ActionType.CanExecuteDelegate> Items =
		new()
		{
			{
				FurnitureType.CustomPainting,
				(i, a) => (!a || GetSoldObject<Painting>(i).ParentFurniture != null)
				          && GetSoldObject<Painting>(i).Progress >= 1
					? CanExecuteResult.Valid
					: CanExecuteResult.Hidden
			},
		};

	[Newtonsoft.Json.JsonConstructor]
	internal SellAction(ActionType type, ActionInfo info) : base(type, info)
	{
	}

	protected override IEnumerable<Action> CreateFirstActions()
	{
		// Without a mailbox on the home lot, or without a free spot at it, the sequence yields no
		// actions.
		var mailbox = this.Person.HomeLot.GetObjects<Furniture>().FirstOrDefault(f => f.Type.HasCategory(ObjectCategory.Mailbox));
		var mailboxSpot = mailbox?.GetFreeActionSpotInfo(this.Person, ObjectCategory.Mailbox);
		if (mailboxSpot == null)
		{
			yield break;
		}

		// A pickup is only queued when the target is the sellable item itself; when the target is
		// the mailbox, the item is already being held.
		if (Items.ContainsKey(this.Info.GetActionObject<Furniture>(true).Type))
		{
			var pickup = this.Info.ToFreeActionSpot();
			if (pickup == null)
			{
				yield break;
			}

			yield return ActionType.PickUp.Construct<Action>(pickup);
		}

		yield return ActionType.GoHere.Construct<Action>(mailboxSpot);
	}

	protected override void AndThenInitialize()
	{
		var furni = this.Person.GetHeldObject<Furniture>(true);
		if (furni != null && Items.ContainsKey(furni.Type))
		{
			// The item is unlinked before its price is paid. The sound plays one tile ahead of the
			// person, in the direction they face.
			furni.RemoveAndUnlink();
			this.Person.EarnMoney(furni.GetPrice(), furni);
			this.Person.Map.PlaySound(
				"Sounds/MailboxOpen",
				this.Person.Position + Direction2Helper.Offset(this.Person.Rotation).ToVector2(),
				this.Person.Floor);
		}
	}

	protected override CompletionType AndThenIsCompleted()
	{
		return CompletionType.Completed;
	}

	public static T GetSoldObject<T>(ActionInfo info) where T : Furniture
	{
		var obj = info.GetActionObject<Furniture>(true);
		// Targeting a mailbox means the held object is being sold; any other target is the sold
		// object itself, or null if it is not a T.
		return obj != null && obj.Type.HasCategory(ObjectCategory.Mailbox)
			? info.Person.GetHeldObject<T>(true)
			: obj as T;
	}

	internal static CanExecuteResult CanExecute(ActionInfo info, bool automatic)
	{
		var obj = GetSoldObject<Furniture>(info);
		if (obj?.Creator == null || !Items.TryGetValue(obj.Type, out var canExecute))
		{
			return CanExecuteResult.Hidden;
		}

		// Only items made by a member of the person's own household may be sold.
		if (!info.Person.HasHouseholdMember(obj.Creator))
		{
			return CanExecuteResult.NotYours;
		}

		return ActionType.CanPickUpOrIsHoldingForTarget(
				info,
				ObjectCategory.Mailbox,
				f => f.Type == obj.Type,
				parentNotFoundResult: new CanExecuteResult("NoMailboxAround", CanExecuteResult.ResultType.Invalid)).BothValid(
			() => canExecute(info, automatic));
	}
}
