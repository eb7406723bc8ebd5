/*
 * Unity asset holding a class, affinity, sprite, colour and four stat sets (base, add, evo and
 * spirit) for health, speed, skill and morale, plus stamina and heart. It does no arithmetic: each
 * set is stored in its own fields and is combined nowhere in this class.
 */
using UnityEngine;

[System.Serializable]
public class AxieBase : ScriptableObject
{
    /// <summary>
    /// A nested base object kept next to the flat fields; nothing in this class syncs the two.
    /// </summary>
    public AxieBaseObj baseObj;
    public string id;
    public AxieClass axieClass;
    public int baseHealth;
	public int baseSpeed;
	public int baseSkill;
	public int baseMorale;
	public AxieGemType baseAffinity;
	public Sprite classSprite;
	public Color baseColor;
	public int addHealth;
    public int addSpeed;
    public int addSkill;
    public int addMorale;
	public int evoHealth;
	public int evoSpeed;
    public int evoSkill;
    public int evoMorale;
	public int spiritBaseHealth;
	public int spiritBaseSpeed;
	public int spiritBaseSkill;
	public int spiritBaseMorale;
    public int spiritAddHealth;
    public int spiritAddSpeed;
    public int spiritAddSkill;
    public int spiritAddMorale;
    public int baseStamina;
    public int baseHeart;
}
