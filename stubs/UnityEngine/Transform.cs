// Stand-in for the Unity engine: Transform (real TRS through the parent chain, children, Find)
// and RectTransform (plain stored layout values).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        private Vector3 m_LocalPosition = Vector3.zero;
        private Quaternion m_LocalRotation = Quaternion.identity;
        private Vector3 m_LocalScale = Vector3.one;

        internal Transform() { }

        public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
        public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; } }
        public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }
        public Vector3 localEulerAngles { get { return m_LocalRotation.eulerAngles; } set { m_LocalRotation = Quaternion.Euler(value); } }

        public Vector3 position
        {
            get { return m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
            set { m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return m_Parent == null ? m_LocalRotation : Quaternion.Mul(m_Parent.rotation, m_LocalRotation); }
            set { m_LocalRotation = m_Parent == null ? value : Quaternion.Mul(Quaternion.Inverse(m_Parent.rotation), value); }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

        /// <summary>
        /// Multiplies the local scales up the parent chain and ignores rotation, so under a rotated
        /// parent it can differ from Unity's lossyScale, which is read from the world matrix.
        /// </summary>
        internal Vector3 LossyScale
        {
            get { return m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.LossyScale, m_LocalScale); }
        }

        public Vector3 forward { get { return rotation * Vector3.forward; } }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, p);
            return m_Parent == null ? v : m_Parent.TransformPoint(v);
        }

        public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = m_Parent == null ? p : m_Parent.InverseTransformPoint(p);
            v = Quaternion.Inverse(m_LocalRotation) * (v - m_LocalPosition);
            return new Vector3(Div(v.x, m_LocalScale.x), Div(v.y, m_LocalScale.y), Div(v.z, m_LocalScale.z));
        }

        private static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }

        public void Rotate(Vector3 eulers) { m_LocalRotation = Quaternion.Mul(m_LocalRotation, Quaternion.Euler(eulers)); }
        public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z)); }

        public void Translate(Vector3 translation) { position = position + TransformDirection(translation); }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 dir = worldPosition - position;
            if (dir.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(dir, worldUp);
        }

        // ---- hierarchy ----

        public Transform parent
        {
            get { return m_Parent; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            GameObject go = gameObject;
            bool before = go.activeInHierarchy;
            Reparent(p, worldPositionStays);
            bool after = go.activeInHierarchy;
            if (before == after) return;
            if (after) Engine.Activate(go); else Engine.Deactivate(go);
        }

        // Moves this transform without lifecycle messages; keeps the root list right.
        internal void Reparent(Transform p, bool worldPositionStays)
        {
            if (p == m_Parent) return;
            for (Transform t = p; t != null; t = t.m_Parent)
                if (t == this) { Debug.LogError("Cannot make a transform its own ancestor"); return; }
            Vector3 wp = position; Quaternion wr = rotation; Vector3 ws = LossyScale;
            if (m_Parent != null) m_Parent.m_Children.Remove(this); else Engine.RemoveRoot(gameObject);
            m_Parent = p;
            if (p != null) p.m_Children.Add(this); else Engine.AddRoot(gameObject);
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                Vector3 ps = p == null ? Vector3.one : p.LossyScale;
                m_LocalScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            }
        }

        internal void AttachTo(Transform p) { m_Parent = p; p.m_Children.Add(this); }

        internal virtual void CopyTo(Transform t)
        {
            t.m_LocalPosition = m_LocalPosition; t.m_LocalRotation = m_LocalRotation; t.m_LocalScale = m_LocalScale;
        }

        public int childCount { get { return m_Children.Count; } }

        // A prefab's placeholder holds whatever children its code looks for: asked for a child
        // past its count, or by a name it lacks, it grows blank ones. A child named for a sprite,
        // an image or a text carries that component.
        public Transform GetChild(int index)
        {
            while (gameObject.m_Placeholder && index >= m_Children.Count) Grow("Child" + m_Children.Count);
            if (index < 0 || index >= m_Children.Count) throw new System.ArgumentOutOfRangeException("index", "Transform child out of bounds");
            return m_Children[index];
        }

        private Transform Grow(string childName)
        {
            bool asset = gameObject.m_IsAsset;
            if (asset) Engine.CreatingAssets++;
            try
            {
                GameObject child = new GameObject(childName, true) { m_Placeholder = true };
                // Each stands a unit above the one before it, as the editor's parts stand apart.
                child.transform.m_LocalPosition = new Vector3(0f, m_Children.Count, 0f);
                child.transform.Reparent(this, false);
                if (childName.StartsWith("Sprite")) child.GetComponent<SpriteRenderer>();
                else if (childName.StartsWith("Image")) child.GetComponent<UI.Image>();
                else if (childName.StartsWith("Text")) child.GetComponent<UI.Text>();
                if (!asset) Engine.Activate(child);
                return child.transform;
            }
            finally { if (asset) Engine.CreatingAssets--; }
        }

        public Transform Find(string n)
        {
            if (n == null) return null;
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform c in current.m_Children)
                    if (c.name == part && !c.m_Destroyed) { next = c; break; }
                if (next == null && current.gameObject.m_Placeholder) next = current.Grow(part);
                if (next == null) return null;
                current = next;
            }
            return current;
        }

        public Transform FindChild(string n) { return Find(n); }

        public void SetAsFirstSibling()
        {
            // A root transform keeps its place here, while Unity moves a root object to the top of
            // the scene's root list.
            if (m_Parent == null) return;
            m_Parent.m_Children.Remove(this);
            m_Parent.m_Children.Insert(0, this);
        }

        public int GetSiblingIndex() { return m_Parent != null ? m_Parent.m_Children.IndexOf(this) : Engine.RootIndex(gameObject); }

        public IEnumerator GetEnumerator()
        {
            // Walks by index, as Unity's enumerator does.
            for (int i = 0; i < m_Children.Count; i++) yield return m_Children[i];
        }
    }

    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }

        private Vector2 m_SizeDelta = new Vector2(100f, 100f);
        private Vector2 m_AnchoredPosition;
        private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        internal RectTransform() { }

        public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }
        public Vector2 anchoredPosition
        {
            get { return m_AnchoredPosition; }
            // Writes x and y straight into localPosition and keeps its own copy, so a later change
            // to localPosition leaves anchoredPosition as it was; in Unity the two stay linked
            // through the anchors and pivot.
            set { m_AnchoredPosition = value; localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }
        public Vector2 anchorMin { get { return m_AnchorMin; } set { m_AnchorMin = value; } }
        public Vector2 anchorMax { get { return m_AnchorMax; } set { m_AnchorMax = value; } }
        public Vector2 pivot { get { return m_Pivot; } set { m_Pivot = value; } }

        public Rect rect
        {
            // Built from sizeDelta and pivot only: with the defaults of 100 by 100 and pivot 0.5
            // it is (-50, -50, 100, 100). Unity also adds the part of the parent's size spanned by
            // anchors that are set apart, so the two match only when anchorMin equals anchorMax.
            get { return new Rect(-m_Pivot.x * m_SizeDelta.x, -m_Pivot.y * m_SizeDelta.y, m_SizeDelta.x, m_SizeDelta.y); }
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4) { Debug.LogError("Calling GetWorldCorners with an array that is null or has less than 4 elements."); return; }
            Rect r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            // Stores the size in sizeDelta as given, which matches Unity only while the anchors on
            // that axis coincide.
            if (axis == Axis.Horizontal) m_SizeDelta.x = size; else m_SizeDelta.y = size;
        }

        internal override void CopyTo(Transform t)
        {
            base.CopyTo(t);
            if (t is RectTransform r)
            {
                r.m_SizeDelta = m_SizeDelta; r.m_AnchoredPosition = m_AnchoredPosition;
                r.m_AnchorMin = m_AnchorMin; r.m_AnchorMax = m_AnchorMax; r.m_Pivot = m_Pivot;
            }
        }
    }
}
