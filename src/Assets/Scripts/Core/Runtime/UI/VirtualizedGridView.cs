/*
 * Virtualizes a grid inside a ScrollRect: only items in the visible range plus buffer lines get a
 * live cell, and cells leaving that range go back to per-prefab pools for reuse. Initialize stores
 * the scroll rect, content, prefabs and callbacks, reads grid metrics through
 * VirtualizedGridMetrics, and disables the content's LayoutGroup and ContentSizeFitter, because
 * cell positions and content size are set here by hand. SetItemCount sizes the content and
 * rebuilds the visible set. Each scroll event recomputes the range and places or recycles cells,
 * without rebinding cells that stay visible.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public sealed class VirtualizedGridView : MonoBehaviour
{
    /// <summary>
    /// Used when Initialize gets a negative bufferLines. It is passed to the range calculation as
    /// the count of extra lines.
    /// </summary>
    [SerializeField] private int defaultBufferLines = 2;

    private ScrollRect scrollRect;
    private RectTransform viewportRect;
    private RectTransform contentRect;
    private GameObject defaultPrefab;
    private PrefabProvider prefabProvider;
    private CellBinder cellBinder;
    private CellClearer cellClearer;
    private int itemCount;
    private int bufferLines;
    private bool initialized;
    /// <summary>
    /// True while this class sets the scroll position itself, so OnScrollChanged does not refresh
    /// partway through.
    /// </summary>
    private bool suppressScrollCallback;
    /// <summary>
    /// Maps each item index to at most one live cell.
    /// </summary>
    private readonly Dictionary<int, ActiveCell> activeCellsByIndex = new Dictionary<int, ActiveCell>();
    /// <summary>
    /// Pools are keyed by prefab asset, so an instance is only reused for the prefab it was made
    /// from.
    /// </summary>
    private readonly Dictionary<GameObject, Stack<GameObject>> pooledCellsByPrefab = new Dictionary<GameObject, Stack<GameObject>>();
    private VirtualizedGridMetrics metrics;

    public delegate void CellBinder(GameObject cell, int itemIndex);
    public delegate void CellClearer(GameObject cell);
    public delegate GameObject PrefabProvider(int itemIndex);

    public int ItemCount
    {
        get { return itemCount; }
    }

    /// <summary>
    /// May be called again. The old listener is removed first so the previous scroll rect stops
    /// driving refreshes. The closing SetItemCount applies any count stored before initialization,
    /// since SetItemCount only records the count until then.
    /// </summary>
    public void Initialize(ScrollRect scrollRect, GameObject contentRoot, GameObject defaultPrefab, CellBinder cellBinder, PrefabProvider prefabProvider = null, CellClearer cellClearer = null, int bufferLines = -1)
    {
        if (this.scrollRect != null)
        {
            this.scrollRect.onValueChanged.RemoveListener(OnScrollChanged);
        }

        this.scrollRect = scrollRect;
        // Falls back to the scroll rect's own RectTransform when it has no viewport.
        viewportRect = scrollRect.viewport != null ? scrollRect.viewport : scrollRect.GetComponent<RectTransform>();
        contentRect = contentRoot.GetComponent<RectTransform>();
        this.defaultPrefab = defaultPrefab;
        this.cellBinder = cellBinder;
        this.prefabProvider = prefabProvider;
        this.cellClearer = cellClearer;
        this.bufferLines = bufferLines >= 0 ? bufferLines : defaultBufferLines;

        CacheMetricsFromLayout();
        DisableDrivenLayoutComponents();
        this.scrollRect.onValueChanged.AddListener(OnScrollChanged);
        initialized = true;
        SetItemCount(itemCount);
    }

    /// <summary>
    /// Negative counts become 0. Before Initialize, the count is only stored.
    /// </summary>
    public void SetItemCount(int itemCount, bool resetScrollPosition = false)
    {
        this.itemCount = Mathf.Max(0, itemCount);

        if (!initialized)
        {
            return;
        }

        CacheMetricsFromLayout();
        UpdateContentSize();
        if (resetScrollPosition)
        {
            ScrollToStart();
        }
        // Passes true, so cells already visible are bound again with their current data.
        RefreshVisibleCells();
    }

    public void RefreshVisibleCells()
    {
        RefreshVisibleCells(true);
    }

    /// <summary>
    /// When rebindActiveCells is false (the scroll path), cells that stay in range keep their data
    /// and only newly shown cells are bound.
    /// </summary>
    void RefreshVisibleCells(bool rebindActiveCells)
    {
        if (!initialized)
        {
            return;
        }

        if (itemCount <= 0)
        {
            ReleaseAllActiveCells();
            return;
        }

        // Forces layout first so viewport size and scroll position are current before the range is
        // computed.
        Canvas.ForceUpdateCanvases();
        CacheMetricsFromLayout();
        UpdateContentSize();

        int firstIndex;
        int lastIndex;
        VirtualizedGridRangeUtility.CalculateVisibleRange(itemCount, metrics.ItemsPerLine, GetScrollOffset(), GetViewportLength(), metrics.PaddingStart, metrics.CellLength, metrics.Spacing, bufferLines, out firstIndex, out lastIndex);
        ReleaseCellsOutsideRange(firstIndex, lastIndex);

        for (int index = firstIndex; index <= lastIndex; index++)
        {
            GameObject prefab = GetPrefabForIndex(index);
            // A null prefab from the provider means this index gets no new cell in this pass.
            if (prefab == null)
            {
                continue;
            }

            ActiveCell existingCell;
            if (activeCellsByIndex.TryGetValue(index, out existingCell))
            {
                // A cell whose prefab has not changed is moved in place. Otherwise it returns to
                // its own pool and a cell of the new prefab replaces it.
                if (existingCell.Prefab == prefab)
                {
                    PositionCell(existingCell.Instance, index);
                    // Visible cells are iterated in index order and each moved to the end, so they
                    // end up ordered by index in the hierarchy.
                    existingCell.Instance.transform.SetAsLastSibling();
                    existingCell.Instance.SetActive(true);
                    if (!rebindActiveCells)
                    {
                        continue;
                    }

                    if (cellBinder != null)
                    {
                        cellBinder(existingCell.Instance, index);
                    }
                    continue;
                }

                ReleaseCell(index);
            }

            GameObject instance = GetPooledCell(prefab);
            PositionCell(instance, index);
            instance.transform.SetAsLastSibling();
            instance.SetActive(true);
            if (cellBinder != null)
            {
                cellBinder(instance, index);
            }
            activeCellsByIndex[index] = new ActiveCell { Index = index, Instance = instance, Prefab = prefab };
        }
    }

    /// <summary>
    /// Rebinds the current cells without recomputing the range or positions.
    /// </summary>
    public void RefreshAllVisibleCells()
    {
        foreach (ActiveCell activeCell in activeCellsByIndex.Values)
        {
            if (cellBinder != null)
            {
                cellBinder(activeCell.Instance, activeCell.Index);
            }
        }
    }

    /// <summary>
    /// Active cells are released to the pools before destroyCells runs, so destroying the pools
    /// removes every instance.
    /// </summary>
    public void ClearItems(bool destroyCells = false)
    {
        itemCount = 0;

        if (!initialized)
        {
            return;
        }

        ReleaseAllActiveCells();
        CacheMetricsFromLayout();
        UpdateContentSize();

        if (destroyCells)
        {
            DestroyPooledCells();
        }
    }

    public void ScrollToStart()
    {
        if (!initialized)
        {
            return;
        }

        // The listener is suppressed here. SetItemCount refreshes right after calling this.
        suppressScrollCallback = true;
        if (metrics.IsHorizontal)
        {
            scrollRect.horizontalNormalizedPosition = 0.0f;
        }
        else
        {
            // For a ScrollRect, horizontal 0 is the left edge and vertical 1 is the top.
            scrollRect.verticalNormalizedPosition = 1.0f;
        }
        Canvas.ForceUpdateCanvases();
        suppressScrollCallback = false;
    }

    public void ScrollToIndex(int index)
    {
        if (!initialized || itemCount <= 0)
        {
            return;
        }

        Canvas.ForceUpdateCanvases();
        CacheMetricsFromLayout();
        UpdateContentSize();
        index = Mathf.Clamp(index, 0, itemCount - 1);
        int line = index / metrics.ItemsPerLine;
        float cellStartPosition = metrics.PaddingStart + line * (metrics.CellLength + metrics.Spacing);
        float maxScrollPosition = Mathf.Max(0.0f, GetContentLength() - GetViewportLength());
        // Keeps the target within the scrollable range, so items on the last lines sit below the
        // top instead of scrolling past the end.
        cellStartPosition = Mathf.Clamp(cellStartPosition, 0.0f, maxScrollPosition);

        suppressScrollCallback = true;
        if (metrics.IsHorizontal)
        {
            scrollRect.horizontalNormalizedPosition = maxScrollPosition <= 0.0f ? 0.0f : cellStartPosition / maxScrollPosition;
        }
        else
        {
            scrollRect.verticalNormalizedPosition = maxScrollPosition <= 0.0f ? 1.0f : 1.0f - cellStartPosition / maxScrollPosition;
        }
        Canvas.ForceUpdateCanvases();
        suppressScrollCallback = false;
        RefreshVisibleCells();
    }

    public void ForEachVisibleCell(System.Action<GameObject, int> action)
    {
        if (action == null)
        {
            return;
        }

        foreach (ActiveCell activeCell in activeCellsByIndex.Values)
        {
            action(activeCell.Instance, activeCell.Index);
        }
    }

    void OnDestroy()
    {
        if (scrollRect != null)
        {
            scrollRect.onValueChanged.RemoveListener(OnScrollChanged);
        }
    }

    /// <summary>
    /// Scroll-driven refreshes skip rebinding so cells that stay visible keep their data.
    /// </summary>
    void OnScrollChanged(Vector2 _)
    {
        if (!suppressScrollCallback)
        {
            RefreshVisibleCells(false);
        }
    }

    void CacheMetricsFromLayout()
    {
        metrics = VirtualizedGridMetrics.From(contentRect, viewportRect, scrollRect, defaultPrefab);
    }

    void DisableDrivenLayoutComponents()
    {
        LayoutGroup layoutGroup;
        if (contentRect.TryGetComponent(out layoutGroup))
        {
            layoutGroup.enabled = false;
        }

        ContentSizeFitter contentSizeFitter;
        if (contentRect.TryGetComponent(out contentSizeFitter))
        {
            contentSizeFitter.enabled = false;
        }
    }

    /// <summary>
    /// Sets the main axis to the computed length. On the cross axis, stretched anchors get
    /// sizeDelta 0 so the content matches its parent's size. Otherwise the size grows to
    /// CrossLength but is never shrunk.
    /// </summary>
    void UpdateContentSize()
    {
        float contentLength = GetContentLength();
        Vector2 size = contentRect.sizeDelta;
        if (metrics.IsHorizontal)
        {
            size.x = contentLength;
            if (!Mathf.Approximately(contentRect.anchorMin.y, contentRect.anchorMax.y))
            {
                size.y = 0.0f;
            }
            else if (size.y < metrics.CrossLength)
            {
                size.y = metrics.CrossLength;
            }
        }
        else
        {
            if (!Mathf.Approximately(contentRect.anchorMin.x, contentRect.anchorMax.x))
            {
                size.x = 0.0f;
            }
            else if (size.x < metrics.CrossLength)
            {
                size.x = metrics.CrossLength;
            }
            size.y = contentLength;
        }
        contentRect.sizeDelta = size;
    }

    float GetContentLength()
    {
        if (itemCount <= 0)
        {
            return metrics.PaddingStart + metrics.PaddingEnd;
        }

        // Example: 7 items at 3 per line give 3 lines. With paddings of 10 and 10, CellLength 100
        // and Spacing 5, the length is 20 + 300 + 10 = 330.
        int lines = Mathf.CeilToInt(itemCount / (float)metrics.ItemsPerLine);
        return metrics.PaddingStart + metrics.PaddingEnd + lines * metrics.CellLength + Mathf.Max(0, lines - 1) * metrics.Spacing;
    }

    /// <summary>
    /// Uses the scroll rect's own size when the viewport has no size yet. The floor of 1 keeps the
    /// length positive.
    /// </summary>
    float GetViewportLength()
    {
        Rect rect = viewportRect.rect;
        float length = metrics.IsHorizontal ? rect.width : rect.height;
        if (length <= 0.0f)
        {
            Rect scrollRectRect = ((RectTransform)scrollRect.transform).rect;
            length = metrics.IsHorizontal ? scrollRectRect.width : scrollRectRect.height;
        }

        return Mathf.Max(1.0f, length);
    }

    /// <summary>
    /// Converts the normalized position into a distance from the content start. Vertical is
    /// inverted because 1 is the top. Example: a maximum of 665 at vertical 0.669 gives 0.331 * 665
    /// ≈ 220.
    /// </summary>
    float GetScrollOffset()
    {
        float maxScrollPosition = Mathf.Max(0.0f, GetContentLength() - GetViewportLength());
        if (maxScrollPosition <= 0.0f)
        {
            return 0.0f;
        }

        if (metrics.IsHorizontal)
        {
            return Mathf.Clamp01(scrollRect.horizontalNormalizedPosition) * maxScrollPosition;
        }

        return (1.0f - Mathf.Clamp01(scrollRect.verticalNormalizedPosition)) * maxScrollPosition;
    }

    GameObject GetPrefabForIndex(int index)
    {
        if (prefabProvider == null)
        {
            return defaultPrefab;
        }

        return prefabProvider(index);
    }

    /// <summary>
    /// Pooled cells come back inactive and the caller activates them. New instances are parented to
    /// the content and anchored at the top-left, (0,1).
    /// </summary>
    GameObject GetPooledCell(GameObject prefab)
    {
        Stack<GameObject> pool;
        if (!pooledCellsByPrefab.TryGetValue(prefab, out pool))
        {
            pool = new Stack<GameObject>();
            pooledCellsByPrefab[prefab] = pool;
        }

        if (pool.Count > 0)
        {
            return pool.Pop();
        }

        GameObject instance = Instantiate(prefab, contentRect);
        RectTransform rectTransform = instance.GetComponent<RectTransform>();
        rectTransform.anchorMin = Vector2.up;
        rectTransform.anchorMax = Vector2.up;
        return instance;
    }

    void PositionCell(GameObject instance, int index)
    {
        int line = index / metrics.ItemsPerLine;
        int lineItemIndex = index % metrics.ItemsPerLine;
        float lineStartPosition = metrics.PaddingStart + line * (metrics.CellLength + metrics.Spacing);
        float crossPosition = metrics.PaddingCrossStart + lineItemIndex * (metrics.CellCrossLength + metrics.CrossSpacing);

        RectTransform rectTransform = instance.GetComponent<RectTransform>();
        rectTransform.anchorMin = Vector2.up;
        rectTransform.anchorMax = Vector2.up;
        rectTransform.sizeDelta = metrics.CellSize;

        if (metrics.IsHorizontal)
        {
            rectTransform.anchoredPosition = new Vector2(
                lineStartPosition + metrics.CellSize.x * rectTransform.pivot.x,
                -crossPosition - metrics.CellSize.y * (1.0f - rectTransform.pivot.y));
        }
        else
        {
            rectTransform.anchoredPosition = new Vector2(
                crossPosition + metrics.CellSize.x * rectTransform.pivot.x,
                -lineStartPosition - metrics.CellSize.y * (1.0f - rectTransform.pivot.y));
        }
    }

    /// <summary>
    /// Indices are collected first because a dictionary cannot be changed while it is being
    /// enumerated.
    /// </summary>
    void ReleaseCellsOutsideRange(int firstIndex, int lastIndex)
    {
        List<int> indicesToRelease = null;
        foreach (int index in activeCellsByIndex.Keys)
        {
            if (index >= firstIndex && index <= lastIndex)
            {
                continue;
            }

            if (indicesToRelease == null)
            {
                indicesToRelease = new List<int>();
            }

            indicesToRelease.Add(index);
        }

        if (indicesToRelease == null)
        {
            return;
        }

        for (int i = 0; i < indicesToRelease.Count; i++)
        {
            ReleaseCell(indicesToRelease[i]);
        }
    }

    void ReleaseAllActiveCells()
    {
        // The keys are copied for the same reason: ReleaseCell removes entries from the
        // dictionary.
        List<int> indices = new List<int>(activeCellsByIndex.Keys);
        for (int i = 0; i < indices.Count; i++)
        {
            ReleaseCell(indices[i]);
        }
    }

    /// <summary>
    /// An index with no live cell is ignored. The clearer runs before the cell is deactivated, and
    /// re-parenting returns a cell moved by the binder to the content.
    /// </summary>
    void ReleaseCell(int index)
    {
        ActiveCell activeCell;
        if (!activeCellsByIndex.TryGetValue(index, out activeCell))
        {
            return;
        }

        if (cellClearer != null)
        {
            cellClearer(activeCell.Instance);
        }

        activeCell.Instance.SetActive(false);
        activeCell.Instance.transform.SetParent(contentRect, false);

        Stack<GameObject> pool;
        if (!pooledCellsByPrefab.TryGetValue(activeCell.Prefab, out pool))
        {
            pool = new Stack<GameObject>();
            pooledCellsByPrefab[activeCell.Prefab] = pool;
        }

        pool.Push(activeCell.Instance);
        activeCellsByIndex.Remove(index);
    }

    void DestroyPooledCells()
    {
        foreach (Stack<GameObject> pool in pooledCellsByPrefab.Values)
        {
            while (pool.Count > 0)
            {
                DestroyCell(pool.Pop());
            }
        }

        pooledCellsByPrefab.Clear();
    }

    /// <summary>
    /// Destroy is deferred and only usable in play mode, so edit mode uses DestroyImmediate.
    /// </summary>
    static void DestroyCell(GameObject cell)
    {
        if (cell == null)
        {
            return;
        }

        if (Application.isPlaying)
        {
            Destroy(cell);
        }
        else
        {
            DestroyImmediate(cell);
        }
    }

    /// <summary>
    /// The prefab is stored with each cell so the cell returns to the right pool and a provider
    /// switching prefabs for an index can be detected.
    /// </summary>
    private struct ActiveCell
    {
        public int Index;
        public GameObject Instance;
        public GameObject Prefab;
    }
}
