/*
 * Drives one inventory cell in a Unity UI grid. SetItem first clears the cell, then fills the rank
 * border, icon and count label from an account item and the base item record looked up by its id;
 * a null item leaves the cell empty and unclickable. Items on sale are dimmed and block clicks.
 * SelectItem plays a click sound, hands the stored item references to the owning
 * InventoryController and shows the selection frame. The controller reference is stored by
 * SetItem, so SetItem must run before a click can reach the controller.
 */
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InventoryNodeController : MonoBehaviour
{
    public InventoryController inventoryController;
    public Image itemRankBorder;
    public Image itemImage;
    public TextMeshProUGUI itemCount;
    public GameObject selectedFrame;
    public GameObject itemSlot;
    public CanvasGroup itemGroup;

    public AccountItemObj accountItemRef;
    public ItemBaseObj itemBaseRef;

    public void SetItem(InventoryController inventoryController, AccountItemObj accountItemRef)
    {
        this.inventoryController = inventoryController;
        // Clearing before the null check means a reused node never keeps the previous item's
        // sprites, text or selection frame.
        ResetNode();
        if (accountItemRef == null)
        {
            return;
        }
        this.accountItemRef = accountItemRef;
        itemBaseRef = AxieDatabaseHelper.GetItemBaseById(accountItemRef.accountItemItemBaseId);
        itemRankBorder.sprite = AxieDatabaseHelper.GetItemRankSprite(itemBaseRef.rank);
        itemImage.sprite = ResourceHelper.LoadItemSprite(itemBaseRef.imageUrl);
        // With raycasts blocked, clicks on an on-sale item never reach SelectItem.
        if (accountItemRef.IsOnSale())
        {
            itemCount.text = "ON SALE";
            itemGroup.interactable = false;
            itemGroup.alpha = 0.8f;
            itemGroup.blocksRaycasts = false;
        }
        else
        {
            // Primal cores show their grade text instead of a quantity, but only when grade
            // metadata exists with a factor above zero; otherwise the label stays blank.
            if (itemBaseRef.type.Equals(ItemBaseType.PrimalCore.ToString()))
            {
                AccountItemMetadataObj gradeMD = accountItemRef.ItemMetadatas.GetMetadataByName(ItemMetadataName.Grade.ToString());
                if (gradeMD != null && gradeMD.factor > 0)
                {
                    itemCount.text = gradeMD.value;
                }
                else
                {
                    itemCount.text = "";
                }
            }
            else
            {
                itemCount.text = accountItemRef.quantity.ToString();
            }
            itemGroup.interactable = true;
            itemGroup.alpha = 1f;
            itemGroup.blocksRaycasts = true;
        }
        itemSlot.SetActive(true);
    }

    private void ResetNode()
    {
        accountItemRef = null;
        itemBaseRef = null;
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
        // An empty node keeps full alpha but ignores clicks.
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
        MasterAudio.PlaySoundAndForget("ButtonClick");
        // If no controller was set, a click only plays the sound and the frame stays hidden.
        if (inventoryController != null)
        {
            inventoryController.SelectItem(accountItemRef, itemBaseRef);
            SetSelected(true);
        }
    }
}
