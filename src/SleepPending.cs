using System;
using System.Linq;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zen.Lib;

namespace ZenPlayer.Sections;

// Notice that is visible from anywhere and shows information for all players how many need to sleep before skipping the night
[HarmonyPatch]
internal static class SleepPending
{
    private static readonly int ZDOVar_SleepExclude = "ZenSleepExclude".GetStableHashCode();
    private static TMP_Text _sleepUI;
    private static SleepState _sleepState;
    
    private static TMP_Text SleepUI => _sleepUI ? _sleepUI : _sleepUI = CreatePendingSleepUI();

    public static void Init()
    {
        _sleepState = new SleepState();

        ZRoutedRpc.instance.Register<int, int>(nameof(RPC_UpdateSleepPending), RPC_UpdateSleepPending);
    }

    public static void Shutdown()
    {
        ZRoutedRpc.instance.Unregister(nameof(RPC_UpdateSleepPending));
        RemoveUI();
    }

    private static void SetVisible(bool canSleep)
    {
        // Debug logging in single player mode always enables visibility (for testing)
        bool debugMode = Zen.Logging<Plugin>.IsEnabled && ZNet.IsSinglePlayer;
        
        var visible = canSleep && (debugMode || _sleepState is { InBedCount: > 0, NumPlayers: > 1 });
        var panel = (RectTransform)SleepUI.transform.parent;
        panel.gameObject.SetActive(visible);
        panel.anchoredPosition = new Vector2(50f, 150f) + (InventoryGui.instance.IsContainerOpen()
            ? SleepRules.Configs.ShowSleepPendingUIContainerOpen.Value
            : SleepRules.Configs.ShowSleepPendingUIContainerClosed.Value);
        if (visible) UpdateUI();
    }

    private static void UpdateUI()
    {
        SleepUI.text = $"$piece_bed_sleep ({_sleepState.InBedCount}/{_sleepState.NumPlayers})".Localize();
    }

    public static void RemoveUI()
    {
        if (_sleepUI) UnityEngine.Object.Destroy(_sleepUI.transform.parent.gameObject);
    }

    // Creates a horizontal panel with an icon and a label
    private static TMP_Text CreatePendingSleepUI()
    {
        // Create the parent horizontal panel
        var parent = new GameObject("ZenPlayer_SleepInBed", typeof(RectTransform), typeof(HorizontalLayoutGroup));
        parent.SetActive(false);
        parent.transform.SetParent(Hud.instance.m_rootObject.transform, false);
        var parentRect = (RectTransform)parent.transform;
        parentRect.anchorMin = new Vector2(0f, 0.5f);
        parentRect.anchorMax = new Vector2(0f, 0.5f);
        parentRect.pivot = new Vector2(0f, 0.5f);
        parentRect.sizeDelta = new Vector2(500f, 50f);
        var parentHorizontalLayoutGroup = parent.GetComponent<HorizontalLayoutGroup>();
        parentHorizontalLayoutGroup.childAlignment = TextAnchor.MiddleLeft;
        parentHorizontalLayoutGroup.childControlWidth = false;
        parentHorizontalLayoutGroup.childForceExpandWidth = false;
        parentHorizontalLayoutGroup.spacing = 6;
        
        // Create the icon text object
        var icon = new GameObject("Icon", typeof(RectTransform));
        icon.transform.SetParent(parent.transform, false);
        ((RectTransform)icon.transform).sizeDelta = new Vector2(40f, 50f);
        var iconText = icon.AddComponent<TextMeshProUGUI>();
        iconText.font = Hud.instance.m_hoverName.font;
        iconText.fontSize = 34;
        iconText.fontSharedMaterial = Hud.instance.m_hoverName.fontSharedMaterial;
        iconText.color = UIColor.ValheimYellow;
        iconText.text = "💤";
        
        // Create the label text object
        var label = new GameObject("Text", typeof(RectTransform));
        label.transform.SetParent(parent.transform, false);
        ((RectTransform)label.transform).sizeDelta = new Vector2(450f, 50f);
        var labelText = label.AddComponent<TextMeshProUGUI>();
        labelText.font = Hud.instance.m_hoverName.font;
        labelText.color = Hud.instance.m_hoverName.color;
        labelText.fontSize = Hud.instance.m_hoverName.fontSize + 3;
        labelText.fontSharedMaterial = Hud.instance.m_hoverName.fontSharedMaterial;
        labelText.fontStyle = Hud.instance.m_hoverName.fontStyle;
        labelText.alignment = TextAlignmentOptions.MidlineLeft;
        labelText.margin = new Vector4(0, -5, 0, 5);

        parent.SetActive(true);
        return labelText;
    }

    // Runs as a normal client instance in local or multiplayer - only the given client player is valid
    [HarmonyPostfix, HarmonyPatch(typeof(Player), nameof(Player.SetGodMode))]
    private static void Player_SetGodMode(Player __instance)
    {
        if (!__instance.m_nview.IsValid()) return;
        
        var zdo = __instance.m_nview.GetZDO();

        var isExcluded = zdo.GetBool(ZDOVar_SleepExclude);
        var inGod = __instance.InGodMode();

        if (inGod != isExcluded) zdo.Set(ZDOVar_SleepExclude, inGod);
    }

    // Adjusts Game.EverybodyIsTryingToSleep() so that players in god mode are excluded
    // Any ZNet instance is guaranteed to have all the player ZDOs with full data
    // Subscribe with very low priority
    [HarmonyPostfix, HarmonyPatch(typeof(Game), nameof(Game.EverybodyIsTryingToSleep))]
    [HarmonyPriority(Priority.VeryLow)]
    private static void Game_EverybodyIsTryingToSleep(ref bool __result)
    {
        // Return the result if acceptable or excluding when !ShowSleepPendingExcludeGods
        if (__result || !SleepRules.Configs.ShowSleepPendingExcludeGods.Value) return;

        // Get the IDs of all players networked in this session (both hosted and client context)
        var characterZdos = ZNet.instance.GetAllCharacterZDOS();

        // At least one player must be in bed and every other player must be in bed or excluded
        __result = characterZdos.Count > 0 && characterZdos.Any(zdo => zdo.GetBool(ZDOVars.s_inBed)) &&
                   characterZdos.All(zdo => zdo.GetBool(ZDOVars.s_inBed) || zdo.GetBool(ZDOVar_SleepExclude));
    }

    // Updates the visibility of the pending UI whenever the game calculates whether sleep is possible
    [HarmonyPostfix, HarmonyPatch(typeof(EnvMan), nameof(EnvMan.CalculateCanSleep))]
    private static void EnvMan_CalculateCanSleep(EnvMan __instance, bool __result)
        => SetVisible(__result);

    // Runs only on the server
    [HarmonyPostfix, HarmonyPatch(typeof(Game), nameof(Game.UpdateSleeping))]
    private static void Game_UpdateSleeping(Game __instance)
    {
        // Return if the server-side pending UI is disabled
        if (!SleepRules.Configs.ShowSleepPending.Value) return;

        // Never run on client instances...
        if (!ZNet.instance.IsServer()) return;

        var newState = new SleepState();

        foreach (var zdo in ZNet.instance.GetAllCharacterZDOS())
        {
            // Don't consider sleep state from god mode players if they are excluded
            if (zdo.GetBool(ZDOVar_SleepExclude) && SleepRules.Configs.ShowSleepPendingExcludeGods.Value) continue;

            if (zdo.GetBool(ZDOVars.s_inBed)) newState.InBedCount++;

            newState.NumPlayers++;
        }

        // Do nothing if no user-visible changes occurred
        if (newState == _sleepState)
        {
            Zen.Logging<Plugin>.Debug("Sleep state unchanged");
            return;
        }

        _sleepState = newState;

        // Update local state and tell all clients
        Zen.Logging<Plugin>.Debug($"Sending sleep status to all clients, inBed: {newState.InBedCount} numPlayers: {newState.NumPlayers}");
        ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, nameof(RPC_UpdateSleepPending), newState.InBedCount, newState.NumPlayers);
    }

    // Receive the state from the server
    private static void RPC_UpdateSleepPending(long sender, int inBedCount, int numPlayers)
    {
        Zen.Logging<Plugin>.Info($"Sleep status received, inBed: {inBedCount}, numPlayers: {numPlayers}");

        _sleepState.InBedCount = inBedCount;
        _sleepState.NumPlayers = numPlayers;
    }
    
    private record struct SleepState
    {
        public int InBedCount;
        public int NumPlayers;
    }
}
