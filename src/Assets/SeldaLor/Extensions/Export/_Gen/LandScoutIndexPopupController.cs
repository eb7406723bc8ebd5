/*
 * Builds and shows a scrollable popup that lists every scoutable land with its map size, premium
 * flag and share of the combined scout rate. DisplayScoutRates drives the flow: it resolves any
 * unassigned references, makes the inner panel swallow pointer events, wires the close handlers
 * once, and then rebuilds the rows. To rebuild, it fetches the land list from the database helper,
 * filters and converts it into display records, sorts them, and clones one row per record from a
 * hidden template under the content root. The spawnedNodes list is the state that refreshes share:
 * each refresh destroys what the previous one created. Each row's Info button hides this popup and
 * hands its land to the drop-rate popup, which is located or attached at runtime.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LandScoutIndexPopupController : MonoBehaviour
{
    /// <summary>
    /// Every cloned row gets this name, and EnsureReferences looks for a direct child with this
    /// name first when it has to find the template itself.
    /// </summary>
    private const string TemplateName = "LandNode";
    private const string UnknownLabel = "Unknown Land";

    public GameObject popupRoot;
    public TextMeshProUGUI titleText;
    public ScrollRect scrollRect;
    public Transform contentRoot;
    public GameObject landNodeTemplate;

    public string popupTitle = "Scout Land Rates";
    public string emptyDataText = "No scout-rate data available.";

    /// <summary>
    /// Rows created by this controller; the next refresh destroys them before building new ones.
    /// </summary>
    private readonly List<GameObject> spawnedNodes = new List<GameObject>();
    /// <summary>
    /// BindListeners runs from Awake and again on every DisplayScoutRates; this flag stops each
    /// opening from adding another ClosePopup handler to the same buttons.
    /// </summary>
    private bool listenersBound;
    /// <summary>
    /// Handle of the single pending one-frame layout pass, kept so a quick reopen can stop the
    /// earlier pass before it starts another.
    /// </summary>
    private Coroutine pendingLayoutRefreshCoroutine;

    private void Awake()
    {
        EnsureReferences();
        EnsurePopupPanelClickBlocker();
        BindListeners();
    }

    /// <summary>
    /// The order matters: references must resolve before the list is rebuilt, and the rows must
    /// exist before the popup is shown. Layout is forced once right after Show and again one frame
    /// later, and each pass ends with the scroll view back at the top.
    /// </summary>
    public void DisplayScoutRates()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        EnsureReferences();
        EnsurePopupPanelClickBlocker();
        BindListeners();
        RefreshScoutList();
        ResetScrollPosition();
        LobbyUiTransitionUtility.Show(popupRoot);
        ForceScoutLayouts();
        ScheduleDeferredLayoutRefresh();
    }

    public void ClosePopup()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        HidePopup();
    }

    public void HidePopup()
    {
        EnsureReferences();
        LobbyUiTransitionUtility.Hide(popupRoot);
    }

    private void RefreshScoutList()
    {
        ClearSpawnedNodes();
        SetTitle();

        List<LandScoutDisplayData> displayDataList = BuildDisplayDataList();
        // A list that is missing or failed to load also arrives here as an empty list, so the user
        // sees one message row and not a blank popup.
        if (displayDataList.Count <= 0)
        {
            CreateEmptyNode(emptyDataText);
            return;
        }

        for (int i = 0; i < displayDataList.Count; i++)
            CreateScoutNode(displayDataList[i]);
    }

    private List<LandScoutDisplayData> BuildDisplayDataList()
    {
        List<LandScoutDisplayData> displayDataList = new List<LandScoutDisplayData>();
        List<LandBaseObj> landBaseList = GetLandBaseListSafe();
        if (landBaseList == null)
            return displayDataList;

        // The total uses the same filter as the rows, so the percentages shown add up to about
        // 100. For example, rates 30, 10 and 60 plus an excluded boss key with rate 50 give a
        // total of 100, and the row with rate 30 shows 30%.
        float totalRate = GetTotalScoutRate(landBaseList);
        for (int i = 0; i < landBaseList.Count; i++)
        {
            LandBaseObj landBase = landBaseList[i];
            if (!ShouldShowLandBase(landBase))
                continue;

            // i is the position in the unfiltered list, and it serves as the last tiebreak when
            // sorting.
            displayDataList.Add(BuildDisplayData(landBase, totalRate, i));
        }

        // List.Sort is not stable, so the comparer ends on SourceIndex to give equal entries a
        // fixed order.
        displayDataList.Sort(CompareDisplayData);
        return displayDataList;
    }

    private LandScoutDisplayData BuildDisplayData(LandBaseObj landBase, float totalRate, int sourceIndex)
    {
        LandScoutDisplayData data = new LandScoutDisplayData();
        data.LandBase = landBase;
        data.SourceIndex = sourceIndex;
        data.DisplayName = FirstNonEmpty(landBase.name, landBase.key, UnknownLabel);
        data.LandSprite = ResolveLandSprite(landBase);
        data.MapSizeText = BuildMapSizeText(landBase);
        data.RateText = FormatRateText(landBase.rate, totalRate);
        return data;
    }

    /// <summary>
    /// Sorts by rate descending (right is compared against left), then rank ascending, then display
    /// name without case, then original list position. For example, two lands with rate 5 and ranks
    /// 2 and 1 sort with the rank 1 land first.
    /// </summary>
    private int CompareDisplayData(LandScoutDisplayData left, LandScoutDisplayData right)
    {
        int rateCompare = right.LandBase.rate.CompareTo(left.LandBase.rate);
        if (rateCompare != 0)
            return rateCompare;

        int rankCompare = left.LandBase.rank.CompareTo(right.LandBase.rank);
        if (rankCompare != 0)
            return rankCompare;

        int nameCompare = string.Compare(left.DisplayName, right.DisplayName, StringComparison.OrdinalIgnoreCase);
        if (nameCompare != 0)
            return nameCompare;

        return left.SourceIndex.CompareTo(right.SourceIndex);
    }

    /// <summary>
    /// Rows only appear for non-null lands with a positive rate whose key is not one of the three
    /// excluded keys.
    /// </summary>
    private static bool ShouldShowLandBase(LandBaseObj landBase)
    {
        return landBase != null &&
            landBase.rate > 0 &&
            !IsSpecialBossRewardLandKey(landBase.key);
    }

    private static bool IsSpecialBossRewardLandKey(string landKey)
    {
        // A null key counts as empty, and trimming stops surrounding spaces from slipping a key
        // past the exclusion.
        string trimmedKey = (landKey ?? "").Trim();
        return string.Equals(trimmedKey, "BossChimera", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(trimmedKey, "BossThornberry", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(trimmedKey, "BossGhost", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Row parts are found by name anywhere under the clone, and any part that is missing is
    /// skipped without an error.
    /// </summary>
    private void CreateScoutNode(LandScoutDisplayData displayData)
    {
        GameObject node = CreateNode();
        if (node == null)
            return;

        SetNodeText(node, "LandName", displayData.DisplayName);
        ConfigureLandName(node);
        // When no sprite resolves, the Image is disabled so that Unity does not draw it as a plain
        // white box.
        SetNodeImage(node, "LandImage", displayData.LandSprite, displayData.LandSprite != null);
        SetNestedStatText(node, "MapSize", displayData.MapSizeText);
        SetNestedStatText(node, "Rate", displayData.RateText);
        // Premium lands show the stat group that holds the Premium element; other lands hide it.
        SetPremiumStatRoot(node, displayData.LandBase.premium);
        BindDropRateInfoButton(node, displayData.LandBase);

        // The clone copies the template's inactive state, so it is switched on before
        // ForceNodeLayout, which skips inactive objects.
        node.SetActive(true);
        ForceNodeLayout(node);
        spawnedNodes.Add(node);
    }

    private void BindDropRateInfoButton(GameObject node, LandBaseObj landBase)
    {
        Button infoButton = GetButtonByName(node.transform, "Info");
        if (infoButton == null)
            return;

        // Clearing the runtime listeners first leaves the button with only this land's handler,
        // and the lambda captures landBase for that row.
        infoButton.onClick.RemoveAllListeners();
        infoButton.onClick.AddListener(() => DisplayDropRatesForLand(landBase));
    }

    private void DisplayDropRatesForLand(LandBaseObj landBase)
    {
        // This popup hides first. If no drop-rate controller can be found or attached, nothing
        // opens in its place and this popup stays hidden.
        HidePopup();

        LandDropIndexPopupController dropIndexPopupController = ResolveLandDropIndexPopupController();
        if (dropIndexPopupController != null)
            dropIndexPopupController.DisplayDropRates(landBase);
    }

    /// <summary>
    /// The message row reuses the template and hides the Info button and the whole stat group, so
    /// only the text shows.
    /// </summary>
    private void CreateEmptyNode(string message)
    {
        GameObject node = CreateNode();
        if (node == null)
            return;

        SetNodeText(node, "LandName", message);
        ConfigureLandName(node);
        SetNodeImage(node, "LandImage", null, false);
        SetGameObjectActive(FindChild(node.transform, "Info"), false);
        SetGameObjectActive(FindChild(node.transform, "StatGroup"), false);
        node.SetActive(true);
        ForceNodeLayout(node);
        spawnedNodes.Add(node);
    }

    /// <summary>
    /// Returns null when the template or parent is missing, and every caller then skips the row.
    /// </summary>
    private GameObject CreateNode()
    {
        if (landNodeTemplate == null || contentRoot == null)
            return null;

        GameObject node = Instantiate(landNodeTemplate, contentRoot);
        // Instantiate appends "(Clone)" to the name; renaming the clone keeps it matching
        // TemplateName.
        node.name = TemplateName;
        return node;
    }

    /// <summary>
    /// Clears in two passes. The first destroys the tracked rows. The second destroys any other
    /// child of the content root except the template, which also catches rows this instance did not
    /// record.
    /// </summary>
    private void ClearSpawnedNodes()
    {
        for (int i = 0; i < spawnedNodes.Count; i++)
        {
            if (spawnedNodes[i] != null)
                DestroyNode(spawnedNodes[i]);
        }

        spawnedNodes.Clear();

        if (contentRoot == null)
            return;

        // The loop runs backwards because DestroyImmediate in edit mode removes children at once
        // and would shift the indices still to be visited.
        for (int i = contentRoot.childCount - 1; i >= 0; i--)
        {
            Transform child = contentRoot.GetChild(i);
            if (child != null && child.gameObject != landNodeTemplate)
                DestroyNode(child.gameObject);
        }

        if (landNodeTemplate != null)
            landNodeTemplate.SetActive(false);
    }

    private void SetTitle()
    {
        if (titleText != null)
            titleText.text = popupTitle;
    }

    /// <summary>
    /// Finds the stat's icon by name and then writes value into its sibling named "Count" under the
    /// same parent. For example, the "MapSize" icon and its Count text share one parent.
    /// </summary>
    private void SetNestedStatText(GameObject node, string iconName, string value)
    {
        Transform iconTransform = FindChild(node.transform, iconName);
        if (iconTransform == null || iconTransform.parent == null)
            return;

        Transform countTransform = FindDirectChild(iconTransform.parent, "Count");
        if (countTransform == null)
            return;

        TextMeshProUGUI countText = countTransform.GetComponent<TextMeshProUGUI>();
        if (countText != null)
            countText.text = value;
    }

    private void SetPremiumStatRoot(GameObject node, bool active)
    {
        Transform premiumTransform = FindChild(node.transform, "Premium");
        if (premiumTransform == null)
            return;

        // Toggling the parent shows or hides the whole stat group, icon and count together. It
        // falls back to the element itself only when that element has no parent.
        SetGameObjectActive(premiumTransform.parent != null ? premiumTransform.parent : premiumTransform, active);
    }

    private void SetNodeText(GameObject node, string childName, string value)
    {
        Transform target = FindChild(node.transform, childName);
        if (target == null)
            return;

        TextMeshProUGUI text = target.GetComponent<TextMeshProUGUI>();
        if (text != null)
            text.text = value;
    }

    private void SetNodeImage(GameObject node, string childName, Sprite sprite, bool enabled)
    {
        Transform target = FindChild(node.transform, childName);
        if (target == null)
            return;

        Image image = target.GetComponent<Image>();
        if (image != null)
        {
            image.sprite = sprite;
            image.enabled = enabled;
        }
    }

    /// <summary>
    /// Long names first shrink and then end in an ellipsis. Auto-size runs from min(current size,
    /// 14) up to the current size, so a 24pt label can go down to 14pt, while a 12pt label stays
    /// fixed at 12pt.
    /// </summary>
    private void ConfigureLandName(GameObject node)
    {
        Transform target = FindChild(node.transform, "LandName");
        if (target == null)
            return;

        TextMeshProUGUI text = target.GetComponent<TextMeshProUGUI>();
        if (text == null)
            return;

        text.richText = true;
        text.textWrappingMode = TextWrappingModes.Normal;
        text.overflowMode = TextOverflowModes.Ellipsis;
        text.enableAutoSizing = true;
        text.fontSizeMin = Mathf.Min(text.fontSize, 14f);
        text.fontSizeMax = text.fontSize;
    }

    private void ResetScrollPosition()
    {
        if (scrollRect == null)
            return;

        // The canvas and content layout are rebuilt first so the content height is current. A
        // vertical normalized position of 1 is the top of the list.
        Canvas.ForceUpdateCanvases();
        if (scrollRect.content != null)
            LayoutRebuilder.ForceRebuildLayoutImmediate(scrollRect.content);

        scrollRect.verticalNormalizedPosition = 1f;
    }

    private void ScheduleDeferredLayoutRefresh()
    {
        // Unity will not start a coroutine on an inactive object, so the deferred pass is skipped
        // while this object is hidden.
        if (!gameObject.activeInHierarchy)
            return;

        if (pendingLayoutRefreshCoroutine != null)
            StopCoroutine(pendingLayoutRefreshCoroutine);

        pendingLayoutRefreshCoroutine = StartCoroutine(DeferredLayoutRefresh());
    }

    private System.Collections.IEnumerator DeferredLayoutRefresh()
    {
        // Waits one frame so that the second layout pass runs after the frame in which the popup
        // was shown.
        yield return null;

        ForceScoutLayouts();
        ResetScrollPosition();
        pendingLayoutRefreshCoroutine = null;
    }

    private void ForceScoutLayouts()
    {
        // Canvases are updated before and after so that text sizes feed the rebuild and the
        // rebuilt sizes are applied. Rows go first, then the content root, then the scroll
        // content.
        Canvas.ForceUpdateCanvases();
        for (int i = 0; i < spawnedNodes.Count; i++)
            ForceNodeLayout(spawnedNodes[i]);

        ForceLayoutTransform(contentRoot);
        if (scrollRect != null && scrollRect.content != null)
            ForceLayoutTransform(scrollRect.content);

        Canvas.ForceUpdateCanvases();
    }

    private void ForceNodeLayout(GameObject node)
    {
        if (node == null || !node.activeInHierarchy)
            return;

        ForceLayoutTransform(node.transform);
    }

    /// <summary>
    /// Works depth-first with children before their parent, so parent fitters and layout groups see
    /// final child sizes. Inactive subtrees are skipped, and children of a plain Transform are
    /// still visited.
    /// </summary>
    private void ForceLayoutTransform(Transform target)
    {
        if (target == null || !target.gameObject.activeInHierarchy)
            return;

        for (int i = 0; i < target.childCount; i++)
            ForceLayoutTransform(target.GetChild(i));

        RectTransform rectTransform = target as RectTransform;
        if (rectTransform == null)
            return;

        // Active ContentSizeFitters are applied on both axes directly before the rebuild.
        ContentSizeFitter[] fitters = target.GetComponents<ContentSizeFitter>();
        for (int i = 0; i < fitters.Length; i++)
        {
            if (fitters[i] != null && fitters[i].isActiveAndEnabled)
            {
                fitters[i].SetLayoutHorizontal();
                fitters[i].SetLayoutVertical();
            }
        }

        LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
    }

    /// <summary>
    /// Fills each unassigned field with a fallback. The order is required: scrollRect is needed to
    /// find contentRoot, and contentRoot is needed to find the template. The template is always
    /// hidden at the end, even when it was assigned in the inspector.
    /// </summary>
    private void EnsureReferences()
    {
        if (popupRoot == null)
            popupRoot = gameObject;

        if (titleText == null)
            titleText = GetTextByName("Text_Title");

        if (scrollRect == null)
            scrollRect = GetComponentInChildren<ScrollRect>(true);

        if (contentRoot == null)
            contentRoot = scrollRect != null && scrollRect.content != null ? scrollRect.content : FindChild(transform, "Content");

        if (landNodeTemplate == null && contentRoot != null)
        {
            Transform template = FindDirectChild(contentRoot, TemplateName);
            // With no child named LandNode, whatever child comes first under the content root
            // becomes the template.
            if (template == null && contentRoot.childCount > 0)
                template = contentRoot.GetChild(0);

            if (template != null)
                landNodeTemplate = template.gameObject;
        }

        if (landNodeTemplate != null)
            landNodeTemplate.SetActive(false);
    }

    /// <summary>
    /// Makes the panel a raycast target and gives it do-nothing handlers for down, up and click.
    /// Click events then stop at the panel and never reach a Button on the popup root, so a click
    /// inside the panel does not close the popup.
    /// </summary>
    private void EnsurePopupPanelClickBlocker()
    {
        // A direct child is preferred, and only then is the whole subtree searched.
        Transform popupPanel = FindDirectChild(transform, "PopupPanel");
        if (popupPanel == null)
            popupPanel = FindChild(transform, "PopupPanel");

        if (popupPanel == null)
            return;

        Graphic graphic = popupPanel.GetComponent<Graphic>();
        if (graphic != null)
            graphic.raycastTarget = true;

        EventTrigger trigger = popupPanel.GetComponent<EventTrigger>();
        if (trigger == null)
            trigger = popupPanel.gameObject.AddComponent<EventTrigger>();

        EnsureBlockingEvent(trigger, EventTriggerType.PointerDown);
        EnsureBlockingEvent(trigger, EventTriggerType.PointerUp);
        EnsureBlockingEvent(trigger, EventTriggerType.PointerClick);
    }

    private void EnsureBlockingEvent(EventTrigger trigger, EventTriggerType eventType)
    {
        if (trigger == null)
            return;

        if (trigger.triggers == null)
            trigger.triggers = new List<EventTrigger.Entry>();

        // If an entry for this event type already exists, nothing is added, so repeated calls from
        // Awake and from each opening don't stack entries.
        for (int i = 0; i < trigger.triggers.Count; i++)
        {
            if (trigger.triggers[i] != null && trigger.triggers[i].eventID == eventType)
                return;
        }

        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = eventType;
        entry.callback.AddListener(delegate(BaseEventData eventData)
        {
            // Intentionally empty. The entry only makes the panel consume
            // pointer events so they don't pass through it.
        });

        trigger.triggers.Add(entry);
    }

    private void BindListeners()
    {
        if (listenersBound)
            return;

        // The close button and any Button on the popup root itself both lead to ClosePopup.
        Button closeButton = GetButtonByName(transform, "Button_Close");
        if (closeButton != null)
            closeButton.onClick.AddListener(ClosePopup);

        Button rootButton = popupRoot != null ? popupRoot.GetComponent<Button>() : null;
        if (rootButton != null)
            rootButton.onClick.AddListener(ClosePopup);

        listenersBound = true;
    }

    private Button GetButtonByName(Transform root, string childName)
    {
        Transform child = FindChild(root, childName);
        return child != null ? child.GetComponent<Button>() : null;
    }

    private TextMeshProUGUI GetTextByName(string childName)
    {
        Transform child = FindChild(transform, childName);
        return child != null ? child.GetComponent<TextMeshProUGUI>() : null;
    }

    /// <summary>
    /// Searches depth-first in pre-order and includes root itself. The first match wins, so with
    /// duplicate names the earliest one in hierarchy order is returned.
    /// </summary>
    private Transform FindChild(Transform root, string childName)
    {
        if (root == null)
            return null;

        if (root.name == childName)
            return root;

        for (int i = 0; i < root.childCount; i++)
        {
            Transform found = FindChild(root.GetChild(i), childName);
            if (found != null)
                return found;
        }

        return null;
    }

    /// <summary>
    /// Unlike FindChild, this looks only at the immediate children of root.
    /// </summary>
    private Transform FindDirectChild(Transform root, string childName)
    {
        if (root == null)
            return null;

        for (int i = 0; i < root.childCount; i++)
        {
            Transform child = root.GetChild(i);
            if (child != null && child.name == childName)
                return child;
        }

        return null;
    }

    private void DestroyNode(GameObject node)
    {
        if (node == null)
            return;

        // Destroy is deferred to the end of the frame and is only allowed while playing; in edit
        // mode DestroyImmediate removes the object at once.
        if (Application.isPlaying)
            Destroy(node);
        else
            DestroyImmediate(node);
    }

    private LandDropIndexPopupController ResolveLandDropIndexPopupController()
    {
        // FindObjectsOfTypeAll also returns inactive objects and prefab assets; the scene validity
        // check keeps only instances that live in a loaded scene.
        LandDropIndexPopupController[] loadedControllers = Resources.FindObjectsOfTypeAll<LandDropIndexPopupController>();
        for (int i = 0; i < loadedControllers.Length; i++)
        {
            LandDropIndexPopupController controller = loadedControllers[i];
            if (controller != null && controller.gameObject.scene.IsValid())
                return controller;
        }

        // Fallback: a scene object named LandDropIndexPopup, which gets the controller added if it
        // has none. Returns null when neither exists.
        Transform popupRootTransform = FindSceneTransform("LandDropIndexPopup");
        if (popupRootTransform == null)
            return null;

        LandDropIndexPopupController scenePopupController = popupRootTransform.GetComponent<LandDropIndexPopupController>();
        if (scenePopupController == null)
            scenePopupController = popupRootTransform.gameObject.AddComponent<LandDropIndexPopupController>();

        return scenePopupController;
    }

    private Transform FindSceneTransform(string transformName)
    {
        Transform[] loadedTransforms = Resources.FindObjectsOfTypeAll<Transform>();
        for (int i = 0; i < loadedTransforms.Length; i++)
        {
            Transform transformItem = loadedTransforms[i];
            if (transformItem != null && transformItem.name == transformName && transformItem.gameObject.scene.IsValid())
                return transformItem;
        }

        return null;
    }

    private static List<LandBaseObj> GetLandBaseListSafe()
    {
        try
        {
            // Any exception from the helper becomes null, which BuildDisplayDataList turns into an
            // empty list and so into the empty-data row.
            return AxieDatabaseHelper.GetLandBaseList();
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static float GetTotalScoutRate(List<LandBaseObj> landBaseList)
    {
        float total = 0f;
        if (landBaseList == null)
            return total;

        for (int i = 0; i < landBaseList.Count; i++)
        {
            LandBaseObj landBase = landBaseList[i];
            // This uses the same filter as the rows, so excluded lands never inflate the total.
            if (ShouldShowLandBase(landBase))
                total += landBase.rate;
        }

        return total;
    }

    private static Sprite ResolveLandSprite(LandBaseObj landBase)
    {
        if (landBase == null)
            return null;

        // The image sprite is tried first and the icon sprite is the fallback. Each loader turns
        // an empty name or an exception into null.
        Sprite imageSprite = LoadLandSpriteSafe(landBase.imageUrl);
        if (imageSprite != null)
            return imageSprite;

        return LoadLandIconSpriteSafe(landBase.iconUrl);
    }

    private static Sprite LoadLandSpriteSafe(string spriteName)
    {
        if (string.IsNullOrEmpty(spriteName))
            return null;

        try
        {
            return ResourceHelper.LoadLandSprite(spriteName);
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static Sprite LoadLandIconSpriteSafe(string spriteName)
    {
        if (string.IsNullOrEmpty(spriteName))
            return null;

        try
        {
            return ResourceHelper.LoadLandIconsSprite(spriteName);
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static string BuildMapSizeText(LandBaseObj landBase)
    {
        // Returns "-" when either size is not positive; otherwise, for example, 20 and 15 give
        // "20x15".
        if (landBase == null || landBase.xCount <= 0 || landBase.yCount <= 0)
            return "-";

        return landBase.xCount + "x" + landBase.yCount;
    }

    private static string FormatRateText(int rate, float totalRate)
    {
        // When the percent is below 1, one decimal is kept and the result is rounded, so rate 1 of
        // 300 (0.333) gives "0.3%". Otherwise up to two decimals are shown with trailing zeros
        // dropped: 45 of 120 gives "37.5%" and 50 of 100 gives "50%". InvariantCulture always uses
        // a dot as the decimal separator.
        if (rate <= 0 || totalRate <= 0f)
            return "0%";

        float percent = rate / totalRate * 100f;
        string format = percent > 0f && percent < 1f ? "0.0" : "0.##";
        return percent.ToString(format, CultureInfo.InvariantCulture) + "%";
    }

    private static void SetGameObjectActive(Transform target, bool active)
    {
        if (target != null)
            target.gameObject.SetActive(active);
    }

    /// <summary>
    /// Returns "" only when every value is null or empty. BuildDisplayData passes UnknownLabel
    /// last, so a display name is never empty.
    /// </summary>
    private static string FirstNonEmpty(params string[] values)
    {
        for (int i = 0; i < values.Length; i++)
        {
            if (!string.IsNullOrEmpty(values[i]))
                return values[i];
        }

        return "";
    }

    /// <summary>
    /// One row's computed values. SourceIndex is the land's position in the unfiltered source list.
    /// </summary>
    private class LandScoutDisplayData
    {
        public LandBaseObj LandBase;
        public int SourceIndex;
        public string DisplayName;
        public Sprite LandSprite;
        public string MapSizeText;
        public string RateText;
    }
}
