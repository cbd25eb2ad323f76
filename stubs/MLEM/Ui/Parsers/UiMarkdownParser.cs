// Part of the replacement for the MLEM.Ui library, written from the game's calls: a markdown-to-elements parser.
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using MLEM.Ui.Elements;

namespace MLEM.Ui.Parsers;

/// <summary>Parses markdown: headers (# to ######, plain text), paragraphs (lines joined until a blank line), blockquotes (&gt;), list items
/// (-, *, +, 1.), images (![alt](link), loaded when <c>includeImages</c> is set), fenced code and horizontal rules (extra space).
/// Inline **bold**, *italic*, _italic_, ~~strikethrough~~, `code` and [links](url) become formatting codes.</summary>
public class UiMarkdownParser : UiParser {

    private static readonly Regex Header = new(@"^(#{1,6})\s+(.*?)\s*#*$");
    private static readonly Regex ListItem = new(@"^\s*([-*+]|\d+[.)])\s+(.*)$");
    private static readonly Regex ImageLink = new(@"!\[([^\]]*)\]\(([^)\s]+)[^)]*\)");
    private static readonly Regex Rule = new(@"^\s*([-*_])(\s*\1){2,}\s*$");
    private static readonly (Regex Regex, string Replacement)[] Inline = {
        (new Regex(@"`([^`]+)`"), "$1"),
        (new Regex(@"\[([^\]]+)\]\(([^)\s]+)[^)]*\)"), "<l $2>$1</l>"),
        (new Regex(@"\*\*(.+?)\*\*|__(.+?)__"), "<b>$1$2</b>"),
        (new Regex(@"(?<![\w*])\*(?!\s)(.+?)(?<!\s)\*(?!\w)|(?<!\w)_(?!\s)(.+?)(?<!\s)_(?!\w)"), "<i>$1$2</i>"),
        (new Regex(@"~~(.+?)~~"), "<st>$1</st>")
    };

    private readonly bool includeImages;

    public UiMarkdownParser(bool includeImages = true) {
        this.includeImages = includeImages;
    }

    public override IEnumerable<(ElementType Type, Element Element)> Parse(string text) {
        var ret = new List<(ElementType, Element)>();
        var block = new StringBuilder();
        var blockType = ElementType.None;

        void Flush() {
            if (block.Length > 0) {
                var content = block.ToString();
                // images inside of a paragraph are shown after it
                var images = ImageLink.Matches(content).Select(m => m.Groups[2].Value).ToList();
                content = ImageLink.Replace(content, "").Trim();
                if (content.Length > 0) {
                    var para = new Paragraph(Anchor.AutoLeft, 1, FormatInline(content));
                    ret.Add(this.Styled(blockType, para, blockType == ElementType.ListItem ? ElementType.Paragraph : ElementType.None));
                }
                foreach (var image in images)
                    this.AddImage(ret, image);
            }
            block.Clear();
            blockType = ElementType.None;
        }

        void Append(ElementType type, string line, string joiner = " ") {
            if (blockType != type)
                Flush();
            if (block.Length > 0)
                block.Append(joiner);
            block.Append(line);
            blockType = type;
        }

        var lines = text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
        for (var i = 0; i < lines.Length; i++) {
            var line = lines[i];
            var trimmed = line.Trim();
            if (trimmed.StartsWith("```")) {
                Flush();
                var code = new List<string>();
                while (++i < lines.Length && !lines[i].Trim().StartsWith("```"))
                    code.Add(lines[i]);
                if (code.Count > 0)
                    ret.Add(this.Styled(ElementType.Paragraph, new Paragraph(Anchor.AutoLeft, 1, string.Join("\n", code))));
            } else if (trimmed.Length <= 0) {
                Flush();
            } else if (Header.Match(trimmed) is {Success: true} header) {
                Flush();
                var type = (ElementType) (1 << (header.Groups[1].Length - 1));
                ret.Add(this.Styled(type, new Paragraph(Anchor.AutoLeft, 1, header.Groups[2].Value)));
            } else if (Rule.IsMatch(trimmed)) {
                Flush();
                ret.Add(this.Styled(ElementType.VerticalSpace, new VerticalSpace(4)));
            } else if (trimmed.StartsWith('>')) {
                Append(ElementType.Blockquote, trimmed.TrimStart('>').Trim());
            } else if (ListItem.Match(line) is {Success: true} item) {
                Flush();
                var bullet = char.IsDigit(item.Groups[1].Value[0]) ? item.Groups[1].Value : "-";
                var indent = line.Length - line.TrimStart().Length;
                Append(ElementType.ListItem, new string(' ', indent) + bullet + " " + item.Groups[2].Value);
            } else if (ImageLink.Match(trimmed) is {Success: true} image && image.Length == trimmed.Length) {
                Flush();
                this.AddImage(ret, image.Groups[2].Value);
            } else {
                // continuation lines of a list item or blockquote belong to it
                Append(blockType is ElementType.ListItem or ElementType.Blockquote ? blockType : ElementType.Paragraph, trimmed);
            }
        }
        Flush();
        return ret;
    }

    private void AddImage(List<(ElementType, Element)> ret, string link) {
        if (this.includeImages)
            ret.Add(this.Styled(ElementType.Image, this.LoadImage(link)));
    }

    private static string FormatInline(string text) {
        foreach (var (regex, replacement) in Inline)
            text = regex.Replace(text, replacement);
        return text;
    }

}
