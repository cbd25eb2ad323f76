// Part of the replacement for the MLEM library, written from the game's calls.
namespace MLEM.Misc;

/// <summary>Something that stores arbitrary values under string keys.</summary>
public interface IGenericDataHolder
{
    void SetData<T>(string key, T data);
    T GetData<T>(string key);
    IEnumerable<string> GetDataKeys();
}

/// <summary>A plain <see cref="IGenericDataHolder"/>: a missing key (or a value of another type) reads as default.</summary>
public class GenericDataHolder : IGenericDataHolder
{
    private Dictionary<string, object> data;

    /// <summary>Stores <paramref name="data"/> under <paramref name="key"/>; storing the type's default value removes the key.</summary>
    public void SetData<T>(string key, T data)
    {
        if (EqualityComparer<T>.Default.Equals(data, default)) {
            this.data?.Remove(key);
        } else {
            (this.data ??= new Dictionary<string, object>())[key] = data;
        }
    }

    public T GetData<T>(string key) => this.data != null && this.data.TryGetValue(key, out var value) && value is T t ? t : default;

    public IEnumerable<string> GetDataKeys() => this.data?.Keys ?? Enumerable.Empty<string>();
}
