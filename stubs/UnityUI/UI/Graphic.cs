// Stand-in for UnityEngine.UI.Graphic and MaskableGraphic (Unity UI): hold colour, material and raycast settings; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField]
        protected Material m_Material;

        [SerializeField]
        private Color m_Color = Color.white;

        [SerializeField]
        private bool m_RaycastTarget = true;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public virtual Material material
        {
            // A missing material stays null in this stub, where Unity's getter falls back to
            // defaultMaterial.
            get { return m_Material; }
            set { m_Material = value; }
        }

        public virtual bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }

        // A UI graphic always sits on a RectTransform; one is added if the object was made with a plain Transform.
        public RectTransform rectTransform
        {
            get
            {
                RectTransform rect = transform as RectTransform;
                if (rect == null)
                {
                    rect = gameObject.AddComponent<RectTransform>();
                }
                return rect;
            }
        }

        public CanvasRenderer canvasRenderer
        {
            get
            {
                CanvasRenderer canvasRenderer = GetComponent<CanvasRenderer>();
                if (canvasRenderer == null)
                {
                    canvasRenderer = gameObject.AddComponent<CanvasRenderer>();
                }
                return canvasRenderer;
            }
        }

        /// <summary>
        /// These dirty calls are empty, so nothing is queued, unlike Unity UI, which registers the
        /// graphic for rebuild.
        /// </summary>
        public virtual void SetAllDirty()
        {
        }

        public virtual void SetVerticesDirty()
        {
        }

        public virtual void SetMaterialDirty()
        {
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
        [SerializeField]
        private bool m_Maskable = true;

        public bool maskable
        {
            get { return m_Maskable; }
            set { m_Maskable = value; }
        }
    }
}
