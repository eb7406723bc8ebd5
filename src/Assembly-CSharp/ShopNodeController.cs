/*
 * Fills one shop entry from an offer and the account's purchase record, then passes the choice
 * back to the owning ShopController. SetOffer sets the currency icon and picks the image, name,
 * price and quantity by offer type. It asks the controller whether the offer is owned, shows a
 * countdown when the offer expires, and applies the daily purchase limit. It stores the resulting
 * cap in maxQuantity, which SelectOffer passes on, so SetOffer must run before SelectOffer.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DarkTonic.MasterAudio;

using Debug = UnityEngine.Debug;
using System;

public class ShopNodeController : MonoBehaviour
{
    #region Export Variables Below

    public ShopController shopController;
    public Button rootButton;
    public Image itemImage;
    public TextMeshProUGUI itemNameText;
    public TextMeshProUGUI itemPriceText;
    public TextMeshProUGUI itemQuantityText;

    public TextMeshProUGUI dailyLimitText;

    public GameObject shardPriceImage;
    public GameObject gemPriceImage;
    public GameObject energyPriceImage;

    public GameObject timerRoot;
    public TextMeshProUGUI timerText;

    #endregion
    #region Private Variables Below

    public OfferBaseObj offerRef;
    public ItemBaseObj itemBaseRef;
    public AccountOfferObj accountOfferRef;

    #endregion

    #region Utility Functions Below

    public void SetOffer(ShopController shopController, OfferBaseObj offerRef, AccountOfferObj accountOfferRef)
    {
        this.shopController = shopController;
        this.accountOfferRef = accountOfferRef;

        this.offerRef = offerRef;

        // Enum.Parse throws if priceType is not a PriceType name; any parsed value other than
        // Shard shows the gem icon.
        if (((PriceType)System.Enum.Parse(typeof(PriceType), offerRef.priceType)).Equals(PriceType.Shard))
        {
            shardPriceImage.SetActive(true);
            gemPriceImage.SetActive(false);
        }
        else
        {
            //gem
            shardPriceImage.SetActive(false);
            gemPriceImage.SetActive(true);
        }


        // Shard offers never ask the controller, so for them this stays false; the value later
        // decides whether the button can be pressed.
        var alreadyOwned = false;

        if (offerRef.type.Equals(ItemBaseType.Shard.ToString()))
        {
            itemImage.sprite = ResourceHelper.LoadItemSprite(ItemBaseType.Shard.ToString());
            itemNameText.text = offerRef.shardQuantity.ToString() + " Shards";
            itemPriceText.text = offerRef.price.ToString();

            itemQuantityText.text = "";
        }
        else if (offerRef.type.Equals(ItemBaseType.Icon.ToString()))
        {
            var iconRef = AxieDatabaseHelper.GetProfileIconById(offerRef.profileIconId);

            itemImage.sprite = ResourceHelper.LoadProfileIconSprite(offerRef.profileIconId);
            itemNameText.text = iconRef.name;

            // Without a controller the icon counts as not owned.
            alreadyOwned = shopController != null && shopController.IsOfferAlreadyOwned(offerRef, null, accountOfferRef);

            if (alreadyOwned)
            {
                itemPriceText.text = "Owned";

                shardPriceImage.SetActive(false);
                gemPriceImage.SetActive(false);
            }
            else
            {
                itemPriceText.text = offerRef.price.ToString();
            }

            itemQuantityText.text = "";
        }
        else
        {
            // Any type other than Shard or Icon is treated as an item; itemBaseRef is kept so
            // SelectOffer can pass it on.
            itemBaseRef = AxieDatabaseHelper.GetItemBaseById(offerRef.offerBaseItemBaseId);

            alreadyOwned = shopController != null && shopController.IsOfferAlreadyOwned(offerRef, itemBaseRef, accountOfferRef);

            itemImage.sprite = ResourceHelper.LoadItemSprite(itemBaseRef.imageUrl);
            itemNameText.text = itemBaseRef.name;
            itemPriceText.text = alreadyOwned ? "Owned" : offerRef.price.ToString();
            itemQuantityText.text = "x" + offerRef.quantity.ToString();

            if (alreadyOwned)
            {
                shardPriceImage.SetActive(false);
                gemPriceImage.SetActive(false);
            }
        }

        // When the offer has no expiry, timerRoot is left in whatever state it already had.
        if (OfferHelper.HasExpiry(offerRef, DateUtil.GetCurrentUnixTimestamp()))
        {
            var endDate = DateUtil.UnixTimeStampToDateTime(offerRef.endDate);
            var currentTime = System.DateTime.Now;

            if (endDate > currentTime)
            {
                var timeDuration = DateUtil.GetDurationShort(endDate - currentTime);
                timerText.text = timeDuration;

                timerRoot.SetActive(true);
            }
            else
            {
                timerRoot.SetActive(false);
            }
        }

        if (offerRef.dailyLimit > 0)
        {
            {
                // Purchases only count if the last one was at or after the start of today in UTC.
                // For example, dailyLimit 3 with 1 bought today shows "Daily 1/3" and allows 2
                // more; a purchase from yesterday shows "Daily 0/3" and allows 3.
                var todayTime = DateUtil.GetStartOfDayUTCWithDayOffSet(0);

                var purchasedQuantity = 0;
                if (accountOfferRef != null && DateUtil.UnixTimeStampToDateTimeUtc(accountOfferRef.lastPurchasedDate) >= todayTime)
                {
                    purchasedQuantity = accountOfferRef.purchasedQuantity;
                }

                dailyLimitText.text = "Daily " + purchasedQuantity.ToString() + "/" + offerRef.dailyLimit.ToString();

                var tempMaxQuantity = offerRef.dailyLimit - purchasedQuantity;

                maxQuantity = tempMaxQuantity;

                // The button is disabled once the daily allowance is used up, or when the offer is
                // already owned.
                if(tempMaxQuantity <= 0 || alreadyOwned)
                {
                    rootButton.interactable = false;
                }
                else
                {
                    rootButton.interactable = true;
                }

                // Returning here keeps the limited maxQuantity and the limit text; otherwise the
                // defaults below would overwrite them.
                return;
            }
        }

        rootButton.interactable = !alreadyOwned;

        // Offers without a daily limit are capped at 100 per selection.
        maxQuantity = 100;
        dailyLimitText.text = "";
    }

    /// <summary>
    /// Upper bound on quantity passed to SelectOffer; it holds 100 until SetOffer writes it.
    /// </summary>
    public int maxQuantity = 100;

    public void SelectOffer()
    {
        // The click sound plays even when no controller is set and nothing is selected.
        MasterAudio.PlaySoundAndForget("ButtonClick");
        if (shopController != null)
        {
            shopController.SelectOffer(offerRef, itemBaseRef,  maxQuantity);
        }
    }

    #endregion
}
