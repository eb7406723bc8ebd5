/*
 * Drives one cell of the forge's meta list in one of three modes: an owned meta crystal, a
 * craftable meta template, or an empty cell. Each setter first calls ResetNode, which clears every
 * reference, hides the visuals and disables input. The setter then fills only what its mode needs
 * and records the mode in the type string as "Meta", "Craft" or "". SelectMeta reads that string
 * to choose which forge controller overload gets the click. With an empty type, a click only plays
 * the sound. Owned metas that are on sale are dimmed, labelled and cannot be clicked.
 */
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MetaForgeNodeController : MonoBehaviour
{
    public ForgeController forgeController;

    /// <summary>
    /// Holds "Meta", "Craft" or "". SelectMeta routes on nothing else, so any setter must keep it
    /// in step with the reference it filled.
    /// </summary>
    public string type;

    [Header("MetaRankBorder")]
    public Image metaRankBorder;

    [Header("MetaImage")]
    public Image metaImage;

    [Header("SelectedFrame")]
    public GameObject selectedFrame;

    [Header("MetaFrameRoot")]
    public GameObject metaFrameRoot;

    [Header("FavouriteIconRoot")]
    public GameObject favouriteIconRoot;

    public CanvasGroup metaGroup;
    public TextMeshProUGUI saleText;

    //owned
    public AccountItemObj accountItemRef;
    public ItemBaseObj itemBaseRef;
    public MetaBaseObj metaBaseObj;
    public MetaObj metaObj;

    public void SetMeta(ForgeController forgeController, MetaObj metaObj)
    {
        // ResetNode stores the controller even when metaObj is null, so an empty cell still points
        // at its forge.
        ResetNode(forgeController);
        if (metaObj == null)
        {
            return;
        }
        this.forgeController = forgeController;
        this.metaObj = metaObj;
        this.accountItemRef = metaObj.accountItemObj;
        this.itemBaseRef = AxieDatabaseHelper.GetItemBaseById(accountItemRef.accountItemItemBaseId);
        // The favourite flag comes from the favourite helper, keyed by the account item id. It
        // drives the favourite icon.
        bool isFavourite = accountItemRef != null && MetaCrystalFavouriteHelper.IsFavourite(accountItemRef.id);

        if (favouriteIconRoot != null)
        {
            favouriteIconRoot.SetActive(isFavourite);
        }
        metaRankBorder.sprite = AxieDatabaseHelper.GetItemRankSprite(itemBaseRef.rank);
        // The image is loaded by the meta base name, while the rank border comes from the item
        // base rank.
        metaImage.sprite = ResourceHelper.LoadMetaSprite(metaObj.metaBaseObj.name);
        metaFrameRoot.SetActive(true);
        metaImage.gameObject.SetActive(true);
        this.type = "Meta";

        // A meta that is not on sale gets full opacity and input. One that is on sale gets the
        // "SALE" label, 0.8 alpha and no raycasts, so clicks cannot reach SelectMeta.
        if (!accountItemRef.IsOnSale())
        {
            if (saleText != null)
            {
                saleText.gameObject.SetActive(false);
            }
            metaGroup.alpha = 1f;
            metaGroup.interactable = true;
            metaGroup.blocksRaycasts = true;
        }
        else
        {
            if (saleText != null)
            {
                saleText.text = "SALE";
                saleText.gameObject.SetActive(true);
            }

            metaGroup.alpha = 0.8f;
            metaGroup.interactable = false;
            metaGroup.blocksRaycasts = false;
        }
    }
    /// <summary>
    /// Craft mode shows only the image. The rank border, frame root, favourite icon and sale label
    /// stay as ResetNode left them. metaObj stays null, so SelectMeta can pass only metaBaseObj.
    /// </summary>
    public void SetCraftMeta(ForgeController forgeController, MetaBaseObj metaBaseObj)
    {
        ResetNode(forgeController);
        if (metaBaseObj == null)
        {
            return;
        }
        this.forgeController = forgeController;
        this.metaBaseObj = metaBaseObj;
        this.metaImage.sprite = ResourceHelper.LoadMetaSprite(metaBaseObj.name);
        if (metaImage != null)
        {
            this.metaImage.gameObject.SetActive(true);
        }
        if (metaGroup != null)
        {
            metaGroup.alpha = 1f;
            metaGroup.interactable = true;
            metaGroup.blocksRaycasts = true;
        }
        this.type = "Craft";
    }
    public void SetEmpty(ForgeController forgeController)
    {
        ResetNode(forgeController);
    }

    /// <summary>
    /// Sets the cell back to a blank, non-interactive state. The sale text is reset to "SALE" but
    /// hidden, so only the on-sale branch of SetMeta shows it.
    /// </summary>
    private void ResetNode(ForgeController forgeController)
    {
        this.forgeController = forgeController;
        this.type = "";

        this.accountItemRef = null;
        this.itemBaseRef = null;
        this.metaBaseObj = null;
        this.metaObj = null;

        if (selectedFrame != null)
        {
            selectedFrame.SetActive(false);
        }
        if (metaRankBorder != null)
        {
            metaRankBorder.sprite = null;
        }
        if (metaImage != null)
        {
            metaImage.sprite = null;
            metaImage.gameObject.SetActive(false);
        }
        if (metaFrameRoot != null)
        {
            metaFrameRoot.SetActive(false);
        }
        if (favouriteIconRoot != null)
        {
            favouriteIconRoot.SetActive(false);
        }

        if (saleText != null)
        {
            saleText.text = "SALE";
            saleText.gameObject.SetActive(false);
        }
        if (metaGroup != null)
        {
            metaGroup.alpha = 1f;
            metaGroup.interactable = false;
            metaGroup.blocksRaycasts = false;
        }
    }

    public void SetSelected(bool selected)
    {
        selectedFrame.SetActive(selected);
    }

    public void SelectMeta()
    {
        MasterAudio.PlaySoundAndForget(AudioName.ButtonClick.ToString());
        if (forgeController != null)
        {
            // The comparison starts from the literal, so a null type matches neither branch and
            // the click does nothing beyond the sound.
            if ("Craft".Equals(type))
            {
                this.forgeController.SelectMeta(metaBaseObj);
                SetSelected(true);
            }
            else if ("Meta".Equals(type))
            {
                this.forgeController.SelectMeta(metaObj);
                SetSelected(true);
            }
        }
    }
}
