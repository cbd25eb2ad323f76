// Part of the replacement for the MLEM.Ui library, written from the game's calls: a box of text (or other elements)
// shown as its own root beside the mouse or the selected element.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Graphics;
using MLEM.Misc;
using MLEM.Textures;
using MLEM.Ui.Style;

namespace MLEM.Ui.Elements;

/// <summary>Attached to elements (<see cref="AddToElement"/>), it is shown by the <see cref="UiSystem"/> as a root of
/// top priority while the mouse rests on the element for <see cref="Delay"/> (or, with <see cref="DisplayInAutoNavMode"/>,
/// while the element is selected in auto-nav mode). It can also be shown by hand with <see cref="Display"/>.
/// It hides itself while it has nothing to show (e.g. text callbacks returning empty text).</summary>
public class Tooltip : Element {

    private readonly HashSet<Paragraph> styledParagraphs = new(ReferenceEqualityComparer.Instance);
    private readonly HashSet<Paragraph> defaultWidthParagraphs = new(ReferenceEqualityComparer.Instance);
    private TimeSpan? delay;
    private Vector2? autoNavOffset;
    private float? paragraphTextScale;

    /// <summary>Paragraphs styled as tooltip text (colour, and the <see cref="ParagraphTextScale"/>); paragraphs added by hand elsewhere may be registered here.</summary>
    public List<Paragraph> Paragraphs { get; } = new();
    public bool DisplayInAutoNavMode { get; set; }

    /// <summary>How long the element has to be hovered before this shows; defaults to <see cref="UiStyle.TooltipDelay"/>.</summary>
    public TimeSpan Delay {
        get => this.GetDelay(this.System?.Style);
        set => this.delay = value;
    }

    /// <summary>Offset, in pixels, from the bottom centre of the selected element in auto-nav mode.</summary>
    public Vector2 AutoNavOffset {
        get => this.autoNavOffset ?? this.System?.Style.TooltipAutoNavOffset ?? Vector2.Zero;
        set => this.autoNavOffset = value;
    }

    public float ParagraphTextScale {
        get => this.paragraphTextScale ?? this.System?.Style.TextScale ?? 1;
        set {
            this.paragraphTextScale = value;
            foreach (var paragraph in this.Paragraphs)
                paragraph.TextScale = value;
        }
    }

    /// <summary>Moves the displayed tooltip beside this screen position (plus <see cref="UiStyle.TooltipOffset"/>), kept on screen.</summary>
    public Vector2 SnapPosition {
        set {
            if (this.System == null)
                return;
            var scale = this.Scale;
            this.PlaceAt(value + this.System.Style.TooltipOffset * scale, value);
        }
    }

    public Tooltip(string text = null, Element elementToHover = null) : base(Anchor.TopLeft, Vector2.One) {
        this.Init();
        if (text != null)
            this.AddParagraph(text);
        if (elementToHover != null)
            this.AddToElement(elementToHover);
    }

    public Tooltip(Paragraph.TextCallback textCallback, Element elementToHover = null) : base(Anchor.TopLeft, Vector2.One) {
        this.Init();
        this.AddParagraph(textCallback);
        if (elementToHover != null)
            this.AddToElement(elementToHover);
    }

    private void Init() {
        this.SetWidthBasedOnChildren = true;
        this.SetHeightBasedOnChildren = true;
        this.CanBeSelected = false;
        this.CanBeMoused = false;
    }

    public Paragraph AddParagraph(Paragraph paragraph, int index = -1) {
        if (this.paragraphTextScale != null)
            paragraph.TextScale = this.paragraphTextScale.Value;
        this.Paragraphs.Add(paragraph);
        this.AddChild(paragraph, index);
        if (this.System != null)
            this.StyleParagraphs(this.System.Style);
        return paragraph;
    }

    public Paragraph AddParagraph(string text, int index = -1) {
        return this.AddDefaultParagraph(new Paragraph(Anchor.AutoLeft, this.System?.Style.TooltipTextWidth ?? 50, text, true), index);
    }

    public Paragraph AddParagraph(Paragraph.TextCallback text, int index = -1) {
        return this.AddDefaultParagraph(new Paragraph(Anchor.AutoLeft, this.System?.Style.TooltipTextWidth ?? 50, text, true), index);
    }

    /// <summary>Adds a paragraph created here, whose width follows <see cref="UiStyle.TooltipTextWidth"/>.</summary>
    private Paragraph AddDefaultParagraph(Paragraph paragraph, int index) {
        if (this.System == null)
            this.defaultWidthParagraphs.Add(paragraph);
        return this.AddParagraph(paragraph, index);
    }

    /// <summary>Shows this tooltip while the element is hovered (or selected in auto-nav mode). One tooltip may serve several elements.</summary>
    public void AddToElement(Element element) {
        element.AttachedTooltip = this;
    }

    /// <summary>Adds this tooltip as a root of top priority, under the given name, beside the mouse.</summary>
    public void Display(UiSystem system, string name) {
        var root = system.Add(name, this);
        if (root == null)
            return;
        root.Priority = int.MaxValue;
        this.SnapPosition = system.Controls.Input.MousePosition.ToVector2();
    }

    /// <summary>Removes this tooltip's root, if it is displayed.</summary>
    public void Remove() {
        if (this.System != null && this.Root != null && this.Root.Element == this)
            this.System.Remove(this.Root.Name);
    }

    internal TimeSpan GetDelay(UiStyle style) => this.delay ?? style?.TooltipDelay ?? TimeSpan.Zero;

    internal void SnapPositionToElement(Element element) {
        var area = element.DisplayArea;
        var size = this.UnscrolledArea;
        var pos = new Vector2(area.Center.X - size.Width / 2, area.Bottom) + this.AutoNavOffset;
        this.PlaceAt(pos, new Vector2(area.Center.X, area.Y));
    }

    /// <summary>Puts the top-left corner at <paramref name="pos"/>, moving it inside the viewport; when it doesn't fit
    /// below, it goes above <paramref name="anchor"/>.</summary>
    private void PlaceAt(Vector2 pos, Vector2 anchor) {
        var vp = this.System.Viewport;
        var area = this.UnscrolledArea;
        if (pos.X + area.Width > vp.Right)
            pos.X = vp.Right - area.Width;
        if (pos.Y + area.Height > vp.Bottom)
            pos.Y = Math.Min(anchor.Y, vp.Bottom) - area.Height;
        pos.X = Math.Max(pos.X, vp.X);
        pos.Y = Math.Max(pos.Y, vp.Y);
        this.PositionOffset = (pos - new Vector2(vp.X, vp.Y)) / this.Scale;
    }

    protected override void InitStyle(UiStyle style) {
        base.InitStyle(style);
        this.ChildPadding = style.TooltipChildPadding;
        this.StyleParagraphs(style);
    }

    private void StyleParagraphs(UiStyle style) {
        foreach (var paragraph in this.Paragraphs) {
            if (!this.styledParagraphs.Add(paragraph))
                continue;
            paragraph.TextColor = style.TooltipTextColor;
            if (this.defaultWidthParagraphs.Remove(paragraph))
                paragraph.Size = new Vector2(style.TooltipTextWidth, paragraph.Size.Y);
        }
    }

    public override void Update(GameTime time) {
        if (this.System != null)
            this.StyleParagraphs(this.System.Style);
        base.Update(time);
        this.IsHidden = !this.GetChildren().Any(c => !c.IsHidden && !(c is Paragraph p && string.IsNullOrWhiteSpace(p.Text)));
    }

    public override void Draw(GameTime time, SpriteBatch batch, float alpha, SpriteBatchContext context) {
        var texture = this.System?.Style.TooltipBackground;
        if (texture != null)
            batch.Draw(texture, this.DisplayArea, Color.White * alpha, this.Scale);
        base.Draw(time, batch, alpha, context);
    }

    /// <summary>Tooltips are never under the mouse, so they don't take the hover from the element they describe.</summary>
    public override Element GetElementUnderPos(Vector2 position) => null;

}
