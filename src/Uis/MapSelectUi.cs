/*
 * Runs the map-selection screen. Initialize must run first: it builds a full-screen root group, a
 * hidden details panel, the top-right buttons and the map-wide employment menu. Update then turns
 * clicks or A presses outside the UI into a hovered lot through GetHoveredLot and hands it to
 * SelectLot. SelectLot refills the details panel with actions that fit the lot, and some of these
 * open the split and import dialogs, which call SelectLot again to refresh it. The static fields
 * are shared by all these methods; Dispose removes the root group and resets them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MLEM.Formatting;
using MLEM.Input;
using MLEM.Misc;
using MLEM.Startup;
using MLEM.Textures;
using MLEM.Ui;
using MLEM.Ui.Elements;
using TinyLife.Objects;
using TinyLife.Utilities;
using TinyLife.World;
namespace TinyLife.Uis;

static class MapSelectUi {
    /// <summary>
    /// The lot whose details the panel shows, or null while the panel is hidden; in this code it is
    /// assigned by SelectLot and Dispose.
    /// </summary>
    public static Lot SelectedLot;

    private static Group background;
    private static Panel mainPanel;

    public static void Initialize(UiSystem ui) {
        // The root covers the whole screen but can't be moused itself, so only its children catch
        // the cursor.
        background = new Group(Anchor.TopLeft, Vector2.One, false) {CanBeMoused = false};
        ui.Add("MapSelection", background);

        // Starts hidden; SelectLot clears and refills its children and toggles IsHidden.
        mainPanel = background.AddChild(new Panel(Anchor.BottomLeft, new Vector2(80F), Vector2.Zero, true) {
            Texture = Menus.MenuBackground(1, 0, 1, 1),
            IsHidden = true
        });

        // Anchored top-right and sized from its children, so the row grows leftwards as buttons
        // are added.
        var topRow = background.AddChild(new Group(Anchor.TopRight, Vector2.One, true) {
            SetWidthBasedOnChildren = true,
            CanBeMoused = false,
        });

        var topRowChildren = topRow.AddChild(new Panel(Anchor.AutoRight, Vector2.One, Vector2.Zero, true) {
            Texture = Menus.MenuBackground(0, 1, 1, 1),
            ChildPadding = new Padding(4, 2, 2, 4),
            SetWidthBasedOnChildren = true,
        });
        topRowChildren.AddChild(Menus.CreateMapSwitchButton());
        // The offset of 1 leaves a small gap between neighbouring buttons in the row.
        topRowChildren.AddChild(Notifications.CreateButton()).PositionOffset = new Vector2(1, 0);
        topRowChildren.AddChild(Menus.CreateInGameMenuButton()).PositionOffset = new Vector2(1, 0);

        topRow.AddChild(InGameUi.CreateCameraRotationMenu());

        topRow.AddChild(Notifications.CreateContent());

        // The employment menu for map-wide employments on the current map, placed top-left.
        var content = background.AddChild(LotEmployment.GetMenu(Anchor.TopLeft, GameImpl.Instance.CurrentMap, LotEmployment.MapWideEmployments, null));
        // Gives the menu gamepad focus: while it is the active root, the left trigger is held and
        // none of its descendants is selected, the first selectable descendant gets selected.
        content.OnUpdated += (_, _) => {
            if (!content.IsActiveRoot()) return;

            if (!content.Controls.Input.IsDown(Options.Instance.LeftTrigger) || content.GetChildren(null, true).Any(c => c.IsSelected)) return;

            content.Root.SelectElement(content.GetChildren(c => c.CanBeSelected, true).FirstOrDefault());
        };
        // Buttons in the menu can only be selected while the left trigger is held, so gamepad
        // navigation enters the menu only through the trigger.
        foreach (var button in content.GetChildren<Button>(null, true)) {
            button.OnUpdated += (e, _) => e.CanBeSelected = e.Controls.Input.IsDown(Options.Instance.LeftTrigger);
        }

        // The gamepad hint for the left trigger goes into the menu's last direct child.
        var hint = content.GetChildren().Last();
        hint.AddChild(Menus.GamepadHint(Anchor.TopLeft, o => o.LeftTrigger, new Vector2(11)));

        background.AddChild(ControlsHint.CreateContent(Anchor.BottomRight));
    }

    public static void Update(GameTime time) {
        // A left click or A press off the UI picks whatever lot is under the cursor. A null
        // result, from a press over no lot, hides the panel through SelectLot. Pressing the
        // already selected lot again doesn't rebuild the panel.
        if(!GameImpl.Instance.IsCursorOnUi() && MlemGame.Input.IsAnyPressed(MouseButton.Left, Options.Instance.AButton)) {
            var lot = GetHoveredLot();
            if(lot != SelectedLot)
                SelectLot(lot);
        }

        // B closes the panel only while the panel is the active root, so B pressed while a dialog
        // is open over it leaves the selection alone.
        if(MlemGame.Input.IsPressed(Options.Instance.BButton) && SelectedLot != null && mainPanel.IsActiveRoot()) {
            SelectLot(null);
        }
    }

    public static Lot GetHoveredLot() {
        // Maps the cursor through the camera into world space; ToPoint then gives the integer
        // position used for the map's lot lookup.
        var pos = GameImpl.Instance.Camera.ToWorldPos(GameImpl.Instance.CursorPosition).ToWorldPos();

        Lot lot = null;
        lot = GameImpl.Instance.CurrentMap.GetLot(pos.ToPoint());
        return lot;
    }

    public static void Dispose() {
        // The null-conditional chain short-circuits when Initialize hasn't run or Dispose was
        // already called, so the removal is skipped then.
        background?.System?.Remove(background.Root.Name);
        background = null;
        mainPanel = null;
        SelectedLot = null;
    }

    /// <summary>
    /// Shows a dialog for splitting a household in two. Members are moved between a left column
    /// (staying) and a right column (leaving) by pressing their buttons. The locals peopleToRemove
    /// and moneyToRemove hold the split and are read by every closure below. With newLot, the
    /// leaving group becomes a household on that lot and pays its price; without it, the group is
    /// exported to a file and leaves the map. onDone receives the dialog group, and closing it is
    /// left to the caller.
    /// </summary>
    public static void OpenSplitMenu(Lot lot, Lot newLot = null, Action<CoveringGroup> onDone = null) {
        var household = lot.Household;

        var peopleToRemove = new List<Person>();
        float moneyToRemove = 0;
        var group = new CoveringGroup();
        // This local panel hides the static mainPanel inside this method.
        var mainPanel = group.AddChild(new Panel(Anchor.Center, new Vector2(200), Vector2.Zero, true));

        var cols = mainPanel.MakeColumns(new Vector2(1, 130), 2);
        var col1Top = cols[0].AddChild(new Paragraph(Anchor.AutoCenter, 1, Localization.Get(LnCategory.Ui, "CurrentHousehold"), true));
        col1Top.Padding = new Padding(0, 0, 0, 2);
        var col2Top = cols[1].AddChild(new Paragraph(Anchor.AutoCenter, 1, Localization.Get(LnCategory.Ui, "HouseholdToExport"), true));
        col2Top.Padding = new Padding(0, 0, 0, 2);

        mainPanel.AddChild(new VerticalSpace(2));
        // The two radio buttons are kept mutually exclusive by the handlers below. Left checked
        // means the current household keeps clothes and furniture storage; right checked means it
        // moves to the new one.
        var storageCols = mainPanel.MakeColumns(new Vector2(1), 2, true);
        var leftStorage = storageCols[0].AddChild(new RadioButton(Anchor.TopCenter, new Vector2(.9F, 12), Localization.Get(LnCategory.Ui, "KeepsStorage"), true));
        var rightStorage = storageCols[1].AddChild(new RadioButton(Anchor.TopCenter, new Vector2(.9F, 12), Localization.Get(LnCategory.Ui, "KeepsStorage"), false));
        leftStorage.OnCheckStateChange = (_, v) => rightStorage.Checked = !v;
        rightStorage.OnCheckStateChange = (_, v) => leftStorage.Checked = !v;

        mainPanel.AddChild(new VerticalSpace(2));
        var moneyCols = mainPanel.MakeColumns(new Vector2(1), 3, true);
        // Money left behind, clamped at zero because moneyToRemove can exceed the household's
        // money. For example, with money 5000 and a lot price of 20000, moving everyone sets
        // moneyToRemove to 25000 and this shows 0.
        var moneyPanel = moneyCols[0].AddChild(new Paragraph(Anchor.TopCenter, 1, p => Math.Max(0, household.Money - moneyToRemove).ToString("C"), true));
        moneyPanel.Padding = new Padding(0, 12, 2, 2);
        var moneyRightPanel = moneyCols[2].AddChild(new Paragraph(Anchor.TopCenter, 1, p => moneyToRemove.ToString("C"), true));
        moneyRightPanel.Padding = new Padding(12, 0, 2, 2);
        var moneyField = moneyCols[1].AddChild(new TextField(Anchor.AutoCenter, new Vector2(.9F, 12), TextField.OnlyNumbers) {TextColor = Color.Black});
        // Step size for the arrow buttons; the field only accepts digits and starts at 1000.
        moneyField.SetText(1000);

        var moneyMulLeft = moneyCols[0].AddChild(new Button(Anchor.TopRight, new Vector2(12), "<"));
        moneyMulLeft.OnPressed = _ => {
            if (moneyField.Text.Length > 0) {
                // Lowers the amount to transfer by one step but never below zero: with 600 to
                // transfer and a step of 1000, 600 is subtracted and the result is 0.
                moneyToRemove -= Math.Min(moneyToRemove, int.Parse(moneyField.Text));
            }
        };
        var moneyMulRight = moneyCols[2].AddChild(new Button(Anchor.TopLeft, new Vector2(12), ">"), 0);
        moneyMulRight.OnPressed = _ => {
            if (moneyField.Text.Length > 0) {
                // Raises the amount by one step, capped at what is left. When moving to a new lot
                // with every member leaving, the old lot's price also counts as available. For
                // example, money 5000, 4500 already moved and a step of 1000 add only 500.
                var remainingMoneyAfterBuying = household.Money - moneyToRemove;
                if (newLot != null && peopleToRemove.Count >= household.Members.Count()) {
                    remainingMoneyAfterBuying += lot.GetPrice();
                }
                moneyToRemove += Math.Min(remainingMoneyAfterBuying, int.Parse(moneyField.Text));
            }
        };

        // Shows the new lot's name and price, which the leaving household must cover.
        if(newLot != null)
            mainPanel.AddChild(new Paragraph(Anchor.AutoCenter, 1, Localization.Get(LnCategory.Ui, "NewLotPrice", newLot.GetPrice().ToString("C"), newLot.Name), true)).PositionOffset = new Vector2(0, 2);

        mainPanel.AddChild(new VerticalSpace(2));

        // Done stays disabled unless several rules hold. The leaving group must be non-empty and
        // contain an adult. Any members who stay must include an adult. With a new lot, the money
        // moved must reach that lot's price.
        mainPanel.AddChild(new Button(Anchor.AutoCenter, new Vector2(50, 12), Localization.Get(LnCategory.Ui, "Done")) {
            OnPressed = _ => {
                // With a new lot the household is added to that lot's map; otherwise it is a plain
                // Household on the old lot's map that exists only to be exported.
                var newHousehold = newLot != null ? newLot.Map.AddHousehold(newLot) : new Household(lot.Map, null);
                // The new lot's price comes out of the moved money: moving 12000 for a lot costing
                // 10000 leaves 2000.
                newHousehold.Money = moneyToRemove - (newLot?.GetPrice() ?? 0);
                foreach(var member in peopleToRemove)
                    newHousehold.Add(member);
                // Storage is copied here and only cleared from the old household after the export
                // and member moves below.
                if (rightStorage.Checked) {
                    newHousehold.ClothesStorage.UnionWith(household.ClothesStorage);
                    newHousehold.FurnitureStorage.UnionWith(household.FurnitureStorage);
                }

                // The description carries over only when every member leaves.
                if(peopleToRemove.Count >= household.Members.Count())
                    newHousehold.Description = household.Description;

                // Without a new lot, the split-off household is exported. This happens before its
                // members are removed from the old household and from the map, so the naming dialog
                // can't be dismissed: the file is the only place they are kept.
                if(newLot == null) CharacterCreator.ExportHousehold(newHousehold, false, true, "ExportHouseholdSplit", false);

                // Members leave the old household in every case. Exported members are also taken
                // off the map, while members moving to a new lot walk to a random spot at their
                // new home.
                foreach(var member in peopleToRemove) {
                    household.Remove(member);
                    if (newLot == null) member.Map.RemoveObject(member);
                    else member.GoToRandomHomeLocation();
                }

                // The old household pays out the money moved, and loses its storage when the
                // storage went with the split.
                household.Money -= moneyToRemove;
                if (rightStorage.Checked) {
                    household.ClothesStorage.Clear();
                    household.FurnitureStorage.Clear();
                }

                onDone?.Invoke(group);
            },
            AutoDisableCondition = _ => (peopleToRemove.Count <= 0 || !Household.HasAdult(peopleToRemove)) ||
                (peopleToRemove.Count < household.Members.Count() && !Household.HasAdult(household.Members.Except(peopleToRemove))) ||
                (newLot != null && moneyToRemove < newLot.GetPrice()),
        });

        // Adds a button for a person to column col. Pressing it removes that button and calls Add
        // again with the other column, (col + 1) % 2 (0 becomes 1, 1 becomes 0), so each move
        // creates a fresh button whose handler knows its new side.
        void Add(Person person, int col) {
            var colElem = cols[col];
            var button = colElem.AddChild(new Button(Anchor.AutoCenter, new Vector2(.9F, 12), null) {
                PositionOffset = new Vector2(0, 1),
                ChildPadding = new Padding(4, 2),
                OnPressed = e => {
                    colElem.RemoveChild(e);
                    Add(person, (col + 1) % 2);
                    if(col == 1){
                        // Moving back left caps the transfer at the household's money. Once nobody
                        // is leaving, the money and storage choices reset to their starting state.
                        peopleToRemove.Remove(person);
                        moneyToRemove = Math.Min(household.Money, moneyToRemove);
                        if (peopleToRemove.Count <= 0) {
                            moneyToRemove = 0;
                            leftStorage.Checked = true;
                            rightStorage.Checked = false;
                        }
                    }else{
                        peopleToRemove.Add(person);
                        if(peopleToRemove.Count >= household.Members.Count()) {
                            // When everyone leaves, all the money plus the old lot's price is
                            // moved and the storage goes along. For example, money 5000 and a lot
                            // price of 20000 give 25000.
                            moneyToRemove = household.Money + lot.GetPrice();
                            leftStorage.Checked = false;
                            rightStorage.Checked = true;
                        }
                    }
                },
            });
            button.AddChild(new Image(Anchor.AutoLeft, new Vector2(8), new TextureRegion(person.Portrait)));
            // The name shrinks by the 8 units of the portrait next to it and is truncated when too
            // long.
            button.AddChild(new Paragraph(Anchor.AutoInlineIgnoreOverflow, 1, person.FullName) {AutoSizeAddedAbsolute = new Vector2(-8, 0), TruncateIfLong = true});
        }
        // Every member starts in the left column, so at first nobody leaves.
        foreach(var person in household.Members)
            Add(person, 0);

        // Shown under the name "SplitMenu", with the game paused while it is open.
        GameImpl.Instance.UiSystem.Add("SplitMenu", group).SetPauseGame();
    }

    /// <summary>
    /// Stores the lot and rebuilds the panel from scratch. A lot with a residential household
    /// offers Play, Merge, Split and Delete; a residential lot without one offers Create and
    /// Import; any lot without a household offers Build. Null hides the panel.
    /// </summary>
    private static void SelectLot(Lot lot) {
        var game = GameImpl.Instance;

        SelectedLot = lot;
        mainPanel.RemoveChildren();

        if(lot != null) {
            mainPanel.IsHidden = false;
            mainPanel.AddChild(new Paragraph(Anchor.AutoLeft, 1, "<b>" + lot.Name));
            // Type name followed by the lot's size in tiles, such as "(12x8)".
            mainPanel.AddChild(new Paragraph(Anchor.AutoLeft, 1, $"{lot.Type.DisplayName} ({lot.Area.Width}x{lot.Area.Height})"));
            mainPanel.AddChild(new Paragraph(Anchor.AutoLeft, 1, Localization.Get(LnCategory.Ui, "LotValue", lot.GetPrice().ToString("C"))));

            if(lot.Type.IsResidential && lot.Household != null) {
                mainPanel.AddChild(new VerticalSpace(2));
                foreach(var member in lot.Household.Members) {
                    mainPanel.AddChild(new Image(Anchor.AutoLeft, new Vector2(8), new TextureRegion(member.Portrait)));
                    mainPanel.AddChild(new Paragraph(Anchor.AutoInlineIgnoreOverflow, 1, member.FullName) {AutoSizeAddedAbsolute = new Vector2(-8, 0)});
                }

                mainPanel.AddChild(new VerticalSpace(2));
                // A fixed-height, texture-less area for the description, with gamepad scrolling
                // for long texts.
                var descriptionPanel = mainPanel.AddChild(new Panel(Anchor.AutoLeft, new Vector2(1, 40), Vector2.Zero, false, true, false) {
                    ChildPadding = new Padding(0),
                    Texture = null,
                });
                descriptionPanel.AddGamepadScrolling();
                // An empty or whitespace-only description is replaced by an italic placeholder.
                descriptionPanel.AddChild(new Paragraph(Anchor.AutoLeft, 1, string.IsNullOrWhiteSpace(lot.Household.Description) ? "<i>" + Localization.Get(LnCategory.Ui, "NoHouseholdDescription") : lot.Household.Description) {
                    TextScale = .05F
                });

                mainPanel.AddChild(new VerticalSpace(4));
                mainPanel.AddChild(new Button(Anchor.AutoLeft, new Vector2(1, 12), Localization.Get(LnCategory.Ui, "Play")) {
                    PositionOffset = new Vector2(0, 1),
                    OnPressed = _ => Menus.Transition(() => {
                        // Runs inside the menu transition: the household and lot are set before
                        // the mode switch.
                        game.CurrentHousehold = lot.Household;
                        game.CurrentLot = lot;
                        game.SwitchGameMode(GameImpl.GameMode.InGameHousehold);
                    })
                });
                mainPanel.AddChild(new Button(Anchor.AutoLeft, new Vector2(1, 12), Localization.Get(LnCategory.Ui, "MergeHousehold")) {
                    PositionOffset = new Vector2(0, 1),
                    OnPressed = _ => {
                        // Merging reuses the import dialog with the existing household as its
                        // target.
                        OpenImportMenu(lot, lot.Household);
                    }
                });
                mainPanel.AddChild(new Button(Anchor.AutoLeft, new Vector2(1, 12), Localization.Get(LnCategory.Ui, "SplitHousehold")) {
                    PositionOffset = new Vector2(0, 1),
                    OnPressed = _ => {
                        // After a split the game is saved, the panel is rebuilt for the changed
                        // household, and then the dialog is closed.
                        OpenSplitMenu(lot, null, g => {
                            SaveHandler.Save(GameImpl.Instance);
                            SelectLot(lot);
                            g.Close(true);
                        });
                    }
                });
                mainPanel.AddChild(new Button(Anchor.AutoLeft, new Vector2(1, 12), Localization.Get(LnCategory.Ui, "DeleteHousehold")) {
                    PositionOffset = new Vector2(0, 1),
                    OnPressed = e => {
                        var areYouSureGroup = new CoveringGroup();
                        var panel = areYouSureGroup.AddChild(new Panel(Anchor.Center, new Vector2(100), Vector2.Zero, true));
                        panel.AddChild(new Paragraph(Anchor.AutoLeft, 1, Localization.Get(LnCategory.Ui, "DeleteHouseholdAreYouSure", lot.Household.Name)));
                        panel.AddChild(new VerticalSpace(2));
                        panel.AddChild(new Button(Anchor.AutoCenter, new Vector2(50, 12), Localization.Get(LnCategory.Ui, "Yes")) {
                            OnPressed = _ => {
                                // Each member is prepared for permanent removal, taken off the map
                                // and then out of the household; afterwards the panel is rebuilt.
                                foreach (var plr in lot.Household.Members) {
                                    plr.PrepareForPermanentRemoval();
                                    plr.Map.RemoveObject(plr);
                                    lot.Household.Remove(plr);
                                }
                                areYouSureGroup.Close(true);
                                SelectLot(lot);
                            }
                        });
                        e.System.Add("AreYouSure", areYouSureGroup);
                    }
                });
            }else{
                if(lot.Type.IsResidential) {
                    mainPanel.AddChild(new VerticalSpace(2));
                    mainPanel.AddChild(new Paragraph(Anchor.AutoLeft, 1, Localization.Get(LnCategory.Ui, "EmptyHousehold")));
                }

                mainPanel.AddChild(new VerticalSpace(4));
                if (lot.Type.IsResidential) {
                    var createElement = mainPanel.AddChild(new Button(Anchor.AutoLeft, new Vector2(1, 12), Localization.Get(LnCategory.Ui, "CreateHousehold")) {
                        PositionOffset = new Vector2(0, 1),
                        OnPressed = _ => Menus.Transition(() => {
                            GameImpl game = GameImpl.Instance;
                            // A new household starts with 30000 and pays for the lot unless lots
                            // are free. A lot costing 12000 leaves it 18000.
                            Household household = game.CurrentMap.AddHousehold(lot);
                            Person person = CharacterCreator.CreatePerson(game.CurrentMap, household);
                            household.Money = 30000;
                            if (!Debug.FreeLots) household.Money -= lot.GetPrice();
                            game.CurrentHousehold = household;
                            game.CurrentLot = lot;

                            CharacterCreator.Open(person, true);
                        })
                    });
                    // Lots dearer than the starting 30000 can't get a new household unless lots
                    // are free, so the starting money can't go below zero; the tooltip shows at
                    // once.
                    if (!Debug.FreeLots && lot.GetPrice() > 30000) {
                        createElement.IsDisabled = true;
                        createElement.AddTooltip(Localization.Get(LnCategory.Ui, "TooExpensiveForNewHousehold")).Delay = TimeSpan.Zero;
                    }
                    mainPanel.AddChild(new Button(Anchor.AutoLeft, new Vector2(1, 12), Localization.Get(LnCategory.Ui, "ImportHousehold")) {
                        PositionOffset = new Vector2(0, 1),
                        OnPressed = _ => {
                            OpenImportMenu(lot, null);
                        }
                    });
                }
                // Build mode is available for any lot without a household, residential or not.
                mainPanel.AddChild(new Button(Anchor.AutoLeft, new Vector2(1, 12), Localization.Get(LnCategory.Ui, "Build")) {
                    PositionOffset = new Vector2(0, 1),
                    OnPressed = _ => Menus.Transition(() => {
                        game.CurrentLot = lot;
                        game.SwitchGameMode(GameImpl.GameMode.BuildOnly);
                    })
                });
            }

            // Selects the first selectable control in the rebuilt panel so a gamepad can act on it
            // right away.
            mainPanel.Root.SelectElement(mainPanel.GetChildren(c => c.CanBeSelected, true).FirstOrDefault());
        } else {
            mainPanel.IsHidden = true;
        }
    }

    /// <summary>
    /// Lists the exported households from the custom households folder, each with a drawn preview,
    /// name, money, optional description and an Import button. With a null existingHousehold the
    /// import creates a new household on the lot that pays the lot's price; otherwise the members
    /// merge into the given household.
    /// </summary>
    private static void OpenImportMenu(Lot lot, Household existingHousehold) {
        Menus.OpenImportMenu(g => Household.GetExportedHouseholds().Select(kv => {
            (FileInfo file, ExportedHousehold exported, string fullName, bool hasStorage) = kv;
            var preview = Menus.CreateHouseholdPreview(file.FullName, true);
            var infoPanel = new Panel(Anchor.AutoLeft, Vector2.One, Vector2.Zero, true) { Padding = new Padding(0, .5F) };
            infoPanel.AddChild(new Group(Anchor.AutoLeft, new Vector2(.5F, 30), false) {CanBeMoused = false,
                OnDrawn = (e, _, batch, _) => preview((batch, e.DisplayArea.Location, e.DisplayArea.Width, e.Scale))
            });
            infoPanel.AddChild(new Paragraph(Anchor.TopRight, 1, $"{fullName}\n{exported.Money:C}") {PositionOffset = new Vector2(5), Alignment = TextAlignment.Right});
            if(!string.IsNullOrWhiteSpace(exported.Description))
                infoPanel.AddChild(new Paragraph(Anchor.AutoLeft, 1, exported.Description) {PositionOffset = new Vector2(0, 2), Alignment = TextAlignment.Center, TextScale = .05F});
            // Import is disabled for a new household when its money is below the lot price (unless
            // lots are free) or it has no adult. For a merge it is disabled when the total passes
            // 8, with pregnant members counting twice: 6 existing plus one pregnant and one other
            // member gives 9.
            infoPanel.AddChild(new Button(Anchor.AutoRight, new Vector2(40, 12), Localization.Get(LnCategory.Ui, "Import")) {
                PositionOffset = new Vector2(0, 2),
                OnPressed = e => {
                    var game = GameImpl.Instance;
                    // Regular visitors are gathered from all loaded maps and matched by id. If any
                    // exported member matches one, the player chooses whether the import keeps
                    // those visitors or deletes them.
                    var visitors = game.CurrentMaps.Values.SelectMany(m => m.GetRegularVisitors()).ToArray();
                    bool IsVisitor(Person m) => visitors.Any(m.IsIdMatch);
                    void Import(bool useExistingVisitors) {
                        var newHousehold = existingHousehold ?? game.CurrentMap.AddHousehold(lot);

                        newHousehold.Import(exported, useExistingVisitors);
                        // Only a newly created household pays for the lot; a merge costs nothing.
                        if (!Debug.FreeLots && existingHousehold == null) newHousehold.Money -= lot.GetPrice();

                        // Closing the dialog and rebuilding the panel are deferred to the next
                        // update, so they run outside the button handler that triggered them.
                        Coroutine.CoroutineHandler.InvokeLater(CoroutineEvents.Update, () => {
                            g.Close(true);
                            SelectLot(lot);
                        });
                    }
                    if(exported.Members.Any(IsVisitor)) {
                        var sureGroup = new CoveringGroup();
                        var thisPanel = sureGroup.AddChild(new Panel(Anchor.Center, new Vector2(100), Vector2.Zero, true));
                        thisPanel.AddChild(new Paragraph(Anchor.AutoLeft, 1, Localization.Get(LnCategory.Ui, "HouseholdImportDeleteVisitors")));
                        thisPanel.AddChild(new VerticalSpace(2));
                        thisPanel.AddChild(new Button(Anchor.AutoCenter, new Vector2(80, 12), Localization.Get(LnCategory.Ui, "DeleteVisitors")) {
                            OnPressed = _ => {
                                sureGroup.Close(true);
                                Import(false);
                            }
                        });
                        thisPanel.AddChild(new Button(Anchor.AutoCenter, new Vector2(80, 12), Localization.Get(LnCategory.Ui, "ImportVisitors")) {
                            PositionOffset = new Vector2(0, 1),
                            OnPressed = _ => {
                                sureGroup.Close(true);
                                Import(true);
                            }
                        });

                        e.System.Add("AreYouSure", sureGroup);
                    } else Import(false);
                },
                IsDisabled = existingHousehold == null ? (!Debug.FreeLots && exported.Money < lot.GetPrice()) || !Household.HasAdult(exported.Members) : (existingHousehold.TotalMemberAmount + exported.Members.Sum(p => p.IsPregnant ? 2 : 1)) > 8,
            });

            // Each row is handed back with its file, the exported data as an object and whether it
            // has storage.
            return (infoPanel, file, (object) exported, hasStorage);
        }), Household.GetCustomHouseholdsFolder(), "households");
    }
}
