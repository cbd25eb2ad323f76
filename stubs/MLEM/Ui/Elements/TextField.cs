// Part of the replacement for the MLEM.Ui library, written from the game's calls: a text input field.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MLEM.Font;
using MLEM.Extensions;
using MLEM.Graphics;
using MLEM.Input;
using MLEM.Misc;
using MLEM.Textures;
using MLEM.Ui.Style;
using TextCopy;

namespace MLEM.Ui.Elements;

/// <summary>A field the player types into while it is selected (characters come through <see cref="OnTextInput"/>). Backspace, Delete, Enter
/// (multiline only), Left/Right/Home/End, a click to place the caret, and Ctrl+C/Ctrl+V (whole text, through the clipboard) are handled.
/// Typed and pasted text must pass the <see cref="Rule"/>; <see cref="MaximumCharacters"/> limits the length. The text is not formatted.</summary>
public class TextField : Element {

    public delegate bool Rule(TextField field, string textToAdd);
    public delegate void TextChanged(TextField field, string text);

    /// <summary>Lets through only characters that may appear in file names.</summary>
    public static readonly Rule FileNames = (_, text) => text.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && text.IndexOfAny(new[] {'/', '\\', ':', '*', '?', '"', '<', '>', '|'}) < 0;
    /// <summary>Lets through only digits.</summary>
    public static readonly Rule OnlyNumbers = (_, text) => text.All(char.IsDigit);

    /// <summary>Raised when reading or writing the clipboard fails.</summary>
    public static event Action<Exception> OnCopyPasteException;

    private string text = string.Empty;
    private int caretPos;
    private readonly GenericFont font;
    private StyleProp<NinePatch> texture;
    private StyleProp<Color> textColor;
    private float textScale = -1;

    public readonly Rule InputRule;
    public readonly bool Multiline;
    public TextChanged OnTextChange;
    public string PlaceholderText;
    public Color PlaceholderColor = Color.Gray;
    public int? MaximumCharacters;
    public Padding TextOffset = new(2, 1);

    public string Text => this.text;

    public int CaretPos {
        get => this.caretPos;
        set => this.caretPos = MathHelper.Clamp(value, 0, this.text.Length);
    }

    public NinePatch Texture {
        get => this.texture.OrDefault(this.Style.Value?.TextFieldTexture);
        set => this.texture = value;
    }

    public Color TextColor {
        get => this.textColor.OrDefault(this.Style.Value?.TextColor ?? Color.White);
        set => this.textColor = value;
    }

    public float TextScale {
        get => this.textScale >= 0 ? this.textScale : this.Style.Value?.TextScale ?? 1;
        set => this.textScale = value;
    }

    private GenericFont Font => this.font ?? this.Style.Value?.Font;

    public TextField(Anchor anchor, Vector2 size, Rule rule = null, GenericFont font = null, string text = null, bool multiline = false) : base(anchor, size) {
        this.InputRule = rule ?? ((_, _) => true);
        this.font = font;
        this.Multiline = multiline;
        if (text != null)
            this.SetText(text, true);
        // once selected, the platform's on-screen keyboard is asked for the text; null means there is none, so typing goes on here
        this.OnSelected += async _ => {
            var typed = await MlemPlatform.Current.OpenOnScreenKeyboard(this.PlaceholderText, null, this.text, false);
            if (typed != null)
                this.SetText(typed);
        };
    }

    /// <summary>Replaces the text. If it doesn't pass the rule, nothing changes, unless <paramref name="removeMismatching"/> is set, which
    /// drops the characters that don't pass instead. The caret moves to the end.</summary>
    public void SetText(object text, bool removeMismatching = false) {
        var str = text?.ToString() ?? string.Empty;
        if (!this.Multiline)
            str = str.Replace("\n", "").Replace("\r", "");
        if (removeMismatching)
            str = string.Concat(str.Where(c => this.InputRule(this, c.ToString())));
        else if (str.Length > 0 && !this.InputRule(this, str))
            return;
        if (this.MaximumCharacters is { } max && str.Length > max)
            str = str[..max];
        this.ChangeText(str, str.Length);
    }

    /// <summary>Inserts text at the caret if it passes the rule and fits.</summary>
    public void InsertText(string add) {
        if (!this.Multiline)
            add = add.Replace("\n", "").Replace("\r", "");
        if (add.Length <= 0 || !this.InputRule(this, add))
            return;
        if (this.MaximumCharacters is { } max && this.text.Length + add.Length > max)
            add = add[..Math.Max(0, max - this.text.Length)];
        if (add.Length > 0)
            this.ChangeText(this.text.Insert(this.caretPos, add), this.caretPos + add.Length);
    }

    private void RemoveText(int index, int length) {
        if (index >= 0 && length > 0 && index + length <= this.text.Length)
            this.ChangeText(this.text.Remove(index, length), index);
    }

    private void ChangeText(string newText, int caret) {
        var changed = newText != this.text;
        this.text = newText;
        this.CaretPos = caret;
        if (changed)
            this.OnTextChange?.Invoke(this, newText);
    }

    public override void OnTextInput(Keys key, char character) {
        if (this.IsHidden || !this.IsSelected)
            return;
        if (key == Keys.Back || character == '\b') {
            this.RemoveText(this.caretPos - 1, 1);
        } else if (key == Keys.Delete || character == (char) 127) {
            this.RemoveText(this.caretPos, 1);
        } else if (key == Keys.Enter || character is '\r' or '\n') {
            if (this.Multiline)
                this.InsertText("\n");
        } else if (!char.IsControl(character)) {
            this.InsertText(character.ToString());
        }
    }

    public override void Update(GameTime time) {
        var input = this.Input;
        if (input != null && this.IsSelected && !this.IsHidden) {
            // Only Left, Right, Home and End move the caret, each along the whole text; Up and
            // Down are not handled even in a multiline field, where MLEM also moves the caret from
            // line to line.
            if (input.IsPressed(Keys.Left))
                this.CaretPos--;
            else if (input.IsPressed(Keys.Right))
                this.CaretPos++;
            else if (input.IsPressed(Keys.Home))
                this.CaretPos = 0;
            else if (input.IsPressed(Keys.End))
                this.CaretPos = this.text.Length;
            if (input.IsModifierKeyDown(ModifierKey.Control)) {
                if (input.IsPressed(Keys.V)) {
                    var pasted = Clipboard(ClipboardService.GetText);
                    if (pasted != null)
                        this.InsertText(pasted);
                } else if (input.IsPressed(Keys.C)) {
                    Clipboard(() => {
                        ClipboardService.SetText(this.text);
                        return null;
                    });
                }
            }
            if (this.IsMouseOver && input.IsPressed(MouseButton.Left) && !this.Multiline && this.Font != null) {
                var x = WidgetHelper.GetMousePosition(this).X - this.TextArea.X + this.scroll;
                var scale = this.ActualTextScale;
                var pos = 0;
                while (pos < this.text.Length && this.Font.MeasureString(this.text[..(pos + 1)]).X * scale < x)
                    pos++;
                this.CaretPos = pos;
            }
        }
        base.Update(time);
    }

    private float scroll;

    private float ActualTextScale => this.TextScale * this.Scale;

    private RectangleF TextArea => ElementHelper.Shrink(this.DisplayArea, this.TextOffset, this.Scale);

    public override void Draw(GameTime time, SpriteBatch batch, float alpha, SpriteBatchContext context) {
        var tex = this.Texture;
        // The tint for a hovered or selected field is a fixed light grey here, where MLEM takes
        // the hovered colour from the UI style.
        if (tex != null)
            batch.Draw(tex, this.DisplayArea, (this.IsMouseOver || this.IsSelected ? Color.LightGray : Color.White) * alpha, this.Scale);
        var font = this.Font;
        if (font != null) {
            var area = this.TextArea;
            var scale = this.ActualTextScale;
            var lineHeight = font.LineHeight * scale;
            var caretVisible = this.IsSelected && time != null && time.TotalGameTime.TotalSeconds % 1 < 0.5;
            WidgetHelper.DrawClipped(batch, context, area, _ => {
                if (this.text.Length <= 0) {
                    if (this.PlaceholderText != null) {
                        var shown = this.Multiline ? font.SplitString(this.PlaceholderText, area.Width, scale) : this.PlaceholderText;
                        font.DrawString(batch, shown, this.TextPosition(area, lineHeight, 0), this.PlaceholderColor * alpha, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
                    }
                    if (caretVisible)
                        this.DrawCaret(batch, this.TextPosition(area, lineHeight, 0), lineHeight, alpha);
                    return;
                }
                string shownText;
                Vector2 caret;
                if (this.Multiline) {
                    shownText = font.SplitString(this.text, area.Width, scale);
                    var (line, col) = CaretLine(this.text, shownText, this.caretPos);
                    var lines = shownText.Split('\n');
                    var y = line * lineHeight;
                    this.scroll = Math.Max(0, y + lineHeight - area.Height);
                    caret = new Vector2(font.MeasureString(lines[line][..col]).X * scale, y - this.scroll);
                } else {
                    shownText = this.text;
                    var caretX = font.MeasureString(this.text[..this.caretPos]).X * scale;
                    // scroll sideways so that the caret stays visible
                    if (caretX - this.scroll > area.Width)
                        this.scroll = caretX - area.Width;
                    else if (caretX < this.scroll)
                        this.scroll = caretX;
                    caret = new Vector2(caretX - this.scroll, 0);
                }
                var pos = this.TextPosition(area, lineHeight, this.scroll);
                font.DrawString(batch, shownText, pos, this.TextColor * alpha, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
                if (caretVisible)
                    this.DrawCaret(batch, this.TextPosition(area, lineHeight, 0) + caret, lineHeight, alpha);
            });
        }
        base.Draw(time, batch, alpha, context);
    }

    /// <summary>Where the text starts: vertically centred for a single line, at the top (scrolled) for multiline.</summary>
    private Vector2 TextPosition(RectangleF area, float lineHeight, float scroll) {
        return this.Multiline
            ? new Vector2(area.X, area.Y - scroll)
            : new Vector2(area.X - scroll, area.Y + (area.Height - lineHeight) / 2);
    }

    private void DrawCaret(SpriteBatch batch, Vector2 pos, float lineHeight, float alpha) {
        batch.Draw(batch.GetBlankTexture(), pos, null, this.TextColor * alpha, 0, Vector2.Zero, new Vector2(Math.Max(1, this.Scale / 2), lineHeight), SpriteEffects.None, 0);
    }

    /// <summary>The line and column of the caret in the wrapped text, which is the text with line breaks inserted.</summary>
    private static (int Line, int Column) CaretLine(string text, string wrapped, int caret) {
        int line = 0, col = 0, i = 0;
        for (var j = 0; j < wrapped.Length && i < caret; j++) {
            if (wrapped[j] == '\n') {
                line++;
                col = 0;
                if (i < text.Length && text[i] == '\n')
                    i++;
            } else {
                col++;
                i++;
            }
        }
        return (line, col);
    }

    /// <summary>Uses the clipboard through TextCopy (the library the game itself uses for it), reporting failures.</summary>
    private static string Clipboard(Func<string> action) {
        try {
            return action();
        } catch (Exception e) {
            OnCopyPasteException?.Invoke(e);
            return null;
        }
    }

}
