/*
 * Static helpers for the map: the render states and effects used when drawing, listing of built-in
 * and custom map templates, the phased loading of a save's maps, tile depth helpers, and the
 * walkability predicates behind pathfinding. AddCurrentMaps runs its work in a fixed order. It
 * loads every template, places each map from the save or from its template, validates all maps,
 * refreshes saved maps whose template version changed, and only then updates external people.
 * GetCanWalkBetween builds its answer from one or more GetCanCross predicates, depending on
 * whether a move is straight or diagonal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Data;
using MLEM.Data.Json;
using MLEM.Extensions;
using MLEM.Formatting;
using MLEM.Maths;
using MLEM.Misc;
using MLEM.Ui;
using MLEM.Ui.Style;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using TinyLife.Actions;
using TinyLife.Objects;
using TinyLife.Utilities;
using MapObject = TinyLife.Objects.MapObject;

namespace TinyLife.World
{
    /// <summary>
    /// The core world class that contains all objects, people, tiles, and more.
    /// </summary>
    public partial class Map : JsonTypeSafeGenericDataHolder
    {
        internal static readonly Effect AlphaTest = GameImpl.LoadContent<Effect>("Effects/AlphaTest");

        /// <summary>
        /// Passes the depth test when the incoming depth is greater than or equal to the stored
        /// one, and writes 1 into the stencil buffer wherever a pixel is drawn.
        /// </summary>
        internal static readonly DepthStencilState DepthStencilState = new DepthStencilState
        {
            DepthBufferFunction = CompareFunction.GreaterEqual,
            StencilEnable = true,
            StencilPass = StencilOperation.Replace,
            ReferenceStencil = 1
        };

        private static readonly Effect OutlineEffect = GameImpl.LoadContent<Effect>("Effects/Outline");
        private static readonly Effect NoTextureColors = GameImpl.LoadContent<Effect>("Effects/NoTextureColors");

        /// <summary>
        /// Pairs with DepthStencilState: it draws only where the stencil holds 1 and resets those
        /// pixels to 0. Each marked pixel therefore takes at most one draw under this state, and
        /// depth is ignored.
        /// </summary>
        private static readonly DepthStencilState DepthStencilResponse = new DepthStencilState
        {
            DepthBufferEnable = false,
            StencilEnable = true,
            StencilFunction = CompareFunction.Equal,
            StencilPass = StencilOperation.Zero,
            ReferenceStencil = 1
        };

        /// <summary>
        /// Color result is destination minus source times source color, so lights darken what is
        /// under them. For example, a source of 0.5 over a destination of 1 gives 1 - 0.25 = 0.75.
        /// Alpha keeps the default Add function: source alpha squared plus destination alpha.
        /// </summary>
        private static readonly BlendState LightBlend = new BlendState
        {
            ColorBlendFunction = BlendFunction.ReverseSubtract,
            ColorSourceBlend = Blend.SourceColor,
            ColorDestinationBlend = Blend.One,
            AlphaSourceBlend = Blend.SourceAlpha,
            AlphaDestinationBlend = Blend.One
        };

        /// <summary>
        /// Cache of custom map preview textures keyed by bare file name. Files with the same name
        /// in different subfolders therefore share one entry.
        /// </summary>
        private static readonly Dictionary<string, Texture2D> CustomMapTextures = new Dictionary<string, Texture2D>();

        /// <summary>
        /// Lazy iterator that yields the built-in maps listed in the Maps/Maps JSON before any
        /// custom map, and flags custom ones with isCustom. Custom files are read only as the
        /// caller enumerates.
        /// </summary>
        internal static IEnumerable<(string file, string description, Texture2D texture, bool isCustom)> GetStaticMaps()
        {
            foreach (var v in GameImpl.Instance.Content.LoadJson<string[]>("Maps/Maps"))
            {
                var description = Localization.Get(LnCategory.Names, v + "Description");
                var texture = GameImpl.LoadContent<Texture2D>("Maps/" + v);
                yield return (v, description, texture, false);
            }

            var graphics = GameImpl.Instance.GraphicsDevice;
            // Searches subfolders too. A .json map needs a sibling .txt description and .png
            // image, and a .zip needs entries named after the archive. Other extensions are
            // skipped.
            foreach (var file in GetCustomMapsFolder().GetFiles("*", SearchOption.AllDirectories))
            {
                var tex = CustomMapTextures.GetValueOrDefault(file.Name);
                string desc;
                try
                {
                    var ext = Path.GetExtension(file.Name);
                    if (ext == ".json")
                    {
                        var infoFile = Path.ChangeExtension(file.FullName, "txt");
                        var texFile = Path.ChangeExtension(file.FullName, "png");
                        if (!File.Exists(infoFile) || !File.Exists(texFile))
                            continue;

                        desc = File.ReadAllText(infoFile);

                        // The image is decoded only on a cache miss, but the description is reread
                        // on every enumeration.
                        if (tex is null)
                        {
                            using var str = File.OpenRead(texFile);
                            tex = Texture2D.FromStream(graphics, str);
                        }
                    }
                    else if (ext == ".zip")
                    {
                        using var zip = new ZipArchive(file.OpenRead());
                        var name = Path.GetFileNameWithoutExtension(file.Name);
                        // A missing entry throws inside the try, so the archive is logged,
                        // reported once as a notification and skipped instead of ending the
                        // enumeration.
                        var infoEntry = zip.GetEntry(name + ".txt") ?? throw new NullReferenceException($"Archive {file} doesn't contain description");
                        var texEntry = zip.GetEntry(name + ".png") ?? throw new NullReferenceException($"Archive {file} doesn't contain image");
                        using var rd = new StreamReader(infoEntry.Open());
                        desc = rd.ReadToEnd();
                        if (tex is null)
                        {
                            using var str = texEntry.Open();
                            tex = Texture2D.FromStream(graphics, str);
                        }
                    }
                    else
                    {
                        continue;
                    }
                }
                catch (Exception ex)
                {
                    ProgramConfig.Logger.Warn($"There was an error loading static map info {file}", ex);
                    SaveHandler.AddErrorNotification("StaticMapLoadInfoException");
                    continue;
                }

                // The dispose handler is attached only when the texture first enters the cache, so
                // each cached texture is disposed once when the graphics device goes away.
                if (CustomMapTextures.TryAdd(file.Name, tex))
                {
                    graphics.Disposing += (_, _) =>
                    {
                        tex.Dispose();
                    };
                }

                yield return (file.FullName, desc, tex, true);
            }
        }

        internal static DirectoryInfo GetCustomMapsFolder()
            => SaveHandler.GetGameDir().CreateSubdirectory("Custom Maps");

        /// <summary>
        /// Integer division groups tiles into 8x8 sections; for example, tile (17, 5) lies in
        /// section (2, 0).
        /// </summary>
        internal static Point GetSectionPos(Point pos) => new Point(pos.X / 8, pos.Y / 8);

        /// <summary>
        /// Each phase finishes for every map before the next begins, because validation can look up
        /// other maps through currentMaps.
        /// </summary>
        internal static void AddCurrentMaps(Dictionary<string, Map> currentMaps, ICollection<PerSaveOptions.MapInfo> mapsToAdd, IDictionary<string, Map> loadedFromSave, Action<GameImpl.MapLoadState> setMapLoadState, Action<string> setState, Action<float> setProgress)
        {
            setMapLoadState(GameImpl.MapLoadState.LoadingStaticMap);
            // Every requested template is loaded, even for maps that come from the save, because
            // the update phase compares against it. Templates that load as null are dropped here.
            var static_maps = mapsToAdd.Select(m => (m.Name, map: LoadStaticMap(m)))
                .Where(m => m.map != null)
                .ToDictionary(m => m.Name, m => m.map);

            setMapLoadState(GameImpl.MapLoadState.PopulatingMaps);
            foreach (var m in mapsToAdd)
            {
                // A map present in the save always wins over its template.
                if (loadedFromSave != null && loadedFromSave.TryGetValue(m.Name, out var loadedMap))
                {
                    currentMaps.Add(m.Name, loadedMap);
                    loadedMap.ValidateEarly(m, currentMaps, setState, setProgress);
                }
                else
                {
                    // With no saved copy and no template there is nothing to play on, so loading
                    // stops here.
                    if (!static_maps.TryGetValue(m.Name, out var map))
                        throw new NullReferenceException("Cannot start game with missing map template " + m.Name);

                    currentMaps.Add(m.Name, map);
                    map.ValidateEarly(m, currentMaps, setState, setProgress);
                }
            }

            setMapLoadState(GameImpl.MapLoadState.ValidatingMap);
            foreach (var m in mapsToAdd)
            {
                var map = currentMaps[m.Name];
                // True whenever the map did not come from the save, including when loadedFromSave
                // is null.
                var fromStatic = loadedFromSave?.ContainsKey(m.Name) != true;
                map.Validate(fromStatic, setState, setProgress);
                map.PostValidate(setState, setProgress);
            }

            setMapLoadState(GameImpl.MapLoadState.UpdatingMap);
            foreach (var m in mapsToAdd)
            {
                // Only saved maps that still have a template are checked. If the template's
                // StaticVersion differs, the template is prepared on its own and its changes are
                // merged into the saved map.
                if (loadedFromSave != null
                    && loadedFromSave.ContainsKey(m.Name)
                    && static_maps.TryGetValue(m.Name, out var staticMap))
                {
                    var saved = currentMaps[m.Name];
                    if (saved.StaticVersion != staticMap.StaticVersion)
                    {
                        // The template is validated in a dictionary holding only itself, so its
                        // checks never see the live maps already in currentMaps.
                        staticMap.ValidateEarly(m, new Dictionary<string, Map> {{m.Name, staticMap}}, setState, setProgress);
                        staticMap.Validate(true, setState, setProgress);
                        saved.UpdateFromStatic(staticMap, setState, setProgress);
                    }
                }
            }

            setMapLoadState(GameImpl.MapLoadState.UpdatingRegularVisitors);
            // Runs after all maps are placed and validated, since it receives the whole set at
            // once.
            UpdateExternalPeople(currentMaps.Values, setState, setProgress);

            ProgramConfig.Logger.Info("Done loading maps");
        }

        private static readonly Random Random = new Random();

        /// <summary>
        /// The three depth helpers differ only in the fourth argument they pass to Tile.GetDepth.
        /// </summary>
        private float GetTileDepth(Vector2 p, float f) => Tile.GetDepth(this, p, f, 0.0125f, false);

        private float GetTileDepthLarge(Vector2 p, float f) => Tile.GetDepth(this, p, f, 125f, false);

        private float GetTileDepthSmall(Vector2 p, float f) => Tile.GetDepth(this, p, f, 0.01f, false);

        /// <summary>
        /// Increments the shared DrawnLights counter for every light drawn.
        /// </summary>
        private static void DrawLight(GameTime time, SpriteBatch batch, Light light)
        {
            light.Draw(time, batch);
            DrawnLights++;
        }

        /// <summary>
        /// Yields each edge tile with the direction facing out of the map. Corners appear twice: a
        /// 3x2 map yields 6 entries from the row loop and 4 from the column loop, 10 in total for 6
        /// tiles.
        /// </summary>
        private IEnumerable<(Point pos, Direction2 dir)> GetBorderPositions()
        {
            for (var x = 0; x < this.Size.X; x++)
            {
                yield return (new Point(x, 0), Direction2.Up);
                yield return (new Point(x, this.Size.Y - 1), Direction2.Down);
            }

            for (var y = 0; y < this.Size.Y; y++)
            {
                yield return (new Point(0, y), Direction2.Left);
                yield return (new Point(this.Size.X - 1, y), Direction2.Right);
            }
        }

        /// <summary>
        /// Holds one grid position's outgoing moves, each gated by a per-object predicate, along
        /// with its extra cost and free-spot flag. These match the values a
        /// PathfindingNodeConstructDelegate can fill in.
        /// </summary>
        private record PathfindingNode(Dictionary<(Point pos, int floor), Predicate<MapObject>> NextPositions, float Cost, bool IsFreeSpot);

        /// <summary>
        /// Delegate type that can be used for the <see cref="Map.NodeConstructor"/> value.<br/>
        /// It is called for each position in the pathfinding grid of persons and
        /// is used to determine which sides of a position tile can be walked through, and at which cost.<br/>
        /// Usually, all parameters are fully readable and any changes to them will be ignored except for <see cref="cost"/> and <see cref="isFreeSpot"/>.
        /// </summary>
        /// <param name="pos">Current position in the world grid.</param>
        /// <param name="floor">Current floor on the map grid.</param>
        /// <param name="nextPositions">
        /// Dictionary of allowed positions to go to from the current position<br/>
        /// The key is the position you can walk to next, while the value is a predicate that assigns objects to specify if they are allowd to walk through them.<br/>
        /// If there is no object on the tile you're going to be and the predicate returns <code>true</code>, you're allowed to walk through it, and if it returns <code>false</code>, you can't.
        /// </param>
        /// <param name="cost">Additional pathfinding cost. Usually 0, can be increased to make the position less favorable.</param>
        /// <param name="isFreeSpot">Whether this position is a free spot. If <code>false</code>, the node costs are increased so they will be less favored by persons.</param>
        public delegate void PathfindingNodeConstructDelegate(Point pos, int floor, Dictionary<(Point pos, int floor), Predicate<MapObject>> nextPositions, ref float cost, ref bool isFreeSpot);

        /// <summary>
        /// Straight moves use one crossing check that allows wall openings. A diagonal from (3,3)
        /// to (4,4) must be clear along all four edges of the square: (3,3)-(3,4), (3,4)-(4,4),
        /// (3,3)-(4,3) and (4,3)-(4,4). Openings are not allowed there, so no diagonal passes
        /// through a doorway.
        /// </summary>
        private static Predicate<MapObject> GetCanWalkBetween(Map map, Point currPos, Point nextPos, int floor)
        {
            if (!map.IsInBounds(nextPos))
                return _ => false;

            if (currPos == nextPos)
                return _ => true;
            if (currPos.X == nextPos.X || currPos.Y == nextPos.Y)
                return GetCanCross(map, currPos, nextPos, floor, true);

            // These calls inspect walls and objects now, so the combined predicate reflects the
            // map at construction time. Only an opening check is evaluated per object later.
            var canCrossTlBl = GetCanCross(map, currPos, new Point(currPos.X, nextPos.Y), floor, false);
            var canCrossBlBr = GetCanCross(map, new Point(currPos.X, nextPos.Y), nextPos, floor, false);
            var canCrossTlTr = GetCanCross(map, currPos, new Point(nextPos.X, currPos.Y), floor, false);
            var canCrossTrBr = GetCanCross(map, new Point(nextPos.X, currPos.Y), nextPos, floor, false);

            return p => canCrossTlBl(p) && canCrossBlBr(p) && canCrossTlTr(p) && canCrossTrBr(p);
        }

        /// <summary>
        /// A wall between the tiles blocks the move unless openings are allowed and the wall has
        /// one, in which case the opening decides per object. Otherwise any object on the same
        /// floor that refuses CanCrossBetween blocks it, and finally the target must be a free
        /// spot. Every result except the opening case ignores its argument.
        /// </summary>
        private static Predicate<MapObject> GetCanCross(Map map, Point currPos, Point nextPos, int floor, bool allowOpenings)
        {
            var wall = map.GetWallBetween<WallLike>(currPos, nextPos, floor);
            if (wall != null)
                return allowOpenings && wall.Opening != null ? (p => wall.Opening.CanWalkThrough(map, wall, p)) : _ => false;

            // Covers both tiles: (2,2) and (3,2) give a 2x1 rectangle starting at (2,2).
            var area = RectangleF.Union(new RectangleF(currPos.ToVector2(), Vector2.One), new RectangleF(nextPos.ToVector2(), Vector2.One));
            foreach (var obj in map.GetObjects<MapObject>(area))
            {
                if (obj.Floor != floor)
                    continue;

                if (!obj.CanCrossBetween(currPos, nextPos))
                    return _ => false;
            }

            return !Person.IsFreeSpot(map, nextPos, floor) ? _ => false : _ => true;
        }

        /// <summary>
        /// Checks run in priority order. An occupied lot is yellow whatever its type or price,
        /// non-residential lots are orange, and in money mode a lot over 30,000 is red. For
        /// example, an empty residential lot priced 45,000 is red with moneyBased and white without
        /// it.
        /// </summary>
        private static Color GetLotColor(Lot lot, bool moneyBased)
        {
            if (lot.Household != null)
                return Color.Yellow;

            if (!lot.Type.IsResidential)
                return Color.DarkOrange;

            if (moneyBased && lot.GetPrice() > 30_000)
                return Color.Red;

            return Color.White;
        }
    }
}
