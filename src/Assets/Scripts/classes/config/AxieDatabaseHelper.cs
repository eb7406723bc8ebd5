/*
 * Keeps one persistent AxieDatabaseHelper alive across scenes and exposes static accessors over
 * its AxieDatabase asset, so other code reads game config through class-level calls. Server config
 * arrives through SetGetAllData, which hands each list to a Set method; most of those copy the
 * items into the database and call the matching Resync method to rebuild lookup maps. Many getters
 * rebuild a map on first use when it is still null, then read from it. Calculators built on these
 * tables sum per-grade costs for spirit stones, dust and essence. Nearly every static member
 * dereferences instance.database, so the first helper's Awake must have run before any call.
 */
using System;
using System.Collections.Generic;
using AxieMixer.Unity;
using UnityEngine;

public class AxieDatabaseHelper : MonoBehaviour
{

    /// <summary>
    /// Highest spirit grade the morph table accepts; grades run from 0 through 6.
    /// </summary>
    private const int MaxMorphSpiritGrade = 6;
    /// <summary>
    /// Highest tier the morph table accepts; tiers run from 1 through 10, with tier 0 read as tier
    /// 1.
    /// </summary>
    private const int MaxMorphTier = 10;
    /// <summary>
    /// Width of one tier row in the flat morph table, one entry per spirit grade from 0 to 6, so
    /// the row for a tier starts at (tier - 1) * 7.
    /// </summary>
    private const int MorphSpiritGradeCount = 7;
    /// <summary>
    /// Singleton reference set by the first Awake; the static methods read through it, and most of
    /// them do not check it for null.
    /// </summary>
    public static AxieDatabaseHelper instance;
    /// <summary>
    /// Data asset holding both the configured tables and the maps that the Set and Resync calls
    /// rebuild at runtime.
    /// </summary>
    public AxieDatabase database;
    /// <summary>
    /// The first helper to wake becomes the singleton, builds the essence type map and survives
    /// scene loads. Any later copy destroys its whole GameObject, so other components on that
    /// object are removed with it.
    /// </summary>
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            // Builds the class-to-essence map that GetItemTypeByAxieClass reads; that lookup has
            // no lazy rebuild of its own, so the map must exist from startup.
            instance.InitialStaticResync();
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void InitialStaticResync()
    {
        instance.database.ResyncEssenceItemBaseTypeByAxieClassMap();
    }

    /// <summary>
    /// Collects a PartBase for each part key except those ending in "-2" or "-3", in the map's
    /// enumeration order. partBaseObjMap is read without a null check, so it must already be built.
    /// </summary>
    public static List<PartBase> GetOriginalPartBaseList()
    {
        var partBaseList = new List<PartBase>();
        foreach (var key in instance.database.partBaseObjMap.Keys)
        {
            if (!(key.EndsWith("-2") || key.EndsWith("-3")))
            {
                var partBase = GetPartBase(key);
                partBaseList.Add(partBase);
            }
        }

        return partBaseList;
    }

    public static Sprite GetPartGemSprite(AxieClass axieClass)
    {
        // The gem sprite map is rebuilt when it is missing or empty. A class that is still absent
        // after the rebuild makes the indexer throw KeyNotFoundException.
        if (instance.database.partGemSpritesMap == null || instance.database.partGemSpritesMap.Count <= 0)
        {
            instance.database.ResyncPartGemSpritesMap();
        }

        return instance.database.partGemSpritesMap[axieClass];
    }

    public static PrimalEnchantBaseObj GetPrimalEnchantBaseByEnchantMetadata(AccountItemMetadataObj enchantMetadata)
    {
        if (enchantMetadata == null)
        {
            return null;
        }

        // Builds the same key shape that SetPrimalEnchantBaseList stores from type and factor, so
        // a metadata value must equal an enchant's type to match. For example, value "X" with
        // factor 2 looks up "X_2". An unset singleton, a missing map or an unknown key all give
        // null.
        var itemUniqueKey = enchantMetadata.value + "_" + $"{enchantMetadata.factor}";
        if (instance != null && instance.database != null && instance.database.primalEnchantBasesUniqueKeyMap != null &&
            instance.database.primalEnchantBasesUniqueKeyMap.ContainsKey(itemUniqueKey))
        {
            return instance.database.primalEnchantBasesUniqueKeyMap[itemUniqueKey];
        }

        return null;
    }

    public static PrimalEnchantBaseObj GetPrimalEnchantBasesByUniqueKey(string uniqueKey)
    {
        // Direct lookup by a prebuilt type_factor key; a null or empty key, an unset database or
        // an unknown key all return null.
        if (!string.IsNullOrEmpty(uniqueKey) && instance != null && instance.database != null &&
            instance.database.primalEnchantBasesUniqueKeyMap != null &&
            instance.database.primalEnchantBasesUniqueKeyMap.ContainsKey(uniqueKey))
        {
            return instance.database.primalEnchantBasesUniqueKeyMap[uniqueKey];
        }

        return null;
    }

    /// <summary>
    /// Returns every enchant sharing this key, in input order, or null when there are none. The map
    /// must already exist, since it is read without a null check.
    /// </summary>
    public static List<PrimalEnchantBaseObj> GetPrimalEnchantBasesByKey(string key)
    {
        if (instance.database.primalEnchantBasesMap.ContainsKey(key))
        {
            return instance.database.primalEnchantBasesMap[key];
        }

        return null;
    }

    public static ProfileIconBaseObj GetProfileIconById(string profileIconId)
    {
        // Exact-id lookup in the map that SetProfileIconList builds; null when the id is absent.
        if (instance.database.profileIconMap.ContainsKey(profileIconId))
        {
            return instance.database.profileIconMap[profileIconId];
        }

        return null;
    }

    public static List<ProfileIconBaseObj> GetGlobalProfileIconList()
    {
        return instance.database.globalProfileIconList;
    }

    /// <summary>
    /// Owned icons come first, in full-list order, filtered through
    /// AxieSessionHelper.HasProfileIcon. Global icons that were not already added follow, so a
    /// global icon the player owns appears once, at its owned position. Each Contains call scans
    /// the growing result list.
    /// </summary>
    public static List<ProfileIconBaseObj> GetGlobalAndAccountProfileIconList()
    {
        var profileIconList = new List<ProfileIconBaseObj>();
        foreach (var profileIconObj in instance.database.fullProfileIconList)
        {
            if (AxieSessionHelper.HasProfileIcon(profileIconObj.profileIconId))
            {
                profileIconList.Add(profileIconObj);
            }
        }

        foreach (var profileIconObj in instance.database.globalProfileIconList)
        {
            if (!profileIconList.Contains(profileIconObj))
            {
                profileIconList.Add(profileIconObj);
            }
        }

        return profileIconList;
    }

    /// <summary>
    /// Replaces all three icon collections from scratch, so entries from an earlier list never mix
    /// with a new one, and a null array leaves them empty. Every icon goes into the full list and
    /// the id map; only icons whose global field equals 1 also go into the global list.
    /// </summary>
    public static void SetProfileIconList(ProfileIconBaseObj[] profileIconList)
    {
        instance.database.globalProfileIconList = new List<ProfileIconBaseObj>();
        instance.database.fullProfileIconList = new List<ProfileIconBaseObj>();
        instance.database.profileIconMap = new Dictionary<string, ProfileIconBaseObj>();
        if (profileIconList != null)
        {
            for (int i = 0; i < profileIconList.Length; i++)
            {
                var profileIconObj = profileIconList[i];
                if (profileIconObj.global == 1)
                {
                    instance.database.globalProfileIconList.Add(profileIconObj);
                }

                instance.database.fullProfileIconList.Add(profileIconObj);
                // Two icons with the same id make Dictionary.Add throw ArgumentException partway
                // through, which leaves the collections only partly filled.
                instance.database.profileIconMap.Add(profileIconObj.profileIconId, profileIconObj);
            }
        }
    }

    /// <summary>
    /// Rebuilds two indexes. primalEnchantBasesMap groups every enchant under its key in input
    /// order, and primalEnchantBasesUniqueKeyMap holds one enchant per type_factor pair.
    /// </summary>
    public static void SetPrimalEnchantBaseList(PrimalEnchantBaseObj[] primalEnchantBaseList)
    {
        instance.database.primalEnchantBasesMap = new Dictionary<string, List<PrimalEnchantBaseObj>>();
        instance.database.primalEnchantBasesUniqueKeyMap = new Dictionary<string, PrimalEnchantBaseObj>();
        if (primalEnchantBaseList != null)
        {
            for (int i = 0; i < primalEnchantBaseList.Length; i++)
            {
                var primalEnchantBaseObj = primalEnchantBaseList[i];

                if (!instance.database.primalEnchantBasesMap.ContainsKey(primalEnchantBaseObj.key))
                {
                    var itemBaseList = new List<PrimalEnchantBaseObj> {primalEnchantBaseObj};
                    instance.database.primalEnchantBasesMap.Add(primalEnchantBaseObj.key, itemBaseList);
                }
                else
                {
                    instance.database.primalEnchantBasesMap[primalEnchantBaseObj.key].Add(primalEnchantBaseObj);
                }

                var itemUniqueKey = primalEnchantBaseObj.type + "_" + $"{primalEnchantBaseObj.factor}";
                // Add throws ArgumentException when two enchants share a type and factor, which
                // stops the rebuild with only the earlier items indexed.
                instance.database.primalEnchantBasesUniqueKeyMap.Add(itemUniqueKey, primalEnchantBaseObj);
            }
        }
    }

    public static List<SeasonEntryObj> GetSeasonList()
    {
        return instance.database.seasonList;
    }

    /// <summary>
    /// Returns the first non-null season, in list order, whose window contains the current local
    /// time. The start is inclusive and the end exclusive, so a season ending at time E no longer
    /// matches at exactly E. An empty list, or no window covering now, returns null.
    /// </summary>
    public static SeasonEntryObj GetActiveSeason()
    {
        List<SeasonEntryObj> seasonEntryList = GetSeasonList();
        if (seasonEntryList.Count > 0)
        {
            foreach (var season in seasonEntryList)
            {
                if (season != null)
                {
                    DateTime startDate = DateUtil.UnixTimeStampToDateTime(season.startDate);
                    DateTime endDate = DateUtil.UnixTimeStampToDateTime(season.endDate);
                    DateTime now = DateTime.Now;
                    if (now >= startDate && now < endDate)
                    {
                        return season;
                    }
                }
            }
        }

        return null;
    }

    public static void SetSeasonList(SeasonEntryObj[] seasonList)
    {
        // Replaces the season list with a copy of the array; a null array gives an empty list.
        // Null entries are kept here and later skipped by GetActiveSeason.
        instance.database.seasonList = new List<SeasonEntryObj>();
        if (seasonList != null)
        {
            for (int i = 0; i < seasonList.Length; i++)
            {
                instance.database.seasonList.Add(seasonList[i]);
            }
        }
    }

    public static List<NewsEntryObj> GetNewsList()
    {
        return instance.database.newsList;
    }

    public static void SetNewsList(NewsEntryObj[] newsList)
    {
        // Same copy-and-replace as SetSeasonList: a null array yields an empty list.
        instance.database.newsList = new List<NewsEntryObj>();
        if (newsList != null)
        {
            for (int i = 0; i < newsList.Length; i++)
            {
                instance.database.newsList.Add(newsList[i]);
            }
        }
    }

    /// <summary>
    /// Linear search by string equality that returns -1 when the category is not listed. The quest,
    /// listable-item and item category lookups below follow the same pattern.
    /// </summary>
    public static int GetShopCategoryIndexByName(string category)
    {
        for (var i = 0; i < instance.database.shopCategoryList.Count; i++)
        {
            if (instance.database.shopCategoryList[i].Equals(category))
            {
                return i;
            }
        }

        return -1;
    }

    public static int GetQuestCategoryListCount()
    {
        return instance.database.questCategoryList.Count;
    }

    public static int GetQuestCategoryIndexByName(string category)
    {
        for (var i = 0; i < instance.database.questCategoryList.Count; i++)
        {
            if (instance.database.questCategoryList[i].Equals(category))
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Only the upper bound is checked. An index at or past the count returns null, while a
    /// negative index reaches the list indexer.
    /// </summary>
    public static string GetQuestCategoryByIndex(int index)
    {
        if (instance.database.questCategoryList.Count > index)
        {
            return instance.database.questCategoryList[index];
        }

        return null;
    }

    /// <summary>
    /// Has no bounds check, so the index must be valid for the same list, for example a
    /// non-negative result of GetListableItemTypeIndexByName.
    /// </summary>
    public static string GetListableItemTypeNameByIndex(int index)
    {
        return instance.database.listableItemTypeList[index];
    }

    public static int GetListableItemTypeIndexByName(string itemType)
    {
        for (var i = 0; i < instance.database.listableItemTypeList.Count; i++)
        {
            if (instance.database.listableItemTypeList[i].Equals(itemType))
            {
                return i;
            }
        }

        return -1;
    }

    public static int GetItemCategoryIndexByName(string category)
    {
        for (var i = 0; i < instance.database.itemCategoryList.Count; i++)
        {
            if (instance.database.itemCategoryList[i].Equals(category))
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Builds the multiplier map on first use. A type missing from the map makes the indexer throw
    /// KeyNotFoundException.
    /// </summary>
    public static int GetBlockAITypeMultiplier(BlockAIType blockAIType)
    {
        if (instance.database.blockAITypeMultiplierMap == null)
        {
            instance.database.ResyncBlockAITypeMultiplierMap();
        }

        return instance.database.blockAITypeMultiplierMap[blockAIType];
    }

    public static BlockAIType GetBlockAITypeByIndex(int index)
    {
        return instance.database.blockAITypeList[index];
    }

    public static SkillAIType GetSkillAITypeByIndex(int index)
    {
        return instance.database.skillAITypeList[index];
    }

    /// <summary>
    /// Returns -1 when the value is absent, so the default-index helpers below return -1 if the
    /// configured default is not in its list.
    /// </summary>
    public static int GetBlockAITypeIndex(BlockAIType blockAIType)
    {
        for (var i = 0; i < instance.database.blockAITypeList.Count; i++)
        {
            if (blockAIType.Equals(instance.database.blockAITypeList[i]))
            {
                return i;
            }
        }

        return -1;
    }

    public static int GetSkillAITypeIndex(SkillAIType skillAIType)
    {
        for (var i = 0; i < instance.database.skillAITypeList.Count; i++)
        {
            if (skillAIType.Equals(instance.database.skillAITypeList[i]))
            {
                return i;
            }
        }

        return -1;
    }

    public static int GetDefaultBlockAITypeIndex()
    {
        return GetBlockAITypeIndex(instance.database.defaultBlockAIType);
    }

    public static int GetDefaultSkillAITypeIndex()
    {
        return GetSkillAITypeIndex(instance.database.defaultSkillAIType);
    }

    public static string GetDefaultConfig()
    {
        return instance.database.defaultConfig;
    }

    public static int GetBlockAITypeCount()
    {
        return instance.database.blockAITypeList.Count;
    }

    public static int GetSkillAITypeCount()
    {
        return instance.database.skillAITypeList.Count;
    }

    /// <summary>
    /// Ranks are 1-based, so rank 1 reads itemRankList[0]. Rank 0 or below is not checked and
    /// reaches the list indexer.
    /// </summary>
    public static string GetItemRankName(int rank)
    {
        return instance.database.itemRankList[rank - 1];
    }

    /// <summary>
    /// Uses the same 1-based mapping as GetItemRankName, but a rank outside 1..Count, a missing
    /// list or an unset singleton gives null instead of throwing. With three sprites, rank 3
    /// returns sprites[2] and rank 4 returns null.
    /// </summary>
    public static Sprite GetItemRankSprite(int rank)
    {
        if (instance == null || instance.database == null)
        {
            return null;
        }

        var sprites = instance.database.itemRankSpriteList;
        if (sprites == null || rank <= 0 || rank > sprites.Count)
        {
            return null;
        }

        return sprites[rank - 1];
    }

    /// <summary>
    /// Fills derived base data on each axie in place: its AxieBase from the type string, and each
    /// part's PartBase from its id.
    /// </summary>
    public static void FetchDatabase(List<Axie> axieList)
    {
        foreach (var axie in axieList)
        {
            // Parses case-insensitively and ignores the success flag. On failure TryParse leaves
            // axieClass at the enum's default value, so the base for that class is attached.
            Enum.TryParse(axie.type, true, out AxieClass axieClass);
            axie.axieBase = GetAxieBase(axieClass);
            foreach (var part in axie.parts)
            {
                string partId = part.id;
                part.partBase = GetPartBase(partId);
            }
        }
    }

    /// <summary>
    /// Attaches each gym's base by level, then resolves all trainers in a single FetchDatabase
    /// pass.
    /// </summary>
    public static void FetchDatabase(List<GymObj> gymList)
    {
        var axieList = new List<Axie>();
        foreach (var gymObj in gymList)
        {
            // gymBaseMap is read directly with no lazy rebuild, so it must already be built and
            // hold every level used; otherwise the indexer throws.
            gymObj.gymBaseObj = instance.database.gymBaseMap[gymObj.level];
            axieList.Add(gymObj.trainer);
        }

        FetchDatabase(axieList);
    }

    /// <summary>
    /// Pulls the Gym from each owner session and passes the gyms to the gym overload, which then
    /// resolves their trainers.
    /// </summary>
    public static void FetchDatabase(List<GymOwnerSessionObj> gymOwnerSessionList)
    {
        var gymList = new List<GymObj>();
        foreach (var gymOwnerObj in gymOwnerSessionList)
        {
            gymList.Add(gymOwnerObj.Gym);
        }

        FetchDatabase(gymList);
    }

    public static int GetExpRequired(int level)
    {
        return instance.database.levelExpRequiredMap[level];
    }

    /// <summary>
    /// Reads the configured table when it covers partLevel. Otherwise only levels 6, 7 and 8 have
    /// fixed values, and any other uncovered level returns 0. With a six-entry table, level 5 reads
    /// the table, level 6 returns 972000, and level 9 returns 0.
    /// </summary>
    public static int GetPartExpRequired(int partLevel)
    {
        if (instance != null && instance.database != null && instance.database.partLevelExpRequiredMap != null &&
            partLevel >= 0 && partLevel < instance.database.partLevelExpRequiredMap.Length)
        {
            return instance.database.partLevelExpRequiredMap[partLevel];
        }

        if (partLevel == 6)
        {
            return 972000;
        }
        else if (partLevel == 7)
        {
            return 1944000;
        }
        else if (partLevel == 8)
        {
            return 3888000;
        }

        return 0;
    }

    public static int GetSeasonExpRequired(int level)
    {
        return instance.database.seasonExpRequiredMap[level];
    }
    
    public static int GetStageGroupCount()
    {
        return instance.database.stageGroupCount;
    }

    public static int GetMaxSpiritGrade()
    {
        return instance.database.maxSpiritGrade;
    }

    /// <summary>
    /// Chooses the cost table by tier: tier 9 and above use the high table, tiers 7 and 8 the
    /// medium table, and anything lower the normal table. Each table is indexed by the current
    /// spirit grade, so tier 8 at grade 2 returns spiritGradeStoneRequiredTierMedium[2].
    /// </summary>
    public static int GetSpiritStoneRequired(int currSpiritGrade, int tier)
    {
        if (tier >= 9)
        {
            return instance.database.spiritGradeStoneRequiredTierHigh[currSpiritGrade];
        }
        else if (tier >= 7)
        {
            return instance.database.spiritGradeStoneRequiredTierMedium[currSpiritGrade];
        }
        return instance.database.spiritGradeStoneRequiredTierNormal[currSpiritGrade];
    }

    public static int GetSpiritShardRequired(int currSpiritGrade)
    {
        return instance.database.spiritGradeShardRequired[currSpiritGrade];
    }

    public static int GetMaxMetaGrade()
    {
        return instance.database.maxMetaGrade;
    }

    /// <summary>
    /// Sums the per-grade costs for grades 0 through currSpiritGrade - 1 at a single tier. Grade 0
    /// totals 0, and grade 3 adds the entries at 0, 1 and 2.
    /// </summary>
    public static int GetTotalSpiritUpgradeStoneRequired(int currSpiritGrade, int tier)
    {
        var total = 0;
        for (var i = 0; i < currSpiritGrade; i++)
        {
            total += GetSpiritStoneRequired(i, tier);
        }

        return total;
    }

    /// <summary>
    /// With T(g, t) as the total for grade g at tier t, the result is T(to, fromTier) + T(from,
    /// toTier) - T(from, fromTier) - T(to, toTier). When fromTier equals toTier, all four terms
    /// cancel and it returns 0 whatever the grades. For example, with T(2, fromTier) = 30, T(2,
    /// toTier) = 50, T(1, fromTier) = 10 and T(1, toTier) = 20, going from grade 1 to grade 2 gives
    /// 30 + 20 - 10 - 50 = -10.
    /// </summary>
    public static int GetDeltaSpiritStone(int fromSpiritGrade, int toSpiritGrade, int fromTier, int toTier)
    {
        var spiritFromTotal = GetTotalSpiritUpgradeStoneRequired(fromSpiritGrade, fromTier);
        var spiritToTotal = GetTotalSpiritUpgradeStoneRequired(toSpiritGrade, toTier);
        var spirit1 = spiritFromTotal + spiritToTotal;
        var spirit2 = GetTotalSpiritUpgradeStoneRequired(toSpiritGrade, fromTier);
        var spirit3 = GetTotalSpiritUpgradeStoneRequired(fromSpiritGrade, toTier);
        return spirit2 + spirit3 - spirit1;
    }

    private static int NormalizeMorphTier(int tier)
    {
        // Tier 0 is read as tier 1, so both share the first row of the morph table.
        return tier == 0 ? 1 : tier;
    }

    /// <summary>
    /// Looks up the flat tier-by-grade table. Tier 3 at grade 2 reads index (3 - 1) * 7 + 2 = 16,
    /// and tier 0 at grade 4 reads index 4. Grades outside 0 to 6, tiers outside 1 to 10 after
    /// normalizing, an unset singleton, a missing table, or a table too short for the index all
    /// return 0.
    /// </summary>
    private static int GetMorphPartCountFromTable(int spiritGrade, int tier)
    {
        var normalizedTier = NormalizeMorphTier(tier);
        if (spiritGrade < 0 || spiritGrade > MaxMorphSpiritGrade || normalizedTier < 1 || normalizedTier > MaxMorphTier)
        {
            return 0;
        }

        var index = (normalizedTier - 1) * MorphSpiritGradeCount + spiritGrade;
        if (instance == null || instance.database == null || instance.database.morphCountByTierAndSpiritGrade == null ||
            instance.database.morphCountByTierAndSpiritGrade.Length <= index)
        {
            return 0;
        }

        return instance.database.morphCountByTierAndSpiritGrade[index];
    }

    public static int GetMorphPartCount(int spiritGrade, int tier)
    {
        return GetMorphPartCountFromTable(spiritGrade, tier);
    }

    /// <summary>
    /// Counts the parts whose morphPartId passes StringUtil.IsNotBlank.
    /// </summary>
    public static int GetAxieMorphedPartCount(Axie axie)
    {
        var morphPartsCount = 0;
        foreach (var part in axie.parts)
        {
            if (StringUtil.IsNotBlank(part.morphPartId))
            {
                morphPartsCount++;
            }
        }

        return morphPartsCount;
    }

    /// <summary>
    /// Classes missing from the map fall back to ItemBaseType.None.
    /// </summary>
    private static ItemBaseType GetItemTypeByAxieClass(AxieClass axieClass)
    {
        if (instance.database.essenceItemBaseTypeByAxieClassMap.ContainsKey(axieClass))
        {
            return instance.database.essenceItemBaseTypeByAxieClassMap[axieClass];
        }

        return ItemBaseType.None;
    }

    public static int GetScrollMergeSpiritDustRequired()
    {
        return instance.database.scrollMergeSpiritDustRequired;
    }

    public static int GetScrollMergeShardRequired()
    {
        return instance.database.scrollMergeShardRequired;
    }

    private static int GetEssenceRequired(int spiritGrade)
    {
        return instance.database.essenceRequiredBySpiritGrade[spiritGrade];
    }

    /// <summary>
    /// Each part adds the same essence amount, set by the axie's spirit grade, to the essence type
    /// of its part's class. With six parts split three and three between two classes and a per-part
    /// cost of 10, the result holds 30 for each of the two essence types. Parts whose class has no
    /// mapped essence all accumulate under ItemBaseType.None.
    /// </summary>
    public static Dictionary<ItemBaseType, int> GetScrollCraftEssenceListRequired(Axie axie)
    {
        var craftingEssenceRequired = GetEssenceRequired(axie.spiritGrade);
        var essenceDictionary = new Dictionary<ItemBaseType, int>();
        foreach (var part in axie.parts)
        {
            var essenceType = GetItemTypeByAxieClass(GetPartBase(part.id).partClass);
            if (essenceDictionary.ContainsKey(essenceType))
            {
                var total = essenceDictionary[essenceType] + craftingEssenceRequired;
                essenceDictionary[essenceType] = total;
            }
            else
            {
                essenceDictionary[essenceType] = craftingEssenceRequired;
            }
        }

        return essenceDictionary;
    }

    public static int GetScrollCraftShardRequired()
    {
        return instance.database.scrollCraftShardRequired;
    }

    public static int GetScrollCraftSpiritScrollRequired()
    {
        return instance.database.scrollCraftSpiritScrollRequired;
    }

    public static int GetMaxLevel()
    {
        return instance.database.maxLevel;
    }

    public static int GetMinPriceDelta()
    {
        return instance.database.minPriceDelta;
    }

    public static int GetMaxSeasonLevel()
    {
        return instance.database.maxSeasonLevel;
    }

    public static int GetMaxPartLevel()
    {
        // The part level cap comes from AxieFormulaHelper, not from this database.
        return AxieFormulaHelper.GetMaxSkillLevel();
    }

    public static int GetMaxPartEvoLevel()
    {
        return instance.database.maxPartEvoLevel;
    }

    public static int GetMaxStageLevel()
    {
        // The highest stage level equals the number of stages loaded by SetStageList.
        return instance.database.stageList.Count;
    }

    public static int GetMaxPrimalGrade()
    {
        return instance.database.maxPrimalGrade;
    }

    public static int GetMaxManaCoreGrade()
    {
        // A configured value of 0 or below falls back to 5.
        return instance.database.maxManaCoreGrade > 0 ? instance.database.maxManaCoreGrade : 5;
    }

    /// <summary>
    /// Sums one dust cost per step, starting at the current grade: grade 2 with three upgrades adds
    /// the entries for grades 2, 3 and 4. A count of 0 or less returns 0.
    /// </summary>
    public static int GetPrimalUpgradeTotalDustRequired(int grade, int upgradeCount)
    {
        var totalRequired = 0;
        for (int i = 0; i < upgradeCount; i++)
        {
            var required = GetPrimalUpgradeDustRequired(grade + i);
            totalRequired += required;
        }

        return totalRequired;
    }

    private static int GetPrimalUpgradeDustRequired(int grade)
    {
        return instance.database.primalGradeDustRequiredMap[grade];
    }

    public static int GetPrimalResetDustObtained(int grade)
    {
        return instance.database.primalGradeDustObtainedMap[grade];
    }

    public static int GetManaUpgradeTotalDustRequired(int grade, int upgradeCount)
    {
        // Mana core upgrades and resets reuse the primal dust tables unchanged.
        return GetPrimalUpgradeTotalDustRequired(grade, upgradeCount);
    }

    public static int GetManaResetDustObtained(int grade)
    {
        return GetPrimalResetDustObtained(grade);
    }

    public static string[] GetClassFilters()
    {
        return instance.database.classFilter;
    }

    public static string[] GetAccessoryRarityFilters()
    {
        return instance.database.accessoryRarityFilter;
    }

    public static string[] GetAccessoryTypeFilters()
    {
        return instance.database.accessoryTypeFilter;
    }

    public static List<AccessoryBaseObj> GetAccessoryBaseList()
    {
        return instance.database.accessoryBaseObjList;
    }

    public static string[] GetLevelFilters()
    {
        return instance.database.levelFilter;
    }

    public static string[] GetPartClassFilters()
    {
        return instance.database.partClassFilterText;
    }

    public static string[] GetPartTypeFilters()
    {
        return instance.database.partTypeFilterText;
    }

    public static string[] GetPartStageFilters()
    {
        return instance.database.partStageFilterText;
    }

    public static string[] GetActiveFilters()
    {
        return instance.database.activeFilterText;
    }

    public static string[] GetPassiveFilters()
    {
        return instance.database.passiveFilterText;
    }

    public static string[] GetTriggerEventFilters()
    {
        return instance.database.triggerEventFilterText;
    }

    public static string[] GetTriggerEffectFilters()
    {
        return instance.database.triggerEffectFilterText;
    }

    public static string[] GetPrimalTierFilters()
    {
        return instance.database.primalTierFilterText;
    }

    public static string[] GetPrimalGradeFilters()
    {
        return instance.database.primalGradeFilterText;
    }

    public static string[] GetPrimalEffectFilters()
    {
        return instance.database.primalEffectFilterText;
    }

    public static string[] GetManaEffectFilters()
    {
        // Falls back to built-in labels when no text is configured. Each fallback label lines up
        // by index with the fallback value in GetManaEffectFilterValue.
        return instance.database.manaEffectFilterText != null && instance.database.manaEffectFilterText.Length > 0
            ? instance.database.manaEffectFilterText
            : new string[] {"All Effects", "Damage", "Heal", "Shield"};
    }

    public static string[] GetManaColorFilters()
    {
        // The fallback labels pair with GetManaColorFilterValue, where the first label, for every
        // color, maps to an empty string.
        return instance.database.manaColorFilterText != null && instance.database.manaColorFilterText.Length > 0
            ? instance.database.manaColorFilterText
            : new string[] {"All Colors", "Moon", "Star", "Sun", "All"};
    }

    public static string[] GetManaGradeFilters()
    {
        // The fallback labels pair with GetManaGradeFilterValue, where "All" at index 0 maps to
        // -1.
        return instance.database.manaGradeFilterText != null && instance.database.manaGradeFilterText.Length > 0
            ? instance.database.manaGradeFilterText
            : new string[] {"All", "0", "1", "2", "3", "4", "5"};
    }

    public static string[] GetMetaEffectFilters()
    {
        return instance.database.metaEffectFilterText;
    }

    public static string[] GetMetaTypeFilters()
    {
        return instance.database.metaTypeFilterText;
    }

    public static string[] GetMetaGradeFilters()
    {
        return instance.database.metaGradeFilterText;
    }

    public static PrimalEffectType GetPrimalEffectFilterValue(int index)
    {
        // Configured filter values below are indexed directly with no bounds check, so each index
        // must come from the matching filter text array.
        return instance.database.primalEffectFilterValue[index];
    }

    public static ManaCoreEffectType GetManaEffectFilterValue(int index)
    {
        // The configured array is used only when the index lies inside it; otherwise the fallback
        // is used even if the array exists. The index is clamped into the fallback, so 9 gives
        // Shield and -1 gives None.
        if (instance.database.manaEffectFilterValue != null &&
            index >= 0 && index < instance.database.manaEffectFilterValue.Length)
        {
            return instance.database.manaEffectFilterValue[index];
        }

        ManaCoreEffectType[] fallback =
        {
            ManaCoreEffectType.None,
            ManaCoreEffectType.Damage,
            ManaCoreEffectType.Heal,
            ManaCoreEffectType.Shield
        };
        return fallback[Mathf.Clamp(index, 0, fallback.Length - 1)];
    }

    public static string GetManaColorFilterValue(int index)
    {
        // Same fallback rule as the effect value: index 0 gives an empty string, and any index
        // past the end clamps to "All".
        if (instance.database.manaColorFilterValue != null &&
            index >= 0 && index < instance.database.manaColorFilterValue.Length)
        {
            return instance.database.manaColorFilterValue[index];
        }

        string[] fallback =
        {
            "",
            "Moon",
            "Star",
            "Sun",
            "All"
        };
        return fallback[Mathf.Clamp(index, 0, fallback.Length - 1)];
    }

    public static int GetManaGradeFilterValue(int index)
    {
        // Same fallback rule again: index 0 gives -1, index 3 gives grade 2, and any index past 6
        // clamps to grade 5.
        if (instance.database.manaGradeFilterValue != null &&
            index >= 0 && index < instance.database.manaGradeFilterValue.Length)
        {
            return instance.database.manaGradeFilterValue[index];
        }

        int[] fallback = {-1, 0, 1, 2, 3, 4, 5};
        return fallback[Mathf.Clamp(index, 0, fallback.Length - 1)];
    }

    public static string GetPrimalTierFilterValue(int index)
    {
        return instance.database.primalTierFilterValue[index];
    }

    public static int GetPrimalGradeFilterValue(int index)
    {
        return instance.database.primalGradeFilterValue[index];
    }

    public static MetaTraitType GetMetaEffectFilterValue(int index)
    {
        return instance.database.metaEffectFilterValue[index];
    }

    public static string GetMetaTypeFilterValue(int index)
    {
        return instance.database.metaTypeFilterValue[index];
    }

    public static int GetMetaGradeFilterValue(int index)
    {
        return instance.database.metaGradeFilterValue[index];
    }

    public static AxieClass GetPartClassFilterValue(int index)
    {
        return instance.database.partClassFilterValue[index];
    }

    public static PartType GetPartTypeFilterValue(int index)
    {
        return instance.database.partTypeFilterValue[index];
    }

    public static int GetPartStageFilterValue(int index)
    {
        return instance.database.partStageFilterValue[index];
    }

    public static ActiveSkillEffectType GetActiveFilterValue(int index)
    {
        return instance.database.activeFilterValue[index];
    }

    public static PassiveSkillEffectType GetPassiveFilterValue(int index)
    {
        return instance.database.passiveFilterValue[index];
    }

    public static TriggerEventType GetTriggerEventFilterValue(int index)
    {
        return instance.database.triggerEventFilterValue[index];
    }

    public static ActiveSkillEffectType GetTriggerEffectFilterValue(int index)
    {
        return instance.database.triggerEffectFilterValue[index];
    }

    /// <summary>
    /// Copies the array into a fresh list and rebuilds the primal core maps. The array must not be
    /// null, because foreach would throw on it. The accessory, land, scroll, meta, quest, offer,
    /// item and gym setters below follow the same pattern.
    /// </summary>
    public static void SetPrimalCoreBaseList(PrimalCoreBaseObj[] primalCoreBaseObjList)
    {
        var temp = new List<PrimalCoreBaseObj>();
        foreach (var primalCoreBaseObj in primalCoreBaseObjList)
        {
            temp.Add(primalCoreBaseObj);
        }

        instance.database.primalCoreBaseObjList = temp;
        instance.database.ResyncPrimalCoreBaseMaps();
    }

    /// <summary>
    /// Unlike the primal setter, this one tolerates a null array and null entries, so the mana core
    /// list may be empty when its maps are rebuilt.
    /// </summary>
    public static void SetManaCoreBaseList(ManaCoreBaseObj[] manaCoreBaseObjList)
    {
        var temp = new List<ManaCoreBaseObj>();
        if (manaCoreBaseObjList != null)
        {
            foreach (var manaCoreBaseObj in manaCoreBaseObjList)
            {
                if (manaCoreBaseObj != null)
                {
                    temp.Add(manaCoreBaseObj);
                }
            }
        }

        instance.database.manaCoreBaseObjList = temp;
        instance.database.ResyncManaCoreBaseMaps();
    }

    public static void SetAccessoryBaseList(AccessoryBaseObj[] accessoryBaseObjList)
    {
        var temp = new List<AccessoryBaseObj>();
        foreach (var accessoryBaseObj in accessoryBaseObjList)
        {
            temp.Add(accessoryBaseObj);
        }

        instance.database.accessoryBaseObjList = temp;
        instance.database.ResyncAccessoryBaseMaps();
    }

    public static void SetLandBaseList(LandBaseObj[] landBaseObjList)
    {
        var temp = new List<LandBaseObj>();
        foreach (var landBaseObj in landBaseObjList)
        {
            temp.Add(landBaseObj);
        }

        instance.database.landBaseObjList = temp;
        instance.database.ResyncLandBaseMaps();
    }

    public static List<LandBaseObj> GetLandBaseList()
    {
        if (instance != null && instance.database != null)
        {
            return instance.database.landBaseObjList;
        }

        return null;
    }

    /// <summary>
    /// Null-tolerant like the mana core setter, but it stores the list without rebuilding any map;
    /// GetBossRaidBaseList returns the list as stored.
    /// </summary>
    public static void SetBossRaidBaseList(BossRaidBaseObj[] bossRaidBaseObjList)
    {
        var temp = new List<BossRaidBaseObj>();
        if (bossRaidBaseObjList != null)
        {
            foreach (var bossRaidBaseObj in bossRaidBaseObjList)
            {
                if (bossRaidBaseObj != null)
                {
                    temp.Add(bossRaidBaseObj);
                }
            }
        }

        instance.database.bossRaidBaseObjList = temp;
    }

    public static List<BossRaidBaseObj> GetBossRaidBaseList()
    {
        if (instance != null && instance.database != null)
        {
            return instance.database.bossRaidBaseObjList;
        }

        return null;
    }

    public static void SetScrollBaseList(ScrollBaseObj[] scrollBaseObjList)
    {
        var temp = new List<ScrollBaseObj>();
        foreach (var scrollBaseObj in scrollBaseObjList)
        {
            temp.Add(scrollBaseObj);
        }

        instance.database.scrollBaseObjList = temp;
        instance.database.ResyncScrollBaseMaps();
    }

    public static void SetMetaBaseList(MetaBaseObj[] metaBaseObjList)
    {
        var temp = new List<MetaBaseObj>();
        foreach (var metaBaseObj in metaBaseObjList)
        {
            temp.Add(metaBaseObj);
        }

        instance.database.metaBaseObjList = temp;
        instance.database.ResyncMetaBaseMaps();
    }

    /// <summary>
    /// A null array yields an empty list, and the starter maps are then rebuilt from it.
    /// </summary>
    public static void SetStarterAxieList(StarterAxieObj[] starterAxieObjList)
    {
        var temp = new List<StarterAxieObj>();
        if (starterAxieObjList != null)
        {
            foreach (var starterAxieObj in starterAxieObjList)
            {
                temp.Add(starterAxieObj);
            }
        }

        instance.database.starterAxieObjList = temp;
        instance.database.ResyncStarterAxieMap();
    }

    public static void SetQuestBaseList(QuestBaseObj[] questBaseObjList)
    {
        var temp = new List<QuestBaseObj>();
        foreach (var questBaseObj in questBaseObjList)
        {
            temp.Add(questBaseObj);
        }

        instance.database.questBaseObjList = temp;
        instance.database.ResyncQuestBaseMap();
    }

    /// <summary>
    /// Skips null entries and tolerates a null array before the campaign-id map is rebuilt.
    /// </summary>
    public static void SetProgressionCampaignQuestList(ProgressionCampaignQuestObj[] progressionQuestList)
    {
        var temp = new List<ProgressionCampaignQuestObj>();
        if (progressionQuestList != null)
        {
            for (int i = 0; i < progressionQuestList.Length; i++)
            {
                var progressionQuest = progressionQuestList[i];
                if (progressionQuest != null)
                {
                    temp.Add(progressionQuest);
                }
            }
        }

        instance.database.progressionCampaignQuestObjList = temp;
        instance.database.ResyncProgressionQuestMap();
    }

    public static void SetOfferBaseList(OfferBaseObj[] offerBaseObjList)
    {
        var temp = new List<OfferBaseObj>();
        foreach (var offerBaseObj in offerBaseObjList)
        {
            temp.Add(offerBaseObj);
        }

        instance.database.offerBaseObjList = temp;
        instance.database.ResyncOfferBaseMap();
    }

    public static void SetItemBaseList(ItemBaseObj[] itemBaseObjList)
    {
        var temp = new List<ItemBaseObj>();
        foreach (var itemBaseObj in itemBaseObjList)
        {
            temp.Add(itemBaseObj);
        }

        instance.database.itemBaseObjList = temp;
        instance.database.ResyncItemBaseMap();
    }

    public static void SetGymBaseList(GymBaseObj[] gymBaseObjList)
    {
        var temp = new List<GymBaseObj>();
        foreach (var gymBaseObj in gymBaseObjList)
        {
            temp.Add(gymBaseObj);
        }

        instance.database.gymBaseObjList = temp;
        instance.database.ResyncGymBaseMap();
    }

    /// <summary>
    /// Wraps each stage in a new AxieStage ScriptableObject and resolves its monsters by id through
    /// monsterMap, so SetMonsterList must run first. An unknown monster id adds a null entry, which
    /// keeps the stage's monster count equal to its source list.
    /// </summary>
    public static void SetStageList(AxieStageBaseObj[] axieStageBaseObj)
    {
        var res = new List<AxieStage>();
        foreach (var monster in axieStageBaseObj)
        {
            var axieStage = ScriptableObject.CreateInstance<AxieStage>();
            axieStage.id = monster.id;
            axieStage.stageNo = monster.stageNo;
            axieStage.shardReward = monster.shardReward;
            axieStage.totalExp = monster.totalExp;
            axieStage.monsters = new List<Axie>();
            foreach (var stageMonsterBase in monster.StageMonsters.items)
            {
                var axie = instance.database.monsterMap.GetValueOrDefault(stageMonsterBase.monsterID);
                axieStage.monsters.Add(axie);
            }

            res.Add(axieStage);
        }

        instance.database.stageList = res;
        instance.database.ResyncStageMap();
    }

    public static List<Axie> GetMonsterList()
    {
        return instance.database.monsterList;
    }

    /// <summary>
    /// Looks the id up in monsterMap, building the map if it is null, then scans monsterList for
    /// ids the map lacks. An empty id, an unset singleton or no match returns null.
    /// </summary>
    public static Axie GetMonsterById(string monsterId)
    {
        if (string.IsNullOrEmpty(monsterId) || instance == null || instance.database == null)
        {
            return null;
        }

        if (instance.database.monsterMap == null)
        {
            instance.database.ResyncMonsterMap();
        }

        if (instance.database.monsterMap != null && instance.database.monsterMap.ContainsKey(monsterId))
        {
            return instance.database.monsterMap[monsterId];
        }

        var monsterList = GetMonsterList();
        if (monsterList != null)
        {
            for (int i = 0; i < monsterList.Count; i++)
            {
                var monster = monsterList[i];
                if (monster != null && string.Equals(monster.id, monsterId))
                {
                    return monster;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Builds an Axie from each monster record and parses its six parts. FetchDatabase then
    /// attaches class and part bases before the list is stored and the id map is rebuilt.
    /// </summary>
    public static void SetMonsterList(MonsterObj[] monsterObjList)
    {
        var res = new List<Axie>();
        foreach (var monster in monsterObjList)
        {
            var axie = new Axie();
            axie.id = monster.id;
            axie.type = monster.type;
            axie.name = monster.name;
            axie.image = monster.name;
            axie.level = monster.level;
            axie.primalEffectId = monster.primalEffectBaseId;
            axie.manaCoreEffectBaseId = monster.manaCoreEffectBaseId;
            axie.config = monster.config;
            // A turn count of 0 or below is raised to 1.
            axie.turns = Mathf.Max(1, monster.turns);
            axie.isMonster = true;
            axie.parts = new Part[6];
            // Expects a comma-separated string with at least six entries. Only the first six are
            // used, and fewer entries make the index throw.
            var monsterPartList = monster.parts.Split(",");
            for (var i = 0; i < 6; i++)
            {
                var monsterPart = monsterPartList[i];
                var partId = monsterPart;
                var partLevel = 1;
                // An entry such as "X_4" splits into part id "X" and level 4, while an entry
                // without an underscore keeps level 1. A non-numeric level makes int.Parse throw.
                if (monsterPart.Contains("_"))
                {
                    var monsterPartDuo = monsterPart.Split("_");
                    partId = monsterPartDuo[0];
                    partLevel = int.Parse(monsterPartDuo[1]);
                }

                var part = new Part();
                // The part id must exist in the part base map, because the fields below are read
                // from the result.
                var partBase = GetPartBase(partId);
                part.id = partBase.partId;
                part.name = partBase.partName;
                part.type = partBase.partType.ToString();
                part.level = partLevel;
                part.partBase = partBase;
                axie.parts[i] = part;
            }

            res.Add(axie);
        }

        // Runs before the list is stored, so the part bases set above are resolved again and each
        // monster also receives its class base.
        FetchDatabase(res);
        instance.database.monsterList = res;
        instance.database.ResyncMonsterMap();
    }

    /// <summary>
    /// Stores the raw response and rebuilds the maps that depend on it, then loads each list.
    /// Monsters load before stages because SetStageList resolves monster ids through the map that
    /// SetMonsterList builds. The mana core and boss raid lists may be absent; every other list is
    /// dereferenced directly, so a missing one throws and stops the remaining loads.
    /// </summary>
    public static void SetGetAllData(GetAllResponseData getAllData)
    {
        instance.database.getAll = getAllData;
        instance.database.ResyncGetAllData();
        SetMonsterList(getAllData.listMonsters.items);
        SetStageList(getAllData.listStages.items);
        SetGymBaseList(getAllData.listGymBases.items);
        SetItemBaseList(getAllData.listItemBases.items);
        SetOfferBaseList(getAllData.listOfferBases.items);
        SetPrimalCoreBaseList(getAllData.listPrimalCoreBases.items);
        if (getAllData.listManaCoreBases != null)
        {
            SetManaCoreBaseList(getAllData.listManaCoreBases.items);
        }
        else
        {
            SetManaCoreBaseList(null);
        }

        SetQuestBaseList(getAllData.listQuestBases.items);
        SetStarterAxieList(getAllData.listStarterAxies.items);
        SetNewsList(getAllData.newsEntriesByTypeAndSequence.items);
        SetSeasonList(getAllData.listSeasonEntries.items);
        SetProfileIconList(getAllData.listProfileIconBases.items);
        SetMetaBaseList(getAllData.listMetaBases.items);
        SetLandBaseList(getAllData.listLandBases.items);
        SetAccessoryBaseList(getAllData.listAccessoryBases.items);
        SetPrimalEnchantBaseList(getAllData.listPrimalEnchantBases.items);
        SetScrollBaseList(getAllData.listScrollBases.items);
        SetBossRaidBaseList(getAllData.listBossRaidBases != null ? getAllData.listBossRaidBases.items : null);
    }

    /// <summary>
    /// A ChimeraMap asset in Resources under Chimeras, named by the monster id, takes precedence;
    /// otherwise the database map, built on first use, is checked. A null or empty id skips the
    /// asset load, and a null id also skips the map lookup.
    /// </summary>
    public static ChimeraMap GetChimera(string monsterId)
    {
        if (!string.IsNullOrEmpty(monsterId))
        {
            ChimeraMap chimeraMap = Resources.Load<ChimeraMap>("Chimeras/" + monsterId);
            if (chimeraMap != null)
            {
                return chimeraMap;
            }
        }

        ChimeraMap res = null;
        if (instance.database.chimeraMap == null)
        {
            instance.database.ResyncChimeraMap();
        }

        if (monsterId != null && instance.database.chimeraMap.ContainsKey(monsterId))
        {
            res = instance.database.chimeraMap[monsterId];
        }

        return res;
    }

    /// <summary>
    /// Builds the class base map, and if needed the response-derived maps, on first use. The result
    /// comes from axieBaseMap; when the response also holds an entry for the class, that entry's
    /// ConvertToBase combines it with the result. A class missing from axieBaseMap returns null
    /// even if the response has it.
    /// </summary>
    public static AxieBase GetAxieBase(AxieClass axieClass)
    {
        AxieBase res = null;
        if (instance.database.axieBaseMap == null)
        {
            instance.database.ResyncAxieBaseMaps();
        }

        if (instance.database.axieBaseObjMap == null)
        {
            instance.database.ResyncGetAllData();
        }

        if (instance.database.axieBaseMap.ContainsKey(axieClass))
        {
            res = instance.database.axieBaseMap[axieClass];
        }

        if (instance.database.axieBaseObjMap != null && res != null && instance.database.axieBaseObjMap.ContainsKey(axieClass))
        {
            return instance.database.axieBaseObjMap[axieClass].ConvertToBase(res);
        }

        return res;
    }

    /// <summary>
    /// Unlike the gym overload of FetchDatabase, this builds the map on demand and returns null for
    /// an unknown level.
    /// </summary>
    public static GymBaseObj GetGymBase(int level)
    {
        if (instance.database.gymBaseMap == null)
        {
            instance.database.ResyncGymBaseMap();
        }

        if (instance.database.gymBaseMap.ContainsKey(level))
        {
            return instance.database.gymBaseMap[level];
        }

        return null;
    }

    /// <summary>
    /// The rebuild is triggered by the starter list being null, not by the by-stage map. A stage
    /// with no starters returns a new empty list rather than null.
    /// </summary>
    public static List<StarterAxieObj> GetStarterAxieListByStageUnlock(int stageUnlock)
    {
        if (instance.database.starterAxieObjList == null)
        {
            instance.database.ResyncStarterAxieMap();
        }

        if (instance.database.starterAxieListByStageUnlock.ContainsKey(stageUnlock))
        {
            return instance.database.starterAxieListByStageUnlock[stageUnlock];
        }

        return new List<StarterAxieObj>();
    }

    public static List<StarterAxieObj> GetStarterAxies()
    {
        if (instance.database.starterAxieObjList == null)
        {
            instance.database.ResyncStarterAxieMap();
        }

        return instance.database.starterAxieObjList;
    }

    /// <summary>
    /// Matches on each starter's axie id using string equality.
    /// </summary>
    public static bool IsStarterAxie(string axieId)
    {
        var starterAxies = GetStarterAxies();
        foreach (var starterAxie in starterAxies)
        {
            if (starterAxie.axie.id.Equals(axieId))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Quest types and quests by type share ResyncQuestBaseMap as their on-demand build, and an
    /// unknown type returns null.
    /// </summary>
    public static List<string> GetQuestTypes()
    {
        if (instance.database.questTypeList == null)
        {
            instance.database.ResyncQuestBaseMap();
        }

        return instance.database.questTypeList;
    }

    public static List<QuestBaseObj> GetQuestBaseListByType(string type)
    {
        if (instance.database.questBaseListByTypeMap == null)
        {
            instance.database.ResyncQuestBaseMap();
        }

        if (instance.database.questBaseListByTypeMap.ContainsKey(type))
        {
            return instance.database.questBaseListByTypeMap[type];
        }

        return null;
    }

    /// <summary>
    /// The map is built from the stored progression list on first use, and a campaign with no
    /// quests returns null.
    /// </summary>
    public static List<ProgressionCampaignQuestObj> GetProgressionQuestListByCampaignId(string campaignId)
    {
        if (instance.database.progressionQuestListByCampaignIdMap == null)
        {
            instance.database.ResyncProgressionQuestMap();
        }

        if (instance.database.progressionQuestListByCampaignIdMap.ContainsKey(campaignId))
        {
            return instance.database.progressionQuestListByCampaignIdMap[campaignId];
        }

        return null;
    }

    /// <summary>
    /// The accessory, scroll-name and land lookups each build their map on first use and return
    /// null for an unknown key.
    /// </summary>
    public static AccessoryBaseObj GetAccessoryBaseByKey(string key)
    {
        if (instance.database.accessoryBaseObjMap == null)
        {
            instance.database.ResyncAccessoryBaseMaps();
        }

        if (instance.database.accessoryBaseObjMap.ContainsKey(key))
        {
            return instance.database.accessoryBaseObjMap[key];
        }

        return null;
    }

    public static List<ScrollBaseObj> GetScrollBasesByName(string name)
    {
        if (instance.database.scrollBaseObjMap == null)
        {
            instance.database.ResyncScrollBaseMaps();
        }

        if (instance.database.scrollBaseObjMap.ContainsKey(name))
        {
            return instance.database.scrollBaseObjMap[name];
        }

        return null;
    }

    public static LandBaseObj GetLandBaseByKey(string key)
    {
        if (instance.database.landBaseObjMap == null)
        {
            instance.database.ResyncLandBaseMaps();
        }

        if (instance.database.landBaseObjMap.ContainsKey(key))
        {
            return instance.database.landBaseObjMap[key];
        }

        return null;
    }

    /// <summary>
    /// The id and name lookups share one rebuild, ResyncItemBaseMap, which is called when the
    /// requested map is null.
    /// </summary>
    public static ItemBaseObj GetItemBaseById(string id)
    {
        if (string.IsNullOrEmpty(id) || instance == null || instance.database == null)
        {
            return null;
        }

        if (instance.database.itemBaseIdMap == null)
        {
            instance.database.ResyncItemBaseMap();
        }

        if (instance.database.itemBaseIdMap.ContainsKey(id))
        {
            return instance.database.itemBaseIdMap[id];
        }

        return null;
    }

    public static ItemBaseObj GetItemBaseByName(string name)
    {
        if (instance.database.itemBaseNameMap == null)
        {
            instance.database.ResyncItemBaseMap();
        }

        if (instance.database.itemBaseNameMap.ContainsKey(name))
        {
            return instance.database.itemBaseNameMap[name];
        }

        return null;
    }

    /// <summary>
    /// Returns the first item base of the given type. An empty type, an unset singleton, an unknown
    /// type or an empty list returns null. If the type map is missing and no item list was ever
    /// loaded, it returns null instead of rebuilding.
    /// </summary>
    public static ItemBaseObj GetItemBaseByType(string type)
    {
        if (string.IsNullOrEmpty(type) || instance == null || instance.database == null)
        {
            return null;
        }

        if (instance.database.itemBaseTypeMap == null)
        {
            if (instance.database.itemBaseObjList == null)
            {
                return null;
            }

            instance.database.ResyncItemBaseMap();
        }

        if (instance.database.itemBaseTypeMap.ContainsKey(type))
        {
            var list = instance.database.itemBaseTypeMap[type];
            if (list.Count > 0)
            {
                return list[0];
            }

            return null;
        }
        else
        {
            return null;
        }
    }

    public static List<ItemBaseObj> GetItemBaseListByType(ItemBaseType type)
    {
        // The enum's name is used as the map key, so the keys must match ItemBaseType names
        // exactly.
        string typeStr = type.ToString();
        if (instance.database.itemBaseTypeMap == null)
        {
            instance.database.ResyncItemBaseMap();
        }

        if (instance.database.itemBaseTypeMap.ContainsKey(typeStr))
        {
            return instance.database.itemBaseTypeMap[typeStr];
        }


        return null;
    }

    /// <summary>
    /// Returns the offer the map holds for this item base id, or null.
    /// </summary>
    public static OfferBaseObj GetSingleOfferBaseByItemBaseId(string itemBaseId)
    {
        if (instance.database.offerBaseItemBaseIdMap == null)
        {
            instance.database.ResyncOfferBaseMap();
        }

        if (instance.database.offerBaseItemBaseIdMap.ContainsKey(itemBaseId))
        {
            return instance.database.offerBaseItemBaseIdMap[itemBaseId];
        }

        return null;
    }

    /// <summary>
    /// There is no lazy rebuild here, so an unbuilt map returns null. partBaseClassMap must hold
    /// every key of partBaseObjMap, since the class is read without a check, and ConvertToBase runs
    /// on every call.
    /// </summary>
    public static PartBase GetPartBase(string partId)
    {
        PartBase res = null;
        if (instance.database.partBaseObjMap != null && instance.database.partBaseObjMap.ContainsKey(partId))
        {
            AxieClass axieClass = instance.database.partBaseClassMap[partId];
            return instance.database.partBaseObjMap[partId].ConvertToBase(axieClass);
        }

        return res;
    }

    /// <summary>
    /// Collects the effects of one core whose grade matches. The core name must exist, because its
    /// effect list is read without a null check.
    /// </summary>
    public static List<PrimalEffectBaseObj> GetPrimalEffectBases(string primalCoreName, int grade)
    {
        var primalEffectObjList = new List<PrimalEffectBaseObj>();
        var primalEffectBases = GetPrimalCoreBase(primalCoreName).primalEffectBases;

        foreach (var primalEffectBaseObj in primalEffectBases.items)
        {
            if (primalEffectBaseObj.grade == grade)
            {
                primalEffectObjList.Add(primalEffectBaseObj);
            }
        }

        return primalEffectObjList;
    }

    /// <summary>
    /// Unlike the primal version, an unknown core name yields an empty list.
    /// </summary>
    public static List<ManaCoreEffectBaseObj> GetManaCoreEffectBases(string manaCoreName, int grade)
    {
        var manaBase = GetManaCoreBase(manaCoreName);
        if (manaBase == null)
        {
            return new List<ManaCoreEffectBaseObj>();
        }

        return manaBase.RetrieveManaEffectByGrade(grade);
    }

    /// <summary>
    /// Returns null for an empty id or an unset singleton before touching any map. The effect map
    /// is rebuilt from the primal core list on first use.
    /// </summary>
    public static PrimalEffectBaseObj GetPrimalEffectBase(string primalEffectBaseId)
    {
        PrimalEffectBaseObj res = null;
        if (string.IsNullOrEmpty(primalEffectBaseId) || instance == null || instance.database == null)
        {
            return null;
        }

        if (instance.database.primalEffectBaseObjMap == null)
        {
            instance.database.ResyncPrimalCoreBaseMaps();
        }

        if (instance.database.primalEffectBaseObjMap.ContainsKey(primalEffectBaseId))
        {
            res = instance.database.primalEffectBaseObjMap[primalEffectBaseId];
        }

        return res;
    }

    /// <summary>
    /// There is no empty-id guard here, so a null id makes ContainsKey throw ArgumentNullException.
    /// </summary>
    public static ManaCoreEffectBaseObj GetManaCoreEffectBase(string manaCoreEffectBaseId)
    {
        ManaCoreEffectBaseObj res = null;
        if (instance.database.manaCoreEffectBaseObjMap == null)
        {
            instance.database.ResyncManaCoreBaseMaps();
        }

        if (instance.database.manaCoreEffectBaseObjMap.ContainsKey(manaCoreEffectBaseId))
        {
            res = instance.database.manaCoreEffectBaseObjMap[manaCoreEffectBaseId];
        }

        return res;
    }

    /// <summary>
    /// Resolves an effect id to its core and the effect's grade. An unknown effect or a missing
    /// core logs a warning and returns null.
    /// </summary>
    public static PrimalCoreObj GetPrimalCoreFromEffectBaseId(string primalEffectBaseId)
    {
        var primalEffectBaseObj = GetPrimalEffectBase(primalEffectBaseId);
        if (primalEffectBaseObj == null)
        {
            Debug.LogWarning("Unknown primal effect id '" + primalEffectBaseId + "'. Treating the slot as unequipped.");
            return null;
        }
        var primalCoreBaseObj = GetPrimalCoreBase(primalEffectBaseObj.primalCoreName);
        if (primalCoreBaseObj == null)
        {
            Debug.LogWarning("Missing primal core base '" + primalEffectBaseObj.primalCoreName + "' for effect '" + primalEffectBaseId + "'. Treating the slot as unequipped.");
            return null;
        }
        return new PrimalCoreObj
        {
            primalCoreBase = primalCoreBaseObj,
            grade = primalEffectBaseObj.grade
        };
    }

    /// <summary>
    /// Unlike the primal version, a missing core base is not checked, so the returned object may
    /// hold a null base. GetManaCoreEffectBases is called on the new object before it is returned.
    /// </summary>
    public static ManaCoreObj GetManaCoreFromEffectBaseId(string manaCoreEffectBaseId)
    {
        var manaEffectBaseObj = GetManaCoreEffectBase(manaCoreEffectBaseId);
        if (manaEffectBaseObj == null)
        {
            return null;
        }

        var manaCoreBaseObj = GetManaCoreBase(manaEffectBaseObj.manaCoreName);
        var manaCoreObj = new ManaCoreObj
        {
            manaCoreBase = manaCoreBaseObj,
            grade = manaEffectBaseObj.grade
        };
        manaCoreObj.GetManaCoreEffectBases();
        return manaCoreObj;
    }

    /// <summary>
    /// Finds core bases by name; the map is rebuilt from the stored list on first use, and an
    /// unknown name yields null.
    /// </summary>
    public static PrimalCoreBaseObj GetPrimalCoreBase(string primalCoreName)
    {
        PrimalCoreBaseObj res = null;
        if (instance.database.primalCoreBaseObjMap == null)
        {
            instance.database.ResyncPrimalCoreBaseMaps();
        }

        if (instance.database.primalCoreBaseObjMap.ContainsKey(primalCoreName))
        {
            res = instance.database.primalCoreBaseObjMap[primalCoreName];
        }

        return res;
    }

    public static ManaCoreBaseObj GetManaCoreBase(string manaCoreName)
    {
        ManaCoreBaseObj res = null;
        if (instance.database.manaCoreBaseObjMap == null)
        {
            instance.database.ResyncManaCoreBaseMaps();
        }

        if (instance.database.manaCoreBaseObjMap.ContainsKey(manaCoreName))
        {
            res = instance.database.manaCoreBaseObjMap[manaCoreName];
        }

        return res;
    }

    /// <summary>
    /// Rebuilds the mana maps when the list is null, then returns whatever list the database holds.
    /// </summary>
    public static List<ManaCoreBaseObj> GetManaCoreBaseList()
    {
        if (instance.database.manaCoreBaseObjList == null)
        {
            instance.database.ResyncManaCoreBaseMaps();
        }

        return instance.database.manaCoreBaseObjList;
    }

    public static List<MetaBaseObj> GetCraftableMetaBaseList()
    {
        return instance.database.metaBaseObjCraftableList;
    }

    public static List<MetaBaseObj> GetMetaBaseList()
    {
        return instance.database.metaBaseObjList;
    }

    public static MetaBaseObj GetMetaBase(string metaName)
    {
        MetaBaseObj res = null;
        if (instance.database.metaBaseObjMap == null)
        {
            instance.database.ResyncMetaBaseMaps();
        }

        if (instance.database.metaBaseObjMap.ContainsKey(metaName))
        {
            res = instance.database.metaBaseObjMap[metaName];
        }

        return res;
    }

    /// <summary>
    /// The rebuild depends on metaBaseObjMap being null, and the type map is then indexed by grade
    /// with no range check.
    /// </summary>
    public static MetaBaseObj GetMetaBaseByTypeAndGrade(string type, int grade)
    {
        MetaBaseObj res = null;
        if (instance.database.metaBaseObjMap == null)
        {
            instance.database.ResyncMetaBaseMaps();
        }

        if (instance.database.metaBaseObjTypeMap.ContainsKey(type))
        {
            res = instance.database.metaBaseObjTypeMap[type][grade];
        }

        return res;
    }

    /// <summary>
    /// Skill bases are keyed by part id and level joined with an underscore, so part "X" at level 3
    /// reads "X_3". Returns null when the map is unset or the key is absent.
    /// </summary>
    public static AxieSkillBase GetAxieSkillBase(PartBase partBase, int level)
    {
        var axieSkillId = partBase.partId + "_" + level;
        AxieSkillBase res = null;
        if (instance.database.axieSkillBaseObjMap != null && instance.database.axieSkillBaseObjMap.ContainsKey(axieSkillId))
        {
            return instance.database.axieSkillBaseObjMap[axieSkillId].ConvertToBase(partBase);
        }

        return res;
    }

    /// <summary>
    /// Stages are keyed by stageNo, and the map is rebuilt on first use.
    /// </summary>
    public static AxieStage GetAxieStage(int stageNo)
    {
        if (instance.database.stageMap == null)
        {
            instance.database.ResyncStageMap();
        }

        if (instance.database.stageMap.ContainsKey(stageNo))
        {
            return instance.database.stageMap[stageNo];
        }

        return null;
    }

    public static string GetAxieBriefListResponse()
    {
        return instance.database.getAxieBriefListResponse;
    }

    public static string GetMonsterBriefListResponse()
    {
        return instance.database.getMonsterBriefListResponse;
    }

    public static List<TeamObj> GetTeamList()
    {
        return instance.database.teamList;
    }

    public static List<OfferBaseObj> GetOfferList()
    {
        return instance.database.offerBaseObjList;
    }
}
