/*
 * Lets a person choose a new phone color scheme through a player prompt, for a fixed Price. After
 * three minutes of progress, the prompt opens with a color picker that writes directly into the
 * person's PhoneColors, plus a live preview. The action completes at four minutes.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Ui;
using MLEM.Ui.Elements;
using TinyLife.Actions.Behaviors;
using TinyLife.Objects;
using TinyLife.Tools;
using TinyLife.Utilities;
using TinyLife.Uis;

#nullable enable

namespace TinyLife.Actions;

internal class SetPhoneColorAction : BehaviorAction<PhoneBehavior>
{
	public const int Price = 20;

	public SetPhoneColorAction(ActionType type, ActionInfo info) : base(type, info)
	{
	}

	protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
	{
		base.AndThenUpdate(time, passedInGame, speedMultiplier);

		this.Person.CurrentPose = this.Person.CurrentPose.ToWorking();

		// This is true only on the update where progress crosses three minutes. For example, going
		// from 2:59 to 3:01 with passedInGame of 2s gives 2:59 < 3:00 and 3:01 ≥ 3, so the prompt
		// opens once.
		if (this.InProgressTime - passedInGame < TimeSpan.FromMinutes(3) && this.InProgressTime.TotalMinutes >= 3)
		{
			// This phone is never placed on the map; it only draws the preview using the current
			// PhoneColors.
			var preview = FurnitureType.MobilePhone.Construct<Furniture>(this.Person.PhoneColors, this.Person.Map, new Vector2(-1));
			var colorSelection = Tool.ColorSelection(
				preview.Type.Settings.ColorSchemes,
				(i, c) => this.Person.PhoneColors[i] = c,
				(i, c) => this.Person.PhoneColors[i] == c);
			var previewGroup = new Group(Anchor.AutoLeft, new Vector2(1, 50), setHeightBasedOnChildren: false)
			{
				OnDrawn = (element, time, batch, _) => preview.DrawUi(time, batch, element, 3, this.Person.PhoneColors),
			};
			OpenPlayerPrompt(
				Localization.Get(LnCategory.Ui, "PhoneColorSelection", this.Person.FirstName),
				_ => true,
				null, false,
				_ => new Element[] { colorSelection, previewGroup });

			// The price is charged when the prompt opens, whatever the player then picks.
			this.Person.Money -= Price;
		}
	}

	protected override CompletionType AndThenIsCompleted()
	{
		return this.CompleteIfTimeUp(TimeSpan.FromMinutes(4), false);
	}
}
