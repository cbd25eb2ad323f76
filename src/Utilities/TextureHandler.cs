/*
 * Loads the game's textures and packs them into one shared texture. AddGameTextures reads each
 * texture through LoadGameTexture, including clothes layers listed in a JSON file, furniture named
 * in a manifest and furniture supplied by loaded mods, and queues it on TexturePacker. Each queued
 * texture has a callback that fills one of the static properties or collections. Those stay null
 * or empty until Pack packs the queued textures, so AddGameTextures has to run before Pack.
 */
using System;
using System.Collections.Generic;
using MLEM.Data;
using MLEM.Misc;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Textures;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TinyLife.Mods;
using TinyLife.Objects;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Utilities;

public static class TextureHandler
{
    /// <summary>
    /// Both parameters are passed by ref, so a handler can change the content manager and the asset
    /// name used for the load that follows.
    /// </summary>
    public delegate void LoadGameTextureDelegate(ref ContentManager content, ref string name);

    public static event LoadGameTextureDelegate OnLoadGameTexture;

    public static readonly RuntimeTexturePacker TexturePacker = new(2048, true, false, false, true);

    /// <summary>
    /// Assigned by the callback passed to WallMode.ApplyMasks in AddGameTextures, from the
    /// wallpaper texture split into 12 by 5 cells.
    /// </summary>
    public static Dictionary<Point, TextureRegion> WallpaperTextures { get; private set; } = null;

    public static Dictionary<Point, TextureRegion> FenceTextures { get; private set; } = null;

    /// <summary>
    /// The main UI texture atlas.
    /// <br/>
    /// Consists of 32x16 8x8 resolution tiles in total.
    /// </summary>
    public static AtlasRegions UiTexture { get; private set; } = null;

    /// <summary>
    /// The texture atlas of cursors.
    /// <br/>
    /// Consists of 8x8 tiles in total.
    /// </summary>
    public static UniformTextureAtlas CursorTexture { get; private set; } = null;
    public static UniformTextureAtlas OpeningTexture { get; private set; } = null;
    public static Dictionary<Point, TextureRegion> RoofTexture { get; private set; } = null;
    public static AtlasRegions TileTexture { get; private set; } = null;
    public static AtlasRegions AutoTileTexture { get; private set; } = null;
    public static Dictionary<Point, TextureRegion> WaterTexture { get; private set; } = null;
    public static DataTextureAtlas VehicleTexture { get; private set; } = null;
    public static UniformTextureAtlas LightTexture { get; private set; } = null;
    public static UniformTextureAtlas ParticleTexture { get; private set; } = null;
    public static AtlasRegions EmoteTexture { get; private set; } = null;
    public static Dictionary<Point, TextureRegion> StairsTextures { get; private set; } = null;

    public static readonly List<DataTextureAtlas> FurnitureTextures = new();
    /// <summary>
    /// Keyed by age group and clothes layer. Entries are added with Dictionary.Add, so two JSON
    /// entries that parse to the same pair make the add throw.
    /// </summary>
    public static readonly Dictionary<(AgeGroup Group, ClothesLayer Layer), Dictionary<Point, TextureRegion>> ClothesTextures = new();

    public delegate void GameTextureLoadedDelegate(ref Texture2D texture);

    public static event GameTextureLoadedDelegate OnGameTextureLoaded;

    internal static void AddGameTextures()
    {
        WallMode.ApplyMasks(LoadGameTexture("Textures/Wallpapers"), 12, 5, TexturePacker, r => WallpaperTextures = r);

        // The JSON maps an age group name to a set of layers and their cell counts. A name that
        // does not parse as an AgeGroup is skipped without an error.
        foreach (var (s, dict) in GameImpl.Instance.Content.LoadJson<Dictionary<string, Dictionary<ClothesLayer, int[]>>>("Textures/Person/PersonLayers"))
        {
            if (Enum.TryParse(s, out AgeGroup ageGroup))
            {
                foreach (var (layer, c) in dict)
                {
                    // The path is built from the parsed enum names, so it follows the enum
                    // spelling and not the spelling used in the JSON.
                    var path = $"Textures/Person/{ageGroup}/{layer}";
                    // Columns are the first count times four and rows are the second count. For
                    // example, [3, 2] gives a 12 by 2 atlas.
                    TexturePacker.Add(new UniformTextureAtlas(LoadGameTexture(path), c[0] * 4, c[1]),
                        (r) => ClothesTextures.Add((ageGroup, layer), r), 1, true, false);
                }
            }
        }

        // The UI texture is split into 32 by 16 cells, and the packed regions are wrapped in
        // AtlasRegions.
        TexturePacker.Add(new UniformTextureAtlas(LoadGameTexture("Textures/Ui"), 32, 16), (r) => UiTexture = new(r),
            1, true, true);
        // Cursors and openings are queued as whole textures and only cut into uniform cells once
        // their packed region arrives.
        TexturePacker.Add(LoadGameTexture("Textures/Cursors"),
            r => CursorTexture = new UniformTextureAtlas(r, 8, 8), 0, false);

        TexturePacker.Add(LoadGameTexture("Textures/Openings"),
            r => OpeningTexture = new UniformTextureAtlas(r, 16, 5), 0, false);

        TexturePacker.Add(new UniformTextureAtlas(LoadGameTexture("Textures/Roofs"), 8, 8), r => RoofTexture = r, 1, true, true);
        TexturePacker.Add(new UniformTextureAtlas(LoadGameTexture("Textures/Tiles"), 16, 8), r => TileTexture = new(r), 1, true, true);
        TexturePacker.Add(new UniformTextureAtlas(LoadGameTexture("Textures/AutoTiles"), 16, 8), r => AutoTileTexture = new(r), 1, true, true);
        TexturePacker.Add(new UniformTextureAtlas(LoadGameTexture("Textures/Water"), 4, 1), r => WaterTexture = r, 1, true, true);
        // The vehicle atlas data is read from "Textures/Vehicles.atlas" and applied to the packed
        // region instead of to the source texture.
        TexturePacker.Add(LoadGameTexture("Textures/Vehicles"), r => VehicleTexture = DataTextureAtlas.LoadAtlasData(r, GameImpl.Instance.Content, "Textures/Vehicles.atlas"), 0, false);
        TexturePacker.Add(LoadGameTexture("Textures/Lights"), r => LightTexture = new UniformTextureAtlas(r, 2, 2), 0, false);
        TexturePacker.Add(LoadGameTexture("Textures/Particles"), r => ParticleTexture = new UniformTextureAtlas(r, 8, 8), 0, false);
        TexturePacker.Add(new UniformTextureAtlas(LoadGameTexture("Textures/Emotes"), 8, 8), r => EmoteTexture = new(r), 1, true, true);
        TexturePacker.Add(new UniformTextureAtlas(LoadGameTexture("Textures/Stairs"), 4, 4), r => StairsTextures = r, 0, false, true);
        TexturePacker.Add(new UniformTextureAtlas(LoadGameTexture("Textures/Fences"), 12, 5), r => FenceTextures = r, 1, true, true);

        var furnitureManifest = "Textures/Furniture/FurnitureTextures";
        // Each manifest entry loads a texture and an atlas file of the same name with ".atlas"
        // appended.
        foreach (var tex in GameImpl.Instance.Content.LoadJson<string[]>(furnitureManifest))
        {
            TexturePacker.Add(LoadGameTexture("Textures/Furniture/" + tex),
                r => FurnitureTextures.Add(DataTextureAtlas.LoadAtlasData(r, GameImpl.Instance.Content, "Textures/Furniture/" + tex + ".atlas")),
                0, false);
        }

        foreach (var info in ModLoader.LoadedMods.Values)
        {
            foreach (var path in info.Mod.GetCustomFurnitureTextures(info))
            {
                // Mod textures are loaded through the mod's own content manager and not through
                // LoadGameTexture, so the two load events are not raised for them.
                TexturePacker.Add(info.Content.Load<Texture2D>(path), r => FurnitureTextures.Add(DataTextureAtlas.LoadAtlasData(r, info.Content, path + ".atlas")), 0, false);
            }
        }
    }

    internal static void Pack(GraphicsDevice device)
    {
        TexturePacker.Pack(device);
        // Ties disposal of the packer to disposal of the graphics device.
        device.Disposing += (_, _) => TexturePacker.Dispose();
        ProgramConfig.Logger.Info($"Texture packing took {TexturePacker.LastCalculationTime.TotalMilliseconds}ms calc, {TexturePacker.LastPackTime.TotalMilliseconds}ms pack, {TexturePacker.LastTotalTime.TotalMilliseconds}ms total for {TexturePacker.PackedTextures} regions, {TexturePacker.PackedTexture.Width}x{TexturePacker.PackedTexture.Height} pixels total");
    }

    internal static Texture2D LoadGameTexture(string name)
    {
        var content = GameImpl.Instance.Content;
        // With no subscribers, the game's content manager and the name as given are used
        // unchanged.
        OnLoadGameTexture?.Invoke(ref content, ref name);
        var tex = content.Load<Texture2D>(name);
        // A handler can replace the loaded texture, and the replacement is what gets returned.
        OnGameTextureLoaded?.Invoke(ref tex);
        return tex;
    }
}
