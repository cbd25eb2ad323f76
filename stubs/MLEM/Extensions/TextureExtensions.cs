// Part of the replacement for the MLEM library, written from the game's calls.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MLEM.Extensions;

public static class TextureExtensions
{
    /// <summary>Reads the texture's pixels into a <see cref="TextureData"/>, which writes changes back on dispose.</summary>
    public static TextureData GetTextureData(this Texture2D texture) => new(texture);

    /// <summary>The pixels of a texture, read and written by coordinate. Dispose writes changed pixels back into the texture.</summary>
    public class TextureData : IDisposable
    {
        private readonly Texture2D texture;
        private readonly Color[] data;
        private bool dirty;

        public int Width => this.texture.Width;
        public int Height => this.texture.Height;

        public TextureData(Texture2D texture)
        {
            this.texture = texture;
            this.data = new Color[texture.Width * texture.Height];
            texture.GetData(this.data);
        }

        public Color this[int x, int y] {
            get => this.data[this.Index(x, y)];
            set {
                var i = this.Index(x, y);
                if (this.data[i] != value) {
                    this.data[i] = value;
                    this.dirty = true;
                }
            }
        }

        public Color this[Point pos] {
            get => this[pos.X, pos.Y];
            set => this[pos.X, pos.Y] = value;
        }

        public bool IsInBounds(int x, int y) => x >= 0 && y >= 0 && x < this.Width && y < this.Height;

        private int Index(int x, int y)
        {
            if (!this.IsInBounds(x, y))
                throw new ArgumentOutOfRangeException(nameof(x), $"({x}, {y}) is outside the {this.Width}x{this.Height} texture");
            return y * this.Width + x;
        }

        /// <summary>Writes the pixels back into the texture if any changed.</summary>
        public void Store()
        {
            if (!this.dirty || this.texture.IsDisposed)
                return;
            this.texture.SetData(this.data);
            this.dirty = false;
        }

        public void Dispose() => this.Store();
    }
}
