using System;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using MLEM.Extensions;
using MLEM.Misc;
using MLEM.Ui;
using MLEM.Ui.Elements;
using TinyLife.Objects;
using TinyLife.Uis;

namespace TinyLife.Goals;

/// <summary>
///     Class containing an achievement that can be unlocked by achieving some sort of goal.
///     Most data is stored in its <see cref="Type" />.
///     This class contains the actual state of achiving these goals and thus instances are saved.
/// </summary>
[DataContract]
public class Achievement
{
    /// <summary>
    ///     The <strong>static</strong> type of this achievement.
    /// </summary>
    [DataMember]
    public readonly AchievementType Type;

    /// <summary>
    ///     The set of goals for this achievement. So long as this is a constructed set, the goals arent completed.
    /// </summary>
    [DataMember(EmitDefaultValue = false)]
    public GoalSet Goals { get; protected set; }

    /// <summary>
    ///     Whether or not this goal has been completed.
    /// </summary>
    [DataMember(EmitDefaultValue = false)]
    public bool Completed { get; protected set; }

    public Achievement(AchievementType type, GoalSet goals = null)
    {
        this.Type = type;
        this.Goals = goals;
    }

    /// <summary>
    /// Completes the achievement once all goals are met. Achievements without goals never complete
    /// here and need an explicit Complete call.
    /// </summary>
    public virtual void Update(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        if (this.Completed || this.Goals == null || !this.Goals.IsCompleted())
        {
            return;
        }

        this.Complete();
    }

    public virtual Element CreateElement()
    {
        var panel = new Panel(Anchor.AutoLeft, Vector2.One, new(0, 1), true)
        {
            DrawColor = ColorHelper.FromHexRgb(this.Completed ? 0x6B0101 : 0xF50101),
            ChildPadding = new(4)
        };

        panel.AddChild(new Image(Anchor.CenterLeft, new(16, 16), this.Type.Icon));
        panel.AddChild(new Paragraph(Anchor.TopCenter, 1, $"<b>{this.Type.DisplayName}"){AutoSizeAddedAbsolute = new(-20, 0), PositionOffset = new(4, 4), TextScale = 0.0575F});

        panel.AddChild(new Paragraph(Anchor.AutoLeft, 1, Localization.Get(LnCategory.Achievements, this.Type.Name + "Description")){TextScale = 0.05F});

        return panel;
    }

    /// <summary>
    /// A saved achievement is valid only if its type still exists and its goals still match the
    /// type's goal configurations.
    /// </summary>
    public virtual bool Validate()
    {
        return this.Type != null && (this.Goals == null || this.Goals.Validate(this.Type.Goals));
    }

    /// <summary>
    /// Idempotent: a second call returns early, so platforms and the player are notified only once.
    /// </summary>
    public virtual void Complete()
    {
        if (this.Completed)
        {
            return;
        }

        foreach (Sdk sdk in GameImpl.Instance.Sdks)
        {
            sdk.OnAchievementCompleted(this);
        }

        Notifications.Add("Achievement", Localization.Get(LnCategory.Ui, "AchievementCompleted", Localization.Get(LnCategory.Achievements, this.Type.Name), Localization.Get(LnCategory.Achievements, this.Type.Name + "Description")), NotifType.VeryPositive);

        // Goals are dropped after completion because the progress no longer matters and need not
        // be saved.
        this.Completed = true;
        this.Goals = null;
    }
}
