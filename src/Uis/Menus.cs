/*
 * Builds the game's menus and shared UI helpers on top of the MLEM UI system. It covers screen
 * transitions, the splash and loading screens, the main menu and its save list, the new-game flow,
 * the in-game pause and map-switch menus, export and import dialogs, and background-loaded lot and
 * household previews. Most entry points build a root Group or CoveringGroup, fill it, and register
 * it with the UiSystem under a fixed name; other code later uses that name to fetch, replace or
 * remove it. Timed animations run as coroutines that yield a Wait per update. File and network
 * loading runs asynchronously and hands its results back through CoroutineHandler.InvokeLater
 * before any element is touched. Static fields keep the fetched changelog and news text, and the
 * newer-version flags, across main menu rebuilds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Coroutine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MLEM.Data;
using MLEM.Extensions;
using MLEM.Formatting;
using MLEM.Formatting.Codes;
using MLEM.Input;
using MLEM.Misc;
using MLEM.Startup;
using MLEM.Textures;
using MLEM.Ui;
using MLEM.Ui.Elements;
using MLEM.Ui.Parsers;
using Newtonsoft.Json;
using NuGet.Versioning;
using TinyLife.Goals;
using TinyLife.Mods;
using TinyLife.Objects;
using TinyLife.Tools;
using TinyLife.Utilities;
using TinyLife.World;
using Image = MLEM.Ui.Elements.Image;
using Panel = MLEM.Ui.Elements.Panel;

namespace TinyLife.Uis {
    /// <summary>
    /// Single element helpers for common ui elements simplifying code later.
    /// </summary>
    public static class Menus {

        /// <summary>
        /// Selects how Transition animates its overlay. Swipe changes the overlay's width so it
        /// sweeps across the screen; Fade changes only its draw alpha.
        /// </summary>
        public enum TransitionType {
            Swipe,
            Fade
        }

        /// <summary>
        /// Base path for the changelog and news markdown when ProgramConfig.DocsPathOverride is
        /// null. It is also passed to the markdown parser as the base path for images.
        /// </summary>
        private const string DocsSrcLocation = "https://link.gamesite.example/raw";
        /// <summary>
        /// Web base used to build the version link in the main menu footer.
        /// </summary>
        private const string DocsWebLocation = "https://docs.gamesite.example";

        /// <summary>
        /// Shared generator for the menu background, its drift direction, loading-screen hints and
        /// household preview facing.
        /// </summary>
        private static readonly Random Random = new Random();

        /// <summary>
        /// Changelog markdown cached after the first successful fetch, so later main menu builds
        /// skip the download.
        /// </summary>
        private static string changelog;
        /// <summary>
        /// News markdown cached in the same way as the changelog.
        /// </summary>
        private static string news;
        /// <summary>
        /// Set while parsing the changelog when a non-prerelease version above GameImpl.Version
        /// appears. It is only ever OR-ed, so once set it stays set; the news bar reads it to
        /// choose its message and icon.
        /// </summary>
        private static bool newerFullVersion;
        /// <summary>
        /// Counterpart of newerFullVersion for prerelease versions above the current one.
        /// </summary>
        private static bool newerPreview;

        /// <summary>
        /// Covers the screen with a solid overlay, runs inbetween while it is fully covered,
        /// uncovers it, then runs after. If Options.UiAnimations is off, both callbacks still run,
        /// in that order, on the next update and no overlay is shown. Speeds are added to a 0..1
        /// progress once per update, so outSpeed 0.05 needs 20 updates to cover the screen. A
        /// second call while a "Transition" root exists throws.
        /// </summary>
        public static void Transition(Action inbetween = null, Action after = null, TransitionType outType = TransitionType.Swipe, TransitionType inType = TransitionType.Swipe, float outSpeed = 0.05f, float inSpeed = 0.05f, float waitInbetween = 0.15f, Color? color = null) {
            // Without animations the callbacks are deferred rather than invoked here, so callers
            // never see them run inside this call.
            if (!Options.Instance.UiAnimations) {
                CoroutineHandler.InvokeLater(CoroutineEvents.Update, () => {
                    inbetween?.Invoke();
                    after?.Invoke();
                });
                return;
            }

            // The whole animation runs as a coroutine, so Transition returns before any callback
            // fires.
            CoroutineHandler.Start(Animation());

            // Maps progress through an InOutSine easing. For Swipe, the overlay is anchored left
            // while covering and right while uncovering, so it grows from the left edge and then
            // shrinks toward the right edge. The width is clamped because progress can step past 0
            // or 1 on the last frame. For Fade, only the alpha changes.
            void ApplyAnim(TransitionType type, bool goingIn, ref (Group trans, float percentage) a) {
                switch (type) {
                    case TransitionType.Swipe:
                        a.trans.Anchor = goingIn ? Anchor.TopRight : Anchor.TopLeft;
                        a.trans.Size = new Vector2(MathHelper.Clamp(Easings.InOutSine(a.percentage), 0, 1), 1);
                        break;
                    case TransitionType.Fade:
                        a.trans.DrawAlpha = Easings.InOutSine(a.percentage);
                        break;
                }
            }

            // The (group, progress) tuple is a local passed by ref, so ApplyAnim can read and
            // update the same state each step.
            IEnumerable<Wait> Animation() {
                (Group trans, float percentage) a = default;
                // The outer group fills the screen and is what gets registered. The inner group is
                // the overlay that is resized or faded, and it draws a blank rectangle in the
                // chosen color (black by default) scaled by its alpha.
                var group = new Group(Anchor.TopLeft, Vector2.One, false);
                a.trans = group.AddChild(new Group(Anchor.TopLeft, Vector2.One, false) {
                    OnDrawn = (e, _, batch, alpha) => batch.Draw(batch.GetBlankTexture(), e.DisplayArea, (color ?? Color.Black) * alpha)
                });
                // UiSystem.Add returns null when a root with this name already exists, which is
                // how overlapping transitions are detected.
                var j = GameImpl.Instance.UiSystem.Add("Transition", group);
                if (j == null)
                    throw new InvalidOperationException("Already fading");
                // A very high priority keeps the overlay above every other root.
                j.Priority = 1000000;

                // Every element in the whole UiSystem, the overlay included, is collected.
                // DisableElements turns off pressing on those that allowed it and returns an
                // action that restores only those. Elements created later, for example inside
                // inbetween, are not in this list.
                var elm = new List<Element>();
                j.System.ApplyToAll(elm.Add);
                Menus.DisableElements(elm, out var re);

                // Covering phase: one step per update until progress reaches 1.
                a.percentage = 0;
                while (a.percentage < 1) {
                    a.percentage += outSpeed;
                    ApplyAnim(outType, false, ref a);
                    yield return new Wait(CoroutineEvents.Update);
                }

                // The pause is split into two halves around inbetween, so new content is built
                // while the screen stays fully covered.
                yield return new Wait(waitInbetween / 2);
                inbetween?.Invoke();
                yield return new Wait(waitInbetween / 2);

                // Uncovering phase: the same progress value is stepped back down to 0, using
                // inType's anchor and easing.
                while (a.percentage > 0) {
                    a.percentage -= inSpeed;
                    ApplyAnim(inType, true, ref a);
                    yield return new Wait(CoroutineEvents.Update);
                }
                // after runs before pressing is restored. The overlay root is removed last, by its
                // root's name.
                after?.Invoke();
                re?.Invoke();

                group.System.Remove(group.Root.Name);
            }
        }

        /// <summary>
        /// Creates a small icon for a gamepad button. The button is chosen through the options on
        /// every draw, so rebinding changes the icon immediately. The icon shows only in auto-nav
        /// mode, only when Options.HideGamepadControlsHints is off, and only when shouldHide
        /// returns false (a null shouldHide counts as false).
        /// </summary>
        public static Image GamepadHint(Anchor anchor, Func<Options, Buttons> button, Vector2 positionOffset = default, Vector2? size = null, Func<bool> shouldHide = null) {
            var hint = new Image(anchor, size ?? new Vector2(12), i => button(Options.Instance).Icon()) {
                PositionOffset = positionOffset,
                OnUpdated = (i, _) => i.IsHidden = ShouldBeHidden()
            };

            // OnUpdated and the initial setup share this test, so both follow the same rule.
            bool ShouldBeHidden() {
                return !GameImpl.Instance.UiSystem.Controls.IsAutoNavMode || Options.Instance.HideGamepadControlsHints || (shouldHide?.Invoke() ?? false);
            }
            // Setting the hidden state now keeps the hint from showing for one frame before the
            // first update runs.
            hint.IsHidden = ShouldBeHidden();
            return hint;
        }

        /// <summary>
        /// Cuts a nine-patch out of the UI texture's top-left cell. The cell is split into
        /// half-width, half-height units, and x, y, width and height are counted in those units.
        /// The defaults (0, 0, 1, 1) give the top-left quarter; (0, 0, 2, 2) gives the whole cell.
        /// </summary>
        public static NinePatch MenuBackground(int x = 0, int y = 0, int width = 1, int height = 1) {
            var regular = TextureHandler.UiTexture[0, 0];
            var quarterSize = regular.Size.Divide(2f);
            return new NinePatch(new TextureRegion(regular.Texture, regular.Position + new Point(x, y) * quarterSize, new Point(width, height) * quarterSize), 0.375f);
        }

        /// <summary>
        /// Plays the startup splash as a coroutine, then calls after. With ProgramConfig.SkipSplash
        /// set, only the initial one-second wait happens before after.
        /// </summary>
        internal static void ShowSplashScreen(Action after) {
            CoroutineHandler.Start(Routine());

            IEnumerable<Wait> Routine() {
                yield return new Wait(1);

                // loadscreen loading
                if (!ProgramConfig.SkipSplash) {
                    // Fades the existing "LoadingScreen" root out by 0.05 alpha per update, about
                    // 20 updates, before switching to splash mode.
                    var load = GameImpl.Instance.UiSystem.Get("LoadingScreen").Element;
                    while (load.DrawAlpha > 0) {
                        load.DrawAlpha -= 0.05f;
                        yield return new Wait(CoroutineEvents.Update);
                    }

                    GameImpl.Instance.SwitchGameMode(GameImpl.GameMode.Splash);
                    // The wrap draws a full-screen solid backdrop. The inner splash group starts
                    // invisible and is the one FadeSplash fades.
                    var wrap = new Group(Anchor.TopLeft, Vector2.One, false) {
                        OnDrawn = (e, _, batch, _) => batch.Draw(batch.GetBlankTexture(), e.DisplayArea, new Color(49, 101, 43))
                    };
                    var splash = wrap.AddChild(new Group(Anchor.Center, Vector2.One) {
                        PositionOffset = new Vector2(0, -10),
                        DrawAlpha = 0
                    });
                    GameImpl.Instance.UiSystem.Add("Splash", wrap);

                    // Picks one of three frames in the logo atlas depending on the current date,
                    // with frame 0 otherwise.
                    var customImg = DateTime.Now is { Month: 5, Day: 21 or 24 } ? 2 : DateTime.Now.Month == 6 ? 1 : 0;
                    // The logo texture is treated as a 1 by 3 atlas; the index above selects the
                    // row.
                    var atlas = new UniformTextureAtlas(MlemGame.LoadContent<Texture2D>("Textures/LanmetecGames"), 1, 3);
                    splash.AddChild(new Image(Anchor.TopCenter, new Vector2(128), atlas[customImg]));
                    // The first image fades in, holds, fades out and is removed. The second image
                    // below fades in and stays. Each inner coroutine is flattened into this one by
                    // re-yielding its waits.
                    foreach (var wait in FadeSplash(splash, true)) yield return wait;
                    
                    splash.AddChild(new Image(Anchor.AutoCenter, new Vector2(96), new TextureRegion(MlemGame.LoadContent<Texture2D>("Textures/TopHat"))));
                    foreach (var wait in FadeSplash(splash, false)) yield return wait;
                }
                after();
                
            }
        }
        
        /// <summary>
        /// Fades splash in at 0.03 alpha per update (about 34 updates), holds it for two seconds,
        /// and, when fadeOut is true, fades it back out and removes all its children. When fadeOut
        /// is false the content is left visible.
        /// </summary>
        internal static IEnumerable<Wait> FadeSplash(Group splash, bool fadeOut) {
            yield return new Wait(1);
            while (splash.DrawAlpha < 1) {
                splash.DrawAlpha += 0.03f;
                yield return new Wait(CoroutineEvents.Update);
            }
            yield return new Wait(2);
            if (fadeOut) {
                while (splash.DrawAlpha > 0) {
                    splash.DrawAlpha -= 0.03f;
                    yield return new Wait(CoroutineEvents.Update);
                }
                splash.RemoveChildren();
            }
        }

        /// <summary>
        /// Builds and registers the "MainMenu" root. It holds a drifting random background, logo,
        /// accessibility link, social links, the new/load/options/quit buttons, a footer of links
        /// including credits, notifications, the changelog toggle and the mods news panel. pos, vel
        /// and bg are captured locals shared by the background draw and update handlers below.
        /// </summary>
        internal static void InitializeMainMenu(UiSystem ui) {
            // The background is picked at random from a list of file names stored in a JSON
            // content file.
            var backgrounds = GameImpl.Instance.Content.LoadJson<string[]>("Textures/MenuBackgrounds/MenuBackgrounds");
            var bg = MlemGame.LoadContent<Texture2D>("Textures/MenuBackgrounds/" + Random.GetRandomEntry(backgrounds));
            // pos is a 0..1 fraction of how far the image has panned along each axis. vel is a
            // unit direction taken from a random angle in -π..π.
            var pos = new Vector2(Random.NextSingle(), Random.NextSingle());
            var dir = Random.NextSingle(-MathF.PI, MathF.PI);
            var vel = new Vector2(MathF.Cos(dir), MathF.Sin(dir));
            var menu = new Group(Anchor.TopLeft, Vector2.One, false) {
                OnDrawn = OnBackgroundDrawn,
                OnUpdated = OnBackgroundUpdate
            };
            var logo = new TextureRegion(MlemGame.LoadContent<Texture2D>("Textures/Logo"));
            menu.AddChild(new Image(Anchor.TopCenter, logo.Size.ToVector2() * 1.5f, logo) { // logo
                PositionOffset = new Vector2(0, 24)
            });
            // The accessibility icon opens the options menu directly on the accessibility tab. The
            // hover handlers below tint it gray while the mouse is over it.
            var access = menu.AddChild(new Image(Anchor.TopRight, new Vector2(16), TextureHandler.UiTexture[1, 10]) { // accessibility link
                Padding = new Padding(1, 0),
                CanBeSelected = true,
                CanBeMoused = true,
                OnPressed = e => OptionsMenu.Initialize(e.System, true, OptionsMenu.Tab.Accessibility)
            });
            access.OnMouseEnter += _ => access.Color = Color.Gray;
            access.OnMouseExit += _ => access.Color = Color.LightGray;
            // The tooltip appears at once and also in auto-nav mode, so gamepad users can read it.
            var accessTooltip = access.AddTooltip(Localization.Get(LnCategory.Ui, "Accessibility"));
            accessTooltip.DisplayInAutoNavMode = true;
            accessTooltip.Delay = TimeSpan.Zero;
            
            menu.AddChild(new Paragraph(Anchor.AutoCenter, 1, "(Early Access)", true) { // early access tag
                TextColor = Color.White
            });
            var socials = menu.AddChild(new Group(Anchor.AutoCenter, Vector2.One, true) { // social media
                SetWidthBasedOnChildren = true,
                PositionOffset = new Vector2(0, 10)
            });
            // Each social entry is an inline image button that opens its link. Its key is the
            // tooltip's localization key, and the point is its cell in the UI texture.
            socials.AddChild(SocialButton("GameSite", new Point(13, 0), "https://gamesite.example/"));
            socials.AddChild(SocialButton("Discord", new Point(15, 0), "https://link.gamesite.example/discordweb"));
            socials.AddChild(SocialButton("Twitter", new Point(13, 6), "https://twitter.com/ExampleGame"));
            socials.AddChild(SocialButton("MailingList", new Point(12, 6), "https://gamesite.example/subscribe"));
            socials.AddChild(SocialButton("Feedback", new Point(12, 4), SaveHandler.GetFeedbackLink()));

            // The panel holds a 2x2 grid of buttons placed by corner anchors. The loop further
            // below gives each a 60x12 size in place of the Vector2.Zero passed here.
            var buttons = menu.AddChild(new Panel(Anchor.BottomCenter, new Vector2(132, 36), new Vector2(0, 24), false, false, true)); // main buttons
            // New Game opens the name dialog with a scrollable map picker added. selectedMap and
            // selectedCustom are captured by the radio buttons and read when the name is
            // confirmed.
            var newGame = buttons.AddChild(new Button(Anchor.TopLeft, Vector2.Zero, Localization.Get(LnCategory.Ui, "NewGame")) {
                OnPressed = _ => {
                    string selectedMap = null;
                    var selectedCustom = false;
                    var mapsPanel = new Panel(Anchor.AutoLeft, new Vector2(1, 100), Vector2.Zero, false, true, false) {
                        PositionOffset = new Vector2(0, 2),
                        ChildPadding = Padding.Empty,
                        Texture = null
                    };
                    mapsPanel.AddGamepadScrolling();
                    var mapsGroup = mapsPanel.AddChild(new Group(Anchor.AutoLeft, Vector2.One, true));
                    // The list is filled at once. After that, changes to .json files in the custom
                    // maps folder rebuild it, deferred to the update loop so elements are changed
                    // there.
                    UpdateMaps();
                    // reload the maps if anything in the custom maps directory changes
                    var watcher = SaveHandler.WatchForCustomContentChanges(Map.GetCustomMapsFolder().FullName, (_, _) => CoroutineHandler.InvokeLater(CoroutineEvents.Update, UpdateMaps), "*.json");
                    // The folder watcher lives exactly as long as the map panel is in the UI.
                    mapsPanel.OnRemovedFromUi += _ => watcher.Dispose();
                    AddMoreMapsInfo(mapsPanel);
                    // On confirm, the per-save options for the typed name are loaded (passing
                    // true), the chosen map is appended, the options are saved and the game
                    // starts. All of this runs inside a transition while the screen is covered.
                    OpenNameSaveMenu(ui, Localization.Get(LnCategory.Ui, "NameSave"), (_, t) => {
                        Transition(() => {
                            var options = PerSaveOptions.Load(t, true);
                            options.Maps.Add(new PerSaveOptions.MapInfo(selectedMap, selectedCustom));
                            options.Save(t);
                            GameImpl.Instance.StartGame(t, options);
                        });
                    }, new Paragraph(Anchor.AutoLeft, 1, Localization.Get(LnCategory.Ui, "SelectMap")) {
                        PositionOffset = new Vector2(0, 4)
                    }, mapsPanel);

                    // Rebuilds the map entries from scratch. EmptyMap is listed only when
                    // Debug.EditWorld is set. Entries after the first get a 4-unit gap, and entry
                    // 0 starts checked.
                    void UpdateMaps() {
                        mapsGroup.RemoveChildren();
                        var maps = Map.GetStaticMaps().ToArray();
                        for (var i = 0; i < maps.Length; i++) {
                            var (path, description, preview, custom) = maps[i];
                            var name = Path.GetFileNameWithoutExtension(path);
                            if (name == "EmptyMap" && !Debug.EditWorld)
                                continue;
                            var mapGroup = mapsGroup.AddChild(new Group(Anchor.AutoLeft, Vector2.One, true) {
                                PositionOffset = new Vector2(0, i != 0 ? 4 : 0)
                            });
                            // Custom maps show their file name and built-in maps a localized name.
                            // The handler is assigned before Checked in the initializer, which
                            // matters if setting Checked raises the event.
                            mapGroup.AddChild(new RadioButton(Anchor.TopLeft, new Vector2(1, 12), custom ? name : Localization.Get(LnCategory.Names, name)) {
                                OnCheckStateChange = (_, value) => {
                                    if (value) {
                                        selectedMap = name;
                                        selectedCustom = custom;
                                    }
                                },
                                Checked = i == 0
                            });
                            // MLEM treats a negative size as relative to the other axis, so the
                            // preview is as wide as the entry and a quarter as tall.
                            mapGroup.AddChild(new Image(Anchor.AutoLeft, new Vector2(1, -0.25f), new TextureRegion(preview)) {
                                Padding = new Padding(1)
                            });
                            mapGroup.AddChild(new Paragraph(Anchor.AutoLeft, 1, description) {
                                Alignment = TextAlignment.Center,
                                TextScale = 0.05f
                            });
                            // Only custom maps are passed to the SDKs, with the folder the map
                            // file lives in.
                            if (custom) {
                                foreach (var sdk in GameImpl.Instance.Sdks)
                                    sdk.OnCustomContentItemDisplayed(mapGroup, Anchor.TopRight, new DirectoryInfo(Path.GetDirectoryName(path)));
                            }
                        }
                    }
                }
            });
            var loadGame = buttons.AddChild(new Button(Anchor.TopRight, Vector2.Zero, Localization.Get(LnCategory.Ui, "LoadGame")) {
                OnPressed = _ => OpenLoadPanel(ui, menu)
            });
            // Options opens on the general tab. The true flag matches the accessibility link
            // above, while the in-game menu passes false.
            buttons.AddChild(new Button(Anchor.BottomLeft, Vector2.Zero, Localization.Get(LnCategory.Ui, "Options")) {
                OnPressed = _ => OptionsMenu.Initialize(ui, true, OptionsMenu.Tab.General)
            });
            // Quitting fades the screen out before Exit is called.
            buttons.AddChild(new Button(Anchor.BottomRight, Vector2.Zero, Localization.Get(LnCategory.Ui, "QuitGame")) {
                OnPressed = _ => Transition(() => GameImpl.Instance.Exit(), null, TransitionType.Fade)
            });
            foreach (var btn in buttons.GetChildren<Button>()) { // change size of buttons
                btn.Size = new Vector2(60, 12);
            }
            // Visibility is re-checked every update. With no save folders, Load is hidden and New
            // Game widens to 122 to fill the row; otherwise each button is 60 wide.
            buttons.OnUpdated += (_, _) => UpdateLoadButton();
            UpdateLoadButton();

            // The footer uses formatting link codes. LinkAction receives the matched link and
            // reads its target from the first regex group. "Credits" is not a URL but a marker
            // that opens an in-game credits overlay; any other target is opened with the platform.
            menu.AddChild(new Paragraph(Anchor.BottomCenter, 1, $"<l https://studio.example/>© 2020-2023 Lanmetec Games</l> - <l {DocsWebLocation}/Changelog>Version {GameImpl.Version}</l> - <l https://gamesite.example/roadmap>{Localization.Get(LnCategory.Ui, "Roadmap")}</l> - <l Credits>{Localization.Get(LnCategory.Ui, "Credits")}</l>", true) { // game links
                TextColor = Color.White,
                PositionOffset = new Vector2(0, 2),
                LinkAction = (_, link) => {
                    var url = link.Match.Groups[1].Value;
                    switch (url) {
                        case "Credits": {
                            var credits = new CoveringGroup();
                            var creditsPanel = credits.AddChild(new Panel(Anchor.Center, new Vector2(200, 150), Vector2.Zero, false, true, false) {
                                ChildPadding = new Padding(5)
                            });
                            // Each credits line is handled one of three ways. A blank line becomes
                            // a 5-unit gap. A line with exactly one "--" becomes two half-width
                            // columns, the left one right-aligned: "Art -- Someone" shows "Art" on
                            // the left and "Someone" on the right. Any other line, including one
                            // with two or more "--", is shown centered in full.
                            foreach (var credit in Localization.Credits) {
                                if (string.IsNullOrWhiteSpace(credit)) {
                                    creditsPanel.AddChild(new VerticalSpace(5));
                                    continue;
                                }
                                var splitCredit = credit.Split("--");
                                if (splitCredit.Length == 2) { // credit is made up of left and right side
                                    creditsPanel.AddChild(new Paragraph(Anchor.AutoLeft, 0.5f, splitCredit[0].TrimEnd()) {
                                        Padding = new Padding(0, 2, 0, 0),
                                        Alignment = TextAlignment.Right
                                    });
                                    creditsPanel.AddChild(new Paragraph(Anchor.AutoInlineIgnoreOverflow, 0.5f, splitCredit[1].TrimStart()) {
                                        Padding = new Padding(2, 0, 0, 0)
                                    });
                                }
                                else {
                                    creditsPanel.AddChild(new Paragraph(Anchor.AutoCenter, 1, credit, true));
                                }
                                creditsPanel.AddChild(new VerticalSpace(2));
                            }
                            // The credits overlay is registered under its own root name.
                            ui.Add("Credits", credits);
                            break;
                        }
                        default:
                            MlemPlatform.Current.OpenLinkOrFile(url);
                            break;
                    }
                }
            });

            // The top-right column widens to fit its children and holds the notifications content.
            var right = menu.AddChild(new Group(Anchor.TopRight, Vector2.One, true) { // right side text elements
                SetWidthBasedOnChildren = true
            });
            right.AddChild(Notifications.CreateContent()); // notifications

            // The news corner at the bottom right does not take mouse input itself; only its
            // children do.
            var newStuff = menu.AddChild(new Group(Anchor.BottomRight, Vector2.One, true) { // ingame "news"
                PositionOffset = new Vector2(2),
                SetWidthBasedOnChildren = true,
                CanBeMoused = false
            });
            // A tooltip-styled bar saying a newer version exists. It starts hidden, and its
            // OnUpdated below decides when it shows.
            var bar = newStuff.AddChild(new Panel(Anchor.TopLeft, Vector2.One, Vector2.Zero, true, false, true) {
                SetWidthBasedOnChildren = true,
                Texture = ui.Style.TooltipBackground,
                Padding = new Padding(0, 1, 0, 0),
                IsHidden = true
            });
            // The text is a function, so it picks the full-release or preview message from the
            // flags at draw time, after the changelog has been parsed.
            bar.AddChild(new Paragraph(Anchor.AutoLeft, 85, _ => Localization.Get(LnCategory.Ui, newerFullVersion ? "NewStuffInfo" : "NewPreviewInfo", "https://link.gamesite.example/previews")) {
                TextColor = ui.Style.TooltipTextColor,
            });
            // The icon also follows the newer-version flag each draw and is offset 12 units
            // up-left so it overhangs the bar's corner.
            bar.AddChild(new Image(Anchor.TopLeft, new Vector2(16), _ => TextureHandler.UiTexture[newerFullVersion ? new Point(13, 4) : new Point(10, 3)]) {
                PositionOffset = new Vector2(-12)
            });
            var logButton = newStuff.AddChild(ElementHelper.ImageButton(Anchor.AutoInlineBottomIgnoreOverflow, new Vector2(12), TextureHandler.UiTexture[13, 2], null, Localization.Get(LnCategory.Ui, "ShowChangelog"), 2));
            logButton.GetChildren<Image>().First().Color = Color.Green;
            // The changelog panel starts hidden and scrolls. The log button toggles it and swaps
            // its icon between texture cells 13 and 14 to show the state.
            var log = newStuff.AddChild(new Panel(Anchor.AutoRight, new Vector2(120, 175), Vector2.Zero, false, true, true) {
                PositionOffset = new Vector2(0, 1),
                IsHidden = true
            });
            log.AddGamepadScrolling();
            logButton.OnPressed = _ => {
                log.IsHidden = !log.IsHidden;
                logButton.GetChildren<Image>().First().Texture = TextureHandler.UiTexture[new Point(log.IsHidden ? 13 : 14, 2)];
            };
            // The bar shows only when some newer version was found and the changelog is closed.
            bar.OnUpdated = (e, _) => e.IsHidden = !(newerFullVersion || newerPreview) || !log.IsHidden;
            // Starts the changelog fetch in the background. The panel is filled later, once the
            // text is available.
            InitializeChangelog(log);

            var mods = menu.AddChild(new Group(Anchor.BottomLeft, Vector2.One, true) { // mod "news"
                PositionOffset = new Vector2(2),
                SetWidthBasedOnChildren = true,
                CanBeMoused = false
            });
            // The mods news panel stays hidden unless InitializeNews finds non-blank news text.
            var modsPanel = mods.AddChild(new Panel(Anchor.AutoLeft, new Vector2(120, 100), Vector2.Zero, false, true, true) {
                IsHidden = true
            });
            modsPanel.AddGamepadScrolling();
            InitializeNews(modsPanel);

            // Removing the main menu root unloads the background texture by its asset name, so
            // each rebuild loads a fresh random image.
            ui.Add("MainMenu", menu).OnRemovedFromUi += _ => GameImpl.Instance.Content.UnloadAsset(bg.Name);
            // Gamepad and keyboard navigation start on New Game.
            menu.Root.SelectElement(newGame);

            // Enumerates the saves folder on every call, and it is called each update through the
            // buttons panel.
            void UpdateLoadButton() {
                loadGame.IsHidden = !SaveHandler.GetSavesDir().EnumerateDirectories().Any();
                newGame.Size = new Vector2(loadGame.IsHidden ? 122 : 60, 12);
            }

            // Draws the background at half element scale and half opacity. The offset is pos times
            // the difference between the screen size and the scaled image size. For example, with
            // an 800-wide area and a 1000-wide scaled image, pos.X 0.5 gives an x offset of -100,
            // so pos pans across the overflow.
            void OnBackgroundDrawn(Element el, GameTime time, SpriteBatch batch, float alpha) {
                var scale = el.Scale / 2;
                var off = pos * (el.DisplayArea.Size - bg.Bounds.Size.ToVector2() * scale);
                batch.Draw(bg, off, null, Color.White * 0.5f, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
            }

            // Moves pos by half a unit of velocity divided by the image diagonal in pixels; a
            // 3000x2000 image moves about 0.00014 per update. Leaving 0..1 on an axis reverses
            // that axis, so the image bounces between its edges.
            void OnBackgroundUpdate(Element el, GameTime time) {
                pos += vel * 0.5f / bg.Bounds.Size.ToVector2().Length();
                if (pos.X is < 0 or >= 1) vel.X *= -1;
                if (pos.Y is < 0 or >= 1) vel.Y *= -1;
            }
        }
        
        /// <summary>
        /// Builds the 14-unit in-game menu button. It also opens the menu when Escape or Start is
        /// pressed, but only while its root is the active root, so it stays inactive under another
        /// overlay. It cannot be selected; a Start hint icon is shown instead.
        /// </summary>
        internal static Button CreateInGameMenuButton() {
            var btn = new Button(Anchor.AutoInlineIgnoreOverflow, new Vector2(14), null, Localization.Get(LnCategory.Ui, "InGameMenu")) {
                OnPressed = OpenInGameMenu,
                OnUpdated = (element, _) => {
                    if (element.IsActiveRoot() && element.Controls.Input.IsAnyPressed(Keys.Escape, Buttons.Start))
                        OpenInGameMenu(element);
                },
                ChildPadding = new Padding(1),
                CanBeSelected = false
            };
            btn.AddChild(new Image(Anchor.Center, Vector2.One, TextureHandler.UiTexture[6, 2]));
            btn.AddChild(GamepadHint(Anchor.TopRight, _ => Buttons.Start, new Vector2(-3), new Vector2(8)));
            return btn;
        }


        /// <summary>
        /// Opens the pause menu unless an "InGameMenu" root is already present. The game stays
        /// paused while the root exists.
        /// </summary>
        internal static void OpenInGameMenu(Element element) {
            if (element.System.Get("InGameMenu") != null)
                return;

            var menu = new CoveringGroup();
            var root = element.System.Add("InGameMenu", menu);
            root.SetPauseGame(true);

            var panel = menu.AddChild(new Panel(Anchor.Center, new Vector2(100, 1), Vector2.Zero, true, false, true));
            var btn = panel.AddChild(new Button(Anchor.AutoLeft, new Vector2(1, 13), Localization.Get(LnCategory.Ui, "Options")) {
                Padding = new Padding(0, 0.5f),
                OnPressed = e => OptionsMenu.Initialize(e.System, false, OptionsMenu.Tab.General)
            });
            // The first button is selected for gamepad navigation.
            root.SelectElement(btn);

            panel.AddChild(new Button(Anchor.AutoLeft, new Vector2(1, 13), Localization.Get(LnCategory.Ui, "Feedback")) {
                Padding = new Padding(0, 0.5f),
                OnPressed = _ => MlemPlatform.Current.OpenLinkOrFile(SaveHandler.GetFeedbackLink())
            });
            panel.AddChild(new VerticalSpace(4));
            panel.AddChild(new Button(Anchor.AutoLeft, new Vector2(1, 13), Localization.Get(LnCategory.Ui, "Achievements")) {
                Padding = new Padding(0, 0.5f),
                OnPressed = _ => AchievementType.OpenMenu()
            });
            // Each of the three mode-changing buttons saves inside a transition and continues only
            // if SaveHandler.Save returns true, so a failed save leaves the player in the game.
            // They are disabled when CanSwitchGameModes is false but stay selectable, so the
            // tooltip explaining why can still be reached.
            panel.AddChild(new Button(Anchor.AutoLeft, new Vector2(1, 13), Localization.Get(LnCategory.Ui, "GoToMap")) {
                Padding = new Padding(0, 0.5f),
                OnPressed = _ => {
                    // saving is important here!
                    Transition(() => {
                        if (SaveHandler.Save(GameImpl.Instance))
                            GameImpl.Instance.SwitchGameMode(GameImpl.GameMode.SelectHousehold);
                    });
                },
                IsDisabled = !GameImpl.Instance.CanSwitchGameModes() || GameImpl.Instance.Mode == GameImpl.GameMode.SelectHousehold,
                CanSelectDisabled = true
            }).AddTooltip(new Tooltip(GetModeSwitchTooltip) { Delay = TimeSpan.Zero, DisplayInAutoNavMode = true });
            panel.AddChild(new VerticalSpace(4));
            panel.AddChild(new Button(Anchor.AutoLeft, new Vector2(1, 13), Localization.Get(LnCategory.Ui, "QuitToMainMenu")) {
                Padding = new Padding(0, 0.5f),
                OnPressed = _ => {
                    // saving is important here!
                    Transition(() => {
                        if (SaveHandler.Save(GameImpl.Instance))
                            GameImpl.Instance.SwitchGameMode(GameImpl.GameMode.MainMenu);
                    });
                },
                IsDisabled = !GameImpl.Instance.CanSwitchGameModes(),
                CanSelectDisabled = true
            }).AddTooltip(new Tooltip(GetModeSwitchTooltip) { Delay = TimeSpan.Zero, DisplayInAutoNavMode = true });
            panel.AddChild(new Button(Anchor.AutoLeft, new Vector2(1, 13), Localization.Get(LnCategory.Ui, "SaveAndQuit")) {
                Padding = new Padding(0, 0.5f),
                OnPressed = _ => {
                    // saving is important here!
                    Transition(() => {
                        if (SaveHandler.Save(GameImpl.Instance))
                            GameImpl.Instance.Exit();
                    }, null, TransitionType.Fade);
                },
                IsDisabled = !GameImpl.Instance.CanSwitchGameModes(),
                CanSelectDisabled = true
            }).AddTooltip(new Tooltip(GetModeSwitchTooltip) { Delay = TimeSpan.Zero, DisplayInAutoNavMode = true });
        }

        /// <summary>
        /// Tooltip text for the mode-switch buttons. It is empty while switching is allowed and
        /// otherwise a localized message about missing lot requirements.
        /// </summary>
        internal static string GetModeSwitchTooltip(Paragraph p) {
            return GameImpl.Instance.CanSwitchGameModes() ? string.Empty : Localization.Get(LnCategory.Ui, "LotRequirementsMissing");
        }

        /// <summary>
        /// Builds the map-switch button. The static map list is read once here and later used only
        /// to find preview textures. The button is disabled when at most one map is loaded or a
        /// tool other than none or PlayModeTool is active.
        /// </summary>
        internal static Button CreateMapSwitchButton() {
            var game = GameImpl.Instance;
            var maps = Map.GetStaticMaps().ToArray();

            // btn is declared before assignment so the OnUpdated handler and Open can refer to it.
            Button btn = null;
            btn = new Button(Anchor.AutoInlineIgnoreOverflow, new Vector2(14), null, null) {
                OnPressed = _ => Open(),
                ChildPadding = new Padding(2),
                CanBeSelected = false,
                AutoDisableCondition = _ => game.CurrentMaps.Count <= 1 || game.CurrentTool is not (null or PlayModeTool)
            };
            btn.OnUpdated += (_, _) => {
                // The gamepad X button opens the menu only while the left trigger is not held, and
                // only when the button is enabled and its root is active.
                if (!btn.IsDisabled && btn.IsActiveRoot() && !btn.Controls.Input.IsDown(Options.Instance.LeftTrigger) && btn.Controls.Input.IsPressed(Options.Instance.XButton))
                    Open();
            };
            btn.AddTooltip(_ => Localization.Get(LnCategory.Ui, game.CurrentMaps.Count <= 1 ? "MapSwitchUnavailable" : "MapSwitch"));

            btn.AddChild(new Image(Anchor.Center, Vector2.One, TextureHandler.UiTexture[19, 3]));

            btn.AddChild(GamepadHint(Anchor.TopRight, o => o.XButton, new Vector2(-3, -4), new Vector2(8)));
            return btn;

            // Opens a paused overlay with one button per loaded map. The current map's button is
            // disabled.
            void Open() {
                var menu = new CoveringGroup();
                var root = btn.System.Add("MapSwitchMenu", menu);
                root.SetPauseGame(true);

                var panel = menu.AddChild(new Panel(Anchor.Center, new Vector2(150, 0.75f), Vector2.Zero, false, true, false) {
                    ChildPadding = new Padding(2, 4, 2, 2)
                });

                foreach (var map in GameImpl.Instance.CurrentMaps.Values) {
                    // The preview is found by matching the map name to a static map's file name
                    // without extension. With no match, FirstOrDefault returns a default tuple
                    // whose texture is null, and the image is skipped below.
                    var tex = maps.FirstOrDefault(s => Path.GetFileNameWithoutExtension(s.Item1) == map.Info.Name).Item3;
                    var el = panel.AddChild(new Button(Anchor.AutoLeft, new Vector2(1), null, null) {
                        Padding = new Padding(0, 0.5f),
                        SetHeightBasedOnChildren = true,
                        ChildPadding = new Padding(2.5f),
                        OnPressed = _ => {
                            // The menu closes in the callback passed to SwitchMap. The camera then
                            // zooms to 0.5 and centers on the map's middle tile plus half a tile,
                            // converted to screen space: a 100x100 map centers at (50.5, 50.5).
                            game.SwitchMap(map, () => {
                                menu.Close(false);
                                game.Camera.Scale = 0.5f;
                                game.Camera.LookingPosition = (map.Size.ToVector2() / 2 + Vector2.One / 2).ToScreenPos(0, false, true, false);
                            });
                        },
                        IsDisabled = GameImpl.Instance.CurrentMap == map
                    });
                    el.AddChild(new Paragraph(Anchor.AutoCenter, 1, map.Info.Custom ? map.Info.Name : Localization.Get(LnCategory.Names, map.Info.Name), true) {
                        Alignment = TextAlignment.Center
                    });
                    if (tex != null)
                        el.AddChild(new Image(Anchor.AutoLeft, new Vector2(1, -0.25f), new TextureRegion(tex)) {
                            Padding = new Padding(1)
                        });
                }

                // Selects the first child button that can be selected, or nothing if none can.
                menu.Root.SelectElement(panel.GetChildren<Button>(b => b.CanBeSelected, true).FirstOrDefault());
            }
        }

        #region Export and Import Menus
        
        /// <summary>
        /// Shows a dialog that writes obj as JSON to a named file in directory. canClose decides
        /// whether the dialog can be dismissed without finishing. The list of existing files is
        /// read once when the dialog opens, so the overwrite warning does not notice files created
        /// afterwards.
        /// </summary>
        internal static void OpenExportMenu(DirectoryInfo directory, object obj, string defaultName, string nameDescriptionKey, string exceptionKey, string itchTopic, bool canClose = true) {
            var existing = directory.GetFiles();

            var group = new CoveringGroup(true, _ => canClose, canClose);
            var naming = group.AddChild(new Panel(Anchor.Center, new Vector2(120, 1), Vector2.Zero, true, false, true));

            naming.AddChild(new Paragraph(Anchor.AutoLeft, 1, Localization.Get(LnCategory.Ui, nameDescriptionKey)));
            var text = naming.AddChild(new TextField(Anchor.AutoLeft, new Vector2(1, 12), TextField.FileNames) {
                PositionOffset = new Vector2(0, 2),
                TextColor = Color.Black
            });
            // The default name is filled in without raising the text-changed handling.
            text.SetText(defaultName, false);
            
            // The text is a function re-run on each update. It shows a bold overwrite warning when
            // the trimmed name plus ".json" matches an existing file, ignoring case, and is empty
            // otherwise.
            naming.AddChild(new Paragraph(Anchor.AutoCenter, 1, _ => existing.Any(f => f.Name.Equals(text.Text.Trim() + ".json", StringComparison.OrdinalIgnoreCase)) ? "<b>" + Localization.Get(LnCategory.Ui, "OverwriteExport") : string.Empty) {
                PositionOffset = new Vector2(0, 2)
            }); // warning for overwriting
            
            naming.AddChild(new Button(Anchor.AutoCenter, new Vector2(50, 12), Localization.Get(LnCategory.Ui, "Done")) { // done button
                PositionOffset = new Vector2(0, 3),
                OnPressed = b => {
                    // The file name is the trimmed text plus ".json". An existing file with that
                    // name is overwritten by CreateText.
                    var file = new FileInfo(Path.Combine(directory.FullName, text.Text.Trim() + ".json"));
                    try {
                        var serializer = SaveHandler.CreateSerializer();
                        using (var writer = file.CreateText())
                            serializer.Serialize(writer, obj);
                    } catch (Exception e) {
                        ProgramConfig.Logger.Warn($"There was an error exporting {obj} to {file}", e);
                        SaveHandler.AddErrorNotification(exceptionKey);
                        return;
                    }

                    ProgramConfig.Logger.Info($"Exported {obj} to {file}");
                    // After a successful export the naming dialog closes and a second dialog
                    // opens. It offers the containing folder, a community topic link built from
                    // itchTopic, any SDK additions and the roadmap hint.
                    group.Close();
                    
                    var group2 = new CoveringGroup();
                    var panel2 = group2.AddChild(new Panel(Anchor.Center, new Vector2(120, 1), Vector2.Zero, true, false, true));
                    panel2.AddChild(new Paragraph(Anchor.AutoLeft, 1, Localization.Get(LnCategory.Ui, "ExportedInfo", file.Name)));

                    panel2.AddChild(new VerticalSpace(2));
                    var open = panel2.AddChild(ElementHelper.ImageButton(Anchor.AutoCenter, new Vector2(1, 12), TextureHandler.UiTexture[14, 0], Localization.Get(LnCategory.Ui, "OpenInExplorer"), null, 1));
                    open.OnPressed = _ => MlemPlatform.Current.OpenLinkOrFile(file.Directory.FullName);
                    open.PositionOffset = new Vector2(0, 1);

                    var upload = panel2.AddChild(ElementHelper.ImageButton(Anchor.AutoCenter, new Vector2(1, 12), TextureHandler.UiTexture[1, 1], Localization.Get(LnCategory.Ui, "ShareToCommunity"), null, 1));
                    upload.OnPressed = _ => MlemPlatform.Current.OpenLinkOrFile("https://itch.io/category/" + itchTopic + "/new-topic");
                    upload.PositionOffset = new Vector2(0, 1);

                    foreach (var sdk in GameImpl.Instance.Sdks)
                        sdk.OnItemExported(file, obj, panel2);
                    
                    panel2.AddChild(EarlyAccessRoadmap(Anchor.AutoCenter, Vector2.One, "MorePolishedExport"));

                    b.System.Add("ExportInfo", group2);
                }, AutoDisableCondition = _ => string.IsNullOrWhiteSpace(text.Text) || Path.GetFullPath(text.Text).StartsWith(@"\\")
            });
            GameImpl.Instance.UiSystem.Add("ExportMenu", group);
        }

        /// <summary>
        /// Shows a list of importable items. content receives the dialog group and yields a panel,
        /// file, object and custom flag for each item. Items are sorted by file name. Custom items
        /// go under the first heading, with SDK decorations; the rest go under the default heading.
        /// Null panels are skipped.
        /// </summary>
        internal static void OpenImportMenu(Func<CoveringGroup, IEnumerable<(Panel panel, FileInfo file, object obj, bool custom)>> content, DirectoryInfo customDirectory, string communitySlug) {
            var group = new CoveringGroup();
            var menu = group.AddChild(new Panel(Anchor.Center, new Vector2(160), Vector2.Zero, true, false, true));

            var main = menu.AddChild(new Panel(Anchor.AutoLeft, new Vector2(1, 130), Vector2.Zero, false, true, false) {
                ChildPadding = new Padding(0),
                Texture = null
            });
            main.AddChild(new Paragraph(Anchor.AutoLeft, 1, Localization.Get(LnCategory.Ui, "CustomImport")) {
                TextScale = 0.07f
            });
            var customPanel = main.AddChild(new Group(Anchor.AutoLeft, Vector2.One));
            
            main.AddChild(new VerticalSpace(8));
            main.AddChild(new Paragraph(Anchor.AutoLeft, 1, Localization.Get(LnCategory.Ui, "DefaultImport")) {
                TextScale = 0.07f
            });
            var internPanel = main.AddChild(new Group(Anchor.AutoLeft, Vector2.One));

            // create content
            Update();
            // add watcher to reload the menu if anything in the directories changes
            var watcher = SaveHandler.WatchForCustomContentChanges(customDirectory.FullName, (_, _) => CoroutineHandler.InvokeLater(CoroutineEvents.Update, Update), "*.json");
            group.OnRemovedFromUi += _ => watcher.Dispose();
            
            // Both sections are cleared and refilled on every call. content is called again each
            // time, so it should return fresh panels.
            void Update() {
                customPanel.RemoveChildren();
                internPanel.RemoveChildren();

                foreach (var (panel, file, _, custom) in content(group).OrderBy(kv => kv.file.Name)) {
                    if (panel != null) {
                        if (custom) {
                            foreach (var sdk in GameImpl.Instance.Sdks)
                                sdk.OnCustomContentItemDisplayed(panel, Anchor.BottomLeft, file.Directory);
                            customPanel.AddChild(panel);
                        } else {
                            internPanel.AddChild(panel);
                        }
                    }
                }

                // When nothing custom is found, a placeholder paragraph tells the user none is
                // installed.
                if (!customPanel.GetChildren().Any())
                    customPanel.AddChild(new Paragraph(Anchor.AutoLeft, 1, Localization.Get(LnCategory.Ui, "NoCustomContentInstalled")));
            }
        
            AddImportButtons(menu, customDirectory.FullName, communitySlug);

            GameImpl.Instance.UiSystem.Add("ImportMenu", group);
        }

        /// <summary>
        /// Adds a centered row with a button that opens directory and one that opens the community
        /// page for communitySlug, lets each SDK add to the row, and then appends the roadmap hint
        /// to parent.
        /// </summary>
        internal static void AddImportButtons(Element parent, string directory, string communitySlug) {
            var buttons = parent.AddChild(new Group(Anchor.AutoCenter, Vector2.One, true) {
                SetWidthBasedOnChildren = true,
                PositionOffset = new Vector2(0, 2)
            });

            var open = buttons.AddChild(ElementHelper.ImageButton(Anchor.AutoCenter, new Vector2(1, 12), TextureHandler.UiTexture[14, 0], Localization.Get(LnCategory.Ui, "OpenInExplorer"), null, 1));
            open.OnPressed = _ => MlemPlatform.Current.OpenLinkOrFile(directory);

            var upload = buttons.AddChild(ElementHelper.ImageButton(Anchor.AutoCenter, new Vector2(1, 12), TextureHandler.UiTexture[1, 1], Localization.Get(LnCategory.Ui, "CommunityShowcase"), null, 1));
            upload.OnPressed = _ => MlemPlatform.Current.OpenLinkOrFile($"https://gamesite.example/community#{communitySlug}");
            upload.PositionOffset = new Vector2(0, 1);

            foreach (var sdk in GameImpl.Instance.Sdks)
                sdk.OnImportMenuDisplayed(parent, buttons);

            parent.AddChild(EarlyAccessRoadmap(Anchor.AutoCenter, Vector2.One, "MorePolishedImport"));
        }
        
        /// <summary>
        /// Appends an 80%-wide block to the new-game map picker with a "get more maps" note and
        /// import buttons for the custom maps folder.
        /// </summary>
        internal static void AddMoreMapsInfo(Panel panel) {
            var group = panel.AddChild(new Group(Anchor.AutoCenter, new Vector2(0.8f), true) {
                PositionOffset = new Vector2(0f, 4)
            });
            
            group.AddChild(new Paragraph(Anchor.AutoCenter, 1, Localization.Get(LnCategory.Ui, "GetMoreMaps"), true));
            AddImportButtons(group, Map.GetCustomMapsFolder().FullName, "worlds");
        }
        
        #endregion

        /// <summary>
        /// Returns a getter for a rendered preview of an exported lot file. Loading runs on the
        /// thread pool when async is true. The getter returns null until loading finishes and stays
        /// null if loading failed. On its first call after that it renders once into a
        /// RenderTarget2D of the given size and then returns the same texture. It needs the
        /// graphics device, so it belongs in draw code.
        /// </summary>
        internal static Func<Texture2D> CreateLotPreview(Map map, string fileName, Point size, float tileScale, Color backgroundColor, bool async = true) {
            ExportedLot preview = null;
            RenderTarget2D texture = null;

            if (async)
                Task.Run(Load);
            else
                Load();

            return GetPreview;
            
            Texture2D GetPreview() {
                if (texture == null && preview != null) {
                        var batch = GameImpl.Instance.SpriteBatch;
                        texture = new RenderTarget2D(batch.GraphicsDevice, size.X, size.Y);
                        using (batch.GraphicsDevice.WithRenderTarget(texture)) {
                            batch.GraphicsDevice.Clear(backgroundColor);
                            // Scales the lot so its larger side fits: tileScale 1 gives scale 0.5
                            // for a 20x10 lot and 2 for a 5x5 lot.
                            var scale = tileScale / Math.Max(preview.Area.Width, preview.Area.Height) * 10;
                            // Puts the lot's center, converted to screen coordinates and scaled,
                            // at the middle of the render target.
                            var offset = -preview.Area.Size.Divide(2f).ToVector2().ToScreenPos(0, false, true, true) * scale + size.ToVector2() / 2;
                            var matrix = Matrix.CreateScale(scale, scale, 1) * Matrix.CreateTranslation(offset.X, offset.Y, 0);
                            
                            // Uses front-to-back sorting, point sampling and the map's
                            // depth-stencil state, so the lot's depth order and pixel look are
                            // kept.
                            batch.Begin(SpriteSortMode.FrontToBack, null, SamplerState.PointClamp, Map.DepthStencilState, transformMatrix: matrix);
                            MoveLotTool.Draw(preview, new Point(-preview.Area.X, -preview.Area.Y), new GameTime(), batch, false);
                            batch.End();
                        }
                }
                return texture;
            }

            // Reads the lot JSON from a rooted file path or, for a relative path, from the content
            // container. Errors on single entries are marked handled and logged, so bad items are
            // skipped instead of failing the load. preview is assigned only after validation and
            // moving are done, so the getter never renders a half-prepared lot. Other exceptions
            // are logged and preview stays null.
            void Load() {
                try {
                    var serializer = SaveHandler.CreateSerializer((_, a) => {
                        a.ErrorContext.Handled = true;
                        ProgramConfig.Logger.Warn($"Error loading {a.CurrentObject}", a.ErrorContext.Error);
                    });
                    using (var stream = Path.IsPathRooted(fileName) ? File.OpenRead(fileName) : TitleContainer.OpenStream(fileName)) {
                        var lot = serializer.Deserialize<ExportedLot>(new JsonTextReader(new StreamReader(stream)));
                        lot.Furniture.RemoveAll(f => !f.SetMapAndValidate(map));
                        // Every wall is moved into WallLikes; the predicate adds each one and
                        // returns true. All wall-like objects are then validated together with the
                        // others against the map.
                        lot.Walls.RemoveAll(w => {
                            lot.WallLikes.Add(w);
                            return true;
                        });
                        lot.WallLikes.RemoveAll(w => !w.Validate(map));
                        lot.Roofs.RemoveAll(r => !r.Validate());
                        lot.Stairs.RemoveAll(s => !s.Validate(map));

                        // Shifts the lot's contents by minus its area origin.
                        MoveLotTool.Move(lot, new Point(-lot.Area.X, -lot.Area.Y));
                        preview = lot;
                    }
                } catch (Exception e) {
                    ProgramConfig.Logger.Error("Error loading preview for " + fileName, e);
                }
            }
        }

        /// <summary>
        /// Returns a draw action that shows the members of an exported household side by side.
        /// Loading follows the same async or sync rule as the lot preview. Nothing is drawn until
        /// loading succeeds. A missing file silently leaves no preview, and other errors are
        /// logged.
        /// </summary>
        internal static Action<(SpriteBatch batch, Vector2 pos, float width, float scale)> CreateHouseholdPreview(string fileName, bool async = true) {
            (Person, Direction2)[] people = null;

            if (async)
                Task.Run(Load);
            else
                Load();

            return Draw;

            void Draw((SpriteBatch batch, Vector2 pos, float width, float scale) t) {
                var (batch, pos, width, scale) = t;

                if (people == null)
                    return;

                // Spacing shrinks as the household grows: margin is 15 minus the member count, so
                // 3 people are 12 units apart. The row of margin × (n − 1) plus one person's draw
                // width is centered in width; with 3 people that is (24 + DrawSize.X) × scale.
                var margin = 15 - people.Length;
                var startPos = pos + new Vector2(width / 2f - (margin * (people.Length - 1) + Person.DrawSize.X) * scale / 2, 0);
                for (var i = 0; i < people.Length; i++) {
                    var (person, dir) = people[i];
                    person.DrawUi(batch, startPos + new Vector2(margin * i * scale, 0), scale, dir);
                }
            }

            void Load() {
                try {
                    var serializer = SaveHandler.CreateSerializer((_, a) => {
                        a.ErrorContext.Handled = true;
                        ProgramConfig.Logger.Warn($"Error loading {a.CurrentObject}", a.ErrorContext.Error);
                    });
                    using (var stream = Path.IsPathRooted(fileName) ? File.OpenRead(fileName) : TitleContainer.OpenStream(fileName)) {
                        var household = serializer.Deserialize<ExportedHousehold>(new JsonTextReader(new StreamReader(stream)));
                        // Each member's clothes are validated, and a facing of right or down is
                        // chosen once here, so it stays the same from frame to frame.
                        people = household.Members.Select((p, _) => {
                            p.ValidateClothes();
                            return (p, Random.GetRandomEntry(new[] {Direction2.Right, Direction2.Down}));
                        }).ToArray();
                    }
                } catch (FileNotFoundException) {
                    // if the preview is not found we don't do anything
                } catch (Exception e) {
                    ProgramConfig.Logger.Error("Error loading preview for " + fileName, e);
                }
            }
        }

        /// <summary>
        /// Mouse and gamepad inputs become inline image codes named after the button. Any other
        /// input type falls back to its ToString text.
        /// </summary>
        internal static string DisplayInputName(GenericInput input) {
            return input.Type switch {
                GenericInput.InputType.Mouse => $"<i Mouse{input.MouseButton}>",
                GenericInput.InputType.Gamepad => $"<i Button{input.Button}>",
                _ => input.ToString()
            };
        }


        /// <summary>
        /// Shows an error dialog with text under root name. Given a log file, it offers to report
        /// it or not; without one, it offers a single okay button.
        /// </summary>
        internal static void DisplayErrorInfo(string text, FileInfo logFile, string name) {
            var group = new CoveringGroup(true, _ => false, false);
            var panel = group.AddChild(new Panel(Anchor.Center, new Vector2(130), Vector2.Zero, true, false, true) { DrawColor = ColorHelper.FromHexRgb(0xFF6E6E) });
            panel.AddChild(new Paragraph(Anchor.AutoLeft, 1, text));

            if (logFile != null) {
                panel.AddChild(new Button(Anchor.AutoCenter, new Vector2(100, 12), Localization.Get(LnCategory.Ui, "Report")) {
                    PositionOffset = new Vector2(0, 5),
                    OnPressed = _ => {
                        // The log is opened with FileShare.ReadWrite, so it can be read while
                        // another writer still holds it open. Its whole content goes into the
                        // feedback link before the dialog closes.
                        using (var reader = new StreamReader(logFile.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite))) {
                            MlemPlatform.Current.OpenLinkOrFile(SaveHandler.GetFeedbackLink(true, reader.ReadToEnd()));
                            group.Close();
                        }
                    }
                });
                
                panel.AddChild(new Button(Anchor.AutoCenter, new Vector2(75, 12), Localization.Get(LnCategory.Ui, "DontReport")) {
                    PositionOffset = new Vector2(0, 1),
                    OnPressed = _ => group.Close()
                });
            } else {
                panel.AddChild(new Button(Anchor.AutoCenter, new Vector2(100, 12), Localization.Get(LnCategory.Ui, "Okay")) {
                    PositionOffset = new Vector2(0, 5),
                    OnPressed = _ => group.Close()
                });
            }

            GameImpl.Instance.UiSystem.Add(name, group);
        }

        /// <summary>
        /// Wraps the three state getters as loading-screen lines. The first is a localization key.
        /// The second, when not null, is prefixed with "MapLoadState" to form a key. Progress
        /// becomes a truncated percentage, so 0.456 shows "45%", and is blank while progress is 0.
        /// </summary>
        internal static void DisplayMapLoadingScreen(Func<string> getMapLoadState, Func<string> getState, Func<float> getProgress) {
            DisplayLoadingScreen(
                () => Localization.Get(LnCategory.Ui, getMapLoadState()),
                () => getState() != null ? Localization.Get(LnCategory.Ui, "MapLoadState" + getState()) : string.Empty,
                () => getProgress() > 0 ? $"{(int) (getProgress() * 100)}%" : string.Empty
            );
        }

        /// <summary>
        /// Registers a full-screen "LoadingScreen" root on a solid backdrop. The three lines are
        /// functions re-evaluated as the screen updates, so they can show live progress. A null
        /// line function leaves just the formatting prefix. The screen also shows a heading and,
        /// when any hint keys exist, one random hint. ShowSplashScreen later fades this same root
        /// out.
        /// </summary>
        internal static void DisplayLoadingScreen(Func<string> firstLine, Func<string> secondLine = null, Func<string> thirdLine = null) {
            var group = new Group(Anchor.TopLeft, Vector2.One, false) {
                OnDrawn = (e, _, batch, _) => batch.Draw(batch.GetBlankTexture(), e.DisplayArea, ColorHelper.FromHexRgb(0x31652B))
            };

            group.AddChild(new Paragraph(Anchor.Center, 1, _ => "<i>" + firstLine?.Invoke(), true) {
                TextScale = 0.075f,
                TextColor = Color.White,
                PositionOffset = new Vector2(0, -20)
            });

            group.AddChild(new Paragraph(Anchor.AutoCenter, 1, _ => "<i>" + secondLine?.Invoke(), true) {
                TextScale = 0.07f,
                TextColor = Color.White
            });

            group.AddChild(new Paragraph(Anchor.AutoCenter, 1, _ => "<i>" + thirdLine?.Invoke(), true) {
                TextScale = 0.07f,
                TextColor = Color.White
            });

            // The heading uses an alternate localization key with a 1 in 100 chance.
            group.AddChild(new Paragraph(Anchor.BottomCenter, 1, "<i>" + Localization.Get(LnCategory.Ui, Random.Next(100) == 0 ? "DoYouCanoe" : "DidYouKnow"), true) {
                TextScale = 0.075f,
                TextColor = Color.White,
                PositionOffset = new Vector2(0, 40)
            });
            var hintKeys = Localization.GetHintsKeys().ToArray();
            if (hintKeys.Length > 0) {
                group.AddChild(new Paragraph(Anchor.AutoCenter, 0.8f, Localization.Get(LnCategory.Hints, Random.GetRandomEntry(hintKeys))) {
                    TextScale = 0.07f,
                    TextColor = Color.White,
                    PositionOffset = new Vector2(0, 2),
                    Alignment = TextAlignment.Center
                });
            }
            GameImpl.Instance.UiSystem.Add("LoadingScreen", group);
        }

        /// <summary>
        /// Turns off CanBePressed on each element that had it on, and chains a restore action for
        /// exactly those. reenable stays null when none were pressable, and elements that were
        /// already unpressable stay that way after restoring.
        /// </summary>
        internal static void DisableElements(IEnumerable<Element> elements, out Action reenable) {
            reenable = null;
            foreach (var element in elements) {
                if (element.CanBePressed) {
                    element.CanBePressed = false;
                    reenable += () => {
                        element.CanBePressed = true;
                    };
                }
            }
        }

        /// <summary>
        /// Builds a green roadmap hint box with a roadmap link and the text for localizationKey.
        /// When early-access hints are hidden it returns an empty zero-size group, so callers can
        /// add the result either way.
        /// </summary>
        internal static Element EarlyAccessRoadmap(Anchor anchor, Vector2 size, string localizationKey) {
            if (Options.Instance.HideEarlyAccessHints)
                return new Group(anchor, Vector2.Zero, false);
            var group = new Group(anchor, size, true) {
                OnDrawn = (e, _, batch, alpha) => batch.Draw(batch.GetBlankTexture(), e.DisplayArea, Color.MediumSeaGreen * 0.35f * alpha),
                ChildPadding = new Padding(4),
                Padding = new Padding(0, 2)
            };
            group.AddChild(new Paragraph(Anchor.AutoCenter, 1, "<i Path> <c Black><l https://gamesite.example/roadmap>" + Localization.Get(LnCategory.Ui, "OnTheRoadmap"), true));
            group.AddChild(new Paragraph(Anchor.AutoCenter, 1, Localization.Get(LnCategory.Ui, localizationKey), true) {
                Alignment = TextAlignment.Center,
                TextScale = 0.05f
            });
            return group;
        }

        /// <summary>
        /// Red counterpart of the roadmap hint, warning that a feature is unstable and including
        /// the feedback link. Hidden hints again give an empty zero-size group.
        /// </summary>
        internal static Element UnstableFeatureInfo(Anchor anchor, Vector2 size) {
            if (Options.Instance.HideEarlyAccessHints)
                return new Group(anchor, Vector2.Zero, false);
            var group = new Group(anchor, size, true) {
                OnDrawn = (e, _, batch, alpha) => batch.Draw(batch.GetBlankTexture(), e.DisplayArea, Color.Red * 0.35f * alpha),
                ChildPadding = new Padding(4),
                Padding = new Padding(0, 2)
            };
            group.AddChild(new Paragraph(Anchor.AutoCenter, 1, "<i Debug> " + Localization.Get(LnCategory.Ui, "UnstableFeature", SaveHandler.GetFeedbackLink(true)), true) {
                Alignment = TextAlignment.Center,
                TextScale = 0.05f
            });
            return group;
        }

        /// <summary>
        /// Inline social image that opens link when pressed, lightens on hover, and shows its
        /// tooltip at once, including in auto-nav mode.
        /// </summary>
        private static Element SocialButton(string key, Point texture, string link) {
            var btn = new Image(Anchor.AutoInlineIgnoreOverflow, new Vector2(14, 12), TextureHandler.UiTexture[texture]) {
                Padding = new Padding(1, 0),
                CanBeSelected = true,
                CanBeMoused = true,
                OnPressed = _ => MlemPlatform.Current.OpenLinkOrFile(link),
            };
            btn.OnMouseEnter += _ => btn.Color = Color.LightGray;
            btn.OnMouseExit += _ => btn.Color = Color.White;
            var tooltip = btn.AddTooltip(Localization.Get(LnCategory.Ui, key));
            tooltip.DisplayInAutoNavMode = true;
            tooltip.Delay = TimeSpan.Zero;
            return btn;
        }
        
        /// <summary>
        /// Shows the saved games, newest first by last save time, in pages of ten. The first ten
        /// are added now and a "show more" button adds ten at a time until all are listed. With 25
        /// saves, the list grows from 10 to 20 to 25, and then the button removes itself. Any
        /// existing "Load" root is replaced, which is how delete and rename refresh the list.
        /// </summary>
        private static void OpenLoadPanel(UiSystem ui, Element main) {
            var loadGroup = new CoveringGroup();
            var loadPanel = loadGroup.AddChild(new Panel(Anchor.Center, new Vector2(150, 150), Vector2.Zero, false, true, false) {
                ChildPadding = new Padding(5)
            });

            var loadedAmount = 0;
            // Directories are counted toward the ten even when LoadSave skips them for having no
            // per-save options.
            var dirs = SaveHandler.GetSavesDir().GetDirectories().OrderByDescending(f => SaveHandler.GetLastSaveTime(f.Name)).ToArray();
            Element firstLoad = null;
            
            while (loadedAmount < Math.Min(dirs.Length, 10)) {
                LoadSave(dirs[loadedAmount], -1);
                loadedAmount++;
            }
            // Selection waits one update because the root is added only at the end of this method.
            CoroutineHandler.InvokeLater(CoroutineEvents.Update, () => { // wait for select until the ui system is updated
                loadGroup.Root.SelectElement(firstLoad);
            }); 
            
            if (dirs.Length > loadedAmount) {
                loadPanel.AddChild(new Button(Anchor.AutoCenter, new Vector2(100, 12), Localization.Get(LnCategory.Ui, "ShowMoreSaves")) {
                    PositionOffset = new Vector2(0, 5),
                    OnPressed = e => {
                        firstLoad = null;
                        for (var i = 0; i < 10; i++) {
                            if (loadedAmount >= dirs.Length)
                                break;
                            LoadSave(dirs[loadedAmount], loadPanel.GetChildren().Count() - 1); // - 1 to not place next load buttons before the show more button
                            loadedAmount++;
                        }
                        e.Root.SelectElement(firstLoad);
                        if (loadedAmount >= dirs.Length)
                            e.Parent.RemoveChild(e); // remove this complete element
                    }
                });
            }

            ui.Remove("Load");
            ui.Add("Load", loadGroup);
        
            // Adds one save entry: household preview, name, map names, last save time and a row of
            // actions. It returns early when the folder has no per-save options. index -1 appends;
            // otherwise the entry is inserted at that child position.
            void LoadSave(DirectoryInfo dir, int index) {
                var perSave = PerSaveOptions.Load(dir.Name, false);
                if (perSave == null)
                    return;
                
                var save = loadPanel.AddChild(new Panel(Anchor.AutoLeft, new Vector2(1), Vector2.Zero, true, false, true) {
                    SetHeightBasedOnChildren = true,
                    Padding = new Padding(0, 0, 0, 1),
                    ChildPadding = new Padding(5)
                }, index);

                // The household preview comes from the save's last played file and loads in the
                // background.
                var preview = Menus.CreateHouseholdPreview(SaveHandler.GetLastPlayedFile(dir.Name).FullName);
                save.AddChild(new Group(Anchor.AutoLeft, new Vector2(0.5f, 30), false) {
                    Padding = new Padding(0, 5, 0, 0),
                    CanBeMoused = false,
                    OnDrawn = (e, _, batch, _) => preview((batch, e.DisplayArea.Location, e.DisplayArea.Width, e.Scale))
                });

                var infoGroup = save.AddChild(new Group(Anchor.AutoInlineIgnoreOverflow, new Vector2(0.5f, 30), false) {
                    CanBeMoused = false
                });
                infoGroup.AddChild(new Paragraph(Anchor.AutoLeft, 1, dir.Name));
                // Built-in map names are localized; custom map names are shown as they are stored.
                infoGroup.AddChild(new Paragraph(Anchor.AutoLeft, 1, string.Join(", ", perSave.Maps.Select(m => !m.Custom ? Localization.Get(LnCategory.Names, m.Name) : m.Name))) {
                    PositionOffset = new Vector2(0, 2),
                    TextScale = 0.05f
                });
                // Uses the general date/time pattern "g".
                infoGroup.AddChild(new Paragraph(Anchor.AutoLeft, 1, SaveHandler.GetLastSaveTime(dir.Name)
                    .ToString("g"), true) {
                    TextScale = 0.05f
                });

                var settings = save.AddChild(new Group(Anchor.AutoLeft, Vector2.One, true) {
                    PositionOffset = new Vector2(0, 3)
                });
                settings.AddChild(ElementHelper.ImageButton(Anchor.AutoInlineIgnoreOverflow, new Vector2(12), TextureHandler.UiTexture[1, 3], null, Localization.Get(LnCategory.Ui, "Rename"), 1)).OnPressed = _ => {
                    OpenNameSaveMenu(ui, Localization.Get(LnCategory.Ui, "RenameSave"), Rename);
                };
                var del = settings.AddChild(ElementHelper.ImageButton(Anchor.AutoInlineIgnoreOverflow, new Vector2(12), TextureHandler.UiTexture[12, 3], null, Localization.Get(LnCategory.Ui, "Delete"), 1)); // delete button
                del.PositionOffset = new Vector2(1, 0);
                // Delete asks for confirmation. SDKs are told before the folder is deleted
                // recursively. The panel is then rebuilt, or closed outright if it opened with
                // only one save.
                del.OnPressed = e => {
                    var deleteGroup = new CoveringGroup();
                    var deletePanel = deleteGroup.AddChild(new Panel(Anchor.Center, new Vector2(100), Vector2.Zero, true, false, true));
                    deletePanel.AddChild(new Paragraph(Anchor.AutoLeft, 1, Localization.Get(LnCategory.Ui, "DeleteSave")));
                    deletePanel.AddChild(new Button(Anchor.AutoCenter, new Vector2(50, 12), Localization.Get(LnCategory.Ui, "Yes")) {
                        PositionOffset = new Vector2(0, 3),
                        OnPressed = _ => {
                            foreach (var sdk in GameImpl.Instance.Sdks)
                                sdk.OnSaveDeleted(dir.Name);
                            dir.Delete(true);
                            deleteGroup.Close();
                            if (dirs.Length > 1) {
                                OpenLoadPanel(ui, main);
                            } else { // just close everything if this was the last save because no saves exist now anyways
                                loadGroup.Close();
                            }
                        }
                    });
                    e.System.Add("Delete", deleteGroup);
                };
                foreach (var sdk in GameImpl.Instance.Sdks)
                    sdk.OnSaveDisplayed(settings, dir.Name, perSave);
                
                Button load = null;
                load = settings.AddChild(new Button(Anchor.TopRight, new Vector2(40, 12), Localization.Get(LnCategory.Ui, "Load")) {
                    OnPressed = e => {
                        // Compares the save's recorded mods with those the ModLoader knows and
                        // collects the stored display names of any that are missing. A null
                        // LoadedMods counts as none missing.
                        var missing = perSave.LoadedMods?.Where(kv => !ModLoader.TryGetModInfo(kv.Key, out _)).Select(kv => kv.Value).ToArray() ?? Array.Empty<string>();
                        // With nothing missing the save loads at once. Otherwise a warning lists
                        // each missing mod as "- name" and loads only on confirmation.
                        if (missing.Length <= 0) {
                            Load();
                            return;
                        }
                        var group = new CoveringGroup();
                        var panel = group.AddChild(new Panel(Anchor.Center, new Vector2(120), Vector2.Zero, true, false, true));
                        panel.AddChild(new Paragraph(Anchor.AutoLeft, 1, Localization.Get(LnCategory.Ui, "MissingMods", string.Join('\n', missing.Select(m => "- " + m)))));
                        panel.AddChild(new Button(Anchor.AutoCenter, new Vector2(50, 12), Localization.Get(LnCategory.Ui, "Yes")) {
                            PositionOffset = new Vector2(0f, 3),
                            OnPressed = _ => {
                                group.Close();
                                Load();
                            }
                        });
                        e.System.Add("MissingModWarning", group);
                    }
                });
                // Remembers the first Load button created in the current batch for focus.
                if (firstLoad == null)
                    firstLoad = load;

                // Renaming is reported to SDKs as deleting the old name and then saving under the
                // new one. DirectoryInfo.MoveTo updates dir, so dir.Name is the new name by the
                // second notification. The load panel is then rebuilt.
                void Rename(CoveringGroup g, string t) {
                    foreach (var sdk in GameImpl.Instance.Sdks)
                        sdk.OnSaveDeleted(dir.Name);
                    dir.MoveTo(Path.Combine(dir.Parent.FullName, t)); // rename dir
                    foreach (var sdk in GameImpl.Instance.Sdks)
                        sdk.OnGameSaved(dir.Name, perSave);
                    OpenLoadPanel(ui, main);
                }

                // Inside a transition, the load overlay and the main menu roots are removed before
                // the game starts with this save's options.
                void Load() {
                    Transition(() => {
                        ui.Remove(load.Root.Name);
                        ui.Remove(main.Root.Name);
                        GameImpl.Instance.StartGame(dir.Name, perSave);
                    });
                }
            }
        }
        
        /// <summary>
        /// Shows a save-name dialog with optional extra elements placed under the text field. Done
        /// closes the dialog first and then passes the raw, untrimmed text to onDone.
        /// </summary>
        private static void OpenNameSaveMenu(UiSystem ui, string info, Action<CoveringGroup, string> onDone, params Element[] additionalChildren) {
            var nameGroup = new CoveringGroup();
            var namePanel = nameGroup.AddChild(new Panel(Anchor.Center, new Vector2(150), Vector2.Zero, true, false, true));
            namePanel.AddChild(new Paragraph(Anchor.AutoLeft, 1, info));
            var name = namePanel.AddChild(new TextField(Anchor.AutoCenter, new Vector2(1, 12), TextField.FileNames) {
                PlaceholderText = Localization.Get(LnCategory.Ui, "SaveName"),
                PlaceholderColor = new Color(50, 50, 50),
                PositionOffset = new Vector2(0, 2),
                TextColor = Color.Black
            });
            foreach (var add in additionalChildren)
                namePanel.AddChild(add);

            // Existing save folders are read once when the dialog opens.
            var existing = SaveHandler.GetSavesDir().GetDirectories();
            namePanel.AddChild(new Button(Anchor.AutoCenter, new Vector2(50, 12), Localization.Get(LnCategory.Ui, "Done")) {
                PositionOffset = new Vector2(0, 3),
                OnPressed = e => {
                    nameGroup.Close();
                    onDone?.Invoke(nameGroup, name.Text);
                },
                AutoDisableCondition = e => string.IsNullOrWhiteSpace(name.Text) || existing.Any(f => f.Name.Equals(name.Text.Trim(), StringComparison.OrdinalIgnoreCase)) || Path.GetFullPath(name.Text).StartsWith(@"\\")

            });

            // The text field is focused right away.
            ui.Add("NameSave", nameGroup).SelectElement(name);
        }
        
        // ==== changelog and news ====
        
        private static async void InitializeChangelog(Panel panel) {
            // Fetches Changelog.md once per process, over HTTP when the path starts with "http"
            // and from the local file system otherwise, then builds the panel on the next update.
            // Only the fetch is inside the try block; building happens later in the update loop. A
            // failed fetch adds an error paragraph and logs a warning.
            var path = ProgramConfig.DocsPathOverride ?? DocsSrcLocation;
            try {
                // get ui info from markdown file from the web or local if requested
                if (changelog == null) {
                    if (path.StartsWith("http")) {
                        using (var client = new HttpClient())
                            changelog = await client.GetStringAsync(path + "/Changelog.md");
                    } else {
                        changelog = await File.ReadAllTextAsync(path + "/Changelog.md");
                    }
                }

                CoroutineHandler.InvokeLater(CoroutineEvents.Update, () => { // wait for select until the ui system is updated
                    var numEls = 0;
                    Group cur = null;
                    // Level-1 headers that parse as versions split the log. A release with patch 0
                    // and no prerelease tag goes straight into the panel and counts toward the
                    // limit of three. A patch or prerelease header opens a collapsed dropdown, and
                    // it and everything after it go inside until the next release header sets cur
                    // back to null. For headers 1.2.0, 1.1.3, 1.1.0, 1.0.0, 0.9.0: 1.1.3 is
                    // collapsed, and the loop stops at 0.9.0 with a link to the full changelog.
                    foreach (var (type, el) in ParseMarkdown(changelog, path)) {
                        if (type == UiParser.ElementType.Header1 && el is Paragraph para) {
                            if (numEls >= 3) { // only show up to three versions manually for space
                                panel.AddChild(new VerticalSpace(4));
                                panel.AddChild(new Paragraph(Anchor.AutoCenter, 1, "<l https://docs.gamesite.example/Changelog>" + Localization.Get(LnCategory.Ui, "SeeFullChangelog"), true));
                                panel.AddChild(new VerticalSpace(4));
                                break;
                            }
                            if (NuGetVersion.TryParse(para.Text, out var version)) {
                                if (version.Patch > 0 || version.IsPrerelease) { // if this version is a patch or preview, create dropdown and add following lines/changelog entries to there
                                    panel.AddChild(new VerticalSpace(2));
                                    var container = panel.AddChild(new Group(Anchor.AutoLeft, Vector2.One, true) {
                                        OnDrawn = (e, _, batch, alpha) => batch.Draw(batch.GetBlankTexture(), e.DisplayArea, Color.Black * alpha * 0.1f),
                                        ChildPadding = new Padding(3)
                                    });
                                    var patch = container.AddChild(new Paragraph(Anchor.AutoCenter, 1, "<i>" + Localization.Get(LnCategory.Ui, "ChangelogDropdown", para.Text), true) {
                                        TextScale = 0.05f,
                                        TextColor = Color.DimGray,
                                        CanBeSelected = true,
                                        CanBeMoused = true
                                    });
                                    var collapse = container.AddChild(new Group(Anchor.AutoLeft, Vector2.One, true) {
                                        IsHidden = true
                                    });
                                    cur = collapse;

                                    patch.OnPressed += _ => collapse.IsHidden = !collapse.IsHidden;
                                } else {
                                    numEls++;
                                    cur = null;
                                }
                                // Versions above the running one set the newer-version flags read
                                // by the news bar. The header matching the running version is
                                // shown in bold dark green.
                                if (version > GameImpl.Version) {
                                    newerFullVersion |= !version.IsPrerelease;
                                    newerPreview |= version.IsPrerelease;
                                } else if (version == GameImpl.Version) {
                                    para.Text = "<c DarkGreen><b>" + para.Text;
                                }
                            }
                        }
                        (cur ?? panel).AddChild(el);
                    }
                });
            } catch (Exception e) {
                panel.AddChild(new Paragraph(Anchor.AutoCenter, 1, Localization.Get(LnCategory.Ui, "ChangelogError")));
                ProgramConfig.Logger.Warn("Error downloading changelog", e);
            }
        }
        
        /// <summary>
        /// Fetches InGameNews.md once per process in the same way as the changelog. Only when the
        /// text is not blank does the next update fill the panel, add a link to the online news and
        /// unhide the panel. A failed fetch only logs a warning and leaves the panel hidden.
        /// </summary>
        private static async void InitializeNews(Panel panel) {
            var path = ProgramConfig.DocsPathOverride ?? DocsSrcLocation;
            try {
                // get news from docs
                if (news == null) {
                    if (path.StartsWith("http")) {
                        using (var client = new HttpClient())
                            news = await client.GetStringAsync(path + "/InGameNews.md");
                    } else {
                        news = await File.ReadAllTextAsync(path + "/InGameNews.md");
                    }
                }
                if (!string.IsNullOrWhiteSpace(news)) {
                    CoroutineHandler.InvokeLater(CoroutineEvents.Update, () => {
                        foreach (var (_, el) in ParseMarkdown(news, path))
                            panel.AddChild(el);
                        panel.AddChild(new VerticalSpace(4));
                        panel.AddChild(new Paragraph(Anchor.AutoCenter, 1, "<l https://docs.gamesite.example/InGameNews>" + Localization.Get(LnCategory.Ui, "SeeNewsOnline"), true));
                        panel.AddChild(new VerticalSpace(4));
                        panel.IsHidden = false;
                    });
                }
            } catch (Exception e) {
                ProgramConfig.Logger.Warn("Error downloading news", e);
            }
        }

        /// <summary>
        /// Creates a markdown-to-UI parser for changelog and news text. Images are resolved against
        /// imageBasePath, and image download errors are logged. It applies the game's styles:
        /// centered headers, small indented paragraphs, and blockquotes with a translucent bar one
        /// scaled unit wide along their left edge. The result pairs each element with its element
        /// type, so callers can spot headers.
        /// </summary>
        private static IEnumerable<(UiParser.ElementType type, Element el)> ParseMarkdown(string markdown, string imageBasePath) {
            var parser = new UiMarkdownParser(true);
            parser.GraphicsDevice = GameImpl.Instance.GraphicsDevice;
            parser.ImageExceptionHandler = (l, e) => ProgramConfig.Logger.Warn($"Error downloading image {l}", e);
            parser.ImageBasePath = imageBasePath;
            
            parser.Style<Paragraph>(UiParser.ElementType.Headers, p => {
                p.Alignment = TextAlignment.Center;
                p.Padding = new Padding(0, 0, 4, 2);
                p.TextScale = 0.07f;
            });
            parser.Style<Paragraph>(UiParser.ElementType.Blockquote, p => {
                p.OnDrawn += (_, _, batch, _) => batch.Draw(batch.GetBlankTexture(), new RectangleF(p.Area.Location, new Vector2(p.Scale, p.Area.Height)), Color.Black * 0.25f);
                p.Padding = new Padding(3, 0, 0.5f, 1);
                p.TextScale = 0.05f;
            });
            parser.Style<Paragraph>(UiParser.ElementType.Paragraph, p => {
                p.Padding = new Padding(0, 0.5f);
                p.TextScale = 0.05f;
            });
            
            return parser.Parse(markdown);
        }
    }
}
