/*
 * Runs a two-mode scroll forge panel: inventory mode (selectedType 0) lists the player's owned
 * scrolls, narrowed by class and type filters, and craft mode (1) lists craftable scroll item
 * bases. Each rebuild fills displayedScrollItems, pads it with empty entries and hands the count
 * to a VirtualizedGridView, which calls back into GetScrollCellPrefab, BindScrollCell and
 * ClearScrollCell to draw cells. Selecting a cell clears the previous selection refs, fills the
 * details panel (scroll info, part skill at the chosen level, weighted part rates when crafting)
 * and shows either the salvage or the craft button. Crafting and salvaging each pass through a
 * confirmation, an inline request on the lobby controller under one shared key, an API call and a
 * response handler that updates cached session data and asks the lobby to refresh several UI
 * scopes. InitializeForge picks the mode and resets filters unless noRefreshFilter was set, which
 * the salvage handler does.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Networking;
using Newtonsoft.Json.Linq;
using UnityEngine.EventSystems;
using ZXing.QrCode;
using ZXing;
using UnityEngine.SceneManagement;
using System.Security.Cryptography;

public class ScrollForgeController : MonoBehaviour
{
    /// <summary>
    /// MergeScroll and SalvageScroll both begin their request under this same key, and both
    /// response handlers end it in the success branch and in the failure branch.
    /// </summary>
    private const string ScrollForgeMutationRequestKey = "scroll-forge.mutation";
    /// <summary>
    /// Fallback file name used by DisplayMergeScrollInfoImage when no season scroll type is
    /// available.
    /// </summary>
    private const string DefaultScrollInfoImageName = "MergeScrolls.png";

    public GameObject forgePanel;

    public AxieLobbyController lobbyController;
    public ObtainedController obtainedController;
    public ConfirmationController confirmationController;
    public InfoPanelController infoPanelController;
    public MarketplaceSellController marketplaceSellController;

    /// <summary>
    /// Holds every cell controller the grid has bound at least once. BindScrollCell appends new
    /// ones and RemoveAllNodes replaces the list, so FindNode searches only these pooled cells,
    /// whose contents change as the grid rebinds.
    /// </summary>
    public List<ScrollForgeNodeController> scrollForgeNodeControllers;
    public List<ItemBaseObj> scrollItemBaseList;
    public List<AccountItemObj> scrollList;
    public List<AccountItemObj> filteredScrollList;
    private VirtualizedGridView scrollGridView;
    /// <summary>
    /// Backing data for the grid, one entry per cell index: the real items first, then
    /// EXTRA_QUANTITY empty entries appended by AddEmptyScrollCells.
    /// </summary>
    private readonly List<ScrollForgeDisplayItem> displayedScrollItems = new List<ScrollForgeDisplayItem>();
    /// <summary>
    /// Scroll bases of the selected craft scroll, sorted by class order. Its indices line up with
    /// scrollBasePartRoots, scrollBaseSelectedRoots and selectedScrollBaseIndex.
    /// </summary>
    private List<ScrollBaseObj> selectedScrollBaseDisplayList = new List<ScrollBaseObj>();

    public AccountItemObj selectedScrollAccountItemRef;
    /// <summary>
    /// Set by the merge handler to the last obtained morph scroll. ReloadAllScrollList uses it to
    /// reselect that scroll after rebuilding, and SelectStickyScroll clears it only when the scroll
    /// is found in the new list.
    /// </summary>
    public AccountItemObj craftedAccountItemRef;
    public ItemBaseObj selectedCraftItemBaseRef;
    public PartBase selectedAxiePartBaseRef;
    public AxieSkillBase selectedAxieSkillBaseRef;

    /// <summary>
    /// 0 means owned scroll inventory and 1 means craftable scrolls; the value also indexes the
    /// mode tab objects in RefreshModeTab.
    /// </summary>
    public int selectedType = 0;
    public int selectedScrollBaseIndex = 0;
    /// <summary>
    /// Skill level to preview, counted from 1. It is clamped into 1..GetMaxScrollPreviewLevel
    /// before use, so the initial 7 is lowered when the maximum is smaller.
    /// </summary>
    public int selectedLevelIndex = 7;
    public int filterClassIndex = 0;
    public int filterTypeIndex = 0;
    public int craftQuantity = 1;

    /// <summary>
    /// Both costs are overwritten with database values each time RefreshButton(ItemBaseObj) runs,
    /// and the merge handler deducts these amounts from the cached session totals.
    /// </summary>
    public int dustRequiredPerCraft = 10;
    public int shardRequiredPerCraft = 500000;

    public GameObject[] filterModeFocusedObjects;
    public GameObject[] filterModeUnfocusedObjects;
    public TextMeshProUGUI classFilterText;
    public TextMeshProUGUI typeFilterText;

    public GameObject filterPanel;

    public GameObject scrollInventoryPanel;
    public GameObject scrollDetailsPanel;

    public GameObject forgeScrollListContentRoot;
    public ScrollRect scrollRect;
    public LayoutGroup layoutGroup;
    public ContentSizeFitter contentSizeFitter;
    public LayoutGroup skillLayoutGroup;
    public ContentSizeFitter skillContentSizeFitter;

    public Image scrollImage;
    public Image skillReqImage;
    public TextMeshProUGUI skillReqText;
    public Image partImage;
    public TextMeshProUGUI scrollItemNameText;
    public TextMeshProUGUI partNameText;
    public List<GameObject> levelSelectedRoots;
    public GameObject skillDescRoot;
    public TextMeshProUGUI skillDescText;
    public TextMeshProUGUI scrollBaseCraftTitleText;
    public GameObject craftScrollBaseRoot;
    public List<GameObject> scrollBasePartRoots;
    public List<Image> scrollBasePartImages;
    public List<TextMeshProUGUI> scrollBasePartRateTexts;
    public List<GameObject> scrollBaseSelectedRoots;
    public GameObject craftWithAxieRoot;

    public GameObject craftButtonRoot;
    public TextMeshProUGUI dustCostText;
    public TextMeshProUGUI shardCostText;
    public Button craftButton;
    public CanvasGroup craftButtonCanvasGroup;

    public GameObject scrollInfoRoot;
    public GameObject skillInfoRoot;
    public GameObject manageButtonRoot;
    public CanvasGroup salvageButtonCanvasGroup;
    /// <summary>
    /// craftingScroll is set when a craft item's button is shown. InitializeForge reads it together
    /// with postCrafting. noRefreshFilter keeps the filters, level and scroll base index through
    /// the next InitializeForge, which then clears it.
    /// </summary>
    public bool craftingScroll = false;
    public bool postCrafting = false;
    public bool noRefreshFilter = false;
    public GameObject scrollNodePrefab;
    public GameObject scrollCraftNodePrefab;
    public Sprite moonSprite, sunSprite, starSprite;

    /// <summary>
    /// Number of empty padding cells appended after every list build in either mode.
    /// </summary>
    public static int EXTRA_QUANTITY = 40;

    public void DisplayForgePanel()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        // If the lobby has flagged the forge scope as dirty, the lobby is asked to refresh it
        // before the panel is shown.
        if (lobbyController.HasDirtyScope(LobbyUiScope.Forge))
        {
            lobbyController.RefreshUi(LobbyUiScope.Forge, true);
        }

        LobbyUiTransitionUtility.Show(forgePanel);
        // Rebinds the visible cells so their highlights match the current selection refs.
        if (scrollGridView != null)
        {
            scrollGridView.RefreshVisibleCells();
        }
    }

    public void CloseForgePanel()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        HideForgePanel();
    }

    /// <summary>
    /// Switching mode clears every selection ref and highlight, then rebuilds the list for the new
    /// mode; the filter indexes are kept.
    /// </summary>
    public void SelectModeType(int selectedTypeIndex)
    {
        selectedType = selectedTypeIndex; 
        selectedAxiePartBaseRef = null;
        selectedAxieSkillBaseRef = null;
        selectedScrollAccountItemRef = null; 
        selectedCraftItemBaseRef = null;
        DeselectAllNodes();
        RefreshModeTab();
        RefreshFilterText();
        FilterDisplayScrollList();
    }

    public void HideForgePanel()
    {
        LobbyUiTransitionUtility.Hide(forgePanel);
    }

    public void InitializeForge() 
    {
        int fixedScrollCount = AxieSessionHelper.GetScrollList().Count;
        // After a craft, postCrafting is cleared and the mode is forced to inventory only when
        // craftingScroll is set; otherwise the current mode stays. Without a craft, the mode is
        // inventory when the player owns at least one scroll and craft mode when they own none.
        if (postCrafting) 
        { 
            postCrafting = false;
            if (craftingScroll)
            { 
                selectedType = 0; 
            }
        }
        else
        {
            if (fixedScrollCount > 0) 
            {
                selectedType = 0; 
            }
            else 
            { 
                selectedType = 1; 
            }
        }

        // Unless noRefreshFilter was set, the filters and the scroll base index go back to their
        // first entries and the preview level goes to the highest allowed level.
        if (!noRefreshFilter) 
        {
            filterClassIndex = 0;
            filterTypeIndex = 0;
            selectedLevelIndex = GetMaxScrollPreviewLevel();
            selectedScrollBaseIndex = 0;
        }
        // Runs even when filters were kept, because the database maximum may now be lower than the
        // stored level.
        ClampSelectedLevelToMax();
        noRefreshFilter = false;
        RefreshModeTab();
        RefreshFilterText();
        ReloadAllScrollList();
    }

    /// <summary>
    /// Opens craft mode, selects the first morph scroll item base that has scroll bases in the
    /// database, scrolls the grid to its cell and shows the panel. If that cell is not in the
    /// display list, the selection still stands and the grid does not scroll.
    /// </summary>
    public void DisplayDirectEventMorph()
    {
        scrollItemBaseList = AxieDatabaseHelper.GetItemBaseListByType(ItemBaseType.MorphScroll);

        SelectModeType(1);

        for (int i = 0; i < scrollItemBaseList.Count; i++) 
        {
            ItemBaseObj itemBaseObj = scrollItemBaseList[i];
            // Only the first match is handled, because both branches below break out of the loop.
            if (AxieDatabaseHelper.GetScrollBasesByName(itemBaseObj.name) != null)
            {
                SelectScroll(itemBaseObj);
                int craftIndex = FindDisplayedCraftScrollIndex(itemBaseObj);
                if (craftIndex < 0)
                {
                    break;
                }
                GetScrollGridView().ScrollToIndex(craftIndex);
                break;
            }
        }

        DisplayForgePanel();
    }

    /// <summary>
    /// Clears the grid, the display data, all selection refs and the pooled controller list, then
    /// hides the details panel. selectedScrollBaseDisplayList and selectedScrollBaseIndex are left
    /// as they are.
    /// </summary>
    public void RemoveAllNodes()
    {
        GetScrollGridView().ClearItems(false);
        displayedScrollItems.Clear();
        selectedAxiePartBaseRef = null;
        selectedAxieSkillBaseRef = null;
        selectedScrollAccountItemRef = null;
        selectedCraftItemBaseRef = null;
        scrollForgeNodeControllers = new List<ScrollForgeNodeController>();
        scrollDetailsPanel.SetActive(false);
    }

    public void ReloadAllScrollList()
    {
        // Captured before the rebuild so the newly crafted scroll can be reselected once it
        // appears in the new display list.
        AccountItemObj stickyAccountItem = craftedAccountItemRef;
        RemoveAllNodes();

        // Reloads the morph scroll item bases and the owned scrolls, then rebuilds the list for
        // the current mode.
        scrollItemBaseList = AxieDatabaseHelper.GetItemBaseListByType(ItemBaseType.MorphScroll);
        scrollList = AxieSessionHelper.GetScrollList();
        FilterDisplayScrollList();
        SelectStickyScroll(stickyAccountItem);
    }
    public void ChangeScrollRectHeight(float height)
    {
        // Changes only the height and keeps the current width. Inventory mode uses 800 with the
        // filter panel shown, and craft mode uses 1100 with it hidden.
        RectTransform rectTransform = scrollRect.GetComponent(typeof(RectTransform)) as RectTransform;
        rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, height);
    }

    public void FilterScrollInventoryList()
    {
        ChangeScrollRectHeight(800);
        filterPanel.SetActive(true);
        // Starts from a fresh session scroll list each time, so the filters apply to the whole
        // inventory and not to the previous filtered result.
        filteredScrollList = AxieSessionHelper.GetScrollList();
        FilterScrollList();
        displayedScrollItems.Clear();
        for (int i = 0; i < filteredScrollList.Count; i++)
        {
            // Null entries from the session list are skipped, so they never reach BindScrollCell.
            if (filteredScrollList[i] != null)
            {
                displayedScrollItems.Add(new ScrollForgeDisplayItem { Scroll = filteredScrollList[i] });
            }
        }
        AddEmptyScrollCells();
        GetScrollGridView().SetItemCount(displayedScrollItems.Count, true);
    }

    public void FilterCraftableScrollList()
    {
        ChangeScrollRectHeight(1100);
        filterPanel.SetActive(false);
        displayedScrollItems.Clear();
        for (int i = 0; i < scrollItemBaseList.Count; i++)
        {
            ItemBaseObj itemBase = scrollItemBaseList[i];
            if (itemBase == null)
            {
                continue;
            }

            // Lists item bases that have scroll bases in the database, plus the one named "Morph
            // Scroll" even without any. Class and type filters are not applied in this mode.
            // Selecting an entry without scroll bases shows craftWithAxieRoot instead of rates.
            if (AxieDatabaseHelper.GetScrollBasesByName(itemBase.name) != null || itemBase.name.Equals("Morph Scroll"))
            {
                displayedScrollItems.Add(new ScrollForgeDisplayItem { IsCraft = true, ItemBase = itemBase });
            }
        }
        AddEmptyScrollCells();
        GetScrollGridView().SetItemCount(displayedScrollItems.Count, true);
    }

    public void DeselectAllNodes()
    {
        selectedAxiePartBaseRef = null;
        selectedAxieSkillBaseRef = null;
        selectedScrollAccountItemRef = null;
        selectedCraftItemBaseRef = null;
        // The sorted base list is cleared, but selectedScrollBaseIndex is not. The index therefore
        // carries into the next craft selection, where it is clamped against the new list.
        selectedScrollBaseDisplayList.Clear();
        // Rebinds the visible cells so old highlights disappear, then hides the details panel.
        RefreshVisibleScrollNodes();
        HideDetails();
    }

    public void ForceScrollRectMax()
    {
        GetScrollGridView().ScrollToStart();
    }

    private VirtualizedGridView GetScrollGridView()
    {
        // The grid component is found or added on first use. Initialize is called on every access,
        // not only on creation, with the same prefab and the same three callbacks.
        if (scrollGridView == null)
        {
            scrollGridView = forgeScrollListContentRoot.GetComponent<VirtualizedGridView>();
            if (scrollGridView == null)
            {
                scrollGridView = forgeScrollListContentRoot.AddComponent<VirtualizedGridView>();
            }
        }

        scrollGridView.Initialize(
            scrollRect,
            forgeScrollListContentRoot,
            scrollNodePrefab,
            BindScrollCell,
            GetScrollCellPrefab,
            ClearScrollCell);
        return scrollGridView;
    }

    private GameObject GetScrollCellPrefab(int index)
    {
        // Craft entries use the craft prefab; inventory entries, empty entries and out-of-range
        // indexes use the plain prefab.
        ScrollForgeDisplayItem item = index >= 0 && index < displayedScrollItems.Count
            ? displayedScrollItems[index]
            : null;
        if (item != null && item.IsCraft)
        {
            return scrollCraftNodePrefab;
        }
        return scrollNodePrefab;
    }

    private void BindScrollCell(GameObject cell, int index)
    {
        ScrollForgeNodeController controller = cell.GetComponent<ScrollForgeNodeController>();
        ScrollForgeDisplayItem item = index >= 0 && index < displayedScrollItems.Count
            ? displayedScrollItems[index]
            : null;
        // Out-of-range or padding entries are drawn empty. Craft entries bind to an item base and
        // inventory entries bind to an owned scroll.
        if (item == null || item.IsEmpty)
        {
            controller.SetEmpty(this);
        }
        else if (item.IsCraft)
        {
            controller.SetCraftScroll(this, item.ItemBase);
        }
        else
        {
            controller.SetScroll(this, item.Scroll);
        }

        // The highlight is recomputed on every bind, so the selection survives cell recycling
        // while scrolling.
        controller.SetSelected(IsSelectedScrollItem(item));

        // The Contains check keeps each pooled controller in the list only once.
        if (!scrollForgeNodeControllers.Contains(controller))
        {
            scrollForgeNodeControllers.Add(controller);
        }
    }

    private void ClearScrollCell(GameObject cell)
    {
        cell.GetComponent<ScrollForgeNodeController>().SetEmpty(this);
    }

    private void RefreshVisibleScrollNodes()
    {
        if (scrollGridView != null)
        {
            scrollGridView.RefreshAllVisibleCells();
        }
    }

    /// <summary>
    /// Compares by id, so a cell is highlighted when its item has the same id as the selection,
    /// even if the objects differ.
    /// </summary>
    private bool IsSelectedScrollItem(ScrollForgeDisplayItem item)
    {
        if (item == null || item.IsEmpty)
        {
            return false;
        }

        if (item.IsCraft)
        {
            return selectedCraftItemBaseRef != null &&
                   item.ItemBase != null &&
                   item.ItemBase.id.Equals(selectedCraftItemBaseRef.id);
        }

        return selectedScrollAccountItemRef != null &&
               item.Scroll != null &&
               item.Scroll.id.Equals(selectedScrollAccountItemRef.id);
    }

    /// <summary>
    /// Padding entries render through SetEmpty and can never be selected.
    /// </summary>
    private void AddEmptyScrollCells()
    {
        for (int i = 0; i < EXTRA_QUANTITY; i++)
        {
            displayedScrollItems.Add(new ScrollForgeDisplayItem { IsEmpty = true });
        }
    }

    /// <summary>
    /// Searches only inventory entries, because only those carry a Scroll. In craft mode nothing
    /// matches, so craftedAccountItemRef stays set.
    /// </summary>
    private void SelectStickyScroll(AccountItemObj stickyAccountItem)
    {
        if (stickyAccountItem == null)
        {
            return;
        }

        for (int i = 0; i < displayedScrollItems.Count; i++)
        {
            ScrollForgeDisplayItem item = displayedScrollItems[i];
            if (item != null && item.Scroll != null &&
                item.Scroll.id.Equals(stickyAccountItem.id))
            {
                // The ref is cleared before SelectScroll so it is used only once.
                craftedAccountItemRef = null;
                GetScrollGridView().ScrollToIndex(i);
                SelectScroll(item.Scroll);
                return;
            }
        }
    }

    /// <summary>
    /// Returns the display index of the craft entry with the same id, or -1 when the argument is
    /// null or no entry matches.
    /// </summary>
    private int FindDisplayedCraftScrollIndex(ItemBaseObj itemBase)
    {
        if (itemBase == null)
        {
            return -1;
        }

        for (int i = 0; i < displayedScrollItems.Count; i++)
        {
            ScrollForgeDisplayItem item = displayedScrollItems[i];
            if (item != null &&
                item.IsCraft &&
                item.ItemBase != null &&
                item.ItemBase.id.Equals(itemBase.id))
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// An owned scroll always gets the manage and salvage buttons, fully visible and clickable, and
    /// the craft button is hidden.
    /// </summary>
    public void RefreshButton(AccountItemObj scrollAccountItem)
    {
        salvageButtonCanvasGroup.alpha = 1f;
        salvageButtonCanvasGroup.interactable = true;

        manageButtonRoot.SetActive(true);
        craftButtonRoot.SetActive(false);
    }

    public void RefreshButton(ItemBaseObj scrollItemBase) 
    {
        // Compares the cached account dust and shard totals with the database costs. For example,
        // 8 dust against 10 required shows "8/10" and greys the button out at half alpha with
        // raycasts blocked.
        int accountDust = AxieSessionHelper.GetAccountItemQuantityByType(ItemBaseType.SpiritDust);
        int accountShard = AxieSessionHelper.GetAccountWallet().shardAmount;

        int scrollDust = AxieDatabaseHelper.GetScrollMergeSpiritDustRequired();
        int scrollShard = AxieDatabaseHelper.GetScrollMergeShardRequired();
        dustRequiredPerCraft = scrollDust;
        shardRequiredPerCraft = scrollShard;

        dustCostText.text = accountDust.ToString() + "/" + scrollDust.ToString();
        shardCostText.text = accountShard.ToString() + "/" + scrollShard.ToString();

        if (accountDust >= scrollDust && accountShard >= scrollShard)
        {
            craftButtonCanvasGroup.interactable = true;
            craftButtonCanvasGroup.blocksRaycasts = true;
            craftButtonCanvasGroup.alpha = 1f;
        }
        else
        {
            craftButtonCanvasGroup.interactable = false;
            craftButtonCanvasGroup.blocksRaycasts = false;
            craftButtonCanvasGroup.alpha = 0.5f;
        }

        craftButtonRoot.SetActive(true);
        manageButtonRoot.SetActive(false);

        // Each new craft selection resets the quantity to 1 and flags craftingScroll for
        // InitializeForge.
        craftQuantity = 1;
        craftingScroll = true;
    }

    public void RefreshModeTab()
    {
        // Expects filterModeUnfocusedObjects to be at least as long as filterModeFocusedObjects,
        // because it is indexed with the same i.
        for (int i = 0; i < filterModeFocusedObjects.Length; i++)
        {
            if (i == selectedType)
            {
                filterModeFocusedObjects[i].SetActive(true);
                filterModeUnfocusedObjects[i].SetActive(false);
            }
            else 
            {
                filterModeFocusedObjects[i].SetActive(false);
                filterModeUnfocusedObjects[i].SetActive(true);
            }
        }
    }

    public void MergeScroll() 
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        // Puts a "Crafting..." busy label on the craft button. If the lobby refuses to start a
        // request under the shared key, nothing is sent.
        InlineBusyTarget busyTarget = LobbyBusyButtonUtility.Prepare(craftButtonCanvasGroup, "Crafting...");
        if (!lobbyController.TryBeginInlineRequest(ScrollForgeMutationRequestKey, busyTarget))
        {
            return;
        }

        // Requires selectedCraftItemBaseRef to be set. The request carries the wallet id, that
        // item base id and craftQuantity.
        GenericItemBaseRequestData offeringItemBaseData = new GenericItemBaseRequestData(AxieSessionHelper.GetAccountWallet().id,selectedCraftItemBaseRef.id,craftQuantity);
        GenericItemBaseRequest offeringItemBaseRequest = new GenericItemBaseRequest{data = offeringItemBaseData};
        APIHelper.MergeScroll(offeringItemBaseRequest, CheckMergeScrollResponseAndRefresh);
    }

    public void CheckMergeScrollResponseAndRefresh() 
    {
        // The craft succeeds only when a response exists and its resultCode is "0"; any other case
        // goes to the error branch.
        if (APIHelper.instance.mergeScrollResponse != null && APIHelper.instance.mergeScrollResponse.resultCode.Equals("0"))
        {
            obtainedController.ResetObtainedList();
            if (APIHelper.instance.mergeScrollResponse.data.obtainedItems.Count > 0)
            {
                foreach (AccountItemObj accountItemObj in APIHelper.instance.mergeScrollResponse.data.obtainedItems)
                {
                    // Each obtained morph scroll that carries part metadata is added to the
                    // obtained panel under its part name and to the session items.
                    // craftedAccountItemRef is set for every morph scroll, with or without
                    // metadata, so the last one wins.
                    if (accountItemObj.ItemBase.type.Equals(ItemBaseType.MorphScroll.ToString()))
                    {
                        AccountItemMetadataObj partMetadata = accountItemObj.ItemMetadatas.GetMetadataByName(ItemMetadataName.Part.ToString());

                        if (partMetadata != null)
                        {
                            PartBase partBase = AxieDatabaseHelper.GetPartBase(partMetadata.value);
                            obtainedController.SetItemsObtained(accountItemObj.ItemBase, partBase.partName);
                            List<AccountItemObj> accountItemObjs = new List<AccountItemObj>();
                            accountItemObjs.Add(accountItemObj);
                            AxieSessionHelper.AddAccountItem(accountItemObjs);
                        }
                        craftedAccountItemRef = accountItemObj;
                    }
                }
            }

            // Refresh Resources
            AxieSessionHelper.ReduceAccountItemQuantityByType(ItemBaseType.SpiritDust, dustRequiredPerCraft);
            // Deducts one craft's dust and shard costs, as captured by RefreshButton, from the
            // cached session totals.
            AxieSessionHelper.UpdateShardSpent(shardRequiredPerCraft);
            marketplaceSellController.InitializeMarketplaceSell();

            obtainedController.SetTitle(String.Format("SCROLL CRAFTED"));
            obtainedController.DisplayObtainedPanel();
            lobbyController.RefreshUi(
                LobbyUiScope.Header |
                LobbyUiScope.Items |
                LobbyUiScope.Shop |
                LobbyUiScope.Forge |
                LobbyUiScope.Marketplace,
                false);
            // The inline request ends only after the lobby refresh has been requested. On failure
            // it ends first, then the error panel shows the server message, or a generic text when
            // there is no response.
            lobbyController.EndInlineRequest(ScrollForgeMutationRequestKey);
        }
        else 
        {
            lobbyController.EndInlineRequest(ScrollForgeMutationRequestKey);
            lobbyController.DisplayErrorPanel(APIHelper.instance.mergeScrollResponse != null ? APIHelper.instance.mergeScrollResponse.resultMessage : "Request failed. Please try again.");
        }
    }

    public void InitiateMergeScroll() 
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        // MergeScroll runs only if the player accepts the random-result confirmation.
        confirmationController.GetConfirmation("RESULT IS RANDOM, ARE YOU SURE?", MergeScroll, null); 
    }

    public void InitiateSalvageScroll() 
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        confirmationController.GetConfirmation(SalvageScroll, null);
    }

    public void SalvageScroll() 
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        InlineBusyTarget busyTarget = LobbyBusyButtonUtility.Prepare(salvageButtonCanvasGroup, "Salvaging...");
        if (!lobbyController.TryBeginInlineRequest(ScrollForgeMutationRequestKey, busyTarget))
        {
            return;
        }

        // Requires selectedScrollAccountItemRef to be set; the salvaged item is identified by its
        // id together with the wallet id.
        APIHelper.SalvageScroll(AxieSessionHelper.GetAccountWallet().id, selectedScrollAccountItemRef.id, CheckSalvageScrollResponseAndRefresh);
    }

    public void CheckSalvageScrollResponseAndRefresh() 
    {
        if (APIHelper.instance.salvageScrollResponse != null && APIHelper.instance.salvageScrollResponse.resultCode.Equals("0"))
        {
            // Success again means a response with resultCode "0". The obtained quantities are
            // added, and the salvaged scroll is removed using the selected ref's id, which must
            // happen before that ref is nulled below.
            AxieSessionHelper.AddAccountItemQuantity(APIHelper.instance.salvageScrollResponse.data.obtainedItems);
            AxieSessionHelper.RemoveAccountItemFromAccountItemList(selectedScrollAccountItemRef.id);
            obtainedController.SetObtainedList(APIHelper.instance.salvageScrollResponse.data);
            obtainedController.DisplayObtainedPanel();
            selectedScrollAccountItemRef = null;
            // Keeps the current filters, level and base index through the next InitializeForge.
            noRefreshFilter = true;
            lobbyController.RefreshUi(
                LobbyUiScope.Header |
                LobbyUiScope.Items |
                LobbyUiScope.Shop |
                LobbyUiScope.Forge |
                LobbyUiScope.Marketplace,
                false);
            lobbyController.EndInlineRequest(ScrollForgeMutationRequestKey);
        }
        else 
        {
            lobbyController.EndInlineRequest(ScrollForgeMutationRequestKey);
            lobbyController.DisplayErrorPanel(APIHelper.instance.salvageScrollResponse != null ? APIHelper.instance.salvageScrollResponse.resultMessage : "Request failed. Please try again.");
        }
    }

    /// <summary>
    /// Returns the first bound controller whose itemBaseRef Equals the argument, or null. Only
    /// cells the grid has bound are searched.
    /// </summary>
    public ScrollForgeNodeController FindNode(ItemBaseObj scrollItemBaseObj) 
    {
        ScrollForgeNodeController retNode = null;
        if (scrollForgeNodeControllers != null) 
        {
            foreach (ScrollForgeNodeController node in scrollForgeNodeControllers) 
            {
                if (node != null && node.itemBaseRef != null && node.itemBaseRef.Equals(scrollItemBaseObj))
                {
                    retNode = node;
                    break;
                } 
            }
        }
        return retNode;
    }

    /// <summary>
    /// Same search as above, matched on accountItemRef.
    /// </summary>
    public ScrollForgeNodeController FindNode(AccountItemObj scrollAccountItemObj)
    {
        ScrollForgeNodeController retNode = null;
        if (scrollForgeNodeControllers != null)
        {
            foreach (ScrollForgeNodeController node in scrollForgeNodeControllers)
            {
                if (node != null && node.accountItemRef != null && node.accountItemRef.Equals(scrollAccountItemObj)) 
                {
                    retNode = node;
                    break;
                }
            }
        }
        return retNode;
    }

    public void SelectScroll(AccountItemObj scrollAccountItemObj)
    {
        // Clearing first removes any craft-mode selection and the sorted base list before the
        // owned scroll is shown.
        DeselectAllNodes();

        if (scrollAccountItemObj != null)
        {
            selectedScrollAccountItemRef = scrollAccountItemObj;
            ItemBaseObj itemBaseObj = selectedScrollAccountItemRef.ItemBase;
            // Expects the scroll to carry Part metadata, because .value is read from the lookup
            // result directly.
            string partId = scrollAccountItemObj.ItemMetadatas.GetMetadataByName(ItemMetadataName.Part.ToString()).value;

            RefreshLevelSelection();
            RefreshScrollInfo(itemBaseObj);
            RefreshPartSkill(partId);
            RefreshButton(scrollAccountItemObj);

            scrollDetailsPanel.SetActive(true);
            scrollInfoRoot.SetActive(true);
            skillInfoRoot.SetActive(true);
            craftScrollBaseRoot.SetActive(false);
            craftWithAxieRoot.SetActive(false);

            // Rebuilds the skill layout after the text changes, before the highlights are
            // refreshed.
            ForceScrollLayout();
            RefreshVisibleScrollNodes();
        }
        else
        {
            RefreshVisibleScrollNodes();
            HideDetails();
        }
    }

    public void SelectScroll(ItemBaseObj scrollItemBaseObj)
    {
        // With scroll bases, the sorted rates are built, the saved base index is clamped and
        // highlighted, and that base's part skill is shown. Without scroll bases, only
        // craftWithAxieRoot is shown.
        DeselectAllNodes();

        if (scrollItemBaseObj != null)
        {
            selectedCraftItemBaseRef = scrollItemBaseObj;
            List<ScrollBaseObj> scrollBases = AxieDatabaseHelper.GetScrollBasesByName(scrollItemBaseObj.name);

            RefreshLevelSelection();
            if (scrollBases != null)
            {
                RefreshScrollBases(scrollItemBaseObj.name, scrollBases);
                RefreshScrollInfo(selectedCraftItemBaseRef);
                // The clamp must follow RefreshScrollBases, because its bound depends on the new
                // display list.
                selectedScrollBaseIndex = ClampScrollBaseIndex(selectedScrollBaseIndex);
                RefreshScrollBaseSelection();
                // Guards the indexing below for an item whose scroll base list is empty.
                if (selectedScrollBaseDisplayList.Count > 0)
                {
                    string partId = selectedScrollBaseDisplayList[selectedScrollBaseIndex].partId;
                    RefreshPartSkill(partId);
                }

                scrollInfoRoot.SetActive(true);
                skillInfoRoot.SetActive(true);
                RefreshButton(scrollItemBaseObj);

                craftWithAxieRoot.SetActive(false);
            }
            else
            {
                craftScrollBaseRoot.SetActive(false);
                scrollInfoRoot.SetActive(false);
                skillInfoRoot.SetActive(false);
                manageButtonRoot.SetActive(false);
                craftButtonRoot.SetActive(false);
                craftWithAxieRoot.SetActive(true);
            }


            scrollDetailsPanel.SetActive(true);

            ForceScrollLayout();
            RefreshVisibleScrollNodes();
        }
        else
        {
            RefreshVisibleScrollNodes();
            HideDetails();
        }
    }

    public void RefreshScrollBases(string scrollItemName, List<ScrollBaseObj> scrollBaseList)
    {
        // The sorted list replaces the argument, so rates and slots follow class order.
        selectedScrollBaseDisplayList = GetScrollForgeSortedScrollBases(scrollBaseList);
        scrollBaseList = selectedScrollBaseDisplayList;

        scrollBaseCraftTitleText.text = scrollItemName;
        foreach (GameObject partRoot in scrollBasePartRoots)
        {
            partRoot.SetActive(false);
        }

        // Each rate is its share of the summed rates, and null bases count as 0. For example,
        // rates 30, 50 and 20 give 30%, 50% and 20%, and rates 1 and 2 give 33.3% and 66.7%
        // through the "0.#%" format, which multiplies by 100 and keeps at most one decimal.
        if (scrollBaseList.Count > 0)
        {
            int denom = 0;
            for (int i = 0; i < scrollBaseList.Count; i++)
            {
                if (scrollBaseList[i] != null)
                {
                    denom = denom + scrollBaseList[i].rate;
                }
            }
            // Only as many slots as the smallest of the four lists are filled. Extra bases still
            // count in the denominator but get no slot.
            int partCount = Math.Min(scrollBasePartRoots.Count, scrollBaseList.Count);
            partCount = Math.Min(partCount, scrollBasePartRateTexts.Count);
            partCount = Math.Min(partCount, scrollBasePartImages.Count);
            for (int i = 0; i < partCount; i++)
            {
                ScrollBaseObj scrollBase = scrollBaseList[i];
                float rate = denom > 0 && scrollBase != null ? ((float)scrollBase.rate / (float)denom) : 0f;
                scrollBasePartRateTexts[i].text = String.Format("{0:0.#%}", rate);
                PartBase partBase = scrollBase != null ? AxieDatabaseHelper.GetPartBase(scrollBase.partId) : null;
                scrollBasePartImages[i].sprite = partBase != null ? partBase.image : null;
                scrollBasePartRoots[i].SetActive(true);
            }
        }

        craftScrollBaseRoot.SetActive(true);
    }

    public void RefreshScrollBaseSelection()
    {
        // Clears every marker, then turns on the one at the clamped index. The clamp keeps that
        // index within scrollBaseSelectedRoots.
        if (scrollBaseSelectedRoots == null || scrollBaseSelectedRoots.Count == 0)
        {
            return;
        }

        foreach (GameObject selectedRoot in scrollBaseSelectedRoots)
        {
            selectedRoot.SetActive(false);
        }

        if (selectedScrollBaseDisplayList == null || selectedScrollBaseDisplayList.Count == 0)
        {
            return;
        }

        selectedScrollBaseIndex = ClampScrollBaseIndex(selectedScrollBaseIndex);
        scrollBaseSelectedRoots[selectedScrollBaseIndex].SetActive(true);
    }

    public void RefreshLevelSelection()
    {
        if (levelSelectedRoots == null || levelSelectedRoots.Count == 0)
        {
            return;
        }

        ClampSelectedLevelToMax();
        int maxScrollPreviewLevel = GetMaxScrollPreviewLevel();
        // Element i stands for level i+1. Its parent selector is shown only for levels up to the
        // maximum, and the element itself marks the selected level. For example, with a maximum of
        // 5 and level 3 selected, selectors 0 to 4 are shown and only element 2 is marked.
        for (int i = 0; i < levelSelectedRoots.Count; i++)
        {
            if (levelSelectedRoots[i] == null)
            {
                continue;
            }

            bool unlocked = i + 1 <= maxScrollPreviewLevel;
            GameObject levelSelectorRoot = GetLevelSelectorRoot(levelSelectedRoots[i]);
            if (levelSelectorRoot != null)
            {
                levelSelectorRoot.SetActive(unlocked);
            }
            levelSelectedRoots[i].SetActive(unlocked && selectedLevelIndex == i + 1);
        }
    }

    public void RefreshScrollInfo(ItemBaseObj itemBase)
    {
        scrollItemNameText.text = itemBase.name;
        scrollImage.sprite = ResourceHelper.LoadItemSprite(itemBase.imageUrl);
    }

    public void RefreshPartSkill(string partId)
    {
        // Stores the part for later use by SelectLevel. An unknown part id blanks the name, image,
        // description and requirement, with null checks on each widget.
        selectedAxiePartBaseRef = AxieDatabaseHelper.GetPartBase(partId);
        if (selectedAxiePartBaseRef == null)
        {
            if (partNameText != null)
            {
                partNameText.text = "";
            }
            if (partImage != null)
            {
                partImage.sprite = null;
            }
            if (skillDescRoot != null)
            {
                skillDescRoot.SetActive(false);
            }
            if (skillReqText != null)
            {
                skillReqText.text = "";
            }
            if (skillReqImage != null)
            {
                skillReqImage.gameObject.SetActive(false);
            }
            return;
        }

        // Clamping before the lookup keeps the requested skill level within 1..max.
        ClampSelectedLevelToMax();
        selectedAxieSkillBaseRef = AxieDatabaseHelper.GetAxieSkillBase(selectedAxiePartBaseRef, selectedLevelIndex);
        partNameText.text = selectedAxiePartBaseRef.partName;
        partImage.sprite = selectedAxiePartBaseRef.image;

        if (selectedAxieSkillBaseRef != null)  
        {
            string activeSkillDesc = selectedAxieSkillBaseRef.GetActiveSkillEffectDesc();
            string passiveSkillDesc = selectedAxieSkillBaseRef.GetPassiveSkillEffectDesc();
            string triggerSkillDesc = selectedAxieSkillBaseRef.GetTriggerSkillEffectDesc();
            string skillEffectDesc = "";
            bool appendedSkillEffect = false;
            // Active, passive and trigger descriptions are joined with newlines, skipping any that
            // are empty or exactly "None". The description root is hidden when nothing remains.
            if (activeSkillDesc.Length > 0 && !activeSkillDesc.Equals("None"))
            {
                skillEffectDesc = skillEffectDesc + activeSkillDesc;
                appendedSkillEffect = true;
            }
            if (passiveSkillDesc.Length > 0 && !passiveSkillDesc.Equals("None"))
            {
                if (appendedSkillEffect)
                {
                    skillEffectDesc = skillEffectDesc + "\n";
                }
                skillEffectDesc = skillEffectDesc + passiveSkillDesc;
                appendedSkillEffect = true;
            }
            if (triggerSkillDesc.Length > 0 && !triggerSkillDesc.Equals("None"))
            {
                if (appendedSkillEffect)
                {
                    skillEffectDesc = skillEffectDesc + "\n";
                }
                skillEffectDesc = skillEffectDesc + triggerSkillDesc;
            }
            if (skillEffectDesc.Length > 0 && !skillEffectDesc.Equals("None"))
            {
                skillDescText.text = skillEffectDesc;
                skillDescRoot.SetActive(true);
            }
            else
            {
                skillDescRoot.SetActive(false);
            }

            // Only the first positive gem requirement is shown, checked in the order index 0
            // (moon), 1 (star), 2 (sun). For example, gem modifiers {0, 2, 1} show the star sprite
            // with "2". With none positive, the requirement is hidden.
            BoardModifier boardModifier = selectedAxieSkillBaseRef.GetSkillRequirement();
            if (boardModifier.gemModifiers[0] > 0) 
            {
                skillReqImage.sprite = moonSprite;
                skillReqText.text = boardModifier.gemModifiers[0].ToString();
                skillReqImage.gameObject.SetActive(true);
                return;
            }

            if (boardModifier.gemModifiers[1] > 0)
            {
                skillReqImage.sprite = starSprite;
                skillReqText.text = boardModifier.gemModifiers[1].ToString();
                skillReqImage.gameObject.SetActive(true);
                return;
            }

            if (boardModifier.gemModifiers[2] > 0)
            {
                skillReqImage.sprite = sunSprite;
                skillReqText.text = boardModifier.gemModifiers[2].ToString();
                skillReqImage.gameObject.SetActive(true);
                return;
            }

            skillReqText.text = "";
            skillReqImage.gameObject.SetActive(false);
        }
        else
        {
            if (skillDescRoot != null)
            {
                skillDescRoot.SetActive(false);
            }
            if (skillReqText != null)
            {
                skillReqText.text = "";
            }
            if (skillReqImage != null)
            {
                skillReqImage.gameObject.SetActive(false);
            }
        }
    }

    public void HideDetails()
    {
        scrollDetailsPanel.SetActive(false);
    }

    public void RefreshFilterText()
    {
        // Both filter indexes must lie within the database filter arrays; the Prev and Next
        // methods wrap them to keep them in range.
        classFilterText.text = AxieDatabaseHelper.GetPartClassFilters()[filterClassIndex];
        typeFilterText.text = AxieDatabaseHelper.GetPartTypeFilters()[filterTypeIndex];
    }

    public void SelectScrollBase(int scrollBaseIndex)
    {
        // If the sorted list is empty, it is rebuilt from the database for the current craft item,
        // which therefore must be set. The index is then clamped, the marker is moved and that
        // base's part skill is shown.
        List<ScrollBaseObj> selectableScrollBases = selectedScrollBaseDisplayList;
        if (selectableScrollBases == null || selectableScrollBases.Count == 0)
        {
            selectableScrollBases = GetScrollForgeSortedScrollBases(AxieDatabaseHelper.GetScrollBasesByName(selectedCraftItemBaseRef.name));
            selectedScrollBaseDisplayList = selectableScrollBases;
        }

        selectedScrollBaseIndex = ClampScrollBaseIndex(scrollBaseIndex);
        RefreshScrollBaseSelection();
        if (selectableScrollBases == null || selectableScrollBases.Count == 0)
        {
            return;
        }

        string partId = selectableScrollBases[selectedScrollBaseIndex].partId;
        RefreshPartSkill(partId);
    }

    /// <summary>
    /// The upper bound is the smaller of the last list index and the last marker index, or
    /// whichever one exists; with neither, or with a negative input, the result is 0. For example,
    /// 5 bases, 4 markers and a request of 6 give 3.
    /// </summary>
    private int ClampScrollBaseIndex(int scrollBaseIndex)
    {
        int maxIndex = -1;
        if (selectedScrollBaseDisplayList != null && selectedScrollBaseDisplayList.Count > 0)
        {
            maxIndex = selectedScrollBaseDisplayList.Count - 1;
        }
        if (scrollBaseSelectedRoots != null && scrollBaseSelectedRoots.Count > 0)
        {
            int maxRootIndex = scrollBaseSelectedRoots.Count - 1;
            maxIndex = maxIndex >= 0 ? Math.Min(maxIndex, maxRootIndex) : maxRootIndex;
        }
        if (maxIndex < 0 || scrollBaseIndex < 0)
        {
            return 0;
        }
        return scrollBaseIndex > maxIndex ? maxIndex : scrollBaseIndex;
    }

    private List<ScrollBaseObj> GetScrollForgeSortedScrollBases(List<ScrollBaseObj> scrollBaseList)
    {
        List<ScrollForgeScrollBaseSortItem> sortItems = new List<ScrollForgeScrollBaseSortItem>();
        if (scrollBaseList != null)
        {
            for (int i = 0; i < scrollBaseList.Count; i++)
            {
                ScrollBaseObj scrollBase = scrollBaseList[i];
                sortItems.Add(new ScrollForgeScrollBaseSortItem
                {
                    ScrollBase = scrollBase,
                    OriginalIndex = i,
                    ClassSortOrder = GetScrollForgeClassSortOrder(scrollBase)
                });
            }
        }

        // Sorts by class order, and within one class keeps the database order through
        // OriginalIndex, because List.Sort alone does not keep the order of equal keys.
        sortItems.Sort((first, second) =>
        {
            int classComparison = first.ClassSortOrder.CompareTo(second.ClassSortOrder);
            if (classComparison != 0)
            {
                return classComparison;
            }

            return first.OriginalIndex.CompareTo(second.OriginalIndex);
        });

        List<ScrollBaseObj> sortedScrollBases = new List<ScrollBaseObj>();
        for (int i = 0; i < sortItems.Count; i++)
        {
            sortedScrollBases.Add(sortItems[i].ScrollBase);
        }

        return sortedScrollBases;
    }

    /// <summary>
    /// Plant through Bird map to 0 to 5. A null base, an unknown part or any other class gets 100,
    /// so it sorts last.
    /// </summary>
    private int GetScrollForgeClassSortOrder(ScrollBaseObj scrollBase)
    {
        if (scrollBase == null)
        {
            return 100;
        }

        PartBase partBase = AxieDatabaseHelper.GetPartBase(scrollBase.partId);
        if (partBase == null)
        {
            return 100;
        }

        switch (partBase.partClass)
        {
            case AxieClass.Plant:
                return 0;
            case AxieClass.Reptile:
                return 1;
            case AxieClass.Beast:
                return 2;
            case AxieClass.Bug:
                return 3;
            case AxieClass.Aquatic:
                return 4;
            case AxieClass.Bird:
                return 5;
            default:
                return 100;
        }
    }

    public void SelectLevel(int levelIndex)
    {
        // Clamps the requested level, so for example 0 becomes 1, then re-renders the skill of the
        // part currently shown.
        selectedLevelIndex = Mathf.Clamp(levelIndex, 1, GetMaxScrollPreviewLevel());
        RefreshLevelSelection();
        if (selectedAxiePartBaseRef != null)
        {
            RefreshPartSkill(selectedAxiePartBaseRef.partId);
        }
    }

    private int GetMaxScrollPreviewLevel()
    {
        // The database's maximum part level, bounded to 1..SUPPORTED_MAX_SKILL_LEVEL.
        return Mathf.Clamp(AxieDatabaseHelper.GetMaxPartLevel(), 1, AxieFormulaHelper.SUPPORTED_MAX_SKILL_LEVEL);
    }

    private void ClampSelectedLevelToMax()
    {
        selectedLevelIndex = Mathf.Clamp(selectedLevelIndex, 1, GetMaxScrollPreviewLevel());
    }

    /// <summary>
    /// The clickable selector is the parent of each level marker; returns null when there is no
    /// marker or no parent.
    /// </summary>
    private GameObject GetLevelSelectorRoot(GameObject selectedRoot)
    {
        if (selectedRoot == null || selectedRoot.transform.parent == null)
        {
            return null;
        }

        return selectedRoot.transform.parent.gameObject;
    }

    public void PrevClassFilter()
    {
        // Wraps from the first filter to the last. Every filter change clears the selection and
        // rebuilds the list.
        filterClassIndex--;
        if (filterClassIndex < 0) 
        {
            filterClassIndex = AxieDatabaseHelper.GetPartClassFilters().Length - 1;
        }
        DeselectAllNodes();
        RefreshFilterText();
        FilterDisplayScrollList();
    }

    public void NextClassFilter()
    {
        // Wraps from the last filter back to the first.
        filterClassIndex++;
        if (filterClassIndex >= AxieDatabaseHelper.GetPartClassFilters().Length) 
        {
            filterClassIndex = 0;
        }
        DeselectAllNodes();
        RefreshFilterText();
        FilterDisplayScrollList();
    }

    public void PrevTypeFilter()
    {
        filterTypeIndex--;
        if (filterTypeIndex < 0) 
        {
            filterTypeIndex = AxieDatabaseHelper.GetPartTypeFilters().Length - 1;
        }
        DeselectAllNodes();
        RefreshFilterText();
        FilterDisplayScrollList();
    }

    public void NextTypeFilter()
    {
        filterTypeIndex++;
        if (filterTypeIndex >= AxieDatabaseHelper.GetPartTypeFilters().Length) 
        {
            filterTypeIndex = 0;
        }
        DeselectAllNodes();
        RefreshFilterText();
        FilterDisplayScrollList();
    }

    public void FilterScrollList()
    {
        // Class first, then type; each step narrows filteredScrollList in place.
        FilterListByClass();
        FilterListByType();
    }

    public void FilterDisplayScrollList() 
    {
        if (selectedType == 0)
        {
            FilterScrollInventoryList();
        }
        else 
        {
            FilterCraftableScrollList();
        }
    }

    public void FilterListByClass()
    {
        List<AccountItemObj> newList = new List<AccountItemObj>();

        // AxieClass.None leaves the list unchanged. Otherwise every scroll must carry Part
        // metadata for a known part, because both lookups are dereferenced directly.
        AxieClass filteredClass = AxieDatabaseHelper.GetPartClassFilterValue(filterClassIndex);
        if (!filteredClass.Equals(AxieClass.None))
        {
            foreach (AccountItemObj accountItemObj in filteredScrollList)
            {
                AccountItemMetadataObj metadataObj = accountItemObj.ItemMetadatas.GetMetadataByName(ItemMetadataName.Part.ToString());
                PartBase partObj = AxieDatabaseHelper.GetPartBase(metadataObj.value);
                AxieClass partClass = partObj.partClass;
                if (filteredClass.Equals(partClass))
                {
                    newList.Add(accountItemObj);
                }
            }
            filteredScrollList = newList;
        }
    }

    public void FilterListByType()
    {
        List<AccountItemObj> newList = new List<AccountItemObj>();

        PartType filteredType = AxieDatabaseHelper.GetPartTypeFilterValue(filterTypeIndex);
        // Whether the type filter applies is decided by index 0 and not by the looked-up value, so
        // index 0 always passes the list through unchanged.
        if (filterTypeIndex > 0)
        {
            foreach (AccountItemObj accountItemObj in filteredScrollList)
            {
                AccountItemMetadataObj metadataObj = accountItemObj.ItemMetadatas.GetMetadataByName(ItemMetadataName.Part.ToString());
                PartBase partObj = AxieDatabaseHelper.GetPartBase(metadataObj.value);
                PartType partType = partObj.partType;
                if (partType.Equals(filteredType))
                {
                    newList.Add(accountItemObj);
                }
            }
            filteredScrollList = newList;
        }
    }

    public void ForceScrollLayout()
    {
        // Disables the skill layout group, forces a canvas update, recomputes the size fitter and
        // the group vertically, then re-enables the group.
        skillLayoutGroup.enabled = false;
        Canvas.ForceUpdateCanvases();
        skillContentSizeFitter.SetLayoutVertical();
        skillContentSizeFitter.SetLayoutHorizontal();
        skillLayoutGroup.SetLayoutVertical();
        skillLayoutGroup.enabled = true;
    }

    public void ForceContentCalculate()
    {
        // The horizontal counterpart for the main list's layout group and size fitter.
        layoutGroup.enabled = false;
        Canvas.ForceUpdateCanvases();
        contentSizeFitter.SetLayoutHorizontal();
        layoutGroup.SetLayoutHorizontal();
        layoutGroup.enabled = true;
    }

    public void DisplayMergeScrollInfoImage() 
    {
        // Uses the season scroll type as the file name when AxieFormulaHelper has an instance and
        // returns a non-empty value, and otherwise the default image. ".png" is appended when it
        // is missing, ignoring case, so "X" becomes "X.png".
        string scrollType = AxieFormulaHelper.instance != null ? AxieFormulaHelper.GetSeasonScrollType() : null;
        string fileName = String.IsNullOrEmpty(scrollType) ? DefaultScrollInfoImageName : scrollType;
        if (!fileName.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
        {
            fileName += ".png";
        }
        infoPanelController.DisplayInfoPanel(fileName);
    }

    /// <summary>
    /// One grid cell: IsEmpty marks padding, IsCraft uses ItemBase, and otherwise Scroll holds the
    /// owned scroll.
    /// </summary>
    private sealed class ScrollForgeDisplayItem
    {
        public bool IsCraft;
        public bool IsEmpty;
        public AccountItemObj Scroll;
        public ItemBaseObj ItemBase;
    }

    /// <summary>
    /// Sort key pairing a scroll base with its class order and its position in the database list.
    /// </summary>
    private sealed class ScrollForgeScrollBaseSortItem
    {
        public ScrollBaseObj ScrollBase;
        public int OriginalIndex;
        public int ClassSortOrder;
    }
}
