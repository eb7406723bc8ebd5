/*
 * Drives the marketplace buying screen, which has two tabs: an auction list of items filtered by
 * category and a list of the account's own bids. Each tab is a VirtualizedGridView that calls
 * BindAuctionCell or BindBidCell for each visible index. Loading is asynchronous: a Refresh method
 * stores flags on the instance, asks the lobby controller to begin a keyed request, and fires an
 * APIHelper call. Its argument-less callback reads the result from APIHelper.instance and
 * re-renders. A cached list is drawn at once while the fresh fetch runs. Bidding and collecting
 * share one mutation request key, which stays open until follow-up refreshes end it; a successful
 * bid also leaves a sticky item id so the next auction load reopens that item's bid popup.
 */
using System;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MarketplaceBuyController : MonoBehaviour {
    /// <summary>
    /// Keys that name each kind of in-flight request to the lobby controller, so Begin/End calls
    /// for the same operation pair up and a second request of the same kind can be refused while
    /// one is open.
    /// </summary>
    private const string MarketplaceAuctionRefreshRequestKey = "marketplace.buy.auction-refresh";
    private const string MarketplaceBidsRefreshRequestKey = "marketplace.buy.bids-refresh";
    private const string MarketplaceBidHistoryRequestKey = "marketplace.buy.bid-history";
    /// <summary>
    /// Shared by BidItem, CollectMarketplaceItemBidSales and CollectMarketplaceItemBidReturn, so
    /// only one of these mutations can be started at a time when the lobby controller refuses an
    /// open key.
    /// </summary>
    private const string MarketplaceBuyMutationRequestKey = "marketplace.buy.mutation";
    public GameObject marketplaceBuyMainPanel;
    public GameObject marketplaceAuctionPanel;
    public GameObject marketplaceBidsPanel;

    public AxieLobbyController lobbyController;
    public ObtainedController obtainedController;
    public MarketplaceAuctionItemBidController bidPlacerController;

    public List<MarketplaceAuctionItemNodeController> marketplaceAuctionItemNodeControllers;
    public List<MarketplaceBidNodeController> marketplaceBidNodeControllers;

    public List<MarketplaceItemObj> marketplaceItemList;
    public List<MarketplaceItemBidObj> marketplaceItemBidList;
    public List<MarketplaceItemBidObj> bidHistoryList;
    private VirtualizedGridView auctionGridView;
    private VirtualizedGridView bidGridView;

    /// <summary>
    /// 0 means the auction tab and 1 the bids tab; RefreshCurrentMode treats any value other than 1
    /// as auction.
    /// </summary>
    public int selectedModeIndex = 0;
    /// <summary>
    /// Index of the auction filter category; 0 loads by list type, any other value is mapped to an
    /// item type name.
    /// </summary>
    public int selectedIndex = 0;
    public MarketplaceItemObj selectedMarketplaceItemRef;
    /// <summary>
    /// Id of an item whose bid popup should be reopened after the next successful auction load;
    /// null or empty means none is pending.
    /// </summary>
    public string stickyPlaceBidMarketplaceItemId;

    /// <summary>
    /// The bid being collected, kept so the response handler knows which bid to remove from the
    /// local list.
    /// </summary>
    public MarketplaceItemBidObj pendingMarketplaceItemBidRef;
    /// <summary>
    /// These four flags carry the caller's choices across the asynchronous request, because the
    /// response callbacks take no arguments.
    /// </summary>
    private bool showErrorOnAuctionRefresh = true;
    private bool showErrorOnBidsRefresh = true;
    private bool openAuctionPanelAfterRefresh;
    private bool openBidsPanelAfterRefresh;
    /// <summary>
    /// Filter index that marketplaceItemList was fetched for; -1 means no list has been fetched
    /// yet, so the cache never matches at first.
    /// </summary>
    private int cachedAuctionFilterIndex = -1;

    public GameObject auctionFocusedObject;
    public GameObject bidsFocusedObject;
    public GameObject auctionUnfocusedObject;
    public GameObject bidsUnfocusedObject;
    public GameObject[] filterCategoryFocusedObjects;
    public GameObject[] filterCategoryUnfocusedObjects;

    public GameObject auctionContentRoot;
    public GameObject bidContentRoot;
    public ScrollRect auctionScrollRect;
    public ScrollRect bidScrollRect;
    public GameObject marketplaceAuctionItemNodePrefab;
    public GameObject marketplaceItemBidNodePrefab;

    public void DisplayMarketplaceBuyMainPanel() {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        LobbyUiTransitionUtility.Show(marketplaceBuyMainPanel);
    }

    public void CloseMarketplaceBuyMainPanel() {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        HideMarketplaceBuyMainPanel();
    }

    public void HideMarketplaceBuyMainPanel() {
        LobbyUiTransitionUtility.Hide(marketplaceBuyMainPanel);
    }

    /// <summary>
    /// Resets to the auction tab and the first filter, drops any pending sticky item, shows the
    /// main panel and starts the auction load.
    /// </summary>
    public void InitializeMarketplaceBuy() {
        stickyPlaceBidMarketplaceItemId = null;
        selectedModeIndex = 0;
        DisplayMarketplaceBuyMainPanel();

        selectedIndex = 0;
        InitializeAuctionList();
    }

    /// <summary>
    /// In auction mode, reloads only when a sticky item is waiting to be reopened; in bids mode, it
    /// always reloads. Nothing happens while the main panel is inactive.
    /// </summary>
    public void RefreshStickyItem() {
        if (marketplaceBuyMainPanel.activeSelf) {
            if (selectedModeIndex == 0) {
                if (stickyPlaceBidMarketplaceItemId != null && !stickyPlaceBidMarketplaceItemId.Equals("") == true) {
                    InitializeAuctionList();
                }
            } else if (selectedModeIndex == 1) {
                InitializeBidsList();
            }
        }
    }

    /// <summary>
    /// A call with no arguments binds to this parameterless overload rather than the one with an
    /// optional parameter, and errors are shown.
    /// </summary>
    public void InitializeAuctionList() {
        InitializeAuctionList(true);
    }

    /// <summary>
    /// Draws the cached list right away only if it was fetched for the current filter. For example,
    /// a list fetched for filter 2 with filter 3 now selected empties the grid, so items of the
    /// wrong category are never shown while the new fetch is pending.
    /// </summary>
    public void InitializeAuctionList(bool showErrorOnRefresh = true) {
        SwitchToAuctionTab();

        if (marketplaceItemList != null && cachedAuctionFilterIndex == selectedIndex) {
            RenderAuctionItemList(false);
        } else {
            RemoveAllAuctionNodes();
        }

        RefreshAuctionData(showErrorOnRefresh, false);
    }

    /// <summary>
    /// The flags are stored before the begin check, so they are overwritten even when the request
    /// is not started. Filter 0 uses the list-type query and other filters use the item type name
    /// that matches the index.
    /// </summary>
    private void RefreshAuctionData(bool showErrorOnFailure, bool openPanel) {
        showErrorOnAuctionRefresh = showErrorOnFailure;
        openAuctionPanelAfterRefresh = openPanel;

        if (!lobbyController.BeginPanelRefreshRequest(MarketplaceAuctionRefreshRequestKey)) {
            return;
        }

        if (selectedIndex == 0) {
            APIHelper.GetItemsByListType(CheckGetItemsResponseAndInitializeAuctionItemList, "1");
        } else {
            string axieItemNameRef = AxieDatabaseHelper.GetListableItemTypeNameByIndex(selectedIndex);
            APIHelper.GetItemsByType(CheckGetItemsResponseAndInitializeAuctionItemList, axieItemNameRef);
        }
    }

    /// <summary>
    /// The request key is ended first, so success and failure both release it. On success, the list
    /// and its filter index are cached together and the grid is rebuilt.
    /// </summary>
    public void CheckGetItemsResponseAndInitializeAuctionItemList() {
        lobbyController.EndInlineRequest(MarketplaceAuctionRefreshRequestKey);

        if (APIHelper.instance.getMarketplaceItemsResponse != null && APIHelper.instance.getMarketplaceItemsResponse.resultCode.Equals("0")) {

            marketplaceItemList = APIHelper.instance.getMarketplaceItemsResponse.data;
            cachedAuctionFilterIndex = selectedIndex;
            RenderAuctionItemList(openAuctionPanelAfterRefresh);

            // Looks for the sticky item in the fresh list and opens its bid popup. The id is
            // cleared whether or not the item was found, so the popup is reopened at most once.
            if (stickyPlaceBidMarketplaceItemId != null && stickyPlaceBidMarketplaceItemId.Equals("") == false) {
                foreach (MarketplaceItemObj marketplaceItemRef in marketplaceItemList) {
                    if (marketplaceItemRef.id.Equals(stickyPlaceBidMarketplaceItemId)) {
                        selectedMarketplaceItemRef = marketplaceItemRef;
                        InitiateDisplayPlaceBid(selectedMarketplaceItemRef);
                        break;
                    }
                }
                stickyPlaceBidMarketplaceItemId = null;
            }

        } else if (showErrorOnAuctionRefresh) {
            lobbyController.DisplayErrorPanel(APIHelper.instance.getMarketplaceItemsResponse?.resultMessage ?? string.Empty);
            stickyPlaceBidMarketplaceItemId = null;
        }
    }

    /// <summary>
    /// The same cache-then-fetch pattern as the two Initialize methods, but for whichever tab is
    /// current and without switching tabs; openPanelAfterRefresh is also applied to the cached
    /// render and to the render done after the response.
    /// </summary>
    public void RefreshCurrentMode(bool showErrorOnRefresh = true, bool openPanelAfterRefresh = false) {
        if (selectedModeIndex == 1) {
            if (marketplaceItemBidList != null) {
                RenderBidsItemList(openPanelAfterRefresh);
            } else {
                RemoveAllBidsNodes();
            }

            RefreshBidsData(showErrorOnRefresh, openPanelAfterRefresh);
            return;
        }

        if (marketplaceItemList != null && cachedAuctionFilterIndex == selectedIndex) {
            RenderAuctionItemList(openPanelAfterRefresh);
        } else {
            RemoveAllAuctionNodes();
        }

        RefreshAuctionData(showErrorOnRefresh, openPanelAfterRefresh);
    }

    /// <summary>
    /// Clearing the grid also throws away the node controller list, which BindAuctionCell rebuilds
    /// as cells are bound.
    /// </summary>
    public void RemoveAllAuctionNodes() {
        GetAuctionGridView().ClearItems(false);
        marketplaceAuctionItemNodeControllers = new List<MarketplaceAuctionItemNodeController>();
    }

    /// <summary>
    /// Setting the item count makes the grid call BindAuctionCell for the cells it shows; a null
    /// list yields an empty grid. This also switches the mode to auction.
    /// </summary>
    public void InitializeAuctionItemList() {
        selectedModeIndex = 0;
        marketplaceAuctionItemNodeControllers = new List<MarketplaceAuctionItemNodeController>();

        if (marketplaceItemList == null) {
            GetAuctionGridView().SetItemCount(0, true);
            return;
        }

        GetAuctionGridView().SetItemCount(marketplaceItemList.Count, true);
    }

    public void DisplayAuctionPanel() {
        SwitchToAuctionTab();
    }

    public void HideAuctionPanel() {
        LobbyUiTransitionUtility.Hide(marketplaceAuctionPanel);
    }

    public void InitializeBidsList() {
        InitializeBidsList(true);
    }

    /// <summary>
    /// Bids have no filter, so any cached bid list is drawn at once before the fetch.
    /// </summary>
    public void InitializeBidsList(bool showErrorOnRefresh = true) {
        SwitchToBidsTab();

        if (marketplaceItemBidList != null) {
            RenderBidsItemList(false);
        } else {
            RemoveAllBidsNodes();
        }

        RefreshBidsData(showErrorOnRefresh, false);
    }

    /// <summary>
    /// Bids are fetched for the wallet id of the current session account.
    /// </summary>
    private void RefreshBidsData(bool showErrorOnFailure, bool openPanel) {
        showErrorOnBidsRefresh = showErrorOnFailure;
        openBidsPanelAfterRefresh = openPanel;

        if (!lobbyController.BeginPanelRefreshRequest(MarketplaceBidsRefreshRequestKey)) {
            return;
        }

        APIHelper.GetBidsByAccount(CheckGetBidsResponseAndInitializeAuctionBidsList, AxieSessionHelper.GetAccountWallet().id);
    }

    /// <summary>
    /// On failure the previous bid list is kept; the error panel is shown only if the caller asked
    /// for it.
    /// </summary>
    public void CheckGetBidsResponseAndInitializeAuctionBidsList() {
        lobbyController.EndInlineRequest(MarketplaceBidsRefreshRequestKey);

        if (APIHelper.instance.getMarketplaceItemBidsResponse != null && APIHelper.instance.getMarketplaceItemBidsResponse.resultCode.Equals("0")) {
            marketplaceItemBidList = APIHelper.instance.getMarketplaceItemBidsResponse.data;
            RenderBidsItemList(openBidsPanelAfterRefresh);
            return;
        }

        if (showErrorOnBidsRefresh) {
            lobbyController.DisplayErrorPanel(APIHelper.instance.getMarketplaceItemBidsResponse?.resultMessage ?? string.Empty);
        }
    }

    /// <summary>
    /// Switches the mode to bids and sizes the grid, which binds visible cells through BindBidCell.
    /// </summary>
    public void InitializeBidsItemList() {
        selectedModeIndex = 1;
        marketplaceBidNodeControllers = new List<MarketplaceBidNodeController>();

        if (marketplaceItemBidList == null) {
            GetBidGridView().SetItemCount(0, true);
            return;
        }

        GetBidGridView().SetItemCount(marketplaceItemBidList.Count, true);
    }

    public void RemoveAllBidsNodes() {
        GetBidGridView().ClearItems(false);
        marketplaceBidNodeControllers = new List<MarketplaceBidNodeController>();
    }

    public void DisplayBidsPanel() {
        SwitchToBidsTab();
    }

    public void HideBidsPanel() {
        LobbyUiTransitionUtility.Hide(marketplaceBidsPanel);
    }

    /// <summary>
    /// Replaces the first cached item with the same id and then redraws the visible cells. If no id
    /// matches, the list is unchanged but the cells are still redrawn.
    /// </summary>
    public void UpdateAuctionNode(MarketplaceItemObj updatedMarketplaceItem) {
        if (updatedMarketplaceItem == null || marketplaceItemList == null) {
            return;
        }

        for (int i = 0; i < marketplaceItemList.Count; i++) {
            if (marketplaceItemList[i] != null && marketplaceItemList[i].id.Equals(updatedMarketplaceItem.id)) {
                marketplaceItemList[i] = updatedMarketplaceItem;
                break;
            }
        }

        if (auctionGridView != null) {
            auctionGridView.RefreshAllVisibleCells();
        }
    }

    /// <summary>
    /// Fetches the item's bid history before the popup is shown. The item is recorded as selected
    /// even if the request is refused.
    /// </summary>
    public void InitiateDisplayPlaceBid(MarketplaceItemObj marketplaceItemRef) {
        selectedMarketplaceItemRef = marketplaceItemRef;

        if (!lobbyController.BeginPanelRefreshRequest(MarketplaceBidHistoryRequestKey)) {
            return;
        }

        APIHelper.GetBidsByItem(CheckGetBidsResponseAndDisplayPlaceBid, selectedMarketplaceItemRef.id);
    }

    /// <summary>
    /// The key is ended on both branches. When the response carries the item itself with a
    /// non-empty id, its newer state is merged into the selected item and written back into the
    /// auction list, so the grid and the popup agree.
    /// </summary>
    public void CheckGetBidsResponseAndDisplayPlaceBid() {
        if (APIHelper.instance.getMarketplaceItemBidsResponse != null && APIHelper.instance.getMarketplaceItemBidsResponse.resultCode.Equals("0")) {
            lobbyController.EndInlineRequest(MarketplaceBidHistoryRequestKey);
            bidHistoryList = APIHelper.instance.getMarketplaceItemBidsResponse.data;

            if (APIHelper.instance.getMarketplaceItemBidsResponse.marketplaceItem != null && APIHelper.instance.getMarketplaceItemBidsResponse.marketplaceItem.id != null
                && !APIHelper.instance.getMarketplaceItemBidsResponse.marketplaceItem.id.Equals("")) {

                selectedMarketplaceItemRef.mergeNew(APIHelper.instance.getMarketplaceItemBidsResponse.marketplaceItem);
                UpdateAuctionNode(selectedMarketplaceItemRef);
            }

            DisplayPlaceBid();

        } else {
            lobbyController.EndInlineRequest(MarketplaceBidHistoryRequestKey);
            lobbyController.DisplayErrorPanel(APIHelper.instance.getMarketplaceItemBidsResponse?.resultMessage ?? string.Empty);
        }
    }

    /// <summary>
    /// The popup gets this controller, the selected item and the bid history fetched just before.
    /// </summary>
    public void DisplayPlaceBid() {
        bidPlacerController.SetItem(this, selectedMarketplaceItemRef, bidHistoryList);
        bidPlacerController.DisplayPopup();
    }

    /// <summary>
    /// The bid is sent with the item id, the session wallet id and the given price; busyTarget is
    /// passed to the lobby controller with the request key.
    /// </summary>
    public void BidItem(MarketplaceItemObj marketplaceItemRef, int price, InlineBusyTarget busyTarget = null) {
        selectedMarketplaceItemRef = marketplaceItemRef;
        MasterAudio.PlaySoundAndForget("ButtonClick");

        if (!lobbyController.TryBeginInlineRequest(MarketplaceBuyMutationRequestKey, busyTarget)) {
            return;
        }

        BidItemRequest bidItemRequest = new BidItemRequest();
        BidItemRequestData bidItemRequestData = new BidItemRequestData(marketplaceItemRef.id, AxieSessionHelper.GetAccountWallet().id, price);
        bidItemRequest.data = bidItemRequestData;
        APIHelper.BidItem(bidItemRequest, CheckBidItemResponseAndRefresh);
    }

    /// <summary>
    /// On success, the sticky id makes the next auction load reopen this item's popup. The mutation
    /// key is ended inside the wallet refresh, before the continuation runs. The continuation
    /// reloads the current tab with errors hidden, updates the header, shows the obtained panel
    /// with the price from the response and disables the bid control.
    /// </summary>
    public void CheckBidItemResponseAndRefresh() {
        if (APIHelper.instance.bidItemResponse != null && APIHelper.instance.bidItemResponse.resultCode.Equals("0")) {
            stickyPlaceBidMarketplaceItemId = selectedMarketplaceItemRef != null ? selectedMarketplaceItemRef.id : null;

            RefreshAccountWalletSummary(delegate {
                if (selectedModeIndex == 0) {
                    RefreshAuctionData(false, false);
                } else {
                    RefreshBidsData(false, false);
                }

                lobbyController.RefreshUi(LobbyUiScope.Header);
                obtainedController.SetMarketplaceItemBid(selectedMarketplaceItemRef, APIHelper.instance.bidItemResponse.data.marketplaceItemBid.price);
                obtainedController.DisplayObtainedPanel();
                bidPlacerController.DisableBid();
            });

        } else {
            lobbyController.EndInlineRequest(MarketplaceBuyMutationRequestKey);
            lobbyController.DisplayErrorPanel(APIHelper.instance.bidItemResponse?.resultMessage ?? string.Empty);
            bidPlacerController.DisableBid();
        }
    }

    /// <summary>
    /// Chooses the collect action from time and status. With endDate 1000: at now 1000 and status 1
    /// the sale is collected; at now 1000 and any other status the bid is returned; at now 999 and
    /// status 2 the bid is returned; at now 999 and status 1 nothing is sent.
    /// </summary>
    public void CollectBid(MarketplaceItemBidObj marketplaceItemBidRef, InlineBusyTarget busyTarget = null) {
        long unixTimestamp = DateUtil.GetCurrentUnixTimestamp();
        long endDate = marketplaceItemBidRef.MarketplaceItem.endDate;

        //  Check if the bid is completed first
        if (unixTimestamp >= endDate) {
            //  BID IS COMPLETED

            if (marketplaceItemBidRef.status == 1) {
                //  Bid Success
                CollectMarketplaceItemBidSales(marketplaceItemBidRef, busyTarget);
            } else {
                //  Bid Failed
                CollectMarketplaceItemBidReturn(marketplaceItemBidRef, busyTarget);
            }
        } else {
            //  CHECK IF OUTBIDDED
            if (marketplaceItemBidRef.status == 2) {
                //  Bid Failed
                CollectMarketplaceItemBidReturn(marketplaceItemBidRef, busyTarget);
            }
        }
    }

    /// <summary>
    /// The pending bid is set before the begin check, so it is replaced even when the request is
    /// refused.
    /// </summary>
    public void CollectMarketplaceItemBidSales(MarketplaceItemBidObj marketplaceItemBidRef, InlineBusyTarget busyTarget = null) {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        pendingMarketplaceItemBidRef = marketplaceItemBidRef;

        if (!lobbyController.TryBeginInlineRequest(MarketplaceBuyMutationRequestKey, busyTarget)) {
            return;
        }

        GenericMarketplaceItemBidRequest genericMarketplaceItemBidRequest = new GenericMarketplaceItemBidRequest();
        GenericMarketplaceItemBidRequestData genericMarketplaceItemBidRequestData = new GenericMarketplaceItemBidRequestData(AxieSessionHelper.GetAccountWallet().id, marketplaceItemBidRef.id);
        genericMarketplaceItemBidRequest.data = genericMarketplaceItemBidRequestData;
        APIHelper.CollectMarketplaceItemBidSales(genericMarketplaceItemBidRequest, CheckCollectMarketplaceItemBidSalesResponseAndRefresh);
    }

    /// <summary>
    /// On success, the returned items are applied, the bid is dropped locally and the account item
    /// list is fetched again. The key is ended by that fetch's handler before the continuation
    /// reloads both tabs silently and shows what was obtained.
    /// </summary>
    public void CheckCollectMarketplaceItemBidSalesResponseAndRefresh() {
        if (APIHelper.instance.collectMarketplaceItemBidSalesResponse != null && APIHelper.instance.collectMarketplaceItemBidSalesResponse.resultCode.Equals("0")) {
            LobbyMutationHelper.ApplyGenericItemResponse(APIHelper.instance.collectMarketplaceItemBidSalesResponse.data);
            RemoveMarketplaceBidLocal(pendingMarketplaceItemBidRef != null ? pendingMarketplaceItemBidRef.id : null);
            RefreshAccountItemsAfterBidMutation(delegate {
                RefreshAuctionData(false, false);
                RefreshBidsData(false, false);
                lobbyController.RefreshUi(LobbyUiScope.Header);
                obtainedController.SetObtainedList(APIHelper.instance.collectMarketplaceItemBidSalesResponse.data);
                obtainedController.DisplayObtainedPanel();
                pendingMarketplaceItemBidRef = null;
            });

        } else {
            pendingMarketplaceItemBidRef = null;
            lobbyController.EndInlineRequest(MarketplaceBuyMutationRequestKey);
            lobbyController.DisplayErrorPanel(APIHelper.instance.collectMarketplaceItemBidSalesResponse?.resultMessage ?? string.Empty);
        }
    }

    /// <summary>
    /// Same request shape as the sales collection, sent to the return endpoint instead.
    /// </summary>
    public void CollectMarketplaceItemBidReturn(MarketplaceItemBidObj marketplaceItemBidRef, InlineBusyTarget busyTarget = null) {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        pendingMarketplaceItemBidRef = marketplaceItemBidRef;

        if (!lobbyController.TryBeginInlineRequest(MarketplaceBuyMutationRequestKey, busyTarget)) {
            return;
        }

        GenericMarketplaceItemBidRequest genericMarketplaceItemBidRequest = new GenericMarketplaceItemBidRequest();
        GenericMarketplaceItemBidRequestData genericMarketplaceItemBidRequestData = new GenericMarketplaceItemBidRequestData(AxieSessionHelper.GetAccountWallet().id, marketplaceItemBidRef.id);
        genericMarketplaceItemBidRequest.data = genericMarketplaceItemBidRequestData;
        APIHelper.CollectMarketplaceItemBidReturn(genericMarketplaceItemBidRequest, CheckCollectMarketplaceItemBidReturnResponseAndRefresh);
    }

    /// <summary>
    /// Unlike the sales path, no account item fetch follows: both tabs are reloaded silently, the
    /// header is redrawn and the key is ended straight away.
    /// </summary>
    public void CheckCollectMarketplaceItemBidReturnResponseAndRefresh() {
        if (APIHelper.instance.collectMarketplaceItemBidReturnResponse != null && APIHelper.instance.collectMarketplaceItemBidReturnResponse.resultCode.Equals("0")) {
            LobbyMutationHelper.ApplyGenericItemResponse(APIHelper.instance.collectMarketplaceItemBidReturnResponse.data);
            RemoveMarketplaceBidLocal(pendingMarketplaceItemBidRef != null ? pendingMarketplaceItemBidRef.id : null);

            RefreshAuctionData(false, false);
            RefreshBidsData(false, false);

            lobbyController.RefreshUi(LobbyUiScope.Header);
            lobbyController.EndInlineRequest(MarketplaceBuyMutationRequestKey);
            obtainedController.SetObtainedList(APIHelper.instance.collectMarketplaceItemBidReturnResponse.data);
            obtainedController.DisplayObtainedPanel();
            pendingMarketplaceItemBidRef = null;

        } else {
            pendingMarketplaceItemBidRef = null;
            lobbyController.EndInlineRequest(MarketplaceBuyMutationRequestKey);
            lobbyController.DisplayErrorPanel(APIHelper.instance.collectMarketplaceItemBidReturnResponse?.resultMessage ?? string.Empty);
        }
    }

    /// <summary>
    /// The auction list is reloaded before the filter tabs are highlighted.
    /// filterCategoryUnfocusedObjects must be at least as long as filterCategoryFocusedObjects; an
    /// index outside the array leaves every tab unfocused.
    /// </summary>
    public void SelectFilterIndex(int index) {
        selectedIndex = index;
        InitializeAuctionList();

        for (int i = 0; i < filterCategoryFocusedObjects.Length; i++) {
            if (index == i) {
                filterCategoryFocusedObjects[i].SetActive(true);
                filterCategoryUnfocusedObjects[i].SetActive(false);
            } else {
                filterCategoryFocusedObjects[i].SetActive(false);
                filterCategoryUnfocusedObjects[i].SetActive(true);
            }
        }
    }

    /// <summary>
    /// Rebuilds the grid from the cached list; the panel is shown only when asked, since the tab
    /// may already be visible.
    /// </summary>
    private void RenderAuctionItemList(bool openPanel) {
        RemoveAllAuctionNodes();
        InitializeAuctionItemList();

        if (openPanel) {
            DisplayAuctionPanel();
        }
    }

    private void RenderBidsItemList(bool openPanel) {
        RemoveAllBidsNodes();
        InitializeBidsItemList();

        if (openPanel) {
            DisplayBidsPanel();
        }
    }

    /// <summary>
    /// Shows and hides the panels without transition and swaps the tab highlight. The grid is
    /// redrawn only if it was already created, since the field stays null until GetAuctionGridView
    /// first runs.
    /// </summary>
    private void SwitchToAuctionTab() {
        LobbyUiTransitionUtility.ShowImmediate(marketplaceAuctionPanel);
        LobbyUiTransitionUtility.HideImmediate(marketplaceBidsPanel);

        auctionFocusedObject.SetActive(true);
        auctionUnfocusedObject.SetActive(false);
        bidsFocusedObject.SetActive(false);
        bidsUnfocusedObject.SetActive(true);

        if (auctionGridView != null) {
            auctionGridView.RefreshVisibleCells();
        }
    }

    private void SwitchToBidsTab() {
        LobbyUiTransitionUtility.ShowImmediate(marketplaceBidsPanel);
        LobbyUiTransitionUtility.HideImmediate(marketplaceAuctionPanel);

        auctionFocusedObject.SetActive(false);
        auctionUnfocusedObject.SetActive(true);
        bidsFocusedObject.SetActive(true);
        bidsUnfocusedObject.SetActive(false);

        if (bidGridView != null) {
            bidGridView.RefreshVisibleCells();
        }
    }

    /// <summary>
    /// Finds or adds the grid component on first use and caches it; Initialize is called on every
    /// fetch, with BindAuctionCell as the per-cell callback.
    /// </summary>
    private VirtualizedGridView GetAuctionGridView() {
        if (auctionGridView == null) {
            auctionGridView = auctionContentRoot.GetComponent<VirtualizedGridView>();
            if (auctionGridView == null) {
                auctionGridView = auctionContentRoot.AddComponent<VirtualizedGridView>();
            }
        }

        auctionGridView.Initialize(auctionScrollRect, auctionContentRoot, marketplaceAuctionItemNodePrefab, BindAuctionCell);
        return auctionGridView;
    }

    private VirtualizedGridView GetBidGridView() {
        if (bidGridView == null) {
            bidGridView = bidContentRoot.GetComponent<VirtualizedGridView>();
            if (bidGridView == null) {
                bidGridView = bidContentRoot.AddComponent<VirtualizedGridView>();
            }
        }

        bidGridView.Initialize(bidScrollRect, bidContentRoot, marketplaceItemBidNodePrefab, BindBidCell);
        return bidGridView;
    }

    /// <summary>
    /// Indexes outside the list, a null list or a null entry hide the cell. A controller bound more
    /// than once is added to the node list only once.
    /// </summary>
    private void BindAuctionCell(GameObject cell, int index) {
        if (marketplaceItemList == null || index < 0 || index >= marketplaceItemList.Count || marketplaceItemList[index] == null) {
            cell.SetActive(false);
            return;
        }

        MarketplaceAuctionItemNodeController controller = cell.GetComponent<MarketplaceAuctionItemNodeController>();
        controller.SetItem(this, marketplaceItemList[index]);
        if (!marketplaceAuctionItemNodeControllers.Contains(controller)) {
            marketplaceAuctionItemNodeControllers.Add(controller);
        }
    }

    /// <summary>
    /// Same bounds rule as BindAuctionCell, applied to the bid list.
    /// </summary>
    private void BindBidCell(GameObject cell, int index) {
        if (marketplaceItemBidList == null || index < 0 || index >= marketplaceItemBidList.Count || marketplaceItemBidList[index] == null) {
            cell.SetActive(false);
            return;
        }

        MarketplaceBidNodeController controller = cell.GetComponent<MarketplaceBidNodeController>();
        controller.SetItem(this, marketplaceItemBidList[index]);
        if (!marketplaceBidNodeControllers.Contains(controller)) {
            marketplaceBidNodeControllers.Add(controller);
        }
    }

    /// <summary>
    /// Removes every bid with the given id. Null or empty ids, or no cached list, do nothing. The
    /// grid is redrawn only while the bids tab is active, and then the bids panel is shown.
    /// </summary>
    private void RemoveMarketplaceBidLocal(string marketplaceItemBidId) {
        if (string.IsNullOrEmpty(marketplaceItemBidId) || marketplaceItemBidList == null) {
            return;
        }

        marketplaceItemBidList.RemoveAll(item => item != null && item.id.Equals(marketplaceItemBidId));
        if (selectedModeIndex == 1) {
            RenderBidsItemList(true);
        }
    }

    /// <summary>
    /// Reloads the wallet summary and hands the continuation on to
    /// CheckRefreshAccountWalletSummary.
    /// </summary>
    private void RefreshAccountWalletSummary(Action onComplete) {
        APIHelper.GetAccountWallet(
            AxieSessionHelper.GetAccountWallet().id,
            false,
            delegate {
                CheckRefreshAccountWalletSummary(onComplete);
            },
            (UnityAction<float>)null
        );
    }

    /// <summary>
    /// Applies the summary only when each level of the response is present and the code is "0".
    /// Otherwise the header is marked dirty and a silent account sync is started. Either way the
    /// mutation key is ended before onComplete runs, so the continuation runs even if the wallet
    /// fetch failed.
    /// </summary>
    private void CheckRefreshAccountWalletSummary(Action onComplete) {
        GetAccountWalletResponseWrapper responseWrapper = APIHelper.instance.getAccountWalletResponseWrapper;
        if (responseWrapper != null && responseWrapper.resultCode == "0" &&
            responseWrapper.response != null && responseWrapper.response.data != null &&
            responseWrapper.response.data.getAccountWallet != null) {
            LobbyMutationHelper.ApplyAccountWalletSummary(responseWrapper.response.data.getAccountWallet);
        } else {
            lobbyController.MarkDirty(LobbyUiScope.Header);
            lobbyController.RefreshAccountAndSyncLobbySilently();
        }

        lobbyController.EndInlineRequest(MarketplaceBuyMutationRequestKey);

        if (onComplete != null) {
            onComplete();
        }
    }

    /// <summary>
    /// Reloads the account's items and then continues in CheckRefreshAccountItemsAfterBidMutation.
    /// </summary>
    private void RefreshAccountItemsAfterBidMutation(Action onComplete) {
        APIHelper.GetAccountItems(
            AxieSessionHelper.GetAccountWallet().id,
            delegate {
                CheckRefreshAccountItemsAfterBidMutation(onComplete);
            }
        );
    }

    /// <summary>
    /// Both the wrapper and the inner response must carry "0". Missing data or a missing item list
    /// store an empty list rather than keeping the old one. On failure, the items and marketplace
    /// areas are marked dirty for a silent resync; the key is ended and onComplete runs in both
    /// cases.
    /// </summary>
    private void CheckRefreshAccountItemsAfterBidMutation(Action onComplete) {
        GetAccountItemsResponseWrapper responseWrapper = APIHelper.instance.getAccountItemsResponseWrapper;
        if (responseWrapper != null && responseWrapper.resultCode == "0" &&
            responseWrapper.response != null && responseWrapper.response.resultCode == "0") {
            AccountItemObjList listAccountItems = responseWrapper.response.data != null ? responseWrapper.response.data.listAccountItems : null;
            AxieSessionHelper.SetAccountItemsList(listAccountItems != null && listAccountItems.items != null
                ? listAccountItems.items
                : new List<AccountItemObj>());
        } else {
            lobbyController.MarkDirty(LobbyUiScope.Items | LobbyUiScope.Marketplace);
            lobbyController.RefreshAccountAndSyncLobbySilently();
        }

        lobbyController.EndInlineRequest(MarketplaceBuyMutationRequestKey);

        if (onComplete != null) {
            onComplete();
        }
    }
}
