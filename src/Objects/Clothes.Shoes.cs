/*
 * Registers sneakers, boots, flip-flops and socks for adults, children and babies into the shared
 * Clothes registry, with one texture sheet per age group. Each block resets x, and XPos allocates
 * start columns in registration order, four per color layer. The baby socks also override the
 * default depth function.
 */
using Microsoft.Xna.Framework;
using MLEM.Extensions;
using MLEM.Textures;
using TinyLife.Utilities;
using static TinyLife.Utilities.TextureHandler;

namespace TinyLife.Objects;

public partial class Clothes {
    private static void RegisterShoes() {
        var shoes = ClothesTextures[(AgeGroup.Adult, ClothesLayer.Shoes)];
        var x = 0;
        // SimpleSneakers starts at column 0. Its Everyday and Workout flags give it weight 3 in
        // outfits with either intention and 1 otherwise.
        Register(new("SimpleSneakers", ClothesLayer.Shoes, shoes, XPos(), 50, ClothesIntention.Everyday | ClothesIntention.Workout, StylePreference.Neutral, ColorScheme.WarmDark));
        // Two color schemes take two strips, so WorkoutShoes starts at 4 and WorkBoots1 at 12, not
        // 8.
        Register(new("WorkoutShoes", ClothesLayer.Shoes, shoes, XPos(2), 55, ClothesIntention.Workout | ClothesIntention.Summer, StylePreference.Neutral, ColorScheme.Modern, ColorScheme.Grays) { Icon = Set.Workout.Icon() });
        Register(new("WorkBoots1", ClothesLayer.Shoes, shoes, XPos(), 75, ClothesIntention.Winter | ClothesIntention.Work, StylePreference.Neutral, ColorScheme.WarmDark) { Icon = Set.Woodworking.Icon() });
        Register(new("WorkBoots2", ClothesLayer.Shoes, shoes, XPos(), 75, ClothesIntention.Winter | ClothesIntention.Work, StylePreference.Neutral, ColorScheme.WarmDark) { Icon = Set.Woodworking.Icon() });
        // FlipFlops carries only Summer, so it gets weight 3 only in outfits whose intentions
        // include Summer.
        Register(new("FlipFlops", ClothesLayer.Shoes, shoes, XPos(), 15, ClothesIntention.Summer, StylePreference.Neutral, ColorScheme.Pastel) { Icon = Set.ChildClothes.Icon() });

        shoes = ClothesTextures[(AgeGroup.Child, ClothesLayer.Shoes)];
        // The child sheet restarts at 0. SimpleSneakersChild, SimpleBootsChild, RubberBootsChild
        // and FlipFlopsChild sit at 0, 4, 8 and 12.
        x = 0;
        Register(new("SimpleSneakersChild", ClothesLayer.Shoes, shoes, XPos(), 35, ClothesIntention.Everyday | ClothesIntention.Workout, StylePreference.Neutral, ColorScheme.WarmDark) { Ages = AgeGroup.Child });
        Register(new("SimpleBootsChild", ClothesLayer.Shoes, shoes, XPos(), 50, ClothesIntention.Everyday | ClothesIntention.Winter | ClothesIntention.Work, StylePreference.Neutral, ColorScheme.Modern) { Ages = AgeGroup.Child, Icon = Set.ChildClothes.Icon() });
        Register(new("RubberBootsChild", ClothesLayer.Shoes, shoes, XPos(), 45, ClothesIntention.Everyday | ClothesIntention.Winter, StylePreference.Neutral, ColorScheme.Modern) { Ages = AgeGroup.Child, Icon = Set.ChildClothes.Icon() });
        Register(new("FlipFlopsChild", ClothesLayer.Shoes, shoes, XPos(), 10, ClothesIntention.Summer, StylePreference.Neutral, ColorScheme.Pastel) { Ages = AgeGroup.Child, Icon = Set.ChildClothes.Icon() });

        shoes = ClothesTextures[(AgeGroup.Baby, ClothesLayer.Shoes)];
        x = 0;
        // DepthFunction replaces the constructor default, Layer.GetDepth(), with a constant 1.5
        // that ignores pose, direction and arm offset. Pastel + ModernShort is one argument, so
        // XPos() takes one step.
        Register(new("SimpleSocksBaby", ClothesLayer.Shoes, shoes, XPos(), 5, ClothesIntention.Everyday | ClothesIntention.Winter, StylePreference.Neutral, ColorScheme.Pastel + ColorScheme.ModernShort) { Ages = AgeGroup.Baby, DepthFunction = _ => 1.5f });
        // StripedSocksBaby starts at 4 and takes two strips for its two schemes, leaving x at 12.
        Register(new("StripedSocksBaby", ClothesLayer.Shoes, shoes, XPos(2), 5, ClothesIntention.Everyday | ClothesIntention.Winter, StylePreference.Neutral, ColorScheme.Pastel, ColorScheme.Modern) { Ages = AgeGroup.Baby, DepthFunction = _ => 1.5f });

        // Returns the current column as (x, 0) and then advances x by four per requested layer.
        Point XPos(int layerAmount = 1) {
            var ret = new Point(x, 0);
            x += layerAmount * 4;
            return ret;
        }
    }
}
