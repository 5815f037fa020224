// Stand-in for the Unity engine's GameObject (UnityEngine), written for this project's build; not the engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal SceneData owner;
        internal bool active = true;
        Transform t;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components)
            : this(Engine.CreationScene, name, Array.IndexOf(components, typeof(RectTransform)) >= 0 ? typeof(RectTransform) : typeof(Transform))
        {
            foreach (var type in components)
                AddComponent(type);
        }
        internal GameObject(SceneData owner, string name, Type transformType)
        {
            this.name = name;
            this.owner = owner;
            t = (Transform)Engine.CreateComponent(transformType, this);
            this.components.Add(t);
            Engine.objects.Add(this);
        }

        public Transform transform => t;
        /// <summary>
        /// Any string is accepted as a tag here, and CompareTag and FindGameObjectWithTag just
        /// compare strings; Unity rejects tags not defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is kept here; Unity only accepts layers 0 to 31.
        /// </summary>
        public int layer { get; set; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && ((object)t.parentT == null || t.parentT.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value)
                return;
            bool was = Engine.Messaging(this);
            active = value;
            bool now = Engine.Messaging(this);
            if (now && !was)
                Engine.Activate(this);
            else if (was && !now)
                Engine.Deactivate(this);
        }

        public bool CompareTag(string tag) => this.tag == tag;

        public static GameObject FindGameObjectWithTag(string tag)
            => Engine.objects.Find(o => o.tag == tag && Engine.Messaging(o));

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent: " + componentType + " is not a component type that can be added");
                return null;
            }
            foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                if (!r.m_Type0.IsAbstract && GetComponent(r.m_Type0) == null)
                    AddComponent(r.m_Type0);
            if (componentType == typeof(RectTransform) && !(t is RectTransform))
                ReplaceTransform();
            if (typeof(Transform).IsAssignableFrom(componentType))
                return t;
            var c = Engine.CreateComponent(componentType, this);
            Serializer.FillNulls(c, 0);
            components.Add(c);
            if (Engine.Messaging(this))
            {
                Engine.Awaken(c);
                if (c.EnabledSelf && Engine.Messaging(this) && !c.destroyed)
                    Engine.Enable(c);
            }
            return c;
        }

        void ReplaceTransform()
        {
            var old = t;
            t = (Transform)Engine.CreateComponent(typeof(RectTransform), this);
            t.CopyPose(old);
            components[components.IndexOf(old)] = t;
            if ((object)old.parentT != null)
            {
                t.parentT = old.parentT;
                old.parentT.children[old.parentT.children.IndexOf(old)] = t;
            }
            foreach (var child in old.children)
            {
                child.parentT = t;
                t.children.Add(child);
            }
            old.destroyed = true;
        }

        public Component GetComponent(Type type) => components.Find(type.IsInstanceOfType);

        public T GetComponent<T>()
        {
            foreach (var c in components)
                if (c is T found)
                    return found;
            return default;
        }

        public T[] GetComponents<T>()
        {
            var found = new List<T>();
            foreach (var c in components)
                if (c is T x)
                    found.Add(x);
            return found.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found, true);
            return found.Count > 0 ? found[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found, false);
            return found.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> found, bool firstOnly)
        {
            if (!includeInactive && !go.activeInHierarchy)
                return;
            foreach (var c in go.components)
                if (c is T x)
                {
                    found.Add(x);
                    if (firstOnly)
                        return;
                }
            foreach (var child in go.t.children)
            {
                Collect(child.gameObject, includeInactive, found, firstOnly);
                if (firstOnly && found.Count > 0)
                    return;
            }
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var p = t; (object)p != null; p = p.parentT)
                if (includeInactive || p.gameObject.activeInHierarchy)
                    foreach (var c in p.gameObject.components)
                        if (c is T x)
                            return x;
            return default;
        }
    }
}
