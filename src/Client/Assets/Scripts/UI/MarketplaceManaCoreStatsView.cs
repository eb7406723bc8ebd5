/*
 * Fills a fixed list of serialized rows with a mana core's effects for marketplace display. Both
 * public Bind overloads lead into the private Bind. The account-item overload first checks that
 * the item's type is ManaCore and converts it into a ManaCoreObj. The private Bind clears
 * everything, drops null and None effects, sorts by threshold ascending, fills as many rows as
 * exist, and warns when effects outnumber rows. The view is active only when at least one row was
 * filled. Row icons are chosen by effect type first, then by the core's mana color, then by a
 * sprite named after the effect type.
 */
using System;
using System.Collections.Generic;
using AxieMixer.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One display row set in the inspector. Any field may be null, and both BindRow and Clear check
/// each one before use.
/// </summary>
[Serializable]
public class MarketplaceManaCoreStatRowView
{
    public GameObject root;
    public Image effectIcon;
    public TextMeshProUGUI thresholdText;
    public TextMeshProUGUI factorText;
}

public class MarketplaceManaCoreStatsView : MonoBehaviour
{
    [SerializeField]
    public List<MarketplaceManaCoreStatRowView> rows = new List<MarketplaceManaCoreStatRowView>();

    public void Bind(AccountItemObj accountItem)
    {
        // The item's type string must equal the ManaCore enum name with the default case-sensitive
        // comparison. Any other item clears and hides the view.
        if (accountItem == null || accountItem.ItemBase == null || !ItemBaseType.ManaCore.ToString().Equals(accountItem.ItemBase.type))
        {
            Clear();
            return;
        }

        ManaCoreObj manaCore = new ManaCoreObj();
        manaCore.ConvertFromAccountItem(accountItem);
        Bind(manaCore, accountItem.ItemBase.name);
    }

    public void Bind(ManaCoreObj manaCore)
    {
        // The fallback name "Mana Core" is used only in the overflow warning.
        Bind(manaCore, manaCore != null && manaCore.manaCoreBase != null ? manaCore.manaCoreBase.name : "Mana Core");
    }

    private void Bind(ManaCoreObj manaCore, string itemName)
    {
        // Clearing first hides rows left over from an earlier bind. Every early return below
        // leaves the view hidden.
        Clear();

        if (manaCore == null || manaCore.manaCoreBase == null || rows == null)
        {
            return;
        }

        List<ManaCoreEffectBaseObj> visibleEffects = new List<ManaCoreEffectBaseObj>();
        List<ManaCoreEffectBaseObj> sourceEffects = manaCore.GetManaCoreEffectBases();
        if (sourceEffects != null)
        {
            for (int i = 0; i < sourceEffects.Count; i++)
            {
                if (sourceEffects[i] != null && sourceEffects[i].GetEffectType() != ManaCoreEffectType.None)
                {
                    visibleEffects.Add(sourceEffects[i]);
                }
            }
        }

        // Rows are ordered by threshold ascending: thresholds 5, 2, 8 fill rows as 2, 5, 8.
        // List.Sort is not stable, so equal thresholds may come out in either order.
        visibleEffects.Sort(delegate(ManaCoreEffectBaseObj left, ManaCoreEffectBaseObj right)
        {
            return left.threshold.CompareTo(right.threshold);
        });

        // With 5 visible effects and 3 rows, the three lowest thresholds are shown and the warning
        // below is logged.
        int visibleCount = Mathf.Min(visibleEffects.Count, rows.Count);
        for (int i = 0; i < visibleCount; i++)
        {
            BindRow(rows[i], manaCore, visibleEffects[i]);
        }

        if (visibleEffects.Count > rows.Count)
        {
            Debug.LogWarning("Mana Core marketplace stats has " + visibleEffects.Count + " effects but only " + rows.Count + " serialized rows for " + itemName + ".");
        }

        gameObject.SetActive(visibleCount > 0);
    }

    public void Clear()
    {
        // With no row list there is nothing to blank, so only the view is hidden.
        if (rows == null)
        {
            gameObject.SetActive(false);
            return;
        }

        for (int i = 0; i < rows.Count; i++)
        {
            MarketplaceManaCoreStatRowView row = rows[i];
            if (row == null)
            {
                continue;
            }

            if (row.effectIcon != null)
            {
                row.effectIcon.sprite = null;
            }
            if (row.thresholdText != null)
            {
                row.thresholdText.text = "";
            }
            if (row.factorText != null)
            {
                row.factorText.text = "";
            }
            if (row.root != null)
            {
                row.root.SetActive(false);
            }
        }

        gameObject.SetActive(false);
    }

    private static void BindRow(MarketplaceManaCoreStatRowView row, ManaCoreObj manaCore, ManaCoreEffectBaseObj effect)
    {
        if (row == null || effect == null)
        {
            return;
        }

        ManaCoreEffectType effectType = effect.GetEffectType();
        if (row.effectIcon != null)
        {
            row.effectIcon.sprite = LoadEffectIcon(manaCore, effectType);
        }
        if (row.thresholdText != null)
        {
            // A threshold of 0 or less shows an empty label instead of a number.
            row.thresholdText.text = effect.threshold > 0 ? effect.threshold.ToString() : "";
        }
        if (row.factorText != null)
        {
            row.factorText.text = ManaCoreDescHelper.FormatFactor(effect);
        }
        if (row.root != null)
        {
            row.root.SetActive(true);
        }
    }

    private static Sprite LoadEffectIcon(ManaCoreObj manaCore, ManaCoreEffectType effectType)
    {
        // The four Gain effect types map straight to their gem sprite, whatever the core's color.
        if (effectType == ManaCoreEffectType.GainMoon) return ResourceHelper.LoadGemSprite("Moon");
        if (effectType == ManaCoreEffectType.GainStar) return ResourceHelper.LoadGemSprite("Star");
        if (effectType == ManaCoreEffectType.GainSun) return ResourceHelper.LoadGemSprite("Sun");
        if (effectType == ManaCoreEffectType.GainRandom) return ResourceHelper.LoadGemSprite("Rainbow");

        // A null core or base gives an empty color, so the lookup falls through to the effect
        // sprite. Colors match case-insensitively: "sun" gives the Sun gem, and "All", "Prism" or
        // "Rainbow" give the Rainbow gem.
        string manaColor = manaCore != null && manaCore.manaCoreBase != null ? manaCore.manaCoreBase.manaColor : "";
        if (String.Equals(manaColor, "Moon", StringComparison.OrdinalIgnoreCase)) return ResourceHelper.LoadGemSprite("Moon");
        if (String.Equals(manaColor, "Star", StringComparison.OrdinalIgnoreCase)) return ResourceHelper.LoadGemSprite("Star");
        if (String.Equals(manaColor, "Sun", StringComparison.OrdinalIgnoreCase)) return ResourceHelper.LoadGemSprite("Sun");
        if (String.Equals(manaColor, "All", StringComparison.OrdinalIgnoreCase) || String.Equals(manaColor, "Prism", StringComparison.OrdinalIgnoreCase) || String.Equals(manaColor, "Rainbow", StringComparison.OrdinalIgnoreCase)) return ResourceHelper.LoadGemSprite("Rainbow");

        return ResourceHelper.LoadEffectSprite(effectType.ToString());
    }
}
