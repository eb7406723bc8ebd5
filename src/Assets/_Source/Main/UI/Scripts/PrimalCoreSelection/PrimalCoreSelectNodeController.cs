/*
 * Renders one primal core inside a reused grid cell and forwards its button presses to the owning
 * PrimalCoreSelectController. SetPrimalCore always calls ResetNode first, then fills the rank
 * frame, icon, grade, favourite mark, effect rows, enchant and name when a core is given. A null
 * core leaves the cell blank. The controller sets the state buttons through SetSelected,
 * SetRemove, SetOnSale, SetInUse and SetEquip after binding. SelectPrimalCore and DeselectSlot
 * pass presses back using the stored index.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PrimalCoreSelectNodeController : MonoBehaviour
{
    public Image primalCoreFrameImage;
    public Image primalCoreImage;
    public GameObject selectedFrame;
    public GameObject favouriteIconRoot;
    public TextMeshProUGUI gradeText;
    public List<Image> effectTypeImages;
    public List<TextMeshProUGUI> primalCoreFactorTexts;
    public List<GameObject> primalCoreEffectRoots;
    public TextMeshProUGUI primalCoreNameText;
    public Image enchantTypeImage;
    public TextMeshProUGUI enchantFactorText;
    public GameObject enchantRoot;
    public GameObject onSaleButton;
    public GameObject inUseButton;
    public GameObject equipButton;
    public GameObject removeButton;
    /// <summary>
    /// Index into the controller's primalCoreList, or -1 when the cell was cleared or its position
    /// was out of range.
    /// </summary>
    public int index;
    public bool isSelected;
    public bool isUsed;
    /// <summary>
    /// Null while the cell is empty. The controller's guidance search reads its id to confirm which
    /// core a cell shows.
    /// </summary>
    public PrimalCoreObj primalCoreRef;

    // Internal
    public PrimalCoreSelectController primalCoreSelectController;

    // Functions
    public void SetPrimalCore(PrimalCoreSelectController primalCoreSelectController, PrimalCoreObj primalCore, int primalCoreIndex = 0)
    {
        // Resetting first ensures a recycled cell never keeps the previous core's text, sprites or
        // buttons, even when the new core is null.
        ResetNode(primalCoreSelectController, primalCoreIndex);
        if (primalCore == null)
        {
            return;
        }

        // General setup
        ItemBaseObj itemBase = primalCore.accountItemObj.ItemBase;
        PrimalCoreBaseObj primalCoreBase = primalCore.primalCoreBase;
        List<PrimalEffectBaseObj> primalEffectBases = primalCore.GetPrimalEffectBases();
        int grade = primalCore.grade;

        primalCoreFrameImage.sprite = AxieDatabaseHelper.GetItemRankSprite(itemBase.rank);
        primalCoreImage.sprite = ResourceHelper.LoadPrimalSprite(primalCoreBase.name);
        // A grade of 3 shows "+3". A grade of 0 or below shows "0".
        gradeText.text = grade > 0 ? "+" + grade.ToString() : "0";
        if (favouriteIconRoot != null)
        {
            favouriteIconRoot.SetActive(PrimalCoreFavouriteHelper.IsFavourite(primalCore.accountItemObj.id));
        }

        // Primal effect sets
        for (int i = 0; i < primalCoreEffectRoots.Count; i++)
        {
            primalCoreEffectRoots[i].SetActive(false);
        }

        // The effect images, texts and roots are indexed in parallel, so a core's effect count
        // must not exceed the shortest of these lists. Rows beyond the count stay hidden from the
        // loop above.
        for (int i = 0; i < primalEffectBases.Count; i++)
        {
            PrimalEffectType primalEffectType = primalEffectBases[i].GetEffectType();
            effectTypeImages[i].sprite = ResourceHelper.LoadEffectSprite(primalEffectType.ToString());
            // Each effect type supplies its own format string, which is applied to the factor.
            primalCoreFactorTexts[i].text = string.Format(PrimalCoreDescHelper.GetPrimalEffectFactorFormat(primalEffectType), primalEffectBases[i].factor);
            primalCoreEffectRoots[i].SetActive(true);
        }

        // Primal enchant
        enchantRoot.SetActive(false);
        // The enchant row appears only when an enchant exists with a non-blank id. Otherwise it
        // stays hidden from the line above.
        if (primalCore.primalEnchantBase != null && StringUtil.IsNotBlank(primalCore.primalEnchantBase.id))
        {
            enchantTypeImage.sprite = ResourceHelper.LoadEnchantSprite(primalCore.primalEnchantBase.type.ToString());
            enchantFactorText.text = string.Format("{0}", primalCore.primalEnchantBase.factor);
            enchantRoot.SetActive(true);
        }

        primalCoreNameText.text = primalCoreBase.name;

        // The references are stored only after a successful fill, so primalCoreRef is non-null
        // exactly when the cell shows a core.
        this.primalCoreSelectController = primalCoreSelectController;
        primalCoreRef = primalCore;
        index = primalCoreIndex;
    }

    private void ResetNode(PrimalCoreSelectController primalCoreSelectController, int primalCoreIndex)
    {
        this.primalCoreSelectController = primalCoreSelectController;
        index = primalCoreIndex;
        isSelected = false;
        isUsed = false;
        primalCoreRef = null;

        // The optional fields are null-checked, while the effect lists and the four state buttons
        // are used directly.
        if (selectedFrame != null) selectedFrame.SetActive(false);
        if (favouriteIconRoot != null) favouriteIconRoot.SetActive(false);
        if (gradeText != null) gradeText.text = "";
        if (primalCoreNameText != null) primalCoreNameText.text = "";
        if (primalCoreFrameImage != null) primalCoreFrameImage.sprite = null;
        if (primalCoreImage != null) primalCoreImage.sprite = null;

        for (int i = 0; i < primalCoreEffectRoots.Count; i++)
        {
            primalCoreEffectRoots[i].SetActive(false);
        }

        for (int i = 0; i < primalCoreFactorTexts.Count; i++)
        {
            primalCoreFactorTexts[i].text = "";
        }

        if (enchantRoot != null) enchantRoot.SetActive(false);
        if (enchantFactorText != null) enchantFactorText.text = "";

        // All state buttons are hidden. The controller switches the right ones back on afterwards
        // through ApplySelectionStatus.
        SetRemove(false);
        SetOnSale(false);
        SetInUse(false);
        SetEquip(false);
    }

    public void SetSelected(bool isSelected)
    {
        this.isSelected = isSelected;
        selectedFrame.SetActive(isSelected);
    }

    public void SetRemove(bool isRemovable)
    {
        removeButton.SetActive(isRemovable);
    }

    public void SetOnSale(bool isOnSale)
    {
        onSaleButton.SetActive(isOnSale);
    }

    public void SetInUse(bool isInUse)
    {
        inUseButton.SetActive(isInUse);
    }

    public void SetEquip(bool isEquippable)
    {
        equipButton.SetActive(isEquippable);
    }

    public void SelectPrimalCore()
    {
        // Passes the stored list index, which is -1 for an empty cell. An empty cell's buttons are
        // hidden by ResetNode.
        primalCoreSelectController.SelectPrimalCore(index);
    }

    public void DeselectSlot()
    {
        primalCoreSelectController.DeselectSlot();
    }
}
