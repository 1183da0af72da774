/*
 * Applies the skill-loss and death-buff settings. Before Skills.OnDeath, the reduction rate is
 * copied from config into Game.m_skillReductionRate unless the world's global key sets it. That
 * rate then decides whether the skill-loss messages and the hard-death cooldown are suppressed.
 * Other prefixes block the corpse-run boost, the no-skill-loss status effect, or LowerAllSkills
 * when progress is to be kept. The prefab-name checks here serve the drop and keep logic of the
 * other DeathRules parts.
 */
using System;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using JetBrains.Annotations;
using UnityEngine;
using Zen.Lib;
using Zen.Lib.Config;
using static Zen.Lib.StringExt;

namespace ZenPlayer.Sections;

[HarmonyPatch]
internal static partial class DeathRules
{
    /// <summary>
    /// Hash compared in SEMan_AddStatusEffect to recognise the no-skill-loss effect.
    /// </summary>
    private static readonly int StatusEffectNoSkillLoss = SEMan.s_statusEffectSoftDeath;

    public enum DeathDropMode
    {
        None,
        NoTeleport,
        All
    }

    /// <summary>
    /// Matches the item's prefab name against the configured list. The grave-move prefix checks the
    /// Never list before this one.
    /// </summary>
    private static bool IsDropAlways(ItemDrop.ItemData item)
    {
        return Configs.DropOnDeathAlways.Value.Contains(item.GetPrefabName(), true);
    }

    private static bool IsDropNever(ItemDrop.ItemData item)
    {
        return Configs.DropOnDeathNever.Value.Contains(item.GetPrefabName(), true);
    }

    private static void SetSkillReductionRate()
    {
        var keepProgress = Configs.SkillReduction0KeepProgress.Value;

        // When the global key is present, the method returns without touching
        // Game.m_skillReductionRate, so the config value goes unused.
        if (ZoneSystem.instance.GetGlobalKey(GlobalKeys.SkillReductionRate, out var value))
        {
            Log.Message($"Skill reduction rate set by global key: skillreductionrate {value} Keep progress: {value <= 0 & keepProgress}");
            return;
        }

        value = Configs.SkillReductionRate.Value;
        // Keep progress is logged as true only when the rate is 0 or less and the option is on.
        Log.Message($"Skill reduction rate set by config: {value:N2} Keep progress: {value <= 0 & keepProgress}");
        Game.m_skillReductionRate = value;
    }

    /// <summary>
    /// Runs before Skills.OnDeath, so the rate is refreshed at each death.
    /// </summary>
    [HarmonyPatch(typeof(Skills), nameof(Skills.OnDeath)), HarmonyPrefix]
    private static void Skills_OnDeath()
    {
        SetSkillReductionRate();
    }


    [UsedImplicitly]
    [HarmonyPatch(typeof(Player), nameof(Player.Message)), HarmonyPrefix]
    private static void Player_Message(Player __instance, ref bool __runOriginal, MessageHud.MessageType type, string msg)
    {
        // With a positive rate every message passes. At 0 or below, the two top-left skill-loss
        // messages are dropped.
        if (Game.m_skillReductionRate > 0)
        {
            return;
        }

        if (type == MessageHud.MessageType.TopLeft)
        {
            if (msg == "$msg_softdeath" || msg == "$msg_skills_lowered")
            {
                __runOriginal = false;
            }
        }
    }

    [HarmonyPatch(typeof(Player), nameof(Player.Awake)), HarmonyPostfix]
    private static void Player_Awake(Player __instance)
    {
        // The cooldown is zeroed when the buff is disabled or when no skills can be lost.
        if (!Configs.BuffNoSkillLoss.Value || Game.m_skillReductionRate <= 0)
        {
            __instance.m_hardDeathCooldown = 0;
        }
    }

    [HarmonyPatch(typeof(Game), nameof(Game.SpawnPlayer)), HarmonyPostfix]
    private static void Game_SpawnPlayer(Game __instance, ref Player __result)
    {
        // A hard death is cleared only on a profile's first spawn.
        if (__instance.m_playerProfile.m_firstSpawn)
        {
            __result.ClearHardDeath();
        }
    }

    [HarmonyPatch(typeof(TombStone), nameof(TombStone.GiveBoost)), HarmonyPrefix]
    private static void TombStone_GiveBoost(ref bool __runOriginal)
    {
        // The corpse-run boost runs only when its buff is enabled.
        __runOriginal = Configs.BuffCorpseRun.Value;
    }


    [HarmonyPatch(typeof(SEMan), nameof(SEMan.AddStatusEffect), typeof(int), typeof(bool), typeof(int), typeof(float), typeof(short)), HarmonyPrefix]
    private static void SEMan_AddStatusEffect(ref bool __runOriginal, int nameHash)
    {
        // Only the soft-death hash is blocked; every other effect passes.
        if (!Configs.BuffNoSkillLoss.Value && nameHash == StatusEffectNoSkillLoss)
        {
            __runOriginal = false;
        }
    }

    [HarmonyPatch(typeof(Skills), nameof(Skills.LowerAllSkills)), HarmonyPrefix]
    private static void Skills_LowerAllSkills(ref bool __runOriginal, float factor)
    {
        // With a factor of 0 or less and Keep Progress on, LowerAllSkills is skipped, so progress
        // toward the next level survives. At a positive factor it always runs.
        if (factor <= 0 && Configs.SkillReduction0KeepProgress.Value)
        {
            __runOriginal = false;
        }
    }
}
