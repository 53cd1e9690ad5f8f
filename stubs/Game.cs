// Stand-in for the game's own classes, which no registry serves: the item database, items, recipes,
// English words, the inventory, the player and what it wears. Game does the game's part of a start for
// the example and the tests: the vanilla prefabs, then the item database; the local player's spawn;
// frames.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Jotunn.Managers;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Game
{
    private const float FrameSeconds = 0.05f;

    internal static readonly Dictionary<string, GameObject> Prefabs = [];

    /// <summary>The vanilla prefabs, then the item database.</summary>
    public static void Load()
    {
        GameObject player = Prefab("Player");
        player.AddComponent<Player>();
        player.AddComponent<VisEquipment>();
        Transform spine2 = Bone(Bone(Bone(player.transform, "Visual", 0, 0), "Hips", 0, 1), "Spine2", 0, 0.35f);
        Bone(Bone(spine2, "Neck", 0, 0.2f), "Head", 0, 0.1f);
        Bone(Bone(spine2, "LeftHand", -0.6f, -0.35f), "LeftHandRing1", -0.05f, -0.08f);
        Prefab("forge").AddComponent<CraftingStation>().m_name = "$piece_forge";
        foreach (string item in new[] { "Coins", "Crystal", "GemstoneGreen", "GemstoneBlue", "Ruby", "Silver", "AmberPearl", "DeerHide", "Coal" })
        {
            ItemDrop.ItemData.SharedData shared = Prefab(item).AddComponent<ItemDrop>().m_itemData.m_shared;
            shared.m_name = "$item_" + item.ToLowerInvariant();
            shared.m_itemType = ItemDrop.ItemData.ItemType.Material;
        }

        PrefabManager.VanillaPrefabsAvailable();
        new GameObject("_GameMain").AddComponent<ObjectDB>();
    }

    /// <summary>A new local player, in place of the one before it.</summary>
    public static Player SpawnPlayer()
    {
        Object.Destroy(Player.m_localPlayer ? Player.m_localPlayer.gameObject : null);
        return Player.m_localPlayer = Object.Instantiate(Prefabs["Player"]).GetComponent<Player>();
    }

    public static void Run(float seconds)
    {
        for (int frames = (int)Math.Round(seconds / FrameSeconds); frames > 0; frames--)
        {
            Time.Step(FrameSeconds);
        }
    }

    private static GameObject Prefab(string name) => Prefabs[name] = new GameObject(name);

    private static Transform Bone(Transform parent, string name, float x, float y)
    {
        Transform bone = new GameObject(name).transform;
        bone.SetParent(parent, false);
        bone.localPosition = new Vector3(x, y, 0);
        return bone;
    }
}

public static class Utils
{
    /// <summary>The first transform of that name below the parent, at any depth.</summary>
    public static Transform FindChild(Transform parent, string name)
    {
        foreach (Transform child in parent)
        {
            Transform found = child.name == name ? child : FindChild(child, name);
            if (found)
            {
                return found;
            }
        }

        return null;
    }
}

public struct Vector2i(int x, int y)
{
    public int x = x;
    public int y = y;
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new();

    public class ItemData
    {
        public SharedData m_shared = new();
        public GameObject m_dropPrefab;
        public bool m_equipped;
        public Vector2i m_gridPos;

        internal ItemData Clone() => (ItemData)MemberwiseClone();

        public enum ItemType
        {
            Material,
            Utility,
            Trinket,
        }

        public class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public ItemType m_itemType;
        }
    }
}

public class Piece
{
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount;
    }
}

public class CraftingStation : MonoBehaviour
{
    public string m_name = "";
}

public class Recipe : Object
{
    public ItemDrop m_item;
    public CraftingStation m_craftingStation;
    public Piece.Requirement[] m_resources = [];
}

public class ObjectDB : MonoBehaviour
{
    public List<GameObject> m_items = [];
    public List<Recipe> m_recipes = [];

    public static ObjectDB instance { get; private set; }

    /// <summary>Holds the vanilla items; the modding library then adds its items and recipes.</summary>
    private void Awake()
    {
        instance = this;
        m_items.AddRange(Game.Prefabs.Values.Where(prefab => prefab.GetComponent<ItemDrop>()));
        ItemManager.Instance.Register(this);
    }

    public GameObject GetItemPrefab(string name) => m_items.FirstOrDefault(item => item.name == name);
}

public class Localization
{
    private readonly Dictionary<string, string> _words = new() { ["piece_forge"] = "Forge" };

    public static Localization instance { get; } = new();

    public void AddWord(string key, string value) => _words[key] = value;

    /// <summary>Each "$token" becomes its English word; an unknown token stays as it is.</summary>
    public string Localize(string text)
        => Regex.Replace(text, @"\$(\w+)", token => _words.TryGetValue(token.Groups[1].Value, out string word) ? word : token.Value);
}

public class MessageHud
{
    public enum MessageType
    {
        Center = 2,
    }
}

/// <summary>8 x 4 slots, one item a slot.</summary>
public class Inventory
{
    private const int Width = 8;
    private const int Height = 4;
    private readonly List<ItemDrop.ItemData> _items = [];

    public List<ItemDrop.ItemData> GetAllItems() => _items;

    public List<ItemDrop.ItemData> GetEquippedItems() => _items.Where(item => item.m_equipped).ToList();

    public bool CanAddItem(GameObject prefab, int stack = -1) => _items.Count < Width * Height;

    /// <summary>One item of the prefab in the first free slot, or null when there is none.</summary>
    public ItemDrop.ItemData AddItem(GameObject prefab, int amount)
    {
        if (!CanAddItem(prefab))
        {
            return null;
        }

        int slot = Enumerable.Range(0, Width * Height)
            .First(free => _items.All(item => item.m_gridPos.x + item.m_gridPos.y * Width != free));
        ItemDrop.ItemData added = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
        added.m_dropPrefab = prefab;
        added.m_gridPos = new Vector2i(slot % Width, slot / Width);
        _items.Add(added);
        return added;
    }
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;
    private Inventory m_inventory;

    private void Awake() => m_inventory = new Inventory();

    public Inventory GetInventory() => m_inventory;

    /// <summary>The centre-screen message, printed.</summary>
    public void Message(MessageHud.MessageType type, string msg) => Console.WriteLine($"[{type} message] {msg}");

    /// <summary>Wears the item in its slot, in place of the one there before.</summary>
    public bool EquipItem(ItemDrop.ItemData item)
    {
        foreach (ItemDrop.ItemData worn in m_inventory.GetEquippedItems()
                     .Where(worn => worn.m_shared.m_itemType == item.m_shared.m_itemType))
        {
            worn.m_equipped = false;
        }

        item.m_equipped = true;
        GetComponent<VisEquipment>().Hang(item);
        return true;
    }
}

public class VisEquipment : MonoBehaviour
{
    private int m_modelIndex;
    private List<GameObject> m_utilityItemInstances;
    private List<GameObject> m_trinketItemInstances;

    /// <summary>The body shape: 0 or 1.</summary>
    public int GetModelIndex() => m_modelIndex;

    public void SetModel(int index) => m_modelIndex = index;

    /// <summary>
    /// Hangs a copy of each "attach_" + joint child of the item's prefab on that joint at its origin, active,
    /// in place of what the slot held.
    /// </summary>
    internal void Hang(ItemDrop.ItemData item)
    {
        ref List<GameObject> instances = ref item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Trinket
            ? ref m_trinketItemInstances
            : ref m_utilityItemInstances;
        instances?.ForEach(Destroy);
        instances = [];
        foreach (Transform attach in item.m_dropPrefab.transform)
        {
            Transform joint = attach.name.StartsWith("attach_") ? Utils.FindChild(transform, attach.name.Substring(7)) : null;
            if (joint)
            {
                GameObject copy = Instantiate(attach.gameObject);
                copy.transform.SetParent(joint, false);
                copy.transform.localPosition = Vector3.zero;
                copy.SetActive(true);
                instances.Add(copy);
            }
        }
    }
}
