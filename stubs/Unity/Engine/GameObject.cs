// Stand-in for UnityEngine.GameObject (Unity engine): a named node holding a Transform and components, with activation and component look-ups.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal bool m_Dying;
        // Scene of a root object; null for an asset (prefab template) root. Children use their root's scene.
        internal SceneData m_Scene;
        private int m_Layer;
        private string m_Tag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            AttachTransform(new Transform());
            Runtime.RegisterGameObject(this, Runtime.SceneForNewObjects);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            if (components != null)
            {
                foreach (Type type in components)
                {
                    AddComponent(type);
                }
            }
        }

        // Bare object for clones and assets: a Transform of the given kind, not in any scene yet.
        internal GameObject(string name, Transform transform, SceneData scene)
        {
            this.name = name;
            AttachTransform(transform);
            Runtime.RegisterGameObject(this, scene);
        }

        private void AttachTransform(Transform transform)
        {
            transform.m_GameObject = this;
            m_Components.Add(transform);
            m_Transform = transform;
        }

        internal GameObject parentObject
        {
            get { return m_Transform.m_Parent != null ? m_Transform.m_Parent.m_GameObject : null; }
        }

        internal GameObject rootObject
        {
            get
            {
                GameObject go = this;
                while (go.m_Transform.m_Parent != null)
                {
                    go = go.m_Transform.m_Parent.m_GameObject;
                }
                return go;
            }
        }

        public Transform transform
        {
            get { return m_Transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public int layer
        {
            get { return m_Layer; }
            // Any int is stored here. Unity accepts only layers 0 to 31 and reports an error for
            // any other value.
            set { m_Layer = value; }
        }

        public string tag
        {
            get { return m_Tag; }
            // Any string is stored here. Unity throws when the tag is not defined in the project's
            // tag list.
            set { m_Tag = value; }
        }

        public bool CompareTag(string tag)
        {
            return m_Tag == tag;
        }

        public Scene scene
        {
            get
            {
                SceneData data = rootObject.m_Scene;
                return new Scene(data != null ? data.handle : 0);
            }
        }

        public bool activeSelf
        {
            get { return m_ActiveSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                for (GameObject go = this; go != null; go = go.parentObject)
                {
                    if (!go.m_ActiveSelf)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value)
            {
                return;
            }
            m_ActiveSelf = value;
            Runtime.SyncHierarchy(this);
        }

        // ---- Components ----

        public T AddComponent<T>() where T : Component
        {
            return AddComponent(typeof(T)) as T;
        }

        public Component AddComponent(Type componentType)
        {
            return Runtime.AddComponent(this, componentType);
        }

        public T GetComponent<T>()
        {
            for (int i = 0; i < m_Components.Count; i++)
            {
                if (m_Components[i] is T found)
                {
                    return found;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            for (int i = 0; i < m_Components.Count; i++)
            {
                if (type.IsInstanceOfType(m_Components[i]))
                {
                    return m_Components[i];
                }
            }
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public bool TryGetComponent(Type type, out Component component)
        {
            component = GetComponent(type);
            return (object)component != null;
        }

        public T[] GetComponents<T>()
        {
            List<T> result = new List<T>();
            for (int i = 0; i < m_Components.Count; i++)
            {
                if (m_Components[i] is T found)
                {
                    result.Add(found);
                }
            }
            return result.ToArray();
        }

        public Component[] GetComponents(Type type)
        {
            List<Component> result = new List<Component>();
            for (int i = 0; i < m_Components.Count; i++)
            {
                if (type.IsInstanceOfType(m_Components[i]))
                {
                    result.Add(m_Components[i]);
                }
            }
            return result.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return default(T);
            }
            return FindInChildren<T>(this, includeInactive);
        }

        private static T FindInChildren<T>(GameObject go, bool includeInactive)
        {
            T found = go.GetComponent<T>();
            if (found != null)
            {
                return found;
            }
            List<Transform> children = go.m_Transform.m_Children;
            for (int i = 0; i < children.Count; i++)
            {
                GameObject child = children[i].m_GameObject;
                if (includeInactive || child.m_ActiveSelf)
                {
                    found = FindInChildren<T>(child, includeInactive);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return default(T);
        }

        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            foreach (Component component in GetComponentsInChildren<Component>(includeInactive))
            {
                if (type.IsInstanceOfType(component))
                {
                    return component;
                }
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> result = new List<T>();
            if (includeInactive || activeInHierarchy)
            {
                CollectInChildren(this, includeInactive, result);
            }
            return result.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
        {
            result.Clear();
            if (includeInactive || activeInHierarchy)
            {
                CollectInChildren(this, includeInactive, result);
            }
        }

        private static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> result)
        {
            for (int i = 0; i < go.m_Components.Count; i++)
            {
                if (go.m_Components[i] is T found)
                {
                    result.Add(found);
                }
            }
            List<Transform> children = go.m_Transform.m_Children;
            for (int i = 0; i < children.Count; i++)
            {
                GameObject child = children[i].m_GameObject;
                if (includeInactive || child.m_ActiveSelf)
                {
                    CollectInChildren(child, includeInactive, result);
                }
            }
        }

        public T GetComponentInParent<T>()
        {
            return GetComponentInParent<T>(false);
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (GameObject go = this; go != null; go = go.parentObject)
            {
                if (includeInactive || go.activeInHierarchy)
                {
                    T found = go.GetComponent<T>();
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return default(T);
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            List<T> result = new List<T>();
            for (GameObject go = this; go != null; go = go.parentObject)
            {
                if (includeInactive || go.activeInHierarchy)
                {
                    result.AddRange(go.GetComponents<T>());
                }
            }
            return result.ToArray();
        }

        // ---- Find ----

        public static GameObject Find(string name)
        {
            return Runtime.FindGameObject(name);
        }
    }
}
