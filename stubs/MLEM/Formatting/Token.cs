// Part of the replacement for the MLEM library, written from the game's calls.
using Microsoft.Xna.Framework;
using MLEM.Font;
using MLEM.Formatting.Codes;

namespace MLEM.Formatting;

/// <summary>A run of text together with the codes that apply to it. A new token starts at every code.</summary>
public class Token {

    /// <summary>The codes that apply to this token's text, oldest first.</summary>
    public readonly Code[] AppliedCodes;
    /// <summary>The code found at the start of this token, if any.</summary>
    public readonly Code OwnCode;
    /// <summary>The index of this token's start in the raw string.</summary>
    public readonly int Index;
    /// <summary>The text this token displays, without codes.</summary>
    public readonly string Substring;
    /// <summary>The text of this token including its code.</summary>
    public readonly string RawSubstring;

    public Token(Code[] appliedCodes, Code ownCode, int index, string substring, string rawSubstring) {
        this.AppliedCodes = appliedCodes;
        this.OwnCode = ownCode;
        this.Index = index;
        this.Substring = substring;
        this.RawSubstring = rawSubstring;
    }

    /// <summary>The font of this token's text: the last applied code that changes the font wins.</summary>
    public GenericFont GetFont(GenericFont defaultFont) {
        var ret = defaultFont;
        foreach (var code in this.AppliedCodes)
            ret = code.GetFont(defaultFont) ?? ret;
        return ret;
    }

    /// <summary>The colour of this token's text (keeping the alpha of <paramref name="defaultColor"/>).</summary>
    public Color GetColor(Color defaultColor) {
        Color? ret = null;
        foreach (var code in this.AppliedCodes)
            ret = code.GetColor(defaultColor) ?? ret;
        return ret.HasValue ? ret.Value * (defaultColor.A / 255F) : defaultColor;
    }

    public override string ToString() => this.RawSubstring;

}
