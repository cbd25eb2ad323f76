using System;

namespace TinyLife.Actions;

/// <summary>
/// Represents a result of <see cref="Action.CanExecute(ActionInfo, bool)" />
/// </summary>
/// <param name="Name">The result name</param>
/// <param name="Type">The result type</param>
public readonly record struct CanExecuteResult(string Name, CanExecuteResult.ResultType Type = CanExecuteResult.ResultType.Invalid)
{
    /// <summary>
    /// The default valid result
    /// </summary>
    public static readonly CanExecuteResult Valid = new(nameof(Valid), ResultType.Valid);

    /// <summary>
    /// The default name if the action cannot be executed due to the hiding the action from the interface
    /// </summary>
    public static readonly CanExecuteResult Hidden = new(nameof(Hidden), ResultType.Hidden);

    // The default different invalid types

    /// <summary>
    /// The names are the names used as localization keys when checking any of the default results or when handling the normal invalid results that <see cref="Action.CanExecute"/> returns
    /// </summary>
    public static readonly CanExecuteResult ObjectBroken = new(nameof(ObjectBroken));
    /// <summary>
    /// Each name doubles as the localization key for the reason shown when an action is
    /// unavailable.
    /// </summary>
    public static readonly CanExecuteResult NotYours = new(nameof(NotYours));
    public static readonly CanExecuteResult NotEnoughMoney = new(nameof(NotEnoughMoney));
    public static readonly CanExecuteResult NotEnoughSkill = new(nameof(NotEnoughSkill));
    public static readonly CanExecuteResult LotStaffOnly = new(nameof(LotStaffOnly));
    public static readonly CanExecuteResult NoOneFree = new(nameof(NoOneFree));

    /// <summary>
    /// The type of this result
    /// </summary>
    public enum ResultType
    {
        /// <summary>
        /// The action can be executed
        /// </summary>
        Valid,
        
        /// <summary>
        /// The action cannot be executed
        /// </summary>
        Invalid,
        
        /// <summary>
        /// The action cannot be executed and should be hidden from the interface
        /// </summary>
        Hidden
    }
}
