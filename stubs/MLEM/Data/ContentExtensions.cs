// Part of the replacement for the MLEM library, written from the game's calls.
using Microsoft.Xna.Framework.Content;
using Newtonsoft.Json;

namespace MLEM.Data;

public static class ContentExtensions {

    private static readonly string[] JsonExtensions = [".json"];

    /// <summary>
    /// Reads <c>&lt;RootDirectory&gt;/&lt;name&gt;&lt;extension&gt;</c> (the first of <paramref name="extensions"/> that exists,
    /// by default ".json") with the given serializer, or a default Newtonsoft serializer.
    /// </summary>
    /// <exception cref="ContentLoadException">No such file exists.</exception>
    public static T LoadJson<T>(this ContentManager content, string name, string[] extensions = null, JsonSerializer serializer = null) {
        foreach (var ext in extensions ?? JsonExtensions) {
            var file = ResolvePath(content.RootDirectory, name + ext);
            if (!File.Exists(file))
                continue;
            using var reader = new JsonTextReader(File.OpenText(file));
            return (serializer ?? JsonSerializer.Create()).Deserialize<T>(reader);
        }
        throw new ContentLoadException($"No JSON file {name} in {content.RootDirectory}");
    }

    /// <summary>The full path of a file in a content root; a relative root is relative to the program's folder, as TitleContainer reads it.</summary>
    internal static string ResolvePath(string root, string file) {
        return Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, root ?? string.Empty, file));
    }

}
