// Stand-in for the Unity engine's Transform and RectTransform (UnityEngine), written for this project's build; not the engine.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 localPos;
        Quaternion localRot = Quaternion.identity;
        Vector3 localScl = Vector3.one;

        public Transform parent { get => parentT; set => SetParent(value, true); }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, parentT))
                return;
            for (var p = parent; (object)p != null; p = p.parentT)
                if (ReferenceEquals(p, this))
                {
                    Debug.LogError("Cannot make " + name + " a child of itself or of one of its children");
                    return;
                }
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            var go = gameObject;
            bool was = Engine.Messaging(go);
            parentT?.children.Remove(this);
            Attach(parent);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = (object)parent == null ? Vector3.one : parent.lossyScale;
                localScl = new Vector3(Divide(scale.x, ps.x), Divide(scale.y, ps.y), Divide(scale.z, ps.z));
            }
            bool now = Engine.Messaging(go);
            if (now && !was)
                Engine.Activate(go);
            else if (was && !now)
                Engine.Deactivate(go);
        }

        internal void Attach(Transform parent)
        {
            parentT = parent;
            if ((object)parent != null)
            {
                parent.children.Add(this);
                Engine.SetOwner(gameObject, parent.gameObject.owner);
            }
        }

        internal virtual void CopyPose(Transform from)
        {
            localPos = from.localPos;
            localRot = from.localRot;
            localScl = from.localScl;
        }

        static float Divide(float a, float b) => b == 0f ? 0f : a / b;

        public Vector3 localPosition { get => localPos; set => localPos = value; }
        public Quaternion localRotation { get => localRot; set => localRot = value; }
        public Vector3 localScale { get => localScl; set => localScl = value; }
        public Vector3 localEulerAngles { get => localRot.eulerAngles; set => localRot = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => (object)parentT == null ? localPos : parentT.TransformPoint(localPos);
            set => localPos = (object)parentT == null ? value : parentT.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => (object)parentT == null ? localRot : parentT.rotation * localRot;
            set => localRot = (object)parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => (object)parentT == null ? localScl : Vector3.Scale(parentT.lossyScale, localScl);
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 position)
        {
            var p = localRot * Vector3.Scale(localScl, position) + localPos;
            return (object)parentT == null ? p : parentT.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            if ((object)parentT != null)
                position = parentT.InverseTransformPoint(position);
            var p = Quaternion.Inverse(localRot) * (position - localPos);
            return new Vector3(Divide(p.x, localScl.x), Divide(p.y, localScl.y), Divide(p.z, localScl.z));
        }

        public void Rotate(Vector3 axis, float angle) => localRot = localRot * Quaternion.AngleAxis(angle, axis);

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        /// <summary>
        /// Always a rectangle of sizeDelta centred on the origin, as if the pivot were centred and
        /// the anchors met; in Unity, rect also depends on anchors, pivot and parent size.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);

        internal override void CopyPose(Transform from)
        {
            base.CopyPose(from);
            if (from is RectTransform r)
                sizeDelta = r.sizeDelta;
        }
    }
}
