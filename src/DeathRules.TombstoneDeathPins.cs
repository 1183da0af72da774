/*
 * Shows how a player died on the death map pin and on the tombstone. During Player.OnDeath every
 * Minimap.AddPin call goes through AddPinIntercept, which can swap the pin label for a
 * cause-of-death token. While the local player is dead, the TombStone.Setup postfix writes the
 * survival time and the same token into the tombstone's ZDO. The hover-text postfix later reads
 * those ZDO values back, so a client looking at the tombstone sees its age, the survival time and
 * the cause.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using JetBrains.Annotations;
using UnityEngine;
using Zen.Lib;
using Zen.Lib.Config;
using static Zen.Lib.UI;

namespace ZenPlayer.Sections;

internal partial class DeathRules
{
    [HarmonyPatch(typeof(Player), nameof(Player.OnDeath)), HarmonyTranspiler]
    // ReSharper disable once InconsistentNaming
    private static IEnumerable<CodeInstruction> Player_OnDeath_Transpile(IEnumerable<CodeInstruction> instructions)
    {
        var addPin = AccessTools.Method(typeof(Minimap), nameof(Minimap.AddPin));
        // MethodReplacer needs a static method that takes the Minimap instance first, then
        // AddPin's own parameters in the same order.
        var replacePin = AccessTools.Method(typeof(DeathRules), nameof(AddPinIntercept));

        return Transpilers.MethodReplacer(instructions, addPin, replacePin);
    }

    private static Minimap.PinData? AddPinIntercept(Minimap minimap, Vector3 pos, Minimap.PinType type, string name, bool save, bool isChecked, long ownerID, Splatform.PlatformUserID author)
    {
        if (Configs.TrackCauseOfDeath.Value)
        {
            // The label becomes a token built from the hit type, so a hit type X gives $death_X.
            // It is empty when the player has no recorded last hit.
            name = Player.m_localPlayer.GetCauseOfDeath();
            Log.Info($"Cause of death: {name}");
        }

        return minimap.AddPin(pos, type, name, save, isChecked, ownerID, author);
    }

    [HarmonyPatch(typeof(TombStone), nameof(TombStone.Setup)), HarmonyPostfix]
    private static void TombStone_Setup(TombStone __instance)
    {
        // Tombstones set up while the local player is alive are left alone, so only the one
        // created during the local death is stamped.
        if (!Player.m_localPlayer.IsDead())
        {
            return;
        }

        // m_timeSinceDeath is stored under s_aliveTime, and the hover text reads it back as the
        // time survived.
        __instance.m_nview.GetZDO().Set(ZDOVars.s_aliveTime, Player.m_localPlayer.m_timeSinceDeath);

        if (Configs.TrackCauseOfDeath.Value)
        {
            __instance.SetCauseOfDeath(Player.m_localPlayer.GetCauseOfDeath());
        }
    }

    /// <summary>
    /// Low priority makes this postfix run after higher-priority postfixes, so its lines are
    /// appended after any text they add.
    /// </summary>
    [HarmonyPatch(typeof(TombStone), nameof(TombStone.GetHoverText)), HarmonyPostfix, HarmonyPriority(Priority.Low)]
    private static void TombStone_GetHoverText(TombStone __instance, ref string __result)
    {
        var causeOfDeath = __instance.GetCauseOfDeath();

        // A tombstone with no stored cause gets no extra lines at all, including the day counts.
        // This happens when tracking was off or there was no last hit.
        if (causeOfDeath.IsNullOrWhiteSpace())
        {
            return;
        }

        causeOfDeath = $"\n{causeOfDeath}";

        var timeOfDeath = TimeSpan.FromTicks(__instance.m_nview.GetZDO().GetLong(ZDOVars.s_timeOfDeath));
        var timeRealNow = ZNet.instance.GetTimeSeconds();

        var timeGameSince = RealToGameTime(timeRealNow - timeOfDeath.TotalSeconds, 0);
        var days = timeGameSince.TotalDays;
        // Only tombstones older than two game days show their age. N0 rounds, so 2.6 days reads as
        // 3.
        var ageInDays = days > 2 ? "\n$death_age_days".Localize(days.ToString("N0")) : string.Empty;

        var timeAlive = RealToGameTime(__instance.m_nview.GetZDO().GetFloat(ZDOVars.s_aliveTime), 0);
        days = timeAlive.TotalDays;
        // Below one day and below two days use fixed texts. From two days on the count is shown,
        // so 5.4 days reads as 5.
        var surviveDays = 
            days < 1 ? "\n$death_survive_day0".Localize() : 
            days < 2 ? "\n$death_survive_day1".Localize() : 
            "\n$death_survive_days".Localize(days.ToString("N0"));

        __result += $"\n<color={UIColor.MinorInfo}>{ageInDays}{surviveDays}{causeOfDeath}</color>";
    }

    private static string GetCauseOfDeath(this Player player)
    {
        if (!player)
        {
            return string.Empty;
        }

        var lastHit = player.m_lastHit;

        return lastHit is null ? string.Empty : $"$death_{lastHit.m_hitType}";
    }

    private static string GetCauseOfDeath(this TombStone tombstone)
    {
        if (!tombstone || !tombstone.m_nview || !tombstone.m_nview.IsValid())
        {
            return string.Empty;
        }

        // The token is stored raw and localized only here, when it is read.
        return tombstone.m_nview.GetZDO().GetString(ZDOVars.s_text, "").Localize();
    }

    private static void SetCauseOfDeath(this TombStone tombstone, string cause)
    {
        tombstone.m_nview.GetZDO().Set(ZDOVars.s_text, cause);
    }
}
