/*
 * Shows the player's mana cores in a filtered, virtualized grid and lets one be equipped into, or
 * removed from, a slot of the team being edited. RefreshManaCoreSelection fetches the session list
 * sorted for the UI and filters it by effect, color and grade. It records the positions that pass
 * in displayedManaCoreIndexes, so the grid only knows a count and asks BindManaCoreCell to fill
 * each visible cell by its position. Each bound cell's buttons are set by ApplySelectionStatus
 * from the session's per-slot core ids for the team being edited. Equip and remove clicks on a
 * cell come back through SelectManaCore or DeselectSlot, which write the session, redraw the
 * visible cells and notify the equipment and edit-team controllers.
 */
using System;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ManaCoreSelectController : MonoBehaviour
{
    public GameObject manaCoreSelectRoot;
    public ScrollRect scrollRect;
    public GameObject manaCoreContentRoot;
    public GameObject manaCoreSelectPrefab;
    public TextMeshProUGUI effectFilterText;
    public TextMeshProUGUI colorFilterText;
    public TextMeshProUGUI gradeFilterText;
    public GameObject emptyStateRoot;
    public TextMeshProUGUI emptyStateText;

    /// <summary>
    /// Positions into the effect, color and grade option arrays from AxieDatabaseHelper;
    /// NormalizeFilterIndices keeps them in range before use, and 0 is the first option.
    /// </summary>
    public int filterEffectIndex;
    public int filterColorIndex;
    public int filterGradeIndex;
    public List<ManaCoreSelectNodeController> manaCoreSelectNodeControllers;
    /// <summary>
    /// Sorted session list of cores; node indexes and SelectManaCore indexes are positions in this
    /// list, not grid positions.
    /// </summary>
    public List<ManaCoreObj> manaCoreList;

    [SerializeField]
    private VirtualizedGridView manaCoreGridView;

    /// <summary>
    /// Maps each grid position to an index in manaCoreList, covering only cores that pass the
    /// current filters; e.g. if only list entries 2 and 5 pass, grid cell 1 shows manaCoreList[5].
    /// </summary>
    [NonSerialized]
    private readonly List<int> displayedManaCoreIndexes = new();

    public EditTeamController editTeamController;
    public AxieEquipmentController axieEquipmentController;
    public int slotIndex;

    /// <summary>
    /// Resets all three filters to their first option before building the grid, so opening for
    /// another slot does not keep earlier filters.
    /// </summary>
    public void InitializeManaCoreSelection(int slotIndex)
    {
        filterEffectIndex = 0;
        filterColorIndex = 0;
        filterGradeIndex = 0;
        RefreshFilterText();
        RefreshManaCoreSelection(slotIndex);
    }

    /// <summary>
    /// Rebuilds the filtered grid for slotIndex; the old cells are cleared and the list is fetched
    /// anew, so session changes since the last call are picked up.
    /// </summary>
    public void RefreshManaCoreSelection(int slotIndex)
    {
        this.slotIndex = slotIndex;
        // Normalized before the indices are turned into filter values below.
        NormalizeFilterIndices();

        RemoveAllNodes();
        // A null result from the helper is treated as an empty list.
        manaCoreList = ManaCoreFavouriteHelper.SortForUi(AxieSessionHelper.GetManaCoreList());
        if (manaCoreList == null)
        {
            manaCoreList = new List<ManaCoreObj>();
        }

        manaCoreSelectNodeControllers = new List<ManaCoreSelectNodeController>();

        var effectValue = AxieDatabaseHelper.GetManaEffectFilterValue(filterEffectIndex);
        var colorValue = AxieDatabaseHelper.GetManaColorFilterValue(filterColorIndex);
        var gradeValue = AxieDatabaseHelper.GetManaGradeFilterValue(filterGradeIndex);

        displayedManaCoreIndexes.Clear();
        for (var i = 0; i < manaCoreList.Count; i++)
        {
            var manaCore = manaCoreList[i];
            // Null entries are skipped but still occupy their position in manaCoreList, which is
            // why list indexes are stored rather than a filtered copy.
            if (manaCore == null)
            {
                continue;
            }

            if (!ShouldShowManaCore(manaCore, effectValue, colorValue, gradeValue))
            {
                continue;
            }

            displayedManaCoreIndexes.Add(i);
        }

        // Without a grid view the empty state is still shown and the panel opened, so the screen
        // shows the message instead of nothing.
        var gridView = GetManaCoreGridView();
        if (gridView == null)
        {
            SetEmptyState(true);
            DisplayManaCoreSelect();
            return;
        }

        gridView.SetItemCount(displayedManaCoreIndexes.Count, true);
        SetEmptyState(displayedManaCoreIndexes.Count <= 0);
        DisplayManaCoreSelect();
    }

    /// <summary>
    /// Re-applies button states to visible cells only, after the session's selection has changed;
    /// cells not visible get their state when they are next bound.
    /// </summary>
    public void RefreshSelectionStatus()
    {
        var sessionSelectedManaCoreIds = AxieSessionHelper.GetCurrentEditTeamManaCoreIds();
        // The id equipped in the slot being edited, or null when the session has no list or
        // slotIndex falls outside it.
        var currentSlotManaCoreId = sessionSelectedManaCoreIds != null && slotIndex >= 0 && slotIndex < sessionSelectedManaCoreIds.Count
            ? sessionSelectedManaCoreIds[slotIndex]
            : null;

        // Reads the field without resolving it, so nothing happens before a refresh has found the
        // grid view.
        if (manaCoreGridView == null)
        {
            return;
        }

        manaCoreGridView.ForEachVisibleCell((cell, visibleIndex) =>
        {
            var controller = cell.GetComponent<ManaCoreSelectNodeController>();
            ApplySelectionStatus(controller, visibleIndex, sessionSelectedManaCoreIds, currentSlotManaCoreId);
        });
    }

    /// <summary>
    /// Empties the grid and the index map; the node list restarts empty and refills as cells are
    /// bound again.
    /// </summary>
    public void RemoveAllNodes()
    {
        var gridView = GetManaCoreGridView();
        if (gridView != null)
        {
            gridView.ClearItems(false);
        }

        displayedManaCoreIndexes.Clear();
        manaCoreSelectNodeControllers = new List<ManaCoreSelectNodeController>();
    }

    /// <summary>
    /// Resolves the grid view, falling back to the component on manaCoreContentRoot, and
    /// initializes it with this controller's bind and clear callbacks on every call; logs an error
    /// and returns null when neither exists.
    /// </summary>
    private VirtualizedGridView GetManaCoreGridView()
    {
        if (manaCoreGridView == null)
        {
            manaCoreGridView = manaCoreContentRoot != null ? manaCoreContentRoot.GetComponent<VirtualizedGridView>() : null;
        }

        if (manaCoreGridView == null)
        {
            Debug.LogError("ManaCoreSelect requires a serialized VirtualizedGridView on the mana rune content root.", this);
            return null;
        }

        manaCoreGridView.Initialize(scrollRect, manaCoreContentRoot, manaCoreSelectPrefab,
            BindManaCoreCell, null, ClearManaCoreCell, -1);
        return manaCoreGridView;
    }

    /// <summary>
    /// Fills a cell for grid position visibleIndex: the position is mapped through
    /// displayedManaCoreIndexes into manaCoreList, and any out-of-range step gives index -1 and a
    /// null core, which SetManaCore shows as an empty node.
    /// </summary>
    private void BindManaCoreCell(GameObject cell, int visibleIndex)
    {
        var controller = cell.GetComponent<ManaCoreSelectNodeController>();
        if (controller == null)
        {
            return;
        }

        var manaCoreIndex = visibleIndex >= 0 && visibleIndex < displayedManaCoreIndexes.Count
            ? displayedManaCoreIndexes[visibleIndex]
            : -1;
        var manaCore = manaCoreIndex >= 0 && manaCoreIndex < manaCoreList.Count
            ? manaCoreList[manaCoreIndex]
            : null;

        controller.SetManaCore(this, manaCore, manaCoreIndex);

        var sessionSelectedManaCoreIds = AxieSessionHelper.GetCurrentEditTeamManaCoreIds();
        var currentSlotManaCoreId = sessionSelectedManaCoreIds != null && slotIndex >= 0 && slotIndex < sessionSelectedManaCoreIds.Count
            ? sessionSelectedManaCoreIds[slotIndex]
            : null;
        ApplySelectionStatus(controller, visibleIndex, sessionSelectedManaCoreIds, currentSlotManaCoreId);

        // A cell can be bound many times, so its controller is added only once.
        if (!manaCoreSelectNodeControllers.Contains(controller))
        {
            manaCoreSelectNodeControllers.Add(controller);
        }
    }

    /// <summary>
    /// Empties a cell the grid releases so it keeps neither the old core nor its index.
    /// </summary>
    private void ClearManaCoreCell(GameObject cell)
    {
        var controller = cell.GetComponent<ManaCoreSelectNodeController>();
        controller?.SetManaCore(this, null, -1);
    }

    /// <summary>
    /// Sets a cell's buttons by priority: the core equipped in the current slot gets selected and
    /// remove; otherwise a core on sale gets only on-sale; otherwise a core held by another slot of
    /// the team gets in-use; any other core gets equip. Invalid positions, null cores and cores
    /// without an account item get every button off.
    /// </summary>
    private void ApplySelectionStatus(ManaCoreSelectNodeController controller, int visibleIndex,
        List<string> sessionSelectedManaCoreIds, string currentSlotManaCoreId)
    {
        var manaCoreIndex = visibleIndex >= 0 && visibleIndex < displayedManaCoreIndexes.Count
            ? displayedManaCoreIndexes[visibleIndex]
            : -1;

        if (controller == null ||
            manaCoreIndex < 0 ||
            manaCoreIndex >= manaCoreList.Count)
        {
            if (controller != null)
            {
                controller.SetSelected(false);
                controller.SetRemove(false);
                controller.SetInUse(false);
                controller.SetEquip(false);
                controller.SetOnSale(false);
            }

            return;
        }

        var manaCore = manaCoreList[manaCoreIndex];
        if (manaCore == null || manaCore.accountItemObj == null)
        {
            controller.SetSelected(false);
            controller.SetRemove(false);
            controller.SetInUse(false);
            controller.SetEquip(false);
            controller.SetOnSale(false);
            return;
        }

        var instanceId = manaCore.accountItemObj.id;
        // Checked before the sale check, so the core in this slot shows remove even if it is on
        // sale.
        if (string.Equals(instanceId, currentSlotManaCoreId))
        {
            controller.SetSelected(true);
            controller.SetRemove(true);
            controller.SetEquip(false);
            controller.SetInUse(false);
            controller.SetOnSale(false);
            return;
        }

        if (manaCore.accountItemObj.IsOnSale())
        {
            controller.SetOnSale(true);
            controller.SetSelected(false);
            controller.SetRemove(false);
            controller.SetInUse(false);
            controller.SetEquip(false);
            return;
        }

        // Contains would also match the current slot, but that case returned above, so a match
        // here means another slot of the team holds this core.
        var isUsedInCurrentTeam = sessionSelectedManaCoreIds != null &&
                                  sessionSelectedManaCoreIds.Contains(instanceId);
        controller.SetSelected(false);
        controller.SetRemove(false);
        controller.SetInUse(isUsedInCurrentTeam);
        controller.SetEquip(!isUsedInCurrentTeam);
        controller.SetOnSale(false);
    }

    /// <summary>
    /// A core passes only if it meets every active filter: an empty color skips the color check,
    /// which otherwise compares case-insensitively and rejects cores without a base; a negative
    /// grade skips the grade check; effect None accepts any core, while any other effect needs at
    /// least one effect base of that type.
    /// </summary>
    private bool ShouldShowManaCore(ManaCoreObj manaCore, ManaCoreEffectType effectValue, string colorValue, int gradeValue)
    {
        if (!string.IsNullOrEmpty(colorValue))
        {
            if (manaCore.manaCoreBase == null ||
                !string.Equals(manaCore.manaCoreBase.manaColor, colorValue, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
        }

        if (gradeValue >= 0 && !IsGradeInFilter(manaCore.grade, gradeValue))
        {
            return false;
        }

        if (effectValue.Equals(ManaCoreEffectType.None))
        {
            return true;
        }

        foreach (var effectBase in manaCore.GetManaCoreEffectBases())
        {
            if (effectBase == null)
            {
                continue;
            }

            if (effectValue.Equals(effectBase.GetEffectType()))
            {
                return true;
            }
        }

        return false;
    }

    private bool IsGradeInFilter(int grade, int gradeValue)
    {
        return gradeValue < 0 || grade == gradeValue;
    }

    /// <summary>
    /// Normalizes first so the three lookups index within their option arrays.
    /// </summary>
    public void RefreshFilterText()
    {
        NormalizeFilterIndices();

        if (effectFilterText != null)
        {
            effectFilterText.text = AxieDatabaseHelper.GetManaEffectFilters()[filterEffectIndex];
        }

        if (colorFilterText != null)
        {
            colorFilterText.text = AxieDatabaseHelper.GetManaColorFilters()[filterColorIndex];
        }

        if (gradeFilterText != null)
        {
            gradeFilterText.text = AxieDatabaseHelper.GetManaGradeFilters()[filterGradeIndex];
        }
    }

    private void NormalizeFilterIndices()
    {
        filterEffectIndex = NormalizeFilterIndex(filterEffectIndex, AxieDatabaseHelper.GetManaEffectFilters().Length);
        filterColorIndex = NormalizeFilterIndex(filterColorIndex, AxieDatabaseHelper.GetManaColorFilters().Length);
        filterGradeIndex = NormalizeFilterIndex(filterGradeIndex, AxieDatabaseHelper.GetManaGradeFilters().Length);
    }

    /// <summary>
    /// Wraps any integer into 0..optionCount-1, negatives included: -1 with 4 options gives ((-1 %
    /// 4) + 4) % 4 = 3, and 5 gives 1; with no options the result is 0.
    /// </summary>
    private int NormalizeFilterIndex(int index, int optionCount)
    {
        if (optionCount <= 0)
        {
            return 0;
        }

        return ((index % optionCount) + optionCount) % optionCount;
    }

    /// <summary>
    /// Each Prev/Next handler steps its filter with wrap-around (stepping back from the first
    /// option selects the last), then updates the label and rebuilds the grid for the same slot.
    /// </summary>
    public void PrevEffectFilter()
    {
        filterEffectIndex--;
        if (filterEffectIndex < 0)
        {
            filterEffectIndex = AxieDatabaseHelper.GetManaEffectFilters().Length - 1;
        }

        RefreshFilterText();
        RefreshManaCoreSelection(slotIndex);
    }

    public void NextEffectFilter()
    {
        filterEffectIndex++;
        if (filterEffectIndex >= AxieDatabaseHelper.GetManaEffectFilters().Length)
        {
            filterEffectIndex = 0;
        }

        RefreshFilterText();
        RefreshManaCoreSelection(slotIndex);
    }

    public void PrevColorFilter()
    {
        filterColorIndex--;
        if (filterColorIndex < 0)
        {
            filterColorIndex = AxieDatabaseHelper.GetManaColorFilters().Length - 1;
        }

        RefreshFilterText();
        RefreshManaCoreSelection(slotIndex);
    }

    public void NextColorFilter()
    {
        filterColorIndex++;
        if (filterColorIndex >= AxieDatabaseHelper.GetManaColorFilters().Length)
        {
            filterColorIndex = 0;
        }

        RefreshFilterText();
        RefreshManaCoreSelection(slotIndex);
    }

    public void PrevGradeFilter()
    {
        filterGradeIndex--;
        if (filterGradeIndex < 0)
        {
            filterGradeIndex = AxieDatabaseHelper.GetManaGradeFilters().Length - 1;
        }

        RefreshFilterText();
        RefreshManaCoreSelection(slotIndex);
    }

    public void NextGradeFilter()
    {
        filterGradeIndex++;
        if (filterGradeIndex >= AxieDatabaseHelper.GetManaGradeFilters().Length)
        {
            filterGradeIndex = 0;
        }

        RefreshFilterText();
        RefreshManaCoreSelection(slotIndex);
    }

    /// <summary>
    /// manaCoreIndex is a position in manaCoreList, as passed by a node's Equip; out-of-range
    /// indexes, including the -1 of an empty node, and cores without an account item are ignored.
    /// </summary>
    public void SelectManaCore(int manaCoreIndex)
    {
        if (manaCoreList == null ||
            manaCoreIndex < 0 ||
            manaCoreIndex >= manaCoreList.Count ||
            manaCoreList[manaCoreIndex]?.accountItemObj == null)
        {
            return;
        }

        MasterAudio.PlaySoundAndForget("ButtonClick");
        // The session is written first so the redraw and both refreshes below read the new choice.
        AxieSessionHelper.SetCurrentEditTeamManaCore(slotIndex, manaCoreList[manaCoreIndex].accountItemObj.id);
        RefreshSelectionStatus();

        if (axieEquipmentController != null)
        {
            axieEquipmentController.RefreshManaCore();
        }

        if (editTeamController != null)
        {
            editTeamController.ReloadManaCoreEffects();
        }
    }

    /// <summary>
    /// Clears the slot being edited by storing the string "null" as its core id, then redraws and
    /// notifies the same way as SelectManaCore.
    /// </summary>
    public void DeselectSlot()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        AxieSessionHelper.SetCurrentEditTeamManaCore(slotIndex, "null");
        RefreshSelectionStatus();

        if (axieEquipmentController != null)
        {
            axieEquipmentController.RefreshManaCore();
        }

        if (editTeamController != null)
        {
            editTeamController.ReloadManaCoreEffects();
        }
    }

    /// <summary>
    /// Opens the panel and redraws visible cells; RefreshManaCoreSelection calls this too, so each
    /// filter change plays the click sound.
    /// </summary>
    public void DisplayManaCoreSelect()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        manaCoreSelectRoot.SetActive(true);
        if (manaCoreGridView != null)
        {
            manaCoreGridView.RefreshVisibleCells();
        }
    }

    public void CloseManaCoreSelect()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        HideManaCoreSelect();
    }

    /// <summary>
    /// Hides without a sound, unlike CloseManaCoreSelect.
    /// </summary>
    public void HideManaCoreSelect()
    {
        manaCoreSelectRoot.SetActive(false);
    }

    private void SetEmptyState(bool visible)
    {
        if (emptyStateRoot != null)
        {
            emptyStateRoot.SetActive(visible);
        }

        // The message is written only when shown; hiding leaves the text as it was.
        if (emptyStateText != null && visible)
        {
            emptyStateText.text = "No Mana Runes match these filters";
        }
    }
}
