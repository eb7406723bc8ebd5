// Stand-in for Sky Mavis' Axie mixer SDK (SkyMavis.AxieMixer.Unity): genes are not decoded and no art is built; results are blank skeleton assets.
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;

namespace SkyMavis.AxieMixer.Unity
{
    public enum AxieAccessoryType
    {
        UNKNOWN = 0,
        AIR,
        BACK,
        GROUND,
        HIP,
        NECK
    }

    public class Axie2dBuilderResult
    {
        public SkeletonDataAsset skeletonDataAsset;
        public Material sharedGraphicMaterial;
        public Dictionary<string, string> adultCombo;
    }

    public class Axie2dBuilder
    {
        /// <summary>
        /// Here the genesStr, scale and isGraphic arguments are ignored, and adultCombo is only a
        /// copy of meta (empty when meta is null), whereas the SDK builds the skeleton and its
        /// parts from the genes.
        /// </summary>
        public Axie2dBuilderResult BuildSpineFromGene(string axieId, string genesStr, Dictionary<string, string> meta, float scale, bool isGraphic)
        {
            Axie2dBuilderResult result = new Axie2dBuilderResult();
            result.skeletonDataAsset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
            result.skeletonDataAsset.name = axieId;
            result.sharedGraphicMaterial = new Material(Shader.Find("Spine/SkeletonGraphic"));
            result.adultCombo = meta != null ? new Dictionary<string, string>(meta) : new Dictionary<string, string>();
            return result;
        }
    }

    public static class Mixer
    {
        private static Axie2dBuilder builder;

        public static Axie2dBuilder Builder
        {
            get { return builder; }
        }

        public static void Init()
        {
            if (builder == null)
            {
                builder = new Axie2dBuilder();
            }
        }
    }

    public class AutoBlendAnimGraphicController : MonoBehaviour
    {
    }

    public class MysticIdGraphicController : MonoBehaviour
    {
        public string bodyClass;
        public string bodyId;

        public void Init(string bodyClass, string bodyId)
        {
            this.bodyClass = bodyClass;
            this.bodyId = bodyId;
        }
    }

    public class AccessoryGraphicController : MonoBehaviour
    {
        public float scale;
        public List<string> equippedAccessories = new List<string>();

        public void Init(float scale)
        {
            this.scale = scale;
        }

        public void Equip(string accessoryAlias)
        {
            if (!equippedAccessories.Contains(accessoryAlias))
            {
                equippedAccessories.Add(accessoryAlias);
            }
        }
    }
}
