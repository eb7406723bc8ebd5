/*
 * Lets the player choose a meta crystal for one slot of the axie being edited.
 * RefreshMetaSelection loads and sorts the session's meta list, then keeps the entries that match
 * the axie's affinity and the current effect filter. It stores their list positions in
 * displayedMetaIndexes and gives that count to a VirtualizedGridView. The grid calls BindMetaCell
 * and ClearMetaCell as cells are filled or emptied. Binding maps a visible index through
 * displayedMetaIndexes to a metaList index, then sets the cell's equip, remove, in-use and on-sale
 * state from the session's per-slot meta ids. Selecting or clearing a slot writes to the session
 * and then refreshes the visible cells, the equipment view and the team's meta effects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MetaSelectController : MonoBehaviour
{
    public GameObject metaSelectRoot;

    public ScrollRect scrollRect;
    public GameObject metaContentRoot;
    public GameObject metaSelectPrefab;

    public TextMeshProUGUI effectFilterText;

    /// <summary>
    /// Indexes both the filter name array and GetMetaEffectFilterValue. PrevEffectFilter and
    /// NextEffectFilter wrap it around.
    /// </summary>
    public int filterEffectIndex;
    /// <summary>
    /// Collects each node the grid binds, without duplicates. It is recreated on every refresh, so
    /// it holds only nodes bound since the last refresh, not every cell.
    /// </summary>
    public List<MetaSelectNodeController> metaSelectNodeControllers;

    public List<MetaObj> metaList;

    /// <summary>
    /// Maps a visible position to a metaList index. If metaList has 5 entries and only entries 1
    /// and 4 pass the filter, this holds [1, 4], and visible cell 1 shows metaList[4].
    /// </summary>
    private readonly List<int> displayedMetaIndexes = new List<int>();

    private VirtualizedGridView metaGridView;

    //Show Advice Part
    public EditTeamController editTeamController;
    public AxieEquipmentController axieEquipmentController;
    public int slotIndex;
    public Axie axieRef;

    public void InitializeMetaSelection(int slotIndex, Axie axieRef)
    {
        // Opening the selection sets the filter back to the first entry before the list is built.
        this.filterEffectIndex = 0;
        this.RefreshFilterText();
        this.RefreshMetaSelection(slotIndex, axieRef);
    }

    public void RefreshMetaSelection(int slotIndex, Axie axieRef)
    {
        this.axieRef = axieRef;
        this.slotIndex = slotIndex;

        this.RemoveAllNodes();

        // metaList is replaced on every refresh, so source indexes held by displayedMetaIndexes
        // and by the nodes are valid only against the current list.
        this.metaList = MetaCrystalFavouriteHelper.SortForUi(AxieSessionHelper.GetMetaList());
        this.metaSelectNodeControllers = new List<MetaSelectNodeController>();

        MetaTraitType effectValue = AxieDatabaseHelper.GetMetaEffectFilterValue(filterEffectIndex);
        displayedMetaIndexes.Clear();

        for (int metaIndex = 0; metaIndex < metaList.Count; metaIndex++)
        {
            MetaObj meta = metaList[metaIndex];
            if (meta != null && ShouldShowMeta(meta, effectValue))
            {
                displayedMetaIndexes.Add(metaIndex);
            }
        }

        // The grid is sized to the filtered count, not to the full meta list.
        GetMetaGridView().SetItemCount(displayedMetaIndexes.Count, true);

        // The root is shown and the visible cells are rebound. The click sound also plays on every
        // refresh, including filter changes.
        DisplayMetaSelect();
    }

    public void RefreshSelectionStatus()
    {
        List<String> sessionSelectedMetaIds = AxieSessionHelper.GetCurrentEditTeamMetaIds();
        // The id list is indexed by slot, so this entry is the meta currently equipped in the slot
        // being edited.
        string currentSlotMetaId = sessionSelectedMetaIds[this.slotIndex];

        if (metaGridView == null)
        {
            return;
        }

        metaGridView.ForEachVisibleCell((cell, visibleIndex) =>
        {
            MetaSelectNodeController controller = cell.GetComponent<MetaSelectNodeController>();
            ApplySelectionStatus(controller, visibleIndex, sessionSelectedMetaIds, currentSlotMetaId);
        });
    }

    public void ForceScrollRectMin()
    {
        GetMetaGridView().ScrollToStart();
    }

    public void RemoveAllNodes()
    {
        GetMetaGridView().ClearItems(false);
        displayedMetaIndexes.Clear();
        this.metaSelectNodeControllers = new List<MetaSelectNodeController>();
    }

    /// <summary>
    /// Reuses the grid component on the content root, or adds one. Initialize is called with the
    /// scroll rect, prefab and bind/clear callbacks on every access, not only the first.
    /// </summary>
    private VirtualizedGridView GetMetaGridView()
    {
        if (metaGridView == null)
        {
            metaGridView = metaContentRoot.GetComponent<VirtualizedGridView>();
            if (metaGridView == null)
            {
                metaGridView = metaContentRoot.AddComponent<VirtualizedGridView>();
            }
        }

        metaGridView.Initialize(
            scrollRect,
            metaContentRoot,
            metaSelectPrefab,
            BindMetaCell,
            null,
            ClearMetaCell,
            -1);
        return metaGridView;
    }

    private void BindMetaCell(GameObject cell, int visibleIndex)
    {
        MetaSelectNodeController node = cell.GetComponent<MetaSelectNodeController>();
        // Both lookups are range-checked. An out-of-range visible index gives sourceIndex -1 and a
        // null meta, which the node receives as they are.
        int sourceIndex = visibleIndex >= 0 && visibleIndex < displayedMetaIndexes.Count
            ? displayedMetaIndexes[visibleIndex]
            : -1;
        MetaObj meta = sourceIndex >= 0 && sourceIndex < metaList.Count
            ? metaList[sourceIndex]
            : null;
        node.SetMeta(this, meta, sourceIndex);

        List<String> sessionSelectedMetaIds = AxieSessionHelper.GetCurrentEditTeamMetaIds();
        string currentSlotMetaId = sessionSelectedMetaIds[this.slotIndex];
        ApplySelectionStatus(node, visibleIndex, sessionSelectedMetaIds, currentSlotMetaId);

        // Grid cells are reused, so the Contains check stops the same node from being added twice.
        if (!metaSelectNodeControllers.Contains(node))
        {
            metaSelectNodeControllers.Add(node);
        }
    }

    private void ClearMetaCell(GameObject cell)
    {
        // An emptied cell gets a null meta and index -1, so a stale index cannot match a guidance
        // search.
        cell.GetComponent<MetaSelectNodeController>().SetMeta(this, null, -1);
    }

    /// <summary>
    /// Puts the node into one of five states. An out-of-range index turns all flags off. The meta
    /// in this slot is selected and shows remove. An on-sale meta shows only the on-sale flag. A
    /// meta held by another slot is in use. Any other meta shows equip. The current-slot check runs
    /// first, so a meta in this slot shows remove even if it is on sale.
    /// </summary>
    private void ApplySelectionStatus(MetaSelectNodeController controller, int visibleIndex, List<String> sessionSelectedMetaIds, string currentSlotMetaId)
    {
        int sourceIndex = visibleIndex >= 0 && visibleIndex < displayedMetaIndexes.Count
            ? displayedMetaIndexes[visibleIndex]
            : -1;
        if (sourceIndex < 0 || sourceIndex >= metaList.Count)
        {
            controller.SetSelected(false);
            controller.SetRemove(false);
            controller.SetInUse(false);
            controller.SetEquip(false);
            controller.SetOnSale(false);
            return;
        }

        MetaObj meta = metaList[sourceIndex];
        string metaId = meta.accountItemObj.id;

        if (metaId.Equals(currentSlotMetaId))
        {
            controller.SetSelected(true);
            controller.SetRemove(true);
            controller.SetEquip(false);
            controller.SetInUse(false);
            controller.SetOnSale(false);
        }
        else
        {
            if (meta.accountItemObj.IsOnSale())
            {
                controller.SetSelected(false);
                controller.SetRemove(false);
                controller.SetInUse(false);
                controller.SetEquip(false);
                controller.SetOnSale(true);
                return;
            }

            // The current slot's id was handled above, so a match here is an id held by a
            // different slot of the edited team.
            bool inUse = sessionSelectedMetaIds.Contains(metaId) ? true : false;
            controller.SetSelected(false);
            controller.SetRemove(false);
            controller.SetInUse(inUse);
            controller.SetEquip(!inUse);
            controller.SetOnSale(false);
        }
    }

    /// <summary>
    /// A meta is shown only if its base affinity, parsed from its name string into AxieGemType,
    /// equals the axie's base affinity. Filter None then shows every such meta. Any other filter
    /// needs at least one trait or special of that type.
    /// </summary>
    private bool ShouldShowMeta(MetaObj meta, MetaTraitType effectValue)
    {
            MetaBaseObj metaBase = meta.metaBaseObj;

            AxieGemType axieAffinity = axieRef.axieBase.baseAffinity;
            AxieGemType metaAffinity = (AxieGemType)Enum.Parse(typeof(AxieGemType), metaBase.affinity);

            if (!(axieAffinity.Equals(metaAffinity)))
            {
                return false;
            }
            if (effectValue.Equals(MetaTraitType.None))
            {
                return true;
            }
            if (meta.traits != null)
            {
                foreach (MetaTraitObj metaTrait in meta.traits)
                {
                    if (effectValue.Equals(metaTrait.GetMetaTraitType()))
                    {
                        return true;
                    }
                }
            }
            if (meta.specials != null)
            {
                foreach (MetaTraitObj metaTrait in meta.specials)
                {
                    if (effectValue.Equals(metaTrait.GetMetaTraitType()))
                    {
                        return true;
                    }
                }
            }
            return false;
    }

    /// <summary>
    /// Scans in display order for the first meta that passes MetaHelper's compatibility check, is
    /// not on sale and is not in any slot. It scrolls to that meta, finds the visible cell bound to
    /// its source index, and returns the equip button's rect. It returns null if no meta qualifies,
    /// no such cell is found, or the button is not active.
    /// </summary>
    public RectTransform GetGuidanceFirstEquippableMetaTarget()
    {
        if (displayedMetaIndexes.Count <= 0 || metaList == null)
        {
            return null;
        }

        List<String> sessionSelectedMetaIds = AxieSessionHelper.GetCurrentEditTeamMetaIds();
        string currentSlotMetaId = slotIndex >= 0 && slotIndex < sessionSelectedMetaIds.Count
            ? sessionSelectedMetaIds[slotIndex]
            : null;

        int visibleTargetIndex = -1;
        int sourceTargetIndex = -1;

        for (int visibleIndex = 0; visibleIndex < displayedMetaIndexes.Count; visibleIndex++)
        {
            int sourceIndex = displayedMetaIndexes[visibleIndex];
            if (sourceIndex < 0 || sourceIndex >= metaList.Count)
            {
                continue;
            }

            MetaObj meta = metaList[sourceIndex];
            if (meta == null || meta.accountItemObj == null)
            {
                continue;
            }

            if (!MetaHelper.IsMetaCompatibleWithAxie(meta, axieRef))
            {
                continue;
            }

            string metaId = meta.accountItemObj.id;
            if (meta.accountItemObj.IsOnSale())
            {
                continue;
            }

            if (string.Equals(metaId, currentSlotMetaId) || sessionSelectedMetaIds.Contains(metaId))
            {
                continue;
            }

            visibleTargetIndex = visibleIndex;
            sourceTargetIndex = sourceIndex;
            break;
        }

        if (visibleTargetIndex < 0 || sourceTargetIndex < 0)
        {
            return null;
        }

        // Scrolling comes first so that the target row is among the visible cells the search below
        // walks through.
        GetMetaGridView().ScrollToIndex(visibleTargetIndex);

        MetaSelectNodeController targetNode = null;
        GetMetaGridView().ForEachVisibleCell((cell, visibleIndex) =>
        {
            if (visibleIndex != visibleTargetIndex || targetNode != null)
            {
                return;
            }

            MetaSelectNodeController node = cell.GetComponent<MetaSelectNodeController>();
            // The node's index is compared with the source index so that a reused cell showing a
            // different meta is not taken.
            if (node != null && node.index == sourceTargetIndex)
            {
                targetNode = node;
            }
        });

        if (targetNode == null
            || targetNode.equipButton == null
            || !targetNode.equipButton.activeInHierarchy)
        {
            return null;
        }

        return targetNode.equipButton.GetComponent<RectTransform>();
    }

    public RectTransform GetGuidanceCloseTarget()
    {
        // The close button is found by the name of the method its persistent onClick listener
        // calls, not by a direct reference.
        Button closeButton = FindButtonWithPersistentMethod(metaSelectRoot, "CloseMetaSelect");
        return closeButton != null ? closeButton.GetComponent<RectTransform>() : null;
    }

    /// <summary>
    /// Searches the child buttons that are active in the hierarchy. It prefers a button whose
    /// persistent listener calls methodName on this controller. Otherwise it takes the first button
    /// with a listener of that name on any target, or returns null if there is none.
    /// </summary>
    private Button FindButtonWithPersistentMethod(GameObject root, string methodName)
    {
        if (root == null || string.IsNullOrEmpty(methodName))
        {
            return null;
        }

        Button[] buttons = root.GetComponentsInChildren<Button>(true);
        Button fallbackButton = null;

        for (int buttonIndex = 0; buttonIndex < buttons.Length; buttonIndex++)
        {
            Button button = buttons[buttonIndex];
            if (button == null || button.onClick == null || !button.gameObject.activeInHierarchy)
            {
                continue;
            }

            int eventCount = button.onClick.GetPersistentEventCount();
            for (int eventIndex = 0; eventIndex < eventCount; eventIndex++)
            {
                if (!string.Equals(button.onClick.GetPersistentMethodName(eventIndex), methodName))
                {
                    continue;
                }

                if (button.onClick.GetPersistentTarget(eventIndex) == this)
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

    //Button Clicked
    public void RefreshFilterText()
    {
        effectFilterText.text = AxieDatabaseHelper.GetMetaEffectFilters()[filterEffectIndex];
    }

    /// <summary>
    /// Wraps from the first filter to the last, so with 4 filters index 0 becomes 3.
    /// NextEffectFilter wraps the last filter back to 0. Both then rebuild the list for the same
    /// slot and axie.
    /// </summary>
    public void PrevEffectFilter()
    {
        this.filterEffectIndex--;
        if (this.filterEffectIndex < 0)
        {
            this.filterEffectIndex = AxieDatabaseHelper.GetMetaEffectFilters().Length - 1;
        }
        RefreshFilterText();
        RefreshMetaSelection(slotIndex, axieRef);
    }

    public void NextEffectFilter()
    {
        this.filterEffectIndex++;
        if (this.filterEffectIndex >= AxieDatabaseHelper.GetMetaEffectFilters().Length)
        {
            this.filterEffectIndex = 0;
        }
        RefreshFilterText();
        RefreshMetaSelection(slotIndex, axieRef);
    }

    //Controller Calling
    public void SelectMeta(int metaIndex)
    {
        MasterAudio.PlaySoundAndForget(AudioName.ButtonClick.ToString());

        // metaIndex is a metaList index, not a visible-grid index.
        AxieSessionHelper.SetCurrentEditTeamMeta(this.slotIndex, metaList[metaIndex].accountItemObj.id);
        RefreshSelectionStatus();
        axieEquipmentController.RefreshMeta();
        editTeamController.ReloadMetaEffects();
    }

    public void DeselectSlot()
    {
        MasterAudio.PlaySoundAndForget(AudioName.ButtonClick.ToString());
        // Clearing the slot stores the literal string "null" as its id, not a null reference.
        AxieSessionHelper.SetCurrentEditTeamMeta(this.slotIndex, "null");
        RefreshSelectionStatus();
        axieEquipmentController.RefreshMeta();
        editTeamController.ReloadMetaEffects();
    }

    public void DisplayMetaSelect()
    {
        MasterAudio.PlaySoundAndForget(AudioName.ButtonClick.ToString());
        this.metaSelectRoot.SetActive(true);
        if (metaGridView != null)
        {
            metaGridView.RefreshVisibleCells();
        }
    }

    public void CloseMetaSelect()
    {
        MasterAudio.PlaySoundAndForget(AudioName.ButtonClick.ToString());
        HideMetaSelect();
    }

    /// <summary>
    /// Hides the panel without a sound. CloseMetaSelect adds the click sound and is the method
    /// GetGuidanceCloseTarget searches for by name.
    /// </summary>
    public void HideMetaSelect()
    {
        this.metaSelectRoot.SetActive(false);
    }
}
