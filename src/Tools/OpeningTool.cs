/*
 * Places openings of a chosen OpeningType into the wall under the cursor. A type is picked from a
 * build-mode button or copied from the hovered wall's opening. Either way the colors are copied
 * into selectedColors, and the picker built by UpdateZoomGroup edits that array. Update wraps each
 * placement in an undoable action that swaps the wall's opening and settles Money. Draw previews
 * the selection on the hovered wall.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Extensions;
using MLEM.Input;
using MLEM.Startup;
using MLEM.Ui;
using MLEM.Ui.Elements;
using System.Linq;
using TinyLife.Objects;
using TinyLife.Uis;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Tools;

public class OpeningTool : Tool {

	private OpeningType selectedOpening;
	private int[] selectedColors;
	private Group zoomGroup;

	public OpeningTool() : base(TextureHandler.UiTexture[new Point(3, 1)], false) { }

	public override void Update(GameTime time) {
		base.Update(time);

		if (SelectedWall == null)
			return;

		// Copying takes a copy of the existing opening's colors, so picker edits leave that
		// opening unchanged.
		if (IsCopyPressed && SelectedWall.Opening != null) {
			this.selectedOpening = SelectedWall.Opening.Type;
			this.selectedColors = SelectedWall.Opening.Colors.ToArray();
			this.UpdateZoomGroup();
		}

		// Placement needs a selection, Money at least the type's price, a click, and the wall's
		// first position on the lot.
		if (this.selectedOpening != null && Money >= this.selectedOpening.Price && Input.IsAnyPressedAvailable(MouseButton.Left, Options.Instance.AButton) && IsOnLot(SelectedWall.Positions[0]) && this.selectedOpening != null) {
			var action = new UndoableAction(false);
			var wall = SelectedWall;
			var old = SelectedWall.Opening;
			// A fresh copy of selectedColors is passed, so later picker edits do not reach the
			// array given to the new opening.
			var prop = this.selectedOpening.Construct(this.selectedColors.ToArray(), SelectedWall);
			var next = prop;
			var last = old;

			// Execute refunds the old opening and charges the new one. Undo does the reverse.
			// Example: replacing an opening worth 50 with one worth 120 costs 70 net, and undo
			// gives the 70 back.
			action.Add(() => {
				Money += last?.GetPrice() ?? 0;
				wall.SetOpening(Map, next);
				Money -= next.GetPrice();
			}, () => {
				Money += next.GetPrice();
				wall.SetOpening(Map, last);
				Money -= last?.GetPrice() ?? 0;
			});
			UndoRedoStack.AddAndExecute(action);
			MlemGame.LoadContent<SoundEffect>("Sounds/PlaceGeneric").Play(.5f, 0, 0);
		}
	}

	public override void Draw(GameTime time, SpriteBatch batch) {
		base.Draw(time, batch);

		if (this.selectedOpening != null) {
			if (SelectedWall is { } wall && IsOnLot(wall.Positions[0])) {
				// The preview uses the wall's camera-adjusted position and orientation, so it
				// lines up under any camera rotation.
				var origin = WallLike.GetPositionForCamera(wall.Positions[0], wall.Positions[1]).ToVector2();
				var vertical = WallLike.IsVerticalForCamera(WallLike.IsVertical(wall.Positions[0], wall.Positions[1]));
				this.selectedOpening.Draw(time, batch, Map, wall.Positions[0], wall.Positions[1], wall.Floor, origin.ToScreenPos(wall.Floor, true, true, true), vertical, 1F, this.selectedColors);
			}
		}
	}

	protected override void InitBuildModeUi(Panel content, Panel zoom) {
		base.InitBuildModeUi(content, zoom);

		this.zoomGroup = zoom.AddChild(new Group(Anchor.TopLeft, new Vector2(1, 7)));
		zoom.AddChild(new Group(Anchor.AutoCenter, new Vector2(1, 50), false) {
			OnDrawn = (g, time, batch, _) => {
				if (this.selectedOpening != null)
					this.selectedOpening.DrawUi(g, batch, time, Map, this.selectedColors, 1.25F);
			}
		});

		// Buttons are listed by ascending price. Each type gets its own zero-filled color array,
		// and prop is built only to supply the button's description.
		foreach (var opening in OpeningType.Types.Values.OrderBy(o => o.Price)) {
			var defaultColors = new int[opening.Colors.Length];
			var prop = opening.Construct(defaultColors);
			content.AddChild(BuildModeButton(Localization.Get(LnCategory.BuildMode, opening.Name), _ => {
				this.selectedOpening = opening;
				// A copy is taken so picker edits do not change defaultColors, which the button's
				// own drawing still uses.
				this.selectedColors = defaultColors.ToArray();
				this.UpdateZoomGroup();
			}, (e, time, batch, _) => opening.DrawUi(e, batch, time, Map, defaultColors, .4F), opening.Price, opening.Icon, prop.GetDescription()));
		}
	}

	public override CursorType GetMouseCursor() {
		// The cursor shows Disallowed with no selection, too little Money, or a hovered wall off
		// the lot. With no wall hovered it shows Default.
		return this.selectedOpening == null || Money < this.selectedOpening.Price || SelectedWall != null && !IsOnLot(SelectedWall.Positions[0]) ? CursorType.Disallowed : CursorType.Default;
	}

	public override bool ShouldHighlightSelectedObject(object obj) {
		return false;
	}

	private void UpdateZoomGroup() {
		// The picker writes into selectedColors by index. It is rebuilt after every reassignment
		// of selectedColors, so it always edits the current array.
		this.zoomGroup.RemoveChildren();
		this.zoomGroup.AddChild(ColorSelection(this.selectedOpening.Colors, (i, c) => {
			this.selectedColors[i] = c;
		}, (i, c) => this.selectedColors[i] == c));
	}
}
