/*
 * Static condition checks that decide whether an action is offered, hidden or refused for a
 * person, each returning a CanExecuteResult built from the ActionInfo and whether the action was
 * picked automatically. Most checks return Hidden when their rule fails and Valid otherwise, while
 * HasSpaceInHousehold and IsNotPregnant return a named Invalid result instead. CanExecuteAll
 * chains any number of these delegates and stops at the first result that is not valid. Private
 * helpers resolve the other person involved, the relationship with them and their genealogy, and
 * GetSkillPriorityMod adds up a skill priority bonus gated by a per-save option.
 */
using Microsoft.Xna.Framework.Audio;
using MLEM.Data;
using MLEM.Misc;
using Newtonsoft.Json;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using TinyLife.Emotions;
using TinyLife.Goals;
using TinyLife.Objects;
using TinyLife.Skills;

// ReSharper disable InconsistentNaming

namespace TinyLife.Actions
{
    public partial class ActionType : IEmotionSource
    {
        /// <summary>
        /// Only automatic choices for the current household are gated by the per-save AI option, so
        /// player-chosen actions pass here.
        /// </summary>
        public static CanExecuteResult CanDoImportantAction(ActionInfo info, bool automatic)
        {
            if (automatic && info.Person.IsCurrentHousehold && !PerSaveOptions.Instance.AiImportantActions)
                return CanExecuteResult.Hidden;

            return CanExecuteResult.Valid;
        }

        public static CanExecuteResult CanDoSocialAction(ActionInfo info, bool automatic)
        {
            // Hidden only when all three hold: the pick is automatic, the AI relationship option
            // is off, and no relationship with the partner exists yet.
            if (automatic && !PerSaveOptions.Instance.AiRelationships && info.Person.GetRelationship(Partner(info)) == null)
                return CanExecuteResult.Hidden;

            return CanExecuteResult.Valid;
        }

        public static CanExecuteResult AreDating(ActionInfo info, bool automatic)
        {
            var rel = info.Person.GetRelationship(info.GetActionObject<Person>());
            if (rel == null || !rel.Dating)
                return CanExecuteResult.Hidden;

            return CanExecuteResult.Valid;
        }

        public static CanExecuteResult CanExecuteAll(ActionInfo info, bool automatic, params CanExecuteDelegate[] conditions)
        {
            foreach (var condition in conditions)
            {
                // A null delegate counts as Valid, so null entries in conditions are skipped.
                var res = condition?.Invoke(info, automatic) ?? CanExecuteResult.Valid;
                // Both Invalid and Hidden end the loop and are returned as they are; an empty
                // conditions array yields Valid.
                if (res.Type != CanExecuteResult.ResultType.Valid)
                    return res;
            }

            return CanExecuteResult.Valid;
        }

        public static CanExecuteResult CanBeSexual(ActionInfo info, bool automatic)
        {
            if (info.Person.Age < AgeGroup.Adult)
                return CanExecuteResult.Hidden;

            // The Asexual personality only blocks automatic picks, while the age check above
            // blocks every pick.
            if (automatic && info.Person.HasPersonality(PersonalityType.Asexual))
                return CanExecuteResult.Hidden;

            return CanExecuteResult.Valid;
        }

        public static CanExecuteResult HasSpaceInHousehold(ActionInfo info, bool automatic)
        {
            if (info.Person.Household == null)
                return CanExecuteResult.Hidden;

            // At 8 or more total members the action is shown as invalid with the "HouseholdFull"
            // reason rather than hidden.
            if (info.Person.Household.TotalMemberAmount >= 8)
                return new CanExecuteResult("HouseholdFull", CanExecuteResult.ResultType.Invalid);

            return CanExecuteResult.Valid;
        }

        public static CanExecuteResult IsNotPregnant(ActionInfo info, bool automatic)
        {
            // Both must hold, so a pregnancy without a FoundOutPregnancy memory does not block the
            // action.
            if (info.Person.IsPregnant && info.Person.GetMemories<Memory>(MemoryType.FoundOutPregnancy).Any())
                return new CanExecuteResult("TooPregnant", CanExecuteResult.ResultType.Invalid);

            return CanExecuteResult.Valid;
        }

        public static float GetSkillPriorityMod(Person person, SkillType skill)
        {
            // Each bonus is added at most once, so the result ranges from 0 to 1.0; for example, a
            // personality boost plus a required promotion skill for any job, with the
            // HasSkillLevel check failing, gives 0.5 + 0.3 = 0.8, and the result stays 0 when the
            // AI skill building option is off.
            float mod = 0;
            if (PerSaveOptions.Instance.AiSkillBuilding)
            {
                if (person.GetPersonalitySkillBoost(skill) > 0)
                    mod += 0.5f;

                if (person.Jobs.Any(j => j.Type.GetRequiredPromotionSkills(j).Any(s => s.Item1 == skill)))
                    mod += 0.3f;

                if (person.HasSkillLevel(skill, 1))
                    mod += 0.2f;
            }

            return mod;
        }

        private static CanExecuteResult CanMakeFunOfPersonality(ActionInfo info, PersonalityType type)
        {
            // Only a trait that the target has and the actor lacks can be mocked; otherwise the
            // action is hidden.
            if (info.Person.HasPersonality(type) || !info.GetActionObject<Person>().HasPersonality(type))
                return CanExecuteResult.Hidden;

            return CanExecuteResult.Valid;
        }

        /// <summary>
        /// The complemented mask excludes the Self category, selecting an involved person other
        /// than the actor.
        /// </summary>
        private static Person Partner(ActionInfo info) => info.GetInvolvedObject<Person>(~ObjectCategory.Self);
        private static Relationship Relationship(ActionInfo info, bool initialize = false) => info.Person.GetRelationship(Partner(info), initialize);
        /// <summary>
        /// Falls back to Unrelated when no relationship exists.
        /// </summary>
        private static GenealogyType Genealogy(ActionInfo info) => Relationship(info)?.Genealogy ?? GenealogyType.Unrelated;
    }
}
