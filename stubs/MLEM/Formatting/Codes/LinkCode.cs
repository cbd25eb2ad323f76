// Part of the replacement for the MLEM library, written from the game's calls.
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;

namespace MLEM.Formatting.Codes;

/// <summary>The &lt;l target&gt;text&lt;/l&gt; code: a clickable link. <c>Match.Groups[1]</c> holds the target (empty for &lt;l&gt;).</summary>
public class LinkCode : Code {

    /// <summary>The colour of the link text, set by whoever displays it (a Paragraph uses the style's link colour).</summary>
    public Color? LinkColor { get; set; }

    public LinkCode(Match match, Regex regex) : base(match, regex) {
        this.Tag = "l";
    }

    public override Color? GetColor(Color defaultColor) {
        return this.LinkColor;
    }

}
