// Stand-in for Unity's Object.Instantiate copy (Unity engine): deep-clones a GameObject hierarchy with its components, copies instance fields by reflection and re-points references into the copied hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

// [Serializable]/[NonSerialized] are read through the reflection flags that Unity's serializer rules are built on.
#pragma warning disable SYSLIB0050

namespace UnityEngine
{
    internal static class Cloner
    {
        private const int MaxDepth = 10;
        // Returned for containers that cannot be copied: the clone keeps the value its constructor gave it.
        private static readonly object KeepTarget = new object();
        private static readonly Dictionary<Type, FieldInfo[]> s_FieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace, bool hasPose, Vector3 position, Quaternion rotation)
        {
            if ((object)original == null || original.m_Destroyed)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject sourceObject = original as GameObject;
            if ((object)sourceObject == null && original is Component sourceComponent)
            {
                sourceObject = sourceComponent.m_GameObject;
            }
            if ((object)sourceObject != null)
            {
                return InstantiateGameObject(original, sourceObject, parent, instantiateInWorldSpace, hasPose, position, rotation);
            }
            if (original is ScriptableObject scriptable)
            {
                ScriptableObject copy = (ScriptableObject)Activator.CreateInstance(scriptable.GetType(), true);
                Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
                CopyFields(scriptable, copy, map, 0);
                copy.name = scriptable.name + "(Clone)";
                Runtime.RegisterScriptableObject(copy);
                return copy;
            }
            Object clone = original.ShallowClone();
            clone.name = original.name + "(Clone)";
            return clone;
        }

        private static Object InstantiateGameObject(Object original, GameObject source, Transform parent, bool worldSpace, bool hasPose, Vector3 position, Quaternion rotation)
        {
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject clone = CloneHierarchy(source, map);
            foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
            {
                if (pair.Key is Component sourceComponent && !(sourceComponent is Transform))
                {
                    CopyFields(sourceComponent, pair.Value, map, 0);
                }
            }
            clone.name = source.name + "(Clone)";

            Transform t = clone.m_Transform;
            Transform sourceTransform = source.m_Transform;
            if (hasPose)
            {
                PlaceUnder(clone, parent);
                t.position = position;
                t.rotation = rotation;
            }
            else if (parent != null && !worldSpace)
            {
                PlaceUnder(clone, parent);
            }
            else
            {
                if (sourceTransform.m_Parent != null)
                {
                    t.m_LocalScale = sourceTransform.lossyScale;
                    t.m_LocalRotation = sourceTransform.rotation;
                    t.position = sourceTransform.position;
                }
                PlaceUnder(clone, null);
                if (parent != null)
                {
                    t.SetParent(parent, true);
                }
            }
            Runtime.SyncHierarchy(clone);

            if (original is Component)
            {
                return (Object)map[original];
            }
            return clone;
        }

        // Puts a fresh clone root into the scene: under a parent (keeping local values) or as a root of the current scene.
        private static void PlaceUnder(GameObject clone, Transform parent)
        {
            Transform t = clone.m_Transform;
            if (parent != null)
            {
                t.m_Parent = parent;
                parent.m_Children.Add(t);
            }
            else
            {
                SceneData scene = Runtime.SceneForNewObjects;
                clone.m_Scene = scene;
                if (scene != null)
                {
                    scene.roots.Add(clone);
                }
            }
        }

        private static GameObject CloneHierarchy(GameObject source, Dictionary<object, object> map)
        {
            Transform sourceTransform = source.m_Transform;
            Transform transform = sourceTransform is RectTransform ? new RectTransform() : new Transform();
            transform.CopyLocalValuesFrom(sourceTransform);
            GameObject clone = new GameObject(source.name, transform, null);
            clone.m_ActiveSelf = source.m_ActiveSelf;
            clone.layer = source.layer;
            clone.tag = source.tag;
            map[source] = clone;
            map[sourceTransform] = transform;
            foreach (Component component in source.m_Components)
            {
                if (component is Transform)
                {
                    continue;
                }
                Component copy = Runtime.CreateComponent(component.GetType());
                if (copy == null)
                {
                    continue;
                }
                if (component is Behaviour behaviour)
                {
                    ((Behaviour)copy).m_Enabled = behaviour.m_Enabled;
                }
                Runtime.Attach(clone, copy);
                map[component] = copy;
            }
            foreach (Transform child in sourceTransform.m_Children)
            {
                GameObject childClone = CloneHierarchy(child.m_GameObject, map);
                childClone.m_Transform.m_Parent = transform;
                transform.m_Children.Add(childClone.m_Transform);
            }
            return clone;
        }

        // Fields copied: every instance field declared below the engine base classes, except [NonSerialized] ones.
        private static FieldInfo[] FieldsOf(Type type)
        {
            FieldInfo[] fields;
            if (s_FieldCache.TryGetValue(type, out fields))
            {
                return fields;
            }
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Private fields without [SerializeField] are copied here as well, and so are
                    // readonly ones, whereas Unity copies only public or [SerializeField] fields
                    // its serializer supports; every other field in a Unity copy keeps the value
                    // its constructor and initializers gave.
                    if (!field.IsNotSerialized)
                    {
                        list.Add(field);
                    }
                }
            }
            fields = list.ToArray();
            s_FieldCache[type] = fields;
            return fields;
        }

        private static void CopyFields(object source, object target, Dictionary<object, object> map, int depth)
        {
            foreach (FieldInfo field in FieldsOf(source.GetType()))
            {
                object copied = CopyValue(field.GetValue(source), map, depth);
                if (copied != KeepTarget)
                {
                    field.SetValue(target, copied);
                }
            }
        }

        private static object CopyValue(object value, Dictionary<object, object> map, int depth)
        {
            // A null stays null here; Unity's serializer stores no null for a field of a plain
            // [Serializable] class type, so its copy holds a new instance.
            if (value == null)
            {
                return null;
            }
            if (value is Object engineObject)
            {
                object mapped;
                return map.TryGetValue(engineObject, out mapped) ? mapped : value;
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || value is Delegate || type.IsPointer)
            {
                // Delegate fields are shared with the source here; Unity does not serialize
                // delegates, so its copy keeps its own initial value.
                return value;
            }
            if (depth >= MaxDepth)
            {
                return value;
            }
            object existing;
            if (!type.IsValueType && map.TryGetValue(value, out existing))
            {
                return existing;
            }
            if (value is Array array)
            {
                // Multi-dimensional arrays get a shallow Array.Clone here; Unity does not
                // serialize them.
                if (array.Rank != 1)
                {
                    return array.Clone();
                }
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                map[value] = copy;
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(Element(array.GetValue(i), map, depth), i);
                }
                return copy;
            }
            if (type.IsGenericType && value is IList list && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(type);
                map[value] = copy;
                foreach (object item in list)
                {
                    copy.Add(Element(item, map, depth));
                }
                return copy;
            }
            // Dictionaries are deep-copied here, though Unity does not serialize Dictionary fields
            // at all.
            if (type.IsGenericType && value is IDictionary dictionary && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                IDictionary copy = (IDictionary)Activator.CreateInstance(type);
                map[value] = copy;
                foreach (DictionaryEntry entry in dictionary)
                {
                    copy[Element(entry.Key, map, depth)] = Element(entry.Value, map, depth);
                }
                return copy;
            }
            if (type.Namespace != null && type.Namespace.StartsWith("System.Collections", StringComparison.Ordinal))
            {
                return KeepTarget;
            }
            // Objects of a class without [Serializable] are shared by reference here; Unity does
            // not serialize such fields, so its copy does not point at the source's object.
            if ((type.Attributes & TypeAttributes.Serializable) == 0 || type.Namespace != null && type.Namespace.StartsWith("System", StringComparison.Ordinal))
            {
                return value;
            }
            if (type.IsValueType)
            {
                if (!HasReferenceFields(type))
                {
                    return value;
                }
                object boxed = RuntimeHelpers.GetUninitializedObject(type);
                CopyAllFields(value, boxed, map, depth + 1);
                return boxed;
            }
            object instance;
            try
            {
                instance = Activator.CreateInstance(type, true);
            }
            catch (Exception)
            {
                instance = RuntimeHelpers.GetUninitializedObject(type);
            }
            map[value] = instance;
            CopyAllFields(value, instance, map, depth + 1);
            return instance;
        }

        private static object Element(object item, Dictionary<object, object> map, int depth)
        {
            object copied = CopyValue(item, map, depth + 1);
            return copied == KeepTarget ? item : copied;
        }

        // Plain [Serializable] objects: all their instance fields (bases included), except [NonSerialized] ones.
        private static void CopyAllFields(object source, object target, Dictionary<object, object> map, int depth)
        {
            for (Type t = source.GetType(); t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object fieldValue = field.GetValue(source);
                    // [NonSerialized] fields of plain objects carry the source's value across
                    // here, where Unity's copy does not take them from the source.
                    object copied = field.IsNotSerialized ? fieldValue : CopyValue(fieldValue, map, depth);
                    field.SetValue(target, copied == KeepTarget ? fieldValue : copied);
                }
            }
        }

        private static readonly Dictionary<Type, bool> s_ReferenceFieldCache = new Dictionary<Type, bool>();

        private static bool HasReferenceFields(Type type)
        {
            bool result;
            if (s_ReferenceFieldCache.TryGetValue(type, out result))
            {
                return result;
            }
            result = false;
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                Type fieldType = field.FieldType;
                if (!fieldType.IsPrimitive && !fieldType.IsEnum && (!fieldType.IsValueType || HasReferenceFields(fieldType)))
                {
                    result = true;
                    break;
                }
            }
            s_ReferenceFieldCache[type] = result;
            return result;
        }
    }
}
