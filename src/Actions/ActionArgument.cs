/*
 * Describes one selectable variant of an action: a name, the extra objects passed into the
 * action's constructor, and optional delegates for priority, display text, description,
 * executability and custom layout. When their delegates are unset, CanBeExecuted and
 * GetPassivePriority fall back to permissive defaults. If CanExecute throws, CanBeExecuted reports
 * the exception to the acting person and returns a hidden result. CreateGroup builds a button with
 * a centered label, a hidden corner image and a tooltip, then passes the tuple to CustomLayout so
 * it can adjust them. The static helpers build arguments for free people and stored furniture,
 * wiring in PortraitLayout or ImageLayout.
 */
using Microsoft.Xna.Framework;
using MLEM.Formatting;
using MLEM.Misc;
using MLEM.Textures;
using MLEM.Ui;
using MLEM.Ui.Elements;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using TinyLife.Objects;
using TinyLife.Utilities;
using Group = MLEM.Ui.Elements.Group;

namespace TinyLife.Actions;

public class ActionArgument : GenericDataHolder {
    public string Name;
    /// <summary>
    /// Receives the action type and info and returns the extra constructor objects; the params
    /// constructor wraps a fixed array in a delegate that ignores both inputs.
    /// </summary>
    public Func<ActionType, ActionInfo, IEnumerable<object>> AddedConstructorArguments;
    public Func<Person, float> PassivePriority;
    public Func<string> DisplayName;
    public Func<string> Description;
    public ActionType.CanExecuteDelegate CanExecute;
    public Action<(Group group, Button button, Image portrait, Tooltip description)> CustomLayout;

    public ActionArgument(string name, Func<ActionType, ActionInfo, IEnumerable<object>> addedConstructorArguments) {
        this.Name = name;
        this.AddedConstructorArguments = addedConstructorArguments;
    }

    public ActionArgument(string name, params object[] addedConstructorArguments) : this(name, (_, _) => addedConstructorArguments) { }

    /// <summary>
    /// The object's ToString becomes the name, and the object itself is the only added constructor
    /// argument.
    /// </summary>
    public ActionArgument(object addedConstructorArgument) : this(addedConstructorArgument.ToString(), addedConstructorArgument) { }

    public string GetDisplayName() {
        if (this.DisplayName != null)
            return this.DisplayName();
        // Without a DisplayName delegate, the name is used as a key into the Actions localization
        // category.
        return Localization.Get(LnCategory.Actions, this.Name);
    }

    /// <summary>
    /// With no CanExecute delegate, every argument counts as Valid.
    /// </summary>
    public CanExecuteResult CanBeExecuted(ActionInfo info, bool automatic = false) {
        if (this.CanExecute == null)
            return CanExecuteResult.Valid;

        try {
            return this.CanExecute(info, automatic);
        } catch (Exception ex) {
            info.Person.HandleActionException("variety " + this.Name, ex);
            // A throwing check hides this variety instead of letting the exception escape.
            return CanExecuteResult.Hidden;
        }
    }

    /// <summary>
    /// Unset delegate gives a neutral priority of 1.
    /// </summary>
    public float GetPassivePriority(Person person) => this.PassivePriority?.Invoke(person) ?? 1;

    internal (Group group, Button button, Image portrait, Tooltip description) CreateGroup(Element.GenericCallback onPressed, CanExecuteResult canExecute) {
        var group = new Group(Anchor.AutoLeft, Vector2.One) {
            SetWidthBasedOnChildren = true,
        };

        // The button is disabled whenever the result is not Valid, but it stays selectable so the
        // tooltip explaining why can still be reached.
        var button = group.AddChild(new Button(Anchor.AutoLeft, new(1, 13)) {
            OnPressed = onPressed,
            IsDisabled = canExecute.Type != CanExecuteResult.ResultType.Valid,
            CanSelectDisabled = true,
            Padding = new Padding(0, 0.5f),
            SetHeightBasedOnChildren = true,
            ChildPadding = new Padding(2.5f),
        });

        button.AddChild(new Paragraph(Anchor.AutoCenter, 1, this.GetDisplayName(), true) {
            Alignment = TextAlignment.Center,
        });

        // Starts hidden; it is part of the returned tuple so callers can show it.
        var portrait = button.AddChild(new Image(Anchor.BottomRight, new(12), TextureHandler.UiTexture[new(12, 0)]) {
            PositionOffset = new(-2),
            IsHidden = true,
        });

        // Invalid results show the localized reason named by the result; valid ones show
        // Description, which may be null.
        var tooltip = new Tooltip(_ => canExecute.Type != CanExecuteResult.ResultType.Valid ? Localization.Get(LnCategory.Actions, canExecute.Name) : this.Description?.Invoke(), button) {
            DisplayInAutoNavMode = true,
            ParagraphTextScale = 0.05f,
        };

        var ret = (group, button, portrait, tooltip);
        // Runs after the default setup, so a custom layout can override sizes and add children.
        this.CustomLayout?.Invoke(ret);
        return ret;
    }

    /// <summary>
    /// Returns null, not an empty sequence, when the info already involves a person matching
    /// ~ObjectCategory.Self. Needs are ignored for manual choices. For priority, a FriendPercentage
    /// of 0.5 gives (0.5 + 1) * 100 + 10 = 160, and no relationship gives 0 * 100 + 10 = 10.
    /// </summary>
    public static IEnumerable<ActionArgument> FreePeople(ActionInfo info, bool automatic, Func<(ActionInfo info, Person person, bool automatic), CanExecuteResult> canExecute = null)
        => info.GetInvolvedObject<Person>(~ObjectCategory.Self, includeIndirectly: false, allowFake: true) != null
            ? null
            : Action.FindAllFreePeople(info.Person, map: info.GoalMap, ignoreNeeds: !automatic)
                .Select(p => new ActionArgument(p.FullNamePronouns, p) {
                    CustomLayout = PortraitLayout(p),
                    PassivePriority = a => (info.Person.GetRelationship(p)?.FriendPercentage + 1 ?? 0) * 100 + 10,
                    DisplayName = () => p.FullNamePronouns,
                    CanExecute = canExecute != null ? (i, a) => canExecute((i, p, a)) : null,
                });

    /// <summary>
    /// A null furniture sequence yields an empty sequence. Each piece is its own constructor
    /// argument and is drawn into a 60-high image tile.
    /// </summary>
    public static IEnumerable<ActionArgument> StoredFurniture(IEnumerable<Furniture> furniture, Func<(ActionInfo info, Furniture furniture, bool automatic), CanExecuteResult> canExecute = null)
        => furniture?.Select(f => new ActionArgument(f) {
            CustomLayout = ImageLayout(60, (e, time, batch, _) => f.DrawUi(time, batch, e, 2, f.Colors), new(0, 0, 20, 0)),
            DisplayName = () => f.DisplayName,
            Description = () => {
                // Gathers the furniture's description lines and joins them with newlines.
                var list = new List<string>();
                f.GetDescription(list, false);
                return string.Join('\n', list);
            },
            CanExecute = canExecute != null ? (i, a) => canExecute((i, f, a)) : null,
        }) ?? Enumerable.Empty<ActionArgument>();

    /// <summary>
    /// Turns the default button into a fixed 46-wide inline tile of the given height. A
    /// non-mousable child group renders content through the draw callback, and the corner image is
    /// enlarged with a high priority so it stays on top.
    /// </summary>
    public static Action<(Group group, Button button, Image portrait, Tooltip description)> ImageLayout(float height, Element.DrawCallback draw, Padding padding = default)
        => l => {
            l.group.Anchor = Anchor.AutoInline;
            l.button.Padding = new Padding(0.5f);
            l.button.SetHeightBasedOnChildren = false;
            l.button.Size = new(46, height);
            l.button
                .AddChild(new Group(Anchor.TopLeft, Vector2.One, false) {
                    CanBeMoused = false,
                    Padding = padding,
                    OnDrawn = draw,
                });

            l.portrait.Size = new(16);
            l.portrait.Priority = 1000;
        };

    /// <summary>
    /// Same tile shape as ImageLayout with a fixed height of 65. The person's portrait sits at the
    /// bottom center with priority -10, below the other children.
    /// </summary>
    public static Action<(Group group, Button button, Image portrait, Tooltip description)> PortraitLayout(Person person)
        => l => {
            l.group.Anchor = Anchor.AutoInline;
            l.button.Padding = new Padding(0.5f);
            l.button.SetHeightBasedOnChildren = false;
            l.button.Size = new(46, 65);
            l.button
                .AddChild(new Image(Anchor.BottomCenter, new(1, -1), new TextureRegion(person.Portrait)) {
                    Priority = -10,
                });

            l.portrait.Size = new(16);
            l.portrait.Priority = 1000;
        };
}
