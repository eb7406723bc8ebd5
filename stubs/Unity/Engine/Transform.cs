// Stand-in for UnityEngine.Transform (Unity engine): parent/children hierarchy and position/rotation/scale (world = parent position + local position scaled by the parent's scale; rotation is not composed into positions).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform m_Parent;
        [NonSerialized] internal readonly List<Transform> m_Children = new List<Transform>();
        [NonSerialized] internal Vector3 m_LocalPosition = new Vector3(0f, 0f, 0f);
        [NonSerialized] internal Quaternion m_LocalRotation = new Quaternion(0f, 0f, 0f, 1f);
        [NonSerialized] internal Vector3 m_LocalScale = new Vector3(1f, 1f, 1f);

        internal Transform()
        {
        }

        // ---- Hierarchy ----

        public Transform parent
        {
            get { return m_Parent; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.m_Parent != null)
                {
                    t = t.m_Parent;
                }
                return t;
            }
        }

        public int childCount
        {
            get { return m_Children.Count; }
        }

        public void SetParent(Transform p)
        {
            SetParent(p, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if ((object)parent == (object)m_Parent)
            {
                return;
            }
            for (Transform t = parent; t != null; t = t.m_Parent)
            {
                if ((object)t == (object)this)
                {
                    Debug.LogError("Cannot set the parent of '" + name + "' to itself or one of its children.");
                    return;
                }
            }
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;

            GameObject go = m_GameObject;
            SceneData oldScene = go.rootObject.m_Scene;
            if (m_Parent != null)
            {
                m_Parent.m_Children.Remove(this);
            }
            else if (go.m_Scene != null)
            {
                go.m_Scene.roots.Remove(go);
            }
            m_Parent = parent;
            if (parent != null)
            {
                parent.m_Children.Add(this);
                go.m_Scene = null;
            }
            else
            {
                go.m_Scene = oldScene;
                if (oldScene != null)
                {
                    oldScene.roots.Add(go);
                }
            }

            if (worldPositionStays)
            {
                Vector3 parentScale = parent != null ? parent.lossyScale : new Vector3(1f, 1f, 1f);
                m_LocalScale = new Vector3(SafeDivide(worldScale.x, parentScale.x), SafeDivide(worldScale.y, parentScale.y), SafeDivide(worldScale.z, parentScale.z));
                rotation = worldRotation;
                position = worldPosition;
            }
            Runtime.SyncHierarchy(go);
        }

        public Transform GetChild(int index)
        {
            return m_Children[index];
        }

        public int GetSiblingIndex()
        {
            List<Transform> siblings = Siblings();
            // For a root object this stub gives 0, whereas Unity gives its index among the scene's
            // root objects.
            return siblings != null ? siblings.IndexOf(this) : 0;
        }

        public void SetSiblingIndex(int index)
        {
            List<Transform> siblings = Siblings();
            if (siblings == null)
            {
                // Root objects are left unchanged here, whereas Unity reorders them among the
                // scene's roots.
                return;
            }
            siblings.Remove(this);
            if (index < 0)
            {
                index = 0;
            }
            if (index > siblings.Count)
            {
                index = siblings.Count;
            }
            siblings.Insert(index, this);
        }

        public void SetAsFirstSibling()
        {
            SetSiblingIndex(0);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }

        private List<Transform> Siblings()
        {
            if (m_Parent != null)
            {
                return m_Parent.m_Children;
            }
            return null;
        }

        public Transform Find(string n)
        {
            if (n == null)
            {
                throw new ArgumentNullException("n");
            }
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0)
                {
                    continue;
                }
                Transform next = null;
                foreach (Transform child in current.m_Children)
                {
                    if (child.m_GameObject.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                current = next;
            }
            return current;
        }

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t.m_Parent)
            {
                if ((object)t == (object)parent)
                {
                    return true;
                }
            }
            return false;
        }

        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < m_Children.Count; i++)
            {
                yield return m_Children[i];
            }
        }

        // ---- Position, rotation, scale ----

        internal virtual Vector3 GetLocalPosition()
        {
            return m_LocalPosition;
        }

        internal virtual void SetLocalPosition(Vector3 value)
        {
            m_LocalPosition = value;
        }

        public Vector3 localPosition
        {
            get { return GetLocalPosition(); }
            set { SetLocalPosition(value); }
        }

        public Vector3 position
        {
            // Unlike Unity, the parent's rotation is never applied: world position is the parent
            // position plus the local position scaled by the parent's lossy scale.
            get { return m_Parent == null ? GetLocalPosition() : m_Parent.TransformPoint(GetLocalPosition()); }
            set { SetLocalPosition(m_Parent == null ? value : m_Parent.InverseTransformPoint(value)); }
        }

        public Quaternion localRotation
        {
            get { return m_LocalRotation; }
            set { m_LocalRotation = value; }
        }

        public Quaternion rotation
        {
            get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
            set { m_LocalRotation = m_Parent == null ? value : Inverse(m_Parent.rotation) * value; }
        }

        public Vector3 localEulerAngles
        {
            get { return m_LocalRotation.eulerAngles; }
            set { m_LocalRotation = Quaternion.Euler(value); }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 localScale
        {
            get { return m_LocalScale; }
            set { m_LocalScale = value; }
        }

        public Vector3 lossyScale
        {
            get
            {
                Vector3 scale = m_LocalScale;
                for (Transform t = m_Parent; t != null; t = t.m_Parent)
                {
                    scale = new Vector3(scale.x * t.m_LocalScale.x, scale.y * t.m_LocalScale.y, scale.z * t.m_LocalScale.z);
                }
                return scale;
            }
        }

        /// <summary>
        /// Unity rotates the point by this transform's rotation as well; this stub only scales and
        /// offsets it, and InverseTransformPoint likewise skips the rotation.
        /// </summary>
        public Vector3 TransformPoint(Vector3 position)
        {
            Vector3 origin = this.position;
            Vector3 scale = lossyScale;
            return new Vector3(origin.x + position.x * scale.x, origin.y + position.y * scale.y, origin.z + position.z * scale.z);
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 origin = this.position;
            Vector3 scale = lossyScale;
            return new Vector3(SafeDivide(position.x - origin.x, scale.x), SafeDivide(position.y - origin.y, scale.y), SafeDivide(position.z - origin.z, scale.z));
        }

        private static float SafeDivide(float value, float divisor)
        {
            return divisor == 0f ? 0f : value / divisor;
        }

        private static Quaternion Inverse(Quaternion q)
        {
            float lengthSq = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
            if (lengthSq == 0f)
            {
                return new Quaternion(0f, 0f, 0f, 1f);
            }
            return new Quaternion(-q.x / lengthSq, -q.y / lengthSq, -q.z / lengthSq, q.w / lengthSq);
        }

        // Copies the local values of another transform of the same kind (used by Instantiate).
        internal virtual void CopyLocalValuesFrom(Transform source)
        {
            m_LocalPosition = source.m_LocalPosition;
            m_LocalRotation = source.m_LocalRotation;
            m_LocalScale = source.m_LocalScale;
        }
    }
}
