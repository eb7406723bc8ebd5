/*
 * Drives the popup for bidding on one marketplace auction listing. SetItem opens the bid history
 * popup, fills the item header, seller, latest bid, grade or quantity, the section that fits the
 * item type (stats, mana core view, meta crystal traits or morph scroll skill), the timer and the
 * bid button lock, then rebuilds layout. The bid amount lives in selectedPrice: SetItem sets it,
 * AddPrice and MinusPrice step it, and BidItem sends it after AttemptBidItem's confirmation.
 * SetItem has to run before the price and bid methods because they read marketplaceItemRef. Layout
 * is rebuilt at once and again one frame later, walking up from the content to the popup's parent.
 */
using DarkTonic.MasterAudio;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MarketplaceAuctionItemBidController : MonoBehaviour
{
    /// <summary>
    /// Set from the inspector and replaced by SetItem with the caller's controller; RefreshPlaceBid
    /// and BidItem skip their calls when it is null.
    /// </summary>
    public MarketplaceBuyController marketplaceBuyController;
    public MarketplaceBidHistoryController marketplaceBidHistoryController;
    /// <summary>
    /// Used by AttemptBidItem to ask before a bid is sent.
    /// </summary>
    public ConfirmationController confirmationController;

    /// <summary>
    /// mainPopup's parent marks where RebuildLayoutChain stops walking up; HidePopup turns off only
    /// mainPopup, while DisplayPopup turns both layers on.
    /// </summary>
    public GameObject mainPopup;
    public GameObject subPopup;
    public Image itemRankBorder;
    public Image itemImage;
    public TextMeshProUGUI itemNameText;
    public TextMeshProUGUI itemQuantityText;
    public TextMeshProUGUI priceText;
    public TextMeshProUGUI sellerText;
    public TextMeshProUGUI bidStatusText;
    public GameObject timerRoot;
    public TextMeshProUGUI timerText;

    public GameObject statGroupRoot;
    public MarketplaceManaCoreStatsView manaStatsView;

    /// <summary>
    /// Parallel arrays with one entry per stat slot; the stat loop in SetItem stops once the slot
    /// index reaches the length of the shortest of the four.
    /// </summary>
    public GameObject[] statRoots;
    public TextMeshProUGUI[] statNameTexts;
    public TextMeshProUGUI[] statValueTexts;
    public Image[] statImages;

    public GameObject metaStatGroupRoot;
    /// <summary>
    /// Trait and special lists are indexed by trait position, so each list needs at least as many
    /// entries as the crystal has traits or specials, or List indexing throws.
    /// </summary>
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
    /// <summary>
    /// Skill effect rows; PopulateSkillEffectRows uses only as many rows as the shortest of
    /// skillRoots, skillTypeTexts and skillDescTexts.
    /// </summary>
    public GameObject[] skillRoots;
    public TextMeshProUGUI[] skillTypeTexts;
    public TextMeshProUGUI[] skillDescTexts;
    /// <summary>
    /// Relayout starts from layoutGroup's transform and falls back to contentSizeFitter's when
    /// layoutGroup is unassigned.
    /// </summary>
    public LayoutGroup layoutGroup;
    public ContentSizeFitter contentSizeFitter;

    public CanvasGroup bidButtonGroup;

    /// <summary>
    /// Traits are drawn with baseColor and baseBorder, specials with specialColor and
    /// specialBorder.
    /// </summary>
    public Color baseColor;
    public Color specialColor;
    public Sprite baseBorder;
    public Sprite specialBorder;

    public CanvasGroup refreshButtonGroup;

    /// <summary>
    /// Requirement icons chosen by SetSkillRequirementDisplay for gem modifier indices 0 (moon), 1
    /// (star) and 2 (sun).
    /// </summary>
    public Sprite moonSprite;
    public Sprite sunSprite;
    public Sprite starSprite;

    /// <summary>
    /// Filled by SetItem; the account item and item base are read through the marketplace item
    /// without null checks, so SetItem needs AccountItem and its ItemBase to be set.
    /// </summary>
    public MarketplaceItemObj marketplaceItemRef;
    public AccountItemObj accountItemRef;
    public ItemBaseObj itemBaseRef;

    /// <summary>
    /// Bid amount shown in priceText and sent by BidItem; it starts at the latest bid plus the
    /// minimum delta, or at the listing price when there is no bid.
    /// </summary>
    public int selectedPrice;

    /// <summary>
    /// Pending next-frame relayout, kept so that a new ForceContentCalculate call can stop it
    /// before starting another; set back to null when it finishes.
    /// </summary>
    private Coroutine forceContentCalculateCoroutine;

    /// <summary>
    /// Turns both popup layers on, rebuilds the content layout and locks the refresh button for 30
    /// real-time seconds.
    /// </summary>
    public void DisplayPopup()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        mainPopup.SetActive(true);
        subPopup.SetActive(true);
        ForceContentCalculate();
        DelayRefreshButton(30);
    }

    public void ClosePopup()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        HidePopup();
    }

    public void HidePopup()
    {
        mainPopup.SetActive(false);
    }

    /// <summary>
    /// Dims the bid button to 0.8 alpha and blocks input; SetItem applies the same state inline.
    /// </summary>
    public void DisableBid()
    {
        bidButtonGroup.alpha = .8f;
        bidButtonGroup.interactable = false;
    }

    /// <summary>
    /// Greys out the refresh button right away and restores it after the given number of seconds.
    /// </summary>
    public void DelayRefreshButton(float seconds)
    {
        refreshButtonGroup.alpha = .8f;
        refreshButtonGroup.interactable = false;
        StartCoroutineDelayRefreshButton(seconds);
    }

    public void StartCoroutineDelayRefreshButton(float seconds)
    {
        StartCoroutine(CallDelayRefreshButton(seconds));
    }

    /// <summary>
    /// WaitForSecondsRealtime ignores Time.timeScale, so the lock lasts the same time even when
    /// game time is paused or scaled. Each call starts its own coroutine.
    /// </summary>
    IEnumerator CallDelayRefreshButton(float seconds)
    {
        yield return new WaitForSecondsRealtime(seconds);
        refreshButtonGroup.alpha = 1f;
        refreshButtonGroup.interactable = true;
    }

    /// <summary>
    /// Besides storing the references, reads AccountWallet.nickname of the listing and of the
    /// latest bidder without null checks, so those wallets have to be present.
    /// </summary>
    public void SetItem(MarketplaceBuyController marketplaceBuyController, MarketplaceItemObj marketplaceItemRef, List<MarketplaceItemBidObj> bidHistoryList)
    {
        marketplaceBidHistoryController.DisplayPopup(bidHistoryList, marketplaceItemRef);

        this.marketplaceBuyController = marketplaceBuyController;

        this.marketplaceItemRef = marketplaceItemRef;
        this.accountItemRef = marketplaceItemRef.AccountItem;
        this.itemBaseRef = accountItemRef.ItemBase;

        itemRankBorder.sprite = AxieDatabaseHelper.GetItemRankSprite(itemBaseRef.rank);

        itemImage.sprite = ResourceHelper.LoadItemSprite(itemBaseRef.imageUrl);

        itemNameText.text = MarketplaceHelper.GetMarketplaceItemName(accountItemRef);
        sellerText.text = "Seller: " + marketplaceItemRef.AccountWallet.nickname;
        // A latest bid counts only when its id is non-empty. Example with a latest bid of 100 and
        // a minimum delta of 5: selectedPrice starts at 105.
        if (marketplaceItemRef.latestBid != null && marketplaceItemRef.latestBid.id != null && !marketplaceItemRef.latestBid.id.Equals(""))
        {
            bidStatusText.text = "[Latest Bid: " + marketplaceItemRef.latestBid.price + " Gem by " + marketplaceItemRef.latestBid.AccountWallet.nickname + "]";
            selectedPrice = marketplaceItemRef.latestBid.price + AxieDatabaseHelper.GetMinPriceDelta();
            priceText.text = selectedPrice.ToString();
        }
        else
        {
            bidStatusText.text = "[No Bids Yet]";
            selectedPrice = marketplaceItemRef.price;
            priceText.text = selectedPrice.ToString();
        }

        // Cores show a grade and every other type shows its quantity; a PrimalCore without a
        // positive Grade factor shows an empty string.
        if (itemBaseRef.type.Equals(ItemBaseType.PrimalCore.ToString()))
        {
            AccountItemMetadataObj grade = accountItemRef.ItemMetadatas.GetMetadataByName(ItemMetadataName.Grade.ToString());
            if (grade != null && grade.factor > 0f)
                itemQuantityText.text = MarketplaceHelper.FormatGrade(Mathf.RoundToInt(grade.factor));
            else
                itemQuantityText.text = "";
        }
        else if (itemBaseRef.type.Equals(ItemBaseType.ManaCore.ToString()))
        {
            // GetManaCoreGrade falls back to 0, so a mana core without a grade still gets
            // FormatGrade(0).
            int manaCoreGrade = GetManaCoreGrade(accountItemRef);
            itemQuantityText.text = MarketplaceHelper.FormatGrade(manaCoreGrade);
        }
        else
        {
            itemQuantityText.text = accountItemRef.quantity.ToString();
        }

        itemImage.sprite = ResourceHelper.LoadItemSprite(itemBaseRef.imageUrl);
        itemNameText.text = itemBaseRef.name;
        // The skill area is cleared before TryDisplayScrollSkill, so rows from a previous item do
        // not stay visible when the new item is not a scroll.
        ResetSkillDisplay();
        TryDisplayScrollSkill();

        // Both stat groups and the mana view are hidden or cleared first; each type branch below
        // turns on only what it fills.
        statGroupRoot.SetActive(false);
        metaStatGroupRoot.SetActive(false);
        if (manaStatsView != null)
        {
            manaStatsView.Clear();
        }
        if (itemBaseRef.type.Equals(ItemBaseType.PrimalCore.ToString()) || itemBaseRef.type.Equals(ItemBaseType.MorphScroll.ToString()))
        {
            // Every slot is hidden first, so slots past the last filled one stay hidden.
            for (int i = 0; i < statRoots.Length; i++)
            {
                statRoots[i].SetActive(false);
            }

            // j is the next slot to fill. It advances only for shown rows, so a Feature entry is
            // written into slot j, hidden, and that slot is reused by the next entry. Example:
            // [Primal, Feature, Part] fills slot 0, then slot 1 is written for Feature, hidden,
            // and overwritten and shown for Part.
            int j = 0;
            foreach (ItemBaseMetadataObj itemBaseMetadata in itemBaseRef.metadatas.items)
            {
                if (itemBaseMetadata != null)
                {
                    if (j >= statRoots.Length || j >= statImages.Length || j >= statNameTexts.Length || j >= statValueTexts.Length)
                    {
                        break;
                    }

                    statImages[j].sprite = ResourceHelper.LoadStatSprite(itemBaseMetadata.imageUrl);
                    statNameTexts[j].text = itemBaseMetadata.name;

                    bool valueSet = false;
                    if (itemBaseRef.type.Equals(ItemBaseType.PrimalCore.ToString()))
                    {
                        // The Primal row's metadata imageUrl also serves as the key compared with
                        // each effect's primalEffectType.
                        if (itemBaseMetadata.name.Equals(ItemMetadataName.Primal.ToString()))
                        {
                            PrimalCoreObj primalCore = new PrimalCoreObj();
                            primalCore.ConvertFromAccountItem(accountItemRef);
                            foreach (PrimalEffectBaseObj primalEffectBase in primalCore.GetPrimalEffectBases())
                            {
                                string primalEffectKey = itemBaseMetadata.imageUrl;
                                if (primalEffectBase.primalEffectType.Equals(primalEffectKey))
                                {
                                    PrimalEffectType primalEffectType = primalEffectBase.GetEffectType();
                                    // The delta is the item's rolled factor minus the base factor.
                                    // Example: base 10 and rolled 12 give a delta of 2 and the
                                    // text "<desc> 10 (+2)", with both numbers put through the
                                    // effect's format string; a delta of 0 or less shows the plain
                                    // metadata value.
                                    float baseValue = itemBaseMetadata.factor;
                                    float valueDelta = primalEffectBase.factor - baseValue;
                                    string effectDesc = PrimalCoreDescHelper.GetPrimalCoreDesc(primalEffectBase.GetEffectType());
                                    string effectValue = string.Format(PrimalCoreDescHelper.GetPrimalEffectFactorFormat(primalEffectType), baseValue);
                                    string effectValueDelta = string.Format(PrimalCoreDescHelper.GetPrimalEffectFactorFormat(primalEffectType), valueDelta);
                                    if (valueDelta > 0)
                                        statValueTexts[j].text = effectDesc + " " + effectValue + " (+" + effectValueDelta + ")";
                                    else
                                        statValueTexts[j].text = itemBaseMetadata.value;
                                    break;
                                }
                            }
                            // Set whether or not an effect matched, so the generic metadata value
                            // below is never applied to a Primal row.
                            valueSet = true;
                        }
                    }
                    if (!valueSet && itemBaseRef.type.Equals(ItemBaseType.MorphScroll.ToString()))
                    {
                        if (itemBaseMetadata.name.Equals(ItemMetadataName.Part.ToString()))
                        {
                            // Shows the base metadata value first, replaced by the part's name and
                            // image when the account item records a Part.
                            AccountItemMetadataObj accountItemMetadata = accountItemRef.ItemMetadatas.GetMetadataByName(ItemMetadataName.Part.ToString());
                            statValueTexts[j].text = itemBaseMetadata.value;
                            if (accountItemMetadata != null)
                            {
                                PartBase partBase = AxieDatabaseHelper.GetPartBase(accountItemMetadata.value);
                                statValueTexts[j].text = partBase.partName;
                                statImages[j].sprite = partBase.image;
                            }
                            valueSet = true;
                        }
                    }
                    if (!valueSet)
                    {
                        statValueTexts[j].text = itemBaseMetadata.value;
                    }

                    // Feature rows are never shown; see the slot reuse note above.
                    if (itemBaseMetadata.name.Equals(ItemMetadataName.Feature.ToString()))
                    {
                        statRoots[j].SetActive(false);
                    }
                    else
                    {
                        statRoots[j].SetActive(true);
                        j++;
                    }
                }
            }
            statGroupRoot.SetActive(true);
            metaStatGroupRoot.SetActive(false);
        }
        else if (itemBaseRef.type.Equals(ItemBaseType.ManaCore.ToString()))
        {
            // Mana cores use their own stats view, and both stat groups stay hidden from the reset
            // above.
            if (manaStatsView != null)
            {
                manaStatsView.Bind(accountItemRef);
            }
        }
        else if (itemBaseRef.type.Equals(ItemBaseType.MetaCrystal.ToString()))
        {
            statGroupRoot.SetActive(false);
            metaStatGroupRoot.SetActive(true);

            // Rows from a previous item are hidden first; each trait or special then fills the row
            // at its own index.
            MetaObj metaObj = new MetaObj(accountItemRef);
            if (metaObj != null)
            {
                MetaBaseObj metaBaseObj = metaObj.metaBaseObj;
                for (int i = 0; i < traitRoots.Count; i++)
                {
                    traitRoots[i].SetActive(false);
                }

                for (int i = 0; i < specialRoots.Count; i++)
                {
                    specialRoots[i].SetActive(false);
                }

                if (metaObj.traits != null && metaObj.traits.Count > 0)
                {
                    for (int i = 0; i < metaObj.traits.Count; i++)
                    {
                        MetaTraitObj metaTraitObj = metaObj.traits[i];
                        MetaTraitType metaTraitType = metaTraitObj.GetMetaTraitType();
                        MetaTraitBaseObj metaTraitBaseObj = metaBaseObj.FindMetaTraitBase(metaTraitType);
                        traitTypeTexts[i].text = MetaDescHelper.GetMetaTraitName(metaTraitType);
                        traitTypeTexts[i].color = baseColor;
                        // The description format receives factor, minFactor and maxFactor as
                        // arguments 0, 1 and 2.
                        traitValueTexts[i].text = string.Format(MetaDescHelper.GetMetaTraitDesc(metaTraitType), metaTraitObj.factor, metaTraitBaseObj.minFactor, metaTraitBaseObj.maxFactor);
                        traitValueTexts[i].color = baseColor;
                        traitBorderImages[i].sprite = baseBorder;
                        traitRoots[i].SetActive(true);
                    }
                }

                if (metaObj.specials != null && metaObj.specials.Count > 0)
                {
                    for (int i = 0; i < metaObj.specials.Count; i++)
                    {
                        MetaTraitObj specialObj = metaObj.specials[i];
                        MetaTraitType specialType = specialObj.GetMetaTraitType();
                        MetaTraitBaseObj specialBase = metaBaseObj.FindMetaTraitBase(specialType);
                        specialTypeTexts[i].text = MetaDescHelper.GetMetaTraitName(specialType);
                        specialTypeTexts[i].color = specialColor;
                        specialValueTexts[i].text = string.Format(MetaDescHelper.GetMetaTraitDesc(specialType), specialObj.factor, specialBase.minFactor, specialBase.maxFactor);
                        specialValueTexts[i].color = specialColor;
                        specialBorderImages[i].sprite = specialBorder;
                        specialRoots[i].SetActive(true);
                    }
                }
            }
        }

        // An ongoing listing past its end date hides the timer and locks bidding; every other case
        // shows the remaining time.
        long currentTimestamp = DateUtil.GetCurrentUnixTimestamp();
        long endDate = marketplaceItemRef.endDate;
        if (marketplaceItemRef.status == (int)MarketplaceItemStatus.ONGOING && currentTimestamp >= endDate)
        {
            timerRoot.SetActive(false);
            bidButtonGroup.alpha = .8f;
            bidButtonGroup.interactable = false;
        }
        else
        {
            System.DateTime endDateTime = DateUtil.UnixTimeStampToDateTime(endDate);
            System.DateTime now = System.DateTime.Now;
            // Remaining time from local now to the converted end time, shortened by DateUtil.
            string diffText = DateUtil.GetDurationShort(endDateTime - now);
            timerText.text = diffText;
            timerRoot.SetActive(true);

            // Bidding is locked when the current wallet holds the latest bid or is the seller;
            // otherwise the button is re-enabled, which undoes any lock left by a previous item.
            if (marketplaceItemRef.latestBid != null && marketplaceItemRef.latestBid.accountWalletId != null && marketplaceItemRef.latestBid.accountWalletId.Equals(AxieSessionHelper.GetAccountWallet().id))
            {
                bidButtonGroup.alpha = .8f;
                bidButtonGroup.interactable = false;
            }
            else if (marketplaceItemRef.AccountWallet.id.Equals(AxieSessionHelper.GetAccountWallet().id))
            {
                bidButtonGroup.alpha = .8f;
                bidButtonGroup.interactable = false;
            }
            else
            {
                bidButtonGroup.alpha = 1f;
                bidButtonGroup.interactable = true;
            }
        }
        // Content sizes have changed, so layout is rebuilt before the popup is seen.
        ForceContentCalculate();
    }

    /// <summary>
    /// Rebuilds now and once more on the next frame, after that frame's own updates have run.
    /// Coroutines cannot start on an inactive object, so the second pass is skipped when this
    /// component is inactive; an earlier pending pass is stopped first so only one is queued.
    /// </summary>
    public void ForceContentCalculate()
    {
        ForceContentCalculateImmediate();
        if (!isActiveAndEnabled)
        {
            return;
        }

        if (forceContentCalculateCoroutine != null)
        {
            StopCoroutine(forceContentCalculateCoroutine);
        }
        forceContentCalculateCoroutine = StartCoroutine(ForceContentCalculateNextFrame());
    }

    IEnumerator ForceContentCalculateNextFrame()
    {
        yield return null;
        ForceContentCalculateImmediate();
        forceContentCalculateCoroutine = null;
    }

    /// <summary>
    /// Rebuilds the skill rows first, then the chain from the content up to the modal root, with
    /// canvas updates before and after so the rebuild works from current sizes.
    /// </summary>
    void ForceContentCalculateImmediate()
    {
        RebuildSkillLayout();
        Canvas.ForceUpdateCanvases();
        // Starts at layoutGroup, otherwise at contentSizeFitter; with neither assigned,
        // RebuildLayoutChain returns without doing anything.
        RectTransform startTransform = layoutGroup != null ? layoutGroup.transform as RectTransform : contentSizeFitter != null ? contentSizeFitter.transform as RectTransform : null;
        RebuildLayoutChain(startTransform);
        Canvas.ForceUpdateCanvases();
    }

    /// <summary>
    /// Runs only while the skill area is active in the hierarchy. Fitters on inactive children are
    /// included, and each fitter is applied and rebuilt before the skill root itself.
    /// </summary>
    void RebuildSkillLayout()
    {
        if (skillRoot == null || !skillRoot.activeInHierarchy)
        {
            return;
        }

        ContentSizeFitter[] fitters = skillRoot.GetComponentsInChildren<ContentSizeFitter>(true);
        for (int i = 0; i < fitters.Length; i++)
        {
            if (fitters[i] == null)
            {
                continue;
            }

            fitters[i].SetLayoutHorizontal();
            fitters[i].SetLayoutVertical();
            RebuildLayout(fitters[i].transform as RectTransform);
        }
        RebuildLayout(skillRoot.transform as RectTransform);
    }

    /// <summary>
    /// Walks upward from startTransform, recalculating any LayoutGroup and ContentSizeFitter at
    /// each level and then rebuilding it, so parents resize to fit their children. Stops at
    /// mainPopup's parent, which is not processed; when mainPopup is unassigned it runs to the top
    /// of the hierarchy.
    /// </summary>
    void RebuildLayoutChain(RectTransform startTransform)
    {
        if (startTransform == null)
        {
            return;
        }

        Transform modalRoot = mainPopup != null ? mainPopup.transform.parent : null;
        RectTransform current = startTransform;
        while (current != null && current.transform != modalRoot)
        {
            LayoutGroup layoutGroupParent = current.GetComponent<LayoutGroup>();
            if (layoutGroupParent != null)
            {
                layoutGroupParent.CalculateLayoutInputHorizontal();
                layoutGroupParent.CalculateLayoutInputVertical();
                layoutGroupParent.SetLayoutHorizontal();
                layoutGroupParent.SetLayoutVertical();
            }

            ContentSizeFitter fitter = current.GetComponent<ContentSizeFitter>();
            if (fitter != null)
            {
                fitter.SetLayoutHorizontal();
                fitter.SetLayoutVertical();
            }

            RebuildLayout(current);
            current = current.parent as RectTransform;
        }
    }

    /// <summary>
    /// Rounds the Grade factor; when that gives 0 or less, it parses the Grade value string
    /// instead. Missing metadata or a failed parse gives 0, and negatives clamp to 0. Example:
    /// factor 2.6 gives 3; factor 0 with value "4" gives 4.
    /// </summary>
    private static int GetManaCoreGrade(AccountItemObj accountItem)
    {
        if (accountItem == null || accountItem.ItemMetadatas == null)
        {
            return 0;
        }

        AccountItemMetadataObj gradeMetadata = accountItem.ItemMetadatas.GetMetadataByName(ItemMetadataName.Grade.ToString());
        if (gradeMetadata == null)
        {
            return 0;
        }

        int grade = Mathf.RoundToInt(gradeMetadata.factor);
        if (grade <= 0 && !string.IsNullOrEmpty(gradeMetadata.value))
        {
            int.TryParse(gradeMetadata.value, out grade);
        }

        return Mathf.Max(0, grade);
    }

    void RebuildLayout(RectTransform rectTransform)
    {
        if (rectTransform != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
        }
    }

    /// <summary>
    /// Asks for confirmation showing the current price; BidItem is the confirm callback and reads
    /// selectedPrice when it runs.
    /// </summary>
    public void AttemptBidItem()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        confirmationController.GetConfirmation("Place bid with " + selectedPrice.ToString() + " Rainbow Gems?", BidItem, null);
    }

    /// <summary>
    /// Closes this popup and has the buy controller run its place-bid display again for the same
    /// listing.
    /// </summary>
    public void RefreshPlaceBid()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        ClosePopup();
        if (marketplaceBuyController != null)
        {
            marketplaceBuyController.InitiateDisplayPlaceBid(this.marketplaceItemRef);
        }
    }

    public void BidItem()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        if (marketplaceBuyController != null)
        {
            // bidButtonGroup goes through LobbyBusyButtonUtility.Prepare with the label
            // "Bidding..." before it is handed to the buy controller.
            marketplaceBuyController.BidItem(marketplaceItemRef, selectedPrice, LobbyBusyButtonUtility.Prepare(bidButtonGroup, "Bidding..."));
        }
    }

    /// <summary>
    /// Steps up by the minimum delta only when the result does not exceed the wallet's gem amount.
    /// Example: price 105, delta 5 and 108 gems keep the price at 105.
    /// </summary>
    public void AddPrice()
    {
        int rainbowGemAmount = AxieSessionHelper.GetAccountWallet().gemAmount;
        int newPrice = selectedPrice + AxieDatabaseHelper.GetMinPriceDelta();
        if (newPrice <= rainbowGemAmount)
        {
            selectedPrice = newPrice;
        }
        priceText.text = selectedPrice.ToString();
    }

    /// <summary>
    /// Steps down by the minimum delta with a floor: the price must stay above the latest bid when
    /// one exists, or at or above the listing price when none does. Example: with a latest bid of
    /// 100, delta 5 and price 105, the price stays 105 because 100 is not above 100; with no bid
    /// and a listing price of 100, 105 can drop to 100.
    /// </summary>
    public void MinusPrice()
    {
        if (marketplaceItemRef.latestBid != null && marketplaceItemRef.latestBid.id != null && !marketplaceItemRef.latestBid.id.Equals(""))
        {
            int currentPrice = marketplaceItemRef.latestBid.price;
            int newPrice = selectedPrice - AxieDatabaseHelper.GetMinPriceDelta();
            if (newPrice > currentPrice)
            {
                selectedPrice = newPrice;
            }
            priceText.text = selectedPrice.ToString();
        }
        else
        {
            int currentPrice = marketplaceItemRef.price;
            int newPrice = selectedPrice - AxieDatabaseHelper.GetMinPriceDelta();
            if (newPrice >= currentPrice)
            {
                selectedPrice = newPrice;
            }
            priceText.text = selectedPrice.ToString();
        }
    }

    /// <summary>
    /// Hides and blanks every part of the skill area, skipping references that are not assigned.
    /// </summary>
    void ResetSkillDisplay()
    {
        if (skillRoot != null)
        {
            skillRoot.SetActive(false);
        }

        if (skillPartNameText != null)
        {
            skillPartNameText.text = "";
        }

        if (skillResourceText != null)
        {
            skillResourceText.text = "";
        }

        if (skillResourceRoot != null)
        {
            skillResourceRoot.SetActive(false);
        }

        if (skillResourceImage != null)
        {
            skillResourceImage.sprite = null;
            skillResourceImage.gameObject.SetActive(false);
        }

        if (skillRoots != null)
        {
            for (int index = 0; index < skillRoots.Length; index++)
            {
                if (skillRoots[index] != null)
                {
                    skillRoots[index].SetActive(false);
                }
            }
        }

        if (skillTypeTexts != null)
        {
            for (int index = 0; index < skillTypeTexts.Length; index++)
            {
                if (skillTypeTexts[index] != null)
                {
                    skillTypeTexts[index].text = "";
                }
            }
        }

        if (skillDescTexts != null)
        {
            for (int index = 0; index < skillDescTexts.Length; index++)
            {
                if (skillDescTexts[index] != null)
                {
                    skillDescTexts[index].text = "";
                }
            }
        }
    }

    /// <summary>
    /// Shows the skill of a MorphScroll's part at the maximum part level. Returns early and leaves
    /// the area hidden when the item is not a scroll or when the Part metadata, part base or skill
    /// base is missing.
    /// </summary>
    void TryDisplayScrollSkill()
    {
        if (skillRoot == null || itemBaseRef == null || accountItemRef == null || accountItemRef.ItemMetadatas == null ||
            !ItemBaseType.MorphScroll.ToString().Equals(itemBaseRef.type))
        {
            return;
        }

        AccountItemMetadataObj partMeta = accountItemRef.ItemMetadatas.GetMetadataByName(ItemMetadataName.Part.ToString());
        if (partMeta == null || string.IsNullOrEmpty(partMeta.value))
        {
            return;
        }

        PartBase partBase = AxieDatabaseHelper.GetPartBase(partMeta.value);
        if (partBase == null)
        {
            return;
        }

        int maxPartLevel = AxieDatabaseHelper.GetMaxPartLevel();
        AxieSkillBase skillBase = AxieDatabaseHelper.GetAxieSkillBase(partBase, maxPartLevel);
        if (skillBase == null)
        {
            return;
        }

        if (skillPartNameText != null)
        {
            skillPartNameText.text = partBase.partName + " (Level " + maxPartLevel + ")";
        }

        // The name and requirement are set before the rows, but skillRoot is activated only when
        // at least one row was filled.
        SetSkillRequirementDisplay(skillBase.GetSkillRequirement());
        if (!PopulateSkillEffectRows(skillBase))
        {
            return;
        }

        skillRoot.SetActive(true);
    }

    /// <summary>
    /// The first positive modifier among indices 0, 1 and 2 picks the moon, star or sun icon; when
    /// none is positive, the requirement display is hidden. gemModifiers needs an entry at each
    /// index that the checks reach.
    /// </summary>
    void SetSkillRequirementDisplay(BoardModifier skillReq)
    {
        if (skillResourceRoot == null || skillResourceImage == null || skillResourceText == null || skillReq == null)
        {
            return;
        }

        if (skillReq.gemModifiers[0] > 0)
        {
            SetSkillRequirementDisplay(moonSprite, skillReq.gemModifiers[0].ToString());
            return;
        }

        if (skillReq.gemModifiers[1] > 0)
        {
            SetSkillRequirementDisplay(starSprite, skillReq.gemModifiers[1].ToString());
            return;
        }

        if (skillReq.gemModifiers[2] > 0)
        {
            SetSkillRequirementDisplay(sunSprite, skillReq.gemModifiers[2].ToString());
            return;
        }

        skillResourceText.text = "";
        skillResourceImage.gameObject.SetActive(false);
        skillResourceRoot.SetActive(false);
    }

    void SetSkillRequirementDisplay(Sprite sprite, string amount)
    {
        skillResourceImage.sprite = sprite;
        skillResourceText.text = amount;
        // The icon object is hidden when no sprite is given, while the amount text still shows.
        skillResourceImage.gameObject.SetActive(sprite != null);
        skillResourceRoot.SetActive(true);
    }

    /// <summary>
    /// Fills rows in the order active, passive, trigger, up to the shortest of the three row
    /// arrays, and returns whether any row was filled.
    /// </summary>
    bool PopulateSkillEffectRows(AxieSkillBase skillBase)
    {
        if (skillRoots == null || skillTypeTexts == null || skillDescTexts == null || skillBase == null)
        {
            return false;
        }

        int displayCount = Mathf.Min(skillRoots.Length, Mathf.Min(skillTypeTexts.Length, skillDescTexts.Length));
        int rowIndex = 0;
        int totalEffectCount = 0;

        AddActiveEffectRows(skillBase, ref rowIndex, displayCount, ref totalEffectCount);
        AddPassiveEffectRows(skillBase, ref rowIndex, displayCount, ref totalEffectCount);
        AddTriggerEffectRows(skillBase, ref rowIndex, displayCount, ref totalEffectCount);

        // totalEffectCount counts every non-None effect, including those that found no free row or
        // whose text was empty or "None". Example: three rows with two active and two passive
        // effects fill three rows and log a warning for four effects.
        if (totalEffectCount > displayCount)
        {
            Debug.LogWarning("PopupMarketBid skill display has " + totalEffectCount + " effects but only " + displayCount + " rows for " + skillBase.skillName + ".");
        }

        return rowIndex > 0;
    }

    void AddActiveEffectRows(AxieSkillBase skillBase, ref int rowIndex, int displayCount, ref int totalEffectCount)
    {
        if (skillBase.activeEffects == null)
        {
            return;
        }

        for (int index = 0; index < skillBase.activeEffects.Count; index++)
        {
            ActiveSkillEffectBase skillEffect = skillBase.activeEffects[index];
            if (skillEffect == null || skillEffect.activeEffectType == ActiveSkillEffectType.None)
            {
                continue;
            }

            totalEffectCount++;
            TrySetSkillEffectRow(ref rowIndex, displayCount, "Active", SkillDescHelper.GetActiveSkillDesc(skillEffect.activeEffectType, skillEffect.factor));
        }
    }

    void AddPassiveEffectRows(AxieSkillBase skillBase, ref int rowIndex, int displayCount, ref int totalEffectCount)
    {
        if (skillBase.passiveEffects == null)
        {
            return;
        }

        for (int index = 0; index < skillBase.passiveEffects.Count; index++)
        {
            PassiveSkillEffectBase skillEffect = skillBase.passiveEffects[index];
            if (skillEffect == null || skillEffect.passiveEffectType == PassiveSkillEffectType.None)
            {
                continue;
            }

            totalEffectCount++;
            TrySetSkillEffectRow(ref rowIndex, displayCount, "Passive", SkillDescHelper.GetPassiveSkillDesc(skillEffect.passiveEffectType, skillEffect.factor));
        }
    }

    void AddTriggerEffectRows(AxieSkillBase skillBase, ref int rowIndex, int displayCount, ref int totalEffectCount)
    {
        if (skillBase.triggerEffects == null)
        {
            return;
        }

        for (int index = 0; index < skillBase.triggerEffects.Count; index++)
        {
            TriggerSkillEffectBase skillEffect = skillBase.triggerEffects[index];
            // A trigger needs both an event type and an effect type, and its text joins the event
            // description and the effect description.
            if (skillEffect == null || skillEffect.triggerEventType == TriggerEventType.None || skillEffect.triggerEffectType == ActiveSkillEffectType.None)
            {
                continue;
            }

            totalEffectCount++;
            string desc = SkillDescHelper.GetTriggerSkillDesc(skillEffect.triggerEventType) + " " + SkillDescHelper.GetActiveSkillDesc(skillEffect.triggerEffectType, skillEffect.factor);
            TrySetSkillEffectRow(ref rowIndex, displayCount, "Trigger", desc);
        }
    }

    /// <summary>
    /// Writes one row and advances rowIndex only when a free row remains and desc is neither empty
    /// nor "None"; null row elements are skipped but still use up their index.
    /// </summary>
    void TrySetSkillEffectRow(ref int rowIndex, int displayCount, string skillType, string desc)
    {
        if (rowIndex >= displayCount || string.IsNullOrEmpty(desc) || desc.Equals("None"))
        {
            return;
        }

        if (skillRoots[rowIndex] != null)
        {
            skillRoots[rowIndex].SetActive(true);
        }

        if (skillTypeTexts[rowIndex] != null)
        {
            skillTypeTexts[rowIndex].text = skillType;
        }

        if (skillDescTexts[rowIndex] != null)
        {
            skillDescTexts[rowIndex].text = desc;
        }

        rowIndex++;
    }
}
