/*
 * Applies the riding settings to saddles, the camera and encumbrance checks, keyed on whether the
 * local player is encumbered. UseStamina scales each drain and collects overdrawn stamina, then
 * turns it into self-damage on the mount once the total exceeds half a percent of max health. The
 * UpdateRiding transpiler keeps riding possible on empty stamina while exhaustion damage is on.
 * The UpdateRiding postfix adds walking drain when encumbered. UpdateStamina scales the regen
 * fields temporarily and restores them afterwards.
 */
using System.Collections.Generic;
using HarmonyLib;
using JetBrains.Annotations;
using UnityEngine;
using Zen.Lib;

namespace ZenPlayer.Sections
{
	[HarmonyPatch]
	internal static partial class RidingRules
	{
		/// <summary>
		/// Overdrawn stamina summed across UseStamina calls. One static value is shared by every
		/// saddle and is reset only after damage is dealt.
		/// </summary>
		private static float _exhaustionDamageAccumulator;

		/// <summary>
		/// False when there is no local player.
		/// </summary>
		private static bool IsEncumbered => Player.m_localPlayer && Player.m_localPlayer.IsEncumbered();

		[HarmonyPrefix]
		[HarmonyPatch(typeof(Sadle), nameof(Sadle.Interact))]
		private static void Saddle_Interact(Sadle __instance, bool alt, ref bool __result, ref bool __runOriginal)
		{
			// Alternate interaction always proceeds. Only the plain interaction is cancelled, and
			// reports false, for an encumbered player when encumbered riding is off.
			if ((Configs.EncumberedCanRide.Value || !IsEncumbered) || alt) return;
			__result = false;
			__runOriginal = false;
		}

		[HarmonyPrefix]
		[HarmonyPatch(typeof(Sadle), nameof(Sadle.ApplyControlls))]
		private static void Saddle_ApplyControls(Sadle __instance, ref bool run)
		{
			if (!Configs.EncumberedCanRun.Value && IsEncumbered)
				run = false;
		}

		[HarmonyPrefix]
		[HarmonyPatch(typeof(GameCamera), nameof(GameCamera.ApplyCameraTilt))]
		private static void GameCamera_ApplyCameraTilt(ref bool __runOriginal)
		{
			// When not riding, the original always runs.
			if (Player.m_localPlayer.IsRiding())
				__runOriginal = !Configs.CameraStable.Value;
		}

		[HarmonyPrefix]
		[HarmonyPatch(typeof(Sadle), nameof(Sadle.UseStamina))]
		private static void Saddle_UseStamina(Sadle __instance, ref float v)
		{
			// Only the owner of the mount's network view scales drain and accrues damage.
			if (!__instance.m_nview.IsValid() || !__instance.m_nview.IsOwner()) return;

			v *= IsEncumbered ? Configs.StaminaDrainEncumbered.Value : Configs.StaminaDrain.Value;

			if (Configs.ExhaustionDamage.Value == 0) return;

			// When this draw exceeds the remaining stamina, the whole scaled amount is added, not
			// just the shortfall.
			if (__instance.GetStamina() - v < 0) // if we're exceeding the remaining stamina
				_exhaustionDamageAccumulator += v;

			// With 1000 max health, damage waits until the accumulator exceeds 5.
			if (_exhaustionDamageAccumulator <= __instance.m_character.GetMaxHealth() / 200.0f) return;

			// Damage is floor(skill ratio × setting × accumulator). For example, ratio 1, setting
			// 5 and accumulator 6 give 30; a fully skilled rider with ratio 0.5 gives 15.
			var damageFactor = __instance.GetRiderSkillRatio() * Configs.ExhaustionDamage.Value;
			var hitData = new HitData {
				m_damage = { m_damage = Mathf.Floor(damageFactor * _exhaustionDamageAccumulator) },
				m_point = __instance.m_character.GetCenterPoint(),
				m_hitType = HitData.HitType.Self
			};

			__instance.m_character.Damage(hitData);

			// The reset makes damage arrive in discrete chunks instead of every frame.
			_exhaustionDamageAccumulator = 0f;
		}

		[HarmonyPostfix]
		[HarmonyPatch(typeof(Character), nameof(Character.IsEncumbered))]
		private static void Character_IsEncumbered(Character __instance, ref bool __result)
		{
			if (!Configs.EncumberedSpeedReduction.Value) return;

			// Any missing link in the chain yields null, which leaves the original result
			// untouched.
			var saddle = __instance.m_baseAI?.m_tamable?.m_saddle;
			if (saddle && saddle.IsLocalUser())
				__result = IsEncumbered;
		}

		[HarmonyPostfix]
		[HarmonyPatch(typeof(Sadle), nameof(Sadle.UpdateRiding))]
		private static void Saddle_UpdateRiding(Sadle __instance, float dt, bool __result)
		{
			// Only acts when UpdateRiding itself reported true.
			if (!__result) return;

			if (__instance.m_speed != Sadle.Speed.Walk ||
				!Configs.EncumberedWalkUseStamina.Value || !IsEncumbered) return;

			var riderSkillRatio = __instance.GetRiderSkillRatio();
			// Uses the run drain rate even at walking speed, scaled by skill and frame time. The
			// call goes through the UseStamina prefix, so the drain multiplier and exhaustion
			// accumulation also apply.
			__instance.UseStamina(__instance.m_runStaminaDrain * riderSkillRatio * dt);
		}

		[HarmonyTranspiler]
		[HarmonyPatch(typeof(Sadle), nameof(Sadle.UpdateRiding))]
		private static IEnumerable<CodeInstruction> Saddle_UpdateRiding_Transpile(IEnumerable<CodeInstruction> instructions)
		{
			// Every HaveStamina call in UpdateRiding is redirected; the static replacement takes
			// the saddle where the instance call had its receiver.
			var sadleHaveStamina = AccessTools.Method(typeof(Sadle), "HaveStamina");
			var haveStaminaIntercept = AccessTools.Method(typeof(RidingRules), "HaveStaminaIntercept");

			return Transpilers.MethodReplacer(instructions, sadleHaveStamina, haveStaminaIntercept);
		}

		/// <summary>
		/// Replacement method for the contents of the original section used to check for stamina
		/// to avoid the early exit method on the prefix.  Instead of deep copying the entire section
		/// just to change the outcome of one check, we do this instead.
		/// </summary>
		private static bool HaveStaminaIntercept(Sadle saddle, float amount) =>
			Configs.ExhaustionDamage.Value > 0 || saddle.HaveStamina(amount);

		/// <summary>
		/// Lerp clamps the skill to 0..1 and maps it to 1..0.5, so a skill of 0.5 gives 0.75.
		/// </summary>
		private static float GetRiderSkillRatio(this Sadle saddle) => Mathf.Lerp(1f, 0.5f, saddle.GetRiderSkill());

		[HarmonyPatch(typeof(Sadle), nameof(Sadle.UpdateStamina))]
		private static class SaddleUpdateStamina
		{
			[UsedImplicitly]
			private static void Prefix(Sadle __instance, ref StaminaRegenState __state)
			{
				__state.Regen = __instance.m_staminaRegen;
				__state.RegenHungry = __instance.m_staminaRegenHungry;

				__instance.m_staminaRegen *= IsEncumbered ? Configs.StaminaRegenEncumbered.Value : Configs.StaminaRegen.Value;
				__instance.m_staminaRegenHungry *= IsEncumbered ? Configs.StaminaRegenEncumbered.Value : Configs.StaminaRegen.Value;
			}

			[UsedImplicitly]
			private static void Postfix(Sadle __instance, ref StaminaRegenState __state)
			{
				__instance.m_staminaRegen = __state.Regen;
				__instance.m_staminaRegenHungry = __state.RegenHungry;
			}

			/// <summary>
			/// Carries the unscaled regen values from Prefix to Postfix of the same call.
			/// </summary>
			private struct StaminaRegenState
			{
				public float Regen;
				public float RegenHungry;
			}
		}
	}
}
