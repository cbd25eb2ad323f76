// Part of the replacement for the MLEM library, written from the game's calls.
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Font;

namespace MLEM.Formatting.Codes;

/// <summary>A formatting code found in a string by one of the <see cref="TextFormatter.Codes"/>. It applies to the text after it until it
/// <see cref="EndsHere"/>; it may take inline space (<see cref="GetSelfWidth"/>) and draw itself there (<see cref="DrawSelf"/>).</summary>
public abstract class Code {

    /// <summary>The match that created this code.</summary>
    public readonly Match Match;
    /// <summary>The regex that matched this code.</summary>
    public readonly Regex Regex;
    /// <summary>The tag a closing code (such as "b" for &lt;/b&gt;) names to end this code, or null.</summary>
    internal string Tag;

    protected Code(Match match, Regex regex) {
        this.Match = match;
        this.Regex = regex;
    }

    /// <summary>Whether this code stops applying when <paramref name="other"/> comes after it. By default, a code ends at the next code of the
    /// same kind or at its closing tag.</summary>
    public virtual bool EndsHere(Code other) {
        return other.Regex == this.Regex || (other is EndCode end && this.Tag != null && end.Tag == this.Tag);
    }

    /// <summary>The inline width this code takes up at scale 1.</summary>
    public virtual float GetSelfWidth(GenericFont font) {
        return 0;
    }

    /// <summary>Draws this code's inline content at <paramref name="pos"/>, the top left of the space it takes up.</summary>
    public virtual void DrawSelf(GameTime time, SpriteBatch batch, Token token, Vector2 pos, GenericFont font, Color color, float scale, float depth) {
    }

    /// <summary>The font the text under this code uses, or null to leave it.</summary>
    public virtual GenericFont GetFont(GenericFont defaultFont) {
        return null;
    }

    /// <summary>The colour the text under this code uses, or null to leave it.</summary>
    public virtual Color? GetColor(Color defaultColor) {
        return null;
    }

    /// <summary>Draws decorations (lines) over a piece of text this code applies to.</summary>
    public virtual void DrawDecoration(SpriteBatch batch, Vector2 pos, float width, GenericFont font, Color color, float scale, float depth) {
    }

}
