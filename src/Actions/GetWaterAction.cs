/*
 * Lets a person take water from a sink. After two minutes a water item is created and put in the
 * person's hands, and an eat action follows to consume it.
 */
using System;
using System.Linq;
using TinyLife.Actions.Behaviors;
using TinyLife.Skills;
using TinyLife.World;

namespace TinyLife.Actions;

class GetWaterAction : BehaviorAction<SinkBehavior>
{
    public GetWaterAction(ActionType type, ActionInfo info) : base(type, info)
    {
    }

    protected override CompletionType AndThenIsCompleted()
    {
        return this.CompleteIfTimeUp(TimeSpan.FromMinutes(2));
    }

    protected override void AndThenOnCompleted(CompletionType type)
    {
        base.AndThenOnCompleted(type);
        if (type == CompletionType.Completed)
        {
            // The water expires 24 in-game hours after it is created. It is added to the map
            // before the person is made to hold it.
            var water = FoodType.Types["Water"].Construct(this.Person.Map, Quality.Average, this.Person.Map.Time + TimeSpan.FromHours(24));
            this.Person.Map.AddObject(water);
            this.Person.SetHeldObject(water);
        }
    }

    public override Action GetNextAction(CompletionType completion)
    {
        // A canceled or failed action produced no water, so no eat action is chained.
        if (completion != CompletionType.Completed)
            return null;
        return ActionType.Eat.Construct<Action>(this.Person.GetHeldActionInfo());
    }
}
