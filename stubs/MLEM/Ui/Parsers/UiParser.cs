// Part of the replacement for the MLEM.Ui library, written from the game's calls: the base of text-to-element parsers.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Textures;
using MLEM.Ui.Elements;

namespace MLEM.Ui.Parsers;

/// <summary>Turns a text document into UI elements, each tagged with its <see cref="ElementType"/>; <see cref="Style{T}"/> registers what is
/// applied to each type. Images are loaded in the background (from the web or from disk, relative to <see cref="ImageBasePath"/>).</summary>
public abstract class UiParser {

    [Flags]
    public enum ElementType {
        None = 0,
        Header1 = 1,
        Header2 = 2,
        Header3 = 4,
        Header4 = 8,
        Header5 = 16,
        Header6 = 32,
        Headers = Header1 | Header2 | Header3 | Header4 | Header5 | Header6,
        Paragraph = 64,
        /// <summary>A list item: a paragraph with a bullet or number, which also takes the <see cref="Paragraph"/> styles.</summary>
        ListItem = 128,
        Blockquote = 256,
        Image = 512,
        VerticalSpace = 1024,
        All = Headers | Paragraph | ListItem | Blockquote | Image | VerticalSpace
    }

    private readonly List<(ElementType Types, Type Type, Action<Element> Style)> styles = new();

    /// <summary>Needed to create image textures.</summary>
    public GraphicsDevice GraphicsDevice { get; set; }
    /// <summary>Called with the link and the exception when an image can't be loaded (by default nothing happens).</summary>
    public Action<string, Exception> ImageExceptionHandler { get; set; }
    /// <summary>Relative image links resolve against this: a web address or a folder.</summary>
    public string ImageBasePath { get; set; }

    /// <summary>Runs <paramref name="style"/> on every parsed element of type T whose type is one of <paramref name="types"/>;
    /// without <paramref name="add"/>, it replaces the styles registered before for those types.</summary>
    public void Style<T>(ElementType types, Action<T> style, bool add = false) where T : Element {
        if (!add)
            this.styles.RemoveAll(s => (s.Types & types) != 0 && s.Type == typeof(T));
        this.styles.Add((types, typeof(T), e => style((T) e)));
    }

    /// <summary>Parses the document into elements, in order; the caller adds them to a container.</summary>
    public abstract IEnumerable<(ElementType Type, Element Element)> Parse(string text);

    /// <summary>Applies the registered styles for <paramref name="styleTypes"/> to the element.</summary>
    protected (ElementType, Element) Styled(ElementType type, Element element, ElementType styleTypes = ElementType.None) {
        styleTypes |= type;
        foreach (var (types, t, style) in this.styles) {
            if ((types & styleTypes) != 0 && t.IsInstanceOfType(element))
                style(element);
        }
        return (type, element);
    }

    /// <summary>An image as wide as its container (at most its own width) that appears once its file is loaded.</summary>
    protected Element LoadImage(string link) {
        var path = link;
        if (!link.Contains("://") && !Path.IsPathRooted(link) && !string.IsNullOrEmpty(this.ImageBasePath)) {
            path = this.ImageBasePath.StartsWith("http") ? this.ImageBasePath.TrimEnd('/') + "/" + link.TrimStart('/') : Path.Combine(this.ImageBasePath, link);
        }
        byte[] data = null;
        TextureRegion texture = null;
        var failed = false;
        var task = Task.Run(async () => {
            if (path.StartsWith("http")) {
                using var client = new HttpClient();
                return await client.GetByteArrayAsync(path);
            }
            return await File.ReadAllBytesAsync(path);
        });
        task.ContinueWith(t => {
            if (t.IsFaulted) {
                failed = true;
                this.ImageExceptionHandler?.Invoke(link, t.Exception?.InnerException ?? t.Exception);
            } else {
                data = t.Result;
            }
        });
        return new Image(Anchor.AutoLeft, new Vector2(1, 0), img => {
            if (texture != null || failed || data == null || this.GraphicsDevice == null)
                return texture;
            try {
                using var stream = new MemoryStream(data);
                texture = new TextureRegion(Texture2D.FromStream(this.GraphicsDevice, stream));
                // keep the aspect ratio, no wider than the image itself
                var width = img.Parent == null ? 1 : Math.Min(1, texture.Width * img.Scale / Math.Max(1, img.Parent.ChildPaddedArea.Width));
                img.Size = new Vector2(width, -(float) texture.Height / texture.Width);
            } catch (Exception e) {
                failed = true;
                this.ImageExceptionHandler?.Invoke(link, e);
            }
            return texture;
        });
    }

}
