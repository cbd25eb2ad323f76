using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Uis;
using TinyLife.Utilities;
using TinyLife.World;
using Coroutine;
using MLEM.Data.Json;
using MLEM.Extensions;
using MLEM.Misc;
using MLEM.Startup;
using MLEM.Textures;
using MLEM.Ui;
using MLEM.Ui.Elements;
using MLEM.Ui.Style;
using Newtonsoft.Json;
using TinyLife.Emotions;

namespace TinyLife.Actions {
    /// <summary>
    /// Defines actions that objects and people can perform.
    /// Every action is its own instance.
    /// </summary>
    [DataContract]
    public abstract class Action : JsonTypeSafeGenericDataHolder {
        [DataMember]
        public readonly ActionType Type;
        [DataMember]
        public readonly ActionInfo Info;
        [DataMember]
        public readonly Guid Id = Guid.NewGuid();
        protected CompletionType? ForceResult;

        [DataMember(EmitDefaultValue = false)]
        private TimeSpan emoteSpeechBreak;
        [DataMember(EmitDefaultValue = false)]
        private int emoteSpeechCounter;

        /// <summary>
        /// Subclasses can override this to count only the part of the action that is really under
        /// way. By default it equals the elapsed time.
        /// </summary>
        public virtual TimeSpan InProgressTime => this.ElapsedTime;
        /// <summary>
        /// Goes true as soon as any in-progress time has built up.
        /// </summary>
        public virtual bool FullyInProgress => this.InProgressTime > TimeSpan.Zero;

        [DataMember]
        public bool StartedAutomatically { get; internal set; }
        
        /// <summary>
        /// A set, so one child action cannot be listed twice under the same parent.
        /// </summary>
        internal readonly HashSet<Action> Children = new HashSet<Action>();
        public Action Parent { get; internal set; }

        public Person Person => this.Info.Person;
        
        [DataMember]
        public TimeSpan ElapsedTime { get; protected set; }

        public bool PlayerPromptOpen { get; private set; }

        #region Constructor

        protected Action(ActionInfo info) {
            // Every action needs an info, since Person and all involved objects come from it.
            Info = info ?? throw new ArgumentNullException(nameof(info), "Action info cannot be null");
        }

        protected Action(ActionType type, ActionInfo info) : this(info) {
            Type = type ?? throw new ArgumentNullException(nameof(type), "Action type cannot be null");

            // The action type must match the concrete class being built. Pairing a type with the
            // wrong action class fails here instead of later.
            if (!type.IsActionType(this.GetType()))
                throw new ArgumentException($"Action's constructed type does not match type {this.GetType()}");
        }

        #endregion

        #region Basic Methods

        public virtual void Initialize() { }

        public virtual void Update(GameTime time, TimeSpan passedInGame, float speedMultiplier) {
            // Elapsed time counts in-game time, not real time.
            this.ElapsedTime += passedInGame;

            if (this.Type != null) {
                // The main object is found once so every involved object can be told whether it is
                // only a secondary participant.
                MapObject main = this.Info.GetActionObject<MapObject>(true);
                this.Info.ForEachInvolvedObject<MapObject>(o => {
                    // The callback returns false for every object, so all involved objects get the
                    // update.
                    o.ActionUpdate(this, time, passedInGame, speedMultiplier, o != main);
                    return false;
                });
            }
        }

        /// <summary>
        /// With no forced result this gives the default value of CompletionType.
        /// </summary>
        public virtual CompletionType IsCompleted() => this.ForceResult.GetValueOrDefault();
        public virtual void OnCompleted(CompletionType type) {
            if (this.Type != null) {
                MapObject main = this.Info.GetActionObject<MapObject>(true);
                this.Info.ForEachInvolvedObject<MapObject>(o => {
                    // Same rule as in Update: each involved object learns whether it is secondary
                    // to the main object.
                    o.OnActionCompleted(this, type, o != main);
                    return false;
                });
            }

            // The direct parent is told with grandchild set to false. Higher ancestors are reached
            // through OnChildCompleted.
            this.Parent?.OnChildCompleted(this, type, false);
        }

        #endregion

        #region Inherited Methods

        public virtual bool Validate(Person person) {
            return this.Info.Validate(person);
        }

        public virtual bool TryForceResult(CompletionType result, CanExecuteResult? reason = null, MapObject source = null) {
            if (this.Type != null && reason.HasValue && source != null) {
                // The tuple carries the action info, how it started, the object asking, whether
                // that object is not the main action object, and the reason.
                var executeInfo = (this.Info, this.StartedAutomatically, source, source != this.Info.GetActionObject<MapObject>(true), reason.Value);
                // When the action type says this object's conditions are ignored, the result is
                // not forced and false tells the caller so.
                if (this.Type.Settings.IgnoreObjectConditions?.Invoke(executeInfo) == true)
                    return false;
            }
            // Setting this makes IsCompleted report the forced result from the next check on.
            this.ForceResult = result;
            return true;
        }

        public virtual bool CanMultitask(Action other) => false;
        public virtual bool CanStartNow() => true;
        /// <summary>
        /// By default an action can be cancelled only when no other action is the source of the
        /// cancel.
        /// </summary>
        public virtual bool CanCancel(Action cancelSource) => cancelSource == null;
        public virtual Action GetNextAction(CompletionType completion) => null;
        
        public virtual MapObject GetIconObject() => this.Info.GetInvolvedObject<MapObject>();
        public virtual bool CausesExtremelyFastSpeed() => false;
        public virtual string GetDisplayName() => this.Type.GetDisplayName(this.Info);

        public virtual bool CanEnqueueConversation(Person person, ActionType type) => true;

        public virtual float? GetProgress() => null;

        protected virtual void OnChildCompleted(Action child, CompletionType type, bool grandchild) {
            // The original child is passed upward unchanged, with grandchild set to true, so each
            // ancestor knows the action is not its own direct child.
            this.Parent?.OnChildCompleted(child, type, true);
        }

        #endregion

        #region UI

        public CoveringGroup OpenPlayerPrompt(string title, Predicate<Panel> canFinish, Action<Panel> onFinished, bool canExit, Func<CoveringGroup, IEnumerable<Element>> children, TextureRegion portrait = null) {
            // Prompts are only for people the player controls. Other people must not open UI.
            if (!this.Person.IsCurrentHousehold)
                throw new InvalidOperationException("Player prompts cannot be started by people that aren't part of the current household");

            // The canExit flag both allows closing the covering group and sets its exit behaviour.
            var group = new CoveringGroup(true, _ => canExit, canExit, true);
            var panel = group.AddChild(new Panel(Anchor.Center, new Vector2(100), Vector2.Zero, true));

            panel.AddChild(new Image(Anchor.AutoLeft, new Vector2(16), portrait ?? new TextureRegion(this.Person.Portrait)));
            panel.AddChild(new Paragraph(Anchor.AutoInlineIgnoreOverflow, 74, title));
            panel.AddChild(new VerticalSpace(2));

            foreach (var c in children(group))
                panel.AddChild(c);

            if (canFinish != null) {
                panel.AddChild(new VerticalSpace(2));
                panel.AddChild(new Button(Anchor.AutoCenter, new Vector2(50, 12), Localization.Get(LnCategory.Ui, "Done")) {
                    OnPressed = _ => {
                        // onFinished runs before the group closes, so it can still read the
                        // panel's elements.
                        onFinished?.Invoke(panel);
                        group.Close(true);
                    },
                    AutoDisableCondition = _ => !canFinish(panel)
                });
            }

            // Opening a prompt pauses the game until the UI root is removed.
            var root = GameImpl.Instance.UiSystem.Add("ActionPrompt", group).SetPauseGame(true);
            // The first selectable element is focused so keyboard and gamepad input work at once.
            // If there is none, nothing is selected.
            root.SelectElement(group.GetChildren<Element>(e => e.CanBeSelected, true).FirstOrDefault());
            // The flag is cleared however the prompt closes, including by exit and not only by the
            // Done button.
            root.OnRemovedFromUi += _ => {
                this.PlayerPromptOpen = false;
            };
            // Set after the root is added, so the flag is true only while the prompt is in the UI
            // system.
            this.PlayerPromptOpen = true;

            return group;
        }

        /// <summary>
        /// Opens a prompt where the player can input Yes or No to confirm an actions, then go back.
        /// </summary>
        /// <param name="onYes">Called when the player hits the Yes button.</param>
        /// <param name="onNo">Called when the player hits the No button.</param>
        public CoveringGroup OpenYesNoPrompt(string title, System.Action onYes, System.Action onNo = null, TextureRegion portrait = null) {
            // Yes and No prompts have no Done button and cannot be exited. The player has to pick
            // one of the two.
            return this.OpenPlayerPrompt(title, null, null, false, g => new Button[]{
                new Button(Anchor.AutoLeft, new Vector2(1, 12), Localization.Get(LnCategory.Ui, "Yes")) {
                    OnPressed = _ => {
                        onYes?.Invoke();
                        g.Close(true);
                    }
                },
                new Button(Anchor.AutoLeft, new Vector2(1, 12), Localization.Get(LnCategory.Ui, "No")) {
                    PositionOffset = new Vector2(0, 1),
                    OnPressed = _ => {
                        onNo?.Invoke();
                        g.Close(true);
                    }
                }
            }, portrait);
        }

        public CoveringGroup OpenTextPrompt(string title, Action<string> onFinished, Predicate<string> isNameValid = null, TextField.Rule rule = null, string defaultText = null, TextureRegion portrait = null) {
            var field = new TextField(Anchor.AutoLeft, new Vector2(1, 12), rule, null, defaultText) {TextColor = Color.Black};
            return this.OpenPlayerPrompt(title,
                _ => !string.IsNullOrWhiteSpace(field.Text) && (isNameValid == null || isNameValid(field.Text.Trim())),
                p => onFinished?.Invoke(field.Text.Trim()),
                false,
                _ => new []{field},
                portrait);
        }

        public CoveringGroup OpenChoicePrompt(ChoicePromptInfo info) {
            // The prompt title is looked up by the prompt's name and filled in with the person's
            // first name.
            return this.OpenPlayerPrompt(Localization.Get(LnCategory.ChoicePrompts, info.Name, this.Person.FirstName), null, null, false, g => info.CreatePromptContent(this.Person, g));
        }

        #endregion

        #region Action Helper Methods

        /// <summary>
        /// Let's the person speak alone. This takes place by using the Action's time as a reference, set by the action's constructor.
        /// On completion, this method returns true, and returns false until then.
        /// Notice that when using this method, ResetSpeech HAS to be called on action completion!
        /// </summary>
        /// <param name="speedMultiplier">Multiplier from 0.5 (slow) to 4 (fast)</param>
        /// <param name="emoteCategories">Emotion Category</param>
        /// <param name="totalAmount">Total amount of speeches</param>
        /// <param name="minimumSeconds">Minimum amount of seconds per emote duration</param>
        /// <param name="maximumSeconds">Maximum amount of seconds per emote duration</param>
        /// <param name="minimumBreakSeconds">Minimum amount of seconds per emote break</param>
        /// <param name="maximumBreakSeconds">Maximum amount of seconds per emote break</param>
        /// <param name="speakStyles">How the person is speaking</param>
        public bool SpeakAlone(GameTime time, float speedMultiplier, EmoteCategory emoteCategories,
            SpeakStyle speakStyles, int totalAmount = int.MaxValue, float minimumSeconds = 1f, float maximumSeconds = 3f,
            float minimumBreakSeconds = -0.5f, float maximumBreakSeconds = 1f) {
            // When speaking alone, the person is their own partner, so both turns use the same
            // categories and styles.
            return this.HandleSpeechOrThought(this.Person, time, speedMultiplier, emoteCategories, emoteCategories,
                speakStyles, speakStyles, totalAmount, minimumSeconds, maximumSeconds, minimumBreakSeconds, maximumBreakSeconds);
        }

        /// <summary>
        /// Lets the person think alone. This takes place by using the Action's time as a reference, set by the action's constructor.
        /// On completion, this method returns true, and returns false until then.
        /// Notice that when using this method, ResetSpeech HAS to be called on action completion!
        /// </summary>
        /// <param name="speedMultiplier">Multiplier from 0.5 (slow) to 4 (fast)</param>
        /// <param name="emoteCategories">Emotion Category</param>
        /// <param name="minimumSeconds">Minimum amount of seconds per emote duration</param>
        /// <param name="maximumSeconds">Maximum amount of seconds per emote duration</param>
        /// <param name="minimumBreakSeconds">Minimum amount of seconds per emote break</param>
        /// <param name="maximumBreakSeconds">Maximum amount of seconds per emote break</param>
        /// <param name="totalAmount">Total amount of thoughts</param>
        public bool ThinkAlone(GameTime time, float speedMultiplier, EmoteCategory emoteCategories,
            float minimumSeconds = 1f, float maximumSeconds = 3f, float minimumBreakSeconds = 0.5f,
            float maximumBreakSeconds = 2f, int totalAmount = int.MaxValue) {
            // Null speak styles mean emotes only, with no speech, which is what makes this a
            // thought.
            return this.HandleSpeechOrThought(this.Person, time, speedMultiplier, emoteCategories, emoteCategories,
                null, null, totalAmount, minimumSeconds, maximumSeconds, minimumBreakSeconds, maximumBreakSeconds);
        }

        /// <summary>
        /// Let's two people speak to each other. This takes place by using the Action's time as a reference, set by the action's constructor.
        /// On completion, this method returns true, and returns false until then.
        /// Notice that when using this method, ResetSpeech HAS to be called on action completion!
        /// </summary>
        /// <param name="partner">Partner to speak with</param>
        /// <param name="speedMultiplier">Multiplier from 0.5 (slow) to 4 (fast)</param>
        /// <param name="emoteCategories">Emotion Category of the person</param>
        /// <param name="partnerEmoteCategories">Emotion Category of the partner</param>
        /// <param name="speakStyles">How the person is speaking</param>
        /// <param name="partnerSpeakStyles">How the partner is speaking</param>
        /// <param name="totalAmount">Total amount of speeches</param>
        /// <param name="minimumSeconds">Minimum amount of seconds per emote duration</param>
        /// <param name="maximumSeconds">Maximum amount of seconds per emote duration</param>
        /// <param name="minimumBreakSeconds">Minimum amount of seconds per emote break</param>
        /// <param name="maximumBreakSeconds">Maximum amount of seconds per emote break</param>
        public bool SpeakInConversation(Person partner, GameTime time, float speedMultiplier, EmoteCategory emoteCategories,
            SpeakStyle speakStyles, EmoteCategory? partnerEmoteCategories = null, SpeakStyle? partnerSpeakStyles = null,
            int totalAmount = int.MaxValue, float minimumSeconds = 1f, float maximumSeconds = 3f, float minimumBreakSeconds = -0.5f,
            float maximumBreakSeconds = 1f) {
            // Partner categories and styles fall back to this person's own when not given.
            return this.HandleSpeechOrThought(partner, time, speedMultiplier, emoteCategories, partnerEmoteCategories ?? emoteCategories,
                speakStyles, partnerSpeakStyles ?? speakStyles, totalAmount, minimumSeconds, maximumSeconds, minimumBreakSeconds,
                maximumBreakSeconds);
        }

        /// <summary>
        /// Resets all speech and toughts, including their counters
        /// </summary>
        public void ResetSpeech() {
            // Stops any running speech and emote, then clears the counter and break, so the next
            // talk starts fresh with this person's turn.
            this.Person.StopSpeaking();
            this.Person.StopEmoting();
            this.emoteSpeechCounter = 0;
            this.emoteSpeechBreak = TimeSpan.Zero;
        }

        /// <summary>
        /// Let's the person face his partner.
        /// Returns true when the person was turned to face the partner, and false otherwise.
        /// </summary>
        /// <param name="partner">Partner to face</param>
        public bool FacePartner(Person partner) {
            // Turning happens only when every occupied furniture entry allows it and the two
            // people are not on the same spot. Equal positions would give no direction.
            if (!this.Person.OccupiedFurniture.All(o => o.Item3) || this.Person.VisualPosition == partner.VisualPosition)
                return false;
            
            // The offset is snapped to one of four directions.
            this.Person.Rotation = MLEM.Misc.Direction2Helper.To90Direction(partner.VisualPosition - this.Person.VisualPosition);
            return true;
        }

        /// <summary>
        /// Checks if the persons need is full.
        /// </summary>
        /// <param name="type">Need type to check</param>
        /// <param name="person">Person to check (defaults to the action's person)</param>
        /// <returns>Completion type depending if the need is full.</returns>
        public CompletionType CompleteIfNeedFull(NeedType type, Person person = null) {
            person ??= this.Person;
            // Any value below 100% keeps the action active. Only a completely full need completes
            // it.
            return person.GetNeedPercentage(type) < 1 ? CompletionType.Active : CompletionType.Completed;
        }

        /// <summary>
        /// Checks if the time of the action is up. Can be used in combination with SpeakAlone, GoToObject or FulfillNeed.
        /// If this trigger returns true, it's recommended to finish off the action, and complete it.
        /// </summary>
        /// <param name="time">Timespan to play action for</param>
        /// <param name="efficiencyMatters">If the Action's time depends on the Person's efficiency of the action</param>
        /// <param name="skill">Skill to use for the efficient timing</param>
        /// <param name="levelModifier">Modifier to scale the multiplier depending on the skill's level (only used in combination with Efficiency)</param>
        /// <param name="autoOnly">Don't do anything if this is a player-initiated action</param>
        /// <returns>Completion type depending if the time is up.</returns>
        public CompletionType CompleteIfTimeUp(TimeSpan time, bool efficiencyMatters = false, SkillType skill = null, float levelModifier = 0.1f, bool autoOnly = false) {
            // With autoOnly set, an action started by the player never times out here.
            if (autoOnly && !this.StartedAutomatically)
                return CompletionType.Active;

            // The duration is divided by the efficiency modifier. A modifier of 2 turns 10 minutes
            // into 5, and 0.5 turns it into 20.
            if (efficiencyMatters)
                time /= this.Person.GetEfficiencyModifier(1, this.Info, skill, levelModifier);
            // The comparison is strict, so the action completes only once the time has been
            // passed, not when it is equal.
            return this.InProgressTime > time ? CompletionType.Completed : CompletionType.Active;
        }

        /// <summary>
        /// Checks if the persons emotion matches the provided one.
        /// If this trigger returns true, it's recommended to finish off the action, and cancel it.
        /// </summary>
        /// <param name="emotions">Emotions to check</param>
        /// <returns>Completion type depending if the emotion matches the person</returns>
        public CompletionType CancelIfEmotional(params EmotionType[] emotions) {
            // An empty list would never match, so it is rejected rather than silently never
            // cancelling.
            if (emotions.Length == 0)
                throw new ArgumentOutOfRangeException(nameof(emotions));
            
            return !emotions.Contains(this.Person.Emotion) ? CompletionType.Active : CompletionType.Canceled;
        }
        
        /// <summary>
        /// Lets the person sit in a chair.
        /// </summary>
        /// <param name="chair">Chair to sit on</param>
        /// <param name="speedMultiplier">Multiplier from 0.5 (slow) to 4 (fast)</param>
        /// <param name="spot">Spot to place person on - leave null to search a free spot</param>
        /// <returns>If the person has sat down</returns>
        public bool Sit(Furniture chair, float speedMultiplier, ActionSpot spot = null) {
            // Without a given spot, a free spot is looked up for the person's seat category. A
            // null chair or no free spot both end with false.
            spot ??= chair?.GetFreeActionSpot(this.Person, GetSeatCategory(this.Person)).Item1;
            if (spot == null)
                return false;

            // The person takes the spot before the pose and need restore are applied.
            this.Person.OccupyActionSpot(chair, spot, true);
            this.Person.CurrentPose = Pose.Sitting;
            
            // Energy is restored through the action's info at the given speed multiplier.
            this.Person.RestoreNeed(NeedType.Energy, 0.25f, this.Info, speedMultiplier
            );
            
            return true;
        }

        public IEnumerable<Action> GetChildren(bool regardGrandchildren = false) {
            IEnumerable<Action> children = this.Children;

            // Grandchildren are collected depth-first by recursion. The result is lazy, so it
            // reflects the child sets at enumeration time.
            if (regardGrandchildren)
                foreach (Action c in this.Children)
                    children = children.Concat(c.GetChildren(true));
            
            return children;
        }

        public T GetChild<T>(Guid id, bool regardGrandchildren = false) where T : Action {
            // Returns the first match of both type and id, or null when none matches.
            foreach (var c in this.GetChildren(regardGrandchildren))
                if (c is T t && t.Id == id)
                    return t;
            return null;
        }
        #endregion
        
        #region Internal Methods
        
        /// <summary>
        /// Lets the person(s) speak.
        /// </summary>
        /// <param name="partner">Partner to speak with</param>
        /// <param name="speedMultiplier">Multiplier from 0.5 (slow) to 4 (fast)</param>
        /// <param name="personEmoteCategories">Emotion Category of the person</param>
        /// <param name="partnerEmoteCategories">Emotion Category of the partner</param>
        /// <param name="personSpeakStyles">How the person is speaking</param>
        /// <param name="partnerSpeakStyles">How the partner is speaking</param>
        /// <param name="totalAmount">Total amount of speeches</param>
        /// <param name="minimumSeconds">Minimum amount of seconds per emote duration</param>
        /// <param name="maximumSeconds">Maximum amount of seconds per emote duration</param>
        /// <param name="minimumBreakSeconds">Minimum amount of seconds per emote break</param>
        /// <param name="maximumBreakSeconds">Maximum amount of seconds per emote break</param>
        private bool HandleSpeechOrThought(Person partner, GameTime time, float speedMultiplier, EmoteCategory personEmoteCategories,
            EmoteCategory partnerEmoteCategories, SpeakStyle? personSpeakStyles, SpeakStyle? partnerSpeakStyles, int totalAmount,
            float minimumSeconds = 1f, float maximumSeconds = 3f, float minimumBreakSeconds = -0.5f, float maximumBreakSeconds = 1f) {
            // If the person who spoke last still speaks, wait
            var speaking = this.emoteSpeechCounter % 2 != 0 ? this.Person : partner;
            // Even counter values belong to this.Person and odd ones to the partner, and the
            // counter is raised right after someone starts. An odd counter therefore means
            // this.Person spoke last, and nothing more happens until their emote and speech have
            // ended.
            if (speaking.CurrentEmote != null || speaking.CurrentSpeakStyle != null)
                return false;

            // If the action still has to wait for the break, wait
            if (this.emoteSpeechBreak > TimeSpan.Zero) {
                // The break shrinks by scaled game time, so at a multiplier of 2 a one-second
                // break is over after half a second of game time. Each call here returns false, so
                // the next speech starts on a later update at the earliest.
                this.emoteSpeechBreak -= time.ElapsedGameTime * speedMultiplier;
                return false;
            }

            // If the action has enough speeches, complete the action
            if (this.emoteSpeechCounter >= totalAmount)
                return true;

            // Let the person with the counter speak / think
            if (this.emoteSpeechCounter % 2 == 0)
                this.Person.DisplayEmoteAndSpeak(personEmoteCategories, personSpeakStyles, minimumSeconds, maximumSeconds);
            else
                partner.DisplayEmoteAndSpeak(partnerEmoteCategories, partnerSpeakStyles, minimumSeconds, maximumSeconds);

            // Increase counter, and setup a new break
            this.emoteSpeechCounter++;
            // The break range may dip below zero. With the speech defaults of -0.5 to 1 second,
            // about a third of draws are zero or less, so the next line follows with no pause.
            this.emoteSpeechBreak = TimeSpan.FromSeconds(Random.NextSingle(minimumBreakSeconds, maximumBreakSeconds));
            return false;
        }

        #endregion
        
        #region Statics

        /// <summary>
        /// One shared generator is used by all actions for breaks and argument picks.
        /// </summary>
        public static readonly Random Random = new Random();

        /// <summary>
        /// Used by any action where an object needs to be picked up and put down at another place:<br/>
        /// If the action's object is already the goal object that meets the conditions, go there. If that goal object is not set, but match the conditions go there.
        /// If the action's objects match the goal parent conditions, try finding a free action spot and go there.<br/>
        /// Else search for a random goal object that meets the conditions and go there, then put down there.
        /// </summary>
        public static IEnumerable<Action> PickUpAndGoTo(ActionInfo info, ObjectCategory expectedParent, ObjectCategory expectedItem, bool putDown = true)
            => PickUpAndGoTo(info, f => f.Type.HasCategory(expectedParent), f => f.Type.HasCategory(expectedItem), putDown);

        public static IEnumerable<Action> PickUpAndGoTo(ActionInfo info, Func<Furniture, bool> isParentValid, Func<Furniture, bool> isItemValid, bool putDown = true) {
            Furniture furniture = info.GetActionObject<Furniture>(true);
            ActionType putDownAction = putDown ? ActionType.PutDown : ActionType.GoHere;
            
            // Is already a valid item that is on a valid parent > go there
            if (isItemValid(furniture) && furniture.ParentFurniture != null && isParentValid(furniture.ParentFurniture)) {
                ActionInfo spot = furniture.ParentFurniture.GetFreeActionSpotInfo(info.Person);
                if (spot != null)
                    yield return ActionType.GoHere.Construct<Action>(spot);
            }
            // If the object is the valid parent, search for a free action spot
            else if (!isItemValid(furniture) && isParentValid(furniture)) {
                ActionInfo spot = info.ToFreeActionSpot();
                if (spot != null)
                    yield return putDownAction.Construct<Action>(spot);
            }
            // Search for a valid parent, and go there if found
            else {
                // When putting down, only furniture with a free object spot for this item's type
                // is considered. The search is centred on the item, not on the person.
                var parent = FindAllFreeFurniture(info.Person, objectSpotType: putDown ? furniture.Type : null, map: furniture.Map, position: furniture.Position)
                    .FirstOrDefault(isParentValid);
                ActionInfo goalSpot = parent?.GetFreeActionSpotInfo(info.Person);
                if (goalSpot != null) {
                    // Without a put-down, the chosen parent is kept on the info as an auxiliary
                    // object.
                    if (!putDown)
                        info.AddAuxiliaryObject(parent);

                    // The pick-up step is skipped when the person is already holding this
                    // furniture.
                    if (furniture != info.Person.GetHeldObject<Furniture>(true)) // If the furniture isn't already held, pick it up
                        yield return ActionType.PickUp.Construct<Action>(info);
                    yield return putDownAction.Construct<Action>(goalSpot);
                }
            }
        }
        
        /// <summary>
        /// Finds a valid chair, which belongs to the given object as its parent
        /// </summary>
        public static (Furniture furniture, ActionSpot spot, Direction2 direction) GetFreeChair(Person person, Furniture deskObject) {
            // Gives the default tuple when the desk has no parent or no parent object spot.
            return deskObject?.ParentFurniture == null || deskObject.ParentObjectSpot == null
                ? default
                : GetFreeChairs(person, deskObject.ParentFurniture, d => deskObject.Type.Settings.ActionSpots.Any(s => s.GetValidDirections(deskObject.Rotation).Contains(d.Opposite())))
                    .FirstOrDefault(c => GetTableSpot(c.furniture, c.spot).Item2 == deskObject.ParentObjectSpot);
        }

        /// <summary>
        /// Gets all valid chairs from the given table
        /// </summary>
        public static IEnumerable<(Furniture furniture, ActionSpot spot, Direction2 direction)> GetFreeChairs(Person person, Furniture table, Func<Direction2, bool> canSitThisWay = null) {
            ObjectCategory category = GetSeatCategory(person);
            // The table itself is included, so a table that is also a seat is offered too.
            foreach (Furniture chair in table.GetChildren<Furniture>().Append(table)) {
                if (chair.Type.HasCategory(category)) {
                    foreach ((ActionSpot spot, Direction2 direction) in chair.GetFreeActionSpots(person, category)) {
                        // Compared with false, so a null predicate allows every direction.
                        if (canSitThisWay?.Invoke(spot.GetVisualDirection(chair.Rotation)) == false)
                            continue;
                        yield return (chair, spot, direction);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the sitting category for the given person. Younger people sit on baby sittables
        /// </summary>
        public static ObjectCategory GetSeatCategory(Person person)
            => person.Age >= AgeGroup.Child ? ObjectCategory.Chair : ObjectCategory.BabySittable;

        /// <summary>
        /// Finds all people that are free for a person to interact with.
        /// </summary>
        /// <param name="person">the person initiating</param>
        /// <param name="type">the action type that's going to happen (can be null)</param>
        /// <param name="map">the map in which to search</param>
        /// <param name="position">from which position to start querying (if null, defaults to the person's position)</param>
        /// <param name="floor">the floor to restrict querying to (if null, defaults to the person's floor)</param>
        /// <param name="radius">the radius around the position in which to search</param>
        /// <param name="ignoreVisibility">if visibility conditions should be ignored</param>
        /// <param name="ignoreNeeds">if need conditions should be ignored and to allow people with low needs</param>
        /// <param name="needsFreeActionSpot">if we should only allow people with free action spots close enough</param>
        public static IEnumerable<Person> FindAllFreePeople(Person person, ActionType type = null, Map map = null, Vector2? position = null, float? floor = null, float? radius = null, bool ignoreVisibility = false, bool ignoreNeeds = false, bool needsFreeActionSpot = true)
            => FindAllFreeObjects<Person>(person, ObjectCategory.People, radius, map, position, floor, ignoreVisibility)
                .Where(p => {
                    // With needsFreeActionSpot, people without a free talking spot next to them
                    // are left out.
                    if (needsFreeActionSpot && !p.GetFreeTalkingSpots(person).Any())
                        return false;

                    // Every current action of the other person must accept a conversation of this
                    // type.
                    if (!p.CurrentActions.All(a => a.CanEnqueueConversation(person, type)))
                        return false;

                    // Skip persons with needs below 30%
                    return ignoreNeeds || p.Needs.Values.All(n => n.Percentage >= 0.3f);
                });

        /// <summary>
        /// Finds all furniture items that can be freely interacted with from the number of categories.
        /// </summary>
        /// <param name="person">the person initiating</param>
        /// <param name="categories">the categories to search from (can be null)</param>
        /// <param name="objectSpotType">an optional type that item spots can have</param>
        /// <param name="needsFreeActionSpot">if we should only allow furniture with free action spots</param>
        /// <param name="map">the map in which to search</param>
        /// <param name="position">from which position to start querying (if null, defaults to the person's position)</param>
        /// <param name="floor">the floor to restrict querying to (if null, defaults to the person's floor)</param>
        /// <param name="radius">the radius around the position in which to search</param>
        /// <param name="allowBroken">if broken objects should be searched for</param>
        /// <param name="ignoreVisibility">if visibility conditions should be ignored</param>
        public static IEnumerable<Furniture> FindAllFreeFurniture(Person person, ObjectCategory categories = null, FurnitureType objectSpotType = null, bool needsFreeActionSpot = true, Map map = null, Vector2? position = null, float? floor = null, float? radius = null, bool allowBroken = false, bool ignoreVisibility = false)
            => FindAllFreeObjects<Furniture>(person, categories ?? ObjectCategory.Nothing, radius, map, position, floor, ignoreVisibility)
                .Where(f => {
                    // The free action spot is checked against the same categories used for the
                    // search.
                    if (needsFreeActionSpot && f.GetFreeActionSpot(person, categories).Item1 == null)
                        return false;

                    // Broken furniture is kept only when allowBroken is set.
                    if (!allowBroken && f is BreakableFurniture bo && bo.Broken)
                        return false;

                    // With an object spot type, the furniture must have a free spot for that type.
                    return objectSpotType == null || f.GetFreeObjectSpot(objectSpotType) != null;
                });

        /// <summary>
        /// Finds all walls in the given area that have a free action spot.
        /// </summary>
        /// <param name="person">the person initiating</param>
        /// <param name="map">the map in which to search</param>
        /// <param name="position">the position to query from</param>
        /// <param name="floor">the floor to query objects from</param>
        /// <param name="radius">the radius around the position to query from</param>
        /// <param name="ignoreVisibility">if visibility conditions should be ignored</param>
        public static IEnumerable<T> FindAllFreeWalls<T>(Person person, Map map = null, Vector2? position = null, float? floor = null, float? radius = null, bool ignoreVisibility = false) where T : WallLike {
            Vector2 pos = position ?? person.Position;
            map ??= person.Map;

            // Visibility is checked on the lot at the wall's first position.
            return map.GetWalls<T>(GetAreaWithRadius(pos, radius))
                .Where(o => (ignoreVisibility || IsLotContentVisible(map.GetLot(o.Positions[0]), person, map, pos)) && o.GetFreeActionSpotInfo(map, person) != null)
                .OrderByDescending(o => o.Floor == (floor ?? person.Floor).Floor())
                .ThenBy(o => Vector2.DistanceSquared(pos, o.Positions[0].ToVector2() + Vector2.One / 2F));
        }

        /// <summary>
        /// Finds all free spots on the ground
        /// </summary>
        /// <param name="person">the person initiating</param>
        /// <param name="map">the map in which to search</param>
        /// <param name="position">from which position to start querying (if null, defaults to the person's position)</param>
        /// <param name="floor">the floor to restrict querying to (if null, defaults to the person's floor)</param>
        /// <param name="radius">the radius around the position in which to search</param>
        /// <param name="ignoreVisibility">if visibility conditions should be ignored</param>
        public static IEnumerable<(Point pos, int floor, Tile tile)> FindAllFreeGround(Person person, Map map = null, Vector2? position = null, float? floor = null, float? radius = null, bool ignoreVisibility = false) {
            Vector2 pos = position ?? person.Position;
            map ??= person.Map;

            var area = GetAreaWithRadius(pos, radius);
            // Sections can reach beyond the search square, so each tile is checked against the
            // area again.
            return map.GetSections(area, 0)
                .SelectMany(s => s.GetAllTiles())
                .Where(t => ((Rectangle) area).Contains(t.Pos) && (ignoreVisibility || IsLotContentVisible(map.GetLot(t.Pos), person, map, pos)) && map.IsFreeSpot(t.Pos, t.Floor))
                .OrderByDescending(t => t.Floor == (floor ?? person.Floor).Floor())
                .ThenBy(t => Vector2.DistanceSquared(pos, t.Pos.ToVector2() + Vector2.One / 2F));
        }

        /// <summary>
        /// Finds an object fitting the category constraints, and returns a generically created action info
        /// Uses the same parameters as <see cref="FindAllFreeFurniture"/>
        /// </summary>
        /// <returns>the object's action info, or null if no valid object could be found</returns>
        public static ActionInfo FindFreeFurniture(Person person, ObjectCategory categories, FurnitureType objectSpotType = null, Map map = null, Vector2? position = null, bool allowBroken = false, bool ignoreVisibility = false) =>
            FindAllFreeFurniture(person, categories, objectSpotType, ignoreVisibility: ignoreVisibility, map: map, position: position, allowBroken: allowBroken)?.FirstOrDefault()?.GetFreeActionSpotInfo(person, categories);

        /// <summary>
        /// Finds all potential action objects for the given context
        /// </summary>
        public static IEnumerable<ActionInfo> FindAllActionObjects(Person person, ActionType type, Map map = null, Vector2? position = null) {
            IEnumerable<object> objects = Enumerable.Empty<object>();
            if (type.Settings.Context.HasAllFlags(ObjectCategory.People))
                objects = objects.Concat(FindAllFreePeople(person, type, map, position));
            // A context of Nothing means the action targets the person themself.
            if (type.Settings.Context.HasAllFlags(ObjectCategory.Self) || type.Settings.Context == ObjectCategory.Nothing)
                objects = objects.Append(person);
            if (type.Settings.Context.HasAllFlags(ObjectCategory.Walls))
                objects = objects.Concat(FindAllFreeWalls<WallLike>(person, map: map, position: position));
            if (type.Settings.Context != ObjectCategory.Nothing)
                objects = objects.Concat(FindAllFreeFurniture(person, type.Settings.Context, needsFreeActionSpot: type.Settings.Ai.NeedsFreeActionSpot, map: map, position: position, allowBroken: true));
            if (type.Settings.Context.HasAllFlags(ObjectCategory.Ground))
                objects = objects.Concat(FindAllFreeGround(person, map: map, position: position).Cast<object>());

            // Each kind of result becomes action info. Walls are aimed at the centre of their
            // first tile and carry all their positions.
            return objects.Select(obj => obj switch {
                WallLike w => new ActionInfo(person, (map ?? person.Map).Info.Name, w.Positions[0].ToVector2() + Vector2.One / 2f, w.Floor, default, -1, w.Positions),
                (Point pos, int floor, Tile tile) => ActionInfo.FromLocation(person, map ?? person.Map, pos, floor),
                MapObject mo => ActionInfo.FromObjectGeneric(person, mo),
                _ => throw new InvalidOperationException()
            });
        }

        public static IEnumerable<ActionInfo> FindValidActionObjects(Person person, ActionType type, bool automatic = false, Map map = null, Vector2? position = null, bool allowInappropriate = false, bool allowInvalid = false) {
            foreach (ActionInfo info in FindAllActionObjects(person, type, map, position))
                if (allowInappropriate || !IsInappropriate(type, info))
                    if (allowInvalid || person.CanExecuteAction(type, info, automatic).Type == CanExecuteResult.ResultType.Valid)
                        yield return info;
        }

        /// <summary>
        /// Gets the best valid arguments for the given action and target if there are any, can be empty (but never null), or null if those arguments are not possible
        /// </summary>
        public static ActionArgument[] GetRandomValidArguments(ActionType type, ActionInfo info, bool automatic) {
            IEnumerable<ActionArgument> possibleArguments = type.GetPossibleArguments(info, automatic);
            if (possibleArguments == null)
                return null;

            // Only arguments that can run and have a priority above zero stay in the pool. The
            // priority is also the weight for the random pick.
            var validArguments = possibleArguments
                .Where(v => v.CanBeExecuted(info, true).Type == CanExecuteResult.ResultType.Valid)
                .Select(v => (v, v.GetPassivePriority(info.Person)))
                .Where(kv => kv.Item2 > 0f)
                .ToHashSet();

            // The upper bound of Random.Next is exclusive, so the count is 1 to MaximumArguments.
            // With a maximum of 3 it is 1, 2 or 3.
            ActionArgument[] arguments = new ActionArgument[Math.Min(Random.Next(1, type.Settings.MaximumArguments + 1), validArguments.Count)];
            // The drawn count is capped at the number of valid arguments, so no valid arguments
            // gives an empty array, not null. Null is kept for "arguments not possible at all".

            for (int i = 0; i < arguments.Length; i++) {
                var argument = Random.GetRandomWeightedEntry(validArguments, kv => kv.Item2);
                // The picked entry is removed so the same argument cannot be drawn twice.
                validArguments.Remove(argument);

                arguments[i] = argument.Item1;
            }

            return arguments;
        }

        /// <summary>
        /// Gets the table fitting the chair/given action spot.
        /// </summary>
        /// <param name="chair">Chair or table</param>
        /// <param name="actionSpot">Action spot for the table</param>
        public static (Furniture item, ObjectSpot obj) GetTableSpot(Furniture chair, ActionSpot actionSpot = null) {
            var table = chair.Type.HasCategory(ObjectCategory.Table) ? chair : chair.ParentFurniture;
            var pos = actionSpot?.GetLocation(chair) ?? chair.Position;
            // The table spot is the non-ground object spot nearest to the chair's action spot, or
            // to the chair itself when no spot is given.
            var spot = table?.Type.Settings.ObjectSpots.Where(s => !s.IsOnGround).MinBy(s => Vector2.DistanceSquared(pos, s.GetLocation(table)));

            // Gives the default tuple when there is no table or it has no usable spot.
            return spot == null ? default : (table, spot);
        }

        public static void InvokeForBoth(Person person, Person other, Action<Person, Person> action) {
            // Runs the action once in each direction, so both people get the same effect.
            action(person, other);
            action(other, person);
        }

        /// <summary>
        /// Both actions must accept each other. A one-sided yes is not enough.
        /// </summary>
        public static bool CanMultitask(Action a1, Action a2) => a1.CanMultitask(a2) && a2.CanMultitask(a1);

        public static bool IsInappropriate(ActionType type, ActionInfo info) {
            // An action counts as inappropriate only if all of these hold: its settings say so,
            // the lot is residential, it is not the person's home lot, and no household member
            // there is dated by the person or has a friend percentage of at least 0.85.
            return type.Settings.IsInappropriateElsewhere?.Invoke(info) == true && info.Lot?.Type.IsResidential == true && info.Lot != info.Person.HomeLot &&
                   info.Lot?.Household?.Members.Select(m => info.Person.GetRelationship(m, false)).Any(r => r != null && (r.Dating || r.FriendPercentage >= 0.85f)) != true;
        }

        /// <summary>
        /// Logic behind restricting the visibility of objects from different lots
        /// </summary>
        public static bool IsLotContentVisible(Lot lot, Person person, Map map = null, Vector2? position = null) {
            // Objects outside any lot are visible only if the person has no last visited lot, or
            // if the query position is itself outside every lot.
            if (lot == null)
                return person.LastVisitedLot == null || (map ?? person.Map).GetLot((position ?? person.Position).ToPoint()) == null;

            // Content on a lot the person is not on is never visible, whatever the household.
            if (lot != person.LastVisitedLot)
                return false;

            // A person outside the current household sees a residential lot only when invited in
            // or when it is their home lot. Non-residential lots are always visible to them.
            if (!person.IsCurrentHousehold)
                return person.WasInvitedIn || !lot.Type.IsResidential || lot == person.HomeLot;

            return GameImpl.Instance.IsLotVisible(lot);
        }

        private static IEnumerable<T> FindAllFreeObjects<T>(Person person, ObjectCategory categories, float? radius, Map map, Vector2? position, float? floor, bool ignoreVisibility) where T : MapObject {
            Vector2 pos = position ?? person.Position;
            // Fractional floors are rounded down before comparing.
            int fl = (floor ?? person.Floor).Floor();

            map ??= person.Map;
            var personRoom = map.GetRoom(pos.ToPoint(), fl);
            // Objects are ranked by AI priority first, then same room, then same floor, then
            // nearest.
            return map.GetObjects<T>(GetAreaWithRadius(pos, radius))
                .Where(o => (o.HasCategory(person, categories)) && (ignoreVisibility || IsLotContentVisible(o.CurrentLot, person, map, pos)))
                .OrderByDescending(o => o.GetAiPriority(person, categories))
                .ThenByDescending(o => o.CurrentRoom == personRoom)
                .ThenByDescending(o => o.Floor.Floor() == fl)
                .ThenBy(o => Vector2.DistanceSquared(pos, o.Position));
        }

        private static MLEM.Misc.RectangleF GetAreaWithRadius(Vector2 pos, float? radius) {
            // With no radius, the search uses 32 tiles in each direction. Inflating a zero-size
            // rectangle at (10, 10) by 32 gives a 64 by 64 square from (-22, -22) to (42, 42).
            float r = radius ?? 32;
            var area = new MLEM.Misc.RectangleF(pos, Vector2.Zero);
            area.Inflate(r, r);
            return area;
        }

        #endregion
    }
}
