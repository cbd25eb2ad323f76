/*
 * Drives one person's automatic behaviour from Update, which counts down several timers and starts
 * actions when they expire. Player-given actions silence the AI for a while, except for actions
 * marked to ignore that. Every few scaled seconds it tries to solve low needs, handles a lot job
 * (travel, work actions, outfits, time away) and picks random actions. Candidates go to
 * StartRandomly, which picks by weighted priority and falls back to other candidates when an
 * action cannot be queued.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using MLEM.Extensions;
using TinyLife.Actions;
using TinyLife.Skills;
using TinyLife.Tools;
using TinyLife.World;
using Action = TinyLife.Actions.Action;

namespace TinyLife.Objects {
	public class PersonAi {
		private readonly Person person;

		/// <summary>
		/// The three action sets are built once from the registered action types, from their AI
		/// settings.
		/// </summary>
		internal static readonly ActionType[] RandomActions = ActionType.Types.Values.Where(a => a.Settings.Ai.CanDoRandomly).ToArray();
		internal static readonly ActionType[] AnyPointActions = ActionType.Types.Values.Where(a => a.Settings.Ai.CanDoAtAnyPoint).ToArray();
		/// <summary>
		/// An action that solves several needs appears under each of those needs in the lookup.
		/// </summary>
		internal static readonly ILookup<NeedType, ActionType> NeedActions = ActionType.Types.Values.Where(a => a.Settings.Ai.SolvedNeeds != null).SelectMany(a => a.Settings.Ai.SolvedNeeds.Select(n => (n, a))).ToLookup(kv => kv.Item1, kv => kv.Item2);

		private static readonly Random Random = new Random();

		private TimeSpan autoSolveInterval;
		private TimeSpan randomActionInterval;
		private TimeSpan lotEmploymentCooldown;
		private TimeSpan aiActivationCooldown;

		internal PersonAi(Person person) {
			this.person = person;
		}

		internal void Update(GameTime time, float speedMultiplier) {
			// Without brackets, the AI is off when the selected person is the player's choice and
			// that option is on, or when the person is in the current household and the household
			// option is on.
			var aiDisabled = PerSaveOptions.Instance.DisableAiSelected && person == Tool.PlayModeTool.SelectedPerson || PerSaveOptions.Instance.DisableAiHousehold && GameImpl.Instance.CurrentHousehold.HasMember(this.person.Id);
			if(!aiDisabled) {
				if(this.person.AllActions.Any(a => !a.StartedAutomatically)) {
					// Any action not started by the AI restarts a 10 second pause, and the pause
					// counts down in unscaled game time after those actions end.
					this.aiActivationCooldown = TimeSpan.FromSeconds(10);
					aiDisabled = true;
				} else if(this.aiActivationCooldown > TimeSpan.Zero) {
					this.aiActivationCooldown -= time.ElapsedGameTime;
					aiDisabled = true;
				}
			}

			if (this.person.ActionQueue.Count <= 0) {
				this.autoSolveInterval += time.ElapsedGameTime * speedMultiplier;
				if (this.autoSolveInterval.TotalSeconds >= 3) {
					this.autoSolveInterval = TimeSpan.Zero;
					// Every 3 scaled seconds with an empty queue, needs at or below their solve
					// percentage are handled by descending importance, then lowest percentage
					// first.
					foreach (var need in this.person.Needs.Values.Where(n => n.Percentage <= n.Type.SolvePercentage).OrderByDescending(n => n.Type.SolveImportance).ThenBy(n => n.Percentage)) {
						// A need is skipped if any running or queued action already solves it, but
						// each other low need may still queue its own action in the same pass.
						if (!this.person.AllActions.Any(a => a.Type.Settings.Ai.SolvedNeeds?.Contains(need.Type) == true))
							this.StartRandomly(NeedActions[need.Type], aiDisabled);
					}
				}
			}
			
			if(this.person.LotEmployment is var employment && employment != null) {
				// Lot job checks run every 3 scaled seconds.
				this.lotEmploymentCooldown -= time.ElapsedGameTime * speedMultiplier;
				if(this.lotEmploymentCooldown <= TimeSpan.Zero) {
					this.lotEmploymentCooldown = TimeSpan.FromSeconds(3);
					if(employment.ShouldWorkRightNow()) {
						if(this.person.ActionQueue.Count <= 0 && this.person.CurrentActions.Count <= 0) {
							// && binds first: the person travels if a lot is set and they are not
							// on it, or if they are on another map.
							if (employment.Lot != null && this.person.CurrentLot != employment.Lot || this.person.Map != employment.Map) {
								this.StartAutomatically(ActionType.VisitLotEmploymentLocation);
							} else {
								var types = employment.Type.Actions();
								// The idle action is only added when the job names idle objects.
								if (employment.Type.IdleObjects != ObjectCategory.Nothing) 
									types = types.Append(ActionType.LotEmploymentIdle);
								this.StartRandomly(types, aiDisabled);
							}
						}

						// The work outfit is set on every check during work hours, even while
						// travelling or busy.
						this.person.SetCurrentOutfit(ClothesIntention.Work);
					} else {
						if(this.person.CurrentOutfit.Intentions.HasFlag(ClothesIntention.Work)) {
							this.person.SetCurrentOutfit(ClothesIntention.Everyday);
						}

						// Going away only starts when the last visited lot is unknown or is the
						// job lot, and the person is idle.
						if(this.person.LastVisitedLot == null || this.person.LastVisitedLot == employment.Lot) {
							if (this.person.CurrentActions.Count <= 0 && this.person.ActionQueue.Count <= 0) {
								this.StartAutomatically(ActionType.BeAwayFromLotEmployment);
							}
						}
					}
				} else if(this.person.LastVisitedLot == employment.Lot) {
					// Between job checks, a person whose last visited lot is the job lot gets no
					// random actions.
					return;
				}
			}
			
			this.randomActionInterval += time.ElapsedGameTime * speedMultiplier;
			if (this.randomActionInterval.TotalSeconds >=5) {
				this.randomActionInterval = TimeSpan.Zero;
				// Actions that can happen at any point are offered only if not already running or
				// queued; fully random ones join only when the person is idle.
				var actions = AnyPointActions.Where(a => this.person.AllActions.All(b => a != b.Type));
				if(this.person.ActionQueue.Count <= 0 && person.CurrentActions.Count <= 0)
					actions= actions.Concat(RandomActions);
				this.StartRandomly(actions, aiDisabled);
			}
		}

		private void StartRandomly(IEnumerable<ActionType> actions, bool aiDisabled) {
			// While the AI is off, only actions marked to ignore that stay eligible.
			if(aiDisabled)
				actions = actions.Where(a => a.Settings.Ai.IgnoreAiDisabled);

			// Priorities are computed once; zero or negative ones are dropped.
			var weighted = actions.Select(a => (a, person.GetPassiveActionPriority(a))).Where(kv => kv.Item2 > 0).ToList();

			while(weighted.Count > 0) {
				// Weights are rounded up, so priorities 0.3 and 2.5 weigh 1 and 3, giving the
				// first a one in four chance.
				var act = Random.GetRandomWeightedEntry(weighted, kv => kv.Item2.Ceil());
				if(this.StartAutomatically(act.Item1))
					break;
				// A failed pick is removed, so every candidate is tried at most once per call.
				weighted.Remove(act);
			}
		}

		private bool StartAutomatically(ActionType type) {
			// Action types that recently failed are skipped; the action type's settings decide
			// whether it is queued with priority.
			return !this.person.HasRecentlyFailed(type) && StartAutomatically(this.person, type, type.Settings.Ai.EnqueuePriority);
		}

		/// <summary>
		/// Tries each valid target for the action in the order found and stops at the first one
		/// that queues.
		/// </summary>
		public static bool StartAutomatically(Person person, ActionType type, bool priority = false) {
			foreach(var info in Action.FindValidActionObjects(person, type, true, null, null, false, true)) {
				if(person.EnqueueAction<Action>(type, info, true, priority) != null)
					return true;
			}

			return false;
		}
	}
}
