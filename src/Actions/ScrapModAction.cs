namespace TinyLife.Actions;

/// <summary>
/// An action for scrapping a mod
/// </summary>
internal class ScrapModAction : ScrapProgrammingProjectAction {

    /// <summary>
    /// Takes the existing mod name and uses the "Mod" type.
    /// </summary>
    public ScrapModAction(ActionType type, ActionInfo info, string projectName) : base(type, info, projectName, "Mod") { }

}
