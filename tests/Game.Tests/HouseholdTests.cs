using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MLEM.Input;
using MLEM.Ui.Elements;
using Newtonsoft.Json.Linq;
using TinyLife;
using TinyLife.Actions;
using TinyLife.Objects;
using TinyLife.Tools;
using TinyLife.Uis;
using TinyLife.Utilities;
using TinyLife.World;
using Xunit;

namespace Game.Tests;

/// <summary>Household selection (the lot panel, import, merge, split, move, delete, build-only, lot employment), the character creator, and the lot-wide build tools (export/import a design, create lots, move a lot's contents).</summary>
[Collection("Game")]
public class HouseholdTests(GameFixture game) : IDisposable {

    /// <summary>A failed test may leave world editing on, or a game that can't be quit; the next test starts from the main menu.</summary>
    public void Dispose() {
        game.Run(() => Debug.EditWorld = false);
        game.LeaveUnquittableGame();
    }

    [Fact]
    public void BrowseMapAndInspectLot() {
        var lot = game.CreateHousehold("HouseholdBrowse");
        this.GoToMap();
        var park = game.Run(() => GameImpl.Instance.CurrentMap.GetLots().Single(l => !l.Type.IsResidential));

        // a click on the household's lot opens its panel: name, type and size, value, members, description and what can be done there
        this.ClickOnMap(lot.Area.Center.ToVector2());
        game.Run(() => {
            Assert.Same(lot, MapSelectUi.SelectedLot);
            var texts = this.Texts("MapSelection");
            Assert.Contains("<b>" + lot.Name, texts);
            Assert.Contains($"{lot.Type.DisplayName} ({lot.Area.Width}x{lot.Area.Height})", texts);
            Assert.Contains(Ui("LotValue", lot.GetPrice().ToString("C")), texts);
            Assert.Contains("Anna Tester", texts);
            Assert.Contains("<i>" + Ui("NoHouseholdDescription"), texts);
            Assert.Equal(new[] { Ui("Play"), Ui("MergeHousehold"), Ui("SplitHousehold"), Ui("DeleteHousehold") }, this.PanelButtons());
        });

        // a public lot can only be built on; a click beside every lot closes the panel
        this.ClickOnMap(park.Area.Center.ToVector2());
        game.Run(() => {
            Assert.Contains($"{park.Type.DisplayName} ({park.Area.Width}x{park.Area.Height})", this.Texts("MapSelection"));
            Assert.Equal(new[] { Ui("Build") }, this.PanelButtons());
        });
        this.ClickOnMap(new Vector2(0.5f));
        game.Run(() => Assert.Null(MapSelectUi.SelectedLot));
    }

    [Fact]
    public void ImportAndMergeHousehold() {
        var lot = this.ImportParkers("HouseholdImport");
        game.Run(() => {
            // the bundled household arrives with its localized names, pronouns and description, and pays for the lot
            var household = lot.Household;
            Assert.Equal(new[] { "Kim Parker (they/them)", "Robin Parker (she/her)", "Sam Parker (he/him)" }, household.Members.Select(p => p.FullNamePronouns).Order());
            Assert.Equal(Localization.Get(LnCategory.Names, "ParkerDescription"), household.Description);
            Assert.Equal(Household.DefaultMoney - lot.GetPrice(), household.Money);
            Assert.All(household.Members, p => Assert.Same(lot, p.HomeLot));
            // the visitors they were are gone, so nobody is on the map twice
            Assert.Equal(3, GameImpl.Instance.CurrentMap.GetPeople().Count(p => p.LastName == "Parker"));
        });

        // merging the same household again brings three more people and its money, for free
        game.Press("MapSelection", Ui("MergeHousehold"));
        this.PressImport("The Parkers");
        game.WaitUntil(() => lot.Household.Members.Count() == 6 && GameImpl.Instance.UiSystem.Get("ImportMenu") == null);
        game.Run(() => Assert.Equal(2 * Household.DefaultMoney - lot.GetPrice(), lot.Household.Money));

        // a third time would make nine: the merge is refused
        game.Press("MapSelection", Ui("MergeHousehold"));
        game.Run(() => Assert.True(this.ImportButton("The Parkers").IsDisabled));
    }

    [Fact]
    public void SplitHouseholdAndMoveToNewLot() {
        var lot = this.ImportParkers("HouseholdSplit");
        var (robin, kim, sam, money) = game.Run(() => {
            var m = lot.Household.Members.ToArray();
            return (m.Single(p => p.FirstName == "Robin"), m.Single(p => p.FirstName == "Kim"), m.Single(p => p.FirstName == "Sam"), lot.Household.Money);
        });

        // Robin and Kim move out with 1000: the split-off household is exported and leaves the map
        game.Press("MapSelection", Ui("SplitHousehold"));
        this.PressButton("SplitMenu", b => HasText(b, "Robin Parker"));
        this.PressButton("SplitMenu", b => HasText(b, "Kim Parker"));
        this.PressButton("SplitMenu", b => b.Text?.Text == ">");
        game.Press("SplitMenu", Ui("Done"));
        // they leave the map either way, so the file is where they are kept: a click beside the naming doesn't close it
        game.WaitUntil(() => GameImpl.Instance.UiSystem.Get("ExportMenu") != null);
        game.Run(() => {
            var group = GameImpl.Instance.UiSystem.Get("ExportMenu").Element;
            group.OnPressed?.Invoke(group);
        });
        game.Run(() => Assert.NotNull(GameImpl.Instance.UiSystem.Get("ExportMenu")));
        this.Export("RobinAndKim");
        game.Run(() => {
            Assert.Equal(new[] { sam }, lot.Household.Members);
            Assert.Equal(money - 1000, lot.Household.Money);
            Assert.DoesNotContain(robin, GameImpl.Instance.CurrentMap.GetPeople());
            Assert.DoesNotContain(kim, GameImpl.Instance.CurrentMap.GetPeople());
            var exported = JObject.Parse(File.ReadAllText(Path.Combine(game.GameDir, "Custom Households", "RobinAndKim.json")));
            Assert.Equal(1000, (float) exported["Money"]);
            Assert.Equal(new[] { "Kim", "Robin" }, exported["Members"].Select(p => (string) p["FirstName"]).Order());
        });

        // Sam plays and moves to another empty lot with the ground action there: the old lot's value goes along and buys the new one
        game.Press("MapSelection", Ui("Play"));
        game.WaitUntil(() => GameImpl.Instance.Mode == GameImpl.GameMode.InGameHousehold && GameImpl.Instance.UiSystem.Get("Transition") == null);
        var newLot = game.Run(() => GameImpl.Instance.CurrentMap.GetLots().First(l => l.Type.IsResidential && l.Household == null));
        var moveHere = game.Run(() => ActionType.MoveHere.GetDisplayName(ActionInfo.FromLocation(sam, sam.Map, newLot.Area.Center.ToVector2()), false));
        this.ClickGround(sam, newLot.Area.Center.ToVector2());
        this.PressButton("Interaction", b => b.GetChildren<Paragraph>().Any(p => p.Text.EndsWith(moveHere)));
        game.WaitUntil(() => GameImpl.Instance.UiSystem.Get("SplitMenu") != null);
        this.PressButton("SplitMenu", b => HasText(b, "Sam Parker"));
        game.Press("SplitMenu", Ui("Done"));
        game.WaitUntil(() => GameImpl.Instance.Mode == GameImpl.GameMode.SelectHousehold, 120);
        game.Run(() => {
            Assert.Null(lot.Household);
            Assert.Equal(new[] { sam }, newLot.Household.Members);
            Assert.Equal(money - 1000 + lot.GetPrice() - newLot.GetPrice(), newLot.Household.Money);
            Assert.Same(newLot, sam.HomeLot);
        });
    }

    [Fact]
    public void DeleteHousehold() {
        var lot = this.ImportParkers("HouseholdDelete");
        var members = game.Run(() => lot.Household.Members.ToArray());
        game.Press("MapSelection", Ui("DeleteHousehold"));
        game.Press("AreYouSure", Ui("Yes"));
        game.Run(() => {
            Assert.Null(lot.Household);
            Assert.DoesNotContain(GameImpl.Instance.CurrentMap.GetHouseholds(), h => h.Lot == lot);
            Assert.All(members, p => Assert.DoesNotContain(p, GameImpl.Instance.CurrentMap.GetPeople()));
            // the panel now offers the empty lot
            Assert.Contains(Ui("EmptyHousehold"), this.Texts("MapSelection"));
            Assert.Equal(new[] { Ui("CreateHousehold"), Ui("ImportHousehold"), Ui("Build") }, this.PanelButtons());
        });
    }

    [Fact]
    public void BuildOnUnoccupiedLot() {
        this.StartGame("HouseholdBuildOnly");
        var lot = this.EmptyLot();
        this.ClickOnMap(lot.Area.Center.ToVector2());
        game.Press("MapSelection", Ui("Build"));
        game.WaitUntil(() => GameImpl.Instance.Mode == GameImpl.GameMode.BuildOnly && GameImpl.Instance.UiSystem.Get("Transition") == null);
        game.Run(() => {
            // building without a household is free
            Assert.Same(lot, GameImpl.Instance.CurrentLot);
            Assert.Null(GameImpl.Instance.CurrentHousehold);
            Assert.Equal(float.MaxValue, GameImpl.Instance.Money);
            Assert.Same(Tool.MoveTool, GameImpl.Instance.CurrentTool);
            // the lot can't be left before it has what a home needs
            Assert.True(this.InGameMenuButton(Ui("GoToMap")).IsDisabled);
        });
        game.Run(() => this.PlaceRequirements(lot));
        game.Run(() => Menus.OpenInGameMenu(GameImpl.Instance.UiSystem.GetRootElements().First().Element));
        game.Press("InGameMenu", Ui("GoToMap"));
        game.WaitUntil(() => GameImpl.Instance.Mode == GameImpl.GameMode.SelectHousehold && GameImpl.Instance.UiSystem.Get("Transition") == null);
        game.Run(() => Assert.Equal(new[] { "Mailbox", "TrashBin" }, this.FurnitureOn(lot)));
    }

    [Fact]
    public void AssignMapWideJob() {
        this.StartGame("HouseholdEmployment");
        var carrier = LotEmployment.MapWideEmployments.Single(e => e.Name == "MailCarrier");
        var map = game.Run(() => GameImpl.Instance.CurrentMap);
        var old = game.Run(() => carrier.GetCurrentPerson(map, null));
        Assert.NotNull(old);

        // the map-wide employment menu lists the adults of exported households (the bundled Parkers, but not their child)
        this.PressButton("MapSelection", b => TooltipText(b)?.StartsWith("<b>" + Ui("MailCarrier")) == true);
        game.WaitUntil(() => GameImpl.Instance.UiSystem.Get("LotEmploymentInfo") != null);
        game.Run(() => {
            var buttons = GameImpl.Instance.UiSystem.Get("LotEmploymentInfo").Element.GetChildren<Button>(regardGrandchildren: true).ToArray();
            Assert.Contains(buttons, b => b.Text?.Text == "Sam Parker (he/him)");
            Assert.DoesNotContain(buttons, b => b.Text?.Text == "Kim Parker (they/them)");
        });
        // replacing the current carrier asks first, then Robin takes the job and the old carrier leaves
        this.PressButton("LotEmploymentInfo", b => b.Text?.Text == "Robin Parker (she/her)");
        game.Press("AreYouSure", Ui("Yes"));
        game.Run(() => {
            var current = carrier.GetCurrentPerson(map, null);
            Assert.Equal("Robin Parker", current.FullName);
            Assert.True(current.LotEmployment.SetManually);
            Assert.Empty(current.Jobs);
            Assert.DoesNotContain(old, map.GetPeople());
            Assert.Contains("Robin Parker", this.Texts("LotEmploymentInfo"));
        });
    }

    [Fact]
    public void CreatePersonInCreator() {
        var person = this.OpenCreator("HouseholdCreatePerson");
        game.Run(() => {
            // nothing can be finished before the person is complete, and the hint says what is missing
            Assert.True(this.CreatorButton(Ui("Done")).IsDisabled);
            Assert.Equal(Ui("PersonIncomplete"), TooltipText(this.CreatorButton(Ui("Done"))));
            var fields = this.Creator.GetChildren<TextField>(regardGrandchildren: true).ToArray();
            fields[0].SetText(" Ada ");
            fields[1].SetText("Lovelace");
            // the random button picks a first name from the names list
            this.Creator.GetChildren<Button>(regardGrandchildren: true).First(b => b.GetChildren<Image>().Any(i => i.Texture?.Area == TextureHandler.UiTexture[14, 3].Area)).OnPressed(null);
        });
        game.Run(() => {
            Assert.Contains(person.FirstName, Localization.Names[NameCategory.MasculineFirstNames].Concat(Localization.Names[NameCategory.FeminineFirstNames]).Select(n => n.Trim()));
            Assert.Equal("Lovelace", person.LastName);
            // custom pronouns: the choice clears them, the field beside it sets them
            this.PressOption(Ui("CustomPronouns"));
            Assert.Equal(string.Empty, person.Pronouns);
            this.Creator.GetChildren<TextField>(regardGrandchildren: true).Single(f => !f.IsHidden && f.Text.Length == 0).SetText("xe/xem");
            Assert.Equal("xe/xem", person.Pronouns);
            // age, pregnancy, voice
            this.PressOption(Ui("ChildAge"));
            Assert.Equal(AgeGroup.Child, person.Age);
        });
        game.Run(() => {
            this.PressOption(Ui("AdultAge"));
            this.PressOption(Ui(nameof(PregnancyAbility.Neither)));
            this.PressOption(Ui(person.VoiceStyle == VoiceStyle.Low ? "HighVoice" : "LowVoice"));
            Assert.Equal(AgeGroup.Adult, person.Age);
            Assert.Equal(PregnancyAbility.Neither, person.PregnancyAbility);
        });
        game.Run(() => {
            // the second skin colour, for every outfit
            this.Swatches().ElementAt(1).OnPressed(null);
            Assert.All(person.Outfits, o => Assert.Equal(1, o.Clothes[ClothesLayer.Body].Colors[0]));
            this.PickMainTraits(person);
        });
        game.Run(() => {
            Assert.True(CharacterCreator.IsPersonComplete(person));
            Assert.False(this.CreatorButton(Ui("Done")).IsDisabled);
            Assert.Equal("xe/xem", person.Pronouns);
        });
    }

    [Fact]
    public void DressPersonAndManageOutfits() {
        var person = this.OpenCreator("HouseholdDress");
        // buy a shirt: the old one is refunded and the new one paid
        var shirt = game.Run(() => person.GetValidClothes(ClothesLayer.Shirt).First(c => !c.NonBuyable && c.Price > 0 && c != person.CurrentOutfit.Clothes[ClothesLayer.Shirt].Type));
        var (money, oldShirt) = game.Run(() => (person.Money, person.CurrentOutfit.Clothes[ClothesLayer.Shirt].GetPrice()));
        this.PressTab(Localization.Get(LnCategory.Clothes, "Shirt"));
        this.PressButton("CharacterCreator", b => TooltipText(b) == Localization.Get(LnCategory.Clothes, shirt.Name));
        game.Run(() => {
            var worn = person.CurrentOutfit.Clothes[ClothesLayer.Shirt];
            Assert.Same(shirt, worn.Type);
            Assert.Equal(money + oldShirt - worn.GetPrice(), person.Money, 2);
            // its third colour
            this.Swatches().ElementAt(2).OnPressed(null);
            Assert.Equal(2, worn.Colors[0]);
        });

        // an accessory bought and taken off again: it is refunded
        var accessory = game.Run(() => person.GetValidClothes(ClothesLayer.Accessories).First(c => !c.NonBuyable && c.Price > 0 && c != person.CurrentOutfit.Clothes.GetValueOrDefault(ClothesLayer.Accessories)?.Type));
        this.PressTab(Localization.Get(LnCategory.Clothes, "Accessories"));
        this.PressButton("CharacterCreator", b => TooltipText(b) == Localization.Get(LnCategory.Clothes, accessory.Name));
        money = game.Run(() => person.Money);
        var paid = game.Run(() => person.CurrentOutfit.Clothes[ClothesLayer.Accessories].GetPrice());
        this.PressButton("CharacterCreator", b => TooltipText(b) == Localization.Get(LnCategory.Clothes, "Nothing"));
        game.Run(() => {
            Assert.False(person.CurrentOutfit.Clothes.ContainsKey(ClothesLayer.Accessories));
            Assert.True(paid > 0);
            Assert.Equal(money + paid, person.Money, 2);
        });

        // a second outfit buys the first one's clothes again and is worn for parties
        money = game.Run(() => person.Money);
        var price = game.Run(() => person.CurrentOutfit.Clothes.Values.Sum(c => c.GetPrice()));
        this.PressButton("CharacterCreator", b => TooltipText(b) == Ui("AddOutfit"));
        game.Run(() => {
            Assert.Equal(2, person.Outfits.Count);
            Assert.Equal(1, person.CurrentOutfitIndex);
            Assert.Equal(money - price, person.Money, 2);
        });
        this.PressTab(Ui("OutfitInfo"));
        game.Run(() => {
            var checkbox = this.Creator.GetChildren<Checkbox>(regardGrandchildren: true).First(c => !c.IsDisabled && !c.Checked);
            checkbox.Checked = true;
            Assert.True(person.CurrentOutfit.Intentions.HasFlag(Clothes.AllIntentions.Single(i => checkbox.Label.Text == Localization.Get(LnCategory.Clothes, $"Intention{i}"))));
        });

        // a ctrl-click deletes it again and refunds its clothes
        game.Run(() => {
            GameFixture.HoldKeys(Keys.LeftControl);
            // the outfit strip holds a button per outfit, then the one adding an outfit
            var second = this.Creator.GetChildren<Button>(regardGrandchildren: true).First(b => TooltipText(b) == Ui("AddOutfit")).Parent.GetChildren<Button>().ElementAt(1);
            second.OnPressed(second);
            GameFixture.HoldKeys();
            Assert.Single(person.Outfits);
            Assert.Equal(money, person.Money, 2);
        });
    }

    [Fact]
    public void EditOutfitsAtWardrobe() {
        var lot = game.CreateHousehold("HouseholdWardrobe");
        var (person, closet) = game.Run(() => {
            var type = FurnitureType.Types["WoodworkingCloset"];
            var c = type.Construct<Furniture>(type.Settings.DefaultColors, lot.Map, lot.Area.Location.ToVector2() + new Vector2(5.5f));
            lot.Map.AddObject(c);
            return (GameImpl.Instance.CurrentHousehold.Members.Single(), c);
        });
        // the wardrobe's action walks there and opens the creator for outfits only: no person tab, done without asking
        game.Run(() => {
            var info = new ActionInfo(person, person.Map.Info.Name, closet.Position, closet.Floor, closet.Id);
            GameFixture.OpenActionMenu(info, closet.GetCategories(person));
        });
        this.PressButton("Interaction", b => b.GetChildren<Paragraph>().Any(p => p.Text.EndsWith(ActionType.EditOutfits.GetDisplayName(null, false))));
        game.Run(() => GameImpl.Instance.Speed = GameSpeed.VeryFast);
        game.WaitUntil(() => CharacterCreator.Active != null && GameImpl.Instance.UiSystem.Get("Transition") == null, 120);
        game.Run(() => Assert.DoesNotContain(this.Creator.GetChildren<Button>(regardGrandchildren: true), b => TooltipText(b) == Localization.Get(LnCategory.Clothes, "Person")));
        game.Press("CharacterCreator", Ui("Done"));
        game.WaitUntil(() => GameImpl.Instance.Mode == GameImpl.GameMode.InGameHousehold && CharacterCreator.Active == null && GameImpl.Instance.UiSystem.Get("Transition") == null);
    }

    [Fact]
    public void ManageMembersAndDescriptions() {
        var first = this.OpenCreator("HouseholdMembers");
        var household = game.Run(() => first.Household);
        // another person can only be added once the first one is complete
        this.PressButton("CharacterCreator", b => TooltipText(b) == Ui("AddPerson"));
        game.Run(() => Assert.Single(household.Members));
        this.CompletePerson(first, "Ada", "Tester");
        this.PressButton("CharacterCreator", b => TooltipText(b) == Ui("AddPerson"));
        var second = game.Run(() => household.Members.Single(p => p != first));
        this.CompletePerson(second, "Ben", "Tester");
        game.Run(() => Assert.True(first.GetRelationship(second).FriendLevel > 0));

        // descriptions of the person and of the household
        this.PressTab(Ui("Description"));
        game.Run(() => {
            var fields = this.Creator.GetChildren<TextField>(regardGrandchildren: true).ToArray();
            fields[0].SetText("Likes tea.");
            fields[1].SetText("The Testers.");
            Assert.Equal("Likes tea.", second.Description);
            Assert.Equal("The Testers.", household.Description);
        });

        // a ctrl-click on a member deletes them; deleting the last one ends the household and returns to the map
        foreach (var person in new[] { first, second }) {
            game.Run(() => {
                GameFixture.HoldKeys(Keys.LeftControl);
                var button = this.Creator.GetChildren<Button>(regardGrandchildren: true).First(b => b.GetChildren<Image>().Any(i => (i.GetTextureCallback?.Invoke(i) ?? i.Texture)?.Texture == person.Portrait));
                button.OnPressed(button);
                GameFixture.HoldKeys();
                Assert.DoesNotContain(person, household.Members);
            });
        }
        game.WaitUntil(() => GameImpl.Instance.Mode == GameImpl.GameMode.SelectHousehold && GameImpl.Instance.UiSystem.Get("Transition") == null);
        game.Run(() => Assert.DoesNotContain(household, GameImpl.Instance.CurrentMap.GetHouseholds()));
    }

    [Fact]
    public void ExportAndFinishHousehold() {
        var person = this.OpenCreator("HouseholdExport");
        this.CompletePerson(person, "Ada", "Exporter");
        this.PressTab(Ui("Description"));
        game.Run(() => this.Creator.GetChildren<TextField>(regardGrandchildren: true).Last().SetText("Exported by a test."));

        // export writes the household to Custom Households, where the import menu finds it
        game.Press("CharacterCreator", Ui("Export"));
        this.Export("Exporters");
        game.Run(() => {
            var (_, exported, name, custom) = Household.GetExportedHouseholds().Single(h => h.LocalizedName == "Exporters");
            Assert.True(custom);
            Assert.Equal("Ada Exporter", exported.Members.Single().FullName);
            Assert.Equal(person.Household.Money, exported.Money);
            Assert.Equal("Exported by a test.", exported.Description);
        });

        // done asks first, then play starts
        game.Press("CharacterCreator", Ui("Done"));
        game.Run(() => Assert.Contains(Ui("CharacterCreatorDoneAreYouSure", "Exporter"), this.Texts("AreYouSure")));
        game.Press("AreYouSure", Ui("Yes"));
        game.WaitUntil(() => GameImpl.Instance.Mode == GameImpl.GameMode.InGameHousehold && GameImpl.Instance.UiSystem.Get("Transition") == null);
        game.Run(() => Assert.Null(CharacterCreator.Active));
    }

    [Fact]
    public void ExportAndImportLotDesign() {
        var home = game.CreateHousehold("HouseholdLotDesign");
        var money = game.Run(() => GameImpl.Instance.CurrentHousehold.Money);
        this.PressBuildButton();
        game.Run(() => this.PlaceRequirements(home));
        // export the design under a name of its own
        game.Press("InGameUi", Ui("Export"));
        this.Export("Starter");
        game.Run(() => Assert.True(File.Exists(Path.Combine(game.GameDir, "Custom Lots", "Starter.json"))));

        // on an empty lot built on without a household, once it has what a home needs, the design replaces it
        this.PressBuildButton();
        this.GoToMap();
        var lot = this.EmptyLot();
        this.ClickOnMap(lot.Area.Center.ToVector2());
        game.Press("MapSelection", Ui("Build"));
        game.WaitUntil(() => GameImpl.Instance.Mode == GameImpl.GameMode.BuildOnly && GameImpl.Instance.UiSystem.Get("Transition") == null);
        game.Run(() => {
            this.PlaceRequirements(lot, new Point(6, 8), new Point(1, 1));
            // the requirements are replaced, not added to
            GameImpl.Instance.CurrentMap.AddObject(FurnitureType.Types["SimpleToilet"].Construct<Furniture>(FurnitureType.Types["SimpleToilet"].Settings.DefaultColors, lot.Map, lot.Area.Location.ToVector2() + new Vector2(8.5f)));
        });
        game.Press("InGameUi", Ui("Import"));
        // the menu lists the design with its size, price and a preview drawn of it
        game.Run(() => Assert.Contains(this.Texts("ImportMenu"), t => t.StartsWith("Starter\n" + Ui("LotSize", 3, 1))));
        game.WaitUntil(() => GameImpl.Instance.UiSystem.Get("ImportMenu").Element.GetChildren<Image>(regardGrandchildren: true).Any(i => i.Texture?.Texture is RenderTarget2D));
        this.PressButton("ImportMenu", b => b.Text?.Text == Ui("Import") && HasText(b.Parent, t => t.StartsWith("Starter\n")));
        game.WaitUntil(() => GameImpl.Instance.UiSystem.Get("ImportMenu") == null);
        game.Run(() => {
            Assert.Equal("Starter", lot.Name);
            Assert.Equal(new[] { "Mailbox", "TrashBin" }, this.FurnitureOn(lot));
            var mailbox = lot.GetObjects<Furniture>().Single(f => f.Type.Settings.Name == "Mailbox");
            var bin = lot.GetObjects<Furniture>().Single(f => f.Type.Settings.Name == "TrashBin");
            Assert.Equal(new Vector2(2, 0), bin.Position - mailbox.Position);
            // the household's own lot and money are untouched
            Assert.Equal(new[] { "Mailbox", "TrashBin" }, this.FurnitureOn(home));
            Assert.Equal(money, home.Household.Money);
        });
    }

    [Fact]
    public void CreateLotWithWorldEditing() {
        this.StartGame("HouseholdEditWorld");
        var lot = this.EmptyLot();
        this.ClickOnMap(lot.Area.Center.ToVector2());
        game.Press("MapSelection", Ui("Build"));
        game.WaitUntil(() => GameImpl.Instance.Mode == GameImpl.GameMode.BuildOnly && GameImpl.Instance.UiSystem.Get("Transition") == null);
        game.Run(() => Assert.True(this.ToolButton(nameof(LotTool)).IsHidden));
        game.Run(() => Assert.True(Debug.TryCheat("EditWorld")));
        // the lot tool appears; dragging over free ground makes a lot there
        this.PressButton("InGameUi", b => b == this.ToolButton(nameof(LotTool)));
        var count = game.Run(() => GameImpl.Instance.CurrentMap.GetLots().Count());
        // a plain click, or a drag along one row, marks no area and adds no lot
        this.Frames(F(new Vector2(3, 42), false), F(new Vector2(3, 42), true), F(new Vector2(3, 42), false));
        this.Frames(F(new Vector2(3, 42), true), F(new Vector2(9, 42), true), F(new Vector2(9, 42), false));
        game.Run(() => Assert.Equal(count, GameImpl.Instance.CurrentMap.GetLots().Count()));
        this.Frames(F(new Vector2(3, 42), false), F(new Vector2(3, 42), true), F(new Vector2(6, 44), true), F(new Vector2(9, 46), true), F(new Vector2(9, 46), false));
        game.Run(() => {
            Assert.Equal(count + 1, GameImpl.Instance.CurrentMap.GetLots().Count());
            Assert.Contains(GameImpl.Instance.CurrentMap.GetLots(), l => l.Area == new Rectangle(3, 42, 6, 4));
            this.PlaceRequirements(lot);
        });
        // back on the map, the new lot is an empty residential lot like the others
        this.GoToMap();
        this.ClickOnMap(new Vector2(6, 44));
        game.Run(() => {
            Assert.Equal(new Rectangle(3, 42, 6, 4), MapSelectUi.SelectedLot.Area);
            Assert.Contains($"{LotType.Types["Residential"].DisplayName} (6x4)", this.Texts("MapSelection"));
            Assert.Equal(new[] { Ui("CreateHousehold"), Ui("ImportHousehold"), Ui("Build") }, this.PanelButtons());
        });
    }

    [Fact]
    public void MoveLotContents() {
        var lot = game.CreateHousehold("HouseholdMoveLot");
        this.PressBuildButton();
        game.Run(() => this.PlaceRequirements(lot));
        var center = lot.Area.Location.ToVector2() + lot.Area.Size.ToVector2() / 2 + new Vector2(0.5f);
        Vector2 At(float x, float y) => lot.Area.Location.ToVector2() + new Vector2(x, y);
        this.PressButton("InGameUi", b => b == this.ToolButton(nameof(MoveLotTool)));

        // the contents lift off the lot when the cursor is over it, follow the cursor and are placed with a click
        this.Frames(F(center, false));
        game.Run(() => Assert.Empty(this.FurnitureOn(lot)));
        this.Frames(F(center + new Vector2(2, 1), false), F(center + new Vector2(2, 1), true), F(center + new Vector2(2, 1), false));
        game.Run(() => {
            Assert.Same(Tool.MoveTool, GameImpl.Instance.CurrentTool);
            Assert.Equal(At(6.5f, 4.5f), this.Find(lot, "Mailbox").Position);
            Assert.Equal(At(8.5f, 4.5f), this.Find(lot, "TrashBin").Position);
        });

        // R turns them a quarter clockwise within the lot's area: what was a row is now a column, on the same tiles as the floor turned with it
        this.PressButton("InGameUi", b => b == this.ToolButton(nameof(MoveLotTool)));
        this.Frames(F(center, false), F(center, false, Keys.R), F(center, true), F(center, false));
        game.Run(() => {
            Assert.Equal(At(8.5f, 6.5f), this.Find(lot, "Mailbox").Position);
            Assert.Equal(At(8.5f, 8.5f), this.Find(lot, "TrashBin").Position);
        });

        // lifted, moved and turned, then the tool closed: everything goes back where it was
        this.PressButton("InGameUi", b => b == this.ToolButton(nameof(MoveLotTool)));
        this.Frames(F(center, false), F(center + new Vector2(1, 2), false, Keys.R));
        game.Run(() => Assert.False(GameImpl.Instance.CanSwitchGameModes()));
        this.PressButton("InGameUi", b => b == this.ToolButton(nameof(MoveTool)));
        game.Run(() => {
            Assert.Equal(At(8.5f, 6.5f), this.Find(lot, "Mailbox").Position);
            Assert.Equal(At(8.5f, 8.5f), this.Find(lot, "TrashBin").Position);
            Assert.True(GameImpl.Instance.CanSwitchGameModes());
        });
    }

    private static string Ui(string key, params object[] args) => Localization.Get(LnCategory.Ui, key, args);

    private static readonly FieldInfo AttachedTooltip = typeof(Element).GetField("AttachedTooltip", BindingFlags.NonPublic | BindingFlags.Instance);

    /// <summary>The first line of the tooltip shown when the element is hovered.</summary>
    private static string TooltipText(Element element) {
        try {
            return ((Tooltip) AttachedTooltip.GetValue(element))?.Paragraphs.FirstOrDefault()?.Text;
        } catch (NullReferenceException) {
            // some tooltip texts read the UI they are shown in, which a tooltip that isn't shown has none of
            return null;
        }
    }

    private static bool HasText(Element element, string text) => HasText(element, t => t == text);

    private static bool HasText(Element element, Func<string, bool> text) => element.GetChildren<Paragraph>(regardGrandchildren: true).Any(p => p.Text != null && text(p.Text));

    private Element Creator => GameImpl.Instance.UiSystem.Get("CharacterCreator").Element;

    private string[] Texts(string root) => GameImpl.Instance.UiSystem.Get(root).Element.GetChildren<Paragraph>(regardGrandchildren: true).Select(p => p.Text).ToArray();

    private string[] PanelButtons() => GameImpl.Instance.UiSystem.Get("MapSelection").Element.GetChildren<Panel>().First(p => !p.IsHidden && p.GetChildren<Button>().Any())
        .GetChildren<Button>().Select(b => b.Text.Text).ToArray();

    private Button CreatorButton(string text) => this.Creator.GetChildren<Button>(regardGrandchildren: true).First(b => b.Text?.Text == text);

    private Button ToolButton(string name) => GameImpl.Instance.UiSystem.Get("InGameUi").Element.GetChildren<Button>(regardGrandchildren: true).First(b => TooltipText(b) == Ui(name));

    private Button InGameMenuButton(string text) {
        Menus.OpenInGameMenu(GameImpl.Instance.UiSystem.GetRootElements().First().Element);
        var button = GameImpl.Instance.UiSystem.Get("InGameMenu").Element.GetChildren<Button>(regardGrandchildren: true).First(b => b.Text?.Text == text);
        GameImpl.Instance.UiSystem.Remove("InGameMenu");
        return button;
    }

    /// <summary>The colour swatches of the creator's colour pickers, in the order they are shown.</summary>
    private IEnumerable<Group> Swatches() => this.Creator.GetChildren<Group>(g => g.OnPressed != null, true);

    /// <summary>Presses the button found in the named root once the screen's fade is over, as a click on it does.</summary>
    private void PressButton(string root, Func<Button, bool> match) {
        game.WaitUntil(() => GameImpl.Instance.UiSystem.Get("Transition") == null && GameImpl.Instance.UiSystem.Get(root) != null);
        game.Run(() => {
            var button = GameImpl.Instance.UiSystem.Get(root).Element.GetChildren<Button>(regardGrandchildren: true).First(match);
            Assert.False(button.IsDisabled, "the button is disabled");
            button.OnPressed(button);
        });
    }

    private void PressTab(string title) => this.PressButton("CharacterCreator", b => TooltipText(b) == title);

    /// <summary>Picks an entry of one of the creator's dropdowns.</summary>
    private void PressOption(string text) {
        var option = this.Creator.GetChildren<Dropdown>(regardGrandchildren: true).SelectMany(d => d.Panel.GetChildren<Paragraph>()).First(p => p.Text == text);
        option.OnPressed(option);
    }

    private void PickMainTraits(Person person) {
        var majors = PersonalityType.Types.Values.Where(t => t.Category == PersonalityType.TypeCategory.Major).ToArray();
        foreach (var button in this.Creator.GetChildren<Button>(regardGrandchildren: true).ToArray()) {
            var type = majors.FirstOrDefault(t => button.GetChildren<Image>().Any(i => i.Texture == t.Texture));
            if (type != null && person.CanApplyPersonality(type) && person.PersonalityTypes.Count(t => t.Category == PersonalityType.TypeCategory.Major) < PersonalityType.MaxMajorsPerPerson[person.Age])
                button.OnPressed(button);
        }
    }

    private void CompletePerson(Person person, string first, string last) {
        this.PressTab(Localization.Get(LnCategory.Clothes, "Person"));
        game.Run(() => {
            var fields = this.Creator.GetChildren<TextField>(regardGrandchildren: true).ToArray();
            fields[0].SetText(first);
            fields[1].SetText(last);
            this.PickMainTraits(person);
            Assert.True(CharacterCreator.IsPersonComplete(person));
        });
    }

    /// <summary>Names an export in the export menu and confirms it, then closes the info that follows.</summary>
    private void Export(string name) {
        game.WaitUntil(() => GameImpl.Instance.UiSystem.Get("ExportMenu") != null);
        game.Run(() => GameImpl.Instance.UiSystem.Get("ExportMenu").Element.GetChildren<TextField>(regardGrandchildren: true).Single().SetText(name));
        game.Press("ExportMenu", Ui("Done"));
        game.WaitUntil(() => GameImpl.Instance.UiSystem.Get("ExportInfo") != null);
        game.Run(() => {
            Assert.Contains(Ui("ExportedInfo", name + ".json"), this.Texts("ExportInfo"));
            GameImpl.Instance.UiSystem.Remove("ExportInfo");
        });
    }

    private Button ImportButton(string name) {
        var menu = GameImpl.Instance.UiSystem.Get("ImportMenu").Element;
        return menu.GetChildren<Button>(regardGrandchildren: true).First(b => b.Text?.Text == Ui("Import") && HasText(b.Parent, t => t.StartsWith(name + "\n")));
    }

    private void PressImport(string name) {
        game.WaitUntil(() => GameImpl.Instance.UiSystem.Get("ImportMenu") != null);
        game.Run(() => {
            var button = this.ImportButton(name);
            Assert.False(button.IsDisabled, $"importing {name} is disabled");
            button.OnPressed(button);
        });
    }

    /// <summary>Starts a new game and imports the bundled household onto the first empty residential lot, deleting the visitors they were.</summary>
    private Lot ImportParkers(string save) {
        this.StartGame(save);
        var lot = this.EmptyLot();
        this.ClickOnMap(lot.Area.Center.ToVector2());
        game.Press("MapSelection", Ui("ImportHousehold"));
        game.Run(() => Assert.Contains(this.Texts("ImportMenu"), t => t == Localization.Get(LnCategory.Names, "ParkerDescription")));
        this.PressImport("The Parkers");
        game.WaitUntil(() => GameImpl.Instance.UiSystem.Get("AreYouSure") != null || lot.Household != null);
        if (game.Run(() => GameImpl.Instance.UiSystem.Get("AreYouSure") != null))
            game.Press("AreYouSure", Ui("DeleteVisitors"));
        game.WaitUntil(() => lot.Household != null && GameImpl.Instance.UiSystem.Get("ImportMenu") == null);
        return lot;
    }

    private Person OpenCreator(string save) {
        this.StartGame(save);
        this.ClickOnMap(this.EmptyLot().Area.Center.ToVector2());
        game.Press("MapSelection", Ui("CreateHousehold"));
        game.WaitUntil(() => GameImpl.Instance.Mode == GameImpl.GameMode.CharacterCreation && GameImpl.Instance.UiSystem.Get("CharacterCreator") != null && GameImpl.Instance.UiSystem.Get("Transition") == null);
        return game.Run(() => GameImpl.Instance.CurrentHousehold.Members.Single());
    }

    /// <summary>Starts a new game and skips the hints, as a player does.</summary>
    private void StartGame(string save) {
        game.StartNewGame(save);
        game.WaitUntil(() => GameImpl.Instance.UiSystem.Get("Hint") != null);
        game.Run(() => GameImpl.Instance.UiSystem.Get("Hint").Element.GetChildren<Checkbox>(regardGrandchildren: true).Single().Checked = true);
        game.Press("Hint", Ui("Okay"));
        game.WaitUntil(() => GameImpl.Instance.UiSystem.Get("Hint") == null);
    }

    private Lot EmptyLot() => game.Run(() => GameImpl.Instance.CurrentMap.GetLots().First(l => l.Type.IsResidential && l.Household == null));

    private void GoToMap() {
        game.Run(() => Menus.OpenInGameMenu(GameImpl.Instance.UiSystem.GetRootElements().First().Element));
        game.Press("InGameMenu", Ui("GoToMap"));
        game.WaitUntil(() => GameImpl.Instance.Mode == GameImpl.GameMode.SelectHousehold && GameImpl.Instance.UiSystem.Get("Transition") == null);
    }

    /// <summary>Presses the top bar's build button (the one showing the hammer icon), which opens and closes build mode.</summary>
    private void PressBuildButton() => this.PressButton("InGameUi", b => b.GetChildren<Image>().Any(i => i.Texture?.Texture == TextureHandler.UiTexture[5, 2].Texture && i.Texture.Area == TextureHandler.UiTexture[5, 2].Area));

    /// <summary>Places what a residential lot needs (a mailbox and a trash can) on tiles of the lot, as the furniture tool places them (in the middle of the tile).</summary>
    private void PlaceRequirements(Lot lot, Point? mailbox = null, Point? bin = null) {
        foreach (var (name, pos) in new[] { ("Mailbox", mailbox ?? new Point(4, 3)), ("TrashBin", bin ?? new Point(6, 3)) }) {
            var type = FurnitureType.Types[name];
            lot.Map.AddObject(type.Construct<Furniture>(type.Settings.DefaultColors, lot.Map, (lot.Area.Location + pos).ToVector2() + new Vector2(0.5f)));
        }
        Assert.True(lot.AreRequirementsMet());
    }

    private string[] FurnitureOn(Lot lot) => lot.GetObjects<Furniture>().Select(f => f.Type.Settings.Name).Order().ToArray();

    private Furniture Find(Lot lot, string type) => lot.GetObjects<Furniture>().Single(f => f.Type.Settings.Name == type);

    // A test has no mouse to move: a frame below sets what the input handler read (GameFixture.SetInput) and gives the
    // part of the game that reads clicks its update, as the game does after reading input.
    private static void SetMouse(Vector2 world, bool down, params Keys[] keys) => GameFixture.SetInput(world.ToScreenPos(), down, keys);

    /// <summary>A click on a spot of the map in household selection.</summary>
    private void ClickOnMap(Vector2 world) => game.Run(() => {
        SetMouse(world, false);
        SetMouse(world, true);
        MapSelectUi.Update(new GameTime());
    });

    /// <summary>A click on the ground in play opens the menu of what the person can do there: the ground's actions the person may execute.</summary>
    private void ClickGround(Person person, Vector2 world) => game.Run(() => GameFixture.OpenActionMenu(ActionInfo.FromLocation(person, person.Map, world), ObjectCategory.Ground));

    /// <summary>Frames of mouse input at world positions (and keys held), each followed by the current tool's update.</summary>
    private void Frames(params (Vector2 world, bool down, Keys[] keys)[] frames) => game.Run(() => {
        foreach (var (world, down, keys) in frames) {
            SetMouse(world, down, keys ?? []);
            GameImpl.Instance.CurrentTool.Update(new GameTime());
        }
    });

    private static (Vector2, bool, Keys[]) F(Vector2 world, bool down, params Keys[] keys) => (world, down, keys);

}
