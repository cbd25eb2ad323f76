/*
 * Draws a car or e-scooter that exists only while its driver is running the matching drive action.
 * Each update checks the driver and action IDs, keeps a map audio emitter at the vehicle's
 * position and advances its animations. When the action is gone, the vehicle removes itself, and
 * OnRemoved then stops its sound. Each animation layer selects its frame by comparing the
 * vehicle's rotation, adjusted for the camera, with each direction.
 */
using Microsoft.Xna.Framework;
using MLEM.Animations;
using MLEM.Graphics;
using MLEM.Misc;
using MLEM.Textures;
using MLEM.Ui.Elements;
using System.Runtime.Serialization;
using TinyLife.Actions;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Objects;

public class Vehicle : MapObject, IUpdatingObject
{
	/// <summary>
	/// E-scooters get two layers and cars get one. Layer i reads the texture row i heights below
	/// the base region.
	/// </summary>
	private readonly SpriteAnimationGroup[] animations;

	[DataMember]
	public Guid Driver;

	[DataMember]
	public Guid Action;

	[DataMember]
	public VehicleType Type;

	[DataMember]
	public Direction2 Rotation = Direction2.Down;

	private Microsoft.Xna.Framework.Audio.SoundEffectInstance playingSound;

	private MapAudioEmitter emitter;

	public Vehicle(Guid id, Map map, Vector2 position, float floor, VehicleType type) : base(id, map, position, floor)
	{
		this.Type = type;
		// One animation group per texture row.
		this.animations = new SpriteAnimationGroup[type == VehicleType.EScooter ? 2 : 1];

		for (int i = 0; i < this.animations.Length; i++)
		{
			var animation = this.animations[i] = new SpriteAnimationGroup();

			foreach (var dir in PersonRotationOrder)
			{
				var t = TextureHandler.VehicleTexture[$"Simple{type}{dir}"];
				var n = new TextureRegion(t.Texture, t.U, t.V + t.Height * i, t.Width, t.Height) { Pivot = t.Pivot };
				// The condition is checked each time the group updates, so the frame follows both
				// Rotation and the camera's rotation.
				animation.Add(new(1, n), () => this.Rotation.RotateBy(Options.Instance.CameraRotation, Direction2.Up) == dir, 0);
			}
		}
	}

	/// <summary>
	/// Any type other than Car or EScooter throws.
	/// </summary>
	public virtual float GetSpeed() => this.Type switch
	{
		VehicleType.Car => 0.2f,
		VehicleType.EScooter => 0.125f,
		_ => throw new ArgumentOutOfRangeException(nameof(this.Type)),
	};

	public virtual void Update(GameTime time, TimeSpan passedInGame, float speedMultiplier)
	{
		// The driver must exist and still have the drive action whose ID is stored in Action.
		if (this.Map.GetObject<Person>(this.Driver)?.GetAction<DriveAction>(this.Action) is not null)
		{
			// The emitter is created once and then moved to the current position every update.
			this.emitter ??= new(this.Position, this.Floor);
			this.emitter.WorldPosition = this.Position;

			// Only cars have an engine sound, and it is started once and kept in playingSound.
			if (this.Type == VehicleType.Car && this.playingSound is null)
				this.playingSound = this.Map.PlaySound("Sounds/Car", this.emitter, 1, 0);

			foreach (var animation in this.animations)
				animation.Update(time.ElapsedGameTime * speedMultiplier);
		}
		else
		{
			// The vehicle removes itself once its driver or drive action no longer exists.
			this.Map.RemoveObject(this);
		}
	}

	public override void Draw(GameTime time, object batch, Vector2 drawPos, Color? overrideColor, List<StaticSpriteBatch.Item> items)
	{
		for (int i = 0; i < this.animations.Length; i++)
		{
			var animation = this.animations[i];
			if (animation.CurrentRegion is not null)
				DrawColumns(this.Map, this.Position, this.Floor, batch, drawPos, animation.CurrentRegion, overrideColor ?? Color.White, 1, new Point(1), items: items, parent: this.ParentInfo, depthOffset: i * this.ParentInfo.LayerDepth, pivot: true);
		}
	}

	public override void OnCameraRotationChanged(Direction2 oldRotation, Direction2 newRotation)
	{
		base.OnCameraRotationChanged(oldRotation, newRotation);
		foreach (var animation in this.animations)
			animation.Update(TimeSpan.Zero);
	}

	public override void OnRemoved()
	{
		base.OnRemoved();
		this.playingSound?.Stop();
	}

	/// <summary>
	/// Vehicles are never reset to a static object.
	/// </summary>
	public override bool ResetToStatic(bool thorough, bool custom) => false;

	public override void GetHoverInfo(Tooltip tooltip)
	{
		base.GetHoverInfo(tooltip);

		var d = this.Map.GetObject<Person>(this.Driver);
		if (d is not null)
			tooltip.AddParagraph(Localization.Get(LnCategory.Ui, "VehicleOwner", Localization.Get(LnCategory.Ui, this.Type.ToString()), d.FullName));
	}

	public enum VehicleType
	{
		Car,
		EScooter,
	}
}
