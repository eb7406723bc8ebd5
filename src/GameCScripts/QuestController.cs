/*
 * Drives the lobby's quest panel and works out which quests the player can claim right now.
 * InitializeQuest destroys and rebuilds one node per quest that is next in line for its type.
 * FilterListBasedOnIndex shows only the selected category and only today's or this week's entries.
 * RefreshClaimableCount then updates the per-category badges, the lobby badge and the claim-all
 * button. ClaimQuest and ClaimAllQuests start a keyed inline request on the lobby controller, and
 * their API callbacks apply the result and refresh the panel. The pending fields carry state from
 * each request to its callback.
 */
using DarkTonic.MasterAudio;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;
using System;
using UnityEngine.SceneManagement;

public class QuestController : MonoBehaviour
{
    /// <summary>
    /// Request keys given to the lobby controller when an inline request starts and ends. The
    /// single and claim-all claims use different keys, so each is started and ended separately.
    /// </summary>
    private const string ClaimAllQuestsRequestKey = "quest.claim-all";
    private const string ClaimQuestRequestKey = "quest.claim";

    public GameObject questPanel;
    public GameObject questNotificationRoot;
    public TextMeshProUGUI questNotificationText; 
    public AxieLobbyController lobbyController;
    public ObtainedController obtainedController;

    //Quest List
    public GameObject questListContentRoot; //For UI enablment
    public VerticalLayoutGroup verticalLayoutGroup; //For UI enablement
    public ContentSizeFitter contentSizeFitter; //For UI enablement
    public CanvasGroup claimAllCanvasGroup;
    /// <summary>
    /// Label shown on the claim-all button when it is idle. CacheClaimAllButtonRefs fills it from
    /// the label it finds, and SetClaimAllState writes it back.
    /// </summary>
    public string claimAllDefaultText = string.Empty;

    /// <summary>
    /// The six arrays are indexed by quest category index. Each must have at least as many entries
    /// as the database has categories, because RefreshClaimableCount and SelectFilterIndex index
    /// them directly.
    /// </summary>
    public GameObject[] filterCategoryFocusedObjects;
    public GameObject[] filterCategoryUnfocusedObjects;
    public GameObject[] claimableCountFocusedRootObjects;
    public TextMeshProUGUI[] claimableCountFocusedTexts;
    public GameObject[] claimableCountUnfocusedRootObjects;
    public TextMeshProUGUI[] claimableCountUnfocusedTexts;

    public List<QuestNodeController> questNodeControllers;
    /// <summary>
    /// Category index of the filter tab that is open. FilterListBasedOnIndex compares each node's
    /// category index against it, and RefreshTimer receives it.
    /// </summary>
    public int selectedFilterIndex;
    /// <summary>
    /// Total from the last RefreshClaimableCount. A value of zero or less disables the claim-all
    /// button and makes ClaimAllQuests return early.
    /// </summary>
    public int currentClaimableQuestCount;
    private int[] claimableQuestCountsByCategory;

    public GameObject timerNode;
    public TextMeshProUGUI timerText;

    public GameObject emptyNode;

    public GameObject questNodePrefab;

    public QuestBaseObj questBaseRef;
    /// <summary>
    /// Set by CheckClaimAllQuestsResponseAndDisplayObtainedResult, read by
    /// FinalizeClaimAllQuestRefresh once the wallet reload returns, then cleared to null.
    /// </summary>
    private GenericItemResponseData pendingClaimAllObtainedData;
    private List<string> pendingClaimAllQuestTypes;
    /// <summary>
    /// Node whose claim button was put in its busy state by ClaimQuest. It is kept so the failure
    /// path can turn that state off again.
    /// </summary>
    private QuestNodeController pendingQuestNodeController;
    public TextMeshProUGUI claimAllButtonText;

    /// <summary>
    /// Looks up the claim-all label only when none is assigned. It prefers the label under the
    /// first Selectable in the group and otherwise takes any label in the group. It stores that
    /// label's text as the default once a label is found. If the label was assigned beforehand, the
    /// default text is left as it was.
    /// </summary>
    private void CacheClaimAllButtonRefs() {
        if(claimAllCanvasGroup == null) {
            return;
        }
        if(claimAllButtonText == null) {
            var selectable = claimAllCanvasGroup.GetComponentInChildren<Selectable>(true);
            if(selectable != null) {
                claimAllButtonText = selectable.GetComponentInChildren<TextMeshProUGUI>(true);
            }
            if(claimAllButtonText == null) {
                claimAllButtonText = claimAllCanvasGroup.GetComponentInChildren<TextMeshProUGUI>(true);
            }
            if(claimAllButtonText != null) {
                claimAllDefaultText = claimAllButtonText.text;
            }
        }
    }

    /// <summary>
    /// Gets the busy target for the claim-all button, with "..." as its busy text, and raises its
    /// busy alpha to 0.95. It may return null, and callers check for that.
    /// </summary>
    private InlineBusyTarget EnsureClaimAllBusyTarget() {
        InlineBusyTarget target = LobbyBusyButtonUtility.Prepare(claimAllCanvasGroup, "...", claimAllButtonText);
        if(target != null) {
            target.busyAlpha = 0.95f;
        }
        return target;
    }

    public void DisplayQuestPanel(){
        MasterAudio.PlaySoundAndForget("ButtonClick");
        // Rebuilds the quest list first if the Quests scope was marked dirty, so the filter runs
        // on current nodes and not on ones left from before.
        if (lobbyController.HasDirtyScope(LobbyUiScope.Quests)) {
            lobbyController.RefreshUi(LobbyUiScope.Quests, true);
        }
        FilterListBasedOnIndex();
        LobbyUiTransitionUtility.Show(questPanel);
    }

    public void CloseQuestPanel(){
        MasterAudio.PlaySoundAndForget("ButtonClick");
        HideQuestPanel();
    }

    public void HideQuestPanel() {
        LobbyUiTransitionUtility.Hide(questPanel);
    }

    /// <summary>
    /// Full rebuild: old nodes are destroyed before new ones are created, so the list never holds
    /// both sets.
    /// </summary>
    public void InitializeQuest(){
        RemoveAllNodes();
        InitializeQuestList();
    }

    public void RefreshNotificationOnly(){
        RefreshNotificationOnly(false);
    }

    /// <summary>
    /// Recomputes claimable quests without creating any nodes, for use when the panel is closed.
    /// With no wallet it passes an empty list, which clears the badges.
    /// </summary>
    public void RefreshNotificationOnly(bool preserveExistingBadgeWhenZero){
        AccountWalletObj accountWalletObj = AxieSessionHelper.GetAccountWallet();
        if(accountWalletObj == null){
            RefreshClaimableCount(new List<QuestBaseObj>(), preserveExistingBadgeWhenZero);
            return;
        }
        AccountStatObj accountStatObj = accountWalletObj.AccountStat;

        List<string> questTypeList = AxieDatabaseHelper.GetQuestTypes();
        List<QuestBaseObj> claimableQuestBaseObjList = new List<QuestBaseObj>();

        var currentDate = DateTime.UtcNow;
        int currentDayIndex = DateUtil.GetDayOfWeek(currentDate);
        int currentWeekIndex = DateUtil.GetFullWeekOfMonth(currentDate);

        // The login-streak and season-level quest types are excluded here, as they are in
        // InitializeQuestList and GetClaimableQuestTypes.
        foreach(string questType in questTypeList){
            if(questType.Equals(QuestBaseType.DailyLoginStreak.ToString())
            || questType.Equals(QuestBaseType.SeasonLevel.ToString())
            || questType.Equals(QuestBaseType.PremiumSeasonLevel.ToString())){
                continue;
            }

            // Only the entry whose sequence is one past the last claimed one is a candidate. For
            // example, if sequence 2 was claimed, only entries with sequence 3 are considered.
            int nextClaimSequenceIndex = AxieSessionHelper.GetSequenceClaimByType(questType) + 1;
            List<QuestBaseObj> questBaseList = AxieDatabaseHelper.GetQuestBaseListByType(questType);
            int currentProgress = QuestHelper.GetCurrentProgress(questType, accountStatObj);

            for(int questBaseListIndex = 0; questBaseListIndex < questBaseList.Count; questBaseListIndex++){
                QuestBaseObj questObj = questBaseList[questBaseListIndex];
                if(questObj == null || questObj.sequence != nextClaimSequenceIndex){
                    continue;
                }

                bool isCurrentIndex = true;
                if(questObj.category.Equals("Daily") && questObj.index != currentDayIndex){
                    isCurrentIndex = false;
                }
                else if(questObj.category.Equals("Weekly") && questObj.index != currentWeekIndex){
                    isCurrentIndex = false;
                }

                // The first entry with the matching sequence decides the result for the type. If
                // it is for another day or week, or progress is below required, the type adds
                // nothing and no later entry is checked. With progress 7 and required 5, the entry
                // is added.
                if(!isCurrentIndex || currentProgress < questObj.required){
                    break;
                }

                claimableQuestBaseObjList.Add(questObj);
                break;
            }
        }
        RefreshClaimableCount(claimableQuestBaseObjList, preserveExistingBadgeWhenZero);
    }

    public void RefreshClaimableCount(List<QuestBaseObj> claimableQuests){
        RefreshClaimableCount(claimableQuests, false);
    }

    /// <summary>
    /// Counts the given quests per category, but Daily and Weekly ones count only when their index
    /// matches the current day or week. The counts then switch each category badge on, with its
    /// number, or off. The local array replaces the field of the same name only after every badge
    /// has been set.
    /// </summary>
    private void RefreshClaimableCount(List<QuestBaseObj> claimableQuests, bool preserveExistingBadgeWhenZero){
        int totalClaimableQuest = 0;
        // Sized by the database category count, so the badge loop below covers every category,
        // including ones that have no quests.
        int[] claimableQuestCountsByCategory = new int[AxieDatabaseHelper.GetQuestCategoryListCount()];
        var currentDate = DateTime.UtcNow;
        int currentDayIndex = DateUtil.GetDayOfWeek(currentDate);
        int currentWeekIndex = DateUtil.GetFullWeekOfMonth(currentDate);

        foreach(QuestBaseObj questObj in claimableQuests){
            int categoryIndex = AxieDatabaseHelper.GetQuestCategoryIndexByName(questObj.category);
            // Example: two Daily quests, one with today's index and one with yesterday's, plus one
            // quest in another category. The Daily category gets 1, the other category gets 1, and
            // the total is 2.
            if(questObj.category.Equals("Daily")){
                if(questObj.index == currentDayIndex){
                    claimableQuestCountsByCategory[categoryIndex]++;
                    totalClaimableQuest++;
                }
            }
            else if(questObj.category.Equals("Weekly")){
                if(questObj.index == currentWeekIndex){
                    claimableQuestCountsByCategory[categoryIndex]++;
                    totalClaimableQuest++;
                }
            }
            else{
                claimableQuestCountsByCategory[categoryIndex]++;
                totalClaimableQuest++;
            }
        }

        for(int index = 0; index < claimableQuestCountsByCategory.Length; index++) {
            int count = claimableQuestCountsByCategory[index];
            if(count > 0) {
                claimableCountFocusedRootObjects[index].SetActive(true);
                this.claimableCountFocusedTexts[index].text = count.ToString();
                claimableCountUnfocusedRootObjects[index].SetActive(true);
                this.claimableCountUnfocusedTexts[index].text = count.ToString();
            } else {
                claimableCountFocusedRootObjects[index].SetActive(false);
                claimableCountUnfocusedRootObjects[index].SetActive(false);
            }
        }

        this.claimableQuestCountsByCategory = claimableQuestCountsByCategory;
        currentClaimableQuestCount = totalClaimableQuest;    

        // When the total is zero and preserveExistingBadgeWhenZero is true, the lobby badge keeps
        // whatever state and text it already had.
        if(totalClaimableQuest > 0) {
            questNotificationText.text = totalClaimableQuest.ToString();
            questNotificationRoot.SetActive(true);
        } else if(!preserveExistingBadgeWhenZero) {
            questNotificationRoot.SetActive(false);
        }

        RefreshClaimAllState();
    }

    private void RefreshClaimAllState() {
        SetClaimAllState(currentClaimableQuestCount > 0);
    }

    /// <summary>
    /// Applies the idle look of the claim-all button: full alpha and clickable when something can
    /// be claimed, alpha 0.8 and not clickable otherwise. The button object is always switched on,
    /// even when there is nothing to claim.
    /// </summary>
    private void SetClaimAllState(bool canClaim) {
        if(claimAllCanvasGroup == null) {
            return;
        }

        CacheClaimAllButtonRefs();
        if(!claimAllCanvasGroup.gameObject.activeSelf) {
            claimAllCanvasGroup.gameObject.SetActive(true);
        }

        InlineBusyTarget target = EnsureClaimAllBusyTarget();
        bool interactable = canClaim;
        float idleAlpha = canClaim ? 1f : 0.8f;
        // Falls back to the label's current text when no default has been recorded.
        string idleText = string.IsNullOrEmpty(claimAllDefaultText) && claimAllButtonText != null
            ? claimAllButtonText.text
            : claimAllDefaultText;
        Color idleColor = claimAllButtonText != null ? claimAllButtonText.color : Color.white;
        // While a claim-all request is in flight, the idle values go to the busy target instead of
        // the canvas group, so the busy display is not overwritten. The method returns before the
        // child Selectables are touched.
        if(target != null && target.isBusy) {
            target.SetIdleState(idleAlpha, interactable, interactable, idleText, interactable);
            return;
        }

        claimAllCanvasGroup.alpha = idleAlpha;
        claimAllCanvasGroup.interactable = interactable;
        claimAllCanvasGroup.blocksRaycasts = interactable;
        if(claimAllButtonText != null && !string.IsNullOrEmpty(idleText)) {
            claimAllButtonText.text = idleText;
        }

        // Every Selectable under the group, inactive ones included, gets the same interactable
        // flag as the group.
        var disableEffects = claimAllCanvasGroup.GetComponentsInChildren<Selectable>(true);
        foreach(var disableEffect in disableEffects) {
            if(disableEffect == null) {
                continue;
            }
            disableEffect.interactable = interactable;
        }
        if(target != null) {
            // Records the state just written as the target's idle state, for later use when the
            // busy state ends.
            target.CaptureCurrentIdleState(true, true, true);
        }
    }

    /// <summary>
    /// If the panel is open, the nodes are rebuilt, which also refreshes the counts. If it is
    /// closed, only the counts and badges are recomputed.
    /// </summary>
    private void RefreshQuestStateAfterMutation() {
        if(questPanel != null && questPanel.activeSelf) {
            InitializeQuest();
            return;
        }

        RefreshNotificationOnly();
    }

    /// <summary>
    /// Linear search by quest id across the current nodes. It returns null after RemoveAllNodes or
    /// when no node matches.
    /// </summary>
    private QuestNodeController GetQuestNodeController(string questId) {
        if(questNodeControllers == null || string.IsNullOrEmpty(questId)) {
            return null;
        }

        for(int index = 0; index < questNodeControllers.Count; index++) {
            QuestNodeController nodeController = questNodeControllers[index];
            if(nodeController != null && nodeController.questRef != null && nodeController.questRef.id.Equals(questId)) {
                return nodeController;
            }
        }

        return null;
    }

    /// <summary>
    /// Takes a category index and shows the time left until the next UTC reset for Daily, Weekly
    /// and Season. Any other category hides the timer. For example, a Daily tab at 22:30 UTC shows
    /// the duration of 1h30m to the next day's start, formatted by DateUtil.GetDuration.
    /// </summary>
    public void RefreshTimer(int index){
        string questCategory = AxieDatabaseHelper.GetQuestCategoryByIndex(index);
        var now = DateTime.UtcNow;

        if(questCategory.Equals("Daily")){
            string duration = DateUtil.GetDuration(DateUtil.GetStartOfNextDayUtc() - now);
            timerText.text = "Resets in " + duration;
            timerNode.SetActive(true);
            return;
        }

        if(questCategory.Equals("Weekly")){
            string duration = DateUtil.GetDuration(DateUtil.GetStartOfNextWeekUtc() - now);
            timerText.text = "Resets in " + duration;
            timerNode.SetActive(true);
            return;
        }

        if(questCategory.Equals("Season")) {
            string duration = DateUtil.GetDuration(DateUtil.GetStartOfNextMonthUtc() - now);
            timerText.text = "Resets in " + duration;
            timerNode.SetActive(true);
            return;
        }

        timerNode.SetActive(false);
    }

    /// <summary>
    /// The focused and unfocused arrays are walked in step. The tab at the chosen index shows its
    /// focused object, and every other tab shows its unfocused one.
    /// </summary>
    public void SelectFilterIndex(int index){
        selectedFilterIndex = index;
        FilterListBasedOnIndex();

        for(int i = 0; i < filterCategoryFocusedObjects.Length; i++){
            if(index == i){
                filterCategoryFocusedObjects[i].SetActive(true);
                filterCategoryUnfocusedObjects[i].SetActive(false);
                continue;
            }

            filterCategoryFocusedObjects[i].SetActive(false);
            filterCategoryUnfocusedObjects[i].SetActive(true);
        }

        RefreshClaimAllState();
    }

    /// <summary>
    /// Hides nodes from other categories. In the selected category, Daily and Weekly nodes are
    /// shown only for the current day or week index, and other categories show all their nodes. The
    /// empty node appears when nothing is shown, and the reset timer follows the selected tab.
    /// </summary>
    public void FilterListBasedOnIndex(){ //To be called by filter slots or when Quest Panel active
        int numberToActivate = 0;
        var currentDate = DateTime.UtcNow;
        int currentDayIndex = DateUtil.GetDayOfWeek(currentDate);
        int currentWeekIndex = DateUtil.GetFullWeekOfMonth(currentDate);
        if(this.questNodeControllers != null) {
            foreach(QuestNodeController questNodeController in this.questNodeControllers){
                if(AxieDatabaseHelper.GetQuestCategoryIndexByName(questNodeController.questRef.category) != selectedFilterIndex){
                    questNodeController.gameObject.SetActive(false);
                    continue;
                }

                
                if(questNodeController.questRef.category.Equals("Daily")){
                    if(questNodeController.questRef.index == currentDayIndex){
                        numberToActivate++;
                        questNodeController.gameObject.SetActive(true);
                    }
                    else{
                        questNodeController.gameObject.SetActive(false);
                    }
                }
                else if(questNodeController.questRef.category.Equals("Weekly")){
                    if(questNodeController.questRef.index == currentWeekIndex){
                        numberToActivate++;
                        questNodeController.gameObject.SetActive(true);
                    }
                    else{
                        questNodeController.gameObject.SetActive(false);
                    }
                }
                else{
                    numberToActivate++;
                    questNodeController.gameObject.SetActive(true);
                }
            }
        }


        if(numberToActivate > 0){
            emptyNode.SetActive(false);
        }
        else{
            emptyNode.SetActive(true);
        }

       // Runs even when the node list is null, so the timer and empty node stay in step with the
       // selected tab.
       RefreshTimer(selectedFilterIndex);        
    }

    /// <summary>
    /// Destroys every node object and sets the list to null. FilterListBasedOnIndex and
    /// GetQuestNodeController both handle that null.
    /// </summary>
    public void RemoveAllNodes() {
        if(this.questNodeControllers != null) {
            foreach(QuestNodeController questNodeController in this.questNodeControllers){
                GameObject.Destroy(questNodeController.gameObject);
            }
            this.questNodeControllers = null;
        }
    }

    /// <summary>
    /// Builds one node for each quest type that is not excluded: the entry that is next in sequence
    /// and matches today or this week. Claimable nodes are instantiated first, so they sit above
    /// the others under the content root. It then filters and updates the claimable counts.
    /// </summary>
    public void InitializeQuestList(){
        AccountWalletObj accountWalletObj = AxieSessionHelper.GetAccountWallet();
        AccountStatObj accountStatObj = accountWalletObj.AccountStat;

        List<string> questTypeList = AxieDatabaseHelper.GetQuestTypes();
        questNodeControllers = new List<QuestNodeController>();

        Dictionary<string, int> questBaseTypeProgressAmountDic = new Dictionary<string, int>();

        List<QuestBaseObj> claimableQuestBaseObjList = new List<QuestBaseObj>();
        List<QuestBaseObj> nonClaimableQuestBaseObjList = new List<QuestBaseObj>();

        var currentDate = DateTime.UtcNow;
        int currentDayIndex = DateUtil.GetDayOfWeek(currentDate);
        int currentWeekIndex = DateUtil.GetFullWeekOfMonth(currentDate);

        foreach(string questType in questTypeList){
            if(questType.Equals(QuestBaseType.DailyLoginStreak.ToString())
            || questType.Equals(QuestBaseType.SeasonLevel.ToString())
            || questType.Equals(QuestBaseType.PremiumSeasonLevel.ToString())){
                continue;
            }

            int nextClaimSequenceIndex = AxieSessionHelper.GetSequenceClaimByType(questType) + 1;

            List<QuestBaseObj> questBaseList = AxieDatabaseHelper.GetQuestBaseListByType(questType);
            int currentProgress = QuestHelper.GetCurrentProgress(questType, accountStatObj);

            // Progress is saved per type and passed to each node below. Add throws on a repeated
            // key, so each quest type must appear only once in the type list.
            questBaseTypeProgressAmountDic.Add(questType, currentProgress);

            for(int questBaseListIndex = 0; questBaseListIndex < questBaseList.Count; questBaseListIndex++){
                QuestBaseObj questObj = questBaseList[questBaseListIndex];
                if(questObj != null && questObj.sequence == nextClaimSequenceIndex){

                    // Unlike RefreshNotificationOnly, an entry with the matching sequence but
                    // another day or week index is skipped, and the scan goes on to later entries.
                    // The break comes only after an entry for the current period is found.
                    bool needToSkip = false;
                    if(questObj.category.Equals("Daily")){
                        if(questObj.index != currentDayIndex){
                            needToSkip = true;
                        }
                    }
                    else if(questObj.category.Equals("Weekly")){
                        if(questObj.index != currentWeekIndex){
                            needToSkip = true;
                        }
                    }

                    if(!needToSkip){
                        int required = questObj.required;
                        if(currentProgress < required){
                            nonClaimableQuestBaseObjList.Add(questObj);
                        }
                        else{
                            claimableQuestBaseObjList.Add(questObj);
                        }

                        break;
                    }
                }
            }
        }


        foreach(QuestBaseObj questBaseObj in claimableQuestBaseObjList){
            var questNode = GameObject.Instantiate(questNodePrefab, 
            questListContentRoot.transform.position,
            questListContentRoot.transform.rotation,
            questListContentRoot.transform).GetComponent<QuestNodeController>();

            questNode.SetQuest(this, questBaseObj, questBaseTypeProgressAmountDic[questBaseObj.type]);
            questNodeControllers.Add(questNode);
        }

        foreach(QuestBaseObj questBaseObj in nonClaimableQuestBaseObjList){
            var questNode = GameObject.Instantiate(questNodePrefab, 
            questListContentRoot.transform.position,
            questListContentRoot.transform.rotation,
            questListContentRoot.transform).GetComponent<QuestNodeController>();

            questNode.SetQuest(this, questBaseObj, questBaseTypeProgressAmountDic[questBaseObj.type]);
            questNodeControllers.Add(questNode);
        }

        FilterListBasedOnIndex();
        RefreshClaimableCount(claimableQuestBaseObjList);
    }

    /// <summary>
    /// Forces the canvas to update, then recalculates the vertical layout input and the fitter's
    /// height. This lets the content size follow node changes within the same frame.
    /// </summary>
    public void ForceReloadGrid(){
        Canvas.ForceUpdateCanvases();
        verticalLayoutGroup.CalculateLayoutInputVertical();
        contentSizeFitter.SetLayoutVertical();
    }

    /// <summary>
    /// Does nothing when no quest is claimable. The busy target is handed over when the request
    /// starts, and the lobby controller can refuse, in which case no API call is made.
    /// </summary>
    public void ClaimAllQuests(){
        if(currentClaimableQuestCount <= 0) {
            return;
        }

        MasterAudio.PlaySoundAndForget("ButtonClick");
        CacheClaimAllButtonRefs();
        InlineBusyTarget target = EnsureClaimAllBusyTarget();
        if(!lobbyController.TryBeginInlineRequest(ClaimAllQuestsRequestKey, target)) {
            return;
        }
        // The callback runs when the API call completes and reads the response from
        // APIHelper.instance, not from a parameter.
        APIHelper.ClaimAllQuests(AxieSessionHelper.GetAccountWallet().id, () => CheckClaimAllQuestsResponseAndDisplayObtainedResult());
    }

    /// <summary>
    /// Null quests and refused requests are ignored. The quest is stored in questBaseRef because
    /// the callback needs its type to record the claim.
    /// </summary>
    public void ClaimQuest(QuestBaseObj questBaseObj){
        if(questBaseObj == null){
            return;
        }

        if(!lobbyController.TryBeginInlineRequest(ClaimQuestRequestKey)) {
            return;
        }

        questBaseRef = questBaseObj;
        // Only this node's claim button shows a busy state. The other nodes are not touched.
        pendingQuestNodeController = GetQuestNodeController(questBaseObj.id);
        if(pendingQuestNodeController != null) {
            pendingQuestNodeController.SetClaimBusy(true);
        }
        string accountId = AxieSessionHelper.GetAccountWallet().id;
        string questbaseId = questBaseObj.id;

        APIHelper.ClaimQuest(accountId, questbaseId, () => {
            CheckClaimQuestResponseAndDisplayObtainedResult();
        });
    }

    /// <summary>
    /// A result code of "0" counts as success. The claimed types are gathered before the wallet
    /// reload, while session sequences and progress still reflect the state before the claim. On
    /// failure, the request ends and the error panel shows the response message, or null if there
    /// was no response.
    /// </summary>
    public void CheckClaimAllQuestsResponseAndDisplayObtainedResult() {
        if(APIHelper.instance.claimAllQuestsResponse != null && APIHelper.instance.claimAllQuestsResponse.resultCode.Equals("0")) {
            pendingClaimAllQuestTypes = GetClaimableQuestTypes();
            pendingClaimAllObtainedData = APIHelper.instance.claimAllQuestsResponse.data;
            APIHelper.GetAccountWallet(AxieSessionHelper.GetAccountWallet().id, true, () => FinalizeClaimAllQuestRefresh());
            return;
        }

        lobbyController.EndInlineRequest(ClaimAllQuestsRequestKey);
        lobbyController.DisplayErrorPanel(APIHelper.instance.claimAllQuestsResponse?.resultMessage);
    }

    /// <summary>
    /// If the reloaded wallet response is complete and successful, the lobby syncs from it.
    /// Otherwise the obtained items and quest claims are applied to local data, and the quest panel
    /// and the listed lobby scopes are refreshed by hand. Either way, the request ends, the
    /// obtained panel shows any items, and both pending fields are cleared.
    /// </summary>
    private void FinalizeClaimAllQuestRefresh() {
        if(APIHelper.instance.getAccountWalletResponseWrapper != null &&
           APIHelper.instance.getAccountWalletResponseWrapper.resultCode != null &&
           APIHelper.instance.getAccountWalletResponseWrapper.resultCode.Equals("0") &&
           APIHelper.instance.getAccountWalletResponseWrapper.response != null &&
           APIHelper.instance.getAccountWalletResponseWrapper.response.data != null &&
           APIHelper.instance.getAccountWalletResponseWrapper.response.data.getAccountWallet != null) {
            lobbyController.SetAccountWalletFullDataAndSyncLobbySilently();
        } else {
            if(pendingClaimAllObtainedData != null) {
                LobbyMutationHelper.ApplyGenericItemResponse(pendingClaimAllObtainedData);
            }
            LobbyMutationHelper.ApplyQuestClaims(pendingClaimAllQuestTypes);
            RefreshQuestStateAfterMutation();
            lobbyController.RefreshUi(LobbyUiScope.Header | LobbyUiScope.DailyLogin | LobbyUiScope.Items | LobbyUiScope.Shop | LobbyUiScope.Forge | LobbyUiScope.Profile | LobbyUiScope.Season, false);
        }
        lobbyController.EndInlineRequest(ClaimAllQuestsRequestKey);
        if(pendingClaimAllObtainedData != null) {
            obtainedController.SetObtainedList(pendingClaimAllObtainedData);
            obtainedController.DisplayObtainedPanel();
        }
        pendingClaimAllObtainedData = null;
        pendingClaimAllQuestTypes = null;
    }

    /// <summary>
    /// Applies the same next-sequence and current-day-or-week rule as RefreshNotificationOnly but
    /// returns the quest types instead of quest objects. A missing wallet gives an empty list, and
    /// a type with a null quest list is skipped.
    /// </summary>
    private List<string> GetClaimableQuestTypes() {
        List<string> claimableQuestTypes = new List<string>();
        AccountWalletObj accountWalletObj = AxieSessionHelper.GetAccountWallet();
        if(accountWalletObj == null){
            return claimableQuestTypes;
        }
        List<string> questTypeList = AxieDatabaseHelper.GetQuestTypes();
        var utcNow = DateTime.UtcNow;
        int currentDayIndex = DateUtil.GetDayOfWeek(utcNow);
        int currentWeekIndex = DateUtil.GetFullWeekOfMonth(utcNow);

        foreach(string questType in questTypeList){
            if(questType.Equals(QuestBaseType.DailyLoginStreak.ToString())
            || questType.Equals(QuestBaseType.SeasonLevel.ToString())
            || questType.Equals(QuestBaseType.PremiumSeasonLevel.ToString())){
                continue;
            }

            int nextClaimSequenceIndex = AxieSessionHelper.GetSequenceClaimByType(questType) + 1;
            List<QuestBaseObj> questBaseList = AxieDatabaseHelper.GetQuestBaseListByType(questType);
            if(questBaseList == null){
                continue;
            }

            foreach(QuestBaseObj questBaseObj in questBaseList){
                if(questBaseObj == null || questBaseObj.sequence != nextClaimSequenceIndex){
                    continue;
                }

                int currentProgress = QuestHelper.GetCurrentProgress(questType, accountWalletObj.AccountStat);
                bool isCurrentIndex = true;
                if(questBaseObj.category.Equals("Daily")){
                    isCurrentIndex = questBaseObj.index == currentDayIndex;
                }
                else if(questBaseObj.category.Equals("Weekly")){
                    isCurrentIndex = questBaseObj.index == currentWeekIndex;
                }

                if(!isCurrentIndex || currentProgress < questBaseObj.required){
                    break;
                }

                claimableQuestTypes.Add(questType);
                break;
            }
        }

        return claimableQuestTypes;
    }

    /// <summary>
    /// On a "0" result: apply the obtained items, record the claim for the quest type, then refresh
    /// the quests and the listed lobby scopes before ending the request and showing the obtained
    /// panel. The pending node is dropped without clearing its busy state. On failure, that node's
    /// busy state is turned off before the error panel appears.
    /// </summary>
    public void CheckClaimQuestResponseAndDisplayObtainedResult(){
        if(APIHelper.instance.claimQuestResponse != null && APIHelper.instance.claimQuestResponse.resultCode.Equals("0")){
            GenericItemResponseData data = APIHelper.instance.claimQuestResponse.data;
            LobbyMutationHelper.ApplyGenericItemResponse(data);
            AxieSessionHelper.UpdateAccountQuestClaim(questBaseRef.type);
            pendingQuestNodeController = null;
            RefreshQuestStateAfterMutation();
            lobbyController.RefreshUi(LobbyUiScope.Header | LobbyUiScope.DailyLogin | LobbyUiScope.Items | LobbyUiScope.Shop | LobbyUiScope.Forge | LobbyUiScope.Profile | LobbyUiScope.Season, false);
            lobbyController.EndInlineRequest(ClaimQuestRequestKey);
            obtainedController.SetObtainedList(data);
            obtainedController.DisplayObtainedPanel();
            return;
        }

        if(pendingQuestNodeController != null) {
            pendingQuestNodeController.SetClaimBusy(false);
            pendingQuestNodeController = null;
        }
        lobbyController.EndInlineRequest(ClaimQuestRequestKey);
        lobbyController.DisplayErrorPanel(APIHelper.instance.claimQuestResponse?.resultMessage);
    }

    /// <summary>
    /// Switches the vertical layout group off while the canvas updates and the fitter sets both
    /// axes. It then lays out the group vertically and switches it back on.
    /// </summary>
    public void ForceContentCalculate(){
        verticalLayoutGroup.enabled = false;
        Canvas.ForceUpdateCanvases();
        contentSizeFitter.SetLayoutHorizontal();
        contentSizeFitter.SetLayoutVertical();
        verticalLayoutGroup.SetLayoutVertical();
        verticalLayoutGroup.enabled = true;
    }
}
