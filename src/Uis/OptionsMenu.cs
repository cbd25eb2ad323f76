/*
 * Builds a tabbed options screen whose tab contents are rebuilt from scratch each time a tab is
 * chosen. Initialize creates the covering group, one navigation button per Tab value and a single
 * scrolling panel, then calls OpenTab, which clears that panel and fills it with widgets for the
 * chosen tab. Every widget callback writes straight into the shared Options or PerSaveOptions
 * instance; some also call Apply so the change takes effect at once, and the whole options file is
 * saved when the menu's group leaves the UI. The static selectedTab links the tab icons, the
 * shoulder-button navigation and OpenTab, so every tab switch must go through OpenTab to keep them
 * in step.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DynamicEnums;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MLEM.Extensions;
using MLEM.Formatting;
using MLEM.Input;
using MLEM.Misc;
using MLEM.Startup;
using MLEM.Textures;
using MLEM.Ui;
using MLEM.Ui.Elements;
using TinyLife.Mods;
using TinyLife.Objects;
using TinyLife.Utilities;
using TinyLife.World;
using Button = MLEM.Ui.Elements.Button;
using Element = MLEM.Ui.Elements.Element;
using Group = MLEM.Ui.Elements.Group;
using Keybind = MLEM.Input.Keybind;
using Panel = MLEM.Ui.Elements.Panel;

namespace TinyLife.Uis;

/// <summary>
/// Static screen builder; all state lives in two static fields, so only one options menu's tab
/// selection is tracked at a time.
/// </summary>
internal static class OptionsMenu {
    /// <summary>
    /// Declaration order matters: it sets the order of the navigation buttons and of
    /// shoulder-button stepping, and each value's integer also picks the column of its icon in the
    /// UI texture sheet.
    /// </summary>
    public enum Tab {
        General,
        Accessibility,
        Audio,
        Gameplay,
        Controls,
        Hints,
        Sets,
        CustomContent
    }

    /// <summary>
    /// Last tab passed to OpenTab. It is read every frame by the icon tint callbacks and by the
    /// shoulder handler, and it keeps its value after the menu closes.
    /// </summary>
    private static Tab selectedTab;
    /// <summary>
    /// Set whenever the mods checkbox is changed through this menu and not cleared anywhere in this
    /// class, so the restart notice keeps showing for the rest of the process, even after the menu
    /// is reopened.
    /// </summary>
    private static bool modsDisabledChanged;

    /// <summary>
    /// Creates the menu and adds it to the UI as "Options". allowLanguageSwitch is passed on to
    /// every OpenTab call so the General tab knows whether to offer the language dropdown, and
    /// tabToOpen is the first tab shown.
    /// </summary>
    public static void Initialize(UiSystem ui, bool allowLanguageSwitch, Tab tabToOpen) {
        // The covering group gets a condition that holds only while no nested Button has its
        // "Active" data flag set to true.
        var group = new CoveringGroup(true, g => !g.GetChildren<Button>(null, true).Any(c => c.GetData<bool>("Active")));
        // Saving on removal persists every change made in any tab, including the ones that only
        // set a field without calling Apply.
        group.OnRemovedFromUi += _ => Options.Instance.Save();

        // Fixed-size centred container holding the tab strip and the content panel; it is not
        // mouse-targetable itself, so only its children react to the pointer.
        var anchor = group.AddChild(new Group(Anchor.Center, new(150f)) { CanBeMoused = false });
        // The tab strip is 12 units tall and offset by -12 so it sits directly above the content
        // panel instead of pushing it down.
        var navigation = anchor.AddChild(new Group(Anchor.TopLeft, new(1f, 12f), false) { PositionOffset = new(3f, -12f) });
        // The single content panel reused by all tabs; OpenTab empties and refills it rather than
        // creating new panels.
        var panel = anchor.AddChild(new Panel(Anchor.AutoLeft, new(150f), Vector2.Zero, false, true));
        panel.AddGamepadScrolling();

        // Values come back in declaration order, and tabs.Length is used below as the bound for
        // shoulder navigation.
        var tabs = DynamicEnums.EnumHelper.GetValues<Tab>();
        foreach (var tab in tabs) {
            // Buttons are laid out inline left to right, 15 units wide each, with the localized
            // tab name as tooltip.
            var button = navigation.AddChild(new Button(Anchor.AutoInlineIgnoreOverflow, new(15f, 12f), tooltipText: Localization.Get(LnCategory.Ui, tab.ToString())) { Padding = new Padding(1f, 0f, 0f, 0f) });
            button.Texture = Menus.MenuBackground(0, 0, 2, 1);
            // foreach gives each iteration its own tab variable, so each button's closure opens
            // its own tab.
            button.OnPressed = _ => OpenTab(ui, panel, tab, allowLanguageSwitch);
            // Not selectable, so gamepad auto-navigation skips the strip and stays inside the
            // content; tabs are switched with the shoulder buttons instead.
            button.CanBeSelected = false;

            // The icon is re-tinted on every update: green for the tab matching selectedTab, gray
            // otherwise, so the highlight follows any OpenTab call, including the shoulder buttons
            // and the Controls link.
            button.AddChild(new Image(Anchor.TopLeft, Vector2.One, TextureHandler.UiTexture[(int)tab, 10]) {
                OnUpdated = (e, _) => ((Image)e).Color = selectedTab == tab ? Color.Green : Color.Gray,
                CanBeMoused = false
            });
        }

        // Shoulder buttons step one tab at a time without wrapping. For example, at Controls (4)
        // RightShoulder opens Hints (5), while at CustomContent (7) the check 7 < 7 fails and
        // nothing happens; at General (0) LeftShoulder is likewise ignored.
        navigation.OnUpdated += (e, _) => {
            if ((int)selectedTab > 0 && e.Controls.Input.IsPressed(Buttons.LeftShoulder))
                OpenTab(ui, panel, (Tab)((int)selectedTab - 1), allowLanguageSwitch);
            else if ((int)selectedTab < tabs.Length - 1 && e.Controls.Input.IsPressed(Buttons.RightShoulder))
                OpenTab(ui, panel, (Tab)((int)selectedTab + 1), allowLanguageSwitch);
        };
        // Right-shoulder hint flows inline after the last tab button.
        navigation.AddChild(Menus.GamepadHint(Anchor.AutoInlineIgnoreOverflow, _ => Buttons.RightShoulder, new(1f)));
        // Left-shoulder hint is pinned top-left with a -12 offset, placing it just left of the
        // first tab button.
        navigation.AddChild(Menus.GamepadHint(Anchor.TopLeft, _ => Buttons.LeftShoulder, new Vector2(-12f, 1f)));

        // The group is added before the first tab is opened, so the element selection at the end
        // of OpenTab runs against the panel's UI root.
        ui.Add("Options", group);

        // First fill of the panel, which also sets selectedTab so the correct icon turns green
        // straight away.
        OpenTab(ui, panel, tabToOpen, allowLanguageSwitch);
    }

    /// <summary>
    /// Rebuilds the content panel for one tab. The order matters: selectedTab is updated first, all
    /// old children are removed, then a heading and the tab's widgets are added, and finally the
    /// first selectable element gets focus.
    /// </summary>
    private static void OpenTab(UiSystem ui, Panel panel, Tab tab, bool allowLanguageSwitch) {
        selectedTab = tab;

        // Removing every child also drops the previous tab's closures, so widgets never outlive
        // the tab that created them.
        panel.RemoveChildren();

        panel.AddChild(new Paragraph(Anchor.AutoLeft, 1f, Localization.Get(LnCategory.Ui, tab.ToString()), true) { TextScale = 0.07f });
        panel.AddChild(new VerticalSpace(3f));

        var game = GameImpl.Instance;
        var opt = Options.Instance;
        // May be null; the Gameplay and Hints tabs check for this and show a notice instead of
        // per-save settings.
        var perSaveOpt = PerSaveOptions.Instance;
        
        switch (tab) {
            case Tab.General: {
                // The language dropdown appears only when the caller allowed it.
                if (allowLanguageSwitch) {
                    var lang = panel.AddChild(new Dropdown(Anchor.AutoLeft, new(1f, 12f), string.Empty));
                    // The label is recomputed on every draw. A known language shows its icon tag
                    // and name, while an unknown code shows "???" instead of failing the lookup.
                    lang.Text.GetTextCallback = _ => Localization.Get(LnCategory.Ui, "Language", Localization.LanguageNames.TryGetValue(opt.Language, out var l) ? $"<i {opt.Language}> {l}" : "???");

                    // The first dropdown entry is a non-interactive help line, dimmed and padded
                    // below so it reads as a header above the language choices.
                    lang.AddElement(new Paragraph(Anchor.AutoLeft, 1f, Localization.Get(LnCategory.Ui, "HelpLocalize", "https://link.example/translate")) { Padding = new Padding(0f, 0f, 0f, 2f), TextColor = Color.DimGray });
                    // Languages are listed alphabetically by display name, not by code.
                    foreach (var (key, name) in Localization.LanguageNames.OrderBy(kv => kv.Value)) {
                        var option = new Paragraph(Anchor.AutoLeft, 1f, $"<i {key}> {name}") { CanBeMoused = true, CanBeSelected = true, PositionOffset = new(0f, 1f) };
                        option.OnPressed = _ => {
                            // Picking a language stores and applies it, then re-enters the current
                            // game mode and builds this menu again on the same tab, so every
                            // widget is recreated with strings in the new language.
                            Menus.Transition(() => {
                                opt.Language = key;
                                opt.Apply();
                                game.SwitchGameMode(game.Mode);
                                Initialize(ui, true, tab);
                            });
                        };
                        // Hover feedback: darker gray while the pointer is over the entry, black
                        // again when it leaves.
                        option.OnMouseEnter += e => ((Paragraph)e).TextColor = new Color(100, 100, 100);
                        option.OnMouseExit += e => ((Paragraph)e).TextColor = Color.Black;
                        lang.AddElement(option);
                    }

                    panel.AddChild(new VerticalSpace(2f));
                }

                var autoSaveDropdown = panel.AddChild(new Dropdown(Anchor.AutoLeft, new(1f, 12f), string.Empty));
                // The label looks up a localization key built from the stored seconds, for example
                // 300 gives "AutoSaveInterval300".
                autoSaveDropdown.Text.GetTextCallback = _ => Localization.Get(LnCategory.Ui, "AutoSaveInterval") + ": " + Localization.Get(LnCategory.Ui, $"AutoSaveInterval{opt.AutoSaveIntervalSeconds}");
                // These are the only intervals offered; each entry's text uses the same key
                // pattern as the dropdown label.
                foreach (var secs in new[]{30, 60, 180, 300, 600}) {
                    var option = new Paragraph(Anchor.AutoLeft, 1f, Localization.Get(LnCategory.Ui, $"AutoSaveInterval{secs}")) { CanBeMoused = true, CanBeSelected = true, PositionOffset = new(0f, 1f) };
                    // Stores the interval and closes the dropdown. No Apply call is made here; the
                    // value is written to disk by the save on close.
                    option.OnPressed = _ => {
                        opt.AutoSaveIntervalSeconds = secs;
                        autoSaveDropdown.IsOpen = false;
                    };
                    // Uses the captured option rather than casting the event element; each
                    // iteration has its own option variable.
                    option.OnMouseEnter += _ => option.TextColor = new Color(100, 100, 100);
                    option.OnMouseExit += _ => option.TextColor = Color.Black;
                    autoSaveDropdown.AddElement(option);
                }
                panel.AddChild(new VerticalSpace(2f));

                // Display-related checkboxes call Apply so the change shows at once; BlurZoomedOut
                // below only sets its field.
                panel.AddChild(new Checkbox(Anchor.AutoLeft, new(1f, 12f), Localization.Get(LnCategory.Ui, "Fullscreen"), opt.Fullscreen) { OnCheckStateChange = (_, v) => { opt.Fullscreen = v; opt.Apply(); } });
                panel.AddChild(new Checkbox(Anchor.AutoLeft, new(1f, 12f), Localization.Get(LnCategory.Ui, "VSync"), opt.VSync) { OnCheckStateChange = (_, v) => { opt.VSync = v; opt.Apply(); } });
                // The info tooltip is also shown in auto-nav mode, so gamepad users who focus the
                // box can read it too.
                panel.AddChild(new Checkbox(Anchor.AutoLeft, new(1f, 12f), Localization.Get(LnCategory.Ui, "KeyboardLighting"), opt.KeyboardLighting) { OnCheckStateChange = (_, v) => { opt.KeyboardLighting = v; opt.Apply(); } }).AddTooltip(Localization.Get(LnCategory.Ui, "KeyboardLightingInfo")).DisplayInAutoNavMode = true;
                panel.AddChild(new Checkbox(Anchor.AutoLeft, new(1f, 12f), Localization.Get(LnCategory.Ui, "RoundCameraPosition"), opt.RoundCameraPosition) { OnCheckStateChange = (_, v) => { opt.RoundCameraPosition = v; opt.Apply(); } }).AddTooltip(Localization.Get(LnCategory.Ui, "RoundCameraPositionInfo")).DisplayInAutoNavMode = true;
                panel.AddChild(new Checkbox(Anchor.AutoLeft, new(1f, 12f), Localization.Get(LnCategory.Ui, "BlurZoomedOut"), opt.BlurZoomedOut) { OnCheckStateChange = (_, v) => opt.BlurZoomedOut = v });

                break;
            }
            case Tab.Accessibility: {
                // Checkboxes without Apply only update the option field; the ones that call Apply
                // push the change right away.
                panel.AddChild(new Checkbox(Anchor.AutoLeft, new(1f, 12f), Localization.Get(LnCategory.Ui, "UiAnimations"), opt.UiAnimations) { OnCheckStateChange = (_, v) => opt.UiAnimations = v });
                panel.AddChild(new Checkbox(Anchor.AutoLeft, new(1f, 12f), Localization.Get(LnCategory.Ui, "HideHangingObjects"), opt.HideHangingObjects) { OnCheckStateChange = (_, v) => opt.HideHangingObjects = v }).AddTooltip(Localization.Get(LnCategory.Ui, "HideHangingObjectsInfo")).DisplayInAutoNavMode = true;
                panel.AddChild(new Checkbox(Anchor.AutoLeft, new(1f, 12f), Localization.Get(LnCategory.Ui, "TransparentTooltips"), opt.TransparentTooltips) { OnCheckStateChange = (_, v) => { opt.TransparentTooltips = v; opt.Apply(); } });
                panel.AddChild(new Checkbox(Anchor.AutoLeft, new(1f, 12f), Localization.Get(LnCategory.Ui, "InstantTooltips"), opt.InstantTooltips) { OnCheckStateChange = (_, v) => { opt.InstantTooltips = v; opt.Apply(); } }).AddTooltip(Localization.Get(LnCategory.Ui, "InstantTooltipsInfo")).DisplayInAutoNavMode = true;
                panel.AddChild(new Checkbox(Anchor.AutoLeft, new(1f, 12f), Localization.Get(LnCategory.Ui, "LongerNotifications"), opt.LongerNotifications) { OnCheckStateChange = (_, v) => opt.LongerNotifications = v }).AddTooltip(Localization.Get(LnCategory.Ui, "LongerNotificationsInfo")).DisplayInAutoNavMode = true;
                panel.AddChild(new Checkbox(Anchor.AutoLeft, new(1f, 12f), Localization.Get(LnCategory.Ui, "PronounsInFront"), opt.PronounsInFront) { OnCheckStateChange = (_, v) => opt.PronounsInFront = v }).AddTooltip(Localization.Get(LnCategory.Ui, "PronounsInFrontInfo")).DisplayInAutoNavMode = true;
                panel.AddChild(new Checkbox(Anchor.AutoLeft, new(1f, 12f), Localization.Get(LnCategory.Ui, "HighlightTinies"), opt.HighlightTinies) { OnCheckStateChange = (_, v) => opt.HighlightTinies = v });

                panel.AddChild(new VerticalSpace(2f));
                // The slider runs from 0 to 0.75 and is offset by 0.75, so the UI scale spans 0.75
                // to 1.5. A stored scale of 1.2 puts the slider at 0.45.
                var uiScaleScroll = new Slider(Anchor.AutoLeft, new(0.8f, 10f), 5, 0.75f) { CurrentValue = opt.UiScale - 0.75f };
                // The scale is checked every frame but applied only once the user stops dragging
                // and the value differs. Applying during the drag would rescale the UI, and with
                // it the slider, under the pointer.
                uiScaleScroll.OnUpdated = (e, _) => {
                    var scroll = (ScrollBar)e;
                    var current = scroll.CurrentValue + 0.75f;
                    if (!scroll.IsBeingScrolled) {
                        if (opt.UiScale != current) {
                            opt.UiScale = current;
                            opt.Apply();
                        }
                    }
                };
                // Each scroll step changes the scale by 5 percentage points.
                uiScaleScroll.StepPerScroll = .05f;
                // Shows the slider's value, not the stored option, so the percentage updates live
                // while dragging; 0.45 + 0.75 = 1.2 shows "120%".
                panel.AddChild(new Paragraph(Anchor.AutoLeft, 1f, _ => $"{Localization.Get(LnCategory.Ui, "UiScale")}: {(int)((uiScaleScroll.CurrentValue + 0.75f) * 100f)}%"));
                panel.AddChild(uiScaleScroll);
                panel.AddChild(new Button(Anchor.AutoInlineIgnoreOverflow, new(.2f, 10f), Localization.Get(LnCategory.Ui, "Reset")) {
                    Padding = new Padding(1f, 0f, 0f, 0f),
                    OnPressed = _ => {
                        // 0.25 + 0.75 = 1, so the slider and the stored scale both show 100%.
                        // Because UiScale is already 1 after Apply, the next OnUpdated sees no
                        // difference and does not apply again.
                        uiScaleScroll.CurrentValue = 0.25f;
                        opt.UiScale = 1f;
                        opt.Apply();
                    }
                });

                panel.AddChild(new VerticalSpace(2f));
                // The slider runs from 0 to 1 with a 0.5 offset, giving cursor scales from 0.5 to
                // 1.5, and it uses the same apply-after-drag pattern as the UI scale.
                var cursorScroll = new Slider(Anchor.AutoLeft, new(0.8f, 10f), 5, 1f) { CurrentValue = opt.CursorScale - 0.5f };
                cursorScroll.OnUpdated = (e, _) => {
                    var scroll = (ScrollBar)e;
                    var current = scroll.CurrentValue + 0.5f;
                    if (!scroll.IsBeingScrolled) {
                        if (opt.CursorScale != current) {
                            opt.CursorScale = current;
                            opt.Apply();
                        }
                    }
                };
                cursorScroll.StepPerScroll = .05f;
                panel.AddChild(new Paragraph(Anchor.AutoLeft, 1f, _ => $"{Localization.Get(LnCategory.Ui, "CursorScale")}: {(int)((cursorScroll.CurrentValue + 0.5f) * 100f)}%"));
                panel.AddChild(cursorScroll);
                panel.AddChild(new Button(Anchor.AutoInlineIgnoreOverflow, new(.2f, 10f), Localization.Get(LnCategory.Ui, "Reset")) {
                    Padding = new Padding(1f, 0f, 0f, 0f),
                    OnPressed = _ => {
                        // Resetting does nothing when the cursor scale is already 1; otherwise the
                        // slider is set to 0.5, which maps back to 1 after the offset.
                        if (opt.CursorScale != 1f) {
                            cursorScroll.CurrentValue = 0.5f;
                            opt.CursorScale = 1f;
                            opt.Apply();
                        }
                    }
                });

                panel.AddChild(new VerticalSpace(2f));
                // No offset here: the slider value is the brightness increase itself, from 0 to
                // 0.5, written on every change without Apply, so the label reads 0% to 50%.
                var brightness = new Slider(Anchor.AutoLeft, new(1f, 10f), 5, 0.5f) { CurrentValue = opt.BrightnessIncrease };
                brightness.OnValueChanged = (_, v) => opt.BrightnessIncrease = v;
                brightness.StepPerScroll = .05f;
                panel.AddChild(new Paragraph(Anchor.AutoLeft, 1f, _ => $"{Localization.Get(LnCategory.Ui, "BrightnessIncrease")}: {(int)(brightness.CurrentValue * 100f)}%"));
                panel.AddChild(brightness);

                panel.AddChild(new VerticalSpace(8f));
                // The "<l>" tag makes the text a link whose action switches to the Controls tab
                // through OpenTab, so selectedTab and the tab icons update too.
                panel.AddChild(new Paragraph(Anchor.AutoCenter, 1f, "<l>" + Localization.Get(LnCategory.Ui, "EditControls") + "</l>", true) {
                    LinkAction = (_, _) => OpenTab(ui, panel, Tab.Controls, allowLanguageSwitch)
                });
                break;
            }
            case Tab.Audio: {
                panel.AddChild(new Paragraph(Anchor.AutoLeft, 1f, "<b>" + Localization.Get(LnCategory.Ui, "MusicOptions")));
                panel.AddChild(new VerticalSpace(2f));
                // Volume labels read the stored option rather than the slider; this works because
                // every slider writes its value back on each change.
                panel.AddChild(new Paragraph(Anchor.AutoLeft, 1f, _ => $"{Localization.Get(LnCategory.Ui, "MusicVolume")}: {(int)(opt.MusicVolume * 100f)}%"));
                // Music and master sound volume call Apply; the world, speech, sting and
                // soundscape volumes below only set their fields.
                panel.AddChild(new Slider(Anchor.AutoLeft, new(1f, 10f), 5, 1f) { OnValueChanged = (_, v) => { opt.MusicVolume = v; opt.Apply(); }, CurrentValue = opt.MusicVolume, StepPerScroll = .05f });
                panel.AddChild(new VerticalSpace(2f));
                panel.AddChild(new Checkbox(Anchor.AutoLeft, new(1f, 12f), Localization.Get(LnCategory.Ui, "InGameMusic"), opt.InGameMusic) { OnCheckStateChange = (_, v) => opt.InGameMusic = v }).AddTooltip(Localization.Get(LnCategory.Ui, "InGameMusicInfo"));
                panel.AddChild(new VerticalSpace(8f));

                panel.AddChild(new Paragraph(Anchor.AutoLeft, 1f, "<b>" + Localization.Get(LnCategory.Ui, "SoundOptions")));
                panel.AddChild(new VerticalSpace(2f));
                panel.AddChild(new Paragraph(Anchor.AutoLeft, 1f, _ => $"{Localization.Get(LnCategory.Ui, "MasterSoundVolume")}: {(int)(opt.SoundVolume * 100f)}%"));
                panel.AddChild(new Slider(Anchor.AutoLeft, new(1f, 10f), 5, 1f) { OnValueChanged = (_, v) => { opt.SoundVolume = v; opt.Apply(); }, CurrentValue = opt.SoundVolume, StepPerScroll = .05f });
                panel.AddChild(new VerticalSpace(8f));
                panel.AddChild(new Paragraph(Anchor.AutoLeft, 1f, _ => $"{Localization.Get(LnCategory.Ui, "WorldSoundVolume")}: {(int)(opt.WorldSoundVolume * 100f)}%"));
                panel.AddChild(new Slider(Anchor.AutoLeft, new(1f, 10f), 5, 1f) { OnValueChanged = (_, v) => opt.WorldSoundVolume = v, CurrentValue = opt.WorldSoundVolume, StepPerScroll = .05f });
                panel.AddChild(new VerticalSpace(2f));
                panel.AddChild(new Paragraph(Anchor.AutoLeft, 1f, _ => $"{Localization.Get(LnCategory.Ui, "SpeechVolume")}: {(int)(opt.SpeechVolume * 100f)}%"));
                panel.AddChild(new Slider(Anchor.AutoLeft, new(1f, 10f), 5, 1f) { OnValueChanged = (_, v) => opt.SpeechVolume = v, CurrentValue = opt.SpeechVolume, StepPerScroll = .05f });
                panel.AddChild(new VerticalSpace(2f));
                panel.AddChild(new Paragraph(Anchor.AutoLeft, 1f, _ => $"{Localization.Get(LnCategory.Ui, "StingVolume")}: {(int)(opt.StingVolume * 100f)}%"));
                panel.AddChild(new Slider(Anchor.AutoLeft, new(1f, 10f), 5, 1f) { OnValueChanged = (_, v) => opt.StingVolume = v, CurrentValue = opt.StingVolume, StepPerScroll = .05f });
                panel.AddChild(new VerticalSpace(2f));
                panel.AddChild(new Paragraph(Anchor.AutoLeft, 1f, _ => $"{Localization.Get(LnCategory.Ui, "SoundscapeVolume")}: {(int)(opt.SoundscapeVolume * 100f)}%"));
                panel.AddChild(new Slider(Anchor.AutoLeft, new(1f, 10f), 5, 1f) { OnValueChanged = (_, v) => opt.SoundscapeVolume = v, CurrentValue = opt.SoundscapeVolume, StepPerScroll = .05f });
                break;
            }
            case Tab.Gameplay: {
                // Outside a loaded save there are no per-save options, so the tab shows only a
                // notice and stops.
                if (perSaveOpt == null) {
                    panel.AddChild(new Paragraph(Anchor.AutoLeft, 1f, "<i>" + Localization.Get(LnCategory.Ui, "GameplayOptionsInGame") + "</i>"));
                    break;
                }

                // Getter and setter for the played lifespan as local functions; the other lifespan
                // below passes equivalent lambdas. Both forms fit the Func and Action parameters
                // of Lifespan.
                LifeSpan Get() => perSaveOpt.PlayedLifespan;

                void Set(LifeSpan l) => perSaveOpt.PlayedLifespan = l;

                // Adds a dropdown for one lifespan setting. The label key is the LifeSpan value
                // plus "Lifespan", read through the getter on every draw, and one entry is added
                // for each LifeSpan value; picking one calls the setter and closes the dropdown.
                void Lifespan(string name, Func<LifeSpan> getLifeSpan, Action<LifeSpan> setLifeSpan) {
                    var dropdown = panel.AddChild(new Dropdown(Anchor.AutoLeft, new(1f, 12f), string.Empty));
                    dropdown.Text.GetTextCallback = _ => Localization.Get(LnCategory.Ui, name) + ": " + Localization.Get(LnCategory.Ui, getLifeSpan() + "Lifespan");
                    foreach (var lifespan in DynamicEnums.EnumHelper.GetValues<LifeSpan>()) {
                        var par = new Paragraph(Anchor.AutoLeft, 1f, Localization.Get(LnCategory.Ui, $"{lifespan}Lifespan")) { CanBeMoused = true, CanBeSelected = true, PositionOffset = new(0f, 1f) };
                        par.OnPressed = _ => {
                            setLifeSpan(lifespan);
                            dropdown.IsOpen = false;
                        };
                        par.OnMouseEnter += _ => par.TextColor = new Color(100, 100, 100);
                        par.OnMouseExit += _ => par.TextColor = Color.Black;
                        dropdown.AddElement(par);
                    }
                }

                panel.AddChild(new Paragraph(Anchor.AutoLeft, 1f, string.Concat("<b>", Localization.Get(LnCategory.Ui, "Aging"))));
                panel.AddChild(new VerticalSpace(2f));

                Lifespan("PlayedLifespan", Get, Set);
                panel.AddChild(new VerticalSpace(2f));

                Lifespan("OtherLifespan", () => perSaveOpt.OtherLifespan, l => perSaveOpt.OtherLifespan = l);
                panel.AddChild(new VerticalSpace(2f));

                // Recomputed on every draw, so the rough lifespans in days follow the dropdowns
                // immediately; see ApproxAge for how each figure is derived.
                panel.AddChild(new Paragraph(Anchor.AutoLeft, 1f, _ => Localization.Get(LnCategory.Ui, "AverageLifespan", ApproxAge(perSaveOpt.PlayedLifespan), ApproxAge(perSaveOpt.OtherLifespan))) { TextScale = 0.055f });
                panel.AddChild(new VerticalSpace(8f));

                panel.AddChild(new Paragraph(Anchor.AutoLeft, 1f, string.Concat("<b>", Localization.Get(LnCategory.Ui, "WorldOptions"))));
                panel.AddChild(new VerticalSpace(2f));
                
                var visitorsDropdown = panel.AddChild(new Dropdown(Anchor.AutoLeft, new(1f, 12f), string.Empty, Localization.Get(LnCategory.Ui, "MaxRegularVisitorsInfo")));
                visitorsDropdown.Text.GetTextCallback = _ => Localization.Get(LnCategory.Ui, "MaxRegularVisitors") + ": " + perSaveOpt.MaxRegularVisitors;
                // Fixed list of allowed caps for regular visitors.
                foreach (var visitors in new[]{ 0, 10, 25, 50, 100, 150, 200 }) {
                    var option = new Paragraph(Anchor.AutoLeft, 1f, visitors.ToString()) { CanBeMoused = true, CanBeSelected = true, PositionOffset = new(0f, 1f) };
                    option.OnPressed = p => {
                        // Counts the regular visitors currently on all loaded maps, to compare
                        // with the chosen cap.
                        var countAfter = game.CurrentMaps.Values.SelectMany(m => m.GetRegularVisitors()).Count();
                        // Lowering the cap below the current count asks for confirmation first.
                        // For example, with 60 current visitors and a choice of 50, the dialog
                        // reports 60 - 50 = 10 visitors, and the cap is applied only if "Yes" is
                        // pressed.
                        if (countAfter > visitors) {
                            var reduceGroup = new CoveringGroup(true, null, true);
                            var reduceAnchor = reduceGroup.AddChild(new Panel(Anchor.Center, new(100f), Vector2.Zero, true));
                            reduceAnchor.AddChild(new Paragraph(Anchor.AutoLeft, 1f, Localization.Get(LnCategory.Ui, "ReduceRegularVisitors", countAfter - visitors)));
                            reduceAnchor.AddChild(new Button(Anchor.AutoCenter, new(50f, 12f), Localization.Get(LnCategory.Ui, "Yes")) { PositionOffset = new(0f, 3f) }).OnPressed = _ => {
                                visitorLabel();

                                reduceGroup.Close();
                            };

                            // The dialog goes into the UI system of the pressed entry under
                            // "ReduceVisitors".
                            p.System.Add("ReduceVisitors", reduceGroup);
                        } else
                            visitorLabel();

                        // Declared after its use, which C# local functions allow. It stores the
                        // cap, lets Map.UpdateExternalPeople update all loaded maps, and closes
                        // the dropdown.
                        void visitorLabel() {
                            perSaveOpt.MaxRegularVisitors = visitors;
                            Map.UpdateExternalPeople(game.CurrentMaps.Values);
                            visitorsDropdown.IsOpen = false;
                        }
                    };
                    option.OnMouseEnter += _ => option.TextColor = new Color(100, 100, 100);
                    option.OnMouseExit += _ => option.TextColor = Color.Black;
                    visitorsDropdown.AddElement(option);
                }
                panel.AddChild(new VerticalSpace(2f));

                panel.AddChild(new Checkbox(Anchor.AutoLeft, new(1f, 12f), Localization.Get(LnCategory.Ui, "OthersDoSkillBuilding"), perSaveOpt.AiSkillBuilding) {
                    OnCheckStateChange = (_, v) => perSaveOpt.AiSkillBuilding = v
                }).AddTooltip(Localization.Get(LnCategory.Ui, "OthersDoSkillBuildingInfo")).DisplayInAutoNavMode = true;
                panel.AddChild(new Checkbox(Anchor.AutoLeft, new(1f, 12f), Localization.Get(LnCategory.Ui, "OthersFormRelationships"), perSaveOpt.AiRelationships) {
                    OnCheckStateChange = (_, v) => perSaveOpt.AiRelationships = v
                }).AddTooltip(Localization.Get(LnCategory.Ui, "OthersFormRelationshipsInfo")).DisplayInAutoNavMode = true;

                panel.AddChild(new VerticalSpace(8f));
                panel.AddChild(new Paragraph(Anchor.AutoLeft, 1f, "<b>" + Localization.Get(LnCategory.Ui, "HouseholdOptions")));
                panel.AddChild(new VerticalSpace(2f));
                panel.AddChild(new Checkbox(Anchor.AutoLeft, new(1f, 12f), Localization.Get(LnCategory.Ui, "DisableAiSelected"), perSaveOpt.DisableAiSelected) {
                    OnCheckStateChange = (_, v) => perSaveOpt.DisableAiSelected = v
                });
                panel.AddChild(new Checkbox(Anchor.AutoLeft, new(1f, 12f), Localization.Get(LnCategory.Ui, "DisableAiHousehold"), perSaveOpt.DisableAiHousehold) {
                    OnCheckStateChange = (_, v) => perSaveOpt.DisableAiHousehold = v
                });
                panel.AddChild(new Checkbox(Anchor.AutoLeft, new(1f, 12f), Localization.Get(LnCategory.Ui, "AutoImportantActions"), perSaveOpt.AiImportantActions) {
                    OnCheckStateChange = (_, v) => perSaveOpt.AiImportantActions = v
                }).AddTooltip(Localization.Get(LnCategory.Ui, "AutoImportantActionsInfo")).DisplayInAutoNavMode = true;

                panel.AddChild(new VerticalSpace(8f));
                panel.AddChild(new Paragraph(Anchor.AutoLeft, 1f, "<b>" + Localization.Get(LnCategory.Ui, "MapsInSave")));
                panel.AddChild(new VerticalSpace(2f));
                panel.AddChild(new Paragraph(Anchor.AutoLeft, 1f, _ => Localization.Get(LnCategory.Ui, "MapsInSaveDescription")) { TextScale = 0.055f });
                panel.AddChild(new VerticalSpace(2f));

                // Container that RebuildMaps empties and refills, so only the map list is rebuilt
                // and the other Gameplay widgets stay in place.
                var maps = panel.AddChild(new Group(Anchor.AutoLeft, Vector2.One));
                Menus.AddMoreMapsInfo(panel);

                // Lists every static map file plus every map named in the save, one panel per map,
                // each with its own add or remove buttons.
                void RebuildMaps() {
                    maps.RemoveChildren();
                    var staticMaps = Map.GetStaticMaps().ToArray();
                    // Names come from static map file names without extension, followed by the
                    // names listed in the save; Distinct keeps a map that is both static and in
                    // the save to a single panel.
                    foreach (var name in staticMaps.Select(m => Path.GetFileNameWithoutExtension(m.Item1)).Concat(perSaveOpt.Maps.Select(m => m.Name)).Distinct()) {
                        // "EmptyMap" is never listed, so it cannot be added or removed here.
                        if (name == "EmptyMap")
                            continue;

                        // When the name exists only in the save list, FirstOrDefault returns the
                        // default tuple, so path, description and preview are null and custom is
                        // false.
                        var (path, description, preview, custom) = staticMaps.FirstOrDefault(m => Path.GetFileNameWithoutExtension(m.Item1) == name);
                        // Only shipped, non-custom static maps get a localized name; custom maps
                        // and maps known only from the save show their raw name.
                        var displayName = path != null && !custom ? Localization.Get(LnCategory.Names, name) : name;
                        var currentAnchor = maps.AddChild(new Panel(Anchor.AutoLeft, new(1f), Vector2.Zero, true) {
                            SetHeightBasedOnChildren = true,
                            Padding = new Padding(0f, 0f, 0f, 1f),
                            ChildPadding = new Padding(5f, 5f, 3f, 5f)
                        });
                        currentAnchor.AddChild(new Paragraph(Anchor.AutoCenter, 1f, displayName, true));
                        if (preview != null)
                            currentAnchor.AddChild(new Image(Anchor.AutoLeft, new(1f, -.25f), new TextureRegion(preview)) { PositionOffset = new(0f, 1f) });
                        if (description != null)
                            currentAnchor.AddChild(new Paragraph(Anchor.AutoLeft, 1f, description) { 
                                PositionOffset = new(0f, 1f),
                                Alignment = TextAlignment.Center, 
                                TextScale = 0.05f 
                            });
                        // Button row sized to its children; RebuildButtons refills it when the map
                        // is added or removed.
                        var actionButtons = currentAnchor.AddChild(new Group(Anchor.AutoLeft, Vector2.One) {
                            PositionOffset = new(0f, 3f),
                            SetWidthBasedOnChildren = true
                        });

                        // Chooses between an "add" button when the save does not list this map and
                        // a "remove" button when it does, then appends SDK buttons for custom maps
                        // and spaces the row.
                        void RebuildButtons() {
                            actionButtons.RemoveChildren();
                            if (perSaveOpt.Maps.All(m => m.Name != name)) {
                                // Add button shown for maps not yet in the save.
                                var add = actionButtons.AddChild(ElementHelper.ImageButton(Anchor.AutoInline, new(12f), TextureHandler.UiTexture[15, 3], null, Localization.Get(LnCategory.Ui, "AddMapToSave"), 1f));
                                add.OnPressed += _ => {
                                    // The map is recorded in the save's list before loading
                                    // starts, so the list already names it while it loads.
                                    var info = new PerSaveOptions.MapInfo(name, custom);
                                    perSaveOpt.Maps.Add(info);

                                    // Loading progress is kept in these captured locals: the
                                    // background task writes them through its callbacks, and the
                                    // loading screen reads them through its getters.
                                    var state = GameImpl.MapLoadState.LoadingSave;
                                    string stateText = null;
                                    var percentage = 0f;
                                    Menus.Transition(() => Menus.DisplayMapLoadingScreen(() => state.ToString(), () => stateText, () => percentage), async () => {
                                        // AddCurrentMaps runs on a worker thread via Task.Run, and
                                        // the transition's async callback awaits it so loading
                                        // does not block the UI.
                                        await Task.Run(() => Map.AddCurrentMaps(game.CurrentMaps, new[] { info }, null, s => state = s, s => stateText = s, p => percentage = p));
                                        // The follow-up UI work waits for the next Update event,
                                        // then removes the loading screen and rebuilds this map's
                                        // buttons, which now show "remove".
                                        Coroutine.CoroutineHandler.InvokeLater(new Coroutine.Wait(CoroutineEvents.Update), () => {
                                            Menus.Transition(() => {
                                                game.UiSystem.Remove("LoadingScreen");
                                                RebuildButtons();
                                            });
                                        });
                                    });
                                };
                            } else {
                                // Assumes every map listed in the save is loaded in CurrentMaps
                                // under the same name.
                                var loadedMap = game.CurrentMaps[name];
                                var remove = actionButtons.AddChild(ElementHelper.ImageButton(Anchor.AutoInline, new(12f), TextureHandler.UiTexture[11, 0], null, null, 1f));
                                // A map cannot be removed while it is the one being viewed or
                                // holds the current household's lot; with no household, the
                                // null-conditional makes the second check false.
                                remove.IsDisabled = game.CurrentMap == loadedMap || game.CurrentHousehold?.Lot.Map == loadedMap;
                                // The tooltip explains why the button is disabled, or what it does
                                // when enabled.
                                remove.AddTooltip(remove.IsDisabled ? Localization.Get(LnCategory.Ui, "CannotRemoveMapFromSave") : Localization.Get(LnCategory.Ui, "RemoveMapFromSave")).DisplayInAutoNavMode = true;
                                remove.OnPressed += _ => {
                                    var removeGroup = new CoveringGroup(true, null, true);
                                    var removeAnchor = removeGroup.AddChild(new Panel(Anchor.Center, new(100f), Vector2.Zero, true));
                                    removeAnchor.AddChild(new Paragraph(Anchor.AutoLeft, 1f, Localization.Get(LnCategory.Ui, "RemoveMapFromSaveReally", displayName)));
                                    removeAnchor.AddChild(new Button(Anchor.AutoCenter, new(50f, 12f), Localization.Get(LnCategory.Ui, "Yes")) { PositionOffset = new(0f, 3f) }).OnPressed = _ => {
                                        // The map is prepared for removal before it is dropped
                                        // from the loaded maps and from the save list, in that
                                        // order.
                                        loadedMap.PrepareForPermanentRemoval();
                                        game.CurrentMaps.Remove(name);
                                        perSaveOpt.Maps.RemoveAll(m => m.Name == name);

                                        // A map with no static file exists only through the save
                                        // list, so the whole list is rebuilt to drop its panel; a
                                        // static map keeps its panel and only switches back to the
                                        // add button.
                                        if (path == null)
                                            RebuildMaps();
                                        else
                                            RebuildButtons();

                                        removeGroup.Close();
                                    };

                                    remove.System.Add("RemoveMap", removeGroup);
                                };
                            }

                            // Custom maps let each SDK add its own buttons, given the folder that
                            // holds the map file.
                            if (custom)
                                foreach (var sdk in GameImpl.Instance.Sdks)
                                    sdk.OnCustomContentItemDisplayed(actionButtons, Anchor.AutoInline, new DirectoryInfo(Path.GetDirectoryName(path)));

                            // Every button after the first gets a 1-unit left offset, giving a gap
                            // between the inline buttons.
                            foreach (var c in actionButtons.GetChildren().Skip(1))
                                c.PositionOffset = new(1f, 0f);
                        }

                        // Fills the button row once when the map's panel is first built.
                        RebuildButtons();
                    }
                }
                RebuildMaps();
                
                // Changes to custom map JSON files rebuild the map list on the next Update, so
                // maps added or deleted on disk show up while the tab is open.
                var watcher = SaveHandler.WatchForCustomContentChanges(Map.GetCustomMapsFolder().FullName, (_, _) => Coroutine.CoroutineHandler.InvokeLater(CoroutineEvents.Update, RebuildMaps), "*.json");
                // The watcher is disposed when the content panel leaves the UI.
                panel.OnRemovedFromUi += _ => watcher.Dispose();
                break;
            }
            case Tab.Hints: {
                // Rebuilds only the hint cards: removing just Panel children keeps the checkboxes,
                // buttons and search field, and new cards are added after them.
                void RebuildHints(string searchString) {
                    panel.RemoveChildren(c => c is Panel);

                    // Lists hints already displayed in this save, sorted by localized name, as
                    // (key, name) pairs.
                    foreach (var (h, name) in perSaveOpt.DisplayedHints.Select(hintName => (hintName, Localization.Get(LnCategory.InGameHints, hintName + "Name"))).OrderBy(entry => entry.Item2)) {
                        // Keys that no longer match a registered hint are skipped.
                        if (InGameHint.Hints.TryGetValue(h, out var hint)) {
                            var desc = Localization.Get(LnCategory.InGameHints, h);
                            // A blank search shows everything; otherwise the text must appear in
                            // the name or the description, ignoring case.
                            if (string.IsNullOrWhiteSpace(searchString) || name.Contains(searchString, StringComparison.OrdinalIgnoreCase) || desc.Contains(searchString, StringComparison.OrdinalIgnoreCase)) {
                                var anchor = panel.AddChild(new Panel(Anchor.AutoCenter, Vector2.One, new Vector2(0f, 2f), true) { DrawColor = ColorHelper.FromHexRgb(0x9ED3D9) });
                                anchor.AddChild(new Image(Anchor.AutoLeft, new(16f), hint.Icon));
                                // The title sits inline next to the 16-unit icon, and its width is
                                // shrunk by 20 units so it fits beside it.
                                anchor.AddChild(new Paragraph(Anchor.AutoInlineIgnoreOverflow, 1f, "<b>" + name) { TextScale = 23f / 400f, AutoSizeAddedAbsolute = new(-20f, 0f), PositionOffset = new(4f, 4f) });
                                anchor.AddChild(new Paragraph(Anchor.AutoLeft, 1f, desc) { TextScale = .05f, PositionOffset = new(0f, 2f) });
                            }
                        }
                    }
                }

                panel.AddChild(new Checkbox(Anchor.AutoLeft, new(1f, 12f), Localization.Get(LnCategory.Ui, "HideControlsHints"), opt.HideControlsHints) {
                    OnCheckStateChange = (_, v) => opt.HideControlsHints = v
                });
                panel.AddChild(new Checkbox(Anchor.AutoLeft, new(1f, 12f), Localization.Get(LnCategory.Ui, "HideGamepadControlsHints"), opt.HideGamepadControlsHints) {
                    OnCheckStateChange = (_, v) => opt.HideGamepadControlsHints = v
                });
                panel.AddChild(new Checkbox(Anchor.AutoLeft, new(1f, 12f), Localization.Get(LnCategory.Ui, "HideEarlyAccessHints"), opt.HideEarlyAccessHints) {
                    OnCheckStateChange = (_, v) => opt.HideEarlyAccessHints = v
                });
                panel.AddChild(new VerticalSpace(8f));
                panel.AddChild(new Paragraph(Anchor.AutoLeft, 1f, "<b>" + Localization.Get(LnCategory.Ui, "InGameHints")));

                // The hint list and its buttons need per-save data; without a save only the global
                // checkboxes above and a notice are shown.
                if (perSaveOpt != null) {
                    panel.AddChild(new VerticalSpace(2f));
                    panel.AddChild(new Button(Anchor.AutoLeft, new(.5f, 12f), Localization.Get(LnCategory.Ui, "ResetInGameHints")) {
                        Padding = new Padding(0f, .5f, 0f, 0f),
                        OnPressed = _ => {
                            // Clears the set of displayed hints and rebuilds the tab so the list
                            // empties; the button is disabled while the set is already empty.
                            perSaveOpt.DisplayedHints.Clear();
                            OpenTab(ui, panel, tab, allowLanguageSwitch);
                        },
                        AutoDisableCondition = b => perSaveOpt.DisplayedHints.Count <= 0
                    });
                    panel.AddChild(new Button(Anchor.AutoInlineIgnoreOverflow, new(.5f, 12f), Localization.Get(LnCategory.Ui, "SkipInGameHints")) {
                        Padding = new Padding(.5f, 0f, 0f, 0f),
                        OnPressed = _ => {
                            // Marks every registered hint as displayed and rebuilds the tab; the
                            // button is disabled once the set is at least as large as the
                            // registry.
                            perSaveOpt.DisplayedHints.UnionWith(InGameHint.Hints.Keys);
                            OpenTab(ui, panel, tab, allowLanguageSwitch);
                        },
                        AutoDisableCondition = b => perSaveOpt.DisplayedHints.Count >= InGameHint.Hints.Count
                    });

                    // The search field and the list appear only when some hint has been displayed.
                    if (perSaveOpt.DisplayedHints.Count > 0) {
                        panel.AddChild(new VerticalSpace(4f));
                        var search = panel.AddChild(new TextField(Anchor.AutoLeft, new(1f, 12f)) { PlaceholderText = Localization.Get(LnCategory.Ui, "Search"), PositionOffset = new(0f, 1f), TextColor = Color.Black });
                        search.OnTextChange += (_, s) => {
                            // Rebuilding is deferred to the next Update instead of changing the
                            // panel's children inside the text-change callback.
                            Coroutine.CoroutineHandler.InvokeLater(CoroutineEvents.Update, () => RebuildHints(s));
                        };

                        RebuildHints(string.Empty);
                    }

                }
                else
                    panel.AddChild(new Paragraph(Anchor.AutoLeft, 1f, "<i>" + Localization.Get(LnCategory.Ui, "HintsInGame") + "</i>"));

                break;
            }
            case Tab.Controls: {
                panel.AddChild(new Paragraph(Anchor.AutoLeft, 1f, "<b>" + Localization.Get(LnCategory.Ui, "GamepadControls")));
                panel.AddChild(new VerticalSpace(2f));
                // Screen border slider spans 0 to 0.5, stored directly.
                var screenBorder = new Slider(Anchor.AutoLeft, new(1f, 10f), 5, 0.5f) { CurrentValue = opt.GamepadScreenBorder };
                screenBorder.OnValueChanged = (_, v) => opt.GamepadScreenBorder = v;
                screenBorder.StepPerScroll = .05f;
                panel.AddChild(new Paragraph(Anchor.AutoLeft, 1f, _ => $"{Localization.Get(LnCategory.Ui, "GamepadScreenBorder")}: {(int)(screenBorder.CurrentValue * 100f)}%"));
                panel.AddChild(screenBorder);
                panel.AddChild(new VerticalSpace(2f));
                panel.AddChild(new Paragraph(Anchor.AutoLeft, 1f, _ => $"{Localization.Get(LnCategory.Ui, "GamepadCursorSpeed")}: {(int)opt.GamepadCursorSpeed}"));
                // Offset by 1 so the slider's 0 to 29 maps to speeds 1 to 30 in whole steps; a
                // stored speed of 10 puts the slider at 9.
                var cursorSpeedSlider = new Slider(Anchor.AutoLeft, new(1f, 10f), 5, 29f) { CurrentValue = opt.GamepadCursorSpeed - 1f };
                cursorSpeedSlider.OnValueChanged = (_, v) => opt.GamepadCursorSpeed = v + 1f;
                cursorSpeedSlider.StepPerScroll = 1f;
                panel.AddChild(cursorSpeedSlider);
                panel.AddChild(new VerticalSpace(2f));
                // The face-button swaps call Apply so the new mapping works at once; the trigger
                // swap only sets its field.
                panel.AddChild(new Checkbox(Anchor.AutoLeft, new(1f, 12f), Localization.Get(LnCategory.Ui, "GamepadSwapAForB"), opt.GamepadSwapAForB) {
                    OnCheckStateChange = (_, v) => {
                        opt.GamepadSwapAForB = v;
                        opt.Apply();
                    }
                });
                panel.AddChild(new Checkbox(Anchor.AutoLeft, new(1f, 12f), Localization.Get(LnCategory.Ui, "GamepadSwapXForY"), opt.GamepadSwapXForY) {
                    OnCheckStateChange = (_, v) => {
                        opt.GamepadSwapXForY = v;
                        opt.Apply();
                    }
                });
                panel.AddChild(new Checkbox(Anchor.AutoLeft, new(1f, 12f), Localization.Get(LnCategory.Ui, "GamepadSwapTriggers"), opt.GamepadSwapTriggers) {
                    OnCheckStateChange = (_, v) => opt.GamepadSwapTriggers = v
                });

                panel.AddChild(new VerticalSpace(8f));
                panel.AddChild(new Paragraph(Anchor.AutoLeft, 1f, "<b>" + Localization.Get(LnCategory.Ui, "KeyboardControls")));
                panel.AddChild(new VerticalSpace(2f));
                panel.AddChild(new Checkbox(Anchor.AutoLeft, new(1f, 12f), Localization.Get(LnCategory.Ui, "MouseBorderScroll"), opt.MouseBorderScroll) { OnCheckStateChange = (_, v) => opt.MouseBorderScroll = v });
                panel.AddChild(new VerticalSpace(2f));
                panel.AddChild(new Paragraph(Anchor.AutoLeft, 1f, _ => $"{Localization.Get(LnCategory.Ui, "MouseBorderSpeed")}: {(int)opt.MouseBorderSpeed}"));
                // Same offset pattern: slider 0 to 49 gives mouse border speeds 1 to 50.
                var mouseBorderSpeedSlider = new Slider(Anchor.AutoLeft, new(1f, 10f), 5, 49f) { CurrentValue = opt.MouseBorderSpeed - 1f };
                mouseBorderSpeedSlider.OnValueChanged = (_, v) => opt.MouseBorderSpeed = v + 1f;
                mouseBorderSpeedSlider.StepPerScroll = 1f;
                panel.AddChild(mouseBorderSpeedSlider);

                panel.AddChild(new VerticalSpace(4f));
                panel.AddChild(new Paragraph(Anchor.AutoLeft, 1f, Localization.Get(LnCategory.Ui, "ControlsInfo")) { TextScale = .055f });
                // One row per keybind, sorted by name; each keybind object is read from the
                // options instance through key.GetValue.
                foreach (var key in Options.Keybinds.OrderBy(k => k.Name)) {
                    var group = panel.AddChild(new Group(Anchor.AutoLeft, Vector2.One));
                    group.AddChild(new Paragraph(Anchor.AutoLeft, 1f, Localization.Get(LnCategory.Ui, key.Name)) { Padding = new Padding(0f, 0f, 2f, 0f) });
                    // Two binding slots per keybind, side by side: slot 0 starts a new line, slot
                    // 1 follows inline, and Padding(i, 1 - i, ...) puts a 1-unit gap between them.
                    for (var i = 0; i < 2; i++) {
                        // The final filter accepts only mouse or keyboard input, so gamepad
                        // buttons cannot be bound from here.
                        group.AddChild(ElementHelper.KeybindButton(i == 0 ? Anchor.AutoLeft : Anchor.AutoInlineIgnoreOverflow, new(.5f, 12f), (Keybind)key.GetValue(opt), MlemGame.Input, "<c #323232>" + Localization.Get(LnCategory.Ui, "PressKeys"), Options.UnbindKeybind, string.Empty, Menus.DisplayInputName, i, (k, _) => k.Type is GenericInput.InputType.Mouse or GenericInput.InputType.Keyboard)).Padding = new Padding(i, 1 - i, 0f, 0f);
                    }
                }
                break;
            }
            case Tab.Sets: {
                panel.AddChild(new Paragraph(Anchor.AutoLeft, 1f, Localization.Get(LnCategory.Ui, "SetsDescription")) { TextScale = .055f });
                // One row per Set value: an icon taking 15% of the width, then an inline text
                // group taking the remaining 85%.
                foreach (var set in DynamicEnums.EnumHelper.GetValues<Set>()) {
                    panel.AddChild(new VerticalSpace(2f));
                    panel.AddChild(new Image(Anchor.AutoLeft, new(.15f, -1f), set.Icon()));
                    var texts = panel.AddChild(new Group(Anchor.AutoInlineIgnoreOverflow, new(.85f)));
                    texts.AddChild(new Paragraph(Anchor.AutoLeft, 1f, $"<b>{Localization.Get(LnCategory.Ui, $"{set}Set")}") { TextScale = .055f });
                    texts.AddChild(new Paragraph(Anchor.AutoLeft, 1f, Localization.Get(LnCategory.Ui, $"{set}SetDescription")) { TextScale = .05f });
                    // Credit line built from the set's creator.
                    texts.AddChild(new Paragraph(Anchor.AutoLeft, 1f, $"<i>{Localization.Get(LnCategory.Ui, "SetDescription", set.Creator())}") { TextScale = .05f });
                }

                break;
            }
            case Tab.CustomContent: {
                // The box starts from the stored option; the press handler below sets Checked
                // itself in each branch.
                var mods = panel.AddChild(new Checkbox(Anchor.AutoLeft, new(1f, 12f), Localization.Get(LnCategory.Ui, "AllowMods"), opt.AllowMods));
                mods.OnPressed = e => {
                    // Turning mods on needs confirmation: a dialog shows a disclaimer, and only
                    // its "Yes" button stores the option, ticks the box and raises the restart
                    // notice. Turning them off takes effect at once.
                    if (!mods.Checked) {
                        var allowGroup = new CoveringGroup(true, null, true);
                        var allowAnchor = allowGroup.AddChild(new Panel(Anchor.Center, new(120f), Vector2.Zero, true));
                        allowAnchor.DrawColor = ColorHelper.FromHexRgb(0xFFD278);
                        allowAnchor.AddChild(new Paragraph(Anchor.AutoLeft, 1f, Localization.Get(LnCategory.Ui, "AllowModsDisclaimer")));

                        allowAnchor.AddChild(new Button(Anchor.AutoCenter, new(50f, 12f), Localization.Get(LnCategory.Ui, "Yes")) { PositionOffset = new(0f, 3f) }).OnPressed = _ => {
                            opt.AllowMods = true;
                            mods.Checked = true;
                            modsDisabledChanged = true;
                            allowGroup.Close();
                        };

                        e.System.Add("AllowMods", allowGroup);
                    } else {
                        opt.AllowMods = false;
                        mods.Checked = false;

                        modsDisabledChanged = true;
                    }
                };
                mods.AddTooltip(Localization.Get(LnCategory.Ui, "AllowModsInfo")).DisplayInAutoNavMode = true;
                // The notice is empty until the mods setting is changed, because loaded mods only
                // change on restart.
                panel.AddChild(new Paragraph(Anchor.AutoLeft, 1f, _ => modsDisabledChanged ? Localization.Get(LnCategory.Ui, "ModsAppliedOnRestart") : string.Empty) { TextScale = 0.055f });

                panel.AddChild(new VerticalSpace(4f));
                // Opens the game directory with the platform's default handler.
                panel.AddChild(ElementHelper.ImageButton(Anchor.AutoLeft, new(1f, 12f), TextureHandler.UiTexture[14, 0], Localization.Get(LnCategory.Ui, "OpenGameFolder"), null, 1f)).OnPressed = _ => MlemPlatform.Current.OpenLinkOrFile(SaveHandler.GetGameDir().FullName);
                // Each SDK may add its own widgets to the panel at this point.
                foreach (var sdk in game.Sdks)
                    sdk.OnCustomContentMenuDisplayed(panel);

                panel.AddChild(new VerticalSpace(8f));
                panel.AddChild(new Paragraph(Anchor.AutoLeft, 1f, "<b>" + Localization.Get(LnCategory.Ui, "LoadedMods"), true));
                panel.AddChild(new VerticalSpace(2f));
                // Shows one card per loaded mod, or a single "no mods" line when none are loaded.
                if (ModLoader.LoadedMods.Count > 0) {
                    foreach (var (_, info) in ModLoader.LoadedMods) {
                        var container = panel.AddChild(new Panel(Anchor.AutoLeft, new(1f), Vector2.Zero, true, false) {
                            SetHeightBasedOnChildren = true,
                            Padding = new Padding(0f, 0f, 0f, 1f),
                            ChildPadding = new Padding(5f)
                        });

                        container.AddChild(new Image(Anchor.AutoLeft, new(24f), info.Mod.Icon));

                        // The text column sits inline beside the 24-unit icon, is at least 24
                        // units tall, and is 24 units narrower so it fits next to the icon.
                        var modPanel = container.AddChild(new Group(Anchor.AutoInlineIgnoreOverflow, new(1f, 24f)) {
                            TreatSizeAsMinimum = true,
                            AutoSizeAddedAbsolute = new(-24f, 0f)
                        });
                        modPanel.AddChild(new Paragraph(Anchor.AutoLeft, 1f, "<b>" + info.Mod.Name));
                        modPanel.AddChild(new Paragraph(Anchor.AutoLeft, 1f, info.Mod.Description) {TextScale = .05f});

                        var buttonsGroup = container.AddChild(new Group(Anchor.AutoLeft, Vector2.One) { PositionOffset = new(0f, 2f) });

                        // Options group created hidden; the mod fills it and it is attached only
                        // if the mod added something.
                        Group modOpts = new(Anchor.AutoLeft, Vector2.One) { PositionOffset = new(0f, 2f), IsHidden = true };
                        info.Mod.PopulateOptions(modOpts, info);
                        // Mods without options get no toggle button, and their empty group is
                        // never added to the card.
                        if (modOpts.GetChildren().Any()) {
                            var modOptionsToggle = buttonsGroup.AddChild(ElementHelper.ImageButton(Anchor.AutoInline, new(12f), TextureHandler.UiTexture[6, 2], null, Localization.Get(LnCategory.Ui, "ToggleModOptions"), 1f));
                            // The toggle flips the group's visibility in place, so the card grows
                            // or shrinks without a rebuild.
                            modOptionsToggle.OnPressed = _ => modOpts.IsHidden = !modOpts.IsHidden;
                            container.AddChild(modOpts);
                        }
                        
                        // The bug report button appears only when the mod gives a non-blank issue
                        // tracker URL, which is then opened through the platform.
                        if (!string.IsNullOrWhiteSpace(info.Mod.IssueTrackerUrl)) {
                            var bugButton = buttonsGroup.AddChild(ElementHelper.ImageButton(Anchor.AutoInline, new(12f), TextureHandler.UiTexture[10, 3], null, Localization.Get(LnCategory.Ui, "ReportModBug"), 2f));
                            bugButton.OnPressed = _ => MlemPlatform.Current.OpenLinkOrFile(info.Mod.IssueTrackerUrl);
                        }

                        foreach (var sdk in game.Sdks) {
                            sdk.OnCustomContentItemDisplayed(buttonsGroup, Anchor.AutoInline, info.OriginalDirectory);
                        }

                        // Same spacing rule as the map buttons: every button after the first is
                        // shifted 1 unit right.
                        foreach (var c in buttonsGroup.GetChildren().Skip(1))
                            c.PositionOffset = new(1f, 0f);
                    }
                } else
                    panel.AddChild(new Paragraph(Anchor.AutoLeft, 1f, Localization.Get(LnCategory.Ui, "NoLoadedMods")));

                panel.AddChild(new VerticalSpace(4f));
                panel.AddChild(new Paragraph(Anchor.AutoCenter, 1f, Localization.Get(LnCategory.Ui, "GetMoreMods"), true));
                // Adds import buttons aimed at the mods folder.
                Menus.AddImportButtons(panel, ModLoader.GetModsFolder().FullName, "mods");

                break;
            }
        }

        // Focuses the first selectable element of the new content so keyboard and gamepad
        // navigation start inside the tab; FirstOrDefault yields null when the tab has nothing
        // selectable.
        panel.Root.SelectElement(panel.GetChildren(c => c.CanBeSelected, true).FirstOrDefault());
    }

    /// <summary>
    /// Sums, over every age group, the days before aging for the given lifespan, as text; if three
    /// groups returned 5, 10 and 15 the result is "30". An infinite lifespan has no finite sum and
    /// returns "∞" instead.
    /// </summary>
    internal static string ApproxAge(LifeSpan lifespan) {
        if (lifespan != LifeSpan.Infinite)
            return Person.AgeGroups.Sum(g => g.GetDaysBeforeAging(lifespan)).ToString();
        return "∞";
    }
}
