/*
 * Plays ambient loops whose volume follows how forested the camera's surroundings are and the time
 * of day. The static constructor builds a day and a night forest soundscape, each loading its
 * numbered clips through LoadSounds. Update is called with the map and camera. It eases the
 * intensity toward a target scaled by the zoom level, stops the sound when the intensity is close
 * to zero, and otherwise keeps one random clip playing at a volume set by intensity and options.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MLEM.Extensions;
using MLEM.Misc;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Cameras;
using MLEM.Startup;
using TinyLife.Objects;
using TinyLife.Utilities;

namespace TinyLife.World
{
    /// <summary>
    /// Handles soundscapes which play in specific cases - e.g. night sounds when outside and in the forest
    /// </summary>
    public class Soundscape
    {
        public static readonly List<Soundscape> Soundscapes = new();
        private static readonly Random Random = new();

        private readonly SoundEffect[] sounds;
        private readonly IntensityDelegate intensityFunction;

        private SoundEffectInstance playingSound;
        private float intensity = 0;

        static Soundscape()
        {
            // The day and night functions add up to the forestedness, so one fades out as the
            // other fades in.
            Soundscapes.Add(new Soundscape((map, pos) => GetForestedness(map, pos) * GetDaytimePercentage(map), LoadSounds("Sounds/Soundscapes/ForestDay")));
            Soundscapes.Add(new Soundscape((map, pos) => GetForestedness(map, pos) * (1f - GetDaytimePercentage(map)), LoadSounds("Sounds/Soundscapes/ForestNight")));
        }

        public Soundscape(IntensityDelegate intensityFunction, params SoundEffect[] sounds)
        {
            this.sounds = sounds;
            this.intensityFunction = intensityFunction;
        }

        public virtual void Update(Map map, Camera camera)
        {
            var pos = camera.LookingPosition.ToWorldPos();
            // Zoom scales the target; at half of the maximum scale a fully forested spot reaches
            // only 0.5.
            var targetIntensity = this.intensityFunction(map, pos) * (camera.Scale / camera.MaxScale);
            // Moves 2% of the remaining distance per call, so from silence toward 1 the first call
            // yields 0.02.
            this.intensity = MathHelper.Lerp(this.intensity, MathHelper.Clamp(targetIntensity, 0, 1), 0.02f);
            // Near-silent sounds are stopped and dropped instead of playing at almost no volume.
            if (this.intensity.Equals(0, 0.001f))
            {
                this.playingSound?.Stop();
                this.playingSound = null;
                return;
            }

            // When a clip finishes, another random one is started, so clips follow one another.
            if (this.playingSound == null || this.playingSound.State == SoundState.Stopped)
                this.playingSound = GameImpl.Instance.SoundEffectInstanceHandler.Add(Soundscape.Random.GetRandomEntry(this.sounds));

            this.playingSound.Volume = this.intensity * Options.Instance.SoundscapeVolume;
        }

        /// <summary>
        /// Gets the percentage through the day of the map's time, between 0 and 1
        /// </summary>
        public static float GetDaytimePercentage(Map map)
        {
            // Full daylight from 8 to 18, darkness from 21 to 5, and linear ramps in between; 19.5
            // and 6.5 both give 0.5.
            var time = map.Time.TotalHours % 24;
            if (time is >= 21 or <= 5)
                return 0f;
            if (time >= 8 && time <= 18)
                return 1f;
            if (time >= 18)
                return (float)(21 - time) / 3;
            if (time > 5)
                return (float)(time - 5) / 3;
            throw new ArgumentOutOfRangeException(null, "Map's time out of range");
        }

        /// <summary>
        /// Checks and returns how forested the position is. Generates a number by multiplying the tree count in a 15-tile radius by 0.025
        /// </summary>
        public static float GetForestedness(Map map, Vector2 cameraWorldPos)
        {
            var treeCount = 0;
            // A 30 by 30 square around the camera narrows the object query, and the distance check
            // below keeps only trees within the 15-tile circle.
            var area = new RectangleF(cameraWorldPos, Vector2.Zero);
            area.Inflate(15, 15);

            foreach (var furn in map.GetObjects<Furniture>(area))
            {
                if (!furn.Type.HasCategory(ObjectCategory.Tree))
                    continue;
                if (Vector2.DistanceSquared(furn.Position, cameraWorldPos) > 15 * 15)
                    continue;
                treeCount++;
            }

            // Twenty trees give 0.5; forty or more reach 1 or above, and Update clamps the target
            // to 1.
            return treeCount / 40f;
        }

        #region Utility
        private static SoundEffect[] LoadSounds(string prefix)
        {
            var sounds = new List<SoundEffect>();
            while (true)
            {
                try
                {
                    // Tries the prefix followed by 1, 2, 3 and so on; the first load that throws
                    // ends the list, so numbering must have no gaps.
                    sounds.Add(MlemGame.LoadContent<SoundEffect>($"{prefix}{sounds.Count + 1}"));
                }
                catch
                {
                    break;
                }
            }

            ProgramConfig.Logger.Trace($"Found {sounds.Count} sounds for soundscape {prefix}");

            return sounds.ToArray();
        }
        #endregion

        /// <summary>
        /// Returns the target intensity for a camera position; Update clamps it to 0..1 after the
        /// zoom scaling.
        /// </summary>
        public delegate float IntensityDelegate(Map map, Vector2 cameraWorldPos);
    }
}
