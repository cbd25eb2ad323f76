/*
 * Draws screen furniture and, while it is on and not broken, an extra screen-content layer on top
 * of it. Content holds the content name, which TurnOn sets and TurnOff clears. At draw time the
 * name is decorated with prefixes from the furniture-based rules and looked up as a "Screen"
 * texture. The per-rotation sprite effect decides whether the layer is drawn at all and whether it
 * is mirrored.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Extensions;
using MLEM.Graphics;
using MLEM.Misc;
using MLEM.Textures;
using System.Linq;
using System.Runtime.Serialization;
using TinyLife.World;

namespace TinyLife.Objects;

public class ScreenObject : BreakableFurniture
{
	/// <summary>
	/// Applied in list order through Aggregate, so each matching rule prepends its prefix to the
	/// previous result. For content "Foo", matching the first and last rules gives "RetroTvFoo".
	/// </summary>
	public static readonly List<(Func<Furniture, bool> condition, Func<Furniture, string, string> apply)> ScreenContentOverrides = new()
{
	(t => t.Type.HasCategory(ObjectCategory.Television), (_, s) => "Tv" + s),
	(t => t.Type.HasCategory(ObjectCategory.Computer), (_, s) => "Computer" + s),
	(t => t.Type == FurnitureType.OldComputer, (_, s) => "Square" + s),
	(t => t.Type == FurnitureType.MobilePhone, (_, s) => "Phone" + s),
	(t => t.Type == FurnitureType.ModernLandlinePhone, (_, s) => "ModernLandlinePhone" + s),
	(t => t.Type == FurnitureType.RetroTv, (_, s) => "Retro" + s),
};

	/// <summary>
	/// A per-type replacement for the default rotation rule in Draw. The mobile phone rule never
	/// returns null, so its screen is drawn in all four rotations.
	/// </summary>
	public static readonly Dictionary<FurnitureType, Func<Direction2, SpriteEffects?>> DrawScreenContentOverrides = new()
{
	{ FurnitureType.MobilePhone, d => d is Direction2.Up or Direction2.Down ? SpriteEffects.FlipHorizontally : SpriteEffects.None },
};

	[DataMember]
	public string Content { get; private set; }

	public bool IsOn => !this.Broken && this.Content != null;

	public ScreenObject(Guid id, FurnitureType type, int[] colors, Map map, Vector2 pos, float floor) : base(id, type, colors, map, pos, floor) { }

	public override void Draw(GameTime time, object batch, Vector2 pos, float floor, Vector2 drawPos, Color? overrideColor, Direction2 rotation, int[] colors, float drawScale, bool pivot, ParentInfo parent, float depthOffset, List<StaticSpriteBatch.Item> items)
	{
		base.Draw(time, batch, pos, floor, drawPos, overrideColor, rotation, colors, drawScale, pivot, parent, depthOffset, items);

		if (this.IsOn)
		{
			// A null effect means no screen is drawn. By default Up and Left show none, Right is
			// mirrored and Down is drawn unflipped.
			var effect = DrawScreenContentOverrides.TryGetValue(this.Type, out var f) ? f(rotation) : (rotation switch
			{
				Direction2.Up or Direction2.Left => (SpriteEffects?) null,
				Direction2.Right => SpriteEffects.FlipHorizontally,
				_ => SpriteEffects.None,
			});

			if (effect != null)
			{
				var screen = FurnitureType.GetTexture("Screen" + ScreenContentOverrides.Aggregate(this.Content, (s, e) => e.condition(this) ? e.apply(this, s) : s), true);

				var dPos = drawPos;
				if (pivot)
					dPos -= this.Type.GetReferenceTexture(rotation).PivotPixels;

				// The extra five layer depths place the content in front of the furniture that
				// base.Draw has just drawn.
				this.Type.DrawColumns(this.Map, pos, floor, batch, dPos, rotation, screen, overrideColor ?? Color.White, drawScale, items, pivot, parent, depthOffset + 5 * parent.LayerDepth, effect.Value);
			}
		}
	}

	public void TurnOn(string content)
	{
		this.Content = content;
	}

	public void TurnOff()
	{
		this.Content = null;
	}
}
