/*
 * Drives a Unity details panel for one axie picked from a list of AxieState entries.
 * PopulateAxieUI is the central refresh: it recalculates the selected state's stats, then fills in
 * the header, the exp and AXP bars, the affinity icon, the stat block (through BindStatView), the
 * per-part skill text for the current tab, and the equipment view (through BindEquipmentView).
 * InitiateAxieUIList must run first, because it stores the list that every later method indexes.
 * Stepping and tab changes re-run PopulateAxieUI with the stored selectable flag, while
 * SetStatViewMode rebinds only the stat block. The two serializable classes at the end only hold
 * inspector-assigned references for equipment slot rows and effect rows.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using DarkTonic.MasterAudio;
using SkyMavis.AxieMixer;
using System;
using SkyMavis.AxieMixer.Serializable;
using UnityEngine.Assertions;

public class AxieDetailsController : MonoBehaviour
{
  public EditTeamController editTeamController;
  public GameObject axieDetailsPanel;

  public Image axieImage;
  public TextMeshProUGUI axieMastery;

  public TextMeshProUGUI axieName;
  public TextMeshProUGUI axieLevel;
  public TextMeshProUGUI axieSpiritGrade;
  public Slider axieLevelExpSlider;
  public TextMeshProUGUI axieLevelExpText;
  public Slider axieAxpSlider;
  public TextMeshProUGUI axieAxpText;
  public Image axieClassImage;
  public Image axieAffinityGemImage;

  public TextMeshProUGUI axieHealth;
  public TextMeshProUGUI axieSpeed;
  public TextMeshProUGUI axieSkill;
  public TextMeshProUGUI axieMorale;

  public TextMeshProUGUI axieHP;
  public TextMeshProUGUI axieDamage;
  public TextMeshProUGUI axieShielding;
  public TextMeshProUGUI axieHealing;
  public TextMeshProUGUI axieAffinity;
  public TextMeshProUGUI axieDodge;
  public TextMeshProUGUI axieAccuracy;
  public TextMeshProUGUI axieCrit;
  public TextMeshProUGUI axieDefense;

  public CanvasGroup selectCanvasGroup;
  public AxieMixerController axieMixer;

  public GameObject baseStatButton;
  public GameObject finalStatButton;
  public GameObject baseStatFocus;
  public GameObject finalStatFocus;

  public List<TextMeshProUGUI> activeGemRequirement;
  public List<TextMeshProUGUI> partNames;
  public List<TextMeshProUGUI> partLevels;
  public List<Image> partImages;
  public List<TextMeshProUGUI> skillDesc;
  public List<GameObject> scrollRoots;
  public List<GameObject> focusedTabs;
  public List<GameObject> inactiveTabs;

  public Sprite moonSprite;
  public Sprite sunSprite;
  public Sprite starSprite;
  public AxieDetailsEquipmentView equipmentView;

  public List<AxieState> axieStates;

  public int axieIndex = 0;
  public AxieState axieState;
  public int skillViewIndex = 0;
  public AxieDetailsStatMode statViewMode = AxieDetailsStatMode.Final;

  private bool isSelectable;

  /// <summary>
  /// Each open resets the stat mode to Final and resets the equipment view. skillViewIndex is kept
  /// from the previous open, so the last chosen skill tab stays selected.
  /// </summary>
  public void InitiateAxieUIList(List<AxieState> axieStates, int defaultIndex, bool selectable) {
    this.axieStates = axieStates;
    statViewMode = AxieDetailsStatMode.Final;
    equipmentView?.ResetForOpen();
    PopulateAxieUI(defaultIndex, selectable);
  }

  public void PopulateAxieUI(int index, bool selectable)
  {
    List<StarterAxieObj> starterAxies = AxieDatabaseHelper.GetStarterAxies();

    this.isSelectable = selectable;
    this.axieIndex = index;
    // The index is used directly, so the caller must pass an in-range index of a non-null entry; a
    // null state would throw when its axie is read.
    AxieState axieState = axieStates[index];
    this.axieState = axieState;
    Axie axie = axieState.axie;

    //Set stats
    axieState.CalculateStats(new StatModifier());
    axieState.CalculateBattlePower();
    axieState.CalculateSkillRequirement();

    // Every tab is reset first, then only the chosen one is swapped to its focused look.
    // skillViewIndex must therefore be a valid index in both focusedTabs and inactiveTabs.
    for(int i = 0; i < focusedTabs.Count; i++) {
      focusedTabs[i].SetActive(false);
    }

    for(int i = 0; i < inactiveTabs.Count; i++) {
      inactiveTabs[i].SetActive(true);
    }

    focusedTabs[skillViewIndex].SetActive(true);
    inactiveTabs[skillViewIndex].SetActive(false);

    // The axie is assigned before InitiateMix so the mixer builds the newly selected axie.
    axieMixer.axie = axie;
    axieMixer.InitiateMix();

    //Set text
    axieName.text = axie.name;
    axieLevel.text = axie.level.ToString();
    axieSpiritGrade.text = axie.spiritGrade.ToString();
    axieMastery.text = axie.mastery.ToString();

    //Level Exp
    if(axie.level >= AxieDatabaseHelper.GetMaxLevel()) {
      axieLevelExpSlider.minValue = 0;
      axieLevelExpSlider.maxValue = 1;
      axieLevelExpSlider.value = 1;
      axieLevelExpText.text = "MAXED";
    }
    else {
      // The requirement is looked up with level minus one. For example, level 5 with 30 exp and a
      // requirement of 100 shows "30/100" and a bar at 30 of 100.
      int maxExp = AxieDatabaseHelper.GetExpRequired(axie.level - 1);
      axieLevelExpSlider.minValue = 0;
      axieLevelExpSlider.maxValue = maxExp;
      axieLevelExpSlider.value = axie.exp;
      axieLevelExpText.text = axie.exp + "/" + maxExp;
    }
    

    // Starter axies show a full bar and "N/A" instead of their AXP progress.
    if(AxieDatabaseHelper.IsStarterAxie(axie.id)) {
      axieAxpSlider.minValue = 0;
      axieAxpSlider.maxValue = 1;
      axieAxpSlider.value = 1;
      axieAxpText.text = "N/A";
    }
    else {
      axieAxpSlider.minValue = 0;
      axieAxpSlider.maxValue = axie.axpCap;
      axieAxpSlider.value = axie.gainedAxp;
      axieAxpText.text = axie.gainedAxp + "/" + axie.axpCap;
    }

    //Set images
    axieClassImage.sprite = axie.axieBase.classSprite;

    // Any affinity other than Moon, Sun or Star leaves the sprite from the previously shown axie
    // in place.
    if(axie.axieBase.baseAffinity.Equals(AxieGemType.Moon)) {
      axieAffinityGemImage.sprite = moonSprite;
    }
    else if(axie.axieBase.baseAffinity.Equals(AxieGemType.Sun)) {
      axieAffinityGemImage.sprite = sunSprite;
    }
    else if(axie.axieBase.baseAffinity.Equals(AxieGemType.Star)) {
      axieAffinityGemImage.sprite = starSprite;
    }

    //Set battle power
    BindStatView(axieState);

    //Set skills
    Part[] parts = axie.parts;

    // partNames, partLevels, partImages, skillDesc and scrollRoots all need at least parts.Length
    // entries. A null scrollRoots slot is skipped.
    for(int i = 0; i < parts.Length; i++) {
      AxieSkillBase axieSkillBase = parts[i].GetAxieSkillBase(axie.isMonster);

      partNames[i].text = axieSkillBase.partName;
      partLevels[i].text = "Lv " + axieSkillBase.level;
      partImages[i].sprite = parts[i].partBase.image;

      // The scroll marker is shown only when the part has a non-blank morphPartId.
      if(StringUtil.IsNotBlank(parts[i].morphPartId)) {
        scrollRoots[i]?.SetActive(true);
      }
      else {
        scrollRoots[i]?.SetActive(false);
      }

      // Tab 0 shows active effects, tab 1 passive and tab 2 trigger; any other index leaves the
      // previous description text.
      if(skillViewIndex == 0) {
        skillDesc[i].text = axieSkillBase.GetActiveSkillEffectDesc();
      }
      else if(skillViewIndex == 1) {
        skillDesc[i].text = axieSkillBase.GetPassiveSkillEffectDesc();
      }
      else if(skillViewIndex == 2) {
        skillDesc[i].text = axieSkillBase.GetTriggerSkillEffectDesc();
      }
    }

    BindEquipmentView(axie);

    // When selection is not allowed, the select control is disabled and dimmed to half alpha.
    if(selectable) {
      selectCanvasGroup.interactable = true;
      selectCanvasGroup.alpha = 1.0f;
    }
    else {
      selectCanvasGroup.interactable = false;
      selectCanvasGroup.alpha = 0.5f;
    }
  }

  /// <summary>
  /// Starts from the axie's own primal core, mana core and meta. If the edit team contains this
  /// axie, each of the three is replaced independently by the edit session's entry at the same team
  /// index, but only when that list exists and is long enough. It does nothing without a view or an
  /// axie.
  /// </summary>
  private void BindEquipmentView(Axie currAxie) {
    if(equipmentView == null || currAxie == null) {
      return;
    }

    PrimalCoreObj primalCoreObj = currAxie.primalCore != null ? currAxie.primalCore.primalCoreObj : null;
    ManaCoreObj manaCoreObj = currAxie.manaCore;
    MetaObj metaObj = currAxie.meta != null ? currAxie.meta.metaObj : null;

    if(editTeamController != null) {
      int selectedTeamIndex = editTeamController.GetSelectedCharsIndex(currAxie);
      if(selectedTeamIndex >= 0) {
        List<PrimalCoreObj> editPrimalCores = AxieSessionHelper.GetCurrentEditTeamPrimalCores();
        List<ManaCoreObj> editManaCores = AxieSessionHelper.GetCurrentEditTeamManaCores();
        List<MetaObj> editMetas = AxieSessionHelper.GetCurrentEditTeamMetas();

        if(editPrimalCores != null && selectedTeamIndex < editPrimalCores.Count) {
          primalCoreObj = editPrimalCores[selectedTeamIndex];
        }

        if(editManaCores != null && selectedTeamIndex < editManaCores.Count) {
          manaCoreObj = editManaCores[selectedTeamIndex];
        }

        if(editMetas != null && selectedTeamIndex < editMetas.Count) {
          metaObj = editMetas[selectedTeamIndex];
        }
      }
    }

    equipmentView.Bind(primalCoreObj, manaCoreObj, metaObj);
  }

  /// <summary>
  /// Base mode reads the initial* fields, the base battle power values and the initial skill
  /// requirement; Final mode reads the final counterparts.
  /// </summary>
  private void BindStatView(AxieState currAxieState) {
    bool useBaseStats = statViewMode == AxieDetailsStatMode.Base;
    AxieBattlePowerValues battlePowerValues = useBaseStats
      ? currAxieState.GetBaseBattlePowerValues()
      : currAxieState.GetFinalBattlePowerValues();
    BoardModifier currSkillRequirement = useBaseStats
      ? currAxieState.initialSkillRequirement
      : currAxieState.finalSkillRequirement;

    if(useBaseStats) {
      axieHealth.text = currAxieState.initialHealth.ToString();
      axieSpeed.text = currAxieState.initialSpeed.ToString();
      axieSkill.text = currAxieState.initialSkill.ToString();
      axieMorale.text = currAxieState.initialMorale.ToString();
    }
    else {
      axieHealth.text = currAxieState.finalHealth.ToString();
      axieSpeed.text = currAxieState.finalSpeed.ToString();
      axieSkill.text = currAxieState.finalSkill.ToString();
      axieMorale.text = currAxieState.finalMorale.ToString();
    }

    axieHP.text = battlePowerValues.maxHealth.ToString();
    axieDamage.text = battlePowerValues.damagePower.ToString();
    axieShielding.text = battlePowerValues.shieldingPower.ToString();
    axieHealing.text = battlePowerValues.healingPower.ToString();
    // The "0%" format multiplies by 100 and drops decimals, so a factor of 0.25 shows as "25%".
    axieAffinity.text = string.Format("{0:0%}", battlePowerValues.skillAffinity);
    axieDodge.text = string.Format("{0:0%}", battlePowerValues.dodgeFactor);
    axieAccuracy.text = string.Format("{0:0%}", battlePowerValues.accuracyFactor);
    axieCrit.text = string.Format("{0:0%}", battlePowerValues.criticalFactor);
    axieDefense.text = string.Format("{0:0%}", battlePowerValues.defenseFactor);

    //Skill requirements
    if(currSkillRequirement != null) {
      // The loop stops at the shorter of the two lengths, so extra labels keep their old text. A
      // null requirement leaves every label unchanged.
      for(int i = 0; i < activeGemRequirement.Count && i < currSkillRequirement.gemModifiers.Length; i++) {
        activeGemRequirement[i].text = currSkillRequirement.gemModifiers[i].ToString();
      }
    }

    RefreshStatViewModeVisuals();
  }

  /// <summary>
  /// The active mode shows its focus object, and only the other mode's button is shown, so only the
  /// inactive mode can be clicked.
  /// </summary>
  private void RefreshStatViewModeVisuals() {
    bool useBaseStats = statViewMode == AxieDetailsStatMode.Base;

    baseStatFocus?.SetActive(useBaseStats);
    baseStatButton?.SetActive(!useBaseStats);

    finalStatFocus?.SetActive(!useBaseStats);
    finalStatButton?.SetActive(useBaseStats);
  }

  public void SelectAxie() {
    // Passes the state's own axieIndex, not this panel's list position, then closes the panel.
    editTeamController.SelectAxie(axieState.axie, axieState.axieIndex, true);
    HideAxieDetailsPanel();
  }

  public void DisplayAxieDetailsPanel() {
    if(axieDetailsPanel == null) {
      return;
    }

    // If the panel is already active, it is shown immediately instead of running the animated
    // show.
    if(axieDetailsPanel.activeSelf) {
      LobbyUiTransitionUtility.ShowImmediate(axieDetailsPanel);
      return;
    }

    LobbyUiTransitionUtility.Show(axieDetailsPanel);
  }

  public void CloseAxieDetailsPanel() {
    MasterAudio.PlaySoundAndForget("ButtonClick");
    HideAxieDetailsPanel();
  }

  public void HideAxieDetailsPanel() {
    if(axieDetailsPanel == null) {
      return;
    }

    LobbyUiTransitionUtility.Hide(axieDetailsPanel);
  }

  public void NextChar() {
    MasterAudio.PlaySoundAndForget("ButtonClick");

    // Wraps past the end and skips at most two null entries in a row. For example, with 4 entries
    // at index 3 it goes to 0; if [0] is null it goes to 1, and if [1] is also null it goes to 2.
    int index = axieIndex + 1;
    
    if(index >= axieStates.Count) {
      index = 0;
    }

    if(axieStates[index] == null) {
      index++;

      if(index >= axieStates.Count) {
        index = 0;
      }
    }

    if(axieStates[index] == null) {
      index++;

      if(index >= axieStates.Count) {
        index = 0;
      }
    }

    PopulateAxieUI(index, isSelectable);
  }

  public void PrevChar() {
    MasterAudio.PlaySoundAndForget("ButtonClick");

    // Mirrors NextChar backwards. For example, with 4 entries at index 0 it goes to 3, then to 2
    // and 1 if nulls are found.
    int index = axieIndex - 1;
    
    if(index < 0) {
      index = axieStates.Count - 1;
    }

    if(axieStates[index] == null) {
      index--;

      if(index < 0) {
        index = axieStates.Count - 1;
      }
    }

    if(axieStates[index] == null) {
      index--;

      if(index < 0) {
        index = axieStates.Count - 1;
      }
    }

    PopulateAxieUI(index, isSelectable);
  }

  /// <summary>
  /// Rebuilds the whole panel, recalculating stats, so that every part description switches to the
  /// new tab's effect type.
  /// </summary>
  public void SetSkillView(int index) {
    skillViewIndex = index;
    PopulateAxieUI(axieIndex, isSelectable);
  }

  public void SetDetailsView(int mode) {
    MasterAudio.PlaySoundAndForget("ButtonClick");
    // The mode is forwarded unchecked and does nothing when no equipment view is assigned.
    equipmentView?.SetMode(mode);
  }

  public void SetEquipmentView(int kind) {
    MasterAudio.PlaySoundAndForget("ButtonClick");
    equipmentView?.SelectEquipment(kind);
  }

  public void OpenEquipmentDetails() {
    // Proceeds only when the shown axie is in the edit team and an equipment controller exists.
    // The details panel is hidden before the equipment screen opens.
    if(editTeamController == null || axieState == null || axieState.axie == null) {
      return;
    }

    int selectedTeamIndex = editTeamController.GetSelectedCharsIndex(axieState.axie);
    if(selectedTeamIndex < 0 || editTeamController.axieEquipmentController == null) {
      return;
    }

    HideAxieDetailsPanel();
    editTeamController.OpenAxieEquipment(axieState);
  }

  public void SetStatViewMode(int mode) {
    // Any value other than Base's number maps to Final.
    statViewMode = mode == (int) AxieDetailsStatMode.Base
      ? AxieDetailsStatMode.Base
      : AxieDetailsStatMode.Final;

    // Without a current state there is nothing to bind, so only the mode buttons are refreshed.
    if(axieState != null) {
      BindStatView(axieState);
      return;
    }

    RefreshStatViewModeVisuals();
  }

}

/// <summary>
/// Serializable so its references can be assigned in the Unity inspector as part of another
/// component.
/// </summary>
[System.Serializable]
public class AxieDetailsEquipmentSlotView {
  public Button button;
  public GameObject selectedRoot;
  public Image icon;
  public GameObject emptyRoot;
  public TextMeshProUGUI slotNameText;
  public TextMeshProUGUI gradeText;
}

/// <summary>
/// An inspector-assigned row holding a root object plus requirement and effect labels.
/// </summary>
[System.Serializable]
public class AxieDetailsEquipmentEffectRowView {
  public GameObject root;
  public TextMeshProUGUI requirementText;
  public TextMeshProUGUI effectText;
}
