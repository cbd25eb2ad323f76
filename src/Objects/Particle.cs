/*
 * Spawns, moves, ages and draws short-lived visual particles, and generates ambient ones near the
 * camera. All live particles sit in one static list: Spawn adds a particle only when its map is
 * current and the position is near the visible area. Update moves the particle, advances its
 * animation and lifetime, and removes it once expired. Draw converts the particle to screen space
 * and hands drawing to MapObject.DrawColumns. A particle's optional Light is added to its map in
 * OnAdded and removed in OnRemoved, so lights stay registered exactly while the particle is in the
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Animations;
using MLEM.Cameras;
using MLEM.Extensions;
using MLEM.Misc;
using static MLEM.Misc.Easings;
using MLEM.Textures;
using TinyLife.Mods;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Objects;

/// <summary>
/// A Particle. Particles are small in game elements used for effects. They do not collide with anything or interact with anything.
/// Use <see cref="Spawn"/> to create them.
/// </summary>
public class Particle
{
    /// <summary>
    /// Spawn appends to this list and Remove takes the particle out of it.
    /// </summary>
    internal static readonly List<Particle> Particles = new();

    private static readonly Random Random = new();

    /// <summary>
    /// Per tree type: the range for the leaf's starting raised offset (negated into CameraOffset),
    /// the horizontal draw offset range in tiles, and the chance that a tree rolls a leaf on each
    /// check.
    /// </summary>
    public static readonly Dictionary<FurnitureType, (float FromWidth, float ToWidth, float FromX, float ToX, float SpawnChance)> AmbientFallingLeaves =
        new()
        {
            { FurnitureType.MapleTree, (2, 3, -0.5f, 0.5f, 0.025f) },
            { FurnitureType.BirchTree, (1, 3, -0.25f, 0.25f, 0.025f) },
            { FurnitureType.OakTree, (1, 2.5f, -0.75f, 0.75f, 0.035f) },
        };

    /// <summary>
    /// TimeLived accumulates speed-scaled elapsed time, and the particle removes itself once it
    /// reaches TimeToLive.
    /// </summary>
    public TimeSpan TimeToLive;
    protected TimeSpan TimeLived;
    /// <summary>
    /// The position of the particle in world space.
    /// </summary>
    public Vector2 Position;
    public float Floor;
    /// <summary>
    /// Motion is multiplied by this after every update, so 0.9 shrinks motion to 90% per update,
    /// while Vector2.One keeps it constant.
    /// </summary>
    public Vector2 Friction = new(0.9f);
    public Vector2 Motion;
    public Vector2 DepthPosOffset;
    public float DepthOffset;
    public Vector2 DrawOffset;
    public Color Color = Color.White;
    public Easing ScaleFunction;
    public float Gravity;
    /// <summary>
    /// CameraOffset is converted to screen space at floor 0 and added on top of the particle's
    /// position; CameraMotion moves it each update.
    /// </summary>
    public Vector2 CameraMotion, CameraOffset;
    public ParentInfo ParentInfo;
    public bool IgnoreParentDrawPos;
    public bool UpdateWhenPaused;
    public SpriteEffects SpriteEffects;
    public bool ForceOutside;
    public Light Light;
    public ObjectUpdateDelegateNoPhase<Particle> OnUpdate;
    public static event ObjectUpdateDelegate<Particle> OnParticleUpdate;
    /// <summary>
    /// Evaluates ScaleFunction at the fraction of lifetime lived: 2.5 seconds of a 5 second life
    /// gives 0.5. Without a function the scale is 1.
    /// </summary>
    public float Scale => this.ScaleFunction?.Invoke((float) (this.TimeLived / this.TimeToLive)) ?? 1.0f;
    protected readonly SpriteAnimation Animation;

    private static Map Map => GameImpl.Instance.CurrentMap;

    public Particle(TextureRegion region, TimeSpan timeToLive, Vector2 position, float floor)
        : this(new SpriteAnimation(1, region), timeToLive, position, floor)
    {
    }
    /// <summary>
    /// Constructs a new Particle with the given parameters.
    /// </summary>
    /// <param name="animation">The animation this particle plays.</param>
    /// <param name="timeToLive">The time to live of this particle.</param>
    /// <param name="position">The position of this particle in world space.</param>
    /// <param name="floor">The floor this particle is on.</param>
    public Particle(SpriteAnimation animation, TimeSpan timeToLive, Vector2 position, float floor)
    {
        this.Animation = animation;
        this.Position = position;
        this.Floor = floor;
        this.TimeToLive = timeToLive;
    }

    public virtual void Update(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        OnParticleUpdate?.Invoke(this, time, passedInGame, speedMultiplier, EventPhase.Pre);
        // A non-positive multiplier means the game is paused. Particles that update when paused
        // run at speed 1, and the rest stop here after the Pre event has already fired.
        if (speedMultiplier <= 0)
        {
            if (!this.UpdateWhenPaused)
                return;

            speedMultiplier = 1;
        }

        this.Position += this.Motion * speedMultiplier;
        this.Motion *= this.Friction;

        this.CameraOffset += this.CameraMotion * speedMultiplier;
        // While either offset component is negative, the motion grows by Gravity in both axes.
        // Once both reach zero or above, motion stops. A leaf starting at (-2, -2) therefore falls
        // until its offset passes zero.
        if (this.Gravity > 0)
            this.CameraMotion = this.CameraOffset.X < 0 || this.CameraOffset.Y < 0 ? this.CameraMotion + new Vector2(this.Gravity * speedMultiplier) : Vector2.Zero;

        this.OnUpdate?.Invoke(this, time, passedInGame, speedMultiplier);
        this.Animation.Update(time.ElapsedGameTime * speedMultiplier);

        // Keeps the light on the particle and shrinking with it.
        if(this.Light != null)
        {
            this.Light.Position = this.Position;
            this.Light.Scale = this.Scale;
        }

        this.TimeLived += time.ElapsedGameTime * speedMultiplier;
        // Removal happens before the Post event, so Post handlers see a particle that is already
        // out of the list.
        if (this.TimeLived >= this.TimeToLive)
            this.Remove();
        OnParticleUpdate?.Invoke(this, time, passedInGame, speedMultiplier, EventPhase.Post);
    }

    public virtual void Draw(GameTime time, SpriteBatch batch)
    {
        TextureRegion region = this.Animation.CurrentRegion;
        // Adds the world position at the particle's floor, the camera offset and the draw offset,
        // then subtracts half the scaled sprite size so the sprite is centred on that point.
        Vector2 pos = this.Position.ToScreenPos(this.Floor, false, true, false) + this.CameraOffset.ToScreenPos(0, false, false, false) + this.DrawOffset - region.Size.ToVector2() / 2 * this.Scale;
        // Depth sorting uses the position shifted by DepthPosOffset, independent of the visual
        // offsets.
        MapObject.DrawColumns(Map, this.Position + this.DepthPosOffset.ToVisualY(), this.Floor, batch, pos, region, this.Color, this.Scale, new Point(1), null, true, this.ParentInfo, this.DepthOffset, this.SpriteEffects, !this.IgnoreParentDrawPos);
    }

    public void Remove()
    {
        Particles.Remove(this);
        this.OnRemoved();
    }

    /// <summary>
    /// Paired with OnAdded so a particle's light is unregistered when the particle leaves the list.
    /// </summary>
    protected virtual void OnRemoved()
    {
        if (this.Light != null)
            this.Light.Map.RemoveLight(this.Light);
    }

    protected virtual void OnAdded()
    {
        if (this.Light != null)
            this.Light.Map.AddLight(this.Light);
    }

    /// <summary>
    /// The factory is only called after both checks pass, so particles outside the view are never
    /// constructed.
    /// </summary>
    public static void Spawn(Map map, Vector2 position, Func<Vector2, Particle> particleFunction)
    {
        if (!map.IsCurrent)
            return;

        // Uses the current map's visible area, grown by 8 world units on each side so particles
        // just off-screen still appear.
        RectangleF visible = Map.GetVisibleWorldArea(GameImpl.Instance.Camera.GetVisibleRectangle());
        visible.Inflate(8, 8);

        // no need to add the particle if it's not visible
        if (!visible.Contains(position))
            return;

        var particle = particleFunction(position);
        Particles.Add(particle);
        particle.OnAdded();
    }

    internal static void Clear()
    {
        // Always removes index 0 because Remove shrinks the list, and every particle gets its
        // OnRemoved call.
        while (Particles.Count > 0)
            Particles[0].Remove();
    }

    internal static void SpawnAmbientParticles()
    {
        Camera camera = GameImpl.Instance.Camera;
        // No ambient particles are spawned while zoomed out below scale 1.
        if (camera.Scale < 1)
            return;

        // MaxScale divided by Scale: with MaxScale 4 and Scale 2, zoom is 2, so the light loop
        // below makes 4 attempts.
        float zoom = 1 / (camera.Scale / camera.MaxScale);
        Vector2 cameraPos = camera.LookingPosition.ToWorldPos(0, true);
        RectangleF visibleArea = Map.GetVisibleWorldArea(camera.GetVisibleRectangle());

        // Only 10% of calls look for leaves. Each visible tree then rolls its own chance, so an
        // oak spawns a leaf with probability 0.1 × 0.035 = 0.0035 per call.
        if (Random.NextSingle() <= 0.1f)
        {
            foreach (var furniture in Map.GetObjects<Furniture>(visibleArea))
            {
                if (!AmbientFallingLeaves.TryGetValue(furniture.Type, out var settings) || Random.NextSingle() > settings.SpawnChance)
                    continue;

                Spawn(Map, furniture.Position, p =>
                {
                    // Finds the index of the Plants colour scheme to tint the leaf. If there is
                    // none, the default tuple gives index 0.
                    int index = furniture.Type.Settings.ColorSchemes.Select((s, i) => (s, i)).FirstOrDefault(t => t.s == ColorScheme.Plants).i;
                    // The leaf lives 5 seconds and starts raised by a negative CameraOffset so
                    // gravity pulls it down. It gets one of 4 random flips and keeps full scale
                    // before shrinking away.
                    return new Particle(TextureHandler.ParticleTexture[1, 2], TimeSpan.FromSeconds(5), p, 0)
                    {
                        DrawOffset = new Vector2(Random.NextSingle(settings.FromX, settings.ToX) * Tile.Width, 0),
                        CameraOffset = new Vector2(-Random.NextSingle(settings.FromWidth, settings.ToWidth)),
                        CameraMotion = new Vector2(Random.NextSingle(-1, 1) * 3 / 1000f, Random.NextSingle(-1, 1) * 3 / 1000f),
                        Gravity = 1 / 10000f,
                        SpriteEffects = (SpriteEffects)Random.Next(4),
                        ScaleFunction = Easings.One.AndThen(Easings.ReverseOutput(Easings.InSine)),
                        Color = furniture.Type.GetColor(furniture.Colors, index)
                    };
                });
            }
        }

        if (Random.NextSingle() <= 0.005f)
        {
            // Darkness multiplied by forestedness at the camera gives the per-attempt spawn
            // probability, so none spawn in full daylight.
            float forested = (1 - Soundscape.GetDaytimePercentage(Map)) * Soundscape.GetForestedness(Map, cameraPos);
            for (var i = 0; i < zoom * zoom; i++)
            {
                if (Random.NextSingle() > forested)
                    continue;

                Vector2 pos = new(Random.NextSingle(visibleArea.Left, visibleArea.Right), Random.NextSingle(visibleArea.Top, visibleArea.Bottom));
                // Skips points outside the map or inside a room.
                if (!Map.IsInBounds(pos.ToPoint()) || Map.GetRoom(pos.ToPoint()) != null)
                    continue;

                // This particle drifts at constant speed and lives 5 to 10 seconds. Its scale
                // eases up and then back down, and it carries a light that follows it.
                Spawn(Map, pos, p => new Particle(TextureHandler.ParticleTexture[2, 2], TimeSpan.FromSeconds(Random.NextSingle(5, 10)), p, 0)
                {
                    Friction = Vector2.One,
                    Motion = new Vector2(Random.NextSingle(-1, 1) * 2 / 1000, Random.NextSingle(-1, 1) * 2 / 1000),
                    SpriteEffects = Random.NextSingle() <= 0.5f ? SpriteEffects.FlipHorizontally : SpriteEffects.None,
                    ScaleFunction = Easings.OutQuad.AndThen(Easings.ReverseOutput(Easings.OutQuad)),
                    Light = new Light(Map, p, 0, Light.CircleTexture, new Vector2(0.25f, 0.5f) * Random.NextSingle(1, 1.5f), Color.LightGoldenrodYellow),
                    DepthPosOffset = new Vector2(2)
                });
            }
        }
    }
}
