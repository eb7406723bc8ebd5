/*
 * Drives one slot in the scroll forge list, which shows an owned scroll, a craftable item base, or
 * nothing. SetScroll, SetCraftScroll and SetEmpty all begin with ResetNode, so each call clears
 * whatever the slot showed before and leaves it blank and unclickable until the chosen mode turns
 * parts back on. The type string records the mode that was loaded: "Scroll", "Craft", or empty.
 * SelectScroll reads it to decide which ScrollForgeController.SelectScroll overload receives the
 * stored reference.
 */
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScrollForgeNodeController : MonoBehaviour
{
    public ScrollForgeController forgeController;

    public string type;

    public Image scrollRankBorder;
    public Image scrollImage;
    public GameObject selectedFrame;
    public GameObject scrollFrameRoot;
    public CanvasGroup scrollGroup;
    public TextMeshProUGUI saleText;
    public TextMeshProUGUI partNameText;

    public AccountItemObj accountItemRef;
    public ItemBaseObj itemBaseRef;

    public void SetScroll(ScrollForgeController forgeController, AccountItemObj accountItemObj)
    {
        // Resetting before the null check means a null item leaves the slot in the same blank,
        // non-clickable state as SetEmpty.
        ResetNode(forgeController);

        if (accountItemObj == null)
        {
            return;
        }

        this.forgeController = forgeController;
        accountItemRef = accountItemObj;
        itemBaseRef = AxieDatabaseHelper.GetItemBaseById(accountItemRef.accountItemItemBaseId);
        // The part name comes from the item's "Part" metadata value, which is used as the key into
        // the part database.
        PartBase partBase = AxieDatabaseHelper.GetPartBase(accountItemRef.ItemMetadatas.GetMetadataByName(ItemMetadataName.Part.ToString()).value);
        partNameText.text = partBase.partName;
        scrollRankBorder.sprite = AxieDatabaseHelper.GetItemRankSprite(itemBaseRef.rank);
        scrollImage.sprite = ResourceHelper.LoadItemSprite(itemBaseRef.imageUrl);

        scrollFrameRoot.SetActive(true);
        scrollImage.gameObject.SetActive(true);
        type = "Scroll";

        // A scroll that is on sale stays visible but is dimmed to 0.8 alpha, shows the sale label,
        // and ignores clicks, so it cannot be picked for forging.
        if (!accountItemRef.IsOnSale())
        {
            saleText.gameObject.SetActive(false);
            scrollGroup.alpha = 1;
            scrollGroup.interactable = true;
            scrollGroup.blocksRaycasts = true;
        }
        else
        {
            saleText.gameObject.SetActive(true);
            scrollGroup.alpha = 0.8f;
            scrollGroup.interactable = false;
            scrollGroup.blocksRaycasts = false;
        }
    }

    public void SetCraftScroll(ScrollForgeController forgeController, ItemBaseObj itemBaseObj)
    {
        // Craft mode never touches the rank border, part name or frame root, so those keep the
        // cleared values that ResetNode gives them.
        ResetNode(forgeController);

        if (itemBaseObj == null)
        {
            return;
        }

        this.forgeController = forgeController;
        itemBaseRef = itemBaseObj;
        scrollImage.sprite = ResourceHelper.LoadItemSprite(itemBaseRef.imageUrl);
        if (scrollImage != null)
        {
            scrollImage.gameObject.SetActive(true);
        }
        if (scrollGroup != null)
        {
            scrollGroup.alpha = 1;
            scrollGroup.interactable = true;
            scrollGroup.blocksRaycasts = true;
        }
        type = "Craft";
    }

    public void SetEmpty(ScrollForgeController forgeController)
    {
        ResetNode(forgeController);
    }

    /// <summary>
    /// Every field is guarded against null so that a slot with some references left unassigned can
    /// still be cleared.
    /// </summary>
    private void ResetNode(ScrollForgeController forgeController)
    {
        this.forgeController = forgeController;
        type = "";
        accountItemRef = null;
        itemBaseRef = null;

        if (selectedFrame != null)
        {
            selectedFrame.SetActive(false);
        }
        if (scrollRankBorder != null)
        {
            scrollRankBorder.sprite = null;
        }
        if (scrollImage != null)
        {
            scrollImage.sprite = null;
            scrollImage.gameObject.SetActive(false);
        }
        if (scrollFrameRoot != null)
        {
            scrollFrameRoot.SetActive(false);
        }
        if (saleText != null)
        {
            saleText.gameObject.SetActive(false);
        }
        if (partNameText != null)
        {
            partNameText.text = "";
        }
        if (scrollGroup != null)
        {
            // Empty slots keep full alpha but stop taking clicks; only the Set methods turn
            // interaction back on.
            scrollGroup.alpha = 1;
            scrollGroup.interactable = false;
            scrollGroup.blocksRaycasts = false;
        }
    }

    public void SetSelected(bool selected)
    {
        selectedFrame.SetActive(selected);
    }

    /// <summary>
    /// The click sound plays even for an empty slot; with type "" neither branch runs and no
    /// selection happens.
    /// </summary>
    public void SelectScroll()
    {
        MasterAudio.PlaySound("ButtonClick");
        if (forgeController != null)
        {
            if (type.Equals("Scroll"))
            {
                forgeController.SelectScroll(accountItemRef);
                // Only this slot's frame is switched on here.
                SetSelected(true);
            }
            else if (type.Equals("Craft"))
            {
                forgeController.SelectScroll(itemBaseRef);
                SetSelected(true);
            }
        }
    }
}
