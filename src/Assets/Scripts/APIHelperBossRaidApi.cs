/*
 * Implements IBossRaidApi by passing each boss raid request to the matching static APIHelper
 * method. Each response property reads a field of APIHelper.instance when it is accessed and
 * stores nothing itself, so it returns whatever APIHelper last put in that field. The interface
 * can therefore be replaced, for example in tests, while the real requests still go through
 * APIHelper.
 */
using UnityEngine.Events;

public class APIHelperBossRaidApi : IBossRaidApi
{
    /// <summary>
    /// Reading any of these properties needs APIHelper.instance to be set; each access goes to the
    /// current singleton.
    /// </summary>
    public BossRaidLobbyResponse LobbyResponse => APIHelper.instance.refreshBossRaidLobbyResponse;
    public BossRaidBoardResponse BoardResponse => APIHelper.instance.refreshBossRaidBoardResponse;
    public BossRaidDetailResponse DetailResponse => APIHelper.instance.refreshBossRaidDetailResponse;
    public BossRaidMyRaidsResponse MyRaidsResponse => APIHelper.instance.refreshMyBossRaidsResponse;
    public BossRaidOpenResponse OpenResponse => APIHelper.instance.openBossRaidResponse;
    public BossRaidInitiateAttackResponse InitiateResponse => APIHelper.instance.initiateBossRaidAttackResponse;
    public BossRaidEndAttackResponse EndResponse => APIHelper.instance.endBossRaidAttackResponse;
    public BossRaidClaimRewardResponse ClaimResponse => APIHelper.instance.claimBossRaidRewardResponse;

    /// <summary>
    /// Arguments and callback are passed on unchanged; every request method below does the same.
    /// </summary>
    public void RefreshLobby(string accountWalletId, string view, UnityAction callback)
    {
        APIHelper.RefreshBossRaidLobby(accountWalletId, view, callback);
    }

    public void RefreshBoard(string accountWalletId, UnityAction callback)
    {
        APIHelper.RefreshBossRaidBoard(accountWalletId, callback);
    }

    public void RefreshDetail(string accountWalletId, string bossRaidId, UnityAction callback)
    {
        APIHelper.RefreshBossRaidDetail(accountWalletId, bossRaidId, callback);
    }

    public void RefreshMyRaids(string accountWalletId, string view, UnityAction callback)
    {
        APIHelper.RefreshMyBossRaids(accountWalletId, view, callback);
    }

    public void Open(BossRaidOpenRequest request, UnityAction callback)
    {
        APIHelper.OpenBossRaid(request, callback);
    }

    public void Initiate(BossRaidAttackRequest request, UnityAction callback)
    {
        APIHelper.InitiateBossRaidAttack(request, callback);
    }

    public void End(BossRaidEndAttackRequest request, UnityAction callback)
    {
        APIHelper.EndBossRaidAttack(request, callback);
    }

    public void Claim(BossRaidDetailRequest request, UnityAction callback)
    {
        APIHelper.ClaimBossRaidReward(request, callback);
    }
}
