/// <summary>
/// Carries one serialized active skill effect and turns it into an ActiveSkillEffectBase, parsing
/// its type from text.
/// </summary>
[System.Serializable]
public class ActiveSkillEffectBaseObj
{
	public string id;
	public string skillbaseID;
	public string activeEffectType;
	public float factor;
	public ActiveSkillEffectBase ConvertToBase()
	{
		ActiveSkillEffectBase effectBase = ActiveSkillEffectBase.CreateInstance<ActiveSkillEffectBase>();
		effectBase.activeEffectType = ActiveSkillEffectType.None;
		if (this.activeEffectType != null)
		{
			// The parse is case-sensitive: a null type keeps None, and a name missing from
			// ActiveSkillEffectType throws.
			effectBase.activeEffectType = (ActiveSkillEffectType)System.Enum.Parse(typeof(ActiveSkillEffectType), this.activeEffectType);
		}
		effectBase.factor = this.factor;

		return effectBase;
	}
}
