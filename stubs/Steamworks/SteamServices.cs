// Stand-in for the Steamworks API (see SteamClient.cs): every service answers empty, as for an account with no
// subscriptions, no cloud files and no workshop items.
using Steamworks.Data;
using Steamworks.Ugc;

namespace Steamworks;

public enum GamepadTextInputMode {
    Normal,
    Password
}

public enum GamepadTextInputLineMode {
    SingleLine,
    MultipleLines
}

public static class SteamUGC {

    // never raised: there are no subscriptions
#pragma warning disable CS0067
    public static event Action<AppId, PublishedFileId> OnItemSubscribed;
    public static event Action<AppId, PublishedFileId> OnItemUnsubscribed;
#pragma warning restore CS0067

    /// <summary>No item is found.</summary>
    public static Task<Item?> QueryFileAsync(PublishedFileId fileId) => Task.FromResult<Item?>(null);

}

public static class SteamUtils {

#pragma warning disable CS0067
    public static event Action OnGamepadTextInputDismissed;
#pragma warning restore CS0067

    public static bool IsRunningOnSteamDeck => false;

    /// <summary>There is no on-screen keyboard: returns false.</summary>
    public static bool ShowGamepadTextInput(GamepadTextInputMode inputMode, GamepadTextInputLineMode lineInputMode, string description, int maxChars, string existingText = "") => false;

    public static string GetEnteredGamepadText() => string.Empty;

}

/// <summary>A Steam user.</summary>
public readonly struct Friend {

    public string Name { get; init; }

}

public static class SteamFriends {

    /// <summary>There is no overlay: does nothing.</summary>
    public static void OpenWebOverlay(string url, bool modal = false) {
    }

}

/// <summary>Cloud storage of a signed-in account with no files; nothing can be stored.</summary>
public static class SteamRemoteStorage {

    public static bool IsCloudEnabled => SteamClient.IsValid;
    public static string[] Files => [];

    public static bool FileExists(string filename) => false;
    public static bool FileDelete(string filename) => false;
    public static bool FileWrite(string filename, byte[] data) => false;
    public static byte[] FileRead(string filename) => throw new FileNotFoundException("No such file in the cloud", filename);
    public static DateTime FileTime(string filename) => DateTime.MinValue;

}
