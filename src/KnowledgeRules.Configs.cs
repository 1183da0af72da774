/*
 * Declares the two settings read by the knowledge patches, both created in the static constructor.
 * The station discovery radius is clamped to 0..4 and defaults to 0. The strict biome discovery
 * switch defaults to on.
 */
using BepInEx.Configuration;
using Zen.Lib;
using Zen.Lib.Config;

namespace ZenPlayer.Sections
{
	internal static partial class KnowledgeRules
	{
		// ReSharper disable once UnusedType.Global
		public static class Configs
		{
			public static readonly ConfigEntry<float> StationDiscoveryRadius;

			public static readonly ConfigEntry<bool> BiomeDiscoveryStrict;

			static Configs()
			{
				// KnowledgeRules treats any value at or below 0 as "ranged discovery off" and
				// moves discovery to direct interaction.
				StationDiscoveryRadius = Config.Define(true, "Knowledge", "Station Discovery Radius", 0f, Config.AcceptRange(0f, 4f), 
					"How far away the player needs to be from a crafting station in order to 'discover' it." +
					"\r\nThis is very useful in multiplayer, as it prevents players from accidentally discovering recipes " +
					"\r\nby simply walking around their friend's base." +
					"\r\n[Set to 0 to disable ranged discovery and force direct interaction instead]" +
					"\r\n(Vanilla: 4)");

				// When on, KnowledgeRules blocks biome discovery while the player is in water or
				// on a ship, and also over deep Ashlands water.
				BiomeDiscoveryStrict = Config.Define(true, "Knowledge", "Biome Discovery Strict", true,
					"You must physically stand in a biome to discover it.  Not just sail past it." +
					"\r\n[This is especially important for Ashlands discovery since just entering the water is enough in Vanilla]" +
					"\r\n[Pairs well with ZenPortal since it can be configured to only allow teleport to known biomes]");
			}
		}
	}
}
