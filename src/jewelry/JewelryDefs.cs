/*
 * Builds the fixed table of jewelry definitions once, when the class is first used. Piece fills in
 * a JewelryDef's id, kind, name and description and copies its recipe pairs, and On then overrides
 * the joint of a definition Piece has just made, so the two nest inline in the array. Every other
 * definition keeps an empty Joint, so JointName falls back to the default for its kind:
 * LeftHandRing1 for rings, Spine2 for necklaces and Head for earrings.
 */
using System.Linq;
using Jotunn.Configs;

namespace Jewelry;

/// <summary>
/// Every jewelry item, with its name, description and recipe.
/// </summary>
internal static class JewelryDefs
{
    /// <summary>
    /// Diagnostics walk this array in order, so both reports and given items follow it. Each Id is
    /// also used as the item's prefab name, and its tokens are derived from it: "SkaDiamondRing"
    /// gives "item_skadiamondring" and "item_skadiamondring_description".
    /// </summary>
    public static readonly JewelryDef[] All =
    [
        // Rings.
        Piece("SkaDiamondRing", JewelryKind.Ring, "Diamond Ring", "A gold ring set with a sparkling diamond.",
            ("Coins", 100), ("Crystal", 2)),
        Piece("SkaEmeraldRing", JewelryKind.Ring, "Emerald Ring", "A gold ring set with a green emerald.",
            ("Coins", 100), ("GemstoneGreen", 1)),
        Piece("SkaRubyRing", JewelryKind.Ring, "Ruby Ring", "A gold ring set with a red ruby.",
            ("Coins", 100), ("Ruby", 2)),
        Piece("SkaSpinelRing", JewelryKind.Ring, "Spinel Ring", "A gold ring set with a pink spinel.",
            ("Coins", 100), ("Ruby", 1), ("Crystal", 1)),
        Piece("SkaSapphireRing", JewelryKind.Ring, "Sapphire Ring", "A gold ring set with a blue sapphire.",
            ("Coins", 100), ("GemstoneBlue", 1)),
        Piece("SkaAquamarineRing", JewelryKind.Ring, "Aquamarine Ring", "A gold ring set with a cyan aquamarine.",
            ("Coins", 100), ("Crystal", 1), ("GemstoneBlue", 1)),

        // Earrings.
        Piece("SkaGoldHoops", JewelryKind.Earrings, "Gold Hoops", "A pair of gold hoops.", ("Coins", 100)),
        Piece("SkaSilverHoops", JewelryKind.Earrings, "Silver Hoops", "A pair of silver hoops.", ("Silver", 1)),
        Piece("SkaDiamondStuds", JewelryKind.Earrings, "Diamond Studs", "A diamond for each ear, set in silver.",
            ("Silver", 1), ("Crystal", 2)),
        Piece("SkaPinkJewelDrops", JewelryKind.Earrings, "Pink Jewel Drop",
            "A small pink stone for each ear with a pink drop hanging from it.", ("Coins", 100), ("Ruby", 2)),
        Piece("SkaPearlEarrings", JewelryKind.Earrings, "Pearl Earrings", "A pearl for each ear.",
            ("Coins", 50), ("AmberPearl", 2)),
        Piece("SkaEmeraldDangles", JewelryKind.Earrings, "Emerald Dangle",
            "A square-cut emerald in a gold frame, hanging from a smaller one.", ("Coins", 100), ("GemstoneGreen", 2)),

        // Necklaces.
        Piece("SkaPinkJewelNecklace", JewelryKind.Necklace, "Pink Jewel Necklace",
            "A gold chain with a pink jewel at its centre.", ("Coins", 200), ("Ruby", 1)),
        Piece("SkaHeartNecklace", JewelryKind.Necklace, "Heart Necklace", "A silver chain with a red heart.",
            ("Silver", 2), ("Ruby", 1)),
        Piece("SkaEmeraldNecklace", JewelryKind.Necklace, "Emerald Necklace",
            "A gold necklace with green emeralds along its whole length.", ("Coins", 300), ("GemstoneGreen", 5)),
        On("Neck", Piece("SkaWovenCollar", JewelryKind.Necklace, "Woven Silver Collar",
            "A woven silver band worn close round the neck.", ("Silver", 4))),
        Piece("SkaThreeGemNecklace", JewelryKind.Necklace, "Three Gem Necklace",
            "A silver chain with three small gems and a fourth hanging below.", ("Silver", 2), ("Crystal", 4)),
        On("Neck", Piece("SkaBlackChoker", JewelryKind.Necklace, "Black Choker",
            "A plain black band for the neck.", ("DeerHide", 1), ("Coal", 1))),
    ];

    /// <summary>
    /// The crafting station is not set here, so every piece keeps the Forge default from
    /// JewelryDef.
    /// </summary>
    private static JewelryDef Piece(string id, JewelryKind kind, string name, string description,
        params (string, int)[] recipe)
    {
        JewelryDef def = new() { Id = id, Kind = kind, Name = name, Description = description };
        // Recipe starts as a new list on each instance, so the pairs are copied into a list owned
        // by this definition alone; passing no pairs leaves the recipe empty.
        def.Recipe.AddRange(recipe);
        return def;
    }

    /// <summary>A piece worn on a different joint from the kind's default.</summary>
    private static JewelryDef On(string joint, JewelryDef def)
    {
        // Changes the definition in place and returns the same instance, so for the collar
        // JointName gives "Neck" instead of the necklace default "Spine2".
        def.Joint = joint;
        return def;
    }
}
