/*
 * Plugin that binds its settings and then installs Harmony patches that rewrite game values. Some
 * patches act once at fixed points: production station capacities and timings when each station
 * wakes, build-piece resource amounts and upgrade chances when the object database wakes, and the
 * map reveal radius when the minimap starts. Others act on every call: one can skip the
 * skill-lowering routine, one scales the XP needed per skill level, and one refills food values
 * before the food total is summed. All patch methods read the static config entries, which Awake
 * fills before it calls PatchAll. Each patch checks an enable flag when it runs, so a flag that is
 * off leaves that game behavior as it was.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;


namespace ObriVex
{
  /// <summary>
  /// The class-level HarmonyPatch attribute lets PatchAll pick up the annotated static methods
  /// below, and BepInProcess restricts loading to the named executable.
  /// </summary>
  [HarmonyPatch]
  [BepInPlugin("cyretec.ObriVex", "Skald's Tweaks Mod", "1.4.0")]
  [BepInProcess("valheim.exe")]
  public class ObriVex : BaseUnityPlugin
  {
    /// <summary>
    /// This Harmony instance's PatchAll call in Awake applies every patch in this assembly, and its
    /// id string is the same as the plugin GUID.
    /// </summary>
    readonly Harmony harmony = new Harmony("cyretec.ObriVex");

    // --- Config entries ---
    public static ConfigEntry<bool> enableFastProductionPatch;
    /// <summary>
    /// Charcoal kiln values, matched by the $piece_charcoalkiln name token and copied into the
    /// station's fields by Smelter_Awake; the kiln's fuel entry defaults to 0.
    /// </summary>
    public static ConfigEntry<int> ProductionCharcoalKilnMaxFuel;
    public static ConfigEntry<int> ProductionCharcoalKilnMaxOre;
    public static ConfigEntry<int> ProductionCharcoalKilnFuelPerProduct;
    public static ConfigEntry<int> ProductionCharcoalKilnSecPerProduct;

    /// <summary>
    /// Smelter values, applied when the station's name token is $piece_smelter.
    /// </summary>
    public static ConfigEntry<int> ProductionSmelterMaxFuel;
    public static ConfigEntry<int> ProductionSmelterMaxOre;
    public static ConfigEntry<int> ProductionSmelterFuelPerProduct;
    public static ConfigEntry<int> ProductionSmelterSecPerProduct;

    /// <summary>
    /// The windmill and spinning wheel have only ore and time entries, so Smelter_Awake leaves
    /// their fuel fields as the game set them.
    /// </summary>
    public static ConfigEntry<int> ProductionWindmillMaxOre;
    public static ConfigEntry<int> ProductionWindmillSecPerProduct;

    public static ConfigEntry<int> ProductionSpinningWheelMaxOre;
    public static ConfigEntry<int> ProductionSpinningWheelSecPerProduct;

    /// <summary>
    /// Blast furnace values, applied when the station's name token is $piece_blastfurnace.
    /// </summary>
    public static ConfigEntry<int> ProductionBlastFurnaceMaxFuel;
    public static ConfigEntry<int> ProductionBlastFurnaceMaxOre;
    public static ConfigEntry<int> ProductionBlastFurnaceFuelPerProduct;
    public static ConfigEntry<int> ProductionBlastFurnaceSecPerProduct;

    public static ConfigEntry<int> HotTubMaxFuel;
    public static ConfigEntry<float> HotTubSecPerFuel;

    public static ConfigEntry<int> ProductionDefaultSecPerProduct;

    /// <summary>
    /// Each material group has one enable flag and one int entry per piece; ObjectDB_Awake_Patch
    /// pairs each entry with a game object name, and TrySetPieceCost checks the group's flag.
    /// </summary>
    public static ConfigEntry<bool> enableStoneCostPatch;
    public static ConfigEntry<int> stoneWall4x2Cost;
    public static ConfigEntry<int> stoneWall2x1Cost;
    public static ConfigEntry<int> stoneWall1x1Cost;
    public static ConfigEntry<int> stoneFloor2x2Cost;
    public static ConfigEntry<int> stoneArchCost;
    public static ConfigEntry<int> stonePillarCost;
    public static ConfigEntry<int> stoneStairCost;

    public static ConfigEntry<bool> enableIronCostPatch;
    public static ConfigEntry<int> cageFloor1x1Cost;
    public static ConfigEntry<int> cageFloor2x2Cost;
    public static ConfigEntry<int> cageWall1x1Cost;
    public static ConfigEntry<int> cageWall2x2Cost;
    public static ConfigEntry<int> ironGateCost;

    public static ConfigEntry<bool> enableBlackMarbleCostPatch;
    public static ConfigEntry<int> blackMarble1x1Cost;
    public static ConfigEntry<int> blackMarble2x1x1Cost;
    public static ConfigEntry<int> blackMarble2x2x2Cost;
    public static ConfigEntry<int> blackMarbleFloorCost;
    public static ConfigEntry<int> blackMarbleFloorTriangleCost;
    public static ConfigEntry<int> blackMarbleStairCost;
    public static ConfigEntry<int> blackMarbleTipCost;
    public static ConfigEntry<int> blackMarbleBase1;
    public static ConfigEntry<int> blackMarbleBasecorner;
    public static ConfigEntry<int> blackMarbleOut1;
    public static ConfigEntry<int> blackMarbleOutCorner;
    public static ConfigEntry<int> blackMarbleArchCost;
    public static ConfigEntry<int> blackMarbleColumn1Cost;
    public static ConfigEntry<int> blackMarbleColumn2Cost;

    public static ConfigEntry<bool> enableGraustenCostPatch;
    public static ConfigEntry<int> pieceGraustenStoneLadderCost;
    public static ConfigEntry<int> pieceGraustenStoneStairCost;
    public static ConfigEntry<int> pieceGraustenFloor1x1Cost;
    public static ConfigEntry<int> pieceGraustenFloor2x2Cost;
    public static ConfigEntry<int> pieceGraustenFloor4x4Cost;
    public static ConfigEntry<int> pieceGraustenPillarBaseSmallCost;
    public static ConfigEntry<int> pieceGraustenPillarBaseMediumCost;
    public static ConfigEntry<int> pieceGraustenPillarBaseTaperedCost;
    public static ConfigEntry<int> pieceGraustenPillarBaseTaperedInvertedCost;
    public static ConfigEntry<int> pieceGraustenPillarBeamSmallCost;
    public static ConfigEntry<int> pieceGraustenPillarBeamMediumCost;
    public static ConfigEntry<int> pieceGraustenPillarArchSmallCost;
    public static ConfigEntry<int> pieceGraustenPillarArchCost;
    public static ConfigEntry<int> pieceGraustenWallArchCost;
    public static ConfigEntry<int> pieceGraustenWallArchInvertedCost;
    public static ConfigEntry<int> pieceGraustenWall1x2Cost;
    public static ConfigEntry<int> pieceGraustenWall2x2Cost;
    public static ConfigEntry<int> pieceGraustenWall4x2Cost;
    public static ConfigEntry<int> pieceGraustenWindow2x2Cost;
    public static ConfigEntry<int> pieceGraustenWindow4x2Cost;
    public static ConfigEntry<int> pieceGraustenRoof45Cost;
    public static ConfigEntry<int> pieceGraustenRoof45CornerCost;
    public static ConfigEntry<int> pieceGraustenRoof45Corner2Cost;
    public static ConfigEntry<int> pieceGraustenRoof45ArchCost;
    public static ConfigEntry<int> pieceGraustenRoof45ArchCorner2Cost;
    public static ConfigEntry<int> pieceGraustenRoof45ArchCornerCost;

    /// <summary>
    /// When enableXpPatch is true, the skill-lowering routine is skipped; the multiplier scales
    /// each level requirement only when enableSkillXpCostPatch is true.
    /// </summary>
    public static ConfigEntry<bool> enableXpPatch;
    public static ConfigEntry<bool> enableSkillXpCostPatch;
    public static ConfigEntry<float> skillXpCostMultiplier;

    public static ConfigEntry<bool> enableFoodDecayPatch;
    public static ConfigEntry<bool> enablePotentialForgePatch;
    /// <summary>
    /// The two forge chances are clamped together in ApplyPotentialForgeTweaks, so success plus
    /// break never exceeds 1.
    /// </summary>
    public static ConfigEntry<float> potentialForgeBreakChance;
    public static ConfigEntry<float> potentialForgeSuccessChance;
    public static ConfigEntry<bool> enableExplorationRadiusPatch;
    public static ConfigEntry<float> explorationRadius;

    /// <summary>
    /// Postfix on Smelter.Awake. Harmony fills the triple-underscore ref parameters with the
    /// instance's private fields, so assigning them overwrites the values the original Awake just
    /// set. One Smelter type serves several stations, told apart by their m_name token; a station
    /// whose name matches no case keeps its own values.
    /// </summary>
    [HarmonyPatch(typeof(Smelter), "Awake")]
    [HarmonyPostfix]
    static void Smelter_Awake(ref string ___m_name, ref int ___m_maxFuel, ref int ___m_maxOre,
                              ref int ___m_fuelPerProduct, ref float ___m_secPerProduct)
    {
      if (enableFastProductionPatch.Value)
      {
        switch (___m_name)
        {
          case "$piece_charcoalkiln":
            ___m_maxFuel = ProductionCharcoalKilnMaxFuel.Value;
            ___m_maxOre = ProductionCharcoalKilnMaxOre.Value;
            ___m_fuelPerProduct = ProductionCharcoalKilnFuelPerProduct.Value;
            // The int setting converts implicitly to the float field, so only whole seconds can be
            // configured; the default 2 becomes 2.0f.
            ___m_secPerProduct = ProductionCharcoalKilnSecPerProduct.Value;
            break;
          case "$piece_smelter":
            ___m_maxFuel = ProductionSmelterMaxFuel.Value;
            ___m_maxOre = ProductionSmelterMaxOre.Value;
            ___m_fuelPerProduct = ProductionSmelterFuelPerProduct.Value;
            ___m_secPerProduct = ProductionSmelterSecPerProduct.Value;
            break;
          // Only ore capacity and time are set here; the fuel fields keep what the original Awake
          // assigned.
          case "$piece_windmill":
            ___m_maxOre = ProductionWindmillMaxOre.Value;
            ___m_secPerProduct = ProductionWindmillSecPerProduct.Value;
            break;
          case "$piece_spinningwheel":
            ___m_maxOre = ProductionSpinningWheelMaxOre.Value;
            ___m_secPerProduct = ProductionSpinningWheelSecPerProduct.Value;
            break;
          case "$piece_blastfurnace":
            ___m_maxFuel = ProductionBlastFurnaceMaxFuel.Value;
            ___m_maxOre = ProductionBlastFurnaceMaxOre.Value;
            ___m_fuelPerProduct = ProductionBlastFurnaceFuelPerProduct.Value;
            ___m_secPerProduct = ProductionBlastFurnaceSecPerProduct.Value;
            break;
        }
      }
    }

    /// <summary>
    /// Postfix on ObjectDB.Awake that rewrites build costs first and forge chances second.
    /// Resources.FindObjectsOfTypeAll also returns loaded assets that are not in any scene, so
    /// prefab pieces are reached as well as placed ones. The values are written in memory on each
    /// Awake, so a config change shows up the next time the database wakes.
    /// </summary>
    [HarmonyPostfix]
    [HarmonyPatch(typeof(ObjectDB), "Awake")]
    public static void ObjectDB_Awake_Patch(ObjectDB __instance)
    {
      foreach (Piece piece in Resources.FindObjectsOfTypeAll<Piece>())
      {
        // Unity's overloaded == also treats destroyed objects as null, so this skips them as well
        // as true nulls.
        if (piece == null || piece.gameObject == null)
          continue;

        // Matching is exact and case-sensitive on the game object name, so the mixed 'Piece_' and
        // 'piece_' prefixes below must stay as written; an object whose name carries any suffix,
        // such as an instantiated clone's, matches no case.
        switch (piece.gameObject.name)
        {
          // Each case passes its group's flag and its own cost entry; with the stone flag on and
          // the default of 6, stone_wall_4x2 ends with m_resources[0].m_amount = 6.
          case "stone_wall_4x2": TrySetPieceCost(piece, enableStoneCostPatch, stoneWall4x2Cost); break;
          case "stone_wall_2x1": TrySetPieceCost(piece, enableStoneCostPatch, stoneWall2x1Cost); break;
          case "stone_wall_1x1": TrySetPieceCost(piece, enableStoneCostPatch, stoneWall1x1Cost); break;
          case "stone_floor_2x2": TrySetPieceCost(piece, enableStoneCostPatch, stoneFloor2x2Cost); break;
          case "stone_arch": TrySetPieceCost(piece, enableStoneCostPatch, stoneArchCost); break;
          case "stone_pillar": TrySetPieceCost(piece, enableStoneCostPatch, stonePillarCost); break;
          case "stone_stair": TrySetPieceCost(piece, enableStoneCostPatch, stoneStairCost); break;

          case "iron_floor_1x1_v2": TrySetPieceCost(piece, enableIronCostPatch, cageFloor1x1Cost); break;
          case "iron_floor_2x2": TrySetPieceCost(piece, enableIronCostPatch, cageFloor2x2Cost); break;
          case "iron_wall_1x1": TrySetPieceCost(piece, enableIronCostPatch, cageWall1x1Cost); break;
          case "iron_wall_2x2": TrySetPieceCost(piece, enableIronCostPatch, cageWall2x2Cost); break;
          case "iron_grate": TrySetPieceCost(piece, enableIronCostPatch, ironGateCost); break;

          case "blackmarble_1x1": TrySetPieceCost(piece, enableBlackMarbleCostPatch, blackMarble1x1Cost); break;
          case "blackmarble_2x1x1": TrySetPieceCost(piece, enableBlackMarbleCostPatch, blackMarble2x1x1Cost); break;
          case "blackmarble_2x2x2": TrySetPieceCost(piece, enableBlackMarbleCostPatch, blackMarble2x2x2Cost); break;
          case "blackmarble_floor": TrySetPieceCost(piece, enableBlackMarbleCostPatch, blackMarbleFloorCost); break;
          case "blackmarble_floor_triangle": TrySetPieceCost(piece, enableBlackMarbleCostPatch, blackMarbleFloorTriangleCost); break;
          case "blackmarble_stair": TrySetPieceCost(piece, enableBlackMarbleCostPatch, blackMarbleStairCost); break;
          case "blackmarble_tip": TrySetPieceCost(piece, enableBlackMarbleCostPatch, blackMarbleTipCost); break;
          case "blackmarble_base_1": TrySetPieceCost(piece, enableBlackMarbleCostPatch, blackMarbleBase1); break;
          case "blackmarble_basecorner": TrySetPieceCost(piece, enableBlackMarbleCostPatch, blackMarbleBasecorner); break;
          case "blackmarble_out_1": TrySetPieceCost(piece, enableBlackMarbleCostPatch, blackMarbleOut1); break;
          case "blackmarble_outcorner": TrySetPieceCost(piece, enableBlackMarbleCostPatch, blackMarbleOutCorner); break;
          case "blackmarble_arch": TrySetPieceCost(piece, enableBlackMarbleCostPatch, blackMarbleArchCost); break;
          case "blackmarble_column_1": TrySetPieceCost(piece, enableBlackMarbleCostPatch, blackMarbleColumn1Cost); break;
          case "blackmarble_column_2": TrySetPieceCost(piece, enableBlackMarbleCostPatch, blackMarbleColumn2Cost); break;

          case "Piece_grausten_stone_ladder": TrySetPieceCost(piece, enableGraustenCostPatch, pieceGraustenStoneLadderCost); break;
          case "piece_grausten_stonestair": TrySetPieceCost(piece, enableGraustenCostPatch, pieceGraustenStoneStairCost); break;
          case "Piece_grausten_floor_1x1": TrySetPieceCost(piece, enableGraustenCostPatch, pieceGraustenFloor1x1Cost); break;
          case "Piece_grausten_floor_2x2": TrySetPieceCost(piece, enableGraustenCostPatch, pieceGraustenFloor2x2Cost); break;
          case "Piece_grausten_floor_4x4": TrySetPieceCost(piece, enableGraustenCostPatch, pieceGraustenFloor4x4Cost); break;
          case "Piece_grausten_pillarbase_small": TrySetPieceCost(piece, enableGraustenCostPatch, pieceGraustenPillarBaseSmallCost); break;
          case "Piece_grausten_pillarbase_medium": TrySetPieceCost(piece, enableGraustenCostPatch, pieceGraustenPillarBaseMediumCost); break;
          case "Piece_grausten_pillarbase_tapered": TrySetPieceCost(piece, enableGraustenCostPatch, pieceGraustenPillarBaseTaperedCost); break;
          case "Piece_grausten_pillarbase_tapered_inverted": TrySetPieceCost(piece, enableGraustenCostPatch, pieceGraustenPillarBaseTaperedInvertedCost); break;
          case "Piece_grausten_pillarbeam_small": TrySetPieceCost(piece, enableGraustenCostPatch, pieceGraustenPillarBeamSmallCost); break;
          case "Piece_grausten_pillarbeam_medium": TrySetPieceCost(piece, enableGraustenCostPatch, pieceGraustenPillarBeamMediumCost); break;
          case "Piece_grausten_pillar_arch_small": TrySetPieceCost(piece, enableGraustenCostPatch, pieceGraustenPillarArchSmallCost); break;
          case "Piece_grausten_pillar_arch": TrySetPieceCost(piece, enableGraustenCostPatch, pieceGraustenPillarArchCost); break;
          case "Piece_grausten_wall_arch": TrySetPieceCost(piece, enableGraustenCostPatch, pieceGraustenWallArchCost); break;
          case "Piece_grausten_wall_arch_inverted": TrySetPieceCost(piece, enableGraustenCostPatch, pieceGraustenWallArchInvertedCost); break;
          case "Piece_grausten_wall_1x2": TrySetPieceCost(piece, enableGraustenCostPatch, pieceGraustenWall1x2Cost); break;
          case "Piece_grausten_wall_2x2": TrySetPieceCost(piece, enableGraustenCostPatch, pieceGraustenWall2x2Cost); break;
          case "Piece_grausten_wall_4x2": TrySetPieceCost(piece, enableGraustenCostPatch, pieceGraustenWall4x2Cost); break;
          case "Piece_grausten_window_2x2": TrySetPieceCost(piece, enableGraustenCostPatch, pieceGraustenWindow2x2Cost); break;
          case "Piece_grausten_window_4x2": TrySetPieceCost(piece, enableGraustenCostPatch, pieceGraustenWindow4x2Cost); break;
          case "piece_grausten_roof_45": TrySetPieceCost(piece, enableGraustenCostPatch, pieceGraustenRoof45Cost); break;
          case "piece_grausten_roof_45_corner": TrySetPieceCost(piece, enableGraustenCostPatch, pieceGraustenRoof45CornerCost); break;
          case "piece_grausten_roof_45_corner2": TrySetPieceCost(piece, enableGraustenCostPatch, pieceGraustenRoof45Corner2Cost); break;
          case "piece_grausten_roof_45_arch": TrySetPieceCost(piece, enableGraustenCostPatch, pieceGraustenRoof45ArchCost); break;
          case "piece_grausten_roof_45_arch_corner2": TrySetPieceCost(piece, enableGraustenCostPatch, pieceGraustenRoof45ArchCorner2Cost); break;
          case "piece_grausten_roof_45_arch_corner": TrySetPieceCost(piece, enableGraustenCostPatch, pieceGraustenRoof45ArchCornerCost); break;
        }
      }

      // This call runs after the piece loop on every Awake, whatever the cost flags say; it checks
      // its own flag inside.
      ApplyPotentialForgeTweaks(__instance);
    }

    /// <summary>
    /// Prefix: returning false tells Harmony to skip the original LowerAllSkills, so with
    /// enableXpPatch on no skill is lowered; with the flag off, the prefix returns true and the
    /// game's routine runs.
    /// </summary>
    [HarmonyPatch(typeof(Skills), "LowerAllSkills")]
    [HarmonyPrefix]
    private static bool Skills_LowerAllSkills_Prefix()
    {
      return !enableXpPatch.Value;
    }

    /// <summary>
    /// Postfix that scales the value the original returned. With the default of 0.2, a requirement
    /// of 100 becomes 20, and a multiplier of 1 leaves it unchanged.
    /// </summary>
    [HarmonyPatch(typeof(Skills.Skill), "GetNextLevelRequirement")]
    [HarmonyPostfix]
    private static void Skill_GetNextLevelRequirement_Postfix(ref float __result)
    {
      if (!enableSkillXpCostPatch.Value)
        return;

      __result *= skillXpCostMultiplier.Value;
    }

    /// <summary>
    /// Postfix on Minimap.Start, so the field written here replaces whatever Start left; the
    /// entry's acceptable range holds the radius between 0 and 1000.
    /// </summary>
    [HarmonyPatch(typeof(Minimap), "Start")]
    [HarmonyPostfix]
    private static void Minimap_Start_Postfix(ref float ___m_exploreRadius)
    {
      if (!enableExplorationRadiusPatch.Value)
        return;

      ___m_exploreRadius = explorationRadius.Value;
    }

    /// <summary>
    /// Nested patch class: the class-level attributes name the target method, and Harmony finds the
    /// patch method by its name, Prefix.
    /// </summary>
    [HarmonyPatch(typeof(Player))]
    [HarmonyPatch("GetTotalFoodValue")]
    private class Player_Patch
    {
      /// <summary>
      /// Runs before every GetTotalFoodValue call. When the flag is on, it writes each food's
      /// health, stamina and eitr back to the item's base food values, so the total is computed as
      /// if none had decreased. Values lowered elsewhere between calls are restored the next time
      /// the total is read.
      /// </summary>
      private static void Prefix(Player __instance)
      {
        if (enableFoodDecayPatch.Value)
        {
          foreach (Player.Food food in __instance.GetFoods())
          {
            // Assigning fields of a foreach variable only compiles for a reference type, so these
            // writes change the player's own food entries rather than a copy.
            food.m_health = food.m_item.m_shared.m_food;
            food.m_stamina = food.m_item.m_shared.m_foodStamina;
            food.m_eitr = food.m_item.m_shared.m_foodEitr;
          }
        }
      }
    }

    /// <summary>
    /// BepInEx calls this once when the plugin loads. Config.Bind returns the value stored in the
    /// plugin's config file when the key exists there and otherwise writes the default, so the
    /// defaults below only matter for a fresh file. All entries are bound before PatchAll, so no
    /// patch can run while a static entry is still null.
    /// </summary>
    void Awake()
    {
      // --- Config bindings ---
      enableFastProductionPatch = Config.Bind("General", "enableFastProductionPatch", true, "Enable the Fast production patch");
      enableStoneCostPatch = Config.Bind("General", "enableStoneCostPatch", true, "Enable the Stone building pieces patch");
      enableIronCostPatch = Config.Bind("General", "enableIronCostPatch", true, "Enable the Iron building pieces patch");
      enableBlackMarbleCostPatch = Config.Bind("General", "enableBlackMarbleCostPatch", true, "Enable the Black marble building pieces patch");
      enableGraustenCostPatch = Config.Bind("General", "enableGraustenCostPatch", true, "Enable the Grausten building pieces patch");
      enableXpPatch = Config.Bind("General", "enableXpPatch", true, "Enable the no skill loss patch");
      enableSkillXpCostPatch = Config.Bind("Skill Progression", "EnableSkillXpCostPatch", false, "Changes the XP required to increase skill levels.");
      enableFoodDecayPatch = Config.Bind("General", "enableFoodDecayPatch", true, "Enable the no food decay patch");
      enablePotentialForgePatch = Config.Bind("Forge of Potential", "EnablePotentialForgePatch", false, "Enable custom Forge of Potential break chance.");

      // The section and key pair identifies each setting in the config file, so renaming either
      // one starts a new setting at its default.
      ProductionCharcoalKilnMaxFuel = Config.Bind("Stone Cost", "ProductionCharcoalKilnMaxFuel", 0, "Max fuel that can be added");
      ProductionCharcoalKilnMaxOre = Config.Bind("Stone Cost", "ProductionCharcoalKilnMaxOre", 50, "Max ore that can be added");
      ProductionCharcoalKilnFuelPerProduct = Config.Bind("Stone Cost", "ProductionCharcoalKilnFuelPerProduct", 1, "How many fuel is consumed per product");
      ProductionCharcoalKilnSecPerProduct = Config.Bind("Stone Cost", "ProductionCharcoalKilnSecPerProduct", 2, "How long take to produce one product");

      ProductionSmelterMaxFuel = Config.Bind("Stone Cost", "ProductionSmelterMaxFuel", 50, "Max fuel that can be added");
      ProductionSmelterMaxOre = Config.Bind("Stone Cost", "ProductionSmelterMaxOre", 20, "Max ore that can be added");
      ProductionSmelterFuelPerProduct = Config.Bind("Stone Cost", "ProductionSmelterFuelPerProduct", 1, "How many fuel is consumed per product");
      ProductionSmelterSecPerProduct = Config.Bind("Stone Cost", "ProductionSmelterSecPerProduct", 2, "How long take to produce one product");

      ProductionWindmillMaxOre = Config.Bind("Stone Cost", "ProductionWindmillMaxOre", 50, "Max ore that can be added");
      ProductionWindmillSecPerProduct = Config.Bind("Stone Cost", "ProductionWindmillSecPerProduct", 2, "How long take to produce one product");

      ProductionSpinningWheelMaxOre = Config.Bind("Production", "ProductionSpinningWheelMaxOre", 40, "Maximum amount of flax that can be added to the Spinning Wheel.");
      ProductionSpinningWheelSecPerProduct = Config.Bind("Production", "ProductionSpinningWheelSecPerProduct", 2, "Seconds required to produce one Linen Thread.");

      ProductionBlastFurnaceMaxFuel = Config.Bind("Stone Cost", "ProductionBlastFurnaceMaxFuel", 50, "Max fuel that can be added");
      ProductionBlastFurnaceMaxOre = Config.Bind("Stone Cost", "ProductionBlastFurnaceMaxOre", 20, "Max ore that can be added");
      ProductionBlastFurnaceFuelPerProduct = Config.Bind("Stone Cost", "ProductionBlastFurnaceFuelPerProduct", 1, "How many fuel is consumed per product");
      ProductionBlastFurnaceSecPerProduct = Config.Bind("Stone Cost", "ProductionBlastFurnaceSecPerProduct", 2, "How long take to produce one product");

      ProductionDefaultSecPerProduct = Config.Bind("Stone Cost", "ProductionDefaultSecPerProduct", 2, "How long take to produce one product");

      // Each stone value becomes the amount of the matching piece's first build requirement.
      stoneWall4x2Cost = Config.Bind("Stone Cost", "stoneWall4x2Cost", 6, "Cost of stone for this building piece");
      stoneWall2x1Cost = Config.Bind("Stone Cost", "stoneWall2x1Cost", 2, "Cost of stone for this building piece");
      stoneWall1x1Cost = Config.Bind("Stone Cost", "stoneWall1x1Cost", 1, "Cost of stone for this building piece");
      stoneFloor2x2Cost = Config.Bind("Stone Cost", "stoneFloor2x2Cost", 4, "Cost of stone for this building piece");
      stoneArchCost = Config.Bind("Stone Cost", "stoneArchCost", 2, "Cost of stone for this building piece");
      stonePillarCost = Config.Bind("Stone Cost", "stonePillarCost", 2, "Cost of stone for this building piece");
      stoneStairCost = Config.Bind("Stone Cost", "stoneStairCost", 2, "Cost of stone for this building piece");


      // Iron values, applied to the iron_* pieces when enableIronCostPatch is true.
      cageFloor1x1Cost = Config.Bind("Iron Cost", "cageFloor1x1Cost", 1, "Cost of iron for this building piece");
      cageFloor2x2Cost = Config.Bind("Iron Cost", "cageFloor2x2Cost", 2, "Cost of iron for this building piece");
      cageWall1x1Cost = Config.Bind("Iron Cost", "cageWall1x1Cost", 1, "Cost of iron for this building piece");
      cageWall2x2Cost = Config.Bind("Iron Cost", "cageWall2x2Cost", 2, "Cost of iron for this building piece");
      ironGateCost = Config.Bind("Iron Cost", "ironGateCost", 2, "Cost of iron for this building piece");


      // Black marble values, applied to the blackmarble_* pieces when enableBlackMarbleCostPatch
      // is true.
      blackMarble1x1Cost = Config.Bind("Black marble Cost", "blackMarble1x1Cost", 1, "Cost of black marble for this building piece");
      blackMarble2x1x1Cost = Config.Bind("Black marble Cost", "blackMarble2x1x1Cost", 2, "Cost of black marble for this building piece");
      blackMarble2x2x2Cost = Config.Bind("Black marble Cost", "blackMarble2x2x2Cost", 4, "Cost of black marble for this building piece");
      blackMarbleFloorCost = Config.Bind("Black marble Cost", "blackMarbleFloorCost", 2, "Cost of black marble for this building piece");
      blackMarbleFloorTriangleCost = Config.Bind("Black marble Cost", "blackMarbleFloorTriangleCost", 1, "Cost of black marble for this building piece");
      blackMarbleStairCost = Config.Bind("Black marble Cost", "blackMarbleStairCost", 2, "Cost of black marble for this building piece");
      blackMarbleTipCost = Config.Bind("Black marble Cost", "blackMarbleTipCost", 1, "Cost of black marble for this building piece");
      blackMarbleBase1 = Config.Bind("Black marble Cost", "blackMarbleBase1", 1, "Cost of black marble for this building piece");
      blackMarbleBasecorner = Config.Bind("Black marble Cost", "blackMarbleBasecorner", 1, "Cost of black marble for this building piece");
      blackMarbleOut1 = Config.Bind("Black marble Cost", "blackMarbleOut1", 1, "Cost of black marble for this building piece");
      blackMarbleOutCorner = Config.Bind("Black marble Cost", "blackMarbleOutCorner", 1, "Cost of black marble for this building piece");
      blackMarbleArchCost = Config.Bind("Black marble Cost", "blackMarbleArchCost", 1, "Cost of black marble for this building piece");
      blackMarbleColumn1Cost = Config.Bind("Black marble Cost", "blackMarbleColumn1Cost", 1, "Cost of black marble for this building piece");
      blackMarbleColumn2Cost = Config.Bind("Black marble Cost", "blackMarbleColumn2Cost", 2, "Cost of black marble for this building piece");

      // Grausten values, applied only to the exact names listed in ObjectDB_Awake_Patch when
      // enableGraustenCostPatch is true.
      pieceGraustenStoneLadderCost = Config.Bind("Grausten Cost", "pieceGraustenStoneLadderCost", 1, "Cost of Grausten for this building piece");
      pieceGraustenStoneStairCost = Config.Bind("Grausten Cost", "pieceGraustenStoneStairCost", 1, "Cost of Grausten for this building piece");
      pieceGraustenFloor1x1Cost = Config.Bind("Grausten Cost", "pieceGraustenFloor1x1Cost", 1, "Cost of Grausten for this building piece");
      pieceGraustenFloor2x2Cost = Config.Bind("Grausten Cost", "pieceGraustenFloor2x2Cost", 2, "Cost of Grausten for this building piece");
      pieceGraustenFloor4x4Cost = Config.Bind("Grausten Cost", "pieceGraustenFloor4x4Cost", 4, "Cost of Grausten for this building piece");
      pieceGraustenPillarBaseSmallCost = Config.Bind("Grausten Cost", "pieceGraustenPillarBaseSmallCost", 1, "Cost of Grausten for this building piece");
      pieceGraustenPillarBaseMediumCost = Config.Bind("Grausten Cost", "pieceGraustenPillarBaseMediumCost", 1, "Cost of Grausten for this building piece");
      pieceGraustenPillarBaseTaperedCost = Config.Bind("Grausten Cost", "pieceGraustenPillarBaseTaperedCost", 1, "Cost of Grausten for this building piece");
      pieceGraustenPillarBaseTaperedInvertedCost = Config.Bind("Grausten Cost", "pieceGraustenPillarBaseTaperedInvertedCost", 1, "Cost of Grausten for this building piece");
      pieceGraustenPillarBeamSmallCost = Config.Bind("Grausten Cost", "pieceGraustenPillarBeamSmallCost", 1, "Cost of Grausten for this building piece");
      pieceGraustenPillarBeamMediumCost = Config.Bind("Grausten Cost", "pieceGraustenPillarBeamMediumCost", 1, "Cost of Grausten for this building piece");
      pieceGraustenPillarArchSmallCost = Config.Bind("Grausten Cost", "pieceGraustenPillarArchSmallCost", 1, "Cost of Grausten for this building piece");
      pieceGraustenPillarArchCost = Config.Bind("Grausten Cost", "pieceGraustenPillarArchCost", 1, "Cost of Grausten for this building piece");
      pieceGraustenWallArchCost = Config.Bind("Grausten Cost", "pieceGraustenWallArchCost", 1, "Cost of Grausten for this building piece");
      pieceGraustenWallArchInvertedCost = Config.Bind("Grausten Cost", "pieceGraustenWallArchInvertedCost", 1, "Cost of Grausten for this building piece");
      pieceGraustenWall1x2Cost = Config.Bind("Grausten Cost", "pieceGraustenWall1x2Cost", 2, "Cost of Grausten for this building piece");
      pieceGraustenWall2x2Cost = Config.Bind("Grausten Cost", "pieceGraustenWall2x2Cost", 4, "Cost of Grausten for this building piece");
      pieceGraustenWall4x2Cost = Config.Bind("Grausten Cost", "pieceGraustenWall4x2Cost", 6, "Cost of Grausten for this building piece");
      pieceGraustenWindow2x2Cost = Config.Bind("Grausten Cost", "pieceGraustenWindow2x2Cost", 1, "Cost of Grausten for this building piece");
      pieceGraustenWindow4x2Cost = Config.Bind("Grausten Cost", "pieceGraustenWindow4x2Cost", 2, "Cost of Grausten for this building piece");
      pieceGraustenRoof45Cost = Config.Bind("Grausten Cost", "pieceGraustenRoof45Cost", 1, "Cost of Grausten for this building piece");
      pieceGraustenRoof45CornerCost = Config.Bind("Grausten Cost", "pieceGraustenRoof45CornerCost", 1, "Cost of Grausten for this building piece");
      pieceGraustenRoof45Corner2Cost = Config.Bind("Grausten Cost", "pieceGraustenRoof45Corner2Cost", 1, "Cost of Grausten for this building piece");
      pieceGraustenRoof45ArchCost = Config.Bind("Grausten Cost", "pieceGraustenRoof45ArchCost", 1, "Cost of Grausten for this building piece");
      pieceGraustenRoof45ArchCorner2Cost = Config.Bind("Grausten Cost", "pieceGraustenRoof45ArchCorner2Cost", 1, "Cost of Grausten for this building piece");
      pieceGraustenRoof45ArchCornerCost = Config.Bind("Grausten Cost", "pieceGraustenRoof45ArchCornerCost", 1, "Cost of Grausten for this building piece");

      // Read by Skill_GetNextLevelRequirement_Postfix only when EnableSkillXpCostPatch is true.
      skillXpCostMultiplier = Config.Bind(
    "Skill Progression",
    "SkillXpCostMultiplier",
    0.2f,
    "Multiplier applied to the vanilla XP requirement. 0.2 = 20% of vanilla XP.");

      // AcceptableValueRange keeps the stored value in [0, 1]; ApplyPotentialForgeTweaks further
      // caps it at one minus the success chance.
      potentialForgeBreakChance = Config.Bind(
        "Forge of Potential",
        "BreakChance",
        0f,
        new ConfigDescription(
            "Chance for an item to be destroyed when using the Forge of Potential. 0 = never break, 1 = always break.",
            new AcceptableValueRange<float>(0f, 1f)
        )
    );

      // Success is applied after Clamp01; with the default of 0.7, the break chance can be at most
      // 0.3.
      potentialForgeSuccessChance = Config.Bind(
        "Forge of Potential",
        "SuccessChance",
        0.7f,
        new ConfigDescription(
            "Chance for an upgrade to succeed. 0 = 0%, 1 = 100%.",
            new AcceptableValueRange<float>(0f, 1f)
        )
    );

      enableExplorationRadiusPatch = Config.Bind("Map Exploration", "EnableExplorationRadiusPatch", false, "Enable custom map exploration radius.");
      // Read by Minimap_Start_Postfix when the minimap starts, so a change only shows after the
      // minimap starts again.
      explorationRadius = Config.Bind("Map Exploration", "ExplorationRadius", 100f, new ConfigDescription("Radius in meters revealed on the map while exploring. Vanilla = 100.", new AcceptableValueRange<float>(0f, 1000f)));


      // Applies the annotated methods of this class and the nested Player_Patch class found in
      // this assembly.
      harmony.PatchAll();
    }

    /// <summary>
    /// Reads the group flag at call time, so a group that is turned off leaves the piece's current
    /// cost untouched rather than restoring any earlier value.
    /// </summary>
    private static void TrySetPieceCost(Piece piece, ConfigEntry<bool> enabled, ConfigEntry<int> cost)
    {
      if (!enabled.Value)
        return;

      SetPieceCost(piece, cost.Value);
    }

    /// <summary>
    /// Only the first requirement's amount is replaced; any further requirements and the resource
    /// type stay as they were. A piece with no requirements or a null first entry is logged and
    /// skipped instead of throwing.
    /// </summary>
    private static void SetPieceCost(Piece piece, int cost)
    {
      if (piece.m_resources == null || piece.m_resources.Length == 0)
      {
        Debug.LogWarning($"[ObriVex] '{piece.gameObject.name}' has no build requirements.");
        return;
      }

      if (piece.m_resources[0] == null)
      {
        Debug.LogWarning($"[ObriVex] '{piece.gameObject.name}' has a null build requirement.");
        return;
      }

      // For example, blackmarble_2x2x2 with the default of 4 gets an amount of 4 here, whatever
      // its first resource is.
      piece.m_resources[0].m_amount = cost;
    }

    /// <summary>
    /// Sets the upgrade and break chances on every item used as an upgrade resource in any recipe.
    /// It exits early when its flag is off or when the database or its recipe list is null.
    /// </summary>
    private static void ApplyPotentialForgeTweaks(ObjectDB objectDB)
    {
      if (!enablePotentialForgePatch.Value || objectDB?.m_recipes == null)
        return;

      float successChance = Mathf.Clamp01(potentialForgeSuccessChance.Value);
      // The upper bound of 1 minus success keeps the two chances from summing past 1: success 0.7
      // with break 0.5 gives break 0.3, and success 1 forces break to 0.
      float breakChance = Mathf.Clamp(potentialForgeBreakChance.Value, 0f, 1f - successChance);

      foreach (Recipe recipe in objectDB.m_recipes)
      {
        if (recipe?.m_resources == null)
          continue;

        foreach (Piece.Requirement requirement in recipe.m_resources)
        {
          // Only requirements flagged as upgrader resources count; other requirements in the same
          // recipe are left alone.
          if (requirement == null || !requirement.m_upgraderResource || requirement.m_resItem == null)
            continue;

          ItemDrop.ItemData.SharedData shared = requirement.m_resItem.m_itemData?.m_shared;
          if (shared == null)
            continue;

          // SharedData is a reference type, so these writes land on the object reached from the
          // resource item and are seen by everything holding that reference; an item found in
          // several recipes is simply written again with equal values.
          shared.m_upgradeChance = successChance;
          shared.m_breakChance = breakChance;
        }
      }
    }
  }
}
