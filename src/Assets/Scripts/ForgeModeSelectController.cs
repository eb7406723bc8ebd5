/*
 * Shows a popup for choosing among five forge panels, placed above the lobby's forge button, and
 * hides that popup before opening the chosen panel. Each forge entry method first hides the popup
 * and then hands off to the matching forge controller. Opening the popup plays a click sound,
 * computes its placement and then runs the show transition. Placement finds the content and anchor
 * rects on first use and caches them in the serialized fields. It then clamps the popup inside its
 * parent rect with padding and records the moved layout.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class ForgeModeSelectController : MonoBehaviour
{
    public GameObject forgeModeSelectPopupPanel;
    public RectTransform popupContentRect;
    public RectTransform popupAnchorRect;
    public float popupVerticalSpacing = 24f;
    public float popupHorizontalPadding = 32f;
    public float popupTopPadding = 24f;

    public ForgeController forgeController;
    public PrimalForgeController primalForgeController;
    public ManaForgeController manaForgeController;
    public SpiritForgeController spiritForgeController;
    public ScrollForgeController scrollForgeController;

    public void DisplayMetaForge()
    {
        HideForgeModeSelect();
        forgeController.DisplayForgePanel();
    }

    public void DisplayPrimalForge()
    {
        HideForgeModeSelect();
        primalForgeController.DisplayForgePanel();
    }

    public void DisplayManaForge()
    {
        HideForgeModeSelect();
        // Only the mana forge controller is null-checked, so this entry can stay unassigned; the
        // popup still closes.
        if (manaForgeController != null)
        {
            manaForgeController.DisplayForgePanel();
        }
    }

    public void DisplaySpiritForge()
    {
        HideForgeModeSelect();
        spiritForgeController.DisplaySpiritForgePanel();
    }

    public void DisplayScrollForge()
    {
        HideForgeModeSelect();
        scrollForgeController.DisplayForgePanel();
    }

    public void DisplayForgeModeSelect()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        // The position is set and recorded before the show transition starts.
        PositionPopupAboveForgeButton();
        LobbyUiTransitionUtility.Show(forgeModeSelectPopupPanel);
    }

    public void CloseForgeModeSelect()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        HideForgeModeSelect();
    }

    public void HideForgeModeSelect()
    {
        LobbyUiTransitionUtility.Hide(forgeModeSelectPopupPanel);
    }

    private void PositionPopupAboveForgeButton()
    {
        RectTransform contentRect = ResolvePopupContentRect();
        RectTransform anchorRect = ResolvePopupAnchorRect();
        // If either rect can't be found, the popup keeps whatever position it already had.
        if (contentRect == null || anchorRect == null)
        {
            return;
        }

        // All placement math is done in the parent's local space, so without a RectTransform
        // parent nothing is moved.
        RectTransform parentRect = contentRect.parent as RectTransform;
        if (parentRect == null)
        {
            return;
        }

        Vector3[] anchorCorners = new Vector3[4];
        anchorRect.GetWorldCorners(anchorCorners);

        // GetWorldCorners returns bottom-left, top-left, top-right, bottom-right, so corners 1 and
        // 2 are the top edge and their midpoint is the button's top-center.
        Vector3 anchorTopCenterWorld = (anchorCorners[1] + anchorCorners[2]) * 0.5f;
        Vector3 anchorTopCenterLocal = parentRect.InverseTransformPoint(anchorTopCenterWorld);

        float popupWidth = contentRect.rect.width;
        float popupHeight = contentRect.rect.height;

        // These are bounds in parent space, inset by padding, with the popup size taken off the
        // upper ends. Example: a parent spanning x -960..960 with a 400-wide popup and 32 padding
        // gives minX -928 and maxX 528.
        float minX = parentRect.rect.x + popupHorizontalPadding;
        float maxX = parentRect.rect.xMax - popupWidth - popupHorizontalPadding;
        float minY = parentRect.rect.y + popupVerticalSpacing;
        float maxY = parentRect.rect.yMax - popupHeight - popupTopPadding;

        // X is shifted by the pivot. With pivot 0.5 it equals the anchor's x; with pivot 0, anchor
        // x 100 and width 400 it gives -100. Y sits popupVerticalSpacing above the button's top
        // edge.
        Vector2 desiredLocal = new Vector2(
            anchorTopCenterLocal.x - popupWidth * 0.5f + popupWidth * contentRect.pivot.x,
            anchorTopCenterLocal.y + popupVerticalSpacing);

        desiredLocal.x = Mathf.Clamp(desiredLocal.x, minX, maxX);
        desiredLocal.y = Mathf.Clamp(desiredLocal.y, minY, maxY);

        // Converts to an offset from the parent rect's lower-left corner. Example: desired x -928
        // with rect.x -960 gives 32.
        contentRect.anchoredPosition = new Vector2(
            desiredLocal.x - parentRect.rect.x,
            desiredLocal.y - parentRect.rect.y);

        LobbyUiTransitionUtility.CaptureCurrentShownLayout(forgeModeSelectPopupPanel);
    }

    private RectTransform ResolvePopupContentRect()
    {
        // An assigned or cached rect wins. Otherwise a child named "Popup" is looked up and
        // stored, and a failed lookup leaves the field null, so the search repeats next time.
        if (popupContentRect != null)
        {
            return popupContentRect;
        }

        if (forgeModeSelectPopupPanel == null)
        {
            return null;
        }

        Transform popupRoot = forgeModeSelectPopupPanel.transform.Find("Popup");
        popupContentRect = popupRoot as RectTransform;
        return popupContentRect;
    }

    private RectTransform ResolvePopupAnchorRect()
    {
        if (popupAnchorRect != null)
        {
            return popupAnchorRect;
        }

        // Falls back to a scene-wide search for the lobby's forge button and caches the result, so
        // the scan runs only until it succeeds.
        AxieLobbyController axieLobbyController = FindObjectOfType<AxieLobbyController>();
        if (axieLobbyController == null || axieLobbyController.forgeButton == null)
        {
            return null;
        }

        popupAnchorRect = axieLobbyController.forgeButton.transform as RectTransform;
        return popupAnchorRect;
    }
}
