/*
 * ScriptableObject asset that ties a monsterId to a Spine skeleton data asset, its material and
 * scale, and the animation names for default, gain, evade, damage, victory, attack and skill.
 */
using Spine.Unity;
using UnityEngine;


public class ChimeraMap : ScriptableObject {
    public string monsterId;
    public SkeletonDataAsset skeletonDataAsset;
    public Material material;
    public float scale;

    public string defaultAnimation;
    public string gainAnimation;
    public string evadeAnimation;

    public string receiveDamageAnimation;
    public string victoryAnimation;

    public string attackAnimation;
    public string skillAnimation;
}
