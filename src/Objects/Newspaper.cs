/*
 * Furniture stamped with a serialized day; it counts as expired once two whole days of map time
 * have passed, and hover descriptions also show its display name.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using Newtonsoft.Json;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Objects;

public class Newspaper : Furniture
{
    [DataMember] public System.TimeSpan Day;
    /// <summary>
    /// TimeSpan.Days counts only whole days, so a stamp at day 5 expires at day 7, while 1 day 23
    /// hours later still gives 1.
    /// </summary>
    public bool IsExpired => (this.Map.Time - this.Day).Days >= 2;

    [JsonConstructor]
    internal Newspaper(System.Guid id, FurnitureType type, int[] colors, Map map, Vector2 pos, float floor) : base(id, type, colors, map, pos, floor)
    {
    }

    public override void GetDescription(List<string> description, bool forHoverInfo)
    {
        base.GetDescription(description, forHoverInfo);
        if (forHoverInfo)
            description.Add(this.DisplayName);
    }
}
