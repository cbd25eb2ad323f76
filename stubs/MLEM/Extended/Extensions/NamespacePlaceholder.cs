// Part of the replacement for the MLEM library, written from the game's calls.
namespace MLEM.Extended.Extensions;

/// <summary>The game only imports this namespace; nothing in it is used.</summary>
internal static class NamespacePlaceholder { }
