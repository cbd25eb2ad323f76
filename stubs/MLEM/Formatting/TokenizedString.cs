// Part of the replacement for the MLEM library, written from the game's calls.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Font;

namespace MLEM.Formatting;

/// <summary>A formatted string split into <see cref="Token"/>s. <see cref="Split"/> lays it out (word wrapping or truncating, honouring
/// line breaks and inline codes); <see cref="Draw"/> draws that layout with the given <see cref="Alignment"/>.</summary>
public class TokenizedString {

    /// <summary>The string with its macros expanded, codes included.</summary>
    public readonly string RawString;
    /// <summary>The displayed text, without codes.</summary>
    public readonly string String;
    public readonly Token[] Tokens;
    public TextAlignment Alignment;
    /// <summary>The size of the last layout at scale 1.</summary>
    public Vector2 Size { get; private set; }

    private readonly List<Run> runs = new();
    private readonly List<float> lineWidths = new();
    private float lineHeight;

    public TokenizedString(string rawString, string displayString, Token[] tokens, TextAlignment alignment) {
        this.RawString = rawString;
        this.String = displayString;
        this.Tokens = tokens;
        this.Alignment = alignment;
    }

    /// <summary>Lays the text out for a maximum line width (in scaled units). Lines break at '\n' and, unless <paramref name="truncate"/> is set,
    /// between words where a line would get too wide (words longer than a line are split). With <paramref name="truncate"/>, lines that are too
    /// wide are cut and end in an ellipsis.</summary>
    public void Split(GenericFont font, float width, float scale, bool truncate = false) {
        var max = width / scale;
        this.runs.Clear();
        this.lineWidths.Clear();
        this.lineHeight = font.LineHeight;

        // atoms: words, space runs, line breaks and inline code spaces
        var atoms = new List<Run>();
        foreach (var token in this.Tokens) {
            var f = token.GetFont(font);
            var self = token.OwnCode?.GetSelfWidth(f) ?? 0;
            if (self > 0)
                atoms.Add(new Run(token, null, f, self, RunKind.Self));
            var text = token.Substring;
            var start = 0;
            for (var i = 1; i <= text.Length; i++) {
                if (i < text.Length && Kind(text[i]) == Kind(text[start]) && text[start] != '\n')
                    continue;
                var piece = text[start..i];
                var kind = Kind(text[start]);
                atoms.Add(new Run(token, piece, f, kind == RunKind.Break ? 0 : f.MeasureString(piece).X, kind));
                start = i;
            }
        }

        var line = new List<Run>();
        var x = 0F;
        void NewLine() {
            this.FinishLine(line, max, truncate, font);
            line.Clear();
            x = 0;
        }
        void Place(Run atom) {
            atom.X = x;
            x += atom.Width;
            line.Add(atom);
        }
        for (var i = 0; i < atoms.Count;) {
            var atom = atoms[i];
            if (atom.Kind == RunKind.Break) {
                NewLine();
                i++;
                continue;
            }
            if (atom.Kind == RunKind.Space) {
                Place(atom);
                i++;
                continue;
            }
            // a word: consecutive word pieces and inline codes, possibly across tokens
            var end = i;
            var groupWidth = 0F;
            while (end < atoms.Count && atoms[end].Kind is RunKind.Word or RunKind.Self)
                groupWidth += atoms[end++].Width;
            if (!truncate && x > 0 && x + groupWidth > max)
                NewLine();
            for (; i < end; i++) {
                var a = atoms[i];
                if (truncate || x + a.Width <= max) {
                    Place(a);
                } else if (a.Kind == RunKind.Self) {
                    if (x > 0)
                        NewLine();
                    Place(a);
                } else {
                    // split a word that doesn't fit on a line of its own
                    var rest = a.Text;
                    while (rest.Length > 0) {
                        var len = rest.Length;
                        while (len > 0 && a.Font.MeasureString(rest[..len]).X > max - x)
                            len--;
                        if (len <= 0) {
                            if (x > 0) {
                                NewLine();
                                continue;
                            }
                            len = 1;
                        }
                        Place(new Run(a.Token, rest[..len], a.Font, a.Font.MeasureString(rest[..len]).X, RunKind.Word));
                        rest = rest[len..];
                        if (rest.Length > 0)
                            NewLine();
                    }
                }
            }
        }
        NewLine();
        this.Size = this.runs.Count <= 0 ? Vector2.Zero : new Vector2(this.lineWidths.Max(), this.lineWidths.Count * this.lineHeight);
    }

    private void FinishLine(List<Run> line, float max, bool truncate, GenericFont font) {
        var index = this.lineWidths.Count;
        if (truncate && LineWidth(line) > max) {
            var last = line.Count > 0 ? line[^1] : null;
            var ellipsisFont = last?.Font ?? font;
            var room = max - ellipsisFont.MeasureString("...").X;
            while (line.Count > 0 && (line[^1].Kind == RunKind.Space || line[^1].X + line[^1].Width > room)) {
                var a = line[^1];
                line.RemoveAt(line.Count - 1);
                if (a.Kind == RunKind.Word && a.X < room) {
                    var len = a.Text.Length - 1;
                    while (len > 0 && a.X + a.Font.MeasureString(a.Text[..len]).X > room)
                        len--;
                    if (len > 0) {
                        line.Add(new Run(a.Token, a.Text[..len], a.Font, a.Font.MeasureString(a.Text[..len]).X, RunKind.Word) {X = a.X});
                        break;
                    }
                }
            }
            if (last != null) {
                var x = line.Count > 0 ? line[^1].X + line[^1].Width : 0;
                line.Add(new Run(last.Token, "...", ellipsisFont, ellipsisFont.MeasureString("...").X, RunKind.Word) {X = x});
            }
        }
        // merge neighbouring text pieces of the same token so they are drawn in one call
        foreach (var run in line) {
            run.Line = index;
            var prev = this.runs.Count > 0 ? this.runs[^1] : null;
            if (prev != null && prev.Line == index && prev.Token == run.Token && prev.Kind != RunKind.Self && run.Kind != RunKind.Self) {
                prev.Text += run.Text;
                prev.Width = run.X + run.Width - prev.X;
                prev.Kind = prev.Kind == RunKind.Word || run.Kind == RunKind.Word ? RunKind.Word : RunKind.Space;
            } else {
                this.runs.Add(run);
            }
        }
        this.lineWidths.Add(LineWidth(line));
    }

    /// <summary>Draws the last layout with its top left at <paramref name="pos"/>. Lines are aligned inside <paramref name="alignWidth"/>
    /// (scaled units; by default the widest line).</summary>
    public void Draw(GameTime time, SpriteBatch batch, Vector2 pos, GenericFont font, Color color, float scale, float depth, float alignWidth = -1) {
        foreach (var run in this.runs) {
            var p = pos + this.GetRunOffset(run, scale, alignWidth);
            var f = run.Token.GetFont(font);
            var c = run.Token.GetColor(color);
            if (run.Kind == RunKind.Self) {
                run.Token.OwnCode.DrawSelf(time, batch, run.Token, p, f, c, scale, depth);
                continue;
            }
            if (run.Kind == RunKind.Word)
                f.DrawString(batch, run.Text, p, c, 0, Vector2.Zero, scale, SpriteEffects.None, depth);
            foreach (var code in run.Token.AppliedCodes)
                code.DrawDecoration(batch, p, run.Width * scale, f, c, scale, depth);
        }
    }

    /// <summary>The token drawn at <paramref name="pos"/>, relative to the position the text is drawn at, or null.</summary>
    public Token GetTokenUnderPos(Vector2 pos, float scale, float alignWidth = -1) {
        foreach (var run in this.runs) {
            var p = this.GetRunOffset(run, scale, alignWidth);
            if (pos.X >= p.X && pos.Y >= p.Y && pos.X < p.X + run.Width * scale && pos.Y < p.Y + this.lineHeight * scale)
                return run.Token;
        }
        return null;
    }

    private Vector2 GetRunOffset(Run run, float scale, float alignWidth) {
        var box = alignWidth >= 0 ? alignWidth / scale : this.Size.X;
        var lineWidth = this.lineWidths[run.Line];
        var x = this.Alignment switch {
            TextAlignment.Center => (box - lineWidth) / 2,
            TextAlignment.Right => box - lineWidth,
            _ => 0
        };
        return new Vector2(x + run.X, run.Line * this.lineHeight) * scale;
    }

    private static float LineWidth(List<Run> line) {
        for (var i = line.Count - 1; i >= 0; i--) {
            if (line[i].Kind != RunKind.Space)
                return line[i].X + line[i].Width;
        }
        return 0;
    }

    private static RunKind Kind(char c) => c == '\n' ? RunKind.Break : c == ' ' ? RunKind.Space : RunKind.Word;

    private enum RunKind {
        Word,
        Space,
        Break,
        Self
    }

    private sealed class Run {

        public readonly Token Token;
        public readonly GenericFont Font;
        public string Text;
        public float Width;
        public RunKind Kind;
        public float X;
        public int Line;

        public Run(Token token, string text, GenericFont font, float width, RunKind kind) {
            this.Token = token;
            this.Text = text;
            this.Font = font;
            this.Width = width;
            this.Kind = kind;
        }

    }

}
