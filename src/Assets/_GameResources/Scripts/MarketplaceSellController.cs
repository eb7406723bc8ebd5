/*
 * Runs the lobby marketplace sell screen, which has two tabs. The Sell tab shows the account's
 * listable items in a virtualized grid; picking one fills a details panel and chooses which action
 * button to show. The Listing tab shows the account's marketplace items. Each list, relist,
 * collect and unequip action first asks for confirmation. It then claims a shared mutation request
 * key on the lobby controller and calls APIHelper with a callback, and that callback reads its
 * response field from APIHelper.instance. On success the local marketplace list is patched and
 * account items are fetched again. The lobby is then re-rendered or marked dirty, depending on
 * which panel is active.
 */
using DarkTonic.MasterAudio;
using Spine.Unity.Examples;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using Newtonsoft.Json;
using UnityEngine.UI;
using TMPro;
using Spine.Unity;
using UnityEngine.Playables;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using UnityStandardAssets.ImageEffects;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using System.Linq;
using ZXing;
using ZXing.QrCode;
using UnityEngine.Android;

/// <summary>
/// Grid cells are bound by index from displayedListableItemList and marketplaceItemList. The
/// selected item fields and selectedPrice are shared between selection, the price buttons and the
/// list request.
/// </summary>
public class MarketplaceSellController : MonoBehaviour {
    /// <summary>
    /// Claimed in RefreshListingData and released as the first step of the marketplace items
    /// callback, whatever the result.
    /// </summary>
    private const string MarketplaceSellRefreshRequestKey = "marketplace.sell.refresh";
    /// <summary>
    /// List, relist, collect sales, collect return and unequip all claim this one key and return
    /// early when the claim fails. Each response callback releases it on both success and failure.
    /// </summary>
    private const string MarketplaceSellMutationRequestKey = "marketplace.sell.mutation";
    /// <summary>
    /// Held only while a bid history fetch is in flight; both branches of its callback release it.
    /// </summary>
    private const string MarketplaceSellBidHistoryRequestKey = "marketplace.sell.bid-history";

    /// <summary>
    /// Root panel holding both tabs, animated in and out through LobbyUiTransitionUtility.
    /// </summary>
    public GameObject marketplaceSellMainPanel;
    public GameObject marketplaceSellPanel;
    public GameObject marketplaceListingPanel;

    public AxieLobbyController lobbyController;
    public ObtainedController obtainedController;
    public ConfirmationController confirmationController;
    public MarketplaceBidHistoryController marketplaceBidHistoryController;

    /// <summary>
    /// Tracks each listing cell controller that has been bound, with no duplicates. It is reset
    /// whenever the listing grid is cleared or rebuilt.
    /// </summary>
    public List<MarketplaceListingItemNodeController> marketplaceListingItemNodeControllers;
    /// <summary>
    /// Tracks each sell cell controller that has been bound, with no duplicates. It is reset by
    /// RemoveAllNodes and InitializeListableItemList.
    /// </summary>
    public List<MarketplaceSellItemNodeController> marketplaceSellItemNodeControllers;
    /// <summary>
    /// The filtered listable items followed by EXTRA_QUANTITY null entries. Entry i feeds grid cell
    /// i in BindSellCell, and a null entry gives an empty slot.
    /// </summary>
    private readonly List<AccountItemObj> displayedListableItemList = new List<AccountItemObj>();

    /// <summary>
    /// Non-null account items with quantity above zero, taken from the session. RemoveAllNodes sets
    /// it to null until InitializeListableItemList rebuilds it.
    /// </summary>
    public List<AccountItemObj> listableItemList;
    /// <summary>
    /// The account's marketplace items. A successful fetch replaces the whole list, and local
    /// mutations patch it by id through the upsert and remove helpers.
    /// </summary>
    public List<MarketplaceItemObj> marketplaceItemList;

    /// <summary>
    /// Count of null padding entries appended after the filtered items. For example, 5 matching
    /// items give a grid of 35 cells, and the last 30 are empty slots.
    /// </summary>
    public static int EXTRA_QUANTITY = 30;
    /// <summary>
    /// Written by RefreshListingData and read in the marketplace items callback to decide whether a
    /// failed fetch shows the error panel.
    /// </summary>
    private bool showErrorOnListingRefresh = true;
    private VirtualizedGridView sellGridView;
    private VirtualizedGridView listingGridView;

    /// <summary>
    /// The current Sell tab selection. It is cleared by deselection, filtering and RemoveAllNodes,
    /// and read by RefreshButton, ListItem and RemoveEquip.
    /// </summary>
    public AccountItemObj selectedAccountItemRef;
    public ItemBaseObj selectedItemBaseRef;
    /// <summary>
    /// The marketplace item targeted by relist, collect and bid history. Each of those actions
    /// overwrites it, and their callbacks read it back.
    /// </summary>
    public MarketplaceItemObj selectedMarketplaceItemRef;

    public int selectedModeIndex;
    /// <summary>
    /// Filter category index; 0 shows every item, and any other value keeps only items whose type
    /// index matches.
    /// </summary>
    public int selectedIndex;
    /// <summary>
    /// Set to the item's base price on selection, then changed by AddPrice and MinusPrice. ListItem
    /// sends it as the listing price.
    /// </summary>
    public int selectedPrice;
    /// <summary>
    /// listingCount is the number of on-sale items and maxListing is the wallet's list limit. Both
    /// are refreshed by UpdateMaxListing, and RefreshButton checks them before anything else.
    /// </summary>
    public int listingCount;
    public int maxListing;
    /// <summary>
    /// Tells the marketplace items callback whether to switch to the Listing tab after rendering.
    /// </summary>
    private bool openListingPanelAfterRefresh;

    public GameObject detailsPanel;
    public GameObject marketplaceSellItemContentRoot;
    public ScrollRect scrollRect;
    public Image itemBorder;
    public Image itemImage;
    public TextMeshProUGUI itemRankNameText;
    public TextMeshProUGUI itemNameText;
    public TextMeshProUGUI itemQuantityText;

    public GameObject statGroupRoot;
    public MarketplaceManaCoreStatsView manaStatsView;
    public GameObject[] statRoots;
    public TextMeshProUGUI[] statNameTexts;
    public TextMeshProUGUI[] statValueTexts;
    public Image[] statImages;

    public GameObject metaStatGroupRoot;
    public List<GameObject> traitRoots;
    public List<Image> traitBorderImages;
    public List<TextMeshProUGUI> traitTypeTexts;
    public List<TextMeshProUGUI> traitValueTexts;

    public List<GameObject> specialRoots;
    public List<Image> specialBorderImages;
    public List<TextMeshProUGUI> specialTypeTexts;
    public List<TextMeshProUGUI> specialValueTexts;

    public GameObject skillRoot;
    public TextMeshProUGUI skillPartNameText;
    public GameObject skillResourceRoot;
    public Image skillResourceImage;
    public TextMeshProUGUI skillResourceText;
    public GameObject[] skillRoots;
    public TextMeshProUGUI[] skillTypeTexts;
    public TextMeshProUGUI[] skillDescTexts;

    public LayoutGroup layoutGroup;
    public ContentSizeFitter contentSizeFitter;
    public CanvasGroup sellButtonGroup;
    public GameObject sellButton;
    public GameObject unequipButton;
    public GameObject priceGroup;
    public TextMeshProUGUI sellButtonText;
    public TextMeshProUGUI priceText;
    public GameObject minusPriceButton;
    public GameObject addPriceButton;
    public TextMeshProUGUI maxListingText;

    public Color baseColor;
    public Color specialColor;

    public Sprite baseBorder;
    public Sprite specialBorder;

    /// <summary>
    /// May be left empty in the inspector; ResolveSkillResourceSprites loads and caches them the
    /// first time a skill requirement is shown.
    /// </summary>
    public Sprite moonSprite;
    public Sprite sunSprite;
    public Sprite starSprite;

    /// <summary>
    /// Focused and unfocused tab visuals, toggled as a pair by SwitchToSellTab and
    /// SwitchToListingTab.
    /// </summary>
    public GameObject sellFocusedObject;
    public GameObject listingFocusedObject;
    public GameObject sellUnfocusedObject;
    public GameObject listingUnfocusedObject;

    /// <summary>
    /// Paired by index with the filter categories; SelectFilterIndex turns on the focused object
    /// only at the selected index.
    /// </summary>
    public GameObject[] filterCategoryFocusedObjects;
    public GameObject[] filterCategoryUnfocusedObjects;
    
    public GameObject marketplaceSellItemNodePrefab;
    public GameObject marketplaceListingItemContentRoot;
    public ScrollRect listingScrollRect;
    public GameObject marketplaceListingItemNodePrefab;

    public void DisplayMarketplaceSellMainPanel() {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        LobbyUiTransitionUtility.Show(this.marketplaceSellMainPanel);
    }

    /// <summary>
    /// Plays the click sound and then goes through HideMarketplaceSellMainPanel, which hides the
    /// panel with no sound.
    /// </summary>
    public void CloseMarketplaceSellMainPanel() {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        this.HideMarketplaceSellMainPanel();
    }

    public void HideMarketplaceSellMainPanel() {
        LobbyUiTransitionUtility.Hide(this.marketplaceSellMainPanel);
    }

    /// <summary>
    /// Rebuilds the sell inventory, which clears the grid, refills the item list and shows the Sell
    /// tab. It then recomputes the listing count text.
    /// </summary>
    public void InitializeMarketplaceSell() {
        selectedModeIndex = 0;

        this.InitializeSellInventory();

        this.UpdateMaxListing();
    }

    /// <summary>
    /// Passes true on to the overload, so a failed refresh shows an error panel.
    /// </summary>
    public void InitializeListing() {
        InitializeListing(true);
    }

    /// <summary>
    /// Shows the Listing tab at once. If a list is cached it renders that while the fetch runs;
    /// otherwise it clears the grid. The refresh is started without asking to open the panel
    /// afterwards. RefreshListingData stores both flags before claiming its key, so a call whose
    /// claim fails still changes what a pending callback will do.
    /// </summary>
    public void InitializeListing(bool showErrorOnRefresh = true) {
        this.SwitchToListingTab();
        if (this.marketplaceItemList != null) {
            RenderMarketplaceItemList(false);
        } else {
            this.RemoveAllListingNodes();
        }
        RefreshListingData(showErrorOnRefresh, false);
    }

    /// <summary>
    /// Releases the refresh key before checking the result. A resultCode of "0" means success: the
    /// list is replaced and re-rendered. On failure the error appears only if this refresh asked
    /// for it, with an empty message when the response is null.
    /// </summary>
    public void CheckGetItemsByAccountResponseAndInitializeMarketplaceItemList() {
        lobbyController.EndInlineRequest(MarketplaceSellRefreshRequestKey);

        if (APIHelper.instance.getMarketplaceItemsResponse != null && APIHelper.instance.getMarketplaceItemsResponse.resultCode.Equals("0")) {
            marketplaceItemList = APIHelper.instance.getMarketplaceItemsResponse.data;
            RenderMarketplaceItemList(openListingPanelAfterRefresh);
        } else {
            if (showErrorOnListingRefresh) {
                lobbyController.DisplayErrorPanel(APIHelper.instance.getMarketplaceItemsResponse?.resultMessage ?? string.Empty, false);
            }
        }
    }

    /// <summary>
    /// Switches tabs instantly and does not use the animated show.
    /// </summary>
    public void DisplayListingPanel() {
        this.SwitchToListingTab();
    }

    public void HideListingPanel() {
        LobbyUiTransitionUtility.Hide(this.marketplaceListingPanel);
    }

    public void DisplaySellPanel() {
        this.SwitchToSellTab();
    }

    public void HideSellPanel() {
        LobbyUiTransitionUtility.Hide(this.marketplaceSellPanel);
    }

    /// <summary>
    /// Order matters: RemoveAllNodes nulls listableItemList, and InitializeListableItemList
    /// rebuilds it before the Sell tab is shown.
    /// </summary>
    public void InitializeSellInventory() {
        this.RemoveAllNodes();
        this.InitializeListableItemList();
        this.DisplaySellPanel();
    }

    /// <summary>
    /// For example, 3 on-sale items and a list limit of 5 show "3/5". A limit of 0 or less shows
    /// "N/A", and RefreshButton then shows "NO LISTING".
    /// </summary>
    public void UpdateMaxListing() {
        listingCount = AxieSessionHelper.GetOnSaleItemList().Count;
        maxListing = AxieSessionHelper.GetAccountWallet().listLimit;

        if(maxListing > 0) {
            maxListingText.text = listingCount.ToString() + "/" + maxListing.ToString();
        } else {
            maxListingText.text = "N/A";
        }
    }

    /// <summary>
    /// Clears every grid cell and starts a new controller list; cells bound later add themselves
    /// back.
    /// </summary>
    public void RemoveAllListingNodes() {
        GetListingGridView().ClearItems();
        marketplaceListingItemNodeControllers = new List<MarketplaceListingItemNodeController>();
    }

    /// <summary>
    /// Resets the Sell tab state: grid cells, filtered entries, selection, source list and tracked
    /// controllers. It also hides the details panel.
    /// </summary>
    public void RemoveAllNodes() {
        GetSellGridView().ClearItems();
        displayedListableItemList.Clear();
        selectedAccountItemRef = null;
        selectedItemBaseRef = null;
        listableItemList = null;
        marketplaceSellItemNodeControllers = new List<MarketplaceSellItemNodeController>();

        detailsPanel.SetActive(false);
    }

    /// <summary>
    /// Keeps only non-null items whose quantity is above zero, then applies the current filter
    /// again. That also clears the selection and sets the grid's item count.
    /// </summary>
    public void InitializeListableItemList() {
        List<AccountItemObj> accountItemObjList = AxieSessionHelper.GetListableItemList();
        this.listableItemList = new List<AccountItemObj>();
        this.marketplaceSellItemNodeControllers = new List<MarketplaceSellItemNodeController>();

        for (int i = 0; i < accountItemObjList.Count; i++) {
            AccountItemObj accountItemObj = accountItemObjList[i];
            if(accountItemObj != null && accountItemObj.quantity > 0) {
                this.listableItemList.Add(accountItemObj);
            }
        }

        this.SelectFilterIndex(this.selectedIndex);
    }

    /// <summary>
    /// Only sets the grid's item count; the grid fills visible cells through BindListingCell. A
    /// null list gives zero cells.
    /// </summary>
    public void InitializeMarketplaceItemList() {
        marketplaceListingItemNodeControllers = new List<MarketplaceListingItemNodeController>();

        if (this.marketplaceItemList == null) {
            GetListingGridView().SetItemCount(0);
        } else {
            GetListingGridView().SetItemCount(this.marketplaceItemList.Count);
        }
    }

    /// <summary>
    /// The selection refs are cleared before the visible cells are refreshed, so IsSelectedSellItem
    /// returns false for every cell and each highlight is dropped.
    /// </summary>
    public void DeselectAllNodes() {
        this.selectedAccountItemRef = null;
        this.selectedItemBaseRef = null;
        RefreshVisibleSellNodes();
        this.HideDetails();
    }

    /// <summary>
    /// Scrolls the sell grid back to its start.
    /// </summary>
    public void ForceScrollRectMax() {
        GetSellGridView().ScrollToStart();
    }

    /// <summary>
    /// Checks run in this order: listing limit, then on-sale state, then type-specific equip and
    /// grade rules. For example, with maxListing 5 and listingCount 5, even an equipped item shows
    /// "MAXED LISTING" rather than the unequip button. A type that matches no branch hides the
    /// price group, the sell button and the unequip button.
    /// </summary>
    public void RefreshButton(AccountItemObj accountItem) {
        if(maxListing <= 0) {
            ShowDisabledSellButton("NO LISTING");
        } else if(listingCount >= maxListing) {
            ShowDisabledSellButton("MAXED LISTING");
        } else {
            string type = accountItem.ItemBase.type;
            if (accountItem.IsOnSale()) {
                ShowDisabledSellButton("ON SALE");
            } else {
                // Primal cores are matched by substring of the type, while the other types use
                // exact equality.
                if (type.Contains(ItemBaseType.PrimalCore.ToString())) {
                    if(AxieSessionHelper.IsPrimalCoreBeingUsed(accountItem.id)) {
                        ShowUnequipButton();
                    } else if (accountItem.ItemMetadatas.GetMetadataByName(ItemMetadataName.Grade.ToString()) != null && accountItem.ItemMetadatas.GetMetadataByName(ItemMetadataName.Grade.ToString()).factor > 0) {
                        ShowDisabledSellButton("NEEDS RESET");
                    } else {
                        ShowListButton();
                    }
                } else if (type.Equals(ItemBaseType.MetaCrystal.ToString())) {
                    if (AxieSessionHelper.IsMetaCrystalBeingUsed(accountItem.id)) {
                        ShowUnequipButton();
                    } else {
                        ShowListButton();
                    }
                } else if (type.Equals(ItemBaseType.ManaCore.ToString())) {
                    if (AxieSessionHelper.IsManaCoreBeingUsed(accountItem.id)) {
                        ShowUnequipButton();
                    } else if (GetManaCoreGrade(accountItem) > 0) {
                        ShowDisabledSellButton("NEEDS RESET");
                    } else {
                        ShowListButton();
                    }
                } else if (type.Equals(ItemBaseType.MorphScroll.ToString())) {
                    ShowListButton();
                } else {
                    priceGroup.SetActive(false);
                    sellButton.SetActive(false);
                    unequipButton.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Keeps the sell button visible with a status label but dims it to 0.8 alpha and blocks
    /// clicks. The price controls and the unequip button are hidden.
    /// </summary>
    private void ShowDisabledSellButton(string buttonLabel) {
        priceGroup.SetActive(false);
        sellButtonText.text = buttonLabel;
        sellButtonGroup.alpha = 0.8f;
        sellButtonGroup.interactable = false;
        sellButton.SetActive(true);
        unequipButton.SetActive(false);
    }

    /// <summary>
    /// Shows the current selectedPrice, so the price set on selection is displayed as soon as the
    /// button becomes active.
    /// </summary>
    private void ShowListButton() {
        priceText.text = selectedPrice.ToString();
        priceGroup.SetActive(true);
        sellButtonText.text = "LIST";
        sellButtonGroup.alpha = 1;
        sellButtonGroup.interactable = true;
        sellButton.SetActive(true);
        unequipButton.SetActive(false);
    }

    /// <summary>
    /// Only the unequip button stays visible; the sell group is also made non-interactable.
    /// </summary>
    private void ShowUnequipButton() {
        priceGroup.SetActive(false);
        sellButtonGroup.alpha = 1;
        sellButtonGroup.interactable = false;
        sellButton.SetActive(false);
        unequipButton.SetActive(true);
    }

    /// <summary>
    /// Relists selectedMarketplaceItemRef, so that field must already point at the item before the
    /// confirmation is accepted.
    /// </summary>
    public void AttemptRelistItem() {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        confirmationController.GetConfirmation("Relist item for sale?", () => {
            this.RelistItem();
        }, null);
    }

    /// <summary>
    /// With no busy target given, the sell button shows "Relisting...". The request sends the
    /// wallet id and the selected marketplace item id. The mutation key claimed here is released in
    /// CheckRelistItemResponseAndRefresh.
    /// </summary>
    public void RelistItem(InlineBusyTarget busyTarget = null) {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        if (busyTarget == null) {
            busyTarget = LobbyBusyButtonUtility.Prepare(sellButtonGroup, "Relisting...", sellButtonText);
        }
        if (!lobbyController.TryBeginInlineRequest(MarketplaceSellMutationRequestKey, busyTarget)) {
            return;
        }

        GenericMarketplaceItemRequest genericMarketplaceItemRequest = new GenericMarketplaceItemRequest();
        GenericMarketplaceItemRequestData genericMarketplaceItemRequestData = new GenericMarketplaceItemRequestData(AxieSessionHelper.GetAccountWallet().id, selectedMarketplaceItemRef.id);
        genericMarketplaceItemRequest.data = genericMarketplaceItemRequestData;

        APIHelper.RelistItem(genericMarketplaceItemRequest, this.CheckRelistItemResponseAndRefresh);
    }

    /// <summary>
    /// The confirmation text includes the current selectedPrice, which is the same value ListItem
    /// sends.
    /// </summary>
    public void AttemptListItem() {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        confirmationController.GetConfirmation("List item for " + selectedPrice.ToString() + " Rainbow Gems?", () => {
            this.ListItem();
        }, null);
    }

    /// <summary>
    /// Lists the selected account item's full available quantity at selectedPrice, sent together
    /// with the wallet id. The key is released in the response callback or in the account refetch
    /// that follows a success.
    /// </summary>
    public void ListItem(InlineBusyTarget busyTarget = null) {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        if (busyTarget == null) {
            busyTarget = LobbyBusyButtonUtility.Prepare(sellButtonGroup, "Listing...", sellButtonText);
        }
        if (!lobbyController.TryBeginInlineRequest(MarketplaceSellMutationRequestKey, busyTarget)) {
            return;
        }

        ListItemRequest listItemRequest = new ListItemRequest();
        ListItemRequestData listItemRequestData = new ListItemRequestData(AxieSessionHelper.GetAccountWallet().id, selectedAccountItemRef.id, selectedPrice, selectedAccountItemRef.GetAvailableQuantity());
        listItemRequest.data = listItemRequestData;

        APIHelper.ListItem(listItemRequest, this.CheckListItemResponseAndRefresh);
    }

    /// <summary>
    /// On success the returned item is put into the local list. The list is re-rendered if the
    /// Listing tab is visible; otherwise the marketplace scope is marked dirty. A silent listing
    /// refresh follows, then the key is released and the item is shown in the obtained panel.
    /// Unlike listing, this path does not fetch account items again.
    /// </summary>
    public void CheckRelistItemResponseAndRefresh() {
        if (APIHelper.instance.relistItemResponse != null && APIHelper.instance.relistItemResponse.resultCode.Equals("0")) {
            MarketplaceItemObj listedMarketplaceItem = APIHelper.instance.relistItemResponse.data != null
                ? APIHelper.instance.relistItemResponse.data.marketplaceItem
                : null;
            UpsertMarketplaceItemLocal(listedMarketplaceItem);
            if (marketplaceListingPanel.activeSelf) {
                RenderMarketplaceItemList(true);
            } else {
                lobbyController.MarkDirty(LobbyUiScope.Marketplace);
            }
            RefreshListingData(false, false);
            lobbyController.EndInlineRequest(MarketplaceSellMutationRequestKey);
            obtainedController.SetMarketplaceItemSale(APIHelper.instance.relistItemResponse.data.marketplaceItem);
            obtainedController.DisplayObtainedPanel();
        } else {
            // The key is released before the error is shown, so the user can retry at once.
            lobbyController.EndInlineRequest(MarketplaceSellMutationRequestKey);
            lobbyController.DisplayErrorPanel(APIHelper.instance.relistItemResponse.resultMessage, false);
        }
    }

    /// <summary>
    /// On success the new item is put into the local list. Account items are then fetched again
    /// because listing takes quantity out of the inventory. The listing refresh, header refresh and
    /// obtained panel run in the completion callback, after the key has been released.
    /// </summary>
    public void CheckListItemResponseAndRefresh() {
        if (APIHelper.instance.listItemResponse != null && APIHelper.instance.listItemResponse.resultCode.Equals("0")) {
            MarketplaceItemObj listedMarketplaceItem = APIHelper.instance.listItemResponse.data != null
                ? APIHelper.instance.listItemResponse.data.marketplaceItem
                : null;
            UpsertMarketplaceItemLocal(listedMarketplaceItem);
            this.RefreshAccountItemsAfterMarketplaceMutation(() => {
                RefreshListingData(false, false);
                lobbyController.RefreshUi(LobbyUiScope.Header);
                obtainedController.SetMarketplaceItemSale(APIHelper.instance.listItemResponse.data.marketplaceItem);
                obtainedController.DisplayObtainedPanel();
            });
        } else {
            lobbyController.EndInlineRequest(MarketplaceSellMutationRequestKey);
            lobbyController.DisplayErrorPanel(APIHelper.instance.listItemResponse.resultMessage, false);
        }
    }

    /// <summary>
    /// Stores the target before asking for confirmation, and passes the caller's busy target
    /// through so that control shows the busy state during the request.
    /// </summary>
    public void RelistMarketplaceItem(MarketplaceItemObj marketplaceItemRef, InlineBusyTarget busyTarget = null) {
        this.selectedMarketplaceItemRef = marketplaceItemRef;
        MasterAudio.PlaySoundAndForget("ButtonClick");

        confirmationController.GetConfirmation("Relist item for sale?", () => {
            this.RelistItem(busyTarget);
        }, null);
    }

    /// <summary>
    /// Acts only when the item is ONGOING and the current Unix time has reached endDate. For
    /// example, with endDate 1000 and a current time of 999, nothing happens and the user gets no
    /// feedback. A latest bid with a non-empty id leads to collecting sales; otherwise the item is
    /// returned.
    /// </summary>
    public void CollectMarketplaceItem(MarketplaceItemObj marketplaceItemRef, InlineBusyTarget busyTarget = null) {
        long currentTimestamp = DateUtil.GetCurrentUnixTimestamp();
        long endTimestamp = marketplaceItemRef.endDate;

        if (marketplaceItemRef.status == (int)MarketplaceItemStatus.ONGOING && (currentTimestamp >= endTimestamp)) {
            if(marketplaceItemRef.latestBid != null && marketplaceItemRef.latestBid.id != null && !marketplaceItemRef.latestBid.id.Equals("")) {
                this.CollectMarketplaceItemSales(marketplaceItemRef, busyTarget);
            } else {
                this.CollectMarketplaceItemReturn(marketplaceItemRef, busyTarget);
            }
        }
    }

    /// <summary>
    /// The target is stored before the key is claimed, so the callback can remove it from the local
    /// list. No default busy target is prepared here, so the caller's target, or none, is passed
    /// on.
    /// </summary>
    public void CollectMarketplaceItemSales(MarketplaceItemObj marketplaceItemRef, InlineBusyTarget busyTarget = null) {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        this.selectedMarketplaceItemRef = marketplaceItemRef;
        if (!lobbyController.TryBeginInlineRequest(MarketplaceSellMutationRequestKey, busyTarget)) {
            return;
        }

        GenericMarketplaceItemRequest genericMarketplaceItemRequest = new GenericMarketplaceItemRequest();
        GenericMarketplaceItemRequestData genericMarketplaceItemRequestData = new GenericMarketplaceItemRequestData(AxieSessionHelper.GetAccountWallet().id, marketplaceItemRef.id);
        genericMarketplaceItemRequest.data = genericMarketplaceItemRequestData;

        APIHelper.CollectMarketplaceItemSales(genericMarketplaceItemRequest, this.CheckCollectMarketplaceItemSalesResponseAndRefresh);
    }

    /// <summary>
    /// On success the returned items and currencies are applied, the collected listing is removed
    /// by id, and account items are fetched again. The obtained panel then shows what was received.
    /// </summary>
    public void CheckCollectMarketplaceItemSalesResponseAndRefresh() {
        if (APIHelper.instance.collectMarketplaceItemSalesResponse != null && APIHelper.instance.collectMarketplaceItemSalesResponse.resultCode.Equals("0")) {
            LobbyMutationHelper.ApplyGenericItemResponse(APIHelper.instance.collectMarketplaceItemSalesResponse.data);
            RemoveMarketplaceItemLocal(selectedMarketplaceItemRef != null ? selectedMarketplaceItemRef.id : null);
            this.RefreshAccountItemsAfterMarketplaceMutation(() => {
                RefreshListingData(false, false);
                lobbyController.RefreshUi(LobbyUiScope.Header);
                obtainedController.SetObtainedList(APIHelper.instance.collectMarketplaceItemSalesResponse.data);
                obtainedController.DisplayObtainedPanel();
            });
        } else {
            lobbyController.EndInlineRequest(MarketplaceSellMutationRequestKey);
            lobbyController.DisplayErrorPanel(APIHelper.instance.collectMarketplaceItemSalesResponse.resultMessage, false);
        }
    }

    /// <summary>
    /// Same request shape as collecting sales, sent to the return endpoint for listings that ended
    /// with no bid.
    /// </summary>
    public void CollectMarketplaceItemReturn(MarketplaceItemObj marketplaceItemRef, InlineBusyTarget busyTarget = null) {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        this.selectedMarketplaceItemRef = marketplaceItemRef;
        if (!lobbyController.TryBeginInlineRequest(MarketplaceSellMutationRequestKey, busyTarget)) {
            return;
        }

        GenericMarketplaceItemRequest genericMarketplaceItemRequest = new GenericMarketplaceItemRequest();
        GenericMarketplaceItemRequestData genericMarketplaceItemRequestData = new GenericMarketplaceItemRequestData(AxieSessionHelper.GetAccountWallet().id, marketplaceItemRef.id);
        genericMarketplaceItemRequest.data = genericMarketplaceItemRequestData;

        APIHelper.CollectMarketplaceItemReturn(genericMarketplaceItemRequest, this.CheckCollectMarketplaceItemReturnResponseAndRefresh);
    }

    /// <summary>
    /// Mirrors the sales callback, using the return response for the applied data and for the
    /// obtained list.
    /// </summary>
    public void CheckCollectMarketplaceItemReturnResponseAndRefresh() {
        if (APIHelper.instance.collectMarketplaceItemReturnResponse != null && APIHelper.instance.collectMarketplaceItemReturnResponse.resultCode.Equals("0")) {
            LobbyMutationHelper.ApplyGenericItemResponse(APIHelper.instance.collectMarketplaceItemReturnResponse.data);
            RemoveMarketplaceItemLocal(selectedMarketplaceItemRef != null ? selectedMarketplaceItemRef.id : null);
            this.RefreshAccountItemsAfterMarketplaceMutation(() => {
                RefreshListingData(false, false);
                lobbyController.RefreshUi(LobbyUiScope.Header);
                obtainedController.SetObtainedList(APIHelper.instance.collectMarketplaceItemReturnResponse.data);
                obtainedController.DisplayObtainedPanel();
            });
        } else {
            lobbyController.EndInlineRequest(MarketplaceSellMutationRequestKey);
            lobbyController.DisplayErrorPanel(APIHelper.instance.collectMarketplaceItemReturnResponse.resultMessage, false);
        }
    }

    /// <summary>
    /// Deselects first, then fills the details for the new item and resets the price to the item's
    /// base price. The action button is chosen only after the stats are filled. A null item or item
    /// base leaves nothing selected and hides the details.
    /// </summary>
    public void SelectItem(AccountItemObj accountItem, ItemBaseObj itemBase) {
        DeselectAllNodes();

        if(accountItem != null && itemBase != null) {
            selectedAccountItemRef = accountItem;
            selectedItemBaseRef = itemBase;
            selectedPrice = itemBase.basePrice;
            itemBorder.sprite = AxieDatabaseHelper.GetItemRankSprite(itemBase.rank);

            // The quantity label shows a formatted grade for primal and mana cores, and the stack
            // quantity for every other type. A primal core with no positive grade factor shows an
            // empty label.
            if (itemBase.type.Equals(ItemBaseType.PrimalCore.ToString())) {
                AccountItemMetadataObj gradeMetadata = accountItem.ItemMetadatas.GetMetadataByName(ItemMetadataName.Grade.ToString());
                if (gradeMetadata != null && gradeMetadata.factor > 0) {
                    itemQuantityText.text = MarketplaceHelper.FormatGrade(Mathf.RoundToInt(gradeMetadata.factor));
                } else {
                    itemQuantityText.text = "";
                }
            } else if (itemBase.type.Equals(ItemBaseType.ManaCore.ToString())) {
                int manaGrade = GetManaCoreGrade(accountItem);
                itemQuantityText.text = MarketplaceHelper.FormatGrade(manaGrade);
            } else {
                itemQuantityText.text = accountItem.quantity.ToString();
            }

            itemRankNameText.text = AxieDatabaseHelper.GetItemRankName(itemBase.rank);
            itemImage.sprite = ResourceHelper.LoadItemSprite(selectedItemBaseRef.imageUrl);
            itemNameText.text = selectedItemBaseRef.name;
            ResetSkillDisplay();
            TryDisplayScrollSkill();
            if (manaStatsView != null) {
                manaStatsView.Clear();
            }

            // Every stat row is hidden first, so rows left over from an earlier selection do not
            // stay visible.
            for (int i = 0; i < statRoots.Length; i++) {
                statRoots[i].SetActive(false);
            }

            // Primal effects fill rows 0 to n-1, and an enchant, if present, goes in row n. For
            // example, two effects use rows 0 and 1, and the enchant uses row 2. Each row index
            // must lie within the stat arrays.
            int currentRowIndex = 0;
            if (itemBase.type.Equals(ItemBaseType.PrimalCore.ToString())) {
                PrimalCoreObj primalCoreObj = new PrimalCoreObj();
                primalCoreObj.ConvertFromAccountItem(accountItem);

                List<PrimalEffectBaseObj> primalEffectBaseObjList = primalCoreObj.GetPrimalEffectBases();
                for (int i = 0; i < primalEffectBaseObjList.Count; i++) {
                    currentRowIndex++;
                    PrimalEffectBaseObj primalEffectBaseObj = primalEffectBaseObjList[i];

                    PrimalEffectType primalEffectType = primalEffectBaseObj.GetEffectType();
                    float factor = primalEffectBaseObj.factor;

                    statNameTexts[i].text = PrimalCoreDescHelper.GetPrimalCoreDesc(primalEffectBaseObj.GetEffectType());
                    statImages[i].sprite = ResourceHelper.LoadEffectSprite(primalEffectType.ToString());
                    statValueTexts[i].text = string.Format(PrimalCoreDescHelper.GetPrimalEffectFactorFormat(primalEffectType), primalEffectBaseObj.factor);

                    statRoots[i].SetActive(true);
                }

                if(primalCoreObj.primalEnchantBase != null && StringUtil.IsNotBlank(primalCoreObj.primalEnchantBase.id)) {
                    PrimalEnchantBaseObj primalEnchantBaseObj = primalCoreObj.primalEnchantBase;

                    // Enum.Parse needs the enchant type string to name a PrimalEnchantType member
                    // exactly.
                    PrimalEnchantType primalEnchantType = (PrimalEnchantType)Enum.Parse(typeof(PrimalEnchantType), primalEnchantBaseObj.type);

                    int i = currentRowIndex;
                    statNameTexts[i].text = SkillDescHelper.GetEnchantTypeName(primalEnchantType);
                    statImages[i].sprite = ResourceHelper.LoadEnchantSprite(primalEnchantBaseObj.type.ToString());
                    statValueTexts[i].text = string.Format("{0}", primalEnchantBaseObj.factor);

                    statRoots[i].SetActive(true);
                }

                statGroupRoot.SetActive(true);
                metaStatGroupRoot.SetActive(false);
            } else if (itemBase.type.Equals(ItemBaseType.ManaCore.ToString())) {
                statGroupRoot.SetActive(false);
                metaStatGroupRoot.SetActive(false);
                if (manaStatsView != null) {
                    manaStatsView.Bind(accountItem);
                }
            } else if (itemBase.type.Equals(ItemBaseType.MorphScroll.ToString())) {
                statGroupRoot.SetActive(false);
                metaStatGroupRoot.SetActive(false);
            } else if (itemBase.type.Equals(ItemBaseType.MetaCrystal.ToString())) {
                statGroupRoot.SetActive(false);
                metaStatGroupRoot.SetActive(true);

                MetaObj metaObj = new MetaObj(accountItem);
                if (metaObj != null) {
                    MetaBaseObj metaBaseObj = metaObj.metaBaseObj;

                    // All trait and special rows are hidden before filling, and only indexes
                    // present in the item are turned back on.
                    for (int i = 0; i < traitRoots.Count; i++) {
                        traitRoots[i].SetActive(false);
                    }
                    for (int i = 0; i < specialRoots.Count; i++) {
                        specialRoots[i].SetActive(false);
                    }

                    if (metaObj.traits != null && metaObj.traits.Count > 0) {
                        for (int i = 0; i < metaObj.traits.Count; i++) {
                            MetaTraitObj traitObj = metaObj.traits[i];

                            MetaTraitType metaTraitType = traitObj.GetMetaTraitType();
                            MetaTraitBaseObj traitBaseObj = metaBaseObj.FindMetaTraitBase(metaTraitType);

                            traitTypeTexts[i].text = MetaDescHelper.GetMetaTraitName(metaTraitType);
                            traitTypeTexts[i].color = baseColor;
                            // Formats the description with the rolled factor and the trait base's
                            // minimum and maximum. Traits use the base color and border, while
                            // specials use the special color and border.
                            traitValueTexts[i].text = string.Format(MetaDescHelper.GetMetaTraitDesc(metaTraitType), traitObj.factor, traitBaseObj.minFactor, traitBaseObj.maxFactor);
                            traitValueTexts[i].color = baseColor;

                            traitBorderImages[i].sprite = baseBorder;

                            traitRoots[i].SetActive(true);
                        }
                    }

                    if (metaObj.specials != null && metaObj.specials.Count > 0) {
                        for (int i = 0; i < metaObj.specials.Count; i++) {
                            MetaTraitObj specialTraitObj = metaObj.specials[i];

                            MetaTraitType metaTraitType = specialTraitObj.GetMetaTraitType();
                            MetaTraitBaseObj traitBaseObj = metaBaseObj.FindMetaTraitBase(metaTraitType);

                            specialTypeTexts[i].text = MetaDescHelper.GetMetaTraitName(metaTraitType);
                            specialTypeTexts[i].color = specialColor;
                            specialValueTexts[i].text = string.Format(MetaDescHelper.GetMetaTraitDesc(metaTraitType), specialTraitObj.factor, traitBaseObj.minFactor, traitBaseObj.maxFactor);
                            specialValueTexts[i].color = specialColor;

                            specialBorderImages[i].sprite = specialBorder;

                            specialRoots[i].SetActive(true);
                        }
                    }
                } else {
                    this.HideDetails();
                }
            }

            // The button is refreshed before the panel is activated. Layout is then forced and the
            // visible cells are refreshed, so the highlight moves to the new selection.
            this.RefreshButton(accountItem);

            detailsPanel.SetActive(true);
            ForceContentCalculate();
            RefreshVisibleSellNodes();
        } else {
            // unselect item
            RefreshVisibleSellNodes();
            HideDetails();
        }
    }

    public void HideDetails() {
        if (manaStatsView != null) {
            manaStatsView.Clear();
        }
        detailsPanel.SetActive(false);
    }

    /// <summary>
    /// Rounds the grade factor. If that gives zero or less and the metadata value is present, it
    /// parses the value instead, then clamps the result to at least zero. For example, factor 2.6
    /// gives 3; factor 0 with value "3" gives 3; and value "abc" gives 0, because TryParse fails.
    /// </summary>
    private static int GetManaCoreGrade(AccountItemObj accountItem) {
        if (accountItem == null || accountItem.ItemMetadatas == null) {
            return 0;
        }

        AccountItemMetadataObj gradeMetadata = accountItem.ItemMetadatas.GetMetadataByName(ItemMetadataName.Grade.ToString());
        if (gradeMetadata == null) {
            return 0;
        }

        int grade = Mathf.RoundToInt(gradeMetadata.factor);
        if (grade <= 0 && !string.IsNullOrEmpty(gradeMetadata.value)) {
            int.TryParse(gradeMetadata.value, out grade);
        }

        return Mathf.Max(0, grade);
    }

    /// <summary>
    /// Resolves references first so any found by path are cleared too. Every field is null-checked,
    /// so a partly wired skill section does not throw.
    /// </summary>
    private void ResetSkillDisplay() {
        ResolveSkillReferences();

        if (skillRoot != null) {
            skillRoot.SetActive(false);
        }

        if (skillPartNameText != null) {
            skillPartNameText.text = "";
        }

        if (skillResourceText != null) {
            skillResourceText.text = "";
        }

        if (skillResourceRoot != null) {
            skillResourceRoot.SetActive(false);
        }

        if (skillResourceImage != null) {
            skillResourceImage.sprite = null;
            skillResourceImage.gameObject.SetActive(false);
        }

        if (skillRoots != null) {
            for (int i = 0; i < skillRoots.Length; i++) {
                if (skillRoots[i] != null) {
                    skillRoots[i].SetActive(false);
                }
            }
        }

        if (skillTypeTexts != null) {
            for (int i = 0; i < skillTypeTexts.Length; i++) {
                if (skillTypeTexts[i] != null) {
                    skillTypeTexts[i].text = "";
                }
            }
        }

        if (skillDescTexts != null) {
            for (int i = 0; i < skillDescTexts.Length; i++) {
                if (skillDescTexts[i] != null) {
                    skillDescTexts[i].text = "";
                }
            }
        }
    }

    /// <summary>
    /// Only morph scrolls show a skill. The Part metadata value is used as the part id to look up
    /// the skill. The section stays hidden unless at least one effect row is filled, and a missing
    /// root or skill data is logged as a warning.
    /// </summary>
    private void TryDisplayScrollSkill() {
        if (selectedItemBaseRef == null || !ItemBaseType.MorphScroll.ToString().Equals(selectedItemBaseRef.type)) {
            return;
        }

        ResolveSkillReferences();

        if (skillRoot == null) {
            Debug.LogWarning("MarketplaceSell skill display is missing SkillRoot reference.");
            return;
        }

        if (selectedAccountItemRef == null || selectedAccountItemRef.ItemMetadatas == null) {
            return;
        }

        AccountItemMetadataObj partMetadata = selectedAccountItemRef.ItemMetadatas.GetMetadataByName(ItemMetadataName.Part.ToString());
        if (partMetadata == null || string.IsNullOrEmpty(partMetadata.value)) {
            return;
        }

        PartBase partBase = AxieDatabaseHelper.GetPartBase(partMetadata.value);
        if (partBase == null) {
            return;
        }

        int displaySkillLevel;
        AxieSkillBase skillBase = this.GetDisplaySkillBase(partBase, out displaySkillLevel);
        if (skillBase == null) {
            Debug.LogWarning("MarketplaceSell skill display could not find skill data for " + partBase.partId + ".");
            return;
        }

        if (skillPartNameText != null) {
            skillPartNameText.text = partBase.partName + " (Level " + displaySkillLevel.ToString() + ")";
        }

        this.SetSkillRequirementDisplay(skillBase.GetSkillRequirement());

        if (!this.PopulateSkillEffectRows(skillBase)) {
            return;
        }

        skillRoot.SetActive(true);
    }

    /// <summary>
    /// Tries levels from the clamped maximum part level down to 1 and returns the first skill
    /// found. For example, with a maximum of 5, where levels 5 and 4 are missing and 3 exists, it
    /// returns the level 3 skill. The display level is the skill's own level when that is positive,
    /// otherwise 3.
    /// </summary>
    private AxieSkillBase GetDisplaySkillBase(PartBase partBase, out int displayLevel) {
        displayLevel = 0;

        if (partBase == null) {
            return null;
        }

        // Clamped to the range 1 to SUPPORTED_MAX_SKILL_LEVEL, so a zero or oversized database
        // value still gives at least one lookup.
        int maxPartLevel = Mathf.Clamp(AxieDatabaseHelper.GetMaxPartLevel(), 1, AxieFormulaHelper.SUPPORTED_MAX_SKILL_LEVEL);
        for (int i = maxPartLevel; i >= 1; i--) {
            AxieSkillBase skillBase = AxieDatabaseHelper.GetAxieSkillBase(partBase, i);
            if (skillBase != null) {
                displayLevel = skillBase.level > 0 ? skillBase.level : i;
                return skillBase;
            }
        }

        return null;
    }

    /// <summary>
    /// Fallback for empty inspector fields. It looks for a child named SkillRoot under the parent
    /// of statGroupRoot, or else of priceGroup, and then finds the title and row objects by path
    /// below it. Fields that are already set are kept.
    /// </summary>
    private void ResolveSkillReferences() {
        if (skillRoot == null) {
            Transform detailRoot = null;
            if (statGroupRoot != null && statGroupRoot.transform.parent != null) {
                detailRoot = statGroupRoot.transform.parent;
            } else if (priceGroup != null && priceGroup.transform.parent != null) {
                detailRoot = priceGroup.transform.parent;
            }

            if (detailRoot != null) {
                Transform skillTransform = detailRoot.Find("SkillRoot");
                if (skillTransform != null) {
                    skillRoot = skillTransform.gameObject;
                }
            }
        }

        if (skillRoot == null) {
            return;
        }

        if (skillPartNameText == null) {
            skillPartNameText = GetSkillComponent<TextMeshProUGUI>("Skill/TitleGroup/TextPartName");
        }

        if (skillResourceRoot == null) {
            skillResourceRoot = GetSkillGameObject("Skill/TitleGroup/Resource");
        }

        if (skillResourceImage == null) {
            skillResourceImage = GetSkillComponent<Image>("Skill/TitleGroup/Resource/Mask/Resources");
        }

        if (skillResourceText == null) {
            skillResourceText = GetSkillComponent<TextMeshProUGUI>("Skill/TitleGroup/Resource/Amount");
        }

        this.EnsureSkillRowReferences();
    }

    /// <summary>
    /// Makes sure each row array holds at least three entries. An array shorter than three is
    /// replaced, which drops its assigned entries. Empty slots are then filled from the paths
    /// Skill1 to Skill3.
    /// </summary>
    private void EnsureSkillRowReferences() {
        if (skillRoots == null || skillRoots.Length < 3) {
            skillRoots = new GameObject[3];
        }

        if (skillTypeTexts == null || skillTypeTexts.Length < 3) {
            skillTypeTexts = new TextMeshProUGUI[3];
        }

        if (skillDescTexts == null || skillDescTexts.Length < 3) {
            skillDescTexts = new TextMeshProUGUI[3];
        }

        for (int i = 0; i < 3; i++) {
            string skillPath = "Skill/SkillGroup/Skill" + (i + 1).ToString();

            if (skillRoots[i] == null) {
                skillRoots[i] = GetSkillGameObject(skillPath);
            }

            if (skillTypeTexts[i] == null) {
                skillTypeTexts[i] = GetSkillComponent<TextMeshProUGUI>(skillPath + "/TextSkillType");
            }

            if (skillDescTexts[i] == null) {
                skillDescTexts[i] = GetSkillComponent<TextMeshProUGUI>(skillPath + "/TextDesc");
            }
        }
    }

    /// <summary>
    /// Returns null when the root or the relative path is missing, so callers only need to
    /// null-check the result.
    /// </summary>
    private GameObject GetSkillGameObject(string path) {
        if (skillRoot == null) {
            return null;
        }

        Transform foundTransform = skillRoot.transform.Find(path);
        return foundTransform != null ? foundTransform.gameObject : null;
    }

    private T GetSkillComponent<T>(string path) where T : Component {
        GameObject foundObject = GetSkillGameObject(path);
        return foundObject != null ? foundObject.GetComponent<T>() : null;
    }

    /// <summary>
    /// Shows the first positive gem amount, checked in the order moon, star, sun, power. For
    /// example, [0, 2, 3, 0] shows the star sprite with "2", and the sun amount is ignored. If none
    /// is positive, or no resource controls exist, the resource display is hidden or left as it is.
    /// </summary>
    private void SetSkillRequirementDisplay(BoardModifier skillReq) {
        if (skillResourceRoot == null || skillResourceImage == null || skillResourceText == null || skillReq == null || skillReq.gemModifiers == null) {
            return;
        }

        ResolveSkillResourceSprites();

        Sprite requirementSprite = null;
        int requirementAmount = 0;
        if (skillReq.gemModifiers.Length > 0 && skillReq.gemModifiers[0] > 0) {
            requirementSprite = moonSprite;
            requirementAmount = skillReq.gemModifiers[0];
        } else if (skillReq.gemModifiers.Length > 1 && skillReq.gemModifiers[1] > 0) {
            requirementSprite = starSprite;
            requirementAmount = skillReq.gemModifiers[1];
        } else if (skillReq.gemModifiers.Length > 2 && skillReq.gemModifiers[2] > 0) {
            requirementSprite = sunSprite;
            requirementAmount = skillReq.gemModifiers[2];
        } else if (skillReq.gemModifiers.Length > 3 && skillReq.gemModifiers[3] > 0) {
            requirementSprite = LoadGemSprite(AxieGemType.Power);
            requirementAmount = skillReq.gemModifiers[3];
        }

        if (requirementSprite != null && requirementAmount > 0) {
            SetSkillRequirementDisplay(requirementSprite, requirementAmount.ToString());
        } else {
            skillResourceText.text = "";
            skillResourceImage.gameObject.SetActive(false);
            skillResourceRoot.SetActive(false);
        }
    }

    /// <summary>
    /// Loads only sprites that are unset, so inspector assignments win and loaded sprites are
    /// cached in the fields.
    /// </summary>
    private void ResolveSkillResourceSprites() {
        if (moonSprite == null) {
            moonSprite = LoadGemSprite(AxieGemType.Moon);
        }

        if (starSprite == null) {
            starSprite = LoadGemSprite(AxieGemType.Star);
        }

        if (sunSprite == null) {
            sunSprite = LoadGemSprite(AxieGemType.Sun);
        }
    }

    /// <summary>
    /// Tries ResourceHelper when its instance exists. Otherwise it loads the texture from Resources
    /// under "Gems/" plus the type name and builds a full-texture sprite with a centered pivot at
    /// 100 pixels per unit. The power sprite is not cached, so this runs on each request for it.
    /// </summary>
    private Sprite LoadGemSprite(AxieGemType gemType) {
        Sprite sprite = null;

        if (ResourceHelper.instance != null) {
            sprite = ResourceHelper.LoadGemSprite(gemType.ToString());
        }

        if (sprite != null) {
            return sprite;
        }

        Texture2D texture = Resources.Load<Texture2D>("Gems/" + gemType.ToString());
        if (texture == null) {
            return null;
        }

        Rect imageRect = new Rect(0, 0, texture.width, texture.height);
        return Sprite.Create(texture, imageRect, new Vector2(0.5f, 0.5f), 100);
    }

    /// <summary>
    /// A null sprite hides the image but still shows the resource root with the amount text.
    /// </summary>
    private void SetSkillRequirementDisplay(Sprite sprite, string amount) {
        skillResourceImage.sprite = sprite;
        skillResourceText.text = amount;
        skillResourceImage.gameObject.SetActive(sprite != null);
        skillResourceRoot.SetActive(true);
    }

    /// <summary>
    /// Row capacity is the shortest of the three row arrays. Active, passive and trigger effects
    /// fill rows in that order. For example, 2 active and 2 passive effects with capacity 3 give
    /// rows Active, Active, Passive, and the total of 4 triggers the warning. Returns true only if
    /// at least one row was filled.
    /// </summary>
    private bool PopulateSkillEffectRows(AxieSkillBase skillBase) {
        if (skillRoots == null || skillTypeTexts == null || skillDescTexts == null || skillBase == null) {
            return false;
        }

        int rowCapacity = Mathf.Min(skillRoots.Length, Mathf.Min(skillTypeTexts.Length, skillDescTexts.Length));
        int rowIndex = 0;
        int totalEffectCount = 0;

        this.AddActiveEffectRows(skillBase, ref rowIndex, rowCapacity, ref totalEffectCount);
        this.AddPassiveEffectRows(skillBase, ref rowIndex, rowCapacity, ref totalEffectCount);
        this.AddTriggerEffectRows(skillBase, ref rowIndex, rowCapacity, ref totalEffectCount);

        if (totalEffectCount > rowCapacity) {
            Debug.LogWarning("MarketplaceSell skill display has " + totalEffectCount.ToString() + " effects but only " + rowCapacity.ToString() + " rows for " + skillBase.skillName + ".");
        }

        return rowIndex > 0;
    }

    private void AddActiveEffectRows(AxieSkillBase skillBase, ref int rowIndex, int displayCount, ref int totalEffectCount) {
        if (skillBase.activeEffects == null) {
            return;
        }

        for (int i = 0; i < skillBase.activeEffects.Count; i++) {
            ActiveSkillEffectBase activeSkillEffectBase = skillBase.activeEffects[i];
            if (activeSkillEffectBase == null || activeSkillEffectBase.activeEffectType == ActiveSkillEffectType.None) {
                continue;
            }

            // Counted before the row is attempted, so effects whose text is empty or "None" still
            // add to the total used in the warning.
            totalEffectCount++;
            this.TrySetSkillEffectRow(ref rowIndex, displayCount, "Active", SkillDescHelper.GetActiveSkillDesc(activeSkillEffectBase.activeEffectType, activeSkillEffectBase.factor));
        }
    }

    private void AddPassiveEffectRows(AxieSkillBase skillBase, ref int rowIndex, int displayCount, ref int totalEffectCount) {
        if (skillBase.passiveEffects == null) {
            return;
        }

        for (int i = 0; i < skillBase.passiveEffects.Count; i++) {
            PassiveSkillEffectBase passiveSkillEffectBase = skillBase.passiveEffects[i];
            if (passiveSkillEffectBase == null || passiveSkillEffectBase.passiveEffectType == PassiveSkillEffectType.None) {
                continue;
            }

            totalEffectCount++;
            this.TrySetSkillEffectRow(ref rowIndex, displayCount, "Passive", SkillDescHelper.GetPassiveSkillDesc(passiveSkillEffectBase.passiveEffectType, passiveSkillEffectBase.factor));
        }
    }

    private void AddTriggerEffectRows(AxieSkillBase skillBase, ref int rowIndex, int displayCount, ref int totalEffectCount) {
        if (skillBase.triggerEffects == null) {
            return;
        }

        for (int i = 0; i < skillBase.triggerEffects.Count; i++) {
            TriggerSkillEffectBase triggerSkillEffectBase = skillBase.triggerEffects[i];
            // A trigger needs both an event type and an effect type; its text is the event
            // description followed by the effect description.
            if (triggerSkillEffectBase == null || triggerSkillEffectBase.triggerEventType == TriggerEventType.None || triggerSkillEffectBase.triggerEffectType == ActiveSkillEffectType.None) {
                continue;
            }

            totalEffectCount++;
            string triggerDesc = SkillDescHelper.GetTriggerSkillDesc(triggerSkillEffectBase.triggerEventType) + " " + SkillDescHelper.GetActiveSkillDesc(triggerSkillEffectBase.triggerEffectType, triggerSkillEffectBase.factor);
            this.TrySetSkillEffectRow(ref rowIndex, displayCount, "Trigger", triggerDesc);
        }
    }

    /// <summary>
    /// Skips without moving rowIndex when all rows are used or the text is empty or "None", so
    /// later effects can still take the free row.
    /// </summary>
    private void TrySetSkillEffectRow(ref int rowIndex, int displayCount, string skillType, string desc) {
        if (rowIndex >= displayCount || string.IsNullOrEmpty(desc) || desc.Equals("None")) {
            return;
        }

        if (skillRoots[rowIndex] != null) {
            skillRoots[rowIndex].SetActive(true);
        }

        if (skillTypeTexts[rowIndex] != null) {
            skillTypeTexts[rowIndex].text = skillType;
        }

        if (skillDescTexts[rowIndex] != null) {
            skillDescTexts[rowIndex].text = desc;
        }

        rowIndex++;
    }

    /// <summary>
    /// Turns the layout group off, forces a canvas update, and lays out the fitter and the group
    /// horizontally before turning the group back on. This way the details content gets its size in
    /// the same frame the texts change.
    /// </summary>
    public void ForceContentCalculate() {
        this.layoutGroup.enabled = false;
        Canvas.ForceUpdateCanvases();
        this.contentSizeFitter.SetLayoutHorizontal();
        this.layoutGroup.SetLayoutHorizontal();
        this.layoutGroup.enabled = true;
    }

    /// <summary>
    /// Deselects and refilters before updating the category visuals. The focused and unfocused
    /// arrays must be the same length; an index outside the range leaves every category unfocused.
    /// </summary>
    public void SelectFilterIndex(int index) {
        selectedIndex = index;
        DeselectAllNodes();
        FilterListBasedOnIndex();

        // SET ACTIVE OBJECT BASED ON SELECTION
        for (int i = 0; i < filterCategoryFocusedObjects.Length; i++) {
            if(index == i) {
                filterCategoryFocusedObjects[i].SetActive(true);
                filterCategoryUnfocusedObjects[i].SetActive(false);
            } else {
                filterCategoryFocusedObjects[i].SetActive(false);
                filterCategoryUnfocusedObjects[i].SetActive(true);
            }
        }
    }

    /// <summary>
    /// Index 0 keeps every non-null item; any other index keeps items whose type index equals it.
    /// For example, 10 listable items with 4 matches give 4 entries plus 30 padding nulls, so the
    /// grid has 34 cells. The selection is cleared again because cell indexes change.
    /// </summary>
    public void FilterListBasedOnIndex() {
        displayedListableItemList.Clear();

        if(this.listableItemList != null) {
            for (int i = 0; i < listableItemList.Count; i++) {
                AccountItemObj accountItemObj = listableItemList[i];
                if(accountItemObj != null) {
                    if (selectedIndex == 0 || AxieDatabaseHelper.GetListableItemTypeIndexByName(accountItemObj.ItemBase.type) == selectedIndex) {
                        displayedListableItemList.Add(accountItemObj);
                    }
                }
            }
        }

        for (int j = 0; j < MarketplaceSellController.EXTRA_QUANTITY; j++) {
            displayedListableItemList.Add(null);
        }

        selectedAccountItemRef = null;
        selectedItemBaseRef = null;

        GetSellGridView().SetItemCount(displayedListableItemList.Count);
    }

    /// <summary>
    /// Raises the price by the database's minimum step, with no upper limit.
    /// </summary>
    public void AddPrice() {
        int minPriceDelta = AxieDatabaseHelper.GetMinPriceDelta();
        int addedPrice = this.selectedPrice + minPriceDelta;
        this.selectedPrice = addedPrice;
        this.priceText.text = selectedPrice.ToString();
    }

    /// <summary>
    /// Lowers the price by one step only if the result stays at or above the base price. For
    /// example, with base 100, step 10 and price 105, the result would be 95, so the price stays
    /// 105. A selected item base is required.
    /// </summary>
    public void MinusPrice() {
        int basePrice = this.selectedItemBaseRef.basePrice;
        int minPriceDelta = AxieDatabaseHelper.GetMinPriceDelta();
        int minusPrice = this.selectedPrice - minPriceDelta;

        if(minusPrice >= basePrice) {
            this.selectedPrice = minusPrice;
        }

        this.priceText.text = selectedPrice.ToString();
    }

    /// <summary>
    /// The marketplace item is stored only after the bid history key is claimed, so a rejected call
    /// does not change the target. The callback passes that stored item to the popup.
    /// </summary>
    public void InitializeViewBids(MarketplaceItemObj marketplaceItem, InlineBusyTarget busyTarget = null) {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        if (!lobbyController.BeginPanelRefreshRequest(MarketplaceSellBidHistoryRequestKey, busyTarget)) {
            return;
        }

        this.selectedMarketplaceItemRef = marketplaceItem;
        APIHelper.GetBidsByItem(this.CheckGetBidsByAccountResponseAndInitializeBidHistory, marketplaceItem.id);
    }

    /// <summary>
    /// Both branches release the bid history key before showing the popup or the error.
    /// </summary>
    public void CheckGetBidsByAccountResponseAndInitializeBidHistory() {
        if (APIHelper.instance.getMarketplaceItemBidsResponse != null && APIHelper.instance.getMarketplaceItemBidsResponse.resultCode.Equals("0")) {
            lobbyController.EndInlineRequest(MarketplaceSellBidHistoryRequestKey);
            marketplaceBidHistoryController.DisplayPopup(APIHelper.instance.getMarketplaceItemBidsResponse.data, selectedMarketplaceItemRef);
        } else {
            lobbyController.EndInlineRequest(MarketplaceSellBidHistoryRequestKey);
            lobbyController.DisplayErrorPanel(APIHelper.instance.getMarketplaceItemBidsResponse?.resultMessage ?? string.Empty, false);
        }
    }

    public void AttemptRemoveEquip() {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        confirmationController.GetConfirmation("Unequip this from all Teams?", () => {
            this.RemoveEquip();
        }, null);
    }

    /// <summary>
    /// With no busy target given, the unequip button shows "Removing...". The request sends the
    /// wallet id and the selected account item id.
    /// </summary>
    public void RemoveEquip(InlineBusyTarget busyTarget = null) {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        if (busyTarget == null) {
            busyTarget = LobbyBusyButtonUtility.Prepare(unequipButton, "Removing...");
        }
        if (!lobbyController.TryBeginInlineRequest(MarketplaceSellMutationRequestKey, busyTarget)) {
            return;
        }
        GenericItemRequest genericItemRequest = new GenericItemRequest();
        GenericItemRequestData genericItemRequestData = new GenericItemRequestData(AxieSessionHelper.GetAccountWallet().id, selectedAccountItemRef.id);
        genericItemRequest.data = genericItemRequestData;

        APIHelper.RemoveEquip(genericItemRequest, this.CheckRemoveEquipResponseAndRefresh);
    }

    /// <summary>
    /// On success the response is applied without its item list, the selected item is marked as
    /// unequipped, and account items are fetched again. The header and team scopes are then
    /// refreshed together, and the obtained panel opens with its own title.
    /// </summary>
    public void CheckRemoveEquipResponseAndRefresh() {
        if (APIHelper.instance.removeEquipResponse != null && APIHelper.instance.removeEquipResponse.resultCode.Equals("0")) {
            LobbyMutationHelper.ApplyGenericItemResponseWithoutItems(APIHelper.instance.removeEquipResponse.data);
            LobbyMutationHelper.ApplyItemUnequipped(selectedAccountItemRef);
            this.RefreshAccountItemsAfterMarketplaceMutation(() => {
                lobbyController.RefreshUi(LobbyUiScope.Header | LobbyUiScope.Team);
                obtainedController.SetObtainedList(APIHelper.instance.removeEquipResponse.data);
                obtainedController.SetTitle("REMOVED FROM TEAMS");
                obtainedController.DisplayObtainedPanel();
            });
        } else {
            lobbyController.EndInlineRequest(MarketplaceSellMutationRequestKey);
            lobbyController.DisplayErrorPanel(APIHelper.instance.removeEquipResponse?.resultMessage ?? "Request failed", false);
        }
    }

    /// <summary>
    /// Both flags are stored for the callback before the refresh key is claimed. If the claim
    /// fails, no request is sent.
    /// </summary>
    private void RefreshListingData(bool showErrorOnFailure, bool openPanel) {
        this.showErrorOnListingRefresh = showErrorOnFailure;
        this.openListingPanelAfterRefresh = openPanel;
        if (!lobbyController.BeginPanelRefreshRequest(MarketplaceSellRefreshRequestKey)) {
            return;
        }
        APIHelper.GetItemsByAccount(this.CheckGetItemsByAccountResponseAndInitializeMarketplaceItemList, AxieSessionHelper.GetAccountWallet().id);
    }

    /// <summary>
    /// Clears the grid, sets the new item count, and switches to the Listing tab only when asked.
    /// </summary>
    private void RenderMarketplaceItemList(bool openPanel) {
        RemoveAllListingNodes();
        InitializeMarketplaceItemList();
        if (openPanel) {
            DisplayListingPanel();
        }
    }

    /// <summary>
    /// The panels are shown and hidden instantly rather than animated. Visible cells are refreshed
    /// only if the grid view has already been created.
    /// </summary>
    private void SwitchToListingTab() {
        LobbyUiTransitionUtility.ShowImmediate(this.marketplaceListingPanel);
        LobbyUiTransitionUtility.HideImmediate(this.marketplaceSellPanel);

        sellFocusedObject.SetActive(false);
        sellUnfocusedObject.SetActive(true);
        listingFocusedObject.SetActive(true);
        listingUnfocusedObject.SetActive(false);
        if (listingGridView != null) {
            listingGridView.RefreshVisibleCells();
        }
    }

    private void SwitchToSellTab() {
        LobbyUiTransitionUtility.ShowImmediate(this.marketplaceSellPanel);
        LobbyUiTransitionUtility.HideImmediate(this.marketplaceListingPanel);

        sellFocusedObject.SetActive(true);
        sellUnfocusedObject.SetActive(false);
        listingFocusedObject.SetActive(false);
        listingUnfocusedObject.SetActive(true);
        if (sellGridView != null) {
            sellGridView.RefreshVisibleCells();
        }
    }

    /// <summary>
    /// Looks up the grid view on the content root once, adding one if it is missing. Initialize is
    /// called on every access, not only on creation, with the scroll rect, root, prefab and the
    /// bind and clear callbacks.
    /// </summary>
    private VirtualizedGridView GetSellGridView() {
        if (sellGridView == null) {
            sellGridView = marketplaceSellItemContentRoot.GetComponent<VirtualizedGridView>();
            if (sellGridView == null) {
                sellGridView = marketplaceSellItemContentRoot.AddComponent<VirtualizedGridView>();
            }
        }

        sellGridView.Initialize(
            scrollRect,
            marketplaceSellItemContentRoot,
            marketplaceSellItemNodePrefab,
            BindSellCell,
            null,
            ClearSellCell
        );
        return sellGridView;
    }

    private VirtualizedGridView GetListingGridView() {
        if (listingGridView == null) {
            listingGridView = marketplaceListingItemContentRoot.GetComponent<VirtualizedGridView>();
            if (listingGridView == null) {
                listingGridView = marketplaceListingItemContentRoot.AddComponent<VirtualizedGridView>();
            }
        }

        listingGridView.Initialize(
            listingScrollRect,
            marketplaceListingItemContentRoot,
            marketplaceListingItemNodePrefab,
            BindListingCell,
            null,
            ClearListingCell
        );
        return listingGridView;
    }

    /// <summary>
    /// An index outside the filtered list binds a null item as an empty slot. The selection
    /// highlight is matched by item id.
    /// </summary>
    private void BindSellCell(GameObject cell, int index) {
        MarketplaceSellItemNodeController controller = cell.GetComponent<MarketplaceSellItemNodeController>();
        AccountItemObj accountItemObj = index >= 0 && index < displayedListableItemList.Count ? displayedListableItemList[index] : null;
        controller.SetItem(this, accountItemObj);
        controller.SetSelected(IsSelectedSellItem(accountItemObj));
        if (!marketplaceSellItemNodeControllers.Contains(controller)) {
            marketplaceSellItemNodeControllers.Add(controller);
        }
    }

    private void ClearSellCell(GameObject cell) {
        MarketplaceSellItemNodeController controller = cell.GetComponent<MarketplaceSellItemNodeController>();
        controller.SetItem(this, null);
    }

    /// <summary>
    /// An index with no valid entry is cleared and its cell deactivated, so a grid count larger
    /// than the list shows no stale items.
    /// </summary>
    private void BindListingCell(GameObject cell, int index) {
        if (marketplaceItemList == null || index < 0 || index >= marketplaceItemList.Count || marketplaceItemList[index] == null) {
            ClearListingCell(cell);
            cell.SetActive(false);
            return;
        }

        MarketplaceListingItemNodeController controller = cell.GetComponent<MarketplaceListingItemNodeController>();
        controller.SetItem(this, marketplaceItemList[index]);
        if (!marketplaceListingItemNodeControllers.Contains(controller)) {
            marketplaceListingItemNodeControllers.Add(controller);
        }
    }

    private void ClearListingCell(GameObject cell) {
        MarketplaceListingItemNodeController controller = cell.GetComponent<MarketplaceListingItemNodeController>();
        controller.SetItem(this, null);
    }

    private void RefreshVisibleSellNodes() {
        if (sellGridView != null) {
            sellGridView.RefreshAllVisibleCells();
        }
    }

    /// <summary>
    /// Matches by id rather than by reference, so the highlight survives when the item objects are
    /// replaced by a refetch.
    /// </summary>
    private bool IsSelectedSellItem(AccountItemObj accountItem) {
        return accountItem != null && selectedAccountItemRef != null && accountItem.id.Equals(selectedAccountItemRef.id);
    }

    /// <summary>
    /// A null item is ignored, and a missing list is created. An item whose id already exists
    /// replaces that entry in place; a new item is inserted at the front, so it appears first.
    /// </summary>
    private void UpsertMarketplaceItemLocal(MarketplaceItemObj marketplaceItem) {
        if (marketplaceItem == null) {
            return;
        }

        if (marketplaceItemList == null) {
            marketplaceItemList = new List<MarketplaceItemObj>();
        }

        for (int i = 0; i < marketplaceItemList.Count; i++) {
            if (marketplaceItemList[i] != null && marketplaceItemList[i].id.Equals(marketplaceItem.id)) {
                marketplaceItemList[i] = marketplaceItem;
                return;
            }
        }

        marketplaceItemList.Insert(0, marketplaceItem);
    }

    /// <summary>
    /// Removes every entry with the given id. It re-renders, which also switches to the Listing
    /// tab, if that panel is visible; otherwise it marks the marketplace scope dirty. An empty id
    /// or a null list returns before either step.
    /// </summary>
    private void RemoveMarketplaceItemLocal(string marketplaceItemId) {
        if (string.IsNullOrEmpty(marketplaceItemId) || marketplaceItemList == null) {
            return;
        }

        marketplaceItemList.RemoveAll(item => item != null && item.id.Equals(marketplaceItemId));
        if (marketplaceListingPanel.activeSelf) {
            RenderMarketplaceItemList(true);
        } else {
            lobbyController.MarkDirty(LobbyUiScope.Marketplace);
        }
    }

    /// <summary>
    /// Fetches the account's items and passes the completion action through to the response check.
    /// </summary>
    private void RefreshAccountItemsAfterMarketplaceMutation(System.Action onComplete) {
        APIHelper.GetAccountItems(
            AxieSessionHelper.GetAccountWallet().id,
            () => CheckRefreshAccountItemsAfterMarketplaceMutation(onComplete)
        );
    }

    /// <summary>
    /// Success needs both the wrapper and the inner response to have resultCode "0". Missing item
    /// data is stored as an empty list. On success the listing count is updated, and the inventory
    /// is rebuilt if the Sell tab is visible, otherwise marked dirty. On failure the items and
    /// marketplace scopes are marked dirty and a silent account resync starts. In either case the
    /// mutation key is released and then onComplete runs, so the obtained panel still opens after a
    /// failed refetch.
    /// </summary>
    private void CheckRefreshAccountItemsAfterMarketplaceMutation(System.Action onComplete) {
        var wrapper = APIHelper.instance.getAccountItemsResponseWrapper;
        if (wrapper != null && wrapper.resultCode == "0" && wrapper.response != null && wrapper.response.resultCode == "0") {
            AccountItemObjList listAccountItems = wrapper.response.data != null ? wrapper.response.data.listAccountItems : null;
            AxieSessionHelper.SetAccountItemsList(
                listAccountItems != null && listAccountItems.items != null
                    ? listAccountItems.items
                    : new List<AccountItemObj>()
            );
            UpdateMaxListing();
            if (marketplaceSellPanel.activeSelf) {
                InitializeSellInventory();
            } else {
                lobbyController.MarkDirty(LobbyUiScope.Marketplace);
            }
        } else {
            lobbyController.MarkDirty(LobbyUiScope.Items | LobbyUiScope.Marketplace);
            lobbyController.RefreshAccountAndSyncLobbySilently();
        }

        lobbyController.EndInlineRequest(MarketplaceSellMutationRequestKey);
        if (onComplete != null) {
            onComplete();
        }
    }
}
