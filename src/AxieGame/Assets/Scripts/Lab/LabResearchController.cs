/*
 * Drives a lab panel where the player views and activates four timed boosts: experience, AXP,
 * shard and an auth charm. InitiateLabResearch loads the item bases for each kind.
 * RefreshResearchStatus then rebuilds a map from item base to the player's owned account item and
 * redraws each section from the account stat's end dates and multipliers. An activation goes
 * through TryBeginResearchRequest, which records the pending item, and then APIHelper.UseItem. Its
 * callback either applies the consumption and new boost times to the local session and shows the
 * obtained panel, or cancels and shows the server's error. All four activations share one request
 * key and the two pending fields, so a callback reads whichever item began the request.
 */
using DarkTonic.MasterAudio;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.Events;
using UnityEngine.UI;

public class LabResearchController : MonoBehaviour
{
    /// <summary>
    /// Every activation passes this same key, so the lobby controller sees exp, AXP, shard and auth
    /// charm uses as one kind of inline request rather than four.
    /// </summary>
    private const string LabResearchRequestKey = "lab-research.use-item";

    public GameObject labResearchPanel;
    public AxieLobbyController lobbyController;
    public ObtainedController obtainedController;
    public AxieTransitionController transitionController;
    public ConfirmationController confirmationController;
    /// <summary>
    /// Filled by InitiateLabResearch from the item database. Each list backs a carousel whose
    /// position is held in the matching ItemIndex field further down.
    /// </summary>
    public List<ItemBaseObj> axpBoosterItemBases;
    public List<ItemBaseObj> shardBoosterItemBases;
    public List<ItemBaseObj> expBoosterItemBases;
    /// <summary>
    /// A single item base for the auth charm; unlike the boosters it has no carousel and no index.
    /// </summary>
    public ItemBaseObj authCharmItemBase;
    /// <summary>
    /// Rebuilt from scratch by RefreshAccountItemsMap. An item base the player owns none of has no
    /// key, which the refresh methods read as a count of 0 and the activate methods read as nothing
    /// to use.
    /// </summary>
    public Dictionary<ItemBaseObj, AccountItemObj> accountItemsMap;

    /// <summary>
    /// Each boost section has the same widgets: an active-effect overlay, rank border, item icon,
    /// owned count, factor and duration labels, and the activate button with a canvas group that
    /// sets its fade and interactivity.
    /// </summary>
    public GameObject expBoostActiveEffect;
    public Image expBoostItemBorderImage;
    public Image expBoostItemImage;
    public TextMeshProUGUI expBoostItemCountText;
    public TextMeshProUGUI expBoostFactorText;
    public TextMeshProUGUI expBoostDurationText;
    public TextMeshProUGUI expBoostActivateButtonText;
    public CanvasGroup expBoostActivateButtonGroup;
    /// <summary>
    /// Position in expBoosterItemBases of the booster on show. Next and Prev wrap it within the
    /// list, and every refresh reads the item base at this index, so it has to stay within the
    /// list's range.
    /// </summary>
    public int expBoostItemIndex;

    public GameObject axpBoostActiveEffect;
    public Image axpBoostItemBorderImage;
    public Image axpBoostItemImage;
    public TextMeshProUGUI axpBoostItemCountText;
    public TextMeshProUGUI axpBoostFactorText;
    public TextMeshProUGUI axpBoostDurationText;
    public TextMeshProUGUI axpBoostActivateButtonText;
    public CanvasGroup axpBoostActivateButtonGroup;
    public int axpBoostItemIndex;

    public GameObject shardBoostActiveEffect;
    public Image shardBoostItemBorderImage;
    public Image shardBoostItemImage;
    public TextMeshProUGUI shardBoostItemCountText;
    public TextMeshProUGUI shardBoostFactorText;
    public TextMeshProUGUI shardBoostDurationText;
    public TextMeshProUGUI shardBoostActivateButtonText;
    public CanvasGroup shardBoostActivateButtonGroup;
    public int shardBoostItemIndex;
    
    /// <summary>
    /// The auth charm section has no factor label, because only a duration is shown for it.
    /// </summary>
    public GameObject authCharmActiveEffect;
    public Image authCharmItemBorderImage;
    public Image authCharmItemImage;
    public TextMeshProUGUI authCharmItemCountText;
    public TextMeshProUGUI authCharmDurationText;
    public TextMeshProUGUI authCharmActivateButtonText;
    public CanvasGroup authCharmActivateButtonGroup;

    /// <summary>
    /// Set to true by the matching refresh method while that boost is running. The Initiate methods
    /// read them to ask for confirmation before a running boost is replaced.
    /// </summary>
    public bool hasActivatedExpEffect;
    public bool hasActivatedAxpEffect;
    public bool hasActivatedShardEffect;
    /// <summary>
    /// Kept between TryBeginResearchRequest and the UseItem callback, so the callback knows which
    /// account item to decrement and whose metadata to apply. ClearPendingResearchRequest resets
    /// both after either outcome.
    /// </summary>
    private AccountItemObj pendingResearchAccountItem;
    private ItemBaseObj pendingResearchItemBase;

    /// <summary>
    /// Refreshes first, so the panel opens with current counts and timers rather than the ones from
    /// the last refresh.
    /// </summary>
    public void RefreshStatusAndDisplayLabResearch()
    {
        RefreshResearchStatus();
        DisplayLabResearch();
    }

    /// <summary>
    /// Must run before any refresh, because RefreshExpBoostStatus indexes expBoosterItemBases and
    /// RefreshAuthCharmStatus reads authCharmItemBase.
    /// </summary>
    public void InitiateLabResearch()
    {
        axpBoosterItemBases = AxieDatabaseHelper.GetItemBaseListByType(ItemBaseType.AxpBooster);
        expBoosterItemBases = AxieDatabaseHelper.GetItemBaseListByType(ItemBaseType.ExpBooster);
        shardBoosterItemBases = AxieDatabaseHelper.GetItemBaseListByType(ItemBaseType.ShardBooster);
        // The auth charm is looked up by the enum's name as a string and yields one item base
        // rather than a list.
        authCharmItemBase = AxieDatabaseHelper.GetItemBaseByType(ItemBaseType.AuthCharm.ToString());
        
        RefreshResearchStatus();
    }

    /// <summary>
    /// The map is rebuilt first because every section reads owned quantities from it. The four
    /// section refreshes can run in any order, since each writes only its own widgets and flag.
    /// </summary>
    public void RefreshResearchStatus()
    {
        RefreshAccountItemsMap();
        RefreshAxpBoostStatus();
        RefreshShardBoostStatus();
        RefreshExpBoostStatus();
        RefreshAuthCharmStatus();
    }

    /// <summary>
    /// For each known item base, finds the first account item whose item-base id matches and stores
    /// it under that item base. For example, if the player holds account items for two of three AXP
    /// boosters, the map gets two AXP keys and the third booster shows a count of 0.
    /// </summary>
    public void RefreshAccountItemsMap()
    {
        accountItemsMap = new Dictionary<ItemBaseObj, AccountItemObj>();
        List<AccountItemObj> accountItemList = AxieSessionHelper.GetAccountItemsList();

        // If the AXP or shard list was never loaded, that kind gets no map entries.
        if (axpBoosterItemBases != null)
        {
            foreach (ItemBaseObj axpBoosterItemBase in axpBoosterItemBases)
            {
                foreach (AccountItemObj accountItem in accountItemList)
                {
                    if (accountItem.accountItemItemBaseId.Equals(axpBoosterItemBase.id))
                    {
                        accountItemsMap.Add(axpBoosterItemBase, accountItem);
                        // The loop stops at the first match, so a second account item with the
                        // same item-base id is ignored.
                        break;
                    }
                }
            }
        }

        if (shardBoosterItemBases != null)
        {
            foreach (ItemBaseObj shardBoosterItemBase in shardBoosterItemBases)
            {
                foreach (AccountItemObj accountItem in accountItemList)
                {
                    if (accountItem.accountItemItemBaseId.Equals(shardBoosterItemBase.id))
                    {
                        accountItemsMap.Add(shardBoosterItemBase, accountItem);
                        break;
                    }
                }
            }
        }

        foreach (ItemBaseObj expBoosterItemBase in expBoosterItemBases)
        {
            foreach (AccountItemObj accountItem in accountItemList)
            {
                if (accountItem.accountItemItemBaseId.Equals(expBoosterItemBase.id))
                {
                    accountItemsMap.Add(expBoosterItemBase, accountItem);
                    break;
                }
            }
        }

        // The auth charm has a single item base, so one scan of the account items is enough to
        // find its entry.
        foreach (AccountItemObj accountItem in accountItemList)
        {
            if (accountItem.accountItemItemBaseId.Equals(authCharmItemBase.id)) 
            {
                accountItemsMap.Add(authCharmItemBase, accountItem);
                break;
            }
        }
    }

    /// <summary>
    /// Redraws the exp section for the booster at expBoostItemIndex. It compares the running boost,
    /// read from the account stat, with what the selected item would give, then picks the button
    /// state from that comparison and the owned count.
    /// </summary>
    private void RefreshExpBoostStatus() {
        AccountStatObj accountStat = AxieSessionHelper.GetAccountWallet().AccountStat;
        ItemBaseObj itemBase = expBoosterItemBases[expBoostItemIndex];

        bool isActivatedEffect = false;
        int consumedHourDurationLeft = 0;
        int itemHourDuration = 0;
        float consumedMultiplier = 0f;
        float itemMultiplier = 0f;

        //consumed booster
        if (accountStat.expBoostEndDate > 0) 
        {
            // An end date of 0 or less means no exp boost is recorded. Otherwise the boost counts
            // as running only while its end date is still after the local current time.
            System.DateTime effectEndDate = DateUtil.UnixTimeStampToDateTime(accountStat.expBoostEndDate);
            System.DateTime currentDate = System.DateTime.Now;
            if (effectEndDate > currentDate) 
            {
                isActivatedEffect = true;
                consumedMultiplier = accountStat.expMultiplier;

                System.TimeSpan durationLeft = effectEndDate - currentDate;
                // Remaining time is rounded up to whole hours, so 2 h 10 min left shows as 3 and
                // any positive remainder shows as at least 1. Just after a 24-hour booster is
                // used, about 23.99 hours remain, which rounds to 24 and matches the item's own
                // duration.
                int durationInHours = Mathf.CeilToInt((float) durationLeft.TotalHours);

                if (durationInHours > 0) {
                    consumedHourDurationLeft = durationInHours;
                }
            }
        }

        // The selected item's Duration and Experience metadata give its hour count and its
        // multiplier. The cast truncates the duration factor to a whole number of hours.
        ItemBaseMetadataObj itemDurationObj = itemBase.metadatas.GetItemBaseMetadataByName(ItemMetadataName.Duration);
        ItemBaseMetadataObj itemMultiplierObj = itemBase.metadatas.GetItemBaseMetadataByName(ItemMetadataName.Experience);
        itemHourDuration = (int) itemDurationObj.factor;
        itemMultiplier = itemMultiplierObj.factor;

        if (isActivatedEffect) {
            if (consumedMultiplier.Equals(itemMultiplier)) {
                // The 0% format multiplies by 100 and rounds, so a factor of 0.5 shows as 50%.
                // When the running multiplier differs from the selected item's, both are shown as
                // running>selected, for example 50%>100%.
                expBoostFactorText.text = string.Format("{0:0%}", itemMultiplier);
            } else {
                expBoostFactorText.text = string.Format("{0:0%}>{1:0%}", consumedMultiplier, itemMultiplier);
            }


            // Shows remaining>item hours, such as 3>24 Hours, unless the rounded remainder equals
            // the item's duration.
            if (consumedHourDurationLeft.Equals(itemHourDuration)) {
                expBoostDurationText.text = string.Format("{0} Hours", itemHourDuration);
            } else {
                expBoostDurationText.text = string.Format("{0}>{1} Hours", consumedHourDurationLeft, itemHourDuration);
            }
        } else {
            expBoostFactorText.text = string.Format("{0:0%}", itemMultiplier);
            expBoostDurationText.text = string.Format("{0} Hours", itemHourDuration);
        }

        //count
        int accountItemQuantity = 0;
        // No map entry means the player owns none of the selected booster.
        if (accountItemsMap.ContainsKey(itemBase)) {
            accountItemQuantity = accountItemsMap[itemBase].quantity;
        }

        expBoostItemBorderImage.sprite = AxieDatabaseHelper.GetItemRankSprite(itemBase.rank);
        expBoostItemImage.sprite = ResourceHelper.LoadItemSprite(itemBase.imageUrl);
        expBoostItemCountText.text = accountItemQuantity + "";

        if (isActivatedEffect) {
            hasActivatedExpEffect = true;
            // A running boost that matches the selected item in both multiplier and rounded hours
            // left leaves nothing to replace, so the button is faded to 0.5 and disabled. If
            // either differs and the player owns the item, the button offers REPLACE; with none
            // owned it stays disabled and reads ACTIVE. For example, an hour after a 24-hour
            // booster is used, 23 hours left no longer equals 24, so the same booster can be
            // offered again.
            if (consumedHourDurationLeft.Equals(itemHourDuration) && itemMultiplier.Equals(consumedMultiplier)) {
                expBoostActivateButtonGroup.alpha = 0.5f;
                expBoostActivateButtonGroup.interactable = false;
                expBoostActivateButtonText.text = "ACTIVE";
            } else if( accountItemQuantity > 0 ){
                expBoostActivateButtonGroup.alpha = 1f;
                expBoostActivateButtonGroup.interactable = true;
                expBoostActivateButtonText.text = "REPLACE";
            } else {
                expBoostActivateButtonGroup.alpha = 0.5f;
                expBoostActivateButtonGroup.interactable = false;
                expBoostActivateButtonText.text = "ACTIVE";
            }
            expBoostActiveEffect.SetActive(true);
         
        } else {
            // With no boost running, the label reads ACTIVATE either way; only the fade and
            // interactivity show whether the player owns one.
            if (accountItemQuantity > 0) {
                expBoostActivateButtonGroup.alpha = 1f;
                expBoostActivateButtonGroup.interactable = true;
                expBoostActivateButtonText.text = "ACTIVATE";
            } else {
                expBoostActivateButtonGroup.alpha = 0.5f;
                expBoostActivateButtonGroup.interactable = false;
                expBoostActivateButtonText.text = "ACTIVATE";
            }
            expBoostActiveEffect.SetActive(false);
        }  
    }

    /// <summary>
    /// Uses the same logic as the exp section, driven by axpBoostEndDate, axpMultiplier and the
    /// selected item's AXP metadata. The whole section is skipped when the AXP list was not loaded,
    /// so its widgets keep whatever they showed before.
    /// </summary>
    private void RefreshAxpBoostStatus() {
        AccountStatObj accountStat = AxieSessionHelper.GetAccountWallet().AccountStat;

        if (axpBoosterItemBases != null) {
            ItemBaseObj itemBase = axpBoosterItemBases[axpBoostItemIndex];

            bool isActivatedEffect = false;
            int consumedHourDurationLeft = 0;
            int itemHourDuration = 0;
            float consumedMultiplier = 0f;
            float itemMultiplier = 0f;

            //consumed booster
            if (accountStat.axpBoostEndDate > 0) 
            {
                System.DateTime effectEndDate = DateUtil.UnixTimeStampToDateTime(accountStat.axpBoostEndDate);
                System.DateTime currentDate = System.DateTime.Now;
                if (effectEndDate > currentDate) 
                {
                    isActivatedEffect = true;
                    consumedMultiplier = accountStat.axpMultiplier;

                    System.TimeSpan durationLeft = effectEndDate - currentDate;
                    // Rounded up as in the exp section, so 0.2 hours left shows as 1.
                    int durationInHours = Mathf.CeilToInt((float) durationLeft.TotalHours);

                    if (durationInHours > 0) {
                        consumedHourDurationLeft = durationInHours;
                    }
                }
            }

            ItemBaseMetadataObj itemDurationObj = itemBase.metadatas.GetItemBaseMetadataByName(ItemMetadataName.Duration);
            ItemBaseMetadataObj itemMultiplierObj = itemBase.metadatas.GetItemBaseMetadataByName(ItemMetadataName.AXP);
            itemHourDuration = (int) itemDurationObj.factor;
            itemMultiplier = itemMultiplierObj.factor;

            if (isActivatedEffect) {
                if (consumedMultiplier.Equals(itemMultiplier)) {
                    axpBoostFactorText.text = string.Format("{0:0%}", itemMultiplier);
                } else {
                    axpBoostFactorText.text = string.Format("{0:0%}>{1:0%}", consumedMultiplier, itemMultiplier);
                }


                if (consumedHourDurationLeft.Equals(itemHourDuration)) {
                    axpBoostDurationText.text = string.Format("{0} Hours", itemHourDuration);
                } else {
                    axpBoostDurationText.text = string.Format("{0}>{1} Hours", consumedHourDurationLeft, itemHourDuration);
                }
            } else {
                axpBoostFactorText.text = string.Format("{0:0%}", itemMultiplier);
                axpBoostDurationText.text = string.Format("{0} Hours", itemHourDuration);
            }

            //count
            int accountItemQuantity = 0;
            if (accountItemsMap.ContainsKey(itemBase)) {
                accountItemQuantity = accountItemsMap[itemBase].quantity;
            }

            axpBoostItemBorderImage.sprite = AxieDatabaseHelper.GetItemRankSprite(itemBase.rank);
            axpBoostItemImage.sprite = ResourceHelper.LoadItemSprite(itemBase.imageUrl);
            axpBoostItemCountText.text = accountItemQuantity + "";

            if (isActivatedEffect) {
                hasActivatedAxpEffect = true;
                // The flag is set whenever a boost is running, before the button state is chosen,
                // so InitiateActivateAxpBoost asks for confirmation even when REPLACE is on offer.
                if (consumedHourDurationLeft.Equals(itemHourDuration) && itemMultiplier.Equals(consumedMultiplier)) {
                    axpBoostActivateButtonGroup.alpha = 0.5f;
                    axpBoostActivateButtonGroup.interactable = false;
                    axpBoostActivateButtonText.text = "ACTIVE";
                } else if( accountItemQuantity > 0 ){
                    axpBoostActivateButtonGroup.alpha = 1f;
                    axpBoostActivateButtonGroup.interactable = true;
                    axpBoostActivateButtonText.text = "REPLACE";
                } else {
                    axpBoostActivateButtonGroup.alpha = 0.5f;
                    axpBoostActivateButtonGroup.interactable = false;
                    axpBoostActivateButtonText.text = "ACTIVE";
                }
                axpBoostActiveEffect.SetActive(true);
             
            } else {
                if (accountItemQuantity > 0) {
                    axpBoostActivateButtonGroup.alpha = 1f;
                    axpBoostActivateButtonGroup.interactable = true;
                    axpBoostActivateButtonText.text = "ACTIVATE";
                } else {
                    axpBoostActivateButtonGroup.alpha = 0.5f;
                    axpBoostActivateButtonGroup.interactable = false;
                    axpBoostActivateButtonText.text = "ACTIVATE";
                }
                axpBoostActiveEffect.SetActive(false);
            } 
        }  
    }

    /// <summary>
    /// Mirrors the AXP section using shardBoostEndDate and shardMultiplier, and is likewise skipped
    /// when the shard list is null.
    /// </summary>
    private void RefreshShardBoostStatus() {
        AccountStatObj accountStat = AxieSessionHelper.GetAccountWallet().AccountStat;

        if (shardBoosterItemBases != null) {
            ItemBaseObj itemBase = shardBoosterItemBases[shardBoostItemIndex];

            bool isActivatedEffect = false;
            int consumedHourDurationLeft = 0;
            int itemHourDuration = 0;
            float consumedMultiplier = 0f;
            float itemMultiplier = 0f;

            //consumed booster
            if (accountStat.shardBoostEndDate > 0) 
            {
                System.DateTime effectEndDate = DateUtil.UnixTimeStampToDateTime(accountStat.shardBoostEndDate);
                System.DateTime currentDate = System.DateTime.Now;
                if (effectEndDate > currentDate) 
                {
                    isActivatedEffect = true;
                    consumedMultiplier = accountStat.shardMultiplier;

                    System.TimeSpan durationLeft = effectEndDate - currentDate;
                    int durationInHours = Mathf.CeilToInt((float) durationLeft.TotalHours);

                    if (durationInHours > 0) {
                        consumedHourDurationLeft = durationInHours;
                    }
                }
            }

            ItemBaseMetadataObj itemDurationObj = itemBase.metadatas.GetItemBaseMetadataByName(ItemMetadataName.Duration);
            // For this section the Shard metadata supplies the multiplier, in place of Experience
            // or AXP.
            ItemBaseMetadataObj itemMultiplierObj = itemBase.metadatas.GetItemBaseMetadataByName(ItemMetadataName.Shard);
            itemHourDuration = (int) itemDurationObj.factor;
            itemMultiplier = itemMultiplierObj.factor;

            if (isActivatedEffect) {
                if (consumedMultiplier.Equals(itemMultiplier)) {
                    shardBoostFactorText.text = string.Format("{0:0%}", itemMultiplier);
                } else {
                    shardBoostFactorText.text = string.Format("{0:0%}>{1:0%}", consumedMultiplier, itemMultiplier);
                }


                if (consumedHourDurationLeft.Equals(itemHourDuration)) {
                    shardBoostDurationText.text = string.Format("{0} Hours", itemHourDuration);
                } else {
                    shardBoostDurationText.text = string.Format("{0}>{1} Hours", consumedHourDurationLeft, itemHourDuration);
                }
            } else {
                shardBoostFactorText.text = string.Format("{0:0%}", itemMultiplier);
                shardBoostDurationText.text = string.Format("{0} Hours", itemHourDuration);
            }

            //count
            int accountItemQuantity = 0;
            if (accountItemsMap.ContainsKey(itemBase)) {
                accountItemQuantity = accountItemsMap[itemBase].quantity;
            }

            shardBoostItemBorderImage.sprite = AxieDatabaseHelper.GetItemRankSprite(itemBase.rank);
            shardBoostItemImage.sprite = ResourceHelper.LoadItemSprite(itemBase.imageUrl);
            shardBoostItemCountText.text = accountItemQuantity + "";

            if (isActivatedEffect) {
                hasActivatedShardEffect = true;
                if (consumedHourDurationLeft.Equals(itemHourDuration) && itemMultiplier.Equals(consumedMultiplier)) {
                    shardBoostActivateButtonGroup.alpha = 0.5f;
                    shardBoostActivateButtonGroup.interactable = false;
                    shardBoostActivateButtonText.text = "ACTIVE";
                } else if( accountItemQuantity > 0 ){
                    shardBoostActivateButtonGroup.alpha = 1f;
                    shardBoostActivateButtonGroup.interactable = true;
                    shardBoostActivateButtonText.text = "REPLACE";
                } else {
                    shardBoostActivateButtonGroup.alpha = 0.5f;
                    shardBoostActivateButtonGroup.interactable = false;
                    shardBoostActivateButtonText.text = "ACTIVE";
                }

                shardBoostActiveEffect.SetActive(true);
            } else {
                if (accountItemQuantity > 0) {
                    shardBoostActivateButtonGroup.alpha = 1f;
                    shardBoostActivateButtonGroup.interactable = true;
                    shardBoostActivateButtonText.text = "ACTIVATE";
                } else {
                    shardBoostActivateButtonGroup.alpha = 0.5f;
                    shardBoostActivateButtonGroup.interactable = false;
                    shardBoostActivateButtonText.text = "ACTIVATE";
                }

                shardBoostActiveEffect.SetActive(false);
            } 
        }  
    }

    /// <summary>
    /// The auth charm section can be active in two ways. A premium flag on the account stat shows
    /// as days until next month begins; a timed charm from autoBattleEndDate shows in hours.
    /// </summary>
    private void RefreshAuthCharmStatus() {
        AccountStatObj accountStat = AxieSessionHelper.GetAccountWallet().AccountStat;

        ItemBaseObj itemBase = authCharmItemBase;

        // Any positive autoBattlePremiumEnabled counts as the pass being on, whatever
        // autoBattleEndDate holds.
        bool isActivatedDateRange = accountStat.autoBattlePremiumEnabled > 0;
        bool isActivatedEffect = false;

        if (isActivatedDateRange) {
            // Days left count down to the start of next month as DateUtil gives it, rounded up, so
            // 2.3 days left shows as 3.
            System.DateTime effectEndDate = DateUtil.GetStartOfNextMonthUtc();
            System.DateTime currentDate = System.DateTime.Now;

            // Set before the date check, so the section counts as active even when the computed
            // end is not after now; in that case it shows 0 Days.
            isActivatedEffect = true;

            int durationLeftInDays = 0;
            if (effectEndDate > currentDate) 
            {
                System.TimeSpan durationLeft = effectEndDate - currentDate;
                int durationLeftDays = Mathf.CeilToInt((float) durationLeft.TotalDays);
            
                if (durationLeftDays > 0) {
                    durationLeftInDays = durationLeftDays;
                }
            }

            authCharmDurationText.text = string.Format("{0} Days", durationLeftInDays);

            authCharmActivateButtonGroup.alpha = 0.5f;
            authCharmActivateButtonGroup.interactable = false;
            // The shared block near the end of this method writes these button settings again,
            // because isActivatedEffect is true on this path, and that block sets the label to
            // ACTIVE.
            authCharmActivateButtonText.text = "PASS ACTIVE";
            authCharmActiveEffect.SetActive(true);
        } else {
            int itemHourDuration = 0;
            // Without the pass, a future autoBattleEndDate shows the hours left, rounded up. An
            // expired or absent end date falls back to the charm's own Duration metadata, which is
            // the hours one use would grant.
            if (accountStat.autoBattleEndDate > 0) {
                System.DateTime effectEndDate = DateUtil.UnixTimeStampToDateTime(accountStat.autoBattleEndDate);
                System.DateTime currentDate = System.DateTime.Now;
                if (effectEndDate > currentDate) 
                {
                    isActivatedEffect = true;

                    System.TimeSpan durationLeft = effectEndDate - currentDate;
                    int durationInHours = Mathf.CeilToInt((float) durationLeft.TotalHours);

                    if (durationInHours > 0) {
                        itemHourDuration = durationInHours;
                    }
                } else {
                    ItemBaseMetadataObj itemDurationObj = itemBase.metadatas.GetItemBaseMetadataByName(ItemMetadataName.Duration);
                    itemHourDuration = (int) itemDurationObj.factor;
                }
            } else {
                ItemBaseMetadataObj itemDurationObj = itemBase.metadatas.GetItemBaseMetadataByName(ItemMetadataName.Duration);
                itemHourDuration = (int) itemDurationObj.factor;
            }

            authCharmDurationText.text = string.Format("{0} Hours", itemHourDuration);
        }
        
        //count
        int accountItemQuantity = 0;
        // The owned count is shown on every path, even while the pass or a timed charm is active.
        if (accountItemsMap.ContainsKey(itemBase)) {
            accountItemQuantity = accountItemsMap[itemBase].quantity;
        }

        authCharmItemBorderImage.sprite = AxieDatabaseHelper.GetItemRankSprite(itemBase.rank);
        authCharmItemImage.sprite = ResourceHelper.LoadItemSprite(itemBase.imageUrl);
        authCharmItemCountText.text = accountItemQuantity + "";

        // Unlike the boosters, there is no REPLACE state. While active, the button is disabled;
        // when inactive with none owned, it reads INACTIVE rather than ACTIVATE.
        if (isActivatedEffect) {
            authCharmActivateButtonGroup.alpha = 0.5f;
            authCharmActivateButtonGroup.interactable = false;
            authCharmActivateButtonText.text = "ACTIVE";
            authCharmActiveEffect.SetActive(true);
        } else {
            if (accountItemQuantity > 0) {
                authCharmActivateButtonGroup.alpha = 1f;
                authCharmActivateButtonGroup.interactable = true;
                authCharmActivateButtonText.text = "ACTIVATE";
            } else {
                authCharmActivateButtonGroup.alpha = 0.5f;
                authCharmActivateButtonGroup.interactable = false;
                authCharmActivateButtonText.text = "INACTIVE";
            }
            authCharmActiveEffect.SetActive(false);
        }
    }
    
    /// <summary>
    /// Advances the exp carousel with wrap-around, so with three boosters index 2 goes to 0. It
    /// then refreshes every section, not only exp.
    /// </summary>
    public void NextExpBoostItem() {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        if ((expBoostItemIndex + 1) >= expBoosterItemBases.Count) {
            expBoostItemIndex = 0;
        } else {
            expBoostItemIndex ++;
        }
        RefreshResearchStatus();
    }

    /// <summary>
    /// Steps back with wrap-around, so with three boosters index 0 goes to 2.
    /// </summary>
    public void PrevExpBoostItem() {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        if ((expBoostItemIndex - 1) < 0) {
            expBoostItemIndex = expBoosterItemBases.Count - 1;
        } else {
            expBoostItemIndex--;
        }

        RefreshResearchStatus();
    }

    /// <summary>
    /// Asks for confirmation only when an exp boost was seen running at a refresh, since using
    /// another replaces it. The confirmation controller gets ActivateExpBoost as the action to run.
    /// </summary>
    public void InitiateActivateExpBoost() {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        if (hasActivatedExpEffect) {
            confirmationController.GetConfirmation(ActivateExpBoost, null);
        } else {
            ActivateExpBoost();
        }
    }

    /// <summary>
    /// Does nothing when the player owns none of the selected booster or when
    /// TryBeginResearchRequest refuses. Otherwise it asks the API to use one unit of that account
    /// item and routes the reply to the exp callback.
    /// </summary>
    public void ActivateExpBoost() {
        ItemBaseObj itemBase = expBoosterItemBases[expBoostItemIndex];
        if (accountItemsMap.ContainsKey(itemBase)) {
            AccountItemObj accountItem = accountItemsMap[itemBase];
            if (!TryBeginResearchRequest(accountItem, itemBase, expBoostActivateButtonGroup, expBoostActivateButtonText)) {
                return;
            }

            APIHelper.UseItem(AxieSessionHelper.GetAccountWallet().id, accountItem.id, 1, CheckUseExpBoosterResponseAndRefresh);
        }
    }

    /// <summary>
    /// Same wrap-around as the exp carousel, over the AXP list.
    /// </summary>
    public void NextAxpBoostItem() {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        if ((axpBoostItemIndex + 1) >= axpBoosterItemBases.Count) {
            axpBoostItemIndex = 0;
        } else {
            axpBoostItemIndex ++;
        }
        RefreshResearchStatus();
    }

    public void PrevAxpBoostItem() {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        if ((axpBoostItemIndex - 1) < 0) {
            axpBoostItemIndex = axpBoosterItemBases.Count - 1;
        } else {
            axpBoostItemIndex --;
        }
        RefreshResearchStatus();
    }

    /// <summary>
    /// Same confirmation rule as exp, keyed on hasActivatedAxpEffect.
    /// </summary>
    public void InitiateActivateAxpBoost() {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        if (hasActivatedAxpEffect) {
            confirmationController.GetConfirmation(ActivateAxpBoost, null);
        } else {
            ActivateAxpBoost();
        }
    }

    /// <summary>
    /// Same flow as ActivateExpBoost for the selected AXP booster, with the reply going to the AXP
    /// callback.
    /// </summary>
    public void ActivateAxpBoost() {
        ItemBaseObj itemBase = axpBoosterItemBases[axpBoostItemIndex];
        if (accountItemsMap.ContainsKey(itemBase)) {
            AccountItemObj accountItem = accountItemsMap[itemBase];
            if (!TryBeginResearchRequest(accountItem, itemBase, axpBoostActivateButtonGroup, axpBoostActivateButtonText)) {
                return;
            }

            APIHelper.UseItem(AxieSessionHelper.GetAccountWallet().id, accountItem.id, 1, CheckUseAxpBoosterResponseAndRefresh);
        }
    }

    /// <summary>
    /// Same wrap-around, over the shard list.
    /// </summary>
    public void NextShardBoostItem() {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        if ((shardBoostItemIndex + 1) >= shardBoosterItemBases.Count) {
            shardBoostItemIndex = 0;
        } else {
            shardBoostItemIndex ++;
        }
        RefreshResearchStatus();
    }

    public void PrevShardBoostItem() {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        if ((shardBoostItemIndex - 1) < 0) {
            shardBoostItemIndex = shardBoosterItemBases.Count - 1;
        } else {
            shardBoostItemIndex --;
        }
        RefreshResearchStatus();
    }

    public void InitiateActivateShardBoost() {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        if (hasActivatedShardEffect) {
            confirmationController.GetConfirmation(ActivateShardBoost, null);
        } else {
            ActivateShardBoost();
        }
    }

    /// <summary>
    /// Same flow as ActivateExpBoost for the selected shard booster, with the reply going to the
    /// shard callback.
    /// </summary>
    public void ActivateShardBoost() {
        ItemBaseObj itemBase = shardBoosterItemBases[shardBoostItemIndex];
        if (accountItemsMap.ContainsKey(itemBase)) {
            AccountItemObj accountItem = accountItemsMap[itemBase];
            if (!TryBeginResearchRequest(accountItem, itemBase, shardBoostActivateButtonGroup, shardBoostActivateButtonText)) {
                return;
            }

            APIHelper.UseItem(AxieSessionHelper.GetAccountWallet().id, accountItem.id, 1, CheckUseShardBoosterResponseAndRefresh);
        }
    }

    /// <summary>
    /// The auth charm goes straight to the request with no confirmation step. Its button is
    /// disabled by the refresh while a charm or the pass is active.
    /// </summary>
    public void ActivateAuthCharm() {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        ItemBaseObj itemBase = authCharmItemBase;
        if (accountItemsMap.ContainsKey(itemBase)) {
            AccountItemObj accountItem = accountItemsMap[itemBase];
            if (!TryBeginResearchRequest(accountItem, itemBase, authCharmActivateButtonGroup, authCharmActivateButtonText)) {
                return;
            }

            APIHelper.UseItem(AxieSessionHelper.GetAccountWallet().id, accountItem.id, 1, CheckUseAutoBattleResponseAndRefresh);
        }
    }

    /// <summary>
    /// UseItem callback for shard boosters. A result code of "0" counts as success. Anything else,
    /// or no response at all, cancels the pending request, and an error panel appears only when a
    /// response exists to read its message from.
    /// </summary>
    public void CheckUseShardBoosterResponseAndRefresh() {
        if (APIHelper.instance.useItemResponse != null && APIHelper.instance.useItemResponse.resultCode.Equals("0")) {
            // Captured first so the item base is at hand for the metadata lookups below; the
            // pending fields are cleared only later, in CompleteResearchRequest.
            ItemBaseObj consumedItemBase = pendingResearchItemBase;
            // Consumption and the new boost times go into the local session before
            // CompleteResearchRequest redraws, so the section shows the reduced count and the
            // running boost.
            ApplyPendingResearchConsumption();
            ApplyShardBoostStatus(consumedItemBase);
            ItemBaseMetadataObj itemMetadataDurationObj = consumedItemBase.metadatas.GetItemBaseMetadataByName(ItemMetadataName.Duration);
            ItemBaseMetadataObj itemMetadataMultiplierObj = consumedItemBase.metadatas.GetItemBaseMetadataByName(ItemMetadataName.Shard);
        
            obtainedController.ResetObtainedList();
            obtainedController.SetTitle("ACTIVATED");
            // The obtained panel lists the multiplier and then the duration, in the order they are
            // added here.
            obtainedController.SetItemMetadataObtained(itemMetadataMultiplierObj);
            obtainedController.SetItemMetadataObtained(itemMetadataDurationObj);
            obtainedController.DisplayObtainedPanel();

            CompleteResearchRequest();
        } else {
            CancelResearchRequest();
            if (APIHelper.instance.useItemResponse != null) {
                lobbyController.DisplayErrorPanel(APIHelper.instance.useItemResponse.resultMessage, false);
            }
        }
    }

    /// <summary>
    /// Same success and failure handling as the shard callback, but it applies AXP status and shows
    /// the AXP metadata.
    /// </summary>
    public void CheckUseAxpBoosterResponseAndRefresh() {
        if (APIHelper.instance.useItemResponse != null && APIHelper.instance.useItemResponse.resultCode.Equals("0")) {
            ItemBaseObj consumedItemBase = pendingResearchItemBase;
            ApplyPendingResearchConsumption();
            ApplyAxpBoostStatus(consumedItemBase);
            ItemBaseMetadataObj itemMetadataDurationObj = consumedItemBase.metadatas.GetItemBaseMetadataByName(ItemMetadataName.Duration);
            ItemBaseMetadataObj itemMetadataMultiplierObj = consumedItemBase.metadatas.GetItemBaseMetadataByName(ItemMetadataName.AXP);
        
            obtainedController.ResetObtainedList();
            obtainedController.SetTitle("ACTIVATED");
            obtainedController.SetItemMetadataObtained(itemMetadataMultiplierObj);
            obtainedController.SetItemMetadataObtained(itemMetadataDurationObj);
            obtainedController.DisplayObtainedPanel();

            CompleteResearchRequest();
        } else {
            CancelResearchRequest();
            if (APIHelper.instance.useItemResponse != null) {
                lobbyController.DisplayErrorPanel(APIHelper.instance.useItemResponse.resultMessage, false);
            }
        }
    }

    /// <summary>
    /// Same handling again, applying exp status and showing the Experience metadata.
    /// </summary>
    public void CheckUseExpBoosterResponseAndRefresh() {
        if (APIHelper.instance.useItemResponse != null && APIHelper.instance.useItemResponse.resultCode.Equals("0")) {
            ItemBaseObj consumedItemBase = pendingResearchItemBase;
            ApplyPendingResearchConsumption();
            ApplyExpBoostStatus(consumedItemBase);
            ItemBaseMetadataObj itemMetadataDurationObj = consumedItemBase.metadatas.GetItemBaseMetadataByName(ItemMetadataName.Duration);
            ItemBaseMetadataObj itemMetadataMultiplierObj = consumedItemBase.metadatas.GetItemBaseMetadataByName(ItemMetadataName.Experience);
        
            obtainedController.ResetObtainedList();
            obtainedController.SetTitle("ACTIVATED");
            obtainedController.SetItemMetadataObtained(itemMetadataMultiplierObj);
            obtainedController.SetItemMetadataObtained(itemMetadataDurationObj);
            obtainedController.DisplayObtainedPanel();

            CompleteResearchRequest();
        } else {
            CancelResearchRequest();
            if (APIHelper.instance.useItemResponse != null) {
                lobbyController.DisplayErrorPanel(APIHelper.instance.useItemResponse.resultMessage, false);
            }
        }
    }

    /// <summary>
    /// For the auth charm, the panel shows the Battle metadata in place of a multiplier, followed
    /// by the duration, and the local stat gets the auto-battle fields.
    /// </summary>
    public void CheckUseAutoBattleResponseAndRefresh() {
        if (APIHelper.instance.useItemResponse != null && APIHelper.instance.useItemResponse.resultCode.Equals("0")) {
            ItemBaseObj consumedItemBase = pendingResearchItemBase;
            ApplyPendingResearchConsumption();
            ApplyAutoBattleStatus(consumedItemBase);
            ItemBaseMetadataObj itemBattleObj = consumedItemBase.metadatas.GetItemBaseMetadataByName(ItemMetadataName.Battle);
            ItemBaseMetadataObj itemMetadataDurationObj = consumedItemBase.metadatas.GetItemBaseMetadataByName(ItemMetadataName.Duration);
        
            obtainedController.ResetObtainedList();
            obtainedController.SetTitle("ACTIVATED");
            obtainedController.SetItemMetadataObtained(itemBattleObj);
            obtainedController.SetItemMetadataObtained(itemMetadataDurationObj);
            obtainedController.DisplayObtainedPanel();

            CompleteResearchRequest();
        } else {
            CancelResearchRequest();
            if (APIHelper.instance.useItemResponse != null) {
                lobbyController.DisplayErrorPanel(APIHelper.instance.useItemResponse.resultMessage, false);
            }
        }
    }

    /// <summary>
    /// Gatekeeper for every activation. It returns false without touching state if either argument
    /// is null or the lobby controller declines a request under the shared key. Only on success are
    /// the pending fields written, so a refused click leaves any earlier pending request intact.
    /// </summary>
    private bool TryBeginResearchRequest(AccountItemObj accountItem, ItemBaseObj itemBase, CanvasGroup buttonGroup, TextMeshProUGUI buttonText) {
        if (accountItem == null || itemBase == null) {
            return false;
        }

        // Prepares the clicked button as the busy target with a "..." label. The alpha is set to
        // 0.6 only when Prepare returns a target.
        InlineBusyTarget busyTarget = LobbyBusyButtonUtility.Prepare(buttonGroup, "...", buttonText);

        if (busyTarget != null) {
            busyTarget.busyAlpha = 0.6f;
        }

        // The prepared target goes to the lobby controller with the shared key. A false return
        // stops the activation before any API call is made.
        if (!lobbyController.TryBeginInlineRequest(LabResearchRequestKey, busyTarget)) {
            return false;
        }

        pendingResearchAccountItem = accountItem;
        pendingResearchItemBase = itemBase;
        return true;
    }

    /// <summary>
    /// Success path: ends the inline request and redraws all four sections from the updated
    /// session. It then refreshes the lobby header, quests and items at once, but only marks the
    /// forge view dirty. The pending fields are cleared last, after everything that depends on the
    /// request is done.
    /// </summary>
    private void CompleteResearchRequest() {
        lobbyController.EndInlineRequest(LabResearchRequestKey, null);
        RefreshResearchStatus();
        lobbyController.RefreshUi(LobbyUiScope.Header | LobbyUiScope.Quests | LobbyUiScope.Items, false);
        lobbyController.MarkDirty(LobbyUiScope.Forge);
        ClearPendingResearchRequest();
    }

    /// <summary>
    /// Failure path: ends the request and redraws this panel, which rewrites each button's label,
    /// fade and interactivity. No other lobby view is touched.
    /// </summary>
    private void CancelResearchRequest() {
        lobbyController.EndInlineRequest(LabResearchRequestKey, null);
        RefreshResearchStatus();
        ClearPendingResearchRequest();
    }

    private void ClearPendingResearchRequest() {
        pendingResearchAccountItem = null;
        pendingResearchItemBase = null;
    }

    /// <summary>
    /// Applies the server's response data to the session without its items, then takes one unit off
    /// the pending account item locally. This matches the quantity of 1 sent with UseItem.
    /// </summary>
    private void ApplyPendingResearchConsumption() {
        if (APIHelper.instance.useItemResponse != null && APIHelper.instance.useItemResponse.data != null) {
            LobbyMutationHelper.ApplyGenericItemResponseWithoutItems(APIHelper.instance.useItemResponse.data);
        }

        if (pendingResearchAccountItem != null) {
            AxieSessionHelper.ReduceAccountItemQuantityByAccountItemId(pendingResearchAccountItem.id, 1);
        }
    }

    /// <summary>
    /// Mirrors the server's effect locally: the start is now and the end is now plus the duration.
    /// Missing Duration metadata gives a zero-length boost whose end is already reached at the next
    /// refresh. Missing Experience metadata keeps the previous multiplier.
    /// </summary>
    private void ApplyExpBoostStatus(ItemBaseObj itemBase) {
        AccountStatObj accountStat = AxieSessionHelper.GetAccountWallet().AccountStat;
        ItemBaseMetadataObj durationMetadata = itemBase.metadatas.GetItemBaseMetadataByName(ItemMetadataName.Duration);
        ItemBaseMetadataObj experienceMetadata = itemBase.metadatas.GetItemBaseMetadataByName(ItemMetadataName.Experience);
        long nowUnixTimestamp = DateUtil.GetCurrentUnixTimestamp();
        // Hours become milliseconds, so 24 gives 86,400,000. The factor is truncated before
        // multiplying, so 1.5 hours gives 3,600,000.
        long durationMs = durationMetadata != null ? (long) durationMetadata.factor * 3600000L : 0L;

        accountStat.expMultiplier = experienceMetadata != null ? experienceMetadata.factor : accountStat.expMultiplier;
        accountStat.expBoostStartDate = nowUnixTimestamp;
        accountStat.expBoostEndDate = nowUnixTimestamp + durationMs;
    }

    /// <summary>
    /// Same as ApplyExpBoostStatus, for the AXP fields and AXP metadata.
    /// </summary>
    private void ApplyAxpBoostStatus(ItemBaseObj itemBase) {
        AccountStatObj accountStat = AxieSessionHelper.GetAccountWallet().AccountStat;
        ItemBaseMetadataObj durationMetadata = itemBase.metadatas.GetItemBaseMetadataByName(ItemMetadataName.Duration);
        ItemBaseMetadataObj axpMetadata = itemBase.metadatas.GetItemBaseMetadataByName(ItemMetadataName.AXP);
        long nowUnixTimestamp = DateUtil.GetCurrentUnixTimestamp();
        long durationMs = durationMetadata != null ? (long) durationMetadata.factor * 3600000L : 0L;

        accountStat.axpMultiplier = axpMetadata != null ? axpMetadata.factor : accountStat.axpMultiplier;
        accountStat.axpBoostStartDate = nowUnixTimestamp;
        accountStat.axpBoostEndDate = nowUnixTimestamp + durationMs;
    }

    /// <summary>
    /// Same as ApplyExpBoostStatus, for the shard fields and Shard metadata.
    /// </summary>
    private void ApplyShardBoostStatus(ItemBaseObj itemBase) {
        AccountStatObj accountStat = AxieSessionHelper.GetAccountWallet().AccountStat;
        ItemBaseMetadataObj durationMetadata = itemBase.metadatas.GetItemBaseMetadataByName(ItemMetadataName.Duration);
        ItemBaseMetadataObj shardMetadata = itemBase.metadatas.GetItemBaseMetadataByName(ItemMetadataName.Shard);
        long nowUnixTimestamp = DateUtil.GetCurrentUnixTimestamp();
        long durationMs = durationMetadata != null ? (long) durationMetadata.factor * 3600000L : 0L;

        accountStat.shardMultiplier = shardMetadata != null ? shardMetadata.factor : accountStat.shardMultiplier;
        accountStat.shardBoostStartDate = nowUnixTimestamp;
        accountStat.shardBoostEndDate = nowUnixTimestamp + durationMs;
    }

    /// <summary>
    /// Sets only the timed auto-battle fields and leaves autoBattlePremiumEnabled alone. A pass
    /// that is on therefore still takes precedence in RefreshAuthCharmStatus.
    /// </summary>
    private void ApplyAutoBattleStatus(ItemBaseObj itemBase) {
        AccountStatObj accountStat = AxieSessionHelper.GetAccountWallet().AccountStat;
        ItemBaseMetadataObj durationMetadata = itemBase.metadatas.GetItemBaseMetadataByName(ItemMetadataName.Duration);
        long nowUnixTimestamp = DateUtil.GetCurrentUnixTimestamp();
        long durationMs = durationMetadata != null ? (long) durationMetadata.factor * 3600000L : 0L;

        accountStat.autoBattleEnabled = 1;
        accountStat.autoBattleStartDate = nowUnixTimestamp;
        accountStat.autoBattleEndDate = nowUnixTimestamp + durationMs;
    }

    /// <summary>
    /// Only shows the panel; RefreshStatusAndDisplayLabResearch refreshes the data before showing
    /// it.
    /// </summary>
    public void DisplayLabResearch() {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        LobbyUiTransitionUtility.Show(labResearchPanel);
    }

    /// <summary>
    /// Button handler: plays the click sound, then calls the silent HideLabResearch.
    /// </summary>
    public void CloseLabResearch() {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        HideLabResearch();
    }

    /// <summary>
    /// Hides the panel without a sound; CloseLabResearch is the variant that adds the click.
    /// </summary>
    public void HideLabResearch() {
        LobbyUiTransitionUtility.Hide(labResearchPanel);
    }
}
