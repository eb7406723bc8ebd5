/*
 * Runs a lobby forge panel for mana cores. It reads the account's cores from session state,
 * filters them by effect, color and grade, and lists them in a virtualized grid padded with empty
 * cells. One selected core gets a detail area, tier effect rows and upgrade, reset, salvage,
 * unequip and favourite actions. BindRuntimeControls runs once to find scene objects by name and
 * wire their buttons. RefreshManaList rebuilds the list and reselects the core by item id, and
 * SelectManaCore and RefreshButton keep the details, upgrade quantity and button states in step.
 * Mutations go through an inline request under one shared key, then the account items are reloaded
 * and lobby scopes refreshed.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DarkTonic.MasterAudio;

public class ManaForgeController : MonoBehaviour
{
	/// <summary>
	/// Upgrade, reset and salvage all pass this same key to TryBeginInlineRequest, and both
	/// response handlers pass it to EndInlineRequest, so the three mutations share one in-flight
	/// slot.
	/// </summary>
	private const string ManaForgeMutationRequestKey = "mana-forge.mutation";
	private const string DestructiveConfirmationMessage = "Are you sure? It cannot be undone.";
	/// <summary>
	/// Count of null placeholders appended after the filtered cores. The grid always has at least
	/// this many cells, even when no core passes the filters, and each placeholder is bound as an
	/// empty node.
	/// </summary>
	private const int EXTRA_QUANTITY = 40;
	public GameObject forgePanel;
	public AxieLobbyController lobbyController;
	public ObtainedController obtainedController;
	public ConfirmationController confirmationController;
	public InfoPanelController infoPanelController;
	public GameObject manaCoreContentRoot;
	public ScrollRect scrollRect;
	public GameObject manaCoreNodePrefab;
	public GameObject manaCoreDetailsRoot;
	public GameObject manaTierPanelRoot;
	public Image rankBorderImage;
	public Image manaCoreImage;
	public TextMeshProUGUI manaCoreNameText;
	public GameObject manaCoreGradeRoot;
	public TextMeshProUGUI manaCoreGradeText;
	public TextMeshProUGUI manaChargeTierBadgeText;
	public TextMeshProUGUI manaActiveTierBadgeText;
	public TextMeshProUGUI manaColorBadgeText;
	public Image manaColorIconImage;
	public List<GameObject> manaColorIconRoots;
	public List<GameObject> effectRoots;
	public List<Image> effectTypeImages;
	public List<TextMeshProUGUI> effectChargeTexts;
	public List<TextMeshProUGUI> effectThresholdTexts;
	public List<TextMeshProUGUI> effectTexts;
	public TextMeshProUGUI effectFilterText;
	public TextMeshProUGUI colorFilterText;
	public TextMeshProUGUI gradeFilterText;
	public GameObject manageButtonRoot;
	public GameObject upgradeButtonRoot;
	public GameObject resetButtons;
	public GameObject salvageButtons;
	public GameObject unequipButton;
	public TextMeshProUGUI upgradeCostText;
	public TextMeshProUGUI resetReturnText;
	public TextMeshProUGUI salvageReturnText;
	public GameObject quantityCountRoot;
	public TextMeshProUGUI upgradeQuantityText;
	public CanvasGroup addQuantityButtonGroup;
	public CanvasGroup minusQuantityButtonGroup;
	public CanvasGroup upgradeButtonGroup;
	public CanvasGroup resetButtonGroup;
	public CanvasGroup salvageButtonGroup;
	public GameObject favouriteButtonRoot;
	public GameObject starOnRoot;
	public GameObject starOffRoot;
	/// <summary>
	/// The three filter indices point into the option arrays from AxieDatabaseHelper.
	/// NormalizeFilterIndex wraps them into range before use.
	/// </summary>
	public int filterEffectIndex;
	public int filterColorIndex;
	public int filterGradeIndex;
	/// <summary>
	/// Number of grades to add on top of the selected core's current grade. SelectManaCore sets it
	/// back to 0, and RefreshButton clamps it to between 0 and maxGrade minus the current grade.
	/// </summary>
	public int upgradeQuantity;
	/// <summary>
	/// Recomputed by RefreshButton. UpgradeItem compares the owned dust against this value after
	/// refreshing it.
	/// </summary>
	public int totalManaDustRequired;
	public int resetManaDustReturn;
	public int salvageManaDustReturn;
	/// <summary>
	/// Holds the session's cores in the order from ManaCoreFavouriteHelper.SortForUi, before
	/// filtering.
	/// </summary>
	public List<ManaCoreObj> manaCoreList;
	public ManaCoreObj selectedManaCoreRef;

	/// <summary>
	/// Filtered cores followed by EXTRA_QUANTITY nulls. A grid cell index is an index into this
	/// list.
	/// </summary>
	private readonly List<ManaCoreObj> displayedManaCoreList = new List<ManaCoreObj>();
	private VirtualizedGridView manaGridView;
	private GameObject manaGroupRightRoot;
	/// <summary>
	/// Captured when the unequip confirmation opens, so RemoveEquip and its response handler act on
	/// that item even if the selection changes while the dialog is up.
	/// </summary>
	private AccountItemObj pendingUnequipItemRef;
	/// <summary>
	/// Holds "upgrade", "reset" or "salvage" and picks which APIHelper response
	/// CheckMutationResponseAndRefresh reads. It is set back to null when the inline request ends.
	/// </summary>
	private string pendingMutationType;
	private bool runtimeControlsBound;
	/// <summary>
	/// A value of -1 means the scene font size has not been captured yet.
	/// CapTextAutoSizeAtSceneSize fills it on first use, and ResetRightPanelReferences sets it back
	/// to -1.
	/// </summary>
	private float manaCoreNameAutoSizeMax = -1f;
	private float manaCoreGradeAutoSizeMax = -1f;
	/// <summary>
	/// The icon's sprite, size and scale as found in the scene, taken by
	/// CaptureManaColorIconSceneVisual. The layout is put back after each sprite swap.
	/// </summary>
	private Sprite manaColorIconSceneSprite;
	private bool hasManaColorIconSceneLayout;
	private Vector2 manaColorIconSceneSizeDelta;
	private Vector3 manaColorIconSceneLocalScale;
	/// <summary>
	/// Default text colors per tier row, index-aligned with the matching text lists.
	/// ResetManaEffectRowStyle restores rows from them.
	/// </summary>
	private List<Color> effectChargeDefaultColors = new List<Color>();
	private List<Color> effectThresholdDefaultColors = new List<Color>();
	private List<Color> effectDefaultColors = new List<Color>();
	private Button upgradeActionButton;
	private Button resetActionButton;
	private Button salvageActionButton;
	private Button unequipActionButton;
	private Button addQuantityButton;
	private Button minusQuantityButton;
	private TextMeshProUGUI upgradeActionText;

	/// <summary>
	/// Controls are bound before the filters are reset so the filter text fields already exist when
	/// RefreshFilterText writes to them. Every open starts with all filters at index 0 and no
	/// pending upgrade quantity, and the list is built before the panel is shown.
	/// </summary>
	public void DisplayForgePanel()
	{
		MasterAudio.PlaySoundAndForget("ButtonClick");
		BindRuntimeControls();
		filterEffectIndex = 0;
		filterColorIndex = 0;
		filterGradeIndex = 0;
		upgradeQuantity = 0;
		RefreshFilterText();
		RefreshManaList();
		LobbyUiTransitionUtility.Show(forgePanel);
	}

	public void HideForgePanel()
	{
		LobbyUiTransitionUtility.Hide(forgePanel);
	}

	/// <summary>
	/// The selected id is read before the list is replaced, because the session returns fresh
	/// objects and the old reference would not match by identity. After filtering, the core with
	/// the same id is reselected, or else entry 0. When no core passes the filters, entry 0 is a
	/// padding null, so SelectManaCore(null) hides the details. For example, a color filter
	/// matching nothing gives 40 nulls, and the detail panel is cleared.
	/// </summary>
	public void RefreshManaList()
	{
		NormalizeFilterIndices();
		string selectedManaCoreId = GetSelectedManaCoreId();
		manaCoreList = ManaCoreFavouriteHelper.SortForUi(AxieSessionHelper.GetManaCoreList());
		displayedManaCoreList.Clear();
		// A ManaCoreEffectType.None effect, an empty color or a negative grade each mean that
		// filter accepts every core (see ShouldShowManaCore).
		ManaCoreEffectType filteredEffectType = AxieDatabaseHelper.GetManaEffectFilterValue(filterEffectIndex);
		string filteredManaColor = AxieDatabaseHelper.GetManaColorFilterValue(filterColorIndex);
		int filteredManaGrade = AxieDatabaseHelper.GetManaGradeFilterValue(filterGradeIndex);
		foreach (ManaCoreObj manaCore in manaCoreList)
		{
			if (ShouldShowManaCore(manaCore, filteredEffectType, filteredManaColor, filteredManaGrade))
			{
				displayedManaCoreList.Add(manaCore);
			}
		}
		for (int i = 0; i < EXTRA_QUANTITY; i++)
		{
			displayedManaCoreList.Add(null);
		}
		// The grid is resized to the filtered count plus padding before a cell is selected.
		// SelectManaCore then refreshes the visible cells to move the highlight.
		GetManaGridView().SetItemCount(displayedManaCoreList.Count, true);
		ManaCoreObj selectedManaCore = FindDisplayedManaCore(selectedManaCoreId);
		if (selectedManaCore == null && displayedManaCoreList.Count > 0)
		{
			selectedManaCore = displayedManaCoreList[0];
		}
		SelectManaCore(selectedManaCore);
	}

	/// <summary>
	/// Gets the VirtualizedGridView already on the content root, or adds one the first time.
	/// Initialize is called on every access with the bind and clear callbacks, before the caller
	/// sets the item count.
	/// </summary>
	private VirtualizedGridView GetManaGridView()
	{
		if (manaGridView == null)
		{
			manaGridView = manaCoreContentRoot.GetComponent<VirtualizedGridView>();
			if (manaGridView == null)
			{
				manaGridView = manaCoreContentRoot.AddComponent<VirtualizedGridView>();
			}
		}
		manaGridView.Initialize(scrollRect, manaCoreContentRoot, manaCoreNodePrefab, BindManaCell, null, ClearManaCell);
		return manaGridView;
	}

	/// <summary>
	/// An index outside the displayed list binds as an empty cell. Selection is compared by account
	/// item id rather than by reference, because RefreshManaList replaces the core objects on each
	/// rebuild.
	/// </summary>
	private void BindManaCell(GameObject cell, int index)
	{
		ManaForgeNodeController controller = cell.GetComponent<ManaForgeNodeController>();
		ManaCoreObj manaCore = index >= 0 && index < displayedManaCoreList.Count ? displayedManaCoreList[index] : null;
		controller.SetManaCore(this, manaCore, index);
		controller.SetSelected(selectedManaCoreRef != null && manaCore != null && selectedManaCoreRef.accountItemObj.id.Equals(manaCore.accountItemObj.id));
	}

	/// <summary>
	/// Unbinds a recycled cell by giving it no core and index -1.
	/// </summary>
	private void ClearManaCell(GameObject cell)
	{
		cell.GetComponent<ManaForgeNodeController>().SetManaCore(this, null, -1);
	}

	/// <summary>
	/// The quantity is set to 0 so the upgrade preview starts at the new core's current grade.
	/// Visible cells are refreshed only once the grid exists, so the highlight follows the new
	/// selection.
	/// </summary>
	public void SelectManaCore(ManaCoreObj manaCore)
	{
		upgradeQuantity = 0;
		selectedManaCoreRef = manaCore;
		RefreshSelectedManaCore();
		if (manaGridView != null)
		{
			manaGridView.RefreshVisibleCells();
		}
	}

	/// <summary>
	/// All tier rows are hidden and their texts cleared first. A core counts as present only when
	/// the core, its account item and its base data are all set; otherwise the details are cleared
	/// and the buttons disabled. RefreshButton at the end shows the tier rows again through
	/// RefreshUpgradeEffectPreview.
	/// </summary>
	private void RefreshSelectedManaCore()
	{
		BindRuntimeControls();

		if (effectRoots != null)
		{
			for (int i = 0; i < effectRoots.Count; i++)
			{
				if (effectRoots[i] != null)
				{
					effectRoots[i].SetActive(false);
				}
			}
		}

		ClearManaEffectRowTexts();
		bool hasManaCore = selectedManaCoreRef != null && selectedManaCoreRef.accountItemObj != null && selectedManaCoreRef.manaCoreBase != null;
		if (manageButtonRoot != null)
		{
			manageButtonRoot.SetActive(hasManaCore);
		}
		SetSelectedManaCoreVisualsActive(hasManaCore);
		if (!hasManaCore)
		{
			ClearSelectedManaCoreVisuals();
			RefreshFavouriteButton();
			RefreshButton();
			return;
		}

		ItemBaseObj itemBase = selectedManaCoreRef.accountItemObj.ItemBase;
		if (rankBorderImage != null && itemBase != null)
		{
			rankBorderImage.sprite = AxieDatabaseHelper.GetItemRankSprite(itemBase.rank);
		}
		if (manaCoreImage != null)
		{
			manaCoreImage.sprite = ResourceHelper.LoadItemSprite(itemBase);
		}
		if (manaCoreNameText != null)
		{
			CapTextAutoSizeAtSceneSize(manaCoreNameText, ref manaCoreNameAutoSizeMax);
			manaCoreNameText.text = selectedManaCoreRef.manaCoreBase.name;
		}
		if (manaCoreGradeText != null)
		{
			CapTextAutoSizeAtSceneSize(manaCoreGradeText, ref manaCoreGradeAutoSizeMax);
			// Grade 3 shows as "+3". Grade 0 leaves the text empty, and the next line hides the
			// grade element.
			manaCoreGradeText.text = selectedManaCoreRef.grade > 0 ? "+" + selectedManaCoreRef.grade : "";
		}
		SetManaCoreGradeRootActive(selectedManaCoreRef.grade > 0);
		RefreshManaTypeIcons();
		RefreshFavouriteButton();
		RefreshButton();
	}

	/// <summary>
	/// On first use, stores the text's scene font size (or fontSizeMax when fontSize is 0) in the
	/// ref field. It then clamps fontSizeMax and fontSize to that value, so auto sizing can shrink
	/// the text but never grow it past its scene size. For example, fontSize 36 and fontSizeMax 72
	/// give a stored 36 and fontSizeMax 36. Nothing happens when auto sizing is off or no positive
	/// size can be found.
	/// </summary>
	private void CapTextAutoSizeAtSceneSize(TextMeshProUGUI text, ref float sceneMaxFontSize)
	{
		if (text == null || !text.enableAutoSizing)
		{
			return;
		}

		if (sceneMaxFontSize <= 0f)
		{
			sceneMaxFontSize = text.fontSize > 0f ? text.fontSize : text.fontSizeMax;
		}

		if (sceneMaxFontSize <= 0f)
		{
			return;
		}

		text.fontSizeMax = Mathf.Min(text.fontSizeMax, sceneMaxFontSize);
		if (text.fontSize > sceneMaxFontSize)
		{
			text.fontSize = sceneMaxFontSize;
		}
	}

	private void ClearManaEffectRowTexts()
	{
		ClearTextList(effectChargeTexts);
		ClearTextList(effectThresholdTexts);
		ClearTextList(effectTexts);
	}

	private void ClearTextList(List<TextMeshProUGUI> textList)
	{
		if (textList == null)
		{
			return;
		}
		for (int i = 0; i < textList.Count; i++)
		{
			if (textList[i] != null)
			{
				textList[i].text = "";
			}
		}
	}

	/// <summary>
	/// The caller bounds index by the effectRoots count. A row with its own threshold text is a
	/// split row: the effect text shows only the factor, and the threshold sits in its own field.
	/// Otherwise the effect text holds the whole tier row with a 1-based tier number. Threshold 0
	/// marks the starting row, with "Start", no threshold and no icon. Threshold 5 gives "Charge"
	/// and "5", and the icon shows when a sprite was found.
	/// </summary>
	private void RefreshManaEffectRow(int index, ManaCoreEffectBaseObj effectBase)
	{
		if (effectBase == null)
		{
			return;
		}
		ResetManaEffectRowStyle(index);
		bool hasSplitTierRow = HasTextAt(effectThresholdTexts, index);
		if (HasImageAt(effectTypeImages, index))
		{
			ManaCoreEffectType effectType = effectBase.GetEffectType();
			Sprite effectTypeSprite = GetManaEffectIconSprite(effectType, hasSplitTierRow);
			if (effectTypeSprite != null)
			{
				effectTypeImages[index].sprite = effectTypeSprite;
			}
			effectTypeImages[index].gameObject.SetActive(effectBase.threshold != 0 && effectTypeSprite != null);
		}
		if (HasTextAt(effectChargeTexts, index))
		{
			effectChargeTexts[index].text = effectBase.threshold == 0 ? "Start" : "Charge";
		}
		if (HasTextAt(effectThresholdTexts, index))
		{
			effectThresholdTexts[index].text = effectBase.threshold == 0 ? "" : effectBase.threshold.ToString();
		}
		if (HasTextAt(effectTexts, index))
		{
			effectTexts[index].text = hasSplitTierRow ? ManaCoreDescHelper.FormatFactor(effectBase) : ManaCoreDescHelper.FormatTierRow(index + 1, effectBase);
		}
		if (effectRoots[index] != null)
		{
			effectRoots[index].SetActive(true);
		}
	}

	/// <summary>
	/// The four gain effects map to gem sprites. Any other effect uses a sprite loaded by the enum
	/// name in a combined row, and the selected core's mana type icon in a split row.
	/// </summary>
	private Sprite GetManaEffectIconSprite(ManaCoreEffectType effectType, bool hasSplitTierRow)
	{
		if (effectType.Equals(ManaCoreEffectType.GainMoon))
		{
			return ResourceHelper.LoadGemSprite("Moon");
		}
		if (effectType.Equals(ManaCoreEffectType.GainStar))
		{
			return ResourceHelper.LoadGemSprite("Star");
		}
		if (effectType.Equals(ManaCoreEffectType.GainSun))
		{
			return ResourceHelper.LoadGemSprite("Sun");
		}
		if (effectType.Equals(ManaCoreEffectType.GainRandom))
		{
			return ResourceHelper.LoadGemSprite("Rainbow");
		}
		if (!hasSplitTierRow)
		{
			return ResourceHelper.LoadEffectSprite(effectType.ToString());
		}
		return GetSelectedManaTypeIconSprite();
	}

	/// <summary>
	/// While an upgrade quantity is pending, the rows show the effects at the target grade instead
	/// of the current one. For example, grade 2 with quantity 3 previews grade 5. Effects beyond
	/// the number of rows are not shown, and rows beyond the effect count stay hidden.
	/// </summary>
	private void RefreshUpgradeEffectPreview(int currentGrade, int targetGrade, bool hasUpgradeTarget)
	{
		PrepareManaEffectRows();
		int previewGrade = hasUpgradeTarget ? targetGrade : currentGrade;
		List<ManaCoreEffectBaseObj> previewEffects = GetSelectedManaEffectsByGrade(previewGrade);
		for (int index = 0; index < previewEffects.Count && index < GetEffectRootCount(); index++)
		{
			RefreshManaEffectRow(index, previewEffects[index]);
		}
	}

	/// <summary>
	/// Hides every row and restores its default colors, including rows whose root is missing, then
	/// clears all row texts.
	/// </summary>
	private void PrepareManaEffectRows()
	{
		if (effectRoots != null)
		{
			for (int index = 0; index < effectRoots.Count; index++)
			{
				if (effectRoots[index] != null)
				{
					effectRoots[index].SetActive(false);
				}
				ResetManaEffectRowStyle(index);
			}
		}
		ClearManaEffectRowTexts();
	}

	private int GetEffectRootCount()
	{
		if (effectRoots == null)
		{
			return 0;
		}
		return effectRoots.Count;
	}

	/// <summary>
	/// Returns an empty list when nothing is selected, so callers can loop over the result without
	/// a null check.
	/// </summary>
	private List<ManaCoreEffectBaseObj> GetSelectedManaEffectsByGrade(int grade)
	{
		if (selectedManaCoreRef == null || selectedManaCoreRef.manaCoreBase == null)
		{
			return new List<ManaCoreEffectBaseObj>();
		}
		return selectedManaCoreRef.manaCoreBase.RetrieveManaEffectByGrade(grade);
	}

	private void ResetManaEffectRowStyle(int index)
	{
		RestoreTextColor(effectChargeTexts, effectChargeDefaultColors, index);
		RestoreTextColor(effectThresholdTexts, effectThresholdDefaultColors, index);
		RestoreTextColor(effectTexts, effectDefaultColors, index);
	}

	/// <summary>
	/// Does nothing unless the index is valid for both the text list and its color list.
	/// </summary>
	private void RestoreTextColor(List<TextMeshProUGUI> texts, List<Color> colors, int index)
	{
		if (texts != null && colors != null && index >= 0 && index < texts.Count && index < colors.Count && texts[index] != null)
		{
			texts[index].color = colors[index];
		}
	}

	private bool HasImageAt(List<Image> imageList, int index)
	{
		return imageList != null && index >= 0 && index < imageList.Count && imageList[index] != null;
	}

	private bool HasTextAt(List<TextMeshProUGUI> textList, int index)
	{
		return textList != null && index >= 0 && index < textList.Count && textList[index] != null;
	}

	/// <summary>
	/// Returns the core's own effect list, or an empty list when there is none. Its count becomes
	/// the active tier badge.
	/// </summary>
	private List<ManaCoreEffectBaseObj> GetActiveSelectedManaCoreEffectBases()
	{
		if (selectedManaCoreRef == null)
		{
			return new List<ManaCoreEffectBaseObj>();
		}
		List<ManaCoreEffectBaseObj> effectBases = selectedManaCoreRef.GetManaCoreEffectBases();
		if (effectBases == null)
		{
			return new List<ManaCoreEffectBaseObj>();
		}
		return effectBases;
	}

	/// <summary>
	/// One tier gives "1 Active Tier" and three give "3 Active Tiers". The badge parents are
	/// switched on too, and the color badge's parent is hidden when the core has no color text.
	/// </summary>
	private void RefreshDetailBadges(int activeTierCount)
	{
		if (manaChargeTierBadgeText != null)
		{
			SetTextParentActive(manaChargeTierBadgeText, true);
			manaChargeTierBadgeText.text = "Charge Tiers";
		}
		if (manaActiveTierBadgeText != null)
		{
			SetTextParentActive(manaActiveTierBadgeText, true);
			manaActiveTierBadgeText.text = activeTierCount + " Active Tier" + (activeTierCount == 1 ? "" : "s");
		}
		if (manaColorBadgeText != null)
		{
			string text = GetSelectedManaColorText();
			manaColorBadgeText.text = text;
			SetTextParentActive(manaColorBadgeText, !string.IsNullOrEmpty(text));
		}
	}

	/// <summary>
	/// The icon image gets the resolved sprite, and its scene size and scale are put back so
	/// different sprites keep one footprint. The badges are then refreshed. When a list of typed
	/// icon roots exists, only the root whose name matches the type key, ignoring case, stays
	/// active. With no key, all of them are hidden.
	/// </summary>
	private void RefreshManaTypeIcons()
	{
		Sprite selectedManaTypeIconSprite = GetSelectedManaTypeIconSprite();
		if (manaColorIconImage != null)
		{
			manaColorIconImage.sprite = selectedManaTypeIconSprite;
			manaColorIconImage.gameObject.SetActive(selectedManaTypeIconSprite != null);
			RestoreManaColorIconSceneLayout();
		}
		RefreshDetailBadges(GetActiveSelectedManaCoreEffectBases().Count);
		if (manaColorIconRoots == null || manaColorIconRoots.Count <= 0)
		{
			if (manaColorIconImage == null)
			{
				return;
			}
		}
		string selectedType = GetSelectedManaTypeIconKey();
		if (manaColorIconRoots == null)
		{
			return;
		}
		for (int i = 0; i < manaColorIconRoots.Count; i++)
		{
			if (!(manaColorIconRoots[i] == null))
			{
				bool isActiveType = !string.IsNullOrEmpty(selectedType) && manaColorIconRoots[i].name.Equals(selectedType, System.StringComparison.OrdinalIgnoreCase);
				manaColorIconRoots[i].SetActive(isActiveType);
			}
		}
	}

	/// <summary>
	/// Sprites already in the scene are preferred over loaded ones. A blank type key gives null,
	/// which hides the icon image.
	/// </summary>
	private Sprite GetSelectedManaTypeIconSprite()
	{
		string selectedType = GetSelectedManaTypeIconKey();
		if (string.IsNullOrEmpty(selectedType))
		{
			return null;
		}
		Sprite sceneSprite = GetSceneManaTypeIconSprite(selectedType);
		if (sceneSprite != null)
		{
			return sceneSprite;
		}
		return LoadManaTypeIconSprite(selectedType);
	}

	/// <summary>
	/// The captured scene sprite is used first if its name fits the key. Otherwise the search takes
	/// the first icon root with a matching name and returns its own Image, or else its first child
	/// Image, including inactive ones. If that root has no Image, the result is null and later
	/// roots are not checked.
	/// </summary>
	private Sprite GetSceneManaTypeIconSprite(string selectedType)
	{
		if (IsManaTypeSpriteMatch(selectedType, manaColorIconSceneSprite))
		{
			return manaColorIconSceneSprite;
		}
		if (manaColorIconRoots != null)
		{
			for (int i = 0; i < manaColorIconRoots.Count; i++)
			{
				GameObject root = manaColorIconRoots[i];
				if (!(root == null) && root.name.Equals(selectedType, System.StringComparison.OrdinalIgnoreCase))
				{
					Image image = root.GetComponent<Image>();
					if (image == null)
					{
						image = root.GetComponentInChildren<Image>(true);
					}
					if (!(image != null))
					{
						return null;
					}

					return image.sprite;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Matches when the sprite name contains the key, ignoring case. The keys Prism, All and
	/// Rainbow also match any sprite whose name contains "Rainbow", so a Prism core accepts a
	/// rainbow sprite.
	/// </summary>
	private bool IsManaTypeSpriteMatch(string selectedType, Sprite sprite)
	{
		if (string.IsNullOrEmpty(selectedType) || sprite == null || string.IsNullOrEmpty(sprite.name))
		{
			return false;
		}

		if (sprite.name.IndexOf(selectedType, System.StringComparison.OrdinalIgnoreCase) >= 0)
		{
			return true;
		}

		return (selectedType.Equals("Prism", System.StringComparison.OrdinalIgnoreCase)
				|| selectedType.Equals("All", System.StringComparison.OrdinalIgnoreCase)
				|| selectedType.Equals("Rainbow", System.StringComparison.OrdinalIgnoreCase))
			&& sprite.name.IndexOf("Rainbow", System.StringComparison.OrdinalIgnoreCase) >= 0;
	}

	/// <summary>
	/// Prism, All and Rainbow share the rainbow gem. An unknown key gives null.
	/// </summary>
	private Sprite LoadManaTypeIconSprite(string selectedType)
	{
		if (selectedType.Equals("Prism", System.StringComparison.OrdinalIgnoreCase) || selectedType.Equals("All", System.StringComparison.OrdinalIgnoreCase) || selectedType.Equals("Rainbow", System.StringComparison.OrdinalIgnoreCase))
		{
			return ResourceHelper.LoadGemSprite("Rainbow");
		}
		if (selectedType.Equals("Star", System.StringComparison.OrdinalIgnoreCase))
		{
			return ResourceHelper.LoadGemSprite("Star");
		}
		if (selectedType.Equals("Sun", System.StringComparison.OrdinalIgnoreCase))
		{
			return ResourceHelper.LoadGemSprite("Sun");
		}
		if (selectedType.Equals("Moon", System.StringComparison.OrdinalIgnoreCase))
		{
			return ResourceHelper.LoadGemSprite("Moon");
		}
		return null;
	}

	/// <summary>
	/// A color of "All" becomes the key "Prism", and any other non-empty color is returned
	/// unchanged. With no color, the core name is searched for Prism, Star, Sun, then Moon, and the
	/// first one found wins. Neither a color nor a keyword gives an empty key.
	/// </summary>
	private string GetSelectedManaTypeIconKey()
	{
		if (selectedManaCoreRef == null || selectedManaCoreRef.manaCoreBase == null)
		{
			return "";
		}
		string manaColor = selectedManaCoreRef.manaCoreBase.manaColor;
		if (!string.IsNullOrEmpty(manaColor))
		{
			if (manaColor.Equals("All", System.StringComparison.OrdinalIgnoreCase))
			{
				return "Prism";
			}
			return manaColor;
		}
		string manaCoreName = selectedManaCoreRef.manaCoreBase.name;
		if (!string.IsNullOrEmpty(manaCoreName))
		{
			if (manaCoreName.IndexOf("Prism", System.StringComparison.OrdinalIgnoreCase) >= 0)
			{
				return "Prism";
			}
			if (manaCoreName.IndexOf("Star", System.StringComparison.OrdinalIgnoreCase) >= 0)
			{
				return "Star";
			}
			if (manaCoreName.IndexOf("Sun", System.StringComparison.OrdinalIgnoreCase) >= 0)
			{
				return "Sun";
			}
			if (manaCoreName.IndexOf("Moon", System.StringComparison.OrdinalIgnoreCase) >= 0)
			{
				return "Moon";
			}
		}
		return "";
	}

	/// <summary>
	/// Returns the raw color, so an "All" core shows "All" on the badge while its icon key is
	/// "Prism".
	/// </summary>
	private string GetSelectedManaColorText()
	{
		if (selectedManaCoreRef == null || selectedManaCoreRef.manaCoreBase == null || string.IsNullOrEmpty(selectedManaCoreRef.manaCoreBase.manaColor))
		{
			return "";
		}
		return selectedManaCoreRef.manaCoreBase.manaColor;
	}

	/// <summary>
	/// The parent is toggled when there is one, so a badge's background hides together with its
	/// text.
	/// </summary>
	private void SetTextParentActive(TextMeshProUGUI text, bool active)
	{
		if (text == null)
		{
			return;
		}
		if (text.transform.parent != null)
		{
			text.transform.parent.gameObject.SetActive(active);
			return;
		}
		text.gameObject.SetActive(active);
	}

	/// <summary>
	/// When hiding, the grade element is hidden through SetManaCoreGradeRootActive. When showing, a
	/// separate grade root is left for RefreshSelectedManaCore to set by grade, and the grade text
	/// is switched on directly only when there is no such root.
	/// </summary>
	private void SetSelectedManaCoreVisualsActive(bool active)
	{
		if (manaCoreDetailsRoot != null)
		{
			manaCoreDetailsRoot.SetActive(active);
		}
		if (manaTierPanelRoot != null)
		{
			manaTierPanelRoot.SetActive(active);
		}
		if (rankBorderImage != null)
		{
			rankBorderImage.gameObject.SetActive(active);
		}
		if (manaCoreImage != null)
		{
			manaCoreImage.gameObject.SetActive(active);
		}
		if (manaCoreNameText != null)
		{
			manaCoreNameText.gameObject.SetActive(active);
		}
		if (manaCoreGradeText != null)
		{
			if (!active)
			{
				SetManaCoreGradeRootActive(false);
				return;
			}
			if (manaCoreGradeRoot == null)
			{
				manaCoreGradeText.gameObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Toggles the grade root when one exists, and the grade text otherwise.
	/// </summary>
	private void SetManaCoreGradeRootActive(bool active)
	{
		if (manaCoreGradeRoot != null)
		{
			manaCoreGradeRoot.SetActive(active);
			return;
		}
		if (manaCoreGradeText != null)
		{
			manaCoreGradeText.gameObject.SetActive(active);
		}
	}

	/// <summary>
	/// Empties every sprite and text in the detail area and hides the color icons and badge, then
	/// puts back the icon's scene layout.
	/// </summary>
	private void ClearSelectedManaCoreVisuals()
	{
		if (rankBorderImage != null)
		{
			rankBorderImage.sprite = null;
		}
		if (manaCoreImage != null)
		{
			manaCoreImage.sprite = null;
		}
		if (manaCoreNameText != null)
		{
			manaCoreNameText.text = "";
		}
		if (manaCoreGradeText != null)
		{
			manaCoreGradeText.text = "";
		}
		SetManaCoreGradeRootActive(false);
		if (manaChargeTierBadgeText != null)
		{
			manaChargeTierBadgeText.text = "";
		}
		if (manaActiveTierBadgeText != null)
		{
			manaActiveTierBadgeText.text = "";
		}
		if (manaColorBadgeText != null)
		{
			manaColorBadgeText.text = "";
			SetTextParentActive(manaColorBadgeText, false);
		}
		if (manaColorIconRoots != null)
		{
			for (int i = 0; i < manaColorIconRoots.Count; i++)
			{
				if (manaColorIconRoots[i] != null)
				{
					manaColorIconRoots[i].SetActive(false);
				}
			}
		}
		if (manaColorIconImage != null)
		{
			manaColorIconImage.sprite = null;
			manaColorIconImage.gameObject.SetActive(false);
			RestoreManaColorIconSceneLayout();
		}
	}

	/// <summary>
	/// Returns an empty id when nothing is selected, which FindDisplayedManaCore treats as no
	/// match.
	/// </summary>
	private string GetSelectedManaCoreId()
	{
		if (selectedManaCoreRef == null || selectedManaCoreRef.accountItemObj == null)
		{
			return "";
		}
		return selectedManaCoreRef.accountItemObj.id;
	}

	/// <summary>
	/// Padding nulls and cores without an account item are skipped, and the first id match is
	/// returned.
	/// </summary>
	private ManaCoreObj FindDisplayedManaCore(string manaCoreId)
	{
		if (string.IsNullOrEmpty(manaCoreId))
		{
			return null;
		}
		for (int i = 0; i < displayedManaCoreList.Count; i++)
		{
			ManaCoreObj manaCore = displayedManaCoreList[i];
			if (manaCore != null && manaCore.accountItemObj != null && manaCore.accountItemObj.id.Equals(manaCoreId))
			{
				return manaCore;
			}
		}
		return null;
	}

	/// <summary>
	/// Recomputes all action state from the current session. With no core, it disables and blanks
	/// the actions and hides the tier rows. With a core, it clamps the quantity, then gets the
	/// upgrade cost, reset return and salvage return. Reset needs grade above 0 and a core not used
	/// in a team. Salvage needs grade 0 or lower, not in a team and not a favourite. Unequip shows
	/// only for a core in a team. Example: grade 2, max 10, quantity 3 gives the label "+5" and
	/// enables add, since 5 is below 10.
	/// </summary>
	public void RefreshButton()
	{
		bool hasManaCore = selectedManaCoreRef != null && selectedManaCoreRef.accountItemObj != null && selectedManaCoreRef.manaCoreBase != null;
		if (!hasManaCore)
		{
			SetActionGroup(upgradeButtonGroup, upgradeActionButton, false);
			SetActionGroup(resetButtonGroup, resetActionButton, false);
			SetActionGroup(salvageButtonGroup, salvageActionButton, false);
			if (quantityCountRoot != null)
			{
				quantityCountRoot.SetActive(false);
			}
			if (unequipButton != null)
			{
				unequipButton.SetActive(false);
			}
			if (resetButtons != null)
			{
				resetButtons.SetActive(false);
			}
			if (salvageButtons != null)
			{
				salvageButtons.SetActive(false);
			}
			if (upgradeCostText != null)
			{
				upgradeCostText.text = "";
			}
			if (resetReturnText != null)
			{
				resetReturnText.text = "";
			}
			if (salvageReturnText != null)
			{
				salvageReturnText.text = "";
			}
			if (upgradeQuantityText != null)
			{
				upgradeQuantityText.text = "";
			}
			SetUpgradeActionText("Upgrade");
			PrepareManaEffectRows();
			return;
		}

		AccountItemObj accountItemObj = selectedManaCoreRef.accountItemObj;
		int grade = selectedManaCoreRef.grade;
		int maxGrade = AxieDatabaseHelper.GetMaxManaCoreGrade();
		ClampUpgradeQuantity(grade, maxGrade);
		int manaDustOwned = AxieSessionHelper.GetAccountItemQuantityByType(ItemBaseType.ManaDust);
		bool isBeingUsedInTeam = AxieSessionHelper.IsManaCoreBeingUsed(accountItemObj.id);
		bool isFavourite = IsSelectedManaFavourite();
		bool canUpgrade = grade < maxGrade;
		bool hasUpgradeQuantity = canUpgrade && upgradeQuantity > 0;
		int previewTargetGrade = grade + upgradeQuantity;
		// The cost is 0 when no quantity is pending, so the cost label reads "owned/0".
		totalManaDustRequired = hasUpgradeQuantity ? AxieDatabaseHelper.GetManaUpgradeTotalDustRequired(grade, upgradeQuantity) : 0;
		resetManaDustReturn = AxieDatabaseHelper.GetManaResetDustObtained(grade);
		salvageManaDustReturn = selectedManaCoreRef.manaCoreBase.salvageDustQuantity;

		if (upgradeCostText != null)
		{
			upgradeCostText.text = manaDustOwned + "/" + totalManaDustRequired;
		}
		if (resetReturnText != null)
		{
			resetReturnText.text = "+" + resetManaDustReturn;
		}
		if (salvageReturnText != null)
		{
			salvageReturnText.text = "+" + salvageManaDustReturn;
		}
		if (upgradeQuantityText != null)
		{
			upgradeQuantityText.text = FormatGrade(previewTargetGrade);
		}
		if (quantityCountRoot != null)
		{
			quantityCountRoot.SetActive(true);
		}
		bool hasEnoughMana = hasUpgradeQuantity && manaDustOwned >= totalManaDustRequired;
		// "Max Grade" at the cap; "Upgrade" with no quantity or enough dust; otherwise "Need Mana
		// Dust". The button itself is enabled only with a quantity and enough dust, so at quantity
		// 0 it reads "Upgrade" but stays disabled.
		SetUpgradeActionText(!canUpgrade ? "Max Grade" : !hasUpgradeQuantity || hasEnoughMana ? "Upgrade" : "Need Mana Dust");
		SetActionGroup(upgradeButtonGroup, upgradeActionButton, hasEnoughMana);
		SetActionGroup(addQuantityButtonGroup, addQuantityButton, canUpgrade && previewTargetGrade < maxGrade);
		SetActionGroup(minusQuantityButtonGroup, minusQuantityButton, upgradeQuantity > 0);
		SetActionGroup(resetButtonGroup, resetActionButton, grade > 0 && !isBeingUsedInTeam);
		SetActionGroup(salvageButtonGroup, salvageActionButton, grade <= 0 && !isBeingUsedInTeam && !isFavourite);
		if (resetButtons != null)
		{
			resetButtons.SetActive(grade > 0 && !isBeingUsedInTeam);
		}
		// The salvage group shows whenever the core is not in a team, so a favourite or upgraded
		// core shows a disabled salvage button rather than none.
		if (salvageButtons != null)
		{
			salvageButtons.SetActive(!isBeingUsedInTeam);
		}
		if (unequipButton != null)
		{
			unequipButton.SetActive(isBeingUsedInTeam);
		}
		if (upgradeButtonRoot != null)
		{
			upgradeButtonRoot.SetActive(true);
		}
		if (manageButtonRoot != null)
		{
			manageButtonRoot.SetActive(true);
		}
		// The tier rows show the target grade's effects only while hasUpgradeQuantity is true. At
		// the max grade they show the current effects.
		RefreshUpgradeEffectPreview(grade, previewTargetGrade, hasUpgradeQuantity);
	}

	/// <summary>
	/// Grade 0 or lower gives "0", and any higher grade gets a leading plus, such as "+4".
	/// </summary>
	private string FormatGrade(int grade)
	{
		if (grade <= 0)
		{
			return "0";
		}
		return "+" + grade;
	}

	private void SetUpgradeActionText(string value)
	{
		if (upgradeActionText != null)
		{
			upgradeActionText.text = value;
		}
	}

	/// <summary>
	/// For example, grade 8 with max 10 and quantity 5 clamps to 2. At or above the max the
	/// quantity becomes 0, and a negative quantity becomes 0.
	/// </summary>
	private void ClampUpgradeQuantity(int currentGrade, int maxGrade)
	{
		int remainingGradeCount = maxGrade - currentGrade;
		if (remainingGradeCount <= 0)
		{
			upgradeQuantity = 0;
			return;
		}
		upgradeQuantity = Mathf.Clamp(upgradeQuantity, 0, remainingGradeCount);
	}

	/// <summary>
	/// Disabled actions are drawn at half alpha, and their canvas group stops taking input and
	/// raycasts. The Button's own interactable flag is set as well.
	/// </summary>
	private void SetActionGroup(CanvasGroup canvasGroup, Button button, bool interactable)
	{
		if (canvasGroup != null)
		{
			canvasGroup.alpha = interactable ? 1f : 0.5f;
			canvasGroup.interactable = interactable;
			canvasGroup.blocksRaycasts = interactable;
		}
		if (button != null)
		{
			button.interactable = interactable;
		}
	}

	/// <summary>
	/// The star button shows only when the selected core has a non-empty id. The on and off stars
	/// are always opposite states.
	/// </summary>
	public void RefreshFavouriteButton()
	{
		bool hasSelectedManaCore = selectedManaCoreRef != null
			&& selectedManaCoreRef.accountItemObj != null
			&& !string.IsNullOrEmpty(selectedManaCoreRef.accountItemObj.id);
		if (favouriteButtonRoot != null)
		{
			favouriteButtonRoot.SetActive(hasSelectedManaCore);
		}
		bool isFavourite = hasSelectedManaCore && ManaCoreFavouriteHelper.IsFavourite(selectedManaCoreRef.accountItemObj.id);
		if (starOnRoot != null)
		{
			starOnRoot.SetActive(isFavourite);
		}
		if (starOffRoot != null)
		{
			starOffRoot.SetActive(!isFavourite);
		}
	}

	private bool IsSelectedManaFavourite()
	{
		return selectedManaCoreRef != null
			&& selectedManaCoreRef.accountItemObj != null
			&& ManaCoreFavouriteHelper.IsFavourite(selectedManaCoreRef.accountItemObj.id);
	}

	/// <summary>
	/// Checks are applied in order: exact, case-sensitive color match; grade; then effect. A core
	/// passes the effect filter when any of its effect bases has that type. Cores without base data
	/// never show.
	/// </summary>
	private bool ShouldShowManaCore(ManaCoreObj manaCore, ManaCoreEffectType effectValue, string colorValue, int gradeValue)
	{
		if (manaCore == null || manaCore.manaCoreBase == null)
		{
			return false;
		}
		if (!string.IsNullOrEmpty(colorValue) && !manaCore.manaCoreBase.manaColor.Equals(colorValue))
		{
			return false;
		}
		if (gradeValue >= 0 && !IsGradeInFilter(manaCore.grade, gradeValue))
		{
			return false;
		}
		if (effectValue.Equals(ManaCoreEffectType.None))
		{
			return true;
		}
		foreach (ManaCoreEffectBaseObj effectBase in manaCore.GetManaCoreEffectBases())
		{
			if (effectBase != null && effectValue.Equals(effectBase.GetEffectType()))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// A negative filter value accepts every grade, and any other value needs an exact match.
	/// </summary>
	private bool IsGradeInFilter(int grade, int gradeValue)
	{
		return gradeValue < 0 || grade == gradeValue;
	}

	/// <summary>
	/// Indices are wrapped into range before the option arrays are read, so each text shows a valid
	/// option.
	/// </summary>
	public void RefreshFilterText()
	{
		string[] effectFilters = AxieDatabaseHelper.GetManaEffectFilters();
		string[] colorFilters = AxieDatabaseHelper.GetManaColorFilters();
		string[] gradeFilters = AxieDatabaseHelper.GetManaGradeFilters();
		filterEffectIndex = NormalizeFilterIndex(filterEffectIndex, effectFilters.Length);
		filterColorIndex = NormalizeFilterIndex(filterColorIndex, colorFilters.Length);
		filterGradeIndex = NormalizeFilterIndex(filterGradeIndex, gradeFilters.Length);
		if (effectFilterText != null)
		{
			effectFilterText.text = effectFilters[filterEffectIndex];
		}
		if (colorFilterText != null)
		{
			colorFilterText.text = colorFilters[filterColorIndex];
		}
		if (gradeFilterText != null)
		{
			gradeFilterText.text = gradeFilters[filterGradeIndex];
		}
	}

	private void NormalizeFilterIndices()
	{
		filterEffectIndex = NormalizeFilterIndex(filterEffectIndex, AxieDatabaseHelper.GetManaEffectFilters().Length);
		filterColorIndex = NormalizeFilterIndex(filterColorIndex, AxieDatabaseHelper.GetManaColorFilters().Length);
		filterGradeIndex = NormalizeFilterIndex(filterGradeIndex, AxieDatabaseHelper.GetManaGradeFilters().Length);
	}

	/// <summary>
	/// The double modulo wraps negative values too. With 5 options, -1 gives (-1 % 5 + 5) % 5 = 4,
	/// and 5 gives 0. Zero or fewer options give 0.
	/// </summary>
	private int NormalizeFilterIndex(int index, int optionCount)
	{
		if (optionCount <= 0)
		{
			return 0;
		}
		return ((index % optionCount) + optionCount) % optionCount;
	}

	/// <summary>
	/// Each arrow handler steps its index by one with wrap-around, then updates the filter text and
	/// rebuilds the list. The rebuild keeps the selection when the selected core still passes the
	/// filters.
	/// </summary>
	public void PrevEffectFilter()
	{
		filterEffectIndex = NormalizeFilterIndex(filterEffectIndex - 1, AxieDatabaseHelper.GetManaEffectFilters().Length);
		RefreshFilterText();
		RefreshManaList();
	}

	public void NextEffectFilter()
	{
		filterEffectIndex = NormalizeFilterIndex(filterEffectIndex + 1, AxieDatabaseHelper.GetManaEffectFilters().Length);
		RefreshFilterText();
		RefreshManaList();
	}

	public void PrevColorFilter()
	{
		filterColorIndex = NormalizeFilterIndex(filterColorIndex - 1, AxieDatabaseHelper.GetManaColorFilters().Length);
		RefreshFilterText();
		RefreshManaList();
	}

	public void NextColorFilter()
	{
		filterColorIndex = NormalizeFilterIndex(filterColorIndex + 1, AxieDatabaseHelper.GetManaColorFilters().Length);
		RefreshFilterText();
		RefreshManaList();
	}

	public void PrevGradeFilter()
	{
		filterGradeIndex = NormalizeFilterIndex(filterGradeIndex - 1, AxieDatabaseHelper.GetManaGradeFilters().Length);
		RefreshFilterText();
		RefreshManaList();
	}

	public void NextGradeFilter()
	{
		filterGradeIndex = NormalizeFilterIndex(filterGradeIndex + 1, AxieDatabaseHelper.GetManaGradeFilters().Length);
		RefreshFilterText();
		RefreshManaList();
	}

	/// <summary>
	/// A step that would push the target grade past the max is dropped entirely, not cut down. For
	/// example, grade 9, max 10 and quantity 1 plus 1 gives target 11, so the quantity stays 1.
	/// RefreshButton runs either way.
	/// </summary>
	public void AddQuantity(int quantity)
	{
		if (selectedManaCoreRef == null)
		{
			return;
		}
		int currentGrade = selectedManaCoreRef.grade;
		int newUpgradeQuantity = upgradeQuantity + quantity;
		int targetUpgradeGrade = currentGrade + newUpgradeQuantity;
		int gradeLimit = AxieDatabaseHelper.GetMaxManaCoreGrade();
		if (targetUpgradeGrade <= gradeLimit)
		{
			upgradeQuantity = newUpgradeQuantity;
		}
		RefreshButton();
	}

	/// <summary>
	/// The quantity never goes below 0.
	/// </summary>
	public void MinusQuantity(int quantity)
	{
		if (selectedManaCoreRef == null)
		{
			return;
		}
		int newUpgradeQuantity = upgradeQuantity - quantity;
		upgradeQuantity = Mathf.Max(0, newUpgradeQuantity);
		RefreshButton();
	}

	/// <summary>
	/// The helper is given the whole session core list with the requested state. When it refuses,
	/// the favourite limit message is shown and only the star is redrawn. On success the buttons
	/// are refreshed, since salvage depends on favourite state, and the list is rebuilt, since
	/// SortForUi orders by favourites.
	/// </summary>
	public void ToggleFavouriteSelectedMana()
	{
		MasterAudio.PlaySoundAndForget("ButtonClick");
		if (selectedManaCoreRef == null || selectedManaCoreRef.accountItemObj == null || string.IsNullOrEmpty(selectedManaCoreRef.accountItemObj.id))
		{
			return;
		}
		string manaCoreId = selectedManaCoreRef.accountItemObj.id;
		bool nextFavourite = !ManaCoreFavouriteHelper.IsFavourite(manaCoreId);
		if (!ManaCoreFavouriteHelper.TrySetFavourite(manaCoreId, nextFavourite, AxieSessionHelper.GetManaCoreList()))
		{
			DisplayFavouriteLimitReachedMessage();
			RefreshFavouriteButton();
			return;
		}
		RefreshFavouriteButton();
		RefreshButton();
		RefreshManaList();
	}

	private void DisplayFavouriteLimitReachedMessage()
	{
		lobbyController.DisplayMessagePanel("Unavailable", "You can only favourite up to " + ManaCoreFavouriteHelper.GetMaxFavouriteCount() + " mana runes.");
	}

	private void DisplayFavouriteSalvageBlockedMessage()
	{
		lobbyController.DisplayMessagePanel("Unavailable", "Favourited mana runes cannot be salvaged.");
	}

	/// <summary>
	/// Takes the info panel from the lobby controller when none was assigned.
	/// </summary>
	public void DisplayForgeInfoImage()
	{
		if (infoPanelController == null && lobbyController != null)
		{
			infoPanelController = lobbyController.infoPanelController;
		}
		if (infoPanelController != null)
		{
			infoPanelController.DisplayInfoPanel("ManaCores.png");
		}
	}

	/// <summary>
	/// RefreshButton runs first so the quantity is clamped and the dust cost recomputed from
	/// current session data. The checks after it repeat the button's rules, so calls made outside
	/// the button are held to them too. When the inline request cannot begin, the method returns
	/// before recording the mutation type. The type is set before the API call so the callback
	/// reads the matching response.
	/// </summary>
	public void UpgradeItem()
	{
		if (selectedManaCoreRef == null)
		{
			return;
		}
		RefreshButton();
		int gradeLimit = AxieDatabaseHelper.GetMaxManaCoreGrade();
		if (selectedManaCoreRef.grade >= gradeLimit || upgradeQuantity <= 0 || selectedManaCoreRef.grade + upgradeQuantity > gradeLimit || AxieSessionHelper.GetAccountItemQuantityByType(ItemBaseType.ManaDust) < totalManaDustRequired)
		{
			return;
		}
		MasterAudio.PlaySoundAndForget("ButtonClick");
		InlineBusyTarget busyTarget = LobbyBusyButtonUtility.Prepare(upgradeButtonRoot, "Upgrading...", null);
		if (!lobbyController.TryBeginInlineRequest(ManaForgeMutationRequestKey, busyTarget))
		{
			return;
		}
		pendingMutationType = "upgrade";
		APIHelper.UpgradeItem(AxieSessionHelper.GetAccountWallet().id, selectedManaCoreRef.accountItemObj.id, upgradeQuantity, CheckMutationResponseAndRefresh);
	}

	/// <summary>
	/// Checked before the confirmation and again in its callback, because session state can change
	/// while the dialog is open. The reset applies to whichever core is selected when the callback
	/// runs.
	/// </summary>
	public void ResetItem()
	{
		if (!CanResetSelectedManaCore())
		{
			return;
		}
		MasterAudio.PlaySoundAndForget("ButtonClick");
		confirmationController.GetConfirmation(DestructiveConfirmationMessage, ResetItemConfirmed);
	}

	private void ResetItemConfirmed()
	{
		if (!CanResetSelectedManaCore())
		{
			return;
		}
		MasterAudio.PlaySoundAndForget("ButtonClick");
		InlineBusyTarget busyTarget = LobbyBusyButtonUtility.Prepare(resetButtons, "Resetting...", null);
		if (!lobbyController.TryBeginInlineRequest(ManaForgeMutationRequestKey, busyTarget))
		{
			return;
		}
		pendingMutationType = "reset";
		APIHelper.ResetItem(AxieSessionHelper.GetAccountWallet().id, selectedManaCoreRef.accountItemObj.id, CheckMutationResponseAndRefresh);
	}

	/// <summary>
	/// The click sound plays before the check, and passing true shows the favourite message when
	/// salvage is blocked for that reason.
	/// </summary>
	public void SalvageItem()
	{
		if (selectedManaCoreRef == null)
		{
			return;
		}
		MasterAudio.PlaySoundAndForget("ButtonClick");
		if (!CanSalvageSelectedManaCore(true))
		{
			return;
		}
		confirmationController.GetConfirmation(DestructiveConfirmationMessage, SalvageItemConfirmed);
	}

	/// <summary>
	/// Re-checks with the message enabled, then marks the salvage buttons busy and sends the
	/// request under the shared key.
	/// </summary>
	private void SalvageItemConfirmed()
	{
		if (!CanSalvageSelectedManaCore(true))
		{
			return;
		}
		MasterAudio.PlaySoundAndForget("ButtonClick");
		InlineBusyTarget busyTarget = LobbyBusyButtonUtility.Prepare(salvageButtons, "Salvaging...", null);
		if (!lobbyController.TryBeginInlineRequest(ManaForgeMutationRequestKey, busyTarget))
		{
			return;
		}
		pendingMutationType = "salvage";
		APIHelper.SalvageItem(AxieSessionHelper.GetAccountWallet().id, selectedManaCoreRef.accountItemObj.id, CheckMutationResponseAndRefresh);
	}

	/// <summary>
	/// RefreshButton is called as a side effect, so the buttons reflect the same state this check
	/// uses.
	/// </summary>
	private bool CanResetSelectedManaCore()
	{
		if (selectedManaCoreRef == null || selectedManaCoreRef.accountItemObj == null)
		{
			return false;
		}
		RefreshButton();
		return selectedManaCoreRef.grade > 0 && !AxieSessionHelper.IsManaCoreBeingUsed(selectedManaCoreRef.accountItemObj.id);
	}

	/// <summary>
	/// A favourite is rejected before the grade and team checks, so the favourite message takes
	/// priority.
	/// </summary>
	private bool CanSalvageSelectedManaCore(bool displayBlockedMessage)
	{
		if (selectedManaCoreRef == null || selectedManaCoreRef.accountItemObj == null)
		{
			return false;
		}
		RefreshButton();
		if (IsSelectedManaFavourite())
		{
			if (displayBlockedMessage)
			{
				DisplayFavouriteSalvageBlockedMessage();
			}
			return false;
		}
		return selectedManaCoreRef.grade <= 0 && !AxieSessionHelper.IsManaCoreBeingUsed(selectedManaCoreRef.accountItemObj.id);
	}

	/// <summary>
	/// Unequip does not use the shared inline request key and has no busy state.
	/// </summary>
	public void AttemptRemoveEquip()
	{
		if (selectedManaCoreRef == null)
		{
			return;
		}
		pendingUnequipItemRef = selectedManaCoreRef.accountItemObj;
		confirmationController.GetConfirmation("Unequip this from all Teams?", RemoveEquip);
	}

	private void RemoveEquip()
	{
		if (pendingUnequipItemRef == null)
		{
			return;
		}
		GenericItemRequest itemRequest = new GenericItemRequest
		{
			data = new GenericItemRequestData(AxieSessionHelper.GetAccountWallet().id, pendingUnequipItemRef.id)
		};
		APIHelper.RemoveEquip(itemRequest, CheckRemoveEquipResponseAndRefresh);
	}

	/// <summary>
	/// A result code of "0" means success. The response data is applied, the item is marked
	/// unequipped locally, and the team, items and forge scopes plus this list are refreshed.
	/// Failure shows the server message, or a fallback when there was no response. The pending item
	/// is cleared on both paths.
	/// </summary>
	private void CheckRemoveEquipResponseAndRefresh()
	{
		if (APIHelper.instance.removeEquipResponse != null && APIHelper.instance.removeEquipResponse.resultCode.Equals("0"))
		{
			LobbyMutationHelper.ApplyGenericItemResponseWithoutItems(APIHelper.instance.removeEquipResponse.data);
			LobbyMutationHelper.ApplyItemUnequipped(pendingUnequipItemRef);
			pendingUnequipItemRef = null;
			lobbyController.RefreshUi(LobbyUiScope.Team | LobbyUiScope.Items | LobbyUiScope.Forge, false);
			RefreshManaList();
			return;
		}
		pendingUnequipItemRef = null;
		string errorMessage = APIHelper.instance.removeEquipResponse != null ? APIHelper.instance.removeEquipResponse.resultMessage : "Mana Forge request failed";
		lobbyController.DisplayErrorPanel(errorMessage, false);
	}

	/// <summary>
	/// The response is chosen by pendingMutationType, and an unknown or null type counts as
	/// failure. On success the inline request stays open while account items are fetched, and
	/// CheckAccountItemsAfterMutation ends it. On failure the type is cleared and the request ended
	/// before the error shows.
	/// </summary>
	private void CheckMutationResponseAndRefresh()
	{
		GenericItemResponse response = null;
		if (pendingMutationType != null && pendingMutationType.Equals("upgrade"))
		{
			response = APIHelper.instance.upgradeItemResponse;
		}
		else if (pendingMutationType != null && pendingMutationType.Equals("reset"))
		{
			response = APIHelper.instance.resetItemResponse;
		}
		else if (pendingMutationType != null && pendingMutationType.Equals("salvage"))
		{
			response = APIHelper.instance.salvageItemResponse;
		}
		if (response != null && response.resultCode.Equals("0"))
		{
			LobbyMutationHelper.ApplyGenericItemResponseWithoutItems(response.data);
			APIHelper.GetAccountItems(AxieSessionHelper.GetAccountWallet().id, CheckAccountItemsAfterMutation);
			return;
		}
		string errorMessage = response != null ? response.resultMessage : "Mana Forge request failed";
		pendingMutationType = null;
		lobbyController.EndInlineRequest(ManaForgeMutationRequestKey, null);
		lobbyController.DisplayErrorPanel(errorMessage, false);
	}

	/// <summary>
	/// When the fetched list is missing, the session items are left as they were, but the request
	/// still ends and the UI is still refreshed. This refresh adds the header scope to the ones
	/// used after unequip.
	/// </summary>
	private void CheckAccountItemsAfterMutation()
	{
		GetAccountItemsResponseWrapper wrapper = APIHelper.instance.getAccountItemsResponseWrapper;
		AccountItemObjList accountItemObjList = wrapper != null && wrapper.response != null && wrapper.response.data != null ? wrapper.response.data.listAccountItems : null;
		if (accountItemObjList != null && accountItemObjList.items != null)
		{
			AxieSessionHelper.SetAccountItemsList(accountItemObjList.items);
		}
		pendingMutationType = null;
		lobbyController.EndInlineRequest(ManaForgeMutationRequestKey, null);
		lobbyController.RefreshUi(LobbyUiScope.Header | LobbyUiScope.Team | LobbyUiScope.Items | LobbyUiScope.Forge, false);
		RefreshManaList();
	}

	/// <summary>
	/// Runs once. Filter and right-panel binding come first, and the right-panel step may clear and
	/// rebind most references. The quantity root is then searched under the upgrade root, the
	/// manage root and finally the whole panel. A quantity text is looked up here only when the
	/// earlier binding left it unset, falling back to the first text under the quantity root.
	/// </summary>
	private void BindRuntimeControls()
	{
		if (runtimeControlsBound)
		{
			return;
		}
		if (infoPanelController == null && lobbyController != null)
		{
			infoPanelController = lobbyController.infoPanelController;
		}
		BindFilterControls();
		BindRightPanelControls();
		if (quantityCountRoot == null)
		{
			quantityCountRoot = FindChildByName(upgradeButtonRoot, "QuantityCount");
		}
		if (quantityCountRoot == null)
		{
			quantityCountRoot = FindChildByName(manageButtonRoot, "QuantityCount");
		}
		if (quantityCountRoot == null)
		{
			quantityCountRoot = FindChildByName(forgePanel, "QuantityCount");
		}
		if (quantityCountRoot != null)
		{
			if (upgradeQuantityText == null)
			{
				GameObject upgradeQuantityTextObject = FindChildByName(quantityCountRoot, "Text_SlotCount");
				upgradeQuantityText = upgradeQuantityTextObject != null ? upgradeQuantityTextObject.GetComponent<TextMeshProUGUI>() : quantityCountRoot.GetComponentInChildren<TextMeshProUGUI>(true);
			}
			BindQuantityButtons();
		}
		if (favouriteButtonRoot == null)
		{
			favouriteButtonRoot = FindChildByName(forgePanel, "FavouriteButton");
		}
		if (favouriteButtonRoot != null)
		{
			if (starOnRoot == null)
			{
				starOnRoot = FindChildByName(favouriteButtonRoot, "StarOn");
			}
			if (starOffRoot == null)
			{
				starOffRoot = FindChildByName(favouriteButtonRoot, "StarOff");
			}
			BindButton(GetPrimaryButton(favouriteButtonRoot), ToggleFavouriteSelectedMana, "ToggleFavouriteSelectedMana");
		}
		GameObject infoButton = FindChildByName(forgePanel, "Button_Info");
		if (infoButton != null)
		{
			BindButton(GetPrimaryButton(infoButton), DisplayForgeInfoImage, "DisplayForgeInfoImage");
		}
		runtimeControlsBound = true;
	}

	/// <summary>
	/// The tier filter object is hidden. Each filter text keeps its inspector reference when no
	/// child of the expected name holds a text component.
	/// </summary>
	private void BindFilterControls()
	{
		GameObject filterRoot = FindChildByName(forgePanel, "ManaFilterGroup");
		if (filterRoot == null)
		{
			return;
		}
		GameObject effectFilter = FindChildByName(filterRoot, "ManaEffectFilter");
		GameObject manaFilter = FindChildByName(filterRoot, "ManaFilter");
		GameObject tierFilter = FindChildByName(filterRoot, "TierFilter");
		GameObject gradeFilter = FindChildByName(filterRoot, "GradeFilter");
		if (tierFilter != null)
		{
			tierFilter.SetActive(false);
		}
		effectFilterText = FindFilterText(effectFilter, "EffectText", effectFilterText);
		colorFilterText = FindFilterText(manaFilter, "ManaTypeText", colorFilterText);
		gradeFilterText = FindFilterText(gradeFilter, "GradeText", gradeFilterText);
		BindFilterRow(effectFilter, PrevEffectFilter, "PrevEffectFilter", NextEffectFilter, "NextEffectFilter");
		BindFilterRow(manaFilter, PrevColorFilter, "PrevColorFilter", NextColorFilter, "NextColorFilter");
		BindFilterRow(gradeFilter, PrevGradeFilter, "PrevGradeFilter", NextGradeFilter, "NextGradeFilter");
	}

	private TextMeshProUGUI FindFilterText(GameObject filterRoot, string textObjectName, TextMeshProUGUI fallback)
	{
		GameObject textObject = FindChildByName(filterRoot, textObjectName);
		TextMeshProUGUI textComponent = textObject != null ? textObject.GetComponent<TextMeshProUGUI>() : null;
		return textComponent != null ? textComponent : fallback;
	}

	/// <summary>
	/// Wires the left and right arrow buttons of one filter row to its previous and next handlers.
	/// </summary>
	private void BindFilterRow(GameObject filterRoot, UnityEngine.Events.UnityAction previousAction, string previousMethodName, UnityEngine.Events.UnityAction nextAction, string nextMethodName)
	{
		if (filterRoot == null)
		{
			return;
		}
		GameObject previousObject = FindChildByName(filterRoot, "Button_Stage_Arrow_L");
		GameObject nextObject = FindChildByName(filterRoot, "Button_Stage_Arrow_R");
		BindButton(GetPrimaryButton(previousObject), previousAction, previousMethodName);
		BindButton(GetPrimaryButton(nextObject), nextAction, nextMethodName);
	}

	/// <summary>
	/// When a right panel is found, every inspector reference in it is cleared and rebound from
	/// that panel. When none is found, the inspector references stay and only missing detail
	/// references are searched for in the whole forge panel.
	/// </summary>
	private void BindRightPanelControls()
	{
		GameObject manaGroupRightNewObject = FindChildByName(forgePanel, "ManaGroupRight_New");
		GameObject manaGroupRightObject = FindChildByName(forgePanel, "ManaGroupRight");
		manaGroupRightRoot = manaGroupRightNewObject != null ? manaGroupRightNewObject : manaGroupRightObject;

		// When both panel variants exist, only the newer one drives the controller.
		if (manaGroupRightRoot == null)
		{
			BindDetailControls();
			return;
		}

		// Skipped when both lookups return the same object, so the chosen panel is never hidden.
		if (manaGroupRightNewObject != null && manaGroupRightObject != null && !manaGroupRightNewObject.Equals(manaGroupRightObject))
		{
			manaGroupRightObject.SetActive(false);
		}

		manaGroupRightRoot.SetActive(true);
		ResetRightPanelReferences();
		manaCoreDetailsRoot = FindChildByName(manaGroupRightRoot, "ManaCoreNode");
		manaTierPanelRoot = FindChildByName(manaGroupRightRoot, "ManaTierPanel");
		manageButtonRoot = FindChildByName(manaGroupRightRoot, "ManageButtonGroup");
		BindDetailControls();
		BindEffectRowControls();
		BindActionControls();
	}

	/// <summary>
	/// The lists are replaced with new empty lists rather than nulls, so the null checks elsewhere
	/// still pass. The autosize markers go back to -1, so the font sizes are captured again from
	/// the rebound texts.
	/// </summary>
	private void ResetRightPanelReferences()
	{
		manaCoreDetailsRoot = null;
		manaTierPanelRoot = null;
		rankBorderImage = null;
		manaCoreImage = null;
		manaCoreNameText = null;
		manaCoreGradeRoot = null;
		manaCoreGradeText = null;
		manaCoreNameAutoSizeMax = -1f;
		manaCoreGradeAutoSizeMax = -1f;
		manaChargeTierBadgeText = null;
		manaActiveTierBadgeText = null;
		manaColorBadgeText = null;
		manaColorIconImage = null;
		manaColorIconSceneSprite = null;
		hasManaColorIconSceneLayout = false;
		manaColorIconRoots = new List<GameObject>();
		effectRoots = new List<GameObject>();
		effectTypeImages = new List<Image>();
		effectChargeTexts = new List<TextMeshProUGUI>();
		effectThresholdTexts = new List<TextMeshProUGUI>();
		effectTexts = new List<TextMeshProUGUI>();
		manageButtonRoot = null;
		upgradeButtonRoot = null;
		resetButtons = null;
		salvageButtons = null;
		unequipButton = null;
		upgradeCostText = null;
		resetReturnText = null;
		salvageReturnText = null;
		quantityCountRoot = null;
		upgradeQuantityText = null;
		addQuantityButtonGroup = null;
		minusQuantityButtonGroup = null;
		upgradeButtonGroup = null;
		resetButtonGroup = null;
		salvageButtonGroup = null;
		favouriteButtonRoot = null;
		starOnRoot = null;
		starOffRoot = null;
		upgradeActionButton = null;
		resetActionButton = null;
		salvageActionButton = null;
		unequipActionButton = null;
		addQuantityButton = null;
		minusQuantityButton = null;
	}

	/// <summary>
	/// Each reference is searched for only when unset, so inspector values win in the fallback
	/// path. The core image uses "ManaCore", or "PrimalCore" when that is missing. Font sizes are
	/// captured right after the texts are found, before any text is assigned.
	/// </summary>
	private void BindDetailControls()
	{
		if (manaCoreDetailsRoot == null)
		{
			GameObject detailsSearchRoot = manaGroupRightRoot != null ? manaGroupRightRoot : forgePanel;
			manaCoreDetailsRoot = FindChildByName(detailsSearchRoot, "ManaCoreNode");
		}
		if (manaTierPanelRoot == null)
		{
			GameObject tierSearchRoot = manaGroupRightRoot != null ? manaGroupRightRoot : forgePanel;
			manaTierPanelRoot = FindChildByName(tierSearchRoot, "ManaTierPanel");
		}
		if (manaCoreDetailsRoot == null)
		{
			return;
		}
		if (rankBorderImage == null)
		{
			GameObject rankBorderObject = FindChildByName(manaCoreDetailsRoot, "Frame");
			rankBorderImage = rankBorderObject != null ? rankBorderObject.GetComponent<Image>() : null;
		}
		if (manaCoreImage == null)
		{
			GameObject manaCoreObject = FindChildByName(manaCoreDetailsRoot, "ManaCore");
			if (manaCoreObject == null)
			{
				manaCoreObject = FindChildByName(manaCoreDetailsRoot, "PrimalCore");
			}
			manaCoreImage = manaCoreObject != null ? manaCoreObject.GetComponent<Image>() : null;
		}
		if (manaCoreNameText == null)
		{
			GameObject nameObject = FindChildByName(manaCoreDetailsRoot, "Name");
			manaCoreNameText = nameObject != null ? nameObject.GetComponent<TextMeshProUGUI>() : null;
		}
		if (manaCoreGradeRoot == null)
		{
			manaCoreGradeRoot = FindChildByName(manaCoreDetailsRoot, "Grade");
		}
		if (manaCoreGradeText == null)
		{
			GameObject gradeTextObject = FindChildByName(manaCoreGradeRoot != null ? manaCoreGradeRoot : manaCoreDetailsRoot, "TextGrade");
			manaCoreGradeText = gradeTextObject != null ? gradeTextObject.GetComponent<TextMeshProUGUI>() : null;
		}

		CaptureSelectedManaCoreTextSceneSizes();

		if (manaChargeTierBadgeText == null)
		{
			GameObject chargeTierObject = FindChildByName(manaCoreDetailsRoot, "Text_ChargeTiers");
			manaChargeTierBadgeText = chargeTierObject != null ? chargeTierObject.GetComponent<TextMeshProUGUI>() : null;
		}
		if (manaActiveTierBadgeText == null)
		{
			GameObject activeTierObject = FindChildByName(manaCoreDetailsRoot, "Text_ActiveTiers");
			manaActiveTierBadgeText = activeTierObject != null ? activeTierObject.GetComponent<TextMeshProUGUI>() : null;
		}
		if (manaColorBadgeText == null)
		{
			GameObject manaColorObject = FindChildByName(manaCoreDetailsRoot, "Text_ManaColor");
			manaColorBadgeText = manaColorObject != null ? manaColorObject.GetComponent<TextMeshProUGUI>() : null;
		}
		// Records the scene sprite and layout of the "Mana" icon before any sprite swap, then
		// collects the typed icon roots under the same badge.
		GameObject colorIconRoot = FindChildByName(manaCoreDetailsRoot, "Badge_ManaColor");
		if (colorIconRoot != null)
		{
			GameObject currentColorIconObject = FindChildByName(colorIconRoot, "Mana");
			manaColorIconImage = currentColorIconObject != null ? currentColorIconObject.GetComponent<Image>() : null;
			CaptureManaColorIconSceneVisual();
			AddManaTypeIconRoot(colorIconRoot, "Prism");
			AddManaTypeIconRoot(colorIconRoot, "Star");
			AddManaTypeIconRoot(colorIconRoot, "Sun");
			AddManaTypeIconRoot(colorIconRoot, "Moon");
		}
		if (favouriteButtonRoot == null)
		{
			favouriteButtonRoot = FindChildByName(manaCoreDetailsRoot, "FavouriteButton");
		}
	}

	private void CaptureSelectedManaCoreTextSceneSizes()
	{
		CapTextAutoSizeAtSceneSize(manaCoreNameText, ref manaCoreNameAutoSizeMax);
		CapTextAutoSizeAtSceneSize(manaCoreGradeText, ref manaCoreGradeAutoSizeMax);
	}

	/// <summary>
	/// When the image has no RectTransform, the layout flag stays false and
	/// RestoreManaColorIconSceneLayout does nothing.
	/// </summary>
	private void CaptureManaColorIconSceneVisual()
	{
		if (manaColorIconImage == null)
		{
			return;
		}

		manaColorIconSceneSprite = manaColorIconImage.sprite;
		RectTransform iconRect = manaColorIconImage.rectTransform;
		if (iconRect == null)
		{
			hasManaColorIconSceneLayout = false;
			return;
		}

		manaColorIconSceneSizeDelta = iconRect.sizeDelta;
		manaColorIconSceneLocalScale = iconRect.localScale;
		hasManaColorIconSceneLayout = true;
	}

	private void RestoreManaColorIconSceneLayout()
	{
		if (!hasManaColorIconSceneLayout || manaColorIconImage == null)
		{
			return;
		}

		RectTransform iconRect = manaColorIconImage.rectTransform;
		if (iconRect == null)
		{
			return;
		}

		iconRect.sizeDelta = manaColorIconSceneSizeDelta;
		iconRect.localScale = manaColorIconSceneLocalScale;
	}

	/// <summary>
	/// Duplicates are skipped, and a missing child adds nothing. The root names match the keys from
	/// GetSelectedManaTypeIconKey.
	/// </summary>
	private void AddManaTypeIconRoot(GameObject colorIconRoot, string iconName)
	{
		if (colorIconRoot == null || manaColorIconRoots == null)
		{
			return;
		}
		GameObject iconObject = FindChildByName(colorIconRoot, iconName);
		if (iconObject != null && !manaColorIconRoots.Contains(iconObject))
		{
			manaColorIconRoots.Add(iconObject);
		}
	}

	/// <summary>
	/// Looks up "Mana Tier 1" to "Mana Tier 4". A missing tier is skipped, which moves later tiers
	/// down one index; with tier 2 missing, index 1 is tier 3. Each found row adds exactly one
	/// entry, possibly null, to every parallel list, so the lists stay index-aligned. A missing
	/// text records white as its default color.
	/// </summary>
	private void BindEffectRowControls()
	{
		if (manaTierPanelRoot == null)
		{
			return;
		}
		effectRoots = new List<GameObject>();
		effectTypeImages = new List<Image>();
		effectChargeTexts = new List<TextMeshProUGUI>();
		effectThresholdTexts = new List<TextMeshProUGUI>();
		effectTexts = new List<TextMeshProUGUI>();
		effectChargeDefaultColors = new List<Color>();
		effectThresholdDefaultColors = new List<Color>();
		effectDefaultColors = new List<Color>();
		for (int tier = 1; tier <= 4; tier++)
		{
			GameObject effectRoot = FindChildByName(manaTierPanelRoot, "Mana Tier " + tier);
			if (effectRoot == null)
			{
				continue;
			}
			effectRoots.Add(effectRoot);
			GameObject typeObject = FindChildByName(effectRoot, "Mana");
			if (typeObject == null)
			{
				typeObject = FindChildByName(effectRoot, "EffectIcon");
			}
			effectTypeImages.Add(typeObject != null ? typeObject.GetComponent<Image>() : null);
			GameObject chargeTextObject = FindChildByName(effectRoot, "ChargeText");
			TextMeshProUGUI chargeText = chargeTextObject != null ? chargeTextObject.GetComponent<TextMeshProUGUI>() : null;
			effectChargeTexts.Add(chargeText);
			effectChargeDefaultColors.Add(chargeText != null ? chargeText.color : Color.white);
			GameObject thresholdObject = FindChildByName(effectRoot, "ThresholdMin");
			TextMeshProUGUI thresholdText = thresholdObject != null ? thresholdObject.GetComponent<TextMeshProUGUI>() : null;
			effectThresholdTexts.Add(thresholdText);
			effectThresholdDefaultColors.Add(thresholdText != null ? thresholdText.color : Color.white);
			GameObject factorObject = FindChildByName(effectRoot, "BaseFactor");
			TextMeshProUGUI factorText = factorObject != null ? factorObject.GetComponent<TextMeshProUGUI>() : null;
			effectTexts.Add(factorText);
			effectDefaultColors.Add(factorText != null ? factorText.color : Color.white);
		}
	}

	/// <summary>
	/// Binding stops when there is no manage group. The four action buttons are wired through
	/// BindButton, so listeners set in the inspector are not doubled.
	/// </summary>
	private void BindActionControls()
	{
		if (manageButtonRoot == null)
		{
			return;
		}
		upgradeButtonRoot = FindChildByName(manageButtonRoot, "Button_Upgrade");
		resetButtons = FindChildByName(manageButtonRoot, "Button_Reset");
		salvageButtons = FindChildByName(manageButtonRoot, "Button_Salvage");
		unequipButton = FindChildByName(manageButtonRoot, "Button_Unequip");
		quantityCountRoot = FindChildByName(manageButtonRoot, "QuantityCount");
		GameObject upgradeCostObject = FindChildByName(manageButtonRoot, "Text_SlotCount");
		upgradeCostText = upgradeCostObject != null ? upgradeCostObject.GetComponent<TextMeshProUGUI>() : null;
		GameObject resetReturnObject = resetButtons != null ? FindChildByName(resetButtons, "ResetGain") : null;
		resetReturnText = resetReturnObject != null ? resetReturnObject.GetComponent<TextMeshProUGUI>() : null;
		GameObject salvageReturnObject = salvageButtons != null ? FindChildByName(salvageButtons, "SalvageGain") : null;
		salvageReturnText = salvageReturnObject != null ? salvageReturnObject.GetComponent<TextMeshProUGUI>() : null;
		GameObject upgradeQuantityTextObject = quantityCountRoot != null ? FindChildByName(quantityCountRoot, "Text_Qty") : null;
		upgradeQuantityText = upgradeQuantityTextObject != null ? upgradeQuantityTextObject.GetComponent<TextMeshProUGUI>() : null;
		GameObject upgradeActionTextObject = upgradeButtonRoot != null ? FindChildByName(upgradeButtonRoot, "Text_Upgrade") : null;
		upgradeActionText = upgradeActionTextObject != null ? upgradeActionTextObject.GetComponent<TextMeshProUGUI>() : upgradeButtonRoot != null ? upgradeButtonRoot.GetComponentInChildren<TextMeshProUGUI>(true) : null;
		upgradeButtonGroup = upgradeButtonRoot != null ? upgradeButtonRoot.GetComponent<CanvasGroup>() : null;
		resetButtonGroup = resetButtons != null ? resetButtons.GetComponent<CanvasGroup>() : null;
		salvageButtonGroup = salvageButtons != null ? salvageButtons.GetComponent<CanvasGroup>() : null;
		upgradeActionButton = GetPrimaryButton(upgradeButtonRoot);
		resetActionButton = GetPrimaryButton(resetButtons);
		salvageActionButton = GetPrimaryButton(salvageButtons);
		unequipActionButton = GetPrimaryButton(unequipButton);
		BindButton(upgradeActionButton, UpgradeItem, "UpgradeItem");
		BindButton(resetActionButton, ResetItem, "ResetItem");
		BindButton(salvageActionButton, SalvageItem, "SalvageItem");
		BindButton(unequipActionButton, AttemptRemoveEquip, "AttemptRemoveEquip");
	}

	/// <summary>
	/// Buttons are told apart by horizontal position: the leftmost becomes minus and the rightmost
	/// plus. For example, buttons at x -80 and 80 give minus at -80. A button without a
	/// RectTransform uses its array index as its position. With only one button it becomes minus,
	/// and add stays unset.
	/// </summary>
	private void BindQuantityButtons()
	{
		Button[] quantityButtons = quantityCountRoot.GetComponentsInChildren<Button>(true);
		if (quantityButtons == null || quantityButtons.Length == 0)
		{
			return;
		}
		Button minusButton = null;
		Button plusButton = null;
		float minX = float.MaxValue;
		float maxX = float.MinValue;
		for (int index = 0; index < quantityButtons.Length; index++)
		{
			RectTransform rectTransform = quantityButtons[index].GetComponent<RectTransform>();
			float x = rectTransform != null ? rectTransform.anchoredPosition.x : index;
			if (x < minX)
			{
				minX = x;
				minusButton = quantityButtons[index];
			}
			if (x > maxX)
			{
				maxX = x;
				plusButton = quantityButtons[index];
			}
		}
		minusQuantityButton = minusButton;
		addQuantityButton = plusButton != minusButton ? plusButton : null;
		if (minusQuantityButton != null && minusQuantityButtonGroup == null)
		{
			minusQuantityButtonGroup = minusQuantityButton.GetComponent<CanvasGroup>();
		}
		if (addQuantityButton != null && addQuantityButtonGroup == null)
		{
			addQuantityButtonGroup = addQuantityButton.GetComponent<CanvasGroup>();
		}
		BindButton(minusQuantityButton, delegate { MinusQuantity(1); }, "MinusQuantity");
		BindButton(addQuantityButton, delegate { AddQuantity(1); }, "AddQuantity");
	}

	/// <summary>
	/// Uses a Button on the root itself, or else the first Button among its children, including
	/// inactive ones.
	/// </summary>
	private Button GetPrimaryButton(GameObject rootObject)
	{
		if (rootObject == null)
		{
			return null;
		}
		Button rootButton = rootObject.GetComponent<Button>();
		if (rootButton != null)
		{
			return rootButton;
		}
		return rootObject.GetComponentInChildren<Button>(true);
	}

	/// <summary>
	/// If the inspector already has a persistent listener for this controller and method, it is
	/// kept and nothing is added. Every other persistent listener is switched off, and runtime
	/// listeners are removed. Either way the click runs the action exactly once from this
	/// controller.
	/// </summary>
	private void BindButton(Button button, UnityEngine.Events.UnityAction action, string methodName)
	{
		if (button == null || action == null)
		{
			return;
		}
		bool hasExpectedPersistentListener = HasPersistentButtonListener(button, this, methodName);
		DisableUnexpectedPersistentButtonListeners(button, this, methodName);
		button.onClick.RemoveAllListeners();
		if (!hasExpectedPersistentListener)
		{
			button.onClick.AddListener(action);
		}
	}

	/// <summary>
	/// Matches on both the target object and the method name.
	/// </summary>
	private bool HasPersistentButtonListener(Button button, Object target, string methodName)
	{
		if (button == null)
		{
			return false;
		}
		int persistentEventCount = button.onClick.GetPersistentEventCount();
		for (int index = 0; index < persistentEventCount; index++)
		{
			if (button.onClick.GetPersistentTarget(index) == target && string.Equals(button.onClick.GetPersistentMethodName(index), methodName))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Turns off every persistent listener except the one that matches this target and method name.
	/// </summary>
	private void DisableUnexpectedPersistentButtonListeners(Button button, Object target, string methodName)
	{
		if (button == null)
		{
			return;
		}
		int persistentEventCount = button.onClick.GetPersistentEventCount();
		for (int index = 0; index < persistentEventCount; index++)
		{
			if (button.onClick.GetPersistentTarget(index) != target || !string.Equals(button.onClick.GetPersistentMethodName(index), methodName))
			{
				button.onClick.SetPersistentListenerState(index, UnityEventCallState.Off);
			}
		}
	}

	/// <summary>
	/// The search covers the root and all descendants, including inactive ones. It returns the
	/// first exact, case-sensitive name match in GetComponentsInChildren order, so a duplicate name
	/// deeper in the tree can shadow the intended object.
	/// </summary>
	private GameObject FindChildByName(GameObject rootObject, string objectName)
	{
		if (rootObject == null || string.IsNullOrEmpty(objectName))
		{
			return null;
		}
		Transform[] children = rootObject.GetComponentsInChildren<Transform>(true);
		for (int index = 0; index < children.Length; index++)
		{
			if (children[index].name.Equals(objectName))
			{
				return children[index].gameObject;
			}
		}
		return null;
	}
}
