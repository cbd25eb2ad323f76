namespace TinyLife;

/// <summary>
/// Different possible states for relationships between people.
/// </summary>
public enum RelationshipType
{
    /// <summary>
    /// The two people hate each other.
    /// </summary>
	Enemies,
    /// <summary>
    /// The two people dislike each other.
    /// </summary>
	Disliked,
    /// <summary>
    /// The two people know each other but do not have particularly positive or negative sentiments.
    /// </summary>
	Acquaintances,
    /// <summary>
    /// The two people have positive sentiments about each other.
    /// </summary>
	Friends,
    /// <summary>
    /// The two people do like each other more than being just "friends".
    /// </summary>
	GoodFriends,
}
