/*
 * Plays an uncancellable five-minute ceremony, then moves the person to the next age group. During
 * the ceremony the person spins and sparkles. A person in the current household gets a pausing
 * popup where personalities must be filled before closing. Anyone else has personalities filled at
 * random.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Extensions;
using MLEM.Misc;
using MLEM.Ui;
using MLEM.Ui.Elements;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.Uis;
using TinyLife.Utilities;

namespace TinyLife.Actions;

internal class AgeUpAction(ActionType type, ActionInfo info) : Action(type, info)
{
    public override void Initialize() {
        this.Person.OccupyActionSpot();
        this.Person.FocusCameraOnEvent();
    }

    public override void Update(GameTime time, TimeSpan passedInGame, float speedMultiplier) {
        base.Update(time, passedInGame, speedMultiplier);
        // Turns to the next direction every 10 seconds. For example, 25 seconds in gives 25 / 10 =
        // 2, so entry 2 modulo the array length is used.
        this.Person.Rotation = MapObject.PersonRotationOrder[(int) (this.InProgressTime.TotalSeconds / 10) % MapObject.PersonRotationOrder.Length];
        this.Person.CurrentPose = Pose.WorkingStanding;

        // Spawns a particle on about 15% of updates, so the rate depends on the update frequency.
        if (Random.NextSingle() <= 0.15F) {
            Particle.Spawn(this.Person.Map, this.Person.Position, p => new Particle(TextureHandler.ParticleTexture[4, 0], TimeSpan.FromSeconds(5), p, this.Person.Floor) {
                DrawOffset = new Vector2(Random.NextSingle(-0.5F, 0.5F) * Person.DrawSize.X, 0),
                CameraMotion = new Vector2(-0.05F * Random.NextSingle(1, 1.15F), -0.05F * Random.NextSingle(1, 1.15F)),
                Gravity = 0.0007F,
                DepthOffset = 0.1F,
                ScaleFunction = Easings.OutExpo,
                SpriteEffects = (SpriteEffects)Random.Next(4),
            });
        }
    }

    public override bool CanCancel(Action cancelSource) => false;

    public override CompletionType IsCompleted() => this.CompleteIfTimeUp(TimeSpan.FromMinutes(5));

    public override void OnCompleted(CompletionType type) {
        base.OnCompleted(type);
        if (type != CompletionType.Completed) return;

        // Advances one step in AgeGroups. For example, an age at index 1 becomes the group at
        // index 2. Someone already in the last group stays unchanged and gets no emotion or popup.
        var index = Array.IndexOf(Person.AgeGroups, this.Person.Age) + 1;
        if (index >= Person.AgeGroups.Length) return;
        this.Person.Age = Person.AgeGroups[index];
        this.Person.AddEmotion(EmotionModifier.AgedUp, 8, TimeSpan.FromDays(1), this.Type);

        if (this.Person.IsCurrentHousehold) {
            var popup = new CoveringGroup(true, _ => false, false, true);
            var panel = popup.AddChild(new Panel(Anchor.Center, new Vector2(130), Vector2.Zero, true) { ChildPadding = new Padding(5, 5, 3, 5) });
            panel.AddChild(new Paragraph(Anchor.AutoCenter, 1, Localization.Get(LnCategory.Ui, "AgedUp"), true) { TextScale = 0.075F });
            panel.AddChild(new Paragraph(Anchor.AutoLeft, 1, Localization.Get(LnCategory.Ui, $"AgedUp{this.Person.Age}", this.Person.FirstName)) {
                PositionOffset = new Vector2(0, 1),
            });
            panel.AddChild(new VerticalSpace(5));
            panel.AddChild(CharacterCreator.CreatePersonalitySelector(this.Person, true));
            panel.AddChild(new VerticalSpace(5));
            // The button stays disabled until the count of major personality types equals the
            // allowed maximum for the new age.
            var okay = panel.AddChild(new Button(Anchor.AutoCenter, new Vector2(100, 12), Localization.Get(LnCategory.Ui, "Okay")) {
                PositionOffset = new Vector2(0, 5),
                OnPressed = _ => popup.Close(),
                AutoDisableCondition = _ => this.Person.PersonalityTypes.Count(p => p.Category == PersonalityType.TypeCategory.Major) != PersonalityType.MaxMajorsPerPerson[
                    this.Person.Age],
            });
            GameImpl.Instance.UiSystem.Add("AgeUpInfo", popup).SetPauseGame();
            popup.Root.SelectElement(okay);
        } else
            PersonalityType.FillRandomly(this.Person, Random);
    }
}
