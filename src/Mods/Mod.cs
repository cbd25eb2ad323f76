/*
 * Abstract base class that a mod derives from. The loader creates each exported subclass through
 * Activator, so the subclass needs a public parameterless constructor. The loader reads Name,
 * RequiresHarmony, IssueTrackerUrl and TestedVersionRange, and their null or false defaults mean
 * the value is unset.
 */
using System.Collections.Generic;
using ExtremelySimpleLogger;
using MLEM.Data.Content;
using MLEM.Data;
using MLEM.Textures;
using MLEM.Ui.Elements;
using Newtonsoft.Json;
using NuGet.Versioning;
using System.IO.Compression;
using TinyLife.Uis;
using HarmonyLib;
using Microsoft.Xna.Framework.Graphics;
using TinyLife.Objects;
using TinyLife.Tools;
using TinyLife.World;

namespace TinyLife.Mods;

public abstract class Mod
{
    public abstract string Name { get; }
    public abstract string Description { get; }

    public abstract void Initialize(Logger logger, RawContentManager content, RuntimeTexturePacker texturePacker, ModInfo info);
    public abstract void AddGameContent(GameImpl game, ModInfo info);

    public virtual string TestedVersionRange => null;
    public virtual TextureRegion Icon => null;
    public virtual string IssueTrackerUrl => null;
    public virtual bool RequiresHarmony => false;

    /// <summary>
    /// By default this iterator yields no elements, so an overriding mod supplies texture names by
    /// yielding them.
    /// </summary>
    public virtual IEnumerable<string> GetCustomFurnitureTextures(ModInfo info)
    {
        yield break;
    }

    public virtual void PopulateOptions(Group group, ModInfo info) { }
}
