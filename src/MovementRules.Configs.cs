/*
 * Defines the movement settings. One is the list of status effects that allow jumping while
 * encumbered, defaulting to SlowFall. The other restricts the grappling hook to terrain-like
 * targets and defaults to on. The list description embeds the CanAlwaysJump keyword.
 */
using BepInEx.Configuration;
using Zen.Lib;
using Zen.Lib.Config;

namespace ZenPlayer.Sections
{
	internal static partial class MovementRules
	{
		// ReSharper disable once UnusedType.Global
		internal static class Configs
		{
			public static readonly ConfigEntry<StringList> EncumberedJumpBuffs;

			public static readonly ConfigEntry<bool> RestrictGrapplingHook;

			static Configs()
			{
				// ReSharper disable StringLiteralTypo
				
				EncumberedJumpBuffs = Config.Define(true, "Movement", "Encumbered Jump Buffs", new StringList {"SlowFall"},
					"You can jump while encumbered if any of these effects are active." +
					$"\r\n[Set to {CanAlwaysJump} to always be able to jump when encumbered]");

				RestrictGrapplingHook = Config.Define(true, "Movement", "Restricted Grappling Hook", true,
					"The grappling hook is only able to attach to terrain, not monsters or build pieces." +
					"\r\n(Vanilla: false)");

				// ReSharper restore StringLiteralTypo
			}
		}
	}
}
