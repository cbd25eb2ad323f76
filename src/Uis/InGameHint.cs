/*
 * Defines one-time tutorial hints, each with a name, an icon, an optional trigger condition and an
 * optional builder for extra controls. All hints go into one name-keyed registry that is exposed
 * read-only. Update shows any hint whose condition holds and whose name is not yet in the save's
 * DisplayedHints. A hint without a condition appears only when Display is called directly. Each
 * hint opens as a game-pausing modal under the UI key "Hint". Pressing Okay records the name, so
 * that hint never returns for this save.
 */
using DynamicEnums;
using Microsoft.Xna.Framework;
using MLEM.Extensions;
using MLEM.Misc;
using MLEM.Textures;
using MLEM.Ui;
using MLEM.Ui.Elements;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TinyLife.Emotions;
using TinyLife.Tools;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Uis; 

public class InGameHint {

    private static readonly Dictionary<string, InGameHint> PrivateHints = new();
    /// <summary>
    /// A wrapper over PrivateHints, so hints registered later, such as modded ones, also show up
    /// here.
    /// </summary>
    public static readonly ReadOnlyDictionary<string, InGameHint> Hints = new(PrivateHints);

    public static readonly InGameHint Introduction;
    public static readonly InGameHint PersonalityTypes;
    public static readonly InGameHint ClothesIntentions;
    public static readonly InGameHint Interactions;
    public static readonly InGameHint Outfits;
    public static readonly InGameHint InteractionPages;
    public static readonly InGameHint OutOfTownActions;
    public static readonly InGameHint LotEmployments;
    public static readonly InGameHint MultiMaps;
    public static readonly InGameHint EmotionInfluences;

    static InGameHint() {
        Introduction = Register(new("Introduction", TextureHandler.UiTexture[12, 12], additionalContent: (a, p) => {
            Checkbox skip = null;
            // The index is one less than the panel's current child count, so the checkbox goes
            // ahead of the last child already added.
            p.AddChild(skip = new Checkbox(Anchor.AutoCenter, new Vector2(100, 12), Localization.Get(LnCategory.Ui, "SkipFurtherHints")) {
                PositionOffset = new Vector2(0, 5),
            }, p.GetChildren().Count() - 1);

            // The checkbox is read only when it leaves the UI as the hint closes. If checked,
            // every name registered at that moment is marked displayed.
            skip.OnRemovedFromUi += _ => {
                if (skip.Checked)
                    PerSaveOptions.Instance.DisplayedHints.UnionWith(Hints.Keys);
            };
        }));
        PersonalityTypes = Register(new("PersonalityTypes", TextureHandler.UiTexture[1, 9]));
        ClothesIntentions = Register(new("ClothesIntentions", TextureHandler.UiTexture[10, 4]));
        Interactions = Register(new("Interactions", TextureHandler.UiTexture[12, 0]));
        Outfits = Register(new("Outfits", TextureHandler.UiTexture[10, 4]));
        InteractionPages = Register(new("InteractionPages", TextureHandler.UiTexture[0, 2]));
        OutOfTownActions = Register(new("OutOfTownActions", TextureHandler.UiTexture[2, 2]));
        LotEmployments = Register(new("LotEmployments", TextureHandler.UiTexture[16, 2]));
        MultiMaps = Register(new("MultiMaps", TextureHandler.UiTexture[19, 3]));
        EmotionInfluences = Register(new("EmotionInfluences", TextureHandler.UiTexture[1, 4]));
        
        // These hints chain: HouseholdSelection waits for Introduction and Controls waits for
        // HouseholdSelection, so they appear one after another on later updates.
        var household = Register(new("HouseholdSelection", TextureHandler.UiTexture[2, 2], g => g.Mode == GameImpl.GameMode.SelectHousehold && Introduction.HasBeenDisplayed));
        Register(new("Controls", TextureHandler.UiTexture[2, 13], g => g.Mode == GameImpl.GameMode.SelectHousehold && household.HasBeenDisplayed));
        Register(new("CharacterCreation", TextureHandler.UiTexture[10, 4], g => g.Mode == GameImpl.GameMode.CharacterCreation));
        Register(new("Emotions", TextureHandler.UiTexture[1, 4], g => g.CurrentTool is PlayModeTool t && t.SelectedPerson.Emotion != EmotionType.Fine));

        // Registers one hint per stat type, named like "{type}Tab", with the icon column taken
        // from the enum's integer value.
        foreach (var type in EnumHelper.GetValues<PlayModeTool.StatType>())
            Register(new($"{type}Tab", TextureHandler.UiTexture[(int)type, 4], g => g.CurrentTool is PlayModeTool t && t.SelectedStat == type));

        Register(new("GameSpeed", TextureHandler.UiTexture[4, 0], g => g.Speed > GameSpeed.Fast));
        Register(new("WallpaperTool", TextureHandler.UiTexture[5, 1], g => g.CurrentTool is WallpaperTool));
        Register(new("FurnitureTool", TextureHandler.UiTexture[6, 1], g => g.CurrentTool is FurnitureTool));
        Register(new("TileTool", TextureHandler.UiTexture[4, 1], g => g.CurrentTool is TileTool));
        Register(new("RoofTool", TextureHandler.UiTexture[7, 1], g => g.CurrentTool is RoofTool));
        Register(new("StairsTool", TextureHandler.UiTexture[2, 6], g => g.CurrentTool is StairsTool));
        Register(new("MoveLotTool", TextureHandler.UiTexture[12, 1], g => g.CurrentTool is MoveLotTool));
        // The pattern binds as Mode is (BuildOnly or InGameHousehold), and that whole test is combined with
        // the tool check.
        Register(new("RemoveTool", TextureHandler.UiTexture[9, 1], g => g.CurrentTool is RemoveTool && g.Mode is GameImpl.GameMode.BuildOnly or GameImpl.GameMode.InGameHousehold));
        // A null or empty Employments array fails the property pattern, so only lots with at least
        // one employment that are also visible count.
        Register(new("OpeningHours", TextureHandler.UiTexture[16, 2], g => g.CurrentMap.GetLots().Any(l => l.Type.Employments is { Length: > 0 } && g.IsLotVisible(l))));
        Register(new("MultipleFloorsBuildMode", TextureHandler.UiTexture[2, 6], g => Options.Instance.CurrentFloor > 0 && g.Mode is GameImpl.GameMode.BuildOnly or GameImpl.GameMode.InGameHousehold && g.CurrentTool is not PlayModeTool));
    }

    public readonly string Name;
    public readonly TextureRegion Icon;
    public readonly Func<GameImpl, bool> Condition;
    public readonly Action<CoveringGroup, Panel> AdditionalContent;
    /// <summary>
    /// Read from the per-save options on every access, so the answer follows whichever save is
    /// loaded.
    /// </summary>
    public bool HasBeenDisplayed => PerSaveOptions.Instance.DisplayedHints.Contains(this.Name);

    public InGameHint(string name, TextureRegion icon, Func<GameImpl, bool> condition = null, Action<CoveringGroup, Panel> additionalContent = null) {
        this.Name = name;
        this.Icon = icon;
        this.Condition = condition;
        this.AdditionalContent = additionalContent;
    }

    public void Display() {
        // A hint blocked by an open hint window is not recorded. Update will try it again while
        // its condition still holds.
        if (this.HasBeenDisplayed || GameImpl.Instance.UiSystem.Get("Hint") != null)
            return;

        var hintMenu = new CoveringGroup(true, _ => false, false, true);

        var panel = hintMenu.AddChild(new Panel(Anchor.Center, new Vector2(130), Vector2.Zero, true) {
            ChildPadding = new Padding(5, 5, 3, 5),
            DrawColor = ColorHelper.FromHexRgb(0x9ED3D9),
        });

        panel.AddChild(new Image(Anchor.AutoCenter, new Vector2(24), this.Icon));
        panel.AddChild(new Paragraph(Anchor.AutoLeft, 1f, Localization.Get(LnCategory.InGameHints, this.Name)));
        Panel secondary = panel;
        Button okayButton = new(Anchor.AutoCenter, new Vector2(100, 12), Localization.Get(LnCategory.Ui, "Okay")) {
            PositionOffset = new Vector2(0, 5),
            OnPressed = _ => {
                // Only the Okay button records the name, so closing the window any other way
                // leaves the hint eligible to show again.
                PerSaveOptions.Instance.DisplayedHints.Add(this.Name);
                hintMenu.Close(true);
            }
        };
        Button button1 = secondary.AddChild(okayButton);

        this.AdditionalContent?.Invoke(hintMenu, panel);

        // The game stays paused while the hint window is open.
        GameImpl.Instance.UiSystem.Add("Hint", hintMenu).SetPauseGame(true);
        // Focuses the Okay button so gamepad or keyboard input can dismiss the hint straight away.
        hintMenu.Root.SelectElement(button1);
    }

    public static InGameHint Register(InGameHint hint) {
        SaveHandler.EnsureModdedName(hint.Name);
        // Dictionary.Add throws on a duplicate name, so each hint name can be registered only
        // once.
        PrivateHints.Add(hint.Name, hint);
        return hint;
    }

    internal static void Update(GameImpl game) {
        foreach (var hint in Hints.Values) {
            // HasBeenDisplayed is checked before the condition, so shown hints skip evaluating it.
            // When several hints match at once, only the first opens, because the rest find "Hint"
            // occupied.
            if (hint.Condition is not null && !hint.HasBeenDisplayed && hint.Condition(game))
                hint.Display();
        }
    }
}
