// Part of the replacement for the MLEM library, written from the game's calls.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MLEM.Extensions;

public static class GraphicsExtensions
{
    private static Point? windowedSize;

    /// <summary>Switches between fullscreen at the display's size and the previous windowed size.</summary>
    public static void SetFullscreen(this GraphicsDeviceManager manager, bool fullscreen)
    {
        if (manager.IsFullScreen == fullscreen)
            return;
        var device = manager.GraphicsDevice;
        if (fullscreen) {
            windowedSize = new Point(manager.PreferredBackBufferWidth, manager.PreferredBackBufferHeight);
            var mode = (device?.Adapter ?? GraphicsAdapter.DefaultAdapter).CurrentDisplayMode;
            manager.PreferredBackBufferWidth = mode.Width;
            manager.PreferredBackBufferHeight = mode.Height;
        } else if (windowedSize is { } size) {
            manager.PreferredBackBufferWidth = size.X;
            manager.PreferredBackBufferHeight = size.Y;
        }
        manager.IsFullScreen = fullscreen;
        manager.ApplyChangesSafely();
    }

    /// <summary>Applies the manager's changes once its device exists; before that they are picked up when the device is created.</summary>
    public static void ApplyChangesSafely(this GraphicsDeviceManager manager)
    {
        if (manager.GraphicsDevice == null || manager.GraphicsDevice.IsDisposed)
            return;
        manager.ApplyChanges();
    }

    /// <summary>Draws into <paramref name="target"/> until the returned object is disposed, which restores the render targets bound before (so calls nest).</summary>
    public static IDisposable WithRenderTarget(this GraphicsDevice device, RenderTarget2D target)
    {
        var previous = device.GetRenderTargets();
        device.SetRenderTarget(target);
        return new TargetRestore(device, previous);
    }

    private sealed class TargetRestore : IDisposable
    {
        private readonly GraphicsDevice device;
        private RenderTargetBinding[] previous;

        public TargetRestore(GraphicsDevice device, RenderTargetBinding[] previous)
        {
            this.device = device;
            this.previous = previous;
        }

        public void Dispose()
        {
            if (this.previous == null)
                return;
            if (this.previous.Length > 0)
                this.device.SetRenderTargets(this.previous);
            else
                this.device.SetRenderTarget(null);
            this.previous = null;
        }
    }
}
