/*
 * Draws a puzzle whose picture depends on its Completion value. The constructor precomputes two
 * partly finished texture sets by shifting every region of the type's textures sideways. Draw then
 * picks the full textures or one of those sets for the current rotation, and passes them to the
 * type's layer drawing.
 */
using Microsoft.Xna.Framework;
using MLEM.Extensions;
using MLEM.Graphics;
using MLEM.Misc;
using MLEM.Textures;
using System.Linq;
using System.Runtime.Serialization;
using TinyLife.World;

namespace TinyLife.Objects;

internal class Puzzle : Furniture
{
	/// <summary>
	/// Two partial sets, each keyed by direction. Set k uses the same regions shifted right by (k +
	/// 1) region widths.
	/// </summary>
	private readonly Dictionary<Direction2, TextureRegion[]>[] unfinishedTextures;

	[DataMember]
	public float Completion = 1f;

	public Puzzle(Guid id, FurnitureType type, int[] colors, Map map, Vector2 pos, float floor) : base(id, type, colors, map, pos, floor)
	{
		// For i = 1 and 2, every region is copied with an offset of i times its own width. A
		// 16-pixel-wide frame is therefore read at +16 for the first set and +32 for the second.
		this.unfinishedTextures = Enumerable.Range(1, 2).Select<int, Dictionary<Direction2, TextureRegion[]>>((int i) => this.Type.Textures.ToDictionary<KeyValuePair<Direction2, TextureRegion[]>, Direction2, TextureRegion[]>((Func<KeyValuePair<Direction2, TextureRegion[]>, Direction2>)((KeyValuePair<Direction2, TextureRegion[]> kv) => kv.Key), (Func<KeyValuePair<Direction2, TextureRegion[]>, TextureRegion[]>)((KeyValuePair<Direction2, TextureRegion[]> kv) => Array.ConvertAll<TextureRegion, TextureRegion>(kv.Value, (Converter<TextureRegion, TextureRegion>)((TextureRegion t) => t.OffsetCopy(new Point(t.Area.Width * i, 0))))))).ToArray();
	}

	public override void Draw(GameTime time, object batch, Vector2 pos, float floor, Vector2 drawPos, Color? overrideColor, Direction2 rotation, int[] colors, float drawScale, bool pivot, ParentInfo parent, float depthOffset, List<StaticSpriteBatch.Item> items)
	{
		TextureRegion[] rs;
		if (this.Completion >= 1f)
		{
			rs = Type.Textures[rotation];
		}
		else
		{
			// The value is scaled by the two sets and floored. 0.3 gives 0.6, so index 0; 0.7
			// gives 1.4, so index 1.
			var progress = (this.Completion * unfinishedTextures.Length).Floor();
			rs = this.unfinishedTextures[progress][rotation];
		}

		Type.DrawLayers(Map, pos, floor, batch, drawPos, rotation, rs, colors, drawScale, items, pivot, parent, overrideColor, depthOffset);
	}
}
