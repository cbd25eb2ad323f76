/*
 * Moves certain furniture into the household's storage. The person walks to the object, which is
 * unlinked and held, works for three minutes, and on success the object is removed from the map
 * and added to storage. Items lists the storable furniture types together with their availability
 * checks.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Newtonsoft.Json;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Utilities;

namespace TinyLife.Actions;

public class StoreAction : MultiAction
{
    /// <summary>
    /// A custom painting is offered only when it has a parent furniture; a puzzle is always valid.
    /// </summary>
    public static readonly Dictionary<FurnitureType, ActionType.CanExecuteDelegate> Items = new()
    {
        [FurnitureType.CustomPainting] = (i, _) => i.GetActionObject<Furniture>()!.ParentFurniture != null ? CanExecuteResult.Valid : CanExecuteResult.Hidden,
        [FurnitureType.Puzzle] = (i, _) => CanExecuteResult.Valid
    };

    [JsonConstructor]
    internal StoreAction(ActionType type, ActionInfo info) : base(type, info) { }

    protected override IEnumerable<Action?> CreateFirstActions()
    {
        return this.GoToActionLocation();
    }

    protected override void AndThenInitialize()
    {
        var furniture = this.Info.GetActionObject<Furniture>(true);

        // Only listed types are picked up. OnCompleted checks the held object's type again, so
        // other objects are never stored.
        if (furniture != null && Items.ContainsKey(furniture.Type))
        {
            furniture.UnlinkParentsAndChildren();
            this.Person.SetHeldObject(furniture);
        }
    }

    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);

        this.Person.CurrentPose = this.Person.CurrentPose.ToWorking();
    }

    protected override CompletionType AndThenIsCompleted()
    {
        return this.CompleteIfTimeUp(TimeSpan.FromMinutes(3), true);
    }

    protected override void AndThenOnCompleted(CompletionType type)
    {
        // On failure or interruption nothing is moved to storage.
        if (type is not CompletionType.Completed)
            return;

        var furniture = this.Person.GetHeldObject<Furniture>();
        if (furniture != null && Items.ContainsKey(furniture.Type))
        {
            furniture.RemoveAndUnlink();
            this.Person.Household?.FurnitureStorage.Add(furniture);
        }
    }
}
