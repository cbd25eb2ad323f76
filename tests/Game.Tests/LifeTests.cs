using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MLEM.Misc;
using MLEM.Startup;
using MLEM.Ui;
using MLEM.Ui.Elements;
using Newtonsoft.Json.Linq;
using TinyLife;
using TinyLife.Actions;
using TinyLife.Emotions;
using TinyLife.Goals;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Tools;
using TinyLife.Uis;
using TinyLife.Utilities;
using TinyLife.World;
using Xunit;
using Debug = TinyLife.Debug;
using StatType = TinyLife.Tools.PlayModeTool.StatType;

namespace Game.Tests;

/// <summary>Play mode as a household lives it: the view, the people's panels, the menus and what happens over their lives.</summary>
[Collection("Game")]
public class LifeTests(GameFixture game) {

    [Fact]
    public void ViewControlsChangeWallsFloorsCameraAndGrid() {
        var lot = game.CreateHousehold("LifeView");
        game.Run(() => {
            Options.Instance.WallMode = WallDisplay.Up;
            Options.Instance.CurrentFloor = 0;
            Options.Instance.CameraRotation = Direction2.Up;
        });

        // End lowers the walls a step, Home raises them; the wall icons pick a mode
        game.PressKey(Keys.End);
        Assert.Equal(WallDisplay.Auto, game.Run(() => Options.Instance.WallMode));
        game.PressKey(Keys.End);
        game.PressKey(Keys.End);
        Assert.Equal(WallDisplay.Down, game.Run(() => Options.Instance.WallMode));
        game.PressKey(Keys.Home);
        Assert.Equal(WallDisplay.Auto, game.Run(() => Options.Instance.WallMode));
        PressImage(TextureHandler.UiTexture[7 + (int) WallDisplay.Up, 0]);
        Assert.Equal(WallDisplay.Up, game.Run(() => Options.Instance.WallMode));

        // Page Up and Page Down, or the arrows, change the floor within 0 to 4
        game.PressKey(Keys.PageUp);
        PressImage(TextureHandler.UiTexture[0, 6]);
        Assert.Equal(2, game.Run(() => Options.Instance.CurrentFloor));
        PressImage(TextureHandler.UiTexture[1, 6]);
        game.PressKey(Keys.PageDown);
        game.PressKey(Keys.PageDown);
        Assert.Equal(0, game.Run(() => Options.Instance.CurrentFloor));

        // C turns the camera clockwise, Shift+C back, as do the rotate icons
        game.PressKey(Keys.C);
        Assert.Equal(Direction2.Right, game.Run(() => Options.Instance.CameraRotation));
        game.PressKey(Keys.LeftShift, Keys.C);
        PressImage(TextureHandler.UiTexture[14, 4]);
        Assert.Equal(Direction2.Left, game.Run(() => Options.Instance.CameraRotation));
        PressImage(TextureHandler.UiTexture[15, 4]);

        // the arrow keys move the camera and the mouse wheel zooms it where the cursor is
        var (looking, scale) = game.Run(() => (GameImpl.Instance.Camera.LookingPosition, GameImpl.Instance.Camera.Scale));
        game.PressKey(Keys.Right);
        Assert.True(game.Run(() => GameImpl.Instance.Camera.LookingPosition.X) > looking.X);
        game.Run(() => Mouse.SetPosition(640, 300));
        game.WaitUntil(() => MlemGame.Input.MousePosition == new Point(640, 300) && !GameImpl.Instance.IsCursorOnUi());
        Scroll(1);
        Assert.True(game.Run(() => GameImpl.Instance.Camera.Scale) > scale);
        Scroll(-1);
        Scroll(-1);
        Assert.True(game.Run(() => GameImpl.Instance.Camera.Scale) < scale);

        // G shows and hides the build grid, in build mode only
        var grid = game.Run(() => Options.Instance.ShowBuildModeGrid);
        game.PressKey(Keys.G);
        Assert.Equal(grid, game.Run(() => Options.Instance.ShowBuildModeGrid));
        PlaceRequiredFurniture(lot);
        PressImageButton(TextureHandler.UiTexture[5, 2]);
        game.PressKey(Keys.G);
        Assert.Equal(!grid, game.Run(() => Options.Instance.ShowBuildModeGrid));
        game.PressKey(Keys.G);
        PressImageButton(TextureHandler.UiTexture[5, 2]);

        // the view is kept in the options file
        var saved = JObject.Parse(File.ReadAllText(Path.Combine(game.GameDir, "Options.json")));
        Assert.Equal((int) WallDisplay.Up, (int) saved[nameof(Options.WallMode)]);
        Assert.Equal((int) Direction2.Up, (int) saved[nameof(Options.CameraRotation)]);
        Assert.Equal(grid, (bool) saved[nameof(Options.ShowBuildModeGrid)]);
    }

    [Fact]
    public void SelectSwitchAndFollowHouseholdMembers() {
        game.CreateHousehold("LifeSelect");
        var (anna, ben) = game.Run(() => (GameImpl.Instance.CurrentHousehold.Members.Single(), AddMember()));
        Assert.Same(anna, Selected());

        // Tab goes to the next member and wraps around
        game.PressKey(Keys.Tab);
        Assert.Same(ben, Selected());
        game.PressKey(Keys.Tab);
        Assert.Same(anna, Selected());

        // a portrait selects its person; pressing the selected one follows them with the camera
        var portrait = game.Run(() => FindAll<Button>(b => TooltipOf(b) == ben.FullNamePronouns).Single());
        game.Run(() => portrait.OnPressed(portrait));
        Assert.Same(ben, Selected());
        Assert.Null(game.Run(() => GameImpl.Instance.FollowingPerson));
        game.Run(() => portrait.OnPressed(portrait));
        Assert.Same(ben, game.Run(() => GameImpl.Instance.FollowingPerson));
        game.WaitUntil(() => Vector2.Distance(GameImpl.Instance.Camera.LookingPosition, ben.VisualPosition.ToScreenPos(ben.Floor, false, true, false) - new Vector2(0, Tile.Height)) < 1);

        // the panels show the selected person, and moving the camera stops following
        OpenTab(StatType.About);
        Assert.Contains(StatsTexts(), t => t == Text("DaysLived", ben.DaysLived));
        game.PressKey(Keys.Up);
        Assert.Null(game.Run(() => GameImpl.Instance.FollowingPerson));
    }

    [Fact]
    public void EmotionsTabListsModifiers() {
        game.CreateHousehold("LifeEmotions");
        Cheat("Emotionless");
        OpenTab(StatType.Emotions);
        Assert.Contains(Text("NoEmotions"), StatsTexts());

        // a strong modifier sets the emotion the badge shows and is listed with its amount
        Cheat("Emotion GoodFood 8 2");
        game.WaitUntil(() => Selected().Emotion == EmotionType.Happy);
        var texts = StatsTexts();
        Assert.Contains(EmotionModifier.GoodFood.GetDisplayName(Selected().EmotionModifiers.Single()), texts);
        Assert.Contains($"+8 {Localization.Get(LnCategory.Emotions, "Happy")}", texts);
        Assert.Contains(FindAll<Paragraph>(p => true), p => p.Text == Localization.Get(LnCategory.Emotions, "Happy"));
        Cheat("Emotionless");
        Assert.Contains(Text("NoEmotions"), StatsTexts());
    }

    [Fact]
    public void SkillsTabShowsLevels() {
        game.CreateHousehold("LifeSkills");
        OpenTab(StatType.Skills);
        game.Run(() => Selected().Skills.Clear());
        OpenTab(StatType.Needs);
        OpenTab(StatType.Skills);
        Assert.Contains(Text("NoSkills"), StatsTexts());

        Cheat("Skill Cooking 3");
        Cheat("Skill Humor 1");
        OpenTab(StatType.Needs);
        OpenTab(StatType.Skills);
        var texts = StatsTexts();
        var cooking = Array.IndexOf(texts, Localization.Get(LnCategory.Skills, "Cooking"));
        var humor = Array.IndexOf(texts, Localization.Get(LnCategory.Skills, "Humor"));
        // the highest level comes first, followed by its level number
        Assert.True(cooking >= 0 && cooking < humor, string.Join(", ", texts));
        Assert.Contains("3", texts);
    }

    [Fact]
    public void RelationshipsTabListsKnownPeople() {
        game.CreateHousehold("LifeRelations");
        var other = game.Run(() => GameImpl.Instance.CurrentMap.GetPeople().First(p => p.Household == null && Selected().GetRelationship(p, false) == null));
        OpenTab(StatType.Relationships);
        var name = other.FullName.Replace(" ", "");
        Cheat($"Friendship {name} 0.5");
        OpenTab(StatType.About);
        OpenTab(StatType.Relationships);
        Assert.Contains(other.FullNamePronouns, StatsTexts());
        game.Run(() => Assert.Equal(RelationshipType.Friends, Selected().GetRelationship(other, false).Type));
        game.Run(() => {
            // a memory of the relationship that is added again replaces the one before
            var rel = Selected().GetRelationship(other, false);
            rel.AddMemory<Memory>(MemoryType.HadFirstKiss);
            rel.AddMemory<Memory>(MemoryType.HadFirstKiss);
            Assert.Single(rel.GetMemories<Memory>(MemoryType.HadFirstKiss));
            // of the actions done, the newest are kept and the oldest forgotten
            var done = MemoryType.ActionDone[ActionType.Talk];
            var time = Selected().Map.Time;
            foreach (var hours in new[] {3, 2, 1})
                Selected().AddMemory<Memory>(done, null, 2, time - TimeSpan.FromHours(hours));
            Assert.Equal(new[] {time - TimeSpan.FromHours(2), time - TimeSpan.FromHours(1)}, Selected().GetMemories<Memory>(done).Select(m => m.TimeOccured).Order());
        });

        Cheat($"Forget {name}");
        OpenTab(StatType.About);
        OpenTab(StatType.Relationships);
        Assert.DoesNotContain(other.FullNamePronouns, StatsTexts());
    }

    [Fact]
    public void JobTabShowsTheJobAndSendsToWork() {
        game.CreateHousehold("LifeJob");
        OpenTab(StatType.Job);
        Assert.Contains(Text("NoJob"), StatsTexts());

        // a job found by phone; a new game starts on a Sunday morning, a day off for office work
        var person = game.Run(() => Selected());
        UseFromMenu(person, ActionType.GetJobPhone, argument: "<b>" + JobType.Businessperson.GetDisplayName(0) + "</b>");
        game.WaitUntil(() => person.Jobs.Any(), 60);
        Assert.Contains(Text("GotJob", person.FirstName, JobType.Businessperson.GetDisplayName()), game.Run(NotificationTexts));
        var work = game.Run(() => FindAll<Button>(b => b.Text?.Text == ActionType.Work.GetDisplayName(ActionInfo.FromSelf(Selected()), false)).Single());
        Assert.Contains(StatsTexts(), t => t.Contains(JobType.Businessperson.GetDisplayName(0)));
        game.Run(() => Assert.True(work.IsDisabled));

        Cheat("Day Monday");
        Cheat("Time 9");
        game.WaitUntil(() => !work.IsDisabled);
        game.Run(() => work.OnPressed(work));
        game.WaitUntil(() => Selected().CurrentActions.Any(a => a is WorkAction));

        // the shift lasts until the end of work hours and pays for the hours worked
        var money = game.Run(() => GameImpl.Instance.CurrentHousehold.Money);
        game.Run(() => GameImpl.Instance.Speed = GameSpeed.VeryFast);
        Cheat("ExtremelyFast");
        try {
            // choices that come up at work are answered as a player does
            game.WaitUntil(() => {
                if (Ui.Get("ActionPrompt") is { } prompt) {
                    Assert.DoesNotContain(prompt.Element.GetChildren<Paragraph>(regardGrandchildren: true), p => p.Text.Contains("??"));
                    var choice = prompt.Element.GetChildren<Button>(b => !b.IsDisabled, true).First();
                    choice.OnPressed(choice);
                }
                return !Selected().AllActions.Any(a => a is WorkAction);
            }, 120);
        } finally {
            Cheat("ExtremelyFast");
        }
        Assert.True(game.Run(() => GameImpl.Instance.CurrentHousehold.Money) > money);

        // quitting by phone asks first
        UseFromMenu(person, ActionType.QuitJobPhone);
        game.WaitUntil(() => Ui.Get("ActionPrompt") != null, 60);
        game.Run(() => Assert.Contains(Ui.Get("ActionPrompt").Element.GetChildren<Paragraph>(regardGrandchildren: true), p => p.Text == Text("QuitJobAreYouSure", person.FirstName, JobType.Businessperson.GetDisplayName())));
        game.Press("ActionPrompt", Text("Yes"));
        game.WaitUntil(() => !person.Jobs.Any());
        Assert.Contains(Text("NoJob"), StatsTexts());
        game.Run(() => GameImpl.Instance.Speed = GameSpeed.Regular);
    }

    [Fact]
    public void LifeGoalIsChosenAndAbandoned() {
        game.CreateHousehold("LifeGoals");
        OpenTab(StatType.LifeGoal);
        Assert.Contains(Text("NoLifeGoal"), StatsTexts());

        // the selection lists the goals for adults and pauses the game while it is open
        game.Press("InGameUi", Text("SelectLifeGoal"));
        game.WaitUntil(() => Ui.Get("SelectLifeGoal") != null);
        var goal = LifeGoal.Goals["Chef"];
        game.Run(() => {
            Assert.Equal(GameSpeed.Paused, GameImpl.Instance.Speed);
            var names = Ui.Get("SelectLifeGoal").Element.GetChildren<Paragraph>(regardGrandchildren: true).Select(p => p.Text).ToArray();
            Assert.Contains("<b>" + Localization.Get(LnCategory.Goals, "Chef"), names);
            Assert.DoesNotContain("<b>" + Localization.Get(LnCategory.Goals, "SmartKid"), names);
            var button = Ui.Get("SelectLifeGoal").Element.GetChildren<Button>(b => b.GetChildren<Paragraph>().Any(p => p.Text == "<b>" + Localization.Get(LnCategory.Goals, "Chef")), true).Single();
            button.OnPressed(button);
        });
        game.WaitUntil(() => Selected().LifeGoal?.Goal == goal && Ui.Get("SelectLifeGoal") == null);
        Assert.Contains(Text("Goals") + ":", StatsTexts());

        // abandoning asks first
        game.Press("InGameUi", Text("AbandonLifeGoal"));
        game.Press("AbandonLifeGoal", Text("Yes"));
        game.WaitUntil(() => Selected().LifeGoal == null);
        Assert.Contains(Text("NoLifeGoal"), StatsTexts());

        // going through every stage grants the reward trait, and the goal is then shown as done
        game.Run(() => Selected().LifeGoal = new LifeGoal.Instance(Selected(), goal));
        for (var i = 0; i < goal.Stages.Length; i++)
            Cheat("LifeGoal Advance");
        game.Run(() => {
            Assert.Null(Selected().LifeGoal);
            Assert.Contains(goal.RewardPersonality, Selected().PersonalityTypes);
        });
        Assert.Contains(Text("LifeGoalCompleted", Selected().FullName, Localization.Get(LnCategory.Goals, "Chef"), Localization.Get(LnCategory.Personalities, goal.RewardPersonality.Name)), game.Run(NotificationTexts));
        game.Press("InGameUi", Text("SelectLifeGoal"));
        game.WaitUntil(() => Ui.Get("SelectLifeGoal") != null);
        game.Run(() => {
            Assert.True(Ui.Get("SelectLifeGoal").Element.GetChildren<Button>(b => b.GetChildren<Paragraph>().Any(p => p.Text == "<b>" + Localization.Get(LnCategory.Goals, "Chef")), true).Single().IsDisabled);
            Ui.Remove("SelectLifeGoal");
        });
    }

    [Fact]
    public void AboutTabShowsAgeAndPersonality() {
        game.CreateHousehold("LifeAbout");
        game.Run(() => Selected().Description = "Likes tests.");
        OpenTab(StatType.About);
        var texts = StatsTexts();
        Assert.Contains(Text("AdultAge"), texts);
        Assert.Contains(Text("DaysLived", 0), texts);
        Assert.Contains("Likes tests.", texts);
        Cheat("AgeDays 3");
        game.WaitUntil(() => Stats().Contains(Text("DaysLived", 3)));
    }

    [Fact]
    public void AchievementsAreListedAndCompletedByPlay() {
        game.CreateHousehold("LifeAchievements");
        OpenInGameMenu();
        game.Press("InGameMenu", Text("Achievements"));
        var texts = game.Run(() => Ui.Get("Achievements").Element.GetChildren<Paragraph>(regardGrandchildren: true).Select(p => p.Text).ToArray());
        Assert.Contains(Text("NotCompletedAchievements"), texts);
        Assert.All(AchievementType.Types.Values, a => Assert.Contains("<b>" + a.DisplayName, texts));
        Assert.DoesNotContain(texts, t => t.Contains("??"));
        game.Run(() => Ui.Remove("Achievements"));
        game.Run(() => Ui.Remove("InGameMenu"));

        // learning every skill there is completes an achievement, with a notification
        Cheat("Multitalent");
        game.WaitUntil(() => GameImpl.Instance.Achievements.Single(a => a.Type.Name == "HaveEverySkill").Completed);
        Assert.Contains(Text("AchievementCompleted", Localization.Get(LnCategory.Achievements, "HaveEverySkill"), Localization.Get(LnCategory.Achievements, "HaveEverySkillDescription")), game.Run(NotificationTexts));
        OpenInGameMenu();
        game.Press("InGameMenu", Text("Achievements"));
        game.Run(() => {
            var groups = Ui.Get("Achievements").Element.GetChildren<Group>(g => g.GetChildren<Paragraph>().Any(p => p.Text == Text("CompletedAchievements")), true);
            Assert.Contains(groups.Single().GetChildren<Paragraph>(regardGrandchildren: true), p => p.Text == "<b>" + Localization.Get(LnCategory.Achievements, "HaveEverySkill"));
            Ui.Remove("Achievements");
            Ui.Remove("InGameMenu");
        });
    }

    [Fact]
    public void NotificationsShowAndAreKeptInTheHistory() {
        game.CreateHousehold("LifeNotifications");
        Cheat("Ding");
        var texts = game.Run(NotificationTexts);
        Assert.Contains(texts, t => t.StartsWith("This is a test notification"));
        Assert.Contains(texts, t => t.StartsWith("This is a very important message"));

        // a click on a toast dismisses it
        game.Run(() => {
            var toast = FindAll<Panel>(p => p.OnPressed != null && p.GetChildren<Paragraph>().Any(t => t.Text.StartsWith("This is a test notification"))).Single();
            toast.OnPressed(toast);
        });
        game.WaitUntil(() => !NotificationTexts().Any(t => t.StartsWith("This is a test notification")));

        // the bell opens the history, which pauses the game, and clears it
        PressButtonWithTooltip(Text("NotificationHistory"));
        game.WaitUntil(() => Ui.Get("NotificationHistory") != null);
        game.Run(() => {
            Assert.Equal(GameSpeed.Paused, GameImpl.Instance.Speed);
            var history = Ui.Get("NotificationHistory").Element.GetChildren<Paragraph>(regardGrandchildren: true).Select(p => p.Text).ToArray();
            Assert.Contains(history, t => t.StartsWith("This is a test notification"));
            Assert.Contains(history, t => t.StartsWith("This is a warning"));
        });

        // the history is kept with the save
        game.Run(() => SaveHandler.Save(GameImpl.Instance));
        Assert.Contains("This is a warning", File.ReadAllText(Path.Combine(game.GameDir, "Saves", "LifeNotifications", "NotificationHistory.dat")));
        game.Press("NotificationHistory", Text("ClearNotifications"));
        game.WaitUntil(() => Ui.Get("NotificationHistory") == null);
        PressButtonWithTooltip(Text("NotificationHistory"));
        game.WaitUntil(() => Ui.Get("NotificationHistory") != null);
        game.Run(() => {
            Assert.DoesNotContain(Ui.Get("NotificationHistory").Element.GetChildren<Paragraph>(regardGrandchildren: true), p => p.Text.StartsWith("This is"));
            Ui.Remove("NotificationHistory");
        });
    }

    [Fact]
    public void BillsComeByMailAndArePaidAtTheMailbox() {
        var lot = game.CreateHousehold("LifeBills");
        PlaceRequiredFurniture(lot);
        var map = game.Run(() => GameImpl.Instance.CurrentMap);
        var household = game.Run(() => GameImpl.Instance.CurrentHousehold);
        // the time panel shows the household's money
        Assert.Contains(game.Run(() => household.Money.ToString("C")), game.Run(() => FindAll<Paragraph>(_ => true).Select(p => p.Text).ToArray()));

        // the bills are sent as Friday begins
        Cheat("Day Thursday");
        Cheat("Time 23.9");
        game.Run(() => GameImpl.Instance.Speed = GameSpeed.VeryFast);
        game.WaitUntil(() => map.MailToSend.OfType<BillsMail>().Any(), 60);
        var total = game.Run(() => map.MailToSend.OfType<BillsMail>().Single().Total);
        Assert.True(total > 0);

        // the mail carrier brings them to the mailbox in the morning
        Cheat("Time 5");
        game.WaitUntil(() => household.UnopenedMail.OfType<BillsMail>().Any(), 240);
        Assert.Contains(game.Run(NotificationTexts), t => t.StartsWith(Text("BillsBreakdown", "").Trim()));

        // the person pays them at the mailbox
        var money = game.Run(() => household.Money);
        var mailbox = game.Run(() => lot.Map.GetObjects<Furniture>((RectangleF) lot.Area).Single(f => f.Type.Settings.Name == "Mailbox"));
        UseFromMenu(mailbox, ActionType.PayBills);
        game.WaitUntil(() => !household.UnopenedMail.OfType<BillsMail>().Any(), 120);
        Assert.Equal(money - total, game.Run(() => household.Money), 0.01f);

        // a household short of money with no food gets a food parcel by mail, collected at the mailbox
        Cheat("Money 50");
        JustBeforeMidnight();
        game.WaitUntil(() => map.MailToSend.Any(m => m.GetType().Name == "EmergencyFoodMail"), 60);
        Cheat("Time 5");
        game.WaitUntil(() => household.UnopenedMail.OfType<FurnitureMail>().Any(), 240);
        Assert.Contains(Text("EmergencyFoodMail", household.Name), game.Run(NotificationTexts));
        var food = game.Run(() => household.UnopenedMail.OfType<FurnitureMail>().Single().Item);
        UseFromMenu(mailbox, ActionType.GetFurnitureMail, argument: game.Run(() => food.DisplayName));
        game.WaitUntil(() => !household.UnopenedMail.Any() && food.Map != null, 120);
        game.Run(() => GameImpl.Instance.Speed = GameSpeed.Regular);
    }

    [Fact]
    public void PregnancyBirthAgingAndDeath() {
        game.CreateHousehold("LifeFamily");
        var (mother, father) = game.Run(() => {
            var m = GameImpl.Instance.CurrentHousehold.Members.Single();
            m.PregnancyAbility = PregnancyAbility.GetPregnant;
            var f = AddMember();
            f.PregnancyAbility = PregnancyAbility.GetOthersPregnant;
            return (m, f);
        });
        Cheat("ExtremelyFast");
        try {
            // a pregnancy that is due goes into labor and the birth takes the mother out of town; only labor offers the birth
            bool Offered(Person p) => p.CanExecuteAction(ActionType.HaveBaby, ActionInfo.FromSelf(p)) == CanExecuteResult.Valid;
            Assert.False(game.Run(() => Offered(mother) || Offered(father)));
            Cheat("Pregnancy 1 " + father.FullName.Replace(" ", ""));
            Assert.True(game.Run(() => mother.IsPregnant && !Offered(mother)));
            game.Run(() => GameImpl.Instance.Speed = GameSpeed.VeryFast);
            game.WaitUntil(() => mother.IsInLabor && Offered(mother), 120);
            game.WaitUntil(() => Ui.Get("HadBaby") != null, 120);

            // the baby is named in a popup that pauses the game; its Okay button can be scrolled to
            var baby = game.Run(() => GameImpl.Instance.CurrentHousehold.Members.Single(p => p.Age == AgeGroup.Baby));
            game.Run(() => {
                Assert.Equal(GameSpeed.Paused, GameImpl.Instance.Speed);
                var root = Ui.Get("HadBaby").Element;
                var fields = root.GetChildren<TextField>(regardGrandchildren: true).ToArray();
                fields[0].SetText("Baby");
                fields[1].SetText(mother.LastName);
                PickMajorTraits(root, baby);
                var panel = root.GetChildren<Panel>().Single();
                panel.ScrollBar.CurrentValue = panel.ScrollBar.MaxValue;
            });
            game.Run(() => {
                var okay = Ui.Get("HadBaby").Element.GetChildren<Button>(b => b.Text?.Text == Text("Okay"), true).Single();
                Assert.True(okay.DisplayArea.Bottom <= GameImpl.Instance.GraphicsDevice.Viewport.Height, $"Okay at {okay.DisplayArea}");
                Assert.False(okay.IsDisabled);
                okay.OnPressed(okay);
            });
            game.WaitUntil(() => Ui.Get("HadBaby") == null);
            game.Run(() => {
                Assert.Equal("Baby " + mother.LastName, baby.FullName);
                Assert.False(mother.IsPregnant);
                Assert.Contains(baby, GameImpl.Instance.CurrentHousehold.Members);
            });

            // growing up: a birthday on the last day of the age, and the next day the baby becomes a child
            game.Run(() => {
                Tool.PlayModeTool.SetSelectedPerson(baby);
                GameImpl.Instance.Speed = GameSpeed.Regular;
            });
            var days = game.Run(() => baby.Age.GetDaysBeforeAging(baby.LifeSpan));
            Cheat($"AgeDays {days - 1 - game.Run(() => baby.CurrentAgeDays)}");
            JustBeforeMidnight();
            game.WaitUntil(() => baby.CurrentAgeDays == days);
            Assert.Contains(Text("Birthday", baby.FirstName), game.Run(NotificationTexts));
            JustBeforeMidnight();
            game.WaitUntil(() => Ui.Get("AgeUpInfo") != null, 60);
            Assert.Equal(AgeGroup.Child, game.Run(() => baby.Age));
            game.Run(() => PickMajorTraits(Ui.Get("AgeUpInfo").Element, baby));
            game.Press("AgeUpInfo", Text("Okay"));
            game.WaitUntil(() => Ui.Get("AgeUpInfo") == null);
            game.Run(() => GameImpl.Instance.Speed = GameSpeed.VeryFast);

            // a death leaves a gravestone and a notification; the household goes on with the mother
            game.Run(() => Tool.PlayModeTool.SetSelectedPerson(father));
            Cheat("Die");
            game.WaitUntil(() => father.IsDead, 60);
            game.Run(() => {
                Assert.DoesNotContain(father, GameImpl.Instance.CurrentHousehold.Members);
                Assert.Contains(GameImpl.Instance.CurrentMap.GetStoredDeadPeople(), d => d.Person == father);
                Assert.Equal(GameImpl.GameMode.InGameHousehold, GameImpl.Instance.Mode);
            });
            Assert.Contains(Text("Died", father.FullName, Text("InexplicableReasons")), game.Run(NotificationTexts));

            // the last adult's death breaks the household up: the child is put up for adoption
            game.Run(() => Tool.PlayModeTool.SetSelectedPerson(mother));
            Cheat("Die");
            game.WaitUntil(() => GameImpl.Instance.Mode == GameImpl.GameMode.SelectHousehold && Ui.Get("EveryoneDied") != null, 60);
            game.Run(() => {
                Assert.Contains(Ui.Get("EveryoneDied").Element.GetChildren<Paragraph>(regardGrandchildren: true), p => p.Text == Text("HouseholdIncompleteDeath"));
                Assert.Contains(baby, GameImpl.Instance.CurrentMap.AdoptableChildren);
            });
            game.Press("EveryoneDied", Text("Okay"));
        } finally {
            Cheat("ExtremelyFast");
        }
    }

    [Fact]
    public void PersonHoldingAnItemSleepsInBed() {
        var lot = game.CreateHousehold("LifeSleepHolding");
        var (person, bed, toy) = game.Run(() => {
            var p = GameImpl.Instance.CurrentHousehold.Members.Single();
            var b = FurnitureType.ModernSingleBed.Construct<Furniture>(FurnitureType.ModernSingleBed.Settings.DefaultColors, p.Map, lot.Area.Location.ToVector2() + new Vector2(6, 6), 0);
            p.Map.AddObject(b);
            var t = FurnitureType.ToyCar.Construct<Furniture>(FurnitureType.ToyCar.Settings.DefaultColors, p.Map, lot.Area.Location.ToVector2() + new Vector2(3.5f, 6.5f), 0);
            p.Map.AddObject(t);
            p.Needs[NeedType.Energy.Name].Value = Need.Max * 0.1f;
            return (p, b, t);
        });
        game.Run(() => GameImpl.Instance.Speed = GameSpeed.VeryFast);
        UseFromMenu(toy, ActionType.PickUp);
        game.WaitUntil(() => person.GetHeldObject<Furniture>() == toy, 120);

        // sleeping with the toy in hand lays the person down, and the held toy is not drawn in that pose
        UseFromMenu(bed, ActionType.Sleep);
        game.WaitUntil(() => person.CurrentPose == Pose.Laying, 120);
        var draws = 0;
        MlemGame.GenericCallback count = (_, _) => draws++;
        game.Run(() => GameImpl.Instance.OnDraw += count);
        game.WaitUntil(() => draws >= 10 || person.CurrentPose != Pose.Laying);
        game.Run(() => {
            GameImpl.Instance.OnDraw -= count;
            Assert.Same(toy, person.GetHeldObject<Furniture>());
            Assert.False(person.ShouldDrawHeldItem());
            GameImpl.Instance.Speed = GameSpeed.Regular;
        });
    }

    [Fact]
    public void VisitorsComeAndTheHouseholdVisitsThePark() {
        game.CreateHousehold("LifeVisitors");
        var (map, park, person) = game.Run(() => (GameImpl.Instance.CurrentMap, GameImpl.Instance.CurrentMap.GetLots().Single(l => l.Type == LotType.Park), Selected()));
        // townies live on the map as regular visitors, as many as the save allows
        var visitors = game.Run(() => map.GetRegularVisitors().ToArray());
        Assert.NotEmpty(visitors);
        Assert.True(visitors.Length <= game.Run(() => PerSaveOptions.Instance.MaxRegularVisitors));

        // a click on the park's ground offers a visit there; the person walks over
        UseFromMenu(null, ActionType.VisitLot, park.Area.Center.ToVector2());
        game.Run(() => GameImpl.Instance.Speed = GameSpeed.VeryFast);
        Cheat("ExtremelyFast");
        try {
            game.WaitUntil(() => person.CurrentLot == park, 120);
            // and townies, back from their stay out of town, visit lots on their own
            game.WaitUntil(() => map.GetRegularVisitors().Any(v => v.CurrentLot != null && v.CurrentActions.Any(a => a is not OutOfTownAction)), 120);
        } finally {
            Cheat("ExtremelyFast");
            game.Run(() => GameImpl.Instance.Speed = GameSpeed.Regular);
        }
    }

    [Fact]
    public void SecondMapIsAddedSwitchedToAndTravelledTo() {
        game.CreateHousehold("LifeMaps");
        var person = game.Run(() => Selected());
        // a new save holds only the map it started on, so the map switch is unavailable at first
        var mapButton = game.Run(() => FindAll<Button>(b => b.GetChildren<Image>().Any(i => i.Texture?.Area == TextureHandler.UiTexture[19, 3].Area)).Single());
        game.Run(() => {
            Assert.True(mapButton.IsDisabled);
            Assert.Equal(Text("MapSwitchUnavailable"), TooltipText(mapButton));
        });

        // the bundled village is added to the save in the gameplay options
        var village = Localization.Get(LnCategory.Names, "Village");
        OpenInGameMenu();
        game.Press("InGameMenu", Text("Options"));
        game.WaitUntil(() => Ui.Get("Options") != null);
        PressButtonWithTooltip(Text("Gameplay"));
        game.Run(() => {
            var row = Ui.Get("Options").Element.GetChildren<Panel>(p => p.GetChildren<Paragraph>().Any(t => t.Text == village), true).Single();
            var add = row.GetChildren<Button>(b => TooltipOf(b) == Text("AddMapToSave"), true).Single();
            add.OnPressed(add);
        });
        game.WaitUntil(() => GameImpl.Instance.CurrentMaps.Count == 2 && Ui.Get("LoadingScreen") == null && Ui.Get("Transition") == null, 120);
        var other = game.Run(() => GameImpl.Instance.CurrentMaps["Village"]);
        // someone who comes to the map that isn't active joins the people updated while it is active only with the
        // map's next passive update, so they aren't given the time that piled up before they came
        game.Run(() => {
            var arrived = Person.Create(other, new Random(1), AgeGroup.Adult, false);
            other.AddObject(arrived);
            other.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16)), TimeSpan.Zero, 1);
            Assert.DoesNotContain(arrived, other.UpdatingObjects[IUpdatingObject.UpdateMode.MajorIfActive]);
            other.RemoveObject(arrived);
        });
        game.Run(() => Ui.Get("Options").Element.OnPressed(Ui.Get("Options").Element));
        game.WaitUntil(() => Ui.Get("Options") == null);
        game.Run(() => Ui.Remove("InGameMenu"));

        // the map button now switches the view to the other map and back
        game.WaitUntil(() => !mapButton.IsDisabled && TooltipText(mapButton) == Text("MapSwitch"));
        SwitchMapTo(village);
        game.WaitUntil(() => GameImpl.Instance.CurrentMap == other && Ui.Get("Transition") == null);
        SwitchMapTo(Localization.Get(LnCategory.Names, "Town"));
        game.WaitUntil(() => GameImpl.Instance.CurrentMap == person.Map && Ui.Get("Transition") == null);

        // the person travels there, out of town for a while, and the camera follows them over
        UseFromMenu(person, ActionType.TravelToMap, argument: village);
        game.Run(() => GameImpl.Instance.Speed = GameSpeed.VeryFast);
        game.WaitUntil(() => person.Map == other, 120);
        game.Run(() => GameImpl.Instance.FollowPerson(person));
        game.WaitUntil(() => GameImpl.Instance.CurrentMap == other && Ui.Get("Transition") == null);
        game.Run(() => GameImpl.Instance.Speed = GameSpeed.Regular);
    }

    [Fact]
    public void InGameMenuPausesAndGoesToTheMap() {
        game.CreateHousehold("LifeMenu");
        OpenInGameMenu();
        game.Run(() => {
            var buttons = Ui.Get("InGameMenu").Element.GetChildren<Button>(regardGrandchildren: true).ToArray();
            foreach (var key in new[] { "Options", "Feedback", "Achievements", "GoToMap", "QuitToMainMenu", "SaveAndQuit" })
                Assert.False(buttons.Single(b => b.Text?.Text == Text(key)).IsDisabled, key);
        });
        game.Press("InGameMenu", Text("Options"));
        game.WaitUntil(() => Ui.Get("Options") != null);
        game.Run(() => Ui.Get("Options").Element.OnPressed(Ui.Get("Options").Element));
        game.WaitUntil(() => Ui.Get("Options") == null);

        // Escape closes it again and the game goes on
        game.PressKey(Keys.Escape);
        game.WaitUntil(() => Ui.Get("InGameMenu") == null);
        Assert.NotEqual(GameSpeed.Paused, game.Run(() => GameImpl.Instance.Speed));

        // going to the map saves and shows the household selection, from where the household is played again
        var saved = Path.Combine(game.GameDir, "Saves", "LifeMenu");
        var lot = game.Run(() => GameImpl.Instance.CurrentHousehold.Lot);
        var before = DateTime.Now;
        OpenInGameMenu();
        game.Press("InGameMenu", Text("GoToMap"));
        game.WaitUntil(() => GameImpl.Instance.Mode == GameImpl.GameMode.SelectHousehold && Ui.Get("Transition") == null);
        Assert.Contains(Directory.GetFiles(saved, "*", SearchOption.AllDirectories), f => File.GetLastWriteTime(f) >= before.AddSeconds(-1));
        game.Run(() => typeof(MapSelectUi).GetMethod("SelectLot", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, [lot]));
        game.Press("MapSelection", Text("Play"));
        game.WaitUntil(() => GameImpl.Instance.Mode == GameImpl.GameMode.InGameHousehold && Ui.Get("Transition") == null);
    }

    [Fact]
    public void TutorialHintsShowOnceAndControlHintsNameTheKeys() {
        game.StartNewGame("LifeHints");
        // without skipping, the first hints follow one another and each pauses until Okay
        foreach (var name in new[] { "Introduction", "HouseholdSelection", "Controls" }) {
            game.WaitUntil(() => Ui.Get("Hint") != null && Ui.Get("Hint").Element.GetChildren<Paragraph>(regardGrandchildren: true).Any(p => p.Text == Localization.Get(LnCategory.InGameHints, name)));
            Assert.True(game.Run(() => Ui.Get("Hint").GetData<bool>("PauseGame")));
            game.Press("Hint", Text("Okay"));
            game.WaitUntil(() => InGameHint.Hints[name].HasBeenDisplayed);
        }
        // the bottom right lists the controls of the moment with their keys
        var controls = game.Run(() => FindAll<Paragraph>(_ => true).Select(p => p.Text).ToArray());
        Assert.Contains(Localization.Get(LnCategory.InGameHints, "MoveCamera"), controls);
        Assert.Contains(Localization.Get(LnCategory.InGameHints, "RotateCamera"), controls);
        Assert.Contains("C", controls);

        // the seen hints are kept with the save
        game.ReturnToMainMenu();
        var seen = JObject.Parse(File.ReadAllText(Path.Combine(game.GameDir, "Saves", "LifeHints", "Options.json")))["DisplayedHints"].Select(t => (string) t).ToArray();
        Assert.Contains("Introduction", seen);
        Assert.Contains("Controls", seen);
    }

    [Fact]
    public void F12SavesAScreenshot() {
        game.CreateHousehold("LifeScreenshot");
        var folder = Path.Combine(game.GameDir, "Screenshots");
        var before = Directory.Exists(folder) ? Directory.GetFiles(folder) : [];
        game.PressKey(Keys.F12);
        game.WaitUntil(() => Ui.Get("ScreenshotInfo") != null);
        var file = Assert.Single(Directory.GetFiles(folder).Except(before));
        Assert.EndsWith(".png", file);
        game.Run(() => Assert.Contains(Ui.Get("ScreenshotInfo").Element.GetChildren<Paragraph>(regardGrandchildren: true), p => p.Text == Text("SavedScreenshot", Path.GetFileName(file))));
        // a PNG of the window's size
        var header = File.ReadAllBytes(file)[..24];
        Assert.Equal(0x89, header[0]);
        var (width, height) = game.Run(() => (GameImpl.Instance.GraphicsDevice.Viewport.Width, GameImpl.Instance.GraphicsDevice.Viewport.Height));
        Assert.Equal(width, header[16] << 24 | header[17] << 16 | header[18] << 8 | header[19]);
        Assert.Equal(height, header[20] << 24 | header[21] << 16 | header[22] << 8 | header[23]);

        // the BigScreenshot cheat saves the whole map, larger than the window (names have one-second resolution)
        Thread.Sleep(1100);
        Cheat("BigScreenshot");
        var big = Assert.Single(Directory.GetFiles(folder).Except(before).Except([file]));
        var bigHeader = File.ReadAllBytes(big)[..24];
        Assert.True((bigHeader[16] << 24 | bigHeader[17] << 16 | bigHeader[18] << 8 | bigHeader[19]) > width);
        game.Run(() => Ui.Remove("ScreenshotInfo"));
    }

    // ---- helpers ----

    private static UiSystem Ui => GameImpl.Instance.UiSystem;

    private static string Text(string key, params object[] args) => Localization.Get(LnCategory.Ui, key, args);

    private static Person Selected() => Tool.PlayModeTool.SelectedPerson;

    private static string TooltipOf(Button button) => button.Tooltip?.Paragraphs.FirstOrDefault()?.Text;

    /// <summary>What the tooltip shown on hovering the element says now.</summary>
    private static string TooltipText(Element element) {
        var tooltip = (Tooltip) typeof(Element).GetField("AttachedTooltip", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(element);
        var paragraph = tooltip.Paragraphs.First();
        return paragraph.GetTextCallback?.Invoke(paragraph) ?? paragraph.Text;
    }

    private static IEnumerable<T> FindAll<T>(Func<T, bool> which) where T : Element =>
        Ui.GetRootElements().SelectMany(r => r.Element.GetChildren(which, true)).ToArray();

    /// <summary>Types a cheat into the F1 console, as a player does, and runs it.</summary>
    private void Cheat(string text) => game.Run(() => Assert.True(Debug.TryCheat(text), text));

    /// <summary>The texts shown in the play mode's stat panel.</summary>
    private string[] StatsTexts() {
        var texts = game.Run(Stats);
        Assert.DoesNotContain(texts, t => t.Contains("??"));
        return texts;
    }

    private static string[] Stats() {
        var stats = (Panel) typeof(PlayModeTool).GetField("stats", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Tool.PlayModeTool);
        return stats.GetChildren<Paragraph>(regardGrandchildren: true).Select(p => p.Text).ToArray();
    }

    /// <summary>Presses the stat tab named by its tooltip, as a click on it does.</summary>
    private void OpenTab(StatType type) {
        game.Run(() => {
            var tab = FindAll<Button>(b => TooltipOf(b) == Text(type.ToString())).Single();
            tab.OnPressed(tab);
        });
        Assert.Equal(type, game.Run(() => Tool.PlayModeTool.SelectedStat));
    }

    /// <summary>Presses the icon showing the given texture, as a click on it does.</summary>
    private void PressImage(MLEM.Textures.TextureRegion texture) => game.Run(() => {
        var image = FindAll<Image>(i => i.OnPressed != null && i.Texture?.Texture == texture.Texture && i.Texture.Area == texture.Area).Single();
        image.OnPressed(image);
    });

    /// <summary>Presses the button holding the given icon, as a click on it does.</summary>
    private void PressImageButton(MLEM.Textures.TextureRegion texture) => game.Run(() => {
        var button = FindAll<Button>(b => b.GetChildren<Image>().Any(i => i.Texture?.Texture == texture.Texture && i.Texture.Area == texture.Area)).First();
        Assert.False(button.IsDisabled);
        button.OnPressed(button);
    });

    /// <summary>Turns the mouse wheel by notches, as the window reports it.</summary>
    private void Scroll(int notches) {
        var wheel = typeof(Mouse).GetField("ScrollY", BindingFlags.NonPublic | BindingFlags.Static)!;
        game.Run(() => wheel.SetValue(null, (int) wheel.GetValue(null) + notches * 120));
        game.Run(() => { });
    }

    private void OpenInGameMenu() {
        game.PressKey(Keys.Escape);
        game.WaitUntil(() => Ui.Get("InGameMenu") != null);
        Assert.Equal(GameSpeed.Paused, game.Run(() => GameImpl.Instance.Speed));
    }

    /// <summary>The texts of the notification toasts on screen.</summary>
    private static string[] NotificationTexts() =>
        FindAll<Panel>(p => p.OnPressed != null && p.GetChildren<Group>().Any(g => g.OnDrawn != null)).SelectMany(p => p.GetChildren<Paragraph>()).Select(p => p.Text).ToArray();

    private void PressButtonWithTooltip(string tooltip) => game.Run(() => {
        var button = FindAll<Button>(b => TooltipOf(b) == tooltip).First();
        Assert.False(button.IsDisabled, tooltip + " is disabled");
        button.OnPressed(button);
    });

    /// <summary>Clicks an object with the selected person and picks the action from its menu, as a player does.</summary>
    private void UseFromMenu(MapObject obj, ActionType type, Vector2? position = null, string argument = null) {
        var name = game.Run(() => {
            var person = Tool.PlayModeTool.SelectedPerson;
            var info = obj != null ? new ActionInfo(person, obj.Map.Info.Name, obj.Position, obj.Floor, obj.Id) : ActionInfo.FromLocation(person, person.Map, position.Value, 0);
            GameFixture.OpenActionMenu(info, obj?.GetCategories(person) ?? ObjectCategory.Ground);
            return type.GetDisplayName(info, false);
        });
        // the action sits in the menu's category buttons named by its path, as Phone/Job/GetJobPhone
        foreach (var category in type.Settings.Name.Split('/').SkipLast(1))
            game.Run(() => {
                var button = Ui.Get("Interaction").Element.GetChildren<Button>(b => b.GetData<string>("Category") == category, true).Single();
                button.OnPressed(button);
            });
        game.Run(() => {
            var button = Ui.Get("Interaction").Element.GetChildren<Button>(regardGrandchildren: true).First(b => b.GetChildren<Paragraph>().Any(p => p.Text.EndsWith(name)));
            Assert.False(button.IsDisabled, name + " is disabled");
            button.OnPressed(button);
        });
        if (argument != null) {
            game.WaitUntil(() => Ui.Get("ActionArguments") != null);
            game.Run(() => {
                var choice = Ui.Get("ActionArguments").Element.GetChildren<Button>(b => b.GetChildren<Paragraph>(regardGrandchildren: true).Any(p => p.Text.Contains(argument)), true).Single();
                Assert.False(choice.IsDisabled, argument + " is disabled");
                choice.OnPressed(choice);
            });
        }
        game.WaitUntil(() => Ui.Get("Interaction") == null && Tool.PlayModeTool.SelectedPerson.AllActions.Any(a => a.Type == type));
    }

    /// <summary>Presses major trait buttons of a personality selector until the person has as many as their age allows.</summary>
    private static void PickMajorTraits(Element root, Person person) {
        var majors = PersonalityType.Types.Values.Where(t => t.Category == PersonalityType.TypeCategory.Major).ToArray();
        foreach (var button in root.GetChildren<Button>(regardGrandchildren: true).ToArray()) {
            var type = majors.FirstOrDefault(t => button.GetChildren<Image>().Any(i => i.Texture == t.Texture));
            if (type != null && !person.PersonalityTypes.Contains(type) && person.CanApplyPersonality(type) && person.PersonalityTypes.Count(t => t.Category == PersonalityType.TypeCategory.Major) < PersonalityType.MaxMajorsPerPerson[person.Age])
                button.OnPressed(button);
        }
    }

    /// <summary>Opens the top bar's map switch and picks the map of that name.</summary>
    private void SwitchMapTo(string name) {
        game.Run(() => {
            var button = FindAll<Button>(b => b.GetChildren<Image>().Any(i => i.Texture?.Area == TextureHandler.UiTexture[19, 3].Area)).Single();
            button.OnPressed(button);
        });
        game.WaitUntil(() => Ui.Get("MapSwitchMenu") != null);
        game.Run(() => {
            var entry = Ui.Get("MapSwitchMenu").Element.GetChildren<Button>(b => b.GetChildren<Paragraph>().Any(p => p.Text == name), true).Single();
            entry.OnPressed(entry);
        });
    }

    /// <summary>Moves the clock to two minutes before midnight, as the Time cheat does.</summary>
    private void JustBeforeMidnight() => game.Run(() => {
        var g = GameImpl.Instance;
        g.CurrentGlobalTime = TimeSpan.FromDays(g.CurrentGlobalTime.Days + 1) - TimeSpan.FromMinutes(2);
    });

    /// <summary>Someone joins the household on its lot, as a newborn or a revived person does (the game's own calls).</summary>
    private static Person AddMember() {
        var household = GameImpl.Instance.CurrentHousehold;
        var first = household.Members.First();
        var person = Person.Create(first.Map, new Random(1), AgeGroup.Adult, false);
        person.Position = first.Position;
        first.Map.AddObject(person);
        household.Add(person);
        PlayModeTool.Reload();
        return person;
    }

    /// <summary>The mailbox and trash can a lot needs before build mode can be left, bought for it.</summary>
    private void PlaceRequiredFurniture(Lot lot) => game.Run(() => {
        foreach (var (name, offset) in new[] { ("Mailbox", new Vector2(1.5f, 1.5f)), ("TrashBin", new Vector2(3.5f, 1.5f)) }) {
            var type = FurnitureType.Types[name];
            var furniture = type.Construct<Furniture>(type.Settings.DefaultColors, lot.Map, lot.Area.Location.ToVector2() + offset, 0);
            lot.Map.AddObject(furniture);
        }
    });

}
