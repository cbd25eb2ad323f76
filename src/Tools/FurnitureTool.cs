/*
 * A build-mode tool for buying furniture. It fills the content panel with one button per buyable
 * furniture type or variation, filtered by the selected tab. It also adds a row of tab buttons
 * beside the panel, and the gamepad shoulder buttons step through the tabs. Choosing a button, or
 * pressing copy over placed buyable furniture, passes the type, preview, rotation and colors to a
 * FurniturePlacer, and adds a color picker to the zoom panel. The placer receives every Update and
 * Draw call. Closed removes the tab row again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DynamicEnums;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MLEM.Misc;
using MLEM.Ui;
using MLEM.Ui.Elements;
using MLEM.Ui.Style;
using TinyLife.Objects;
using TinyLife.Uis;
using TinyLife.Utilities;

namespace TinyLife.Tools
{
    public class FurnitureTool : Tool
    {
        /// <summary>
        /// Flag values let one furniture type list several tabs. All is zero, and HasFlag(0) is
        /// always true, so the All tab matches every type.
        /// </summary>
        [Flags]
        public enum Tab
        {
            All = 0,
            LivingRoom = 1 << 0,
            Kitchen = 1 << 1,
            Bathroom = 1 << 2,
            DiningRoom = 1 << 3,
            Bedroom = 1 << 4,
            Office = 1 << 5,
            KidsRoom = 1 << 6,
            Decoration = 1 << 7,
            Outside = 1 << 8,
            Lighting = 1 << 9,
            Other = 1 << 10,
            Debug = 1 << 11,
        }

        private Group zoomGroup;
        private Tab currentTab;
        private Group tabs;
        /// <summary>
        /// Callback given to the placer. When it runs for a piece of furniture, the debug options
        /// mark breakable pieces as broken and dirtiable pieces as dirty.
        /// </summary>
        private readonly FurniturePlacer placer = new FurniturePlacer((furniture, _) =>
        {
            if (Debug.BuyBroken && furniture is BreakableFurniture br)
                br.Broken = true;
            if (Debug.BuyDirty && furniture.CanBeDirty)
                furniture.Dirty = true;
        });

        public FurnitureTool() : base(TextureHandler.UiTexture[new Point(6, 1)], false)
        {
        }

        public override void Update(GameTime time)
        {
            base.Update(time);

            // Copy only reselects types that are buyable and have no buyable variations. Otherwise
            // the preview could not be rebuilt the way the menu button builds it.
            if (IsCopyPressed)
            {
                if (SelectedObject is Furniture furniture)
                {
                    if (!furniture.Type.HasCategory(ObjectCategory.NonBuyable))
                    {
                        var variations = furniture.Type.Settings.BuyableVariations;
                        if (variations == null || variations.Length == 0)
                        {
                            // A separate preview object is built from the type's default colors.
                            // The clicked object's own rotation and a copy of its colors are then
                            // passed on, so the selection matches the placed piece.
                            var preview = furniture.Type.Construct<Furniture>(furniture.Type.Settings.DefaultColors, Map, new Vector2(-1), -1);
                            this.SelectFurniture(furniture.Type, preview, null, furniture.Rotation, furniture.Colors.ToArray());
                        }
                    }
                }
            }

            this.placer.Update();
        }

        public override void Draw(GameTime time, SpriteBatch batch)
        {
            base.Draw(time, batch);
            this.placer.Draw(time, batch);
        }

        protected override void InitBuildModeUi(Panel content, Panel zoom)
        {
            base.InitBuildModeUi(content, zoom);

            // Holds the color picker that SelectFurniture swaps in each time a new piece is
            // selected.
            this.zoomGroup = zoom.AddChild(new Group(Anchor.TopLeft, new Vector2(1, 7)));

            // Draws the selected preview at a larger scale in the zoom panel, using the colors as
            // they are currently edited.
            zoom.AddChild(new Group(Anchor.AutoCenter, new Vector2(1, 40), false)).OnDrawn = (e, time, batch, _) =>
            {
                if (this.placer.SelectedPreview != null)
                    this.placer.SelectedPreview.DrawUi(time, batch, e, 2.5f, this.placer.SelectedColors);
            };

            var tabs = DynamicEnums.EnumHelper.GetValues<Tab>();
            // The tab row goes on the content's parent, not on the content, because OpenTab clears
            // every child of the content.
            this.tabs = content.Parent.AddChild(new Group(Anchor.TopLeft, new Vector2(1, 52)) { PositionOffset = new Vector2(70, 2), CanAutoAnchorsAttach = false, CanBeMoused = false });
            this.tabs.OnUpdated = (e, _) =>
            {
                var current = Array.IndexOf(tabs, this.currentTab);
                // Shoulder buttons move one step along the enum array. When non-buyable items are
                // hidden, the upper bound subtracts 2 instead of 1, which keeps the last array
                // entry out of reach.
                if (current > 0 && e.Controls.Input.IsPressed(Buttons.LeftShoulder))
                    this.OpenTab(content, tabs[current - 1]);
                else if (current < tabs.Length - (Debug.ShowNonBuyable ? 1 : 2) && e.Controls.Input.IsPressed(Buttons.RightShoulder))
                    this.OpenTab(content, tabs[current + 1]);
            };
            for (var i = 0; i < tabs.Length; i++)
            {
                var tab = tabs[i];
                // The Debug tab only gets a button when non-buyable items are shown.
                if (tab == Tab.Debug && !Debug.ShowNonBuyable)
                    continue;

                var button = this.tabs.AddChild(new Button(Anchor.AutoInlineIgnoreOverflow, new Vector2(15, 12), null, Localization.Get(LnCategory.BuildMode, $"{tab}Tab"))
                {
                    Padding = new Padding(1, 0, 0, 0),
                    Texture = Menus.MenuBackground(0, 0, 2, 1),
                    OnPressed = _ => { this.OpenTab(content, tab); },
                    CanBeSelected = false,
                    Tooltip = { Delay = TimeSpan.Zero }
                });
                // The icon is taken from row 7 of the UI texture at column i, so icon order
                // follows the enum array order. Each frame it is tinted green for the open tab and
                // gray for the others.
                button.AddChild(new Image(Anchor.TopLeft, Vector2.One, TextureHandler.UiTexture[new Point(i, 7)], false) { CanBeMoused = false }).OnUpdated = (e, _) => ((Image)e).Color = this.currentTab == tab ? Color.Green : Color.Gray;
            }
            this.tabs.AddChild(Menus.GamepadHint(Anchor.AutoInlineIgnoreOverflow, _ => Buttons.RightShoulder, new Vector2(1, 0)));
            this.tabs.AddChild(Menus.GamepadHint(Anchor.TopLeft, _ => Buttons.LeftShoulder, new Vector2(-12, 0)));

            this.OpenTab(content, Tab.All);
        }

        public override void Closed()
        {
            InGameUi.BuildContent.Parent.RemoveChild(this.tabs);
            this.zoomGroup = null;
            this.tabs = null;

            base.Closed();
        }

        public override CursorType GetMouseCursor() => this.placer.GetMouseCursor();

        public override bool ShouldHighlightSelectedObject(object obj) => this.placer.ShouldHighlightSelectedObject(obj);

        private void OpenTab(Element content, Tab tab)
        {
            content.RemoveChildren();

            // Types are sorted by their tab flags first and then by price, so the buttons within a
            // tab appear in order of price.
            var furnitures = FurnitureType.Types.Values.OrderBy(f => f.Settings.Tab).ThenBy(f => f.Settings.Price);
            foreach (var furniture in furnitures)
            {
                // A type is skipped when it lacks this tab's flag, or when it is non-buyable and
                // the debug option is off.
                if (!furniture.Settings.Tab.HasFlag(tab) || (furniture.HasCategory(ObjectCategory.NonBuyable) && !Debug.ShowNonBuyable))
                    continue;

                var variations = furniture.Settings.BuyableVariations;
                if (variations != null && variations.Length > 0)
                    foreach (var variation in variations)
                        content.AddChild(this.CreateButton(furniture, variation));
                else
                    content.AddChild(this.CreateButton(furniture, null));
            }
            // currentTab is set only after the rebuild. The shoulder-button navigation and the
            // icon tints read it.
            this.currentTab = tab;
        }

        private void SelectFurniture(FurnitureType furniture, Furniture preview, Action<Furniture> variation, Direction2 rotation, int[] colors)
        {
            this.placer.SelectFurniture(furniture, preview, variation, rotation, colors, false);

            this.zoomGroup.RemoveChildren();
            // The color picker writes into the placer's SelectedColors array. Callers pass a
            // copied array through ToArray, so these edits never change the type's default colors.
            this.zoomGroup.AddChild(Tool.ColorSelection(furniture.Settings.ColorSchemes, (i, c) => this.placer.SelectedColors[i] = c, (i, c) => this.placer.SelectedColors[i] == c));
        }

        private Button CreateButton(FurnitureType furniture, Action<Furniture> variety)
        {
            // The preview is built once per button. Its variation action is applied right away, so
            // the description, name, price and icon drawing all reflect that variation.
            var preview = furniture.Construct<Furniture>(furniture.Settings.DefaultColors, Map, new Vector2(-1), -1);
            variety?.Invoke(preview);

            var info = new List<string>();
            preview.GetDescription(info, false);
            return Tool.BuildModeButton(preview.DisplayName, _ => this.SelectFurniture(furniture, preview, variety, furniture.Settings.DefaultRotation, furniture.Settings.DefaultColors.ToArray()), (e, time, batch, _) =>
            {
                preview.DrawUi(time, batch, e, 0.8f, furniture.Settings.DefaultColors);
            }, preview.GetPrice(), furniture.Settings.Icon, info, FurniturePlacer.GetCustomPrice(preview));
        }
    }
}
