/*
 * Stand-in for the game's player and stat managers: StatsManager holds one dictionary per
 * upgrade (player id to count), PunManager runs the game's upgrade command, GameDirector lists
 * the players and the camera, and PlayerAvatar is one player in the run.
 */
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public class StatsManager : MonoBehaviour
{
    public static StatsManager instance;
    public Dictionary<string, Dictionary<string, int>> dictionaryOfDictionaries = new Dictionary<string, Dictionary<string, int>>();
    /// <summary>Every player's name by id, kept in the save after they leave.</summary>
    public Dictionary<string, string> playerNames = new Dictionary<string, string>();
    public string saveFileCurrent = "save1";

    void Awake()
    {
        instance = this;
        foreach (var u in new[] { "Health", "Stamina", "Speed", "Strength", "Range", "Throw", "ExtraJump", "Launch", "TumbleWings", "TumbleClimb", "CrouchRest", "MapPlayerCount", "DeathHeadBattery" })
            dictionaryOfDictionaries["playerUpgrade" + u] = new Dictionary<string, int>();
    }
}

public class PunManager : MonoBehaviour
{
    public static PunManager instance;
    public PhotonView photonView;

    void Awake()
    {
        instance = this;
        photonView = gameObject.AddComponent<PhotonView>();
    }

    /// <summary>The game's upgrade command: adds delta to that player's playerUpgrade&lt;stat&gt;.</summary>
    public void TesterUpgradeCommandRPC(string steamID, string upgradeName, int upgradeNum)
    {
        var stats = StatsManager.instance.dictionaryOfDictionaries;
        if (!stats.TryGetValue("playerUpgrade" + upgradeName, out var d)) stats["playerUpgrade" + upgradeName] = d = new Dictionary<string, int>();
        d[steamID] = d.GetValueOrDefault(steamID) + upgradeNum;
    }

    public void UpdateStat(string dictionaryName, string key, int value) =>
        StatsManager.instance.dictionaryOfDictionaries[dictionaryName][key] = value;
}

public class GameDirector : MonoBehaviour
{
    public static GameDirector instance;
    public Camera MainCamera;
    public List<PlayerAvatar> PlayerList = new List<PlayerAvatar>();

    void Awake() => instance = this;
}

public class PlayerAvatar : MonoBehaviour
{
    /// <summary>The local player.</summary>
    public static PlayerAvatar instance;
    public string steamID;
    public string playerName;
    public bool isDisabled;
}
