/*
 * Holds the scene references for the boss raid detail panel so other code can fill them in: boss
 * art and HP, raid facts, battle and ended buttons, three reward groups with eligibility frames
 * and claim buttons, and a ranking list built from a row prefab. Its one method switches the
 * loading and error overlays.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class BossRaidDetailView : MonoBehaviour
{
    [Header("Navigation")]
    public Button closeButton;

    [Header("Boss")]
    public Image artworkImage;
    public TMP_Text bossNameText;
    public TMP_Text timerText;
    public Image hpFillImage;
    public TMP_Text hpText;

    [Header("Raid Facts")]
    public Image ownerProfileImage;
    public TMP_Text ownerNameText;
    public TMP_Text minDamageText;
    public TMP_Text participantCountText;
    public TMP_Text weeklyAttemptsText;

    [Header("Actions")]
    public Button battleButton;
    public TMP_Text battleButtonText;
    public Button endedButton;
    public TMP_Text endedButtonText;
    public TMP_Text actionMessageText;

    [Header("Rewards")]
    public BossRaidRewardSlotView[] ownerRewardSlots;
    public BossRaidRewardSlotView[] contributorRewardSlots;
    public GameObject mvpRewardRoot;
    public BossRaidRewardSlotView[] mvpRewardSlots;
    public GameObject ownerEligibleFrame;
    public GameObject contributorEligibleFrame;
    public GameObject mvpEligibleFrame;
    public Button ownerClaimButton;
    public TMP_Text ownerClaimButtonText;
    public Button contributorClaimButton;
    public TMP_Text contributorClaimButtonText;
    public Button mvpClaimButton;
    public TMP_Text mvpClaimButtonText;

    [Header("Ranking")]
    public RectTransform rankingContentRoot;
    public RaidRankNodeView rankingRowPrefab;
    public GameObject noBattlesState;

    [Header("Request State")]
    public GameObject loadingState;
    public GameObject errorState;
    public TMP_Text errorText;

    /// <summary>
    /// The loading and error overlays are set independently, so both can show at once. A null or
    /// empty error hides the error overlay and clears its text, so an old message does not stay
    /// behind.
    /// </summary>
    public void SetRequestState(bool loading, string error)
    {
        if (loadingState != null) loadingState.SetActive(loading);
        if (errorState != null) errorState.SetActive(!string.IsNullOrEmpty(error));
        if (errorText != null) errorText.text = error ?? string.Empty;
    }
}
