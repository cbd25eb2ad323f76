/*
 * Puts a known item back where it belongs. A static table maps each storable furniture type to a
 * rule that takes a person and a candidate destination type. The first actions pick up the
 * involved item and walk to a destination that passes the rule, and initialization removes the
 * held item from the person.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using TinyLife.Objects;
using TinyLife.World;

namespace TinyLife.Actions;

/// <summary>
/// An action for cleaning up, and putting objects back to where they belong
/// </summary>
public class PutAwayAction : MultiAction {

    /// <summary>
    /// Only types keyed here can be put away; the value decides whether a destination furniture
    /// type is acceptable for the given person.
    /// </summary>
    public static readonly Dictionary<FurnitureType, Func<Person, FurnitureType, bool>> Items;

    static PutAwayAction() {
        Items = new Dictionary<FurnitureType, Func<Person, FurnitureType, bool>>();

        // Dictionary.Add throws on a duplicate key, so these book types must differ from one
        // another and from the later entries.
        foreach (var book in FurnitureType.SkillBooks.Keys.Concat([FurnitureType.Book, FurnitureType.StudyBook, FurnitureType.HomeworkBook])) {
            // Regular books need a bookshelf and a person of at least child age.
            Items.Add(book, (p, f) => p.Age >= AgeGroup.Child && f.HasCategory(ObjectCategory.Bookshelf));
        }

        Items.Add(FurnitureType.ToyCar, (_, f) => f.HasCategory(ObjectCategory.ToyBox));
        Items.Add(FurnitureType.BabyBook, (_, f) => f.HasCategory(ObjectCategory.Bookshelf));
    }

    [JsonConstructor]
    internal PutAwayAction(ActionType type, ActionInfo info) : base(type, info) { }

    protected override IEnumerable<Action> CreateFirstActions() {
        // Looks for an involved furniture item whose type has a table entry.
        var item = this.Info.GetInvolvedObject<Furniture>(null, true, true, p => Items.ContainsKey(p.Type));

        if (item == null)
            return [];

        return Action.PickUpAndGoTo(this.Info, f => Items[item.Type](this.Person, f.Type), f => f == item, false);
    }

    protected override void AndThenInitialize() {
        // Removes the held furniture from the person on initialization.
        this.Person.RemoveHeldObject<Furniture>();
    }

    protected override CompletionType AndThenIsCompleted() {
        return CompletionType.Completed;
    }
}
