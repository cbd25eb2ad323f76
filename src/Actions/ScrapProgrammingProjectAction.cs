using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using TinyLife.Goals;
using TinyLife.Utilities;

namespace TinyLife.Actions;

/// <summary>
/// A default class for anything related to scrapping programming project, at a computer.
/// </summary>
internal abstract class ScrapProgrammingProjectAction : ProgrammingProjectAction {

    /// <summary>
    /// Scrapping gains no skill, progress or need, so all three gains are zero.
    /// </summary>
    public ScrapProgrammingProjectAction(ActionType type, ActionInfo info, string projectName, string projectType,
                                         string[] defaultNameChoices = null) : base(type, info, projectName, 0, 0f, 0,
        projectType, defaultNameChoices) { }

    protected override CompletionType AndThenIsCompleted() {
        return base.AndThenIsCompleted().AnyInactive(() =>
            this.CompleteIfTimeUp(TimeSpan.FromMinutes(5)));
    }

    protected override void AndThenOnCompleted(CompletionType type) {
        base.AndThenOnCompleted(type);

        // The scrap prompt opens only when the action completed successfully.
        if (type == CompletionType.Completed)
            Project.OpenScrapPrompt(this, this.ProjectType, this.ProjectName);
    }
}
