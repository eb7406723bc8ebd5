// Stand-in for UnityEngine.Camera (Unity engine): no rendering; screen coordinates map to world coordinates one to one, so a host taps world points.
namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        private bool m_Orthographic = true;
        private float m_OrthographicSize = 5f;

        // The enabled camera tagged "MainCamera"; when the scene has none, a default orthographic one is made.
        public static Camera main
        {
            get
            {
                foreach (Object found in Runtime.FindSceneObjects(typeof(Camera), false))
                {
                    Camera camera = (Camera)found;
                    if (camera.enabled && camera.gameObject.CompareTag("MainCamera"))
                    {
                        return camera;
                    }
                }
                GameObject go = new GameObject("Main Camera");
                go.tag = "MainCamera";
                return go.AddComponent<Camera>();
            }
        }

        public bool orthographic
        {
            get { return m_Orthographic; }
            set { m_Orthographic = value; }
        }

        public float orthographicSize
        {
            get { return m_OrthographicSize; }
            set { m_OrthographicSize = value; }
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return position;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return position;
        }
    }
}
