using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MLEM.Textures;
using MLEM.Ui.Elements;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TinyLife.Objects;
using TinyLife.Utilities;

namespace TinyLife.World;

/// <summary>Defines what is between walls on a certain side, such as a window, door, etc.</summary>
[DataContract]
public class Opening {
    /// <summary>The type of this opening</summary>
    [DataMember]
    public readonly OpeningType Type;
    /// <summary>
    /// Kept only so old saves can be read. Validate turns it into Colors.
    /// </summary>
    [DataMember]
    [Obsolete("Use Colors instead")]
    public readonly int Color;
    /// <summary>The colors of this opening</summary>
    [DataMember]
    public int[] Colors;

    public Opening(OpeningType type, int[] colors) {
        this.Type = type;
        this.Colors = colors;
    }

    /// <summary>Draws this opening</summary>
    public virtual void Draw(GameTime time, SpriteBatch batch, Map map, WallLike wall, Vector2 drawPos, bool vertical, float scale, Color? overrideColor) {
        this.Type.Draw(time, batch, map, wall.Positions[0], wall.Positions[1], wall.Floor, drawPos, vertical, scale, this.Colors, overrideColor);
    }

    /// <summary>If objects of the given type can walk through this wall</summary>
    public virtual bool CanWalkThrough(Map map, WallLike wall, MapObject obj) {
        return false;
    }

    /// <summary>If the given furniture type can be placed to cover this opening</summary>
    public virtual bool CanPlaceOn(FurnitureType type) {
        return type.HasCategory(ObjectCategory.CanCoverWindow);
    }

    /// <summary>Validates this opening after it has been deserialized</summary>
    /// <returns>If this opening is valid after deserializing. If not, it will be removed</returns>
    public virtual bool Validate(WallLike wall, Map map) {
        // Saves from before Colors existed get a one-entry array built from the old Color.
        if (this.Colors == null)
            this.Colors = new[] {this.Color};
        // Openings whose type could not be resolved are removed.
        return this.Type != null;
    }

    public virtual IEnumerable<string> GetDescription() {
        yield break;
    }

    public float GetPrice() => this.Type.Price;
}

public class Door : Opening {

    public Door(OpeningType type, int[] colors) : base(type, colors) {}

    /// <summary>
    /// Any door can be walked through unless a subclass restricts it.
    /// </summary>
    public override bool CanWalkThrough(Map map, WallLike wall, MapObject obj) {
        return true;
    }

    public override bool CanPlaceOn(FurnitureType type) {
        return type.HasCategory(ObjectCategory.CanCoverDoor);
    }
}

/// <summary>A door that is closed (can't walk through by default) and opens when someone is in front of it</summary>
public class SwingingDoor : Door {

    [DataMember]
    public LockType Lock;

    public SwingingDoor(OpeningType type, int[] colors) : base(type, colors) {
    }

    /// <summary>
    /// When open, two layers are drawn from texture blocks offset by (2, 0) and (4, 0). The second
    /// layer is given a depth offset of -Tile.Height / 4.
    /// </summary>
    public override void Draw(GameTime time, SpriteBatch batch, Map map, WallLike wall, Vector2 drawPos, bool vertical, float scale, Color? overrideColor) {
        if (this.IsOpen(map, wall)) {
            this.Type.Draw(time, batch, map, wall.Positions[0], wall.Positions[1], wall.Floor, drawPos, vertical, scale, this.Colors, overrideColor, 0, new(2, 0));
            this.Type.Draw(time, batch, map, wall.Positions[0], wall.Positions[1], wall.Floor, drawPos, vertical, scale, this.Colors, overrideColor, -Tile.Height / 4, new(4, 0));
        } else {
            this.Type.Draw(time, batch, map, wall.Positions[0], wall.Positions[1], wall.Floor, drawPos, vertical, scale, this.Colors, overrideColor);
        }
    }

    public override bool CanWalkThrough(Map map, WallLike wall, MapObject obj) {
        // Only people are checked against the lock, using the lot at the wall's first position.
        // Other objects always pass.
        return !(obj is Person p && this.Lock.IsLockedFor(p, map.GetLot(wall.Positions[0])));
    }

    /// <summary>
    /// Open while some person who may pass stands within half a tile around the wall.
    /// </summary>
    public virtual bool IsOpen(Map map, WallLike wall) {
        var lot = map.GetLot(wall.Positions[0]);

        var area = MLEM.Misc.RectangleF.FromCorners(wall.Positions[0].ToVector2() + Vector2.One / 2, wall.Positions[1].ToVector2() + Vector2.One / 2);
        area.Inflate(0.5F, 0.5F);

        foreach (var person in map.GetObjects<Person>(area)) {
            // On residential lots, only residents and invited people open the door. On other lots,
            // or off any lot, anyone who can walk through does.
            if (lot == null || !lot.Type.IsResidential || lot == person.HomeLot || person.WasInvitedIn) {
                if (this.CanWalkThrough(map, wall, person))
                    return true;
            }
        }

        return false;
    }
}

/// <summary>A door that only employees of the lot it is on can walk through</summary>
class StaffOnlyDoor : SwingingDoor {

    public StaffOnlyDoor(OpeningType type, int[] colors) : base(type, colors) {
    }

    /// <summary>
    /// Needs the base lock check to pass and the person to be employed at the same lot as the wall.
    /// </summary>
    public override bool CanWalkThrough(Map map, WallLike wall, MapObject obj) =>
        base.CanWalkThrough(map, wall, obj) &&
        obj is Person p &&
        p.LotEmployment != null &&
        p.LotEmployment.Lot == map.GetLot(wall.Positions[0]);

    public override IEnumerable<string> GetDescription() {
        yield return Localization.Get(LnCategory.Ui, "StaffOnlyDoorDescription");
    }
}
