// Stand-in for the game itself: Game, the player profile, the environment clock and global keys.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Runtime.CompilerServices;

public class Game : MonoBehaviour
{
    public static Game instance;
    public static float m_skillReductionRate = 1f;
    public static float m_enemyDamageRate = 1f;

    public PlayerProfile m_playerProfile;
    public GameObject m_playerPrefab;

    public void Awake()
    {
        instance = this;
        m_playerProfile = new PlayerProfile();
        m_playerPrefab = ZNetScene.instance.GetPrefab("Player");
    }

    /// <summary>The world is loaded: the game begins here.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start()
    {
        m_playerProfile.m_playerName = "Player";
    }

    /// <summary>The game ends here.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Shutdown()
    {
        if (Player.m_localPlayer)
        {
            Destroy(Player.m_localPlayer.gameObject);
        }
    }

    /// <summary>
    /// Makes the local player from the player prefab; the profile carries what the last life had.
    /// A player left from the last life is saved into the profile and removed first.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public Player SpawnPlayer(Vector3 spawnPoint)
    {
        if (Player.m_localPlayer)
        {
            m_playerProfile.SavePlayerData(Player.m_localPlayer);
            Destroy(Player.m_localPlayer.gameObject);
        }

        var player = Instantiate(m_playerPrefab, spawnPoint, Quaternion.identity).GetComponent<Player>();
        Player.m_localPlayer = player;
        player.m_name = m_playerProfile.m_playerName;
        m_playerProfile.LoadPlayerData(player);
        player.OnSpawned();
        return player;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool EverybodyIsTryingToSleep()
    {
        var zdos = ZNet.instance.GetAllCharacterZDOS();
        return zdos.Count > 0 && zdos.All(zdo => zdo.GetBool(ZDOVars.s_inBed));
    }

    /// <summary>Server side, each update: the night is slept away once everybody is in bed.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateSleeping()
    {
        if (!ZNet.instance.IsServer())
        {
            return;
        }

        if (EnvMan.instance.CalculateCanSleep() && EverybodyIsTryingToSleep())
        {
            EnvMan.instance.SkipToMorning();
        }
    }
}

/// <summary>What one life hands on to the next.</summary>
public class PlayerProfile
{
    public string m_playerName = "";
    public bool m_firstSpawn = true;
    public List<ItemDrop.ItemData> m_inventory = new();
    public List<Player.Food> m_foods = new();
    public HashSet<string> m_knownBiome = new();
    public HashSet<string> m_knownStations = new();
    public Dictionary<Skills.SkillType, Skills.Skill> m_skills = new();
    public float m_timeSinceDeath = 999999f;

    public void SavePlayerData(Player player)
    {
        m_firstSpawn = false;
        m_inventory = player.GetInventory().m_inventory.ToList();
        m_foods = player.m_foods.ToList();
        m_knownBiome = new HashSet<string>(player.m_knownBiome);
        m_knownStations = new HashSet<string>(player.m_knownStations);
        m_skills = player.GetSkills().Save();
        m_timeSinceDeath = player.m_timeSinceDeath;
    }

    public void LoadPlayerData(Player player)
    {
        player.GetInventory().m_inventory.AddRange(m_inventory);
        player.m_foods.AddRange(m_foods);
        player.m_knownBiome.UnionWith(m_knownBiome);
        player.m_knownStations.UnionWith(m_knownStations);
        player.m_timeSinceDeath = m_timeSinceDeath;
        player.GetSkills().Load(m_skills);
    }
}

/// <summary>The time of day, from the network clock.</summary>
public class EnvMan
{
    public static EnvMan instance;
    public long m_dayLengthSec = 1800;

    public float GetDayFraction() => (float)(ZNet.instance.GetTimeSeconds() % m_dayLengthSec / m_dayLengthSec);
    public int GetDay() => (int)(ZNet.instance.GetTimeSeconds() / m_dayLengthSec);

    /// <summary>Beds can be used in the evening and at night.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CalculateCanSleep()
    {
        var fraction = GetDayFraction();
        return fraction >= 0.7f || fraction < 0.25f;
    }

    public void SkipToMorning()
    {
        var fraction = GetDayFraction();
        var day = GetDay() + (fraction >= 0.25f ? 1 : 0);
        ZNet.instance.m_netTime = (day + 0.25) * m_dayLengthSec;
    }
}

public enum GlobalKeys
{
    SkillReductionRate
}

public class ZoneSystem
{
    public static ZoneSystem instance;
    public Dictionary<GlobalKeys, float> m_globalKeysValues = new();

    public void SetGlobalKey(GlobalKeys key, float value)
    {
        m_globalKeysValues[key] = value;
        if (key == GlobalKeys.SkillReductionRate)
        {
            Game.m_skillReductionRate = value;
        }
    }

    public bool GetGlobalKey(GlobalKeys key, out float value) => m_globalKeysValues.TryGetValue(key, out value);
}
