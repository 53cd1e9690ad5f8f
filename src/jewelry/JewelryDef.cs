using System.Collections.Generic;
using Jotunn.Configs;

namespace Jewelry;

internal sealed class JewelryDef
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public string Description { get; set; } = "";
    public JewelryKind Kind { get; set; }

    /// <summary>The joint the piece is worn on. Empty takes the kind's default.</summary>
    public string Joint { get; set; } = "";
    public string CraftingStation { get; set; } = CraftingStations.Forge;

    /// <summary>List of (prefab name, amount) pairs, so no mod needs to be referenced just to name an item.</summary>
    public List<(string, int)> Recipe { get; set; } = [];

    /// <summary>
    /// For example, Id "SkaRubyRing" gives "item_skarubyring" and "item_skarubyring_description".
    /// </summary>
    public string NameToken => "item_" + Id.ToLowerInvariant();
    public string DescriptionToken => NameToken + "_description";

    /// <summary>
    /// Every kind other than Ring and Necklace, which means Earrings, goes on "Head".
    /// </summary>
    public static string DefaultJoint(JewelryKind kind)
        => kind switch
        {
            JewelryKind.Ring => "LeftHandRing1",
            JewelryKind.Necklace => "Spine2",
            _ => "Head",
        };

    /// <summary>
    /// Only an empty Joint falls back to the kind's default.
    /// </summary>
    public string JointName => Joint != "" ? Joint : DefaultJoint(Kind);
}
