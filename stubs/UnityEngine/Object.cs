/*
 * Stand-in for the engine's object model: Object, GameObject, Component, Behaviour, MonoBehaviour
 * and ScriptableObject. Objects live in one scene list; a destroyed object reads as false.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }
    public enum PrimitiveType { Cube = 3 }

    public class Object
    {
        public string name;
        public HideFlags hideFlags;
        internal bool destroyed;

        public static implicit operator bool(Object o) => o is not null && !o.destroyed;

        /// <summary>Destroys at the end of the frame, as the engine does.</summary>
        public static void Destroy(Object o) { if (o) Engine.Pending.Add(o); }

        public static void DestroyImmediate(Object o) => Engine.Kill(o);

        public static void DontDestroyOnLoad(Object o)
        {
            var go = o as GameObject ?? (o as Component)?.gameObject;
            if (go) go.kept = true;
        }

        /// <summary>The live components of this type whose objects are active.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.All.Where(g => g && g.activeInHierarchy).SelectMany(g => g.Components.OfType<T>()).Where(c => c).ToArray();
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal readonly List<Component> Components = new List<Component>();
        internal bool kept;
        Transform tr;
        public int layer;
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name) : this(name, typeof(Transform)) { }

        public GameObject(string name, Type transformType)
        {
            this.name = name;
            tr = (Transform)Activator.CreateInstance(transformType);
            tr.gameObject = this;
            All.Add(this);
        }

        public Transform transform => tr;
        public bool activeInHierarchy => activeSelf && (tr.parent == null || tr.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only the flag changes here, whereas Unity also calls OnEnable or OnDisable on the
        /// object's scripts.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component
        {
            // Anything drawn on a canvas needs a rect.
            if ((typeof(T) == typeof(Canvas) || typeof(T) == typeof(UI.Image) || typeof(TMPro.TMP_Text).IsAssignableFrom(typeof(T))) && tr is not RectTransform) ToRect();
            var c = (T)Activator.CreateInstance(typeof(T), true);
            c.gameObject = this;
            Components.Add(c);
            Engine.Send(c, "Awake");
            return c;
        }

        public T GetComponent<T>() where T : class => Components.Where(c => c).OfType<T>().FirstOrDefault()
                                                     ?? (tr is T t ? t : null);

        /// <summary>
        /// The Transform is not in Components, so asking for Transform gives an empty array here,
        /// whereas Unity's GetComponents includes the Transform.
        /// </summary>
        public T[] GetComponents<T>() where T : class => Components.Where(c => c).OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive) where T : class
        {
            if (includeInactive || activeInHierarchy)
            {
                var c = GetComponent<T>();
                if (c != null) return c;
            }
            for (int i = 0; i < tr.childCount; i++)
            {
                var c = tr.GetChild(i).gameObject.GetComponentInChildren<T>(includeInactive);
                if (c != null) return c;
            }
            return null;
        }

        /// <summary>
        /// Inactive children are searched too, unlike Unity's GetComponentsInChildren(), which
        /// skips inactive objects by default.
        /// </summary>
        public T[] GetComponentsInChildren<T>() where T : class =>
            GetComponents<T>().Concat(Enumerable.Range(0, tr.childCount).SelectMany(i => tr.GetChild(i).gameObject.GetComponentsInChildren<T>())).ToArray();

        /// <summary>
        /// Only a MeshRenderer and a BoxCollider are added, with no MeshFilter or mesh, unlike
        /// Unity's primitive.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshRenderer>();
            go.AddComponent<BoxCollider>();
            return go;
        }

        void ToRect()
        {
            var rt = new RectTransform { gameObject = this };
            rt.CopyFrom(tr);
            tr = rt;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>() where T : class => gameObject.GetComponentsInChildren<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour { }

    public class ScriptableObject : Object { }
}
