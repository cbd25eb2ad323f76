// Part of the replacement for the MLEM library, written from the game's calls.
using Coroutine;

namespace MLEM.Startup;

/// <summary>Coroutine events raised by <see cref="MlemGame"/>.</summary>
public static class CoroutineEvents {

    /// <summary>Raised once at the end of every <see cref="MlemGame"/> update.</summary>
    public static readonly Event Update = new Event();

}
