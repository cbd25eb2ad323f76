/*
 * Defines computer gaming actions for a person. A shared abstract base runs a ComputerBehavior,
 * and on each update it restores entertainment, raises the Gaming skill and lowers boredom. By
 * default it ends once entertainment is full. Four concrete actions change the gains, the work and
 * break periods and the ending rule, and some of them roll randomly on completion to grant
 * emotions, money or friendship. Create builds the type settings under a "Gaming/" name, blocking
 * the action after a rage quit, when the desk is unusable or when the person is in the wrong mood.
 */
using Microsoft.Xna.Framework;
using MLEM.Misc;
using System;
using System.Linq;
using System.Runtime.Serialization;
using TinyLife.Actions.Behaviors;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Uis;
using TinyLife.Utilities;

namespace TinyLife.Actions;

/// <summary>
/// Subclasses that override AndThenUpdate call the base version first, so the shared entertainment,
/// skill and boredom changes still apply to them.
/// </summary>
internal abstract class GamingAction : BehaviorAction<ComputerBehavior>
{
    /// <summary>
    /// Per-update amounts handed to GainSkill and RestoreNeed, scaled there by the speed
    /// multiplier.
    /// </summary>
    private readonly int skillGain;
    private readonly int entertainmentGain;

    public GamingAction(ActionType type, ActionInfo info, int skillGain, int entertainmentGain, TimeSpan workTime, TimeSpan breakTime) : base(type, info)
    {
        this.skillGain = skillGain;
        this.entertainmentGain = entertainmentGain;
        // Subclasses pass either TimeSpan.MaxValue work time with a zero break, or short
        // alternating periods for walkthroughs.
        this.Behavior = new ComputerBehavior(this, "Game", workTime, breakTime);
    }

    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);

        // Runs on every update, so the totals grow with how long the action lasts and with game
        // speed.
        this.Person.RestoreNeed(NeedType.Entertainment, this.entertainmentGain, this.Info, speedMultiplier);
        this.Person.GainSkill(SkillType.Gaming, this.skillGain, this.Info, speedMultiplier);
        this.Person.LowerEmotion(EmotionType.Bored, 0.0002f, speedMultiplier);
    }

    /// <summary>
    /// Ends only when the Entertainment need is full. Subclasses may extend this rule or replace it
    /// outright.
    /// </summary>
    protected override CompletionType AndThenIsCompleted() => this.CompleteIfNeedFull(NeedType.Entertainment);

    /// <summary>
    /// Lets the person keep gaming while a social action, such as a conversation, runs alongside.
    /// </summary>
    public override bool CanMultitask(Action other) => other is SocialAction;

    /// <summary>
    /// PassivePriority is priority times the Gaming skill priority modifier when
    /// requiresAiSkillBuilding is set, and times 1 otherwise. RequiredSkill stays default unless
    /// the level is above 0. CanExecute first rejects a person with the RageQuit modifier.
    /// Otherwise it combines the desk check with not being Uncomfortable and, unless the person is
    /// a Techie, not being Sad.
    /// </summary>
    public static ActionType.TypeSettings Create(string name, int priority, Type type, int requiredSkillLevel = 0, bool requiresAiSkillBuilding = false, Func<ActionType, ActionInfo, System.Collections.Generic.IEnumerable<object>> constructorArguments = null)
        => new ActionType.TypeSettings("Gaming/" + name, ObjectCategory.Computer, type)
        {
            ConstructorArguments = constructorArguments,
            Ai =
            {
                SolvedNeeds = [NeedType.Entertainment],
                PassivePriority = p => priority * (requiresAiSkillBuilding ? ActionType.GetSkillPriorityMod(p, SkillType.Gaming) : 1),
                CanDoRandomly = true,
            },
            CanExecute = (i, a) => i.Person.HasEmotionModifier(EmotionModifier.RageQuit) ? new CanExecuteResult("RecentlyRageQuit", CanExecuteResult.ResultType.Invalid) :
                ActionType.CanWorkAtDeskObject(i, a).BothValid(ActionType.IsNotEmotional(i, EmotionType.Uncomfortable, i.Person.HasPersonality(PersonalityType.Techie) ? null : EmotionType.Sad)),
            RequiredSkill = requiredSkillLevel > 0 ? (SkillType.Gaming, requiredSkillLevel) : default,
        };
}

internal class PlaySingleplayerGamesAction : GamingAction
{
    /// <summary>
    /// Skill gain 5 and entertainment gain 15, with no breaks.
    /// </summary>
    public PlaySingleplayerGamesAction(ActionType type, ActionInfo info) : base(type, info, 5, 15, TimeSpan.MaxValue, TimeSpan.Zero) { }

    /// <summary>
    /// Keeps the full-entertainment rule and adds a 45-minute time limit, the two combined through
    /// AnyActive.
    /// </summary>
    protected override CompletionType AndThenIsCompleted() => base.AndThenIsCompleted().AnyActive(() => this.CompleteIfTimeUp(TimeSpan.FromMinutes(45)));
}

internal class WatchWalkthroughsAction : GamingAction
{
    /// <summary>
    /// Trades entertainment for skill (25 skill, 10 entertainment) and alternates 5 minutes of work
    /// with 10-minute breaks.
    /// </summary>
    public WatchWalkthroughsAction(ActionType type, ActionInfo info) : base(type, info, 25, 10, TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(10)) { }
    /// <summary>
    /// Replaces the base rule, so only the 30-minute limit ends it, whatever the entertainment
    /// level.
    /// </summary>
    protected override CompletionType AndThenIsCompleted() => this.CompleteIfTimeUp(TimeSpan.FromMinutes(30));
    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);

        // Adds Reasoning skill on top of the base Gaming skill gain.
        this.Person.GainSkill(SkillType.Reasoning, 10, this.Info, speedMultiplier);
    }
    protected override void AndThenOnCompleted(CompletionType type)
    {
        base.AndThenOnCompleted(type);

        if (type == CompletionType.Completed)
        {
            // A higher Gaming skill makes the walkthrough more likely to be boring. For example, a
            // total percentage of 0.6 gives badChance 0.5. At 0.1 or below, badChance is zero or
            // less, so the roll against NextSingle's [0,1) result practically always yields
            // GoodWalkthrough.
            var badChance = this.Person.GetSkillTotalPercentage(SkillType.Gaming) - 0.1f;
            var emotion = Action.Random.NextSingle() <= badChance ? EmotionModifier.BoringWalkthrough : EmotionModifier.GoodWalkthrough;

            this.Person.AddEmotion(emotion, 3, TimeSpan.FromHours(1), this.Type, false);
        }
    }
}

internal class PlayOnlineGamesAction : GamingAction
{
    /// <summary>
    /// Every person passed in becomes an auxiliary object of the action, and a null array is
    /// treated as empty.
    /// </summary>
    public PlayOnlineGamesAction(ActionType type, ActionInfo info, params Person[] people) : base(type, info, 10, 20, TimeSpan.MaxValue, TimeSpan.Zero)
    {
        foreach (var p in people ?? [])
            this.Info.AddAuxiliaryObject(p);
    }

    protected override CompletionType AndThenIsCompleted() => base.AndThenIsCompleted().AnyActive(() => this.CompleteIfTimeUp(TimeSpan.FromMinutes(45), true, SkillType.Gaming));

    protected override void AndThenOnCompleted(CompletionType type)
    {
        base.AndThenOnCompleted(type);
    
        // badChance is the Gaming total percentage times 1.5, so 0.4 gives 0.6, and anything above
        // about 0.67 makes the roll always pass. After a pass, two independent rolls follow: 35%
        // for BadTeammates and 15% for RageQuit. Either, both or neither can apply. RageQuit is
        // the modifier that Create's CanExecute checks to block further gaming.
        var badChance = this.Person.GetSkillTotalPercentage(SkillType.Gaming) * 1.5f;
        if (type == CompletionType.Completed && Action.Random.NextSingle() <= badChance)
        {
            if (Action.Random.NextSingle() <= 0.35f)
                this.Person.AddEmotion(EmotionModifier.BadTeammates, 6, TimeSpan.FromMinutes(30), this.Type, false);
            if (Action.Random.NextSingle() <= 0.15f)
                this.Person.AddEmotion(EmotionModifier.RageQuit, 9, TimeSpan.FromHours(2), this.Type, false);
        }

        // Runs for every completion type. Each ordered pair of distinct people in the list gets
        // the friendship change, so three people produce six calls.
        var all = this.Info.GetInvolvedObjects<Person>().Append(this.Person).ToList();
        foreach (var p in all)
            foreach (var o in all)
                if (p != o)
                    p.ChangeFriendship(o, 1000);
    }
}

internal class JoinTournamentAction : GamingAction
{
    /// <summary>
    /// Saved with the action, so it survives saving and loading.
    /// </summary>
    [DataMember] private readonly bool advanced;

    public JoinTournamentAction(ActionType type, ActionInfo info, bool advanced) : base(type, info, 10, 10, TimeSpan.MaxValue, TimeSpan.Zero)
        => this.advanced = advanced;

    /// <summary>
    /// Ends only after one hour, with no check on entertainment.
    /// </summary>
    protected override CompletionType AndThenIsCompleted() => this.CompleteIfTimeUp(TimeSpan.FromHours(1));
    protected override void AndThenOnCompleted(CompletionType type)
    {
        base.AndThenOnCompleted(type);
        if (type != CompletionType.Completed)
            return;

        // The chance comes from a random Gaming quality, and advanced tournaments scale it by
        // 0.75. For example, 0.8 becomes 0.6.
        var chance = SkillType.Gaming.GetRandomQuality(this.Person, Action.Random).GetChanceModifier();
        if (this.advanced)
            chance *= 0.75f;

        if (Action.Random.NextSingle() <= chance)
        {
            // The prize is 150 for advanced and 30 otherwise. It is shown in the current culture's
            // currency format, and only the current household gets the notification.
            var money = this.advanced ? 150 : 30;
            if (this.Person.IsCurrentHousehold)
                Notifications.Add(this.Person, Localization.Get(LnCategory.Ui, "WonTournament", this.Person.FirstName, money.ToString("C")), NotifType.Info);
            this.Person.EarnMoney(money, this);
            this.Person.AddEmotion(EmotionModifier.WonTournament, 3, TimeSpan.FromHours(5), this.Type, false);
        }
        else
        {
            // A loss gives a shorter emotion (3 hours) than a win (5 hours).
            this.Person.AddEmotion(EmotionModifier.LostTournament, 3, TimeSpan.FromHours(3), this.Type, false);
        }
    }
}
