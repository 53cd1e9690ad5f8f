/*
 * These tests check the mod's jobs inside one started game that every test shares. The first test
 * constructed writes a config with LogState and GiveItemsOnSpawn on, loads the Jewelry plugin
 * through the Chainloader and loads the game. Each test then spawns its own player and equips or
 * adds items. It runs frames for a given number of seconds while console output is captured, and
 * then asserts on the item database, on the transforms hung on the player, or on the captured
 * lines.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using UnityEngine;
using Xunit;

namespace Jewelry.Tests;

/// <summary>The jobs, through the plugin loaded as the example loads it, in one started game.</summary>
public class JobTests
{
    /// <summary>
    /// Lazy runs this setup once per process. The config file is written before the plugin is
    /// loaded, so it is already on disk when the plugin starts.
    /// </summary>
    private static readonly Lazy<bool> Started = new(() =>
    {
        Directory.CreateDirectory("BepInEx/config");
        File.WriteAllText("BepInEx/config/jewelry.cfg", "[Diagnostics]\nLogState = true\nGiveItemsOnSpawn = true\n");
        Chainloader.Load(Assembly.Load("Jewelry"));
        Game.Load();
        return true;
    });

    /// <summary>
    /// Reading Value here makes sure every test runs against the started game, whichever test runs
    /// first.
    /// </summary>
    public JobTests() => _ = Started.Value;

    /// <summary>The lines that the mod's log and the messages printed while the frames ran.</summary>
    private static string[] Logged(float seconds)
    {
        // Console.Out is put back in the finally block, so a frame that throws cannot leave later
        // output captured. Splitting on NewLine leaves an empty last entry when the output ends
        // with a newline.
        TextWriter console = Console.Out;
        StringWriter log = new();
        Console.SetOut(log);
        try
        {
            Game.Run(seconds);
        }
        finally
        {
            Console.SetOut(console);
        }

        return log.ToString().Split(Environment.NewLine);
    }

    /// <summary>
    /// Adds one of the prefab with this id to the player's inventory and returns the created item
    /// data, ready to equip.
    /// </summary>
    private static ItemDrop.ItemData Add(Player player, string id)
        => player.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab(id), 1);

    [Fact]
    public void EveryPieceIsAUtilityItemWithItsNameAndARecipeAtTheForge()
    {
        foreach (JewelryDef def in JewelryDefs.All)
        {
            ItemDrop.ItemData.SharedData shared = ObjectDB.instance.GetItemPrefab(def.Id).GetComponent<ItemDrop>().m_itemData.m_shared;
            Assert.Equal(ItemDrop.ItemData.ItemType.Utility, shared.m_itemType);
            Assert.Equal(def.Name, Localization.instance.Localize(shared.m_name));
            Assert.Equal(def.Description, Localization.instance.Localize(shared.m_description));
            // Single fails if no recipe makes this piece, and also if more than one does.
            Recipe recipe = ObjectDB.instance.m_recipes.Single(r => r.m_item.name == def.Id);
            Assert.Equal("$piece_forge", recipe.m_craftingStation.m_name);
            // The resources are compared in order, as (item name, amount) pairs.
            Assert.Equal(def.Recipe, recipe.m_resources.Select(r => (r.m_resItem.name, r.m_amount)));
        }
    }

    [Fact]
    public void AWornPieceHangsOnItsBoneShowingTheBodyShapesModel()
    {
        Player player = Game.SpawnPlayer();
        player.EquipItem(Add(player, "SkaRubyRing"));
        // The "(Clone)" suffix comes from Instantiate, so the attached piece is looked for as a
        // clone under the bone.
        Transform ring = Utils.FindChild(player.transform, "LeftHandRing1").Find("attach_LeftHandRing1(Clone)");
        Assert.True(ring.gameObject.activeInHierarchy);
        Assert.Equal(["model"], ring.Cast<Transform>().Where(m => m.gameObject.activeSelf).Select(m => m.name));

        player.EquipItem(Add(player, "SkaWovenCollar"));
        // The ring's attachment is gone after the collar is equipped, and Object's bool conversion
        // reports a destroyed object as false.
        Assert.False(ring);
        Assert.True(Utils.FindChild(player.transform, "Neck").Find("attach_Neck(Clone)").gameObject.activeInHierarchy);
        Assert.All(JewelryPlugin.Pieces, piece => Assert.True(piece.Placed));
    }

    [Fact]
    public void TheStateReportLogsRegistrationInventoryChangesAndSettledWornSlots()
    {
        Player player = Game.SpawnPlayer();
        string[] settled = Logged(5);
        // The test expects 18 registration lines, each listing the piece's parts.
        Assert.Equal(18, settled.Count(line => line.Contains(": in the item database, type Utility, parts [attach_")));
        Assert.Contains("[test] SkaWovenCollar: in the item database, type Utility, parts [attach_Neck], " +
                        "set against its bone, recipe at Forge for 4 Silver", settled.Single(line => line.Contains("SkaWovenCollar:")));
        Assert.Single(settled, line => line.Contains("[test] Inventory: SkaDiamondRing in slot (0, 0);"));
        Assert.Single(settled, line => line.EndsWith("[test] Utility slot: empty"));
        Assert.Single(settled, line => line.EndsWith("[test] Trinket slot: empty"));

        player.EquipItem(player.GetInventory().GetAllItems().Single(item => item.m_dropPrefab.name == "SkaRubyRing"));
        string[] worn = Logged(2);
        Assert.Single(worn, line => line.Contains("[test] Inventory:") && line.Contains("SkaRubyRing in slot (2, 0), equipped;"));
        // The report is the "Utility slot:" line together with the line that follows it.
        string report = string.Join("\n", worn.SkipWhile(line => !line.Contains("Utility slot:")).Take(2));
        Assert.Contains("[test] Utility slot: SkaRubyRing. Hung 'attach_LeftHandRing1(Clone)' on 'LeftHandRing1', active True", report);
        Assert.Contains("Body shape 0, model 'model' shown. 1 renderer(s), 1 on screen; size (0.020, 0.020, 0.020) m", report);
        Assert.Contains("and 0 mm from the bone (built for 0 mm;", report);
        Assert.Contains("renderer 'model': enabled True, layer Default, material 'Default-Material', shader 'Standard'", report);
    }

    [Fact]
    public void ANewPlayerGetsEachMissingPieceUntilTheInventoryIsFull()
    {
        Player player = Game.SpawnPlayer();
        player.EquipItem(Add(player, "SkaRubyRing"));
        // The ring plus 28 coins make 29 items. Three pieces then fit and 14 are refused, so the
        // inventory ends with 29 + 3 = 32 items.
        for (int i = 0; i < 28; i++)
        {
            Add(player, "Coins");
        }

        string[] log = Logged(5);
        Assert.Equal(["SkaDiamondRing", "SkaEmeraldRing", "SkaSpinelRing"], log
            .Where(line => line.Contains("GiveItemsOnSpawn: added ")).Select(line => line.Split(' ')[^4]));
        Assert.Equal(14, log.Count(line => line.Contains("GiveItemsOnSpawn: no room in the inventory for ")));
        Assert.Equal(29 + 3, player.GetInventory().GetAllItems().Count);
        Assert.Single(log, line => line == "[Center message] Test items added to your inventory: Diamond Ring, Emerald Ring, Spinel Ring");
        Assert.Contains("No room in the inventory for: Sapphire Ring, Aquamarine Ring, Gold Hoops,", string.Join("\n", log));
    }
}
