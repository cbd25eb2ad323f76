// Part of the replacement for the MLEM library, written from the game's calls.
using System.Text;
using System.Text.RegularExpressions;
using MLEM.Formatting.Codes;
using MLEM.Textures;

namespace MLEM.Formatting;

/// <summary>How the lines of a text are aligned inside its area.</summary>
public enum TextAlignment {
    Left,
    Center,
    Right
}

/// <summary>Turns strings with formatting codes (&lt;b&gt;, &lt;i&gt;, &lt;i Image&gt;, &lt;c Color&gt;, &lt;l link&gt;, &lt;u&gt;, &lt;st&gt;, closing tags
/// and the registered <see cref="Codes"/>) into <see cref="TokenizedString"/>s, after expanding <see cref="Macros"/>. Unknown sequences stay plain text.</summary>
public class TextFormatter {

    /// <summary>Returns the text that replaces a macro's match; the result is expanded and formatted again.</summary>
    public delegate string Macro(TextFormatter formatter, Match match, Regex regex);

    /// <summary>The codes this formatter knows, in order of priority. A factory may return null to leave its match as plain text.</summary>
    public readonly Dictionary<Regex, Func<TextFormatter, Match, Regex, Code>> Codes = new();
    /// <summary>Text replacements applied before the codes are found.</summary>
    public readonly Dictionary<Regex, Macro> Macros = new();
    private readonly Dictionary<string, TextureRegion> images = new();

    public TextFormatter() {
        this.Codes.Add(new Regex("<b>"), (_, m, r) => new FontCode(m, r, "b", f => f.Bold));
        this.Codes.Add(new Regex("<i>"), (_, m, r) => new FontCode(m, r, "i", f => f.Italic));
        this.Codes.Add(new Regex("<i ([^>]+)>"), (f, m, r) => f.images.TryGetValue(m.Groups[1].Value, out var img) ? new ImageCode(m, r, img) : null);
        this.Codes.Add(new Regex("<c ([^>]+)>"), (_, m, r) => ColorCode.Create(m, r));
        this.Codes.Add(new Regex("<l(?: ([^>]+))?>"), (_, m, r) => new LinkCode(m, r));
        this.Codes.Add(new Regex("<u>"), (_, m, r) => new LineCode(m, r, "u", 0.9F));
        this.Codes.Add(new Regex("<st>"), (_, m, r) => new LineCode(m, r, "st", 0.55F));
        this.Codes.Add(new Regex("</(b|i|c|l|u|st)>"), (_, m, r) => new EndCode(m, r));
    }

    /// <summary>Registers an image that &lt;i name&gt; draws inline.</summary>
    public void AddImage(string name, TextureRegion image) {
        this.images[name] = image;
    }

    /// <summary>Applies the <see cref="Macros"/> until nothing changes any more.</summary>
    public string ResolveMacros(string s) {
        for (var i = 0; i < 64; i++) {
            var changed = false;
            foreach (var (regex, macro) in this.Macros) {
                var next = regex.Replace(s, m => macro(this, m, regex));
                changed |= next != s;
                s = next;
            }
            if (!changed)
                break;
        }
        return s;
    }

    /// <summary>Splits the string into tokens at each code it contains.</summary>
    public TokenizedString Tokenize(string s, TextAlignment alignment = TextAlignment.Left) {
        s = this.ResolveMacros(s ?? string.Empty);
        var found = new List<(Match Match, Regex Regex, Func<TextFormatter, Match, Regex, Code> Factory, int Order)>();
        var order = 0;
        foreach (var (regex, factory) in this.Codes) {
            foreach (Match m in regex.Matches(s))
                found.Add((m, regex, factory, order));
            order++;
        }
        found.Sort((a, b) => a.Match.Index != b.Match.Index ? a.Match.Index.CompareTo(b.Match.Index) : a.Order.CompareTo(b.Order));

        var tokens = new List<Token>();
        var applied = new List<Code>();
        var display = new StringBuilder();
        Code ownCode = null;
        int tokenStart = 0, textStart = 0, pos = 0;
        void Finish(int end) {
            var text = s[textStart..end];
            tokens.Add(new Token(applied.ToArray(), ownCode, tokenStart, text, s[tokenStart..end]));
            display.Append(text);
        }
        foreach (var (match, regex, factory, _) in found) {
            if (match.Index < pos)
                continue;
            var code = factory(this, match, regex);
            if (code == null)
                continue;
            Finish(match.Index);
            applied.RemoveAll(c => c.EndsHere(code));
            if (code is not EndCode)
                applied.Add(code);
            ownCode = code;
            tokenStart = match.Index;
            pos = textStart = match.Index + match.Length;
        }
        Finish(s.Length);
        return new TokenizedString(s, display.ToString(), tokens.ToArray(), alignment);
    }

}
