// Part of the replacement for the Coroutine library, written from the game's calls.
namespace Coroutine;

/// <summary>An event that coroutines can wait for; raise it with <see cref="CoroutineHandler.RaiseEvent"/>. Compared by reference.</summary>
public class Event {
}
