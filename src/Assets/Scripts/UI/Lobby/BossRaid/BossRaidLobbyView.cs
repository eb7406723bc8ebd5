/*
 * Holds the references for the boss raid lobby: tab buttons with focus markers, weekly summary
 * texts, and a scrolling list of raid rows. It switches tabs and the loading, empty and error
 * overlays. The timer and hunter point texts can be found by hierarchy path when they are not
 * assigned.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class BossRaidLobbyView : MonoBehaviour
{
    [Header("Navigation")]
    public Button backButton;
    public Button activeButton;
    public Button myRaidsButton;
    public Button completedButton;
    public Button summonButton;
    public GameObject activeFocus;
    public GameObject myRaidsFocus;
    public GameObject completedFocus;

    [Header("Summary")]
    public TMP_Text weeklyAttemptsText;
    public TMP_Text weeklyResetTimerText;
    public TMP_Text hunterPointText;

    [Header("Raid List")]
    public ScrollRect scrollRect;
    public RectTransform contentRoot;
    public BossRaidNodeView rowPrefab;

    public GameObject loadingState;
    public GameObject emptyState;
    public TMP_Text emptyText;
    public GameObject errorState;
    public TMP_Text errorText;

    /// <summary>
    /// The selected tab shows its focus marker and hides its own button, while the other two tabs
    /// show their buttons. For example, Completed turns on completedFocus, hides completedButton,
    /// and leaves activeButton and myRaidsButton visible.
    /// </summary>
    public void SetTab(BossRaidTab tab)
    {
        if (activeFocus != null) activeFocus.SetActive(tab == BossRaidTab.Active);
        if (myRaidsFocus != null) myRaidsFocus.SetActive(tab == BossRaidTab.MyRaids);
        if (completedFocus != null) completedFocus.SetActive(tab == BossRaidTab.Completed);
        if (activeButton != null) activeButton.gameObject.SetActive(tab != BossRaidTab.Active);
        if (myRaidsButton != null) myRaidsButton.gameObject.SetActive(tab != BossRaidTab.MyRaids);
        if (completedButton != null) completedButton.gameObject.SetActive(tab != BossRaidTab.Completed);
    }

    /// <summary>
    /// Falls back to a fixed child path and caches the result in the field, so later calls skip the
    /// lookup. It returns null if the path is missing or has no TMP_Text.
    /// </summary>
    public TMP_Text GetWeeklyResetTimerText()
    {
        if (weeklyResetTimerText != null) return weeklyResetTimerText;
        var candidate = transform.Find("BossRaidSummary/WeeklyChallenge/Timer/Text_Time");
        if (candidate != null) weeklyResetTimerText = candidate.GetComponent<TMP_Text>();
        return weeklyResetTimerText;
    }

    /// <summary>
    /// Uses the same lazy lookup and caching as the timer text, but with its own path.
    /// </summary>
    public TMP_Text GetHunterPointText()
    {
        if (hunterPointText != null) return hunterPointText;
        var candidate = transform.Find("BossRaidSummary/HunterPoints/HunterPointText");
        if (candidate != null) hunterPointText = candidate.GetComponent<TMP_Text>();
        return hunterPointText;
    }

    /// <summary>
    /// The empty overlay yields to loading and to any error. For example, loading=false,
    /// empty=true, error="x" shows the error and hides the empty overlay.
    /// </summary>
    public void SetState(bool loading, bool empty, string error)
    {
        if (loadingState != null) loadingState.SetActive(loading);
        if (emptyState != null) emptyState.SetActive(!loading && empty && string.IsNullOrEmpty(error));
        if (errorState != null) errorState.SetActive(!string.IsNullOrEmpty(error));
        if (errorText != null) errorText.text = error ?? string.Empty;
    }
}
