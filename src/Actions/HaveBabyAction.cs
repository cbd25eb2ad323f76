/*
 * Runs a four-hour, uncancelable out-of-town action, after which a baby is created. The baby's
 * parents are the person and, if found on the map, the pregnancy partner. For the player's
 * household a popup pauses the game and lets the player set the baby's name, pronouns, pregnancy
 * ability, voice and personality. Its Okay button stays disabled until the baby is complete. The
 * baby is then added to the map and household, and the pregnancy is cleared. The parent holds the
 * baby, each parent is marked as having become a parent, and the play mode tool is reloaded.
 */
using System;
using Microsoft.Xna.Framework;
using MLEM.Ui;
using MLEM.Ui.Elements;
using TinyLife.Objects;
using TinyLife.Tools;
using TinyLife.Uis;
using TinyLife.Utilities;

namespace TinyLife.Actions;

class HaveBabyAction : OutOfTownAction
{
    public HaveBabyAction(ActionType type, ActionInfo info) : base(type, info, false, NeedType.Toilet, NeedType.Hunger)
    {
    }

    /// <inheritdoc />
    public override bool CanCancel(Action cancelSource)
    {
        return false;
    }

    protected override CompletionType AndThenIsCompleted()
    {
        return this.CompleteIfTimeUp(TimeSpan.FromHours(4));
    }

    protected override void AndThenOnCompleted(CompletionType type)
    {
        // The partner is looked up by id on the person's map; if not found, only this person is a
        // parent.
        var other = this.Person.Map.GetObject<Person>(this.Person.PregnancyPartner);
        var parents = other != null ? new[] { this.Person, other } : new[] { this.Person };

        var baby = Person.Create(this.Person.Map, Random, AgeGroup.Baby, false, !this.Person.IsCurrentHousehold, false, false, parents);
        if (this.Person.IsCurrentHousehold)
        {
            var popup = new CoveringGroup(true, _ => false);
            var panel = popup.AddChild(new Panel(Anchor.Center, new(130, 150), Vector2.Zero, false, true));
            panel.AddChild(new Paragraph(Anchor.AutoCenter, 1, Localization.Get(LnCategory.Ui, "HadBaby"), true)
            {
                TextScale = 0.075f
            });
            panel.AddChild(new Paragraph(Anchor.AutoLeft, 1, Localization.Get(LnCategory.Ui, "HadBabyDescription", this.Person.FirstName), false)
            {
                PositionOffset = new Vector2(0, 1)
            });
            
            panel.AddChild(new VerticalSpace(5));
            
            CharacterCreator.CreateNameSelector(baby, panel);
            panel.AddChild(new VerticalSpace(5));

            // Spacing is added only when the pronoun selector returns true.
            if (CharacterCreator.CreatePronounSelector(baby, panel))
                panel.AddChild(new VerticalSpace(5));
            
            CharacterCreator.CreatePregnancyAbilitySelector(baby, panel);
            panel.AddChild(new VerticalSpace(5));
            CharacterCreator.CreateVoiceSelector(baby, panel);
            panel.AddChild(new VerticalSpace(5));
            panel.AddChild(CharacterCreator.CreatePersonalitySelector(baby, false));
            panel.AddChild(new VerticalSpace(5));

            var okay = panel.AddChild(new Button(Anchor.AutoCenter, new(100, 12), Localization.Get(LnCategory.Ui, "Okay"))
            {
                PositionOffset = new Vector2(0, 5),
                OnPressed = _ => popup.Close(true),
                AutoDisableCondition = _ => !CharacterCreator.IsPersonComplete(baby)
            });

            // The popup pauses the game while open, and the Okay button gets initial focus.
            GameImpl.Instance.UiSystem.Add("HadBaby", popup).SetPauseGame(true);
            popup.Root.SelectElement(okay);
        }
        // This runs immediately rather than when the popup closes; the popup edits the same baby
        // object.
        this.Person.Map.AddObject(baby);
            
        this.Person.SetPregnancyStatus(0, Guid.Empty);
        this.Person.Household.Add(baby);
        this.Person.SetHeldObject(baby);

        AdoptChildAction.OnBecameParent(this.Person, baby);
        if (other != null)
            AdoptChildAction.OnBecameParent(other, baby);

        PlayModeTool.Reload();
    }
}
