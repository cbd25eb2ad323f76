using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Reflection;
using Microsoft.Xna.Framework;
using MLEM.Extensions;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Utilities;
using MLEM.Misc;
using TinyLife.Goals;
using static TinyLife.Objects.Person;
using MLEM.Data.Json;
using Newtonsoft.Json;

namespace TinyLife.Actions;

/// <summary>
///     An action type is essentially just a "blueprint" for instances of an action being spawned. This most importantly
///     used to determine the availability of the action in the first place.
/// </summary>
[JsonConverter(typeof(StaticJsonConverter<ActionType>), typeof(ActionType), nameof(PrivateTypes))]
public partial class ActionType : IEmotionSource {

    // Action type settings 
    public readonly TypeSettings Settings;

    // Returns the string representation of the action type as source, as displayed in the UI for example
    public string SourceString => Localization.Get(LnCategory.Ui, "ActionSource", this.GetDisplayName(null, false));

    private ActionType(TypeSettings settings) {
        this.Settings = settings;
    }

    /// <summary>
    ///     Constructs an action instance for this type.
    /// </summary>
    /// <param name="info">the info to construct the action with</param>
    /// <param name="chosenArguments">the arguments that were chosen by the player to include, or <see langword="null" /> for none</param>
    /// <typeparam name="T">the type of action to construct; must resolve to the same action type</typeparam>
    /// <returns>the constructed action instance</returns>
    /// <exception cref="ArgumentException">thrown when the action couldn't be constructed</exception>
    public T Construct<T>(ActionInfo info, params ActionArgument[]? chosenArguments) where T : Action {
        // Any failure while building the argument list or running the constructor is rethrown as
        // one ArgumentException naming this type and the chosen arguments' names, so callers only
        // need to catch that type. The original exception is kept as the inner exception.
        try {
            // create list of construction arguments, default to action type + info
            IEnumerable<object> args = this.Settings.ConstructorArguments?.Invoke(this, info) ?? new object[] { this, info };

            // process arguments
            if ((chosenArguments is not null && chosenArguments.Length > 0)) {
                // add each argument up to maximum arg count
                args = args.Concat(
                    chosenArguments!.Take(this.Settings.MaximumArguments)
                        .SelectMany(a => a.AddedConstructorArguments?.Invoke(this, info) ??
                                         new object[] { a })); // add argument custom args, or itself if nonexistent
            }

            // create actual instance
            return (T)Activator.CreateInstance(this.Settings.ConstructedType,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.CreateInstance | BindingFlags.OptionalParamBinding,
                null,
                args.ToArray(),
                null)!;
        }
        catch (Exception e) {
            // wrapper exception to log
            throw new ArgumentException($"Couldn't construct action type {this.Settings.Name} with arguments " +
                                        (chosenArguments is not null && chosenArguments.Length > 0
                                            ? string.Join(", ", chosenArguments.Select(a => a.Name))
                                            : "none"), e);
        }
    }

    /// <summary>
    ///     Constructs an action instance for this type as a plain <see cref="Action" />.
    /// </summary>
    public Action Construct(ActionInfo info, params ActionArgument[]? chosenArguments) => this.Construct<Action>(info, chosenArguments);

    /// <summary>
    ///     Gets the display name of this action type with a given info. This will include a potential icon as well.
    /// </summary>
    /// <param name="info">the info to get the string with</param>
    /// <returns>the display name</returns>
    public string GetDisplayName(ActionInfo? info, bool includeIcon = true) {
        // Uses the name key without its category as the localization key. Passing false for
        // includeIcon gives the plain text that SourceString wraps.
        return this.GetDisplayName(info, this.Settings.NameWithoutCategory, includeIcon);
    }

    /// <summary>
    /// True when the constructed type is t itself or derives from or implements t, so a base action
    /// class matches every type built on it.
    /// </summary>
    public bool IsActionType(Type t) {
        return this.Settings.ConstructedType.IsAssignableTo(t);
    }

    /// <summary>
    /// The first non-null source wins, in this order: the custom icon function, then the required
    /// personality, skill, emotion, partner employment and job. Returns null when none is set, and
    /// then no icon is added to the name.
    /// </summary>
    public string? GetIconName(ActionInfo info) {
        return this.Settings.IconName?.Invoke(info) ?? this.Settings.RequiredPersonality?.Name ?? this.Settings.RequiredSkill.Item1?.Name ??
            this.Settings.RequiredEmotion?.Name ?? this.Settings.RequiredPartnerEmployment?.Name ?? this.Settings.RequiredJob?.Name;
    }

    /// <summary>
    ///     Gets a list of all arguments available for this action type with a given <see cref="ActionInfo" />
    /// </summary>
    /// <param name="info">the info to include/calculate the options with</param>
    /// <param name="automatic"><c>true</c> if this action is being taken by AI, otherwise <c>false</c></param>
    /// <returns>an enumerable of the options, or <c>null</c> if no calculation function has been defined in the settings</returns>
    public IEnumerable<ActionArgument>? GetPossibleArguments(ActionInfo info, bool automatic = false) {
        // Null means no argument function is defined, which is different from an empty result. The
        // empty result is returned when that function throws.
        if (this.Settings.PossibleArguments is null) {
            return null;
        }

        // An exception from a mod's argument function is passed to the person and turned into no
        // options, so building the menu does not abort.
        try {
            return this.Settings.PossibleArguments.Invoke(info, automatic);
        }
        catch (Exception e) {
            info.Person.HandleActionException(this.Settings.Name, e);
            return Enumerable.Empty<ActionArgument>();
        }
    }

    // internal version with string key
    internal string GetDisplayName(ActionInfo? info, string key, bool includeIcon = true) {
        // translate name
        string name = Localization.Get(LnCategory.Actions, key);

        // A throwing custom name function is reported to the person and the plain translated name
        // is kept. When info is null, the exception is dropped without being reported.
        try {
            if (this.Settings.GetDisplayName is not null) {
                name = this.Settings.GetDisplayName(name, info);
            }
        }
        catch (Exception e) {
            info?.Person.HandleActionException(this.Settings.Name, e);
        }

        // add icon
        if (includeIcon) {
            // Info can be null here, for example when this is called through SourceString with
            // includeIcon false. When an icon is requested without info, the icon function
            // receives null.
            string? icon = this.GetIconName(info!);
            if (icon is not null) {
                // Prepends an inline icon tag. For icon "Mean" and name "Insult", the result is
                // "<i Mean> Insult".
                name = $"<i {icon}> " + name;
            }
        }

        return name;
    }

    /// <summary>
    ///     Registers a new action type with given settings
    /// </summary>
    /// <param name="settings">the settings to create it with</param>
    /// <returns>the created action type object</returns>
    public static ActionType Register(TypeSettings settings) {
        // The name is checked before it is added. Add throws on a duplicate name, so each action
        // type name can be registered only once.
        SaveHandler.EnsureModdedName(settings.Name);

        // register action type
        ActionType type = new(settings);
        PrivateTypes.Add(settings.Name, type);
        return type;
    }

    #region Shared conditions

    // Checks whether an object in range satisfies the condition of a goal's parent value, returns CanExecuteResult
    public static CanExecuteResult CanPickUpOrIsHoldingForTarget(
        ActionInfo info,
        ObjectCategory goalParent, Func<Furniture, bool> isAllowed,
        CanExecuteResult? parentNotFoundResult = null,
        bool allowAnyInvolved = false,
        bool needsObjectSpot = false) {
        // The parent only has to have the goal category. parentNotFoundResult is passed on as is,
        // so null still skips the search for a parent.
        return CanPickUpOrIsHoldingForTarget(info, (kv) => kv.Item1.Type.HasCategory(goalParent), isAllowed, parentNotFoundResult!, allowAnyInvolved, needsObjectSpot);
    }

    public static CanExecuteResult CanPickUpOrIsHoldingForTarget(
        ActionInfo info,
        Func<(Furniture parent, Furniture target), bool> isParentAllowed, 
        Func<Furniture, bool> isAllowed,
        CanExecuteResult? parentNotFoundResult = null,
        bool allowAnyInvolved = false,
        bool needsObjectSpot = false) {
        // Without a target object, nothing can be checked, so the action is hidden.
        Furniture? target = info.GetActionObject<Furniture>(true);
        if (target is null) {
            return CanExecuteResult.Hidden;
        }

        Furniture? held = info.Person.GetHeldObject<Furniture>(false);
        // Already holding a different item: the target itself must be a valid parent for it. The
        // tuple passed here is (target, held), meaning the parent comes first.
        if (held is not null && held != target) {
            if (isAllowed(held) && isParentAllowed((target, held))) {
                // Only checked when the held item must sit in a free spot on the target. A lack of
                // room shows as invalid rather than hidden.
                if (needsObjectSpot && target.GetFreeObjectSpot(held.Type) == null) {
                    return new CanExecuteResult("NoSpace", CanExecuteResult.ResultType.Invalid);
                }
                return CanExecuteResult.Valid;
            }
            return CanExecuteResult.Hidden;
        }

        // With allowAnyInvolved, another involved object that passes isAllowed can stand in for
        // the target.
        Furniture? toHold = isAllowed(target) ? target : allowAnyInvolved ? info.GetInvolvedObject<Furniture>(null, true, true, isAllowed) : null;
        // An item held by someone else cannot be used. An item held by this person can.
        if (toHold is null || (toHold.HoldingPerson is not null && toHold.HoldingPerson != info.Person)) {
            return CanExecuteResult.Hidden;
        }

        // The search for free furniture near the target only runs when a result for a missing
        // parent is given. An item whose current parent is the candidate counts as fitting even if
        // no spot is free.
        if (parentNotFoundResult != null && !Action.FindAllFreeFurniture(info.Person, null, null, true,
                target.Map, target.Position, null, null, false, true).Any(f => isParentAllowed((f, toHold)) && (!needsObjectSpot || toHold.ParentFurniture == f || f.GetFreeObjectSpot(toHold.Type) != null))) {
            return parentNotFoundResult.Value;
        }

        return CanExecuteResult.Valid;
    }
    
    // Checks whether a person in range satisfies the condition of a goal's parent value, returns CanExecuteResult
    public static CanExecuteResult CanPickUpOrIsHoldingForTarget(
        ActionInfo info,
        Func<Furniture, bool> isAllowed, 
        Func<(Person parent, Furniture target), bool>? isPersonAllowed = null,
        bool allowAnyInvolved = false) {
        // This is the variant for a person as the parent: a held item is checked against the
        // action's person instead of against furniture.
        Furniture? held = info.Person.GetHeldObject<Furniture>(false);
        Furniture? target = info.GetActionObject<Furniture>(true);
        if (held is not null && held != target) {
            Person? child = info.GetActionObject<Person>(true);
            if (child is null) {
                return CanExecuteResult.Hidden;
            }

            // A null isPersonAllowed accepts every person.
            if ((!isAllowed(held)) || !(isPersonAllowed?.Invoke((child, held)) ?? true)) {
                return CanExecuteResult.Hidden;
            }

            return CanExecuteResult.Valid;
        }
        
        if (target is null) {
            return CanExecuteResult.Hidden;
        }

        Furniture? toHold = isAllowed(target) ? target : allowAnyInvolved ? info.GetInvolvedObject<Furniture>(null, true, true, isAllowed) : null;
        if (toHold is null) {
            return CanExecuteResult.Hidden;
        }

        // Needs at least one free person near the target who accepts the item. Otherwise the
        // action shows as invalid with the "NoPersonAround" reason.
        if (!Action.FindAllFreePeople(info.Person, null,
                target.Map, target.Position, null, null, false, false, true).Any(f => isPersonAllowed?.Invoke((f, toHold)) ?? true)) {
            return new CanExecuteResult("NoPersonAround", CanExecuteResult.ResultType.Invalid);
        }

        return CanExecuteResult.Valid;
    }

    // Checks whether the held furniture item can be placed at the action's location or on the action's object, returns CanExecuteResult
    public static CanExecuteResult CanPlaceHeldItem(ActionInfo info, bool automatic) {
        Furniture? held = info.Person.GetHeldObject<Furniture>(true);
        if (held is null) {
            return CanExecuteResult.Hidden;
        }

        // No action object means the item goes onto the floor at the action location. Wall and
        // ceiling hangings cannot go there.
        if (info.GetActionObject<object>(true) is null) {
            if (held.Type.HasCategory(ObjectCategory.WallHanging | ObjectCategory.CeilingHanging)) {
                return CanExecuteResult.Hidden;
            }

            // The location is checked as a 1x1 area at the floored action location. Only furniture
            // that is not wall or ceiling hanging blocks it.
            if (!info.GoalMap.GetObjects<Furniture>(new RectangleF(info.ActionLocation.FloorCopy(), Vector2.One)).Any(f => !f.Type.HasCategory(ObjectCategory.WallHanging | ObjectCategory.CeilingHanging))) {
                return CanExecuteResult.Valid;
            }

            return CanExecuteResult.Hidden;
        }

        // When there is an action object, it must be furniture with a free spot for this item
        // type.
        return info.GetActionObject<Furniture>(true)?.GetFreeObjectSpot(held.Type) == null ? CanExecuteResult.Hidden : CanExecuteResult.Valid;
    }

    // Returns CanExecuteResult when an object has a chair close to it or is a standing desk
    public static CanExecuteResult HasChairOrIsStandingDesk(ActionInfo info, bool automatic) {
        Furniture? chore = info.GetActionObject<Furniture>(true);
        // The object must stand on a parent, such as a desk, for a chair or standing desk to
        // matter.
        if (chore?.ParentFurniture is null) {
            return CanExecuteResult.Hidden;
        }

        if (chore.ParentFurniture.Type.HasCategory(ObjectCategory.StandingDesk)) {
            return CanExecuteResult.Valid;
        }
        
        var (chair, spot, dir) = Action.GetFreeChair(info.Person, chore);
        // Only an all-empty result, with no chair, no spot and Direction2.None, counts as having
        // no chair.
        return (chair is null && spot is null && dir == Direction2.None) ? new CanExecuteResult("NoChair", CanExecuteResult.ResultType.Invalid) : CanExecuteResult.Valid;
    }

    /// <summary>
    /// Players may always choose the action. The AI takes it only when the person is mean, is an
    /// angry kid or older, or dislikes the target. A likeable person's AI never takes it unless the
    /// mean or angry rule applies.
    /// </summary>
    public static CanExecuteResult IsDislikedOrMean(ActionInfo info, bool automatic) {
        if (!automatic || info.Person.HasPersonality(PersonalityType.Mean) || (info.Person.Age >= AgeGroup.Child && info.Person.Emotion == EmotionType.Angry)) {
            return CanExecuteResult.Valid;
        }

        if (info.Person.HasPersonality(PersonalityType.Likeable)) {
            return CanExecuteResult.Hidden;
        }

        Relationship? rel = info.Person.GetRelationship(info.GetActionObject<Person>(true), false);
        // If there is no relationship, rel?.Type is null, the comparison is false, and the action
        // is hidden.
        return rel?.Type <= RelationshipType.Disliked ? CanExecuteResult.Valid : CanExecuteResult.Hidden;
    }

    public static CanExecuteResult IsReadyForRomance(ActionInfo info, bool automatic) {
        Person person = info.GetActionObject<Person>(true);
        // Both people must be adults; the age groups have no teens.
        if (info.Person.Age < AgeGroup.Adult || person.Age < AgeGroup.Adult) {
            return CanExecuteResult.Hidden;
        }

        Relationship? rel = info.Person.GetRelationship(person, false);
        // Any family link, through genealogy, rules out romance.
        if (rel is not null && rel.Genealogy != GenealogyType.Unrelated) {
            return CanExecuteResult.Hidden;
        }

        // Sadness blocks romance for players and for the AI, and shows the "TooSad" reason.
        CanExecuteResult result = IsNotEmotional(info, EmotionType.Sad);
        if (result.Type != CanExecuteResult.ResultType.Valid) {
            return result;
        }

        if (!automatic) {
            return CanExecuteResult.Valid;
        }

        // From here on only the AI is checked. The AI never starts romance with someone it has no
        // relationship with.
        if (rel is null) {
            return CanExecuteResult.Hidden;
        }

        if (info.Person.HasPersonality(PersonalityType.Aromantic)) {
            // Aromantic people only take romantic actions with someone they are already dating.
            return rel.Dating ? CanExecuteResult.Valid : CanExecuteResult.Hidden;
        }

        // Friendship must be at least 75% before romance is considered.
        if (rel.FriendPercentage < 0.75f) {
            return CanExecuteResult.Hidden;
        }

        if (rel.RomanceLevel > 0) {
            return CanExecuteResult.Valid;
        }

        // A first romance only happens when AI relationships are turned on for the save and the
        // person has no romance with anyone else.
        return PerSaveOptions.Instance.AiRelationships && !info.Person.Relationships.Any(r => r.RomanceLevel > 0.0f) ? CanExecuteResult.Valid : CanExecuteResult.Hidden;
    }
    
    public static CanExecuteResult IsNotEmotional(ActionInfo info, params EmotionType[] emotions) {
        // At least one emotion is required. Null entries are skipped, and the first matching
        // emotion gives the reason "Too" plus its name.
        if (emotions.Length < 1) {
            throw new ArgumentOutOfRangeException(nameof(emotions));
        }
        
        foreach (var e in emotions) {
            if (e is not null && info.Person.Emotion == e) {
                return new CanExecuteResult("Too" + e.Name, CanExecuteResult.ResultType.Invalid);
            }
        }

        return CanExecuteResult.Valid;
    }

    public static CanExecuteResult IsEmptyHanded(ActionInfo info, bool automatic) {
        // The invalid reason tells a held person apart from a held item: "HoldingPerson" or
        // "HoldingItem".
        var heldPerson = info.Person.GetHeldObject<MapObject>(false);
        return heldPerson is null ? CanExecuteResult.Valid : new CanExecuteResult("Holding" + (heldPerson is Person ? "Person" : "Item"), CanExecuteResult.ResultType.Invalid);
    }

    public static CanExecuteResult IsEmptyHandedOrHoldingActionObject(ActionInfo info, bool automatic) {
        // Holding the action object itself counts as empty-handed. If both the held object and the
        // action object are null, they are equal, which also gives Valid.
        return info.Person.GetHeldObject<MapObject>(true) == info.GetActionObject<MapObject>(true) ? CanExecuteResult.Valid : IsEmptyHanded(info, automatic);
    }

    public static CanExecuteResult IsNotHoldingPerson(ActionInfo info, bool automatic) {
        return info.Person.GetHeldObject<Person>(true) == null ? CanExecuteResult.Valid : new CanExecuteResult("HoldingPerson", CanExecuteResult.ResultType.Invalid);
    }

    public static CanExecuteResult CanWorkAtDeskObject(ActionInfo info, bool automatic) {
        // Needs a chair or standing desk and empty hands.
        return CanExecuteAll(info, automatic, HasChairOrIsStandingDesk, IsEmptyHanded);
    }

    public static CanExecuteResult IsNotExpired(ActionInfo info, bool automatic) {
        // Any expired food among the involved objects blocks the action.
        return info.GetInvolvedObjects<FoodTypedItem>(null, true, false).Any(o => o.Expired) ? new CanExecuteResult("Expired", CanExecuteResult.ResultType.Invalid) : CanExecuteResult.Valid;
    }

    #endregion
}
