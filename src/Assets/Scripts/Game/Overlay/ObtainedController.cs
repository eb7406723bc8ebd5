/*
 * Shows a reward or confirmation panel in one of two layouts. The first is a fixed set of
 * pre-placed slots (the item, axie and equip arrays under normalItemListRoot), filled one at a
 * time by the Set...Obtained methods. The second is a scrolling row under scrollItemListRoot,
 * built by instantiating ObtainedNodeController nodes from a prefab. Each slot group keeps its own
 * running index that picks the next free slot. ResetObtainedList zeroes those indices, hides every
 * slot, restores the default title and destroys earlier nodes, and entry points such as
 * SetObtainedList, SetProgressionRewardList and the marketplace methods run it before filling and
 * setting the title.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DarkTonic.MasterAudio;
using SkyMavis.AxieMixer.Unity;

public class ObtainedController : MonoBehaviour
{
    /// <summary>
    /// GameObject passed to LobbyUiTransitionUtility.Show and Hide by the show and hide methods
    /// below.
    /// </summary>
    public GameObject obtainedPanel;
    public Sprite gemSprite;
    public Sprite energySprite;
    public Sprite shardSprite;
    /// <summary>
    /// Assigned in the inspector and used directly by SetDojoPointObtained and SetHonorCoreObtained
    /// instead of a ResourceHelper lookup, so both must be set for those two methods.
    /// </summary>
    public Sprite dojoPointSprite;
    public Sprite honorCoreSprite;

    /// <summary>
    /// Parallel arrays indexed by obtainedItemIndex: slot i uses itemRoot[i], itemImage[i] and
    /// itemQuantityText[i]. All three need at least as many entries as item slots are ever filled.
    /// </summary>
    [Header("Item")]
    public GameObject[] itemRoot;
    public Image[] itemImage;
    public TextMeshProUGUI[] itemQuantityText;

    /// <summary>
    /// Parallel arrays indexed by obtainedAxieIndex; each slot's mixer receives the Axie and builds
    /// its picture.
    /// </summary>
    [Header("Axie")]
    public GameObject[] axieRoot;
    public Image[] axieImage;
    public AxieMixerController[] axieMixer;
    public TextMeshProUGUI[] axieDescText;

    [Header("Header")]
    public TextMeshProUGUI obtainedTitleText;

    /// <summary>
    /// Equip arrays are indexed by obtainedEquipIndex, while equipShineRoot is switched as a whole
    /// by ActivateShine and DeactivateShine rather than per slot.
    /// </summary>
    [Header("Equip")]
    public GameObject[] equipShineRoot;
    public GameObject[] equipRoot;
    public Image[] equipRankFrame;
    public Image[] equipImage;
    public TextMeshProUGUI[] equipNameText;
    public TextMeshProUGUI[] equipGradeText;

    /// <summary>
    /// A single "+ N More" label shown by SetAdditionalObtained; it uses no slot index.
    /// </summary>
    [Header("Additional")]
    public GameObject additionalRoot;
    public TextMeshProUGUI additionalText;

    public int maxDisplay = 3;

    /// <summary>
    /// The next free slot in each group. Each filler writes at the current value and then
    /// increments it with no bounds check, so filling more slots than an array holds throws
    /// IndexOutOfRangeException. Example: after two SetGemObtained calls obtainedItemIndex is 2,
    /// and the next item lands in itemRoot[2].
    /// </summary>
    public int obtainedItemIndex;
    public int obtainedAxieIndex;
    public int obtainedEquipIndex;

    /// <summary>
    /// Counts equip-style entries only: SetEquipObtained and SetEnchantObtained increment it, while
    /// the item and axie fillers do not.
    /// </summary>
    public int addedIndex;

    [Header("Item List")]
    public GameObject obtainedItemListContentRoot;
    public UnityEngine.UI.ScrollRect scrollRect;
    public GameObject obtainedNodePrefab;
    public GameObject normalItemListRoot;
    public GameObject scrollItemListRoot;
    /// <summary>
    /// Nodes created by the Initialize... and SetProgressionRewardList methods. Each of those
    /// replaces this with a new list, and RemoveAllNodes destroys the nodes' GameObjects without
    /// clearing it.
    /// </summary>
    public List<ObtainedNodeController> obtainedNodeControllers;



    /// <summary>
    /// Button handler that plays the click sound before showing; ShowObtainedPanel is the silent
    /// variant.
    /// </summary>
    public void DisplayObtainedPanel()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        ShowObtainedPanel();
    }

    /// <summary>
    /// Button handler that plays the click sound before hiding; HideObtainedPanel is the silent
    /// variant.
    /// </summary>
    public void CloseObtainedPanel()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        HideObtainedPanel();
    }

    public void ShowObtainedPanel()
    {
        LobbyUiTransitionUtility.Show(obtainedPanel);
    }

    public void HideObtainedPanel()
    {
        LobbyUiTransitionUtility.Hide(obtainedPanel);
    }

    /// <summary>
    /// Returns the panel to its empty state: indices at zero, every item, axie and equip slot
    /// hidden, the title back to "OBTAINED", the "+ N More" label and shine objects hidden, and
    /// scroll nodes destroyed. It does not switch between the normal and scroll roots; the next
    /// filler does that.
    /// </summary>
    public void ResetObtainedList()
    {
        // Reset data
        addedIndex = 0;
        obtainedItemIndex = 0;
        obtainedAxieIndex = 0;
        obtainedEquipIndex = 0;

        for (int i = 0; i < itemRoot.Length; i++)
        {
            itemRoot[i].SetActive(false);
        }

        for (int i = 0; i < axieRoot.Length; i++)
        {
            axieRoot[i].SetActive(false);
        }

        for (int i = 0; i < equipRoot.Length; i++)
        {
            equipRoot[i].SetActive(false);
        }

        // Callers that want another title call SetTitle after the reset, because the reset would
        // overwrite it.
        obtainedTitleText.text = "OBTAINED";
        additionalRoot.SetActive(false);
        DeactivateShine();

        RemoveAllNodes();
    }

    public void SetTitle(string title)
    {
        obtainedTitleText.text = title;
    }

    public void ActivateShine()
    {
        for (int i = 0; i < equipShineRoot.Length; i++)
        {
            equipShineRoot[i].SetActive(true);
        }
    }

    public void DeactivateShine()
    {
        for (int i = 0; i < equipShineRoot.Length; i++)
        {
            equipShineRoot[i].SetActive(false);
        }
    }

    /// <summary>
    /// Shows one listed marketplace item in the first equip slot with the grade line "ON SALE". The
    /// reset runs first so the equip index is 0, and the title is set last so the reset's default
    /// does not replace it.
    /// </summary>
    public void SetMarketplaceItemSale(MarketplaceItemObj marketplaceItem)
    {
        ResetObtainedList();

        var accountItem = marketplaceItem.AccountItem;
        SetEquipObtained(accountItem.ItemBase, "ON SALE");
        SetTitle("LISTED");
    }

    public void SetMarketplaceItemBid(MarketplaceItemObj marketplaceItem, int price)
    {
        ResetObtainedList();

        var accountItem = marketplaceItem.AccountItem;
        // The grade line shows the bid; for example, price 250 gives "250 GEMS".
        SetEquipObtained(accountItem.ItemBase, price.ToString() + " GEMS");
        SetTitle("BID PLACED");
    }

    /// <summary>
    /// InitializeObtainedList does not reset on its own, so the reset here clears earlier slots and
    /// nodes before the scroll row is rebuilt.
    /// </summary>
    public void SetObtainedList(GenericItemResponseData data)
    {
        ResetObtainedList();

        InitializeObtainedList(data);
    }

    /// <summary>
    /// Fills the next equip slot with the item's rank frame, sprite and name, and writes gradeValue
    /// (empty by default) to the grade line. It then advances both obtainedEquipIndex and
    /// addedIndex and switches to the fixed-slot layout.
    /// </summary>
    public void SetEquipObtained(ItemBaseObj item, string gradeValue = "")
    {
        equipRankFrame[obtainedEquipIndex].sprite = AxieDatabaseHelper.GetItemRankSprite(item.rank);
        equipImage[obtainedEquipIndex].sprite = ResourceHelper.LoadItemSprite(item.imageUrl);
        equipNameText[obtainedEquipIndex].text = item.name;
        equipGradeText[obtainedEquipIndex].text = gradeValue;

        equipRoot[obtainedEquipIndex].SetActive(true);

        obtainedEquipIndex++;
        addedIndex++;


        // Every slot filler ends by hiding the scroll row and showing the fixed slots, so the
        // visible layout follows whichever kind of fill ran last.
        scrollItemListRoot.SetActive(false);
        normalItemListRoot.SetActive(true);
    }


    /// <summary>
    /// Item slot with a numeric count; the overload below writes free text to the same line
    /// instead.
    /// </summary>
    public void SetItemsObtained(ItemBaseObj item, int quantity)
    {
        itemImage[obtainedItemIndex].sprite = ResourceHelper.LoadItemSprite(item.imageUrl);
        itemQuantityText[obtainedItemIndex].text = quantity.ToString();

        itemRoot[obtainedItemIndex].SetActive(true);

        obtainedItemIndex++;

        scrollItemListRoot.SetActive(false);
        normalItemListRoot.SetActive(true);
    }

    public void SetItemsObtained(ItemBaseObj item, string text)
    {
        itemImage[obtainedItemIndex].sprite = ResourceHelper.LoadItemSprite(item.imageUrl);
        itemQuantityText[obtainedItemIndex].text = text;

        itemRoot[obtainedItemIndex].SetActive(true);

        obtainedItemIndex++;

        scrollItemListRoot.SetActive(false);
        normalItemListRoot.SetActive(true);
    }

    /// <summary>
    /// Shows an enchant in an equip slot. The sprite is loaded by the type string, the name comes
    /// from parsing that same string into PrimalEnchantType, and the grade line shows the factor.
    /// </summary>
    public void SetEnchantObtained(PrimalEnchantBaseObj primalEnchantBase)
    {
        equipRankFrame[obtainedEquipIndex].sprite = AxieDatabaseHelper.GetItemRankSprite(primalEnchantBase.rank);
        equipImage[obtainedEquipIndex].sprite = ResourceHelper.LoadEnchantSprite(primalEnchantBase.type.ToString());

        // Set name
        PrimalEnchantType type = (PrimalEnchantType)Enum.Parse(typeof(PrimalEnchantType), primalEnchantBase.type);
        // Enum.Parse here is case-sensitive and throws ArgumentException when the string matches
        // no PrimalEnchantType member. That happens after the frame and sprite were written but
        // before the slot is shown or either index moves.
        equipNameText[obtainedEquipIndex].text = SkillDescHelper.GetEnchantTypeName(type);
        equipGradeText[obtainedEquipIndex].text = string.Format("{0}", primalEnchantBase.factor);

        equipRoot[obtainedEquipIndex].SetActive(true);

        obtainedEquipIndex++;
        addedIndex++;

        scrollItemListRoot.SetActive(false);
        normalItemListRoot.SetActive(true);
    }



    /// <summary>
    /// Profile icon in an item slot; the quantity line carries the icon's name rather than a count.
    /// </summary>
    public void SetIconObtained(ProfileIconBaseObj profileIconBase)
    {
        itemImage[obtainedItemIndex].sprite = ResourceHelper.LoadProfileIconSprite(profileIconBase.profileIconId);
        itemQuantityText[obtainedItemIndex].text = profileIconBase.name;

        itemRoot[obtainedItemIndex].SetActive(true);

        obtainedItemIndex++;

        scrollItemListRoot.SetActive(false);
        normalItemListRoot.SetActive(true);
    }

    /// <summary>
    /// Stat metadata in an item slot: the sprite comes from LoadStatSprite, and the line shows
    /// metadata.value unchanged.
    /// </summary>
    public void SetItemMetadataObtained(ItemBaseMetadataObj metadata)
    {
        itemImage[obtainedItemIndex].sprite = ResourceHelper.LoadStatSprite(metadata.imageUrl);
        itemQuantityText[obtainedItemIndex].text = metadata.value;

        itemRoot[obtainedItemIndex].SetActive(true);

        obtainedItemIndex++;

        scrollItemListRoot.SetActive(false);
        normalItemListRoot.SetActive(true);
    }

    /// <summary>
    /// Fills the next axie slot by handing the Axie to that slot's mixer and calling InitiateMix,
    /// with text as the caption underneath.
    /// </summary>
    public void SetAxieLevelObtained(Axie axie, string text)
    {
        axieMixer[obtainedAxieIndex].axie = axie;
        axieMixer[obtainedAxieIndex].InitiateMix();
        axieDescText[obtainedAxieIndex].text = text;


        axieRoot[obtainedAxieIndex].SetActive(true);

        obtainedAxieIndex++;

        scrollItemListRoot?.SetActive(false);
        normalItemListRoot?.SetActive(true);
    }

    /// <summary>
    /// The gem, energy, shard, season point and valor fillers differ only in the key passed to
    /// ResourceHelper.LoadItemSprite.
    /// </summary>
    public void SetGemObtained(int quantity)
    {
        itemImage[obtainedItemIndex].sprite = ResourceHelper.LoadItemSprite("Gem");
        itemQuantityText[obtainedItemIndex].text = quantity.ToString();

        itemRoot[obtainedItemIndex].SetActive(true);

        obtainedItemIndex++;

        scrollItemListRoot?.SetActive(false);
        normalItemListRoot?.SetActive(true);
    }

    public void SetEnergyObtained(int quantity)
    {
        itemImage[obtainedItemIndex].sprite = ResourceHelper.LoadItemSprite("Energy");
        itemQuantityText[obtainedItemIndex].text = quantity.ToString();

        itemRoot[obtainedItemIndex].SetActive(true);

        obtainedItemIndex++;

        scrollItemListRoot?.SetActive(false);
        normalItemListRoot?.SetActive(true);
    }


    public void SetShardObtained(int quantity)
    {
        itemImage[obtainedItemIndex].sprite = ResourceHelper.LoadItemSprite("Shard");
        itemQuantityText[obtainedItemIndex].text = quantity.ToString();

        itemRoot[obtainedItemIndex].SetActive(true);

        obtainedItemIndex++;

        scrollItemListRoot?.SetActive(false);
        normalItemListRoot?.SetActive(true);
    }

    public void SetSeasonPointObtained(int quantity)
    {
        itemImage[obtainedItemIndex].sprite = ResourceHelper.LoadItemSprite("SeasonPoint");
        itemQuantityText[obtainedItemIndex].text = quantity.ToString();

        itemRoot[obtainedItemIndex].SetActive(true);

        obtainedItemIndex++;

        scrollItemListRoot?.SetActive(false);
        normalItemListRoot?.SetActive(true);
    }

    public void SetValorObtained(int quantity)
    {
        itemImage[obtainedItemIndex].sprite = ResourceHelper.LoadItemSprite("Valor");
        itemQuantityText[obtainedItemIndex].text = quantity.ToString();

        itemRoot[obtainedItemIndex].SetActive(true);

        obtainedItemIndex++;

        scrollItemListRoot?.SetActive(false);
        normalItemListRoot?.SetActive(true);
    }

    /// <summary>
    /// Shows the overflow label; for example, quantity 4 gives "+ 4 More". It takes no slot and
    /// moves no index, so calling it again only rewrites the same label.
    /// </summary>
    public void SetAdditionalObtained(int quantity)
    {
        additionalText.text = "+ " + quantity.ToString() + " More";

        additionalRoot.SetActive(true);

        scrollItemListRoot?.SetActive(false);
        normalItemListRoot?.SetActive(true);
    }

    /// <summary>
    /// Dojo points and honor cores use the inspector sprites rather than a ResourceHelper lookup.
    /// </summary>
    public void SetDojoPointObtained(int quantity)
    {
        itemImage[obtainedItemIndex].sprite = dojoPointSprite;
        itemQuantityText[obtainedItemIndex].text = quantity.ToString();

        itemRoot[obtainedItemIndex].SetActive(true);

        obtainedItemIndex++;

        scrollItemListRoot?.SetActive(false);
        normalItemListRoot?.SetActive(true);
    }

    public void SetHonorCoreObtained(int quantity)
    {
        itemImage[obtainedItemIndex].sprite = honorCoreSprite;
        itemQuantityText[obtainedItemIndex].text = quantity.ToString();

        itemRoot[obtainedItemIndex].SetActive(true);

        obtainedItemIndex++;

        scrollItemListRoot?.SetActive(false);
        normalItemListRoot?.SetActive(true);
    }


    // Item List
    public void RemoveAllNodes()
    {
        // Unity's overloaded != treats already-destroyed nodes as null, so a repeated call skips
        // them. Destroy takes effect at the end of the frame, and the list keeps its entries until
        // an Initialize method replaces it.
        if (obtainedNodeControllers != null)
        {
            foreach (var node in obtainedNodeControllers)
            {
                if (node != null && node.gameObject != null)
                {
                    Destroy(node.gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Builds scroll nodes for a plain item list, skipping null entries and quantities of zero or
    /// less. It neither clears earlier nodes nor switches to the scroll layout, so callers run
    /// ResetObtainedList first and handle the layout themselves. Otherwise nodes from a previous
    /// fill stay in the content while dropping out of obtainedNodeControllers.
    /// </summary>
    public void InitializeObtainedItemList(List<AccountItemObj> obtainedItemList)
    {
        obtainedNodeControllers = new List<ObtainedNodeController>();

        for (int i = 0; i < obtainedItemList.Count; i++)
        {
            var item = obtainedItemList[i];
            if (item != null)
            {
                if (item.quantity <= 0)
                {
                    continue;
                }

                // Each node is parented to the list content, so it joins the scrolling row after
                // the nodes created before it.
                var itemGameObject = Instantiate(obtainedNodePrefab, obtainedItemListContentRoot.transform.position, obtainedItemListContentRoot.transform.rotation, obtainedItemListContentRoot.transform);
                var itemNodeController = itemGameObject.GetComponent<ObtainedNodeController>();
                itemNodeController.SetItem(item);
                obtainedNodeControllers.Add(itemNodeController);
            }
        }
    }

    /// <summary>
    /// Progression-reward variant of the scroll list: reset, one node per non-null reward with a
    /// positive quantity, then the fixed title and the scroll layout. A null list still produces an
    /// empty scroll panel with the title.
    /// </summary>
    public void SetProgressionRewardList(List<ProgressionRewardBundleObj> rewardList)
    {
        ResetObtainedList();
        obtainedNodeControllers = new List<ObtainedNodeController>();

        if (rewardList != null)
        {
            for (int i = 0; i < rewardList.Count; i++)
            {
                var reward = rewardList[i];
                if (reward == null || reward.quantity <= 0)
                {
                    continue;
                }

                var itemGameObject = Instantiate(obtainedNodePrefab, obtainedItemListContentRoot.transform.position, obtainedItemListContentRoot.transform.rotation, obtainedItemListContentRoot.transform);
                var itemNodeController = itemGameObject.GetComponent<ObtainedNodeController>();
                itemNodeController.SetProgressionReward(reward);
                obtainedNodeControllers.Add(itemNodeController);
            }
        }

        SetTitle("Gem Quest Reward");
        normalItemListRoot.SetActive(false);
        scrollItemListRoot.SetActive(true);
        ForceScrollRectMin();
    }

    /// <summary>
    /// Builds the scroll row from a reward response in a fixed order: AXP, gems, items, hunter
    /// points, explore points, shards, season points, valor, energy, then profile icons. Counters
    /// produce a node only when above zero; for example, gemObtained 0 and shardObtained 12 yield a
    /// shard node but no gem node.
    /// </summary>
    public void InitializeObtainedList(GenericItemResponseData data)
    {
        obtainedNodeControllers = new List<ObtainedNodeController>();

        // AXP
        if (data.axpObtained > 0)
        {
            var axpGameObject = Instantiate(obtainedNodePrefab, obtainedItemListContentRoot.transform.position, obtainedItemListContentRoot.transform.rotation, obtainedItemListContentRoot.transform);
            var axpNodeController = axpGameObject.GetComponent<ObtainedNodeController>();
            axpNodeController.SetAxpObtained(data.axpObtained);
            obtainedNodeControllers.Add(axpNodeController);
        }

        // GEM
        if (data.gemObtained > 0)
        {
            var gemGameObject = Instantiate(obtainedNodePrefab, obtainedItemListContentRoot.transform.position, obtainedItemListContentRoot.transform.rotation, obtainedItemListContentRoot.transform);
            var gemNodeController = gemGameObject.GetComponent<ObtainedNodeController>();
            gemNodeController.SetGemObtained(data.gemObtained);
            obtainedNodeControllers.Add(gemNodeController);
        }

        // Obtained Items
        if (data.obtainedItems != null)
        {
            if (data.obtainedItems.Count > 0)
            {
                // This is the same list object as data.obtainedItems, so the sort below reorders
                // the caller's data in place. The comparator calls item2.CompareByRank(item1),
                // which reverses CompareByRank's own order.
                List<AccountItemObj> accountItems = data.obtainedItems;

                //sort by rank
                accountItems.Sort((item1, item2) => item2.CompareByRank(item1));

                for (int i = 0; i < accountItems.Count; i++)
                {
                    var item = accountItems[i];
                    if (item != null)
                    {
                        // Items with zero or negative quantity are skipped after sorting, so they
                        // never get a node.
                        if (item.quantity <= 0)
                        {
                            continue;
                        }

                        var itemGameObject = Instantiate(obtainedNodePrefab, obtainedItemListContentRoot.transform.position, obtainedItemListContentRoot.transform.rotation, obtainedItemListContentRoot.transform);
                        var itemNodeController = itemGameObject.GetComponent<ObtainedNodeController>();
                        itemNodeController.SetItem(item);
                        obtainedNodeControllers.Add(itemNodeController);
                    }
                }
            }
        }

        // Hunter Point
        if (data.hunterPointsObtained > 0)
        {
            var hunterPointObj = Instantiate(obtainedNodePrefab, obtainedItemListContentRoot.transform.position, obtainedItemListContentRoot.transform.rotation, obtainedItemListContentRoot.transform);
            var hunterPointNodeController = hunterPointObj.GetComponent<ObtainedNodeController>();
            hunterPointNodeController.SetHunterPointObtained(data.hunterPointsObtained);
            obtainedNodeControllers.Add(hunterPointNodeController);
        }

        // Explore Point
        if (data.exploreObtained > 0)
        {
            var explorePointObj = Instantiate(obtainedNodePrefab, obtainedItemListContentRoot.transform.position, obtainedItemListContentRoot.transform.rotation, obtainedItemListContentRoot.transform);
            var explorePointNodeController = explorePointObj.GetComponent<ObtainedNodeController>();
            explorePointNodeController.SetExplorePointObtained(data.exploreObtained);
            obtainedNodeControllers.Add(explorePointNodeController);
        }

        // Shard
        if (data.shardObtained > 0)
        {
            var shardObj = Instantiate(obtainedNodePrefab, obtainedItemListContentRoot.transform.position, obtainedItemListContentRoot.transform.rotation, obtainedItemListContentRoot.transform);
            var shardNodeController = shardObj.GetComponent<ObtainedNodeController>();
            shardNodeController.SetShardObtained(data.shardObtained);
            obtainedNodeControllers.Add(shardNodeController);
        }

        // Season Point
        if (data.seasonPointsObtained > 0)
        {
            var seasonPointObj = Instantiate(obtainedNodePrefab, obtainedItemListContentRoot.transform.position, obtainedItemListContentRoot.transform.rotation, obtainedItemListContentRoot.transform);
            var seasonPointNodeController = seasonPointObj.GetComponent<ObtainedNodeController>();
            seasonPointNodeController.SetSeasonPointObtained(data.seasonPointsObtained);
            obtainedNodeControllers.Add(seasonPointNodeController);
        }

        // Valor
        if (data.valorObtained > 0)
        {
            var valorObj = Instantiate(obtainedNodePrefab, obtainedItemListContentRoot.transform.position, obtainedItemListContentRoot.transform.rotation, obtainedItemListContentRoot.transform);
            var valorNodeController = valorObj.GetComponent<ObtainedNodeController>();
            valorNodeController.SetValorObtained(data.valorObtained);
            obtainedNodeControllers.Add(valorNodeController);
        }

        // Energy
        if (data.energyObtained > 0)
        {
            var energyObj = Instantiate(obtainedNodePrefab, obtainedItemListContentRoot.transform.position, obtainedItemListContentRoot.transform.rotation, obtainedItemListContentRoot.transform);
            var energyNodeController = energyObj.GetComponent<ObtainedNodeController>();
            energyNodeController.SetEnergyObtained(data.energyObtained);
            obtainedNodeControllers.Add(energyNodeController);
        }

        // Profile Icons
        if (data.profileIconsObtained != null)
        {
            if (data.profileIconsObtained.Count > 0)
            {
                List<string> icons = data.profileIconsObtained;

                if (icons.Count > 0)
                {
                    for (int i = 0; i < icons.Count; i++)
                    {
                        // Every icon id is looked up and gets a node; unlike items, there is no
                        // quantity filter.
                        var iconId = icons[i];
                        var profileIconBase = AxieDatabaseHelper.GetProfileIconById(iconId);

                        var iconObj = Instantiate(obtainedNodePrefab, obtainedItemListContentRoot.transform.position, obtainedItemListContentRoot.transform.rotation, obtainedItemListContentRoot.transform);
                        var iconNodeController = iconObj.GetComponent<ObtainedNodeController>();
                        iconNodeController.SetIconObtained(profileIconBase);
                        obtainedNodeControllers.Add(iconNodeController);
                    }
                }
            }
        }

        // Switching to the scroll row comes after all nodes exist, so ForceScrollRectMin measures
        // the full content.
        normalItemListRoot.SetActive(false);
        scrollItemListRoot.SetActive(true);
        ForceScrollRectMin();
    }


    /// <summary>
    /// Forces the newly added nodes through layout in the same frame, then scrolls to the left end.
    /// Without ForceUpdateCanvases and the explicit layout calls, the content width would still be
    /// last frame's, and the position would apply to stale bounds. The content must carry a
    /// HorizontalLayoutGroup and a ContentSizeFitter, or GetComponent returns null and the call
    /// throws.
    /// </summary>
    public void ForceScrollRectMin()
    {
        Canvas.ForceUpdateCanvases();
        scrollRect.content.GetComponent<HorizontalLayoutGroup>().CalculateLayoutInputHorizontal();
        scrollRect.content.GetComponent<ContentSizeFitter>().SetLayoutHorizontal();
        scrollRect.horizontalNormalizedPosition = 0;
    }

}
