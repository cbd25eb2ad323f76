using Microsoft.Xna.Framework;
using MLEM.Ui;
using MLEM.Ui.Elements;
using System;
using System.Linq;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.Uis;
using TinyLife.World;

namespace TinyLife.Actions
{
	/// <summary>
	/// <see cref="Action"/> for the AI to tell their partner that they are doing an innapropriate action.
	/// </summary>
	class ThisIsInappropriateAction : SocialAction
	{
		public ThisIsInappropriateAction( ActionType type, ActionInfo info ) : base( type, info )
		{
		}

		protected override void InitializeConversation()
		{
			// Only the main side runs this, once, before the conversation has started, and only
			// when the partner is close enough.
			if( this.Person.IsCloseForTalking( this.Partner.Position, this.Partner.Floor ) && this.ConversationTime <= TimeSpan.Zero && this.IsMain )
			{
				var found = false;
				// A copy of the list is used because CancelAction changes it; every inappropriate
				// action is cancelled, not just the first.
				foreach( var act in this.Partner.CurrentActions.ToArray() )
				{
					if( Action.IsInappropriate( act.Type, act.Info ) )
					{
						this.Partner.CancelAction( act );
						found = true;
					}
				}

				// The notification only appears when the partner belongs to the current household.
				if( found && this.Partner.IsCurrentHousehold )
					Notifications.Add( this.Person, Localization.Get( LnCategory.Ui, "ThisIsInappropriate" ), NotifType.Warning );
			}
		}

		protected override void UpdateConversation( GameTime time, TimeSpan passedInGame, float speedMultiplier )
		{
			base.UpdateConversation( time, passedInGame, speedMultiplier );
			this.FacePartner( this.Partner );

			// The final argument of 1 limits the scolding to a short exchange.
			if( this.IsMain )
				this.SpeakInConversation( this.Partner, time, speedMultiplier, EmoteCategory.Negative, SpeakStyle.Angry | SpeakStyle.Annoyed | SpeakStyle.Disagreeing, null, SpeakStyle.Annoyed | SpeakStyle.Confused, 1 );
		}

		protected override CompletionType IsConversationCompleted()
		{
			// The conversation stays active while the scolder's emote is showing, so it ends when
			// that speech finishes.
			if( this.Person.CurrentEmote != null )
				return CompletionType.Active;
			return CompletionType.Completed;
		}

		protected override void AndThenOnCompleted( CompletionType type )
		{
			base.AndThenOnCompleted( type );
			if( type == CompletionType.Completed )
			{
				// Both sides run this, each lowering their own friendship toward the other, the
				// main side by more. Only the offender gets the emotion, from the main side.
				this.Person.ChangeFriendship( this.Partner, this.IsMain ? -800 : -300 );
				if( this.IsMain )
					this.Partner.AddEmotion( EmotionModifier.CaughtBeingInappropriate, 3, TimeSpan.FromHours( 1 ), this.Type );
			}
		}
	}
}
