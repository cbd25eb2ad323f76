/*
 * Removes puddles lying outside any room after they have existed long enough in game time, with a
 * small random chance on each update once eligible.
 */
using System;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using MLEM.Extensions;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Objects {
	internal class Puddle : Furniture, IUpdatingObject {

		[DataMember]
		private TimeSpan timeAlive;
		
		public IUpdatingObject.UpdateMode CurrentMode => IUpdatingObject.UpdateMode.Minor;

		public Puddle(Guid id, FurnitureType type, int[] colors, Map map, Vector2 pos, float floor) : base(id, type, colors, map, pos, floor) {
		}

		public void Update(GameTime time, TimeSpan passedInGame, float speedMultiplier) {
			if(this.CurrentRoom == null && this.IsInWorld) {
				// Time only builds up while the puddle is outside and in the world.
				this.timeAlive += passedInGame;
				var tile = this.Map.GetTile(this.Position.ToPoint(), this.Floor.Floor());
				var natural = tile != null && tile.Categories.HasFlag(Tile.Category.Natural);
				// On a natural tile the puddle becomes eligible after half an in-game day,
				// otherwise after one day.
				var disappearDays = natural ? 0.5F : 1;
				// Once eligible, each update has a 0.5% chance to remove it.
				if(this.timeAlive.TotalDays >= disappearDays && Furniture.Random.NextSingle() <= 0.005F)
					this.RemoveAndUnlink();
			}
		}

		public override float GetPathCostModifier(Point position) {
			return 25;
		}
	}
}
