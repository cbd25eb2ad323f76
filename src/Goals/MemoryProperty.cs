namespace TinyLife.Goals;

/// <summary>
/// The properties that a <see cref="Memory"/> can carry, read through <see cref="Memory.GetProperty"/>.
/// </summary>
public enum MemoryProperty
{
    /// <summary>
    /// The <see cref="TinyLife.Actions.ActionType"/> whose completion created the memory, for memories of the <see cref="MemoryType.ActionDone"/> types.
    /// </summary>
    Action
}
