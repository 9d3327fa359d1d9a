// Stand-in for Unity's UnityEngine.GameObject (engine, not rebuilt): components, activation with
// OnEnable/OnDisable propagation, tag, layer, Find, messages.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        internal bool m_assetRoot;   // a prefab held as an asset: it and its hierarchy get no messages
        internal bool m_deferred;    // built during a scene load; awakened when the builder has finished
        internal bool m_dontDestroy;
        internal int m_scene;
        string m_tag = "Untagged";

        /// <summary>
        /// Any int is stored here. Unity accepts only layers 0 to 31 and reports an error for any
        /// other value.
        /// </summary>
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, null) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            m_deferred = Engine.building;
            m_scene = SceneManager.s_active.handle;
            var t = new Transform();
            t.m_go = this;
            m_components.Add(t);
            Engine.Register(this);
            if (components != null) foreach (var c in components) AddComponent(c);
        }

        public Transform transform => (Transform)m_components[0];
        public GameObject gameObject => this;
        public Scene scene => SceneManager.SceneOf(m_scene);

        /// <summary>
        /// Any string is accepted as a tag here, and null becomes "Untagged". Unity throws when a
        /// tag is not defined in the tag manager. CompareTag also logs an error there for an
        /// undefined tag, whereas here it is a plain string comparison.
        /// </summary>
        public string tag { get => m_tag; set => m_tag = value ?? "Untagged"; }
        public bool CompareTag(string t) => m_tag == t;

        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy
        {
            get
            {
                for (var t = transform; t != null; t = t.m_parent) if (!t.m_go.m_activeSelf) return false;
                return !m_destroyed;
            }
        }

        internal bool IsAsset => transform.root.m_go.m_assetRoot;
        // true when the object's components receive messages
        internal bool IsLive => !m_destroyed && !m_deferred && activeInHierarchy && !IsAsset;

        public void SetActive(bool value)
        {
            if (m_activeSelf == value || m_destroyed) return;
            bool was = IsLive;
            m_activeSelf = value;
            Engine.LiveChanged(this, was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return transform;
            if (type == typeof(RectTransform)) return transform is RectTransform r ? r : Transform.MakeRect(this);
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && GetComponent(req) == null) AddComponent(req);
            if (type.IsDefined(typeof(DisallowMultipleComponent), true) && GetComponent(type) != null)
            {
                Debug.LogWarning($"Can't add component '{type.Name}' to {name} because it does not allow multiple instances");
                return null;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_go = this;
            Serialized.FillDefaults(c);
            m_components.Add(c);
            Engine.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (var c in m_components) if (type.IsInstanceOfType(c) && !c.m_destroyed) return c;
            return null;
        }
        public Component GetComponent(string type)
        {
            foreach (var c in m_components) if (c.GetType().Name == type && !c.m_destroyed) return c;
            return null;
        }

        public T[] GetComponents<T>() => Cast<T>(Collect(typeof(T), 0, true));
        public Component[] GetComponents(Type type) => Collect(type, 0, true).ToArray();
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            var l = Collect(type, 1, includeInactive, true);
            return l.Count > 0 ? l[0] : null;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Cast<T>(Collect(typeof(T), 1, includeInactive));
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => Collect(type, 1, includeInactive).ToArray();
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => (T)(object)GetComponentInParent(typeof(T), includeInactive);
        public Component GetComponentInParent(Type type) => GetComponentInParent(type, false);
        public Component GetComponentInParent(Type type, bool includeInactive)
        {
            var l = Collect(type, 2, includeInactive, true);
            return l.Count > 0 ? l[0] : null;
        }

        static T[] Cast<T>(List<Component> l)
        {
            var a = new T[l.Count];
            for (int i = 0; i < a.Length; i++) a[i] = (T)(object)l[i];
            return a;
        }

        // mode 0: this object only; 1: this and its children, depth first; 2: this and its parents
        List<Component> Collect(Type type, int mode, bool includeInactive, bool firstOnly = false)
        {
            var result = new List<Component>();
            void Visit(GameObject go)
            {
                if (firstOnly && result.Count > 0) return;
                // GetComponentInChildren searches the object it is called on even when that is inactive
                if (mode != 0 && !includeInactive && !go.activeInHierarchy && !(mode == 1 && firstOnly && go == this)) return;
                foreach (var c in go.m_components)
                    if (!c.m_destroyed && type.IsInstanceOfType(c)) { result.Add(c); if (firstOnly) return; }
                if (mode == 1) foreach (var ch in go.transform.m_children.ToArray()) Visit(ch.m_go);
                else if (mode == 2 && go.transform.m_parent != null) Visit(go.transform.m_parent.m_go);
            }
            Visit(this);
            return result;
        }

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Engine.SendMessage(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {methodName} has no receiver!");
        }

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            string[] parts = name.Trim('/').Split('/');
            foreach (var go in Engine.Objects())
            {
                if (!go.activeInHierarchy || go.IsAsset || go.name != parts[^1]) continue;
                var t = go.transform;
                bool ok = true;
                for (int i = parts.Length - 2; i >= 0 && ok; i--)
                {
                    t = t.m_parent;
                    ok = t != null && t.name == parts[i];
                }
                if (ok && (name[0] != '/' || t.m_parent == null)) return go;
            }
            return null;
        }
    }
}
