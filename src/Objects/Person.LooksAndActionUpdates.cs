/*
 * Person-level helpers that read memories, set pregnancy state, place a Person at exit roads or
 * home, work out where a held item is drawn, decide whether an action may run, and build, draw and
 * advance the clothing sprite animations. SetAnimationsFromLooks fills the animations dictionary
 * and shadow animation; GetHeldItemDrawOffset, GetPivot, DrawLooks and UpdateAnimations then read
 * them, so it must run before any of them can use the Body entry. OnActionCompleted records
 * failures in recentlyFailedActions, which HasRecentlyFailed reads. The action hooks wrap each
 * step in Pre and Post events and fire goal triggers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using DynamicEnums;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Animations;
using MLEM.Extended.Extensions;
using MLEM.Extensions;
using MLEM.Misc;
using MLEM.Textures;
using MLEM.Ui;
using TinyLife.Actions;
using TinyLife.Emotions;
using TinyLife.Goals;
using TinyLife.Mods;
using TinyLife.Skills;
using TinyLife.Tools;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Objects;

/// <summary>
/// A Tiny Life which lives in this map and has its own goals and needs
/// </summary>
public partial class Person : MapObject, IUpdatingObject
{
    /// <summary>
    /// Gets the time since the last memory of the given type and condition. Returns null if no memory with the condition exists.
    /// </summary>
    public virtual TimeSpan? GetTimeSinceMemory<T>(MemoryType type, Func<T, bool> condition = null) where T : Memory
    {
        // The smallest elapsed time is the most recent memory: memories 3h and 1h ago give 1h.
        // Stays null when nothing matches.
        TimeSpan? smallestTime = null;
        var memories = this.GetMemories<T>(type);
        if (condition != null)
            memories = memories.Where(condition);
        foreach (var m in memories)
        {
            var time = m.TimeSinceOccured;
            // Ties do not replace the stored value, and that value is identical anyway.
            if (smallestTime.HasValue && time >= smallestTime.Value)
                continue;
            smallestTime = time;
        }
        return smallestTime;
    }

    /// <summary>
    /// Gets the time since the last memory of the given types. Returns null if no memory of this type exists.
    /// </summary>
    public virtual TimeSpan? GetTimeSinceMemory<T>(params MemoryType[] types) where T : Memory
    {
        TimeSpan? smallestTime = null;
        foreach (var type in types)
        {
            // Each type is queried without a condition and may yield null.
            var time = this.GetTimeSinceMemory<T>(type);
            // A null time makes "time < smallestTime" false, so the negation skips it and a null
            // never overwrites a found time. Types giving 2h, null and 30min return 30min.
            if (smallestTime.HasValue && !(time < smallestTime.Value))
                continue;
            smallestTime = time;
        }
        return smallestTime;
    }

    /// <summary>
    /// Moves to the closest exit point, at the given closest positions
    /// </summary>
    public virtual void GoToExitRoad(Vector2 closestPosition)
    {
        // Adding half a tile centres the Person on the exit tile. A WornLayers of 0 makes
        // DrawLooks draw no clothes layer and no shadow, and makes ShouldDrawHeldItem false.
        this.Position = this.Map.GetClosestFreeExitPoint(closestPosition).ToVector2() + Vector2.One / 2f;
        this.Floor = 0;
        this.WornLayers = 0;
    }

    /// <summary>
    /// Gets a current action of this Person by its ID. Returns null of none was found or the action doesn't exist.
    /// </summary>
    public T GetAction<T>(Guid id, bool regardChildren = false) where T : Actions.Action
    {
        // Actions are searched in AllActions order and the first match wins. With regardChildren
        // set, each action's children are searched recursively before moving to the next action.
        foreach (var a in this.AllActions)
        {
            if (a is T ta && ta.Id == id)
                return ta;
            if (regardChildren)
            {
                var c = a.GetChild<T>(id, true);
                if (c != null)
                    return c;
            }
        }
        return null;
    }

    /// <summary>
    /// Sets the pregnancy status of this Person
    /// </summary>
    public virtual void SetPregnancyStatus(int hours, Guid partner, bool memories = true)
    {
        this.PregnancyHoursRemaining = hours;
        this.PregnancyPartner = partner;
        // Any labor state is cleared whenever the pregnancy is set, including to zero hours.
        this.IsInLabor = false;
        if (memories)
        {
            // Discovery memories are dropped so the pregnancy has to be found out and told about
            // anew.
            this.RemoveMemory<Memory>(MemoryType.FoundOutPregnancy);
            this.RemoveMemory<Memory>(MemoryType.ToldAboutPregnancy);
            // Only a positive hour count adds MayBePregnant; zero or negative removes it.
            if (hours > 0)
                this.AddMemory<Memory>(MemoryType.MayBePregnant);
            else
                this.RemoveMemory<Memory>(MemoryType.MayBePregnant);
        }
    }

    /// <summary>
    /// Should be called after this Person's outfit has been changed
    /// </summary>
    public virtual void SetAnimationsFromLooks()
    {
        // One group is built per worn clothes layer. TextureBehaviorLayer, when set, picks the row
        // layout of another layer while the entry stays keyed by the worn layer. Colors.Length
        // sets how many texture regions each frame stacks.
        this.animations.Clear();
        foreach (var (layer, worn) in this.CurrentOutfit.Clothes)
            this.animations[layer] = this.GenerateAnimationGroup(worn.Type.TextureBehaviorLayer ?? layer, worn.Type.Colors.Length, worn.Type.Textures, worn.Type.TextureRegion);
        // The shadow uses the age's Body texture at region origin with a single colour layer. The
        // portrait is flagged so it reflects the new looks.
        this.shadowAnimation = this.GenerateAnimationGroup(0, 1, TextureHandler.ClothesTextures[(this.Age, ClothesLayer.Body)], new Point(0, 0));
        this.portraitDirty = true;
    }

    /// <summary>
    /// Imports this Person to the given map, at the exit roads
    /// </summary>
    public virtual void ImportAtExitRoad(Map map)
    {
        // A new Id is assigned before validation. The Person is moved and added to the map only
        // when SetMapAndValidate succeeds, with its own current position as the closest point.
        this.SetNewId(map);
        if (this.SetMapAndValidate(map))
        {
            this.GoToExitRoad(this.Position);
            map.AddObject(this);
        }
    }

    /// <summary>
    /// Moves this Person to a random position within its home lot, and resets its floor to ground floor
    /// </summary>
    public virtual void GoToRandomHomeLocation()
    {
        // The random source is seeded from this Person's Id.
        var rnd = new SeedSource().Add(this.Id).Random();
        var pos = this.HomeLot.GetHomeLocation(this);
        // first try to get a free spot that isn't inside a building
        var spots = this.Map.GetTilesAround(pos, 0, 2, valid: p => p != pos.ToPoint() && this.Map.GetLot(p) == this.HomeLot && this.Map.GetRoom(p) == null).ToList();
        Point choice;
        // Spots are drawn without replacement until a free one is found or the list runs out; if
        // none is free, the last drawn spot is used.
        do
        {
            var index = rnd.Next(spots.Count);
            choice = spots[index];
            spots.RemoveAt(index);
        } while (!this.Map.IsFreeSpot(choice) && spots.Count > 0);
        this.Position = choice.ToVector2() + Vector2.One / 2f;
        this.Floor = 0;
    }

    /// <summary>
    /// Gets whether this Person's currently held object should be drawn
    /// </summary>
    public virtual bool ShouldDrawHeldItem()
    {
        // Nothing is drawn without a held object, or while no layers are worn.
        if (this.HeldObjectId == Guid.Empty || this.WornLayers == 0)
            return false;
        // Item offsets are left out so that only the pose's own sign decides visibility.
        var offset = this.GetHeldItemDrawOffset(false);
        return offset.X >= 0 && offset.Y >= 0;
    }

    /// <summary>
    /// Gets the draw offset for this Person's currently held item
    /// </summary>
    public virtual Vector2 GetHeldItemDrawOffset(bool includeItemOffsets)
    {
        var baseAnim = this.animations[ClothesLayer.Body];
        // With AnimateHeldObject off, the first frame of the current animation is used, so the
        // item keeps one position while the body animates.
        var frame = this.AnimateHeldObject ? baseAnim.CurrentFrame : baseAnim.CurrentAnimation[0];
        // A pose without holding offsets (a negative start, as laying for adults and children) has a
        // negative index, which gives a negative offset: the item is not shown in that pose.
        var index = frame.GetData<int>("HoldingOffsetIndex");
        // The index is encoded in GenerateAnimationGroup as (holdingOffsetStart + frame) * 4 +
        // rotation index. For example, start 2, frame 1 and rotation 3 give 15.
        var offset = index >= 0 ? HoldingOffsets[this.Age][index] : -Vector2.One;

        if (includeItemOffsets)
        {
            var held = this.GetHeldObject<MapObject>();
            switch (held)
            {
                case Furniture f:
                    if (!f.Type.Settings.HeldPivot)
                    {
                        var texture = f.Type.GetReferenceTexture(f.VisualRotation);
                        // Without a held pivot, the offset moves by half the texture size minus
                        // its pivot. A 16x16 texture with pivot (8,12) yields (8,8)-(8,12) =
                        // (0,-4), so the offset grows by 4 on Y.
                        offset -= texture.Size.ToVector2() / 2 - texture.PivotPixels;
                    }

                    if (f.Type.Settings.HeldArmsOut)
                        offset += new Vector2(1f / 16, 0) * Person.DrawSize.ToVector2();
                    break;
                case Person p:
                    // A held Person shifts by a sixteenth of the draw width and 6/64 of the draw
                    // height.
                    offset += new Vector2(1f / 16, 6f / 64) * Person.DrawSize.ToVector2();
                    break;
            }
        }

        return offset;
    }

    /// <summary>
    /// Gets the depth offset that this Person's currently held item should be drawn with.
    /// </summary>
    public virtual float GetHeldItemDepthOffset()
    {
        var offset = 0.1f;
        // The sign flips when the camera-relative facing is Up or Left.
        if (this.Rotation.RotateBy(Options.Instance.CameraRotation) is Direction2.Up or Direction2.Left)
            offset *= -1;
        return offset;
    }

    /// <summary>
    /// Gets the pivot pixel coordinates for this Person, to properly line up held items
    /// </summary>
    public virtual Vector2 GetPivot()
    {
        // Pivot data is only stored on Body frames.
        return this.animations[ClothesLayer.Body].CurrentFrame.GetData<Vector2>("Pivot");
    }

    /// <summary>
    /// Checks if the given action can be executed by this Person
    /// </summary>
    public virtual CanExecuteResult CanExecuteAction(ActionType type, ActionInfo info, bool automatic = false)
    {
        // Static requirements are checked first; each failure hides the action. They test
        // info.Person, not necessarily this instance.
        if (type.Settings.RequiredAges != default && !type.Settings.RequiredAges.HasFlag(info.Person.Age))
            return CanExecuteResult.Hidden;
        if (type.Settings.RequiredSkill.Item1 != null && !info.Person.HasSkillLevel(type.Settings.RequiredSkill.Item1, type.Settings.RequiredSkill.Item2))
            return CanExecuteResult.Hidden;
        if (type.Settings.RequiredEmotion != null && info.Person.Emotion != type.Settings.RequiredEmotion)
            return CanExecuteResult.Hidden;
        if (type.Settings.RequiredPersonality != null && !info.Person.HasPersonality(type.Settings.RequiredPersonality))
            return CanExecuteResult.Hidden;
        if (type.Settings.RequiredJob != null && info.Person.Jobs.All(j => j.Type != type.Settings.RequiredJob))
            return CanExecuteResult.Hidden;
        // The partner is any involved Person outside the Self category, and it may be null.
        var other = info.GetInvolvedObject<Person>(~ObjectCategory.Self);
        // The partner must have a lot employment whose type is listed and must be due to work now.
        // A null partner fails this check.
        if (type.Settings.RequiredPartnerEmployment != null && !(type.Settings.RequiredPartnerEmployment.Employments.Contains(other?.LotEmployment?.Type) && other?.LotEmployment?.ShouldWorkRightNow() == true))
            return CanExecuteResult.Hidden;
        // Partner age requirements also fail when there is no partner.
        if (type.Settings.RequiredPartnerAges != default && (other == null || !type.Settings.RequiredPartnerAges.HasFlag(other.Age)))
            return CanExecuteResult.Hidden;
        // An exception thrown by the action's own check goes to HandleActionException and hides
        // the action rather than propagating.
        try
        {
            var personRes = type.Settings.CanExecute(info, automatic);
            if (personRes.Type != CanExecuteResult.ResultType.Valid)
                return personRes;
        }
        catch (Exception e)
        {
            info.Person.HandleActionException(type.Settings.Name, e);
            return CanExecuteResult.Hidden;
        }
        // The lot type's optional hook only matters when it returns a non-valid result.
        if (info.Lot != null && info.Lot.Type.CanExecuteAction?.Invoke(type, info, automatic) is { Type: not CanExecuteResult.ResultType.Valid } lotRes)
            return lotRes;

        // Each involved object is asked in turn; the fourth argument marks objects that are not
        // the main action object. When IgnoreObjectConditions returns true, that object's result
        // is not adopted. The lambda returns whether the held result is no longer valid.
        var objResult = CanExecuteResult.Valid;
        var main = info.GetActionObject<MapObject>();
        info.ForEachInvolvedObject<MapObject>(o =>
        {
            var res = o.CanExecuteAction(type, info, automatic, o != main);
            if (type.Settings.IgnoreObjectConditions?.Invoke((info, automatic, o, o != main, res)) != true)
                objResult = res;
            return objResult.Type != CanExecuteResult.ResultType.Valid;
        });
        return objResult;
    }

    /// <summary>
    /// Gets all valid clothes types for this person
    /// </summary>
    public virtual IEnumerable<Clothes> GetValidClothes(ClothesLayer layer)
    {
        // Lazily filters every registered clothes type by layer and by this age flag.
        foreach (var clothes in Clothes.Types.Values)
            if (clothes.Layer == layer && clothes.Ages.HasFlag(this.Age))
                yield return clothes;
    }

    /// <summary>
    /// Gets whether the given personality can be applied to this person or whether there are too many major personalities yet
    /// </summary>
    public virtual bool CanApplyPersonality(PersonalityType type)
    {
        // Majors are capped per age. With a cap of 2 and two majors held, a third major is
        // refused, while a minor still goes on to the age and compatibility checks.
        if (type.Category == PersonalityType.TypeCategory.Major && this.PersonalityTypes.Count(t => t.Category == PersonalityType.TypeCategory.Major) >= PersonalityType.MaxMajorsPerPerson[this.Age])
            return false;
        return type.AllowedAges.HasFlag(this.Age) && this.PersonalityTypes.All(p => p.IsCompatible(type));
    }

    /// <summary>
    /// Gets whether the given action type has recently failed
    /// </summary>
    public virtual bool HasRecentlyFailed(ActionType type, float hours = 1)
    {
        // Only the latest failure time per type is kept. A failure at 10:00 checked at 10:45 gives
        // 0.75 hours, which is within the default 1 and counts as recent.
        if (this.recentlyFailedActions.TryGetValue(type, out var timeAgo))
            return (this.Map.Time - timeAgo).TotalHours <= hours;
        return false;
    }

    /// <summary>
    /// Moves this Person to the closest exit road position
    /// </summary>
    public virtual bool MoveToMapExitRoad(Map map, Vector2 closestPosition)
    {
        // WornLayers is cleared only when the move succeeds.
        if (this.MoveToMap(map, map.GetClosestFreeExitPoint(closestPosition).ToVector2() + Vector2.One / 2f, 0))
        {
            this.WornLayers = 0;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Builds one animation for each rotation and pose whose layer yields a valid row. The texture
    /// column is textureRegion.X + 4 * colour index + rotation index. With region (0,0), colour 1,
    /// rotation 2, irow 5 and frame 3 on the alternate row, the region is (6,8).
    /// </summary>
    protected virtual SpriteAnimationGroup GenerateAnimationGroup(ClothesLayer clothesLayer, int layerAmount, IReadOnlyDictionary<Point, TextureRegion> textures,  Point textureRegion)
    {
        var group = new SpriteAnimationGroup();
        for (var i = 0; i < PersonRotationOrder.Length; i++)
        {
            var dir = PersonRotationOrder[i];
            for (var poseIndex = 0; poseIndex < EnumHelper.GetValues<Pose>().Length; poseIndex++)
            {
                var pose = EnumHelper.GetValues<Pose>()[poseIndex];
                // Pose data depends on age and on the rotation's index in PersonRotationOrder.
                var (frames, row, column, index, holdingOffsetStart, holdingOffsetMultiplier, pivot, (flip, swapRows, addHoldingOffsetStart, heldRotation)) = pose.GetAnimationInfo(this.Age, i);
                var (irow, useAltRow) = clothesLayer.GetAnimationInfo(row, column, index, holdingOffsetStart, flip, swapRows, addHoldingOffsetStart);
                // A negative row means this layer has no sprites for the pose, so no animation is
                // added.
                if (irow >= 0)
                {
                    var animFrames = new AnimationFrame[frames.Length];
                    for (var j = 0; j < frames.Length; j++)
                    {
                        // Without the alternate row, every frame reuses row irow.
                        var frame = useAltRow ? frames[j] : 0;
                        var r = irow + frame;
                        var regions = new TextureRegion[layerAmount];
                        for (var k = 0; k < regions.Length; k++)
                            regions[k] = textures[textureRegion + new Point(4 * k + i, r)];
                        animFrames[j] = new AnimationFrame(holdingOffsetMultiplier, regions);
                        // Only Body frames carry the holding offset index and pivot that
                        // GetHeldItemDrawOffset and GetPivot read.
                        if (clothesLayer == ClothesLayer.Body)
                        {
                            animFrames[j].SetData("HoldingOffsetIndex", (holdingOffsetStart + frame) * 4 + i);
                            animFrames[j].SetData("Pivot", pivot);
                        }
                    }

                    // The condition selects this animation when the current pose and
                    // camera-relative facing match the captured pose and direction.
                    group.Add(new SpriteAnimation(animFrames), () => this.CurrentPose == pose && this.Rotation.RotateBy(Options.Instance.CameraRotation) == dir);
                }
            }
        }
        return group;
    }

    protected virtual void DrawLooks(SpriteBatch batch, Vector2 drawPos, Vector2 depthPos, float floor, ParentInfo parent,
        Color? overrideColor = null, float scale = 1)
    {
        // Builds the union of LayersToHide across all worn clothes.
        var hidden = this.CurrentOutfit.Clothes.Values.Aggregate((ClothesLayer) 0, (l, c) => l | c.Type.LayersToHide);
        // Keeps layers that have a frame, are fully worn, are not hidden and are present in the
        // outfit. It flattens them to one entry per colour region and sorts by each clothes item's
        // DepthFunction for the pose, facing and region index.
        var orderedDraw = this.animations
            .Where(kv =>
                kv.Value.CurrentFrame != null && (this.WornLayers & kv.Key) == kv.Key &&
                !EnumHelper.HasAnyFlags(hidden, kv.Key) && this.CurrentOutfit.Clothes.ContainsKey(kv.Key))
            .SelectMany(kv => kv.Value.CurrentRegions.Select((r,i) => (r, i, this.CurrentOutfit.Clothes[kv.Key])))
            .OrderBy(a => a.Item3.Type.DepthFunction((this.CurrentPose, this.Rotation.RotateBy(Options.Instance.CameraRotation), a.i)));

        // Regions are layered at 0.01, 0.02, 0.03 and so on in sorted order, all above the
        // shadow's 0.005.
        var bodyFront = 0.01f;
        foreach (var (curRegion, i, clothes) in orderedDraw)
        {
            var col = overrideColor ?? clothes.GetColor(i);
            // Tint applies only when no override colour is given.
            if (this.Tint.HasValue && !overrideColor.HasValue)
                col = col.Multiply(this.Tint.Value);
            DrawColumns(this.Map, depthPos, floor, batch, drawPos, curRegion, col, scale, new Point(1), null, true, parent, bodyFront);
            bodyFront += 0.01f;
        }

        // specifically check for overrideColor, because shadowColor is used in portrait generation
        if (!overrideColor.HasValue && this.WornLayers != 0 && this.HoldingPerson == null)
            DrawColumns(this.Map, depthPos, floor, batch, drawPos, this.shadowAnimation.CurrentRegion, Color.White, scale, new Point(1), null, true, parent, 0.005f);
    }

    protected virtual void UpdateAnimations(TimeSpan elapsedGameTime, float speedMultiplier)
    {
        // Animation speed scales with walking speed: twice the default walk speed plays twice as
        // fast.
        var rSpeed = this.GetWalkSpeed() / DefaultWalkSpeed;
        if (this.Age == AgeGroup.Baby)
            rSpeed *= 1.25f; // babies crawl faster, because they have shorter legs
        // Elapsed time is scaled by the speed multiplier, the relative walk speed and
        // AnimationSpeed.
        var anim = elapsedGameTime * speedMultiplier * rSpeed * this.AnimationSpeed;

        foreach (var a in this.animations.Values)
            a.Update(anim);

        // The shadow gets the same scaled time so it stays in step with the body.
        this.shadowAnimation.Update(anim);
    }

    protected virtual void OnActionCompleted(Actions.Action action, CompletionType completion)
    {
        // The Pre event fires before the action's own completion logic; the Post event fires last,
        // after the counter update.
        this.OnActionsCompleted?.Invoke(action, completion, EventPhase.Pre);
        action.OnCompleted(completion);
        var goals = this.GetCurrentGoals();
        // ActionEnded fires for every completion type; ActionCompleted fires only for Completed.
        IGoalTriggerable.Trigger(goals, action, GoalTrigger.ActionEnded, true, action, 1f);
        if (completion == CompletionType.Completed)
            IGoalTriggerable.Trigger(goals, action, GoalTrigger.ActionCompleted, true, action, 1f);
        if (completion == CompletionType.Completed)
        {
            // Each personality gets an independent 10% chance per completed action.
            if (this.HasPersonality(PersonalityType.Creative) && Person.Random.NextSingle() <= .1f)
                this.AddEmotion(EmotionModifier.CreativelyInspired, 2, TimeSpan.FromHours(1), PersonalityType.Creative);
            if (this.HasPersonality(PersonalityType.Thinker) && Person.Random.NextSingle() <= .1f)
                this.AddEmotion(EmotionModifier.StrokeOfGenius, 2, TimeSpan.FromHours(1), PersonalityType.Thinker);
        }
        else if (completion == CompletionType.Failed)
        {
            // The failure time is what HasRecentlyFailed compares against.
            this.recentlyFailedActions[action.Type] = this.Map.Time;
            this.DisplayEmoteAndSpeak(EmoteCategory.Unable, SpeakStyle.Confused | SpeakStyle.Questioning);
        }

        // Memories and emotions follow only for actions that were fully in progress.
        if (action.FullyInProgress)
        {
            this.AddMemory<Memory>(MemoryType.ActionDone[action.Type], action.Info, 5);
            if (action is SocialAction sa)
            {
                if (this.HasPersonality(PersonalityType.Introverted))
                {
                    // With no relationship, the partner is treated as an acquaintance.
                    var relType = this.GetRelationship(sa.Partner, false)?.Type ?? RelationshipType.Acquaintances;
                    // This relies on the enum order, where GoodFriends and everything above it count as
                    // close.
                    if (relType >= RelationshipType.GoodFriends)
                        this.AddEmotion(EmotionModifier.IntrovertedCloseConversation, 3, TimeSpan.FromHours(1), PersonalityType.Introverted);
                    else
                    {
                        // Below GoodFriends, Friends are checked for overstimulation only 25% of
                        // the time, and every other type always. Twelve recent social actions add
                        // strength 12 - 8 = 4.
                        if (relType != RelationshipType.Friends || Person.Random.NextSingle() <= .25f)
                        {
                            var socialActionsWithinHour = this.RecentActions.Take(20).Count(kv => kv.Item1.IsActionType(typeof(SocialAction))); // take the 20 most recent actions, which are ~ 50 minutes
                            if (socialActionsWithinHour >= 10) // this is clearly too many social actions for an introvert
                                this.AddEmotion(EmotionModifier.IntrovertedOverstimulated, socialActionsWithinHour - 8, TimeSpan.FromHours(1), PersonalityType.Introverted);
                        }
                        // Acquaintances also trigger stranger danger, in addition to any
                        // overstimulation.
                        if (relType == RelationshipType.Acquaintances)
                            this.AddEmotion(EmotionModifier.IntrovertedStrangerDanger, 5, TimeSpan.FromHours(1), PersonalityType.Introverted);
                    }
                }
                else if (this.HasPersonality(PersonalityType.Extroverted))
                {
                    // A missing relationship or an acquaintance counts as new.
                    if (this.GetRelationship(sa.Partner, false)?.Type is null or RelationshipType.Acquaintances)
                        this.AddEmotion(EmotionModifier.ExtrovertedNewRelationship, 3, TimeSpan.FromHours(1), PersonalityType.Extroverted);
                    this.AddMemory<Memory>(MemoryType.SocialAction, action.Info);
                }
            }
            // The sore chance is 25% scaled by the untrained share of Fitness: at 40% fitness it
            // is 15%. Otherwise a separate 75% roll gives the positive emotion.
            if (action.Info.GetInvolvedObject<Furniture>(ObjectCategory.StandingDesk, true) is { } desk)
            {
                if (Person.Random.NextSingle() <= .25f * (1 - this.GetSkillTotalPercentage(SkillType.Fitness)))
                    this.AddEmotion(EmotionModifier.StandingDeskSore, 3, TimeSpan.FromHours(1), desk.Type, true);
                else if (Person.Random.NextSingle() <= .75f)
                    this.AddEmotion(EmotionModifier.StandingDeskPositive, 2, TimeSpan.FromHours(1), desk.Type);
            }

            // Only seats with a non-empty CreatorId, which are crafted pieces, are considered.
            if (action.Info.GetInvolvedObject<Furniture>(Actions.Action.GetSeatCategory(this), true) is { CreatorId: var id } f && id != Guid.Empty)
            {
                // Below Average quality gives a 75% chance of discomfort. If that roll fails, the
                // else branch still allows the self-crafted emotion.
                if (f.Quality is < Quality.Average && Person.Random.NextSingle() <= .75f)
                    this.AddEmotion(EmotionModifier.UncomfortableCraftedFurniture, 3, TimeSpan.FromHours(1), f.Type);
                else
                {
                    // Perfect quality has a 50% chance and Masterpiece always applies.
                    if (f.Quality is Quality.Perfect && Person.Random.NextSingle() <= .5f || f.Quality == Quality.Masterpiece)
                        this.AddEmotion(EmotionModifier.AmazingCraftedFurniture, 2, TimeSpan.FromHours(1), f.Type);
                    if (f.Creator == this && Person.Random.NextSingle() <= .75f)
                        this.AddEmotion(EmotionModifier.SelfCraftedFurniture, 2, TimeSpan.FromHours(2), f.Type);
                }
            }
        }

        // Counts completions per type, starting from 0 for unseen types.
        this.CompletedActionsInfo[completion] = this.CompletedActionsInfo.GetValueOrDefault(completion) + 1;
        this.OnActionsCompleted?.Invoke(action, completion, EventPhase.Post);
    }

    protected virtual void UpdateAction(Actions.Action action, GameTime time, TimeSpan passedInGame, float speedMultiplier, IEnumerable<IGoalTriggerable> goals)
    {
        // Pre and Post events bracket the action's own update.
        this.OnActionUpdated?.Invoke(action, time, passedInGame, speedMultiplier, EventPhase.Pre);
        action.Update(time, passedInGame, speedMultiplier);
        this.OnActionUpdated?.Invoke(action, time, passedInGame, speedMultiplier, EventPhase.Post);

        // Goals receive update ticks, carrying the in-game time passed, only while the action is
        // fully in progress.
        if (action.FullyInProgress)
            IGoalTriggerable.Trigger(goals, action, GoalTrigger.ActionUpdate, passedInGame);
    }

    protected virtual void InitializeAction(Actions.Action action)
    {
        // Pre and Post events bracket the action's own initialization.
        this.OnActionInitialized?.Invoke(action, EventPhase.Pre);
        action.Initialize();
        this.OnActionInitialized?.Invoke(action, EventPhase.Post);
    }
}
