/*
 * Runs a forge screen for primal cores. It loads the session's cores, narrows them by effect, tier
 * and grade, and shows them in a virtualized grid. The player can select one core to upgrade,
 * reset, salvage alone or in a batch, disenchant, favourite or unequip. A selection comes from a
 * grid cell or from a remembered account item and goes through SelectPrimal, which fills the
 * details panel and calls RefreshButton to work out costs and which action buttons appear. Each
 * server mutation first asks the lobby to begin an inline request under one shared key and returns
 * if that is refused. Its response handler ends that request and asks the lobby to refresh the
 * affected UI scopes.
 */
using System.Linq;
using DarkTonic.MasterAudio;
using TMPro;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class PrimalForgeController : MonoBehaviour
{
	/// <summary>
	/// Backing list for the grid: the filtered, sorted cores followed by EXTRA_QUANTITY null
	/// entries that render as empty cells. Grid indices map directly onto positions in this list.
	/// </summary>
	private readonly List<PrimalCoreObj> displayedPrimalList = new List<PrimalCoreObj>();
	/// <summary>
	/// Shared by every mutation here (upgrade, reset, salvage, salvage all, disenchant, unequip)
	/// for both TryBeginInlineRequest and EndInlineRequest. Each success and failure path ends it
	/// under this same key.
	/// </summary>
	private const string PrimalForgeMutationRequestKey = "primal-forge.mutation";
	/// <summary>
	/// Object name searched for under manageButtonRoot and then under forgePanel when the
	/// disenchantButton field is not assigned.
	/// </summary>
	private const string DISENCHANT_BUTTON_NAME = "Button_Disenchant";

	
	public GameObject forgePanel;
	public AxieLobbyController lobbyController;
	public ObtainedController obtainedController;
	public ConfirmationController confirmationController;
	public InfoPanelController infoPanelController;

	public PrimalEnchantController primalEnchantController;
	
	/// <summary>
	/// Cell controllers that BindPrimalCell has seen, with no duplicates. RemoveAllNodes replaces
	/// it with a fresh list.
	/// </summary>
	public List<PrimalForgeNodeController> primalForgeNodeControllers;
	/// <summary>
	/// Favourite-helper-sorted copy of the session list, set by ReloadAllPrimalList. Filtering does
	/// not read it; FilterPrimalInventoryList fetches the session list again.
	/// </summary>
	public List<PrimalCoreObj> primalCoreList;
	/// <summary>
	/// Narrowed in place by the three filter passes, then sorted and copied into
	/// displayedPrimalList.
	/// </summary>
	public List<PrimalCoreObj> filteredPrimalList;
	/// <summary>
	/// Found or added on the content root by GetPrimalGridView on first use.
	/// </summary>
	private VirtualizedGridView primalGridView;
	
	/// <summary>
	/// Currently selected core, or null. RefreshButton, UpgradePrimal, ResetItem, AddQuantity and
	/// the salvage and reset handlers dereference it without a null check, so they should only be
	/// reached while a core is selected.
	/// </summary>
	public PrimalCoreObj selectedPrimalCoreRef;
	/// <summary>
	/// Remembered item to reselect after a reload. ReloadAllPrimalList hands it to
	/// SelectStickyPrimal, which clears it only when a displayed core matches its id.
	/// </summary>
	public AccountItemObj upgradedAccountItemRef;
	/// <summary>
	/// Item whose unequip request is in flight. The response handler reads it and sets it back to
	/// null on both success and failure.
	/// </summary>
	private AccountItemObj pendingUnequipItemRef;
	
	/// <summary>
	/// Indices into the filter arrays from AxieDatabaseHelper. The tier and grade passes skip
	/// filtering at index 0. The effect pass skips when the value at its index is
	/// PrimalEffectType.None.
	/// </summary>
	public int filterPrimalEffectIndex = 0;
	public int filterTierIndex = 0;
	public int filterGradeIndex = 0;
	public GameObject enchantButton;
	public GameObject disenchantButton;
	public GameObject unequipButton;


	public TextMeshProUGUI primalEffectFilterText;
	public TextMeshProUGUI tierFilterText;
	public TextMeshProUGUI gradeFilterText;

	public GameObject primalInventoryPanel;
	public GameObject primalDetailsPanel;
	public GameObject forgePrimalListContentRoot;

	public ScrollRect scrollRect;
	public LayoutGroup layoutGroup;
	public ContentSizeFitter contentSizeFitter;
	
	public Image rankBorderImage;
	public Image primalImage;
	public TextMeshProUGUI primalNameText;
	public TextMeshProUGUI primalGradeText;
	/// <summary>
	/// Parallel lists indexed by effect position: SelectPrimal writes effect i into entry i of each
	/// list, so each needs at least as many entries as a core has effects.
	/// </summary>
	public List<GameObject> primalCoreEffectRoots;
	public List<Image> effectTypeImages;
	public List<TextMeshProUGUI> primalCoreFactorTexts;

	public Image enchantTypeImage;
	public TextMeshProUGUI enchantFactorText;
	public GameObject enchantRoot;
	public GameObject favouriteButtonRoot;
	public GameObject starOnRoot;
	public GameObject starOffRoot;


	public GameObject manageButtonRoot;
	public GameObject upgradeButtonRoot;
	public TextMeshProUGUI upgradeQuantityText;
	public TextMeshProUGUI upgradeCostText;
	public GameObject resetButtons;
	public GameObject salvageButtons;
	public GameObject salvageAllButtons;
	public GameObject salvageXButton;
	public TextMeshProUGUI resetReturnText;
	public TextMeshProUGUI salvageReturnText;
	public TextMeshProUGUI salvageAllActionText;
	public TextMeshProUGUI salvageAllReturnText;
	public TextMeshProUGUI salvageXPrimalDustText;
	public TextMeshProUGUI salvageXPrimeCrystalText;
	public Image salvageXPrimeCrystalImage;
	
	/// <summary>
	/// RefreshButton dims these to alpha 0.5 and makes them non-interactable when an action is
	/// unavailable, and sets alpha 1 and interactable when it is available.
	/// </summary>
	public CanvasGroup addQuantityButtonGroup;
	public CanvasGroup minusQuantityButtonGroup;
	public CanvasGroup upgradeButtonGroup;
	public CanvasGroup salvageButtonGroup;
	public CanvasGroup resetButtonGroup;


	// Upgrade
	public int upgradeQuantity = 1;
	

	/// <summary>
	/// When true, the next InitializeForge keeps the current filter indices and then clears the
	/// flag, so it protects only one call. The failed upgrade and disenchant branches set it.
	/// </summary>
	public bool noRefreshFilter = false;

	// Salvage
	public int totalPrimalDustRequired;
	/// <summary>
	/// Set by RefreshButton: reset return from the current grade, single-salvage return from the
	/// core's base data.
	/// </summary>
	public int resetPrimalDustReturn;
	public int salvagePrimalDustReturn;
	/// <summary>
	/// Sum of salvageDustQuantity over the salvage-all batch. RefreshButton recomputes it only when
	/// the batch has more than one core; otherwise it keeps its previous value.
	/// </summary>
	public int totalSalvageAllPrimalDustReturn;
	/// <summary>
	/// Batch sent by SalvageAllItem, kept so the response handler can count it and remove each item
	/// from the session.
	/// </summary>
	public List<PrimalCoreObj> salvageAllPrimalList;

	/// <summary>
	/// Empty trailing cells added after the real cores. For example, 12 matching cores give a grid
	/// of 52 items.
	/// </summary>
	public static int EXTRA_QUANTITY = 40;
	/// <summary>
	/// Cap on a salvage-all batch: with 130 eligible cores, only the first 100 in the helper's
	/// order are sent.
	/// </summary>
	public static int MAX_SALVAGE_QUANTITY = 100;

	public GameObject primalNodePrefab;

	/// <summary>
	/// Stores the selected core's account item as the item to reselect, or null when nothing is
	/// selected, so the next ReloadAllPrimalList selects it again.
	/// </summary>
	public void SaveStickyItem()
	{
		upgradedAccountItemRef = selectedPrimalCoreRef != null ? selectedPrimalCoreRef.accountItemObj : null;
	}

	/// <summary>
	/// The remembered item is set before InitializeForge because its ReloadAllPrimalList reads
	/// upgradedAccountItemRef to choose what to select.
	/// </summary>
	public void DisplayDirectPrimal(AccountItemObj stickyAccountItem)
	{
		upgradedAccountItemRef = stickyAccountItem;
		InitializeForge();
		DisplayForgePanel();
	}
	
	/// <summary>
	/// A dirty forge scope is refreshed before showing. The manage buttons are hidden when nothing
	/// is selected. Visible cells are rebound afterwards so the selection highlights match the
	/// current selection.
	/// </summary>
	public void DisplayForgePanel()
	{
		DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("ButtonClick");
		if (lobbyController.HasDirtyScope(LobbyUiScope.Forge))
		{
			lobbyController.RefreshUi(LobbyUiScope.Forge, true);
		}
		if (selectedPrimalCoreRef == null)
		{
			manageButtonRoot.SetActive(false);
		}
		LobbyUiTransitionUtility.Show(forgePanel);
		RefreshVisiblePrimalNodes();
	}

	public void CloseForgePanel()
	{
		DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("ButtonClick");
		HideForgePanel();
	}

	public void HideForgePanel()
	{
		LobbyUiTransitionUtility.Hide(forgePanel);
	}

	/// <summary>
	/// Filter indices return to 0 unless noRefreshFilter is set. RefreshFilterText runs before the
	/// reload so the labels match the indices the filter passes will use.
	/// </summary>
	public void InitializeForge()
	{
		if (!noRefreshFilter)
		{
			filterPrimalEffectIndex = 0;
			filterTierIndex = 0;
			filterGradeIndex = 0;
		}

		noRefreshFilter = false;
		
		RefreshFilterText();
		
		ReloadAllPrimalList();
	}

	/// <summary>
	/// Empties the grid and the backing list and drops the selection and its details panel.
	/// upgradedAccountItemRef is left untouched, so a remembered item survives this.
	/// </summary>
	public void RemoveAllNodes()
	{
		GetPrimalGridView().ClearItems(false);
		displayedPrimalList.Clear();
		selectedPrimalCoreRef = null;
		primalForgeNodeControllers = new List<PrimalForgeNodeController>();
		primalDetailsPanel.SetActive(false);
	}

	public void ReloadAllPrimalList()
	{
		// Held in a local across RemoveAllNodes and filtering, then passed to SelectStickyPrimal
		// once the grid is rebuilt.
		AccountItemObj stickyAccountItem = upgradedAccountItemRef;
		RemoveAllNodes();
		primalCoreList = PrimalCoreFavouriteHelper.SortForUi(AxieSessionHelper.GetPrimalCoreList());
		FilterPrimalInventoryList();
		// If the remembered item is not among the filtered cores, nothing is selected and
		// upgradedAccountItemRef stays set for a later reload.
		SelectStickyPrimal(stickyAccountItem);
	}

	public void FilterPrimalInventoryList()
	{
		// Starts from the session's current list, so each refilter reflects session changes made
		// by mutation handlers.
		filteredPrimalList = AxieSessionHelper.GetPrimalCoreList();
		FilterPrimalList();
		// Sorting happens after the three passes, so filtering never sees the sorted order.
		filteredPrimalList = PrimalCoreFavouriteHelper.SortForUi(filteredPrimalList);
		displayedPrimalList.Clear();
		displayedPrimalList.AddRange(filteredPrimalList);
		for (int i = 0; i < EXTRA_QUANTITY; i++)
		{
			displayedPrimalList.Add(null);
		}
		// The grid count includes the padding. With 0 matching cores the grid still shows 40 empty
		// cells.
		GetPrimalGridView().SetItemCount(displayedPrimalList.Count, true);
	}

	/// <summary>
	/// Clears the selection before refreshing cells so no cell keeps its highlight. HideDetails
	/// then refreshes the favourite and action buttons for the empty selection.
	/// </summary>
	public void DeselectAllNodes()
	{
		selectedPrimalCoreRef = null;
		RefreshVisiblePrimalNodes();
		manageButtonRoot.SetActive(false);
		HideDetails();
	}

	public void ForceScrollRectMin()
	{
		GetPrimalGridView().ScrollToStart();
	}

	/// <summary>
	/// Initialize runs on every access, not only when the component is created, so each caller gets
	/// a grid wired to BindPrimalCell and ClearPrimalCell with this controller's scroll rect and
	/// prefab.
	/// </summary>
	VirtualizedGridView GetPrimalGridView()
	{
		if (primalGridView == null)
		{
			primalGridView = forgePrimalListContentRoot.GetComponent<VirtualizedGridView>();
			if (primalGridView == null)
			{
				primalGridView = forgePrimalListContentRoot.AddComponent<VirtualizedGridView>();
			}
		}
		primalGridView.Initialize(
			scrollRect,
			forgePrimalListContentRoot,
			primalNodePrefab,
			BindPrimalCell,
			null,
			ClearPrimalCell,
			-1
		);
		return primalGridView;
	}

	/// <summary>
	/// Indices outside the list and padding entries bind null, which gives an empty cell. Selection
	/// is recomputed on every bind, so a recycled cell does not keep a highlight from the core it
	/// showed before.
	/// </summary>
	void BindPrimalCell(GameObject cell, int index)
	{
		PrimalForgeNodeController controller = cell.GetComponent<PrimalForgeNodeController>();
		PrimalCoreObj primalCore = index >= 0 && index < displayedPrimalList.Count ? displayedPrimalList[index] : null;
		controller.SetPrimal(this, primalCore);
		controller.SetSelected(IsSelectedPrimal(primalCore));
		if (!primalForgeNodeControllers.Contains(controller))
		{
			primalForgeNodeControllers.Add(controller);
		}
	}

	/// <summary>
	/// Recycled cells are bound to null so a cell leaving view stops referring to its core.
	/// </summary>
	void ClearPrimalCell(GameObject cell)
	{
		cell.GetComponent<PrimalForgeNodeController>().SetPrimal(this, null);
	}

	void RefreshVisiblePrimalNodes()
	{
		if (primalGridView != null)
		{
			primalGridView.RefreshAllVisibleCells();
		}
	}

	/// <summary>
	/// Compares account item ids rather than object references, so a core object rebuilt by a
	/// reload still matches the selection. Any null along the way gives false.
	/// </summary>
	bool IsSelectedPrimal(PrimalCoreObj primalCore)
	{
		return primalCore != null && primalCore.accountItemObj != null && selectedPrimalCoreRef != null && selectedPrimalCoreRef.accountItemObj != null && primalCore.accountItemObj.id.Equals(selectedPrimalCoreRef.accountItemObj.id);
	}
	
	/// <summary>
	/// Finds the first displayed core with the same account item id. For example, a match at index
	/// 7 clears the remembered item, scrolls the grid to index 7 and selects that core. With no
	/// match nothing changes.
	/// </summary>
	void SelectStickyPrimal(AccountItemObj stickyAccountItem)
	{
		if (stickyAccountItem == null)
		{
			return;
		}
		
		for (int i = 0; i < displayedPrimalList.Count; i++) {
			PrimalCoreObj primalCoreRef = displayedPrimalList[i];
			if (primalCoreRef != null && primalCoreRef.accountItemObj != null && primalCoreRef.accountItemObj.id.Equals(stickyAccountItem.id)) {
				upgradedAccountItemRef = null;
				GetPrimalGridView().ScrollToIndex(i);
				SelectPrimal(primalCoreRef);
				return;
			}
		}
	}

	/// <summary>
	/// Guidance target: the first upgradeable core from the top of the grid.
	/// </summary>
	public RectTransform GetGuidanceUpgradeablePrimalTarget()
	{
		return GetGuidancePrimalTarget(IsGuidanceUpgradeablePrimal);
	}

	/// <summary>
	/// Guidance target: salvageable cores are searched from the end of the list, so the last
	/// matching core is chosen.
	/// </summary>
	public RectTransform GetGuidanceSalvageablePrimalTarget()
	{
		return GetGuidancePrimalTarget(IsGuidanceSalvageablePrimal, true);
	}

	/// <summary>
	/// Prefers the upgrade button group's rect while it is active in the hierarchy, and otherwise
	/// falls back to upgradeButtonRoot's rect, which is null when that root is unassigned.
	/// </summary>
	public RectTransform GetGuidanceUpgradeButtonTarget()
	{
		if (upgradeButtonGroup != null && upgradeButtonGroup.gameObject.activeInHierarchy)
		{
			return upgradeButtonGroup.GetComponent<RectTransform>();
		}
		return GetRect(upgradeButtonRoot);
	}

	/// <summary>
	/// The standard salvage buttons come first, then the alternate salvageX button. Null means
	/// neither is active, for example when the selected core is in use and RefreshButton hid both.
	/// </summary>
	public RectTransform GetGuidanceSalvageButtonTarget()
	{
		if (salvageButtons != null && salvageButtons.activeInHierarchy)
		{
			return GetRect(salvageButtons);
		}
		if (salvageXButton != null && salvageXButton.activeInHierarchy)
		{
			return GetRect(salvageXButton);
		}
		return null;
	}

	RectTransform GetGuidancePrimalTarget(System.Predicate<PrimalCoreObj> predicate)
	{
		return GetGuidancePrimalTarget(predicate, false);
	}

	/// <summary>
	/// Walks the list forwards or backwards. With preferLast and 52 entries, i runs from 51 down to
	/// 0. Padding nulls are passed to the predicate, and both predicates here reject null. Returns
	/// null when no entry matches or the matching cell cannot be found among visible cells after
	/// scrolling.
	/// </summary>
	RectTransform GetGuidancePrimalTarget(System.Predicate<PrimalCoreObj> predicate, bool preferLast)
	{
		if (predicate == null)
		{
			return null;
		}

		int displayIndex = -1;
		PrimalCoreObj targetPrimal = null;
		int start = preferLast ? displayedPrimalList.Count - 1 : 0;
		int end = preferLast ? -1 : displayedPrimalList.Count;
		int step = preferLast ? -1 : 1;
		for (int i = start; i != end; i += step)
		{
			PrimalCoreObj primalCore = displayedPrimalList[i];
			if (!predicate(primalCore))
			{
				continue;
			}
			displayIndex = i;
			targetPrimal = primalCore;
			break;
		}

		if (displayIndex < 0 || targetPrimal == null || targetPrimal.accountItemObj == null)
		{
			return null;
		}

		// The grid is virtualized, so the target is scrolled into view first to make sure a cell
		// exists for that index before the visible cells are searched.
		GetPrimalGridView().ScrollToIndex(displayIndex);
		PrimalForgeNodeController targetNode = null;
		// Both the index and the account item id must match, so a cell at that index that is bound
		// to a different core is not returned.
		GetPrimalGridView().ForEachVisibleCell((cell, visibleIndex) =>
		{
			if (visibleIndex != displayIndex || targetNode != null)
			{
				return;
			}
			PrimalForgeNodeController controller = cell.GetComponent<PrimalForgeNodeController>();
			if (controller != null
				&& controller.primalCoreRef != null
				&& controller.primalCoreRef.accountItemObj != null
				&& controller.primalCoreRef.accountItemObj.id.Equals(targetPrimal.accountItemObj.id))
			{
				targetNode = controller;
			}
		});
		if (targetNode == null)
		{
			return null;
		}
		// The node's primalGroup rect is preferred while active, and otherwise the whole node's
		// rect.
		if (targetNode.primalGroup != null && targetNode.primalGroup.gameObject.activeInHierarchy)
		{
			return targetNode.primalGroup.GetComponent<RectTransform>();
		}
		return targetNode.GetComponent<RectTransform>();
	}

	/// <summary>
	/// Upgradeable for guidance: owned, not on sale, and below the maximum grade from the database
	/// helper.
	/// </summary>
	bool IsGuidanceUpgradeablePrimal(PrimalCoreObj primalCore)
	{
		return primalCore != null
			&& primalCore.accountItemObj != null
			&& !primalCore.accountItemObj.IsOnSale()
			&& primalCore.grade < AxieDatabaseHelper.GetMaxPrimalGrade();
	}

	/// <summary>
	/// Salvageable for guidance: owned, not on sale, grade 0, not used by a team, not favourited
	/// and not enchanted.
	/// </summary>
	bool IsGuidanceSalvageablePrimal(PrimalCoreObj primalCore)
	{
		return primalCore != null
			&& primalCore.accountItemObj != null
			&& !primalCore.accountItemObj.IsOnSale()
			&& primalCore.grade == 0
			&& !AxieSessionHelper.IsPrimalCoreBeingUsed(primalCore.accountItemObj.id)
			&& !PrimalCoreFavouriteHelper.IsFavourite(primalCore.accountItemObj.id)
			&& !HasPrimalEnchant(primalCore);
	}

	RectTransform GetRect(GameObject target)
	{
		return target != null ? target.GetComponent<RectTransform>() : null;
	}

	/// <summary>
	/// When the UI event system reports the disenchant button as the currently selected object,
	/// this handler starts the disenchant confirmation instead of opening the enchant panel.
	/// </summary>
	public void DisplayPrimalEnchant()
	{
		GameObject disenchant = GetDisenchantButton();
		if (EventSystem.current != null && disenchant != null && EventSystem.current.currentSelectedGameObject == disenchant)
		{
			InitiateDisenchantItem();
			return;
		}
		if (selectedPrimalCoreRef != null)
		{
			primalEnchantController.DisplayDirectPrimal(selectedPrimalCoreRef);
		}
	}

	public void RefreshPrimalEnchant()
	{
		if (selectedPrimalCoreRef != null)
		{
			primalEnchantController.RefreshDirectPrimal(selectedPrimalCoreRef);
		}
	}

	/// <summary>
	/// The favourite control shows only for a selected core with a non-empty id. The star on and
	/// off objects are always opposite, so with nothing selected the off star is the one set
	/// active. Each object is null-checked, so any of them may be unassigned.
	/// </summary>
	public void RefreshFavouriteButton()
	{
		bool isCoreSelected = selectedPrimalCoreRef != null
			&& selectedPrimalCoreRef.accountItemObj != null
			&& !string.IsNullOrEmpty(selectedPrimalCoreRef.accountItemObj.id);
		if (favouriteButtonRoot != null)
		{
			favouriteButtonRoot.SetActive(isCoreSelected);
		}

		bool isFavourite = isCoreSelected && PrimalCoreFavouriteHelper.IsFavourite(selectedPrimalCoreRef.accountItemObj.id);
		if (starOnRoot != null)
		{
			starOnRoot.SetActive(isFavourite);
		}
		if (starOffRoot != null)
		{
			starOffRoot.SetActive(!isFavourite);
		}
	}

	bool IsSelectedPrimalFavourite()
	{
		return selectedPrimalCoreRef != null
			&& selectedPrimalCoreRef.accountItemObj != null
			&& PrimalCoreFavouriteHelper.IsFavourite(selectedPrimalCoreRef.accountItemObj.id);
	}

	/// <summary>
	/// Candidates are all raw session cores of the selected core's rank, minus favourites and cores
	/// carrying an Enchant metadata entry. The result is empty when nothing is selected.
	/// </summary>
	List<PrimalCoreObj> GetEligibleSalvageAllPrimalList()
	{
		if (selectedPrimalCoreRef == null || selectedPrimalCoreRef.accountItemObj == null)
		{
			return new List<PrimalCoreObj>();
		}

		List<PrimalCoreObj> nonFavourites = PrimalCoreFavouriteHelper.FilterOutFavourites(
			AxieSessionHelper.GetRawPrimalCoresByRarity(selectedPrimalCoreRef.accountItemObj.ItemBase.rank)
		);
		List<PrimalCoreObj> eligible = new List<PrimalCoreObj>();
		foreach (PrimalCoreObj primalCore in nonFavourites)
		{
			if (!HasPrimalEnchant(primalCore))
			{
				eligible.Add(primalCore);
			}
		}
		return eligible;
	}

	/// <summary>
	/// Caps the batch at MAX_SALVAGE_QUANTITY using GetRange, which keeps the first entries in the
	/// helper's order.
	/// </summary>
	List<PrimalCoreObj> GetEligibleSalvageAllPrimalBatch()
	{
		List<PrimalCoreObj> eligible = GetEligibleSalvageAllPrimalList();
		if (eligible.Count <= MAX_SALVAGE_QUANTITY)
		{
			return eligible;
		}
		return eligible.GetRange(0, MAX_SALVAGE_QUANTITY);
	}

	void DisplayFavouriteSalvageBlockedMessage()
	{
		lobbyController.DisplayMessagePanel("Unavailable", "Favourited primal cores cannot be salvaged.");
	}

	void DisplayEnchantedSalvageBlockedMessage()
	{
		lobbyController.DisplayMessagePanel("Unavailable", "Enchanted primal cores cannot be salvaged.");
	}

	void DisplayFavouriteLimitReachedMessage()
	{
		lobbyController.DisplayMessagePanel(
			"Unavailable",
			"You can only favourite up to " + PrimalCoreFavouriteHelper.GetMaxFavouriteCount() + " primal cores."
		);
	}

	/// <summary>
	/// Looks the button up by name once and caches it in the field, so later calls skip the search.
	/// The search covers manageButtonRoot first and then the whole forge panel.
	/// </summary>
	GameObject GetDisenchantButton()
	{
		if (disenchantButton == null)
		{
			disenchantButton = FindChildByName(manageButtonRoot, DISENCHANT_BUTTON_NAME);
		}
		if (disenchantButton == null)
		{
			disenchantButton = FindChildByName(forgePanel, DISENCHANT_BUTTON_NAME);
		}
		return disenchantButton;
	}

	/// <summary>
	/// Includes the root itself and inactive descendants, because the button may be hidden when it
	/// is looked up. The first exact name match is returned.
	/// </summary>
	GameObject FindChildByName(GameObject rootObject, string objectName)
	{
		if (rootObject == null)
		{
			return null;
		}
		Transform[] transforms = rootObject.GetComponentsInChildren<Transform>(true);
		for (int i = 0; i < transforms.Length; i++)
		{
			if (transforms[i].name.Equals(objectName))
			{
				return transforms[i].gameObject;
			}
		}
		return null;
	}

	/// <summary>
	/// A core counts as enchanted when its metadata has an entry named Enchant. A null core, item
	/// or metadata collection counts as not enchanted.
	/// </summary>
	bool HasPrimalEnchant(PrimalCoreObj primalCore)
	{
		if (primalCore == null || primalCore.accountItemObj == null || primalCore.accountItemObj.ItemMetadatas == null)
		{
			return false;
		}
		return primalCore.accountItemObj.ItemMetadatas.GetMetadataByName(ItemMetadataName.Enchant.ToString()) != null;
	}

	bool HasSelectedPrimalEnchant()
	{
		return HasPrimalEnchant(selectedPrimalCoreRef);
	}

	/// <summary>
	/// The enchant button shows whenever any core is selected, while the disenchant button shows
	/// only for an enchanted selection.
	/// </summary>
	void RefreshManageActionButtons()
	{
		if (enchantButton != null)
		{
			enchantButton.SetActive(selectedPrimalCoreRef != null);
		}

		GameObject disenchant = GetDisenchantButton();
		if (disenchant != null)
		{
			disenchant.SetActive(HasSelectedPrimalEnchant());
		}
	}

	/// <summary>
	/// Forces the canvas update, rebuilds the layout of both button roots and all their ancestors,
	/// then updates again, so buttons RefreshButton just showed or hid are placed correctly in the
	/// same frame.
	/// </summary>
	void RefreshManageButtonLayout()
	{
		Canvas.ForceUpdateCanvases();
		RefreshLayoutHierarchy(upgradeButtonRoot);
		RefreshLayoutHierarchy(manageButtonRoot);
		Canvas.ForceUpdateCanvases();
	}

	/// <summary>
	/// Walks from the given object up to the top of the hierarchy. At each level it runs the layout
	/// group's horizontal pass before its vertical pass, as Unity's layout system requires widths
	/// before heights, then the size fitter, then an immediate rebuild of that RectTransform.
	/// </summary>
	void RefreshLayoutHierarchy(GameObject rootObject)
	{
		if (rootObject == null)
		{
			return;
		}

		Transform current = rootObject.transform;
		while (current != null)
		{
			LayoutGroup layoutGroup = current.GetComponent<LayoutGroup>();
			if (layoutGroup != null)
			{
				layoutGroup.CalculateLayoutInputHorizontal();
				layoutGroup.SetLayoutHorizontal();
				layoutGroup.CalculateLayoutInputVertical();
				layoutGroup.SetLayoutVertical();
			}

			ContentSizeFitter fitter = current.GetComponent<ContentSizeFitter>();
			if (fitter != null)
			{
				fitter.SetLayoutHorizontal();
				fitter.SetLayoutVertical();
			}

			RectTransform rectTransform = current as RectTransform;
			if (rectTransform != null)
			{
				LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
			}

			current = current.parent;
		}
	}

	/// <summary>
	/// Flips the favourite state through the helper, passing the full session list. Any false
	/// result shows the limit message and leaves the list alone. On success the item is remembered
	/// and the list reloaded, so the re-sorted grid still has this core selected.
	/// </summary>
	public void ToggleFavouriteSelectedPrimal()
	{
		DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("ButtonClick");
		if (selectedPrimalCoreRef == null || selectedPrimalCoreRef.accountItemObj == null || string.IsNullOrEmpty(selectedPrimalCoreRef.accountItemObj.id))
		{
			return;
		}

		string accountItemId = selectedPrimalCoreRef.accountItemObj.id;
		bool shouldFavourite = !PrimalCoreFavouriteHelper.IsFavourite(accountItemId);
		bool updated = PrimalCoreFavouriteHelper.TrySetFavourite(accountItemId, shouldFavourite, AxieSessionHelper.GetPrimalCoreList());
		if (!updated)
		{
			DisplayFavouriteLimitReachedMessage();
			RefreshFavouriteButton();
			return;
		}

		RefreshFavouriteButton();
		upgradedAccountItemRef = selectedPrimalCoreRef.accountItemObj;
		ReloadAllPrimalList();
	}

	/// <summary>
	/// Grade is read from the Grade metadata factor, or 0 when that entry is missing, rather than
	/// from selectedPrimalCoreRef.grade. Upgrade is enabled when session dust covers the cost for
	/// upgradeQuantity steps. For example, 300 dust against a cost of 250 shows "300/250" with the
	/// button active.
	/// </summary>
	public void RefreshButton()
	{
		AccountItemObj accountItemObj = selectedPrimalCoreRef.accountItemObj;

		AccountItemMetadataObj gradeMetadata = accountItemObj.ItemMetadatas.GetMetadataByName(ItemMetadataName.Grade.ToString());
		int grade = gradeMetadata != null ? (int) gradeMetadata.factor : 0;
		int maxGrade = AxieDatabaseHelper.GetMaxPrimalGrade();

		int remainingPrimalDustInSession = AxieSessionHelper.GetAccountItemQuantityByType(ItemBaseType.PrimalDust);

		if (grade < maxGrade)
		{
			// Upgrade
			totalPrimalDustRequired = AxieDatabaseHelper.GetPrimalUpgradeTotalDustRequired(grade, upgradeQuantity);

			if (remainingPrimalDustInSession >= totalPrimalDustRequired)
			{
				upgradeButtonGroup.alpha = 1;
				upgradeButtonGroup.interactable = true;
			}
			else
			{
				upgradeButtonGroup.alpha = 0.5f;
				upgradeButtonGroup.interactable = false;
			}

			upgradeCostText.text = remainingPrimalDustInSession + "/" + totalPrimalDustRequired;

			addQuantityButtonGroup.alpha = 1;
			addQuantityButtonGroup.interactable = true;

			minusQuantityButtonGroup.alpha = 1;
			minusQuantityButtonGroup.interactable = true;

			// Shows the grade the core would reach: grade 3 with quantity 2 shows "+5".
			upgradeQuantityText.text = "+" + (grade + upgradeQuantity);
		}
		else
		{
			// At or above the maximum grade, the quantity and upgrade controls are all dimmed, and
			// the cost label shows only the dust owned.
			upgradeCostText.text = remainingPrimalDustInSession.ToString();

			addQuantityButtonGroup.alpha = 0.5f;
			addQuantityButtonGroup.interactable = false;

			minusQuantityButtonGroup.alpha = 0.5f;
			minusQuantityButtonGroup.interactable = false;

			upgradeQuantityText.text = "MAXED";

			upgradeButtonGroup.alpha = 0.5f;
			upgradeButtonGroup.interactable = false;
		}

		salvagePrimalDustReturn = selectedPrimalCoreRef.primalCoreBase.salvageDustQuantity;
		resetPrimalDustReturn = AxieDatabaseHelper.GetPrimalResetDustObtained(grade);

		int rank = accountItemObj.ItemBase.rank;
		bool isFavourite = IsSelectedPrimalFavourite();
		bool isEnchanted = HasSelectedPrimalEnchant();

		// A core used by a team cannot be reset or salvaged here: every reset and salvage button
		// is hidden and only unequip is offered.
		if (AxieSessionHelper.IsPrimalCoreBeingUsed(accountItemObj.id))
		{
			resetButtonGroup.alpha = 0.5f;
			resetButtonGroup.interactable = false;
			resetButtons.SetActive(false);
    		
			salvageButtonGroup.alpha = 0.5f;
			salvageButtonGroup.interactable = false;
			salvageAllButtons.SetActive(false);
			salvageButtons.SetActive(false);
			salvageXButton.SetActive(false);
			
			unequipButton.SetActive(true);
		}
		else
		{
			unequipButton.SetActive(false);
			
			resetButtonGroup.alpha = 1;
			resetButtonGroup.interactable = true;
			resetReturnText.text = "+" + resetPrimalDustReturn;

			// Salvage is dimmed and blocked for favourites and enchanted cores, matching the
			// checks InitiateSalvageItem and SalvageItem repeat.
			salvageButtonGroup.alpha = (isFavourite || isEnchanted) ? 0.5f : 1;
			salvageButtonGroup.interactable = !isFavourite && !isEnchanted;

			// A single salvage button appears only for an unfavourited, unenchanted core at grade
			// 0. Rank 6 gets the salvageX variant and the other ranks the standard one.
			if (grade > 0 || isFavourite || isEnchanted)
			{
				// Reset
				salvageButtons.SetActive(false);
    			salvageXButton.SetActive(false);
			}
			else
			{
				if (selectedPrimalCoreRef.accountItemObj.ItemBase.rank == 6)
				{
					salvageButtons.SetActive(false);
					salvageXButton.SetActive(true);
				}
				else
				{
					salvageButtons.SetActive(true);
					salvageXButton.SetActive(false);
				}
			}

			// Salvage all is offered only for rank 5 or below, grade 0, unenchanted and
			// unfavourited, with more than one eligible core. For example, three cores returning
			// 10, 10 and 20 dust show "Salvage 3 (rank name)" and "+40".
			if (rank <= 5)
			{
				if (grade == 0 && !isEnchanted)
				{
					List<PrimalCoreObj> salvageAllCandidates = isFavourite
						? new List<PrimalCoreObj>()
						: GetEligibleSalvageAllPrimalBatch();
					int salvageAllCount = salvageAllCandidates.Count;
					if (salvageAllCount > 1)
					{
						totalSalvageAllPrimalDustReturn = 0;
						foreach (PrimalCoreObj candidate in salvageAllCandidates)
						{
							totalSalvageAllPrimalDustReturn += candidate.primalCoreBase.salvageDustQuantity;
						}
						salvageAllActionText.text = "Salvage " + salvageAllCount + " (" + AxieDatabaseHelper.GetItemRankName(rank) + ")";
						salvageAllReturnText.text = "+" + totalSalvageAllPrimalDustReturn;
						salvageAllButtons.SetActive(true);
					}
					else
					{
						salvageAllButtons.SetActive(false);
					}
				}
				else
				{
					salvageAllButtons.SetActive(false);
				}
			}
			else
			{
				salvageAllButtons.SetActive(false);
			}
			

			// Reset is offered only when the grade is not 0, since a grade-0 core has nothing to
			// reset.
			if (grade == 0)
			{
				resetButtons.SetActive(false);
			}
			else
			{
				resetButtons.SetActive(true);
			}
			
		}

		// Rank 6 fills the salvageX texts, including the second salvage item and its sprite looked
		// up by name from the core's base data. Other ranks rewrite the salvage-all and
		// single-salvage return labels.
		if (rank == 6)
		{
			salvageXPrimalDustText.text = "+" + salvagePrimalDustReturn;
			ItemBaseObj itemBaseObj = AxieDatabaseHelper.GetItemBaseByName(selectedPrimalCoreRef.primalCoreBase.salvageItemName);
			salvageXPrimeCrystalText.text = "+" + selectedPrimalCoreRef.primalCoreBase.salvageItemQuantity;
			salvageXPrimeCrystalImage.sprite = ResourceHelper.LoadItemSprite(itemBaseObj.imageUrl);
		}
		else
		{
			salvageAllReturnText.text = "+" + totalSalvageAllPrimalDustReturn;
			salvageReturnText.text = "+" + salvagePrimalDustReturn;
		}


		// The roots are made visible before the action buttons and the layout are refreshed, so
		// the layout rebuild measures the final set of active buttons.
		upgradeButtonRoot.SetActive(true);
		manageButtonRoot.SetActive(true);
		RefreshManageActionButtons();
		RefreshManageButtonLayout();
	}

	/// <summary>
	/// The upgrade group shows a busy state while the request for upgradeQuantity steps on the
	/// selected item is open. The request is skipped when the lobby refuses to begin it.
	/// </summary>
	public void UpgradePrimal()
	{
		DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("ButtonClick");
		InlineBusyTarget busyTarget = LobbyBusyButtonUtility.Prepare(upgradeButtonGroup, "...");
		if (!lobbyController.TryBeginInlineRequest(PrimalForgeMutationRequestKey, busyTarget))
		{
			return;
		}
		APIHelper.UpgradeItem(AxieSessionHelper.GetAccountWallet().id, selectedPrimalCoreRef.accountItemObj.id, upgradeQuantity, CheckUpgradePrimalResponseAndRefresh);
	}

	/// <summary>
	/// Success means resultCode "0". The first obtained item replaces the session copy, appears in
	/// the obtained panel with its grade value, and becomes the item to reselect. The local dust
	/// deduction uses totalPrimalDustRequired from the last RefreshButton, and it also runs in the
	/// branch with no obtained items.
	/// </summary>
	public void CheckUpgradePrimalResponseAndRefresh()
	{
		if (APIHelper.instance.upgradeItemResponse != null && APIHelper.instance.upgradeItemResponse.resultCode.Equals("0"))
		{
			List<AccountItemObj> list = APIHelper.instance.upgradeItemResponse.data.obtainedItems;
			if (list.Count > 0)
			{
				AccountItemObj upgradedAccountItem = list[0];
				AxieSessionHelper.UpdateAccountItem(upgradedAccountItem);
    			
				obtainedController.ResetObtainedList();
				ItemBaseObj itemBaseObj = AxieDatabaseHelper.GetItemBaseById(upgradedAccountItem.accountItemItemBaseId);
				AccountItemMetadataObj gradeMetadata = upgradedAccountItem.ItemMetadatas.GetMetadataByName(ItemMetadataName.Grade.ToString());
				if (gradeMetadata != null)
				{
					obtainedController.SetEquipObtained(itemBaseObj, gradeMetadata.value);
				}
				else
				{
					obtainedController.SetEquipObtained(itemBaseObj, "");
				}
				
				
				obtainedController.SetTitle("Success");
				obtainedController.ActivateShine();
				obtainedController.DisplayObtainedPanel();

				upgradedAccountItemRef = list[0];
			}
			else
			{
				lobbyController.DisplayMessagePanel("Failed", "Upgrade Failed");
			
				// Keeps the current filters across the next InitializeForge.
				noRefreshFilter = true;
			}
			AxieSessionHelper.ReduceAccountItemQuantityByType(ItemBaseType.PrimalDust, totalPrimalDustRequired);
			lobbyController.RefreshUi(LobbyUiScope.Header | LobbyUiScope.Quests | LobbyUiScope.Items | LobbyUiScope.Shop | LobbyUiScope.Forge | LobbyUiScope.Marketplace, false);
			lobbyController.EndInlineRequest(PrimalForgeMutationRequestKey);
		}
		else
		{
			lobbyController.EndInlineRequest(PrimalForgeMutationRequestKey);
			lobbyController.DisplayErrorPanel(APIHelper.instance.upgradeItemResponse != null ? APIHelper.instance.upgradeItemResponse.resultMessage : "Upgrade Failed", false);
		}
	}

	/// <summary>
	/// Favourite and enchanted cores are turned away before the confirmation. SalvageItem repeats
	/// the same checks when the confirmation calls it back.
	/// </summary>
	public void InitiateSalvageItem()
	{
		DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("ButtonClick");
		if (IsSelectedPrimalFavourite())
		{
			DisplayFavouriteSalvageBlockedMessage();
			return;
		}
		if (HasSelectedPrimalEnchant())
		{
			DisplayEnchantedSalvageBlockedMessage();
			return;
		}
		confirmationController.GetConfirmation("Are you sure? It cannot be undone.", SalvageItem);
	}

	/// <summary>
	/// No precondition is checked here. RefreshButton shows the reset buttons only for a core that
	/// is not in use and whose grade is not 0.
	/// </summary>
	public void InitiateResetItem()
	{
		DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("ButtonClick");
		confirmationController.GetConfirmation("Are you sure? It cannot be undone.", ResetItem);
	}

	/// <summary>
	/// Does nothing when the selection has no enchantment, so no confirmation appears.
	/// </summary>
	public void InitiateDisenchantItem()
	{
		DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("ButtonClick");
		if (!HasSelectedPrimalEnchant())
		{
			return;
		}
		confirmationController.GetConfirmation("Remove enchantment?", DisenchantItem);
	}

	/// <summary>
	/// The busy target is the disenchantButton field, which GetDisenchantButton fills on its first
	/// lookup.
	/// </summary>
	public void DisenchantItem()
	{
		DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("ButtonClick");
		if (selectedPrimalCoreRef == null || selectedPrimalCoreRef.accountItemObj == null)
		{
			return;
		}
		InlineBusyTarget busyTarget = LobbyBusyButtonUtility.Prepare(disenchantButton, "...");
		if (!lobbyController.TryBeginInlineRequest(PrimalForgeMutationRequestKey, busyTarget))
		{
			return;
		}
		GenericItemRequest request = new GenericItemRequest
		{
			data = new GenericItemRequestData(AxieSessionHelper.GetAccountWallet().id, selectedPrimalCoreRef.accountItemObj.id)
		};
		APIHelper.DisenchantItem(request, CheckDisenchantItemResponseAndRefresh);
	}

	/// <summary>
	/// Success needs resultCode "0" and non-null data. The previous selection, or the updated item
	/// if none, is remembered and the grid reloaded. Matching is by id, so the old item object
	/// still finds the updated core. The item is remembered again afterwards because
	/// SelectStickyPrimal clears it on a match, so it is still set when RefreshUi runs below.
	/// </summary>
	public void CheckDisenchantItemResponseAndRefresh()
	{
		if (APIHelper.instance.disenchantItemResponse != null
			&& APIHelper.instance.disenchantItemResponse.resultCode.Equals("0")
			&& APIHelper.instance.disenchantItemResponse.data != null)
		{
			List<AccountItemObj> list = APIHelper.instance.disenchantItemResponse.data.obtainedItems;
			if (list != null && list.Count > 0)
			{
				AccountItemObj updatedAccountItem = list[0];
				AccountItemObj priorSelectedAccountItem = selectedPrimalCoreRef != null && selectedPrimalCoreRef.accountItemObj != null
					? selectedPrimalCoreRef.accountItemObj
					: updatedAccountItem;
				AxieSessionHelper.UpdateAccountItem(updatedAccountItem);

				obtainedController.ResetObtainedList();
				ItemBaseObj itemBaseObj = AxieDatabaseHelper.GetItemBaseById(updatedAccountItem.accountItemItemBaseId);
				AccountItemMetadataObj gradeMetadata = null;
				if (updatedAccountItem.ItemMetadatas != null)
				{
					gradeMetadata = updatedAccountItem.ItemMetadatas.GetMetadataByName(ItemMetadataName.Grade.ToString());
				}
				string gradeValue = gradeMetadata != null ? gradeMetadata.value : "";
				obtainedController.SetEquipObtained(itemBaseObj, gradeValue);

				obtainedController.SetTitle("Disenchanted");
				obtainedController.ActivateShine();
				obtainedController.DisplayObtainedPanel();

				upgradedAccountItemRef = priorSelectedAccountItem;
				ReloadAllPrimalList();
				upgradedAccountItemRef = priorSelectedAccountItem;
			}
			else
			{
				lobbyController.DisplayMessagePanel("Failed", "Disenchant Failed");
				noRefreshFilter = true;
			}

			lobbyController.RefreshUi(LobbyUiScope.Header | LobbyUiScope.Items | LobbyUiScope.Shop | LobbyUiScope.Forge | LobbyUiScope.Marketplace, false);
			lobbyController.EndInlineRequest(PrimalForgeMutationRequestKey);
		}
		else
		{
			lobbyController.EndInlineRequest(PrimalForgeMutationRequestKey);
			string message = APIHelper.instance.disenchantItemResponse != null
				? APIHelper.instance.disenchantItemResponse.resultMessage
				: "Disenchant Failed";
			lobbyController.DisplayErrorPanel(message, false);
		}
	}
	
	public void ResetItem()
	{
		DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("ButtonClick");
		InlineBusyTarget busyTarget = LobbyBusyButtonUtility.Prepare(resetButtonGroup, "...");
		if (!lobbyController.TryBeginInlineRequest(PrimalForgeMutationRequestKey, busyTarget))
		{
			return;
		}
		APIHelper.ResetItem(AxieSessionHelper.GetAccountWallet().id, selectedPrimalCoreRef.accountItemObj.id, CheckResetPrimalResponseAndRefresh);
	}

	/// <summary>
	/// Returned items are added to session quantities. The core's grade and its Grade metadata
	/// (value "0", factor 0) are then zeroed locally before the session copy is updated, and the
	/// item is remembered so the reset core can be selected again.
	/// </summary>
	public void CheckResetPrimalResponseAndRefresh()
	{
		if (APIHelper.instance.resetItemResponse != null && APIHelper.instance.resetItemResponse.resultCode.Equals("0"))
		{
			AxieSessionHelper.AddAccountItemQuantity(APIHelper.instance.resetItemResponse.data.obtainedItems);
    		
			selectedPrimalCoreRef.grade = 0;
			AccountItemObj accountItemObj = selectedPrimalCoreRef.accountItemObj;
			AccountItemMetadataObj accountItemMetadataObj = accountItemObj.ItemMetadatas.GetMetadataByName(ItemMetadataName.Grade.ToString());
			accountItemMetadataObj.value = 0 + "";
			accountItemMetadataObj.factor = 0;
			AxieSessionHelper.UpdateAccountItem(accountItemObj);

			obtainedController.SetObtainedList(APIHelper.instance.resetItemResponse.data);
			obtainedController.DisplayObtainedPanel();
			manageButtonRoot.SetActive(false);
    		
    		upgradedAccountItemRef = accountItemObj;
			lobbyController.RefreshUi(LobbyUiScope.Header | LobbyUiScope.Items | LobbyUiScope.Shop | LobbyUiScope.Forge | LobbyUiScope.Marketplace, false);
			lobbyController.EndInlineRequest(PrimalForgeMutationRequestKey);
		}
		else
		{
			lobbyController.EndInlineRequest(PrimalForgeMutationRequestKey);
			lobbyController.DisplayErrorPanel(APIHelper.instance.resetItemResponse != null ? APIHelper.instance.resetItemResponse.resultMessage : "Reset Failed", false);
		}
	}

	
	/// <summary>
	/// Repeats the favourite and enchant checks from InitiateSalvageItem before the request starts,
	/// with the salvage group shown as busy.
	/// </summary>
	public void SalvageItem()
	{
		DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("ButtonClick");
		if (IsSelectedPrimalFavourite())
		{
			DisplayFavouriteSalvageBlockedMessage();
			return;
		}
		if (HasSelectedPrimalEnchant())
		{
			DisplayEnchantedSalvageBlockedMessage();
			return;
		}
		InlineBusyTarget busyTarget = LobbyBusyButtonUtility.Prepare(salvageButtonGroup, "...");
		if (!lobbyController.TryBeginInlineRequest(PrimalForgeMutationRequestKey, busyTarget))
		{
			return;
		}
		APIHelper.SalvageItem(AxieSessionHelper.GetAccountWallet().id, selectedPrimalCoreRef.accountItemObj.id, CheckSalvagePrimalResponseAndRefresh);
	}
	
	/// <summary>
	/// The batch already excludes favourites and enchanted cores, so only the selected core's
	/// enchantment and an empty batch are checked here.
	/// </summary>
	public void InitiateSalvageAllItem()
	{
		DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("ButtonClick");
		if (HasSelectedPrimalEnchant())
		{
			DisplayEnchantedSalvageBlockedMessage();
			return;
		}
		if (GetEligibleSalvageAllPrimalBatch().Count == 0)
		{
			lobbyController.DisplayMessagePanel("Unavailable", "No non-favourited, non-enchanted primal cores are available for Salvage All.");
			return;
		}
		confirmationController.GetConfirmation("Are you sure? It cannot be undone.", SalvageAllItem);
	}

	public void SalvageAllItem()
	{
		DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("ButtonClick");
		if (HasSelectedPrimalEnchant())
		{
			DisplayEnchantedSalvageBlockedMessage();
			return;
		}
		// The batch is rebuilt when the confirmation fires, so it reflects the session at that
		// moment rather than when the dialog opened.
		List<PrimalCoreObj> eligibleList = GetEligibleSalvageAllPrimalBatch();
		if (eligibleList.Count == 0)
		{
			lobbyController.DisplayMessagePanel("Unavailable", "No non-favourited, non-enchanted primal cores are available for Salvage All.");
			return;
		}
		InlineBusyTarget busyTarget = LobbyBusyButtonUtility.Prepare(salvageAllButtons, "...");
		if (!lobbyController.TryBeginInlineRequest(PrimalForgeMutationRequestKey, busyTarget))
		{
			return;
		}
		// Stored before the request so the response handler knows which items to count and remove.
		salvageAllPrimalList = eligibleList;
		// Joins the batch ids with commas, for example ids a, b and c become "a,b,c". The
		// single-salvage endpoint is called with this list and a separate callback.
		string salvageAccountItemIds = "";
		for (int i = 0; i < eligibleList.Count; i++)
		{
			if (i > 0)
			{
				salvageAccountItemIds += ",";
			}
			salvageAccountItemIds += eligibleList[i].accountItemObj.id;
		}
		APIHelper.SalvageItem(AxieSessionHelper.GetAccountWallet().id, salvageAccountItemIds, CheckSalvageAllPrimalResponseAndRefresh);
	}

	/// <summary>
	/// On success the returned items are added, the salvage count rises by 1, and the selected item
	/// is removed from the session. selectedPrimalCoreRef itself is left pointing at the removed
	/// core while the manage buttons are hidden.
	/// </summary>
	public void CheckSalvagePrimalResponseAndRefresh()
	{
		if (APIHelper.instance.salvageItemResponse != null && APIHelper.instance.salvageItemResponse.resultCode.Equals("0"))
		{
			AxieSessionHelper.AddAccountItemQuantity(APIHelper.instance.salvageItemResponse.data.obtainedItems);
			AxieSessionHelper.UpdateSalvagePrimalCount(1);
			AxieSessionHelper.RemoveAccountItemFromAccountItemList(selectedPrimalCoreRef.accountItemObj.id);
			
    		obtainedController.SetObtainedList(APIHelper.instance.salvageItemResponse.data);
			obtainedController.DisplayObtainedPanel();
			manageButtonRoot.SetActive(false);
			lobbyController.RefreshUi(LobbyUiScope.Header | LobbyUiScope.Quests | LobbyUiScope.Items | LobbyUiScope.Shop | LobbyUiScope.Forge | LobbyUiScope.Marketplace, false);
			lobbyController.EndInlineRequest(PrimalForgeMutationRequestKey);
		}
		else
		{
			lobbyController.EndInlineRequest(PrimalForgeMutationRequestKey);
			lobbyController.DisplayErrorPanel(APIHelper.instance.salvageItemResponse != null ? APIHelper.instance.salvageItemResponse.resultMessage : "Salvage Failed", false);
		}
	}

	/// <summary>
	/// Counts the stored batch size and removes every item in it by id. A null or empty batch only
	/// adds the returned items.
	/// </summary>
	public void CheckSalvageAllPrimalResponseAndRefresh()
	{
		if (APIHelper.instance.salvageItemResponse != null && APIHelper.instance.salvageItemResponse.resultCode.Equals("0"))
		{
			AxieSessionHelper.AddAccountItemQuantity(APIHelper.instance.salvageItemResponse.data.obtainedItems);
			if (salvageAllPrimalList != null && salvageAllPrimalList.Count > 0)
			{
				AxieSessionHelper.UpdateSalvagePrimalCount(salvageAllPrimalList.Count);
				foreach (PrimalCoreObj primalCore in salvageAllPrimalList)
				{
					AxieSessionHelper.RemoveAccountItemFromAccountItemList(primalCore.accountItemObj.id);
				}
			}

			obtainedController.SetObtainedList(APIHelper.instance.salvageItemResponse.data);
			obtainedController.DisplayObtainedPanel();
			manageButtonRoot.SetActive(false);
			lobbyController.RefreshUi(LobbyUiScope.Header | LobbyUiScope.Quests | LobbyUiScope.Items | LobbyUiScope.Shop | LobbyUiScope.Forge | LobbyUiScope.Marketplace, false);
			lobbyController.EndInlineRequest(PrimalForgeMutationRequestKey);
		}
		else
		{
			lobbyController.EndInlineRequest(PrimalForgeMutationRequestKey);
			lobbyController.DisplayErrorPanel(APIHelper.instance.salvageItemResponse != null ? APIHelper.instance.salvageItemResponse.resultMessage : "Salvage Failed", false);
		}
	}
	
	/// <summary>
	/// Resets the upgrade quantity to 1 and clears the previous selection and its highlight first.
	/// For a non-null core it then fills the details panel, favourite state, buttons and highlight.
	/// For null it just refreshes cells and hides the details.
	/// </summary>
	public void SelectPrimal(PrimalCoreObj primalCore)
	{
		upgradeQuantity = 1;
		
		DeselectAllNodes();
		
		if (primalCore != null)
		{
			selectedPrimalCoreRef = primalCore;

			ItemBaseObj itemBaseObj = primalCore.accountItemObj.ItemBase;
			
			PrimalCoreBaseObj primalCoreBaseObj = primalCore.primalCoreBase;
			List<PrimalEffectBaseObj> primalEffectBaseObjList = primalCore.GetPrimalEffectBases();
			int grade = primalCore.grade;

			primalNameText.text = primalCoreBaseObj.name;

			rankBorderImage.sprite = AxieDatabaseHelper.GetItemRankSprite(itemBaseObj.rank);
			primalImage.sprite = ResourceHelper.LoadPrimalSprite(primalCoreBaseObj.name);
			// Grade 0 shows "0", grade 3 shows "+3".
			primalGradeText.text = grade > 0 ? "+" + grade : "0";
			
			// Every effect row is hidden first, so a core with fewer effects than the last one
			// does not leave rows from the previous selection visible.
			for (int i = 0; i < primalCoreEffectRoots.Count; i++)
			{
				primalCoreEffectRoots[i].SetActive(false);
			}
    		
    		
			for (int i = 0; i < primalEffectBaseObjList.Count; i++)
			{
				PrimalEffectType primalEffectType = primalEffectBaseObjList[i].GetEffectType();
				effectTypeImages[i].sprite = ResourceHelper.LoadEffectSprite(primalEffectType.ToString());
				// Each effect type has its own format string for its factor.
				primalCoreFactorTexts[i].text = string.Format(PrimalCoreDescHelper.GetPrimalEffectFactorFormat(primalEffectType), primalEffectBaseObjList[i].factor);
				primalCoreEffectRoots[i].SetActive(true);
			}
			

			//Clear
			primalNameText.text = primalCoreBaseObj.name;
			// The enchant row is hidden and shown again only when the core has an enchant base
			// with a non-blank id.
			enchantRoot.SetActive(false);
			
    		// ENCHANT
			if (primalCore.primalEnchantBase != null && StringUtil.IsNotBlank(primalCore.primalEnchantBase.id))
			{
				enchantTypeImage.sprite = ResourceHelper.LoadEnchantSprite(primalCore.primalEnchantBase.type.ToString());
				enchantFactorText.text = string.Format("{0}", primalCore.primalEnchantBase.factor);
				
				enchantRoot.SetActive(true);
			}


			RefreshFavouriteButton();
			RefreshButton();
			ShowDetails();
			RefreshVisiblePrimalNodes();
		}
		else
		{
			RefreshVisiblePrimalNodes();
			HideDetails();
		}
	}

	public void ShowDetails()
	{
		primalDetailsPanel.SetActive(true);
	}

	/// <summary>
	/// The favourite and action buttons are refreshed before hiding, so with no selection they
	/// reflect the empty state.
	/// </summary>
	public void HideDetails()
	{
		RefreshFavouriteButton();
		RefreshManageActionButtons();
		primalDetailsPanel.SetActive(false);
	}
	
	// Upgrade
	public void AddQuantity(int quantity)
	{
		// An increase is kept only if grade plus quantity stays at or below the maximum. For
		// example, grade 8, max 10 and quantity 2 plus 1 gives 11, so quantity stays 2. This check
		// reads selectedPrimalCoreRef.grade, while RefreshButton reads the Grade metadata.
		int maxGrade = AxieDatabaseHelper.GetMaxPrimalGrade();
    	
		int grade = selectedPrimalCoreRef.grade;
		int tempUpgradeQuantity = upgradeQuantity + quantity;

		int totalGrade = grade + tempUpgradeQuantity;
		if (totalGrade <= maxGrade)
		{
			upgradeQuantity = tempUpgradeQuantity;
		}
    	
		RefreshButton();
	}
	
	public void MinusQuantity(int quantity)
	{
		// Clamps at 1: quantity 3 minus 5 gives -2, so quantity becomes 1.
		int tempUpgradeQuantity = upgradeQuantity - quantity;
		if (tempUpgradeQuantity > 1)
		{
			upgradeQuantity = tempUpgradeQuantity;
		}
		else
		{
			upgradeQuantity = 1;
		}
    	
		RefreshButton();
	}
	
	// Filters
	public void RefreshFilterText()
	{
		// Indices must stay in range of each filter array. The Prev and Next handlers keep them
		// there by wrapping.
		primalEffectFilterText.text = AxieDatabaseHelper.GetPrimalEffectFilters()[filterPrimalEffectIndex];
		tierFilterText.text = AxieDatabaseHelper.GetPrimalTierFilters()[filterTierIndex];
		gradeFilterText.text = AxieDatabaseHelper.GetPrimalGradeFilters()[filterGradeIndex];
	}
	
	/// <summary>
	/// Wraps from the first entry to the last. Changing a filter drops the selection and refilters
	/// without calling SelectStickyPrimal, so nothing is selected afterwards.
	/// </summary>
	public void PrevEffectFilter()
	{
		filterPrimalEffectIndex--;
		if (filterPrimalEffectIndex < 0)
		{
			filterPrimalEffectIndex = AxieDatabaseHelper.GetPrimalEffectFilters().Length - 1;
		}

		DeselectAllNodes();
		
		RefreshFilterText();
		
		FilterPrimalInventoryList();
	}
    
	/// <summary>
	/// Wraps from the last entry back to 0, then deselects, relabels and refilters like the other
	/// filter handlers.
	/// </summary>
	public void NextEffectFilter()
	{
		filterPrimalEffectIndex++;
		if (filterPrimalEffectIndex >= AxieDatabaseHelper.GetPrimalEffectFilters().Length)
		{
			filterPrimalEffectIndex = 0;
		}

		DeselectAllNodes();
		
		RefreshFilterText();
		
		FilterPrimalInventoryList();
	}
	
	/// <summary>
	/// Same wrap-and-refilter pattern for the tier filter.
	/// </summary>
	public void PrevTierFilter()
	{
		filterTierIndex--;
		if (filterTierIndex < 0)
		{
			filterTierIndex = AxieDatabaseHelper.GetPrimalTierFilters().Length - 1;
		}
    	
		DeselectAllNodes();
    	
		RefreshFilterText();
		
		FilterPrimalInventoryList();
	}
    
	public void NextTierFilter()
	{
		filterTierIndex++;
		if (filterTierIndex >= AxieDatabaseHelper.GetPrimalTierFilters().Length)
		{
			filterTierIndex = 0;
		}
    	
		DeselectAllNodes();
    	
		RefreshFilterText();
		
		FilterPrimalInventoryList();
	}
    
	/// <summary>
	/// Same wrap-and-refilter pattern for the grade filter.
	/// </summary>
	public void PrevGradeFilter()
	{
		filterGradeIndex--;
		if (filterGradeIndex < 0)
		{
			filterGradeIndex = AxieDatabaseHelper.GetPrimalGradeFilters().Length - 1;
		}

		DeselectAllNodes();
		
		RefreshFilterText();
		
		FilterPrimalInventoryList();
	}
    
	public void NextGradeFilter()
	{
		filterGradeIndex++;
		if (filterGradeIndex >= AxieDatabaseHelper.GetPrimalGradeFilters().Length)
		{
			filterGradeIndex = 0;
		}

		DeselectAllNodes();
		
		RefreshFilterText();
		
		FilterPrimalInventoryList();
	}

	/// <summary>
	/// Each pass reads and replaces filteredPrimalList, so the caller must seed it first and the
	/// passes run as effect, then tier, then grade.
	/// </summary>
	public void FilterPrimalList()
	{
		FilterListByPrimalEffect();
		FilterListByTier();
		FilterListByGrade();
	}
	
	/// <summary>
	/// Keeps cores with at least one effect of the chosen type. When a filter is active, cores with
	/// null effect bases are dropped. For None the list is left unchanged.
	/// </summary>
	public void FilterListByPrimalEffect()
	{
		List<PrimalCoreObj> tempFilteredPrimalList = new List<PrimalCoreObj>();
		PrimalEffectType primalEffectType = AxieDatabaseHelper.GetPrimalEffectFilterValue(filterPrimalEffectIndex);
		if (!primalEffectType.Equals(PrimalEffectType.None))
		{
			foreach (PrimalCoreObj primalCoreObj in filteredPrimalList)
			{
				bool containsPrimalEffectType = false;
				if (primalCoreObj.primalEffectBases != null)
				{
					foreach (PrimalEffectBaseObj primalEffectBaseObj in primalCoreObj.primalEffectBases)
					{
						if (primalEffectType.Equals(primalEffectBaseObj.GetEffectType()))
						{
							containsPrimalEffectType = true;
							break;
						}
					}
				}
    			
				if (containsPrimalEffectType)
				{
					tempFilteredPrimalList.Add(primalCoreObj);
				}
			}	
			filteredPrimalList = tempFilteredPrimalList;
		}
		
	}
	
	/// <summary>
	/// Index 0 means no tier filter. An empty value keeps names that do not end in I, V or X. Any
	/// other value keeps names ending in a space plus that value, for example value "IV" keeps
	/// "Spark IV" but drops "Spark".
	/// </summary>
	public void FilterListByTier()
	{
		List<PrimalCoreObj> tempFilteredPrimalList = new List<PrimalCoreObj>();
		string tierFilter = AxieDatabaseHelper.GetPrimalTierFilterValue(filterTierIndex);
		if (filterTierIndex > 0)
		{
       		
			if (tierFilter.Equals(""))
			{
				foreach (PrimalCoreObj primalCoreObj in filteredPrimalList)
				{
					if (!primalCoreObj.primalCoreBase.name.EndsWith("I") &&
					    !primalCoreObj.primalCoreBase.name.EndsWith("V") &&
					    !primalCoreObj.primalCoreBase.name.EndsWith("X"))
					{
						tempFilteredPrimalList.Add(primalCoreObj);
					}
				}
			}
			else
			{
				foreach (PrimalCoreObj primalCoreObj in filteredPrimalList)
				{
					if (primalCoreObj.primalCoreBase.name.EndsWith(" " + tierFilter))
					{
						tempFilteredPrimalList.Add(primalCoreObj);
					}
				}
			}

			filteredPrimalList = tempFilteredPrimalList;
		}
		
	}
	
	/// <summary>
	/// Index 0 means no grade filter. Otherwise only cores whose grade equals the mapped value are
	/// kept.
	/// </summary>
	public void FilterListByGrade()
	{
		List<PrimalCoreObj> tempFilteredPrimalList = new List<PrimalCoreObj>();
		int gradeFilter = AxieDatabaseHelper.GetPrimalGradeFilterValue(filterGradeIndex);
		if (filterGradeIndex > 0)
		{
			foreach (PrimalCoreObj primalCoreObj in filteredPrimalList)
			{
				if (primalCoreObj.grade == gradeFilter)
				{
					tempFilteredPrimalList.Add(primalCoreObj);
				}
			}	
			filteredPrimalList = tempFilteredPrimalList;
		}
	}
	
	/// <summary>
	/// The layout group is disabled while the canvas updates and the fitter and group apply their
	/// horizontal layout, and re-enabled afterwards.
	/// </summary>
	public void ForceContentCalculate()
	{
		layoutGroup.enabled = false;
		Canvas.ForceUpdateCanvases();
		contentSizeFitter.SetLayoutHorizontal();
		layoutGroup.SetLayoutHorizontal();
		layoutGroup.enabled = true;
	}

	#region PrimalForge

	public void DisplayForgeInfoImage()
	{
		infoPanelController.DisplayInfoPanel("PrimalCores.png");
	}

	/// <summary>
	/// Asks for confirmation before removing the selected core from every team.
	/// </summary>
	public void AttemptRemoveEquip()
	{
		DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("ButtonClick");
		confirmationController.GetConfirmation("Unequip this from all Teams?", RemoveEquip);
	}

	/// <summary>
	/// The item is stored before the request so the response handler still has it even if the
	/// selection changes meanwhile.
	/// </summary>
	public void RemoveEquip()
	{
		DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("ButtonClick");
		if (selectedPrimalCoreRef == null || selectedPrimalCoreRef.accountItemObj == null)
		{
			return;
		}
		InlineBusyTarget busyTarget = LobbyBusyButtonUtility.Prepare(unequipButton, "...");
		if (!lobbyController.TryBeginInlineRequest(PrimalForgeMutationRequestKey, busyTarget))
		{
			return;
		}
		pendingUnequipItemRef = selectedPrimalCoreRef.accountItemObj;
		APIHelper.RemoveEquip(new GenericItemRequest
		{
			data = new GenericItemRequestData(
				AxieSessionHelper.GetAccountWallet().id,
				pendingUnequipItemRef.id
			)
		}, CheckRemoveEquipResponseAndRefresh);
	}

	/// <summary>
	/// On success the response is applied without its items and the item is marked unequipped
	/// locally, then the account items are fetched again. After that fetch, the forge is marked
	/// dirty and reinitialized and the obtained panel is shown. The first obtained item is
	/// remembered only after InitializeForge, so it applies to the next reload.
	/// </summary>
	public void CheckRemoveEquipResponseAndRefresh()
	{
		if (APIHelper.instance.removeEquipResponse != null && APIHelper.instance.removeEquipResponse.resultCode.Equals("0"))
		{
			GenericItemResponseData responseData = APIHelper.instance.removeEquipResponse.data;
			LobbyMutationHelper.ApplyGenericItemResponseWithoutItems(responseData);
			LobbyMutationHelper.ApplyItemUnequipped(pendingUnequipItemRef);
			RefreshAccountItemsAfterMutation(LobbyUiScope.Header | LobbyUiScope.Team | LobbyUiScope.Items, delegate
			{
				lobbyController.MarkDirty(LobbyUiScope.Forge);
				InitializeForge();
				obtainedController.SetObtainedList(responseData);
				if (responseData != null && responseData.obtainedItems != null && responseData.obtainedItems.Count > 0)
				{
					upgradedAccountItemRef = responseData.obtainedItems[0];
				}
				obtainedController.SetTitle("REMOVED FROM TEAMS");
				obtainedController.DisplayObtainedPanel();
				pendingUnequipItemRef = null;
			});
		}
		else
		{
			pendingUnequipItemRef = null;
			lobbyController.EndInlineRequest(PrimalForgeMutationRequestKey);
			lobbyController.DisplayErrorPanel(APIHelper.instance.removeEquipResponse != null ? APIHelper.instance.removeEquipResponse.resultMessage : "Unequip Failed", false);
		}
	}

	/// <summary>
	/// Fetches the account's items and passes the scope and continuation on to the check below.
	/// </summary>
	void RefreshAccountItemsAfterMutation(LobbyUiScope scope, System.Action onComplete)
	{
		APIHelper.GetAccountItems(AxieSessionHelper.GetAccountWallet().id, delegate
		{
			CheckRefreshAccountItemsAfterMutation(scope, onComplete);
		});
	}

	/// <summary>
	/// Success needs both the wrapper and the inner response to report "0". A missing item list is
	/// stored as an empty list. On failure the scope plus Forge is marked dirty and the lobby
	/// resyncs silently. Either way the inline request ends and onComplete runs.
	/// </summary>
	void CheckRefreshAccountItemsAfterMutation(LobbyUiScope scope, System.Action onComplete)
	{
		GetAccountItemsResponseWrapper wrapper = APIHelper.instance.getAccountItemsResponseWrapper;
		if (wrapper != null && wrapper.resultCode == "0" && wrapper.response != null && wrapper.response.resultCode == "0")
		{
			AccountItemObjList accountItemObjList = wrapper.response.data != null ? wrapper.response.data.listAccountItems : null;
			AxieSessionHelper.SetAccountItemsList(accountItemObjList != null && accountItemObjList.items != null
				? accountItemObjList.items
				: new List<AccountItemObj>());
			lobbyController.RefreshUi(scope, false);
		}
		else
		{
			lobbyController.MarkDirty(scope | LobbyUiScope.Forge);
			lobbyController.RefreshAccountAndSyncLobbySilently();
		}
		lobbyController.EndInlineRequest(PrimalForgeMutationRequestKey);
		if (onComplete != null)
		{
			onComplete();
		}
	}
	#endregion
}
