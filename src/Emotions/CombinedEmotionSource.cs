/*
 * Merges several emotion sources into one whose source text is each source's text, joined by
 * newlines in constructor order.
 */
using System.Linq;

namespace TinyLife.Emotions {
    public class CombinedEmotionSource : IEmotionSource {
        private readonly IEmotionSource[] sources;

        public string SourceString => string.Join('\n', sources.Select(s => s.SourceString));

        public CombinedEmotionSource(params IEmotionSource[] sources) {
            this.sources = sources;
        }
    }
}
