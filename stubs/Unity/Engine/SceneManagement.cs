// Stand-in for UnityEngine.SceneManagement (Unity engine): Scene handles and SceneManager.LoadScene, which unloads the old scene at the end of the frame and asks the host (EngineHost.SceneLoader) to build the new one.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1,
    }

    public struct Scene : IEquatable<Scene>
    {
        private readonly int m_Handle;

        internal Scene(int handle)
        {
            m_Handle = handle;
        }

        public int handle
        {
            get { return m_Handle; }
        }

        public string name
        {
            get
            {
                SceneData data = Runtime.GetScene(m_Handle);
                return data != null ? data.name : null;
            }
        }

        public bool isLoaded
        {
            get
            {
                SceneData data = Runtime.GetScene(m_Handle);
                return data != null && data.isLoaded;
            }
        }

        public int rootCount
        {
            get
            {
                SceneData data = Runtime.GetScene(m_Handle);
                return data != null ? data.roots.Count : 0;
            }
        }

        public bool IsValid()
        {
            return Runtime.GetScene(m_Handle) != null;
        }

        public GameObject[] GetRootGameObjects()
        {
            SceneData data = Runtime.GetScene(m_Handle);
            // Unlike Unity, which throws an ArgumentException for a scene that is not loaded, this
            // stub gives an empty array for an unknown handle and does not check isLoaded.
            return data != null ? data.roots.ToArray() : new GameObject[0];
        }

        public bool Equals(Scene other)
        {
            return m_Handle == other.m_Handle;
        }

        public override bool Equals(object other)
        {
            return other is Scene scene && Equals(scene);
        }

        public override int GetHashCode()
        {
            return m_Handle;
        }

        public static bool operator ==(Scene lhs, Scene rhs)
        {
            return lhs.m_Handle == rhs.m_Handle;
        }

        public static bool operator !=(Scene lhs, Scene rhs)
        {
            return lhs.m_Handle != rhs.m_Handle;
        }
    }

    public class SceneManager
    {
        public static int sceneCount
        {
            get { return Runtime.sceneCount; }
        }

        public static Scene GetActiveScene()
        {
            SceneData active = Runtime.activeScene;
            return new Scene(active != null ? active.handle : 0);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            Runtime.QueueSceneLoad(sceneName, mode);
        }
    }
}
