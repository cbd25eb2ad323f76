/*
 * Fridge that holds furniture items, updates them itself and slows their expiration.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;

namespace TinyLife.Objects
{
    public class Fridge : Furniture, IUpdatingObject
    {
        public IUpdatingObject.UpdateMode CurrentMode => IUpdatingObject.UpdateMode.Minor;

        [DataMember]
        public readonly HashSet<Furniture> Items = new HashSet<Furniture>();

        public Fridge(Guid id, FurnitureType type, int[] colors, TinyLife.World.Map map, Vector2 pos, float floor) : base(id, type, colors, map, pos, floor)
        {
        }

        public void Update(GameTime time, TimeSpan passedInGame, float speedMultiplier)
        {
            foreach (var f in this.Items)
            {
                // Pushes expiration forward by 95% of the passed time, so food ages at 5% speed:
                // an hour passing brings expiration only 3 minutes closer. A zero value, meaning
                // the item never expires, stays zero.
                if (f is FoodTypedItem fd && fd.ExpirationTime != TimeSpan.Zero)
                    fd.ExpirationTime += passedInGame * 0.95;

                f.DoUpdate(time, passedInGame, speedMultiplier);
            }
        }

        public override bool Validate()
        {
            if (base.Validate())
            {
                // Drops stored items that fail validation against this map. If the fridge itself
                // fails, Items is left untouched.
                this.Items.RemoveWhere(f => !f.SetMapAndValidate(this.Map));
                return true;
            }
            return false;
        }
    }
}
