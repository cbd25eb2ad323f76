/*
 * Handles the life-cycle side of a person: what changes when they move to a new age group,
 * repairing outfits, cleaning up after a failing action, and building a random new person. It also
 * covers emotion, memories, speech sounds, spot checks and drawing. When an age change or clothes
 * repair happens, every outfit is walked in index order. The first outfit is always fixed first,
 * because later outfits copy hair, facial hair or body-part layers from it. The emotion shown is
 * computed lazily: a change to the emotion modifiers only sets emotionDirty, and
 * RecalculateEmotion later rebuilds the cached emotion and amount and clears the flag. Create
 * picks one style preference up front, and that choice weights the name, pronouns, clothes,
 * pregnancy ability and voice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DynamicEnums;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Cameras;
using MLEM.Data;
using MLEM.Data.Content;
using MLEM.Extensions;
using MLEM.Formatting;
using MLEM.Misc;
using MLEM.Pathfinding;
using MLEM.Textures;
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

namespace TinyLife.Objects
{
    /// <summary>
    /// A human in the game, controllable by the player.
    /// </summary>
    public partial class Person : MapObject, IUpdatingObject
    {
        /// <summary>
        /// Called when the age group of this person changes (for example, when a baby grows into a child). This doesn't trigger on loading or level-ups.
        /// </summary>
        /// <param name="lastAge">The last age of this person before being re-aged.</param>
        protected virtual void OnAgeChanged(AgeGroup lastAge)
        {
            ProgramConfig.Logger.Info($"Changing age of {this.FullName} from {lastAge} to {this.Age}");
            // The day counter restarts, so time spent in the previous age group does not carry
            // into the new one.
            this.CurrentAgeDays = 0;
            this.CurrentPose = this.Age.GetDefaultPose();
            this.DiaperDirty = false;
            for (var i = 0; i < this.Outfits.Count; i++)
            {
                var outfit = this.Outfits[i];
                var intentions = outfit.Intentions;
                // The style is read before any item is replaced, so the new picks keep the look
                // the outfit already had.
                var sp = outfit.GetMostFittingStyle();
                // A layer is refreshed if it is empty or its item does not allow the new age.
                // Later outfits copy hair and facial hair from outfit 0, which this loop has
                // already updated because it runs first.
                foreach (var layer in Clothes.Layers)
                    if (!outfit.Clothes.TryGetValue(layer, out var worn) || !worn.Type.Ages.HasFlag(this.Age))
                        if (layer is ClothesLayer.FacialHair or ClothesLayer.Hair && i > 0) // copy facial hair and hair from the first outfit
                        {
                            // The copy gets its own colour array through ToArray, so recolouring
                            // one outfit's hair leaves the first outfit unchanged.
                            if (this.Outfits[0].Clothes.TryGetValue(layer, out var hair))
                                outfit.Clothes[layer] = new WornClothes(hair.Type, hair.Colors.ToArray());
                            else
                                outfit.Clothes.Remove(layer);
                        }
                        else
                            outfit.SetRandomClothesItem(Random, this, layer, intentions, sp, layer.IsPartOfPerson());
                outfit.EnsureIntentionsMatch(i);
            }

            this.SetAnimationsFromLooks();
            this.PersonalityTypes.RemoveWhere(t => !t.AllowedAges.HasFlag(this.Age));
            // Major personalities are trimmed from the end until the age's limit is met. For
            // example, three majors with a limit of one removes the last two in enumeration order
            // and keeps the first.
            while (this.PersonalityTypes.Count(t => t.Category == PersonalityType.TypeCategory.Major) > PersonalityType.MaxMajorsPerPerson[this.Age])
                this.PersonalityTypes.Remove(this.PersonalityTypes.Last(t => t.Category == PersonalityType.TypeCategory.Major));

            if (this.LifeGoal != null && !this.LifeGoal.Goal.AllowedAges.HasFlag(this.Age))
                this.LifeGoal = null;
            // The second argument to AddJob is passed through as is. Every age other than Child
            // loses the primary school job.
            if (this.Age == AgeGroup.Child)
                this.AddJob(JobType.PrimarySchoolStudent, 2);
            else
                this.RemoveJob(JobType.PrimarySchoolStudent);

            var rews = new List<string>();
            // The loop works on a snapshot because it removes entries from Skills and may add new
            // ones through GetSkill, and a dictionary cannot be changed while it is being
            // enumerated.
            foreach (var skill in this.Skills.Values.ToArray())
            {
                // Each skill type may grant one personality based on the old and new age. A null
                // result means no reward.
                var reward = skill.Type.RewardPersonality?.Invoke((skill, lastAge, this.Age));
                if (reward != null)
                {
                    this.PersonalityTypes.Add(reward);
                    rews.Add(Localization.Get(LnCategory.Ui, "AgeUpRewardPersonality", Localization.Get(LnCategory.Personalities, reward.Name)));
                }

                var skillRews = skill.Type.RewardSkills?.Invoke((skill, lastAge, this.Age));
                if (skillRews != null)
                {
                    foreach (var (rewSkill, rewLevel) in skillRews)
                    {
                        // Reward entries with a null skill or a level of zero or less are ignored.
                        // Passing true to GetSkill can still return null, and that entry is
                        // skipped too.
                        if (rewSkill == null || rewLevel <= 0)
                            continue;
                        var active = this.GetSkill(rewSkill, true);
                        if (active == null)
                            continue;
                        // A reward only raises a skill, never lowers it. For example, a level 2
                        // skill with a level 4 reward becomes level 4 with its progress set to 0.
                        // A level 5 skill with the same reward is left alone and no message is
                        // added.
                        if (active.Level < rewLevel)
                        {
                            active.Level = rewLevel;
                            active.PointsToNextLevel = 0;
                            rews.Add(Localization.Get(LnCategory.Ui, "AgeUpRewardSkill", Localization.Get(LnCategory.Skills, rewSkill.Name), rewLevel));
                        }
                    }
                }

                // The skill's own rewards are handed out before it is dropped for no longer
                // fitting the age, so a skill being removed still pays out.
                if (!skill.Type.RequiredAges.HasFlag(this.Age))
                    this.Skills.Remove(skill.Type.Name);
            }

            // All reward lines are joined into one notification, each on its own line starting
            // with "- ". Only people in the current household get it.
            if (rews.Count > 0 && this.IsCurrentHousehold)
                Notifications.Add(this, Localization.Get(LnCategory.Ui, "AgeUpRewards", this.FirstName, string.Join('\n', rews.Select(s => "- " + s))), NotifType.VeryPositive);

            // Babies, and any age below them, lose their life goal and every job. Jobs is copied
            // first because RemoveJob changes it.
            if (this.Age <= AgeGroup.Baby)
            {
                this.LifeGoal = null;
                foreach (var job in this.Jobs.ToArray())
                    this.RemoveJob(job.Type);
            }
        }
        /// <summary>
        /// Brings every outfit to a wearable state: the outfit index is in range, at least one
        /// outfit exists, and invalid items are replaced.
        /// </summary>
        public virtual void ValidateClothes()
        {
            // The index is reset before an empty list gets its first outfit, so index 0 is valid
            // once the outfit has been added.
            if (this.CurrentOutfitIndex < 0 || this.CurrentOutfitIndex >= this.Outfits.Count)
                this.CurrentOutfitIndex = 0;
            if (this.Outfits.Count <= 0)
                this.Outfits.Add(new Outfit());
            for (var i = 0; i < this.Outfits.Count; i++)
            {
                var outfit = this.Outfits[i];
                // This records layers dropped because their item failed Validate. Those layers are
                // refilled even if they can be taken off, while layers that were simply empty and
                // removable stay empty.
                var removed = new HashSet<ClothesLayer>();
                foreach (var layer in Clothes.Layers)
                    if (outfit.Clothes.TryGetValue(layer, out var worn) && !worn.Validate())
                    {
                        outfit.Clothes.Remove(layer);
                        removed.Add(layer);
                    }

                foreach (var layer in Clothes.Layers)
                    if (!outfit.Clothes.ContainsKey(layer))
                    {
                        // In later outfits, body-part layers are taken straight from outfit 0,
                        // which the loop has already repaired. Any other missing layer is rolled
                        // at random only if it was just removed or cannot be taken off.
                        if (i != 0 && layer.IsPartOfPerson())
                            outfit.Clothes[layer] = this.Outfits[0].Clothes[layer];
                        else if (removed.Contains(layer) || !layer.CanTakeOff())
                            outfit.SetRandomClothesItem(Random, this, layer, ClothesIntention.None);
                    }

                outfit.EnsureIntentionsMatch(i);
            }
        }
        /// <summary>
        /// Recovers from an action that threw: the error is logged, all actions are cancelled with
        /// notification, any held furniture is unlinked from the map and put into household
        /// storage, and an error notification is shown.
        /// </summary>
        internal void HandleActionException(string name, Exception e)
        {
            ProgramConfig.Logger.Error("The action " + name + " threw an error for " + this.FullName, e);
            this.ClearAllActions(true);
            // If the person has no household, the furniture is still unlinked but is not stored
            // anywhere.
            if (this.GetHeldObject<Furniture>(true) is { } f)
            {
                f.RemoveAndUnlink();
                this.Household?.FurnitureStorage.Add(f);
            }
            SaveHandler.AddErrorNotification("ActionException", this.FullName);
        }
        internal void ClearAllActions(bool notify = true)
        {
            // Every action gets a Canceled completion before the lists are cleared. An exception
            // from one handler is swallowed, so the other handlers still run and the clearing
            // still happens.
            if (notify)
                foreach (var action in this.AllActions)
                    try { this.OnActionCompleted(action, CompletionType.Canceled); } catch { }

            this.ActionQueue.Clear();
            this.CurrentActions.Clear();
            this.OnActionsChanged?.Invoke(this);
        }
        /// <summary>
        /// Looks up localized pronouns and a localized "first,last" name under a key made from the
        /// slugified current full name.
        /// </summary>
        internal void Localize()
        {
            var slugId = (this.FirstName + this.LastName).Slugify();
            this.Pronouns = Localization.Get(LnCategory.Names, slugId + "Pronouns");
            var ln = Localization.Get(LnCategory.Names, slugId + "FirstLast").Split(',');
            // The name is only replaced when the string splits into exactly two parts. For
            // example, "A , B" gives first name "A" and last name "B".
            if (ln.Length == 2)
            {
                var (fn, last) = (ln[0].Trim(), ln[1].Trim());
                this.FirstName = fn;
                this.LastName = last;
            }
        }
        internal bool IsOccupying(Furniture furniture, ActionSpot furnitureSpot, bool visualOnly, bool includeGroup)
        {
            // A match needs the furniture's Id and the spot's index within the furniture's
            // ActionSpots. Group occupations only count when includeGroup is set.
            bool checker((Guid furniture, int spot, bool isGroup) occupied)
                => (includeGroup || !occupied.isGroup) && occupied.furniture == furniture.Id && occupied.spot == Array.IndexOf(furniture.Type.Settings.ActionSpots, furnitureSpot);
            // The visual check looks at the single visually occupied spot. Otherwise any entry in
            // occupiedFurniture can match.
            return visualOnly ? checker(this.visuallyOccupiedSpot) : this.occupiedFurniture.Any(checker);
        }

        #region Emotion
        private void RecalculateEmotion()
        {
            // Sums the modifier amounts in one group.
            static int TotalAmount<T>(IGrouping<T, EmotionModifier.Instance> group) => group.Sum(m => m.Amount);

            // Modifiers are first grouped by the category of the emotion they cause.
            var groups = this.EmotionModifiers.GroupBy(m => m.Type.GetCausedEmotion(this).Category);
            // The category with the largest total wins, and on a tie the lower category value
            // wins.
            var picked = groups.OrderByDescending(g => TotalAmount(g)).ThenBy(g => (int)g.Key).FirstOrDefault();
            // Within the winning category, the emotion with the largest total is chosen. For
            // example, category A with emotion X at 3 and Y at 2 (total 5) beats category B at 4,
            // and the result is X with amount 3. With no modifiers the result is Fine with amount
            // 0.
            var (value, amount) = picked == null ? (EmotionType.Fine, 0) : picked.GroupBy(m => m.Type.GetCausedEmotion(this)).Select(m => (m.Key, TotalAmount(m))).MaxBy(kv => kv.Item2);
            // The event only fires when the emotion itself changes. The amount is always updated.
            if (value != this.emotionCache)
            {
                this.emotionCache = value;
                this.OnEmotionChanged?.Invoke(this);
            }
            this.emotionAmountCache = amount;
            this.emotionDirty = false;
        }
        private void InvokeOnEmotionModifiersChanged(EmotionModifier.Instance instance, bool removed)
        {
            this.OnEmotionModifiersChanged?.Invoke(instance, removed);
            // Marking the emotion dirty defers the recalculation instead of doing it on every
            // modifier change.
            this.emotionDirty = true;

            // Current goals are triggered with EmotionLost or EmotionGained, depending on whether
            // the modifier was removed.
            IGoalTriggerable.Trigger(this.GetCurrentGoals(), instance, removed ? GoalTrigger.EmotionLost : GoalTrigger.EmotionGained, true, instance, 1f);
        }
        #endregion

        private void UpdateHeldPosition()
        {
            if (this.GetHeldObject<MapObject>(true) is not { } o)
                return;
            // Held furniture uses the held rotation if one is set, otherwise the person's
            // rotation, snapped through GetBestRotation. Any held object then follows the person's
            // visual position and floor.
            if (o is Furniture f)
                f.Rotation = f.Type.GetBestRotation(this.HeldObjectRotation ?? this.Rotation);
            o.Position = this.VisualPosition;
            o.Floor = this.Floor;
        }
        private void AddMemory(Memory memory)
        {
            // A type's list is created on its first memory, so Memories only holds types that have
            // entries.
            if (!this.Memories.TryGetValue(memory.Type.Name, out var list))
            {
                list = new List<Memory>();
                this.Memories.Add(memory.Type.Name, list);
            }

            // Every memory of a type that needs updates is added to the updating list.
            if (memory.Type.ConstructedType != null)
                this.UpdatingMemories.Add(memory);
            list.Add(memory);
        }

        /// <summary>
        /// Collects sounds for every flag in SpeakStyles that is set in style, which lets combined
        /// styles draw from several pools.
        /// </summary>
        public static SoundEffect GetRandomSpeakSound(VoiceStyle voice, SpeakStyle style = SpeakStyle.Neutral, List<SoundEffect> avoid = null, TimeSpan? maxLength = null)
        {
            var allowed = new List<SoundEffect>();
            foreach (var sp in SpeakStyles)
                if (style.HasFlag(sp) && SpeakSounds.TryGetValue((voice, sp), out var sounds))
                    foreach (var s in sounds)
                    {
                        // A sound whose length equals maxLength is also excluded.
                        if (maxLength.HasValue && s.Duration >= maxLength.Value)
                            continue;
                        if (avoid == null || !avoid.Contains(s))
                            allowed.Add(s);
                    }

            // Returns null when the filters leave nothing to choose from.
            if (allowed.Count <= 0)
                return null;

            return Random.GetRandomEntry(allowed);
        }

        /// <summary>
        /// Creates a new (random) person.
        /// </summary>
        /// <param name="map">The map where to create this person on</param>
        /// <param name="random">The Random to use</param>
        /// <param name="allowedAges">The allowed age groups; one of these is picked at random. Defaults to all age groups.</param>
        /// <param name="markRandomlyGenerated">If this person is generated randomly, for example for recruitment</param>
        /// <param name="initializeName">If the random person should have a random name picked from the lists of names. Defaults to true.</param>
        /// <param name="initializePersonality">If the random person should have a set of random personalities assigned. Defaults to true.</param>
        /// <param name="generateMultipleOutfits">If the random person should have multiple outfits with styles suited to their intentions, instead of only one one. Defaults to true.</param>
        /// <param name="geneticInfluences">Optionally people whose genetic info can be adopted; can be null</param>
        public static Person Create(Map map, Random random, AgeGroup allowedAges = (AgeGroup)(-1), bool markRandomlyGenerated = true, bool initializeName = true, bool initializePersonality = true, bool generateMultipleOutfits = true, Person[] geneticInfluences = null)
        {
            // The person starts at the zero position. The single style picked next drives most of
            // the weighted choices below.
            var p = new Person(map, Vector2.Zero, 0) {RandomlyGenerated = markRandomlyGenerated};
            var style = random.GetRandomEntry(Clothes.StylePreferences); // the entire outfit preferences
            if (initializeName)
            {
                var masc = style == StylePreference.Masculine || (style == StylePreference.Neutral && Random.NextSingle() <= 0.5f); // picks a masculine name if preference
                p.FirstName = random.GetRandomEntry(Localization.Names[masc ? NameCategory.MasculineFirstNames : NameCategory.FeminineFirstNames]);
                p.LastName = random.GetRandomEntry(Localization.Names[NameCategory.LastNames]).Trim(); // Trim is a quick fix for trailing spaces in file
            }

            // Pronoun options are matched to pronounStyles by their index. A matching option
            // weighs 1 and the others 0.2, so with three options and a masculine style the first
            // is chosen about 1/1.4, roughly 71% of the time.
            var pronouns = Localization.Get(LnCategory.Names, "DefaultPronouns").Split(',');
            var pronounStyles = new[] { StylePreference.Masculine, StylePreference.Feminine, StylePreference.Neutral }; // matches the above for fittingness
            p.Pronouns = random.GetRandomWeightedEntry(pronouns, pn => style == pronounStyles[Array.IndexOf(pronouns, pn)] ? 1 : 0.2f).Trim(); // Trim is a quick fix for trailing spaces in file

            // Each registered need type gets one need.
            foreach (var need in NeedType.Types)
                p.Needs.Add(need.Name, new Need(need));

            var firstOutfit = new Outfit();
            foreach (var layer in Clothes.Layers)
                firstOutfit.SetRandomClothesItem(random, p, layer, ClothesIntention.None, style); // pick a random outfit in the preferred style (with nothing else wonky)
            p.Outfits.Add(firstOutfit);

            // Body, hair and eye colours are each picked on their own from the influences' current
            // outfits, so they may come from different people. The body colour is also applied to
            // the arms. Hair colour only applies if the new person rolled hair and at least one
            // influence has hair.
            if (geneticInfluences is { Length: > 0 })
            {
                var bodyColors = geneticInfluences.Select(p => p.CurrentOutfit.Clothes[ClothesLayer.Body].Colors[0]).ToArray();
                var bodyColor = random.GetRandomEntry(bodyColors);
                firstOutfit.Clothes[ClothesLayer.Body].Colors[0] = bodyColor; // take skin colour from someone
                firstOutfit.Clothes[ClothesLayer.Arms].Colors[0] = bodyColor; // use the same skin colour for arms
                var hairColors = geneticInfluences.Select(p => p.CurrentOutfit.Clothes.GetValueOrDefault(ClothesLayer.Hair)?.Colors[0])
                    .Where(h => h != null).ToArray();
                if (hairColors.Length > 0 && firstOutfit.Clothes.TryGetValue(ClothesLayer.Hair, out var hair))
                    hair.Colors[0] = random.GetRandomEntry(hairColors).Value;
                var eyesColors = geneticInfluences.Select(p => p.CurrentOutfit.Clothes[ClothesLayer.Eyes].Colors[0]).ToArray();
                var eyesColor = random.GetRandomEntry(eyesColors);
                firstOutfit.Clothes[ClothesLayer.Eyes].Colors[0] = eyesColor; // take eyes colour from someone
            }

            // The default of (AgeGroup)(-1) has every flag set, so every age group is allowed.
            // Allowing Baby, Child and one other age gives about 10.7%, 17.9% and 71.4%.
            var groups = AgeGroups.Where(g => allowedAges.HasFlag(g)).ToArray();
            p.Age = random.GetRandomWeightedEntry(groups, g => g switch
            {
                AgeGroup.Baby => 0.15f,
                AgeGroup.Child => 0.25f,
                _ => 1,
            });

            p.PregnancyAbility = random.GetRandomWeightedEntry(EnumHelper.GetValues<PregnancyAbility>(), p =>
            {
                if (p == PregnancyAbility.Neither)
                    return 1;
                // A pregnancy ability matching the style weighs 20, a mismatching one 5, and Neither
                // weighs 1.
                if (style == Utilities.Extensions.GetMostFittingStyle(p))
                    return 20;
                return 5; // not impossible to be opposite, just less likely!
            });

            // The voice is weighted 1 if it fits the style and 0.2 if not. The pitch offset is
            // random between -0.25 and 0.25.
            p.VoiceStyle = random.GetRandomWeightedEntry(new[] { VoiceStyle.High, VoiceStyle.Low }, s => style == Utilities.Extensions.GetMostFittingStyle(s) ? 1 : 0.2f);
            p.VoicePitch = random.NextSingle(-0.25f, 0.25f);
            if (initializePersonality)
                PersonalityType.FillRandomly(p, random); // if personality should be initialized, do so randomly
            if (generateMultipleOutfits)
                foreach (var intentions in Clothes.AllIntentions.Where(i => i.GetRequiredMatchPercentage() > 0)) // intentions not in here are at 0% intentions (absolute indifference) so no outfit would be made for it
                {
                    // Each item is rebuilt with a copied colour array, so rerolling or recolouring
                    // this outfit does not change the outfit it was copied from.
                    var outfit = new Outfit(p.CurrentOutfit.Clothes.ToDictionary(kv => kv.Key, kv => new WornClothes(kv.Value.Type, kv.Value.Colors.ToArray()))) // set to copy of first outfit
                    {
                        Intentions = intentions, // overwrite intentions to specified one
                    };
                    foreach (var layer in Clothes.Layers) // set random clothes for every layer
                        if (layer is not ClothesLayer.FacialHair and not ClothesLayer.Hair)
                            outfit.SetRandomClothesItem(random, p, layer, intentions, style, layer.IsPartOfPerson(), int.MaxValue);
                    p.Outfits.Add(outfit);
                }

            // Pose and animations are set last, after the age and all outfits are final.
            p.CurrentPose = p.Age.GetDefaultPose();
            p.SetAnimationsFromLooks();
            return p;
        }
        /// <summary>
        /// A spot is blocked by a missing tile, water, any object on the same floor that reports it
        /// as not free, or stairs or a roof on that floor.
        /// </summary>
        internal static bool IsFreeSpot(Map map, Point pos, int floor)
        {
            var tile = map.GetTile(pos, floor);
            if (tile is null || tile.Categories.HasFlag(Tile.Category.Water))
                return false;

            // A zero-sized rectangle at the tile's centre finds only things covering that single
            // point.
            var rect = new RectangleF(pos.ToVector2() + new Vector2(0.5f), Vector2.Zero);
            foreach (var obj in map.GetObjects<MapObject>(rect))
                if (obj.Floor == floor && !obj.IsFreeSpot(pos))
                    return false;
            foreach (var stairs in map.GetStairs(rect))
                if (stairs.Floor == floor)
                    return false;
            foreach (var roof in map.GetRoofs(rect))
                if (roof.Floor == floor)
                    return false;

            return true;
        }

        internal static void DrawUi(SpriteBatch batch, Vector2 pos, Direction2 rotation, float scale, Outfit outfit, Pose pose, AgeGroup age)
        {
            // Merges LayersToHide from every worn item, and any layer in that set is not drawn.
            var hidden = outfit.Clothes.Values.Aggregate((ClothesLayer)0, (l, c) => l | c.Type.LayersToHide);
            // Each item is drawn once per colour index, ordered by its depth function for the
            // pose, rotation and colour index, lowest first.
            var wearables = from kv in outfit.Clothes
                            where !hidden.HasAnyFlags(kv.Key)
                            from i in kv.Value.Colors.Select((_, i) => i)
                            let c = kv.Value
                            orderby c.Type.DepthFunction((pose, rotation, i)) ascending
                            select (c, i);

            var personIndex = Array.IndexOf(MapObject.PersonRotationOrder, rotation);
            var (_, poseIndex, directionXOffset, directionYOffset, red, _, _, (skipFrame, leftArmInFront, rightArmInFront, _)) = pose.GetAnimationInfo(age, personIndex);

            // The body is drawn first and untinted, from the texture for this age.
            if (TextureHandler.ClothesTextures.TryGetValue((age, ClothesLayer.Body), out var bt))
                batch.Draw(bt[new Point(personIndex, poseIndex)], pos, Color.White, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
            foreach (var (type, colorIndex) in wearables)
            {
                var t = type.Type.Layer.GetAnimationInfo(poseIndex, directionXOffset, directionYOffset, red, skipFrame, leftArmInFront, rightArmInFront).Item1;
                // Each colour has four texture columns, one per rotation. For example, colour
                // index 1 at rotation index 2 uses column 6 past TextureRegion, and the row comes
                // from the layer's animation info.
                var region = type.Type.Textures[type.Type.TextureRegion + new Point(colorIndex * 4 + personIndex, t)];
                batch.Draw(region, pos, type.GetColor(colorIndex), 0, Vector2.Zero, scale, SpriteEffects.None, 0);
            }
        }
    }
}
