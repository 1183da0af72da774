/*
 * Decides what a dying player keeps and how the tombstone prefab behaves. Setup edits the
 * tombstone prefab from config, and the Configs static constructor defines the death settings. On
 * death, the food list is snapshotted and restored around Player.OnDeath. Items chosen by the
 * Always/Never lists and DropOnDeath are pulled out of the player inventory before
 * MoveInventoryToGrave and put back after it. A random set of equipped items is flagged as
 * equipped again around UnequipAllItems, but only while Player.CreateTombStone runs; that method's
 * prefix can skip the tombstone when nothing would be left in it.
 */
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using JetBrains.Annotations;
using UnityEngine;
using Zen.Lib;
using Zen.Lib.Config;

namespace ZenPlayer.Sections;

internal partial class DeathRules
{
    /// <summary>
    /// The changes are made on the prefab, so they apply to tombstones spawned from it after this
    /// runs.
    /// </summary>
    public static void Setup()
    {
        var tombStone = GlobalStatic.GetPrefab<TombStone>("Player_tombstone", false);

        if (!tombStone)
        {
            Log.Error("No tombstone prefab found, setup for tombstone aborted.");
            return;
        }

        tombStone.m_worldText.enabled = Configs.TombstoneDisplayName.Value;

        var beacon = tombStone.GetComponent<Beacon>();
        var range = Configs.TrackTombstoneWithWishboneRange.Value;

        // A positive range gives the tombstone a Beacon the Wishbone can find, adding the
        // component if the prefab lacks one. A range of 0 removes any existing Beacon instead.
        if (range > 0)
        {
            if (!beacon)
            {
                beacon = tombStone.gameObject.AddComponent<Beacon>();
            }

            beacon.m_range = range;
            return;
        }

        if (beacon)
        {
            Object.Destroy(beacon);
        }
    }

    /// <summary>
    /// The static constructor defines entries in this order because several descriptions embed
    /// earlier entries' Definition.Key. For example, DropOnDeath names KeepEquipMin, so a
    /// referenced entry must already exist when its key is read.
    /// </summary>
    public static class Configs
    {
        public static readonly ConfigEntry<bool> BuffNoSkillLoss;
        public static readonly ConfigEntry<bool> BuffCorpseRun;
        public static readonly ConfigEntry<int> KeepEquipMin;
        public static readonly ConfigEntry<bool> KeepEatenFood;
        public static readonly ConfigEntry<float> SkillReductionRate;
        public static readonly ConfigEntry<bool> SkillReduction0KeepProgress;

        public static readonly ConfigEntry<bool> TrackCauseOfDeath;
        public static readonly ConfigEntry<int> TrackTombstoneWithWishboneRange;
        public static readonly ConfigEntry<bool> TombstoneDisplayName;

        public static readonly ConfigEntry<DeathDropMode> DropOnDeath;
        public static readonly ConfigEntry<StringList> DropOnDeathAlways;
        public static readonly ConfigEntry<StringList> DropOnDeathNever;

        static Configs()
        {
            TrackCauseOfDeath = Config.Define(true, "Death", "Track Cause of Death", true, "The cause of death will be added to the tombstone and the map pin. (Vanilla: false)\r\nNOTE: Enabling this will replace the day number with cause of death on the pin marker.");

            TrackTombstoneWithWishboneRange = Config.Define(true, "Death", "Track Tombstone With Wishbone Range", 100, Config.AcceptRange(0, 200),
                "The Wishbone can be used to locate Tombstones.\r\nThe Wishbone locks onto the closest thing. If an ore is closer then it will lock onto that instead.\r\nThis will track any player's Tombstone, not just yours.\r\n[You may want to add the Wishbone to the list of items that never drop on death]\r\n[Set to 0 to disable this feature]\r\n[logout required for changes to take effect]");

            KeepEquipMin = Config.Define(true, "Death", "Keep Equipment Min", 1, Config.AcceptRange(0, 10),
                "This many equipped items will be selected at random and kept on death. (Vanilla: 0)\r\nAmmo is never protected, it will always be something more useful that you had equipped.\r\nThis is a kindness from the Gods.");

            DropOnDeath = Config.Define(true, "Death", "Drop On Death", DeathDropMode.All,
                $"What items are dropped when you die? (Vanilla: All)\r\nHowever, also keep the number of equipped items defined in {KeepEquipMin.Definition.Key}\r\nAll - Drop everything, vanilla behavior.\r\nNoTeleport - Drop no-teleport items, keep the rest.\r\nNone - Drop nothing, your character will keep all items in their inventory.\r\nNOTE: The Always/Never lists take precedence over this setting.");

            DropOnDeathAlways = Config.Define(true, "Death", "Drop On Death - Always", StringList.Empty,
                $"Comma separated list of item prefab names that will always drop on death.\r\nFor example, you can list backpack prefabs here to force them to always drop on death.\r\nNOTE: This takes precedence over \"{DropOnDeath.Definition.Key}\"");

            DropOnDeathNever = Config.Define(true, "Death", "Drop On Death - Never", new StringList { "Wishbone" },
                $"Comma separated list of item prefab names that will never drop on death.\r\nWishbone is included by default because {TrackTombstoneWithWishboneRange.Definition.Key} is enabled by default.\r\nNOTE: This takes precedence over \"{DropOnDeathAlways.Definition.Key}\"");

            KeepEatenFood = Config.Define(true, "Death", "Keep Eaten Food", false, "Keep all the food in your belly when you die. (Vanilla: false)");

            // The accepted range is 0 to 20. SetSkillReductionRate copies this value into
            // Game.m_skillReductionRate only when no global key is set.
            SkillReductionRate = Config.Define(true, "Death", "Skill Reduction Rate", 0f, Config.AcceptRange(0f, 20f),
                "Vanilla has a DeathFactor of 0.05.  \r\nThis option calculates the skill loss as: Skill Reduction Rate x DeathFactor\r\nSet to 1: 1 x DeathFactor = 5% skill loss (Vanilla default)\r\nSet to 0.5: 0.5 x DeathFactor = 2.5% skill loss. (Half Vanilla default)\r\nSet to 0: 0 x DeathFctor = 0% skill loss (No skill loss)\r\nSet to 2: 2 x DeathFactor = 10% skill loss. (Double vanilla default)\r\nSet to 10: 10 x DeathFactor = 50% skill loss. (Half your current skills)\r\nSet to 20: 20 x DeathFactor = 100% skill loss. (All your current skills)\r\nNOTE: This is the same as the vanilla global key: skillreductionrate X\r\nIf the global key is set, this config option will be ignored.");

            SkillReduction0KeepProgress = Config.Define(true, "Death", "Skill Reduction - Keep Progress", false,
                $"Keep all progress towards the next level when you die. Only applies if {SkillReductionRate.Definition.Key} is 0.\r\nNormally the progress towards the next level will be wiped out when you die even if you have the skill reduction rate set to 0.\r\nNOTE: By default this mod has been configured for you to keep all your skills but lose your progress towards the next level.\r\nThis seems fair to me, but you can change it if you want.");

            BuffNoSkillLoss = Config.Define(true, "Death", "Enable Buff - No Skill Loss", false,
                "Enable the No Skill Loss buff. No reason to show the buff if you don't lose skills. (Vanilla: true)");

            BuffCorpseRun = Config.Define(true, "Death", "Enable Buff - Corpse Run", false,
                "Enable the Corpse Run buff. No need for this buff if you don't lose skills. (Vanilla: true)");

            TombstoneDisplayName = Config.Define(true, "Death", "Tombstone - Display Name", false,
                "Display the player's name in bright letters over the Tombstone (vanilla: true)\r\n[restart required for changes to take effect]");
        }
    }

    [HarmonyPatch(typeof(Player), nameof(Player.OnDeath))]
    private static class Player_OnDeath_KeepFood
    {
        /// <summary>
        /// Copies the food list before OnDeath runs. ToArray gives a separate array, so later
        /// changes to m_foods do not alter the snapshot.
        /// </summary>
        [UsedImplicitly]
        private static void Prefix(Player __instance, ref Player.Food[]? __state)
        {
            if (Configs.KeepEatenFood.Value)
            {
                __state = __instance.m_foods.ToArray();
            }
        }

        /// <summary>
        /// Adds each snapshotted entry back to m_foods after OnDeath. __state is filled only when
        /// the setting is on, and the same check guards this loop.
        /// </summary>
        [UsedImplicitly]
        private static void Postfix(Player __instance, Player.Food[]? __state)
        {
            if (Configs.KeepEatenFood.Value)
            {
                foreach (var food in __state!)
                {
                    __instance.m_foods.Add(food);
                }
            }
        }
    }

    [HarmonyPatch(typeof(Inventory), nameof(Inventory.MoveInventoryToGrave))]
    private static class InventoryMoveInventoryToGrave
    {
        /// <summary>
        /// Holds items out of the grave for one MoveInventoryToGrave call. The list is shared and
        /// static, so it is cleared at the start of Prefix and again after Postfix re-adds the
        /// items.
        /// </summary>
        private static readonly List<ItemDrop.ItemData> KeepItems = new();

        /// <summary>
        /// Removes every item that should stay with the player from the original inventory, so the
        /// grave move does not touch it. Precedence runs Never list, then Always list, then
        /// DropOnDeath, so an item on both lists is kept.
        /// </summary>
        [UsedImplicitly]
        private static void Prefix(Inventory __instance, Inventory original)
        {
            void KeepItem(ItemDrop.ItemData item)
            {
                KeepItems.Add(item);
                original.m_inventory.Remove(item);
            }

            KeepItems.Clear();

            // Iterates over a copy because KeepItem removes entries from m_inventory during the
            // loop.
            foreach (var item in original.m_inventory.ToArray())
            {
                if (IsDropNever(item))
                {
                    Log.Info($"Never drop item: {item.GetPrefabName()}");
                    KeepItem(item);
                }
                else if (IsDropAlways(item))
                {
                    // An always-drop item loses its equipped flag and stays in the original
                    // inventory, so it goes to the grave whatever the mode.
                    item.m_equipped = false;
                    Log.Info($"Always drop item: {item.GetPrefabName()}");
                }
                else
                {
                    // All and unknown values leave the item to drop, None keeps it, and only
                    // NoTeleport breaks out to the teleport check below. Under NoTeleport, a
                    // teleportable item is kept while one with m_teleportable false goes to the
                    // grave.
                    switch (Configs.DropOnDeath.Value)
                    {
                        case DeathDropMode.All:
                            continue; // Let the inventory drop as normal.

                        case DeathDropMode.None:
                            KeepItem(item);
                            continue;

                        case DeathDropMode.NoTeleport:
                            break; // Drop no-teleport items

                        default:
                            continue;
                    }

                    if (item.m_shared.m_teleportable)
                    {
                        KeepItem(item);
                    }
                    else
                    {
                        Log.Info($"Dropping no-teleport item: {item.GetPrefabName()}");
                    }
                }
            }
        }

        /// <summary>
        /// Returns the held items to the player inventory and calls Changed to signal the update.
        /// It does nothing when no item was held.
        /// </summary>
        [UsedImplicitly]
        private static void Postfix(Inventory __instance, Inventory original)
        {
            if (KeepItems.Count == 0)
            {
                return;
            }

            original.m_inventory.AddRange(KeepItems);
            original.Changed();
            KeepItems.Clear();
        }
    }

    /// <summary>
    /// Keeps a random few equipped items on the player when the tombstone is created. Prefix picks
    /// them and records their grid positions, UnequipAllItems clears all equipment, and Postfix
    /// marks the recorded items equipped again. The _isCreateTombStone flag is set by the nested
    /// CreateTombStone patch and cleared in its Postfix, so other UnequipAllItems calls keep their
    /// plain behaviour.
    /// </summary>
    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.UnequipAllItems))]
    // ReSharper disable once InconsistentNaming
    private static class PlayerUnequipAllItems
    {
        // ReSharper disable once InconsistentNaming
        private static bool _isCreateTombStone;

        /// <summary>
        /// Lists equipped items that may be saved, leaving out ammo and anything on the Always
        /// list. Equipped sword, helmet and arrows yield the sword and the helmet.
        /// </summary>
        private static List<ItemDrop.ItemData> EquippedKeepable(Humanoid human)
        {
            return human.GetInventory().m_inventory.Where(item => item.m_equipped && !item.IsItemType(ItemDrop.ItemData.ItemType.Ammo) && !IsDropAlways(item)).ToList();
        }

        /// <summary>
        /// Shows the save message with the item's icon. It then clears whichever of the helmet,
        /// chest, leg, shoulder or utility slots holds this item; no other slot is compared.
        /// </summary>
        private static void RemoveItemFromDyingCorpse(Humanoid human, ItemDrop.ItemData item)
        {
            // Display message that we are saving this item instead of dropping it.
            var message = $"$menu_manualsave {item.GetName()}";
            human.Message(MessageHud.MessageType.TopLeft, message, icon: item.GetIcon());

            // Remove the item from equipment slots on the corpse visual mesh dummy
            if (human.m_helmetItem == item)
            {
                human.m_helmetItem = null;
            }

            if (human.m_chestItem == item)
            {
                human.m_chestItem = null;
            }

            if (human.m_legItem == item)
            {
                human.m_legItem = null;
            }

            if (human.m_shoulderItem == item)
            {
                human.m_shoulderItem = null;
            }

            if (human.m_utilityItem == item)
            {
                human.m_utilityItem = null;
            }
        }

        /// <summary>
        /// Reapplies the ragdoll's VisEquipment from the player's current slots, so items cleared
        /// by RemoveItemFromDyingCorpse no longer show on the corpse. It does nothing when there is
        /// no ragdoll or the ragdoll has no VisEquipment.
        /// </summary>
        private static void ResetRagdollVisual(Player human)
        {
            var rag = human.GetRagdoll();

            if (rag && rag.TryGetComponent<VisEquipment>(out var vis))
            {
                human.SetupVisEquipment(vis, true);
            }
        }

        /// <summary>
        /// __state starts as an empty list, so Postfix can loop over it even when nothing was
        /// saved.
        /// </summary>
        [UsedImplicitly]
        private static void Prefix(Player __instance, out List<Vector2i> __state)
        {
            __state = new List<Vector2i>();

            if (!_isCreateTombStone)
            {
                return;
            }

            if (Configs.KeepEquipMin.Value <= 0)
            {
                return;
            }


            var equipped = EquippedKeepable(__instance);
            var rand = new System.Random();
            var saveCount = 0;

            // Ordering by random keys shuffles the list, and the loop then takes the first
            // KeepEquipMin items. With KeepEquipMin 1 and a sword and helmet equipped, one of the
            // two is saved at random.
            foreach (var item in equipped.OrderBy(_ => rand.Next()))
            {
                if (saveCount >= Configs.KeepEquipMin.Value)
                {
                    break;
                }

                // The grid position is recorded rather than the item, and Postfix looks the item
                // up again at that position.
                __state.Add(item.m_gridPos);

                RemoveItemFromDyingCorpse(__instance, item);

                Log.Info($"Save from the grave: {item.GetPrefabName()}");
                saveCount++;
            }

            // This runs whenever the two early returns were passed, even if the loop saved
            // nothing.
            ResetRagdollVisual(__instance);
        }

        /// <summary>
        /// Runs after UnequipAllItems and sets the equipped flag back on each recorded item, so the
        /// saved items stay equipped.
        /// </summary>
        [UsedImplicitly]
        private static void Postfix(Player __instance, List<Vector2i> __state)
        {
            foreach (var pos in __state)
            {
                var item = __instance.GetInventory().GetItemAt(pos.x, pos.y);
                item.m_equipped = true;
                Log.Info($"Restored from from the grave: {item.GetPrefabName()}");
            }
        }

        /// <summary>
        /// Brackets Player.CreateTombStone with the _isCreateTombStone flag and can skip tombstone
        /// creation entirely.
        /// </summary>
        [HarmonyPatch(typeof(Player), nameof(Player.CreateTombStone))]
        [UsedImplicitly]
        // ReSharper disable once InconsistentNaming
        private static class PlayerCreateTombStone
        {
            /// <summary>
            /// Returning false skips CreateTombStone. Any item that is not keepable equipment,
            /// including equipped ammo, makes NrOfItems exceed the keepable count, and the
            /// tombstone is then made as usual.
            /// </summary>
            [UsedImplicitly]
            private static bool Prefix(Player __instance)
            {
                _isCreateTombStone = true;
                var equipmentKeep = EquippedKeepable(__instance);

                // No need to save, there are other items in the corpse box.
                if (__instance.GetInventory().NrOfItems() > equipmentKeep.Count)
                {
                    return true;
                }

                // This would place all equipment in the corpse box (minus ammo), 
                // which is pointless so just drop it all by letting the method complete normally.
                var doDrop = equipmentKeep.Count > Configs.KeepEquipMin.Value;

                // No need to save, there is no other reason to find the corpse.
                if (!doDrop)
                {
                    // No tombstone is made here, so these items stay in the inventory. Only their
                    // corpse slots are cleared and a save message is shown for each.
                    foreach (var item in equipmentKeep)
                    {
                        RemoveItemFromDyingCorpse(__instance, item);
                    }

                    ResetRagdollVisual(__instance);
                }

                // With KeepEquipMin 1, carrying only an equipped sword gives 1 > 1, which is
                // false: no tombstone is made and the sword stays. Carrying only a sword and
                // helmet gives 2 > 1: the tombstone is made and the UnequipAllItems patch saves
                // one of them.
                return doDrop;
            }

            /// <summary>
            /// Harmony runs this postfix even when Prefix skipped the original, so the flag is
            /// cleared in that case too.
            /// </summary>
            [UsedImplicitly]
            private static void Postfix()
            {
                _isCreateTombStone = false;
            }
        }
    }
}
