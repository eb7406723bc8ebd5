/*
 * Builds the contents of a bid-history popup for one marketplace item and shows or hides that
 * popup. DisplayPopup plays a click sound, rebuilds the list and then activates the panel.
 * Rebuilding first destroys the nodes from the previous call, then creates a fresh set under
 * contentRoot in list order. The controllers list holds every node created by the last build so
 * that the next build can destroy them.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MarketplaceBidHistoryController : MonoBehaviour
{
    public GameObject popupPanel;
    public GameObject contentRoot;
    public List<MarketplaceBidHistoryNodeController> controllers;
    public List<MarketplaceItemBidObj> bidHistoryListRef;
    public MarketplaceItemObj marketplaceItemRef;

    public GameObject bidHistoryNodePrefab;

    public void SetBidHistoryList(List<MarketplaceItemBidObj> bidHistoryList, MarketplaceItemObj marketplaceItem)
    {
        // Clearing first stops nodes from piling up when the popup is opened for several items in
        // turn.
        RemoveAllNodes();
        
        this.bidHistoryListRef = bidHistoryList;
        this.marketplaceItemRef = marketplaceItem;
        controllers = new List<MarketplaceBidHistoryNodeController>();

        // The first node always shows the item itself, so the bids start at the second row. For
        // example, three bids with one null entry give three nodes: the item plus two bids.
        MarketplaceBidHistoryNodeController newItemNodeController = Instantiate(bidHistoryNodePrefab, contentRoot.transform.position, contentRoot.transform.rotation, contentRoot.transform).GetComponent<MarketplaceBidHistoryNodeController>();
        newItemNodeController.SetMarketplaceItem(marketplaceItem);
        controllers.Add(newItemNodeController);
        
        for (int i = 0; i < bidHistoryList.Count; i++)
        {
            MarketplaceItemBidObj itemBid = bidHistoryList[i];
            
            // Null entries are skipped and get no row.
            if (itemBid != null)
            {
                MarketplaceBidHistoryNodeController newItemBidNodeController = Instantiate(bidHistoryNodePrefab, contentRoot.transform.position, contentRoot.transform.rotation, contentRoot.transform).GetComponent<MarketplaceBidHistoryNodeController>();
                newItemBidNodeController.SetMarketplaceItemBid(itemBid);
                controllers.Add(newItemBidNodeController);    
            }
        }
    }

    public void RemoveAllNodes()
    {
        if (controllers != null)
        {
            foreach (MarketplaceBidHistoryNodeController controller in controllers)
            {
                Destroy(controller.gameObject);
            }

            // Nulling the list lets a second call pass the null check without doing anything.
            // SetBidHistoryList then creates a new list.
            controllers = null;
        }
    }

    public void DisplayPopup(List<MarketplaceItemBidObj> bidHistoryList, MarketplaceItemObj marketplaceItem)
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        // The list is filled before the panel is activated, so the popup opens with its rows
        // already in place.
        SetBidHistoryList(bidHistoryList, marketplaceItem);
        popupPanel.SetActive(true);
    }

    public void ClosePopup()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        popupPanel.SetActive(false);
    }
}
