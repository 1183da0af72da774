/*
 * Declares the riding settings as static field initializers in the Riding section. They cover
 * camera tilt, whether encumbered riders may mount or sprint, extra walking stamina use,
 * exhaustion damage, and stamina drain and regen multipliers split by encumbrance. Every float
 * setting is clamped to 0..20. RidingRules reads each value live, picking the encumbered variant
 * while the local player is encumbered.
 */
using BepInEx.Configuration;
using Zen.Lib;
using Zen.Lib.Config;

namespace ZenPlayer.Sections
{
	internal static partial class RidingRules
	{
		public static class Configs
		{
			private const string SECTION_RIDING = "Riding";

			/// <summary>
			/// Applies only while the local player is riding; the ApplyCameraTilt prefix skips tilt
			/// when this is on.
			/// </summary>
			public static readonly ConfigEntry<bool> CameraStable = Config.Define(false, SECTION_RIDING, "Camera Stable", true,
				"No camera bobble when riding mounts. (Vanilla: false)" +
					"\r\nGame Settings/Accessability/ImmersiveCamera will disable this for ships and mounts. " +
					"\r\nThis option is for mounts only so you can have the option to keep it on for ships but off for mounts. ");

			public static readonly ConfigEntry<bool> EncumberedCanRide = Config.Define(true, SECTION_RIDING,
				"Encumbered - Can Ride", true, "Are players are allowed to ride a mount while encumbered? (Vanilla: true)");

			public static readonly ConfigEntry<bool> EncumberedCanRun = Config.Define(true, SECTION_RIDING,
				"Encumbered - Can Sprint", false, "Can mounts can sprint while encumbered? (Vanilla: true)");

			public static readonly ConfigEntry<bool> EncumberedWalkUseStamina = Config.Define(true, SECTION_RIDING,
				"Encumbered - Use Stamina", true, "Mounts will consume stamina when walking while encumbered. (Vanilla: false)");

			/// <summary>
			/// Used in Saddle_UseStamina as a factor on overdrawn stamina, scaled by rider skill.
			/// At 0 no damage is dealt, and the UpdateRiding stamina check behaves as in the
			/// original.
			/// </summary>
			public static readonly ConfigEntry<float> ExhaustionDamage = Config.Define(true, SECTION_RIDING,
				"Exhaustion Damage", 5f, Config.AcceptRange(0f, 20f),
				"Mounts take damage when they run out of stamina. (Vanilla: 0)" +
					"\r\nThis is a function of the stamina drain, not a raw value." +
					"\r\nImproved riding skill will reduce the damage." +
					"\r\nThis is similar to running out of stamina while swimming. Careful they can die of exhaustion.");

			/// <summary>
			/// Makes a mount ridden by the local player report the rider's encumbered state.
			/// </summary>
			public static readonly ConfigEntry<bool> EncumberedSpeedReduction = Config.Define(true, SECTION_RIDING,
				"Encumbered - Speed Reduction", false, "Movement speed reduced when riding while encumbered. (Vanilla: false)" +
					"\r\nIf enabled then mounts will move slower while encumbered.");

			/// <summary>
			/// Multiplies every UseStamina amount while unencumbered. The encumbered value replaces
			/// this one rather than stacking on it.
			/// </summary>
			public static readonly ConfigEntry<float> StaminaDrain = Config.Define(true, SECTION_RIDING,
				"Stamina Drain", 1f, Config.AcceptRange(0f, 20f),
				"Stamina drain rate of mounts. (Vanilla: 1)" +
					"\r\nImproved riding skill will reduce the drain." +
					"\r\nThis is a multiplier of the vanilla value. 1x is vanilla, 10 is 10x vanilla, etc.");

			/// <summary>
			/// For example, at the default 2 a drain of 3 becomes 6.
			/// </summary>
			public static readonly ConfigEntry<float> StaminaDrainEncumbered = Config.Define(true, SECTION_RIDING,
				"Stamina Drain - Encumbered", 2f, Config.AcceptRange(0f, 20f),
				"Stamina drain rate of mounts when encumbered. (Vanilla: 1)" +
					"\r\nImproved riding skill will reduce the drain." +
					"\r\nThis is a multiplier of the vanilla value. 1x is vanilla, 10 is 10x vanilla, etc.");

			/// <summary>
			/// Multiplies both regen fields for the duration of a single UpdateStamina call only.
			/// </summary>
			public static readonly ConfigEntry<float> StaminaRegen = Config.Define(true, SECTION_RIDING,
				"Stamina Regen", 1f, Config.AcceptRange(0f, 20f), "Stamina regen rate of mounts as a percent of vanilla. (Vanilla: 1)");

			/// <summary>
			/// The default of 0 means an encumbered rider's mount regains no stamina.
			/// </summary>
			public static readonly ConfigEntry<float> StaminaRegenEncumbered = Config.Define(true, SECTION_RIDING,
				"Stamina Regen - Encumbered", 0f, Config.AcceptRange(0f, 20f),
				"Stamina regen rate of mounts when encumbered as a percent of vanilla. (Vanilla: 1)");
		}
	}
}
