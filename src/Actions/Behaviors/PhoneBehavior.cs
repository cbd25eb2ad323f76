/*
 * Runs a phone call on a landline or a held mobile phone. The choice depends on whether a landline
 * phone is among the action's involved objects, and each method looks that up again instead of
 * caching it. Initialize either turns on the landline screen or hands the person a mobile phone,
 * and may enqueue a sit action. Update keeps the landline spot occupied, and OnCompleted removes
 * the mobile phone or turns the landline screen off.
 */
using System.Runtime.Serialization;
using FontStashSharp;
using Microsoft.Xna.Framework;
using TinyLife.Objects;
using TinyLife.Utilities;

namespace TinyLife.Actions.Behaviors;

/// <summary>
/// A behavior that uses the landline phone or a mobile phone.
/// </summary>
public class PhoneBehavior : ActionBehavior
{
    /// <summary>
    /// Id of the sit action enqueued by Initialize, marked for serialization; it is only assigned
    /// when a sit action was actually enqueued.
    /// </summary>
    [DataMember]
    private Guid sitAction;
    
    private readonly bool sitDownMobile;
    private readonly string displayContent;

    /// <summary>
    /// Creates a new phone behavior.
    /// </summary>
    /// <param name="action">The action to attach to.</param>
    /// <param name="sitDownMobile">Whether people should sit down when using the mobile phone.</param>
    /// <param name="displayContent ">If specified, the content to show on the screen of the phone. When this is set, a landline phone will NOT be preferred, only mobile ones.</param>
    public PhoneBehavior(Action action, bool sitDownMobile = false, string displayContent = null) : base(action)
    {
        this.sitDownMobile = sitDownMobile;
        this.displayContent = displayContent;
    }

    public override IEnumerable<Action> CreateFirstActions()
    {
        // When a landline exists but has no free spot, the sequence ends empty and no walk is
        // started.
        var landline = this.Action.Info.GetInvolvedObject<Furniture>(ObjectCategory.LandlinePhone, true, true);
        if (landline != null)
        {
            var info = landline.GetFreeActionSpotInfo(this.Action.Person, ObjectCategory.LandlinePhone);
            if (info != null)
                yield return ActionType.GoHere.Construct<Action>(info);
        }
        else
            yield return null;
    }

    public override MapObject GetIconObject()
    {
        // A screen object involved in the action takes precedence as the icon over the base icon.
        return this.Action.Info.GetInvolvedObject<ScreenObject>() ?? base.GetIconObject();
    }

    public override void Initialize()
    {
        var landline = this.Action.Info.GetInvolvedObject<Furniture>(ObjectCategory.LandlinePhone, true, true);
        if (landline != null)
        {
            if (this.displayContent != null)
            {
                // Only a landline that is a ScreenObject can show the content; other landlines
                // ignore it.
                if (landline is ScreenObject screenObj)
                    screenObj.TurnOn(this.displayContent);
            }
        }
        else
        {
            // Without a landline, the person is given a mobile phone in their own phone colors.
            var phone = this.Action.Person.SetHeldObject<ScreenObject>(FurnitureType.MobilePhone, this.Action.Person.PhoneColors, null, true);
            if (this.displayContent != null)
                phone.TurnOn(displayContent);
            
            if (sitDownMobile)
            {
                // The seat is searched in the person's seat category; if none is free, the call
                // goes on standing.
                var action = Action.FindFreeFurniture(this.Action.Person, Action.GetSeatCategory(this.Action.Person));
                if (action != null)
                {
                    var sitAction = this.Action.Person.EnqueueAction<Action>(ActionType.Sit, action, true, true, false);
                    if (sitAction != null)
                        this.sitAction = sitAction.Id;
                }
            }
        }
    }

    public override void Update(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.Update(time, passedInGame, speedMultiplier);

        var landline = this.Action.Info.GetInvolvedObject<Furniture>(ObjectCategory.LandlinePhone, true, true);
        // Re-occupied on every update so the person stays bound to the landline spot for the whole
        // call.
        if (landline != null)
            this.Action.Person.OccupyFreeActionSpot(landline, ObjectCategory.LandlinePhone, false);
    }

    public override bool CanMultitask(Action other)
    {
        // && binds tighter than ||, so social actions may run alongside only once the call is
        // fully in progress, while the recorded sit action is always allowed.
        return other is SocialAction && this.Action.FullyInProgress || other is SitAction && other.Id == this.sitAction;
    }

    public override void OnCompleted(CompletionType completion)
    {
        var landline = this.Action.Info.GetInvolvedObject<Furniture>(ObjectCategory.LandlinePhone, true, true);
        // With no landline, the held object is taken to be the mobile phone handed out in
        // Initialize.
        if (landline == null)
            this.Action.Person.RemoveHeldObject<Furniture>();
        if (landline is ScreenObject screenObj)
            screenObj.TurnOff();
    }
}
