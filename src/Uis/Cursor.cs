/*
 * Turns regions of the cursor texture atlas into hardware mouse cursors scaled by the user's
 * cursor scale, and switches the active one on request. One cursor and its texture are kept per
 * CursorType. InitializeCursors must run before SetCursor, because SetCursor indexes the
 * dictionary directly. It rebuilds every cursor only when the scale has changed and then reapplies
 * the current type. Gamepad cursors are drawn from the same atlas as sprites instead.
 */
using DynamicEnums;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MLEM.Extensions;
using MLEM.Textures;
using System.Collections.Generic;
using TinyLife.Utilities;

namespace TinyLife.Uis;

internal static class Cursor {

    private static readonly Dictionary<CursorType, (MouseCursor cursor, Texture2D texture)> Cursors = new();
    
    private static TextureExtensions.TextureData cursorTextureData;
    private static CursorType currentCursor = CursorType.None;
    
    private static float lastScale;

    internal static void SetCursor(CursorType type, bool force = false) {
        if (type != currentCursor || force) {
            // Throws KeyNotFoundException if InitializeCursors has not yet built this type.
            Mouse.SetCursor(Cursors[type].cursor);
            currentCursor = type;
        }
    }

    internal static void DrawGamepadCursor(SpriteBatch batch, Vector2 position) {
        batch.Begin(samplerState: SamplerState.PointClamp);
        // The gamepad version of each cursor sits 32 regions after the mouse version in the atlas.
        var region = TextureHandler.CursorTexture[(int)currentCursor + 32];
        region.Draw(batch, position, Color.White, origin: new Vector2(region.Width / 2, region.Height), scale: 3f * Options.Instance.CursorScale);
        batch.End();
    }

    internal static void InitializeCursors() {
        var scale = 2 * Options.Instance.CursorScale;
        
        // Exact float comparison against a field that starts at 0, so the first call builds
        // cursors unless the scale is 0.
        if (lastScale == scale)
            return;

        lastScale = scale;
        // The atlas pixel data is read once and reused by every later rescale.
        cursorTextureData ??= TextureHandler.CursorTexture.Texture.GetTextureData();
        
        foreach (var type in EnumHelper.GetValues<CursorType>()) {
            var region = TextureHandler.CursorTexture[(int)type];

            var texture = new Texture2D(GameImpl.Instance.GraphicsDevice, (int)(region.Width * scale), (int)(region.Height * scale));

            using (var data = texture.GetTextureData()) {
                for (var i = 0; i < texture.Width; i++) {
                    for (var j = 0; j < texture.Height; j++) {
                        // Nearest-neighbour upscaling: at scale 2, destination column 3 reads
                        // source column U + 1.
                        data[i, j] = cursorTextureData[(int)(region.U + (i / scale)), (int)(region.V + (j / scale))];
                    }
                }
            }

            // The previous cursor and texture are disposed only after the replacement texture is
            // filled.
            if (Cursors.TryGetValue(type, out var val)) {
                val.cursor.Dispose();
                val.texture.Dispose();
            }
            
            var cursor = MouseCursor.FromTexture2D(texture, 0, 0);
            Cursors[type] = (cursor, texture);
        }

        // Forced because the type is unchanged while the cursor the OS holds was just disposed.
        SetCursor(currentCursor, true);
    }

    internal static void DisposeAll() {
        foreach (var (cursor, texture) in Cursors.Values) {
            cursor?.Dispose();
            texture?.Dispose();
        }

        Cursors.Clear();
    }
}
