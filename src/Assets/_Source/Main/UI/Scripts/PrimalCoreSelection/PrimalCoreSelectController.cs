/*
 * Shows a scrollable, filterable list of primal cores for one team slot and lets the player equip
 * or clear that slot. RefreshPrimalCoreSelection sorts the session's cores, filters them by the
 * current effect filter, and records which list entries pass in displayedPrimalCoreIndexes. It
 * then sizes the VirtualizedGridView to that count. The grid calls BindPrimalCoreCell and
 * ClearPrimalCoreCell as cells are reused. ApplySelectionStatus derives each cell's buttons from
 * the session's edit-team core ids. Node buttons call SelectPrimalCore or DeselectSlot, which
 * write to the session and then refresh the cells, the equipment view and the team effects, in
 * that order.
 */
using DarkTonic.MasterAudio;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PrimalCoreSelectController : MonoBehaviour
{
    public GameObject primalCoreSelectRoot;
    public ScrollRect scrollRect;
    public GameObject primalCoreContentRoot;
    public GameObject primalCoreSelectPrefab;
    public TextMeshProUGUI effectFilterText;
    /// <summary>
    /// Index into the AxieDatabaseHelper.GetPrimalEffectFilters() array, used both for the label
    /// text and, through GetPrimalEffectFilterValue, for the effect type that cores are matched
    /// against.
    /// </summary>
    public int filterEffectIndex;
    public List<PrimalCoreSelectNodeController> primalCoreSelectNodeControllers;

    public List<PrimalCoreObj> primalCoreList;
    /// <summary>
    /// Maps a grid position to an index into primalCoreList. For example, if the filter hides cores
    /// 0 and 2 out of 4, this holds [1, 3], so grid cell 1 shows primalCoreList[3].
    /// </summary>
    private readonly List<int> displayedPrimalCoreIndexes = new List<int>();
    private VirtualizedGridView primalCoreGridView;

    // Internal
    public EditTeamController editTeamController;
    public AxieEquipmentController axieEquipmentController;
    public int slotIndex;

    // Functions
    public void InitializePrimalCoreSelection(int slotIndex)
    {
        // Every opening starts again from the first filter entry, so the label must be refreshed
        // before the list is built from it.
        filterEffectIndex = 0;
        RefreshFilterText();
        RefreshPrimalCoreSelection(slotIndex);
    }

    public void RefreshPrimalCoreSelection(int slotIndex)
    {
        // Stored because later binds, selection changes and guidance lookups all read the slot
        // from this field.
        this.slotIndex = slotIndex;
        RemoveAllNodes();

        // Get primal core list and clear effect node list
        primalCoreList = PrimalCoreFavouriteHelper.SortForUi(AxieSessionHelper.GetPrimalCoreList());
        primalCoreSelectNodeControllers = new List<PrimalCoreSelectNodeController>();

        // Create cells
        PrimalEffectType effectValue = AxieDatabaseHelper.GetPrimalEffectFilterValue(filterEffectIndex);
        displayedPrimalCoreIndexes.Clear();
        for (int primalCoreIndex = 0; primalCoreIndex < primalCoreList.Count; primalCoreIndex++)
        {
            PrimalCoreObj primalCore = primalCoreList[primalCoreIndex];
            // Null entries are never added to the displayed indexes, which lets
            // ApplySelectionStatus dereference entries without a null check.
            if (primalCore == null || !ShouldShowPrimalCore(primalCore, effectValue))
            {
                continue;
            }

            displayedPrimalCoreIndexes.Add(primalCoreIndex);
        }

        // The grid gets only the filtered count, so it binds cells for matching cores alone.
        GetPrimalCoreGridView().SetItemCount(displayedPrimalCoreIndexes.Count, true);

        // This also plays the click sound and activates the root, so filter changes go through the
        // same path as opening.
        DisplayPrimalCoreSelect();
    }

    public void RefreshSelectionStatus()
    {
        List<string> sessionSelectedPrimalCoreIds = AxieSessionHelper.GetCurrentEditTeamPrimalCoreIds();
        // The session ids are read before the grid check. With no grid yet, no cells have been
        // bound and there is nothing to update.
        string currentSlotPrimalCoreId = sessionSelectedPrimalCoreIds[slotIndex];

        if (primalCoreGridView == null)
        {
            return;
        }

        primalCoreGridView.ForEachVisibleCell((GameObject cell, int visibleIndex) =>
        {
            PrimalCoreSelectNodeController controller = cell.GetComponent<PrimalCoreSelectNodeController>();
            ApplySelectionStatus(controller, visibleIndex, sessionSelectedPrimalCoreIds, currentSlotPrimalCoreId);
        });
    }

    public void ForceScrollRectMin()
    {
        GetPrimalCoreGridView().ScrollToStart();
    }

    public void RemoveAllNodes()
    {
        // The mapping list is cleared together with the grid items, so no bind callback can use
        // stale indexes against a list about to be replaced.
        GetPrimalCoreGridView().ClearItems(false);
        displayedPrimalCoreIndexes.Clear();
        primalCoreSelectNodeControllers = new List<PrimalCoreSelectNodeController>();
    }

    /// <summary>
    /// The grid is found on the content root, or added to it, on first use. Initialize is called
    /// again on every access, not only on creation, which re-supplies the bind and clear callbacks
    /// each time.
    /// </summary>
    private VirtualizedGridView GetPrimalCoreGridView()
    {
        if (primalCoreGridView == null)
        {
            primalCoreGridView = primalCoreContentRoot.GetComponent<VirtualizedGridView>();
            if (primalCoreGridView == null)
            {
                primalCoreGridView = primalCoreContentRoot.AddComponent<VirtualizedGridView>();
            }
        }

        primalCoreGridView.Initialize(
            scrollRect,
            primalCoreContentRoot,
            primalCoreSelectPrefab,
            BindPrimalCoreCell,
            null,
            ClearPrimalCoreCell,
            -1
        );
        return primalCoreGridView;
    }

    private void BindPrimalCoreCell(GameObject cell, int visibleIndex)
    {
        PrimalCoreSelectNodeController controller = cell.GetComponent<PrimalCoreSelectNodeController>();
        // A position outside the mapping yields -1. That makes primalCore null, so SetPrimalCore
        // leaves the node reset and empty.
        int primalCoreIndex = visibleIndex >= 0 && visibleIndex < displayedPrimalCoreIndexes.Count
            ? displayedPrimalCoreIndexes[visibleIndex]
            : -1;
        PrimalCoreObj primalCore = primalCoreIndex >= 0 && primalCoreIndex < primalCoreList.Count
            ? primalCoreList[primalCoreIndex]
            : null;

        controller.SetPrimalCore(this, primalCore, primalCoreIndex);

        List<string> sessionSelectedPrimalCoreIds = AxieSessionHelper.GetCurrentEditTeamPrimalCoreIds();
        string currentSlotPrimalCoreId = sessionSelectedPrimalCoreIds[slotIndex];
        ApplySelectionStatus(controller, visibleIndex, sessionSelectedPrimalCoreIds, currentSlotPrimalCoreId);

        // Pooled cells are rebound many times, so each controller is added to the list only once.
        if (!primalCoreSelectNodeControllers.Contains(controller))
        {
            primalCoreSelectNodeControllers.Add(controller);
        }
    }

    private void ClearPrimalCoreCell(GameObject cell)
    {
        PrimalCoreSelectNodeController controller = cell.GetComponent<PrimalCoreSelectNodeController>();
        // A recycled cell is reset with index -1 so it keeps no reference to its previous core.
        controller.SetPrimalCore(this, null, -1);
    }

    /// <summary>
    /// Sets exactly one button state per cell, by priority: the core in this slot shows selected
    /// plus remove, then on sale, then in use if any slot holds it, otherwise equip. For example,
    /// editing slot 0 holding "A" while slot 1 holds "B": A shows remove, B shows in use, and a
    /// free core shows equip.
    /// </summary>
    private void ApplySelectionStatus(
        PrimalCoreSelectNodeController controller,
        int visibleIndex,
        List<string> sessionSelectedPrimalCoreIds,
        string currentSlotPrimalCoreId
    )
    {
        int primalCoreIndex = visibleIndex >= 0 && visibleIndex < displayedPrimalCoreIndexes.Count
            ? displayedPrimalCoreIndexes[visibleIndex]
            : -1;
        // An unmapped position hides every state.
        if (primalCoreIndex < 0 || primalCoreIndex >= primalCoreList.Count)
        {
            controller.SetSelected(false);
            controller.SetRemove(false);
            controller.SetInUse(false);
            controller.SetEquip(false);
            controller.SetOnSale(false);
            return;
        }

        PrimalCoreObj primalCore = primalCoreList[primalCoreIndex];
        string primalCoreId = primalCore.accountItemObj.id;

        // Case: The current slot
        if (primalCoreId.Equals(currentSlotPrimalCoreId))
        {
            controller.SetSelected(true);
            controller.SetRemove(true);
            controller.SetEquip(false);
            controller.SetInUse(false);
            controller.SetOnSale(false);
        }
        // Case: On sale
        else if (primalCore.accountItemObj.IsOnSale())
        {
            controller.SetOnSale(true);
            controller.SetSelected(false);
            controller.SetRemove(false);
            controller.SetInUse(false);
            controller.SetEquip(false);
        }
        else
        {
            // The list covers all slots. The current slot's core was already handled by the first
            // branch.
            bool isInUse = sessionSelectedPrimalCoreIds.Contains(primalCoreId);
            controller.SetSelected(false);
            controller.SetRemove(false);
            controller.SetInUse(isInUse);
            controller.SetEquip(!isInUse);
            controller.SetOnSale(false);
        }
    }

    /// <summary>
    /// PrimalEffectType.None means no filtering. Otherwise a core passes when any one of its
    /// effects has the chosen type, and a core with no effect list is hidden.
    /// </summary>
    private bool ShouldShowPrimalCore(PrimalCoreObj primalCore, PrimalEffectType effectValue)
    {
        if (effectValue.Equals(PrimalEffectType.None))
        {
            return true;
        }

        if (primalCore.primalEffectBases == null)
        {
            return false;
        }
        else
        {
            foreach (PrimalEffectBaseObj primalEffectBase in primalCore.primalEffectBases)
            {
                if (effectValue.Equals(primalEffectBase.GetEffectType()))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Finds the first displayed core that ApplySelectionStatus would mark as equippable, scrolls
    /// to it, and returns its equip button. It returns null if no core qualifies, if no bound cell
    /// matches the core's id, or if that button is inactive.
    /// </summary>
    public RectTransform GetGuidanceFirstEquippablePrimalTarget()
    {
        if (displayedPrimalCoreIndexes.Count <= 0 || primalCoreList == null)
        {
            return null;
        }

        List<string> sessionSelectedPrimalCoreIds = AxieSessionHelper.GetCurrentEditTeamPrimalCoreIds();
        // The slot index is range-checked here. A missing id becomes null, so only the Contains
        // test can exclude cores.
        string currentSlotPrimalCoreId = slotIndex >= 0 && slotIndex < sessionSelectedPrimalCoreIds.Count
            ? sessionSelectedPrimalCoreIds[slotIndex]
            : null;

        int visibleTargetIndex = -1;
        PrimalCoreObj targetPrimalCore = null;

        for (int i = 0; i < displayedPrimalCoreIndexes.Count; i++)
        {
            int primalCoreIndex = displayedPrimalCoreIndexes[i];
            if (primalCoreIndex < 0 || primalCoreIndex >= primalCoreList.Count)
            {
                continue;
            }

            PrimalCoreObj primalCore = primalCoreList[primalCoreIndex];
            if (primalCore == null || primalCore.accountItemObj == null)
            {
                continue;
            }

            string primalCoreId = primalCore.accountItemObj.id;
            // These three conditions mirror the non-equip branches of ApplySelectionStatus.
            if (primalCore.accountItemObj.IsOnSale() ||
                string.Equals(primalCoreId, currentSlotPrimalCoreId) ||
                sessionSelectedPrimalCoreIds.Contains(primalCoreId))
            {
                continue;
            }

            visibleTargetIndex = i;
            targetPrimalCore = primalCore;
            break;
        }

        if (visibleTargetIndex < 0 || targetPrimalCore == null)
        {
            return null;
        }

        // Scrolling first is needed so the target's cell is bound before the visible cells are
        // searched.
        GetPrimalCoreGridView().ScrollToIndex(visibleTargetIndex);

        PrimalCoreSelectNodeController targetNode = null;
        GetPrimalCoreGridView().ForEachVisibleCell((GameObject cell, int visibleIndex) =>
        {
            if (visibleIndex != visibleTargetIndex || targetNode != null)
            {
                return;
            }

            PrimalCoreSelectNodeController controller = cell.GetComponent<PrimalCoreSelectNodeController>();
            // The id is compared as well as the position, so a cell still holding another core is
            // not returned.
            if (controller != null &&
                controller.primalCoreRef != null &&
                controller.primalCoreRef.accountItemObj != null &&
                controller.primalCoreRef.accountItemObj.id.Equals(targetPrimalCore.accountItemObj.id))
            {
                targetNode = controller;
            }
        });

        if (targetNode == null || targetNode.equipButton == null || !targetNode.equipButton.activeInHierarchy)
        {
            return null;
        }

        return targetNode.equipButton.GetComponent<RectTransform>();
    }

    public RectTransform GetGuidanceCloseTarget()
    {
        // The close button is found by the method its persistent onClick listener calls, not by a
        // direct reference.
        Button closeButton = FindButtonWithPersistentMethod(primalCoreSelectRoot, "ClosePrimalCoreSelect");
        return closeButton != null ? closeButton.GetComponent<RectTransform>() : null;
    }

    /// <summary>
    /// Searches every child Button but skips those inactive in the hierarchy. A listener whose
    /// target is this controller wins at once; otherwise the first button calling the same method
    /// name on another object is returned.
    /// </summary>
    private Button FindButtonWithPersistentMethod(GameObject root, string methodName)
    {
        if (root == null || string.IsNullOrEmpty(methodName))
        {
            return null;
        }

        Button[] buttons = root.GetComponentsInChildren<Button>(true);
        Button fallbackButton = null;

        for (int i = 0; i < buttons.Length; i++)
        {
            Button button = buttons[i];
            if (button == null || button.onClick == null || !button.gameObject.activeInHierarchy)
            {
                continue;
            }

            int persistentCount = button.onClick.GetPersistentEventCount();
            for (int j = 0; j < persistentCount; j++)
            {
                if (!string.Equals(button.onClick.GetPersistentMethodName(j), methodName))
                {
                    continue;
                }

                if (button.onClick.GetPersistentTarget(j) == this)
                {
                    return button;
                }

                if (fallbackButton == null)
                {
                    fallbackButton = button;
                }
            }
        }

        return fallbackButton;
    }

    public void RefreshFilterText()
    {
        // The label comes from the same array that filterEffectIndex indexes, so the index must
        // stay within its length.
        effectFilterText.text = AxieDatabaseHelper.GetPrimalEffectFilters()[filterEffectIndex];
    }

    // Functions
    public void PrevEffectFilter()
    {
        // Wraps backwards: with five filters, index 0 becomes 4.
        filterEffectIndex--;
        if (filterEffectIndex < 0)
        {
            filterEffectIndex = AxieDatabaseHelper.GetPrimalEffectFilters().Length - 1;
        }
        RefreshFilterText();
        RefreshPrimalCoreSelection(slotIndex);
    }

    public void NextEffectFilter()
    {
        // Wraps forwards: with five filters, index 4 becomes 0.
        filterEffectIndex++;
        if (filterEffectIndex >= AxieDatabaseHelper.GetPrimalEffectFilters().Length)
        {
            filterEffectIndex = 0;
        }
        RefreshFilterText();
        RefreshPrimalCoreSelection(slotIndex);
    }

    public void SelectPrimalCore(int primalCoreIndex)
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        // The argument is an index into primalCoreList (the node's stored index), not a grid
        // position.
        AxieSessionHelper.SetCurrentEditTeamPrimalCore(slotIndex, primalCoreList[primalCoreIndex].accountItemObj.id);
        // The session is written first because the cell refresh and both controllers read the new
        // selection from it.
        RefreshSelectionStatus();
        axieEquipmentController.RefreshPrimalCore();
        editTeamController.ReloadPrimalCoreEffects();
    }

    public void DeselectSlot()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        // The slot is cleared by storing the string "null" as its id, which matches no core id in
        // ApplySelectionStatus.
        AxieSessionHelper.SetCurrentEditTeamPrimalCore(slotIndex, "null");
        RefreshSelectionStatus();
        axieEquipmentController.RefreshPrimalCore();
        editTeamController.ReloadPrimalCoreEffects();
    }

    public void DisplayPrimalCoreSelect()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        primalCoreSelectRoot.SetActive(true);
        // Visible cells are rebound only after the grid exists.
        if (primalCoreGridView != null)
        {
            primalCoreGridView.RefreshVisibleCells();
        }
    }

    public void ClosePrimalCoreSelect()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        HidePrimalCoreSelect();
    }

    public void HidePrimalCoreSelect()
    {
        // Hides without a sound. ClosePrimalCoreSelect adds the click sound for button use.
        primalCoreSelectRoot.SetActive(false);
    }
}
