/*
 * Shows one team slot on the edit-team screen, either an empty panel or a card for the chosen axie
 * with its primal core, enchant and mana core effects. SetSelection fills the card, sets selected,
 * then replays any stored primal or mana core. SetPrimalCore and SetManaCore always store their
 * core but draw effect rows only while selected, so a core assigned before the axie still appears
 * once SetSelection runs. RemoveSelection hides the card but keeps axieRef and both core
 * references. The button handlers forward to editTeamController only while a selection exists.
 */
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static DarkTonic.MasterAudio.MasterAudio;

public class AxieSelectedController : MonoBehaviour
{
    public EditTeamController editTeamController;

    public GameObject axieEmptyPanel;
    public GameObject axieRootPanel;
    public GameObject removeButton;

    public Image axieImage;
    public AxieMixerController axieMixer;
    public Image axieClassImage;
    public Image axieCardBaseImage;
    public TextMeshProUGUI axieName;
    public TextMeshProUGUI axieLevel;
    public TextMeshProUGUI axieSpiritGrade;

    public List<Image> primalEffectImages;
    public List<TextMeshProUGUI> primalCoreFactorTexts;
    public List<GameObject> primalCoreEffectRoots;
    public Image primalCoreImage;
    public GameObject primalCoreImageRoot;
    public List<Image> manaCoreEffectImages;
    public List<TextMeshProUGUI> manaCoreFactorTexts;
    public List<GameObject> manaCoreEffectRoots;
    public Image manaCoreImage;
    public GameObject manaCoreImageRoot;
    public Image enchantTypeImage;
    public TextMeshProUGUI enchantFactorText;
    public GameObject enchantRoot;

    /// <summary>
    /// Gates drawing of core effects and the three button handlers; set by SetSelection, cleared by
    /// RemoveSelection.
    /// </summary>
    public bool selected;
    public Axie axieRef;
    public AxieState axieStateRef;
    public PrimalCoreObj primalCoreRef;
    public ManaCoreObj manaCoreRef;
    public MetaObj metaRef;
    public int axieIndex;
    public int slotIndex;

    public Axie GetAxie()
    {
        return axieRef;
    }

    public AxieState GetAxieState()
    {
        return axieStateRef;
    }

    /// <summary>
    /// Only resets the visuals and the flag; axieRef, primalCoreRef and manaCoreRef are kept, so a
    /// later SetSelection redraws the same cores.
    /// </summary>
    public void RemoveSelection()
    {
        selected = false;
        axieEmptyPanel.SetActive(true);
        axieRootPanel.SetActive(false);
        removeButton.SetActive(false);
        enchantRoot.SetActive(false);
        for (int i = 0; i < primalCoreEffectRoots.Count; i++)
        {
            primalCoreEffectRoots[i].SetActive(false);
        }

        HideManaCoreEffects();
    }

    /// <summary>
    /// Every reference is null-checked here, so the method can run on a slot with no mana core UI
    /// wired in the Inspector.
    /// </summary>
    private void HideManaCoreEffects()
    {
        if (manaCoreEffectRoots != null)
        {
            for (int i = 0; i < manaCoreEffectRoots.Count; i++)
            {
                if (manaCoreEffectRoots[i] != null)
                {
                    manaCoreEffectRoots[i].SetActive(false);
                }
            }
        }

        if (manaCoreImageRoot != null)
        {
            manaCoreImageRoot.SetActive(false);
        }
    }

    public void SetPrimalCore(PrimalCoreObj primalCore)
    {
        primalCoreRef = primalCore;
        // Rows are cleared first so a core with fewer effects than the last one leaves no stale
        // rows.
        for (int i = 0; i < primalCoreEffectRoots.Count; i++)
        {
            primalCoreEffectRoots[i].SetActive(false);
        }

        if (selected)
        {
            if (primalCore != null)
            {
                List<PrimalEffectBaseObj> effectBases = primalCore.GetPrimalEffectBases();
                // No bounds check against the three UI lists, so a core with more effects than
                // primalEffectImages, primalCoreFactorTexts or primalCoreEffectRoots has entries
                // throws.
                for (int i = 0; i < effectBases.Count; i++)
                {
                    PrimalEffectType primalEffect = effectBases[i].GetEffectType();
                    primalEffectImages[i].sprite = ResourceHelper.LoadEffectSprite(primalEffect.ToString());
                    // The factor is formatted with the effect's own pattern from
                    // PrimalCoreDescHelper rather than a fixed one.
                    primalCoreFactorTexts[i].text = string.Format(PrimalCoreDescHelper.GetPrimalEffectFactorFormat(primalEffect), effectBases[i].factor);
                    primalCoreEffectRoots[i].SetActive(true);
                }

                // Hidden before the check so a core without an enchant does not keep the previous
                // core's enchant visible.
                enchantRoot.SetActive(false);
                if (primalCore.primalEnchantBase != null && primalCore.primalEnchantBase.id.IsNotBlank())
                {
                    enchantTypeImage.sprite = ResourceHelper.LoadEnchantSprite(primalCore.primalEnchantBase.type.ToString());
                    enchantFactorText.text = string.Format("{0}", primalCore.primalEnchantBase.factor);
                    enchantRoot.SetActive(true);
                }
            }
            else
            {
                // With a selected axie but no core, one fallback row shows the Damage effect;
                // "{0:0%}" turns 0.3 into "30%".
                PrimalEffectType primalEffect = PrimalEffectType.Damage;
                primalEffectImages[0].sprite = ResourceHelper.LoadEffectSprite(primalEffect.ToString());
                primalCoreFactorTexts[0].text = string.Format("{0:0%}", 0.3f);
                primalCoreEffectRoots[0].SetActive(true);
            }
        }
    }

    public void SetMeta(MetaObj metaObj)
    {
        metaRef = metaObj;
    }

    public void SetManaCore(ManaCoreObj manaCore)
    {
        manaCoreRef = manaCore;
        // Cleared even when not selected, so a slot without a selection never shows mana effects.
        HideManaCoreEffects();

        if (!selected || manaCore == null)
        {
            return;
        }

        List<ManaCoreEffectBaseObj> effectBases = manaCore.GetManaCoreEffectBases();
        if (manaCoreEffectRoots != null && manaCoreEffectImages != null && manaCoreFactorTexts != null)
        {
            // Bounded by the smallest of the four counts, so effects beyond the available UI rows
            // are dropped instead of throwing.
            for (int i = 0; i < effectBases.Count && i < manaCoreEffectRoots.Count && i < manaCoreEffectImages.Count && i < manaCoreFactorTexts.Count; i++)
            {
                ManaCoreEffectType manaEffect = effectBases[i].GetEffectType();
                manaCoreEffectImages[i].sprite = ResourceHelper.LoadEffectSprite(manaEffect.ToString());
                manaCoreFactorTexts[i].text = ManaCoreDescHelper.FormatTier(effectBases[i]);
                manaCoreEffectRoots[i].SetActive(true);
            }
        }

        if (manaCoreImage != null && manaCoreImageRoot != null && manaCore.manaCoreBase != null)
        {
            // Passes null to LoadItemSprite when the core has no account item.
            manaCoreImage.sprite = ResourceHelper.LoadItemSprite(manaCore.accountItemObj != null ? manaCore.accountItemObj.ItemBase : null);
            manaCoreImageRoot.SetActive(true);
        }
    }

    /// <summary>
    /// axieStateRef must already be assigned, because its axie field is written before anything
    /// else.
    /// </summary>
    public void SetSelection(Axie axie, int axieIndex)
    {
        axieStateRef.axie = axie;
        axieRef = axie;
        this.axieIndex = axieIndex;

        selected = true;

        axieEmptyPanel.SetActive(false);
        axieImage.sprite = axieRef.imageSprite;
        axieMixer.axie = axie;
        axieMixer.InitiateMix();

        axieName.text = axieRef.name;
        axieLevel.text = axieRef.level.ToString();
        axieSpiritGrade.text = axieRef.spiritGrade.ToString();

        axieClassImage.sprite = axieRef.axieBase.classSprite;
        axieCardBaseImage.color = axieRef.axieBase.baseColor;

        axieRootPanel.SetActive(true);

        removeButton.SetActive(true);

        // Cores are reapplied only when their base has an id, which lets cores set while the slot
        // was empty show up now that selected is true.
        if (primalCoreRef != null && primalCoreRef.primalCoreBase != null && primalCoreRef.primalCoreBase.id != "")
        {
            SetPrimalCore(primalCoreRef);
        }

        if (manaCoreRef != null && manaCoreRef.manaCoreBase != null && manaCoreRef.manaCoreBase.id != "")
        {
            SetManaCore(manaCoreRef);
        }
    }

    /// <summary>
    /// Re-reads the image, name, level, class sprite and base color from the current axieRef;
    /// spirit grade, mixer and cores are left as they are.
    /// </summary>
    public void RefreshAxie()
    {
        if (selected && axieRef != null)
        {
            axieImage.sprite = axieRef.imageSprite;
            axieName.text = axieRef.name;
            axieLevel.text = axieRef.level.ToString();
            axieClassImage.sprite = axieRef.axieBase.classSprite;
            axieCardBaseImage.color = axieRef.axieBase.baseColor;
        }
    }

    /// <summary>
    /// Returns null unless the card is selected and its root panel is active in the hierarchy.
    /// </summary>
    public RectTransform GetGuidanceEquipmentTarget()
    {
        if (!selected || axieRootPanel == null || !axieRootPanel.activeInHierarchy)
        {
            return null;
        }

        Button viewEquipmentButton = FindButtonWithPersistentMethod("ViewEquipment");
        if (viewEquipmentButton != null)
        {
            return viewEquipmentButton.GetComponent<RectTransform>();
        }

        return null;
    }

    /// <summary>
    /// Searches every child Button, inactive ones included, and checks only persistent
    /// (Inspector-assigned) onClick listeners; listeners added at runtime are not seen.
    /// </summary>
    private Button FindButtonWithPersistentMethod(string methodName)
    {
        Button[] buttons = GetComponentsInChildren<Button>(true);
        Button firstButton = null;
        for (int i = 0; i < buttons.Length; i++)
        {
            Button button = buttons[i];
            if (button == null || button.onClick == null)
            {
                continue;
            }

            int persistentCount = button.onClick.GetPersistentEventCount();
            for (int j = 0; j < persistentCount; j++)
            {
                if (!string.Equals(button.onClick.GetPersistentMethodName(j), methodName))
                {
                    continue;
                }

                // A button whose listener targets this controller wins right away.
                if (button.onClick.GetPersistentTarget(j) == this)
                {
                    return button;
                }

                // Otherwise the first match in search order is kept as a fallback, even though it
                // calls the method on another object.
                if (firstButton == null)
                {
                    firstButton = button;
                }
            }
        }

        return firstButton;
    }

    /// <summary>
    /// The click sound plays even when the slot is empty; the removal itself needs a selection.
    /// </summary>
    public void RemoveSelectedAxie()
    {
        PlaySoundAndForget("ButtonClick");
        if (selected)
        {
            editTeamController.RemoveAxie(axieRef, true);
        }
    }

    public void ViewDetail()
    {
        PlaySoundAndForget("ButtonClick");
        if (selected)
        {
            editTeamController.OpenAxieDetailSelected(axieStateRef);
        }
    }

    public void ViewEquipment()
    {
        PlaySoundAndForget("ButtonClick");
        if (selected)
        {
            editTeamController.OpenAxieEquipment(axieStateRef);
        }
    }
}
