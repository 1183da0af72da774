using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using Zen.Lib.Config;

// ReSharper disable InconsistentNaming

namespace ZenPlayer.Sections;

/// <summary>
/// Skill values are locked only for the local player; skills of other players are never written.
/// </summary>
[HarmonyPatch]
internal static class SkillRules
{
    // -1 bypasses the category lock
    private const int Bypass = -1;
    
    // Used as a bit flag
    [Flags]
    private enum SkillCategory
    {
        None      = 0, // Allow everything
        Athletics = 1 << 0, // Swords, Clubs, Knives, Polearms, Spears
        Combat    = 1 << 1, // Bows, Crossbows, Blocking, Unarmed, Axes
        Magic     = 1 << 2, // Elemental, Blood, Ancient, DarkArts, Spirit
        Survival  = 1 << 3,
        /// <summary>
        /// All has every bit set, so HasFlag is true for any category, including ones added later.
        /// </summary>
        All       = ~None  // Lock in all categories
    }
    
    /// <summary>
    /// Each skill should appear in one list only; the first matching entry decides its category.
    /// </summary>
    private static readonly Dictionary<SkillCategory, Skills.SkillType[]> SkillCategories = new()
    {
        { SkillCategory.Athletics, [Skills.SkillType.Swords, Skills.SkillType.Clubs, Skills.SkillType.Knives, Skills.SkillType.Polearms, Skills.SkillType.Spears] },
        { SkillCategory.Combat   , [Skills.SkillType.Bows, Skills.SkillType.Crossbows, Skills.SkillType.Blocking, Skills.SkillType.Unarmed, Skills.SkillType.Axes] },
        { SkillCategory.Magic    , [Skills.SkillType.ElementalMagic, Skills.SkillType.BloodMagic, Skills.SkillType.AncientMagic, Skills.SkillType.DarkArts, Skills.SkillType.SpiritMagic] },
        { SkillCategory.Survival , [Skills.SkillType.Fishing, Skills.SkillType.Cooking, Skills.SkillType.Farming, Skills.SkillType.Foraging, Skills.SkillType.WoodCutting, Skills.SkillType.Pickaxes, Skills.SkillType.Crafting, Skills.SkillType.Jump, Skills.SkillType.Run, Skills.SkillType.Sneak, Skills.SkillType.Raise, Skills.SkillType.Ride] },
    };

    private static SkillCategory GetSkillCategory(Skills.SkillType skillType)
    {
        // With no match, FirstOrDefault yields a default pair whose Key is None (0), which the
        // line below turns into Combat.
        var category = SkillCategories.FirstOrDefault(kvp => kvp.Value.Contains(skillType)).Key;
        
        // Skills without a category fall back to Combat
        return category != SkillCategory.None ? category : SkillCategory.Combat;
    }
    
    // PATCHES

    /* Calculate modified levels and exp
     * We cannot simply patch exp - the game recalculates locked skill levels into exp often and with very high values
     * Instead we patch every point where the skill values are set, which covers every possible scenario while remaining somewhat elegant
     * Besides from this, we can simply patch Skills.GetSkillLevel and make it work for any skill config with a value != -1
     * Locking skills will lock the exp values as well as the levels
    */
    [HarmonyPatch]
    private static class SkillLock
    {
        /// <summary>
        /// Set only for the span of UpdateSkillsDialog so Setup's coroutines are skipped during a
        /// forced redraw.
        /// </summary>
        public static bool IsUpdatingDialog;

        /// <summary>
        /// Load, rebalance and the death penalty all rewrite levels, so locks are reapplied after
        /// each of them.
        /// </summary>
        [HarmonyPostfix, HarmonyPatch(typeof(Skills), nameof(Skills.Load))]
        private static void Load(Skills __instance) => RefreshLocks(__instance);

        [HarmonyPostfix, HarmonyPatch(typeof(Skills), nameof(Skills.RebalanceSkills))]
        private static void Skills_RebalanceSkills(Skills __instance) => RefreshLocks(__instance);

        [HarmonyPostfix, HarmonyPatch(typeof(Skills), nameof(Skills.LowerAllSkills))]
        private static void Skills_LowerAllSkills(Skills __instance) => RefreshLocks(__instance);
        
        // Lock up a changed skill when raised
        [HarmonyPostfix, HarmonyPatch(typeof(Skills), nameof(Skills.RaiseSkill))]
        private static void Skills_RaiseSkill(Skills __instance, Skills.SkillType skillType)
        {
            // Other players' Skills instances also run RaiseSkill; only the local player's are
            // locked.
            if (__instance.m_player != Player.m_localPlayer) return;
            
            __instance.TryLockSkill(skillType);
        }
        
        // Allow recovering the level via the cheat RaiseSkill command
        [HarmonyPostfix, HarmonyPatch(typeof(Skills), nameof(Skills.CheatRaiseSkill))]
        private static void Skills_CheatRaiseSkill(Skills __instance) => RefreshLocks(__instance);

        // Allow resetting skills
        [HarmonyPostfix, HarmonyPatch(typeof(Skills), nameof(Skills.CheatResetSkill))]
        private static void Skills_CheatResetSkill(Skills __instance) => RefreshLocks(__instance);

        // Skill accessor that all categories use
        [HarmonyPostfix, HarmonyPatch(typeof(Skills.Skill), nameof(Skills.Skill.Raise))]
        private static void Skill_Raise(Skills.Skill __instance, ref bool __result)
        {
            // Remove progression of all raised skills so the GUI won't show buggy bright icons and skill gain notifications won't show.
            // Nested with TryGetLockedValue so that the skill isn't blocked if the skill's config is set to bypass.
            if (TryGetLockedValue(__instance.m_info.m_skill, out _)) __result = false;
        }
        
        // Return the locked level plus any status effect modifiers
        [HarmonyPrefix, HarmonyPatch(typeof(Skills), nameof(Skills.GetSkillLevel))]
        private static void Skills_GetSkillLevel(Skills __instance, Skills.SkillType skillType, ref float __result, ref bool __runOriginal)
        {
            // Only the local player gets the locked level; others fall through to the vanilla
            // calculation.
            if (__instance.m_player != Player.m_localPlayer) return;
            
            if (!TryGetLockedValue(skillType, out int lockedValue)) return;
            
            // Locked level first, then status effect modifiers, then floor. Example: locked 50
            // with +7.5 from gear gives 57.5, shown as 57.
            __result = lockedValue;
            __instance.m_player.GetSEMan().ModifySkillLevel(skillType, ref __result);
            __result = Mathf.Floor(__result);
            // Skips the vanilla GetSkillLevel so the stored level never mixes with the locked one.
            __runOriginal = false;
        }
        
        // Prevent the GUI from displaying skills that are too low and shouldn't be shown...
        [HarmonyPrefix, HarmonyPatch(typeof(SkillsDialog), nameof(SkillsDialog.Setup))]
        private static void SkillsDialog_Setup(SkillsDialog __instance, Player player)
        {
            // GetSkillLevel here is the patched one, so a locked skill reads its locked value.
            var skills = player.GetSkills();
            
            // Remove everything if the shown level, the stored level and the exp are all 0 so that low skills that got bumped will no longer show up in the menu
            foreach (var skillDef in skills.m_skills)
                if (skills.GetSkillLevel(skillDef.m_skill) == 0 && skills.GetSkill(skillDef.m_skill) is { m_level: 0, m_accumulator: 0 }) 
                    player.m_skills.m_skillData.Remove(skillDef.m_skill);
        }
        
        /// <summary>
        /// Stands in for MonoBehaviour.StartCoroutine inside SkillsDialog.Setup; the instance
        /// arrives as the first argument, so the stack matches the replaced instance call.
        /// </summary>
        private static UnityEngine.Coroutine StartCoroutine_Intercept(MonoBehaviour __instance, System.Collections.IEnumerator coroutine)
        {
            // Returns null instead of a coroutine while a forced redraw is running.
            return IsUpdatingDialog ? null : __instance.StartCoroutine(coroutine);
        }
        /// <summary>
        /// Rewrites every StartCoroutine(IEnumerator) call in Setup to StartCoroutine_Intercept.
        /// </summary>
        [HarmonyTranspiler, HarmonyPatch(typeof(SkillsDialog), nameof(SkillsDialog.Setup))]
        private static IEnumerable<CodeInstruction> SkillsDialog_Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            var source = AccessTools.Method(typeof(MonoBehaviour), nameof(MonoBehaviour.StartCoroutine), [ typeof(System.Collections.IEnumerator) ]);
            var destination = AccessTools.Method(typeof(SkillLock), nameof(StartCoroutine_Intercept));
            return instructions.MethodReplacer(source, destination);
        }
    }

    private static class Configs
    {
        private const string SECTION_SKILLS = "Skills";

        public static readonly ConfigEntry<bool> DisplaySkillNotifications;

        public static readonly ConfigEntry<SkillCategory> LockSkillCategories;
        public static readonly Dictionary<Skills.SkillType, ConfigEntry<int>> SkillConfigs = [];

        static Configs()
        {
            DisplaySkillNotifications = Config.Define(true, SECTION_SKILLS, "Display Skill Notifications", false, "Show the notifications when skills are gained");
            
            LockSkillCategories = Config.Define(true, SECTION_SKILLS, "Lock Skill Categories", SkillCategory.None, $"For the selected categories: Disable normal skill progression and lock skills to the values defined in this config instead.\r\nNo gain or loss of the skills in the given category unless you set their value to {Bypass}\r\nThis is useful for players who want to have a fixed skill level for certain skills or groups of skills.\r\nGear, magical items, environmental effects, and any status effects will still apply to the skills.\r\nThis only works on vanilla skills, not custom skills from other mods.\r\nWARNING: Changes will be applied to your skills immediately!\r\nIf installed on the server then changes will be applied to all logged in player's skills simultaneously.\r\nMake backups of all player files if you are not sure.");
            // Changing the locked categories reapplies every lock on the local player at once.
            LockSkillCategories.SettingChanged += (_, _) => RefreshLocks();
            
            // Must follow LockSkillCategories, since the per-skill handlers read it.
            GenerateSkillConfigs();
        }
        
        private static void GenerateSkillConfigs()
        {
            // Generate a config entry and value for each skill
            foreach (Skills.SkillType skillType in Enum.GetValues(typeof(Skills.SkillType)))
            {
                // Exclude None and All
                switch (skillType)
                {
                    case Skills.SkillType.None:
                    // None and All are enum markers, not real skills, so they get no entry.
                    case Skills.SkillType.All: continue;
                }
                
                var category = GetSkillCategory(skillType);

                // Default is Bypass, so no skill is locked until a value from 0 to 100 is set.
                var entry = Config.Define(
                    true,
                    $"{SECTION_SKILLS} - {category}",
                    $"{skillType}",
                    Bypass,
                    Config.AcceptRange(Bypass, 100),
                    $"The locked skill value for {skillType}.\r\nIf the category is locked then this value will overwrite the skill's level and block all progression or loss.\r\nHowever, gear and other buffs will still apply to the skill's overall level.\r\nSet to {Bypass} to bypass the category lock and use vanilla progression instead for this individual skill.\r\nWARNING: once this is set it will overwrite any existing value for this skill!");

                // Editing one skill's value relocks just that skill, and only if a local player
                // exists.
                entry.SettingChanged += (_, _) =>
                {
                    if (Player.m_localPlayer is not { } player) return;
                    player.GetSkills().TryLockSkill(skillType);
                };
                
                SkillConfigs.Add(skillType, entry);
            }
        }
    }
    
    /// <summary>
    /// Example: Swords is Athletics; with Athletics|Magic locked and Swords set to 40 this returns
    /// true with 40. With Swords at -1, Athletics not locked, or no config entry for the skill, it
    /// returns false.
    /// </summary>
    private static bool TryGetLockedValue(Skills.SkillType skillType, out int lockedValue)
    {
        lockedValue = Bypass;
        
        if (!Configs.SkillConfigs.TryGetValue(skillType, out var entry)) return false;
        
        var category = GetSkillCategory(skillType);
        lockedValue = Configs.LockSkillCategories.Value.HasFlag(category) ? entry.Value : Bypass;

        return lockedValue != Bypass;
    }

    // Helper method to lock a single skill
    private static bool TryLockSkill(this Skills skills, Skills.SkillType skillType, bool updateDialog = true)
    {
        // Never modify skills on non-local players when on the server
        if (skills.m_player != Player.m_localPlayer) return false;
            
        if (!TryGetLockedValue(skillType, out int lockedValue)) return false;
        
        if (skills.GetSkill(skillType) is not { } skill) return false;
        
        // The accumulator is cleared so no partial progress toward the next level remains.
        skill.m_level = lockedValue;
        skill.m_accumulator = 0f;
        
        // RefreshLocks passes false and redraws once after the whole loop.
        if (updateDialog) UpdateSkillsDialog();
        
        return true;
    }
    
    // Locks all skill values after something causes them to refresh
    internal static void RefreshLocks()
    {
        // Unity's null check; nothing happens before a local player spawns.
        if (Player.m_localPlayer) RefreshLocks(Player.m_localPlayer.GetSkills());
    }
    
    // Locks all skill values after something causes them to refresh
    private static void RefreshLocks(Skills skills)
    {
        // Never modify skills on non-local players when on the server
        if (skills.m_player != Player.m_localPlayer) return;
        
        // Default behavior if no skill category is set to lock
        if (Configs.LockSkillCategories.Value == SkillCategory.None) return;

        // Categories that are not locked fail inside TryGetLockedValue and are left untouched.
        foreach (var skillDef in skills.m_skills) TryLockSkill(skills, skillDef.m_skill, updateDialog: false);
        
        UpdateSkillsDialog();
    }
    
    private static void UpdateSkillsDialog()
    {
        if (InventoryGui.m_instance?.m_skillsDialog is not { } instance) return;
        
        // Prevent recursion in SkillsDialog_Transpiler
        SkillLock.IsUpdatingDialog = true;
        
        // Setup only runs if the dialog is open; a closed dialog rebuilds on its next open.
        if (instance.isActiveAndEnabled) instance.Setup(Player.m_localPlayer);
        
        SkillLock.IsUpdatingDialog = false;
    }

    // Hide skill level up notifications
    [HarmonyPrefix, HarmonyPatch(typeof(Player), nameof(Player.OnSkillLevelup))]
    private static void Player_OnSkillLevelUp(ref bool __runOriginal)
    {
        // Skipping OnSkillLevelup hides the level-up effect entirely.
        if (!Configs.DisplaySkillNotifications.Value) __runOriginal = false;
    }

    // Hide vanilla notifications
    [HarmonyPrefix, HarmonyPatch(typeof(Player), nameof(Player.Message))]
    private static void Player_Message(ref bool __runOriginal, string msg)
    {
        // Only messages starting with the skill-up key are blocked; all other player messages pass
        // through.
        if (!Configs.DisplaySkillNotifications.Value && msg.StartsWith("$msg_skillup")) __runOriginal = false;
    }
}
