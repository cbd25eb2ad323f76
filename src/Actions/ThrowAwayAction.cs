/*
 * Sends the person to a trash can with an object that can be thrown away or scrapped, then
 * destroys that object and stores it in the can. CreateFirstActions builds the pick-up-and-walk
 * steps, AndThenInitialize plays the trash can sound, and the action finishes immediately once
 * those steps are done. AndThenOnCompleted applies the effects and removes the object, and
 * GetNextAction may chain another throw-away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.Skills;

namespace TinyLife.Actions;

internal class ThrowAwayAction : MultiAction
{
    public ThrowAwayAction(ActionType type, ActionInfo info) : base(type, info) { }

    protected override IEnumerable<Action> CreateFirstActions()
        => PickUpAndGoTo(this.Info, ObjectCategory.TrashCan, ObjectCategory.CanBeScrapped | ObjectCategory.CanBeThrownAway, false);

    protected override void AndThenInitialize()
    {
        var trash = this.Info.GetInvolvedObject<Furniture>(ObjectCategory.TrashCan);
        if (trash != null)
            this.Person.Map.PlaySound("Sounds/TrashCan", trash.Position, trash.Floor);
    }

    protected override CompletionType AndThenIsCompleted() => CompletionType.Completed;

    protected override void AndThenOnCompleted(CompletionType type)
    {
        if (type != CompletionType.Completed)
            return;

        var thrownAway = this.Person.GetHeldObject<Furniture>(true);
        if (thrownAway == null)
            return;

        // The emotion applies only when the object could have been cleaned and a free sink exists,
        // meaning the person threw away something they could have washed.
        if (thrownAway.Type.HasCategory(ObjectCategory.Cleanable) && FindFreeFurniture(this.Person, ObjectCategory.Sink) != null)
            this.Person.AddEmotion(EmotionModifier.ThrewAwayInsteadOfCleaning, 3, TimeSpan.FromHours(1), this.Type);
        this.Person.GainSkill(SkillType.Cleaning, 10000, this.Info);

        // The object is removed from the world first. If no TrashCan is involved, the object is
        // still removed but is stored nowhere.
        thrownAway.RemoveAndUnlink();

        this.Info.GetInvolvedObject<TrashCan>()?.Content.Add(thrownAway);
    }

    public override Action GetNextAction(CompletionType completion)
    {
        // Lazy people never chain further throw-aways, and neither does a run that did not
        // complete.
        if (completion != CompletionType.Completed || this.Person.HasPersonality(PersonalityType.Lazy))
            return null;

        // if there's anything else to throw away, do that next
        var toClean = FindAllFreeFurniture(this.Person, ObjectCategory.CanBeThrownAway).FirstOrDefault(f => CleanDishAction.ShouldClean(f, true, ObjectCategory.CanBeThrownAway));
        // If no candidate is found or it has no free action spot, info stays null and the chain
        // ends.
        var info = toClean?.GetFreeActionSpotInfo(this.Person);
        if (info != null)
            return ActionType.ThrowAway.Construct<Action>(info);
        return null;
    }
}
