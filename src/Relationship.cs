/*
 * Relationship stores one person's view of another: a friend level clamped to plus or minus Max, a
 * romance level clamped to 0..Max, a dating flag, a genealogy, and the job and personality facts
 * the owner has learned, all serialized through DataContract members. The owning person is not a
 * data member; the constructor and Validate set it, and Partner, RomanceLevel, the reset logic and
 * every memory helper go through it. The other person is kept only as a Guid and resolved on
 * demand. The memory helpers filter the owner's memories, and optionally the partner's, down to
 * those involving the other side. The static CreatePanel and PopulateTooltip build UI from a
 * relationship and then raise events so extra content can be attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using MLEM.Data.Json;
using MLEM.Extensions;
using MLEM.Misc;
using MLEM.Textures;
using MLEM.Ui;
using MLEM.Ui.Elements;
using Newtonsoft.Json;
using TinyLife.Actions;
using TinyLife.Goals;
using TinyLife.Objects;
using TinyLife.Utilities;
using TinyLife.World;
using Group = MLEM.Ui.Elements.Group;
using Point = Microsoft.Xna.Framework.Point;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

namespace TinyLife;

[DataContract]
public class Relationship : JsonTypeSafeGenericDataHolder
{
    /// <summary>
    /// Bound for both levels, so FriendPercentage ranges from -1 to 1 and RomancePercentage from 0
    /// to 1 (or down to -1 for an aromantic owner, see RomanceLevel).
    /// </summary>
    public const float Max = 100000f;
    public const float PassiveFriendReduction = 0.01f;
    public const float PassiveRomanceReduction = 0.015f;

    [DataMember]
    public Guid OtherPerson { get; internal set; }

    /// <summary>
    /// Recomputed on every access by asking each map in the owner's neighborhood for OtherPerson
    /// and returning the first hit. It is null when the owner has no Map or no map holds that id,
    /// so repeated uses in one method repeat the search.
    /// </summary>
    public Person? Partner
    {
        get
        {
            if (this.person.Map != null)
            {
                foreach (Map map in this.person.Map.Neighborhood.Values)
                {
                    Person? person = map.GetObject<Person>(this.OtherPerson);
                    if (person != null)
                        return person;
                }
            }

            return null;
        }
    }

    [DataMember] public bool Dating;

    /// <summary>
    /// Raw stored value; writes through FriendLevel are clamped.
    /// </summary>
    [DataMember] private float friendLevel;

    /// <summary>
    /// Validate turns a true flag into a HadFirstKiss memory when no such memory exists yet.
    /// </summary>
    [Obsolete("Use the HadFirstKiss memory instead")] [DataMember]
    public bool HadFirstKiss;

    [DataMember] public string? KnownJobType;

    /// <summary>
    /// Ignored while the owner is aromantic, because RomanceLevel then reads and writes the friend
    /// level instead.
    /// </summary>
    [DataMember] private float romanceLevel;

    /// <summary>
    /// With EmitDefaultValue false, a false value is left out of the serialized data.
    /// </summary>
    [DataMember(EmitDefaultValue = false)] public bool TryingForBaby;
    private Person? person;

    [JsonConstructor]
    internal Relationship(Person person, Guid otherPerson)
    {
        this.person = person;
        this.OtherPerson = otherPerson;
    }

    public float FriendLevel
    {
        get { return this.friendLevel; }
        // Values outside the range are cut off, e.g. setting 150000 stores 100000.
        set { this.friendLevel = MathHelper.Clamp(value, -Max, Max); }
    }

    public float RomanceLevel
    {
        // For an aromantic owner romance mirrors friendship, so it can even be negative; otherwise
        // writes are clamped to 0..Max.
        get { return this.person.HasPersonality(PersonalityType.Aromantic) ? this.FriendLevel : this.romanceLevel; }
        set
        {
            if (this.person.HasPersonality(PersonalityType.Aromantic))
                this.FriendLevel = value;
            else
                this.romanceLevel = MathHelper.Clamp(value, 0, Max);
        }
    }

    public float FriendPercentage => this.FriendLevel / Max;
    public float RomancePercentage => this.RomanceLevel / Max;

    public RelationshipType Type
    {
        get
        {
            // Example: FriendLevel 30000 gives 0.3, which fails the first three arms and lands on
            // Friends. Exactly -0.65 is Enemies and exactly 0 is Acquaintances.
            return this.FriendPercentage switch
            {
                <= -0.65f => RelationshipType.Enemies,
                < 0 => RelationshipType.Disliked,
                <= 0.2f => RelationshipType.Acquaintances,
                <= 0.75f => RelationshipType.Friends,
                _ => RelationshipType.GoodFriends
            };
        }
        set
        {
            // Each type maps to a value inside its own band, so reading Type after setting it
            // returns the same type, e.g. Friends gives 65000, which is 0.65 and falls under the
            // 0.75 bound. Any other enum value throws.
            this.FriendLevel = Max * value switch
            {
                RelationshipType.Enemies => -0.75f,
                RelationshipType.Disliked => -0.5f,
                RelationshipType.Acquaintances => 0.15f,
                RelationshipType.Friends => 0.65f,
                RelationshipType.GoodFriends => 0.85f,
                _ => throw new ArgumentOutOfRangeException(nameof(value), value, null)
            };
        }
    }

    public RomanceType RomanceType
    {
        get
        {
            // Zero and below are NoRomance; values below zero only arise through the aromantic
            // mirroring of the friend level.
            return this.RomancePercentage switch
            {
                <= 0 => RomanceType.NoRomance,
                <= 0.5f => RomanceType.Interested,
                <= 0.75f => RomanceType.Sweethearts,
                _ => RomanceType.Soulmates
            };
        }
        set
        {
            // Goes through RomanceLevel, so for an aromantic owner this overwrites the friend
            // level instead, e.g. NoRomance sets it to 0.
            this.RomanceLevel = Max * value switch
            {
                RomanceType.NoRomance => 0,
                RomanceType.Interested => 0.35f,
                RomanceType.Sweethearts => 0.65f,
                RomanceType.Soulmates => 0.85f,
                _ => throw new ArgumentOutOfRangeException(nameof(value), value, null)
            };
        }
    }

    public string FriendDisplayString => this.Type.ToString();

    /// <summary>
    /// Dating overrides the level-based label. The result is used as a localization key in
    /// CreatePanel.
    /// </summary>
    public string RomanceDisplayString => this.Dating ? "Dating" : this.RomanceType.ToString();

    /// <summary>
    /// Only SetGenealogy changes this, which also updates the partner's side.
    /// </summary>
    [DataMember] public GenealogyType Genealogy { get; private set; }

    /// <summary>
    /// Pruned in Validate to types the partner still has, and filled in ResetToStatic for household
    /// members.
    /// </summary>
    [DataMember] public readonly HashSet<PersonalityType> KnownPersonalityTypes = new();

    /// <summary>
    /// Raised at the end of CreatePanel once the built-in content is in place.
    /// </summary>
    public static event Action<(Person source, Person? other, Relationship? relationship, Group element)>?
        OnRelationshipPanel;

    /// <summary>
    /// Raised at the end of PopulateTooltip after all built-in lines.
    /// </summary>
    public static event Action<(Person source, Person? other, Relationship? relationship, Tooltip element)>?
        OnRelationshipTooltip;

    /// <summary>
    /// Owners younger than Child always get full effectiveness. Otherwise the first ten entries of
    /// the partner's RecentActions whose memory involves the owner are taken, and each one of the
    /// given type removes 0.2: three matches give 0.4, five or more give 0.
    /// </summary>
    public float GetSocialEffectiveness(ActionType action)
    {
        if (person.Age < AgeGroup.Child)
            return 1f;

        int count = Partner.RecentActions.Where(r => r.Memory.Info.GetInvolvedObjects<Person>()
                                            .Contains(this.person))
                           .Take(10)
                           .Count(r => r.Type == action);
        return Math.Max(1 - count / 5f, 0);
    }

    /// <summary>
    /// Reassigns the owner, then, only if the partner can be resolved, drops personality types the
    /// partner no longer has, clears a job name that is neither null, "None" nor a registered job
    /// type, and turns the obsolete HadFirstKiss flag into a memory.
    /// </summary>
    public void Validate(Person person)
    {
        this.person = person;
        if (this.Partner != null)
        {
            this.KnownPersonalityTypes.RemoveWhere(t => !this.Partner.HasPersonality(t));
            // "None" is kept because ResetToStatic writes it for partners without a job.
            if (this.KnownJobType is not (null or "None") && !JobType.Types.ContainsKey(this.KnownJobType))
                this.KnownJobType = null;

            if (this.HadFirstKiss && !this.GetMemories<Memory>(MemoryType.HadFirstKiss, false)
                                          .Any())
            {
                this.AddMemory<Memory>(MemoryType.HadFirstKiss, false);
            }
        }
    }

    /// <summary>
    /// Does nothing unless thorough. Levels are snapped to fixed points: friendship 0.6 becomes 0.8
    /// (GoodFriends) when dating and 0.5 (Friends) otherwise, and -0.3 becomes -0.5 (Disliked).
    /// </summary>
    public void ResetToStatic(bool thorough, bool sameHousehold)
    {
        if (thorough)
        {
            this.FriendLevel = Max * (this.FriendPercentage switch
            {
                <= -0.25f => -0.5f,
                < 0.25f => 0,
                < 0.75f => this.Dating ? 0.8f : 0.5f,
                _ => 0.85f
            });
            // Skipped for aromantic owners, since writing RomanceLevel would overwrite the friend
            // level set just above. Romance under 0.25 goes to 0, anything else to 0.75
            // (Sweethearts).
            if (!this.person.HasPersonality(PersonalityType.Aromantic))
                this.RomanceLevel = Max * (this.RomancePercentage < 0.25f ? 0f : 0.75f);

            // AddMemory with toKeep 0 first removes existing HadFirstKiss memories with this
            // partner, so exactly one remains.
            if (this.Dating)
                this.AddMemory<Memory>(MemoryType.HadFirstKiss, false);
            if (sameHousehold)
            {
                this.KnownPersonalityTypes.UnionWith(this.Partner.PersonalityTypes);
                this.KnownJobType = this.Partner.Jobs.FirstOrDefault()?.Type.Name ?? "None";
            }
        }
    }

    /// <summary>
    /// Genealogy is assigned before the mirrored call, so when the partner's side calls back with
    /// the opposite of the opposite and that equals the stored value, the equality check stops the
    /// recursion. Debug.IgnoreTransitive switches off the propagation to third parties.
    /// </summary>
    public void SetGenealogy(GenealogyType genealogy, bool overwriteExistingTransitive = false)
    {
        if (this.Genealogy == genealogy)
            return;
        this.Genealogy = genealogy;
        ProgramConfig.Logger.Trace($"Setting {this.person.FullName} as the {genealogy} of {this.Partner?.FullName ?? this.OtherPerson.ToString()}");
        if (this.Partner != null)
        {
            this.Partner.GetRelationship(this.person, true)!.SetGenealogy(genealogy.GetOpposite(), overwriteExistingTransitive);
            if (!Debug.IgnoreTransitive)
            {
                // Iterates a snapshot, because recursive SetGenealogy calls can add relationships
                // to the partner's list while looping.
                foreach (Relationship other in this.Partner.Relationships.ToArray())
                {
                    if (other.Partner != this.person)
                    {
                        GenealogyType? transitive = genealogy.GetTransitive(other.Genealogy);
                        if (transitive != null)
                        {
                            // Combines the owner's role toward the partner with the partner's role
                            // toward a third person. A missing relationship is skipped, and an
                            // existing non-Unrelated genealogy is kept unless
                            // overwriteExistingTransitive is set.
                            Relationship? transitiveRel = this.person
                                ?.GetRelationship(other.Partner, transitive != GenealogyType.Unrelated);
                            if (transitiveRel != null)
                            {
                                if (overwriteExistingTransitive || transitiveRel.Genealogy == GenealogyType.Unrelated)
                                {
                                    ProgramConfig.Logger.Trace(
                                        $"{this.person.FirstName} is {this.Partner.FirstName}'s {genealogy} and {this.Partner.FirstName} is {other.Partner.FirstName}'s {other.Genealogy}, so setting {this.person.FirstName} as {other.Partner.FirstName}'s {transitive}");
                                    transitiveRel.SetGenealogy(transitive.Value, overwriteExistingTransitive);
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Trims before adding: toKeep 3 keeps 2 older matching memories, and the new one brings the
    /// count back to 3, while toKeep 0 clears them all. The owner's copy records the partner's map,
    /// position and floor, falling back to the owner's map, the zero vector and floor 0 when the
    /// partner is unresolved.
    /// </summary>
    public T AddMemory<T>(MemoryType type, bool addToBoth = false, int toKeep = 0, TimeSpan? timeOccured = null) where T : Memory
    {
        this.RemoveMemory<T>(type, addToBoth, Math.Max(0, toKeep - 1));
        if (addToBoth)
            this.Partner!.AddMemory<T>(type, ActionInfo.FromObjectGeneric(this.Partner, this.person), timeOccured: timeOccured);
        
        return this.person.AddMemory<T>(
            type,
            ActionInfo.FromObjectGeneric(this.person, this.Partner?.Map ?? this.person.Map, this.OtherPerson, this.Partner?.Position ?? Vector2.Zero, this.Partner?.Floor ?? 0),
            timeOccured: timeOccured);
    }

    /// <summary>
    /// The owner's memories are matched by id, so they are found even when the partner is not
    /// loaded; the partner's memories are matched by the resolved owner object. The result is lazy,
    /// with the owner's memories first.
    /// </summary>
    public IEnumerable<T> GetMemories<T>(MemoryType type, bool returnBoth = false) where T : Memory
    {
        IEnumerable<T> enumerable = this.person.GetMemories<T>(type)
                                       .Where(m => m.Info.GetInvolvedObjectIds().Contains(this.OtherPerson));
        if (returnBoth)
            enumerable = enumerable.Concat(
                this.Partner!.GetMemories<T>(type)
                    .Where(m => m.Info.GetInvolvedObjects<Person>()
                                .Contains(this.person)));
        return enumerable;
    }

    public int RemoveMemory<T>(MemoryType type, bool removeFromBoth, int toKeep = 0, Func<T, bool>? condition = null)
        where T : Memory
    {
        // A null condition accepts every memory involving the other person. The returned count
        // covers both sides.
        int count = this.person.RemoveMemory<T>(type, toKeep, m => m.Info.GetInvolvedObjectIds().Contains(this.OtherPerson) && (condition?.Invoke(m) ?? true));
        if (removeFromBoth)
            count += this.Partner!.RemoveMemory<T>(
                type,
                toKeep,
                m => m.Info.GetInvolvedObjects<Person>()
                      .Contains(this.person) && (condition?.Invoke(m) ?? true));
        return count;
    }

    public TimeSpan? GetTimeSinceMemory<T>(MemoryType type, bool includeBoth, Func<T, bool>? condition = null) where T : Memory
    {
        TimeSpan? time = this.person.GetTimeSinceMemory<T>(type, m => m.Info.GetInvolvedObjectIds().Contains(this.OtherPerson) && (condition?.Invoke(m) ?? true));
        if (includeBoth)
        {
            TimeSpan? otherTime = this.Partner!.GetTimeSinceMemory<T>(type, m => m.Info.GetInvolvedObjects<Person>().Contains(this.person) && (condition?.Invoke(m) ?? true));
            // Keeps the shorter span, meaning the most recent memory on either side: 3h against 1h
            // gives 1h. It is null only when neither side has one.
            if (time == null || (otherTime != null && otherTime < time))
                time = otherTime;
        }
        return time;
    }

    public static Group CreatePanel(Person person, Person? otherPerson, Relationship? relationship,
        Vector2 size)
    {
        // False for a null relationship, so the romance bar, and the relationship! below, only
        // appear with a real relationship. Without it the friendship bar takes the full width.
        bool romance = relationship?.RomanceLevel > 0 && !person.HasPersonality(PersonalityType.Aromantic);
        Group elem = new Group(Anchor.AutoLeft,
            size,
            true)
        {
            ChildPadding = new Padding(0, 1)
        };
        elem.AddChild(new Image(Anchor.AutoLeft,
            new Vector2(0.15f, -1),
            otherPerson != null
                ? new TextureRegion(otherPerson.Portrait)
                : TextureHandler.UiTexture[new Point(6, 4)],
            false));
        Group texts = elem.AddChild(new Group(Anchor.AutoInlineIgnoreOverflow,
            new Vector2(0.85f, 1),
            true));
        texts.AddChild(new Paragraph(Anchor.TopLeft, 1, otherPerson?.FullNamePronouns ?? "???", true));
        ProgressBar friendship = texts.AddChild(new ProgressBar(Anchor.AutoLeft,
            new Vector2(romance ? 0.5f : 1, 10), Direction2.Right, 1, relationship?.FriendPercentage ?? 0));
        friendship.OnUpdated += (_, _) =>
        {
            friendship.CurrentValue = Math.Abs(relationship?.FriendPercentage ?? 0);
            friendship.ProgressColor = relationship?.FriendPercentage < 0 ? Color.Red : Color.Green;
            // Background uses the same hue at alpha 127.
            friendship.Color = new Color(friendship.ProgressColor, 127);
        };
        // Without a relationship the label falls back to Acquaintances.
        friendship.AddChild(new Paragraph(Anchor.Center, 1, p => Localization.Get(LnCategory.Ui, relationship?.FriendDisplayString ?? RelationshipType.Acquaintances.ToString()), true));
        if (romance)
        {
            friendship.Padding = new Padding(0, 0.5f, 0, 0);
            ProgressBar romanceProgress = texts.AddChild(new ProgressBar(Anchor.AutoInlineIgnoreOverflow,
                new Vector2(0.5f, 10), Direction2.Right, 1, relationship!.RomancePercentage)
            {
                ProgressColor = ColorHelper.FromHexRgb(0xf551c1),
                Color = new Color(ColorHelper.FromHexRgb(0xf551c1), 127),
                Padding = new Padding(0.5f, 0, 0, 0)
            });
            // Re-reads the level on each update, so the panel follows later changes to the
            // relationship.
            romanceProgress.OnUpdated += (_, _) => { romanceProgress.CurrentValue = relationship.RomancePercentage; };
            romanceProgress.AddChild(new Paragraph(Anchor.Center, 1,
                _ => Localization.Get(LnCategory.Ui,
                    relationship.RomanceDisplayString), true));
        }

        OnRelationshipPanel?.Invoke((person, otherPerson, relationship, elem));
        return elem;
    }

    public static void PopulateTooltip(Person person, Person? otherPerson, Relationship? relationship,
        Tooltip tooltip)
    {
        if (otherPerson != null)
        {
            tooltip
                .AddParagraph(
                    Localization.Get(LnCategory.Ui, "AgeDescription",
                        otherPerson.FirstName,
                        Localization.Get(LnCategory.Ui, otherPerson.Age + "Age"))).TextScale = 0.05f;
            // Household members get "YouLiveTogether". Otherwise the home lot is shown only when a
            // relationship exists and the other person has a HomeLot.
            if (otherPerson.HasHouseholdMember(person))
                tooltip
                    .AddParagraph(
                        Localization.Get(LnCategory.Ui, "YouLiveTogether", otherPerson.FirstName)).TextScale = 0.05f;
            else if (relationship != null)
            {
                if (otherPerson.HomeLot != null)
                    tooltip
                        .AddParagraph(
                            Localization.Get(LnCategory.Ui, "LivesAt", otherPerson.FirstName,
                                otherPerson.HomeLot.Name)).TextScale = 0.05f;
            }
        }
        if (relationship != null)
        {
            if (relationship.Genealogy != GenealogyType.Unrelated)
            {
                // Genealogy is the owner's role toward the other person, so its opposite names the
                // other person's role toward the owner.
                tooltip.AddParagraph(Localization.Get(LnCategory.Ui,
                                 "GenealogyRelation",
                                 otherPerson?.FirstName ?? "???") + " " +
                             Localization.Get(LnCategory.Ui, relationship.Genealogy.GetOpposite().ToString()) +
                             ".")
                       .TextScale = 0.05f;
            }

            if (relationship.KnownJobType != null)
            {
                // An unknown name or "None" leaves knownType null, which selects the
                // "KnownJobTypeNoJob" key.
                JobType.Types.TryGetValue(relationship.KnownJobType, out JobType? knownType);
                tooltip.AddParagraph(Localization.Get(LnCategory.Ui,
                                                      "KnownJobType" + (knownType == null ? "NoJob" : ""),
                                                      otherPerson?.FirstName ?? "???",
                                                      knownType?.GetDisplayName()))
                       .TextScale = 0.05f;
            }

            if (relationship.KnownPersonalityTypes.Count > 0)
            {
                Group knownPersonalitiesParent = new Group(Anchor.AutoLeft, Vector2.One, true)
                {
                    PositionOffset = new Vector2(0, 2),
                    SetWidthBasedOnChildren = true
                };
                PersonalityType[] knownTypes = relationship.KnownPersonalityTypes.ToArray();
                for (int i = 0; i < knownTypes.Length; i++)
                    knownPersonalitiesParent.AddChild(knownTypes[i].CreateInfoGroup(i % 5 == 0 ? Anchor.AutoLeft : Anchor.AutoInlineIgnoreOverflow, 0.75f));
                // The info groups' paragraphs are registered in the tooltip's paragraph list as
                // well as being attached as a child group.
                tooltip.Paragraphs.AddRange(knownPersonalitiesParent.GetChildren<Paragraph>());
                tooltip.AddChild(knownPersonalitiesParent);
            }
        }

        if (Debug.ShowAllRelationships)
        {
            if (relationship != null || otherPerson != null)
                tooltip
                    .AddParagraph($"Id: {otherPerson?.Id ?? relationship!.OtherPerson}")
                    .TextScale = 0.05f;
            if (otherPerson != null && otherPerson.IdHistory.Count > 0)
                tooltip
                    .AddParagraph("Id History: " + string.Join(", ", otherPerson.IdHistory))
                    .TextScale = 0.05f;
        }
        
        OnRelationshipTooltip?.Invoke((person, otherPerson, relationship, tooltip));
    }
}
