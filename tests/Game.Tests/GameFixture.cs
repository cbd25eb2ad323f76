using System.Reflection;
using Coroutine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MLEM.Input;
using MLEM.Startup;
using MLEM.Ui.Elements;
using TinyLife;
using TinyLife.Actions;
using TinyLife.Objects;
using TinyLife.Tools;
using TinyLife.Uis;
using TinyLife.World;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests;

[CollectionDefinition("Game")]
public class GameCollection : ICollectionFixture<GameFixture> {
}

/// <summary>
/// Starts the game once, the way its users start it (<see cref="Program.Main"/> with a data folder of its own),
/// on a thread of its own, and runs test code on the game's thread between two updates.
/// </summary>
public sealed class GameFixture : IDisposable {

    public readonly string GameDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
    private readonly Thread thread;
    private Exception crash;

    public GameFixture() {
        this.thread = new Thread(() => {
            try {
                Program.Main(["--game-dir", this.GameDir, "--skip-splash"]);
            } catch (Exception e) {
                this.crash = e;
            }
        });
        this.thread.Start();
        this.WaitUntil(() => GameImpl.Instance?.Mode == GameImpl.GameMode.MainMenu, 300);
    }

    /// <summary>Runs the function on the game's thread and returns its result.</summary>
    public T Run<T>(Func<T> function) {
        var result = new TaskCompletionSource<T>();
        CoroutineHandler.InvokeLater(CoroutineEvents.Update, () => {
            try {
                result.SetResult(function());
            } catch (Exception e) {
                result.SetException(e);
            }
        });
        while (!result.Task.Wait(100)) {
            if (this.crash != null || !this.thread.IsAlive)
                throw new InvalidOperationException("The game stopped", this.crash);
        }
        return result.Task.GetAwaiter().GetResult();
    }

    public void Run(System.Action action) => this.Run(() => {
        action();
        return true;
    });

    /// <summary>Lets the game run until the condition, checked on the game's thread, holds.</summary>
    public void WaitUntil(Func<bool> condition, double seconds = 60) {
        var end = DateTime.Now.AddSeconds(seconds);
        while (true) {
            if (this.crash != null || this.thread.ThreadState == ThreadState.Stopped)
                throw new InvalidOperationException("The game stopped", this.crash);
            if (GameImpl.Instance != null && this.Run(condition))
                return;
            if (DateTime.Now > end)
                throw new TimeoutException("The game didn't reach the expected state in time");
            Thread.Sleep(100);
        }
    }

    /// <summary>Presses the button with the given text in the named root, as a click on it does.</summary>
    public void Press(string root, string text) {
        // a player waits for the screen's fade to end before clicking
        this.WaitUntil(() => GameImpl.Instance.UiSystem.Get("Transition") == null && GameImpl.Instance.UiSystem.Get(root) != null);
        this.Run(() => {
            var button = GameImpl.Instance.UiSystem.Get(root).Element.GetChildren<Button>(regardGrandchildren: true).First(b => b.Text?.Text == text);
            Assert.False(button.IsDisabled, $"{text} is disabled");
            button.OnPressed(button);
        });
    }

    /// <summary>
    /// A test may end in a game that can't be quit (an incomplete person in the creator, a lifted lot, build mode on a lot
    /// without its required objects); this sends it to household selection, so the next test can start.
    /// </summary>
    public void LeaveUnquittableGame() => this.Run(() => {
        if (!GameImpl.Instance.CanSwitchGameModes())
            GameImpl.Instance.SwitchGameMode(GameImpl.GameMode.SelectHousehold);
    });

    /// <summary>Leaves a running game through the in-game menu's "quit to main menu", as a player does.</summary>
    public void ReturnToMainMenu() {
        if (this.Run(() => GameImpl.Instance.Mode) == GameImpl.GameMode.MainMenu)
            return;
        this.Run(() => TinyLife.Uis.Menus.OpenInGameMenu(GameImpl.Instance.UiSystem.GetRootElements().First().Element));
        this.Press("InGameMenu", Localization.Get(LnCategory.Ui, "QuitToMainMenu"));
        this.WaitUntil(() => GameImpl.Instance.Mode == GameImpl.GameMode.MainMenu && GameImpl.Instance.UiSystem.Get("MainMenu") != null, 120);
    }

    /// <summary>Starts a new game on the first map from the main menu, as a player does, and waits for the household selection.</summary>
    public void StartNewGame(string saveName) {
        this.ReturnToMainMenu();
        this.Press("MainMenu", Localization.Get(LnCategory.Ui, "NewGame"));
        this.Run(() => GameImpl.Instance.UiSystem.Get("NameSave").Element.GetChildren<TextField>(regardGrandchildren: true).First().SetText(saveName));
        this.Press("NameSave", Localization.Get(LnCategory.Ui, "Done"));
        this.WaitUntil(() => GameImpl.Instance.Mode == GameImpl.GameMode.SelectHousehold && GameImpl.Instance.CurrentMap != null, 300);
    }

    /// <summary>
    /// Starts a new game and creates a household of one adult on the first empty residential lot, as a player does
    /// (skip further hints, select the lot, create a household, name the person, pick the main traits, done), and waits for play mode.
    /// </summary>
    public Lot CreateHousehold(string saveName) {
        this.StartNewGame(saveName);
        this.WaitUntil(() => GameImpl.Instance.UiSystem.Get("Hint") != null);
        this.Run(() => GameImpl.Instance.UiSystem.Get("Hint").Element.GetChildren<Checkbox>(regardGrandchildren: true).Single().Checked = true);
        this.Press("Hint", Localization.Get(LnCategory.Ui, "Okay"));

        var lot = this.Run(() => GameImpl.Instance.CurrentMap.GetLots().First(l => l.Type == LotType.Residential && l.Household == null));
        // a click on the lot selects it and opens its panel
        this.Run(() => typeof(MapSelectUi).GetMethod("SelectLot", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, [lot]));
        this.Press("MapSelection", Localization.Get(LnCategory.Ui, "CreateHousehold"));
        this.WaitUntil(() => GameImpl.Instance.Mode == GameImpl.GameMode.CharacterCreation && GameImpl.Instance.UiSystem.Get("CharacterCreator") != null);
        this.Run(() => {
            var root = GameImpl.Instance.UiSystem.Get("CharacterCreator").Element;
            var fields = root.GetChildren<TextField>(regardGrandchildren: true).ToArray();
            fields[0].SetText("Anna");
            fields[1].SetText("Tester");
            var person = GameImpl.Instance.CurrentHousehold.Members.Single();
            var majors = PersonalityType.Types.Values.Where(t => t.Category == PersonalityType.TypeCategory.Major).ToArray();
            foreach (var button in root.GetChildren<Button>(regardGrandchildren: true).ToArray()) {
                var type = majors.FirstOrDefault(t => button.GetChildren<Image>().Any(i => i.Texture == t.Texture));
                if (type != null && person.CanApplyPersonality(type) && person.PersonalityTypes.Count(t => t.Category == PersonalityType.TypeCategory.Major) < PersonalityType.MaxMajorsPerPerson[person.Age])
                    button.OnPressed(button);
            }
        });
        this.Press("CharacterCreator", Localization.Get(LnCategory.Ui, "Done"));
        this.Press("AreYouSure", Localization.Get(LnCategory.Ui, "Yes"));
        this.WaitUntil(() => GameImpl.Instance.Mode == GameImpl.GameMode.InGameHousehold && GameImpl.Instance.UiSystem.Get("Transition") == null);
        return lot;
    }

    /// <summary>Holds the keys down for one frame, as the keyboard reports them to the game's window, and lets go.</summary>
    public void PressKey(params Keys[] keys) {
        var down = (List<Keys>) typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!;
        this.Run(() => down.AddRange(keys));
        this.Run(() => down.RemoveAll(keys.Contains));
        this.Run(() => { });
    }

    // The game reads the mouse and keyboard once a frame through its input handler. A test has no devices to press,
    // so it sets what the handler read in their stead (this frame's and last frame's state).
    private static readonly PropertyInfo MouseState = typeof(InputHandler).GetProperty(nameof(InputHandler.MouseState));
    private static readonly PropertyInfo LastMouseState = typeof(InputHandler).GetProperty(nameof(InputHandler.LastMouseState));
    private static readonly PropertyInfo KeyboardState = typeof(InputHandler).GetProperty(nameof(InputHandler.KeyboardState));
    private static readonly PropertyInfo LastKeyboardState = typeof(InputHandler).GetProperty(nameof(InputHandler.LastKeyboardState));

    /// <summary>Sets what the input handler read this frame: the mouse at a world screen position (converted through the camera) with the left button up or down, and the keys held.</summary>
    public static void SetInput(Vector2 worldScreenPos, bool down, params Keys[] keys) {
        var input = GameImpl.Instance.InputHandler;
        var pos = GameImpl.Instance.Camera.ToCameraPos(worldScreenPos).ToPoint();
        LastMouseState.SetValue(input, input.MouseState);
        var state = down ? ButtonState.Pressed : ButtonState.Released;
        MouseState.SetValue(input, new MouseState(pos.X, pos.Y, input.ScrollWheel, state, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released));
        HoldKeys(keys);
    }

    /// <summary>Sets the keys the input handler read as held this frame.</summary>
    public static void HoldKeys(params Keys[] keys) {
        var input = GameImpl.Instance.InputHandler;
        LastKeyboardState.SetValue(input, input.KeyboardState);
        KeyboardState.SetValue(input, new KeyboardState(keys));
    }

    /// <summary>
    /// Opens the action menu that a click with the person selected opens, as the play mode tool does: the actions whose context
    /// fits the clicked thing's categories and that the person may see.
    /// </summary>
    public static void OpenActionMenu(ActionInfo info, ObjectCategory contexts) {
        var actions = ActionType.Types.Values.Where(a => a.Settings.Context.HasAnyFlags(contexts) && info.Person.CanExecuteAction(a, info).Type != CanExecuteResult.ResultType.Hidden).ToArray();
        OpenInteraction.Invoke(Tool.PlayModeTool, [actions, info, new Vector2(640, 360), Array.Empty<string>(), new int[1]]);
    }

    private static readonly MethodInfo OpenInteraction = typeof(PlayModeTool).GetMethod("OpenInteraction", BindingFlags.NonPublic | BindingFlags.Instance);

    public void Dispose() {
        if (this.thread.IsAlive) {
            CoroutineHandler.InvokeLater(CoroutineEvents.Update, () => GameImpl.Instance.Exit());
            this.thread.Join(TimeSpan.FromSeconds(30));
        }
        try {
            Directory.Delete(this.GameDir, true);
        } catch (IOException) {
        }
    }

}
