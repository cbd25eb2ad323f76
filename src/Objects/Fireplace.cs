/*
 * Fireplace furniture that draws an animated fire and plays a fire sound while it is not disabled.
 * The constructor builds one fire animation per rotation. Update advances the active animation and
 * starts or stops the sound, Draw overlays the current frame, and OnRemoved stops the sound.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Animations;
using MLEM.Extensions;
using MLEM.Graphics;
using MLEM.Misc;
using MLEM.Textures;
using Newtonsoft.Json;
using TinyLife.Utilities;

namespace TinyLife.Objects
{
    public class Fireplace : LightFurniture
    {
        private SoundEffectInstance playingSound;

        private readonly SpriteAnimationGroup fireAnimations = new SpriteAnimationGroup();

        public Fireplace(Guid id, FurnitureType type, int[] colors, TinyLife.World.Map map, Vector2 pos, float floor) 
            : base(id, type, colors, map, pos, floor)
        {
            // The fire starts unlit, so Draw and Update skip it until IsDisabled is cleared.
            this.IsDisabled = true;
            foreach (Direction2 rotation in type.Rotations)
            {
                var baseTex = FurnitureType.GetTexture($"FireplaceFire{rotation}");
                // Eight frames are stacked vertically from the base region, each one texture
                // height further down.
                var textures = Enumerable.Range(0, 8).Select(i => new TextureRegion(baseTex.Texture, baseTex.Area.OffsetCopy(new Point(0, baseTex.Height * i))));
                // Each animation runs at 0.15 s per frame. It is active when the furniture's
                // rotation, turned by the camera rotation, matches the rotation it was built for.
                this.fireAnimations.Add(new SpriteAnimation(0.15f, textures.ToArray()), () => this.Rotation.RotateBy(Options.Instance.CameraRotation) == rotation);
            }
        }

        public override void Draw(GameTime time, object batch, Vector2 pos, float floor, Vector2 drawPos, Color? overrideColor, Direction2 rotation, int[] colors, float drawScale, bool pivot, ParentInfo parent, float depthOffset, List<StaticSpriteBatch.Item> items)
        {
            base.Draw(time, batch, pos, floor, drawPos, overrideColor, rotation, colors, drawScale, pivot, parent, depthOffset, items);

            if (this.IsDisabled)
                return;

            if (pivot)
                drawPos -= this.Type.GetReferenceTexture(rotation).PivotPixels;
            // The fire is drawn with an extra depth offset of 0.2 over the base furniture, in
            // white unless a color is overridden.
            this.Type.DrawColumns(this.Map, pos, floor, batch, drawPos, rotation, this.fireAnimations.CurrentRegion, overrideColor ?? Color.White, drawScale, items, pivot, parent, depthOffset + 0.2f, SpriteEffects.None);
        }

        public override void Update(GameTime time, TimeSpan passedInGame, float speedMultiplier)
        {
            base.Update(time, passedInGame, speedMultiplier);

            if (!this.IsDisabled && this.IsInWorld)
            {
                // Game time is scaled by speedMultiplier, so the flames speed up with the game.
                this.fireAnimations.Update(time.ElapsedGameTime * speedMultiplier);

                // The sound instance is started once and kept, so later updates do not start it
                // again.
                this.playingSound ??= this.Map.PlaySound("Sounds/Fireplace", this.Position, this.Floor, 0.4f, 0, true, true);
            }
            else if (this.playingSound != null)
            {
                // Disabling the fireplace or leaving the world stops and forgets the sound, so it
                // starts afresh on the next lit update.
                this.playingSound?.Stop();
                this.playingSound = null;
            }
        }

        public override void OnRemoved()
        {
            base.OnRemoved();

            this.playingSound?.Stop();
            this.playingSound = null;
        }
    }
}
