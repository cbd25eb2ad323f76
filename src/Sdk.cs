/*
 * Base for platform SDK integrations that the game calls into. Initialize must be implemented and
 * returns a bool; every other hook does nothing by default, with OpenOnScreenKeyboard returning
 * null text and OpenLinkOrFile returning false.
 */
using Microsoft.Xna.Framework;
using MLEM.Ui.Elements;
using System.IO;
using System.Threading.Tasks;
using TinyLife.Goals;

namespace TinyLife;

/// <summary>Interface for SDKs to plug into TinyLife</summary>
internal abstract class Sdk
{
    public abstract bool Initialize();

    public virtual void Update(GameTime time)
    {
    }

    public virtual void Dispose()
    {
    }

    public virtual void OnSaveDisplayed(Group group, string save, PerSaveOptions options)
    {
    }
    
    /// <summary>
    /// Called by SaveHandler.Save for each SDK after the save file and per-save options have been
    /// written.
    /// </summary>
    public virtual void OnGameSaved(string save, PerSaveOptions options)
    {
    }
    
    public virtual void OnSaveDeleted(string save)
    {
    }

    public virtual Task<string> OpenOnScreenKeyboard(string title, string description, string defaultText, bool usePasswordMode) => Task.FromResult<string>(null);

    public virtual bool OpenLinkOrFile(string link) => false;

    public virtual void OnItemExported(FileInfo file, object obj, Panel panel)
    {
    }

    public virtual void OnImportMenuDisplayed(Element parent, Group buttonGroup)
    {
    }

    public virtual void OnCustomContentItemDisplayed(Element parent, MLEM.Ui.Anchor anchor, DirectoryInfo directory)
    {
    }

    public virtual void OnCustomContentMenuDisplayed(Panel panel)
    {
    }

    public virtual void OnAchievementCompleted(Achievement achievement)
    {
    }
}
