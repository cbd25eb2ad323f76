// Part of the replacement for the Coroutine library, written from the game's calls.
namespace Coroutine;

/// <summary>What a coroutine yields: wait a span of time, or wait until an <see cref="Event"/> is raised.</summary>
public readonly struct Wait {

    internal readonly double Seconds;
    internal readonly Event Event;

    public Wait(double seconds) {
        this.Seconds = seconds;
        this.Event = null;
    }

    public Wait(TimeSpan time) : this(time.TotalSeconds) {
    }

    public Wait(Event evt) {
        this.Event = evt ?? throw new ArgumentNullException(nameof(evt));
        this.Seconds = 0;
    }

}
