/*
 * Patches that let an encumbered player jump when a listed buff is active, and narrow what the
 * grappling hook may attach to outside interiors. Both read their settings on every call.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine;
using Zen.Lib;
using Zen.Lib.Config;

namespace ZenPlayer.Sections
{
	[HarmonyPatch]
	internal static partial class MovementRules
	{
		/// <summary>
		/// Compared case-insensitively, and only against the first list entry.
		/// </summary>
		private const string CanAlwaysJump = "ALWAYS";

		/// <summary>
		/// Inserts ldarg_0 and the closure right after IsEncumbered. The closure receives that
		/// result plus the character and pushes a bool that replaces it in Jump's own encumbered
		/// check.
		/// </summary>
		[HarmonyTranspiler]
		[HarmonyPatch(typeof(Character), nameof(Character.Jump))]
		private static IEnumerable<CodeInstruction> Character_Jump(IEnumerable<CodeInstruction> codes) =>
			new CodeMatcher(codes)
				.MatchEndForward(new CodeMatch(OpCodes.Callvirt, AccessTools.Method(typeof(Character), nameof(Character.IsEncumbered))))
				.ThrowIfInvalid("Unable to match IL sequence")
				.Advance(1)
				.Insert( 
					new CodeInstruction(OpCodes.Ldarg_0),
					CodeInstruction.CallClosure(new System.Func<bool, Character, bool>((isEncumbered, character) =>
					{
						// Characters other than the local player keep the original result. An
						// empty list keeps jumping blocked. Otherwise jumping is blocked only if
						// none of the named effects is active: with {"SlowFall"}, an encumbered
						// player under SlowFall gets false and may jump.
						if (!isEncumbered) return false;
						if (!Player.m_localPlayer.Is(character)) return true;

						var buffList = Configs.EncumberedJumpBuffs.Value;
						if (buffList.Count == 0) return true;

						if (buffList[0].ToUpperInvariant() == CanAlwaysJump) return false;

						var seMan = character.GetSEMan();
						if (seMan is null) return true;

						return buffList.All(buff => !seMan.HaveStatusEffect(buff.GetStableHashCode()));
					}))
				)
				.InstructionEnumeration();
		
		[HarmonyPostfix]
		[HarmonyPatch(typeof(GrapplingPoint), nameof(GrapplingPoint.CanAttach))]
		private static void GrapplingPoint_CanAttach(GrapplingPoint __instance, GameObject obj, ref bool __result)
		{
			if (!Configs.RestrictGrapplingHook.Value) return;

			// A target already refused by the original check is never re-allowed.
			if (!__result) return;

			// If we're in a cave, he can do whatever he wants
			if (Player.m_localPlayer && Player.m_localPlayer.InInterior()) return;

			// Build pieces are rejected first, so a piece that also carries a Destructible still
			// fails.
			if (obj.GetComponentInParent<Piece>()) // build piece
			{
				__result = false;
				return;
			}

			// Any other target must have a Heightmap, Destructible or StaticPhysics component on
			// itself or a parent.
			__result =
				obj.GetComponentInParent<Heightmap>() ||
				obj.GetComponentInParent<Destructible>() ||
				obj.GetComponentInParent<StaticPhysics>();
		}
	}
}
