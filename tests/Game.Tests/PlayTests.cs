/*
 * Drives the running game as a player would. One test creates a household and checks its state.
 * The other places a toilet, presses the sit action in the interaction menu and waits until the
 * need has filled. Every step that touches the game goes through game.Run, and waits go through
 * game.WaitUntil.
 */
using Microsoft.Xna.Framework;
using MLEM.Misc;
using MLEM.Ui.Elements;
using TinyLife;
using TinyLife.Actions;
using TinyLife.Objects;
using TinyLife.Tools;
using TinyLife.World;
using Xunit;

namespace Game.Tests;

[Collection("Game")]
public class PlayTests(GameFixture game) {

    [Fact]
    public void CreateHouseholdOnEmptyLot() {
        var lot = game.CreateHousehold("PlayHousehold");
        game.Run(() => {
            Assert.Equal(GameImpl.GameMode.InGameHousehold, GameImpl.Instance.Mode);
            var household = GameImpl.Instance.CurrentHousehold;
            Assert.Same(lot, household.Lot);
            Assert.Same(lot, GameImpl.Instance.CurrentLot);
            var person = Assert.Single(household.Members);
            Assert.Equal("Anna Tester", person.FullName);
            // The count of Major personality types must equal the maximum looked up for the
            // person's own age.
            Assert.Equal(PersonalityType.MaxMajorsPerPerson[person.Age], person.PersonalityTypes.Count(t => t.Category == PersonalityType.TypeCategory.Major));
            Assert.Same(lot, person.HomeLot);
            Assert.Same(lot, person.CurrentLot);
            Assert.Same(person, Tool.PlayModeTool.SelectedPerson);
        });
    }

    [Fact]
    public void PersonUsesToiletFromActionMenu() {
        var lot = game.CreateHousehold("PlayToilet");
        var (person, toilet) = game.Run(() => {
            var p = GameImpl.Instance.CurrentHousehold.Members.Single();
            // a toilet bought for the lot, placed as the furniture placer places it
            var type = FurnitureType.Types["SimpleToilet"];
            var t = type.Construct<Furniture>(type.Settings.DefaultColors, p.Map, lot.Area.Location.ToVector2() + new Vector2(6, 6), 0);
            t.Rotation = Direction2.Down;
            p.Map.AddObject(t);
            // The toilet need starts at 30% of Need.Max, which leaves room to see it rise above
            // 90% at the end.
            p.Needs[NeedType.Toilet.Name].Value = Need.Max * 0.3f;
            return (p, t);
        });

        // a click on the toilet opens its action menu: the actions whose context fits it
        game.Run(() => {
            var info = new ActionInfo(person, person.Map.Info.Name, toilet.Position, toilet.Floor, toilet.Id);
            GameFixture.OpenActionMenu(info, toilet.GetCategories(person));
        });
        game.Run(() => {
            // Single throws if no button or several buttons end with the SitToilet display name,
            // and that fails the test.
            var use = GameImpl.Instance.UiSystem.Get("Interaction").Element.GetChildren<Button>(regardGrandchildren: true)
                .Single(b => b.GetChildren<Paragraph>().Any(p => p.Text.EndsWith(ActionType.SitToilet.GetDisplayName(null, false))));
            Assert.False(use.IsDisabled);
            // OnPressed is invoked directly, and the Interaction UI is then expected to close.
            use.OnPressed(use);
        });
        game.WaitUntil(() => GameImpl.Instance.UiSystem.Get("Interaction") == null);
        game.Run(() => Assert.Contains(person.AllActions, a => a.Type == ActionType.SitToilet));

        // the person walks to the toilet and uses it, which fills the need
        game.Run(() => GameImpl.Instance.Speed = GameSpeed.VeryFast);
        // The action must be current and the person within 1.5 of the toilet, so the walk there is
        // part of what is checked.
        game.WaitUntil(() => person.CurrentActions.Any(a => a.Type == ActionType.SitToilet) && Vector2.Distance(person.Position, toilet.Position) < 1.5f, 120);
        // The use counts as finished once SitToilet has left AllActions.
        game.WaitUntil(() => !person.AllActions.Any(a => a.Type == ActionType.SitToilet), 120);
        // The message reports the actual percentage when the check fails.
        game.Run(() => Assert.True(person.GetNeedPercentage(NeedType.Toilet) > 0.9f, $"toilet need is {person.GetNeedPercentage(NeedType.Toilet)}"));
    }

}
