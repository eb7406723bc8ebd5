/*
 * Lets the player choose which skill and skill level one part of an axie in the team being edited
 * will use. InitiateSkillSelection reads the stored choice through AxieSessionHelper and
 * SkillSelectionCodec and sets the selection fields. It then rebuilds the skill nodes and the
 * level buttons and shows the panel. SelectSkill writes a new choice back and re-reads it, so the
 * highlights always come from the stored value. Level buttons beyond those placed in the scene are
 * cloned at runtime up to ten. Layout is forced once right away and again a frame later, so the
 * scroll view opens at its top.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.UI.Extensions;
using TMPro;
using DarkTonic.MasterAudio;

public class SkillSelectController : MonoBehaviour
{
    /// <summary>
    /// Panel root toggled by DisplaySkillSelect and HideSkillSelect; RefreshSkillSelectionLayout
    /// does nothing while it is inactive.
    /// </summary>
    public GameObject skillSelectRoot;
    public ScrollRect scrollRect;
    public GameObject skillSelectContentRoot;
    public GameObject skillSelectPrefab;
    /// <summary>
    /// Entry i belongs to level i + 1; EnsureLevelSelectors can replace this array and the next one
    /// with longer ones.
    /// </summary>
    public CanvasGroup[] levelSelectCanvasGroups;
    /// <summary>
    /// Each entry is a button's highlight child; its parent is treated as the button root itself.
    /// </summary>
    public GameObject[] levelSelectedRoots;

    /// <summary>
    /// Keys are 1 and 2 for the two base skills and 4 for the morph skill. The map is null until
    /// RefreshSkillSelection first runs, and DeselectAll and RefreshSelectionStatus read it without
    /// a null check.
    /// </summary>
    public Dictionary<int, SkillSelectNodeController> skillSelectNodeControllerMap;
    /// <summary>
    /// Handle of the one pending deferred layout pass, or null when none is pending.
    /// </summary>
    private Coroutine deferredLayoutRefreshCoroutine;

    //Helper
    public EditTeamController editTeamController;
    public AxieEquipmentController axieEquipmentController;

    //SMD fields
    public int viewLevelIndex;
    public int selectedLevelIndex;
    /// <summary>
    /// Either the stored skill index or, when the stored value is 0, the part's evoLevel.
    /// </summary>
    public int selectedSkillIndex;
    /// <summary>
    /// True when the part has a morph part id and the stored skill value is 0 or 4.
    /// </summary>
    public bool useMorphPart;

    //Refresh fields
    public int slotIndex;
    public int partIndex;
    public Part partRef;
    public Axie axieRef;

    public void InitiateSkillSelection(int slotIndex, int partIndex, Part part)
    {
        this.slotIndex = slotIndex;
        this.partIndex = partIndex;
        this.partRef = part;
        // Resolved first because ResolveLevelIndex and GetMaxUsableSkillLevel below both take
        // axieRef.
        this.axieRef = ResolveAxieRef(slotIndex);

        SkillSelectionToken selectionToken = SkillSelectionCodec.Decode(AxieSessionHelper.GetCurrentEditTeamSkillBySlotAndPartIndex(slotIndex, partIndex));
        int skillValue = selectionToken.skillIndex;
        // A stored 4 means the morph skill; with no morph part it falls back to 0. For example, a
        // token skill of 4 on a part without morphPartId gives skillValue 0, so selectedSkillIndex
        // becomes part.evoLevel and useMorphPart is false.
        if (skillValue == 4 && string.IsNullOrWhiteSpace(part.morphPartId))
        {
            skillValue = 0;
        }

        int levelValue = selectionToken.levelIndex;

        bool hasMorphPart = StringUtil.IsNotBlank(partRef.morphPartId);
        // With a morph part, a stored 0 also selects the morph node, because 0 is treated as
        // "default" and the morph skill wins over the base skills.
        useMorphPart = hasMorphPart && (skillValue == 0 || skillValue == 4);

        selectedSkillIndex = skillValue > 0 ? skillValue : part.evoLevel;
        selectedLevelIndex = SkillSelectionCodec.ResolveLevelIndex(levelValue, part, axieRef);
        // Browsing starts at the level that is already selected.
        viewLevelIndex = selectedLevelIndex;

        // RefreshSkillSelection runs first because it clamps viewLevelIndex, and
        // RefreshLevelSelection highlights the button from that clamped value.
        RefreshSkillSelection();
        RefreshLevelSelection();

        DisplaySkillSelect();
    }

    public void RefreshSkillSelection()
    {
        viewLevelIndex = Mathf.Clamp(viewLevelIndex, 1, SkillSelectionCodec.GetMaxUsableSkillLevel(partRef, axieRef));
        // Content stays hidden while nodes are destroyed and rebuilt, and is shown again at the
        // end; the layout pass skips inactive content, so that order matters.
        skillSelectContentRoot.SetActive(false);
        // DestroyImmediate removes the old nodes at once, so the following layout pass does not
        // count them.
        RemoveAllNodes();
        skillSelectNodeControllerMap = new Dictionary<int, SkillSelectNodeController>();

        bool hasMorphPart = StringUtil.IsNotBlank(partRef.morphPartId);
        int itemLevel = partRef.level;

        //Skill 1
        string skill1PartId = SkillDescHelper.GetPartId(partRef.id, 1);
        // The two base variants come from the part id with variant 1 and 2; if either lookup
        // returns null, that node is simply not built.
        string skill2PartId = SkillDescHelper.GetPartId(partRef.id, 2);
        PartBase part1 = AxieDatabaseHelper.GetPartBase(skill1PartId);
        PartBase part2 = AxieDatabaseHelper.GetPartBase(skill2PartId);

        if (part1 != null)
        {
            AxieSkillBase axieSkillBase1 = AxieDatabaseHelper.GetAxieSkillBase(part1, viewLevelIndex);
            AxieClass axieClass1 = part1.partClass;
            // The base node is marked only when the viewed level equals the selected level, so
            // browsing another level shows no highlight.
            bool isSelected1 = !useMorphPart && selectedSkillIndex == 1 && viewLevelIndex == selectedLevelIndex;
            // Locked when the viewed level exceeds the part's own level. For example, a level 3
            // part viewed at level 5 is locked.
            bool isLocked1 = viewLevelIndex > itemLevel;            
            GameObject skillSelectRoot1 = GameObject.Instantiate(skillSelectPrefab, skillSelectContentRoot.transform.position, skillSelectContentRoot.transform.rotation, skillSelectContentRoot.transform);
            SkillSelectNodeController skillSelectNodeController1 = skillSelectRoot1.GetComponent<SkillSelectNodeController>();
            // The map key is passed to the node, so its clicks come back to SelectSkill with that
            // index.
            skillSelectNodeController1.SetSkillBase(this, axieSkillBase1, axieClass1, part1.partName, partIndex, 1, 1, viewLevelIndex, isSelected1, isLocked1);
            skillSelectNodeControllerMap.Add(1, skillSelectNodeController1);
            skillSelectRoot1.SetActive(true);
        }

        if (part2 != null)
        {
            AxieSkillBase axieSkillBase2 = AxieDatabaseHelper.GetAxieSkillBase(part2, viewLevelIndex);
            AxieClass axieClass2 = part2.partClass;
            bool isSelected2 = !useMorphPart && selectedSkillIndex == 2 && viewLevelIndex == selectedLevelIndex;
            // Skill 2 is also locked while the part's evoLevel is 1 or lower.
            bool isLocked2 = partRef.evoLevel <= 1 || viewLevelIndex > itemLevel;           
            GameObject skillSelectRoot2 = GameObject.Instantiate(skillSelectPrefab, skillSelectContentRoot.transform.position, skillSelectContentRoot.transform.rotation, skillSelectContentRoot.transform);
            SkillSelectNodeController skillSelectNodeController2 = skillSelectRoot2.GetComponent<SkillSelectNodeController>();
            skillSelectNodeController2.SetSkillBase(this, axieSkillBase2, axieClass2, part2.partName, partIndex, 2, 2, viewLevelIndex, isSelected2, isLocked2);
            skillSelectNodeControllerMap.Add(2, skillSelectNodeController2);
            skillSelectRoot2.SetActive(true);
        }

        // The morph node is stored under key 4, matching the stored skill value, and gets the
        // morph part's evo level where the base nodes pass their index twice.
        if(hasMorphPart)
        {
            PartBase part3 = AxieDatabaseHelper.GetPartBase(partRef.morphPartId);
            int itemMorphEvoLevel = SkillDescHelper.GetEvoLevel(partRef.morphPartId);            
            AxieSkillBase axieSkillBase3 = AxieDatabaseHelper.GetAxieSkillBase(part3, viewLevelIndex);
            AxieClass axieClass3 = part3.partClass;
            bool isSelected3 = useMorphPart;
            // hasMorphPart is true inside this block, so the morph node is never locked.
            bool isLocked3 = !hasMorphPart;
            GameObject skillSelectRoot3 = GameObject.Instantiate(skillSelectPrefab, skillSelectContentRoot.transform.position, skillSelectContentRoot.transform.rotation, skillSelectContentRoot.transform);
            SkillSelectNodeController skillSelectNodeController3 = skillSelectRoot3.GetComponent<SkillSelectNodeController>();
            skillSelectNodeController3.SetSkillBase(this, axieSkillBase3, axieClass3, part3.partName, partIndex, 4, itemMorphEvoLevel, viewLevelIndex, isSelected3, isLocked3);
            skillSelectNodeControllerMap.Add(4, skillSelectNodeController3);
            skillSelectRoot3.SetActive(true);
        }

        skillSelectContentRoot.SetActive(true);
        // Nodes were just created, so the layout and the scroll position are recomputed at once.
        RefreshSkillSelectionLayout();
    }

    public void SelectLevel(int levelIndex)
    {
        // Level buttons call this, generated ones included; a level above the maximum usable one
        // is clamped down to that maximum.
        viewLevelIndex = Mathf.Clamp(levelIndex, 1, SkillSelectionCodec.GetMaxUsableSkillLevel(partRef, axieRef));
        RefreshSkillSelection();
        RefreshLevelSelection();
        // Added to the immediate layout run inside RefreshSkillSelection, a second pass after the
        // frame catches sizes that settle late.
        ScheduleDeferredLayoutRefresh();
    }

    public void ForceScrollRectMin()
    {
        // Besides rebuilding the layout, this sets verticalNormalizedPosition to 1, which is the
        // top of the scroll view.
        RefreshSkillSelectionLayout();
    }

    public void RemoveAllNodes()
    {
        if(skillSelectNodeControllerMap != null)
        {
            // Only the GameObjects are destroyed while iterating; the dictionary is not changed
            // here, and the caller replaces it afterwards.
            foreach (int skillIndex in skillSelectNodeControllerMap.Keys)
            {
                GameObject.DestroyImmediate(skillSelectNodeControllerMap[skillIndex].gameObject);
            }
        }
    }

    public void SelectSkill(int skillIndex, int levelIndex, int partIndex)
    {
        int maxUsableLevel = SkillSelectionCodec.GetMaxUsableSkillLevel(partRef, axieRef);
        // A click on a level above the maximum usable one is ignored without any sound or change.
        if (levelIndex > maxUsableLevel)
        {
            return;
        }

        MasterAudio.PlaySoundAndForget("ButtonClick");
        // The partIndex argument decides where the choice is stored, while RefreshSelectionStatus
        // reads it back through the partIndex field.
        AxieSessionHelper.SetCurrentEditTeamSkill(slotIndex, partIndex, skillIndex, levelIndex);
        // The UI re-reads the stored value instead of trusting the arguments, so the highlights
        // match what was saved.
        RefreshSelectionStatus();
        axieEquipmentController.RefreshAxieUI();
        editTeamController.ReloadTeamSkills();
    }

    public void RefreshSelectionStatus()
    {
        DeselectAll();

        SkillSelectionToken selectionToken = SkillSelectionCodec.Decode(AxieSessionHelper.GetCurrentEditTeamSkillBySlotAndPartIndex(slotIndex, partIndex));
        int skillValue = selectionToken.skillIndex;
        int levelValue = selectionToken.levelIndex;

        // Same decoding rules as InitiateSkillSelection, minus the blank-morph fallback for a
        // stored 4.
        useMorphPart = StringUtil.IsNotBlank(partRef.morphPartId) && (skillValue == 0 || skillValue == 4);
        selectedSkillIndex = skillValue > 0 ? skillValue : partRef.evoLevel;
        selectedLevelIndex = SkillSelectionCodec.ResolveLevelIndex(levelValue, partRef, axieRef);

        // The guard is needed because selectedSkillIndex can be an evoLevel with no node, or a
        // base node may be missing. Unlike the rebuild, this highlights the node whatever level is
        // being viewed.
        if (skillSelectNodeControllerMap.ContainsKey(selectedSkillIndex))
        {
            skillSelectNodeControllerMap[selectedSkillIndex].ResetSelected(true);
        }
    }

    public void RefreshLevelSelection()
    {
        // Runs first so both arrays already hold the generated buttons before they are looped
        // over.
        EnsureLevelSelectors();

        // With viewLevelIndex 3, button index 2 is the current one.
        int selectedLevelButtonIndex = viewLevelIndex - 1;
        int maxPartLevel = AxieDatabaseHelper.GetMaxPartLevel();
        int maxUsableLevel = SkillSelectionCodec.GetMaxUsableSkillLevel(partRef, axieRef);

        for (int i = 0; i < levelSelectCanvasGroups.Length; i++)
        {
            int buttonLevel = i + 1;
            // Buttons above the database's maximum part level are hidden entirely.
            bool isEnabled = buttonLevel <= maxPartLevel;
            CanvasGroup canvasGroup = levelSelectCanvasGroups[i];

            if(canvasGroup == null)
            {
                continue;
            }

            canvasGroup.gameObject.SetActive(isEnabled);

            // For example, with a maximum part level of 10, a usable maximum of 6 and viewing
            // level 3: buttons 1, 2, 4, 5 and 6 are interactive at alpha 1, while 3 and 7 through
            // 10 are dimmed to 0.8.
            if (isEnabled && buttonLevel <= maxUsableLevel && selectedLevelButtonIndex != i)
            {
                canvasGroup.interactable = true;
                canvasGroup.alpha = 1.0f;
            }
            else
            {
                canvasGroup.interactable = false;
                canvasGroup.alpha = 0.8f;
            }
        }

        for (int i = 0; i < levelSelectedRoots.Length; i++)
        {
            if (levelSelectedRoots[i] == null)
            {
                continue;
            }

            int buttonLevel = i + 1;
            bool isEnabled = buttonLevel <= maxPartLevel;
            // The button root is shown or hidden here too, because the first loop skips entries
            // whose canvas group is null.
            GameObject buttonRoot = GetLevelSelectorRoot(levelSelectedRoots[i]);

            if (buttonRoot != null)
            {
                buttonRoot.SetActive(isEnabled);
            }

            if (isEnabled && selectedLevelButtonIndex == i)
            {
                levelSelectedRoots[i].SetActive(true);
            }
            else
            {
                levelSelectedRoots[i].SetActive(false);
            }
        }
    }

    private Axie ResolveAxieRef(int slotIndex)
    {
        // Prefers the team axie in the given slot, then the axie held by the equipment controller,
        // and otherwise returns null.
        List<Axie> currentEditTeamAxies = AxieSessionHelper.GetCurrentEditTeamAxies();
        if (currentEditTeamAxies != null
            && slotIndex >= 0
            && slotIndex < currentEditTeamAxies.Count
            && currentEditTeamAxies[slotIndex] != null)
        {
            return currentEditTeamAxies[slotIndex];
        }

        if (axieEquipmentController != null && axieEquipmentController.axieState != null)
        {
            return axieEquipmentController.axieState.axie;
        }

        return null;
    }

    private void EnsureLevelSelectors()
    {
        const int targetSelectorCount = 10;

        // Without any highlight roots there is nothing to locate or copy buttons from.
        if (levelSelectedRoots == null || levelSelectedRoots.Length == 0)
        {
            return;
        }

        List<GameObject> selectedRoots = new List<GameObject>(levelSelectedRoots);
        List<CanvasGroup> canvasGroups = levelSelectCanvasGroups != null ? new List<CanvasGroup>(levelSelectCanvasGroups) : new List<CanvasGroup>();

        // Fills in missing canvas groups from each highlight root's parent and adds the component
        // when it is absent; a root with no parent yields a null entry.
        while (canvasGroups.Count < selectedRoots.Count)
        {
            GameObject canvasRoot = GetLevelSelectorRoot(selectedRoots[canvasGroups.Count]);
            canvasGroups.Add(GetOrAddCanvasGroup(canvasRoot));
        }

        // After the first expansion both arrays hold ten entries, so later calls return here.
        if (selectedRoots.Count >= targetSelectorCount && canvasGroups.Count >= targetSelectorCount)
        {
            return;
        }

        // The template is the button of the seventh root, or of the last one when there are fewer.
        // For example, 8 roots give index 6, level 7; 5 roots give index 4.
        GameObject templateRoot = GetLevelSelectorRoot(selectedRoots[Mathf.Min(selectedRoots.Count, 7) - 1]);
        if (templateRoot == null)
        {
            return;
        }

        while (selectedRoots.Count < targetSelectorCount)
        {
            int nextLevel = selectedRoots.Count + 1;
            GameObject createdButtonRoot = CreateGeneratedLevelSelector(templateRoot, nextLevel);
            // Stops early if the template has no parent; the arrays then keep fewer than ten
            // entries.
            if (createdButtonRoot == null)
            {
                break;
            }

            // May be null if the template has no direct child named Selected;
            // RefreshLevelSelection skips null roots.
            GameObject createdSelectedRoot = FindDirectChild(createdButtonRoot.transform, "Selected");
            CanvasGroup createdCanvasGroup = GetOrAddCanvasGroup(createdButtonRoot);

            selectedRoots.Add(createdSelectedRoot);
            canvasGroups.Add(createdCanvasGroup);
            // Each clone becomes the next template, so the buttons chain outward by one step each.
            templateRoot = createdButtonRoot;
        }

        levelSelectedRoots = selectedRoots.ToArray();
        levelSelectCanvasGroups = canvasGroups.ToArray();
    }

    private GameObject CreateGeneratedLevelSelector(GameObject templateRoot, int targetLevel)
    {
        if (templateRoot == null || templateRoot.transform.parent == null)
        {
            return null;
        }

        // The clone is placed under the template's own parent so it joins the same row.
        GameObject createdRoot = UnityEngine.Object.Instantiate(templateRoot, templateRoot.transform.parent);
        createdRoot.name = "ButtonLevel" + targetLevel;
        SetLevelButtonLabel(createdRoot, targetLevel);
        PositionGeneratedLevelSelector(templateRoot, createdRoot, targetLevel);

        Button button = createdRoot.GetComponent<Button>();
        if (button != null)
        {
            // A local copy is captured so each lambda keeps its own level.
            int capturedLevel = targetLevel;
            // Replacing the event drops the listeners copied from the template, which would
            // otherwise select the template's level.
            button.onClick = new Button.ButtonClickedEvent();
            button.onClick.AddListener(() => SelectLevel(capturedLevel));
        }

        // Created hidden; RefreshLevelSelection shows it only when its level is within the maximum
        // part level.
        createdRoot.SetActive(false);
        return createdRoot;
    }

    private void PositionGeneratedLevelSelector(GameObject templateRoot, GameObject buttonRoot, int targetLevel)
    {
        RectTransform templateRect = templateRoot != null ? templateRoot.GetComponent<RectTransform>() : null;
        RectTransform buttonRect = buttonRoot != null ? buttonRoot.GetComponent<RectTransform>() : null;
        if (templateRect == null || buttonRect == null)
        {
            return;
        }

        Vector2 step = GetLevelSelectorStep(templateRoot);
        buttonRect.anchoredPosition = templateRect.anchoredPosition + step;
        // The sibling order is kept in level order, with each clone right after its template.
        buttonRoot.transform.SetSiblingIndex(templateRoot.transform.GetSiblingIndex() + 1);
    }

    private Vector2 GetLevelSelectorStep(GameObject templateRoot)
    {
        if (templateRoot == null || templateRoot.transform.parent == null)
        {
            return new Vector2(60.0f, 0.0f);
        }

        Transform parent = templateRoot.transform.parent;
        // The spacing is taken from ButtonLevel6 to ButtonLevel7. For example, (300, 0) and (360,
        // 0) give (60, 0), which is also the fallback when either button is absent.
        RectTransform level6Rect = GetChildRect(parent, "ButtonLevel6");
        RectTransform level7Rect = GetChildRect(parent, "ButtonLevel7");

        if (level6Rect != null && level7Rect != null)
        {
            return level7Rect.anchoredPosition - level6Rect.anchoredPosition;
        }

        return new Vector2(60.0f, 0.0f);
    }

    private RectTransform GetChildRect(Transform parent, string childName)
    {
        GameObject child = FindDirectChild(parent, childName);
        return child != null ? child.GetComponent<RectTransform>() : null;
    }

    private GameObject FindDirectChild(Transform parent, string childName)
    {
        if (parent == null)
        {
            return null;
        }

        // Checks immediate children only and returns the first exact name match.
        for (int i = 0; i < parent.childCount; i++)
        {
            Transform child = parent.GetChild(i);
            if (child.name.Equals(childName))
            {
                return child.gameObject;
            }
        }

        return null;
    }

    private CanvasGroup GetOrAddCanvasGroup(GameObject buttonRoot)
    {
        if (buttonRoot == null)
        {
            return null;
        }

        CanvasGroup canvasGroup = buttonRoot.GetComponent<CanvasGroup>();
        if (canvasGroup == null)
        {
            canvasGroup = buttonRoot.AddComponent<CanvasGroup>();
        }

        return canvasGroup;
    }

    private void SetLevelButtonLabel(GameObject buttonRoot, int targetLevel)
    {
        // Inactive children are included, and every text found gets the level number.
        TextMeshProUGUI[] texts = buttonRoot != null ? buttonRoot.GetComponentsInChildren<TextMeshProUGUI>(true) : null;
        if (texts == null)
        {
            return;
        }

        for (int i = 0; i < texts.Length; i++)
        {
            texts[i].text = targetLevel.ToString();
        }
    }

    private GameObject GetLevelSelectorRoot(GameObject selectedRoot)
    {
        if (selectedRoot == null || selectedRoot.transform.parent == null)
        {
            return null;
        }

        return selectedRoot.transform.parent.gameObject;
    }

    public void DeselectAll()
    {
        // Clears the highlight on every node, so the map must already be built by
        // RefreshSkillSelection.
        if (skillSelectNodeControllerMap.Keys != null)
        {
            foreach (int skillIndex in skillSelectNodeControllerMap.Keys)
            {
                skillSelectNodeControllerMap[skillIndex].ResetSelected(false);
            }
        }
    }

    public void DisplaySkillSelect()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        // The panel is activated before the layout pass, because that pass returns early while the
        // panel is inactive.
        skillSelectRoot.SetActive(true);
        RefreshSkillSelectionLayout();
        ScheduleDeferredLayoutRefresh();
    }

    public void CloseSkillSelect()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        HideSkillSelect();
    }

    public void HideSkillSelect()
    {
        // Cancelled first so no layout pass stays pending for a hidden panel.
        CancelDeferredLayoutRefresh();
        skillSelectRoot.SetActive(false);
    }

    private void ScheduleDeferredLayoutRefresh()
    {
        // StartCoroutine needs an active, enabled behaviour, and a layout pass for a hidden panel
        // would return early anyway.
        if (!isActiveAndEnabled
            || skillSelectRoot == null
            || !skillSelectRoot.activeInHierarchy)
        {
            return;
        }

        // Restarting keeps at most one deferred pass pending.
        CancelDeferredLayoutRefresh();
        deferredLayoutRefreshCoroutine = StartCoroutine(DeferredLayoutRefresh());
    }

    private void CancelDeferredLayoutRefresh()
    {
        if (deferredLayoutRefreshCoroutine != null)
        {
            StopCoroutine(deferredLayoutRefreshCoroutine);
            deferredLayoutRefreshCoroutine = null;
        }
    }

    private IEnumerator DeferredLayoutRefresh()
    {
        // Waits one frame and then for its end, so the UI has laid itself out once before this
        // pass.
        yield return null;
        yield return new WaitForEndOfFrame();
        RefreshSkillSelectionLayout();
        deferredLayoutRefreshCoroutine = null;
    }

    private void RefreshSkillSelectionLayout()
    {
        if (skillSelectRoot == null
            || skillSelectContentRoot == null
            || scrollRect == null
            || !skillSelectRoot.activeInHierarchy
            || !skillSelectContentRoot.activeInHierarchy)
        {
            return;
        }

        // Pending canvas updates are flushed before the nodes' own layout groups are forced.
        Canvas.ForceUpdateCanvases();

        if (skillSelectNodeControllerMap != null)
        {
            foreach (SkillSelectNodeController node in skillSelectNodeControllerMap.Values)
            {
                if (node != null && node.gameObject.activeInHierarchy)
                {
                    node.ForceLayoutGroup();
                }
            }
        }

        // The content is rebuilt, then each ancestor, and the canvases are flushed again before
        // the scroll is set to the top.
        RefreshLayoutHierarchy(scrollRect.content);
        Canvas.ForceUpdateCanvases();
        scrollRect.verticalNormalizedPosition = 1.0f;
    }

    private void RefreshLayoutHierarchy(RectTransform rootTransform)
    {
        if (rootTransform == null || !rootTransform.gameObject.activeInHierarchy)
        {
            return;
        }

        ApplyLayoutNow(rootTransform);

        Transform parent = rootTransform.parent;
        // Walks upward to the root, so each parent resizes after its children.
        while (parent != null)
        {
            ApplyLayoutNow(parent);
            parent = parent.parent;
        }
    }

    private void ApplyLayoutNow(Transform targetTransform)
    {
        if (targetTransform == null || !targetTransform.gameObject.activeInHierarchy)
        {
            return;
        }

        LayoutGroup layoutGroup = targetTransform.GetComponent<LayoutGroup>();
        if (layoutGroup != null && layoutGroup.enabled)
        {
            // Horizontal runs before vertical, since heights can depend on widths. The size fitter
            // runs next, then a full immediate rebuild of this transform.
            layoutGroup.CalculateLayoutInputHorizontal();
            layoutGroup.SetLayoutHorizontal();
            layoutGroup.CalculateLayoutInputVertical();
            layoutGroup.SetLayoutVertical();
        }

        ContentSizeFitter contentSizeFitter = targetTransform.GetComponent<ContentSizeFitter>();
        if (contentSizeFitter != null && contentSizeFitter.enabled)
        {
            contentSizeFitter.SetLayoutHorizontal();
            contentSizeFitter.SetLayoutVertical();
        }

        RectTransform rectTransform = targetTransform as RectTransform;
        if (rectTransform != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
        }
    }
}
