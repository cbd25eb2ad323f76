// Stand-in for Illumilib, a library driving RGB keyboard lighting: there is no lighting device here, so this
// plain stand-in accepts the calls and remembers the colour last set.
namespace Illumilib;

public static class IllumilibLighting {

    /// <summary>True between <see cref="Initialize"/> and <see cref="Dispose"/>.</summary>
    public static bool Initialized { get; private set; }
    /// <summary>The colour of all lighting (each part 0..1) as last set while initialised.</summary>
    public static (float R, float G, float B) AllLighting { get; private set; }

    public static Task<bool> Initialize(bool throwExceptions = false) {
        Initialized = true;
        return Task.FromResult(true);
    }

    /// <summary>Sets all lighting to a colour (each part 0..1); ignored, like by a device, unless initialised.</summary>
    public static void SetAllLighting(float r, float g, float b) {
        if (Initialized)
            AllLighting = (Math.Clamp(r, 0, 1), Math.Clamp(g, 0, 1), Math.Clamp(b, 0, 1));
    }

    public static void Dispose() {
        Initialized = false;
    }

}
