using System;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using MLEM.Data.Json;
using TinyLife.Actions;
using TinyLife.Objects;

namespace TinyLife.Goals;

[DataContract]
public class Memory : JsonTypeSafeGenericDataHolder
{
    [DataMember] public readonly MemoryType Type;

    [DataMember] public TimeSpan TimeOccured { get; protected set; }
    [DataMember] public ActionInfo Info { get; protected set; }

    /// <summary>
    /// Needs Info and its Person to be set, so this only works once Validate has filled in a
    /// missing Info.
    /// </summary>
    public TimeSpan TimeSinceOccured => this.Info.Person.Map.Time - this.TimeOccured;

    public Memory(MemoryType type, ActionInfo info, TimeSpan timeOccured)
    {
        this.Type = type;
        this.Info = info;
        this.TimeOccured = timeOccured;

        // when creating the info it might contain the goal map of the person and since it isn't set up yet, it will 
        // also be null here, so we remove it to prevent issues
        if (this.Info != null)
            this.Info.GoalMap = null;
    }

    /// <summary>
    /// Fills in a missing Info from the person before validating, so memories saved without an
    /// action still load; returns false when the type could not be resolved.
    /// </summary>
    public virtual bool Validate(Person person)
    {
        if (this.Info == null)
            this.Info = ActionInfo.FromSelf(person);

        // thanks to above, info will not be null at this stage, and we can remove the goal map again
        this.Info.GoalMap = null;

        return this.Type != null && this.Info.Validate(person);
    }

    public virtual void Update(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
    }
}
