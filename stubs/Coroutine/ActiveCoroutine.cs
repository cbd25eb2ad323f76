// Part of the replacement for the Coroutine library, written from the game's calls.
namespace Coroutine;

/// <summary>A running coroutine, as returned by <see cref="CoroutineHandler.Start(IEnumerable{Wait})"/>.</summary>
public class ActiveCoroutine {

    private readonly IEnumerator<Wait> enumerator;
    internal double RemainingSeconds;

    /// <summary>True once the coroutine has run to its end, thrown, or been cancelled.</summary>
    public bool IsFinished { get; private set; }
    internal ActiveCoroutine(IEnumerator<Wait> enumerator) {
        this.enumerator = enumerator;
    }

    /// <summary>Stops the coroutine; it is never resumed again. Returns false if it had already finished.</summary>
    public bool Cancel() {
        if (this.IsFinished)
            return false;
        this.IsFinished = true;
        this.enumerator.Dispose();
        return true;
    }

    // Runs the coroutine up to its next yield. Returns the wait it yielded, or null when it finished.
    internal Wait? Step() {
        if (this.IsFinished)
            return null;
        bool more;
        try {
            more = this.enumerator.MoveNext();
        } catch {
            this.IsFinished = true;
            throw;
        }
        if (!more || this.IsFinished) {
            this.IsFinished = true;
            return null;
        }
        return this.enumerator.Current;
    }

}
