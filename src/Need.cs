/*
 * Holds one need's level, clamped between 0 and Max and saved through data contracts, and queues
 * the need type's low action for a person.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using ExtremelySimpleLogger;
using Microsoft.Xna.Framework;
using TinyLife.Actions;
using TinyLife.Objects;

namespace TinyLife {
	[DataContract]
	public class Need {
		public const float Max = 100000f;

		[DataMember]
		public readonly NeedType Type;

		private float value;

		[DataMember]
		public float Value {
			get => this.value;
			set => this.value = MathHelper.Clamp(value, 0, Max);
		}

		[DataMember]
		internal TimeSpan LowTime;

		/// <summary>
		/// Gives a fraction from 0 to 1; for example, 25000 gives 0.25.
		/// </summary>
		public float Percentage => this.Value / Max;

		public Need(NeedType type) {
			this.Type = type;
			// Every need starts full.
			this.Value = Max;
		}

		/// <summary>
		/// Returns false when Type is null.
		/// </summary>
		internal bool Validate() => this.Type != null;

		internal bool EnqueueLowAction(Person person) {
			var type = this.Type.NeedLowAction?.Invoke(person);
			// Nothing is queued when the need type gives no action or the person already has an
			// action of that type.
			if (type == null || person.AllActions.Any(a => a.Type == type))
				return false;
			// Nothing is queued while a current action's AI settings list this need as solved.
			if (person.CurrentActions.Any(a => a.Type.Settings.Ai.SolvedNeeds?.Contains(this.Type) ?? false))
				return false;

			ProgramConfig.Logger.Trace(
				$"Enqueueing {this.Type.Name} low action {type.Settings.Name} for {person.FullName} while they're doing {(person.CurrentActions.Count <= 0 ? "nothing" : string.Join(", ", person.CurrentActions.Select(a => a.Type.Settings.NameWithoutCategory)))}");
			// Counts how many times a low action has been queued for this need.
			person.NeedLowActionsInfo[this.Type] = person.NeedLowActionsInfo.GetValueOrDefault(this.Type) + 1;
			var action = person.EnqueueAction<Actions.Action>(type, ActionInfo.FromSelf(person));

			// All other actions except out-of-town ones are cancelled; ToArray copies the list so
			// cancelling does not change the collection being looped over.
			foreach (var other in person.AllActions.ToArray())
				if (other != action && other is not OutOfTownAction)
					person.CancelAction(other);

			return true;
		}
	}
}
