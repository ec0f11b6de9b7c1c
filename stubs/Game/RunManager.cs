/*
 * Stand-in for the game's run flow, driven by the host program: it makes the managers, loads the
 * truck lobby or a level, lets players join and leave, and says whether this machine is a client.
 */
using System.Linq;
using UnityEngine;

public static class RunManager
{
    /// <summary>True while the truck lobby is loaded.</summary>
    public static bool Lobby { get; private set; }
    /// <summary>True once a second player has joined.</summary>
    public static bool Multiplayer { get; private set; }
    /// <summary>Set when this machine is a client, not the host.</summary>
    public static bool Client;
    static int ids;

    /// <summary>Makes the game's managers, kept across levels, and the player's camera.</summary>
    public static void Start()
    {
        Lobby = Multiplayer = Client = false;
        var go = new GameObject("Managers");
        Object.DontDestroyOnLoad(go);
        go.AddComponent<StatsManager>();
        go.AddComponent<PunManager>();
        go.AddComponent<GameDirector>();
        go.AddComponent<InputManager>();
        go.AddComponent<CursorManager>();
        go.AddComponent<ChatManager>();
        go.AddComponent<MenuManager>();
        go.AddComponent<EnergyUI>();
        var cam = new GameObject("Main Camera");
        Object.DontDestroyOnLoad(cam);
        GameDirector.instance.MainCamera = cam.AddComponent<Camera>();
    }

    /// <summary>Loads the truck lobby, or a level that is not the lobby.</summary>
    public static void Load(bool lobby)
    {
        Engine.LoadScene();
        Lobby = lobby;
        var level = new GameObject("Level Generator").AddComponent<LevelGenerator>();
        if (lobby) level.BuildTruck();
        else level.Generated = true;
    }

    /// <summary>A player joins the run; the first one is this machine's player.</summary>
    public static PlayerAvatar Join(string name)
    {
        var go = new GameObject(name);
        Object.DontDestroyOnLoad(go);
        var p = go.AddComponent<PlayerAvatar>();
        p.steamID = "7656119800000" + (++ids).ToString("0000");
        p.playerName = name;
        if (!PlayerAvatar.instance) PlayerAvatar.instance = p;
        GameDirector.instance.PlayerList.Add(p);
        StatsManager.instance.playerNames[p.steamID] = name;
        if (GameDirector.instance.PlayerList.Count > 1) Multiplayer = true;
        return p;
    }

    /// <summary>A player leaves the run; their counts and name stay in the save.</summary>
    public static void Leave(string name)
    {
        var p = GameDirector.instance.PlayerList.FirstOrDefault(x => x && x.playerName == name);
        if (!p) return;
        GameDirector.instance.PlayerList.Remove(p);
        Object.Destroy(p.gameObject);
    }
}
