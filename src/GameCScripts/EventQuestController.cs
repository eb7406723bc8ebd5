/*
 * Drives the lobby's event quest panel. It fetches the campaign's quest list, then the account's
 * progression status, records which quests are claimed, and rebuilds one node per enabled quest
 * from a template under the scroll content. InitializeEventQuestEntry starts the chain.
 * CheckProgressionQuestsResponse stores the quests and asks for the status.
 * CheckProgressionStatusResponse stores the status, updates the lobby entry's visibility and
 * claimable count, and redraws the list when the panel is open. Claims go through the lobby
 * controller's inline request guard, and their reply updates the claimed set, the lobby views and
 * the reward popup; progressionStatus, claimedQuestIds and campaignId are shared by all these
 * steps.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EventQuestController : MonoBehaviour
{
    /// <summary>
    /// ClaimQuest does nothing while TryBeginInlineRequest refuses this key, and
    /// CheckClaimProgressionQuestResponse releases it as its first step, before any early return.
    /// </summary>
    private const string ClaimProgressionQuestRequestKey = "progression-quest.claim";
    /// <summary>
    /// Every spawned node gets this name, and EnsureReferences looks for it under the content root
    /// to find the template.
    /// </summary>
    private const string TemplateName = "EventQuestNode";

    public AxieLobbyController lobbyController;
    public GameObject eventQuestPanel;
    public TextMeshProUGUI dayText;
    public ScrollRect scrollRect;
    public Transform contentRoot;
    public GameObject questNodeTemplate;

    // Empty asks the server for its running campaign; the id it answers with is used from then on.
    public string campaignId = "";
    public string emptyDataText = "No gem quests available.";

    /// <summary>
    /// Null until a status reply succeeds, and reset to null by a failed one. While it is null no
    /// quest counts as unlocked and the lobby entry is hidden.
    /// </summary>
    private ProgressionQuestStatusData progressionStatus;
    /// <summary>
    /// Ids of quests known to be claimed. It is filled from claim states and successful claims, and
    /// emptied only when a good status reply arrives.
    /// </summary>
    private readonly HashSet<string> claimedQuestIds = new HashSet<string>();
    /// <summary>
    /// Nodes made for the current list. They are destroyed on each redraw, so rows never pile up.
    /// </summary>
    private readonly List<GameObject> spawnedNodes = new List<GameObject>();
    /// <summary>
    /// Set while the quest-then-status fetch chain runs, and cleared by whichever reply ends the
    /// chain, so a second start is ignored.
    /// </summary>
    private bool loadingQuests;
    /// <summary>
    /// Keeps the close button from gaining another listener each time the panel opens.
    /// </summary>
    private bool listenersBound;

    public void SetLobbyController(AxieLobbyController controller)
    {
        lobbyController = controller;
    }

    /// <summary>
    /// Starts the two-step fetch: quests first, then the status from their callback. A call made
    /// while the chain is running returns at once, so repeated calls do not stack requests.
    /// </summary>
    public void InitializeEventQuestEntry()
    {
        if (loadingQuests)
        {
            return;
        }

        loadingQuests = true;
        APIHelper.GetProgressionQuests(campaignId, CheckProgressionQuestsResponse);
    }

    /// <summary>
    /// Quest list reply. On failure (no reply, no result code, or a code other than "0") the chain
    /// stops here and the status is cleared, which hides the entry. On success loadingQuests stays
    /// set until the status reply arrives.
    /// </summary>
    public void CheckProgressionQuestsResponse()
    {
        ProgressionQuestsResponse response = APIHelper.instance.progressionQuestsResponse;
        if (response == null || response.resultCode == null || !response.resultCode.Equals("0"))
        {
            loadingQuests = false;
            progressionStatus = null;
            RefreshEntryState();
            return;
        }

        // An empty or missing id in the reply leaves campaignId as it is, so a known id is never
        // blanked by a reply.
        if (!string.IsNullOrEmpty(response.campaignId))
        {
            campaignId = response.campaignId;
        }
        AxieDatabaseHelper.SetProgressionCampaignQuestList(response.quests);

        // The status is asked for the id just adopted, so its claim states belong to the quest
        // list stored above.
        APIHelper.GetProgressionStatus(AxieSessionHelper.GetAccountWallet().id, campaignId, CheckProgressionStatusResponse);
    }

    /// <summary>
    /// Status reply, which ends the fetch chain, so loadingQuests is cleared first whatever the
    /// outcome.
    /// </summary>
    public void CheckProgressionStatusResponse()
    {
        loadingQuests = false;

        ProgressionQuestStatusResponse response = APIHelper.instance.progressionQuestStatusResponse;
        if (response != null && response.resultCode != null && response.resultCode.Equals("0") && response.data != null)
        {
            progressionStatus = response.data;
            // Claim states are rebuilt from this reply alone, so an id marked claimed locally but
            // absent from the reply is dropped.
            claimedQuestIds.Clear();
            ApplyClaimStates(response.data.quests);
        }
        else
        {
            // A failed reply keeps the claimed set but nulls the status, so every quest reads as
            // locked and the entry is hidden.
            progressionStatus = null;
        }

        RefreshEntryState();
        // The list is redrawn only while the panel is open; otherwise DisplayEventQuestPanel draws
        // it when the panel opens.
        if (IsPanelVisible())
        {
            RefreshQuestList();
        }
    }

    /// <summary>
    /// Recomputes the lobby badge and the open list without fetching. Fulfilment is read from the
    /// session wallet on each check, so changed stats show up here.
    /// </summary>
    public void RefreshProgressionQuestEntryNotification()
    {
        if (lobbyController != null)
        {
            lobbyController.SetProgressionQuestClaimableCount(GetClaimableQuestCount());
        }

        if (IsPanelVisible())
        {
            RefreshQuestList();
        }
    }

    /// <summary>
    /// With no status yet, opening starts the fetch and draws at once from what is cached, which
    /// may be the empty-state node. The status reply redraws the list when it arrives, because the
    /// panel is shown by then.
    /// </summary>
    public void DisplayEventQuestPanel()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        EnsureReferences();
        BindListeners();
        if (progressionStatus == null)
        {
            InitializeEventQuestEntry();
        }

        RefreshQuestList();
        LobbyUiTransitionUtility.Show(eventQuestPanel);
        // Scrolling is reset only after the nodes exist and the panel is shown, so the forced
        // layout pass measures the new content.
        ResetScrollPosition();
    }

    public void CloseEventQuestPanel()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        HideEventQuestPanel();
    }

    /// <summary>
    /// Same as CloseEventQuestPanel, but without the click sound.
    /// </summary>
    public void HideEventQuestPanel()
    {
        EnsureReferences();
        LobbyUiTransitionUtility.Hide(eventQuestPanel);
    }

    /// <summary>
    /// Claimability is checked again at click time, because the node's buttons reflect the state
    /// when the node was drawn.
    /// </summary>
    private void ClaimQuest(ProgressionCampaignQuestObj quest)
    {
        if (quest == null || !IsQuestClaimable(quest))
        {
            return;
        }

        if (!lobbyController.TryBeginInlineRequest(ClaimProgressionQuestRequestKey))
        {
            return;
        }

        MasterAudio.PlaySoundAndForget("ButtonClick");
        // The callback captures the quest, so the reply handler knows which id to mark claimed and
        // which rewards to fall back on.
        APIHelper.ClaimProgressionQuest(AxieSessionHelper.GetAccountWallet().id, quest.id, () => CheckClaimProgressionQuestResponse(quest));
    }

    /// <summary>
    /// On failure it shows the server's message, or a fixed text when there is no reply, and marks
    /// nothing claimed.
    /// </summary>
    private void CheckClaimProgressionQuestResponse(ProgressionCampaignQuestObj quest)
    {
        lobbyController.EndInlineRequest(ClaimProgressionQuestRequestKey);

        ProgressionClaimResponse response = APIHelper.instance.progressionClaimResponse;
        if (response == null || response.resultCode == null || !response.resultCode.Equals("0"))
        {
            lobbyController.DisplayErrorPanel(response != null ? response.resultMessage : "Unable to claim the quest reward.", false);
            return;
        }

        // The clicked quest is marked claimed first. The reply's claim states may then add or
        // remove other ids, this one included.
        claimedQuestIds.Add(quest.id);
        ApplyClaimStates(response.quests);

        if (response.data != null)
        {
            // The reply's item data is applied before the header, items, shop, forge and profile
            // views are refreshed to show it.
            LobbyMutationHelper.ApplyGenericItemResponse(response.data);
            lobbyController.RefreshUi(LobbyUiScope.Header | LobbyUiScope.Items | LobbyUiScope.Shop | LobbyUiScope.Forge | LobbyUiScope.Profile, false);
        }

        RefreshEntryState();
        if (IsPanelVisible())
        {
            RefreshQuestList();
        }

        // The rewards shown come from the reply. When it lists none, the quest's own reward bundle
        // is shown instead.
        List<ProgressionRewardBundleObj> rewards = response.GetRewardBundleList();
        if (rewards.Count <= 0)
        {
            rewards = quest.GetRewardBundle();
        }
        lobbyController.obtainedController.SetProgressionRewardList(rewards);
        lobbyController.obtainedController.DisplayObtainedPanel();
    }

    /// <summary>
    /// Go button handler. It closes the open lobby panels and starts guidance to the quest's
    /// ctaTarget, and does nothing for a quest without a target, for which the button is hidden
    /// anyway.
    /// </summary>
    private void StartQuestGuidance(ProgressionCampaignQuestObj quest)
    {
        if (quest == null || string.IsNullOrEmpty(quest.ctaTarget))
        {
            return;
        }

        MasterAudio.PlaySoundAndForget("ButtonClick");
        lobbyController.HideOpenPanelsForGuidance();
        lobbyController.GetQuestGuidanceController().StartGuidance(quest.ctaTarget);
    }

    /// <summary>
    /// Merges claim states into claimedQuestIds: a claimed state adds the id, an unclaimed one
    /// removes it, and null entries or blank ids are skipped. Example: set {a} with states [b
    /// claimed, a unclaimed] becomes {b}. A null array changes nothing.
    /// </summary>
    private void ApplyClaimStates(ProgressionQuestClaimStateObj[] claimStates)
    {
        if (claimStates == null)
        {
            return;
        }

        for (int i = 0; i < claimStates.Length; i++)
        {
            ProgressionQuestClaimStateObj claimState = claimStates[i];
            if (claimState == null || string.IsNullOrEmpty(claimState.campaignQuestId))
            {
                continue;
            }

            if (claimState.isClaimed)
            {
                claimedQuestIds.Add(claimState.campaignQuestId);
            }
            else
            {
                claimedQuestIds.Remove(claimState.campaignQuestId);
            }
        }
    }

    /// <summary>
    /// The entry is visible only when the status has either enabled flag and at least one enabled
    /// quest is unclaimed; locked or unfulfilled quests still count. The claimable count is sent in
    /// both cases, and nothing happens without a lobby controller.
    /// </summary>
    private void RefreshEntryState()
    {
        if (lobbyController == null)
        {
            return;
        }

        bool visible = false;
        if (progressionStatus != null && (progressionStatus.enabled || progressionStatus.isEnabled))
        {
            List<ProgressionCampaignQuestObj> quests = GetCampaignQuests();
            for (int i = 0; i < quests.Count; i++)
            {
                if (!IsQuestClaimed(quests[i]))
                {
                    visible = true;
                    break;
                }
            }
        }

        lobbyController.SetProgressionQuestEntryState(visible, GetClaimableQuestCount());
    }

    /// <summary>
    /// Returns the enabled quests of the current campaign in stored order. The list is always new
    /// and is empty when campaignId is blank or nothing is stored, so callers loop without null
    /// checks.
    /// </summary>
    private List<ProgressionCampaignQuestObj> GetCampaignQuests()
    {
        List<ProgressionCampaignQuestObj> quests = new List<ProgressionCampaignQuestObj>();
        if (string.IsNullOrEmpty(campaignId))
        {
            return quests;
        }

        List<ProgressionCampaignQuestObj> campaignQuests = AxieDatabaseHelper.GetProgressionQuestListByCampaignId(campaignId);
        if (campaignQuests == null)
        {
            return quests;
        }

        for (int i = 0; i < campaignQuests.Count; i++)
        {
            // isEnabled is numeric: any positive value counts as enabled, and null entries are
            // dropped.
            if (campaignQuests[i] != null && campaignQuests[i].isEnabled > 0)
            {
                quests.Add(campaignQuests[i]);
            }
        }

        return quests;
    }

    private int GetClaimableQuestCount()
    {
        int count = 0;
        List<ProgressionCampaignQuestObj> quests = GetCampaignQuests();
        for (int i = 0; i < quests.Count; i++)
        {
            if (IsQuestClaimable(quests[i]))
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// Claimed means listed in claimedQuestIds. The server's view reaches this set only through
    /// status and claim replies.
    /// </summary>
    private bool IsQuestClaimed(ProgressionCampaignQuestObj quest)
    {
        return claimedQuestIds.Contains(quest.id);
    }

    /// <summary>
    /// A quest is unlocked when its day is not past the status's unlockedDay; for example,
    /// unlockedDay 3 opens every day up to 3. With no status, nothing is unlocked.
    /// </summary>
    private bool IsQuestUnlocked(ProgressionCampaignQuestObj quest)
    {
        return progressionStatus != null && quest.day <= progressionStatus.unlockedDay;
    }

    /// <summary>
    /// Each call judges fulfilment from the session wallet's account stats; with no wallet, nothing
    /// is fulfilled.
    /// </summary>
    private bool IsQuestFulfilled(ProgressionCampaignQuestObj quest)
    {
        AccountWalletObj accountWallet = AxieSessionHelper.GetAccountWallet();
        return accountWallet != null && QuestHelper.IsEventQuestFulfilled(quest, accountWallet.AccountStat);
    }

    /// <summary>
    /// Claimable requires all three conditions. The same test gates the Claim button, the badge
    /// count and ClaimQuest.
    /// </summary>
    private bool IsQuestClaimable(ProgressionCampaignQuestObj quest)
    {
        return !IsQuestClaimed(quest) && IsQuestUnlocked(quest) && IsQuestFulfilled(quest);
    }

    /// <summary>
    /// Uses activeSelf, so the panel counts as open from its own flag alone, whatever its parents'
    /// state.
    /// </summary>
    private bool IsPanelVisible()
    {
        return eventQuestPanel != null && eventQuestPanel.activeSelf;
    }

    /// <summary>
    /// Rebuilds the list from scratch. Old nodes are destroyed and the day label is set (blank
    /// without a status). Then it spawns either one node per enabled quest or a single empty-state
    /// node.
    /// </summary>
    private void RefreshQuestList()
    {
        EnsureReferences();
        ClearSpawnedNodes();

        if (dayText != null)
        {
            dayText.text = progressionStatus != null ? "Day " + progressionStatus.currentDay : "";
        }

        List<ProgressionCampaignQuestObj> quests = GetCampaignQuests();
        if (quests.Count <= 0)
        {
            // The empty state reuses the quest template: the title holds emptyDataText, the other
            // texts are blanked, and every button and badge is hidden.
            GameObject emptyNode = CreateNode();
            if (emptyNode != null)
            {
                SetNodeText(emptyNode, "Text_Title", emptyDataText);
                SetNodeText(emptyNode, "Text_Description", "");
                SetNodeText(emptyNode, "Text_Progress", "");
                SetNodeText(emptyNode, "Text_Reward", "");
                SetChildActive(emptyNode, "Button_Claim", false);
                SetChildActive(emptyNode, "Button_Go", false);
                SetChildActive(emptyNode, "Claimed", false);
                SetChildActive(emptyNode, "Locked", false);
                emptyNode.SetActive(true);
                spawnedNodes.Add(emptyNode);
            }
            return;
        }

        for (int i = 0; i < quests.Count; i++)
        {
            CreateQuestNode(quests[i]);
        }
    }

    private void CreateQuestNode(ProgressionCampaignQuestObj quest)
    {
        GameObject node = CreateNode();
        if (node == null)
        {
            return;
        }

        bool claimed = IsQuestClaimed(quest);
        bool unlocked = IsQuestUnlocked(quest);
        bool fulfilled = IsQuestFulfilled(quest);

        SetNodeText(node, "Text_Title", quest.title);
        SetNodeText(node, "Text_Description", quest.description);
        SetNodeText(node, "Text_Progress", GetProgressText(quest));
        SetNodeText(node, "Text_Reward", GetRewardText(quest));

        // At most one state shows: Claimed once claimed; Locked when unclaimed and locked; Claim
        // when unlocked and fulfilled; Go when unlocked, unfulfilled and a ctaTarget exists. An
        // unlocked, unfulfilled quest without a target shows none of them.
        SetChildActive(node, "Claimed", claimed);
        SetChildActive(node, "Locked", !claimed && !unlocked);
        SetChildActive(node, "Button_Claim", !claimed && unlocked && fulfilled);
        SetChildActive(node, "Button_Go", !claimed && unlocked && !fulfilled && !string.IsNullOrEmpty(quest.ctaTarget));
        // Both buttons are bound even while hidden, and each click checks the quest's state again.
        BindNodeButton(node, "Button_Claim", () => ClaimQuest(quest));
        BindNodeButton(node, "Button_Go", () => StartQuestGuidance(quest));

        node.SetActive(true);
        spawnedNodes.Add(node);
    }

    /// <summary>
    /// Only the first requirement is shown, capped at its target: progress 7 against value 5 reads
    /// "5/5". A quest with no requirements gives an empty text, and without a wallet the progress
    /// is read with null stats.
    /// </summary>
    private string GetProgressText(ProgressionCampaignQuestObj quest)
    {
        List<ProgressionQuestRequirementObj> requirements = quest.GetRequirements();
        if (requirements.Count <= 0)
        {
            return "";
        }

        AccountWalletObj accountWallet = AxieSessionHelper.GetAccountWallet();
        ProgressionQuestRequirementObj requirement = requirements[0];
        int progress = QuestHelper.GetCurrentEventQuestProgress(requirement.field, accountWallet != null ? accountWallet.AccountStat : null);
        return Mathf.Min(progress, requirement.value) + "/" + requirement.value;
    }

    /// <summary>
    /// Only positive quantities are listed, as "quantity key" joined by commas: quantities 50 and 2
    /// with keys A and B give "50 A, 2 B". The text is empty when no reward qualifies.
    /// </summary>
    private string GetRewardText(ProgressionCampaignQuestObj quest)
    {
        List<ProgressionRewardBundleObj> rewards = quest.GetRewardBundle();
        List<string> rewardTexts = new List<string>();
        for (int i = 0; i < rewards.Count; i++)
        {
            if (rewards[i] != null && rewards[i].quantity > 0)
            {
                rewardTexts.Add(rewards[i].quantity + " " + rewards[i].key);
            }
        }

        return string.Join(", ", rewardTexts.ToArray());
    }

    /// <summary>
    /// Returns null when the template or the content root is missing, and callers then skip the
    /// node. Clones copy the template's inactive state, so they stay hidden until they are filled
    /// and activated.
    /// </summary>
    private GameObject CreateNode()
    {
        if (questNodeTemplate == null || contentRoot == null)
        {
            return null;
        }

        GameObject node = Instantiate(questNodeTemplate, contentRoot);
        node.name = TemplateName;
        return node;
    }

    /// <summary>
    /// The null check skips nodes that are already destroyed. The template sits in the same content
    /// root, so it is deactivated here to keep it out of the list.
    /// </summary>
    private void ClearSpawnedNodes()
    {
        for (int i = 0; i < spawnedNodes.Count; i++)
        {
            if (spawnedNodes[i] != null)
            {
                Destroy(spawnedNodes[i]);
            }
        }

        spawnedNodes.Clear();

        if (questNodeTemplate != null)
        {
            questNodeTemplate.SetActive(false);
        }
    }

    /// <summary>
    /// Children are found by name at any depth under the node. A missing child or text component is
    /// skipped without error.
    /// </summary>
    private void SetNodeText(GameObject node, string childName, string value)
    {
        Transform target = FindChild(node.transform, childName);
        TextMeshProUGUI text = target != null ? target.GetComponent<TextMeshProUGUI>() : null;
        if (text != null)
        {
            text.text = value;
        }
    }

    private void SetChildActive(GameObject node, string childName, bool active)
    {
        Transform target = FindChild(node.transform, childName);
        if (target != null)
        {
            target.gameObject.SetActive(active);
        }
    }

    /// <summary>
    /// Runtime listeners are cleared first, so each bind leaves exactly one runtime action on the
    /// button.
    /// </summary>
    private void BindNodeButton(GameObject node, string childName, UnityEngine.Events.UnityAction action)
    {
        Transform target = FindChild(node.transform, childName);
        Button button = target != null ? target.GetComponent<Button>() : null;
        if (button != null)
        {
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(action);
        }
    }

    /// <summary>
    /// Forces the canvas and layout to update at once, so the content's new size is known before
    /// scrolling. A vertical position of 1 is the top.
    /// </summary>
    private void ResetScrollPosition()
    {
        if (scrollRect == null)
        {
            return;
        }

        Canvas.ForceUpdateCanvases();
        if (scrollRect.content != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(scrollRect.content);
        }

        scrollRect.verticalNormalizedPosition = 1f;
    }

    /// <summary>
    /// Fills references left unset in the inspector. The panel defaults to this object, the day
    /// label and content are found by name, and the scroll rect search includes inactive children.
    /// The template is the child named EventQuestNode, or else the content's first child.
    /// </summary>
    private void EnsureReferences()
    {
        if (eventQuestPanel == null)
        {
            eventQuestPanel = gameObject;
        }

        if (dayText == null)
        {
            Transform day = FindChild(transform, "Text_Day");
            dayText = day != null ? day.GetComponent<TextMeshProUGUI>() : null;
        }

        if (scrollRect == null)
        {
            scrollRect = GetComponentInChildren<ScrollRect>(true);
        }

        if (contentRoot == null)
        {
            contentRoot = scrollRect != null && scrollRect.content != null ? scrollRect.content : FindChild(transform, "Content");
        }

        // When there is no template and content is empty, nothing is assigned, so CreateNode
        // returns null and no rows appear.
        if (questNodeTemplate == null && contentRoot != null && contentRoot.childCount > 0)
        {
            Transform template = FindChild(contentRoot, TemplateName);
            questNodeTemplate = template != null ? template.gameObject : contentRoot.GetChild(0).gameObject;
            questNodeTemplate.SetActive(false);
        }
    }

    /// <summary>
    /// Binds only once per component; a missing close button is skipped but still counts as bound.
    /// </summary>
    private void BindListeners()
    {
        if (listenersBound)
        {
            return;
        }

        Transform closeTransform = FindChild(transform, "Button_Close");
        Button closeButton = closeTransform != null ? closeTransform.GetComponent<Button>() : null;
        if (closeButton != null)
        {
            closeButton.onClick.AddListener(CloseEventQuestPanel);
        }

        listenersBound = true;
    }

    /// <summary>
    /// Depth-first search by exact name: the root is checked first, then children in order,
    /// returning the first match. A null root gives null.
    /// </summary>
    private Transform FindChild(Transform root, string childName)
    {
        if (root == null)
        {
            return null;
        }

        if (root.name == childName)
        {
            return root;
        }

        for (int i = 0; i < root.childCount; i++)
        {
            Transform found = FindChild(root.GetChild(i), childName);
            if (found != null)
            {
                return found;
            }
        }

        return null;
    }
}
