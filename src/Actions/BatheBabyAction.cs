/*
 * Runs both sides of a baby bath, and each override branches on IsHelper(wasOffered). The helper
 * walks to a free baby-bathtub spot on the main action's furniture, holds a sponge and fills the
 * tub. After the twenty-minute conversation the helper drops the sponge, drains the tub and clears
 * the partner's dirty diaper. The other party is placed sitting in the tub and regains hygiene on
 * each update. Both parties gain friendship based on the minutes spent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Utilities;

namespace TinyLife.Actions;

/// <summary>
/// Enqueued on a <see cref="Person"/>; bathe a baby in a bathtub
/// </summary>
internal class BatheBabyAction : HoldingPersonAction
{
    /// <summary>
    /// Serialized so the split between helper and bathed party survives saving, because every
    /// IsHelper call in this class depends on it.
    /// </summary>
    [DataMember] private readonly bool wasOffered;

    protected override bool IsHoldingParty => this.IsHelper(this.wasOffered);

    public BatheBabyAction(ActionType type, ActionInfo info, bool wasOffered, Person person = null) : base(type, info)
    {
        this.wasOffered = wasOffered;
        // The optional person is added as an auxiliary object so that it travels with the action
        // info.
        if (person != null)
            this.Info.AddAuxiliaryObject(person);
    }

    protected override IEnumerable<Action> CreateFirstActions()
    {
        var first = base.CreateFirstActions();

        if (this.IsHelper(this.wasOffered))
        {
            var loc = this.MainAction?.Info.GetActionObject<Furniture>()?.GetFreeActionSpotInfo(this.Person, ObjectCategory.BabyBathtub);
            // Without a free tub spot, the helper gets no first actions at all, which also drops
            // the movement steps that the base returned.
            if (loc == null)
                return Enumerable.Empty<Action>();

            first = first.Append(ActionType.GoHere.Construct<Action>(loc));
        }

        return first;
    }

    protected override void InitializeConversation()
    {
        if (this.IsHelper(this.wasOffered))
        {
            this.Person.SetHeldObject<Furniture>(FurnitureType.Sponge);

            // The tub is looked up on the main action's info, so filling it here and draining it
            // in OnBothCompleted act on the same tub.
            var tub = this.MainAction.Info.GetInvolvedObject<Bathtub>();
            if (tub != null)
                tub.HasWater = true;
        }
    }

    protected override void UpdateConversation(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.UpdateConversation(time, passedInGame, speedMultiplier);

        if (this.IsHelper(this.wasOffered))
        {
            this.Person.AnimationSpeed = 0.75f;
            // The helper keeps the working variant of the current pose for the whole bath.
            this.Person.CurrentPose = this.Person.CurrentPose.ToWorking();
            this.Person.AnimationSpeed = 0.5f;
        }
        else
        {
            if (this.MainAction?.Info.GetActionObject<Bathtub>() is { } tub)
            {
                var (spot, dir) = tub.GetFreeActionSpot(this.Person, ObjectCategory.BabyBathtub);
                if (spot != null)
                {
                    this.Person.OccupyActionSpot(tub, spot, true, dir);
                    // Only these layers stay worn while the baby sits in the tub.
                    this.Person.WornLayers = ClothesLayer.Body | ClothesLayer.Eyes | ClothesLayer.Arms | ClothesLayer.FacialHair | ClothesLayer.Hair;
                    this.Person.CurrentPose = Pose.WorkingSittingGround;
                    this.Person.AnimationSpeed = 0.25f;

                    // Called on every update with speedMultiplier, so hygiene builds up gradually
                    // over the bath instead of being granted once.
                    this.Person.RestoreNeed(NeedType.Hygiene, 40, this.Info, speedMultiplier);
                }
            }
        }
    }

    protected override CompletionType IsConversationCompleted() => this.CompleteIfTimeUp(TimeSpan.FromMinutes(20), true);

    protected override void OnBothCompleted(CompletionType type)
    {
        if (this.IsHelper(this.wasOffered))
        {
            this.Person.RemoveHeldObject<Furniture>();

            var tub = this.MainAction?.Info.GetInvolvedObject<Bathtub>();
            if (tub != null)
                tub.HasWater = false;

            // The bath also counts as a diaper change for the partner.
            this.Partner.DiaperDirty = false;
        }

        // InProgressTime.Minutes is the minute component of the elapsed time. For example, a full
        // 20-minute bath adds 20 * 10 = 200 friendship.
        this.Person.ChangeFriendship(this.Partner, this.InProgressTime.Minutes * 10);
    }
}
