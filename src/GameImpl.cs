using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Coroutine;
using DynamicEnums;
using ExtremelySimpleLogger;
using FontStashSharp;
using Illumilib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MLEM.Cameras;
using MLEM.Extended.Font;
using MLEM.Extensions;
using MLEM.Formatting.Codes;
using MLEM.Graphics;
using MLEM.Input;
using MLEM.Misc;
using MLEM.Sound;
using MLEM.Startup;
using MLEM.Textures;
using MLEM.Ui;
using MLEM.Ui.Elements;
using NuGet.Versioning;
using TinyLife.Emotions;
using TinyLife.Goals;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Tools;
using TinyLife.Uis;
using TinyLife.Utilities;
using TinyLife.World;
using ActionType = TinyLife.Actions.ActionType;
using FurnitureType = TinyLife.Objects.FurnitureType;
using AchievementType = TinyLife.Goals.AchievementType;
using Skill = TinyLife.Skills.SkillType;

namespace TinyLife;

/// <summary>
/// Our custom game class
/// </summary>
public class GameImpl : MlemGame {

	/// <summary>
	/// The game's current version
	/// </summary>
	public static readonly NuGetVersion Version = NuGetVersion.Parse(FileVersionInfo.GetVersionInfo(typeof(GameImpl).Assembly.Location).ProductVersion);

	/// <summary>
	/// The game instance
	/// </summary>
	public static GameImpl Instance { get; private set; }

	/// <summary>
	/// Holds information about the current graphics device
	/// </summary>
	public GraphicsMetrics GraphicsMetrics { get; private set; }

	/// <summary>
	/// The camera
	/// </summary>
	public Camera Camera { get; private set; }
	/// <summary>
	/// The camera's listener
	/// </summary>
	public AudioListener Listener { get; private set; }

	/// <summary>
	/// A batch used to render static outside scenery
	/// </summary>
	internal StaticSpriteBatch StaticOutsideBatch { get; private set; }
	/// <summary>
	/// A batch used to render portraits once they're requested
	/// </summary>
	internal SpriteBatch PortraitBatch { get; private set; }
	/// <summary>
	/// The sound effect instance handler
	/// </summary>
	internal SoundEffectInstanceHandler SoundEffectInstanceHandler { get; private set; }
	/// <summary>
	/// The selection handler, displaying objects that are currently being used/interacted with
	/// </summary>
	internal SelectionHandler Selection { get; private set; }

	/// <summary>
	/// The achievements
	/// </summary>
	public readonly HashSet<Achievement> Achievements = new();
	/// <summary>
	/// A list of lots that are fully or semi-visible on the screen, along with the time until they will be removed from the list again
	/// </summary>
	private readonly Dictionary<Guid, LotTimer> visibleLots = new();

	public CursorType CurrentCursor;

	internal readonly List<Sdk> Sdks;

	/// <summary>
	/// The tool that is actually selected, regardless of the quick remove key
	/// </summary>
	internal Tools.Tool ActualCurrentTool { get; private set; }

	/// <summary>
	/// The current tool
	/// </summary>
	/// <remarks>Note that this can be changed by the player via some key bindings</remarks>
	public Tools.Tool CurrentTool {
		// Quick remove only applies in household play and build-only modes, and never replaces the
		// play mode tool; the actual tool stays stored so releasing the key restores it.
		get => this.holdingQuickRemove && this.Mode is GameMode.InGameHousehold or GameMode.BuildOnly && this.ActualCurrentTool != Tools.Tool.PlayModeTool ? Tools.Tool.RemoveTool : this.ActualCurrentTool;
		// Setting the tool closes the old one before opening the new one. Either may be null, for
		// example when switching modes.
		set {
			this.ActualCurrentTool?.Closed();
			this.ActualCurrentTool = value;
			this.ActualCurrentTool?.Opened();
		}
	}

	/// <summary>
	/// The current household
	/// </summary>
	/// <remarks>Note that this is null in game modes 0 to 3</remarks>
	public Household CurrentHousehold { get; internal set; }
	/// <summary>
	/// The current amount of money the player has
	/// </summary>
	/// <remarks>Note that this is <see cref="float.MaxValue"/> if there is no current household, in which case setting it does nothing.</remarks>
	public float Money {
		// With no household, money reads as float.MaxValue, so purchases are never blocked, and
		// writes are dropped.
		get => this.CurrentHousehold?.Money ?? Single.MaxValue;
		set {
			if (this.CurrentHousehold != null)
				this.CurrentHousehold.Money = value;
		}
	}
	/// <summary>
	/// The lot of the current household
	/// </summary>
	/// <remarks>Note that this is null in game modes 0 to 3</remarks>
	public Lot CurrentLot { get; internal set; }

	/// <summary>
	/// The actual game speed setting, regardless of what's going on in the player's viewport at the moment
	/// </summary>
	internal GameSpeed ActualSpeed { get; private set; }
	/// <summary>
	/// The current game speed
	/// </summary>
	/// <remarks>If the play mode tool isn't active or a menu is open that causes the game to pause, this is <see cref="GameSpeed.Paused"/></remarks>
	public GameSpeed Speed {
		// Speed is paused whenever the play mode tool isn't active or any root UI element carries
		// the "PauseGame" data flag. VeryFast only becomes ExtremelyFast when CanBeExtremelyFast
		// allows it, so the stored setting stays VeryFast.
		get => this.CurrentTool is not Tools.PlayModeTool || this.UiSystem.GetRootElements().Any(e => e.GetData<bool>("PauseGame")) ? GameSpeed.Paused : this.ActualSpeed == GameSpeed.VeryFast && this.CanBeExtremelyFast() ? GameSpeed.ExtremelyFast : this.ActualSpeed;
		set => this.ActualSpeed = value;
	}

	/// <summary>
	/// The time spent to update during the current frame
	/// </summary>
	internal TimeSpan LastUpdateTime { get; private set; }
	/// <summary>
	/// The time spent to draw during the current frame
	/// </summary>
	internal TimeSpan LastDrawTime { get; private set; }
	/// <summary>
	/// The current frames per second
	/// </summary>
	internal float FramesPerSecond { get; private set; }

	/// <summary>
	/// The person that the camera is currently following
	/// </summary>
	public Person FollowingPerson { get; private set; }

	/// <summary>
	/// The name, without <c>.dat</c> file extension, of the save that was loaded
	/// </summary>
	public string SaveName { get; private set; }

	/// <summary>
	/// The current game mode
	/// </summary>
	public GameMode Mode { get; private set; }

	/// <summary>
	/// The absolute global game time
	/// </summary>
	internal TimeSpan CurrentGlobalTime;

	/// <summary>
	/// The current position of the cursor
	/// </summary>
	/// <remarks>In auto-nav mode, this is the gamepad cursor's position, otherwise it is the mouse position.</remarks>
	public Vector2 CursorPosition => this.UiSystem.Controls.IsAutoNavMode ? this.cursorPosition : MlemGame.Input.MousePosition.ToVector2();

	/// <summary>
	/// The timer counting up to the next auto-save
	/// </summary>
	private TimeSpan autoSaveTimer;
	/// <summary>
	/// The last game speed
	/// </summary>
	private GameSpeed lastSpeed;
	/// <summary>
	/// Whether the quick remove key is being held
	/// </summary>
	private bool holdingQuickRemove;
	/// <summary>
	/// The current cursor position
	/// </summary>
	private Vector2 cursorPosition;
	/// <summary>
	/// A timer counting up to when to hide the mouse cursor
	/// </summary>
	private TimeSpan mouseStillTimer;
	/// <summary>
	/// The cumulative UI metrics
	/// </summary>
	private UiMetrics cumulativeUiMetrics;
	/// <summary>
	/// A timer for when to print debug metrics
	/// </summary>
	private TimeSpan additionalMetricsTimer;
	/// <summary>
	/// The enumerator for loading the game later
	/// </summary>
	private IEnumerator<(string, string)> initialLoadState;
	/// <summary>
	/// The cumulative update time
	/// </summary>
	private TimeSpan cumulativeUpdateTime;
	/// <summary>
	/// The cumulative draw time
	/// </summary>
	private TimeSpan cumulativeDrawTime;
	/// <summary>
	/// The amount of frames accumulated from the elapsed time
	/// </summary>
	private float fpsAccumulated;
	/// <summary>
	/// The fps timer
	/// </summary>
	private TimeSpan fpsTimer;
	/// <summary>
	/// The current keyboard lighting color
	/// </summary>
	private Color currKeyboardLighting;
	/// <summary>
	/// The coroutine that fades the keyboard lighting
	/// </summary>
	private ActiveCoroutine keyboardFade;
	/// <summary>
	/// The current map loading state
	/// </summary>
	private MapLoadState mapLoadState = MapLoadState.NotLoading;

	/// <summary>
	/// All maps, by their name, in the game. This includes static maps and maps from <see cref="PerSaveOptions"/>
	/// </summary>
	public Dictionary<string, Map> CurrentMaps { get; private set; }
	/// <summary>
	/// The map that is currently being played on
	/// </summary>
	public Map CurrentMap { get; private set; }

	/// <summary>
	/// An event that fires after <see cref="MlemGame.LoadContent"/> has finished
	/// </summary>
	public event Action OnLoadContentLater;
	/// <summary>
	/// An event that fires after loading has finished, after <see cref="OnLoadContentLater"/> has been called
	/// </summary>
	public event Action OnFinishedLoading;

	/// <summary>
	/// Creates a new game instance
	/// </summary>
	internal GameImpl(params Sdk[] sdks) : base(1280, 720) {
		Instance = this;
		this.Sdks = new List<Sdk>(sdks);
		this.IsMouseVisible = true;
		this.GraphicsDeviceManager.PreferredDepthStencilFormat = DepthFormat.Depth24Stencil8;
		this.GraphicsDeviceManager.PreparingDeviceSettings += (_, a) => {
			// PreserveContents keeps a render target's contents after it is unbound. Switching
			// between the selection, map and screenshot targets within a frame relies on this.
			a.GraphicsDeviceInformation.PresentationParameters.RenderTargetUsage = RenderTargetUsage.PreserveContents;
		};
		// Resizing invalidates the map's render targets and the selection target, and recenters
		// the gamepad cursor. CurrentMap and Selection are null outside of play, hence the checks.
		this.Window.ClientSizeChanged += (_, _) => {
			if (this.CurrentMap != null)
				this.CurrentMap.RenderTargetsDirty = true;
			this.Selection?.UpdateRenderTarget();
			this.cursorPosition = this.GraphicsDevice.Viewport.Bounds.Size.ToVector2() / 2;
		};

		// A single stopwatch is shared between update and draw timing. That only works because
		// MonoGame runs update and draw one after the other on the same thread.
		var stopwatch = new Stopwatch();
		this.PreUpdate += (_, _) => stopwatch.Restart();
		this.OnUpdate += (_, _) => {
			stopwatch.Stop();
			this.LastUpdateTime = stopwatch.Elapsed;
		};

		this.PreDraw += (_, _) => stopwatch.Restart();
		this.OnDraw += (_, time) => {
			stopwatch.Stop();
			this.LastDrawTime = stopwatch.Elapsed;
			this.GraphicsMetrics = this.GraphicsDevice.Metrics;

			if (Debug.PrintAdditionalMetrics) {
				this.cumulativeUpdateTime += this.LastUpdateTime;
				this.cumulativeDrawTime += this.LastDrawTime;
				this.cumulativeUiMetrics += this.UiSystem.Metrics;
				this.additionalMetricsTimer += time.ElapsedGameTime;
				// One second's worth is subtracted instead of resetting the timer, so leftover
				// time carries into the next window and the windows don't drift.
				if (this.additionalMetricsTimer.TotalSeconds >= 1) {
					this.additionalMetricsTimer -= TimeSpan.FromSeconds(1);
					// The UI share is a ratio of TimeSpans, giving a double between 0 and 1 when
					// UI time is part of the total.
					ProgramConfig.Logger.Info($"Ui metrics: {this.cumulativeUiMetrics}, cumulative update: {this.cumulativeUpdateTime}, cumulative draw: {this.cumulativeDrawTime} (Ui percentage: {this.cumulativeUiMetrics.UpdateTime / this.cumulativeUpdateTime} update, {this.cumulativeUiMetrics.DrawTime / this.cumulativeDrawTime} draw)");
					this.cumulativeUiMetrics = default;
					this.cumulativeUpdateTime = TimeSpan.Zero;
					this.cumulativeDrawTime = TimeSpan.Zero;
				}
			}

			// Frames are counted in draw and published once per second. FramesPerSecond therefore
			// lags by up to one second and is 0 until the first second has passed.
			this.fpsAccumulated++;
			this.fpsTimer += time.ElapsedGameTime;
			if (this.fpsTimer.TotalSeconds >= 1) {
				this.FramesPerSecond = this.fpsAccumulated;
				this.fpsTimer -= TimeSpan.FromSeconds(1);
				this.fpsAccumulated = 0;
			}
		};
	}

	protected override void LoadContent() {
		ProgramConfig.Logger.Info("This is Tiny Life " + $"{Version.ToFullString()} running on {RuntimeInformation.OSDescription} {RuntimeInformation.OSArchitecture}");

		base.LoadContent();

		this.Camera = new Camera(this.GraphicsDevice) {
			AutoScaleWithScreen = true,
			AutoScaleReferenceSize = new Point(1280, 720),
			MinScale = 0.5F,
			MaxScale = 8,
		};
		this.Listener = new AudioListener() {
			Forward = new Vector3(0, -1, 0),
			Up = new Vector3(0, 0, -1),
		};

		this.SoundEffectInstanceHandler = new SoundEffectInstanceHandler(this);
		this.SoundEffectInstanceHandler.SetListeners(this.Listener);

		// Each style is backed by its own font system with fallback fonts, so glyphs missing from
		// the main font can still render.
		this.UiSystem.Style.Font = new GenericStashFont(this.LoadFont("Regular"), this.LoadFont("Bold"), this.LoadFont("Italic"));

		this.UiSystem.Style.TextScale = 0.06F;
		this.UiSystem.Style.TextColor = Color.Black;
		this.UiSystem.AutoScaleWithScreen = true;

		// "UnbindKeybind" is appended because it isn't part of Options.Keybinds but is still
		// referenced in text as <k Unbind>. The macro name is the field name with "Keybind"
		// removed.
		foreach (var keybind in Options.Keybinds.Append(typeof(Options).GetField("UnbindKeybind"))) {
			this.UiSystem.TextFormatter.Macros.Add(new Regex("<k " + keybind.Name.Replace("Keybind", "") + ">"), (_, _, _) => {
				var text = ((Keybind) keybind.GetValue(Options.Instance)).ToString(Localization.Get(LnCategory.Ui, "Or"), " + ", Uis.Menus.DisplayInputName);
				// An empty binding shows the localized "Unbound" text instead of an empty bold
				// tag.
				if (text.Length <= 0)
					text += Localization.Get(LnCategory.Ui, "Unbound");
				return "<b>" + text + "</b>";
			});
		}
		// Gamepad button macros expand to image codes. This resolves against the "Button{name}"
		// images registered during loading.
		this.UiSystem.TextFormatter.Macros.Add(new Regex("<k AButton>"), (_, _, _) => $"<i Button{Options.Instance.AButton}>");
		this.UiSystem.TextFormatter.Macros.Add(new Regex("<k BButton>"), (_, _, _) => $"<i Button{Options.Instance.BButton}>");
		this.UiSystem.TextFormatter.Macros.Add(new Regex("<k XButton>"), (_, _, _) => $"<i Button{Options.Instance.XButton}>");
		this.UiSystem.TextFormatter.Macros.Add(new Regex("<k YButton>"), (_, _, _) => $"<i Button{Options.Instance.YButton}>");
		this.UiSystem.TextFormatter.Macros.Add(new Regex("<k LeftTrigger>"), (_, _, _) => $"<i Button{Options.Instance.LeftTrigger}>");
		this.UiSystem.TextFormatter.Macros.Add(new Regex("<k RightTrigger>"), (_, _, _) => $"<i Button{Options.Instance.RightTrigger}>");

		// Options are loaded here, before switching mode, so the keybind macros above read real
		// values once text is formatted. Apply(false) is the first pass; Apply(true) runs after
		// textures are packed.
		Options.Load();
		Options.Instance.Apply(false);

		this.SwitchGameMode(GameMode.InitialLoad);
		// Loading is stepped one yield per update by DoUpdate, so the window keeps responding. The
		// loading screen reads Current, which stays default until the first MoveNext, so both
		// lambdas handle a null state.
		this.initialLoadState = this.LoadContentLater().GetEnumerator();
		Uis.Menus.DisplayLoadingScreen(() => Localization.Get(LnCategory.Ui, "LoadingInitialGameContent"), () => this.initialLoadState.Current.Item1 != null ? Localization.Get(LnCategory.Ui, "InitialLoad" + this.initialLoadState.Current.Item1) : String.Empty, () => this.initialLoadState.Current.Item2 ?? String.Empty);
	}

	protected override void DoUpdate(GameTime gameTime) {
		// The cursor is reset every frame, and the TextField style callback may override it during
		// the base update. The last assignment this frame wins.
		this.CurrentCursor = CursorType.Default;

		base.DoUpdate(gameTime);

		if (this.Mode is GameMode.InitialLoad) {
			// During the initial load, each update advances loading by exactly one step and skips
			// all other game logic.
			this.initialLoadState.MoveNext();
			return;
		}

		var options = Options.Instance;
		// Ctrl on keyboard or the left trigger on a gamepad both activate quick remove.
		this.holdingQuickRemove = MlemGame.Input.IsModifierKeyDown(ModifierKey.Control) || MlemGame.Input.IsDown(options.LeftTrigger);

		// mouse stuff
		if (MlemGame.Input.MousePosition == MlemGame.Input.LastMousePosition && (this.UiSystem.Controls.IsAutoNavMode || !MouseExtensions.MouseButtons.Any(button => MlemGame.Input.IsDown(button)) && !this.UiSystem.GetRootElements().Any(r => r.Element is Tooltip))) {
			this.mouseStillTimer += gameTime.ElapsedGameTime;
			// After 10 seconds without moving, the cursor is hidden and the UI stops reacting to
			// the mouse. Any movement restores both, but only once the timer has actually run.
			if (this.mouseStillTimer.TotalSeconds >= 10 && this.IsMouseVisible) {
				this.IsMouseVisible = false;
				this.UiSystem.Controls.HandleMouse = false;
			}
		} else if (this.mouseStillTimer != TimeSpan.Zero) {
			this.mouseStillTimer = TimeSpan.Zero;
			this.IsMouseVisible = true;
			this.UiSystem.Controls.HandleMouse = true;
		}

		Music.UpdateSongState();

		// After a save loads on the background task, switching to household selection waits until
		// no transition is running. Every other loading state skips the rest of the update so the
		// half-built maps aren't touched.
		if (this.mapLoadState == MapLoadState.InitAfterMapLoad) {
			if (this.UiSystem.Get("Transition") != null)
				return;

			Uis.Menus.Transition(() => this.SwitchGameMode(GameMode.SelectHousehold));
			this.mapLoadState = MapLoadState.NotLoading;
		} else if (this.mapLoadState != MapLoadState.NotLoading)
			return;

		foreach (var sdk in this.Sdks)
			sdk.Update(gameTime);

		switch (this.Mode) {
			case GameMode.SelectHousehold:
				Uis.MapSelectUi.Update(gameTime);
				break;
			case GameMode.InGameHousehold or GameMode.BuildOnly: {
				var speed = (int)this.Speed;
				// Scaled time is real elapsed time times speed times 60. For example, one 16.7 ms
				// frame at speed 1 gives about 1 s of game time.
				TimeSpan scaledTime = gameTime.ElapsedGameTime * speed * 60;
				// Maps, lot timers, achievements and global time only advance while not paused.
				// Particles below still update with a scaled time of zero.
				if (this.Speed > GameSpeed.Paused) {
					foreach (var map in this.CurrentMaps.Values)
						map.Update(gameTime, scaledTime, speed);

					// Lot visibility timers count down in real time and stop at zero, or slightly
					// below it. Lots reaching zero stay in the dictionary.
					foreach (var timer in this.visibleLots.Values.Where(t => t.Time > TimeSpan.Zero))
						timer.Time -= gameTime.ElapsedGameTime;

					foreach (var achievement in this.Achievements)
						achievement.Update(gameTime, scaledTime, speed);

					Particle.SpawnAmbientParticles();
					this.CurrentGlobalTime += scaledTime;
				}
				// Particles are iterated backwards because an update may remove its particle from
				// the list.
				for (var i = Particle.Particles.Count - 1; i >= 0; i--)
					Particle.Particles[i].Update(gameTime, scaledTime, speed);

				// Tool updates and the tool cursor are skipped while the cursor is over UI, so
				// clicks on the UI don't reach the world.
				if (!this.IsCursorOnUi() && this.CurrentTool != null) {
					this.CurrentTool.Update(gameTime);
					var cursor = this.CurrentTool.GetMouseCursor();
					if (cursor != CursorType.Default)
						this.CurrentCursor = cursor;
				}
				break;
			}
		}

		// This relies on the GameMode ordering: only modes after MainMenu have a map and camera to
		// control.
		if (this.Mode > GameMode.MainMenu) {
			// general game stuff (paused or not)
			if (this.UiSystem.Get("Options") == null)
				InGameHint.Update(this);

			var screenSize = this.GraphicsDevice.Viewport.Bounds.Size.ToVector2();
			var (screenX, screenY) = screenSize;
			// Border scrolling only runs when the window is focused and the cursor is inside the
			// viewport, so a cursor outside the window doesn't scroll.
			if (options.MouseBorderScroll && this.IsActive && this.CursorPosition is var cursorPos && cursorPos.X >= 0 && cursorPos.Y >= 0 && cursorPos.X < screenX && cursorPos.Y < screenY) {
				// special "scroll when mouse is near border" stuff
				var borderSize = 10 * this.UiSystem.GlobalScale;
				// Speed is divided by the camera scale so the on-screen scroll rate stays constant
				// at any zoom.
				var speed = options.MouseBorderSpeed / this.Camera.ActualScale;
				if (cursorPos.X > screenX - borderSize) {
					this.Camera.LookingPosition += new Vector2(speed * (1 - (screenX - cursorPos.X) / borderSize), 0);
					this.FollowingPerson = null;
				} else if (cursorPos.X < borderSize) {
					this.Camera.LookingPosition -= new Vector2(speed * (1 - cursorPos.X / borderSize), 0);
					this.FollowingPerson = null;
				}

				if (cursorPos.Y > screenY - borderSize) {
					this.Camera.LookingPosition += new Vector2(0, speed * (1 - (screenY - cursorPos.Y) / borderSize));
					this.FollowingPerson = null;
				} else if (cursorPos.Y < borderSize) {
					this.Camera.LookingPosition -= new Vector2(0, speed * (1 - cursorPos.Y / borderSize));
					this.FollowingPerson = null;
				}
			}
			if (!this.IsCursorOnUi()) {
				// scrolling by dragging with right mouse button
				if (MlemGame.Input.IsDown(MouseButton.Right)) {
					var movement = MlemGame.Input.MousePosition - MlemGame.Input.LastMousePosition;
					// Right-drag pans by the mouse delta in world units, so the point under the
					// mouse stays attached to it.
					this.Camera.LookingPosition -= movement.ToVector2() / this.Camera.ActualScale;
					this.FollowingPerson = null;
				}

				// Holding the right trigger turns the left stick into zoom and rotate controls, so
				// cursor movement is suspended while it is held.
				if (this.UiSystem.Controls.IsAutoNavMode && !MlemGame.Input.IsDown(options.RightTrigger)) {
					for (var i = 0; i < MlemGame.Input.ConnectedGamepads; i++) {
						var (x, y) = MlemGame.Input.GetGamepadState(i).ThumbSticks.Left;
						this.cursorPosition += new Vector2(x, -y) * options.GamepadCursorSpeed;
						// The border is a fraction of the shorter screen side. Pushing the cursor
						// past it clamps the cursor and pans the camera instead.
						var border = Math.Min(screenX, screenY) * options.GamepadScreenBorder;
						var speed = options.GamepadCursorSpeed / this.Camera.ActualScale;
						if (this.cursorPosition.X < border) {
							this.Camera.Position -= new Vector2(speed, 0);
							this.cursorPosition.X = border;
							this.FollowingPerson = null;
						} else if (this.cursorPosition.X > screenX - border) {
							this.Camera.Position += new Vector2(speed, 0);
							this.cursorPosition.X = screenX - border;
							this.FollowingPerson = null;
						}

						if (this.cursorPosition.Y < border) {
							this.Camera.Position -= new Vector2(0, speed);
							this.cursorPosition.Y = border;
							this.FollowingPerson = null;
						} else if (this.cursorPosition.Y > screenY - border) {
							this.Camera.Position += new Vector2(0, speed);
							this.cursorPosition.Y = screenY - border;
							this.FollowingPerson = null;
						}
					}
				}
			}

			if (!this.UiSystem.IsTextFieldSelected()) {
				// directional camera keybinds
				var dir = Vector2.Zero;
				if (options.CameraUpKeybind.IsDown(MlemGame.Input))
					dir.Y -= 1;
				if (options.CameraDownKeybind.IsDown(MlemGame.Input))
					dir.Y += 1;
				if (options.CameraLeftKeybind.IsDown(MlemGame.Input))
					dir.X -= 1;
				if (options.CameraRightKeybind.IsDown(MlemGame.Input))
					dir.X += 1;
				// The direction is normalized so diagonal movement isn't faster. Opposite keys
				// cancel out to zero and cause no movement.
				if (!dir.Equals(Vector2.Zero, Camera.Epsilon)) {
					// The step is half a tile width per frame in screen terms, divided by scale
					// for world units.
					var speed = Tile.Width / 2 / this.Camera.ActualScale;
					this.Camera.LookingPosition += Vector2.Normalize(dir) * speed;
					this.FollowingPerson = null;
				}
			}

			// Zooming is disabled in household selection, which keeps its fixed overview scale.
			if (this.Mode != GameMode.SelectHousehold) {
				// zooming via scroll wheel or keybinds
				if (!this.IsCursorOnUi()) {
					var diff = MlemGame.Input.ScrollWheel - MlemGame.Input.LastScrollWheel;
					if (diff != 0)
						this.Zoom(Math.Sign(diff));
				}
				if (!this.UiSystem.IsTextFieldSelected()) {
					if (options.ZoomInCameraKeybind.IsPressed(MlemGame.Input))
						this.Zoom(1);
					if (options.ZoomOutCameraKeybind.IsPressed(MlemGame.Input))
						this.Zoom(-1);
				}
				if (this.UiSystem.Controls.IsAutoNavMode && MlemGame.Input.IsDown(options.RightTrigger)) {
					if (MlemGame.Input.IsPressed(Buttons.LeftThumbstickUp))
						this.Zoom(1);
					if (MlemGame.Input.IsPressed(Buttons.LeftThumbstickDown))
						this.Zoom(-1);
				}
			}
			if (this.UiSystem.Controls.IsAutoNavMode && MlemGame.Input.IsDown(options.RightTrigger)) {
				if (MlemGame.Input.IsPressed(Buttons.LeftThumbstickLeft))
					this.RotateCamera(true);
				if (MlemGame.Input.IsPressed(Buttons.LeftThumbstickRight))
					this.RotateCamera(false);
			}

			if (this.FollowingPerson != null) {
				// Following stops as soon as the person is no longer on the current map. The
				// camera is raised by one tile height so it centers above the person's feet.
				if (this.FollowingPerson.Map.IsCurrent) {
					this.Camera.LookingPosition = this.FollowingPerson.VisualPosition.ToScreenPos(this.FollowingPerson.Floor, false, true, false) - new Vector2(0, Tile.Height);
					options.CurrentFloor = this.FollowingPerson.Floor.Floor();
				} else
					this.FollowingPerson = null;
			}

			if (this.mapLoadState == MapLoadState.NotLoading && this.Mode > GameMode.MainMenu) {
				// auto-save
				this.autoSaveTimer += gameTime.ElapsedGameTime;
				// Autosave runs on a worker thread so saving doesn't stall the frame. The timer
				// resets before the save starts, and saves don't wait for each other.
				if (this.autoSaveTimer.TotalSeconds >= options.AutoSaveIntervalSeconds) {
					this.autoSaveTimer = TimeSpan.Zero;
					Task.Run(() => SaveHandler.Save(this));
				}
			}
		}

		if (this.Mode > GameMode.MainMenu && options.ScreenshotKeybind.IsPressed(MlemGame.Input))
			this.TakeScreenshot(this.GraphicsDevice.Viewport.Bounds.Size);

		this.UpdateAudioInfo();
		if (this.Speed > GameSpeed.Paused) {
			foreach (var soundscape in Soundscape.Soundscapes)
				soundscape.Update(this.CurrentMap, this.Camera);
		}

		// Sound effects pause once when entering pause and resume only when leaving it, not on
		// changes between two running speeds.
		if (this.Speed != this.lastSpeed) {
			if (this.Speed == GameSpeed.Paused)
				this.SoundEffectInstanceHandler.Pause();
			else if (this.lastSpeed == GameSpeed.Paused)
				this.SoundEffectInstanceHandler.Resume();
			this.lastSpeed = this.Speed;
		}

		if (this.UiSystem.Controls.IsAutoNavMode) {
			// Gamepad trigger cursors are set last so they override any tool cursor from this
			// frame.
			if (MlemGame.Input.IsDown(options.RightTrigger))
				this.CurrentCursor = CursorType.RotatingCamera;
			if (MlemGame.Input.IsDown(options.LeftTrigger) && (this.CurrentTool is PlayModeTool || this.Mode == GameMode.SelectHousehold))
				this.CurrentCursor = CursorType.EditingActions;
		}

		Cursor.SetCursor(this.CurrentCursor);
	}

	protected override void DoDraw(GameTime gameTime) {
		// Drawing is skipped during map loading, because maps are being built on the background
		// task.
		if (this.mapLoadState != MapLoadState.NotLoading)
			return;

		// The selection render target is drawn first because it binds its own target. Clearing
		// afterwards prepares the back buffer.
		this.Selection?.Draw(gameTime, this.SpriteBatch);
		this.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.Stencil | ClearOptions.DepthBuffer, Color.Black, 0, 0);

		base.DoDraw(gameTime);

		// Modes after MainMenu always have CurrentMap set while loading isn't running.
		if (this.Mode > GameMode.MainMenu)
			this.CurrentMap.Draw(gameTime, this.SpriteBatch);

		switch (this.Mode) {
			case GameMode.InGameHousehold or GameMode.BuildOnly: {
				this.SpriteBatch.Begin(sortMode: SpriteSortMode.FrontToBack, samplerState: Map.GetMapSampler(), depthStencilState: Map.DepthStencilState, rasterizerState: null, effect: Map.AlphaTest, transformMatrix: this.Camera.ViewMatrix);
				if (this.CurrentTool != null && !this.IsCursorOnUi())
					this.CurrentTool.Draw(gameTime, this.SpriteBatch);
				this.SpriteBatch.End();

				if (Debug.ShowSelectionEffect) {
					// draw selection effect last to have it on top of everything
					this.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null);
					this.SpriteBatch.Draw(this.Selection.RenderTarget, this.GraphicsDevice.Viewport.Bounds, Color.White * 0.5F);
					this.SpriteBatch.End();
				}
				break;
			}
		}

		if (this.UiSystem.Controls.IsAutoNavMode && this.Mode > GameMode.MainMenu)
			Cursor.DrawGamepadCursor(this.SpriteBatch, this.cursorPosition);
	}

	protected override void Dispose(bool disposing) {
		// The SDKs are disposed in reverse of nothing in particular; SDKs that failed to
		// initialize were already removed during loading. Cursors are disposed even when called
		// from the finalizer.
		base.Dispose(disposing);
		if (disposing) {
			this.StaticOutsideBatch?.Dispose();
			// Lighting is only disposed when enabled, matching the only case in which it is used.
			if (Options.Instance.KeyboardLighting)
				IllumilibLighting.Dispose();
			foreach (var sdk in this.Sdks)
				sdk.Dispose();
		}
		Cursor.DisposeAll();
	}

	/// <summary>
	/// Rotates the camera in the desired direction
	/// </summary>
	/// <param name="ccw">Whether to rotate counter-clockwise(<c>true</c>) or clockwise(<c>false</c>)</param>
	public void RotateCamera(bool ccw) {
		var options = Options.Instance;
		var oldRot = options.CameraRotation;

		// The anchor is the screen center when the cursor is on the UI, otherwise the cursor,
		// divided by the scale to get camera-space units.
		var anchorPos = (this.IsCursorOnUi() ? this.Camera.ScaledViewport / 2 : this.CursorPosition / this.Camera.ActualScale);
		// The anchor is converted to a world position before the rotation changes, since the
		// screen-to-world mapping depends on the rotation.
		var anchorWorld = (this.Camera.Position + anchorPos).ToWorldPos(0, true);

		options.CameraRotation = ccw ? oldRot.RotateCcw() : oldRot.RotateCw();

		// The camera is repositioned so the same world point ends up under the anchor after
		// rotating.
		this.Camera.Position = anchorWorld.ToScreenPos(0, false, true, false) - anchorPos;

		this.CurrentMap?.OnCameraRotationChanged(oldRot, options.CameraRotation);
		options.Save();
	}

	/// <summary>
	/// Checks if the mouse cursor or the currently UI-selected option is on the game's UI
	/// </summary>
	public bool IsCursorOnUi() {
		var controls = this.UiSystem.Controls;
		// In auto-nav mode, "on UI" means any element is selected, not what is under the mouse.
		return controls.IsAutoNavMode ? controls.SelectedElement != null : controls.GetElementUnderPos(MlemGame.Input.MousePosition.ToVector2()) != null;
	}

	/// <summary>
	/// Switches the game to the desired game mode, removing existing game UI and adding new game UI as necessary
	/// </summary>
	/// <param name="mode">The new mode</param>
	public void SwitchGameMode(GameMode mode) {
		// The transition element is kept so a transition that triggered this mode switch can
		// finish.
		foreach (var el in this.UiSystem.GetRootElements().Where(r => r.Name != "Transition").ToArray())
			this.UiSystem.Remove(el.Name);
		this.SoundEffectInstanceHandler.Stop();
		// Setting the tool to null closes the previous tool through the CurrentTool setter.
		this.CurrentTool = null;
		this.Selection = null;
		Uis.InGameUi.Dispose();
		Uis.MapSelectUi.Dispose();
		Uis.CharacterCreator.Close();

		Tools.UndoRedoStack.Clear();

		var oldMode = this.Mode;
		this.Mode = mode;

		// The initial load only clears the UI; everything else needs content that isn't loaded
		// yet.
		if (mode == GameMode.InitialLoad)
			return;

		this.FadeKeyboardLighting(new Color(49, 101, 43));
		Debug.InitUi();
		switch (mode) {
			case GameMode.MainMenu:
				Particle.Clear();
				this.CurrentHousehold = null;
				this.CurrentLot = null;
				this.CurrentMap = null;
				this.CurrentMaps = null;
				this.Achievements.Clear();
				Uis.Notifications.Dispose();
				PerSaveOptions.Instance = null;
				Uis.Menus.InitializeMainMenu(this.UiSystem);
				// Crash info and mod startup info only show on the first main menu after startup,
				// not when returning from a game. The marker is deleted so the info appears once.
				if (oldMode <= GameMode.Splash) {
					var crashMarker = ProgramConfig.GetCrashMarker();
					if (crashMarker.Exists) {
						Uis.Menus.DisplayErrorInfo(Localization.Get(LnCategory.Ui, "CrashInfo"), ProgramConfig.DirectorySink.OldFiles.LastOrDefault(), "CrashInfo");
						crashMarker.Delete();
					}
					TinyLife.Mods.ModLoader.DisplayStartupInfo();
				}
				break;
			case GameMode.InGameHousehold or GameMode.BuildOnly:
				this.Camera.Scale = 1.5F;
				// Adding half a tile centers the camera on the middle of the lot's tile area.
				this.Camera.LookingPosition = (this.CurrentLot.Area.Center.ToVector2() + Vector2.One / 2).ToScreenPos(0, false, true, false);
				this.Selection = new SelectionHandler(this);
				this.UpdateAudioInfo();
				Uis.InGameUi.Initialize(this.UiSystem);
				if (mode == GameMode.InGameHousehold) {
					this.CurrentTool = Tools.Tool.PlayModeTool;
					this.Speed = GameSpeed.Regular;
				} else
					Uis.InGameUi.OpenBuildMode(true);
				// LastMap is recorded so the next load of this save reopens the same map.
				PerSaveOptions.Instance.LastMap = this.CurrentMap.Info.Name;
				SaveHandler.SaveLastPlayed();
				break;
			case GameMode.SelectHousehold:
				this.CurrentHousehold = null;
				this.CurrentLot = null;
				this.Camera.Scale = 0.5F;
				this.Camera.LookingPosition = (this.CurrentMap.Size.ToVector2() / 2 + Vector2.One / 2).ToScreenPos(0, false, true, false);
				this.UpdateAudioInfo();
				Uis.MapSelectUi.Initialize(this.UiSystem);
				Uis.InGameHint.Introduction.Display();
				break;
		}
	}

	/// <summary>
	/// Switches to the desired other map
	/// </summary>
	/// <param name="map">The new map</param>
	/// <param name="inbetween">An optional function to run in between hiding the old map and showing the new one</param>
	/// <param name="after">An optional function to run after showing the new map</param>
	public void SwitchMap(Map map, Action inbetween = null, Action after = null) {
		// The map swap runs inside the transition callback, so it happens while the screen is
		// covered. Both the old and new map are told about the change, old map first.
		Uis.Menus.Transition(() => {
			var old = this.CurrentMap;
			this.CurrentMap = map;
			old.OnCurrentGameMapChanged(old, map);
			map.OnCurrentGameMapChanged(old, map);
			switch (this.Mode) {
				case GameMode.SelectHousehold:
					Uis.MapSelectUi.Dispose();
					Uis.MapSelectUi.Initialize(this.UiSystem);
					break;
				case GameMode.InGameHousehold:
					PlayModeTool.Reload();
					break;
			}
			inbetween?.Invoke();
		}, after);
	}

	/// <summary>
	/// Checks if the game may be played at the <see cref="GameSpeed.ExtremelyFast"/> speed
	/// </summary>
	public bool CanBeExtremelyFast() => Debug.ExtremelyFast || this.CurrentHousehold is { } household && household.Members.All(p => p.CurrentActions.Count > 0 && p.CurrentActions.All(a => a.CausesExtremelyFastSpeed()));

	/// <summary>
	/// Checks if the game is in a state where the player can switch game modes. Mainly used to block switching from/to build mode under some conditions
	/// </summary>
	public bool CanSwitchGameModes() => Uis.CharacterCreator.Active != null ? Uis.CharacterCreator.Active.CanCloseOrExport() : (this.CurrentTool == null || this.CurrentTool.CanSwitchGameModes()) && (this.CurrentLot == null || this.CurrentTool is PlayModeTool || this.CurrentLot.AreRequirementsMet());

	/// <summary>
	/// Fades the keyboard lighting effect to the desired new color
	/// </summary>
	/// <param name="newColor">The new color</param>
	public void FadeKeyboardLighting(Color newColor) {
		// Any running fade is cancelled, so the newest color wins. If lighting is disabled, the
		// old fade is still cancelled but no new one starts.
		this.keyboardFade?.Cancel();
		if (Options.Instance.KeyboardLighting)
			this.keyboardFade = CoroutineHandler.Start(DoFade());
		IEnumerable<Wait> DoFade() {
			var percentage = 0F;
			while (percentage < 1) {
				// The fade advances 0.07 per update, so it takes 15 updates; the last step
				// overshoots to 1.05, which Lerp extrapolates slightly. The start color is only
				// updated when a fade completes, so a cancelled fade restarts from the previous
				// target.
				percentage += 0.07F;
				var col = Color.Lerp(this.currKeyboardLighting, newColor, percentage);
				IllumilibLighting.SetAllLighting(col.R / 255F, col.G / 255F, col.B / 255F);
				yield return new Wait(CoroutineEvents.Update);
			}
			this.currKeyboardLighting = newColor;
		}
	}

	/// <summary>
	/// Takes a screenshot of the game with the desired size
	/// </summary>
	/// <param name="size">The size to use</param>
	/// <param name="visibleArea">An optional visible area of the map to use for drawing, instead of displaying the game's current camera</param>
	/// <param name="visibleMatrix">An optional matrix to use instead of the <see cref="Camera"/>'s <see cref="Camera.ViewMatrix"/></param>
	/// <param name="lightmap">An optional lightmap to use instead of the default one</param>
	public void TakeScreenshot(Point size, RectangleF? visibleArea = null, Matrix? visibleMatrix = null, RenderTarget2D lightmap = null) {
		// The file name has one-second resolution, so two screenshots in the same second write to
		// the same file.
		var file = new FileInfo(Path.Combine(SaveHandler.GetGameDir().CreateSubdirectory("Screenshots").FullName, $"{DateTime.Now:yy-MM-dd_HH-mm-ss}.png"));
		// The target has its own depth-stencil buffer because map drawing uses the stencil and
		// depth states.
		using (var target = new RenderTarget2D(this.GraphicsDevice, size.X, size.Y, false, default, DepthFormat.Depth24Stencil8, 0, RenderTargetUsage.PreserveContents)) {
			using (this.GraphicsDevice.WithRenderTarget(target)) {
				this.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.Stencil | ClearOptions.DepthBuffer, Color.Black, 0, 0);
				this.CurrentMap.Draw(new GameTime(), this.SpriteBatch, false, visibleArea, visibleMatrix, lightmap, true);
			}
			using (var stream = file.Create())
				target.SaveAsPng(stream, target.Width, target.Height);
		}

		var img = new CoveringGroup(true, autoScale: true, updateActiveState: true);
		var group = img.AddChild(new Panel(Anchor.Center, new Vector2(100), Vector2.Zero, true));
		group.AddChild(new Paragraph(Anchor.AutoLeft, 1, Localization.Get(LnCategory.Ui, "SavedScreenshot", file.Name), false));
		group.AddChild(new Button(Anchor.AutoCenter, new(65, 12), Localization.Get(LnCategory.Ui, "OpenInExplorer")) { OnPressed = _ => MlemPlatform.Current.OpenLinkOrFile(file.Directory.FullName), PositionOffset = new(0, 1) });
		// Any earlier screenshot notice is removed first so Add doesn't collide on the name.
		this.UiSystem.Remove("ScreenshotInfo");
		this.UiSystem.Add("ScreenshotInfo", img);
	}

	/// <summary>
	/// Marks the given lot as visible, for at least the next 30 seconds
	/// </summary>
	/// <param name="lot">The lot to mark</param>
	public void MarkLotVisible(Lot lot) {
		// The household's own lot is always treated as visible and never gets a timer.
		if (lot == null || lot == this.CurrentHousehold?.Lot)
			return;

		if (!this.visibleLots.TryGetValue(lot.Id, out var timer))
			this.visibleLots.Add(lot.Id, timer = new LotTimer());
		// Each call resets the timer to 30 seconds of real time, counted down only while the game
		// is running.
		timer.Time = TimeSpan.FromSeconds(30);
	}

	/// <summary>
	/// Immediately marks the given lot as non-visible, for the next frame
	/// </summary>
	/// <param name="lot">The lot to mark</param>
	public void MarkLotNonVisible(Lot lot) {
		if (lot != null && this.visibleLots.TryGetValue(lot.Id, out var timer))
			timer.Time = TimeSpan.Zero;
	}

	/// <summary>
	/// Checks if the given lot is currently visible in the viewport
	/// </summary>
	/// <param name="lot">The lot to check</param>
	public bool IsLotVisible(Lot lot) {
		if (lot == null || lot == this.CurrentHousehold?.Lot)
			return true;
		return this.visibleLots.TryGetValue(lot.Id, out var timer) && timer.Time > TimeSpan.Zero;
	}

	/// <summary>
	/// Sets the game to follow a person with the camera. Optionally, the game will switch to the person's map to cause that
	/// </summary>
	/// <param name="person">The person to follow. Can be <c>null</c> to signify that the person has left the map they were on</param>
	/// <param name="switchToMap">Whether the game should switch to the person's map</param>
	/// <param name="additionalAction">An optional action to execute after anything else took place</param>
	/// <returns>If a map switch was required, this function returns <c>false</c> if no map switch took place, due to the settings. If no map switch was required, this always returns <c>true</c></returns>
	public bool FollowPerson(Person person, bool switchToMap = true, Action additionalAction = null) {
		if (person == null) {
			this.FollowingPerson = null;
			return true;
		}

		// When a map switch is needed, following starts inside the transition after the switch,
		// and the extra action runs afterwards.
		if (this.CurrentMap != person.Map) {
			if (switchToMap) {
				// switch the map first
				this.SwitchMap(person.Map, () => {
					this.FollowingPerson = person;
					additionalAction?.Invoke();
				});
				return true;
			}
			return false;
		}

		this.FollowingPerson = person;
		additionalAction?.Invoke();
		return true;
	}

	/// <summary>
	/// Completes the achievement of the given type, if it wasn't completed already
	/// </summary>
	/// <param name="type">The type</param>
	public bool CompleteAchievement(AchievementType type) {
		// First throws if no achievement of this type exists. StartGame adds every registered
		// type, so this needs a loaded save.
		var achievement = this.Achievements.First(a => a.Type == type);
		if (achievement.Completed)
			return false;
		achievement.Complete();
		return true;
	}

	/// <summary>
	/// Starts loading a save and switches the game to the solo game mode
	/// </summary>
	/// <param name="saveName">The name of the save file, without <c>.dat</c> file extension, to load</param>
	/// <param name="perSaveOptions">The loaded <see cref="PerSaveOptions"/></param>
	internal async void StartGame(string saveName, PerSaveOptions perSaveOptions) {
		this.SaveName = saveName;

		string mapLoadStateText = null;
		var mapLoadProgress = 0F;
		Uis.Menus.DisplayMapLoadingScreen(() => this.mapLoadState.ToString(), () => mapLoadStateText, () => mapLoadProgress);
		// Loading runs on a worker thread, while DoUpdate and DoDraw stop all map work as long as
		// mapLoadState isn't NotLoading.
		await Task.Run(() => {
			this.mapLoadState = MapLoadState.LoadingSave;
			PerSaveOptions.Instance = perSaveOptions;
			// Global time starts at 8 hours and is presumably overwritten by save data during the
			// load below.
			this.CurrentGlobalTime = TimeSpan.FromHours(8);
			Uis.Notifications.LoadHistory(this.SaveName);

			var staticMaps = SaveHandler.Load(this);
			this.CurrentMaps = new Dictionary<string, Map>();
			Map.AddCurrentMaps(this.CurrentMaps, perSaveOptions.Maps, staticMaps, s => this.mapLoadState = s, s => mapLoadStateText = s, f => mapLoadProgress = f);
			// Falls back to the first map when no last map is stored or it no longer exists; First
			// throws if there are no maps.
			this.CurrentMap = perSaveOptions.LastMap != null && this.CurrentMaps.TryGetValue(perSaveOptions.LastMap, out var map) ? map : this.CurrentMaps.Values.First();

			// Invalid achievements are dropped, then one is created for every type still missing,
			// so each type appears once.
			this.Achievements.RemoveWhere(a => !a.Validate());
			this.Achievements.UnionWith(AchievementType.Types.Values.Where(t => this.Achievements.All(a => a.Type != t)).Select(t => t.Construct()));

			perSaveOptions.LastGameVersion = Version.ToString();
			perSaveOptions.LoadedMods = TinyLife.Mods.ModLoader.LoadedMods.Values.ToDictionary(m => m.Id, m => m.Mod.Name);

			// Setting this last hands control back to DoUpdate, which switches to household
			// selection after any transition.
			this.mapLoadState = MapLoadState.InitAfterMapLoad;
		});
	}

	/// <summary>
	/// Loads all content that is directly game-related and heavier to initialize. Run this in an enumerator while showing the loading screen to not cause "[game] not responding" hints
	/// </summary>
	private IEnumerable<(string state, string extraContent)> LoadContentLater() {
		// The variable time step lets loading steps run as fast as possible; the fixed step is
		// restored at the end.
		this.IsFixedTimeStep = false;

		// An empty first step lets the window open and draw the loading screen before any heavy
		// work.
		yield return ("WaitingForWindowOpen", null);

		yield return ("LoadingSdks", null);

		this.StaticOutsideBatch = new StaticSpriteBatch(this.GraphicsDevice);
		this.PortraitBatch = new SpriteBatch(this.GraphicsDevice);
		// SDKs are walked backwards so ones that fail to initialize can be removed by index.
		for (var i = this.Sdks.Count - 1; i >= 0; i--) {
			var sdk = this.Sdks[i];
			yield return ("LoadingSdks", Localization.Get(LnCategory.Ui, sdk.GetType().Name));
			if (!sdk.Initialize())
				this.Sdks.RemoveAt(i);
		}

		yield return ("LoadingMods", null);

		// late-load mods
		TinyLife.Mods.ModLoader.LoadMods(this);
		if (TinyLife.Mods.ModLoader.LoadedMods.Count > 0) {
			foreach (var info in TinyLife.Mods.ModLoader.LoadedMods.Values) {
				yield return ("LoadingMods", info.Mod.Name);
				// Mod failures are logged and recorded instead of stopping the whole load.
				try {
					info.Mod.Initialize(info.Logger, info.Content, TextureHandler.TexturePacker, info);
				} catch (Exception e) {
					ProgramConfig.Logger.Error("Unable to initialize mod " + info.Mod.Name + " with id " + info.Id, e);
					TinyLife.Mods.ModLoader.ErroredMods.Add((info.Id, info, e));
				}
			}
			Localization.Reload(); // reload in case mod added extra translations
		}

		yield return ("PackingTextures", null);

		// pack textures
		TextureHandler.AddGameTextures();
		// Textures are packed after mods initialize, since mods add to the texture packer in
		// Initialize.
		TextureHandler.Pack(this.GraphicsDevice);

		yield return ("LoadingUi", null);

		Options.Instance.Apply(true);

		Cursor.SetCursor(CursorType.Default, true);

		this.UiSystem.Style.PanelTexture = Uis.Menus.MenuBackground();
		this.UiSystem.Style.ButtonTexture = new NinePatch(TextureHandler.UiTexture[new Point(2, 0)], 0.25F);
		this.UiSystem.Style.TextFieldTexture = this.SpriteBatch.GenerateTexture(new Color(200, 200, 200), new Color(150, 150, 150));
		this.UiSystem.Style.ScrollBarScrollerTexture = new NinePatch(TextureHandler.UiTexture[new Point(2, 0)], 0.25F);
		this.UiSystem.Style.ScrollBarBackground = new NinePatch(TextureHandler.UiTexture[new Point(1, 2)], 0.25F);
		this.UiSystem.Style.CheckboxTexture = new NinePatch(TextureHandler.UiTexture[new Point(3, 2)], 0.25F);
		this.UiSystem.Style.CheckboxCheckmark = TextureHandler.UiTexture[new Point(12, 0)];
		this.UiSystem.Style.RadioTexture = new NinePatch(TextureHandler.UiTexture[new Point(3, 2)], 0.25F);
		this.UiSystem.Style.RadioCheckmark = TextureHandler.UiTexture[new Point(12, 0)];

		this.UiSystem.Style.ActionSound = new(LoadContent<SoundEffect>("Sounds/MenuClick"), volume: 0.5F);
		this.UiSystem.Style.TooltipTextWidth = 100;
		this.UiSystem.Style.LinkColor = Color.CornflowerBlue;
		this.UiSystem.Style.SelectionIndicator = null; // we have a better one
		this.UiSystem.Style.AddCustomStyle<TextField>(t => t.OnUpdated += (_, _) => {
			if (t.IsMouseOver)
				CurrentCursor = CursorType.TextInput;
		}, true);

		this.UiSystem.Controls.HandleKeyboard = false;
		this.UiSystem.Controls.HandleTouch = false;
		this.UiSystem.Controls.AutoNavModeChanged += v => ProgramConfig.Logger.Info($"Setting auto-nav mode to {v}");
		var selection = new NinePatch(TextureHandler.UiTexture[new Point(14, 1)], 0.25F);
		this.UiSystem.OnSelectedElementDrawn += (e, time, batch, _) => {
			if (e.Controls.IsAutoNavMode && e.IsActiveRoot()) {
				// The selection outline grows and shrinks between 0 and 1 scale unit, about 0.64
				// times per second.
				var mod = (MathF.Sin((float)time.TotalGameTime.TotalSeconds * 4) + 1) / 2;
				var area = e.DisplayArea;
				area.Inflate(e.Scale * mod, e.Scale * mod);
				batch.Draw(selection, area, Color.White, e.Scale);
			}
		};

		// Distance scaling uses tiles, so sound falloff happens per tile.
		SoundEffect.DistanceScale = Tile.Width;
		this.InputHandler.GamepadButtonDeadzone = 0.5F;

		TextField.OnCopyPasteException += e => ProgramConfig.Logger.Error("Failed to copy or paste text", e);

		yield return ("LoadingSounds", null);

		PlayModeTool.LoadEmotionStings();
		Person.LoadSpeakSounds();

		yield return ("AddingModContent", null);

		foreach (var info in TinyLife.Mods.ModLoader.LoadedMods.Values) {
			yield return ("AddingModContent", info.Mod.Name);
			try {
				info.Mod.AddGameContent(this, info);
			} catch (Exception e) {
				ProgramConfig.Logger.Error("Unable to add game content for mod " + info.Mod.Name + " with id " + info.Id, e);
				TinyLife.Mods.ModLoader.ErroredMods.Add((info.Id, info, e));
			}
		}

		yield return ("LoadingTextFormatting", null);

		foreach (var skill in Skill.Types.Values) {
			this.UiSystem.TextFormatter.AddImage(skill.Name, skill.Texture);
			Uis.Notifications.RegisterIcon(skill.Name, skill.Texture);
		}
		foreach (var emotion in EmotionType.Types.Values)
			this.UiSystem.TextFormatter.AddImage(emotion.Name, emotion.Icon);
		foreach (var personality in PersonalityType.Types.Values)
			this.UiSystem.TextFormatter.AddImage(personality.Name, personality.Texture);
		foreach (var button in EnumHelper.GetValues<Buttons>())
			this.UiSystem.TextFormatter.AddImage($"Button{button}", button.Icon());
		foreach (var button in EnumHelper.GetValues<MouseButton>())
			this.UiSystem.TextFormatter.AddImage($"Mouse{button}", button.Icon());
		foreach (var type in LotType.Types.Values)
			this.UiSystem.TextFormatter.AddImage(type.Name, type.Icon);
		foreach (var job in TinyLife.Goals.JobType.Types.Values)
			this.UiSystem.TextFormatter.AddImage(job.Name, job.Icon);
		// Language flags come from UI texture row 5 in the order of the language names; languages
		// without a texture get no image.
		foreach (var (language, add) in Localization.LanguageNames.Keys.Select((s, add) => (s, add))) {
			if (TextureHandler.UiTexture.TryGetValue(new Point(add, 5), out var tex))
				this.UiSystem.TextFormatter.AddImage(language, tex);
		}

		this.UiSystem.TextFormatter.AddImage("MouseWheel", TextureHandler.UiTexture[new Point(19, 1)]);
		this.UiSystem.TextFormatter.AddImage("x", TextureHandler.UiTexture[new Point(11, 0)]);
		this.UiSystem.TextFormatter.AddImage("check", TextureHandler.UiTexture[new Point(12, 0)]);
		this.UiSystem.TextFormatter.Codes.Add(new Regex("<tb>"), (_, m, r) => new TinyBucksCode(m, r));
		this.UiSystem.TextFormatter.AddImage("ExtremelyFast", TextureHandler.UiTexture[new Point(10, 1)]);
		this.UiSystem.TextFormatter.AddImage("House", TextureHandler.UiTexture[new Point(2, 2)]);
		this.UiSystem.TextFormatter.AddImage("Debug", TextureHandler.UiTexture[new Point(10, 3)]);
		this.UiSystem.TextFormatter.AddImage("Plus", TextureHandler.UiTexture[new Point(15, 3)]);
		this.UiSystem.TextFormatter.AddImage("NotForBabies", TextureHandler.UiTexture[new Point(17, 3)]);
		this.UiSystem.TextFormatter.AddImage("NotForChildren", TextureHandler.UiTexture[new Point(17, 2)]);
		this.UiSystem.TextFormatter.AddImage("Path", TextureHandler.UiTexture[new Point(0, 2)]);

		yield return ("LoadingEventStuff", null);

		this.OnLoadContentLater?.Invoke();

		yield return ("ValidatingContent", null);

		// mod loading done, validate localizations
		if (ProgramConfig.Logger.MinimumLevel <= LogLevel.Debug) {
			Localization.ValidateLanguages();

			Localization.Validate(LnCategory.Actions, ActionType.Types.Values.Select(a => a.Settings.NameWithoutCategory));
			Localization.Validate(LnCategory.BuildMode, FurnitureType.Types.Values.Select(t => t.Settings.Name));
			Localization.Validate(LnCategory.Emotions, EmotionModifier.Types.Values.Select(e => e.Name));
			Localization.Validate(LnCategory.Emotions, EmotionType.Types.Values.SelectMany(t => new[] { t.Name, $"{t.Name}Description" }));
			Localization.Validate(LnCategory.Jobs, TinyLife.Goals.JobType.Types.Values.SelectMany(t => Enumerable.Range(0, t.MaxLevel + 1).Select(l => $"{t.Name}{l}").Append(t.Name).Append(t.Name + "Description")));
			Localization.Validate(LnCategory.Goals, TinyLife.Goals.JobType.Types.Values.Where(t => t.DailyTasks != null).SelectMany(t => t.DailyTasks.Configurations.Values).SelectMany(c => new[] { c.Name, c.Name + "Description" }));
			Localization.Validate(LnCategory.ChoicePrompts, TinyLife.Goals.JobType.Types.Values.Where(t => t.ChoicePrompts != null).SelectMany(t => t.ChoicePrompts.SelectMany(c => c.GetLocalizationStrings())));
			Localization.Validate(LnCategory.BuildMode, Tile.Tiles.Values.Select(t => t[0].BaseName));
			Localization.Validate(LnCategory.BuildMode, Wallpaper.Wallpapers.Values.Select(w => w[0].BaseName));
			Localization.Validate(LnCategory.Clothes, Clothes.Types.Values.Select(c => c.Name));
			Localization.Validate(LnCategory.BuildMode, OpeningType.Types.Values.Select(o => o.Name));
			Localization.Validate(LnCategory.Skills, Skill.Types.Values.SelectMany(s => new[] { s.Name, $"{s.Name}Description" }));
			Localization.Validate(LnCategory.Personalities, PersonalityType.Types.Values.SelectMany(p => new[] { p.Name, $"{p.Name}Description" }));
			Localization.Validate(LnCategory.Food, FoodType.Types.Values.Select(f => f.Name));
			Localization.Validate(LnCategory.InGameHints, InGameHint.Hints.Values.Select(h => h.Name));
			Localization.Validate(LnCategory.BuildMode, RoofType.Types.Values.Select(r => r.Name));
			Localization.Validate(LnCategory.Goals, LifeGoal.Goals.Values.SelectMany(g => new[] { g.Name, g.Name + "Description" }));
			Localization.Validate(LnCategory.Goals, LifeGoal.Goals.Values.SelectMany(g => g.Stages.Select((_, age) => g.Name + age)));
			Localization.Validate(LnCategory.Goals, LifeGoal.Goals.Values.SelectMany(g => g.Stages).SelectMany(s => s.Configurations.Values).SelectMany(c => new[] { c.Name, c.Name + "Description" }));
			Localization.Validate(LnCategory.Achievements, AchievementType.Types.Values.SelectMany(a => new[] { a.Name, $"{a.Name}Description" }));
		}

		ProgramConfig.Logger.Info($"Actions: {ActionType.Types.Count} total, {PersonAi.RandomActions.Length} random, {PersonAi.AnyPointActions.Length} any point, {PersonAi.NeedActions.SelectMany(kv => kv).Distinct().Count()} solve needs");
		ProgramConfig.Logger.Info($"Emotions: {EmotionType.Types.Count} types, {EmotionModifier.Types.Count} modifiers, {EmotionModifier.ConditionedTypes.Count} conditioned");
		ProgramConfig.Logger.Info($"Furniture: {FurnitureType.Types.Count} total, {FurnitureType.Types.Values.Sum(t => t.Settings.BuyableVariations?.Length)} variations, {DynamicEnum.GetValues<ObjectCategory>().Count(DynamicEnum.IsDefined)} categories");
		ProgramConfig.Logger.Info($"Foods: {FoodType.Types.Count} total, {FoodType.Types.Values.SelectMany(t => t.Sources).Distinct().Count()} sources, {FoodType.Types.Values.Select(t => t.Container).Distinct().Count()} containers");
		ProgramConfig.Logger.Info($"Clothing: {Clothes.Types.Count} total, {Clothes.Types.Values.Count(t => t.Layer.IsPartOfPerson())} body parts");
		ProgramConfig.Logger.Info($"Mods: {TinyLife.Mods.ModLoader.LoadedMods.Count} total\n{String.Join('\n', TinyLife.Mods.ModLoader.LoadedMods.Values)}".TrimEnd());

		this.IsFixedTimeStep = true;
		this.OnFinishedLoading?.Invoke();

		// The splash screen and main menu come after OnFinishedLoading, so handlers run before any
		// menu exists.
		Uis.Menus.ShowSplashScreen(() => {
			Uis.Menus.Transition(() => {
				this.SwitchGameMode(GameMode.MainMenu);
				// A save given at launch starts right after the main menu appears; a missing save
				// is only logged.
				if (ProgramConfig.SaveToLaunch != null) {
					var perSaveOptions = PerSaveOptions.Load(ProgramConfig.SaveToLaunch);
					if (perSaveOptions != null)
						this.StartGame(ProgramConfig.SaveToLaunch, perSaveOptions);
					else
						ProgramConfig.Logger.Warn($"Not launching into save {ProgramConfig.SaveToLaunch} because it doesn't exist");
				}
			}, null, Uis.Menus.TransitionType.Fade, Uis.Menus.TransitionType.Fade, 0.02F, 0.02F);
		});
	}

	/// <summary>
	/// Zooms the camera in or out by the desired amount
	/// </summary>
	private void Zoom(int delta) {
		// The zoom is anchored at the cursor, so the point under it stays in place on screen.
		this.Camera.Zoom(delta, this.CursorPosition);
		// After a scroll zoom, the fractional part of the scale is zoomed back out so the camera
		// snaps to whole scales; for example 2.4 becomes 2. MinScale is 0.5, so snapping there
		// would give 0, which is why it is skipped.
		if (this.Camera.Scale != this.Camera.MinScale)
			this.Camera.Zoom(-(this.Camera.Scale - this.Camera.Scale.Floor()), this.CursorPosition);
	}

	/// <summary>
	/// Updates the sound listener's data
	/// </summary>
	private void UpdateAudioInfo() {
		var (x, _, z) = this.Camera.LookingPosition.ToWorldPos(0, true).ToSoundPos(0);
		// The listener height grows as the camera zooms out, so distant sounds get quieter at
		// wider views; the +3 keeps it above the ground at maximum zoom.
		this.Listener.Position = new Vector3(x, Tile.Height * 2 * (this.Camera.MaxScale - this.Camera.Scale + 3), z);
		this.SoundEffectInstanceHandler.Update();
	}

	/// <summary>
	/// Loads the font of the given style, along with its fallback fonts
	/// </summary>
	/// <param name="type">The style of the font to load</param>
	private SpriteFontBase LoadFont(string type) {
		var fontSystem = new FontSystem(new FontSystemSettings() { KernelWidth = 4, KernelHeight = 4 });
		// Fonts are added in fallback order; italic has no Mitr variant, so Regular is used for
		// it.
		foreach (var font in new[] { "Cadman_" + type + ".otf", "NotoEmoji.ttf", "JasonHandwriting.ttf", "Matias.otf", "Mitr-" + (type == "Italic" ? "Regular" : type) + ".ttf" }) {
			using var stream = TitleContainer.OpenStream(Path.Combine(this.Content.RootDirectory, "Fonts", font));
			fontSystem.AddFont(stream);
		}
		// Glyphs are rendered at size 128 and scaled down by TextScale.
		return fontSystem.GetFont(128);
	}

	/// <summary>
	/// A timer holding if a lot at the given index is visible
	/// </summary>
	private class LotTimer {

		/// <summary>
		/// The actual timer
		/// </summary>
		public TimeSpan Time;

	}

	/// <summary>
	/// Holds all loading states of maps
	/// </summary>
	internal enum MapLoadState {

		/// <summary>
		/// The map currently isn't being loaded or updated, so it can be played/edited
		/// </summary>
		NotLoading,
		/// <summary>
		/// The save file is loading
		/// </summary>
		LoadingSave,
		/// <summary>
		/// The static map is loading
		/// </summary>
		LoadingStaticMap,
		/// <summary>
		/// The static maps are transforming into maps that are actually played on
		/// </summary>
		PopulatingMaps,
		/// <summary>
		/// The maps are being checked for various issues
		/// </summary>
		ValidatingMap,
		/// <summary>
		/// The save file is updating
		/// </summary>
		UpdatingMap,
		/// <summary>
		/// The regular visitors are being updated
		/// </summary>
		UpdatingRegularVisitors,
		/// <summary>
		/// After the map has loaded, game UI is being re-initialized
		/// </summary>
		InitAfterMapLoad,

	}

	/// <summary>
	/// Holds all game modes
	/// </summary>
	public enum GameMode {

		/// <summary>
		/// The game is starting up and loading content
		/// </summary>
		InitialLoad,
		/// <summary>
		/// The game displays the splash screen
		/// </summary>
		Splash,
		/// <summary>
		/// The game displays the main menu
		/// </summary>
		MainMenu,
		/// <summary>
		/// The game allows selecting and editing households on a map
		/// </summary>
		SelectHousehold,
		/// <summary>
		/// The game displays the solo game
		/// </summary>
		InGameHousehold,
		/// <summary>
		/// The game allows the player to only build objects, but not play
		/// </summary>
		BuildOnly,
		/// <summary>
		/// The game shows the character creator
		/// </summary>
		CharacterCreation,

	}

}
