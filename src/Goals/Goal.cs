using System.Runtime.Serialization;
using MLEM.Data.Json;

namespace TinyLife.Goals;

/// <summary>
///     Class containing a single goal that is achieved through actions in the <see cref="GameImpl" />.
///     Most data is stored in the goal's <see cref="Info" />, while this class
///     contains the actual state of a goal.
/// </summary>
[DataContract]
public abstract class Goal : JsonTypeSafeGenericDataHolder
{
    /// <summary>
    ///     The internal name of this goal.
    /// </summary>
    [DataMember]
    public readonly string Name;

    /// <summary>
    ///     Creates a new goal.
    /// </summary>
    /// <param name="set">The set this goal belongs to.</param>
    /// <param name="info">The <strong>static</strong> goal info.</param>
    protected Goal(GoalSet set, GoalInfo info)
    {
        this.Name = info?.Name;
        this.Info = info;
        this.Set = set;
    }

    /// <summary>
    ///     The set that <strong>this</strong> goal belongs to.
    /// </summary>
    public GoalSet Set { get; private set; }

    /// <summary>
    ///     The <strong>static</strong> information for this goal.
    /// </summary>
    public GoalInfo Info { get; private set; }

    /// <summary>
    ///     Gets this goals current progress, ranging from <c>0</c> to <c>1</c>.
    /// </summary>
    public abstract float GetProgress();

    /// <summary>
    ///     Resets this goal.
    /// </summary>
    public abstract void Reset();

    /// <summary>
    ///     Gets the text to display to show the goals progress.
    ///     By default, this is <c>(int)(GetProgress() * 100)%</c>.
    /// </summary>
    public virtual string GetDisplayedProgress()
    {
        return $"{(int)(this.GetProgress() * 100)}%";
    }

    /// <summary>
    ///     Validates this goal, making sure it's configuration still exists.
    /// </summary>
    public virtual bool Validate(GoalSet set)
    {
        // Goals are matched to their configuration by name. A goal whose name no longer exists
        // fails validation.
        if (!set.Info.Configurations.TryGetValue(this.Name, out GoalInfo info))
        {
            return false;
        }

        // Re-links static info and set, which are not serialized, after loading.
        this.Info = info;
        this.Set = set;
        return true;
    }
}

public abstract class Goal<TInfo> : Goal where TInfo : GoalInfo
{
    protected Goal(GoalSet set, TInfo info) : base(set, info)
    {
    }

    /// <summary>
    /// Typed view of the info. The cast fails if the goal was built with an info of another type.
    /// </summary>
    public new TInfo Info => (TInfo)base.Info;
}
