/*
 * Runs the lobby panel that lists the player's owned dojo sessions, and sends the server calls
 * that collect earnings from one session or from all of them, or abandon one. Opening the manager
 * renders the cached session list at once and then asks the server for a fresh list. The response
 * callback reads the result from the APIHelper singleton, writes it back to the session cache and
 * renders again. Each action passes a request key to the lobby controller's begin call, returns
 * without sending when that call returns false, and releases the key with EndInlineRequest in both
 * the success and failure branches. Fields such as targetGymOwnerSession,
 * pendingCollectNodeController and pendingCollectAllTimestamp carry state from the start of a
 * request to its argument-less callback. After a success the list is rebuilt if the panel is
 * active, and otherwise the Dojo UI scope is marked dirty.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using DarkTonic.MasterAudio;
using I2.Loc;
using UnityEngine.UI;
using TMPro;

public class DojoManageController : MonoBehaviour
{
    /// <summary>
    /// Keys for the lobby controller's inline-request calls; each action's begin call and its
    /// EndInlineRequest must use the same key.
    /// </summary>
    private const string DojoCollectRequestKey = "dojo.collect-single";
    private const string DojoCollectAllRequestKey = "dojo.collect-all";
    private const string DojoRefreshRequestKey = "dojo.refresh";
    private const string DojoAbandonRequestKey = "dojo.abandon";

    public GameObject dojoManagePanel;
    [SerializeField] private TextMeshProUGUI collectAllButtonText;
    public ObtainedController obtainedController;
    public AxieTransitionController transitionController;
    public AxieLobbyController lobbyController;
    public ConfirmationController confirmationController;

    /// <summary>
    /// Filled in parallel with dojoSessionList by index; the slot stays null wherever the session
    /// at that index is null.
    /// </summary>
    public DojoManageNodeController[] dojoManageNodeControllers;
    /// <summary>
    /// Replaced by a copy of the cache in InitializeDojoManage and by the server list on refresh,
    /// and filtered in place after an abandon succeeds.
    /// </summary>
    public List<GymOwnerSessionObj> dojoSessionList;

    public GameObject dojoSessionListContentRoot;
    public ScrollRect scrollRect;
    public GameObject dojoManageNodePrefab;

    /// <summary>
    /// Set in AttemptAbandonGym, read by AbandonGym and its callback, and cleared in both branches
    /// of that callback.
    /// </summary>
    public GymOwnerSessionObj targetGymOwnerSession;

    public CanvasGroup collectAllGroup;
    public InlineBusyTarget panelBusyTarget;
    private string defaultCollectAllText;

    /// <summary>
    /// Node whose collect button was set busy; both branches of the collect callback reset it and
    /// clear this field.
    /// </summary>
    public DojoManageNodeController pendingCollectNodeController;
    /// <summary>
    /// Recorded when collect-all is sent and later passed to ApplyCollectAllDojoEarning.
    /// </summary>
    public long pendingCollectAllTimestamp;
    /// <summary>
    /// Both refresh flags are set by RefreshDojoSessions and read in the refresh callback, which
    /// takes no arguments.
    /// </summary>
    private bool openPanelOnDojoRefresh;
    private bool showErrorOnDojoRefresh = true;
    /// <summary>
    /// Stored because AbandonGym runs as a confirmation callback with no arguments.
    /// </summary>
    private InlineBusyTarget pendingAbandonBusyTarget;

    public void DisplayDojoManagePanel()
    {
        // Prepares the transition and the loading overlay target before showing, so a later
        // refresh has a busy target to use.
        EnsurePanelUi();

        MasterAudio.PlaySoundAndForget(SoundName.ButtonClick.ToString());
        LobbyUiTransitionUtility.Show(dojoManagePanel);
    }

    public void CloseDojoManagePanel()
    {
        MasterAudio.PlaySoundAndForget(SoundName.ButtonClick.ToString());
        HideDojoManagePanel();
    }

    public void HideDojoManagePanel()
    {
        LobbyUiTransitionUtility.Hide(dojoManagePanel);
    }

    public void LoadDojoManageMode()
    {
        MasterAudio.PlaySoundAndForget(SoundName.ButtonClick.ToString());
        InitializeDojoManage();
    }

    /// <summary>
    /// Renders the cached sessions first, with openPanel true, so the panel shows without waiting;
    /// it then refetches and asks the callback to render again and open. Passing false keeps a
    /// failed refresh silent, as the collect paths do.
    /// </summary>
    public void InitializeDojoManage(bool showErrorOnRefresh = true)
    {
        EnsurePanelUi();

        List<GymOwnerSessionObj> cachedSessions = AxieSessionHelper.GetGymOwnerSessionList();
        // A new list is built so that later in-place edits of dojoSessionList do not change the
        // cache's list object.
        dojoSessionList = cachedSessions != null ? new List<GymOwnerSessionObj>(cachedSessions) : new List<GymOwnerSessionObj>();
        RenderDojoSessionList(true);
        RefreshDojoSessions(showErrorOnRefresh, true);
    }

    public void CheckGetGymOwnerSessionsResponseAndInitializeDojoSessionList()
    {
        // The key is released before the result is checked, so it ends on both outcomes.
        lobbyController.EndInlineRequest(DojoRefreshRequestKey);

        // Success means resultCode "0"; on any other result the message is shown only if the
        // caller of RefreshDojoSessions asked for errors.
        if (APIHelper.instance.getGymOwnerSessionsResponse != null
            && APIHelper.instance.getGymOwnerSessionsResponse.resultCode.Equals("0"))
        {
            dojoSessionList = APIHelper.instance.getGymOwnerSessionsResponse.GetGymOwnerSessionList();
            // Writing the server list back to the cache means the next InitializeDojoManage starts
            // from it.
            AxieSessionHelper.SetGymOwnerSessionList(dojoSessionList);
            RenderDojoSessionList(openPanelOnDojoRefresh);
        }
        else if (showErrorOnDojoRefresh)
        {
            lobbyController.DisplayErrorPanel(APIHelper.instance.getGymOwnerSessionsResponse.resultMessage);
        }
    }

    public void RefreshContentFitters()
    {
        RectTransform rootTransform = (RectTransform) dojoSessionListContentRoot.transform;
        RefreshContentFitter(rootTransform);
    }

    /// <summary>
    /// Depth-first: children are rebuilt before their parent, so a parent's fitter measures
    /// children that already have their new size. Inactive objects and any object named "PlayerTag"
    /// are skipped together with their whole subtree.
    /// </summary>
    private void RefreshContentFitter(RectTransform transform)
    {
        if (transform == null || !transform.gameObject.activeSelf || transform.gameObject.name.Equals("PlayerTag"))
            return;

        foreach (RectTransform child in transform)
        {
            RefreshContentFitter(child);
        }

        if (transform.GetComponent<ContentSizeFitter>() != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(transform);
        }
    }

    /// <summary>
    /// Destroys the node objects but leaves the array as it is; RenderDojoSessionList replaces the
    /// array straight after. DestroyImmediate removes the objects in the same frame, so the content
    /// root holds only the new nodes when layout is rebuilt.
    /// </summary>
    public void RemoveAllNodes()
    {
        if (dojoManageNodeControllers != null)
        {
            foreach (DojoManageNodeController controller in dojoManageNodeControllers)
            {
                if (controller != null)
                {
                    GameObject.DestroyImmediate(controller.gameObject);
                }
            }
        }
    }

    public void InitializeDojoSessionList()
    {
        // Renders without opening the panel, unless the panel is already active.
        RenderDojoSessionList(dojoManagePanel != null && dojoManagePanel.activeSelf);
    }

    private void RenderDojoSessionList(bool openPanel)
    {
        RemoveAllNodes();

        if (dojoSessionList == null)
        {
            dojoSessionList = new List<GymOwnerSessionObj>();
        }

        // Sized to the full list so that array index i matches dojoSessionList index i, which is
        // also passed to each node.
        dojoManageNodeControllers = new DojoManageNodeController[dojoSessionList.Count];
        for (int i = 0; i < dojoSessionList.Count; i++)
        {
            GymOwnerSessionObj gymOwnerSessionObj = dojoSessionList[i];
            if (gymOwnerSessionObj != null)
            {
                GameObject dojoManageNodeGameObject = GameObject.Instantiate(dojoManageNodePrefab, dojoSessionListContentRoot.transform.position, dojoSessionListContentRoot.transform.rotation, dojoSessionListContentRoot.transform);
                DojoManageNodeController controller = dojoManageNodeGameObject.GetComponent<DojoManageNodeController>();
                controller.SetGymOwnerSession(this, gymOwnerSessionObj, i);
                dojoManageNodeControllers[i] = controller;
                dojoManageNodeGameObject.SetActive(false);
                controller.DisplayNode();
            }
        }

        // Whether collect-all is enabled depends on the list that was just rendered.
        RefreshCollectAllState();

        if (openPanel && dojoManagePanel != null)
        {
            LobbyUiTransitionUtility.Show(dojoManagePanel);
        }

        // Layout is forced only when the panel is active, because RefreshContentFitter skips
        // inactive objects.
        if (dojoManagePanel != null && dojoManagePanel.activeSelf)
        {
            RefreshContentFitters();
        }
    }

    /// <summary>
    /// A null session does nothing; otherwise the session and busy target are stored and the
    /// request waits for the confirmation to call AbandonGym.
    /// </summary>
    public void AttemptAbandonGym(GymOwnerSessionObj gymOwnerSessionObj, InlineBusyTarget busyTarget = null)
    {
        if (gymOwnerSessionObj != null)
        {
            targetGymOwnerSession = gymOwnerSessionObj;
            pendingAbandonBusyTarget = busyTarget;
            confirmationController.GetConfirmation("Are you sure?", AbandonGym);
        }
    }

    public void AbandonGym()
    {
        if (targetGymOwnerSession != null)
        {
            // On refusal only the busy target is dropped; targetGymOwnerSession stays set until
            // the next attempt or callback replaces it.
            if (!lobbyController.TryBeginInlineRequest(DojoAbandonRequestKey, pendingAbandonBusyTarget))
            {
                pendingAbandonBusyTarget = null;
                return;
            }

            APIHelper.AbandonGym(AxieSessionHelper.GetAccountWallet().id, targetGymOwnerSession.id, CheckAbandonGymAndRefresh);
        }
    }

    public void CheckAbandonGymAndRefresh()
    {
        if (APIHelper.instance.abandonGymResponse != null && APIHelper.instance.abandonGymResponse.resultCode.Equals("0"))
        {
            if (targetGymOwnerSession != null)
            {
                // Removes the session by id from both the cache and the local list, so the next
                // render drops its node without waiting for the server.
                AxieSessionHelper.RemoveGymOwnerSession(targetGymOwnerSession.id);
                if (dojoSessionList != null)
                {
                    dojoSessionList.RemoveAll(session => session != null && session.id.Equals(targetGymOwnerSession.id));
                }
            }

            lobbyController.EndInlineRequest(DojoAbandonRequestKey);
            lobbyController.dojoModeSelectController.PopulateDojoInfo();
            if (dojoManagePanel != null && dojoManagePanel.activeSelf)
            {
                // Renders the trimmed list at once, then refreshes without error popups and
                // without reopening the panel.
                RenderDojoSessionList(true);
                RefreshDojoSessions(false, false);
            }
            else
            {
                lobbyController.MarkDirty(LobbyUiScope.Dojo);
            }

            targetGymOwnerSession = null;
            pendingAbandonBusyTarget = null;
        }
        else
        {
            lobbyController.EndInlineRequest(DojoAbandonRequestKey);

            targetGymOwnerSession = null;
            pendingAbandonBusyTarget = null;
            lobbyController.DisplayErrorPanel(APIHelper.instance.abandonGymResponse.resultMessage);
        }
    }

    /// <summary>
    /// Only one single collect can run at a time, because every node shares DojoCollectRequestKey.
    /// </summary>
    public void CollectGymEarning(GymOwnerSessionObj gymOwnerSessionObj)
    {
        if (gymOwnerSessionObj != null)
        {
            if (!lobbyController.TryBeginInlineRequest(DojoCollectRequestKey))
            {
                return;
            }

            // Looked up by session id, so a null result just skips the busy state on the button.
            pendingCollectNodeController = FindNodeController(gymOwnerSessionObj.id);
            if (pendingCollectNodeController != null)
            {
                pendingCollectNodeController.SetCollectBusy(true);
            }

            APIHelper.CollectGymEarning(AxieSessionHelper.GetAccountWallet().id, gymOwnerSessionObj.id, CheckCollectGymEarningAndRefresh);
        }
    }

    public void CheckCollectGymEarningAndRefresh()
    {
        if (APIHelper.instance.collectGymEarningResponse != null && APIHelper.instance.collectGymEarningResponse.resultCode.Equals("0"))
        {
            CollectGymEarningResponseData data = APIHelper.instance.collectGymEarningResponse.data;
            int shard = data.shardEarned;
            int dojoPoint = data.dojoPointEarned;
            int honorCore = data.honorCoreEarned;
            // Applies the earned amounts locally and passes the updated session from the response
            // to the cache helper.
            LobbyMutationHelper.ApplyDojoEarning(shard, dojoPoint, honorCore, null, data.gymOwnerSession);
            lobbyController.RefreshUi(LobbyUiScope.Header | LobbyUiScope.Quests | LobbyUiScope.Season, false);
            lobbyController.dojoModeSelectController.PopulateDojoInfo();
            lobbyController.EndInlineRequest(DojoCollectRequestKey);

            if (pendingCollectNodeController != null)
            {
                pendingCollectNodeController.SetCollectBusy(false);
                pendingCollectNodeController = null;
            }

            if (dojoManagePanel != null && dojoManagePanel.activeSelf)
            {
                // Re-renders from the cache and refetches, with errors on refresh suppressed.
                InitializeDojoManage(false);
            }
            else
            {
                lobbyController.MarkDirty(LobbyUiScope.Dojo);
            }

            // The list is cleared and only nonzero amounts are added; for example shard 5,
            // dojoPoint 0 and honorCore 2 give two entries.
            obtainedController.ResetObtainedList();
            if (shard > 0)
                obtainedController.SetShardObtained(shard);

            if (dojoPoint > 0)
                obtainedController.SetDojoPointObtained(dojoPoint);

            if (honorCore > 0)
                obtainedController.SetHonorCoreObtained(honorCore);

            obtainedController.SetTitle("Dojo Earning Collected");
            obtainedController.DisplayObtainedPanel();
        }
        else
        {
            lobbyController.EndInlineRequest(DojoCollectRequestKey);

            if (pendingCollectNodeController != null)
            {
                pendingCollectNodeController.SetCollectBusy(false);
                pendingCollectNodeController = null;
            }

            lobbyController.DisplayErrorPanel(APIHelper.instance.collectGymEarningResponse.resultMessage);
        }
    }

    public void CollectAllGymEarning()
    {
        EnsureCollectAllButtonUi();

        // Switches the button to a "..." busy label; when the begin call refuses, for example
        // while collect-all is running, nothing is sent.
        InlineBusyTarget collectAllBusyTarget = LobbyBusyButtonUtility.Prepare(collectAllGroup, "...", collectAllButtonText);
        if (!lobbyController.TryBeginInlineRequest(DojoCollectAllRequestKey, collectAllBusyTarget))
        {
            return;
        }

        // The timestamp is saved to the session helper before the request is sent, so it is set
        // even if the request then fails.
        long timestamp = DateUtil.GetCurrentUnixTimestamp();
        pendingCollectAllTimestamp = timestamp;
        AxieSessionHelper.SetLastCollectTimestamp(timestamp);

        SetCollectAllBusy(true);
        APIHelper.CollectAllGymEarning(AxieSessionHelper.GetAccountWallet().id, CheckCollectAllGymEarningAndDisplayObtained);
    }

    public void CheckCollectAllGymEarningAndDisplayObtained()
    {
        if (APIHelper.instance.collectAllGymEarningResponse != null && APIHelper.instance.collectAllGymEarningResponse.resultCode.Equals("0"))
        {
            CollectGymEarningResponseData data = APIHelper.instance.collectAllGymEarningResponse.data;

            obtainedController.ResetObtainedList();

            int shard = data.shardEarned;
            int dojoPoint = data.dojoPointEarned;
            int honorCore = data.honorCoreEarned;

            LobbyMutationHelper.ApplyDojoEarning(shard, dojoPoint, honorCore);
            // Uses the timestamp taken when the request started, not the time the response
            // arrived.
            LobbyMutationHelper.ApplyCollectAllDojoEarning(pendingCollectAllTimestamp);
            lobbyController.RefreshUi(LobbyUiScope.Header | LobbyUiScope.Quests | LobbyUiScope.Season, false);
            lobbyController.dojoModeSelectController.PopulateDojoInfo();
            if (dojoManagePanel != null && dojoManagePanel.activeSelf)
            {
                InitializeDojoManage(false);
            }
            else
            {
                lobbyController.MarkDirty(LobbyUiScope.Dojo);
                // Unlike the single collect path, a hidden panel also triggers a silent refresh
                // that updates the cache while the panel stays closed.
                RefreshDojoSessions(false, false);
            }

            if (shard > 0)
            {
                obtainedController.SetShardObtained(shard);
            }

            if (dojoPoint > 0)
            {
                obtainedController.SetDojoPointObtained(dojoPoint);
            }

            if (honorCore > 0)
            {
                obtainedController.SetHonorCoreObtained(honorCore);
            }

            obtainedController.SetTitle("Dojo Earning Collected");
            obtainedController.DisplayObtainedPanel();

            // The key is released only after the obtained panel is set up.
            lobbyController.EndInlineRequest(DojoCollectAllRequestKey);
            SetCollectAllBusy(false);
        }
        else
        {
            lobbyController.EndInlineRequest(DojoCollectAllRequestKey);

            SetCollectAllBusy(false);

            lobbyController.DisplayErrorPanel(APIHelper.instance.collectAllGymEarningResponse.resultMessage);
        }
    }

    /// <summary>
    /// Collect-all is enabled only when a session has a pending earning, dojo point or honor core
    /// above zero and IsAllowedToCollect also agrees. For example, if every session has all three
    /// at zero, the group gets alpha 0.8 and stops taking input.
    /// </summary>
    private void RefreshCollectAllState()
    {
        EnsureCollectAllButtonUi();

        bool hasPendingReward = false;
        if (dojoSessionList != null)
        {
            foreach (GymOwnerSessionObj session in dojoSessionList)
            {
                if (session != null && (session.pendingEarning > 0 || session.pendingDojoPoint > 0 || session.pendingHonorCore > 0))
                {
                    hasPendingReward = true;
                    break;
                }
            }
        }

        bool canCollectAll = hasPendingReward && AxieSessionHelper.IsAllowedToCollect();
        if (collectAllGroup != null)
        {
            collectAllGroup.alpha = canCollectAll ? 1f : 0.8f;
            collectAllGroup.interactable = canCollectAll;
            collectAllGroup.blocksRaycasts = canCollectAll;
        }

        // Each child Selectable, inactive ones included, is set to the same state as the group.
        Selectable[] selectables = collectAllGroup != null ? collectAllGroup.GetComponentsInChildren<Selectable>(true) : null;
        if (selectables != null)
        {
            foreach (Selectable selectable in selectables)
            {
                if (selectable != null)
                {
                    selectable.interactable = canCollectAll;
                }
            }
        }

        if (collectAllButtonText != null)
        {
            // The first label seen is kept as the default; the text is then restored from it,
            // replacing the "..." busy label, and falls back to "Collect All" when no default was
            // captured.
            if (string.IsNullOrEmpty(defaultCollectAllText))
            {
                defaultCollectAllText = collectAllButtonText.text;
            }

            collectAllButtonText.text = string.IsNullOrEmpty(defaultCollectAllText) ? "Collect All" : defaultCollectAllText;
        }
    }

    /// <summary>
    /// Only the non-busy case does any work: it restores the button through RefreshCollectAllState.
    /// The busy look is applied earlier by Prepare.
    /// </summary>
    private void SetCollectAllBusy(bool busy)
    {
        EnsureCollectAllButtonUi();

        if (!busy)
        {
            RefreshCollectAllState();
        }
    }

    /// <summary>
    /// Finds the label when it was not assigned: it searches under the group's first Selectable, or
    /// else under the group itself, and records the label's current text as the default.
    /// </summary>
    private void EnsureCollectAllButtonUi()
    {
        if (collectAllButtonText != null)
        {
            return;
        }

        Selectable collectAllSelectable = collectAllGroup != null ? collectAllGroup.GetComponentInChildren<Selectable>(true) : null;
        Transform searchRoot = collectAllSelectable != null ? collectAllSelectable.transform : collectAllGroup != null ? collectAllGroup.transform : null;
        if (searchRoot != null)
        {
            collectAllButtonText = searchRoot.GetComponentInChildren<TextMeshProUGUI>(true);
            if (collectAllButtonText != null)
            {
                defaultCollectAllText = collectAllButtonText.text;
            }
        }
    }

    /// <summary>
    /// The flags are stored before the begin call, so when the refresh cannot start they stay set
    /// but no request is sent.
    /// </summary>
    private void RefreshDojoSessions(bool showErrorOnFailure, bool openPanelAfterRefresh)
    {
        showErrorOnDojoRefresh = showErrorOnFailure;
        openPanelOnDojoRefresh = openPanelAfterRefresh;
        if (!lobbyController.BeginPanelRefreshRequest(DojoRefreshRequestKey, EnsurePanelBusyTarget()))
        {
            return;
        }

        APIHelper.GetGymOwnerSessionsService(AxieSessionHelper.GetAccountWallet().id, CheckGetGymOwnerSessionsResponseAndInitializeDojoSessionList);
    }

    /// <summary>
    /// Linear search by id; returns null for an empty id, when there are no nodes, or when nothing
    /// matches.
    /// </summary>
    private DojoManageNodeController FindNodeController(string gymOwnerSessionId)
    {
        if (string.IsNullOrEmpty(gymOwnerSessionId) || dojoManageNodeControllers == null)
        {
            return null;
        }

        foreach (DojoManageNodeController controller in dojoManageNodeControllers)
        {
            if (controller != null && controller.gymOwnerSessionRef != null && controller.gymOwnerSessionRef.id.Equals(gymOwnerSessionId))
            {
                return controller;
            }
        }

        return null;
    }

    private void EnsurePanelUi()
    {
        LobbyUiTransitionUtility.EnsureTransition(dojoManagePanel);
        EnsurePanelBusyTarget();
    }

    /// <summary>
    /// Created once and then reused; it stays null while dojoManagePanel is unassigned.
    /// </summary>
    private InlineBusyTarget EnsurePanelBusyTarget()
    {
        if (panelBusyTarget == null && dojoManagePanel != null)
        {
            panelBusyTarget = LobbyBusyButtonUtility.PreparePanel(dojoManagePanel, "Loading dojo...");
        }

        return panelBusyTarget;
    }
}
