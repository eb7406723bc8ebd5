/*
 * Holds game-wide tunable values in one persistent Unity component and exposes them through static
 * getters. Awake keeps the first instance alive across scene loads and destroys any later copy.
 * SetFormula then overwrites fields from a SettingList, and every getter reads from that one
 * instance. Most getters dereference instance directly, so they need an Awake to have run first,
 * while the bonus and skill-level getters fall back to defaults when no instance exists. The
 * skill-level helpers combine the configured cap with a cap derived from an axie's spiritGrade.
 */
using UnityEngine;

public class AxieFormulaHelper : MonoBehaviour {
	/// <summary>
	/// Skill levels above DEFAULT_MAX_SKILL_LEVEL unlock by spiritGrade through the three threshold
	/// constants, and SUPPORTED_MAX_SKILL_LEVEL bounds any configured cap.
	/// </summary>
	public const int DEFAULT_MAX_SKILL_LEVEL = 7;
	public const int SUPPORTED_MAX_SKILL_LEVEL = 10;
	public const int SKILL_LEVEL_8_REQUIRED_SPIRIT_GRADE = 2;
	public const int SKILL_LEVEL_9_REQUIRED_SPIRIT_GRADE = 4;
	public const int SKILL_LEVEL_10_REQUIRED_SPIRIT_GRADE = 6;

	/// <summary>
	/// Shared singleton assigned in Awake; every static accessor reads through it.
	/// </summary>
	public static AxieFormulaHelper instance;

	/// <summary>
	/// Defaults used until SetFormula supplies a value; a field whose lookup returns -999 or null
	/// keeps whatever value it last held.
	/// </summary>
	float bossModifier = 1.1f;
	string dojoEarningRateText = "Min";
	int dojoChallengeLimit = 10;
	int arenaChallengeLimit = 10;

	public int axpCap = 1000;
	public int axpPerBattle = 50;
    public bool boostAxpAtia = false; // 부스트시 경훈치
	public int speedScoutGemCost = 3;
	public int campExploreGemCost = 5;
	int maxSkillLevel = DEFAULT_MAX_SKILL_LEVEL;
	string seasonPassType = "SeasonPass4";
	string seasonScrollType = "MorphScroll4";
	string eventType = "Lunar";
	string airdropItemType = "HonorCore";
	bool xpBonusEnabled = false;
	float xpBonusFactor = 1f;
	bool shardBonusEnabled = false;
	float shardBonusFactor = 1f;

	void Awake() {

		// The first component to wake claims the singleton and survives scene changes; a later
		// duplicate destroys its own GameObject so the values live in one place.
		if (instance == null) {
			instance = this;
			DontDestroyOnLoad (gameObject);
		} else {
			Destroy (gameObject);
		}
	}

	/// <summary>
	/// Does nothing before any Awake. The skill cap and the bonus fields reset to defaults first,
	/// so even a null list clears them, while every other field keeps its previous value.
	/// </summary>
	public static void SetFormula (SettingList formulaSetting) {

        if (instance == null) {
            return;
        }
        
        // Init
        instance.maxSkillLevel = DEFAULT_MAX_SKILL_LEVEL;
        instance.xpBonusEnabled = false;
        instance.xpBonusFactor = 1f;
        instance.shardBonusEnabled = false;
        instance.shardBonusFactor = 1f;

        if (formulaSetting == null) {
            return;
        }

        // Each numeric lookup that returns -999 leaves the current field untouched, and each
        // string lookup is skipped when it returns null.
        float bossModifierSetting = formulaSetting.GetFloatValue(FormulaFactorConstants.BOSS_MODIFIER);
        if (bossModifierSetting != -999f) {
            instance.bossModifier = bossModifierSetting;
        }
        string dojoEarningRateTextSetting = formulaSetting.GetStringValue(FormulaFactorConstants.DOJO_EARNING_RATE);
        if (dojoEarningRateTextSetting != null) {
            instance.dojoEarningRateText = dojoEarningRateTextSetting;
        }
		int dojoChallengeLimitSetting = formulaSetting.GetIntValue(FormulaFactorConstants.DOJO_CHALLENGE_LIMIT);
        if (dojoChallengeLimitSetting != -999f) {
            instance.dojoChallengeLimit = dojoChallengeLimitSetting;
        }
		int arenaChallengeLimitSetting = formulaSetting.GetIntValue(FormulaFactorConstants.ARENA_CHALLENGE_LIMIT);
        if (arenaChallengeLimitSetting != -999f) {
            instance.arenaChallengeLimit = arenaChallengeLimitSetting;
        }

		int axpCapSetting = formulaSetting.GetIntValue (FormulaFactorConstants.AXP_CAP);
		if (axpCapSetting != -999f) {
			instance.axpCap = axpCapSetting;
		}
		int axpPerBattleSetting = formulaSetting.GetIntValue (FormulaFactorConstants.AXP_PER_BATTLE);
		if (axpPerBattleSetting != -999f) {
			instance.axpPerBattle = axpPerBattleSetting;
		}

        int boostAxpAtia = formulaSetting.GetIntValue (FormulaFactorConstants.BOOST_AXP_ATIA);
        if (boostAxpAtia != -999f) {
            // Only a value of exactly 1 turns the boost on; any other returned number, such as 0
            // or 2, turns it off.
            instance.boostAxpAtia = boostAxpAtia == 1 ? true : false;
        }

        int maxSkillLevelSetting = formulaSetting.GetIntValue (FormulaFactorConstants.MAX_SKILL_LEVEL);
        if (maxSkillLevelSetting != -999) {
            // Clamped to 1..10, so a setting of 15 stores 10 and a setting of 0 stores 1.
            instance.maxSkillLevel = Mathf.Clamp (maxSkillLevelSetting, 1, SUPPORTED_MAX_SKILL_LEVEL);
        }

        int speedScoutGemCostSetting = formulaSetting.GetIntValue (FormulaFactorConstants.SPEED_SCOUT_GEM_COST);
        if (speedScoutGemCostSetting != -999f) {
            instance.speedScoutGemCost = speedScoutGemCostSetting;
        }

		int campExploreGemCostSetting = formulaSetting.GetIntValue (FormulaFactorConstants.CAMP_EXPLORE_GEM_COST);
		if (campExploreGemCostSetting != -999f) {
			instance.campExploreGemCost = campExploreGemCostSetting;
		}

		string seasonPassTypeSetting = formulaSetting.GetStringValue(FormulaFactorConstants.SEASON_PASS_TYPE);
		if (seasonPassTypeSetting != null) {
			instance.seasonPassType = seasonPassTypeSetting;
		}

		string seasonScrollTypeSetting = formulaSetting.GetStringValue(FormulaFactorConstants.SEASON_SCROLL_TYPE);
		if (seasonScrollTypeSetting != null) {
			instance.seasonScrollType = seasonScrollTypeSetting;
		}

		string eventTypeSetting = formulaSetting.GetStringValue(FormulaFactorConstants.EVENT_TYPE);
		if (eventTypeSetting != null) {
			instance.eventType = eventTypeSetting;
		}

		string airdropItemTypeSetting = formulaSetting.GetStringValue(FormulaFactorConstants.AIRDROP_ITEM_TYPE);
		if (airdropItemTypeSetting != null) {
			instance.airdropItemType = airdropItemTypeSetting;
		}

        // Bonus flags and factors are rewritten with no -999 check: any flag value other than 1
        // disables the bonus, and a factor string that fails ParseBonusFactor becomes 1.
        instance.xpBonusEnabled = formulaSetting.GetIntValue(FormulaFactorConstants.XP_BONUS_ENABLED) == 1;
        instance.xpBonusFactor = ParseBonusFactor(formulaSetting.GetStringValue(FormulaFactorConstants.XP_BONUS_FACTOR));
        instance.shardBonusEnabled = formulaSetting.GetIntValue(FormulaFactorConstants.SHARD_BONUS_ENABLED) == 1;
        instance.shardBonusFactor = ParseBonusFactor(formulaSetting.GetStringValue(FormulaFactorConstants.SHARD_BONUS_FACTOR));
    }

	/// <summary>
	/// Parses with the invariant culture so "1.5" reads the same under every locale. Null or
	/// unparsable text, NaN, infinity and anything below 1 all return 1, so the factor is never
	/// below 1; for example "0.8" returns 1 and "2.5" returns 2.5.
	/// </summary>
	static float ParseBonusFactor (string valueText) {
		if (!float.TryParse(valueText, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float factorValue)) {
			return 1f;
		}
		if (float.IsNaN(factorValue) || float.IsInfinity(factorValue) || factorValue < 1f) {
			return 1f;
		}
		return factorValue;
	}

	/// <summary>
	/// Like the other plain getters, this dereferences instance without a null check, so it
	/// requires a live singleton.
	/// </summary>
	public static int GetSpeedScoutGemCost () {

		return instance.speedScoutGemCost;
	}

	public static int GetCampExploreGemCost () {

		return instance.campExploreGemCost;
	}

    public static float GetBossModifier () {

        return instance.bossModifier;
    }

    public static string GetDojoEarningRateText () {

        return instance.dojoEarningRateText;
    }

	public static string GetSeasonPassType() {

		return instance.seasonPassType;
	}

	public static string GetSeasonScrollType() {

		return instance.seasonScrollType;
	}

	public static string GetAirdropItemType() {

		return instance.airdropItemType;
	}

	public static string GetEventType() {

		return instance.eventType;
	}

	public static int GetDojoChallengeLimit () {

		return instance.dojoChallengeLimit;
	}

	public static int GetArenaChallengeLimit () {

		return instance.arenaChallengeLimit;
	}

	public static int GetAxpCap () {
	
		return instance.axpCap;
	}

	public static int GetAxpPerBattle () {
	
		return instance.axpPerBattle;
	}

	/// <summary>
	/// The bonus getters tolerate a missing instance, reporting the bonus as disabled and the
	/// factor as a neutral 1.
	/// </summary>
	public static bool IsXpBonusEnabled () {
		return instance != null && instance.xpBonusEnabled;
	}

	public static float GetXpBonusFactor () {
		return instance == null ? 1f : instance.xpBonusFactor;
	}

	public static bool IsShardBonusEnabled () {
		return instance != null && instance.shardBonusEnabled;
	}

	public static float GetShardBonusFactor () {
		return instance == null ? 1f : instance.shardBonusFactor;
	}

    /// <summary>
    /// Clamps again on read so the result stays within 1..10; with no instance it returns 7.
    /// </summary>
    public static int GetMaxSkillLevel () {
        if (instance == null) {
            return DEFAULT_MAX_SKILL_LEVEL;
        }
        return Mathf.Clamp(instance.maxSkillLevel, 1, SUPPORTED_MAX_SKILL_LEVEL);
    }

    /// <summary>
    /// Takes the smaller of the configured cap and the spiritGrade cap; for example, a configured
    /// 10 with spiritGrade 3 gives min(10, 8) = 8. A null axie yields the configured cap alone.
    /// </summary>
    public static int GetMaxSkillLevelForAxie (Axie axie) {
        if (axie == null) {
            return GetMaxSkillLevel();
        }
        return Mathf.Min(GetMaxSkillLevel(), GetMaxSkillLevelForSpiritGrade(axie.spiritGrade));
    }

    /// <summary>
    /// The highest threshold is checked first so each grade lands in exactly one band: grade 6 or
    /// more gives 10, 4–5 gives 9, 2–3 gives 8, and anything lower, including negatives, gives 7.
    /// </summary>
    public static int GetMaxSkillLevelForSpiritGrade (int spiritGrade) {
        if (spiritGrade >= SKILL_LEVEL_10_REQUIRED_SPIRIT_GRADE) {
            return SUPPORTED_MAX_SKILL_LEVEL;
        }
        if (spiritGrade >= SKILL_LEVEL_9_REQUIRED_SPIRIT_GRADE) {
            return 9;
        }
        if (spiritGrade >= SKILL_LEVEL_8_REQUIRED_SPIRIT_GRADE) {
            return 8;
        }
        return DEFAULT_MAX_SKILL_LEVEL;
    }

    /// <summary>
    /// Inverse of the spiritGrade bands: level 10 and above needs 6, level 9 needs 4, level 8 needs
    /// 2, and level 7 or below has no requirement, returned as 0.
    /// </summary>
    public static int GetRequiredSpiritGradeForSkillLevel (int skillLevel) {
        if (skillLevel >= 10) {
            return SKILL_LEVEL_10_REQUIRED_SPIRIT_GRADE;
        }
        if (skillLevel >= 9) {
            return SKILL_LEVEL_9_REQUIRED_SPIRIT_GRADE;
        }
        if (skillLevel >= 8) {
            return SKILL_LEVEL_8_REQUIRED_SPIRIT_GRADE;
        }
        return 0;
    }

    /// <summary>
    /// A level with no requirement passes even for a null axie; otherwise the axie must exist and
    /// meet the grade, so level 9 fails for grade 3 and passes for grade 4.
    /// </summary>
    public static bool MeetsSkillLevelSpiritGrade (Axie axie, int skillLevel) {
        int requiredSpiritGrade = GetRequiredSpiritGradeForSkillLevel(skillLevel);
        return requiredSpiritGrade <= 0 || (axie != null && axie.spiritGrade >= requiredSpiritGrade);
    }

	/// <summary>
	/// Returns the flag set from the BOOST_AXP_ATIA setting; like the other plain getters, it needs
	/// the singleton to exist.
	/// </summary>
	public static bool GetBoosAxpAtia () {

		return instance.boostAxpAtia;
	}
}
