/*
 * Has a person walk to a barbecue, grill a chosen food there for 15 in-game minutes, and turn it
 * into a plate. Initialization places an unfinished grilling item with 4 servings on the barbecue
 * and charges the person. Each update plays the cooking sound, keeps the person posed at the
 * grill, trains cooking, restores entertainment and sometimes spawns a particle. Completion stops
 * the sound and removes the grilling item. On success it hands off to CookFoodAction to create the
 * plate and choose the next action.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using MLEM.Extensions;
using MLEM.Misc;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Actions;

class GrillAction : MultiAction
{
    /// <summary>
    /// Serialized with the action; if it is null, the action fails.
    /// </summary>
    [DataMember]
    private FoodType foodType;
    /// <summary>
    /// Not serialized. It is started lazily during updates and stopped on completion.
    /// </summary>
    private SoundEffectInstance playingSound;

    public GrillAction(ActionType type, ActionInfo info, FoodType foodType) : base(type, info)
    {
        this.foodType = foodType;
    }

    protected override System.Collections.Generic.IEnumerable<Action> CreateFirstActions()
    {
        return this.GoToActionLocation(ObjectCategory.Barbecue);
    }

    protected override void AndThenInitialize()
    {
        var grill = this.Info.GetInvolvedObject<Furniture>(ObjectCategory.Barbecue);
        if (grill == null)
            return;
            
        // The unfinished item expires 12 in-game hours after creation. It is attached with the
        // grill's rotation at the person's position.
        var food = (FoodTypedItem)this.foodType.ConstructUnfinished(FurnitureType.GrillingFood, this.Person.Map, this.Person.Map.Time + TimeSpan.FromHours(12), 4, this.Person);
        this.Person.Map.AddObject(food);
        grill.AddChild(food, grill.Rotation, this.Person.Position);

        food.FoodType.GetPrice(this.Person, food.ServingSize, 1, out var totalMeal, out var perServing);
        // Charges the per-serving price when GetPrice gives one, otherwise the whole meal's price.
        this.Person.Money -= perServing ?? totalMeal;
    }

    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);

        var bbq = this.Info.GetInvolvedObject<Furniture>(ObjectCategory.Barbecue);
        if (bbq != null)
        {
            // The null-coalescing assignment starts the sound only while no instance is held.
            this.playingSound ??= this.Person.Map.PlaySound("Sounds/StoveCooking", bbq.Position, bbq.Floor);
        
            this.Person.CurrentPose = Pose.WorkingStanding;
            this.Person.OccupyFreeActionSpot(bbq);
                
            this.Person.GainSkill(SkillType.Cooking, 80, this.Info, speedMultiplier);
            this.Person.RestoreNeed(NeedType.Entertainment, 10, this.Info, SkillType.Cooking, speedMultiplier);

            this.playingSound ??= this.Person.Map.PlaySound("Sounds/StoveCooking", bbq.Position, bbq.Floor);

            // Roughly 15% of updates spawn a particle. It lives 2 to 4 seconds, starts up to 0.3
            // off center, drifts, and scales up to 0.75 and back.
            if (Random.NextSingle() <= 0.15f)
            {
                Particle.Spawn(this.Person.Map, bbq.Position, p => new Particle(TextureHandler.ParticleTexture[2, 0], TimeSpan.FromSeconds(Random.NextSingle(2, 4)), p, bbq.Floor)
                {
                    CameraOffset = new Vector2(Random.NextSingle(-0.3f, 0.3f), Random.NextSingle(-0.3f, 0.3f)), CameraMotion = -new Vector2(Random.NextSingle(1, 1.5f), Random.NextSingle(1, 1.5f)) * 0.005f,
                    ScaleFunction = Easings.AndReverse(Easings.ScaleOutput(Easings.InOutSine, 0, 0.75f)), ParentInfo = new ParentInfo(bbq, bbq.Type.Settings.ObjectSpots.FirstOrDefault())
                });
            }
        }
        else
            this.ForceResult = CompletionType.Failed;
    }

    protected override CompletionType AndThenIsCompleted()
    {
        if (this.foodType == null)
            return CompletionType.Failed;
        return this.CompleteIfTimeUp(TimeSpan.FromMinutes(15));
    }

    protected override void AndThenOnCompleted(CompletionType type)
    {
        this.playingSound?.Stop();
            
        // The grilling item is found by its furniture type among the barbecue's children. It is
        // removed whatever the result, but only a completed action turns it into a plate.
        var food = this.Info.GetInvolvedObject<Furniture>(ObjectCategory.Barbecue)?.GetChildren<FoodTypedItem>().FirstOrDefault(f => f.Type == FurnitureType.GrillingFood);
        if (food != null)
        {
            food.RemoveAndUnlink();
            if (type == CompletionType.Completed)
                CookFoodAction.CreateFoodPlate(this, food);
        }
    }

    public override Action GetNextAction(CompletionType completion)
    {
        // Continues only if the action completed and the person holds furniture afterwards.
        if (completion != CompletionType.Completed || this.Person.GetHeldObject<Furniture>() == null)
            return null;
        return CookFoodAction.GetNextAction(this.Person);
    }
}
