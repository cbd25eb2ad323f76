/*
 * Drives play mode, the HUD shown while the player controls the current household. It builds a
 * column of household portraits, the selected person's emotion and portrait, a tabbed stats panel,
 * a strip showing the action queue, and speed controls. It also turns a click on an object, a wall
 * or the ground into a radial menu of interactions. Opened builds this UI and Closed removes it,
 * so Reload runs both and then restores the selection. SetSelectedPerson moves event subscriptions
 * from one person to the next, and those handlers rebuild the action strip or the stats panel.
 * OpenInteraction filters actions by category path and page and places them on a circle; picking
 * one passes through OnActionSelected, which either enqueues the action or first asks for its
 * arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Coroutine;
using DynamicEnums;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MLEM.Extensions;
using MLEM.Input;
using MLEM.Misc;
using MLEM.Sound;
using MLEM.Startup;
using MLEM.Textures;
using MLEM.Ui;
using MLEM.Ui.Elements;
using TinyLife.Actions;
using TinyLife.Emotions;
using TinyLife.Goals;
using TinyLife.Mods;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Uis;
using TinyLife.Utilities;
using Action = System.Action;
using Group = MLEM.Ui.Elements.Group;
using Panel = MLEM.Ui.Elements.Panel;

// ReSharper disable MethodSupportsCancellation

namespace TinyLife.Tools;

/// <summary>
/// Tool that is active while the current household is being played. Update handles clicks in the
/// world; the HUD elements created in Opened handle their own input in their OnUpdated callbacks.
/// </summary>
public class PlayModeTool : Tool
{
    /// <summary>
    /// Holds one sting clip per emotion and is filled by LoadEmotionStings. Fine, and any emotion
    /// whose clip failed to load, has no entry, so OnEmotionChanged plays nothing for those
    /// emotions.
    /// </summary>
    private static readonly Dictionary<EmotionType, SoundEffect> EmotionStings = new();
    /// <summary>
    /// Lists the stats tabs each age group may use, in tab order. Babies have no Job or LifeGoal
    /// tab; children and adults get every StatType. Tab navigation steps through these arrays by
    /// index. When the active tab is not allowed for the person, the first entry is the fallback,
    /// and that entry is Needs for every group listed here.
    /// </summary>
    private static readonly Dictionary<AgeGroup, StatType[]> AvailableStats = new()
    {
        { AgeGroup.Baby, new[] { StatType.Needs, StatType.Emotions, StatType.Skills, StatType.Relationships, StatType.About } },
        { AgeGroup.Child, EnumHelper.GetValues<StatType>() },
        { AgeGroup.Adult, EnumHelper.GetValues<StatType>() }
    };

    /// <summary>
    /// The person whose HUD is shown and who receives the actions chosen in the interaction menu.
    /// It is only assigned inside SetSelectedPerson, so the event subscriptions always follow it.
    /// </summary>
    public Person SelectedPerson { get; private set; }
    /// <summary>
    /// Active tab of the stats panel. It starts as Needs, the enum's zero value, and the tab
    /// buttons and the tab keybinds change it.
    /// </summary>
    public StatType SelectedStat { get; private set; }

    /// <summary>
    /// The sting instance playing right now. It is kept so the next emotion change can stop it
    /// before another one starts.
    /// </summary>
    private SoundEffectInstance playingSting;
    /// <summary>
    /// interactionGroup holds the buttons of the open radial menu and is null while no menu is
    /// open. ui is the root of the whole HUD; Opened creates it and Closed clears it.
    /// </summary>
    private Group interactionGroup, ui;
    /// <summary>
    /// actionQueue is the strip of current and queued action icons, and OnActionQueueChanged
    /// refills it. stats is the scrolling content panel that UpdateStatsView clears and refills.
    /// </summary>
    private Panel actionQueue, stats;

    /// <summary>
    /// Raised twice for each stats rebuild: with Pre before the panel is cleared, and with Post
    /// after it has been filled. Subscribers get the person, the tab and the panel, so they can add
    /// to or change a given tab.
    /// </summary>
    public static event Action<(Person p, StatType type, Panel statsPanel, EventPhase phase)> OnUpdateStatsView;

    public PlayModeTool() : base(null, false)
    {
    }

    /// <summary>
    /// Runs each frame for input in the world. A left click or the A button opens the interaction
    /// menu for whatever is under the cursor. A quick middle click on a member of the household
    /// selects that member.
    /// </summary>
    public override void Update(GameTime time)
    {
        base.Update(time);

        // && binds tighter than ||. The method returns when a gamepad is navigating some other UI
        // root, or when any root named Interaction exists. The second case stops a new menu from
        // opening over one that is already open.
        if (this.ui.Controls.IsAutoNavMode && !this.ui.IsActiveRoot() || this.ui.System.Get("Interaction") != null)
            return;

        // Without a selected person no menu opens, because every ActionInfo here is built for that
        // person.
        if (this.SelectedPerson != null && Tool.Input.IsAnyPressed(MouseButton.Left, Options.Instance.AButton))
        {
            ObjectCategory contexts;
            ActionInfo info;
            // Priority: a hovered object first, then a hovered wall, then the ground. contexts is
            // the set of categories that an action's Context flags must overlap for the action to
            // be offered.
            if (Tool.SelectedObject != null)
            {
                // The object reports its own categories for the selected person, so the same
                // object can offer different action sets to different people.
                contexts = Tool.SelectedObject.GetCategories(this.SelectedPerson);
                info = new ActionInfo(this.SelectedPerson, Tool.Map.Info.Name, this.MousePos, Tool.SelectedObject.Floor, Tool.SelectedObject.Id);
            }
            else if (Tool.SelectedWall != null)
            {
                contexts = ObjectCategory.Walls;
                // A wall action is aimed at the wall's positions on its floor instead of at an
                // object id.
                info = new ActionInfo(this.SelectedPerson, Tool.Map.Info.Name, this.MousePos, Tool.SelectedWall.Floor, actionWall: Tool.SelectedWall.Positions);
            }
            else
            {
                // On the ground, when the current floor has no tile under the cursor, the loop
                // goes down one floor at a time. For each lower floor it projects the cursor again
                // onto that floor's plane, stopping at a tile or at floor 0. Example: standing on
                // floor 2 over empty air above a lawn on floor 0, it tries floor 1 and then floor
                // 0, where it stops.
                contexts = ObjectCategory.Ground;
                var floor = Options.Instance.CurrentFloor;
                var pos = this.MousePos;

                while (floor > 0 && Tool.Map.GetTile(pos.ToPoint(), floor) == null)
                {
                    floor--;
                    pos = GameImpl.Instance.Camera.ToWorldPos(GameImpl.Instance.CursorPosition).ToWorldPos(floor, true);
                }

                info = ActionInfo.FromLocation(this.SelectedPerson, Tool.Map, pos, floor);
            }

            // A context of Nothing means no action can match, so no menu opens.
            if (contexts != ObjectCategory.Nothing)
            {
                // Offers every action whose Context overlaps the clicked context and whose check
                // for the person is not Hidden. Actions that are only invalid stay in the list, so
                // the menu can show them disabled with a reason.
                var actions = ActionType.Types.Values
                                        .Where(a => a.Settings.Context.HasAnyFlags(contexts) && info.Person.CanExecuteAction(a, info).Type != CanExecuteResult.ResultType.Hidden)
                                        .ToArray();
                // The menu starts at the top level, with an empty category path and a single page
                // entry of 0. The click sound and the interactions hint only play when a menu
                // actually opened.
                if (this.OpenInteraction(actions, info, GameImpl.Instance.CursorPosition, Array.Empty<string>(), new int[1]))
                {
                    MlemGame.LoadContent<SoundEffect>("Sounds/MenuClick").Play(0.5f, 0f, 0f);
                    InGameHint.Interactions.Display();
                }
            }
        }

        // WasPressedForLess with 0.2 seconds separates a quick middle click from a held middle
        // button. Only people who belong to the current household can be selected this way.
        if (Tool.Input.WasPressedForLess(MouseButton.Middle, TimeSpan.FromSeconds(0.2f)) && Tool.SelectedObject is Person p && p.IsCurrentHousehold)
            this.SetSelectedPerson(p);
    }

    /// <summary>
    /// Builds the whole HUD each time the tool opens. The portrait buttons come from the household
    /// members at this moment, and the captured members array also feeds the d-pad hints. Most of
    /// the other elements read SelectedPerson through callbacks, so they follow changes in the
    /// selection without being rebuilt.
    /// </summary>
    public override void Opened()
    {
        base.Opened();

        var game = GameImpl.Instance;

        this.ui = new Group(Anchor.TopLeft, Vector2.One, false) { CanBeMoused = false };
        // Handles the HUD-wide keys for switching people and changing game speed, and only while
        // the HUD is the active root.
        this.ui.OnUpdated = (e, t) =>
        {
            if (!this.ui.IsActiveRoot())
                return;

            var people = game.CurrentHousehold.Members.ToArray();

            // The switch keybind cycles forward and wraps around. With three members and the
            // second selected, (1 + 1) % 3 = 2. From the third, (2 + 1) % 3 = 0. With nobody
            // selected, IndexOf returns -1, which gives 0, the first member.
            if (Options.Instance.SwitchPersonKeybind.IsPressed(Tool.Input))
            {
                var newId = (Array.IndexOf(people, this.SelectedPerson) + 1) % people.Length;
                this.SetSelectedPerson(people[newId]);
            }
            else if (!Tool.Input.IsDown(Options.Instance.LeftTrigger) && !Tool.Input.IsDown(Options.Instance.RightTrigger))
            {
                if (Tool.Input.IsPressed(Buttons.DPadDown))
                {
                    var newId = Array.IndexOf(people, this.SelectedPerson) + 1;
                    if (newId < people.Length)
                        this.SetSelectedPerson(people[newId]);
                }
                else if (Tool.Input.IsPressed(Buttons.DPadUp))
                {
                    var newId = Array.IndexOf(people, this.SelectedPerson) - 1;
                    if (newId >= 0)
                        this.SetSelectedPerson(people[newId]);
                }
            }

            // Every speed keybind below works from the speed in effect at the start of this frame,
            // not from a Speed that an earlier line in the same frame has just set.
            var speed = game.ActualSpeed;

            if (Options.Instance.PauseGameKeybind.IsPressed(Tool.Input))
                game.Speed = speed == GameSpeed.Paused ? GameSpeed.Regular : GameSpeed.Paused;
            if (Options.Instance.IncreaseSpeedKeybind.IsPressed(Tool.Input) || Tool.Input.IsPressed(Buttons.RightShoulder))
                game.Speed = (GameSpeed)Math.Min((int)speed + 1, Options.GameSpeeds.Length - 2 );
            if (Options.Instance.DecreaseSpeedKeybind.IsPressed(Tool.Input) || Tool.Input.IsPressed(Buttons.LeftShoulder))
                game.Speed = (GameSpeed)Math.Max((int)speed - 1, 0);

            // Number keys pick Regular, Fast or VeryFast directly, but not while a text field has
            // focus, so typing digits does not change the speed.
            if (!this.ui.System.IsTextFieldSelected())
            {
                if (Tool.Input.IsPressed(Keys.D1)) GameImpl.Instance.Speed = GameSpeed.Regular;
                if (Tool.Input.IsPressed(Keys.D2)) GameImpl.Instance.Speed = GameSpeed.Fast;
                if (Tool.Input.IsPressed(Keys.D3)) GameImpl.Instance.Speed = GameSpeed.VeryFast;
            }
        };

        // Bottom-left strip holding the portrait column, the emotion panel and the stats area,
        // laid out in that order from left to right.
        var top = this.ui.AddChild(new Group(Anchor.BottomLeft, Vector2.One, true) { SetWidthBasedOnChildren = true, CanBeMoused = false });

        var info = top.AddChild(new Panel(Anchor.AutoLeft, new(20f), Vector2.Zero, true, false, true)
        {
            ChildPadding = new(2f),
            Texture = Menus.MenuBackground(1, 0, 1, 1)
        });
        // Pressing the left stick during gamepad navigation makes the camera follow the selected
        // person.
        info.OnUpdated = (e, _) =>
        {
            if (e.IsActiveRoot() && e.Controls.IsAutoNavMode && e.Controls.Input.IsPressed(Buttons.LeftStick))
                game.FollowPerson(this.SelectedPerson);
        };
        info.Priority = 100;

        var members = game.CurrentHousehold.Members.ToArray();
        foreach (var person in members)
        {
            // Pressing a portrait selects that person. If the person is already selected,
            // SetSelectedPerson returns false and the camera follows them instead. A secondary
            // press always follows. The button background is tinted with the person's emotion
            // color at a quarter of its strength.
            var p = info.AddChild(new Button(Anchor.AutoRight, new(15f, 16f), null, person.FullNamePronouns)
                                      {
                                          ChildPadding = new(1f),
                                          Padding = new(0, 0.5f),
                                          OnPressed = _ =>
                                                      {
                                                          if (!this.SetSelectedPerson(person))
                                                              game.FollowPerson(person);
                                                      },
                                          OnSecondaryPressed = _ => game.FollowPerson(person),
                                          OnDrawn = (e, _, spriteBatch, _) => spriteBatch.Draw(spriteBatch.GetBlankTexture(), e.DisplayArea.Shrink(new Vector2(e.Scale)), person.Emotion.Color * 0.25f),
                                          CanBeSelected = false
                                      });
            p.AddChild(new Image(Anchor.BottomCenter, Vector2.One, new TextureRegion(person.Portrait), false)
                                   {
                                       CanBeMoused = false,
                                       OnUpdated = (e, _) =>
                                                   {
                                                       // Sets the portrait's alpha: 0.75 when the person is
                                                       // on a different map, 0.25 while a fully started
                                                       // OutOfTownAction runs, and 1 otherwise.
                                                       e.DrawAlpha = person.Map != game.CurrentMap ? 0.75f : person.CurrentActions.Any(b => b is OutOfTownAction && b.FullyInProgress) ? 0.25f : 1f;
                                                   }
                                   });
        }

        // D-pad up and down hints for the portrait column. The callback is true when there is at
        // most one member, the case in which the d-pad has nobody to switch to.
        info.AddChild(Menus.GamepadHint(Anchor.TopCenter, _ => Buttons.DPadUp, new(0f, -10f), null, () => members.Length <= 1));
        info.AddChild(Menus.GamepadHint(Anchor.BottomCenter, _ => Buttons.DPadDown, new(0f, -10f), null, () => members.Length <= 1));

        // Panel showing the selected person's emotion icon and name on a tinted strip above their
        // portrait. Everything in it reads SelectedPerson when drawn or updated.
        var emotion = top.AddChild(new Panel(Anchor.AutoLeft, new(70f, 64f), Vector2.Zero, false, false, true)
                                       {
                                           Texture = Menus.MenuBackground(1, 0, 1, 1),
                                           ChildPadding = new(2f, 2f, 4f, 0f)
                                       });
        var emotionGroup = emotion.AddChild(new Group(Anchor.TopCenter, Vector2.One)
                             {
                                 PositionOffset = new(0f, -2f),
                                 SetWidthBasedOnChildren = true,
                                 ChildPadding = new(1f),
                                 OnDrawn = (e, _, spriteBatch, _) => spriteBatch.Draw(spriteBatch.GetBlankTexture(), e.DisplayArea, (this.SelectedPerson?.Emotion.Color ?? Color.Transparent) * 0.25f)
                             });
        emotionGroup.AddChild(new Image(Anchor.TopLeft, new(8f), _ => this.SelectedPerson?.Emotion.Icon));
        var emotionName = emotionGroup.AddChild(new Paragraph(Anchor.AutoInlineIgnoreOverflow, 1f, _ => this.SelectedPerson != null ? Localization.Get(LnCategory.Emotions, this.SelectedPerson.Emotion.Name) : string.Empty, true)
                                                      {
                                                          CanBeMoused = true,
                                                          TextScale = 0.065f
                                                      });
        // The tooltip text is looked up under the emotion's name followed by Description, in the
        // Emotions category.
        new Tooltip(_ => Localization.Get(LnCategory.Emotions, this.SelectedPerson.Emotion.Name + "Description"), emotionName) { ParagraphTextScale = 0.05f };
        emotion.AddChild(new Image(Anchor.TopLeft, Vector2.One, _ =>
        {
            if (this.SelectedPerson == null)
                return null;
            return new TextureRegion(this.SelectedPerson.Portrait);
        }, false)
                                {
                                    // Moves the portrait down by 4 units for age groups whose
                                    // numeric value is above 4.
                                    OnUpdated = (e, _) => e.PositionOffset = new(0f, (int)this.SelectedPerson.Age > 4 ? 4 : 0)
                                });

        // Holds the row of tab buttons and, under it, the scrolling stats panel.
        var stats = top.AddChild(new Group(Anchor.AutoInlineIgnoreOverflow, new(140f, 62f), true)
                                     {
                                         PositionOffset = new(0f, 2f),
                                         CanBeMoused = false
                                     });
        // Creates one tab button for each StatType, in enum order, labelled with the localized
        // enum name and showing that type's icon.
        foreach (var type in EnumHelper.GetValues<StatType>())
        {
            var bar = stats.AddChild(new Button(Anchor.AutoInlineIgnoreOverflow, new(15f, 12f), null, Localization.Get(LnCategory.Ui, type.ToString()))
                                     {
                                         Padding = new(1f, 0f, 0f, 0f),
                                         Texture = Menus.MenuBackground(0, 0, 2, 1),
                                         OnPressed = _ =>
                                                     {
                                                         // Pressing the active tab again does nothing, which
                                                         // avoids a rebuild.
                                                         if (this.SelectedStat != type)
                                                         {
                                                             this.SelectedStat = type;
                                                             this.UpdateStatsView(this.SelectedPerson);
                                                         }
                                                     },
                                         CanBeSelected = false
                                     });
            // Each frame, disables the tabs that the selected person's age group cannot use. If
            // the active tab is one of them, selection falls back to the first allowed tab, and
            // the panel is rebuilt.
            bar.OnUpdated += (_, _) =>
                             {
                                 var available = AvailableStats[this.SelectedPerson.Age];
                                 bar.IsDisabled = !available.Contains(type);

                                 if (bar.IsDisabled && this.SelectedStat == type)
                                 {
                                     this.SelectedStat = available[0];
                                     this.UpdateStatsView(this.SelectedPerson);
                                 }
                             };
            bar.AddChild(new Image(Anchor.TopLeft, Vector2.One, TextureHandler.UiTexture[(int)type, 4], false)
                             {
                                 CanBeMoused = false,
                                 OnUpdated = (e, _) =>
                                             {
                                                 // The icon of the active tab is green and the others
                                                 // are gray. The Job icon turns red when some job is
                                                 // in working hours and not on vacation, while the
                                                 // person runs no WorkAction.
                                                 var color = this.SelectedStat == type ? Color.Green : Color.Gray;

                                                 if (type == StatType.Job && this.SelectedPerson.Jobs.Any(j => j.DaysOnVacation <= 0 && j.Type.IsTimeToWork(Tool.Map.Time)) && !this.SelectedPerson.CurrentActions.Any(c => c is WorkAction))
                                                     color = Color.Red;

                                                 ((Image)e).Color = color;
                                             }
                             });
        }

        // Switches tabs with the keyboard or gamepad, moving only among the allowed tabs, and does
        // nothing while the left trigger is held. Example for a baby on Skills, index 2 of Needs,
        // Emotions, Skills, Relationships, About: right goes to Relationships and left goes to
        // Emotions. At the first or last index the step in that direction is ignored. The return
        // after a backward step keeps both directions from applying in the same frame.
        stats.OnUpdated += (e, _) =>
        {
            if (!e.IsActiveRoot() || e.Controls.Input.IsDown(Options.Instance.LeftTrigger)) return;

            var available = AvailableStats[this.SelectedPerson.Age];
            var id = Array.IndexOf(available, this.SelectedStat);

            if (id > 0 && (e.Controls.Input.IsPressed(Buttons.DPadLeft) || Options.Instance.TabBackKeybind.IsPressed(e.Controls.Input)))
            {
                this.SelectedStat = available[id - 1];
                this.UpdateStatsView(this.SelectedPerson);
                return;
            }

            if (id < available.Length - 1 && (e.Controls.Input.IsPressed(Buttons.DPadRight) || Options.Instance.TabForwardKeybind.IsPressed(e.Controls.Input)))
            {
                this.SelectedStat = available[id + 1];
                this.UpdateStatsView(this.SelectedPerson);
            }
        };

        // The content panel that UpdateStatsView refills. It scrolls, and PreventParentSpill keeps
        // its content inside the panel's bounds.
        this.stats = stats.AddChild(new Panel(Anchor.AutoLeft, new(140f, 50f), Vector2.Zero, false, true, true)
                                        {
                                            Texture = Menus.MenuBackground(1, 0, 1, 1),
                                            PreventParentSpill = true,
                                            ChildPadding = new(2f, 5f, 2f, 2f)
                                        });

        // Lets the gamepad scroll the content panel when its tab has more content than fits.
        this.stats.AddGamepadScrolling();

        stats.AddChild(Menus.GamepadHint(Anchor.TopLeft, _ => Buttons.DPadLeft, new(-10f, 1f)));
        stats.AddChild(Menus.GamepadHint(Anchor.TopRight, _ => Buttons.DPadRight, new(24f, 1f)));

        // Bottom-right group holding the controls hint and the speed buttons.
        var itemGroup = this.ui.AddChild(new Group(Anchor.BottomRight, Vector2.One, true)
                                             {
                                                 SetWidthBasedOnChildren = true,
                                                 CanBeMoused = false
                                             });
        itemGroup.AddChild(ControlsHint.CreateContent(Anchor.AutoRight));

        // The action strip at the top left. While the left trigger is held and the HUD is the
        // active root, it makes sure something inside the strip is selected, choosing the first
        // selectable child. Action icons can only be selected while that trigger is down.
        this.actionQueue = this.ui.AddChild(new Panel(Anchor.TopLeft, new(16f), Vector2.Zero, false, false, true)
                                                {
                                                    SetWidthBasedOnChildren = true,
                                                    Texture = Menus.MenuBackground(1, 1, 1, 1),
                                                    ChildPadding = new(1f, 3f, 1f, 3f),
                                                    OnUpdated = (e, _) =>
                                                                {
                                                                    if (e.IsActiveRoot() && e.Controls.Input.IsDown(Options.Instance.LeftTrigger))
                                                                    {
                                                                        if (!e.GetChildren(recursive: true).Any(c => c.IsSelected))
                                                                            e.Root.SelectElement(e.GetChildren(c => c.CanBeSelected, true).FirstOrDefault());
                                                                    }
                                                                }
                                                });

        var speedButtons = itemGroup.AddChild(new Panel(Anchor.AutoRight, new(40f, 16f), Vector2.Zero, false, false, true)
                                                              {
                                                                  Texture = Menus.MenuBackground(0, 0, 1, 1),
                                                                  SetWidthBasedOnChildren = true,
                                                                  ChildPadding = new(3f, 2f, 2f, 2f)
                                                              });
        // Creates one clickable icon per game speed and skips ExtremelyFast. Its texture column is
        // 3 plus the speed's index in GameSpeeds, so the first speed uses column 3.
        foreach (var speed in Options.GameSpeeds)
        {
            if (speed == GameSpeed.ExtremelyFast)
                continue;

            Image speedImage;
            speedButtons.AddChild(speedImage = new Image(Anchor.AutoInlineIgnoreOverflow, new Vector2(12f), TextureHandler.UiTexture[3 + Array.IndexOf(Options.GameSpeeds, speed), 0], false)
                                                   {
                                                       CanBeMoused = true,
                                                       OnPressed = _ => game.Speed = speed
                                                   });

            // An icon is green when its speed is the current one. The VeryFast icon also lights up
            // during ExtremelyFast, which has no icon of its own here. Hovering raises the icon's
            // alpha from 0.75 to 1.
            speedImage.OnUpdated = (e, _) => speedImage.Color = (game.Speed == speed || game.Speed == GameSpeed.ExtremelyFast && speed == GameSpeed.VeryFast ? Color.Green : Color.Gray) * (e.IsMouseOver ? 1f : 0.75f);
            // The VeryFast icon changes its texture depending on whether the game can currently
            // run at ExtremelyFast.
            if (speed == GameSpeed.VeryFast)
                speedImage.GetTextureCallback = _ => TextureHandler.UiTexture[game.CanBeExtremelyFast() ? new(10, 1) : new(6, 0)];

            // Shoulder button hints sit at the two ends of the speed row, matching the shoulder
            // buttons that lower and raise the speed in the HUD update above.
            if (speed == GameSpeed.Paused)
                speedImage.AddChild(Menus.GamepadHint(Anchor.TopLeft, _ => Buttons.LeftShoulder, new(-2f, -8f)));
            else if (speed == GameSpeed.VeryFast)
                speedImage.AddChild(Menus.GamepadHint(Anchor.TopRight, _ => Buttons.RightShoulder, new(-2f, -8f)));
        }

        InGameUi.Main.AddChild(this.ui);

        // Selects the first member, if there is one. This runs after the UI exists because
        // SetSelectedPerson fills actionQueue and stats right away.
        var defaultSelected = members.FirstOrDefault();
        if (defaultSelected != null)
            this.SetSelectedPerson(defaultSelected);
    }

    /// <summary>
    /// Order matters here. The interaction menu closes and the selection is cleared, which removes
    /// the person's event handlers, before the UI fields are set to null. Those handlers write into
    /// actionQueue and stats.
    /// </summary>
    public override void Closed()
    {
        base.Closed();

        InGameUi.Main.RemoveChild(this.ui);

        // Closes without animation, so no close animation is left running on a UI that is being
        // discarded.
        this.CloseInteraction(false);
        this.SetSelectedPerson(null);
        this.actionQueue = null;
        this.stats = null;
        this.ui = null;
    }

    /// <summary>
    /// Play mode offers no undo or redo.
    /// </summary>
    public override bool CanUndoRedo()
    {
        return false;
    }

    /// <summary>
    /// Returns false and changes nothing when this person is already selected; portrait presses use
    /// that result to follow the person instead. Otherwise it removes the handlers from the
    /// previous person and adds them to the new one. It then rebuilds the action strip and the
    /// stats view for the new person and only after that stores them. Passing null only removes
    /// handlers.
    /// </summary>
    public bool SetSelectedPerson(Person person)
    {
        if (this.SelectedPerson == person)
            return false;

        if (this.SelectedPerson != null)
        {
            this.SelectedPerson.OnActionsChanged -= this.OnActionQueueChanged;
            this.SelectedPerson.OnNewSkillLearned -= this.OnSkillsChanged;
            this.SelectedPerson.OnJobChanged -= this.OnJobChanged;
            this.SelectedPerson.OnEmotionModifiersChanged -= this.OnEmotionModifiersChanged;
            this.SelectedPerson.OnEmotionChanged -= this.OnEmotionChanged;
            this.SelectedPerson.OnLifeGoalChanged -= this.OnLifeGoalsChanged;
            // OnAdvanced is a static event shared by every life goal, so OnLifeGoalsChanged
            // filters it by person itself.
            LifeGoal.OnAdvanced -= this.OnLifeGoalsChanged;
        }

        if (person != null)
        {
            person.OnActionsChanged += this.OnActionQueueChanged;
            person.OnNewSkillLearned += this.OnSkillsChanged;
            person.OnJobChanged += this.OnJobChanged;
            person.OnEmotionModifiersChanged += this.OnEmotionModifiersChanged;
            person.OnEmotionChanged += this.OnEmotionChanged;
            person.OnLifeGoalChanged += this.OnLifeGoalsChanged;
            LifeGoal.OnAdvanced += this.OnLifeGoalsChanged;

            // SelectedPerson still holds the previous person at this point. OnEmotionChanged
            // therefore only fades the keyboard lighting here and plays no sting.
            this.OnActionQueueChanged(person);
            this.UpdateStatsView(person);
            this.OnEmotionChanged(person);
        }

        this.SelectedPerson = person;
        return true;
    }
    
    /// <summary>
    /// Skill changes also rebuild the Job tab, because that tab colors the promotion skill levels
    /// the person already has.
    /// </summary>
    private void OnSkillsChanged(Person person)
    {
        if(this.SelectedStat is StatType.Skills or StatType.Job)
            this.UpdateStatsView(person);
    }

    private void OnJobChanged(Person person)
    {
        if (this.SelectedStat == StatType.Job)
            this.UpdateStatsView(person);
    }

    /// <summary>
    /// Rebuilds the Emotions tab for the person whose modifier was added or removed.
    /// </summary>
    private void OnEmotionModifiersChanged(EmotionModifier.Instance instance, bool removed)
    {
        if (this.SelectedStat == StatType.Emotions)
            this.UpdateStatsView(instance.Person);
    }

    /// <summary>
    /// Keyboard lighting follows the emotion color of whichever person raised the event. The sting
    /// plays only for the selected person and stops any sting already playing. Its volume is
    /// StingVolume times 0.4, and the music is ducked for the sting's length. A volume of 0, or an
    /// emotion with no sting, plays nothing.
    /// </summary>
    private void OnEmotionChanged(Person person)
    {
        GameImpl.Instance.FadeKeyboardLighting(person.Emotion.Color);
        
        if (person == this.SelectedPerson)
        {
            this.playingSting?.Stop();
            if (EmotionStings.TryGetValue(person.Emotion, out var sting) && Options.Instance.StingVolume > 0f)
            {
                this.playingSting = sting.CreateInstance();
                this.playingSting.Volume = Options.Instance.StingVolume * 0.4f;
                Music.Duck(sting.Duration, 0.1f);
                this.playingSting.Play();
            }
        }
    }

    /// <summary>
    /// Rebuilds only when the LifeGoal tab is open. A null instance also triggers the rebuild; any
    /// other instance has to belong to the selected person.
    /// </summary>
    private void OnLifeGoalsChanged(LifeGoal.Instance instance)
    {
        if (this.SelectedStat == StatType.LifeGoal && (instance == null || instance.Person == this.SelectedPerson))
            this.UpdateStatsView(this.SelectedPerson);
    }

    /// <summary>
    /// Rebuilds the stats panel from scratch for SelectedStat. The steps are: announce Pre, remove
    /// every child, add the tab's elements, announce Post. Values that change over time are
    /// refreshed by OnUpdated or text callbacks, so a rebuild is only needed when the set of
    /// entries changes.
    /// </summary>
    private void UpdateStatsView(Person person)
    {
        OnUpdateStatsView?.Invoke((person, this.SelectedStat, this.stats, EventPhase.Pre));

        this.stats.RemoveChildren();

        switch (this.SelectedStat)
        {
            case StatType.Needs:
            {
                this.stats.AddChild(new VerticalSpace(2f));

                // Each need is looked up by the name at the same index in NeedType.Types. The bars
                // therefore follow the global need order, not the order in which the person stores
                // them.
                for (var i = 0; i < person.Needs.Count; i++)
                {
                    var need = person.Needs[NeedType.Types[i].Name];

                    var group = this.stats.AddChild(new Group(Anchor.AutoInline, Vector2.One, true) { SetWidthBasedOnChildren = true, ChildPadding = new(2f, 2f) });
                    var desc = group.AddChild(new Paragraph(Anchor.AutoLeft, 1f, Localization.Get(LnCategory.Ui, need.Type.Name), true) { CanBeMoused = true });
                    new Tooltip(Localization.Get(LnCategory.Ui, need.Type.Name + "Description"), desc) { ParagraphTextScale = 0.05f };
                    var bar = group.AddChild(new ProgressBar(Anchor.AutoLeft, new(40f, 8f), Direction2.Right, 1f, 0f));

                    // Each frame the bar shows the need's percentage, with a color blended from
                    // red at 0 to green at 1. The background uses that color at alpha 127.
                    // Example: 0.5 gives a color halfway between red and green.
                    bar.OnUpdated += (_, _) =>
                                     {
                                         bar.CurrentValue = need.Percentage;
                                         var color = Color.Lerp(Color.Red, Color.Green, need.Percentage);

                                         bar.ProgressColor = color;
                                         bar.Color = new(color.R, color.G, color.B, (byte)127);
                                     };

                    // The progress arrows watch need.Value and get two scalings of the need's
                    // passive reduction for this person, times 2 and times 20, plus the bar's
                    // current color.
                    bar.AddProgressArrows(() => need.Value, () => need.Type.GetPassiveReduction(person) * 2f, () => need.Type.GetPassiveReduction(person) * 20f, () => bar.ProgressColor);
                    // Runs the update once right away, so the first frame shows the correct value
                    // and color instead of the constructor's 0.
                    bar.OnUpdated(bar, null);
                }

                break;
            }
            case StatType.Emotions:
            {
                if (person.EmotionModifiers.Count > 0)
                {
                    // Orders the modifiers: those that cause the current emotion come first, then
                    // those of the same emotion category, then the larger amounts.
                    // OrderByDescending on a bool puts true before false.
                    foreach (var mod in person.EmotionModifiers.OrderByDescending(m => m.Type.GetCausedEmotion(person) == person.Emotion).ThenByDescending(m => m.Type.GetCausedEmotion(person).Category == person.Emotion.Category).ThenByDescending(m => m.Amount))
                    {
                        var causedEmotion = mod.Type.GetCausedEmotion(person);

                        var mainGroup = this.stats.AddChild(new Group(Anchor.AutoLeft, Vector2.One, true) { ChildPadding = new(1f) });
                        mainGroup.OnDrawn = (e, _, spriteBatch, _) =>
                                            {
                                                // Fills the background in proportion to the time
                                                // remaining. Example: 30 of 120 minutes left fills a
                                                // quarter of the width.
                                                var size = new Vector2(e.DisplayArea.Width * (float)(mod.Time.TotalMinutes / mod.TotalTime.TotalMinutes), e.DisplayArea.Height);
                                                spriteBatch.Draw(spriteBatch.GetBlankTexture(), new RectangleF(e.DisplayArea.Location, size), causedEmotion.Color * 0.25f);
                                            };
                        mainGroup.AddProgressArrows(() => (float)mod.Time.TotalMinutes, () => 1f / 30f, () => 1f, () => causedEmotion.Color * 0.5f);

                        mainGroup.AddChild(new Image(Anchor.TopLeft, new(10f), mod.Type.Icon, false));

                        var paragraph = mainGroup.AddChild(new Paragraph(Anchor.AutoInline, 0.7f, mod.Type.GetDisplayName(mod))
                                                               {
                                                                   Padding = new(2f, 1f),
                                                                   CanBeMoused = true
                                                               });
                        var name = Localization.Get(LnCategory.Emotions, causedEmotion.Name);
                        // An amount of int.MaxValue shows only the emotion's name, without the +N
                        // prefix.
                        mainGroup.AddChild(new Paragraph(Anchor.TopRight, 1f, mod.Amount != int.MaxValue ? $"+{mod.Amount} {name}" : name, true) { Padding = new(0f, 1f) });

                        // In gamepad auto-nav mode the source and remaining time go on a line
                        // under the entry. With the mouse they go into the tooltip on the
                        // modifier's name instead.
                        if (this.stats.Controls.IsAutoNavMode)
                        {
                            var bar = mainGroup.AddChild(new Group(Anchor.AutoLeft, Vector2.One, true));
                            if (mod.SourceString != null)
                                bar.AddChild(new Paragraph(Anchor.TopLeft, 0.5f, mod.SourceString, true)
                                                 {
                                                     TextScale = 0.05f
                                                 });
                            // A Time of TimeSpan.MaxValue is treated as having no end, and such a
                            // modifier gets no duration line.
                            if (mod.Time != TimeSpan.MaxValue)
                                bar.AddChild(new Paragraph(Anchor.TopRight, 0.5f, _ => Localization.Get(LnCategory.Ui, "WillLast", mod.Time.ToSimpleLocalizedString()), true)
                                                 {
                                                     TextScale = 0.05f
                                                 });
                        }
                        else
                        {
                            var tip = new Tooltip(string.Empty, paragraph) { ParagraphTextScale = 0.05f };
                            if (mod.SourceString != null)
                                tip.AddParagraph(mod.SourceString);
                            if (mod.Time != TimeSpan.MaxValue)
                                tip.AddParagraph(_ => Localization.Get(LnCategory.Ui, "WillLast", mod.Time.ToSimpleLocalizedString()));
                        }
                    }
                }
                else
                {
                    this.stats.AddChild(new Paragraph(Anchor.AutoLeft, 1f, Localization.Get(LnCategory.Ui, "NoEmotions")));
                    this.stats.AddChild(new Paragraph(Anchor.AutoLeft, 1f, Localization.Get(LnCategory.Ui, "NoEmotionsInfo")) { TextScale = 0.05f });
                }

                break;
            }
            case StatType.Skills:
            {
                if (person.Skills.Count > 0)
                {
                    // Skills are sorted by level, highest first, and then by progress toward the
                    // next level.
                    foreach (var skill in person.Skills.Values.OrderByDescending(s => s.Level).ThenByDescending(s => s.PointPercentage))
                    {
                        var group = this.stats.AddChild(new Group(Anchor.AutoLeft, Vector2.One, true) { ChildPadding = new(2f, 2f) });
                        group.AddChild(new Image(Anchor.AutoInline, new(8f), skill.Type.Texture, false));
                        var paragraph = group.AddChild(new Paragraph(Anchor.AutoInline, 0.35f, Localization.Get(LnCategory.Skills, skill.Type.Name), false)
                                                           {
                                                               Padding = new(2f, 0f),
                                                               CanBeMoused = true
                                                           });
                        new Tooltip(Localization.Get(LnCategory.Skills, skill.Type.Name + "Description"), paragraph) { ParagraphTextScale = 0.05f };
                        var bar = group.AddChild(new ProgressBar(Anchor.AutoInline, new(0.5f, 8f), Direction2.Right, 1f, skill.PointPercentage)
                                                     {
                                                         ProgressColor = Color.Green,
                                                         Color = new Color(Color.Green, 127)
                                                     });

                        // Item2 holds the arrow elements that were created. The emotion icon below
                        // checks whether any of them is visible.
                        var arrows = bar.AddProgressArrows(() => skill.PointsToNextLevel, () => 0f, () => 30f, () => bar.ProgressColor).Item2;
                        // An emotion icon with a plus sign appears only while an arrow is visible
                        // and the current emotion boosts this skill. It is inserted just before
                        // the last child the group has at this moment. Its OnUpdated shows the
                        // emotion-influence hint whenever the icon is visible.
                        group.AddChild(new Image(Anchor.AutoInlineIgnoreOverflow, new(8f), _ => arrows.Any(b => !b.IsHidden) && person.GetEmotionSkillBoost(skill.Type) > 0f ? person.Emotion.Icon : null, false)
                                           {
                                               CanAutoAnchorsAttach = false,
                                               PositionOffset = new(-10f, 0),
                                               Priority = 10,
                                               OnUpdated = (e, _) =>
                                                           {
                                                               if (!e.IsHidden)
                                                                   InGameHint.EmotionInfluences.Display();
                                                           }
                                           }, group.GetChildren().Count() - 1)
                        .AddChild(new Paragraph(Anchor.CenterRight, float.MaxValue, "+", true)
                                  {
                                      PositionOffset = new(0, -2)
                                  });

                        var barCheck = bar.AddChild(new Image(Anchor.Center, new(-1f, 1f), TextureHandler.UiTexture[12, 0], false));
                        bar.OnUpdated += (_, _) =>
                                         {
                                             // At the maximum level for the person's age, the bar
                                             // is full and gold and the check mark shows. Below
                                             // that, the bar shows the percentage toward the next
                                             // level.
                                             if (skill.Level >= skill.Type.GetMaxLevel(person.Age))
                                             {
                                                 bar.CurrentValue = 1f;
                                                 bar.ProgressColor = Color.Gold;
                                                 barCheck.IsHidden = false;
                                             }
                                             else
                                             {
                                                 bar.CurrentValue = skill.PointPercentage;
                                                 barCheck.IsHidden = true;
                                             }
                                         };
                        group.AddChild(new Paragraph(Anchor.AutoInlineIgnoreOverflow, 1000f, _ => skill.Level.ToString(), false)
                                           {
                                               Padding = new(5f, 0f)
                                           });
                    }
                }
                else
                {
                    this.stats.AddChild(new Paragraph(Anchor.AutoLeft, 1f, Localization.Get(LnCategory.Ui, "NoSkills")));
                    this.stats.AddChild(new Paragraph(Anchor.AutoLeft, 1f, Localization.Get(LnCategory.Ui, "NoSkillsInfo")) { TextScale = 0.05f });
                }

                break;
            }
            case StatType.Relationships:
            {
                // Sorted by romance level, highest first, and then by friendship level.
                if (person.Relationships.Count > 0)
                    foreach (var rel in person.Relationships.OrderByDescending(r => r.RomanceLevel).ThenByDescending(r => r.FriendLevel))
                    {
                        // Entries without a partner object are skipped unless
                        // Debug.ShowAllRelationships is set.
                        if (rel.Partner == null && !Debug.ShowAllRelationships)
                            continue;

                        var relGroup = this.stats.AddChild(Relationship.CreatePanel(person, rel.Partner, rel, Vector2.One));
                        // The panel's children stop taking the mouse, so hover reaches the panel,
                        // which carries the tooltip.
                        foreach (var child in relGroup.GetChildren(recursive: true))
                            child.CanBeMoused = false;
                        var tip = relGroup.AddTooltip(new Tooltip());
                        Relationship.PopulateTooltip(person, rel.Partner, rel, tip);
                    }
                else
                {
                    this.stats.AddChild(new Paragraph(Anchor.AutoLeft, 1f, Localization.Get(LnCategory.Ui, "NoRelationships")));
                    this.stats.AddChild(new Paragraph(Anchor.AutoLeft, 1f, Localization.Get(LnCategory.Ui, "NoRelationshipsInfo")) { TextScale = 0.05f });
                }

                break;
            }
            case StatType.About:
            {
                this.stats.AddChild(new Paragraph(Anchor.AutoLeft, 1f, "<b>" + Localization.Get(LnCategory.Ui, "Age")));
                var bar = this.stats.AddChild(new ProgressBar(Anchor.AutoLeft, new Vector2(1f, 8f), Direction2.Right, 1f, 0f) { Color = new Color(Color.Green, 127) });
                bar.OnUpdated += (_, _) =>
                                 {
                                     // Before adulthood, the bar fills as days in the current age
                                     // group over the days before aging. Example: 3 of 12 days
                                     // gives 0.25. Adults get a full light blue bar.
                                     if (person.Age < AgeGroup.Adult)
                                     {
                                         bar.CurrentValue = (float)person.CurrentAgeDays / person.Age.GetDaysBeforeAging(person.LifeSpan);
                                         bar.ProgressColor = Color.Green;
                                     }
                                     else
                                     {
                                         bar.CurrentValue = 1f;
                                         bar.ProgressColor = Color.LightBlue;
                                     }
                                 };

                var timeGroup = this.stats.AddChild(new Group(Anchor.AutoLeft, Vector2.One, true));
                timeGroup.AddChild(new Paragraph(Anchor.TopLeft, 0.5f, _ => Localization.Get(LnCategory.Ui, $"{person.Age}Age"), true));
                // Adults see their total days lived. Younger people see their current days over
                // the limit, for example 3 / 12.
                timeGroup.AddChild(new Paragraph(Anchor.TopRight, 0.5f, _ => person.Age >= AgeGroup.Adult ? Localization.Get(LnCategory.Ui, "DaysLived", person.DaysLived) : Localization.Get(LnCategory.Ui, "Days", $"{person.CurrentAgeDays} / {person.Age.GetDaysBeforeAging(person.LifeSpan)}"), true));
                
                this.stats.AddChild(new VerticalSpace(3f));
                this.stats.AddChild(new Paragraph(Anchor.AutoLeft, 1f, "<b>" + Localization.Get(LnCategory.Ui, "Personality"), true));
                var personalities = this.stats.AddChild(new Group(Anchor.AutoLeft, new(1f, 0f), true));
                foreach (var p in person.PersonalityTypes)
                {
                    var infoGroup = personalities.AddChild(p.CreateInfoGroup(Anchor.AutoInline, 1f));
                    new Tooltip(Localization.Get(LnCategory.Personalities, p.Name+"Description"), infoGroup) { ParagraphTextScale = 0.05f };
                }

                // The description section appears only when the person has a description that is
                // not blank.
                if (!string.IsNullOrWhiteSpace(person.Description))
                {
                    this.stats.AddChild(new VerticalSpace(3f));
                    this.stats.AddChild(new Paragraph(Anchor.AutoLeft, 1f, "<b>" + Localization.Get(LnCategory.Ui, "PersonDescription"), true));
                    this.stats.AddChild(new Paragraph(Anchor.AutoLeft, 1f, person.Description) { TextScale = 0.05f });
                }

                break;
            }
            case StatType.Job:
            {
                if (person.Jobs.Count > 0)
                {
                    foreach (var job in person.Jobs)
                    {
                        this.stats.AddChild(new Image(Anchor.AutoLeft, new(12f), job.Type.Icon, false));
                        // Shows the job's level plus one, so level 0 appears as (1). The hourly
                        // pay is formatted as currency and shown only when it is above 0.
                        var name = this.stats.AddChild(new Paragraph(Anchor.AutoInlineIgnoreOverflow, 1f, _ => $"<b>{job.Type.GetDisplayName(job.Level)} ({job.Level + 1})</b> {(job.CurrentHourlyPay > 0f ? "(" + Localization.Get(LnCategory.Ui, "PerHour", job.CurrentHourlyPay.ToString("C")) + ")" : string.Empty)}", false)
                                                      {
                                                          CanBeMoused = true,
                                                          PositionOffset = new(0f, 2f),
                                                          AutoSizeAddedAbsolute = new(-12f, 0f)
                                                      });
                        new Tooltip(Localization.Get(LnCategory.Jobs, job.Type.Name + "Description"), name) { ParagraphTextScale = 0.05f };
                        var group = this.stats.AddChild(new Group(Anchor.AutoLeft, Vector2.One, true));
                        group.AddChild(new Paragraph(Anchor.TopLeft, 1f, _ =>
                                                                            {
                                                                                var t = job.Type.ToScheduleString(person.Map.Time);
                                                                                if (job.DaysOnVacation > 0)
                                                                                    t += "\n" + Localization.Get(LnCategory.Ui, "CurrentlyOnVacation", job.DaysOnVacation);
                                                                                return t;
                                                                            }));
                        // Enqueues the Work action for the person. The button disables itself
                        // while the person is on vacation or outside working hours.
                        var bu = new Button(Anchor.TopRight, new(40f, 10f), text: ActionType.Work.GetDisplayName(ActionInfo.FromSelf(person), false))
                                 {
                                     OnPressed = _ => person.EnqueueAction<Actions.Action>(ActionType.Work, ActionInfo.FromSelf(person)),
                                     PositionOffset = new(0f, 4f),
                                     TruncateTextIfLong = true,
                                     CanBeSelected = false,
                                     AutoDisableCondition = _ => job.DaysOnVacation > 0 || !job.Type.IsTimeToWork(person.Map.Time)
                                 };
                        var but = group.AddChild(bu);
                        but.OnUpdated += (e, _) =>
                                         {
                                             // The Y button presses it while it can be pressed and
                                             // the HUD is the active root. Navigation cannot
                                             // select the button itself.
                                             if (e.CanBePressed && e.IsActiveRoot() && e.Controls.Input.IsPressed(Options.Instance.YButton))
                                                 e.OnPressed(e);
                                         };
                        but.AddChild(Menus.GamepadHint(Anchor.TopRight, o => o.YButton, new(-3f), new(8f)));

                        this.stats.AddChild(new Paragraph(Anchor.AutoLeft, 1f, _ => Localization.Get(LnCategory.Ui, "VacationDays", job.VacationDaysAvailable)) { TextScale = 0.05f });
                        
                        this.stats.AddChild(new VerticalSpace(2f));
                        this.stats.AddChild(new Paragraph(Anchor.AutoLeft, 1f, Localization.Get(LnCategory.Ui, "JobPerformance") + ":"));
                        // Fills with Performance over RequiredPromotionPerformance, so 0.5 means
                        // halfway to the performance needed for promotion. The update below
                        // recolors it from red to green by that ratio.
                        var bar = this.stats.AddChild(new ProgressBar(Anchor.AutoLeft, new Vector2(1f, 8f), Direction2.Right, 1f, job.Performance / job.RequiredPromotionPerformance));
                        bar.AddProgressArrows(() => job.Performance, () => 0f, () => 8.333333E-06f, () => bar.ProgressColor);
                        bar.OnUpdated = (_, _) =>
                                        {
                                            bar.CurrentValue = job.Performance / job.RequiredPromotionPerformance;
                                            var color = Color.Lerp(Color.Red, Color.Green, bar.CurrentValue);

                                            bar.ProgressColor = color;
                                            bar.Color = new(color.R, color.G, color.B, (byte)127);
                                        };

                        // Daily tasks appear only when the job type defines them. Their layout
                        // depends on auto-nav mode.
                        if (job.Type.DailyTasks != null)
                        {
                            this.stats.AddChild(new VerticalSpace(2f));
                            this.stats.AddChild(new Paragraph(Anchor.AutoLeft, 1f, Localization.Get(LnCategory.Ui, "DailyTasks") + ":"));
                            this.stats.AddChild(job.DailyTasks.GetDisplay(Anchor.AutoLeft, this.stats.Controls.IsAutoNavMode));
                        }

                        // Each required skill shows its level in green once the person has reached
                        // it, and in black otherwise.
                        var reqSkills = job.Type.GetRequiredPromotionSkills(job).ToArray();
                        if (reqSkills.Any())
                        {
                            this.stats.AddChild(new VerticalSpace(2f));
                            this.stats.AddChild(new Paragraph(Anchor.AutoLeft, 1f, Localization.Get(LnCategory.Ui, "RequiredPromotionSkills") + ":"));
                            foreach (var (type, level) in reqSkills)
                            {
                                var skillGroup = this.stats.AddChild(new Group(Anchor.AutoLeft, Vector2.One, true) { PositionOffset = new(0f, 1f) });
                                skillGroup.AddChild(new Image(Anchor.TopLeft, new(8f), type.Texture, false));
                                skillGroup.AddChild(new Paragraph(Anchor.AutoInlineIgnoreOverflow, 1f, Localization.Get(LnCategory.Skills, type.Name), true) { Padding = new(2f, 0f) });
                                skillGroup.AddChild(new Paragraph(Anchor.TopRight, 1f, Localization.Get(LnCategory.Ui, "Level", level), true)
                                                    {
                                                        Padding = new(2f, 0f),
                                                        TextColor = person.HasSkillLevel(type, level) ? Color.Green : Color.Black
                                                    });
                                skillGroup.AddTooltip(Localization.Get(LnCategory.Skills, type.Name + "Description")).ParagraphTextScale = 0.05f;
                            }
                        }

                        this.stats.AddChild(new VerticalSpace(4f));
                    }
                }
                else
                {
                    this.stats.AddChild(new Paragraph(Anchor.AutoLeft, 1f, Localization.Get(LnCategory.Ui, "NoJob")));
                    this.stats.AddChild(new Paragraph(Anchor.AutoLeft, 1f, Localization.Get(LnCategory.Ui, "NoJobInfo")) { TextScale = 0.05f });
                }

                break;
            }
            case StatType.LifeGoal:
            {
                if (person.LifeGoal != null)
                {
                    var headerGroup = this.stats.AddChild(new Group(Anchor.AutoLeft, Vector2.One, true));
                    // The header combines the goal's name with the name of its current stage,
                    // looked up under the goal name followed by StageIndex.
                    var name = headerGroup.AddChild(new Paragraph(Anchor.TopLeft, 1f, $"<b>{Localization.Get(LnCategory.Goals, person.LifeGoal.Goal.Name)}: {Localization.Get(LnCategory.Personalities, person.LifeGoal.Goal.Name + person.LifeGoal.StageIndex)}</b>", false)
                                                      {
                                                          PositionOffset = new(0f, 2f),
                                                          CanBeMoused = true,
                                                          AutoSizeAddedAbsolute = new(-35f, 0f)
                                                      });
                    new Tooltip(Localization.Get(LnCategory.Goals, person.LifeGoal.Goal.Name + "Description"), name) { ParagraphTextScale = 0.05f };
                    // Opens a confirmation dialog that pauses the game; Yes clears the person's
                    // life goal and closes the dialog. Y presses this button while the HUD is the
                    // active root. SetPauseGame runs only when Add returned a root.
                    var but = new Button(Anchor.TopRight, new(35f, 10f), Localization.Get(LnCategory.Ui, "AbandonLifeGoal"))
                              {
                                  PositionOffset = new(0f, 2f),
                                  OnPressed = e =>
                                              {
                                                  CoveringGroup group = new(true);
                                                  var panel = group.AddChild(new Panel(Anchor.Center, new Vector2(100f), Vector2.Zero, true, false, true));
                                                  panel.AddChild(new Paragraph(Anchor.AutoLeft, 1f, Localization.Get(LnCategory.Ui, "AbandonLifeGoalInfo")));
                                                  var but2 = new Button(Anchor.AutoCenter, new Vector2(50f, 12f), text: Localization.Get(LnCategory.Ui, "Yes"))
                                                             {
                                                                 PositionOffset = new(0f, 3f),
                                                                 OnPressed = _ =>
                                                                             {
                                                                                 person.LifeGoal = null;
                                                                                 group.Close();
                                                                             }
                                                             };
                                                  panel.AddChild(but2);
                                                  var root = e.System.Add("AbandonLifeGoal", group);
                                                  root?.SetPauseGame(true);
                                              },
                                  CanBeSelected = false,
                                  OnUpdated = (e, _) =>
                                              {
                                                  if (e.IsActiveRoot() && e.Controls.Input.IsPressed(Options.Instance.YButton))
                                                      e.OnPressed(e);
                                              }
                              };
                    var b = headerGroup.AddChild(but);
                    b.AddChild(Menus.GamepadHint(Anchor.TopRight, o => o.YButton, new(-3f, 0f), new(8f)));

                    this.stats.AddChild(new Paragraph(Anchor.AutoLeft, 1f, Localization.Get(LnCategory.Ui, "Goals") + ":"));
                    this.stats.AddChild(person.LifeGoal.CurrentGoals.GetDisplay(Anchor.AutoLeft, this.stats.Controls.IsAutoNavMode));
                }
                else
                {
                    this.stats.AddChild(new Paragraph(Anchor.AutoLeft, 1f, Localization.Get(LnCategory.Ui, "NoLifeGoal")));
                    this.stats.AddChild(new Paragraph(Anchor.AutoLeft, 1f, Localization.Get(LnCategory.Ui, "NoLifeGoalInfo")) { TextScale = 0.05f });

                    this.stats.AddChild(new VerticalSpace(2f));

                    var selectButton = this.stats.AddChild(new Button(Anchor.AutoCenter, new(80f, 12f), text: Localization.Get(LnCategory.Ui, "SelectLifeGoal"))
                                                    {
                                                        OnPressed = e =>
                                                                    {
                                                                        CoveringGroup group = new(true);
                                                                        var panel = group.AddChild(new Panel(Anchor.Center, new Vector2(150f, 0.75f), Vector2.Zero, false, true, false) { PreventParentSpill = true, ChildPadding = new(2f, 4f, 2f, 2f) });

                                                                        // Lists the goals allowed for the person's age.
                                                                        // Ordering false before true puts the goals not yet
                                                                        // completed first. Completed goals stay in the list
                                                                        // but are disabled, and CanSelectDisabled still lets
                                                                        // navigation reach them.
                                                                        foreach (var goal in LifeGoal.Goals.Values.OrderBy(g => g.IsCompleted(person)))
                                                                        {
                                                                            if (!goal.AllowedAges.HasFlag(person.Age))
                                                                                continue;

                                                                            var box = new Button(Anchor.AutoLeft, new(1f, 13f))
                                                                                      {
                                                                                          Padding = new(0f, 0.5f),
                                                                                          SetHeightBasedOnChildren = true,
                                                                                          ChildPadding = new(2.5f),
                                                                                          OnPressed = _ =>
                                                                                                      {
                                                                                                          // Assigns a new instance of the chosen goal and
                                                                                                          // closes the picker.
                                                                                                          person.LifeGoal = new(person, goal);
                                                                                                          group.Close();
                                                                                                      },
                                                                                          CanSelectDisabled = true,
                                                                                          IsDisabled = goal.IsCompleted(person)
                                                                                      };

                                                                            var button = panel.AddChild(box);
                                                                            button.AddChild(new Image(Anchor.AutoLeft, new(12f), goal.RewardPersonality.Texture, false));
                                                                            button.AddChild(new Paragraph(Anchor.AutoInlineIgnoreOverflow, 1f, "<b>" + Localization.Get(LnCategory.Goals, goal.Name), true)
                                                                                            {
                                                                                                Padding = new(0f, 2f),
                                                                                                AutoSizeAddedAbsolute = new(-12f, 0f)
                                                                                            });
                                                                            button.AddChild(new Paragraph(Anchor.AutoLeft, 1f, Localization.Get(LnCategory.Goals, goal.Name + "Description"))
                                                                                            {
                                                                                                TextScale = 0.05f
                                                                                            });
                                                                            var tooltip = button.AddTooltip(new Tooltip { DisplayInAutoNavMode = true });
                                                                            tooltip.AddParagraph(Localization.Get(LnCategory.Ui, "RewardPersonality") + ": " + Localization.Get(LnCategory.Personalities, goal.RewardPersonality.Name));
                                                                            tooltip.AddParagraph(Localization.Get(LnCategory.Personalities, goal.RewardPersonality.Name + "Description")).TextScale = 0.05f;
                                                                        }

                                                                        var root = e.System.Add("SelectLifeGoal", group);
                                                                        root?.SetPauseGame(true);
                                                                    },
                                                        CanBeSelected = false,
                                                        OnUpdated = (e, _) =>
                                                                    {
                                                                        if (e.IsActiveRoot() && e.Controls.Input.IsPressed(Options.Instance.YButton))
                                                                            e.OnPressed(e);
                                                                    }
                                                    });
                    selectButton.AddChild(Menus.GamepadHint(Anchor.TopRight, o => o.YButton, new(-3f), new(8f)));
                }

                break;
            }
        }

        OnUpdateStatsView?.Invoke((person, this.SelectedStat, this.stats, EventPhase.Post));
    }

    /// <summary>
    /// Rebuilds the action strip: current actions first, then, when anything is queued, a dark
    /// separator followed by the queued actions. The strip is hidden when it has nothing to show.
    /// </summary>
    private void OnActionQueueChanged(Person person)
    {
        this.actionQueue.RemoveChildren();

        // Builds one icon with a progress bar and a tooltip for an action. Pressing the icon
        // cancels that action.
        Group Create(Actions.Action action)
        {
            var group = new Group(Anchor.AutoInlineIgnoreOverflow, new(12f), false)
                        {
                            OnPressed = _ => 
                                        {
                                            // Cancelling runs later, on the next Update event,
                                            // instead of inside the press callback.
                                            CoroutineHandler.InvokeLater(CoroutineEvents.Update, () => person.CancelAction(action));
                                        },
                            OnUpdated = (e, _) =>
                                        {
                                            // The icon can only be pressed while the action allows
                                            // cancelling. It can only be selected while the left
                                            // trigger is held, which matches the strip's
                                            // auto-selection set up in Opened.
                                            e.CanBePressed = action.CanCancel(null);
                                            e.CanBeSelected = Tool.Input.IsDown(Options.Instance.LeftTrigger);
                                        }
                        };
            // Uses the action type's texture when it has one. Otherwise it draws the action's icon
            // object: furniture is drawn as UI at 0.7, and a person as their portrait.
            if (action.Type.Settings.Texture != null)
                group.AddChild(new Image(Anchor.TopLeft, Vector2.One, action.Type.Settings.Texture, false));
            else
            {
                group.OnDrawn = (e, time, spriteBatch, _) =>
                                {
                                    var obj = action.GetIconObject();
                                    if(obj is Furniture furn)
                                        furn.DrawUi(time, spriteBatch, e, 0.7f, furn.Colors);
                                    else if (obj is Person personInfo)
                                        spriteBatch.Draw(personInfo.Portrait, e.DisplayArea, Color.White);
                                };
            }

            group.AddChild(new Group(Anchor.BottomCenter, new(10f, 2f), false)
                                          {
                                              OnDrawn = (e, _, spriteBatch, alpha) =>
                                                        {
                                                            // The bar is drawn only when the action reports
                                                            // progress: a dark background, then green across
                                                            // width times progress. Example: 0.4 fills 4 of 10
                                                            // units.
                                                            var progress = action.GetProgress();
                                                            if (progress.HasValue)
                                                            {
                                                                var blank = spriteBatch.GetBlankTexture();
                                                                spriteBatch.Draw(blank, e.DisplayArea, Color.Black * 0.25f * alpha);
                                                                spriteBatch.Draw(blank, new RectangleF(e.DisplayArea.X, e.DisplayArea.Y, e.DisplayArea.Width * progress.Value, e.DisplayArea.Height), Color.Green * alpha);
                                                            }
                                                        }
                                          });

            group.AddTooltip(new Tooltip(action.GetDisplayName()) { DisplayInAutoNavMode = true }).AddParagraph(_ =>
                                                 {
                                                     var progress = action.GetProgress();
                                                     if (!progress.HasValue)
                                                         return null;

                                                     // Casting truncates the percentage, so a progress of
                                                     // 0.456 shows 45.
                                                     return Localization.Get(LnCategory.Ui, "Progress", (int)(progress * 100));
                                                 }).TextScale = 0.05f;

            return group;
        }

        foreach (var action in person.CurrentActions)
            this.actionQueue.AddChild(Create(action));

        // The queued entries are tuples, and only their action, Item1, gets an icon.
        if (person.ActionQueue.Count > 0)
        {
            this.actionQueue.AddChild(new Group(Anchor.AutoInlineIgnoreOverflow, new(5f, 12f), false)
                                      {
                                          Padding = new(2f, 0f),
                                          OnDrawn = (e, _, spriteBatch, alpha) => spriteBatch.Draw(spriteBatch.GetBlankTexture(), e.DisplayArea, Color.Black * 0.25f * alpha)
                                      });

            foreach (var action in person.ActionQueue)
                this.actionQueue.AddChild(Create(action.Item1));
        }

        // Hides the strip when it is empty. Otherwise the last icon carries the left trigger hint.
        this.actionQueue.IsHidden = !this.actionQueue.GetChildren().Any();
        if (!this.actionQueue.IsHidden)
            this.actionQueue.GetChildren().Last().AddChild(Menus.GamepadHint(Anchor.TopLeft, o => o.LeftTrigger, new(6f)));
    }

    /// <summary>
    /// Builds one level of the radial menu. categories is the path of category names already
    /// entered. pages holds one page index per level, and its last entry belongs to this level.
    /// Returns false when nothing would be shown. Going deeper, going back up or turning the page
    /// closes this menu and calls this method again with the changed path or pages.
    /// </summary>
    private bool OpenInteraction(IReadOnlyCollection<ActionType> actions, ActionInfo info, Vector2 center, string[] categories, int[] pages)
    {
        // An empty action list opens nothing.
        if (actions.Count <= 0)
            return false;

        List<Tooltip> autoSelectTooltips = new();
        List<Button> buttons = new();
        foreach (var action in actions)
        {
            var check = info.Person.CanExecuteAction(action, info);
            if (check.Type == CanExecuteResult.ResultType.Hidden)
                continue;

            // Each action's categories depend on the objects involved (see GetActionCategories),
            // so they are worked out for this ActionInfo.
            var actionCats = GetActionCategories(action, info);

            // An action whose full category list equals the current path becomes a button on this
            // level.
            if (actionCats.SequenceEqual(categories))
            {
                // possibleArguments is null when the action takes no arguments. Otherwise each
                // argument is paired with its own check result.
                var possibleArguments = action.GetPossibleArguments(info)?.Select(v => (v, v.CanBeExecuted(info))).ToArray();
                // The action is dropped when it has arguments, none of them is visible, and its
                // NoValidArgumentsResult is Hidden.
                if (possibleArguments != null && !possibleArguments.Any(v => v.Item2.Type != CanExecuteResult.ResultType.Hidden) && action.Settings.NoValidArgumentsResult.Type == CanExecuteResult.ResultType.Hidden)
                    continue;

                var actionButton = new Button(Anchor.Center, new(12f))
                                       {
                                           SetWidthBasedOnChildren = true,
                                           ChildPadding = new(4f, 2f),
                                           OnPressed = _ => this.OnActionSelected(action, info, possibleArguments),
                                           CanSelectDisabled = true
                                       }.AddHoverAnimation();
                buttons.Add(actionButton);

                // Decides the button's state. NoValidArgumentsResult applies when every argument
                // is hidden, including an empty argument list; otherwise the action's own check
                // applies. Any result other than Valid disables the button and shows its localized
                // reason right away, in auto-nav mode too.
                var checkArgument = possibleArguments?.All(v => v.Item2.Type == CanExecuteResult.ResultType.Hidden) == true ? action.Settings.NoValidArgumentsResult : check;
                if (checkArgument.Type != CanExecuteResult.ResultType.Valid)
                {
                    actionButton.IsDisabled = true;
                    var tooltip = actionButton.AddTooltip(Localization.Get(LnCategory.Actions, checkArgument.Name));
                    tooltip.DisplayInAutoNavMode = true;
                    tooltip.Delay = TimeSpan.Zero;
                    autoSelectTooltips.Add(tooltip);
                }

                actionButton.AddChild(new Paragraph(Anchor.TopLeft, float.MaxValue, action.GetDisplayName(info, true), true));
            }
            else if (actionCats.Intersect(categories).Count() >= categories.Length)
            {
                var nextCat = actionCats.Except(categories).FirstOrDefault();
                // Only one button is made per next category, tracked through the Category data
                // stored on earlier buttons.
                if (nextCat != null && buttons.All(b => b.GetData<string>("Category") != nextCat))
                {
                    var nextCats = categories.Append(nextCat).ToArray();
                    var catButton = new Button(Anchor.Center, new(12f))
                                        {
                                            SetWidthBasedOnChildren = true,
                                            ChildPadding = new(4f, 2f),
                                            OnPressed = _ =>
                                                        {
                                                            this.CloseInteraction(false);
                                                            this.OpenInteraction(actions, info, center, nextCats, pages.Append(0).ToArray());
                                                        },
                                            CanSelectDisabled = true
                                        }.AddHoverAnimation();
                    buttons.Add(catButton);
                    catButton.SetData("Category", nextCat);

                    // If every action whose path is exactly the next category gets the same check
                    // result, that shared result decides the category button; mixed results leave
                    // it enabled. Example: all Invalid for the same reason disables it with that
                    // reason; one Valid and one Invalid gives null, so it stays enabled.
                    CanExecuteResult? result = null;
                    foreach (var type in actions.Where(a => GetActionCategories(a, info).SequenceEqual(nextCats)))
                    {
                        var cr = info.Person.CanExecuteAction(type, info);
                        result ??= cr;

                        if (result != cr)
                        {
                            result = null;
                            break;
                        }
                    }

                    if (result != null && result.Value.Type != CanExecuteResult.ResultType.Valid)
                    {
                        catButton.IsDisabled = true;
                        var tooltip = catButton.AddTooltip(Localization.Get(LnCategory.Actions, result.Value.Name));
                        tooltip.DisplayInAutoNavMode = true;
                        tooltip.Delay = TimeSpan.Zero;
                        autoSelectTooltips.Add(tooltip);
                    }

                    catButton.AddChild(new Paragraph(Anchor.TopLeft, float.MaxValue, Localization.Get(LnCategory.Actions, nextCat) + "...", true));
                }
            }
        }

        var lastPage = true;
        var paged = false;

        // On page n, the first 7 × n buttons are dropped when that many exist. Example: 17 buttons
        // on page 2 gives start 14, leaving 3. When start is larger than the count, the full list
        // stays and the menu is not marked as paged.
        if (pages[^1] != 0)
        {
            var perPage = 7;
            var start = perPage * pages[^1];
            if (start <= buttons.Count)
            {
                buttons.RemoveRange(0, start);
                paged = true;
            }
        }

        // When more than 7 buttons remain, the first 7 are kept and a later page exists. Example
        // with 17: page 0 shows 7, page 1 drops 7 and cuts the remaining 10 to 7, and page 2 shows
        // 3 with lastPage true.
        if (buttons.Count > 7)
        {
            buttons.RemoveRange(7, buttons.Count - 7);
            paged = true;
            lastPage = false;
        }

        // The list can end up empty when every action was hidden or filtered out; then no menu
        // opens.
        if (buttons.Count <= 0)
            return false;

        // A full-screen root. Pressing it, anywhere outside a button, or pressing B closes the
        // menu; the close is deferred to the next update.
        var root = new Group(Anchor.TopLeft, Vector2.One, false);
        root.OnPressed = _ => this.CloseInteraction(defer: true);
        root.ActionSound = null;
        root.OnUpdated = (e, _) =>
                         {
                             if (e.Controls.Input.IsPressed(Options.Instance.BButton))
                                 e.OnPressed(e);
                         };
        // Named Interaction. Update checks for this name to block a second menu, and
        // CloseInteraction removes the root by this name.
        GameImpl.Instance.UiSystem.Add("Interaction", root);
        this.interactionGroup = root.AddChild(new Group(Anchor.TopLeft, Vector2.One, false) { CanBeMoused = false });
        foreach (var button in buttons)
        {
            this.interactionGroup.AddChild(button);
            // The first enabled button gets the initial selection for gamepad navigation.
            if (!button.IsDisabled && this.interactionGroup.Root.SelectedElement == null)
                this.interactionGroup.Root.SelectElement(button);
        }

        // A single button at the top level without pages stays centered. In every other case the
        // buttons are spread on a circle.
        if (buttons.Count > 1 || categories.Length != 0 || paged)
        {
            // Makes evenly spaced unit vectors, starting at (0, 1), which points down on screen,
            // and going around. They are then ordered so the more vertical directions come first.
            // With 4 buttons: (0,1), (1,0), (0,-1), (-1,0), ordered as (0,1), (0,-1), (1,0),
            // (-1,0).
            var interpolated = new Vector2[buttons.Count];
            for (var i = 0; i < interpolated.Length; i++)
            {
                var angle = MathHelper.TwoPi / interpolated.Length * i;
                interpolated[i] = new(MathF.Sin(angle), MathF.Cos(angle));
            }

            interpolated = interpolated.OrderBy(s => Math.Abs(s.X) > Math.Abs(s.Y)).ToArray();

            // base button width
            buttons = buttons.OrderBy(b => b.DisplayArea.Width).ToList();

            // Together with the sort by width above, this gives the narrowest buttons the vertical
            // slots and the widest the sideways ones. The distance grows by 4 per button up to 25,
            // plus 10 inside a category or when a paged page shows one button. Example: 6 buttons
            // at the top level without pages gives min(25, 24) = 24.
            var additionalPadding = paged && buttons.Count <= 1 || categories.Length != 0 ? 10 : 0;
            var distance = Math.Min(25, buttons.Count * 4) + additionalPadding;
            for (var i = 0; i < buttons.Count; i++)
            {
                var pos = interpolated[i];
                if (paged)
                    pos.X *= 1.25f;
                var button = buttons[i];
                // Each button moves along its direction by the distance plus half its own unscaled
                // size, so wider buttons sit further out. On paged menus the X component is
                // stretched by 1.25.
                button.PositionOffset = pos * distance + (pos * button.DisplayArea.Size / button.Scale / 2);
            }
        }

        // The center area is inserted as the first child. It holds the button that goes back up a
        // level and the page arrows.
        var centerArea = this.interactionGroup.AddChild(new Group(Anchor.Center, Vector2.One, true) { ChildPadding = new(10f), SetWidthBasedOnChildren = true }, 0);

        if (categories.Length != 0)
        {
            var up = centerArea.AddChild(new Button(Anchor.AutoInlineIgnoreOverflow, new(12f))
                                {
                                    SetWidthBasedOnChildren = true,
                                    ChildPadding = new(4f, 2f),
                                    OnPressed = _ =>
                                                {
                                                    this.CloseInteraction(false);
                                                    // Goes back up one level by dropping the last
                                                    // category and its page entry.
                                                    this.OpenInteraction(actions, info, center, categories[..^1], pages[..^1]);
                                                }
                                }).AddHoverAnimation();
            up.AddChild(new Paragraph(Anchor.TopLeft, float.MaxValue, "..." + Localization.Get(LnCategory.Actions, categories[^1]), true));
            up.Root.SelectElement(up);
        }

        if (paged)
        {
            var back = centerArea.AddChild(new Button(Anchor.AutoInlineIgnoreOverflow, new(14f, 12f), "<")
                                           {
                                               Padding = new(0f, 2f, 0f, 0f),
                                               OnPressed = _ =>
                                                           {
                                                               // The pages array belongs to this menu. Its last
                                                               // entry is changed in place and the same array is
                                                               // passed on, so the new menu opens on the
                                                               // neighbouring page.
                                                               pages[^1]--;
                                                               this.CloseInteraction(false);
                                                               this.OpenInteraction(actions, info, center, categories, pages);
                                                           },
                                               IsDisabled = pages[^1] <= 0,
                                               CanBeSelected = false
                                           }, 0)
                                 .AddHoverAnimation();
            back.AddChild(Menus.GamepadHint(Anchor.TopLeft, _ => Buttons.LeftShoulder, new(-6f, -6f), null));
            var fwrd = centerArea.AddChild(new Button(Anchor.AutoInlineIgnoreOverflow, new(14f, 12f), ">")
                                           {
                                               Padding = new(2f, 0f, 0f, 0f),
                                               OnPressed = _ =>
                                                           {
                                                               pages[^1]++;
                                                               this.CloseInteraction(false);
                                                               this.OpenInteraction(actions, info, center, categories, pages);
                                                           },
                                               IsDisabled = lastPage,
                                               CanBeSelected = false
                                           })
                                 .AddHoverAnimation();
            fwrd.AddChild(Menus.GamepadHint(Anchor.TopRight, _ => Buttons.RightShoulder, new(-6f, -6f), null));
            // The shoulder buttons turn the pages while this menu is the active root and the
            // matching arrow is enabled.
            centerArea.OnUpdated += (_, _) =>
                                    {
                                        if (!centerArea.IsActiveRoot())
                                            return;

                                        if (Tool.Input.IsPressed(Buttons.LeftShoulder) && !back.IsDisabled)
                                            back.OnPressed(back);
                                        else if (Tool.Input.IsPressed(Buttons.RightShoulder) && !fwrd.IsDisabled)
                                            fwrd.OnPressed(fwrd);
                                    };

            InGameHint.InteractionPages.Display();
        }

        // The menu is laid out around the viewport center and then shifted so that center lands on
        // the click point. Any button that would leave the viewport pushes the shift back inside.
        // Example: a button ending 20 units past the right edge moves everything 20 to the left.
        // The buttons are checked in turn, so a later push can change an earlier one.
        var viewport = this.interactionGroup.System.Viewport;
        var offset = center - viewport.Size.ToVector2() / 2f;
        foreach (var button in buttons)
        {
            var displayArea = button.DisplayArea.OffsetCopy(offset);
            if (displayArea.Right > viewport.Right)
                offset.X += viewport.Right - displayArea.Right;
            if (displayArea.Left < viewport.Left)
                offset.X += viewport.Left - displayArea.Left;

            if (displayArea.Bottom > viewport.Bottom)
                offset.Y += viewport.Bottom - displayArea.Bottom;
            if (displayArea.Top < viewport.Top)
                offset.Y += viewport.Top - displayArea.Top;
        }

        this.interactionGroup.Transform = Matrix.CreateTranslation(offset.X, offset.Y, 0f);
        // Tooltips that show in auto-nav mode move by the same shift, so they stay next to their
        // buttons.
        foreach (var tooltip in autoSelectTooltips)
            tooltip.AutoNavOffset = this.interactionGroup.System.Style.TooltipAutoNavOffset + offset;

        // With UI animations on, every button starts hidden and pops in on a short stagger, in the
        // order of the children.
        if (Options.Instance.UiAnimations)
        {
            var age = 0;
            foreach (var button in this.interactionGroup.GetChildren<Button>(recursive: true))
            {
                button.IsHidden = true;
                AnimateInteractionButton(button, age, t => t, () => button.Transform = Matrix.Identity);

                age++;
            }
        }

        return true;
    }

    /// <summary>
    /// Does nothing when no menu is open. With animation, the buttons shrink in a staggered order
    /// and the root is removed when the last one finishes. With defer, the root is removed on the
    /// next update. Otherwise it is removed right away.
    /// </summary>
    private void CloseInteraction(bool animate = true, bool defer = false)
    {
        if (this.interactionGroup == null)
            return;

        if (animate && Options.Instance.UiAnimations)
        {
            var buttons = this.interactionGroup.GetChildren<Button>(recursive: true).ToArray();
            var finished = 0;
            for (var index = 0; index < buttons.Length; index++)
            {
                var button = buttons[index];
                AnimateInteractionButton(button, index, t => 1f - t, () =>
                {
                    button.IsHidden = true;

                    if (++finished >= buttons.Length)
                        Cleanup();
                });
            }
        }
        else if(defer)
        {
            CoroutineHandler.InvokeLater(CoroutineEvents.Update, Cleanup);
        }
        else
        {
            Cleanup();
        }

        void Cleanup()
        {
            // Removes the menu's root by its name and clears the field, which lets Update open
            // menus again.
            this.interactionGroup?.System?.Remove(this.interactionGroup.Root?.Name);
            this.interactionGroup = null;
        }
    }

    /// <summary>
    /// Without arguments, it enqueues the action for the selected person and closes the menu on the
    /// next update. With arguments, it opens a dialog that pauses the game, listing the visible
    /// arguments sorted by result type and then by display name. An action with at most one
    /// argument enqueues on the first pick. Other actions toggle choices up to MaximumArguments and
    /// enqueue on Okay or Y.
    /// </summary>
    private void OnActionSelected(ActionType type, ActionInfo info, (ActionArgument argument, CanExecuteResult result)[] possibleArguments)
    {
        if(possibleArguments == null)
        {
            this.SelectedPerson.EnqueueAction<Actions.Action>(type, info);
            this.CloseInteraction(false, true);
            return;
        }

        var group = new CoveringGroup(true);
        var panel = group.AddChild(new Panel(Anchor.Center, new(150f, 1f), Vector2.Zero, true) { ChildPadding = new(3f) });

        var content = panel.AddChild(new Panel(Anchor.TopLeft, new(1f, 180f), Vector2.Zero, false, true, false) { ChildPadding = Padding.Empty, Texture = null });

        var selected = new HashSet<ActionArgument>();

        foreach (var (argument, result) in possibleArguments.Where(a => a.result != CanExecuteResult.Hidden)
                                                            .OrderBy(v => v.result.Type)
                                                            .ThenBy(v => v.argument.GetDisplayName()))
        {
            var (optGroup, button, selectSprite, tooltip) = argument.CreateGroup(_ =>
                                                                                 {
                                                                                     // Toggles the choice: HashSet.Add returns false when
                                                                                     // the argument is already chosen, and then it is
                                                                                     // removed.
                                                                                     if (!selected.Add(argument))
                                                                                         selected.Remove(argument);

                                                                                     if (type.Settings.MaximumArguments <= 1)
                                                                                     {
                                                                                         this.SelectedPerson.EnqueueAction<Actions.Action>(type, info, chosenArguments: argument);
                                                                                         this.CloseInteraction(defer: true);
                                                                                         group.Close();
                                                                                     }
                                                                                 }, result);

            content.AddChild(optGroup);

            if (type.Settings.MaximumArguments > 1)
            {
                // Once the limit is reached, every unchosen option disables itself, while chosen
                // ones stay enabled so they can be deselected. Example: with a maximum of 2 and
                // two chosen, a third option is disabled.
                button.AutoDisableCondition = b => !selected.Contains(argument) && selected.Count >= type.Settings.MaximumArguments;
                // The selection mark is shown only on chosen options.
                selectSprite.OnUpdated = (e, _) => e.IsHidden = !selected.Contains(argument);
            }
        }

        if (type.Settings.MaximumArguments > 1)
        {
            panel.AddChild(new VerticalSpace(3f));

            var okButton = panel.AddChild(new Button(Anchor.AutoCenter, new Vector2(50f, 12f), text: Localization.Get(LnCategory.Ui, "Okay"))
                                          {
                                              OnPressed = _ =>
                                                          {
                                                              this.SelectedPerson.EnqueueAction<Actions.Action>(type, info, chosenArguments: selected.ToArray());
                                                              this.CloseInteraction(defer: true);
                                                              group.Close();
                                                          },
                                              AutoDisableCondition = _ => selected.Count <= 0
                                          });
            okButton.OnUpdated += (_, _) =>
                                  {
                                      if (!okButton.IsDisabled && okButton.IsActiveRoot() && okButton.Controls.Input.IsPressed(Options.Instance.YButton))
                                          okButton.OnPressed(okButton);
                                  };
            okButton.AddChild(Menus.GamepadHint(Anchor.TopRight, o => o.YButton, new(-2f), new(8f)));

            panel.AddChild(new VerticalSpace(2f));
        }

        var root = GameImpl.Instance.UiSystem.Add("ActionArguments", group);
        root?.SetPauseGame(true);
        // Gives the first selectable element of the dialog the initial gamepad selection.
        group.Root?.SelectElement(group.GetChildren(c => c.CanBeSelected, true).FirstOrDefault());
    }

    /// <summary>
    /// Rebuilds the HUD when play mode is the current tool. The previous person is selected again
    /// if they still belong to the current household. Otherwise the choice of the first member made
    /// in Opened stays.
    /// </summary>
    public static void Reload()
    {
        if (GameImpl.Instance.CurrentTool is PlayModeTool playModeTool)
        {
            var prevSelected = playModeTool.SelectedPerson;
            playModeTool.Closed();
            playModeTool.Opened();

            if (prevSelected?.IsCurrentHousehold == true)
                playModeTool.SetSelectedPerson(prevSelected);
        }
    }

    /// <summary>
    /// Loads Sounds/Stings/ followed by the emotion's name for each emotion except Fine. A failed
    /// load is logged at debug level and leaves that emotion without a sting.
    /// </summary>
    internal static void LoadEmotionStings()
    {
        foreach (var emotion in EmotionType.Types.Values)
            if (emotion != EmotionType.Fine)
                try
                {
                    EmotionStings.Add(emotion, MlemGame.LoadContent<SoundEffect>("Sounds/Stings/" + emotion.Name));
                }
                catch
                {
                    ProgramConfig.Logger.Debug($"Emotion {emotion.Name} has no sting");
                }
    }

    /// <summary>
    /// Adds a scale animation that runs each frame. It waits 0.02 seconds times i, then over 0.2
    /// seconds, as timer rises by 5 per second, scales by OutBack(0.1 + 0.9 × f(timer)). onFinished
    /// runs once timer reaches 1. Opening passes t and closing passes 1 - t. Example: i = 3 waits
    /// 0.06 seconds. Nothing happens once the element has no UI system.
    /// </summary>
    private static void AnimateInteractionButton(Button button, int i, Func<float, float> timerFunction, Action onFinished)
    {
        var timer = 0f;
        var initialWait = TimeSpan.FromSeconds(0.02 * i);
        button.OnUpdated += (e, time) =>
                            {
                                if (e.System == null)
                                    return;

                                initialWait -= time.ElapsedGameTime;
                                if (initialWait > TimeSpan.Zero)
                                    return;

                                if (timer < 1f)
                                {
                                    button.IsHidden = false;
                                    e.ScaleTransform(Easings.OutBack(0.1f + timerFunction(timer) * 0.9f));
                                    timer += (float)time.ElapsedGameTime.TotalSeconds * 5f;

                                    if (timer >= 1f)
                                        onFinished();
                                }
                            };
    }

    /// <summary>
    /// Starts from the action type's configured categories and lets every involved map object
    /// change the list. Each object is told whether it is the main action object. A new list is
    /// returned on each call, and OpenInteraction compares such lists by sequence.
    /// </summary>
    private static List<string> GetActionCategories(ActionType type, ActionInfo info)
    {
        var categories = type.Settings.Categories.ToList();
        var main = info.GetActionObject<MapObject>();
        info.ForEachInvolvedObject<MapObject>(o =>
                                              {
                                                  o.ModifyActionCategories(type, info, o != main, categories);
                                                  return false;
                                              });
        return categories;
    }

    /// <summary>
    /// Tabs of the stats panel. This order sets the order of the tab buttons, and each numeric
    /// value is the first index into UiTexture for that tab's icon.
    /// </summary>
    public enum StatType
    {
        Needs,
        Emotions,
        Skills,
        Relationships,
        Job,
        LifeGoal,
        About
    }
}
