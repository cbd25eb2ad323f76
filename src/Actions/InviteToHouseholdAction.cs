/*
 * Holds a 15-minute conversation; when it completes, the main person gets a yes/no prompt whose
 * confirmation moves the partner into their household and raises friendship both ways.
 */
using System;
using Microsoft.Xna.Framework;
using MLEM.Extended.Tiled;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Tools;
using TinyLife.World;

namespace TinyLife.Actions;

class InviteToHouseholdAction : SocialAction
{
	public InviteToHouseholdAction(ActionType type, ActionInfo info) : base(type, info)
	{
	}

	protected override void UpdateConversation(GameTime time, TimeSpan passedInGame, float speedMultiplier)
	{
		base.UpdateConversation(time, passedInGame, speedMultiplier);

		if (this.IsMain)
		{
			this.SpeakInConversation(this.Partner, time, speedMultiplier,
				EmoteCategory.General | EmoteCategory.Travel, SpeakStyle.Affirmative | SpeakStyle.Confident | SpeakStyle.Excited | SpeakStyle.Happy, null, null, int.MaxValue);
		}
	}

	protected override CompletionType IsConversationCompleted()
	{
		return this.CompleteIfTimeUp(TimeSpan.FromMinutes(15), true, SkillType.Charisma);
	}

	protected override void AndThenOnCompleted(CompletionType type)
	{
		base.AndThenOnCompleted(type);

		// Only the main side opens the prompt, so it appears once per conversation.
		if (type == CompletionType.Completed && this.IsMain)
		{
			this.OpenYesNoPrompt(Localization.Get(LnCategory.Ui, "InviteToHousehold", this.Partner.FullName, this.Person.FirstName),
				() => {
					var household = this.Partner.Household;
					if (household != null)
					{
						household.Remove(this.Partner);
						// If the partner was the old household's last member, its furniture,
						// clothes and money are merged into the inviter's household.
						if (household.TotalMemberAmount <= 0)
						{
							this.Person.Household.FurnitureStorage.UnionWith(household.FurnitureStorage);
							this.Person.Household.ClothesStorage.UnionWith(household.ClothesStorage);
							this.Person.Household.Money += household.Money;
						}
					}

					this.Person.Household.Add(this.Partner);
					// The partner's lot employment is cleared on joining.
					this.Partner.LotEmployment = null;

					PlayModeTool.Reload();
					// Each person gains 1200 friendship toward the other.
					this.InvokeForBoth((p, o) => {
						p.ChangeFriendship(o, 1200);
					});
				});
		}
	}
}
