/*
 * Builds and drives the in-game HUD. Initialize creates one root Group registered with the
 * UiSystem and hangs everything beneath it: the top-right buttons, the time and money panel, the
 * wall, floor and camera controls, and hidden build-mode groups (tool buttons and tabs,
 * BuildContent, BuildZoom, and the lot info panel). OpenBuildMode reads the private fields
 * Initialize sets, so Initialize must run first. It shows or hides those groups and rebuilds the
 * lot panel from the current lot. The static gamepadLastTool and gamepadLastItem remember the last
 * pressed tool and build item so the gamepad B button can return focus to them. Dispose nulls all
 * of that shared state.
 */
using System;
using System.Linq;
using MLEM.Extensions;
using MLEM.Formatting;
using MLEM.Input;
using MLEM.Misc;
using MLEM.Textures;
using MLEM.Ui;
using MLEM.Ui.Elements;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using TinyLife.Tools;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Uis
{
    public static class InGameUi
    {
        public static Group Main { get; private set; }
        public static Panel BuildContent { get; private set; }
        public static Panel BuildZoom { get; private set; }

        private static Group buildView;
        private static Panel lotType;
        private static Group lotEmployments;
        private static Group buildBottomRight;

        private static Element gamepadLastTool;
        private static Element gamepadLastItem;

        public static event Action OnInitialized;
        
        /// <summary>
        /// Generated once, when the class is first used. It is drawn tinted red around Main's whole
        /// display area on every frame where the game speed is 0.
        /// </summary>
        internal static readonly NinePatch OnePixelOutline = GameImpl.Instance.SpriteBatch.GenerateTexture(Microsoft.Xna.Framework.Color.Transparent, Microsoft.Xna.Framework.Color.White);

        internal static void Initialize(UiSystem ui)
        {
            var game = GameImpl.Instance;
            var opt = Options.Instance;

            // Main spans the full screen but cannot be moused, so clicks fall through it to the
            // world except where a child element takes them.
            Main = new Group(Anchor.TopLeft, Vector2.One, false) { CanBeMoused = false };
            ui.Add(nameof(InGameUi), Main);

            // outline
            var outline = new Group(Anchor.TopLeft, Vector2.One, false) { CanBeMoused = false, CanBeSelected = false };
            // Draws the border only while the game speed is 0, so the red frame appears and
            // disappears with that speed without the element being rebuilt.
            outline.OnDrawn = (e, _, batch, __) =>
            {
                if (game.Speed == 0)
                    batch.Draw(OnePixelOutline, e.DisplayArea, Microsoft.Xna.Framework.Color.Red, e.Scale);
            };
            Main.AddChild(outline);

            var top = Main.AddChild(new Group(Anchor.TopRight, Vector2.One, false) { CanBeMoused = false });
            var topRight = top.AddChild(new Group(Anchor.TopRight, Vector2.One, true) { SetWidthBasedOnChildren = true, CanBeMoused = false });

            // main button panel
            var buttonPanel = topRight.AddChild(new Panel(Anchor.AutoInlineIgnoreOverflow, Vector2.One, Vector2.Zero, true, false, true)
            {
                Texture = Menus.MenuBackground(0, 1, 1, 1),
                SetWidthBasedOnChildren = true,
                ChildPadding = new Padding(4f, 2f, 2f, 4f),
            });
            // Opens build mode when the play-mode tool is active, and closes it for any other
            // tool, so this one button toggles between the two modes.
            var buildButton = buttonPanel.AddChild(new Button(Anchor.AutoInlineIgnoreOverflow, new Vector2(14f))
            {
                OnPressed = _ => OpenBuildMode(game.CurrentTool == Tool.PlayModeTool),
                AutoDisableCondition = _ => game.CurrentHousehold == null || !game.CanSwitchGameModes() || game.CurrentMap != game.CurrentHousehold.Lot.Map,
                ChildPadding = new Padding(1f),
                CanBeSelected = false,
            });
            buildButton.AddChild(new Image(Anchor.Center, Vector2.One, TextureHandler.UiTexture[5, 2], false));
            buildButton.OnUpdated += (e, _) =>
            {
                // The gamepad Back button presses the build button only while this root is active
                // and the button is pressable, so the same disable rules apply to both inputs.
                if (e.IsActiveRoot() && e.Controls.Input.IsPressed(Buttons.Back) && e.CanBePressed)
                    e.OnPressed(e);
            };
            buildButton.AddChild(Menus.GamepadHint(Anchor.TopRight, o => Buttons.Back, new Vector2(-3f), new Vector2(8f)));
            // Shows the build-mode text when there is no household or mode switching is allowed.
            // Otherwise it explains that the lot requirements are missing.
            buildButton.AddTooltip(_ => game.CurrentHousehold == null || game.CanSwitchGameModes() ? Localization.Get(LnCategory.Ui, "BuildMode") : Localization.Get(LnCategory.Ui, "LotRequirementsMissing"));
            buttonPanel.AddChild(Menus.CreateMapSwitchButton()).PositionOffset = new Vector2(1f, 0f);
            buttonPanel.AddChild(Notifications.CreateButton()).PositionOffset = new Vector2(1f, 0f);
            buttonPanel.AddChild(Menus.CreateInGameMenuButton()).PositionOffset = new Vector2(1f, 0f);
            topRight.AddChild(CreateTimeAndDayPanel(Anchor.AutoInlineIgnoreOverflow));

            var panel = top.AddChild(new Panel(Anchor.AutoRight, Vector2.One, Vector2.Zero, true, false, true)
            {
                Texture = Menus.MenuBackground(0, 1, 1, 1),
                SetWidthBasedOnChildren = true,
                ChildPadding = new Padding(3f, 2f, 2f, 2f),
                OnUpdated = (e, _) =>
                {
                    // Input here is read only while this root is the active one. Each branch below
                    // returns after one change, so at most one wall or floor change happens per
                    // update.
                    if (e.IsActiveRoot())
                    {
                        // Right trigger acts as a modifier, turning D-pad up and down into floor
                        // changes (the build view uses plain D-pad up for the grid).
                        var rightPressed = e.Controls.IsAutoNavMode && e.Controls.Input.IsDown(opt.RightTrigger);
                        if (e.Controls.IsAutoNavMode && e.Controls.Input.IsPressed(Buttons.RightStick))
                        {
                            // Cycles through WallDisplays by using the enum's integer value as the
                            // index, wrapping with modulo. With three entries, for example, index
                            // 2 becomes (2 + 1) % 3 = 0.
                            opt.WallMode = Options.WallDisplays[((int)opt.WallMode + 1) % Options.WallDisplays.Length];
                            opt.Save();
                            return;
                        }

                        // Unlike the right-stick cycle, the keyboard binds stop at the ends:
                        // walls-down stops at the last display and walls-up stops at index 0.
                        if ((int)opt.WallMode < Options.WallDisplays.Length - 1 && opt.WallsDownKeybind.IsPressed(e.Controls.Input))
                        {
                            opt.WallMode = (WallDisplay)((int)opt.WallMode + 1);
                            opt.Save();
                            return;
                        }

                        if ((int)opt.WallMode > 0 && opt.WallsUpKeybind.IsPressed(e.Controls.Input))
                        {
                            opt.WallMode = (WallDisplay)((int)opt.WallMode - 1);
                            opt.Save();
                            return;
                        }

                        // Floors are kept in the range 0 to 4. Each bound is checked before the
                        // increment or decrement, both here and in the floor buttons below.
                        if (opt.CurrentFloor < 4)
                        {
                            // && binds tighter than ||, so this is (trigger held and D-pad up) or
                            // the floor-up keybind.
                            if (rightPressed && e.Controls.Input.IsPressed(Buttons.DPadUp) || opt.FloorUpKeybind.IsPressed(e.Controls.Input))
                            {
                                opt.CurrentFloor++;
                                opt.Save();
                                return;
                            }
                        }

                        if (opt.CurrentFloor > 0)
                        {
                            if (rightPressed && e.Controls.Input.IsPressed(Buttons.DPadDown) || opt.FloorDownKeybind.IsPressed(e.Controls.Input))
                            {
                                opt.CurrentFloor--;
                                opt.Save();
                            }
                        }
                    }
                }
            });
            // One image per wall display. The loop captures its own display, so each click sets
            // exactly that mode.
            for (var i = 0; i < Options.WallDisplays.Length; i++)
            {
                var display = Options.WallDisplays[i];
                var image = panel.AddChild(new Image(Anchor.AutoInlineIgnoreOverflow, new Vector2(10f), TextureHandler.UiTexture[7 + (int)display, 0], false)
                {
                    CanBeMoused = true,
                    OnPressed = _ =>
                    {
                        opt.WallMode = display;
                        opt.Save();
                    }
                });
                // The active mode shows green and the others gray. Each is dimmed to 75% unless
                // the mouse is over it.
                image.OnUpdated = (e, _) => image.Color = (opt.WallMode == display ? Microsoft.Xna.Framework.Color.Green : Microsoft.Xna.Framework.Color.Gray) * (e.IsMouseOver ? 1f : 0.75f);
                image.AddTooltip(new Tooltip(Localization.Get(LnCategory.Ui, "WallDisplay" + display)) { ParagraphTextScale = 0.05f });
                // Only the first image carries the right-stick hint, because that stick cycles
                // through all modes.
                if (i == 0)
                    image.AddChild(Menus.GamepadHint(Anchor.BottomLeft, o => Buttons.RightStick, new Vector2(-5f)));
            }
            // Two floor buttons, up first (down == false) then down. Only the up button gets the
            // 2-unit left offset and the right-trigger hint.
            foreach (var down in new[] { false, true })
            {
                var image = panel.AddChild(new Image(Anchor.AutoInlineIgnoreOverflow, new Vector2(10f), TextureHandler.UiTexture[down ? 1 : 0, 6], false)
                {
                    CanBeMoused = true,
                    OnPressed = _ =>
                    {
                        if (down)
                        {
                            if (opt.CurrentFloor > 0)
                            {
                                opt.CurrentFloor--;
                                opt.Save();
                            }
                        }
                        else
                        {
                            if (opt.CurrentFloor < 4)
                            {
                                opt.CurrentFloor++;
                                opt.Save();
                            }
                        }
                    },
                    PositionOffset = down ? Vector2.Zero : new Vector2(2f, 0f),
                });
                image.OnUpdated = (e, _) => image.Color = Microsoft.Xna.Framework.Color.Gray * (e.IsMouseOver ? 1f : 0.75f);
                image.AddTooltip(new Tooltip(Localization.Get(LnCategory.Ui, "Floor" + (down ? "Down" : "Up"))) { ParagraphTextScale = 0.05f });
                if (!down)
                    image.AddChild(Menus.GamepadHint(Anchor.BottomLeft, o => o.RightTrigger, new Vector2(-5f)));
            }
            // A priority of -10 puts the camera menu behind the other children of top for drawing
            // and input order.
            top.AddChild(CreateCameraRotationMenu()).Priority = -10;
            top.AddChild(Notifications.CreateContent());

            // build tools
            buildView = Main.AddChild(new Group(Anchor.BottomLeft, Vector2.One, true)
            {
                CanBeMoused = false,
                IsHidden = true,
                OnUpdated = (e, _) =>
                {
                    // Build-mode input is handled only while the build view is shown.
                    if (e.IsHidden)
                        return;

                    // Toggles the grid with its keybind unless a text field has focus, or with
                    // plain D-pad up when the right trigger is not held (trigger plus D-pad up
                    // changes floors) and nothing is selected.
                    if ((opt.GridKeybind.IsPressed(e.Controls.Input) && !e.System.IsTextFieldSelected()) || (!e.Controls.Input.IsDown(opt.RightTrigger) && e.Controls.Input.IsPressed(Buttons.DPadUp) && e.Controls.SelectedElement == null))
                    {
                        opt.ShowBuildModeGrid = !opt.ShowBuildModeGrid;
                        opt.Save();
                    }

                    if (e.Controls.IsAutoNavMode)
                    {
                        // B with nothing selected jumps to the last pressed build item, or else to
                        // the first selectable item. When something is selected, or no item
                        // exists, it falls through and jumps to the last pressed tool.
                        if (e.Controls.Input.IsPressed(opt.BButton))
                        {
                            if (e.Root.SelectedElement == null)
                            {
                                // A remembered item whose System is null has been removed from the
                                // UI, so the first selectable BuildContent child is used in its
                                // place.
                                var last = gamepadLastItem?.System != null ? gamepadLastItem : BuildContent.GetChildren(c => c.CanBeSelected, true).FirstOrDefault();
                                if (last != null)
                                {
                                    e.Root.SelectElement(last);
                                    gamepadLastItem = null;
                                    return; // found one
                                }
                            }

                            // The remembered tool is used once and then cleared. The next time B
                            // falls through here it is refilled with the first selectable element
                            // in the build view.
                            gamepadLastTool ??= buildView.GetChildren(c => c.CanBeSelected, true).FirstOrDefault();
                            if (gamepadLastTool != null)
                            {
                                gamepadLastTool.Root.SelectElement(gamepadLastTool);
                                gamepadLastTool = null;
                                return; // found one
                            }
                        }
                        else if (e.Controls.Input.IsPressed(opt.YButton))
                        {
                            // Y toggles focus: with nothing selected it enters BuildZoom's first
                            // selectable child, and from inside BuildZoom it clears the selection.
                            if (e.Root.SelectedElement == null)
                            {
                                var first = BuildZoom.GetChildren(c => c.CanBeSelected, true).FirstOrDefault();
                                e.Root.SelectElement(first);
                            }
                            else if (e.Root.SelectedElement.GetParentTree().Contains(BuildZoom))
                            {
                                e.Root.SelectElement(null);
                            }
                        }
                    }
                },
            });
            {
                var toolPanel = buildView.AddChild(new Panel(Anchor.AutoLeft, new Vector2(70f, 64f), Vector2.Zero, false, false, true)
                {
                    Texture = Menus.MenuBackground(1, 0, 1, 1),
                    ChildPadding = new Padding(3f, 5f, 3f, 5f),
                });
                // Tools are split by DisplayAsTab. Those without it become square buttons in the
                // left panel and the rest become tabs above it. Both kinds record themselves in
                // gamepadLastTool when pressed.
                foreach (var tool in Tool.BuildTools.Where(t => !t.DisplayAsTab))
                {
                    var button = toolPanel.AddChild(new Button(Anchor.AutoInline, new Vector2(20f), null, Localization.Get(LnCategory.Ui, tool.GetType().Name))
                    {
                        OnPressed = e =>
                        {
                            game.CurrentTool = tool;
                            gamepadLastTool = e;
                        },
                        Padding = new Padding(1f),
                        ChildPadding = new Padding(2f),
                        AutoNavGroup = "Tools",
                        Tooltip = { DisplayInAutoNavMode = true, Delay = TimeSpan.Zero, },
                    });
                    button.AddChild(new Image(Anchor.Center, Vector2.One, tool.Texture, false) { CanBeMoused = false });
                    // Lets each tool customize its own button after creation.
                    tool.OnButtonCreated(button);
                }

                // Raised 12 units above the row. CanAutoAnchorsAttach is false so later
                // auto-anchored siblings such as BuildContent do not position themselves relative
                // to this group.
                var tabs = buildView.AddChild(new Group(Anchor.TopLeft, new Vector2(1f, 52f), true) { PositionOffset = new Vector2(0f, -12f), CanAutoAnchorsAttach = false, CanBeMoused = false });
                foreach (var tool in Tool.BuildTools.Where(t => t.DisplayAsTab))
                {
                    var button = tabs.AddChild(new Button(Anchor.AutoInlineIgnoreOverflow, new Vector2(15f, 12f), null, Localization.Get(LnCategory.Ui, tool.GetType().Name))
                    {
                        Padding = new Padding(1f, 0f, 0f, 0f),
                        Texture = Menus.MenuBackground(0, 0, 2, 1),
                        OnPressed = e =>
                        {
                            game.CurrentTool = tool;
                            gamepadLastTool = e;
                        },
                        AutoNavGroup = "Tools",
                        Tooltip = { DisplayInAutoNavMode = true, Delay = TimeSpan.Zero, },
                    });
                    button.AddChild(new Image(Anchor.TopLeft, Vector2.One, tool.Texture, false) { CanBeMoused = false });
                    tool.OnButtonCreated(button);
                }
            }
            BuildContent = buildView.AddChild(new Panel(Anchor.AutoInlineIgnoreOverflow, Vector2.One, new Vector2(0f, 14f), false, true, true)
            {
                ChildPadding = new Padding(2f, 5f, 2f, 2f),
                Texture = Menus.MenuBackground(1, 0, 1, 1),
                OnChildAdded = (c, o) => o.AndChildren(e =>
                {
                    e.AutoNavGroup = "BuildContent";
                    // A pressable element gets an extra handler that clears the selection and
                    // remembers the element, so B can return to it later.
                    if (e.OnPressed != null)
                        e.OnPressed += p =>
                        {
                            p.Root.SelectElement(null);
                            gamepadLastItem = e;
                        };
                    else
                    {
                        // A non-pressable element inherits the panel's OnChildAdded, so children
                        // added to it later are also tagged and hooked in the same way.
                        e.OnChildAdded += c.OnChildAdded;
                    }
                })
            });
            // BuildContent fills the width left between the 70-unit tool panel and the 70-unit
            // zoom panel. For example, a 960-pixel area at scale 2 gives 960 / 2 - 140 = 340
            // units.
            buildView.OnAreaUpdated += e => BuildContent.Size = new Vector2(e.DisplayArea.Width / e.Scale - 70f - 70f, 50f);

            // bottom right
            buildBottomRight = Main.AddChild(new Group(Anchor.BottomRight, Vector2.One, true)
            {
                SetWidthBasedOnChildren = true,
                CanBeMoused = false,
                IsHidden = true,
            });

            buildBottomRight.AddChild(ControlsHint.CreateContent(Anchor.AutoRight));
            BuildZoom = buildBottomRight.AddChild(new Panel(Anchor.AutoRight, new Vector2(70f, 60f), Vector2.Zero, true, false, true)
            {
                Texture = Menus.MenuBackground(0, 0, 1, 1),
                TreatSizeAsMinimum = true,
                OnChildAdded = (z, o) => o.AndChildren(e =>
                {
                    e.AutoNavGroup = "BuildZoom";
                    e.OnChildAdded += z.OnChildAdded;
                })
            });

            var lotPanel = Main.AddChild(new Group(Anchor.TopLeft, Vector2.One, true) { SetWidthBasedOnChildren = true, CanBeMoused = false });
            lotType = lotPanel.AddChild(new Panel(Anchor.AutoLeft, new Vector2(70f), Vector2.Zero, true, false, true)
            {
                ChildPadding = new Padding(2f, 5f, 2f, 5f),
                Texture = Menus.MenuBackground(1, 1, 1, 1),
                IsHidden = true,
            });
            lotEmployments = lotPanel.AddChild(new Group(Anchor.AutoInlineIgnoreOverflow, Vector2.One, true) { SetWidthBasedOnChildren = true, IsHidden = true });

            // Raised only after every panel exists, so subscribers can safely add to Main,
            // BuildContent or BuildZoom.
            OnInitialized?.Invoke();
        }

        /// <summary>
        /// true enters build mode, selecting the move tool and rebuilding the lot panel. false
        /// returns to the play-mode tool and hides every build-mode group. Both paths clear the
        /// undo stack.
        /// </summary>
        internal static void OpenBuildMode(bool open)
        {
            var game = GameImpl.Instance;
            if (open)
            {
                game.CurrentTool = Tool.MoveTool;

                // The lot panels are emptied before rebuilding. This method calls itself after a
                // lot type change or a switch back into build mode, and without this the entries
                // would pile up.
                lotType.RemoveChildren();
                lotEmployments.RemoveChildren();

                buildView.IsHidden = false;
                lotType.IsHidden = false;
                lotEmployments.IsHidden = false;
                buildBottomRight.IsHidden = false;

                var lot = game.CurrentLot;
                // The name field writes every edit straight into lot.Name. A null name starts out
                // as an empty field.
                lotType.AddChild(new TextField(Anchor.AutoLeft, new Vector2(1f, 13f))
                {
                    TextColor = Microsoft.Xna.Framework.Color.Black,
                    OnTextChange = (_, v) => lot.Name = v,
                    Padding = new Padding(0f, 0f, 0f, 1f),
                    AutoNavGroup = "Tools",
                }).SetText(lot.Name ?? string.Empty, false);
                // The type can be changed through a dropdown only when no household lives on the
                // lot. Otherwise it is shown as fixed text.
                if (lot.Household == null)
                {
                    var options = lotType.AddChild(new Dropdown(Anchor.AutoLeft, new Vector2(1f, 12f), lot.Type.DisplayName) { AutoNavGroup = "Tools" });
                    foreach (var type in LotType.Types.Values.OrderBy(t => t.DisplayName))
                    {
                        var paragraph = new Paragraph(Anchor.AutoLeft, 1f, type.DisplayName, false)
                        {
                            CanBeMoused = true,
                            CanBeSelected = true,
                            PositionOffset = new Vector2(0f, 1f),
                            OnPressed = _ =>
                            {
                                // Asks for confirmation only when the type actually changes and
                                // the current type has employments. The prompt lists the people
                                // currently employed, skipping slots with no person.
                                if (lot.Type != type && lot.Type.Employments != null)
                                {
                                    var areYouSureGroup = new CoveringGroup(true, null, true, true);
                                    var areYouSurePanel = areYouSureGroup.AddChild(new Panel(Anchor.Center, new Vector2(100f), Vector2.Zero, true, false, true));
                                    areYouSurePanel.AddChild(new Paragraph(Anchor.AutoLeft, 1f, Localization.Get(LnCategory.Ui, "LotTypeSwitchAreYouSure", string.Join(", ", lot.Type.Employments.Select(e => e.GetCurrentPerson(game.CurrentMap, lot)?.FullName).Where(n => n != null))), false));
                                    areYouSurePanel.AddChild(new VerticalSpace(2f));
                                    areYouSurePanel.AddChild(new Button(Anchor.AutoCenter, new Vector2(50f, 12f), Localization.Get(LnCategory.Ui, "Yes")) { OnPressed = _ =>
                                    {
                                        areYouSureGroup.Close(true);
                                        lot.Type = type;
                                        // Rebuilds the whole panel so the requirements, price
                                        // warning and employment menu match the new type.
                                        OpenBuildMode(true);
                                    } });
                                    game.UiSystem.Add("AreYouSure", areYouSureGroup);
                                }
                                else
                                {
                                    lot.Type = type;
                                    OpenBuildMode(true);
                                }
                            }
                        };
                        paragraph.OnMouseEnter += _ => paragraph.TextColor = new Microsoft.Xna.Framework.Color(100, 100, 100);
                        paragraph.OnMouseExit += _ => paragraph.TextColor = Microsoft.Xna.Framework.Color.Black;
                        options.AddElement(paragraph);
                    }
                }
                else
                    lotType.AddChild(new Paragraph(Anchor.AutoLeft, 1f, lot.Type.DisplayName, false));
                lotType.AddChild(new VerticalSpace(2f));
                lotType.AddChild(new Paragraph(Anchor.AutoLeft, 1f, _ => Localization.Get(LnCategory.Ui, "LotValue", lot.GetPrice().ToString("C")), false));
                // For an unoccupied residential lot, the paragraph is recomputed each time it is
                // shown. It shows a red warning once the price exceeds 30000 and is empty
                // otherwise.
                if (lot.Type.IsResidential && lot.Household == null)
                    lotType.AddChild(new Paragraph(Anchor.AutoLeft, 1f, _ => lot.GetPrice() > 30000f ? "<c Red>" + Localization.Get(LnCategory.Ui, "NotStarterHome") + "</c>" : string.Empty, false) { TextScale = 0.05f });
                if (lot.Type.RequiredFurniture.Length > 0)
                {
                    lotType.AddChild(new VerticalSpace(2f));
                    lotType.AddChild(new Paragraph(Anchor.AutoLeft, 1f, Localization.Get(LnCategory.Ui, "LotRequirements"), false));
                    foreach (var (predicate, amount, name) in lot.Type.RequiredFurniture)
                    {
                        lotType.AddChild(new Paragraph(Anchor.AutoLeft, 1f, _ =>
                        {
                            // A requirement counts as met when at least amount furniture objects
                            // on the lot match its predicate. For example, amount 2 with one match
                            // shows the x icon.
                            var check = lot.GetObjects<Objects.Furniture>().Count(f => predicate(f)) >= amount;
                            return $"{(check ? "<i check>" : "<i x>")} {amount} {Localization.Get(LnCategory.BuildMode, name)}";
                        }, false));
                    }
                }
                lotType.AddChild(new VerticalSpace(2f));
                lotType.AddChild(new Button(Anchor.AutoCenter, new Vector2(40f, 12f), Localization.Get(LnCategory.Ui, "Export"))
                {
                    OnPressed = _ =>
                    {
                        var exported = game.CurrentLot.Export();
                        Menus.OpenExportMenu(Lot.GetCustomLotsFolder(), exported, lot.Name, "ExportLot", "LotExportException", "1033379", true);
                    },
                    AutoDisableCondition = _ => !game.CanSwitchGameModes(),
                    AutoNavGroup = "Tools",
                }).AddTooltip((Paragraph.TextCallback)Menus.GetModeSwitchTooltip).Delay = TimeSpan.Zero;
                lotType.AddChild(new Button(Anchor.AutoCenter, new Vector2(40f, 12f), Localization.Get(LnCategory.Ui, "Import"))
                {
                    OnPressed = _ => Menus.OpenImportMenu(g =>
                    {
                        // Each exported lot becomes a panel with a preview, its size and price,
                        // and an Import button. The tuples are handed back to OpenImportMenu.
                        var panels = Lot.GetExportedLots().Select(kv =>
                        {
                            var (file, exported, name, flag) = kv;
                            var panel = new Panel(Anchor.AutoLeft, Vector2.One, Vector2.Zero, true, false, true) { Padding = new Padding(0f, 0.5f) };
                            var preview = Menus.CreateLotPreview(GameImpl.Instance.CurrentMap, file.FullName, new Point(256, 128), 1f, Microsoft.Xna.Framework.Color.Transparent, true);
                            panel.AddChild(new Image(Anchor.AutoLeft, new Vector2(0.6f, 40f), _ => preview() is { } tex ? new TextureRegion(tex) : null, false)
                            {
                                // The preview texture is disposed when its image leaves the UI, so
                                // closed import menus do not keep textures alive.
                                OnRemovedFromUi = _ => preview()?.Dispose()
                            });
                            var covered = exported.GetCoveredArea();
                            panel.AddChild(new Paragraph(Anchor.TopRight, 1f, $"{name}\n{Localization.Get(LnCategory.Ui, "LotSize", covered.Width, covered.Height)}\n{Localization.Get(LnCategory.Ui, "LotPrice", exported.GetPrice().ToString("C"))}", false) { PositionOffset = new Vector2(2f), Alignment = TextAlignment.Right });
                            panel.AddChild(new Button(Anchor.AutoRight, new Vector2(40f, 12f), Localization.Get(LnCategory.Ui, "Import"))
                            {
                                PositionOffset = new Vector2(0f, 2f),
                                OnPressed = _ =>
                                {
                                    // Importing always asks first when the current type has
                                    // employments, whether or not the imported lot changes
                                    // anything. The import menu g is closed only after a
                                    // successful import.
                                    if (lot.Type.Employments != null)
                                    {
                                        var areYouSureGroup = new CoveringGroup(true, null, true, true);
                                        var areYouSurePanel = areYouSureGroup.AddChild(new Panel(Anchor.Center, new Vector2(100f), Vector2.Zero, true, false, true));
                                        areYouSurePanel.AddChild(new Paragraph(Anchor.AutoLeft, 1f, Localization.Get(LnCategory.Ui, "LotImportAreYouSure", string.Join(", ", lot.Type.Employments.Select(e => e.GetCurrentPerson(game.CurrentMap, lot)?.FullName).Where(n => n != null))), false));
                                        areYouSurePanel.AddChild(new VerticalSpace(2f));
                                        areYouSurePanel.AddChild(new Button(Anchor.AutoCenter, new Vector2(50f, 12f), Localization.Get(LnCategory.Ui, "Yes")) { OnPressed = _ =>
                                        {
                                            areYouSureGroup.Close(true);
                                            lot.Import(exported, name, false, false);
                                            g.Close(true);
                                        } });
                                        game.UiSystem.Add("AreYouSure", areYouSureGroup);
                                    }
                                    else
                                    {
                                        lot.Import(exported, name, false, false);
                                        g.Close(true);
                                    }
                                },
                                IsDisabled = !lot.CanImport(exported)
                            }).AddTooltip(_ => !lot.CanImport(exported) ? Localization.Get(LnCategory.Ui, "CannotImportLot") : string.Empty);
                            return (panel, file, (object)exported, flag);
                        });
                        return panels;
                    }, Lot.GetCustomLotsFolder(), "lots"),
                    AutoDisableCondition = _ => !game.CanSwitchGameModes(),
                    AutoNavGroup = "Tools",
                    PositionOffset = new Vector2(0f, 1f),
                }).AddTooltip((Paragraph.TextCallback)Menus.GetModeSwitchTooltip).Delay = TimeSpan.Zero;
                if (lot.Type.Employments != null)
                    lotEmployments.AddChild(LotEmployment.GetMenu(Anchor.TopLeft, game.CurrentMap, lot.Type.Employments, lot)).AndChildren(e => e.AutoNavGroup = "Tools");

                // Focuses the first selectable build element right away, so gamepad navigation has
                // a starting point.
                var first = buildView.GetChildren(e => e.CanBeSelected, true).FirstOrDefault();
                first?.Root.SelectElement(first);
            }
            else
            {
                game.CurrentTool = Tool.PlayModeTool;
                buildView.IsHidden = true;
                lotType.IsHidden = true;
                lotEmployments.IsHidden = true;
                buildBottomRight.IsHidden = true;
            }

            // Runs in both directions, so undo history never carries across a switch between
            // modes.
            UndoRedoStack.Clear();
        }

        /// <summary>
        /// Creates the clock, weekday and money panel. Each paragraph uses a text callback, so it
        /// keeps following the current map and household after it is built.
        /// </summary>
        internal static Panel CreateTimeAndDayPanel(Anchor anchor)
        {
            var panel = new Panel(anchor, new Vector2(60f, 30f), Vector2.Zero, false, false, true)
            {
                Texture = Menus.MenuBackground(0, 1, 1, 1),
            };
            panel.AddChild(new Paragraph(Anchor.TopCenter, 1f, _ => GameImpl.Instance.CurrentMap.Time.ToTimestampString(), true)
            {
                PositionOffset = new Vector2(0f, -4f),
            });
            panel.AddChild(new Paragraph(Anchor.AutoCenter, 1f, _ => Localization.Get(LnCategory.Ui, GameImpl.Instance.CurrentMap.Time.Weekday().ToString()), true));
            // Holds the money seen on the previous update. It is null while there is no household,
            // so the first reading after one appears sets a baseline instead of showing a change.
            float? lastMoney = null;
            var moneyPar = panel.AddChild(new Paragraph(Anchor.AutoCenter, 1f, _ => GameImpl.Instance.CurrentHousehold == null ? string.Empty : GameImpl.Instance.Money.ToString("C"), true)
            {
                PositionOffset = new Vector2(0f, 2f),
                CanBeMoused = true,
            });
            moneyPar.OnUpdated += delegate
            {
                if (GameImpl.Instance.CurrentHousehold == null)
                    lastMoney = null;
                else
                {
                    var m = GameImpl.Instance.Money;
                    lastMoney ??= m;
                    // lastMoney is never null at this point, so this is simply m - lastMoney. For
                    // example, a change from 100 to 85 gives -15 and adds a red "-15" label.
                    if ((m - lastMoney ?? 0f) != 0f)
                    {
                        moneyPar.AddChild(new Paragraph(Anchor.CenterRight, float.MaxValue, $"<b>{m - lastMoney.Value:C}</b>", true)
                        {
                            TextColor = (m - lastMoney ?? 0f) > 0f ? Microsoft.Xna.Framework.Color.Green : Microsoft.Xna.Framework.Color.Red,
                            PositionOffset = new Vector2(-8f, 0f),
                            OnUpdated = (p, _) =>
                            {
                                // Each floating label rises 0.45 units and fades 0.015 alpha per
                                // update, and removes itself after about 67 updates once alpha
                                // reaches 0.
                                p.PositionOffset += new Vector2(0f, -0.45f);
                                p.DrawAlpha -= 0.015f;
                                if (p.DrawAlpha <= 0f)
                                    p.Parent.RemoveChild(p);
                            }
                        });
                        // The baseline moves to the new amount, so each change is shown exactly
                        // once.
                        lastMoney = m;
                    }
                }
            };
            moneyPar.AddTooltip(Localization.Get(LnCategory.Ui, "TinyBucksInfo"));

            return panel;
        }

        /// <summary>
        /// Drops every static UI reference so a later Initialize starts fresh. OnInitialized
        /// subscribers are not cleared.
        /// </summary>
        internal static void Dispose()
        {
            Main = null;
            BuildContent = BuildZoom = null;
            buildView = null;
            lotType = null;
            lotEmployments = null;
            buildBottomRight = null;
            gamepadLastTool = null;
            gamepadLastItem = null;
        }

        internal static Panel CreateCameraRotationMenu()
        {
            var opt = Options.Instance;
            var game = GameImpl.Instance;
            var panel = new Panel(Anchor.AutoRight, Vector2.One, Vector2.Zero, true, false, true)
            {
                Texture = Menus.MenuBackground(0, 1, 1, 1),
                SetWidthBasedOnChildren = true,
                ChildPadding = new Padding(3f, 2f, 2f, 2f),
            };
            // Two buttons, counterclockwise first. The rotate keybind presses the counterclockwise
            // one when Shift is held and the clockwise one otherwise, because the Shift state is
            // compared against ccw.
            foreach (var ccw in new[] { true, false })
            {
                var image = panel.AddChild(new Image(Anchor.AutoInlineIgnoreOverflow, new Vector2(10f), TextureHandler.UiTexture[14 + (ccw ? 0 : 1), 4], false)
                {
                    CanBeMoused = true,
                    OnPressed = _ => game.RotateCamera(ccw),
                    OnUpdated = (e, _) =>
                    {
                        // Ignored while a text field is selected, so typing does not rotate the
                        // camera.
                        if (opt.RotateCameraKeybind.IsPressed(game.InputHandler) && game.InputHandler.IsModifierKeyDown(ModifierKey.Shift) == ccw && !e.System.IsTextFieldSelected())
                            e.OnPressed(e);
                    }
                });
                // Added with +=, so it runs alongside the keybind handler above instead of
                // replacing it. The button is dimmed to 75% unless the mouse is over it.
                image.OnUpdated += (e, _) => image.Color = Microsoft.Xna.Framework.Color.White * (e.IsMouseOver ? 1f : 0.75f);
                new Tooltip(Localization.Get(LnCategory.Ui, "RotateCamera" + (ccw ? "Ccw" : "Cw")), image).ParagraphTextScale = 0.05f;
                if (ccw)
                    image.AddChild(Menus.GamepadHint(Anchor.BottomLeft, o => o.RightTrigger, new Vector2(-6f)));
            }

            return panel;
        }
    }
}
