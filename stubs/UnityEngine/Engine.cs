/*
 * Stand-in for the engine's player loop, for the host program: RunFrame calls Update on every
 * active behaviour, then runs the pending Destroys, then rolls the input over; LoadScene destroys
 * every object not kept by DontDestroyOnLoad. Also holds Time and Application.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<Object> Pending = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Runs one frame of the given length in seconds.</summary>
        public static void RunFrame(float seconds)
        {
            Time.deltaTime = Time.unscaledDeltaTime = seconds;
            Time.unscaledTime += seconds;
            foreach (var c in GameObject.All.ToList().Where(g => g && g.activeInHierarchy).SelectMany(g => g.Components.ToList()))
                if (c is Behaviour b && b && b.enabled && b.gameObject.activeInHierarchy) Send(b, "Update");
            foreach (var o in Pending.ToList()) Kill(o);
            Pending.Clear();
            InputSystem.InputSystem.RollOver();
        }

        /// <summary>Loads a new scene: only the objects kept by DontDestroyOnLoad (and their children) stay.</summary>
        public static void LoadScene()
        {
            foreach (var g in GameObject.All.ToList())
                if (g && g.transform.parent == null && !g.kept) Kill(g);
        }

        /// <summary>Destroys every object, kept ones too, and lets go of every key: a fresh start.</summary>
        public static void Reset()
        {
            Pending.Clear();
            foreach (var g in GameObject.All.ToList()) if (g.transform.parent == null) Kill(g);
            foreach (var c in InputSystem.Keyboard.current.controls.Values) ((InputSystem.Controls.ButtonControl)c).isPressed = false;
            InputSystem.Mouse.current.leftButton.isPressed = false;
            InputSystem.InputSystem.RollOver();
        }

        internal static void Send(Component c, string message)
        {
            var key = (c.GetType(), message);
            if (!messages.TryGetValue(key, out var m))
            {
                for (var t = c.GetType(); t != null && m == null; t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[key] = m;
            }
            m?.Invoke(c, null);
        }

        internal static void Kill(Object o)
        {
            if (!o) return;
            if (o is GameObject g)
            {
                for (int i = g.transform.childCount - 1; i >= 0; i--) Kill(g.transform.GetChild(i).gameObject);
                foreach (var c in g.Components.ToList()) Kill(c);
                g.transform.SetParent(null, false);
                g.transform.destroyed = true;
                GameObject.All.Remove(g);
            }
            else if (o is Component c)
            {
                Send(c, "OnDestroy");
                c.gameObject.Components.Remove(c);
            }
            o.destroyed = true;
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
    }

    public enum SystemLanguage { English = 10, French = 14 }

    public static class Application
    {
        /// <summary>French when the machine's locale is French, else English.</summary>
        public static SystemLanguage systemLanguage =>
            CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "fr" ? SystemLanguage.French : SystemLanguage.English;
    }
}
