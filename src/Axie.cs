/*
 * Serializable axie record that carries stats, parts and attached items, and derives gameplay data
 * from them. Clone copies it with fresh Part objects. SetSkill and the level setters change
 * per-part skill and level state, and ConvertToMonster builds a Monster asset. The passive getters
 * and GetSkillRequirement combine the skill base of every part. All of them except
 * GetSkillRequirement then add the attached meta.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

[System.Serializable]
public class Axie
{
    public string id;
    public string type;
    public string name;
    public string image;
    public string newGenes;
    public int level = 1;
    public int exp;
    public int mastery;
    public int spiritGrade;
    public int tier;
    public int gainedAxp;
    public int remainAxp;
    public int axpCap;
    public bool isMonster;
    public bool isBoss;
    public int turns = 1;
    public string config;
    public float bossModifier;
    public Sprite imageSprite;
    public Part[] parts;
    public AxieBase axieBase;
    public EquipmentInstance[] equipmentInstances;
    public string primalEffectId;
    public string primalEnchantKey;
    public string manaCoreEffectBaseId;
    public AccountItemObj manaCoreAccountItem;
    public PrimalCore primalCore;
    public ManaCoreObj manaCore;
    public AccountItemObj metaAccountItem;
    public Meta meta;
    
	/// <summary>
	/// Only parts are rebuilt as new objects, each taking eight part fields; axieBase,
	/// equipmentInstances, the item and core objects and meta are shared with the source. gainedAxp
	/// and axpCap are not assigned and stay 0.
	/// </summary>
	public Axie Clone()
	{
		Axie axie = new Axie();
        axie.id = this.id;
        axie.type = this.type;
        axie.name = this.name;
        axie.image = this.image;
        axie.newGenes = this.newGenes;
        axie.level = this.level;
        axie.exp = this.exp;
        axie.mastery = this.mastery;
        axie.spiritGrade = this.spiritGrade;
        axie.tier = this.tier;
        axie.remainAxp = this.remainAxp;
        axie.isBoss = this.isBoss;
        axie.isMonster = this.isMonster;
        axie.turns = this.turns;
        axie.config = this.config;
        axie.bossModifier = this.bossModifier;
        axie.imageSprite = this.imageSprite;
        // A null parts array throws here; the loop below fills the new array at the same indexes
        // as the source.
        axie.parts = new Part[this.parts.Length];
        axie.axieBase = this.axieBase;
        
        axie.equipmentInstances = this.equipmentInstances;
        axie.primalEffectId = this.primalEffectId;
        axie.primalEnchantKey = this.primalEnchantKey;
        axie.manaCoreEffectBaseId = this.manaCoreEffectBaseId;
        axie.manaCoreAccountItem = this.manaCoreAccountItem;
        axie.primalCore = this.primalCore;
        axie.manaCore = this.manaCore;
        axie.metaAccountItem = this.metaAccountItem;
        axie.meta = this.meta;

        var iter = 0;
        foreach(var part in parts)
		{
            var test = new Part();
            test.id = part.id;
            test.exp = part.exp;
            test.name = part.name;
            test.type = part.type;
            test.level = part.level;
            test.evoLevel = part.evoLevel;
            test.partBase = part.partBase;
            test.morphPartId = part.morphPartId;
            axie.parts[iter] = test;
            iter++;
        }

        return axie;
	}

    /// <summary>
    /// Expects colon-separated segments in part order, one per part. Each segment is decoded into a
    /// skill and level choice for its part. Fewer segments than parts throws
    /// IndexOutOfRangeException, and extra segments are ignored.
    /// </summary>
    public void SetSkill(string skill)
    {
        // "null" and "" both fall back to six zero segments.
        if (skill.Equals("null")) skill = "00:00:00:00:00:00";
        if (skill.Equals("")) skill = "00:00:00:00:00:00";
        // This local holds the segments and shadows the field, which is why the loop reads
        // this.parts.
        var parts = skill.Split(":");
        for (int i = 0; i < this.parts.Length; i++)
        {
            Part part = this.parts[i];
            SkillSelectionToken token = SkillSelectionCodec.Decode(parts[i]);

            int skillIdx = token.skillIndex;
            // For a part with a non-blank morphPartId, index 0 or 4 becomes 4. Any other index is
            // capped at evoLevel: index 3 with evoLevel 2 gives 2, and 1 stays 1.
            skillIdx = (StringUtil.IsNotBlank(part.morphPartId) && (skillIdx == 0 || skillIdx == 4)) ? 4 : (skillIdx > part.evoLevel ? part.evoLevel : skillIdx);
            int levelIdx = SkillSelectionCodec.ResolveLevelIndex(token.levelIndex, part, this);
            part.SetSkillSelection(skillIdx, levelIdx);
        }
    }

    /// <summary>
    /// Raises levels to the floors and never lowers them: level 3 with baseLevel 5 becomes 5, and a
    /// part at 4 with partLevel 2 stays 4. Each part's axieSkill is nulled, then GetAxieSkillBase
    /// is called and its result discarded.
    /// </summary>
    public void SetMinLevels(int baseLevel, int partLevel)
    {
        this.level = Mathf.Max(baseLevel, this.level);
        foreach (var part in parts)
        {
            part.level = Mathf.Max(part.level, partLevel);
            part.axieSkill = null;
            part.GetAxieSkillBase(this.isMonster);
        }
    }

    /// <summary>
    /// Caps levels the same way: level 7 with baseLevel 5 becomes 5, and a part at 1 with partLevel
    /// 3 stays 1.
    /// </summary>
    public void SetMaxLevels(int baseLevel, int partLevel)
    {
        this.level = Mathf.Min(baseLevel, this.level);
        foreach (var part in parts)
        {
            part.level = Mathf.Min(part.level, partLevel);
            part.axieSkill = null;
            part.GetAxieSkillBase(this.isMonster);
        }
    }

    /// <summary>
    /// Carries only id, type, name, image and level, plus each part's id, name, type and level;
    /// skills, equipment, cores and meta are dropped.
    /// </summary>
    public Monster ConvertToMonster()
    {
        Monster monster = Monster.CreateInstance<Monster>();
        monster.monsterUniqueId = this.id;
        monster.type = this.type;
        monster.monsterName = this.name;
        monster.image = this.image;
        monster.level = this.level;
        monster.parts = new List<MonsterPart>();

        foreach(var part in parts)
		{
            var mPart = new MonsterPart();
            mPart.id = part.id;
            mPart.name = part.name;
            mPart.type = part.type;
            mPart.level = part.level;

            monster.parts.Add(mPart);
        }
        
        return monster;
    }

    /// <summary>
    /// Merges each part's passive buffs into an empty StatModifier in array order, then merges the
    /// meta's.
    /// </summary>
    public StatModifier GetPassiveBuffModifiers()
    {
        StatModifier modifier = new StatModifier();

        foreach(var part in parts)
        {
            modifier.MergeModifier(part.GetAxieSkillBase(this.isMonster).GetPassiveBuffModifiers());
        }

        // Meta counts only when meta, metaObj and metaBaseObj exist and the name is not ""; a null
        // name still passes.
        if(meta != null && meta.metaObj != null && meta.metaObj.metaBaseObj != null && meta.metaObj.metaBaseObj.name != "")
        {
            modifier.MergeModifier(meta.metaObj.GetPassiveBuffModifiers());
        }

        return modifier;
    }

    /// <summary>
    /// Keeps modifiers separate, appending part results in part order and the meta's last.
    /// </summary>
    public List<StatModifier> GetPassiveSelfSwapModifiers()
    {
        List<StatModifier> listModifier = new List<StatModifier>();

        foreach (var part in parts)
        {
            listModifier.AddRange(part.GetAxieSkillBase(this.isMonster).GetPassiveSelfSwapModifiers());
        }

        if(meta != null && meta.metaObj != null && meta.metaObj.metaBaseObj != null && meta.metaObj.metaBaseObj.name != "")
        {
            listModifier.AddRange(meta.metaObj.GetPassiveSelfSwapModifiers());
        }

        return listModifier;
    }

    /// <summary>
    /// Same part-then-meta merge, for debuffs on the enemy.
    /// </summary>
    public StatModifier GetPassiveEnemyDebuffModifiers()
    {
        StatModifier modifier = new StatModifier();

        foreach (var part in parts)
        {
            modifier.MergeModifier(part.GetAxieSkillBase(this.isMonster).GetPassiveEnemyDebuffModifiers());
        }

        if(meta != null && meta.metaObj != null && meta.metaObj.metaBaseObj != null && meta.metaObj.metaBaseObj.name != "")
        {
            modifier.MergeModifier(meta.metaObj.GetPassiveEnemyDebuffModifiers());
        }

        return modifier;
    }

    public BoardModifier GetPassiveBoardModifiers()
    {
        BoardModifier modifier = new BoardModifier();
        
        foreach(var part in parts)
        {
            modifier.MergeModifier(part.GetAxieSkillBase(this.isMonster).GetPassiveBoardModifiers());
        }

        if(meta != null && meta.metaObj != null && meta.metaObj.metaBaseObj != null && meta.metaObj.metaBaseObj.name != "")
        {
            modifier.MergeModifier(meta.metaObj.GetPassiveBoardModifiers());
        }

        return modifier;
    }

    /// <summary>
    /// Merges only the parts' requirements; meta is not consulted.
    /// </summary>
    public BoardModifier GetSkillRequirement()
    {
        BoardModifier modifier = new BoardModifier();

        foreach (var part in parts)
        {
            modifier.MergeModifier(part.GetAxieSkillBase(this.isMonster).GetSkillRequirement());
        }

        return modifier;
    }
}
