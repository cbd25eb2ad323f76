/*
 * Draws a woodworking piece in stages based on how much of its recipe's crafting time has been
 * worked. Recipe, SelectedColors and TimeWorked are saved with the object. Draw swaps in a stage
 * texture colored with the chosen colors, and Validate rejects pieces without a recipe output or
 * colors.
 */
using Microsoft.Xna.Framework;
using MLEM.Graphics;
using MLEM.Misc;
using System.Runtime.Serialization;
using TinyLife.Skills;
using TinyLife.World;
namespace TinyLife.Objects;

public class UnfinishedWoodwork : Furniture
{
	[DataMember]
	public WoodworkingRecipe Recipe;

	[DataMember]
	public int[] SelectedColors;

	[DataMember]
	public TimeSpan TimeWorked;

	public UnfinishedWoodwork(Guid id, FurnitureType type, int[] colors, Map map, Vector2 pos, float floor) : base(id, type, colors, map, pos, floor) { }

	public override void Draw(GameTime time, object batch, Vector2 pos, float floor, Vector2 drawPos, Color? overrideColor, Direction2 rotation, int[] colors, float drawScale, bool pivot, ParentInfo parent, float depthOffset, List<StaticSpriteBatch.Item> items)
	{
		if (this.Recipe != null)
		{
			// The worked fraction is capped at 1 and scaled to stage 0 through 4. For example, 30
			// minutes of a one-hour recipe gives 0.5 * 4 = 2, so the texture used is the type name
			// followed by "2".
			var i = (int)(Math.Min(this.TimeWorked / this.Recipe.CraftingTime, 1) * 4);

			// At stage 0, or without a recipe, the plain furniture texture is drawn instead.
			if (i != 0)
			{
				var t = FurnitureType.GetTexture(this.Type.Settings.Name + i, true);
				// The selected recipe colors tint the stage unless an override color is given.
				this.Type.DrawColumns(this.Map, pos, floor, batch, drawPos, rotation, t, overrideColor ?? Type.GetColor(this.SelectedColors), drawScale, items, pivot, parent, depthOffset);
				return;
			}
		}

		base.Draw(time, batch, pos, floor, drawPos, overrideColor, rotation, colors, drawScale, pivot, parent, depthOffset, items);
	}

	/// <summary>
	/// Without a recipe output and chosen colors the object is invalid, and the base validation must
	/// also pass.
	/// </summary>
	public override bool Validate() => base.Validate() && this.Recipe?.Output is not null && this.SelectedColors is not null;
}
