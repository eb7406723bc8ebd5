/*
 * Runs a dojo-picking panel that loads a gym list from the server, builds one node per gym,
 * filters the nodes by a level tab, and shows the chosen gym's trainer and training cost.
 * InitializeDojoSelection and RefreshVisibleDojoSelection start a background refresh through the
 * lobby controller's request calls, and its callback rebuilds the nodes. Picking a gym stores it
 * in the session and fills the trainer view. InitiateTraining then sends a request whose callback
 * updates the session, refreshes the lobby UI and opens the result view. dojoList and
 * dojoNodeControllers are shared state and must stay in step, with node i built from dojoList[i].
 */
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;


public class DojoSelectionController : MonoBehaviour
{

    /// <summary>
    /// Each begin call made under one of these keys is paired with an end call under the same key,
    /// and the callbacks below end the request on both success and failure.
    /// </summary>
    private const string DojoSelectionRefreshRequestKey = "dojo-selection.refresh";
    private const string DojoTrainingRequestKey = "dojo-selection.training";

    public GameObject dojoSelectionPanel;

    public PartSelectController partSelectController;

    public AxieLobbyController lobbyController;

    public DojoResultController dojoResultController;

    public InlineBusyTarget panelBusyTarget;

    public InlineBusyTarget trainBusyTarget;

    /// <summary>
    /// Holds the busy target captured when a training request starts, so the callback ends the
    /// request with that same target even if trainBusyTarget has since been rebuilt. It is cleared
    /// after the callback.
    /// </summary>
    private InlineBusyTarget activeTrainBusyTarget;

    public DojoNodeController[] dojoNodeControllers;

    /// <summary>
    /// Zero-based filter tab. A node is shown when its gym level equals selectedIndex + 1, so index
    /// 0 shows level-1 gyms and index 2 shows level-3 gyms.
    /// </summary>
    public int selectedIndex = 0;

    public List<GymObj> dojoList;

    public GymObj selectedGymRef;

    public Axie axieRef;

    public Part partRef;

    public Sprite starOnSprite;

    public Sprite starOffSprite;

    public Sprite moonSprite;

    public Sprite sunSprite;

    public Sprite starSprite;

    public GameObject dojoMasterRoot;

    public Image trainerImage;

    public AxieMixerController trainerMixer;

    public Image trainerClassImage;

    public Image trainerAffinityImage;

    public Image[] trainerStarImages;

    public TextMeshProUGUI trainerNameText;

    public TextMeshProUGUI trainerLevelText;

    public Image[] trainerPartImages;

    public TextMeshProUGUI[] trainerPartLevelTexts;

    public TextMeshProUGUI[] trainerPartNameTexts;

    public GameObject[] trainerPartSelectedFrames;

    public CanvasGroup trainButtonGroup;

    public TextMeshProUGUI spendCostText;

    public GameObject[] filterLevelFocusedObjects;
    
    public GameObject[] filterLevelUnfocusedObjects;

    public TextMeshProUGUI[] filterLevelFocusedTexts;

    public TextMeshProUGUI[] filterLevelUnfocusedTexts;

    public GameObject dojoListContentRoot;

    public GameObject dojoNodePrefab;

    public void DisplayDojoSelectionPanel()
    {
        EnsurePanelUi();
        MasterAudio.PlaySoundAndForget("ButtonClick");
        LobbyUiTransitionUtility.Show(dojoSelectionPanel);
    }

    public void CloseDojoSelectionPanel()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        HideDojoSelectionPanel();
    }

    public void HideDojoSelectionPanel()
    {
        LobbyUiTransitionUtility.Hide(dojoSelectionPanel);
    }

    /// <summary>
    /// When nodes from an earlier load exist, they stay on screen with the selection cleared while
    /// the refresh runs. Otherwise the old nodes and list are dropped before the panel opens. In
    /// both cases the trainer view is hidden and a server refresh starts.
    /// </summary>
    public void InitializeDojoSelection()
    {
        EnsurePanelUi();
        dojoMasterRoot.SetActive(false);

        if (HasCachedDojoList())
        {
            RemoveSelection();
            LobbyUiTransitionUtility.Show(dojoSelectionPanel);
        }
        else
        {
            RemoveAllNodes();
            DisplayDojoSelectionPanel();
        }

        RefreshDojoSelectionInBackground();
    }

    /// <summary>
    /// Returns without any request when the panel is missing or inactive, so a hidden panel is
    /// never refreshed.
    /// </summary>
    public void RefreshVisibleDojoSelection()
    {
        if (dojoSelectionPanel == null || !dojoSelectionPanel.activeSelf)
        {
            return;
        }

        dojoMasterRoot.SetActive(false);

        if (HasCachedDojoList())
        {
            RemoveSelection();
        }

        RefreshDojoSelectionInBackground();
    }

    /// <summary>
    /// The tab loop runs over the gym base count, so both the focused and unfocused object arrays
    /// need at least that many entries. Exactly one tab ends up focused.
    /// </summary>
    public void SelectFilterIndex(int index)
    {
        selectedIndex = index;
        RemoveSelection();
        FilterListBasedOnIndex();
        for (int i=0; i<AxieDatabaseHelper.instance.database.gymBaseObjList.Count; i++)
        {
            if (index == i)
            {
                filterLevelFocusedObjects[i].SetActive(true);
                filterLevelUnfocusedObjects[i].SetActive(false);
            }
            else
            {
                filterLevelFocusedObjects[i].SetActive(false);
                filterLevelUnfocusedObjects[i].SetActive(true);
            }
            
        }
    }

    /// <summary>
    /// After showing or hiding the nodes, this drops selectedGymRef, because the selected gym may
    /// now be hidden by the new filter.
    /// </summary>
    public void FilterListBasedOnIndex()
    {
        if (dojoNodeControllers != null)
        {
            foreach (DojoNodeController node in dojoNodeControllers)
            {
                if (node.gymRef.level == (selectedIndex + 1)) {
                    node.gameObject.SetActive(true);
                }
                else
                {
                    node.gameObject.SetActive(false);
                }
            }
            selectedGymRef = null;
        }
    }

    /// <summary>
    /// Callback for GetGymListService, where a result code of "0" means success. The refresh
    /// request is ended in both branches. On failure the server message is shown, or a fixed text
    /// when there is no response.
    /// </summary>
    public void CheckGetGymListResponseAndInitializeDojoList()
    {

        //0 success
        if (APIHelper.instance.getGymListResponse != null && APIHelper.instance.getGymListResponse.resultCode.Equals("0"))
        {
            dojoList = APIHelper.instance.getGymListResponse.GetGymList();
            InitializeDojoList();
            lobbyController.EndInlineRequest(DojoSelectionRefreshRequestKey, null);
        }
        else
        {
            lobbyController.EndInlineRequest(DojoSelectionRefreshRequestKey, null);
            lobbyController.DisplayErrorPanel(APIHelper.instance.getGymListResponse?.resultMessage ?? "Unable to load dojo list.", false);
        }
    }

    /// <summary>
    /// Unlike ClearDojoNodes, this also drops the list, so HasCachedDojoList reports false until
    /// the next load.
    /// </summary>
    public void RemoveAllNodes()
    {
        ClearDojoNodes();
        selectedGymRef = null;
        dojoList = null;
    }

    /// <summary>
    /// Labels tab i with the gym base record for level i+1, then builds one node per gym. It needs
    /// dojoList to be non-null.
    /// </summary>
    public void InitializeDojoList()
    {
        ClearDojoNodes();
        for (int i = 0; i < AxieDatabaseHelper.instance.database.gymBaseObjList.Count; i++)
        {
            GymBaseObj gymBaseObj = AxieDatabaseHelper.GetGymBase(i+1);
            filterLevelFocusedTexts[i].text = gymBaseObj.name;
            filterLevelUnfocusedTexts[i].text = gymBaseObj.name;
        }

        // The array is sized to the whole list, so a null gym leaves its slot empty and indexes
        // keep matching dojoList.
        dojoNodeControllers = new DojoNodeController[dojoList.Count];
        for (int i = 0; i < dojoList.Count; i++)
        {
            GymObj gymObj = dojoList[i];

            if (gymObj != null)
            {
                GameObject goNode = Instantiate(dojoNodePrefab, dojoListContentRoot.transform.position, dojoListContentRoot.transform.rotation, dojoListContentRoot.transform);
                DojoNodeController dojoNode = goNode.GetComponent<DojoNodeController>();
                dojoNode.SetGym(this, gymObj, i);
                dojoNode.DisplayNode();
                dojoNodeControllers[i] = dojoNode;
            }
        }

        // Filtering runs before selection is removed, so the new nodes start unselected, the
        // trainer view is hidden, and the panel is then shown.
        FilterListBasedOnIndex();
        RemoveSelection();

        dojoMasterRoot.SetActive(false);
        LobbyUiTransitionUtility.Show(dojoSelectionPanel);
    }

    /// <summary>
    /// Ends by passing null to SelectGym, which hides the trainer view.
    /// </summary>
    public void RemoveSelection()
    {
        if (dojoNodeControllers != null)
        {
            foreach (DojoNodeController node in dojoNodeControllers)
            {
                node.SetSelected(false);
            }
        }
        SelectGym(null);
    }

    /// <summary>
    /// Marks as selected only the nodes whose gymRef equals the given gym, and clears every other
    /// node.
    /// </summary>
    public void RefreshSelected(GymObj gymObj)
    {
        foreach (DojoNodeController node in dojoNodeControllers)
        {
            node.SetSelected(node.gymRef.Equals(gymObj));
        }
    }

    /// <summary>
    /// For a non-null gym, this stores it in the session, reads the training axie and part back
    /// from the session, and fills the trainer view. A null gym only hides the view.
    /// </summary>
    public void SelectGym(GymObj gymObj)
    {
        if (gymObj != null)
        {
            selectedGymRef = gymObj;
            AxieSessionHelper.SetTrainingGym(selectedGymRef);
            axieRef = AxieSessionHelper.GetTrainingAxie();
            partRef = AxieSessionHelper.GetTrainingPart();
            RefreshSelected(gymObj);

            dojoMasterRoot.SetActive(true);
            Axie trainer = gymObj.trainer;
            // The grade sets how many of the four stars below are lit.
            int trainingGrade = TrainingHelper.GetTrainingGrade(axieRef, partRef, trainer);

            //mixer
            trainerMixer.axie = trainer;
            trainerMixer.InitiateMix();
            trainerClassImage.sprite = trainer.axieBase.classSprite;
            // If the affinity is none of the three types, the image keeps the sprite from the
            // previous selection.
            if (trainer.axieBase.baseAffinity.Equals(AxieGemType.Moon))
            {
                trainerAffinityImage.sprite = moonSprite;
            }
            else if (trainer.axieBase.baseAffinity.Equals(AxieGemType.Sun))
            {
                trainerAffinityImage.sprite = sunSprite;
            }
            else if (trainer.axieBase.baseAffinity.Equals(AxieGemType.Star))
            {
                trainerAffinityImage.sprite = starSprite;
            }


            //stars
            for (int i = 0; i < 4; i++)
            {
                if (i < trainingGrade)
                {
                    trainerStarImages[i].sprite = starOnSprite;
                }
                else
                {
                    trainerStarImages[i].sprite = starOffSprite;
                }
            }

            //trainerDetails
            trainerNameText.text = trainer.name;
            trainerLevelText.text = trainer.level.ToString();

            // Reads six trainer parts into six slots. A slot's frame shows only when that part's
            // type matches the type of the part being trained.
            for (int i = 0; i < 6; i++)
            {
                Part partData = trainer.parts[i];
                trainerPartImages[i].sprite = partData.partBase.image;
                trainerPartNameTexts[i].text = partData.partBase.partName;
                trainerPartLevelTexts[i].text = "Lv " + partData.level;
                if (partRef.type.Equals(partData.type))
                {
                    trainerPartSelectedFrames[i].SetActive(true);
                }
                else
                {
                    trainerPartSelectedFrames[i].SetActive(false);
                }
            }


            // When the trainer has the same id as the axie being trained, training is blocked
            // whatever the shard balance.
            if (trainer.id.Equals(axieRef.id))
            {
                spendCostText.text = "NOT POSSIBLE";
                trainButtonGroup.interactable = false;
                trainButtonGroup.alpha = 0.5f;
            }
            else
            {
                int shardCost = gymObj.gymBaseObj.shardCost;
                spendCostText.text = "SPEND " + shardCost;
                // The button is enabled only when the wallet holds at least the cost. For example,
                // a cost of 50 with 40 shards disables it, and with 50 shards it is enabled.
                if (shardCost > AxieSessionHelper.GetAccountWallet().shardAmount)
                {
                    trainButtonGroup.interactable = false;
                    trainButtonGroup.alpha = 0.5f;
                }
                else
                {
                    trainButtonGroup.interactable = true;
                    trainButtonGroup.alpha = 1;
                }
            }


        }
        else
        {
            dojoMasterRoot.SetActive(false);
        }
    }

    /// <summary>
    /// With a training gym in the session, this resolves a busy target and tries to begin the
    /// request. A false result means the request was not begun, and nothing is sent. With no gym,
    /// it hands off to partSelectController, or shows an error when that is absent.
    /// </summary>
    public void InitiateTraining()
    {
        if (AxieSessionHelper.GetTrainingGym() != null)
        {
            InlineBusyTarget busyTarget = ResolveTrainBusyTarget();
            MasterAudio.PlaySoundAndForget("ButtonClick");
            if (!lobbyController.TryBeginInlineRequest(DojoTrainingRequestKey, busyTarget))
            {
                return;
            }

            activeTrainBusyTarget = busyTarget;

            string accountId = AxieSessionHelper.GetAccountWallet().id;

            string axieId = AxieSessionHelper.GetTrainingAxie().id;

            string partId = AxieSessionHelper.GetTrainingPart().partBase.partId;

            int shardCost = AxieSessionHelper.GetTrainingGym().gymBaseObj.shardCost;
            InitiateTrainingRequestData initiateTrainingRequestData = new InitiateTrainingRequestData(accountId, axieId, partId, shardCost, 0);
            InitiateTrainingRequest initiateTrainingRequest = new InitiateTrainingRequest(initiateTrainingRequestData);
            // The old response is cleared before sending, so the callback cannot read a stale
            // result.
            APIHelper.instance.initiateTrainingResponse = null;
            APIHelper.InitiateTraining(initiateTrainingRequest, CheckInitiateTrainingAndDisplayResult);
            
        }
        else
        {
            if (partSelectController != null)
            {
                partSelectController.InitiateNextPartTraining();
            }
            else
            {
                lobbyController.DisplayErrorPanel("Training target is unavailable.", false);
            }
        }
    }

    /// <summary>
    /// On success the steps run in order: play a sound, hide the panel, adjust the result through
    /// TrainingHelper, record shards spent and the updated axie in the session, refresh the lobby
    /// scopes, reload the axie, show the result, and end the request.
    /// </summary>
    public void CheckInitiateTrainingAndDisplayResult()
    {
        //0 success
        if (APIHelper.instance.initiateTrainingResponse != null && (APIHelper.instance.initiateTrainingResponse.resultCode.Equals("0")))
        {
            MasterAudio.PlaySoundAndForget("Positive");
            HideDojoSelectionPanel();
            InitiateTrainingResponseData initiateTrainingResponseData = APIHelper.instance.initiateTrainingResponse.data;

            TrainingHelper.RemoveBonusExpFromTrainingResult(initiateTrainingResponseData);
            AxieSessionHelper.UpdateShardSpent(initiateTrainingResponseData.trainingSession.shardCost);
            AxieSessionHelper.UpdateAxieInList(initiateTrainingResponseData.newAxiePartExtData);
            lobbyController.RefreshUi(LobbyUiScope.Header | LobbyUiScope.Quests | LobbyUiScope.Dojo, false);
            partSelectController.ReloadAxieFromSession();

            dojoResultController.InitializeDojoResult();
            dojoResultController.DisplayDojoResult();
            lobbyController.EndInlineRequest(DojoTrainingRequestKey, activeTrainBusyTarget);
        }
        else
        {
            lobbyController.EndInlineRequest(DojoTrainingRequestKey, activeTrainBusyTarget);
            lobbyController.DisplayErrorPanel(APIHelper.instance.initiateTrainingResponse?.resultMessage ?? "Training failed.", false);
        }

        // Cleared on both paths, so the next training request captures a fresh target.
        activeTrainBusyTarget = null;
    }

    /// <summary>
    /// Counts as cached only when both the gym list and the node array are non-empty.
    /// </summary>
    private bool HasCachedDojoList()
    {
        return dojoList != null && dojoList.Count > 0 && dojoNodeControllers != null && dojoNodeControllers.Length > 0;
    }

    /// <summary>
    /// When the lobby controller declines to begin the refresh, no service call is made, so the
    /// list callback runs only after a begun request.
    /// </summary>
    private void RefreshDojoSelectionInBackground()
    {
        EnsurePanelUi();

        if (!lobbyController.BeginPanelRefreshRequest(DojoSelectionRefreshRequestKey, panelBusyTarget))
        {
            return;
        }

        APIHelper.GetGymListService(CheckGetGymListResponseAndInitializeDojoList);
    }

    /// <summary>
    /// Skips empty slots left by null gyms and nulls the array afterwards. The list itself is kept.
    /// </summary>
    private void ClearDojoNodes()
    {
        if (dojoNodeControllers != null)
        {
            foreach (DojoNodeController node in dojoNodeControllers)
            {
                if (node != null)
                {
                    Destroy(node.gameObject);
                }
            }
        }

        dojoNodeControllers = null;
    }

    /// <summary>
    /// Toggles the busy state only when a panel busy target exists or can be prepared.
    /// </summary>
    private void SetPanelLoading(bool loading)
    {
        if (EnsurePanelBusyTarget() != null)
        {
            panelBusyTarget.SetBusy(loading);
        }
    }

    private void EnsurePanelUi()
    {
        LobbyUiTransitionUtility.EnsureTransition(dojoSelectionPanel);
        EnsurePanelBusyTarget();
    }

    /// <summary>
    /// The target is rebuilt from trainButtonGroup on each call when that group is set. Otherwise
    /// the value assigned in the inspector is returned, which may be null.
    /// </summary>
    private InlineBusyTarget ResolveTrainBusyTarget()
    {
        if (trainButtonGroup != null)
        {
            trainBusyTarget = PrepareTrainBusyTarget(trainButtonGroup, spendCostText);
        }

        return trainBusyTarget;
    }

    private InlineBusyTarget PrepareTrainBusyTarget(CanvasGroup buttonGroup, TextMeshProUGUI label)
    {
        // Prepares the button with "..." as its busy label, and raises its busy alpha to 0.95 when
        // a target comes back.
        InlineBusyTarget target = LobbyBusyButtonUtility.Prepare(buttonGroup, "...", label);
        if (target != null)
        {
            target.busyAlpha = 0.95f;
        }

        return target;
    }

    /// <summary>
    /// Created lazily on the first call that has a panel, and later calls return the stored target.
    /// </summary>
    private InlineBusyTarget EnsurePanelBusyTarget()
    {
        if (panelBusyTarget == null && dojoSelectionPanel != null)
        {
            panelBusyTarget = LobbyBusyButtonUtility.PreparePanel(dojoSelectionPanel, "Loading dojo...");
        }

        return panelBusyTarget;
    }
}
