/*
 * Orders coffee from staff, using a coffee machine as the object that matters. The staff's
 * preparing action brews the chosen coffee, the partner receives the same food type, and the order
 * is picked up with Eat. On success, the main participant pays for it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using Newtonsoft.Json;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.World;

namespace TinyLife.Actions;

class OrderCoffeeAction : OrderFromStaffAction {

    [DataMember]
    private FoodType foodType;

    protected override ObjectCategory ImportantObject => ObjectCategory.CoffeeMachine;
    protected override ActionType PickUpOrderAction => ActionType.Eat;
    /// <summary>
    /// Without coffee machine info there is no brewing action.
    /// </summary>
    protected override Action CreatePrepareAction( [CanBeNull] ActionInfo importantObject ) => importantObject == null ? null : ActionType.BrewCoffee.Construct<Action>( importantObject, new ActionArgument( this.foodType ) );
    protected override IEnumerable<ActionArgument> GetPartnerArguments( ActionInfo info ) { yield return new ActionArgument( this.foodType ); }

    public OrderCoffeeAction( ActionType type, ActionInfo info, FoodType foodType = null ) : base( type, info ) {
        this.foodType = foodType;
    }

    protected override void AndThenOnCompleted( CompletionType type ) {
        base.AndThenOnCompleted( type );
        // Only the instance for which IsMain is true pays, and only on success.
        if( type == CompletionType.Completed && this.IsMain ) {
            // The price is for one serving, with 3 passed as the third GetPrice argument. A
            // reported initial debt replaces the full price.
            this.foodType.GetPrice( this.Person, 1, 3, out float money, out float? initial );
            this.Person.Money -= initial ?? money;
        }
    }

}
