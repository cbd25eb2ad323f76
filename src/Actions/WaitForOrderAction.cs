/*
 * Waits up to 30 in-game minutes for an ordered item to show up among the action's involved
 * objects, then hands over to the pick-up action type given at construction. A timeout adds an
 * OrderCanceled emotion. The pick-up type is serialized with the action, so a saved wait resumes
 * with the same follow-up.
 */
using System;
using System.Runtime.Serialization;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.Skills;

namespace TinyLife.Actions
{
    class WaitForOrderAction : Action
    {
        [DataMember]
        private readonly ActionType pickUpAction;

        /// <summary>
        /// Looked up again on every access, so it turns non-null once the item is attached to the
        /// info; both IsCompleted and GetNextAction rely on this.
        /// </summary>
        private Furniture Order => this.Info.GetInvolvedObject<Furniture>(null, true, true);
        
        public WaitForOrderAction(ActionType type, ActionInfo info, ActionType pickUpAction) : base(type, info)
        {
            this.pickUpAction = pickUpAction;
        }

        public override CompletionType IsCompleted()
        {
            if (this.Order != null)
                return CompletionType.Completed;
            if (this.InProgressTime.TotalMinutes >= 30)
                return CompletionType.Failed;

            return CompletionType.Active;
        }

        public override void OnCompleted(CompletionType type)
        {
            base.OnCompleted(type);
            if (type == CompletionType.Failed)
                this.Person.AddEmotion(EmotionModifier.OrderCanceled, 3, TimeSpan.FromHours(1), this.Type);
        }

        public override Action GetNextAction(CompletionType completion)
        {
            // Order is read again here; if it is null, or has no free action spot for the person,
            // no pick-up action follows.
            if (completion == CompletionType.Completed && this.Order != null)
            {
                // SkilledOrder is added only for food whose type needs a skill level that the
                // person does not have.
                if (this.Order is FoodTypedItem food && !this.Person.HasSkillLevel(food.FoodType.RequiredSkill, food.FoodType.RequiredSkillLevel))
                    this.Person.AddEmotion(EmotionModifier.SkilledOrder, 3, TimeSpan.FromHours(1), this.Order.Type);

                var info = this.Order.GetFreeActionSpotInfo(this.Person);
                if (info != null)
                    return this.pickUpAction.Construct(info);
            }
                
            return null;
        }
    }
}
