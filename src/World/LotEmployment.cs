/*
 * Describes jobs a person can hold on a lot or across a whole map, and the per-person Instance
 * that records which of them a person holds. An employment has work hours, a factory for the
 * actions it enables, and an optional check that ends the shift early. Instances serialize only a
 * map name, a lot id and an employment name, and resolve Map, Lot and Type on demand through the
 * person's neighborhood, so Validate must run after loading. SetCurrentPerson swaps the holder,
 * and the edit UI calls it from candidate buttons before saving the game.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using MLEM.Extensions;
using MLEM.Font;
using MLEM.Misc;
using MLEM.Textures;
using MLEM.Ui;
using MLEM.Ui.Elements;
using MLEM.Ui.Style;
using TinyLife.Actions;
using TinyLife.Objects;
using TinyLife.Uis;
using TinyLife.Utilities;

namespace TinyLife.World;

public class LotEmployment
{
	/// <summary>
	/// Employments tied to no lot; an Instance whose lot is Guid.Empty resolves its Type from this
	/// list.
	/// </summary>
	public static readonly List<LotEmployment> MapWideEmployments = [
		new("MailCarrier", (5, 16), () => [ ActionType.DeliverMail, ActionType.DeliverNewspaper ])
		{
			// The shift ends early once no mail is queued and no household on the map needs a
			// newspaper.
			IsFinished = (i, _) => i.Map.MailToSend.Count <= 0 && !i.Map.GetHouseholds().Any(h => h.NeedsNewspaper)
		},
		new("TrashCollector", (8, 14), () => [ ActionType.CollectTrash ]) { IsFinished = (i, p) => (int)i.Map.Time.Weekday() % 2 != 0 || CollectTrashAction.GetNextTrashItem(i.Map, p) == null }
	];

	[DataContract]
	public class Instance
	{
		[DataMember]
		private readonly Guid lot;
		/// <summary>
		/// Index into the employment list; Type falls back to it only while name is null.
		/// </summary>
		[DataMember]
		[Obsolete]
		private readonly int slot;
		[DataMember]
		private string name;
		[DataMember]
		private string mapName;

		/// <summary>
		/// Not serialized, so it must be set by the constructor or by Validate before Map can be
		/// read.
		/// </summary>
		private Person person;

		/// <summary>
		/// Looked up by name in the person's neighborhood; null when no map name is stored or that
		/// map isn't in the neighborhood.
		/// </summary>
		public Map Map => this.mapName == null ? null : this.person.Map.Neighborhood.GetValueOrDefault(this.mapName);
		public Lot Lot => this.Map?.GetLot(this.lot);
		/// <summary>
		/// An empty lot id selects the map-wide list, otherwise the lot type's list; the name is
		/// matched first, else slot is used as an index. Example: name null, slot 1, two
		/// employments gives the second; slot 2 gives null.
		/// </summary>
		public LotEmployment Type => (this.lot == Guid.Empty ? (IList<LotEmployment>) MapWideEmployments : this.Lot?.Type.Employments) is { } employments ? (this.name != null ? employments.FirstOrDefault(e => e.Name == this.name) : (employments.Count > this.slot ? employments[this.slot] : null)) : null;
		[DataMember]
		public bool SetManually { get; internal set; }

		/// <summary>
		/// A null lot stores Guid.Empty, which makes the instance map-wide.
		/// </summary>
		public Instance(Person person, Map map, Lot employmentLot, LotEmployment type, bool setManually)
		{
			this.person = person;
			this.mapName = map?.Info.Name;
			this.lot = employmentLot?.Id ?? Guid.Empty;
			this.name = type?.Name;
			this.SetManually = setManually;
		}

		/// <summary>
		/// Reattaches the person, defaults a missing map to the person's own map, and resolves the
		/// name once so later lookups go by name; false means the map or type could not be found.
		/// </summary>
		public bool Validate(Person person)
		{
			this.person = person;
			if (this.mapName == null)
				this.mapName = person.Map.Info.Name;
			if (this.name == null)
				this.name = this.Type?.Name;
			return this.Map != null && this.Type != null;
		}

		/// <summary>
		/// Reads Type and Map without null checks, so only call it after a successful Validate; a
		/// missing IsFinished counts as not finished.
		/// </summary>
		public bool ShouldWorkRightNow() => this.Type.WorkHours.IsBetween(this.Map.Time.Hours) && this.Type.IsFinished?.Invoke(this, this.person) != true;
	}

	/// <summary>
	/// Given the instance and its person; returning true ends work for now.
	/// </summary>
	public Func<Instance, Person, bool> IsFinished { get; init; }
	public ObjectCategory IdleObjects { get; init; } = ObjectCategory.Nothing;
	public TimeSpan IdleTime { get; init; } = TimeSpan.FromMinutes(5);

	public readonly string Name;
	public readonly Func<IEnumerable<ActionType>> Actions;
	public readonly (int Start, int End) WorkHours;

	public LotEmployment(string name, (int Start, int End) workHours, Func<ActionType[]> actions)
	{
		SaveHandler.EnsureModdedName(name);

		this.Name = name;
		this.Actions = actions;
		this.WorkHours = workHours;
	}

	/// <summary>
	/// Scans every person on every map of the neighborhood and returns the first whose instance
	/// matches this type, map and lot (null lot for map-wide).
	/// </summary>
	public Person GetCurrentPerson(Map map, Lot lot) => map.Neighborhood.Values.SelectMany(m => m.GetPeople()).FirstOrDefault(p => p.LotEmployment?.Type == this && p.LotEmployment.Map == map && p.LotEmployment.Lot == lot);

	/// <summary>
	/// The previous holder is permanently removed from their map, not just unassigned; passing a
	/// null person only clears the post.
	/// </summary>
	public void SetCurrentPerson(Map map, Lot lot, Person person, bool manual = true)
	{
		if (this.GetCurrentPerson(map, lot) is { } current)
		{
			current.PrepareForPermanentRemoval();
			current.Map.RemoveObject(current);
		}

		if (person != null)
		{
			person.LotEmployment = new(person, map, lot, this, manual);
			// Iterates a copy so that removing jobs does not alter the collection being looped
			// over.
			foreach (var job in person.Jobs.ToArray())
				person.RemoveJob(job.Type);

			person.ImportAtExitRoad(map);
			PersonAi.StartAutomatically(person, ActionType.BeAwayFromLotEmployment, false);
		}
	}

	internal Element GetButton(Anchor anchor, Map map, Lot lot)
	{
		Element create = new Button(anchor, new(16, 15)) { OnPressed = e => this.OpenEditUi(e.System, map, lot) };
		create.Padding = new Padding(0, 1, 0, 0);
		create.ChildPadding = new Padding(1);
		// The tooltip text is built by a function, so it shows whoever holds the post when it
		// appears.
		create.AddTooltip(new(_ => $"<b>{Localization.Get(LnCategory.Ui, this.Name)}</b>\n{this.GetCurrentPerson(map, lot)?.FullName ?? Localization.Get(LnCategory.Ui, "Nobody")}") { Delay = TimeSpan.Zero, DisplayInAutoNavMode = true });

		// Shows the holder's portrait, or a fallback icon while nobody is employed.
		create.AddChild(new Image(Anchor.BottomCenter, Vector2.One, _ => this.GetCurrentPerson(map, lot) is { } current ? new(current.Portrait) : TextureHandler.UiTexture[new(15, 3)]) { CanBeMoused = false });

		return create;
	}

	/// <summary>
	/// current is captured by the image, name and group closures, and Swap updates it, so the open
	/// panel reflects the new holder.
	/// </summary>
	internal void OpenEditUi(UiSystem system, Map map, Lot lot, bool background = true)
	{
		var current = this.GetCurrentPerson(map, lot);

		var group = new CoveringGroup(background, _ => current != null, true, true);
		var panel = group.AddChild(new Panel(Anchor.Center, new(160), Vector2.Zero, true, false, true));

		panel.AddChild(new Paragraph(Anchor.AutoLeft, 1f, $"<b>{Localization.Get(LnCategory.Ui, this.Name)}{(lot != null ? $" ({lot.Name})" : string.Empty)}"));
		panel.AddChild(new VerticalSpace(2));
		panel.AddChild(new Paragraph(Anchor.AutoLeft, 1f, Localization.Get(LnCategory.Ui, "LotEmploymentInfo")));
		if (current != null)
		{
			panel.AddChild(new Paragraph(Anchor.AutoLeft, 1f, Localization.Get(LnCategory.Ui, "LotEmploymentWarning")));
		}
		panel.AddChild(new VerticalSpace(2));
		panel.AddChild(new Image(Anchor.AutoLeft, new(16, 16), _ => current != null ? new(current.Portrait) : TextureHandler.UiTexture[new(5, 4)]));
		panel.AddChild(new Paragraph(Anchor.AutoInlineIgnoreOverflow, 1f, _ => current?.FullName ?? Localization.Get(LnCategory.Ui, "Nobody")) { Padding = new Padding(0, 0, 5, 0) });
		panel.AddChild(new VerticalSpace(4));

		system.Add("LotEmploymentInfo", group);
		Uis.InGameHint.LotEmployments.Display();

		var personPanel = panel.AddChild(new Panel(Anchor.AutoLeft, new(1, 130), Vector2.Zero, false, true, false) { ChildPadding = new Padding(0), Texture = null });
		// Candidates come from exported households; only adults may be employed.
		foreach (var person in Household.GetExportedHouseholds().SelectMany(kv => kv.Data.Members).OrderBy(p => p.FullName))
			if (person.Age >= AgeGroup.Adult)
			{
				person.ValidateClothes();

				var button = personPanel.AddChild(ElementHelper.ImageButton(Anchor.AutoLeft, new(1, 17), new(person.Portrait), person.FullNamePronouns));
				button.Padding = new Padding(0, 0, 0, 1);
				button.OnPressed = _ =>
				{
					// Assigns the person, refreshes external people across the neighborhood and
					// saves immediately.
					void Swap(Person next)
					{
						this.SetCurrentPerson(map, lot, next);
						current = next;
						Map.UpdateExternalPeople(map.Neighborhood.Values);
						SaveHandler.Save(GameImpl.Instance);
					}

					// Replacing an existing holder removes them from the map, so a confirmation
					// dialog is shown first.
					if (current != null)
					{
						var areYouSureGroup = new CoveringGroup(true, null, true, true);
						var areYouSurePanel = areYouSureGroup.AddChild(new Panel(Anchor.Center, new(100), Vector2.Zero, true, false, true));
						areYouSurePanel.AddChild(new Paragraph(Anchor.AutoLeft, 1f, Localization.Get(LnCategory.Ui, "LotEmploymentAreYouSure", current.FullName, person.FullName)));
						areYouSurePanel.AddChild(new VerticalSpace(2));
						areYouSurePanel.AddChild(new Button(Anchor.AutoCenter, new(50, 12), Localization.Get(LnCategory.Ui, "Yes"))
						{
							OnPressed = _ =>
							{
								areYouSureGroup.Close(true);
								Swap(person);
							}
						});

						system.Add("AreYouSure", areYouSureGroup);
					}
					else
						Swap(person);
				};
			}
	}

	/// <summary>
	/// Builds one button per employment, laid out inline, with the panel's width following its
	/// children.
	/// </summary>
	internal static Element GetMenu(Anchor anchor, Map map, IEnumerable<LotEmployment> employments, Lot lot)
	{
		var panel = new Panel(anchor, Vector2.One, Vector2.Zero, true, false, true)
		{
			Texture = Menus.MenuBackground(1, 1, 1, 1),
			ChildPadding = new Padding(2, 4, 2, 4),
			SetWidthBasedOnChildren = true
		};

		foreach (var employment in employments)
			panel.AddChild(employment.GetButton(Anchor.AutoInlineIgnoreOverflow, map, lot));

		return panel;
	}
}
