/*
 * Provides the in-game developer console and debug overlay. The static constructor fills two
 * registries: Cheats, which maps anchored regex patterns to actions, and DebugLines, which holds
 * functions that each produce one overlay line. TryCheat matches a typed command against the
 * patterns and runs the first one that matches, passing the game instance and the currently
 * selected person. InitUi builds a hidden panel with a text box and one paragraph per DebugLines
 * entry. The panel's update handler toggles visibility, submits commands, keeps a command history,
 * nudges action spots and periodically logs stats tables built by the CreateTable helpers.
 * DebugLines entries added after InitUi runs get no paragraph, because paragraphs are created only
 * once, inside that call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text;
using System.Text.RegularExpressions;
using DynamicEnums;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using MLEM.Extensions;
using MLEM.Font;
using MLEM.Input;
using MLEM.Misc;
using MLEM.Startup;
using MLEM.Ui;
using MLEM.Ui.Elements;
using Newtonsoft.Json;
using TinyLife.Actions;
using TinyLife.Emotions;
using TinyLife.Goals;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Tools;
using TinyLife.Uis;
using TinyLife.Utilities;
using TinyLife.World;
using Group = MLEM.Ui.Elements.Group;

namespace TinyLife;

/// <summary>
/// Every member is static. The static constructor registers all cheats and debug lines the first
/// time the type is used.
/// </summary>
public class Debug {

	/// <summary>
	/// The person argument is the play-mode selection and can be null, so each cheat that needs a
	/// person checks for null itself. The match carries the command's arguments in its groups.
	/// </summary>
	public delegate void CheatDelegate( GameImpl game, Person person, Match match );

	/// <summary>
	/// Returns the text of one overlay paragraph. The paragraph itself is passed in as well.
	/// Returning an empty string leaves that line without text.
	/// </summary>
	public delegate string DebugDelegate( GameImpl game, Paragraph paragraph );

	/// <summary>
	/// TryCheat runs the first entry in enumeration order whose regex matches. Every pattern here
	/// is anchored with ^ and $, so the whole input must match and extra trailing text makes a
	/// command fail.
	/// </summary>
	public static readonly Dictionary<Regex, CheatDelegate> Cheats = new();
	/// <summary>
	/// Read once, by InitUi, which makes one paragraph per entry at that moment.
	/// </summary>
	public static readonly List<DebugDelegate> DebugLines = new();

	/// <summary>
	/// Submitted command texts, oldest first. A submission identical to the last entry is not added
	/// again.
	/// </summary>
	private static readonly List<string> PreviousCheats = new();

	/// <summary>
	/// Every static non-public bool field of this class is turned into a toggle cheat by
	/// reflection, named exactly after the field. Adding, removing or renaming a field here
	/// therefore changes the set of console commands.
	/// </summary>
	internal static bool ShowCollisions = false,
		ShowActionSpots = false,
		ShowObjectSpots = false,
		ShowDepth = false,
		ShowNonBuyable = false,
		ShowSelectionEffect = false,
		NoNeed = false,
		HideInside = false,
		HideOutside = false,
		HideStatic = false,
		ShowSections = false,
		EditWorld = false,
		ShowPaths = false,
		ShowRoads = false,
		ShowExitPoints = false,
		IgnorePlacementRules = false,
		ExtremelyFast = false,
		ShowAllLots = false,
		EditCurrentActionSpot = false,
		BuyBroken = false,
		BuyDirty = false,
		ShowColumns = false,
		ForceUtilitiesDisabled = false,
		FreeLots = false,
		ShowAllRelationships = false,
		PeriodicStats = false,
		PrintAdditionalMetrics = false,
		ShowDebugActions = false,
		SkipChoicePrompts = false,
		ZombieMode = false,
		IgnoreTransitive = false,
		ShowRooms = false;

	/// <summary>
	/// Position in PreviousCheats while browsing history. It equals PreviousCheats.Count when the
	/// box holds fresh input. Up lowers it toward 0 and Down raises it back to Count.
	/// </summary>
	private static int previousCheatIndex;

	/// <summary>
	/// Registration order matters only for TryCheat's first-match rule and for the order of overlay
	/// lines.
	/// </summary>
	static Debug() {
		// "Help", "List" and "Cheats" are aliases. The list is built from each key's pattern text
		// when the command runs, so it includes cheats registered later.
		Cheats.Add( new Regex( @"^(Help|List|Cheats)$" ), ( game, _, _ ) => {
			var cheats = string.Join( '\n', Cheats.Keys.Select( e => $"- {e}" ) );
			Notifications.Add( "Cheats", Localization.Get( LnCategory.Ui, "CheatList", cheats ), NotifType.Debug ) ;
			ProgramConfig.Logger.Info( "The following cheats are available:\n" + cheats );
		} );

		// The Where keeps only bool fields, so the int index and the history list are not turned
		// into toggles.
		foreach ( var field in typeof( Debug ).GetFields( BindingFlags.Static | BindingFlags.NonPublic ).Where( f => f.IsStatic && f.FieldType == typeof( bool ) ) ) {
			// foreach gives each iteration its own field variable, so every closure toggles its
			// own field.
			Cheats.Add( new Regex( @"^" + field.Name + @"$" ), ( game, _, _ ) => {
				// Reads the field's current value and stores its negation, so entering the same
				// command twice restores the original setting.
				var val = !( bool )field.GetValue( null );
				field.SetValue( null, val );
				Notifications.Add( "Cheats", Localization.Get( LnCategory.Ui, "Cheat" + ( val ? "Enabled" : "Disabled" ), field.Name ), NotifType.Debug );
				ProgramConfig.Logger.Info( $"Set {field.Name} cheat to {val}" );
			} );
		}

		// Calls DepleteNeed with an amount of 100000 and a factor of 1 for every need the person
		// has.
		Cheats.Add( new Regex( @"^Needy$" ), ( _, p, _ ) => {
			if ( p != null )
				foreach ( var n in p.Needs.Values ) p.DepleteNeed( n.Type, 100000, 1 );
		} );
		Cheats.Add( new Regex( @"^Needless$" ), ( _, p, _ ) => {
			if ( p != null )
				foreach ( var n in p.Needs.Values ) p.RestoreNeed( n.Type, 100000 );
		} );
		Cheats.Add( new Regex( @"^EditPerson$" ), ( _, p, _ ) => {
			if ( p != null )
				Menus.Transition( () => CharacterCreator.Open( p, true ) );
		} );
		Cheats.Add( new Regex( @"^Gib$" ), ( g, _, _ ) => {
			if ( g.CurrentHousehold != null )
				g.CurrentHousehold.Money += 10000;
		} );
		// \S* also matches an empty argument. float.TryParse then fails and money is left
		// unchanged. "Money 250.5" sets the household's money to 250.5.
		Cheats.Add( new Regex( @"^Money (\S*)$" ), ( g, _, m ) => {
			if ( g.CurrentHousehold != null && float.TryParse( m.Groups[1].Value, out var m1 ) )
				g.CurrentHousehold.Money = m1;
		} );
		Cheats.Add( new Regex( @"^Ding$" ), ( _, _, _ ) => {
			Notifications.Add( "Debug", "This is a test notification! How are you doing today?", NotifType.Info );
			Notifications.Add( "Debug", "This is a warning! 🚌 Don't do bad things! 🚫", NotifType.Warning );
			Notifications.Add( "Debug", "This is a very important message, take it seriously!", NotifType.VeryImportant );
		} );
		// Expects a skill type name followed by an integer level. Progress toward the next level
		// is reset to 0 so the new level starts clean.
		Cheats.Add( new Regex( @"^Skill (\S*) (\S*)$" ), ( _, p, m ) => {
			if ( p != null && SkillType.Types.TryGetValue( m.Groups[1].Value, out var t ) && int.TryParse( m.Groups[2].Value, out var m1 ) ) {
				var skill = p.GetSkill( t, true );
				if ( skill != null ) {
					skill.Level = m1;
					skill.PointsToNextLevel = 0;
				}
			}
		} );
		// Raises every skill type to the maximum level that the person's current age allows.
		Cheats.Add( new Regex( @"^Multitalent$" ), ( _, p, _ ) => {
			if ( p != null )
				foreach ( var t in SkillType.Types.Values ) {
					var skill = p.GetSkill( t, true );
					if ( skill != null ) {
						skill.Level = t.GetMaxLevel( p.Age );
						skill.PointsToNextLevel = 0;
					}
				}
		} );
		// "Held null" removes the held furniture. If the name is neither a known type nor "null",
		// the condition fails and nothing happens. When "null" is given, TryGetValue has set t to
		// null, which selects the removal branch.
		Cheats.Add( new Regex( @"^Held (\S*)$" ), ( _, p, m ) => {
			if ( p != null && ( FurnitureType.Types.TryGetValue( m.Groups[1].Value, out var t ) || m.Groups[1].Value == "null" ) ) {
				if ( t != null ) p.SetHeldObject<Furniture>( t );
				else p.RemoveHeldObject<Furniture>();
			}
		} );
		// The reason is optional and defaults to InexplicableReasons. A reason that is given but
		// does not parse as a DeathReason cancels the cheat. The == true check also covers a null
		// person.
		Cheats.Add( new Regex( @"^Die(?: (\S*))?$" ), ( _, p, m ) => {
			var reason = DeathReason.InexplicableReasons;
			if ( p?.IsAllowedToDie == true && ( !m.Groups[1].Success || Enum.TryParse( m.Groups[1].Value, out reason ) ) )
				DieAction.Enqueue( p, reason );
		} );
		// The value is clamped to 0..1 and scaled by 100000. For example, "Need X 0.5" stores
		// 50000, and "Need X 2" stores 100000.
		Cheats.Add( new Regex( @"^Need (\S*) (\S*)$" ), ( _, p, m ) => {
			if ( p != null && p.Needs.TryGetValue( m.Groups[1].Value, out var n ) && float.TryParse( m.Groups[2].Value, out var m1 ) )
				n.Value = MathHelper.Clamp( m1, 0, 1 ) * 100000f;
		} );
		// Arguments are a modifier type name, an integer amount and a duration in hours. "Emotion
		// X 2 1.5" adds amount 2 for 90 minutes.
		Cheats.Add( new Regex( @"^Emotion (\S*) (\S*) (\S*)$" ), ( _, p, m ) => {
			if ( p != null && EmotionModifier.Types.TryGetValue( m.Groups[1].Value, out var t ) && int.TryParse( m.Groups[2].Value, out var m2 ) && float.TryParse( m.Groups[3].Value, out var hours ) )
				p.AddEmotion( t, m2, TimeSpan.FromHours( hours ) );
		} );
		// Iterates a copy taken with ToArray, so the removals happen against a fixed list rather
		// than the live collection.
		Cheats.Add( new Regex( @"^Emotionless$" ), ( _, p, _ ) => {
			if ( p != null )
				foreach ( var t in p.EmotionModifiers.ToArray() ) p.RemoveEmotion( t.Type );
		} );
		// Adds every modifier type with amount 1 for one hour. They are applied in order of the
		// name of the emotion each one causes for this person.
		Cheats.Add( new Regex( @"^EmotionOverload$" ), ( _, p, _ ) => {
			if ( p != null )
				foreach ( var m in EmotionModifier.Types.Values.OrderBy( e => e.GetCausedEmotion( p ).Name ) )
					p.AddEmotion( m, 1, TimeSpan.FromHours( 1 ) );
		} );
		// For each emotion type, adds the first modifier whose Emotion matches. Emotion types
		// without any modifier are skipped.
		Cheats.Add( new Regex( @"^TasteOfEmotion$" ), ( _, p, _ ) => {
			if ( p != null )
				foreach ( var type in EmotionType.Types.Values ) {
					var m = EmotionModifier.Types.Values.FirstOrDefault( m => m.Emotion == type );
					if ( m != null )
						p.AddEmotion( m, 1, TimeSpan.FromHours( 1 ) );
				}
		} );
		// The other person is searched across every map in the neighborhood by full name with
		// spaces removed, so a two-word name is typed as one word. Both directions of the
		// relationship get the value times 100000, so 0.5 gives 50000.
		Cheats.Add( new Regex( @"^Friendship (\S*) (\S*)$" ), ( _, p, m ) => {
			if ( p == null )
				return;
			var pp = p.Map.Neighborhood.Values.SelectMany( o => o.GetPeople() ).FirstOrDefault( o => o.FullName.Replace( " ", "" ) == m.Groups[1].Value );
			if ( pp != null && float.TryParse( m.Groups[2].Value, out var m1 ) ) {
				p.GetRelationship( pp, true ).FriendLevel = m1 * 100000f;
				pp.GetRelationship( p, true ).FriendLevel = m1 * 100000f;
			}
		} );
		// Same lookup and scaling as Friendship, applied to RomanceLevel in both directions.
		Cheats.Add( new Regex( @"^Romance (\S*) (\S*)$" ), ( _, p, m ) => {
			if ( p == null )
				return;
			var pp = p.Map.Neighborhood.Values.SelectMany( o => o.GetPeople() ).FirstOrDefault( o => o.FullName.Replace( " ", "" ) == m.Groups[1].Value );
			if ( pp != null && float.TryParse( m.Groups[2].Value, out var m1 ) ) {
				p.GetRelationship( pp, true ).RomanceLevel = m1 * 100000f;
				pp.GetRelationship( p, true ).RomanceLevel = m1 * 100000f;
			}
		} );
		// Removes every relationship entry in both directions between the two people, so each side
		// loses its record of the other.
		Cheats.Add( new Regex( @"^Forget (\S+)$" ), ( _, p, m ) => {
			if ( p == null )
				return;
			var pp = p.Map.Neighborhood.Values.SelectMany( o => o.GetPeople() ).FirstOrDefault( o => o.FullName.Replace( " ", "" ) == m.Groups[1].Value );
			if ( pp != null ) {
				p.Relationships.RemoveAll( r => r.OtherPerson == pp.Id );
				pp.Relationships.RemoveAll( r => r.OtherPerson == p.Id );
			}
		} );
		// Only actions completed this session are counted. Need types without a NeedLowAction are
		// left out, and so is the Active completion type.
		Cheats.Add( new Regex( @"^ActionStats$" ), ( g, _, _ ) => {
			if ( g.CurrentMaps == null )
				return;
			var needTypes = NeedType.Types.Where( t => t.NeedLowAction != null ).ToArray();
			var completionTypes = DynamicEnums.EnumHelper.GetValues<TinyLife.Actions.CompletionType>().Where( t => t != TinyLife.Actions.CompletionType.Active ).ToArray();
			// Column order is the total, then one column per need type ("<Name>Low"), then one per
			// completion type, then RecentlyFailed. The row values below must follow the same
			// order.
			var stats = CreatePeopleTable( g.CurrentMaps.Values, 15,
			                               new[]{ "TotalActions" }.Concat( needTypes.Select( t => t.Name + "Low" ) ).Concat( completionTypes.Select( t => t.ToString() ) ).Append( "RecentlyFailed" ).ToArray(),
			                               p => {
				                               // Percentages are relative to this person's total
				                               // completed actions. For example, 3 out of 12 shows
				                               // as "3 (25%)".
				                               var total = p.CompletedActionsInfo.Sum( kv => kv.Value );
				                               var ret = new List<string>{ total.ToString() };
				                               foreach ( var t in needTypes ) {
					                               var v = p.NeedLowActionsInfo.GetValueOrDefault( t );
					                               ret.Add( $"{v} ({Math.Round( ( float )v / total * 100f )}%)" );
				                               }
				                               foreach ( var t in completionTypes ) {
					                               var v = p.CompletedActionsInfo.GetValueOrDefault( t );
					                               ret.Add( $"{v} ({Math.Round( ( float )v / total * 100f )}%)" );
				                               }
				                               ret.Add( ActionType.Types.Values.Count( t => p.HasRecentlyFailed( t ) ).ToString() );
				                               return ret;
			                               },
			                               a => {
				                               // The totals row sums over all listed people.
				                               // RecentlyFailed counts each failed action type once
				                               // for every person who recently failed it.
				                               var total = a.Sum( p => p.CompletedActionsInfo.Sum( kv => kv.Value ) );
				                               var ret = new List<string>{ total.ToString() };
				                               foreach ( var v in needTypes.Select( t => a.Sum( p => p.NeedLowActionsInfo.GetValueOrDefault( t ) ) ) )
					                               ret.Add( $"{v} ({Math.Round( ( float )v / total * 100f )}%)" );
				                               foreach ( var v in completionTypes.Select( t => a.Sum( p => p.CompletedActionsInfo.GetValueOrDefault( t ) ) ) )
					                               ret.Add( $"{v} ({Math.Round( ( float )v / total * 100f )}%)" );
				                               ret.Add( ActionType.Types.Values.Sum( t => a.Count( p => p.HasRecentlyFailed( t ) ) ).ToString() );
				                               return ret;
			                               } );
			ProgramConfig.Logger.Info( "Action stats (this session only):\n" + stats );
		} );
		// Column headers are cut to 10 characters to fit the width of 10.
		Cheats.Add( new Regex( @"^SkillStats$" ), ( g, _, _ ) => {
			if ( g.CurrentMaps == null )
				return;
			// Each cell is a bar of ceil(percentage × 10) blocks, so 34% shows as 4 blocks. Rows
			// are sorted by total skill levels, highest first.
			var stats = CreatePeopleTable( g.CurrentMaps.Values, 10, SkillType.Types.Keys.Select( n => n.Length > 10 ? n.Substring( 0, 10 ) : n ).ToArray(),
			                               p => SkillType.Types.Values.Select( s => new string( '█', ( p.GetSkillTotalPercentage( s ) * 10f ).Ceil() ) ),
			                               null,
			                               p => p.Skills.Values.Sum( s => s.Level ) );
			ProgramConfig.Logger.Info( "Skill stats:\n" + stats );
		} );
		// Bars are 15 blocks wide, so 50% gives ceil(7.5) = 8 blocks. Rows are sorted by the sum
		// of need percentages, highest first.
		Cheats.Add( new Regex( @"^NeedStats$" ), ( g, _, _ ) => {
			if ( g.CurrentMaps == null )
				return;
			var stats = CreatePeopleTable( g.CurrentMaps.Values, 15, NeedType.Types.Select( n => n.Name ).ToArray(),
			                               p => NeedType.Types.Select( n => new string( '█', ( p.GetNeedPercentage( n ) * 15f ).Ceil() ) ),
			                               null,
			                               p => p.Needs.Values.Sum( n => n.Percentage ) );
			ProgramConfig.Logger.Info( "Need stats:\n" + stats );
		} );
		Cheats.Add( new Regex( @"^HouseholdStats$" ), ( g, _, _ ) => {
			if ( g.CurrentMaps == null )
				return;
			// Widths by column index are 30 for the name and mail columns, 10 for money, 70 for
			// bills and 20 for the rest. Rows are sorted by money, highest first. The mail column
			// lists the runtime types of unopened mail, and the totals row counts them.
			var stats = CreateTable( g.CurrentMaps.Values.SelectMany( m => m.GetHouseholds() ).ToArray(), h => h.Name,
			                         i => i == 0 || i == 2 ? 30 : i == 1 ? 10 : i == 3 ? 70 : 20, new object[]{ "Households", "Money", "Mail", "Bills", "UtilitiesDisabled" },
			                         h => new object[]{ h.Money, string.Join( ", ", h.UnopenedMail.Select( m => m.GetType() ) ), string.Join( ", ", h.Lot.GetWeeklyBills().Select( e => $"{e.Key}: {( int )e.Value}" ) ), h.AreUtilitiesDisabled() },
			                         f => new object[]{ f.Sum( h => h.Money ), f.Sum( h => h.UnopenedMail.Count ), f.Sum( h => ( int )h.Lot.GetWeeklyBills().Values.Sum() ), f.Count( h => h.AreUtilitiesDisabled() ) },
			                         h => h.Money );
			ProgramConfig.Logger.Info( "Household stats:\n" + stats );
		} );
		// Writes the packed texture atlas as a PNG into the game directory. File.Create overwrites
		// any earlier dump of the same name.
		Cheats.Add( new Regex( @"^DumpTexture$" ), ( _, _, _ ) => {
			using ( var fl = File.Create( Path.Combine( SaveHandler.GetGameDir().FullName, "_Packed.png" ) ) ) {
				var tex = TextureHandler.TexturePacker.PackedTexture;
				tex.SaveAsPng( fl, tex.Width, tex.Height );
			}
		} );
		// Projects the four map corners to screen space at height 0. Width spans from the (0,
		// SizeY) corner to the (SizeX, 0) corner. Height spans from the origin corner to the far
		// corner plus one tile height.
		Cheats.Add( new Regex( @"^BigScreenshot$" ), ( g, _, _ ) => {
			if ( g.CurrentMap != null ) {
				var (x, y) = new Vector2( 0, 0 ).ToScreenPos( 0 );
				var (_, y2) = new Vector2( g.CurrentMap.Size.X, g.CurrentMap.Size.Y ).ToScreenPos( 0 );
				var (x3, _) = new Vector2( g.CurrentMap.Size.X, 0 ).ToScreenPos( 0 );
				var (x1, _) = new Vector2( 0, g.CurrentMap.Size.Y ).ToScreenPos( 0 );
				var area = new RectangleF( Vector2.Zero, g.CurrentMap.Size.ToVector2() );
				// Horizontal offset shifts the capture. For Left and Right camera rotations it is
				// measured from the origin to the (SizeX, 0) corner; otherwise from the (0, SizeY)
				// corner to the origin.
				var ofs = new Vector2( Options.Instance.CameraRotation is Direction2.Right or Direction2.Left ? x3 - x : x - x1, 0 );
				var size = new Point( ( x3 - x1 ).Ceil(), ( y2 - y ).Ceil() + Tile.Height );
				// The render target is disposed when the lambda returns.
				using var rt = new RenderTarget2D( g.GraphicsDevice, size.X, size.Y );
				g.TakeScreenshot( size, area, Matrix.CreateTranslation( new Vector3( ofs, 0 ) ), rt );
			}
		} );
		// Sends the error notification through SaveHandler without a real failure.
		Cheats.Add( new Regex( @"^ActionException$" ), ( _, _, _ ) => SaveHandler.AddErrorNotification( "ActionException", Array.Empty<object>() ) );
		// Throws on purpose. The exception propagates out of TryCheat to whoever called it.
		Cheats.Add( new Regex( @"^Whoops$" ), ( _, _, _ ) => throw new Exception( "Whoops, we crashed because we forced it" ) );
		// "LifeGoal <name> <level>" sets a new goal, "LifeGoal null" clears it, and "LifeGoal
		// Advance" advances the current one. A goal name without a level fails int.TryParse and
		// reaches only the other two checks.
		Cheats.Add( new Regex( @"^LifeGoal (\S*)(?: (\S*))?$" ), ( _, p, m ) => {
			if ( p == null )
				return;
			if ( LifeGoal.Goals.TryGetValue( m.Groups[1].Value, out var g ) && int.TryParse( m.Groups[2].Value, out var i ) )
				p.LifeGoal = new LifeGoal.Instance( p, g, i );
			else if ( m.Groups[1].Value == "null" )
				p.LifeGoal = null;
			else if ( m.Groups[1].Value == "Advance" )
				p.LifeGoal?.Advance();
		} );
		// Sets the hour of day by adding the difference from the current hour component. That
		// difference can be negative, so minutes are kept and the date stays the same. At 14:30,
		// "Time 9" adds -5 hours, giving 9:30.
		Cheats.Add( new Regex( @"^Time (.*)$" ), ( g, _, m ) => {
			if ( float.TryParse( m.Groups[1].Value, out var hours ) ) {
				var ogTime = g.CurrentGlobalTime;
				g.CurrentGlobalTime += TimeSpan.FromHours( hours - g.CurrentGlobalTime.Hours );
				ProgramConfig.Logger.Info( $"Changed global time from {ogTime} to {g.CurrentGlobalTime}" );
			}
		} );
		// Steps forward one whole day at a time until the weekday matches. It never moves
		// backwards. If today already matches, the time is unchanged.
		Cheats.Add( new Regex( @"^Day (.*)$" ), ( g, _, m ) => {
			if ( Enum.TryParse( m.Groups[1].Value, out DayOfWeek dayOfWeek ) ) {
				var ogTime = g.CurrentGlobalTime;
				while ( g.CurrentGlobalTime.Weekday() != dayOfWeek )
					g.CurrentGlobalTime += TimeSpan.FromDays( 1 );
				ProgramConfig.Logger.Info( $"Changed global time from {ogTime} to {g.CurrentGlobalTime}" );
			}
		} );
		// Drops relationship entries whose Partner is null.
		Cheats.Add( new Regex( @"^RemoveOldRelationships$" ), ( _, p, _ ) => {
			p?.Relationships.RemoveAll( r => r.Partner == null );
		} );
		// Starts the age-up action through the AI, passing true to StartAutomatically.
		Cheats.Add( new Regex( @"^AgeUp$" ), ( _, p, _ ) => {
			if ( p != null )
				PersonAi.StartAutomatically( p, ActionType.AgeUp, true );
		} );
		// Adds the same number of days to both the current age counter and the lifetime counter.
		// Negative values are accepted by int.TryParse.
		Cheats.Add( new Regex( @"^AgeDays (.*)$" ), ( _, p, m ) => {
			if ( p != null && int.TryParse( m.Groups[1].Value, out var days ) ) {
				p.CurrentAgeDays += days;
				p.DaysLived += days;
			}
		} );
		// ToArray takes a snapshot before people are removed from their maps. Only randomly
		// generated people without a household are affected, and each is prepared for permanent
		// removal before RemoveObject.
		Cheats.Add( new Regex( @"^RemoveRandos$" ), ( g, _, _ ) => {
			foreach ( var p in g.CurrentMaps.Values.SelectMany( m => m.GetPeople() ).ToArray() )
				if ( p.RandomlyGenerated && p.Household == null ) {
					p.PrepareForPermanentRemoval();
					p.Map.RemoveObject( p );
				}
		} );
		// Compares the raw passive priority from each action's AI settings with the person's final
		// passive priority for that action.
		Cheats.Add( new Regex( @"^ActionPriorities$" ), ( _, p, _ ) => {
			if ( p != null ) {
				var prio = CreatePrioritiesTable( t => t.Settings.Ai.PassivePriority( p ), p.GetPassiveActionPriority );
				ProgramConfig.Logger.Info( "Current person's action priorities:\n" + prio );
			}
		} );
		Cheats.Add( new Regex( @"^AverageActionPriorities$" ), ( g, _, _ ) => {
			if ( g.CurrentMaps != null ) {
				var people = g.CurrentMaps.Values.SelectMany( m => m.GetPeople() ).ToArray();
				// Both columns are averaged over every person on all current maps.
				var prio = CreatePrioritiesTable( t => people.Average( t.Settings.Ai.PassivePriority ), t => people.Average( p => p.GetPassiveActionPriority( t ) ) );
				ProgramConfig.Logger.Info( "All people's average action priorities:\n" + prio );
			}
		} );
		Cheats.Add( new Regex( @"^TalkActions$" ), ( _, p, _ ) => {
			if ( p != null ) {
				// Each talk action is evaluated against every other person in the neighborhood,
				// with the selected person as the actor.
				var pr = CreateTalkActionsTable( kv => p.Map.Neighborhood.Values.SelectMany( m => m.GetPeople() ).Where( o => o != p ).Select( o => kv.Item2.EvaluateValues( ActionInfo.FromObjectGeneric( p, o ), o ) ) );
				ProgramConfig.Logger.Info( "Current person's talk action stats:\n" + pr );
			}
		} );
		Cheats.Add( new Regex( @"^AverageTalkActions$" ), ( g, _, _ ) => {
			if ( g.CurrentMaps != null ) {
				var allPeople = g.CurrentMaps.Values.SelectMany( m => m.GetPeople() ).ToArray();
				// Builds every ordered pair of distinct people, so n people give n(n−1) pairs. For
				// example, 10 people give 90 pairs.
				var pairs = allPeople.SelectMany( p => allPeople.Where( o => p != o ).Select( o => ( p, o ) ) ).ToArray();
				var pr = CreateTalkActionsTable( kv => pairs.Select( pp => kv.Item2.EvaluateValues( ActionInfo.FromObjectGeneric( pp.p, pp.o ), pp.o ) ) );
				ProgramConfig.Logger.Info( "All people's average talk action stats:\n" + pr );
			}
		} );
		Cheats.Add( new Regex( @"^LotPriorities$" ), ( _, p, _ ) => {
			if ( p != null ) {
				var people = p.Map.Neighborhood.Values.SelectMany( m => m.GetPeople() ).ToArray();
				// Shows each lot's visit priority for the selected person next to the average over
				// everyone in the neighborhood. Rows are sorted by that average current priority,
				// highest first.
				var prio = CreateTable( p.Map.Neighborhood.Values.SelectMany( m => m.GetLots() ).ToArray(),
				                        l => l.Name, i => i == 0 ? 30 : 20, new object[]{ "Lot", "Type", "Person", "Person Current", "Average", "Average Current" },
				                        l => new object[]{
					                             l.Type.Name,
					                             l.Type.GetVisitPriority( l, p ),
					                             l.Type.GetCurrentVisitPriority( l, p ),
					                             people.Average( o => l.Type.GetVisitPriority( l, o ) ),
					                             people.Average( o => l.Type.GetCurrentVisitPriority( l, o ) ),
				                             },
				                        null,
				                        l => people.Average( o => l.Type.GetCurrentVisitPriority( l, o ) ) );
				ProgramConfig.Logger.Info( "Lot visitation priorities:\n" + prio );
			}
		} );
		// Searches all current maps for the full name without spaces and makes the game follow the
		// first match.
		Cheats.Add( new Regex( @"^Find (\S+)$" ), ( g, _, m ) => {
			var p = g.CurrentMaps?.Values.SelectMany( mp => mp.GetPeople() ).FirstOrDefault( p => p.FullName.Replace( " ", "" ) == m.Groups[1].Value );
			if ( p != null )
				g.FollowPerson( p );
		} );
		Cheats.Add( new Regex( @"^Revive (\S+)$" ), ( g, _, m ) => {
			if ( g.CurrentMap != null && g.CurrentHousehold != null ) {
				// FirstOrDefault on no match returns a default tuple, so person is null and the
				// revive is skipped.
				var (gravestone, person) = g.CurrentMap.GetStoredDeadPeople()
				        .FirstOrDefault( p => p.Item2.FullName.Replace( " ", "" ) == m.Groups[1].Value );
				if ( person != null ) {
					// Order: mark the person alive, send them toward an exit road from where they
					// stand, add them to the map and the household, empty the gravestone, then
					// reload the play-mode tool.
					person.IsDead = false;
					person.GoToExitRoad( person.Position );
					g.CurrentMap.AddObject( person );
					g.CurrentHousehold.Add( person );
					gravestone.DeadPerson = null;
					PlayModeTool.Reload();
				}
			}
		} );
		// The level is optional. A missing or unparsable level becomes 0.
		Cheats.Add( new Regex( @"^AddJob (\S+)(?: (\S+))?$" ), ( _, p, m ) => {
			if ( p != null && JobType.Types.TryGetValue( m.Groups[1].Value, out var t ) ) {
				var level = int.TryParse( m.Groups[2].Value, out var result ) ? result : 0;
				p.AddJob( t, level );
			}
		} );
		Cheats.Add( new Regex( @"^RemoveJob (\S+)$" ), ( _, p, m ) => {
			if ( p != null && JobType.Types.TryGetValue( m.Groups[1].Value, out var t ) )
				p.RemoveJob( t );
		} );
		Cheats.Add( new Regex( @"^AddMemory (\S+)(?: (\S+))?$" ), ( _, p, m ) => {
			if ( p != null && MemoryType.Types.TryGetValue( m.Groups[1].Value, out var t ) ) {
				// The partner is optional. If no one matches, the memory is recorded from the
				// person's own action info.
				Person partner = p.Map.Neighborhood.Values.SelectMany( o => o.GetPeople() ).FirstOrDefault( o => o.FullName.Replace( " ", "" ) == m.Groups[2].Value );
				p.AddMemory<Memory>( t, partner != null ? ActionInfo.FromObjectGeneric( p, partner ) : ActionInfo.FromSelf( p ) );
				ProgramConfig.Logger.Info( $"Added memory {t.Name} with partner {partner?.FullName ?? "none"}" );
			}
		} );
		Cheats.Add( new Regex( @"^RemoveMemory (\S+)$" ), ( _, p, m ) => {
			if ( p != null && MemoryType.Types.TryGetValue( m.Groups[1].Value, out var t ) ) {
				p.RemoveMemory<Memory>( t );
				ProgramConfig.Logger.Info( $"Removed memory {t.Name}" );
			}
		} );
		Cheats.Add( new Regex( @"^Memories$" ), ( _, p, _ ) => {
			// Sorted by time since occurrence, descending, so the oldest memories are listed
			// first. Memories still in UpdatingMemories are marked "updating".
			if ( p != null )
				ProgramConfig.Logger.Info( "Memories for " + p.FullName + ":\n" + string.Join( '\n', p.Memories.Values.SelectMany( m => m ).OrderByDescending( m => m.TimeSinceOccured ).Select( m => {
					var s = $"{m.Type.Name}, {m.TimeSinceOccured} ago";
					if ( p.UpdatingMemories.Contains( m ) )
						s += ", updating";
					return s;
				} ) ) );
		} );
		Cheats.Add( new Regex( @"^RecentActions$" ), ( _, p, _ ) => {
			// Enumerable.Reverse yields the entries newest-last-to-first as a new sequence and
			// leaves the collection itself unchanged.
			if ( p != null )
				ProgramConfig.Logger.Info( "Recent actions for " + p.FullName + ":\n" + string.Join( '\n', Enumerable.Reverse( p.RecentActions ).Select( kv => $"{kv.Item1.Settings.Name}, {kv.Item2.TimeSinceOccured} ago" ) ) );
		} );
		// Both export cheats write the current map under the save's name. They differ only in the
		// boolean passed to MapInfo.
		Cheats.Add( new Regex( @"^ExportDefaultMap$" ), ( g, _, _ ) => {
			if ( g.CurrentMap != null )
				ExportMap( g.CurrentMap, new PerSaveOptions.MapInfo( g.CurrentMap.Info.Name, false ), g.SaveName + ".json" );
		} );
		Cheats.Add( new Regex( @"^ExportCustomMap$" ), ( g, _, _ ) => {
			if ( g.CurrentMap != null )
				ExportMap( g.CurrentMap, new PerSaveOptions.MapInfo( g.CurrentMap.Info.Name, true ), g.SaveName + ".json" );
		} );
		// Exports the selected person's household, passing true and false to ExportHousehold.
		Cheats.Add( new Regex( @"^ExportDefaultHousehold$" ), ( _, p, _ ) => {
			if ( p != null )
				CharacterCreator.ExportHousehold( p.Household, true, false );
		} );
		// The ReExport subfolder is emptied first, so it ends up holding only this run's output.
		// Entries flagged isDefault are skipped, and the rest are re-exported through the current
		// map.
		Cheats.Add( new Regex( @"^ReExportDefaultHouseholds$" ), ( g, _, _ ) => {
			if ( g.CurrentMap != null ) {
				var jSerializer = SaveHandler.CreateSerializer();
				var folder = Household.GetCustomHouseholdsFolder().CreateSubdirectory( "ReExport" );
				foreach ( var fi in folder.GetFiles() )
					fi.Delete();
				foreach ( var (fi, hh, _, isDefault) in Household.GetExportedHouseholds().ToArray() ) {
					if ( isDefault )
						continue;
					var name = Path.GetFileNameWithoutExtension( fi.Name );
					var hhh = Household.Export( g.CurrentMap, true, false, hh.Money, hh.Members, hh.FurnitureStorage, hh.ClothesStorage, hh.Description );
					// A failed write is logged, and the loop goes on to the next household.
					try {
						using var w = File.CreateText( Path.Combine( folder.FullName, name + ".json" ) );
						jSerializer.Serialize( w, hhh );
					} catch ( Exception e ) {
						ProgramConfig.Logger.Error( "Failed to re-export household " + name, e );
					}
					ProgramConfig.Logger.Info( "Re-exported household " + name );
				}
			}
		} );
		// Same flow as for households. A null OtherFloorTiles is replaced with an empty
		// dictionary, and WallLikes plus Walls are passed together as the walls.
		Cheats.Add( new Regex( @"^ReExportDefaultLots$" ), ( g, _, _ ) => {
			if ( g.CurrentMap != null ) {
				var jSerializer = SaveHandler.CreateSerializer();
				var folder = Lot.GetCustomLotsFolder().CreateSubdirectory( "ReExport" );
				foreach ( var fi in folder.GetFiles() )
					fi.Delete();
				foreach ( var (fi, lot, _, isDefault) in Lot.GetExportedLots().ToArray() ) {
					if ( isDefault )
						continue;
					var name = Path.GetFileNameWithoutExtension( fi.Name );
					var l = Lot.Export( g.CurrentMap, lot.Type, lot.Tiles, lot.OtherFloorTiles ?? new Dictionary<int, Tile[,]>(), lot.Area, lot.WallLikes.Concat( lot.Walls ), lot.Furniture, lot.Roofs, lot.Stairs );
					try {
						using var w = File.CreateText( Path.Combine( folder.FullName, name + ".json" ) );
						jSerializer.Serialize( w, l );
					} catch ( Exception e ) {
						ProgramConfig.Logger.Error( "Failed to re-export lot " + name, e );
					}
					ProgramConfig.Logger.Info( "Re-exported lot " + name );
				}
			}
		} );
		// Runs only when no map is loaded, because it loads each static map itself.
		Cheats.Add( new Regex( @"^ReExportDefaultMaps$" ), ( g, _, _ ) => {
			if ( g.CurrentMap != null )
				return;
			var folder = Map.GetCustomMapsFolder().CreateSubdirectory( "ReExport" );
			foreach ( var (fPath, _, _, isDefault) in Map.GetStaticMaps() ) {
				if ( isDefault )
					continue;
				var name = Path.GetFileNameWithoutExtension( fPath );
				var info = new PerSaveOptions.MapInfo( name, false );
				// The full path is passed as fileName. Path.Combine returns a rooted second
				// argument unchanged, so the file lands in ReExport. Passing false keeps
				// StaticVersion as it is.
				ExportMap( Map.LoadStaticMap( info ), info, Path.Combine( folder.FullName, name + ".json" ), false );
				ProgramConfig.Logger.Info( "Re-exported map " + name );
			}
		} );
		// Passes the new width and height to ChangeSize on the current map.
		Cheats.Add( new Regex( @"^ResizeMap (\S*) (\S*)$" ), ( g, _, m ) => {
			if ( g.CurrentMap != null && int.TryParse( m.Groups[1].Value, out var w ) && int.TryParse( m.Groups[2].Value, out var h ) )
				g.CurrentMap.ChangeSize( new Point( w, h ) );
		} );
		// Shifts everything on the map by the given offset, using the whole map as the area.
		Cheats.Add( new Regex( @"^MoveMap (\S*) (\S*)$" ), ( g, _, m ) => {
			if ( g.CurrentMap != null && int.TryParse( m.Groups[1].Value, out var w ) && int.TryParse( m.Groups[2].Value, out var h ) )
				g.CurrentMap.MoveEverything( new Point( w, h ), new Rectangle( Point.Zero, g.CurrentMap.Size ) );
		} );
		// Applies only to people able to get pregnant who are not in labor. The hour count is
		// required and the partner is optional. An unmatched partner is stored as Guid.Empty.
		Cheats.Add( new Regex( @"^Pregnancy (\S+)(?: (\S+))?$" ), ( _, p, m ) => {
			if ( p != null && p.PregnancyAbility == PregnancyAbility.GetPregnant && !p.IsInLabor && int.TryParse( m.Groups[1].Value, out var hours ) ) {
				var partner = p.Map.Neighborhood.Values.SelectMany( o => o.GetPeople() ).FirstOrDefault( o => o.FullName.Replace( " ", "" ) == m.Groups[2].Value );
				p.SetPregnancyStatus( hours, partner?.Id ?? Guid.Empty );
				ProgramConfig.Logger.Info( $"{p.FullName} is now pregnant for {hours} hours with pregnancy partner {p.PregnancyPartner}" );
			}
		} );

		// Times use the 00.0000 format, so 3.5 ms shows as 03.5000.
		DebugLines.Add( ( g, _ ) => $"<b>FPS:</b> {g.FramesPerSecond} ({g.LastUpdateTime.TotalMilliseconds:00.0000}ms Update, {g.LastDrawTime.TotalMilliseconds:00.0000}ms Draw)" );
		// The empty buffer count is total buffers minus filled buffers.
		DebugLines.Add( ( g, _ ) => $"<b>Static Batch:</b> {g.StaticOutsideBatch.Vertices} Verts, {g.StaticOutsideBatch.FilledBuffers} Filled, {g.StaticOutsideBatch.Buffers - g.StaticOutsideBatch.FilledBuffers} Empty, {g.StaticOutsideBatch.Textures} Tex" );
		// Map's static Drawn* counters are frame-wide totals. The "Inside" counts come from the
		// current map and fall back to 0 when no map is loaded.
		DebugLines.Add( ( g, _ ) => $"<b>Draw Data:</b> {Map.DrawnObjects} Objects ({g.CurrentMap?.DrawnInsideObjects.Count ?? 0} Inside), {Map.DrawnWalls} Walls ({g.CurrentMap?.DrawnInsideWalls.Count ?? 0} Inside), {Map.DrawnLights} Lights ({g.CurrentMap?.DrawnInsideLights.Count ?? 0} Inside), {Map.DrawnTiles} Tiles, {Map.DrawnRooms} Rooms, {Particle.Particles.Count} Particles ({g.CurrentMap?.DrawnInsideParticles.Count ?? 0} Inside)" );
		DebugLines.Add( ( g, _ ) => $"<b>Raw Draw Data:</b> {g.GraphicsMetrics.DrawCount} Draws, {g.GraphicsMetrics.SpriteCount} Sprites, {g.GraphicsMetrics.TextureCount} Tex" );
		DebugLines.Add( ( g, _ ) => $"<b>Visible Sections:</b> {g.CurrentMap?.VisibleSections.Count ?? 0} (Ext {g.CurrentMap?.VisibleSectionsExtended.Count ?? 0})" );
		DebugLines.Add( ( g, _ ) => $"<b>Dirty Sections:</b> {g.CurrentMap?.DirtyGroundTilesForDrawing.Count ?? 0} Tiles, {g.CurrentMap?.DirtyGroundObjectsForDrawing.Count ?? 0} Objects" );
		DebugLines.Add( ( g, _ ) => $"<b>Camera:</b> {Options.Instance.CameraRotation}, Scale {g.Camera.Scale} ({g.Camera.ActualScale}), Floor {Options.Instance.CurrentFloor}" );
		// Song position and duration are formatted as minutes:seconds. The colon is escaped inside
		// the custom format.
		DebugLines.Add( ( g, _ ) => $"<b>Audio:</b> Listener {g.Listener.Position.FloorCopy()}, {g.SoundEffectInstanceHandler.Count()} Sounds, {(MediaPlayer.Queue.ActiveSong != null ? $"{MediaPlayer.Queue.ActiveSong.Name} ({MediaPlayer.Queue.ActiveSong.Position:m\\:ss} of {MediaPlayer.Queue.ActiveSong.Duration:m\\:ss})" : "No Song")}" );
		DebugLines.Add( ( g, _ ) => "<b>Uis:</b> " + string.Join( ", ", g.UiSystem.GetRootElements().Select( r => r.Name ) ) );
		DebugLines.Add( ( g, _ ) => $"<b>Selection:</b> {g.UiSystem.Controls.SelectedElement?.GetType().Name ?? "None"} ({g.UiSystem.Controls.MousedElement?.GetType().Name ?? "None"} Hovered)" );
		DebugLines.Add( ( _, _ ) => $"<b>History:</b> {UndoRedoStack.Undoables.Count} Undoable, {UndoRedoStack.Redoables.Count} Redoable" );
		DebugLines.Add( ( g, _ ) => {
			// The camera turns the cursor into a world position. That position is converted again
			// for the current floor, and both results are shown.
			var pos = g.Camera.ToWorldPos( g.CursorPosition );
			return $"<b>Mouse:</b> {pos.ToWorldPos( Options.Instance.CurrentFloor ).ToPoint()} ({pos.ToPoint()})";
		} );
		DebugLines.Add( ( g, _ ) => {
			// With no maps loaded, this line stays empty.
			if ( g.CurrentMaps == null )
				return string.Empty;
			return "<b>Total People:</b>\n " + string.Join( "\n ", g.CurrentMaps.Values.Select( m => $"{m.Info.Name}: {m.GetPeople().Count()} ({m.GetRegularVisitors().Count()} Visitors)" ) );
		} );
		DebugLines.Add( ( g, _ ) => {
			if ( g.CurrentMaps == null )
				return string.Empty;
			// A person counts as in town when none of their current actions is an OutOfTownAction.
			// Someone with no actions at all also counts, because All is true on an empty set.
			return "<b>People in Town:</b>\n " + string.Join( "\n ", g.CurrentMaps.Values.Select(
				                                                         m => $"{m.Info.Name}: {m.GetPeople().Count( p => p.CurrentActions.All( a => a is not OutOfTownAction ) )} ({m.GetRegularVisitors().Count( p => p.CurrentActions.All( c => c is not OutOfTownAction ) )} Visitors)" ) );
		} );
		DebugLines.Add( ( g, _ ) => {
			if ( g.CurrentMaps == null )
				return string.Empty;
			return "<b>Updating Objects:</b>\n " + string.Join( "\n ", g.CurrentMaps.Values.Select( m => {
				// The map's AccessLock is held while reading its updating collections. Active maps
				// are shown in bold.
				lock ( m.AccessLock ) {
					var name = m.Info.Name;
					if ( m.IsActive )
						name = "<b>" + name + "</b>";
					return $"{name}: {m.UpdatingObjects[IUpdatingObject.UpdateMode.AlwaysMajor].Count} Always Major, {m.UpdatingObjects[IUpdatingObject.UpdateMode.MajorIfActive].Count} Major, {m.UpdatingObjects[IUpdatingObject.UpdateMode.Minor].Count} Minor, {m.UpdatingObjectsToMove.Count} to Move, {m.StaggeredUpdates.Sum( s => s.Item4.Count )} Staggered";
				}
			} ) );
		} );
		DebugLines.Add( ( _, _ ) => {
			var obj = Tool.SelectedObject;
			if ( obj != null ) {
				var sig = new StringBuilder( "<b>Selected Object:</b>\n" );
				sig.AppendLine( $" Id: {obj.Id}" );
				sig.AppendLine( $" Pos: {obj.Position}, Floor {obj.Floor}" );
				if ( obj is Furniture furn ) {
					sig.AppendLine( $" Rotation: {furn.Rotation} ({furn.VisualRotation} Visual)" );
					if ( furn.IsStatic )
						sig.AppendLine( " Static" );
				} else if ( obj is Person p ) {
					// The person's current actions are bold among all their actions.
					sig.AppendLine( $" Actions: {string.Join( ", ", p.AllActions.Select( f => p.CurrentActions.Contains( f ) ? "<b>" + f.Type.Settings.Name + "</b>" : f.Type.Settings.Name ) )}" );
					if ( p.OccupiedFurniture.Any() )
						sig.AppendLine( " Occupied: " + string.Join( ", ", p.OccupiedFurniture.Select( kv => {
							// Each occupied spot is shown as furniture@index, where the index is
							// the spot's position in the type's ActionSpots (-1 if absent). The
							// visually occupied spot is bold.
							var val = $"{kv.Item1.DisplayName}@{Array.IndexOf( kv.Item1.Type.Settings.ActionSpots, kv.Item2 )}";
							if ( p.VisuallyOccupiedSpot == kv )
								val = "<b>" + val + "</b>";
							return val;
						} ) ) );
					sig.AppendLine( $" Randomly Generated: {p.RandomlyGenerated}" );
					if ( p.IdHistory.Count > 0 )
						sig.AppendLine( $" Id History: {string.Join( ", ", p.IdHistory )}" );
				}

				// TrimEnd removes the newline left by the last AppendLine.
				return sig.ToString().TrimEnd();
			}

			return string.Empty;
		} );
		DebugLines.Add( ( g, _ ) => {
			var wall = Tool.SelectedWall;
			if ( wall != null ) {
				var sig = new StringBuilder( "<b>Selected Wall:</b>\n" );
				sig.AppendLine( $" Pos: {string.Join( ", ", wall.Positions )}" );
				var vert = WallLike.IsVertical( wall.Positions[0], wall.Positions[1] );
				sig.AppendLine( $" Vertical: {vert} (Cam {WallLike.IsVerticalForCamera( vert )})" );
				// A null lot makes the ?. chain yield null, so the front-door line is simply
				// skipped.
				if ( wall == g.CurrentMap.GetLot( wall.Positions[0] )?.GetFrontDoor().Item1 )
					sig.AppendLine( " Front Door" );
				if ( wall.IsStatic )
					sig.AppendLine( " Static" );
				return sig.ToString().TrimEnd();
			}

			return string.Empty;
		} );
	}

	/// <summary>
	/// Returns true as soon as a pattern matches, even if the cheat then does nothing, for example
	/// because an argument failed to parse. Exceptions thrown by the cheat are not caught here.
	/// </summary>
	public static bool TryCheat( string text ) {
		foreach ( var (regex, action) in Cheats ) {
			var m = regex.Match( text );
			if ( m.Success ) {
				action( GameImpl.Instance, Tool.PlayModeTool.SelectedPerson, m );
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Creates the overlay once. Entries added to DebugLines after this call get no paragraph.
	/// </summary>
	internal static void InitUi() {
		var game = GameImpl.Instance;
		// Draws a 75% opaque black background over the panel's area. The panel ignores the mouse
		// and starts hidden.
		var cheatMenu = new Group( Anchor.TopLeft, new Vector2( 120 ) ) {
			OnDrawn = ( e, _, batch, _ ) => batch.Draw( batch.GetBlankTexture(), e.DisplayArea, Color.Black * 0.75f ),
			CanBeMoused = false,
			IsHidden = true
		};
		var box = cheatMenu.AddChild( new TextField( Anchor.TopLeft, new Vector2( 1, 10 ) ) { TextColor = Color.Black } );
		game.UiSystem.Add( "Cheats", cheatMenu ).Priority = 10000;
		cheatMenu.OnUpdated = ( _, time ) => {
			var person = Tool.PlayModeTool.SelectedPerson;
			// The keybind toggles the panel. Outside auto-navigation mode, showing the panel
			// selects the text box and hiding it clears the selection.
			if ( Options.Instance.CheatsKeybind.IsPressed( MlemGame.Input ) ) {
				cheatMenu.IsHidden = !cheatMenu.IsHidden;
				if ( !cheatMenu.Controls.IsAutoNavMode )
					cheatMenu.Root.SelectElement( !cheatMenu.IsHidden ? box : null );
			}
			if ( box.IsSelected ) {
				// Enter runs the command, appends it unless it repeats the last entry, points the
				// index past the end and clears the box. With history [A, B], submitting B again
				// leaves the history unchanged and sets the index to 2.
				if ( MlemGame.Input.IsPressed( ( GenericInput )Keys.Enter ) ) {
					TryCheat( box.Text );
					if ( PreviousCheats.Count <= 0 || PreviousCheats[^1] != box.Text )
						PreviousCheats.Add( box.Text );
					previousCheatIndex = PreviousCheats.Count;
					box.SetText( string.Empty );
				} else if ( MlemGame.Input.IsPressed( ( GenericInput )Keys.Up ) && previousCheatIndex > 0 ) {
					previousCheatIndex--;
					box.SetText( PreviousCheats[previousCheatIndex] );
				} else if ( MlemGame.Input.IsPressed( ( GenericInput )Keys.Down ) && previousCheatIndex < PreviousCheats.Count ) {
					previousCheatIndex++;
					box.SetText( previousCheatIndex < PreviousCheats.Count ? PreviousCheats[previousCheatIndex] : string.Empty );
				}
			}
			// Only one key is handled per frame, because of the else-if chain. Up and Down also
			// move through history in the same frame when the text box is selected.
			if ( EditCurrentActionSpot ) {
				if ( person?.VisuallyOccupiedSpot.Item2 != null ) {
					var (move, y) = ( Vector2.Zero, 0f );
					if ( MlemGame.Input.IsPressed( ( GenericInput )Keys.Right ) )
						move = new Vector2( 1, 0 );
					else if ( MlemGame.Input.IsPressed( ( GenericInput )Keys.Left ) )
						move = new Vector2( -1, 0 );
					else if ( MlemGame.Input.IsPressed( ( GenericInput )Keys.Down ) )
						move = new Vector2( 0, 1 );
					else if ( MlemGame.Input.IsPressed( ( GenericInput )Keys.Up ) )
						move = new Vector2( 0, -1 );
					else if ( MlemGame.Input.IsPressed( ( GenericInput )Keys.PageUp ) )
						y = -1;
					else if ( MlemGame.Input.IsPressed( ( GenericInput )Keys.PageDown ) )
						y = 1;
					// Arrow keys move Offset by 1/16 per press, or VisualOffset when Control is
					// held. Page Up and Page Down change YOffset by −1/16 and +1/16.
					if ( move != Vector2.Zero ) {
						if ( MlemGame.Input.IsModifierKeyDown( ModifierKey.Control ) ) {
							person.VisuallyOccupiedSpot.Item2.VisualOffset += move / 16;
							ProgramConfig.Logger.Info( $"Moved visual offset to {person.VisuallyOccupiedSpot.Item2.VisualOffset}" );
						} else {
							person.VisuallyOccupiedSpot.Item2.Offset += move / 16;
							ProgramConfig.Logger.Info( $"Moved offset to {person.VisuallyOccupiedSpot.Item2.Offset}" );
						}
					}
					if ( y != 0 ) {
						person.VisuallyOccupiedSpot.Item2.YOffset += y / 16;
						ProgramConfig.Logger.Info( $"Moved y offset to {person.VisuallyOccupiedSpot.Item2.YOffset}" );
					}
				}
			}
			// Detects a minute rollover by comparing the minute component before and after this
			// frame's elapsed time. From 1:59.98 to 2:00.01 the minutes differ, so all four stats
			// tables are logged once per game minute.
			if ( PeriodicStats )
				if ( time.TotalGameTime.Minutes != ( time.TotalGameTime - time.ElapsedGameTime ).Minutes ) {
					TryCheat( "ActionStats" );
					TryCheat( "SkillStats" );
					TryCheat( "NeedStats" );
					TryCheat( "HouseholdStats" );
				}
		};
		// Added after the text box, so the debug lines sit below it. Each paragraph's text is
		// computed only while the panel is shown; when hidden, it returns an empty string.
		var debug = cheatMenu.AddChild( new Group( Anchor.AutoLeft, new Vector2( 1 ) ) { CanBeMoused = false } );
		foreach ( var line in DebugLines )
			debug.AddChild( new Paragraph( Anchor.AutoLeft, 1, p => !cheatMenu.IsHidden ? line( game, p ) : string.Empty ) {
				TextScale = 0.05f,
				TextColor = Color.White
			} );
	}

	/// <summary>
	/// Column widths are 50 for the action name, 25 for the needs column and 10 for the others. The
	/// totals row sums the original and final priorities. Rows are sorted by original priority,
	/// highest first.
	/// </summary>
	private static string CreatePrioritiesTable( Func<ActionType, float> originalPriority, Func<ActionType, float> finalPriority )
		=> CreateTable( ActionType.Types.Values.ToArray(), t => t.Settings.Name, i => i == 0 ? 50 : i == 3 ? 25 : 10, new object[]{ "Actions", "Original", "Final", "Needs", "Random" },
		                t => new object[]{ originalPriority( t ), finalPriority( t ), string.Join( ", ", t.Settings.Ai.SolvedNeeds?.Select( n => n.Name ) ?? Array.Empty<string>() ), t.Settings.Ai.CanDoRandomly, },
		                t => new object[]{ t.Sum( originalPriority ), t.Sum( finalPriority ), string.Empty, string.Empty },
		                t => originalPriority( t ) );

	/// <summary>
	/// When Item5 exceeds 0.5, the total is −Item4 − Item3; otherwise it is Item2 + Item1.
	/// Friendship uses −Item4 or Item2, and romance uses −Item3 or Item1. The int cast truncates
	/// toward zero, so −2.7 becomes −2. The ordering function calls valuesFunction again, so the
	/// values are evaluated twice per action.
	/// </summary>
	private static string CreateTalkActionsTable( Func<(ActionType, TalkAction.TalkSettings), IEnumerable<(float, float, float, float, float)>> valuesFunction )
		=> CreateTable( ActionType.Types.Values.Select( t => ( t, TalkAction.GetSettings( t ) ) ).Where( s => s.Item2 != null ).ToList(), kv => kv.t.Settings.Name, i => i == 0 ? 50 : 15,
		                new object[]{ "Actions", "Avg. Total", "Avg. Friendship", "Avg. Romance" }, kv => {
			                var values = valuesFunction( kv ).ToArray();
			                return new object[]{ ( int )values.Average( v => v.Item5 > 0.5f ? -v.Item4 - v.Item3 : v.Item2 + v.Item1 ), ( int )values.Average( v => v.Item5 > 0.5f ? -v.Item4 : v.Item2 ), ( int )values.Average( v => v.Item5 > 0.5f ? -v.Item3 : v.Item1 ), };
		                }, null, kv => valuesFunction( kv ).Average( v => v.Item5 > 0.5f ? -v.Item4 - v.Item3 : v.Item2 + v.Item1 ) );

	/// <summary>
	/// Rows are the living people plus the stored dead people of each map. Each label gets one
	/// note: (Dead) first, then the employment lot type, then (Visitor). The name column is 30
	/// wide.
	/// </summary>
	private static string CreatePeopleTable( IEnumerable<Map> maps, int otherColumnsWidth, IEnumerable<object> otherColumnNames, Func<Person, IEnumerable<object>> valueFunction, Func<ICollection<Person>, IEnumerable<object>> totalFunction = null, Func<Person, object> orderFunction = null )
		=> CreateTable( maps.SelectMany( m => m.GetPeople().Concat( m.GetStoredDeadPeople().Select( s => s.Item2 ) ) ).ToArray(), p => {
			var str = p.FullName;
			if ( p.IsDead )
				str += " (Dead)";
			else if ( p.LotEmployment != null )
				str += " (" + p.LotEmployment.Type.Name + ")";
			else if ( p.IsRegularVisitor )
				str += " (Visitor)";
			return str;
		}, i => i == 0 ? 30 : otherColumnsWidth, otherColumnNames.Prepend( "People" ).ToArray(), valueFunction, totalFunction, orderFunction );

	/// <summary>
	/// Builds a composite format string such as "| {0,-30} | {1,-10} |". Negative alignment
	/// left-justifies, and longer values are not cut off, so they push the border out.
	/// </summary>
	private static string CreateTable<T>( ICollection<T> rows, Func<T, object> rowNames, Func<int, int> columnWidths, object[] columnNames, Func<T, IEnumerable<object>> valueFunction, Func<ICollection<T>, IEnumerable<object>> totalFunction = null, Func<T, object> orderFunction = null ) {
		var sep = "-";
		var form = "|";
		for ( var i = 0; i < columnNames.Length; i++ ) {
			// Each column adds its width plus 3 dashes, covering the leading space, trailing space
			// and bar. With widths 30 and 10, both the separator and each row are 47 characters.
			sep += new string( '-', columnWidths( i ) + 3 );
			form += $" {{{i},-{columnWidths( i )}}} |";
		}

		form += "\n";
		// The header block (separator, column names, separator) is reused before the totals row.
		var head = $"{sep}\n{string.Format( form, columnNames )}{sep}\n";
		var b = new StringBuilder();
		b.Append( head );
		foreach ( var r in orderFunction != null ? rows.OrderByDescending( orderFunction ) : rows.AsEnumerable() )
			b.AppendFormat( form, valueFunction( r ).Prepend( rowNames( r ) ).ToArray() );
		if ( totalFunction != null ) {
			b.Append( head );
			// The totals row is labelled with the row count, for example "Total (12)".
			b.AppendFormat( form, totalFunction( rows ).Prepend( $"Total ({rows.Count})" ).ToArray() );
		}
		b.Append( sep );
		return b.ToString();
	}

	private static void ExportMap( Map map, PerSaveOptions.MapInfo info, string fileName, bool increaseVersion = true ) {
		// fileName is combined with the custom maps folder. A rooted fileName replaces that folder
		// entirely.
		var file = new FileInfo( Path.Combine( Map.GetCustomMapsFolder().FullName, fileName ) );
		ProgramConfig.Logger.Info( $"Exporting map to {file}" );
		// The work is done on a JSON copy, so validating and making the map static do not touch
		// the live map.
		var pureCopy = map.JsonCopy();
		// Validates the copy as the only map in its set. The two callback arguments are empty and
		// ignore whatever they receive.
		pureCopy.ValidateEarly( info, new Dictionary<string, Map>{ { info.Name, pureCopy } }, _ => { }, _ => { } );
		pureCopy.Validate( false, _ => { }, _ => { } );
		// Made static only after both validation passes. StaticVersion is incremented unless
		// increaseVersion is false.
		pureCopy.MakeStatic();
		if ( increaseVersion )
			pureCopy.StaticVersion++;
		var jSerializer = SaveHandler.CreateSerializer();
		try {
			using var w = file.CreateText();
			jSerializer.Serialize( w, pureCopy );
		} catch ( Exception e ) {
			ProgramConfig.Logger.Error( "Failed to export map", e );
		}
		// Logged whether or not serialization succeeded.
		ProgramConfig.Logger.Info( "Done exporting" );
	}
}
