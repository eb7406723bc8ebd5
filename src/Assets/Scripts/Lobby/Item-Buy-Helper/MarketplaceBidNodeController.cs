/*
 * Fills one row of the player's bid list with the item's rank border, image, name, seller, bid
 * price and a status. The status text and the state of the collect button are chosen from two
 * things: whether the auction's end time has passed and the bid's status code. CollectBid hands
 * the stored bid to the buy controller together with the collect button group, which is prepared
 * with a "Collecting..." label. SetItem must run first, because it stores the controller and the
 * bid that CollectBid uses.
 */
using System;
using DarkTonic.MasterAudio;
using Mixpanel;
using Newtonsoft.Json;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MarketplaceBidNodeController : MonoBehaviour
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
    public CanvasGroup collectButtonGroup;
    
    public MarketplaceItemBidObj marketplaceItemBidRef;
    public MarketplaceItemMiniObj marketplaceItemRef;
    public ItemBaseObj itemBaseRef;
    
    public void SetItem(MarketplaceBuyController marketplaceBuyController, MarketplaceItemBidObj marketplaceItemBidRef)
    {
        this.marketplaceBuyController = marketplaceBuyController;
        this.marketplaceItemBidRef = marketplaceItemBidRef;
        this.marketplaceItemRef = marketplaceItemBidRef.MarketplaceItem;
        // The rank and image come from the database record looked up by the item base id, not from
        // the marketplace object.
        this.itemBaseRef = AxieDatabaseHelper.GetItemBaseById(marketplaceItemRef.ItemBase.id);
        
        itemRankBorder.sprite = AxieDatabaseHelper.GetItemRankSprite(itemBaseRef.rank);
        itemImage.sprite = ResourceHelper.LoadItemSprite(itemBaseRef.imageUrl);
        var accountItem = marketplaceItemRef.AccountItem;
        itemNameText.text = MarketplaceHelper.GetMarketplaceItemName(accountItem);
        sellerText.text = marketplaceItemRef.AccountWallet.nickname + "'s";
        priceText.text = marketplaceItemBidRef.price.ToString();
        
        // The auction counts as ended when the current Unix time equals or passes endDate, so a
        // time exactly at the end already shows the ended texts.
        long unixTimestamp = DateUtil.GetCurrentUnixTimestamp();
        var endUnixTimestamp = marketplaceItemRef.endDate;
        if (unixTimestamp >= endUnixTimestamp)
        {
            timerRoot.SetActive(false);
            // Status 3 shows "Collected" with the button dimmed to 0.8 and disabled. This holds
            // both before and after the end time.
            if (marketplaceItemBidRef.status == 3)
            {
                bidStatusText.text = "Collected";
                
                collectButtonGroup.alpha = 0.8f;
                collectButtonGroup.interactable = false;
                collectButtonGroup.blocksRaycasts = false;
            }
            else if (marketplaceItemBidRef.status == 2)
            {
                // Status 2 leaves the button enabled whether or not the auction has ended.
                bidStatusText.text = "Bid Lost";
                
                collectButtonGroup.alpha = 1f;
                collectButtonGroup.interactable = true;
                collectButtonGroup.blocksRaycasts = true;
            }
            else
            {
                // After the end, any status other than 2 or 3 reads "Bid Won" and can be
                // collected.
                bidStatusText.text = "Bid Won";
                
                collectButtonGroup.alpha = 1f;
                collectButtonGroup.interactable = true;
                collectButtonGroup.blocksRaycasts = true;
            }
        }
        else
        {
            DateTime endTime = DateUtil.UnixTimeStampToDateTime(endUnixTimestamp);
            DateTime myTime = DateTime.Now;
            // The time left is the end time minus DateTime.Now, formatted once here. Nothing in
            // this class refreshes the timer afterwards.
            var timerString = DateUtil.GetDurationShort(endTime - myTime);
            timerText.text = timerString;
            timerRoot.SetActive(true);
            
            if (marketplaceItemBidRef.status == 3)
            {
                bidStatusText.text = "Collected";
                
                collectButtonGroup.alpha = 0.8f;
                collectButtonGroup.interactable = false;
                collectButtonGroup.blocksRaycasts = false;
            }
            else if (marketplaceItemBidRef.status == 2)
            {
                bidStatusText.text = "Bid Lost";
                
                collectButtonGroup.alpha = 1f;
                collectButtonGroup.interactable = true;
                collectButtonGroup.blocksRaycasts = true;
            }
            else
            {
                // While the auction is running, any other status reads "Bid Leading" with the
                // button disabled. Such a bid can therefore be collected only after the end time
                // passes.
                bidStatusText.text = "Bid Leading";
                
                collectButtonGroup.alpha = 0.8f;
                collectButtonGroup.interactable = false;
                collectButtonGroup.blocksRaycasts = false;
            }
        }
    }
    
    public void CollectBid()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        // When no buy controller has been assigned, the click only plays the sound.
        if (marketplaceBuyController != null)
        {
            marketplaceBuyController.CollectBid(marketplaceItemBidRef, LobbyBusyButtonUtility.Prepare(collectButtonGroup, "Collecting...", null));
        }
    }
}
