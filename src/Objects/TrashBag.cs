/*
 * Drops any stored furniture that fails validation against this bag's map before running the
 * normal furniture validation.
 */
using Microsoft.Xna.Framework;
using System.Runtime.Serialization;
using TinyLife.World;

namespace TinyLife.Objects;

public class TrashBag : Furniture
{
	[DataMember]
	public readonly List<Furniture> Content = [];

	public TrashBag(Guid id, FurnitureType type, int[] colors, Map map, Vector2 pos, float floor) : base(id, type, colors, map, pos, floor) { }

	public override bool Validate()
	{
		this.Content.RemoveAll(c => !c.SetMapAndValidate(this.Map));
		return base.Validate();
	}
}
