// The start a user runs: it does the game's part through the stand-ins in stubs/ and no more.
// Arguments: [--body N] [--plugin GUID]... [PieceId]...
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;

int body = 0;
List<string> wear = [];
for (int i = 0; i < args.Length; i++)
{
    switch (args[i])
    {
        case "--body":
            body = int.Parse(args[++i]);
            break;
        case "--plugin":
            Chainloader.PluginInfos[args[++i]] = new PluginInfo();
            break;
        default:
            wear.Add(args[i]);
            break;
    }
}

Chainloader.Load(Assembly.Load("Jewelry"));
Game.Load();
Player player = Game.SpawnPlayer();
player.GetComponent<VisEquipment>().SetModel(body);
Game.Run(5);
foreach (string id in wear)
{
    ItemDrop.ItemData item = player.GetInventory().GetAllItems().FirstOrDefault(owned => owned.m_dropPrefab.name == id);
    if (item == null)
    {
        Console.WriteLine($"{id} is not in the inventory: skipped");
        continue;
    }

    player.EquipItem(item);
}

Game.Run(3);
