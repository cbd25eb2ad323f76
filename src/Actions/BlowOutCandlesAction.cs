/*
 * Handles blowing out birthday candles. The person walks to the candle-bearing food, and on
 * arrival each free person who is at least a friend or is related gets CelebrateBirthday queued
 * toward them. After five minutes, a completed run removes the candle and chains into AgeUp.
 * CanExecute gates this on a lit candle, a non-final age group, the exact birthday day and, for
 * anyone below Adult, the candle's height.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Utilities;

namespace TinyLife.Actions;

/// <summary>
/// Performed on birthdays
/// </summary>
internal class BlowOutCandlesAction : MultiAction
{
    public BlowOutCandlesAction(ActionType type, ActionInfo info) : base(type, info) { }

    protected override IEnumerable<Action> CreateFirstActions() => this.GoToActionLocation();

    protected override void AndThenInitialize()
    {
        // rel is the candidate's relationship toward the birthday person. A missing relationship
        // skips the candidate.
        foreach (var relationship in Action.FindAllFreePeople(this.Person, null, null, null, null, null, false, false, true))
            if (relationship.GetRelationship(this.Person, false) is { } rel && (rel.Type >= RelationshipType.Friends || rel.Genealogy != GenealogyType.Unrelated))
                relationship.EnqueueAction<Action>(ActionType.CelebrateBirthday, ActionInfo.FromObjectGeneric(relationship, this.Person), true, true, false);
    }

    protected override CompletionType AndThenIsCompleted() => this.CompleteIfTimeUp(TimeSpan.FromMinutes(5));

    protected override void AndThenOnCompleted(CompletionType type)
    {
        // The candle is only removed on a completed run, so a canceled run leaves it available for
        // another try.
        if (type == CompletionType.Completed && this.Info.GetActionObject<Food>() is { } candle)
            candle.HasCandle = false;
    }

    public override Action GetNextAction(CompletionType completion)
    {
        if (completion != CompletionType.Completed)
            return null;

        return ActionType.AgeUp.Construct<Action>(ActionInfo.FromSelf(this.Person));
    }

    public static CanExecuteResult CanExecute(ActionInfo info, bool automatic)
    {
        if (info.GetActionObject<Food>() is not { } food || !food.HasCandle)
            return CanExecuteResult.Hidden;

        // The last entry in AgeGroups has no age after it, so a person already in that group
        // cannot use candles.
        if (Array.IndexOf(Person.AgeGroups, info.Person.Age) >= Person.AgeGroups.Length - 1)
            return new CanExecuteResult("WrongAgeToBlowOutCandles");

        var bday = info.Person.Age.GetDaysBeforeAging(info.Person.LifeSpan);
        // A birthday value of int.MaxValue skips the day check, so any day is accepted. Otherwise
        // CurrentAgeDays must equal that value exactly.
        if (bday < int.MaxValue && info.Person.CurrentAgeDays != bday)
            return new CanExecuteResult("NotYourBirthday");

        // A missing object spot counts as offset 0. A placement offset below -0.6 is out of reach
        // for non-adults.
        if (info.Person.Age < AgeGroup.Adult && food.ParentFurniture != null && (food.ParentObjectSpot?.YOffset ?? 0) < -0.6f)
            return new CanExecuteResult("TooHighToBlowOutCandles");

        return CanExecuteResult.Valid;
    }
}
