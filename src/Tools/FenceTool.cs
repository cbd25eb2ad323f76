/*
 * Lets the player place fences by dragging between two tile corners in build mode. Update rounds
 * the mouse to a tile corner and watches the press and release of the interact button. A press
 * stores the start corner, and a release hands both corners to WallTool to build one FenceWall per
 * segment inside an undoable action. Draw previews the same segments with the chosen type and
 * colors. The build-mode panel lists fence types by price, and the zoom panel holds a color picker
 * that writes straight into the shared selectedColors array.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Extensions;
using MLEM.Ui;
using MLEM.Ui.Elements;
using TinyLife.Objects;
using TinyLife.Uis;
using TinyLife.Utilities;
using MLEM.Input;

namespace TinyLife.Tools
{
    public class FenceTool : Tool
    {
        private Point hoveredTile;
        private Point? selectedTile;
        private bool wasInteractDown;

        private FenceType selectedType;
        private int[] selectedColors;

        private Group zoomGroup;

        public FenceTool() : base( TextureHandler.UiTexture[new Point( 10, 0 )],false ) { }

        public override void Update( GameTime time )
        {
            base.Update( time );

            // Adding 0.5 before flooring rounds to the nearest corner rather than truncating, so
            // (3.6, 2.2) becomes (4.1, 2.7) and then (4, 2).
            this.hoveredTile = (MousePos + new Vector2( 0.5f )).FloorCopy().ToPoint();

            if( Tool.SelectedWall is FenceWall fence && Tool.IsCopyPressed )
            {
                this.selectedType = fence.Type;
                // ToArray copies the colors, so later picks in the color selection don't recolor
                // the fence that was copied from.
                this.selectedColors = fence.Colors.ToArray();
                this.UpdateZoomGroup();
            }

            bool isDown = Tool.Input.IsAnyDown( MouseButton.Left, Options.Instance.AButton );
            if( WallTool.IsInBounds( this.hoveredTile, true ) )
            {
                // The build happens on the frame the button goes from down to up, which ends a
                // drag.
                if( this.wasInteractDown && !isDown )
                {
                    if( WallTool.IsValidWallSelection( this.hoveredTile, this.selectedTile, true ) )
                    {
                        var undo = new UndoableAction( false );
                        // Each new fence gets its own copy of selectedColors, so changing colors
                        // afterwards leaves built fences as they are.
                        WallTool.BuildWall( undo, this.hoveredTile, this.selectedTile, ( floor, tiles ) => new FenceWall( this.selectedType, this.selectedColors.ToArray(), floor, tiles ), this.selectedType.Price, true );
                        UndoRedoStack.AddAndExecute( undo );
                    }
                    // The start corner is cleared after every release, whether or not the
                    // selection was valid.
                    this.selectedTile = null;
                }
                else if( !this.wasInteractDown && isDown )
                {
                    this.selectedTile = this.hoveredTile;
                }
            }
            else if( !isDown )
            {
                this.selectedTile = null;
            }

            // Stored for the next frame's press and release checks.
            this.wasInteractDown = isDown;
        }

        public override void Draw( GameTime time, SpriteBatch batch )
        {
            base.Draw( time, batch );

            if( WallTool.IsValidWallSelection( this.hoveredTile, this.selectedTile, true ) )
            {
                // iterate over the places were walls are placed
                WallTool.IterateWalls( this.selectedTile.Value, this.hoveredTile, ( p1, p2 ) =>
                {
                    var pos = WallLike.GetDrawPos( p1, p2, Tool.CurrentFloor );
                    bool isVertical = WallLike.IsVerticalForCamera( WallLike.IsVertical( p1, p2 ) );

                    // draw the wall
                    this.selectedType.Draw( time, batch, Tool.Map, p1, p2, Tool.CurrentFloor, pos, isVertical, 1, true, true, this.selectedColors, Options.Instance.CameraRotation, null );
                } );
            }
        }

        public override CursorType GetMouseCursor()
        {
            // The check is against the price of a single segment, not the whole drag.
            return Tool.Money >= this.selectedType.Price ? CursorType.Wall : CursorType.Disallowed;
        }

        public override bool CanUndoRedo()
        {
            // Undo and redo are blocked while a drag is in progress, so the stored start corner
            // can't outlive the change it was made for.
            return !this.selectedTile.HasValue;
        }

        public override bool ShouldHighlightSelectedObject( object obj )
        {
            return false;
        }

        protected override void InitBuildModeUi( Panel content, Panel zoom )
        {
            base.InitBuildModeUi( content, zoom );

            this.zoomGroup = zoom.AddChild( new Group( Anchor.TopLeft, new Vector2( 1, 7 ), true ), -1 );

            // Large preview of the selected type with its current colors, drawn at 1.5 scale.
            zoom.AddChild(
                new Group( Anchor.AutoCenter, new Vector2( 1, 50 ), false ) {
                    OnDrawn = ( g, time, batch, _ ) => this.selectedType.DrawUi( g, batch, time, Tool.Map, this.selectedColors, 1.5f )
                }, -1 );
            foreach( var type in FenceType.Types.Values.OrderBy( t => t.Price ) )
            {
                // One zero per color scheme, so each scheme starts at its first color.
                var defaultColors = type.ColorSchemes.Select( _ => 0 ).ToArray();
                content.AddChild( Tool.BuildModeButton( Localization.Get( LnCategory.BuildMode, type.Name ), _ => {
                    this.selectedType = type;
                    // A copy is taken, so picks in the color selection leave the defaults used by
                    // this button's icon unchanged.
                    this.selectedColors = defaultColors.ToArray();
                    this.UpdateZoomGroup();
                }, ( e, time, batch, _ ) => type.DrawUi( e, batch, time, Tool.Map, defaultColors, 0.5f ), type.Price, type.Icon ), -1 );
            }
        }

        private void UpdateZoomGroup()
        {
            this.zoomGroup.RemoveChildren();
            this.zoomGroup.AddChild( Tool.ColorSelection( this.selectedType.ColorSchemes, ( i, c ) => this.selectedColors[i] = c, ( i, c ) => this.selectedColors[i] == c ), -1 );
        }
    }
}
