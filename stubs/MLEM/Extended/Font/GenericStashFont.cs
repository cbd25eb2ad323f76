// Part of the replacement for the MLEM library, written from the game's calls: a GenericFont over FontStashSharp.
using FontStashSharp;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Font;

namespace MLEM.Extended.Font;

/// <summary>A <see cref="GenericFont"/> that measures and draws with FontStashSharp's <see cref="SpriteFontBase"/>.</summary>
public class GenericStashFont : GenericFont {

    public readonly SpriteFontBase Font;
    private readonly GenericStashFont bold;
    private readonly GenericStashFont italic;

    public override GenericFont Bold => this.bold ?? this;
    public override GenericFont Italic => this.italic ?? this;
    public override float LineHeight => this.Font.LineHeight;

    public GenericStashFont(SpriteFontBase font, SpriteFontBase bold = null, SpriteFontBase italic = null) {
        this.Font = font;
        if (bold != null)
            this.bold = new GenericStashFont(bold);
        if (italic != null)
            this.italic = new GenericStashFont(italic);
    }

    protected override float MeasureLineWidth(string line) {
        return line.Length <= 0 ? 0 : this.Font.MeasureString(line).X;
    }

    public override void DrawString(SpriteBatch batch, string text, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth) {
        if (!string.IsNullOrEmpty(text))
            this.Font.DrawText(batch, text, position, color, rotation, origin, new Vector2(scale), layerDepth);
    }

}
