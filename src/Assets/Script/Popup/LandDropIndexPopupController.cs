/*
 * Fills a scrollable popup with one row per drop-rate entry of a land, or with a single message
 * row when no land is given or none of its entries can be shown. DisplayDropRates resolves the
 * scene references first, then clears old rows, filters and sorts the land's entries, and clones a
 * hidden template row for each one. Each row gets a name, icon, frame, quantity, percentage chance
 * and an optional health stat, each worked out from the entry's normalised drop type and item
 * name. Because the rows are built and sized in the same frame, layout is rebuilt right away and
 * again one frame later, and the scroll view is reset to the top.
 */
using System;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LandDropIndexPopupController : MonoBehaviour {
    private const string TemplateName = "LandDropNode";
    private const string UnknownLabel = "Unknown";

    /// <summary>
    /// Pairs an entry with its position in the land's drop array, so that the sort can fall back to
    /// the source order.
    /// </summary>
    private class LandDropRateEntry {
        public LandDropRateObj DropRate;
        public int SourceIndex;

        public LandDropRateEntry(LandDropRateObj dropRate, int sourceIndex) {
            DropRate = dropRate;
            SourceIndex = sourceIndex;
        }
    }

    /// <summary>
    /// Everything one row shows, built by BuildDisplayData before any child of the row is touched.
    /// </summary>
    private class DropDisplayData {
        public string Title;
        public Sprite Sprite;
        public Sprite FrameSprite;
        public string QuantityText;
        public string RateText;
        public Sprite SecondStatSprite;
        public string SecondStatText;
    }

    public GameObject popupRoot;
    public TextMeshProUGUI titleText;
    public ScrollRect scrollRect;
    public Transform contentRoot;
    public GameObject landDropNodeTemplate;
    public Sprite chimeraIcon;
    public Sprite bossChimeraIcon;
    public Sprite shrineIcon;
    public Sprite trapIcon;
    public Sprite gemIcon;
    public Sprite heartStatIcon;
    /// <summary>
    /// Used with string.Format: {0} is replaced by the land's name, its key or "Unknown", in that
    /// order of preference.
    /// </summary>
    [SerializeField] public string popupTitleFormat = "Land Drop Rates [ {0} ]";
    [SerializeField] public string emptyDataText = "No drop-rate data available for this land.";
    [SerializeField] public string missingLandText = "Select a revealed land card to view its drop rates.";

    /// <summary>
    /// Rows cloned by the last refresh; ClearSpawnedNodes destroys them before the next refresh
    /// builds new ones.
    /// </summary>
    private readonly List<GameObject> spawnedNodes = new List<GameObject>();
    /// <summary>
    /// Sprites read from the template's RarityFrame and DropImage the first time they are found;
    /// used as defaults when no rank frame or item sprite resolves.
    /// </summary>
    private Sprite baseFrameSprite;
    private Sprite baseDropSprite;
    private bool listenersBound;
    /// <summary>
    /// Handle to the one-frame-later layout pass, kept so that a new display can stop a pass that
    /// has not run yet.
    /// </summary>
    private Coroutine pendingLayoutRefreshCoroutine;

    private void Awake() {
        EnsureReferences();
        EnsurePopupPanelClickBlocker();
        BindListeners();
    }

    /// <summary>
    /// Steps run in a fixed order: references and listeners must exist before rows are built, and
    /// the forced layout runs after Show because layout forcing skips objects that are inactive in
    /// the hierarchy.
    /// </summary>
    public void DisplayDropRates(LandBaseObj landBase) {
        MasterAudio.PlaySoundAndForget("ButtonClick", 1f);
        EnsureReferences();
        EnsurePopupPanelClickBlocker();
        BindListeners();
        RefreshDropList(landBase);
        ResetScrollPosition();
        LobbyUiTransitionUtility.Show(popupRoot);
        ForceDropLayouts();
        ScheduleDeferredLayoutRefresh();
    }

    public void ClosePopup() {
        MasterAudio.PlaySoundAndForget("ButtonClick", 1f);
        HidePopup();
    }

    /// <summary>
    /// Resolves references first so popupRoot falls back to this object if it was never assigned.
    /// </summary>
    public void HidePopup() {
        EnsureReferences();
        LobbyUiTransitionUtility.Hide(popupRoot);
    }

    /// <summary>
    /// A null land yields the missing-land message; a land whose entries are all filtered out
    /// yields the empty-data message. Both replace the title and all rows.
    /// </summary>
    private void RefreshDropList(LandBaseObj landBase) {
        ClearSpawnedNodes();
        SetTitle(landBase);

        if (landBase == null) {
            CreateEmptyNode(missingLandText);
            return;
        }

        List<LandDropRateEntry> dropRates = GetDropRates(landBase);
        if (dropRates.Count <= 0) {
            CreateEmptyNode(emptyDataText);
            return;
        }

        float totalRate = GetTotalRate(landBase);
        for (int i = 0; i < dropRates.Count; i++) {
            CreateDropNode(dropRates[i], totalRate);
        }
    }

    /// <summary>
    /// Keeps only non-null entries that match the land and have a drop type other than None or
    /// Empty. The result is ordered by GetDropSortPriority.
    /// </summary>
    private List<LandDropRateEntry> GetDropRates(LandBaseObj landBase) {
        List<LandDropRateEntry> entries = new List<LandDropRateEntry>();
        if (landBase == null || landBase.landDropRates == null || landBase.landDropRates.items == null) {
            return entries;
        }

        for (int i = 0; i < landBase.landDropRates.items.Length; i++) {
            LandDropRateObj dropRate = landBase.landDropRates.items[i];
            if (dropRate == null || !MatchesLandBase(dropRate, landBase) || !ShouldShowDropRate(dropRate)) {
                continue;
            }

            entries.Add(new LandDropRateEntry(dropRate, i));
        }

        // List.Sort is not stable, so CompareDropRates breaks ties on SourceIndex to keep entries
        // of the same priority in array order.
        entries.Sort(CompareDropRates);
        return entries;
    }

    /// <summary>
    /// Sums the positive rates of every matching entry, including None and Empty entries that
    /// GetDropRates hides. The shown percentages can therefore add up to less than 100, with the
    /// rest being the hidden outcomes.
    /// </summary>
    private float GetTotalRate(LandBaseObj landBase) {
        float total = 0f;
        if (landBase == null || landBase.landDropRates == null || landBase.landDropRates.items == null) {
            return total;
        }

        for (int i = 0; i < landBase.landDropRates.items.Length; i++) {
            LandDropRateObj dropRate = landBase.landDropRates.items[i];
            if (dropRate == null || !MatchesLandBase(dropRate, landBase) || dropRate.rate <= 0) {
                continue;
            }

            total += dropRate.rate;
        }
        return total;
    }

    /// <summary>
    /// An entry with no landbaseID, or a land with no id, counts as a match; otherwise the ids must
    /// be equal, ignoring case.
    /// </summary>
    private bool MatchesLandBase(LandDropRateObj dropRate, LandBaseObj landBase) {
        if (dropRate == null || landBase == null) {
            return false;
        }

        return string.IsNullOrEmpty(dropRate.landbaseID)
            || string.IsNullOrEmpty(landBase.id)
            || string.Equals(dropRate.landbaseID, landBase.id, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The clone starts inactive because the template is kept inactive. It is activated before
    /// ForceNodeLayout, which skips inactive objects.
    /// </summary>
    private void CreateDropNode(LandDropRateEntry dropRateEntry, float totalRate) {
        LandDropRateObj dropRate = dropRateEntry != null ? dropRateEntry.DropRate : null;
        if (dropRate == null) {
            return;
        }

        GameObject node = CreateNode();
        if (node == null) {
            return;
        }

        DropDisplayData data = BuildDisplayData(dropRate, totalRate);
        SetNodeText(node, "DropName", data.Title);
        ConfigureDropName(node);
        SetNodeImage(node, "DropImage", data.Sprite, data.Sprite != null);
        SetQuantity(node, data.QuantityText);
        SetRarityFrame(node, data.FrameSprite);
        // The rate stat is always active; only its Dice icon can be missing if loading fails.
        SetStat(node, "StatRate", LoadStatSpriteSafe("Dice"), data.RateText, true);
        // The second stat is shown only when both an icon and a value resolve, which is the case
        // for Trap, Chimera, Shrine and the three boss types.
        SetStat(node, "Stat", data.SecondStatSprite, data.SecondStatText, data.SecondStatSprite != null && !string.IsNullOrEmpty(data.SecondStatText));
        node.SetActive(true);
        ForceNodeLayout(node);

        spawnedNodes.Add(node);
    }

    /// <summary>
    /// Compares after normalising, so "Empty" and "None" are hidden in any case and with any
    /// spaces, underscores or hyphens.
    /// </summary>
    private bool ShouldShowDropRate(LandDropRateObj dropRate) {
        if (dropRate == null) {
            return false;
        }

        string dropType = NormalizeDropType(dropRate.dropType);
        return !string.IsNullOrEmpty(dropType)
            && !string.Equals(dropType, "None", StringComparison.OrdinalIgnoreCase)
            && !string.Equals(dropType, "Empty", StringComparison.OrdinalIgnoreCase);
    }

    private int CompareDropRates(LandDropRateEntry left, LandDropRateEntry right) {
        int priorityCompare = GetDropSortPriority(left.DropRate).CompareTo(GetDropSortPriority(right.DropRate));
        if (priorityCompare != 0) {
            return priorityCompare;
        }

        return left.SourceIndex.CompareTo(right.SourceIndex);
    }

    /// <summary>
    /// Sort order: Chimera 0, the three boss types 1, Trap 2, Shrine 3, Gem as type or as item name
    /// 4, everything else 5. Lower numbers come first.
    /// </summary>
    private int GetDropSortPriority(LandDropRateObj dropRate) {
        string dropType = NormalizeDropType(dropRate != null ? dropRate.dropType : "");
        string itemKey = ResolveItemKey(dropRate, dropType);

        if (string.Equals(dropType, "Chimera", StringComparison.OrdinalIgnoreCase)) {
            return 0;
        }

        if (string.Equals(dropType, "BossChimera", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(dropType, "BossThornberry", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(dropType, "BossGhost", StringComparison.OrdinalIgnoreCase)) {
            return 1;
        }

        if (string.Equals(dropType, "Trap", StringComparison.OrdinalIgnoreCase)) {
            return 2;
        }

        if (string.Equals(dropType, "Shrine", StringComparison.OrdinalIgnoreCase)) {
            return 3;
        }

        if (string.Equals(dropType, "Gem", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(itemKey, "Gem", StringComparison.OrdinalIgnoreCase)) {
            return 4;
        }

        return 5;
    }

    /// <summary>
    /// An entry counts as an item drop when IsItemDrop says so. Only item drops look up an item
    /// definition, show a quantity and use a rank-based frame; other drops keep the template frame.
    /// </summary>
    private DropDisplayData BuildDisplayData(LandDropRateObj dropRate, float totalRate) {
        string dropType = NormalizeDropType(dropRate.dropType);
        string itemKey = ResolveItemKey(dropRate, dropType);
        bool isItemDrop = IsItemDrop(dropRate, dropType);
        ItemBaseObj itemBase = isItemDrop ? GetItemBaseSafe(itemKey) : null;

        string title = ResolveDisplayName(dropRate, dropType, itemKey, itemBase, isItemDrop);
        Sprite sprite = ResolveDropSprite(dropRate, dropType, itemKey, itemBase, isItemDrop);
        Sprite frameSprite = isItemDrop ? ResolveItemFrameSprite(itemBase) : baseFrameSprite;

        return new DropDisplayData {
            Title = title,
            Sprite = sprite,
            FrameSprite = frameSprite,
            QuantityText = isItemDrop ? BuildQuantityText(dropRate.itemQuantity) : "",
            RateText = FormatRateText(dropRate.rate, totalRate),
            SecondStatSprite = ResolveSecondStatSprite(dropType),
            SecondStatText = ResolveSecondStatText(dropType)
        };
    }

    /// <summary>
    /// The chance is rate divided by totalRate. Percentages below 1 keep one decimal, others up to
    /// two. For example, 1 of 300 gives 0.333 and "0.3%", 25 of 200 gives "12.5%", and 50 of 100
    /// gives "50%".
    /// </summary>
    private string FormatRateText(int rate, float totalRate) {
        if (rate <= 0 || totalRate <= 0f) {
            return "0%";
        }

        float percent = ((float)rate / totalRate) * 100f;
        // InvariantCulture keeps a dot as the decimal separator whatever the device locale.
        string format = percent > 0f && percent < 1f ? "0.0" : "0.##";
        return percent.ToString(format, System.Globalization.CultureInfo.InvariantCulture) + "%";
    }

    /// <summary>
    /// True for the Item and Gem types, or when the drop type or the item name is one of the
    /// currency-like names in IsDirectItemSpriteName.
    /// </summary>
    private bool IsItemDrop(LandDropRateObj dropRate, string dropType) {
        return string.Equals(dropType, "Item", StringComparison.OrdinalIgnoreCase) ||
               string.Equals(dropType, "Gem", StringComparison.OrdinalIgnoreCase) ||
               IsDirectItemSpriteName(dropType) ||
               IsDirectItemSpriteName(dropRate.itemName);
    }

    private string ResolveDisplayName(LandDropRateObj dropRate, string dropType, string itemKey, ItemBaseObj itemBase, bool isItemDrop) {
        if (isItemDrop) {
            // Prefers the item definition's name, then the resolved key, then the raw item name,
            // then the literal "Item".
            return FirstNonEmpty(itemBase != null ? itemBase.name : "", itemKey, dropRate.itemName, "Item");
        }

        if (string.Equals(dropType, "None", StringComparison.OrdinalIgnoreCase)) {
            return "Empty";
        }

        if (string.Equals(dropType, "BossChimera", StringComparison.OrdinalIgnoreCase)) {
            return "Boss Chimera";
        }

        if (string.Equals(dropType, "BossThornberry", StringComparison.OrdinalIgnoreCase)) {
            return "Boss Thornberry";
        }

        if (string.Equals(dropType, "BossGhost", StringComparison.OrdinalIgnoreCase)) {
            return "Boss Ghost";
        }

        // Other types show the normalised type with its first letter in upper case, so "trap" is
        // shown as "Trap". An empty type shows "Unknown".
        return !string.IsNullOrEmpty(dropType) ? NormalizeLabel(dropType) : UnknownLabel;
    }

    /// <summary>
    /// For items the order is: the assigned gem icon, then the item definition's image, then a
    /// sprite named after the key, then the template's default drop sprite. Non-item types map to
    /// their assigned icons or named sprites; any other type returns null, which hides DropImage.
    /// </summary>
    private Sprite ResolveDropSprite(LandDropRateObj dropRate, string dropType, string itemKey, ItemBaseObj itemBase, bool isItemDrop) {
        if (isItemDrop) {
            if (string.Equals(itemKey, "Gem", StringComparison.OrdinalIgnoreCase) && gemIcon != null) {
                return gemIcon;
            }

            if (itemBase != null && !string.IsNullOrEmpty(itemBase.imageUrl)) {
                return LoadItemSpriteSafe(itemBase.imageUrl);
            }

            if (IsDirectItemSpriteName(itemKey)) {
                return LoadItemSpriteSafe(itemKey);
            }

            return baseDropSprite;
        }

        if (string.Equals(dropType, "Trap", StringComparison.OrdinalIgnoreCase)) {
            return trapIcon;
        }

        if (string.Equals(dropType, "Shrine", StringComparison.OrdinalIgnoreCase)) {
            return shrineIcon;
        }

        if (string.Equals(dropType, "BossChimera", StringComparison.OrdinalIgnoreCase)) {
            return bossChimeraIcon;
        }

        if (string.Equals(dropType, "BossThornberry", StringComparison.OrdinalIgnoreCase)) {
            return LoadItemSpriteSafe("BossThornberry");
        }

        if (string.Equals(dropType, "BossGhost", StringComparison.OrdinalIgnoreCase)) {
            return LoadItemSpriteSafe("BossGhost");
        }

        if (string.Equals(dropType, "Chimera", StringComparison.OrdinalIgnoreCase)) {
            return chimeraIcon;
        }

        return null;
    }

    /// <summary>
    /// Items with no definition or a rank of 0 or below keep the template frame, as do lookups that
    /// fail or throw.
    /// </summary>
    private Sprite ResolveItemFrameSprite(ItemBaseObj itemBase) {
        if (itemBase == null || itemBase.rank <= 0) {
            return baseFrameSprite;
        }

        try {
            Sprite sprite = AxieDatabaseHelper.GetItemRankSprite(itemBase.rank);
            return sprite != null ? sprite : baseFrameSprite;
        } catch (Exception) {
            return baseFrameSprite;
        }
    }

    private Sprite ResolveSecondStatSprite(string dropType) {
        if (string.Equals(dropType, "Trap", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(dropType, "Chimera", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(dropType, "BossChimera", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(dropType, "BossThornberry", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(dropType, "BossGhost", StringComparison.OrdinalIgnoreCase)) {
            // Uses the assigned heart icon when there is one, otherwise an effect sprite loaded by
            // name.
            return heartStatIcon != null ? heartStatIcon : LoadEffectSpriteSafe("StealHealth");
        }

        if (string.Equals(dropType, "Shrine", StringComparison.OrdinalIgnoreCase)) {
            return LoadEffectSpriteSafe("Heal");
        }

        return null;
    }

    /// <summary>
    /// Health change text paired with the icon from ResolveSecondStatSprite: -5 for bosses, -1 for
    /// Trap and Chimera, +2 for Shrine, and empty for everything else.
    /// </summary>
    private string ResolveSecondStatText(string dropType) {
        if (string.Equals(dropType, "BossChimera", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(dropType, "BossThornberry", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(dropType, "BossGhost", StringComparison.OrdinalIgnoreCase)) {
            return "-5";
        }

        if (string.Equals(dropType, "Trap", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(dropType, "Chimera", StringComparison.OrdinalIgnoreCase)) {
            return "-1";
        }

        if (string.Equals(dropType, "Shrine", StringComparison.OrdinalIgnoreCase)) {
            return "+2";
        }

        return "";
    }

    /// <summary>
    /// Returns null when the template or the parent is missing; callers then skip the row without
    /// an error.
    /// </summary>
    private GameObject CreateNode() {
        if (landDropNodeTemplate == null || contentRoot == null) {
            return null;
        }

        GameObject node = Instantiate(landDropNodeTemplate, contentRoot);
        node.name = TemplateName;
        return node;
    }

    /// <summary>
    /// A row that shows only a message: no icon, quantity or stats, and the template frame.
    /// </summary>
    private void CreateEmptyNode(string message) {
        GameObject node = CreateNode();
        if (node == null) {
            return;
        }

        SetNodeText(node, "DropName", message);
        ConfigureDropName(node);
        SetNodeImage(node, "DropImage", null, false);
        SetQuantity(node, "");
        SetRarityFrame(node, baseFrameSprite);
        SetStat(node, "StatRate", null, "", false);
        SetStat(node, "Stat", null, "", false);
        node.SetActive(true);
        ForceNodeLayout(node);
        spawnedNodes.Add(node);
    }

    /// <summary>
    /// After the tracked rows, removes every other child of the content root except the template,
    /// so rows not in spawnedNodes are cleared as well.
    /// </summary>
    private void ClearSpawnedNodes() {
        for (int i = 0; i < spawnedNodes.Count; i++) {
            if (spawnedNodes[i] != null) {
                DestroyNode(spawnedNodes[i]);
            }
        }
        spawnedNodes.Clear();

        if (contentRoot == null) {
            return;
        }

        // Iterates backwards because DestroyImmediate, used outside play mode, removes the child
        // at once and shifts the indices of later children.
        for (int i = contentRoot.childCount - 1; i >= 0; i--) {
            Transform child = contentRoot.GetChild(i);
            if (child != null && child.gameObject != landDropNodeTemplate) {
                DestroyNode(child.gameObject);
            }
        }

        if (landDropNodeTemplate != null) {
            landDropNodeTemplate.SetActive(false);
        }
    }

    private void SetTitle(LandBaseObj landBase) {
        if (titleText == null) {
            return;
        }

        string landName = landBase != null
            ? FirstNonEmpty(landBase.name, landBase.key, UnknownLabel)
            : UnknownLabel;
        titleText.text = string.Format(popupTitleFormat, landName);
    }

    /// <summary>
    /// A null sprite falls back to the captured template frame.
    /// </summary>
    private void SetRarityFrame(GameObject node, Sprite sprite) {
        Transform frameTransform = FindChild(node.transform, "RarityFrame");
        if (frameTransform == null) {
            return;
        }

        Image image = frameTransform.GetComponent<Image>();
        if (image != null) {
            image.sprite = sprite != null ? sprite : baseFrameSprite;
        }
    }

    /// <summary>
    /// An empty value hides the Quantity object entirely instead of showing blank text.
    /// </summary>
    private void SetQuantity(GameObject node, string value) {
        Transform quantityTransform = FindChild(node.transform, "Quantity");
        if (quantityTransform == null) {
            return;
        }

        bool hasValue = !string.IsNullOrEmpty(value);
        quantityTransform.gameObject.SetActive(hasValue);

        TextMeshProUGUI text = quantityTransform.GetComponent<TextMeshProUGUI>();
        if (text != null) {
            text.text = value;
        }
    }

    /// <summary>
    /// An inactive stat is hidden and its children are left untouched.
    /// </summary>
    private void SetStat(GameObject node, string statName, Sprite sprite, string value, bool active) {
        Transform statTransform = FindChild(node.transform, statName);
        if (statTransform == null) {
            return;
        }

        statTransform.gameObject.SetActive(active);
        if (!active) {
            return;
        }

        SetNodeImage(statTransform.gameObject, "Image", sprite, sprite != null);
        SetNodeText(statTransform.gameObject, "Text_Value", value);
    }

    private void SetNodeText(GameObject node, string childName, string value) {
        Transform target = FindChild(node.transform, childName);
        if (target == null) {
            return;
        }

        TextMeshProUGUI text = target.GetComponent<TextMeshProUGUI>();
        if (text != null) {
            text.text = value;
        }
    }

    /// <summary>
    /// The Image is enabled separately from being given a sprite, so a missing sprite hides it
    /// instead of drawing an empty box.
    /// </summary>
    private void SetNodeImage(GameObject node, string childName, Sprite sprite, bool enabled) {
        Transform target = FindChild(node.transform, childName);
        if (target == null) {
            return;
        }

        Image image = target.GetComponent<Image>();
        if (image != null) {
            image.sprite = sprite;
            image.enabled = enabled;
        }
    }

    /// <summary>
    /// Auto-sizing shrinks long names to fit the row. For example, a font size of 24 gives a range
    /// of 16 to 24; a font size of 12 gives 12 to 12, so the text never grows past the template
    /// size.
    /// </summary>
    private void ConfigureDropName(GameObject node) {
        Transform dropNameTransform = FindChild(node.transform, "DropName");
        if (dropNameTransform == null) {
            return;
        }

        TextMeshProUGUI dropNameText = dropNameTransform.GetComponent<TextMeshProUGUI>();
        if (dropNameText == null) {
            return;
        }

        dropNameText.richText = true;
        dropNameText.textWrappingMode = TextWrappingModes.Normal;
        dropNameText.overflowMode = TextOverflowModes.Ellipsis;
        dropNameText.enableAutoSizing = true;
        dropNameText.fontSizeMin = Mathf.Min(dropNameText.fontSize, 16f);
        dropNameText.fontSizeMax = dropNameText.fontSize;
    }

    /// <summary>
    /// The canvas and content are rebuilt before scrolling so the position refers to the new
    /// content height. A vertical normalised position of 1 is the top of the list.
    /// </summary>
    private void ResetScrollPosition() {
        if (scrollRect == null) {
            return;
        }

        Canvas.ForceUpdateCanvases();
        if (scrollRect.content != null) {
            LayoutRebuilder.ForceRebuildLayoutImmediate(scrollRect.content);
        }
        scrollRect.verticalNormalizedPosition = 1f;
    }

    /// <summary>
    /// Coroutines cannot start on an inactive object, so no pass is scheduled then. A pending pass
    /// is stopped so that only one runs.
    /// </summary>
    private void ScheduleDeferredLayoutRefresh() {
        if (!gameObject.activeInHierarchy) {
            return;
        }

        if (pendingLayoutRefreshCoroutine != null) {
            StopCoroutine(pendingLayoutRefreshCoroutine);
        }

        pendingLayoutRefreshCoroutine = StartCoroutine(DeferredLayoutRefresh());
    }

    /// <summary>
    /// Waits one frame, by which time rows removed with Destroy in play mode are gone and text
    /// sizes are settled, then rebuilds and scrolls to the top again.
    /// </summary>
    private System.Collections.IEnumerator DeferredLayoutRefresh() {
        yield return null;
        ForceDropLayouts();
        ResetScrollPosition();
        pendingLayoutRefreshCoroutine = null;
    }

    /// <summary>
    /// Canvases are updated before and after so text meshes have their sizes before the fitters
    /// run, and the final layout is applied.
    /// </summary>
    private void ForceDropLayouts() {
        Canvas.ForceUpdateCanvases();

        for (int i = 0; i < spawnedNodes.Count; i++) {
            ForceNodeLayout(spawnedNodes[i]);
        }

        ForceLayoutTransform(contentRoot);
        if (scrollRect != null && scrollRect.content != null) {
            ForceLayoutTransform(scrollRect.content);
        }
        Canvas.ForceUpdateCanvases();
    }

    private void ForceNodeLayout(GameObject node) {
        if (node == null || !node.activeInHierarchy) {
            return;
        }

        ForceLayoutTransform(node.transform);
    }

    /// <summary>
    /// Rebuilds children before their parent, so each parent measures children that already have
    /// their final sizes. Inactive subtrees and plain Transforms are skipped.
    /// </summary>
    private void ForceLayoutTransform(Transform target) {
        if (target == null || !target.gameObject.activeInHierarchy) {
            return;
        }

        for (int i = 0; i < target.childCount; i++) {
            ForceLayoutTransform(target.GetChild(i));
        }

        RectTransform rectTransform = target as RectTransform;
        if (rectTransform == null) {
            return;
        }

        ContentSizeFitter[] fitters = target.GetComponents<ContentSizeFitter>();
        for (int i = 0; i < fitters.Length; i++) {
            if (fitters[i] != null && fitters[i].isActiveAndEnabled) {
                fitters[i].SetLayoutHorizontal();
                fitters[i].SetLayoutVertical();
            }
        }

        LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
    }

    /// <summary>
    /// Safe to call on every display: each reference is resolved only while it is still null. The
    /// template is the content child named LandDropNode, or else the first child, and is always
    /// left inactive so it never shows as a row.
    /// </summary>
    private void EnsureReferences() {
        if (popupRoot == null) {
            popupRoot = gameObject;
        }

        if (titleText == null) {
            titleText = GetTextByName("Text_Title");
        }

        if (scrollRect == null) {
            scrollRect = GetComponentInChildren<ScrollRect>(true);
        }

        if (contentRoot == null) {
            // Prefers the scroll view's content and falls back to a descendant named Content.
            contentRoot = scrollRect != null && scrollRect.content != null
                ? scrollRect.content
                : FindChild(transform, "Content");
        }

        if (landDropNodeTemplate == null && contentRoot != null) {
            Transform template = FindDirectChild(contentRoot, TemplateName);
            if (template == null && contentRoot.childCount > 0) {
                template = contentRoot.GetChild(0);
            }
            if (template != null) {
                landDropNodeTemplate = template.gameObject;
            }
        }

        CaptureTemplateSprites();
        EnsurePopupPanelClickBlocker();

        if (landDropNodeTemplate != null) {
            landDropNodeTemplate.SetActive(false);
        }
    }

    /// <summary>
    /// Makes the PopupPanel a raycast target with pointer handlers. Pointer events that hit the
    /// panel are then handled there and do not pass up to handlers on its parent objects.
    /// </summary>
    private void EnsurePopupPanelClickBlocker() {
        Transform popupPanelTransform = FindDirectChild(transform, "PopupPanel");
        if (popupPanelTransform == null) {
            popupPanelTransform = FindChild(transform, "PopupPanel");
        }
        if (popupPanelTransform == null) {
            return;
        }

        Graphic graphic = popupPanelTransform.GetComponent<Graphic>();
        if (graphic != null) {
            graphic.raycastTarget = true;
        }

        EventTrigger trigger = popupPanelTransform.GetComponent<EventTrigger>();
        if (trigger == null) {
            trigger = popupPanelTransform.gameObject.AddComponent<EventTrigger>();
        }

        EnsureBlockingEvent(trigger, EventTriggerType.PointerDown);
        EnsureBlockingEvent(trigger, EventTriggerType.PointerUp);
        EnsureBlockingEvent(trigger, EventTriggerType.PointerClick);
    }

    /// <summary>
    /// Adds a do-nothing entry for the event type unless one already exists, so repeated calls
    /// never add duplicate entries.
    /// </summary>
    private void EnsureBlockingEvent(EventTrigger trigger, EventTriggerType eventType) {
        if (trigger == null) {
            return;
        }
        if (trigger.triggers == null) {
            trigger.triggers = new List<EventTrigger.Entry>();
        }
        for (int i = 0; i < trigger.triggers.Count; i++) {
            if (trigger.triggers[i] != null && trigger.triggers[i].eventID == eventType) {
                return;
            }
        }

        EventTrigger.Entry entry = new EventTrigger.Entry {
            eventID = eventType
        };
        entry.callback.AddListener((_) => { });
        trigger.triggers.Add(entry);
    }

    /// <summary>
    /// Each sprite is captured only while it is still null, so once found it is kept even if the
    /// template changes later.
    /// </summary>
    private void CaptureTemplateSprites() {
        if (landDropNodeTemplate == null) {
            return;
        }

        if (baseFrameSprite == null) {
            Transform frameTransform = FindChild(landDropNodeTemplate.transform, "RarityFrame");
            Image image = frameTransform != null ? frameTransform.GetComponent<Image>() : null;
            if (image != null) {
                baseFrameSprite = image.sprite;
            }
        }

        if (baseDropSprite == null) {
            Transform dropImageTransform = FindChild(landDropNodeTemplate.transform, "DropImage");
            Image image = dropImageTransform != null ? dropImageTransform.GetComponent<Image>() : null;
            if (image != null) {
                baseDropSprite = image.sprite;
            }
        }
    }

    /// <summary>
    /// The flag stops repeated displays from adding the close handler more than once. It is set
    /// even when no close button is found, so the lookup is not tried again.
    /// </summary>
    private void BindListeners() {
        if (listenersBound) {
            return;
        }

        Button closeButton = GetButtonByName("Button_Close");
        if (closeButton != null) {
            closeButton.onClick.AddListener(ClosePopup);
        }

        listenersBound = true;
    }

    private Button GetButtonByName(string childName) {
        Transform target = FindChild(transform, childName);
        return target != null ? target.GetComponent<Button>() : null;
    }

    private TextMeshProUGUI GetTextByName(string childName) {
        Transform target = FindChild(transform, childName);
        return target != null ? target.GetComponent<TextMeshProUGUI>() : null;
    }

    /// <summary>
    /// Depth-first search that checks the root itself first and returns the first match in
    /// hierarchy order.
    /// </summary>
    private Transform FindChild(Transform root, string childName) {
        if (root == null) {
            return null;
        }
        if (root.name == childName) {
            return root;
        }

        for (int i = 0; i < root.childCount; i++) {
            Transform match = FindChild(root.GetChild(i), childName);
            if (match != null) {
                return match;
            }
        }

        return null;
    }

    private Transform FindDirectChild(Transform root, string childName) {
        if (root == null) {
            return null;
        }

        for (int i = 0; i < root.childCount; i++) {
            Transform child = root.GetChild(i);
            if (child != null && child.name == childName) {
                return child;
            }
        }

        return null;
    }

    /// <summary>
    /// Destroy is deferred and used in play mode; DestroyImmediate is used outside play mode, where
    /// deferred destruction is not available.
    /// </summary>
    private void DestroyNode(GameObject node) {
        if (node == null) {
            return;
        }

        if (Application.isPlaying) {
            Destroy(node);
            return;
        }

        DestroyImmediate(node);
    }

    /// <summary>
    /// Returns null for an empty name, a missing item or a lookup that throws, so one bad entry
    /// cannot stop the list from being built.
    /// </summary>
    private static ItemBaseObj GetItemBaseSafe(string itemName) {
        if (string.IsNullOrEmpty(itemName)) {
            return null;
        }

        try {
            return AxieDatabaseHelper.GetItemBaseByName(itemName);
        } catch (Exception) {
            return null;
        }
    }

    /// <summary>
    /// The entry's item name wins; otherwise a currency-like drop type such as "Gem" serves as the
    /// key; otherwise the key is empty.
    /// </summary>
    private static string ResolveItemKey(LandDropRateObj dropRate, string dropType) {
        if (dropRate != null && !string.IsNullOrEmpty(dropRate.itemName)) {
            return dropRate.itemName;
        }

        if (IsDirectItemSpriteName(dropType)) {
            return dropType;
        }

        return "";
    }

    private static Sprite LoadItemSpriteSafe(string spriteName) {
        if (string.IsNullOrEmpty(spriteName)) {
            return null;
        }

        try {
            return ResourceHelper.LoadItemSprite(spriteName);
        } catch (Exception) {
            return null;
        }
    }

    private static Sprite LoadStatSpriteSafe(string spriteName) {
        if (string.IsNullOrEmpty(spriteName)) {
            return null;
        }

        try {
            return ResourceHelper.LoadStatSprite(spriteName);
        } catch (Exception) {
            return null;
        }
    }

    private static Sprite LoadEffectSpriteSafe(string spriteName) {
        if (string.IsNullOrEmpty(spriteName)) {
            return null;
        }

        try {
            return ResourceHelper.LoadEffectSprite(spriteName);
        } catch (Exception) {
            return null;
        }
    }

    /// <summary>
    /// A quantity of 3 gives "x3". A quantity of zero or less gives an empty string, which hides
    /// the Quantity label.
    /// </summary>
    private static string BuildQuantityText(int quantity) {
        return quantity > 0 ? "x" + quantity : "";
    }

    /// <summary>
    /// Removes spaces, underscores and hyphens, so "Boss Chimera" and "boss_chimera" become
    /// "BossChimera" and "bosschimera", which the case-insensitive checks treat as the same.
    /// </summary>
    private static string NormalizeDropType(string value) {
        if (string.IsNullOrEmpty(value)) {
            return "";
        }

        return value.Replace(" ", "").Replace("_", "").Replace("-", "").Trim();
    }

    /// <summary>
    /// Turns underscores and hyphens into spaces and capitalises only the first letter, so
    /// "mystery_box" becomes "Mystery box".
    /// </summary>
    private static string NormalizeLabel(string value) {
        if (string.IsNullOrEmpty(value)) {
            return "";
        }

        string normalized = value.Replace("_", " ").Replace("-", " ").Trim();
        if (normalized.Length <= 1) {
            return normalized.ToUpperInvariant();
        }

        return char.ToUpperInvariant(normalized[0]) + normalized.Substring(1);
    }

    /// <summary>
    /// Names that are treated as items even without an item definition, with a sprite loaded under
    /// the same name. A null name matches none of them.
    /// </summary>
    private static bool IsDirectItemSpriteName(string itemName) {
        return string.Equals(itemName, "Gem", StringComparison.OrdinalIgnoreCase)
            || string.Equals(itemName, "Shard", StringComparison.OrdinalIgnoreCase)
            || string.Equals(itemName, "AXP", StringComparison.OrdinalIgnoreCase)
            || string.Equals(itemName, "Energy", StringComparison.OrdinalIgnoreCase)
            || string.Equals(itemName, "ExplorePoint", StringComparison.OrdinalIgnoreCase)
            || string.Equals(itemName, "DojoPoint", StringComparison.OrdinalIgnoreCase)
            || string.Equals(itemName, "SeasonPoint", StringComparison.OrdinalIgnoreCase)
            || string.Equals(itemName, "Valor", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Returns the first value that is neither null nor empty, or an empty string when all of them
    /// are.
    /// </summary>
    private static string FirstNonEmpty(params string[] values) {
        for (int i = 0; i < values.Length; i++) {
            if (!string.IsNullOrEmpty(values[i])) {
                return values[i];
            }
        }
        return "";
    }
}
