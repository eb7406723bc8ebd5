// Stand-in for UnityEngine.Canvas, CanvasGroup and CanvasRenderer (Unity engine, UI module): no drawing; they hold the values the game sets.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        /// <summary>
        /// Empty here; in Unity it makes every canvas update its content at once.
        /// </summary>
        public static void ForceUpdateCanvases()
        {
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        private float m_Alpha = 1f;
        private bool m_Interactable = true;
        private bool m_BlocksRaycasts = true;
        private bool m_IgnoreParentGroups;

        public float alpha
        {
            get { return m_Alpha; }
            set { m_Alpha = value < 0f ? 0f : value > 1f ? 1f : value; }
        }

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public bool blocksRaycasts
        {
            get { return m_BlocksRaycasts; }
            set { m_BlocksRaycasts = value; }
        }

        public bool ignoreParentGroups
        {
            get { return m_IgnoreParentGroups; }
            set { m_IgnoreParentGroups = value; }
        }
    }

    public sealed class CanvasRenderer : Component
    {
        private bool m_CullTransparentMesh;
        private float m_Alpha = 1f;

        public bool cullTransparentMesh
        {
            get { return m_CullTransparentMesh; }
            set { m_CullTransparentMesh = value; }
        }

        public void SetAlpha(float alpha)
        {
            m_Alpha = alpha;
        }

        public float GetAlpha()
        {
            return m_Alpha;
        }
    }
}
