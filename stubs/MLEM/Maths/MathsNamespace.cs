// Part of the replacement for the MLEM library, written from the game's calls.
// The game only imports this namespace (the types it uses live in MLEM.Misc), so it holds nothing public.
namespace MLEM.Maths;

internal static class MathsNamespace
{
}
