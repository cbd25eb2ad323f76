// Stand-in for the Steamworks API (see SteamClient.cs): the workshop types. Queries find nothing and every
// submission fails.
using Steamworks.Data;

namespace Steamworks.Ugc;

/// <summary>A workshop item.</summary>
public struct Item {

    public PublishedFileId Id { get; init; }
    public string Title { get; init; }
    public string Url { get; init; }
    public string[] Tags { get; init; }
    public Friend Owner { get; init; }
    public DateTime Updated { get; init; }
    /// <summary>The folder Steam installed the item's files in; null while it isn't installed.</summary>
    public string Directory { get; init; }
    public bool IsInstalled => this.Directory != null;

    /// <summary>Nothing can be downloaded here: returns false.</summary>
    public Task<bool> DownloadAsync() => Task.FromResult(false);

}

public struct PublishResult {

    public bool Success => this.Result == Result.OK;
    public Result Result { get; init; }
    public PublishedFileId FileId { get; init; }

}

public struct ResultPage {

    public int ResultCount { get; init; }
    public IEnumerable<Item> Entries { get; init; }

}

/// <summary>Builds a workshop item to submit; <see cref="SubmitAsync"/> always fails here.</summary>
public class Editor {

    public static Editor NewCommunityFile => new(default(PublishedFileId));

    public PublishedFileId FileId { get; }

    public Editor(PublishedFileId fileId) {
        this.FileId = fileId;
    }

    public Editor WithTitle(string t) => this;
    public Editor WithTag(string t) => this;
    public Editor WithContent(DirectoryInfo dir) => this;
    public Editor WithPreviewFile(string path) => this;

    public Task<PublishResult> SubmitAsync(IProgress<float> progress = null) =>
        Task.FromResult(new PublishResult {Result = SteamClient.IsValid ? Result.Fail : Result.NotLoggedOn, FileId = this.FileId});

}

/// <summary>A workshop query; every page is empty.</summary>
public class Query {

    public static Query Items => new();

    public Query WhereUserPublished() => this;
    public Query WhereUserSubscribed() => this;
    public Query WithTag(string tag) => this;
    public Query SortByUpdateDate() => this;

    public Task<ResultPage?> GetPageAsync(int page) => Task.FromResult<ResultPage?>(new ResultPage {ResultCount = 0, Entries = []});

}
