/*
 * Keeps a person's state consistent and drives their social and personal behaviour. Validate
 * repairs loaded data by dropping invalid entries and adding any missing needs, and ResetToStatic
 * clears transient state before restoring every need through RestoreNeed. Friendship and romance
 * changes go through GetRelationship with initialization, then through an event that may change
 * the amount, and then update the level, spawn particles and post notifications. RestoreNeed and
 * GainSkill scale amounts by object, emotion and efficiency modifiers before applying them.
 * OccupyActionSpot, emoteTime and speakTime hold per-person state that the occupy, emote and speak
 * methods share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Extensions;
using MLEM.Formatting.Codes;
using MLEM.Maths;
using MLEM.Misc;
using MLEM.Textures;
using MLEM.Ui;
using MLEM.Ui.Elements;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using NuGet.Versioning;
using TinyLife.Actions;
using TinyLife.Emotions;
using TinyLife.Goals;
using TinyLife.Skills;
using TinyLife.Tools;
using TinyLife.Uis;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Objects {
    public partial class Person : MapObject, IUpdatingObject {

        /// <summary>
        /// Repairs deserialized state and returns the base result. Invalid needs are removed before
        /// the loop that adds a new Need for each NeedType without one, so invalid entries are
        /// replaced and GetNeed finds an entry for every registered type.
        /// </summary>
        public override bool Validate() {
            // A rotation outside PersonRotationOrder falls back to Right.
            if (!PersonRotationOrder.Contains(Rotation))
                Rotation = Direction2.Right;

            foreach (var r in this.Relationships) r.Validate(this);

            // Both the dictionary and each list are copied with ToArray, so removing entries
            // inside the loops does not break enumeration.
            foreach (var (key, value) in this.Memories.ToArray()) {
                foreach (var mem in value.ToArray()) {
                    if (mem.Validate(this)) {
                        // Valid memories whose type has a ConstructedType are also added to
                        // UpdatingMemories.
                        if (mem.Type.ConstructedType != null)
                            this.UpdatingMemories.Add(mem);
                    } else {
                        value.Remove(mem);
                        // A key whose list becomes empty is dropped, so no key is left pointing at
                        // an empty list.
                        if (value.Count <= 0)
                            this.Memories.Remove(key);
                    }
                }
            }

            foreach (var (key, value) in this.Needs.ToArray()) {
                if (!value.Validate())
                    this.Needs.Remove(key);
            }

            foreach (var type in NeedType.Types) {
                if (this.Needs.Values.All(n => n.Type != type))
                    this.Needs.Add(type.Name, new Need(type));
            }

            // The single Job value is moved into Jobs before Jobs is validated further down, so a
            // moved job is checked like any other.
            if (this.Job != null) {
                this.Jobs.Add(this.Job);
                this.Job = null;
            }

            // The null-conditional checks also remove null entries, not only entries that fail
            // validation.
            this.CurrentActions.RemoveAll(a => a?.Type == null || !a.Validate(this));
            this.ActionQueue.RemoveAll(a => a.Item1?.Type == null || !a.Item1.Validate(this));
            this.EmotionModifiers.RemoveAll(e => !e.Validate(this));
            this.Projects.RemoveAll(p => !p.Validate(this));
            this.PersonalityTypes.RemoveWhere(p => p == null);
            this.Jobs.RemoveAll(j => !j.Validate(this));

            this.ValidateClothes();
            this.SetAnimationsFromLooks();

            if (this.LotEmployment != null && !this.LotEmployment.Validate(this))
                this.LotEmployment = null;

            if (this.LifeGoal != null && !this.LifeGoal.Validate(this))
                this.LifeGoal = null;
            
            // An Age value outside the enum's defined members becomes Adult.
            if (!Enum.IsDefined(this.Age))
                this.Age = AgeGroup.Adult;

            // Marks the person as dead if the map lists them among its dead people or its stored
            // dead people. With no map, both checks are false.
            if (this.Map?.DeadPeople.Contains(this) == true || (this.Map?.GetStoredDeadPeople().Any(s => s.Person == this) ?? false))
                this.IsDead = true;

            // Only applies to people who were not randomly generated and whose ability is Neither.
            // The full name is matched against two fixed lists, and a name in neither list keeps
            // Neither. If a name were in both lists, the second assignment would win.
            if (this.PregnancyAbility == PregnancyAbility.Neither && !RandomlyGenerated) {
                if (new string[] {
                    "Francoise Rhee",
                    "Matilda Waffles",
                    "Carmen Cashew",
                    "Luisa Lifeblood",
                    "Bridget Benson",
                    "Norine Flin",
                    "Jessica Jenson",
                    "Ella Punk",
                    "Abigail Jones",
                    "Dulcie Wynn",
                    "Marina White",
                    "Hailey Bands",
                    "Hannah Buffleman",
                    "Becky Bands",
                    "Rebekah Brunch",
                    "Mellie Mailer",
                    "Brooke Nicholson",
                    "Belle Hensworth",
                    "Barbara Bookerson",
                    "Zoey Nicholson",
                    "Emma Bright",
                    "Symone Bright",
                    "Julia Bright",
                    "Hera Hensworth",
                    "Marissa Walden",
                    "Karei Visival",
                    "Elise Buffleman",
                    "Hally Hensworth"
                }.Contains(this.FullName)) {
                    this.PregnancyAbility = PregnancyAbility.GetPregnant;
                    ProgramConfig.Logger.Info($"Changing pregnancy ability of {this.FullName} to getting pregnant");
                }

                if (new string[] {
                    "Joe Jenson",
                    "Jeremiah Jenson",
                    "Belvan Buffleman",
                    "Hijack Hensworth",
                    "Kerran Carter",
                    "Will White",
                    "Maurice Punk",
                    "Liam Lungo",
                    "Winter Nicholson",
                    "Haudra Hensworth",
                    "Collen Rhee",
                    "Bean Buffleman",
                    "Elia Jones",
                    "Carl Dyrté",
                    "Stephen Carter",
                    "Jarvis Presso",
                    "Benny Banana",
                    "Linus Lifeblood",
                    "Zachary Bright",
                    "Gavin Bright",
                    "Bernard Benson",
                    "Tom Tannenbaum",
                    "Galan Visival",
                    "Brange Buffleman",
                    "Thomas Walden",
                    "Dale Walden",
                    "Tony Tresh",
                    "Chris Carpenter",
                    "André Waffles",
                    "Massimo Rhee",
                    "Echo Hensworth",
                    "Jaymie Waffles",
                    "Kyle Karlson",
                }.Contains(this.FullName)) {
                    this.PregnancyAbility = PregnancyAbility.GetOthersPregnant;
                    ProgramConfig.Logger.Info($"Changing pregnancy ability of {this.FullName} to getting others pregnant");
                }
            }

            return base.Validate();
        }

        /// <summary>
        /// The asking person sees themselves as Self, and everyone else sees this person as People.
        /// </summary>
        public override ObjectCategory GetCategories(Person person) {
            return person != this ? ObjectCategory.People : ObjectCategory.Self;
        }

        /// <summary>
        /// Hit testing uses a single point, so the rectangle must contain the visual position.
        /// </summary>
        public override bool Intersects(RectangleF rectangle) {
            return rectangle.Contains(this.VisualPosition);
        }

        public override void GetHoverInfo(Tooltip tooltip) {
            // The relationship part of the tooltip is only added in play mode, when someone other
            // than this person is selected.
            if (GameImpl.Instance.CurrentTool is PlayModeTool tool && tool.SelectedPerson != this) {
                if (this.IsRegularVisitor) {
                    tooltip.AddParagraph($"<b>{Localization.Get(LnCategory.Ui, "RegularVisitor")}").Anchor = Anchor.AutoCenter;
                } else if (LotEmployment != null) {
                    var employmentName = Localization.Get(LnCategory.Ui, this.LotEmployment.Type.Name);
                    var text = this.LotEmployment.Lot != null ? Localization.Get(LnCategory.Ui, "LotEmploymentDescription", employmentName, this.LotEmployment.Lot.Name) : employmentName;
                    tooltip.AddParagraph($"<b>{text}", 0).Anchor = Anchor.AutoCenter;
                }

                // The lookup does not initialize, so hovering never creates a relationship, and
                // rel may be null when passed on.
                var rel = tool.SelectedPerson.GetRelationship(this, false);
                var panel = Relationship.CreatePanel(tool.SelectedPerson, this, rel, new Vector2(100F));
                // The panel's paragraphs, including nested ones, are added to the tooltip's
                // Paragraphs list as well as the panel being added as a child.
                tooltip.Paragraphs.AddRange(panel.GetChildren<Paragraph>(regardGrandchildren: true));
                tooltip.AddChild(panel);
                Relationship.PopulateTooltip(tool.SelectedPerson, this, rel, tooltip);
            }

            base.GetHoverInfo(tooltip);
        }

        public override ActionInfo GetFreeActionSpotInfo(Person person, ObjectCategory context = null) {
            // Only a null, Nothing, People or Self context is served; any other category gets no
            // spot.
            if (context != null && context != ObjectCategory.Nothing && context != ObjectCategory.People && context != ObjectCategory.Self)
                return null;

            // Picks the free talking spot nearest to the acting person by squared distance.
            var freeSpot = this
                .GetFreeTalkingSpots(person)
                .OrderBy(p => Vector2.DistanceSquared(p, person.Position))
                .FirstOrDefault();

            // When the acting person is this person, or is being held by this person, this
            // person's own position is used.
            if (person == this || person == this.GetHeldObject<Person>()) freeSpot = this.Position;

            // A default Vector2 stands for "no spot" and yields null.
            return freeSpot == default ? null : new ActionInfo(person, this.Map.Info.Name, freeSpot, this.Floor, this.Id);
        }

        public override void OnCameraRotationChanged(Direction2 oldRotation, Direction2 newRotation) {
            base.OnCameraRotationChanged(oldRotation, newRotation);
            // Refreshes the animations with zero elapsed time so the displayed pose follows the
            // new camera rotation.
            this.UpdateAnimations(TimeSpan.Zero, 0F);
        }

        public virtual bool FocusCameraOnEvent(bool onlyIfImportant = true, bool switchToMap = true) {
            // People in the current household always pass. Other people need, when onlyIfImportant
            // is set, at least one relationship partner in the current household, and must be on a
            // visible lot if they are on one.
            if (!this.IsCurrentHousehold) {
                if (onlyIfImportant) {
                    if (this.Relationships.All(r => r.Partner?.IsCurrentHousehold != true))
                        return false;
                }

                if (this.CurrentLot != null && !GameImpl.Instance.IsLotVisible(this.CurrentLot))
                    return false;
            }

            // The callback handed to FollowPerson sets the camera scale and returns the game to
            // regular speed.
            return GameImpl.Instance.FollowPerson(this, switchToMap, () => {
                GameImpl.Instance.Camera.Scale = 8F;
                GameImpl.Instance.Speed = GameSpeed.Regular;
            });
        }

        // Use AddJob and RemoveJob instead - people can now have multiple active job types.
        [Obsolete("Use the new AddJob and RemoveJob instead")]
        public virtual void SetJob(JobType type, int level = 0) {
            // Jobs is copied because RemoveJob changes it. OnJobChanged fires once per removal and
            // once more if a job is added.
            foreach (var job in this.Jobs.ToArray()) this.RemoveJob(job.Type);
            if (type != null) this.AddJob(type, level);
        }

        public virtual bool AddJob(JobType type, int level = 0) {
            // Only one job per type is allowed, and a duplicate is rejected with false.
            if (this.Jobs.Any(j => j.Type == type)) return false;

            var job = type.Construct(this, level);
            // A job added during its own working hours starts on a vacation instead.
            if (type.IsTimeToWork(this.Map.Time))
                job.StartVacation(1, 0);
            this.Jobs.Add(job);
            this.OnJobChanged?.Invoke(this);
            return true;
        }

        public virtual bool RemoveJob(JobType type) {
            // OnJobChanged fires even when nothing was removed. The return value tells whether any
            // job matched.
            var removed = this.Jobs.RemoveAll(j => j.Type == type);
            this.OnJobChanged?.Invoke(this);
            return removed > 0;
        }

        public override bool ResetToStatic(bool thorough, bool custom) {
            // Actions are cleared first. A person with lot employment is then put straight into
            // BeAwayFromLotEmployment.
            this.ClearAllActions(false);
            if (this.LotEmployment != null)
                PersonAi.StartAutomatically(this, ActionType.BeAwayFromLotEmployment, false);

            // People with a home lot go to a random spot there, and everyone else goes to the exit
            // road.
            if (this.HomeLot != null) this.GoToRandomHomeLocation();
            else this.GoToExitRoad(this.Position);

            this.RemoveHeldObject<Furniture>();
            this.lastVisitedLotId = Guid.Empty;
            this.LotVisitCooldown = TimeSpan.Zero;
            this.EmotionModifiers.Clear();
            this.occupiedFurniture.Clear();
            this.visuallyOccupiedSpot = default;

            // A thorough reset also strips progress. When not custom, names are slugified and the
            // description and pronouns are emptied.
            if (thorough) {
                if (!custom) {
                    this.FirstName = ((string)this.FirstName).Slugify();
                    this.LastName = ((string)this.LastName).Slugify();

                    this.Description = string.Empty;
                    this.Pronouns = string.Empty;
                }

                // Skills at level 0 or below are removed, and the others keep their level but lose
                // partial progress.
                foreach (var s in this.Skills.Values.ToArray()) {
                    s.PointsToNextLevel = 0;
                    if (s.Level <= 0)
                        this.Skills.Remove(s.Type.Name);
                }

                foreach (var j in this.Jobs) {
                    // Performance is set to half the promotion requirement, for example a
                    // requirement of 100 gives 50.
                    j.Performance = j.RequiredPromotionPerformance / 2F;
                }
                
                if (this.LotEmployment != null)
                    this.LotEmployment.SetManually = false;

                // The id history is kept for people with lot employment and for regular visitors.
                if (this.LotEmployment == null && !this.IsRegularVisitor)
                    this.IdHistory.Clear();

                this.SetCurrentOutfit(ClothesIntention.Everyday);
                this.Memories.Clear();
            }

            // Relationships are copied because some are removed inside the loop. In a thorough
            // reset, acquaintances outside the household are dropped.
            foreach (var rel in this.Relationships.ToArray()) {
                var current = this.HasHouseholdMember(rel.OtherPerson);
                rel.ResetToStatic(thorough, current);
                
                if (thorough && !current && rel.Type == RelationshipType.Acquaintances)
                    this.Relationships.Remove(rel);
            }

            foreach (var type in NeedType.Types) {
                // Every need receives a large restore with no action info and a multiplier of 1.
                // This still passes through RestoreNeed's emotion multipliers and the
                // OnRestoreNeed event.
                this.RestoreNeed(type, 100_000, null, 1);
            }

            return base.ResetToStatic(thorough, custom);
        }

        public override bool MoveToMap(Map map, Vector2 position, float floor) {
            // The held object is read before the move, and it only follows, at the same position
            // and floor, when the base move succeeds.
            var held = this.GetHeldObject<MapObject>();
            if (base.MoveToMap(map, position, floor)) {
                if (held != null) {
                    held.MoveToMap(map, position, floor);
                    this.UpdateHeldPosition();
                }

                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Un-links everything in the game that's related to this person, making it safe for removal from this map. Note that the person ID stays the same, so other people might still have stuff left over, even though the person object is gone.
        /// </summary>
        public virtual void PrepareForPermanentRemoval() {
            ProgramConfig.Logger.Info($"Preparing {this.FullName} with id {this.Id} for permanent removal");
            
            // Goes through every map in the neighborhood, covering both living people and stored
            // dead people, and removes their relationships pointing at this person's Id. This
            // person's own relationship list is left as it is.
            foreach (var p in this.Map.Neighborhood.Values.SelectMany(m => m.GetPeople().Concat(m.GetStoredDeadPeople().Select(s => s.Person)))) {
                if (p.Relationships.RemoveAll(r => r.OtherPerson == this.Id) > 0)
                    ProgramConfig.Logger.Trace($"Removing relationship between {p.FullName} and {this.FullName}");
            }
        }

        public virtual void VisitLot(Lot lot) {
            // The cooldown is only reset when the lot differs from the last visited one: 4 hours
            // for the home lot and 2 otherwise. Passing null with a null HomeLot also gives 4
            // hours.
            if (lot != this.LastVisitedLot) {
                this.LotVisitCooldown = TimeSpan.FromHours(lot == this.HomeLot ? 4 : 2);
                this.WasInvitedIn = false;
            }

            // A null lot is stored as Guid.Empty.
            this.lastVisitedLotId = lot?.Id ?? Guid.Empty;
            
            if (lot != null && this.IsCurrentHousehold)
                GameImpl.Instance.MarkLotVisible(lot);
        }

        public virtual void DrawUi(SpriteBatch batch, Vector2 pos, float scale, Direction2 rotation = Direction2.Down) {
            // Calls the static overload with the current outfit and the age's default pose; note
            // that it takes rotation before scale.
            Person.DrawUi(batch, pos, rotation, scale, this.CurrentOutfit, this.Age.GetDefaultPose(), this.Age);
        }

        public Relationship GetRelationship(Person person, bool initialize = false) {
            // A null person gives null even when initialize is set.
            if (person == null) return null;
            var rel = this.Relationships.FirstOrDefault(r => r.OtherPerson == person.Id);
            if (initialize) {
                // With initialize, a missing relationship is created and added to this person's
                // list.
                if (rel == null) {
                    rel = new Relationship(this, person.Id);
                    this.Relationships.Add(rel);
                }

                // A friend-of-everyone person whose friend level is 0 or below, new or existing,
                // learns all of the other person's personality types and gets a fixed friend
                // level. Any negative level is overwritten.
                if (rel.FriendLevel <= 0 && this.HasPersonality(PersonalityType.FriendOfEveryone)) {
                    rel.KnownPersonalityTypes.UnionWith(person.PersonalityTypes);
                    rel.FriendLevel = 20000;
                }
            }
            return rel;
        }

        public virtual void ChangeFriendship(Person person, float amount) {
            // A zero amount returns before any relationship is created.
            if (amount == 0) return;

            var rel = this.GetRelationship(person, true);
            var oldFriend = rel.Type;
            // Modifiers apply only to gains and stack by multiplication; for example a child
            // who is FamilyFocused with family turns 10 into 10 * 1.5 * 2 = 30.
            if (amount > 0) {
                if (this.Age <= AgeGroup.Child)
                    amount *= 1.5F;
                if (this.HasPersonality(PersonalityType.FamilyFocused) && rel.Genealogy != GenealogyType.Unrelated)
                    amount *= 2;
                if (this.HasPersonality(PersonalityType.HatesChildren) && rel.Partner.Age <= AgeGroup.Child)
                    amount *= .5F;
                if (this.HasPersonality(PersonalityType.CommunicativeBaby))
                    amount *= 2;
                if (this.HasPersonality(PersonalityType.AfraidOfStrangers))
                    amount *= Math.Abs(rel.FriendPercentage) < .25f ? .4f : 1.5f;
            }

            // Handlers see the amount after the personality modifiers and may change it by ref.
            // Losses reach the handlers unscaled.
            this.OnChangeFriendship?.Invoke(person, rel, ref amount);

            rel.FriendLevel += amount;

            // Particles are only spawned when either person is in the current household and this
            // person wears at least one clothes layer. The texture is picked by the sign of the
            // amount.
            if (person.IsCurrentHousehold || this.IsCurrentHousehold) {
                if (this.WornLayers != ClothesLayer.None) {
                    var tex = TextureHandler.ParticleTexture[amount > 0 ? 0 : 1, 1];
                    Particle.Spawn(this.Map, this.VisualPosition, p => new Particle(tex, TimeSpan.FromSeconds(1D), p, this.Floor) {
                        DrawOffset = new Vector2(Tile.Width / 4, -Tile.Height) - Person.DrawSize.ToVector2() * .5F + tex.Size.ToVector2() / 2F,
                        DepthPosOffset = new Vector2(0, 1),
                        ParentInfo = this.ParentInfo
                    });
                }
            }

            // The notification is only posted when the relationship type actually changed and this
            // person is in the current household.
            if (rel.Type != oldFriend && this.IsCurrentHousehold)
                Uis.Notifications.Add(person, Localization.Get(LnCategory.Ui, "RelationshipChanged", person.FullName, Localization.Get(LnCategory.Ui, rel.Type.ToString()), this.FullName), NotifType.Info);
            
            // Family-focused people get the memory on any nonzero change with a relative, gains
            // and losses alike.
            if (this.HasPersonality(PersonalityType.FamilyFocused) && rel.Genealogy != GenealogyType.Unrelated)
                this.AddMemory<Memory>(MemoryType.FamilySocial);
        }

        public virtual void ChangeRomance(Person person, float amount) {
            // Works like ChangeFriendship but without personality modifiers and without a memory.
            // The particle is offset to the opposite side.
            if (amount == 0) return;

            var rel = this.GetRelationship(person, true);
            var oldRomance = rel.RomanceType;
            
            this.OnChangeRomance?.Invoke(person, rel, ref amount);

            rel.RomanceLevel += amount;

            if (person.IsCurrentHousehold || this.IsCurrentHousehold) {
                if (this.WornLayers != ClothesLayer.None) {
                    var tex = TextureHandler.ParticleTexture[amount > 0 ? 3 : 4, 1];
                    Particle.Spawn(this.Map, this.VisualPosition, p => new Particle(tex, TimeSpan.FromSeconds(1D), p, this.Floor) {
                        DrawOffset = new Vector2(-Tile.Width / 4, -Tile.Height) - Person.DrawSize.ToVector2() * .5F + tex.Size.ToVector2() / 2F,
                        DepthPosOffset = new Vector2(0, 1),
                        ParentInfo = this.ParentInfo
                    });
                }
            }

            if (rel.RomanceType != oldRomance && this.IsCurrentHousehold)
                Uis.Notifications.Add(person, Localization.Get(LnCategory.Ui, "RelationshipRomanceChanged", person.FullName, Localization.Get(LnCategory.Ui, rel.RomanceType.ToString()), this.FullName), NotifType.Info);
        }

        public virtual void DisplayEmote(EmoteCategory possibleCategories, bool thought, float minimumSeconds = 1F, float maximumSeconds = 3F) {
            // A new emote is ignored while one is still running. The duration is drawn at random
            // between the minimum and maximum seconds.
            if (this.emoteTime > TimeSpan.Zero) return;
            this.emoteTime = TimeSpan.FromSeconds(Person.Random.NextSingle(minimumSeconds, maximumSeconds));
            this.emoteThought = thought;
            this.CurrentEmote = TinyLife.Actions.Emote.GetRandomEmote(possibleCategories);
        }

        public virtual void StopEmoting() {
            // Zeroing the timer lets the next DisplayEmote call take effect at once.
            this.emoteTime = TimeSpan.Zero;
            this.CurrentEmote = null;
        }

        public virtual void Speak(SpeakStyle possibleStyles, float minimumSeconds = 1F, float maximumSeconds = 3F) {
            // Like DisplayEmote, a running speech blocks a new one until its time is up or
            // StopSpeaking is called.
            if (this.speakTime > TimeSpan.Zero) return;
            this.speakTime = TimeSpan.FromSeconds(Person.Random.NextSingle(minimumSeconds, maximumSeconds));
            this.CurrentSpeakStyle = possibleStyles;
        }

        public virtual void StopSpeaking() {
            this.speakTime = TimeSpan.Zero;
            this.CurrentSpeakStyle = null;

            // Any playing speech sound is stopped and released.
            if (this.speakSound != null) {
                this.speakSound.Stop();
                this.speakSound = null;
            }
        }

        public virtual void DisplayEmoteAndSpeak(EmoteCategory emoteCategories, SpeakStyle? speakStyles, float minimumSeconds = 1, float maximumSeconds = 3) {
            // The emote is shown as a thought when there is no speech. Both durations use the same
            // range but are drawn separately, so they can differ.
            this.DisplayEmote(emoteCategories, speakStyles == null, minimumSeconds, maximumSeconds);
            if (speakStyles != null) this.Speak(speakStyles.Value, minimumSeconds, maximumSeconds);
        }

        public virtual IEnumerable<Vector2> GetFreeTalkingSpots(Person person) {
            // Each direction's offset from this person is a candidate. It must be in bounds,
            // within talking distance on the asking person's floor, and reachable on foot from
            // this person's position.
            foreach (var direction in Direction2Helper.AllExceptNone) {
                var talkingPos = this.Position + Direction2Helper.Offset(direction).ToVector2();
                if (this.Map.IsInBounds(talkingPos.ToPoint()) && this.IsCloseForTalking(talkingPos, person.Floor) && this.Map.CanWalkBetween(person, this.Position.ToPoint(), this.Floor.Floor(), talkingPos.ToPoint(), this.Floor.Floor())) {
                    yield return talkingPos;
                }
            }
        }

        /// <summary>
        /// Three modes: null furniture releases everything, null spot releases only that furniture,
        /// and otherwise the spot is recorded.
        /// </summary>
        public virtual void OccupyActionSpot(Furniture furniture = null, ActionSpot spot = null, bool visual = false, Direction2? rotation = null, bool stayOccupied = false) {
            if (furniture == null) {
                this.visuallyOccupiedSpot = default;
                this.occupiedFurniture.Clear();
                return;
            }

            if (spot == null) {
                this.occupiedFurniture.RemoveAll(kv => kv.FurnitureId == furniture.Id);
                if (this.visuallyOccupiedSpot.FurnitureId == furniture.Id)
                    this.visuallyOccupiedSpot = default;
                return;
            }

            // The spot is stored by its index in the furniture type's ActionSpots, which is -1 if
            // the spot is not in that array. Entries are appended without any duplicate check.
            var newData = (furniture.Id, Array.IndexOf(furniture.Type.Settings.ActionSpots, spot), stayOccupied);
            this.occupiedFurniture.Add(newData);
            // A visual occupation also moves the drawn position onto the spot and turns the
            // person, using the given rotation or else the spot's direction.
            if (visual) {
                this.visuallyOccupiedSpot = newData;
                this.visualPosition = spot.GetLocation(furniture, true);
                this.Rotation = rotation ?? spot.GetVisualDirection(furniture.Rotation);
            }
        }

        public virtual bool OccupyFreeActionSpot(Furniture furniture, ObjectCategory context = null, bool visual = false, Direction2? rotation = null, bool stayOccupied = false) {
            // Null furniture and a furniture with no free spot both lead to false.
            var spot = furniture?.GetFreeActionSpot(this, context).spot;
            if (spot == null)
                return false;

            this.OccupyActionSpot(furniture, spot, visual, rotation, stayOccupied);
            return true;
        }

        public virtual bool OccupyFreeActionSpot(ActionInfo info, ObjectCategory context = null, bool visual = false, Direction2? rotation = null, bool stayOccupied = false) {
            // Fails when the action has no furniture object.
            var furniture = info.GetActionObject<Furniture>();
            return furniture != null && this.OccupyFreeActionSpot(furniture, context, visual, rotation, stayOccupied);
        }

        public virtual bool IsCloseForTalking(Vector2 pos, float floor) {
            var distSq = Vector2.DistanceSquared(this.Position, pos);
            // Squared distances from 0.25 to 4 mean a distance from 0.5 to 2 tiles. A diagonal
            // neighbour at a squared distance of 2 passes.
            if (distSq < .25F || distSq > 4)
                return false;

            // Both positions must also resolve to the same room.
            var otherRoom = this.Map.GetRoom(pos.ToPoint(), floor.Floor());
            return this.CurrentRoom == otherRoom;
        }

        public float GetNeed(NeedType type) {
            // The indexer throws if the need is missing; Validate adds one for each registered
            // type.
            return this.Needs[type.Name].Value;
        }

        public float GetNeedPercentage(NeedType type) {
            return this.Needs[type.Name].Percentage;
        }

        public virtual void RestoreNeed(NeedType type, float amount, ActionInfo info = null, float speedMultiplier = 1) {
            // Each involved object multiplies the amount by its own modifier and is told whether
            // it is a secondary object. For example, 10 with modifiers of 1.2 and 1.5 gives 18.
            if (info != null) {
                var objAmount = amount;
                var main = info.GetActionObject<MapObject>();
                info.ForEachInvolvedObject<MapObject>(o => {
                    objAmount *= o.GetRestoreNeedModifier(this, info, o != main, type);
                    return false;
                });

                amount = objAmount;
            }

            // Relaxed raises Entertainment and Social by half and Uneasy halves them. Goofy then
            // raises Entertainment by half, for example 10 becomes 15.
            if (type == NeedType.Entertainment || type == NeedType.Social) {
                if (this.Emotion == EmotionType.Relaxed) {
                    amount *= 1.5F;
                } else if (this.Emotion == EmotionType.Uneasy) {
                    amount *= .5F;
                }
            }

            if (this.Emotion == EmotionType.Goofy && type == NeedType.Entertainment) {
                amount *= 1.5F;
            }
            
            // The speed multiplier is applied after the event handlers, so they adjust the
            // unscaled amount.
            this.OnRestoreNeed?.Invoke(type, ref amount, speedMultiplier);
            this.Needs[type.Name].Value += amount * speedMultiplier;
        }

        public void RestoreNeed(NeedType type, float maxAmount, ActionInfo info, SkillType requiredSkill, float speedMultiplier) {
            // The maximum amount is scaled by the skill's total percentage. A person without the
            // skill gets 0, so nothing is restored unless a handler changes it.
            this.RestoreNeed(type, maxAmount * this.GetSkillTotalPercentage(requiredSkill), info, speedMultiplier);
        }

        public virtual Skill GetSkill(SkillType type, bool initialize) {
            // A missing skill is only created when initialize is set and the person's age is among
            // the skill's required ages; otherwise null can come back.
            if (!this.Skills.TryGetValue(type.Name, out var skill) && initialize && type.RequiredAges.HasFlag(this.Age)) {
                skill = new Skill(type);
                this.Skills.Add(type.Name, skill);
                // Learning a new skill raises the event, and for the current household it also
                // posts a notification.
                this.OnNewSkillLearned?.Invoke(this);
                if (this.IsCurrentHousehold)
                    Uis.Notifications.Add(type.Name, Localization.Get(LnCategory.Ui, "NewSkillLearned", this.FirstName, Localization.Get(LnCategory.Skills, type.Name), Localization.Get(LnCategory.Skills, type.Name + "Description")), NotifType.Info);
            }

            return skill;
        }

        public float GetSkillTotalPercentage(SkillType type) {
            return this.GetSkill(type, false)?.TotalPercentage ?? 0F;
        }

        public float GetSkillPointPercentage(SkillType type) {
            return this.GetSkill(type, false)?.PointPercentage ?? 0F;
        }

        public int GetSkillLevel(SkillType type) {
            return this.GetSkill(type, false)?.Level ?? 0;
        }

        public bool HasSkillLevel(SkillType type, int level) {
            // A level of 0 or below always passes, even without the skill.
            return level <= 0 || this.GetSkillLevel(type) >= level;
        }

        public virtual bool GainSkill(SkillType type, float amount, ActionInfo info, float speedMultiplier = 1) {
            // Returns false when the skill cannot exist for this age.
            var skill = this.GetSkill(type, true);
            if (skill == null) return false;

            // Adds one memory for each category flag the skill type carries.
            foreach (var cat in SkillType.AllCategories) {
                if (type.Categories.HasFlag(cat))
                    this.AddMemory<Memory>(MemoryType.UsedSkillCategory[cat], info);
            }
            
            // The amount is scaled by the efficiency modifier for this action and skill, and the
            // skill's own Gain result is returned.
            return skill.Gain(this, amount * this.GetEfficiencyModifier(speedMultiplier, info, type));
        }
    }
}
