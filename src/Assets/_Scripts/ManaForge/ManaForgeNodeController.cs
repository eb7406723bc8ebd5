/*
 * Shows one mana core as a UI node. SetManaCore first clears every visual through ResetNode, then
 * stores the controller, core and index. It fills the frame, icon, favourite marker and texts only
 * when the core, its account item and its base data are all present. Select plays a click sound
 * and hands the stored core back to the controller.
 */
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ManaForgeNodeController : MonoBehaviour
{
    public Image frameImage;
    public Image manaCoreImage;

    public TextMeshProUGUI nameText;
    public TextMeshProUGUI gradeText;
    public TextMeshProUGUI colorText;

    public GameObject selectedFrame;
    public GameObject favouriteIconRoot;

    public int index;
    public ManaCoreObj manaCoreRef;
    public ManaForgeController manaForgeController;

    public void SetManaCore(ManaForgeController manaForgeController, ManaCoreObj manaCore, int index)
    {
        // Clearing before the null check stops a reused node from keeping the previous core's
        // sprites or texts when it is given an empty or incomplete slot.
        ResetNode(manaForgeController, index);

        this.manaForgeController = manaForgeController;
        manaCoreRef = manaCore;
        this.index = index;

        if (manaCore == null || manaCore.accountItemObj == null || manaCore.manaCoreBase == null)
        {
            return;
        }
        var itemBase = manaCore.accountItemObj.ItemBase;

        if (frameImage != null)
        {
            frameImage.sprite = AxieDatabaseHelper.GetItemRankSprite(itemBase.rank);
            frameImage.gameObject.SetActive(true);
        }

        if (manaCoreImage != null)
        {
            manaCoreImage.sprite = ResourceHelper.LoadItemSprite(itemBase);
            manaCoreImage.gameObject.SetActive(true);
        }

        if (favouriteIconRoot != null) favouriteIconRoot.SetActive(ManaCoreFavouriteHelper.IsFavourite(manaCore.accountItemObj.id));

        // The name is set to an empty string, so nameText always ends up hidden.
        SetTextActive(nameText, "");
        // A grade of 3 shows "+3". A grade of 0 or below gives an empty string, which hides the
        // text.
        SetTextActive(gradeText, manaCore.grade > 0 ? "+" + manaCore.grade : "");
        SetTextActive(colorText, manaCore.GetTier());
    }

    void ResetNode(ManaForgeController manaForgeController, int index)
    {
        this.manaForgeController = manaForgeController;
        manaCoreRef = null;
        this.index = index;

        SetSelected(false);

        if (frameImage != null)
        {
            frameImage.sprite = null;
            frameImage.gameObject.SetActive(false);
        }

        if (manaCoreImage != null)
        {
            manaCoreImage.sprite = null;
            manaCoreImage.gameObject.SetActive(false);
        }

        if (favouriteIconRoot != null) favouriteIconRoot.SetActive(false);

        SetTextActive(nameText, "");
        SetTextActive(gradeText, "");
        SetTextActive(colorText, "");
    }

    void SetTextActive(TextMeshProUGUI text, string value)
    {
        if (text == null) return;
        text.text = value;
        // Hides the text object whenever the value is null or empty, so blank fields take no
        // space.
        text.gameObject.SetActive(!string.IsNullOrEmpty(value));
    }

    public void SetSelected(bool selected)
    {
        if (selectedFrame != null)
        {
            selectedFrame.SetActive(selected);
        }
    }

    public void Select()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        if (manaForgeController != null)
        {
            // manaCoreRef is null when the node was set with no core, and that null is passed on
            // as is.
            manaForgeController.SelectManaCore(manaCoreRef);
        }
    }
}
