/*
 * Tests the plug-in by acting as its loader and as the game: a static constructor starts it once
 * in a fresh temporary working directory whose settings file already holds one saved value. Each
 * test builds objects with prefab-like values, wakes them with SendMessage or calls the stub
 * methods the plug-in changes, and then checks the fields. With switches one of the plug-in's
 * static settings for a single action and restores it, so each test starts from the startup
 * values.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;
using Xunit;
using static ObriVex.ObriVex;

// The patches and settings are process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ObriVexTests
{
  /// <summary>
  /// A new, uniquely named temporary directory, so no settings file from an earlier run is read.
  /// </summary>
  static readonly string m_workingDirectory = Directory.CreateTempSubdirectory("ObriVex").FullName;
  static readonly string m_configPath = Path.Combine(m_workingDirectory, "BepInEx", "config", "cyretec.ObriVex.cfg");

  /// <summary>
  /// The loader starts the plug-in once per run, in a fresh working directory whose settings file
  /// already holds one saved value.
  /// </summary>
  static ObriVexTests()
  {
    Directory.CreateDirectory(Path.GetDirectoryName(m_configPath));
    // The stub ConfigFile matches saved lines by section and key; the startup test expects this 7
    // to win over the default, while every other entry starts at its default.
    File.WriteAllText(m_configPath, "[Stone Cost]\nProductionSmelterMaxOre = 7\n");
    // Must come before the plug-in is created: its base constructor opens BepInEx/config/GUID.cfg
    // relative to the working directory.
    Directory.SetCurrentDirectory(m_workingDirectory);
    GameObject loader = new GameObject("BepInEx_Manager");
    loader.AddComponent<ObriVex.ObriVex>();
    loader.SendMessage("Awake");
  }

  // Sets a setting for one action and puts it back.
  static void With<T>(ConfigEntry<T> entry, T value, Action action)
  {
    T saved = entry.Value;
    entry.Value = value;
    // Restoring in finally keeps a failed assertion inside the action from leaving the setting
    // changed for the tests that follow.
    try
    {
      action();
    }
    finally
    {
      entry.Value = saved;
    }
  }

  static void AssertStation(string token, int maxFuel, int maxOre, int fuelPerProduct, float secPerProduct)
  {
    // Prefab values as in the example host, set before Awake because the expected values are what
    // Awake leaves; a station the plug-in ignores keeps all four.
    Smelter station = new GameObject(token).AddComponent<Smelter>();
    station.m_name = token;
    station.m_maxFuel = 10;
    station.m_maxOre = 10;
    station.m_fuelPerProduct = 3;
    station.m_secPerProduct = 30f;
    station.gameObject.SendMessage("Awake");
    Assert.Equal((maxFuel, maxOre, fuelPerProduct, secPerProduct),
      (station.m_maxFuel, station.m_maxOre, station.m_fuelPerProduct, station.m_secPerProduct));
  }

  static Piece NewPiece(string name, params int[] amounts)
  {
    Piece piece = new GameObject(name).AddComponent<Piece>();
    piece.m_resources = amounts.Select(amount => new Piece.Requirement { m_amount = amount }).ToArray();
    return piece;
  }

  static ObjectDB WakeObjectDB(params Piece.Requirement[] requirements)
  {
    // Sending Awake is what makes the building-cost and forge changes happen, so pieces and items
    // must exist before this call.
    ObjectDB objectDB = new GameObject("ObjectDB").AddComponent<ObjectDB>();
    objectDB.m_recipes.Add(new Recipe { m_resources = requirements });
    objectDB.gameObject.SendMessage("Awake");
    return objectDB;
  }

  [Fact]
  public void Start_KeepsSavedValueAndWritesEveryOtherEntryAtItsDefault()
  {
    string[] lines = File.ReadAllLines(m_configPath);
    // Counts the plug-in's public static config entries; the stub writes one key = value line per
    // bound entry and starts descriptions with ##, so the counts match only if each entry was
    // written.
    int bound = typeof(ObriVex.ObriVex).GetFields(BindingFlags.Public | BindingFlags.Static)
      .Count(field => field.GetValue(null) is ConfigEntryBase);

    Assert.Equal(bound, lines.Count(line => line.Contains(" = ") && !line.StartsWith("#")));
    Assert.Contains("ProductionSmelterMaxOre = 7", lines);
    Assert.Contains("ProductionSmelterMaxFuel = 50", lines);
    // The stub writes values with the invariant culture, so this reads 0.2 on any machine.
    Assert.Contains("SkillXpCostMultiplier = 0.2", lines);
    AssertStation("$piece_smelter", 50, 7, 1, 2f);
  }

  [Fact]
  public void FastProduction_GivesEachStationItsSettings()
  {
    AssertStation("$piece_charcoalkiln", 0, 50, 1, 2f);
    AssertStation("$piece_smelter", 50, 7, 1, 2f);
    // The windmill and spinning wheel keep their fuel fields.
    AssertStation("$piece_windmill", 10, 50, 3, 2f);
    AssertStation("$piece_spinningwheel", 10, 40, 3, 2f);
    AssertStation("$piece_blastfurnace", 50, 20, 1, 2f);
  }

  [Fact]
  public void FastProduction_LeavesOtherStationsAndAllWhenSwitchedOff()
  {
    AssertStation("$piece_eitrrefinery", 10, 10, 3, 30f);
    With(enableFastProductionPatch, false, () => AssertStation("$piece_smelter", 10, 10, 3, 30f));
  }

  [Fact]
  public void BuildingCosts_SetFirstRequirementOfEachGroupButNotOfClones()
  {
    Piece[] pieces =
    {
      NewPiece("stone_wall_4x2", 10, 10), NewPiece("iron_grate", 10, 10), NewPiece("blackmarble_2x2x2", 10, 10),
      NewPiece("Piece_grausten_wall_2x2", 10, 10), NewPiece("stone_wall_4x2(Clone)", 10, 10),
    };
    WakeObjectDB();

    // Only the first requirement changes, and the piece whose name ends in (Clone) keeps 10.
    Assert.Equal(new[] { 6, 2, 4, 4, 10 }, pieces.Select(piece => piece.m_resources[0].m_amount));
    Assert.All(pieces, piece => Assert.Equal(10, piece.m_resources[1].m_amount));
  }

  [Fact]
  public void BuildingCosts_LeaveGroupsSwitchedOff()
  {
    foreach ((ConfigEntry<bool> group, string name) in new[]
    {
      (enableStoneCostPatch, "stone_wall_4x2"), (enableIronCostPatch, "iron_grate"),
      (enableBlackMarbleCostPatch, "blackmarble_2x2x2"), (enableGraustenCostPatch, "Piece_grausten_wall_2x2"),
    })
    {
      Piece piece = NewPiece(name, 10);
      // With wraps only the wake, so the group is switched on again before the next one is
      // checked.
      With(group, false, () => WakeObjectDB());
      Assert.Equal(10, piece.m_resources[0].m_amount);
    }
  }

  [Fact]
  public void BuildingCosts_SkipPiecesWithoutRequirementsAndGoOn()
  {
    Piece empty = NewPiece("stone_arch");
    Piece nullFirst = NewPiece("stone_pillar", 10, 10);
    nullFirst.m_resources[0] = null;
    // Created after the two pieces without a usable first requirement; its cost of 2 shows the
    // pass went on past them instead of stopping.
    Piece after = NewPiece("stone_stair", 10);
    WakeObjectDB();

    Assert.Empty(empty.m_resources);
    Assert.Null(nullFirst.m_resources[0]);
    Assert.Equal(10, nullFirst.m_resources[1].m_amount);
    Assert.Equal(2, after.m_resources[0].m_amount);
  }

  [Fact]
  public void PotentialForge_SetsUpgraderOddsWithBreakChanceCapped()
  {
    ItemDrop upgrader = new ItemDrop();
    ItemDrop ordinary = new ItemDrop();
    // Break chance asked at 0.5; the test expects 0.3 break and 0.7 success on the upgrader only,
    // with a tolerance on the break chance.
    With(enablePotentialForgePatch, true, () => With(potentialForgeBreakChance, 0.5f, () => WakeObjectDB(
      new Piece.Requirement { m_resItem = upgrader, m_upgraderResource = true },
      new Piece.Requirement { m_resItem = ordinary })));

    Assert.Equal(0.7f, upgrader.m_itemData.m_shared.m_upgradeChance);
    Assert.Equal(0.3f, upgrader.m_itemData.m_shared.m_breakChance, 0.0001f);
    Assert.Equal((0f, 0f), (ordinary.m_itemData.m_shared.m_upgradeChance, ordinary.m_itemData.m_shared.m_breakChance));
  }

  [Fact]
  public void PotentialForge_LeavesAllWhenSwitchedOff()
  {
    ItemDrop upgrader = new ItemDrop();
    With(enablePotentialForgePatch, false, () => WakeObjectDB(new Piece.Requirement { m_resItem = upgrader, m_upgraderResource = true }));

    Assert.Equal((0f, 0f), (upgrader.m_itemData.m_shared.m_upgradeChance, upgrader.m_itemData.m_shared.m_breakChance));
  }

  [Fact]
  public void NoSkillLoss_KeepsLevelsOnlyWhileSwitchedOn()
  {
    Skills skills = new Skills();
    skills.m_skills.Add(new Skills.Skill { m_level = 50f });

    // Unpatched, the stub would halve the level to 25; switched on, it stays at 50.
    With(enableXpPatch, true, () => skills.LowerAllSkills(0.5f));
    Assert.Equal(50f, skills.m_skills[0].m_level);
    With(enableXpPatch, false, () => skills.LowerAllSkills(0.5f));
    Assert.True(skills.m_skills[0].m_level < 50f);
  }

  [Fact]
  public void SkillXpCost_ScalesRequirementOnlyWhileSwitchedOn()
  {
    Skills.Skill skill = new Skills.Skill { m_level = 50f };
    float game = 0f;
    float scaled = 0f;

    // The stub gives (50 + 1) * 10 = 510, so switched on it should be 510 * 0.2 = 102.
    With(enableSkillXpCostPatch, false, () => game = skill.GetNextLevelRequirement());
    With(enableSkillXpCostPatch, true, () => scaled = skill.GetNextLevelRequirement());
    Assert.Equal(game * 0.2f, scaled);
  }

  [Fact]
  public void ExplorationRadius_SetWhenMinimapStartsOnlyWhileSwitchedOn()
  {
    Minimap on = new GameObject("Minimap").AddComponent<Minimap>();
    Minimap off = new GameObject("Minimap").AddComponent<Minimap>();
    on.m_exploreRadius = off.m_exploreRadius = 40f;

    With(enableExplorationRadiusPatch, true, () => on.gameObject.SendMessage("Start"));
    With(enableExplorationRadiusPatch, false, () => off.gameObject.SendMessage("Start"));
    Assert.Equal((100f, 40f), (on.m_exploreRadius, off.m_exploreRadius));
  }

  [Fact]
  public void NoFoodDecay_TotalIsAtFullValuesOnlyWhileSwitchedOn()
  {
    ItemDrop.ItemData meat = new ItemDrop.ItemData();
    meat.m_shared.m_food = 50f;
    meat.m_shared.m_foodStamina = 40f;
    meat.m_shared.m_foodEitr = 10f;
    Player player = new Player();
    player.m_foods.Add(new Player.Food { m_item = meat, m_health = 20f, m_stamina = 10f, m_eitr = 2f });
    float decayed = 0f;
    float full = 0f;

    // Unpatched, the stub sums the current values 20 + 10 + 2 = 32; switched on, the meat's full
    // values 50 + 40 + 10 = 100 are expected.
    With(enableFoodDecayPatch, false, () => decayed = player.GetTotalFoodValue());
    With(enableFoodDecayPatch, true, () => full = player.GetTotalFoodValue());
    Assert.Equal((32f, 100f), (decayed, full));
  }
}
