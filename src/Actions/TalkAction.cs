/*
 * Runs a social talk whose behaviour comes from a TalkSettings object stored on its action type.
 * Create, and the Funny, Mean and Romantic factories that wrap the settings with extra checks and
 * chance modifiers, build the type and store the settings under the "Settings" key, which
 * GetSettings reads back for each running action. While the conversation runs, UpdateConversation
 * restores social need and hands each tick to TalkSettings.Update. When the conversation
 * completes, the main side calls EvaluateFully, which scales by completion and relationship
 * effectiveness. EvaluateSimple then rolls success or failure from the values EvaluateValues
 * returns and applies relationship, emotion, skill and memory effects.
 */
using Microsoft.Xna.Framework;
using MLEM.Ui;
using MLEM.Ui.Elements;
using MLEM.Ui.Style;
using System;
using System.Linq;
using TinyLife.Emotions;
using TinyLife.Goals;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Actions
{
	/// <summary>
	/// Base class for <see cref="ActionType"/>s that represent talking to someone.
	/// </summary>
	public class TalkAction : SocialAction
	{
		/// <summary>
		/// Fires when the values of a talk are evaluated, allowing them to be modified.
		/// </summary>
		public static event TalkSettings.EvaluationResult OnEvaluate;

		/// <summary>
		/// Fires when talking was successful.
		/// </summary>
		public static event Action<Action, Person> OnTalkSuccess;

		/// <summary>
		/// Fires when talking was not successful.
		/// </summary>
		public static event Action<Action, Person> OnTalkFailure;

		/// <summary>
		/// All settings for this <see cref="TalkAction"/>.
		/// </summary>
		protected TalkSettings Settings => GetSettings( this.Type );

		/// <summary>
		/// Settings for a <see cref="TalkAction"/>.
		/// </summary>
		public class TalkSettings : MLEM.Misc.GenericDataHolder
		{
			/// <summary>
			/// Delegate that allows adding custom modification of the effectiveness of a talk.
			/// </summary>
			/// <param name="info">The action info.</param>
			/// <param name="partner">The conversation partner.</param>
			/// <param name="romanceGain">The romance gain.</param>
			/// <param name="friendshipGain">The friendship gain.</param>
			/// <param name="romanceLoss">The romance loss.</param>
			/// <param name="friendshipLoss">The friendship loss.</param>
			/// <param name="goBadlyChance">The chance for a bad response.</param>
			public delegate void EvaluationResult( ActionInfo info, Person partner, ref float romanceGain, ref float friendshipGain, ref float romanceLoss, ref float friendshipLoss, ref float goBadlyChance );

			/// <summary>
			/// Friendship points for a full-length talk. EvaluateValues scales the result by
			/// completion and splits it between friendship and romance. A null function gives zero
			/// gain and zero loss.
			/// </summary>
			public Func<ActionInfo, uint> FriendshipGain;
			/// <summary>
			/// Base chance that the talk goes badly, before EvaluateValues scales it by
			/// relationship, personality, charisma, skill and emotion. Null means a zero chance.
			/// </summary>
			public Func<ActionInfo, float> GoBadlyChance;
			/// <summary>
			/// Length of a full talk in in-game minutes. It is both the completion time and the
			/// divisor of the completion fraction, so Create warns when it is zero or negative.
			/// </summary>
			public float TalkMinutes;

			public EmoteCategory EmoteCategory;
			public SpeakStyle SpeakStyle;

			/// <summary>
			/// Passed through to SpeakInConversation for the partner's side, and may be null.
			/// </summary>
			public EmoteCategory? PartnerEmoteCategory;
			public SpeakStyle? PartnerSpeakStyle;

			/// <summary>
			/// Extra skill granted in EvaluateSimple. A non-null skill also lowers the bad-go
			/// chance and raises gain in proportion to the person's total progress in it.
			/// </summary>
			public (SkillType Skill, int Amount) GainedSkill;
			public bool GainSkillOnFailure;
			/// <summary>
			/// Need restored on every update while talking, on top of the social need that
			/// UpdateConversation always restores.
			/// </summary>
			public (NeedType Need, int Amount) RestoredNeed;

			/// <summary>
			/// Create only copies these requirement fields onto the type settings; nothing in this
			/// class checks them itself.
			/// </summary>
			public EmotionType RequiredEmotion;
			public PersonalityType RequiredPersonality;
			public (SkillType Skill, int Level) RequiredSkill;
			public AgeGroup RequiredAges;
			public AgeGroup RequiredPartnerAges;
			public JobType RequiredJob;
			public LotType RequiredPartnerEmployment;

			/// <summary>
			/// Combined with ActionType.CanDoSocialAction in CheckCanExecute. The Funny, Mean and
			/// Romantic factories replace it with a wrapper that still calls the previous value.
			/// </summary>
			public ActionType.CanExecuteDelegate CanExecute;

			/// <summary>
			/// Emotions added to the initiating person on failure or success. Each is skipped when
			/// its Modifier is null.
			/// </summary>
			public (EmotionModifier Modifier, int Weight, TimeSpan Time) FailEmotion;
			public (EmotionModifier Modifier, int Weight, TimeSpan Time) SuccessEmotion;

			/// <summary>
			/// Share of the gain and loss that goes to romance instead of friendship. For example,
			/// 0.4 turns a gain of 100 into 40 romance and 60 friendship. Null means 0.
			/// </summary>
			public Func<ActionInfo, float> GainRomancePercentage;
			/// <summary>
			/// On success, both people have this emotion lowered by Amount times completion.
			/// </summary>
			public (EmotionType Type, float Amount) LoweredEmotion;

			/// <summary>
			/// Per-type callbacks, invoked just before the static OnTalkSuccess and OnTalkFailure
			/// events.
			/// </summary>
			public Action<Action, Person> OnSuccess;
			public Action<Action, Person> OnFailure;

			public bool CanDoRandomly = true;

			public TalkSettings()
			{
				// The flag complement lets every age group except babies take part by default.
				this.RequiredAges = ~AgeGroup.Baby;
				this.RequiredPartnerAges = ~AgeGroup.Baby;
			}

			/// <summary>
			/// Called on every conversation tick by TalkAction.UpdateConversation. Each side
			/// restores its own RestoredNeed, but only the main side calls SpeakInConversation,
			/// passing both its own and the partner's emote and speak styles.
			/// </summary>
			public virtual void Update( SocialAction action, GameTime time, float speedMultiplier )
			{
				if( this.RestoredNeed.Need != null )
					action.Person.RestoreNeed( this.RestoredNeed.Need, this.RestoredNeed.Amount, action.Info, speedMultiplier );

				if( action.IsMain )
					action.SpeakInConversation( action.Partner, time, speedMultiplier, this.EmoteCategory, this.SpeakStyle, this.PartnerEmoteCategory, this.PartnerSpeakStyle, int.MaxValue );
			}

			/// <summary>
			/// Completion is conversation time over TalkMinutes, capped at 1, so 6 of 20 minutes
			/// gives 0.3. Below 0.05, for example 1 of 30 minutes, nothing is evaluated at all.
			/// Effectiveness comes from the partner's relationship toward the person.
			/// </summary>
			public virtual void EvaluateFully( SocialAction action )
			{
				var completion = Math.Min( 1, (float)action.ConversationTime.TotalMinutes / this.TalkMinutes );
				if( completion < 0.05f )
					return;
				var effectiveness = action.Partner.GetRelationship( action.Person, true ).GetSocialEffectiveness( action.Type );
				this.EvaluateSimple( action, action.Partner, completion, effectiveness );
			}

			/// <summary>
			/// Applies a single outcome. It can also be called directly, in which case completion
			/// and effectiveness default to full.
			/// </summary>
			public virtual void EvaluateSimple( Action action, Person partner, float completion = 1, float effectiveness = 1 )
			{
				var (romanceGain, friendGain, romanceLoss, friendLoss, badGo) = this.EvaluateValues( action.Info, partner, completion, effectiveness );

				// One roll decides the outcome. A badGo of 1 or more always fails, and 0 never
				// does.
				var failed = Action.Random.NextSingle() < badGo;
				if( failed )
				{
					this.OnFailure?.Invoke( action, partner );
					TalkAction.OnTalkFailure?.Invoke( action, partner );

					// Both participants lose friendship and romance toward each other.
					Action.InvokeForBoth( action.Person, partner, ( p, o ) =>
					{
						p.ChangeFriendship( o, -friendLoss );
						p.ChangeRomance( o, -romanceLoss );

						if( p.Age >= AgeGroup.Child )
						{
							// One roll for each person aged Child or older: up to 0.25 gives an
							// aggravating emotion, up to 0.5 an upsetting one, and anything higher
							// gives none.
							var rand = Action.Random.NextSingle();
							if( rand <= 0.25f )
								p.AddEmotion( EmotionModifier.AggravatingConversation, 5, TimeSpan.FromHours( 1 ), action.Type );
							else if( rand <= 0.5f )
								p.AddEmotion( EmotionModifier.UpsettingConversation, 5, TimeSpan.FromHours( 1 ), action.Type );
						}
					} );

					if( this.FailEmotion.Modifier != null )
						action.Person.AddEmotion( this.FailEmotion.Modifier, this.FailEmotion.Weight, this.FailEmotion.Time, action.Type );
					// Only on failure: mean initiators upset partners who are not mean, and
					// extroverts confuse introverted partners.
					if( action.Person.HasPersonality( PersonalityType.Mean ) && !partner.HasPersonality( PersonalityType.Mean ) )
						partner.AddEmotion( EmotionModifier.MeanConversationPartner, 3, TimeSpan.FromHours( 1 ), PersonalityType.Mean );

					if( action.Person.HasPersonality( PersonalityType.Extroverted ) && partner.HasPersonality( PersonalityType.Introverted ) )
						partner.AddEmotion( EmotionModifier.ExtrovertedConfusedByIntroversion, 3, TimeSpan.FromHours( 1 ), PersonalityType.Extroverted );
				}
				else
				{
					this.OnSuccess?.Invoke( action, partner );
					TalkAction.OnTalkSuccess?.Invoke( action, partner );

					Action.InvokeForBoth( action.Person, partner, ( p, o ) =>
					{
						p.ChangeFriendship( o, friendGain );
						p.ChangeRomance( o, romanceGain );
						// A successful talk always lowers sadness by 0.05 scaled by completion,
						// for example 0.025 at half completion.
						p.LowerEmotion( EmotionType.Sad, 0.05f * completion );

						if( this.LoweredEmotion.Type != null )
							p.LowerEmotion( this.LoweredEmotion.Type, this.LoweredEmotion.Amount * completion );

						// A 75% chance of a positive emotion: lovely when romance outweighs
						// friendship, pleasant otherwise. It lasts two hours times completion, so
						// one hour at half completion.
						if( p.Age >= AgeGroup.Child && Action.Random.NextSingle() >= 0.25f )
						{
							if( romanceGain > friendGain )
								p.AddEmotion( EmotionModifier.LovelyInteraction, 6, TimeSpan.FromHours( 2 * completion ), action.Type );
							else
								p.AddEmotion( EmotionModifier.PleasantInteraction, 3, TimeSpan.FromHours( 2 * completion ), action.Type );
						}
					} );

					if( this.SuccessEmotion.Modifier != null )
						action.Person.AddEmotion( this.SuccessEmotion.Modifier, this.SuccessEmotion.Weight, this.SuccessEmotion.Time, action.Type );

					// Base charisma and communication gains are scaled by completion too, so a
					// full talk gives 1500 and 1000.
					action.Person.GainSkill( SkillType.Charisma, 1500 * completion, action.Info );
					action.Person.GainSkill( SkillType.Communication, 1000 * completion, action.Info );
				}

				// The extra skill is always granted on success, and on failure only when
				// GainSkillOnFailure is true.
				if( this.GainedSkill.Skill != null && (!failed || this.GainSkillOnFailure) )
					action.Person.GainSkill( this.GainedSkill.Skill, this.GainedSkill.Amount, action.Info );

				// was romantic with someone who's not my partner
				if( romanceGain > 0 && action.Person.Relationships.Any( r => r.Dating && !partner.IsIdMatch( r.OtherPerson ) ) )
					action.Person.AddMemory<Memory>( MemoryType.WasRomanticWithSomeoneElse, action.Info );

				// Whatever the outcome, anyone aged Child or older whose partner has hygiene at or
				// below 25% gets an emotion.
				Action.InvokeForBoth( action.Person, partner, ( p, o ) =>
				{
					if( p.Age >= AgeGroup.Child && o.GetNeedPercentage( NeedType.Hygiene ) <= 0.25f )
						p.AddEmotion( EmotionModifier.DirtyConversationPartner, 3, TimeSpan.FromMinutes( 60 ), action.Type );
				} );
			}

			/// <summary>
			/// Computes all five values without side effects, except that OnEvaluate handlers may
			/// change them by ref at the end.
			/// </summary>
			public virtual (float RomanceGain, float FriendGain, float RomanceLoss, float FriendLoss, float BadGoChance) EvaluateValues( ActionInfo info,
			                                                                                                                          Person partner,
			                                                                                                                          float completion = 1,
			                                                                                                                          float effectiveness = 1 )
			{
				var friendshipGain = (float)(this.FriendshipGain?.Invoke( info ) ?? 0) * completion;
				// Loss starts equal to gain, and the two then diverge through personality,
				// charisma and emotion modifiers.
				var friendshipLoss = friendshipGain;

				var relat = partner.GetRelationship( info.Person, true );
				// The stronger of the partner's friendship and romance percentages cuts the chance
				// by up to 75%, so at rel 1 only a quarter of the base chance remains.
				var rel = Math.Max( relat.FriendPercentage, relat.RomancePercentage );
				var badGo = (this.GoBadlyChance?.Invoke( info ) ?? 0) * (1 - rel * 0.75f);

				// Personality modifiers apply only when the partner is not mean. A likeable
				// initiator quarters the chance, while a mean one multiplies it by ten.
				if( !partner.HasPersonality( PersonalityType.Mean ) )
				{
					if( info.Person.HasPersonality( PersonalityType.Likeable ) )
					{
						badGo *= 0.25f;
						friendshipGain *= 1.25f;
						friendshipLoss /= 2;
					}
					else if( info.Person.HasPersonality( PersonalityType.Mean ) )
					{
						badGo *= 10;
						friendshipGain /= 2;
						friendshipLoss *= 1.25f;
					}
				}

				var charisma = info.Person.GetSkillLevel( SkillType.Charisma );
				if( charisma > 0 )
				{
					// Divides by the charisma level: level 1 gives 0.9x and level 3 gives 0.3x.
					// The step is skipped once badGo reaches 1, so a certain failure stays
					// certain.
					if( badGo < 1 )
						badGo *= 0.9f / charisma;
					// Each charisma level adds 10% to gain and removes 5% from loss.
					friendshipGain *= 1 + (charisma * 0.1f);
					friendshipLoss *= 1 - (charisma * 0.05f);
				}

				if( this.GainedSkill.Skill != null )
				{
					var percent = info.Person.GetSkillTotalPercentage( this.GainedSkill.Skill );
					if( percent > 0 )
					{
						// With skill progress 0.5, the chance becomes 0.6x and the gain 1.5x.
						badGo *= 1 - 0.8f * percent;
						friendshipGain *= 1 + percent;
					}
				}

				friendshipGain *= effectiveness;
				friendshipLoss *= effectiveness;

				// The split happens after effectiveness scaling, so both parts carry it. Emotion
				// modifiers below then act on the separate parts.
				var rom = this.GainRomancePercentage?.Invoke( info ) ?? 0;
				var romanceGain = friendshipGain * rom;
				var friendGain = friendshipGain - romanceGain;
				var romanceLoss = friendshipLoss * rom;
				var friendLoss = friendshipLoss - romanceLoss;

				// Frisky lowers the chance only when romance leads, but always raises romance gain
				// by 25%.
				if( info.Person.Emotion == EmotionType.Frisky )
				{
					if( romanceGain > friendGain )
						badGo *= 0.75f;
					romanceGain *= 1.25f;
				}
				else if( info.Person.Emotion == EmotionType.Stunned )
				{
					badGo *= 1.25f;
				}

				// These multipliers stack; for example, anger plus embarrassment gives 3.75x the
				// chance.
				if( info.Person.Emotion == EmotionType.Embarrassed || partner.Emotion == EmotionType.Embarrassed )
					badGo *= 1.5f;
				if( (info.Person.Age >= AgeGroup.Child && info.Person.Emotion == EmotionType.Angry) || (partner.Age >= AgeGroup.Child && partner.Emotion == EmotionType.Angry) )
				{
					badGo *= 2.5f;
					romanceGain *= 0.5f;
					romanceLoss *= 1.25f;
				}
				if( info.Person.Emotion == EmotionType.Confident )
				{
					badGo *= 0.5f;
					friendLoss *= 0.75f;
					romanceLoss *= 0.75f;
				}

				// Static handlers see and may change the final values before they are returned.
				TalkAction.OnEvaluate?.Invoke( info, partner, ref romanceGain, ref friendGain, ref romanceLoss, ref friendLoss, ref badGo );

				return (romanceGain, friendGain, romanceLoss, friendLoss, badGo);
			}

			/// <summary>
			/// Create installs this as the type's CanExecute.
			/// </summary>
			public CanExecuteResult CheckCanExecute( ActionInfo info, bool automatic )
			{
				return ActionType.CanExecuteAll( info, automatic, ActionType.CanDoSocialAction, this.CanExecute );
			}
		}

		public TalkAction( ActionType type, ActionInfo info ) : base( type, info )
		{
		}

		/// <summary>
		/// Each tick the base update runs first, then the person faces the partner, restores 30
		/// social need scaled by speed, and runs the per-type update.
		/// </summary>
		protected override void UpdateConversation( GameTime time, TimeSpan passedInGame, float speedMultiplier )
		{
			base.UpdateConversation( time, passedInGame, speedMultiplier );
			this.FacePartner( this.Partner );

			this.Person.RestoreNeed( NeedType.Social, 30, this.Info, speedMultiplier );

			this.Settings.Update( this, time, speedMultiplier );
		}

		/// <summary>
		/// Only the main side evaluates; EvaluateSimple then applies its effects to both people.
		/// </summary>
		protected override void AndThenOnCompleted( CompletionType type )
		{
			base.AndThenOnCompleted( type );
			this.ResetSpeech();
			if( this.IsMain )
				this.Settings.EvaluateFully( this );
		}

		protected override CompletionType IsConversationCompleted()
		{
			return this.CompleteIfTimeUp( TimeSpan.FromMinutes( this.Settings.TalkMinutes ), true );
		}

		/// <summary>
		/// Validation only logs warnings; the type is still created.
		/// </summary>
		public static ActionType.TypeSettings Create( string name, Func<Person, float> priority, TalkSettings settings )
		{
			if( settings.TalkMinutes <= 0 )
				ProgramConfig.Logger.Warn( $"Talk action {name} has {settings.TalkMinutes} talk minutes" );
			if( settings.EmoteCategory == EmoteCategory.None )
				ProgramConfig.Logger.Warn( $"Talk action {name} has no emote categories" );
			if( settings.SpeakStyle == SpeakStyle.None )
				ProgramConfig.Logger.Warn( $"Talk action {name} has no speak styles" );
			if( settings.FriendshipGain == null )
				ProgramConfig.Logger.Warn( $"Talk action {name} has no friendship gain" );
			if( settings.GoBadlyChance == null )
				ProgramConfig.Logger.Warn( $"Talk action {name} has no go badly chance" );

			var type = new ActionType.TypeSettings( name, ObjectCategory.People, typeof( TalkAction ) );
			// Solves social plus the restored need, with a null need filtered out.
			type.Ai.SolvedNeeds = new[] { NeedType.Social, settings.RestoredNeed.Item1 }.Where( n => n != null ).ToArray();
			// Priority drops 20% for each time this action appears among the last 10 recent
			// actions, reaching zero at five. For example, two recent uses give 0.6x.
			type.Ai.PassivePriority = p => priority( p ) * Math.Max( 1 - (p.RecentActions.Take( 10 ).Count( kv => kv.Item1.Settings.Name == name ) / 5f), 0 );
			type.Ai.CanDoRandomly = settings.CanDoRandomly;
			type.CanExecute = settings.CheckCanExecute;
			type.RequiredPersonality = settings.RequiredPersonality;
			type.RequiredEmotion = settings.RequiredEmotion;
			type.RequiredSkill = settings.RequiredSkill;
			type.RequiredAges = settings.RequiredAges;
			type.RequiredJob = settings.RequiredJob;
			type.RequiredPartnerEmployment = settings.RequiredPartnerEmployment;
			type.RequiredPartnerAges = settings.RequiredPartnerAges;

			// store settings
			type.SetData( "Settings", settings );

			// make sure localization exists
			Localization.Get( LnCategory.Actions, type.NameWithoutCategory + "Passive" );

			return type;
		}

		/// <summary>
		/// Changes the passed settings in place. It adds a check against being sad or embarrassed,
		/// quarters the bad-go chance when goofy, and fills unset fields with humor defaults before
		/// calling Create under a "Funny/" name.
		/// </summary>
		public static ActionType.TypeSettings CreateFunny( string name, Func<Person, float> priority, TalkSettings settings, int humorSkillGain = 10000, int humorSkillRequired = 0 )
		{
			var orig = settings.CanExecute;
			settings.CanExecute = ( i, a ) => (orig?.Invoke( i, a ) ?? CanExecuteResult.Valid).BothValid( ActionType.IsNotEmotional( i, EmotionType.Sad, EmotionType.Embarrassed ) );
			var goBad = settings.GoBadlyChance;
			settings.GoBadlyChance = (i) => (goBad?.Invoke( i ) ?? 0) * (i.Person.Emotion == EmotionType.Goofy ? 0.25f : 1);

			// A default is applied only while the field still holds its default tuple, so values
			// set by the caller are kept.
			if( settings.GainedSkill == (null, 0) )
				settings.GainedSkill = (SkillType.Humor, humorSkillGain);
			if( settings.RestoredNeed == (null, 0) )
				settings.RestoredNeed = (NeedType.Entertainment, 5);
			if( settings.FailEmotion == (null, 0, default) )
				settings.FailEmotion = (EmotionModifier.FailedJoke, 3, TimeSpan.FromHours( 1 ));

			// The humor requirement is set only when humorSkillRequired is positive and no
			// required skill was given.
			if( humorSkillRequired > 0 )
			{
				if( settings.RequiredSkill == (null, 0) )
					settings.RequiredSkill = (SkillType.Humor, humorSkillRequired);
			}

			return Create( $"Funny/{name}", priority, settings );
		}

		public static ActionType.TypeSettings CreateMean( string name, Func<Person, float> priority, TalkSettings settings )
		{
			var canExec = settings.CanExecute;
			// Requires IsDislikedOrMean in addition to the previous check.
			settings.CanExecute = ( i, a ) => ActionType.CanExecuteAll( i, a, ActionType.IsDislikedOrMean, canExec );

			return Create( $"Mean/{name}", priority, settings );
		}

		public static ActionType.TypeSettings CreateRomantic( string name, Func<Person, float> priority, TalkSettings settings )
		{
			var canExec = settings.CanExecute;
			settings.CanExecute = ( i, a ) => ActionType.CanExecuteAll( i, a, ActionType.IsReadyForRomance, canExec );
			var goBad = settings.GoBadlyChance;
			// The chance triples when the target person is dating someone other than the
			// initiator.
			settings.GoBadlyChance = (i) => (goBad?.Invoke( i ) ?? 0) * (i.GetActionObject<Person>()?.Relationships.Any( r => r.Partner != i.Person && r.Dating ) ?? false ? 3 : 1);

			if( settings.FailEmotion == (null, 0, default) )
				settings.FailEmotion = (EmotionModifier.FailedRomance, 3, TimeSpan.FromHours( 1 ));

			// Romantic talks put all gain and loss into romance unless the caller set a share.
			settings.GainRomancePercentage ??= _ => 1;

			return Create( $"Romantic/{name}", priority, settings );
		}

		/// <summary>
		/// Reads back the settings that Create stored on the type.
		/// </summary>
		internal static TalkSettings GetSettings( ActionType type )
		{
			return type.Settings.GetData<TalkSettings>( "Settings" );
		}
	}
}
