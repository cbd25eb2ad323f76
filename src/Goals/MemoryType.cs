/*
 * Holds a registry of named memory types, filled while the class's static fields initialize, in
 * declaration order. Each Register call checks the name and stores the type under it. The
 * read-only Types view and the JSON converter both use that same dictionary, so a type is
 * serialized and looked up by its Name. Construct turns a type into a Memory instance, or into a
 * subclass if one was given.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Numerics;
using System.Reflection;
using MLEM.Data.Json;
using Newtonsoft.Json;
using TinyLife.Actions;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Utilities;

namespace TinyLife.Goals;

[JsonConverter(typeof(StaticJsonConverter<MemoryType>), typeof(MemoryType), "PrivateTypes")]
public class MemoryType : IEmotionSource
{
    /// <summary>
    /// This must be declared before every Register call below, because static initializers run in
    /// textual order and it would still be null otherwise.
    /// </summary>
    private static readonly Dictionary<string, MemoryType> PrivateTypes = new Dictionary<string, MemoryType>();

    /// <summary>
    /// A wrapper over the private dictionary, not a copy, so types registered later also appear
    /// here.
    /// </summary>
    public static readonly ReadOnlyDictionary<string, MemoryType> Types =
        new ReadOnlyDictionary<string, MemoryType>(PrivateTypes);

    /// <summary>
    /// PromotionOrRaise is stored under the name "Promotion", so its Name differs from its field
    /// name.
    /// </summary>
    public static readonly MemoryType
        PublishFailure = Register(new MemoryType(nameof(PublishFailure))),
        SocialAction = Register(new MemoryType(nameof(SocialAction))),
        PromotionOrRaise = Register(new MemoryType("Promotion")),
        FamilySocial = Register(new MemoryType(nameof(FamilySocial)));

    public static readonly Dictionary<SkillCategory, MemoryType> UsedSkillCategory = SkillType.AllCategories.ToDictionary(
        c => c,
        c => Register(new MemoryType("Used" + c + "Skill"))
    );

    public static readonly MemoryType WasOutside = Register(new MemoryType(nameof(WasOutside)));

    /// <summary>
    /// The zero value of ObjectCategory is skipped, so no "Used…Furniture" type exists for the
    /// empty category.
    /// </summary>
    public static readonly Dictionary<ObjectCategory, MemoryType> UsedFurniture = DynamicEnums.DynamicEnum.GetValues<ObjectCategory>().Where(c => (BigInteger) c != BigInteger.Zero).ToDictionary(
        c => c,
        c => Register(new MemoryType("Used" + c + "Furniture"))
    );

    public static readonly Dictionary<JobType, MemoryType> WorkedAtJob = JobType.Types.Values.ToDictionary(
        j => j,
        j => Register(new MemoryType("WorkedAt" + j.Name))
    );

    public static readonly MemoryType
        WasRomanticWithSomeoneElse = Register(new MemoryType(nameof(WasRomanticWithSomeoneElse))),
        HadFirstKiss = Register(new MemoryType(nameof(HadFirstKiss))),
        HadChild = Register(new MemoryType(nameof(HadChild))),

        AskedForFood = Register(new MemoryType(nameof(AskedForFood))),

        Slept = Register(new MemoryType(nameof(Slept)));

    /// <summary>
    /// The name joins the action's categories and its name without category, then adds "Done"
    /// before and "Action" after.
    /// </summary>
    public static readonly Dictionary<ActionType, MemoryType> ActionDone = ActionType.Types.Values.ToDictionary(
        t => t,
        t => Register(new MemoryType("Done" + string.Concat(t.Settings.Categories) + t.Settings.NameWithoutCategory + "Action"))
    );

    public static readonly MemoryType
        HadAbortion = Register(new MemoryType(nameof(HadAbortion), typeof(HaveAbortionAction.AbortionMemory))),
        MayBePregnant = Register(new(nameof(MayBePregnant))),
        FoundOutPregnancy = Register(new(nameof(FoundOutPregnancy))),
        ToldAboutPregnancy = Register(new(nameof(ToldAboutPregnancy)));

    public readonly string Name;
    public readonly Type ConstructedType;

    public string SourceString => Localization.Get(LnCategory.Ui, "MemorySource", Localization.Get(LnCategory.Actions, this.Name));

    public MemoryType(string name, Type constructedType = null)
    {
        this.Name = name;
        this.ConstructedType = constructedType;
    }

    /// <summary>
    /// The constructed type needs a constructor that takes (MemoryType, ActionInfo, TimeSpan),
    /// which may be non-public. Without a ConstructedType, a plain Memory is built.
    /// </summary>
    public T Construct<T>(ActionInfo info, TimeSpan timeOccured) where T : Memory
    {
        try
        {
            return (T) Activator.CreateInstance(this.ConstructedType ?? typeof(Memory),
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.CreateInstance | BindingFlags.OptionalParamBinding,
                null, new object[] {this, info, timeOccured}, null);
        }
        catch (Exception e)
        {
            // Any reflection or cast failure is rethrown with the type's name and the original
            // exception as its inner cause.
            throw new ArgumentException("Couldn't construct memory type " + this.Name, e);
        }
    }

    public static MemoryType Register(MemoryType type)
    {
        SaveHandler.EnsureModdedName(type.Name);
        // Dictionary.Add throws on a name that is already registered, so each name can be
        // registered only once.
        PrivateTypes.Add(type.Name, type);
        return type;
    }
}
