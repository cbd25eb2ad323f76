using System.Collections.Generic;
using System.Linq;
using MLEM.Input;
using TinyLife.Objects;
using TinyLife.World;

namespace TinyLife.Tools;

public partial class WallpaperTool {

    /// <summary>
    /// The wall sides that painting applies to, each only where its tile is on the lot: the camera-facing side of the hovered wall,
    /// or, while shift or the right trigger is held (the range cursor), every wall side inside the room under the mouse.
    /// </summary>
    private IEnumerable<(Wall wall, int side)> GetSelectedWalls() {
        IEnumerable<(Wall wall, int side)> walls = Enumerable.Empty<(Wall, int)>();
        var room = Map.GetRoom(this.hoveredPos, CurrentFloor);
        if (room != null && (Input.IsModifierKeyDown(ModifierKey.Shift) || Input.IsDown(Options.Instance.RightTrigger))) {
            walls = room.GetWalls().ToList();
        } else if (SelectedWall is Wall wall) {
            walls = new[] { (wall, WallLike.GetIndexForCamera(wall.Positions[0], wall.Positions[1])) };
        }
        return walls.Where(w => IsOnLot(w.wall.Positions[w.side]));
    }
}
