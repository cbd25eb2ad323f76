/*
 * Registers shirts, hoodies, tank tops and similar tops for adults, children and babies into the
 * shared Clothes registry, with one texture sheet per age group. Each block resets the column
 * counter x, and the local XPos hands out start points in the order the calls appear: four columns
 * for single-color tops and eight for two-color ones. Inserting or reordering a call therefore
 * moves the texture start of every later top on that sheet. Intentions drive DefaultRandomWeight,
 * and Ages limits the child and baby blocks to their age group.
 */
using Microsoft.Xna.Framework;
using MLEM.Extensions;
using MLEM.Textures;
using TinyLife.Utilities;
using static TinyLife.Utilities.TextureHandler;

namespace TinyLife.Objects;

public partial class Clothes {
    private static void RegisterTops() {
        var shirt = ClothesTextures[(AgeGroup.Adult, ClothesLayer.Shirt)];
        var x = 0;
        // SimpleShirt includes Sleep among its intentions, so an outfit whose intentions include
        // Sleep weights it 3 through DefaultRandomWeight, against 1 for tops without a matching
        // flag.
        Register(new("SimpleShirt", ClothesLayer.Shirt, shirt, XPos(), 50, ClothesIntention.Everyday | ClothesIntention.Party | ClothesIntention.Sleep | ClothesIntention.Summer, StylePreference.Neutral, ColorScheme.Modern));
        Register(new("SimpleHoodie", ClothesLayer.Shirt, shirt, XPos(), 100, ClothesIntention.Everyday | ClothesIntention.Winter, StylePreference.Neutral, ColorScheme.Modern));
        Register(new("SimpleTankTop", ClothesLayer.Shirt, shirt, XPos(), 60, ClothesIntention.Everyday | ClothesIntention.Summer, StylePreference.Neutral, ColorScheme.Modern));
        // SimpleCroppedShirt carries only Summer, so it gets weight 3 only in outfits whose
        // intentions include Summer.
        Register(new("SimpleCroppedShirt", ClothesLayer.Shirt, shirt, XPos(), 60, ClothesIntention.Summer, StylePreference.Neutral, ColorScheme.Pastel));
        Register(new("FlannelShirt", ClothesLayer.Shirt, shirt, XPos(), 80, ClothesIntention.Everyday | ClothesIntention.Party, StylePreference.Neutral, ColorScheme.Flannel) { Icon = Set.Woodworking.Icon() });
        // The first five tops take one step each, so WorkoutShirt starts at 20. With two schemes
        // it moves x to 28, where BoxingTee starts. BoxingTee and BoxingTank also take two strips
        // each, which puts ShortFlannelShirt at 44.
        Register(new("WorkoutShirt", ClothesLayer.Shirt, shirt, XPos(2), 120, ClothesIntention.Everyday | ClothesIntention.Workout, StylePreference.Neutral, ColorScheme.Modern, ColorScheme.Grays) { Icon = Set.Workout.Icon() });
        Register(new("BoxingTee", ClothesLayer.Shirt, shirt, XPos(2), 80, ClothesIntention.Everyday | ClothesIntention.Workout | ClothesIntention.Summer, StylePreference.Masculine, ColorScheme.Modern, ColorScheme.White) { Icon = Set.Workout.Icon() });
        Register(new("BoxingTank", ClothesLayer.Shirt, shirt, XPos(2), 75, ClothesIntention.Everyday | ClothesIntention.Summer, StylePreference.Masculine, ColorScheme.Modern, ColorScheme.White) { Icon = Set.Workout.Icon() });
        Register(new("ShortFlannelShirt", ClothesLayer.Shirt, shirt, XPos(), 80, ClothesIntention.Everyday | ClothesIntention.Party | ClothesIntention.Summer, StylePreference.Neutral, ColorScheme.Flannel) { Icon = Set.Woodworking.Icon() });

        // OverallTop starts at 48 and JumpsuitTop at 56, each taking two strips, so FormalShirt
        // starts at 64.
        Register(new("OverallTop", ClothesLayer.Shirt, shirt, XPos(2), 80, ClothesIntention.Winter | ClothesIntention.Work, StylePreference.Neutral, ColorScheme.Pastel, ColorScheme.White) { Icon = Set.ChildClothes.Icon() });
        Register(new("JumpsuitTop", ClothesLayer.Shirt, shirt, XPos(2), 75, ClothesIntention.Everyday | ClothesIntention.Winter, StylePreference.Neutral, ColorScheme.Rugs, ColorScheme.Pastel) { Icon = Set.ChildClothes.Icon() });
        // FormalShirt carries only Formal, so other outfits give it the base weight of 1.
        Register(new("FormalShirt", ClothesLayer.Shirt, shirt, XPos(), 95, ClothesIntention.Formal, StylePreference.Neutral, ColorScheme.Pastel) { Icon = Set.ChildClothes.Icon() });
        // Hoodie is registered under a different Name from SimpleHoodie. Both live in the same
        // name-keyed registry, where a repeated name throws.
        Register(new("Hoodie", ClothesLayer.Shirt, shirt, XPos(), 120, ClothesIntention.Everyday | ClothesIntention.Party | ClothesIntention.Winter, StylePreference.Neutral, ColorScheme.Modern) { Icon = Set.ChildClothes.Icon() });

        // FrillySleevedShirt and FrillyShirt follow at 72 and 76.
        Register(new("FrillySleevedShirt", ClothesLayer.Shirt, shirt, XPos(), 100, ClothesIntention.Party | ClothesIntention.Formal | ClothesIntention.Summer, StylePreference.Feminine, ColorScheme.Pastel) { Icon = Set.ChildClothes.Icon() });
        Register(new("FrillyShirt", ClothesLayer.Shirt, shirt, XPos(), 100, ClothesIntention.Everyday | ClothesIntention.Party | ClothesIntention.Summer, StylePreference.Feminine, ColorScheme.Pastel) { Icon = Set.ChildClothes.Icon() });


        // The child sheet is separate, so x restarts at 0 before the child tops.
        shirt = ClothesTextures[(AgeGroup.Child, ClothesLayer.Shirt)];
        x = 0;
        // Ages = Child keeps this top for children. Without it the Adult default would apply.
        Register(new("SimpleShirtChild", ClothesLayer.Shirt, shirt, XPos(), 35, ClothesIntention.Everyday | ClothesIntention.Party | ClothesIntention.Summer, StylePreference.Neutral, ColorScheme.Modern) { Ages = AgeGroup.Child });
        Register(new("FancyShirtChild", ClothesLayer.Shirt, shirt, XPos(), 45, ClothesIntention.Party | ClothesIntention.Formal, StylePreference.Neutral, ColorScheme.Pastel) { Ages = AgeGroup.Child, Icon = Set.ChildClothes.Icon() });
        // LogoShirtChild starts at 8 and takes two strips. StripedShirtChild and SkullShirtChild
        // follow at 16 and 24, also two strips each, so LongSleevesChild lands at 32.
        Register(new("LogoShirtChild", ClothesLayer.Shirt, shirt, XPos(2), 40, ClothesIntention.Everyday | ClothesIntention.Party, StylePreference.Neutral, ColorScheme.Pastel, ColorScheme.Modern) { Ages = AgeGroup.Child, Icon = Set.ChildClothes.Icon() });
        Register(new("StripedShirtChild", ClothesLayer.Shirt, shirt, XPos(2), 40, ClothesIntention.Formal, StylePreference.Neutral, ColorScheme.Rugs, ColorScheme.Pastel) { Ages = AgeGroup.Child, Icon = Set.ChildClothes.Icon() });
        Register(new("SkullShirtChild", ClothesLayer.Shirt, shirt, XPos(2), 40, ClothesIntention.Everyday | ClothesIntention.Party, StylePreference.Neutral, ColorScheme.Pastel, ColorScheme.Grays) { Ages = AgeGroup.Child, Icon = Set.ChildClothes.Icon() });
        Register(new("LongSleevesChild", ClothesLayer.Shirt, shirt, XPos(), 45, ClothesIntention.Everyday | ClothesIntention.Formal | ClothesIntention.Winter, StylePreference.Neutral, ColorScheme.Modern) { Ages = AgeGroup.Child, Icon = Set.ChildClothes.Icon() });
        // OverallTopChild starts at 36 and JumpsuitTopChild at 44, so TankTopChild starts at 52,
        // FormalShirtChild at 56 and SimpleHoodieChild at 60.
        Register(new("OverallTopChild", ClothesLayer.Shirt, shirt, XPos(2), 60, ClothesIntention.Everyday | ClothesIntention.Winter | ClothesIntention.Work, StylePreference.Neutral, ColorScheme.Pastel, ColorScheme.White) { Ages = AgeGroup.Child, Icon = Set.ChildClothes.Icon() });
        Register(new("JumpsuitTopChild", ClothesLayer.Shirt, shirt, XPos(2), 60, ClothesIntention.Party | ClothesIntention.Winter | ClothesIntention.Work, StylePreference.Neutral, ColorScheme.Rugs, ColorScheme.Pastel) { Ages = AgeGroup.Child, Icon = Set.ChildClothes.Icon() });
        Register(new("TankTopChild", ClothesLayer.Shirt, shirt, XPos(), 35, ClothesIntention.Everyday | ClothesIntention.Summer, StylePreference.Neutral, ColorScheme.Modern) { Ages = AgeGroup.Child, Icon = Set.ChildClothes.Icon() });
        Register(new("FormalShirtChild", ClothesLayer.Shirt, shirt, XPos(), 50, ClothesIntention.Formal, StylePreference.Neutral, ColorScheme.Pastel) { Ages = AgeGroup.Child, Icon = Set.ChildClothes.Icon() });
        Register(new("SimpleHoodieChild", ClothesLayer.Shirt, shirt, XPos(), 60, ClothesIntention.Everyday | ClothesIntention.Winter, StylePreference.Neutral, ColorScheme.Modern) { Ages = AgeGroup.Child, Icon = Set.ChildClothes.Icon() });

        // The two frilly child tops follow at 64 and 68.
        Register(new("FrillyShirtChild", ClothesLayer.Shirt, shirt, XPos(), 40, ClothesIntention.Everyday | ClothesIntention.Party | ClothesIntention.Summer, StylePreference.Feminine, ColorScheme.Pastel) { Ages = AgeGroup.Child, Icon = Set.ChildClothes.Icon() });
        Register(new("FrillySleevedShirtChild", ClothesLayer.Shirt, shirt, XPos(), 45, ClothesIntention.Everyday | ClothesIntention.Party | ClothesIntention.Formal | ClothesIntention.Summer, StylePreference.Feminine, ColorScheme.Pastel) { Ages = AgeGroup.Child, Icon = Set.ChildClothes.Icon() });


        // The baby sheet restarts at 0. Its two tops sit at 0 and 4.
        shirt = ClothesTextures[(AgeGroup.Baby, ClothesLayer.Shirt)];
        x = 0;
        // Modern + Pastel is passed as a single scheme, so the top has one color layer and XPos()
        // advances by one step.
        Register(new("SimpleShirtBaby", ClothesLayer.Shirt, shirt, XPos(), 25, ClothesIntention.Everyday | ClothesIntention.Party | ClothesIntention.Summer, StylePreference.Neutral, ColorScheme.Modern + ColorScheme.Pastel) { Ages = AgeGroup.Baby });
        Register(new("SimpleLongSleeveBaby", ClothesLayer.Shirt, shirt, XPos(), 40, ClothesIntention.Everyday | ClothesIntention.Winter, StylePreference.Neutral, ColorScheme.Modern + ColorScheme.Pastel) { Ages = AgeGroup.Baby });

        // Returns (x, 0) for the entry being registered and then moves x forward four columns per
        // color layer, so the next call starts after this entry's strips.
        Point XPos(int layerAmount = 1) {
            var ret = new Point(x, 0);
            x += layerAmount * 4;
            return ret;
        }
    }
}
