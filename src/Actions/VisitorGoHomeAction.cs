using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using MLEM.Extensions;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.World;

namespace TinyLife.Actions;

/// <summary>
/// Handles a visitor leaving town. The visitor drops any held person first, then stays away for a
/// random 2 to 72 hours, plus two days if introverted. The wait is extended whenever no lot in the
/// neighborhood wants visits. The visitor returns once the time and visit cooldown are over and
/// every need is at least 75%, then always chains a new VisitLot. A queued WorkAction cancels the
/// wait.
/// </summary>
internal class VisitorGoHomeAction : OutOfTownAction
{
    [DataMember]
    private TimeSpan atHomeTime;

    public VisitorGoHomeAction(ActionType type, ActionInfo info) : base(type, info, true, NeedType.Types.ToArray()) { }

    protected override IEnumerable<Action> CreateFirstActions()
    {
        ProgramConfig.Logger.Trace($"Visitor {Person.FullName} is leaving {Person.Map.Info.Name} at {Person.Map.Time}");
        GoHomeAction.DisplayLeavingNotification(Person);
        var actions = base.CreateFirstActions();

        // drop held person
        if (Person.GetHeldObject<Person>(true) != null)
            actions = actions.Prepend(ActionType.PutDownPerson.Construct<Action>(Person.GetHeldActionInfo()));
        
        return actions;
    }

    protected override void AndThenInitialize()
    {
        base.AndThenInitialize();

        // For example, a roll of 10 hours for an introverted person gives 58 hours in total.
        this.atHomeTime = TimeSpan.FromHours(Random.NextSingle(2, 72));
        if (this.Person.HasPersonality(PersonalityType.Introverted))
            this.atHomeTime += TimeSpan.FromDays(2);

        // Passing null clears the lot the visitor was on.
        this.Person.VisitLot(null);
    }

    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);

        if (this.atHomeTime > TimeSpan.Zero)
            this.atHomeTime -= passedInGame;

        // Once time runs out, the wait grows by 1 to 5 hours if no lot in any neighborhood map has
        // a positive visit priority, so it repeats until some lot does.
        if (this.atHomeTime <= TimeSpan.Zero)
        {
            // if no lot has anything to do, add more time
            if (!this.Person.Map.Neighborhood.Values.SelectMany(m => m.GetLots()).Any(l => l.Type.GetCurrentVisitPriority(l, this.Person) > 0))
                this.atHomeTime += TimeSpan.FromHours(Random.NextSingle(1, 5));
        }
    }

    protected override CompletionType AndThenIsCompleted()
    {
        // in this case some other action is obviously more important than leaving
        if (this.Person.ActionQueue.Any(a => a.Action is WorkAction))
            return CompletionType.Canceled;

        // wait until time is up
        if (this.atHomeTime > TimeSpan.Zero || this.Person.LotVisitCooldown > TimeSpan.Zero)
            return CompletionType.Active;

        // only leave if no need is bad
        foreach (var need in this.Person.Needs.Values)
        {
            // Any need below 75% keeps the visitor away.
            if (need.Percentage < 0.75f)
                return CompletionType.Active;
        }

        return CompletionType.Completed;
    }

    protected override void AndThenOnCompleted(CompletionType type)
    {
        ProgramConfig.Logger.Trace($"Visitor {Person.FullName} is visiting {Person.Map.Info.Name} at {Person.Map.Time}");
    }

    /// <summary>
    /// Chains VisitLot for every completion type, including cancellation.
    /// </summary>
    public override Action GetNextAction(CompletionType completion) => ActionType.VisitLot.Construct<Action>(ActionInfo.FromSelf(this.Person));
}
