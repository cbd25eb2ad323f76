/*
 * Sends the person to a trash can to rummage for 10 in-game minutes in a working pose, depleting
 * hygiene. Only a full completion can find something. If the can is not empty and a 75% roll
 * succeeds, a random item is removed and either held, if holdable, or moved to household storage,
 * followed by a success emotion. Otherwise an unsuccessful emotion is added.
 */
using System;
using Microsoft.Xna.Framework;
using MLEM.Extensions;
using System.Collections.Generic;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.Uis;
using TinyLife.Utilities;

namespace TinyLife.Actions;

internal class RummageAction : MultiAction
{
    public RummageAction(ActionType type, ActionInfo info) : base(type, info)
    {
    }

    protected override IEnumerable<Action> CreateFirstActions()
    {
        return this.GoToActionLocation(ObjectCategory.TrashCan);
    }

    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);

        this.Person.CurrentPose = this.Person.CurrentPose.ToWorking();
        this.Person.DepleteNeed(NeedType.Hygiene, 50, speedMultiplier);
    }

    protected override CompletionType AndThenIsCompleted() => this.CompleteIfTimeUp(TimeSpan.FromMinutes(10), true);

    protected override void AndThenOnCompleted(CompletionType type)
    {
        base.AndThenOnCompleted(type);

        if (type != CompletionType.Completed)
            return;

        TrashCan can = this.Info.GetActionObject<TrashCan>();
        if (can != null && can.Content.Count > 0 && Random.NextSingle() <= 0.75f)
        {
            Furniture obj = Random.GetRandomEntry(can.Content);

            can.Content.Remove(obj);

            bool holdable = obj.Type.HasCategory(ObjectCategory.Holdable);
            // A holdable item is added to the person's map before being held. Other items go to
            // the household's furniture storage, which is skipped when there is no household.
            if (holdable)
            {
                this.Person.Map.AddObject(obj);
                this.Person.SetHeldObject(obj, false);
            }
            else
                this.Person.Household?.FurnitureStorage.Add(obj);

            // The notification goes only to the player's household, and its key differs depending
            // on where the item went.
            if (this.Person.IsCurrentHousehold)
                Notifications.Add(this.Person, Localization.Get(LnCategory.Ui, holdable ? "RummageFind" : "RummageFindStorage", this.Person.FirstName, obj.DisplayName));
            this.Person.AddEmotion(EmotionModifier.SuccessfulRummaging, 3, TimeSpan.FromHours(1), this.Type);
        }
        else
            this.Person.AddEmotion(EmotionModifier.UnsuccessfulRummaging, 3, TimeSpan.FromHours(1), this.Type);
    }
}
