using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using MLEM.Data;
using MLEM.Data.Json;
using Newtonsoft.Json;
using TinyLife.Objects;
using TinyLife.Uis;
using TinyLife.Utilities;

namespace TinyLife.World
{
    /// <summary>
    /// A group of people which share a <see cref="Lot"/>. Members of the household can freely enter the lot and share
    /// money and an inventory.
    /// </summary>
    [DataContract]
    public class Household : JsonTypeSafeGenericDataHolder
    {
        /// <summary>
        /// Amount of money any new household will start with.
        /// </summary>
        public const float DefaultMoney = 30000;

        /// <summary>
        /// The members of this household.
        /// </summary>
        public IEnumerable<Person> Members => this.members.Select(m =>
        {
            // Members are stored only as ids and looked up on every map in the neighborhood each
            // time this is enumerated, so a person whose object is on no map yields null.
            foreach (var map in this.lotMap.Neighborhood.Values)
            {
                var person = map.GetObject<Person>(m);
                if (person != null)
                    return person;
            }
            return null;
        });

        /// <summary>
        /// The <see cref="TinyLife.World.Lot"/> this household is currently on.
        /// </summary>
        public Lot Lot => this.lotId == Guid.Empty ? null : this.lotMap.GetLot(this.lotId);

        /// <summary>
        /// The name of this household, which is the most common last name among its members.
        /// </summary>
        public string Name => this.Members.GroupBy(m => m.LastName).OrderByDescending(g => g.Count()).FirstOrDefault()?.Key;

        /// <summary>
        /// If <c>true</c>, the lot the household owns is the current lot.
        /// </summary>
        public bool IsCurrent => this == GameImpl.Instance.CurrentHousehold;

        /// <summary>
        /// The amount of money the household currently has.
        /// </summary>
        [DataMember]
        public float Money
        {
            get => this.money;
            // The value is rounded to cents and clamped to 0 through 999,999,999, so spending more
            // than is held leaves zero instead of a negative balance; for example 12.345 is stored
            // as 12.35 (MathF.Round uses banker's rounding at exact midpoints).
            set => this.money = MathHelper.Clamp(MathF.Round(value, 2), 0, 999_999_999);
        }

        /// <summary>
        /// The inventory of this household where members can place objects into.
        /// </summary>
        [DataMember]
        public readonly HashSet<Furniture> FurnitureStorage = new HashSet<Furniture>();
        [DataMember]
        public readonly HashSet<WornClothes> ClothesStorage = new HashSet<WornClothes>();
        [DataMember]
        public readonly List<Mail> UnopenedMail = new List<Mail>();

        /// <summary>
        /// The description of this household.
        /// </summary>
        [DataMember]
        public string Description;
        [DataMember]
        public bool DisallowNewspapers;
        [DataMember]
        public bool DisallowFriendsVisiting;
        [DataMember]
        public bool DisallowStrangersVisiting;

        [DataMember]
        internal TimeSpan LastNewspaper;

        /// <summary>
        /// A pregnant member counts as two, so the eight-member limit in Add leaves room for the
        /// expected child.
        /// </summary>
        public int TotalMemberAmount => this.Members.Sum(p => p.IsPregnant ? 2 : 1);

        /// <summary>
        /// A newspaper is due when none was ever delivered or at least two whole in-game days have
        /// passed since the last one, unless newspapers are disallowed.
        /// </summary>
        internal bool NeedsNewspaper => !this.DisallowNewspapers && (this.LastNewspaper <= TimeSpan.Zero || (this.lotMap.Time - this.LastNewspaper).Days >= 2);

        [DataMember]
        private readonly HashSet<Guid> members = new HashSet<Guid>();
        [DataMember] private readonly Guid lotId;
        private Map lotMap;
        private float money;

        /// <summary>
        /// Constructs a new household.
        /// </summary>
        /// <param name="lotMap">The map that contains the household's lot.</param>
        /// <param name="lot">The lot the household will own.</param>
        public Household(Map lotMap, Lot lot)
        {
            this.lotMap = lotMap;
            this.lotId = lot?.Id ?? Guid.Empty;
        }

        /// <summary>
        /// Updates the furniture storage of the household and checks whether utilities have just been disabled.
        /// </summary>
        /// <param name="time">The game's time.</param>
        /// <param name="passedInGame">The amount of in-game time that passed since the last update.</param>
        /// <param name="speedMultiplier">The game speed multiplier.</param>
        public void Update(GameTime time, TimeSpan passedInGame, float speedMultiplier)
        {
            foreach (var furniture in this.FurnitureStorage)
                furniture.DoUpdate(time, passedInGame, speedMultiplier);

            // This is true only on the update where the bill age crosses three days: disabled now,
            // but not at the time one step ago, so the notification and log fire once instead of
            // every frame.
            if (this.AreUtilitiesDisabled() && !this.AreUtilitiesDisabled(this.lotMap.Time - passedInGame))
            {
                if (this.IsCurrent)
                    Notifications.Add("Bills", Localization.Get(LnCategory.Ui, "UtilitiesDisabled"), NotifType.Warning);
                ProgramConfig.Logger.Info($"Disabling utilities for {this.Name} household with money {this.Money}");
            }
        }

        /// <summary>
        /// Adds a new member to the household. This person will share <see cref="Money"/> and inventory with the household.
        /// </summary>
        /// <param name="person">The person to add.</param>
        /// <exception cref="InvalidOperationException">If the household already counts eight or more members, with pregnant members counting twice.</exception>
        public void Add(Person person)
        {
            // The limit is checked before the id is added; adding someone already in the household
            // still throws when the count is full, even though the set would not change.
            if (this.TotalMemberAmount >= 8)
                throw new InvalidOperationException($"Cannot add person {person.FullName} to household with {this.TotalMemberAmount} members");

            this.members.Add(person.Id);
        }

        /// <summary>
        /// Removes a member from the household.
        /// </summary>
        /// <param name="person">The person to remove.</param>
        /// <param name="removeHouseholdIfEmpty">If <c>true</c> and the household is now empty, this household will be removed from the map.</param>
        public void Remove(Person person, bool removeHouseholdIfEmpty = true)
        {
            this.members.Remove(person.Id);
            
            // With the default flag, removing the last member also removes this household from its
            // map; pass false to keep an empty household alive, for example while moving people
            // between households.
            if (removeHouseholdIfEmpty && this.members.Count <= 0)
                this.lotMap.RemoveHousehold(this);
        }

        /// <summary>
        /// Checks if the given person is part of this household.
        /// </summary>
        /// <param name="person">The person to check for.</param>
        /// <returns>If <c>true</c>, the person is part of this household.</returns>
        public bool HasMember(Guid person) => this.members.Contains(person);

        /// <summary>
        /// Gets the average friendship level the household has to the given person.
        /// </summary>
        /// <param name="person">The person to get the average friendship level to.</param>
        public float GetAverageFriendshipTo(Person person) => this.Members.Select(m => m.GetRelationship(person, false)?.FriendLevel ?? 0).Average();

        /// <summary>
        /// Validates the household after loading it from a save file.
        /// </summary>
        /// <param name="map">The map this household is part of.</param>
        /// <returns>If <c>true</c>, the household is still fine to use; else it should <b>not</b> be used.</returns>
        public bool Validate(Map map)
        {
            // The map is not serialized, so it must be set here before anything that reads lotMap
            // runs.
            this.lotMap = map;
            // Ids with no matching person on any map are dropped first, so the emptiness check
            // below reflects only people that still exist.
            this.members.RemoveWhere(m => map.Neighborhood.Values.All(n => n.GetObject<Person>(m) == null));
            this.FurnitureStorage.RemoveWhere(f => !f.SetMapAndValidate(map));
            this.UnopenedMail.RemoveAll(m => !m.Validate(map));
            return this.members.Count > 0;
        }
        
        public ExportedHousehold Export(bool thorough = false, bool custom = false, bool ignoreStorage = false) => Export(this.lotMap, thorough, custom, this.Money, this.Members, ignoreStorage ? Enumerable.Empty<Furniture>() : this.FurnitureStorage, ignoreStorage ? Enumerable.Empty<WornClothes>() : this.ClothesStorage, this.Description);

        public void Import(ExportedHousehold household, bool useExistingVisitors = false)
        {
            household.FurnitureStorage?.ForEach(f =>
            {
                // Stored furniture gets fresh ids before it is placed, so importing the same
                // export twice does not collide with objects already on the map.
                f.SetNewId(null);

                if (f.SetMapAndValidate(this.lotMap))
                    this.FurnitureStorage.Add(f);
            });
                
            if (household.ClothesStorage != null)
                this.ClothesStorage.UnionWith(household.ClothesStorage);
            var people = household.Members.Select(p =>
            {
                if (useExistingVisitors)
                {
                    // When a regular visitor has the same identity, a copy of that visitor is
                    // imported instead, with actions cleared and held object dropped so it does
                    // not carry over what it was doing.
                    var visitor = this.lotMap.Neighborhood.Values.SelectMany(m => m.GetRegularVisitors()).FirstOrDefault(p.IsIdMatch);
                    if (visitor != null)
                    {
                        p = visitor.JsonCopy();
                        p.ClearAllActions(true);
                        p.SetHeldObject(null, false);
                    }
                }
                return p;
            }).ToArray();
            // People are materialized into an array first so SetNewId can see all imported members
            // and storage together and remap references between them.
            foreach (var person in people)
            {
                person.SetNewId(this.lotMap, people, this.FurnitureStorage);
                
                if (person.SetMapAndValidate(this.lotMap))
                {
                    // Add can throw once the household reaches its member limit, which stops
                    // importing the remaining people partway.
                    this.Add(person);
                    person.GoToRandomHomeLocation();
                    this.lotMap.AddObject(person);
                }
            }

            if (string.IsNullOrWhiteSpace(this.Description))
                this.Description = household.Description;
            
            // Imported money adds to the current balance and passes through the clamping setter.
            this.Money += household.Money;
            Map.UpdateExternalPeople(this.lotMap.Neighborhood.Values, null, null);
        }
        
        /// <summary>
        /// Only the first unopened BillsMail is checked; utilities count as disabled once it is at
        /// least three days old at the given time, or at the map's current time when none is given.
        /// </summary>
        public bool AreUtilitiesDisabled(TimeSpan? time = default) => Debug.ForceUtilitiesDisabled || this.UnopenedMail.OfType<BillsMail>().FirstOrDefault() is { } mail && (time ?? this.lotMap.Time) - mail.SentTime >= TimeSpan.FromDays(3);

        public static bool HasAdult(IEnumerable<Person> members) => members.Any(m => m.Age > AgeGroup.Child);

        internal static ExportedHousehold Export(Map map, bool thorough, bool custom, float money, IEnumerable<Person> members, IEnumerable<Furniture> furnitureStorage, IEnumerable<WornClothes> clothesStorage, string description) => new()
        {
            ExportedVersion = GameImpl.Version.ToString(),
            Members = members.Select(m => m.JsonCopy()).Where(m =>
            {
                if (!m.SetMapAndValidate(map))
                    return false;

                m.ResetToStatic(thorough, custom);
                return true;
            }).ToList(),
            Money = thorough ? ToDefaultMoney(money) : money,
            FurnitureStorage = furnitureStorage.Select(f => f.JsonCopy()).Where(f => f.SetMapAndValidate(map)).ToList(),
            ClothesStorage = clothesStorage.Select(c => c.JsonCopy()).Where(c => c.Validate()).ToList(),
            Description = thorough ? null : description
        };

        /// <summary>
        /// Thorough exports round money to the nearest 2500 with a floor of 1000; for example 6200
        /// becomes 5000 and 300 becomes 1000.
        /// </summary>
        internal static float ToDefaultMoney(float money) => Math.Max(1000, MathF.Round(money / 2500) * 2500);

        internal static DirectoryInfo GetCustomHouseholdsFolder() => SaveHandler.GetGameDir().CreateSubdirectory("Custom Households");

        internal static IEnumerable<(FileInfo File, ExportedHousehold Data, string LocalizedName, bool IsCustom)> GetExportedHouseholds()
        {
            var serializer = SaveHandler.CreateSerializer();
            
            // A custom file that fails to read is logged, reported once as a notification and
            // skipped, so one bad file does not stop the listing.
            foreach (var file in GetCustomHouseholdsFolder().GetFiles("*.json", SearchOption.AllDirectories))
            {
                ExportedHousehold data;
                try
                {
                    using var stream = file.OpenRead();
                    data = serializer.Deserialize<ExportedHousehold>(new JsonTextReader(new StreamReader(stream)));
                }
                catch (Exception e)
                {
                    ProgramConfig.Logger.Warn($"There was an error importing lot {file}", e);
                    SaveHandler.AddErrorNotification("HouseholdExportException");
                    continue;
                }
                
                yield return (file, data, Path.GetFileNameWithoutExtension(file.Name), true);
            }
            
            // Bundled presets are listed in a content index; their names and descriptions come
            // from localization keyed by the file name without extension.
            foreach (var importable in GameImpl.Instance.Content.LoadJson<string[]>("Households/Households"))
            {
                var relName = Path.GetFileNameWithoutExtension(importable);
                var path = Path.Combine(GameImpl.Instance.Content.RootDirectory, "Households", importable);
                // Unlike custom files, a missing or broken preset is not caught here and ends the
                // enumeration with an exception.
                using var stream = TitleContainer.OpenStream(path);
                var h = serializer.Deserialize<ExportedHousehold>(new JsonTextReader(new StreamReader(stream)));
                h.Description = Localization.Get(LnCategory.Names, relName + "Description");
                foreach (var member in h.Members)
                    member.Localize();
                
                yield return (new FileInfo(path), h, Localization.Get(LnCategory.Names, relName), false);
            }
        }
    }

    public class ExportedHousehold
    {
        public string ExportedVersion;
        public List<Person> Members;
        public float Money;
        public List<Furniture> FurnitureStorage;
        public List<WornClothes> ClothesStorage;
        public string Description;
    }
}
