/*
 * Fills one row of an auction's bid history, either as the auction's start with the seller and
 * starting price, or as one bid with the bidder and bid price. Both setters write the same two
 * text fields, so the setter called last decides what the row shows.
 */
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MarketplaceBidHistoryNodeController : MonoBehaviour
{
    public TextMeshProUGUI descText;
    public TextMeshProUGUI priceText;
    
    public MarketplaceItemObj marketplaceItemRef;
    public MarketplaceItemBidObj marketplaceItemBidRef;
    
    public void SetMarketplaceItem(MarketplaceItemObj marketplaceItemRef)
    {
        this.marketplaceItemRef = marketplaceItemRef;
        descText.text = marketplaceItemRef.AccountWallet.nickname + " started auction";
        priceText.text = marketplaceItemRef.price.ToString();
    }
    
    public void SetMarketplaceItemBid(MarketplaceItemBidObj marketplaceItemBidRef)
    {
        this.marketplaceItemBidRef = marketplaceItemBidRef;
        descText.text = marketplaceItemBidRef.AccountWallet.nickname + " placed a bid";
        priceText.text = marketplaceItemBidRef.price.ToString();
    }
}
