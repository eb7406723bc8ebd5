/*
 * Runs the lobby's dojo challenge panel. It fetches the gym list and then the player's gym owner
 * sessions through chained APIHelper callbacks, builds one node per gym, shows only the nodes for
 * the selected level tab, and fills a trainer detail view for the selected gym.
 * InitializeDojoChallenge replaces dojoList and rebuilds every node. RefreshDojoChallenge instead
 * merges server data into the existing GymObj instances and only redraws the nodes. Both paths
 * register a request key with lobbyController, and each success or failure branch ends it. The
 * challenge, spar and abandon buttons are re-evaluated every frame, and abandoning a gym reports
 * its earnings.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DarkTonic.MasterAudio;

public class DojoChallengeController : MonoBehaviour {
    /// <summary>
    /// Keys passed to lobbyController when a refresh or abandon request starts; every callback
    /// branch ends the same key with EndInlineRequest, including the failure branches.
    /// </summary>
    const string DojoChallengeRefreshRequestKey = "dojo-challenge.refresh";
    const string DojoChallengeAbandonRequestKey = "dojo-challenge.abandon";

    public GameObject dojoChallengePanel;
    public ConfirmationController confirmationController;
    public ObtainedController obtainedController;
    public AxieTransitionController transitionController;
    public AxieLobbyController lobbyController;
    public DojoAxieSelectController dojoAxieSelectController;
    public InlineBusyTarget panelBusyTarget;

    /// <summary>
    /// Indexed like dojoList; stays null until InitializeDojoList runs, and ClearDojoNodes sets it
    /// back to null.
    /// </summary>
    public DojoChallengeNodeController[] dojoChallengeNodeControllers;
    
    /// <summary>
    /// Zero-based level tab index. FilterListBasedOnIndex shows gyms whose level equals
    /// selectedIndex + 1, so index 0 shows level 1 gyms.
    /// </summary>
    public int selectedIndex = 0;
    public List<GymObj> dojoList;
    public List<GymOwnerSessionObj> gymOwnerSessionList;
    /// <summary>
    /// RefreshDojoList reselects this reference after a merge, so the trainer view shows the
    /// updated GymObj. FilterListBasedOnIndex clears it.
    /// </summary>
    public GymObj selectedGymRef;
    public Sprite moonSprite;
    public Sprite sunSprite;
    public Sprite starSprite;

    /// <summary>
    /// IsOwningMaxDojo compares the owned count with this limit using &gt;=, so reaching it is
    /// enough to block challenges.
    /// </summary>
    public int maxDojoCount = 3;

    public GameObject dojoMasterRoot;
    public AxieMixerController trainerMixer;
    public UnityEngine.UI.Image trainerImage;
    public UnityEngine.UI.Image trainerClassImage;
    public UnityEngine.UI.Image trainerAffinityImage;
    public UnityEngine.UI.Image trainerPrimalCoreImage;
    public GameObject trainerPrimalEnchantRoot;
    public UnityEngine.UI.Image trainerPrimalEnchantImage;
    public TextMeshProUGUI trainerPrimalEnchantText;
    public TextMeshProUGUI trainerNameText;
    public TextMeshProUGUI trainerLevelText;
    public TextMeshProUGUI trainerSpiritGradeText;
    public TextMeshProUGUI trainerMasteryText;
    public UnityEngine.UI.Image[] trainerPartImages;
    public TextMeshProUGUI[] trainerPartLevelTexts;
    public TextMeshProUGUI[] trainerPartNameTexts;
    public GameObject[] trainerPartSelectedFrames;
    public CanvasGroup challengeButtonGroup;
    public TextMeshProUGUI spendCostText;

    public GameObject[] filterLevelFocusedObjects;
    public GameObject[] filterLevelUnfocusedObjects;
    public TextMeshProUGUI[] filterLevelFocusedTexts;
    public TextMeshProUGUI[] filterLevelUnfocusedTexts;

    public GameObject challengeButton;
    public GameObject sparButton;
    public GameObject abandonButton;

    public GameObject dojoListContentRoot;
    public GameObject dojoNodePrefab;
    /// <summary>
    /// Set when the abandon confirmation is shown, used by AbandonGym, and cleared once the abandon
    /// request finishes or fails to start.
    /// </summary>
    InlineBusyTarget pendingAbandonBusyTarget;

    /// <summary>
    /// EnsurePanelUi runs before Show, so the panel's transition and busy target exist when it
    /// appears.
    /// </summary>
    public void DisplayDojoChallengePanel() {
        EnsurePanelUi();
        MasterAudio.PlaySoundAndForget("ButtonClick");
        LobbyUiTransitionUtility.Show(dojoChallengePanel);
    }

    public void CloseDojoChallengePanel() {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        HideDojoChallengePanel();
    }

    public void HideDojoChallengePanel() {
        LobbyUiTransitionUtility.Hide(dojoChallengePanel);
    }

    /// <summary>
    /// Starts only if lobbyController accepts the refresh key with the panel busy target. Its
    /// callback merges data rather than replacing it, so the existing nodes keep their GymObj
    /// references.
    /// </summary>
    public void RefreshDojoChallenge() {
        EnsurePanelUi();
        if (!lobbyController.BeginPanelRefreshRequest(DojoChallengeRefreshRequestKey, panelBusyTarget)) {
            return;
        }

        APIHelper.GetGymListService(CheckGetGymListResponseAndGetGymOwnerSessionListForRefresh);
    }

    /// <summary>
    /// Acts only while the panel is active. If nodes already exist it redraws them at once from
    /// cached data, then requests fresh data from the server.
    /// </summary>
    public void RefreshVisibleDojoChallenge() {
        if (dojoChallengePanel == null || !dojoChallengePanel.activeSelf) {
            return;
        }

        if (HasCachedDojoList()) {
            RefreshDojoList();
        }

        RefreshDojoChallenge();
    }

    /// <summary>
    /// On success the new gyms are merged into dojoList and owner sessions are requested for the
    /// current wallet. On failure the refresh key is ended and the server message is shown, or
    /// fallback text if there was no response.
    /// </summary>
    public void CheckGetGymListResponseAndGetGymOwnerSessionListForRefresh () {
        if(APIHelper.instance.getGymListResponse != null && APIHelper.instance.getGymListResponse.resultCode == "0") {
            MergeDojoList(APIHelper.instance.getGymListResponse.GetGymList());
            APIHelper.GetGymOwnerSessionsService(AxieSessionHelper.GetAccountWallet().id, CheckGetGymOwnerSessionsResponseAndRefreshDojoList);
        } else {
            lobbyController.EndInlineRequest(DojoChallengeRefreshRequestKey, null);
            lobbyController.DisplayErrorPanel(APIHelper.instance.getGymListResponse?.resultMessage ?? "Unable to load dojo list.", false);
        }
    }

    /// <summary>
    /// Updates matching GymObj instances in place through mergeWith, matched by id. It never adds
    /// or removes entries, and it does nothing when dojoList is null or empty. Example: cached ids
    /// A and B, new ids A and C: A is updated, C is ignored, B is left as it was.
    /// </summary>
    public void MergeDojoList(List<GymObj> newGymList) {
        if(dojoList != null && dojoList.Count > 0) {
            foreach(GymObj newGymObj in newGymList) {
                GymObj currentGymObj = getGymFromCurrentList(newGymObj.id);
                if(currentGymObj != null) {
                    currentGymObj.mergeWith(newGymObj);
                }
            }
        }
    }

    /// <summary>
    /// Linear search that returns the first gym with an equal id, or null. Callers must make sure
    /// dojoList is not null.
    /// </summary>
    public GymObj getGymFromCurrentList(string id) {
        foreach (GymObj gymObj in dojoList) {
            if(gymObj.id.Equals(id)) {
                return gymObj;
            }
        }

        return null;
    }

    /// <summary>
    /// Stores the sessions both in this controller and in AxieSessionHelper before redrawing.
    /// RefreshDojoList then ends the refresh key.
    /// </summary>
    public void CheckGetGymOwnerSessionsResponseAndRefreshDojoList () {
        if(APIHelper.instance.getGymOwnerSessionsResponse != null && APIHelper.instance.getGymOwnerSessionsResponse.resultCode == "0") {
            gymOwnerSessionList = APIHelper.instance.getGymOwnerSessionsResponse.data;
            AxieSessionHelper.SetGymOwnerSessionList(gymOwnerSessionList);

            RefreshDojoList();
        } else {
            lobbyController.EndInlineRequest(DojoChallengeRefreshRequestKey, null);
            lobbyController.DisplayErrorPanel(APIHelper.instance.getGymOwnerSessionsResponse.resultMessage, false);
        }
    }

    /// <summary>
    /// Redraws every node from its GymObj and reapplies the selection. The refresh key is ended on
    /// this path and also when no nodes exist, so the lobby busy state is released either way.
    /// </summary>
    public void RefreshDojoList () {
        if(dojoChallengeNodeControllers == null) {
            lobbyController.EndInlineRequest(DojoChallengeRefreshRequestKey, null);
            return;
        }

        foreach(DojoChallengeNodeController dojoChallengeNodeController in dojoChallengeNodeControllers) {
            dojoChallengeNodeController.RefreshGym();
        }

        // Reselecting the stored reference rebuilds the trainer view and the buttons from the
        // merged data. A null reference hides the detail root instead.
        SelectGym(selectedGymRef);
        lobbyController.EndInlineRequest(DojoChallengeRefreshRequestKey, null);
    }

    /// <summary>
    /// When nodes are cached they stay visible, with the selection cleared, while new data loads.
    /// Otherwise old nodes are dropped and the panel opens empty. In both cases the callback chain
    /// then replaces dojoList and rebuilds the nodes.
    /// </summary>
    public void InitializeDojoChallenge() {
        EnsurePanelUi();
        dojoMasterRoot.SetActive(false);
        if (HasCachedDojoList()) {
            RemoveSelection();
            LobbyUiTransitionUtility.Show(dojoChallengePanel);
        }
        else {
            RemoveAllNodes();
            DisplayDojoChallengePanel();
        }
        if (!lobbyController.BeginPanelRefreshRequest(DojoChallengeRefreshRequestKey, panelBusyTarget)) {
            return;
        }
        APIHelper.GetGymListService(CheckGetGymListResponseAndGetGymOwnerSessionList);
    }

    /// <summary>
    /// The tab loop runs once per gym base entry, so the focused and unfocused object arrays need
    /// at least that many items. Example: index 1 focuses tab 1, unfocuses every other tab, and
    /// shows the level 2 gyms.
    /// </summary>
    public void SelectFilterIndex(int index) {
        selectedIndex = index;

        RemoveSelection();
        FilterListBasedOnIndex();
        for (int i = 0; i < AxieDatabaseHelper.instance.database.gymBaseObjList.Count; i++) {
            if(index == i) {
                filterLevelFocusedObjects[i].SetActive(true);
                filterLevelUnfocusedObjects[i].SetActive(false);
            } else {
                filterLevelFocusedObjects[i].SetActive(false);
                filterLevelUnfocusedObjects[i].SetActive(true);
            }
        }
    }

    /// <summary>
    /// Does nothing until nodes exist. Because selectedGymRef is cleared here, a later
    /// RefreshDojoList reselects nothing.
    /// </summary>
    public void FilterListBasedOnIndex () {
        if(dojoChallengeNodeControllers != null) {
            foreach(DojoChallengeNodeController nodeController in dojoChallengeNodeControllers) {
                if(nodeController.gymRef.level == (selectedIndex + 1)) {
                    nodeController.gameObject.SetActive(true);
                } else {
                    nodeController.gameObject.SetActive(false);
                }
            }

            selectedGymRef = null;
        }
    }

    public void DisplayAxieSelectionPopup() {
        DisplayAxieSelectionPopup("Dojo");
    }

    public void DisplaySparAxieSelectionPopup() {
        DisplayAxieSelectionPopup("Spar");
    }

    /// <summary>
    /// The mode is set before InitPanel so the popup is built for Dojo or Spar. Nothing happens if
    /// no select controller is assigned.
    /// </summary>
    private void DisplayAxieSelectionPopup(string mode) {
        if (dojoAxieSelectController != null) {
            dojoAxieSelectController.SetMode(mode);
            dojoAxieSelectController.InitPanel();
            dojoAxieSelectController.DisplayPanel();
        }
    }

    
    /// <summary>
    /// Initial-load callback: replaces dojoList wholesale instead of merging, then requests owner
    /// sessions. That second callback rebuilds all nodes.
    /// </summary>
    public void CheckGetGymListResponseAndGetGymOwnerSessionList () {
        if(APIHelper.instance.getGymListResponse != null && APIHelper.instance.getGymListResponse.resultCode == "0") {        
            dojoList = APIHelper.instance.getGymListResponse.GetGymList();
            APIHelper.GetGymOwnerSessionsService(AxieSessionHelper.GetAccountWallet().id, CheckGetGymOwnerSessionsResponseAndInitializeDojoList);
        } else {
            lobbyController.EndInlineRequest(DojoChallengeRefreshRequestKey, null);
            lobbyController.DisplayErrorPanel(APIHelper.instance.getGymListResponse?.resultMessage ?? "Unable to load dojo list.", false);
        }
    }

    /// <summary>
    /// Same session handling as the refresh callback, but it finishes with a full node rebuild
    /// instead of a redraw.
    /// </summary>
    public void CheckGetGymOwnerSessionsResponseAndInitializeDojoList () {
        if(APIHelper.instance.getGymOwnerSessionsResponse != null && APIHelper.instance.getGymOwnerSessionsResponse.resultCode == "0") {
            gymOwnerSessionList = APIHelper.instance.getGymOwnerSessionsResponse.data;
            AxieSessionHelper.SetGymOwnerSessionList(gymOwnerSessionList);

            InitializeDojoList();
        } else {
            lobbyController.EndInlineRequest(DojoChallengeRefreshRequestKey, null);
            lobbyController.DisplayErrorPanel(APIHelper.instance.getGymOwnerSessionsResponse.resultMessage, false);
        }
    }

    /// <summary>
    /// Afterwards HasCachedDojoList is false, so the next InitializeDojoChallenge opens with an
    /// empty panel.
    /// </summary>
    public void RemoveAllNodes() {
        ClearDojoNodes();
        selectedGymRef = null;
        dojoList = null;
    }

    /// <summary>
    /// Tab i is labelled with the gym base for level i + 1, which matches the filter rule. Each
    /// non-null gym gets a prefab instance under the content root, receives its index, and is
    /// hidden by HideNode before the filter runs. The method then clears the selection, hides the
    /// trainer view, shows the panel and ends the refresh key.
    /// </summary>
    public void InitializeDojoList() {
        ClearDojoNodes();

        for (int i = 0; i < AxieDatabaseHelper.instance.database.gymBaseObjList.Count; i++) {
            GymBaseObj gymBaseObj = AxieDatabaseHelper.GetGymBase(i + 1);
            filterLevelFocusedTexts[i].text = gymBaseObj.name;
            filterLevelUnfocusedTexts[i].text = gymBaseObj.name;
        }

        dojoChallengeNodeControllers = new DojoChallengeNodeController[dojoList.Count];
        for (int i = 0; i < dojoList.Count; i++) {
            GymObj gymObj = dojoList[i];
            if (gymObj != null) {
                GameObject dojoNode = Instantiate(dojoNodePrefab, dojoListContentRoot.transform.position, dojoListContentRoot.transform.rotation, dojoListContentRoot.transform);
                DojoChallengeNodeController nodeController = dojoNode.GetComponent<DojoChallengeNodeController>();
                nodeController.SetGym(this, gymObj, i);
                nodeController.HideNode();
                dojoChallengeNodeControllers[i] = nodeController;
            }
        }

        FilterListBasedOnIndex();
        RemoveSelection();
        dojoMasterRoot.SetActive(false);
        LobbyUiTransitionUtility.Show(dojoChallengePanel);
        lobbyController.EndInlineRequest(DojoChallengeRefreshRequestKey, null);
    }

    /// <summary>
    /// Deselects every node, then SelectGym(null) empties the enchant slot and hides the trainer
    /// root.
    /// </summary>
    public void RemoveSelection() {
        foreach(DojoChallengeNodeController nodeController in dojoChallengeNodeControllers) {
            nodeController.SetSelected(false);
        }

        SelectGym(null);
    }

    /// <summary>
    /// Only the node whose gymRef equals gymObj is marked selected; every other node is deselected.
    /// </summary>
    public void RefreshSelected(GymObj gymObj) {
        foreach(DojoChallengeNodeController nodeController in dojoChallengeNodeControllers) {
            nodeController.SetSelected(nodeController.gymRef.Equals(gymObj));
        }
    }

    /// <summary>
    /// Stores the selection, passes it to AxieSessionHelper as the training gym, highlights its
    /// node, and fills the trainer view from gymObj.trainer.
    /// </summary>
    public void SelectGym(GymObj gymObj) {
        if(gymObj != null) {
            selectedGymRef = gymObj;

            AxieSessionHelper.SetTrainingGym(selectedGymRef);

            RefreshSelected(gymObj);

            dojoMasterRoot.SetActive(true);
            Axie axie = gymObj.trainer;
            trainerMixer.axie = axie;
            trainerMixer.InitiateMix();
            trainerClassImage.sprite = axie.axieBase.classSprite;

            // An affinity other than Moon, Sun or Star leaves the previous sprite in place.
            if(axie.axieBase.baseAffinity.Equals(AxieGemType.Moon)) {
                trainerAffinityImage.sprite = moonSprite;
            } else if(axie.axieBase.baseAffinity.Equals(AxieGemType.Sun)) {
                trainerAffinityImage.sprite = sunSprite;
            } else if(axie.axieBase.baseAffinity.Equals(AxieGemType.Star)) {
                trainerAffinityImage.sprite = starSprite;
            }

            // The primal core is shown only when the effect id is non-null, non-empty and not the
            // literal string "null". Otherwise the sprite is cleared and the image hidden.
            if(selectedGymRef.gymTrainerPrimalEffectId != null && selectedGymRef.gymTrainerPrimalEffectId != "" && !selectedGymRef.gymTrainerPrimalEffectId.Equals("null")) {
                PrimalCoreObj primalCoreObj = AxieDatabaseHelper.GetPrimalCoreFromEffectBaseId(selectedGymRef.gymTrainerPrimalEffectId);
                trainerPrimalCoreImage.sprite = ResourceHelper.LoadPrimalSprite(primalCoreObj.primalCoreBase.name);
                trainerPrimalCoreImage.gameObject.SetActive(true);
            } else {
                trainerPrimalCoreImage.sprite = null;
                trainerPrimalCoreImage.gameObject.SetActive(false);
            }

            RefreshTrainerPrimalEnchant(gymObj);

            trainerNameText.text = axie.name;
            trainerLevelText.text = axie.level.ToString();
            trainerSpiritGradeText.text = axie.spiritGrade.ToString();
            trainerMasteryText.text = axie.mastery.ToString();

            // A null, empty or literal "null" skill string is replaced with six colon-separated
            // zero fields before SetSkill, one field per part filled below.
            string skillString = selectedGymRef.trainerSkill;
            if(skillString == null || skillString.Equals("") || skillString.Equals("null")) {
                skillString = "00:00:00:00:00:00";
            }

            axie.SetSkill(skillString);
            // Fills exactly six part slots, so axie.parts and the three part UI arrays each need
            // at least six entries.
            for (int i = 0; i < 6; i++) {
                
                Part part = axie.parts[i];
                AxieSkillBase skillBase = part.GetAxieSkillBase(axie.isMonster);

                trainerPartImages[i].sprite = part.partBase.image;

                trainerPartNameTexts[i].text = skillBase.partName;
                trainerPartLevelTexts[i].text = "Lv " + skillBase.level.ToString();
            }

            // Buttons are refreshed here as well as in Update, so the new selection shows the
            // right actions at once.
            RefreshChallengeButton();
        } else {
            RefreshTrainerPrimalEnchant(null);
            dojoMasterRoot.SetActive(false);
        }
    }

    /// <summary>
    /// The slot is reset to empty and hidden first, so every early return leaves it cleared. It is
    /// shown only when all three references resolve, the key is neither blank nor "null", the
    /// database and its unique-key map are loaded, the base is found and its sprite loads.
    /// </summary>
    public void RefreshTrainerPrimalEnchant(GymObj gymObj) {
        EnsureTrainerPrimalEnchantReferences();

        if (trainerPrimalEnchantImage != null) {
            trainerPrimalEnchantImage.sprite = null;
        }
        if (trainerPrimalEnchantText != null) {
            trainerPrimalEnchantText.text = "";
        }
        if (trainerPrimalEnchantRoot != null) {
            trainerPrimalEnchantRoot.SetActive(false);
        }

        if (trainerPrimalEnchantRoot == null || trainerPrimalEnchantImage == null || trainerPrimalEnchantText == null) {
            return;
        }

        if (gymObj == null || !StringUtil.IsNotBlank(gymObj.trainerPrimalEnchantKey) || gymObj.trainerPrimalEnchantKey.Equals("null")) {
            return;
        }

        var database = AxieDatabaseHelper.instance != null ? AxieDatabaseHelper.instance.database : null;
        if (database == null || database.primalEnchantBasesUniqueKeyMap == null) {
            return;
        }

        PrimalEnchantBaseObj enchantBase = AxieDatabaseHelper.GetPrimalEnchantBasesByUniqueKey(gymObj.trainerPrimalEnchantKey);
        if (enchantBase == null) {
            return;
        }

        Sprite enchantSprite = ResourceHelper.LoadEnchantSprite(enchantBase.type);
        if (enchantSprite == null) {
            return;
        }

        trainerPrimalEnchantImage.sprite = enchantSprite;
        // The enchant factor is formatted with string.Format and shown as text.
        trainerPrimalEnchantText.text = string.Format("{0}", enchantBase.factor);
        trainerPrimalEnchantRoot.SetActive(true);
    }

    /// <summary>
    /// Fills in missing enchant references from a child named "PrimalEnchant" under the primal core
    /// image's parent. It takes the Image from that object and the first TextMeshProUGUI among its
    /// children, including inactive ones. It does nothing if all three are already set or no such
    /// child exists.
    /// </summary>
    void EnsureTrainerPrimalEnchantReferences() {
        if (trainerPrimalEnchantRoot != null && trainerPrimalEnchantImage != null && trainerPrimalEnchantText != null) {
            return;
        }

        Transform slotsContainer = trainerPrimalCoreImage != null ? trainerPrimalCoreImage.transform.parent : null;
        Transform enchantTransform = slotsContainer != null ? slotsContainer.Find("PrimalEnchant") : null;
        if (enchantTransform == null) {
            return;
        }

        trainerPrimalEnchantRoot = enchantTransform.gameObject;
        trainerPrimalEnchantImage = enchantTransform.GetComponent<UnityEngine.UI.Image>();
        trainerPrimalEnchantText = enchantTransform.GetComponentInChildren<TextMeshProUGUI>(true);
    }

    /// <summary>
    /// Counts sessions with status "Pending" and endDate &lt;= 0 as owned. Example: with
    /// maxDojoCount 3, two such sessions plus one with a positive endDate give a count of 2, so the
    /// result is false.
    /// </summary>
    public bool IsOwningMaxDojo() {
        int playerOwnedDojoCount = 0;
        if(gymOwnerSessionList != null) {
            foreach(GymOwnerSessionObj gymOwnerSessionObj in gymOwnerSessionList) {
                if(gymOwnerSessionObj.status.Equals("Pending") && gymOwnerSessionObj.endDate <= 0) {
                    playerOwnedDojoCount++;
                }
            }
        }

        if(playerOwnedDojoCount >= maxDojoCount) {
            return true;
        } else {
            return false;
        }
    }

    /// <summary>
    /// Runs every frame. If the player owns the selected gym, Abandon is shown, Spar is shown only
    /// with a valid default team, and Challenge is hidden. If the player holds the maximum number
    /// of dojos, Challenge shows "MAXED DOJO" and is dimmed. Otherwise Challenge is enabled only
    /// after the cooldown has passed, when AuthBadge count covers the cost and the default team is
    /// valid. Example: cost 2 with 1 badge stays dimmed at alpha 0.5.
    /// </summary>
    public void RefreshChallengeButton() {
        if(selectedGymRef != null) {
            int challengeCost =  selectedGymRef.gymBaseObj.challengeCost;
            spendCostText.text = "CHALLENGE         " + challengeCost.ToString();

            int accountAuthBadgeCount = AxieSessionHelper.GetAccountItemQuantityByType(ItemBaseType.AuthBadge);

            // nextChallengeDate is a Unix timestamp. Challenge stays disabled while its converted
            // time is later than System.DateTime.Now.
            System.DateTime timeFinish = DateUtil.UnixTimeStampToDateTime(selectedGymRef.nextChallengeDate);
            System.DateTime timeNow = System.DateTime.Now;

            if(selectedGymRef.ownerAccount.id.Equals(AxieSessionHelper.GetAccountWallet().id)) {
                SetActionButtonVisibility(false, AxieSessionHelper.GetDefaultTeam().isValid, true);
            } else if(IsOwningMaxDojo()) {
                SetActionButtonVisibility(true, false, false);
                spendCostText.text = "MAXED DOJO";
                challengeButtonGroup.interactable = false;
                challengeButtonGroup.alpha = 0.5f;
            } else {
                SetActionButtonVisibility(true, false, false);
                if(timeFinish > timeNow) {
                    challengeButtonGroup.interactable = false;
                    challengeButtonGroup.alpha = 0.5f;
                } else {
                    if(challengeCost <= accountAuthBadgeCount) {
                        if(AxieSessionHelper.GetDefaultTeam().isValid) {
                            challengeButtonGroup.interactable = true;
                            challengeButtonGroup.alpha = 1f;
                        } else {
                            challengeButtonGroup.interactable = false;
                            challengeButtonGroup.alpha = 0.5f;
                        }
                    } else {
                        challengeButtonGroup.interactable = false;
                        challengeButtonGroup.alpha = 0.5f;
                    }
                }
            }
        }
    }

    void SetActionButtonVisibility(bool challengeVisible, bool sparVisible, bool abandonVisible) {
        SetActiveIfAssigned(challengeButton, challengeVisible);
        SetActiveIfAssigned(sparButton, sparVisible);
        SetActiveIfAssigned(abandonButton, abandonVisible);
    }

    /// <summary>
    /// Skips unassigned button references instead of failing.
    /// </summary>
    void SetActiveIfAssigned(GameObject target, bool active) {
        if (target != null) {
            target.SetActive(active);
        }
    }

    /// <summary>
    /// Acts only on a selected gym that has an owner session id. It puts the abandon button into a
    /// busy state with "..." and asks for confirmation, which calls AbandonGym as the confirm
    /// callback.
    /// </summary>
    public void AttemptAbandonGym() {
        if(selectedGymRef != null && selectedGymRef.gymOwnerSessionId != null) {
            pendingAbandonBusyTarget = LobbyBusyButtonUtility.Prepare(abandonButton, "...");
            confirmationController.GetConfirmation("Are you sure?", AbandonGym, null);
        }
    }

    /// <summary>
    /// Checks the selection again because it may have changed while the dialog was open. If the
    /// lobby rejects the abandon key, the prepared busy target is discarded and no request is sent.
    /// </summary>
    public void AbandonGym() {
        if(selectedGymRef != null && selectedGymRef.gymOwnerSessionId != null) {
            if (!lobbyController.TryBeginInlineRequest(DojoChallengeAbandonRequestKey, pendingAbandonBusyTarget)) {
                pendingAbandonBusyTarget = null;
                return;
            }

            APIHelper.AbandonGym(AxieSessionHelper.GetAccountWallet().id, selectedGymRef.gymOwnerSessionId, CheckAbandonGymAndRefresh);
        }
    }

    /// <summary>
    /// The obtained list is reset before the amounts are added. Earnings are applied, then the
    /// session is removed from AxieSessionHelper and from the local list, so IsOwningMaxDojo counts
    /// one fewer. Lobby header, quests, season and dojo info are refreshed.
    /// </summary>
    public void CheckAbandonGymAndRefresh () {
        if(APIHelper.instance.abandonGymResponse != null && APIHelper.instance.abandonGymResponse.resultCode == "0") {
            obtainedController.ResetObtainedList();

            int earnedShards = APIHelper.instance.abandonGymResponse.data.shardEarned;
            int earnedDojoCurrencies = APIHelper.instance.abandonGymResponse.data.dojoPointEarned;
            int earnedHonorCores = APIHelper.instance.abandonGymResponse.data.honorCoreEarned;

            LobbyMutationHelper.ApplyDojoEarning(earnedShards, earnedDojoCurrencies, earnedHonorCores);

            if (selectedGymRef != null && !string.IsNullOrEmpty(selectedGymRef.gymOwnerSessionId)) {
                AxieSessionHelper.RemoveGymOwnerSession(selectedGymRef.gymOwnerSessionId);
                if (gymOwnerSessionList != null) {
                    gymOwnerSessionList.RemoveAll(session => session != null && session.id.Equals(selectedGymRef.gymOwnerSessionId));
                }
            }

            lobbyController.RefreshUi(LobbyUiScope.Header | LobbyUiScope.Quests | LobbyUiScope.Season, false);
            lobbyController.dojoModeSelectController.PopulateDojoInfo();

            lobbyController.EndInlineRequest(DojoChallengeAbandonRequestKey, null);
            // The abandon key is ended before RefreshDojoChallenge starts its own request under
            // the refresh key.
            RefreshDojoChallenge();

            if(earnedShards > 0) {
                obtainedController.SetShardObtained(earnedShards);
            }
            if(earnedDojoCurrencies > 0) {
                obtainedController.SetDojoPointObtained(earnedDojoCurrencies);
            }
            if(earnedHonorCores > 0) {
                obtainedController.SetHonorCoreObtained(earnedHonorCores);
            }
            // The earnings panel appears only when at least one amount is positive, so an abandon
            // with nothing earned shows no popup.
            if(earnedShards > 0 || earnedDojoCurrencies > 0 || earnedHonorCores > 0) {
                obtainedController.SetTitle("Dojo Earning Collected");
                obtainedController.DisplayObtainedPanel();
            }

            pendingAbandonBusyTarget = null;
        } else {
            lobbyController.EndInlineRequest(DojoChallengeAbandonRequestKey, null);
            pendingAbandonBusyTarget = null;
            lobbyController.DisplayErrorPanel(APIHelper.instance.abandonGymResponse.resultMessage, false);
        }        
    }

    /// <summary>
    /// Dojo mode is recorded in the session helper before the Battle scene loads.
    /// </summary>
    public void ChallengeDojo() {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        AxieSessionHelper.SetDojo();
        transitionController.LoadScene("Battle");
    }

    public void LoadChallengeDojoMode() {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        InitializeDojoChallenge();
    }


    // Update is called once per frame
    void Update () {
        // Each frame, loaded nodes update their lock countdowns and the buttons are re-evaluated,
        // so an expired cooldown enables Challenge without a server refresh.
        if(dojoChallengeNodeControllers == null) {
            return;
        }

        foreach(DojoChallengeNodeController dojoChallengeNodeController in dojoChallengeNodeControllers) {
            if(dojoChallengeNodeController.loaded) {
                dojoChallengeNodeController.RefreshLockTime();
            }
        }

        RefreshChallengeButton();
    }

    /// <summary>
    /// A cache counts only when both the gym list and the node array are non-empty.
    /// </summary>
    bool HasCachedDojoList() {
        return dojoList != null
            && dojoList.Count > 0
            && dojoChallengeNodeControllers != null
            && dojoChallengeNodeControllers.Length > 0;
    }

    /// <summary>
    /// Destroys each node's GameObject, skipping null entries, then drops the array.
    /// </summary>
    void ClearDojoNodes() {
        if (dojoChallengeNodeControllers != null) {
            foreach (DojoChallengeNodeController nodeController in dojoChallengeNodeControllers) {
                if (nodeController != null) {
                    Destroy(nodeController.gameObject);
                }
            }
        }
        dojoChallengeNodeControllers = null;
    }

    /// <summary>
    /// Sets the busy state only when a busy target exists or can be created from the panel.
    /// </summary>
    void SetPanelLoading(bool loading) {
        if (EnsurePanelBusyTarget() != null) {
            panelBusyTarget.SetBusy(loading);
        }
    }

    void EnsurePanelUi() {
        LobbyUiTransitionUtility.EnsureTransition(dojoChallengePanel);
        EnsurePanelBusyTarget();
    }

    /// <summary>
    /// Creates the panel busy target on first use with "Loading dojo..." text; it stays null while
    /// no panel is assigned.
    /// </summary>
    InlineBusyTarget EnsurePanelBusyTarget() {
        if (panelBusyTarget == null && dojoChallengePanel != null) {
            panelBusyTarget = LobbyBusyButtonUtility.PreparePanel(dojoChallengePanel, "Loading dojo...");
        }
        return panelBusyTarget;
    }

    
}
