/*
 * Fills one auction listing in the marketplace list from a MarketplaceItemObj and passes
 * bid-button clicks on to the buy controller. SetItem stores the listing, its account item and
 * that item's base item, then sets the sprites, name, seller, price, bid status and timer from
 * them. DisplayBidScreen uses the controller stored by SetItem, so SetItem has to run before any
 * click.
 */
using System;
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MarketplaceAuctionItemNodeController : MonoBehaviour
{
    public MarketplaceBuyController marketplaceBuyController;

    public Image itemRankBorder;
    public Image itemImage;
    public TextMeshProUGUI itemNameText;
    public TextMeshProUGUI priceText;
    public TextMeshProUGUI sellerText;
    public TextMeshProUGUI bidStatusText;
    public GameObject timerRoot;
    public TextMeshProUGUI timerText;
    public CanvasGroup placeBidButtonGroup;
    
    public MarketplaceItemObj marketplaceItemRef;
    public AccountItemObj accountItemRef;
    public ItemBaseObj itemBaseRef;
    
    public void SetItem(MarketplaceBuyController marketplaceBuyController, MarketplaceItemObj marketplaceItemRef)
    {
        this.marketplaceBuyController = marketplaceBuyController;
        this.marketplaceItemRef = marketplaceItemRef;
        this.accountItemRef = marketplaceItemRef.AccountItem;
        this.itemBaseRef = accountItemRef.ItemBase;
        
        itemRankBorder.sprite = AxieDatabaseHelper.GetItemRankSprite(itemBaseRef.rank);
        itemImage.sprite = ResourceHelper.LoadItemSprite(itemBaseRef.imageUrl);
        itemNameText.text = MarketplaceHelper.GetMarketplaceItemName(accountItemRef);
        sellerText.text = "Seller: " + marketplaceItemRef.AccountWallet.nickname;
        
        // A latest bid counts only when it has a non-empty id. The price shown is then the latest
        // bid plus the minimum step, so a bid of 100 with a step of 5 shows 105. Without a bid,
        // the listing's own price is shown.
        if (marketplaceItemRef.latestBid != null && marketplaceItemRef.latestBid.id != null && !marketplaceItemRef.latestBid.id.Equals(""))
        {
            bidStatusText.text = "[Latest Bid: " + marketplaceItemRef.latestBid.price.ToString() + " Gem by " + marketplaceItemRef.latestBid.AccountWallet.nickname + "]";
            
            var minPriceDelta = AxieDatabaseHelper.GetMinPriceDelta();
            var currentPrice = marketplaceItemRef.latestBid.price + minPriceDelta;
            priceText.text = currentPrice.ToString();
        }
        else
        {
            bidStatusText.text = "[No Bids]";
            priceText.text = marketplaceItemRef.price.ToString();
        }
        

        long unixTimestamp = DateUtil.GetCurrentUnixTimestamp();
        var endUnixTimestamp = marketplaceItemRef.endDate;
        // An ongoing auction whose end time has passed hides the timer and dims and disables the
        // bid button. Any other status or time shows the timer and enables the button.
        if (marketplaceItemRef.status == (int)MarketplaceItemStatus.ONGOING && unixTimestamp >= endUnixTimestamp)
        {
            timerRoot.SetActive(false);
            placeBidButtonGroup.alpha = 0.8f;
            placeBidButtonGroup.interactable = false;
            placeBidButtonGroup.blocksRaycasts = false;
        }
        else
        {
            // The remaining time is the end time minus the local clock, formatted in short form.
            DateTime endTime = DateUtil.UnixTimeStampToDateTime(endUnixTimestamp);
            DateTime myTime = DateTime.Now;
            var timerString = DateUtil.GetDurationShort(endTime - myTime);
            timerText.text = timerString;
            timerRoot.SetActive(true);
            placeBidButtonGroup.alpha = 1f;
            placeBidButtonGroup.interactable = true;
            placeBidButtonGroup.blocksRaycasts = true;
        }
    }
    
    public void DisplayBidScreen()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        // The controller is only assigned in SetItem. A click before that plays the sound and does
        // nothing else.
        if (marketplaceBuyController != null)
        {
            marketplaceBuyController.InitiateDisplayPlaceBid(marketplaceItemRef);
        }
    }
}
