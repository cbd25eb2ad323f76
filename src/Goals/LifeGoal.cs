/*
 * Defines the life goals a person can pursue and tracks one person's progress through a goal. Each
 * goal is built once into a static field and registered by name in a dictionary, and the class's
 * JSON converter attribute points at that dictionary. A goal holds ordered stages, and each stage
 * here pairs two automatic goals with the triggers that feed them. The nested Instance keeps the
 * stage index and the goal set built for that stage. Update moves to the next stage once that set
 * is completed, and the last advance adds the reward personality and clears the person's life
 * goal.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using MLEM.Data.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using TinyLife.Actions;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Uis;
using TinyLife.Utilities;
using TinyLife.World;
using Action = TinyLife.Actions.Action;

namespace TinyLife.Goals;

/// A goal that a <see cref="Person"/> can have.
/// Life goals are permanent goals that can be split into multiple stages.
/// When a goal is completed, they are given a personality type as a reward.
[JsonConverter(typeof(StaticJsonConverter<LifeGoal>), typeof(LifeGoal), nameof(PrivateGoals))]
public class LifeGoal {

    /// The name of the life goal.  
    public readonly string Name;
    /// The actual stages of the goal.
    public readonly GoalSetInfo[] Stages;
    /// The personality type the person receives when completing the goal.
    public readonly PersonalityType RewardPersonality;
    
    /// An event that is called when a life goal is advanced of completed.
    /// When a goal is advanced but not completed, this is called after calling <see cref="GoalSetInfo.Construct"/>.
    public static event Action<LifeGoal.Instance> OnAdvanced, OnCompleted;

    /// The allowed age groups a life goal can be assigned to.
    public AgeGroup AllowedAges { get; init; } = AgeGroup.Child | AgeGroup.Adult;

    /// <summary>
    /// Stages are kept in the order given, and Instance walks them by index, so the first argument
    /// after the reward is stage zero.
    /// </summary>
    public LifeGoal(string name, PersonalityType rewardPersonality, params GoalSetInfo[] stages) {
        this.Name = name;
        this.RewardPersonality = rewardPersonality;
        this.Stages = stages;
    }

    /// Gets if the person has completed the goal, rewarding the personality option associated with it.
    public bool IsCompleted(Person person) => person.HasPersonality(this.RewardPersonality);

    /// Registers a new life goal.
    public static LifeGoal Register(LifeGoal goal) {
        // The name is passed to the save handler before it becomes the dictionary key.
        SaveHandler.EnsureModdedName(goal.Name);
        // Dictionary.Add throws ArgumentException for a name that is already registered, so each
        // goal name can be registered only once.
        PrivateGoals.Add(goal.Name, goal);
        return goal;
    }

    /// <summary>
    /// Static initializers run in textual order, so this dictionary must stay above the goal fields
    /// below; if it were declared after them, Register would run against a null dictionary.
    /// </summary>
    private static readonly Dictionary<string, LifeGoal> PrivateGoals = new();

    /// Gets all life goals in the game.
    public static readonly ReadOnlyDictionary<string, LifeGoal> Goals = new(PrivateGoals);

    /// <summary>
    /// Each inner new(...) is one stage, built from two goals. A goal's trigger decides which game
    /// event checks it. CookEverything requires one distinct food type name for every food type
    /// that can be sourced from a fridge or a barbecue, and it keys cooked items by FoodType.Name.
    /// </summary>
    public static readonly LifeGoal Chef = Register(new(nameof(Chef), PersonalityType.MasterChef,
        new(
            AutoGoalInfo.Conditioned<Person>("CookingLevel2", p => p.HasSkillLevel(SkillType.Cooking, 2), GoalTrigger.PersonUpdate),
            AutoGoalInfo.Amount<FoodTypedItem>("Cook10Times", 10, triggers: GoalTrigger.FurnitureCreated)
        ),
        new(
            AutoGoalInfo.Conditioned<Person>("CookingLevel5", p => p.HasSkillLevel(SkillType.Cooking, 5), GoalTrigger.PersonUpdate),
            AutoGoalInfo.Amount<FoodTypedItem>("Create10PerfectMeals", 10, f => f.Quality >= Quality.Perfect, GoalTrigger.FurnitureCreated)
        ),
        new(
            AutoGoalInfo.Conditioned<Person>("CookingLevel10", p => p.HasSkillLevel(SkillType.Cooking, 10), GoalTrigger.PersonUpdate),
            AutoGoalInfo.Distinct<FoodTypedItem>("CookEverything", FoodType.Types.Values.Where(t => t.Sources.Any(s => s == FoodType.IngredientSource.Fridge || s == FoodType.IngredientSource.Barbecue)).Select(t => t.Name), f => f.FoodType.Name, triggers: GoalTrigger.FurnitureCreated)
        )
    ) {
        // Replaces the default of Child | Adult. Goals without an initializer, such as
        // FriendOfEveryone, keep both age groups.
        AllowedAges = AgeGroup.Adult
    });

    /// <summary>
    /// Ask5AdultsForStories keys talks by the partner's Id, so asking the same adult several times
    /// counts once. It only counts AskToTellStory talks. The student checks use a null-conditional
    /// level: with no student job, null &gt;= 3 is false. Perfect2Skills counts skills whose level
    /// has reached the maximum for the person's current age.
    /// </summary>
    public static readonly LifeGoal SmartKid = Register(new(nameof(SmartKid), PersonalityType.SmartKid,
        new(
            AutoGoalInfo.Amount<DoHomeworkAction>("CompleteHomework5Times", 5, triggers: GoalTrigger.ActionCompleted),
            AutoGoalInfo.Distinct<TalkAction>("Ask5AdultsForStories", 5, a => a.Partner.Id.ToString(), a => a.Type == ActionType.AskToTellStory, GoalTrigger.ActionCompleted)
        ),
        new(
            AutoGoalInfo.Timed<StudyBookAction>("Study10Hours", TimeSpan.FromHours(10), triggers: GoalTrigger.ActionUpdate),
            AutoGoalInfo.Conditioned<Person>("BecomeBStudent", p => p.Jobs.FirstOrDefault(j => j.Type is StudentJobType)?.Level >= 3, GoalTrigger.PersonUpdate)
        ),
        new(
            AutoGoalInfo.Conditioned<Person>("BecomeAStudent", p => p.Jobs.FirstOrDefault(j => j.Type is StudentJobType)?.Level >= 4, GoalTrigger.PersonUpdate),
            AutoGoalInfo.Conditioned<Person>("Perfect2Skills", p => p.Skills.Values.Count(s => s.Level >= s.Type.GetMaxLevel(p.Age)) >= 2, GoalTrigger.PersonUpdate)
        )
    ) {
        AllowedAges = AgeGroup.Child
    });

    /// <summary>
    /// The first amount goal takes any Action and filters it by type, so both Clean and CleanDish
    /// actions add to the same count of five.
    /// </summary>
    public static readonly LifeGoal HouseholdHero = Register(new(nameof(HouseholdHero), PersonalityType.HouseholdHero,
        new(
            AutoGoalInfo.Amount<Action>("Clean5Objects", 5, a => a.Type == ActionType.Clean || a.Type == ActionType.CleanDish, GoalTrigger.ActionCompleted),
            AutoGoalInfo.Conditioned<Person>("CleaningLevel3", p => p.HasSkillLevel(SkillType.Cleaning, 3), GoalTrigger.PersonUpdate)
        ),
        new(
            AutoGoalInfo.Amount<RepairAction>("Repair3Objects", 3, triggers: GoalTrigger.ActionCompleted),
            AutoGoalInfo.Conditioned<Person>("RepairLevel5", p => p.HasSkillLevel(SkillType.Repair, 5), GoalTrigger.PersonUpdate)
        ),
        new(
            AutoGoalInfo.Conditioned<Person>("CleaningLevel5", p => p.HasSkillLevel(SkillType.Cleaning, 5), GoalTrigger.PersonUpdate),
            AutoGoalInfo.Conditioned<Person>("RepairLevel10", p => p.HasSkillLevel(SkillType.Repair, 10), GoalTrigger.PersonUpdate)
        )
    ) { 
        AllowedAges = AgeGroup.Adult
    });

    /// <summary>
    /// Earn500ThroughTournaments is an Amount goal with a target of 500 that only counts
    /// JoinTournamentAction sources, and it is fed by EarnMoney triggers rather than by action
    /// completion.
    /// </summary>
    public static readonly LifeGoal ComputerAddict = Register(new(nameof(ComputerAddict), PersonalityType.ComputerAddict,
        new(
            AutoGoalInfo.Timed<PracticeProgrammingAction>("PracticeProgramming5Hours", TimeSpan.FromHours(5), triggers: GoalTrigger.ActionUpdate),
            AutoGoalInfo.Amount<WatchWalkthroughsAction>("Watch5Walkthroughs", 5, triggers: GoalTrigger.ActionCompleted)
        ),
        new(
            AutoGoalInfo.Amount<ModGameAction>("Finish3Mods", 3, triggers: GoalTrigger.ActionCompleted),
            AutoGoalInfo.Amount<JoinTournamentAction>("Earn500ThroughTournaments", 500, triggers: GoalTrigger.EarnMoney)
        ),
        new(
            AutoGoalInfo.Conditioned<Person>("ProgrammingLevel10", p => p.HasSkillLevel(SkillType.Programming, 10), GoalTrigger.PersonUpdate),
            AutoGoalInfo.Conditioned<Person>("GamingLevel10", p => p.HasSkillLevel(SkillType.Gaming, 10), GoalTrigger.PersonUpdate)
        )
    ) {
        AllowedAges = AgeGroup.Adult
    });

    /// <summary>
    /// Know5PeoplesPersonalities counts a relationship only when every personality type of the
    /// partner is known. A null partner makes the comparison false. CharismaLevel10 asks for the
    /// age's maximum charisma level instead of a fixed number.
    /// </summary>
    public static readonly LifeGoal FriendOfEveryone = Register(new(nameof(FriendOfEveryone), PersonalityType.FriendOfEveryone,
        new(
            AutoGoalInfo.Distinct<TalkAction>("TalkTo10People", 10, a => a.Partner.Id.ToString(), triggers: GoalTrigger.ActionCompleted),
            AutoGoalInfo.Amount<SocialAction>("Complete30Socials", 30, triggers: GoalTrigger.ActionCompleted)
        ),
        new(
            AutoGoalInfo.Conditioned<Person>("Have10Friends", p => p.Relationships.Count(r => r.Type >= RelationshipType.Friends) >= 10, GoalTrigger.PersonUpdate),
            AutoGoalInfo.Conditioned<Person>("Know5PeoplesPersonalities", p => p.Relationships.Count(r => r.KnownPersonalityTypes.Count >= r.Partner?.PersonalityTypes.Count) >= 5, GoalTrigger.PersonUpdate)
        ),
        new(
            AutoGoalInfo.Conditioned<Person>("CharismaLevel10", p => p.HasSkillLevel(SkillType.Charisma, SkillType.Charisma.GetMaxLevel(p.Age)), GoalTrigger.PersonUpdate),
            AutoGoalInfo.Conditioned<Person>("Have15GoodFriends", p => p.Relationships.Count(r => r.Type >= RelationshipType.GoodFriends) >= 15, GoalTrigger.PersonUpdate)
        )
    ));

    /// <summary>
    /// Amount&lt;object&gt; accepts any earning source. When HomeLot is null, Count and Sum become
    /// null and the &gt;= comparison is false, so a person without a home lot cannot complete those
    /// goals. For example, ten furniture pieces priced at 1000 or more satisfy
    /// Have10ExpensiveItems.
    /// </summary>
    public static readonly LifeGoal Millionaire = Register(new(nameof(Millionaire), PersonalityType.Millionaire,
        new(
            AutoGoalInfo.Amount<object>("Earn3000TinyBucks", 3000, triggers: GoalTrigger.EarnMoney),
            AutoGoalInfo.Conditioned<Person>("Have25000TinyBucks", p => p.Money >= 25000, GoalTrigger.PersonUpdate)
        ),
        new(
            AutoGoalInfo.Conditioned<Person>("Have10ExpensiveItems", p => p.HomeLot?.GetObjects<Furniture>().Count(f => f.GetPrice() >= 1000) >= 10, GoalTrigger.PersonUpdate),
            AutoGoalInfo.Conditioned<Person>("Have300000TinyBucks", p => p.Money >= 300000, GoalTrigger.PersonUpdate)
        ),
        new(
            AutoGoalInfo.Conditioned<Person>("HaveVeryExpensiveLot", p => p.HomeLot?.GetObjects<Furniture>().Sum(f => f.GetPrice()) >= 200000, GoalTrigger.PersonUpdate),
            AutoGoalInfo.Conditioned<Person>("Have1000000TinyBucks", p => p.Money >= 1000000, GoalTrigger.PersonUpdate)
        )
    ) {
        AllowedAges = AgeGroup.Adult
    });

    /// <summary>
    /// CreatePaintingAtPark checks the painting's lot when it is created. Finish3PaintingsCreative
    /// checks the creator's emotion at that moment. A null lot or creator fails the check instead
    /// of throwing.
    /// </summary>
    public static readonly LifeGoal PerfectPainter = Register(new(nameof(PerfectPainter), PersonalityType.PerfectPainter,
        new(
            AutoGoalInfo.Amount<Painting>("Create5Paintings", 5, triggers: GoalTrigger.FurnitureCreated),
            AutoGoalInfo.Conditioned<Painting>("CreatePaintingAtPark", p => p.CurrentLot?.Type == LotType.Park, GoalTrigger.FurnitureCreated)
        ),
        new(
            AutoGoalInfo.Amount<Painting>("Earn1000FromPaintings", 1000, triggers: GoalTrigger.EarnMoney),
            AutoGoalInfo.Amount<Painting>("Finish3PaintingsCreative", 3, p => p.Creator?.Emotion == EmotionType.Creative, GoalTrigger.FurnitureCreated)
        ),
        new(
            AutoGoalInfo.Conditioned<Person>("PaintingLevel10", p => p.HasSkillLevel(SkillType.Painting, 10), GoalTrigger.PersonUpdate),
            AutoGoalInfo.Amount<Painting>("Create5MasterpiecePaintings", 5, p => p.Quality >= Quality.Masterpiece, GoalTrigger.FurnitureCreated)
        )
    ) {
        AllowedAges = AgeGroup.Adult
    });

    /// <summary>
    /// Tell15Stories matches the unanchored pattern Tell, then any word characters, then Story,
    /// anywhere in the social type's name without category. So a name such as TellScaryStory
    /// counts, and a plain TellStory counts too, because \w* allows zero characters.
    /// </summary>
    public static readonly LifeGoal CreativeChild = Register(new(nameof(CreativeChild), PersonalityType.CreativeChild,
        new(
            AutoGoalInfo.Timed<PlayWithToyAction>("PlayWithToys2Hours", TimeSpan.FromHours(2), triggers: GoalTrigger.ActionUpdate),
            AutoGoalInfo.Amount<CookChildFoodAction>("Cook5ChildMeals", 3, triggers: GoalTrigger.ActionCompleted)
        ),
        new(
            AutoGoalInfo.Amount<SocialAction>("Tell15Stories", 15, s => Regex.IsMatch(s.Type.Settings.NameWithoutCategory, "Tell\\w*Story"), GoalTrigger.ActionCompleted),
            AutoGoalInfo.Amount<ReadAction>("Read10Times", 10, triggers: GoalTrigger.ActionCompleted)
        ),
        new(
            AutoGoalInfo.Timed<ColoringBookAction>("Color5Hours", TimeSpan.FromHours(5), triggers: GoalTrigger.ActionUpdate),
            AutoGoalInfo.Conditioned<Person>("PaintingLevel3", p => p.HasSkillLevel(SkillType.Painting, 3), GoalTrigger.PersonUpdate)
        )
    ) {
        AllowedAges = AgeGroup.Child
    });

    /// <summary>
    /// A woodwork is any furniture whose type is the output of some WoodworkingRecipe. The sitting
    /// goals run when an action ends and inspect the chair objects involved in it.
    /// CreateEveryWoodwork needs one item per recipe output, compared by settings name.
    /// </summary>
    public static readonly LifeGoal CapableCarpenter = Register(new(nameof(CapableCarpenter), PersonalityType.CapableCarpenter,
        new(
            AutoGoalInfo.Amount<Furniture>("Create5Woodworks", 5, f => WoodworkingRecipe.Recipes.Values.Any(r => r.Output == f.Type), GoalTrigger.FurnitureCreated),
            AutoGoalInfo.Conditioned<Action>("SitOnCraftedFurniture", a => a.Info.GetInvolvedObjects<Furniture>(ObjectCategory.Chair, true, true).Any(c => c.CreatorId != Guid.Empty), GoalTrigger.ActionEnded)
        ),
        new(
            AutoGoalInfo.Amount<Furniture>("Create10GreatWoodworks", 10, f => WoodworkingRecipe.Recipes.Values.Any(r => r.Output == f.Type) && f.Quality >= Quality.Great, GoalTrigger.FurnitureCreated),
            AutoGoalInfo.Conditioned<Action>("SitOnAmazingCraftedFurniture", a => a.Info.GetInvolvedObjects<Furniture>(ObjectCategory.Chair, true, true).Any(c => c.Quality >= Quality.Perfect), GoalTrigger.ActionEnded)
        ),
        new(
            AutoGoalInfo.Conditioned<Person>("WoodworkingLevel10", p => p.HasSkillLevel(SkillType.Woodworking, 10), GoalTrigger.PersonUpdate),
            AutoGoalInfo.Distinct<Furniture>("CreateEveryWoodwork", WoodworkingRecipe.Recipes.Values.Select(r => r.Output.Settings.Name), f => f.Type.Settings.Name, triggers: GoalTrigger.FurnitureCreated)
        )
    ) {
        AllowedAges = AgeGroup.Adult
    });

    /// <summary>
    /// BeAtGym10Hours is a timed goal on the person itself, driven by person updates and filtered
    /// by the current lot being a gym. The last stage only counts workout time spent while the
    /// person is energetic.
    /// </summary>
    public static readonly LifeGoal GymRat = Register(new(nameof(GymRat), PersonalityType.GymRat,
        new(
            AutoGoalInfo.Conditioned<Person>("FitnessLevel3", p => p.HasSkillLevel(SkillType.Fitness, 3), GoalTrigger.PersonUpdate),
            AutoGoalInfo.Timed<WorkoutAction>("WorkOut5Hours", TimeSpan.FromHours(5), triggers: GoalTrigger.ActionUpdate)
        ),
        new(
            AutoGoalInfo.Timed<Person>("BeAtGym10Hours", TimeSpan.FromHours(10), p => p.CurrentLot?.Type == LotType.Gym, GoalTrigger.PersonUpdate),
            AutoGoalInfo.Amount<MixProteinShakeAction>("Create5ProteinShakes", 5, triggers: GoalTrigger.ActionCompleted)
        ),
        new(
            AutoGoalInfo.Timed<WorkoutAction>("WorkOut1HourWhileEnergetic", TimeSpan.FromHours(1), a => a.Person.Emotion == EmotionType.Energetic, GoalTrigger.ActionUpdate),
            AutoGoalInfo.Conditioned<Person>("FitnessLevel10", p => p.HasSkillLevel(SkillType.Fitness, 10), GoalTrigger.PersonUpdate)
        )
    ) {
        AllowedAges = AgeGroup.Adult
    });

    /// <summary>
    /// Book projects are identified by the literal type string "Book". SellToPublisher only counts
    /// a completed publish action when the person lacks the FailedPublishing modifier.
    /// EarnRoyalties10Books is rechecked on each EarnMoney trigger and counts book projects with
    /// positive daily pay.
    /// </summary>
    public static readonly LifeGoal Writer = Register(new(nameof(Writer), PersonalityType.Writer,
        new(
            AutoGoalInfo.Timed<Action>("PracticeWriting5Hours", TimeSpan.FromHours(5), a => a.Type == ActionType.PracticeWriting, GoalTrigger.ActionUpdate),
            AutoGoalInfo.Amount<Project>("Complete3Books", 3, p => p.Type == "Book", GoalTrigger.ProjectCompleted)
        ),
        new(
            AutoGoalInfo.Conditioned<Action>("SellToPublisher", a => a.Type == ActionType.HaveBookPublished && !a.Person.HasEmotionModifier(EmotionModifier.FailedPublishing), GoalTrigger.ActionCompleted),
            AutoGoalInfo.Amount<Project>("Earn500Royalties", 500, p => p.Type == "Book", GoalTrigger.EarnMoney)
        ),
        new(
            AutoGoalInfo.Conditioned<Project>("EarnRoyalties10Books", p => p.Person.Projects.Count(pr => pr.Type == "Book" && pr.DailyPay > 0) >= 10, GoalTrigger.EarnMoney),
            AutoGoalInfo.Conditioned<Person>("WritingLevel10", p => p.HasSkillLevel(SkillType.Writing, 10), GoalTrigger.PersonUpdate)
        )
    ) {
        AllowedAges = AgeGroup.Adult
    });

    /// Stores the life goal state of a <see cref="Person"/>.
    [DataContract]
    public class Instance {

        /// <summary>
        /// Goal, CurrentGoals and StageIndex are the serialized state. Person is not serialized and
        /// is set again in Validate.
        /// </summary>
        [DataMember]
        public readonly LifeGoal Goal;
        [DataMember]
        public GoalSet CurrentGoals { get; private set; }
        [DataMember]
        public int StageIndex { get; private set; }
        /// <summary>
        /// Assigned by the constructor and reassigned by Validate, which is how a deserialized
        /// instance gets its owner back.
        /// </summary>
        public Person Person { get; private set; }
        /// The current stage of the instance. Can be null.
        public GoalSetInfo Stage => this.StageIndex >= this.Goal.Stages.Length ? null : this.Goal.Stages[this.StageIndex];
        /// Gets if the instance has completed the goal.
        public bool Completed => this.Stage == null;

        /// <summary>
        /// A new instance always starts on a real stage. The index is clamped into range, so for a
        /// three-stage goal, stage 5 becomes 2 and stage -1 becomes 0.
        /// </summary>
        public Instance(Person person, LifeGoal goal, int stage = 0) {
            this.Goal = goal;
            this.Person = person;
            if (goal != null) {
                // Math.Clamp throws when the minimum exceeds the maximum, so a goal must have at
                // least one stage.
                this.StageIndex = Math.Clamp(stage, 0, goal.Stages.Length - 1);
                // Builds the live goal set for the stage. Advance rebuilds it on each stage
                // change, so progress is never carried over from an earlier stage.
                this.CurrentGoals = this.Stage.Construct();
            }
        }

        /// Updates the instance, skipping to new stages when completed.
        public void Update() {
            // This guard is needed because, once the goal is completed, CurrentGoals still holds
            // the final stage's completed set. Without it, each later update would call Advance
            // again and re-run the completion branch.
            if (this.Completed) return;
            // Advance is called at most once per update. If a newly built stage set is already
            // complete, it advances on the next update.
            if (this.CurrentGoals.IsCompleted())
                this.Advance();
        }

        /// Advances to the next stage, notifying the person if they are the current household.
        public void Advance() {
            // Incrementing past the last stage makes Stage null, which is what Completed checks.
            // For example, with three stages, index 2 becomes 3 and the goal counts as completed.
            this.StageIndex++;
            if (!this.Completed) {
                // The new stage's set is built before OnAdvanced fires, so listeners see the fresh
                // goals.
                this.CurrentGoals = this.Stage.Construct();
                if (this.Person.IsCurrentHousehold)
                    Notifications.Add(this.Person, Localization.Get(LnCategory.Ui, "LifeGoalAdvanced", this.Person.FullName, Localization.Get(LnCategory.Goals, this.Goal.Name)), NotifType.VeryPositive);
            } else {
                // The reward personality is what IsCompleted checks, so after this the goal counts
                // as completed for the person even without an instance.
                this.Person.PersonalityTypes.Add(this.Goal.RewardPersonality);
                // This clears the reference the person holds, while this instance keeps its
                // completed state and Person for the events that follow.
                this.Person.LifeGoal = null;
                if (this.Person.IsCurrentHousehold)
                    Notifications.Add(this.Person, Localization.Get(LnCategory.Ui, "LifeGoalCompleted", this.Person.FullName, Localization.Get(LnCategory.Goals, this.Goal.Name), Localization.Get(LnCategory.Personalities, this.Goal.RewardPersonality.Name)), NotifType.VeryPositive);
                // OnCompleted fires before OnAdvanced, so on the final stage both events fire, in
                // that order.
                LifeGoal.OnCompleted?.Invoke(this);
            }

            // This runs for both branches, including completion. A listener can tell them apart
            // through Completed.
            LifeGoal.OnAdvanced?.Invoke(this);
        }
        
        /// Validates the goal according to the current stage.
        public bool Validate(Person person) {
            // The owner is restored first, because Person is not a data member and later Update
            // and Advance calls dereference it.
            this.Person = person;
            // A null goal is invalid, and the check short-circuits before touching Stage. A
            // completed instance is valid without any goal set. Otherwise the current set is
            // checked against the info of the stage at the saved index.
            return this.Goal != null && (this.Completed || this.CurrentGoals.Validate(this.Stage));
        }
    }
}
