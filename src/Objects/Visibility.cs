using TinyLife.World;

namespace TinyLife.Objects;

/// <summary>
/// An enum representing different visibility types for map objects.
/// </summary>
public enum Visibility
{
    /// <summary>
    /// The map object is only visible when regular on-screen, and updated only when visible (with no extended updating).
    /// <para>Use this for all regular objects, like an object.</para>
    /// </summary>
    WhenVisible,
    /// <summary>
    /// The map object is only visible when regular on-screen, and recieves updates even when off-screen (extended updating).
    /// <para>Use this for objects that need automatic updating, like a washing machine process.</para>
    /// </summary>
    WhenVisibleExt,
    /// <summary>
    /// The map object is visible when regular on-screen, and until you're zoomed out more than all the rooms.<br/>
    /// <para>Use this for walls and other big objects.</para>
    /// </summary>
    HideZoomedOut,
    /// <summary>
    /// The map object is always visible, and updated even when offscreen (extended updating).
    /// <para>Use this for UI elements and static UI elements and such.</para>
    /// </summary>
    Static
}
