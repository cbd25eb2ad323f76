/*
 * Keeps a person at a job for as long as that job's schedule says it is working time. Before the
 * action starts, it records the current outfit and switches to work clothes. At start it picks the
 * first job that is not on vacation and is due now, and lets that job react. Each update hands the
 * time to the job, and roughly once per in-game hour it may start a talk with a random coworker.
 * On completion it restores the outfit and pays the hourly rate times the whole hours elapsed.
 */
using System;
using System.Runtime.Serialization;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using TinyLife.Emotions;
using TinyLife.Goals;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Uis;
using MLEM.Extensions;
using MLEM.Misc;

namespace TinyLife.Actions;

/// <summary>An <see cref="Action"/> for working a job.</summary>
public class WorkAction : OutOfTownAction
{
    /// <summary>Gets the work job's index within the <see cref="Person.Jobs"/> list.</summary>
    [DataMember]
    private int jobIndex = -1;

    /// <summary>Gets the work job this is happening in.</summary>
    public Job Job => this.jobIndex < 0 ? null : this.Person.Jobs[this.jobIndex];

    /// <summary>
    /// Saved in PreInitialize and restored in AndThenOnCompleted before the null-job check, so
    /// clothes are reset even when no job matched.
    /// </summary>
    [DataMember]
    private int lastOutfit;

    /// <summary>Creates a new instance of this object.</summary>
    /// <param name="type">The action type this is an implementation of.</param>
    /// <param name="info">The basic action info.</param>
    public WorkAction(ActionType type, ActionInfo info) : base(type, info, false, NeedType.Hunger, NeedType.Toilet, NeedType.Social) { }

    /// <inheritdoc />
    public override bool CanCancel(Action cancelSource) => cancelSource == null;

    /// <inheritdoc />
    protected override IEnumerable<Action> CreateFirstActions()
    {
        // Putting down a carried person is queued ahead of the base class's first actions.
        var actions = base.CreateFirstActions();
        if (this.Person.GetHeldObject<Person>() != null)
            actions = actions.Prepend(ActionType.PutDownPerson.Construct<Action>(this.Person.GetHeldActionInfo()));
        return actions;
    }

    /// <inheritdoc />
    protected override void PreInitialize()
    {
        this.lastOutfit = this.Person.CurrentOutfitIndex;
        this.Person.SetCurrentOutfit(ClothesIntention.Work);
    }

    /// <inheritdoc />
    protected override void AndThenInitialize()
    {
        base.AndThenInitialize();

        // The first job that matches wins; if none does, jobIndex stays -1, Job is null and the
        // action fails.
        for (var i = 0; i < this.Person.Jobs.Count; i++)
        {
            var job = this.Person.Jobs[i];
            if (job.DaysOnVacation <= 0 && job.Type.IsTimeToWork(this.Person.Map.Time))
            {
                this.jobIndex = i;
                break;
            }
        }

        this.Job?.Type.OnWorkStarted(this.Job, this);
    }

    /// <summary>
    /// Collects in-game time since the last coworker check.
    /// </summary>
    private TimeSpan relationshipTimer;

    /// <inheritdoc />
    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);

        this.Job?.UpdateWorking(this, passedInGame, speedMultiplier);

        this.relationshipTimer += passedInGame;
        // Since the timer is zeroed after each check, this fires once at least an hour has built
        // up, e.g. 0:59 plus 0:02 gives 1:01.
        if (this.relationshipTimer.Hours >= 1)
        {
            // About a 65% chance per hour of a coworker conversation.
            if (Action.Random.NextSingle() <= 0.65f)
            {
                var coworkers = this.Job?.GetCoworkersAtWork().ToArray();
                if (coworkers is { Length: > 0 })
                {
                    var settings = new TalkAction.TalkSettings
                    {
                        GoBadlyChance = _ => 0.2f,
                        FriendshipGain = _ => 1500,
                        FailEmotion = (EmotionModifier.EmbarrassingWorkConversation, 2, TimeSpan.FromHours(2))
                    };

                    // The talk runs only if the TalkSettings check for this person reports Valid.
                    if (settings.CheckCanExecute(this.Info, true).Type == CanExecuteResult.ResultType.Valid)
                    {
                        var people = Action.Random.GetRandomEntry(coworkers);
                        // Applied in both directions: a "met at work" notice appears only when no
                        // relationship existed yet, and each side records the other's job type.
                        Action.InvokeForBoth(this.Person, people, (p, o) =>
                        {
                            if (p.IsCurrentHousehold && p.GetRelationship(o, false) == null)
                                Notifications.Add(o, Localization.Get(LnCategory.Ui, this.Job.Type.GetLocalizationKey("MetSomeoneAtWork"), p.FirstName, o.FullNamePronouns));
                            p.GetRelationship(o, true).KnownJobType = this.Job.Type.Name;
                        });
                        settings.EvaluateSimple(this, people);
                    }
                }
            }

            // Reset whether or not a talk happened, so the next check is another hour away.
            this.relationshipTimer = TimeSpan.Zero;
        }
    }

    /// <inheritdoc />
    protected override CompletionType AndThenIsCompleted()
    {
        if (this.Job == null)
            return CompletionType.Failed;

        // Ends on its own once the job's schedule says the work time is over.
        return this.Job.Type.IsTimeToWork(this.Person.Map.Time)
            ? CompletionType.Active
            : CompletionType.Completed;
    }

    /// <inheritdoc />
    protected override void AndThenOnCompleted(CompletionType type)
    {
        this.Person.SetCurrentOutfit(this.lastOutfit);
        if (this.Job == null)
            return;

        // Only the hours component counts, e.g. 8 h 40 min at a pay of 12 earns 96.
        var money = this.Job.CurrentHourlyPay * this.MainElapsedTime.Hours;
        this.Person.EarnMoney(money, this);
        if (this.Person.IsCurrentHousehold)
            Notifications.Add(this.Person, Localization.Get(LnCategory.Ui, this.Job.Type.GetLocalizationKey("FinishedWork"), this.Person.FullName, money.ToString("C")));

        this.Job.Type.OnWorkFinished(this.Job, this);
    }
}
