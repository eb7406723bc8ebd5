// Stand-in for the Unity engine's native object bookkeeping (Unity engine): live objects, scenes, script messages (Awake/OnEnable/Start/Update/...), activation and destruction.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal sealed class SceneData
    {
        public int handle;
        public string name;
        public bool isLoaded;
        public readonly List<GameObject> roots = new List<GameObject>();
    }

    // The script messages a type answers, found by name on the type and its bases (any accessibility), like Unity.
    internal sealed class ScriptMessages
    {
        internal sealed class Message
        {
            public MethodInfo method;
            public bool takesArgument;
        }

        private static readonly Dictionary<Type, ScriptMessages> s_Cache = new Dictionary<Type, ScriptMessages>();

        /// <summary>
        /// Only these twelve messages are looked up and sent by this stub, while Unity also calls
        /// other script messages such as FixedUpdate, and trigger and 3D collision callbacks, which
        /// are never invoked here.
        /// </summary>
        public Message Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy;
        public Message OnApplicationFocus, OnApplicationPause;
        public Message OnCollisionEnter2D, OnCollisionStay2D, OnCollisionExit2D;

        public static ScriptMessages For(Type type)
        {
            ScriptMessages messages;
            if (!s_Cache.TryGetValue(type, out messages))
            {
                Type stopAt = typeof(ScriptableObject).IsAssignableFrom(type) ? typeof(ScriptableObject) : typeof(MonoBehaviour);
                messages = new ScriptMessages();
                messages.Awake = Find(type, "Awake", stopAt, null);
                messages.OnEnable = Find(type, "OnEnable", stopAt, null);
                messages.Start = Find(type, "Start", stopAt, null);
                messages.Update = Find(type, "Update", stopAt, null);
                messages.LateUpdate = Find(type, "LateUpdate", stopAt, null);
                messages.OnDisable = Find(type, "OnDisable", stopAt, null);
                messages.OnDestroy = Find(type, "OnDestroy", stopAt, null);
                messages.OnApplicationFocus = Find(type, "OnApplicationFocus", stopAt, typeof(bool));
                messages.OnApplicationPause = Find(type, "OnApplicationPause", stopAt, typeof(bool));
                messages.OnCollisionEnter2D = Find(type, "OnCollisionEnter2D", stopAt, typeof(Collision2D));
                messages.OnCollisionStay2D = Find(type, "OnCollisionStay2D", stopAt, typeof(Collision2D));
                messages.OnCollisionExit2D = Find(type, "OnCollisionExit2D", stopAt, typeof(Collision2D));
                s_Cache[type] = messages;
            }
            return messages;
        }

        // A method with no parameter, or (when argumentType is given) one parameter of that type.
        private static Message Find(Type type, string name, Type stopAt, Type argumentType)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != stopAt; t = t.BaseType)
            {
                foreach (MethodInfo method in t.GetMethods(flags))
                {
                    if (method.Name != name || method.IsGenericMethodDefinition)
                    {
                        continue;
                    }
                    ParameterInfo[] parameters = method.GetParameters();
                    if (parameters.Length == 0 || parameters.Length == 1 && argumentType != null && parameters[0].ParameterType == argumentType)
                    {
                        return new Message { method = method, takesArgument = parameters.Length == 1 };
                    }
                }
            }
            return null;
        }
    }

    internal static class Runtime
    {
        private struct PendingDestroy
        {
            public Object target;
            public double time;
        }

        private struct PendingLoad
        {
            public string name;
            public SceneManagement.LoadSceneMode mode;
        }

        private static readonly HashSet<GameObject> s_GameObjects = new HashSet<GameObject>();
        private static readonly HashSet<ScriptableObject> s_ScriptableObjects = new HashSet<ScriptableObject>();
        private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> s_PendingStart = new List<MonoBehaviour>();
        private static readonly List<PendingDestroy> s_DestroyQueue = new List<PendingDestroy>();
        private static readonly List<PendingLoad> s_LoadQueue = new List<PendingLoad>();

        private static readonly Dictionary<int, SceneData> s_Scenes = new Dictionary<int, SceneData>();
        private static readonly List<SceneData> s_SceneOrder = new List<SceneData>();
        private static SceneData s_ActiveScene;
        private static SceneData s_LoadingScene;
        private static SceneData s_DontDestroyScene;
        private static int s_NextSceneHandle;
        private static int s_SuspendDepth;
        private static readonly List<MethodInfo> s_AfterSceneLoadMethods = new List<MethodInfo>();

        static Runtime()
        {
            s_ActiveScene = CreateScene("");
        }

        // ---- Scenes ----

        private static SceneData CreateScene(string name)
        {
            SceneData scene = new SceneData();
            scene.handle = ++s_NextSceneHandle;
            scene.name = name;
            scene.isLoaded = true;
            s_Scenes[scene.handle] = scene;
            s_SceneOrder.Add(scene);
            return scene;
        }

        internal static SceneData GetScene(int handle)
        {
            SceneData scene;
            return handle != 0 && s_Scenes.TryGetValue(handle, out scene) ? scene : null;
        }

        internal static SceneData activeScene
        {
            get { return s_ActiveScene; }
        }

        internal static int sceneCount
        {
            get { return s_SceneOrder.Count; }
        }

        internal static SceneData SceneForNewObjects
        {
            get { return s_LoadingScene ?? s_ActiveScene; }
        }

        internal static bool sceneLoadPending
        {
            get { return s_LoadQueue.Count > 0; }
        }

        internal static void QueueSceneLoad(string sceneName, SceneManagement.LoadSceneMode mode)
        {
            s_LoadQueue.Add(new PendingLoad { name = sceneName, mode = mode });
        }

        // Loads the scenes asked for before this point; a load asked for while loading waits for the next frame.
        internal static void ProcessSceneLoads()
        {
            if (s_LoadQueue.Count == 0)
            {
                return;
            }
            PendingLoad[] loads = s_LoadQueue.ToArray();
            s_LoadQueue.Clear();
            foreach (PendingLoad load in loads)
            {
                LoadSceneNow(load.name, load.mode);
            }
        }

        private static void LoadSceneNow(string sceneName, SceneManagement.LoadSceneMode mode)
        {
            if (mode == SceneManagement.LoadSceneMode.Single)
            {
                foreach (SceneData scene in s_SceneOrder.ToArray())
                {
                    if (scene == s_DontDestroyScene)
                    {
                        continue;
                    }
                    foreach (GameObject root in scene.roots.ToArray())
                    {
                        DestroyNow(root);
                    }
                    scene.isLoaded = false;
                    s_Scenes.Remove(scene.handle);
                    s_SceneOrder.Remove(scene);
                }
            }
            SceneData loaded = CreateScene(sceneName);
            if (mode == SceneManagement.LoadSceneMode.Single)
            {
                s_ActiveScene = loaded;
            }
            s_LoadingScene = loaded;
            s_SuspendDepth++;
            try
            {
                if (EngineHost.SceneLoader != null)
                {
                    EngineHost.SceneLoader(sceneName);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                s_SuspendDepth--;
                s_LoadingScene = null;
            }
            SyncAllScenes();
            if (s_AfterSceneLoadMethods.Count > 0)
            {
                MethodInfo[] methods = s_AfterSceneLoadMethods.ToArray();
                s_AfterSceneLoadMethods.Clear();
                foreach (MethodInfo method in methods)
                {
                    InvokeStatic(method);
                }
            }
        }

        private static void SyncAllScenes()
        {
            foreach (SceneData scene in s_SceneOrder.ToArray())
            {
                foreach (GameObject root in scene.roots.ToArray())
                {
                    SyncHierarchy(root);
                }
            }
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if ((object)go == null && target is Component component)
            {
                go = component.m_GameObject;
            }
            if ((object)go == null || go.m_Destroyed)
            {
                return;
            }
            if (go.m_Transform.m_Parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            if (s_DontDestroyScene == null)
            {
                s_DontDestroyScene = CreateScene("DontDestroyOnLoad");
            }
            if (go.m_Scene == s_DontDestroyScene)
            {
                return;
            }
            if (go.m_Scene != null)
            {
                go.m_Scene.roots.Remove(go);
            }
            go.m_Scene = s_DontDestroyScene;
            s_DontDestroyScene.roots.Add(go);
        }

        // ---- Registration ----

        internal static void RegisterGameObject(GameObject go, SceneData scene)
        {
            s_GameObjects.Add(go);
            go.m_Scene = scene;
            if (scene != null)
            {
                scene.roots.Add(go);
            }
        }

        internal static void RegisterScriptableObject(ScriptableObject instance)
        {
            s_ScriptableObjects.Add(instance);
            ScriptMessages messages = ScriptMessages.For(instance.GetType());
            Send(instance, messages.Awake, null);
            if (!instance.m_Destroyed)
            {
                Send(instance, messages.OnEnable, null);
            }
        }

        internal static Component CreateComponent(Type type)
        {
            try
            {
                return (Component)Activator.CreateInstance(type, true);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return null;
        }

        internal static void Attach(GameObject go, Component component)
        {
            component.m_GameObject = go;
            go.m_Components.Add(component);
            component.OnAttached();
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("componentType");
            }
            if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.ContainsGenericParameters)
            {
                Debug.LogError("AddComponent asking for invalid type '" + type.Name + "'.");
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(go.m_Transform is RectTransform))
                {
                    return ReplaceWithRectTransform(go);
                }
                if (type.IsInstanceOfType(go.m_Transform))
                {
                    return go.m_Transform;
                }
                Debug.LogError("Can't add component '" + type.Name + "' to " + go.name + " because such a component is already added to the game object!");
                return null;
            }
            if (type.IsDefined(typeof(DisallowMultipleComponent), true))
            {
                foreach (Component existing in go.m_Components)
                {
                    if (existing.GetType() == type)
                    {
                        Debug.LogError("Can't add component '" + type.Name + "' to " + go.name + " because such a component is already added to the game object!");
                        return null;
                    }
                }
            }
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type required in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                {
                    if (required != null && go.GetComponent(required) == null)
                    {
                        AddComponent(go, required);
                    }
                }
            }
            Component component = CreateComponent(type);
            if (component == null)
            {
                return null;
            }
            Attach(go, component);
            if (component is MonoBehaviour behaviour)
            {
                SyncBehaviour(behaviour);
            }
            return component;
        }

        private static RectTransform ReplaceWithRectTransform(GameObject go)
        {
            Transform old = go.m_Transform;
            Vector3 localPosition = old.localPosition;
            RectTransform rt = new RectTransform();
            rt.m_GameObject = go;
            rt.m_LocalRotation = old.m_LocalRotation;
            rt.m_LocalScale = old.m_LocalScale;
            rt.m_Parent = old.m_Parent;
            if (old.m_Parent != null)
            {
                List<Transform> siblings = old.m_Parent.m_Children;
                siblings[siblings.IndexOf(old)] = rt;
            }
            foreach (Transform child in old.m_Children)
            {
                child.m_Parent = rt;
                rt.m_Children.Add(child);
            }
            old.m_Children.Clear();
            old.m_Parent = null;
            old.m_Destroyed = true;
            go.m_Components[go.m_Components.IndexOf(old)] = rt;
            go.m_Transform = rt;
            rt.localPosition = localPosition;
            return rt;
        }

        // ---- Messages ----

        internal static void Send(Object target, ScriptMessages.Message message, object argument)
        {
            if (message == null)
            {
                return;
            }
            object result;
            try
            {
                object[] args = message.takesArgument ? new object[] { argument } : null;
                result = message.method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e, target);
                return;
            }
            // Any message whose method returns an IEnumerator is started as a coroutine here,
            // including Update and LateUpdate, which Unity refuses to run as coroutines. On an
            // inactive or destroyed object, the returned routine is silently dropped rather than
            // reported.
            if (result is IEnumerator routine && target is MonoBehaviour behaviour && !behaviour.m_Destroyed && behaviour.m_GameObject != null && behaviour.m_GameObject.activeInHierarchy)
            {
                CoroutineScheduler.Start(behaviour, routine);
            }
        }

        private static void InvokeStatic(MethodInfo method)
        {
            try
            {
                method.Invoke(null, BindingFlags.DoNotWrapExceptions, null, null, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        // ---- Activation ----

        // Active in hierarchy, inside a scene, and not being destroyed.
        internal static bool IsActiveInScene(GameObject go)
        {
            if ((object)go == null || go.m_Destroyed)
            {
                return false;
            }
            GameObject root = go;
            for (GameObject g = go; g != null; g = g.parentObject)
            {
                if (!g.m_ActiveSelf || g.m_Dying)
                {
                    return false;
                }
                root = g;
            }
            return root.m_Scene != null;
        }

        internal static void SyncHierarchy(GameObject go)
        {
            if (go.m_Destroyed)
            {
                return;
            }
            foreach (Component component in go.m_Components.ToArray())
            {
                if (component is MonoBehaviour behaviour && (object)behaviour.m_GameObject == go)
                {
                    SyncBehaviour(behaviour);
                }
            }
            List<Transform> children = go.m_Transform.m_Children;
            if (children.Count == 0)
            {
                return;
            }
            foreach (Transform child in children.ToArray())
            {
                if ((object)child.m_Parent == go.m_Transform)
                {
                    SyncHierarchy(child.m_GameObject);
                }
            }
        }

        // Brings a script to the state its object asks for: Awake once when first active, OnEnable/OnDisable on changes.
        internal static void SyncBehaviour(MonoBehaviour behaviour)
        {
            if (behaviour.m_Destroyed)
            {
                return;
            }
            GameObject go = behaviour.m_GameObject;
            bool live = IsActiveInScene(go);
            bool canRaise = s_SuspendDepth == 0;
            if (live && canRaise && !behaviour.m_Awoken)
            {
                behaviour.m_Awoken = true;
                s_Behaviours.Add(behaviour);
                Send(behaviour, behaviour.messages.Awake, null);
                if (behaviour.m_Destroyed)
                {
                    return;
                }
                live = IsActiveInScene(go);
            }
            bool wantEnabled = live && behaviour.m_Enabled && behaviour.m_Awoken;
            if (wantEnabled && !behaviour.m_Live && canRaise)
            {
                behaviour.m_Live = true;
                if (!behaviour.m_Started && !behaviour.m_StartQueued)
                {
                    behaviour.m_StartQueued = true;
                    s_PendingStart.Add(behaviour);
                }
                Send(behaviour, behaviour.messages.OnEnable, null);
            }
            else if (!wantEnabled && behaviour.m_Live)
            {
                behaviour.m_Live = false;
                Send(behaviour, behaviour.messages.OnDisable, null);
            }
            if (!live)
            {
                CoroutineScheduler.StopAll(behaviour);
            }
        }

        // ---- Frame phases ----

        internal static void RunPendingStarts()
        {
            if (s_PendingStart.Count == 0)
            {
                return;
            }
            MonoBehaviour[] pending = s_PendingStart.ToArray();
            s_PendingStart.Clear();
            foreach (MonoBehaviour behaviour in pending)
            {
                if (behaviour.m_Destroyed || behaviour.m_Started)
                {
                    continue;
                }
                if (!behaviour.m_Live)
                {
                    s_PendingStart.Add(behaviour);
                    continue;
                }
                behaviour.m_StartQueued = false;
                behaviour.m_Started = true;
                Send(behaviour, behaviour.messages.Start, null);
            }
        }

        private static MonoBehaviour[] LiveBehaviours()
        {
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
            return s_Behaviours.ToArray();
        }

        internal static void RunUpdate()
        {
            foreach (MonoBehaviour behaviour in LiveBehaviours())
            {
                if (behaviour.m_Live && behaviour.m_Started && !behaviour.m_Destroyed)
                {
                    Send(behaviour, behaviour.messages.Update, null);
                }
            }
        }

        internal static void RunLateUpdate()
        {
            foreach (MonoBehaviour behaviour in LiveBehaviours())
            {
                if (behaviour.m_Live && behaviour.m_Started && !behaviour.m_Destroyed)
                {
                    Send(behaviour, behaviour.messages.LateUpdate, null);
                }
            }
        }

        internal static void Broadcast(string messageName, bool value)
        {
            foreach (MonoBehaviour behaviour in LiveBehaviours())
            {
                if (behaviour.m_Destroyed || !IsActiveInScene(behaviour.m_GameObject))
                {
                    continue;
                }
                ScriptMessages messages = behaviour.messages;
                Send(behaviour, messageName == "OnApplicationFocus" ? messages.OnApplicationFocus : messages.OnApplicationPause, value);
            }
        }

        internal static int behaviourCount
        {
            get { return s_Behaviours.Count; }
        }

        // ---- Destruction ----

        internal static void DestroyDeferred(Object target, float delay)
        {
            if ((object)target == null || target.m_Destroyed)
            {
                return;
            }
            s_DestroyQueue.Add(new PendingDestroy { target = target, time = Time.timeAsDouble + Math.Max(0f, delay) });
        }

        internal static int pendingDestroyCount
        {
            get { return s_DestroyQueue.Count; }
        }

        internal static void ProcessDestroyQueue()
        {
            bool again = true;
            while (again && s_DestroyQueue.Count > 0)
            {
                again = false;
                double now = Time.timeAsDouble;
                List<Object> due = new List<Object>();
                for (int i = 0; i < s_DestroyQueue.Count; i++)
                {
                    if (s_DestroyQueue[i].time <= now)
                    {
                        due.Add(s_DestroyQueue[i].target);
                        s_DestroyQueue.RemoveAt(i);
                        i--;
                    }
                }
                foreach (Object target in due)
                {
                    DestroyNow(target);
                    again = true;
                }
            }
        }

        internal static void DestroyNow(Object target)
        {
            if ((object)target == null || target.m_Destroyed)
            {
                return;
            }
            if (target is GameObject go)
            {
                DestroyGameObject(go);
            }
            else if (target is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (target is Component component)
            {
                DestroyComponent(component);
            }
            else if (target is ScriptableObject scriptable)
            {
                ScriptMessages messages = ScriptMessages.For(scriptable.GetType());
                Send(scriptable, messages.OnDisable, null);
                Send(scriptable, messages.OnDestroy, null);
                scriptable.m_Destroyed = true;
                s_ScriptableObjects.Remove(scriptable);
            }
            else
            {
                target.m_Destroyed = true;
            }
        }

        private static void DestroyGameObject(GameObject go)
        {
            if (go.m_Dying)
            {
                return;
            }
            go.m_Dying = true;
            SyncHierarchy(go);
            SendOnDestroy(go);
            Transform parent = go.m_Transform.m_Parent;
            if (parent != null)
            {
                parent.m_Children.Remove(go.m_Transform);
                go.m_Transform.m_Parent = null;
            }
            else if (go.m_Scene != null)
            {
                go.m_Scene.roots.Remove(go);
            }
            MarkDestroyed(go);
        }

        private static void SendOnDestroy(GameObject go)
        {
            foreach (Component component in go.m_Components.ToArray())
            {
                if (component is MonoBehaviour behaviour && behaviour.m_Awoken && !behaviour.m_Destroyed)
                {
                    Send(behaviour, behaviour.messages.OnDestroy, null);
                }
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
            {
                SendOnDestroy(child.m_GameObject);
            }
        }

        private static void MarkDestroyed(GameObject go)
        {
            go.m_Destroyed = true;
            s_GameObjects.Remove(go);
            foreach (Component component in go.m_Components)
            {
                if (component is MonoBehaviour behaviour)
                {
                    CoroutineScheduler.StopAll(behaviour);
                    behaviour.m_Live = false;
                }
                component.m_Destroyed = true;
                component.OnDetached();
            }
            foreach (Transform child in go.m_Transform.m_Children)
            {
                MarkDestroyed(child.m_GameObject);
            }
        }

        private static void DestroyComponent(Component component)
        {
            GameObject go = component.m_GameObject;
            if (component is MonoBehaviour behaviour)
            {
                if (behaviour.m_Live)
                {
                    behaviour.m_Live = false;
                    Send(behaviour, behaviour.messages.OnDisable, null);
                }
                if (behaviour.m_Awoken)
                {
                    Send(behaviour, behaviour.messages.OnDestroy, null);
                }
                CoroutineScheduler.StopAll(behaviour);
            }
            if ((object)go != null)
            {
                go.m_Components.Remove(component);
            }
            component.m_Destroyed = true;
            component.OnDetached();
        }

        // ---- Queries ----

        // Components (or GameObjects) of a type on active objects of the loaded scenes, in hierarchy order.
        internal static List<Object> FindSceneObjects(Type type, bool firstOnly)
        {
            List<Object> result = new List<Object>();
            foreach (SceneData scene in s_SceneOrder)
            {
                foreach (GameObject root in scene.roots)
                {
                    CollectActive(root, type, firstOnly, result);
                    if (firstOnly && result.Count > 0)
                    {
                        return result;
                    }
                }
            }
            return result;
        }

        private static void CollectActive(GameObject go, Type type, bool firstOnly, List<Object> result)
        {
            if (!go.m_ActiveSelf || go.m_Destroyed)
            {
                return;
            }
            if (type.IsInstanceOfType(go))
            {
                result.Add(go);
            }
            foreach (Component component in go.m_Components)
            {
                if (type.IsInstanceOfType(component))
                {
                    result.Add(component);
                    if (firstOnly)
                    {
                        return;
                    }
                }
            }
            if (firstOnly && result.Count > 0)
            {
                return;
            }
            foreach (Transform child in go.m_Transform.m_Children)
            {
                CollectActive(child.m_GameObject, type, firstOnly, result);
                if (firstOnly && result.Count > 0)
                {
                    return;
                }
            }
        }

        // Every live object of a type, active or not, in scenes or not (Resources.FindObjectsOfTypeAll).
        internal static List<Object> FindAllObjects(Type type)
        {
            List<Object> result = new List<Object>();
            foreach (GameObject go in s_GameObjects)
            {
                if (go.m_Destroyed)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    result.Add(go);
                }
                foreach (Component component in go.m_Components)
                {
                    if (type.IsInstanceOfType(component))
                    {
                        result.Add(component);
                    }
                }
            }
            foreach (ScriptableObject scriptable in s_ScriptableObjects)
            {
                if (type.IsInstanceOfType(scriptable))
                {
                    result.Add(scriptable);
                }
            }
            return result;
        }

        internal static GameObject FindGameObject(string name)
        {
            if (name == null)
            {
                return null;
            }
            string[] parts = name.Split('/');
            bool rooted = name.StartsWith("/", StringComparison.Ordinal);
            List<string> path = new List<string>();
            foreach (string part in parts)
            {
                if (part.Length > 0)
                {
                    path.Add(part);
                }
            }
            if (path.Count == 0)
            {
                return null;
            }
            foreach (SceneData scene in s_SceneOrder)
            {
                foreach (GameObject root in scene.roots)
                {
                    GameObject found = FindByPath(root, path, rooted);
                    if ((object)found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        private static GameObject FindByPath(GameObject go, List<string> path, bool rooted)
        {
            if (!go.m_ActiveSelf || go.m_Destroyed)
            {
                return null;
            }
            if (go.name == path[path.Count - 1] && MatchesAncestors(go, path, rooted))
            {
                return go;
            }
            foreach (Transform child in go.m_Transform.m_Children)
            {
                GameObject found = FindByPath(child.m_GameObject, path, rooted);
                if ((object)found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private static bool MatchesAncestors(GameObject go, List<string> path, bool rooted)
        {
            GameObject current = go;
            for (int i = path.Count - 2; i >= 0; i--)
            {
                current = current.parentObject;
                if ((object)current == null || current.name != path[i])
                {
                    return false;
                }
            }
            return !rooted || current.m_Transform.m_Parent == null;
        }

        // ---- Startup and reset ----

        internal static void RunStartupMethods(Assembly assembly)
        {
            RuntimeInitializeLoadType[] order =
            {
                RuntimeInitializeLoadType.SubsystemRegistration,
                RuntimeInitializeLoadType.AfterAssembliesLoaded,
                RuntimeInitializeLoadType.BeforeSplashScreen,
                RuntimeInitializeLoadType.BeforeSceneLoad,
            };
            List<KeyValuePair<MethodInfo, RuntimeInitializeLoadType>> methods = new List<KeyValuePair<MethodInfo, RuntimeInitializeLoadType>>();
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = Array.FindAll(e.Types, t => t != null);
            }
            foreach (Type type in types)
            {
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    RuntimeInitializeOnLoadMethodAttribute attribute = (RuntimeInitializeOnLoadMethodAttribute)Attribute.GetCustomAttribute(method, typeof(RuntimeInitializeOnLoadMethodAttribute));
                    if (attribute != null && method.GetParameters().Length == 0)
                    {
                        methods.Add(new KeyValuePair<MethodInfo, RuntimeInitializeLoadType>(method, attribute.loadType));
                    }
                }
            }
            foreach (RuntimeInitializeLoadType loadType in order)
            {
                foreach (KeyValuePair<MethodInfo, RuntimeInitializeLoadType> entry in methods)
                {
                    if (entry.Value == loadType)
                    {
                        InvokeStatic(entry.Key);
                    }
                }
            }
            // AfterSceneLoad methods are only held here and run after the next scene load that
            // goes through the load queue, so they never run if no load is queued. Unity runs them
            // after the first scene has loaded at startup.
            foreach (KeyValuePair<MethodInfo, RuntimeInitializeLoadType> entry in methods)
            {
                if (entry.Value == RuntimeInitializeLoadType.AfterSceneLoad)
                {
                    s_AfterSceneLoadMethods.Add(entry.Key);
                }
            }
        }

        internal static void ResetAll()
        {
            s_LoadQueue.Clear();
            s_DestroyQueue.Clear();
            foreach (SceneData scene in s_SceneOrder.ToArray())
            {
                foreach (GameObject root in scene.roots.ToArray())
                {
                    DestroyNow(root);
                }
            }
            foreach (GameObject go in new List<GameObject>(s_GameObjects))
            {
                if (!go.m_Destroyed && go.m_Transform.m_Parent == null)
                {
                    DestroyNow(go);
                }
            }
            foreach (ScriptableObject scriptable in new List<ScriptableObject>(s_ScriptableObjects))
            {
                DestroyNow(scriptable);
            }
            s_GameObjects.Clear();
            s_ScriptableObjects.Clear();
            s_Behaviours.Clear();
            s_PendingStart.Clear();
            s_DestroyQueue.Clear();
            s_LoadQueue.Clear();
            s_AfterSceneLoadMethods.Clear();
            CoroutineScheduler.Clear();
            s_Scenes.Clear();
            s_SceneOrder.Clear();
            s_DontDestroyScene = null;
            s_LoadingScene = null;
            s_SuspendDepth = 0;
            s_ActiveScene = CreateScene("");
        }
    }
}
