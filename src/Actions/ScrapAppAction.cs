namespace TinyLife.Actions;

/// <summary>
/// An action for scrapping an app
/// </summary>
internal class ScrapAppAction : ScrapProgrammingProjectAction{

    /// <summary>
    /// Takes the existing app name and uses the "App" type.
    /// </summary>
    public ScrapAppAction(ActionType type, ActionInfo info, string projectName) : base(type, info, projectName, "App") { }

}
