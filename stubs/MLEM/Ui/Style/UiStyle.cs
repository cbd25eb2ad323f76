// Part of the replacement for the MLEM.Ui library, written from the game's calls: the shared look of all elements.
using Microsoft.Xna.Framework;
using MLEM.Font;
using MLEM.Misc;
using MLEM.Sound;
using MLEM.Textures;
using MLEM.Ui.Elements;

namespace MLEM.Ui.Style;

/// <summary>Defaults the elements take when they join a UI (the game sets these once at load time).</summary>
public class UiStyle {

    private readonly List<(Type Type, Action<Element> Style)> customStyles = new();

    public GenericFont Font { get; set; }
    public float TextScale { get; set; } = 1;
    public Color TextColor { get; set; } = Color.White;
    public Color LinkColor { get; set; } = Color.CornflowerBlue;

    public NinePatch PanelTexture { get; set; }
    public NinePatch ButtonTexture { get; set; }
    public Color ButtonHoveredColor { get; set; } = Color.LightGray;
    public Color ButtonDisabledColor { get; set; } = Color.Gray;
    public NinePatch TextFieldTexture { get; set; }
    public NinePatch ScrollBarScrollerTexture { get; set; }
    public NinePatch ScrollBarBackground { get; set; }
    public NinePatch CheckboxTexture { get; set; }
    public TextureRegion CheckboxCheckmark { get; set; }
    public NinePatch RadioTexture { get; set; }
    public TextureRegion RadioCheckmark { get; set; }
    /// <summary>Drawn around the selected element in auto-nav mode; null draws nothing.</summary>
    public NinePatch SelectionIndicator { get; set; }
    public SoundEffectInfo ActionSound { get; set; }

    public NinePatch TooltipBackground { get; set; }
    public Color TooltipTextColor { get; set; } = Color.White;
    /// <summary>Width, in units, of the paragraphs a tooltip creates (they shrink to their text).</summary>
    public float TooltipTextWidth { get; set; } = 50;
    public TimeSpan TooltipDelay { get; set; } = TimeSpan.Zero;
    /// <summary>Offset from the mouse, in units.</summary>
    public Vector2 TooltipOffset { get; set; } = new(8, 16);
    /// <summary>Offset below the selected element in auto-nav mode, in pixels.</summary>
    public Vector2 TooltipAutoNavOffset { get; set; } = new(0, 8);
    public Padding TooltipChildPadding { get; set; } = new(2);

    /// <summary>Runs <paramref name="style"/> on every element of type T when it first joins a UI;
    /// <paramref name="add"/> keeps the styles already registered for T, otherwise they are replaced.</summary>
    public void AddCustomStyle<T>(Action<T> style, bool add = false) where T : Element {
        if (!add)
            this.customStyles.RemoveAll(s => s.Type == typeof(T));
        this.customStyles.Add((typeof(T), e => style((T) e)));
    }

    internal void ApplyCustomStyle(Element element) {
        foreach (var (type, style) in this.customStyles) {
            if (type.IsInstanceOfType(element))
                style(element);
        }
    }

}
