/*
 * Registers pants, skirts, shorts and diapers for adults, children and babies into the shared
 * Clothes registry, with one texture sheet per age group. Each block resets the column counter x
 * and registers entries in sheet order, and XPos gives each entry a start point four columns per
 * color layer after the previous one. Unlike hair, these items carry prices and intentions, and
 * the intentions feed DefaultRandomWeight when outfits are filled.
 */
using Microsoft.Xna.Framework;
using MLEM.Extensions;
using MLEM.Textures;
using TinyLife.Utilities;
using static TinyLife.Utilities.TextureHandler;

namespace TinyLife.Objects;

public partial class Clothes {
    private static void RegisterPants() {
        var pants = ClothesTextures[(AgeGroup.Adult, ClothesLayer.Pants)];
        var x = 0;
        // An outfit sharing any flag with Everyday, Party or Winter gives SimpleJeans weight 3
        // through DefaultRandomWeight; any other outfit gives weight 1.
        Register(new("SimpleJeans", ClothesLayer.Pants, pants, XPos(), 50, ClothesIntention.Everyday | ClothesIntention.Party | ClothesIntention.Winter, StylePreference.Neutral, ColorScheme.WarmDark));
        Register(new("SimpleSkirt", ClothesLayer.Pants, pants, XPos(), 50, ClothesIntention.Everyday | ClothesIntention.Formal | ClothesIntention.Summer, StylePreference.Feminine, ColorScheme.Pastel));
        Register(new("ShortSkinnyJeans", ClothesLayer.Pants, pants, XPos(), 40, ClothesIntention.Everyday | ClothesIntention.Party | ClothesIntention.Summer, StylePreference.Neutral, ColorScheme.WarmDark));
        Register(new("RippedJeans", ClothesLayer.Pants, pants, XPos(), 80, ClothesIntention.Everyday | ClothesIntention.Party, StylePreference.Neutral, ColorScheme.WarmDark));
        Register(new("ShortKhakis", ClothesLayer.Pants, pants, XPos(), 35, ClothesIntention.Everyday | ClothesIntention.Summer | ClothesIntention.Work, StylePreference.Neutral, ColorScheme.Khakis));
        // WorkoutPants has two color schemes and so takes XPos(2). It starts at column 20, after
        // five single-color items, and CargoPants follows at 28.
        Register(new("WorkoutPants", ClothesLayer.Pants, pants, XPos(2), 55, ClothesIntention.Workout, StylePreference.Neutral, ColorScheme.Modern, ColorScheme.Grays) { Icon = Set.Workout.Icon() });
        Register(new("CargoPants", ClothesLayer.Pants, pants, XPos(), 90, ClothesIntention.Everyday | ClothesIntention.Work, StylePreference.Neutral, ColorScheme.Khakis) { Icon = Set.Woodworking.Icon() });

        pants = ClothesTextures[(AgeGroup.Child, ClothesLayer.Pants)];
        // Each age group has its own sheet, so x restarts at 0 before the child items.
        x = 0;
        Register(new("SimpleJeansChild", ClothesLayer.Pants, pants, XPos(), 35, ClothesIntention.Everyday | ClothesIntention.Party | ClothesIntention.Winter, StylePreference.Neutral, ColorScheme.WarmDark) { Ages = AgeGroup.Child });
        Register(new("SimpleShortsChild", ClothesLayer.Pants, pants, XPos(), 25, ClothesIntention.Everyday | ClothesIntention.Party | ClothesIntention.Summer, StylePreference.Neutral, ColorScheme.WarmDark) { Ages = AgeGroup.Child, Icon = Set.ChildClothes.Icon() });
        Register(new("SkirtChild", ClothesLayer.Pants, pants, XPos(), 30, ClothesIntention.Everyday | ClothesIntention.Formal | ClothesIntention.Summer, StylePreference.Feminine, ColorScheme.Pastel) { Ages = AgeGroup.Child, Icon = Set.ChildClothes.Icon() });


        pants = ClothesTextures[(AgeGroup.Baby, ClothesLayer.Pants)];
        x = 0;
        // ColorScheme.WarmDark + ColorScheme.Pastel is a single argument, so the item has one
        // color layer and XPos() advances x by one step, to 4, where DiaperBaby starts.
        Register(new("SimplePantsBaby", ClothesLayer.Pants, pants, XPos(), 25, ClothesIntention.Everyday | ClothesIntention.Party | ClothesIntention.Winter, StylePreference.Neutral, ColorScheme.WarmDark + ColorScheme.Pastel) { Ages = AgeGroup.Baby });
        Register(new("DiaperBaby", ClothesLayer.Pants, pants, XPos(), 10, ClothesIntention.Everyday | ClothesIntention.Summer, StylePreference.Neutral, ColorScheme.White) { Ages = AgeGroup.Baby });

        // Returns (x, 0), then adds four columns per color layer, so each call reserves the strips
        // for the entry it was called for.
        Point XPos(int layerAmount = 1) {
            var ret = new Point(x, 0);
            x += layerAmount * 4;
            return ret;
        }
    }
}
