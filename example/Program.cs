// Plays the hosts' part, since neither the mod loader nor the game can be had here: the loader
// starts the plug-in, then the game creates its objects with their prefab values and wakes them.
// Edit BepInEx/config/cyretec.ObriVex.cfg and start again to see each setting's effect.
using System;
using System.IO;
using System.Linq;
using UnityEngine;

// The loader puts the plug-in on a GameObject, and the engine runs its private Awake.
GameObject loader = new GameObject("BepInEx_Manager");
loader.AddComponent<ObriVex.ObriVex>();
loader.SendMessage("Awake");

// The last token is not one of the plug-in's, so that station keeps its own values.
string[] tokens = { "$piece_charcoalkiln", "$piece_smelter", "$piece_windmill", "$piece_spinningwheel", "$piece_blastfurnace", "$piece_eitrrefinery" };
Smelter[] stations = tokens.Select(token =>
{
  Smelter station = new GameObject(token).AddComponent<Smelter>();
  station.m_name = token;
  station.m_maxFuel = 10;
  station.m_maxOre = 10;
  station.m_fuelPerProduct = 3;
  station.m_secPerProduct = 30f;
  return station;
}).ToArray();

// One piece of each cost group with a requirement of 10, and a matched piece with none.
Piece[] pieces = { NewPiece("stone_wall_4x2", 10), NewPiece("iron_grate", 10), NewPiece("blackmarble_floor", 10), NewPiece("Piece_grausten_floor_2x2", 10), NewPiece("stone_arch") };

ItemDrop upgrader = new ItemDrop();
ItemDrop ordinary = new ItemDrop();
ObjectDB objectDB = new GameObject("ObjectDB").AddComponent<ObjectDB>();
objectDB.m_recipes.Add(new Recipe
{
  m_resources = new[]
  {
    new Piece.Requirement { m_resItem = upgrader, m_amount = 1, m_upgraderResource = true },
    new Piece.Requirement { m_resItem = ordinary, m_amount = 5 },
  },
});

Skills skills = new Skills();
skills.m_skills.Add(new Skills.Skill { m_level = 50f });
Minimap minimap = new GameObject("Minimap").AddComponent<Minimap>();
minimap.m_exploreRadius = 100f;

ItemDrop.ItemData meat = new ItemDrop.ItemData();
meat.m_shared.m_food = 50f;
meat.m_shared.m_foodStamina = 40f;
meat.m_shared.m_foodEitr = 10f;
Player player = new Player();
player.m_foods.Add(new Player.Food { m_item = meat, m_health = 20f, m_stamina = 10f, m_eitr = 2f });

foreach (Smelter station in stations)
  station.gameObject.SendMessage("Awake");
objectDB.gameObject.SendMessage("Awake");
minimap.gameObject.SendMessage("Start");
// A death lowers every skill by 5%.
skills.LowerAllSkills(0.05f);
float requirement = skills.m_skills[0].GetNextLevelRequirement();
float totalFood = player.GetTotalFoodValue();

Console.WriteLine($"Start: settings in {Path.GetFullPath("BepInEx/config/cyretec.ObriVex.cfg")}");
Console.WriteLine("Fast production (fuel/ore/fuel per product/seconds): " + string.Join(", ", stations.Select(station =>
  $"{station.m_name} {station.m_maxFuel}/{station.m_maxOre}/{station.m_fuelPerProduct}/{station.m_secPerProduct}")));
Console.WriteLine("Building costs: " + string.Join(", ", pieces.Select(piece =>
  $"{piece.gameObject.name} {(piece.m_resources.Length == 0 ? "none" : piece.m_resources[0].m_amount.ToString())}")));
Console.WriteLine($"Forge of Potential: upgrader success {upgrader.m_itemData.m_shared.m_upgradeChance}, break {upgrader.m_itemData.m_shared.m_breakChance}; ordinary success {ordinary.m_itemData.m_shared.m_upgradeChance}, break {ordinary.m_itemData.m_shared.m_breakChance}");
Console.WriteLine($"No skill loss: level 50 after a death is {skills.m_skills[0].m_level}");
Console.WriteLine($"Skill XP cost: next level needs {requirement}");
Console.WriteLine($"Map exploration radius: {minimap.m_exploreRadius} (prefab: 100)");
Console.WriteLine($"No food decay: total food value {totalFood} (full: 100, decayed: 32)");

static Piece NewPiece(string name, params int[] amounts)
{
  Piece piece = new GameObject(name).AddComponent<Piece>();
  piece.m_resources = amounts.Select(amount => new Piece.Requirement { m_amount = amount }).ToArray();
  return piece;
}
