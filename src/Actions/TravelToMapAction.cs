/*
 * Takes the person out of town for 15 minutes and then moves them to the exit road leading to the
 * goal map. The goal map is kept as a name and resolved through the neighborhood on completion,
 * falling back to the info's GoalMap. GetPossibleArguments offers every neighborhood map as a
 * manual choice, with a display name, a rule that the current map is invalid, and a preview image
 * when a static map file matches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Misc;
using MLEM.Textures;
using MLEM.Ui;
using MLEM.Ui.Elements;
using TinyLife.Objects;
using TinyLife.Uis;
using TinyLife.World;

namespace TinyLife.Actions;

internal class TravelToMapAction : OutOfTownAction
{
    [DataMember]
    private string goalMapName;

    /// <summary>
    /// Only the map's name is stored, and it stays null when no goal map is passed.
    /// </summary>
    public TravelToMapAction(ActionType type, ActionInfo info, Map goalMap = null) : base(type, info, false, Array.Empty<NeedType>()) => this.goalMapName = goalMap?.Info.Name;

    protected override void AndThenInitialize()
    {
        if (this.Person.IsCurrentHousehold)
            InGameHint.MultiMaps.Display();
    }

    protected override CompletionType AndThenIsCompleted() => this.CompleteIfTimeUp(TimeSpan.FromMinutes(15));

    protected override void AndThenOnCompleted(CompletionType type)
    {
        if (type != CompletionType.Completed)
            return;

        // The name lookup comes first. If it finds nothing, GoalMap is used, and if that is also
        // null the action fails.
        var map = (this.goalMapName != null ? this.Person.Map.Neighborhood.GetValueOrDefault(this.goalMapName) : null) ?? this.Info.GoalMap;
        if (map != null)
        {
            ProgramConfig.Logger.Trace($"{this.Person.FullName} is traveling from {this.Person.Map.Info.Name} to {map.Info.Name}");
            this.Person.MoveToMapExitRoad(map, this.Info.ActionLocation);
        }
        else
        {
            this.ForceResult = CompletionType.Failed;
        }
    }

    public new static IEnumerable<ActionArgument> GetPossibleArguments(ActionInfo info, bool automatic)
    {
        // Automatic starts get no argument list.
        if (automatic)
            return null;

        // The static map list is read once and shared by every argument's layout callback.
        var maps = Map.GetStaticMaps().ToArray();

        return info.Person.Map.Neighborhood.Values.Select(m => new ActionArgument(m)
        {
            DisplayName = () => m.Info.Custom ? m.Info.Name : Localization.Get(LnCategory.Names, m.Info.Name),
            CanExecute = (_, _) => info.CurrentMap == m ? new CanExecuteResult("AlreadyOnMap", CanExecuteResult.ResultType.Invalid) : CanExecuteResult.Valid,
            CustomLayout = l =>
            {
                // The texture is matched when the static map's file name, without extension,
                // equals the map name. When nothing matches, the default tuple yields a null
                // texture and no image is added.
                var texture = maps.FirstOrDefault(s => Path.GetFileNameWithoutExtension(s.file) == m.Info.Name).texture;
                if (texture != null)
                    l.button.AddChild(new Image(Anchor.AutoLeft, new Vector2(1, -0.25f), new TextureRegion(texture)) { Padding = new Padding(1) });
            }
        });
    }
}
