/*
 * Drives one card in a meta selection list. SetMeta first clears every field through ResetNode,
 * then fills the name, rank, sprites, favourite flag and the trait and special rows from a
 * MetaObj. Rows are matched to traits by position, and each value line comes from formatting a
 * description template with the trait's factor and its base's min and max. The stored controller
 * and index let the SelectMeta and DeselectSlot handlers route clicks back. Selection and the four
 * bottom buttons are toggled separately through the Set methods.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MetaSelectNodeController : MonoBehaviour
{
    [Header("Info")]
    public Image frameImage;
    public Image metaImage;
    public Image affinityImage;
    public GameObject favouriteIconRoot;

    [Header("Frame Sprite")]
    public Sprite selectedFrameSprite;
    public Sprite normalFrameSprite;

    [Header("Rank Text")]
    public TextMeshProUGUI rankText;

    [Header("Name Text")]
    public TextMeshProUGUI nameText;

    [Header("Trait")]
    public List<GameObject> traitRoots;
    public List<TextMeshProUGUI> traitTypeTexts;
    public List<TextMeshProUGUI> traitValueTexts;

    [Header("Special Trait")]
    public List<GameObject> specialRoots;
    public List<TextMeshProUGUI> specialTypeTexts;
    public List<TextMeshProUGUI> specialValueTexts;

    [Header("Bottom")]
    public GameObject onSaleButton;
    public GameObject inUseButton;
    public GameObject equipButton;
    public GameObject removeButton;

    /// <summary>
    /// Position given to SetMeta (default 0), and sent back to the controller by SelectMeta.
    /// </summary>
    public int index;
    public bool isSelected;
    public bool isUsed;

    public Meta metaRef;

    public MetaSelectController metaSelectController;

    public void SetMeta(MetaSelectController metaSelectController, MetaObj meta, int metaIndex = 0)
    {
        // The reset runs before the null check, so a null meta leaves a blank node. Its frame and
        // image are hidden, but it is still wired to the controller and index.
        ResetNode(metaSelectController, metaIndex);
        if (meta == null)
        {
            return;
        }

        ItemBaseObj metaItem = meta.accountItemObj?.ItemBase;
        MetaBaseObj metaBase = meta.metaBaseObj;
        // When there is no account item, the node is never shown as favourite, since the favourite
        // lookup is keyed by the account item's id.
        bool isFavourite = meta.accountItemObj != null && MetaCrystalFavouriteHelper.IsFavourite(meta.accountItemObj.id);

        // With no item base, the name, rank and meta sprite stay blank from the reset. The
        // affinity sprite still loads from metaBase, which must not be null.
        if (metaItem != null)
        {
            nameText.text = metaItem.name;
            rankText.text = AxieDatabaseHelper.GetItemRankName(metaItem.rank);
            metaImage.sprite = ResourceHelper.LoadMetaSprite(metaItem.name);
        }
        affinityImage.sprite = ResourceHelper.LoadGemSprite(metaBase.affinity);
        if (favouriteIconRoot != null)
        {
            favouriteIconRoot.SetActive(isFavourite);
        }

        if (meta.traits != null && meta.traits.Count > 0)
        {
            for (int traitIndex = 0; traitIndex < meta.traits.Count; traitIndex++)
            {
                MetaTraitObj metaTrait = meta.traits[traitIndex];
                MetaTraitType traitType = metaTrait.GetMetaTraitType();
                MetaTraitBaseObj metaTraitBase = metaBase.FindMetaTraitBase(traitType);

                traitTypeTexts[traitIndex].text = MetaDescHelper.GetMetaTraitName(traitType);
                // The template's placeholders {0}, {1} and {2} receive factor, minFactor and
                // maxFactor in that order. FindMetaTraitBase must return a base for every trait
                // type the meta carries, because its fields are read directly.
                traitValueTexts[traitIndex].text = String.Format(MetaDescHelper.GetMetaTraitDesc(traitType), metaTrait.factor, metaTraitBase.minFactor, metaTraitBase.maxFactor);
                traitRoots[traitIndex].SetActive(true);
            }
        }

        if (meta.specials != null && meta.specials.Count > 0)
        {
            for (int specialIndex = 0; specialIndex < meta.specials.Count; specialIndex++)
            {
                MetaTraitObj metaTrait = meta.specials[specialIndex];
                MetaTraitType traitType = metaTrait.GetMetaTraitType();
                MetaTraitBaseObj metaTraitBase = metaBase.FindMetaTraitBase(traitType);

                specialTypeTexts[specialIndex].text = MetaDescHelper.GetMetaTraitName(traitType);
                specialValueTexts[specialIndex].text = String.Format(MetaDescHelper.GetMetaTraitDesc(traitType), metaTrait.factor, metaTraitBase.minFactor, metaTraitBase.maxFactor);
                specialRoots[specialIndex].SetActive(true);
            }
        }

        // The frame and meta image become visible only here, after data is filled, because
        // ResetNode hides them.
        frameImage.gameObject.SetActive(true);
        metaImage.gameObject.SetActive(true);
        this.metaSelectController = metaSelectController;
        index = metaIndex;
    }

    private void ResetNode(MetaSelectController metaSelectController, int metaIndex)
    {
        this.metaSelectController = metaSelectController;
        index = metaIndex;
        isSelected = false;
        isUsed = false;

        // Single images and texts are null-checked. The row lists and the four bottom buttons are
        // used directly, so they must be assigned.
        if (frameImage != null)
        {
            frameImage.sprite = normalFrameSprite;
            frameImage.gameObject.SetActive(false);
        }
        if (metaImage != null)
        {
            metaImage.sprite = null;
            metaImage.gameObject.SetActive(false);
        }
        if (affinityImage != null)
        {
            affinityImage.sprite = null;
        }
        if (favouriteIconRoot != null)
        {
            favouriteIconRoot.SetActive(false);
        }
        if (nameText != null)
        {
            nameText.text = "";
        }
        if (rankText != null)
        {
            rankText.text = "";
        }

        for (int traitIndex = 0; traitIndex < traitRoots.Count; traitIndex++)
        {
            traitRoots[traitIndex].SetActive(false);
        }
        for (int typeTextIndex = 0; typeTextIndex < traitTypeTexts.Count; typeTextIndex++)
        {
            traitTypeTexts[typeTextIndex].text = "";
        }
        for (int valueTextIndex = 0; valueTextIndex < traitValueTexts.Count; valueTextIndex++)
        {
            traitValueTexts[valueTextIndex].text = "";
        }

        for (int specialIndex = 0; specialIndex < specialRoots.Count; specialIndex++)
        {
            specialRoots[specialIndex].SetActive(false);
        }
        for (int typeTextIndex = 0; typeTextIndex < specialTypeTexts.Count; typeTextIndex++)
        {
            specialTypeTexts[typeTextIndex].text = "";
        }
        for (int valueTextIndex = 0; valueTextIndex < specialValueTexts.Count; valueTextIndex++)
        {
            specialValueTexts[valueTextIndex].text = "";
        }

        // All bottom buttons start hidden, and the caller shows the relevant ones after SetMeta.
        SetRemove(false);
        SetOnSale(false);
        SetInUse(false);
        SetEquip(false);
    }

    /// <summary>
    /// Only the frame sprite changes, not its visibility. Selecting a node left empty by a null
    /// meta swaps the sprite on a hidden frame.
    /// </summary>
    public void SetSelected(Boolean isSelected)
    {
        this.isSelected = isSelected;
        if (isSelected)
        {
            this.frameImage.sprite = this.selectedFrameSprite;
        }
        else
        {
            this.frameImage.sprite = this.normalFrameSprite;
        }
    }

    public void SetRemove(Boolean isRemovable)
    {
        this.removeButton.SetActive(isRemovable);
    }

    public void SetOnSale(Boolean isOnSale)
    {
        this.onSaleButton.SetActive(isOnSale);
    }

    public void SetInUse(Boolean isInUse)
    {
        this.inUseButton.SetActive(isInUse);
    }

    public void SetEquip(Boolean isEquippable)
    {
        this.equipButton.SetActive(isEquippable);
    }

    /// <summary>
    /// Relies on the controller stored by SetMeta, so SetMeta must have run first.
    /// </summary>
    public void SelectMeta()
    {
        this.metaSelectController.SelectMeta(this.index);
    }

    public void DeselectSlot()
    {
        this.metaSelectController.DeselectSlot();
    }
}
