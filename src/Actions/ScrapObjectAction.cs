/*
 * Scraps an object by queuing a ThrowAway action at a free action spot of an involved scrappable
 * object or trash can. Afterwards it adds a ScrappedSomeonesProject emotion when the person did
 * not create the object.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Uis;
using TinyLife.World;

namespace TinyLife.Actions;

internal class ScrapObjectAction : MultiAction
{
    [System.Runtime.Serialization.DataMember]
    private bool creator;

    public ScrapObjectAction(ActionType type, ActionInfo info) : base(type, info)
    {
    }

    protected override IEnumerable<Action> CreateFirstActions()
    {
        Furniture trash = this.Info.GetInvolvedObject<Furniture>(ObjectCategory.CanBeScrapped | ObjectCategory.TrashCan);
        ActionInfo info = trash?.GetFreeActionSpotInfo(this.Person);
        if (info != null)
        {
            // Recorded here, while the object is at hand, for use at completion. If no free spot
            // is found, it stays false.
            this.creator = trash.Creator == this.Person;
            yield return ActionType.ThrowAway.Construct<Action>(info);
        }
    }

    protected override CompletionType AndThenIsCompleted()
    {
        return CompletionType.Completed;
    }

    protected override void AndThenOnCompleted(CompletionType type)
    {
        if (type == CompletionType.Completed)
        {
            if (!this.creator)
                this.Person.AddEmotion(EmotionModifier.ScrappedSomeonesProject, 2, TimeSpan.FromHours(1), this.Type, true);
        }
    }
}
