/*
 * Unity asset type that pairs an id and an effect type with a float factor; it holds data only and
 * has no methods.
 */
using UnityEngine;

public class ActiveSkillEffectBase : ScriptableObject
{
	public string id;
	public ActiveSkillEffectType activeEffectType;
	public float factor;
}
