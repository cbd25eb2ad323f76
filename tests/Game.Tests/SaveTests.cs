using System.Text;
using Microsoft.Xna.Framework;
using MLEM.Misc;
using MLEM.Ui.Elements;
using TinyLife;
using TinyLife.Objects;
using TinyLife.Tools;
using TinyLife.Uis;
using TinyLife.World;
using Xunit;

namespace Game.Tests;

[Collection("Game")]
public class SaveTests(GameFixture game) {

    [Fact]
    public void SavedHouseholdLoadsBackThroughLoadGame() {
        game.StartNewGame("SaveTest");
        var lotId = game.Run(() => MoveInHousehold(GameImpl.Instance.CurrentMap));
        game.WaitUntil(() => GameImpl.Instance.Mode == GameImpl.GameMode.InGameHousehold);
        // time passes until the people's needs have changed; then the game stands still, so what is saved is what is described here
        game.WaitUntil(() => {
            // a player closes the hints that hold the game with their button
            if (GameImpl.Instance.UiSystem.Get("Hint")?.Element.GetChildren<Button>(regardGrandchildren: true).FirstOrDefault(b => b.Text?.Text == Localization.Get(LnCategory.Ui, "Okay")) is {IsDisabled: false} okay)
                okay.OnPressed(okay);
            return GameImpl.Instance.CurrentHousehold.Members.All(p => p.Needs.Values.Any(n => n.Value < Need.Max));
        });
        game.Run(() => GameImpl.Instance.Speed = GameSpeed.Paused);
        var saved = game.Run(() => Describe(GameImpl.Instance.CurrentMap.GetLot(lotId)));
        game.ReturnToMainMenu();
        var folder = Path.Combine(game.GameDir, "Saves", "SaveTest");
        foreach (var file in new[] {"Save.dat", "Options.json", "NotificationHistory.dat", "LastPlayed.dat"})
            Assert.True(File.Exists(Path.Combine(folder, file)), $"{file} wasn't written");

        this.Load("SaveTest");
        var loaded = game.Run(() => Describe(GameImpl.Instance.CurrentMap.GetLot(lotId)));
        Assert.Equal(saved, loaded);

        // the household is played again from the household selection
        game.Run(() => SelectLot(GameImpl.Instance.CurrentMap.GetLot(lotId)));
        game.Press("MapSelection", Localization.Get(LnCategory.Ui, "Play"));
        game.WaitUntil(() => GameImpl.Instance.Mode == GameImpl.GameMode.InGameHousehold);
        game.Run(() => {
            Assert.Equal(lotId, GameImpl.Instance.CurrentLot.Id);
            Assert.Equal(["Ada Stone", "Ben Stone"], GameImpl.Instance.CurrentHousehold.Members.Select(p => p.FullName).Order());
        });
    }

    /// <summary>Opens Load Game in the main menu and loads the named save, as a player does, and waits for the household selection.</summary>
    private void Load(string saveName) {
        game.Press("MainMenu", Localization.Get(LnCategory.Ui, "LoadGame"));
        game.WaitUntil(() => GameImpl.Instance.UiSystem.Get("Load") != null);
        game.Run(() => {
            // the save's own panel holds its name and its buttons
            Element entry = GameImpl.Instance.UiSystem.Get("Load").Element.GetChildren<Paragraph>(regardGrandchildren: true).Single(t => t.Text == saveName);
            while (entry is not Panel)
                entry = entry.Parent;
            var load = entry.GetChildren<Button>(regardGrandchildren: true).Single(b => b.Text?.Text == Localization.Get(LnCategory.Ui, "Load"));
            load.OnPressed(load);
        });
        game.WaitUntil(() => GameImpl.Instance.Mode == GameImpl.GameMode.SelectHousehold && GameImpl.Instance.CurrentMap != null && GameImpl.Instance.UiSystem.Get("Transition") == null, 300);
    }

    /// <summary>
    /// Moves a household of two into the first empty residential lot as the household selection and the character creator do,
    /// buys it a mailbox and a trash bin as the furniture placer does, and starts playing it.
    /// </summary>
    private static Guid MoveInHousehold(Map map) {
        var game = GameImpl.Instance;
        var lot = map.GetLots().First(l => l.Type == LotType.Residential && l.Household == null);
        var household = map.AddHousehold(lot);
        household.Money = Household.DefaultMoney - lot.GetPrice();
        foreach (var name in new[] {"Ada", "Ben"}) {
            var person = CharacterCreator.CreatePerson(map, household);
            person.FirstName = name;
            person.LastName = "Stone";
            // the character creator adds as many main traits as an adult has
            foreach (var type in PersonalityType.Types.Values.Where(t => t.Category == PersonalityType.TypeCategory.Major)) {
                if (person.PersonalityTypes.Count < PersonalityType.MaxMajorsPerPerson[person.Age] && person.CanApplyPersonality(type))
                    person.PersonalityTypes.Add(type);
            }
        }
        var mailbox = FurnitureType.Types["Mailbox"].Construct<Furniture>([3], map, lot.Area.Location.ToVector2() + new Vector2(2.5F, 1.5F));
        mailbox.Rotation = Direction2.Left;
        var trashBin = FurnitureType.Types["TrashBin"].Construct<Furniture>([1], map, lot.Area.Location.ToVector2() + new Vector2(5.5F, 1.5F));
        trashBin.Rotation = Direction2.Down;
        foreach (var furniture in new[] {mailbox, trashBin}) {
            household.Money -= furniture.GetPrice();
            map.AddObject(furniture);
        }
        game.CurrentHousehold = household;
        game.CurrentLot = lot;
        game.SwitchGameMode(GameImpl.GameMode.InGameHousehold);
        return lot.Id;
    }

    /// <summary>Selects the lot in the household selection, as a click on it does.</summary>
    private static void SelectLot(Lot lot) {
        typeof(MapSelectUi).GetMethod("SelectLot", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, [lot]);
    }

    /// <summary>The lot, its household, the people (needs, relationships, personality, clothes) and the furniture, as text.</summary>
    private static string Describe(Lot lot) {
        var text = new StringBuilder();
        var household = lot.Household;
        text.AppendLine($"lot {lot.Id} {lot.Name} {lot.Type.Name} {lot.Area}; household money {household.Money}");
        foreach (var person in household.Members.OrderBy(p => p.FirstName)) {
            text.AppendLine($"person {person.Id} {person.FullName} {person.Age} at {person.Position} floor {person.Floor}, home {person.HomeLot?.Id}");
            text.AppendLine("  needs " + string.Join(", ", person.Needs.Values.Select(n => $"{n.Type.Name} {n.Value}")));
            text.AppendLine("  personality " + string.Join(", ", person.PersonalityTypes.Select(p => p.Name).Order()));
            text.AppendLine("  relationships " + string.Join(", ", person.Relationships.Select(r => $"{r.OtherPerson} friend {r.FriendLevel} romance {r.RomanceLevel}")));
            text.AppendLine($"  outfit {person.CurrentOutfitIndex} of " + string.Join(" | ", person.Outfits.Select(o => string.Join(", ", o.Clothes.OrderBy(c => c.Key).Select(c => $"{c.Key} {c.Value.Type.Name} [{string.Join(' ', c.Value.Colors)}]")))));
        }
        foreach (var furniture in lot.GetObjects<Furniture>().OrderBy(f => f.Id))
            text.AppendLine($"furniture {furniture.Id} {furniture.Type} at {furniture.Position} floor {furniture.Floor} facing {furniture.Rotation} colours [{string.Join(' ', furniture.Colors)}]");
        return text.ToString();
    }

}
