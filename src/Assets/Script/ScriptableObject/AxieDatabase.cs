/*
 * Holds game configuration as a Unity ScriptableObject: tuning constants, filter label/value
 * arrays, and lists of base records for axies, parts, skills, items, quests, cores and so on. Each
 * Resync method builds lookup dictionaries from one of these lists. Unity's built-in serializer
 * does not store Dictionary fields, so the maps are filled by these rebuilds rather than by
 * loading the asset. Every Resync method starts from new dictionaries, so calling it again
 * rebuilds the maps from the current lists instead of adding to them. Some methods throw on
 * duplicate keys, because Dictionary.Add rejects a key that is already present. Others keep the
 * first entry or skip null entries. ResyncGetAllData reads from getAll rather than from a list
 * field, and it depends on its own internal step order.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

public class AxieDatabase : ScriptableObject
{
    /// <summary>
    /// Parallel to partGemSprites: ResyncPartGemSpritesMap pairs element i of this list with sprite
    /// i.
    /// </summary>
    public List<AxieClass> partGemClasses;
    public List<Sprite> partGemSprites;
    public Dictionary<AxieClass, Sprite> partGemSpritesMap;
    public Dictionary<string, PrimalEnchantBaseObj> primalEnchantBasesUniqueKeyMap;
    public Dictionary<string, List<PrimalEnchantBaseObj>> primalEnchantBasesMap;

    public Dictionary<string, ProfileIconBaseObj> profileIconMap;
    public List<ProfileIconBaseObj> globalProfileIconList;
    public List<ProfileIconBaseObj> fullProfileIconList;
    public List<SeasonEntryObj> seasonList;
    public List<NewsEntryObj> newsList;

    public List<ChimeraMap> chimeraList;
    public Dictionary<string, ChimeraMap> chimeraMap;

    public int stageGroupCount = 50;

    public int scrollMergeSpiritDustRequired = 10;
    public int scrollMergeShardRequired = 100000;

    public int maxSpiritGrade = 6;

    public int scrollCraftSpiritScrollRequired = 1;
    public int scrollCraftShardRequired = 100000;
    public int minPriceDelta = 100;

    public int maxMetaGrade = 5;
    public string[] accessoryRarityFilter;
    public string[] accessoryTypeFilter;
    public string[] levelFilter;
    public string[] classFilter;

    public string[] partClassFilterText;
    public AxieClass[] partClassFilterValue;

    public string[] partTypeFilterText;
    public PartType[] partTypeFilterValue;

    public string[] partStageFilterText;
    public int[] partStageFilterValue;

    public string[] activeFilterText;
    public ActiveSkillEffectType[] activeFilterValue;

    public string[] passiveFilterText;
    public PassiveSkillEffectType[] passiveFilterValue;

    public string[] triggerEventFilterText;
    public TriggerEventType[] triggerEventFilterValue;

    public string[] triggerEffectFilterText;
    public ActiveSkillEffectType[] triggerEffectFilterValue;

    public string[] primalEffectFilterText;
    public PrimalEffectType[] primalEffectFilterValue;

    public string[] primalTierFilterText;
    public string[] primalTierFilterValue;

    public string[] primalGradeFilterText;
    public int[] primalGradeFilterValue;
    public string[] manaEffectFilterText;
    public ManaCoreEffectType[] manaEffectFilterValue;
    public string[] manaColorFilterText;
    public string[] manaColorFilterValue;
    public string[] manaGradeFilterText;
    public int[] manaGradeFilterValue;

    public string[] metaEffectFilterText;
    public MetaTraitType[] metaEffectFilterValue;

    public string[] metaTypeFilterText;
    public string[] metaTypeFilterValue;

    public string[] metaGradeFilterText;
    public int[] metaGradeFilterValue;

    public int maxLevel = 40;
    public int maxSeasonLevel = 150;

    public int maxPartLevel = 7;
    public int maxPartEvoLevel = 1;

    public int[] spiritGradeShardRequired;
    public int[] spiritGradeStoneRequiredTierNormal;
    public int[] spiritGradeStoneRequiredTierMedium;
    public int[] spiritGradeStoneRequiredTierHigh;
    public int[] essenceRequiredBySpiritGrade;
    public int[] morphCountBySpiritGrade;
    public int[] maxMorphCountByTier;
    public int[] morphCountByTierAndSpiritGrade;

    public int[] levelExpRequiredMap;
    public int[] seasonExpRequiredMap;

    public int[] partLevelExpRequiredMap;

    public int[] primalGradeDustRequiredMap;
    public int[] primalGradeDustObtainedMap;

    public List<string> listableItemTypeList;
    public List<string> shopCategoryList;
    public List<string> itemCategoryList;
    public List<string> itemRankList;
    public List<string> questCategoryList;
    public List<Sprite> itemRankSpriteList;

    public int maxPrimalGrade = 15;

    public int maxManaCoreGrade = 5;

    /// <summary>
    /// blockAITypeList and blockAITypeMultiplierList are parallel lists.
    /// ResyncBlockAITypeMultiplierMap pairs them by index into blockAITypeMultiplierMap.
    /// </summary>
    public List<BlockAIType> blockAITypeList;
    public List<SkillAIType> skillAITypeList;
    public List<int> blockAITypeMultiplierList;
    public Dictionary<BlockAIType, int> blockAITypeMultiplierMap;

    public List<TeamObj> teamList;

    /// <summary>
    /// Source for ResyncGetAllData. It and its listAxieBases, listPartBases, effect-list and
    /// listSkillBases members must be populated before that call.
    /// </summary>
    public GetAllResponseData getAll;
    public List<AxieBase> axieBaseList;
    public List<AxieBaseObj> axieBaseObjList;

    public Dictionary<AxieClass, AxieBase> axieBaseMap;
    public Dictionary<AxieClass, AxieBaseObj> axieBaseObjMap;
    public Dictionary<string, AxieBaseObj> axieBaseObjIdMap;

    public List<PartBase> partBaseList;
    /// <summary>
    /// partBaseMap and partBaseObjMap are keyed by partId. partBaseObjIdMap is keyed by the
    /// record's own id. partBaseClassMap maps partId to the class of the axie base that owns the
    /// part.
    /// </summary>
    public Dictionary<string, PartBase> partBaseMap;
    public Dictionary<string, PartBaseObj> partBaseObjMap;
    public Dictionary<string, PartBaseObj> partBaseObjIdMap;

    public Dictionary<string, AxieClass> partBaseClassMap;

    public List<MetaBaseObj> metaBaseObjList;
    public List<MetaBaseObj> metaBaseObjCraftableList;
    public Dictionary<string, MetaBaseObj> metaBaseObjMap;
    /// <summary>
    /// Each value is an array indexed by grade, holding one meta base per grade for that type;
    /// slots with no record stay null.
    /// </summary>
    public Dictionary<string, MetaBaseObj[]> metaBaseObjTypeMap;

    public List<AccessoryBaseObj> accessoryBaseObjList;
    public Dictionary<string, AccessoryBaseObj> accessoryBaseObjMap;

    public List<LandBaseObj> landBaseObjList;
    public Dictionary<string, LandBaseObj> landBaseObjMap;

    public List<ScrollBaseObj> scrollBaseObjList;
    /// <summary>
    /// Groups every scroll base that shares a name, so one name can map to several records.
    /// </summary>
    public Dictionary<string, List<ScrollBaseObj>> scrollBaseObjMap;

    public List<BossRaidBaseObj> bossRaidBaseObjList;

    public List<PrimalCoreBaseObj> primalCoreBaseObjList;
    public Dictionary<string, PrimalCoreBaseObj> primalCoreBaseObjMap;
    public Dictionary<string, PrimalEffectBaseObj> primalEffectBaseObjMap;

    public List<ManaCoreBaseObj> manaCoreBaseObjList;
    public Dictionary<string, ManaCoreBaseObj> manaCoreBaseObjMap;
    public Dictionary<string, ManaCoreEffectBaseObj> manaCoreEffectBaseObjMap;

    public List<AxieSkillBase> axieSkillBaseList;
    /// <summary>
    /// Keyed by skillName + "_" + level. axieSkillBaseObjMap instead uses partId + "_" + level.
    /// </summary>
    public Dictionary<string, AxieSkillBase> axieSkillBaseMap;

    public Dictionary<string, List<ActiveSkillEffectBaseObj>> activeSkillEffectBaseObjMap;
    public Dictionary<string, List<PassiveSkillEffectBaseObj>> passiveSkillEffectBaseObjMap;
    public Dictionary<string, List<TriggerSkillEffectBaseObj>> triggerSkillEffectBaseObjMap;
    public Dictionary<string, AxieSkillBaseObj> axieSkillBaseObjMap;

    public List<Axie> monsterList;
    public Dictionary<string, Axie> monsterMap;

    public List<AxieStage> stageList;
    public Dictionary<int, AxieStage> stageMap;

    public List<GymBaseObj> gymBaseObjList;
    public Dictionary<int, GymBaseObj> gymBaseMap;

    public List<ItemBaseObj> itemBaseObjList;
    public Dictionary<string, List<ItemBaseObj>> itemBaseTypeMap;
    public Dictionary<string, ItemBaseObj> itemBaseIdMap;
    /// <summary>
    /// The item type map keeps every item. The id and name maps keep only the first item seen for
    /// each key.
    /// </summary>
    public Dictionary<string, ItemBaseObj> itemBaseNameMap;

    public List<OfferBaseObj> offerBaseObjList;
    public Dictionary<string, OfferBaseObj> offerBaseIdMap;
    /// <summary>
    /// Holds the first offer in list order for each item-base id. Offers without an item-base id
    /// are left out.
    /// </summary>
    public Dictionary<string, OfferBaseObj> offerBaseItemBaseIdMap;

    public List<QuestBaseObj> questBaseObjList;
    public List<string> questTypeList;
    public Dictionary<string, List<QuestBaseObj>> questBaseListByTypeMap;

    public List<ProgressionCampaignQuestObj> progressionCampaignQuestObjList;
    public Dictionary<string, List<ProgressionCampaignQuestObj>> progressionQuestListByCampaignIdMap;

    public List<StarterAxieObj> starterAxieObjList;
    /// <summary>
    /// Groups starter axies by stageUnlock; each list keeps the order of starterAxieObjList.
    /// </summary>
    public Dictionary<int, List<StarterAxieObj>> starterAxieListByStageUnlock;

    public AxieDatabase()
    {

    }

    public string defaultConfig = "2,2,2,2,1";
    public BlockAIType defaultBlockAIType = BlockAIType.Normal;
    public SkillAIType defaultSkillAIType = SkillAIType.Immediate;

    public string getAxieBriefListResponse;
    public string getMonsterBriefListResponse;

    public Dictionary<AxieClass, ItemBaseType> essenceItemBaseTypeByAxieClassMap;

    /// <summary>
    /// Hard-coded class-to-essence table. Classes share essences in pairs, for example Beast and
    /// Bug both give FieryEssence. Dusk, Dawn, Mech and None map to ItemBaseType.None, so a lookup
    /// for these returns None rather than failing with a missing key.
    /// </summary>
    public void ResyncEssenceItemBaseTypeByAxieClassMap()
    {
        essenceItemBaseTypeByAxieClassMap = new Dictionary<AxieClass, ItemBaseType>();

        essenceItemBaseTypeByAxieClassMap.Add(AxieClass.Plant, ItemBaseType.CresenceEssence);
        essenceItemBaseTypeByAxieClassMap.Add(AxieClass.Reptile, ItemBaseType.CresenceEssence);
        essenceItemBaseTypeByAxieClassMap.Add(AxieClass.Beast, ItemBaseType.FieryEssence);
        essenceItemBaseTypeByAxieClassMap.Add(AxieClass.Bug, ItemBaseType.FieryEssence);
        essenceItemBaseTypeByAxieClassMap.Add(AxieClass.Aquatic, ItemBaseType.GlacierEssence);
        essenceItemBaseTypeByAxieClassMap.Add(AxieClass.Bird, ItemBaseType.GlacierEssence);
        essenceItemBaseTypeByAxieClassMap.Add(AxieClass.Dusk, ItemBaseType.None);
        essenceItemBaseTypeByAxieClassMap.Add(AxieClass.Dawn, ItemBaseType.None);
        essenceItemBaseTypeByAxieClassMap.Add(AxieClass.Mech, ItemBaseType.None);
        essenceItemBaseTypeByAxieClassMap.Add(AxieClass.None, ItemBaseType.None);
    }

    /// <summary>
    /// The loop runs partGemClasses.Count times. If partGemSprites is shorter, indexing it throws
    /// ArgumentOutOfRangeException, and any extra sprites are ignored. A class listed twice throws
    /// ArgumentException at Add.
    /// </summary>
    public void ResyncPartGemSpritesMap()
    {
        partGemSpritesMap = new Dictionary<AxieClass, Sprite>();
        for (int i = 0; i < partGemClasses.Count; i++)
        {
            AxieClass c = partGemClasses[i];
            Sprite s = partGemSprites[i];
            partGemSpritesMap.Add(c, s);
        }
    }

    /// <summary>
    /// The count comes from the multiplier list. blockAITypeList must be at least that long, and it
    /// must not repeat a type, or Add throws.
    /// </summary>
    public void ResyncBlockAITypeMultiplierMap()
    {
        blockAITypeMultiplierMap = new Dictionary<BlockAIType, int>();
        for (int i = 0; i < blockAITypeMultiplierList.Count; i++)
        {
            int m = blockAITypeMultiplierList[i];
            BlockAIType t = blockAITypeList[i];
            blockAITypeMultiplierMap.Add(t, m);
        }
    }

    /// <summary>
    /// Keyed by each entry's monsterId; two entries with the same monsterId make Add throw.
    /// </summary>
    public void ResyncChimeraMap()
    {
        chimeraMap = new Dictionary<string, ChimeraMap>();
        foreach (ChimeraMap c in chimeraList)
        {
            chimeraMap.Add(c.monsterId, c);
        }
    }

    /// <summary>
    /// Gets a list for each stageUnlock, creating it on first sight. For example, stageUnlock
    /// values 1, 1, 3 give key 1 with two entries and key 3 with one.
    /// </summary>
    public void ResyncStarterAxieMap()
    {
        starterAxieListByStageUnlock = new Dictionary<int, List<StarterAxieObj>>();
        foreach (StarterAxieObj o in starterAxieObjList)
        {
            if (starterAxieListByStageUnlock.ContainsKey(o.stageUnlock))
            {
                starterAxieListByStageUnlock[o.stageUnlock].Add(o);
            } else
            {
                List<StarterAxieObj> objs = new List<StarterAxieObj>();
                objs.Add(o);
                starterAxieListByStageUnlock.Add(o.stageUnlock, objs);
            }
        }
    }

    /// <summary>
    /// Works in two passes. The first groups quests by type in list order. The second sorts each
    /// group by sequence and appends each type to questTypeList in the dictionary's key enumeration
    /// order. List.Sort is not stable, so quests with equal sequence may change their relative
    /// order.
    /// </summary>
    public void ResyncQuestBaseMap()
    {
        questBaseListByTypeMap = new Dictionary<string, List<QuestBaseObj>>();
        questTypeList = new List<string>();

        foreach (QuestBaseObj o in questBaseObjList)
        {
            if (questBaseListByTypeMap.ContainsKey(o.type))
            {
                questBaseListByTypeMap[o.type].Add(o);
            } else
            {
                List<QuestBaseObj> objs = new List<QuestBaseObj>();
                objs.Add(o);
                questBaseListByTypeMap.Add(o.type, objs);
            }
        }
        // Sorting the value lists does not change the dictionary itself, so enumerating Keys here
        // is allowed.
        foreach (string s in questBaseListByTypeMap.Keys)
        {
            questBaseListByTypeMap[s].Sort((QuestBaseObj o1, QuestBaseObj o2) => o1.sequence.CompareTo(o2.sequence));
            questTypeList.Add(s);
        }
    }

    /// <summary>
    /// More tolerant than the other rebuilds. A null list is replaced with an empty one, and
    /// entries that are null or have no campaignId are skipped instead of throwing.
    /// </summary>
    public void ResyncProgressionQuestMap()
    {
        progressionQuestListByCampaignIdMap = new Dictionary<string, List<ProgressionCampaignQuestObj>>();

        if (progressionCampaignQuestObjList == null)
        {
            progressionCampaignQuestObjList = new List<ProgressionCampaignQuestObj>();
        }

        foreach (ProgressionCampaignQuestObj o in progressionCampaignQuestObjList)
        {
            if (o != null && !string.IsNullOrEmpty(o.campaignId))
            {
                if (progressionQuestListByCampaignIdMap.ContainsKey(o.campaignId))
                {
                    progressionQuestListByCampaignIdMap[o.campaignId].Add(o);
                }
                else
                {
                    List<ProgressionCampaignQuestObj> objs = new List<ProgressionCampaignQuestObj>();
                    objs.Add(o);
                    progressionQuestListByCampaignIdMap.Add(o.campaignId, objs);
                }
            }
        }

        foreach (string s in progressionQuestListByCampaignIdMap.Keys)
        {
            // Orders by day, then by index within a day. For example, (day 2, index 0), (day 1,
            // index 3) and (day 1, index 1) sort to (1,1), (1,3), (2,0).
            progressionQuestListByCampaignIdMap[s].Sort((ProgressionCampaignQuestObj o1, ProgressionCampaignQuestObj o2) =>
            {
                int r = o1.day.CompareTo(o2.day);
                if (r == 0)
                {
                    return o1.index.CompareTo(o2.index);
                }
                return r;
            });
        }
    }

    /// <summary>
    /// Offer ids must be unique, because Add throws on a repeat. The item-base lookup is lenient:
    /// it skips a null item-base id and keeps only the first offer per id.
    /// </summary>
    public void ResyncOfferBaseMap()
    {
        offerBaseIdMap = new Dictionary<string, OfferBaseObj>();
        offerBaseItemBaseIdMap = new Dictionary<string, OfferBaseObj>();
        foreach (OfferBaseObj o in offerBaseObjList)
        {
            offerBaseIdMap.Add(o.id, o);
            if (o.offerBaseItemBaseId != null && !offerBaseItemBaseIdMap.ContainsKey(o.offerBaseItemBaseId))
            {
                offerBaseItemBaseIdMap.Add(o.offerBaseItemBaseId, o);
            }
        }
    }

    /// <summary>
    /// One pass fills three maps. Type grouping keeps every item, while the id and name maps keep
    /// the first item per key and skip later duplicates. A null type, id or name would still throw
    /// ArgumentNullException, since Dictionary rejects null keys.
    /// </summary>
    public void ResyncItemBaseMap()
    {
        itemBaseTypeMap = new Dictionary<string, List<ItemBaseObj>>();
        itemBaseIdMap = new Dictionary<string, ItemBaseObj>();
        itemBaseNameMap = new Dictionary<string, ItemBaseObj>();
        foreach (ItemBaseObj o in itemBaseObjList)
        {
            if (itemBaseTypeMap.ContainsKey(o.type))
            {
                itemBaseTypeMap[o.type].Add(o);
            } else
            {
                List<ItemBaseObj> objs = new List<ItemBaseObj>();
                objs.Add(o);
                itemBaseTypeMap.Add(o.type, objs);
            }
            if (!itemBaseIdMap.ContainsKey(o.id))
            {
                itemBaseIdMap.Add(o.id, o);
            }
            if (!itemBaseNameMap.ContainsKey(o.name))
            {
                itemBaseNameMap.Add(o.name, o);
            }
        }
    }

    /// <summary>
    /// One gym base per level; a repeated level makes Add throw.
    /// </summary>
    public void ResyncGymBaseMap()
    {
        gymBaseMap = new Dictionary<int, GymBaseObj>();
        foreach (GymBaseObj o in gymBaseObjList)
        {
            gymBaseMap.Add(o.level, o);
        }
    }

    /// <summary>
    /// Keyed by stageNo; a repeated stage number makes Add throw.
    /// </summary>
    public void ResyncStageMap()
    {
        stageMap = new Dictionary<int, AxieStage>();
        foreach (AxieStage s in stageList)
        {
            stageMap.Add(s.stageNo, s);
        }
    }

    /// <summary>
    /// Keyed by each monster's id; a repeated id makes Add throw.
    /// </summary>
    public void ResyncMonsterMap()
    {
        monsterMap = new Dictionary<string, Axie>();
        foreach (Axie m in monsterList)
        {
            monsterMap.Add(m.id, m);
        }
    }

    /// <summary>
    /// One base per AxieClass; a second base with the same class makes Add throw.
    /// </summary>
    public void ResyncAxieBaseMaps()
    {
        axieBaseMap = new Dictionary<AxieClass, AxieBase>();
        foreach (AxieBase ax in axieBaseList)
        {
            axieBaseMap.Add(ax.axieClass, ax);
        }
    }

    /// <summary>
    /// Indexes the getAll payload in a fixed order. Axie bases come first, because parts resolve
    /// their class through axieBaseObjIdMap. The three effect groupings come before skills, because
    /// each skill takes its effects from those maps.
    /// </summary>
    public void ResyncGetAllData()
    {
        axieBaseObjMap = new Dictionary<AxieClass, AxieBaseObj>();
        axieBaseObjIdMap = new Dictionary<string, AxieBaseObj>();

        partBaseObjMap = new Dictionary<string, PartBaseObj>();
        partBaseObjIdMap = new Dictionary<string, PartBaseObj>();
        partBaseClassMap = new Dictionary<string, AxieClass>();

        activeSkillEffectBaseObjMap = new Dictionary<string, List<ActiveSkillEffectBaseObj>>();
        passiveSkillEffectBaseObjMap = new Dictionary<string, List<PassiveSkillEffectBaseObj>>();
        triggerSkillEffectBaseObjMap = new Dictionary<string, List<TriggerSkillEffectBaseObj>>();
        axieSkillBaseObjMap = new Dictionary<string, AxieSkillBaseObj>();

        // Enum.Parse with ignoreCase true accepts "plant" or "Plant" alike. An unknown class
        // string throws ArgumentException.
        foreach (AxieBaseObj b in getAll.listAxieBases.items)
        {
            AxieClass inAxieClass = (AxieClass)System.Enum.Parse(typeof(AxieClass), b.axieClass, true);
            axieBaseObjMap.Add(inAxieClass, b);
            axieBaseObjIdMap.Add(b.id, b);
        }

        foreach (PartBaseObj p in getAll.listPartBases.items)
        {
            // Looks up the part's owning axie base by axiebaseID. An id missing from
            // axieBaseObjIdMap throws KeyNotFoundException.
            AxieBaseObj axieB = axieBaseObjIdMap[p.axiebaseID];
            AxieClass inAxieClass = (AxieClass)System.Enum.Parse(typeof(AxieClass), axieB.axieClass, true);
            partBaseObjMap.Add(p.partId, p);
            partBaseObjIdMap.Add(p.id, p);
            partBaseClassMap.Add(p.partId, inAxieClass);
        }

        // Groups effect records by skillbaseID, creating a list on first sight. The passive and
        // trigger loops below follow the same pattern.
        foreach (ActiveSkillEffectBaseObj a in getAll.listActiveSkillEffectBases.items)
        {
            List<ActiveSkillEffectBaseObj> objSkl;
            if (activeSkillEffectBaseObjMap.ContainsKey(a.skillbaseID))
            {
                objSkl = activeSkillEffectBaseObjMap[a.skillbaseID];
                objSkl.Add(a);
            }
            else
            {
                objSkl = new List<ActiveSkillEffectBaseObj>();
                objSkl.Add(a);
                activeSkillEffectBaseObjMap.Add(a.skillbaseID, objSkl);
            }
        }

        foreach (PassiveSkillEffectBaseObj a in getAll.listPassiveSkillEffectBases.items)
        {
            List<PassiveSkillEffectBaseObj> objSkl;
            if (passiveSkillEffectBaseObjMap.ContainsKey(a.skillbaseID))
            {
                objSkl = passiveSkillEffectBaseObjMap[a.skillbaseID];
                objSkl.Add(a);
            }
            else
            {
                objSkl = new List<PassiveSkillEffectBaseObj>();
                objSkl.Add(a);
                passiveSkillEffectBaseObjMap.Add(a.skillbaseID, objSkl);
            }
        }

        foreach (TriggerSkillEffectBaseObj a in getAll.listTriggerSkillEffectBases.items)
        {
            List<TriggerSkillEffectBaseObj> objSkl;
            if (triggerSkillEffectBaseObjMap.ContainsKey(a.skillbaseID))
            {
                objSkl = triggerSkillEffectBaseObjMap[a.skillbaseID];
                objSkl.Add(a);
            }
            else
            {
                objSkl = new List<TriggerSkillEffectBaseObj>();
                objSkl.Add(a);
                triggerSkillEffectBaseObjMap.Add(a.skillbaseID, objSkl);
            }
        }

        // Each skill's partbaseID is matched against the part record id, not partId. The skill's
        // three effect wrappers are replaced with new ones.
        foreach (AxieSkillBaseObj s in getAll.listSkillBases.items)
        {
            PartBaseObj p = partBaseObjIdMap[s.partbaseID];
            string id = s.id;
            // A skill with no effects of a kind gets a zero-length array, never null, so readers
            // can loop over items without a null check. ToArray copies the grouped list into the
            // skill.
            s.activeSkillEffectBases = new ActiveSkillEffectBaseObjList();
            s.passiveSkillEffectBases = new PassiveSkillEffectBaseObjList();
            s.triggerSkillEffectBases = new TriggerSkillEffectBaseObjList();
            if (activeSkillEffectBaseObjMap.ContainsKey(id))
            {
                s.activeSkillEffectBases.items = activeSkillEffectBaseObjMap[id].ToArray();
            }
            else
            {
                s.activeSkillEffectBases.items = new ActiveSkillEffectBaseObj[0];
            }
            if (passiveSkillEffectBaseObjMap.ContainsKey(id))
            {
                s.passiveSkillEffectBases.items = passiveSkillEffectBaseObjMap[id].ToArray();
            }
            else
            {
                s.passiveSkillEffectBases.items = new PassiveSkillEffectBaseObj[0];
            }
            if (triggerSkillEffectBaseObjMap.ContainsKey(id))
            {
                s.triggerSkillEffectBases.items = triggerSkillEffectBaseObjMap[id].ToArray();
            }
            else
            {
                s.triggerSkillEffectBases.items = new TriggerSkillEffectBaseObj[0];
            }

            // The key joins the part's partId and the skill level with an underscore. For example,
            // a partId "p" at level 2 gives "p_2". A second skill for the same part and level
            // makes Add throw.
            axieSkillBaseObjMap.Add(p.partId + "_" + s.level, s);
        }
    }

    /// <summary>
    /// Each partId is logged before it is added, so when a duplicate makes Add throw, the last
    /// logged id is the repeated one.
    /// </summary>
    public void ResyncPartBaseMaps()
    {
        partBaseMap = new Dictionary<string, PartBase>();
        foreach (PartBase p in partBaseList)
        {
            Debug.Log(p.partId);
            partBaseMap.Add(p.partId, p);
        }
    }

    public void ResyncAxieSkillBaseMaps()
    {
        axieSkillBaseMap = new Dictionary<string, AxieSkillBase>();
        foreach (AxieSkillBase s in axieSkillBaseList)
        {
            // For example, skillName "S" at level 3 gives key "S_3". Duplicates throw at Add.
            axieSkillBaseMap.Add(s.skillName + "_" + s.level, s);
        }
    }

    /// <summary>
    /// Indexes cores by name and their effects by effect id across all cores. Each effect object is
    /// stamped with its core's name, so a lookup by effect id alone can find its core. A repeated
    /// core name or effect id throws.
    /// </summary>
    public void ResyncPrimalCoreBaseMaps()
    {
        primalCoreBaseObjMap = new Dictionary<string, PrimalCoreBaseObj>();
        primalEffectBaseObjMap = new Dictionary<string, PrimalEffectBaseObj>();
        foreach (PrimalCoreBaseObj a in primalCoreBaseObjList)
        {
            primalCoreBaseObjMap.Add(a.name, a);

            foreach (PrimalEffectBaseObj o in a.primalEffectBases.items)
            {
                o.primalCoreName = a.name;
                primalEffectBaseObjMap.Add(o.id, o);
            }
        }
    }

    /// <summary>
    /// Tolerates null lists, null or unnamed cores, and null or id-less effects, skipping them.
    /// When names or ids repeat, the first one wins.
    /// </summary>
    public void ResyncManaCoreBaseMaps()
    {
        manaCoreBaseObjMap = new Dictionary<string, ManaCoreBaseObj>();
        manaCoreEffectBaseObjMap = new Dictionary<string, ManaCoreEffectBaseObj>();

        if (manaCoreBaseObjList == null)
        {
            manaCoreBaseObjList = new List<ManaCoreBaseObj>();
        }

        foreach (ManaCoreBaseObj a in manaCoreBaseObjList)
        {
            if (a == null || string.IsNullOrEmpty(a.name))
            {
                continue;
            }

            if (!manaCoreBaseObjMap.ContainsKey(a.name))
            {
                manaCoreBaseObjMap.Add(a.name, a);
            }

            if (a.manaCoreEffectBases != null && a.manaCoreEffectBases.items != null)
            {
                foreach (ManaCoreEffectBaseObj o in a.manaCoreEffectBases.items)
                {
                    if (o == null || string.IsNullOrEmpty(o.id))
                    {
                        continue;
                    }

                    // The core name is written to the effect before the duplicate check. An effect
                    // whose id is already indexed still gets its manaCoreName set but is not
                    // added.
                    o.manaCoreName = a.name;
                    if (!manaCoreEffectBaseObjMap.ContainsKey(o.id))
                    {
                        manaCoreEffectBaseObjMap.Add(o.id, o);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Indexes meta bases by name, collects those with craftable of 1 or more, and files each one
    /// into an array slot by grade under its type.
    /// </summary>
    public void ResyncMetaBaseMaps()
    {
        metaBaseObjMap = new Dictionary<string, MetaBaseObj>();
        metaBaseObjTypeMap = new Dictionary<string, MetaBaseObj[]>();
        metaBaseObjCraftableList = new List<MetaBaseObj>();
        foreach (MetaBaseObj a in metaBaseObjList)
        {
            metaBaseObjMap.Add(a.name, a);
            if (a.craftable >= 1)
            {
                metaBaseObjCraftableList.Add(a);
            }
            if (metaBaseObjTypeMap.ContainsKey(a.type))
            {
                // A later record with the same type and grade overwrites the earlier one. A grade
                // outside 0 to maxMetaGrade throws IndexOutOfRangeException.
                metaBaseObjTypeMap[a.type][a.grade] = a;
            }
            else
            {
                // The array length is maxMetaGrade + 1, so grades 0 through maxMetaGrade fit. With
                // the default of 5, that is 6 slots.
                MetaBaseObj[] m = new MetaBaseObj[maxMetaGrade + 1];
                m[a.grade] = a;
                metaBaseObjTypeMap.Add(a.type, m);
            }
        }
    }

    public void ResyncLandBaseMaps()
    {
        landBaseObjMap = new Dictionary<string, LandBaseObj>();
        foreach (LandBaseObj a in landBaseObjList)
        {
            // Keyed by each land base's key; a repeated key makes Add throw.
            landBaseObjMap.Add(a.key, a);
        }
    }

    public void ResyncScrollBaseMaps()
    {
        scrollBaseObjMap = new Dictionary<string, List<ScrollBaseObj>>();
        foreach (ScrollBaseObj a in scrollBaseObjList)
        {
            // Records that share a name are collected into one list in list order, and nothing is
            // dropped.
            if (scrollBaseObjMap.ContainsKey(a.name))
            {
                scrollBaseObjMap[a.name].Add(a);
            } else
            {
                List<ScrollBaseObj> objs = new List<ScrollBaseObj>();
                objs.Add(a);
                scrollBaseObjMap.Add(a.name, objs);
            }
        }
    }

    public void ResyncAccessoryBaseMaps()
    {
        accessoryBaseObjMap = new Dictionary<string, AccessoryBaseObj>();
        foreach (AccessoryBaseObj a in accessoryBaseObjList)
        {
            // Keyed by each accessory base's key; a repeated key makes Add throw.
            accessoryBaseObjMap.Add(a.key, a);
        }
    }
}
