/*
 * Picks background music for the current game mode and switches it with volume coroutines. Songs
 * are registered per occasion; UpdateSongState works out the occasion from the game mode and tool,
 * then starts, replaces or fades out playback. Replacing fades the current song out before the new
 * one plays. A short history of recent songs lowers their chance of being chosen again. FadeOut
 * cancels any running duck so that only one routine changes MediaPlayer.Volume at a time.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;
using MLEM.Extensions;
using MLEM.Startup;
using TinyLife.Tools;

namespace TinyLife {
	public static class Music {
		public enum Occasion {
			None,
			MainMenu,
			SelectHousehold,
			InGame,
			BuildMode,
			CharacterCreation
		}

		/// <summary>
		/// One song can appear in several occasion lists.
		/// </summary>
		private static readonly Dictionary<Occasion, List<Song>> Songs = new();
		private static readonly List<Song> History = new();
		private static readonly Random Random = new();

		static Music() {
			Register(MlemGame.LoadContent<Song>("Music/BungalowBossa"), Occasion.CharacterCreation, Occasion.InGame);
			Register(MlemGame.LoadContent<Song>("Music/GrandGestures"), Occasion.BuildMode, Occasion.InGame);
			Register(MlemGame.LoadContent<Song>("Music/KeepItSimple"), Occasion.CharacterCreation, Occasion.InGame);
			Register(MlemGame.LoadContent<Song>("Music/Autumnalis"), Occasion.BuildMode, Occasion.InGame);
			Register(MlemGame.LoadContent<Song>("Music/DoubleDownsizing"), Occasion.BuildMode, Occasion.InGame);
			Register(MlemGame.LoadContent<Song>("Music/HousePoor"), Occasion.BuildMode, Occasion.InGame);
			Register(MlemGame.LoadContent<Song>("Music/Leasline"), Occasion.CharacterCreation, Occasion.InGame);
			Register(MlemGame.LoadContent<Song>("Music/MorningsWithoutCoffee"), Occasion.SelectHousehold, Occasion.InGame);
			Register(MlemGame.LoadContent<Song>("Music/Solastalgia"), Occasion.SelectHousehold, Occasion.InGame);
			Register(MlemGame.LoadContent<Song>("Music/Mitis"), Occasion.CharacterCreation, Occasion.InGame);
			Register(MlemGame.LoadContent<Song>("Music/KeepOnKeepingOn"), Occasion.MainMenu);
		}

		public static void Register(Song song, params Occasion[] occasions) {
			if (occasions.Length == 0)
				throw new ArgumentException(null, nameof(occasions));
			foreach (var occ in occasions) {
				if (!Songs.TryGetValue(occ, out var list)) {
					list = new List<Song>();
					Songs.Add(occ, list);
				}

				list.Add(song);
			}
		}

		private static Coroutine.ActiveCoroutine currentFade,
			currentDuck;

		/// <summary>
		/// Volume drops by 3% of the music option per update until it reaches duckVolume times that
		/// option, holds for the given time, then rises by 2% per update back to the option level.
		/// With option 0.5 and duckVolume 0.4 it falls to 0.2 in steps of 0.015. A new duck cancels
		/// the old one and starts from the current volume.
		/// </summary>
		public static void Duck(TimeSpan time, float duckVolume) {
			currentDuck?.Cancel();
			currentDuck = Coroutine.CoroutineHandler.Start(DuckRoutine());

			IEnumerable<Coroutine.Wait> DuckRoutine() {
				var optVolume = Options.Instance.MusicVolume;
				while (MediaPlayer.Volume > duckVolume * optVolume) {
					MediaPlayer.Volume -= 0.03f * optVolume;
					yield return new Coroutine.Wait(CoroutineEvents.Update);
				}

				yield return new Coroutine.Wait(time);

				while (MediaPlayer.Volume < optVolume) {
					MediaPlayer.Volume += 0.02f * optVolume;
					yield return new Coroutine.Wait(CoroutineEvents.Update);
				}

				currentDuck = null;
			}
		}

		internal static void UpdateSongState() {
			var occasion = GetOccasion();

			// Silence applies for occasion None, or InGame with in-game music turned off; an
			// active fade is not restarted.
			if (occasion == Occasion.None || (occasion == Occasion.InGame && !Options.Instance.InGameMusic)) {
				if (MediaPlayer.State != MediaState.Stopped && (currentFade == null || currentFade.IsFinished))
					FadeOut();
			} else if (MediaPlayer.State == MediaState.Stopped) {
				var song = GetRandomSong(occasion);
				if (song != null)
					PlaySong(song);
			} else if (occasion != lastOccasion)
				FadeOut(GetRandomSong(occasion));

			// Saved so the next call can detect a change of occasion.
			lastOccasion = occasion;
		}

		private static Occasion lastOccasion;

		private static Occasion GetOccasion()
			=> GameImpl.Instance.Mode switch {
				GameImpl.GameMode.MainMenu => Occasion.MainMenu,
				GameImpl.GameMode.SelectHousehold => Occasion.SelectHousehold,
				GameImpl.GameMode.CharacterCreation => Occasion.CharacterCreation,
				GameImpl.GameMode.InGameHousehold =>
					GameImpl.Instance.CurrentTool is PlayModeTool
						? Occasion.InGame
						: Occasion.BuildMode,
				GameImpl.GameMode.BuildOnly => Occasion.BuildMode,
				_ => Occasion.None
			};

		/// <summary>
		/// Starting a new fade cancels any running one, so it continues down from the current
		/// volume.
		/// </summary>
		private static void FadeOut(Song nextSong = null) {
			currentDuck?.Cancel();
			currentDuck = null;
			currentFade?.Cancel();
			currentFade = Coroutine.CoroutineHandler.Start(FadeOutRoutine());

			IEnumerable<Coroutine.Wait> FadeOutRoutine() {
				var optVolume = Options.Instance.MusicVolume;
				while (MediaPlayer.Volume > 0) {
					MediaPlayer.Volume -= 0.02f * optVolume;
					yield return new Coroutine.Wait(CoroutineEvents.Update);
				}

				MediaPlayer.Stop();
				// Volume goes back to the option level after stopping, so the next song starts at
				// full volume.
				MediaPlayer.Volume = optVolume;

				if (nextSong != null)
					PlaySong(nextSong);

				currentFade = null;
			}
		}

		private static Song GetRandomSong(Occasion occasion)
			=> !Songs.TryGetValue(occasion, out var list)
				? null
				: Random.GetRandomWeightedEntry(list, s => 110 - History.Count(e => e == s) * 10);

		private static void PlaySong(Song song) {
			MediaPlayer.Play(song);
			History.Add(song);
			// Trims the oldest entries so that only the last 10 plays affect the weights.
			while (History.Count > 10)
				History.RemoveAt(0);
		}
	}
}
