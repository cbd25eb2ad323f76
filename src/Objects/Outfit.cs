/*
 * Holds worn clothes keyed by layer together with the occasions the outfit is meant for, and
 * scores or re-rolls those clothes. The intention share and style helpers skip layers that are
 * part of the person. EnsureIntentionsMatch drops intention flags the clothes no longer support.
 * SetRandomClothesItem picks a weighted item for one layer and re-rolls any layers that become
 * incompatible with it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MLEM.Extensions;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Objects;

[DataContract]
public class Outfit
{
    [DataMember]
    public readonly Dictionary<ClothesLayer, WornClothes> Clothes;
    [DataMember]
    public ClothesIntention Intentions;

    public Outfit(Dictionary<ClothesLayer, WornClothes> clothes = null)
    {
        this.Clothes = clothes ?? new();
        this.Intentions = ClothesIntention.Everyday;
    }

    /// <summary>
    /// Returns the fraction of counted items carrying the flag; for example, 3 of 4 gives 0.75.
    /// With no counted items the float division yields NaN, which fails the comparison in
    /// EnsureIntentionsMatch and so keeps the flag.
    /// </summary>
    public float GetIntentionPercentage(ClothesIntention intention)
    {
        var total = 0;
        var score = 0f;

        foreach (var item in this.Clothes.Values)
        {
            if (item.Type.Layer.IsPartOfPerson())
                continue;

            if (item.Type.Intentions.HasFlag(intention))
                score++;
            total++;
        }

        return score / total;
    }

    public StylePreference GetMostFittingStyle()
    {
        var points = TinyLife.Objects.Clothes.StylePreferences.ToDictionary(p => p, _ => 0);

        foreach (var item in this.Clothes.Values)
        {
            if (item.Type.Layer.IsPartOfPerson())
                continue;

            points[item.Type.StylePreference]++;
        }

        // Neutral counts a quarter, so 3 neutral items (0.75) lose to a single styled item (1),
        // but 5 neutral items (1.25) win.
        return points.MaxBy(kv => kv.Value * (kv.Key == StylePreference.Neutral ? 0.25f : 1)).Key;
    }

    public void EnsureIntentionsMatch(int outfitIndex)
    {
        foreach (var intention in TinyLife.Objects.Clothes.AllIntentions)
        {
            if (intention == ClothesIntention.None)
                continue;

            if (!this.Intentions.HasFlag(intention))
                continue;

            if (this.GetIntentionPercentage(intention) < intention.GetRequiredMatchPercentage())
            {
                this.Intentions &= ~intention;
            }
        }

        // The first outfit always ends up with the Everyday flag, even if it was just cleared
        // above.
        if (outfitIndex == 0)
            this.Intentions |= ClothesIntention.Everyday;
    }

    /// <summary>
    /// Set a random cothes item for the <paramref name="layer"/>, making sure all other currently equipped clothes are compatible.
    /// </summary>
    public void SetRandomClothesItem(Random random, Person person, ClothesLayer layer, ClothesIntention allowedIntentions = ClothesIntention.None, StylePreference? preferredStyle = null, bool keepOldColors = false, int maxPrice = 50, Func<Clothes, bool> additionalConditions = null)
    {
        var validClothes = person.GetValidClothes(layer).Where(c => additionalConditions?.Invoke(c) ?? true)
                                 .ToList();

        // A maxPrice of zero or less, or int.MaxValue, disables the price filter. Like the
        // intention filter below, it is dropped when it would leave nothing.
        if (maxPrice > 0 && maxPrice < int.MaxValue)
        {
            // filter by price
            var filteredVC = validClothes.Where(c => c.Price <= maxPrice).ToList();

            // if theres a cheap item available, use that and disregard everything else
            if (filteredVC.Count > 0)
                validClothes = filteredVC;
        }

        if (allowedIntentions != ClothesIntention.None)
        {
            // try to use only allowed intentions, but fall back to all intentions otherwise
            var filteredVC = validClothes.Where(c => (c.Intentions & allowedIntentions) != ClothesIntention.None)
                                 .ToList();
            if (filteredVC.Count > 0)
                validClothes = filteredVC;
        }

        if (validClothes.Count > 0)
        {
            // A null entry means wearing nothing on removable layers, weighted 1 for hair and
            // shoes and 10 otherwise. Styled items that differ from preferredStyle keep a quarter
            // of their weight.
            if (layer.CanTakeOff())
                validClothes.Add(null); // chance to be none
            var noneWeight = layer == ClothesLayer.Hair || layer == ClothesLayer.Shoes ? 1 : 10;

            var chosen = random.GetRandomWeightedEntry(validClothes,
                                c =>
                                {
                                    if (c is null)
                                        return noneWeight;

                                    var weight = c.RandomWeight(c, this);
                                    if (preferredStyle.HasValue && c.StylePreference != StylePreference.Neutral &&
                                        c.StylePreference != preferredStyle)
                                        weight *= 0.25f;
                                    return weight;
                                });
            if (chosen != null)
            {
                var colors = chosen.Colors.Select(s => random.GetRandomWeightedEntry(Enumerable.Range(0, s.Count).ToArray(),
                    c => chosen.RandomColorWeight(chosen, s, c))).ToArray();
                // Old colour indices are kept only for slots whose palette equals the new item's
                // palette at the same position.
                if (keepOldColors && this.Clothes.TryGetValue(layer, out var w))
                {
                    for (var i = 0; i < w.Colors.Length; i++)
                    {
                        if (colors.Length > i && chosen.Colors[i] == w.Type.Colors[i])
                            colors[i] = w.Colors[i];
                    }
                }

                // Arms reuse the body's first colour, so the Body layer must already be present
                // when Arms is chosen.
                if (layer == ClothesLayer.Arms)
                    colors[0] = this.Clothes[ClothesLayer.Body].Colors[0];

                this.Clothes[layer] = new WornClothes(chosen, colors);

                // validate & fix all other dependent clothes for compatibility
                foreach (var (dependentLayer, dependentClothes) in this.Clothes.ToArray())
                {
                    if (!TinyLife.Objects.Clothes.AreCompatible(chosen, dependentClothes.Type))
                    {
                        SetRandomClothesItem(random, person, dependentLayer, allowedIntentions, preferredStyle,
                            keepOldColors, maxPrice, c => TinyLife.Objects.Clothes.AreCompatible(chosen, c));
                    }
                }

                return;
            }
        }

        // Reached when no item is available or the null entry was drawn, leaving the layer empty.
        this.Clothes.Remove(layer); // ensure no item remains
    }
}
