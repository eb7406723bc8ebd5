/*
 * Drives one slot in a list of primal cores. SetPrimal first clears every visual through
 * ResetNode. For a non-null core it then looks up the item base, rank sprite and image, and shows
 * the favourite icon, grade and tier. A core whose account item is on sale is shown at 0.8 alpha
 * with input switched off. A click goes to SelectPrimal, which hands the stored core to the forge
 * controller and lights this node's selected frame.
 */
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;
using TMPro;

public class PrimalForgeNodeController : MonoBehaviour
{
    public PrimalForgeController forgeController;
    public Image primalRankBorder;
    public Image primalImage;
    public GameObject selectedFrame;
    public GameObject primalFrameRoot;
    public TextMeshProUGUI primalGradeText;
    public TextMeshProUGUI primalTierText;
    public GameObject favouriteIconRoot;
    public CanvasGroup primalGroup;
    public AccountItemObj accountItemRef;
    public ItemBaseObj itemBaseRef;
    public PrimalCoreObj primalCoreRef;


    /// <summary>
    /// Passing null leaves the node in its cleared state: image and frame hidden, texts empty, and
    /// a CanvasGroup that is not interactable and blocks no raycasts. The forge controller is still
    /// stored.
    /// </summary>
    public void SetPrimal(PrimalForgeController forgeController, PrimalCoreObj primalCoreRef)
    {
        ResetNode(forgeController);
        if (primalCoreRef != null)
        {
            this.forgeController = forgeController;
            this.primalCoreRef = primalCoreRef;
            this.accountItemRef = primalCoreRef.accountItemObj;
            this.itemBaseRef = AxieDatabaseHelper.GetItemBaseById(accountItemRef.accountItemItemBaseId);
            if (favouriteIconRoot != null)
            {
                favouriteIconRoot.SetActive(PrimalCoreFavouriteHelper.IsFavourite(accountItemRef.id));
            }

            this.primalRankBorder.sprite = AxieDatabaseHelper.GetItemRankSprite(itemBaseRef.rank);
            this.primalImage.sprite = ResourceHelper.LoadPrimalSprite(itemBaseRef.name);
            if (!accountItemRef.IsOnSale())
            {
                // A grade of 0 or less keeps the grade label empty and hidden from the reset,
                // while grade 3 shows "+3".
                if (primalCoreRef.grade > 0)
                {
                    SetTextActive(this.primalGradeText, "+" + primalCoreRef.grade.ToString());
                }
                string primalTier = primalCoreRef.GetTier();
                // An empty tier string leaves the tier label hidden, as ResetNode left it.
                if (!primalTier.Equals(""))
                {
                    SetTextActive(this.primalTierText, primalTier);
                }

                this.primalFrameRoot.SetActive(true);
                this.primalImage.gameObject.SetActive(true);
                primalGroup.interactable = true;
                primalGroup.blocksRaycasts = true;
                primalGroup.alpha = 1;
            }
            else
            {
                // On-sale items show "ON SALE" where the grade would be, so the grade is not
                // displayed for them.
                SetTextActive(this.primalGradeText, "ON SALE");
                string primalTier = primalCoreRef.GetTier();
                if (!primalTier.Equals(""))
                {
                    SetTextActive(this.primalTierText, primalTier);
                }
                
                this.primalFrameRoot.SetActive(true);
                this.primalImage.gameObject.SetActive(true);
                primalGroup.interactable = false;
                primalGroup.blocksRaycasts = false;
                // The slot is dimmed and takes no clicks or raycasts, so an item on sale cannot be
                // selected from here.
                primalGroup.alpha = 0.8f;
            }
        }
        else
        {
            this.primalCoreRef = null;
        }
    }

    /// <summary>
    /// Most fields are null-checked so a node with unassigned inspector references can still reset.
    /// Alpha goes back to 1 so a node that last showed an on-sale item does not stay dimmed.
    /// </summary>
    private void ResetNode(PrimalForgeController forgeController)
    {
        this.forgeController = forgeController;
        this.accountItemRef = null;
        this.itemBaseRef = null;
        this.primalCoreRef = null;
        if (selectedFrame != null)
        {
            selectedFrame.SetActive(false);
        }
        if (favouriteIconRoot != null)
        {
            favouriteIconRoot.SetActive(false);
        }
        if (this.primalGradeText != null)
        {
            SetTextActive(this.primalGradeText, "");
        }
        if (this.primalTierText != null)
        {
            SetTextActive(this.primalTierText, "");
        }
        if (this.primalFrameRoot != null)
        {
            this.primalFrameRoot.SetActive(false);
        }
        if (this.primalRankBorder != null)
        {
            this.primalRankBorder.sprite = null;
        }
        if (this.primalImage != null)
        {
            this.primalImage.sprite = null;
            this.primalImage.gameObject.SetActive(false);
        }
        if (primalGroup != null)
        {
            primalGroup.interactable = false;
            primalGroup.blocksRaycasts = false;
            primalGroup.alpha = 1;
        }
    }

    /// <summary>
    /// Setting the text and showing or hiding the label happen together. A null or empty value
    /// hides the label's GameObject.
    /// </summary>
    private void SetTextActive(TextMeshProUGUI text, string value)
    {
        if (text == null)
        {
            return;
        }

        text.text = value;
        text.gameObject.SetActive(!string.IsNullOrEmpty(value));
    }

    public void SetSelected(bool selected) {
        this.selectedFrame.SetActive(selected);
    }

    /// <summary>
    /// Only this node's frame is turned on; no other node is cleared here. Without a forge
    /// controller, the click only plays the sound.
    /// </summary>
    public void SelectPrimal()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        if (this.forgeController != null)
        {
            this.forgeController.SelectPrimal(this.primalCoreRef);
            SetSelected(true);
        }
    }

}
