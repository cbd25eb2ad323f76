/*
 * Drives the game's menus from xUnit tests the way a player would: each test opens or returns to a
 * screen, finds elements under a named UI root by their localized text or tooltip, presses them,
 * and waits for the next screen to appear or the current one to go away. All helpers share the
 * running game's UiSystem and its Ui localization category, so expected strings follow whatever
 * language is active. Most option tests that change a value check both the Options.json written on
 * close and a fresh load from disk, then write a fixed value back and save it. Keys are sent as
 * native SDL events, so they reach the game through its real input path.
 */
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MLEM.Formatting.Codes;
using MLEM.Startup;
using MLEM.Ui;
using MLEM.Ui.Elements;
using Newtonsoft.Json.Linq;
using TinyLife;
using TinyLife.Objects;
using TinyLife.Uis;
using Xunit;

namespace Game.Tests;

/// <summary>The main menu and the screens around it: splash, load panel, options, credits and links, changelog and news, error messages.</summary>
[Collection("Game")]
public class MenuTests(GameFixture game) {

    /// <summary>
    /// Read anew on each use, so every lookup hits the running game's current UiSystem.
    /// </summary>
    private static UiSystem Ui => GameImpl.Instance.UiSystem;

    /// <summary>
    /// Expected strings come from the same Ui-category lookup the menus use, with format arguments,
    /// so the assertions hold in any active language.
    /// </summary>
    private static string Text(string key, params object[] args) => Localization.Get(LnCategory.Ui, key, args);

    /// <summary>
    /// Searches the named root's whole subtree and returns the first match. It returns null when
    /// the root is absent or nothing matches, which is why callers can poll it while screens come
    /// and go.
    /// </summary>
    private static T Find<T>(string root, Func<T, bool> which) where T : Element => Ui.Get(root)?.Element.GetChildren(which, true).FirstOrDefault();

    /// <summary>
    /// Matches by substring, so a paragraph with formatting codes or extra text around the wanted
    /// string still counts. A null text never matches.
    /// </summary>
    private static Paragraph FindText(string root, string text) => Find<Paragraph>(root, p => p.Text?.Contains(text) == true);

    /// <summary>
    /// Icon-only buttons are identified by the first paragraph of their tooltip. This is null when
    /// the button has no tooltip.
    /// </summary>
    private static string TooltipOf(Button button) => button.Tooltip?.Paragraphs.FirstOrDefault()?.Text;

    /// <summary>Presses the element as a click on it does, once the screen's fade is over.</summary>
    private void Press<T>(string root, Func<T, bool> which) where T : Element {
        // Waiting until the Transition root is gone avoids pressing mid-fade. Waiting for the
        // element itself avoids racing the screen's construction.
        game.WaitUntil(() => Ui.Get("Transition") == null && Find(root, which) != null);
        game.Run(() => {
            // The element is looked up again on the game side, so the press reaches the instance
            // that is present at press time.
            var element = Find(root, which);
            // A disabled button fails the test instead of having its handler invoked.
            Assert.False(element is Button { IsDisabled: true });
            // Calls the element's OnPressed delegate directly with itself as argument. The mouse
            // position plays no part.
            element.OnPressed(element);
        });
    }

    /// <summary>Opens the options from the main menu on the given tab, as a player does.</summary>
    private void OpenOptions(OptionsMenu.Tab tab) {
        // Starting from the main menu makes the path to the tab the same, whatever screen the
        // previous test left open.
        game.ReturnToMainMenu();
        game.Press("MainMenu", Text("Options"));
        // Tab buttons carry no text, so the tab is picked by its tooltip. The tooltip's key is the
        // enum member's name; for example, Tab.Audio looks up "Audio".
        Press<Button>("Options", b => TooltipOf(b) == Text(tab.ToString()));
        // The tab counts as open once a paragraph holding its title appears in the options.
        game.WaitUntil(() => FindText("Options", Text(tab.ToString())) != null);
    }

    /// <summary>Closes the options with a click beside them (or Escape) and returns the options file they wrote.</summary>
    private JObject CloseOptions(bool escape = false) {
        if (escape) {
            PressKey(Keys.Escape);
        } else {
            // Pressing the options root itself stands in for a click outside the options panel.
            game.Run(() => Ui.Get("Options").Element.OnPressed(Ui.Get("Options").Element));
        }
        // The file is read only after the root is gone, i.e. after closing has written it.
        game.WaitUntil(() => Ui.Get("Options") == null);
        // Parsed as raw JSON, so the assertions check what is on disk independently of the options
        // deserializer.
        return JObject.Parse(File.ReadAllText(Path.Combine(game.GameDir, "Options.json")));
    }

    /// <summary>
    /// Reloads the options from disk and then reads a value from Options.Instance, so the value
    /// must have survived a save and load. Callers run this inside game.Run.
    /// </summary>
    private static T ReadBack<T>(Func<Options, T> value) {
        Options.Load();
        return value(Options.Instance);
    }

    /// <summary>
    /// A fixed 56-byte block passed to SDL by reference. Only the fields this test sets are
    /// declared, at their byte offsets, and the remaining bytes stay at their defaults.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 56)]
    private struct SdlKeyboardEvent {
        [FieldOffset(0)] public uint Type;
        [FieldOffset(12)] public byte State;
        [FieldOffset(16)] public int Scancode;
        [FieldOffset(20)] public int Sym;
    }

    /// <summary>
    /// Binds SDL_PushEvent from the Linux SDL2 shared library, which ties these keyboard tests to
    /// Linux.
    /// </summary>
    [DllImport("libSDL2-2.0.so.0")]
    private static extern int SDL_PushEvent(ref SdlKeyboardEvent e);

    /// <summary>Presses and releases a key through the window's event queue, as the keyboard does.</summary>
    private void PressKey(Keys key) {
        // Only Escape and X are supported. Each maps to the scancode and key symbol pair SDL
        // needs, and any other key throws.
        var (scancode, sym) = key switch {
            Keys.Escape => (41, 27),
            Keys.X => (27, 'x'),
            _ => throw new ArgumentException(key.ToString())
        };
        // The down event sets State to 1. The up event below leaves State at its default.
        var down = new SdlKeyboardEvent {Type = 0x300, State = 1, Scancode = scancode, Sym = sym};
        // The test requires SDL_PushEvent to return 1, so it stops here rather than waiting for a
        // key that never arrives.
        Assert.Equal(1, SDL_PushEvent(ref down));
        // the key stays down until the game has seen it, as a finger does
        game.WaitUntil(() => MlemGame.Input.IsDown(key));
        // The up event carries the same scancode and symbol, so it releases the same key.
        var up = new SdlKeyboardEvent {Type = 0x301, Scancode = scancode, Sym = sym};
        Assert.Equal(1, SDL_PushEvent(ref up));
        // Waiting for the release keeps the key from still counting as down when the caller's next
        // step runs.
        game.WaitUntil(() => !MlemGame.Input.IsDown(key));
    }

    [Fact]
    public void SplashShowsTheStudioLogoThenTheMainMenu() {
        game.ReturnToMainMenu();
        // SkipSplash is a static property set through reflection. The finally block restores it to
        // true so later tests start without the splash.
        var skipSplash = typeof(ProgramConfig).GetProperty(nameof(ProgramConfig.SkipSplash));
        try {
            // the splash as a start without --skip-splash shows it, after the loading screen
            game.Run(() => {
                skipSplash.SetValue(null, false);
                Menus.DisplayLoadingScreen(() => Text("LoadingInitialGameContent"));
                // The splash is handed the switch to the main menu as a callback, and the two
                // waits below check that it leads there.
                Menus.ShowSplashScreen(() => GameImpl.Instance.SwitchGameMode(GameImpl.GameMode.MainMenu));
            });
            // Both the Splash mode and an image under the Splash root are required, so a splash
            // that jumps straight to the menu fails here.
            game.WaitUntil(() => GameImpl.Instance.Mode == GameImpl.GameMode.Splash && Find<Image>("Splash", _ => true) != null);
            // The menu must then follow on its own, without any input from the test.
            game.WaitUntil(() => GameImpl.Instance.Mode == GameImpl.GameMode.MainMenu && Ui.Get("MainMenu") != null, 30);
        } finally {
            game.Run(() => skipSplash.SetValue(null, true));
        }
    }

    [Fact]
    public void MainMenuOffersGamesOptionsAndAccessibility() {
        game.ReturnToMainMenu();
        // Collects the text of every button that has text, plus the Load Game button's hidden
        // flag, in one game-side run. Buttons without text are filtered out first, so b.Text.Text
        // cannot throw.
        var (buttons, loadHidden) = game.Run(() => (Ui.Get("MainMenu").Element.GetChildren<Button>(b => b.Text != null, true).Select(b => b.Text.Text).ToArray(),
            Find<Button>("MainMenu", b => b.Text?.Text == Text("LoadGame")).IsHidden));
        Assert.Contains(Text("NewGame"), buttons);
        Assert.Contains(Text("Options"), buttons);
        Assert.Contains(Text("QuitGame"), buttons);
        // Load Game is only offered while there are saves
        Assert.Equal(!Directory.EnumerateDirectories(Path.Combine(game.GameDir, "Saves")).Any(), loadHidden);

        // the accessibility icon under the mouse takes it, and opens the options on their accessibility tab
        // (notifications lie over it while shown, so those left over are clicked away first)
        static Panel[] Notifications() => Ui.Get("MainMenu").Element.GetChildren<Panel>(p => p.OnPressed != null && p.GetChildren<Group>().Any(g => g.OnDrawn != null), true).ToArray();
        // Notifications are recognized as pressable panels holding a group with a draw handler,
        // that is, the icon. Pressing each one dismisses it.
        game.Run(() => Array.ForEach(Notifications(), n => n.OnPressed(n)));
        game.WaitUntil(() => Notifications().Length == 0);
        // The accessibility icon is the pressable image anchored top right.
        var icon = game.Run(() => Find<Image>("MainMenu", i => i.OnPressed != null && i.Anchor == Anchor.TopRight));
        // The real mouse is moved to the icon's center, so the next wait proves the icon wins hit
        // testing over anything drawn on top of it.
        game.Run(() => Mouse.SetPosition((int) icon.DisplayArea.Center.X, (int) icon.DisplayArea.Center.Y));
        game.WaitUntil(() => Ui.Controls.MousedElement == icon);
        // Compared by reference to the icon found above.
        Press<Image>("MainMenu", i => i == icon);
        // UiAnimations is a setting on the accessibility tab, so finding it shows which tab
        // opened.
        game.WaitUntil(() => FindText("Options", Text("UiAnimations")) != null);
        // Closed with Escape to exercise the key path of CloseOptions; the returned JSON is not
        // needed here.
        CloseOptions(true);
    }

    [Fact]
    public void LoadPanelListsRenamesAndDeletesSaves() {
        game.ReturnToMainMenu();
        // a save as New Game leaves it
        game.Run(() => {
            // The Town map entry is what the load panel shows under the save, and it is checked
            // below by its localized name in the Names category.
            var options = PerSaveOptions.Load("MenuSave", true);
            options.Maps.Add(new PerSaveOptions.MapInfo("Town", false));
            options.Save("MenuSave");
        });
        game.Press("MainMenu", Text("LoadGame"));
        ShowSave("MenuSave");
        Assert.True(game.Run(() => Entry("MenuSave").GetChildren<Paragraph>(p => p.Text == Localization.Get(LnCategory.Names, "Town"), true).Any()));

        // Every entry has its own rename and delete icon buttons. Comparing the button's
        // grandparent with the entry picks this save's pair.
        Press<Button>("Load", b => TooltipOf(b) == Text("Rename") && b.Parent.Parent == Entry("MenuSave"));
        // The new name is entered by setting the field's text directly.
        game.Run(() => Find<TextField>("NameSave", _ => true).SetText("MenuSave Renamed"));
        game.Press("NameSave", Text("Done"));
        game.WaitUntil(() => Ui.Get("NameSave") == null);
        ShowSave("MenuSave Renamed");
        // A rename moves the save folder: the new folder must exist and the old one must be gone.
        Assert.True(Directory.Exists(Path.Combine(game.GameDir, "Saves", "MenuSave Renamed")));
        Assert.False(Directory.Exists(Path.Combine(game.GameDir, "Saves", "MenuSave")));

        Press<Button>("Load", b => TooltipOf(b) == Text("Delete") && b.Parent.Parent == Entry("MenuSave Renamed"));
        // Deleting first asks for confirmation in a separate Delete root.
        game.Press("Delete", Text("Yes"));
        // Both the folder and the panel entry must disappear.
        game.WaitUntil(() => !Directory.Exists(Path.Combine(game.GameDir, "Saves", "MenuSave Renamed")) && Entry("MenuSave Renamed") == null);
        // The load panel root is removed directly, so the next test does not start with it open.
        game.Run(() => Ui.Remove("Load"));

        // A save's name may be a direct paragraph of the entry or sit inside one of its groups, so
        // both are searched. The name must match exactly.
        static Panel Entry(string name) => Find<Panel>("Load", p => p.GetChildren<Paragraph>(t => t.Text == name).Any() || p.GetChildren<Group>().Any(g => g.GetChildren<Paragraph>(t => t.Text == name).Any()));

        // saves without a game in them yet come last: the player asks for ten more until it shows
        void ShowSave(string name) {
            game.WaitUntil(() => Ui.Get("Load") != null);
            // Presses the button only while the entry is still missing and the button still
            // exists. If the button runs out first, the wait after the loop decides the outcome.
            while (game.Run(() => Entry(name) == null && Find<Button>("Load", b => b.Text?.Text == Text("ShowMoreSaves")) != null))
                Press<Button>("Load", b => b.Text?.Text == Text("ShowMoreSaves"));
            game.WaitUntil(() => Entry(name) != null);
        }
    }

    [Fact]
    public void GeneralOptionsAndLanguageAreSavedAndReadBack() {
        OpenOptions(OptionsMenu.Tab.General);
        // choosing the language rebuilds the menu and opens the options again
        Press<Paragraph>("Options", p => p.OnPressed != null && p.Text.EndsWith(Localization.LanguageNames["en"]));
        // English was chosen by matching the end of the language paragraph's text with its display
        // name. From then on Text() yields English, and the wait needs no fade, a new main menu,
        // and the autosave choice in the reopened options.
        game.WaitUntil(() => Ui.Get("Transition") == null && Ui.Get("MainMenu") != null && FindText("Options", Text("AutoSaveInterval600")) != null);
        // Autosave choices are pressable paragraphs found by their localized text; this one stores
        // 600 seconds, as the asserts below show.
        Press<Paragraph>("Options", p => p.OnPressed != null && p.Text == Text("AutoSaveInterval600"));
        var saved = CloseOptions();
        Assert.Equal("en", (string) saved["Language"]);
        Assert.Equal(600, (int) saved["AutoSaveIntervalSeconds"]);
        Assert.Equal(600, game.Run(() => ReadBack(o => o.AutoSaveIntervalSeconds)));
        game.Run(() => {
            // 180 is written back and saved, so later tests see the same autosave setting.
            Options.Instance.AutoSaveIntervalSeconds = 180;
            Options.Instance.Save();
        });
    }

    [Fact]
    public void AccessibilityOptionsAreSavedAndReadBack() {
        OpenOptions(OptionsMenu.Tab.Accessibility);
        Press<Checkbox>("Options", c => c.Label?.Text == Text("InstantTooltips"));
        // The toggle reaches Options.Instance at once, before the options are closed.
        Assert.True(game.Run(() => Options.Instance.InstantTooltips));
        Assert.True((bool) CloseOptions()["InstantTooltips"]);
        Assert.True(game.Run(() => ReadBack(o => o.InstantTooltips)));
        game.Run(() => {
            Options.Instance.InstantTooltips = false;
            Options.Instance.Save();
        });
    }

    [Fact]
    public void OptionsTabOpensAtTheTopAfterAScrolledOne() {
        OpenOptions(OptionsMenu.Tab.Controls);
        var panel = game.Run(() => {
            // The controls list is the panel holding the tab's title paragraph.
            var p = FindText("Options", Text("Controls")).Parent as Panel;
            // Guards the premise: if this list could not scroll, the reset checked below would
            // prove nothing.
            Assert.True(p.ScrollBar.MaxValue > 0);
            p.ScrollBar.CurrentValue = p.ScrollBar.MaxValue;
            return p;
        });
        Press<Button>("Options", b => TooltipOf(b) == Text("Audio"));
        game.WaitUntil(() => FindText("Options", Text("StingVolume")) != null);
        // The panel captured on the controls tab must read 0 once the audio tab shows.
        Assert.Equal(0, game.Run(() => panel.ScrollBar.CurrentValue));
        CloseOptions();
    }

    [Fact]
    public void AudioVolumesAreSavedAndReadBack() {
        OpenOptions(OptionsMenu.Tab.Audio);
        game.Run(() => {
            var label = FindText("Options", Text("StingVolume"));
            // The slider is the sibling right after the label: SkipWhile stops at the label and
            // ElementAt(1) takes the next element.
            var slider = (Slider) label.Parent.GetChildren().SkipWhile(e => e != label).ElementAt(1);
            slider.CurrentValue = 0.3F;
        });
        // Compared to 3 decimal places, since the float passes through JSON text.
        Assert.Equal(0.3F, (float) CloseOptions()["StingVolume"], 3);
        Assert.Equal(0.3F, game.Run(() => ReadBack(o => o.StingVolume)), 3);
        game.Run(() => {
            Options.Instance.StingVolume = 1;
            Options.Instance.Save();
        });
    }

    [Fact]
    public void GameplayOptionsBelongToTheSave() {
        OpenOptions(OptionsMenu.Tab.Gameplay);
        // From the main menu, this tab only shows the paragraph keyed GameplayOptionsInGame.
        Assert.NotNull(game.Run(() => FindText("Options", Text("GameplayOptionsInGame"))));
        CloseOptions();

        game.StartNewGame("MenuGameplay");
        // the welcome hint is skipped, as a player who knows the game does
        Press<Checkbox>("Hint", _ => true);
        game.Press("Hint", Text("Okay"));
        game.WaitUntil(() => Ui.Get("Hint") == null);
        // Opened programmatically on the first root element rather than through a key.
        game.Run(() => Menus.OpenInGameMenu(Ui.GetRootElements().First().Element));
        game.Press("InGameMenu", Text("Options"));
        Press<Button>("Options", b => TooltipOf(b) == Text("Gameplay"));
        Press<Paragraph>("Options", p => p.OnPressed != null && p.Text == Text("ShortLifespan"));
        CloseOptions();
        // The choice lands in the running save's PerSaveOptions rather than in Options.json.
        Assert.Equal(LifeSpan.Short, game.Run(() => PerSaveOptions.Instance.PlayedLifespan));
        game.ReturnToMainMenu();
        // Loading the save's options again after leaving the game proves the choice was written
        // with the save.
        Assert.Equal(LifeSpan.Short, game.Run(() => PerSaveOptions.Load("MenuGameplay").PlayedLifespan));
    }

    [Fact]
    public void KeybindIsReboundSavedAndReadBack() {
        OpenOptions(OptionsMenu.Tab.Controls);
        // The row's label is the localized text keyed by the property's name.
        var label = Text(nameof(Options.RotateKeybind));
        // The rebind button sits in the row with that label. Its AutoInlineIgnoreOverflow anchor
        // tells it apart from the row's other buttons.
        Press<Button>("Options", b => b.Parent.GetChildren<Paragraph>(p => p.Text == label).Any() && b.Anchor == Anchor.AutoInlineIgnoreOverflow);
        game.WaitUntil(() => FindText("Options", Text("PressKeys")) != null);
        PressKey(Keys.X);
        // X is added beside the binding already present, making two combinations. The reset below
        // removes the one at index 1 again.
        game.WaitUntil(() => Options.Instance.RotateKeybind.GetCombinations().Count() == 2);
        var saved = CloseOptions(true);
        // The serialized keybind names the key as Keyboard.X within the property's JSON.
        Assert.Contains("Keyboard.X", saved[nameof(Options.RotateKeybind)].ToString());
        Assert.True(game.Run(() => ReadBack(o => o.RotateKeybind.GetCombinations().Any(c => c.Key.Key == Keys.X))));
        game.Run(() => {
            Options.Instance.RotateKeybind.Remove((_, i) => i == 1);
            Options.Instance.Save();
        });
    }

    [Fact]
    public void HintOptionsAreSavedAndReadBack() {
        OpenOptions(OptionsMenu.Tab.Hints);
        Assert.NotNull(game.Run(() => FindText("Options", Text("HintsInGame"))));
        Press<Checkbox>("Options", c => c.Label?.Text == Text("HideEarlyAccessHints"));
        // the early access notes are gone from the other screens
        Assert.Equal(0F, game.Run(() => Menus.EarlyAccessRoadmap(Anchor.AutoCenter, Vector2.One, "MorePolishedImport").Size.X));
        Assert.True((bool) CloseOptions()["HideEarlyAccessHints"]);
        Assert.True(game.Run(() => ReadBack(o => o.HideEarlyAccessHints)));
        game.Run(() => {
            Options.Instance.HideEarlyAccessHints = false;
            Options.Instance.Save();
        });
    }

    [Fact]
    public void SetsAreDescribed() {
        OpenOptions(OptionsMenu.Tab.Sets);
        // Each set must show its localized description, keyed by the set's name plus "Set".
        foreach (var set in new[] {"Woodworking", "Workout", "ChildClothes", "RetroFurniture"})
            Assert.NotNull(game.Run(() => FindText("Options", Text(set + "Set"))));
        CloseOptions();
    }

    [Fact]
    public void ModsAreAllowedAfterTheDisclaimer() {
        OpenOptions(OptionsMenu.Tab.CustomContent);
        Assert.NotNull(game.Run(() => FindText("Options", Text("NoLoadedMods"))));
        Press<Checkbox>("Options", c => c.Label?.Text == Text("AllowMods"));
        // Ticking AllowMods opens a confirmation root first. Only after Yes does the option turn
        // true and the restart note appear.
        game.Press("AllowMods", Text("Yes"));
        game.WaitUntil(() => Ui.Get("AllowMods") == null && Options.Instance.AllowMods && FindText("Options", Text("ModsAppliedOnRestart")) != null);
        Assert.True((bool) CloseOptions()["AllowMods"]);
        game.Run(() => {
            Options.Instance.AllowMods = false;
            Options.Instance.Save();
        });
    }

    [Fact]
    public void CreditsOpenAndLinksFailGracefully() {
        game.ReturnToMainMenu();
        game.Run(() => {
            var footer = FindText("MainMenu", "<l Credits>");
            // The credits link lives in a formatted footer paragraph. Tokenizing it with the UI's
            // formatter yields the LinkCode whose first group is Credits, which is then passed to
            // the paragraph's link action as a click would.
            var link = Ui.TextFormatter.Tokenize(footer.Text).Tokens.SelectMany(t => t.AppliedCodes).OfType<LinkCode>().First(l => l.Match.Groups[1].Value == "Credits");
            footer.LinkAction(footer, link);
        });
        game.WaitUntil(() => FindText("Credits", "MonoGame") != null);
        game.Run(() => Ui.Remove("Credits"));

        // here no program opens links: the game tells so instead of failing
        if (new[] {"xdg-open", "gnome-open", "kfmclient"}.Any(p => Environment.GetEnvironmentVariable("PATH")!.Split(':').Any(d => File.Exists(Path.Combine(d, p)))))
            return;
        // With none of those openers on PATH, no program can open the link. The ProcessStartError
        // root must then show the link in its message.
        game.Run(() => MLEM.Misc.MlemPlatform.Current.OpenLinkOrFile("https://gamesite.example/"));
        game.WaitUntil(() => FindText("ProcessStartError", Text("ProcessStartErrorInfo", "https://gamesite.example/")) != null);
        game.Press("ProcessStartError", Text("DontReport"));
        game.WaitUntil(() => Ui.Get("ProcessStartError") == null);
    }

    [Fact]
    public void LocalChangelogAndNewsAreShown() {
        // The Docs folder gets a changelog listing a newer version, the running one and an older
        // patch, plus a news file with bold text.
        var docs = Directory.CreateDirectory(Path.Combine(game.GameDir, "Docs")).FullName;
        File.WriteAllText(Path.Combine(docs, "Changelog.md"), $"# 99.0.0\n- Coming soon\n\n# {GameImpl.Version.ToNormalizedString()}\n- This version\n\n# 0.0.1\n- An old patch\n");
        File.WriteAllText(Path.Combine(docs, "InGameNews.md"), "The **contest** starts soon\n");
        // DocsPathOverride is a static property set through reflection. The finally block clears
        // it so later menus read the default docs.
        var docsPath = typeof(ProgramConfig).GetProperty(nameof(ProgramConfig.DocsPathOverride));
        try {
            game.ReturnToMainMenu();
            game.Run(() => {
                docsPath.SetValue(null, docs);
                // Switching to the main menu again rebuilds it, so the overridden docs are read.
                GameImpl.Instance.SwitchGameMode(GameImpl.GameMode.MainMenu);
            });
            game.WaitUntil(() => FindText("MainMenu", "99.0.0") != null && FindText("MainMenu", "contest") != null);
            game.Run(() => {
                // the running version is marked, the patch folds into a dropdown, and the newer version is announced
                Assert.NotNull(FindText("MainMenu", "<b>" + GameImpl.Version.ToNormalizedString()));
                Assert.NotNull(FindText("MainMenu", Text("ChangelogDropdown", "0.0.1")));
                // The news paragraph is visible right away, while the newer version's block starts
                // hidden.
                Assert.False(FindText("MainMenu", "contest").Parent.IsHidden);
            });
            // The changelog button is found by its tooltip. The wait below checks that it reveals
            // the newer version.
            Press<Button>("MainMenu", b => TooltipOf(b) == Text("ShowChangelog"));
            game.WaitUntil(() => !FindText("MainMenu", "99.0.0").Parent.IsHidden);
        } finally {
            game.Run(() => docsPath.SetValue(null, null));
        }
    }

    [Fact]
    public void ErrorsAreShownWithAWayToReportThem() {
        game.ReturnToMainMenu();
        // The notification text carries a report link and is found by its link prefix.
        game.Run(() => SaveHandler.AddErrorNotification("SaveException"));
        game.WaitUntil(() => FindText("MainMenu", "<l https://feedback.example/bugreport?") != null);
        game.Run(() => {
            var paragraph = FindText("MainMenu", "<l https://feedback.example/bugreport?");
            // Only the first 10 characters of the localized message are compared, formatted with a
            // dummy argument, so whatever argument the notification fills in does not matter.
            Assert.StartsWith(Text("SaveException", "x")[..10], paragraph.Text);
            // beside the text, the notification's icon
            Assert.True(paragraph.Parent.GetChildren<Group>().First().DisplayArea.Height > 0);
        });

        // an error dialog with a log file offers to report it
        game.Run(() => Menus.DisplayErrorInfo(Text("CrashInfo"), ProgramConfig.DirectorySink.CurrentFile, "CrashInfo"));
        // The dialog was given the directory sink's current log file, and it must offer a Report
        // button for it.
        Assert.NotNull(game.Run(() => Find<Button>("CrashInfo", b => b.Text?.Text == Text("Report"))));
        // DontReport closes the dialog without reporting.
        game.Press("CrashInfo", Text("DontReport"));
        game.WaitUntil(() => Ui.Get("CrashInfo") == null);
    }

}
