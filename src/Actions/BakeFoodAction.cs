/*
 * Bakes held food in an oven. The person picks up the item and goes to the oven. The item is then
 * taken off the map and kept in the bakingItem field while baking. On success CookFoodAction turns
 * the item into a plate. Otherwise the item goes back into the person's hands.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Extensions;
using TinyLife.Objects;
using TinyLife.Skills;

namespace TinyLife.Actions;

internal class BakeFoodAction : MultiAction
{
    /// <summary>
    /// Saved with the action because the item is off the map during baking.
    /// </summary>
    [DataMember]
    private FoodTypedItem? bakingItem;

    public BakeFoodAction(ActionType type, ActionInfo info) : base(type, info) {
    }

    protected override IEnumerable<Action> CreateFirstActions() =>
        PickUpAndGoTo(this.Info, ObjectCategory.Oven, ObjectCategory.SmallObject, false);

    protected override void AndThenInitialize() {
        this.bakingItem = this.Person.GetHeldObject<FoodTypedItem>();
        this.bakingItem?.RemoveAndUnlink();
    }

    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier) {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);
        // A missing or broken oven forces the result to Failed on the next completion check.
        if (this.Info.GetInvolvedObject<BreakableFurniture>(ObjectCategory.Oven) is { Broken: false } oven) {
            this.Person.GainSkill(SkillType.Baking, 80, this.Info, speedMultiplier);
            this.Person.OccupyFreeActionSpot(oven);
        }
        else {
            this.ForceResult = CompletionType.Failed;
        }
    }

    /// <summary>
    /// Holding any furniture during baking counts as failure; otherwise baking takes fifteen
    /// in-game minutes.
    /// </summary>
    protected override CompletionType AndThenIsCompleted() => this.Person.GetHeldObject<Furniture>() is not null ? CompletionType.Failed : CompleteIfTimeUp(TimeSpan.FromMinutes(15));

    protected override void AndThenOnCompleted(CompletionType type) {
        if (this.bakingItem is { } b) {
            if (type != CompletionType.Completed) {
                // The removed item must be re-added to the map before it can be held again.
                this.Person.Map.AddObject(b);
                this.Person.SetHeldObject(b);
            }
            else {
                CookFoodAction.CreateFoodPlate(this, b);
            }
        }
    }

    public override Action? GetNextAction(CompletionType completion) => completion == CompletionType.Completed && this.Person.GetHeldObject<Furniture>() is not null ? CookFoodAction.GetNextAction(this.Person) : null;

    /// <summary>
    /// Rebinds the stored item to the person's map; a null item passes.
    /// </summary>
    public override bool Validate(Person person) => base.Validate(person) && this.bakingItem?.SetMapAndValidate(person.Map) != false;
}
