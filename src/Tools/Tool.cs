/*
 * Base class for build and play tools, plus the shared static tool instances. Opened builds the
 * tool's UI into the shared content and zoom panels, hides any panel left empty, then presses and
 * selects the first selectable button. Closed clears both panels. Update recomputes the
 * floor-adjusted mouse position and handles undo and redo when CanUndoRedo allows it, so
 * subclasses call it first. Static events let other code hook into opening, closing, updating,
 * drawing and UI building, and static helpers build color pickers and priced build buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MLEM.Extensions;
using MLEM.Input;
using MLEM.Textures;
using MLEM.Ui;
using MLEM.Ui.Elements;
using TinyLife.Objects;
using TinyLife.Uis;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Tools;

public class Tool
{
    public static event Action<Tool> OnOpened;
    public static event Action<Tool> OnClosed;
    public static event Action<Tool, GameTime> OnUpdate;
    public static event Action<Tool, GameTime, SpriteBatch> OnDraw;
    public static event Action<Tool, Panel, Panel> OnInitBuildModeUi;

    /// <summary>
    /// These same instances are also listed in BuildTools.
    /// </summary>
    public static readonly RemoveTool RemoveTool = new();
    public static readonly MoveTool MoveTool = new();
    public static readonly PlayModeTool PlayModeTool = new();

    /// <summary>
    /// Static initializers run in textual order, so MoveTool and RemoveTool are already assigned
    /// when this list is built.
    /// </summary>
    public static readonly List<Tool> BuildTools = new()
    {
        new WallTool(),
        new FenceTool(),
        new WallpaperTool(),
        new TileTool(),
        new OpeningTool(),
        new FurnitureTool(),
        new StairsTool(),
        new RoofTool(),
        new LotTool(),
        MoveTool,
        RemoveTool,
        new MoveLotTool()
    };

    public readonly TextureRegion Texture;
    public readonly bool DisplayAsTab;

    /// <summary>
    /// Cursor position in world space on the current floor, refreshed at the start of each Update.
    /// Subclasses read it after calling base.Update.
    /// </summary>
    protected Vector2 MousePos;

    protected static InputHandler Input => GameImpl.Instance.InputHandler;

    protected static Map Map => GameImpl.Instance.CurrentMap;
    /// <summary>
    /// Reads and writes go straight to the game instance's money, so every tool shares one balance.
    /// </summary>
    protected static float Money
    {
        get => GameImpl.Instance.Money;
        set => GameImpl.Instance.Money = value;
    }

    protected static int CurrentFloor => Options.Instance.CurrentFloor;

    public static MapObject SelectedObject => GameImpl.Instance.Selection?.SelectedObject;
    public static WallLike SelectedWall => GameImpl.Instance.Selection?.SelectedWall;
    public static Roof SelectedRoof => GameImpl.Instance.Selection?.SelectedRoof;
    public static Stairs SelectedStairs => GameImpl.Instance.Selection?.SelectedStairs;

    /// <summary>
    /// A right click released within 0.2 seconds also rotates. With Shift held, the rotate keybind
    /// makes both this and IsRotateCcwPressed true.
    /// </summary>
    public static bool IsRotateCwPressed => Input.IsPressed(Buttons.DPadLeft) || Options.Instance.RotateKeybind.IsPressed(Input) || Input.WasPressedForLess(MouseButton.Right, TimeSpan.FromSeconds(.2f));
    public static bool IsRotateCcwPressed => Input.IsPressed(Buttons.DPadRight) || (Options.Instance.RotateKeybind.IsPressed(Input) && Input.IsModifierKeyDown(ModifierKey.Shift));

    public static bool IsCopyPressed => Input.IsPressed(Buttons.LeftStick) || Options.Instance.CopyFurnitureKeybind.IsPressed(Input);

    public Tool(TextureRegion texture, bool displayAsTab = false)
    {
        this.Texture = texture;
        this.DisplayAsTab = displayAsTab;
    }

    protected virtual void InitBuildModeUi(Panel content, Panel zoom)
    {
        OnInitBuildModeUi?.Invoke(this, content, zoom);
    }

    public virtual void Opened()
    {
        var content = InGameUi.BuildContent;
        var zoom = InGameUi.BuildZoom;

        // The subclass UI is built before OnOpened fires, so handlers see the finished panels.
        this.InitBuildModeUi(content, zoom);

        OnOpened?.Invoke(this);

        // The content panel counts as empty when its only child is its scroll bar.
        content.IsHidden = !content.GetChildren(e => e != content.ScrollBar).Any();
        zoom.IsHidden = !zoom.GetChildren().Any();
        if (!zoom.IsHidden)
        {
            // The hint is added after the emptiness check, so it cannot make the zoom panel count
            // as non-empty.
            zoom.AddChild(Menus.GamepadHint(Anchor.TopLeft, o => o.YButton, new(-10), null, () => !zoom.GetChildren(e => e.CanBeSelected, true).Any()));
        }

        var firstButton = content.GetChildren(e => e.CanBeSelected, true).FirstOrDefault();
        if (firstButton != null)
        {
            // Pressing the first button chooses a default item; for TileTool this sets the active
            // tile to the cheapest listed tile.
            firstButton.OnPressed(firstButton);
            firstButton.Root.SelectElement(firstButton);
        }
        else
        {
            // When no button is selectable, any previous selection is cleared.
            content.Root.SelectElement(null);
        }
    }

    public virtual void Closed()
    {
        // Clearing both panels means the next tool's Opened starts from empty panels.
        InGameUi.BuildContent.RemoveChildren();
        InGameUi.BuildZoom.RemoveChildren();

        OnClosed?.Invoke(this);
    }

    public virtual void Update(GameTime time)
    {
        // Converts the cursor's screen position to camera world space, then adjusts it for the
        // current floor.
        this.MousePos = GameImpl.Instance.Camera.ToWorldPos(GameImpl.Instance.CursorPosition).ToWorldPos(CurrentFloor);

        if (this.CanUndoRedo())
        {
            // Control or the left trigger acts as the modifier. Redo is checked first, so
            // Ctrl+Shift+Z redoes rather than undoes.
            if (Input.IsModifierKeyDown(ModifierKey.Control) || Input.IsDown(Options.Instance.LeftTrigger))
            {
                if (Input.IsAnyPressed(Keys.Y, Buttons.DPadRight) || (Input.IsModifierKeyDown(ModifierKey.Shift) && Input.IsPressed(Keys.Z)))
                    UndoRedoStack.Redo();
                else if (Input.IsAnyPressed(Keys.Z, Buttons.DPadLeft))
                    UndoRedoStack.Undo();
            }
        }

        OnUpdate?.Invoke(this, time);
    }

    public virtual void Draw(GameTime time, SpriteBatch batch)
    {
        OnDraw?.Invoke(this, time, batch);
    }

    public virtual CursorType GetMouseCursor() => CursorType.Default;

    public virtual bool CanSwitchGameModes() => true;
    public virtual bool CanUndoRedo() => true;

    public virtual bool ShouldHighlightSelectedObject(object obj) => !GameImpl.Instance.IsCursorOnUi();

    public virtual void OnButtonCreated(Button button)
    {
    }

    /// <summary>
    /// Positions out of bounds are never on the lot. Debug world editing accepts any in-bounds
    /// cell; otherwise the cell must belong to the current lot.
    /// </summary>
    public static bool IsOnLot(Point pos)
    {
        if (!Map.IsInBounds(pos))
            return false;

        if (Debug.EditWorld)
            return true;

        return Map.GetLot(pos) == GameImpl.Instance.CurrentLot;
    }

    /// <summary>
    /// Builds one row per scheme that has more than one color and passes the scheme index to both
    /// callbacks.
    /// </summary>
    public static Group ColorSelection(ColorScheme[] schemes, Action<int, int> onPressed, Func<int, int, bool> isSelected)
    {
        var group = new Group(Anchor.AutoLeft, Vector2.One)
        {
            SetWidthBasedOnChildren = true
        };

        for (var i = 0; i < schemes.Length; i++)
        {
            var cs = schemes[i];
            if (cs.Count <= 1)
                continue;

            // The loop variable is copied because a for variable is shared across iterations;
            // capturing it directly would give every row the final index.
            var index = i;
            group.AddChild(ColorSelection(cs, c => onPressed(index, c), c => isSelected(index, c)));
            group.AddChild(new VerticalSpace(4));
        }

        return group;
    }

    /// <summary>
    /// Builds a row of 8 by 8 swatches, one per color. A transparent color is drawn with a UI
    /// texture region instead of a flat fill, and a selected swatch gets a red outline grown by
    /// half the scale.
    /// </summary>
    public static Group ColorSelection(ColorScheme colors, Action<int> onPressed, Func<int, bool> isSelected)
    {
        var group = new Group(Anchor.AutoLeft, new(1, 7));
        void AddColor(int index, Color color)
        {
            group.AddChild(new Group(Anchor.AutoInline, new(8, 8), false)
            {
                Padding = new(.5f),
                OnDrawn = (img, _, batch, _) =>
                {
                    if (color == Color.Transparent)
                        batch.Draw(TextureHandler.UiTexture[new Point(15, 1)], img.DisplayArea, Color.White);
                    else
                        batch.Draw(batch.GetBlankTexture(), img.DisplayArea, color);

                    if (isSelected?.Invoke(index) == true)
                    {
                        var outline = img.DisplayArea;
                        outline.Inflate(img.Scale / 2, img.Scale / 2);
                        batch.Draw(InGameUi.OnePixelOutline, outline, Color.Red, img.Scale);
                    }
                },
                OnPressed = _ => onPressed(index),
                CanBeSelected = true
            });
        }

        for (var i = 0; i < colors.Count; i++)
            AddColor(i, colors[i]);

        return group;
    }

    /// <summary>
    /// The button is disabled when Money is below customPrice, or below price when no custom price
    /// is given, but it stays selectable so its tooltip still shows. For price 100 and customPrice
    /// 80 it is tinted green, the tooltip shows 100 struck through followed by 80, and it is
    /// disabled below 80.
    /// </summary>
    public static Button BuildModeButton(string name, Element.GenericCallback onPressed, Element.DrawCallback onDrawn, float price, TextureRegion icon, IEnumerable<string> description = null, float? customPrice = null)
    {
        var button = new Button(Anchor.AutoInline, new(21), null, name)
        {
            Padding = new(.5f),
            OnPressed = onPressed,
            OnDrawn = (Element.DrawCallback) ((e, _, batch, alpha) =>
            {
                // A null customPrice makes this lifted comparison false, so there is no tint. The
                // delegates are combined, so the tint is drawn before onDrawn.
                if (customPrice < price)
                    batch.Draw(batch.GetBlankTexture(), e.DisplayArea.Shrink(new Vector2(e.Scale)), Color.Green * alpha * .25f);
            }) + onDrawn,
            Tooltip = { DisplayInAutoNavMode = true, Delay = TimeSpan.Zero },
            CanSelectDisabled = true,
            AutoDisableCondition = _ => Money < (customPrice ?? price)
        };

        if (description != null)
        {
            var desc = string.Join('\n', description);
            if (desc.Length > 0)
                button.Tooltip.AddChild(new Paragraph(Anchor.AutoLeft, 100, desc, true) { PositionOffset = new(0, 1), TextScale = .05f, TextColor = Color.White });
        }

        // A price line appears only for a positive price or an explicit custom price.
        if (price > 0 || customPrice != null)
        {
            var priceStr = customPrice == null ? price.ToString("C") : $"<st>{price:C} </st> {customPrice:C}";
            button.Tooltip.AddChild(new Paragraph(Anchor.AutoLeft, 100, priceStr, true) { PositionOffset = new(0, 1), TextScale = .05f, TextColor = Color.White });
        }
        
        if (icon != null)
            button.AddChild(new Image(Anchor.TopRight, new(8), icon, false) { PositionOffset = new(1) });

        return button;
    }
}
