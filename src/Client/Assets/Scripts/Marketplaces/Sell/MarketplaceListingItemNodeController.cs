/*
 * Fills one row of the seller's listing list from a MarketplaceItemObj and routes that row's
 * button presses to the sell controller. SetItem hides the node and resets every widget to a
 * baseline. It then fills the image, name and price, and picks which buttons, timer and status to
 * show from two facts: whether a latest bid exists, and whether status is 1 with the end time
 * reached. It reveals the node only at the end. The node's own CanvasGroup is found or added on
 * first use. The three button handlers play a click sound, then pass the listing and a busy-button
 * handle to the controller.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MarketplaceListingItemNodeController : MonoBehaviour
{

	/// <summary>
	/// Cached by GetRootCanvasGroup; kept private so it is never set from the inspector.
	/// </summary>
	private CanvasGroup rootCanvasGroup;
	public MarketplaceSellController marketplaceSellController;
	public Image itemRankBorder;
	public Image itemImage;
	public TextMeshProUGUI itemNameText;
	public TextMeshProUGUI priceText;
	public GameObject timerRoot;
	public TextMeshProUGUI timerText;
	public GameObject statusRoot;
	public TextMeshProUGUI statusText;
	public TextMeshProUGUI viewBidsText;
	public CanvasGroup viewBidsButtonGroup;
	public CanvasGroup collectButtonGroup;
	public CanvasGroup relistButtonGroup;
	public GameObject viewBidsButton;
	public GameObject relistButton;

	public MarketplaceItemObj marketplaceItemRef;
	public AccountItemObj accountItemRef;
	public ItemBaseObj itemBaseRef;

	public void SetItem(MarketplaceSellController marketplaceSellController, MarketplaceItemObj marketplaceItemRef)
	{
		this.marketplaceSellController = marketplaceSellController;
		// The node is hidden before anything is filled, so a half-updated row is never shown or
		// clickable. Only the success path reaches the final SetNodeReadyState(true).
		SetNodeReadyState(false);
		// Reset runs on every call because nodes can be reused, and leftover buttons, timer or
		// status from a previous listing would otherwise stay visible.
		ResetDisplayState();

		this.marketplaceItemRef = marketplaceItemRef;

		// On missing listing, account item or item base, texts and sprites are blanked and the
		// method returns. The node stays hidden, with alpha 0 and no raycasts.
		if (marketplaceItemRef == null || marketplaceItemRef.AccountItem == null || marketplaceItemRef.AccountItem.ItemBase == null) {
			accountItemRef = null;
			itemBaseRef = null;
			itemNameText.text = "";
			priceText.text = "";
			timerText.text = "";
			statusText.text = "";
			itemRankBorder.sprite = null;
			itemImage.sprite = null;
			return;
		}

		accountItemRef = marketplaceItemRef.AccountItem;
		itemBaseRef = accountItemRef.ItemBase;

		itemRankBorder.sprite = AxieDatabaseHelper.GetItemRankSprite(itemBaseRef.rank);
		itemImage.sprite = ResourceHelper.LoadItemSprite(itemBaseRef.imageUrl);

		itemNameText.text = MarketplaceHelper.GetMarketplaceItemName(accountItemRef);

		// A bid counts only when latestBid exists and its id is neither null nor empty.
		bool hasBid = marketplaceItemRef.latestBid != null && marketplaceItemRef.latestBid.id != null && !marketplaceItemRef.latestBid.id.Equals("");

		// Both values are Unix timestamps. With endDate 1000 and current time 1000, the >= checks
		// below treat the listing as ended.
		long currentTime = DateUtil.GetCurrentUnixTimestamp();
		long endTime = marketplaceItemRef.endDate;

		// With a bid, the price shown is the latest bid price rather than the listing price.
		// View-bids is enabled and relist hidden whether or not the listing has ended.
		if (hasBid)
		{
			viewBidsText.text = "BIDS (" + marketplaceItemRef.bidCount.ToString() + ")";
			priceText.text = marketplaceItemRef.latestBid.price.ToString();
			viewBidsButtonGroup.alpha = 1;
			viewBidsButtonGroup.interactable = true;
			viewBidsButtonGroup.blocksRaycasts = true;
			viewBidsButton.SetActive(true);
			relistButton.SetActive(false);
		}
		else
		{
			priceText.text = marketplaceItemRef.price.ToString();
			// With no bid, status 1 and the end time reached, relist replaces view-bids. Otherwise
			// view-bids stays visible but dimmed to 0.8 and not clickable, labelled "NO BIDS".
			if (marketplaceItemRef.status == 1 && currentTime >= endTime)
			{
				//expired
				viewBidsButton.SetActive(false);
				relistButton.SetActive(true);
			}
			else
			{
				viewBidsText.text = "NO BIDS";
				viewBidsButtonGroup.alpha = 0.8f;
				viewBidsButtonGroup.interactable = false;
				viewBidsButtonGroup.blocksRaycasts = false;
				viewBidsButton.SetActive(true);
				relistButton.SetActive(false);
			}
		}

		// Same condition as the no-bid branch, checked again for every listing. It enables collect
		// and shows "Sold" when a bid exists, otherwise "Expired", in place of the timer.
		if (marketplaceItemRef.status == 1 && currentTime >= endTime)
		{
			collectButtonGroup.alpha = 1;
			collectButtonGroup.interactable = true;
			collectButtonGroup.blocksRaycasts = true;

			if (hasBid)
			{
				statusText.text = "Sold";
			}
			else
			{
				statusText.text = "Expired";
			}

			timerRoot.SetActive(false);
			statusRoot.SetActive(true);
		}
		else
		{
			collectButtonGroup.alpha = 0.8f;
			collectButtonGroup.interactable = false;
			collectButtonGroup.blocksRaycasts = false;

			// Remaining time is the end date minus the local clock, formatted by GetDurationShort.
			DateTime endDate = DateUtil.UnixTimeStampToDateTime(endTime);
			DateTime now = DateTime.Now;
			string durationString = DateUtil.GetDurationShort(endDate - now);

			timerText.text = durationString;
			timerRoot.SetActive(true);
			statusRoot.SetActive(false);
		}

		SetNodeReadyState(true);
	}

	private void ResetDisplayState()
	{
		viewBidsText.text = "";
		timerText.text = "";
		statusText.text = "";
		timerRoot.SetActive(false);
		statusRoot.SetActive(false);
		viewBidsButton.SetActive(false);
		relistButton.SetActive(false);
		// Baseline: view-bids and collect dimmed and not clickable, relist fully enabled. SetItem
		// then overrides these per case.
		SetCanvasGroupState(viewBidsButtonGroup, 0.8f, false, false);
		SetCanvasGroupState(collectButtonGroup, 0.8f, false, false);
		SetCanvasGroupState(relistButtonGroup, 1, true, true);
	}

	/// <summary>
	/// Ignores a null group, so unassigned inspector references do not throw here.
	/// </summary>
	private static void SetCanvasGroupState(CanvasGroup canvasGroup, float alpha, bool interactable, bool blocksRaycasts)
	{
		if (canvasGroup == null)
		{
			return;
		}

		canvasGroup.alpha = alpha;
		canvasGroup.interactable = interactable;
		canvasGroup.blocksRaycasts = blocksRaycasts;
	}

	private void SetNodeReadyState(bool isReady)
	{
		CanvasGroup rootCanvasGroup = GetRootCanvasGroup();
		rootCanvasGroup.alpha = isReady ? 1 : 0;
		rootCanvasGroup.interactable = isReady;
		rootCanvasGroup.blocksRaycasts = isReady;
	}

	/// <summary>
	/// Looks for a CanvasGroup on this GameObject and adds one if none exists, so SetNodeReadyState
	/// works without extra scene setup.
	/// </summary>
	private CanvasGroup GetRootCanvasGroup()
	{
		if (rootCanvasGroup == null)
		{
			rootCanvasGroup = GetComponent<CanvasGroup>();
			if (rootCanvasGroup == null)
			{
				rootCanvasGroup = gameObject.AddComponent<CanvasGroup>();
			}
		}

		return rootCanvasGroup;
	}

	public void RelistItem()
	{
		DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("ButtonClick", 1f, null, 0f, null, null);
		// SetItem sets the controller; if it is still null, the press only plays the sound.
		if (marketplaceSellController != null)
		{
			marketplaceSellController.RelistMarketplaceItem(
				marketplaceItemRef,
				LobbyBusyButtonUtility.Prepare(relistButtonGroup, "Relisting...")
			);
		}
	}

	public void CollectItem()
	{
		DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("ButtonClick", 1f, null, 0f, null, null);
		if (marketplaceSellController != null)
		{
			// The collect group becomes the busy button labelled "Collecting..." while the
			// controller handles the request.
			marketplaceSellController.CollectMarketplaceItem(
				marketplaceItemRef,
				LobbyBusyButtonUtility.Prepare(collectButtonGroup, "Collecting...")
			);
		}
	}

	public void ViewBids()
	{
		DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("ButtonClick", 1f, null, 0f, null, null);
		if (marketplaceSellController != null)
		{
			marketplaceSellController.InitializeViewBids(
				marketplaceItemRef,
				LobbyBusyButtonUtility.Prepare(viewBidsButtonGroup, "Loading...")
			);
		}
	}

}
