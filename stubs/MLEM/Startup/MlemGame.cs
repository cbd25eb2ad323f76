// Part of the replacement for the MLEM library, written from the game's calls.
using Coroutine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Data.Content;
using MLEM.Input;
using MLEM.Ui;

namespace MLEM.Startup;

/// <summary>
/// A <see cref="Game"/> that sets up a graphics device manager, a sprite batch, input, a UI system and a raw content
/// manager rooted at "Content". Each update runs <see cref="PreUpdate"/>, <see cref="DoUpdate"/> (input, UI),
/// <see cref="OnUpdate"/> and then the coroutines, so work deferred to <see cref="CoroutineEvents.Update"/> runs after
/// all of an override's update; each draw runs <see cref="PreDraw"/>, <see cref="DoDraw"/>, the UI's draw
/// (after DoDraw, so the UI is drawn on top of what an override draws after calling the base) and <see cref="OnDraw"/>.
/// </summary>
public class MlemGame : Game {

    public static MlemGame Instance { get; private set; }
    /// <summary>The input handler of <see cref="Instance"/>.</summary>
    public static InputHandler Input { get; private set; }

    public readonly GraphicsDeviceManager GraphicsDeviceManager;
    public SpriteBatch SpriteBatch { get; protected set; }
    public InputHandler InputHandler { get; protected set; }
    public UiSystem UiSystem { get; protected set; }

    public event GenericCallback PreUpdate;
    public event GenericCallback OnUpdate;
    public event GenericCallback PreDraw;
    public event GenericCallback OnDraw;

    public MlemGame(int windowWidth = 1280, int windowHeight = 720) {
        Instance = this;
        this.GraphicsDeviceManager = new GraphicsDeviceManager(this) {
            PreferredBackBufferWidth = windowWidth,
            PreferredBackBufferHeight = windowHeight,
            HardwareModeSwitch = false
        };
        this.Window.AllowUserResizing = true;
        this.Content = new RawContentManager(this.Services, "Content");
    }

    /// <summary>Loads an asset through the <see cref="Game.Content"/> of <see cref="Instance"/>.</summary>
    public static T LoadContent<T>(string name) => Instance.Content.Load<T>(name);

    /// <summary>Creates <see cref="SpriteBatch"/>, <see cref="InputHandler"/> and <see cref="UiSystem"/>.</summary>
    protected override void LoadContent() {
        this.SpriteBatch = new SpriteBatch(this.GraphicsDevice);
        this.InputHandler = new InputHandler(this);
        Input = this.InputHandler;
        this.UiSystem = new UiSystem(this);
    }

    protected override void Update(GameTime gameTime) {
        this.PreUpdate?.Invoke(this, gameTime);
        this.DoUpdate(gameTime);
        this.OnUpdate?.Invoke(this, gameTime);
        CoroutineHandler.Tick(gameTime.ElapsedGameTime);
        CoroutineHandler.RaiseEvent(CoroutineEvents.Update);
    }

    protected override void Draw(GameTime gameTime) {
        this.PreDraw?.Invoke(this, gameTime);
        this.DoDraw(gameTime);
        this.UiSystem.Draw(gameTime, this.SpriteBatch);
        this.OnDraw?.Invoke(this, gameTime);
    }

    /// <summary>Updates input, game components and the UI.</summary>
    protected virtual void DoUpdate(GameTime gameTime) {
        this.InputHandler.Update();
        base.Update(gameTime);
        this.UiSystem.Update(gameTime);
    }

    /// <summary>Draws the game components. The UI is drawn after this returns.</summary>
    protected virtual void DoDraw(GameTime gameTime) {
        base.Draw(gameTime);
    }

    public delegate void GenericCallback(MlemGame game, GameTime time);

}
