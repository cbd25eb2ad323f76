using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MLEM.Misc;
using MLEM.Extensions;
using MLEM.Ui.Elements;
using TinyLife;
using TinyLife.Objects;
using TinyLife.Tools;
using TinyLife.Uis;
using TinyLife.Utilities;
using TinyLife.World;
using Xunit;

namespace Game.Tests;

[Collection("Game")]
public class BuildTests(GameFixture game) : IDisposable {

    /// <summary>A test that ends in build mode on a lot without a mailbox and trash can leaves a game that can't be quit.</summary>
    public void Dispose() => game.LeaveUnquittableGame();

    [Fact]
    public void PlaceAndRemoveFurnitureWithUndo() {
        var lot = game.CreateHousehold("BuildFurniture");
        var start = game.Run(() => GameImpl.Instance.CurrentHousehold.Money);
        this.PressBuildButton();
        game.Run(() => Assert.Same(Tool.MoveTool, GameImpl.Instance.CurrentTool));

        // buy a mailbox and an outdoor trash can, the lot's requirements, from the furniture tool
        var mailboxTile = lot.Area.Location + new Point(2, 2);
        var binTile = lot.Area.Location + new Point(4, 2);
        this.PressTool(nameof(FurnitureTool));
        this.PressBuy(FurnitureType.Types["Mailbox"].GetDisplayName());
        this.Click(TileCenter(mailboxTile));
        this.PressBuy(FurnitureType.Types["TrashBin"].GetDisplayName());
        this.Click(TileCenter(binTile));
        Assert.Equal(new[] { "Mailbox", "TrashBin" }, this.FurnitureOn(lot));
        Assert.Equal(start - 100, this.Money());
        Assert.Equal(mailboxTile, game.Run(() => this.Find(lot, "Mailbox").Position.ToPoint()));

        // undo takes the trash can back and refunds it, redo buys it again
        this.PressKeys(Keys.LeftControl, Keys.Z);
        Assert.Equal(new[] { "Mailbox" }, this.FurnitureOn(lot));
        Assert.Equal(start - 50, this.Money());
        this.PressKeys(Keys.LeftControl, Keys.Y);
        Assert.Equal(new[] { "Mailbox", "TrashBin" }, this.FurnitureOn(lot));
        Assert.Equal(start - 100, this.Money());

        // the remove tool sells the mailbox dragged over; undo puts it back
        this.PressTool(nameof(RemoveTool));
        this.Drag(Corner(mailboxTile), Corner(mailboxTile + new Point(1)));
        Assert.Equal(new[] { "TrashBin" }, this.FurnitureOn(lot));
        Assert.Equal(start - 50, this.Money());
        this.PressKeys(Keys.LeftControl, Keys.Z);
        Assert.Equal(new[] { "Mailbox", "TrashBin" }, this.FurnitureOn(lot));
        Assert.Equal(start - 100, this.Money());

        // with its requirements met, the lot can be left for play
        this.PressBuildButton();
        game.Run(() => {
            Assert.Same(Tool.PlayModeTool, GameImpl.Instance.CurrentTool);
            Assert.Equal(GameImpl.GameMode.InGameHousehold, GameImpl.Instance.Mode);
        });
    }

    [Fact]
    public void WallWithDoor() {
        var lot = game.CreateHousehold("BuildWall");
        var start = game.Run(() => GameImpl.Instance.CurrentHousehold.Money);
        this.PressBuildButton();

        // a wall dragged along three tile edges costs 125 a segment
        var from = lot.Area.Location + new Point(3, 4);
        this.PressTool(nameof(WallTool));
        this.Drag(Corner(from), Corner(from + new Point(3, 0)));
        var walls = game.Run(() => Enumerable.Range(0, 3).Select(i => GameImpl.Instance.CurrentMap.GetWallBetween<Wall>(from + new Point(i, 0), from + new Point(i, -1), 0)).ToArray());
        Assert.All(walls, Assert.NotNull);
        Assert.Equal(start - 3 * 125, this.Money());

        // a door bought from the opening tool goes into the wall pointed at
        var door = OpeningType.Types["SmallWoodDoor"];
        this.PressTool(nameof(OpeningTool));
        this.PressBuy(Localization.Get(LnCategory.BuildMode, door.Name));
        var onWall = WallCenter(from + new Point(1, 0));
        // the player moves the camera to the wall and points at it
        game.Run(() => GameImpl.Instance.Camera.LookingPosition = onWall);
        game.WaitUntil(() => {
            GameFixture.SetInput(onWall, false);
            DrawSelection();
            return Tool.SelectedWall == walls[1];
        }, 10);
        this.Click(onWall);
        game.Run(() => Assert.Same(door, walls[1].Opening?.Type));
        Assert.Equal(start - 3 * 125 - door.Price, this.Money());

        // undo takes the door out again and refunds it; the wall stays
        this.PressKeys(Keys.LeftControl, Keys.Z);
        game.Run(() => Assert.Null(walls[1].Opening));
        Assert.Equal(start - 3 * 125, this.Money());
        game.Run(() => Assert.Same(walls[1], GameImpl.Instance.CurrentMap.GetWallBetween<Wall>(from + new Point(1, 0), from + new Point(1, -1), 0)));

        // a click with the wallpaper tool papers the side of the wall pointed at, for the wallpaper's price
        this.PressTool(nameof(WallpaperTool));
        this.PressBuy(Localization.Get(LnCategory.BuildMode, "SingleColor"));
        this.Click(onWall);
        var wallpapers = game.Run(() => walls[1].Wallpapers.Select(w => w.BaseName).ToArray());
        Assert.Contains("SingleColor", wallpapers);
        Assert.Equal(start - 3 * 125 - 8, this.Money());

        // a wallpaper chosen while it was affordable doesn't go up once the money is short of its price
        this.PressBuy(Localization.Get(LnCategory.BuildMode, "ModernBricks"));
        game.Run(() => GameImpl.Instance.CurrentHousehold.Money = 10);
        this.Click(onWall);
        Assert.Equal(wallpapers, game.Run(() => walls[1].Wallpapers.Select(w => w.BaseName).ToArray()));
        Assert.Equal(10, this.Money());
    }

    [Fact]
    public void FloorTilesAreLaidAndFilled() {
        var lot = game.CreateHousehold("BuildFloor");
        this.PressBuildButton();
        this.PressTool(nameof(TileTool));
        this.PressBuy(Localization.Get(LnCategory.BuildMode, "ModernBricks"));
        var tiles = game.Run(() => lot.Area.GetPoints().ToDictionary(p => p, p => GameImpl.Instance.CurrentMap.GetTile(p, 0)));
        var start = this.Money();

        // a click lays one tile, paying its price less the refunded price of the one it replaces
        var first = lot.Area.Location + new Point(3, 3);
        this.Click(TileCenter(first));
        game.Run(() => Assert.Equal("ModernBricks", GameImpl.Instance.CurrentMap.GetTile(first, 0).BaseName));
        Assert.Equal(start - (10 - tiles[first].Price), this.Money());

        // with shift held, a click fills the grass around the tile clicked, each tile paid once
        var clicked = TileCenter(first + new Point(2, 0));
        this.Frames((clicked, false, [Keys.LeftShift]), (clicked, true, [Keys.LeftShift]), (clicked, false, [Keys.LeftShift]));
        var changed = game.Run(() => tiles.Where(kv => GameImpl.Instance.CurrentMap.GetTile(kv.Key, 0) != kv.Value).Select(kv => kv.Value).ToArray());
        Assert.True(changed.Length > 2, $"{changed.Length} tiles laid");
        Assert.Equal(start - changed.Sum(t => 10 - t.Price), this.Money());
    }

    private float Money() => game.Run(() => GameImpl.Instance.CurrentHousehold.Money);

    private string[] FurnitureOn(Lot lot) => game.Run(() => GameImpl.Instance.CurrentMap.GetObjects<Furniture>((RectangleF) lot.Area).Select(f => f.Type.Settings.Name).Order().ToArray());

    private Furniture Find(Lot lot, string type) => GameImpl.Instance.CurrentMap.GetObjects<Furniture>((RectangleF) lot.Area).Single(f => f.Type.Settings.Name == type);

    /// <summary>Presses the top bar's build button (the one showing the hammer icon), which opens and closes build mode.</summary>
    private void PressBuildButton() => game.Run(() => {
        var icon = TextureHandler.UiTexture[5, 2];
        var button = GameImpl.Instance.UiSystem.GetRootElements().SelectMany(r => r.Element.GetChildren<Button>(regardGrandchildren: true))
            .First(b => b.GetChildren<Image>().Any(i => i.Texture?.Texture == icon.Texture && i.Texture.Area == icon.Area));
        Assert.False(button.IsDisabled, "the build button is disabled");
        button.OnPressed(button);
    });

    /// <summary>Presses the button whose tooltip names it (a tool or something to buy), as a click on it does.</summary>
    private void PressTool(string nameKey) => this.PressButton(Localization.Get(LnCategory.Ui, nameKey));

    private void PressBuy(string name) => this.PressButton(name);

    private void PressButton(string tooltip) => game.Run(() => {
        var button = GameImpl.Instance.UiSystem.GetRootElements().SelectMany(r => r.Element.GetChildren<Button>(regardGrandchildren: true))
            .First(b => b.Tooltip != null && b.Tooltip.Paragraphs.Any(p => p.Text == tooltip));
        Assert.False(button.IsDisabled, $"{tooltip} is disabled");
        button.OnPressed(button);
    });

    /// <summary>Where the middle of a tile on the ground is on screen.</summary>
    private static Vector2 TileCenter(Point tile) => (tile.ToVector2() + new Vector2(0.5f)).ToScreenPos();

    /// <summary>Where a tile corner, the end of a wall, is on screen.</summary>
    private static Vector2 Corner(Point corner) => corner.ToVector2().ToScreenPos();

    /// <summary>Where the middle of the wall along the top edge of a tile is on screen: half a wall's height above its base.</summary>
    private static Vector2 WallCenter(Point tile) => (tile.ToVector2() + new Vector2(0.5f, 0)).ToScreenPos() - new Vector2(0, Tile.Height);

    /// <summary>Picks the wall or object under the mouse, as each frame's draw does; the game's own frames read the real, unmoved mouse.</summary>
    private static void DrawSelection() => GameImpl.Instance.Selection.Draw(new GameTime(), GameImpl.Instance.SpriteBatch);

    // A test has no devices to press: each frame below sets what the input handler read, picks what is under the mouse
    // as the draw does, and gives the current tool its update.
    private void Frames(params (Vector2 pos, bool down, Keys[] keys)[] frames) => game.Run(() => {
        foreach (var (pos, down, keys) in frames) {
            GameFixture.SetInput(pos, down, keys);
            DrawSelection();
            GameImpl.Instance.CurrentTool.Update(new GameTime());
        }
    });

    private void Click(Vector2 pos) => this.Frames((pos, false, []), (pos, true, []), (pos, false, []));

    private void Drag(Vector2 from, Vector2 to) => this.Frames((from, false, []), (from, true, []), ((from + to) / 2, true, []), (to, true, []), (to, false, []));

    private void PressKeys(params Keys[] keys) {
        var mouse = game.Run(() => GameImpl.Instance.Camera.ToWorldPos(GameImpl.Instance.InputHandler.MousePosition.ToVector2()));
        this.Frames((mouse, false, []), (mouse, false, keys), (mouse, false, []));
    }

}
