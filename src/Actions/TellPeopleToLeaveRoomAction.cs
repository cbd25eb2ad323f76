/*
 * Sends everyone in the person's current room, except the person and the excluded ids, toward a
 * random connected room. Initialize asks each of them to leave through TryToLeaveRoom. IsCompleted
 * finishes once no one else remains, when the person has no room, or through CompleteIfTimeUp
 * after three minutes. On Completed, those still present whose romance toward the person is below
 * a threshold get an emotion.
 */
using Microsoft.Xna.Framework;
using MLEM.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.World;

namespace TinyLife.Actions
{
	/// <summary>
	/// An <see cref="Action"/> where the person tells everyone else in their current room to leave it.
	/// </summary>
	public class TellPeopleToLeaveRoomAction : Action
	{
		/// <summary>
		/// Ids that are never asked to leave; they are serialized with the action.
		/// </summary>
		[DataMember]
		public readonly Guid[] ExcludedPeople;

		public TellPeopleToLeaveRoomAction( ActionInfo info, params Guid[] excludedPeople ) : base( info )
		{
			this.ExcludedPeople = excludedPeople;
		}

		public override void Initialize()
		{
			var others = this.GetOthers().ToArray();
			if( others.Length == 0 )
				return;

			this.Person.DisplayEmoteAndSpeak( EmoteCategory.Travel, SpeakStyle.Angry | SpeakStyle.Annoyed | SpeakStyle.Questioning );
			foreach( var o in others )
				TellPeopleToLeaveRoomAction.TryToLeaveRoom( this.Person.CurrentRoom, o );
		}

		public override CompletionType IsCompleted()
		{
			if( this.Person.CurrentRoom == null )
				return CompletionType.Completed;

			var others = GetOthers().Any();
			return others ? this.CompleteIfTimeUp( TimeSpan.FromMinutes( 3 ) ) : CompletionType.Completed;
		}

		public override void OnCompleted( CompletionType type )
		{
			base.OnCompleted( type );

			if( type == CompletionType.Completed )
			{
				// Aromantic people raise the threshold to 0.75, so more onlookers react. Anyone
				// with no relationship to the person is skipped.
				var minRomance = this.Person.HasPersonality( PersonalityType.Aromantic ) ? 0.75f : 0.25f;
				foreach( var p in this.GetOthers().Where( p =>
				{
					var rel = p.GetRelationship( this.Person, false );
					return rel == null ? false : rel.RomancePercentage < minRomance;
				} ) )
				{
					p.AddEmotion( EmotionModifier.SawSomethingPersonal, 3, TimeSpan.FromHours( 1 ) );
				}
			}
		}

		IEnumerable<Person> GetOthers()
		{
			if( this.Person.CurrentRoom == null )
				yield break;

			foreach( var p in this.Person.CurrentRoom.GetObjects<Person>() )
				if( p != this.Person && !this.ExcludedPeople.Contains( p.Id ) )
					yield return p;
		}

		public static bool TryToLeaveRoom( Room currentRoom, Person person )
		{
			// Picks connected rooms at random and drops any that have no free tile. Returns false
			// when no room works.
			var connectedRooms = currentRoom.GetConnectedRooms( person ).ToList();
			while( connectedRooms.Count > 0 )
			{
				var chosenRoom = TellPeopleToLeaveRoomAction.Random.GetRandomEntry( connectedRooms );

				var options = chosenRoom.Tiles.Where( p => person.Map.IsFreeSpot( p, chosenRoom.Floor ) ).ToArray();
				if( options.Length == 0 )
				{
					connectedRooms.Remove( chosenRoom );
					continue;
				}

				var pos = TellPeopleToLeaveRoomAction.Random.GetRandomEntry( options );
				// Every action the person has is cancelled before a GoHere to the chosen tile is
				// queued.
				foreach( var action in person.AllActions.ToArray() )
					person.CancelAction( action );
				person.EnqueueAction<Action>( ActionType.GoHere, ActionInfo.FromLocation( person, person.Map, pos, chosenRoom.Floor ) );

				return true;
			}

			return false;
		}
	}
}
