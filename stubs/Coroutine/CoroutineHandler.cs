// Part of the replacement for the Coroutine library, written from the game's calls.
using System.Runtime.ExceptionServices;

namespace Coroutine;

/// <summary>
/// Runs coroutines: each is an <see cref="IEnumerator{T}"/> of <see cref="Wait"/>, resumed once its wait has
/// passed (<see cref="Tick"/>) or its event was raised (<see cref="RaiseEvent"/>). The game loop calls both on its
/// own thread; <see cref="Start(IEnumerable{Wait})"/> and <see cref="InvokeLater(Wait, Action)"/> may be called from any thread.
/// </summary>
public static class CoroutineHandler {

    private static readonly object Lock = new();
    private static readonly List<ActiveCoroutine> TimeWaiting = new();
    private static readonly Dictionary<Event, List<ActiveCoroutine>> EventWaiting = new();

    /// <summary>Starts a coroutine: runs it right away up to its first yield, then schedules it by what it yielded.</summary>
    public static ActiveCoroutine Start(IEnumerable<Wait> coroutine) => Start(coroutine.GetEnumerator());

    public static ActiveCoroutine Start(IEnumerator<Wait> coroutine) {
        var active = new ActiveCoroutine(coroutine);
        Resume(active);
        return active;
    }

    /// <summary>Runs the action once the wait has passed (a time or the next raise of an event). Thread-safe.</summary>
    public static ActiveCoroutine InvokeLater(Wait wait, Action action) => Start(Later(wait, action));

    public static ActiveCoroutine InvokeLater(Event evt, Action action) => InvokeLater(new Wait(evt), action);

    /// <summary>Advances time: every coroutine whose time wait has passed is resumed.</summary>
    public static void Tick(TimeSpan deltaTime) {
        var due = new List<ActiveCoroutine>();
        lock (Lock) {
            for (var i = TimeWaiting.Count - 1; i >= 0; i--) {
                var c = TimeWaiting[i];
                c.RemainingSeconds -= deltaTime.TotalSeconds;
                if (c.RemainingSeconds <= 0 || c.IsFinished) {
                    TimeWaiting.RemoveAt(i);
                    due.Add(c);
                }
            }
        }
        // resume in the order they started waiting
        due.Reverse();
        ResumeAll(due);
    }

    /// <summary>Resumes every coroutine that was waiting for this event when it was raised.</summary>
    public static void RaiseEvent(Event evt) {
        List<ActiveCoroutine> waiting;
        lock (Lock) {
            if (!EventWaiting.Remove(evt, out waiting))
                return;
        }
        ResumeAll(waiting);
    }

    // Resumes each coroutine; one that throws doesn't stop the others, and the first exception is rethrown after.
    private static void ResumeAll(List<ActiveCoroutine> coroutines) {
        ExceptionDispatchInfo error = null;
        foreach (var c in coroutines) {
            try {
                Resume(c);
            } catch (Exception e) {
                error ??= ExceptionDispatchInfo.Capture(e);
            }
        }
        error?.Throw();
    }

    private static void Resume(ActiveCoroutine coroutine) {
        var wait = coroutine.Step();
        if (wait == null)
            return;
        lock (Lock) {
            if (wait.Value.Event != null) {
                if (!EventWaiting.TryGetValue(wait.Value.Event, out var list))
                    EventWaiting.Add(wait.Value.Event, list = new List<ActiveCoroutine>());
                list.Add(coroutine);
            } else {
                coroutine.RemainingSeconds = wait.Value.Seconds;
                TimeWaiting.Add(coroutine);
            }
        }
    }

    private static IEnumerator<Wait> Later(Wait wait, Action action) {
        yield return wait;
        action();
    }

}
