/*
 * Gives a button or a whole panel a busy look by attaching an InlineBusyTarget and filling in its
 * fields, including a centered busy label on an overlay child. The two public `Prepare` overloads
 * settle on a `CanvasGroup` and then share a private `Prepare`, while `PreparePanel` uses its own
 * path: no canvas group, a tinted background and its own wording for each wait stage. Both paths
 * reuse the overlay and its label by name, so calling them again on the same root reconfigures
 * rather than duplicates. Each path ends by capturing the idle state (only when the target is not
 * busy) and calling `SyncState`.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class LobbyBusyButtonUtility
{
    private const string BUTTON_BUSY_TEXT = "...";
    private const string PANEL_BUSY_TEXT = "Loading...";
    private const string BUTTON_BUSY_OVERLAY_NAME = "__BusyButtonOverlay";
    private const string PANEL_BUSY_OVERLAY_NAME = "__BusyPanelOverlay";

    /// <summary>
    /// Returns null for a null group; otherwise the group's own GameObject becomes the root, so the
    /// target and overlay sit beside the group.
    /// </summary>
    public static InlineBusyTarget Prepare(CanvasGroup buttonGroup, string busyText = BUTTON_BUSY_TEXT, TMPro.TextMeshProUGUI label = null)
    {
        if (buttonGroup == null)
            return null;

        return Prepare(buttonGroup.gameObject, buttonGroup, busyText, label);
    }

    /// <summary>
    /// Reuses a `CanvasGroup` already on the root or adds one, so repeated calls never stack
    /// groups.
    /// </summary>
    public static InlineBusyTarget Prepare(GameObject buttonRoot, string busyText = BUTTON_BUSY_TEXT, TMPro.TextMeshProUGUI label = null)
    {
        if (buttonRoot == null)
            return null;

        var buttonGroup = buttonRoot.GetComponent<CanvasGroup>();
        if (buttonGroup == null)
            buttonGroup = buttonRoot.AddComponent<CanvasGroup>();

        return Prepare(buttonRoot, buttonGroup, busyText, label);
    }

    private static InlineBusyTarget Prepare(
        GameObject buttonRoot,
        CanvasGroup buttonGroup,
        string busyText,
        TMPro.TextMeshProUGUI label)
    {
        var target = buttonRoot.GetComponent<InlineBusyTarget>();
        if (target == null)
            target = buttonRoot.AddComponent<InlineBusyTarget>();

        target.targetCanvasGroup = buttonGroup;

        // An explicit label wins; otherwise the first `TextMeshProUGUI` under the root, inactive
        // ones included, becomes the primary label and the style source for the busy label.
        var primaryLabel = label != null ? label : buttonRoot.GetComponentInChildren<TMPro.TextMeshProUGUI>(true);
        // Button overlays get no background and start inactive; the overlay is handed to the
        // target as `spinnerRoot`.
        var busyOverlayRoot = EnsureBusyOverlayRoot(buttonRoot, BUTTON_BUSY_OVERLAY_NAME, false);
        var busyLabel = EnsureCenteredBusyLabel(busyOverlayRoot, primaryLabel);

        target.primaryLabel = primaryLabel;
        target.busyLabel = busyLabel != null ? busyLabel : primaryLabel;
        // The primary label is hidden only when a separate overlay label exists. If label creation
        // returned the primary label itself, that label shows the busy text in place.
        target.hidePrimaryLabelWhileBusy =
            busyLabel != null &&
            busyLabel != primaryLabel;
        // Null or empty text falls back to "...". The slow and long-wait texts copy it, so a
        // button's wording stays the same however long the wait lasts.
        target.busyText = NormalizeBusyText(busyText, BUTTON_BUSY_TEXT);
        target.slowText = target.busyText;
        target.longWaitText = target.busyText;
        target.busyAlpha = 0.92f;
        target.hardLock = true;
        target.allowDelayedSpinner = false;
        target.spinnerDelayOverride = 0f;
        target.spinnerRoot = busyOverlayRoot;
        target.spinnerGroup = null;
        target.skeletonRoot = null;
        // Every `Selectable` under the root is gathered, inactive ones and the root's own
        // included, and null entries are then dropped.
        List<Selectable> selectables = new List<Selectable>(buttonRoot.GetComponentsInChildren<Selectable>(true));
        selectables.RemoveAll(delegate(Selectable selectable) { return selectable == null; });
        target.disableWhileBusy = selectables;
        // Skipped while the target is busy, because the current look is then the busy one and
        // capturing it would record it as idle.
        if (!target.isBusy)
            target.CaptureCurrentIdleState(true, true, true);
        target.SyncState();
        return target;
    }

    public static InlineBusyTarget PreparePanel(GameObject panelRoot, string busyText = PANEL_BUSY_TEXT)
    {
        if (panelRoot == null)
            return null;

        var target = panelRoot.GetComponent<InlineBusyTarget>();
        if (target == null)
            target = panelRoot.AddComponent<InlineBusyTarget>();

        // Unlike buttons, panel overlays get a tinted background that catches raycasts.
        var busyOverlayRoot = EnsureBusyOverlayRoot(panelRoot, PANEL_BUSY_OVERLAY_NAME, true);
        var existingLabel = panelRoot.GetComponentInChildren<TMPro.TextMeshProUGUI>(true);
        var busyLabel = EnsureCenteredBusyLabel(busyOverlayRoot, existingLabel);

        // Panel targets carry no `CanvasGroup` and no primary label, so busy wording reaches only
        // the overlay label.
        target.targetCanvasGroup = null;
        target.primaryLabel = null;
        target.busyLabel = busyLabel;
        target.hidePrimaryLabelWhileBusy = false;
        target.busyText = NormalizeBusyText(busyText, PANEL_BUSY_TEXT);
        // Panels get their own slow and long-wait wording, unlike buttons, where all three texts
        // match.
        target.slowText = "Still loading...";
        target.longWaitText = "Still syncing...";
        target.busyAlpha = 1f;
        target.hardLock = true;
        target.allowDelayedSpinner = false;
        target.spinnerDelayOverride = 0f;
        target.spinnerRoot = busyOverlayRoot;
        target.spinnerGroup = null;
        target.skeletonRoot = null;
        List<Selectable> selectables = new List<Selectable>(panelRoot.GetComponentsInChildren<Selectable>(true));
        selectables.RemoveAll(delegate(Selectable selectable) { return selectable == null; });
        target.disableWhileBusy = selectables;
        if (!target.isBusy)
            target.CaptureCurrentIdleState(true, true, true);
        target.SyncState();
        return target;
    }

    /// <summary>
    /// For example, `PreparePanel(root, "")` yields "Loading...", and `Prepare(group, null)` yields
    /// "...".
    /// </summary>
    private static string NormalizeBusyText(string busyText, string fallback)
    {
        return !string.IsNullOrEmpty(busyText) ? busyText : fallback;
    }

    private static GameObject EnsureBusyOverlayRoot(GameObject parent, string overlayName, bool addBackground)
    {
        // `Transform.Find` with a plain name checks direct children only, so a direct child with
        // this name is reused and repeated calls keep a single overlay.
        var existing = parent.transform.Find(overlayName);
        var overlayRoot = existing != null ? existing.gameObject : null;
        if (overlayRoot == null)
        {
            overlayRoot = new GameObject(overlayName, typeof(RectTransform), typeof(CanvasGroup));
            overlayRoot.transform.SetParent(parent.transform, false);
        }

        // Stretches the overlay over the whole parent with zero offsets. This is applied on every
        // call, so a reused overlay is realigned too.
        var rect = overlayRoot.GetComponent<RectTransform>();
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;
        rect.anchoredPosition = Vector2.zero;
        rect.localScale = Vector3.one;

        var layout = overlayRoot.GetComponent<LayoutElement>();
        if (layout == null)
            layout = overlayRoot.AddComponent<LayoutElement>();
        // Keeps any `LayoutGroup` on the parent from placing or sizing the overlay as if it were
        // one of its items.
        layout.ignoreLayout = true;

        var image = overlayRoot.GetComponent<Image>();
        // With a background, an `Image` is added or reused and set to block raycasts. Without one,
        // any leftover `Image` is removed, using `DestroyImmediate` outside play mode because
        // `Destroy` cannot be used there.
        if (addBackground)
        {
            if (image == null)
                image = overlayRoot.AddComponent<Image>();
            image.color = new Color(0.07f, 0.09f, 0.14f, 0.88f);
            image.raycastTarget = true;
        }
        else if (image != null)
        {
            if (Application.isPlaying)
                GameObject.Destroy(image);
            else
                GameObject.DestroyImmediate(image);
        }

        // Moving the overlay to the last sibling makes it draw above the root's other children; it
        // is then left inactive.
        overlayRoot.transform.SetAsLastSibling();
        overlayRoot.SetActive(false);
        return overlayRoot;
    }

    private static TMPro.TextMeshProUGUI EnsureCenteredBusyLabel(GameObject overlayRoot, TMPro.TextMeshProUGUI sourceLabel)
    {
        // With no overlay, the source label is returned unchanged, so the caller falls back to
        // that label.
        if (overlayRoot == null)
            return sourceLabel;

        var existing = overlayRoot.transform.Find("Label");
        var labelRoot = existing != null ? existing.gameObject : null;
        if (labelRoot == null)
        {
            labelRoot = new GameObject("Label", typeof(RectTransform));
            labelRoot.transform.SetParent(overlayRoot.transform, false);
        }

        var rect = labelRoot.GetComponent<RectTransform>();
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;
        rect.anchoredPosition = Vector2.zero;
        rect.localScale = Vector3.one;

        var busyLabel = labelRoot.GetComponent<TMPro.TextMeshProUGUI>();
        if (busyLabel == null)
            busyLabel = labelRoot.AddComponent<TMPro.TextMeshProUGUI>();

        // Copies font, size, auto-sizing, style, colour, spacing and margin so the busy text
        // matches the original label. Without a source, the fallback is white text auto-sized
        // between 18 and 32.
        if (sourceLabel != null)
        {
            busyLabel.font = sourceLabel.font;
            busyLabel.fontSharedMaterial = sourceLabel.fontSharedMaterial;
            busyLabel.fontSize = sourceLabel.fontSize;
            busyLabel.enableAutoSizing = sourceLabel.enableAutoSizing;
            busyLabel.fontSizeMin = sourceLabel.fontSizeMin;
            busyLabel.fontSizeMax = sourceLabel.fontSizeMax;
            busyLabel.fontStyle = sourceLabel.fontStyle;
            busyLabel.color = sourceLabel.color;
            busyLabel.characterSpacing = sourceLabel.characterSpacing;
            busyLabel.lineSpacing = sourceLabel.lineSpacing;
            busyLabel.margin = sourceLabel.margin;
        }
        else
        {
            busyLabel.fontSize = 32f;
            busyLabel.enableAutoSizing = true;
            busyLabel.fontSizeMin = 18f;
            busyLabel.fontSizeMax = 32f;
            busyLabel.color = Color.white;
        }

        busyLabel.alignment = TMPro.TextAlignmentOptions.Center;
        // The label starts empty, and `raycastTarget` is off so it never intercepts clicks meant
        // for the overlay or the button.
        busyLabel.text = string.Empty;
        busyLabel.enableWordWrapping = false;
        busyLabel.overflowMode = TMPro.TextOverflowModes.Overflow;
        busyLabel.raycastTarget = false;
        return busyLabel;
    }
}
