/*
 * Keeps a dead Person and the DeathReason on a grave and adds a line naming them to its
 * description. Validate first migrates saves that stored the person only by id: it takes that
 * person out of a map's dead-people list into DeadPerson, then re-validates the person against
 * this map. Its path cost modifier is 100 rather than the base 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using MLEM.Misc;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Objects;

public class Gravestone : Furniture
{
    [DataMember]
    public Person DeadPerson;

    [DataMember]
    public DeathReason Reason;

    [DataMember(EmitDefaultValue = false)]
    [Obsolete]
    private Guid deadPersonId;

    public Gravestone(Guid id, FurnitureType type, int[] colors, Map map, Vector2 pos, float floor) : base(id, type, colors, map, pos, floor)
    {
    }

    public override void GetDescription(List<string> description, bool forHoverInfo)
    {
        base.GetDescription(description, forHoverInfo);

        if (this.DeadPerson != null)
        {
            description.Add(Localization.Get(LnCategory.Ui, "HereLies", this.DeadPerson.FullNamePronouns, Localization.Get(LnCategory.Ui, this.Reason.ToString())));
        }
    }

    public override bool Validate()
    {
        if (this.deadPersonId != Guid.Empty)
        {
            // The first map whose dead-people list holds the id wins; with no match DeadPerson
            // becomes null, yet the id is still cleared.
            var deadPeople = this.Map.Neighborhood.Values.Select(m => m.DeadPeople).FirstOrDefault(d => d.Any(p => p.Id == this.deadPersonId));
            this.DeadPerson = deadPeople?.FirstOrDefault(p => p.Id == this.deadPersonId);
            this.deadPersonId = Guid.Empty;
            deadPeople?.Remove(this.DeadPerson);

            ProgramConfig.Logger.Info($"Storing dead person {this.DeadPerson?.FullName} in gravestone at {this.Id}");
        }

        if (this.DeadPerson != null && !this.DeadPerson.SetMapAndValidate(this.Map))
            this.DeadPerson = null;

        return base.Validate();
    }

    public override float GetPathCostModifier(Point position)
    {
        return 100f;
    }
}
