/*
 * Keeps a registry of opening types, such as windows and doors, and draws their sprites. The
 * static constructor registers the built-in types under unique names in PrivateTypes. Types
 * exposes that dictionary read-only, and the JSON converter attribute names it as its source. Each
 * type pairs a texture region, a wall mode, a price and one color scheme per sprite layer.
 * Construct uses the type's factory when it has one and a plain Opening otherwise. Draw picks the
 * source rectangle from the region, orientation and texture offset and draws one layer per color
 * scheme; DrawUi centers a horizontal preview inside a UI element.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MLEM.Data;
using MLEM.Data.Json;
using MLEM.Textures;
using MLEM.Ui.Elements;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Newtonsoft.Json;
using TinyLife.Objects;
using TinyLife.Utilities;

namespace TinyLife.World;

/// <summary>
/// Type of an <see cref="Opening"/>, providing information about things like on which wall mode it can be placed.
/// Types can be registered in the static constructor, along with an optional <see cref="OpeningType.Construct"/> function to provide a custom <see cref="Opening"/> class.
/// </summary>
[JsonConverter(typeof(StaticJsonConverter<OpeningType>), typeof(OpeningType), nameof(OpeningType.PrivateTypes))]
public class OpeningType {

    /// <summary>
    /// Keyed by type name. Register uses Dictionary.Add, which throws ArgumentException when a name
    /// is already taken.
    /// </summary>
    private static readonly Dictionary<string, OpeningType> PrivateTypes = new();
    /// <summary>
    /// Wraps PrivateTypes without copying it, so types registered later also appear here.
    /// </summary>
    public static readonly ReadOnlyDictionary<string, OpeningType> Types = new(PrivateTypes);

    /// <summary>The name of this opening type. Must be unique</summary>
    public readonly string Name;
    /// <summary>The wall mode on which this opening can be placed</summary>
    public readonly WallMode WallMode;
    /// <summary>The price for this opening type. If it's &lt;= 0, only allowed for admins</summary>
    public readonly int Price;
    /// <summary>The colors this opening type has</summary>
    public readonly ColorScheme[] Colors;
    /// <summary>The icon region to use</summary>
    public readonly TextureRegion? Icon;

    /// <summary>
    /// Top-left cell and size of one layer of the sprite. The layers for each color scheme sit side
    /// by side to the right of it.
    /// </summary>
    private readonly TextureRegion textureRegion;

    /// <summary>The function for constructing an opening with this type</summary>
    private readonly Func<OpeningType, int[], WallLike, Opening>? construct;

    /// <summary>
    /// The window types pass no factory, so Construct returns a plain Opening that cannot be walked
    /// through. SmallArch builds a Door that is always passable, and the other door types build
    /// swinging or staff-only doors. StaffOnlyDoor has two color schemes and is therefore drawn in
    /// two layers.
    /// </summary>
    static OpeningType() {
        Register(new OpeningType("SmallWoodWindow", TextureHandler.OpeningTexture[0, 0], WallMode.SmallWindow, 650, ColorScheme.DyedWood));
        Register(new OpeningType("LargeWoodWindow", TextureHandler.OpeningTexture[4, 0], WallMode.LongWindow, 850, ColorScheme.DyedWood));
        Register(new OpeningType("LargeGlassBlockWindow", TextureHandler.OpeningTexture[12, 0], WallMode.LongWindow, 900, ColorScheme.Grays));
        Register(new OpeningType("RadiusGlassBlockWindow", TextureHandler.OpeningTexture[14, 0], WallMode.LongWindow, 900, ColorScheme.Grays));
        Register(new OpeningType("NarrowTopWindow", TextureHandler.OpeningTexture[6, 1], WallMode.NarrowWideTop, 450, ColorScheme.Grays));
        Register(new OpeningType("NarrowTopRadiusWindow", TextureHandler.OpeningTexture[8, 1], WallMode.NarrowWideTop, 450, ColorScheme.Grays));
        Register(new OpeningType("NarrowFancyWindow", TextureHandler.OpeningTexture[10, 1], WallMode.NarrowLong, 700, ColorScheme.Bricks));
        Register(new OpeningType("NarrowModernWindow", TextureHandler.OpeningTexture[12, 1], WallMode.NarrowLong, 650, ColorScheme.Grays));
        Register(new OpeningType("BigGlassWindow", TextureHandler.OpeningTexture[12, 2], WallMode.FullSizeWindow, 800, ColorScheme.Grays));
        Register(new OpeningType("FullSizeGlassWindow", TextureHandler.OpeningTexture[14, 2], WallMode.OutlineOnly, 950, ColorScheme.Grays));

        Register(new OpeningType("SmallArch", TextureHandler.OpeningTexture[2, 0], WallMode.Door, 900, ColorScheme.DyedWood, (t, c, _) => new Door(t, c)));
        Register(new OpeningType("SmallWoodDoor", TextureHandler.OpeningTexture[6, 0], WallMode.Door, 950, ColorScheme.DyedWood, (t, c, _) => new SwingingDoor(t, c)));
        Register(new OpeningType("SmallFrontDoor", TextureHandler.OpeningTexture[0, 1], WallMode.Door, 1200, ColorScheme.DyedWood, (t, c, _) => new SwingingDoor(t, c)));
        Register(new OpeningType("StaffOnlyDoor", TextureHandler.OpeningTexture[0, 2], WallMode.Door, 1500, new[] {ColorScheme.DyedWood, ColorScheme.White}, (t, c, _) => new StaffOnlyDoor(t, c)));
        Register(new OpeningType("BigGlassDoor", TextureHandler.OpeningTexture[0, 3], WallMode.FullSizeWindow, 1600, ColorScheme.Grays, (t, c, _) => new SwingingDoor(t, c)));
        Register(new OpeningType("FullSizeGlassDoor", TextureHandler.OpeningTexture[6, 3], WallMode.OutlineOnly, 1900, ColorScheme.Grays, (t, c, _) => new SwingingDoor(t, c)));
    }

    /// <summary>
    /// Wraps the single color scheme in a one-element array.
    /// </summary>
    public OpeningType(
        string name, TextureRegion textureRegion, WallMode wallMode, int price, ColorScheme color, Func<OpeningType, int[], WallLike, Opening>? construct = null, TextureRegion? icon = null
    ) : this(name, textureRegion, wallMode, price, new[] {color}, construct, icon) { }

    public OpeningType(
        string name, TextureRegion textureRegion, WallMode wallMode, int price, ColorScheme[] colors, Func<OpeningType, int[], WallLike, Opening>? construct = null, TextureRegion? icon = null
    ) {
        this.Name = name;
        this.textureRegion = textureRegion;
        this.Colors = colors;
        this.Icon = icon;
        this.WallMode = wallMode;
        this.Price = price;
        this.construct = construct;
    }

    /// <summary>Draws this opening type</summary>
    public void Draw(GameTime time, SpriteBatch batch, Map map, Point pos1, Point pos2, int floor, Vector2 drawPos, bool vertical, float scale, int[] colors, Color? overrideColor = null, float depthOffset = 0F, Point textureOffset = default) {
        // textureOffset is multiplied by the region size and by (Colors.Length, 0), so its Y part
        // is dropped and X moves by whole blocks of layers. A 32-pixel-wide region with two
        // schemes and offset (2, 0) starts 128 pixels to the right.
        var startPos = new Point(this.textureRegion.U, this.textureRegion.V) + textureOffset * this.textureRegion.Size * new Point(this.Colors.Length, 0);

        if (!vertical) {
            // Horizontal sprites sit right after the vertical block, one layer width per scheme
            // further along. They are also drawn half a tile further right.
            startPos.X += this.textureRegion.Width * this.Colors.Length;
            drawPos.X += Tile.Width / 2 * scale;
        }

        // Lifts the sprite two tile heights so it lines up with the wall height.
        drawPos.Y -= Tile.Height * 2 * scale;

        for (var i = 0; i < this.Colors.Length; i++) {
            // overrideColor replaces every layer's color. Otherwise colors[i] selects an entry of
            // the i-th scheme, so colors needs at least one index per scheme.
            var color = overrideColor ?? this.Colors[i][colors[i]];
            var text = new Rectangle(startPos + new Point(this.textureRegion.Width * i, 0), this.textureRegion.Size);

            // Depth comes from the wall between pos1 and pos2, offset by 0.1 plus depthOffset.
            // SwingingDoor uses the offset to layer its open door leaves.
            batch.Draw(this.textureRegion.Texture, drawPos, text, color, 0, Vector2.Zero, scale, SpriteEffects.None, WallLike.GetDepth(map, pos1, pos2, floor, 0.1F + depthOffset));
        }
    }

    /// <summary>Draws an ui preview of this opening type</summary>
    public void DrawUi(Element e, SpriteBatch batch, GameTime time, Map map, int[] colors, float drawScale) {
        // Centers a tile-sized box inside the element, then shifts it by a quarter tile left and
        // one tile down. The preview is drawn as a horizontal wall between (0, 0) and (1, 0) on
        // floor 0.
        var scale = e.Scale * drawScale;
        var pos = e.DisplayArea.Location + (e.DisplayArea.Size - new Vector2(Tile.Width, Tile.Height) * scale) / 2;
        pos += new Vector2(-Tile.Width / 4, Tile.Height) * scale;
        this.Draw(time, batch, map, new(0, 0), new(1, 0), 0, pos, false, scale, colors, null);
    }

    /// <summary>Constructs an <see cref="Opening"/> of this type</summary>
    public Opening Construct(int[] colors, WallLike? wall = null) => this.construct?.Invoke(this, colors, wall) ?? new Opening(this, colors);

    /// <summary>Registers a new opening type</summary>
    public static OpeningType Register(OpeningType type) {
        // The name is passed to SaveHandler.EnsureModdedName before it is stored.
        SaveHandler.EnsureModdedName(type.Name);
        PrivateTypes.Add(type.Name, type);
        return type;
    }
}
