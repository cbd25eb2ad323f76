/*
 * Runs a character creation screen for one person at a time, with a person preview, a row of top
 * tabs, a content panel and a colour strip that each tab fills, and side rows for household
 * members and outfits. Pressing a tab clears the content and colour groups and rebuilds them from
 * the person being edited, so every edit ends by reopening the current tab or rebuilding the
 * outfit buttons. Clothing changes go through SetClothes and RemoveClothes, which charge or refund
 * money and move items to and from household storage. The edited person, the selected tab and the
 * last used clothes button are fields shared by every closure. Open creates the single instance
 * held in Active, and Close removes its UI root. The static helpers build name, pronoun, voice,
 * pregnancy and personality editors, and apply the pricing hooks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DynamicEnums;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MLEM.Extensions;
using MLEM.Input;
using MLEM.Misc;
using MLEM.Startup;
using MLEM.Textures;
using MLEM.Ui;
using MLEM.Ui.Elements;
using MLEM.Ui.Style;
using TinyLife.Objects;
using TinyLife.Tools;
using TinyLife.Utilities;
using TinyLife.World;
using Image = MLEM.Ui.Elements.Image;
using Paragraph = MLEM.Ui.Elements.Paragraph;

namespace TinyLife.Uis;

/// <summary>
/// Character creation menu UI.
/// </summary>
public class CharacterCreator
{
    /// <summary>
    /// Set by Open and cleared by Close; Open throws while it is non-null, so at most one creator
    /// exists at a time.
    /// </summary>
    public static CharacterCreator Active { get; private set; }

    /// <summary>
    /// Compared against the household's TotalMemberAmount in InitPeopleTabs; once the household
    /// reaches 8, no add-person button is built.
    /// </summary>
    public const int MaxHouseholdSize = 8;
    /// <summary>
    /// The add-outfit button is built only while the person has fewer than 10 outfits, so a person
    /// can hold up to 10.
    /// </summary>
    public const int MaxOutfitAmount = 10;

    /// <summary>
    /// Raised by GetCustomPrice after the thrifty modifier has been applied; handlers get the price
    /// by ref and may replace it or set it to null, which means no custom price.
    /// </summary>
    public static event GetCustomPriceDelegate OnGetCustomPrice;
    /// <summary>
    /// Raised by BoughtItem after the thrifty emotions have been added, once for each item that is
    /// charged for.
    /// </summary>
    public static event BoughtItemDelegate OnBoughtItem;

    /// <summary>
    /// Shared by every instance and by the static helpers; used for random names, new people and
    /// the random items that replace stored clothes in a copied outfit.
    /// </summary>
    private static readonly Random Random = new();

    public delegate void BoughtItemDelegate(Person person, WornClothes clothes);

    /// <summary>
    /// customPrice arrives as the modified price, or null when the thrifty modifier left the price
    /// unchanged.
    /// </summary>
    public delegate void GetCustomPriceDelegate(Person person, WornClothes clothes, ref float? customPrice);

    /// <summary>
    /// Registered with the UI system under "CharacterCreator"; Close removes it by its name.
    /// </summary>
    private readonly RootElement root;
    /// <summary>
    /// The scrolling panel that the selected tab's content callback fills; it is emptied each time
    /// a tab is pressed.
    /// </summary>
    private readonly Panel content;
    /// <summary>
    /// Holds the tab buttons and the shoulder-button hints; its update handler turns shoulder
    /// presses into tab changes.
    /// </summary>
    private readonly Group tabGroup;
    /// <summary>
    /// Tab buttons in creation order, which OpenTab indexes: the Person tab only when full, then
    /// the nine clothing layers, outfit info and description. Index 0 is therefore the Person tab
    /// in full mode and the Hair tab otherwise.
    /// </summary>
    private readonly List<Element> tabs;
    /// <summary>
    /// Column of outfit buttons, fully rebuilt by InitOutfitTabs.
    /// </summary>
    private readonly Element outfits;

    /// <summary>
    /// The tab pressed last. Edits reopen it through this.tabs.IndexOf(this.selectedTab) so the
    /// content shows the new state.
    /// </summary>
    private Element selectedTab;
    /// <summary>
    /// Replaced by SwitchPerson. Closures read this field when they run rather than capturing the
    /// person, so they follow switches.
    /// </summary>
    private Person person;
    /// <summary>
    /// Set by SetClothes so that the B button in the colour strip can return selection to the item
    /// just chosen; cleared whenever OpenTab selects the first element.
    /// </summary>
    private Element lastClothesButton;

    /// <summary>
    /// full turns on the Person tab, adding and deleting household members, the completion checks
    /// on Done and Export, and the confirmation before leaving.
    /// </summary>
    private CharacterCreator(UiSystem ui, Person initialPerson, bool full)
    {
        this.person = initialPerson;
        // Full-screen group that fills its display area with a solid colour, drawn through the
        // batch's blank texture, behind everything else.
        var group = new Group(Anchor.TopLeft, Vector2.One, false)
        {
            OnDrawn = (e, _, batch, _) => { batch.Draw(batch.GetBlankTexture(), e.DisplayArea, new Color(49, 101, 43)); }
        };

        group.AddChild(InGameUi.CreateTimeAndDayPanel(Anchor.TopRight));

        // Central 200 by 160 panel that holds the preview, the tabs, the content, the people row
        // and the outfit column.
        var panel = group.AddChild(new Panel(Anchor.Center, new Vector2(200, 160), Vector2.Zero, false, false));
        {
            // Draws the edited person every frame at four times the element scale, facing down.
            // CanAutoAnchorsAttach is false so auto-anchored siblings do not lay out after it.
            panel.AddChild(new Group(Anchor.TopLeft, new Vector2(60, 130), false)
                {
                    PositionOffset = new Vector2(0, 5),
                    OnDrawn = (e, _, batch, _) =>
                    {
                        this.person.DrawUi(batch, e.Area.Location, e.Scale * 4, Direction2.Down);
                    },
                    CanAutoAnchorsAttach = false
                }
            );

            // Must exist before the CreateTopTab calls below, which append to it.
            this.tabs = new List<Element>();

            // Sits 17 units above the panel and grows with its children. Its update handler moves
            // between tabs with the shoulder buttons.
            this.tabGroup = panel.AddChild(new Group(Anchor.TopLeft, new Vector2(12), false)
                {
                    SetWidthBasedOnChildren = true,
                    PositionOffset = new Vector2(0, -17),
                    OnUpdated = (e, _) =>
                    {
                        // Steps from the selected tab towards the pressed shoulder and keeps
                        // stepping while OpenTab returns false, which it does for hidden tabs.
                        // Example: with tabs 0 to 3, tab 2 hidden and tab 3 selected, LeftShoulder
                        // tries 2, is refused, then opens 1.
                        var index = this.tabs.IndexOf(this.selectedTab);

                        if (index > 0 && e.Controls.Input.IsPressed(Buttons.LeftShoulder))
                            do
                                index--;
                            while (!this.OpenTab(index));
                        else if (index < this.tabs.Count - 1 && e.Controls.Input.IsPressed(Buttons.RightShoulder))
                            do
                                index++;
                            while (!this.OpenTab(index));
                    }
                }
            );

            // The 120-wide right column; it stacks the content panel over the colour group and
            // squishes the content as the colours grow.
            var subPanel = panel.AddChild(new SquishingGroup(Anchor.TopRight, new Vector2(120, 1)));

            // Panel that scrolls overflowing content; AddGamepadScrolling lets a controller scroll
            // it as well.
            this.content = subPanel.AddChild(new Panel(Anchor.TopLeft, Vector2.One, Vector2.Zero, false, true, false)
                {
                    ChildPadding = new Padding(2, 4, 2, 2)
                }
            );

            this.content.AddGamepadScrolling();

            // Sets its height from its children, so it takes space only when a colour selection
            // has been added to it.
            var colors = subPanel.AddChild(new Group(Anchor.BottomLeft, Vector2.One, true) { ChildPadding = new Padding(0, 0, 2, 0) });

            // The Person tab exists only in full mode, which shifts the index of every later tab
            // by one.
            if (full)
            {
                // Rebuilt from the current person each time the tab is pressed, so switching
                // person or age shows fresh values.
                this.CreateTopTab(colors, new Point(8, 2), Localization.Get(LnCategory.Clothes, "Person"), p =>
                    {
                        // Name selector
                        CreateNameSelector(this.person, p);
                        p.AddChild(new VerticalSpace(5));

                        // CreatePronounSelector returns false and adds nothing when the language
                        // has no gendered pronouns, and then the spacer is skipped too.
                        if (CreatePronounSelector(this.person, p))
                            p.AddChild(new VerticalSpace(5));

                        // Age selector
                        p.AddChild(new Paragraph(Anchor.AutoLeft, 1, Localization.Get(LnCategory.Ui, "Age"), true));

                        // The closed dropdown's label is recomputed from the person's current age
                        // on each draw.
                        var ageDrop = p.AddChild(new Dropdown(Anchor.AutoLeft, new Vector2(1, 12), string.Empty)
                            {
                                PositionOffset = new Vector2(0, 1),
                            }
                        );
                        ageDrop.Panel.ChildPadding = new Padding(5, 2);
                        ageDrop.Text.GetTextCallback = _ => Localization.Get(LnCategory.Ui, this.person.Age + "Age");

                        foreach (var age in Person.AgeGroups)
                        {
                            var paragraph = new Paragraph(Anchor.AutoCenter, 1, Localization.Get(LnCategory.Ui, $"{age}Age"), true)
                            {
                                CanBeMoused = true,
                                CanBeSelected = true,
                                PositionOffset = new Vector2(0, 1)
                            };

                            paragraph.OnPressed = _ =>
                            {
                                // Age decides which clothes and intentions are valid, so the
                                // outfit previews are rebuilt and the current tab, the Person tab
                                // here, is reopened with its first element selected.
                                this.person.Age = age;
                                this.InitOutfitTabs();

                                this.OpenTab(this.tabs.IndexOf(this.selectedTab), true);
                            };

                            paragraph.OnMouseEnter += _ => paragraph.TextColor = new Color(100, 100, 100);
                            paragraph.OnMouseExit += _ => paragraph.TextColor = Color.Black;

                            ageDrop.AddElement(paragraph);
                        }

                        // Appended after the age choices as the last dropdown entry.
                        ageDrop.AddElement(Menus.EarlyAccessRoadmap(Anchor.AutoLeft, Vector2.One, "AdditionalAgeGroups"));

                        p.AddChild(new VerticalSpace(5));

                        CreatePregnancyAbilitySelector(this.person, p);

                        p.AddChild(new VerticalSpace(5));

                        // Skin color
                        p.AddChild(new Paragraph(Anchor.AutoLeft, 1, Localization.Get(LnCategory.Clothes, "Skin"), true));

                        var skinColors = p.AddChild(new Group(Anchor.AutoLeft, new Vector2(1, 12), true));
                        // Skin colour is written to the Body and Arms layers of every outfit, so
                        // skin matches across outfits. This picker lives inside the content, not
                        // in the shared colour strip.
                        this.AddColors(skinColors, this.person.CurrentOutfit.Clothes[ClothesLayer.Body].Type, true, false, ClothesLayer.Body, ClothesLayer.Arms);
                        p.AddChild(new VerticalSpace(5));

                        // Eye color
                        p.AddChild(new Paragraph(Anchor.AutoLeft, 1, Localization.Get(LnCategory.Clothes, "Eyes"), true));

                        var eyeColors = p.AddChild(new Group(Anchor.AutoLeft, new Vector2(1, 12), true));
                        // Eye colour is likewise applied to all outfits.
                        this.AddColors(eyeColors, this.person.CurrentOutfit.Clothes[ClothesLayer.Eyes].Type, true, false, ClothesLayer.Eyes);
                        p.AddChild(new VerticalSpace(5));

                        // Voice
                        CreateVoiceSelector(this.person, p);
                        p.AddChild(new VerticalSpace(5));

                        // Relationship selector
                        if (this.person.Household.Members.Count() > 1)
                        {
                            p.AddChild(new Paragraph(Anchor.AutoLeft, 1, Localization.Get(LnCategory.Ui, "Relations"), true));

                            // Each other member gets a portrait, a label and up to three
                            // dropdowns: genealogy, relationship type and romance.
                            foreach (var other in this.person.Household.Members.Where(o => o != this.person))
                            {
                                // Both directions are fetched because friendship and romance
                                // changes are written to each side.
                                var thisRel = this.person.GetRelationship(other, true);
                                var otherRel = other.GetRelationship(this.person, true);

                                p.AddChild(new Image(Anchor.AutoLeft, new Vector2(12), new TextureRegion(other.Portrait)));

                                p.AddChild(new Paragraph(Anchor.AutoInline, 1, Localization.Get(LnCategory.Ui, "GenealogyRelation", other.FullName), true) { Padding = new Padding(0, 0, 4, 0), TextScale = 0.05f });

                                var gen = p.AddChild(new Dropdown(Anchor.AutoLeft, new Vector2(1, 12), string.Empty)
                                    {
                                        PositionOffset = new Vector2(0, 1)
                                    }
                                );
                                gen.Panel.ChildPadding = new Padding(5, 2);
                                // The label reads the genealogy stored on the other member's
                                // relationship, the same object the options below set.
                                gen.Text.GetTextCallback = _ => Localization.Get(LnCategory.Ui, otherRel.Genealogy.ToString());

                                foreach (var type in DynamicEnums.EnumHelper.GetValues<GenealogyType>())
                                {
                                    // A genealogy option is listed only if it fits the other
                                    // member's age and its opposite fits the edited person's age,
                                    // so the pair stays consistent from both sides.
                                    if (type.IsAgeAppropriate(other.Age) && type.GetOpposite().IsAgeAppropriate(this.person.Age))
                                    {
                                        var paragraph = new Paragraph(Anchor.AutoCenter, 1, Localization.Get(LnCategory.Ui, type.ToString()), true)
                                        {
                                            CanBeMoused = true,
                                            CanBeSelected = true,
                                            PositionOffset = new Vector2(0, 1)
                                        };

                                        paragraph.OnPressed = _ =>
                                        {
                                            // Only the other member's relationship is set
                                            // directly; the dropdown closes after the choice.
                                            otherRel.SetGenealogy(type, true);
                                            gen.IsOpen = false;
                                        };

                                        paragraph.OnMouseEnter += _ => paragraph.TextColor = new Color(100, 100, 100);
                                        paragraph.OnMouseExit += _ => paragraph.TextColor = Color.Black;

                                        gen.AddElement(paragraph);
                                    }
                                }

                                var friend = p.AddChild(new Dropdown(Anchor.AutoLeft, new Vector2(1, 12), string.Empty)
                                    {
                                        PositionOffset = new Vector2(0, 1)
                                    }
                                );
                                friend.Panel.ChildPadding = new Padding(5, 2);
                                // Reads the type from the edited person's side; both sides are set
                                // together below.
                                friend.Text.GetTextCallback = _ => Localization.Get(LnCategory.Ui, thisRel.Type.ToString());

                                foreach (var type in DynamicEnums.EnumHelper.GetValues<RelationshipType>())
                                {
                                    var paragraph = new Paragraph(Anchor.AutoCenter, 1, Localization.Get(LnCategory.Ui, type.ToString()), true)
                                    {
                                        CanBeMoused = true,
                                        CanBeSelected = true,
                                        PositionOffset = new Vector2(0, 1)
                                    };

                                    paragraph.OnPressed = _ =>
                                    {
                                        // Written to both relationship objects so the two people
                                        // always agree on the type.
                                        thisRel.Type = type;
                                        otherRel.Type = type;
                                        friend.IsOpen = false;
                                    };

                                    paragraph.OnMouseEnter += _ => paragraph.TextColor = new Color(100, 100, 100);
                                    paragraph.OnMouseExit += _ => paragraph.TextColor = Color.Black;

                                    friend.AddElement(paragraph);
                                }

                                var romance = p.AddChild(new Dropdown(Anchor.AutoLeft, new Vector2(1, 12), string.Empty)
                                    {
                                        PositionOffset = new Vector2(0, 1),
                                        OnUpdated = (e, _) =>
                                        {
                                            // Evaluated every update: the romance dropdown is
                                            // hidden when either person is younger than an adult,
                                            // when they are related, or when the edited person is
                                            // aromantic. A change of age or genealogy made in the
                                            // same tab takes effect on the next frame.
                                            var invalid = this.person.Age < AgeGroup.Adult || other.Age < AgeGroup.Adult || thisRel.Genealogy != GenealogyType.Unrelated || this.person.HasPersonality(PersonalityType.Aromantic);

                                            e.IsHidden = invalid;
                                        }
                                    }
                                );
                                romance.Panel.ChildPadding = new Padding(5, 2);
                                romance.Text.GetTextCallback = _ => Localization.Get(LnCategory.Ui, thisRel.RomanceType.ToString());

                                foreach (var type in DynamicEnums.EnumHelper.GetValues<RomanceType>())
                                {
                                    var paragraph = new Paragraph(Anchor.AutoCenter, 1, Localization.Get(LnCategory.Ui, type.ToString()), true)
                                    {
                                        CanBeMoused = true,
                                        CanBeSelected = true,
                                        PositionOffset = new Vector2(0, 1)
                                    };

                                    paragraph.OnPressed = _ =>
                                    {
                                        // Stored on both sides, like the relationship type.
                                        thisRel.RomanceType = type;
                                        otherRel.RomanceType = type;
                                        romance.IsOpen = false;
                                    };

                                    paragraph.OnMouseEnter += _ => paragraph.TextColor = new Color(100, 100, 100);
                                    paragraph.OnMouseExit += _ => paragraph.TextColor = Color.Black;

                                    romance.AddElement(paragraph);
                                }
                            }

                            p.AddChild(new VerticalSpace(5));
                        }

                        // lockCurrent is false so the person's current personalities can be
                        // removed here.
                        p.AddChild(CreatePersonalitySelector(this.person, false)).AddChild(new VerticalSpace(5));
                    }
                );
            }

            // One tab per clothing layer. The returned fraction shifts the item preview up by that
            // part of the texture height so the layer shows in the button; it is read when the
            // tab's content is built, so age changes apply. Example: -0.5 on a texture 64 pixels
            // tall draws it 32 pixels higher.
            this.CreateCategory(colors, new Point(9, 2), ClothesLayer.Hair, () => this.person.Age < AgeGroup.Child ? -0.15f : 0);
            this.CreateCategory(colors, new Point(16, 8), ClothesLayer.FacialHair, () => 0);
            this.CreateCategory(colors, new Point(11, 2), ClothesLayer.Shirt, () => this.person.Age < AgeGroup.Child ? -0.35f : -0.25f);
            this.CreateCategory(colors, new Point(10, 2), ClothesLayer.Pants, () => this.person.Age < AgeGroup.Child ? -0.55f : -0.5f);
            this.CreateCategory(colors, new Point(12, 2), ClothesLayer.Shoes, () => -0.5f);
            this.CreateCategory(colors, new Point(14, 8), ClothesLayer.HeadAccessories, () => 0);
            this.CreateCategory(colors, new Point(12, 8), ClothesLayer.FaceAccessories, () => 0);
            this.CreateCategory(colors, new Point(15, 8), ClothesLayer.Accessories, () => -0.25f);
            this.CreateCategory(colors, new Point(13, 8), ClothesLayer.ArmAccessories, () => -0.25f);

            // Lists one checkbox per intention that the edited person's current outfit may be
            // marked with.
            this.CreateTopTab(colors, new Point(10, 4), Localization.Get(LnCategory.Ui, "OutfitInfo"), p =>
                {
                    p.AddChild(new Paragraph(Anchor.AutoLeft, 1, Localization.Get(LnCategory.Ui, "OutfitIntentions"), true));
                    p.AddChild(new Paragraph(Anchor.AutoLeft, 1, _ => Localization.Get(LnCategory.Ui, "OutfitIntentionsInfo")) { TextScale = 0.05f });

                    foreach (var intention in Clothes.AllIntentions)
                    {
                        // None is not a real choice, and intentions unavailable for the person's
                        // age are left out.
                        if (intention == ClothesIntention.None || !intention.IsAvailableForAge(this.person.Age))
                            continue;

                        // An intention can only be checked when the outfit matches it closely
                        // enough. Example: a 40 percent match against a 50 percent requirement
                        // disables the box.
                        var disabled = this.person.CurrentOutfit.GetIntentionPercentage(intention) < intention.GetRequiredMatchPercentage();
                        // The first outfit must stay an everyday outfit, so that box is locked on
                        // that outfit.
                        var everyday = this.person.CurrentOutfitIndex == 0 && intention == ClothesIntention.Everyday;
                        var checkbox = p.AddChild(new Checkbox(Anchor.AutoLeft, new Vector2(1, 12), Localization.Get(LnCategory.Clothes, $"Intention{intention}"), false)
                            {
                                Checked = this.person.CurrentOutfit.Intentions.HasFlag(intention),
                                OnCheckStateChange = (_, v) =>
                                {
                                    // Sets or clears only this intention's bit in the flags,
                                    // leaving the others as they were.
                                    if (v)
                                        this.person.CurrentOutfit.Intentions |= intention;
                                    else
                                        this.person.CurrentOutfit.Intentions &= ~intention;
                                },
                                IsDisabled = disabled || everyday,
                                CanSelectDisabled = true
                            }
                        );
                        // Only one tooltip is attached; the failed match explanation takes
                        // precedence over the everyday rule.
                        if (disabled)
                            checkbox.AddTooltip(new Tooltip(Localization.Get(LnCategory.Ui, "IntentionNotMatched"))
                                {
                                    DisplayInAutoNavMode = true
                                }
                            );
                        else if (everyday)
                            checkbox.AddTooltip(new Tooltip(Localization.Get(LnCategory.Ui, "NeedsEverydayOutfit"))
                                {
                                    DisplayInAutoNavMode = true
                                }
                            );
                    }
                }
            );

            // Both text fields write straight through to the person and the household on each
            // change, up to 2048 characters.
            this.CreateTopTab(colors, new Point(11, 4), Localization.Get(LnCategory.Ui, "Description"), p =>
                {
                    p.AddChild(new Paragraph(Anchor.AutoLeft, 1, Localization.Get(LnCategory.Ui, "PersonDescription"), true));
                    p.AddChild(new Paragraph(Anchor.AutoLeft, 1, _ => Localization.Get(LnCategory.Ui, "PersonDescriptionInfo")) { TextScale = 0.05f });
                    p.AddChild(
                        new TextField(Anchor.AutoLeft, new Vector2(1, 40), null, null, this.person.Description, true)
                        {
                            OnTextChange = (_, v) => this.person.Description = v,
                            PositionOffset = new Vector2(0, 1),
                            TextColor = Color.Black,
                            MaximumCharacters = 2048
                        }
                    );

                    p.AddChild(new VerticalSpace(5));

                    p.AddChild(new Paragraph(Anchor.AutoLeft, 1, Localization.Get(LnCategory.Ui, "HouseholdDescription"), true));
                    p.AddChild(new Paragraph(Anchor.AutoLeft, 1, _ => Localization.Get(LnCategory.Ui, "HouseholdDescriptionInfo")) { TextScale = 0.05f });
                    p.AddChild(
                        new TextField(Anchor.AutoLeft, new Vector2(1, 40), null, null, this.person.Household.Description, true)
                        {
                            OnTextChange = (_, v) => this.person.Household.Description = v,
                            PositionOffset = new Vector2(0, 1),
                            TextColor = Color.Black,
                            MaximumCharacters = 2048
                        }
                    );
                }
            );

            // Hints show which shoulder button moves right or left through the tabs.
            this.tabGroup.AddChild(Menus.GamepadHint(Anchor.AutoInlineIgnoreOverflow, _ => Buttons.RightShoulder, new Vector2(1, 0)));
            this.tabGroup.AddChild(Menus.GamepadHint(Anchor.TopLeft, _ => Buttons.LeftShoulder, new Vector2(-12, 0)));

            // Member buttons at the bottom left, 17 units below, filled by InitPeopleTabs.
            var people = panel.AddChild(new Group(Anchor.BottomLeft, new Vector2(12), false) { SetWidthBasedOnChildren = true, PositionOffset = new Vector2(0, -17) });

            // Outfit column hung 20 units to the left of the panel.
            this.outfits = panel.AddChild(new Group(Anchor.TopLeft, new Vector2(15), true) { PositionOffset = new Vector2(-20, 0) });

            // Holding the left trigger moves selection into the people and outfit rows, and
            // releasing it moves selection back to the content. A new selection is made only when
            // the trigger state and the selection's location disagree. With nothing selected the
            // comparison is against null, so either trigger state selects something.
            panel.OnUpdated += (e, _) =>
            {
                var triggerDown = e.Controls.Input.IsDown(Options.Instance.LeftTrigger);
                var inPeopleOrOutfits = e.Root.SelectedElement?.GetParentTree().Any(p => p == people || p == this.outfits);
                if (triggerDown != inPeopleOrOutfits)
                    e.Root.SelectElement((triggerDown ? this.outfits : this.content).GetChildren(c => c.CanBeSelected, true).FirstOrDefault());
            };

            // A person without a household gets no member row.
            if (this.person.Household != null)
                this.InitPeopleTabs(people, full);

            this.InitOutfitTabs();
        }

        // Holds the Done and Export buttons at the bottom left of the panel.
        var done = panel.AddChild(new Group(Anchor.BottomLeft, new Vector2(1, 12), false) { SetWidthBasedOnChildren = true });
        // Shows text only in full mode. It reports an incomplete person first, and otherwise an
        // incomplete household when CanCloseOrExport still fails.
        var doneTooltip = new Tooltip(_ => !full ? string.Empty : !CharacterCreator.IsPersonComplete(this.person) ? Localization.Get(LnCategory.Ui, "PersonIncomplete") : !this.CanCloseOrExport() ? Localization.Get(LnCategory.Ui, "HouseholdIncomplete") : string.Empty, null) { Delay = TimeSpan.Zero };
        var doneButton = done.AddChild(new Button(Anchor.AutoInlineIgnoreOverflow, new Vector2(30, 12), Localization.Get(LnCategory.Ui, "Done"))
            {
                OnPressed = e =>
                {
                    // Full mode asks for confirmation in a covering dialog whose Yes button
                    // leaves; the reduced mode leaves at once.
                    if (full)
                    {
                        var areYouSure = new CoveringGroup(true, null, true, true);
                        var box = areYouSure.AddChild(new Panel(Anchor.Center, new Vector2(100), Vector2.Zero, true, false, true));
                        box.AddChild(new Paragraph(Anchor.AutoLeft, 1, Localization.Get(LnCategory.Ui, "CharacterCreatorDoneAreYouSure", this.person.Household.Name)));
                        box.AddChild(new VerticalSpace(2));
                        box.AddChild(new Button(Anchor.AutoCenter, new Vector2(50, 12), Localization.Get(LnCategory.Ui, "Yes")) { OnPressed = _ => Transition() });
                        e.System.Add("AreYouSure", areYouSure);
                    }
                    else
                    {
                        Transition();
                    }
                },
                CanBeSelected = false
            }
        );
        // In full mode Done stays disabled until the person is complete and the household has an
        // adult.
        doneButton.AutoDisableCondition = _ => full && !this.CanCloseOrExport();
        doneTooltip.AddToElement(doneButton);

        // The button is not selectable, so a controller presses it with the Y button, and only
        // while it is pressable and its root is the active one.
        doneButton.OnUpdated = (e, _) => { if (e.CanBePressed && e.IsActiveRoot() && e.Controls.Input.IsPressed(Options.Instance.YButton)) e.OnPressed(e); };
        doneButton.AddChild(Menus.GamepadHint(Anchor.TopLeft, o => o.YButton, new Vector2(-3), new Vector2(8)));

        // Exports the edited person's household with thorough false and custom true; the same
        // completion rule disables it in full mode.
        var export = done.AddChild(new Button(Anchor.AutoInlineIgnoreOverflow, new Vector2(30, 12), Localization.Get(LnCategory.Ui, "Export")) { PositionOffset = new Vector2(1, 0), OnPressed = _ => ExportHousehold(this.person.Household, false, true), CanBeSelected = false });
        export.AutoDisableCondition = _ => full && !this.CanCloseOrExport();
        doneTooltip.AddToElement(export);

        // Controller shortcut for Export through the X button, under the same conditions as Done.
        export.OnUpdated = (e, _) => { if (e.CanBePressed && e.IsActiveRoot() && e.Controls.Input.IsPressed(Options.Instance.XButton)) e.OnPressed(e); };
        export.AddChild(Menus.GamepadHint(Anchor.TopRight, o => o.XButton, new Vector2(-3), new Vector2(8)));

        this.root = ui.Add("CharacterCreator", group);

        // Runs after the tabs exist and the root is registered, so the first tab's content is
        // built and its first element can be selected.
        this.OpenTab(0, true);

        // Swipes out of the creator into household play mode with the play tool selected.
        void Transition()
        {
            var act = () =>
            {
                GameImpl.Instance.SwitchGameMode(GameImpl.GameMode.InGameHousehold);
                GameImpl.Instance.CurrentTool = Tool.PlayModeTool;
            };

            Menus.Transition(act, null, Menus.TransitionType.Swipe, Menus.TransitionType.Swipe, 0.05f, 0.05f, 0.15f);
        }
    }

    /// <summary>
    /// Checks only the edited person; the other members' completeness is enforced in full mode
    /// because switching away from or adding a person requires the current one to be complete.
    /// </summary>
    public bool CanCloseOrExport()
    {
        return CharacterCreator.IsPersonComplete(this.person) && (this.person.Household == null || Household.HasAdult(this.person.Household.Members));
    }

    /// <summary>
    /// Rebuilds the member row from scratch. Each button switches to its member or deletes it, and
    /// in full mode a final button adds a new member.
    /// </summary>
    private void InitPeopleTabs(Element people, bool full)
    {
        people.RemoveChildren();
        foreach (var other in this.person.Household.Members)
        {
            var button = people.AddChild(new Button(Anchor.AutoInlineIgnoreOverflow, new Vector2(15, 12))
                {
                    Padding = new Padding(1, 0, 0, 0),
                    Texture = Menus.MenuBackground(0, 1, 2, 1)
                }
            );

            button.OnPressed = _ =>
            {
                // Ctrl-click deletes the member instead of switching.
                if (MlemGame.Input.IsModifierKeyDown(ModifierKey.Control))
                {
                    Delete();
                    return;
                }

                // In full mode the current person must be complete before switching; pressing the
                // edited person's own button does nothing.
                if (!full || CharacterCreator.IsPersonComplete(this.person))
                    if (other != this.person)
                        this.SwitchPerson(other);
            };

            // With a controller, B on a selected member button deletes that member and plays the
            // button's action sound.
            button.OnUpdated = (e, _) => { if (e.IsSelected && e.CanBePressed && e.IsActiveRoot() && e.Controls.Input.IsPressed(Options.Instance.BButton)) { Delete(); e.ActionSound.Value?.Play(); } };

            button.AddTooltip(new Tooltip(p =>
                    {
                        // Blank names show as "???"; in full mode the delete hint matches the
                        // input method in use.
                        var text = !string.IsNullOrWhiteSpace(other.FullNamePronouns) ? other.FullNamePronouns : "???";
                        if (full)
                            text += $"\n<c Gray>{Localization.Get(LnCategory.Ui, p.Controls.IsAutoNavMode ? "BToDelete" : "ControlToDelete")}</c>";
                        return text;
                    }
                )
                {
                    Delay = TimeSpan.Zero,
                    DisplayInAutoNavMode = true
                }
            );

            // The portrait is fetched through a callback on each draw, so it follows changes to
            // the member.
            button.AddChild(new Image(Anchor.TopLeft, Vector2.One, _ => new TextureRegion(other.Portrait), false) { Padding = new Padding(0, 0, 0, 2), CanBeMoused = false });

            // Does nothing outside full mode. Otherwise it removes the member from the household
            // and the map; if members remain it moves off the deleted person and rebuilds the row,
            // and if none remain it removes the household and returns to household selection.
            void Delete()
            {
                if (!full)
                    return;

                // Captured once and used by every following step, including the transition
                // closure.
                var household = this.person.Household;

                other.PrepareForPermanentRemoval();

                household.Remove(other, true);
                other.Map.RemoveObject(other);

                if (household.Members.Any())
                {
                    // If the edited person was deleted, editing moves to the first remaining
                    // member.
                    if (this.person == other)
                        this.SwitchPerson(household.Members.First(m => m != other));

                    this.InitPeopleTabs(people, full);
                }
                else
                {
                    // The household is removed from the map inside the transition, before the
                    // switch to household selection.
                    Menus.Transition(() =>
                        {
                            other.Map.RemoveHousehold(household);

                            GameImpl.Instance.SwitchGameMode(GameImpl.GameMode.SelectHousehold);
                        }, null, Menus.TransitionType.Swipe, Menus.TransitionType.Swipe, 0.05f, 0.05f, 0.15f
                    );
                }
            }
        }

        if (full)
        {
            // The add button is built only while the household has fewer than MaxHouseholdSize
            // members.
            if (this.person.Household.TotalMemberAmount < CharacterCreator.MaxHouseholdSize)
            {
                var add = people.AddChild(new Button(Anchor.AutoInlineIgnoreOverflow, new Vector2(15, 12), null, Localization.Get(LnCategory.Ui, "AddPerson"))
                    {
                        Padding = new Padding(1, 0, 0, 0),
                        Texture = Menus.MenuBackground(0, 1, 2, 1),
                        OnPressed = _ =>
                        {
                            // A new person can only be added once the edited one is complete.
                            if (!CharacterCreator.IsPersonComplete(this.person))
                                return;

                            // CreatePerson adds the new person to the household and the map. The
                            // row is rebuilt to show them, editing switches to them, and the last
                            // selectable button gets selection: the add button if it is still
                            // there, or the new member's button once the limit is reached.
                            var person = CharacterCreator.CreatePerson(this.person.Map, this.person.Household);

                            this.InitPeopleTabs(people, true);
                            this.SwitchPerson(person);

                            people.Root.SelectElement(people.GetChildren(c => c.CanBeSelected, true).LastOrDefault());
                        }
                    }
                );
                // This tooltip comes from the text passed to the button; it shows at once and in
                // controller mode.
                add.Tooltip.Delay = TimeSpan.Zero;
                add.Tooltip.DisplayInAutoNavMode = true;

                add.AddChild(new Image(Anchor.TopLeft, Vector2.One, TextureHandler.UiTexture[15, 3]) { Padding = new Padding(0, 0, 0, 2), CanBeMoused = false });
            }
        }

        // The people and outfit buttons share one auto-navigation group, so a controller moves
        // between them without entering the content.
        people.AndChildren(e => e.AutoNavGroup = "PeopleAndOutfits");
        // The trigger hint goes on whichever button is last in the row.
        people.GetChildren().Last().AddChild(Menus.GamepadHint(Anchor.BottomRight, o => o.LeftTrigger, new Vector2(-6)));
    }

    /// <summary>
    /// Rebuilt after every look change, age change, person switch and outfit add or delete, so the
    /// previews match the current clothes.
    /// </summary>
    private void InitOutfitTabs()
    {
        this.outfits.RemoveChildren();

        for (var i = 0; i < this.person.Outfits.Count; i++)
        {
            // Copied into a local so each button's closures keep their own index.
            var outfitIndex = i;
            var outfit = this.person.Outfits[outfitIndex];

            var button = this.outfits.AddChild(new Button(Anchor.AutoRight, new Vector2(12, 15))
                {
                    Padding = new Padding(0, 0, 1, 0),
                    Texture = Menus.MenuBackground(0, 0, 1, 2),

                    OnPressed = _ =>
                    {
                        // Ctrl-click deletes the outfit, otherwise it becomes current. Either way
                        // the current tab is rebuilt without moving selection, so the content
                        // shows the outfit now worn.
                        if (MlemGame.Input.IsModifierKeyDown(ModifierKey.Control))
                            Delete();
                        else
                            this.person.SetCurrentOutfit(outfitIndex);

                        this.OpenTab(this.tabs.IndexOf(this.selectedTab), false);
                    },

                    OnUpdated = (e, _) => { if (e.IsSelected && e.CanBePressed && e.IsActiveRoot() && e.Controls.Input.IsPressed(Options.Instance.BButton)) { Delete(); e.ActionSound.Value?.Play(); } }
                }
            );

            button.AddTooltip(new Tooltip(p =>
                    {
                        // The tooltip shows the 1-based outfit number, one line per intention
                        // description if any, and the delete hint for the current input method.
                        var builder = new StringBuilder(Localization.Get(LnCategory.Ui, "Outfit", outfitIndex + 1));

                        var intentions = string.Join('\n', outfit.Intentions.GetDescription(this.person.Age));
                        if (intentions.Length > 0)
                            builder.AppendLine().Append(intentions);

                        builder.AppendLine().Append($"<c Gray>{Localization.Get(LnCategory.Ui, p.Controls.IsAutoNavMode ? "BToDelete" : "ControlToDelete")}</c>");

                        return builder.ToString();
                    }
                )
                {
                    Delay = TimeSpan.Zero,
                    DisplayInAutoNavMode = true
                }
            );

            // Preview offset by age: babies -0.4, children -0.3, everyone else -0.25 of the
            // texture height.
            var zoom = this.person.Age switch
            {
                AgeGroup.Baby => -0.4f,
                AgeGroup.Child => -0.3f,
                _ => -0.25f,
            };

            // Only the listed clothing layers come from this outfit; CreateClothesPreview adds the
            // body layers from the current outfit.
            var preview = this.CreateClothesPreview(zoom, outfit.Clothes.Where(kv =>
                        {
                            switch (kv.Key)
                            {
                                case ClothesLayer.Pants:
                                case ClothesLayer.Shirt:
                                case ClothesLayer.Accessories:
                                case ClothesLayer.FacialHair:
                                case ClothesLayer.Hair:
                                case ClothesLayer.HeadAccessories:
                                case ClothesLayer.FaceAccessories:
                                case ClothesLayer.ArmAccessories:
                                    return true;

                                default:
                                    return false;
                            }
                        })
                    .Select(kv => kv.Value)
                    .ToArray()
            );

            // The render target is disposed when the image leaves the UI, so each rebuild releases
            // the previous previews.
            button.AddChild(new Image(Anchor.TopLeft, Vector2.One, new TextureRegion(preview))
                {
                    Padding = new Padding(2, 0, 0, 0),
                    CanBeMoused = false,
                    OnRemovedFromUi = _ => preview.Dispose()
                }
            );

            // Keeps at least one outfit. Each layer goes through RemoveClothes so bought items are
            // refunded and stored items go back to storage, then the outfit is dropped and outfit
            // 0 becomes current.
            void Delete()
            {
                if (this.person.Outfits.Count <= 1)
                    return;

                foreach (var layer in Clothes.Layers)
                    this.RemoveClothes(layer, outfitIndex);

                this.person.Outfits.RemoveAt(outfitIndex);

                // Indices after the removed one shift down and the removed one may have been
                // current, so selection resets to 0. Example: with three outfits and the third
                // current, deleting the second leaves index 2 out of range.
                this.person.SetCurrentOutfit(0);
                // Rechecks the intentions of the now-current first outfit, passing its index 0.
                this.person.CurrentOutfit.EnsureIntentionsMatch(0);
                this.InitOutfitTabs();
            }
        }

        if (this.person.Outfits.Count < MaxOutfitAmount)
        {
            var add = this.outfits.AddChild(new Button(Anchor.AutoRight, new Vector2(12, 15))
                {
                    Padding = new Padding(0, 0, 1, 0),
                    Texture = Menus.MenuBackground(0, 0, 1, 2),
                    OnPressed = _ =>
                    {
                        // Shows the outfit hint each time an outfit is added.
                        InGameHint.Outfits.Display();

                        // Copies the current outfit layer by layer, with new colour arrays so the
                        // copies can be recoloured separately, and keeps each item's storage flag.
                        var newOutfit = new Outfit(this.person.CurrentOutfit.Clothes.ToDictionary(kv => kv.Key, kv => new WornClothes(kv.Value.Type, kv.Value.Colors.ToArray()) { FromStorage = kv.Value.FromStorage }));

                        this.person.Outfits.Add(newOutfit);

                        var style = newOutfit.GetMostFittingStyle();

                        // A stored item cannot be worn twice, so the copy gets a random item for
                        // that layer in the outfit's best-fitting style. Every bought item is
                        // charged again and reported as a purchase.
                        foreach (var (layer, c) in newOutfit.Clothes)
                        {
                            if (c.FromStorage)
                            {
                                newOutfit.SetRandomClothesItem(Random, this.person, layer, ClothesIntention.None, style);
                            }
                            else
                            {
                                this.person.Money -= c.GetPrice();

                                BoughtItem(this.person, c);
                            }
                        }

                        // The new outfit becomes current. The column is rebuilt and the last
                        // selectable button is selected: the add button while the limit allows, or
                        // otherwise the new outfit.
                        this.person.SetCurrentOutfit(this.person.Outfits.Count - 1);

                        this.InitOutfitTabs();
                        this.OpenTab(this.tabs.IndexOf(this.selectedTab), false);
                        this.outfits.Root.SelectElement(this.outfits.GetChildren(c => c.CanBeSelected, true).LastOrDefault());
                    }
                }
            );
            // Disabled while money is below the total price of the current outfit's bought items,
            // the same items charged on press. Example: items at 10 and 25 plus one stored item
            // need 35.
            add.AutoDisableCondition = _ => this.person.Money < this.person.CurrentOutfit.Clothes.Values.Sum(c => !c.FromStorage ? c.GetPrice() : 0);
            // The tooltip is re-evaluated on display, so it switches between the add and
            // not-enough-money text.
            add.AddTooltip(new Tooltip(_ => Localization.Get(LnCategory.Ui, add.IsDisabled ? "NotEnoughMoneyOutfit" : "AddOutfit"))
                {
                    Delay = TimeSpan.Zero,
                    DisplayInAutoNavMode = true
                }
            );

            add.AddChild(new Image(Anchor.TopLeft, Vector2.One, TextureHandler.UiTexture[15, 3]) { Padding = new Padding(2, 0, 0, 0), CanBeMoused = false });
        }

        // Puts the outfit buttons into the same auto-navigation group as the people row.
        this.outfits.AndChildren(e => e.AutoNavGroup = "PeopleAndOutfits");
        this.outfits.GetChildren().Last().AddChild(Menus.GamepadHint(Anchor.BottomLeft, o => o.LeftTrigger, new Vector2(-6)));
    }

    /// <summary>
    /// Does not rebuild the people row; callers that change membership call InitPeopleTabs
    /// themselves.
    /// </summary>
    private void SwitchPerson(Person person)
    {
        this.person = person;

        this.InitOutfitTabs();
        // Opens the first tab with its first element selected, so the content reflects the new
        // person.
        this.OpenTab(0, true);
    }

    /// <summary>
    /// Returns false without doing anything when the tab is hidden, which lets the shoulder-button
    /// loop skip it. Otherwise it invokes the tab's press handler to rebuild the content;
    /// selectFirstElement also moves selection to the first selectable content element and forgets
    /// the last clothes button.
    /// </summary>
    private bool OpenTab(int index, bool selectFirstElement = true)
    {
        var tab = this.tabs[index];
        if (tab.IsHidden)
            return false;

        tab.OnPressed?.Invoke(tab);

        if (selectFirstElement)
        {
            var first = this.content.GetChildren(c => c.CanBeSelected, true).FirstOrDefault();
            first?.Root.SelectElement(first);
            this.lastClothesButton = null;
        }

        return true;
    }

    /// <summary>
    /// Adds a tab button with an icon. Pressing it records it as selected, clears the colour strip
    /// and the content, and calls addContent on the content panel. shouldDisplay, when given, is
    /// checked every update to hide the tab.
    /// </summary>
    private void CreateTopTab(Element colors, Point icon, string title, Action<Panel> addContent, Func<Panel, bool> shouldDisplay = null)
    {
        var tab = this.tabGroup.AddChild(
            new Button(Anchor.AutoInlineIgnoreOverflow, new Vector2(15, 12), null, title)
            {
                Padding = new Padding(1, 0, 0, 0),
                Texture = Menus.MenuBackground(0, 0, 2, 1),
                OnPressed = e =>
                {
                    this.selectedTab = e;
                    colors.RemoveChildren();
                    this.content.RemoveChildren();

                    addContent(this.content);
                },
                OnUpdated = (e, _) =>
                {
                    // A null predicate leaves the tab visible.
                    e.IsHidden = shouldDisplay != null && !shouldDisplay(this.content);
                },
                CanBeSelected = false
            }
        );
        tab.Tooltip.Delay = TimeSpan.Zero;

        var button = tab.AddChild(new Image(Anchor.TopLeft, Vector2.One, TextureHandler.UiTexture[icon], false) { CanBeMoused = false });
        // The icon is tinted green while its tab is the selected one and grey otherwise.
        button.OnUpdated = (e, _) => { ((Image)e).Color = this.selectedTab == tab ? Color.Green : Color.Gray; };

        this.tabs.Add(tab);
    }

    /// <summary>
    /// Builds the tab for one clothing layer, hidden while the person has no valid clothes for it.
    /// Its content has a Nothing button if the layer can be taken off, the buyable items in order
    /// of price, the matching stored items, and a colour picker for a bought item currently worn.
    /// </summary>
    private void CreateCategory(Element colors, Point icon, ClothesLayer layer, Func<float> previewYOff)
    {
        this.CreateTopTab(colors, icon, Localization.Get(LnCategory.Clothes, layer.ToString()), a =>
            {
                InGameHint.ClothesIntentions.Display();

                if (layer.CanTakeOff())
                {
                    a.AddChild(new Button(Anchor.AutoInline, new Vector2(21), null, Localization.Get(LnCategory.Clothes, "Nothing"))
                        {
                            Padding = new Padding(0.5f),
                            OnPressed = _ =>
                            {
                                // Taking the item off refunds it or returns it to storage,
                                // rechecks the outfit's intentions, rebuilds the previews and
                                // empties the colour strip.
                                this.RemoveClothes(layer);
                                this.person.CurrentOutfit.EnsureIntentionsMatch(this.person.CurrentOutfitIndex);
                                this.UpdatePersonVisuals();
                                colors.RemoveChildren();
                            },
                            OnDrawn = (b, _, batch, _) => batch.Draw(TextureHandler.UiTexture[11, 0], b.DisplayArea, Color.White)
                        }
                    );
                    a.AddChild(new VerticalSpace(5));
                }

                foreach (var clothes in this.person.GetValidClothes(layer).OrderBy(c => c.Price))
                {
                    // Items marked non-buyable are hidden unless the debug option shows them.
                    if (clothes.NonBuyable && !Debug.ShowNonBuyable)
                        continue;

                    // The preview uses index 0, the first colour, for each colour slot of the
                    // item.
                    var wornClothes = new WornClothes(clothes, new int[clothes.Colors.Length]);

                    var previewTex = this.CreateClothesPreview(previewYOff(), new[] { wornClothes });
                    a.AddChild(Tool.BuildModeButton(Localization.Get(LnCategory.Clothes, clothes.Name), b =>
                        {
                            // Carries over the worn item's colour choices for each slot whose
                            // palette matches at the same position. Example: the worn item has
                            // three slots and the new one two; only slots 0 and 1 are candidates,
                            // and each is kept only if both palettes agree there.
                            var colorsToUse = new int[clothes.Colors.Length];
                            if (this.person.CurrentOutfit.Clothes.TryGetValue(layer, out var current))
                                for (var i = 0; i < current.Colors.Length; i++)
                                {
                                    if (colorsToUse.Length > i && clothes.Colors[i] == current.Type.Colors[i])
                                        colorsToUse[i] = current.Colors[i];
                                }

                            var worn = new WornClothes(clothes, colorsToUse);

                            // Any thrifty or hook price is stored on the item before the charge
                            // below and the purchase report.
                            var custom = CharacterCreator.GetCustomPrice(this.person, worn);
                            if (custom.HasValue)
                                worn.CustomPrice = custom;
                            // The charge comes before SetClothes, which refunds the item already
                            // on this layer. Example: replacing a 20 item with a 30 item costs 30,
                            // then returns 20.
                            this.person.Money -= worn.GetPrice();

                            BoughtItem(this.person, worn);

                            // The picker is built before SetClothes so that SetClothes can move
                            // selection to its first swatch.
                            this.AddColors(colors, clothes, false, true, layer);
                            this.SetClothes(colors, b, layer, worn);
                            this.UpdatePersonVisuals();
                        }, (b, _, batch, _) => batch.Draw(previewTex, b.DisplayArea.Shrink(new Vector2(b.Scale)), Color.White),
                        wornClothes.GetPrice(),
                        clothes.Icon,
                        clothes.GetDescription(this.person),
                        CharacterCreator.GetCustomPrice(this.person, wornClothes)
                    )).OnRemovedFromUi += _ => previewTex.Dispose();
                }

                // Stored items are offered only for this layer and for the person's age.
                var clothesStorage = this.person.Household.ClothesStorage.Where(c => c.Type.Layer == layer && c.Type.Ages.HasFlag(this.person.Age)).ToArray();
                if (clothesStorage.Length > 0)
                {
                    a.AddChild(new VerticalSpace(5));

                    a.AddChild(new Paragraph(Anchor.AutoCenter, 1, Localization.Get(LnCategory.Ui, "ClothesStorage")));

                    foreach (var c in clothesStorage)
                    {
                        var preview = this.CreateClothesPreview(previewYOff(), c);
                        a.AddChild(Tool.BuildModeButton(Localization.Get(LnCategory.Clothes, c.Type.Name), b =>
                            {
                                // The item is worn, taken out of storage and marked as stored, so
                                // removing it later returns it to storage rather than refunding
                                // it. The tab is reopened so the used item drops from the list,
                                // and the button shows a price of 0.
                                this.SetClothes(colors, b, layer, c);
                                this.person.Household.ClothesStorage.Remove(c);

                                this.UpdatePersonVisuals();

                                c.FromStorage = true;

                                this.OpenTab(this.tabs.IndexOf(this.selectedTab), false);
                            }, (b, _, batch, _) => batch.Draw(preview, b.DisplayArea.Shrink(new Vector2(b.Scale)), Color.White),
                            0,
                            c.Type.Icon,
                            c.Type.GetDescription(this.person)
                        )).OnRemovedFromUi += _ => preview.Dispose();
                    }
                }

                // When the tab opens on a bought item on this layer, its colours can be edited;
                // stored items get no picker.
                if (this.person.CurrentOutfit.Clothes.TryGetValue(layer, out var clothes2) && !clothes2.FromStorage)
                    this.AddColors(colors, clothes2.Type, false, true, layer);
            },
            _ => this.person.GetValidClothes(layer).Any()
        );
    }

    /// <summary>
    /// Replaces the contents of the colours element with a picker for the item's palette. A pick
    /// writes the chosen colour at slot i to every listed layer, either in all outfits or only in
    /// the current one. A swatch counts as selected only if every listed layer already has that
    /// colour at that slot.
    /// </summary>
    private void AddColors(Element colors, Clothes clothes, bool allOutfits, bool separateAutoNavGroup, params ClothesLayer[] layers)
    {
        colors.RemoveChildren();
        var group = colors.AddChild(Tool.ColorSelection(
                clothes.Colors, (i, c) =>
                {
                    foreach (var layer in layers)
                    {
                        if (allOutfits)
                        {
                            foreach (var outfit in this.person.Outfits)
                            {
                                // Every outfit must contain each listed layer, since the layer is
                                // indexed directly.
                                outfit.Clothes[layer].Colors[i] = c;
                            }
                        }
                        else
                        {
                            this.person.CurrentOutfit.Clothes[layer].Colors[i] = c;
                        }
                    }

                    this.UpdatePersonVisuals();
                },
                (i, c) => layers.All(l => this.person.CurrentOutfit.Clothes[l].Colors[i] == c)
            )
        );
        // Clothing colour pickers get their own auto-navigation group, apart from the rest of the
        // content.
        if (separateAutoNavGroup)
            group.AndChildren(e => e.AutoNavGroup = "Color");

        // With a controller, B in the picker returns selection to the clothes button most recently
        // chosen.
        group.OnUpdated += (e, _) =>
        {
            if (this.lastClothesButton != null && e.IsActiveRoot() && e.Controls.Input.IsPressed(Options.Instance.BButton))
                e.Root.SelectElement(this.lastClothesButton);
        };
    }

    /// <summary>
    /// Draws the given clothes plus the current outfit's body layers into a new render target owned
    /// by the caller, who must dispose it. At least one item must remain after nulls are dropped,
    /// since the first item sets the size.
    /// </summary>
    private RenderTarget2D CreateClothesPreview(float yOffset, params WornClothes[] clothes)
    {
        // Null entries are dropped; the body layers are added so the clothes appear on the person.
        var allClothes = clothes.Where(c => c != null).Concat(this.person.CurrentOutfit.Clothes.Values.Where(c => c.Type.Layer.IsPartOfPerson())).ToList();
        // Each colour slot of each item is a separate draw, sorted by the item's depth function
        // for the default pose, the first rotation and that slot, so the parts overlap correctly.
        var drawStack = allClothes
            .SelectMany(c => c.Colors.Select((_, i) => (c, i)))
            .OrderBy(a => a.c.Type.DepthFunction((this.person.Age.GetDefaultPose(), MapObject.PersonRotationOrder[0], a.i)));

        // The target is as wide as the first item's first texture and half as tall, so the
        // negative yOffset chooses which band falls inside it. Example: -0.5 on a 64-pixel texture
        // draws 32 pixels higher, showing the lower half.
        var tex = allClothes[0].Type.Textures.Values.First();
        // Animation data for the age's default pose at frame 0; each layer maps it to its own
        // frame row.
        var animation = this.person.Age.GetDefaultPose().GetAnimationInfo(this.person.Age, 0);

        var preview = new RenderTarget2D(GameImpl.Instance.GraphicsDevice, tex.Width, tex.Height / 2);
        using (GameImpl.Instance.GraphicsDevice.WithRenderTarget(preview))
        {
            var batch = GameImpl.Instance.SpriteBatch;
            // Cleared to transparent so only the clothing shows; point clamping keeps the pixel
            // art sharp when it is scaled later.
            batch.GraphicsDevice.Clear(Color.Transparent);

            batch.Begin(samplerState: SamplerState.PointClamp);

            foreach (var (c, i) in drawStack)
            {
                var animationFrame = c.Type.Layer.GetAnimationInfo(animation.Item2, animation.Item3, animation.Item4, animation.Item5, animation.Item8.Item1, animation.Item8.Item2, animation.Item8.Item3).Item1;
                // The region for colour slot i lies 4 columns per slot to the right of the item's
                // base region, in the row given by the animation frame.
                batch.Draw(c.Type.Textures[c.Type.TextureRegion + new Point(i * 4, animationFrame)], new Vector2(0, yOffset * tex.Height), c.GetColor(i));
            }

            batch.End();
        }

        return preview;
    }

    /// <summary>
    /// Removes the layer from the given outfit, or from the current one when outfitIndex is null,
    /// and does nothing if the layer is empty. Stored items go back to storage and the tab is
    /// reopened so they are listed again; bought items are refunded at their price.
    /// </summary>
    private void RemoveClothes(ClothesLayer layer, int? outfitIndex = null)
    {
        if (!this.person.Outfits[outfitIndex ?? this.person.CurrentOutfitIndex].Clothes.Remove(layer, out var wornClothes))
            return;

        if (wornClothes.FromStorage)
        {
            this.person.Household.ClothesStorage.Add(wornClothes);
            this.OpenTab(this.tabs.IndexOf(this.selectedTab), false);
        }
        else
        {
            this.person.Money += wornClothes.GetPrice();
        }
    }

    private void UpdatePersonVisuals()
    {
        // Updates the person's animations from the new look, then rebuilds the outfit previews.
        this.person.SetAnimationsFromLooks();
        this.InitOutfitTabs();
    }

    /// <summary>
    /// Takes off the item on this layer, then every item incompatible with the new one, then puts
    /// the new item on. It rechecks the outfit's intentions, selects the first colour swatch if any
    /// exists, and remembers the button for the B-button return.
    /// </summary>
    private void SetClothes(Element colors, Element button, ClothesLayer layer, WornClothes clothes)
    {
        this.RemoveClothes(layer);

        // Iterates over a snapshot because RemoveClothes removes entries from this dictionary
        // during the loop.
        foreach (var (otherLayer, otherClothes) in this.person.CurrentOutfit.Clothes.ToArray())
        {
            if (!Clothes.AreCompatible(clothes.Type, otherClothes.Type))
                this.RemoveClothes(otherLayer);
        }

        this.person.CurrentOutfit.Clothes[layer] = clothes;

        this.person.CurrentOutfit.EnsureIntentionsMatch(this.person.CurrentOutfitIndex);

        // Selection becomes null when no picker was added, as with stored items.
        colors.Root.SelectElement(colors.GetChildren(c => c.CanBeSelected, true).FirstOrDefault());

        this.lastClothesButton = button;
    }

    /// <summary>
    /// Opens a new instance of the character creator.
    /// Throws <c>InvalidOperationException</c> if <see cref="Active"/> is not null.
    /// </summary>
    public static void Open(Person person, bool full)
    {
        if (Active != null)
            throw new InvalidOperationException("Cannot open a character creator while one is already open");

        // The game mode is switched before the UI is built and opened.
        GameImpl.Instance.SwitchGameMode(GameImpl.GameMode.CharacterCreation);
        Active = new CharacterCreator(GameImpl.Instance.UiSystem, person, full);
    }

    /// <summary>
    /// Closes <see cref="Active"/>, if it is not null.
    /// </summary>
    internal static void Close()
    {
        if (Active != null)
        {
            // Removes the root by its registered name, then forgets the instance so Open can run
            // again.
            Active.root.System.Remove(Active.root.Name);
            Active = null;
        }
    }

    /// <summary>
    /// Creates a random adult, adds them to the household, places them at a home location and adds
    /// them to the map. Each existing member and the new person are then given a friend level of
    /// 50000 in both directions.
    /// </summary>
    internal static Person CreatePerson(Map map, Household household)
    {
        var person = Person.Create(map, CharacterCreator.Random, AgeGroup.Adult, false, false, false, false, null);
        household.Add(person);

        person.GoToRandomHomeLocation();

        map.AddObject(person);

        foreach (var m in household.Members.Where(m => m != person))
        {
            m.GetRelationship(person, true).FriendLevel = 50000;
            person.GetRelationship(m, true).FriendLevel = 50000;
        }

        return person;
    }

    internal static void ExportHousehold(Household household, bool thorough, bool custom, string nameDescriptionKey = null, bool canClose = true)
    {
        // Exports the household with the given flags and opens the export menu with the custom
        // households folder, the household name and the given description key, or
        // "ExportHousehold" when none is given.
        var export = household.Export(thorough, custom, false);
        Menus.OpenExportMenu(Household.GetCustomHouseholdsFolder(), export, household.Name, nameDescriptionKey ?? "ExportHousehold", "HouseholdExportException", "1033378", canClose);
    }

    /// <summary>
    /// Multiplies a factor of 1 by the thrifty modifier. An unchanged factor gives null, and any
    /// other gives the price times the factor; the hook may then change it. Example: a price of 100
    /// with a modifier of 0.8 gives 80.
    /// </summary>
    public static float? GetCustomPrice(Person person, WornClothes clothes)
    {
        var value = 1f;

        value *= PersonalityType.GetThriftyModifier(person, clothes.Type.Name);

        float? match = value == 1 ? null : clothes.GetPrice() * value;
        CharacterCreator.OnGetCustomPrice?.Invoke(person, clothes, ref match);
        return match;
    }

    public static void BoughtItem(Person person, WornClothes clothes)
    {
        // Thrifty emotions use the item's custom price, which is null when no discount or markup
        // applied.
        PersonalityType.AddThriftyEmotions(person, clothes.CustomPrice, clothes.Type);

        CharacterCreator.OnBoughtItem?.Invoke(person, clothes);
    }

    /// <summary>
    /// Complete means exactly the age's number of major personalities, non-blank first and last
    /// names, and non-blank pronouns when the language uses gendered pronouns. Example: with a
    /// maximum of three majors, two majors make the person incomplete.
    /// </summary>
    public static bool IsPersonComplete(Person person)
    {
        if (person.PersonalityTypes.Count(p => p.Category == PersonalityType.TypeCategory.Major) != PersonalityType.MaxMajorsPerPerson[person.Age])
            return false;

        return !string.IsNullOrWhiteSpace(person.FirstName) && !string.IsNullOrWhiteSpace(person.LastName) && (!Localization.HasGenderedPronouns || !string.IsNullOrWhiteSpace(person.Pronouns));
    }

    /// <summary>
    /// Builds a group listing current personalities, then available majors and available minors.
    /// lockCurrent disables only the buttons for current personalities; pressing buttons moves
    /// types between the lists and the person.
    /// </summary>
    public static Group CreatePersonalitySelector(Person person, bool lockCurrent)
    {
        var panel = new Group(Anchor.AutoLeft, new Vector2(1), true);

        panel.AddChild(new Paragraph(Anchor.AutoLeft, 1, Localization.Get(LnCategory.Ui, "Personality"), true));
        panel.AddChild(new Paragraph(Anchor.AutoLeft, 1, _ => Localization.Get(LnCategory.Ui, "Current"), true) { TextScale = 0.05f });

        var activeGroup = panel.AddChild(new Group(Anchor.AutoLeft, new Vector2(1), true));
        // add current personalities
        foreach (var p in person.PersonalityTypes)
            activeGroup.AddChild(CharacterCreator.CreatePersonalityButton(person, panel, activeGroup, p, true, lockCurrent));

        // Recomputed on each draw. Example: a maximum of 3 with two majors chosen shows 1.
        panel.AddChild(new Paragraph(Anchor.AutoLeft, 1, _ => Localization.Get(LnCategory.Ui, "MajorPersonalitiesAvailable", PersonalityType.MaxMajorsPerPerson[person.Age] - person.PersonalityTypes.Count(t => t.Category == PersonalityType.TypeCategory.Major)), true) { PositionOffset = new Vector2(0, 1), TextScale = 0.05f });
        var availableMajorGroup = panel.AddChild(new Group(Anchor.AutoLeft, new Vector2(1), true));

        panel.AddChild(new Paragraph(Anchor.AutoLeft, 1, _ => Localization.Get(LnCategory.Ui, "MinorPersonalitiesAvailable")) { PositionOffset = new Vector2(0, 1), TextScale = 0.05f });
        var availableMinorGroup = panel.AddChild(new Group(Anchor.AutoLeft, new Vector2(1), true));

        foreach (var type in PersonalityType.Types.Values)
        {
            // Hidden types are never offered; the rest are filtered by the person's age and sorted
            // by category.
            if (type.Category != PersonalityType.TypeCategory.Hidden && type.AllowedAges.HasFlag(person.Age))
                (type.Category == PersonalityType.TypeCategory.Minor ? availableMinorGroup : availableMajorGroup).AddChild(CharacterCreator.CreatePersonalityButton(person, panel, activeGroup, type, false, false));
        }

        return panel;
    }

    /// <summary>
    /// Two text fields edit the first and last name, storing trimmed text, with a random button
    /// beside each and a line below that previews the full name.
    /// </summary>
    public static void CreateNameSelector(Person person, Element parent)
    {
        parent.AddChild(new Paragraph(Anchor.AutoLeft, 1, Localization.Get(LnCategory.Clothes, "Name"), true));

        var first = parent.AddChild(new TextField(Anchor.AutoLeft, new Vector2(0.35f, 12))
            {
                TextColor = Color.Black,
            }
        );
        // The starting text is set before the change handler is attached.
        first.SetText(person.FirstName);
        first.OnTextChange = (_, v) => person.FirstName = v.Trim();
        var randomFirst = parent.AddChild(ElementHelper.ImageButton(Anchor.AutoInlineIgnoreOverflow, new Vector2(12), TextureHandler.UiTexture[14, 3]));
        randomFirst.PositionOffset = new Vector2(1, 0);
        randomFirst.OnPressed = _ =>
        {
            // Random first names come from the masculine and feminine lists combined.
            var names = Localization.Names[NameCategory.MasculineFirstNames].Concat(Localization.Names[NameCategory.FeminineFirstNames]).ToArray();
            first.SetText(Random.GetRandomEntry(names).Trim());
        };

        var last = parent.AddChild(new TextField(Anchor.AutoInlineIgnoreOverflow, new Vector2(0.35f, 12))
            {
                PositionOffset = new Vector2(4, 0),
                TextColor = Color.Black
            }
        );
        last.SetText(person.LastName);
        last.OnTextChange = (_, v) => person.LastName = v.Trim();
        var randomLast = parent.AddChild(ElementHelper.ImageButton(Anchor.AutoInlineIgnoreOverflow, new Vector2(12), TextureHandler.UiTexture[14, 3]));
        randomLast.PositionOffset = new Vector2(1, 0);
        randomLast.OnPressed = _ =>
        {
            last.SetText(Random.GetRandomEntry(Localization.Names[NameCategory.LastNames]).Trim());
        };

        parent.AddChild(
            new Paragraph(Anchor.AutoLeft, 1, _ =>
                {
                    var f = string.IsNullOrWhiteSpace(person.FirstName) ? "???" : person.FirstName;
                    var l = string.IsNullOrWhiteSpace(person.LastName) ? "???" : person.LastName;
                    // Blank parts show as "???", and the full name is ordered by the language's
                    // last-name-first setting.
                    return Localization.Get(LnCategory.Ui, "NameInfo", f, l, Localization.DisplayLastNameFirst ? l + " " + f : f + " " + l);
                }
            )
            {
                PositionOffset = new Vector2(0, 1),
                TextScale = 0.05f
            }
        );
    }

    /// <summary>
    /// Adds nothing and returns false when the language has no gendered pronouns. Otherwise it adds
    /// a dropdown of default pronouns plus a custom entry, and a text field for custom pronouns
    /// that is shown only while the current pronouns are not a default.
    /// </summary>
    public static bool CreatePronounSelector(Person person, Element parent)
    {
        if (!Localization.HasGenderedPronouns)
            return false;

        parent.AddChild(new Paragraph(Anchor.AutoLeft, 1, Localization.Get(LnCategory.Clothes, "Pronouns"), true));

        // The defaults come from one comma-separated localized string, each part trimmed; for
        // example "x, y" gives x and y.
        var defaultPronouns = Localization.Get(LnCategory.Names, "DefaultPronouns").Split(',').Select(p => p.Trim()).ToArray();

        var textField = new TextField(Anchor.AutoInlineIgnoreOverflow, new Vector2(0.35f, 12))
        {
            PositionOffset = new Vector2(4, 0),
            TextColor = Color.Black,
            IsHidden = defaultPronouns.Contains(person.Pronouns)
        };
        // The starting text is set before the change handler is attached.
        textField.SetText(person.Pronouns);
        textField.OnTextChange = (_, v) => person.Pronouns = v.Trim();

        var dropdown = parent.AddChild(new Dropdown(Anchor.AutoLeft, new Vector2(0.35f, 12), string.Empty)
            {
                AutoSizeAddedAbsolute = new Vector2(13, 0)
            }
        );
        dropdown.Panel.ChildPadding = new Padding(5, 2);
        // A default value is shown as itself, and anything else as the custom label.
        dropdown.Text.GetTextCallback = _ => defaultPronouns.Contains(person.Pronouns) ? person.Pronouns : Localization.Get(LnCategory.Ui, "CustomPronouns");

        // The appended null marks the custom entry.
        foreach (var pronoun in defaultPronouns.Append(null))
        {
            var paragraph = new Paragraph(Anchor.AutoCenter, 1, pronoun ?? Localization.Get(LnCategory.Ui, "CustomPronouns"), true)
            {
                CanBeMoused = true,
                CanBeSelected = true,
                PositionOffset = new Vector2(0, 1)
            };

            paragraph.OnPressed = _ =>
            {
                if (pronoun != null)
                {
                    person.Pronouns = pronoun;
                    textField.IsHidden = true;
                }
                else
                {
                    // Choosing custom clears the pronouns, so IsPersonComplete fails until
                    // something is typed.
                    person.Pronouns = string.Empty;
                    textField.SetText(string.Empty);
                    textField.IsHidden = false;
                }

                dropdown.IsOpen = false;
            };

            paragraph.OnMouseEnter += _ => paragraph.TextColor = new Color(100, 100, 100);
            paragraph.OnMouseExit += _ => paragraph.TextColor = Color.Black;

            dropdown.AddElement(paragraph);
        }

        // Added after the dropdown so it sits inline to its right.
        parent.AddChild(textField);

        parent.AddChild(new Paragraph(Anchor.AutoLeft, 1, Localization.Get(LnCategory.Ui, "CustomPronounInfo"))
            {
                PositionOffset = new Vector2(0, 1),
                TextScale = 0.05f
            }
        );

        parent.AddChild(Menus.EarlyAccessRoadmap(Anchor.AutoCenter, Vector2.One, "PronounRoadmap"));

        return true;
    }

    public static void CreatePregnancyAbilitySelector(Person person, Element parent)
    {
        parent.AddChild(new Paragraph(Anchor.AutoLeft, 1, Localization.Get(LnCategory.Ui, "PregnancyAbility"), true));
        // The extra description appears for children and younger, and is empty otherwise.
        parent.AddChild(new Paragraph(Anchor.AutoLeft, 1, _ => person.Age <= AgeGroup.Child ? Localization.Get(LnCategory.Ui, "PregnancyAbilityChildDescription") : string.Empty, true) { TextScale = 0.05f });

        var pregDrop = parent.AddChild(new Dropdown(Anchor.AutoLeft, new Vector2(1, 12), string.Empty)
            {
                PositionOffset = new Vector2(0, 1)
            }
        );
        pregDrop.Panel.ChildPadding = new Padding(5, 2);
        pregDrop.Text.GetTextCallback = _ => Localization.Get(LnCategory.Ui, person.PregnancyAbility.ToString());

        // One entry per pregnancy ability value; choosing one stores it and closes the dropdown.
        foreach (var avail in DynamicEnums.EnumHelper.GetValues<PregnancyAbility>())
        {
            var paragraph = new Paragraph(Anchor.AutoCenter, 1, Localization.Get(LnCategory.Ui, avail.ToString()), true)
            {
                CanBeMoused = true,
                CanBeSelected = true,
                PositionOffset = new Vector2(0, 1)
            };

            paragraph.OnPressed = _ =>
            {
                person.PregnancyAbility = avail;
                pregDrop.IsOpen = false;
            };

            paragraph.OnMouseEnter += _ => paragraph.TextColor = new Color(100, 100, 100);
            paragraph.OnMouseExit += _ => paragraph.TextColor = Color.Black;

            pregDrop.AddElement(paragraph);
        }
    }

    public static void CreateVoiceSelector(Person person, Element parent)
    {
        parent.AddChild(new Paragraph(Anchor.AutoLeft, 1, Localization.Get(LnCategory.Ui, "Voice"), true));
        // Same age rule as the pregnancy description.
        parent.AddChild(new Paragraph(Anchor.AutoLeft, 1, _ => person.Age <= AgeGroup.Child ? Localization.Get(LnCategory.Ui, "VoiceChildDescription") : string.Empty, true) { TextScale = 0.05f });

        var voiceDropdown = parent.AddChild(new Dropdown(Anchor.AutoLeft, new Vector2(1, 12), string.Empty)
            {
                PositionOffset = new Vector2(0, 1)
            }
        );
        voiceDropdown.Panel.ChildPadding = new Padding(5, 2);
        voiceDropdown.Text.GetTextCallback = _ => Localization.Get(LnCategory.Ui, "VoiceStyle") + ": " + Localization.Get(LnCategory.Ui, $"{person.VoiceStyle}Voice");

        // Only the high and low voice styles are offered.
        foreach (var style in new[] { VoiceStyle.High, VoiceStyle.Low })
        {
            var paragraph = new Paragraph(Anchor.AutoCenter, 1, Localization.Get(LnCategory.Ui, $"{style}Voice"), true)
            {
                CanBeMoused = true,
                CanBeSelected = true,
                PositionOffset = new Vector2(0, 1)
            };

            paragraph.OnPressed = _ =>
            {
                // A sample plays at volume 0.25 and the person's pitch only when the style
                // actually changes.
                if (person.VoiceStyle != style)
                {
                    Person.GetRandomSpeakSound(style, SpeakStyle.Neutral)?.Play(0.25f, person.VoicePitch, 0);

                    person.VoiceStyle = style;
                }

                voiceDropdown.IsOpen = false;
            };

            paragraph.OnMouseEnter += _ => paragraph.TextColor = new Color(100, 100, 100);
            paragraph.OnMouseExit += _ => paragraph.TextColor = Color.Black;

            voiceDropdown.AddElement(paragraph);
        }

        // Slider from 0 to 1 holding pitch plus 0.5, so pitch runs from -0.5 to 0.5 in steps of
        // 0.05. Example: a pitch of 0.2 sets the slider to 0.7.
        var voiceSlider = new Slider(Anchor.AutoLeft, new Vector2(1, 12), 5, 1)
            {
                CurrentValue = person.VoicePitch + 0.5f,
                OnUpdated = (e, _) =>
                {
                    var slider = (ScrollBar)e;

                    var pitch = slider.CurrentValue - 0.5f;

                    // The pitch is stored only when dragging has stopped and it differs by more
                    // than 0.0001, and a sample plays at the new pitch.
                    if (!slider.IsBeingScrolled && !person.VoicePitch.Equals(pitch, 0.0001f))
                    {
                        Person.GetRandomSpeakSound(person.VoiceStyle, SpeakStyle.Neutral)?.Play(0.25f, pitch, 0);
                        person.VoicePitch = pitch;
                    }
                },
                StepPerScroll = 0.05f
            }
        ;

        // The label shows the pitch rounded to two decimals.
        parent.AddChild(new Paragraph(Anchor.AutoLeft, 1, _ => $"{Localization.Get(LnCategory.Ui, "VoicePitch")}: {MathF.Round(voiceSlider.CurrentValue - 0.5f, 2)}", true));
        parent.AddChild(voiceSlider);
    }

    /// <summary>
    /// A current-personality button removes itself and the type from the person. An available
    /// button adds a new current button, never locked, and adds the type. Both then select the
    /// first selectable button in the whole selector.
    /// </summary>
    private static Button CreatePersonalityButton(Person person, Group personalities, Group activeGroup, PersonalityType type, bool personalityActive, bool lockCurrent)
    {
        var button = new Button(Anchor.AutoInline, new Vector2(18))
        {
            Padding = new Padding(0.5f),
            ChildPadding = new Padding(2)
        };

        button.OnPressed = _ =>
        {
            InGameHint.PersonalityTypes.Display();

            if (personalityActive)
            {
                button.Parent.RemoveChild(button);
                person.PersonalityTypes.Remove(type);
            }
            else
            {
                activeGroup.AddChild(CharacterCreator.CreatePersonalityButton(person, personalities, activeGroup, type, true, false));
                person.PersonalityTypes.Add(type);
            }

            personalities.Root.SelectElement(personalities.GetChildren<Button>(b => b.CanBeSelected, true).FirstOrDefault());
        };

        // Disabled for every current button when locked. Otherwise a current button is disabled
        // only for hidden types, and an available button whenever the person cannot take the type.
        button.AutoDisableCondition = _ =>
        {
            if (lockCurrent)
                return true;

            return personalityActive ? type.Category == PersonalityType.TypeCategory.Hidden : !person.CanApplyPersonality(type);
        };

        button.AddChild(new Image(Anchor.TopCenter, Vector2.One, type.Texture, false));

        // The tooltip shows the localized name, with the description in smaller white text below
        // it.
        new Tooltip(Localization.Get(LnCategory.Personalities, type.Name), button)
            {
                Delay = TimeSpan.Zero,
                DisplayInAutoNavMode = true
            }
            .AddChild(new Paragraph(Anchor.AutoLeft, 100, Localization.Get(LnCategory.Personalities, type.Name + "Description"))
                {
                    PositionOffset = new Vector2(0, 1),
                    TextColor = Color.White,
                    TextScale = 0.05f
                }
            );

        return button;
    }
}
