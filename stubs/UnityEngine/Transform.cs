// Stand-in for UnityEngine.Transform and RectTransform (Unity cannot run here): the parent/child
// hierarchy, sibling order, Find by path and local/world position, rotation and scale.
// Every GameObject here carries a RectTransform, so UI code finds one wherever it looks.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Transform : Component, IEnumerable
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        Vector3 m_localPosition = Vector3.zero;
        Quaternion m_localRotation = Quaternion.identity;
        Vector3 m_localScale = Vector3.one;

        public Transform parent { get { return m_parent; } set { SetParent(value, true); } }
        public Transform root { get { Transform t = this; while (t.m_parent != null) { t = t.m_parent; } return t; } }
        public int childCount { get { return m_children.Count; } }
        public bool hasChanged { get; set; }
        public Transform GetChild(int index) { return m_children[index]; }
        public IEnumerator GetEnumerator() { return new List<Transform>(m_children).GetEnumerator(); }

        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == m_parent) { return; }
            Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            if (m_parent != null) { m_parent.m_children.Remove(this); } else { Engine.RemoveRoot(gameObject); }
            m_parent = p;
            if (p != null)
            {
                p.m_children.Add(this);
                gameObject.m_isAsset = p.gameObject.m_isAsset;
                gameObject.m_sceneHandle = p.gameObject.m_sceneHandle;
            }
            else { Engine.AddRoot(gameObject); }
            if (worldPositionStays)
            {
                position = pos; rotation = rot;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                m_localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            Engine.ActivationChanged(gameObject, wasActive);
        }
        static float Div(float a, float b) { return b == 0f ? a : a / b; }

        public bool IsChildOf(Transform p) { for (Transform t = this; t != null; t = t.m_parent) { if (t == p) { return true; } } return false; }
        public void DetachChildren() { foreach (Transform c in new List<Transform>(m_children)) { c.SetParent(null); } }

        List<Transform> Siblings { get { return m_parent != null ? m_parent.m_children : Engine.RootsOf(gameObject); } }
        public int GetSiblingIndex() { return Siblings.IndexOf(this); }
        public void SetSiblingIndex(int index)
        {
            List<Transform> s = Siblings;
            s.Remove(this);
            s.Insert(Math.Max(0, Math.Min(index, s.Count)), this);
        }
        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                if (part.Length == 0) { continue; }
                t = t.m_children.Find(c => c.name == part);
                if (t == null) { return null; }
            }
            return t;
        }
        public Transform FindChild(string path) { return Find(path); }

        public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; hasChanged = true; } }
        public Quaternion localRotation { get { return m_localRotation; } set { m_localRotation = value; hasChanged = true; } }
        public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; hasChanged = true; } }
        public Vector3 localEulerAngles { get { return m_localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
        public Vector3 position
        {
            get { return m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
            set { localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
            set { localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 lossyScale { get { return m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale); } }
        public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }
        public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }

        public Vector3 TransformPoint(Vector3 p) { return rotation * Vector3.Scale(lossyScale, p) + position; }
        public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (p - position);
            Vector3 s = lossyScale;
            return new Vector3(Div(local.x, s.x), Div(local.y, s.y), Div(local.z, s.z));
        }
        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
        public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }
        public Vector3 TransformVector(Vector3 v) { return rotation * Vector3.Scale(lossyScale, v); }

        public void Translate(Vector3 t) { Translate(t, Space.Self); }
        public void Translate(Vector3 t, Space relativeTo) { position += relativeTo == Space.Self ? TransformDirection(t) : t; }
        public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z)); }
        public void Rotate(Vector3 eulers) { Rotate(eulers, Space.Self); }
        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) { localRotation = m_localRotation * q; } else { rotation = q * rotation; }
        }
        public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z)); }
        public void Rotate(float x, float y, float z, Space relativeTo) { Rotate(new Vector3(x, y, z), relativeTo); }
        public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }
        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            if (relativeTo == Space.Self) { localRotation = m_localRotation * q; } else { rotation = q * rotation; }
        }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
        public void LookAt(Transform target) { LookAt(target.position); }
        public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
        public void LookAt(Vector3 worldPosition, Vector3 worldUp) { Vector3 d = worldPosition - position; if (d != Vector3.zero) { rotation = Quaternion.LookRotation(d, worldUp); } }
        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }
    }

    public enum Space { World, Self }

    public sealed partial class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 anchoredPosition
        {
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }
        public Vector3 anchoredPosition3D { get { return localPosition; } set { localPosition = value; } }
    }
}
