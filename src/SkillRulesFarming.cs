using BepInEx.Configuration;
using HarmonyLib;
using Zen.Lib.Config;

namespace ZenPlayer.Sections;

// Allows planting crops in any biome once the farming skill is high enough
// The farming skill level is stored on the plant when it is placed by the player through Player.PlacePiece
// Plants added with a cheat command or added automatically by the game keep the vanilla biome rules

[HarmonyPatch]
internal static class SkillRulesFarming
{
    #region ZDO Setup

    /// <summary>
    /// The value lives on the plant's ZDO, so every instance of the plant reads the planter's
    /// skill, not its own local player's.
    /// </summary>
    private static class ZDOVar
    {
        // The ZDO levels are set AFTER the prefab Awake() exits so we cannot just use the player skill
        public static readonly int FarmingSkillLevel         = "Zen_FarmingSkillLevel".GetStableHashCode();
    }

    #endregion

    private static class Configs
    {
        // Values between 0-100 for biome bypass, otherwise use -1 for vanilla
        public static readonly ConfigEntry<int>  IgnoreBiomeLevel;
        
        static Configs()
        {
            IgnoreBiomeLevel = Config.Define(
                true, 
                "Skills - Farming", 
                "Ignore Biome Level", 
                -1, 
                Config.AcceptRange(-1, 100),
                "Plant crops in any biome when farming skill is at or above this level.\r\nWhen set to 0 you can plant crops in any biome at any level.\r\nWhen set to -1 this config is disabled and vanilla rules apply.\r\n[logout required for changes to take effect]");
        }
    }
    
    /// <summary>
    /// True only while the local player is inside PlacePiece, which marks the one Awake that writes
    /// the skill.
    /// </summary>
    private static bool _isPlacing;
    
    // Determines if a new plant has started placing in order to save the correct skill level
    // This does nothing when planting with commands, but this should be rare and likely only to ops
    // Owner and non-owner clients + server all Awake() but only the owner has _isPlacing set
    // So only the owner will write the ZDO which guarantees an accurate value
    [HarmonyPatch(typeof(Player), nameof(Player.PlacePiece))]
    private static class PlayerPlacePiece
    {
        [HarmonyPrefix]
        private static void Prefix()
        {
            _isPlacing = true;
        }

        /// <summary>
        /// The finalizer also runs when PlacePiece throws, so the flag never stays set.
        /// </summary>
        [HarmonyFinalizer]
        private static void Finalizer()
        {
            _isPlacing = false;
        }
    }
    
    /// <summary>
    /// Every bit set, so the plant's biome check passes in any biome.
    /// </summary>
    private const Heightmap.Biome AllBiomes = (Heightmap.Biome)~0;

    // Runs on all clients
    [HarmonyPostfix, HarmonyPatch(typeof(Plant), nameof(Plant.Awake))]
    private static void Plant_Awake(Plant __instance)
    {
        // Return if there is a native error
        if (!__instance.m_nview || !__instance.m_nview.IsValid()) return;

        // Save data on the owning client instance if planted through Player.PlacePiece() and have the server re-distribute it
        if (_isPlacing)
        {
            var zdo = __instance.m_nview.GetZDO();

            // Skill factor ranges from 0 to 1; it is stored as is and scaled by 100 when read.
            var skillFactor = Player.m_localPlayer.GetSkillFactor(Skills.SkillType.Farming);
            Zen.Logging<Plugin>.Info($"Saving farming skill level {skillFactor * 100} to ZDO for {__instance.m_name}");
            zdo.Set(ZDOVar.FarmingSkillLevel, skillFactor);
        }
        
        // -1 keeps the prefab's vanilla biome rules.
        if (Configs.IgnoreBiomeLevel.Value < 0) return;

        // Example: a stored factor of 0.42 reads as 42; a setting of 40 lifts the biome limit,
        // while 50 keeps it.
        var farmingSkillLevel = __instance.m_nview.GetZDO().GetFloat(ZDOVar.FarmingSkillLevel) * 100;
        if (farmingSkillLevel < Configs.IgnoreBiomeLevel.Value) return;
        
        Zen.Logging<Plugin>.Info($"Disabling biome restrictions for {__instance.m_name} because farming skill is {farmingSkillLevel}");
        // Only this instance's biome mask changes; the prefab stays as it was.
        __instance.m_biome = AllBiomes;
    }
}
