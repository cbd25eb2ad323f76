// Part of the replacement for the MLEM.Ui library, written from the game's calls: helpers the widgets share.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Graphics;
using MLEM.Misc;

namespace MLEM.Ui.Elements;

internal static class WidgetHelper {

    /// <summary>The mouse position in the coordinates the element is laid out in (undoing the transforms of it and its ancestors).</summary>
    public static Vector2 GetMousePosition(Element element) {
        var pos = element.Input.MousePosition.ToVector2();
        foreach (var e in element.GetParentTree().Reverse().Append(element))
            pos = e.TransformInverse(pos);
        return pos;
    }

    /// <summary>Runs <paramref name="draw"/> with drawing clipped to <paramref name="clip"/> (intersected with any clip already set).</summary>
    public static void DrawClipped(SpriteBatch batch, SpriteBatchContext context, RectangleF clip, Action<SpriteBatchContext> draw) {
        var device = batch.GraphicsDevice;
        var tl = Vector2.Transform(clip.Location, context.TransformMatrix);
        var br = Vector2.Transform(clip.Location + new Vector2(clip.Width, clip.Height), context.TransformMatrix);
        var rect = new Rectangle((int) Math.Floor(tl.X), (int) Math.Floor(tl.Y), (int) Math.Ceiling(br.X - Math.Floor(tl.X)), (int) Math.Ceiling(br.Y - Math.Floor(tl.Y)));
        var oldScissor = device.ScissorRectangle;
        var wasClipped = context.RasterizerState?.ScissorTestEnable == true;
        rect = Rectangle.Intersect(rect, wasClipped ? oldScissor : device.Viewport.Bounds);
        batch.End();
        var clipped = context;
        clipped.RasterizerState = wasClipped ? context.RasterizerState : ScissorState;
        device.ScissorRectangle = rect;
        clipped.Begin(batch);
        draw(clipped);
        batch.End();
        device.ScissorRectangle = oldScissor;
        context.Begin(batch);
    }

    private static readonly RasterizerState ScissorState = new() {CullMode = CullMode.CullCounterClockwiseFace, ScissorTestEnable = true};

}
