// Part of the replacement for the MLEM library, written from the game's calls.
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace MLEM.Misc;

/// <summary>Platform-specific services: text input, on-screen keyboards and opening links.</summary>
public abstract class MlemPlatform
{
    /// <summary>The platform in use; the game sets it before it starts.</summary>
    public static MlemPlatform Current { get; set; }

    public delegate void TextInputCallback(object sender, Keys key, char character);

    /// <summary>Makes <paramref name="callback"/> receive every character typed into <paramref name="window"/>.</summary>
    public abstract void AddTextInputListener(GameWindow window, TextInputCallback callback);

    /// <summary>Opens an on-screen keyboard; the result is null where there is none (as on the desktop).</summary>
    public virtual Task<string> OpenOnScreenKeyboard(string title, string description, string defaultText, bool usePasswordMode) => Task.FromResult<string>(null);

    /// <summary>Opens a link or a file with the system's handler; throws if that fails.</summary>
    public abstract void OpenLinkOrFile(string link);

    /// <summary>The desktop platform, where text input comes from a window event with arguments of type <typeparamref name="T"/> (MonoGame's <see cref="TextInputEventArgs"/>).</summary>
    public class DesktopGl<T> : MlemPlatform
    {
        private readonly Action<GameWindow, EventHandler<T>> addTextInputListener;

        public DesktopGl(Action<GameWindow, EventHandler<T>> addTextInputListener)
        {
            this.addTextInputListener = addTextInputListener;
        }

        public override void AddTextInputListener(GameWindow window, TextInputCallback callback)
        {
            this.addTextInputListener(window, (sender, args) => {
                if (args is TextInputEventArgs e)
                    callback(sender, e.Key, e.Character);
            });
        }

        public override void OpenLinkOrFile(string link)
        {
            // the shell picks the desktop's opener (xdg-open, open, or the Windows shell); failures throw
            Process.Start(new ProcessStartInfo(link) { UseShellExecute = true });
        }
    }
}
