/*
 * Furniture that emits Lights built by its type's Settings, keeping them registered with the map
 * while it is in the world. OnAdded, a successful Validate and camera rotation rebuild the lights
 * through InitializeLights, which first unregisters the old set; OnRemoved unregisters them. Each
 * Update switches automatic lights by the hour of day, disables the lights when the furniture is
 * off or electrical without utilities, and animates flicker and fire particles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Extensions;
using MLEM.Misc;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Objects;

public class LightFurniture : Furniture, IUpdatingObject
{
    public Light[] Lights { get; private set; }
    [DataMember]
    public bool IsDisabled;

    public Settings LightSettings => this.Type.Settings.LightSettings;

    /// <summary>
    /// A per-instance offset below 10, compared in Update with the minute within the current hour
    /// so that automatic lights don't all switch at once.
    /// </summary>
    private readonly float randomToggleDelaySeconds = Random.NextSingle() * 10f;
    private float flickerTimer;

    public LightFurniture(Guid id, FurnitureType type, int[] colors, Map map, Vector2 pos, float floor) : base(id, type, colors, map, pos, floor)
    {
    }

    public virtual void Update(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        if (this.LightSettings.IsAutomatic)
        {
            var time2 = this.Map.Time;
            // State is only re-evaluated once the minute of the hour reaches the offset: with
            // offset 4.2, at 6:03 the light keeps its previous state and at 6:05 it turns off,
            // staying off until 21:05, when it turns on again.
            if (time2.TotalMinutes % 60 >= this.randomToggleDelaySeconds)
                this.IsDisabled = time2.Hours >= 6 && time2.Hours < 21;
        }

        if (this.Lights != null)
        {
            foreach (var light in this.Lights)
            {
                // && binds before ||, so a light is off when the furniture is electrical and
                // utilities are disabled, or when the furniture itself is disabled.
                light.IsDisabled = this.LightSettings.IsElectrical && this.AreUtilitiesDisabled || this.IsDisabled;
            }
        }

        if (!this.IsDisabled && this.IsInWorld)
        {
            if (this.LightSettings.Flickers)
            {
                // The timer runs on real elapsed seconds scaled by game speed; the resulting light
                // scale oscillates between 1.0 and 1.2.
                this.flickerTimer += (float) time.ElapsedGameTime.TotalSeconds * speedMultiplier;
                foreach (var light in this.Lights)
                    light.Scale = 1 + ((MathF.Sin(this.flickerTimer * 3f) + 1) * 0.1f);
            }

            if (this.LightSettings.FireParticleOffsets != null)
            {
                foreach (var off in this.LightSettings.FireParticleOffsets)
                {
                    // Each offset has a 10% chance per update to spawn a one-second particle with
                    // a small negative camera motion on both axes.
                    if (Random.NextSingle() <= 0.1f)
                    {
                        Particle.Spawn(this.Map, this.Position, p => new Particle(TextureHandler.ParticleTexture[5, 0], TimeSpan.FromSeconds(1), p, this.Floor)
                        {
                            CameraMotion = new Vector2(-0.0025f * Random.NextSingle(1f, 1.5f), -0.0025f * Random.NextSingle(1f, 1.5f)),
                            DrawOffset = off(this),
                            ScaleFunction = Easings.AndReverse(Easings.ScaleOutput(Easings.InOutSine, 0f, 0.75f)),
                            ParentInfo = ParentInfo,
                            DepthOffset = 0.025f,
                        });
                    }
                }
            }
        }
    }

    public override void OnAdded()
    {
        base.OnAdded();

        this.InitializeLights();
    }

    public override void OnRemoved()
    {
        base.OnRemoved();

        this.RemoveLights();
    }

    public override bool Validate()
    {
        if (base.Validate())
        {
            if (this.IsInWorld)
                this.InitializeLights();

            return true;
        }

        return false;
    }

    public override void OnCameraRotationChanged(Direction2 oldRotation, Direction2 newRotation)
    {
        base.OnCameraRotationChanged(oldRotation, newRotation);

        this.InitializeLights();
    }

    protected virtual IEnumerable<Light> CreateLights()
    {
        foreach (var light in this.LightSettings.CreateLights(this))
            yield return light;
    }

    private void InitializeLights()
    {
        // Unregistering the previous set first keeps repeated calls from adding this furniture's
        // lights to the map twice.
        if (this.Lights != null)
            this.RemoveLights();

        this.Lights = this.CreateLights().ToArray();
        foreach (var light in this.Lights)
        {
            light.IsDisabled = this.LightSettings.IsElectrical && this.AreUtilitiesDisabled || this.IsDisabled;
            this.Map.AddLight(light);
        }
    }

    private void RemoveLights()
    {
        if (this.Lights != null)
        {
            foreach (var light in this.Lights)
                this.Map.RemoveLight(light);
            this.Lights = null;
        }
    }

    public struct Settings
    {
        public Func<LightFurniture, Light[]> CreateLights;
        public bool IsElectrical;
        public bool Flickers;
        public Func<LightFurniture, Vector2>[] FireParticleOffsets;
        public bool IsAutomatic;
    }
}
