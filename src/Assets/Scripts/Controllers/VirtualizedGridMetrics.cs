/*
 * Derives the measurements a virtualized scroll list needs to place cells without instantiating
 * them all, based on whichever layout group sits on the list's content. From checks for a
 * GridLayoutGroup, then a HorizontalLayoutGroup, then a VerticalLayoutGroup, and otherwise uses a
 * plain fallback. Each builder converts the layout's settings into main-axis values along the
 * scroll direction and cross-axis values across it. Grids take their cell size from the layout
 * itself, while the other paths measure the default prefab through GetPrefabCellSize. Cross-axis
 * alignment is folded into PaddingCrossStart, so a consumer only adds line and column offsets to
 * it.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Immutable: every value is set once by the private constructor, so instances come only from From.
/// </summary>
public readonly struct VirtualizedGridMetrics
{
    public readonly bool IsHorizontal;
    /// <summary>
    /// Number of cells laid side by side across the cross axis; each line along the scroll axis
    /// holds this many cells.
    /// </summary>
    public readonly int ItemsPerLine;
    /// <summary>
    /// PaddingStart and PaddingEnd are the layout padding along the scroll axis, left and right
    /// when horizontal, top and bottom when vertical.
    /// </summary>
    public readonly float PaddingStart;
    public readonly float PaddingEnd;
    /// <summary>
    /// Cross-axis padding plus the alignment offset, that is, the distance from the content edge to
    /// the first cell across a line.
    /// </summary>
    public readonly float PaddingCrossStart;
    /// <summary>
    /// Cell extent along the scroll axis; CellCrossLength is its extent across it.
    /// </summary>
    public readonly float CellLength;
    public readonly float CellCrossLength;
    public readonly float Spacing;
    public readonly float CrossSpacing;
    /// <summary>
    /// Cross-axis extent the metrics were computed against.
    /// </summary>
    public readonly float CrossLength;
    /// <summary>
    /// Raw cell size in x/y order, neither swapped per axis nor clamped like CellLength and
    /// CellCrossLength.
    /// </summary>
    public readonly Vector2 CellSize;

    private VirtualizedGridMetrics(
        bool isHorizontal,
        int itemsPerLine,
        float paddingStart,
        float paddingEnd,
        float paddingCrossStart,
        float cellLength,
        float cellCrossLength,
        float spacing,
        float crossSpacing,
        float crossLength,
        Vector2 cellSize)
    {
        IsHorizontal = isHorizontal;
        // These clamps keep at least one item per line and at least one unit of cell length, so
        // consumers can divide by these values without checking for zero.
        ItemsPerLine = Mathf.Max(1, itemsPerLine);
        PaddingStart = paddingStart;
        PaddingEnd = paddingEnd;
        PaddingCrossStart = paddingCrossStart;
        CellLength = Mathf.Max(1f, cellLength);
        CellCrossLength = Mathf.Max(1f, cellCrossLength);
        Spacing = spacing;
        CrossSpacing = crossSpacing;
        CrossLength = crossLength;
        CellSize = cellSize;
    }

    public static VirtualizedGridMetrics From(RectTransform contentRect, RectTransform viewportRect, ScrollRect scrollRect, GameObject defaultPrefab)
    {
        if (contentRect.TryGetComponent(out GridLayoutGroup gridLayoutGroup))
        {
            return FromGridLayout(contentRect, viewportRect, scrollRect, gridLayoutGroup);
        }

        if (contentRect.TryGetComponent(out HorizontalLayoutGroup horizontalLayoutGroup))
        {
            return FromHorizontalLayout(contentRect, viewportRect, defaultPrefab, horizontalLayoutGroup);
        }

        if (contentRect.TryGetComponent(out VerticalLayoutGroup verticalLayoutGroup))
        {
            return FromVerticalLayout(contentRect, viewportRect, defaultPrefab, verticalLayoutGroup);
        }

        // With no layout group, the list counts as horizontal only when the scroll rect scrolls
        // horizontally and not vertically; anything else, including a null scroll rect, counts as
        // vertical.
        return FromFallback(contentRect, defaultPrefab, scrollRect != null && scrollRect.horizontal && !scrollRect.vertical);
    }

    private static VirtualizedGridMetrics FromGridLayout(
        RectTransform contentRect,
        RectTransform viewportRect,
        ScrollRect scrollRect,
        GridLayoutGroup gridLayoutGroup)
    {
        // Same orientation rule as the fallback: a rect that scrolls both ways, or neither way, is
        // treated as vertical.
        bool isHorizontal = scrollRect != null && scrollRect.horizontal && !scrollRect.vertical;
        Vector2 cellSize = gridLayoutGroup.cellSize;
        RectOffset padding = gridLayoutGroup.padding;
        Vector2 spacing = gridLayoutGroup.spacing;

        if (isHorizontal)
        {
            // When scrolling horizontally, lines are columns stacking along x, so the cross axis
            // is height and items per line are rows. Example: height 500, top and bottom padding
            // 10, cell height 100 and spacing 20 give floor((480 + 20) / 120) = 4 rows. These span
            // 4*100 + 3*20 = 460, leaving 20 free, so MiddleLeft alignment adds 10 and
            // PaddingCrossStart becomes 20.
            float crossLength = ResolveCrossLength(contentRect.rect.height, viewportRect.rect.height);
            int itemsPerLine = ResolveItemsPerLine(gridLayoutGroup, true, crossLength, padding.top, padding.bottom, cellSize.y, spacing.y);
            float paddingCrossStart = padding.top + CalculateVerticalAlignmentOffset(
                gridLayoutGroup.childAlignment,
                crossLength,
                padding.top,
                padding.bottom,
                cellSize.y,
                spacing.y,
                itemsPerLine);

            return new VirtualizedGridMetrics(
                true,
                itemsPerLine,
                padding.left,
                padding.right,
                paddingCrossStart,
                cellSize.x,
                cellSize.y,
                spacing.x,
                spacing.y,
                crossLength,
                cellSize);
        }

        // Vertical scrolling mirrors the branch above with the axes swapped: the cross axis is
        // width, and horizontal alignment shifts the columns.
        float verticalCrossLength = ResolveCrossLength(contentRect.rect.width, viewportRect.rect.width);
        int verticalItemsPerLine = ResolveItemsPerLine(gridLayoutGroup, false, verticalCrossLength, padding.left, padding.right, cellSize.x, spacing.x);
        float verticalPaddingCrossStart = padding.left + CalculateHorizontalAlignmentOffset(
            gridLayoutGroup.childAlignment,
            verticalCrossLength,
            padding.left,
            padding.right,
            cellSize.x,
            spacing.x,
            verticalItemsPerLine);

        return new VirtualizedGridMetrics(
            false,
            verticalItemsPerLine,
            padding.top,
            padding.bottom,
            verticalPaddingCrossStart,
            cellSize.y,
            cellSize.x,
            spacing.y,
            spacing.x,
            verticalCrossLength,
            cellSize);
    }

    private static VirtualizedGridMetrics FromHorizontalLayout(
        RectTransform contentRect,
        RectTransform viewportRect,
        GameObject defaultPrefab,
        HorizontalLayoutGroup horizontalLayoutGroup)
    {
        RectOffset padding = horizontalLayoutGroup.padding;
        // Horizontal layout groups are always treated as horizontal with one cell per line,
        // whatever the scroll rect allows.
        float crossLength = ResolveLayoutCrossLength(contentRect.rect.height, viewportRect.rect.height);
        Vector2 cellSize = GetPrefabCellSize(defaultPrefab, contentRect, out _, out bool usedHeightFallback);
        // If the prefab gave no height of its own and the layout stretches or controls child
        // height, the cell fills the cross length minus vertical padding instead of taking the
        // content-height fallback.
        if (usedHeightFallback && (horizontalLayoutGroup.childForceExpandHeight || horizontalLayoutGroup.childControlHeight))
        {
            cellSize.y = Mathf.Max(1f, crossLength - padding.top - padding.bottom);
        }
        float paddingCrossStart = padding.top + CalculateVerticalAlignmentOffset(
            horizontalLayoutGroup.childAlignment,
            crossLength,
            padding.top,
            padding.bottom,
            cellSize.y,
            0f,
            1);

        // Cross spacing is zero because a single line has no gaps across it.
        return new VirtualizedGridMetrics(
            true,
            1,
            padding.left,
            padding.right,
            paddingCrossStart,
            cellSize.x,
            cellSize.y,
            horizontalLayoutGroup.spacing,
            0f,
            crossLength,
            cellSize);
    }

    private static VirtualizedGridMetrics FromVerticalLayout(
        RectTransform contentRect,
        RectTransform viewportRect,
        GameObject defaultPrefab,
        VerticalLayoutGroup verticalLayoutGroup)
    {
        RectOffset padding = verticalLayoutGroup.padding;
        // Mirror of FromHorizontalLayout for vertical lists: one cell per line, with the width
        // filled when the layout controls or expands child width.
        float crossLength = ResolveLayoutCrossLength(contentRect.rect.width, viewportRect.rect.width);
        Vector2 cellSize = GetPrefabCellSize(defaultPrefab, contentRect, out bool usedWidthFallback, out _);
        if (usedWidthFallback && (verticalLayoutGroup.childForceExpandWidth || verticalLayoutGroup.childControlWidth))
        {
            cellSize.x = Mathf.Max(1f, crossLength - padding.left - padding.right);
        }
        float paddingCrossStart = padding.left + CalculateHorizontalAlignmentOffset(
            verticalLayoutGroup.childAlignment,
            crossLength,
            padding.left,
            padding.right,
            cellSize.x,
            0f,
            1);

        return new VirtualizedGridMetrics(
            false,
            1,
            padding.top,
            padding.bottom,
            paddingCrossStart,
            cellSize.y,
            cellSize.x,
            verticalLayoutGroup.spacing,
            0f,
            crossLength,
            cellSize);
    }

    /// <summary>
    /// With no layout group there is zero padding and spacing, and the cross length is the
    /// content's own rect size, unclamped.
    /// </summary>
    private static VirtualizedGridMetrics FromFallback(RectTransform contentRect, GameObject defaultPrefab, bool isHorizontal)
    {
        Vector2 cellSize = GetPrefabCellSize(defaultPrefab, contentRect);
        return new VirtualizedGridMetrics(
            isHorizontal,
            1,
            0f,
            0f,
            0f,
            isHorizontal ? cellSize.x : cellSize.y,
            isHorizontal ? cellSize.y : cellSize.x,
            0f,
            0f,
            isHorizontal ? contentRect.rect.height : contentRect.rect.width,
            cellSize);
    }

    /// <summary>
    /// Counts how many cells fit across a line. n cells need n*cell + (n-1)*spacing, so n &lt;=
    /// (available + spacing) / (cell + spacing). Both the available length and the divisor are
    /// floored at 1 to avoid dividing by zero or a negative, and the result is at least 1.
    /// </summary>
    private static int CalculateItemsPerLine(float crossLength, float paddingStart, float paddingEnd, float cellCrossLength, float spacing)
    {
        float availableCrossLength = Mathf.Max(1f, crossLength - paddingStart - paddingEnd);
        return Mathf.Max(1, Mathf.FloorToInt((availableCrossLength + spacing) / Mathf.Max(1f, cellCrossLength + spacing)));
    }

    /// <summary>
    /// A fixed count is used only when it constrains the cross axis: column count for vertical
    /// scrolling, row count for horizontal. A mismatched constraint, or Flexible, falls back to
    /// fitting cells into the cross length.
    /// </summary>
    private static int ResolveItemsPerLine(
        GridLayoutGroup gridLayoutGroup,
        bool isHorizontal,
        float crossLength,
        float paddingStart,
        float paddingEnd,
        float cellCrossLength,
        float spacing)
    {
        if (gridLayoutGroup.constraint == GridLayoutGroup.Constraint.FixedColumnCount && !isHorizontal)
        {
            return Mathf.Max(1, gridLayoutGroup.constraintCount);
        }

        if (gridLayoutGroup.constraint == GridLayoutGroup.Constraint.FixedRowCount && isHorizontal)
        {
            return Mathf.Max(1, gridLayoutGroup.constraintCount);
        }

        return CalculateItemsPerLine(crossLength, paddingStart, paddingEnd, cellCrossLength, spacing);
    }

    /// <summary>
    /// Grid cross length prefers the content size, then the viewport size, then 1.
    /// </summary>
    private static float ResolveCrossLength(float contentCrossLength, float viewportCrossLength)
    {
        if (contentCrossLength > 0f)
        {
            return contentCrossLength;
        }

        if (viewportCrossLength > 0f)
        {
            return viewportCrossLength;
        }

        return 1f;
    }

    /// <summary>
    /// Layout groups instead take the larger of content and viewport, falling back to 1 when both
    /// are zero or negative.
    /// </summary>
    private static float ResolveLayoutCrossLength(float contentCrossLength, float viewportCrossLength)
    {
        float crossLength = Mathf.Max(contentCrossLength, viewportCrossLength);
        return crossLength > 0f ? crossLength : 1f;
    }

    /// <summary>
    /// Offset for horizontal alignment across a vertical list: center anchors take half the free
    /// space, right anchors all of it, and left anchors none.
    /// </summary>
    private static float CalculateHorizontalAlignmentOffset(
        TextAnchor alignment,
        float crossLength,
        float paddingStart,
        float paddingEnd,
        float cellCrossLength,
        float spacing,
        int itemsPerLine)
    {
        float freeCrossSpace = CalculateFreeCrossSpace(crossLength, paddingStart, paddingEnd, cellCrossLength, spacing, itemsPerLine);
        switch (alignment)
        {
            case TextAnchor.UpperCenter:
            case TextAnchor.MiddleCenter:
            case TextAnchor.LowerCenter:
                return freeCrossSpace * 0.5f;
            case TextAnchor.UpperRight:
            case TextAnchor.MiddleRight:
            case TextAnchor.LowerRight:
                return freeCrossSpace;
            default:
                return 0f;
        }
    }

    /// <summary>
    /// Same rule for vertical alignment across a horizontal list: middle anchors take half, lower
    /// anchors all, and upper anchors none.
    /// </summary>
    private static float CalculateVerticalAlignmentOffset(
        TextAnchor alignment,
        float crossLength,
        float paddingStart,
        float paddingEnd,
        float cellCrossLength,
        float spacing,
        int itemsPerLine)
    {
        float freeCrossSpace = CalculateFreeCrossSpace(crossLength, paddingStart, paddingEnd, cellCrossLength, spacing, itemsPerLine);
        if (alignment == TextAnchor.MiddleLeft || alignment == TextAnchor.MiddleCenter || alignment == TextAnchor.MiddleRight)
        {
            return freeCrossSpace * 0.5f;
        }

        if (alignment == TextAnchor.LowerLeft || alignment == TextAnchor.LowerCenter || alignment == TextAnchor.LowerRight)
        {
            return freeCrossSpace;
        }

        return 0f;
    }

    private static float CalculateFreeCrossSpace(float crossLength, float paddingStart, float paddingEnd, float cellCrossLength, float spacing, int itemsPerLine)
    {
        // Span of one full line is itemsPerLine cells plus the gaps between them; the result is
        // clamped at zero, so an overflowing line gets no alignment offset.
        float columnsCrossLength = Mathf.Max(1, itemsPerLine) * cellCrossLength + Mathf.Max(0, itemsPerLine - 1) * spacing;
        return Mathf.Max(0f, crossLength - paddingStart - paddingEnd - columnsCrossLength);
    }

    private static Vector2 GetPrefabCellSize(GameObject prefab, RectTransform contentRect)
    {
        return GetPrefabCellSize(prefab, contentRect, out _, out _);
    }

    /// <summary>
    /// Measures a prefab per axis: a positive sizeDelta wins, then LayoutUtility's preferred size,
    /// then the prefab rect's own size, then the content rect size. Each flag stays true only when
    /// that last content-size fallback was used for its axis, which includes a null prefab or one
    /// without a RectTransform.
    /// </summary>
    private static Vector2 GetPrefabCellSize(
        GameObject prefab,
        RectTransform contentRect,
        out bool usedWidthFallback,
        out bool usedHeightFallback)
    {
        Rect contentRectSize = contentRect.rect;
        // The content-size fallback is floored at 1, so even zero-size content yields a usable
        // cell.
        Vector2 fallbackSize = new Vector2(
            Mathf.Max(1f, contentRectSize.width),
            Mathf.Max(1f, contentRectSize.height));
        usedWidthFallback = true;
        usedHeightFallback = true;

        if (prefab != null && prefab.TryGetComponent(out RectTransform prefabRect))
        {
            Vector2 sizeDelta = prefabRect.sizeDelta;
            // sizeDelta equals the size only when the anchors coincide; with stretched anchors it
            // can be zero or negative, so such values move on to the next source.
            if (sizeDelta.x <= 0f)
            {
                float preferredWidth = LayoutUtility.GetPreferredWidth(prefabRect);
                if (preferredWidth > 0f)
                {
                    sizeDelta.x = preferredWidth;
                    usedWidthFallback = false;
                }
                else if (prefabRect.rect.width > 0f)
                {
                    sizeDelta.x = prefabRect.rect.width;
                    usedWidthFallback = false;
                }
            }
            else
            {
                usedWidthFallback = false;
            }

            if (sizeDelta.x <= 0f)
            {
                sizeDelta.x = fallbackSize.x;
            }

            if (sizeDelta.y <= 0f)
            {
                float preferredHeight = LayoutUtility.GetPreferredHeight(prefabRect);
                if (preferredHeight > 0f)
                {
                    sizeDelta.y = preferredHeight;
                    usedHeightFallback = false;
                }
                else if (prefabRect.rect.height > 0f)
                {
                    sizeDelta.y = prefabRect.rect.height;
                    usedHeightFallback = false;
                }
            }
            else
            {
                usedHeightFallback = false;
            }

            if (sizeDelta.y <= 0f)
            {
                sizeDelta.y = fallbackSize.y;
            }

            // Final floor of 1 on each axis.
            return new Vector2(Mathf.Max(1f, sizeDelta.x), Mathf.Max(1f, sizeDelta.y));
        }

        return fallbackSize;
    }
}
