/*
 * Fills and shows the panel that compares a part's skill before and after a training session.
 * InitializeDojoResult reads the training axie, part and gym from AxieSessionHelper and the latest
 * initiate-training response from APIHelper. It then writes two parallel skill groups, slot 0 from
 * the old part level and exp and slot 1 from the new. It also hides the bonus exp label and the
 * retrain button, then forces a layout pass so the changed text sizes take effect. Showing and
 * hiding go through LobbyUiTransitionUtility after the panel's transition is set to fade only.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using Spine.Unity;

using DarkTonic.MasterAudio;

public class DojoResultController : MonoBehaviour
{
    public GameObject dojoResultPanel;
    public PartSelectController partSelectController;
    public AxieLobbyController lobbyController;

    public Image axieImage;
    public AxieMixerController axieMixer;
    public TextMeshProUGUI axieNameText;

    public Sprite moonSprite;
    public Sprite sunSprite;
    public Sprite starSprite;

    public TextMeshProUGUI gymNameText;

    public TextMeshProUGUI gymExpText;

    public TextMeshProUGUI gymBonusExpText;

    /// <summary>
    /// Each skill array below is indexed the same way, with 0 for the old skill group and 1 for the
    /// new one, so each needs at least two entries.
    /// </summary>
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

    public VerticalLayoutGroup skillGroupVerticalLayoutGroup;
    public VerticalLayoutGroup oldSkillVerticalLayoutGroup;
    public VerticalLayoutGroup newSkillVerticalLayoutGroup;
    public ContentSizeFitter skillGroupContentSizeFitter;
    public ContentSizeFitter oldSkillContentSizeFitter;
    public ContentSizeFitter newSkillContentSizeFitter;

    public TextMeshProUGUI retrainText;
    public CanvasGroup retrainButtonGroup;

    public void InitializeDojoResult()
    {
        Axie axieRef = AxieSessionHelper.GetTrainingAxie();
        Part partRef = AxieSessionHelper.GetTrainingPart();

        GymObj gymRef = AxieSessionHelper.GetTrainingGym();

        // The response and its data must already be set, because bonus exp is stripped from them
        // before the null checks below run.
        InitiateTrainingResponseData responseData = APIHelper.instance.initiateTrainingResponse.data;
        TrainingHelper.RemoveBonusExpFromTrainingResult(responseData);

        TrainingSessionObj trainingSession = responseData.trainingSession;
        AxiePartExtDataObj oldPartData = responseData.oldAxiePartExtData;
        AxiePartExtDataObj newPartData = responseData.newAxiePartExtData;

        // If any required piece is missing, the method logs and returns before touching the skill
        // groups, so the panel keeps whatever it showed last.
        if (axieRef == null || partRef == null || trainingSession == null
            || oldPartData == null || newPartData == null)
        {
            Debug.LogError("Training result data is unavailable.");
            return;
        }

        if (axieMixer != null)
        {
            axieMixer.axie = axieRef;
            axieMixer.InitiateMix();
        }

        // With no gym in the session, the header falls back to "Part Training".
        SetText(gymNameText, gymRef != null ? gymRef.name : "Part Training");
        SetText(gymExpText, "+" + trainingSession.expReward.ToString());
        SetText(axieNameText, axieRef.name);

        HideBonusExpReward();

        int maxPartLevel = AxieDatabaseHelper.GetMaxPartLevel();

        bool hasMorphPart = StringUtil.IsNotBlank(partRef.morphPartId);
        // Without a partSelectController, evo level index 1 is assumed.
        int currentEvoLevelIndex = partSelectController != null ? partSelectController.evoLevelIndex : 1;

        // The morph part id is used only when the part has one and the evo index is 4. Otherwise
        // the id is derived from the base part id and the evo index.
        string partId = hasMorphPart && currentEvoLevelIndex == 4
            ? partRef.morphPartId
            : SkillDescHelper.GetPartId(partRef.id, currentEvoLevelIndex);

        PartBase partBaseRef = AxieDatabaseHelper.GetPartBase(partId);
        if (partBaseRef == null)
        {
            Debug.LogError("Training result part base is unavailable.");
            return;
        }

        // Skill Group 1
        AxieSkillBase axieSkillBase = AxieDatabaseHelper.GetAxieSkillBase(partBaseRef, oldPartData.level);

        skillLevelTexts[0].text = "Lv " + axieSkillBase.level.ToString();
        skillNameTexts[0].text = partBaseRef.partName;

        // At or above max level, the bar is pinned full with a 0 to 1 range, because there is no
        // next requirement to measure against.
        if (axieSkillBase.level >= maxPartLevel)
        {
            skillExpBarSliders[0].minValue = 0;
            skillExpBarSliders[0].maxValue = 1;
            skillExpBarSliders[0].value = 1;

            skillExpBarTexts[0].text = "MAXED";
        }
        else
        {
            // The exp requirement is looked up by level minus one. For a level 3 skill with 40 exp
            // and a requirement of 100, the slider sits at 40 of 100 and the label reads "40/100".
            int nextExpLevelRequirement = AxieDatabaseHelper.GetPartExpRequired(axieSkillBase.level - 1);
            skillExpBarSliders[0].minValue = 0;
            skillExpBarSliders[0].maxValue = nextExpLevelRequirement;
            skillExpBarSliders[0].value = oldPartData.exp;

            skillExpBarTexts[0].text = oldPartData.exp.ToString() + "/" + nextExpLevelRequirement.ToString();
        }

        string activeSkillEffectDesc = axieSkillBase.GetActiveSkillEffectDesc();
        string passiveSkillEffectDesc = axieSkillBase.GetPassiveSkillEffectDesc();
        string triggerSkillEffectDesc = axieSkillBase.GetTriggerSkillEffectDesc();

        // An empty description or the literal "None" hides the row, and any other text is written
        // and the row shown. The same rule applies to the passive and trigger rows.
        if (activeSkillEffectDesc.Length > 0 && !activeSkillEffectDesc.Equals("None"))
        {
            skillActiveDescTexts[0].text = activeSkillEffectDesc;
            skillActiveRoots[0].SetActive(true);
        }
        else
        {
            skillActiveRoots[0].SetActive(false);
        }

        if (passiveSkillEffectDesc.Length > 0 && !passiveSkillEffectDesc.Equals("None"))
        {
            skillPassiveDescTexts[0].text = passiveSkillEffectDesc;
            skillPassiveRoots[0].SetActive(true);
        }
        else
        {
            skillPassiveRoots[0].SetActive(false);
        }

        if (triggerSkillEffectDesc.Length > 0 && !triggerSkillEffectDesc.Equals("None"))
        {
            skillTriggerDescTexts[0].text = triggerSkillEffectDesc;
            skillTriggerRoots[0].SetActive(true);
        }
        else
        {
            skillTriggerRoots[0].SetActive(false);
        }

        BoardModifier gemCosts = axieSkillBase.GetSkillRequirement();

        // Only one gem cost is shown, checked in the order moon (slot 0), star (slot 1), then sun
        // (slot 2). Costs of {0, 3, 2} show the star icon with "3".
        if (gemCosts.gemModifiers[0] > 0)
        {
            skillResourceRequirementImages[0].sprite = moonSprite;
            skillResourceRequirementTexts[0].text = gemCosts.gemModifiers[0].ToString();

            skillResourceRequirementImages[0].gameObject.SetActive(true);
        }
        else if (gemCosts.gemModifiers[1] > 0)
        {
            skillResourceRequirementImages[0].sprite = starSprite;
            skillResourceRequirementTexts[0].text = gemCosts.gemModifiers[1].ToString();

            skillResourceRequirementImages[0].gameObject.SetActive(true);
        }
        else if (gemCosts.gemModifiers[2] > 0)
        {
            skillResourceRequirementImages[0].sprite = sunSprite;
            skillResourceRequirementTexts[0].text = gemCosts.gemModifiers[2].ToString();

            skillResourceRequirementImages[0].gameObject.SetActive(true);
        }
        else
        {
            // With no cost, the icon is hidden and the text cleared, but the text object itself
            // stays active.
            skillResourceRequirementImages[0].gameObject.SetActive(false);
            skillResourceRequirementTexts[0].text = "";
        }

        // Skill Group 2
        AxieSkillBase newAxieSkillBase = AxieDatabaseHelper.GetAxieSkillBase(partBaseRef, newPartData.level);

        skillLevelTexts[1].text = "Lv " + newAxieSkillBase.level.ToString();
        skillNameTexts[1].text = partBaseRef.partName;

        if (newAxieSkillBase.level >= maxPartLevel)
        {
            skillExpBarSliders[1].minValue = 0;
            skillExpBarSliders[1].maxValue = 1;
            skillExpBarSliders[1].value = 1;

            skillExpBarTexts[1].text = "MAXED";
        }
        else
        {
            int nextExpLevelRequirement = AxieDatabaseHelper.GetPartExpRequired(newAxieSkillBase.level - 1);
            skillExpBarSliders[1].minValue = 0;
            skillExpBarSliders[1].maxValue = nextExpLevelRequirement;
            skillExpBarSliders[1].value = newPartData.exp;

            skillExpBarTexts[1].text = newPartData.exp.ToString() + "/" + nextExpLevelRequirement.ToString();
        }

        string newActiveSkillEffectDesc = newAxieSkillBase.GetActiveSkillEffectDesc();
        string newPassiveSkillEffectDesc = newAxieSkillBase.GetPassiveSkillEffectDesc();
        string newTriggerSkillEffectDesc = newAxieSkillBase.GetTriggerSkillEffectDesc();

        if (newActiveSkillEffectDesc.Length > 0 && !newActiveSkillEffectDesc.Equals("None"))
        {
            skillActiveDescTexts[1].text = newActiveSkillEffectDesc;
            skillActiveRoots[1].SetActive(true);
        }
        else
        {
            skillActiveRoots[1].SetActive(false);
        }

        if (newPassiveSkillEffectDesc.Length > 0 && !newPassiveSkillEffectDesc.Equals("None"))
        {
            skillPassiveDescTexts[1].text = newPassiveSkillEffectDesc;
            skillPassiveRoots[1].SetActive(true);
        }
        else
        {
            skillPassiveRoots[1].SetActive(false);
        }

        if (newTriggerSkillEffectDesc.Length > 0 && !newTriggerSkillEffectDesc.Equals("None"))
        {
            skillTriggerDescTexts[1].text = newTriggerSkillEffectDesc;
            skillTriggerRoots[1].SetActive(true);
        }
        else
        {
            skillTriggerRoots[1].SetActive(false);
        }

        BoardModifier newGemCosts = newAxieSkillBase.GetSkillRequirement();

        if (newGemCosts.gemModifiers[0] > 0)
        {
            skillResourceRequirementImages[1].sprite = moonSprite;
            skillResourceRequirementTexts[1].text = newGemCosts.gemModifiers[0].ToString();

            skillResourceRequirementImages[1].gameObject.SetActive(true);
        }
        else if (newGemCosts.gemModifiers[1] > 0)
        {
            skillResourceRequirementImages[1].sprite = starSprite;
            skillResourceRequirementTexts[1].text = newGemCosts.gemModifiers[1].ToString();

            skillResourceRequirementImages[1].gameObject.SetActive(true);
        }
        else if (newGemCosts.gemModifiers[2] > 0)
        {
            skillResourceRequirementImages[1].sprite = sunSprite;
            skillResourceRequirementTexts[1].text = newGemCosts.gemModifiers[2].ToString();

            skillResourceRequirementImages[1].gameObject.SetActive(true);
        }
        else
        {
            skillResourceRequirementImages[1].gameObject.SetActive(false);
            skillResourceRequirementTexts[1].text = "";
        }

        // Both run after all text is written, so the layout pass measures the final content.
        HideRetrainButton();

        ForceRecalculate();
    }

    private void HideBonusExpReward()
    {
        // The field may be left unassigned, and then nothing is hidden.
        if (gymBonusExpText == null)
        {
            return;
        }

        gymBonusExpText.text = "";

        // The label's parent container is hidden when there is one, so any surrounding frame
        // disappears with it; otherwise only the label is hidden.
        if (gymBonusExpText.transform.parent != null)
        {
            gymBonusExpText.transform.parent.gameObject.SetActive(false);
        }
        else
        {
            gymBonusExpText.gameObject.SetActive(false);
        }
    }

    private void HideRetrainButton()
    {
        if (retrainText != null)
        {
            retrainText.text = "";
        }

        if (retrainButtonGroup == null)
        {
            return;
        }

        // The group is made non-interactive, stops blocking raycasts, is turned transparent and is
        // deactivated, so it neither shows nor takes clicks.
        retrainButtonGroup.interactable = false;
        retrainButtonGroup.blocksRaycasts = false;
        retrainButtonGroup.alpha = 0f;
        retrainButtonGroup.gameObject.SetActive(false);
    }

    /// <summary>
    /// Tolerates unassigned labels; the skill array elements are written directly and must all be
    /// assigned.
    /// </summary>
    private void SetText(TextMeshProUGUI text, string value)
    {
        if (text != null)
        {
            text.text = value;
        }
    }

    /// <summary>
    /// The three layout groups are disabled while the canvases update and the vertical layout input
    /// is computed. The content size fitters then apply the new heights before the groups are
    /// re-enabled. All six layout references must be assigned.
    /// </summary>
    public void ForceRecalculate()
    {
        skillGroupVerticalLayoutGroup.enabled = false;
        oldSkillVerticalLayoutGroup.enabled = false;
        newSkillVerticalLayoutGroup.enabled = false;

        Canvas.ForceUpdateCanvases();

        skillGroupVerticalLayoutGroup.CalculateLayoutInputVertical();
        oldSkillVerticalLayoutGroup.CalculateLayoutInputVertical();
        newSkillVerticalLayoutGroup.CalculateLayoutInputVertical();

        skillGroupContentSizeFitter.SetLayoutVertical();
        oldSkillContentSizeFitter.SetLayoutVertical();
        newSkillContentSizeFitter.SetLayoutVertical();

        skillGroupVerticalLayoutGroup.enabled = true;
        oldSkillVerticalLayoutGroup.enabled = true;
        newSkillVerticalLayoutGroup.enabled = true;
    }

    public void DisplayDojoResult()
    {
        // The transition is configured before every show, so the panel always fades.
        EnsureResultTransition();
        LobbyUiTransitionUtility.Show(dojoResultPanel);
    }

    /// <summary>
    /// Behaves exactly like HideDojoResult: a click, then a faded hide.
    /// </summary>
    public void InitiateHideDojoResult()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        EnsureResultTransition();
        LobbyUiTransitionUtility.Hide(dojoResultPanel);
    }

    public void HideDojoResult()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        EnsureResultTransition();
        LobbyUiTransitionUtility.Hide(dojoResultPanel);
    }

    /// <summary>
    /// Each call switches the panel's transition to fade only and records the panel's layout at
    /// that moment as its shown state. If EnsureTransition returns null, nothing is configured and
    /// Show or Hide proceed without it.
    /// </summary>
    private void EnsureResultTransition()
    {
        UiPanelTransition transition = LobbyUiTransitionUtility.EnsureTransition(dojoResultPanel);
        if (transition == null)
        {
            return;
        }
        transition.autoConfigureMode = false;
        transition.transitionMode = UiTransitionMode.FadeOnly;
        transition.CaptureCurrentLayoutAsShownState();
    }
}
