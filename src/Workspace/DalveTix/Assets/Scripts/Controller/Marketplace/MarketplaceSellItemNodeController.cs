/*
 * Shows one owned item in a marketplace sell list and passes clicks on to the sell controller.
 * SetItem clears the node, looks up the item's base data, then fills the rank border, the image
 * and a label whose text depends on sale state and item type. Items already on sale are dimmed and
 * take no input. SelectItem plays a click sound, hands the stored item references to the sell
 * controller and turns on this node's selected frame.
 */
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MarketplaceSellItemNodeController : MonoBehaviour
{
    public MarketplaceSellController marketplaceSellController;

    [Header("ItemRankBorder")]
    public Image itemRankBorder;

    [Header("ItemImage")]
    public Image itemImage;

    [Header("ItemCount")]
    public TextMeshProUGUI itemCount;

    [Header("SelectedFrame")]
    public GameObject selectedFrame;

    [Header("ItemSlot")]
    public GameObject itemSlot;

    public CanvasGroup itemGroup;

    public AccountItemObj accountItemRef;
    public ItemBaseObj itemBaseRef;

    public void SetItem(MarketplaceSellController marketplaceSellController, AccountItemObj accountItemRef)
    {
        this.marketplaceSellController = marketplaceSellController;
        // The reset runs before the null check, so a null item leaves the slot hidden, blank and
        // non-interactive instead of still showing the previous item.
        ResetNode();
        if (accountItemRef == null)
        {
            return;
        }

        this.accountItemRef = accountItemRef;
        this.itemBaseRef = AxieDatabaseHelper.GetItemBaseById(accountItemRef.accountItemItemBaseId);

        itemRankBorder.sprite = AxieDatabaseHelper.GetItemRankSprite(itemBaseRef.rank);
        itemImage.sprite = ResourceHelper.LoadItemSprite(itemBaseRef.imageUrl);
        if (accountItemRef.IsOnSale())
        {
            itemCount.text = "ON SALE";
            itemGroup.interactable = false;
            itemGroup.alpha = 0.8f;
            itemGroup.blocksRaycasts = false;
        }
        else
        {
            // Core items show a grade instead of a quantity. The grade is the Grade metadata's
            // factor rounded, so a factor of 2.6 gives 3. If that gives 0 or less, the metadata's
            // value string is parsed instead, so "4" gives 4.
            if (itemBaseRef.type.Equals(ItemBaseType.PrimalCore.ToString()) || itemBaseRef.type.Equals(ItemBaseType.ManaCore.ToString()))
            {
                AccountItemMetadataObj gradeMetadata = accountItemRef.ItemMetadatas != null
                    ? accountItemRef.ItemMetadatas.GetMetadataByName(ItemMetadataName.Grade.ToString())
                    : null;

                int grade = gradeMetadata != null ? Mathf.RoundToInt(gradeMetadata.factor) : 0;
                if (grade <= 0 && gradeMetadata != null && !string.IsNullOrEmpty(gradeMetadata.value))
                {
                    // A failed parse sets grade to 0, which leaves the label empty below.
                    int.TryParse(gradeMetadata.value, out grade);
                }

                itemCount.text = grade > 0 ? MarketplaceHelper.FormatGrade(grade) : "";
            }
            else if (itemBaseRef.type.Equals(ItemBaseType.MorphScroll.ToString()))
            {
                // Morph scrolls show the name of the part whose id is stored in the Part metadata
                // value.
                PartBase partBase = AxieDatabaseHelper.GetPartBase(accountItemRef.ItemMetadatas.GetMetadataByName(ItemMetadataName.Part.ToString()).value);
                itemCount.text = partBase.partName;
            }
            else
            {
                itemCount.text = accountItemRef.quantity.ToString();
            }

            // Input and full opacity must be restored here because ResetNode leaves the group
            // non-interactive.
            itemGroup.interactable = true;
            itemGroup.alpha = 1f;
            itemGroup.blocksRaycasts = true;
        }

        // The slot becomes visible only once it is filled, because ResetNode hid it.
        itemSlot.SetActive(true);
    }

    /// <summary>
    /// Each UI reference is null-checked, so a reset on a prefab that lacks one of them does not
    /// throw.
    /// </summary>
    private void ResetNode()
    {
        this.accountItemRef = null;
        this.itemBaseRef = null;

        if (itemRankBorder != null)
        {
            itemRankBorder.sprite = null;
        }
        if (itemImage != null)
        {
            itemImage.sprite = null;
        }
        if (itemCount != null)
        {
            itemCount.text = "";
        }
        if (selectedFrame != null)
        {
            selectedFrame.SetActive(false);
        }
        if (itemSlot != null)
        {
            itemSlot.SetActive(false);
        }
        if (itemGroup != null)
        {
            itemGroup.interactable = false;
            itemGroup.blocksRaycasts = false;
            itemGroup.alpha = 1f;
        }
    }

    public void SetSelected(bool selected)
    {
        selectedFrame.SetActive(selected);
    }

    public void SelectItem()
    {
        MasterAudio.PlaySoundAndForget(AudioName.ButtonClick.ToString());
        // On a node whose SetItem was never called, a click only plays the sound.
        if (marketplaceSellController != null)
        {
            this.marketplaceSellController.SelectItem(accountItemRef, itemBaseRef);
            // Only this node's frame is turned on; this method does not clear the frames of other
            // nodes.
            SetSelected(true);
        }
    }
}
