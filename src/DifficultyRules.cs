/*
 * Lets a player make combat harder for themselves by scaling damage. The Character.Damage prefix
 * scales hits the local player deals to non-player characters. An IL patch in Character.RPC_Damage
 * scales hits landing on the local player, right after the game applies its enemy damage rate.
 * Both paths are gated by AllowPerPlayerDifficulty and read the two per-player multipliers.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using BepInEx.Configuration;
using HarmonyLib;
using JetBrains.Annotations;
using Zen.Lib;
using Zen.Lib.Config;

namespace ZenPlayer.Sections;

[HarmonyPatch]
internal static class DifficultyRules
{
    /// <summary>
    /// The accepted ranges only lower outgoing damage (0.1 to 1) or raise incoming damage (1 to 5).
    /// </summary>
    public static class Configs
    {
        public static readonly ConfigEntry<bool> AllowPerPlayerDifficulty;
        public static readonly ConfigEntry<float> MonsterDamageMultiplier;
        public static readonly ConfigEntry<float> PlayerDamageMultiplier;

        static Configs()
        {
            AllowPerPlayerDifficulty = Config.Define(true, "Difficulty", "Allow Per Player Difficulty", false,
                "Each player can optionally configure their own difficulty curve to be harder:\r\nDamage players receive from monsters can be increased from their config options.\r\nDamage players inflict can be reduced per their config options.");

            PlayerDamageMultiplier = Config.Define(false, "Difficulty", "Your Attack Damage Multiplier", 1f, Config.AcceptRange(0.1f, 1f),
                "Make your game harder if desired.\r\nAdjust damage inflicted by your attacks on monsters.\r\nThis is stacked with the GlobalKey: playerdamage");

            MonsterDamageMultiplier = Config.Define(false, "Difficulty", "Monster Attack Damage Multiplier", 1f, Config.AcceptRange(1f, 5f),
                "Make your game harder if desired.\r\nAdjust damage inflicted by monster attacks on you.\r\nThis is stacked with the GlobalKey: monsterdamage");
        }
    }

    [HarmonyPatch(typeof(Character), nameof(Character.Damage)), HarmonyPrefix]
    private static void Character_Damage(Character __instance, HitData hit)
    {
        if (!Configs.AllowPerPlayerDifficulty.Value)
        {
            return;
        }

        // Hits without an attacker, hits on players and hits not from the local player's ZDOID are
        // left alone. Only the local player's own hits on non-player characters are scaled.
        if (!hit.HaveAttacker())
        {
            return;
        }

        if (__instance.IsPlayer())
        {
            return;
        }

        if (!Player.m_localPlayer || Player.m_localPlayer.GetZDOID() != hit.m_attacker)
        {
            return;
        }

        // A value of 0.5 halves the hit and is logged as a percentage by the P1 format.
        var damageMultiplier = Configs.PlayerDamageMultiplier.Value;
        Log.Info($"Local player attack vs monster: {damageMultiplier:P1}");
        hit.ApplyModifier(damageMultiplier);
    }

    [HarmonyPatch(typeof(Character), nameof(Character.RPC_Damage)), HarmonyTranspiler]
    private static IEnumerable<CodeInstruction> Character_RPC_Damage(IEnumerable<CodeInstruction> codes)
    {
        void ApplyMonsterAttackBonus(Character target, HitData hit)
        {
            if (!Configs.AllowPerPlayerDifficulty.Value)
            {
                return;
            }

            // Only hits whose target is the local player, as judged by Is, are scaled.
            if (!Player.m_localPlayer.Is(target))
            {
                return;
            }

            var damageMultiplier = Configs.MonsterDamageMultiplier.Value;
            Log.Info($"Monster attack vs local player: {damageMultiplier:P1}");
            hit.ApplyModifier(damageMultiplier);
        }

        // Matches the call hit.ApplyModifier(Game.m_enemyDamageRate), where argument 2 is the
        // HitData.
        var find = new[]
        {
            new CodeMatch(OpCodes.Ldarg_2),
            new CodeMatch(OpCodes.Ldsfld, AccessTools.DeclaredField(typeof(Game), nameof(Game.m_enemyDamageRate))),
            new CodeMatch(OpCodes.Callvirt, AccessTools.DeclaredMethod(typeof(HitData), nameof(HitData.ApplyModifier), new[] { typeof(float) }))
        };

        var insert = new[]
        {
            new CodeInstruction(OpCodes.Ldarg_0),
            new CodeInstruction(OpCodes.Ldarg_2),
            new CodeInstruction(OpCodes.Call, ((Action<Character, HitData>)ApplyMonsterAttackBonus).Method)
        };

        // MatchEndForward stops on the ApplyModifier call and Advance(1) steps past it. The
        // inserted code then loads this and the hit and calls the bonus after the game's rate is
        // applied. A rate of 1.5 and a multiplier of 2 give triple damage. ThrowIfInvalid fails
        // the patch when the sequence is not found.
        return new CodeMatcher(codes).MatchEndForward(find).ThrowIfInvalid("Unable to match IL sequence").Advance(1).Insert(insert).InstructionEnumeration();
    }
}
