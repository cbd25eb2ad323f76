// Part of the replacement for the MLEM.Ui library, written from the game's calls: formatted, word-wrapped text.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Font;
using MLEM.Formatting;
using MLEM.Formatting.Codes;
using MLEM.Graphics;
using MLEM.Input;
using MLEM.Misc;
using MLEM.Ui.Style;

namespace MLEM.Ui.Elements;

/// <summary>Text run through the UI's <see cref="TextFormatter"/>: wrapped to the element's width (or truncated), its height following the text.
/// With autoAdjustWidth the width shrinks to the widest line. Clicking a link calls <see cref="LinkAction"/> (by default the link is opened).</summary>
public class Paragraph : Element {

    public delegate string TextCallback(Paragraph paragraph);

    private string text;
    private TokenizedString tokens;
    private float textScale = -1;
    private float textScaleMultiplier = 1;
    private StyleProp<Color> textColor;
    private TextAlignment alignment;
    private bool truncateIfLong;
    private float lastScale;
    private bool? canBeMoused;
    private bool hasLinks;
    private TokenizedString lastSplitTokens;
    private (float, float, bool, GenericFont) lastSplit;

    public TextCallback GetTextCallback;
    /// <summary>Called when a link is clicked; when null, the link target (or the link text) is opened.</summary>
    public Action<Paragraph, LinkCode> LinkAction;
    /// <summary>Shrink the width to the text instead of filling <see cref="Element.Size"/>.</summary>
    public bool AutoAdjustWidth;

    /// <summary>The text (for a callback paragraph, its last result).</summary>
    public string Text {
        get {
            if (this.text == null && this.GetTextCallback != null)
                this.text = this.GetTextCallback(this) ?? string.Empty;
            return this.text;
        }
        set {
            if (this.text == value)
                return;
            this.text = value;
            this.tokens = null;
            this.SetAreaDirty();
        }
    }

    public float TextScale {
        get => this.textScale >= 0 ? this.textScale : this.Style.Value?.TextScale ?? 1;
        set => this.SetLayout(ref this.textScale, value);
    }

    public float TextScaleMultiplier {
        get => this.textScaleMultiplier;
        set => this.SetLayout(ref this.textScaleMultiplier, value);
    }

    public Color TextColor {
        get => this.textColor.OrDefault(this.Style.Value?.TextColor ?? Color.White);
        set => this.textColor = value;
    }

    public TextAlignment Alignment {
        get => this.alignment;
        set {
            this.alignment = value;
            if (this.tokens != null)
                this.tokens.Alignment = value;
        }
    }

    /// <summary>Cut lines that don't fit with an ellipsis instead of wrapping them.</summary>
    public bool TruncateIfLong {
        get => this.truncateIfLong;
        set => this.SetLayout(ref this.truncateIfLong, value);
    }

    /// <summary>Paragraphs can be moused only when they hold links, unless set otherwise.</summary>
    public override bool CanBeMoused {
        get => this.canBeMoused ?? this.hasLinks;
        set => this.canBeMoused = value;
    }

    public Paragraph(Anchor anchor, float width, string text, bool autoAdjustWidth = false) : base(anchor, new Vector2(width, 0)) {
        this.text = text ?? string.Empty;
        this.AutoAdjustWidth = autoAdjustWidth;
        this.CanBeSelected = false;
    }

    public Paragraph(Anchor anchor, float width, TextCallback textCallback, bool autoAdjustWidth = false) : base(anchor, new Vector2(width, 0)) {
        this.GetTextCallback = textCallback;
        this.AutoAdjustWidth = autoAdjustWidth;
        this.CanBeSelected = false;
    }

    /// <summary>The scale the text is drawn with: <see cref="TextScale"/> × <see cref="TextScaleMultiplier"/> × the UI scale.</summary>
    public float ActualTextScale => this.TextScale * this.TextScaleMultiplier * this.Scale;

    private GenericFont Font => this.Style.Value?.Font;

    protected override Vector2 CalcActualSize(RectangleF parentArea) {
        var size = base.CalcActualSize(parentArea);
        var scale = this.Scale;
        var outer = (this.Padding + this.ChildPadding) * scale;
        var font = this.Font;
        var formatter = this.System?.TextFormatter;
        if (font == null || formatter == null)
            return new Vector2(this.AutoAdjustWidth ? outer.Width : size.X, outer.Height);
        if (this.tokens == null) {
            this.tokens = formatter.Tokenize(this.Text, this.Alignment);
            this.hasLinks = false;
            foreach (var token in this.tokens.Tokens) {
                foreach (var link in token.AppliedCodes.OfType<LinkCode>()) {
                    link.LinkColor = this.Style.Value?.LinkColor;
                    this.hasLinks = true;
                }
            }
        }
        var textScale = this.ActualTextScale;
        var split = (Math.Max(1, size.X - outer.Width), textScale, this.TruncateIfLong, font);
        if (this.tokens != this.lastSplitTokens || split != this.lastSplit) {
            // lay the text out again only when it or the space it has changed
            this.tokens.Split(font, split.Item1, textScale, this.TruncateIfLong);
            this.lastSplitTokens = this.tokens;
            this.lastSplit = split;
        }
        this.lastScale = textScale;
        var textSize = this.tokens.Size * textScale;
        return new Vector2(this.AutoAdjustWidth ? textSize.X + outer.Width : size.X, textSize.Y + outer.Height);
    }

    /// <summary>The area the text is drawn in.</summary>
    private RectangleF TextArea => ElementHelper.Shrink(this.DisplayArea, this.ChildPadding, this.Scale);

    public override void Update(GameTime time) {
        if (this.GetTextCallback != null)
            this.Text = this.GetTextCallback(this) ?? string.Empty;
        if (this.tokens != null && Math.Abs(this.ActualTextScale - this.lastScale) > 0.0001F)
            this.SetAreaDirty();
        if (this.LinkUnderMouse() is { } link && this.Input.IsPressed(MouseButton.Left)) {
            if (this.LinkAction != null) {
                this.LinkAction(this, link);
            } else {
                var target = link.Match.Groups[1].Value;
                if (string.IsNullOrEmpty(target))
                    target = this.tokens.Tokens.FirstOrDefault(t => t.AppliedCodes.Contains(link))?.Substring;
                try {
                    MlemPlatform.Current?.OpenLinkOrFile(target);
                } catch (Exception) {
                    // the link can't be opened here: leave it
                }
            }
        }
        base.Update(time);
    }

    /// <summary>The link under the mouse while the mouse is over this paragraph, if any.</summary>
    private LinkCode LinkUnderMouse() {
        if (!this.IsMouseOver || this.tokens == null || this.Input == null)
            return null;
        var area = this.TextArea;
        var pos = WidgetHelper.GetMousePosition(this) - area.Location;
        var token = this.tokens.GetTokenUnderPos(pos, this.lastScale, area.Width);
        return token?.AppliedCodes.OfType<LinkCode>().LastOrDefault();
    }

    public override void Draw(GameTime time, SpriteBatch batch, float alpha, SpriteBatchContext context) {
        var font = this.Font;
        if (font != null && this.tokens != null) {
            var area = this.TextArea;
            this.tokens.Draw(time, batch, area.Location, font, this.TextColor * alpha, this.lastScale, 0, area.Width);
        }
        base.Draw(time, batch, alpha, context);
    }

}
