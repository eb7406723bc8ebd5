/*
 * Response shape whose data field holds one slot per create or list operation, each reading back
 * either a created id or a list of parts, monsters or stages.
 */
using System;

[Serializable]
public class ResponseHolder
{
    public ResultHolder data;
}

[Serializable]
public class ResultHolder
{
    public IdHolder createAxieBase;
    public IdHolder createPartBase;
    public IdHolder createSkillBase;
    public IdHolder createActiveSkillEffectBase;
    public IdHolder createPassiveSkillEffectBase;
    public IdHolder createTriggerSkillEffectBase;
    public IdHolder createMonster;
    public IdHolder createStage;
    public IdHolder createStageMonster;
    public PartBaseObjList listPartBases;
    public MonsterObjList listMonsters;
    public AxieStageBaseObjList listStages;
}
