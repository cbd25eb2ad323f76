using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Data;
using MLEM.Extensions;
using MLEM.Textures;
using TinyLife.Utilities;

namespace TinyLife.World
{
    /// <summary>
    /// A wall shape (full, window, door, roof, stairs) defined by a mask cell in a mask atlas; the
    /// registration order fixes each mode's column in masked wallpaper textures.
    /// </summary>
    public class WallMode
    {
        private static readonly List<WallMode> PrivateModes = new List<WallMode>();
        public static readonly ReadOnlyCollection<WallMode> Modes = new ReadOnlyCollection<WallMode>(PrivateModes);
        private static readonly UniformTextureAtlas DefaultMaskTexture = new UniformTextureAtlas(TextureHandler.LoadGameTexture("Textures/Walls"), 8, 5);
        /// <summary>
        /// Cell in the default mask atlas whose opaque pixels form the lowered wall's shape.
        /// </summary>
        private static readonly Point DownMask = new Point(7, 4);

        public readonly UniformTextureAtlas MaskTexture;
        public readonly Point MaskPosition;
        private int index;

        /// <summary>
        /// Registration order sets index, so reordering or inserting modes here shifts every column
        /// that ApplyMasks writes and OffsetTextureRegion reads.
        /// </summary>
        public static readonly WallMode Full = WallMode.Register(new WallMode(WallMode.DefaultMaskTexture, new Point(0, 0)));
        public static readonly WallMode SmallWindow = WallMode.Register(new WallMode(WallMode.DefaultMaskTexture, new Point(1, 0)));
        public static readonly WallMode Door = WallMode.Register(new WallMode(WallMode.DefaultMaskTexture, new Point(2, 0)));
        public static readonly WallMode Roof = WallMode.Register(new WallMode(WallMode.DefaultMaskTexture, new Point(3, 0)));
        public static readonly WallMode RoofGable = WallMode.Register(new WallMode(WallMode.DefaultMaskTexture, new Point(4, 0)));
        public static readonly WallMode RoofGableInverse = WallMode.Register(new WallMode(WallMode.DefaultMaskTexture, new Point(5, 0)));
        public static readonly WallMode LongWindow = WallMode.Register(new WallMode(WallMode.DefaultMaskTexture, new Point(6, 0)));
        public static readonly WallMode NarrowWideTop = WallMode.Register(new WallMode(WallMode.DefaultMaskTexture, new Point(7, 0)));
        public static readonly WallMode NarrowLong = WallMode.Register(new WallMode(WallMode.DefaultMaskTexture, new Point(0, 1)));
        public static readonly WallMode FullSizeWindow = WallMode.Register(new WallMode(WallMode.DefaultMaskTexture, new Point(1, 1)));
        public static readonly WallMode OutlineOnly = WallMode.Register(new WallMode(WallMode.DefaultMaskTexture, new Point(2, 1)));
        public static readonly WallMode[] StairsBottom = new[] { 3, 5 }.Select(i => WallMode.Register(new WallMode(WallMode.DefaultMaskTexture, new Point(i, 1)))).ToArray();
        public static readonly WallMode[] StairsTop = new[] { 4, 6 }.Select(i => WallMode.Register(new WallMode(WallMode.DefaultMaskTexture, new Point(i, 1)))).ToArray();

        public WallMode(UniformTextureAtlas maskTexture, Point maskPosition)
        {
            this.MaskTexture = maskTexture;
            this.MaskPosition = maskPosition;
        }

        /// <summary>
        /// Offsets the given texture region to match this wall mode. Returns the adjusted region.
        /// </summary>
        public Point OffsetTextureRegion(Point region, bool vertical, bool isDown)
        {
            // Each source region spans 2 * Modes.Count * 2 columns. With 15 modes, region.X 1 and
            // index 3 give 60 + 6 = 66 before the side and down offsets.
            var offset = new Point(
                2 * region.X * 2 * WallMode.Modes.Count + this.index * 2,
                region.Y
            );
            if (!vertical)
                offset.X += 1;
            if (isDown)
                offset.X += WallMode.Modes.Count * 2;
            return offset;
        }

        /// <summary>
        /// Registers a new WallMode, and initializes it with an index. Returns the registered object.
        /// </summary>
        public static WallMode Register(WallMode mode)
        {
            // Index equals the number of modes already registered, so it is unique and zero-based;
            // masks applied before a later Register will not contain that mode.
            mode.index = WallMode.Modes.Count;
            WallMode.PrivateModes.Add(mode);
            return mode;
        }

        /// <summary>
        /// Applies masks from all registered wall modes to the given texture, and returns it as a <see cref="UniformTextureAtlas"/>, containing a texture for each possible wall mask<br/>
        /// Note that this also doubles the regions of the texture, to account for the wall being "down" from the camera's view. When accessing regions of the texture,
        /// the indices should be offset so that the first from 0 to (WallModes.Modes.Count-1) regions are the "up" textures,
        /// and the ones from WallModes.Modes.Count to 2* (WallModes.Modes.Count-1) are the "down" textures
        /// </summary>
        /// <param name="wallpapers">The wallpaper texture to apply the masks to</param>
        /// <param name="regionAmountX">The amount of regions in the x axis of the wallpaper, such that the width of the wallpaper is divisible by this number</param>
        /// <param name="regionAmountY">The amount of regions in the y axis of the wallpaper, such that the height of the wallpaper is divisible by this number</param>
        /// <param name="packer">A (optional) <see cref="RuntimeTexturePacker"/> that the resulting <see cref="UniformTextureAtlas"/> should be packed into where applying masks is finished</param>
        /// <param name="result">The (optional) callback object that is called when applying masks AND packing is finished. Should only be specified if a packer is given</param>
        public static UniformTextureAtlas ApplyMasks(Texture2D wallpapers, int regionAmountX, int regionAmountY, RuntimeTexturePacker packer = null, System.Action<Dictionary<Point, TextureRegion>> result = null)
        {
            Stopwatch watch = Stopwatch.StartNew();
            using var origData = wallpapers.GetTextureData();
            using var downMaskData = WallMode.DefaultMaskTexture.Texture.GetTextureData();
            Texture2D tex = new Texture2D(GameImpl.Instance.GraphicsDevice, wallpapers.Width * 2 * WallMode.Modes.Count, wallpapers.Height);
            using (var tempData = tex.GetTextureData())
            {
                foreach (var mode in WallMode.Modes)
                {
                    using var maskData = mode.MaskTexture.Texture.GetTextureData();
                    // Region size comes from integer division, so a texture size not divisible by
                    // the region counts drops the leftover pixels.
                    var texRegionWidth = wallpapers.Width / regionAmountX;
                    var texRegionHeight = wallpapers.Height / regionAmountY;
                    var texRegionSize = new Point(texRegionWidth, texRegionHeight);
                    for (var x = 0; x < regionAmountX; x++)
                    {
                        for (var y = 0; y < regionAmountY; y++)
                        {
                            var originalPos = new Point(x, y);
                            // Up copies for source column x start at 2 * Count * x; down copies
                            // follow Count columns later.
                            var destPosUp = new Point(2 * WallMode.Modes.Count * x + mode.index, y);
                            WallMode.MaskWallpaper(origData, maskData, tempData, originalPos, mode.MaskPosition, destPosUp, texRegionSize);

                            var destPosDown = new Point(2 * WallMode.Modes.Count * x + WallMode.Modes.Count + mode.index, y);
                            // mask the down mask with the wall's mask to remove unwanted pixels
                            WallMode.MaskWallpaper(maskData, downMaskData, tempData, mode.MaskPosition, WallMode.DownMask, destPosDown, texRegionSize);
                            // then mask the wallpaper with the masked down-mask
                            WallMode.MaskWallpaper(origData, tempData, tempData, originalPos, destPosDown, destPosDown, texRegionSize);
                        }
                    }
                }
            }

            // The texture is owned here and released only when the graphics device is disposed.
            tex.GraphicsDevice.Disposing += (_, _) =>
            {
                tex.Dispose();
            };

            watch.Stop();

            ProgramConfig.Logger.Trace($"Applying masks for texture {wallpapers.Name} took {watch.Elapsed.TotalMilliseconds}ms for {WallMode.Modes.Count * regionAmountX * regionAmountY} masked regions, size went from {wallpapers.Width} to {tex.Width}");

            // The atlas is declared with twice as many columns as were written, matching the
            // doubled column math in OffsetTextureRegion.
            UniformTextureAtlas newTexture = new UniformTextureAtlas(tex, 2 * regionAmountX * 2 * WallMode.Modes.Count, regionAmountY);
            packer?.Add(newTexture, result);
            return newTexture;
        }

        private static void MaskWallpaper(TextureExtensions.TextureData original, TextureExtensions.TextureData mask, TextureExtensions.TextureData dest, Point originalPos, Point maskPos, Point destPos, Point size)
        {
            for (var x = 0; x < size.X; x++)
            {
                for (var y = 0; y < size.Y; y++)
                {
                    var pos = new Point(x, y);
                    var m = mask[maskPos * size + pos];
                    // Any nonzero mask alpha copies the source pixel unchanged; zero alpha writes
                    // transparent.
                    dest[destPos * size + pos] = m.A > 0 ? original[originalPos * size + pos] : Color.Transparent;
                }
            }
        }
    }
}
