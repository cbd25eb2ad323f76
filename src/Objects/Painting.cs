/*
 * Furniture that shows a PaintingType's image on top of its frame. It scales its price by the
 * type's markup and counts as invalid without a type. Progress doubles as the image's opacity and
 * as the gate for showing the selling price. While attached to a wall, pick-up, scrap and sell
 * actions are hidden.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Graphics;
using MLEM.Misc;
using MLEM.Textures;
using TinyLife.Actions;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Objects;

public class Painting : Furniture
{
    [DataMember] public PaintingType PaintingType;
    [DataMember] public bool EmitsCreativeEmotion;

    /// <summary>
    /// Overlay regions per rotation. Draw only uses the first region for each direction.
    /// </summary>
    private readonly Dictionary<Direction2, TextureRegion[]> overlayTextures;

    /// <summary>
    /// Defaults to 1, meaning finished. Values below 1 fade the image and hide the price.
    /// </summary>
    [DataMember] public float Progress = 1;

    public Painting(System.Guid id, FurnitureType type, int[] colors, Map map, Vector2 pos, float floor) : base(id, type, colors, map, pos, floor)
    {
        this.overlayTextures = FurnitureType.GetTextures(type.Settings.TextureName + "Overlay");
    }

    public override void Draw(GameTime time, object batch, Vector2 pos, float floor, Vector2 drawPos, Color? overrideColor, Direction2 rotation, int[] colors, float drawScale, bool pivot, ParentInfo parent, float depthOffset, List<StaticSpriteBatch.Item> items)
    {
        base.Draw(time, batch, pos, floor, drawPos, overrideColor, rotation, colors, drawScale, pivot, parent, depthOffset, items);

        // The pivot is subtracted only after base.Draw, so the base sprite still gets the original
        // position.
        if (pivot)
            drawPos -= this.Type.GetReferenceTexture(rotation).PivotPixels;

        if (this.overlayTextures.TryGetValue(rotation, out var overlayTextures))
        {
            this.Type.DrawColumns(this.Map, pos, floor, batch, drawPos, rotation, overlayTextures[0], overrideColor ?? Color.White, drawScale, items, pivot, parent, depthOffset);
        }

        // draw painting
        if (this.PaintingType != null && rotation != Direction2.Up && rotation != Direction2.Left)
        {
            var effect = rotation == Direction2.Down ? SpriteEffects.FlipHorizontally : SpriteEffects.None;
            // At a Progress of 0.5 the image is drawn at half opacity. An override colour replaces
            // this fade entirely.
            var color = Color.White * this.Progress;
            this.Type.DrawColumns(this.Map, pos, floor, batch, drawPos, rotation, this.PaintingType.Texture, overrideColor ?? color, drawScale, items, pivot, parent, depthOffset + 0.01f, effect);
        }
    }

    /// <summary>
    /// Without a painting type the markup is 1, so the base price is unchanged.
    /// </summary>
    public override float GetPrice()
        => base.GetPrice() * (this.PaintingType?.BaseMarkup ?? 1f);

    public override bool Validate()
        => this.PaintingType != null && base.Validate();

    public override void GetDescription(List<string> description, bool forHoverInfo)
    {
        base.GetDescription(description, forHoverInfo);
        if (this.Progress >= 1f)
            description.Add(this.GetPrice().ToSellingPriceString());
    }

    public override CanExecuteResult CanExecuteAction(ActionType action, ActionInfo info, bool automatic, bool isAuxiliary)
    {
        // Hiding these actions keeps a wall-mounted painting from being removed through them.
        if (this.AttachedWall != null && (action == ActionType.PickUp || action == ActionType.Scrap || action == ActionType.Sell))
            return CanExecuteResult.Hidden;
        return base.CanExecuteAction(action, info, automatic, isAuxiliary);
    }
}
