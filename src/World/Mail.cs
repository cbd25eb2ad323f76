/*
 * Models mail addressed to a lot by its id and stamped with the map clock when sent. Map is not
 * serialized, so Validate reattaches it after loading; subclasses extend Validate and OnReceived.
 * Furniture mail carries an item, bills mail totals its charges and notifies the current
 * household, and emergency food mail builds a random fridge food and affects whoever collects it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MLEM.Data.Json;
using MLEM.Extensions;
using TinyLife.Actions;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Uis;
using TinyLife.Utilities;
using Action = TinyLife.Actions.Action;

namespace TinyLife.World;

[DataContract]
public abstract class Mail : JsonTypeSafeGenericDataHolder
{
	[DataMember]
	public readonly Guid Id = Guid.NewGuid();
	[DataMember]
	public readonly TimeSpan SentTime;

	[DataMember]
	private readonly Guid receivingLot;

	protected Map Map { get; private set; }

	/// <summary>
	/// SentTime stays at its default when map is null.
	/// </summary>
	protected Mail(Map map, Guid receivingLot)
	{
		this.Map = map;
		this.receivingLot = receivingLot;
		if (map != null) this.SentTime = map.Time;
	}

	public Lot GetReceivingLot() => this.Map.GetLot(this.receivingLot);
	/// <summary>
	/// Returns the lot's first furniture in the mailbox category, or null when either the lot or a
	/// mailbox is missing.
	/// </summary>
	public Furniture GetReceivingMailbox() => this.GetReceivingLot() is { } lot ? lot.GetObjects<Furniture>().FirstOrDefault(o => o.Type.HasCategory(ObjectCategory.Mailbox)) : null;

	public virtual void OnReceived() { }

	public virtual bool Validate(Map map)
	{
		this.Map = map;
		return true;
	}
}

public class FurnitureMail : Mail
{
	[DataMember]
	public readonly Furniture Item;

	public FurnitureMail(Guid receivingLot, Furniture item) : base(item?.Map, receivingLot) => this.Item = item;
	public virtual void OnCollected(Action action) { }

	/// <summary>
	/// Short-circuits, so the item is only attached when the base validation succeeds.
	/// </summary>
	public override bool Validate(Map map) => base.Validate(map) && this.Item.SetMapAndValidate(map);
}

public class BillsMail : Mail
{
	[DataMember]
	public readonly Dictionary<string, float> Bills;

	/// <summary>
	/// A null bill dictionary totals 0.
	/// </summary>
	public float Total => this.Bills?.Values.Sum() ?? 0;

	public BillsMail(Map map, Guid receivingLot, Dictionary<string, float> bills) : base(map, receivingLot) => this.Bills = bills;

	public override void OnReceived()
	{
		if (this.Bills != null)
		{
			var household = this.GetReceivingLot()?.Household;
			if (household is { IsCurrent: true })
			{
				// Lines are sorted by amount, highest first, in currency format; Power 25 and
				// Water 10 list Power first and then a total of 35.
				var breakdown = string.Join('\n', this.Bills.OrderByDescending(b => b.Value).Select(b => $"- {Localization.Get(LnCategory.Ui, $"{b.Key}Bills")}: {b.Value:C}"));
				breakdown += $"\n<b>{Localization.Get(LnCategory.Ui, "Total")}: {this.Total:C}</b>";
				Notifications.Add("Bills", Localization.Get(LnCategory.Ui, "BillsBreakdown", breakdown), NotifType.Info);
			}
		}
	}
}

internal class EmergencyFoodMail : FurnitureMail
{
	private static readonly Random Random = new();

	public EmergencyFoodMail(Guid receivingLot, Furniture item) : base(receivingLot, item)
	{
	}

	public override void OnReceived()
	{
		if (this.GetReceivingLot()?.Household is { IsCurrent: true } household)
			Notifications.Add(nameof(Mail), Localization.Get(LnCategory.Ui, "EmergencyFoodMail", household.Name), NotifType.Info);
	}

	public static Furniture CreateFoodItem(Map map)
	{
		// Only food types that can come from a fridge are candidates for the random pick.
		var food = FoodType.Types.Values.Where(t => t.Sources.Contains(FoodType.IngredientSource.Fridge)).ToArray();
		return Random.GetRandomEntry(food).Construct(map, Quality.Average, map.Time + TimeSpan.FromDays(3), 8);
	}

	/// <summary>
	/// The person collecting the package gets the emergency food emotion for one day.
	/// </summary>
	public override void OnCollected(Action action) => action.Person.AddEmotion(EmotionModifier.EmergencyFood, 4, TimeSpan.FromDays(1), action.Type);
}
