using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using DynamicEnums;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using MLEM.Data.Json;
using MLEM.Extensions;
using MLEM.Input;
using MLEM.Misc;
using MLEM.Textures;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NuGet.Versioning;
using TinyLife.Uis;
using Buttons = Microsoft.Xna.Framework.Input.Buttons;
using Keys = Microsoft.Xna.Framework.Input.Keys;

namespace TinyLife;

/// <summary>
/// Options relating to the local game.
/// </summary>
[DataContract]
public class Options : JsonTypeSafeGenericDataHolder
{
	/// <summary>The current instance of the options.</summary>
	public static Options Instance { get; private set; }

	/// <summary>
	/// Cached once so option menus can cycle through all values without re-querying the enum.
	/// </summary>
	public static readonly WallDisplay[] WallDisplays = EnumHelper.GetValues<WallDisplay>();

	/// <summary>
	/// Cached once so option menus can cycle through all values without re-querying the enum.
	/// </summary>
	public static readonly GameSpeed[] GameSpeeds = EnumHelper.GetValues<GameSpeed>();

	/// <summary>
	/// Collected by reflection, so any new instance field of type Keybind is picked up
	/// automatically without being listed here.
	/// </summary>
	public static readonly FieldInfo[] Keybinds = typeof(Options).GetFields().Where(f => !f.IsStatic && f.FieldType == typeof(Keybind)).ToArray();

	/// <summary>Non-settable keybind used to unbind other keybinds.</summary>
	public static readonly Keybind UnbindKeybind = new Keybind(Keys.Escape);

	/// <summary>
	/// This and StoreInHouseholdKeybind share the middle mouse button by default, so the two must
	/// apply in different contexts.
	/// </summary>
	[DataMember] public readonly Keybind CopyFurnitureKeybind = new Keybind(MouseButton.Middle);
	[DataMember] public readonly Keybind StoreInHouseholdKeybind = new Keybind(MouseButton.Middle);
	[DataMember] public readonly Keybind RotateKeybind = new Keybind(Keys.R);
	[DataMember] public readonly Keybind SwitchPersonKeybind = new Keybind(Keys.Tab);
	[DataMember] public readonly Keybind PauseGameKeybind = new Keybind(Keys.Space);
	[DataMember] public readonly Keybind IncreaseSpeedKeybind = new Keybind(Keys.Add);
	[DataMember] public readonly Keybind DecreaseSpeedKeybind = new Keybind(Keys.OemMinus);
	[DataMember] public readonly Keybind ScreenshotKeybind = new Keybind(Keys.F12);
	[DataMember] public readonly Keybind SellHeldObjectKeybind = new Keybind(Keys.Delete);
	[DataMember] public readonly Keybind GridKeybind = new Keybind(Keys.G);
	/// <summary>
	/// The zoom keybinds start with no binding at all.
	/// </summary>
	[DataMember] public readonly Keybind ZoomInCameraKeybind = new Keybind();
	[DataMember] public readonly Keybind ZoomOutCameraKeybind = new Keybind();
	[DataMember] public readonly Keybind RotateCameraKeybind = new Keybind(Keys.C);
	[DataMember] public readonly Keybind CameraUpKeybind = new Keybind(Keys.Up).Add(Keys.W);
	[DataMember] public readonly Keybind CameraDownKeybind = new Keybind(Keys.Down).Add(Keys.S);
	[DataMember] public readonly Keybind CameraLeftKeybind = new Keybind(Keys.Left).Add(Keys.A);
	[DataMember] public readonly Keybind CameraRightKeybind = new Keybind(Keys.Right).Add(Keys.D);
	[DataMember] public readonly Keybind WallsUpKeybind = new Keybind(Keys.Home);
	[DataMember] public readonly Keybind WallsDownKeybind = new Keybind(Keys.End);
	[DataMember] public readonly Keybind TabForwardKeybind = new Keybind(Keys.E);
	[DataMember] public readonly Keybind TabBackKeybind = new Keybind(Keys.Q);
	[DataMember] public readonly Keybind CheatsKeybind = new Keybind(Keys.F1);
	[DataMember] public readonly Keybind FloorUpKeybind = new Keybind(Keys.PageUp);
	[DataMember] public readonly Keybind FloorDownKeybind = new Keybind(Keys.PageDown);

	[DataMember] public string Language = "en";
	[DataMember] public float UiScale = 1;
	[DataMember] public float SoundVolume = .5f;
	[DataMember] public float MusicVolume = .5f;
	[DataMember] public float WorldSoundVolume = 1f;
	[DataMember] public float SpeechVolume = 1f;
	[DataMember] public float StingVolume = 1f;
	[DataMember] public float SoundscapeVolume = .75f;
	/// <summary>
	/// 3 * 60 gives an autosave every 180 seconds, that is three minutes.
	/// </summary>
	[DataMember] public int AutoSaveIntervalSeconds = 3 * 60;
	[DataMember] public Direction2 CameraRotation = Direction2.Up;
	[DataMember] public float BrightnessIncrease = 0.25f;
	[DataMember] public bool HideHangingObjects = true;
	[DataMember] public bool RoundCameraPosition = true;
	[DataMember] public bool BlurZoomedOut = true;
	[DataMember] public bool UiAnimations = true;
	[DataMember] public bool ShowBuildModeGrid = true;
	[DataMember] public float GamepadScreenBorder = 0.25f;
	[DataMember] public float GamepadCursorSpeed = 10;
	[DataMember] public bool InGameMusic = true;
	[DataMember] public bool TransparentTooltips = true;
	[DataMember] public float CursorScale = 1;
	[DataMember] public bool VSync = true;
	[DataMember] public float MouseBorderSpeed = 20;

	/// <summary>
	/// Whether to swap <see cref="Buttons.A"/> and <see cref="Buttons.B"/> in regards to <see cref="AButton"/>, <see cref="BButton"/>.
	/// Ex. West confirms, south cancels.
	/// </summary>
	[DataMember] public bool GamepadSwapAForB;

	/// <summary>
	/// Whether to swap <see cref="Buttons.X"/> and <see cref="Buttons.Y"/> in regards to <see cref="XButton"/>, <see cref="YButton"/>.
	/// Ex. North opens tabs, west reverses tabs.
	/// </summary>
	[DataMember] public bool GamepadSwapXForY;

	/// <summary>
	/// Whether to swap <see cref="Buttons.LeftTrigger"/> and <see cref="Buttons.RightTrigger"/>.
	/// </summary>
	[DataMember] public bool GamepadSwapTriggers;

	/// <summary>
	/// Which button state is currently used as confirming.
	/// </summary>
	public Buttons AButton => this.GamepadSwapAForB ? Buttons.B : Buttons.A;

	/// <summary>
	/// Which button state is currently used as cancelling.
	/// </summary>
	public Buttons BButton => this.GamepadSwapAForB ? Buttons.A : Buttons.B;

	/// <summary>
	/// Which button state is currently used as selecting.
	/// </summary>
	public Buttons XButton => this.GamepadSwapXForY ? Buttons.Y : Buttons.X;

	/// <summary>
	/// Which button state is currently used as menuing.
	/// </summary>
	public Buttons YButton => this.GamepadSwapXForY ? Buttons.X : Buttons.Y;

	/// <summary>
	/// Which button state is currently used as zooming out.
	/// </summary>
	public Buttons LeftTrigger => this.GamepadSwapTriggers ? Buttons.RightTrigger : Buttons.LeftTrigger;

	/// <summary>
	/// Which button state is currently used as zooming in.
	/// </summary>
	public Buttons RightTrigger => this.GamepadSwapTriggers ? Buttons.LeftTrigger : Buttons.RightTrigger;

	[DataMember] public bool HideControlsHints;
	[DataMember] public bool HideGamepadControlsHints;
	[DataMember] public bool HideDemoHints;
	[DataMember] public bool HideEarlyAccessHints;

	[DataMember] public bool AllowMods;
	[DataMember] public bool InstantTooltips;
	[DataMember] public bool LongerNotifications;

	/// <summary>
	/// Both textures are made in a static initializer, so GameImpl.Instance and its SpriteBatch
	/// must already exist when Options is first touched.
	/// </summary>
	static readonly NinePatch TransparentTooltipTexture = GameImpl.Instance.SpriteBatch.GenerateTexture(Color.Black * .65f, Color.Black * .65f);
	static readonly NinePatch OpaqueTooltipTexture = GameImpl.Instance.SpriteBatch.GenerateTexture(Color.Black, Color.Black);

	[DataMember] public bool PronounsInFront;
	[DataMember] public bool HighlightTinies;
	[DataMember] public bool Fullscreen;
	[DataMember] public bool KeyboardLighting;
	[DataMember] public bool MouseBorderScroll;
	[DataMember] public WallDisplay WallMode;
	[DataMember] public int CurrentFloor;

	/// <summary>
	/// Applies the current state of the options (resolution, UI scale, sound volumes, etc).
	/// Only apply to the current options instance, since this method only works with the current UI.
	/// </summary>
	public void Apply(bool fullyLoaded = true)
	{
		var game = GameImpl.Instance;
		var graphics = game.GraphicsDeviceManager;

		// Fullscreen is only toggled on a real change, avoiding a mode switch on every Apply.
		if (graphics.IsFullScreen != this.Fullscreen)
			graphics.SetFullscreen(this.Fullscreen);

		// VSync changes are only applied through ApplyChangesSafely when the value differs, so
		// repeated Apply calls do not reset the device.
		if(graphics.SynchronizeWithVerticalRetrace != this.VSync)
		{
			graphics.SynchronizeWithVerticalRetrace = this.VSync;
			graphics.ApplyChangesSafely();
		}

		// The base UI scale is 3, so a UiScale of 1.5 gives a global scale of 4.5.
		game.UiSystem.GlobalScale = 3 * this.UiScale;

		// Confirm and secondary buttons follow the swap options, so with GamepadSwapAForB set, B
		// confirms.
		game.UiSystem.Controls.GamepadButtons.Clear().Add(this.AButton);
		game.UiSystem.Controls.SecondaryGamepadButtons.Clear().Add(this.XButton);

		game.UiSystem.Style.TooltipBackground = this.TransparentTooltips ? TransparentTooltipTexture : OpaqueTooltipTexture;
		game.UiSystem.Style.TooltipDelay = this.InstantTooltips ? TimeSpan.Zero : TimeSpan.FromSeconds(.25);
		// The tooltip offset grows with the cursor size, so a CursorScale of 2 moves tooltips 32
		// pixels away.
		game.UiSystem.Style.TooltipOffset = new Vector2(16 * this.CursorScale);

		SoundEffect.MasterVolume = this.SoundVolume;
		MediaPlayer.Volume = this.MusicVolume;

		Localization.SetLanguage(this.Language);
		game.Camera.RoundPosition = this.RoundCameraPosition;

		// Cursors are only set up once loading has finished; pass false while the game is still
		// starting up.
		if(fullyLoaded)
			Cursor.InitializeCursors();

		// Turning lighting off disposes Illumilib, and turning it on only initializes it when it
		// is not already running, so Apply can be called repeatedly.
		if(!this.KeyboardLighting)
			Illumilib.IllumilibLighting.Dispose();
		else if(!Illumilib.IllumilibLighting.Initialized)
			Illumilib.IllumilibLighting.Initialize();
	}

	/// <summary>
	/// Saves the current state of the options.
	/// </summary>
	public void Save()
	{
		// CreateText overwrites any existing options file completely.
		using var writer = GetFile().CreateText();
		SaveHandler.CreateSerializer().Serialize(writer, this);
	}

	internal static void Load()
	{
		var file = GetFile();
		if(file.Exists)
		{
			using var str = file.OpenText();
			using var reader = new JsonTextReader(str);
			// A file that deserializes to null falls through to the defaults below.
			Instance = SaveHandler.CreateSerializer().Deserialize<Options>(reader);
		}
		if(Instance is null)
			Instance = new Options();

		// Normalizes the language code: the first character is lowercased and underscores become
		// hyphens, so "En_US" becomes "en-US". An empty Language string would throw here.
		Instance.Language = char.ToLowerInvariant(Instance.Language[0]) + Instance.Language[1..].Replace('_', '-');
		// "es-EC" is folded into the plain "es" language.
		if(Instance.Language == "es-EC")
			Instance.Language = "es";
	}

	/// <summary>
	/// Gets the options file.
	/// </summary>
	private static FileInfo GetFile() => new(Path.Combine(SaveHandler.GetGameDir().FullName, "Options.json"));
}
