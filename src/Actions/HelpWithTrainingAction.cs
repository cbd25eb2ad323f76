using Microsoft.Xna.Framework;
using MLEM.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using TinyLife.Emotions;
using TinyLife.Objects;

namespace TinyLife.Actions;

/// <summary>
/// An action for trainers (that are otherwise NPCs) to help with exercising.
/// </summary>
class HelpWithTrainingAction : MultiAction
{
	public HelpWithTrainingAction(ActionType type, ActionInfo info) : base(type, info)
	{
	}

	protected override IEnumerable<Action> CreateFirstActions()
	{
		// Only equipment already being used is picked, since the trainer stands next to whoever is
		// exercising.
		var equipment = GetOccupiedEquipment(this.Person);
		if (equipment == null || equipment.Length <= 0)
			yield break;

		var eq = Random.GetRandomEntry(equipment);
		// Gives up without any step if no empty tile lies within 2 tiles of the chosen equipment.
		if (eq.Map.GetClosestEmptyTile(eq.Position, eq.Floor, 2) is not { } pos)
			yield break;

		// Recording the equipment lets later updates find its occupant again.
		this.Info.AddAuxiliaryObject(eq);
		// go next to the person
		yield return ActionType.GoHere.Construct<Action>(ActionInfo.FromLocation(this.Person, eq.Map, pos, eq.Floor));
	}

	protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
	{
		base.AndThenUpdate(time, passedInGame, speedMultiplier);

		var eq = this.Info.GetInvolvedObject<Furniture>();
		// Once the equipment is no longer occupied, there is nobody left to coach, so the action
		// is canceled.
		if (eq?.GetOccupants().FirstOrDefault() is not { } occupant)
		{
			this.ForceResult = CompletionType.Canceled;
			return;
		}

		this.FacePartner(occupant);

		if (this.SpeakAlone(time, speedMultiplier, EmoteCategory.General | EmoteCategory.Travel | EmoteCategory.Unable,
				SpeakStyle.Affirmative | SpeakStyle.Confident | SpeakStyle.Excited | SpeakStyle.Happy | SpeakStyle.Neutral | SpeakStyle.Thinking))
			// re-set result in case another action was enqueued, so that this one is still regarded as 'successful'
			this.ForceResult = CompletionType.Completed;
	}

	/// <summary>
	/// Never finishes on its own; only SpeakAlone or a lost occupant ends it through ForceResult.
	/// </summary>
	protected override CompletionType AndThenIsCompleted()
	{
		return CompletionType.Active;
	}

	protected override void AndThenOnCompleted(CompletionType type)
	{
		if (type != CompletionType.Completed)
			return;

		// add a good emotion to the person we helped
		var eq = this.Info.GetInvolvedObject<Furniture>();
		if (eq?.GetOccupants().FirstOrDefault() is { } occupant)
		{
			// if introverted, they're less likely to be happy with the training
			var chance = occupant.HasPersonality(PersonalityType.Introverted) ? 0.5f : 0.8f;
			var emotion = Random.NextSingle() <= chance
				              ? EmotionModifier.GymTrainerPositive
				              : EmotionModifier.GymTrainerNegative;
			occupant.AddEmotion(emotion, 5, TimeSpan.FromMinutes(30), this.Type);
		}
	}

	/// <summary>
	/// Finds all occupied (not free) exercising <see cref="Furniture"/> that <paramref name="person"/> can use.
	/// </summary>
	public static Furniture[] GetOccupiedEquipment(Person person)
	{
		return Action.FindAllFreeFurniture(person, ObjectCategory.Treadmill | ObjectCategory.DumbbellHolder)
			.Where(f => f.GetOccupants().Any())
			.ToArray();
	}
}
