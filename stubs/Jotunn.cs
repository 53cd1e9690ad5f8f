// Stand-in for the Jotunn modding library, which no registry serves: item and requirement configs,
// custom items, and the managers that hand the game's prefabs on, keep the translations, and add the
// custom items with their recipes when the item database wakes.
using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn
{
    public static class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}

namespace Jotunn.Configs
{
    public static class CraftingStations
    {
        public const string Forge = "forge";
    }

    public class ItemConfig
    {
        public string Name { get; set; }
        public string Description { get; set; }

        /// <summary>The prefab name of the station.</summary>
        public string CraftingStation { get; set; }
        public RequirementConfig[] Requirements { get; set; } = [];
    }

    public class RequirementConfig(string item, int amount)
    {
        /// <summary>The prefab name of the item.</summary>
        public string Item { get; } = item;
        public int Amount { get; } = amount;
    }
}

namespace Jotunn.Entities
{
    public class CustomItem
    {
        public CustomItem(GameObject itemPrefab, bool fixReference, ItemConfig itemConfig)
        {
            ItemPrefab = itemPrefab;
            ItemConfig = itemConfig;
            ItemDrop.ItemData.SharedData shared = itemPrefab.GetComponent<ItemDrop>().m_itemData.m_shared;
            shared.m_name = itemConfig.Name;
            shared.m_description = itemConfig.Description;
        }

        public GameObject ItemPrefab { get; }
        public ItemConfig ItemConfig { get; }
    }

    public class CustomLocalization
    {
        /// <summary>The game here speaks English alone, so only English words reach it.</summary>
        public void AddTranslation(string language, Dictionary<string, string> translations)
        {
            if (language != "English")
            {
                return;
            }

            foreach (KeyValuePair<string, string> word in translations)
            {
                Localization.instance.AddWord(word.Key, word.Value);
            }
        }
    }
}

namespace Jotunn.Managers
{
    public class PrefabManager
    {
        public static PrefabManager Instance { get; } = new();

        public static event Action OnVanillaPrefabsAvailable;

        public GameObject GetPrefab(string name) => Game.Prefabs.TryGetValue(name, out GameObject prefab) ? prefab : null;

        internal static void VanillaPrefabsAvailable() => OnVanillaPrefabsAvailable?.Invoke();
    }

    public class ItemManager
    {
        private readonly List<CustomItem> _items = [];

        public static ItemManager Instance { get; } = new();

        public bool AddItem(CustomItem item)
        {
            _items.Add(item);
            return true;
        }

        /// <summary>
        /// When the item database wakes: adds each item and its recipe, looking the station up by prefab name
        /// and each requirement by item name. An unknown name leaves the requirement without an item.
        /// </summary>
        internal void Register(ObjectDB db)
        {
            foreach (CustomItem item in _items)
            {
                db.m_items.Add(item.ItemPrefab);
                GameObject station = PrefabManager.Instance.GetPrefab(item.ItemConfig.CraftingStation);
                db.m_recipes.Add(new Recipe
                {
                    m_item = item.ItemPrefab.GetComponent<ItemDrop>(),
                    m_craftingStation = station ? station.GetComponent<CraftingStation>() : null,
                    m_resources = item.ItemConfig.Requirements.Select(requirement => new Piece.Requirement
                    {
                        m_resItem = db.GetItemPrefab(requirement.Item)?.GetComponent<ItemDrop>(),
                        m_amount = requirement.Amount,
                    }).ToArray(),
                });
            }
        }
    }

    public class LocalizationManager
    {
        private readonly CustomLocalization _localization = new();

        public static LocalizationManager Instance { get; } = new();

        public CustomLocalization GetLocalization() => _localization;
    }
}
