/*
 * Switches an Axie details panel between a parts-and-skills mode and an equipment mode, and in
 * equipment mode inspects one of three equipped items: primal core, mana core or meta crystal.
 * Bind stores the three items, fills the slot selectors, prepares the serialized detail cards and
 * refreshes every visual. SetMode and SelectEquipment change the two runtime fields and re-run the
 * matching refresh methods. RefreshInspector always clears first. It then shows the selected
 * serialized detail card when all four card references are assigned, and otherwise fills the
 * built-in header, badges, effect rows and helper text. The three stored items are shared state
 * read by every refresh path.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Almost every use of the scene references is null-checked, so an unassigned reference is skipped
/// rather than throwing.
/// </summary>
public class AxieDetailsEquipmentView : MonoBehaviour
{
	[Header("Top-level mode")]
	public GameObject partsAndSkillsSelectedRoot;
	public GameObject equipmentSelectedRoot;
	/// <summary>
	/// Every root in this array is toggled together, always in the opposite state to equipmentRoot.
	/// </summary>
	public GameObject[] partsAndSkillsRoots;
	public GameObject equipmentRoot;

	[Header("Equipment selectors")]
	public AxieDetailsEquipmentSlotView primalSlot;
	public AxieDetailsEquipmentSlotView manaCoreSlot;
	public AxieDetailsEquipmentSlotView metaCrystalSlot;

	[Header("Inspector")]
	public Image itemIcon;
	public TextMeshProUGUI itemNameText;
	public GameObject emptyInspectorRoot;
	public TextMeshProUGUI emptyInspectorText;
	/// <summary>
	/// badgeRoots and badgeTexts are paired by index, and the inspectors write badges 0 to 3. An
	/// index past the end of either array is ignored.
	/// </summary>
	public GameObject[] badgeRoots;
	public TextMeshProUGUI[] badgeTexts;
	/// <summary>
	/// The length of this array is the number of effect rows the built-in inspector can show; extra
	/// effects are counted in the helper text.
	/// </summary>
	public AxieDetailsEquipmentEffectRowView[] effectRows;
	public TextMeshProUGUI helperText;

	[Header("Serialized detail cards")]
	public GameObject detailCardsRoot;
	public PrimalCoreSelectNodeController primalDetailNode;
	public ManaCoreSelectNodeController manaCoreDetailNode;
	public MetaSelectNodeController metaCrystalDetailNode;

	[Header("Runtime")]
	[SerializeField] AxieDetailsContentMode contentMode = AxieDetailsContentMode.PartsAndSkills;
	/// <summary>
	/// The serialized default is ManaCore, but ResetForOpen and entering equipment mode both set it
	/// to Primal.
	/// </summary>
	[SerializeField] AxieDetailsEquipmentKind selectedKind = AxieDetailsEquipmentKind.ManaCore;

	/// <summary>
	/// These items may be null; every refresh path checks them and their base objects before
	/// reading them.
	/// </summary>
	PrimalCoreObj primalCore;
	ManaCoreObj manaCore;
	MetaObj metaCrystal;

	/// <summary>
	/// Is 0 when no rows are assigned, so the row loops do nothing and the helper text counts every
	/// effect as "more".
	/// </summary>
	int EffectRowCapacity => effectRows?.Length ?? 0;

	/// <summary>
	/// The inspector is not refreshed here because parts mode hides it; it is refreshed on the next
	/// switch to equipment mode.
	/// </summary>
	public void ResetForOpen()
	{
		contentMode = AxieDetailsContentMode.PartsAndSkills;
		selectedKind = AxieDetailsEquipmentKind.Primal;
		RefreshModeVisuals();
		RefreshSelectorVisuals();
	}

	public void Bind(PrimalCoreObj primal, ManaCoreObj mana, MetaObj meta)
	{
		primalCore = primal;
		manaCore = mana;
		metaCrystal = meta;

		// Each slot gets a null sprite when its item or the object its sprite is loaded from is
		// missing. The mana slot checks accountItemObj here, while the mana inspector checks
		// manaCoreBase.
		BindSlot(
			primalSlot,
			"PRIMAL",
			primalCore != null && primalCore.primalCoreBase != null
				? ResourceHelper.LoadPrimalSprite(primalCore.primalCoreBase.name)
				: null
		);
		BindSlot(
			metaCrystalSlot,
			"META",
			metaCrystal != null && metaCrystal.metaBaseObj != null
				? ResourceHelper.LoadMetaSprite(metaCrystal.metaBaseObj.name)
				: null
		);
		BindSlot(
			manaCoreSlot,
			"MANA",
			manaCore != null && manaCore.accountItemObj != null
				? ResourceHelper.LoadItemSprite(manaCore.accountItemObj.ItemBase)
				: null
		);

		// Cards are bound before the refreshes so that RefreshInspector can show them straight
		// away.
		BindSerializedDetailCards();
		RefreshModeVisuals();
		RefreshSelectorVisuals();
		RefreshInspector();
	}

	/// <summary>
	/// Only 1 selects equipment; any other value, such as 0 or 5, selects parts and skills.
	/// Entering equipment always reselects Primal.
	/// </summary>
	public void SetMode(int mode)
	{
		contentMode = mode == 1 ? AxieDetailsContentMode.Equipment : AxieDetailsContentMode.PartsAndSkills;
		if (contentMode == AxieDetailsContentMode.Equipment)
		{
			selectedKind = AxieDetailsEquipmentKind.Primal;
		}
		RefreshModeVisuals();
		RefreshSelectorVisuals();
		if (contentMode == AxieDetailsContentMode.Equipment)
		{
			RefreshInspector();
		}
	}

	/// <summary>
	/// 0 maps to Primal and 2 to MetaCrystal; every other value, such as 1, -1 or 7, falls through
	/// to ManaCore.
	/// </summary>
	public void SelectEquipment(int kind)
	{
		selectedKind = kind == 2
			? AxieDetailsEquipmentKind.MetaCrystal
			: kind == 0
				? AxieDetailsEquipmentKind.Primal
				: AxieDetailsEquipmentKind.ManaCore;
		RefreshSelectorVisuals();
		RefreshInspector();
	}

	void RefreshModeVisuals()
	{
		bool equipment = contentMode == AxieDetailsContentMode.Equipment;
		SetActive(partsAndSkillsSelectedRoot, !equipment);
		SetActive(equipmentSelectedRoot, equipment);

		if (partsAndSkillsRoots != null)
		{
			for (int i = 0; i < partsAndSkillsRoots.Length; i++)
			{
				SetActive(partsAndSkillsRoots[i], !equipment);
			}
		}

		SetActive(equipmentRoot, equipment);
	}

	void RefreshSelectorVisuals()
	{
		SetSelected(primalSlot, selectedKind == AxieDetailsEquipmentKind.Primal);
		SetSelected(manaCoreSlot, selectedKind == AxieDetailsEquipmentKind.ManaCore);
		SetSelected(metaCrystalSlot, selectedKind == AxieDetailsEquipmentKind.MetaCrystal);
	}

	void RefreshInspector()
	{
		// Clearing first stops leftovers from the previous kind. For example, a meta crystal fills
		// badge 3, and an unenchanted primal core selected next would otherwise keep showing it.
		ClearInspector();

		if (HasSerializedDetailCards())
		{
			RefreshSerializedDetailCard();
			return;
		}

		switch (selectedKind)
		{
			case AxieDetailsEquipmentKind.Primal:
				BindPrimalInspector();
				break;
			case AxieDetailsEquipmentKind.MetaCrystal:
				BindMetaInspector();
				break;
			default:
				BindManaInspector();
				break;
		}
	}

	void BindPrimalInspector()
	{
		if (primalCore == null || primalCore.primalCoreBase == null)
		{
			ShowEmpty("No Primal Core equipped");
			return;
		}

		SetInspectorHeader(
			ResourceHelper.LoadPrimalSprite(primalCore.primalCoreBase.name),
			StripTier(primalCore.primalCoreBase.name)
		);
		SetBadge(0, "PRIMAL CORE");
		// A negative grade is clamped, so -1 shows "+0".
		SetBadge(1, "+" + Mathf.Max(0, primalCore.grade));

		// Null effects are dropped before counting. The first remaining effect's description also
		// becomes badge 2.
		var effects = primalCore.GetPrimalEffectBases().Where(effect => effect != null).ToList();
		if (effects.Count > 0)
		{
			SetBadge(2, PrimalCoreDescHelper.GetPrimalCoreDesc(effects[0].GetEffectType()));
		}
		if (primalCore.primalEnchantBase != null && StringUtil.IsNotBlank(primalCore.primalEnchantBase.id))
		{
			SetBadge(3, "ENCHANTED");
		}

		// Five effects with three rows fill rows 0 to 2, and the helper then reads "+2 more
		// effects in full details".
		for (int i = 0; i < effects.Count && i < EffectRowCapacity; i++)
		{
			PrimalEffectType type = effects[i].GetEffectType();
			SetEffectRow(
				i,
				PrimalCoreDescHelper.GetPrimalCoreDesc(type),
				string.Format(PrimalCoreDescHelper.GetPrimalEffectFactorFormat(type), effects[i].factor)
			);
		}

		SetHelper(effects.Count > EffectRowCapacity
			? "+" + (effects.Count - EffectRowCapacity) + " more effects in full details"
			: "Primal effects apply while equipped");
	}

	void BindManaInspector()
	{
		if (manaCore == null || manaCore.manaCoreBase == null)
		{
			ShowEmpty("No Mana Rune equipped");
			return;
		}

		// Sorting by ascending threshold lists the tiers from low to high, and badge 3 shows the
		// effect type of the lowest-threshold tier.
		List<ManaCoreEffectBaseObj> effects = manaCore.GetManaCoreEffectBases()
			.Where(effect => effect != null)
			.OrderBy(effect => effect.threshold)
			.ToList();

		SetInspectorHeader(
			ResourceHelper.LoadItemSprite(manaCore.accountItemObj != null ? manaCore.accountItemObj.ItemBase : null),
			StripTier(manaCore.manaCoreBase.name)
		);
		SetBadge(0, "MANA RUNE");
		// A non-blank tier string is preferred; otherwise the grade is shown in Roman numerals, or
		// "-" when it is not positive.
		SetBadge(1, SafeTier(manaCore.GetTier(), manaCore.grade));
		SetBadge(2, StringUtil.IsNotBlank(manaCore.manaCoreBase.manaColor)
			? manaCore.manaCoreBase.manaColor.ToUpperInvariant()
			: "ALL MANA");
		if (effects.Count > 0)
		{
			SetBadge(3, effects[0].GetEffectType().ToString().ToUpperInvariant());
		}

		for (int i = 0; i < effects.Count && i < EffectRowCapacity; i++)
		{
			SetEffectRow(i, ManaCoreDescHelper.FormatThreshold(effects[i]), ManaCoreDescHelper.FormatFactor(effects[i]));
		}

		// The leading newline puts the overflow note on its own line beneath the two fixed helper
		// lines.
		string more = effects.Count > EffectRowCapacity
			? "\n+" + (effects.Count - EffectRowCapacity) + " more tiers in full details"
			: string.Empty;
		SetHelper("Highest reached tier applies in battle\nBattle charge resets each battle" + more);
	}

	void BindMetaInspector()
	{
		if (metaCrystal == null || metaCrystal.metaBaseObj == null)
		{
			ShowEmpty("No Meta Crystal equipped");
			return;
		}

		SetInspectorHeader(
			ResourceHelper.LoadMetaSprite(metaCrystal.metaBaseObj.name),
			StripTier(metaCrystal.metaBaseObj.name)
		);
		SetBadge(0, "META CRYSTAL");
		SetBadge(1, ToRoman(metaCrystal.metaBaseObj.grade));
		SetBadge(2, StringUtil.IsNotBlank(metaCrystal.metaBaseObj.affinity)
			? metaCrystal.metaBaseObj.affinity.ToUpperInvariant()
			: "TRAITS");

		// Traits come before specials, with nulls dropped. Two traits and one special give "3
		// EFFECTS", and the rows list the two traits first.
		List<MetaTraitObj> traits = new List<MetaTraitObj>();
		if (metaCrystal.traits != null)
		{
			traits.AddRange(metaCrystal.traits.Where(trait => trait != null));
		}
		if (metaCrystal.specials != null)
		{
			traits.AddRange(metaCrystal.specials.Where(trait => trait != null));
		}

		if (traits.Count > 0)
		{
			SetBadge(3, traits.Count + (traits.Count == 1 ? " EFFECT" : " EFFECTS"));
		}

		for (int i = 0; i < traits.Count && i < EffectRowCapacity; i++)
		{
			MetaTraitType type = traits[i].GetMetaTraitType();
			SetEffectRow(i, MetaDescHelper.GetMetaTraitName(type), FormatMetaFactor(traits[i].factor));
		}

		SetHelper(traits.Count > EffectRowCapacity
			? "+" + (traits.Count - EffectRowCapacity) + " more effects in full details"
			: "Meta traits apply while equipped");
	}

	/// <summary>
	/// Hides the card path and the built-in inspector together, so each refresh starts from a blank
	/// panel whichever path it then takes.
	/// </summary>
	void ClearInspector()
	{
		SetActive(detailCardsRoot, false);
		if (primalDetailNode != null)
		{
			primalDetailNode.gameObject.SetActive(false);
		}
		if (manaCoreDetailNode != null)
		{
			manaCoreDetailNode.gameObject.SetActive(false);
		}
		if (metaCrystalDetailNode != null)
		{
			metaCrystalDetailNode.gameObject.SetActive(false);
		}

		if (itemIcon != null)
		{
			itemIcon.sprite = null;
			itemIcon.gameObject.SetActive(false);
		}
		if (itemNameText != null)
		{
			itemNameText.text = string.Empty;
		}
		SetActive(emptyInspectorRoot, false);

		if (badgeRoots != null)
		{
			for (int i = 0; i < badgeRoots.Length; i++)
			{
				SetActive(badgeRoots[i], false);
			}
		}

		if (effectRows != null)
		{
			for (int i = 0; i < effectRows.Length; i++)
			{
				if (effectRows[i] != null)
				{
					SetActive(effectRows[i].root, false);
				}
			}
		}

		if (helperText != null)
		{
			helperText.text = string.Empty;
		}
	}

	/// <summary>
	/// All four references must be set. If any is missing, the whole card path gives way to the
	/// built-in inspector.
	/// </summary>
	bool HasSerializedDetailCards()
	{
		return detailCardsRoot != null
			&& primalDetailNode != null
			&& manaCoreDetailNode != null
			&& metaCrystalDetailNode != null;
	}

	void BindSerializedDetailCards()
	{
		if (!HasSerializedDetailCards())
		{
			return;
		}

		// The cards receive the stored items even when they are null; visibility is decided later
		// by RefreshSerializedDetailCard.
		primalDetailNode.SetPrimalCore(null, primalCore);
		manaCoreDetailNode.SetManaCore(null, manaCore);
		metaCrystalDetailNode.SetMeta(null, metaCrystal);
		RestoreManaDetailGrade();

		// Disables every Button under each card, including inactive ones, so the cards only
		// display data.
		SetReadOnly(primalDetailNode.gameObject);
		SetReadOnly(manaCoreDetailNode.gameObject);
		SetReadOnly(metaCrystalDetailNode.gameObject);
	}

	/// <summary>
	/// The grade text and its parent are shown only when the mana core has both an account item and
	/// a base. The parent's z is reset to 0 and it is moved last among its siblings. The favourite
	/// icon is moved last after that, within its own parent.
	/// </summary>
	void RestoreManaDetailGrade()
	{
		if (manaCoreDetailNode == null
			|| manaCoreDetailNode.gradeText == null)
		{
			return;
		}

		bool equippedManaCore = manaCore != null
			&& manaCore.accountItemObj != null
			&& manaCore.manaCoreBase != null;
		RectTransform gradeRoot = manaCoreDetailNode.gradeText.transform.parent as RectTransform;
		if (gradeRoot != null)
		{
			Vector3 gradePosition = gradeRoot.anchoredPosition3D;
			gradePosition.z = 0f;
			gradeRoot.anchoredPosition3D = gradePosition;
			gradeRoot.gameObject.SetActive(equippedManaCore);
			gradeRoot.SetAsLastSibling();
		}
		manaCoreDetailNode.gradeText.gameObject.SetActive(equippedManaCore);
		if (manaCoreDetailNode.favouriteIconRoot != null)
		{
			manaCoreDetailNode.favouriteIconRoot.transform.SetAsLastSibling();
		}
	}

	void RefreshSerializedDetailCard()
	{
		// At most one of these flags can be true, because only one kind is selected at a time.
		bool showPrimal = selectedKind == AxieDetailsEquipmentKind.Primal && primalCore != null && primalCore.primalCoreBase != null;
		bool showMana = selectedKind == AxieDetailsEquipmentKind.ManaCore && manaCore != null && manaCore.manaCoreBase != null;
		bool showMeta = selectedKind == AxieDetailsEquipmentKind.MetaCrystal && metaCrystal != null && metaCrystal.metaBaseObj != null;

		primalDetailNode.gameObject.SetActive(showPrimal);
		manaCoreDetailNode.gameObject.SetActive(showMana);
		metaCrystalDetailNode.gameObject.SetActive(showMeta);

		bool any = showPrimal || showMana || showMeta;
		detailCardsRoot.SetActive(any);
		if (any)
		{
			// Since only one flag is set, the final mana branch is reached only when showMana is
			// true.
			RectTransform activeCard = showPrimal
				? primalDetailNode.GetComponent<RectTransform>()
				: showMeta
					? metaCrystalDetailNode.GetComponent<RectTransform>()
					: manaCoreDetailNode.GetComponent<RectTransform>();
			FitDetailCard(activeCard);
			return;
		}

		// Reached when the selected item or its base is missing; the messages match the built-in
		// inspector's.
		switch (selectedKind)
		{
			case AxieDetailsEquipmentKind.Primal:
				ShowEmpty("No Primal Core equipped");
				break;
			case AxieDetailsEquipmentKind.MetaCrystal:
				ShowEmpty("No Meta Crystal equipped");
				break;
			default:
				ShowEmpty("No Mana Rune equipped");
				break;
		}
	}

	void FitDetailCard(RectTransform card)
	{
		RectTransform viewport = detailCardsRoot != null ? detailCardsRoot.transform as RectTransform : null;
		if (viewport == null || card == null)
		{
			return;
		}

		// Forces the layout to update so that rect.size reflects the freshly bound content. A card
		// with zero size is left unscaled.
		Canvas.ForceUpdateCanvases();
		LayoutRebuilder.ForceRebuildLayoutImmediate(card);
		Vector2 cardSize = card.rect.size;
		if (cardSize.x <= 0f || cardSize.y <= 0f)
		{
			return;
		}

		// Keeps a 16-unit horizontal and 12-unit vertical margin, floored at 1. For a 316x212
		// viewport and a 200x400 card: available 300x200, scale min(1.5, 0.5) = 0.5, which falls
		// within the 0.1 to 1.5 clamp.
		float availableWidth = Mathf.Max(1f, viewport.rect.width - 16f);
		float availableHeight = Mathf.Max(1f, viewport.rect.height - 12f);
		float scale = Mathf.Min(availableWidth / cardSize.x, availableHeight / cardSize.y);
		scale = Mathf.Clamp(scale, 0.10f, 1.50f);

		// Centres the card in the viewport so that scaling about its pivot keeps it centred.
		card.anchorMin = new Vector2(0.5f, 0.5f);
		card.anchorMax = new Vector2(0.5f, 0.5f);
		card.pivot = new Vector2(0.5f, 0.5f);
		card.anchoredPosition = Vector2.zero;
		card.localScale = Vector3.one * scale;
	}

	static void SetReadOnly(GameObject root)
	{
		if (root == null)
		{
			return;
		}

		var buttons = root.GetComponentsInChildren<Button>(true);
		for (int i = 0; i < buttons.Length; i++)
		{
			buttons[i].interactable = false;
		}
	}

	void SetInspectorHeader(Sprite sprite, string itemName)
	{
		if (itemIcon != null)
		{
			itemIcon.sprite = sprite;
			itemIcon.gameObject.SetActive(sprite != null);
		}
		if (itemNameText != null)
		{
			itemNameText.text = itemName;
		}
	}

	/// <summary>
	/// The message goes into both the empty text and the name text; ClearInspector has already
	/// hidden the icon.
	/// </summary>
	void ShowEmpty(string message)
	{
		SetActive(emptyInspectorRoot, true);
		if (emptyInspectorText != null)
		{
			emptyInspectorText.text = message;
		}
		if (itemNameText != null)
		{
			itemNameText.text = message;
		}
		SetHelper("Equip one from Axie Equipment to view its effects");
	}

	/// <summary>
	/// A blank value leaves the badge hidden. For example, a blank primal description leaves badge
	/// 2 off.
	/// </summary>
	void SetBadge(int index, string value)
	{
		if (!StringUtil.IsNotBlank(value)
			|| badgeRoots == null
			|| badgeTexts == null
			|| index < 0
			|| index >= badgeRoots.Length
			|| index >= badgeTexts.Length)
		{
			return;
		}

		SetActive(badgeRoots[index], true);
		if (badgeTexts[index] != null)
		{
			badgeTexts[index].text = value;
		}
	}

	void SetEffectRow(int index, string requirement, string effect)
	{
		if (effectRows == null || index < 0 || index >= effectRows.Length || effectRows[index] == null)
		{
			return;
		}

		AxieDetailsEquipmentEffectRowView row = effectRows[index];
		SetActive(row.root, true);
		if (row.requirementText != null)
		{
			row.requirementText.text = requirement;
		}
		if (row.effectText != null)
		{
			row.effectText.text = effect;
		}
	}

	void SetHelper(string value)
	{
		if (helperText != null)
		{
			helperText.text = value;
		}
	}

	/// <summary>
	/// The grade text is always blanked and hidden here, and the empty root is shown exactly when
	/// there is no sprite.
	/// </summary>
	static void BindSlot(AxieDetailsEquipmentSlotView slot, string slotName, Sprite sprite)
	{
		if (slot == null)
		{
			return;
		}

		if (slot.slotNameText != null)
		{
			slot.slotNameText.text = slotName;
		}
		if (slot.gradeText != null)
		{
			slot.gradeText.text = string.Empty;
			slot.gradeText.gameObject.SetActive(false);
		}
		if (slot.icon != null)
		{
			slot.icon.sprite = sprite;
			slot.icon.gameObject.SetActive(sprite != null);
		}
		SetActive(slot.emptyRoot, sprite == null);
	}

	static void SetSelected(AxieDetailsEquipmentSlotView slot, bool selected)
	{
		if (slot != null)
		{
			SetActive(slot.selectedRoot, selected);
		}
	}

	static void SetActive(GameObject root, bool active)
	{
		if (root != null)
		{
			root.SetActive(active);
		}
	}

	static string StripTier(string value)
	{
		return StringUtil.IsNotBlank(value)
			? Regex.Replace(value, @"\s+(I|II|III|IV|V|VI|VII|VIII|IX|X|XI|XII|XIII|XIV|XV)$", string.Empty, RegexOptions.IgnoreCase)
			: string.Empty;
	}

	static string SafeTier(string tier, int grade)
	{
		if (StringUtil.IsNotBlank(tier))
		{
			return tier;
		}
		return grade > 0 ? ToRoman(grade) : "-";
	}

	/// <summary>
	/// A magnitude of 1 or less is treated as a fraction and shown as a percentage: 0.25 gives
	/// "+25%", -0.1 gives "-10%" and 1 gives "+100%". Larger values show up to two decimals: 3.5
	/// gives "+3.5". Formatting follows the current culture.
	/// </summary>
	static string FormatMetaFactor(float factor)
	{
		return Mathf.Abs(factor) <= 1f
			? string.Format("{0:+0%;-0%;0%}", factor)
			: string.Format("{0:+0.##;-0.##;0}", factor);
	}

	/// <summary>
	/// Values of 0 or less give "-", 1 to 15 give numerals (index 0 is never reached), and 16 or
	/// more fall back to digits, so 16 gives "16".
	/// </summary>
	static string ToRoman(int value)
	{
		if (value <= 0)
		{
			return "-";
		}

		string[] roman = { "", "I", "II", "III", "IV", "V", "VI", "VII", "VIII", "IX", "X", "XI", "XII", "XIII", "XIV", "XV" };
		return value < roman.Length ? roman[value] : value.ToString();
	}
}
