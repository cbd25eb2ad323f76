/*
 * Returns the shared game to the main menu, checks its mode and buttons, then opens the options
 * menu, counts its buttons and removes it again.
 */
using MLEM.Ui.Elements;
using TinyLife;
using Xunit;

namespace Game.Tests;

[Collection("Game")]
public class StartupTests(GameFixture game) {

    [Fact]
    public void ProgramStartsAndReachesMainMenu() {
        game.ReturnToMainMenu();
        // Buttons without text are dropped before keying by label, and ToDictionary would throw on
        // two buttons with the same label.
        var buttons = game.Run(() => GameImpl.Instance.UiSystem.Get("MainMenu").Element
            .GetChildren<Button>(regardGrandchildren: true).Where(b => b.Text != null).ToDictionary(b => b.Text.Text, b => b));
        Assert.Equal(GameImpl.GameMode.MainMenu, game.Run(() => GameImpl.Instance.Mode));
        Assert.Contains("New Game", buttons.Keys);
        Assert.Contains("Quit", buttons.Keys);

        // the options menu opens over the main menu with its tabs, and closes again
        var tabs = game.Run(() => {
            buttons["Options"].OnPressed(buttons["Options"]);
            return GameImpl.Instance.UiSystem.Get("Options").Element.GetChildren<Button>(regardGrandchildren: true).Count();
        });
        Assert.True(tabs > 5);
        // Removing the Options UI leaves the main menu without the options overlay open.
        game.Run(() => GameImpl.Instance.UiSystem.Remove("Options"));
    }

}
