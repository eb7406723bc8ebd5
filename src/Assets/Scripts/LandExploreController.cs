/*
 * Runs the land-explore panel. It fetches the account's scouting sessions from the server and
 * caches them in sessionList. It rebuilds a horizontal scroll list with one node per session, plus
 * an empty-slot node when a scouting slot is free. It also sends the scout, rescout, speed-up,
 * cancel and explore requests. Each mutating action first passes
 * lobbyController.TryBeginInlineRequest under one shared key, and its parameterless response
 * callback updates the cache and local wallet counters, ends that request and re-renders. Mass
 * rescout and mass speed-up keep the mutation request open until the session refresh that follows
 * them finishes. The scroll offset is saved in stickyPosition before each rebuild and restored
 * afterwards, and the guidance getters return rects of buttons on the current nodes.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using DarkTonic.MasterAudio;

public class LandExploreController : MonoBehaviour
{
    //Initial Set Up
    public bool stopRefreshing = false;

    /// <summary>
    /// Lowest number of scouting slots. GetMaxScoutingSession never returns less than this, and it
    /// returns exactly this when there is no wallet.
    /// </summary>
    public int baseScoutingSessions = 3;

    /// <summary>
    /// Energy subtracted locally after a successful single scout or rescout. Mass rescout subtracts
    /// one per session instead of using this value.
    /// </summary>
    public int scoutEnergyRequired = 1;
    public int energyRequired = 5;

    public int axpPerChimera = 50;

    /// <summary>
    /// Last choice passed to InitiateExplore. CheckInitiateExploreResponse reads it to decide
    /// whether honor plates (AuthBadge items) or energy are deducted.
    /// </summary>
    public bool useHonorPlates = false;

    /// <summary>
    /// Index into axieList of the axie whose session was just harvested, or -1 for none. While it
    /// is set, the next render that adds an empty slot selects this axie and offers to scout again.
    /// </summary>
    public int recentlyHarvestedAxieIndex = -1;

    /// <summary>
    /// Request key for the session fetch, passed to BeginPanelRefreshRequest and EndInlineRequest.
    /// </summary>
    const string ExploreRefreshRequestKey = "explore.refresh";
    /// <summary>
    /// Shared key for every scout, rescout, speed-up, cancel and explore request. Each action
    /// returns early when TryBeginInlineRequest with this key returns false, and every outcome must
    /// end it.
    /// </summary>
    const string ExploreMutationRequestKey = "explore.mutation";
    /// <summary>
    /// Saved horizontalNormalizedPosition from before a rebuild. Any negative value means there is
    /// nothing to restore, and ForceScrollRectMin resets it to -1 after applying it.
    /// </summary>
    public float stickyPosition = -1f;
    /// <summary>
    /// Set by RefreshExploreSessions and read in CheckGetExploreSessionsResponse, since the API
    /// callback takes no parameters.
    /// </summary>
    bool showErrorOnExploreRefresh = true;
    bool openPanelOnExploreRefresh = false;
    /// <summary>
    /// Busy target for flows that confirm first and act later. It is stored when the confirmation
    /// is requested, used by TryBeginInlineRequest once the user confirms, and cleared on cancel,
    /// refusal, failure or completion.
    /// </summary>
    InlineBusyTarget pendingExploreBusyTarget;
    /// <summary>
    /// When true, the mutation request for a mass action stays open until
    /// CompleteDeferredExploreMutationCompletion runs after the next session refresh, or after that
    /// refresh fails to start.
    /// </summary>
    bool deferExploreMutationCompletionUntilRefresh = false;
    /// <summary>
    /// Copy of the session ids sent in the last successful mass speed-up. Together with the retry
    /// count below, it lets the refresh callback fetch once more if any of these sessions is not
    /// resolved yet.
    /// </summary>
    List<string> pendingMassSpeedScoutResolutionSessionIds;
    int pendingMassSpeedScoutRefreshRetries = 0;

    public CanvasGroup massRescoutButtonGroup;
    public CanvasGroup massSpeedScoutButtonGroup;

    public TextMeshProUGUI maxScoutText;
    public TextMeshProUGUI dailyLimitText;
    public TextMeshProUGUI explorePointText;
    public TextMeshProUGUI massRescoutCostText;
    public TextMeshProUGUI massSpeedUpCostText;
    /// <summary>
    /// Both id lists are rebuilt by every RefreshMassButtons call, and the mass requests send them
    /// as they stand at that moment.
    /// </summary>
    public List<string> massRescoutSessionIdList;
    public List<string> massSpeedUpSessionIdList;

    public GameObject sessionListContentRoot;
    public GameObject landExploreNodePrefab;
    public GameObject landExplorePanel;
    public InlineBusyTarget panelBusyTarget;
    public AccessoriesIndexPopupController accessoriesIndexPopupController;
    public LandScoutIndexPopupController landScoutIndexPopupController;
    public LandDropIndexPopupController landDropIndexPopupController;
    public AxieLobbyController lobbyController;

    public ConfirmationController confirmationController;
    public LandExploreAxieSelectController landExploreAxieSelectController;
    public LandExploreMapController landExploreMapController;

    public ScrollRect scrollRect;

    /// <summary>
    /// Node controllers in render order, including the empty-slot node. The list is null between
    /// RemoveAllNodes and the next render.
    /// </summary>
    public List<LandExploreNodeController> landExploreNodeControllers;

    //Session, Axie, and selected session
    public List<ScoutSessionObj> sessionList;
    /// <summary>
    /// Node created with a null session, used to pick an axie and start a new scout. It stays null
    /// when every scouting slot is taken.
    /// </summary>
    public LandExploreNodeController emptySessionNode;
    /// <summary>
    /// Node the pending cancel, rescout, speed-up or explore acts on. It is set before the request
    /// so that the parameterless response callback can find it.
    /// </summary>
    public LandExploreNodeController exploringSessionNode;

    /// <summary>
    /// Index into axieList. Every render resets it to 0.
    /// </summary>
    public int selectedAxieIndex;
    public List<Axie> axieList;

    /// <summary>
    /// Button entry point: plays the click sound, then does the full initialize and server refresh.
    /// </summary>
    public void LoadLandExplore()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        InitializeLandExplore();
    }

    /// <summary>
    /// Shows the panel with whatever nodes already exist, without fetching sessions.
    /// </summary>
    public void DisplayLandExplorePanel()
    {
        EnsurePanelUi();
        MasterAudio.PlaySoundAndForget("ButtonClick");
        LobbyUiTransitionUtility.Show(landExplorePanel);
    }

    /// <summary>
    /// The popup controller is found lazily; if none can be resolved, the click does nothing.
    /// </summary>
    public void DisplayWildExploreAccessoryBenefits()
    {
        AccessoriesIndexPopupController controller = ResolveAccessoriesIndexPopupController();
        if (controller != null)
        {
            controller.DisplayAccessoriesIndex();
        }
    }

    public void DisplayWildExploreScoutRates()
    {
        LandScoutIndexPopupController controller = ResolveLandScoutIndexPopupController();
        if (controller != null)
        {
            controller.DisplayScoutRates();
        }
    }

    /// <summary>
    /// Overload for button bindings; it passes a null land base to DisplayDropRates.
    /// </summary>
    public void DisplayWildExploreDropRates()
    {
        DisplayWildExploreDropRates(null);
    }

    public void DisplayWildExploreDropRates(LandBaseObj landBase)
    {
        LandDropIndexPopupController controller = ResolveLandDropIndexPopupController();
        if (controller != null)
        {
            controller.DisplayDropRates(landBase);
        }
    }

    public void CloseLandExplorePanel()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        HideLandExplorePanel();
    }

    public void HideLandExplorePanel()
    {
        LobbyUiTransitionUtility.Hide(landExplorePanel);
    }

    /// <summary>
    /// Forces the canvas and the content's horizontal layout to recalculate immediately, so the
    /// content width matches the nodes just created. It then restores the saved scroll offset. For
    /// example, if stickyPosition is 0.4, the scroll rect returns to 0.4 and stickyPosition becomes
    /// -1; if it is -1, the layout's position stands. The content needs a HorizontalLayoutGroup and
    /// a ContentSizeFitter, or GetComponent returns null here.
    /// </summary>
    public void ForceScrollRectMin()
    {
        Canvas.ForceUpdateCanvases();
        scrollRect.content.GetComponent<HorizontalLayoutGroup>().CalculateLayoutInputHorizontal();
        scrollRect.content.GetComponent<ContentSizeFitter>().SetLayoutHorizontal();
        // Turning the scroll rect's object off and on runs its OnDisable and OnEnable, so it picks
        // up the resized content.
        scrollRect.gameObject.SetActive(false);
        scrollRect.gameObject.SetActive(true);

        if (stickyPosition >= 0)
        {
            scrollRect.horizontalNormalizedPosition = stickyPosition;
            stickyPosition = -1;
        }
    }

    /// <summary>
    /// Saves the scroll offset and clears the nodes. If sessions are cached, it renders them right
    /// away but without the empty-slot node; otherwise it shows the panel with the counters only.
    /// Either way it then fetches fresh sessions with openPanel true, and that response renders the
    /// full list, including the empty slot.
    /// </summary>
    public void InitializeLandExplore(bool showErrorOnRefresh = true)
    {
        EnsurePanelUi();
        stickyPosition = scrollRect.horizontalNormalizedPosition;
        RemoveAllNodes();

        if (sessionList != null)
        {
            RenderSessionList(true, false);
        }
        else
        {
            LobbyUiTransitionUtility.Show(landExplorePanel);
            UpdateExploreInfo();
        }

        RefreshExploreSessions(showErrorOnRefresh, true);
    }

    /// <summary>
    /// Stores the flags for the callback, then tries to start the refresh request. If it cannot
    /// start, a deferred mass mutation is finished here, so the mutation key is not left open
    /// waiting for a callback that will never come.
    /// </summary>
    private void RefreshExploreSessions(bool showErrorOnFailure, bool openPanel)
    {
        showErrorOnExploreRefresh = showErrorOnFailure;
        openPanelOnExploreRefresh = openPanel;

        if (!lobbyController.BeginPanelRefreshRequest(ExploreRefreshRequestKey, EnsurePanelBusyTarget()))
        {
            CompleteDeferredExploreMutationCompletion();
            return;
        }

        APIHelper.GetExploreSessions(CheckGetExploreSessionsResponse, AxieSessionHelper.GetAccountWallet().id);
    }

    /// <summary>
    /// Writes three counters. For example, dailyExploreCount 2 with enlistLimit 5 shows "2/5", and
    /// 1 active session with 4 slots shows "1/4". It needs the wallet and its AccountStat to be
    /// non-null.
    /// </summary>
    public void UpdateExploreInfo()
    {
        AccountWalletObj accountWalletObj = AxieSessionHelper.GetAccountWallet();

        int exploreCount = accountWalletObj.AccountStat.dailyExploreCount;
        int enlistLimit = accountWalletObj.enlistLimit;
        int scoutingSlots = GetMaxScoutingSession(accountWalletObj);
        int currentExploreCount = LandExploreSessionUtility.CountActiveSessions(sessionList);

        dailyLimitText.text = exploreCount.ToString() + "/" + enlistLimit.ToString();
        maxScoutText.text = currentExploreCount.ToString() + "/" + scoutingSlots.ToString();
        explorePointText.text = accountWalletObj.AccountStat.explorePoints.ToString();
    }

    /// <summary>
    /// Takes the larger of the server's scoutingLimit and base plus added slots, never going below
    /// the base. Example: base 3, scoutingLimit 4 and addScoutSlots 2 give serverMax 4 and derived
    /// 5, so 5 is returned. A negative addScoutSlots counts as 0.
    /// </summary>
    private int GetMaxScoutingSession(AccountWalletObj accountWallet)
    {
        if (accountWallet == null)
        {
            return baseScoutingSessions;
        }

        int serverMaxScout = System.Math.Max(baseScoutingSessions, accountWallet.scoutingLimit);
        int derivedMaxScout = baseScoutingSessions + System.Math.Max(0, accountWallet.addScoutSlots);
        return System.Math.Max(serverMaxScout, derivedMaxScout);
    }

    /// <summary>
    /// Sorts unexplored sessions whose axie is in the full known-axie list. Sessions past
    /// completeDate that have landKeys and a small enough land go to the rescout list; sessions
    /// still running go to the speed-up list. Completed sessions without landKeys go to neither
    /// list. Each button is enabled only if the user can pay the total. sessionList must be
    /// non-null, which RenderSessionList ensures.
    /// </summary>
    public void RefreshMassButtons()
    {
        confirmationController.HideConfirmationPanel();
        long currentUnixTimestamp = DateUtil.GetCurrentUnixTimestamp();
        List<Axie> knownAxieList = GetKnownAxiesForSessionValidation();
        massRescoutSessionIdList = new List<string>();
        massSpeedUpSessionIdList = new List<string>();
        //populate session lists
        foreach (ScoutSessionObj scoutSession in sessionList)
        {
            if (LandExploreSessionUtility.SessionUsesKnownAxie(scoutSession, knownAxieList) && scoutSession.explored == 0)
            {
                if (currentUnixTimestamp >= scoutSession.completeDate)
                {
                    if (StringUtil.IsNotBlank(scoutSession.landKeys))
                    {
                        LandBaseObj landBaseObj = AxieDatabaseHelper.GetLandBaseByKey(scoutSession.landKeys);
                        // The land qualifies only if both dimensions are under 8: a 7x7 land is
                        // added, an 8x3 land is not.
                        if (landBaseObj.xCount < 8 && landBaseObj.yCount < 8)
                        {
                            massRescoutSessionIdList.Add(scoutSession.id);
                        }
                    }
                }
                else
                {
                    //we add anything that's on going
                    massSpeedUpSessionIdList.Add(scoutSession.id);
                }
            }
        }

        //enable and disable qualifications
        if (massRescoutSessionIdList.Count > 0)
        {
            // Mass rescout costs one energy per session, so three sessions need at least 3
            // available energy.
            int massRescoutEnergyCost = massRescoutSessionIdList.Count;
            massRescoutCostText.text = massRescoutEnergyCost.ToString();
            if (AxieSessionHelper.GetAvailableEnergy() >= massRescoutEnergyCost)
            {
                SetMassButtonState(massRescoutButtonGroup, true, 1f);
            }
            else
            {
                SetMassButtonState(massRescoutButtonGroup, false, 0.5f);
            }
        }
        else
        {
            // "?" marks that no session qualifies; the button stays dimmed and cannot be clicked.
            SetMassButtonState(massRescoutButtonGroup, false, 0.5f);
            massRescoutCostText.text = "?";
        }

        if (massSpeedUpSessionIdList.Count > 0)
        {
            // Unit gem cost times the session count: with four running sessions and a unit cost of
            // 10, the total is 40, and the button is enabled only if gemAmount is at least 40.
            int totalRainbowGemCost = massSpeedUpSessionIdList.Count * AxieFormulaHelper.GetSpeedScoutGemCost();
            massSpeedUpCostText.text = totalRainbowGemCost.ToString();
            if (AxieSessionHelper.GetAccountWallet().gemAmount >= totalRainbowGemCost)
            {
                SetMassButtonState(massSpeedScoutButtonGroup, true, 1f);
            }
            else
            {
                SetMassButtonState(massSpeedScoutButtonGroup, false, 0.5f);
            }
        }
        else
        {
            SetMassButtonState(massSpeedScoutButtonGroup, false, 0.5f);
            massSpeedUpCostText.text = "?";
        }

        // Records the enabled or disabled state just set as each button's idle baseline for its
        // InlineBusyTarget.
        CaptureMassButtonIdleStates();
    }

    /// <summary>
    /// A null group is ignored. A disabled group also stops blocking raycasts, so it cannot receive
    /// clicks.
    /// </summary>
    private void SetMassButtonState(CanvasGroup buttonGroup, bool enabled, float alpha)
    {
        if (buttonGroup == null)
        {
            return;
        }

        buttonGroup.alpha = alpha;
        buttonGroup.interactable = enabled;
        buttonGroup.blocksRaycasts = enabled;
    }
    /// <summary>
    /// Rebuilds the nodes from the cached sessionList with no server call. It shows the panel only
    /// if the panel is already active.
    /// </summary>
    public void RefreshLandExplore()
    {
        stickyPosition = scrollRect.horizontalNormalizedPosition;
        RemoveAllNodes();
        RenderSessionList(landExplorePanel.activeSelf);
    }

    /// <summary>
    /// Ends the refresh request first. On success it replaces the cache, turning null data into an
    /// empty list. If a mass speed-up still looks unresolved and a retry remains, it fetches again
    /// without rendering, and the deferred mutation stays open. Otherwise it clears the follow-up
    /// state and renders. On failure it shows an error only if the caller asked for one. Both final
    /// outcomes then finish any deferred mutation.
    /// </summary>
    public void CheckGetExploreSessionsResponse()
    {
        lobbyController.EndInlineRequest(ExploreRefreshRequestKey);

        if (APIHelper.instance.getExploreSessionsResponse != null && APIHelper.instance.getExploreSessionsResponse.resultCode.Equals("0"))
        {
            sessionList = APIHelper.instance.getExploreSessionsResponse.data != null ? APIHelper.instance.getExploreSessionsResponse.data : new List<ScoutSessionObj>();
            if (ShouldRunMassSpeedScoutFollowUpRefresh())
            {
                pendingMassSpeedScoutRefreshRetries --;
                RefreshExploreSessions(false, openPanelOnExploreRefresh);
                return;
            }

            ClearPendingMassSpeedScoutFollowUp();
            RenderSessionList(openPanelOnExploreRefresh);
            stopRefreshing = false;
        }
        else
        {
            ClearPendingMassSpeedScoutFollowUp();
            if (showErrorOnExploreRefresh)
            {
                // Uses the server's message when a response object exists; otherwise it uses the
                // fixed fallback text.
                lobbyController.DisplayErrorPanel(APIHelper.instance.getExploreSessionsResponse != null ? APIHelper.instance.getExploreSessionsResponse.resultMessage : "Unable to load explore sessions.");
            }
        }

        CompleteDeferredExploreMutationCompletion();
    }

    private void CaptureMassButtonIdleStates()
    {
        CaptureBusyTargetIdleState(massRescoutButtonGroup);
        CaptureBusyTargetIdleState(massSpeedScoutButtonGroup);
    }

    /// <summary>
    /// Stores the button's current look as the idle state of its InlineBusyTarget, if it has one.
    /// The interactable baseline is kept, and SyncState is applied, only while the target is not
    /// busy.
    /// </summary>
    private void CaptureBusyTargetIdleState(CanvasGroup buttonGroup)
    {
        if (buttonGroup == null)
        {
            return;
        }

        InlineBusyTarget busyTarget = buttonGroup.GetComponent<InlineBusyTarget>();
        if (busyTarget == null)
        {
            return;
        }

        bool preserveInteractableBaseline = !busyTarget.isBusy;
        busyTarget.CaptureCurrentIdleState(false, false, preserveInteractableBaseline);
        if (!busyTarget.isBusy)
        {
            busyTarget.SyncState();
        }
    }

    /// <summary>
    /// Does nothing unless a mass action deferred its completion. The flag is cleared before the
    /// request ends, so a repeated call does nothing.
    /// </summary>
    private void CompleteDeferredExploreMutationCompletion()
    {
        if (!deferExploreMutationCompletionUntilRefresh)
        {
            return;
        }

        deferExploreMutationCompletionUntilRefresh = false;
        lobbyController.EndInlineRequest(ExploreMutationRequestKey);
        pendingExploreBusyTarget = null;
    }

    /// <summary>
    /// Destroys every child of the content root, going from the last child back to the first.
    /// Unity's Destroy takes effect at the end of the frame, so the children still exist briefly.
    /// That is why the node references are dropped here at once.
    /// </summary>
    public void RemoveAllNodes()
    {
        if (sessionListContentRoot != null)
        {
            for (int i = sessionListContentRoot.transform.childCount - 1; i >= 0; i--)
            {
                Transform child = sessionListContentRoot.transform.GetChild(i);
                if (child != null)
                {
                    Destroy(child.gameObject);
                }
            }
        }

        landExploreNodeControllers = null;
        emptySessionNode = null;
        exploringSessionNode = null;
    }

    public void InitializeSessionList()
    {
        RenderSessionList(landExplorePanel.activeSelf);
    }

    /// <summary>
    /// Clears the nodes, resets the selection, then creates one node per non-null session in list
    /// order. It recomputes the mass buttons and adds the empty-slot node only when allowed and a
    /// slot is free. Then it updates the counters, optionally shows the panel, and fixes the layout
    /// and scroll offset.
    /// </summary>
    private void RenderSessionList(bool openPanel, bool includeEmptySessionPlaceholder = true)
    {
        RemoveAllNodes();
        selectedAxieIndex = 0;
        landExploreNodeControllers = new List<LandExploreNodeController>();

        if (sessionList == null)
        {
            sessionList = new List<ScoutSessionObj>();
        }

        for (int i = 0; i < sessionList.Count; i++)
        {
            ScoutSessionObj scoutSession = sessionList[i];
            if (scoutSession == null)
            {
                continue;
            }

            // Each node is parented under the content root and given this controller with its
            // session, so its buttons call back into this class.
            GameObject newSessionObj = Instantiate(landExploreNodePrefab, sessionListContentRoot.transform.position, sessionListContentRoot.transform.rotation, sessionListContentRoot.transform);
            LandExploreNodeController newLandExploreNodeController = newSessionObj.GetComponent<LandExploreNodeController>();
            newLandExploreNodeController.SetSession(this, scoutSession);
            landExploreNodeControllers.Add(newLandExploreNodeController);
        }

        RefreshMassButtons();
        int scoutingSlots = GetMaxScoutingSession(AxieSessionHelper.GetAccountWallet());
        int currentExploreCount = LandExploreSessionUtility.CountActiveSessions(sessionList);
        // Example: with 3 slots and 2 active sessions an empty node is added. With 3 active
        // sessions none is added, and emptySessionNode stays null from RemoveAllNodes.
        if (includeEmptySessionPlaceholder && currentExploreCount < scoutingSlots)
        {
            GameObject emptySessionObj = Instantiate(landExploreNodePrefab, sessionListContentRoot.transform.position, sessionListContentRoot.transform.rotation, sessionListContentRoot.transform);
            LandExploreNodeController newLandExploreNodeController = emptySessionObj.GetComponent<LandExploreNodeController>();
            newLandExploreNodeController.SetSession(this, null);
            landExploreNodeControllers.Add(newLandExploreNodeController);
            emptySessionNode = newLandExploreNodeController;

            //we auto-scout
            if (recentlyHarvestedAxieIndex >= 0)
            {
                SelectAxie(recentlyHarvestedAxieIndex);
                AskImmediateScout();
                recentlyHarvestedAxieIndex = -1;
            }
        }

        UpdateExploreInfo();
        if (openPanel)
        {
            LobbyUiTransitionUtility.Show(landExplorePanel);
        }

        ForceScrollRectMin();
    }

    /// <summary>
    /// Uses the full axie list, starter axies included, so sessions scouted by a starter still
    /// count for the mass actions.
    /// </summary>
    private List<Axie> GetKnownAxiesForSessionValidation()
    {
        return AxieSessionHelper.GetAxieList();
    }

    /// <summary>
    /// Fills axieList from the session helper. Starter axies are included only when the
    /// show-starter setting is on, and selectedAxieIndex refers to this list.
    /// </summary>
    public void GetAxieList()
    {
        if (AxieSessionHelper.GetShowStarterAxies())
        {
            axieList = AxieSessionHelper.GetAxieList();
        }
        else
        {
            axieList = AxieSessionHelper.GetAxieListWithoutStarterAxies();
        }
    }
    
    public void DisplayAxieSelection()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        GetAxieList();
        // Opens the picker with the current index and the empty node's chosen axie. It needs
        // emptySessionNode to be non-null.
        landExploreAxieSelectController.InitiateAxieUIList(axieList, selectedAxieIndex,emptySessionNode.selectedAxieRef);
    }

    /// <summary>
    /// Returns null unless the empty-slot node exists and its select button is active in the
    /// hierarchy.
    /// </summary>
    public RectTransform GetGuidanceEmptyScoutSlotSelectTarget()
    {
        if (emptySessionNode == null || emptySessionNode.selectButton == null || !emptySessionNode.selectButton.activeInHierarchy)
        {
            return null;
        }

        return GetRect(emptySessionNode.selectButton);
    }

    public RectTransform GetGuidanceScoutButtonTarget()
    {
        if (emptySessionNode == null || emptySessionNode.scoutButton == null || !emptySessionNode.scoutButton.activeInHierarchy)
        {
            return null;
        }

        return GetRect(emptySessionNode.scoutButton);
    }

    /// <summary>
    /// Returns the speed-up button of the first node whose session is unexplored, still before its
    /// completeDate, and whose speed button is visible. Otherwise it returns null.
    /// </summary>
    public RectTransform GetGuidanceActiveSpeedScoutTarget()
    {
        if (landExploreNodeControllers == null)
        {
            return null;
        }

        long currentUnixTimestamp = DateUtil.GetCurrentUnixTimestamp();
        for (int i = 0; i < landExploreNodeControllers.Count; i++)
        {
            LandExploreNodeController nodeController = landExploreNodeControllers[i];
            if (nodeController == null || nodeController.sessionRef == null || nodeController.sessionRef.explored != 0 || nodeController.sessionRef.completeDate <= currentUnixTimestamp ||
                nodeController.speedScoutButton == null || !nodeController.speedScoutButton.activeInHierarchy)
            {
                continue;
            }

            return GetRect(nodeController.speedScoutButton);
        }

        return null;
    }

    /// <summary>
    /// Returns the continue button of the first node whose session is already explored (explored
    /// not 0) and whose continue button is visible.
    /// </summary>
    public RectTransform GetGuidanceContinueExploreTarget()
    {
        if (landExploreNodeControllers == null)
        {
            return null;
        }

        for (int i = 0; i < landExploreNodeControllers.Count; i++)
        {
            LandExploreNodeController nodeController = landExploreNodeControllers[i];
            if (nodeController == null || nodeController.sessionRef == null || nodeController.sessionRef.explored == 0 ||
                nodeController.continueButton == null || !nodeController.continueButton.activeInHierarchy)
            {
                continue;
            }

            return GetRect(nodeController.continueButton);
        }

        return null;
    }

    /// <summary>
    /// Prefers a continue target. It falls back to an explore button only when no explored session
    /// shows one.
    /// </summary>
    public RectTransform GetGuidanceContinueOrExploreTarget()
    {
        RectTransform continueTarget = GetGuidanceContinueExploreTarget();
        if (continueTarget != null)
        {
            return continueTarget;
        }

        return GetGuidanceExploreButtonTarget();
    }

    /// <summary>
    /// For each unexplored session node in order, it tries the normal explore button first and then
    /// the honor-plate button. A button counts only when its canvas group is active and
    /// interactable.
    /// </summary>
    public RectTransform GetGuidanceExploreButtonTarget()
    {
        if (landExploreNodeControllers == null)
        {
            return null;
        }

        for (int i = 0; i < landExploreNodeControllers.Count; i++)
        {
            LandExploreNodeController nodeController = landExploreNodeControllers[i];
            if (nodeController == null || nodeController.sessionRef == null || nodeController.sessionRef.explored != 0)
            {
                continue;
            }

            RectTransform normalExploreTarget = GetInteractableCanvasGroupTarget(nodeController.exploreButton, nodeController.exploreButtonCanvasGroup);
            if (normalExploreTarget != null)
            {
                return normalExploreTarget;
            }

            RectTransform honorExploreTarget = GetInteractableCanvasGroupTarget(nodeController.exploreHonorPlatesButton, nodeController.exploreHonorPlatesButtonCanvasGroup);
            if (honorExploreTarget != null)
            {
                return honorExploreTarget;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the map controller's harvest button when that controller and its canvas group exist
    /// and the group is active in the hierarchy.
    /// </summary>
    public RectTransform GetGuidanceHarvestButtonTarget()
    {
        if (landExploreMapController == null || landExploreMapController.harvestButtonCanvasGroup == null ||
            !landExploreMapController.harvestButtonCanvasGroup.gameObject.activeInHierarchy)
        {
            return null;
        }

        return landExploreMapController.harvestButtonCanvasGroup.GetComponent<RectTransform>();
    }

    private RectTransform GetRect(GameObject target)
    {
        return target != null ? target.GetComponent<RectTransform>() : null;
    }

    /// <summary>
    /// Returns the canvas group's rect, not the root's, and only when both objects are active and
    /// the group is interactable.
    /// </summary>
    private RectTransform GetInteractableCanvasGroupTarget(GameObject root, CanvasGroup canvasGroup)
    {
        if (root == null || canvasGroup == null || !root.activeInHierarchy || !canvasGroup.gameObject.activeInHierarchy || !canvasGroup.interactable)
        {
            return null;
        }

        return canvasGroup.GetComponent<RectTransform>();
    }

    /// <summary>
    /// Stores the index, shows that axie on the empty-slot node and closes the picker. It needs
    /// axieList to be filled and emptySessionNode to be non-null.
    /// </summary>
    public void SelectAxie(int axieIndex)
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        selectedAxieIndex = axieIndex;
        emptySessionNode.SetSessionAxie(axieList[selectedAxieIndex]);
        landExploreAxieSelectController.HideLandExploreAxieSelectPanel();

    }

    //Scouting
    public void InitiateScouting()
    {
        InitiateScouting(null);
    }

    /// <summary>
    /// Scouts with axieList[selectedAxieIndex] for the current wallet. If the mutation request
    /// cannot begin, it returns without sending anything.
    /// </summary>
    public void InitiateScouting(InlineBusyTarget busyTarget = null)
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        if (!lobbyController.TryBeginInlineRequest(ExploreMutationRequestKey, busyTarget))
        {
            return;
        }
        Axie axieForScout = axieList[selectedAxieIndex];
        InitiateScoutingRequest initiateScoutingRequest = new InitiateScoutingRequest();
        InitiateScoutingRequestData initiateScoutingRequestData = new InitiateScoutingRequestData(AxieSessionHelper.GetAccountWallet().id, axieForScout.id);
        initiateScoutingRequest.data = initiateScoutingRequestData;

        APIHelper.InitiateScouting(initiateScoutingRequest, CheckInitiateScoutingResponse);
    }

    /// <summary>
    /// On success it inserts or replaces the returned session, subtracts scoutEnergyRequired and
    /// adds one scout locally, refreshes the header and quests, rebuilds the nodes, and only then
    /// ends the mutation request.
    /// </summary>
    public void CheckInitiateScoutingResponse()
    {
        if (APIHelper.instance.initiateScoutingResponse != null && APIHelper.instance.initiateScoutingResponse.resultCode.Equals("0"))
        {
            UpsertSession(APIHelper.instance.initiateScoutingResponse.data);

            AxieSessionHelper.UpdateEnergyUsage(scoutEnergyRequired);
            AxieSessionHelper.UpdateScoutCount(1);
            lobbyController.RefreshUi(LobbyUiScope.Header | LobbyUiScope.Quests);
            RefreshLandExplore();
            lobbyController.EndInlineRequest(ExploreMutationRequestKey);
        }
        else
        {
            lobbyController.EndInlineRequest(ExploreMutationRequestKey);
            lobbyController.DisplayErrorPanel(APIHelper.instance.initiateScoutingResponse.resultMessage);
        }
    }

    /// <summary>
    /// Stores the node in exploringSessionNode so the response can remove that session by id.
    /// </summary>
    public void CancelSession(LandExploreNodeController landExploreNodeController, InlineBusyTarget busyTarget = null)
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        if (!lobbyController.TryBeginInlineRequest(ExploreMutationRequestKey, busyTarget))
        {
            return;
        }
        exploringSessionNode = landExploreNodeController;
        GenericScoutingRequest genericScoutingRequest = new GenericScoutingRequest();
        GenericScoutingRequestData genericScoutingRequestData = new GenericScoutingRequestData(AxieSessionHelper.GetAccountWallet().id, landExploreNodeController.sessionRef.id);
        genericScoutingRequest.data = genericScoutingRequestData;

        APIHelper.CancelSession(genericScoutingRequest, CheckCancelSessionResponse);
    }

    public void CheckCancelSessionResponse()
    {
        if (APIHelper.instance.cancelSessionResponse != null && APIHelper.instance.cancelSessionResponse.resultCode.Equals("0"))
        {
            // A missing node or session gives a null id, which RemoveSession ignores, and the
            // rebuild still runs.
            RemoveSession(exploringSessionNode != null && exploringSessionNode.sessionRef != null ? exploringSessionNode.sessionRef.id : null);
            RefreshLandExplore();
            UpdateExploreInfo();
            lobbyController.EndInlineRequest(ExploreMutationRequestKey);
        }
        else
        {
            lobbyController.EndInlineRequest(ExploreMutationRequestKey);
            lobbyController.DisplayErrorPanel(APIHelper.instance.cancelSessionResponse.resultMessage);
        }
    }

    /// <summary>
    /// Stores the node and busy target, then asks for confirmation. Confirming runs
    /// InitiateRescouting; declining runs CancelAction, which clears both.
    /// </summary>
    public void AttemptInitiateRescouting(LandExploreNodeController landExploreNodeController, InlineBusyTarget busyTarget = null)
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        exploringSessionNode = landExploreNodeController;
        pendingExploreBusyTarget = busyTarget;
        confirmationController.GetConfirmation("Are you sure?", InitiateRescouting, CancelAction);
    }

    public void CancelAction()
    {
        exploringSessionNode = null;
        pendingExploreBusyTarget = null;
    }

    public void AttemptInitiateSpeedScout(LandExploreNodeController landExploreNodeController, InlineBusyTarget busyTarget = null)
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        exploringSessionNode = landExploreNodeController;
        pendingExploreBusyTarget = busyTarget;
        confirmationController.GetConfirmation("Spend " + AxieFormulaHelper.GetSpeedScoutGemCost() + " Rainbow Gems to speed up?", InitiateSpeedScout, CancelAction);
    }

    /// <summary>
    /// The session id comes from exploringSessionNode, captured when the confirmation was
    /// requested.
    /// </summary>
    public void InitiateSpeedScout()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        if (!lobbyController.TryBeginInlineRequest(ExploreMutationRequestKey, pendingExploreBusyTarget))
        {
            pendingExploreBusyTarget = null;
            return;
        }
        GenericScoutingRequest genericScoutingRequest = new GenericScoutingRequest();
        GenericScoutingRequestData genericScoutingRequestData = new GenericScoutingRequestData(AxieSessionHelper.GetAccountWallet().id, exploringSessionNode.sessionRef.id);
        genericScoutingRequest.data = genericScoutingRequestData;

        APIHelper.InitiateSpeedScout(genericScoutingRequest, CheckInitiateSpeedScoutResponse);
    }

    /// <summary>
    /// Reads initiateScoutingResponse, the same response field used by scouting. On success it
    /// charges one speed-up's gem cost and adds one to the speed-up count.
    /// </summary>
    public void CheckInitiateSpeedScoutResponse()
    {
        if (APIHelper.instance.initiateScoutingResponse != null && APIHelper.instance.initiateScoutingResponse.resultCode.Equals("0"))
        {
            UpsertSession(APIHelper.instance.initiateScoutingResponse.data);
            AxieSessionHelper.UpdateGemSpent(AxieFormulaHelper.GetSpeedScoutGemCost());
            AxieSessionHelper.UpdateSpeedUpCount(1);
            lobbyController.RefreshUi(LobbyUiScope.Header | LobbyUiScope.Quests);
            RefreshLandExplore();
            lobbyController.EndInlineRequest(ExploreMutationRequestKey);
            pendingExploreBusyTarget = null;
        }
        else
        {
            lobbyController.EndInlineRequest(ExploreMutationRequestKey);
            pendingExploreBusyTarget = null;
            lobbyController.DisplayErrorPanel(APIHelper.instance.initiateScoutingResponse.resultMessage);
        }
    }

    /// <summary>
    /// The total is the unit cost times the ids collected by the last RefreshMassButtons. For
    /// example, three ids at a unit cost of 10 ask for 30 gems. The busy target is prepared from
    /// the mass speed-up button group.
    /// </summary>
    public void AttemptInitiateMassSpeedScout()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        int totalCost = AxieFormulaHelper.GetSpeedScoutGemCost() * massSpeedUpSessionIdList.Count;
        pendingExploreBusyTarget = LobbyBusyButtonUtility.Prepare(massSpeedScoutButtonGroup);
        confirmationController.GetConfirmation("Spend " + totalCost + " Rainbow Gems to speed up all?", InitiateMassSpeedScout);
    }

    /// <summary>
    /// Sends the whole massSpeedUpSessionIdList in one request under the shared mutation key.
    /// </summary>
    public void InitiateMassSpeedScout()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        if (!lobbyController.TryBeginInlineRequest(ExploreMutationRequestKey, pendingExploreBusyTarget))
        {
            pendingExploreBusyTarget = null;
            return;
        }
        GenericMassScoutingRequest genericMassScoutingRequest = new GenericMassScoutingRequest();
        GenericMassScoutingRequestData genericMassScoutingRequestData = new GenericMassScoutingRequestData(AxieSessionHelper.GetAccountWallet().id, massSpeedUpSessionIdList);
        genericMassScoutingRequest.data = genericMassScoutingRequestData;

        APIHelper.InitiateMassSpeedScout(genericMassScoutingRequest, CheckInitiateMassSpeedScoutResponse);
    }

    /// <summary>
    /// On success it charges gems and speed-up count for every id sent, for example 3 ids × 10 = 30
    /// gems. It then keeps a copy of those ids and allows one extra refresh. Mutation completion is
    /// deferred and sessions are fetched again, so the nodes show the server's results before the
    /// button is released.
    /// </summary>
    public void CheckInitiateMassSpeedScoutResponse()
    {
        if (APIHelper.instance.initiateMassScoutingResponse != null && APIHelper.instance.initiateMassScoutingResponse.resultCode.Equals("0"))
        {
            int speedUpScoutingSessionCount = massSpeedUpSessionIdList != null ? massSpeedUpSessionIdList.Count : 0;
            AxieSessionHelper.UpdateGemSpent(AxieFormulaHelper.GetSpeedScoutGemCost() * speedUpScoutingSessionCount);
            AxieSessionHelper.UpdateSpeedUpCount(speedUpScoutingSessionCount);
            lobbyController.RefreshUi(LobbyUiScope.Header | LobbyUiScope.Quests);
            pendingMassSpeedScoutResolutionSessionIds = massSpeedUpSessionIdList != null ? new List<string>(massSpeedUpSessionIdList) : new List<string>();
            pendingMassSpeedScoutRefreshRetries = 1;
            deferExploreMutationCompletionUntilRefresh = true;
            RefreshExploreSessions(false, landExplorePanel.activeSelf);
        }
        else
        {
            ClearPendingMassSpeedScoutFollowUp();
            deferExploreMutationCompletionUntilRefresh = false;
            lobbyController.EndInlineRequest(ExploreMutationRequestKey);
            pendingExploreBusyTarget = null;
            lobbyController.DisplayErrorPanel(APIHelper.instance.initiateMassScoutingResponse.resultMessage);
        }
    }

    /// <summary>
    /// Rescouts the session on exploringSessionNode after confirmation, using the stored busy
    /// target.
    /// </summary>
    public void InitiateRescouting()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        if (!lobbyController.TryBeginInlineRequest(ExploreMutationRequestKey, pendingExploreBusyTarget))
        {
            pendingExploreBusyTarget = null;
            return;
        }
        GenericScoutingRequest genericScoutingRequest = new GenericScoutingRequest();
        GenericScoutingRequestData genericScoutingRequestData = new GenericScoutingRequestData(AxieSessionHelper.GetAccountWallet().id, exploringSessionNode.sessionRef.id);
        genericScoutingRequest.data = genericScoutingRequestData;

        APIHelper.InitiateRescouting(genericScoutingRequest, CheckInitiateRescoutingResponse);
    }

    /// <summary>
    /// On success it handles the result like a new scout: upsert, subtract scoutEnergyRequired, add
    /// one scout, rebuild, then end the request.
    /// </summary>
    public void CheckInitiateRescoutingResponse()
    {
        if (APIHelper.instance.initiateScoutingResponse != null && APIHelper.instance.initiateScoutingResponse.resultCode.Equals("0"))
        {
            UpsertSession(APIHelper.instance.initiateScoutingResponse.data);
            AxieSessionHelper.UpdateEnergyUsage(scoutEnergyRequired);
            AxieSessionHelper.UpdateScoutCount(1);
            lobbyController.RefreshUi(LobbyUiScope.Header | LobbyUiScope.Quests);
            RefreshLandExplore();
            lobbyController.EndInlineRequest(ExploreMutationRequestKey);
            pendingExploreBusyTarget = null;
        }
        else
        {
            lobbyController.EndInlineRequest(ExploreMutationRequestKey);
            pendingExploreBusyTarget = null;
            lobbyController.DisplayErrorPanel(APIHelper.instance.initiateScoutingResponse.resultMessage);
        }
    }

    /// <summary>
    /// Prepares the busy target from the mass rescout button group, then confirms; confirming runs
    /// InitiateMassRescouting.
    /// </summary>
    public void AttemptInitiateMassRescouting()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        pendingExploreBusyTarget = LobbyBusyButtonUtility.Prepare(massRescoutButtonGroup);
        confirmationController.GetConfirmation("Are you sure?", InitiateMassRescouting);
    }

    public void InitiateMassRescouting()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        if (!lobbyController.TryBeginInlineRequest(ExploreMutationRequestKey, pendingExploreBusyTarget))
        {
            pendingExploreBusyTarget = null;
            return;
        }
        GenericMassScoutingRequest genericMassScoutingRequest = new GenericMassScoutingRequest();
        GenericMassScoutingRequestData genericMassScoutingRequestData = new GenericMassScoutingRequestData(AxieSessionHelper.GetAccountWallet().id, massRescoutSessionIdList);
        genericMassScoutingRequest.data = genericMassScoutingRequestData;

        APIHelper.InitiateMassRescouting(genericMassScoutingRequest, CheckInitiateMassRescoutingResponse);
    }

    /// <summary>
    /// On success, energy and scout count grow by the number of sessions sent: four sessions use 4
    /// energy and add 4 scouts. Completion is deferred to the refresh that follows, with no retry.
    /// </summary>
    public void CheckInitiateMassRescoutingResponse()
    {
        if (APIHelper.instance.initiateMassScoutingResponse != null && APIHelper.instance.initiateMassScoutingResponse.resultCode.Equals("0"))
        {
            int rescoutSessionCount = massRescoutSessionIdList != null ? massRescoutSessionIdList.Count : 0;
            AxieSessionHelper.UpdateEnergyUsage(rescoutSessionCount);
            AxieSessionHelper.UpdateScoutCount(rescoutSessionCount);
            lobbyController.RefreshUi(LobbyUiScope.Header | LobbyUiScope.Quests);
            deferExploreMutationCompletionUntilRefresh = true;
            RefreshExploreSessions(false, landExplorePanel.activeSelf);
        }
        else
        {
            deferExploreMutationCompletionUntilRefresh = false;
            lobbyController.EndInlineRequest(ExploreMutationRequestKey);
            pendingExploreBusyTarget = null;
            lobbyController.DisplayErrorPanel(APIHelper.instance.initiateMassScoutingResponse.resultMessage);
        }
    }

    //Explore
    public void InitiateExplore(LandExploreNodeController landExploreNodeController, bool useHonorPlates, InlineBusyTarget busyTarget = null)
    {
        this.useHonorPlates = useHonorPlates;
        MasterAudio.PlaySoundAndForget("ButtonClick");
        if (!lobbyController.TryBeginInlineRequest(ExploreMutationRequestKey, busyTarget))
        {
            return;
        }

        exploringSessionNode = landExploreNodeController;
        InitiateExploreRequest initiateExploreRequest = new InitiateExploreRequest();
        InitiateExploreRequestData initiateExploreRequestData = new InitiateExploreRequestData(AxieSessionHelper.GetAccountWallet().id, landExploreNodeController.sessionRef.id, useHonorPlates ? 1 : 0);
        initiateExploreRequest.data = initiateExploreRequestData;

        APIHelper.InitiateExplore(initiateExploreRequest, CheckInitiateExploreResponse);
    }

    /// <summary>
    /// On success it adds one explore, upserts the returned session and rebinds the node to it. It
    /// then opens the map for that node and deducts the axie's finalExploreEnergyRequired from
    /// honor plates or energy. For example, a cost of 5 with plates lowers the AuthBadge quantity
    /// by 5 and records 5 plates used. exploringSessionNode.selectedAxieRef must be set.
    /// </summary>
    public void CheckInitiateExploreResponse()
    {
        if (APIHelper.instance.initiateExploreResponse != null && APIHelper.instance.initiateExploreResponse.resultCode.Equals("0"))
        {
            AxieSessionHelper.UpdateExploreCount(1);
            ScoutSessionObj scoutSession = APIHelper.instance.initiateExploreResponse.data.scoutSession;
            UpsertSession(scoutSession);

            exploringSessionNode.SetSession(this, scoutSession);
            landExploreMapController.InitializeLandExploreMap(exploringSessionNode);

            landExploreMapController.DisplayLandExploreMapPanel();

            if (useHonorPlates)
            {
                AccountItemObj accountItemObj = AxieSessionHelper.GetAccountItemByType(ItemBaseType.AuthBadge);
                if (accountItemObj != null)
                {
                    accountItemObj.quantity -= exploringSessionNode.selectedAxieRef.finalExploreEnergyRequired;
                }
                AxieSessionHelper.UpdateHonorPlateUsage(exploringSessionNode.selectedAxieRef.finalExploreEnergyRequired);
            }
            else
            {
                AxieSessionHelper.UpdateEnergyUsage(exploringSessionNode.selectedAxieRef.finalExploreEnergyRequired);
            }
            lobbyController.RefreshUi(LobbyUiScope.Header | LobbyUiScope.Quests);
            UpdateExploreInfo();
            lobbyController.EndInlineRequest(ExploreMutationRequestKey);
        }
        else
        {
            lobbyController.EndInlineRequest(ExploreMutationRequestKey);
            lobbyController.DisplayErrorPanel(APIHelper.instance.initiateExploreResponse.resultMessage);
        }
    }

    //After harvest
    public void RemoveHarvestedSession(ScoutSessionObj sessionRef)
    {
        ScoutSessionObj sessionToRemoved = null;
        foreach (ScoutSessionObj scoutSession in sessionList)
        {
            if (scoutSession.id.Equals(sessionRef.id))
            {
                sessionToRemoved = scoutSession;
                break;
            }
        }

        if (sessionToRemoved != null)
        {
            GetAxieList();
            for(int i = 0; i < axieList.Count; i++)
            {
                if(axieList[i].id.Equals(sessionToRemoved.scoutAxieId))
                {
                    recentlyHarvestedAxieIndex = i;
                    break;
                }
            }

            sessionList.Remove(sessionToRemoved);
        }

        RefreshLandExplore();
    }

    //Immediate Scout
    public void AskImmediateScout()
    {
        if (AxieSessionHelper.GetAvailableEnergy() > 0)
        {
            confirmationController.GetConfirmation("Scout with same Axie?", InitiateScouting, CancelActionImmediateScout);
        }
    }

    public void CancelActionImmediateScout()
    {
        recentlyHarvestedAxieIndex = -1;
    }

    //Continue Explore
    public void ContinueExplore(LandExploreNodeController landExploreNodeController)
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        exploringSessionNode = landExploreNodeController;
        landExploreMapController.InitializeLandExploreMap(exploringSessionNode);
        landExploreMapController.DisplayLandExploreMapPanel();
    }

    /// <summary>
    /// Replaces the cached entry with the same id, or appends the session if none matches. A null
    /// session is ignored, and a null cache is created first.
    /// </summary>
    private void UpsertSession(ScoutSessionObj scoutSession)
    {
        if (scoutSession == null)
        {
            return;
        }

        if (sessionList == null)
        {
            sessionList = new List<ScoutSessionObj>();
        }

        for (int i = 0; i < sessionList.Count; i++)
        {
            if (sessionList[i] != null && sessionList[i].id.Equals(scoutSession.id))
            {
                sessionList[i] = scoutSession;
                return;
            }
        }

        sessionList.Add(scoutSession);
    }

    /// <summary>
    /// Removes every cached session with this id. It does nothing for a null or empty id, or when
    /// there is no cache.
    /// </summary>
    private void RemoveSession(string scoutSessionId)
    {
        if (string.IsNullOrEmpty(scoutSessionId) || sessionList == null)
        {
            return;
        }

        sessionList.RemoveAll(session => session != null && session.id.Equals(scoutSessionId));
    }

    /// <summary>
    /// True when retries remain and at least one session from the last mass speed-up is past its
    /// completeDate but still unexplored and has no landKeys. For example, a pending id whose
    /// session has completeDate ≤ now, explored 0 and empty landKeys returns true. An empty cache
    /// or an empty id list returns false.
    /// </summary>
    private bool ShouldRunMassSpeedScoutFollowUpRefresh()
    {
        if (pendingMassSpeedScoutRefreshRetries <= 0 || pendingMassSpeedScoutResolutionSessionIds == null || pendingMassSpeedScoutResolutionSessionIds.Count <= 0 || sessionList == null || sessionList.Count <= 0)
        {
            return false;
        }

        long currentUnixTimestamp = DateUtil.GetCurrentUnixTimestamp();
        for (int i = 0; i < sessionList.Count; i++)
        {
            ScoutSessionObj scoutSession = sessionList[i];
            if (scoutSession == null || !pendingMassSpeedScoutResolutionSessionIds.Contains(scoutSession.id))
            {
                continue;
            }

            if (scoutSession.explored == 0 && scoutSession.completeDate <= currentUnixTimestamp && string.IsNullOrEmpty(scoutSession.landKeys))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Clears the ids and retry count, so later refreshes do not fetch again.
    /// </summary>
    private void ClearPendingMassSpeedScoutFollowUp()
    {
        pendingMassSpeedScoutResolutionSessionIds = null;
        pendingMassSpeedScoutRefreshRetries = 0;
    }

    /// <summary>
    /// Makes sure the panel has its show/hide transition and the busy target used while sessions
    /// load.
    /// </summary>
    private void EnsurePanelUi()
    {
        LobbyUiTransitionUtility.EnsureTransition(landExplorePanel);
        EnsurePanelBusyTarget();
    }

    private AccessoriesIndexPopupController ResolveAccessoriesIndexPopupController()
    {
        return ResolveScenePopupController<AccessoriesIndexPopupController>(ref accessoriesIndexPopupController, "AccessoriesIndexPopup");
    }

    private LandScoutIndexPopupController ResolveLandScoutIndexPopupController()
    {
        return ResolveScenePopupController<LandScoutIndexPopupController>(ref landScoutIndexPopupController, "LandScoutIndexPopup");
    }

    private LandDropIndexPopupController ResolveLandDropIndexPopupController()
    {
        return ResolveScenePopupController<LandDropIndexPopupController>(ref landDropIndexPopupController, "LandDropIndexPopup");
    }

    /// <summary>
    /// Returns the cached controller if it has one. Otherwise it takes the first T found on an
    /// object in a valid scene, which skips prefab assets that FindObjectsOfTypeAll also returns.
    /// If none is found, it looks up a scene object by name and gets T from it, adding T when it is
    /// missing. The result is written back through ref, so the search runs only until a controller
    /// is found.
    /// </summary>
    private T ResolveScenePopupController<T>(ref T cachedController, string popupRootName) where T : Component
    {
        if (cachedController != null)
        {
            return cachedController;
        }

        T[] controllers = Resources.FindObjectsOfTypeAll<T>();
        for (int i = 0; i < controllers.Length; i++)
        {
            T controller = controllers[i];
            if (controller != null && controller.gameObject.scene.IsValid())
            {
                cachedController = controller;
                return cachedController;
            }
        }

        Transform popupRoot = FindSceneTransform(popupRootName);
        if (popupRoot == null)
        {
            return null;
        }

        cachedController = popupRoot.GetComponent<T>();
        if (cachedController == null)
        {
            cachedController = popupRoot.gameObject.AddComponent<T>();
        }

        return cachedController;
    }

    private Transform FindSceneTransform(string transformName)
    {
        // FindObjectsOfTypeAll also returns inactive objects, so a hidden popup root is still
        // found by name. Only objects in a valid scene are matched.
        Transform[] transforms = Resources.FindObjectsOfTypeAll<Transform>();
        for (int i = 0; i < transforms.Length; i++)
        {
            Transform candidate = transforms[i];
            if (candidate != null && candidate.name == transformName && candidate.gameObject.scene.IsValid())
            {
                return candidate;
            }
        }

        return null;
    }

    /// <summary>
    /// Creates the panel's loading busy target once and reuses it after that. It returns null when
    /// there is no panel.
    /// </summary>
    InlineBusyTarget EnsurePanelBusyTarget()
    {
        if (panelBusyTarget == null && landExplorePanel != null)
        {
            panelBusyTarget = LobbyBusyButtonUtility.PreparePanel(landExplorePanel, "Loading explore...");
        }

        return panelBusyTarget;
    }
}
