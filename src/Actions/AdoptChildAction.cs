/*
 * Adopts a child in two stages: typing at a computer, then, for a baby only, an out-of-town
 * pickup. The nested sub-actions call the shared Adopt method on their parent action once they
 * finish. Adopt asks for confirmation, then moves the child into the map and household. A child
 * aged Child or older is sent home by itself. A baby is held by the adopting person, who then goes
 * home.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Extensions;
using MLEM.Textures;
using TinyLife.Actions.Behaviors;
using TinyLife.Emotions;
using TinyLife.Goals;
using TinyLife.Objects;
using TinyLife.Tools;
using TinyLife.Uis;
using TinyLife.Utilities;

namespace TinyLife.Actions;

internal class AdoptChildAction : MultiAction
{
    /// <summary>
    /// Only the child's id is stored, so the action can be saved and the child looked up again
    /// later.
    /// </summary>
    [DataMember]
    private readonly Guid personToAdopt;

    /// <summary>
    /// Looks the id up among the map's adoptable children each time, so this is null once the child
    /// is gone from that list.
    /// </summary>
    private Person PersonToAdopt => this.Person.HomeLot.Map.AdoptableChildren.FirstOrDefault(p => p.Id == this.personToAdopt);

    public AdoptChildAction(ActionType type, ActionInfo info, Guid personToAdopt) : base(type, info) {
        this.personToAdopt = personToAdopt;
    }

    protected override IEnumerable<Action> CreateFirstActions() {
        yield return new ComputerTyping(this.Info);

        // When no child is found, the lifted comparison is false, so no pickup is added.
        if (this.PersonToAdopt?.Age < AgeGroup.Child)
            yield return new PickUpBaby(this.Info);
    }

    protected override CompletionType AndThenIsCompleted() => CompletionType.Completed;

    /// <summary>
    /// After a baby pickup the person is holding the child and heads home; in every other case
    /// there is no follow-up action.
    /// </summary>
    public override Action GetNextAction(CompletionType completion) {
        return this.Person.GetHeldObject<Person>() is not null ? ActionType.GoHome.Construct<Action>(ActionInfo.FromSelf(this.Person)) : null;
    }

    internal static void OnBecameParent(Person person, Person child) {
        person.GetRelationship(child, true).SetGenealogy(GenealogyType.Parent);
        person.AddMemory<Memory>(MemoryType.HadChild);

        // The parental leave notice is shown only for the current household and only when the
        // person has at least one job.
        if (person.IsCurrentHousehold && person.Jobs.Count > 0)
            Notifications.Add(person, Localization.Get(LnCategory.Ui, "CanTakeParentalLeave", person.FullName));
    }

    private void Adopt(Action<Person> onAdopted) {
        var kid = this.PersonToAdopt;
        // Returns without a prompt if the child is no longer adoptable.
        if (kid is null) return;

        this.OpenYesNoPrompt(Localization.Get(LnCategory.Ui, "ReallyAdopt", this.Person.FirstName, kid.FullName, this.Person.Household.Name), () => {
                kid.GoToExitRoad(this.Person.Position);
                this.Person.HomeLot.Map.AddObject(kid);
                this.Person.Household.Add(kid);
                OnBecameParent(this.Person, kid);
                PlayModeTool.Reload();

                kid.AddEmotion(EmotionModifier.BeenAdopted, 5, TimeSpan.FromDays(3), this.Type);
                // The child is already a household member at this point, so it is skipped here to
                // avoid the AdoptedChild emotion.
                foreach (var p in this.Person.Household.Members)
                    if (p != kid) p.AddEmotion(EmotionModifier.AdoptedChild, 5, TimeSpan.FromDays(1), this.Type);

                onAdopted?.Invoke(kid);
                // The child leaves the adoptable list only after the callback has run.
                this.Person.Map.AdoptableChildren.Remove(kid);
            }, null, new TextureRegion(kid.Portrait));
    }

    private class ComputerTyping : BehaviorAction<ComputerBehavior>
    {
        public ComputerTyping(ActionInfo info) : base(info) {
            this.Behavior = new ComputerBehavior(this, "Text");
        }

        protected override CompletionType AndThenIsCompleted() => this.CompleteIfTimeUp(TimeSpan.FromMinutes(30));

        protected override void AndThenOnCompleted(CompletionType type) {
            base.AndThenOnCompleted(type);
            // Only children aged Child or older are adopted here; babies are left to PickUpBaby,
            // which adopts on its own completion.
            if (type == CompletionType.Completed && this.Parent is AdoptChildAction action && action.PersonToAdopt is { Age: >= AgeGroup.Child}) {
                action.Adopt(p => {
                    p.EnqueueAction<Action>(ActionType.GoHome, ActionInfo.FromSelf(p), true, false, false);
                });
            }
        }
    }

    private class PickUpBaby : OutOfTownAction
    {
        public PickUpBaby(ActionInfo info) : base(info, false) {
        }

        protected override CompletionType AndThenIsCompleted() => this.CompleteIfTimeUp(TimeSpan.FromMinutes(30));

        protected override void AndThenOnCompleted(CompletionType type) {
            if (type == CompletionType.Completed && this.Parent is AdoptChildAction action) {
                action.Adopt(p => {
                    this.Person.SetHeldObject(p);
                });
            }
        }
    }
}
