/*
 * Holds one part of an axie or monster. It stores the chosen skill and level indices and caches
 * the resolved skill template in axieSkill, with calculated marking that cache as valid.
 * SetSkillSelection clears the flag when the selection changes, and RecalculateAxieSkillBase
 * clears it and resolves again. GetAxieSkillBase resolves lazily: monsters by their own id and
 * level, others by a part id from SkillDescHelper or by the morph part. A failed lookup logs an
 * error and is cached as null.
 */
using System;
using UnityEngine;


[Serializable]
public class Part
{
    public string id;
    /// <summary>
    /// level and evoLevel start at 1 and act as fallbacks when levelIndex or skillIndex is 0.
    /// </summary>
    public int level = 1;
    public int evoLevel = 1;
    public string name;
    public int exp;
    public string type;
    public int skillIndex;
    public int levelIndex;
    public bool calculated;
    public string morphPartId;

    public PartBase partBase;
    public AxieSkill axieSkill;

    /// <summary>
    /// Always builds a fresh axieSkill from the given indices but leaves calculated untouched. If
    /// calculated is already true, later GetAxieSkillBase calls return this result.
    /// </summary>
    public AxieSkillBase GetStaticAxieSkillBase(int levelIndex, int skillIndex){
        this.axieSkill = new AxieSkill();
        this.axieSkill.onCooldown = false;
        AxieSkillBase axieSkillBase = AxieDatabaseHelper.GetAxieSkillBase(AxieDatabaseHelper.GetPartBase(SkillDescHelper.GetPartId(this.id, skillIndex)), levelIndex);
        if(axieSkillBase == null)
        {
            Debug.LogError("Have you forgotten to resync database in Editor?");
        }
        this.axieSkill.axieSkillBase = axieSkillBase;
        return axieSkillBase;
    }

    public AxieSkillBase RecalculateAxieSkillBase(bool isMonster)
    {
        calculated = false;
        return GetAxieSkillBase(isMonster);
    }

    public AxieSkillBase GetAxieSkillBase(bool isMonster){
        // Index 4 picks the morph skill. Without a morph part, a non-monster falls back to index 0
        // and the cache is cleared.
        if (!isMonster && skillIndex == 4 && string.IsNullOrWhiteSpace(morphPartId))
        {
            skillIndex = 0;
            calculated = false;
        }

        if(!this.calculated){
            if(isMonster){
                return GetMonsterSkillBase();
            }else{
                this.axieSkill = new AxieSkill();
                this.axieSkill.onCooldown = false;
                // The morph part is used only when morphPartId is set and the index is 0 or 4.
                bool isMorph = StringUtil.IsNotBlank(morphPartId) && (skillIndex == 0 || skillIndex == 4);
                // Zero indices fall back to the stored values; for example, with skillIndex 0,
                // evoLevel 2 and levelIndex 0, the part id comes from GetPartId(id, 2) and the
                // level from level.
                int skillIndexInt = skillIndex > 0 ? skillIndex : evoLevel;
                int levelInt = levelIndex > 0 ? levelIndex : level;
                AxieSkillBase axieSkillBase = AxieDatabaseHelper.GetAxieSkillBase(
                        AxieDatabaseHelper.GetPartBase(
                            isMorph ? morphPartId : SkillDescHelper.GetPartId(this.id, skillIndexInt)
                        ), levelInt
                    );
                if(axieSkillBase == null)
                {
                    Debug.LogError("Have you forgotten to resync database in Editor?");
                }
                this.axieSkill.axieSkillBase = axieSkillBase;
                // The flag is set even when the lookup returned null, so a missing template is not
                // looked up again until the selection changes.
                this.calculated = true;
            }
        }

        return this.axieSkill.axieSkillBase;
    }

    /// <summary>
    /// Monsters ignore skillIndex and levelIndex. Their template comes from the part's own id and
    /// level.
    /// </summary>
    public AxieSkillBase GetMonsterSkillBase(){
        if(!this.calculated){
            this.axieSkill = new AxieSkill();
            this.axieSkill.onCooldown = false;
            AxieSkillBase axieSkillBase = AxieDatabaseHelper.GetAxieSkillBase(
                    AxieDatabaseHelper.GetPartBase(
                        this.id
                    ), level
                );
            if(axieSkillBase == null)
            {
                Debug.LogError("Have you forgotten to resync database in Editor?");
            }
            this.axieSkill.axieSkillBase = axieSkillBase;
            this.calculated = true;
        }

        return this.axieSkill.axieSkillBase;
    }

    /// <summary>
    /// Applies the same morph fallback as GetAxieSkillBase. The cache is cleared only when an index
    /// actually changes, so repeating the same selection keeps the resolved skill.
    /// </summary>
    public void SetSkillSelection(int skillIndex, int levelIndex){
        if (skillIndex == 4 && string.IsNullOrWhiteSpace(morphPartId))
        {
            skillIndex = 0;
        }

        if(this.skillIndex != skillIndex || this.levelIndex != levelIndex){
            this.calculated = false;
            this.skillIndex = skillIndex;
            this.levelIndex = levelIndex;
        }
    }
}
