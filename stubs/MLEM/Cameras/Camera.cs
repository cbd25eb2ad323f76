// Part of the replacement for the MLEM library, written from the game's calls.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Misc;

namespace MLEM.Cameras;

/// <summary>
/// A 2D camera: <see cref="Position"/> is the world point at the screen's top left, and world units are scaled by
/// <see cref="ActualScale"/> to screen pixels.
/// </summary>
public class Camera
{
    /// <summary>A tolerance for comparing camera positions and movements.</summary>
    public const float Epsilon = 0.01F;

    private readonly GraphicsDevice graphicsDevice;
    private float scale = 1;
    private float minScale = float.Epsilon;
    private float maxScale = float.MaxValue;

    /// <summary>The world position at the top left of the screen.</summary>
    public Vector2 Position;
    /// <summary>Whether the view matrix snaps the position to whole screen pixels.</summary>
    public bool RoundPosition = true;
    /// <summary>Whether <see cref="ActualScale"/> grows and shrinks with the viewport relative to <see cref="AutoScaleReferenceSize"/>.</summary>
    public bool AutoScaleWithScreen;
    /// <summary>The viewport size at which automatic scaling leaves <see cref="Scale"/> unchanged.</summary>
    public Point AutoScaleReferenceSize;

    public Camera(GraphicsDevice graphicsDevice)
    {
        this.graphicsDevice = graphicsDevice;
        this.AutoScaleReferenceSize = this.Viewport;
    }

    /// <summary>The zoom chosen by the user or game, kept between <see cref="MinScale"/> and <see cref="MaxScale"/>.</summary>
    public float Scale {
        get => this.scale;
        set => this.scale = MathHelper.Clamp(value, this.minScale, this.maxScale);
    }

    public float MinScale {
        get => this.minScale;
        set {
            this.minScale = value;
            this.Scale = this.scale;
        }
    }

    public float MaxScale {
        get => this.maxScale;
        set {
            this.maxScale = value;
            this.Scale = this.scale;
        }
    }

    private Point Viewport => new(this.graphicsDevice.Viewport.Width, this.graphicsDevice.Viewport.Height);

    /// <summary><see cref="Scale"/>, multiplied by the viewport's size relative to the reference size if auto-scaling.</summary>
    public float ActualScale {
        get {
            if (!this.AutoScaleWithScreen || this.AutoScaleReferenceSize.X <= 0 || this.AutoScaleReferenceSize.Y <= 0)
                return this.scale;
            var vp = this.Viewport;
            return this.scale * Math.Min(vp.X / (float)this.AutoScaleReferenceSize.X, vp.Y / (float)this.AutoScaleReferenceSize.Y);
        }
    }

    /// <summary>The viewport's size in world units.</summary>
    public Vector2 ScaledViewport => this.Viewport.ToVector2() / this.ActualScale;

    /// <summary>The world position at the centre of the screen.</summary>
    public Vector2 LookingPosition {
        get => this.Position + this.ScaledViewport / 2;
        set => this.Position = value - this.ScaledViewport / 2;
    }

    /// <summary>The transform from world to screen coordinates, for <see cref="SpriteBatch.Begin"/>.</summary>
    public Matrix ViewMatrix {
        get {
            var s = this.ActualScale;
            var translation = -this.Position * s;
            if (this.RoundPosition)
                translation = new Vector2(MathF.Round(translation.X), MathF.Round(translation.Y));
            return Matrix.CreateScale(s, s, 1) * Matrix.CreateTranslation(translation.X, translation.Y, 0);
        }
    }

    public Vector2 ToWorldPos(Vector2 pos) => Vector2.Transform(pos, Matrix.Invert(this.ViewMatrix));

    public Vector2 ToCameraPos(Vector2 pos) => Vector2.Transform(pos, this.ViewMatrix);

    /// <summary>The part of the world that is on screen.</summary>
    public RectangleF GetVisibleRectangle() => new(this.ToWorldPos(Vector2.Zero), this.ScaledViewport);

    /// <summary>Changes <see cref="Scale"/> by <paramref name="delta"/>, keeping the world point under <paramref name="zoomCenter"/> (the screen centre by default) in place.</summary>
    public void Zoom(float delta, Vector2? zoomCenter = null)
    {
        var center = zoomCenter ?? this.Viewport.ToVector2() / 2;
        var before = this.ToWorldPos(center);
        this.Scale += delta;
        this.Position += before - this.ToWorldPos(center);
    }
}
