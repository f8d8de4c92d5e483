// Part of the stand-in for Unity's engine: GameObject (components, active state, tag and layer,
// AddComponent with [RequireComponent], SendMessage, Find by name or path).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfField = true;
        internal bool inWorld;       // false for prefabs loaded by Resources: never awoken or updated
        internal bool pending;       // built by a scene builder or Instantiate, not yet activated
        internal bool dying;         // being destroyed: counts as inactive
        internal string scene;
        readonly Transform transformField;

        public GameObject(string name)
        {
            this.name = name;
            transformField = new Transform();
            transformField.go = this;
            this.components.Add(transformField);
            Engine.Register(this);
        }

        public Transform transform => transformField;
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is accepted here, unlike Unity, which gives an error when you set a tag that
        /// is not defined in the Tag Manager. CompareTag here is a plain string comparison, while
        /// Unity logs an error for an undefined tag.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is stored here, unlike Unity, which rejects a layer outside 0 to 31 with an
        /// error.
        /// </summary>
        public int layer { get; set; }
        public bool CompareTag(string tag) => this.tag == tag;

        public bool activeSelf => activeSelfField;

        public bool activeInHierarchy => inWorld && !dying && activeSelfField &&
            (transformField.parentT == null || transformField.parentT.go.activeInHierarchy);

        // Active by its own flag and its parents' flags (what the "...InChildren" searches use, also on prefabs).
        internal bool ActiveChain => activeSelfField && !dying &&
            (transformField.parentT == null || transformField.parentT.go.ActiveChain);

        public void SetActive(bool value)
        {
            if (activeSelfField == value) return;
            activeSelfField = value;
            Engine.RefreshTree(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
                throw new ArgumentException("AddComponent: " + componentType + " is not a component type that can be added");
            if (componentType == typeof(Transform)) return transform;
            foreach (RequireComponent r in componentType.GetCustomAttributes<RequireComponent>(true))
                foreach (Type t in r.types)
                    if (t != null && !t.IsAbstract && GetComponent(t) == null) AddComponent(t);
            var c = (Component)Activator.CreateInstance(componentType, true);
            Attach(c);
            return c;
        }

        internal void Attach(Component c)
        {
            c.go = this;
            components.Add(c);
            if (inWorld && c is MonoBehaviour mb) Engine.behaviours.Add(mb);
            Engine.RefreshObject(this);
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components) if (c is T t) return t;
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (T t in InChildren<T>(includeInactive)) return t;
            return default;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => InChildren<T>(includeInactive).ToArray();

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parentT)
                if (t.go.ActiveChain)
                    foreach (Component c in t.go.components) if (c is T found) return found;
            return default;
        }

        // Depth first, this object first; inactive objects are skipped unless asked for.
        IEnumerable<T> InChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !ActiveChain) yield break;
            foreach (Component c in components.ToArray()) if (c is T t) yield return t;
            foreach (Transform child in transform.children.ToArray())
                foreach (T t in child.go.InChildren<T>(includeInactive)) yield return t;
        }

        public void SendMessage(string methodName) => Engine.SendMessageTo(this, methodName, null, false);
        public void SendMessage(string methodName, object value) => Engine.SendMessageTo(this, methodName, value, true);

        // The first active object with that name, or (with '/') with that path of parents ("/a/b" from a root).
        public static GameObject Find(string name)
        {
            if (name == null) return null;
            bool anchored = name.StartsWith("/");
            string[] parts = name.Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return null;
            foreach (GameObject go in Engine.objects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy || go.name != parts[parts.Length - 1]) continue;
                Transform t = go.transform.parentT;
                int i = parts.Length - 2;
                for (; i >= 0 && t != null && t.go.name == parts[i]; i--) t = t.parentT;
                if (i < 0 && (!anchored || t == null)) return go;
            }
            return null;
        }
    }
}
