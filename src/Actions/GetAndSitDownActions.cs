/*
 * Defines actions in which a person fetches something: food from a display case, ingredients or
 * leftovers from a fridge, furniture from the mailbox, or a job through a computer, newspaper or
 * phone. There is also a forced meal out of town. Most of these walk to the action location first,
 * hold a working pose while a short timer runs, and only on a Completed result create objects,
 * hand them to the person and charge money. GetNextAction chains ingredients into PrepareFood at a
 * free counter and leftovers into Eat. The three job actions share GetJobAction.GetJob for the
 * actual hiring.
 */
using Microsoft.Xna.Framework;
using MLEM.Extensions;
using MLEM.Misc;
using System;
using System.Linq;
using System.Runtime.Serialization;
using TinyLife.Actions.Behaviors;
using TinyLife.Emotions;
using TinyLife.Goals;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Uis;
using TinyLife.Utilities;
using TinyLife.World;
using ActionType = TinyLife.Actions.ActionType;

namespace TinyLife.Actions;

internal class GetFoodFromDisplayCaseAction(ActionType type, ActionInfo info, FoodType foodType) : MultiAction(type, info)
{
    /// <summary>
    /// Saved so the food kind survives saving and loading.
    /// </summary>
    [DataMember] private readonly FoodType foodType = foodType;

    protected override System.Collections.Generic.IEnumerable<Action> CreateFirstActions() => this.GoToActionLocation();
    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);

        // Re-applied on each update so the working pose and the action spot hold for the whole two
        // minutes.
        this.Person.CurrentPose = this.Person.CurrentPose.ToWorking();

        this.Person.OccupyFreeActionSpot(this.Info);
    }

    protected override CompletionType AndThenIsCompleted() => this.CompleteIfTimeUp(TimeSpan.FromMinutes(2));
    protected override void AndThenOnCompleted(CompletionType type)
    {
        base.AndThenOnCompleted(type);
        if (type != CompletionType.Completed)
            return;

        // The food gets a random Cooking quality and a serving size of 1, names the person as
        // creator, and expires 12 hours after the current map time. It is added to the map before
        // it is set as held.
        var food = this.foodType.Construct(this.Person.Map, SkillType.Cooking.GetRandomQuality(this.Person, Action.Random, true, this.Type), this.Person.Map.Time.Add(TimeSpan.FromHours(12)), 1, this.Person, null, true);
        this.Person.Map.AddObject(food);
        this.Person.SetHeldObject(food);
        food.FoodType.GetPrice(this.Person, food.ServingSize, 1, out var price, out var finalPrice);
        // The final price is used when GetPrice provides one, and the base price otherwise.
        this.Person.Money -= finalPrice ?? price;
    }
}

internal class GetFoodSomewhereElseAction : OutOfTownAction
{
    public GetFoodSomewhereElseAction(ActionType type, ActionInfo info) : base(type, info, false, NeedType.Hunger) { }

    protected override CompletionType AndThenIsCompleted() => this.CompleteIfTimeUp(TimeSpan.FromMinutes(30));
    /// <summary>
    /// Does not call the base method and does not check the completion type. Since CanCancel
    /// returns false, the penalties below apply whenever this action ends.
    /// </summary>
    protected override void AndThenOnCompleted(CompletionType type)
    {
        if (this.Person.Household != null)
            foreach (var h in this.Person.Household.Members)
                if (h != this.Person)
                    this.Person.ChangeFriendship(h, -64999.996F);

        // A strong emotion (15) that lasts three days, tied to the Hunger need.
        this.Person.AddEmotion(EmotionModifier.HadToGetFoodSomewhereElse, 15, TimeSpan.FromDays(3), NeedType.Hunger);
        if (this.Person.IsCurrentHousehold)
            Notifications.Add(this.Person, Localization.Get(LnCategory.Ui, "GotFoodSomewhereElse", this.Person.FullName), NotifType.Warning);
    }

    /// <summary>
    /// The action can be neither cancelled nor interrupted by enqueued conversations.
    /// </summary>
    public override bool CanCancel(Action cancelSource) => false;
    public override bool CanEnqueueConversation(Person person, ActionType type) => false;
}

internal class GetFurnitureMailAction : MultiAction
{
    /// <summary>
    /// Identifies which FurnitureMail to collect, and is saved with the action.
    /// </summary>
    [DataMember] private Guid mailId;

    public GetFurnitureMailAction(ActionType type, ActionInfo info, Guid mailId) : base(type, info)
        => this.mailId = mailId;

    protected override System.Collections.Generic.IEnumerable<Action> CreateFirstActions() => this.GoToActionLocation(ObjectCategory.Mailbox);
    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);

        this.Person.CurrentPose = this.Person.CurrentPose.ToWorking();

        this.Person.OccupyFreeActionSpot(this.Info);
    }

    protected override CompletionType AndThenIsCompleted() => this.CompleteIfTimeUp(TimeSpan.FromMinutes(2));
    /// <summary>
    /// Works only on a Completed result. SingleOrDefault expects at most one mail with this id, and
    /// if none is found nothing happens.
    /// </summary>
    protected override void AndThenOnCompleted(CompletionType type)
    {
        if (type != CompletionType.Completed)
            return;

        var mail = this.Person.Household.UnopenedMail.OfType<FurnitureMail>().SingleOrDefault(m => m.Id == this.mailId);
        if (mail != null)
        {
            // A holdable item goes into the person's hands. Anything else goes into household
            // furniture storage, and a notification is posted without checking which household is
            // current.
            if (mail.Item.Type.HasCategory(ObjectCategory.Holdable))
            {
                this.Person.Map.AddObject(mail.Item);
                this.Person.SetHeldObject(mail.Item);
            }
            else
            {
                this.Person.Household.FurnitureStorage.Add(mail.Item);
                Notifications.Add("Mail", Localization.Get(LnCategory.Ui, "FurnitureMailMovedToStorage", this.Person.FirstName, mail.Item.DisplayName), NotifType.Info);
            }
            mail.OnCollected(this);
            // The sound plays one step ahead of the person in the direction they face.
            this.Person.Map.PlaySound("Sounds/MailboxOpen", this.Person.Position + this.Person.Rotation.Offset().ToVector2(), this.Person.Floor);
            // Removing the mail only after OnCollected keeps it from being collected twice.
            this.Person.Household.UnopenedMail.Remove(mail);
        }
    }

    /// <summary>
    /// Offers one argument per unopened FurnitureMail, named after the item type and carrying the
    /// mail id. It returns null when the person has no household.
    /// </summary>
    public static System.Collections.Generic.IEnumerable<ActionArgument> GetPossibleArguments(ActionInfo info, bool automatic)
        => info.Person.Household?.UnopenedMail.OfType<FurnitureMail>().Select(m => new ActionArgument(m.Item.Type.Settings.Name, m.Id) { DisplayName = () => m.Item.DisplayName } );
}

internal class GetIngredientsAction : MultiAction
{
    /// <summary>
    /// May be null, in which case the action fails immediately and creates nothing.
    /// </summary>
    [DataMember] private FoodType foodType;

    public GetIngredientsAction(ActionType type, ActionInfo info, FoodType foodType) : base(type, info)
        => this.foodType = foodType;

    protected override System.Collections.Generic.IEnumerable<Action> CreateFirstActions() => this.GoToActionLocation(ObjectCategory.Fridge);
    protected override CompletionType AndThenIsCompleted()
    {
        if (this.foodType == null)
            return CompletionType.Failed;
        return this.CompleteIfTimeUp(TimeSpan.FromMinutes(1));
    }
    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);

        // Uses a fixed standing work pose instead of converting the current pose as the sibling
        // actions do.
        this.Person.CurrentPose = Pose.WorkingStanding;

        this.Person.OccupyFreeActionSpot(this.Info);
    }
    protected override void AndThenOnCompleted(CompletionType type)
    {
        if (type != CompletionType.Completed || this.foodType == null)
            return;

        // The serving size is read from the "ServingSize" data that Create stores on the type
        // settings. The unfinished food expires 12 hours after the current map time.
        var item = this.foodType.ConstructUnfinished(FurnitureType.UnpreparedFood, this.Person.Map, this.Person.Map.Time.Add(TimeSpan.FromHours(12)),
            this.Type.Settings.GetData<int>("ServingSize"), this.Person, null, false);
        this.Person.Map.AddObject(item);
        this.Person.SetHeldObject(item);
        item.FoodType.GetPrice(this.Person, item.ServingSize, 1, out var price, out var finalPrice);
        this.Person.Money -= finalPrice ?? price;
    }
    public override Action GetNextAction(CompletionType completion)
    {
        if (completion != CompletionType.Completed)
            return null;

        // Looks for a free counter that accepts the held food's furniture type. If none is found,
        // the chain ends and the person keeps holding the ingredients.
        var counter = Action.FindFreeFurniture(this.Person, ObjectCategory.Counter, this.Person.GetHeldObject<Furniture>(true).Type);
        if (counter == null)
            return null;
        return ActionType.PrepareFood.Construct<Action>(counter);
    }

    /// <summary>
    /// CanExecute checks for a nearby counter first. When a is set, it hides the action if
    /// PrepareFood, CookFood or BakeFood has recently failed for the person. Otherwise the person
    /// must be empty-handed. SetData must run here because the constructor's completion reads
    /// ServingSize from these settings.
    /// </summary>
    public static ActionType.TypeSettings Create(string name, int servingSize, SkillType requiredSkill, Func<Person, float> passivePriority)
    {
        var set = new ActionType.TypeSettings(name, ObjectCategory.Fridge, typeof(GetIngredientsAction))
        {
            Ai =
            {
                SolvedNeeds = [ NeedType.Hunger ],
                PassivePriority = passivePriority
            },
            CanExecute = (i, a) =>
            {
                if (Action.FindFreeFurniture(i.Person, ObjectCategory.Counter, FurnitureType.UnpreparedFood, i.GoalMap, i.ActionLocation) == null)
                    return new CanExecuteResult("NoCounterAround", CanExecuteResult.ResultType.Invalid);
                if (a && new[] { ActionType.PrepareFood, ActionType.CookFood, ActionType.BakeFood }.Any(t => i.Person.HasRecentlyFailed(t, 2)))
                    return CanExecuteResult.Hidden;
                return ActionType.IsEmptyHanded(i, a);
            },
            PossibleArguments = (i, _) => FoodType.GetPossibleArguments(i.Person, servingSize, FoodType.IngredientSource.Fridge, 1, requiredSkill),
            RequiredAges = AgeGroup.Adult,
        };
        set.SetData("ServingSize", servingSize);
        return set;
    }
}

internal class GetJobAction : BehaviorAction<ComputerBehavior>
{
    /// <summary>
    /// May be null, in which case completing the action grants nothing.
    /// </summary>
    [DataMember] private JobType job;

    public GetJobAction(ActionType type, ActionInfo info, JobType job) : base(type, info)
    {
        this.Behavior = new ComputerBehavior(this, "Text");
        this.job = job;
    }

    protected override CompletionType AndThenIsCompleted() => this.CompleteIfTimeUp(TimeSpan.FromMinutes(15), true);
    protected override void AndThenOnCompleted(CompletionType type)
    {
        base.AndThenOnCompleted(type);
        if (type == CompletionType.Completed && this.job != null)
            GetJob(this.Person, this.job);
    }

    /// <summary>
    /// Shared by the computer, newspaper and phone job actions. It adds the job, notifies only the
    /// current household, and logs the result.
    /// </summary>
    public static void GetJob(Person person, JobType job)
    {
        person.AddJob(job);

        if (person.IsCurrentHousehold)
            Notifications.Add("Job", Localization.Get(LnCategory.Ui, "GotJob", person.FirstName, job.GetDisplayName()), NotifType.Info);

        ProgramConfig.Logger.Info($"{person.FullName} got a job as {job.Name}");
    }

    public static ActionType.TypeSettings Create(string name, ObjectCategory context, Type constructedType, ActionType.CanExecuteDelegate canExecuteAdditional = null)
    {
        return new ActionType.TypeSettings(name, context, constructedType)
        {
            PossibleArguments = JobType.GetPossibleArguments,
            CanExecute = (i, a) =>
            {
                // Only jobs whose type can be quit or be fired count. A person holding only other
                // job types can still look for work.
                if (!i.Person.Jobs.Any(j => j.Type.CanQuitOrBeFired))
                    return ActionType.CanExecuteAll(i, a, ActionType.CanDoImportantAction, canExecuteAdditional);
                return CanExecuteResult.Hidden;
            },
            Ai =
            {
                CanDoRandomly = true,
                PassivePriority = p =>
                {
                    // The AI gives priority 100 when no household member holds a job that counts,
                    // and 0 otherwise or when there is no household.
                    if (p.Household != null && !p.Household.Members.Any(o => o.Jobs.Any(j => j.Type.CanQuitOrBeFired)))
                        return 100;
                    return 0;
                },
            },
            RequiredAges = AgeGroup.Adult,
        };
    }
}

/// <summary>
/// Like <see cref="GetJobAction"/>, only that the person is using the newspaper furniture object.
/// </summary>
internal class GetJobFromNewspaperAction : BehaviorAction<GetAndSitDownBehavior>
{
    [DataMember] private JobType job;

    public GetJobFromNewspaperAction(ActionType type, ActionInfo info, JobType job) : base(type, info)
    {
        this.Behavior = new(this, false, false, FurnitureType.Newspaper);
        this.job = job;
    }
    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);

        // Switches to the working pose on each update after the behavior has run.
        this.Person.CurrentPose = this.Person.CurrentPose.ToWorking();
    }

    protected override CompletionType AndThenIsCompleted() => this.CompleteIfTimeUp(TimeSpan.FromMinutes(15), true);
    protected override void AndThenOnCompleted(CompletionType type)
    {
        base.AndThenOnCompleted(type);
        if (type == CompletionType.Completed && this.job != null)
            GetJobAction.GetJob(this.Person, this.job);
    }
}

/// <summary>
/// Like <see cref="GetJobAction"/>, only that the person is using the phone furniture object.
/// </summary>
internal class GetJobPhoneAction : BehaviorAction<PhoneBehavior>
{
    [DataMember] private JobType job;

    public GetJobPhoneAction(ActionType type, ActionInfo info, JobType job) : base(type, info)
    {
        this.Behavior = new(this, true, "Text");
        this.job = job;
    }

    /// <summary>
    /// Takes 20 minutes, where the computer and newspaper versions take 15.
    /// </summary>
    protected override CompletionType AndThenIsCompleted() => this.CompleteIfTimeUp(TimeSpan.FromMinutes(20), true);
    protected override void AndThenOnCompleted(CompletionType type)
    {
        base.AndThenOnCompleted(type);
        if (type == CompletionType.Completed && this.job != null)
            GetJobAction.GetJob(this.Person, this.job);
    }
}

internal class GetLeftoversAction : MultiAction
{
    public GetLeftoversAction(ActionType type, ActionInfo info) : base(type, info) { }

    protected override System.Collections.Generic.IEnumerable<Action> CreateFirstActions() => this.GoToActionLocation();
    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);

        this.Person.CurrentPose = this.Person.CurrentPose.ToWorking();
    }

    protected override CompletionType AndThenIsCompleted() => this.CompleteIfTimeUp(TimeSpan.FromMinutes(2), true);
    /// <summary>
    /// Works only on a Completed result. It takes a random valid leftover, and a container-type
    /// item is moved out of the fridge whole. Other food loses one serving and the person holds a
    /// new 1-serving copy with the same type, quality (Average if none), expiry and creator. For
    /// example, 3 servings leave 2 in the fridge. At 1 serving the count drops to 0 and the food is
    /// replaced by an empty container with the same colors and id.
    /// </summary>
    protected override void AndThenOnCompleted(CompletionType type)
    {
        if (type != CompletionType.Completed)
            return;

        var fridge = this.Info.GetInvolvedObject<Fridge>();
        var leftover = GetValidLeftovers(fridge, this.Person).ToList();

        if (leftover.Count > 0)
        {
            var food = Action.Random.GetRandomEntry(leftover);

            if (FoodType.GetAllContainers(1).Contains(food.Type))
            {
                this.Person.Map.AddObject(food);
                this.Person.SetHeldObject(food);

                fridge.Items.Remove(food);
                return;
            }

            if (--food.ServingSize <= 0)
            {
                fridge.Items.Remove(food);
                fridge.Items.Add(food.FoodType.Container.GetEmpty(true).Construct<Furniture>(food.Colors, this.Person.Map, new(-1), -1, food.Id));
            }

            var stack = food.FoodType.Construct(this.Person.Map, food.Quality ?? Quality.Average, food.ExpirationTime, 1, food.Creator, null, false);
            this.Person.Map.AddObject(stack);
            this.Person.SetHeldObject(stack);
        }
    }

    /// <summary>
    /// Chains into Eat for whatever is now held. It returns null if nothing was taken, for example
    /// when no leftovers were valid.
    /// </summary>
    public override Action GetNextAction(CompletionType completion)
    {
        if (completion != CompletionType.Completed)
            return null;

        var heldInfo = this.Person.GetHeldActionInfo();
        if (heldInfo == null)
            return null;

        return ActionType.Eat.Construct<Action>(heldInfo);
    }

    /// <summary>
    /// A null fridge gives an empty sequence. Leftovers count only if they are unexpired and the
    /// person's CanEat check is Valid.
    /// </summary>
    public static System.Collections.Generic.IEnumerable<Food> GetValidLeftovers(Fridge fridge, Person person)
        => fridge?.Items.OfType<Food>().Where(f => !f.Expired && f.FoodType.CanEat(person, f).Type == CanExecuteResult.ResultType.Valid) ?? Enumerable.Empty<Food>();
}
