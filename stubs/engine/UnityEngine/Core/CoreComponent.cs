// Stand-in for the Unity engine's Component, Behaviour and MonoBehaviour (UnityEngine), written for this project's build; not the engine.
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        internal bool awoken, enabledCalled, started;
        internal int awakeFrame;

        public Component()
        {
            gameObject = Engine.constructingFor;
            Engine.constructingFor = null;
        }

        public GameObject gameObject { get; }
        public Transform transform => gameObject?.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        internal virtual bool EnabledSelf => true;
        internal override string GetObjectName() => gameObject != null ? gameObject.name : base.GetObjectName();
        internal override void SetObjectName(string value)
        {
            if (gameObject != null)
                gameObject.name = value;
            else
                base.SetObjectName(value);
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => gameObject.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;

        internal override bool EnabledSelf => m_Enabled;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value)
                    return;
                m_Enabled = value;
                if (gameObject == null || !Engine.Messaging(gameObject) || destroyed)
                    return;
                if (value)
                    Engine.Enable(this);
                else
                    Engine.Disable(this);
            }
        }

        public bool isActiveAndEnabled => m_Enabled && gameObject != null && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// Unity also has overloads that take a method name, but only the IEnumerator one exists
        /// here.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);

        /// <summary>
        /// Only the Coroutine overload exists. Unity can also stop a coroutine by its IEnumerator
        /// or by name, and it has StopAllCoroutines.
        /// </summary>
        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
                routine.done = true;
        }
    }
}
