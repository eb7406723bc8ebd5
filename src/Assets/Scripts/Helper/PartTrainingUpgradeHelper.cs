/*
 * Works out what it costs to train a part's skill level: the skill exp and shards needed to reach
 * a target level, the whole gems that cover any shard shortfall, and the highest level the current
 * shard balance reaches. BuildTargetPreview starts from BuildInvalidPreview, which clamps balances
 * and levels and fills maxReachableLevel, then adds the target's costs and sets isValid last.
 * Per-level exp comes from GetExpRequiredForLevel, which reads the database at level minus one.
 * Spirit-grade limits apply only when an axie is passed.
 */
using System;
using UnityEngine;

[Serializable]
public class PartTrainingUpgradePreview {
    /// <summary>
    /// Each shard gives 2 skill exp, so shard spend is exp divided by 2 and rounded up: 7 exp costs
    /// 4 shards.
    /// </summary>
    public const int ShardToSkillExpRate = 2;
    /// <summary>
    /// One gem buys 1000 shards, and top-ups are paid in whole gems.
    /// </summary>
    public const int GemToShardRate = 1000;
    public bool isValid;
    public bool isMaxLevel;
    public int currentLevel;
    public int currentExp;
    public int maxLevel;
    public int targetLevel;
    public int currentTargetSkillExp;
    public int totalTargetSkillExp;
    public int requiredSkillExp;
    public int requiredShardSpend;
    public int currentShardBalance;
    public int currentGemBalance;
    public int missingShardAmount;
    public int gemTopUpCost;
    public int topUpShardAmount;
    public int unusedTopUpShards;
    public int maxReachableLevel;
    public int currentSpiritGrade;
    public int requiredSpiritGrade;
    public bool isSpiritGradeLocked;

    public bool CanAffordWithShards() {
        return isValid && missingShardAmount <= 0;
    }

    /// <summary>
    /// This route applies only when shards alone fall short, so it never overlaps
    /// CanAffordWithShards, and the gem balance must cover the whole rounded-up gem cost.
    /// </summary>
    public bool CanAffordWithGemTopUp() {
        return isValid && missingShardAmount > 0 && gemTopUpCost > 0 && currentGemBalance >= gemTopUpCost;
    }
}

public static class PartTrainingUpgradeHelper {
    public static PartTrainingUpgradePreview BuildNextPreview(Part part, int shardBalance, int gemBalance) {
        return BuildNextPreview(part, shardBalance, gemBalance, null);
    }

    public static PartTrainingUpgradePreview BuildNextPreview(Part part, int shardBalance, int gemBalance, Axie axie) {
        if (part == null) {
            return BuildInvalidPreview(part, shardBalance, gemBalance, axie);
        }

        return BuildTargetPreview(part, part.level + 1, shardBalance, gemBalance, axie);
    }

    public static PartTrainingUpgradePreview BuildTargetPreview(Part part, int targetLevel, int shardBalance, int gemBalance) {
        return BuildTargetPreview(part, targetLevel, shardBalance, gemBalance, null);
    }

    public static PartTrainingUpgradePreview BuildTargetPreview(Part part, int targetLevel, int shardBalance, int gemBalance, Axie axie) {
        // Starting from the invalid baseline means the null-part exit still returns clamped
        // balances, and every later path keeps the current level, exp and maxReachableLevel filled
        // in.
        PartTrainingUpgradePreview preview = BuildInvalidPreview(part, shardBalance, gemBalance, axie);
        if (part == null) {
            return preview;
        }

        preview.targetLevel = targetLevel;
        preview.currentSpiritGrade = axie != null ? Mathf.Max(0, axie.spiritGrade) : preview.currentSpiritGrade;
        preview.requiredSpiritGrade = AxieFormulaHelper.GetRequiredSpiritGradeForSkillLevel(targetLevel);
        // Without an axie the lock never applies, whatever grade the target level requires.
        preview.isSpiritGradeLocked = axie != null && preview.requiredSpiritGrade > 0 && preview.currentSpiritGrade < preview.requiredSpiritGrade;
        preview.totalTargetSkillExp = GetTotalTargetSkillExp(part, targetLevel);
        // Stored exp is capped at the total the target needs, and it is 0 when the target is not
        // above the current level.
        preview.currentTargetSkillExp = preview.totalTargetSkillExp > 0 ? Mathf.Clamp(preview.currentExp, 0, preview.totalTargetSkillExp) : 0;
        preview.requiredSkillExp = GetRequiredSkillExp(part, targetLevel);
        preview.requiredShardSpend = Mathf.CeilToInt(preview.requiredSkillExp / (float) PartTrainingUpgradePreview.ShardToSkillExpRate);
        preview.missingShardAmount = Mathf.Max(0, preview.requiredShardSpend - preview.currentShardBalance);
        preview.gemTopUpCost = GetGemTopUpCost(preview.missingShardAmount);
        preview.topUpShardAmount = preview.gemTopUpCost * PartTrainingUpgradePreview.GemToShardRate;
        // Example: 1500 missing shards cost 2 gems, which buy 2000 shards and leave 500 unused.
        preview.unusedTopUpShards = Mathf.Max(0, preview.topUpShardAmount - preview.missingShardAmount);
        // Targets outside the valid range still get cost figures, because the helpers clamp them,
        // but stay invalid; a target whose exp is already fully stored also needs 0 shards and so
        // is invalid.
        preview.isValid = !preview.isMaxLevel && targetLevel > preview.currentLevel && targetLevel <= preview.maxLevel && preview.requiredShardSpend > 0 && !preview.isSpiritGradeLocked;
        return preview;
    }

    public static int GetMaxReachableLevel(Part part, int shardBalance) {
        return GetMaxReachableLevel(part, shardBalance, null);
    }

    public static int GetMaxReachableLevel(Part part, int shardBalance, Axie axie) {
        if (part == null) {
            return 0;
        }

        int maxLevel = AxieDatabaseHelper.GetMaxPartLevel();
        int currentLevel = Mathf.Clamp(part.level, 1, maxLevel);
        // Without an axie, training is capped only by the database maximum part level.
        int maxTrainingLevel = axie != null ? AxieFormulaHelper.GetMaxSkillLevelForAxie(axie) : maxLevel;
        if (currentLevel >= maxTrainingLevel) {
            return currentLevel;
        }

        int currentExp = Mathf.Max(0, part.exp);
        int skillExpLeft = Mathf.Max(0, shardBalance) * PartTrainingUpgradePreview.ShardToSkillExpRate;
        int reachableLevel = currentLevel;

        // Greedy walk: each step pays what the next level still needs, and stored exp only reduces
        // the first step because it resets to 0 after each level-up.
        while (reachableLevel < maxTrainingLevel && skillExpLeft > 0) {
            int expRequired = GetExpRequiredForLevel(reachableLevel);
            int expNeeded = Mathf.Max(0, expRequired - currentExp);
            // A level whose requirement is already met, or is zero, is passed for free.
            if (expNeeded <= 0) {
                reachableLevel++;
                currentExp = 0;
                continue;
            }

            // Partial progress is not counted. Example: 3 shards give 6 exp; a level needing 10
            // with 5 stored costs 5, leaving 1, which is too little for a next level needing 12.
            if (skillExpLeft < expNeeded) {
                break;
            }

            skillExpLeft -= expNeeded;
            reachableLevel++;
            currentExp = 0;
        }

        return reachableLevel;
    }

    public static int GetRequiredShardSpend(Part part, int targetLevel) {
        int requiredSkillExp = GetRequiredSkillExp(part, targetLevel);
        return Mathf.CeilToInt(requiredSkillExp / (float) PartTrainingUpgradePreview.ShardToSkillExpRate);
    }

    /// <summary>
    /// Sums each level's full requirement and ignores stored exp, unlike GetRequiredSkillExp.
    /// </summary>
    public static int GetTotalTargetSkillExp(Part part, int targetLevel) {
        if (part == null) {
            return 0;
        }

        int maxLevel = AxieDatabaseHelper.GetMaxPartLevel();
        int currentLevel = Mathf.Clamp(part.level, 1, maxLevel);
        // The target is clamped into the range from the current level to the maximum, so a lower
        // target gives 0 and a higher one is capped.
        int resolvedTargetLevel = Mathf.Clamp(targetLevel, currentLevel, maxLevel);
        if (currentLevel >= maxLevel || resolvedTargetLevel <= currentLevel) {
            return 0;
        }

        int requiredExp = 0;
        for (int level = currentLevel; level < resolvedTargetLevel; level++) {
            requiredExp += GetExpRequiredForLevel(level);
        }
        return requiredExp;
    }

    public static int GetRequiredSkillExp(Part part, int targetLevel) {
        if (part == null) {
            return 0;
        }

        int maxLevel = AxieDatabaseHelper.GetMaxPartLevel();
        int currentLevel = Mathf.Clamp(part.level, 1, maxLevel);
        int resolvedTargetLevel = Mathf.Clamp(targetLevel, currentLevel, maxLevel);
        if (currentLevel >= maxLevel || resolvedTargetLevel <= currentLevel) {
            return 0;
        }

        int requiredExp = 0;
        int currentExp = Mathf.Max(0, part.exp);

        for (int level = currentLevel; level < resolvedTargetLevel; level++) {
            int expRequired = GetExpRequiredForLevel(level);
            // Stored exp offsets only the first level: a level needing 100 with 30 stored,
            // followed by one needing 120, totals 70 + 120 = 190.
            if (level == currentLevel) {
                requiredExp += Mathf.Max(0, expRequired - currentExp);
                continue;
            }

            requiredExp += expRequired;
        }

        return requiredExp;
    }

    /// <summary>
    /// Rounds up to whole gems: 1 missing shard costs 1 gem, and 1001 cost 2.
    /// </summary>
    public static int GetGemTopUpCost(int missingShardAmount) {
        if (missingShardAmount <= 0) {
            return 0;
        }

        return Mathf.CeilToInt(missingShardAmount / (float) PartTrainingUpgradePreview.GemToShardRate);
    }

    private static PartTrainingUpgradePreview BuildInvalidPreview(Part part, int shardBalance, int gemBalance, Axie axie) {
        int maxLevel = AxieDatabaseHelper.GetMaxPartLevel();
        // A null part reports level 0, below the clamped minimum of 1 that any real part gets.
        int currentLevel = part != null ? Mathf.Clamp(part.level, 1, maxLevel) : 0;
        return new PartTrainingUpgradePreview {
            currentLevel = currentLevel,
            currentExp = part != null ? Mathf.Max(0, part.exp) : 0,
            maxLevel = maxLevel,
            currentShardBalance = Mathf.Max(0, shardBalance),
            currentGemBalance = Mathf.Max(0, gemBalance),
            currentTargetSkillExp = 0,
            totalTargetSkillExp = 0,
            currentSpiritGrade = axie != null ? Mathf.Max(0, axie.spiritGrade) : 0,
            requiredSpiritGrade = 0,
            isSpiritGradeLocked = false,
            maxReachableLevel = part != null ? GetMaxReachableLevel(part, shardBalance, axie) : 0,
            isMaxLevel = part != null && currentLevel >= maxLevel,
            isValid = false
        };
    }

    /// <summary>
    /// Takes the level being left and reads database entry level minus one; negative values count
    /// as 0.
    /// </summary>
    private static int GetExpRequiredForLevel(int currentLevel) {
        return Mathf.Max(0, AxieDatabaseHelper.GetPartExpRequired(currentLevel - 1));
    }
}
