/*
 * Turns a scroll offset into the inclusive index range of items to keep alive, working in whole
 * lines of itemsPerLine items and widening the range by bufferLines on each side.
 */
using UnityEngine;

public static class VirtualizedGridRangeUtility
{
    public static void CalculateVisibleRange(
        int itemCount,
        int itemsPerLine,
        float scrollOffset,
        float viewportLength,
        float paddingStart,
        float cellLength,
        float spacing,
        int bufferLines,
        out int firstIndex,
        out int lastIndex)
    {
        // An empty list yields first 0 and last -1, so a loop from first to last runs zero times.
        if (itemCount <= 0)
        {
            firstIndex = 0;
            lastIndex = -1;
            return;
        }

        itemsPerLine = Mathf.Max(1, itemsPerLine);
        cellLength = Mathf.Max(1f, cellLength);

        float pitch = Mathf.Max(1f, cellLength + spacing);
        int lineCount = Mathf.CeilToInt((float)itemCount / itemsPerLine);
        int firstVisibleLine = Mathf.FloorToInt(Mathf.Max(0f, scrollOffset - paddingStart) / pitch);
        int lastVisibleLine = Mathf.FloorToInt(Mathf.Max(0f, scrollOffset + viewportLength - paddingStart) / pitch);

        int firstLine = Mathf.Clamp(firstVisibleLine - Mathf.Max(0, bufferLines), 0, Mathf.Max(0, lineCount - 1));
        int lastLine = Mathf.Clamp(lastVisibleLine + Mathf.Max(0, bufferLines), 0, Mathf.Max(0, lineCount - 1));

        firstIndex = Mathf.Clamp(firstLine * itemsPerLine, 0, itemCount - 1);
        lastIndex = Mathf.Clamp((lastLine + 1) * itemsPerLine - 1, 0, itemCount - 1);
    }
}
