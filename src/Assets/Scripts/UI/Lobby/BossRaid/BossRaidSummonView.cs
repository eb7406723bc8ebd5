/*
 * Holds the references for the boss raid summon panel: the chosen boss's art, duration and HP, a
 * list of boss choices built from a template, owner/contributor/MVP reward slots, requirement
 * slots with a validation message, and the request overlays.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class BossRaidSummonView : MonoBehaviour
{
    [Header("Navigation")]
    public Button closeButton;
    public Button summonButton;
    public TMP_Text summonButtonText;

    [Header("Boss")]
    public Image artworkImage;
    public TMP_Text bossNameText;
    public TMP_Text durationText;
    public Image hpFillImage;
    public TMP_Text hpText;
    public RectTransform bossChoicesContent;
    /// <summary>
    /// Template for each entry added under bossChoicesContent.
    /// </summary>
    public BossRaidChoiceView bossChoiceTemplate;
    public TMP_Text bossChoicesLabel;

    [Header("Rewards")]
    public BossRaidRewardSlotView[] ownerRewardSlots;
    public BossRaidRewardSlotView[] contributorRewardSlots;
    public GameObject mvpRewardRoot;
    public BossRaidRewardSlotView[] mvpRewardSlots;

    [Header("Requirements")]
    public BossRaidRewardSlotView[] requirementSlots;
    public GameObject requirementsEligibleFrame;
    public TMP_Text validationText;

    [Header("Request State")]
    public GameObject loadingState;
    public GameObject errorState;
    public TMP_Text errorText;

    /// <summary>
    /// Same rules as the detail panel: the loading and error overlays are independent, and a null
    /// error clears the text.
    /// </summary>
    public void SetRequestState(bool loading, string error)
    {
        if (loadingState != null) loadingState.SetActive(loading);
        if (errorState != null) errorState.SetActive(!string.IsNullOrEmpty(error));
        if (errorText != null) errorText.text = error ?? string.Empty;
    }
}
