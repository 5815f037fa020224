// Stand-in for the Unity engine's Object (UnityEngine), written for this project's build; not the engine.
using System;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;
        readonly int id = Interlocked.Increment(ref lastId);
        internal bool destroyed;
        string objectName = "";

        public string name { get => GetObjectName(); set => SetObjectName(value); }
        internal virtual string GetObjectName() => objectName;
        internal virtual void SetObjectName(string value) => objectName = value;
        /// <summary>
        /// A shallow MemberwiseClone, so reference fields are shared with the original; Unity's
        /// Instantiate copies an asset's serialized data instead.
        /// </summary>
        internal Object CloneAsset() => (Object)MemberwiseClone();

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = (object)x == null || x.destroyed, yNull = (object)y == null || y.destroyed;
            return xNull || yNull ? xNull && yNull : ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object other) => ReferenceEquals(this, other) || (other == null && destroyed);
        public override int GetHashCode() => id;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static void Destroy(Object obj) => Engine.QueueDestroy(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null || go.owner == null || go.owner.template)
                return;
            if ((object)go.transform.parentT != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            Engine.SetOwner(go, Engine.dontDestroy);
        }

        public static T Instantiate<T>(T original) where T : Object
            => (T)Serializer.Instantiate(original, null, false, default, default);
        public static T Instantiate<T>(T original, Transform parent) where T : Object
            => (T)Serializer.Instantiate(original, parent, false, default, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Serializer.Instantiate(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => (T)Serializer.Instantiate(original, parent, true, position, rotation);
    }
}
