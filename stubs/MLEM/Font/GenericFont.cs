// Part of the replacement for the MLEM library, written from the game's calls.
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MLEM.Font;

/// <summary>A font that can measure and draw strings, with bold and italic variants. Sizes are in font units at scale 1.</summary>
public abstract class GenericFont {

    /// <summary>The bold variant of this font (this font itself if there is none).</summary>
    public abstract GenericFont Bold { get; }
    /// <summary>The italic variant of this font (this font itself if there is none).</summary>
    public abstract GenericFont Italic { get; }
    /// <summary>The height of one line of text at scale 1.</summary>
    public abstract float LineHeight { get; }

    /// <summary>Measures the width of a single line (no line breaks) at scale 1, trailing spaces included.</summary>
    protected abstract float MeasureLineWidth(string line);

    /// <summary>Draws the text with its top left corner at <paramref name="position"/> (minus the scaled origin).</summary>
    public abstract void DrawString(SpriteBatch batch, string text, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth);

    /// <summary>Measures the text at scale 1: the widest line by the number of lines times <see cref="LineHeight"/>.</summary>
    public Vector2 MeasureString(string text, bool ignoreTrailingSpaces = false) {
        if (string.IsNullOrEmpty(text))
            return Vector2.Zero;
        var lines = text.Split('\n');
        var width = 0F;
        foreach (var line in lines)
            width = Math.Max(width, this.MeasureLineWidth(ignoreTrailingSpaces ? line.TrimEnd(' ') : line));
        return new Vector2(width, lines.Length * this.LineHeight);
    }

    /// <summary>Word-wraps plain text so that no line is wider than <paramref name="width"/> at the given scale, only by inserting line breaks
    /// (spaces stay at the end of the line before the break); words longer than a line are split.</summary>
    public string SplitString(string text, float width, float scale) {
        var max = width / scale;
        var ret = new StringBuilder();
        foreach (var para in text.Split('\n')) {
            if (ret.Length > 0)
                ret.Append('\n');
            var line = "";
            foreach (var word in SplitKeepSpaces(para)) {
                if (word[0] != ' ' && line.Length > 0 && this.MeasureLineWidth(line + word) > max) {
                    ret.Append(line).Append('\n');
                    line = "";
                }
                line += word;
                // break words that don't fit on a line of their own
                while (line.Length > 1 && word[0] != ' ' && this.MeasureLineWidth(line) > max) {
                    var len = line.Length - 1;
                    while (len > 1 && this.MeasureLineWidth(line[..len]) > max)
                        len--;
                    ret.Append(line[..len]).Append('\n');
                    line = line[len..];
                }
            }
            ret.Append(line);
        }
        return ret.ToString();
    }

    private static IEnumerable<string> SplitKeepSpaces(string text) {
        var start = 0;
        for (var i = 1; i <= text.Length; i++) {
            if (i == text.Length || (text[i] == ' ') != (text[start] == ' ')) {
                yield return text[start..i];
                start = i;
            }
        }
    }

}
