/*
 * Registers every hair and facial-hair style for adults, children and babies into the shared
 * Clothes registry. It is one of the registration steps the static constructor runs. Each block
 * reads one texture sheet from ClothesTextures by age group and layer and resets the shared column
 * counter x. It then registers entries in sheet order, with the local XPos handing each entry its
 * start point and stepping past its color layers. All entries here cost 0 and have no intentions.
 * The constructor gives hair layers a color weight of 1 for color indices up to 17 and 0.1 above.
 */
using Microsoft.Xna.Framework;
using MLEM.Extensions;
using MLEM.Textures;
using TinyLife.Utilities;
using static TinyLife.Utilities.TextureHandler;

namespace TinyLife.Objects;

public partial class Clothes {
    /// <summary>
    /// Register adds each entry to a Dictionary keyed by Name, so running this method twice, or
    /// reusing any name below, throws ArgumentException at the first duplicate.
    /// </summary>
    private static void RegisterHair() {
        // The variable named hair holds the facial-hair sheet first and is reassigned to each hair
        // sheet below, so every block must read its sheet before registering from it.
        var hair = ClothesTextures[(AgeGroup.Adult, ClothesLayer.FacialHair)];
        // XPos captures x, so x is the running column position on the sheet currently held in
        // hair.
        var x = 0;
        // With x at 0, CircleBeard starts at (0, 0) and FullBeard at (4, 0). ClothesIntention.None
        // has no bits to overlap with an outfit's intentions, so DefaultRandomWeight returns 1 for
        // these styles in every outfit.
        Register(new("CircleBeard", ClothesLayer.FacialHair, hair, XPos(), 0, ClothesIntention.None, StylePreference.Masculine, ColorScheme.Hair));
        Register(new("FullBeard", ClothesLayer.FacialHair, hair, XPos(), 0, ClothesIntention.None, StylePreference.Masculine, ColorScheme.Hair));

        // The adult hair sheet is a different dictionary whose columns start over. Without the
        // reset on the next line, Hair1 would start at column 8, after the two beards.
        hair = ClothesTextures[(AgeGroup.Adult, ClothesLayer.Hair)];
        x = 0;
        // Single-color styles take one 4-column step each, so Hair1 starts at 0, Hair2 at 4,
        // MessyHair at 8, MidLengthHair at 12 and so on.
        Register(new("Hair1", ClothesLayer.Hair, hair, XPos(), 0, ClothesIntention.None, StylePreference.Masculine, ColorScheme.Hair));
        Register(new("Hair2", ClothesLayer.Hair, hair, XPos(), 0, ClothesIntention.None, StylePreference.Feminine, ColorScheme.Hair));
        Register(new("MessyHair", ClothesLayer.Hair, hair, XPos(), 0, ClothesIntention.None, StylePreference.Neutral, ColorScheme.Hair));

        Register(new("MidLengthHair", ClothesLayer.Hair, hair, XPos(), 0, ClothesIntention.None, StylePreference.Neutral, ColorScheme.Hair));
        Register(new("BigAfro", ClothesLayer.Hair, hair, XPos(), 0, ClothesIntention.None, StylePreference.Masculine, ColorScheme.Hair));
        Register(new("MessyLongHair", ClothesLayer.Hair, hair, XPos(), 0, ClothesIntention.None, StylePreference.Feminine, ColorScheme.Hair));
        // The object initializer runs after the constructor, so Icon is set on the finished
        // instance before Register stores it. The icon comes from the Set named here, not from the
        // hair sheet.
        Register(new("ShortUndercut", ClothesLayer.Hair, hair, XPos(), 0, ClothesIntention.None, StylePreference.Neutral, ColorScheme.Hair) { Icon = Set.Workout.Icon() });

        // Two color schemes mean two color strips on the sheet, so XPos(2) is used. HighPonytail
        // starts at 28 and x jumps to 36, where ShortHeadband begins. In every call in this file
        // the XPos argument equals the number of ColorScheme arguments.
        Register(new("HighPonytail", ClothesLayer.Hair, hair, XPos(2), 0, ClothesIntention.None, StylePreference.Feminine, ColorScheme.Hair, ColorScheme.Modern) { Icon = Set.Workout.Icon() });
        Register(new("ShortHeadband", ClothesLayer.Hair, hair, XPos(2), 0, ClothesIntention.None, StylePreference.Masculine, ColorScheme.Hair, ColorScheme.Modern) { Icon = Set.Workout.Icon() });
        // HighBun has one color, so it starts at 44 and moves x only to 48 for LongHeadband. A
        // wrong count here would shift every later style on this sheet.
        Register(new("HighBun", ClothesLayer.Hair, hair, XPos(), 0, ClothesIntention.None, StylePreference.Neutral, ColorScheme.Hair) { Icon = Set.Workout.Icon() });
        Register(new("LongHeadband", ClothesLayer.Hair, hair, XPos(2), 0, ClothesIntention.None, StylePreference.Feminine, ColorScheme.Hair, ColorScheme.Modern) { Icon = Set.Workout.Icon() });

        // Continuing the trace: LongHeadband leaves x at 56, so HipsterHair starts at 56, ManBun
        // at 60, ShavenHair at 64 and TidyHair at 68.
        Register(new("HipsterHair", ClothesLayer.Hair, hair, XPos(), 0, ClothesIntention.None, StylePreference.Neutral, ColorScheme.Hair) { Icon = Set.Woodworking.Icon() });
        Register(new("ManBun", ClothesLayer.Hair, hair, XPos(), 0, ClothesIntention.None, StylePreference.Masculine, ColorScheme.Hair) { Icon = Set.Woodworking.Icon() });
        
        Register(new("ShavenHair", ClothesLayer.Hair, hair, XPos(), 0, ClothesIntention.None, StylePreference.Neutral, ColorScheme.Hair) { Icon = Set.Woodworking.Icon() });
        Register(new("TidyHair", ClothesLayer.Hair, hair, XPos(), 0, ClothesIntention.None, StylePreference.Masculine, ColorScheme.Hair) { Icon = Set.ChildClothes.Icon() });

        Register(new("BowlCut", ClothesLayer.Hair, hair, XPos(), 0, ClothesIntention.None, StylePreference.Masculine, ColorScheme.Hair) { Icon = Set.ChildClothes.Icon() });
        Register(new("CurlyHair", ClothesLayer.Hair, hair, XPos(), 0, ClothesIntention.None, StylePreference.Feminine, ColorScheme.Hair) { Icon = Set.ChildClothes.Icon() });
        Register(new("LongBangs", ClothesLayer.Hair, hair, XPos(), 0, ClothesIntention.None, StylePreference.Feminine, ColorScheme.Hair) { Icon = Set.ChildClothes.Icon() });
        Register(new("LongHair", ClothesLayer.Hair, hair, XPos(), 0, ClothesIntention.None, StylePreference.Feminine, ColorScheme.Hair) { Icon = Set.ChildClothes.Icon() });

        // BunBandHair starts at 88 and takes two strips, so Perm starts at 96. TulipHair at 108
        // and LongBandHair at 116 each take two strips as well, leaving x at 124.
        Register(new("BunBandHair", ClothesLayer.Hair, hair, XPos(2), 0, ClothesIntention.None, StylePreference.Feminine, ColorScheme.Hair, ColorScheme.Pastel) { Icon = Set.RetroFurniture.Icon() });
        Register(new("Perm", ClothesLayer.Hair, hair, XPos(), 0, ClothesIntention.None, StylePreference.Feminine, ColorScheme.Hair) { Icon = Set.RetroFurniture.Icon() });
        Register(new("BeehiveHair", ClothesLayer.Hair, hair, XPos(), 0, ClothesIntention.None, StylePreference.Feminine, ColorScheme.Hair) { Icon = Set.RetroFurniture.Icon() });
        Register(new("FeatheredHair", ClothesLayer.Hair, hair, XPos(), 0, ClothesIntention.None, StylePreference.Feminine, ColorScheme.Hair) { Icon = Set.RetroFurniture.Icon() });
        Register(new("TulipHair", ClothesLayer.Hair, hair, XPos(2), 0, ClothesIntention.None, StylePreference.Feminine, ColorScheme.Hair, ColorScheme.Pastel) { Icon = Set.RetroFurniture.Icon() });
        Register(new("LongBandHair", ClothesLayer.Hair, hair, XPos(2), 0, ClothesIntention.None, StylePreference.Feminine, ColorScheme.Hair, ColorScheme.Pastel) { Icon = Set.RetroFurniture.Icon() });


        // The child sheet is its own dictionary, so x restarts at 0 and child columns are counted
        // independently of the adult ones.
        hair = ClothesTextures[(AgeGroup.Child, ClothesLayer.Hair)];
        x = 0;
        // Ages restricts the style to children. Entries without an Ages initializer keep the Adult
        // default, which is why the adult blocks need none. The Name must still differ from every
        // adult entry, because all ages share one registry.
        Register(new("Hair1Child", ClothesLayer.Hair, hair, XPos(), 0, ClothesIntention.None, StylePreference.Masculine, ColorScheme.Hair) { Ages = AgeGroup.Child });
        Register(new("Hair2Child", ClothesLayer.Hair, hair, XPos(), 0, ClothesIntention.None, StylePreference.Feminine, ColorScheme.Hair) { Ages = AgeGroup.Child });
        Register(new("ShortBangsChild", ClothesLayer.Hair, hair, XPos(), 0, ClothesIntention.None, StylePreference.Neutral, ColorScheme.Hair) { Ages = AgeGroup.Child, Icon = Set.ChildClothes.Icon() });

        Register(new("TidyChild", ClothesLayer.Hair, hair, XPos(), 0, ClothesIntention.None, StylePreference.Neutral, ColorScheme.Hair) { Ages = AgeGroup.Child, Icon = Set.ChildClothes.Icon() });
        Register(new("ShortSpikeChild", ClothesLayer.Hair, hair, XPos(), 0, ClothesIntention.None, StylePreference.Masculine, ColorScheme.Hair) { Ages = AgeGroup.Child, Icon = Set.ChildClothes.Icon() });
        Register(new("BowlCutChild", ClothesLayer.Hair, hair, XPos(), 0, ClothesIntention.None, StylePreference.Neutral, ColorScheme.Hair) { Ages = AgeGroup.Child, Icon = Set.ChildClothes.Icon() });
        Register(new("ShavenChild", ClothesLayer.Hair, hair, XPos(), 0, ClothesIntention.None, StylePreference.Neutral, ColorScheme.Hair) { Ages = AgeGroup.Child, Icon = Set.ChildClothes.Icon() });

        Register(new("CurlyChild", ClothesLayer.Hair, hair, XPos(), 0, ClothesIntention.None, StylePreference.Feminine, ColorScheme.Hair) { Ages = AgeGroup.Child, Icon = Set.ChildClothes.Icon() });
        Register(new("ShoulderFullChild", ClothesLayer.Hair, hair, XPos(), 0, ClothesIntention.None, StylePreference.Feminine, ColorScheme.Hair) { Ages = AgeGroup.Child, Icon = Set.ChildClothes.Icon() });
        Register(new("BigSpikeChild", ClothesLayer.Hair, hair, XPos(), 0, ClothesIntention.None, StylePreference.Neutral, ColorScheme.Hair) { Ages = AgeGroup.Child, Icon = Set.ChildClothes.Icon() });
        Register(new("LongBangsChild", ClothesLayer.Hair, hair, XPos(), 0, ClothesIntention.None, StylePreference.Feminine, ColorScheme.Hair) { Ages = AgeGroup.Child, Icon = Set.ChildClothes.Icon() });

        // The child HighPonytail has a single color scheme, unlike the adult one, so it takes
        // XPos() at 44 rather than two strips.
        Register(new("HighPonytailChild", ClothesLayer.Hair, hair, XPos(), 0, ClothesIntention.None, StylePreference.Feminine, ColorScheme.Hair) { Ages = AgeGroup.Child, Icon = Set.ChildClothes.Icon() });
        // TwinTailsChild starts at 48 and takes two strips, so LongChild starts at 56.
        Register(new("TwinTailsChild", ClothesLayer.Hair, hair, XPos(2), 0, ClothesIntention.None, StylePreference.Feminine, ColorScheme.Hair, ColorScheme.Modern) { Ages = AgeGroup.Child, Icon = Set.ChildClothes.Icon() });
        Register(new("LongChild", ClothesLayer.Hair, hair, XPos(), 0, ClothesIntention.None, StylePreference.Feminine, ColorScheme.Hair) { Ages = AgeGroup.Child, Icon = Set.ChildClothes.Icon() });
        Register(new("PomPomsChild", ClothesLayer.Hair, hair, XPos(), 0, ClothesIntention.None, StylePreference.Feminine, ColorScheme.Hair) { Ages = AgeGroup.Child, Icon = Set.ChildClothes.Icon() });
        Register(new("HighTopFadeChild", ClothesLayer.Hair, hair, XPos(), 0, ClothesIntention.None, StylePreference.Masculine, ColorScheme.Hair) { Ages = AgeGroup.Child, Icon = Set.ChildClothes.Icon() });
        Register(new("LightFroChild", ClothesLayer.Hair, hair, XPos(), 0, ClothesIntention.None, StylePreference.Neutral, ColorScheme.Hair) { Ages = AgeGroup.Child, Icon = Set.ChildClothes.Icon() });
        Register(new("BigFroChild", ClothesLayer.Hair, hair, XPos(), 0, ClothesIntention.None, StylePreference.Neutral, ColorScheme.Hair) { Ages = AgeGroup.Child, Icon = Set.ChildClothes.Icon() });

        // By this point x is 76. BunBandHairChild and TulipHairChild (at 96) each take two strips,
        // which puts LongBandHairChild at 104.
        Register(new("BunBandHairChild", ClothesLayer.Hair, hair, XPos(2), 0, ClothesIntention.None, StylePreference.Feminine, ColorScheme.Hair, ColorScheme.Pastel) { Ages = AgeGroup.Child, Icon = Set.RetroFurniture.Icon() });
        Register(new("PermChild", ClothesLayer.Hair, hair, XPos(), 0, ClothesIntention.None, StylePreference.Feminine, ColorScheme.Hair) { Ages = AgeGroup.Child, Icon = Set.RetroFurniture.Icon() });
        Register(new("BeehiveHairChild", ClothesLayer.Hair, hair, XPos(), 0, ClothesIntention.None, StylePreference.Feminine, ColorScheme.Hair) { Ages = AgeGroup.Child, Icon = Set.RetroFurniture.Icon() });
        Register(new("FeatheredHairChild", ClothesLayer.Hair, hair, XPos(), 0, ClothesIntention.None, StylePreference.Feminine, ColorScheme.Hair) { Ages = AgeGroup.Child, Icon = Set.RetroFurniture.Icon() });
        Register(new("TulipHairChild", ClothesLayer.Hair, hair, XPos(2), 0, ClothesIntention.None, StylePreference.Feminine, ColorScheme.Hair, ColorScheme.Pastel) { Ages = AgeGroup.Child, Icon = Set.RetroFurniture.Icon() });
        Register(new("LongBandHairChild", ClothesLayer.Hair, hair, XPos(2), 0, ClothesIntention.None, StylePreference.Feminine, ColorScheme.Hair, ColorScheme.Pastel) { Ages = AgeGroup.Child, Icon = Set.RetroFurniture.Icon() });


        // The baby sheet restarts at 0. Its five single-color styles sit at 0, 4, 8, 12 and 16.
        hair = ClothesTextures[(AgeGroup.Baby, ClothesLayer.Hair)];
        x = 0;
        // Baby styles set Ages to Baby and are all Neutral, so none is tied to a style preference.
        Register(new("Hair1Baby", ClothesLayer.Hair, hair, XPos(), 0, ClothesIntention.None, StylePreference.Neutral, ColorScheme.Hair) { Ages = AgeGroup.Baby });
        Register(new("Hair2Baby", ClothesLayer.Hair, hair, XPos(), 0, ClothesIntention.None, StylePreference.Neutral, ColorScheme.Hair) { Ages = AgeGroup.Baby });
        Register(new("BowlCutBaby", ClothesLayer.Hair, hair, XPos(), 0, ClothesIntention.None, StylePreference.Neutral, ColorScheme.Hair) { Ages = AgeGroup.Baby });
        Register(new("CurlyBaby", ClothesLayer.Hair, hair, XPos(), 0, ClothesIntention.None, StylePreference.Neutral, ColorScheme.Hair) { Ages = AgeGroup.Baby });
        Register(new("BigAfroBaby", ClothesLayer.Hair, hair, XPos(), 0, ClothesIntention.None, StylePreference.Neutral, ColorScheme.Hair) { Ages = AgeGroup.Baby });

        // Hands out texture start points in call order. It returns the current x as (x, 0) and
        // then advances x by four columns per color layer, so the next call lands just past this
        // entry's strips. For example, with x at 28, XPos(2) returns (28, 0) and leaves x at 36.
        Point XPos(int layerAmount = 1) {
            // The y coordinate is always 0, so every entry's start point lies on the first row of
            // its sheet's point-keyed dictionary.
            var ret = new Point(x, 0);
            // The point is built before x is incremented, so the caller gets the start of its own
            // strips, not the next entry's.
            x += layerAmount * 4;
            return ret;
        }
    }
}
