using System.Collections.Generic;
using System.Runtime.Serialization;
using TinyLife.Objects;
using TinyLife.Skills;

namespace TinyLife.Actions;

/// <summary>
/// An <see cref="Action"/> that allows a <see cref="Person"/> to <see cref="OrderFromStaffAction"/> a <see cref="FoodType"/>.
/// </summary>
internal class OrderTeaAction : OrderFromStaffAction
{
    /// <summary> The <see cref="FoodType"/>. </summary>
    [DataMember]
    private FoodType foodType;

    /// <summary>
    /// The staff member looks for a free tea kit when they set about preparing the tea.
    /// </summary>
    protected override ObjectCategory ImportantObject => ObjectCategory.TeaKit;

    protected override ActionType PickUpOrderAction => ActionType.Eat;

    /// <summary> Creates a new order tea action. </summary>
    /// <param name="type"> The type of the action. </param>
    /// <param name="info"> The info of the action. </param>
    public OrderTeaAction(ActionType type, ActionInfo info, FoodType foodType = null) : base(type, info)
    {
        this.foodType = foodType;
    }

    protected override void AndThenOnCompleted(CompletionType type)
    {
        base.AndThenOnCompleted(type);
        // Only the ordering person pays, and only on full completion, so a failed or cancelled
        // order costs nothing.
        if (type == CompletionType.Completed && this.IsMain)
        {
            // Uses the adequate price when one is given and falls back to the plain price
            // otherwise.
            this.foodType.GetPrice(this.Person, 1, 3, out var price, out var adequatePrice);
            this.Person.Money -= adequatePrice ?? price;
        }
    }

    protected override Action CreatePrepareAction(ActionInfo importantObject) =>
        importantObject != null
            ? ActionType.MakeTea.Construct(importantObject, new ActionArgument(this.foodType))
            : null;

    protected override IEnumerable<ActionArgument> GetPartnerArguments(ActionInfo info)
    {
        // The staff partner receives the food type so it can brew the matching tea.
        yield return new ActionArgument(this.foodType);
    }
}
