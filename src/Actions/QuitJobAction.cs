/*
 * Spends fifteen minutes at a computer and, on completion, asks the player to confirm quitting.
 * The static helper is shared with the phone variant. It finds the first quittable job and removes
 * it only if the prompt is accepted.
 */
using System;
using System.Linq;
using TinyLife.Actions.Behaviors;
using TinyLife.Goals;
using TinyLife.Objects;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Actions;

/// <summary>
/// An action for quitting your job, should you have one
/// </summary>
internal class QuitJobAction : BehaviorAction<ComputerBehavior> {

    public QuitJobAction(ActionType type, ActionInfo info) : base(type, info) {
        this.Behavior = new ComputerBehavior(this, "Text");
    }

    protected override CompletionType AndThenIsCompleted() {
        return this.CompleteIfTimeUp(TimeSpan.FromMinutes(15), true);
    }

    protected override void AndThenOnCompleted(CompletionType type) {
        base.AndThenOnCompleted(type);

        if (type == CompletionType.Completed)
            QuitJob(this);
    }

    /// <summary>
    /// Shared by the computer and phone quit actions, so changes here affect both.
    /// </summary>
    public static void QuitJob(Action action) {

        // Only the first job whose type allows quitting is offered; any other quittable job needs
        // another run.
        var job = action.Person.Jobs.FirstOrDefault(j => j.Type.CanQuitOrBeFired);

        // With no quittable job, no prompt appears and nothing changes.
        if (job != null) {
            action.OpenYesNoPrompt(Localization.Get(LnCategory.Ui, "QuitJobAreYouSure", action.Person.FirstName, job.Type.GetDisplayName()), () => {
                // Runs only on the yes answer.
                action.Person.RemoveJob(job.Type);
            });
        }
    }

}
