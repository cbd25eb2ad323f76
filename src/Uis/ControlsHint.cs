/*
 * Keeps a registry of on-screen control hints and builds the panel that shows them. Each hint has
 * a name, a function that picks the keybind to show from the options and whether input is
 * gamepad-based, and a predicate that decides from the game state whether the hint applies. The
 * static constructor adds the built-in hints through Register, which appends to the shared list
 * that Hints exposes. CreateContent builds a two-column panel and, on each update, adds or removes
 * rows so that the hints shown match those whose predicate passes and whose keybind is not null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MLEM.Input;
using MLEM.Misc;
using MLEM.Ui;
using MLEM.Ui.Elements;
using MLEM.Ui.Style;
using TinyLife.Tools;
using TinyLife.Utilities;
using ButtonState = Microsoft.Xna.Framework.Input.ButtonState;

namespace TinyLife.Uis {
	/// <summary>
	/// The "hints" displayed in the game, showing controls for certain tools.
	/// </summary>
	public class ControlsHint {

		/// <summary>
		/// Backing list for Hints, which is a read-only view over it, so hints added later through
		/// Register also show up in Hints.
		/// </summary>
		private static readonly List<ControlsHint> PrivateHints = new();

		/// <summary>
		/// A list of available control hints.
		/// </summary>
		public static readonly ReadOnlyCollection<ControlsHint> Hints = PrivateHints.AsReadOnly();

		/// <summary>
		/// Also used as the localization key in the InGameHints category and passed to
		/// SaveHandler.EnsureModdedName on registration.
		/// </summary>
		public readonly string Name;
		/// <summary>
		/// A function to determine the currently-valid keybind from the given options. The second parameter is a boolean indicating whether the current input is gamepad based.
		/// </summary>
		public readonly Func<Options, bool, object> Keybind;
		/// <summary>
		/// Called on every update of the hint panel, so it should stay cheap.
		/// </summary>
		public readonly Func<GameImpl, bool> ShouldDisplay;

		/// <summary>
		/// Registers the built-in hints in order; this order is the order in which CreateContent
		/// checks them each update.
		/// </summary>
		static ControlsHint() {
			// The mode checks compare GameMode values with greater-than, so they depend on the
			// order in which that enum declares its values.
			Register(new ControlsHint(
				"MoveCamera",
				(_, gamepad) => gamepad ? Buttons.LeftThumbstickUp : MouseButton.Right,
				g => g.Mode > GameImpl.GameMode.MainMenu && g.Mode != GameImpl.GameMode.CharacterCreation
			));
			Register(new ControlsHint(
				"RotateCamera",
				(o, gamepad) => gamepad ? new Keybind(Buttons.LeftThumbstickLeft, o.RightTrigger) : o.RotateCameraKeybind,
				g => g.Mode > GameImpl.GameMode.MainMenu && g.Mode != GameImpl.GameMode.CharacterCreation
			));
			Register(new ControlsHint(
				"ZoomCamera",
				(o, gamepad) => gamepad ? new Keybind(Buttons.LeftThumbstickUp, o.RightTrigger) : "<i MouseWheel>",
				g => g.Mode > GameImpl.GameMode.SelectHousehold && g.Mode != GameImpl.GameMode.CharacterCreation
			));
			// The keyboard branch returns null, which makes CreateContent hide FloorUp and
			// FloorDown whenever gamepad mode is off.
			Register(new ControlsHint(
				"FloorUp",
				(o, gamepad) => gamepad ? new Keybind(Buttons.DPadUp, o.RightTrigger) : null,
				g => g.Mode > GameImpl.GameMode.SelectHousehold && g.Mode != GameImpl.GameMode.CharacterCreation
			));
			Register(new ControlsHint(
				"FloorDown",
				(o, gamepad) => gamepad ? new Keybind(Buttons.DPadDown, o.RightTrigger) : null,
				g => g.Mode > GameImpl.GameMode.SelectHousehold && g.Mode != GameImpl.GameMode.CharacterCreation
			));
			Register(new ControlsHint(
				"FillArea",
				(o, gamepad) => gamepad ? o.RightTrigger : ModifierKey.Shift,
				g => g.CurrentTool is WallpaperTool or TileTool
			));
			Register(new ControlsHint(
				"CloneObject",
				(o, gamepad) => gamepad ? Buttons.LeftStick : o.CopyFurnitureKeybind,
				g => g.CurrentTool is FurnitureTool or OpeningTool or RoofTool or TileTool or WallpaperTool
			));
			Register(new ControlsHint(
				"StoreObject",
				(o, gamepad) => gamepad ? Buttons.LeftStick : o.StoreInHouseholdKeybind,
				g => g.CurrentTool is MoveTool
			));
			Register(new ControlsHint(
				"QuickRemove",
				(o, gamepad) => gamepad ? o.LeftTrigger : ModifierKey.Control,
				g => g.Mode > GameImpl.GameMode.SelectHousehold && g.CurrentTool is not PlayModeTool
			));
			Register(new ControlsHint(
				"ToggleGrid",
				(o, gamepad) => gamepad ? Buttons.DPadUp : o.GridKeybind,
				g => g.Mode > GameImpl.GameMode.SelectHousehold && g.CurrentTool is not PlayModeTool
			));
			// For keyboard, Undo and Redo give plain strings, which the display code shows
			// unchanged through ToString.
			Register(new ControlsHint(
				"Undo",
				(o, gamepad) => gamepad ? new Keybind(Buttons.DPadLeft, o.LeftTrigger) : "Ctrl Z",
				g => g.CurrentTool?.CanUndoRedo() ?? false
			));
			Register(new ControlsHint(
				"Redo",
				(o, gamepad) => gamepad ? new Keybind(Buttons.DPadRight, o.LeftTrigger) : "Ctrl Y",
				g => g.CurrentTool?.CanUndoRedo() ?? false
			));
			// For keyboard, the keybind is built from the right mouse button and RotateKeybind, so
			// the row lists every combination with the localized "Or" between them.
			Register(new ControlsHint(
				"RotateObject",
				(o, gamepad) => gamepad ? new Keybind(Buttons.DPadLeft).Add(Buttons.DPadRight) : new Keybind(MouseButton.Right).CopyFrom(o.RotateKeybind),
				g => g.CurrentTool is FurnitureTool or MoveTool or MoveLotTool or RoofTool
			));
			Register(new ControlsHint(
				"BackToBuildContent",
				(o, gamepad) => gamepad ? o.BButton : null,
				g => g.Mode > GameImpl.GameMode.SelectHousehold && g.CurrentTool is not PlayModeTool && g.UiSystem.Controls.SelectedElement == null
			));
			// With no selected element, the null check makes this false; otherwise it is true only
			// when BuildContent is among the selected element's parents.
			Register(new ControlsHint(
				"BackToToolSelection",
				(o, gamepad) => gamepad ? o.BButton : null,
				g => g.UiSystem.Controls.SelectedElement?.GetParentTree().Contains(InGameUi.BuildContent) ?? false
			));
		}

		public ControlsHint(string name, Func<Options, bool, object> keybind, Func<GameImpl, bool> shouldDisplay) {
			this.Name = name;
			this.Keybind = keybind;
			this.ShouldDisplay = shouldDisplay;
		}

		/// <summary>
		/// Registers a new <see cref="ControlsHint"/>.
		/// </summary>
		public static ControlsHint Register(ControlsHint hint) {
			// Passes the name to the save handler before the hint is added to the list.
			SaveHandler.EnsureModdedName(hint.Name);
			PrivateHints.Add(hint);
			return hint;
		}

		internal static Element CreateContent(Anchor anchor) {
			// Maps each visible hint to its keybind and name paragraphs so that both can be
			// removed together when the hint stops applying.
			Dictionary<ControlsHint, Element[]> currentlyDisplayed = new();

			Panel group = new(anchor, Vector2.One, Vector2.Zero, true) { Texture = GameImpl.Instance.UiSystem.Style.TooltipBackground, SetWidthBasedOnChildren = true, ChildPadding = new Padding(3, 2), Padding = new Padding(1), CanBeMoused = false };
			Group left = group.AddChild(new Group(Anchor.AutoInlineIgnoreOverflow, Vector2.Zero, true) { SetWidthBasedOnChildren = true, ChildPadding = new Padding(0, 1, 0, 0), CanBeMoused = false });
			Group right = group.AddChild(new Group(Anchor.AutoInlineIgnoreOverflow, Vector2.Zero, true) { SetWidthBasedOnChildren = true, ChildPadding = new Padding(1, 0, 0, 0), CanBeMoused = false });

			group.OnUpdated += (e, _) => {
				group.IsHidden = Options.Instance.HideControlsHints;
				// While hidden, visibility is not re-checked, so rows keep their last state until
				// the option is turned off.
				if (group.IsHidden) return;

				foreach (ControlsHint hint in Hints) {
					// A hint is shown only if its predicate passes and its keybind for the current
					// input mode is not null.
					bool should = hint.ShouldDisplay(GameImpl.Instance) && hint.Keybind(Options.Instance, e.Controls.IsAutoNavMode) != null;

					if (should && !currentlyDisplayed.ContainsKey(hint)) {
						object lastKeybind = null;
						string keybindString = null;
						// The text is a callback run again whenever the paragraph updates; the
						// last keybind and its string are kept in this closure, so the string is
						// rebuilt only when needed.
						Paragraph keybind = left.AddChild(new Paragraph(Anchor.AutoLeft, float.MaxValue, _ => {
							object k = hint.Keybind(Options.Instance, e.Controls.IsAutoNavMode);
							// Rebuilds when the returned keybind is not equal to the cached one,
							// or when no string has been built yet.
							if (!Equals(k, lastKeybind) || keybindString is null) {
								// For a Keybind, only combinations that match the input mode are
								// kept. For example, in gamepad mode the RotateCamera keybind
								// (left thumbstick left plus right trigger) has no keyboard
								// combination, so it gives one gamepad string.
								keybindString = k switch {
									Keybind bind => string.Join(Localization.Get(LnCategory.Ui, "Or"), bind.GetCombinations().Where(c => e.Controls.IsAutoNavMode == (c.Key.Type == GenericInput.InputType.Gamepad)).Select(c => c.ToString(string.Empty, Menus.DisplayInputName))),
									Enum v when v is Buttons or MouseButton or Keys => Menus.DisplayInputName(new GenericInput(v)),
									GenericInput v => Menus.DisplayInputName(v),
									_ => k?.ToString() ?? string.Empty
								};
								lastKeybind = k;
							}
							return keybindString;
						}, true) { PositionOffset = new Vector2(0, 1), TextColor = Color.White, CanBeMoused = false });
						// The hint name is localized once, when the row is created.
						Paragraph tooltip = right.AddChild(new Paragraph(Anchor.AutoRight, float.MaxValue, Localization.Get(LnCategory.InGameHints, hint.Name), true) { PositionOffset = new Vector2(0, 1), TextColor = Color.White, CanBeMoused = false });
						currentlyDisplayed.Add(hint, new Element[] { keybind, tooltip });
					} else if (!should) {
						// Removes the paragraphs only if the hint was shown, so a hint that never
						// applied costs just the dictionary lookup.
						if (currentlyDisplayed.Remove(hint, out Element[] children)) {
							left.RemoveChildren(c => children.Contains(c));
							right.RemoveChildren(c => children.Contains(c));
						}
					}
				}
			};

			// Returns the panel unattached; the caller adds it to the UI, and its update handler
			// does nothing until then.
			return group;
		}

	}
}
