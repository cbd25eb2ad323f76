/*
 * Draws a wall tile pair with a wallpaper per side, decides whether the wall is shown lowered, and
 * prices it including its wallpapers. OnRoomOrCameraRotationChanged caches the auto-mode lowered
 * flag, the room on the camera side and the lot; Validate and OnAdded both refresh that cache, and
 * Draw and IsDown read it, so it goes stale if rooms or camera rotation change without that call.
 */
using System;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Extensions;
using TinyLife.Objects;

namespace TinyLife.World
{
    public class Wall : WallLike
    {
        /// <summary>
        /// Two slots, picked in Draw by GetIndexForCamera from the two positions, so each side of
        /// the wall can carry its own wallpaper.
        /// </summary>
        [DataMember] public readonly Wallpaper[] Wallpapers = new Wallpaper[2];
        private bool isDownInAutoMode;
        private Room roomBelow;
        private Lot currentLot;

        public const int Price = 125;

        public Wall(int floor, params Point[] positions) : base(floor, positions)
        {
            // Both sides start with the first variant registered under "Default".
            Array.Fill(this.Wallpapers, Wallpaper.Wallpapers["Default"][0]);
        }

        public override void Draw(Map map, GameTime time, SpriteBatch batch, Vector2 drawPos,
            Color? overrideColor = null, bool drawOpening = true, bool isInWorld = true)
        {
            var isDown = isInWorld && this.IsDown();
            var index = GetIndexForCamera(this.Positions[0], this.Positions[1]);
            var isVertical = IsVertical(this.Positions[0], this.Positions[1]);
            // Passed as the shadow argument of Wallpaper.Draw, so the shadow overlay is drawn on
            // floor 0 or when a room was cached for the camera-side tile.
            var drawRoof = this.Floor == 0 || this.roomBelow != null;

            this.Wallpapers[index].Draw(time, batch, map, this.Positions[0], this.Positions[1], this.Floor, drawPos, this.GetDisplayMode(), isDown,
                IsVerticalForCamera(isVertical), 1, drawRoof, overrideColor: overrideColor);
            // A lowered wall suppresses the opening drawing even if the caller asked for it.
            base.Draw(map, time, batch, drawPos, overrideColor, drawOpening && !isDown, isInWorld);
        }

        public bool IsDown()
        {
            // Walls on a hidden lot, or below the floor currently being viewed, are always drawn
            // standing.
            if (Map.IsLotHidden(this.currentLot) || Options.Instance.CurrentFloor > this.Floor)
                return false;
            return Options.Instance.WallMode switch
            {
                WallDisplay.Auto => this.isDownInAutoMode,
                WallDisplay.Down => true,
                _ => false
            };
        }

        public WallMode GetDisplayMode()
        {
            return this.Opening == null ? WallMode.Full : this.Opening.Type.WallMode;
        }

        public override float GetPrice()
        {
            // With two ModernBricks sides (16 each) the result is the base price + 125 + 32.
            var price = base.GetPrice() + Wall.Price;
            foreach (var w in this.Wallpapers)
            {
                if (w != null)
                    price += w.GetPrice();
            }

            return price;
        }

        public override bool Validate(Map map)
        {
            // Null slots are refilled with the default wallpaper before the cached room and lot
            // state is rebuilt.
            for (var i = 0; i < this.Wallpapers.Length; i++)
                this.Wallpapers[i] ??= Wallpaper.Wallpapers["Default"][0];
            this.OnRoomOrCameraRotationChanged(map);
            return base.Validate(map);
        }

        public override void OnAdded(Map map)
        {
            base.OnAdded(map);
            this.OnRoomOrCameraRotationChanged(map);
        }

        internal void OnRoomOrCameraRotationChanged(Map map)
        {
            var index = GetIndexForCamera(this.Positions[0], this.Positions[1]);
            // In auto mode the wall lowers when a room exists on the tile opposite the camera-side
            // index.
            this.isDownInAutoMode = map.GetRoom(this.Positions[1 - index], this.Floor) != null;
            this.roomBelow = map.GetRoom(this.Positions[index], this.Floor);
            this.currentLot = map.GetLot(this.Positions[0]);
        }
    }
}
