using System;
using System.Collections.Generic;
using System.Linq;
using TinyLife.Objects;

namespace TinyLife.Actions;

public partial class ActionInfo {
    /// <summary>
    /// The action object on the goal map: the map object with the stored id, or else the wall between the stored wall positions.
    /// An object that its holder only holds "fake" (a prop such as a phone in hand) is returned only when <paramref name="allowFake"/> is set.
    /// </summary>
    public T GetActionObject<T>(bool allowFake = false) {
        var map = this.GoalMap;
        object obj = map == null ? null
            : this.actionObject != Guid.Empty ? map.GetObject<MapObject>(this.actionObject)
            : this.actionWall != null ? map.GetWallBetween<WallLike>(this.actionWall[0], this.actionWall[1], (int) this.ActionFloor) : null;
        return obj is T ret && (allowFake || obj is not MapObject o || !IsFake(o)) ? ret : default;
    }

    /// <summary>
    /// Calls <paramref name="action"/> for the action object and the auxiliary objects and, if <paramref name="includeIndirectly"/> is set, the object the person holds,
    /// each once, as long as it is a <typeparamref name="T"/> with the given category. Iteration stops when <paramref name="action"/> returns true.
    /// </summary>
    public void ForEachInvolvedObject<T>(Func<T, bool> action, ObjectCategory category = default, bool includeIndirectly = true, bool allowFake = true) where T : MapObject {
        var objects = this.GetInvolvedObjectIds().Select(id => this.GoalMap?.GetObject<T>(id)).Where(o => o != null && (allowFake || !IsFake(o))).ToList();
        if (includeIndirectly && this.Person?.GetHeldObject<MapObject>(allowFake) is T held)
            objects.Add(held);
        foreach (var obj in objects.Distinct()) {
            if ((category == null || obj.HasCategory(this.Person, category)) && action(obj))
                break;
        }
    }

    private static bool IsFake(MapObject obj) => obj.HoldingPerson is { } holder && holder.GetHeldObject<MapObject>(false) != obj;
}
