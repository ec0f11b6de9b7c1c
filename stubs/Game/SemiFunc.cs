/*
 * Stand-in for the game's SemiFunc helpers, answering from the run's state (RunManager) and the
 * managers.
 */
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Answers the game's helper queries from RunManager's flags, InputManager and GameDirector's
/// player list, skipping destroyed players.
/// </summary>
public static class SemiFunc
{
    public static bool IsMasterClientOrSingleplayer() => !RunManager.Client;
    public static bool IsMultiplayer() => RunManager.Multiplayer;
    public static bool RunIsLobby() => RunManager.Lobby;
    public static bool InputDown(InputKey key) => InputManager.instance && InputManager.instance.KeyDown(key);
    public static void InputDisableMovement() => InputManager.instance.disableMovementTimer = 0.1f;
    public static void InputDisableAiming() => InputManager.instance.disableAimingTimer = 0.1f;
    public static PlayerAvatar PlayerAvatarLocal() => PlayerAvatar.instance;
    public static List<PlayerAvatar> PlayerGetAll() => GameDirector.instance.PlayerList.Where(p => p).ToList();
    public static string PlayerGetName(PlayerAvatar player) => player.playerName;
    public static PlayerAvatar PlayerAvatarGetFromSteamID(string steamID) => PlayerGetAll().FirstOrDefault(p => p.steamID == steamID);
}
