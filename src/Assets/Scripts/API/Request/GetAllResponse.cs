/*
 * Describes the reply of a bulk fetch: a result code and message wrapped around one payload that
 * carries many base-data tables at once. GetAllResponse holds the status, and GetAllResponseData
 * holds one typed list wrapper per table as separate fields rather than one shared collection.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class GetAllResponse
{
    public string resultCode;
    public string resultMessage;
    public GetAllResponseData data;
}


/// <summary>
/// Each field is a list wrapper object, not an array, so a table is reached through its wrapper,
/// for example listGymBases.items for gym bases or listManaCoreBases.items for mana cores.
/// </summary>
[Serializable]
public class GetAllResponseData
{
    public AxieBaseObjList listAxieBases;
    public PartBaseObjList listPartBases;
    public AxieSkillBaseObjList listSkillBases;
    public ActiveSkillEffectBaseObjList listActiveSkillEffectBases;
    public PassiveSkillEffectBaseObjList listPassiveSkillEffectBases;
    public TriggerSkillEffectBaseObjList listTriggerSkillEffectBases;
    public AxieStageBaseObjList listStages;
    public MonsterObjList listMonsters;
    public GymBaseObjList listGymBases;
    public ItemBaseObjList listItemBases;
    public OfferBaseObjList listOfferBases;
    public PrimalCoreBaseObjList listPrimalCoreBases;
    public ManaCoreBaseObjList listManaCoreBases;
    public QuestBaseObjList listQuestBases;
    public StarterAxieObjList listStarterAxies;
    public NewsEntryObjList newsEntriesByTypeAndSequence;
    public SeasonEntryObjList listSeasonEntries;
    public ProfileIconBaseObjList listProfileIconBases;
    public MetaBaseObjList listMetaBases;
    public LandBaseObjList listLandBases;
    public AccessoryBaseObjList listAccessoryBases;
    public PrimalEnchantBaseObjList listPrimalEnchantBases;
    public ScrollBaseObjList listScrollBases;
    public BossRaidBaseObjList listBossRaidBases;
}
