/*
 * Serializable record of an axie base's stats: base, per-level, evolution and spirit values for
 * health, speed, skill and morale, plus stamina and heart. ConvertToBase turns it into an AxieBase
 * ScriptableObject. Class and affinity arrive as strings and are parsed into enums there.
 */
using System;
using UnityEngine;

[Serializable]
public class AxieBaseObj
{
  public string id;
  public string axieClass;
  public int baseHealth;
  public int baseSpeed;
  public int baseSkill;
  public int baseMorale;
  public string baseAffinity;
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
  public PartBaseObjList partBases;
  /// <summary>
  /// reference supplies baseColor and classSprite, which this record lacks, and must be non-null.
  /// The result links back to this record through baseObj; partBases is not copied onto it.
  /// </summary>
  public AxieBase ConvertToBase(AxieBase reference)
  {
    AxieBase axieBase = ScriptableObject.CreateInstance<AxieBase>();
    axieBase.baseObj = this;
    axieBase.id = this.id;
    // Both parses ignore case. A null or unknown name throws, which aborts the whole conversion.
    var axieClass = (AxieClass)System.Enum.Parse(typeof(AxieClass), this.axieClass, true);
    axieBase.axieClass = axieClass;
    axieBase.baseAffinity = (AxieGemType)System.Enum.Parse(typeof(AxieGemType), this.baseAffinity, true);
    axieBase.baseHealth = this.baseHealth;
    axieBase.baseSpeed = this.baseSpeed;
    axieBase.baseSkill = this.baseSkill;
    axieBase.baseMorale = this.baseMorale;
    axieBase.addHealth = this.addHealth;
    axieBase.addSpeed = this.addSpeed;
    axieBase.addSkill = this.addSkill;
    axieBase.addMorale = this.addMorale;
    axieBase.evoHealth = this.evoHealth;
    axieBase.evoSpeed = this.evoSpeed;
    axieBase.evoSkill = this.evoSkill;
    axieBase.evoMorale = this.evoMorale;
    axieBase.baseStamina = this.baseStamina;
    axieBase.baseHeart = this.baseHeart;
    axieBase.spiritBaseHealth = this.spiritBaseHealth;
    axieBase.spiritBaseSpeed = this.spiritBaseSpeed;
    axieBase.spiritBaseSkill = this.spiritBaseSkill;
    axieBase.spiritBaseMorale = this.spiritBaseMorale;
    axieBase.spiritAddHealth = this.spiritAddHealth;
    axieBase.spiritAddSpeed = this.spiritAddSpeed;
    axieBase.spiritAddSkill = this.spiritAddSkill;
    axieBase.spiritAddMorale = this.spiritAddMorale;
    axieBase.baseColor = reference.baseColor;
    axieBase.classSprite = reference.classSprite;
    return axieBase;
  }
}
