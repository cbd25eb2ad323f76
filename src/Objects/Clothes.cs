using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;
using MLEM.Data;
using MLEM.Data.Json;
using MLEM.Extensions;
using MLEM.Misc;
using MLEM.Textures;
using Newtonsoft.Json;
using TinyLife.Emotions;
using TinyLife.Utilities;
using static TinyLife.Utilities.TextureHandler;
using EnumHelper = DynamicEnums.EnumHelper;
using Extensions = TinyLife.Utilities.Extensions;

namespace TinyLife.Objects {
	/// <summary>
	/// Clothes define the unique looks of <see cref="Person"/>s. Clothes are generally put into <see cref="Outfit"/>s, which are then put on <see cref="Person"/>s and can be changed around.
	/// </summary>
	[JsonConverter(typeof(StaticJsonConverter<Clothes>), typeof(Clothes), nameof(PrivateTypes))]
	public partial class Clothes : IEmotionSource {
		/// <summary>
		/// The default value of <see cref="RandomWeight"/>, which prefers clothes whose intentions overlap with the intentions of the <see cref="Outfit"/>.
		/// </summary>
		private static float DefaultRandomWeight(Clothes clothes, Outfit outfit) => (outfit.Intentions & clothes.Intentions) != 0 ? 3 : 1;

		/// <summary>
		/// The backing collection of <see cref="Types"/>
		/// </summary>
		private static readonly Dictionary<string, Clothes> PrivateTypes = new Dictionary<string, Clothes>();
		/// <summary>
		/// A dictionary of all registered <see cref="Clothes"/>, mapping their name to the <see cref="Clothes"/> instance. This is a read-only view into the <see cref="Clothes"/>, meaning that all of them will update automatically.
		/// </summary>
		public static readonly ReadOnlyDictionary<string, Clothes> Types = new ReadOnlyDictionary<string, Clothes>(PrivateTypes);

		/// <summary>
		/// All clothes layers, as an array for performance reasons
		/// </summary>
		public static readonly ClothesLayer[] Layers = EnumHelper.GetValues<ClothesLayer>();
		/// <summary>
		/// All clothes intentions, as an array for performance reasons
		/// </summary>
		public static readonly ClothesIntention[] AllIntentions = EnumHelper.GetValues<ClothesIntention>();
		/// <summary>
		/// All style preferences, as an array for performance reasons
		/// </summary>
		public static readonly StylePreference[] StylePreferences = EnumHelper.GetValues<StylePreference>();
		/// <summary>
		/// The reference price for clothes.
		/// </summary>
		public const int ReferencePrice = 50;

		/// <summary>
		/// Registers the adult and child accessory layers. Each texture group restarts its x
		/// counter at 0, because every layer and age group reads from its own texture dictionary.
		/// </summary>
		private static void RegisterAccessories() {
			// The indexer throws KeyNotFoundException if this (age, layer) pair has no texture
			// entry, and because that happens inside the static constructor the whole Clothes type
			// then fails to initialize.
			var accessories = ClothesTextures[(AgeGroup.Adult, ClothesLayer.Accessories)];
			var x = 0;
			// XPos is called as an argument, so each item takes the current x before the counter
			// moves on. The first item here starts at 0 and the second at 4.
			Register(new Clothes("PlainScarf", ClothesLayer.Accessories, accessories, XPos(), 15, ClothesIntention.Party | ClothesIntention.Winter, StylePreference.Neutral, ColorScheme.Flannel));
			Register(new Clothes("Necklace", ClothesLayer.Accessories, accessories, XPos(), 10, ClothesIntention.Party | ClothesIntention.Formal, StylePreference.Feminine, ColorScheme.Jewelery) { Icon = Set.ChildClothes.Icon() });

			var headAccessories = ClothesTextures[(AgeGroup.Adult, ClothesLayer.HeadAccessories)];
			x = 0;
			// The top hat takes XPos(3), three color layers that are 4 units wide each. It spans x
			// 0..11, and the next item starts at 12.
			Register(new Clothes("TopHat", ClothesLayer.HeadAccessories, headAccessories, XPos(3), 200, ClothesIntention.Formal | ClothesIntention.Winter, StylePreference.Masculine, ColorScheme.Modern, ColorScheme.Grays, ColorScheme.White));
			// Hiding the Hair layer stops hair from being drawn through the headscarf.
			Register(new Clothes("SimpleHeadscarf", ClothesLayer.HeadAccessories, headAccessories, XPos(), 100, ClothesIntention.None, StylePreference.Feminine, ColorScheme.Pastel) { LayersToHide = ClothesLayer.Hair });
			Register(new Clothes("ShortHeadscarf", ClothesLayer.HeadAccessories, headAccessories, XPos(), 80, ClothesIntention.None, StylePreference.Feminine, ColorScheme.Pastel) { LayersToHide = ClothesLayer.Hair });
			// The helmet leans hard toward outfits that carry the Safety intention, with weight
			// 20, and stays nearly absent from other outfits, with weight 0.1. Both values replace
			// the default 3/1 weighting.
			Register(new Clothes("Helmet", ClothesLayer.HeadAccessories, headAccessories, XPos(), 120, ClothesIntention.Work | ClothesIntention.Safety, StylePreference.Neutral, ColorScheme.Grays, ColorScheme.Grays) { Icon = Set.ChildClothes.Icon(), RandomWeight = (_, o) => o.Intentions.HasFlag(ClothesIntention.Safety) ? 20 : 0.1f });

			headAccessories = ClothesTextures[(AgeGroup.Child, ClothesLayer.HeadAccessories)];
			x = 0;
			// The child helmet uses the same Safety preference as the adult one, but its fallback
			// weight is 0.25, which makes it a little more likely outside Safety outfits.
			Register(new Clothes("HelmetChild", ClothesLayer.HeadAccessories, headAccessories, XPos(2), 100, ClothesIntention.Work | ClothesIntention.Safety, StylePreference.Neutral, ColorScheme.Grays, ColorScheme.Grays) { Ages = AgeGroup.Child, Icon = Set.ChildClothes.Icon(), RandomWeight = (c, o) => o.Intentions.HasFlag(ClothesIntention.Safety) ? 20 : 0.25f });
			Register(new Clothes("BowChild", ClothesLayer.HeadAccessories, headAccessories, XPos(), 5, ClothesIntention.Party | ClothesIntention.Formal | ClothesIntention.Summer, StylePreference.Feminine, ColorScheme.Pastel) { Ages = AgeGroup.Child, Icon = Set.ChildClothes.Icon() });
			Register(new Clothes("BandannaChild", ClothesLayer.HeadAccessories, headAccessories, XPos(), 5, ClothesIntention.Everyday | ClothesIntention.Party | ClothesIntention.Workout, StylePreference.Masculine, ColorScheme.Modern) { Ages = AgeGroup.Child, Icon = Set.ChildClothes.Icon() });


			var faceAccessories = ClothesTextures[(AgeGroup.Adult, ClothesLayer.FaceAccessories)];
			x = 0;
			Register(new Clothes("Glasses", ClothesLayer.FaceAccessories, faceAccessories, XPos(2), 40, ClothesIntention.None, StylePreference.Neutral, ColorScheme.White, ColorScheme.Grays) { Icon = Set.ChildClothes.Icon() });
			Register(new Clothes("Shades", ClothesLayer.FaceAccessories, faceAccessories, XPos(), 25, ClothesIntention.Summer, StylePreference.Neutral, ColorScheme.White) { Icon = Set.ChildClothes.Icon() });

			faceAccessories = ClothesTextures[(AgeGroup.Child, ClothesLayer.FaceAccessories)];
			x = 0;
			Register(new Clothes("GlassesChild", ClothesLayer.FaceAccessories, faceAccessories, XPos(2), 30, ClothesIntention.None, StylePreference.Neutral, ColorScheme.White, ColorScheme.Grays) { Ages = AgeGroup.Child, Icon = Set.ChildClothes.Icon() });
			Register(new Clothes("ShadesChild", ClothesLayer.FaceAccessories, faceAccessories, XPos(), 15, ClothesIntention.Summer, StylePreference.Neutral, ColorScheme.White) { Ages = AgeGroup.Child, Icon = Set.ChildClothes.Icon() });


			var armAccessories = ClothesTextures[(AgeGroup.Adult, ClothesLayer.ArmAccessories)];
			x = 0;
			// Each of the bracelet's two color layers is offered both the Jewelery and Transparent
			// schemes combined with +. Transparent gives each layer a way to be left empty.
			Register(new Clothes("Bracelet", ClothesLayer.ArmAccessories, armAccessories, XPos(2), 10, ClothesIntention.Everyday | ClothesIntention.Formal | ClothesIntention.Summer, StylePreference.Feminine, ColorScheme.Jewelery + ColorScheme.Transparent, ColorScheme.Jewelery + ColorScheme.Transparent) { Icon = Set.ChildClothes.Icon() });
			Register(new Clothes("Gloves", ClothesLayer.ArmAccessories, armAccessories, XPos(2), 5, ClothesIntention.Winter, StylePreference.Neutral, ColorScheme.Grays + ColorScheme.Transparent, ColorScheme.Grays + ColorScheme.Transparent) { Icon = Set.ChildClothes.Icon() });

			armAccessories = ClothesTextures[(AgeGroup.Child, ClothesLayer.ArmAccessories)];
			x = 0;
			Register(new Clothes("BraceletChild", ClothesLayer.ArmAccessories, armAccessories, XPos(2), 5, ClothesIntention.Everyday | ClothesIntention.Summer, StylePreference.Feminine, ColorScheme.Modern + ColorScheme.Transparent, ColorScheme.Modern + ColorScheme.Transparent) { Ages = AgeGroup.Child, Icon = Set.ChildClothes.Icon() });

			// This gives the texture start for the next item and moves x forward by 4 for each
			// color layer. Two calls, XPos(2) and then XPos(), return x=0 and then x=8. Every
			// Register method repeats this helper, so these widths must match the sheet layout.
			Point XPos(int layerAmount = 1) {
				var ret = new Point(x, 0);
				x += layerAmount * 4;
				return ret;
			}
		}

		/// <summary>
		/// The body textures begin at x=4 rather than 0, so skin, eyes and arms sit at 4, 8 and 12
		/// in every age group's sheet.
		/// </summary>
		private static void RegisterBody() {
			var body = ClothesTextures[(AgeGroup.Adult, ClothesLayer.Body)];
			var x = 4;
			Register(new Clothes("DefaultSkin", ClothesLayer.Body, body, XPos(), 0, ClothesIntention.None, StylePreference.Neutral, ColorScheme.Skin));
			// Eyes and arms are registered under their own layers but share the Body texture
			// dictionary, so they advance the same x counter.
			Register(new Clothes("DefaultEyes", ClothesLayer.Eyes, body, XPos(), 0, ClothesIntention.None, StylePreference.Neutral, ColorScheme.Eyes));
			Register(new Clothes("DefaultArms", ClothesLayer.Arms, body, XPos(), 0, ClothesIntention.None, StylePreference.Neutral, ColorScheme.Skin));

			body = ClothesTextures[(AgeGroup.Child, ClothesLayer.Body)];
			x = 4;
			Register(new Clothes("DefaultSkinChild", ClothesLayer.Body, body, XPos(), 0, ClothesIntention.None, StylePreference.Neutral, ColorScheme.Skin) { Ages = AgeGroup.Child });
			Register(new Clothes("DefaultEyesChild", ClothesLayer.Eyes, body, XPos(), 0, ClothesIntention.None, StylePreference.Neutral, ColorScheme.Eyes) { Ages = AgeGroup.Child });
			Register(new Clothes("DefaultArmsChild", ClothesLayer.Arms, body, XPos(), 0, ClothesIntention.None, StylePreference.Neutral, ColorScheme.Skin) { Ages = AgeGroup.Child });

			body = ClothesTextures[(AgeGroup.Baby, ClothesLayer.Body)];
			x = 4;
			Register(new Clothes("DefaultSkinBaby", ClothesLayer.Body, body, XPos(), 0, ClothesIntention.None, StylePreference.Neutral, ColorScheme.Skin) { Ages = AgeGroup.Baby });
			Register(new Clothes("DefaultEyesBaby", ClothesLayer.Eyes, body, XPos(), 0, ClothesIntention.None, StylePreference.Neutral, ColorScheme.Eyes) { Ages = AgeGroup.Baby });
			Register(new Clothes("DefaultArmsBaby", ClothesLayer.Arms, body, XPos(), 0, ClothesIntention.None, StylePreference.Neutral, ColorScheme.Skin) { Ages = AgeGroup.Baby });

			Point XPos(int layerAmount = 1) {
				var ret = new Point(x, 0);
				x += layerAmount * 4;
				return ret;
			}
		}

		/// <summary>
		/// The order of these calls sets the order in which entries are inserted into PrivateTypes.
		/// If any two calls used the same name, Register would throw and the static initializer
		/// would fail.
		/// </summary>
		static Clothes() {
			RegisterBody();
			RegisterTops();
			RegisterPants();
			RegisterShoes();
			RegisterAccessories();
			RegisterHair();
		}

		/// <summary>
		/// The icon to display in UI for this clothes item
		/// </summary>
		public TextureRegion? Icon { get; init; }
		/// <summary>
		/// Whether these clothes cannot be bought / costed in any way in shops or carts. They can still be worn using RNG.
		/// </summary>
		public bool NonBuyable { get; init; } = false;
		/// <summary>
		/// The age group for these clothes. Will only show up for this age group, and cannot ever be worn by those outside the age group
		/// </summary>
		public AgeGroup Ages { get; init; } = AgeGroup.Adult;

		/// <summary>
		/// The function to get depth for these clothes, split between the tuple values of the parameter for [pose, direction, arm offset]
		/// </summary>
		public Func<(Pose, Direction2, int), float> DepthFunction { get; init; }
		/// <summary>
		/// The layer from which <see cref="Person"/>s should get the <see cref="Texture"/> variation for this clothes layer, instead of the wearing layer.
		/// </summary>
		public ClothesLayer? TextureBehaviorLayer { get; init; }
		/// <summary>
		/// Function that evaluates how likely it should be that these clothes get picked up, where 0 is never pick this, and > 0 are weights for weighted averages
		/// </summary>
		public Func<Clothes, Outfit, float> RandomWeight { get; init; }
		/// <summary>
		/// Function that evaluates how likely it should be that these clothes get picked up with the <see cref="ColorScheme"/> specified in the parameters, where 0 is never pick this, and > 0 are weights for weighted averages.
		/// The default result returns values based on the <see cref="Layer"/> and the index of the color.
		/// </summary>
		public Func<Clothes, ColorScheme, int, float> RandomColorWeight { get; init; }
		/// <summary>
		/// Function that evaluates whether these clothes are incompatible with the given clothes. Functions need to be symmetric, this does not check for that.
		/// </summary>
		public Func<Clothes, Clothes, bool>? IsIncompatible { get; init; }
		/// <summary>
		/// The clothes layers that should be hidden when wearing these clothes.
		/// </summary>
		public ClothesLayer LayersToHide { get; init; }
		/// <summary>
		/// Describes these clothes as a string.
		/// </summary>
		public Action<Clothes, Person, List<string>>? Description { get; init; }
		/// <summary>
		/// The string describing the source of these clothes.
		/// </summary>
		public string SourceString => Localization.Get(LnCategory.Ui, "ClothesSource", Localization.Get(LnCategory.Clothes, Name));
		/// <summary>
		/// The name of these clothes.
		/// </summary>
		public readonly string Name;
		/// <summary>
		/// The layer these clothes are for.
		/// </summary>
		public readonly ClothesLayer Layer;
		/// <summary>
		/// The textures for these clothes. This texture includes each color layer, each the size of a <see cref="Person"/>'s bounding box.
		/// </summary>
		public readonly IReadOnlyDictionary<Point, TextureRegion> Textures;
		/// <summary>
		/// The start of the texture mapping for these clothes. This is the position in the <see cref="Textures"/> that these are mapped to.
		/// </summary>
		public readonly Point TextureRegion;
		/// <summary>
		/// The color schemes that can be applied to each layer of these clothes. A maximum of four layers are supported.
		/// </summary>
		public readonly ColorScheme[] Colors;
		/// <summary>
		/// The base price of these clothes. This is the base money that will be sold to / is needed to buy these clothes.
		/// </summary>
		public readonly float Price;
		/// <summary>
		/// The intentions these clothes should be used for.
		/// </summary>
		public readonly ClothesIntention Intentions;
		/// <summary>
		/// The feminine/masculine style preference for these clothes. Will generally only show up in shops for the matching gender of the customer.
		/// </summary>
		public readonly StylePreference StylePreference;

		/// <summary>
		/// Creates a new instance of the <see cref="Clothes"/>. The new instance <b>MUST</b> be registered using <see cref="Register"/>, in order to show up in-game. It is generally simpler to just create a <b>new instance</b> of the <in>Register</in> call. You don't need to reference the returned instance.
		/// </summary>
		/// <param name="name">The name of these clothes.</param>
		/// <param name="layer">The layer these clothes are for.</param>
		/// <param name="textures">The textures for these clothes. This texture includes each color layer, each the size of a <see cref="Person"/>'s bounding box.</param>
		/// <param name="textureRegion">The start of the texture mapping for these clothes. This is the position in the <see cref="Textures"/> that these are mapped to.</param>
		/// <param name="price">the base price of these clothes. This is the base money that will be sold to / is needed to buy these clothes.</param>
		/// <param name="intentions">The intentions these clothes should be used for.</param>
		/// <param name="stylePreference">The feminine/masculine style preference for these clothes. Will generally only show up in shops for the matching gender of the customer.</param>
		/// <param name="colors">The color schemes that can be applied to each layer of these clothes. A maximum of four layers are supported.</param>
		/// <exception cref="ArgumentException">The argument was in any way invalid.</exception>
		public Clothes(string name, ClothesLayer layer, IReadOnlyDictionary<Point, TextureRegion> textures, Point textureRegion, float price, ClothesIntention intentions, StylePreference stylePreference, params ColorScheme[] colors) {
			// An undefined layer value is rejected here, so the layer-based defaults set below
			// always match a real ClothesLayer.
			if (!Enum.IsDefined(layer))
				throw new ArgumentException($"Clothes {name} cannot use undefined clothes layer {layer}");
			// Name is assigned between two identical checks. The second check can only fail if the
			// first one has already thrown.
			this.Name = name;
			if (!Enum.IsDefined(layer))
				throw new ArgumentException(null, nameof(layer));
			this.Layer = layer;
			this.Textures = textures;
			this.TextureRegion = textureRegion;
			this.Colors = colors;
			this.Price = price;
			this.Intentions = intentions;
			this.StylePreference = stylePreference;
			// This default depth depends only on the layer and ignores pose, direction and arm
			// offset. Shoes for babies override it with a fixed depth.
			this.DepthFunction = _ => Layer.GetDepth();
			// Color indices at or below the cutoff get the full weight of 1, and higher indices
			// are damped. For hair, index 17 weighs 1 and index 18 weighs 0.1. Skin cuts off after
			// 31 with a weight of 0.01, and eyes cut off after 6 with a weight of 0.1.
			this.RandomColorWeight = layer switch {
				ClothesLayer.Hair or ClothesLayer.FacialHair => (_, _, i) => i <= 17 ? 1 : 0.1f,
				ClothesLayer.Body or ClothesLayer.Arms => (_, _, i) => i <= 31 ? 1 : 0.01f,
				ClothesLayer.Eyes => (_, _, i) => i <= 6 ? 1 : 0.1f,
				_ => (_, _, _) => 1,
			};
			// Set last so that callers can replace it with an object initializer after the
			// constructor has run.
			this.RandomWeight = DefaultRandomWeight;
		}

		/// <summary>
		/// Gets the value of <see cref="Description"/> for <paramref name="person"/> as an enumerable of strings, derived from <see cref="Intentions"/> and then the custom value of <see cref="Description"/>.
		/// </summary>
		public IEnumerable<string> GetDescription(Person person) {
			// Lines derived from intentions come first. The custom Description delegate may then
			// add to the same list or change it.
			List<string> desc = new(Intentions.GetDescription(person.Age));
			this.Description?.Invoke(this, person, desc);
			return desc;
		}
		/// <summary>
		/// Checks whether the given two clothes are compatible with each other, respecting <see cref="Clothes.IsIncompatible"/>.
		/// </summary>
		public static bool AreCompatible(Clothes clothes, Clothes other) => clothes.IsIncompatible?.Invoke(clothes, other) != true && other.IsIncompatible?.Invoke(other, clothes) != true;

		/// <summary>
		/// Registers the given <see cref="Clothes"/> instance, adding it to the list of <see cref="Types"/>. The argument will be returned as return value, for easier partial instantiation.
		/// </summary>
		/// <exception cref="ArgumentException">A <see cref="Clothes"/> with that name is already registered.</exception>
		public static Clothes Register(Clothes clothes) {
			// The name check runs before Add, and Add throws ArgumentException on a duplicate
			// name, so the catalogue never keeps two entries under one key.
			SaveHandler.EnsureModdedName(clothes.Name);
			PrivateTypes.Add(clothes.Name, clothes);
			return clothes;
		}
	}
}
