/*
 * A debug world-editing tool that creates lots by dragging. A press records the first corner tile.
 * Each frame the hovered tile is tracked as the opposite corner. When the button is released, the
 * rectangle between the two corners is added to the map as a lot.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Extensions;
using MLEM.Input;
using MLEM.Misc;
using MLEM.Startup;
using MLEM.Ui.Elements;
using TinyLife.Uis;
using TinyLife.Utilities;

namespace TinyLife.Tools
{
    public class LotTool : Tool
    {
        private Point? firstSelection;
        private Point hoveredTile;

        public LotTool() : base(TextureHandler.UiTexture[new Point(8, 1)], false)
        {
        }

        public override void Update(GameTime time)
        {
            base.Update(time);

            // Adding half a tile before flooring rounds to the nearest tile corner. For example,
            // an x of 3.6 becomes 4.1 and then 4.
            var mousePos = this.MousePos + new Vector2(0.5F);
            this.hoveredTile = mousePos.FloorCopy().ToPoint();

            // Release is checked before a new press, so a drag finishes only once both the mouse
            // and the gamepad A button are up. An empty area adds no lot, but the selection is
            // still cleared.
            if (this.firstSelection != null && !Tool.Input.IsAnyDown(MouseButton.Left, Options.Instance.AButton))
            {
                var area = this.GetCurrentArea();
                if (!area.IsEmpty)
                {
                    Tool.Map.AddLot((Rectangle)area);
                    MlemGame.LoadContent<SoundEffect>("Sounds/PlaceGeneric").Play(0.5F, 0, 0);
                }
                this.firstSelection = null;
            }
            else if (this.firstSelection == null && Tool.Input.IsAnyPressedAvailable(MouseButton.Left, Options.Instance.AButton))
                this.firstSelection = this.hoveredTile;
        }

        public override void Draw(GameTime time, SpriteBatch batch)
        {
            base.Draw(time, batch);
            if (this.firstSelection != null)
                batch.DrawIsoArea(this.GetCurrentArea(), 0, Color.LightGreen, true);
        }

        /// <summary>
        /// Undo and redo are blocked while a drag is in progress.
        /// </summary>
        public override bool CanUndoRedo() => this.firstSelection == null;

        public override bool ShouldHighlightSelectedObject(object obj) => false;

        public override void OnButtonCreated(Button button)
        {
            base.OnButtonCreated(button);
            // The tool's button stays hidden unless world editing is enabled in the debug options.
            button.OnUpdated += (e, _) => e.IsHidden = !Debug.EditWorld;
        }

        private RectangleF GetCurrentArea()
        {
            if (this.firstSelection == null)
                return RectangleF.Empty;
            return RectangleF.FromCorners(this.firstSelection.Value.ToVector2(), this.hoveredTile.ToVector2());
        }
    }
}
