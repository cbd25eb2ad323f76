// Part of the replacement for the MLEM library, written from the game's calls.
// The game only imports this namespace and uses none of its types, so it holds nothing public.
namespace MLEM.Pooling;

internal static class PoolingNamespace
{
}
