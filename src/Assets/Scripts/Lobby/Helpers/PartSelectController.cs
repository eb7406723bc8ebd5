using System;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

/// <summary>
/// Public fields are wired in the inspector, and private widget fields are looked up at runtime by
/// ResolveTrainingScaffold. Most public handlers index axieList[axieIndex] without checks, so the
/// list must hold at least one axie before the panel is used.
/// </summary>
public class PartSelectController : MonoBehaviour
{
    public GameObject partSelectPanel;

    public DojoSelectionController dojoSelectionController;

    /// <summary>
    /// These three arrays are indexed by part slot, and RefreshPartDisplay writes slots 0 to 5, so
    /// each array needs at least six entries.
    /// </summary>
    public Image[] partImages;
    public TextMeshProUGUI[] partLevelTexts;
    public GameObject[] partSelectedRoots;

    public Image axieCharacterImage;
    public AxieMixerController axieMixer;
    public TextMeshProUGUI axieLevelText;
    public TextMeshProUGUI axieSpiritGradeText;
    public TextMeshProUGUI axieNameText;

    public ScrollRect skillScrollRect;
    public VerticalLayoutGroup skillVerticalLayoutGroup;
    public GameObject[] skillRoots;
    public CanvasGroup[] skillGroups;
    public TextMeshProUGUI[] skillLevelTexts;
    public TextMeshProUGUI[] skillNameTexts;
    public Slider[] skillExpBarSliders;
    public TextMeshProUGUI[] skillExpBarTexts;
    public Image[] skillResourceRequirementImages;
    public TextMeshProUGUI[] skillResourceRequirementTexts;
    public GameObject[] skillActiveRoots;
    public GameObject[] skillPassiveRoots;
    public GameObject[] skillTriggerRoots;
    public TextMeshProUGUI[] skillActiveDescTexts;
    public TextMeshProUGUI[] skillPassiveDescTexts;
    public TextMeshProUGUI[] skillTriggerDescTexts;

    public Image axieClassImage;
    public Image axieBaseAffinityImage;
    /// <summary>
    /// These sprites serve two purposes: they show the axie's base affinity, and they act as the
    /// icon for a skill's gem requirement in SetSkillRequirementDisplay.
    /// </summary>
    public Sprite moonSprite;
    public Sprite sunSprite;
    public Sprite starSprite;

    public Button trainButton;
    public Button trainMaxButton;
    public TextMeshProUGUI trainingQuoteText;
    public TextMeshProUGUI trainingMaxReachText;
    public TextMeshProUGUI trainingTopUpText;

    /// <summary>
    /// Like the part arrays, these lists are indexed by slot 0 to 5 and need at least six entries.
    /// </summary>
    public List<Image> partStage1GemImages;
    public List<Image> partStage2GemImages;
    public List<Image> partStage3GemImages;
    public List<GameObject> partScrollOnRoots;
    public List<GameObject> partScrollOffRoots;


    // part evo level filter
    public GameObject evoLevel1FilterFocused;
    /// <summary>
    /// Each filter has a Focused object, shown while that filter is active, and a Select object,
    /// shown while it can be picked. Both morph objects stay hidden when the selected part has no
    /// morph id.
    /// </summary>
    public GameObject evoLevel1FilterSelect;
    public GameObject evoLevel2FilterFocused;
    public GameObject evoLevel2FilterSelect;
    public GameObject evoLevelMorphFilterFocused;
    public GameObject evoLevelMorphFilterSelect;
    /// <summary>
    /// The handlers here set this to 1, 2 or 4. It is passed with the part id to
    /// SkillDescHelper.GetPartId, and the value 4 chooses the part's morph id instead.
    /// </summary>
    public int evoLevelIndex = 1;

    /// <summary>
    /// Filled from the session, either with or without starter axies depending on
    /// GetShowStarterAxies. PrevAxie and NextAxie wrap axieIndex around this list.
    /// </summary>
    public List<Axie> axieList;
    public int axieIndex;
    public int partIndex; // to represent selected part, not index list in order for the proper display order in axie details

    private TextMeshProUGUI trainButtonText;
    private TextMeshProUGUI trainMaxButtonText;
    private Button trainingTargetMinusButton;
    private Button trainingTargetPlusButton;
    private PartTrainingUpgradePreview nextTrainingPreview;
    private PartTrainingUpgradePreview maxTrainingPreview;
    /// <summary>
    /// Holds the gems spent by the request in flight. ApplyTrainingUpgradeCurrencyDelta reads it on
    /// success, and it is reset to 0 after every response.
    /// </summary>
    private int pendingTrainingGemTopUpCost;
    /// <summary>
    /// The target level belongs to the part named by selectedTrainingPartKey. When the key no
    /// longer matches the shown part, SyncSelectedTrainingTarget resets the target to the part's
    /// level + 1.
    /// </summary>
    private int selectedTrainingTargetLevel;
    private string selectedTrainingPartKey;
    /// <summary>
    /// Set once, so the path lookups and button rewiring run only a single time.
    /// </summary>
    private bool trainingUpgradeUiInitialized;
    /// <summary>
    /// True from submit until the API callback. While it is set, every training button is disabled
    /// and shows "...", and both StartTrainingUpgrade and SubmitTrainingUpgrade return early.
    /// </summary>
    private bool trainingUpgradeRequestActive;
    /// <summary>
    /// Parallel arrays where entry i belongs to target level i + 1. They start empty, so
    /// RefreshLevelFilter does nothing until ResolveTrainingScaffold resizes them to ten entries.
    /// </summary>
    private Button[] targetLevelButtons = new Button[0];
    private CanvasGroup[] targetLevelButtonGroups = new CanvasGroup[0];
    private GameObject[] targetLevelSelectedRoots = new GameObject[0];
    private GameObject targetSkillLevelRoot;
    private CanvasGroup targetSkillLevelCanvasGroup;
    private TextMeshProUGUI targetSkillNameText;
    private TextMeshProUGUI targetSkillLevelText;
    private Slider targetSkillLevelExpSlider;
    private TextMeshProUGUI targetSkillLevelExpText;
    private GameObject targetSkillResourceRoot;
    private Image targetSkillResourceImage;
    private TextMeshProUGUI targetSkillResourceText;
    private GameObject targetSkillActiveRoot;
    private GameObject targetSkillPassiveRoot;
    private GameObject targetSkillTriggerRoot;
    private TextMeshProUGUI targetSkillActiveDescText;
    private TextMeshProUGUI targetSkillPassiveDescText;
    private TextMeshProUGUI targetSkillTriggerDescText;
    private Transform levelFilterRoot;
    private Transform levelArrowTransform;
    private Slider trainingSkillExpSlider;
    private TextMeshProUGUI trainingSkillExpText;
    private GameObject trainingRequiredRoot;
    private GameObject trainingShardRoot;
    private TextMeshProUGUI trainingShardCountText;
    private GameObject trainingGemRoot;
    private TextMeshProUGUI trainingGemCountText;
    /// <summary>
    /// Holds the pending deferred layout pass, so that scheduling a new pass can stop the old one
    /// first.
    /// </summary>
    private Coroutine trainingLayoutRefreshCoroutine;

    /// <summary>
    /// Entry point for opening the panel from scratch: it resets the selection to the first axie,
    /// then shows the panel.
    /// </summary>
    public void InitializeAndDisplayPartSelectionAxies() {
        InitializePartSelectionAxies();
        DisplayPartSelectPanel();
    }

    /// <summary>
    /// Resets the view to the first axie, first slot and stage 1. It also clears the target key, so
    /// the next refresh picks the default target level. The session list must not be empty, because
    /// RefreshAxieDisplay indexes it directly.
    /// </summary>
    public void InitializePartSelectionAxies() {
        if (AxieSessionHelper.GetShowStarterAxies()) {
            axieList = AxieSessionHelper.GetAxieList();
        } else {
            axieList = AxieSessionHelper.GetAxieListWithoutStarterAxies();
        }
        axieIndex = 0;
        partIndex = 0;
        evoLevelIndex = 1;
        selectedTrainingPartKey = null;
        selectedTrainingTargetLevel = 0;

        RefreshAxieDisplay();
    }
    
    // this is basically a hack and it only works for the dojo tutorial portion

    public RectTransform GetGuidanceHornPartTarget() {
        // Gives the tutorial a rect to highlight. It prefers the rect of the nearest Button on the
        // horn image or one of its parents, falls back to the image's own rect, and returns null
        // when no valid slot or image exists.
        int hornIndex = GetGuidancePartIndex(PartType.Horn);
        if (hornIndex < 0 || partImages == null || hornIndex >= partImages.Length || partImages[hornIndex] == null) {
            return null;
        }

        Button partButton = partImages[hornIndex].GetComponentInParent<Button>();
        if (partButton != null) {
            return partButton.GetComponent<RectTransform>();
        }
        return partImages[hornIndex].GetComponent<RectTransform>();
    }

    /// <summary>
    /// Returns null until trainButton is assigned, either in the inspector or by the path lookup in
    /// EnsureTrainingUpgradeUi.
    /// </summary>
    public RectTransform GetGuidanceTrainButtonTarget() {
        if (trainButton == null) {
            return null;
        }
        return trainButton.GetComponent<RectTransform>();
    }

    /// <summary>
    /// Looks for the first part on the current axie whose partBase.partType matches. Null parts and
    /// parts with no base are skipped.
    /// </summary>
    private int GetGuidancePartIndex(PartType partType) {
        if (axieList != null && axieIndex >= 0 && axieIndex < axieList.Count) {
            Axie currAxie = axieList[axieIndex];
            if (currAxie != null && currAxie.parts != null) {
                for (int i = 0; i < currAxie.parts.Length; i++) {
                    Part currPart = currAxie.parts[i];
                    if (currPart == null || currPart.partBase == null) {
                        continue;
                    }
                    if (currPart.partBase.partType.Equals(partType)) {
                        return i;
                    }
                }
            }
        }

        // Used when no axie data matches. The enum's numeric value is taken directly as the slot
        // index, which assumes PartType order matches partImages slot order, and -1 is returned
        // when that index falls outside partImages.
        int fallbackIndex = (int)partType;
        if (partImages == null || fallbackIndex < 0 || fallbackIndex >= partImages.Length) {
            return -1;
        }
        return fallbackIndex;
    }

    /// <summary>
    /// Rebuilds the list from the session but keeps axieIndex, partIndex, the stage filter and the
    /// target selection. That way, the same slot stays on screen after a training result updates
    /// the session.
    /// </summary>
    public void ReloadAxieFromSession() {
        if (AxieSessionHelper.GetShowStarterAxies()) {
            axieList = AxieSessionHelper.GetAxieList();
        } else {
            axieList = AxieSessionHelper.GetAxieListWithoutStarterAxies();
        }
        RefreshAxieDisplay();
    }

    /// <summary>
    /// Makes stage 1 the active filter. The morph filter appears as selectable only when the part
    /// has a morph id. RefreshPartDisplay then applies these same states again through
    /// RefreshEvoFilterDisplay.
    /// </summary>
    public void SelectPart1EvoFilter() {
        Axie currAxie = axieList[axieIndex];
        Part currPart = currAxie.parts[partIndex];

        MasterAudio.PlaySoundAndForget("ButtonClick");

        evoLevelIndex = 1;
        evoLevel1FilterFocused.SetActive(true);
        evoLevel1FilterSelect.SetActive(false);
        evoLevel2FilterFocused.SetActive(false);
        evoLevel2FilterSelect.SetActive(true);
        if (StringUtil.IsNotBlank(currPart.morphPartId)) {
            evoLevelMorphFilterFocused.SetActive(false);
            evoLevelMorphFilterSelect.SetActive(true);
        } else {
            evoLevelMorphFilterFocused.SetActive(false);
            evoLevelMorphFilterSelect.SetActive(false);
        }

        RefreshPartDisplay();
    }

    /// <summary>
    /// Same as the stage 1 handler, but stage 2 becomes the focused filter and stage 1 becomes
    /// selectable.
    /// </summary>
    public void SelectPart2EvoFilter() {
        Axie currAxie = axieList[axieIndex];
        Part currPart = currAxie.parts[partIndex];

        MasterAudio.PlaySoundAndForget("ButtonClick");

        evoLevelIndex = 2;
        evoLevel1FilterFocused.SetActive(false);
        evoLevel1FilterSelect.SetActive(true);
        evoLevel2FilterFocused.SetActive(true);
        evoLevel2FilterSelect.SetActive(false);
        if (StringUtil.IsNotBlank(currPart.morphPartId)) {
            evoLevelMorphFilterFocused.SetActive(false);
            evoLevelMorphFilterSelect.SetActive(true);
        } else {
            evoLevelMorphFilterFocused.SetActive(false);
            evoLevelMorphFilterSelect.SetActive(false);
        }

        RefreshPartDisplay();
    }

    /// <summary>
    /// Does not check whether the part has a morph. If it has none, RefreshPartDisplay sets
    /// evoLevelIndex back to 1 and redraws the filters to match.
    /// </summary>
    public void SelectPartMorphFilter() {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        evoLevelIndex = 4; // index 4 is for morph skill
        evoLevel1FilterFocused.SetActive(false);
        evoLevel1FilterSelect.SetActive(true);
        evoLevel2FilterFocused.SetActive(false);
        evoLevel2FilterSelect.SetActive(true);
        evoLevelMorphFilterFocused.SetActive(true);
        evoLevelMorphFilterSelect.SetActive(false);

        RefreshPartDisplay();
    }

    /// <summary>
    /// Derives every filter object's state from evoLevelIndex, skipping objects that are null. For
    /// example, evoLevelIndex 2 on a part with a morph gives: stage 1 Select on, stage 2 Focused
    /// on, morph Select on, and every other object off.
    /// </summary>
    private void RefreshEvoFilterDisplay(Part currPart) {
        bool hasMorph = currPart != null && StringUtil.IsNotBlank(currPart.morphPartId);
        if (!hasMorph && evoLevelIndex == 4) {
            evoLevelIndex = 1;
        }

        if (evoLevel1FilterFocused != null) {
            evoLevel1FilterFocused.SetActive(evoLevelIndex == 1);
        }
        if (evoLevel1FilterSelect != null) {
            evoLevel1FilterSelect.SetActive(evoLevelIndex != 1);
        }
        if (evoLevel2FilterFocused != null) {
            evoLevel2FilterFocused.SetActive(evoLevelIndex == 2);
        }
        if (evoLevel2FilterSelect != null) {
            evoLevel2FilterSelect.SetActive(evoLevelIndex != 2);
        }
        if (evoLevelMorphFilterFocused != null) {
            evoLevelMorphFilterFocused.SetActive(hasMorph && evoLevelIndex == 4);
        }
        if (evoLevelMorphFilterSelect != null) {
            evoLevelMorphFilterSelect.SetActive(hasMorph && evoLevelIndex != 4);
        }
    }

    /// <summary>
    /// Wraps from the first axie to the last. partIndex and the stage filter carry over, and the
    /// target key is cleared so the new axie starts at its default target level.
    /// </summary>
    public void PrevAxie() {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        axieIndex--;
        if (axieIndex < 0) {
            axieIndex = axieList.Count - 1;
        }
        selectedTrainingPartKey = null;
        selectedTrainingTargetLevel = 0;
        RefreshAxieDisplay();
    }

    /// <summary>
    /// Wraps from the last axie back to index 0. The slot and stage carry over, and the target is
    /// reset just as in PrevAxie.
    /// </summary>
    public void NextAxie() {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        axieIndex++;
        if (axieIndex >= axieList.Count) {
            axieIndex = 0;
        }
        selectedTrainingPartKey = null;
        selectedTrainingTargetLevel = 0;
        RefreshAxieDisplay();
    }

    /// <summary>
    /// The index comes from the slot button's click argument and is not range-checked here, so it
    /// must be 0 to 5 because RefreshPartDisplay indexes parts with it. The stage filter is kept.
    /// </summary>
    public void SelectPart(int selectedPartIndex) {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        partIndex = selectedPartIndex;
        selectedTrainingPartKey = null;
        selectedTrainingTargetLevel = 0;
        RefreshPartDisplay();
    }

    /// <summary>
    /// Pushes the axie into the mixer, then fills in name, level, spirit grade and class. If the
    /// affinity is not Moon, Sun or Star, the previous affinity sprite stays in place.
    /// </summary>
    public void RefreshAxieDisplay() {
        Axie currAxie = axieList[axieIndex];

        axieMixer.axie = currAxie;
        axieMixer.InitiateMix();
        axieNameText.text = currAxie.name;
        axieLevelText.text = currAxie.level.ToString();
        RefreshAxieSpiritGradeText(currAxie);

        axieClassImage.sprite = currAxie.axieBase.classSprite;
        if (currAxie.axieBase.baseAffinity.Equals(AxieGemType.Moon)) {
            axieBaseAffinityImage.sprite = moonSprite;
        } else if (currAxie.axieBase.baseAffinity.Equals(AxieGemType.Sun)) {
            axieBaseAffinityImage.sprite = sunSprite;
        } else if (currAxie.axieBase.baseAffinity.Equals(AxieGemType.Star)) {
            axieBaseAffinityImage.sprite = starSprite;
        }

        RefreshPartDisplay();
    }

    /// <summary>
    /// Draws all six slot cards, then the detail side for partIndex. The current axie's parts array
    /// needs at least six entries, each with a partBase.
    /// </summary>
    public void RefreshPartDisplay() {
        Axie currAxie = axieList[axieIndex];

        //to refresh the card display
        for (int i = 0; i <= 5; i++) {
            Part currPart = currAxie.parts[i];
            bool hasMorph = StringUtil.IsNotBlank(currPart.morphPartId);
            int currEvoLevel = currPart.evoLevel;
            partLevelTexts[i].text = "Lv " + currPart.level.ToString();
            partImages[i].sprite = currPart.partBase.image;

            // Part selected button glow effect, only one will appear at a time
            if (i == partIndex) {
                partSelectedRoots[i].SetActive(true);
            } else {
                partSelectedRoots[i].SetActive(false);
            }

            //for stages, currently unused
            Sprite partGemSprite = AxieDatabaseHelper.GetPartGemSprite(currPart.partBase.partClass);
            Sprite noneGemSprite = AxieDatabaseHelper.GetPartGemSprite(AxieClass.None);
            if (currEvoLevel == 3) {
                partStage1GemImages[i].sprite = partGemSprite;
                partStage2GemImages[i].sprite = partGemSprite;
                partStage3GemImages[i].sprite = partGemSprite;
            } else if (currEvoLevel == 2) {
                partStage1GemImages[i].sprite = partGemSprite;
                partStage2GemImages[i].sprite = partGemSprite;
                partStage3GemImages[i].sprite = noneGemSprite;
            } else {
                partStage1GemImages[i].sprite = partGemSprite;
                partStage2GemImages[i].sprite = noneGemSprite;
                partStage3GemImages[i].sprite = noneGemSprite;
            }

            
            // special display for parts with morph skills
            if (hasMorph) {
                partScrollOnRoots[i].SetActive(true);
                partScrollOffRoots[i].SetActive(false);
            } else {
                partScrollOnRoots[i].SetActive(false);
                partScrollOffRoots[i].SetActive(false);
            }
        }

        // to refresh the details display
        Part currPartSelected = currAxie.parts[partIndex];
        bool currHasMorph = StringUtil.IsNotBlank(currPartSelected.morphPartId);
        if(!currHasMorph && evoLevelIndex == 4) {
            evoLevelIndex = 1;
        }

        //part details
        RefreshEvoFilterDisplay(currPartSelected);

        // part with morph, show the morph filter as selectable
        if(currHasMorph && evoLevelIndex != 4) {
            evoLevelMorphFilterFocused.SetActive(false);
            evoLevelMorphFilterSelect.SetActive(true);
        }

        // Rebuilds the preview and training widgets for the selected slot, then resets the skill
        // scroll to the top.
        RefreshTrainingUpgradeDisplay(currAxie, currPartSelected);

        ForceScrollRectMax();
    }

    /// <summary>
    /// Disables the outer layout group while the content's layout and size fitter are recalculated,
    /// then sets verticalNormalizedPosition to 1, which is the top of a vertical ScrollRect, and
    /// turns the group back on. It returns early when any needed reference is missing.
    /// </summary>
    public void ForceScrollRectMax() {
        if (skillScrollRect == null || skillScrollRect.content == null || skillVerticalLayoutGroup == null) {
            return;
        }

        skillVerticalLayoutGroup.enabled = false;
        Canvas.ForceUpdateCanvases();

        VerticalLayoutGroup contentLayoutGroup = skillScrollRect.content.GetComponent<VerticalLayoutGroup>();
        ContentSizeFitter contentSizeFitter = skillScrollRect.content.GetComponent<ContentSizeFitter>();
        if (contentLayoutGroup != null) {
            contentLayoutGroup.CalculateLayoutInputVertical();
        }
        if (contentSizeFitter != null) {
            contentSizeFitter.SetLayoutVertical();
        }

        skillScrollRect.verticalNormalizedPosition = 1;
        skillVerticalLayoutGroup.enabled = true;
    }

    /// <summary>
    /// The one-time widget lookup runs first, so the refresh below has its widgets. The panel is
    /// activated before the deferred layout pass is scheduled, because that pass does nothing while
    /// the panel is inactive in the hierarchy.
    /// </summary>
    public void DisplayPartSelectPanel() {
        EnsureTrainingUpgradeUi();
        MasterAudio.PlaySoundAndForget("ButtonClick");

        partSelectPanel.SetActive(true);
        RefreshTrainingUpgradeDisplayFromSelection();
        ScheduleDeferredTrainingLayoutRefresh();
    }

    /// <summary>
    /// Plays the click sound and hides the panel. HidePartSelectPanel does the same silently and is
    /// meant for callers that close the panel from code.
    /// </summary>
    public void ClosePartSelectPanel() {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        HidePartSelectPanel();
    }

    public void HidePartSelectPanel() {
        partSelectPanel.SetActive(false);
    }

    /// <summary>
    /// EnsureTrainingUpgradeUi wires trainButton to this handler. PrepareCurrentTrainingTarget
    /// rebuilds nextTrainingPreview before it is passed on, so the preview always matches the
    /// current selection and wallet.
    /// </summary>
    public void ConfirmPartSelection() {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        PrepareCurrentTrainingTarget();
        StartTrainingUpgrade(nextTrainingPreview);
    }

    public void InitiateNextPartTraining() {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        PrepareCurrentTrainingTarget();
        StartTrainingUpgrade(nextTrainingPreview);
    }

    public void InitiateMaxPartTraining() {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        PrepareCurrentTrainingTarget();
        StartTrainingUpgrade(maxTrainingPreview);
    }

    /// <summary>
    /// Lowers the target by one. AdjustTrainingTargetLevel keeps it at or above current level + 1.
    /// </summary>
    public void PreviousTrainingTargetLevel() {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        AdjustTrainingTargetLevel(-1);
    }

    /// <summary>
    /// Raises the target by one. AdjustTrainingTargetLevel keeps it at or below the preview's max
    /// level.
    /// </summary>
    public void NextTrainingTargetLevel() {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        AdjustTrainingTargetLevel(1);
    }

    /// <summary>
    /// Clamps the requested level to the range current + 1 through max. For example, with current 3
    /// and max 7, a request of 2 becomes 4 and a request of 9 becomes 7. Nothing changes when the
    /// part is already maxed.
    /// </summary>
    public void SelectTrainingTargetLevel(int targetLevel) {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        PrepareCurrentTrainingTarget();
        if (nextTrainingPreview == null || nextTrainingPreview.isMaxLevel) {
            return;
        }

        int minTargetLevel = nextTrainingPreview.currentLevel + 1;
        int maxTargetLevel = nextTrainingPreview.maxLevel;
        selectedTrainingTargetLevel = Mathf.Clamp(targetLevel, minTargetLevel, maxTargetLevel);
        RefreshTrainingUpgradeDisplayFromSelection();
    }

    /// <summary>
    /// API callback for SubmitTrainingUpgrade. The in-flight flag is cleared first, so the redraw
    /// that follows enables the buttons again on both the success and failure paths.
    /// </summary>
    public void CheckPartTrainingUpgradeResponseAndRefresh() {
        trainingUpgradeRequestActive = false;
        RefreshTrainingUpgradeDisplayFromSelection();

        InitiateTrainingResponse trainingResponse = APIHelper.instance.initiateTrainingResponse;
        // Success requires a response, a result code of "0" and a data payload. Anything else,
        // including a null response, takes the failure branch.
        if (trainingResponse != null && trainingResponse.resultCode != null && trainingResponse.resultCode.Equals("0") && trainingResponse.data != null) {
            MasterAudio.PlaySoundAndForget("Positive");

            TrainingHelper.RemoveBonusExpFromTrainingResult(trainingResponse.data);
            // Must run before pendingTrainingGemTopUpCost is reset at the end of this method,
            // because it reads the gem cost of this request.
            ApplyTrainingUpgradeCurrencyDelta(trainingResponse.data);
            if (trainingResponse.data.newAxiePartExtData != null) {
                AxieSessionHelper.UpdateAxieInList(trainingResponse.data.newAxiePartExtData);
            }

            AxieLobbyController lobbyController = GetLobbyController();
            if (lobbyController != null) {
                lobbyController.RefreshUi(LobbyUiScope.Header | LobbyUiScope.Quests | LobbyUiScope.Dojo, false);
            }

            // Rebuilds axieList from the updated session, so the new part level is shown. The
            // second redraw then builds a preview from the new level and wallet.
            ReloadAxieFromSession();
            RefreshTrainingUpgradeDisplayFromSelection();
            ScheduleDeferredTrainingLayoutRefresh();

            DojoResultController dojoResultController = GetDojoResultController();
            if (dojoResultController != null) {
                dojoResultController.InitializeDojoResult();
                dojoResultController.DisplayDojoResult();
            }
        } else {
            // Shows the server's message when one exists, and the fixed fallback text otherwise.
            string failureMessage = trainingResponse != null && !string.IsNullOrEmpty(trainingResponse.resultMessage) ? trainingResponse.resultMessage : "Training failed";
            DisplayTrainingError(failureMessage);
        }

        pendingTrainingGemTopUpCost = 0;
    }

    /// <summary>
    /// Writes the shown axie and part into AxieSessionHelper and clears the training gym, then
    /// rebuilds the preview. SubmitTrainingUpgrade reads the axie and part back from the session,
    /// so this must run first. It does nothing when the list is empty or partIndex is past the
    /// parts array.
    /// </summary>
    private void PrepareCurrentTrainingTarget() {
        if (axieList == null || axieList.Count == 0) {
            return;
        }

        Axie currAxie = axieList[Mathf.Clamp(axieIndex, 0, axieList.Count - 1)];
        if (currAxie == null || currAxie.parts == null || currAxie.parts.Length <= partIndex) {
            return;
        }

        Part currPart = currAxie.parts[partIndex];
        AxieSessionHelper.SetTrainingAxie(currAxie);
        AxieSessionHelper.SetTrainingPart(currPart);
        AxieSessionHelper.SetTrainingGym(null);
        RefreshTrainingUpgradeDisplay(currAxie, currPart);
    }

    /// <summary>
    /// Redraws the training widgets for the current selection, clamping axieIndex into range. It
    /// does nothing when there is no axie or slot to show.
    /// </summary>
    private void RefreshTrainingUpgradeDisplayFromSelection() {
        if (axieList == null || axieList.Count == 0) {
            return;
        }

        Axie currAxie = axieList[Mathf.Clamp(axieIndex, 0, axieList.Count - 1)];
        if (currAxie == null || currAxie.parts == null || currAxie.parts.Length <= partIndex) {
            return;
        }

        RefreshTrainingUpgradeDisplay(currAxie, currAxie.parts[partIndex]);
    }

    /// <summary>
    /// A missing wallet counts as zero shards and zero gems. The target is synced before the
    /// preview is built, because the preview is computed for selectedTrainingTargetLevel.
    /// </summary>
    private void RefreshTrainingUpgradeDisplay(Axie currAxie, Part currPart) {
        EnsureTrainingUpgradeUi();

        AccountWalletObj currAccountWallet = AxieSessionHelper.GetAccountWallet();
        int currShardBalance = currAccountWallet != null ? currAccountWallet.shardAmount : 0;
        int currGemBalance = currAccountWallet != null ? currAccountWallet.gemAmount : 0;
        SyncSelectedTrainingTarget(currAxie, currPart);
        nextTrainingPreview = PartTrainingUpgradeHelper.BuildTargetPreview(currPart, selectedTrainingTargetLevel, currShardBalance, currGemBalance, currAxie);
        maxTrainingPreview = null;

        RefreshTargetSkillDisplay(currPart, nextTrainingPreview);
        RefreshLevelFilter(nextTrainingPreview);
        RefreshTrainingSkillExpBar(nextTrainingPreview);
        RefreshTrainingCostDisplay(nextTrainingPreview);
        ScheduleDeferredTrainingLayoutRefresh();

        // Every training control is hidden when there is no preview, the part is maxed, or the
        // preview is invalid for a reason other than spirit grade. A spirit-grade-locked preview
        // keeps the button visible so it can show the requirement.
        if (nextTrainingPreview == null || nextTrainingPreview.isMaxLevel || (!nextTrainingPreview.isValid && !nextTrainingPreview.isSpiritGradeLocked)) {
            SetTrainingButton(trainButton, trainButtonText, "", false, false);
            SetTrainingButton(trainMaxButton, trainMaxButtonText, "", false, false);
            SetTrainingButton(trainingTargetMinusButton, null, "", false, false);
            SetTrainingButton(trainingTargetPlusButton, null, "", false, false);
            SetText(trainingQuoteText, "");
            SetText(trainingMaxReachText, "");
            SetText(trainingTopUpText, "");
            return;
        }

        bool isSpiritGradeLocked = nextTrainingPreview.isSpiritGradeLocked;
        // Training is affordable only when no request is in flight, the spirit grade allows it,
        // and either shards alone or shards plus a gem top-up cover the cost.
        bool canAffordTraining = !trainingUpgradeRequestActive && !isSpiritGradeLocked && (nextTrainingPreview.CanAffordWithShards() || nextTrainingPreview.CanAffordWithGemTopUp());

        // The button stays visible. Its label is either "TRAIN" or the spirit grade requirement,
        // and it is interactable only when training is affordable.
        SetTrainingButton(trainButton, trainButtonText, isSpiritGradeLocked ? BuildSpiritGradeRequirementText(nextTrainingPreview) : "TRAIN", true, canAffordTraining);
        // Minus is enabled while the target is above current + 1, and plus while it is below max.
        // For example, current 2, target 3 and max 5 give a disabled minus and an enabled plus.
        SetTrainingButton(trainingTargetMinusButton, null, "", true, !trainingUpgradeRequestActive && selectedTrainingTargetLevel > nextTrainingPreview.currentLevel + 1);
        SetTrainingButton(trainingTargetPlusButton, null, "", true, !trainingUpgradeRequestActive && selectedTrainingTargetLevel < nextTrainingPreview.maxLevel);
        SetTrainingButton(trainMaxButton, trainMaxButtonText, "", false, false);
        SetText(trainingQuoteText, "");
        SetText(trainingMaxReachText, "");
        SetText(trainingTopUpText, isSpiritGradeLocked ? BuildSpiritGradeRequirementText(nextTrainingPreview) : "");
    }

    private void RefreshTargetSkillDisplay(Part currPart, PartTrainingUpgradePreview preview) {
        if (targetSkillLevelRoot == null) {
            return;
        }

        // Uses the preview's target level when it is positive, then the part's level, then 1, and
        // clamps the result to the range 1 through the database max. So a preview targeting level
        // 5 shows the level 5 skill.
        int currSkillLevel = preview != null && preview.targetLevel > 0 ? preview.targetLevel : currPart != null ? currPart.level : 1;
        currSkillLevel = Mathf.Clamp(currSkillLevel, 1, AxieDatabaseHelper.GetMaxPartLevel());
        PartBase selectedPartBase = GetSelectedStagePartBase(currPart);
        AxieSkillBase axieSkillBase = selectedPartBase != null ? AxieDatabaseHelper.GetAxieSkillBase(selectedPartBase, currSkillLevel) : null;
        bool canShowSkill = selectedPartBase != null && axieSkillBase != null;

        // The card never takes input, since its canvas group is made non-interactive and ignores
        // raycasts. It is hidden whenever no stage base or skill data is found.
        targetSkillLevelRoot.SetActive(canShowSkill);
        if (targetSkillLevelCanvasGroup != null) {
            targetSkillLevelCanvasGroup.alpha = canShowSkill ? 1f : 0.5f;
            targetSkillLevelCanvasGroup.interactable = false;
            targetSkillLevelCanvasGroup.blocksRaycasts = false;
        }
        if (!canShowSkill) {
            return;
        }

        SetTextValue(targetSkillNameText, selectedPartBase.partName);
        SetTextValue(targetSkillLevelText, "Lv " + currSkillLevel);
        RefreshSkillExpSlider(targetSkillLevelExpSlider, targetSkillLevelExpText, preview);
        SetSkillRequirementDisplay(axieSkillBase.GetSkillRequirement(), targetSkillResourceRoot, targetSkillResourceImage, targetSkillResourceText);
        SetSkillEffectDisplay(targetSkillActiveRoot, targetSkillActiveDescText, axieSkillBase.GetActiveSkillEffectDesc());
        SetSkillEffectDisplay(targetSkillPassiveRoot, targetSkillPassiveDescText, axieSkillBase.GetPassiveSkillEffectDesc());
        SetSkillEffectDisplay(targetSkillTriggerRoot, targetSkillTriggerDescText, axieSkillBase.GetTriggerSkillEffectDesc());
        ForceLayoutRefresh(targetSkillLevelRoot);
    }

    private void RefreshLevelFilter(PartTrainingUpgradePreview preview) {
        if (targetLevelButtons == null || targetLevelButtons.Length == 0) {
            return;
        }

        // Without a preview, the database max level applies and the current level counts as 0.
        int maxLevel = preview != null && preview.maxLevel > 0 ? preview.maxLevel : AxieDatabaseHelper.GetMaxPartLevel();
        int currentLevel = preview != null ? preview.currentLevel : 0;
        bool canSelectTargetLevel = preview != null && !preview.isMaxLevel;

        for (int i = 0; i < targetLevelButtons.Length; i++) {
            int targetLevel = i + 1;
            Button targetButton = targetLevelButtons[i];
            if (targetButton == null) {
                continue;
            }

            // Buttons above the part's max level are hidden. Buttons that were generated for
            // levels 8 to 10 become active only here.
            bool isConfiguredLevel = targetLevel <= maxLevel;
            targetButton.gameObject.SetActive(isConfiguredLevel);

            // Levels at or below the current level are already reached. They are not interactable,
            // are drawn at half alpha, and are never marked as selected.
            bool isCurrentLevel = targetLevel <= currentLevel;
            bool isTargetSelectable = isConfiguredLevel && canSelectTargetLevel && !isCurrentLevel && !trainingUpgradeRequestActive;
            targetButton.interactable = isTargetSelectable;
            SetCanvasGroupState(targetLevelButtonGroups[i], isTargetSelectable, isCurrentLevel || !isTargetSelectable ? 0.5f : 1f);

            if (targetLevelSelectedRoots[i] != null) {
                targetLevelSelectedRoots[i].SetActive(isConfiguredLevel && targetLevel == selectedTrainingTargetLevel && !isCurrentLevel);
            }
        }

        if (levelArrowTransform != null) {
            // The arrow appears only when the current level is between 1 and max - 1 and a button
            // exists for that level. Otherwise it is hidden and sorted to the end.
            bool hasActiveArrowTarget = currentLevel > 0 && currentLevel < maxLevel && currentLevel <= targetLevelButtons.Length;
            levelArrowTransform.gameObject.SetActive(hasActiveArrowTarget);
            RefreshLevelFilterSiblingOrder(hasActiveArrowTarget ? currentLevel : 0);
        }

        ForceLayoutRefresh(levelFilterRoot != null ? levelFilterRoot.gameObject : null);
    }

    /// <summary>
    /// Rewrites the child order as: the "Level" label, then the buttons in level order, with the
    /// arrow placed right after the button for currentLevel. When currentLevel is 0 or less, the
    /// arrow goes last. For example, currentLevel 3 gives Level, B1, B2, B3, Arrow, B4 and so on.
    /// Null entries are skipped, so the indices stay consecutive.
    /// </summary>
    private void RefreshLevelFilterSiblingOrder(int currentLevel) {
        if (levelFilterRoot == null) {
            return;
        }

        int siblingIndex = 0;
        SetSiblingIndexIfFound(FindDirectChild(levelFilterRoot, "Level"), ref siblingIndex);

        for (int i = 0; i < targetLevelButtons.Length; i++) {
            Button targetButton = targetLevelButtons[i];
            if (targetButton == null) {
                continue;
            }

            SetSiblingIndexIfFound(targetButton.transform, ref siblingIndex);
            if (currentLevel == i + 1 && levelArrowTransform != null) {
                SetSiblingIndexIfFound(levelArrowTransform, ref siblingIndex);
            }
        }

        if (currentLevel <= 0 && levelArrowTransform != null) {
            SetSiblingIndexIfFound(levelArrowTransform, ref siblingIndex);
        }
    }

    /// <summary>
    /// Places the transform at the running index and then advances it. A null transform leaves the
    /// counter unchanged.
    /// </summary>
    private void SetSiblingIndexIfFound(Transform targetTransform, ref int siblingIndex) {
        if (targetTransform == null) {
            return;
        }
        targetTransform.SetSiblingIndex(siblingIndex++);
    }

    private void RefreshTrainingSkillExpBar(PartTrainingUpgradePreview preview) {
        RefreshSkillExpSlider(trainingSkillExpSlider, trainingSkillExpText, preview);
    }

    /// <summary>
    /// Hides the cost rows when there is no real target. The shard row reads "balance/required",
    /// for example "80/120". The gem row, reading "balance/cost", appears only when a gem top-up
    /// can cover the shortfall.
    /// </summary>
    private void RefreshTrainingCostDisplay(PartTrainingUpgradePreview preview) {
        if (!HasTrainingTargetPreview(preview)) {
            if (trainingRequiredRoot != null) {
                trainingRequiredRoot.SetActive(false);
            }
            if (trainingShardRoot != null) {
                trainingShardRoot.SetActive(false);
            }
            if (trainingGemRoot != null) {
                trainingGemRoot.SetActive(false);
            }
            return;
        }

        if (trainingRequiredRoot != null) {
            trainingRequiredRoot.SetActive(true);
        }

        if (trainingShardRoot != null) {
            trainingShardRoot.SetActive(true);
        }
        SetTextValue(trainingShardCountText, preview.currentShardBalance + "/" + preview.requiredShardSpend);

        bool canUseGemTopUp = preview.CanAffordWithGemTopUp();

        if (trainingGemRoot != null) {
            trainingGemRoot.SetActive(canUseGemTopUp);
        }

        if (canUseGemTopUp) {
            SetTextValue(trainingGemCountText, preview.currentGemBalance + "/" + preview.gemTopUpCost);
        }
    }

    /// <summary>
    /// A preview counts as a real target only if it is not maxed, its target lies above the current
    /// level and at or below max, and it costs a positive number of shards.
    /// </summary>
    private bool HasTrainingTargetPreview(PartTrainingUpgradePreview preview) {
        return preview != null && !preview.isMaxLevel && preview.targetLevel > preview.currentLevel && preview.targetLevel <= preview.maxLevel && preview.requiredShardSpend > 0;
    }

    /// <summary>
    /// There are four display states. No preview gives an empty bar with "0/0". A maxed part gives
    /// a full bar with "MAXED". A total of 0 or less gives "0/0". Otherwise the current exp is
    /// clamped to the range 0 through total, so a current exp of 250 against a total of 200 shows
    /// "200/200".
    /// </summary>
    private void RefreshSkillExpSlider(Slider slider, TextMeshProUGUI label, PartTrainingUpgradePreview preview) {
        if (preview == null) {
            SetSliderValue(slider, 0f, 1f, 0f);
            SetTextValue(label, "0/0");
            return;
        }

        if (preview.isMaxLevel) {
            SetSliderValue(slider, 0f, 1f, 1f);
            SetTextValue(label, "MAXED");
            return;
        }

        int totalExp = Mathf.Max(0, preview.totalTargetSkillExp);
        int currentExp = Mathf.Clamp(preview.currentTargetSkillExp, 0, totalExp);

        if (totalExp <= 0) {
            SetSliderValue(slider, 0f, 1f, 0f);
            SetTextValue(label, "0/0");
            return;
        }

        SetSliderValue(slider, 0f, totalExp, currentExp);
        SetTextValue(label, currentExp + "/" + totalExp);
    }

    /// <summary>
    /// The range is set before the value, and the value is also clamped explicitly, so it always
    /// falls inside the new range.
    /// </summary>
    private void SetSliderValue(Slider slider, float minValue, float maxValue, float value) {
        if (slider == null) {
            return;
        }

        slider.minValue = minValue;
        slider.maxValue = maxValue;
        slider.value = Mathf.Clamp(value, minValue, maxValue);
    }

    /// <summary>
    /// When the morph filter is active and the part has a morph id, that id is used. Otherwise the
    /// stage id comes from SkillDescHelper using the part id and stage. If the database has no base
    /// for that id, the part's own base is shown instead.
    /// </summary>
    private PartBase GetSelectedStagePartBase(Part currPart) {
        if (currPart == null) {
            return null;
        }

        string partIdToCheck = StringUtil.IsNotBlank(currPart.morphPartId) && evoLevelIndex == 4 ? currPart.morphPartId : SkillDescHelper.GetPartId(currPart.id, evoLevelIndex);
        PartBase selectedPartBase = AxieDatabaseHelper.GetPartBase(partIdToCheck);
        if (selectedPartBase != null) {
            return selectedPartBase;
        }

        return currPart.partBase;
    }

    /// <summary>
    /// Reads gemModifiers index 0 as moon, 1 as star and 2 as sun, and the first positive entry
    /// wins. For example, {0, 2, 0} shows a star icon with "2". When no entry is positive, the root
    /// and icon are hidden and the text is cleared.
    /// </summary>
    private void SetSkillRequirementDisplay(BoardModifier skillReq, GameObject root, Image image, TextMeshProUGUI text) {
        if (skillReq == null || image == null || text == null) {
            if (root != null) {
                root.SetActive(false);
            }
            return;
        }

        Sprite requirementSprite = null;
        int resourceAmount = 0;

        if (skillReq.gemModifiers[0] > 0) {
            requirementSprite = moonSprite;
            resourceAmount = skillReq.gemModifiers[0];
        } else if (skillReq.gemModifiers[1] > 0) {
            requirementSprite = starSprite;
            resourceAmount = skillReq.gemModifiers[1];
        } else if (skillReq.gemModifiers[2] > 0) {
            requirementSprite = sunSprite;
            resourceAmount = skillReq.gemModifiers[2];
        }

        bool hasResourceRequirement = requirementSprite != null && resourceAmount > 0;
        if (root != null) {
            root.SetActive(hasResourceRequirement);
        }
        image.gameObject.SetActive(hasResourceRequirement);
        if (hasResourceRequirement) {
            image.sprite = requirementSprite;
            text.text = resourceAmount.ToString();
        } else {
            text.text = "";
        }
    }

    private void SetSkillEffectDisplay(GameObject root, TextMeshProUGUI text, string desc) {
        // A null, empty or literal "None" description hides its row.
        bool hasDesc = !string.IsNullOrEmpty(desc) && !desc.Equals("None");
        if (root != null) {
            root.SetActive(hasDesc);
        }
        if (text != null) {
            text.text = hasDesc ? desc : "";
        }
    }

    /// <summary>
    /// Raycast blocking follows interactable, so a disabled group also stops clicks from reaching
    /// its children.
    /// </summary>
    private void SetCanvasGroupState(CanvasGroup canvasGroup, bool interactable, float alpha) {
        if (canvasGroup == null) {
            return;
        }

        canvasGroup.interactable = interactable;
        canvasGroup.blocksRaycasts = interactable;
        canvasGroup.alpha = alpha;
    }

    private void SetTextValue(TextMeshProUGUI text, string value) {
        if (text != null) {
            text.text = value;
        }
    }

    /// <summary>
    /// Flushes canvas updates before and after the manual rebuild of this subtree and all of its
    /// ancestors.
    /// </summary>
    private void ForceLayoutRefresh(GameObject rootObject) {
        if (rootObject == null) {
            return;
        }

        Canvas.ForceUpdateCanvases();
        RefreshLayoutHierarchy(rootObject.transform);
        Canvas.ForceUpdateCanvases();
    }

    /// <summary>
    /// StartCoroutine needs an active component, so the pass is skipped while this component is
    /// disabled. Any earlier pending pass is stopped, so at most one is queued at a time.
    /// </summary>
    private void ScheduleDeferredTrainingLayoutRefresh() {
        if (!isActiveAndEnabled) {
            return;
        }

        if (trainingLayoutRefreshCoroutine != null) {
            StopCoroutine(trainingLayoutRefreshCoroutine);
        }
        trainingLayoutRefreshCoroutine = StartCoroutine(DeferredTrainingLayoutRefresh());
    }

    /// <summary>
    /// Waits one frame and then for the end of the next frame before rebuilding, then clears the
    /// handle so the next schedule starts fresh.
    /// </summary>
    private IEnumerator DeferredTrainingLayoutRefresh() {
        yield return null;
        yield return new WaitForEndOfFrame();
        ForceTrainingScaffoldLayoutRefresh();
        trainingLayoutRefreshCoroutine = null;
    }

    /// <summary>
    /// Does nothing while the panel is hidden. Otherwise it rebuilds the skill card, the level
    /// filter, the exp bar, and the shard row's parent group, or the shard row itself when it has
    /// no parent.
    /// </summary>
    private void ForceTrainingScaffoldLayoutRefresh() {
        if (partSelectPanel == null || !partSelectPanel.activeInHierarchy) {
            return;
        }

        ForceLayoutRefresh(targetSkillLevelRoot);
        ForceLayoutRefresh(levelFilterRoot != null ? levelFilterRoot.gameObject : null);
        GameObject skillExpBarRoot = trainingSkillExpSlider != null ? trainingSkillExpSlider.gameObject : null;
        ForceLayoutRefresh(skillExpBarRoot);
        if (trainingShardRoot != null) {
            ForceLayoutRefresh(trainingShardRoot.transform.parent != null ? trainingShardRoot.transform.parent.gameObject : trainingShardRoot);
        }
    }

    /// <summary>
    /// Rebuilds children first, then this node, then every ancestor up to the scene root. This way
    /// a parent's size is computed from children that are already laid out.
    /// </summary>
    private void RefreshLayoutHierarchy(Transform rootTransform) {
        if (rootTransform == null) {
            return;
        }

        for (int i = 0; i < rootTransform.childCount; i++) {
            RefreshLayoutHierarchy(rootTransform.GetChild(i));
        }

        ApplyLayoutNow(rootTransform);

        for (Transform ancestorTransform = rootTransform.parent; ancestorTransform != null; ancestorTransform = ancestorTransform.parent) {
            ApplyLayoutNow(ancestorTransform);
        }
    }

    /// <summary>
    /// Horizontal input is calculated and set before vertical, following the width-then-height
    /// order of Unity's layout system. The size fitter runs next, followed by an immediate rebuild
    /// when the node is a RectTransform.
    /// </summary>
    private void ApplyLayoutNow(Transform targetTransform) {
        if (targetTransform == null) {
            return;
        }

        LayoutGroup layoutGroup = targetTransform.GetComponent<LayoutGroup>();
        if (layoutGroup != null) {
            layoutGroup.CalculateLayoutInputHorizontal();
            layoutGroup.SetLayoutHorizontal();
            layoutGroup.CalculateLayoutInputVertical();
            layoutGroup.SetLayoutVertical();
        }

        ContentSizeFitter contentSizeFitter = targetTransform.GetComponent<ContentSizeFitter>();
        if (contentSizeFitter != null) {
            contentSizeFitter.SetLayoutHorizontal();
            contentSizeFitter.SetLayoutVertical();
        }

        RectTransform rectTransform = targetTransform as RectTransform;
        if (rectTransform != null) {
            LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
        }
    }

    /// <summary>
    /// Checks are made in this order: a request already in flight, no preview, spirit grade lock,
    /// an invalid target, then a shard shortfall. A shortfall that gems can cover asks for
    /// confirmation first. One that gems cannot cover shows the top-up text. Without a shortfall,
    /// the request is sent with zero gems.
    /// </summary>
    private void StartTrainingUpgrade(PartTrainingUpgradePreview preview) {
        if (trainingUpgradeRequestActive) {
            return;
        }

        if (preview == null) {
            DisplayTrainingMessage("Part Training", "This training target is fully trained.");
            return;
        }

        if (preview.isSpiritGradeLocked) {
            DisplayTrainingMessage("Spirit Grade Required", BuildSpiritGradeRequirementText(preview));
            return;
        }

        if (!preview.isValid) {
            DisplayTrainingMessage("Part Training", "This training target is fully trained.");
            return;
        }

        if (preview.missingShardAmount > 0) {
            if (preview.CanAffordWithGemTopUp()) {
                AxieLobbyController lobbyController = GetLobbyController();
                if (lobbyController == null || lobbyController.confirmationController == null) {
                    DisplayTrainingError("Training confirmation is unavailable.");
                    return;
                }

                string confirmationMessage = "Exchange " + preview.gemTopUpCost + " Gem for Shards?";
                // The callback captures this preview and its gem cost, and submits only after the
                // player confirms. The cancel argument is null.
                lobbyController.confirmationController.GetConfirmation(confirmationMessage, () => {
                    SubmitTrainingUpgrade(preview, preview.gemTopUpCost);
                }, null);
                return;
            }

            DisplayTrainingMessage("Not Enough Shards", BuildTopUpText(preview));
            return;
        }

        SubmitTrainingUpgrade(preview, 0);
    }

    /// <summary>
    /// Checks validity and the in-flight flag again, because the confirmation callback can run
    /// after the selection changes or after another submit. The axie and part come from the
    /// session, where PrepareCurrentTrainingTarget stored them.
    /// </summary>
    private void SubmitTrainingUpgrade(PartTrainingUpgradePreview preview, int gemTopUpCost) {
        if (preview == null || !preview.isValid || trainingUpgradeRequestActive) {
            return;
        }

        AccountWalletObj accountWallet = AxieSessionHelper.GetAccountWallet();
        Axie axieToTrain = AxieSessionHelper.GetTrainingAxie();
        Part partToTrain = AxieSessionHelper.GetTrainingPart();
        if (accountWallet == null || axieToTrain == null || partToTrain == null || partToTrain.partBase == null) {
            DisplayTrainingError("Training target is unavailable.");
            return;
        }

        trainingUpgradeRequestActive = true;
        pendingTrainingGemTopUpCost = Mathf.Max(0, gemTopUpCost);
        // Redraws with the flag set, so the buttons turn off and show "..." before the request
        // leaves.
        RefreshTrainingUpgradeDisplay(axieToTrain, partToTrain);

        int shardAmount = GetTrainingRequestShardAmount(preview, pendingTrainingGemTopUpCost);
        InitiateTrainingRequest trainingRequest = new InitiateTrainingRequest(
            new InitiateTrainingRequestData(accountWallet.id, axieToTrain.id, partToTrain.partBase.partId, shardAmount, pendingTrainingGemTopUpCost));

        // The old response is cleared before the call. If no new response gets stored, the
        // callback then sees null and takes the failure path.
        APIHelper.instance.initiateTrainingResponse = null;
        APIHelper.InitiateTraining(trainingRequest, new UnityAction(CheckPartTrainingUpgradeResponseAndRefresh));
    }

    /// <summary>
    /// Without gems, the full required shard amount is sent. With gems, only the shards actually
    /// owned are sent, clamped to the range 0 through required. For example, needing 120 shards
    /// while owning 80 sends 80.
    /// </summary>
    private int GetTrainingRequestShardAmount(PartTrainingUpgradePreview preview, int gemTopUpCost) {
        if (preview == null) {
            return 0;
        }
        if (gemTopUpCost <= 0) {
            return preview.requiredShardSpend;
        }

        // FE sends shardAmount as actual owned shards and gemAmount as the exact purchase difference.
        return Mathf.Clamp(preview.currentShardBalance, 0, preview.requiredShardSpend);
    }

    /// <summary>
    /// Does nothing without a training session in the response. On success it records the spent
    /// gems, credits top-up shards at gems × GemToShardRate, and records shards spent using the
    /// server's shardCost.
    /// </summary>
    private void ApplyTrainingUpgradeCurrencyDelta(InitiateTrainingResponseData trainingData) {
        if (trainingData == null || trainingData.trainingSession == null) {
            return;
        }

        if (pendingTrainingGemTopUpCost > 0) {
            AxieSessionHelper.UpdateGemSpent(pendingTrainingGemTopUpCost);
            // Top-up shards are only a temporary training balance. Keep Shard Collection stat separate.
            AxieSessionHelper.UpdateShardAmount(pendingTrainingGemTopUpCost * PartTrainingUpgradePreview.GemToShardRate);
        }
        AxieSessionHelper.UpdateShardSpent(trainingData.trainingSession.shardCost);
    }

    private string BuildTrainingQuoteText(PartTrainingUpgradePreview preview) {
        if (preview == null || !preview.isValid) {
            return "";
        }

        return "Next Lv " + preview.targetLevel + " requires " + preview.requiredShardSpend + " Shards (" + PartTrainingUpgradePreview.ShardToSkillExpRate + " Skill EXP per Shard).";
    }

    private string BuildTrainingButtonText(PartTrainingUpgradePreview preview) {
        if (preview == null || !preview.isValid) {
            return "MAXED";
        }

        if (preview.missingShardAmount <= 0) {
            return "TRAIN LV " + preview.targetLevel + "\n" + preview.requiredShardSpend + " SHARDS";
        }

        if (preview.CanAffordWithGemTopUp()) {
            return "TRAIN LV " + preview.targetLevel + "\n" + preview.requiredShardSpend + " SHARDS + " + preview.gemTopUpCost + " GEMS";
        }

        return "NEED " + preview.missingShardAmount + " SHARDS\n" + preview.gemTopUpCost + " GEMS TOPUP";
    }

    /// <summary>
    /// Uses the preview's required grade when it is positive, and otherwise derives it from the
    /// target level. With no preview, the text reads grade 0.
    /// </summary>
    private string BuildSpiritGradeRequirementText(PartTrainingUpgradePreview preview) {
        int requiredSpiritGrade = preview != null ? preview.requiredSpiritGrade : 0;
        if (requiredSpiritGrade <= 0 && preview != null) {
            requiredSpiritGrade = AxieFormulaHelper.GetRequiredSpiritGradeForSkillLevel(preview.targetLevel);
        }
        return "Require Spirit Grade " + requiredSpiritGrade;
    }

    /// <summary>
    /// Builds the body of the "Not Enough Shards" message. It names the shortfall, the top-up size
    /// and its gem price, then adds a note about leftover top-up shards and the gem balance when
    /// those apply.
    /// </summary>
    private string BuildTopUpText(PartTrainingUpgradePreview preview) {
        if (preview == null || !preview.isValid) {
            return "";
        }

        if (preview.missingShardAmount <= 0) {
            return "Missing Shards: 0";
        }

        string topUpText = "Need " + preview.missingShardAmount + " more Shards for Lv " + preview.targetLevel + ". Top up " + preview.topUpShardAmount + " Shards for " + preview.gemTopUpCost + " Rainbow Gems.";
        if (preview.unusedTopUpShards > 0) {
            topUpText += " " + preview.unusedTopUpShards + " unused Shards stay in your balance.";
        }

        if (!preview.CanAffordWithGemTopUp()) {
            topUpText += " You have " + preview.currentGemBalance + " Rainbow Gems.";
        }

        return topUpText;
    }

    /// <summary>
    /// The flag is set before the lookups, so later calls return at once even when some lookups
    /// fail.
    /// </summary>
    private void EnsureTrainingUpgradeUi() {
        if (trainingUpgradeUiInitialized) {
            return;
        }

        trainingUpgradeUiInitialized = true;

        ResolveTrainingScaffold();

        if (trainButton == null) {
            // Used only when trainButton was not assigned in the inspector. The path is relative
            // to the panel, or to this object when no panel is set.
            GameObject currTrainButtonObject = FindByPath(partSelectPanel != null ? partSelectPanel.transform : transform, "Group_Right/TrainingGroup/Button_Train");
            trainButton = currTrainButtonObject != null ? currTrainButtonObject.GetComponent<Button>() : null;
        }

        if (trainButton != null) {
            trainButtonText = trainButton.GetComponentInChildren<TextMeshProUGUI>(true);
            // A fresh click event replaces every existing listener, so ConfirmPartSelection
            // becomes the button's only action.
            trainButton.onClick = new Button.ButtonClickedEvent();
            trainButton.onClick.AddListener(ConfirmPartSelection);
        }
    }

    /// <summary>
    /// All paths are relative to the panel, or to this object when no panel is set. Any widget
    /// whose path is not found stays null, and every user of these fields checks for null.
    /// </summary>
    private void ResolveTrainingScaffold() {
        Transform root = partSelectPanel != null ? partSelectPanel.transform : transform;

        if (axieSpiritGradeText == null) {
            axieSpiritGradeText = GetTextByPath(root, "Group_Left/InfoGroup/SpiritGrade/Text_SpiritGrade");
        }
        // Refreshes the grade text right after it is found, because RefreshAxieDisplay may have
        // run before the text existed.
        if (axieList != null && axieList.Count > 0) {
            RefreshAxieSpiritGradeText(axieList[Mathf.Clamp(axieIndex, 0, axieList.Count - 1)]);
        }

        targetSkillLevelRoot = FindByPath(root, "Group_Right/TargetSkillLevel");
        targetSkillLevelCanvasGroup = GetOrAddCanvasGroup(targetSkillLevelRoot);
        targetSkillNameText = GetTextByPath(root, "Group_Right/TargetSkillLevel/TitleGroup/TextPartName");
        targetSkillLevelText = GetTextByPath(root, "Group_Right/TargetSkillLevel/TitleGroup/TextPartLevel");
        targetSkillLevelExpSlider = GetComponentByPath<Slider>(root, "Group_Right/TargetSkillLevel/TitleGroup/LevelExp");
        targetSkillLevelExpText = GetTextByPath(root, "Group_Right/TargetSkillLevel/TitleGroup/LevelExp/Text_Exp");
        targetSkillResourceRoot = FindByPath(root, "Group_Right/TargetSkillLevel/TitleGroup/Resource");
        targetSkillResourceImage = GetComponentByPath<Image>(root, "Group_Right/TargetSkillLevel/TitleGroup/Resource/Mask/Resources");
        targetSkillResourceText = GetTextByPath(root, "Group_Right/TargetSkillLevel/TitleGroup/Resource/Mask/Amount");
        targetSkillActiveRoot = FindByPath(root, "Group_Right/TargetSkillLevel/SkillGroup/ActiveSkill");
        targetSkillPassiveRoot = FindByPath(root, "Group_Right/TargetSkillLevel/SkillGroup/PassiveSkill");
        targetSkillTriggerRoot = FindByPath(root, "Group_Right/TargetSkillLevel/SkillGroup/TriggerSkill");
        targetSkillActiveDescText = GetTextByPath(root, "Group_Right/TargetSkillLevel/SkillGroup/ActiveSkill/TextDesc");
        targetSkillPassiveDescText = GetTextByPath(root, "Group_Right/TargetSkillLevel/SkillGroup/PassiveSkill/TextDesc");
        targetSkillTriggerDescText = GetTextByPath(root, "Group_Right/TargetSkillLevel/SkillGroup/TriggerSkill/TextDesc");

        GameObject levelFilterObject = FindByPath(root, "Group_Right/LevelFilter");
        levelFilterRoot = levelFilterObject != null ? levelFilterObject.transform : null;
        GameObject levelArrowObject = FindByPath(root, "Group_Right/LevelFilter/Arrow");
        levelArrowTransform = levelArrowObject != null ? levelArrowObject.transform : null;
        // Ten target-level slots are always allocated. Levels 1 to 7 must already exist in the
        // scene, and levels 8 to 10 are cloned when missing.
        int maxConfiguredLevel = 10;
        targetLevelButtons = new Button[maxConfiguredLevel];
        targetLevelButtonGroups = new CanvasGroup[maxConfiguredLevel];
        targetLevelSelectedRoots = new GameObject[maxConfiguredLevel];
        for (int i = 0; i < maxConfiguredLevel; i++) {
            int targetLevel = i + 1;
            GameObject targetLevelObject = FindByPath(root, "Group_Right/LevelFilter/ButtonLevel" + targetLevel);
            if (targetLevelObject == null && targetLevel > 7) {
                targetLevelObject = CreateTrainingLevelButton(root, targetLevel);
            }
            if (targetLevelObject == null) {
                continue;
            }

            Button targetButton = targetLevelObject.GetComponent<Button>();
            targetLevelButtons[i] = targetButton;
            targetLevelButtonGroups[i] = GetOrAddCanvasGroup(targetLevelObject);
            Transform selectedRoot = FindDirectChild(targetLevelObject.transform, "Selected");
            targetLevelSelectedRoots[i] = selectedRoot != null ? selectedRoot.gameObject : null;
            if (targetButton != null) {
                // Each listener keeps its own level value, and replacing onClick leaves the level
                // selection as the button's only action.
                int capturedLevel = targetLevel;
                targetButton.onClick = new Button.ButtonClickedEvent();
                targetButton.onClick.AddListener(() => SelectTrainingTargetLevel(capturedLevel));
            }
        }

        trainingSkillExpSlider = GetComponentByPath<Slider>(root, "Group_Right/SkillExpBar/LevelExp");
        trainingSkillExpText = GetTextByPath(root, "Group_Right/SkillExpBar/LevelExp/Text_Exp");

        trainingRequiredRoot = FindByPath(root, "Group_Right/TrainingGroup/Required");
        trainingShardRoot = FindByPath(root, "Group_Right/TrainingGroup/Required/ShardCount");
        trainingShardCountText = GetTextByPath(root, "Group_Right/TrainingGroup/Required/ShardCount/Text_SlotCount");
        trainingGemRoot = FindByPath(root, "Group_Right/TrainingGroup/Required/GemCount");
        trainingGemCountText = GetTextByPath(root, "Group_Right/TrainingGroup/Required/GemCount/Text_SlotCount");
    }

    /// <summary>
    /// Clones ButtonLevel7 into the same parent, then renames, relabels and positions the clone. It
    /// starts inactive until RefreshLevelFilter finds its level within the part's max. It returns
    /// null when there is no level 7 template.
    /// </summary>
    private GameObject CreateTrainingLevelButton(Transform root, int targetLevel) {
        GameObject templateObject = FindByPath(root, "Group_Right/LevelFilter/ButtonLevel7");
        if (templateObject == null) {
            return null;
        }

        GameObject newButtonObject = Instantiate(templateObject, templateObject.transform.parent);
        newButtonObject.name = "ButtonLevel" + targetLevel;
        SetLevelButtonLabel(newButtonObject, targetLevel);
        PositionGeneratedLevelButton(root, newButtonObject, targetLevel);
        newButtonObject.SetActive(false);
        return newButtonObject;
    }

    /// <summary>
    /// The step is the offset from level 6 to level 7, or (60, 0) when level 6 is missing. The
    /// clone is placed at level 7's position plus step × (level - 7). For example, level 6 at (300,
    /// 0) and level 7 at (360, 0) put level 9 at (480, 0).
    /// </summary>
    private void PositionGeneratedLevelButton(Transform root, GameObject buttonObject, int targetLevel) {
        RectTransform buttonRect = buttonObject != null ? buttonObject.GetComponent<RectTransform>() : null;
        if (buttonRect == null) {
            return;
        }

        RectTransform level6Rect = GetComponentByPath<RectTransform>(root, "Group_Right/LevelFilter/ButtonLevel6");
        RectTransform level7Rect = GetComponentByPath<RectTransform>(root, "Group_Right/LevelFilter/ButtonLevel7");
        if (level7Rect == null) {
            return;
        }

        Vector2 level6ToLevel7Offset = new Vector2(60f, 0f);
        if (level6Rect != null) {
            level6ToLevel7Offset = level7Rect.anchoredPosition - level6Rect.anchoredPosition;
        }
        buttonRect.anchoredPosition = level7Rect.anchoredPosition + level6ToLevel7Offset * (targetLevel - 7);
        buttonObject.transform.SetSiblingIndex(level7Rect.transform.GetSiblingIndex() + targetLevel - 7);
    }

    /// <summary>
    /// Sets every text in the clone, including inactive ones, to the level number.
    /// </summary>
    private void SetLevelButtonLabel(GameObject buttonObject, int targetLevel) {
        TextMeshProUGUI[] labels = buttonObject != null ? buttonObject.GetComponentsInChildren<TextMeshProUGUI>(true) : null;
        if (labels == null) {
            return;
        }

        for (int i = 0; i < labels.Length; i++) {
            labels[i].text = targetLevel.ToString();
        }
    }

    /// <summary>
    /// Walks the path one segment at a time using exact direct-child names, where the first
    /// matching child wins. It returns null as soon as any segment is missing.
    /// </summary>
    private GameObject FindByPath(Transform root, string path) {
        if (root == null || string.IsNullOrEmpty(path)) {
            return null;
        }

        Transform currentTransform = root;
        string[] pathParts = path.Split('/');
        for (int i = 0; i < pathParts.Length; i++) {
            currentTransform = FindDirectChild(currentTransform, pathParts[i]);
            if (currentTransform == null) {
                return null;
            }
        }

        return currentTransform.gameObject;
    }

    /// <summary>
    /// Checks only immediate children, by exact and case-sensitive name.
    /// </summary>
    private Transform FindDirectChild(Transform parent, string childName) {
        if (parent == null) {
            return null;
        }

        for (int i = 0; i < parent.childCount; i++) {
            Transform child = parent.GetChild(i);
            if (child.name.Equals(childName)) {
                return child;
            }
        }

        return null;
    }

    private TextMeshProUGUI GetTextByPath(Transform root, string path) {
        return GetComponentByPath<TextMeshProUGUI>(root, path);
    }

    private T GetComponentByPath<T>(Transform root, string path) where T : Component {
        GameObject targetObject = FindByPath(root, path);
        return targetObject != null ? targetObject.GetComponent<T>() : null;
    }

    /// <summary>
    /// Adds a CanvasGroup when there is none, so alpha and interactability can be driven for that
    /// object.
    /// </summary>
    private CanvasGroup GetOrAddCanvasGroup(GameObject targetObject) {
        if (targetObject == null) {
            return null;
        }

        CanvasGroup canvasGroup = targetObject.GetComponent<CanvasGroup>();
        if (canvasGroup == null) {
            canvasGroup = targetObject.AddComponent<CanvasGroup>();
        }
        return canvasGroup;
    }

    private Button CreateTrainingSelectorButton(string objectName, Vector2 anchoredOffset, string label) {
        GameObject clonedButtonObject = Instantiate(trainButton.gameObject, trainButton.transform.parent);
        clonedButtonObject.name = objectName;

        RectTransform sourceRect = trainButton.GetComponent<RectTransform>();
        RectTransform cloneRect = clonedButtonObject.GetComponent<RectTransform>();
        if (sourceRect != null && cloneRect != null) {
            cloneRect.anchorMin = sourceRect.anchorMin;
            cloneRect.anchorMax = sourceRect.anchorMax;
            cloneRect.pivot = sourceRect.pivot;
            cloneRect.sizeDelta = new Vector2(150f, Mathf.Min(sourceRect.sizeDelta.y, 150f));
            cloneRect.anchoredPosition = sourceRect.anchoredPosition + anchoredOffset;
        }

        Button clonedButton = clonedButtonObject.GetComponent<Button>();
        if (clonedButton != null) {
            clonedButton.onClick = new Button.ButtonClickedEvent();
        }

        SetButtonLabel(clonedButtonObject.GetComponentInChildren<TextMeshProUGUI>(true), label);
        return clonedButton;
    }

    private TextMeshProUGUI CreateTrainingText(string objectName, Vector2 anchoredOffset, float fontSize) {
        GameObject textObject = new GameObject(objectName, typeof(RectTransform), typeof(CanvasRenderer), typeof(TextMeshProUGUI));
        textObject.layer = trainButton.gameObject.layer;
        textObject.transform.SetParent(trainButton.transform.parent, false);

        TextMeshProUGUI text = textObject.GetComponent<TextMeshProUGUI>();
        if (trainButtonText != null) {
            text.font = trainButtonText.font;
            text.fontSharedMaterial = trainButtonText.fontSharedMaterial;
            text.color = trainButtonText.color;
        }
        text.alignment = TextAlignmentOptions.Center;
        text.enableWordWrapping = true;
        text.enableAutoSizing = true;
        text.fontSizeMin = 18f;
        text.fontSizeMax = fontSize;
        text.raycastTarget = false;

        RectTransform sourceRect = trainButton.GetComponent<RectTransform>();
        RectTransform textRect = textObject.GetComponent<RectTransform>();
        if (sourceRect != null && textRect != null) {
            textRect.anchorMin = sourceRect.anchorMin;
            textRect.anchorMax = sourceRect.anchorMax;
            textRect.pivot = sourceRect.pivot;
            textRect.sizeDelta = new Vector2(sourceRect.sizeDelta.x, 70f);
            textRect.anchoredPosition = sourceRect.anchoredPosition + anchoredOffset;
        }

        return text;
    }

    /// <summary>
    /// The visible flag controls whether the object is active. Interactable controls the Button,
    /// and also the CanvasGroup's input and alpha, which is 0.5 when disabled. A CanvasGroup is
    /// added if missing. A visible button shows "..." while a request is in flight.
    /// </summary>
    private void SetTrainingButton(Button button, TextMeshProUGUI label, string text, bool visible, bool interactable) {
        if (button == null) {
            return;
        }

        button.gameObject.SetActive(visible);
        button.interactable = interactable;
        CanvasGroup buttonGroup = button.GetComponent<CanvasGroup>();
        if (buttonGroup == null) {
            buttonGroup = button.gameObject.AddComponent<CanvasGroup>();
        }
        buttonGroup.interactable = interactable;
        buttonGroup.blocksRaycasts = interactable;
        buttonGroup.alpha = interactable ? 1f : 0.5f;
        SetButtonLabel(label, trainingUpgradeRequestActive && visible ? "..." : text);
    }

    /// <summary>
    /// Each label set through here gets auto-sizing from 20 to 70 and a line spacing of -18 before
    /// the text is assigned.
    /// </summary>
    private void SetButtonLabel(TextMeshProUGUI label, string text) {
        if (label == null) {
            return;
        }

        label.enableAutoSizing = true;
        label.fontSizeMin = 20;
        label.fontSizeMax = 70;
        label.lineSpacing = -18f;
        label.text = text;
    }

    /// <summary>
    /// An empty or null value both clears the text and hides its object.
    /// </summary>
    private void SetText(TextMeshProUGUI text, string value) {
        if (text == null) {
            return;
        }

        text.text = value;
        text.gameObject.SetActive(!string.IsNullOrEmpty(value));
    }

    private void RefreshAxieSpiritGradeText(Axie axie) {
        if (axieSpiritGradeText != null && axie != null) {
            axieSpiritGradeText.text = axie.spiritGrade.ToString();
        }
    }

    /// <summary>
    /// Both lobby-side controllers are reached through dojoSelectionController and are null when it
    /// is not assigned.
    /// </summary>
    private DojoResultController GetDojoResultController() {
        return dojoSelectionController != null ? dojoSelectionController.dojoResultController : null;
    }

    private AxieLobbyController GetLobbyController() {
        return dojoSelectionController != null ? dojoSelectionController.lobbyController : null;
    }

    /// <summary>
    /// Clamps the stepped target to the range current + 1 through max. For example, with current 3
    /// and max 7, stepping +1 from 7 stays at 7.
    /// </summary>
    private void AdjustTrainingTargetLevel(int delta) {
        PrepareCurrentTrainingTarget();
        if (nextTrainingPreview == null || nextTrainingPreview.isMaxLevel) {
            return;
        }

        int minTargetLevel = nextTrainingPreview.currentLevel + 1;
        int maxTargetLevel = nextTrainingPreview.maxLevel;
        selectedTrainingTargetLevel = Mathf.Clamp(selectedTrainingTargetLevel + delta, minTargetLevel, maxTargetLevel);
        RefreshTrainingUpgradeDisplayFromSelection();
    }

    /// <summary>
    /// The default target is the part's level + 1, clamped to the range 1 through the database max.
    /// The target resets when the key changes or when it has fallen below that default. For
    /// example, a target of 4 after the part reaches level 4 becomes 5. Finally it is clamped to
    /// the range default through max.
    /// </summary>
    private void SyncSelectedTrainingTarget(Axie axie, Part part) {
        if (part == null) {
            selectedTrainingPartKey = null;
            selectedTrainingTargetLevel = 0;
            return;
        }

        string partKey = BuildTrainingPartKey(axie, part);
        int maxTargetLevel = AxieDatabaseHelper.GetMaxPartLevel();
        int defaultTargetLevel = Mathf.Clamp(part.level + 1, 1, maxTargetLevel);

        if (!string.Equals(selectedTrainingPartKey, partKey) || selectedTrainingTargetLevel < defaultTargetLevel) {
            selectedTrainingPartKey = partKey;
            selectedTrainingTargetLevel = defaultTargetLevel;
        }

        selectedTrainingTargetLevel = Mathf.Clamp(selectedTrainingTargetLevel, defaultTargetLevel, maxTargetLevel);
    }

    /// <summary>
    /// The key has the form "axie:slot:part". The axie id falls back to the list index, and the
    /// base partId falls back to the part's own id.
    /// </summary>
    private string BuildTrainingPartKey(Axie axie, Part part) {
        string axieKey = axie != null && !string.IsNullOrEmpty(axie.id) ? axie.id : axieIndex.ToString();
        string partKey = part != null && part.partBase != null ? part.partBase.partId : part != null ? part.id : "";
        return axieKey + ":" + partIndex + ":" + partKey;
    }

    /// <summary>
    /// Shows a lobby message panel, or logs a warning when no lobby controller is reachable.
    /// </summary>
    private void DisplayTrainingMessage(string title, string message) {
        AxieLobbyController lobbyController = GetLobbyController();
        if (lobbyController != null) {
            lobbyController.DisplayMessagePanel(title, message);
            return;
        }

        Debug.LogWarning(title + ": " + message);
    }

    /// <summary>
    /// Shows the lobby error panel, or logs an error when no lobby controller is reachable.
    /// </summary>
    private void DisplayTrainingError(string message) {
        AxieLobbyController lobbyController = GetLobbyController();
        if (lobbyController != null) {
            lobbyController.DisplayErrorPanel(message, false);
            return;
        }

        Debug.LogError(message);
    }
}
