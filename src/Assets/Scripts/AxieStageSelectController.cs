/*
 * Builds and drives a stage selection screen: it spawns one node per reachable stage and one
 * button per stage group, and filters the visible nodes by the focused group. Selecting a group or
 * stage flows through SelectStageGroup, SelectStage and FocusStage, which fill the detail popup,
 * store the chosen stage in the session and refresh the favourite star. Favourites get an extra
 * group, keyed -1, that RefreshFavouriteGroup adds or removes whenever the favourite count
 * changes. An auto-retry counter kept in the session is stepped, toggled and consumed here and is
 * always capped by the available energy. InitializeStageSelect must run before the other methods,
 * because it creates both node maps.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DarkTonic.MasterAudio;

public class AxieStageSelectController : MonoBehaviour
{
    /// <summary>
    /// Key of the favourites group in stageGroupNodeMap and the stageStart it is given;
    /// IsFavouriteGroupSelected recognises that group by this value.
    /// </summary>
    private const int FavouriteStageGroupId = -1;

    public AxieLobbyController axieLobbyController;

    public GameObject stageSelectRoot;

    public GameObject popupRoot;
    public GameObject stageMapContentRoot;
    public GameObject stageGroupMapContentRoot;
    public ScrollRect scrollRect;
    public ScrollRect stageGroupScrollRect;
    public GameObject stageNodePrefab;
    public GameObject stageGroupNodePrefab;

    /// <summary>
    /// Keyed by stage number. It only holds stages that InitializeStageSelect created, so lookups
    /// elsewhere check ContainsKey first.
    /// </summary>
    public Dictionary<int, AxieStageNodeController> stageNodeMap;
    /// <summary>
    /// Keyed by each group's first stage number. Key 0 is the all-stages default group and
    /// FavouriteStageGroupId is the favourites group.
    /// </summary>
    public Dictionary<int, AxieStageGroupNodeController> stageGroupNodeMap;

    public AxieStageNodeController focusedStageNode;
    public AxieStageGroupNodeController focusedStageGroupNode;
    public AxieStageGroupNodeController defaultStageGroupNode;

    public TextMeshProUGUI stageName;
    public GameObject[] monsterFrames;
    /// <summary>
    /// The monster arrays below are parallel and indexed by the enemy slot in the popup.
    /// </summary>
    public Image[] monsterImages;
    public AxieMixerController[] monsterMixers;
    public TextMeshProUGUI[] monsterNames;
    public TextMeshProUGUI[] monsterLevels;
    public Image[] monsterFrameBaseImages;
    public Image[] monsterClassImages;
    public TextMeshProUGUI expAmount;
    public TextMeshProUGUI shardAmount;
    public GameObject expModifierRoot;
    public TextMeshProUGUI expModifierText;
    public GameObject shardModifierRoot;
    public TextMeshProUGUI shardModifierText;
    public GameObject unlockAxieReward;

    public CanvasGroup battleButtonCanvasGroup;
    public GameObject favouriteButtonRoot;
    public GameObject starOnRoot;
    public GameObject starOffRoot;

    public GameObject autoRetryButtonGroup;
    public TextMeshProUGUI autoText;
    public GameObject autoRetryAddButton;
    public GameObject autoRetryMinusButton;
    public Color autoOffColor;
    public Color autoOnColor;

    /// <summary>
    /// The step grows with the current count: below 15 it is +1, from 15 to 49 it is +5, and from
    /// 50 up it is +10. For example 14 becomes 15, 15 becomes 20 and 50 becomes 60. The result is
    /// capped by energy, which is itself held to 0..100, so with 12 energy a count of 12 stays 12.
    /// </summary>
    public void AddAutoRetry()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        var energy = Mathf.Clamp(AxieSessionHelper.GetAvailableEnergy(), 0, 100);

        var autoRetryCount = AxieSessionHelper.GetAutoRetry();
        if (autoRetryCount >= 50) {
            autoRetryCount += 10;
        }
        else if (autoRetryCount >= 15 && autoRetryCount < 50) {
            autoRetryCount += 5;
        }
        else {
            autoRetryCount++;
        }

        autoRetryCount = Mathf.Clamp(autoRetryCount, 0, energy);

        RefreshAutoRetry(autoRetryCount);
    }

    /// <summary>
    /// This mirrors the add steps, but with strict bounds, so 60 goes to 50, 50 to 45, 20 to 15,
    /// and 15 to 14. A count of 2 jumps straight to 0, which skips 1. The clamp keeps 0 from
    /// becoming -1, and RefreshAutoRetry then caps the result by energy.
    /// </summary>
    public void MinusAutoRetry()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        var autoRetryCount = AxieSessionHelper.GetAutoRetry();
        if (autoRetryCount > 50) {
            autoRetryCount -= 10;
        }
        else if (autoRetryCount > 15 && autoRetryCount <= 50) {
            autoRetryCount -= 5;
        }
        else if (autoRetryCount == 2) {
            autoRetryCount = 0;
        }
        else {
            autoRetryCount--;
        }
        autoRetryCount = Mathf.Clamp(autoRetryCount, 0, 100);
        RefreshAutoRetry(autoRetryCount);
    }

    /// <summary>
    /// Turns auto-retry off when it is on. When it is off, it starts at 10, or at the available
    /// energy if that is lower; for example 4 energy gives 4.
    /// </summary>
    public void ToggleAutoRetry()
    {        
        MasterAudio.PlaySoundAndForget("ButtonClick");
        var autoRetryCount = AxieSessionHelper.GetAutoRetry();
        if (autoRetryCount > 0) {
            autoRetryCount = 0;
        }
        else {
            var energy = AxieSessionHelper.GetAvailableEnergy();
            autoRetryCount = Mathf.Clamp(autoRetryCount + 10, 0, energy);
        }

        RefreshAutoRetry(autoRetryCount);
    }

    /// <summary>
    /// isAutoRetry is worked out from the count before it is clamped. With zero energy, though,
    /// hasResource is false and the stored count is clamped to 0, so the display still shows the
    /// group hidden.
    /// </summary>
    public void RefreshAutoRetry(int autoRetryCount) 
    {
        var accountStat = AxieSessionHelper.GetAccountWallet().AccountStat;
        var energy = AxieSessionHelper.GetAvailableEnergy();
        var hasResource = energy > 0;
        var isAutoRetryEnabled = accountStat.autoBattlePremiumEnabled > 0;
        var isAutoRetry = hasResource && autoRetryCount > 0;

        // Every path that changes the count ends here, so the session never stores more retries
        // than the current energy allows.
        autoRetryCount = Mathf.Clamp(autoRetryCount, 0, energy);
        AxieSessionHelper.SetAutoRetry(autoRetryCount);
        UpdateAutoRetry(hasResource, isAutoRetryEnabled, isAutoRetry, autoRetryCount);
    }

    /// <summary>
    /// Takes one retry from the stored count, with a floor of 0. It writes only to the session and
    /// does not redraw the counter.
    /// </summary>
    public void ConsumeAutoRetry()
    {
        var autoRetryCount = AxieSessionHelper.GetAutoRetry();
        if (autoRetryCount > 0) {
            autoRetryCount -= 1;
        }
        AxieSessionHelper.SetAutoRetry(autoRetryCount);
    }

    /// <summary>
    /// The whole group shows only when the account's premium auto-battle flag is set and there is
    /// energy. Inside the group, the +/- buttons appear only while a positive count is active;
    /// otherwise the text reads "Off".
    /// </summary>
    public void UpdateAutoRetry(bool hasResource, bool isAutoRetryEnabled, bool isAutoRetry, int autoRetryCount)
    {
        if (isAutoRetryEnabled) {
            if (hasResource) {
                if (isAutoRetry) {
                    autoText.text = autoRetryCount.ToString();
                    autoText.color = autoOnColor;
                    autoRetryMinusButton.SetActive(true);
                    autoRetryAddButton.SetActive(true);
                }
                else {
                    autoText.text = "Off";
                    autoText.color = autoOffColor;
                    autoRetryMinusButton.SetActive(false);
                    autoRetryAddButton.SetActive(false);
                }
                autoRetryButtonGroup.SetActive(true);
            }
            else {
                autoRetryButtonGroup.SetActive(false);
            }
        }
        else {
            autoRetryButtonGroup.SetActive(false);
        }
    }

    /// <summary>
    /// This only ever enables the battle button when the default team is valid. Nothing here
    /// disables it for an invalid team.
    /// </summary>
    public void RefreshStartButton()
    {
        var defaultTeam = AxieSessionHelper.GetDefaultTeam();
        if (defaultTeam.isValid) {
            battleButtonCanvasGroup.interactable = true;
            battleButtonCanvasGroup.alpha = 1;
        }
    }

    /// <summary>
    /// Rebuilds both maps from scratch, so calling it again on the same content roots would add a
    /// second set of nodes.
    /// </summary>
    public void InitializeStageSelect()
    {
        stageNodeMap = new Dictionary<int, AxieStageNodeController>();
        stageGroupNodeMap = new Dictionary<int, AxieStageGroupNodeController>();
        var latestStageCleared = AxieSessionHelper.GetAccountWallet().AccountStat.latestStageCleared;
        var maxStageLevel = AxieDatabaseHelper.GetMaxStageLevel();
        StageFavouriteHelper.CleanupUnavailableFavourites();

        // Creates nodes for stage numbers 1 through latestStageCleared+2. For example, with
        // latestStageCleared 5, stages 1 to 7 are created, stage 6 is the next playable stage, and
        // only stage 7 is locked as a preview. Stages the database does not return are skipped, so
        // they have no map entry.
        for (var i = 0; i < latestStageCleared + 2; i ++) {
            var stageNoIndex = i + 1;
            var axieStage = AxieDatabaseHelper.GetAxieStage(stageNoIndex);
            if (axieStage != null) {
                var isLocked = stageNoIndex > latestStageCleared + 1;
                var isLast = stageNoIndex >= maxStageLevel || i == latestStageCleared + 2;
                var axieStageNodeComponent = Instantiate(stageNodePrefab, stageMapContentRoot.transform.position, stageMapContentRoot.transform.rotation, stageMapContentRoot.transform)
                    .GetComponent<AxieStageNodeController>();
                axieStageNodeComponent.SetStage(this, axieStage, isLocked, isLast);
                stageNodeMap.Add(stageNoIndex, axieStageNodeComponent);
            }
        }

        // Used below as the number of stages per group.
        var stageGroupSize = AxieDatabaseHelper.GetStageGroupCount();
        // Groups are counted up to the next unplayed stage, but never past the last stage. For
        // example, with size 10, maxStageLevel 95 and latestStageCleared 14, the button size is
        // 15, the group count is 10, and min(ceil(1.5)+1, 10) gives 3 rendered groups: 1-10, 11-20
        // and 21-30. The 21-30 group is locked because 21 > 15.
        var stageGroupButtonSize = Mathf.Min(latestStageCleared + 1, maxStageLevel);
        var stageGroupCount = (int)Mathf.Ceil(maxStageLevel / ((float) stageGroupSize));
        var renderedStageGroupCount = (int)Mathf.Min(Mathf.Ceil(stageGroupButtonSize / ((float) stageGroupSize)) + 1, stageGroupCount);

        // The default group spans 0..maxStageLevel, so every node passes its range filter. It has
        // to be registered and focused before RefreshFavouriteGroup, which places the favourites
        // button right after it.
        defaultStageGroupNode.SetStageGroup(this, 0, maxStageLevel, true, false);
        focusedStageGroupNode = defaultStageGroupNode;
        stageGroupNodeMap.Add(0, defaultStageGroupNode);
        RefreshFavouriteGroup();

        for (int i = 0; i < renderedStageGroupCount; i ++) {
            var stageGroupStart = i * stageGroupSize + 1;
            var stageGroupEnd = stageGroupStart + stageGroupSize - 1;
            var isLocked = stageGroupStart > latestStageCleared + 1;

            var axieStageGroupNodeComponent = Instantiate(stageGroupNodePrefab, stageGroupMapContentRoot.transform.position, stageGroupMapContentRoot.transform.rotation, stageGroupMapContentRoot.transform)
                .GetComponent<AxieStageGroupNodeController>();
                        
            axieStageGroupNodeComponent.SetStageGroup(this, stageGroupStart, stageGroupEnd, false, isLocked);
            
            stageGroupNodeMap.Add(stageGroupStart, axieStageGroupNodeComponent);
        }
        
        // The focus is still the default group here, so this shows every created stage. The scroll
        // then jumps to the right end, where the newest stages are.
        FilterByStageGroup();
        RefreshStageFavouriteIcons();
        RefreshFavouriteButton();
        ForceScrollRectMax();
    }

    /// <summary>
    /// In the favourites view, membership in the valid favourites set decides visibility, and the
    /// road between nodes is hidden because the shown stages need not be consecutive. In a numbered
    /// group, the inclusive stageStart..stageEnd range decides it.
    /// </summary>
    public void FilterByStageGroup()
    {
        if (focusedStageGroupNode != null && stageNodeMap != null) {
            var minStageNo = focusedStageGroupNode.stageStart;
            var maxStageNo = focusedStageGroupNode.stageEnd;
            var favouriteStageNos = IsFavouriteGroupSelected()
                ? new HashSet<int>(StageFavouriteHelper.GetValidFavouriteStageNos())
                : null;

            foreach (KeyValuePair<int, AxieStageNodeController> kp in stageNodeMap) {
                if (kp.Value == null)
                    continue;

                var stageNo = kp.Key;
                var isInGroup = favouriteStageNos != null
                    ? favouriteStageNos.Contains(stageNo)
                    : stageNo >= minStageNo && stageNo <= maxStageNo;
                kp.Value.gameObject.SetActive(isInGroup);
                kp.Value.SetRoadVisible(!IsFavouriteGroupSelected());
            }
        }
    }

    /// <summary>
    /// Makes the favourites group exist exactly when at least one valid favourite exists. It does
    /// nothing when both already agree.
    /// </summary>
    public void RefreshFavouriteGroup()
    {
        if (stageGroupNodeMap == null || stageGroupMapContentRoot == null || stageGroupNodePrefab == null) {
            return;
        }

        var hasFavourites = StageFavouriteHelper.GetValidFavouriteCount() > 0;
        var hasFavouriteGroup = stageGroupNodeMap.ContainsKey(FavouriteStageGroupId);

        if (hasFavourites && hasFavouriteGroup) {
            return;
        }

        if (hasFavourites && !hasFavouriteGroup) {
            CreateFavouriteGroup();
        }
        else if (!hasFavourites && hasFavouriteGroup) {
            var favouriteGroup = stageGroupNodeMap[FavouriteStageGroupId];
            // The focus is cleared before falling back to group 0, so DeselectStageGroup does not
            // touch the group that is about to be destroyed. It is only destroyed after the map
            // entry is gone and the new selection is done.
            var wasFavouriteGroupFocused = focusedStageGroupNode == favouriteGroup;
            stageGroupNodeMap.Remove(FavouriteStageGroupId);

            if (wasFavouriteGroupFocused) {
                focusedStageGroupNode = null;
                if (stageGroupNodeMap.ContainsKey(0)) {
                    SelectStageGroup(0);
                }
            }

            if (favouriteGroup != null) {
                Destroy(favouriteGroup.gameObject);
            }
        }
    }

    private void CreateFavouriteGroup()
    {
        var favouriteGroupObject = Instantiate(stageGroupNodePrefab, stageGroupMapContentRoot.transform.position, stageGroupMapContentRoot.transform.rotation, stageGroupMapContentRoot.transform);
        var favouriteGroupComponent = favouriteGroupObject.GetComponent<AxieStageGroupNodeController>();

        // Both the start and the end are set to -1, which is the stageStart that
        // IsFavouriteGroupSelected and SelectStageGroup test for.
        favouriteGroupComponent.SetStageGroup(this, FavouriteStageGroupId, FavouriteStageGroupId, false, false);

        if (defaultStageGroupNode != null) {
            // Puts the favourites button directly after the default group in the layout, instead
            // of after the last numbered group.
            favouriteGroupObject.transform.SetSiblingIndex(defaultStageGroupNode.transform.GetSiblingIndex() + 1);
        }

        stageGroupNodeMap.Add(FavouriteStageGroupId, favouriteGroupComponent);
    }

    private bool IsFavouriteGroupSelected()
    {
        return focusedStageGroupNode != null && focusedStageGroupNode.stageStart == FavouriteStageGroupId;
    }

    /// <summary>
    /// Selects the first favourite, in the helper's order, that has a node and is unlocked. It
    /// returns false when there is none, so callers can fall back to the default group.
    /// </summary>
    private bool SelectFirstFavouriteStage()
    {
        if (stageNodeMap == null) {
            return false;
        }

        var favouriteStageNos = StageFavouriteHelper.GetValidFavouriteStageNos();
        for (var i = 0; i < favouriteStageNos.Count; i++) {
            var stageNo = favouriteStageNos[i];
            if (stageNodeMap.ContainsKey(stageNo) && stageNodeMap[stageNo] != null && StageFavouriteHelper.IsStageUnlocked(stageNo)) {
                SelectStage(stageNodeMap[stageNo].stageRef);
                return true;
            }
        }

        return false;
    }

    private void RefreshStageFavouriteIcons()
    {
        if (stageNodeMap == null) {
            return;
        }

        foreach (KeyValuePair<int, AxieStageNodeController> kp in stageNodeMap) {
            if (kp.Value != null) {
                kp.Value.RefreshFavouriteIcon();
            }
        }
    }

    /// <summary>
    /// The layout is rebuilt first so that the normalized position applies to the current content
    /// width after nodes were added or hidden. A value of 1 is the right edge, where the newest
    /// stages are.
    /// </summary>
    public void ForceScrollRectMax()
    {
        Canvas.ForceUpdateCanvases();
        scrollRect.content.GetComponent<HorizontalLayoutGroup>().CalculateLayoutInputHorizontal();
        scrollRect.content.GetComponent<ContentSizeFitter>().SetLayoutHorizontal();
        scrollRect.horizontalNormalizedPosition = 1;
    }

    /// <summary>
    /// The same layout refresh as ForceScrollRectMax, but it scrolls to the left edge (0), so a
    /// filtered group starts at its first node.
    /// </summary>
    public void ForceScrollRectMin()
    {
        Canvas.ForceUpdateCanvases();
        scrollRect.content.GetComponent<HorizontalLayoutGroup>().CalculateLayoutInputHorizontal();
        scrollRect.content.GetComponent<ContentSizeFitter>().SetLayoutHorizontal();
        scrollRect.horizontalNormalizedPosition = 0;
    }

    /// <summary>
    /// Favourites are cleaned and redrawn each time the screen opens, because the stages still
    /// available may have changed since the last visit.
    /// </summary>
    public void DisplayStageSelect()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        RemoveCurrentFocusStage();
        StageFavouriteHelper.CleanupUnavailableFavourites();
        RefreshFavouriteGroup();
        RefreshStageFavouriteIcons();

        var autoRetryCount = AxieSessionHelper.GetAutoRetry();
        RefreshAutoRetry(autoRetryCount);

        stageSelectRoot.SetActive(true);

        FocusLatestStage();
    }

    public void FocusLatestStage()
    {
        // Targets the next unplayed stage, kept within 1..maxStageLevel. For example,
        // latestStageCleared 0 gives stage 1, and a fully cleared account gets the last stage
        // instead of one past it.
        var focusStageNo = Mathf.Clamp(AxieSessionHelper.GetAccountWallet().AccountStat.latestStageCleared + 1, 1, AxieDatabaseHelper.GetMaxStageLevel());

        if (stageNodeMap == null || !stageNodeMap.ContainsKey(focusStageNo)) {
            return;
        }

        var latestFocusNode = stageNodeMap[focusStageNo];
        SelectStage(latestFocusNode.stageRef);
        ForceScrollRectMax();
    }

    public void CloseStageSelect()
    {
        stageSelectRoot.SetActive(false);
        HideStageSelect();
    }

    /// <summary>
    /// CloseStageSelect also ends up here, so closing plays the click sound and hides the root
    /// twice.
    /// </summary>
    public void HideStageSelect()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        stageSelectRoot.SetActive(false);
    }

    public void SelectStageGroup(int stageStart)
    {
        if (stageGroupNodeMap == null || !stageGroupNodeMap.ContainsKey(stageStart)) {
            return;
        }

        var stageGroup = stageGroupNodeMap[stageStart];
        // Clicks on locked groups are ignored and leave the current selection unchanged.
        if (!stageGroup.locked) {
            DeselectStageGroup();
            DeselectStage();
            stageGroup.SetSelected(true);
            focusedStageGroupNode = stageGroup;

            // What gets selected depends on the group. The default group focuses the latest stage.
            // The favourites group picks its first usable favourite, or else falls back once to
            // group 0. A numbered group selects its first stage if that stage has a node;
            // otherwise the popup stays hidden after DeselectStage.
            ForceScrollRectMin();
            FilterByStageGroup();

            if (stageGroup.stageStart == 0) {
                FocusLatestStage();
            }
            else if (stageGroup.stageStart == FavouriteStageGroupId) {
                if (!SelectFirstFavouriteStage()) {
                    SelectStageGroup(0);
                }
            }
            else if (stageNodeMap.ContainsKey(stageGroup.stageStart)){
                SelectStage(stageNodeMap[stageGroup.stageStart].stageRef);
            }
        }
    }

    public void DeselectStageGroup()
    {
        if (focusedStageGroupNode != null) {
            focusedStageGroupNode.SetSelected(false);
        }
        
        focusedStageGroupNode = null;
    }

    /// <summary>
    /// The order matters: FocusStage sets focusedStageNode before RefreshFavouriteButton reads it.
    /// If the stage has no node, it is still written to the session and shown in the popup, but no
    /// node is focused and the favourite button is hidden.
    /// </summary>
    public void SelectStage(AxieStage stage)
    {
        if (stage == null) {
            return;
        }

        RemoveCurrentFocusStage();
        FocusStage(stage);
        PopulateStagePopup(stage);
        DisplayStagePopup();
        RefreshStartButton();
        AxieSessionHelper.SetAxieStage(stage);
        RefreshFavouriteButton();
    }

    /// <summary>
    /// Clears the session's stage as well as the visual focus, so the start flow has no stale
    /// stage.
    /// </summary>
    public void DeselectStage()
    {   
        RemoveCurrentFocusStage();
        HideStagePopup();
        AxieSessionHelper.SetAxieStage(null);
        RefreshFavouriteButton();
    }

    public void FocusStage(AxieStage stage)
    {
        if (stage == null || stageNodeMap == null || !stageNodeMap.ContainsKey(stage.stageNo)) {
            return;
        }

        if (focusedStageNode != null) {
            RemoveCurrentFocusStage();
        }
        var stageNode = stageNodeMap[stage.stageNo];
        stageNode.SetFocus(true);
        focusedStageNode = stageNode;
    }

    public void RemoveCurrentFocusStage()
    {
        if (focusedStageNode != null) {
            focusedStageNode.SetFocus(false);
            focusedStageNode = null;
        }
    }

    /// <summary>
    /// The unlock-reward badge shows only when this stage unlocks starter axies and has not been
    /// cleared yet.
    /// </summary>
    public void PopulateStagePopup(AxieStage axieStage)
    {
        List<Axie> axies = axieStage.monsters;
        stageName.text = ("STAGE " + axieStage.stageNo.ToString());
        expAmount.text = axieStage.totalExp.ToString();
        shardAmount.text = axieStage.shardReward.ToString();
        RefreshRewardBonusModifiers();

        var starterAxieObjs = AxieDatabaseHelper.GetStarterAxieListByStageUnlock(axieStage.stageNo);
        var latestStageCleared = AxieSessionHelper.GetAccountWallet().AccountStat.latestStageCleared;
        if (starterAxieObjs.Count > 0 && latestStageCleared < axieStage.stageNo) {
            unlockAxieReward.SetActive(true);
        }
        else 
        {
            unlockAxieReward.SetActive(false);
        }

        // All three frames are hidden first, and then one frame is shown per enemy, so slots past
        // the monster count stay hidden. The monster list is expected to fit within the UI arrays.
        for (int i = 0; i < 3; i++)
        {
            monsterFrames[i].SetActive(false);
        }
        
        for (int i = 0; i < axies.Count; i++)
        {
            var axie = axies[i];
            monsterFrames[i].SetActive(true);
            monsterMixers[i].chimera = AxieDatabaseHelper.GetChimera(axie.image);
            monsterMixers[i].mixerType = MixerType.Chimera;
            monsterMixers[i].InitiateMix();
            monsterFrameBaseImages[i].color = axie.axieBase.baseColor;
            monsterNames[i].text = axie.name;
            monsterLevels[i].text = axie.level.ToString();
            monsterClassImages[i].sprite = axie.axieBase.classSprite;
        }
    }

    public void DisplayStagePopup()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        popupRoot.SetActive(true);
    }
    
    public void HideStagePopup()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        popupRoot.SetActive(false);
    }

    public void RefreshRewardBonusModifiers()
    {
        RefreshRewardBonusModifier(expModifierRoot, expModifierText, AxieFormulaHelper.IsXpBonusEnabled(), AxieFormulaHelper.GetXpBonusFactor());
        RefreshRewardBonusModifier(shardModifierRoot, shardModifierText, AxieFormulaHelper.IsShardBonusEnabled(), AxieFormulaHelper.GetShardBonusFactor());
    }

    private static void RefreshRewardBonusModifier(GameObject modifierRoot, TextMeshProUGUI modifierText, bool enabled, float factor)
    {
        if (modifierRoot != null) {
            modifierRoot.SetActive(enabled);
        }

        if (enabled && modifierText != null) {
            modifierText.text = FormatRewardBonusFactor(factor);
        }
    }

    /// <summary>
    /// NaN, infinite values and factors below 1 are shown as 1, and at most two decimals are
    /// printed with the invariant culture. For example, 1.5 gives "1.5x", 2 gives "2x", 1.333 gives
    /// "1.33x" and 0.5 gives "1x".
    /// </summary>
    public static string FormatRewardBonusFactor(float factor)
    {
        var normalizedFactor = float.IsNaN(factor) || float.IsInfinity(factor) || factor < 1 ? 1 : factor;
        return normalizedFactor.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + "x";
    }

    public void RefreshFavouriteButton()
    {
        // The star shows only for a focused, unlocked stage. starOnRoot and starOffRoot are always
        // set to opposite states.
        var hasFocusedStage = focusedStageNode != null &&
                              focusedStageNode.stageRef != null &&
                              StageFavouriteHelper.IsStageUnlocked(focusedStageNode.stageRef.stageNo);

        if (favouriteButtonRoot != null) {
            favouriteButtonRoot.SetActive(hasFocusedStage);
        }

        var isFavourite = hasFocusedStage && StageFavouriteHelper.IsFavourite(focusedStageNode.stageRef.stageNo);
        if (starOnRoot != null) {
            starOnRoot.SetActive(isFavourite);
        }

        if (starOffRoot != null) {
            starOffRoot.SetActive(!isFavourite);
        }
    }

    public void ToggleFavouriteSelectedStage()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        if (focusedStageNode == null || focusedStageNode.stageRef == null) {
            RefreshFavouriteButton();
            return;
        }

        var stageNo = focusedStageNode.stageRef.stageNo;
        if (!StageFavouriteHelper.IsStageUnlocked(stageNo)) {
            RefreshFavouriteButton();
            return;
        }

        // The favourites-view state is captured before RefreshFavouriteGroup runs, because
        // removing the last favourite destroys that group and already moves the focus to group 0.
        var wasFavouriteGroupSelected = IsFavouriteGroupSelected();
        var shouldFavourite = !StageFavouriteHelper.IsFavourite(stageNo);
        // A false result is treated as the favourite limit being reached, so the user gets the
        // message and nothing else changes.
        if (!StageFavouriteHelper.TrySetFavourite(stageNo, shouldFavourite)) {
            DisplayFavouriteLimitReachedMessage();
            RefreshFavouriteButton();
            return;
        }

        RefreshFavouriteGroup();
        RefreshStageFavouriteIcons();
        FilterByStageGroup();

        // Unfavouriting while in the favourites view leaves the current stage hidden by the
        // filter, so the selection moves to the next usable favourite, or to the default group
        // when none is left.
        if (wasFavouriteGroupSelected && !shouldFavourite && IsFavouriteGroupSelected()) {
            DeselectStage();
            if (!SelectFirstFavouriteStage()) {
                SelectStageGroup(0);
            }
        }

        RefreshFavouriteButton();
    }

    private void DisplayFavouriteLimitReachedMessage()
    {
        if (axieLobbyController != null) {
            axieLobbyController.DisplayMessagePanel("Unavailable", "You can only favourite up to " + StageFavouriteHelper.GetMaxFavouriteCount() + " stages.");
        }
    }

    /// <summary>
    /// The battle button's canvas group is handed over, prepared with "..." text, and the lobby
    /// controller handles the rest of the battle start.
    /// </summary>
    public void InitiateBattle()
    {
        axieLobbyController.AttemptInitiateBattle(
            LobbyBusyButtonUtility.Prepare(battleButtonCanvasGroup, "...")
        );
    }
}
