/*
 * Starts a new game through the shared fixture and checks four things: the loaded map, its lot and
 * people counts, the options file written to the save folder, and that the map selection UI is
 * open.
 */
using TinyLife;
using TinyLife.World;
using Xunit;

namespace Game.Tests;

[Collection("Game")]
public class NewGameTests(GameFixture game) {

    [Fact]
    public void NewGameStartsOnTheMap() {
        game.StartNewGame("NewGameTest");
        // The map name and both counts are read in one Run call and returned as a tuple.
        var (map, lots, people) = game.Run(() => (GameImpl.Instance.CurrentMap.Info.Name, GameImpl.Instance.CurrentMap.GetLots().Count(), GameImpl.Instance.CurrentMap.GetPeople().Count()));
        Assert.Equal("Town", map);
        Assert.Equal(5, lots);
        // the map is filled with visitors when a game starts
        Assert.True(people > 0);
        // The save folder is named after the string passed to StartNewGame.
        Assert.True(File.Exists(Path.Combine(game.GameDir, "Saves", "NewGameTest", "Options.json")));
        game.Run(() => Assert.NotNull(GameImpl.Instance.UiSystem.Get("MapSelection")));
    }

}
