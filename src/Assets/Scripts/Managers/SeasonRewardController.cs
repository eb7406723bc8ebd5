/*
 * Runs the season reward track in the lobby. It builds free and elite reward nodes from the season
 * quest lists and works out which rewards can be claimed from the player's claimed sequence and
 * season progress. It keeps the notification badge, level sliders and claim-all button in step
 * with that count. Single claims and claim-all pass through the lobby controller's inline request
 * guard, call the API with a callback, then apply the result and show the obtained panel. After a
 * claim, an open panel is rebuilt in full; a hidden one only updates its badge and marks the
 * season scope dirty, so its next open rebuilds it.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class SeasonRewardController : MonoBehaviour {

	/// <summary>
	/// Keys the lobby controller uses to allow only one claim-all and one single-claim request at a
	/// time; each must be released with EndInlineRequest on both success and failure paths.
	/// </summary>
	private const string ClaimAllSeasonQuestRequestKey = "season-reward.claim-all";
	private const string ClaimSeasonQuestRequestKey = "season-reward.claim";

	public GameObject seasonRewardPanel;

	public GameObject seasonRewardNotificationRoot;
	public GameObject seasonRewardClaimQuestRoot;
	public TextMeshProUGUI seasonRewardNotificationText;
	public TextMeshProUGUI seasonTimelineText;

	public AxieLobbyController lobbyController;
	public ObtainedController obtainedController;
	public ShopController shopController;
    public SeasonInfoController seasonInfoController;

	public GameObject eliteRewardsContentRoot;
	public GameObject sliderCountContentRoot;
	public GameObject freeRewardsContentRoot;
    public GameObject purchaseSeasonPassRoot;
    public CanvasGroup claimAllCanvasGroup;

    public GameObject seasonLevelRoot;
    public GameObject premiumSeasonLevelRoot;

	public TextMeshProUGUI seasonLevelText;
	public TextMeshProUGUI premiumSeasonLevelText;
	public TextMeshProUGUI seasonLevelExpText;
	public TextMeshProUGUI premiumSeasonLevelExpText;

	public Slider seasonLevelExpSlider;
	public Slider premiumSeasonLevelExpSlider;
	public Slider seasonLevelExpMidSlider;

	public ScrollRect scrollRect;

	/// <summary>
	/// Found by path under the panel on first use, then cached.
	/// </summary>
	private Image elitePassImage;
	private Image freePassImage;

	public List<SeasonRewardNodeController> seasonRewardNodeControllers;
	public List<SeasonRewardNodeController> premiumSeasonRewardNodeControllers;
	public List<SeasonRewardCountNodeController> seasonRewardCountNodeControllers;

	public GameObject freeRewardNodePrefab;
	public GameObject eliteRewardNodePrefab;
	public GameObject sliderCountNodePrefab;

    /// <summary>
    /// Quest of the single claim in flight; its callback reads the type from here to mark the
    /// claim.
    /// </summary>
    public QuestBaseObj questBaseRef;

    /// <summary>
    /// Number of rewards shown as claimable; the claim-all handler returns at once while this is
    /// zero or less.
    /// </summary>
    public int currentClaimableSeasonQuestCount;

    /// <summary>
    /// Node whose claim button was set busy by the single claim in flight, so the failure callback
    /// can clear that state.
    /// </summary>
    private SeasonRewardNodeController pendingSeasonRewardNodeController;
    private TextMeshProUGUI claimAllButtonText;
    /// <summary>
    /// Button label recorded the first time the label is found, used to restore the text after the
    /// busy "..." state.
    /// </summary>
    private string claimAllDefaultText = string.Empty;
    /// <summary>
    /// Reward data and claimed quest types kept from the claim-all response until the wallet
    /// reload's callback runs.
    /// </summary>
    private GenericItemResponseData pendingClaimAllSeasonObtainedData;
    private List<string> pendingClaimAllSeasonQuestTypes;

    /// <summary>
    /// Looks up the label only while it is not cached. It prefers the text under the first
    /// Selectable in the group, falls back to any text under the group, and records the found text
    /// as the default.
    /// </summary>
    private void CacheClaimAllButtonRefs()
    {
        if (claimAllCanvasGroup == null)
        {
            return;
        }

        if (claimAllButtonText == null)
        {
            Selectable selectable = claimAllCanvasGroup.GetComponentInChildren<Selectable>(true);
            if (selectable != null)
            {
                claimAllButtonText = selectable.GetComponentInChildren<TextMeshProUGUI>(true);
            }

            if (claimAllButtonText == null)
            {
                claimAllButtonText = claimAllCanvasGroup.GetComponentInChildren<TextMeshProUGUI>(true);
            }

            if (claimAllButtonText != null)
            {
                claimAllDefaultText = claimAllButtonText.text;
            }
        }
    }

    private InlineBusyTarget EnsureClaimAllBusyTarget()
    {
        // Wraps the claim-all group so the lobby can show it busy with "..." text during a
        // request; busyAlpha keeps it nearly opaque while busy.
        InlineBusyTarget target = LobbyBusyButtonUtility.Prepare(claimAllCanvasGroup, "...", claimAllButtonText);
        if (target != null)
        {
            target.busyAlpha = 0.95f;
        }

        return target;
    }

    /// <summary>
    /// Prefers the season reported by the season info controller and falls back to the database's
    /// active season when that controller is missing or returns null.
    /// </summary>
    private SeasonEntryObj GetCurrentSeasonEntry()
    {
        if (seasonInfoController != null)
        {
            SeasonEntryObj seasonEntry = seasonInfoController.GetCurrentSeasonEntry();
            if (seasonEntry != null)
            {
                return seasonEntry;
            }
        }

        return AxieDatabaseHelper.GetActiveSeason();
    }

    private void CacheSeasonPassImages()
    {
        if (seasonRewardPanel == null)
        {
            return;
        }

        if (elitePassImage == null)
        {
            Transform eliteRoot = seasonRewardPanel.transform.Find("Bottom/Left/ElitePass");
            if (eliteRoot != null)
            {
                elitePassImage = eliteRoot.GetComponent<Image>();
            }
        }

        if (freePassImage == null)
        {
            Transform freeRoot = seasonRewardPanel.transform.Find("Bottom/Left/FreePass");
            if (freeRoot != null)
            {
                freePassImage = freeRoot.GetComponent<Image>();
            }
        }
    }

    /// <summary>
    /// Loads the elite image from the season type and the free image from the same type with "Off"
    /// appended, so type "S1" uses sprites "S1" and "S1Off". An image keeps its current sprite when
    /// a lookup fails, and nothing changes for a null entry or an empty type.
    /// </summary>
    private void RefreshSeasonPassImages(SeasonEntryObj seasonEntry)
    {
        if (seasonEntry == null || string.IsNullOrEmpty(seasonEntry.type))
        {
            return;
        }

        CacheSeasonPassImages();

        Sprite eliteSprite = ResourceHelper.LoadItemSprite(seasonEntry.type);
        if (elitePassImage != null && eliteSprite != null)
        {
            elitePassImage.sprite = eliteSprite;
        }

        Sprite freeSprite = ResourceHelper.LoadItemSprite(seasonEntry.type + "Off");
        if (freePassImage != null && freeSprite != null)
        {
            freePassImage.sprite = freeSprite;
        }
    }

    public void DisplaySeasonRewardPanel() {
		MasterAudio.PlaySoundAndForget("ButtonClick");
		// A claim made while the panel was hidden only marks the Season scope dirty, so the list
		// is rebuilt here before the panel shows.
		if (lobbyController.HasDirtyScope(LobbyUiScope.Season))
			lobbyController.RefreshUi(LobbyUiScope.Season, true);
        RefreshSeasonPassImages(GetCurrentSeasonEntry());
        LobbyUiTransitionUtility.Show(seasonRewardPanel);
	}

	/// <summary>
	/// Button handler; HideSeasonRewardPanel hides the panel without the click sound.
	/// </summary>
	public void CloseSeasonRewardPanel() {
		MasterAudio.PlaySoundAndForget("ButtonClick");
		HideSeasonRewardPanel();
	}

	public void HideSeasonRewardPanel() {
		LobbyUiTransitionUtility.Hide(seasonRewardPanel);
	}

	/// <summary>
	/// Old nodes are destroyed first because InitializeSeasonRewardList instantiates a full new set
	/// and replaces the lists.
	/// </summary>
	public void InitializeSeasonReward() {
		RemoveAllNodes();
		InitializeSeasonRewardList();
	}

	private void RefreshSeasonRewardState() {
		// Season info is reloaded first so the rebuild or count below reads the updated data.
		if (lobbyController != null) {
			lobbyController.RefreshSeasonInfo();
		}

		// An open panel has its nodes rebuilt. A hidden one only updates the badge, and the dirty
		// mark makes DisplaySeasonRewardPanel rebuild it on the next open.
		if (seasonRewardPanel != null && seasonRewardPanel.activeSelf) {
			InitializeSeasonReward();
			return;
		}

		RefreshNotificationOnly();
		if (lobbyController != null) {
			lobbyController.MarkDirty(LobbyUiScope.Season);
		}
	}

	/// <summary>
	/// Counts claimable rewards from data alone, without creating or reading nodes, so it works
	/// while the panel is hidden.
	/// </summary>
	public void RefreshNotificationOnly() {
		int claimableCount = 0;
		string premiumSeasonLevel = QuestBaseType.PremiumSeasonLevel.ToString();
		string seasonLevel = QuestBaseType.SeasonLevel.ToString();
		AccountWalletObj accountWallet = AxieSessionHelper.GetAccountWallet();
		int freeClaimedSequence = AxieSessionHelper.GetSequenceClaimByType(seasonLevel);
		int premiumClaimedSequence = AxieSessionHelper.GetSequenceClaimByType(premiumSeasonLevel);
		int freeProgress = QuestHelper.GetCurrentProgress(seasonLevel, accountWallet.AccountStat);
		int premiumProgress = QuestHelper.GetCurrentProgress(premiumSeasonLevel, accountWallet.AccountStat);
		bool hasPremiumPass = accountWallet.AccountStat.seasonPassEnabled > 0;

		// The same claimable test appears in InitializeSeasonRewardList and
		// GetClaimableSeasonQuestTypes, so any change must be made in all three places.
		List<QuestBaseObj> freeSeasonQuestList = AxieDatabaseHelper.GetQuestBaseListByType(seasonLevel);
		for (int index = 0; index < freeSeasonQuestList.Count; index++) {
			QuestBaseObj questBase = freeSeasonQuestList[index];
			if (questBase == null) {
				continue;
			}

			// A reward is claimable when its sequence is past the last claimed one and progress
			// reaches its requirement. With claimed sequence 3 and progress 5, a quest with
			// sequence 4 and required 4 counts; one with sequence 3 does not.
			if (freeClaimedSequence < questBase.sequence && freeProgress >= questBase.required) {
				claimableCount++;
			}
		}

		List<QuestBaseObj> premiumSeasonQuestList = AxieDatabaseHelper.GetQuestBaseListByType(premiumSeasonLevel);
		for (int index = 0; index < premiumSeasonQuestList.Count; index++) {
			QuestBaseObj questBase = premiumSeasonQuestList[index];
			if (questBase == null) {
				continue;
			}

			// Elite rewards count only while the season pass is enabled.
			if (hasPremiumPass && premiumClaimedSequence < questBase.sequence && premiumProgress >= questBase.required) {
				claimableCount++;
			}
		}

		SeasonEntryObj activeSeason = GetCurrentSeasonEntry();
		RefreshSeasonPassImages(activeSeason);
		if (activeSeason != null) {
			// Remaining time is the season end, a Unix timestamp, minus the local current time,
			// formatted by DateUtil.GetDuration.
			DateTime endDate = DateUtil.UnixTimeStampToDateTime(activeSeason.endDate);
			DateTime today = DateTime.Now;
			TimeSpan dueTime = endDate - today;
			seasonTimelineText.text = DateUtil.GetDuration(dueTime);
		} else {
			seasonTimelineText.text = string.Empty;
		}

		currentClaimableSeasonQuestCount = claimableCount;
		if (claimableCount > 0) {
			seasonRewardNotificationText.text = claimableCount.ToString();
			seasonRewardNotificationRoot.SetActive(true);
			seasonRewardClaimQuestRoot.SetActive(true);
			// The claim-all button follows the same count as the badge.
			SetClaimAllState(true);
		} else {
			seasonRewardNotificationRoot.SetActive(false);
			seasonRewardClaimQuestRoot.SetActive(false);
			SetClaimAllState(false);
		}
	}

	/// <summary>
	/// When nothing can be claimed, dims the claim-all group to half alpha and disables it and
	/// every Selectable under it.
	/// </summary>
	private void SetClaimAllState(bool canClaim) {
		if (claimAllCanvasGroup == null) {
			return;
		}

		CacheClaimAllButtonRefs();
		InlineBusyTarget claimAllTarget = EnsureClaimAllBusyTarget();
		bool interactable = canClaim;
		float alpha = canClaim ? 1f : 0.5f;
		// If no default label was recorded, the current label text is reused so the reset does not
		// blank the button.
		string resetText = string.IsNullOrEmpty(claimAllDefaultText) && claimAllButtonText != null
			? claimAllButtonText.text
			: claimAllDefaultText;

		// While a request runs, the busy target controls the group, so the new state is handed to
		// it as its idle state instead of overwriting the busy look.
		if (claimAllTarget != null && claimAllTarget.isBusy) {
			claimAllTarget.SetIdleState(
				alpha,
				interactable,
				interactable,
				resetText,
				interactable,
				null);
			return;
		}

		claimAllCanvasGroup.alpha = alpha;
		claimAllCanvasGroup.interactable = interactable;
		claimAllCanvasGroup.blocksRaycasts = interactable;

		if (claimAllButtonText != null && !string.IsNullOrEmpty(resetText)) {
			claimAllButtonText.text = resetText;
		}

		Selectable[] selectables = claimAllCanvasGroup.GetComponentsInChildren<Selectable>(true);
		for (int index = 0; index < selectables.Length; index++) {
			if (selectables[index] != null) {
				selectables[index].interactable = interactable;
			}
		}

		// Records the state just written as the idle state the busy target restores after a
		// request.
		if (claimAllTarget != null) {
			claimAllTarget.CaptureCurrentIdleState(true, true, true);
		}
	}

	/// <summary>
	/// Counts nodes whose claim button is showing, so the claim-all count matches what the rebuilt
	/// list displays rather than the data count.
	/// </summary>
	private int GetDisplayedClaimableSeasonRewardCount() {
		return CountDisplayedClaimableSeasonRewards(seasonRewardNodeControllers) +
			CountDisplayedClaimableSeasonRewards(premiumSeasonRewardNodeControllers);
	}

	private int CountDisplayedClaimableSeasonRewards(List<SeasonRewardNodeController> nodeControllers) {
		if (nodeControllers == null) {
			return 0;
		}

		int count = 0;
		for (int index = 0; index < nodeControllers.Count; index++) {
			SeasonRewardNodeController nodeController = nodeControllers[index];
			if (nodeController != null && nodeController.claimButtonRoot != null && nodeController.claimButtonRoot.activeSelf) {
				count++;
			}
		}

		return count;
	}

	/// <summary>
	/// Returns the first node with a matching quest id, searching the free list before the elite
	/// list; returns null for an empty id or no match.
	/// </summary>
	private SeasonRewardNodeController GetSeasonRewardNodeController(string questId) {
		if (string.IsNullOrEmpty(questId)) {
			return null;
		}

		if (seasonRewardNodeControllers != null) {
			for (int index = 0; index < seasonRewardNodeControllers.Count; index++) {
				SeasonRewardNodeController nodeController = seasonRewardNodeControllers[index];
				if (nodeController != null && nodeController.questRef != null && nodeController.questRef.id.Equals(questId)) {
					return nodeController;
				}
			}
		}

		if (premiumSeasonRewardNodeControllers != null) {
			for (int index = 0; index < premiumSeasonRewardNodeControllers.Count; index++) {
				SeasonRewardNodeController nodeController = premiumSeasonRewardNodeControllers[index];
				if (nodeController != null && nodeController.questRef != null && nodeController.questRef.id.Equals(questId)) {
					return nodeController;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Destroys every node object and nulls the lists. InitializeSeasonRewardList creates new
	/// lists, so it must run after this before anything reads them.
	/// </summary>
	public void RemoveAllNodes() {
		if (seasonRewardNodeControllers != null) {
			foreach (SeasonRewardNodeController controller in seasonRewardNodeControllers) {
				Destroy(controller.gameObject);
			}
			seasonRewardNodeControllers = null;
		}

		if (premiumSeasonRewardNodeControllers != null)
		{
			foreach (SeasonRewardNodeController controller in premiumSeasonRewardNodeControllers)
			{
				Destroy(controller.gameObject);
			}
            premiumSeasonRewardNodeControllers = null;
        }

        if (seasonRewardCountNodeControllers != null)
        {
            foreach (SeasonRewardCountNodeController controller in seasonRewardCountNodeControllers)
            {
                Destroy(controller.gameObject);
            }
            seasonRewardCountNodeControllers = null;
        }
    }

    /// <summary>
    /// Builds one free node per free quest and, for each elite quest, one elite node plus one count
    /// node showing its required level. It then sets the timeline, the level display and the badge,
    /// and scrolls the view.
    /// </summary>
    public void InitializeSeasonRewardList()
    {
        // Starts above any expected requirement so the first claimable reward replaces it; it ends
        // as the smallest requirement among claimable rewards.
        int minReward = 999;
        int countClaim = 0;
        string premiumQuestType = QuestBaseType.PremiumSeasonLevel.ToString();
        string seasonQuestType = QuestBaseType.SeasonLevel.ToString();
        AccountWalletObj accountWallet = AxieSessionHelper.GetAccountWallet();
        int seasonLevelClaimSequence = AxieSessionHelper.GetSequenceClaimByType(seasonQuestType);
        int premiumSeasonLevelClaimSequence = AxieSessionHelper.GetSequenceClaimByType(premiumQuestType);
        int currSeasonLevel = QuestHelper.GetCurrentProgress(seasonQuestType, accountWallet.AccountStat);
        int premiumLevel = QuestHelper.GetCurrentProgress(premiumQuestType, accountWallet.AccountStat);
        bool hasPremiumPass = accountWallet.AccountStat.seasonPassEnabled > 0;
        List<QuestBaseObj> regularQuestBaseObjs = AxieDatabaseHelper.GetQuestBaseListByType(seasonQuestType);
        List<QuestBaseObj> premiumQuestBaseObjs = AxieDatabaseHelper.GetQuestBaseListByType(premiumQuestType);

        seasonRewardNodeControllers = new List<SeasonRewardNodeController>();
        premiumSeasonRewardNodeControllers = new List<SeasonRewardNodeController>();
        seasonRewardCountNodeControllers = new List<SeasonRewardCountNodeController>();

        //initialize node
        for (int counter = 0; counter < regularQuestBaseObjs.Count; counter++)
        {
            QuestBaseObj questBase = regularQuestBaseObjs[counter];
            if (questBase != null)
            {
                // Each node is created as a child of the free content root at that root's position
                // and rotation.
                GameObject seasonRewardNodeObject = Instantiate(freeRewardNodePrefab, freeRewardsContentRoot.transform.position, freeRewardsContentRoot.transform.rotation, freeRewardsContentRoot.transform);
                SeasonRewardNodeController seasonRewardNodeController = seasonRewardNodeObject.GetComponent<SeasonRewardNodeController>();
                // The last argument marks elite nodes locked when the pass is off; free nodes
                // always get false.
                seasonRewardNodeController.SetQuest(this, questBase, currSeasonLevel, seasonLevelClaimSequence, false);
                seasonRewardNodeControllers.Add(seasonRewardNodeController);
                if (seasonLevelClaimSequence < questBase.sequence && currSeasonLevel >= questBase.required)
                {
                    if (minReward > questBase.required)
                    {
                        minReward = questBase.required;
                    }
                    countClaim++;
                }
            }
        }

        for (int counter = 0; counter < premiumQuestBaseObjs.Count; counter++)
        {
            QuestBaseObj questBase = premiumQuestBaseObjs[counter];
            if (questBase != null)
            {
                GameObject seasonRewardNodeObject = Instantiate(eliteRewardNodePrefab, eliteRewardsContentRoot.transform.position, eliteRewardsContentRoot.transform.rotation, eliteRewardsContentRoot.transform);
                SeasonRewardNodeController seasonRewardNodeController = seasonRewardNodeObject.GetComponent<SeasonRewardNodeController>();
                seasonRewardNodeController.SetQuest(this, questBase, premiumLevel, premiumSeasonLevelClaimSequence, !hasPremiumPass);
                premiumSeasonRewardNodeControllers.Add(seasonRewardNodeController);
                if (hasPremiumPass && premiumSeasonLevelClaimSequence < questBase.sequence && premiumLevel >= questBase.required)
                {
                    if (minReward > questBase.required)
                    {
                        minReward = questBase.required;
                    }
                    countClaim++;
                }

                // Count nodes are created only in this loop, so the count row lines up one to one
                // with the elite row.
                GameObject seasonRewardCountNodeObject = Instantiate(sliderCountNodePrefab, sliderCountContentRoot.transform.position, sliderCountContentRoot.transform.rotation, sliderCountContentRoot.transform);
                SeasonRewardCountNodeController seasonRewardCountNodeController = seasonRewardCountNodeObject.GetComponent<SeasonRewardCountNodeController>();
                seasonRewardCountNodeController.SetCount(questBase.required);
                seasonRewardCountNodeControllers.Add(seasonRewardCountNodeController);
            }
        }

        SeasonEntryObj activeSeason = GetCurrentSeasonEntry();
        RefreshSeasonPassImages(activeSeason);
        if (activeSeason != null)
        {
            DateTime endDate = DateUtil.UnixTimeStampToDateTime(activeSeason.endDate);
            DateTime today = DateTime.Now;
            TimeSpan dueTime = endDate - today;
            seasonTimelineText.text = DateUtil.GetDuration(dueTime);
        }
        else
        {
            seasonTimelineText.text = string.Empty;
        }

        // The middle slider runs over node positions. With 50 elite quests and season level 5, max
        // is 49 and value is 4; level 0 stays at 0.
        int maxRequired = premiumQuestBaseObjs.Count - 1;
        int currRequired = currSeasonLevel > 0 ? currSeasonLevel - 1 : 0;

        seasonLevelExpMidSlider.minValue = 0;
        seasonLevelExpMidSlider.maxValue = maxRequired;
        seasonLevelExpMidSlider.value = currRequired;

        // With the pass, the elite level display shows and the purchase prompt is hidden; without
        // it, the free display and the purchase prompt show.
        if (hasPremiumPass) {
            premiumSeasonLevelRoot.SetActive(true);
            premiumSeasonLevelText.text = currSeasonLevel.ToString();
            // Both sliders show season points against the amount needed for the current level; 120
            // of 300 reads "120/300".
            int currExp = accountWallet.AccountStat.seasonPoint;
            int neededExp = AxieDatabaseHelper.GetSeasonExpRequired(currSeasonLevel);
            premiumSeasonLevelExpSlider.minValue = 0;
            premiumSeasonLevelExpSlider.maxValue = neededExp;
            premiumSeasonLevelExpSlider.value = currExp;
            premiumSeasonLevelExpText.text = currExp.ToString() + "/" + neededExp.ToString();

            seasonLevelRoot.SetActive(false);
            purchaseSeasonPassRoot.SetActive(false);
        } else {
            seasonLevelRoot.SetActive(true);
            seasonLevelText.text = currSeasonLevel.ToString();
            int currExp = accountWallet.AccountStat.seasonPoint;
            int neededExp = AxieDatabaseHelper.GetSeasonExpRequired(currSeasonLevel);
            seasonLevelExpSlider.minValue = 0;
            seasonLevelExpSlider.maxValue = neededExp;
            seasonLevelExpSlider.value = currExp;
            seasonLevelExpText.text = currExp.ToString() + "/" + neededExp.ToString();

            premiumSeasonLevelRoot.SetActive(false);
            purchaseSeasonPassRoot.SetActive(true);
        }

        // With claimable rewards, the view scrolls to the lowest claimable requirement; otherwise
        // it scrolls to the current season level.
        if (countClaim > 0)
        {
            seasonRewardNotificationText.text = countClaim.ToString();
            seasonRewardNotificationRoot.SetActive(true);
            seasonRewardClaimQuestRoot.SetActive(true);
            FocusNode(minReward);
        }
        else
        {
            seasonRewardNotificationRoot.SetActive(false);
            seasonRewardClaimQuestRoot.SetActive(false);
            FocusNode(currSeasonLevel);
        }

        // Replaces the data count with the count of nodes showing a claim button.
        currentClaimableSeasonQuestCount = GetDisplayedClaimableSeasonRewardCount();
        SetClaimAllState(currentClaimableSeasonQuestCount > 0);
    }

    /// <summary>
    /// The node index minus range, 3, is clamped to 0..146 and scaled. nodeIndex 10 gives 7, and 7
    /// times 0.006858 is about 0.048; the result is clamped to 0..1.
    /// </summary>
    public void FocusNode(int nodeIndex) {
        int nodeAmount = 150;
        int range = 3;
        float currViewRange = (float)Mathf.Clamp((nodeIndex - range), 0, nodeAmount - 4);
        float scrollValue = Mathf.Clamp(currViewRange * 0.006858f, 0, 1);
        ForceScrollRect(scrollValue);
    }

    public void ForceScrollRect(float posIndex) {
        // Forces layout of freshly instantiated nodes before setting the position, so the position
        // applies to the current content width.
        Canvas.ForceUpdateCanvases();
        scrollRect.horizontalNormalizedPosition = posIndex;
    }

    /// <summary>
    /// Writes the current horizontal scroll position to the console.
    /// </summary>
    public void PrintPosition() {
        Debug.Log(scrollRect.horizontalNormalizedPosition);
    }

    public void ClaimAllSeasonQuests() {
        // Returns before the click sound, so pressing claim-all with nothing to claim stays
        // silent.
        if (currentClaimableSeasonQuestCount <= 0) {
            return;
        }

        MasterAudio.PlaySoundAndForget("ButtonClick");
        CacheClaimAllButtonRefs();
        InlineBusyTarget claimAllTarget = EnsureClaimAllBusyTarget();
        // Fails while a claim-all request is already running; the busy target is shown on the
        // button while it runs.
        if (!lobbyController.TryBeginInlineRequest(ClaimAllSeasonQuestRequestKey, claimAllTarget)) {
            return;
        }
        APIHelper.ClaimAllSeasonQuests(AxieSessionHelper.GetAccountWallet().id, ()=> CheckClaimAllSeasonQuestsResponseAndDisplayObtainedResult());
    }

    public void ClaimQuest(QuestBaseObj questBaseObj) {
        if (questBaseObj != null) {
            // No busy target is passed here; the clicked node shows the busy look instead.
            if (!lobbyController.TryBeginInlineRequest(ClaimSeasonQuestRequestKey, null)) {
                return;
            }

            this.questBaseRef = questBaseObj;
            pendingSeasonRewardNodeController = GetSeasonRewardNodeController(questBaseObj.id);
            if (pendingSeasonRewardNodeController != null) {
                pendingSeasonRewardNodeController.SetClaimBusy(true);
            }
            string accountWalletId = AxieSessionHelper.GetAccountWallet().id;
            string questId = questBaseObj.id;
            APIHelper.ClaimQuest(accountWalletId, questId, () => CheckClaimQuestResponseAndDisplayObtainedResult());
        }
    }

    /// <summary>
    /// Opens the shop directly at the offer for the season pass type.
    /// </summary>
    public void DisplayPurchaseSeasonPass() {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        shopController.DirectShowOfferByType(AxieFormulaHelper.GetSeasonPassType(), 1);
    }

    /// <summary>
    /// On success, the claimable quest types are computed now from session data, before the wallet
    /// reload changes it, and the rewards are held until that reload's callback.
    /// </summary>
    public void CheckClaimAllSeasonQuestsResponseAndDisplayObtainedResult() {
        if (APIHelper.instance.claimAllSeasonQuestsResponse != null && APIHelper.instance.claimAllSeasonQuestsResponse.resultCode.Equals("0")) {
            pendingClaimAllSeasonQuestTypes = GetClaimableSeasonQuestTypes();
            pendingClaimAllSeasonObtainedData = APIHelper.instance.claimAllSeasonQuestsResponse.data;
            APIHelper.GetAccountWallet(AxieSessionHelper.GetAccountWallet().id, true, () => FinalizeClaimAllSeasonRefresh());

        } else {
            lobbyController.EndInlineRequest(ClaimAllSeasonQuestRequestKey);
            lobbyController.DisplayErrorPanel(APIHelper.instance.claimAllSeasonQuestsResponse.resultMessage);
        }
    }

    /// <summary>
    /// Uses the reloaded wallet when its response is complete. Otherwise it applies the held
    /// rewards and claimed types locally and refreshes the season and lobby scopes. Either way the
    /// request ends, any held rewards are shown, and the held data is cleared.
    /// </summary>
    private void FinalizeClaimAllSeasonRefresh() {
        bool hasAccountWalletData = APIHelper.instance.getAccountWalletResponseWrapper != null &&
            APIHelper.instance.getAccountWalletResponseWrapper.resultCode != null &&
            APIHelper.instance.getAccountWalletResponseWrapper.resultCode.Equals("0") &&
            APIHelper.instance.getAccountWalletResponseWrapper.response != null &&
            APIHelper.instance.getAccountWalletResponseWrapper.response.data != null &&
            APIHelper.instance.getAccountWalletResponseWrapper.response.data.getAccountWallet != null;

        if (hasAccountWalletData) {
            lobbyController.SetAccountWalletFullDataAndSyncLobbySilently();
        } else {
            if (pendingClaimAllSeasonObtainedData != null) {
                LobbyMutationHelper.ApplyGenericItemResponse(pendingClaimAllSeasonObtainedData);
            }

            LobbyMutationHelper.ApplyQuestClaims(pendingClaimAllSeasonQuestTypes);
            RefreshSeasonRewardState();
            lobbyController.RefreshUi(
                LobbyUiScope.Header | LobbyUiScope.DailyLogin | LobbyUiScope.Quests | LobbyUiScope.Items | LobbyUiScope.Shop | LobbyUiScope.Forge | LobbyUiScope.Profile,
                false);
        }

        // The request guard stays held until the wallet or local data has been updated.
        lobbyController.EndInlineRequest(ClaimAllSeasonQuestRequestKey);
        if (pendingClaimAllSeasonObtainedData != null) {
            obtainedController.SetObtainedList(pendingClaimAllSeasonObtainedData);
            obtainedController.DisplayObtainedPanel();
        }
        pendingClaimAllSeasonObtainedData = null;
        pendingClaimAllSeasonQuestTypes = null;
    }

    /// <summary>
    /// On success, the rewards and the claim are applied to session data before the season state is
    /// refreshed, so the rebuild reads the new claimed sequence.
    /// </summary>
    public void CheckClaimQuestResponseAndDisplayObtainedResult() {
        if (APIHelper.instance.claimQuestResponse != null && APIHelper.instance.claimQuestResponse.resultCode.Equals("0")) {
            GenericItemResponseData obtainedData = APIHelper.instance.claimQuestResponse.data;
            LobbyMutationHelper.ApplyGenericItemResponse(obtainedData);
            AxieSessionHelper.UpdateAccountQuestClaim(questBaseRef.type);
            // Cleared before the refresh, which may destroy this node while rebuilding the list.
            pendingSeasonRewardNodeController = null;
            RefreshSeasonRewardState();

            lobbyController.RefreshUi(
                LobbyUiScope.Header | LobbyUiScope.DailyLogin | LobbyUiScope.Quests | LobbyUiScope.Items | LobbyUiScope.Shop | LobbyUiScope.Forge | LobbyUiScope.Profile,
                false);
            lobbyController.EndInlineRequest(ClaimSeasonQuestRequestKey);
            obtainedController.SetObtainedList(obtainedData);
            obtainedController.DisplayObtainedPanel();

        } else {
            // On failure, the clicked node's busy state is undone so the claim can be tried again.
            if (pendingSeasonRewardNodeController != null) {
                pendingSeasonRewardNodeController.SetClaimBusy(false);
                pendingSeasonRewardNodeController = null;
            }
            lobbyController.EndInlineRequest(ClaimSeasonQuestRequestKey);
            lobbyController.DisplayErrorPanel(APIHelper.instance.claimQuestResponse?.resultMessage);
        }
    }

    /// <summary>
    /// Returns one entry of the quest type for each reward claimable now, so three claimable free
    /// rewards give three free-type entries. Elite entries are added only with the pass enabled,
    /// and a missing wallet gives an empty list.
    /// </summary>
    private List<string> GetClaimableSeasonQuestTypes() {
        List<string> questTypes = new List<string>();
        AccountWalletObj accountWallet = AxieSessionHelper.GetAccountWallet();
        if (accountWallet == null) {
            return questTypes;
        }

        string seasonQuestType = QuestBaseType.SeasonLevel.ToString();
        int seasonClaimedSequence = AxieSessionHelper.GetSequenceClaimByType(seasonQuestType);
        int seasonProgress = QuestHelper.GetCurrentProgress(seasonQuestType, accountWallet.AccountStat);
        List<QuestBaseObj> seasonQuestList = AxieDatabaseHelper.GetQuestBaseListByType(seasonQuestType);
        if (seasonQuestList != null) {
            foreach (QuestBaseObj questBase in seasonQuestList) {
                if (questBase != null && seasonClaimedSequence < questBase.sequence && seasonProgress >= questBase.required) {
                    questTypes.Add(seasonQuestType);
                }
            }
        }

        string premiumQuestType = QuestBaseType.PremiumSeasonLevel.ToString();
        int premiumClaimedSequence = AxieSessionHelper.GetSequenceClaimByType(premiumQuestType);
        int premiumProgress = QuestHelper.GetCurrentProgress(premiumQuestType, accountWallet.AccountStat);
        if (accountWallet.AccountStat.seasonPassEnabled > 0) {
            List<QuestBaseObj> premiumQuestList = AxieDatabaseHelper.GetQuestBaseListByType(premiumQuestType);
            if (premiumQuestList != null) {
                foreach (QuestBaseObj questBase in premiumQuestList) {
                    if (questBase != null && premiumClaimedSequence < questBase.sequence && premiumProgress >= questBase.required) {
                        questTypes.Add(premiumQuestType);
                    }
                }
            }
        }

        return questTypes;
    }
}
