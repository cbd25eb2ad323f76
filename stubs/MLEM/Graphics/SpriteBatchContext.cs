// Part of the replacement for the MLEM library, written from the game's calls.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MLEM.Graphics;

/// <summary>The settings a <see cref="SpriteBatch"/> is begun with, so they can be handed on and a batch begun again with them.</summary>
public struct SpriteBatchContext
{
    public SpriteSortMode SortMode;
    public BlendState BlendState;
    public SamplerState SamplerState;
    public DepthStencilState DepthStencilState;
    public RasterizerState RasterizerState;
    public Effect Effect;
    public Matrix TransformMatrix;

    public SpriteBatchContext(SpriteSortMode sortMode = SpriteSortMode.Deferred, BlendState blendState = null, SamplerState samplerState = null,
        DepthStencilState depthStencilState = null, RasterizerState rasterizerState = null, Effect effect = null, Matrix? transformMatrix = null)
    {
        this.SortMode = sortMode;
        this.BlendState = blendState ?? BlendState.AlphaBlend;
        this.SamplerState = samplerState ?? SamplerState.LinearClamp;
        this.DepthStencilState = depthStencilState ?? DepthStencilState.None;
        this.RasterizerState = rasterizerState ?? RasterizerState.CullCounterClockwise;
        this.Effect = effect;
        this.TransformMatrix = transformMatrix ?? Matrix.Identity;
    }

    /// <summary>Begins <paramref name="batch"/> with these settings (null states are MonoGame's defaults; an all-zero matrix, as in a default context, counts as identity).</summary>
    public void Begin(SpriteBatch batch) =>
        batch.Begin(this.SortMode, this.BlendState, this.SamplerState, this.DepthStencilState, this.RasterizerState, this.Effect,
            this.TransformMatrix == default ? Matrix.Identity : this.TransformMatrix);
}

public static class SpriteBatchContextExtensions
{
    /// <summary>Begins <paramref name="batch"/> with the settings of <paramref name="context"/>.</summary>
    public static void Begin(this SpriteBatch batch, SpriteBatchContext context) => context.Begin(batch);
}
