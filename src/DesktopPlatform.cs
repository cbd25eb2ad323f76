using System;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using MLEM.Misc;
using TinyLife.Uis;
using TinyLife.Utilities;

namespace TinyLife;

public class DesktopPlatform : MlemPlatform.DesktopGl<TextInputEventArgs>
{
    public DesktopPlatform(Action<GameWindow, EventHandler<TextInputEventArgs>> addListener) : base(addListener)
    {
    }

    /// <summary>
    /// The SDKs are asked in order, one at a time; the first one that returns text ends the search.
    /// If none returns text, the result is null.
    /// </summary>
    public override async Task<string?> OpenOnScreenKeyboard(string title, string description, string defaultText, bool usePasswordMode)
    {
        foreach (var sdk in GameImpl.Instance.Sdks)
            if (await sdk.OpenOnScreenKeyboard(title, description, defaultText, usePasswordMode) is { } result)
                return result;
        return null;
    }

    public override void OpenLinkOrFile(string link)
    {
        try
        {
            // The first SDK that reports handling the link ends the search; only when none does is
            // the base platform used.
            foreach (var sdk in GameImpl.Instance.Sdks)
                if (sdk.OpenLinkOrFile(link))
                    return;

            base.OpenLinkOrFile(link);
        }
        catch (Exception e)
        {
            ProgramConfig.Logger.Error($"Failed to start process for {link}", e);
            Menus.DisplayErrorInfo(Localization.Get(LnCategory.Ui, "ProcessStartErrorInfo", link), ProgramConfig.DirectorySink.CurrentFile, "ProcessStartError");
        }
    }
}
