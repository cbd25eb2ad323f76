/*
 * Marked obsolete; it passes its constructor arguments to LightFurniture and adds nothing of its
 * own.
 */
using System;
using MLEM.Misc;
using TinyLife.World;

namespace TinyLife.Objects;

[Obsolete]
class AutoLightFurniture : LightFurniture
{
    public AutoLightFurniture(Guid id, FurnitureType type, int[] colors, Map map, Microsoft.Xna.Framework.Vector2 pos, float floor) : base(id, type, colors, map, pos, floor)
    {
    }
}
