// Stand-in for the Steamworks API (Steam: an app store and sign-in service), which cannot run here. By default
// Init fails as it does where Steam isn't running or the game isn't owned, so IsValid stays false; only a test's
// own call (AllowSignInForTests) lets Init succeed, and then every call answers empty.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Game.Tests")]

namespace Steamworks;

/// <summary>A Steam application id.</summary>
public readonly struct AppId {

    public readonly uint Value;

    public AppId(uint value) {
        this.Value = value;
    }

    public static implicit operator uint(AppId id) => id.Value;
    public static implicit operator AppId(uint value) => new(value);
    public override string ToString() => this.Value.ToString();

}

/// <summary>Result codes of Steam calls.</summary>
public enum Result {
    None = 0,
    OK = 1,
    Fail = 2,
    NoConnection = 3,
    NotLoggedOn = 21
}

public static class SteamClient {

    private static bool signInAllowed;

    /// <summary>True after a successful <see cref="Init"/> until <see cref="Shutdown"/>.</summary>
    public static bool IsValid { get; private set; }
    public static AppId AppId { get; private set; }

    /// <summary>Connects to the running Steam client. Throws unless a test allowed sign-in: Steam isn't running here.</summary>
    public static void Init(uint appid, bool asyncCallbacks = true) {
        if (!signInAllowed)
            throw new Exception("Steam is not running, or the signed-in user does not own this app");
        AppId = appid;
        IsValid = true;
    }

    public static void RunCallbacks() {
    }

    public static void Shutdown() {
        IsValid = false;
        AppId = default;
    }

    /// <summary>Test hook: lets the next <see cref="Init"/> succeed with an empty account (or fail again).</summary>
    internal static void AllowSignInForTests(bool allow = true) {
        signInAllowed = allow;
    }

}
