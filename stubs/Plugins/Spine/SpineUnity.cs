// Stand-in for the spine-unity runtime (Spine.Unity): a SkeletonGraphic UI component holding an empty Skeleton and its AnimationState.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Spine.Unity
{
    public class SkeletonDataAsset : ScriptableObject
    {
    }

    public class SkeletonGraphic : MaskableGraphic
    {
        public SkeletonDataAsset skeletonDataAsset;

        // Runtime state, rebuilt by a copy's own Awake rather than copied.
        [NonSerialized]
        private Skeleton skeleton;
        [NonSerialized]
        private AnimationState state;

        public Skeleton Skeleton
        {
            get { return skeleton; }
        }

        public AnimationState AnimationState
        {
            get { return state; }
        }

        protected override void Awake()
        {
            base.Awake();
            Initialize(false);
        }

        public void Initialize(bool overwrite)
        {
            if (skeleton != null && !overwrite)
            {
                return;
            }
            // Built without reading skeletonDataAsset, even when it is null; spine-unity returns
            // early for a null asset and otherwise builds from its data.
            skeleton = new Skeleton();
            state = new AnimationState();
        }

        public virtual void Update()
        {
            if (state != null)
            {
                state.Update(Time.deltaTime);
            }
        }

        public static SkeletonGraphic NewSkeletonGraphicGameObject(SkeletonDataAsset skeletonDataAsset, Transform parent, Material material)
        {
            GameObject go = new GameObject("New Spine GameObject", typeof(RectTransform));
            go.transform.SetParent(parent, false);
            SkeletonGraphic graphic = go.AddComponent<SkeletonGraphic>();
            graphic.skeletonDataAsset = skeletonDataAsset;
            graphic.material = material;
            graphic.Initialize(false);
            return graphic;
        }
    }
}
