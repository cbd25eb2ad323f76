/*
 * Keeps a registry of emote images, each tagged with EmoteCategory flags. The static constructor
 * registers the built-in set from cells of the emote sprite sheet, and Register can add more
 * later. GetEmotes filters the registry to emotes sharing any requested flag, and GetRandomEmote
 * picks one of those. Draw renders a bubble background first, then the emote icon on top of it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DynamicEnums;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Extensions;
using MLEM.Textures;
using TinyLife.Objects;
using TinyLife.Utilities;
using TinyLife.World;
using Random = System.Random;

namespace TinyLife.Actions;

public class Emote
{
    /// <summary>
    /// Shared registry filled by the static constructor and by Register. Nothing removes entries,
    /// and registration order is preserved.
    /// </summary>
    private static readonly List<Emote> Emotes = new();
    /// <summary>
    /// A dedicated System.Random instance (aliased at the top of the file) used only for picking
    /// emotes.
    /// </summary>
    private static readonly Random Random = new();

    public readonly TextureRegion Texture;
    /// <summary>
    /// An emote matches a lookup when any of these flags overlaps the requested ones.
    /// </summary>
    public readonly EmoteCategory Categories;

    private Emote(TextureRegion texture, EmoteCategory categories)
    {
        this.Texture = texture;
        this.Categories = categories;
    }

    /// <summary>
    /// The background cell is (1,0) when thought is true and (0,0) otherwise. The icon is drawn
    /// after it with a 0.01 depth offset so it layers above the background.
    /// </summary>
    public void Draw(Map map, Vector2 depthPos, float floor, SpriteBatch batch, Vector2 drawPos, bool thought, ParentInfo parent = default)
    {
        TextureRegion background = TextureHandler.EmoteTexture[new Point(thought ? 1 : 0, 0)];
        MapObject.DrawColumns(map, depthPos, floor, batch, drawPos, background, Color.White, 1f, new Point(1), null, true, parent, 0f, SpriteEffects.None, true);
        MapObject.DrawColumns(map, depthPos, floor, batch, drawPos, this.Texture, Color.White, 1f, new Point(1), null, true, parent, 0.01f, SpriteEffects.None, true);
    }

    /// <summary>
    /// The filtered sequence is copied into an array, and one entry is chosen with the shared
    /// Random.
    /// </summary>
    public static Emote GetRandomEmote(EmoteCategory possibleCategories)
        => Random.GetRandomEntry(Emote.GetEmotes(possibleCategories).ToArray());

    /// <summary>
    /// Evaluated lazily. Because it uses HasAnyFlags, asking for Food | Travel returns emotes
    /// tagged with either flag.
    /// </summary>
    public static IEnumerable<Emote> GetEmotes(EmoteCategory possibleCategories)
        => Emote.Emotes.Where(e => e.Categories.HasAnyFlags(possibleCategories));

    /// <summary>
    /// The constructor is private, so this is the only way to create an emote. Each one becomes
    /// available to every later lookup, and duplicates are not checked.
    /// </summary>
    public static Emote Register(TextureRegion texture, EmoteCategory categories)
    {
        Emote emote = new(texture, categories);
        Emote.Emotes.Add(emote);
        return emote;
    }

    /// <summary>
    /// Registers 43 emotes from sprite-sheet rows 0 to 5. Cells (0,0) and (1,0) are the backgrounds
    /// used by Draw, so registration starts at (2,0).
    /// </summary>
    static Emote()
    {
        Register(TextureHandler.EmoteTexture[new Point(2, 0)], EmoteCategory.General | EmoteCategory.Food | EmoteCategory.Object);
        Register(TextureHandler.EmoteTexture[new Point(3, 0)], EmoteCategory.General | EmoteCategory.Food);
        Register(TextureHandler.EmoteTexture[new Point(4, 0)], EmoteCategory.General | EmoteCategory.Food);
        Register(TextureHandler.EmoteTexture[new Point(5, 0)], EmoteCategory.General | EmoteCategory.Flirty | EmoteCategory.Food);
        Register(TextureHandler.EmoteTexture[new Point(6, 0)], EmoteCategory.General | EmoteCategory.Object);
        Register(TextureHandler.EmoteTexture[new Point(7, 0)], EmoteCategory.General | EmoteCategory.Object);

        Register(TextureHandler.EmoteTexture[new Point(0, 1)], EmoteCategory.General | EmoteCategory.Object);
        Register(TextureHandler.EmoteTexture[new Point(1, 1)], EmoteCategory.General | EmoteCategory.Emotion);
        Register(TextureHandler.EmoteTexture[new Point(2, 1)], EmoteCategory.General | EmoteCategory.Travel | EmoteCategory.Object);
        Register(TextureHandler.EmoteTexture[new Point(3, 1)], EmoteCategory.General | EmoteCategory.Travel | EmoteCategory.Emotion);
        Register(TextureHandler.EmoteTexture[new Point(4, 1)], EmoteCategory.General | EmoteCategory.Travel | EmoteCategory.Unable);
        // Entries without General, such as this one, are never chosen by a lookup that asks only
        // for General.
        Register(TextureHandler.EmoteTexture[new Point(5, 1)], EmoteCategory.Negative | EmoteCategory.Unable);
        Register(TextureHandler.EmoteTexture[new Point(6, 1)], EmoteCategory.Flirty | EmoteCategory.Emotion);
        Register(TextureHandler.EmoteTexture[new Point(7, 1)], EmoteCategory.General | EmoteCategory.Flirty | EmoteCategory.Emotion);

        Register(TextureHandler.EmoteTexture[new Point(0, 2)], EmoteCategory.General | EmoteCategory.Emotion);
        Register(TextureHandler.EmoteTexture[new Point(1, 2)], EmoteCategory.Negative | EmoteCategory.Unable | EmoteCategory.Emotion);
        Register(TextureHandler.EmoteTexture[new Point(2, 2)], EmoteCategory.General | EmoteCategory.Flirty | EmoteCategory.Emotion);
        Register(TextureHandler.EmoteTexture[new Point(3, 2)], EmoteCategory.Flirty | EmoteCategory.Object);
        Register(TextureHandler.EmoteTexture[new Point(4, 2)], EmoteCategory.Negative | EmoteCategory.Emotion);
        Register(TextureHandler.EmoteTexture[new Point(5, 2)], EmoteCategory.General | EmoteCategory.Object);
        Register(TextureHandler.EmoteTexture[new Point(6, 2)], EmoteCategory.General | EmoteCategory.Object);
        Register(TextureHandler.EmoteTexture[new Point(7, 2)], EmoteCategory.General | EmoteCategory.Flirty | EmoteCategory.Object);

        Register(TextureHandler.EmoteTexture[new Point(0, 3)], EmoteCategory.General | EmoteCategory.Object);
        Register(TextureHandler.EmoteTexture[new Point(1, 3)], EmoteCategory.General | EmoteCategory.Flirty | EmoteCategory.Emotion);
        Register(TextureHandler.EmoteTexture[new Point(2, 3)], EmoteCategory.General | EmoteCategory.Travel | EmoteCategory.Object);
        Register(TextureHandler.EmoteTexture[new Point(3, 3)], EmoteCategory.General | EmoteCategory.Flirty | EmoteCategory.Food);
        Register(TextureHandler.EmoteTexture[new Point(4, 3)], EmoteCategory.General | EmoteCategory.Object);
        Register(TextureHandler.EmoteTexture[new Point(5, 3)], EmoteCategory.General | EmoteCategory.Negative | EmoteCategory.Emotion);
        Register(TextureHandler.EmoteTexture[new Point(6, 3)], EmoteCategory.General | EmoteCategory.Object | EmoteCategory.Emotion);
        Register(TextureHandler.EmoteTexture[new Point(7, 3)], EmoteCategory.General | EmoteCategory.Travel | EmoteCategory.Unable);

        Register(TextureHandler.EmoteTexture[new Point(0, 4)], EmoteCategory.General | EmoteCategory.Flirty | EmoteCategory.Emotion);
        Register(TextureHandler.EmoteTexture[new Point(1, 4)], EmoteCategory.General | EmoteCategory.Emotion);
        Register(TextureHandler.EmoteTexture[new Point(2, 4)], EmoteCategory.Negative | EmoteCategory.Emotion);
        Register(TextureHandler.EmoteTexture[new Point(3, 4)], EmoteCategory.Negative | EmoteCategory.Emotion);
        Register(TextureHandler.EmoteTexture[new Point(4, 4)], EmoteCategory.General | EmoteCategory.Flirty | EmoteCategory.Emotion);
        Register(TextureHandler.EmoteTexture[new Point(5, 4)], EmoteCategory.General | EmoteCategory.Negative | EmoteCategory.Object);
        Register(TextureHandler.EmoteTexture[new Point(6, 4)], EmoteCategory.General);
        Register(TextureHandler.EmoteTexture[new Point(7, 4)], EmoteCategory.General | EmoteCategory.Food);

        Register(TextureHandler.EmoteTexture[new Point(0, 5)], EmoteCategory.General | EmoteCategory.Negative | EmoteCategory.Emotion);
        Register(TextureHandler.EmoteTexture[new Point(1, 5)], EmoteCategory.General);
        Register(TextureHandler.EmoteTexture[new Point(2, 5)], EmoteCategory.Negative | EmoteCategory.Unable);
        Register(TextureHandler.EmoteTexture[new Point(3, 5)], EmoteCategory.General | EmoteCategory.Negative | EmoteCategory.Flirty);
        Register(TextureHandler.EmoteTexture[new Point(4, 5)], EmoteCategory.General | EmoteCategory.Object);
    }
}
