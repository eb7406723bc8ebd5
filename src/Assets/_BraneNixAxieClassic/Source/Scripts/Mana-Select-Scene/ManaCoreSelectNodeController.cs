/*
 * Draws one cell of the mana core selection grid and sends its equip and remove clicks back to
 * ManaCoreSelectController. SetManaCore always clears the node through ResetNode before filling
 * it, so a cell reused for another core, or emptied with a null core, shows nothing left over from
 * its previous core. The controller then sets the frame and button states through the Set methods,
 * and the node keeps the list index it was given so Equip can name the core it shows.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ManaCoreSelectNodeController : MonoBehaviour
{
    public Image frameImage;
    public Image manaCoreImage;
    public TextMeshProUGUI gradeText;
    public TextMeshProUGUI nameText;
    public TextMeshProUGUI colorText;
    public List<Image> effectTypeImages;
    public List<TextMeshProUGUI> effectTexts;
    public List<TextMeshProUGUI> effectThresholdTexts;
    public List<GameObject> effectRoots;
    public GameObject selectedFrame;
    public GameObject onSaleButton;
    public GameObject inUseButton;
    public GameObject equipButton;
    public GameObject removeButton;
    public GameObject favouriteIconRoot;
    public bool showFavouriteIcon = true;
    public int index;
    public bool isSelected;
    public bool isUsed;
    public ManaCoreObj manaCoreRef;
    public ManaCoreSelectController manaCoreSelectController;

    /// <summary>
    /// Fills the node from a core; with a null core or a core without a base the node stays reset,
    /// keeping only the controller and index.
    /// </summary>
    public void SetManaCore(ManaCoreSelectController manaCoreSelectController, ManaCoreObj manaCore, int manaCoreIndex = 0)
    {
        ResetNode(manaCoreSelectController, manaCoreIndex);

        if (manaCore == null || manaCore.manaCoreBase == null)
        {
            return;
        }

        // The frame sprite comes from the rank of the account item's base; if that gives no
        // sprite, the base is looked up by the core's name instead.
        var sessionItem = manaCore.accountItemObj != null ? manaCore.accountItemObj.ItemBase : null;
        var frameSprite = sessionItem != null ? AxieDatabaseHelper.GetItemRankSprite(sessionItem.rank) : null;
        if (frameSprite == null)
        {
            sessionItem = AxieDatabaseHelper.GetItemBaseByName(manaCore.manaCoreBase.name);
            frameSprite = sessionItem != null ? AxieDatabaseHelper.GetItemRankSprite(sessionItem.rank) : null;
        }
        frameImage.sprite = frameSprite;
        manaCoreImage.sprite = ResourceHelper.LoadManaSprite(manaCore.manaCoreBase.name);
        // A positive grade gets a plus sign, e.g. 3 becomes "+3"; zero or lower shows "0".
        gradeText.text = manaCore.grade > 0 ? "+" + manaCore.grade : "0";
        nameText.text = manaCore.manaCoreBase.name;
        if (colorText != null)
        {
            colorText.text = manaCore.manaCoreBase.manaColor;
        }
        SetFavouriteIconActive(manaCore.accountItemObj != null &&
            ManaCoreFavouriteHelper.IsFavourite(manaCore.accountItemObj.id));

        var manaCoreEffectBases = manaCore.GetManaCoreEffectBases();
        // Draws as many effect rows as the shortest of the effect list and the three row lists
        // allows; extra effects are not drawn.
        for (var i = 0; i < manaCoreEffectBases.Count && i < effectRoots.Count && i < effectTypeImages.Count && i < effectTexts.Count; i++)
        {
            var effectType = manaCoreEffectBases[i].GetEffectType();
            effectTypeImages[i].sprite = LoadManaIcon(manaCore.manaCoreBase.manaColor, effectType);
            // Rows with a threshold label show the threshold (blank when 0 or less) beside compact
            // factor text; rows without one show the tier text alone.
            if (effectThresholdTexts != null && i < effectThresholdTexts.Count && effectThresholdTexts[i] != null)
            {
                effectThresholdTexts[i].text = manaCoreEffectBases[i].threshold > 0
                    ? manaCoreEffectBases[i].threshold.ToString()
                    : "";
                effectTexts[i].text = ManaCoreDescHelper.FormatCompactFactor(manaCoreEffectBases[i]);
            }
            else
            {
                effectTexts[i].text = ManaCoreDescHelper.FormatTier(manaCoreEffectBases[i]);
            }
            effectRoots[i].SetActive(true);
        }

        // Controller and index were already set by ResetNode; manaCoreRef is set only here, so it
        // stays null for empty nodes.
        this.manaCoreSelectController = manaCoreSelectController;
        this.manaCoreRef = manaCore;
        this.index = manaCoreIndex;
    }

    /// <summary>
    /// Picks the row icon by mana color, case-insensitively: Moon, Star and Sun have their own gem,
    /// All, Prism and Rainbow share the Rainbow gem, and any other color uses the effect icon named
    /// after the effect type.
    /// </summary>
    private static Sprite LoadManaIcon(string manaColor, ManaCoreEffectType fallbackEffectType)
    {
        if (string.Equals(manaColor, "Moon", System.StringComparison.OrdinalIgnoreCase))
        {
            return ResourceHelper.LoadGemSprite("Moon");
        }

        if (string.Equals(manaColor, "Star", System.StringComparison.OrdinalIgnoreCase))
        {
            return ResourceHelper.LoadGemSprite("Star");
        }

        if (string.Equals(manaColor, "Sun", System.StringComparison.OrdinalIgnoreCase))
        {
            return ResourceHelper.LoadGemSprite("Sun");
        }

        if (string.Equals(manaColor, "All", System.StringComparison.OrdinalIgnoreCase) ||
            string.Equals(manaColor, "Prism", System.StringComparison.OrdinalIgnoreCase) ||
            string.Equals(manaColor, "Rainbow", System.StringComparison.OrdinalIgnoreCase))
        {
            return ResourceHelper.LoadGemSprite("Rainbow");
        }

        return ResourceHelper.LoadEffectSprite(fallbackEffectType.ToString());
    }

    /// <summary>
    /// Shown only when this node allows the icon and the core is a favourite.
    /// </summary>
    private void SetFavouriteIconActive(bool isFavourite)
    {
        if (favouriteIconRoot != null)
        {
            favouriteIconRoot.SetActive(showFavouriteIcon && isFavourite);
        }
    }

    /// <summary>
    /// Clears every label, sprite, effect row and button so a reused cell starts empty; the
    /// selected frame is hidden directly here and isSelected cleared alongside it.
    /// </summary>
    private void ResetNode(ManaCoreSelectController manaCoreSelectController, int manaCoreIndex)
    {
        this.manaCoreSelectController = manaCoreSelectController;
        this.index = manaCoreIndex;
        this.isSelected = false;
        this.isUsed = false;
        this.manaCoreRef = null;

        if (selectedFrame != null)
        {
            selectedFrame.SetActive(false);
        }

        if (gradeText != null)
        {
            gradeText.text = "";
        }

        if (nameText != null)
        {
            nameText.text = "";
        }

        if (colorText != null)
        {
            colorText.text = "";
        }

        if (frameImage != null)
        {
            frameImage.sprite = null;
        }

        if (manaCoreImage != null)
        {
            manaCoreImage.sprite = null;
        }

        if (favouriteIconRoot != null)
        {
            favouriteIconRoot.SetActive(false);
        }

        for (var i = 0; i < effectRoots.Count; i++)
        {
            effectRoots[i].SetActive(false);
        }

        for (var i = 0; i < effectTexts.Count; i++)
        {
            effectTexts[i].text = "";
        }

        if (effectThresholdTexts != null)
        {
            for (var i = 0; i < effectThresholdTexts.Count; i++)
            {
                if (effectThresholdTexts[i] != null)
                {
                    effectThresholdTexts[i].text = "";
                }
            }
        }

        SetRemove(false);
        SetOnSale(false);
        SetInUse(false);
        SetEquip(false);
    }

    /// <summary>
    /// SetSelected and SetInUse also record their state in isSelected and isUsed; the other setters
    /// only toggle their objects.
    /// </summary>
    public void SetSelected(bool isSelected)
    {
        this.isSelected = isSelected;
        if (selectedFrame != null)
            selectedFrame.SetActive(isSelected);
    }

    public void SetRemove(bool isRemovable)
    {
        if (removeButton != null)
            removeButton.SetActive(isRemovable);
    }

    public void SetOnSale(bool isOnSale)
    {
        if (onSaleButton != null)
            onSaleButton.SetActive(isOnSale);
    }

    public void SetInUse(bool isInUse)
    {
        isUsed = isInUse;
        if (inUseButton != null)
            inUseButton.SetActive(isInUse);
    }

    public void SetEquip(bool isEquippable)
    {
        if (equipButton != null)
            equipButton.SetActive(isEquippable);
    }

    /// <summary>
    /// Button handler; passes the stored manaCoreList index, which is -1 for an empty node and is
    /// then ignored by SelectManaCore.
    /// </summary>
    public void Equip()
    {
        if (manaCoreSelectController != null)
            manaCoreSelectController.SelectManaCore(index);
    }

    /// <summary>
    /// Button handler; clears whichever slot the controller is editing, not a slot tied to this
    /// node's core.
    /// </summary>
    public void Remove()
    {
        if (manaCoreSelectController != null)
            manaCoreSelectController.DeselectSlot();
    }
}
