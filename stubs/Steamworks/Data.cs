// Stand-in for the Steamworks API (see SteamClient.cs): the data types the game names.
namespace Steamworks.Data;

/// <summary>The id of a workshop item.</summary>
public readonly struct PublishedFileId {

    public readonly ulong Value;

    public PublishedFileId(ulong value) {
        this.Value = value;
    }

    public static implicit operator ulong(PublishedFileId id) => id.Value;
    public static implicit operator PublishedFileId(ulong value) => new(value);
    public override string ToString() => this.Value.ToString();

}

public readonly struct Achievement {

    public readonly string Identifier;

    public Achievement(string name) {
        this.Identifier = name;
    }

    /// <summary>No achievement can be stored here: returns false.</summary>
    public bool Trigger(bool apply = true) => false;

}
