/*
 * Harmony patches that change how crafting stations and biomes become known to the player. The
 * configured radius is written into each station's discover range, both for stations already
 * listed and for stations as they start. A radius of 0 or less skips the range scan, so
 * workbenches are learned on interaction instead. In strict mode, biome discovery is vetoed while
 * swimming, on a ship or over deep Ashlands water.
 */
using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;
using Logging = Zen.Logging<ZenPlayer.Plugin>;

namespace ZenPlayer.Sections
{
	[HarmonyPatch]
	internal static partial class KnowledgeRules
	{
		/// <summary>
		/// Overwrites the discover range of every station currently in m_allStations. Stations that
		/// start later get the same value from the Start prefix below.
		/// </summary>
		public static void Start()
		{
			CraftingStation.m_allStations.Do(station =>
				station.m_discoverRange = Configs.StationDiscoveryRadius.Value);
		}

		[HarmonyPrefix]
		[HarmonyPatch(typeof(CraftingStation), nameof(CraftingStation.Start))]
		private static void CraftingStation_Start(CraftingStation __instance)
		{
			__instance.m_discoverRange = Configs.StationDiscoveryRadius.Value;
		}

		[HarmonyPrefix]
		[HarmonyPatch(typeof(CraftingStation), nameof(CraftingStation.UpdateKnownStationsInRange))]
		private static void CraftingStation_UpdateKnownStationsInRange(ref bool __runOriginal)
		{
			// With a radius of 0 or less the range scan is skipped entirely, so the Interact
			// postfix becomes the only way a station is learned here.
			if (Configs.StationDiscoveryRadius.Value <= 0)
				__runOriginal = false;
		}

		[HarmonyPostfix]
		[HarmonyPatch(typeof(CraftingStation), nameof(CraftingStation.Interact))]
		private static void CraftingStation_Interact(CraftingStation __instance)
		{
			// Stations without a network view are ignored, because the prefab name below comes
			// from it.
			if (!__instance.m_nview)
				return;

			// If we can't use station discovery, then fire off known_station ourselves
			if (Configs.StationDiscoveryRadius.Value <= 0 &&
				__instance.m_nview.GetPrefabName() == Jotunn.Configs.CraftingStations.Workbench)
				Player.m_localPlayer.AddKnownStation(__instance);
		}

		/// <summary>
		/// MatchEndForward stops on the Beq, and Insert places the closure just before it. The
		/// closure consumes the loaded sector and pushes its replacement. In strict mode the branch
		/// therefore compares m_currentBiomeData with BiomeSector.Empty instead of the sector from
		/// local 1. ThrowIfInvalid aborts patching if the IL pattern is not found.
		/// </summary>
		[HarmonyTranspiler]
		[HarmonyPatch(typeof(Player), nameof(Player.UpdateBiome))]
		private static IEnumerable<CodeInstruction> Player_UpdateBiome(IEnumerable<CodeInstruction> codes) =>
			new CodeMatcher(codes)

				// if (this.m_currentBiomeData != biomeSector)
				.MatchEndForward(
					new CodeMatch(OpCodes.Ldarg_0),
					new CodeMatch(OpCodes.Ldfld, AccessTools.DeclaredField(typeof(Player), nameof(Player.m_currentBiomeData))),
					new CodeMatch(OpCodes.Ldloc_1),
					new CodeMatch(OpCodes.Beq)
					)
				.ThrowIfInvalid("Unable to match IL sequence")
				.Insert(CodeInstruction.CallClosure(new System.Func<BiomeSector, BiomeSector>(biomeSector =>
					Configs.BiomeDiscoveryStrict.Value ? BiomeSector.Empty : biomeSector)))
				.InstructionEnumeration();

		[HarmonyPrefix]
		[HarmonyPatch(typeof(Player), nameof(Player.AddKnownBiome))]
		// ReSharper disable once InconsistentNaming
		private static bool Player_AddKnownBiome(Player __instance, BiomeSector biome)
		{
			// Lax mode, biomes that are already known, and the ocean all fall through to the
			// original method unchanged.
			if (!Configs.BiomeDiscoveryStrict.Value)
				return true;
			if (__instance.m_knownBiome.Contains(biome.GetName()))
				return true;
			if (Heightmap.Biome.Ocean == biome.Biome)
				return true;

			// Returning false skips the original, so the biome stays unknown and can still be
			// learned later on foot.
			if (__instance.InWater())
			{
				Logging.Info("In water, abort");
				return false;
			}

			if (__instance.IsAttachedToShip() || __instance.GetStandingOnShip())
			{
				Logging.Info("On ship, abort");
				return false;
			}
			
			// For Ashlands, the heightmap's ocean depth at the player must be at most 2. A depth
			// of 3 rejects the biome and 1.5 accepts it. With no heightmap the biome is not added.
			if (Heightmap.Biome.AshLands == biome.Biome)
			{
				var position = __instance.transform.position;
				var heightmap = Heightmap.FindHeightmap(position);
				if (!heightmap) return false;
				
				var oceanDepth = heightmap.GetOceanDepth(position);
				if (oceanDepth > 2f)
				{
					Logging.Info($"Ocean depth > {2f}: {oceanDepth}");
					return false;
				}
			}
			
			Logging.Info($"Add biome: {biome}");
			return true;
		}
	}
}
