using MLEM.Misc;

namespace TinyLife.Skills;

/// <summary>
/// An enum representing categories skills can be in.
/// </summary>
[Flags]
public enum SkillCategory
{
    /// <summary>
    /// Skills in open-ended categories that require creativity.
    /// </summary>
    Creative = 1 << 0,
    /// <summary>
    /// Skills in close-ended categories that require thinking.
    /// </summary>
    Logical = 1 << 1,
    /// <summary>
    /// Skills in categories relating to being able to communicate.
    /// </summary>
    Social = 1 << 2,
    /// <summary>
    /// Skills in categories that require physical strength to perform.
    /// </summary>
    Physical = 1 << 3
}

/// <summary>
/// Combinations of <see cref="SkillCategory"/> flags. They are not enum members, so <see cref="SkillType.AllCategories"/> lists only the real categories.
/// </summary>
public static class SkillCategoryCombinations
{
    extension(SkillCategory)
    {
        /// <summary>
        /// Every skill category.
        /// </summary>
        public static SkillCategory All => SkillCategory.Creative | SkillCategory.Logical | SkillCategory.Social | SkillCategory.Physical;
    }
}
