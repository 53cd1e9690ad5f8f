/*
 * Polls every half second while logging or giving is switched on, following the local player.
 * After a new player appears it waits a few seconds and for the item database, then runs the
 * registration report and the item gift once for that player. After that, each check logs the
 * mod's items in the inventory when they change, and the equipped Utility and Trinket slots once
 * their state has held still for a second. The worn report reads private lists from VisEquipment
 * by reflection to find what the game hung on the character. Any exception switches both features
 * off.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace Jewelry;

/// <summary>
/// Reports the mod's state to the log for tests, and can give the player every piece. Both are off
/// unless the mod's configuration turns them on.
/// </summary>
internal sealed class JewelryDiagnostics : MonoBehaviour
{
    /// <summary>
    /// Delay after a new local player appears before anything is read or given.
    /// </summary>
    private const float SettleSeconds = 3f;
    private const float CheckSeconds = 0.5f;

    /// <summary>
    /// How long the worn state must stay unchanged before the worn pieces are reported.
    /// </summary>
    private const float WornReportDelay = 1f;

    /// <summary>
    /// These can be null if VisEquipment has no such field; the later reads use ?. so a null field
    /// counts as nothing hung.
    /// </summary>
    private static readonly FieldInfo UtilityInstancesField = PrivateField("m_utilityItemInstances");
    private static readonly FieldInfo TrinketInstancesField = PrivateField("m_trinketItemInstances");

    public bool LogState { get; set; }
    public bool GiveItems { get; set; }

    private Player _player;
    private float _readyAt;
    private float _nextCheck;
    /// <summary>
    /// The last inventory line logged. It starts empty, and a report is never empty, so the first
    /// report for each player is always logged.
    /// </summary>
    private string _inventoryState = "";
    private bool _introDone;
    private string _wornKey = "";
    /// <summary>
    /// float.MaxValue means no worn report is pending.
    /// </summary>
    private float _wornReportAt = float.MaxValue;

    private static FieldInfo PrivateField(string name)
        => typeof(VisEquipment).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);

    private void Update()
    {
        if (!LogState && !GiveItems)
        {
            return;
        }

        float now = Time.unscaledTime;
        if (now < _nextCheck)
        {
            return;
        }

        _nextCheck = now + CheckSeconds;
        Player player = Player.m_localPlayer;
        // Forgetting the player means that when one appears again it is treated as new and settles
        // again.
        if (!player)
        {
            _player = null;
            return;
        }

        // A new player restarts everything; for example, one appearing at 10 s gets its first
        // report at the first check at or after 13 s.
        if (player != _player)
        {
            _player = player;
            _readyAt = now + SettleSeconds;
            _introDone = false;
            // Clearing the saved states forces a fresh inventory and worn report for the new
            // player.
            _inventoryState = _wornKey = "";
            _wornReportAt = float.MaxValue;
        }

        // Every report and the gift look items up in ObjectDB, so nothing runs until it exists.
        if (now < _readyAt || !ObjectDB.instance)
        {
            return;
        }

        try
        {
            if (!_introDone)
            {
                // Marked done before running, so the intro runs only once per player even if it
                // throws.
                _introDone = true;
                if (LogState)
                {
                    ReportRegistration(player);
                }

                if (GiveItems)
                {
                    Give(player);
                }
            }

            if (LogState)
            {
                ReportInventory(player);
                ReportWorn(player, now);
            }
        }
        catch (Exception error)
        {
            // Turning both off logs the error once instead of every half second.
            JewelryPlugin.Log.LogWarning($"Diagnostics stopped after an error: {error}");
            LogState = GiveItems = false;
        }
    }

    /// <summary>
    /// Logs, for each piece, whether it is in the item database, its parts, whether it was set against its
    /// bone, and its recipe.
    /// </summary>
    private static void ReportRegistration(Player player)
    {
        // The recipe is the first one whose item's game object is named like the definition's id.
        foreach (JewelryDef def in JewelryDefs.All)
        {
            GameObject prefab = ObjectDB.instance.GetItemPrefab(def.Id);
            Recipe recipe = ObjectDB.instance.m_recipes
                .FirstOrDefault(r => r && r.m_item && r.m_item.gameObject.name == def.Id);
            string recipeText = "no recipe";
            if (recipe != null)
            {
                string costs = string.Join(", ", recipe.m_resources
                    .Select(r => $"{r.m_amount} {(r.m_resItem ? r.m_resItem.name : "?")}"));
                string station = recipe.m_craftingStation
                    ? Localization.instance.Localize(recipe.m_craftingStation.m_name)
                    : "no crafting station";
                recipeText = $"recipe at {station} for {costs}";
            }

            // A piece that was never built counts as not set against its bone.
            BuiltPiece piece = JewelryPlugin.Pieces.FirstOrDefault(p => p.Def.Id == def.Id);
            string type = prefab ? prefab.GetComponent<ItemDrop>().m_itemData.m_shared.m_itemType.ToString() : "?";
            string children = prefab
                ? string.Join(", ", prefab.transform.Cast<Transform>().Select(child => child.name))
                : "";
            Say($"{def.Id}: {(prefab ? "in the item database" : "NOT in the item database")}, type {type}, parts [{children}], " +
                $"{(piece?.Placed == true ? "set against its bone" : "NOT set against its bone")}, {recipeText}");
        }
    }

    /// <summary>
    /// Adds every piece that is missing. Pieces already owned are skipped, so relaunching never produces
    /// extra copies.
    /// </summary>
    private static void Give(Player player)
    {
        // Owned matches by prefab name, so any copy already held, equipped or not, prevents
        // another.
        Inventory inventory = player.GetInventory();
        List<string> added = [];
        List<string> refused = [];
        foreach (JewelryDef def in JewelryDefs.All)
        {
            if (Owned(inventory, def.Id).Any())
            {
                continue;
            }

            GameObject prefab = ObjectDB.instance.GetItemPrefab(def.Id);
            // An id missing from the item database is skipped without a message; the registration
            // report shows it instead.
            if (!prefab)
            {
                continue;
            }

            if (!inventory.CanAddItem(prefab, 1))
            {
                Say($"GiveItemsOnSpawn: no room in the inventory for {def.Id}");
                refused.Add(def.Name);
                continue;
            }

            inventory.AddItem(prefab, 1);
            Say($"GiveItemsOnSpawn: added {def.Id} to the inventory");
            added.Add(def.Name);
        }

        // Added and refused names go into one centred message; when everything is already owned,
        // no message is shown.
        List<string> notices = [];
        if (added.Count > 0)
        {
            notices.Add("Test items added to your inventory: " + string.Join(", ", added));
        }

        if (refused.Count > 0)
        {
            notices.Add("No room in the inventory for: " + string.Join(", ", refused));
        }

        if (notices.Count > 0)
        {
            player.Message(MessageHud.MessageType.Center, string.Join("\n", notices));
        }
    }

    private void ReportInventory(Player player)
    {
        Inventory inventory = player.GetInventory();
        List<string> found = [];
        foreach (JewelryDef def in JewelryDefs.All)
        {
            // Each copy is listed with its grid position, so two copies of one piece give two
            // entries.
            foreach (ItemDrop.ItemData item in Owned(inventory, def.Id))
            {
                found.Add($"{def.Id} in slot ({item.m_gridPos.x}, {item.m_gridPos.y})" +
                          $"{(item.m_equipped ? ", equipped" : "")}");
            }
        }

        string state = found.Count == 0 ? "none of this mod's items" : string.Join("; ", found);
        // Logs only when the line differs from the last one, so an unchanged inventory stays
        // quiet.
        if (state == _inventoryState)
        {
            return;
        }

        _inventoryState = state;
        Say($"Inventory: {state}");
    }

    private void ReportWorn(Player player, float now)
    {
        VisEquipment equipment = player.GetComponent<VisEquipment>();
        if (!equipment)
        {
            return;
        }

        (string Slot, ItemDrop.ItemData.ItemType Type, FieldInfo Instances)[] slots =
        [
            ("Utility", ItemDrop.ItemData.ItemType.Utility, UtilityInstancesField),
            ("Trinket", ItemDrop.ItemData.ItemType.Trinket, TrinketInstancesField),
        ];
        List<ItemDrop.ItemData> equipped = player.GetInventory().GetEquippedItems();
        // One "prefab/count" part per slot joined by "|", for example "SkaGoldHoops/1|/0" when
        // earrings are worn and the trinket slot is empty and has nothing hung.
        string key = string.Join("|", slots.Select(slot =>
        {
            ItemDrop.ItemData item = equipped.FirstOrDefault(i => i.m_shared.m_itemType == slot.Type);
            List<GameObject> hung = slot.Instances?.GetValue(equipment) as List<GameObject>;
            return $"{(item == null ? "" : PrefabName(item))}/{(hung == null ? 0 : hung.Count)}";
        }));
        // Any change restarts the delay, so a burst of changes gives one report, once the key has
        // held for WornReportDelay.
        if (key != _wornKey)
        {
            _wornKey = key;
            _wornReportAt = now + WornReportDelay;
        }

        if (now < _wornReportAt)
        {
            return;
        }

        // Clearing the time means the next report needs another change to the key.
        _wornReportAt = float.MaxValue;

        foreach ((string slotName, ItemDrop.ItemData.ItemType type, FieldInfo field) in slots)
        {
            // The first equipped item of the slot's type stands for the slot.
            ItemDrop.ItemData item = equipped.FirstOrDefault(i => i.m_shared.m_itemType == type);
            if (item == null)
            {
                Say($"{slotName} slot: empty");
                continue;
            }

            StringBuilder report = new($"{slotName} slot: {PrefabName(item)}. ");
            List<GameObject> instances = field?.GetValue(equipment) as List<GameObject>;
            if (instances == null || instances.Count == 0)
            {
                report.Append("The game has hung nothing on the character for it.");
                Say(report.ToString());
                continue;
            }

            // Matched by prefab name; a null piece skips the comparison with the built distance.
            BuiltPiece piece = JewelryPlugin.Pieces.FirstOrDefault(p => p.Def.Id == PrefabName(item));

            // Where the game put the piece: the bounds of its whole visible hierarchy.
            foreach (GameObject instance in instances.Where(i => i))
            {
                Transform t = instance.transform;
                Transform parent = t.parent;
                report.Append($"Hung '{instance.name}' on '{(parent ? parent.name : "nothing")}', " +
                              $"active {instance.activeInHierarchy}, world scale {Vec(t.lossyScale)}.");
                BodyFit fit = instance.GetComponentInChildren<BodyFit>();
                // Without a BodyFit the default model is assumed, which is also the model
                // CentreFromJoint falls back to.
                string fitted = fit ? fit.Shown : BodyFit.Default;
                report.Append($" Body shape {equipment.GetModelIndex()}, model '{fitted}' shown.");
                Renderer[] renderers = instance.GetComponentsInChildren<Renderer>();
                if (renderers.Length == 0)
                {
                    report.Append(" It has no renderers.");
                    continue;
                }

                // Starts from the first renderer's bounds, since an empty Bounds sits at the world
                // origin and Encapsulate would stretch it to include that point.
                Bounds visible = renderers[0].bounds;
                foreach (Renderer renderer in renderers)
                {
                    visible.Encapsulate(renderer.bounds);
                }

                // Expressed in the player's local space, so the offset does not depend on where
                // the character stands or faces.
                Vector3 offset = player.transform.InverseTransformPoint(visible.center);
                report.Append($" {renderers.Length} renderer(s), {renderers.Count(r => r.isVisible)}" +
                              $" on screen; " +
                              $"size {Vec(visible.size)} m; its middle is at {Vec(offset)} from the " +
                              "character's feet (x to its right, y up, z forward, in the pose of the moment)");
                if (parent)
                {
                    // Metres times 1000, printed without decimals: 0.0123 m gives "12 mm".
                    float distance = Vector3.Distance(visible.center, parent.position);
                    report.Append($" and {distance * 1000f:0} mm from the bone");
                    // Compares with the distance measured when the piece was built, for the body
                    // model now shown.
                    if (piece is { Placed: true })
                    {
                        report.Append($" (built for {piece.CentreFromJoint(fitted) * 1000f:0} mm; " +
                                      "these should agree to within a few mm)");
                    }
                }

                report.Append('.');

                // What draws it: each renderer's state, layer, material and shader.
                foreach (Renderer renderer in renderers)
                {
                    // The shared material is read so that logging does not create a per-renderer
                    // material copy.
                    Material material = renderer.sharedMaterial;
                    report.AppendLine()
                        .Append($"  renderer '{renderer.name}': enabled {renderer.enabled}, " +
                                $"layer {LayerMask.LayerToName(renderer.gameObject.layer)}, " +
                                (material
                                    ? $"material '{material.name}', shader '{material.shader.name}' " +
                                      $"(supported {material.shader.isSupported})"
                                    : "no material"));
                }
            }

            Say(report.ToString());
        }
    }

    /// <summary>
    /// Lazy: the inventory is filtered again each time the result is enumerated.
    /// </summary>
    private static IEnumerable<ItemDrop.ItemData> Owned(Inventory inventory, string id)
        => inventory.GetAllItems().Where(item => PrefabName(item) == id);

    /// <summary>
    /// Without a drop prefab the shared name is used, which matches an id only if it is spelled the
    /// same.
    /// </summary>
    private static string PrefabName(ItemDrop.ItemData item)
        => item.m_dropPrefab ? item.m_dropPrefab.name : item.m_shared.m_name;

    /// <summary>
    /// Invariant culture keeps "." as the decimal mark in any locale: 1.5 gives "1.500".
    /// </summary>
    private static string Num(float value)
        => value.ToString("0.000", CultureInfo.InvariantCulture);

    private static string Vec(Vector3 v)
        => $"({Num(v.x)}, {Num(v.y)}, {Num(v.z)})";

    /// <summary>
    /// The "[test]" prefix marks every diagnostic line in the log.
    /// </summary>
    private static void Say(string message)
    {
        JewelryPlugin.Log.LogInfo($"[test] {message}");
    }
}
