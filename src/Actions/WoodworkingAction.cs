/*
 * Runs one crafting job at a woodworking table. The person first walks to a free spot at the
 * table. Colors are then picked in a player prompt, or the recipe's defaults are used when the
 * action started automatically. An unfinished piece is then set on the table and its cost is
 * charged. Each update adds skill-scaled time to that piece, and completion compares this worked
 * time against the recipe's crafting time. On completion the piece is replaced by finished
 * furniture in the household's storage.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Extensions;
using MLEM.Misc;
using MLEM.Ui;
using MLEM.Ui.Elements;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Tools;
using TinyLife.Uis;
using TinyLife.Utilities;

namespace TinyLife.Actions;

/// <summary>A <see cref="MultiAction"/> for crafting woodwork on a woodworking table.</summary>
class WoodworkingAction : MultiAction
{
    /// <summary>
    /// May be null; then AndThenInitialize sets down no new piece, and progress comes only from an
    /// UnfinishedWoodwork already among the involved objects.
    /// </summary>
    [DataMember]
    private WoodworkingRecipe recipe;

    /// <summary>
    /// Kept so that a new woodworking sound starts only after the previous one has stopped, and so
    /// it can be stopped when the action completes.
    /// </summary>
    private SoundEffectInstance playingSound;

    /// <summary>Creates a new instance of this object.</summary>
    /// <param name="type">The action type this is an implementation of.</param>
    /// <param name="info">The basic action info.</param>
    /// <param name="recipe">The crafting recipe to create.</param>
    public WoodworkingAction(ActionType type, ActionInfo info, WoodworkingRecipe recipe = null) : base(type, info)
    {
        this.recipe = recipe;
    }

    /// <inheritdoc />
    public override float? GetProgress() => this.Info.GetInvolvedObject<UnfinishedWoodwork>()?.Recipe switch
    {
        { } recipe => (float) (this.Info.GetInvolvedObject<UnfinishedWoodwork>().TimeWorked / recipe.CraftingTime),
        _ => null
    };

    /// <inheritdoc />
    protected override IEnumerable<Action> CreateFirstActions()
    {
        // Needs an involved woodworking table with a free action spot; without one no walk is
        // queued and the person stays where they are.
        var table = this.Info.GetInvolvedObject<Furniture>(null, true, true, t => t.Type == FurnitureType.WoodworkingTable)?.GetFreeActionSpotInfo(this.Person);
        if (table != null)
            yield return ActionType.GoHere.Construct<Action>(table);
    }

    /// <inheritdoc />
    protected override void AndThenInitialize()
    {
        // Without a recipe there is nothing to build, so no prompt opens and no piece is placed.
        if (this.recipe == null)
            return;

        // This one array is shared by the color callbacks, the preview drawing and
        // InitializeWoodwork, so a color picked in the prompt reaches the placed piece.
        var colors = this.recipe.Output.Settings.DefaultColors.ToArray();

        if (this.StartedAutomatically)
            this.InitializeWoodwork(colors);
        else
        {
            // Only used to draw the preview; it is built with the same colors array, but DrawUi is
            // also handed the current colors on every draw.
            var preview = this.recipe.Output.Construct<Furniture>(colors, this.Person.Map);

            // The first callback stores the picked color at scheme slot i, and the second marks a
            // color as selected when it equals that slot's value.
            var colorSelection = Tool.ColorSelection(this.recipe.Output.Settings.ColorSchemes,
                (i, c) => colors[i] = c, (i, c) => colors[i] == c);

            var previewGroup = new Group(Anchor.AutoLeft, new(1, 50), false)
            {
                OnDrawn = (e, time, batch, _) =>
                {
                    preview.DrawUi(time, batch, e, 3, colors);
                }
            };

            // InitializeWoodwork runs only when the prompt is confirmed; until then no piece
            // exists, which AndThenIsCompleted allows by staying Active while the prompt is open.
            this.OpenPlayerPrompt(Localization.Get(LnCategory.Ui, "WoodworkingColorSelection"),
                _ => true,
                _ => this.InitializeWoodwork(colors), false,
                _ => new Group[] { colorSelection, previewGroup });
        }
    }

    /// <inheritdoc />
    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);

        if (this.Info.GetInvolvedObject<UnfinishedWoodwork>() is { } woodwork)
        {
            // Worked time grows faster than game time for efficient people, e.g. 10 in-game
            // minutes with a modifier of 1.5 add 15 minutes toward the recipe's crafting time.
            woodwork.TimeWorked += passedInGame * this.Person.GetEfficiencyModifier(1, this.Info, SkillType.Woodworking);
            this.Person.OccupyFreeActionSpot(woodwork.ParentFurniture, null);
            this.Person.GainSkill(SkillType.Woodworking, 15, this.Info, speedMultiplier);
            this.Person.DepleteNeed(NeedType.Energy, 15, speedMultiplier);
            this.Person.DepleteNeed(NeedType.Hygiene, 5, speedMultiplier);
            this.Person.RestoreNeed(NeedType.Entertainment, 20, this.Info, SkillType.Woodworking, speedMultiplier);
            this.Person.CurrentPose = Pose.WorkingStanding;

            // Chance of a splinter per update is 1 in 1000 × (skill level + 2) ÷ speed, e.g. 1 in
            // 2000 at level 0 and speed 1; higher skill makes it rarer.
            if (Action.Random.NextSingle(1000 * (this.Person.GetSkillLevel(SkillType.Woodworking) + 2) / speedMultiplier) < 1)
            {
                this.Person.AddEmotion(EmotionModifier.WoodworkingSplinter, 2, TimeSpan.FromHours(5), this.Type);
                this.ForceResult = CompletionType.Canceled;
            }

            // Restarts the loop sound once the previous instance has finished playing.
            if (this.playingSound == null || this.playingSound.State == SoundState.Stopped)
                this.playingSound = this.Person.Map.PlaySound("Sounds/Woodworking", woodwork.Position, woodwork.Floor, 1, Action.Random.NextSingle(-0.25f, 0.25f));
        }
    }

    /// <inheritdoc />
    protected override CompletionType AndThenIsCompleted()
    {
        // With no piece yet, the action waits while the color prompt is open, and fails once the
        // prompt is closed without a piece having been placed.
        if (this.Info.GetInvolvedObject<UnfinishedWoodwork>() is not { } woodwork)
            return this.PlayerPromptOpen ? CompletionType.Active : CompletionType.Failed;

        return woodwork.TimeWorked < woodwork.Recipe.CraftingTime
            ? this.CancelIfEmotional(EmotionType.Uncomfortable)
            : CompletionType.Completed;
    }

    /// <inheritdoc />
    protected override void AndThenOnCompleted(CompletionType type)
    {
        if (type == CompletionType.Completed)
        {
            if (this.Info.GetInvolvedObject<UnfinishedWoodwork>() is { } woodwork)
            {
                // The piece is removed first, and its Id is handed to the finished furniture.
                woodwork.RemoveAndUnlink();

                var furniture = woodwork.Recipe.Output.Construct<Furniture>(woodwork.SelectedColors, this.Person.Map, new Vector2(-1), -1, woodwork.Id);
                furniture.CustomPrice = woodwork.Recipe.Output.Settings.Price * woodwork.Recipe.PriceMultiplier;
                // A person with the CapableCarpenter personality always gets a masterpiece;
                // everyone else gets a skill-based random quality.
                furniture.Quality = this.Person.HasPersonality(PersonalityType.CapableCarpenter) ? Quality.Masterpiece : SkillType.Woodworking.GetRandomQuality(this.Person, Action.Random, true, this.Type);
                furniture.SetCreator(this.Person);
                this.Person.Household?.FurnitureStorage.Add(furniture);
                if (this.Person.IsCurrentHousehold)
                    Notifications.Add(this.Person, Localization.Get(LnCategory.Ui, "FinishedWoodwork", this.Person.FirstName, furniture.DisplayName));
            }
        }

        // Runs for every completion type, including cancels from a splinter.
        this.playingSound?.Stop();
    }

    private void InitializeWoodwork(int[] colors)
    {
        if (this.Info.GetActionObject<Furniture>() is { } table)
        {
            // The unfinished piece shows one color: the one picked for the SimpleWood scheme slot,
            // or 0 if the recipe has no such slot.
            var index = Array.IndexOf(this.recipe.Output.Settings.ColorSchemes, ColorScheme.SimpleWood);
            var defaultColors = new[] { index >= 0 ? colors[index] : 0 };

            // If AddChild returns null, nothing is charged and no sound plays.
            if (table.AddChild<UnfinishedWoodwork>(FurnitureType.UnfinishedWoodwork, table.Rotation, defaultColors) is { } woodwork)
            {
                woodwork.Recipe = this.recipe;
                woodwork.SelectedColors = colors;
                woodwork.SetCreator(this.Person, false);

                this.Person.Money -= this.recipe.Output.Settings.Price * this.recipe.PriceMultiplier;
                this.Person.Map.PlaySound("Sounds/SetDownWood", woodwork.Position, woodwork.Floor, 1);
            }
        }
    }
}
