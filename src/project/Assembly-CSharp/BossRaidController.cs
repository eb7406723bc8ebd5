/*
 * Runs the boss raid lobby UI. It has a lobby panel with three tabs (board of active raids, the
 * player's ongoing raids, completed raids), a detail popup for one raid and a summon popup for
 * opening a new raid. Each server call goes through the current API object with a completion
 * callback; the callback reads the API's stored response, caches it in lobbyData, boardData,
 * myRaidsData or selectedDetailData, and re-renders. Refresh, detail, summon and claim each have
 * an in-flight flag that drops a second call while one is pending. Server time is estimated from
 * the last anchored server timestamp plus unscaled local time, and Update redraws timers and claim
 * countdowns once per second. Lobby rows, ranking rows and boss choices are pooled: they are grown
 * on demand and reused.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// MonoBehaviour that owns all three views; every view reference is null-checked before use, so the
/// component still runs with any of them unassigned.
/// </summary>
public class BossRaidController : MonoBehaviour
{
    /// <summary>
    /// Keys handed to lobbyController.BeginBlockingRequest; the matching callback ends the request
    /// under the same key, so each key must stay unique per request type.
    /// </summary>
    private const string BossRaidPanelRequestKey = "boss-raid.panel";
    private const string BossRaidOpenRequestKey = "boss-raid.open";
    private const string BossRaidBattleRequestKey = "boss-raid.battle";
    private const string BossRaidClaimRequestKey = "boss-raid.claim";
    /// <summary>
    /// Compared by IsEntryUnlocked against the account's latestStageCleared; it is public so other
    /// code can use the same threshold.
    /// </summary>
    public const int RequiredWildHuntLevel = 500;
    /// <summary>
    /// Capacity ceiling and fallback: NormalizeCapacity clamps to it, summon validation uses it as
    /// the upper bound, and RenderRanking draws at most this many rows.
    /// </summary>
    private const int MaxParticipants = 100;

    public AxieLobbyController lobbyController;
    public GameObject entryButtonRoot;
    public Button entryButton;
    public BossRaidLobbyView lobbyView;
    public BossRaidDetailView detailView;
    public BossRaidSummonView summonView;
    public BossRaidVisualMapping[] bossVisuals;

    /// <summary>
    /// Holds the last data passed to ApplyAttemptSummary, which can be a lobby, board, my-raids,
    /// detail or attack response. It drives the weekly timer and attempt limit, and it is a
    /// server-time fallback.
    /// </summary>
    [NonSerialized] public BossRaidData lobbyData;
    /// <summary>
    /// Board response for the Active tab; its serverTime is a fallback in CurrentServerTime.
    /// </summary>
    [NonSerialized] public BossRaidData boardData;
    /// <summary>
    /// Source for the My Raids and Completed tabs and for HasActiveOwnedRaid; a full lobby refresh
    /// sets it to the lobby response.
    /// </summary>
    [NonSerialized] public BossRaidData myRaidsData;
    /// <summary>
    /// Latest detail (or summon) response for the open popup; cleared when the popup opens a new
    /// raid or closes, which stops Update from ticking stale actions.
    /// </summary>
    [NonSerialized] public BossRaidData selectedDetailData;
    /// <summary>
    /// Raid shown in the detail popup. It may start as a stub holding only an id, and
    /// OnDetailLoaded replaces it with the server's raid.
    /// </summary>
    [NonSerialized] public BossRaidObj selectedRaid;

    /// <summary>
    /// Evaluated on every access, so swapping the provider's API with SetApiForTests takes effect
    /// on the next call.
    /// </summary>
    private IBossRaidApi Api => BossRaidApiProvider.Current;

    /// <summary>
    /// Pooled rows, index-aligned with renderedLobbyViews; Update walks both lists in parallel.
    /// </summary>
    private readonly List<BossRaidNodeView> lobbyRows = new List<BossRaidNodeView>();
    private readonly List<RaidRankNodeView> rankingRows = new List<RaidRankNodeView>();
    /// <summary>
    /// One saved ScrollRect position per tab, indexed by the tab's integer value. The initial 1 is
    /// the top of a vertical ScrollRect.
    /// </summary>
    private readonly float[] scrollPositions = { 1f, 1f, 1f };
    /// <summary>
    /// Keys already warned about in FindVisual, so each missing mapping is logged once.
    /// </summary>
    private readonly HashSet<string> missingVisualWarnings = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Keys of the form "detail:&lt;id&gt;" and "list:&lt;id&gt;". HashSet.Add returns false on
    /// repeats, so each raid triggers at most one automatic refresh per key for the component's
    /// lifetime.
    /// </summary>
    private readonly HashSet<string> finalizationRefreshRequested = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Snapshot of the views last drawn into lobbyRows, so Update can recheck claim countdowns
    /// without a new request.
    /// </summary>
    private readonly List<BossRaidViewObj> renderedLobbyViews = new List<BossRaidViewObj>();

    /// <summary>
    /// Tab shown first; DisplayBossRaidPanel also resets to MyRaids each time the panel opens.
    /// </summary>
    private BossRaidTab selectedTab = BossRaidTab.MyRaids;
    public BossRaidTab SelectedTab => selectedTab;
    /// <summary>
    /// Boss selected in the summon popup. RenderSummon re-resolves it by bossKey against the
    /// current enabled list, so a stale reference falls back to the default boss.
    /// </summary>
    private BossRaidBaseObj summonBase;
    private readonly List<BossRaidChoiceView> bossChoices = new List<BossRaidChoiceView>();
    /// <summary>
    /// Filled lazily from Resources by FindVisual and keyed case-insensitively by sprite name, so
    /// the bossKey has to equal the sprite name.
    /// </summary>
    private readonly Dictionary<string, BossRaidVisualMapping> resourceVisuals = new Dictionary<string, BossRaidVisualMapping>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Open request for the summon popup. A new one is built only when none exists for the current
    /// wallet and boss key, and it is cleared on boss change, popup open and any response.
    /// </summary>
    private BossRaidOpenRequest pendingSummonRequest;
    /// <summary>
    /// Makes BindButtons idempotent, so listeners are not stacked.
    /// </summary>
    private bool listenersBound;
    private bool refreshInFlight;
    private bool detailInFlight;
    private bool summonInFlight;
    private bool claimInFlight;
    /// <summary>
    /// Records whether the claim came from a list row: the callback then refreshes the tab instead
    /// of the detail popup, and shows errors in the error panel instead of inline.
    /// </summary>
    private bool refreshListAfterClaim;
    /// <summary>
    /// The button, text and original label of the claim in progress are kept so FinishClaimRequest
    /// can restore them if the claim fails.
    /// </summary>
    private Button activeClaimButton;
    private TMP_Text activeClaimButtonText;
    private string activeClaimButtonLabel;
    /// <summary>
    /// Clock anchor. renderedServerTime is a server timestamp and renderedRealtime is
    /// Time.unscaledTime when it was taken; CurrentServerTime extrapolates from this pair.
    /// </summary>
    private long renderedServerTime;
    private float renderedRealtime;
    /// <summary>
    /// Next unscaled time at which Update may run its timer pass, which throttles it to once per
    /// second.
    /// </summary>
    private float nextTimerRefreshAt;
    /// <summary>
    /// Lowest rarity rank; used for currency rewards, shards and items without a positive rank.
    /// </summary>
    private const int BaseMaterialRank = 1;

    /// <summary>
    /// Null when no lobby view is assigned.
    /// </summary>
    public GameObject bossRaidPanel => lobbyView != null ? lobbyView.gameObject : null;

    /// <summary>
    /// Replaces the provider's current API; because Api reads the provider on each access, later
    /// requests go to the replacement.
    /// </summary>
    public void SetApiForTests(IBossRaidApi api)
    {
        BossRaidApiProvider.SetForTests(api);
    }

    /// <summary>
    /// Starts with the entry button and all panels hidden. The entry stays hidden until
    /// SetEntryVisible(true) is called.
    /// </summary>
    private void Awake()
    {
        SetEntryVisible(false);
        BindButtons();
        if (detailView != null)
        {
            LobbyUiTransitionUtility.HideImmediate(detailView.gameObject);
        }
        if (summonView != null)
        {
            LobbyUiTransitionUtility.HideImmediate(summonView.gameObject);
        }
        HideBossRaidPanel();
    }

    /// <summary>
    /// Only the entry button's method-group listener is removed here; the other buttons are bound
    /// through AddClick once per component.
    /// </summary>
    private void OnDestroy()
    {
        if (entryButton != null)
        {
            entryButton.onClick.RemoveListener(DisplayBossRaidPanel);
        }
    }

    /// <summary>
    /// Uses unscaled time, so the timers keep running while Time.timeScale is zero.
    /// </summary>
    private void Update()
    {
        if (Time.unscaledTime < nextTimerRefreshAt)
        {
            return;
        }

        // Scheduled before the work runs, so a refresh started below cannot make the next pass run
        // early.
        nextTimerRefreshAt = Time.unscaledTime + 1f;
        long serverTime = GetEstimatedServerTime();

        if (lobbyView != null && lobbyView.gameObject.activeInHierarchy && lobbyData != null)
        {
            SetText(lobbyView.GetWeeklyResetTimerText(), FormatWeeklyResetTimer(lobbyData.nextWeeklyResetAt, serverTime));
        }
        // Detail popup timer. On the Completed tab, FormatRaidTimerForTab shows "Completed"
        // instead of a countdown.
        if (detailView != null && detailView.gameObject.activeInHierarchy && selectedRaid != null)
        {
            SetText(detailView.timerText, FormatRaidTimerForTab(selectedTab, selectedRaid, serverTime));
            // While a claim is pending, the action buttons are redrawn so their "CLAIM IN nM" text
            // follows the clock.
            if (selectedDetailData != null && selectedDetailData.claimPending)
            {
                BossRaidBaseObj bossBase = selectedDetailData.bossRaidBase != null
                    ? selectedDetailData.bossRaidBase
                    : ResolveBossBase(null, selectedRaid);
                // Capacity falls back from the raid's own value to the boss base and then to
                // MaxParticipants, and is clamped. For example, raid 0 and base 150 give 100.
                int capacity = NormalizeCapacity(
                    selectedRaid.maxParticipants > 0
                        ? selectedRaid.maxParticipants
                        : bossBase != null ? bossBase.maxParticipants : MaxParticipants);
                RenderDetailActions(selectedDetailData, bossBase, capacity);
                // Once the claim timestamp passes, the detail is refetched so the server can
                // report the finalized state; the set makes this happen once per raid.
                if (HasReachedClaimTimestamp(selectedRaid, serverTime)
                    && finalizationRefreshRequested.Add("detail:" + selectedRaid.id))
                {
                    RefreshSelectedRaidDetail();
                }
            }
        }
        // While the detail popup is open, list auto-refresh is suppressed. Short-circuiting skips
        // the set's Add, so that raid can still trigger a list refresh after the popup closes.
        bool refreshVisibleList = detailView != null && detailView.gameObject.activeInHierarchy;
        bool shouldRefreshCompletedList = false;
        // Bounded by both lists, because the row pool can be shorter than the view list when rows
        // could not be created.
        for (int i = 0; i < renderedLobbyViews.Count && i < lobbyRows.Count; i++)
        {
            BossRaidViewObj view = renderedLobbyViews[i];
            BossRaidNodeView row = lobbyRows[i];
            if (view == null || row == null || !view.claimPending)
            {
                continue;
            }
            UpdateLobbyRowClaimState(row, view, serverTime);
            // The "list:" key is recorded whatever the current tab is, so a raid that reaches its
            // timestamp on another tab will not trigger a later list refresh.
            if (!refreshVisibleList && HasReachedClaimTimestamp(view.bossRaid, serverTime)
                && finalizationRefreshRequested.Add("list:" + view.bossRaid.id))
            {
                shouldRefreshCompletedList = true;
            }
        }
        // Only the Completed tab refetches automatically; that is the only tab where
        // ShouldShowListClaimButton shows list claim buttons.
        if (shouldRefreshCompletedList && selectedTab == BossRaidTab.Completed)
        {
            RefreshSelectedTab();
        }
        // Rewrites the summon popup's duration from the selected boss base every pass.
        if (summonView != null && summonView.gameObject.activeInHierarchy && summonBase != null)
        {
            SetText(summonView.durationText, FormatDuration(summonBase.durationHours));
        }
    }

    /// <summary>
    /// Binds every static button once. Row and boss-choice buttons are rebound whenever they
    /// render, because they are reused.
    /// </summary>
    private void BindButtons()
    {
        if (listenersBound)
        {
            return;
        }

        listenersBound = true;
        AddClick(entryButton, DisplayBossRaidPanel);
        if (lobbyView != null)
        {
            AddClick(lobbyView.backButton, CloseBossRaidPanel);
            // Tab buttons refetch from the server through SelectTabAndRefresh; SelectTab only
            // re-renders cached data.
            AddClick(lobbyView.activeButton, () => SelectTabAndRefresh(BossRaidTab.Active));
            AddClick(lobbyView.myRaidsButton, () => SelectTabAndRefresh(BossRaidTab.MyRaids));
            AddClick(lobbyView.completedButton, () => SelectTabAndRefresh(BossRaidTab.Completed));
            AddClick(lobbyView.summonButton, ShowSummonPopup);
        }
        if (detailView != null)
        {
            AddClick(detailView.closeButton, CloseDetailPopup);
            AddClick(detailView.battleButton, InitiateBossRaidAttack);
            // The owner and contributor buttons share one handler, which picks the button to
            // animate by the player's ownership.
            AddClick(detailView.ownerClaimButton, ClaimBossRaidReward);
            AddClick(detailView.contributorClaimButton, ClaimBossRaidReward);
            // The MVP button sends the same claim request as the others; the only difference is
            // which button shows progress.
            AddClick(detailView.mvpClaimButton, ClaimBossRaidMvpReward);
        }
        if (summonView != null)
        {
            AddClick(summonView.closeButton, CloseSummonPopup);
            AddClick(summonView.summonButton, OpenBossRaid);
        }
    }

    /// <summary>
    /// Removing before adding stops a method-group action from being added twice. Each lambda in
    /// BindButtons is a new delegate, so for those the listenersBound guard prevents duplicates.
    /// </summary>
    private static void AddClick(Button button, UnityEngine.Events.UnityAction action)
    {
        if (button == null || action == null)
        {
            return;
        }
        button.onClick.RemoveListener(action);
        button.onClick.AddListener(action);
    }

    /// <summary>
    /// Re-checks eligibility at click time and hides the entry if the account no longer qualifies.
    /// Otherwise it resets to a fresh My Raids view and loads it.
    /// </summary>
    public void DisplayBossRaidPanel()
    {
        if (!IsCurrentPlayerEligible())
        {
            SetEntryVisible(false);
            return;
        }

        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("ButtonClick");
        if (lobbyController != null)
        {
            // Closes other lobby panels so the raid panel is the only one showing.
            lobbyController.HideOpenPanelsForGuidance();
        }
        if (lobbyView != null)
        {
            lobbyView.gameObject.SetActive(true);
        }
        if (detailView != null)
        {
            LobbyUiTransitionUtility.HideImmediate(detailView.gameObject);
        }
        if (summonView != null)
        {
            LobbyUiTransitionUtility.HideImmediate(summonView.gameObject);
        }
        // Clearing the selection keeps Update from drawing a previous raid's timer or claim state.
        selectedRaid = null;
        selectedDetailData = null;
        selectedTab = BossRaidTab.MyRaids;
        if (lobbyView != null)
        {
            lobbyView.SetTab(selectedTab);
            lobbyView.SetState(true, false, null);
        }
        RefreshSelectedTab();
    }

    /// <summary>
    /// Opens the panel, then the detail for a stub raid holding only the id. The lobby refresh and
    /// the detail request use separate in-flight flags, so both proceed.
    /// </summary>
    public void DisplayBossRaidAfterAttack(string raidId)
    {
        if (string.IsNullOrEmpty(raidId) || !IsCurrentPlayerEligible())
        {
            return;
        }

        DisplayBossRaidPanel();
        OpenRaidDetail(new BossRaidViewObj
        {
            bossRaid = new BossRaidObj { id = raidId }
        });
    }

    /// <summary>
    /// Close plays the click sound; HideBossRaidPanel is silent and is also used from Awake.
    /// </summary>
    public void CloseBossRaidPanel()
    {
        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("ButtonClick");
        HideBossRaidPanel();
    }

    /// <summary>
    /// Popups are hidden immediately rather than through transitions, so nothing stays visible
    /// after the lobby is deactivated.
    /// </summary>
    public void HideBossRaidPanel()
    {
        if (detailView != null)
        {
            LobbyUiTransitionUtility.HideImmediate(detailView.gameObject);
        }
        if (summonView != null)
        {
            LobbyUiTransitionUtility.HideImmediate(summonView.gameObject);
        }
        if (lobbyView != null)
        {
            lobbyView.gameObject.SetActive(false);
        }
    }

    public void SetEntryVisible(bool visible)
    {
        if (entryButtonRoot != null)
        {
            entryButtonRoot.SetActive(visible);
        }
    }

    /// <summary>
    /// The boundary is inclusive: 499 returns false and 500 returns true.
    /// </summary>
    public static bool IsEntryUnlocked(int latestWildHuntLevel)
    {
        return latestWildHuntLevel >= RequiredWildHuntLevel;
    }

    /// <summary>
    /// A missing wallet or missing account stats counts as ineligible.
    /// </summary>
    private static bool IsCurrentPlayerEligible()
    {
        AccountWalletObj wallet = AxieSessionHelper.GetAccountWallet();
        return wallet != null
               && wallet.AccountStat != null
               && IsEntryUnlocked(wallet.AccountStat.latestStageCleared);
    }

    /// <summary>
    /// Full refresh chain: lobby (ACTIVE) then board, and only then CompleteLobbyRefresh. Unlike
    /// RefreshSelectedTab, it also blanks the attempt summary while loading.
    /// </summary>
    public void RefreshBossRaid()
    {
        if (refreshInFlight)
        {
            return;
        }
        AccountWalletObj wallet = AxieSessionHelper.GetAccountWallet();
        if (wallet == null || string.IsNullOrEmpty(wallet.id))
        {
            // The error is shown without starting a request, so refreshInFlight stays false and a
            // later call can retry.
            ShowLobbyError("Boss Raid is unavailable until account data is loaded.");
            return;
        }
        // Every callback path of this chain clears the flag through CompleteLobbyRefresh or
        // FinishLobbyRefresh, and also ends the blocking request.
        refreshInFlight = true;
        if (lobbyController != null)
        {
            lobbyController.BeginBlockingRequest(BossRaidPanelRequestKey, null, true, true);
        }
        PrepareLobbyForRefresh(true);
        // The lobby response later serves as both lobbyData and myRaidsData.
        Api.RefreshLobby(wallet.id, "ACTIVE", OnLobbyLoaded);
    }

    /// <summary>
    /// Loads only the source for the current tab: the board for Active, and my raids otherwise,
    /// with a COMPLETED or ACTIVE status filter.
    /// </summary>
    private void RefreshSelectedTab()
    {
        if (refreshInFlight)
        {
            return;
        }
        AccountWalletObj wallet = AxieSessionHelper.GetAccountWallet();
        if (wallet == null || string.IsNullOrEmpty(wallet.id))
        {
            ShowLobbyError("Boss Raid is unavailable until account data is loaded.");
            return;
        }
        refreshInFlight = true;
        if (lobbyController != null)
        {
            lobbyController.BeginBlockingRequest(BossRaidPanelRequestKey, null, true, true);
        }
        PrepareLobbyForRefresh(false);
        if (selectedTab == BossRaidTab.Active)
        {
            Api.RefreshBoard(wallet.id, OnSelectedBoardLoaded);
            return;
        }
        Api.RefreshMyRaids(
            wallet.id,
            selectedTab == BossRaidTab.Completed ? "COMPLETED" : "ACTIVE",
            OnSelectedMyRaidsLoaded);
    }

    /// <summary>
    /// Clears every pooled row while the request is pending; the attempt summary is cleared only
    /// when clearAttemptSummary is true.
    /// </summary>
    private void PrepareLobbyForRefresh(bool clearAttemptSummary)
    {
        if (lobbyView != null)
        {
            if (clearAttemptSummary)
            {
                SetText(lobbyView.weeklyAttemptsText, string.Empty);
                SetText(lobbyView.GetWeeklyResetTimerText(), string.Empty);
            }
            lobbyView.SetState(true, false, null);
        }
        for (int i = 0; i < lobbyRows.Count; i++)
        {
            if (lobbyRows[i] != null)
            {
                lobbyRows[i].Clear();
            }
        }
    }

    /// <summary>
    /// First step of the full chain. Its data becomes lobbyData through ApplyAttemptSummary and is
    /// then reused as myRaidsData.
    /// </summary>
    private void OnLobbyLoaded()
    {
        BossRaidLobbyResponse response = Api.LobbyResponse;
        if (response == null || !response.IsSuccess())
        {
            FinishLobbyRefresh(GetResponseMessage(response, "Unable to load Boss Raid."));
            return;
        }
        ApplyAttemptSummary(response.data);
        myRaidsData = lobbyData;
        // The wallet is read again after the response; if it is gone, the chain ends with an error
        // instead of requesting the board.
        AccountWalletObj wallet = AxieSessionHelper.GetAccountWallet();
        if (wallet == null || string.IsNullOrEmpty(wallet.id))
        {
            FinishLobbyRefresh("Account data is no longer available.");
            return;
        }

        Api.RefreshBoard(wallet.id, OnBoardLoaded);
    }

    /// <summary>
    /// Second step of the full chain. It stores the board without ApplyAttemptSummary, so lobbyData
    /// stays the lobby response.
    /// </summary>
    private void OnBoardLoaded()
    {
        BossRaidBoardResponse response = Api.BoardResponse;
        if (response == null || !response.IsSuccess())
        {
            FinishLobbyRefresh(GetResponseMessage(response, "Unable to load active raids."));
            return;
        }
        boardData = response.data;
        CompleteLobbyRefresh();
    }

    /// <summary>
    /// Tab refresh for Active. Here the board response becomes lobbyData, so the weekly summary
    /// follows the board's fields.
    /// </summary>
    private void OnSelectedBoardLoaded()
    {
        BossRaidBoardResponse response = Api.BoardResponse;
        if (response == null || !response.IsSuccess())
        {
            FinishLobbyRefresh(GetResponseMessage(response, "Unable to load active raids."));
            return;
        }
        boardData = response.data;
        ApplyAttemptSummary(boardData);
        CompleteLobbyRefresh();
    }

    /// <summary>
    /// Tab refresh for My Raids and Completed; the response replaces myRaidsData and becomes
    /// lobbyData.
    /// </summary>
    private void OnSelectedMyRaidsLoaded()
    {
        BossRaidMyRaidsResponse response = Api.MyRaidsResponse;
        if (response == null || !response.IsSuccess())
        {
            FinishLobbyRefresh(GetResponseMessage(response, "Unable to load your raids."));
            return;
        }
        myRaidsData = response.data;
        ApplyAttemptSummary(myRaidsData);
        CompleteLobbyRefresh();
    }

    /// <summary>
    /// The flag is cleared before rendering, so a refresh triggered while rendering is not dropped.
    /// </summary>
    private void CompleteLobbyRefresh()
    {
        refreshInFlight = false;
        RenderSelectedTab();
        EndLobbyRefreshRequest(true);
    }

    /// <summary>
    /// Failure path shared by every refresh callback: it clears the flag, shows the message and
    /// ends the blocking request as failed.
    /// </summary>
    private void FinishLobbyRefresh(string error)
    {
        refreshInFlight = false;
        ShowLobbyError(error);
        EndLobbyRefreshRequest(false);
    }

    private void EndLobbyRefreshRequest(bool success)
    {
        if (lobbyController != null)
        {
            lobbyController.EndRequest(BossRaidPanelRequestKey, success);
        }
    }

    private void ShowLobbyError(string message)
    {
        if (lobbyView != null)
        {
            lobbyView.SetState(false, false, message);
        }
    }

    /// <summary>
    /// Switches tabs using cached data only. The scroll position is saved under the tab being left
    /// before selectedTab changes.
    /// </summary>
    public void SelectTab(BossRaidTab tab)
    {
        SaveScrollPosition();
        selectedTab = tab;
        if (lobbyView != null)
        {
            lobbyView.SetTab(tab);
        }
        RenderSelectedTab();
    }

    /// <summary>
    /// Same switch as SelectTab, but refetches the new tab from the server.
    /// </summary>
    private void SelectTabAndRefresh(BossRaidTab tab)
    {
        SaveScrollPosition();
        selectedTab = tab;
        if (lobbyView != null)
        {
            lobbyView.SetTab(tab);
        }
        RefreshSelectedTab();
    }

    public void ShowRaidLobby()
    {
        SelectTab(BossRaidTab.Active);
    }

    public void ShowMyRaids()
    {
        SelectTab(BossRaidTab.MyRaids);
    }

    /// <summary>
    /// Must run before selectedTab changes, or the position is stored under the wrong tab.
    /// </summary>
    private void SaveScrollPosition()
    {
        if (lobbyView == null || lobbyView.scrollRect == null)
        {
            return;
        }
        scrollPositions[(int)selectedTab] = lobbyView.scrollRect.verticalNormalizedPosition;
    }

    /// <summary>
    /// ForceUpdateCanvases rebuilds layout for the freshly rendered rows first; otherwise the saved
    /// normalized position would apply to the old content height.
    /// </summary>
    private void RestoreScrollPosition()
    {
        if (lobbyView == null || lobbyView.scrollRect == null)
        {
            return;
        }
        Canvas.ForceUpdateCanvases();
        lobbyView.scrollRect.verticalNormalizedPosition = scrollPositions[(int)selectedTab];
    }

    /// <summary>
    /// Filters and sorts the cached data for the current tab, draws the rows, then picks the
    /// empty-state message for that tab.
    /// </summary>
    private void RenderSelectedTab()
    {
        if (lobbyView == null)
        {
            return;
        }

        // Terminal filtering uses the estimated server time, so a raid can move from My Raids to
        // Completed on the next render after it expires.
        List<BossRaidViewObj> views = GetViewsForTab(selectedTab, boardData, myRaidsData, CurrentServerTime());
        RenderLobbyRows(views);
        string emptyMessage = selectedTab == BossRaidTab.Active
            ? "No active raids right now."
            : selectedTab == BossRaidTab.MyRaids
                ? "You have not joined a raid yet."
                : "No completed raids yet.";
        if (lobbyView.emptyText != null)
        {
            lobbyView.emptyText.text = emptyMessage;
        }
        lobbyView.SetState(false, views.Count == 0, null);
        RestoreScrollPosition();
    }

    /// <summary>
    /// Active returns every board raid in server order. My Raids keeps non-terminal raids, earliest
    /// expiry first. Completed keeps terminal raids, with claimable ones first and then latest
    /// expiry first. Null views and views without a raid are dropped first.
    /// </summary>
    public static List<BossRaidViewObj> GetViewsForTab(
        BossRaidTab tab,
        BossRaidData board,
        BossRaidData mine,
        long serverTime)
    {
        List<BossRaidViewObj> result = new List<BossRaidViewObj>();
        if (tab == BossRaidTab.Active)
        {
            AddViews(result, board != null ? board.bossRaids : null);
            return result;
        }
        AddViews(result, mine != null ? mine.myRaids : null);
        if (tab == BossRaidTab.MyRaids)
        {
            result.RemoveAll(view => IsTerminal(view, serverTime));
            result.Sort(CompareByExpiry);
            return result;
        }
        result.RemoveAll(view => !IsTerminal(view, serverTime));
        result.Sort(CompareCompletedRaids);
        return result;
    }

    /// <summary>
    /// Claimable raids come first. For example, claimable A expiring at 100 sorts before
    /// unclaimable B expiring at 500; within each group, later expiry comes first.
    /// </summary>
    private static int CompareCompletedRaids(BossRaidViewObj left, BossRaidViewObj right)
    {
        bool leftClaimable = IsClaimableCompletedRaid(left);
        bool rightClaimable = IsClaimableCompletedRaid(right);
        if (leftClaimable != rightClaimable)
        {
            return leftClaimable ? -1 : 1;
        }
        return CompareByExpiryDescending(left, right);
    }

    /// <summary>
    /// Unknown expiry (0 or less) sorts last, and ties fall back to the raid id in ordinal order.
    /// Expiries 300, 0 and 200 sort as 200, 300, 0.
    /// </summary>
    private static int CompareByExpiry(BossRaidViewObj left, BossRaidViewObj right)
    {
        long leftValue = left != null && left.bossRaid != null ? left.bossRaid.expiresAt : 0L;
        long rightValue = right != null && right.bossRaid != null ? right.bossRaid.expiresAt : 0L;
        bool leftKnown = leftValue > 0;
        bool rightKnown = rightValue > 0;
        if (leftKnown != rightKnown)
        {
            return leftKnown ? -1 : 1;
        }
        int expiryCompare = leftValue.CompareTo(rightValue);
        if (expiryCompare != 0)
        {
            return expiryCompare;
        }
        string leftId = left != null && left.bossRaid != null ? left.bossRaid.id : null;
        string rightId = right != null && right.bossRaid != null ? right.bossRaid.id : null;
        return string.Compare(leftId, rightId, StringComparison.Ordinal);
    }

    /// <summary>
    /// Known expiries still come first, but later ones lead. Expiries 300, 0 and 200 sort as 300,
    /// 200, 0, with ties broken by id.
    /// </summary>
    private static int CompareByExpiryDescending(BossRaidViewObj left, BossRaidViewObj right)
    {
        long leftValue = left != null && left.bossRaid != null ? left.bossRaid.expiresAt : 0L;
        long rightValue = right != null && right.bossRaid != null ? right.bossRaid.expiresAt : 0L;
        bool leftKnown = leftValue > 0;
        bool rightKnown = rightValue > 0;
        if (leftKnown != rightKnown)
        {
            return leftKnown ? -1 : 1;
        }
        int expiryCompare = rightValue.CompareTo(leftValue);
        if (expiryCompare != 0)
        {
            return expiryCompare;
        }
        string leftId = left != null && left.bossRaid != null ? left.bossRaid.id : null;
        string rightId = right != null && right.bossRaid != null ? right.bossRaid.id : null;
        return string.Compare(leftId, rightId, StringComparison.Ordinal);
    }

    /// <summary>
    /// Skips null entries and entries without a raid, so later code can dereference view.bossRaid
    /// without checks.
    /// </summary>
    private static void AddViews(List<BossRaidViewObj> result, BossRaidViewObj[] source)
    {
        if (source == null)
        {
            return;
        }
        for (int i = 0; i < source.Length; i++)
        {
            if (source[i] != null && source[i].bossRaid != null)
            {
                result.Add(source[i]);
            }
        }
    }

    /// <summary>
    /// A raid is terminal if it is cleared (derived or reported), expired at serverTime, or already
    /// claimed by the player. Otherwise only an "EXPIRED" status (any case) makes it terminal. A
    /// null view or raid is not terminal.
    /// </summary>
    public static bool IsTerminal(BossRaidViewObj view, long serverTime)
    {
        if (view == null || view.bossRaid == null)
        {
            return false;
        }
        if (!view.derivedCleared && !view.bossRaid.IsCleared() && !view.bossRaid.IsExpired(serverTime)
            && (view.myParticipant == null || !view.myParticipant.HasClaimed()))
        {
            return string.Equals(view.bossRaid.status, "EXPIRED", StringComparison.OrdinalIgnoreCase);
        }
        return true;
    }

    /// <summary>
    /// Used only for ordering in the Completed tab. It requires a participant, a cleared raid, the
    /// claimable flag and no earlier claim.
    /// </summary>
    public static bool IsClaimableCompletedRaid(BossRaidViewObj view)
    {
        if (view == null || view.bossRaid == null || view.myParticipant == null)
        {
            return false;
        }
        return (view.derivedCleared || view.bossRaid.IsCleared())
            && view.claimable
            && !view.myParticipant.HasClaimed();
    }

    /// <summary>
    /// Also true while a claim is pending, so the row can show the countdown; whether the button is
    /// clickable is decided separately in UpdateLobbyRowClaimState.
    /// </summary>
    public static bool ShouldShowListClaimButton(BossRaidTab tab, BossRaidViewObj view)
    {
        if (tab != BossRaidTab.Completed || view == null || view.bossRaid == null || view.myParticipant == null)
        {
            return false;
        }
        return (view.derivedCleared || view.bossRaid.IsCleared())
            && !view.myParticipant.HasClaimed()
            && (view.claimable || view.claimPending);
    }

    /// <summary>
    /// Stores the snapshot for Update, grows the pool, then clears the rows past the view count
    /// instead of destroying them. If the pool cannot grow, extra views are not drawn.
    /// </summary>
    private void RenderLobbyRows(List<BossRaidViewObj> views)
    {
        renderedLobbyViews.Clear();
        renderedLobbyViews.AddRange(views);
        EnsureLobbyRowPool(views.Count);
        for (int i = 0; i < lobbyRows.Count; i++)
        {
            BossRaidNodeView row = lobbyRows[i];
            if (row == null)
            {
                continue;
            }
            if (i >= views.Count)
            {
                row.Clear();
                continue;
            }
            RenderLobbyRow(row, views[i]);
        }
    }

    /// <summary>
    /// Does nothing without a prefab or content root; callers then work with whatever rows already
    /// exist.
    /// </summary>
    private void EnsureLobbyRowPool(int count)
    {
        if (lobbyView == null || lobbyView.rowPrefab == null || lobbyView.contentRoot == null)
        {
            return;
        }
        while (lobbyRows.Count < count)
        {
            BossRaidNodeView row = Instantiate(lobbyView.rowPrefab, lobbyView.contentRoot);
            // The index suffix gives each pooled row a distinct name in the hierarchy.
            row.name = "BossRaidNode_" + lobbyRows.Count;
            lobbyRows.Add(row);
        }
    }

    /// <summary>
    /// Fills one pooled row from its view, using the raid's own values first and the boss base
    /// second.
    /// </summary>
    private void RenderLobbyRow(BossRaidNodeView row, BossRaidViewObj view)
    {
        BossRaidObj raid = view.bossRaid;
        BossRaidBaseObj bossBase = ResolveBossBase(view, raid);
        BossRaidVisualMapping visual = FindVisual(raid.bossKey);
        row.gameObject.SetActive(true);
        SetImage(row.bossImage, visual != null ? visual.lobbyIcon : null);
        SetText(row.bossNameText, bossBase != null ? bossBase.GetDisplayName() : raid.bossKey);
        // Max HP comes from the raid, then the boss base, then 0. For example, 2,500 remaining of
        // 10,000 gives a fill of 0.25 and text like "2,500 / 10,000" in the current culture; with
        // 0 max HP the fill is 0 and the text is blank.
        int maxHp = raid.maxHp > 0 ? raid.maxHp : bossBase != null ? bossBase.maxHp : 0;
        int remainingHp = GetViewRemainingHp(view, maxHp);
        if (row.hpFillImage != null)
        {
            row.hpFillImage.fillAmount = maxHp > 0 ? Mathf.Clamp01(remainingHp / (float)maxHp) : 0f;
        }
        SetText(row.hpText, maxHp > 0 ? remainingHp.ToString("N0") + " / " + maxHp.ToString("N0") : string.Empty);
        SetText(row.ownerNameText, string.IsNullOrEmpty(view.ownerDisplayName) ? "Player" : view.ownerDisplayName);
        SetImage(row.ownerProfileImage, LoadProfileIcon(view.ownerProfileIconId));
        SetText(row.timerText, FormatRaidTimerForTab(selectedTab, raid, CurrentServerTime()));
        int capacity = NormalizeCapacity(raid.maxParticipants > 0 ? raid.maxParticipants : bossBase != null ? bossBase.maxParticipants : MaxParticipants);
        SetText(row.participantCountText, raid.participantCount + " / " + capacity);
        // The lambda captures this row's view. Listeners are removed first because rows are
        // reused, so a row never opens a raid it showed earlier.
        UnityEngine.Events.UnityAction openAction = () => OpenRaidDetail(view);
        if (row.rootButton != null)
        {
            row.rootButton.onClick.RemoveAllListeners();
            row.rootButton.onClick.AddListener(openAction);
        }
        // Skips the view button when it is the root button, so one click does not open the detail
        // twice.
        if (row.viewButton != null && row.viewButton != row.rootButton)
        {
            row.viewButton.onClick.RemoveAllListeners();
            row.viewButton.onClick.AddListener(openAction);
        }
        UpdateLobbyRowClaimState(row, view, CurrentServerTime());
    }

    /// <summary>
    /// Called on render and every second from Update. The text shows the claim countdown while
    /// pending, otherwise "CLAIM". Listeners are always removed and re-added only when clickable,
    /// so repeated calls never stack handlers.
    /// </summary>
    private void UpdateLobbyRowClaimState(BossRaidNodeView row, BossRaidViewObj view, long serverTime)
    {
        bool showClaim = ShouldShowListClaimButton(selectedTab, view);
        SetActive(row.claimButton, showClaim);
        SetText(row.claimButtonText, view != null && view.claimPending
            ? FormatClaimCountdown(view.bossRaid != null ? view.bossRaid.claimTimestamp : 0L, serverTime)
            : "CLAIM");
        if (row.claimButton == null)
        {
            return;
        }
        row.claimButton.onClick.RemoveAllListeners();
        // Clickable only when the button is shown, the server marks the raid claimable, no
        // finalization is pending and no other claim is in flight.
        bool available = showClaim && view != null && view.claimable && !view.claimPending && !claimInFlight;
        SetInteractable(row.claimButton, available);
        if (available)
        {
            row.claimButton.onClick.AddListener(() => ClaimBossRaidReward(view, row));
        }
    }

    /// <summary>
    /// Saves the list scroll position, then clears the old detail data so Update does not draw
    /// stale actions while the popup shows its loading state.
    /// </summary>
    private void OpenRaidDetail(BossRaidViewObj view)
    {
        if (view == null || view.bossRaid == null)
        {
            return;
        }
        SaveScrollPosition();
        selectedRaid = view.bossRaid;
        selectedDetailData = null;
        if (detailView != null)
        {
            detailView.SetRequestState(true, null);
            LobbyUiTransitionUtility.Show(detailView.gameObject);
        }
        RefreshSelectedRaidDetail();
    }

    /// <summary>
    /// Ignored while a detail request is already pending or with no raid id. The response is read
    /// in OnDetailLoaded.
    /// </summary>
    public void RefreshSelectedRaidDetail()
    {
        if (detailInFlight || selectedRaid == null || string.IsNullOrEmpty(selectedRaid.id))
        {
            return;
        }
        AccountWalletObj wallet = AxieSessionHelper.GetAccountWallet();
        if (wallet == null || string.IsNullOrEmpty(wallet.id))
        {
            ShowDetailError("Account data is not ready.");
            return;
        }
        detailInFlight = true;
        if (detailView != null)
        {
            detailView.SetRequestState(true, null);
        }
        Api.RefreshDetail(wallet.id, selectedRaid.id, OnDetailLoaded);
    }

    /// <summary>
    /// The flag is cleared before checking the response. The detail data also becomes lobbyData,
    /// and the server's raid replaces any stub in selectedRaid.
    /// </summary>
    private void OnDetailLoaded()
    {
        detailInFlight = false;
        BossRaidDetailResponse response = Api.DetailResponse;
        if (response == null || !response.IsSuccess())
        {
            ShowDetailError(GetResponseMessage(response, "Unable to load raid details."));
            return;
        }
        selectedDetailData = response.data;
        ApplyAttemptSummary(selectedDetailData);
        if (selectedDetailData != null && selectedDetailData.bossRaid != null)
        {
            selectedRaid = selectedDetailData.bossRaid;
        }
        // When the popup was closed during the request, the data is kept but not drawn.
        if (detailView == null || !detailView.gameObject.activeSelf)
        {
            return;
        }
        RenderDetail(selectedDetailData);
    }

    private void ShowDetailError(string message)
    {
        if (detailView != null)
        {
            detailView.SetRequestState(false, message);
        }
    }

    /// <summary>
    /// Draws the whole popup from one detail payload, using the boss base sent with the payload or
    /// a database match by bossKey.
    /// </summary>
    private void RenderDetail(BossRaidData data)
    {
        if (detailView == null || data == null || data.bossRaid == null)
        {
            ShowDetailError("Raid details were not returned.");
            return;
        }
        detailView.SetRequestState(false, null);
        BossRaidObj raid = data.bossRaid;
        BossRaidBaseObj bossBase = data.bossRaidBase != null
            ? data.bossRaidBase
            : ResolveBossBase(null, raid);
        BossRaidVisualMapping visual = FindVisual(raid.bossKey);
        SetImage(detailView.artworkImage, visual != null ? visual.detailArtwork : null);
        SetText(detailView.bossNameText, bossBase != null ? bossBase.GetDisplayName() : raid.bossKey);
        // Re-anchors the clock to the payload's server time, or to the current estimate when the
        // payload has none, so later timer ticks extrapolate from here.
        renderedServerTime = data.serverTime > 0 ? data.serverTime : CurrentServerTime();
        renderedRealtime = Time.unscaledTime;
        SetText(detailView.timerText, FormatRaidTimer(raid, renderedServerTime));
        int maxHp = data.GetMaxHp();
        int remainingHp = data.GetRemainingHp();
        if (detailView.hpFillImage != null)
        {
            detailView.hpFillImage.fillAmount = maxHp > 0 ? Mathf.Clamp01(remainingHp / (float)maxHp) : 0f;
        }
        SetText(detailView.hpText, maxHp > 0 ? remainingHp.ToString("N0") + " / " + maxHp.ToString("N0") : string.Empty);
        SetText(detailView.ownerNameText, string.IsNullOrEmpty(data.ownerDisplayName) ? "Player" : data.ownerDisplayName);
        SetImage(detailView.ownerProfileImage, LoadProfileIcon(data.ownerProfileIconId));
        SetText(detailView.minDamageText, bossBase != null ? bossBase.minDamage.ToString("N0") : "--");
        int capacity = NormalizeCapacity(raid.maxParticipants > 0 ? raid.maxParticipants : bossBase != null ? bossBase.maxParticipants : MaxParticipants);
        SetText(detailView.participantCountText, raid.participantCount + " / " + capacity);
        SetText(detailView.weeklyAttemptsText, data.weeklyAttemptsRemaining + " / " + data.weeklyAttemptsMax);
        // Owner and contributor rewards come from the boss base; MVP rewards come from the raid
        // itself. The MVP root is hidden when that bundle parses to nothing.
        RenderRewardSlots(detailView.ownerRewardSlots, bossBase != null ? bossBase.ownerRewardBundle : null);
        RenderRewardSlots(detailView.contributorRewardSlots, bossBase != null ? bossBase.contributorRewardBundle : null);
        bool hasMvp = RenderRewardSlots(detailView.mvpRewardSlots, raid.mvpRewardBundle);
        SetActive(detailView.mvpRewardRoot, hasMvp);
        RenderRanking(data.GetParticipants());
        RenderDetailActions(data, bossBase, capacity);
    }

    /// <summary>
    /// Decides which action buttons show, whether they are clickable and what they say, from raid
    /// state, participation, weekly attempts and the default team. Update also calls it each second
    /// while a claim is pending.
    /// </summary>
    private void RenderDetailActions(BossRaidData data, BossRaidBaseObj bossBase, int capacity)
    {
        BossRaidObj raid = data.bossRaid;
        BossRaidParticipantObj participant = data.myParticipant;
        bool isOwner = participant != null && participant.IsOwner();
        bool claimed = participant != null && participant.HasClaimed();
        bool expired = raid.IsExpired(CurrentServerTime());
        bool cleared = data.derivedCleared || raid.IsCleared();
        // Only newcomers are blocked by a full raid. With capacity 100 and 100 participants, a
        // player without a participant record cannot attack, but existing participants still can.
        bool fullJoinBlocked = participant == null && raid.participantCount >= capacity;
        TeamSetupObj team = AxieSessionHelper.GetDefaultTeam();
        bool validTeam = team != null && team.isValid;
        // Attacking needs an open, unexpired, uncleared raid, attempts left, a valid default team
        // and room to join. The button is visible whenever the first three hold.
        bool canAttack = raid.IsOpen() && !expired && !cleared
            && data.weeklyAttemptsRemaining > 0 && validTeam && !fullJoinBlocked;

        SetActive(detailView.battleButton, raid.IsOpen() && !expired && !cleared);
        SetInteractable(detailView.battleButton, canAttack);
        SetText(detailView.battleButtonText, "BATTLE");
        string message = string.Empty;
        // Message precedence is full raid, then no attempts, then invalid team; the damage hint
        // below can replace any of them.
        if (fullJoinBlocked)
        {
            message = "Raid is full. Existing participants can continue attacking.";
        }
        else if (data.weeklyAttemptsRemaining <= 0)
        {
            message = "Weekly attempts exhausted.";
        }
        else if (!validTeam && raid.IsOpen() && !expired && !cleared)
        {
            message = "A valid default team is required.";
        }

        // The disabled ended button replaces the battle button; its label prefers CLEARED over
        // EXPIRED.
        SetActive(detailView.endedButton, expired || cleared);
        SetInteractable(detailView.endedButton, false);
        SetText(detailView.endedButtonText, cleared ? "CLEARED" : "EXPIRED");

        // A contributor qualifies at or above the boss's minimum damage; owners qualify whatever
        // their damage.
        bool eligibleContributor = participant != null
            && bossBase != null
            && data.myTotalDamage >= bossBase.minDamage;
        bool claimEligibility = participant != null && (isOwner || eligibleContributor);
        // A pending claim counts only for participants who have not claimed yet, so claimed or
        // absent players see normal labels.
        bool claimPending = data.claimPending && participant != null && !claimed;
        string claimCountdown = claimPending
            ? FormatClaimCountdown(raid.claimTimestamp, CurrentServerTime())
            : null;
        if (detailView.ownerEligibleFrame != null)
        {
            detailView.ownerEligibleFrame.SetActive(isOwner);
        }
        if (detailView.contributorEligibleFrame != null)
        {
            detailView.contributorEligibleFrame.SetActive(!isOwner && claimEligibility);
        }
        bool hasMvpRewards = HasRewardBundle(raid.mvpRewardBundle);
        if (detailView.mvpEligibleFrame != null)
        {
            detailView.mvpEligibleFrame.SetActive(
                hasMvpRewards && !claimPending && data.mvpEligible);
        }
        // Exactly one of the owner and contributor claim buttons is shown; non-participants get
        // the contributor button.
        SetActive(detailView.ownerClaimButton, isOwner);
        SetActive(detailView.contributorClaimButton, !isOwner);
        Button claimButton = isOwner ? detailView.ownerClaimButton : detailView.contributorClaimButton;
        TMP_Text claimText = isOwner ? detailView.ownerClaimButtonText : detailView.contributorClaimButtonText;
        // Claiming needs the server's claimable flag, no pending finalization and no earlier
        // claim.
        SetInteractable(claimButton, !claimPending && data.claimable && !claimed);
        SetText(claimText, claimPending ? claimCountdown : claimed ? "CLAIMED" : "CLAIM");
        // The NOT JOINED label replaces whatever label was set just above.
        if (participant == null)
        {
            SetText(claimText, "NOT JOINED");
        }
        else if (!isOwner && !eligibleContributor)
        {
            // For example, minimum 5,000 and 3,200 dealt give "1,800 more damage required…"; when
            // the boss base is missing, the need is 0 and no hint is shown.
            int damageNeeded = bossBase != null ? Mathf.Max(0, bossBase.minDamage - data.myTotalDamage) : 0;
            if (damageNeeded > 0)
            {
                message = damageNeeded.ToString("N0") + " more damage required for ranking and rewards.";
            }
        }

        // The MVP button shows whenever the raid has MVP rewards, but is clickable only for the
        // MVP player under the same claim rules; others see "MVP ONLY".
        SetActive(detailView.mvpClaimButton, hasMvpRewards);
        SetInteractable(detailView.mvpClaimButton,
            hasMvpRewards
            && !claimPending
            && data.mvpEligible
            && data.claimable
            && !claimed);
        SetText(detailView.mvpClaimButtonText,
            claimPending ? claimCountdown : claimed ? "CLAIMED" : data.mvpEligible ? "CLAIM" : "MVP ONLY");
        SetText(detailView.actionMessageText, message);
    }

    /// <summary>
    /// Draws up to MaxParticipants entries in the given order. The rank is the server's rank, or
    /// position + 1 when that is 0 or less. Null entries clear their row. RenderDetail has already
    /// checked detailView, which is dereferenced at the end.
    /// </summary>
    private void RenderRanking(BossRaidParticipantObj[] participants)
    {
        int count = participants != null ? Mathf.Min(participants.Length, MaxParticipants) : 0;
        EnsureRankingRowPool(count);
        for (int i = 0; i < rankingRows.Count; i++)
        {
            RaidRankNodeView row = rankingRows[i];
            if (row == null)
            {
                continue;
            }
            if (i >= count || participants[i] == null)
            {
                row.Clear();
                continue;
            }
            BossRaidParticipantObj participant = participants[i];
            row.gameObject.SetActive(true);
            SetText(row.rankText, (participant.rank > 0 ? participant.rank : i + 1).ToString());
            string displayName = GetParticipantName(participant);
            SetText(row.displayNameText, displayName);
            if (row.mvpRoot != null)
            {
                row.mvpRoot.SetActive(participant.mvp);
            }
            SetText(row.damageText, participant.totalDamage.ToString("N0"));
            SetImage(row.profileImage, LoadProfileIcon(participant.profileIconId));
        }
        if (detailView.noBattlesState != null)
        {
            detailView.noBattlesState.SetActive(count == 0);
        }
    }

    /// <summary>
    /// Grows the ranking pool only when the prefab and content root are assigned; rows are never
    /// destroyed.
    /// </summary>
    private void EnsureRankingRowPool(int count)
    {
        if (detailView == null || detailView.rankingRowPrefab == null || detailView.rankingContentRoot == null)
        {
            return;
        }
        while (rankingRows.Count < count)
        {
            RaidRankNodeView row = Instantiate(detailView.rankingRowPrefab, detailView.rankingContentRoot);
            row.name = "RaidRankNode_" + rankingRows.Count;
            rankingRows.Add(row);
        }
    }

    /// <summary>
    /// Clearing the selection stops Update from ticking the detail; the list scroll position for
    /// the current tab is then restored.
    /// </summary>
    public void CloseDetailPopup()
    {
        if (detailView != null)
        {
            LobbyUiTransitionUtility.Hide(detailView.gameObject);
        }
        selectedDetailData = null;
        selectedRaid = null;
        RestoreScrollPosition();
    }

    public void ShowOpenRaidModal()
    {
        ShowSummonPopup();
    }

    /// <summary>
    /// Ignored while a summon is in flight. Each opening re-picks the default boss and drops any
    /// pending request.
    /// </summary>
    public void ShowSummonPopup()
    {
        if (summonView == null || summonInFlight)
        {
            return;
        }
        summonBase = GetDefaultSummonBoss(GetEnabledBosses());
        pendingSummonRequest = null;
        summonView.SetRequestState(false, null);
        LobbyUiTransitionUtility.Show(summonView.gameObject);
        RenderSummon();
    }

    /// <summary>
    /// Re-resolves the selected boss by key against the enabled list, then draws its choices,
    /// stats, rewards and requirements. The summon button is enabled only with no validation error
    /// and no summon in flight.
    /// </summary>
    private void RenderSummon()
    {
        if (summonView == null)
        {
            return;
        }
        List<BossRaidBaseObj> bosses = GetEnabledBosses();
        summonBase = bosses.Find(boss => summonBase != null && string.Equals(boss.bossKey, summonBase.bossKey, StringComparison.OrdinalIgnoreCase))
            ?? GetDefaultSummonBoss(bosses);
        RenderBossChoices(bosses);
        AccountWalletObj wallet = AxieSessionHelper.GetAccountWallet();
        string validationError = GetSummonValidationError(summonBase, wallet);

        SetText(summonView.bossNameText, summonBase != null ? summonBase.GetDisplayName() : "BOSS RAID");
        SetText(summonView.durationText, summonBase != null ? FormatDuration(summonBase.durationHours) : string.Empty);
        if (summonView.hpFillImage != null)
        {
            // A summon preview always shows full HP, since the raid has not started.
            summonView.hpFillImage.fillAmount = summonBase != null ? 1f : 0f;
        }
        SetText(summonView.hpText, summonBase != null ? summonBase.maxHp.ToString("N0") + " / " + summonBase.maxHp.ToString("N0") : string.Empty);
        RenderRewardSlots(summonView.ownerRewardSlots, summonBase != null ? summonBase.ownerRewardBundle : null);
        RenderRewardSlots(summonView.contributorRewardSlots, summonBase != null ? summonBase.contributorRewardBundle : null);
        bool hasMvp = RenderRewardSlots(summonView.mvpRewardSlots, summonBase != null ? summonBase.mvpRewardBundle : null);
        SetActive(summonView.mvpRewardRoot, hasMvp);
        RenderRequirements(summonBase, wallet);
        SetText(summonView.validationText, validationError);
        SetInteractable(summonView.summonButton, string.IsNullOrEmpty(validationError) && !summonInFlight);
    }

    /// <summary>
    /// Picks the first boss, in GetEnabledBosses order, for which the player owns at least one
    /// summon stone; otherwise the first boss, or null when the list is empty.
    /// </summary>
    private BossRaidBaseObj GetDefaultSummonBoss(List<BossRaidBaseObj> bosses)
    {
        foreach (BossRaidBaseObj boss in bosses)
        {
            ItemBaseObj itemBase = GetSummonStoneItemBase(boss);
            if (itemBase != null && GetOwnedSummonStoneCount(itemBase.id) > 0)
            {
                return boss;
            }
        }
        return bosses.Count > 0 ? bosses[0] : null;
    }

    /// <summary>
    /// Hides every requirement slot, then shows slot 0 as one summon stone and slot 1 as the boss's
    /// shard cost. For example, 1 stone and 300 shards against a cost of 250 light the eligible
    /// frame; 0 stones do not.
    /// </summary>
    private void RenderRequirements(BossRaidBaseObj bossBase, AccountWalletObj wallet)
    {
        BossRaidRewardSlotView[] slots = summonView != null ? summonView.requirementSlots : null;
        if (slots == null)
        {
            return;
        }
        for (int i = 0; i < slots.Length; i++)
        {
            if (slots[i] != null)
            {
                slots[i].SetVisible(false);
            }
        }
        if (bossBase == null)
        {
            return;
        }
        ItemBaseObj stoneBase = GetSummonStoneItemBase(bossBase);
        int stoneCount = GetOwnedSummonStoneCount(stoneBase != null ? stoneBase.id : null);
        int shardCount = wallet != null ? wallet.shardAmount : 0;

        if (slots.Length > 0 && slots[0] != null)
        {
            slots[0].SetVisible(true);
            SetText(slots[0].quantityText, FormatRequiredQuantity(1));
            Sprite stoneSprite = stoneBase != null && !string.IsNullOrEmpty(stoneBase.imageUrl)
                ? ResourceHelper.LoadItemSprite(stoneBase.imageUrl)
                : null;
            SetImage(slots[0].iconImage, stoneSprite);
            SetRewardFrame(slots[0].frameImage, stoneBase != null ? stoneBase.rank : BaseMaterialRank);
        }
        if (slots.Length > 1 && slots[1] != null)
        {
            slots[1].SetVisible(true);
            SetText(slots[1].quantityText, FormatRequiredQuantity(bossBase.shardCost));
            SetImage(slots[1].iconImage, ResourceHelper.LoadItemSprite("Shard"));
            SetRewardFrame(slots[1].frameImage, BaseMaterialRank);
        }
        bool eligible = stoneCount >= 1 && shardCount >= bossBase.shardCost;
        if (summonView.requirementsEligibleFrame != null)
        {
            summonView.requirementsEligibleFrame.SetActive(eligible);
        }
    }

    /// <summary>
    /// Checks run in a fixed order and the first failure's message is returned; an empty string
    /// means the summon may go ahead.
    /// </summary>
    private string GetSummonValidationError(BossRaidBaseObj bossBase, AccountWalletObj wallet)
    {
        if (bossBase == null)
        {
            return "No summonable boss is configured.";
        }
        int capacity = NormalizeCapacity(bossBase.maxParticipants);
        if (bossBase.maxHp <= 0 || bossBase.durationHours <= 0 || capacity < 1
            || capacity > MaxParticipants)
        {
            return "Boss configuration is invalid.";
        }
        if (FindVisual(bossBase.bossKey) == null)
        {
            return "Boss artwork is not configured.";
        }
        if (string.IsNullOrEmpty(bossBase.GetSummonStoneItemBaseType()))
        {
            return "Summon Stone configuration is missing.";
        }
        ItemBaseObj itemBase = GetSummonStoneItemBase(bossBase);
        if (itemBase == null)
        {
            return "Summon Stone ItemBase is missing.";
        }
        // Uses the cached myRaidsData, so a player can own only one open raid at a time, as far as
        // that data shows.
        if (HasActiveOwnedRaid())
        {
            return "A summoned raid must expire or be completed first.";
        }
        if (GetOwnedSummonStoneCount(itemBase.id) < 1)
        {
            return "One Summon Stone is required.";
        }
        if (wallet == null || wallet.shardAmount < bossBase.shardCost)
        {
            return "Not enough Shards.";
        }
        return string.Empty;
    }

    /// <summary>
    /// Keeps enabled bosses (enabled above 0) with a non-blank key; for a repeated key, ignoring
    /// case, the first entry wins. The result is sorted by sequence, then tier, then key.
    /// </summary>
    private List<BossRaidBaseObj> GetEnabledBosses()
    {
        List<BossRaidBaseObj> bosses = new List<BossRaidBaseObj>();
        List<BossRaidBaseObj> baseList = AxieDatabaseHelper.GetBossRaidBaseList();
        if (baseList == null)
        {
            return bosses;
        }
        for (int i = 0; i < baseList.Count; i++)
        {
            BossRaidBaseObj bossBase = baseList[i];
            if (bossBase == null || bossBase.enabled <= 0 || string.IsNullOrWhiteSpace(bossBase.bossKey)
                || bosses.Exists(b => string.Equals(b.bossKey, bossBase.bossKey, StringComparison.OrdinalIgnoreCase)))
            {
                continue;
            }
            bosses.Add(bossBase);
        }
        bosses.Sort((a, b) =>
        {
            int result = a.sequence.CompareTo(b.sequence);
            if (result == 0) result = a.tier.CompareTo(b.tier);
            if (result == 0) result = string.Compare(a.bossKey, b.bossKey, StringComparison.OrdinalIgnoreCase);
            return result;
        });
        return bosses;
    }

    /// <summary>
    /// Grows the choice pool to the boss count and hides the extras. The selected frame uses
    /// reference equality, which holds because RenderSummon takes summonBase from this same list.
    /// </summary>
    private void RenderBossChoices(List<BossRaidBaseObj> bosses)
    {
        SetText(summonView.bossChoicesLabel, "CHOOSE BOSS  •  " + bosses.Count + " AVAILABLE");
        if (summonView.bossChoiceTemplate == null || summonView.bossChoicesContent == null)
        {
            return;
        }
        while (bossChoices.Count < bosses.Count)
        {
            bossChoices.Add(Instantiate(summonView.bossChoiceTemplate, summonView.bossChoicesContent));
        }
        for (int i = 0; i < bossChoices.Count; i++)
        {
            BossRaidChoiceView choice = bossChoices[i];
            choice.gameObject.SetActive(i < bosses.Count);
            if (i >= bosses.Count)
            {
                continue;
            }
            BossRaidBaseObj boss = bosses[i];
            SetText(choice.label, boss.GetDisplayName());
            BossRaidVisualMapping visual = FindVisual(boss.bossKey);
            SetImage(choice.icon, visual != null ? visual.detailArtwork : null);
            SetActive(choice.selectedFrame, boss == summonBase);
            choice.button.interactable = !summonInFlight;
            choice.button.onClick.RemoveAllListeners();
            // Each handler captures its boss. A click during a summon is ignored; otherwise it
            // changes the selection, drops the pending request and redraws.
            choice.button.onClick.AddListener(() =>
            {
                if (summonInFlight)
                {
                    return;
                }
                summonBase = boss;
                pendingSummonRequest = null;
                summonView.SetRequestState(false, null);
                RenderSummon();
            });
        }
    }

    /// <summary>
    /// Candidates are item bases whose type matches the boss's stone type. A configured id selects
    /// by exact id or returns null. Otherwise exactly one candidate whose "Feature" metadata equals
    /// the boss key or display name (trimmed, any case) wins. With no feature matches, a sole
    /// candidate wins; any other case is ambiguous and returns null.
    /// </summary>
    private static ItemBaseObj GetSummonStoneItemBase(BossRaidBaseObj bossBase)
    {
        if (bossBase == null || AxieDatabaseHelper.instance == null
            || AxieDatabaseHelper.instance.database == null)
        {
            return null;
        }
        List<ItemBaseObj> itemBases = AxieDatabaseHelper.instance.database.itemBaseObjList;
        if (itemBases == null)
        {
            return null;
        }
        List<ItemBaseObj> candidates = itemBases.FindAll(i => i != null
            && string.Equals(i.type, bossBase.GetSummonStoneItemBaseType(), StringComparison.OrdinalIgnoreCase));
        string configuredId = bossBase.GetSummonStoneItemBaseId();
        if (!string.IsNullOrWhiteSpace(configuredId))
        {
            return candidates.Find(i => i.id == configuredId);
        }
        List<ItemBaseObj> featureMatches = candidates.FindAll(i => i.metadatas != null
            && i.metadatas.items != null
            && Array.Exists(i.metadatas.items, m => m != null
                && string.Equals(m.name, "Feature", StringComparison.OrdinalIgnoreCase)
                && !string.IsNullOrWhiteSpace(m.value)
                && (string.Equals(m.value.Trim(), bossBase.bossKey, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(m.value.Trim(), bossBase.GetDisplayName(), StringComparison.OrdinalIgnoreCase))));
        if (featureMatches.Count == 1)
        {
            return featureMatches[0];
        }
        return featureMatches.Count == 0 && candidates.Count == 1 ? candidates[0] : null;
    }

    /// <summary>
    /// Scans the cached my-raids list with one server-time estimate; with no wallet or cached list
    /// it reports no active raid.
    /// </summary>
    private bool HasActiveOwnedRaid()
    {
        if (AxieSessionHelper.GetAccountWallet() == null || myRaidsData == null || myRaidsData.myRaids == null)
        {
            return false;
        }
        long now = CurrentServerTime();
        for (int i = 0; i < myRaidsData.myRaids.Length; i++)
        {
            if (IsActiveOwnedRaid(myRaidsData.myRaids[i], now))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True only for a raid the player owns that is open, not cleared (derived or reported) and not
    /// expired at serverTime.
    /// </summary>
    public static bool IsActiveOwnedRaid(BossRaidViewObj view, long serverTime)
    {
        if (view == null || view.bossRaid == null || view.myParticipant == null || !view.myParticipant.IsOwner())
        {
            return false;
        }
        BossRaidObj raid = view.bossRaid;
        return !view.derivedCleared && !raid.IsCleared() && raid.IsOpen() && !raid.IsExpired(serverTime);
    }

    /// <summary>
    /// Validation is repeated here instead of relying on the button state; on failure it shows the
    /// message and disables the button without sending.
    /// </summary>
    public void OpenBossRaid()
    {
        if (summonInFlight || summonBase == null)
        {
            return;
        }
        AccountWalletObj wallet = AxieSessionHelper.GetAccountWallet();
        string validationError = GetSummonValidationError(summonBase, wallet);
        if (!string.IsNullOrEmpty(validationError))
        {
            SetText(summonView.validationText, validationError);
            SetInteractable(summonView.summonButton, false);
            return;
        }
        if (pendingSummonRequest == null || pendingSummonRequest.data == null
            || pendingSummonRequest.data.accountWalletId != wallet.id
            || pendingSummonRequest.data.bossKey != summonBase.bossKey)
        {
            pendingSummonRequest = new BossRaidOpenRequest(wallet.id, summonBase.bossKey);
        }
        // Locks the boss choices and the summon button until OnSummonCompleted unlocks them.
        summonInFlight = true;
        foreach (BossRaidChoiceView choice in bossChoices)
        {
            choice.button.interactable = false;
        }
        summonView.SetRequestState(true, null);
        SetInteractable(summonView.summonButton, false);
        if (lobbyController != null)
        {
            lobbyController.BeginBlockingRequest(BossRaidOpenRequestKey,
                LobbyBusyButtonUtility.Prepare(
                    summonView.summonButton != null ? summonView.summonButton.gameObject : null,
                    "...",
                    null),
                true,
                false);
        }
        Api.Open(pendingSummonRequest, OnSummonCompleted);
    }

    /// <summary>
    /// The flag is cleared and the choices unlocked before the result is checked, so the popup is
    /// usable again after a failure. On success the response becomes the detail data and is drawn
    /// directly, without a separate detail request.
    /// </summary>
    private void OnSummonCompleted()
    {
        BossRaidOpenResponse response = Api.OpenResponse;
        summonInFlight = false;
        foreach (BossRaidChoiceView choice in bossChoices)
        {
            choice.button.interactable = true;
        }
        if (lobbyController != null)
        {
            lobbyController.EndRequest(BossRaidOpenRequestKey, response != null && response.IsSuccess());
        }
        if (response == null || !response.IsSuccess())
        {
            pendingSummonRequest = null;
            string error = GetResponseMessage(response, "Unable to summon this boss.");
            if (summonView != null)
            {
                summonView.SetRequestState(false, error);
                SetText(summonView.validationText, error);
            }
            return;
        }
        pendingSummonRequest = null;
        selectedDetailData = response.data;
        selectedRaid = response.data != null ? response.data.bossRaid : null;
        CloseSummonPopup();
        if (selectedRaid != null && detailView != null)
        {
            LobbyUiTransitionUtility.Show(detailView.gameObject);
            RenderDetail(selectedDetailData);
        }
        // A full refresh follows, which updates myRaidsData, so HasActiveOwnedRaid sees the new
        // raid.
        RefreshBossRaid();
    }

    public void CloseSummonPopup()
    {
        if (summonView != null)
        {
            LobbyUiTransitionUtility.Hide(summonView.gameObject);
        }
    }

    /// <summary>
    /// Needs a selected raid and a valid default team. Unlike the other actions there is no
    /// in-flight flag; the blocking request on lobbyController covers the battle button.
    /// </summary>
    public void InitiateBossRaidAttack()
    {
        if (selectedRaid == null || string.IsNullOrEmpty(selectedRaid.id))
        {
            return;
        }
        AccountWalletObj wallet = AxieSessionHelper.GetAccountWallet();
        TeamSetupObj team = AxieSessionHelper.GetDefaultTeam();
        if (wallet == null || string.IsNullOrEmpty(wallet.id) || team == null || !team.isValid)
        {
            SetText(detailView != null ? detailView.actionMessageText : null, "A valid default team is required.");
            return;
        }
        if (lobbyController != null)
        {
            lobbyController.BeginBlockingRequest(BossRaidBattleRequestKey,
                LobbyBusyButtonUtility.Prepare(
                    detailView != null && detailView.battleButton != null
                        ? detailView.battleButton.gameObject : null,
                    "...",
                    null),
                true,
                false);
        }
        BossRaidAttackRequest request = new BossRaidAttackRequest(wallet.id, selectedRaid.id, team.id);
        Api.Initiate(request, OnAttackInitiated);
    }

    /// <summary>
    /// On success the attempt count is applied first, so the summary is already updated when the
    /// battle loads.
    /// </summary>
    private void OnAttackInitiated()
    {
        BossRaidInitiateAttackResponse response = Api.InitiateResponse;
        if (lobbyController != null)
        {
            lobbyController.EndRequest(BossRaidBattleRequestKey, response != null && response.IsSuccess());
        }
        if (response == null || !response.IsSuccess())
        {
            SetText(detailView != null ? detailView.actionMessageText : null,
                GetResponseMessage(response, "Unable to start Boss Raid battle."));
            return;
        }
        BossRaidData data = response.data;
        ApplyAttemptSummary(data);
        // The battle starts only with a battle session and a stage that has at least one monster.
        if (data == null || data.battleSession == null || !PrepareBattleStage(data))
        {
            SetText(detailView != null ? detailView.actionMessageText : null, "Boss Raid battle data is incomplete.");
            return;
        }
        // Session state is set as mode, raid context, then battle session; PrepareBattleStage has
        // already stored the stage. LoadBattle runs last.
        AxieSessionHelper.SetBossRaid();
        AxieSessionHelper.SetBossRaidContext(data);
        AxieSessionHelper.SetBattleSession(data.battleSession);
        if (lobbyController != null)
        {
            lobbyController.LoadBattle();
        }
    }

    /// <summary>
    /// Builds a runtime stage from the response. The id falls back to "boss-raid-&lt;raidId&gt;"
    /// and numeric fields to 0. Monsters come from the stage data, or else from the boss base's
    /// monster id. A stage without monsters is destroyed, since an object made by CreateInstance
    /// persists until destroyed, and false is returned.
    /// </summary>
    private bool PrepareBattleStage(BossRaidData data)
    {
        AxieStage stage = ScriptableObject.CreateInstance<AxieStage>();
        stage.id = data.stage != null && !string.IsNullOrEmpty(data.stage.id)
            ? data.stage.id
            : "boss-raid-" + (data.bossRaid != null ? data.bossRaid.id : "stage");
        stage.stageNo = data.stage != null ? data.stage.stageNo : 0;
        stage.totalExp = data.stage != null ? data.stage.totalExp : 0;
        stage.shardReward = data.stage != null ? data.stage.shardReward : 0;
        stage.monsters = new List<Axie>();
        if (data.stage != null && data.stage.StageMonsters != null && data.stage.StageMonsters.items != null)
        {
            for (int i = 0; i < data.stage.StageMonsters.items.Length; i++)
            {
                AxieStageMonsterObj monster = data.stage.StageMonsters.items[i];
                if (monster != null)
                {
                    AddBossMonster(stage, monster.monsterID, data.bossRaidBase);
                }
            }
        }
        if (stage.monsters.Count == 0 && data.bossRaidBase != null)
        {
            AddBossMonster(stage, data.bossRaidBase.GetMonsterId(), data.bossRaidBase);
        }
        if (stage.monsters.Count == 0)
        {
            Destroy(stage);
            return false;
        }
        AxieSessionHelper.SetAxieStage(stage);
        return true;
    }

    /// <summary>
    /// Unknown monster ids are skipped. Changes go to the result of template.Clone(), not the
    /// database template. A configured mana core effect replaces the clone's effect id and clears
    /// its existing mana core references.
    /// </summary>
    private static void AddBossMonster(AxieStage stage, string monsterId, BossRaidBaseObj raidBase)
    {
        Axie template = AxieDatabaseHelper.GetMonsterById(monsterId);
        if (template == null)
        {
            return;
        }
        Axie monster = template.Clone();
        if (raidBase != null && !string.IsNullOrWhiteSpace(raidBase.manaCoreEffectBaseId))
        {
            monster.manaCoreEffectBaseId = raidBase.manaCoreEffectBaseId;
            monster.manaCore = null;
            monster.manaCoreAccountItem = null;
        }
        monster.isBoss = true;
        monster.bossModifier = AxieFormulaHelper.GetBossModifier();
        stage.monsters.Add(monster);
    }

    /// <summary>
    /// Picks the owner or contributor button the same way RenderDetailActions does, so the visible
    /// button is the one showing progress.
    /// </summary>
    public void ClaimBossRaidReward()
    {
        Button button = null;
        TMP_Text buttonText = null;
        BossRaidParticipantObj participant = selectedDetailData != null
            ? selectedDetailData.myParticipant
            : null;
        bool isOwner = participant != null && participant.IsOwner();
        if (detailView != null)
        {
            button = isOwner ? detailView.ownerClaimButton : detailView.contributorClaimButton;
            buttonText = isOwner ? detailView.ownerClaimButtonText : detailView.contributorClaimButtonText;
        }
        BeginClaim(selectedRaid, button, buttonText, false);
    }

    public void ClaimBossRaidMvpReward()
    {
        BeginClaim(
            selectedRaid,
            detailView != null ? detailView.mvpClaimButton : null,
            detailView != null ? detailView.mvpClaimButtonText : null,
            false);
    }

    /// <summary>
    /// Re-checks the visibility rule at click time, since the row's view may have changed since it
    /// was bound.
    /// </summary>
    private void ClaimBossRaidReward(BossRaidViewObj view, BossRaidNodeView row)
    {
        if (!ShouldShowListClaimButton(selectedTab, view))
        {
            return;
        }
        BeginClaim(view.bossRaid, row != null ? row.claimButton : null, row != null ? row.claimButtonText : null, true);
    }

    /// <summary>
    /// Only one claim runs at a time. The source button and its current label are remembered, and
    /// the button shows "..." until the response arrives.
    /// </summary>
    private void BeginClaim(BossRaidObj raid, Button sourceButton, TMP_Text sourceText, bool refreshList)
    {
        if (claimInFlight || raid == null || string.IsNullOrEmpty(raid.id))
        {
            return;
        }
        AccountWalletObj wallet = AxieSessionHelper.GetAccountWallet();
        if (wallet == null || string.IsNullOrEmpty(wallet.id))
        {
            return;
        }
        claimInFlight = true;
        refreshListAfterClaim = refreshList;
        activeClaimButton = sourceButton;
        activeClaimButtonText = sourceText;
        activeClaimButtonLabel = sourceText != null ? sourceText.text : "CLAIM";
        SetInteractable(activeClaimButton, false);
        SetText(activeClaimButtonText, "...");
        if (lobbyController != null)
        {
            lobbyController.BeginBlockingRequest(BossRaidClaimRequestKey, null, true, false);
        }
        BossRaidDetailRequest request = new BossRaidDetailRequest(wallet.id, raid.id);
        Api.Claim(request, OnRewardClaimed);
    }

    /// <summary>
    /// On failure, list claims use the lobby error panel and detail claims write inline. On success
    /// the reward payload is applied locally, the header, items and mailbox are refreshed, and the
    /// obtained panel opens; then the list or the detail is refetched.
    /// </summary>
    private void OnRewardClaimed()
    {
        BossRaidClaimRewardResponse response = Api.ClaimResponse;
        // Read before FinishClaimRequest, which resets the flag.
        bool shouldRefreshList = refreshListAfterClaim;
        FinishClaimRequest(response != null && response.IsSuccess());
        if (response == null || !response.IsSuccess())
        {
            string error = GetResponseMessage(response, "Unable to claim Boss Raid reward.");
            if (shouldRefreshList && lobbyController != null)
            {
                lobbyController.DisplayErrorPanel(error, false);
            }
            else
            {
                SetText(detailView != null ? detailView.actionMessageText : null, error);
            }
            return;
        }
        // The reward payload is taken from rewardData, then reward, then itemResponse, in that
        // order.
        GenericItemResponseData rewardData = response.data != null
            ? response.data.rewardData != null ? response.data.rewardData
                : response.data.reward != null ? response.data.reward
                : response.data.itemResponse
            : null;
        if (rewardData != null)
        {
            LobbyMutationHelper.ApplyGenericItemResponse(rewardData);
            if (lobbyController != null)
            {
                lobbyController.RefreshUi(
                    LobbyUiScope.Header | LobbyUiScope.Items | LobbyUiScope.Mailbox,
                    false);
                if (lobbyController.obtainedController != null)
                {
                    lobbyController.obtainedController.SetObtainedList(rewardData);
                    lobbyController.obtainedController.DisplayObtainedPanel();
                }
            }
        }
        if (shouldRefreshList)
        {
            RefreshSelectedTab();
        }
        else
        {
            RefreshSelectedRaidDetail();
        }
    }

    /// <summary>
    /// Only a failure restores the original label and clickability; on success the following
    /// refresh redraws the button. The references are always cleared.
    /// </summary>
    private void FinishClaimRequest(bool success)
    {
        claimInFlight = false;
        if (!success)
        {
            SetText(activeClaimButtonText,
                string.IsNullOrEmpty(activeClaimButtonLabel) ? "CLAIM" : activeClaimButtonLabel);
            SetInteractable(activeClaimButton, true);
        }
        if (lobbyController != null)
        {
            lobbyController.EndRequest(BossRaidClaimRequestKey, success);
        }
        activeClaimButton = null;
        activeClaimButtonText = null;
        activeClaimButtonLabel = null;
        refreshListAfterClaim = false;
    }

    /// <summary>
    /// Prefers the base embedded in the view; otherwise the first database entry whose key matches,
    /// ignoring case; otherwise null.
    /// </summary>
    private BossRaidBaseObj ResolveBossBase(BossRaidViewObj view, BossRaidObj raid)
    {
        if (view != null && view.bossRaidBase != null)
        {
            return view.bossRaidBase;
        }
        List<BossRaidBaseObj> baseList = AxieDatabaseHelper.GetBossRaidBaseList();
        if (baseList != null && raid != null)
        {
            for (int i = 0; i < baseList.Count; i++)
            {
                BossRaidBaseObj candidate = baseList[i];
                if (candidate != null && string.Equals(candidate.bossKey, raid.bossKey, StringComparison.OrdinalIgnoreCase))
                {
                    return candidate;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// On first use, loads sprites from Resources "BossArts" (artwork) and "BossIcons" (icons) into
    /// one map keyed by sprite name. A map entry is used only when it has both images; otherwise
    /// the inspector list is searched, and when that also fails a warning is logged once per key
    /// and null is returned.
    /// </summary>
    private BossRaidVisualMapping FindVisual(string bossKey)
    {
        if (!string.IsNullOrEmpty(bossKey))
        {
            if (resourceVisuals.Count == 0)
            {
                Sprite[] arts = Resources.LoadAll<Sprite>("BossArts");
                for (int i = 0; i < arts.Length; i++)
                {
                    resourceVisuals[arts[i].name] = new BossRaidVisualMapping
                    {
                        bossKey = arts[i].name,
                        detailArtwork = arts[i]
                    };
                }
                Sprite[] icons = Resources.LoadAll<Sprite>("BossIcons");
                for (int i = 0; i < icons.Length; i++)
                {
                    if (!resourceVisuals.TryGetValue(icons[i].name, out BossRaidVisualMapping visual))
                    {
                        visual = new BossRaidVisualMapping { bossKey = icons[i].name };
                        resourceVisuals[icons[i].name] = visual;
                    }
                    visual.lobbyIcon = icons[i];
                }
            }
            if (resourceVisuals.TryGetValue(bossKey, out BossRaidVisualMapping resourceVisual)
                && resourceVisual.lobbyIcon != null && resourceVisual.detailArtwork != null)
            {
                return resourceVisual;
            }
        }
        if (bossVisuals != null)
        {
            for (int i = 0; i < bossVisuals.Length; i++)
            {
                if (bossVisuals[i] != null && bossVisuals[i].Matches(bossKey))
                {
                    return bossVisuals[i];
                }
            }
        }
        // An empty key is recorded as "<missing>", so all such misses share one warning.
        string key = string.IsNullOrEmpty(bossKey) ? "<missing>" : bossKey;
        if (missingVisualWarnings.Add(key))
        {
            Debug.LogWarning("Boss Raid visual mapping is missing for bossKey '" + key + "'. Artwork will be hidden.");
        }
        return null;
    }

    /// <summary>
    /// Uses derived values when the view carries any damage data. For example, remaining 0 with
    /// damage 500 gives 0, while remaining 0 with damage 0 counts as no data and shows full HP. A
    /// derived clear always gives 0.
    /// </summary>
    private static int GetViewRemainingHp(BossRaidViewObj view, int maxHp)
    {
        if (view == null)
        {
            return Mathf.Max(0, maxHp);
        }
        if (view.derivedCleared)
        {
            return 0;
        }
        if (view.derivedRemainingHp > 0 || view.derivedTotalDamage > 0)
        {
            return Mathf.Clamp(view.derivedRemainingHp, 0, maxHp);
        }
        return Mathf.Max(0, maxHp);
    }

    /// <summary>
    /// Sums available quantity over inventory items with this base id when the session helper is
    /// present. Otherwise it uses server counts from myRaidsData, then lobbyData, then 0.
    /// </summary>
    private int GetOwnedSummonStoneCount(string itemBaseId)
    {
        if (string.IsNullOrEmpty(itemBaseId))
        {
            return 0;
        }
        if (AxieSessionHelper.instance != null)
        {
            List<AccountItemObj> items = AxieSessionHelper.GetAccountItemsList();
            if (items != null)
            {
                int total = 0;
                for (int i = 0; i < items.Count; i++)
                {
                    AccountItemObj item = items[i];
                    if (item != null && string.Equals(item.GetItemBaseId(), itemBaseId, StringComparison.OrdinalIgnoreCase))
                    {
                        total += Mathf.Max(0, item.GetAvailableQuantity());
                    }
                }
                return total;
            }
        }
        return GetSummonStoneCount(myRaidsData, itemBaseId, GetSummonStoneCount(lobbyData, itemBaseId, 0));
    }

    /// <summary>
    /// Returns the first matching entry's quantity, clamped at 0, or the fallback when there is no
    /// data or no match.
    /// </summary>
    private static int GetSummonStoneCount(BossRaidData data, string itemBaseId, int fallback)
    {
        if (data == null || data.summonStoneCounts == null)
        {
            return fallback;
        }
        for (int i = 0; i < data.summonStoneCounts.Length; i++)
        {
            BossRaidSummonStoneCountObj count = data.summonStoneCounts[i];
            if (count != null && string.Equals(count.itemBaseId, itemBaseId, StringComparison.OrdinalIgnoreCase))
            {
                return Mathf.Max(0, count.quantity);
            }
        }
        return fallback;
    }

    /// <summary>
    /// Parses the bundle and fills at most three slots, whatever the array length. It returns true
    /// when the bundle has any reward, even if no slot was drawn. Item rewards use the matching
    /// item base's image when one exists.
    /// </summary>
    private bool RenderRewardSlots(BossRaidRewardSlotView[] slots, string bundle)
    {
        if (slots == null)
        {
            return false;
        }
        List<ProgressionRewardBundleObj> rewards = ProgressionJsonHelper.FromJsonArray<ProgressionRewardBundleObj>(bundle);
        for (int i = 0; i < slots.Length; i++)
        {
            BossRaidRewardSlotView slot = slots[i];
            if (slot == null)
            {
                continue;
            }
            bool visible = i < 3 && i < rewards.Count && rewards[i] != null;
            slot.SetVisible(visible);
            if (!visible)
            {
                continue;
            }
            ProgressionRewardBundleObj reward = rewards[i];
            SetText(slot.quantityText, FormatRewardQuantity(reward.quantity));
            string spriteKey = reward.GetSpriteKey();
            if (reward.IsItem() && !string.IsNullOrEmpty(reward.key))
            {
                ItemBaseObj itemBase = AxieDatabaseHelper.GetItemBaseByName(reward.key);
                if (itemBase != null && !string.IsNullOrEmpty(itemBase.imageUrl))
                {
                    spriteKey = itemBase.imageUrl;
                }
            }
            SetImage(slot.iconImage, ResourceHelper.LoadItemSprite(spriteKey));
            SetRewardFrame(slot.frameImage, ResolveRewardRank(reward));
        }
        return rewards.Count > 0;
    }

    public static bool HasRewardBundle(string bundle)
    {
        return ProgressionJsonHelper.FromJsonArray<ProgressionRewardBundleObj>(bundle).Count > 0;
    }

    /// <summary>
    /// Zero or negative quantities show no number, leaving only the icon.
    /// </summary>
    public static string FormatRewardQuantity(int quantity)
    {
        if (quantity <= 0)
        {
            return string.Empty;
        }
        return quantity.ToString("N0");
    }

    /// <summary>
    /// Always shows a number: a cost of 0 or less shows "0".
    /// </summary>
    public static string FormatRequiredQuantity(int quantity)
    {
        return Mathf.Max(0, quantity).ToString("N0");
    }

    /// <summary>
    /// Currency and keyless rewards use the base rank. Items are looked up by id, then by name, and
    /// a missing item or a rank of 0 or less falls back to the base rank.
    /// </summary>
    public static int ResolveRewardRank(ProgressionRewardBundleObj reward)
    {
        if (reward == null || reward.IsCurrency() || string.IsNullOrEmpty(reward.key))
        {
            return BaseMaterialRank;
        }
        ItemBaseObj itemBase = AxieDatabaseHelper.GetItemBaseById(reward.key)
            ?? AxieDatabaseHelper.GetItemBaseByName(reward.key);
        if (itemBase == null || itemBase.rank <= 0)
        {
            return BaseMaterialRank;
        }
        return itemBase.rank;
    }

    /// <summary>
    /// The rank is raised to at least the base rank. A null sprite leaves the current frame, and
    /// exceptions are logged rather than thrown, so one bad rank does not stop the reward
    /// rendering.
    /// </summary>
    private static void SetRewardFrame(Image frameImage, int rank)
    {
        if (frameImage == null)
        {
            return;
        }
        try
        {
            Sprite frameSprite = AxieDatabaseHelper.GetItemRankSprite(Mathf.Max(BaseMaterialRank, rank));
            if (frameSprite != null)
            {
                frameImage.sprite = frameSprite;
            }
        }
        catch (Exception error)
        {
            Debug.LogWarning("Boss Raid could not resolve reward rarity frame: " + error.Message);
        }
    }

    /// <summary>
    /// Shows "used/limit" from the account stat, hunter points, and the weekly reset countdown,
    /// which also re-anchors the server clock.
    /// </summary>
    private void UpdateAttemptSummary()
    {
        if (lobbyView == null)
        {
            return;
        }
        AccountWalletObj wallet = AxieSessionHelper.GetAccountWallet();
        AccountStatObj accountStat = wallet != null ? wallet.AccountStat : null;
        int limit = lobbyData != null ? lobbyData.weeklyAttemptsMax : 0;
        SetText(lobbyView.weeklyAttemptsText, FormatWeeklyAttemptSummary(accountStat, limit));
        SetText(lobbyView.GetHunterPointText(), accountStat != null ? accountStat.hunterPoints.ToString("N0") : "0");
        if (lobbyData == null)
        {
            SetText(lobbyView.GetWeeklyResetTimerText(), string.Empty);
            return;
        }
        // A lobbyData serverTime of 0 clears the anchor, and CurrentServerTime then falls back to
        // cached snapshot times.
        renderedServerTime = lobbyData.serverTime;
        renderedRealtime = Time.unscaledTime;
        SetText(lobbyView.GetWeeklyResetTimerText(), FormatWeeklyResetTimer(lobbyData.nextWeeklyResetAt, renderedServerTime));
    }

    /// <summary>
    /// Whatever data is passed, null included, becomes lobbyData; a non-null payload also writes
    /// its used attempts, clamped at 0, into the wallet's stats.
    /// </summary>
    private void ApplyAttemptSummary(BossRaidData data)
    {
        lobbyData = data;
        AccountWalletObj wallet = AxieSessionHelper.GetAccountWallet();
        if (wallet != null && wallet.AccountStat != null && data != null)
        {
            wallet.AccountStat.weeklyBossRaidAttempts = Mathf.Max(0, data.weeklyAttemptsUsed);
        }
        UpdateAttemptSummary();
    }

    /// <summary>
    /// For example, 3 used with limit 10 gives "3/10"; a limit of 0 or missing stats gives an empty
    /// string.
    /// </summary>
    public static string FormatWeeklyAttemptSummary(AccountStatObj accountStat, int limit)
    {
        if (accountStat == null || limit <= 0)
        {
            return string.Empty;
        }
        return Mathf.Max(0, accountStat.weeklyBossRaidAttempts) + "/" + limit;
    }

    /// <summary>
    /// Both inputs are normalized to seconds first. For example, 93,780 seconds left gives "1 day
    /// 2h 3m" and 3,600 gives "1h 0m"; a past reset shows "0h 0m".
    /// </summary>
    public static string FormatWeeklyResetTimer(long resetAt, long serverTime)
    {
        if (resetAt <= 0 || serverTime <= 0)
        {
            return string.Empty;
        }
        long secondsRemaining = Math.Max(
            0L,
            ToUnixSeconds(resetAt) - ToUnixSeconds(serverTime));
        long days = secondsRemaining / 86400L;
        long hours = (secondsRemaining % 86400L) / 3600L;
        long minutes = (secondsRemaining % 3600L) / 60L;
        string units = hours + "h " + minutes + "m";
        return days > 0
            ? days + (days == 1L ? " day " : " days ") + units
            : units;
    }

    /// <summary>
    /// Rounds up to whole minutes: 61 seconds gives "CLAIM IN 2M" and 60 gives "CLAIM IN 1M". A
    /// missing timestamp, a missing clock or a passed timestamp gives "FINALIZING".
    /// </summary>
    public static string FormatClaimCountdown(long claimTimestamp, long serverTime)
    {
        if (claimTimestamp <= 0 || serverTime <= 0)
        {
            return "FINALIZING";
        }

        long secondsRemaining = ToUnixSeconds(claimTimestamp) - ToUnixSeconds(serverTime);
        if (secondsRemaining <= 0)
        {
            return "FINALIZING";
        }

        long minutesRemaining = Math.Max(1L, (secondsRemaining + 59L) / 60L);
        return "CLAIM IN " + minutesRemaining + "M";
    }

    /// <summary>
    /// Compares in seconds, so a raid timestamp in milliseconds and a clock in seconds still
    /// compare correctly.
    /// </summary>
    private static bool HasReachedClaimTimestamp(BossRaidObj raid, long serverTime)
    {
        return raid != null
            && raid.claimTimestamp > 0
            && serverTime > 0
            && ToUnixSeconds(serverTime) >= ToUnixSeconds(raid.claimTimestamp);
    }

    /// <summary>
    /// Without an anchor it returns the first positive snapshot time (lobby, board, then my raids)
    /// without extrapolation. With an anchor it adds whole elapsed seconds, truncated. For example,
    /// anchor 5,000 plus 2.7 s gives 5,002, and a millisecond anchor of 200,000,000,000 plus 2 s
    /// gives 200,000,002,000.
    /// </summary>
    private long CurrentServerTime()
    {
        if (renderedServerTime <= 0)
        {
            if (lobbyData != null && lobbyData.serverTime > 0)
            {
                return lobbyData.serverTime;
            }
            if (boardData != null && boardData.serverTime > 0)
            {
                return boardData.serverTime;
            }
            if (myRaidsData != null && myRaidsData.serverTime > 0)
            {
                return myRaidsData.serverTime;
            }
            return 0;
        }
        long localElapsed = (long)Mathf.Max(0f, Time.unscaledTime - renderedRealtime);
        bool milliseconds = IsMilliseconds(renderedServerTime);
        return milliseconds ? renderedServerTime + localElapsed * 1000L
            : renderedServerTime + localElapsed;
    }

    private long GetEstimatedServerTime()
    {
        return CurrentServerTime();
    }

    /// <summary>
    /// Subtracts in raw units, then divides by 1000 when either value looks like milliseconds. For
    /// example, 90,061 seconds left gives "1D 1H" and 3,660 gives "1H 01M".
    /// </summary>
    public static string FormatRaidTimer(BossRaidObj raid, long serverTime)
    {
        if (raid == null || raid.expiresAt <= 0 || serverTime <= 0)
        {
            return string.Empty;
        }
        if (raid.IsExpired(serverTime))
        {
            return "Expired";
        }
        long totalSeconds = Math.Max(0L, raid.expiresAt - serverTime);
        if (IsMilliseconds(raid.expiresAt) || IsMilliseconds(serverTime))
        {
            totalSeconds /= 1000L;
        }
        long days = totalSeconds / 86400L;
        long hours = (totalSeconds % 86400L) / 3600L;
        long minutes = (totalSeconds % 3600L) / 60L;
        return days > 0 ? days + "D " + hours + "H" : hours + "H " + minutes.ToString("00") + "M";
    }

    /// <summary>
    /// The Completed tab shows a fixed label instead of a countdown.
    /// </summary>
    public static string FormatRaidTimerForTab(BossRaidTab tab, BossRaidObj raid, long serverTime)
    {
        if (tab != BossRaidTab.Completed)
        {
            return FormatRaidTimer(raid, serverTime);
        }
        return "Completed";
    }

    /// <summary>
    /// For example, 50 hours gives "2 Days 2 Hr", 12 gives "12 Hr", and negative values give "0
    /// Hr".
    /// </summary>
    private static string FormatDuration(int durationHours)
    {
        int hours = Mathf.Max(0, durationHours);
        int days = hours / 24;
        int remainingHours = hours % 24;
        return days > 0 ? days + " Days " + remainingHours + " Hr" : remainingHours + " Hr";
    }

    /// <summary>
    /// Values above this threshold are treated as milliseconds and values at or below it as
    /// seconds.
    /// </summary>
    private static bool IsMilliseconds(long timestamp)
    {
        return timestamp > 100000000000L;
    }

    private static long ToUnixSeconds(long timestamp)
    {
        return IsMilliseconds(timestamp) ? timestamp / 1000L : timestamp;
    }

    /// <summary>
    /// For example, 0 or less gives 100, 150 gives 100, and 40 stays 40.
    /// </summary>
    private static int NormalizeCapacity(int capacity)
    {
        return capacity <= 0 ? MaxParticipants : Mathf.Min(capacity, MaxParticipants);
    }

    /// <summary>
    /// The fallback order is display name, nickname, username, then wallet id. An id longer than 12
    /// characters is shortened to its first 6 and last 4, so "abcdefghijklmnopqrst" becomes
    /// "abcdef...qrst".
    /// </summary>
    private static string GetParticipantName(BossRaidParticipantObj participant)
    {
        if (participant == null)
        {
            return "Player";
        }
        if (!string.IsNullOrEmpty(participant.displayName))
        {
            return participant.displayName;
        }
        if (participant.AccountWallet != null)
        {
            if (!string.IsNullOrEmpty(participant.AccountWallet.nickname))
            {
                return participant.AccountWallet.nickname;
            }
            if (!string.IsNullOrEmpty(participant.AccountWallet.username))
            {
                return participant.AccountWallet.username;
            }
        }
        string walletId = participant.GetAccountWalletId();
        if (string.IsNullOrEmpty(walletId))
        {
            return "Player";
        }
        return walletId.Length > 12 ? walletId.Substring(0, 6) + "..." + walletId.Substring(walletId.Length - 4) : walletId;
    }

    /// <summary>
    /// An empty id returns null, which SetImage turns into a hidden image.
    /// </summary>
    private static Sprite LoadProfileIcon(string profileIconId)
    {
        return string.IsNullOrEmpty(profileIconId) ? null : ResourceHelper.LoadProfileIconSprite(profileIconId);
    }

    /// <summary>
    /// A null value becomes empty text, so stale text is cleared.
    /// </summary>
    private static void SetText(TMP_Text text, string value)
    {
        if (text != null)
        {
            text.text = value ?? string.Empty;
        }
    }

    /// <summary>
    /// Hides the image's GameObject when the sprite is null, so missing art disappears instead of
    /// showing an empty box.
    /// </summary>
    private static void SetImage(Image image, Sprite sprite)
    {
        if (image == null)
        {
            return;
        }
        image.sprite = sprite;
        image.gameObject.SetActive(sprite != null);
    }

    /// <summary>
    /// When the button has a CanvasGroup, it mirrors the state and dims a disabled button to 0.55
    /// alpha.
    /// </summary>
    private static void SetInteractable(Button button, bool interactable)
    {
        if (button == null)
        {
            return;
        }
        button.interactable = interactable;
        CanvasGroup group = button.GetComponent<CanvasGroup>();
        if (group != null)
        {
            group.interactable = interactable;
            group.alpha = interactable ? 1f : 0.55f;
        }
    }

    private static void SetActive(Component component, bool active)
    {
        if (component != null)
        {
            component.gameObject.SetActive(active);
        }
    }

    private static void SetActive(GameObject target, bool active)
    {
        if (target != null)
        {
            target.SetActive(active);
        }
    }

    /// <summary>
    /// The server message wins, then the error code with underscores turned into spaces (for
    /// example "SOME_CODE" shows as "SOME CODE"), then the caller's fallback text.
    /// </summary>
    private static string GetResponseMessage(BossRaidResponseBase response, string fallback)
    {
        if (response != null)
        {
            if (!string.IsNullOrEmpty(response.resultMessage))
            {
                return response.resultMessage;
            }
            if (!string.IsNullOrEmpty(response.errorCode))
            {
                return response.errorCode.Replace('_', ' ');
            }
        }
        return fallback;
    }
}
