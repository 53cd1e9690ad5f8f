using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Logging;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace Jewelry;

/// <summary>
/// Starts the mod: reads its two options, adds the English names, and builds every piece once the game's
/// own prefabs are loaded.
/// </summary>
[BepInPlugin(Guid, "Jewelry", "1.0.0")]
[BepInDependency(Jotunn.Main.ModGuid)]
internal sealed class JewelryPlugin : BaseUnityPlugin
{
    public const string Guid = "jewelry";

    /// <summary>
    /// The edge of a placeholder model, in metres. The pieces' art is not in this repository, so each body
    /// model is a small blank cube.
    /// </summary>
    private const float PlaceholderSize = 0.02f;

    public static ManualLogSource Log;

    /// <summary>Every piece built, in the order of JewelryDefs.All.</summary>
    public static readonly List<BuiltPiece> Pieces = [];

    private void Awake()
    {
        Log = Logger;
        JewelryDiagnostics diagnostics = gameObject.AddComponent<JewelryDiagnostics>();
        diagnostics.LogState = Config.Bind("Diagnostics", "LogState", false,
            "Logs [test] lines: each piece's registration, the inventory and the worn slots.").Value;
        diagnostics.GiveItems = Config.Bind("Diagnostics", "GiveItemsOnSpawn", false,
            "Gives a new local player every piece that it lacks.").Value;
        LocalizationManager.Instance.GetLocalization().AddTranslation("English", JewelryDefs.All
            .SelectMany(def => new[] { (def.NameToken, def.Name), (def.DescriptionToken, def.Description) })
            .ToDictionary(word => word.Item1, word => word.Item2));
        PrefabManager.OnVanillaPrefabsAvailable += AddPieces;
    }

    /// <summary>Runs once: the items stay with Jotunn for every later load of the game's prefabs.</summary>
    private void AddPieces()
    {
        PrefabManager.OnVanillaPrefabsAvailable -= AddPieces;
        Transform skeleton = PrefabManager.Instance.GetPrefab("Player").transform;
        foreach (JewelryDef def in JewelryDefs.All)
        {
            GameObject prefab = new(def.Id);
            ItemDrop.ItemData.SharedData shared = prefab.AddComponent<ItemDrop>().m_itemData.m_shared;
            shared.m_itemType = ItemDrop.ItemData.ItemType.Utility;
            BuiltPiece piece = new() { Def = def, Shared = shared, WornVisual = new GameObject("attach_" + def.JointName).transform };
            piece.WornVisual.SetParent(prefab.transform);
            foreach (string model in new[] { BodyFit.Default, BodyFit.Feminine, BodyFit.Slim })
            {
                Transform placeholder = GameObject.CreatePrimitive(PrimitiveType.Cube).transform;
                placeholder.name = model;
                placeholder.SetParent(piece.WornVisual, false);
                placeholder.localScale = new Vector3(PlaceholderSize, PlaceholderSize, PlaceholderSize);
            }

            Place(piece, Utils.FindChild(skeleton, def.JointName));
            // Inactive in the prefab, so BodyFit starts on the copy that the game hangs on the character.
            piece.WornVisual.gameObject.SetActive(false);
            piece.WornVisual.gameObject.AddComponent<BodyFit>();
            ItemManager.Instance.AddItem(new CustomItem(prefab, false, new ItemConfig
            {
                Name = "$" + def.NameToken,
                Description = "$" + def.DescriptionToken,
                CraftingStation = def.CraftingStation,
                Requirements = def.Recipe.Select(cost => new RequirementConfig(cost.Item1, cost.Item2)).ToArray(),
            }));
            Pieces.Add(piece);
        }
    }

    /// <summary>
    /// Sets the worn visual on its joint of the player prefab's skeleton and measures each model there, while
    /// every model is shown. A missing joint leaves the piece unplaced.
    /// </summary>
    private static void Place(BuiltPiece piece, Transform joint)
    {
        if (!joint)
        {
            Log.LogWarning($"{piece.Def.Id}: the player's skeleton has no joint '{piece.Def.JointName}'");
            return;
        }

        piece.JointPosition = joint.position;
        piece.WornVisual.position = joint.position;
        foreach (Transform model in piece.WornVisual)
        {
            piece.ModelCentres[model.name] = model.GetComponent<Renderer>().bounds.center;
        }

        piece.Placed = true;
    }
}
