/*
 * Runs the lobby shop. It builds one node per database offer, shows only the nodes that match the
 * selected category tab and are still valid, and drives a purchase popup with a quantity stepper,
 * a price and affordability checks. SelectOffer fills selectedOfferRef and selectedItemRef, which
 * RefreshQuantityAndPrice, PurchaseOffer and the response handlers all read, so a selection must
 * exist before those run. A purchase goes to APIHelper with a callback that updates the session
 * wallet locally. Artifact and season-pass purchases also reload the full wallet before the
 * obtained panel appears. An obtained energy pack leads into a use-item confirmation and a second
 * request.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine.Events;
using DarkTonic.MasterAudio;

public class ShopController : MonoBehaviour
{
    /// <summary>
    /// Each request key is passed to TryBeginInlineRequest when its request starts and to
    /// EndInlineRequest in the handlers below, on both the success and the failure path.
    /// </summary>
    private const string PurchaseOfferRequestKey = "shop.purchase";
    private const string UseItemRequestKey = "shop.use-item";
    public GameObject shopPanel;

    public InfoPanelController infoPanelController;
    public AxieLobbyController lobbyController;
    public ObtainedController obtainedController;
    public ConfirmationController confirmationController;

    /// <summary>
    /// Slot i matches entry i of GetOfferList. The array is null until InitializeOfferList runs,
    /// and RemoveAllNodes resets it to null.
    /// </summary>
    public ShopNodeController[] shopNodeControllers;
    public List<OfferBaseObj> offerList;


    public OfferBaseObj selectedOfferRef;
    public ItemBaseObj selectedItemRef;
    /// <summary>
    /// Current popup quantity. AddQuantity and MinusQuantity keep it between 1 and
    /// maxPurchaseableQuantity, and SelectOffer resets it to 1.
    /// </summary>
    public int quantityMultiplier = 1;
    /// <summary>
    /// Upper bound for quantityMultiplier, replaced by the maxQuantity argument on every
    /// SelectOffer call.
    /// </summary>
    public int maxPurchaseableQuantity = 100;
    public GameObject popupPurchasePanel;
    public GameObject offerListContentRoot;
    public ScrollRect scrollRect;
    public Image itemBorder;
    public Image itemImage;
    public TextMeshProUGUI itemRankNameText;
    public TextMeshProUGUI itemNameText;
    public TextMeshProUGUI itemDescText;
    public TextMeshProUGUI itemQuantityText;
    public TextMeshProUGUI itemPriceText;
    public TextMeshProUGUI itemOfferQuantityText;
    public CanvasGroup addQuantityButtonGroup;
    public CanvasGroup minusQuantityButtonGroup;
    public CanvasGroup purchaseButtonGroup;
    public TextMeshProUGUI purchaseButtonText;
    public GameObject[] statRoots;
    public TextMeshProUGUI[] statNameTexts;
    public TextMeshProUGUI[] statValueTexts;
    public Image[] statImages;
    public LayoutGroup layoutGroup;
    public ContentSizeFitter contentSizeFitter;
    public GameObject shardIconRoot;
    public GameObject gemIconRoot;
    public GameObject infoButtonRoot;
    public Sprite gemSprite;
    public Sprite shardSprite;

    /// <summary>
    /// Compared against AxieDatabaseHelper.GetShopCategoryIndexByName for each node's offer
    /// category to decide which nodes stay visible.
    /// </summary>
    public int selectedFilterIndex = 0;

    public AccountItemObj purchasedItem;
    /// <summary>
    /// Holds the purchase response while the follow-up full wallet reload runs, so the obtained
    /// panel can use it afterwards. It is reset to null once used.
    /// </summary>
    private GenericItemResponseData pendingPurchaseOfferObtainedData;

    /// <summary>
    /// Indexed in parallel with filterCategoryUnfocusedObjects by category index. SelectFilterIndex
    /// loops over this array's length, so the unfocused array must be at least as long.
    /// </summary>
    public GameObject[] filterCategoryFocusedObjects;
    public GameObject[] filterCategoryUnfocusedObjects;

    public GameObject shopNodePrefab;

    /// <summary>
    /// Stores the tab, re-filters the nodes, then activates exactly one focused object and its
    /// paired unfocused object is hidden. For example, index 2 of 4 tabs focuses tab 2 and
    /// unfocuses 0, 1 and 3. An index outside the array leaves every tab unfocused.
    /// </summary>
    public void SelectFilterIndex(int index)
    {
        selectedFilterIndex = index;
        FilterListBasedOnIndex();
        for (int i=0; i< filterCategoryFocusedObjects.Length; i++)
        {
            if (index == i)
            {
                filterCategoryFocusedObjects[i].SetActive(true);
                filterCategoryUnfocusedObjects[i].SetActive(false);
            }
            else
            {
                filterCategoryFocusedObjects[i].SetActive(false);
                filterCategoryUnfocusedObjects[i].SetActive(true);
            }
        }
    }

    /// <summary>
    /// A node stays active only when its offer category maps to the selected index and
    /// OfferHelper.IsValidOffer accepts it. Nodes are only shown or hidden here, never created or
    /// destroyed. Nothing happens before InitializeShop has built the array.
    /// </summary>
    public void FilterListBasedOnIndex()
    {
        if (shopNodeControllers != null)
        {
            // The timestamp is read once, so every node is judged against the same moment. An
            // offer that expires later stays visible until the next filter call.
            long currentTimestamp = DateUtil.GetCurrentUnixTimestamp();
            foreach (ShopNodeController shpNodeController in shopNodeControllers)
            {
                if (AxieDatabaseHelper.GetShopCategoryIndexByName(shpNodeController.offerRef.category) == selectedFilterIndex)
                {
                    if (OfferHelper.IsValidOffer(shpNodeController.offerRef,currentTimestamp))
                    {
                        shpNodeController.gameObject.SetActive(true);
                    }
                    else
                    {
                        shpNodeController.gameObject.SetActive(false);
                    }
                    
                }
                else
                {
                    shpNodeController.gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Turns a category name into a tab index, applies it, then opens the panel on that tab.
    /// </summary>
    public void SetCategoryAndDisplayShopPanel(string category)
    {
        int index = AxieDatabaseHelper.GetShopCategoryIndexByName(category);
        SelectFilterIndex(index);
        DisplayShopPanel();
    }

    /// <summary>
    /// Recomputes weekly freebie eligibility before the shop opens, and redraws the Shop scope only
    /// when the lobby has marked it dirty.
    /// </summary>
    public void DisplayShopPanel()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        if (lobbyController != null)
        {
            lobbyController.RefreshWeeklyFreebieEligibility();
        }
        if (lobbyController.HasDirtyScope(LobbyUiScope.Shop))
        {
            lobbyController.RefreshUi(LobbyUiScope.Shop, true);
        }
        LobbyUiTransitionUtility.Show(shopPanel);
    }

    /// <summary>
    /// Button handler that plays the click sound. HideShopPanel does the same hide without sound,
    /// for calls from code.
    /// </summary>
    public void CloseShopPanel()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        HideShopPanel();
    }

    public void HideShopPanel()
    {
        LobbyUiTransitionUtility.Hide(shopPanel);
    }

    /// <summary>
    /// Order matters: old nodes are destroyed, new ones are built from the current database and
    /// wallet, and then filtered, so only the selected tab's valid offers show.
    /// </summary>
    public void InitializeShop()
    {
        RemoveAllNodes();
        InitializeOfferList();
        FilterListBasedOnIndex();
    }

    /// <summary>
    /// Destroys every node and clears the current selection and lists. When no nodes exist yet it
    /// does nothing, which leaves selectedOfferRef and offerList untouched.
    /// </summary>
    public void RemoveAllNodes()
    {
        if (shopNodeControllers != null)
        {
            foreach (ShopNodeController snc in shopNodeControllers)
            {
                Destroy(snc.gameObject);
            }
            selectedOfferRef = null;
            offerList = null;
            shopNodeControllers = null;
        }
    }

    /// <summary>
    /// Builds one node per offer and passes each node the account's own record for that offer, so
    /// the node can reflect what this account has already bought.
    /// </summary>
    public void InitializeOfferList()
    {
        AccountWalletObj accountWallet = AxieSessionHelper.GetAccountWallet();
        List<OfferBaseObj> offerList = AxieDatabaseHelper.GetOfferList();
        shopNodeControllers = new ShopNodeController[offerList.Count];
        for (int i=0;i< offerList.Count; i++)
        {
            OfferBaseObj offerBase = offerList[i];
            if (offerBase != null)
            {
                AccountOfferObj accountOffer = accountWallet.AccountOffers.GetAccountOfferByOfferBaseId(offerBase.id);
                // Spawned at the content root's position and rotation and parented to it. The
                // content root's layout then arranges the nodes.
                GameObject shopNode = Instantiate(shopNodePrefab, offerListContentRoot.transform.position, offerListContentRoot.transform.rotation, offerListContentRoot.transform);

                ShopNodeController snc = shopNode.GetComponent<ShopNodeController>();
                snc.SetOffer(this, offerBase, accountOffer);
                shopNodeControllers[i] = snc;
            }
        }
    }

    /// <summary>
    /// Decides whether the purchase button should be locked. Icon offers count as owned when the
    /// profile already has the icon. Non-artifact items are never owned. An artifact is owned when
    /// any quantity is held, or, for an offer with no daily limit, when this account has bought it
    /// before. For example, an artifact with quantity 0, dailyLimit 0 and purchasedQuantity 1 is
    /// owned, while the same artifact with dailyLimit 3 is not.
    /// </summary>
    public bool IsOfferAlreadyOwned(OfferBaseObj offerRef, ItemBaseObj itemBaseRef, AccountOfferObj accountOfferRef = null)
    {
        if (offerRef == null)
        {
            return false;
        }

        if (offerRef.type.Equals(ItemBaseType.Icon.ToString()))
        {
            return AxieSessionHelper.HasProfileIcon(offerRef.profileIconId);
        }

        if (itemBaseRef == null || !itemBaseRef.category.Equals(ItemCategory.Artifact.ToString()))
        {
            return false;
        }

        if (AxieSessionHelper.GetAccountItemQuantityByItemBaseId(itemBaseRef.id) > 0)
        {
            return true;
        }

        // The account offer is only looked up in the session when the caller did not pass one.
        if (accountOfferRef == null)
        {
            accountOfferRef = AxieSessionHelper.FindAccountOffer(offerRef.id);
        }

        return offerRef.dailyLimit <= 0 && accountOfferRef != null && accountOfferRef.purchasedQuantity > 0;
    }

    /// <summary>
    /// Forces the canvas and the grid layout to recalculate before the scroll position is set, so
    /// the position applies to the final content size. It then sets the horizontal normalized
    /// position to 0, the left edge.
    /// </summary>
    public void ForceScrollRectMax()
    {
        Canvas.ForceUpdateCanvases();
        scrollRect.content.GetComponent<GridLayoutGroup>().CalculateLayoutInputHorizontal();
        scrollRect.content.GetComponent<GridLayoutGroup>().CalculateLayoutInputVertical();
        scrollRect.content.GetComponent<ContentSizeFitter>().SetLayoutHorizontal();
        scrollRect.horizontalNormalizedPosition = 0f;
    }

    /// <summary>
    /// Only checks maxPurchaseableQuantity. The one-item cap for artifacts and icons is enforced by
    /// RefreshQuantityAndPrice disabling the add button.
    /// </summary>
    public void AddQuantity()
    {
        if (quantityMultiplier < maxPurchaseableQuantity)
        {
            quantityMultiplier++;
        }
        RefreshQuantityAndPrice();
    }

    /// <summary>
    /// Never lets the quantity go below 1. The refresh afterwards updates the price and button
    /// states.
    /// </summary>
    public void MinusQuantity()
    {
        if (quantityMultiplier > 1)
        {
            quantityMultiplier--;
        }
        RefreshQuantityAndPrice();
    }

    /// <summary>
    /// Opens the info panel with the selected item's infoUrl. The info button is only shown when
    /// that URL is non-empty.
    /// </summary>
    public void DisplayOfferInfo()
    {
        infoPanelController.DisplayInfoPanel(selectedItemRef.infoUrl);
    }
    /// <summary>
    /// Recomputes everything that depends on quantity. The price is the unit price times the
    /// quantity, so 50 × 3 = 150.
    /// </summary>
    public void RefreshQuantityAndPrice()
    {
        int price = selectedOfferRef.price * quantityMultiplier;
        itemQuantityText.text = quantityMultiplier.ToString();
        itemPriceText.text = price.ToString();

        string infoUrl = selectedItemRef.infoUrl;
        // Enum.Parse throws if the offer's priceType string is not a PriceType name. Any type
        // other than Shard is shown with the gem icon and checked against the gem balance.
        PriceType priceType = (PriceType)Enum.Parse(typeof(PriceType), selectedOfferRef.priceType);
        if (priceType.Equals(PriceType.Shard))
        {
            shardIconRoot.SetActive(true);
            gemIconRoot.SetActive(false);
        }
        else
        {
            shardIconRoot.SetActive(false);
            gemIconRoot.SetActive(true);
        }

        if (string.IsNullOrEmpty(infoUrl))
        {
            infoButtonRoot.SetActive(false);
        }
        else { 
            infoButtonRoot.SetActive(true);
        }


        // Artifacts and profile icons are capped at 1 regardless of maxPurchaseableQuantity. With
        // that cap, quantity 1 disables both + and −. With a cap of 100, quantity 100 disables
        // only +, quantity 1 disables only −, and quantity 5 enables both.
        int refQuantity = maxPurchaseableQuantity;
        if (selectedItemRef.category.Equals(ItemCategory.Artifact.ToString()) || selectedOfferRef.type.Equals(ItemBaseType.Icon.ToString()))
        {
            refQuantity = 1;
        }
        if (quantityMultiplier >= refQuantity)
        {
            addQuantityButtonGroup.alpha = 0.5f;
            addQuantityButtonGroup.interactable = false;

            if (quantityMultiplier <= 1)
            {
                minusQuantityButtonGroup.alpha = 0.5f;
                minusQuantityButtonGroup.interactable = false;
            }
            else
            {
                minusQuantityButtonGroup.alpha = 1f;
                minusQuantityButtonGroup.interactable = true;
            }
        }
        else if (quantityMultiplier <= 1)
        {
            addQuantityButtonGroup.alpha = 1f;
            addQuantityButtonGroup.interactable = true;

            minusQuantityButtonGroup.alpha = 0.5f;
            minusQuantityButtonGroup.interactable = false;
        }
        else
        {
            addQuantityButtonGroup.alpha = 1f;
            addQuantityButtonGroup.interactable = true;
            minusQuantityButtonGroup.alpha = 1f;
            minusQuantityButtonGroup.interactable = true;
        }

        // Example: a price of 150 against a balance of 120 gems dims and disables purchase. The
        // ownership check only runs when the account can afford the price.
        int ownerBalance = 0;
        if (priceType.Equals(PriceType.Shard))
        {
            ownerBalance = AxieSessionHelper.GetAccountWallet().shardAmount;
        }
        else
        {
            ownerBalance = AxieSessionHelper.GetAccountWallet().gemAmount;
        }

        if (price > ownerBalance)
        {
            purchaseButtonGroup.alpha = 0.5f;
            purchaseButtonGroup.interactable = false;
        }
        else
        {
            if (IsOfferAlreadyOwned(selectedOfferRef, selectedItemRef))
            {
                purchaseButtonGroup.alpha = 0.5f;
                purchaseButtonGroup.interactable = false;
            }
            else
            {
                purchaseButtonGroup.alpha = 1f;
                purchaseButtonGroup.interactable = true;
            }
        }
        itemPriceText.text = price.ToString();

        // When the purchase button is not currently busy, the look just applied is recorded as its
        // idle state. While a request is in flight this step is skipped.
        InlineBusyTarget purchaseBusyTarget = purchaseButtonGroup.GetComponent<InlineBusyTarget>();
        if (purchaseBusyTarget != null && !purchaseBusyTarget.isBusy)
        {
            purchaseBusyTarget.CaptureCurrentIdleState(false, true, false);
        }
    }

    /// <summary>
    /// Opens the popup straight from an item type. It looks up the item base first, then the single
    /// offer tied to that item base, and applies the caller's quantity cap.
    /// </summary>
    public void DirectShowOfferByType(string type, int maxQuantity)
    {
        ItemBaseObj itemBaseRef = AxieDatabaseHelper.GetItemBaseByType(type);
        OfferBaseObj offerBaseRef = AxieDatabaseHelper.GetSingleOfferBaseByItemBaseId(itemBaseRef.id);
        SelectOffer(offerBaseRef, itemBaseRef, maxQuantity);
    }

    /// <summary>
    /// Fills the purchase popup for one offer. Null arguments close the popup instead. The offer is
    /// also registered with the session through SetPurchaseOffer.
    /// </summary>
    public void SelectOffer(OfferBaseObj offerBase, ItemBaseObj itemBase, int maxQuantity)
    {
        if (offerBase != null && itemBase != null)
        {
            this.selectedOfferRef = offerBase;
            this.selectedItemRef = itemBase;
            quantityMultiplier = 1;
            maxPurchaseableQuantity = maxQuantity;
            AxieSessionHelper.SetPurchaseOffer(selectedOfferRef);
            // Shard offers have no matching item art or rank of their own, so rank 1 and the shard
            // sprite are used. The name is built from shardQuantity.
            if (offerBase.type.Equals(ItemBaseType.Shard.ToString()))
            {
                itemBorder.sprite = AxieDatabaseHelper.GetItemRankSprite(1);
                itemRankNameText.text = AxieDatabaseHelper.GetItemRankName(1);
                itemImage.sprite = ResourceHelper.LoadItemSprite(ItemBaseType.Shard.ToString());
                itemOfferQuantityText.text = "";
                itemNameText.text = offerBase.shardQuantity.ToString() + " Shards";
                itemDescText.text = offerBase.shardQuantity.ToString() + " Shards";
                
            }
            else if (offerBase.type.Equals(ItemBaseType.Icon.ToString()))
            {
                ProfileIconBaseObj iconBaseRef = AxieDatabaseHelper.GetProfileIconById(offerBase.profileIconId);
                itemBorder.sprite = AxieDatabaseHelper.GetItemRankSprite(iconBaseRef.rank);
                itemRankNameText.text = AxieDatabaseHelper.GetItemRankName(iconBaseRef.rank);
                itemImage.sprite = ResourceHelper.LoadProfileIconSprite(offerBase.profileIconId);
                itemOfferQuantityText.text = "";
                itemNameText.text = iconBaseRef.name;
                itemDescText.text = "Unlock icon [" + iconBaseRef.name + "]";
            }
            else
            {
                itemBorder.sprite = AxieDatabaseHelper.GetItemRankSprite(itemBase.rank);
                itemRankNameText.text = AxieDatabaseHelper.GetItemRankName(itemBase.rank);
                itemImage.sprite = ResourceHelper.LoadItemSprite(selectedItemRef.imageUrl);
                itemOfferQuantityText.text = "x" + offerBase.quantity.ToString();
                itemNameText.text = selectedItemRef.name;
                itemDescText.text = selectedItemRef.desc;
            }
                


            // All stat slots are hidden first. Then one slot is filled per metadata entry, so the
            // item's metadata count must not exceed the number of stat slot arrays.
            for (int i=0;i<statRoots.Length; i++)
            {
                statRoots[i].SetActive(false);
            }

            ItemBaseMetadataObj[] metadatas = itemBase.metadatas.items;
            for (int i=0; i< metadatas.Length; i++)
            {
                ItemBaseMetadataObj metadata = metadatas[i];
                statNameTexts[i].text = metadata.name;
                statValueTexts[i].text = metadata.value;
                statImages[i].sprite = ResourceHelper.LoadStatSprite(metadata.imageUrl);
                statRoots[i].SetActive(true);
            }
            
            // Button states are computed before the popup is shown. Content sizes are recalculated
            // after it becomes active, so the layout measures the newly filled text.
            RefreshQuantityAndPrice();

            LobbyUiTransitionUtility.Show(popupPurchasePanel);
            ForceContentCalculate();
        }
        else
        {
            HidePopup();
        }
    }
    
    public void ClosePopup()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        HidePopup();
    }

    public void HidePopup()
    {
        LobbyUiTransitionUtility.Hide(popupPurchasePanel);
    }

    /// <summary>
    /// The purchase button is put into a busy "Purchasing..." state. If the lobby refuses to start
    /// the request under the purchase key, the method returns without sending anything.
    /// </summary>
    public void PurchaseOffer()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        InlineBusyTarget busyTarget = LobbyBusyButtonUtility.Prepare(purchaseButtonGroup, "Purchasing...", purchaseButtonText);
        if (!lobbyController.TryBeginInlineRequest(PurchaseOfferRequestKey, busyTarget))
        {
            return;
        }

        PurchaseOfferRequest purchaseOfferRequest = new PurchaseOfferRequest();
        // Sends the wallet id, the selected offer id and the current quantity. The callback reads
        // its result from APIHelper.instance.purchaseOfferResponse.
        PurchaseOfferRequestData data = new PurchaseOfferRequestData(
            AxieSessionHelper.GetAccountWallet().id,
            selectedOfferRef.id,
            quantityMultiplier);
        purchaseOfferRequest.data = data;
        APIHelper.PurchaseOffer(purchaseOfferRequest, CheckPurchaseOfferResponseAndDisplayObtainedResult);
    }

    /// <summary>
    /// Only items of type "EnergyPack" get a confirmation. Any other type makes this call do
    /// nothing. For example, an Energy factor of 5 with a current daily count of 3 shows the cap
    /// warning. Both messages lead to UseItem when confirmed.
    /// </summary>
    public void UsePurchasedItem()
    {
        ItemBaseObj itemBase = purchasedItem.ItemBase;

        if (itemBase.type.Equals("EnergyPack"))
        {
            int currentDailyEnergyCount = AxieSessionHelper.GetAccountWallet().AccountStat.dailyEnergyCount;
            int dailyEnergyCount = (int)itemBase.metadatas.GetItemBaseMetadataByName(ItemMetadataName.Energy).factor;
            if (currentDailyEnergyCount < dailyEnergyCount)
            {
                confirmationController.GetConfirmation("Cannot go beyond Energy Cap.<br>Consume one now?", UseItem);
            }
            else
            {
                confirmationController.GetConfirmation("Consume one now?", UseItem);
            }
            
        }
    }

    /// <summary>
    /// Consumes exactly one unit of purchasedItem. It reuses the purchase button as its busy
    /// indicator, under its own request key.
    /// </summary>
    public void UseItem()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        InlineBusyTarget busyTarget = LobbyBusyButtonUtility.Prepare(purchaseButtonGroup, "Using...", purchaseButtonText);
        if (!lobbyController.TryBeginInlineRequest(UseItemRequestKey, busyTarget))
        {
            return;
        }

        APIHelper.UseItem(AxieSessionHelper.GetAccountWallet().id, purchasedItem.id,1, CheckUseItemResponseAndRefresh);
    }

    /// <summary>
    /// A result code of "0" means success. The server response is applied, the local item count
    /// drops by 1, the affected lobby scopes are redrawn, and the obtained panel opens. On failure
    /// the key is released and the server message is shown, or "Request failed" when no response
    /// arrived.
    /// </summary>
    public void CheckUseItemResponseAndRefresh()
    {
        if (APIHelper.instance.useItemResponse != null && APIHelper.instance.useItemResponse.resultCode.Equals("0"))
        {
            LobbyMutationHelper.ApplyGenericItemResponse(APIHelper.instance.useItemResponse.data);

            AxieSessionHelper.ReduceAccountItemQuantityByAccountItemId(purchasedItem.id, 1);
            lobbyController.RefreshUi(
                LobbyUiScope.Header | LobbyUiScope.Quests | LobbyUiScope.Items | LobbyUiScope.Shop | LobbyUiScope.Forge | LobbyUiScope.Profile | LobbyUiScope.Season,
                false);
            lobbyController.EndInlineRequest(UseItemRequestKey);

            obtainedController.SetObtainedList(APIHelper.instance.useItemResponse.data);
            obtainedController.DisplayObtainedPanel();
        }
        else
        {
            lobbyController.EndInlineRequest(UseItemRequestKey);
            lobbyController.DisplayErrorPanel(APIHelper.instance.useItemResponse?.resultMessage ?? "Request failed");
        }

    }

    /// <summary>
    /// The popup is hidden before the result is checked, so it closes on success and on failure
    /// alike.
    /// </summary>
    public void CheckPurchaseOfferResponseAndDisplayObtainedResult()
    {
        HidePopup();

        if (APIHelper.instance.purchaseOfferResponse != null && APIHelper.instance.purchaseOfferResponse.resultCode.Equals("0"))
        {
            GenericItemResponseData response = APIHelper.instance.purchaseOfferResponse.data;
            // The amount spent is rebuilt from the current selection and quantity. They must not
            // change while the request is pending, or the local balance would be charged a
            // different amount.
            PriceType priceType = (PriceType)Enum.Parse(typeof(PriceType), selectedOfferRef.priceType);
            int price = selectedOfferRef.price * quantityMultiplier;

            if (priceType.Equals(PriceType.Shard))
            {
                AxieSessionHelper.UpdateShardSpent(price);
            }
            else
            {
                AxieSessionHelper.UpdateGemSpent(price);
            }

            LobbyMutationHelper.ApplyGenericItemResponse(response);

            // Offers without a daily limit do not track a local purchase count. Their repeat
            // ownership relies on the account offer's purchasedQuantity instead.
            if (selectedOfferRef.dailyLimit > 0)
            {
                AxieSessionHelper.UpdateOfferPurchaseCount(selectedOfferRef.id, quantityMultiplier);
            }

            ApplySeasonPassPurchaseAccountStat();

            // Artifact and season-pass purchases wait for a full wallet reload before the result
            // is shown. Other purchases redraw the listed scopes from local data right away.
            if (RequiresFullRefreshAfterPurchase())
            {
                pendingPurchaseOfferObtainedData = response;
                APIHelper.GetAccountWallet(
                    AxieSessionHelper.GetAccountWallet().id,
                    true,
                    CheckFullRefreshPurchaseAccountRefreshAndDisplayObtainedResult);
            }
            else
            {
                lobbyController.RefreshUi(
                    LobbyUiScope.Header | LobbyUiScope.Quests | LobbyUiScope.Items | LobbyUiScope.Shop | LobbyUiScope.Forge | LobbyUiScope.Profile | LobbyUiScope.Season,
                    false);
                CompletePurchaseOfferResponse(response);
            }
        }
        else
        {
            lobbyController.EndInlineRequest(PurchaseOfferRequestKey);
            // Failure path: the request key is released and the server's resultMessage is shown.
            lobbyController.DisplayErrorPanel(APIHelper.instance.purchaseOfferResponse.resultMessage);
        }
    }

    /// <summary>
    /// True when the selected item is an artifact, or when either the item type or the offer type
    /// is a season-pass type.
    /// </summary>
    private bool RequiresFullRefreshAfterPurchase()
    {
        return IsArtifactPurchase() ||
            IsSeasonPassItem(selectedItemRef) ||
            (selectedOfferRef != null && IsSeasonPassType(selectedOfferRef.type));
    }

    private bool IsArtifactPurchase()
    {
        return selectedItemRef != null &&
            !string.IsNullOrEmpty(selectedItemRef.category) &&
            selectedItemRef.category.Equals(ItemCategory.Artifact.ToString());
    }

    private bool IsSeasonPassItem(ItemBaseObj itemBase)
    {
        return itemBase != null && IsSeasonPassType(itemBase.type);
    }

    private bool IsSeasonPassType(string type)
    {
        // Prefix match, so any type string beginning with "SeasonPass" counts.
        return !string.IsNullOrEmpty(type) && type.StartsWith("SeasonPass");
    }

    /// <summary>
    /// Sets autoBattleEnabled locally, so the change takes effect before the wallet reload returns.
    /// It is skipped for other purchases or when no wallet or account stat exists.
    /// </summary>
    private void ApplySeasonPassPurchaseAccountStat()
    {
        if (!IsSeasonPassItem(selectedItemRef) &&
            (selectedOfferRef == null || !IsSeasonPassType(selectedOfferRef.type)))
        {
            return;
        }

        AccountWalletObj accountWallet = AxieSessionHelper.GetAccountWallet();
        if (accountWallet == null || accountWallet.AccountStat == null)
        {
            return;
        }

        accountWallet.AccountStat.autoBattleEnabled = 1;
    }

    /// <summary>
    /// When the reload is valid, the lobby takes the new wallet data. Otherwise every scope is
    /// redrawn from the existing session data. Either way the stored purchase response is then
    /// completed and cleared.
    /// </summary>
    private void CheckFullRefreshPurchaseAccountRefreshAndDisplayObtainedResult()
    {
        if (IsFullAccountRefreshResponseValid())
        {
            lobbyController.SetAccountWalletFullDataAndSyncLobbySilently();
        }
        else
        {
            lobbyController.RefreshUi(LobbyUiScope.All, false);
        }

        CompletePurchaseOfferResponse(pendingPurchaseOfferObtainedData);
        pendingPurchaseOfferObtainedData = null;
    }

    /// <summary>
    /// Checks each nested level for null before reading the next, so a partial or failed reply
    /// counts as invalid rather than throwing.
    /// </summary>
    private bool IsFullAccountRefreshResponseValid()
    {
        GetAccountWalletResponseWrapper response = APIHelper.instance.getAccountWalletResponseWrapper;
        return response != null &&
            response.resultCode != null &&
            response.resultCode.Equals("0") &&
            response.response != null &&
            response.response.data != null &&
            response.response.data.getAccountWallet != null;
    }

    /// <summary>
    /// The purchase key is released first, so it is freed even when data is null, and before
    /// TryUsePurchasedItem can start a use-item request on the same purchase button.
    /// </summary>
    private void CompletePurchaseOfferResponse(GenericItemResponseData data)
    {
        lobbyController.EndInlineRequest(PurchaseOfferRequestKey);

        if (data == null)
        {
            return;
        }

        obtainedController.SetObtainedList(data);
        obtainedController.DisplayObtainedPanel();
        TryUsePurchasedItem(data);
    }

    /// <summary>
    /// Only the first obtained item is checked. It triggers the use flow only when it is an energy
    /// pack with a positive quantity.
    /// </summary>
    private void TryUsePurchasedItem(GenericItemResponseData data)
    {
        if (data.obtainedItems == null || data.obtainedItems.Count <= 0)
        {
            return;
        }

        AccountItemObj obtainedItem = data.obtainedItems[0];
        if (obtainedItem != null && obtainedItem.ItemBase != null &&
            obtainedItem.ItemBase.type.Equals(ItemBaseType.EnergyPack.ToString()) &&
            obtainedItem.quantity > 0)
        {
            purchasedItem = obtainedItem;
            UsePurchasedItem();
        }
    }

    /// <summary>
    /// The layout group is disabled while the canvas is forced to update and horizontal sizes are
    /// applied by the fitter and then the group. It is re-enabled at the end.
    /// </summary>
    public void ForceContentCalculate()
    {
        layoutGroup.enabled = false;
        Canvas.ForceUpdateCanvases();
        contentSizeFitter.SetLayoutHorizontal();
        layoutGroup.SetLayoutHorizontal();
        layoutGroup.enabled = true;
    }


}
