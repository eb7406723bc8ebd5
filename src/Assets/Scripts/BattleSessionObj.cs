/*
 * Serializable battle session record: ids, status, result, experience and shard rewards, and
 * start, expiry and end times as longs, plus both sides' wallets and team setups. It also carries
 * an int energy flag, a boss raid id under two spellings, mana core ids as one string, damage
 * dealt, and an arena point audit for each team.
 */
using System;
using UnityEngine;

[Serializable]
public class BattleSessionObj {

    public string id;
    public string axieIds;
    public string status;
    public string battleSessionAccountWalletId;
    public string battleSessionStageId;
    public int hasEnergy;
    public int result;
    public int expReward;
    public int shardReward;
    public long startDate;
    public long expiryDate;
    public long endDate;

    public string bossRaidID;
    public string bossRaidId;
    public string manaCoreIds;
    public int damageDealt;

    public AccountWalletObj AccountWallet;
    public AccountWalletObj DefAccountWallet;

    public TeamSetupObj offTeam;
    public TeamSetupObj defTeam;

    public ArenaPointAuditMiniObj offTeamArenaInit;
    public ArenaPointAuditMiniObj defTeamArenaInit;
}
