/*
 * Stand-in for the game's input and menu managers: InputManager reads the bound Input System
 * controls (not inlined, so patches on it take effect), CursorManager frees the cursor, and the
 * chat, menu and HUD managers hold what the plug-in reads.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

public enum InputKey { Interact, Grab }

public class InputManager : MonoBehaviour
{
    public static InputManager instance;
    readonly Dictionary<InputKey, string> bindings = new Dictionary<InputKey, string>
    {
        [InputKey.Interact] = "<Keyboard>/e",
        [InputKey.Grab] = "<Mouse>/leftButton",
    };
    /// <summary>Seconds left during which the game ignores movement / aiming input.</summary>
    public float disableMovementTimer, disableAimingTimer;

    void Awake() => instance = this;

    void Update()
    {
        disableMovementTimer -= Time.deltaTime;
        disableAimingTimer -= Time.deltaTime;
    }

    public string GetKeyString(InputKey key) => bindings[key];

    ButtonControl Control(InputKey key) => InputSystem.FindControl(GetKeyString(key)) as ButtonControl;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool KeyDown(InputKey key) => Control(key)?.wasPressedThisFrame == true;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool KeyHold(InputKey key) => Control(key)?.isPressed == true;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool KeyUp(InputKey key) => Control(key)?.wasReleasedThisFrame == true;
}

public class CursorManager : MonoBehaviour
{
    public static CursorManager instance;
    /// <summary>Seconds left with the cursor free.</summary>
    public float unlockTimer;

    void Awake() => instance = this;
    void Update() => unlockTimer -= Time.deltaTime;
    public void Unlock(float time) => unlockTimer = time;
}

public class ChatManager : MonoBehaviour
{
    public static ChatManager instance;
    public bool chatActive;
    void Awake() => instance = this;
}

public class MenuPage : MonoBehaviour { }

public class MenuManager : MonoBehaviour
{
    public static MenuManager instance;
    public MenuPage currentMenuPage;
    void Awake() => instance = this;
}

public class EnergyUI : MonoBehaviour
{
    public static EnergyUI instance;
    /// <summary>The HUD text, in the game's font.</summary>
    public TextMeshProUGUI Text;

    void Awake()
    {
        instance = this;
        Text = gameObject.AddComponent<TextMeshProUGUI>();
        Text.font = new TMP_FontAsset { name = "Game HUD SDF" };
    }
}

public class HealthUI : MonoBehaviour
{
    public static HealthUI instance;
    public TextMeshProUGUI Text;
    void Awake() => instance = this;
}
