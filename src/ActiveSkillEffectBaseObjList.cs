/// <summary>
/// Serializable holder for an array of active skill effect records.
/// </summary>
[System.Serializable]
public class ActiveSkillEffectBaseObjList
{
	public ActiveSkillEffectBaseObj[] items;
}
