using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using DynamicEnums;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Animations;
using MLEM.Data;
using MLEM.Extensions;
using Newtonsoft.Json;
using TinyLife.Actions;
using TinyLife.Emotions;
using TinyLife.Mods;
using TinyLife.Utilities;
using TinyLife.World;
using TinyLife.Goals;
using TinyLife.Skills;
using MLEM.Misc;
using MLEM.Ui;
using MLEM.Ui.Elements;
using Newtonsoft.Json.Linq;
using Action = TinyLife.Actions.Action;

// ReSharper disable HeuristicUnreachableCode, ConstantConditionalAccessQualifier, ConstantNullCoalescingCondition

namespace TinyLife.Objects;

/// <summary>
/// A person on a <see cref="Map"/>. Can be controlled by an AI or manually
/// </summary>
public partial class Person : MapObject, IUpdatingObject
{
    /// <summary>
    /// The base size of every person's outfit and flesh textures
    /// </summary>
    public static Point DrawSize => TextureHandler.ClothesTextures[(AgeGroup.Adult, ClothesLayer.Body)][Point.Zero].Size;

    /// <summary>
    /// The default walk speed. Walk speed can be modified using passive actions
    /// </summary>
    public const float DefaultWalkSpeed = 0.05f;

    /// <summary>
    /// All age groups
    /// </summary>
    public static readonly AgeGroup[] AgeGroups = EnumHelper.GetValues<AgeGroup>();

    /// <summary>
    /// The texture pivot offsets for each age group
    /// </summary>
    internal static readonly Dictionary<AgeGroup, Vector2[]> TexturePivots = new();

    /// <summary>
    /// A shared Random object used anywhere people need random values (i.e. phone colors)
    /// </summary>
    internal static readonly Random Random = new();

    private static readonly Dictionary<AgeGroup, Vector2[]> HoldingOffsets = new();

    static Person()
    {
        // Holding offsets and texture pivots are loaded once per age group from content JSON, so
        // every age group needs both files or the static constructor fails.
        foreach (AgeGroup group in AgeGroups)
        {
            int[][] holding = GameImpl.Instance.Content.LoadJson<int[][]>($"Textures/Person/{group}/Holding");
            // Each JSON entry is an [x, y] pair; for example [3, 5] becomes Vector2(3, 5).
            HoldingOffsets.Add(group, holding.Select(e => new Vector2(e[0], e[1])).ToArray());
            int[][] pivots = GameImpl.Instance.Content.LoadJson<int[][]>($"Textures/Person/{group}/Pivots");
            TexturePivots.Add(group, pivots.Select(e => new Vector2(e[0], e[1])).ToArray());
        }
    }

    /// <summary>
    /// The first name of this person
    /// </summary>
    [DataMember]
    public string FirstName;

    /// <summary>
    /// The last name of this person
    /// </summary>
    [DataMember]
    public string LastName;

    /// <summary>
    /// The preferred pronouns of this person
    /// </summary>
    [DataMember]
    public string Pronouns;

    /// <summary>
    /// The voice style of this person
    /// </summary>
    [DataMember]
    public VoiceStyle VoiceStyle;

    /// <summary>
    /// The voice pitch of this person
    /// </summary>
    [DataMember]
    public float VoicePitch;

    /// <summary>
    /// Sound lists are keyed by both voice style and speak style, so each pairing has its own set
    /// of clips.
    /// </summary>
    public static readonly Dictionary<(VoiceStyle, SpeakStyle), List<SoundEffect>> SpeakSounds = new();
    public static readonly SpeakStyle[] SpeakStyles = EnumHelper.GetValues<SpeakStyle>();
    public static readonly VoiceStyle[] VoiceStyles = EnumHelper.GetValues<VoiceStyle>();

    /// <summary>
    /// Whether this person was invited in by another household member
    /// </summary>
    [DataMember(EmitDefaultValue = false)]
    public bool WasInvitedIn;

    // The last bed this person has slept in
    [DataMember(EmitDefaultValue = false)]
    public Guid LastBedSleptIn;

    /// <summary>
    /// Null when this person is not employed at a lot; IsRegularVisitor relies on that.
    /// </summary>
    [DataMember(EmitDefaultValue = false)]
    public LotEmployment.Instance LotEmployment;

    [DataMember]
    public string Description;

    /// <summary>
    /// Whether this person is dead
    /// </summary>
    [DataMember]
    public bool IsDead;

    /// <summary>
    /// Days spent in the current age group, separate from DaysLived, which counts across all ages.
    /// </summary>
    [DataMember]
    public int CurrentAgeDays;
    [DataMember]
    public int DaysLived;

    [DataMember]
    public Pose CurrentPose;
    /// <summary>
    /// The AI is created in the constructor and is never replaced afterwards.
    /// </summary>
    private readonly PersonAi ai;

    public Direction2? HeldObjectRotation;
    public Color? Tint;

    [DataMember(EmitDefaultValue = false)]
    public bool DiaperDirty;

    [DataMember]
    public PregnancyAbility PregnancyAbility;
    [DataMember(EmitDefaultValue = false)]
    public bool IsInLabor;

    [DataMember(EmitDefaultValue = false)]
    private bool heldObjectFake;

    /// <summary>
    /// Set to make the next Portrait access redraw the render target.
    /// </summary>
    private bool portraitDirty;
    private bool emotionDirty;
    /// <summary>
    /// An empty Guid means no lot has been visited, and LastVisitedLot then returns null.
    /// </summary>
    [DataMember(EmitDefaultValue = false)]
    private Guid lastVisitedLotId;
    private EmotionType emotionCache;
    private int? emotionAmountCache;
    private TimeSpan roomCheckTimer;
    private TimeSpan emotionCheckTimer;

    /// <summary>
    /// Running actions come first, then queued actions in queue order.
    /// </summary>
    public IEnumerable<Action> AllActions => this.CurrentActions.Concat(this.ActionQueue.Select(a => a.Action));

    /// <summary>
    /// This person's full name in "firstname lastname" format. Order changes if <see cref="Localization.DisplayLastNameFirst"/> is true
    /// </summary>
    public string FullName => Localization.DisplayLastNameFirst ? $"{this.LastName} {this.FirstName}" : $"{this.FirstName} {this.LastName}";
    /// <summary>
    /// This person's full name with their pronouns
    /// </summary>
    public string FullNamePronouns => string.IsNullOrWhiteSpace(Pronouns) || !Localization.HasGenderedPronouns ? FullName : Options.Instance.PronounsInFront ? $"<i>{Pronouns}</i> {FullName}" : $"{FullName} ({Pronouns})";

    /// <summary>
    /// The direction this person is facing
    /// </summary>
    public Direction2 Rotation
    {
        get => this.rotation;
        set
        {
            // Only the four straight directions are allowed, because a person is drawn facing one
            // of the four axis directions and None or a diagonal cannot be shown.
            if (value == Direction2.None || value.IsDiagonal())
                throw new ArgumentException($"Cannot set a person's rotation to {value}");
            this.rotation = value;
        }
    }

    /// <summary>
    /// This person's household in the current map's neighborhood, if any
    /// </summary>
    public Household Household => Map.Neighborhood.Values
                                     .Select(m => m.GetHousehold(this))
                                     .FirstOrDefault(h => h != null);

    /// <summary>
    /// The emote this person is currently displaying
    /// </summary>
    public Emote CurrentEmote { get; protected set; }
    /// <summary>
    /// The current speak style of this person
    /// </summary>
    public SpeakStyle? CurrentSpeakStyle { get; protected set; }

    /// <summary>
    /// The last visited lot in this person's relevant map's neighborhood
    /// </summary>
    public Lot LastVisitedLot => this.lastVisitedLotId == Guid.Empty ? null : Map.Neighborhood.Values.Select(m => m.GetLot(this.lastVisitedLotId)).FirstOrDefault(l => l != null);

    /// <summary>
    /// The cooldown of how long this person should stay at their last visited lot
    /// </summary>
    [DataMember(EmitDefaultValue = false)] public TimeSpan LotVisitCooldown { get; protected set; }

    /// <summary>
    /// Deprecated! Use <see cref="Jobs"/> instead.
    /// <para/>
    /// The job this person currently has
    /// </summary>
    [DataMember(EmitDefaultValue = false)]
    [Obsolete("Use the new Jobs collection instead")]
    public Job Job { get; protected set; }

    /// <summary>
    /// The current emotion of this person
    /// </summary>
    public EmotionType Emotion
    {
        get
        {
            // The emotion is recalculated lazily, either when something marked it dirty or when it
            // was never computed.
            if (this.emotionDirty || this.emotionCache == null)
                this.RecalculateEmotion();
            return this.emotionCache;
        }
    }

    /// <summary>
    /// The emotion amount of this person
    /// </summary>
    public int EmotionAmount
    {
        get
        {
            // EmotionAmount shares the cache and dirty flag with Emotion, so one recalculation
            // fills both values.
            if (this.emotionDirty || this.emotionAmountCache == null)
                this.RecalculateEmotion();
            // The fallback to zero covers the case where the recalculation leaves no amount set.
            return this.emotionAmountCache ?? 0;
        }
    }

    /// <summary>
    /// The decorative rating of the room this person was last in
    /// </summary>
    public int CurrentRoomDecorativeRating { get; private set; }

    /// <summary>
    /// Whether this person is currently moving
    /// </summary>
    public bool IsMoving { get; protected set; }

    /// <summary>
    /// The outfit index of this person
    /// </summary>
    [DataMember] public int CurrentOutfitIndex { get; private set; }
    /// <summary>
    /// The outfit this person is currently wearing
    /// </summary>
    public Outfit CurrentOutfit => this.Outfits[this.CurrentOutfitIndex];

    /// <summary>
    /// Whether this person is living in the current <see cref="Household"/>
    /// </summary>
    public bool IsCurrentHousehold => this.Household is { IsCurrent: true };

    /// <summary>
    /// How long this person lives
    /// </summary>
    public LifeSpan LifeSpan => this.IsCurrentHousehold ? PerSaveOptions.Instance.PlayedLifespan : PerSaveOptions.Instance.OtherLifespan;

    /// <summary>
    /// The <see cref="Lot"/> this person lives on
    /// </summary>
    public Lot HomeLot => this.Household?.Lot;

    /// <summary>
    /// This person's money, gets it from their <see cref="Household"/>. If people don't live in a household, it's <see cref="float.MaxValue"/>
    /// </summary>
    public float Money
    {
        // People without a household report float.MaxValue as their money, so any price check
        // against them passes.
        get => this.Household?.Money ?? float.MaxValue;
        set
        {
            // Writing money when there is no household is silently ignored, which keeps the read
            // value at float.MaxValue.
            if (this.Household != null)
                this.Household.Money = value;
        }
    }

    /// <summary>
    /// Whether this person has no household and works at no lot
    /// </summary>
    public bool IsRegularVisitor => this.Household == null && this.LotEmployment == null && !this.IsDead;

    [DataMember]
    private Direction2 rotation = Direction2.Down;

    [DataMember]
    private AgeGroup age = AgeGroup.Adult;

    /// <summary>
    /// The Age (group) of this person
    /// </summary>
    public AgeGroup Age
    {
        get => this.age;
        set
        {
            // Setting the same age again returns early, so OnAgeChanged only runs for a real
            // change and always receives the previous group.
            if (this.age == value)
                return;
            AgeGroup old = this.age;
            this.age = value;
            OnAgeChanged(old);
        }
    }

    [DataMember]
    private LifeGoal.Instance lifeGoal;

    /// <summary>
    /// The <see cref="LifeGoal"/> this person currently has
    /// </summary>
    public LifeGoal.Instance LifeGoal
    {
        get => this.lifeGoal;
        set
        {
            // Setting the same instance again neither raises OnLifeGoalChanged nor changes
            // anything.
            if (this.lifeGoal == value)
                return;
            this.lifeGoal = value;
            OnLifeGoalChanged?.Invoke(this.lifeGoal);
        }
    }

    /// <summary>
    /// Whether this person was randomly generated and not from a mod or old save data
    /// </summary>
    [DataMember(EmitDefaultValue = false)]
    public bool RandomlyGenerated { get; protected set; }

    /// <summary>
    /// [Read-only] Gets the furniture and bench visually occupied by this person, as well as if the person is sitting on the bench
    /// </summary>
    public (Furniture furniture, ActionSpot spot, bool sitting) VisuallyOccupiedSpot
    {
        get
        {
            Furniture furn = this.Map.GetObject<Furniture>(this.visuallyOccupiedSpot.FurnitureId);
            // When the furniture id no longer resolves on this map (for example an empty Guid or
            // removed furniture), the whole tuple is default, with a null furniture and spot.
            return furn == null ? default : (furn, furn.Type.Settings.ActionSpots[this.visuallyOccupiedSpot.BenchIndex], this.visuallyOccupiedSpot.IsSitting);
        }
    }

    /// <summary>
    /// Gets every furniture currently "partially occupied" by this person. Mostly going to be beds, except cribs, which take up both the wall and bed
    /// </summary>
    public IEnumerable<(Furniture furniture, ActionSpot spot, bool sitting)> OccupiedFurniture => this.occupiedFurniture.Select(kv =>
    {
        // Entries whose furniture cannot be found come out as a default tuple rather than being
        // skipped, so callers must check for a null furniture.
        Furniture furn = this.Map.GetObject<Furniture>(kv.FurnitureId);
        return furn == null ? default : (furn, furn.Type.Settings.ActionSpots[kv.BenchIndex], kv.IsSitting);
    });
    
    /// <summary>
    /// Holds furniture id, action spot index and sitting flag; the index must stay valid for that
    /// furniture type's action spots.
    /// </summary>
    [DataMember]
    private readonly List<(Guid FurnitureId, int BenchIndex, bool IsSitting)> occupiedFurniture = new();

    /// <summary>
    /// A default value with an empty id makes VisuallyOccupiedSpot resolve to no furniture.
    /// </summary>
    [DataMember(EmitDefaultValue = false)] private (Guid FurnitureId, int BenchIndex, bool IsSitting) visuallyOccupiedSpot;

    /// <summary>
    /// Null means the person is drawn at their real Position.
    /// </summary>
    [DataMember(EmitDefaultValue = false)]
    private Vector2? visualPosition;

    /// <summary>
    /// The position with which this person is visually drawn. Should be used if this person is sleeping, etc.
    /// </summary>
    public Vector2 VisualPosition { get => this.visualPosition ?? this.Position; set => this.visualPosition = value; }

    private SpriteAnimationGroup shadowAnimation;
    private readonly Dictionary<ClothesLayer, SpriteAnimationGroup> animations = new();

    private TimeSpan emoteTime;
    private bool emoteThought;
    private TimeSpan speakTime;
    private SoundEffectInstance speakSound;
    private readonly List<SoundEffect> lastSpeakSounds = new();
    /// <summary>
    /// Maps an action type to a time span so failed actions can be tracked for a while.
    /// </summary>
    private readonly Dictionary<ActionType, TimeSpan> recentlyFailedActions = new();
    private RenderTarget2D portrait;

    /// <summary>
    /// Whether this person's held object is animated
    /// </summary>
    public bool AnimateHeldObject = true;
    /// <summary>
    /// The speed of this person's animations
    /// </summary>
    public float AnimationSpeed = 1;

    /// <summary>
    /// A portrait texture of this person, in <see cref="Age"/> size. Used for memories, goals, etc.
    /// </summary>
    public RenderTarget2D Portrait
    {
        get
        {
            SpriteBatch sb = GameImpl.Instance.PortraitBatch;
            if (this.portrait == null)
            {
                // The portrait target is only half the draw height, so only the upper half of the
                // person (head and shoulders) is captured.
                this.portrait = new RenderTarget2D(sb.GraphicsDevice, DrawSize.X, DrawSize.Y / 2);
                this.portraitDirty = true;
            }

            if (this.portraitDirty)
            {
                // The flag is cleared before drawing so the portrait is rendered at most once per
                // invalidation, even when it is requested many times.
                this.portraitDirty = false;
                // Babies are drawn shifted up by 3 of 32 texture rows so their smaller sprite sits
                // in the visible top half of the portrait render target.
                float shift = (this.Age == AgeGroup.Baby ? -3 : 0) / 32f * DrawSize.Y;
                // The render target is set only for this block, so drawing afterwards returns to
                // the previous target.
                using (sb.GraphicsDevice.WithRenderTarget(this.portrait))
                {
                    // Clearing to transparent keeps the previous portrait from showing through
                    // wherever the new drawing leaves pixels untouched.
                    sb.GraphicsDevice.Clear(Color.Transparent);
                    // Point clamp sampling keeps the pixel art sharp instead of blurring it when
                    // the sprite is scaled.
                    sb.Begin(SpriteSortMode.Deferred, null, SamplerState.PointClamp);
                    this.DrawUi(sb, new Vector2(0, shift), 1, Direction2.Right);
                    sb.End();
                }
            }

            return this.portrait;
        }
    }

    /// <summary>
    /// Counts down while pregnant; zero together with no labor means not pregnant.
    /// </summary>
    [DataMember(EmitDefaultValue = false)] public float PregnancyHoursRemaining { get; private set; }
    [DataMember(EmitDefaultValue = false)] public Guid PregnancyPartner { get; private set; }
    /// <summary>
    /// Labor counts as still pregnant even after the remaining hours reach zero.
    /// </summary>
    public bool IsPregnant => this.PregnancyHoursRemaining > 0 || this.IsInLabor;
    /// <summary>
    /// Babies and pregnant people cannot die; this relies on AgeGroup ordering with Baby as the
    /// youngest group that is excluded.
    /// </summary>
    public bool IsAllowedToDie => !this.IsPregnant && this.Age > AgeGroup.Baby;

    /// <summary>
    /// Saved as an id rather than a reference so the held object can be resolved again after
    /// loading.
    /// </summary>
    [DataMember(EmitDefaultValue = false)]
    internal Guid HeldObjectId { get; private set; }

    /// <summary>
    /// A latest-first list of actions this person recently did
    /// </summary>
    public IEnumerable<(ActionType Type, Memory Memory)> RecentActions => GetMemories(this).OrderBy(kv => kv.Item2.TimeSinceOccured);

    /// <summary>
    /// The update mode of this person. People in the current household are always updated
    /// </summary>
    public IUpdatingObject.UpdateMode CurrentMode
    {
        get
        {
            // The current household always gets major updates no matter where its members are.
            if (this.IsCurrentHousehold)
                return IUpdatingObject.UpdateMode.AlwaysMajor;
            // People who are fully out of town only get minor updates, because they are not on the
            // map to be seen.
            if (this.CurrentActions.Any(a => a is OutOfTownAction && a.FullyInProgress))
                return IUpdatingObject.UpdateMode.Minor;
            return IUpdatingObject.UpdateMode.MajorIfActive;
        }
    }

    /// <summary>
    /// Not serialized; memories that need per-frame updates are tracked here at runtime.
    /// </summary>
    internal readonly List<Memory> UpdatingMemories = new();

    /// <summary>
    /// The list of actions this person is currently performing
    /// </summary>
    [DataMember] public readonly List<Action> CurrentActions = new();
    /// <summary>
    /// This person's action queue. It's basically what action to perform next.
    /// <para/>
    /// An item's boolean flag indicates if the item was forcefully injected at the front (<see cref="Action.ForceStart"/>). It's good practice to not inject at the front if there already is such a queue item
    /// </summary>
    [DataMember] public readonly List<(Action Action, bool Forced)> ActionQueue = new();
    /// <summary>
    /// The needs this person has
    /// </summary>
    [DataMember]
    public readonly Dictionary<string, Need> Needs = new();
    /// <summary>
    /// The skills this person has
    /// </summary>
    [DataMember]
    public readonly Dictionary<string, Skill> Skills = new();
    /// <summary>
    /// All existing relationships this person has
    /// </summary>
    [DataMember]
    public readonly List<Relationship> Relationships = new();
    /// <summary>
    /// The inventory of outfits this person has
    /// </summary>
    [DataMember]
    [JsonConverter(typeof(OutfitsConverter))]
    public readonly List<Outfit> Outfits = new();
    /// <summary>
    /// This person's worn layers. Any clothing items with any of these layers will be removed.
    /// </summary>
    [DataMember]
    public ClothesLayer WornLayers = (ClothesLayer)~0;

    ///  <summary>
    /// The personality types this person has, they partly influence their <see cref="Emotion"/>
    /// </summary>
    [DataMember] public readonly HashSet<PersonalityType> PersonalityTypes = new();

    /// <summary>
    /// The emotion modifiers this person has, i.e. this person may be tired, which puts the emotion into a slightly different direction
    /// </summary>
    [DataMember] public readonly List<EmotionModifier.Instance> EmotionModifiers = new();

    /// <summary>
    /// The projects this person is currently committing to
    /// </summary>
    [DataMember] public readonly List<Project> Projects = new();

    /// <summary>
    /// The memories this person remembers. Dictionary key is "what this is about". It's usually random, but i.e. relationships use their target this person's ID. Can be anything, defaults to <c>"_generic"</c>.
    /// </summary>
    [DataMember] [JsonConverter(typeof(MemoriesConverter))] public readonly Dictionary<string, List<Memory>> Memories = new();

    /// <summary>
    /// The jobs this person has. The first of those jobs will be the "Main Job".
    /// </summary>
    [DataMember] public readonly List<Job> Jobs = new();

    /// <summary>
    /// The phone color scheme this person has
    /// </summary>
    [DataMember]
    public int[] PhoneColors = FurnitureType.MobilePhone.Settings.ColorSchemes.Select(s => Random.Next(s.Count)).ToArray();

    /// <summary>
    /// A dictionary of completed actions, counted by their completion type
    /// </summary>
    internal readonly Dictionary<CompletionType, int> CompletedActionsInfo = new();
    /// <summary>
    /// A dictionary of actions relating to low needs, counted by need type
    /// </summary>
    internal readonly Dictionary<NeedType, int> NeedLowActionsInfo = new();
    /// <summary>
    /// This person's ID history. Includes all IDs this person has ever had.
    /// </summary>
    [DataMember] internal readonly HashSet<Guid> IdHistory = new();

    #region Events

    /// <summary>
    /// Called when this person's actions changed, so when they start or complete an <see cref="Action"/>
    /// </summary>
    public event Action<Person> OnActionsChanged;
    /// <summary>
    /// Called when this person learns a new <see cref="Skill"/>, either when gaining <see cref="Skill.MasteryLevel"/> or when learning a new <see cref="TinyLife.Skills.SkillType"/> in general
    /// </summary>
    public event Action<Person> OnNewSkillLearned;
    /// <summary>
    /// Called every time this person's <see cref="Jobs"/> change, i.e. any <see cref="Job"/> changes, is removed or added
    /// </summary>
    public event Action<Person> OnJobChanged;
    /// <summary>
    /// Called when this person's emotion modifiers change
    /// </summary>
    public event EmotionModifiersChangedDelegate OnEmotionModifiersChanged;
    /// <summary>
    /// Called whenever this person's emotion changes
    /// </summary>
    public event Action<Person> OnEmotionChanged;
    /// <summary>
    /// Called when getting this person's overall efficiency modifier for i.e. a skill. Can also reduce deterioration of needs
    /// </summary>
    public event EfficiencyModifierDelegate OnGetEfficiencyModifier;
    /// <summary>
    /// Called when getting this person's bonus levels from their personality for a skill
    /// </summary>
    public event SkillBoostDelegate OnGetPersonalitySkillBoost;
    /// <summary>
    /// Called when getting this person's bonus levels from their emotion for a skill
    /// </summary>
    public event SkillBoostDelegate OnGetEmotionSkillBoost;
    /// <summary>
    /// Called when getting this person's walk speed, so not the actual <see cref="MapObject.Velocity"/> of the person this frame, but the total walking speed that is added in terms of forward/backward speed.
    /// </summary>
    public event WalkSpeedDelegate OnGetWalkSpeed;

    /// <summary>
    /// Called when this person's passive actions try to start to get the action's priority - normally is its <see cref="PassiveAction.DefaultPriority"/>, but this event can change it. Return null to prevent the passive action from being performed.
    /// </summary>
    public event PassiveActionPriorityDelegate OnGetPassiveActionPriority;

    /// <summary>
    /// Called whenever an action in this person's queue (including executed actions!) is initialized.
    /// </summary>
    public event Action<Action, EventPhase> OnActionInitialized;
    /// <summary>
    /// Called whenever a (series of) chained actions are completed by this person
    /// </summary>
    public event Action<Action, CompletionType, EventPhase> OnActionsCompleted;
    /// <summary>
    /// Called whenever an action is updated by this person
    /// </summary>
    public event ObjectUpdateDelegate<Action> OnActionUpdated;

    /// <summary>
    /// Called when this person's <see cref="CurrentOutfit"/> changes
    /// </summary>
    public event System.Action OnOutfitChanged;
    /// <summary>
    /// Called whenever a list of current goals this person has is requested, which is usually when UI is generated for this person
    /// </summary>
    public event Action<List<IGoalTriggerable>> OnGetCurrentGoals;
    /// <summary>
    /// Called whenever this person's <see cref="LifeGoal"/> changes
    /// </summary>
    public event Action<LifeGoal.Instance> OnLifeGoalChanged;

    /// <summary>
    /// Called whenever a need was restored, either passively or from everything
    /// </summary>
    public event RestoreNeedDelegate OnRestoreNeed;

    /// <summary>
    /// Called whenever a relationship related change to friendship occurs
    /// </summary>
    public event RelationshipChangeDelegate OnChangeFriendship;
    /// <summary>
    /// Called whenever a relationship related change to romance occurs
    /// </summary>
    public event RelationshipChangeDelegate OnChangeRomance;
    
    #endregion

    /// <summary>
    /// Creates a new person on the given map, at the given position and floor, and creates a new AI for them
    /// </summary>
    [JsonConstructor]
    protected Person(Map map, Vector2 position, float floor) : base(Guid.NewGuid(), map, position, floor) => this.ai = new(this);

    /// <summary>
    /// The portrait render target holds a graphics resource, so it is released when the person is
    /// finalized; it stays null if the portrait was never requested.
    /// </summary>
    ~Person() => this.portrait?.Dispose();

    public override ParentInfo ParentInfo
    {
        get
        {
            // Being held by another person takes priority over furniture and stairs as the parent.
            if (this.HoldingPerson != null)
                return new(this.HoldingPerson);
            
            (Furniture furn, ActionSpot spot, _) = this.VisuallyOccupiedSpot;
            // The furniture is used only when both it and its action spot resolved.
            if (furn != null && spot != null)
                return new(furn, spot);

            // A zero-size rectangle at this position finds the stairs the person stands on,
            // limited to the stairs on the person's floor rounded down.
            Stairs stairs = this.Map.GetStairs(new RectangleF(this.Position, Vector2.Zero))
                            .FirstOrDefault(s => s.Floor == this.Floor.Floor());
            // When there is no holder, furniture or stairs, a default ParentInfo is returned.
            return stairs != null ? new(stairs) : default;
        }
    }
}
