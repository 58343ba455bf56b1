// The start: does the host's part. Creates the plug-in and calls its Awake as the mod loader and
// the engine do, sets up the local player riding a creature, then plays one frame per key.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

if (args.Length < 3)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- <ride skill> \"<creature's weapons, comma-separated>\" <key> [<key> ...]");
    return 1;
}

var plugin = new ValheimRidingAttack.ValheimRidingAttack();
typeof(ValheimRidingAttack.ValheimRidingAttack).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(plugin, null);

Humanoid creature = new Humanoid { m_name = "Creature" };
foreach (string weapon in args[1].Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
    creature.GetInventory().AddItem(new ItemDrop.ItemData { m_shared = { m_name = weapon, m_weapon = true } });

Player player = new Player { m_name = "Player" };
player.GetSkills().SetSkillLevel(Skills.SkillType.Ride, float.Parse(args[0], CultureInfo.InvariantCulture));
player.StartDoodadControl(new Sadle(creature));
Player.m_localPlayer = player;

foreach (string key in args.Skip(2))
{
    Console.WriteLine("frame: " + key);
    Input.KeysDown = new() { key };
    player.SetControls(key == "mouse0", key == "mouse1", key == "mouse2");
    player.Update();
}
return 0;
