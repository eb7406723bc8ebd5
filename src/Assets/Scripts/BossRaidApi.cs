/*
 * Sets out the boss raid service contract built on Unity callbacks. Every method returns void and
 * its UnityAction takes no arguments, so the result of a call reaches callers only through the
 * response properties. Those properties are read-only in this interface.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Events;

public interface IBossRaidApi
{
    BossRaidLobbyResponse LobbyResponse { get; }
    BossRaidBoardResponse BoardResponse { get; }
    BossRaidDetailResponse DetailResponse { get; }
    BossRaidMyRaidsResponse MyRaidsResponse { get; }
    BossRaidOpenResponse OpenResponse { get; }
    BossRaidInitiateAttackResponse InitiateResponse { get; }
    BossRaidEndAttackResponse EndResponse { get; }
    BossRaidClaimRewardResponse ClaimResponse { get; }

    void RefreshLobby(string accountWalletId, string view, UnityAction callback);
    void RefreshBoard(string accountWalletId, UnityAction callback);
    void RefreshDetail(string accountWalletId, string bossRaidId, UnityAction callback);
    void RefreshMyRaids(string accountWalletId, string view, UnityAction callback);
    void Open(BossRaidOpenRequest request, UnityAction callback);
    void Initiate(BossRaidAttackRequest request, UnityAction callback);
    void End(BossRaidEndAttackRequest request, UnityAction callback);
    /// <summary>
    /// Claim takes a BossRaidDetailRequest rather than a request type of its own.
    /// </summary>
    void Claim(BossRaidDetailRequest request, UnityAction callback);
}
