/*
 * Compact serializable battle session record: ids, status, result, experience and shard rewards,
 * and start, expiry and end times as longs. It also holds both sides' account wallets and team
 * setups.
 */
using System;
using UnityEngine;

[Serializable]
public class BattleSessionMiniObj {

    public string id;
    public string axieIds;
    public string status;
    public string battleSessionAccountWalletId;
    public string battleSessionStageId;
    public int result;
    public int expReward;
    public int shardReward;
    public long startDate;
    public long expiryDate;
    public long endDate;

    public AccountWalletMiniObj AccountWallet;
    public AccountWalletMiniObj DefAccountWallet;

    public TeamSetupObj offTeam;
    public TeamSetupObj defTeam;
}
