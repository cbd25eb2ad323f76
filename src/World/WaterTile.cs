/*
 * Draws a water tile: with a map, it first adds two border passes, then the tile's variation
 * texture tinted by the first chosen scheme color. A SpriteBatch gets an animated frame, while a
 * StaticSpriteBatch gets the unanimated base texture and the item is passed back through the
 * collection. Neighbours connect when they hold this same tile or lie outside the map.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Extensions;
using MLEM.Graphics;
using MLEM.Misc;
using MLEM.Textures;
using TinyLife.Utilities;

namespace TinyLife.World;

public class WaterTile : AutoTile {
    
    protected WaterTile(string baseName, string name, int price, Dictionary<Point, TextureRegion> textures, Dictionary<Direction2, Point[]> regions, ColorScheme[] colorSchemes, int[] colors, bool canBuy, float pathCostModifier, Category categories, TextureRegion icon, int[] defaultColors, Func<Point, float> regionWeights) : base(baseName, name, price, textures, regions, colorSchemes, colors, canBuy, pathCostModifier, categories, icon, defaultColors, regionWeights) {
    }

    public override bool Draw(GameTime time, object batch, Map? map, Point pos, int floor, Vector2 drawPos, float scale, float depthOffset, ICollection<StaticSpriteBatch.Item>? items, bool hasStaticContext) {

        // Borders need a map and are skipped in a static context unless the batch itself is a
        // StaticSpriteBatch.
        if (map != null && (!hasStaticContext || batch is StaticSpriteBatch)) {
            this.DrawBorder(batch, map, pos, floor, drawPos, scale, 0.01F, items, (i => TextureHandler.AutoTileTexture[new Point(i, 0)], Color.White));
            this.DrawBorder(batch, map, pos, floor, drawPos, scale, 0.02F, items, null);
        }
        
        float depth = GetDepth(map, pos.ToVector2(), floor, depthOffset, true);
        
        Point texture = this.GetVariationTexture(Options.Instance.CameraRotation, pos);
        if (batch is SpriteBatch spriteBatch) {
            // Two frames per minute of map time, cycling through four; for example 1.6 minutes
            // gives 3.2, so frame 3, and a null map gives frame 0.
            int animationFrame = (int) ((map?.Time ?? TimeSpan.Zero).TotalMinutes * 2) % 4;
            // The animation frames sit in a row to the right of the variation's texture point.
            TextureRegion r = this.Textures[texture + new Point(animationFrame, 0)];
            spriteBatch.Draw(r, drawPos, this.ColorSchemes[0][this.Colors[0]], 0, Vector2.Zero, scale, SpriteEffects.None, depth);
            return true;
        }

        // Any batch that is not a SpriteBatch must be a StaticSpriteBatch, or this cast throws.
        StaticSpriteBatch.Item item = ((StaticSpriteBatch)batch).Add(this.Textures[texture], drawPos, this.ColorSchemes[0][this.Colors[0]], 0, Vector2.Zero, scale, SpriteEffects.None, depth);
        
        if (items != null) {
            items.Add(item);
        }

        return false;
    }

    protected override bool ConnectsToTile(Map map, Point pos, int floor, int x, int y) {
	    Point at = pos + GetVisualOffset(Options.Instance.CameraRotation, x, y);
	    // Positions outside the map count as connected, and inside it only this exact tile
	    // instance connects.
	    return !map.IsInBounds(at) || map.GetTile(at, floor) == this;
    }
}
