/*
 * A text formatting code that draws the currency symbol as a "T" followed by a "B" offset 14 units
 * to the right, in place of the matched text.
 */
using MLEM.Font;
using MLEM.Formatting;
using MLEM.Formatting.Codes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Text.RegularExpressions;

namespace TinyLife.Uis
{
    class TinyBucksCode : Code
    {
        public TinyBucksCode( Match match, Regex regex ) : base( match, regex )
        {
        }

        /// <summary>
        /// Returning true means any following code ends this one, so it covers only its own symbol.
        /// </summary>
        public override bool EndsHere( Code other )
        {
            return true;
        }

        public override float GetSelfWidth( GenericFont font )
        {
            // The width matches the drawing below: the gap before the "B" plus the width of the
            // "B" itself.
            return 14 + font.MeasureString( "B", false ).X;
        }

        public override void DrawSelf( GameTime time, SpriteBatch batch, Token token, Vector2 pos, GenericFont font, Color color, float scale, float depth )
        {
            font.DrawString( batch, "T", pos, color, 0, Vector2.Zero, scale, SpriteEffects.None, depth );
            // The offset is multiplied by scale, so the two letters keep their spacing at any text
            // size.
            font.DrawString( batch, "B", pos + new Vector2( 14 * scale, 0 ), color, 0, Vector2.Zero, scale, SpriteEffects.None, depth );
        }
    }
}
