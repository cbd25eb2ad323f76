/*
 * Draws a trash can that slowly fills with random furniture over in-game days. Each minor update
 * may add one item, and Draw adds an extra content layer whenever Content is not empty. Validate
 * drops items that fail validation against the map, and every stored item lowers the room's
 * decorative rating by one.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Extensions;
using MLEM.Graphics;
using MLEM.Misc;
using MLEM.Textures;
using System.Linq;
using System.Runtime.Serialization;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Objects;

public class TrashCan : Furniture, IUpdatingObject
{
	/// <summary>
	/// Loaded from the type's texture name with "Content" appended. Draw skips any rotation missing
	/// from this set.
	/// </summary>
	private readonly Dictionary<Direction2, TextureRegion[]> trashTextures;

	public IUpdatingObject.UpdateMode CurrentMode => IUpdatingObject.UpdateMode.Minor;

	[DataMember]
	public readonly List<Furniture> Content = [];

	public TrashCan(Guid id, FurnitureType type, int[] colors, Map map, Vector2 pos, float floor) : base(id, type, colors, map, pos, floor)
	{
		this.trashTextures = FurnitureType.GetTextures(type.Settings.TextureName + "Content");
	}

	public void Update(GameTime time, TimeSpan passedInGame, float speedMultiplier)
	{
		// A new day is detected when subtracting this update's elapsed game time lands on a
		// different day number. Filling then happens at most once a day, with a 10% chance, only
		// while the can holds fewer than two items and stands on no lot.
		if ((this.Map.Time - passedInGame).Days != this.Map.Time.Days && this.Content.Count < 2 && this.CurrentLot == null && Random.NextSingle() <= 0.1f)
		{
			// Any buyable type costing at most 2000 can be picked, and each color scheme gets a
			// random index.
			var type = Random.GetRandomEntry(FurnitureType.Types.Values.Where((FurnitureType t) => !t.HasCategory(ObjectCategory.NonBuyable) && t.Settings.Price <= 2000).ToArray());
			var color = type.Settings.ColorSchemes.Select((ColorScheme c) => Random.Next(c.Count)).ToArray();
			// The item is built off the map at (-1, -1) on floor -1, since it only exists inside
			// the can.
			this.Content.Add(type.Construct<Furniture>(color, this.Map, new(-1), -1));
		}
	}

	public override void Draw(GameTime time, object batch, Vector2 pos, float floor, Vector2 drawPos, Color? overrideColor, Direction2 rotation, int[] colors, float drawScale, bool pivot, ParentInfo parent, float depthOffset, List<StaticSpriteBatch.Item> items)
	{
		base.Draw(time, batch, pos, floor, drawPos, overrideColor, rotation, colors, drawScale, pivot, parent, depthOffset, items);
		if (this.Content.Count > 0 && trashTextures.TryGetValue(rotation, out var rs))
		{
			if (pivot)
				drawPos -= this.Type.GetReferenceTexture(rotation).PivotPixels;

			// The first content layer gets +0.5 depth and the second +1.0.
			for (int i = 0; i < rs.Length; i++)
				this.Type.DrawColumns(this.Map, pos, floor, batch, drawPos, rotation, rs[i], overrideColor ?? Color.White, drawScale, items, pivot, parent, depthOffset + 0.5f * (i + 1) /* add some level of depth so the content is below and the can can be hovered, even though the content is essentially a part of the can */);
		}
	}

	public override bool Validate()
	{
		this.Content.RemoveAll(c => !c.SetMapAndValidate(this.Map));
		return base.Validate();
	}

	public override float GetDecorativeRating(Room room)
		=> base.GetDecorativeRating(room) - this.Content.Count;
}
