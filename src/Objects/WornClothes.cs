/*
 * A clothes item as worn, with one colour index per colour slot of its type and an optional price
 * that overrides the type's price.
 */
using System.Linq;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using TinyLife.World;

namespace TinyLife.Objects;

[DataContract]
public class WornClothes
{
    [DataMember]
    public readonly Clothes Type;
    [DataMember]
    public int[] Colors;
    [DataMember]
    public bool FromStorage;
    [DataMember(EmitDefaultValue = false)]
    public float? CustomPrice;

    public WornClothes(Clothes type, int[] colors)
    {
        this.Type = type;
        this.Colors = colors;
    }

    public Color GetColor(int layer)
    {
        return this.Type.Colors[layer][this.Colors[layer]];
    }

    public bool Validate()
    {
        if (this.Type is null)
            return false;

        if (this.Colors.Length != this.Type.Colors.Length)
            return false;

        // Each stored index must fall inside its slot's palette, because GetColor looks the colour
        // up by that index.
        for (var i = 0; i < this.Colors.Length; i++)
            if (this.Type.Colors[i].Count <= this.Colors[i])
                return false;

        return true;
    }

    public float GetPrice() => this.CustomPrice ?? this.Type.Price;
}
