using System;
using System.Collections.Generic;
using System.Linq;
using Coroutine;
using DynamicEnums;
using Microsoft.Xna.Framework;
using MLEM.Extensions;
using MLEM.Graphics;
using MLEM.Misc;
using MLEM.Startup;
using MLEM.Textures;
using MLEM.Ui;
using MLEM.Ui.Elements;
using MLEM.Ui.Style;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TinyLife.Actions;
using TinyLife.Emotions;
using TinyLife.Goals;
using TinyLife.Skills;
using TinyLife.Tools;
using TinyLife.Uis;
using TinyLife.Utilities;
using TinyLife.World;
using Action = TinyLife.Actions.Action;
using Furniture = TinyLife.Objects.Furniture;

namespace TinyLife.Objects {

    /// <summary>
    /// A person that lives in Tiny Life.<br/>
    /// This class is inherited from by <see cref="EliteBot"/>, which is a bot without special graphics that was created for debug purposes.<br/>
    /// A TL+ person is instead represented by the <see cref="PlusPerson"/> class.
    /// </summary>
    public partial class Person : MapObject, IUpdatingObject {

        /// <summary>
        /// Depletes a given <see cref="NeedType"/> by the given amount, multiplied by the provided speed amount
        /// </summary>
        /// <param name="type">The <see cref="NeedType"/> to change</param>
        /// <param name="amount">How much difference should be made</param>
        /// <param name="speedMultiplier">A multiplier to <paramref name="amount"/></param>
        public virtual void DepleteNeed(NeedType type, float amount, float speedMultiplier = 1) {
            if(Debug.NoNeed)
                return;
            this.Needs[type.Name].Value -= amount * speedMultiplier;
        }

        /// <summary>
        /// If this person has a given <see cref="PersonalityType"/>
        /// </summary>
        /// <param name="type">The <see cref="PersonalityType"/> to check</param>
        public bool HasPersonality(PersonalityType type) => this.PersonalityTypes.Contains(type);

        /// <summary>
        /// Starts the <see cref="ActionType"/> with the given parameters. Returns the started action, or <c>null</c> if the action was not possible to start
        /// </summary>
        public virtual T EnqueueAction<T>(ActionType type, ActionInfo info, bool automatic = false, bool priority = false, bool force = false, params ActionArgument[] chosenArguments) where T : Action {
            // The queue is limited to 10 entries. This limit applies even when force is set.
            if(this.ActionQueue.Count >= 10)
                return null;
            if(!force)
                if(this.CanExecuteAction(type, info, automatic).Type != CanExecuteResult.ResultType.Valid)
                    return null;
            // If no arguments are given, random valid ones are chosen. An empty result means no
            // valid arguments exist, and the action only starts in that case when it is forced.
            if(chosenArguments == null || chosenArguments.Length == 0)
                chosenArguments = Action.GetRandomValidArguments(type, info, automatic);
            if(!force && chosenArguments != null && chosenArguments.Length == 0)
                return null;

            var action = type.Construct<T>(info, chosenArguments);
            if(action != null) {
                action.StartedAutomatically = automatic;
                // Priority actions go to the front of the queue, and all others go to the back.
                // The force flag is stored with the action in the queue.
                this.ActionQueue.Insert(priority ? 0 : this.ActionQueue.Count, (action, force));
                this.OnActionsChanged?.Invoke(this);
            }
            return action;
        }

        /// <summary>
        /// Cancels an action, if possible
        /// </summary>
        /// <param name="action">The action to cancel</param>
        /// <param name="cancelSource">The optional new action that caused the cancelation</param>
        /// <param name="force">If the cancelation should be made, regardless if it would normally do so</param>
        /// <returns>If the action was canceled</returns>
        public virtual bool CancelAction(Action action, Action cancelSource = null, bool force = false) {
            if(!force && !action.CanCancel(cancelSource))
                return false;
            // The completion callback runs before the action is removed from CurrentActions and
            // the queue, so it still sees the action as present.
            this.OnActionCompleted(action, CompletionType.Canceled);
            this.CurrentActions.Remove(action);
            // All queue entries holding this action are removed, including duplicates.
            this.ActionQueue.RemoveAll(a => a.Item1 == action);
            this.OnActionsChanged?.Invoke(this);
            return true;
        }

        /// <summary>
        /// Gets the held object of this person if it is not <c>null</c>
        /// </summary>
        /// <param name="alsoReturnFake">If held objects that are considered "fake" should be returned</param>
        /// <typeparam name="T">The <see cref="MapObject"/> type of the held object. Pass in {@code MapObject} if the type is unknown</typeparam>
        /// <returns>The held object, if one exists</returns>
        public virtual T GetHeldObject<T>(bool alsoReturnFake = true) where T : MapObject {
            // A fake held object is hidden only when alsoReturnFake is false. GetHeldActionInfo
            // checks the fake flag separately.
            if(!alsoReturnFake && this.heldObjectFake)
                return null;
            if(this.HeldObjectId == Guid.Empty)
                return null;
            return this.Map.GetObject<T>(this.HeldObjectId);
        }

        /// <summary>
        /// Sets the held object via its <see cref="FurnitureType"/> constructing the object from scratch, and puts it onto the same <see cref="MapObject.Map">Map</see> as this person.<br/>
        /// If this person is currently holding another object, it will be removed
        /// </summary>
        /// <param name="type">The object's type</param>
        /// <param name="colors">The colors of the new object. If unset, the <see cref="FurnitureType"/> will be queried for its <see cref="FurnitureSettings.DefaultColors">default selection</see></param>
        /// <param name="id">The object's <see cref="MapObject.Id"/>, or <c>null</c> to let it be random</param>
        /// <param name="fake">If the held object is not real and should be "faked"</param>
        /// <typeparam name="T">The <see cref="Furniture"/> type of the object</typeparam>
        /// <returns>The newly held object</returns>
        public virtual T SetHeldObject<T>(FurnitureType type, int[] colors = null, Guid? id = null, bool fake = false) where T : Furniture {
            // A new object is built at the origin and added to the map before it is held, because
            // the other SetHeldObject overload throws for objects that are not in the world.
            // UpdateHeldPosition then moves it to the person.
            var obj = type.Construct<T>(colors ?? type.Settings.DefaultColors, this.Map, Vector2.Zero, 0, id);
            this.Map.AddObject(obj);
            this.SetHeldObject(obj, fake);
            return obj;
        }

        /// <summary>
        /// Sets the held object to an already existing object, and updates its position to be relative to this person
        /// </summary>
        /// <param name="obj">The held object</param>
        /// <param name="fake">If the held object is not real and should be "faked"</param>
        /// <exception cref="InvalidOperationException">If the given object is not already present in the world</exception>
        public virtual void SetHeldObject(MapObject obj, bool fake = false) {
            // A null object is allowed and clears the held object.
            if(obj != null && !obj.IsInWorld)
                throw new InvalidOperationException($"Cannot set held object {obj} for person {this.FullName} because the object is not in the world");
            this.HeldObjectId = obj?.Id ?? Guid.Empty;
            this.heldObjectFake = fake;
            this.UpdateHeldPosition();
        }

        /// <summary>
        /// Removes and returns the held item, if one exists
        /// </summary>
        /// <typeparam name="T">The <see cref="MapObject"/> type of the held object. Pass in {@code MapObject} if the type is unknown</typeparam>
        /// <returns>The removed held object</returns>
        public virtual T RemoveHeldObject<T>() where T : MapObject {
            var obj = this.GetHeldObject<T>();
            if(obj != null) {
                // The object is removed from the map before the held id is cleared. Fake held
                // objects are removed as well.
                obj.Map.RemoveObject(obj);
                this.SetHeldObject((MapObject)null);
            }
            return obj;
        }

        /// <summary>
        /// Gets the <see cref="ActionInfo"/> for the <see cref="GetHeldObject{T}"/> if one is held and it is not fake
        /// </summary>
        public virtual ActionInfo GetHeldActionInfo() {
            var held = this.GetHeldObject<MapObject>();
            if(held == null || this.heldObjectFake)
                return null;
            return new ActionInfo(this, held.Map.Info.Name, this.Position, this.Floor, held.Id);
        }

        public virtual string ToCreatedByString() => Localization.Get(LnCategory.Ui, "CreatedBy", this.FullName);

        /// <summary>
        /// Kills this person
        /// </summary>
        /// <param name="reason">The reason that this person died</param>
        /// <returns>If this person could die</returns>
        public virtual bool Die(DeathReason reason) {
            if(this.IsDead || !this.IsAllowedToDie)
                return false;
            ProgramConfig.Logger.Info($"{this.FullName} died from {reason}");
            // The household is captured before the person is removed from it. Everything below,
            // including the achievement checks and the cleanup, has to use this captured value
            // because this.Household is no longer reliable after the removal.
            var previousHousehold = this.Household;
            // IsDead is set before any cleanup runs, so code triggered by the removals below
            // already sees the person as dead. It also makes a second call to Die return false at
            // the guard above.
            this.IsDead = true;
            this.Household?.Remove(this, false);
            this.RemoveHeldObject<Furniture>();
            this.Map.RemoveObject(this);

            // The search covers up to 35 tiles around the spot where the person died. If no empty
            // tile is found, no gravestone is placed, but the death still goes ahead.
            if(this.Map.GetClosestEmptyTile(this.Position, this.Floor, 35, false, true, false, true) is Point spot) {
                // Adding half a tile to the tile coordinates puts the gravestone in the centre of
                // the found tile rather than on its corner.
                var gravestone = FurnitureType.Gravestone.Construct<Gravestone>(new[] {0}, this.Map, spot.ToVector2() + Vector2.One / 2, this.Floor);
                gravestone.Rotation = Person.Random.GetRandomEntry(Direction2Helper.Adjacent);
                gravestone.DeadPerson = this;
                gravestone.Reason = reason;
                this.Map.AddObject(gravestone);
            }

            // Each reaction is based on the partner's view of the relationship, not this person's
            // view. Partners with no relationship back are skipped. Acquaintances only react if
            // their friend level is above zero, and relationship types not listed here cause no
            // emotion.
            foreach(var relation in this.Relationships) {
                var partnersView = relation.Partner?.GetRelationship(this);
                if(partnersView == null)
                    continue;
                switch(partnersView.Type) {
                    case RelationshipType.Enemies:
                        relation.Partner.AddEmotion(EmotionModifier.EnemyDied, 3, TimeSpan.FromDays(1), null);
                        break;
                    case RelationshipType.Acquaintances:
                        if(partnersView.FriendLevel > 0)
                            relation.Partner.AddEmotion(EmotionModifier.AcquaintanceDied, 1, TimeSpan.FromHours(4), null);
                        break;
                    case RelationshipType.Friends:
                        relation.Partner.AddEmotion(EmotionModifier.FriendDied, 2, TimeSpan.FromDays(2), null);
                        break;
                    case RelationshipType.GoodFriends:
                        relation.Partner.AddEmotion(EmotionModifier.ClosePersonDied, 4, TimeSpan.FromDays(3), null);
                        break;
                }
            }

            // The person has already been taken off the map, but CurrentLot is still read here to
            // decide which lot the death happened on.
            if(previousHousehold?.IsCurrent != true && this.CurrentLot?.Household?.IsCurrent == true)
                GameImpl.Instance.CompleteAchievement(AchievementType.SomeoneDiesOnYourLot);

            if(previousHousehold?.IsCurrent == true && this.CurrentLot?.Type.IsResidential == false)
                GameImpl.Instance.CompleteAchievement(AchievementType.DieOnPublicLot);

            Notifications.Add("Death", Localization.Get(LnCategory.Ui, "Died", this.FullName, Localization.Get(LnCategory.Ui, reason.ToString())), NotifType.Warning);

            if(previousHousehold != null) {
                // If an adult is still left, the household carries on, and the current one is only
                // reloaded on the next update. Otherwise the household breaks up: any remaining
                // children become adoptable, or an empty household is removed from the map.
                if(Household.HasAdult(previousHousehold.Members)) {
                    if(previousHousehold.IsCurrent)
                        CoroutineHandler.InvokeLater(new Wait(CoroutineEvents.Update), PlayModeTool.Reload);
                } else {
                    // isEmpty is also used later inside the transition lambda, where it chooses
                    // between the "everyone died" text and the "incomplete household" text.
                    bool isEmpty = !previousHousehold.Members.Any();
                    if(!isEmpty) {
                        // remove remaining members from the household and move children to adoptable pool
                        foreach(var member in previousHousehold.Members) {
                            // Each child is taken out of the household, the map, its action queue
                            // and its held object before going into the adoptable pool, so nothing
                            // still points to the old household. The loop removes from
                            // previousHousehold while iterating its Members, so it relies on
                            // Members tolerating that.
                            previousHousehold.Remove(member, true);
                            member.Map.RemoveObject(member);
                            member.ClearAllActions(true);
                            member.RemoveHeldObject<Furniture>();
                            member.Map.AdoptableChildren.Add(member);
                        }
                    } else {
                        // remove entire household from the map
                        previousHousehold.Lot.Map.RemoveHousehold(previousHousehold);
                    }

                    // The save happens after the household has been broken up, so the saved game
                    // never contains a household with no adults.
                    SaveHandler.Save(GameImpl.Instance);

                    if(previousHousehold.IsCurrent) {
                        // assume that main player's household died. add info & move to house select
                        Menus.Transition(() => {
                            GameImpl.Instance.SwitchGameMode(GameImpl.GameMode.SelectHousehold);

                            var group = new CoveringGroup(true, null, true, true);

                            var panel = group.AddChild(new Panel(Anchor.Center, new Vector2(100F, 1F), Vector2.Zero, true));
                            panel.AddChild(new Paragraph(Anchor.AutoLeft, 1F, Localization.Get(LnCategory.Ui, isEmpty ? "EveryoneDied" : "HouseholdIncompleteDeath")));

                            var button = new Button(Anchor.AutoCenter, new Vector2(50, 12), Localization.Get(LnCategory.Ui, "Okay"));
                            button.OnPressed = _ => group.Close(true);
                            panel.AddChild(button);

                            GameImpl.Instance.UiSystem.Add("EveryoneDied", group);
                        }, inType: Menus.TransitionType.Swipe, outType: Menus.TransitionType.Swipe);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Adds an emotion to this person, if their current emotion is less or equal to the one given
        /// </summary>
        /// <param name="type">The emotion to add</param>
        /// <param name="amount">The emotion modifier amount</param>
        /// <param name="time">The time for which the emotion will remain active</param>
        /// <param name="source">The source that this emotion came from, if any</param>
        /// <param name="increaseExisting">If the <paramref name="time"/> and <paramref name="amount"/> should combine if this emotion is already active</param>
        /// <returns>If the emotion modifier was added</returns>
        public virtual bool AddEmotion(EmotionModifier type, int amount, TimeSpan time, IEmotionSource source = null, bool increaseExisting = false) {
            var existing = this.EmotionModifiers.FirstOrDefault(m => m.Type == type);
            if(existing != null) {
                if(increaseExisting) {
                    amount += existing.Amount;
                    time += existing.Time;
                } else if(existing.Amount >= amount && existing.Time >= time) {
                    return false;
                }

                this.EmotionModifiers.Remove(existing);
            }

            var instance = new EmotionModifier.Instance(this, type, amount, time, source?.SourceString);
            this.EmotionModifiers.Add(instance);
            this.InvokeOnEmotionModifiersChanged(instance, false);
            return true;
        }

        /// <summary>
        /// Removes a given emotion from this person
        /// </summary>
        public virtual bool RemoveEmotion(EmotionModifier type) {
            bool result = false;
            // The loop runs backwards so that RemoveAt does not shift the entries that are still
            // to be checked.
            for(int i = this.EmotionModifiers.Count - 1; i >= 0; i--) {
                var modifier = this.EmotionModifiers[i];
                if(modifier.Type == type) {
                    this.EmotionModifiers.RemoveAt(i);
                    this.InvokeOnEmotionModifiersChanged(modifier, true);
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Lowers the time until a given emotion type (for example, lowering the time for all happy emotions)
        /// </summary>
        /// <param name="type">The emotion type</param>
        /// <param name="percentage">The percentage of the time remaining that should be passed</param>
        /// <returns>If any emotions were updated</returns>
        public virtual bool LowerEmotion(EmotionType type, float percentage, float speedMultiplier = 1) {
            bool result = false;
            foreach(var modifier in this.EmotionModifiers)
                if(modifier.Type.GetCausedEmotion(this) == type) {
                    // Passing a percentage of the total time, not of the remaining time, makes
                    // each call shorten the emotion by a fixed amount. For example, 0.1 of a 10h
                    // total removes 1h each time.
                    modifier.PassTime(modifier.TotalTime * percentage * speedMultiplier);
                    result = true;
                }
            return result;
        }

        /// <summary>
        /// Lowers the time until a given emotion type
        /// </summary>
        /// <returns>If any emotions were updated</returns>
        public virtual bool LowerEmotionModifier(EmotionModifier modifier, float percentage, float speedMultiplier = 1) {
            bool result = false;
            foreach(var inst in this.EmotionModifiers)
                if(inst.Type == modifier) {
                    inst.PassTime(inst.TotalTime * percentage * speedMultiplier);
                    result = true;
                }
            return result;
        }

        public bool HasEmotionModifier(EmotionModifier type) => this.EmotionModifiers.Any(m => m.Type == type);

        /// <summary>
        /// Gets the current walk speed of this person
        /// </summary>
        public virtual float GetWalkSpeed() {
            // The multipliers stack. For example, a lazy baby walks at 0.6 × 0.9 = 0.54 of the
            // default speed.
            float speed = Person.DefaultWalkSpeed * (this.Age == AgeGroup.Baby ? 0.6f : 1F);
            if(this.HasPersonality(PersonalityType.Lazy)) speed *= .9f;
            if(this.HasPersonality(PersonalityType.Energetic)) speed *= 1.1f;
            if(this.Emotion == EmotionType.Stunned) speed *= .65f;
            if(this.Emotion == EmotionType.Energetic) speed *= 1.1f;
            if(this.Emotion == EmotionType.Relaxed) speed *= .8f;
            // The pregnancy slowdown starts once 60% or less of the total pregnancy hours remain,
            // which means after 40% of the pregnancy has passed.
            if(this.IsPregnant && this.PregnancyHoursRemaining <= this.LifeSpan.GetPregnancyHours() * .6f) speed *= .65f;

            // Subscribers can change the final speed by reference after all the built-in modifiers
            // have been applied.
            this.OnGetWalkSpeed?.Invoke(ref speed);

            return speed;
        }

        /// <summary>
        /// Gets the current efficiency modifier for this person with a given <see cref="SkillType"/> and optional <see cref="ActionInfo"/>
        /// </summary>
        /// <param name="speedMultiplier">The multiplier</param>
        /// <param name="info">The optional info, of which includes additional modifiers</param>
        /// <param name="skill">The skill to check for</param>
        /// <param name="levelModifier">The level multiplier</param>
        /// <returns>The efficiency</returns>
        public virtual float GetEfficiencyModifier(float speedMultiplier = 1, ActionInfo info = null, SkillType skill = null, float levelModifier = .1f) {
            // The speed multiplier is the starting value, and every involved object multiplies it
            // further. Only the main action object is passed with the third argument set to false.
            float efficiency = speedMultiplier;
            if(info != null) {
                float objAmount = efficiency;
                var main = info.GetActionObject<MapObject>();
                info.ForEachInvolvedObject<MapObject>(o => {
                    objAmount *= o.GetEfficiencyModifier(this, info, main != o, skill, levelModifier);
                    return false;
                });
                efficiency = objAmount;
            }

            if(skill != null) {
                // Each skill level adds levelModifier. For example, level 5 with 0.1 gives 1 + 5 ×
                // 0.1 = 1.5. A levelModifier of 0 or less skips the level bonus entirely.
                if(levelModifier > 0F)
                    efficiency *= 1F + this.GetSkillLevel(skill) * levelModifier;
                efficiency *= 1F + this.GetPersonalitySkillBoost(skill);
                efficiency *= 1F + this.GetEmotionSkillBoost(skill);
                if(skill.Categories.HasFlag(SkillCategory.Logical))
                    efficiency *= 1F + this.GetSkillLevel(SkillType.Reasoning) * DefaultWalkSpeed;
            }

            // Only one emotion penalty applies, because the checks form an else-if chain.
            if(this.Emotion == EmotionType.Bored)
                efficiency *= .75F;
            else if(this.Emotion == EmotionType.Angry || this.Emotion == EmotionType.Uneasy)
                efficiency *= .8F;
            else if(this.Emotion == EmotionType.Stunned)
                efficiency *= .5F;

            this.OnGetEfficiencyModifier?.Invoke(speedMultiplier, info, skill, levelModifier, ref efficiency);

            return efficiency;
        }

        /// <summary>
        /// Checks if this person's <see cref="Household"/> has a given person
        /// </summary>
        /// <param name="person">The person's id</param>
        /// <returns>If the member is in this household</returns>
        public bool HasHouseholdMember(Guid person) => this.Household != null && this.Household.HasMember(person);

        /// <summary>
        /// Checks if this person's <see cref="Household"/> has a given person
        /// </summary>
        /// <param name="person">The person</param>
        /// <returns>If the member is in this household</returns>
        public bool HasHouseholdMember(Person person) => this.HasHouseholdMember(person.Id);

        /// <summary>
        /// Gets all projects of a given type
        /// </summary>
        public IEnumerable<Project> GetProjects(string type) => this.Projects.Where(p => p.Type == type);

        /// <summary>
        /// Gets a specific project with a given type and name
        /// </summary>
        /// <returns>The found project, or <c>null</c></returns>
        public Project GetProject(string type, string name) => this.Projects.FirstOrDefault(p => p.Type == type && p.Name == name);

        /// <summary>
        /// Starts a given project
        /// </summary>
        /// <param name="project">The project</param>
        /// <returns>The project instance</returns>
        public virtual Project StartProject(Project project) {
            this.Projects.Add(project);
            return project;
        }

        /// <summary>
        /// Returns the passive priority for a given action type with this person
        /// </summary>
        public virtual float GetPassiveActionPriority(ActionType type) {
            var pri = type.Settings.Ai.PassivePriority(this);
            if(type.IsActionType(typeof(SocialAction))) {
                // The social multipliers stack if a person has both traits: 2 × 0.1 = 0.2.
                if(this.HasPersonality(PersonalityType.Extroverted))
                    pri *= 2;
                if(this.HasPersonality(PersonalityType.Introverted))
                    pri *= .1F;
            }
            // Relaxed people reduce the priority of actions that solve no needs to a quarter.
            if(this.Emotion == EmotionType.Relaxed && type.Settings.Ai.SolvedNeeds == null)
                pri *= .25F;

            this.OnGetPassiveActionPriority?.Invoke(type, ref pri);

            return pri;
        }

        /// <summary>
        /// Finds a random <see cref="Outfit"/> in this person's collection based on a given <see cref="ClothesIntention"/>
        /// </summary>
        /// <returns>The outfit's index, or <c>-1</c> if none was found</returns>
        public virtual int GetRandomOutfit(ClothesIntention intention) {
            // The index is captured before filtering, so the returned value is the position in
            // Outfits, not in the filtered list.
            var outfits = this.Outfits.Select((o, i) => (o, i)).Where(kv => kv.o.Intentions.HasFlag(intention)).ToArray();
            return outfits.Length == 0 ? -1 : Person.Random.GetRandomEntry(outfits).i;
        }

        /// <summary>
        /// Checks if this person has the given intention in their <see cref="CurrentOutfit"/> or sets it to an outfit that matches it
        /// </summary>
        /// <returns>If the intention could be matched</returns>
        public virtual bool SetCurrentOutfit(ClothesIntention intention) {
            // If the current outfit already matches, it is kept instead of picking a random one.
            if(this.CurrentOutfit.Intentions.HasFlag(intention))
                return true;
            var index = this.GetRandomOutfit(intention);
            if(index >= 0) {
                this.SetCurrentOutfit(index);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets this person's <see cref="Outfit"/> index via the <see cref="CurrentOutfitIndex"/> property, sets their animations based on the new look, and triggers the <see cref="OnOutfitChanged"/> event
        /// </summary>
        public virtual void SetCurrentOutfit(int index) {
            // An index that is out of range, or the one already in use, is ignored silently, and
            // no animation update or event happens.
            if(this.CurrentOutfitIndex == index || index < 0 || index >= this.Outfits.Count)
                return;
            this.CurrentOutfitIndex = index;
            this.SetAnimationsFromLooks();
            this.OnOutfitChanged?.Invoke();
        }

        public virtual void SetNewId(Map map, IEnumerable<Person> possibleAdditionalRelationships = null, IEnumerable<Furniture> possibleAdditionalFurniture = null) {
            var newId = Guid.NewGuid();

            ProgramConfig.Logger.Info($"Setting new id {newId} for {this.FullName} with previous id {this.Id}");

            // The search covers living and stored dead people on every map in the neighbourhood,
            // not just the given map. Distinct stops the extra people passed in from being
            // processed twice.
            var persons = map.Neighborhood.Values.SelectMany(m => m.GetPeople().Concat(m.GetStoredDeadPeople().Select(s => s.Item2)));
            if(possibleAdditionalRelationships != null)
                persons = persons.Concat(possibleAdditionalRelationships);

            // The old relationships and memories that refer to this person are left in place.
            // Copies pointing to the new id are added next to them, so both the old and the new id
            // resolve.
            foreach(var rel in persons.Distinct()) {
                if(rel == null || rel == this)
                    continue;

                // update relationships
                if((rel.GetRelationship(this) ?? rel.Relationships.FirstOrDefault(r => this.IsIdMatch(r.OtherPerson))) is Relationship other) {
                    var newRel = other.JsonCopy();
                    newRel.OtherPerson = newId;
                    newRel.Validate(rel);
                    rel.Relationships.Add(newRel);
                    ProgramConfig.Logger.Trace("Copying old relationship between " + rel.FullName + " and " + this.FullName);
                }

                // updates memories with other people in them, if there are any
                foreach(var mem in rel.Memories.Values.SelectMany(m => m).ToArray()) {
                    if(mem.Info.GetInvolvedObjectIds().Any(this.IsIdMatch)) {
                        var newMem = mem.JsonCopy();
                        newMem.Info.ChangeInvolvedObjectId(this.IsIdMatch, newId);
                        newMem.Validate(rel);
                        rel.AddMemory(newMem);
                        ProgramConfig.Logger.Trace($"Copying old memory {newMem.Type.Name} between {rel.FullName} and {this.FullName}");
                    }
                }
            }

            // update creator id for furniture items
            var furnitures = map.Neighborhood.Values.SelectMany(m => m.GetObjects<Furniture>((RectangleF) new Rectangle(Point.Zero, m.Size)));
            if(possibleAdditionalFurniture != null)
                furnitures = furnitures.Concat(possibleAdditionalFurniture);

            foreach(var obj in furnitures) {
                if(this.IsIdMatch(obj.CreatorId)) {
                    obj.CreatorId = newId;
                    ProgramConfig.Logger.Trace($"Relinking {obj.Type}'s creator to {this.FullName}");
                }
            }

            // save old id
            this.IdHistory.Add(this.Id);
            this.Id = newId;
        }

        /// <summary>
        /// If this person's <see cref="Id"/> matches that of another one, or their <see cref="IdHistory"/> contains the other person's <see cref="Id">id</see>
        /// </summary>
        public bool IsIdMatch(Person other)
            => this.IsIdMatch(other.Id) || other.IdHistory.Any(this.IsIdMatch);

        /// <summary>
        /// If this person's <see cref="Id"/> matches the given one, or their <see cref="IdHistory"/> contains it
        /// </summary>
        public bool IsIdMatch(Guid id)
            => id == this.Id || this.IdHistory.Contains(id);

        public virtual float GetPersonalitySkillBoost(SkillType skill) {
            float boost = 0F;
            foreach(var type in this.PersonalityTypes) {
                if(type.BoostedSkillTypes != null)
                    foreach(var (sk, mod) in type.BoostedSkillTypes)
                        if(sk == skill)
                            boost += mod;
                // The category bonus is applied when the skill shares any category flag with the
                // trait, and it is added on top of any per-skill bonus from the same trait.
                if((skill.Categories & type.BoostedSkills.Category) != 0)
                    boost += type.BoostedSkills.Multiplier;
            }

            this.OnGetPersonalitySkillBoost?.Invoke(skill, ref boost);

            return boost;
        }

        public virtual float GetEmotionSkillBoost(SkillType skill) {
            float boost = 0F;

            // Only the first matching emotion gives a boost. The happy and relaxed boosts are
            // 0.25, and the others are 1.
            if(this.Emotion == EmotionType.Creative && skill.Categories.HasFlag(SkillCategory.Creative))
                boost = 1F;
            else if(this.Emotion == EmotionType.Focused && skill.Categories.HasFlag(SkillCategory.Logical))
                boost = 1F;
            else if(this.Emotion == EmotionType.Happy && (skill.Categories & (SkillCategory.Creative | SkillCategory.Logical)) != 0)
                boost = .25F;
            else if(this.Emotion == EmotionType.Energetic && skill.Categories.HasFlag(SkillCategory.Physical))
                boost = 1F;
            else if(this.Emotion == EmotionType.Relaxed && !skill.Categories.HasFlag(SkillCategory.Physical))
                boost = .25F;
            else if(this.Emotion == EmotionType.Confident && skill.Categories.HasAnyFlags(SkillCategory.Social))
                boost = 1F;

            this.OnGetEmotionSkillBoost?.Invoke(skill, ref boost);

            return boost;
        }

        /// <summary>
        /// Gets all <see cref="IGoalTriggerable"/> that may be currently active for active processing
        /// </summary>
        public virtual List<IGoalTriggerable> GetCurrentGoals() {
            var result = new List<IGoalTriggerable>();
            foreach(var job in this.Jobs)
                if(job.DailyTasks != null)
                    result.Add(job.DailyTasks);

            if(this.LifeGoal != null)
                result.Add(this.LifeGoal.CurrentGoals);

            // Achievement goals are only tracked for people in the current household.
            if(this.IsCurrentHousehold)
                foreach(var achievement in GameImpl.Instance.Achievements)
                    if(achievement.Goals != null)
                        result.Add(achievement.Goals);

            this.OnGetCurrentGoals?.Invoke(result);

            return result;
        }

        /// <summary>
        /// Adds a given amount of money to the current state of the person, and triggers the <see cref="GoalTrigger.EarnMoney"/> trigger
        /// </summary>
        /// <param name="money">The amount of money to be earned</param>
        /// <param name="triggerObject">The optional source that earned the money and where the trigger should be invoked on first</param>
        public virtual void EarnMoney(float money, object triggerObject) {
            this.Money += money;
            // The money is added before the goals are triggered, so goal handlers see the new
            // balance.
            IGoalTriggerable.Trigger(this.GetCurrentGoals(), triggerObject, GoalTrigger.EarnMoney, true, money);
        }

        /// <summary>
        /// Adds a new memory that this person created to their memories.
        /// </summary>
        /// <param name="type">The memory's type</param>
        /// <param name="info">The <see cref="ActionInfo"/> that created it, if any. If unset, the person's <see cref="MapObject.Map">Map's</see> info will be used, which in turn will use the person themselves</param>
        /// <param name="toKeep">The optional amount of memories of the given type to keep instead of just adding a new one</param>
        /// <param name="timeOccured">The optional time that the memory occurred, if different from <see cref="MapObject.Map">Map's</see> <see cref="Map.Time">Time</see>.</param>
        /// <returns>The newly created memory's instance</returns>
        public virtual T AddMemory<T>(MemoryType type, ActionInfo info = null, int toKeep = 0, TimeSpan? timeOccured = null)
            where T : Memory {
            // Memories of this type are trimmed to toKeep - 1 before the new one is added, so the
            // total ends at toKeep. For example, toKeep 3 keeps 2 and then adds 1. When toKeep is
            // 0 or 1, Math.Max turns the argument into 0.
            this.RemoveMemory<T>(type, Math.Max(0, toKeep - 1));
            var mem = type.Construct<T>(info ?? ActionInfo.FromSelf(this), timeOccured ?? this.Map.Time);
            this.AddMemory(mem);
            return mem;
        }

        /// <summary>
        /// Gets all memories with this person of a specific type
        /// </summary>
        /// <param name="type">The type of memory to find</param>
        /// <typeparam name="T">The memory type</typeparam>
        /// <returns>The memories matching the type and type parameter</returns>
        public virtual IEnumerable<T> GetMemories<T>(MemoryType type) where T : Memory => this.Memories.TryGetValue(type.Name, out var list) ? list.OfType<T>() : Enumerable.Empty<T>();

        /// <summary>
        /// Removes memories of a specific type if they contain a given condition
        /// </summary>
        /// <param name="type">The type of memory</param>
        /// <param name="toKeep">If a non-zero value is passed, instead this method will aim to remove all valid memories so that only the given amount is remaining (with the oldest ones being removed first)</param>
        /// <param name="condition">An optional condition for the memory to comply by for removal</param>
        /// <typeparam name="T">The memory type</typeparam>
        /// <returns>The amount of memories removed</returns>
        public virtual int RemoveMemory<T>(MemoryType type, int toKeep = 0, Func<T, bool> condition = null) where T : Memory {
            int removed = 0;
            if(this.Memories.TryGetValue(type.Name, out var list)) {
                // The whole list is dropped in one go only when there is no condition, no toKeep
                // limit, and T is exactly Memory.
                if(condition == null && toKeep <= 0 && typeof(T) == typeof(Memory)) {
                    this.Memories.Remove(type.Name);
                    removed = list.Count;
                } else {
                    // If the list already holds toKeep memories or fewer, nothing is removed.
                    if(list.Count > toKeep) {
                        // The type check uses an exact type comparison, so subclasses of T are not
                        // matched. It is also different from the OfType filter that GetMemories
                        // uses.
                        var mems = list.Where(m => m.GetType() == typeof(T) && (condition == null || condition((T)m)));
                        if(toKeep > 0)
                            mems = mems.OrderByDescending(m => m.TimeOccured).Skip(toKeep);
                        foreach(var remove in mems.ToList()) {
                            list.Remove(remove);
                            removed++;
                        }
                        // An emptied list is removed from the dictionary so that no empty entry
                        // stays behind for this type.
                        if(list.Count <= 0)
                            this.Memories.Remove(type.Name);
                    }
                }
            }

            return removed;
        }
    }
}
