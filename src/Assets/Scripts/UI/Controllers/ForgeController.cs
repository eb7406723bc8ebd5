/*
 * Runs a forge screen in a Unity lobby that either lists the player's owned meta crystals (mode 0)
 * or the meta bases that can be crafted (mode 1). It shows the selected entry's details and sends
 * craft, upgrade, salvage and unequip requests. Owned crystals come from AxieSessionHelper and
 * craftable bases from AxieDatabaseHelper; they are filtered and sorted into displayedMetaItems,
 * which a virtualized grid reads back through the BindMetaCell and GetMetaCellPrefab callbacks.
 * Selection lives in selectedMetaRef or selectedMetaBaseRef, and craftedAccountItemRef carries one
 * account item across a list rebuild so SelectStickyMeta can select it again. Each mutating
 * request first claims one shared inline-request key on the lobby controller, and its response
 * handler updates the cached session, asks the lobby to refresh the affected UI scopes and
 * releases the key.
 */
using System;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ForgeController : MonoBehaviour
{
	/// <summary>
	/// Key claimed by craft, upgrade, salvage and unequip through TryBeginInlineRequest; each
	/// response handler shown here releases it with EndInlineRequest on both its success and
	/// failure branches, so these four actions share one pending slot.
	/// </summary>
	private const string ForgeMutationRequestKey = "forge.mutation";
	/// <summary>
	/// Serialized UI references assigned on the component; most of them are dereferenced below
	/// without null checks, so each one that is used must be set.
	/// </summary>
	public GameObject forgePanel;
	public AxieLobbyController lobbyController;
	public ObtainedController obtainedController;
	public ConfirmationController confirmationController;
	public InfoPanelController infoPanelController;
	/// <summary>
	/// Every controller that BindMetaCell has bound since the last RemoveAllNodes, added once each;
	/// FindNode searches it. The entries are pooled grid cells, so each holds whatever data it was
	/// last bound to.
	/// </summary>
	public List<MetaForgeNodeController> metaForgeNodeControllers;
	/// <summary>
	/// Set from the session by ReloadAllMetaList.
	/// </summary>
	public List<MetaObj> metaList;
	/// <summary>
	/// Rebuilt from the session on each inventory filter pass and then narrowed by the effect, type
	/// and grade filters, which replace it with new lists.
	/// </summary>
	public List<MetaObj> filteredMetaList;
	/// <summary>
	/// Readonly, so a reload clears and refills it instead of replacing the list.
	/// </summary>
	private readonly List<MetaBaseObj> craftableMetaBaseList = new List<MetaBaseObj>();
	/// <summary>
	/// Backing list for the grid, where cell index i shows entry i; the real entries come first,
	/// followed by EXTRA_QUANTITY empty padding entries.
	/// </summary>
	private readonly List<MetaForgeDisplayItem> displayedMetaItems = new List<MetaForgeDisplayItem>();
	/// <summary>
	/// Obtained lazily through GetMetaGridView; code that only refreshes an existing grid checks it
	/// for null first.
	/// </summary>
	private VirtualizedGridView metaGridView;
	public MetaObj selectedMetaRef;
	/// <summary>
	/// Account item to select again after the next ReloadAllMetaList; SelectStickyMeta clears it
	/// once it finds a matching owned entry.
	/// </summary>
	public AccountItemObj craftedAccountItemRef;
	/// <summary>
	/// Item sent in the pending unequip request, kept so the response is applied to that item even
	/// if the selection changes meanwhile.
	/// </summary>
	private AccountItemObj pendingUnequipItemRef;
	public MetaBaseObj selectedMetaBaseRef;
	/// <summary>
	/// Mode index: FilterDisplayMetaList shows the owned inventory for 0 and the craftable list for
	/// any other value; 1 is the craft tab used by the guidance helpers.
	/// </summary>
	public int selectedType;
	/// <summary>
	/// Index into AxieDatabaseHelper's effect filter list; the effect whose value is
	/// MetaTraitType.None disables effect filtering.
	/// </summary>
	public int filterEffectIndex;
	/// <summary>
	/// For the type and grade filters, index 0 means no filtering, because their filter methods
	/// only run for an index above 0.
	/// </summary>
	public int filterTypeIndex;
	public int filterGradeIndex;
	/// <summary>
	/// Number of essences crafted per request in the fragment path; AddQuantity and MinusQuantity
	/// keep it between MIN_CRAFT_QUANTITY and MAX_CRAFT_QUANTITY.
	/// </summary>
	public int craftQuantity = 1;
	/// <summary>
	/// Per-craft costs, multiplied by craftQuantity; with these defaults a quantity of 3 costs 30
	/// fragments and 3000 shards.
	/// </summary>
	public int fragmentRequiredPerCraft = 10;
	public int shardRequiredPerCraft = 1000;
	/// <summary>
	/// Number of empty padding cells appended after the real grid entries.
	/// </summary>
	public static int EXTRA_QUANTITY = 40;
	public static int MAX_CRAFT_QUANTITY = 99;
	public static int MIN_CRAFT_QUANTITY = 1;
	/// <summary>
	/// Parallel arrays indexed by mode; RefreshModeTab walks the focused array's length, so the
	/// unfocused array needs at least as many entries.
	/// </summary>
	public GameObject[] filterModeFocusedObjects;
	public GameObject[] filterModeUnfocusedObjects;
	public TextMeshProUGUI effectFilterText;
	public TextMeshProUGUI typeFilterText;
	/// <summary>
	/// One highlight per grade filter entry, indexed by filterGradeIndex.
	/// </summary>
	public GameObject[] gradeSelectedRoots;
	public GameObject filterPanel;
	public GameObject metaInventoryPanel;
	public GameObject metaDetailsPanel;
	public GameObject forgeMetaListContentRoot;
	public ScrollRect scrollRect;
	public LayoutGroup layoutGroup;
	public ContentSizeFitter contentSizeFitter;
	public LayoutGroup metaLayoutGroup;
	public ContentSizeFitter metaContentSizeFitter;
	public Image metaImage;
	public Image affinityImage;
	public TextMeshProUGUI metaRankText;
	public TextMeshProUGUI metaNameText;
	public List<GameObject> traitRoots;
	public List<GameObject> traitUpgradeRoots;
	public List<Image> traitBorderImages;
	public List<TextMeshProUGUI> traitTypeTexts;
	public List<TextMeshProUGUI> traitValueTexts;
	public List<GameObject> specialRoots;
	public List<GameObject> specialUpgradeRoots;
	public List<Image> specialBorderImages;
	public List<TextMeshProUGUI> specialTypeTexts;
	public List<TextMeshProUGUI> specialValueTexts;
	public GameObject craftButtonRoot;
	public Image essenceImage;
	public TextMeshProUGUI essenceCostText;
	public TextMeshProUGUI shardCostText;
	public Button craftButton;
	public CanvasGroup craftButtonCanvasGroup;
	public TextMeshProUGUI itemQuantityText;
	public CanvasGroup addTenQuantityButtonGroup;
	public CanvasGroup addQuantityButtonGroup;
	public CanvasGroup minusTenQuantityButtonGroup;
	public CanvasGroup minusQuantityButtonGroup;
	public GameObject craftEssenceButtonRoot;
	public TextMeshProUGUI fragmentCostText;
	public TextMeshProUGUI fragmentShardCostText;
	public Button fragmentCraftButton;
	public CanvasGroup craftEssenceButtonCanvasGroup;
	public GameObject unequipButton;
	public GameObject favouriteButtonRoot;
	public GameObject starOnRoot;
	public GameObject starOffRoot;
	public GameObject manageButtonRoot;
	public GameObject upgradeStatsRoot;
	public Image upgradeEssenceImage;
	public TextMeshProUGUI upgradeEssenceCostText;
	public TextMeshProUGUI upgradeShardCostText;
	public TextMeshProUGUI upgradeSuccessRateText;
	public Button upgradeButton;
	public CanvasGroup upgradeButtonCanvasGroup;
	public GameObject upgradeButtonRoot;
	public Image upgradeOldMetaImage;
	public Image upgradeNewMetaImage;
	public CanvasGroup salvageButtonCanvasGroup;
	public TextMeshProUGUI salvageGainText;
	public Image salvageEssenceImage;
	public GameObject salvageButtonRoot;
	/// <summary>
	/// True when the craft target is a non-Essence meta base (set by RefreshButton(MetaBaseObj));
	/// it chooses the busy button in CraftMeta and how the craft response is applied.
	/// </summary>
	public bool craftingMeta;
	/// <summary>
	/// Set by a successful craft response and consumed by the next InitializeForge, which then
	/// keeps or changes the mode based on craftingMeta.
	/// </summary>
	public bool postCrafting;
	/// <summary>
	/// One-shot flag that keeps the filter indices through the next InitializeForge; a failed
	/// upgrade roll sets it.
	/// </summary>
	public bool noRefreshFilter;
	public Color baseColor;
	public Color specialColor;
	public Sprite baseBorder;
	public Sprite specialBorder;
	public GameObject metaNodePrefab;
	public GameObject metaCraftNodePrefab;

	/// <summary>
	/// One grid entry: IsEmpty marks padding, IsCraft means MetaBase is filled, and otherwise Meta
	/// is filled.
	/// </summary>
	private sealed class MetaForgeDisplayItem
	{
		public bool IsCraft;
		public bool IsEmpty;
		public MetaObj Meta;
		public MetaBaseObj MetaBase;
	}

	public void DisplayForgePanel()
	{
		// The forge scope is only rebuilt when the lobby has marked it dirty, so reopening an
		// unchanged panel keeps its list, filters and scroll position.
		MasterAudio.PlaySoundAndForget("ButtonClick");
		if (this.lobbyController.HasDirtyScope(LobbyUiScope.Forge))
		{
			this.lobbyController.RefreshUi(LobbyUiScope.Forge, true);
		}
		LobbyUiTransitionUtility.Show(this.forgePanel);
		// The grid only exists after the first list load; when it does, visible cells are rebound
		// in case their data changed while the panel was hidden.
		if (this.metaGridView != null)
		{
			this.metaGridView.RefreshVisibleCells();
		}
	}


	public void CloseForgePanel()
	{
		MasterAudio.PlaySoundAndForget("ButtonClick");
		this.HideForgePanel();
	}


	public void SelectModeType(int selectedTypeIndex)
	{
		// Both selections are cleared before the list is rebuilt, so no details from the other
		// mode remain visible.
		this.selectedType = selectedTypeIndex;
		this.selectedMetaRef = null;
		this.selectedMetaBaseRef = null;
		this.DeselectAllNodes();
		this.RefreshModeTab();
		this.RefreshFilterText();
		this.RefreshGradeSelection();
		this.FilterDisplayMetaList();
	}


	public void HideForgePanel()
	{
		LobbyUiTransitionUtility.Hide(this.forgePanel);
	}



	/// <summary>
	/// Picks the mode, resets filters unless told to keep them, then rebuilds the list.
	/// </summary>
	public void InitializeForge()
	{
		int metaCount = AxieSessionHelper.GetMetaList().Count;
		// After a craft, a meta craft switches to the inventory so the new crystal can be selected
		// again, while an essence craft leaves selectedType unchanged. Otherwise the inventory is
		// shown when the player owns any meta, and the craft list when metaCount is 0.
		if (this.postCrafting)
		{
			this.postCrafting = false;
			if (this.craftingMeta)
				this.selectedType = 0;
		}
		else
		{
			if (metaCount > 0)
				this.selectedType = 0;
			else
				this.selectedType = 1;
		}

		if (!this.noRefreshFilter)
		{
			this.filterEffectIndex = 0;
			this.filterTypeIndex = 0;
			this.filterGradeIndex = 0;
		}
		// The flag lasts for one initialization only.
		this.noRefreshFilter = false;
		this.RefreshModeTab();
		this.RefreshFilterText();
		this.RefreshGradeSelection();
		this.ReloadAllMetaList();
	}



	public void RemoveAllNodes()
	{
		// Empties the grid and the backing list and clears both selections; craftedAccountItemRef
		// is left as it is.
		this.GetMetaGridView().ClearItems(false);
		this.displayedMetaItems.Clear();
		this.selectedMetaRef = null;
		this.selectedMetaBaseRef = null;
		// A new list replaces the old one, so controllers bound before this call are no longer
		// found by FindNode until they are bound again.
		this.metaForgeNodeControllers = new List<MetaForgeNodeController>() { };
		this.metaDetailsPanel.SetActive(false);
	}


	public void ReloadAllMetaList()
	{
		// Read before the rebuild so SelectStickyMeta can search the new list for the item that
		// was pending when the reload started.
		var previousCraftedAccountItemRef = this.craftedAccountItemRef;
		this.RemoveAllNodes();
		this.craftableMetaBaseList.Clear();
		this.craftableMetaBaseList.AddRange(AxieDatabaseHelper.GetCraftableMetaBaseList());
		this.metaList = AxieSessionHelper.GetMetaList();
		this.FilterDisplayMetaList();
		this.SelectStickyMeta(previousCraftedAccountItemRef);
	}


	public void ChangeScrollRectHeight(float height)
	{
		// Only the height changes; the width in sizeDelta is kept.
		var localRect = (RectTransform)this.scrollRect.GetComponent(typeof(RectTransform));
		localRect.sizeDelta = new Vector2(localRect.sizeDelta.x, height);
	}


	/// <summary>
	/// Builds the owned-inventory view: the filter panel is shown with an 800 tall scroll area,
	/// then a fresh session list is filtered, sorted by MetaCrystalFavouriteHelper.SortForUi,
	/// stripped of nulls, padded and handed to the grid.
	/// </summary>
	public void FilterMetaInventoryList()
	{
		this.ChangeScrollRectHeight(800);
		this.filterPanel.SetActive(true);
		this.filteredMetaList = AxieSessionHelper.GetMetaList();
		this.FilterMetaList();
		this.filteredMetaList = MetaCrystalFavouriteHelper.SortForUi(this.filteredMetaList);
		this.displayedMetaItems.Clear();
		for (int i = 0; i < this.filteredMetaList.Count; i++)
		{
			if (this.filteredMetaList[i] != null)
			{
				this.displayedMetaItems.Add(new MetaForgeDisplayItem { Meta = this.filteredMetaList[i] });
			}
		}

		this.AddEmptyMetaCells();
		this.GetMetaGridView().SetItemCount(this.displayedMetaItems.Count, true);
	}


	/// <summary>
	/// Builds the craft view with a 1100 tall scroll area and the filter panel hidden; the effect,
	/// type and grade filters are not applied to craftable bases.
	/// </summary>
	public void FilterCraftableMetaList()
	{
		this.ChangeScrollRectHeight(1100);
		this.filterPanel.SetActive(false);
		this.displayedMetaItems.Clear();
		for (int i = 0; i < this.craftableMetaBaseList.Count; i++)
		{
			if (this.craftableMetaBaseList[i] != null)
			{
				this.displayedMetaItems.Add(new MetaForgeDisplayItem
				{
					IsCraft = true,
					MetaBase = this.craftableMetaBaseList[i]
				});
			}
		}

		this.AddEmptyMetaCells();
		this.GetMetaGridView().SetItemCount(this.displayedMetaItems.Count, true);
	}


	public void DeselectAllNodes()
	{
		// Clearing the references before rebinding makes every visible cell report itself as
		// unselected.
		this.selectedMetaRef = null;
		this.selectedMetaBaseRef = null;
		this.RefreshVisibleMetaNodes();
		this.HideDetails();
	}

	public void ForceScrollRectMax()
	{
		// Scrolls the grid back to its first item.
		this.GetMetaGridView().ScrollToStart();
	}

	/// <summary>
	/// Finds or adds the VirtualizedGridView on the list content root, then passes it the scroll
	/// rect, prefab and cell callbacks on every call, not only when it is created.
	/// </summary>
	private VirtualizedGridView GetMetaGridView()
	{
		if (this.metaGridView == null)
		{
			this.metaGridView = this.forgeMetaListContentRoot.GetComponent<VirtualizedGridView>();
			if (this.metaGridView == null)
			{
				this.metaGridView = this.forgeMetaListContentRoot.AddComponent<VirtualizedGridView>();
			}
		}

		this.metaGridView.Initialize(
			this.scrollRect,
			this.forgeMetaListContentRoot,
			this.metaNodePrefab,
			this.BindMetaCell,
			this.GetMetaCellPrefab,
			this.ClearMetaCell,
			-1);
		return this.metaGridView;
	}

	private GameObject GetMetaCellPrefab(int index)
	{
		// An index outside the backing list falls back to the owned-meta prefab.
		var item = index >= 0 && index < this.displayedMetaItems.Count ? this.displayedMetaItems[index] : null;
		return item != null && item.IsCraft ? this.metaCraftNodePrefab : this.metaNodePrefab;
	}

	/// <summary>
	/// Called by the grid for each cell it shows: empty or out-of-range entries render as empty,
	/// craft entries as craftable bases, and other entries as owned crystals, followed by the
	/// selection highlight.
	/// </summary>
	private void BindMetaCell(GameObject cell, int index)
	{
		var controller = cell.GetComponent<MetaForgeNodeController>();
		var item = index >= 0 && index < this.displayedMetaItems.Count ? this.displayedMetaItems[index] : null;
		if (item == null || item.IsEmpty)
		{
			controller.SetEmpty(this);
		}
		else if (item.IsCraft)
		{
			controller.SetCraftMeta(this, item.MetaBase);
		}
		else
		{
			controller.SetMeta(this, item.Meta);
		}

		controller.SetSelected(this.IsSelectedMetaItem(item));
		// Pooled cells are bound many times, so each controller is recorded only once.
		if (!this.metaForgeNodeControllers.Contains(controller))
		{
			this.metaForgeNodeControllers.Add(controller);
		}
	}

	private void ClearMetaCell(GameObject cell)
	{
		// Resets a cell the grid stops using so it shows no stale crystal.
		cell.GetComponent<MetaForgeNodeController>().SetEmpty(this);
	}

	private void RefreshVisibleMetaNodes()
	{
		if (this.metaGridView != null)
		{
			// Rebinds visible cells so selection highlights follow the current selection
			// references.
			this.metaGridView.RefreshAllVisibleCells();
		}
	}

	/// <summary>
	/// Craft entries match the selected base by name, and owned entries match the selected crystal
	/// by account item id. Two separate MetaObj instances with the same id therefore both count as
	/// selected.
	/// </summary>
	private bool IsSelectedMetaItem(MetaForgeDisplayItem item)
	{
		if (item == null || item.IsEmpty)
		{
			return false;
		}

		if (item.IsCraft)
		{
			return this.selectedMetaBaseRef != null
				&& item.MetaBase != null
				&& item.MetaBase.name.Equals(this.selectedMetaBaseRef.name);
		}

		return this.selectedMetaRef != null
			&& this.selectedMetaRef.accountItemObj != null
			&& item.Meta != null
			&& item.Meta.accountItemObj != null
			&& item.Meta.accountItemObj.id.Equals(this.selectedMetaRef.accountItemObj.id);
	}

	private void AddEmptyMetaCells()
	{
		for (int i = 0; i < ForgeController.EXTRA_QUANTITY; i++)
		{
			this.displayedMetaItems.Add(new MetaForgeDisplayItem { IsEmpty = true });
		}
	}

	/// <summary>
	/// Finds the owned entry whose account item id equals the given item, scrolls to it and selects
	/// it. Craft entries have no Meta, so in craft mode nothing matches and craftedAccountItemRef
	/// stays set.
	/// </summary>
	private void SelectStickyMeta(AccountItemObj stickyAccountItem)
	{
		if (stickyAccountItem == null)
		{
			return;
		}

		for (int i = 0; i < this.displayedMetaItems.Count; i++)
		{
			var item = this.displayedMetaItems[i];
			if (item == null
				|| item.Meta == null
				|| item.Meta.accountItemObj == null
				|| !item.Meta.accountItemObj.id.Equals(stickyAccountItem.id))
			{
				continue;
			}

			// Cleared before SelectMeta so the same item is not selected again on a later reload.
			this.craftedAccountItemRef = null;
			this.GetMetaGridView().ScrollToIndex(i);
			this.SelectMeta(item.Meta);
			return;
		}
	}


	public RectTransform GetGuidanceCraftTabTarget()
	{
		// Index 1 is the craft tab: the focused object is used when the craft mode is active and
		// the unfocused one otherwise, and the other array is tried if that slot is missing.
		var target = this.GetModeFilterObject(1, this.selectedType == 1);
		if (target == null)
		{
			target = this.GetModeFilterObject(1, this.selectedType != 1);
		}

		return this.GetRect(target);
	}


	public bool IsGuidanceCraftTabSelected()
	{
		return this.selectedType == 1;
	}


	public RectTransform GetGuidanceCraftableMetaTarget()
	{
		return this.GetGuidanceCraftableMetaTarget(null);
	}


	public RectTransform GetGuidanceCraftableMetaTargetForFirstTeamAxie()
	{
		// Returns null when the first axie in the guidance team has no meta type.
		string metaType = MetaHelper.GetMetaTypeForAxie(MetaHelper.GetFirstAxieInGuidanceTeam());
		if (string.IsNullOrEmpty(metaType))
		{
			return null;
		}

		return this.GetGuidanceCraftableMetaTarget(metaType);
	}


	/// <summary>
	/// Only works in craft mode; it targets the first craft entry that is not of type Essence and,
	/// when a type is given, matches that type.
	/// </summary>
	private RectTransform GetGuidanceCraftableMetaTarget(string targetMetaType)
	{
		if (this.selectedType != 1)
		{
			return null;
		}

		int displayIndex = -1;
		MetaBaseObj targetMetaBase = null;
		for (int i = 0; i < this.displayedMetaItems.Count; i++)
		{
			var item = this.displayedMetaItems[i];
			if (item == null || !item.IsCraft || item.MetaBase == null || string.Equals(item.MetaBase.type, "Essence"))
			{
				continue;
			}

			if (!string.IsNullOrEmpty(targetMetaType) && !MetaHelper.IsMetaBaseType(item.MetaBase, targetMetaType))
			{
				continue;
			}

			displayIndex = i;
			targetMetaBase = item.MetaBase;
			break;
		}

		if (displayIndex < 0 || targetMetaBase == null)
		{
			return null;
		}

		// Scrolling first makes the grid create a cell for the entry, so the visible-cell search
		// below can find it.
		this.GetMetaGridView().ScrollToIndex(displayIndex);
		MetaForgeNodeController targetNode = null;
		// A visible cell counts only if it has the wanted index and its bound base has the wanted
		// name, which guards against a pooled cell still holding other data.
		this.GetMetaGridView().ForEachVisibleCell((cell, visibleIndex) =>
		{
			if (visibleIndex != displayIndex || targetNode != null)
			{
				return;
			}

			var controller = cell.GetComponent<MetaForgeNodeController>();
			if (controller != null
				&& controller.metaBaseObj != null
				&& string.Equals(controller.metaBaseObj.name, targetMetaBase.name))
			{
				targetNode = controller;
			}
		});
		if (targetNode == null)
		{
			return null;
		}

		// The node's meta group is preferred when it is active in the hierarchy, and otherwise the
		// whole node.
		if (targetNode.metaGroup != null && targetNode.metaGroup.gameObject.activeInHierarchy)
		{
			return targetNode.metaGroup.GetComponent<RectTransform>();
		}

		return targetNode.GetComponent<RectTransform>();
	}


	public RectTransform GetGuidanceCraftButtonTarget()
	{
		// Tries the canvas group, then the button, then the root, and uses the first one that is
		// active in the hierarchy; the root is returned even when it is inactive.
		if (this.craftButtonCanvasGroup != null && this.craftButtonCanvasGroup.gameObject.activeInHierarchy)
		{
			return this.craftButtonCanvasGroup.GetComponent<RectTransform>();
		}

		if (this.craftButton != null && this.craftButton.gameObject.activeInHierarchy)
		{
			return this.craftButton.GetComponent<RectTransform>();
		}

		return this.GetRect(this.craftButtonRoot);
	}


	private GameObject GetModeFilterObject(int index, bool focused)
	{
		var collection = focused ? this.filterModeFocusedObjects : this.filterModeUnfocusedObjects;
		if (collection == null || index < 0 || index >= collection.Length)
		{
			return null;
		}

		return collection[index];
	}


	private RectTransform GetRect(GameObject target)
	{
		if (target == null)
		{
			return null;
		}

		return target.GetComponent<RectTransform>();
	}


	/// <summary>
	/// Sets up the manage buttons for an owned crystal. The essence item type is the meta type name
	/// followed by "Essence", so a type T must have an ItemBaseType member named TEssence, or
	/// Enum.Parse throws.
	/// </summary>
	public void RefreshButton(MetaObj meta)
	{
		MetaBaseObj metaBase = meta.metaBaseObj;
		string essenceTypeString = metaBase.type + "Essence";
		ItemBaseType essenceType = (ItemBaseType)Enum.Parse(typeof(ItemBaseType), essenceTypeString);
		ItemBaseObj essenceBase = AxieDatabaseHelper.GetItemBaseByType(essenceType.ToString());


		// Upgrade costs are shown as owned/required, and the preview pairs this grade's sprite
		// with the next grade's sprite of the same type.
		if (metaBase.upgradable >= 1)
		{
			int essenceQuantity = AxieSessionHelper.GetAccountItemQuantityByType(essenceType);
			int shardQuantity = AxieSessionHelper.GetAccountWallet().shardAmount;
			this.upgradeEssenceImage.sprite = ResourceHelper.LoadItemSprite(essenceBase.imageUrl);
			this.upgradeEssenceCostText.text = essenceQuantity.ToString() + '/' + metaBase.upgradeEssenceRequired.ToString();
			this.upgradeShardCostText.text = shardQuantity.ToString() + '/' + metaBase.upgradeShardRequired.ToString();
			// The 0% format multiplies by 100 and rounds to a whole percent, so an upgradeRate of
			// 0.35 shows "35% Success".
			this.upgradeSuccessRateText.text = String.Format("{0:0%}", metaBase.upgradeRate) + " Success";
			MetaBaseObj nextMetaBase = AxieDatabaseHelper.GetMetaBaseByTypeAndGrade(metaBase.type, metaBase.grade + 1);
			this.upgradeOldMetaImage.sprite = ResourceHelper.LoadMetaSprite(metaBase.name);
			this.upgradeNewMetaImage.sprite = ResourceHelper.LoadMetaSprite(nextMetaBase.name);
			// The upgrade button is enabled only when both essence and shards cover the upgrade
			// cost.
			this.SetUpgradeButtonState(essenceQuantity >= metaBase.upgradeEssenceRequired && shardQuantity >= metaBase.upgradeShardRequired);
			this.upgradeButtonRoot.SetActive(true);
			this.upgradeStatsRoot.SetActive(true);

		}
		else
		{
			this.upgradeStatsRoot.SetActive(false);
			this.upgradeButtonRoot.SetActive(false);
		}

		// Salvage shows the essence returned; an equipped crystal gets the unequip button and a
		// dimmed, non-interactive salvage button.
		if (metaBase.salvagable >= 1)
		{
			this.salvageEssenceImage.sprite = ResourceHelper.LoadItemSprite(essenceBase.imageUrl);
			this.salvageGainText.text = '+' + metaBase.salvageReturn.ToString();

			// Reads selectedMetaRef, so SelectMeta must set it before calling this method.
			if (AxieSessionHelper.IsMetaCrystalBeingUsed(this.selectedMetaRef.accountItemObj.id))
			{
				this.unequipButton.SetActive(true);
				this.salvageButtonCanvasGroup.alpha = 0.5f;
				this.salvageButtonCanvasGroup.interactable = false;
			}
			else
			{
				this.unequipButton.SetActive(false);
				this.salvageButtonCanvasGroup.alpha = 1f;
				this.salvageButtonCanvasGroup.interactable = true;
			}
			this.salvageButtonRoot.SetActive(true);
		}
		else
		{
			// A crystal that cannot be salvaged still shows the unequip button while it is
			// equipped.
			if (AxieSessionHelper.IsMetaCrystalBeingUsed(this.selectedMetaRef.accountItemObj.id))
			{
				this.unequipButton.SetActive(true);
			}
			else
			{
				this.unequipButton.SetActive(false);
			}
			this.salvageButtonRoot.SetActive(false);
		}

		// The manage section is shown when the crystal can be upgraded or salvaged.
		if (metaBase.salvagable >= 1 || metaBase.upgradable >= 1)
		{
			this.manageButtonRoot.SetActive(true);
		}
		else
		{
			this.manageButtonRoot.SetActive(false);
		}

		// Owned crystals cannot be crafted, so both craft sections are hidden.
		this.craftButtonRoot.SetActive(false);
		this.craftEssenceButtonRoot.SetActive(false);
	}

	public void RefreshFavouriteButton()
	{
		// A selection counts only if it has an account item with a non-empty id.
		bool hasSelection = this.selectedMetaRef != null
			&& this.selectedMetaRef.accountItemObj != null
			&& !string.IsNullOrEmpty(this.selectedMetaRef.accountItemObj.id);

		if (this.favouriteButtonRoot != null)
		{
			this.favouriteButtonRoot.SetActive(hasSelection);
		}

		bool isFavourite = hasSelection && MetaCrystalFavouriteHelper.IsFavourite(this.selectedMetaRef.accountItemObj.id);
		if (this.starOnRoot != null)
		{
			this.starOnRoot.SetActive(isFavourite);
		}

		if (this.starOffRoot != null)
		{
			// With nothing selected both stars are hidden; with a selection exactly one of them is
			// shown.
			this.starOffRoot.SetActive(hasSelection && !isFavourite);
		}
	}

	private void DisplayFavouriteLimitReachedMessage()
	{
		this.lobbyController.DisplayMessagePanel("Unavailable", "You can only favourite up to " + MetaCrystalFavouriteHelper.GetMaxFavouriteCount() + " meta crystals.");
	}

	/// <summary>
	/// Flips the favourite state of the selected crystal. A refused change is reported as the
	/// favourite limit being reached.
	/// </summary>
	public void ToggleFavouriteSelectedMeta()
	{
		MasterAudio.PlaySoundAndForget("ButtonClick");

		if (this.selectedMetaRef == null || this.selectedMetaRef.accountItemObj == null || string.IsNullOrEmpty(this.selectedMetaRef.accountItemObj.id))
		{
			return;
		}

		string selectedAccountItemID = this.selectedMetaRef.accountItemObj.id;
		bool isCurrentlyFavourite = MetaCrystalFavouriteHelper.IsFavourite(selectedAccountItemID);
		bool desiredState = !isCurrentlyFavourite;
		if (!MetaCrystalFavouriteHelper.TrySetFavourite(
			selectedAccountItemID,
			desiredState,
			AxieSessionHelper.GetMetaList()))
		{
			this.DisplayFavouriteLimitReachedMessage();
			this.RefreshFavouriteButton();
			return;
		}

		this.RefreshFavouriteButton();
		// The list order depends on favourites, so the item is remembered and selected again after
		// the reload moves it.
		this.craftedAccountItemRef = this.selectedMetaRef.accountItemObj;
		this.ReloadAllMetaList();
	}



	/// <summary>
	/// A base of type "Essence" uses the fragment path, where essences are crafted in quantity; any
	/// other base uses the single meta craft path with essence and shard costs.
	/// </summary>
	public void RefreshButton(MetaBaseObj meta)
	{
		if (meta.type.Equals("Essence"))
		{
			this.SetFragmentCost(meta);
			this.RefreshQuantity();
			this.craftingMeta = false;
		}
		else
		{
			// Same essence type naming as the owned-crystal version: the base type followed by
			// "Essence".
			int essenceCost = meta.essenceRequired;
			int shardCost = meta.shardRequired;
			string essenceTypeString = meta.type + "Essence";
			ItemBaseType essenceType = (ItemBaseType)Enum.Parse(typeof(ItemBaseType), essenceTypeString);
			ItemBaseObj essenceBase = AxieDatabaseHelper.GetItemBaseByType(essenceType.ToString());

			int essenceQuantity = AxieSessionHelper.GetAccountItemQuantityByType(essenceType);
			int shardQuantity = AxieSessionHelper.GetAccountWallet().shardAmount;

			this.essenceImage.sprite = ResourceHelper.LoadItemSprite(essenceBase.imageUrl);
			this.essenceCostText.text = essenceQuantity.ToString() + '/' + essenceCost.ToString();
			this.shardCostText.text = shardQuantity.ToString() + '/' + shardCost.ToString();

			// A button that cannot be afforded is dimmed to half alpha and stops receiving clicks.
			if (essenceQuantity >= essenceCost && shardQuantity >= shardCost)
			{
				this.craftButtonCanvasGroup.interactable = true;
				this.craftButtonCanvasGroup.blocksRaycasts = true;
				this.craftButtonCanvasGroup.alpha = 1;
			}
			else
			{
				this.craftButtonCanvasGroup.interactable = false;
				this.craftButtonCanvasGroup.blocksRaycasts = false;
				this.craftButtonCanvasGroup.alpha = 0.5f;
			}

			this.craftButtonRoot.SetActive(true);
			this.craftEssenceButtonRoot.SetActive(false);
			this.manageButtonRoot.SetActive(false);
			// Meta crafts send craftQuantity in the request, so it is reset to 1 here; the
			// fragment path keeps the last chosen quantity.
			this.craftQuantity = 1;
			this.craftingMeta = true;
		}
	}


	/// <summary>
	/// Shows only the essence craft section, after refreshing its costs.
	/// </summary>
	public void SetFragmentCost(MetaBaseObj meta)
	{
		this.RefreshQuantity();
		this.craftEssenceButtonRoot.SetActive(true);
		this.craftButtonRoot.SetActive(false);
		this.manageButtonRoot.SetActive(false);
	}


	/// <summary>
	/// Recomputes the fragment costs for the current quantity and sets the four quantity buttons.
	/// With the defaults, a quantity of 5 needs 50 fragments and 5000 shards. At the maximum both
	/// add buttons are disabled, and at the minimum both minus buttons are disabled.
	/// </summary>
	public void RefreshQuantity()
	{

		int fragmentCost = this.fragmentRequiredPerCraft * this.craftQuantity;
		int shardCost = this.shardRequiredPerCraft * this.craftQuantity;
		int fragmentQuantity = AxieSessionHelper.GetAccountItemQuantityByType(ItemBaseType.MetaFragment);
		int shardQuantity = AxieSessionHelper.GetAccountWallet().shardAmount;

		this.itemQuantityText.text = this.craftQuantity.ToString();
		this.fragmentCostText.text = fragmentQuantity.ToString() + '/' + fragmentCost.ToString();
		this.fragmentShardCostText.text = shardQuantity.ToString() + '/' + shardCost.ToString();

		if (fragmentQuantity >= fragmentCost && shardQuantity >= shardCost)
		{
			this.craftEssenceButtonCanvasGroup.interactable = true;
			this.craftEssenceButtonCanvasGroup.blocksRaycasts = true;
			this.craftEssenceButtonCanvasGroup.alpha = 1;
		}
		else
		{
			this.craftEssenceButtonCanvasGroup.interactable = false;
			this.craftEssenceButtonCanvasGroup.blocksRaycasts = false;
			this.craftEssenceButtonCanvasGroup.alpha = 0.5f;
		}

		if (this.craftQuantity >= ForgeController.MAX_CRAFT_QUANTITY)
		{
			this.addQuantityButtonGroup.alpha = 0.5f;
			this.addQuantityButtonGroup.interactable = false;
			this.addTenQuantityButtonGroup.alpha = 0.5f;
			this.addTenQuantityButtonGroup.interactable = false;
			// This branch is only reached at the maximum, so the minimum check here only matters
			// if MIN_CRAFT_QUANTITY is not below MAX_CRAFT_QUANTITY.
			if (this.craftQuantity <= ForgeController.MIN_CRAFT_QUANTITY)
			{
				this.minusQuantityButtonGroup.alpha = 0.5f;
				this.minusQuantityButtonGroup.interactable = false;
				this.minusTenQuantityButtonGroup.alpha = 0.5f;
				this.minusTenQuantityButtonGroup.interactable = false;
			}
			else
			{
				this.minusQuantityButtonGroup.alpha = 1f;
				this.minusQuantityButtonGroup.interactable = true;
				this.minusTenQuantityButtonGroup.alpha = 1f;
				this.minusTenQuantityButtonGroup.interactable = true;
			}
		}
		else
		{
			if (this.craftQuantity <= ForgeController.MIN_CRAFT_QUANTITY)
			{
				this.addQuantityButtonGroup.alpha = 1f;
				this.addQuantityButtonGroup.interactable = true;
				this.addTenQuantityButtonGroup.alpha = 1f;
				this.addTenQuantityButtonGroup.interactable = true;
				this.minusQuantityButtonGroup.alpha = 0.5f;
				this.minusQuantityButtonGroup.interactable = false;
				this.minusTenQuantityButtonGroup.alpha = 0.5f;
				this.minusTenQuantityButtonGroup.interactable = false;
			}
			else
			{
				this.addQuantityButtonGroup.alpha = 1f;
				this.addQuantityButtonGroup.interactable = true;
				this.addTenQuantityButtonGroup.alpha = 1f;
				this.addTenQuantityButtonGroup.interactable = true;
				this.minusQuantityButtonGroup.alpha = 1f;
				this.minusQuantityButtonGroup.interactable = true;
				this.minusTenQuantityButtonGroup.alpha = 1f;
				this.minusTenQuantityButtonGroup.interactable = true;
			}
		}
	}


	public void RefreshModeTab()
	{
		for (int i = 0; i < this.filterModeFocusedObjects.Length; i++)
		{
			// The tab whose index equals selectedType is shown focused and every other tab
			// unfocused.
			if (i.Equals(this.selectedType))
			{
				this.filterModeFocusedObjects[i].SetActive(true);
				this.filterModeUnfocusedObjects[i].SetActive(false);
			}
			else
			{
				this.filterModeFocusedObjects[i].SetActive(false);
				this.filterModeUnfocusedObjects[i].SetActive(true);
			}
		}
	}


	/// <summary>
	/// Sends a craft for the selected base, looking up the item base by the base's name. The busy
	/// label goes on whichever craft button the current path shows.
	/// </summary>
	public void CraftMeta()
	{
		ItemBaseObj itemBase = AxieDatabaseHelper.GetItemBaseByName(this.selectedMetaBaseRef.name);

		MasterAudio.PlaySoundAndForget("ButtonClick");
		var craftBusyTarget = this.craftingMeta
			? LobbyBusyButtonUtility.Prepare(this.craftButtonCanvasGroup, "Crafting...")
			: LobbyBusyButtonUtility.Prepare(this.craftEssenceButtonCanvasGroup, "Crafting...");
		// Returns early when another forge request already holds the shared key.
		if (!this.lobbyController.TryBeginInlineRequest(ForgeController.ForgeMutationRequestKey, craftBusyTarget))
		{
			return;
		}

		GenericItemBaseRequestData requestDataItemClass = new GenericItemBaseRequestData(AxieSessionHelper.GetAccountWallet().id, itemBase.id, this.craftQuantity);

		APIHelper.CraftMeta(new GenericItemBaseRequest { data = requestDataItemClass }, new UnityAction(this.CheckCraftMetaResponseAndRefresh));
	}


	/// <summary>
	/// Applies a craft result only when a response exists and its resultCode is "0".
	/// </summary>
	public void CheckCraftMetaResponseAndRefresh()
	{
		if (APIHelper.instance.craftMetaResponse != null && APIHelper.instance.craftMetaResponse.resultCode.Equals("0"))
		{
			this.postCrafting = true;
			var obtainedAccountItem = APIHelper.instance.craftMetaResponse.data.obtainedItems;
			LobbyUiScope refreshScope;
			// A meta craft adds the new crystal locally and deducts the base's essence and shard
			// cost once, while the craft count grows by craftQuantity. The first obtained item is
			// remembered so the inventory reload selects it.
			if (this.craftingMeta)
			{
				AxieSessionHelper.AddAccountItem(obtainedAccountItem);
				this.obtainedController.SetObtainedList(APIHelper.instance.craftMetaResponse.data);
				this.obtainedController.ActivateShine();
				string essenceTypeString = this.selectedMetaBaseRef.type + "Essence";
				var essenceType = (ItemBaseType)Enum.Parse(typeof(ItemBaseType), essenceTypeString);
				int essenceCost = this.selectedMetaBaseRef.essenceRequired;
				AxieSessionHelper.ReduceAccountItemQuantityByType(essenceType, essenceCost);
				AxieSessionHelper.UpdateShardSpent(this.selectedMetaBaseRef.shardRequired);
				AxieSessionHelper.UpdateMetaCraftCount(this.craftQuantity);
				this.obtainedController.DisplayObtainedPanel();
				this.craftedAccountItemRef = obtainedAccountItem[0];
			}
			else
			{
				// An essence craft deducts the costs multiplied by quantity and adds the essence
				// quantities; the selection is not kept.
				this.craftedAccountItemRef = null;
				int shardCost = this.shardRequiredPerCraft * this.craftQuantity;
				int fragmentCost = this.fragmentRequiredPerCraft * this.craftQuantity;
				AxieSessionHelper.ReduceAccountItemQuantityByType(ItemBaseType.MetaFragment, fragmentCost);
				AxieSessionHelper.UpdateShardSpent(shardCost);
				AxieSessionHelper.AddAccountItemQuantity(APIHelper.instance.craftMetaResponse.data.obtainedItems);
				this.obtainedController.SetObtainedList(APIHelper.instance.craftMetaResponse.data);
				this.obtainedController.DisplayObtainedPanel();
			}

			refreshScope =
				LobbyUiScope.Header
				 | LobbyUiScope.Items
				 | LobbyUiScope.Shop
				 | LobbyUiScope.Forge
				 | LobbyUiScope.Marketplace;
			// Only meta crafts also refresh the quests scope.
			if (this.craftingMeta)
			{
				refreshScope |= LobbyUiScope.Quests;
			}

			this.lobbyController.RefreshUi(refreshScope);
			this.lobbyController.EndInlineRequest(ForgeController.ForgeMutationRequestKey);
		}
		else
		{
			this.lobbyController.EndInlineRequest(ForgeController.ForgeMutationRequestKey);
			this.lobbyController.DisplayErrorPanel(APIHelper.instance.craftMetaResponse.resultMessage);
		}

	}


	/// <summary>
	/// Affordability is checked again before sending, because the session may have changed since
	/// the button was enabled; if the check fails the button is disabled and nothing is sent.
	/// </summary>
	public void UpgradeMeta()
	{
		if (this.selectedMetaRef == null || this.selectedMetaRef.metaBaseObj == null || !this.CanAffordUpgrade(this.selectedMetaRef.metaBaseObj))
		{
			this.SetUpgradeButtonState(false);
			return;
		}

		MasterAudio.PlaySoundAndForget("ButtonClick");
		var upgradeBusyTarget = LobbyBusyButtonUtility.Prepare(this.upgradeButtonCanvasGroup, "Upgrading...");
		if (!this.lobbyController.TryBeginInlineRequest(ForgeController.ForgeMutationRequestKey, upgradeBusyTarget))
		{
			return;
		}

		GenericItemRequestData requestData = new GenericItemRequestData(AxieSessionHelper.GetAccountWallet().id, this.selectedMetaRef.accountItemObj.id);

		APIHelper.UpgradeMeta(new GenericItemRequest { data = requestData }, new UnityAction(this.CheckUpgradeMetaResponseAndRefresh));
	}

	private bool CanAffordUpgrade(MetaBaseObj metaBase)
	{
		if (metaBase == null)
		{
			return false;
		}

		// Uses the same essence type naming as RefreshButton; the upgrade is affordable only when
		// both essence and shards meet the upgrade requirement.
		string essenceTypeString = metaBase.type + "Essence";
		var essenceType = (ItemBaseType)Enum.Parse(typeof(ItemBaseType), essenceTypeString);
		int essenceQuantity = AxieSessionHelper.GetAccountItemQuantityByType(essenceType);
		int shardQuantity = AxieSessionHelper.GetAccountWallet().shardAmount;
		return essenceQuantity >= metaBase.upgradeEssenceRequired && shardQuantity >= metaBase.upgradeShardRequired;
	}

	/// <summary>
	/// Sets the state on the Button, on the button's canvas group (falling back to one on the root)
	/// and on every Selectable under the root, including inactive ones because of the true
	/// argument.
	/// </summary>
	private void SetUpgradeButtonState(bool canUpgrade)
	{
		if (this.upgradeButton != null)
		{
			this.upgradeButton.interactable = canUpgrade;
		}

		var canvasGroup = this.upgradeButtonCanvasGroup;
		if (canvasGroup == null && this.upgradeButtonRoot != null)
		{
			canvasGroup = this.upgradeButtonRoot.GetComponent<CanvasGroup>();
		}

		if (canvasGroup != null)
		{
			canvasGroup.interactable = canUpgrade;
			canvasGroup.blocksRaycasts = canUpgrade;
			canvasGroup.alpha = canUpgrade ? 1f : 0.5f;
		}

		if (this.upgradeButtonRoot != null)
		{
			var selectables = this.upgradeButtonRoot.GetComponentsInChildren<Selectable>(true);
			for (int i = 0; i < selectables.Length; i++)
			{
				if (selectables[i] != null)
				{
					selectables[i].interactable = canUpgrade;
				}
			}
		}
	}


	/// <summary>
	/// A response that succeeds with at least one obtained item is an upgrade; a response that
	/// succeeds with none is a failed roll, which shows a message and keeps the filters for the
	/// next initialization.
	/// </summary>
	public void CheckUpgradeMetaResponseAndRefresh()
	{
		if (APIHelper.instance.upgradeMetaResponse != null && APIHelper.instance.upgradeMetaResponse.resultCode.Equals("0"))
		{
			var obtainedAccountItem = APIHelper.instance.upgradeMetaResponse.data.obtainedItems;
			if (obtainedAccountItem.Count > 0)
			{
				AccountItemObj newAccountItem = obtainedAccountItem[0];
				AxieSessionHelper.UpdateAccountItem(newAccountItem);
				this.obtainedController.ResetObtainedList();
				ItemBaseObj newItemBase = AxieDatabaseHelper.GetItemBaseById(newAccountItem.accountItemItemBaseId);
				this.obtainedController.SetEquipObtained(newItemBase);
				this.obtainedController.SetTitle("Success");
				this.obtainedController.ActivateShine();
				this.obtainedController.DisplayObtainedPanel();
			}
			else
			{
				this.lobbyController.DisplayMessagePanel("Failed", "Upgrade Failed");
				this.noRefreshFilter = true;
			}
			// In both cases the selected crystal is remembered for reselection, and the essence
			// and shard costs are deducted, with shards taken directly from the cached wallet.
			this.craftedAccountItemRef = this.selectedMetaRef.accountItemObj;
			MetaBaseObj metaBaseObj = this.selectedMetaRef.metaBaseObj;
			string essenceTypeString = metaBaseObj.type + "Essence";
			var essenceType = (ItemBaseType)Enum.Parse(typeof(ItemBaseType), essenceTypeString);
			int essenceCost = metaBaseObj.upgradeEssenceRequired;
			AxieSessionHelper.ReduceAccountItemQuantityByType(essenceType, essenceCost);
			AxieSessionHelper.GetAccountWallet().shardAmount -= metaBaseObj.upgradeShardRequired;
			this.lobbyController.RefreshUi(
				LobbyUiScope.Header
				 | LobbyUiScope.Items
				 | LobbyUiScope.Shop
				 | LobbyUiScope.Forge
				 | LobbyUiScope.Marketplace);
			this.lobbyController.EndInlineRequest(ForgeController.ForgeMutationRequestKey);
		}
		else
		{
			this.lobbyController.EndInlineRequest(ForgeController.ForgeMutationRequestKey);
			this.lobbyController.DisplayErrorPanel(APIHelper.instance.upgradeMetaResponse.resultMessage);
		}
	}


	public void InitiateSalvageMeta()
	{
		MasterAudio.PlaySoundAndForget("ButtonClick");
		// Salvage only starts after the confirmation dialog accepts.
		this.confirmationController.GetConfirmation(new UnityAction(this.SalvageMeta));
	}


	public void SalvageMeta()
	{
		MasterAudio.PlaySoundAndForget("ButtonClick");
		var salvageBusyTarget = LobbyBusyButtonUtility.Prepare(this.salvageButtonCanvasGroup, "Salvaging...");
		if (!this.lobbyController.TryBeginInlineRequest(ForgeController.ForgeMutationRequestKey, salvageBusyTarget))
		{
			return;
		}

		// Sends the selected crystal's account item id, so selectedMetaRef must still be set when
		// the confirmation calls this method.
		GenericItemRequestData requestData = new GenericItemRequestData(AxieSessionHelper.GetAccountWallet().id, this.selectedMetaRef.accountItemObj.id);

		APIHelper.SalvageMeta(new GenericItemRequest { data = requestData }, new UnityAction(this.CheckSalvageMetaResponseAndRefresh));
	}


	public void CheckSalvageMetaResponseAndRefresh()
	{
		if (APIHelper.instance.salvageMetaResponse != null && APIHelper.instance.salvageMetaResponse.resultCode.Equals("0"))
		{
			// Adds the returned essences and removes the salvaged crystal from the session by the
			// selected crystal's id.
			AxieSessionHelper.AddAccountItemQuantity(APIHelper.instance.salvageMetaResponse.data.obtainedItems);
			AxieSessionHelper.RemoveAccountItemFromAccountItemList(this.selectedMetaRef.accountItemObj.id);
			this.obtainedController.SetObtainedList(APIHelper.instance.salvageMetaResponse.data);
			this.obtainedController.DisplayObtainedPanel();
			this.lobbyController.RefreshUi(
				LobbyUiScope.Header
				 | LobbyUiScope.Items
				 | LobbyUiScope.Shop
				 | LobbyUiScope.Forge
				 | LobbyUiScope.Marketplace);
			this.lobbyController.EndInlineRequest(ForgeController.ForgeMutationRequestKey);
		}
		else
		{
			this.lobbyController.EndInlineRequest(ForgeController.ForgeMutationRequestKey);
			this.lobbyController.DisplayErrorPanel(APIHelper.instance.salvageMetaResponse.resultMessage);
		}
	}


	/// <summary>
	/// Fills the details panel for an owned crystal. DeselectAllNodes runs first, so both
	/// references are null and the panel is hidden until it is filled.
	/// </summary>
	public void SelectMeta(MetaObj meta)
	{
		this.DeselectAllNodes();

		if (meta != null)
		{
			ItemBaseObj itemBase = meta.accountItemObj.ItemBase;
			MetaBaseObj metaBase = meta.metaBaseObj;

			this.metaNameText.text = metaBase.name;
			this.metaRankText.text = AxieDatabaseHelper.GetItemRankName(itemBase.rank);
			this.metaImage.sprite = ResourceHelper.LoadMetaSprite(metaBase.name);
			this.affinityImage.sprite = ResourceHelper.LoadGemSprite(metaBase.affinity);

			// Every trait and special row is hidden first so rows left over from a previous
			// selection do not stay visible; the upgrade lists must be at least as long as the
			// root lists.
			for (int i = 0; i < this.traitRoots.Count; i++)
			{
				this.traitRoots[i].SetActive(false);
				this.traitUpgradeRoots[i].SetActive(false);
			}

			for (int i = 0; i < this.specialRoots.Count; i++)
			{
				this.specialRoots[i].SetActive(false);
				this.specialUpgradeRoots[i].SetActive(false);
			}

			// Row i shows trait i, so the UI needs as many rows as the crystal has traits. The
			// description is formatted with {0} as the factor and {1} and {2} as the base's
			// minimum and maximum.
			if (meta.traits != null && meta.traits.Count > 0)
			{
				for (int i = 0; i < meta.traits.Count; i++)
				{
					var trait = meta.traits[i];
					MetaTraitType traitType = trait.GetMetaTraitType();
					MetaTraitBaseObj traitBase = metaBase.FindMetaTraitBase(traitType);
					this.traitTypeTexts[i].text = MetaDescHelper.GetMetaTraitName(traitType);
					this.traitTypeTexts[i].color = this.baseColor;
					this.traitValueTexts[i].text = String.Format(MetaDescHelper.GetMetaTraitDesc(traitType), trait.factor, traitBase.minFactor, traitBase.maxFactor);
					this.traitValueTexts[i].color = this.baseColor;
					this.traitBorderImages[i].sprite = this.baseBorder;
					this.traitRoots[i].SetActive(true);
				}
			}

			if (meta.specials != null && meta.specials.Count > 0)
			{
				for (int i = 0; i < meta.specials.Count; i++)
				{
					var special = meta.specials[i];
					MetaTraitType specialType = special.GetMetaTraitType();
					MetaTraitBaseObj specialBase = metaBase.FindMetaTraitBase(specialType);
					this.specialTypeTexts[i].text = MetaDescHelper.GetMetaTraitName(specialType);
					this.specialTypeTexts[i].color = this.specialColor;
					this.specialValueTexts[i].text = String.Format(MetaDescHelper.GetMetaTraitDesc(specialType), special.factor, specialBase.minFactor, specialBase.maxFactor);
					this.specialValueTexts[i].color = this.specialColor;
					this.specialBorderImages[i].sprite = this.specialBorder;
					this.specialRoots[i].SetActive(true);
				}
			}

			// For an upgradable crystal below the maximum grade, extra rows mark the slots the
			// next grade adds. For example, with traitsNo 2 and a next grade with 3, row 2 shows
			// Trait/Random with its upgrade marker.
			if (metaBase.upgradable >= 1 && metaBase.grade < AxieDatabaseHelper.GetMaxMetaGrade())
			{
				MetaBaseObj nextMetaBase = AxieDatabaseHelper.GetMetaBaseByTypeAndGrade(metaBase.type, metaBase.grade + 1);

				int traitDiff = nextMetaBase.traitsNo - metaBase.traitsNo;
				if (traitDiff > 0)
				{
					for (int i = 0; i < traitDiff; i++)
					{
						int actualIndex = metaBase.traitsNo + i;
						this.traitTypeTexts[actualIndex].text = "Trait";
						this.traitTypeTexts[actualIndex].color = this.baseColor;
						this.traitValueTexts[actualIndex].text = "Random";
						this.traitValueTexts[actualIndex].color = this.baseColor;
						this.traitBorderImages[actualIndex].sprite = this.baseBorder;
						this.traitRoots[actualIndex].SetActive(true);
						this.traitUpgradeRoots[actualIndex].SetActive(true);
					}
				}

				int specialDiff = nextMetaBase.specialsNo - metaBase.specialsNo;
				if (specialDiff > 0)
				{
					for (int i = 0; i < specialDiff; i++)
					{
						int actualIndex = metaBase.specialsNo + i;
						this.specialTypeTexts[actualIndex].text = "Special Trait";
						this.specialTypeTexts[actualIndex].color = this.specialColor;
						this.specialValueTexts[actualIndex].text = "Random";
						this.specialValueTexts[actualIndex].color = this.specialColor;
						this.specialBorderImages[actualIndex].sprite = this.specialBorder;
						this.specialRoots[actualIndex].SetActive(true);
						this.specialUpgradeRoots[actualIndex].SetActive(true);
					}
				}
			}

			// Set before RefreshButton, which reads selectedMetaRef to check whether the crystal
			// is equipped.
			this.selectedMetaRef = meta;
			this.RefreshFavouriteButton();
			this.RefreshButton(meta);
			this.metaDetailsPanel.SetActive(true);
			// The panel has just been activated, so its layout is rebuilt at once.
			this.ForceMetaLayout();
			this.RefreshVisibleMetaNodes();
		}
		else
		{
			this.RefreshVisibleMetaNodes();
			this.HideDetails();
		}


	}


	/// <summary>
	/// Returns the first bound controller whose metaObj equals the given crystal under
	/// MetaObj.Equals, or null.
	/// </summary>
	public MetaForgeNodeController FindNode(MetaObj meta)
	{
		if (this.metaForgeNodeControllers != null)
		{
			foreach (var currentNode in this.metaForgeNodeControllers)
			{
				if (currentNode != null
					&& currentNode.metaObj is MetaObj currentMeta
					&& currentMeta.Equals(meta))
				{
					return currentNode;
				}
			}
		}

		return null;
	}


	/// <summary>
	/// Fills the details panel for a craftable base: every trait and special slot shows a Random
	/// placeholder without an upgrade marker, and special rows use the base colour and base border.
	/// </summary>
	public void SelectMeta(MetaBaseObj metaBase)
	{
		this.DeselectAllNodes();

		if (metaBase != null)
		{

			// The rank and sprite come from the item base found by the meta base's name, so a base
			// without a matching item base fails here.
			ItemBaseObj itemBase = AxieDatabaseHelper.GetItemBaseByName(metaBase.name);

			this.metaNameText.text = metaBase.name;
			this.metaRankText.text = AxieDatabaseHelper.GetItemRankName(itemBase.rank);
			this.metaImage.sprite = ResourceHelper.LoadMetaSprite(itemBase.name);
			this.affinityImage.sprite = ResourceHelper.LoadGemSprite(metaBase.affinity);

			for (int i = 0; i < this.traitRoots.Count; i++)
			{
				this.traitRoots[i].SetActive(false);
				this.traitUpgradeRoots[i].SetActive(false);
			}

			for (int i = 0; i < this.specialRoots.Count; i++)
			{
				this.specialRoots[i].SetActive(false);
				this.specialUpgradeRoots[i].SetActive(false);
			}

			if (metaBase.traitsNo > 0)
			{
				for (int i = 0; i < metaBase.traitsNo; i++)
				{
					this.traitTypeTexts[i].text = "Trait";
					this.traitTypeTexts[i].color = this.baseColor;
					this.traitValueTexts[i].text = "Random";
					this.traitValueTexts[i].color = this.baseColor;
					this.traitBorderImages[i].sprite = this.baseBorder;
					this.traitRoots[i].SetActive(true);
					this.traitUpgradeRoots[i].SetActive(false);
				}
			}

			if (metaBase.specialsNo > 0)
			{
				for (int i = 0; i < metaBase.specialsNo; i++)
				{
					this.specialTypeTexts[i].text = "Special Trait";
					this.specialTypeTexts[i].color = this.baseColor;
					this.specialValueTexts[i].text = "Random";
					this.specialValueTexts[i].color = this.baseColor;
					this.specialBorderImages[i].sprite = this.baseBorder;
					this.specialRoots[i].SetActive(true);
					this.specialUpgradeRoots[i].SetActive(false);
				}
			}

			// Set before RefreshButton and kept for CraftMeta, which reads the selected base's
			// name and costs.
			this.selectedMetaBaseRef = metaBase;
			this.RefreshButton(metaBase);
			this.metaDetailsPanel.SetActive(true);
			this.ForceMetaLayout();
			this.RefreshVisibleMetaNodes();
		}
		else
		{
			this.RefreshVisibleMetaNodes();
			this.HideDetails();
		}
	}



	public void HideDetails()
	{
		// Called after the selection references are cleared, so the favourite button and both
		// stars end up hidden.
		this.RefreshFavouriteButton();
		this.metaDetailsPanel.SetActive(false);
	}

	public void AddQuantity(int quantity)
	{
		// Adds and caps at the maximum: for example, 95 plus 10 becomes 99.
		int tempQ = this.craftQuantity + quantity;
		if (tempQ < ForgeController.MAX_CRAFT_QUANTITY)
		{
			this.craftQuantity = tempQ;
		}
		else
		{
			this.craftQuantity = ForgeController.MAX_CRAFT_QUANTITY;
		}
		this.RefreshQuantity();
	}

	public void MinusQuantity(int quantity)
	{
		// Subtracts and floors at the minimum: for example, 5 minus 10 becomes 1.
		int tempQ = this.craftQuantity - quantity;
		if (tempQ > ForgeController.MIN_CRAFT_QUANTITY)
		{
			this.craftQuantity = tempQ;
		}
		else
		{
			this.craftQuantity = ForgeController.MIN_CRAFT_QUANTITY;
		}
		this.RefreshQuantity();
	}

	public void RefreshFilterText()
	{
		// Both indices must be in range for the database filter arrays.
		this.effectFilterText.text = AxieDatabaseHelper.GetMetaEffectFilters()[this.filterEffectIndex];
		this.typeFilterText.text = AxieDatabaseHelper.GetMetaTypeFilters()[this.filterTypeIndex];
	}


	public void RefreshGradeSelection()
	{
		for (int i = 0; i < this.gradeSelectedRoots.Length; i++)
		{
			this.gradeSelectedRoots[i].SetActive(false);
		}
		// filterGradeIndex must be a valid index into gradeSelectedRoots.
		this.gradeSelectedRoots[this.filterGradeIndex].SetActive(true);
	}


	public void SelectGrade(int gradeIndex)
	{
		this.filterGradeIndex = gradeIndex;
		this.DeselectAllNodes();
		this.RefreshGradeSelection();
		this.FilterDisplayMetaList();
	}


	public void PrevEffectFilter()
	{
		// Wraps around: stepping back from 0 goes to the last effect filter.
		this.filterEffectIndex--;
		if (this.filterEffectIndex < 0)
		{
			this.filterEffectIndex = AxieDatabaseHelper.GetMetaEffectFilters().Length - 1;
		}

		this.DeselectAllNodes();
		this.RefreshFilterText();
		this.FilterDisplayMetaList();
	}


	public void NextEffectFilter()
	{
		// Wraps around: stepping past the last effect filter goes back to 0.
		this.filterEffectIndex++;
		if (this.filterEffectIndex >= AxieDatabaseHelper.GetMetaEffectFilters().Length)
		{
			this.filterEffectIndex = 0;
		}

		this.DeselectAllNodes();
		this.RefreshFilterText();
		this.FilterDisplayMetaList();
	}


	public void PrevTypeFilter()
	{
		this.filterTypeIndex--;
		if (this.filterTypeIndex < 0)
		{
			this.filterTypeIndex = AxieDatabaseHelper.GetMetaTypeFilters().Length - 1;
		}

		this.DeselectAllNodes();
		this.RefreshFilterText();
		this.FilterDisplayMetaList();
	}


	public void NextTypeFilter()
	{
		this.filterTypeIndex++;
		if (this.filterTypeIndex >= AxieDatabaseHelper.GetMetaTypeFilters().Length)
		{
			this.filterTypeIndex = 0;
		}

		this.DeselectAllNodes();
		this.RefreshFilterText();
		this.FilterDisplayMetaList();
	}


	/// <summary>
	/// Each step narrows filteredMetaList further, so a crystal has to pass the effect, type and
	/// grade filters together.
	/// </summary>
	public void FilterMetaList()
	{
		this.FilterListByEffect();
		this.FilterListByType();
		this.FilterListByGrade();
	}


	public void FilterDisplayMetaList()
	{
		if (this.selectedType == 0)
		{
			this.FilterMetaInventoryList();
		}
		else
		{
			this.FilterCraftableMetaList();
		}
	}


	/// <summary>
	/// A crystal passes if any of its traits or specials has the chosen effect type; the None entry
	/// leaves the list unchanged.
	/// </summary>
	public void FilterListByEffect()
	{
		List<MetaObj> tempList = new List<MetaObj>() { };
		MetaTraitType selectedEffect = AxieDatabaseHelper.GetMetaEffectFilterValue(this.filterEffectIndex);

		if (!selectedEffect.Equals(MetaTraitType.None))
		{
			foreach (MetaObj meta in this.filteredMetaList)
			{
				bool containsEffect = false;

				if (meta.traits != null)
				{
					foreach (MetaTraitObj trait in meta.traits)
					{
						if (selectedEffect.Equals(trait.GetMetaTraitType()))
						{
							containsEffect = true;
							break;
						}
					}
				}

				if (meta.specials != null)
				{
					foreach (MetaTraitObj special in meta.specials)
					{
						if (selectedEffect.Equals(special.GetMetaTraitType()))
						{
							containsEffect = true;
							break;
						}
					}
				}

				if (containsEffect)
				{
					tempList.Add(meta);
				}
			}

			this.filteredMetaList = tempList;
		}
	}


	public void FilterListByType()
	{
		List<MetaObj> tempList = new List<MetaObj>() { };
		// This local string is the type name for the filter index and is separate from the
		// selectedType mode field.
		string selectedType = AxieDatabaseHelper.GetMetaTypeFilterValue(this.filterTypeIndex);

		if (this.filterTypeIndex > 0)
		{
			foreach (MetaObj meta in this.filteredMetaList)
			{
				// Compares the base type string exactly, including case.
				if (meta.metaBaseObj.type.Equals(selectedType))
				{
					tempList.Add(meta);
				}
			}

			this.filteredMetaList = tempList;
		}
	}


	public void FilterListByGrade()
	{
		List<MetaObj> tempList = new List<MetaObj>() { };
		// The grade filter keeps only crystals whose base grade equals the value for the chosen
		// index.
		int selectedGrade = AxieDatabaseHelper.GetMetaGradeFilterValue(this.filterGradeIndex);

		if (this.filterGradeIndex > 0)
		{
			foreach (MetaObj meta in this.filteredMetaList)
			{
				if (meta.metaBaseObj.grade == selectedGrade)
				{
					tempList.Add(meta);
				}
			}

			this.filteredMetaList = tempList;
		}
	}

	/// <summary>
	/// The details layout group is disabled while canvases update and the fitter recomputes both
	/// axes, then it lays out vertically and is enabled again.
	/// </summary>
	public void ForceMetaLayout()
	{
		this.metaLayoutGroup.enabled = false;
		Canvas.ForceUpdateCanvases();
		this.metaContentSizeFitter.SetLayoutVertical();
		this.metaContentSizeFitter.SetLayoutHorizontal();
		this.metaLayoutGroup.SetLayoutVertical();
		this.metaLayoutGroup.enabled = true;
	}


	/// <summary>
	/// Same rebuild for the list content, horizontal axis only.
	/// </summary>
	public void ForceContentCalculate()
	{
		this.layoutGroup.enabled = false;
		Canvas.ForceUpdateCanvases();
		this.contentSizeFitter.SetLayoutHorizontal();
		this.layoutGroup.SetLayoutHorizontal();
		this.layoutGroup.enabled = true;
	}


	public void DisplayForgeInfoImage()
	{
		this.infoPanelController.DisplayInfoPanel("MetaCrystals.png");
	}


	public void DisplayTraitInfoImage()
	{
		this.infoPanelController.DisplayInfoPanel("MetaTraits.png");
	}


	//REMOVE EQUIP

	public void AttemptRemoveEquip()
	{
		// Asks for confirmation before removing the selected crystal from all teams.
		MasterAudio.PlaySoundAndForget("ButtonClick");
		this.confirmationController.GetConfirmation("Unequip this from all Teams?", new UnityAction(this.RemoveEquip));
	}


	public void RemoveEquip()
	{
		MasterAudio.PlaySoundAndForget("ButtonClick");
		if (this.selectedMetaRef == null || this.selectedMetaRef.accountItemObj == null)
		{
			return;
		}

		// The busy label goes on the unequip button, and the shared key must be free for the
		// request to start.
		var removeEquipBusyTarget = LobbyBusyButtonUtility.Prepare(this.unequipButton, "Removing...");
		if (!this.lobbyController.TryBeginInlineRequest(ForgeController.ForgeMutationRequestKey, removeEquipBusyTarget))
		{
			return;
		}

		this.pendingUnequipItemRef = this.selectedMetaRef.accountItemObj;

		GenericItemRequest request = new GenericItemRequest();
		GenericItemRequestData requestData = new GenericItemRequestData(AxieSessionHelper.GetAccountWallet().id, this.pendingUnequipItemRef.id);
		request.data = requestData;

		APIHelper.RemoveEquip(request, new UnityAction(this.CheckRemoveEquipResponseAndRefresh));
	}

	public void CheckRemoveEquipResponseAndRefresh()
	{
		if (APIHelper.instance.removeEquipResponse != null && APIHelper.instance.removeEquipResponse.resultCode.Equals("0"))
		{
			// Applies the response without its items, marks the pending item as unequipped, then
			// reloads all account items before the forge is rebuilt.
			GenericItemResponseData responseData = APIHelper.instance.removeEquipResponse.data;
			LobbyMutationHelper.ApplyGenericItemResponseWithoutItems(responseData);
			LobbyMutationHelper.ApplyItemUnequipped(this.pendingUnequipItemRef);
			this.RefreshAccountItemsAfterMutation(
				LobbyUiScope.Header
				 | LobbyUiScope.Team
				 | LobbyUiScope.Items,
				delegate ()
				{
					// Marks the forge dirty and rebuilds it right away. craftedAccountItemRef is
					// set only after this rebuild, so it takes effect on the next
					// ReloadAllMetaList.
					this.lobbyController.MarkDirty(LobbyUiScope.Forge);
					this.InitializeForge();

					this.obtainedController.SetObtainedList(responseData);
					if (responseData != null
						&& responseData.obtainedItems != null
						&& responseData.obtainedItems.Count > 0)
					{
						this.craftedAccountItemRef = responseData.obtainedItems[0];
					}

					this.obtainedController.SetTitle("REMOVED FROM TEAMS");
					this.obtainedController.DisplayObtainedPanel();
					this.pendingUnequipItemRef = null;
				});
		}
		else
		{
			// On failure the pending item is dropped and the key released; a missing response
			// shows "Request failed".
			this.pendingUnequipItemRef = null;
			this.lobbyController.EndInlineRequest(ForgeController.ForgeMutationRequestKey);
			this.lobbyController.DisplayErrorPanel(APIHelper.instance.removeEquipResponse?.resultMessage ?? "Request failed");
		}
	}

	/// <summary>
	/// Fetches the full account item list and runs the check when the fetch finishes.
	/// </summary>
	private void RefreshAccountItemsAfterMutation(LobbyUiScope scope, Action onComplete)
	{
		APIHelper.GetAccountItems(
			AxieSessionHelper.GetAccountWallet().id,
			new UnityAction(delegate ()
			{
				this.CheckRefreshAccountItemsAfterMutation(scope, onComplete);
			}));
	}

	private void CheckRefreshAccountItemsAfterMutation(LobbyUiScope scope, Action onComplete)
	{
		GetAccountItemsResponseWrapper wrapper = APIHelper.instance.getAccountItemsResponseWrapper;
		// Both the outer wrapper and the inner response must have resultCode "0"; a missing list
		// is stored as an empty list.
		if (wrapper != null && wrapper.resultCode == "0" && wrapper.response != null && wrapper.response.resultCode == "0")
		{
			AccountItemObjList accountItemObjList =
				wrapper.response.data != null ? wrapper.response.data.listAccountItems : null;
			AxieSessionHelper.SetAccountItemsList(
				accountItemObjList != null && accountItemObjList.items != null
					? accountItemObjList.items
					: new List<AccountItemObj>());
			this.lobbyController.RefreshUi(scope);
		}
		else
		{
			// When the fetch fails, the scopes and the forge are marked dirty and the lobby
			// resyncs quietly instead of refreshing from partial data.
			this.lobbyController.MarkDirty(scope | LobbyUiScope.Forge);
			this.lobbyController.RefreshAccountAndSyncLobbySilently();
		}

		// The shared key is released before onComplete runs, and onComplete runs whether the fetch
		// succeeded or not.
		this.lobbyController.EndInlineRequest(ForgeController.ForgeMutationRequestKey);
		if (onComplete != null)
		{
			onComplete();
		}
	}
}
