// Part of the replacement for the MLEM library, written from the game's calls: the formatter's built-in codes.
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Extensions;
using MLEM.Font;
using MLEM.Textures;

namespace MLEM.Formatting.Codes;

/// <summary>&lt;b&gt; and &lt;i&gt;: the bold or italic variant of the font.</summary>
internal sealed class FontCode : Code {

    private readonly Func<GenericFont, GenericFont> font;

    public FontCode(Match match, Regex regex, string tag, Func<GenericFont, GenericFont> font) : base(match, regex) {
        this.Tag = tag;
        this.font = font;
    }

    public override GenericFont GetFont(GenericFont defaultFont) => this.font(defaultFont);

}

/// <summary>&lt;c Name&gt; or &lt;c #RRGGBB&gt;: a text colour.</summary>
internal sealed class ColorCode : Code {

    private readonly Color color;

    private ColorCode(Match match, Regex regex, Color color) : base(match, regex) {
        this.Tag = "c";
        this.color = color;
    }

    public override Color? GetColor(Color defaultColor) => this.color;

    /// <summary>Creates the code, or returns null (leaving the text as it is) if the colour is unknown.</summary>
    public static Code Create(Match match, Regex regex) {
        var value = match.Groups[1].Value;
        if (value.StartsWith('#')) {
            var hex = value[1..];
            if ((hex.Length == 6 || hex.Length == 8) && uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var num)) {
                var a = hex.Length == 8 ? (int) (num >> 24) & 0xFF : 255;
                return new ColorCode(match, regex, new Color((int) (num >> 16) & 0xFF, (int) (num >> 8) & 0xFF, (int) num & 0xFF, a));
            }
            return null;
        }
        var prop = typeof(Color).GetProperty(value, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
        return prop?.PropertyType == typeof(Color) ? new ColorCode(match, regex, (Color) prop.GetValue(null)) : null;
    }

}

/// <summary>&lt;u&gt; and &lt;st&gt;: a line under or through the text.</summary>
internal sealed class LineCode : Code {

    private readonly float height;

    public LineCode(Match match, Regex regex, string tag, float height) : base(match, regex) {
        this.Tag = tag;
        this.height = height;
    }

    public override void DrawDecoration(SpriteBatch batch, Vector2 pos, float width, GenericFont font, Color color, float scale, float depth) {
        var thickness = Math.Max(1, font.LineHeight / 16 * scale);
        batch.Draw(batch.GetBlankTexture(), new Vector2(pos.X, pos.Y + font.LineHeight * this.height * scale - thickness / 2), null, color, 0, Vector2.Zero, new Vector2(width, thickness), SpriteEffects.None, depth);
    }

}

/// <summary>&lt;i Name&gt;: an inline image registered with <see cref="TextFormatter.AddImage"/>, one line high.</summary>
internal sealed class ImageCode : Code {

    private readonly TextureRegion image;

    public ImageCode(Match match, Regex regex, TextureRegion image) : base(match, regex) {
        this.image = image;
    }

    public override bool EndsHere(Code other) => true;

    public override float GetSelfWidth(GenericFont font) {
        return font.LineHeight * this.image.Width / Math.Max(1, this.image.Height) + font.LineHeight / 8;
    }

    public override void DrawSelf(GameTime time, SpriteBatch batch, Token token, Vector2 pos, GenericFont font, Color color, float scale, float depth) {
        var size = font.LineHeight * scale / Math.Max(1, this.image.Height);
        batch.Draw(this.image.Texture, pos, this.image.Area, Color.White * (color.A / 255F), 0, Vector2.Zero, size, SpriteEffects.None, depth);
    }

}

/// <summary>A closing tag such as &lt;/b&gt;: it ends the codes with the same tag.</summary>
internal sealed class EndCode : Code {

    public EndCode(Match match, Regex regex) : base(match, regex) {
        this.Tag = match.Groups[1].Value;
    }

    public override bool EndsHere(Code other) => true;

}
