/*
 * Lets the player browse skill data one entry at a time, narrowed by seven cycling filters and a
 * name search, at a chosen level. Each filter change resets viewPartIndex and calls
 * RefreshSkillIndex. That call rebuilds the filtered list through FilterSkillBaseList, where the
 * stage step creates the list and each later step narrows the previous result. It then destroys
 * the old node and spawns a single node for the entry at viewPartIndex. Level buttons are topped
 * up to ten at runtime by cloning existing ones. InitiateSkillIndex must run first because it
 * loads partBaseList, which the stage step reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DarkTonic.MasterAudio;

public class SkillIndexController : MonoBehaviour
{
    #region Export Variables

    public GameObject skillIndexRoot;
    public ScrollRect scrollRect;
    public GameObject skillIndexContentRoot; // have to toggle this content root for some reason, or else the default position will be at center.
    public GameObject skillIndexPrefab;

    /// <summary>
    /// Each entry is the "Selected" marker inside a level button; the marker's parent is the button
    /// itself, and index i stands for level i + 1.
    /// </summary>
    public GameObject[] levelSelectedRoots;

    public TextMeshProUGUI classFilterText;
    public TextMeshProUGUI partTypeFilterText;
    public TextMeshProUGUI stageFilterText;
    public TextMeshProUGUI activeFilterText;
    public TextMeshProUGUI passiveFilterText;
    public TextMeshProUGUI triggerEventFilterText;
    public TextMeshProUGUI triggerEffectFilterText;
    public TextMeshProUGUI skillCountText;
    public TMP_InputField filterNameInput;

    /// <summary>
    /// Holds the node spawned by RefreshSkillIndex so RemoveAllNodes can destroy it later; only key
    /// 1 is ever used.
    /// </summary>
    public Dictionary<int, SkillIndexNodeController> skillIndexNodeControllerMap;

    #endregion

    #region Private Variables
    /// <summary>
    /// Each filter index points into the matching AxieDatabaseHelper filter array and wraps around
    /// in the Prev/Next methods.
    /// </summary>
    public int filterClassIndex;
    public int filterPartIndex;
    public int filterStageIndex;
    public int filterActiveIndex;
    public int filterPassiveIndex;
    public int filterTriggerEventIndex;
    public int filterTriggerEffectIndex;
    /// <summary>
    /// One-based level of the skills shown, clamped to 1..GetMaxPartLevel on every refresh.
    /// </summary>
    public int viewLevelIndex;
    /// <summary>
    /// Zero-based position in filteredAxieSkillBaseList of the single entry on screen.
    /// </summary>
    public int viewPartIndex;
    public List<PartBase> partBaseList;
    /// <summary>
    /// Rebuilt from scratch on every refresh, so it always reflects the current filters and level.
    /// </summary>
    public List<AxieSkillBase> filteredAxieSkillBaseList;

    /// <summary>
    /// EnsureLevelSelectors grows levelSelectedRoots up to this many entries.
    /// </summary>
    private const int LEVEL_SELECTOR_LIMIT = 10;
    #endregion

    #region Utility Functions

    /// <summary>
    /// Resets every filter to its first entry and shows level 1, first entry. Unlike ResetFilters,
    /// it leaves the name search text as it is.
    /// </summary>
    public void InitiateSkillIndex()
    {
        partBaseList = AxieDatabaseHelper.GetOriginalPartBaseList();

        filterClassIndex = 0;
        filterPartIndex = 0;
        filterStageIndex = 0;
        filterActiveIndex = 0;
        filterPassiveIndex = 0;
        filterTriggerEventIndex = 0;
        filterTriggerEffectIndex = 0;

        viewLevelIndex = 1;
        viewPartIndex = 0;

        RefreshFilterText();
        RefreshSkillIndex();
        RefreshLevelSelection();
    }

    public void RefreshFilterText()
    {
        // Each index must be within its filter array, or the lookup throws; the Prev/Next methods
        // keep them in range.
        classFilterText.text = AxieDatabaseHelper.GetPartClassFilters()[filterClassIndex];
        partTypeFilterText.text = AxieDatabaseHelper.GetPartTypeFilters()[filterPartIndex];
        stageFilterText.text = AxieDatabaseHelper.GetPartStageFilters()[filterStageIndex];
        activeFilterText.text = AxieDatabaseHelper.GetActiveFilters()[filterActiveIndex];
        passiveFilterText.text = AxieDatabaseHelper.GetPassiveFilters()[filterPassiveIndex];
        triggerEventFilterText.text = AxieDatabaseHelper.GetTriggerEventFilters()[filterTriggerEventIndex];
        triggerEffectFilterText.text = AxieDatabaseHelper.GetTriggerEffectFilters()[filterTriggerEffectIndex];
    }

    /// <summary>
    /// The stage step must come first because it builds a new list from partBaseList, and each
    /// later step only narrows what it receives. The count text is refreshed last so it matches the
    /// final list.
    /// </summary>
    public void FilterSkillBaseList()
    {
        InitiateListByStage();
        FilterListByClass();
        FilterListByType();
        FilterListByActive();
        FilterListByPassive();
        FilterListByTriggerEvent();
        FilterListByTriggerEffect();
        FilterListBySkillName();
        RefreshFilteredSkillCount();
    }

    public void RefreshFilteredSkillCount()
    {
        if (filteredAxieSkillBaseList != null && filteredAxieSkillBaseList.Count > 0)
        {
            // For example, viewPartIndex 0 with 12 matches shows "[1/12]".
            skillCountText.text = "[" + (viewPartIndex + 1).ToString() + "/" + filteredAxieSkillBaseList.Count.ToString() + "]";
        }
        else
        {
            skillCountText.text = "";
        }
    }

    public void InitiateListByStage()
    {
        // A fresh list is made each call, so earlier results are never changed in place.
        filteredAxieSkillBaseList = new List<AxieSkillBase>(); // create new list
        var partStageFilter = AxieDatabaseHelper.GetPartStageFilterValue(filterStageIndex);

        foreach (PartBase partBase in partBaseList)
        {
            // Chimera parts are left out; a null specialType counts as an ordinary part.
            if (partBase.specialType == null || !partBase.specialType.Equals(SpecialPartType.Chimera.ToString()))
            {
                // Stage None takes both stages, so each base part can add up to two entries,
                // looked up by stage-specific part id at viewLevelIndex. Stage ids with no part
                // base are skipped.
                if (partStageFilter == (int)AbilityStage.None || partStageFilter == (int)AbilityStage.First)
                {
                    var partBase1 = AxieDatabaseHelper.GetPartBase(SkillDescHelper.GetPartId(partBase.partId, (int)AbilityStage.First));
                    if (partBase1 != null)
                    {
                        var axieSkillBase1 = AxieDatabaseHelper.GetAxieSkillBase(partBase1, viewLevelIndex);
                        filteredAxieSkillBaseList.Add(axieSkillBase1);
                    }
                }

                if (partStageFilter == (int)AbilityStage.None || partStageFilter == (int)AbilityStage.Second)
                {
                    var partBase2 = AxieDatabaseHelper.GetPartBase(SkillDescHelper.GetPartId(partBase.partId, (int)AbilityStage.Second));
                    if (partBase2 != null)
                    {
                        var axieSkillBase2 = AxieDatabaseHelper.GetAxieSkillBase(partBase2, viewLevelIndex);
                        filteredAxieSkillBaseList.Add(axieSkillBase2);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Like the other filter steps, this leaves the list untouched when the chosen value is None,
    /// and otherwise keeps only matching entries.
    /// </summary>
    public void FilterListByClass()
    {
        List<AxieSkillBase> tempList = new List<AxieSkillBase>();

        var partClassFilter = AxieDatabaseHelper.GetPartClassFilterValue(filterClassIndex);
        if (!partClassFilter.Equals(AxieClass.None))
        {
            foreach (AxieSkillBase tempAxieSkillBase in filteredAxieSkillBaseList)
            {
                var tempClass = tempAxieSkillBase.partBase.partClass;
                if (partClassFilter.Equals(tempClass))
                {
                    tempList.Add(tempAxieSkillBase);
                }
            }

            filteredAxieSkillBaseList = tempList;
        }
    }

    public void FilterListByType()
    {
        List<AxieSkillBase> tempList = new List<AxieSkillBase>();

        var partTypeFilter = AxieDatabaseHelper.GetPartTypeFilterValue(filterPartIndex);
        if (!partTypeFilter.Equals(PartType.None))
        {
            foreach (AxieSkillBase tempAxieSkillBase in filteredAxieSkillBaseList)
            {
                var tempType = tempAxieSkillBase.partBase.partType;
                if (partTypeFilter.Equals(tempType))
                {
                    tempList.Add(tempAxieSkillBase);
                }
            }

            filteredAxieSkillBaseList = tempList;
        }
    }

    public void FilterListByActive()
    {
        List<AxieSkillBase> tempList = new List<AxieSkillBase>();

        var activeEffectFilter = AxieDatabaseHelper.GetActiveFilterValue(filterActiveIndex);
        if (!activeEffectFilter.Equals(ActiveSkillEffectType.None))
        {
            foreach (AxieSkillBase tempAxieSkillBase in filteredAxieSkillBaseList)
            {
                if (tempAxieSkillBase.activeEffects != null)
                {
                    // An entry is added once for each matching effect, so two matching effects put
                    // it in the list twice.
                    foreach (ActiveSkillEffectBase tempActiveEffect in tempAxieSkillBase.activeEffects)
                    {
                        var tempActiveEffectType = tempActiveEffect.activeEffectType;
                        if (activeEffectFilter.Equals(tempActiveEffectType))
                        {
                            tempList.Add(tempAxieSkillBase);
                        }
                    }
                }
            }

            filteredAxieSkillBaseList = tempList;
        }
    }

    public void FilterListByPassive()
    {
        List<AxieSkillBase> tempList = new List<AxieSkillBase>();

        var passiveEffectFilter = AxieDatabaseHelper.GetPassiveFilterValue(filterPassiveIndex);
        if (!passiveEffectFilter.Equals(PassiveSkillEffectType.None))
        {
            foreach (AxieSkillBase tempAxieSkillBase in filteredAxieSkillBaseList)
            {
                if (tempAxieSkillBase.passiveEffects != null)
                {
                    foreach (PassiveSkillEffectBase tempPassiveEffect in tempAxieSkillBase.passiveEffects)
                    {
                        var tempPassiveEffectType = tempPassiveEffect.passiveEffectType;
                        if (passiveEffectFilter.Equals(tempPassiveEffectType))
                        {
                            tempList.Add(tempAxieSkillBase);
                        }
                    }
                }
            }

            filteredAxieSkillBaseList = tempList;
        }
    }

    /// <summary>
    /// Keeps entries with at least one trigger effect whose event type matches; entries without
    /// trigger effects drop out whenever this filter is set.
    /// </summary>
    public void FilterListByTriggerEvent()
    {
        List<AxieSkillBase> tempList = new List<AxieSkillBase>();

        var triggerEventFilter = AxieDatabaseHelper.GetTriggerEventFilterValue(filterTriggerEventIndex);
        if (!triggerEventFilter.Equals(TriggerEventType.None))
        {
            foreach (AxieSkillBase tempAxieSkillBase in filteredAxieSkillBaseList)
            {
                if (tempAxieSkillBase.triggerEffects != null)
                {
                    foreach (TriggerSkillEffectBase tempTriggerEffect in tempAxieSkillBase.triggerEffects)
                    {
                        var tempPassiveEffectType = tempTriggerEffect.triggerEventType;
                        if (triggerEventFilter.Equals(tempPassiveEffectType))
                        {
                            tempList.Add(tempAxieSkillBase);
                        }
                    }
                }
            }

            filteredAxieSkillBaseList = tempList;
        }
    }

    /// <summary>
    /// Same as the trigger event step but matches on each trigger effect's effect type instead of
    /// its event type.
    /// </summary>
    public void FilterListByTriggerEffect()
    {
        List<AxieSkillBase> tempList = new List<AxieSkillBase>();

        var triggerEffectFilter = AxieDatabaseHelper.GetTriggerEffectFilterValue(filterTriggerEffectIndex);
        if (!triggerEffectFilter.Equals(ActiveSkillEffectType.None))
        {
            foreach (AxieSkillBase tempAxieSkillBase in filteredAxieSkillBaseList)
            {
                if (tempAxieSkillBase.triggerEffects != null)
                {
                    foreach (TriggerSkillEffectBase tempTriggerEffect in tempAxieSkillBase.triggerEffects)
                    {
                        var tempTriggerEffectType = tempTriggerEffect.triggerEffectType;
                        if (triggerEffectFilter.Equals(tempTriggerEffectType))
                        {
                            tempList.Add(tempAxieSkillBase);
                        }
                    }
                }
            }

            filteredAxieSkillBaseList = tempList;
        }
    }

    public void FilterListBySkillName()
    {
        // The search is a case-insensitive substring match on partName; empty text keeps the whole
        // list.
        if (filterNameInput.text.Length > 0)
        {
            List<AxieSkillBase> tempList = new List<AxieSkillBase>();

            foreach (AxieSkillBase tempAxieSkillBase in filteredAxieSkillBaseList)
            {
                if (tempAxieSkillBase.partBase.partName.ToLower().Contains(filterNameInput.text.ToLower()))
                {
                    tempList.Add(tempAxieSkillBase);
                }
            }

            filteredAxieSkillBaseList = tempList;
        }
    }

    /// <summary>
    /// Goes back to the first entry, since the old position may not exist in the newly searched
    /// list.
    /// </summary>
    public void FilterNameValueChanged()
    {
        viewPartIndex = 0;
        RefreshSkillIndex();
    }

    /// <summary>
    /// Rebuilds the whole view from the current filters, level and viewPartIndex. The content root
    /// stays hidden while nodes are swapped and is shown again only when at least one entry
    /// matches, so an empty result leaves the view blank.
    /// </summary>
    public void RefreshSkillIndex()
    {
        viewLevelIndex = Mathf.Clamp(value: viewLevelIndex, min: 1, max: AxieDatabaseHelper.GetMaxPartLevel());

        RefreshFilterText();
        skillIndexContentRoot.SetActive(false);
        RemoveAllNodes();

        skillIndexNodeControllerMap = new Dictionary<int, SkillIndexNodeController>();

        FilterSkillBaseList();
        if (filteredAxieSkillBaseList.Count > 0)
        {
            // viewPartIndex is assumed valid here: filter changes reset it to 0, and
            // PrevPart/NextPart wrap it against the list from the previous refresh, which has the
            // same size because no filter changed in between.
            var tempAxieSkillBase = filteredAxieSkillBaseList[viewPartIndex];
            var tempClass = tempAxieSkillBase.partBase.partClass;
            var tempSkillIndex = Instantiate(skillIndexPrefab, skillIndexContentRoot.transform.position, skillIndexContentRoot.transform.rotation, skillIndexContentRoot.transform);
            var tempSkillIndexNodeController = tempSkillIndex.GetComponent<SkillIndexNodeController>();
            // The evolution level derived from the part id is passed for two parameters.
            tempSkillIndexNodeController.SetSkillBase(this, tempAxieSkillBase, tempClass, tempAxieSkillBase.partBase, tempAxieSkillBase.partBase.partName, SkillDescHelper.GetEvoLevel(tempAxieSkillBase.partBase.partId), SkillDescHelper.GetEvoLevel(tempAxieSkillBase.partBase.partId), viewLevelIndex);
            skillIndexNodeControllerMap.Add(1, tempSkillIndexNodeController);
            tempSkillIndex.SetActive(true);
            skillIndexContentRoot.SetActive(true);

            // Run after the content is reactivated so the scroll view starts at the top with the
            // new node's size.
            ForceScrollRectMax();
        }
    }

    /// <summary>
    /// Shows one button per level up to the database maximum and marks the current level. For
    /// example, with max level 8 and viewLevelIndex 3, buttons 1 to 8 are visible, 9 and 10 are
    /// hidden, and only the marker at index 2 is active.
    /// </summary>
    public void RefreshLevelSelection()
    {
        EnsureLevelSelectors();

        int index = viewLevelIndex - 1;
        int maxLevel = AxieDatabaseHelper.GetMaxPartLevel();
        for (int i = 0; i < levelSelectedRoots.Length; i++)
        {
            // Generated selectors whose "Selected" child was not found leave null entries; those
            // are skipped.
            if (levelSelectedRoots[i] == null)
            {
                continue;
            }

            bool showLevel = i + 1 <= maxLevel;
            GameObject buttonRoot = GetLevelSelectorRoot(levelSelectedRoots[i]);

            if (buttonRoot != null)
            {
                buttonRoot.SetActive(showLevel);
            }

            if (showLevel && index == i)
            {
                levelSelectedRoots[i].SetActive(true);
            }
            else
            {
                levelSelectedRoots[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// The level is clamped before refreshing, so a button for a level above the maximum falls back
    /// to the highest level.
    /// </summary>
    public void SelectLevel(int levelIndex)
    {
        viewLevelIndex = Mathf.Clamp(value: levelIndex, min: 1, max: AxieDatabaseHelper.GetMaxPartLevel());
        RefreshSkillIndex();
        RefreshLevelSelection();
    }

    /// <summary>
    /// Returns the level button that holds a "Selected" marker, or null if the marker has no
    /// parent.
    /// </summary>
    private GameObject GetLevelSelectorRoot(GameObject selectedRoot)
    {
        if (selectedRoot == null || selectedRoot.transform.parent == null)
        {
            return null;
        }

        return selectedRoot.transform.parent.gameObject;
    }

    /// <summary>
    /// Clones level buttons until there are ten markers, using the seventh button, or the last one
    /// if there are fewer, as the first template. For example, with 7 markers, level 8 is cloned
    /// from button 7, then 9 from 8, and 10 from 9. Once ten exist, later calls return at once, so
    /// cloning happens only once. A failed clone stops the loop and keeps the shorter array.
    /// </summary>
    private void EnsureLevelSelectors()
    {
        if (levelSelectedRoots == null || levelSelectedRoots.Length == 0 || levelSelectedRoots.Length >= LEVEL_SELECTOR_LIMIT)
        {
            return;
        }

        var selectorList = new List<GameObject>(levelSelectedRoots);
        GameObject previousRoot = GetLevelSelectorRoot(selectorList[Mathf.Min(selectorList.Count, 7) - 1]);

        if (previousRoot == null)
        {
            return;
        }

        while (selectorList.Count < LEVEL_SELECTOR_LIMIT)
        {
            int levelIndex = selectorList.Count + 1;
            GameObject generatedRoot = CreateGeneratedLevelSelector(previousRoot, levelIndex);

            if (generatedRoot == null)
            {
                break;
            }

            selectorList.Add(FindDirectChild(generatedRoot.transform, "Selected"));
            previousRoot = generatedRoot;
        }

        levelSelectedRoots = selectorList.ToArray();
    }

    /// <summary>
    /// Copies a level button under the same parent, names it "ButtonLevel" plus the level, relabels
    /// it and moves it one step past the template. The onClick event is replaced so listeners
    /// copied from the template, which select the template's level, are dropped. Clones start
    /// hidden; RefreshLevelSelection shows those within the maximum level.
    /// </summary>
    private GameObject CreateGeneratedLevelSelector(GameObject templateRoot, int targetLevel)
    {
        if (templateRoot == null || templateRoot.transform.parent == null)
        {
            return null;
        }

        GameObject buttonRoot = UnityEngine.Object.Instantiate(templateRoot, templateRoot.transform.parent);
        buttonRoot.name = "ButtonLevel" + targetLevel.ToString();

        SetLevelButtonLabel(buttonRoot, targetLevel);
        PositionGeneratedLevelSelector(templateRoot, buttonRoot);

        Button rootButton = buttonRoot.GetComponent<Button>();
        if (rootButton != null)
        {
            // A local copy is captured so each lambda keeps its own level.
            int capturedLevel = targetLevel;
            rootButton.onClick = new Button.ButtonClickedEvent();
            rootButton.onClick.AddListener(() => SelectLevel(capturedLevel));
        }

        buttonRoot.SetActive(false);
        return buttonRoot;
    }

    /// <summary>
    /// Places the clone one step from its template and right after it in sibling order.
    /// </summary>
    private void PositionGeneratedLevelSelector(GameObject templateRoot, GameObject buttonRoot)
    {
        RectTransform templateRect = templateRoot != null ? templateRoot.GetComponent<RectTransform>() : null;
        RectTransform generatedRect = buttonRoot != null ? buttonRoot.GetComponent<RectTransform>() : null;

        if (templateRect == null || generatedRect == null)
        {
            return;
        }

        Vector2 levelSelectorStep = GetLevelSelectorStep(templateRoot);
        generatedRect.anchoredPosition = templateRect.anchoredPosition + levelSelectorStep;
        buttonRoot.transform.SetSiblingIndex(templateRoot.transform.GetSiblingIndex() + 1);
    }

    /// <summary>
    /// The step is the offset from ButtonLevel6 to ButtonLevel7, so clones continue the existing
    /// spacing. For example, (300, 0) and (360, 0) give (60, 0). If either button is missing, (60,
    /// 0) is used.
    /// </summary>
    private Vector2 GetLevelSelectorStep(GameObject templateRoot)
    {
        if (templateRoot == null || templateRoot.transform.parent == null)
        {
            return new Vector2(60f, 0f);
        }

        Transform parent = templateRoot.transform.parent;
        RectTransform level6Rect = GetChildRect(parent, "ButtonLevel6");
        RectTransform level7Rect = GetChildRect(parent, "ButtonLevel7");

        if (level6Rect != null && level7Rect != null)
        {
            return level7Rect.anchoredPosition - level6Rect.anchoredPosition;
        }

        return new Vector2(60f, 0f);
    }

    private RectTransform GetChildRect(Transform parent, string childName)
    {
        GameObject childObject = FindDirectChild(parent, childName);
        return childObject != null ? childObject.GetComponent<RectTransform>() : null;
    }

    /// <summary>
    /// Checks only immediate children and returns the first exact name match, or null.
    /// </summary>
    private GameObject FindDirectChild(Transform parent, string childName)
    {
        if (parent == null)
        {
            return null;
        }

        for (int index = 0; index < parent.childCount; index++)
        {
            Transform child = parent.GetChild(index);
            if (child.name.Equals(childName))
            {
                return child.gameObject;
            }
        }

        return null;
    }

    /// <summary>
    /// Includes inactive children, so every label in the clone shows the new level number.
    /// </summary>
    private void SetLevelButtonLabel(GameObject buttonRoot, int targetLevel)
    {
        TextMeshProUGUI[] labels = buttonRoot != null ? buttonRoot.GetComponentsInChildren<TextMeshProUGUI>(true) : null;
        if (labels == null)
        {
            return;
        }

        for (int i = 0; i < labels.Length; i++)
        {
            labels[i].text = targetLevel.ToString();
        }
    }

    /// <summary>
    /// Wraps to the last entry; for example, at 0 with 5 entries it goes to 4.
    /// </summary>
    public void PrevPart()
    {
        viewPartIndex--;
        if (viewPartIndex < 0)
        {
            viewPartIndex = filteredAxieSkillBaseList.Count - 1;
        }

        RefreshSkillIndex();
    }

    /// <summary>
    /// Wraps to the first entry; for example, at 4 with 5 entries it goes back to 0.
    /// </summary>
    public void NextPart()
    {
        viewPartIndex++;
        if (viewPartIndex >= filteredAxieSkillBaseList.Count)
        {
            viewPartIndex = 0;
        }

        RefreshSkillIndex();
    }

    /// <summary>
    /// Also clears the name search, but keeps the current level.
    /// </summary>
    public void ResetFilters()
    {
        filterClassIndex = 0;
        filterPartIndex = 0;
        filterStageIndex = 0;
        filterActiveIndex = 0;
        filterPassiveIndex = 0;
        filterTriggerEventIndex = 0;
        filterTriggerEffectIndex = 0;
        filterNameInput.text = "";
        viewPartIndex = 0;
        RefreshSkillIndex();
    }

    /// <summary>
    /// Each Prev/Next filter method wraps around its filter array and goes back to the first entry,
    /// because the old position may be out of range in the newly filtered list.
    /// </summary>
    public void PrevClassFilter()
    {
        filterClassIndex--;
        if (filterClassIndex < 0)
        {
            filterClassIndex = AxieDatabaseHelper.GetPartClassFilters().Length - 1;
        }

        viewPartIndex = 0;
        RefreshSkillIndex();
    }

    /// <summary>
    /// For example, with 5 class filters, index 4 wraps to 0.
    /// </summary>
    public void NextClassFilter()
    {
        filterClassIndex++;
        if (filterClassIndex >= AxieDatabaseHelper.GetPartClassFilters().Length)
        {
            filterClassIndex = 0;
        }

        viewPartIndex = 0;
        RefreshSkillIndex();
    }

    public void PrevTypeFilter()
    {
        filterPartIndex--;
        if (filterPartIndex < 0)
        {
            filterPartIndex = AxieDatabaseHelper.GetPartTypeFilters().Length - 1;
        }

        viewPartIndex = 0;
        RefreshSkillIndex();
    }

    public void NextTypeFilter()
    {
        filterPartIndex++;
        if (filterPartIndex >= AxieDatabaseHelper.GetPartTypeFilters().Length)
        {
            filterPartIndex = 0;
        }

        viewPartIndex = 0;
        RefreshSkillIndex();
    }

    public void PrevStageFilter()
    {
        filterStageIndex--;
        if (filterStageIndex < 0)
        {
            filterStageIndex = AxieDatabaseHelper.GetPartStageFilters().Length - 1;
        }

        viewPartIndex = 0;
        RefreshSkillIndex();
    }

    /// <summary>
    /// Stage changes which entries InitiateListByStage creates, so the list size can change
    /// completely.
    /// </summary>
    public void NextStageFilter()
    {
        filterStageIndex++;
        if (filterStageIndex >= AxieDatabaseHelper.GetPartStageFilters().Length)
        {
            filterStageIndex = 0;
        }

        viewPartIndex = 0;
        RefreshSkillIndex();
    }

    public void PrevActiveFilter()
    {
        filterActiveIndex--;
        if (filterActiveIndex < 0)
        {
            filterActiveIndex = AxieDatabaseHelper.GetActiveFilters().Length - 1;
        }

        viewPartIndex = 0;
        RefreshSkillIndex();
    }

    public void NextActiveFilter()
    {
        filterActiveIndex++;
        if (filterActiveIndex >= AxieDatabaseHelper.GetActiveFilters().Length)
        {
            filterActiveIndex = 0;
        }

        viewPartIndex = 0;
        RefreshSkillIndex();
    }

    public void PrevPassiveFilter()
    {
        filterPassiveIndex--;
        if (filterPassiveIndex < 0)
        {
            filterPassiveIndex = AxieDatabaseHelper.GetPassiveFilters().Length - 1;
        }

        viewPartIndex = 0;
        RefreshSkillIndex();
    }

    public void NextPassiveFilter()
    {
        filterPassiveIndex++;
        if (filterPassiveIndex >= AxieDatabaseHelper.GetPassiveFilters().Length)
        {
            filterPassiveIndex = 0;
        }

        viewPartIndex = 0;
        RefreshSkillIndex();
    }

    public void PrevTriggerEventFilter()
    {
        filterTriggerEventIndex--;
        if (filterTriggerEventIndex < 0)
        {
            filterTriggerEventIndex = AxieDatabaseHelper.GetTriggerEventFilters().Length - 1;
        }

        viewPartIndex = 0;
        RefreshSkillIndex();
    }

    public void NextTriggerEventFilter()
    {
        filterTriggerEventIndex++;
        if (filterTriggerEventIndex >= AxieDatabaseHelper.GetTriggerEventFilters().Length)
        {
            filterTriggerEventIndex = 0;
        }

        viewPartIndex = 0;
        RefreshSkillIndex();
    }

    public void PrevTriggerEffectFilter()
    {
        filterTriggerEffectIndex--;
        if (filterTriggerEffectIndex < 0)
        {
            filterTriggerEffectIndex = AxieDatabaseHelper.GetTriggerEffectFilters().Length - 1;
        }

        viewPartIndex = 0;
        RefreshSkillIndex();
    }

    public void NextTriggerEffectFilter()
    {
        filterTriggerEffectIndex++;
        if (filterTriggerEffectIndex >= AxieDatabaseHelper.GetTriggerEffectFilters().Length)
        {
            filterTriggerEffectIndex = 0;
        }

        viewPartIndex = 0;
        RefreshSkillIndex();
    }

    /// <summary>
    /// Canvases and layout are forced to update first so the content's size is current before the
    /// view is set to the top (normalized position 1).
    /// </summary>
    public void ForceScrollRectMax()
    {
        Canvas.ForceUpdateCanvases();
        scrollRect.content.GetComponent<VerticalLayoutGroup>().CalculateLayoutInputVertical();
        scrollRect.content.GetComponent<ContentSizeFitter>().SetLayoutVertical();
        scrollRect.verticalNormalizedPosition = 1f;
        scrollRect.gameObject.SetActive(false); //toggle parent of scrollRect to force update position
        scrollRect.gameObject.SetActive(true);
    }

    /// <summary>
    /// DestroyImmediate removes the old node before a new one is spawned in the same frame. The map
    /// itself is not cleared here because RefreshSkillIndex replaces it right after.
    /// </summary>
    public void RemoveAllNodes()
    {
        if (skillIndexNodeControllerMap != null)
        {
            foreach (int tempBlock in skillIndexNodeControllerMap.Keys)
            {
                DestroyImmediate(skillIndexNodeControllerMap[tempBlock].gameObject);
            }
        }
    }

    #endregion

    #region Button Functions

    /// <summary>
    /// Only shows the panel; InitiateSkillIndex must have filled it beforehand.
    /// </summary>
    public void DisplaySkillIndex()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        skillIndexRoot.SetActive(true);
    }

    public void CloseSkillIndex()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        HideSkillIndex();
    }

    /// <summary>
    /// Hides the panel without the click sound that CloseSkillIndex plays.
    /// </summary>
    public void HideSkillIndex()
    {
        skillIndexRoot.SetActive(false);
    }

    #endregion
}
