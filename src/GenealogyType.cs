namespace TinyLife;

/// <summary>
/// The different types of genealogical relations that can exist.
/// </summary>
public enum GenealogyType
{
    /// <summary>
    /// A person of the genealogy unrelated to the asker.
    /// </summary>
    Unrelated,
    /// <summary>
    /// Parents of the person.
    /// </summary>
    Parent,
    /// <summary>
    /// Children of the person.
    /// </summary>
    Child,
    /// <summary>
    /// Brothers and sisters sharing a parent with the person.
    /// </summary>
    Sibling,
    /// <summary>
    /// Sons and daughters of the person's siblings.
    /// </summary>
    Nibling,
    /// <summary>
    /// Aunts and uncles of the person.
    /// </summary>
    Pibling,
    /// <summary>
    /// Grandparents of the person.
    /// </summary>
    Grandparent,
    /// <summary>
    /// Grandchildren of the person.
    /// </summary>
    Grandchild,
    /// <summary>
    /// Cousins of the person, sharing a grandparent.
    /// </summary>
    Cousin,
    /// <summary>
    /// Anyone with a more distant relation to the person.
    /// </summary>
    DistantlyRelated = 1000
}
