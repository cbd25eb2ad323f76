/*
 * Lets the player pick up furniture on a lot and place it again, and moves pieces into and out of
 * the current household's furniture storage. A FurniturePlacer holds the selected piece and its
 * preview. When a piece is held, Update handles the sell key. When nothing is held, a click on
 * movable furniture selects it, and the store key runs an undoable store-or-remove. Reload
 * rebuilds the build-mode panel from the storage list. RemoveFromStorage records undoable steps
 * that take a piece out of storage and then call Reload, both on doing and on undoing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MLEM.Data;
using MLEM.Extensions;
using MLEM.Formatting;
using MLEM.Input;
using MLEM.Misc;
using MLEM.Startup;
using MLEM.Textures;
using MLEM.Ui;
using MLEM.Ui.Elements;
using MLEM.Ui.Style;
using System.Linq;
using TinyLife.Objects;
using TinyLife.Uis;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Tools;

public class MoveTool : Tool {

	private readonly FurniturePlacer placer;
	private Panel content;

	public MoveTool() : base(TextureHandler.UiTexture[new Point(7, 2)], true) {
		// The placer is given RemoveFromStorage as its callback. Update also calls it directly
		// when a held piece is sold.
		this.placer = new FurniturePlacer(RemoveFromStorage);
	}

	public override void Opened() {
		base.Opened();
		// Drops any selection left over from the last time the tool was used.
		this.placer.UnselectFurniture();
	}

	public override void Closed() {
		base.Closed();

		// A held preview that is neither in the world nor in household storage is put back on the
		// map, so closing the tool does not make it vanish.
		if (this.placer.SelectedPreview != null) {
			if (!this.placer.SelectedPreview.IsInWorld && GameImpl.Instance.CurrentHousehold?.FurnitureStorage.Contains(this.placer.SelectedPreview) != true)
				Map.AddObject(this.placer.SelectedPreview);

			this.placer.UnselectFurniture();
		}

		this.content = null;
	}

	protected override void InitBuildModeUi(Panel content, Panel zoom) {
		base.InitBuildModeUi(content, zoom);

		// The zoom panel draws the held piece's preview only while a household is active.
		if (GameImpl.Instance.CurrentHousehold != null) {
			zoom.AddChild(new Group(Anchor.AutoCenter, new Vector2(1, 40), false) {
				OnDrawn = (g, time, batch, _) => {
					if (this.placer.SelectedPreview != null)
						this.placer.SelectedPreview.DrawUi(time, batch, g, 2.5f, this.placer.SelectedColors);
				}
			});
		}

		this.content = content;
		Reload();
	}

	public override void Update(GameTime time) {
		base.Update(time);

		if (this.placer.SelectedFurniture != null) {
			// Sell key while holding a piece. Storage removal, effects and unselecting happen only
			// if RemoveTool.RemoveFurniture succeeds. The action is pushed to the undo stack
			// either way.
			if (Options.Instance.SellHeldObjectKeybind.IsPressed(Input)) {
				var action = new UndoableAction(false);
				if (RemoveTool.RemoveFurniture(this.placer.SelectedPreview, action)) {
					RemoveFromStorage(this.placer.SelectedPreview, action);
					RemoveTool.PlayDestroySound();
					RemoveTool.SpawnDestroyParticles(this.placer.SelectedPreview);
					this.placer.UnselectFurniture();
				}

				UndoRedoStack.AddAndExecute(action);
			}
		} else if (SelectedObject is Furniture furniture) {

			// Only furniture on the lot that is not NonMovable and is not held by a person can be
			// picked up or stored.
			if (IsOnLot(furniture.Position.ToPoint()) && !furniture.Type.HasCategory(ObjectCategory.NonMovable) && furniture.HoldingPerson == null) {
				// Pieces that carry child furniture cannot be picked up. The store branch below
				// has no such check.
				if (Input.IsAnyPressedAvailable(MouseButton.Left, Options.Instance.AButton) && !furniture.GetChildren<Furniture>().Any()) {
					// exact is set and the current rotation and colors are kept, so the piece is
					// picked up as it stands.
					this.placer.SelectFurniture(furniture.Type, furniture, null, rotation: furniture.Rotation, colors: furniture.Colors, exact: true);
					MlemGame.LoadContent<SoundEffect>("Sounds/MenuClick").Play(.5f, 0, 0);
					// Returning here skips placer.Update for this frame.
					return;
				} else if (Input.IsPressed(Buttons.LeftStick) || Options.Instance.StoreInHouseholdKeybind.IsPressed(Input)) {
					if (GameImpl.Instance.CurrentHousehold != null) {
						UndoableAction action = new UndoableAction(false);
						RemoveTool.StoreOrRemoveFurniture(furniture, action);
						// Reload runs after both execute and undo, so the storage buttons match
						// the storage list.
						action.AddBothAfter(Reload);
						UndoRedoStack.AddAndExecute(action);
						RemoveTool.PlayDestroySound();
						RemoveTool.SpawnDestroyParticles(furniture);
						return;
					}
				}
			}
		}
		this.placer.Update();
	}

	public override void Draw(GameTime time, SpriteBatch batch) {
		base.Draw(time, batch);

		this.placer.Draw(time, batch);
	}

	public override CursorType GetMouseCursor() {
		return this.placer.GetMouseCursor();
	}

	public override bool CanSwitchGameModes() {
		// Mode switching is allowed when nothing is held or when the held preview came from
		// storage.
		return this.placer.SelectedFurniture == null || GameImpl.Instance.CurrentHousehold?.FurnitureStorage.Contains(this.placer.SelectedPreview) == true;
	}

	public override bool CanUndoRedo() {
		return this.placer.SelectedFurniture == null;
	}

	public override bool ShouldHighlightSelectedObject(object obj) {
		return this.placer.ShouldHighlightSelectedObject(obj);
	}

	public override void OnButtonCreated(Button button) {
		base.OnButtonCreated(button);

		// Adds a badge to the tool button showing the storage count. The badge is hidden while no
		// household is active.
		button.AddChild(new Panel(Anchor.TopRight, new Vector2(1), new Vector2(-1, -2), true, false, true) {
			SetWidthBasedOnChildren = true,
			Texture = button.Style.Value.TooltipBackground,
			ChildPadding = new Padding(1, -1),
			OnUpdated = (e, _) => {
				e.IsHidden = GameImpl.Instance.CurrentHousehold == null;
			}
		}).AddChild(new Paragraph(Anchor.TopLeft, float.MaxValue, _ => GameImpl.Instance.CurrentHousehold?.FurnitureStorage.Count.ToString(), true) {
			TextColor = button.Style.Value.TooltipTextColor
		});
	}

	private bool DisableButtonIfObjectSelected(Element element) {
		// Storage buttons are disabled while a piece picked up from the world is held. They stay
		// enabled when the held piece came from storage.
		return this.placer.SelectedFurniture != null && GameImpl.Instance.CurrentHousehold?.FurnitureStorage.Contains(this.placer.SelectedPreview) != true;
	}

	public static void Reload() {
		if (GameImpl.Instance.ActualCurrentTool is not MoveTool tool)
			return;

		if (GameImpl.Instance.CurrentHousehold == null) {
			return;
		}

		// The panel is rebuilt from scratch on every call, so repeated calls do not stack buttons.
		tool.content.RemoveChildren();

		var furnitureStorage = GameImpl.Instance.CurrentHousehold.FurnitureStorage;

		if (furnitureStorage.Count > 0) {
			// This button drops the current selection and clears UI focus.
			tool.content.AddChild(new Button(Anchor.AutoInline, new Vector2(21), tooltipText: Localization.Get(LnCategory.Ui, "MoveInWorld")) { Padding = new Padding(.5f), OnPressed = b => {
					tool.placer.UnselectFurniture();
					b.Root.SelectElement(null);
				}, OnDrawn = (b, _, batch, _) => {
					batch.Draw(TextureHandler.UiTexture[new Point(7, 2)], b.DisplayArea.Shrink(new Vector2(2 * b.Scale)), Color.White);
				},
				AutoDisableCondition = tool.DisableButtonIfObjectSelected
			});

			// One button per stored piece. Pressing it selects the piece exactly as stored.
			foreach (var furniture in furnitureStorage) {
				var description = new System.Collections.Generic.List<string>();
				furniture.GetDescription(description, false);

				var elem = tool.content.AddChild(
					BuildModeButton(furniture.DisplayName, _ => {
						tool.placer.SelectFurniture(furniture.Type, furniture, null, rotation: furniture.Rotation, colors: furniture.Colors, exact: true);
					}, (e, time, batch, _) => {
						furniture.DrawUi(time, batch, e, .8f, furniture.Colors);
					}, 0, furniture.Type.Settings.Icon, description)
				);
				elem.OnUpdated += (e, _) => {
					// Hovering a button and pressing the sell key credits the piece's price,
					// removes it from storage and unselects it if held. This path does not go
					// through the undo stack.
					if (e.IsMouseOver && Options.Instance.SellHeldObjectKeybind.IsPressed(Input)) {
						Money += furniture.GetPrice();
						furnitureStorage.Remove(furniture);
						if (furniture == tool.placer.SelectedPreview) {
							tool.placer.UnselectFurniture();
						}

						Reload();
					}
				};
				elem.AutoDisableCondition = tool.DisableButtonIfObjectSelected;
			}
		} else {
			// Empty storage shows a hint whose key ends in Gamepad or Keyboard, depending on the
			// navigation mode.
			tool.content.AddChild(new VerticalSpace(8));
			tool.content.AddChild(new Paragraph(Anchor.AutoCenter, 1, p => Localization.Get(LnCategory.Ui, "FurnitureStorageInfo" + (p.Controls.IsAutoNavMode ? "Gamepad" : "Keyboard")), false) {
				Alignment = TextAlignment.Center
			});
		}
	}

	/// <summary>
	/// Records steps only when a household exists and the piece is in its storage. Undo adds the
	/// piece back.
	/// </summary>
	private static void RemoveFromStorage(Furniture furniture, UndoableAction action) {
		var furnitureStorage = GameImpl.Instance.CurrentHousehold?.FurnitureStorage;
		if (furnitureStorage?.Contains(furniture) == true) {
			action.Add(() => furnitureStorage.Remove(furniture), () => furnitureStorage.Add(furniture));
			action.AddBothAfter(Reload);
		}
	}
}
