/*
 * Serializable shapes for boss raids. Request wrappers build a nested data object in their
 * constructors. Response types share a result-code check and carry one BossRaidData payload, which
 * holds raid, base, participant and attack-log records. BossRaidData turns whichever lists the
 * payload filled into arrays that need no null check, and works out hit points from server-derived
 * values or from max HP minus total damage. Several records hold one value under two spellings of
 * a field name; their getters return the first spelling when it is non-empty, otherwise the
 * second.
 */
using System;
using UnityEngine;

[Serializable]
public class BossRaidBaseObjList {
    public BossRaidBaseObj[] items;
}

[Serializable]
public class BossRaidResponseBase {
    public string resultCode;
    public string resultMessage;
    public string errorCode;
    public bool alreadyProcessed;

    /// <summary>
    /// Success means the result code is exactly the string "0". A null code or any other value,
    /// such as "1", counts as failure, and errorCode is not consulted.
    /// </summary>
    public bool IsSuccess() {
        return resultCode != null && resultCode.Equals("0");
    }
}

/// <summary>
/// Each response type below adds only a data member of the same BossRaidData type, so they differ
/// only in class name.
/// </summary>
[Serializable]
public class BossRaidLobbyResponse : BossRaidResponseBase {
    public BossRaidData data;
}

[Serializable]
public class BossRaidBoardResponse : BossRaidResponseBase {
    public BossRaidData data;
}

[Serializable]
public class BossRaidDetailResponse : BossRaidResponseBase {
    public BossRaidData data;
}

[Serializable]
public class BossRaidMyRaidsResponse : BossRaidResponseBase {
    public BossRaidData data;
}

[Serializable]
public class BossRaidOpenResponse : BossRaidResponseBase {
    public BossRaidData data;
}

[Serializable]
public class BossRaidInitiateAttackResponse : BossRaidResponseBase {
    public BossRaidData data;
}

[Serializable]
public class BossRaidEndAttackResponse : BossRaidResponseBase {
    public BossRaidData data;
}

[Serializable]
public class BossRaidClaimRewardResponse : BossRaidResponseBase {
    public BossRaidData data;
}

[Serializable]
public class BossRaidData {
    public string nextToken;
    public long serverTime;
    public int weeklyAttemptsUsed;
    public int weeklyAttemptsMax;
    public int weeklyAttemptsRemaining;
    public long nextWeeklyResetAt;

    public BossRaidObj bossRaid;
    public BossRaidBaseObj bossRaidBase;
    public BossRaidBaseObj[] bossRaidBases;
    public BossRaidSummonStoneCountObj[] summonStoneCounts;
    public BossRaidViewObj[] bossRaids;
    public BossRaidObj[] raids;
    public BossRaidViewObj[] myRaids;
    public BossRaidParticipantObj myParticipant;
    public BossRaidParticipantObj[] participants;
    public BossRaidAttackLogObj[] recentAttacks;

    /// <summary>
    /// derivedRemainingHp and derivedTotalDamage feed the hit point getters below; the other
    /// summary fields mirror those on BossRaidViewObj.
    /// </summary>
    public int derivedTotalDamage;
    public int derivedRemainingHp;
    public bool derivedCleared;
    public int myTotalDamage;
    public int myBestDamage;
    public int myAttackCount;
    public bool claimable;
    public bool claimPending;
    public bool mvpEligible;
    public string ownerDisplayName;
    public string ownerProfileIconId;

    public bool passwordAccepted;
    public bool passwordRequired;
    public BattleSessionObj battleSession;
    public AxieStageBaseObj stage;
    public GenericItemResponseData reward;
    public GenericItemResponseData itemResponse;
    public GenericItemResponseData rewardData;

    /// <summary>
    /// Prefers the bossRaids view list and copies each view's bossRaid into the same index, so a
    /// null view gives a null entry. Failing that it returns the raids array as is. If neither was
    /// sent it returns an empty array, so callers can iterate without a null check.
    /// </summary>
    public BossRaidObj[] GetBoardRaids() {
        if (bossRaids != null) {
            var raidsFromViews = new BossRaidObj[bossRaids.Length];
            for (int i = 0; i < raidsFromViews.Length; i++) {
                raidsFromViews[i] = bossRaids[i] != null ? bossRaids[i].bossRaid : null;
            }
            return raidsFromViews;
        }
        if (raids != null) {
            return raids;
        }
        return new BossRaidObj[0];
    }

    /// <summary>
    /// Maps myRaids the same way. When myRaids is null it falls back to GetBoardRaids, so a payload
    /// that carries only the board list returns that list here too.
    /// </summary>
    public BossRaidObj[] GetMyRaids() {
        if (myRaids != null) {
            var raidsFromViews = new BossRaidObj[myRaids.Length];
            for (int i = 0; i < raidsFromViews.Length; i++) {
                raidsFromViews[i] = myRaids[i] != null ? myRaids[i].bossRaid : null;
            }
            return raidsFromViews;
        }
        return GetBoardRaids();
    }

    /// <summary>
    /// Returns an empty array in place of a null list, as GetRecentAttacks does below.
    /// </summary>
    public BossRaidParticipantObj[] GetParticipants() {
        if (participants == null) {
            return new BossRaidParticipantObj[0];
        }
        return participants;
    }

    public BossRaidAttackLogObj[] GetRecentAttacks() {
        if (recentAttacks == null) {
            return new BossRaidAttackLogObj[0];
        }
        return recentAttacks;
    }

    /// <summary>
    /// A positive derivedRemainingHp is returned as is. Otherwise remaining HP is max HP minus
    /// derivedTotalDamage, floored at zero, using the raid's maxHp if positive, else the base's.
    /// For example, derived 0, maxHp 1000 and total damage 300 give 700, while damage 1200 gives 0.
    /// With no positive max HP the result is 0.
    /// </summary>
    public int GetRemainingHp() {
        if (derivedRemainingHp > 0) {
            return derivedRemainingHp;
        }
        if (bossRaid != null && bossRaid.maxHp > 0) {
            return Mathf.Max(0, bossRaid.maxHp - derivedTotalDamage);
        }
        if (bossRaidBase != null && bossRaidBase.maxHp > 0) {
            return Mathf.Max(0, bossRaidBase.maxHp - derivedTotalDamage);
        }
        return 0;
    }

    /// <summary>
    /// Unlike GetRemainingHp, this returns the base's maxHp even when it is zero or negative. Only
    /// a null base yields 0.
    /// </summary>
    public int GetMaxHp() {
        if (bossRaid != null && bossRaid.maxHp > 0) {
            return bossRaid.maxHp;
        }
        if (bossRaidBase == null) {
            return 0;
        }
        return bossRaidBase.maxHp;
    }

    /// <summary>
    /// Counts negative damage as 0 and keeps the result between 0 and max HP. For example, 700
    /// remaining with 250 damage gives 450, and with 900 damage gives 0.
    /// </summary>
    public int GetRemainingHpAfterDamage(int attemptDamage) {
        int clampedDamage = Mathf.Max(0, attemptDamage);
        int maxHp = Mathf.Max(0, GetMaxHp());
        return Mathf.Clamp(GetRemainingHp() - clampedDamage, 0, maxHp);
    }

    /// <summary>
    /// Turns the HP reported after a battle into damage dealt, capped at the HP before it. For
    /// example, 700 before and 450 reported give 250. A report of 800 gives 0, and a negative
    /// report counts as 0, giving the full 700.
    /// </summary>
    public int GetEffectiveDamageFromRuntimeHp(int runtimeRemainingHp) {
        int remainingHpBefore = Mathf.Max(0, GetRemainingHp());
        int clampedRuntimeHp = Mathf.Max(0, runtimeRemainingHp);
        return Mathf.Clamp(remainingHpBefore - clampedRuntimeHp, 0, remainingHpBefore);
    }
}

[Serializable]
public class BossRaidSummonStoneCountObj {
    public string itemBaseId;
    public int quantity;
}

[Serializable]
public class BossRaidViewObj {
    public BossRaidObj bossRaid;
    public BossRaidBaseObj bossRaidBase;
    public BossRaidParticipantObj myParticipant;
    public int derivedTotalDamage;
    public int derivedRemainingHp;
    public bool derivedCleared;
    public int myTotalDamage;
    public int myBestDamage;
    public int myAttackCount;
    public bool claimable;
    public bool claimPending;
    public bool mvpEligible;
    public string ownerDisplayName;
    public string ownerProfileIconId;
}

[Serializable]
public class BossRaidObj {
    public string id;
    public string bossKey;
    public string ownerAccountWalletID;
    public string ownerAccountWalletId;
    public string status;
    public int hasPassword;
    public int maxHp;
    public int maxParticipants;
    public int participantCount;
    public string mvpRewardBundle;
    public int attackTimeoutSeconds;
    public long expiresAt;
    public long clearedAt;
    public long claimTimestamp;
    public long mvpFinalizedAt;
    public long acknowledgedAt;
    public long createdAt;
    public long updatedAt;
    public AccountWalletObj OwnerAccountWallet;

    /// <summary>
    /// A null or empty status counts as open, and the check ignores case, so "open" also matches.
    /// </summary>
    public bool IsOpen() {
        return string.IsNullOrEmpty(status) || status.Equals("OPEN", StringComparison.OrdinalIgnoreCase);
    }

    public bool IsCleared() {
        return status != null && status.Equals("CLEARED", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// A raid is expired either by its status, checked without regard to case, or by time. The time
    /// check is skipped while expiresAt or serverTime is zero or less. Expiry starts at the exact
    /// tick, so expiresAt 500 with serverTime 500 is already expired.
    /// </summary>
    public bool IsExpired(long serverTime) {
        return string.Equals(status, "EXPIRED", StringComparison.OrdinalIgnoreCase) ||
               (expiresAt > 0 && serverTime > 0 && serverTime >= expiresAt);
    }

    /// <summary>
    /// Returns the ID spelling when it is non-empty, otherwise the Id spelling, which may itself be
    /// null.
    /// </summary>
    public string GetOwnerAccountWalletId() {
        if (!string.IsNullOrEmpty(ownerAccountWalletID)) {
            return ownerAccountWalletID;
        }
        return ownerAccountWalletId;
    }
}

[Serializable]
public class BossRaidBaseObj {
    public string id;
    public string bossKey;
    public string name;
    public int tier;
    public int sequence;
    public int enabled;
    public string monsterID;
    public string monsterId;
    public string modeBaseKey;
    public string summonStoneItemBaseType;
    public string summonStoneItemBaseID;
    public string summonStoneItemBaseId;
    public int shardCost;
    public int maxHp;
    public int durationHours;
    public int attackTimeoutSeconds;
    public int maxParticipants;
    public int minDamage;
    public string ownerRewardBundle;
    public string contributorRewardBundle;
    public string mvpRewardBundle;
    public string manaCoreEffectBaseId;

    /// <summary>
    /// Uses the same two-spelling rule as the owner id getter on BossRaidObj.
    /// </summary>
    public string GetMonsterId() {
        if (!string.IsNullOrEmpty(monsterID)) {
            return monsterID;
        }
        return monsterId;
    }

    /// <summary>
    /// Prefers the ID spelling when it is non-empty, otherwise returns the Id spelling.
    /// </summary>
    public string GetSummonStoneItemBaseId() {
        if (!string.IsNullOrEmpty(summonStoneItemBaseID)) {
            return summonStoneItemBaseID;
        }
        return summonStoneItemBaseId;
    }

    public string GetSummonStoneItemBaseType() {
        return summonStoneItemBaseType;
    }

    /// <summary>
    /// Falls back from name to bossKey, and to the literal "Boss Raid" when both are null or empty.
    /// </summary>
    public string GetDisplayName() {
        if (!string.IsNullOrEmpty(name)) {
            return name;
        }
        return string.IsNullOrEmpty(bossKey) ? "Boss Raid" : bossKey;
    }
}

[Serializable]
public class BossRaidParticipantObj {
    public string id;
    public string bossRaidID;
    public string bossRaidId;
    public string accountWalletID;
    public string accountWalletId;
    public string role;
    public long claimedAt;
    public bool claimed;
    public string displayName;
    public string profileIconId;
    public int rank;
    public bool currentPlayer;
    public bool mvp;
    public long ttlDate;
    public AccountWalletObj AccountWallet;
    public int totalDamage;
    public int bestDamage;
    public int attackCount;

    /// <summary>
    /// Compares role to "Owner" without regard to case; a null role is never the owner.
    /// </summary>
    public bool IsOwner() {
        return role != null && role.Equals("Owner", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Either the flag or any positive claimedAt counts as claimed, so a record with claimed false
    /// but claimedAt set still counts.
    /// </summary>
    public bool HasClaimed() {
        return claimed || claimedAt > 0;
    }

    public string GetAccountWalletId() {
        if (!string.IsNullOrEmpty(accountWalletID)) {
            return accountWalletID;
        }
        return accountWalletId;
    }
}

[Serializable]
public class BossRaidAttackLogObj {
    public string id;
    public string bossRaidID;
    public string bossRaidId;
    public string accountWalletID;
    public string accountWalletId;
    public int damageDealt;
    public string displayName;
    public long startDate;
    public long endDate;
    public string status;
    public AccountWalletObj AccountWallet;
}

/// <summary>
/// Each request wrapper puts all its fields under a single data member, and its constructor passes
/// the arguments straight to that data's constructor.
/// </summary>
[Serializable]
public class BossRaidAccountRequest {
    public BossRaidAccountRequestData data;

    public BossRaidAccountRequest(string accountWalletId) {
        data = new BossRaidAccountRequestData(accountWalletId);
    }
}

[Serializable]
public class BossRaidAccountRequestData {
    public string id;
    public string accountWalletId;

    /// <summary>
    /// The wallet id is written to both id and accountWalletId, so the two fields hold the same
    /// value after construction.
    /// </summary>
    public BossRaidAccountRequestData(string accountWalletId) {
        id = accountWalletId;
        this.accountWalletId = accountWalletId;
    }
}

[Serializable]
public class BossRaidDetailRequest {
    public BossRaidDetailRequestData data;

    public BossRaidDetailRequest(string accountWalletId, string bossRaidId) {
        data = new BossRaidDetailRequestData(accountWalletId, bossRaidId);
    }
}

[Serializable]
public class BossRaidDetailRequestData : BossRaidAccountRequestData {
    public string requestId;
    public string bossRaidId;
    public string raidId;

    /// <summary>
    /// Each construction draws a new Guid for requestId, so two requests for the same raid still
    /// carry different ids. bossRaidId and raidId get the same value.
    /// </summary>
    public BossRaidDetailRequestData(string accountWalletId, string bossRaidId) : base(accountWalletId) {
        requestId = Guid.NewGuid().ToString();
        this.bossRaidId = bossRaidId;
        raidId = bossRaidId;
    }
}

[Serializable]
public class BossRaidOpenRequest {
    public BossRaidOpenRequestData data;

    public BossRaidOpenRequest(string accountWalletId, string bossKey) {
        data = new BossRaidOpenRequestData(accountWalletId, bossKey);
    }
}

[Serializable]
public class BossRaidOpenRequestData : BossRaidAccountRequestData {
    public string requestId;
    public string bossKey;

    /// <summary>
    /// Like the detail data, each construction draws a fresh Guid for requestId.
    /// </summary>
    public BossRaidOpenRequestData(string accountWalletId, string bossKey) : base(accountWalletId) {
        requestId = Guid.NewGuid().ToString();
        this.bossKey = bossKey;
    }
}

[Serializable]
public class BossRaidAttackRequest {
    public BossRaidAttackRequestData data;

    public BossRaidAttackRequest(string accountWalletId, string bossRaidId, string teamSetupId) {
        data = new BossRaidAttackRequestData(accountWalletId, bossRaidId, teamSetupId);
    }
}

[Serializable]
public class BossRaidAttackRequestData : BossRaidDetailRequestData {
    public string teamSetupId;
    public string teamId;

    /// <summary>
    /// The base constructor has already set a requestId and both raid ids. This constructor
    /// replaces requestId with another new Guid and copies the team setup id into both teamSetupId
    /// and teamId.
    /// </summary>
    public BossRaidAttackRequestData(string accountWalletId, string bossRaidId, string teamSetupId) : base(accountWalletId, bossRaidId) {
        requestId = Guid.NewGuid().ToString();
        this.teamSetupId = teamSetupId;
        teamId = teamSetupId;
    }
}

[Serializable]
public class BossRaidEndAttackRequest {
    public BossRaidEndAttackRequestData data;

    public BossRaidEndAttackRequest(string accountWalletId, string bossRaidId, string battleSessionId, int result, int damageDealt, string battleData) {
        data = new BossRaidEndAttackRequestData(accountWalletId, bossRaidId, battleSessionId, result, damageDealt, battleData);
    }
}

[Serializable]
public class BossRaidEndAttackRequestData : BossRaidDetailRequestData {
    public string battleSessionId;
    public int result;
    public int damageDealt;
    public string battleData;

    /// <summary>
    /// Adds the battle outcome on top of the detail data, including that data's fresh requestId.
    /// result, damageDealt and battleData are passed through unchanged.
    /// </summary>
    public BossRaidEndAttackRequestData(string accountWalletId, string bossRaidId, string battleSessionId, int result, int damageDealt, string battleData) : base(accountWalletId, bossRaidId) {
        this.battleSessionId = battleSessionId;
        this.result = result;
        this.damageDealt = damageDealt;
        this.battleData = battleData;
    }
}
