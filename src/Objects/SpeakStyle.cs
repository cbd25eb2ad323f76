namespace TinyLife.Objects;

/// <summary>
/// An enum representing different speaking styles available for dialog texts.<br />
/// Whenever you add a string to one of these enums, make sure they are in the exact same order as all other enums to keep compatibility with mods.
/// </summary>
[Flags]
public enum SpeakStyle
{
    /// <summary>
    /// "yeah" instead of "yes". casual and lenient.
    /// </summary>
    Affirmative = 1,

	/// <summary>
	/// "damn you" instead of "you". rude and upset.
	/// </summary>
	Angry = 2,

	/// <summary>
	/// "darn it" instead of "damn". annoyed and mad.
	/// </summary>
	Annoyed = 4,

    /// <summary>
    /// "that's dumb" instead of "that's funny". unimpressed and dull.
    /// </summary>
    Bored = 8,

    /// <summary>
    /// "wow" instead of "whoa". sophomore and youthful.
    /// </summary>
    Childish = 16,

	/// <summary>
	/// "maybe we can" instead of "you can". brash and sharp.
	/// </summary>
	Confident = 32,

	/// <summary>
	/// "whoa" instead of "hey". calm and crackheaded.
	/// </summary>
	Confused = 64,

	/// <summary>
	/// "I don't think I can" instead of "I can't". slight disgust and displeasement.
	/// </summary>
	Disagreeing = 256,

	/// <summary>
	/// "I have a crush" instead of "I'm excited". enthused and cheerful.
	/// </summary>
	Excited = 512,

	/// <summary>
	/// "that's joyful" instead of "that's lovely". peaceful and satisfying.
	/// </summary>
	Happy = 1024,

	/// <summary>
	/// "I'd love to" instead of "that'd be alright". very neutral.
	/// </summary>
	Neutral = 4096,

	/// <summary>
	/// "you sure?" instead of "are you sure about that?". careless and blunt.
	/// </summary>
	Questioning = 8192,

	/// <summary>
	/// "I don't know" instead of "I'm sorry". non-chalant and depressed.
	/// </summary>
	Sad = 16384,

	/// <summary>
	/// "NO" instead of "please don't". anxious and frightening.
	/// </summary>
	Scared = 32768,

	/// <summary>
	/// "WTF" instead of "what the fuck". desperate and alarmed.
	/// </summary>
	Shocked = 65536,

	/// <summary>
	/// "hmm, let me think" instead of "wait". careful and reserved.
	/// </summary>
	Thinking = 131072
}

/// <summary>
/// Combinations of <see cref="SpeakStyle"/> flags. They are not enum members, so <see cref="Person.SpeakStyles"/> lists only the real styles.
/// </summary>
public static class SpeakStyleCombinations
{
    extension(SpeakStyle)
    {
        /// <summary>
        /// No speak style.
        /// </summary>
        public static SpeakStyle None => 0;
    }
}
