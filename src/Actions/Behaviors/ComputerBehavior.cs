/*
 * Adds a computer screen and typing sound to desk work. Initialize turns on the action's screen
 * object with the given content. Each update plays a looping typing sound at the screen while the
 * base behavior reports working, and stops it otherwise. OnCompleted stops the sound and, if the
 * action got under way, turns the screen off. The playingSound field carries the running sound
 * from one update to the next.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using TinyLife.Objects;

namespace TinyLife.Actions.Behaviors
{
    public class ComputerBehavior : WorkAtDeskObjectBehavior
    {
        private readonly string screenContent;

        private SoundEffectInstance playingSound;

        public ComputerBehavior(Action action, string screenContent)
            : base(action)
        {
            this.screenContent = screenContent;
        }

        public ComputerBehavior(Action action, string screenContent, TimeSpan workTime, TimeSpan breakTime)
            : base(action, workTime, breakTime)
        {
            this.screenContent = screenContent;
        }

        public override void Initialize()
        {
            this.Action.Info.GetActionObject<ScreenObject>()?.TurnOn(this.screenContent);
        }

        public override void Update(GameTime time, TimeSpan passedInGame, float speedMultiplier)
        {
            // The base update runs first, so IsWorking reflects the current work or break state
            // before the sound is chosen.
            base.Update(time, passedInGame, speedMultiplier);

            var screen = this.Action.Info.GetActionObject<ScreenObject>();
            if (screen != null)
            {
                if (this.IsWorking)
                {
                    // A new loop starts only when none is playing; otherwise every tick would
                    // start another looping instance on top of the last.
                    if (this.playingSound == null)
                        this.playingSound = this.Action.Person.Map.PlaySound("Sounds/Typing", screen.Position, screen.Floor, volume: 1, pitch: 0, loop: true);
                }
                else
                {
                    this.playingSound?.Stop();
                    this.playingSound = null;
                }
            }
        }

        public override void OnCompleted(CompletionType completion)
        {
            this.playingSound?.Stop();

            // The screen is turned off only when the action reports FullyInProgress, so an action
            // that ends before getting under way leaves the screen as it was.
            if (this.Action.FullyInProgress)
                this.Action.Info.GetActionObject<ScreenObject>()?.TurnOff();
        }
    }
}
