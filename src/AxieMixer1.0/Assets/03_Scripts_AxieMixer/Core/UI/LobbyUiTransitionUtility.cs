/*
 * Routes showing and hiding of UI roots through a `UiPanelTransition` component, adding one when
 * needed. The show paths always make sure the component exists. The hide paths add it only when
 * the root is active itself, and otherwise fall back to `SetActive(false)`. A component freshly
 * added to a root that is active in the hierarchy first records the current layout as its shown
 * state and is shown immediately.
 */
using UnityEngine;

public static class LobbyUiTransitionUtility
{
    public static UiPanelTransition EnsureTransition(GameObject root)
    {
        if (root == null)
            return null;

        return GetOrCreateTransition(root);
    }

    public static void Show(GameObject root)
    {
        if (root == null)
            return;

        var transition = GetOrCreateTransition(root);
        if (transition != null)
        {
            // The root is switched on but an ancestor is off, so the immediate show is used
            // instead of starting a normal one on an object outside the active hierarchy.
            if (root.activeSelf && !root.activeInHierarchy)
            {
                transition.ShowImmediate();
                return;
            }
            transition.Show();
        }
        else
        {
            root.SetActive(true);
        }
    }

    public static void CaptureCurrentShownLayout(GameObject root)
    {
        if (root == null)
            return;

        var transition = GetOrCreateTransition(root);
        if (transition == null)
            return;
        transition.CaptureCurrentLayoutAsShownState();
    }

    public static void Hide(GameObject root)
    {
        if (root == null)
            return;

        // A root that is already inactive and has no transition is just deactivated, so hiding
        // never attaches a component to it.
        var transition = GetExistingTransition(root);
        if (transition == null && root.activeSelf)
            transition = GetOrCreateTransition(root);
        if (transition != null)
        {
            transition.Hide();
        }
        else
        {
            root.SetActive(false);
        }
    }

    public static void ShowImmediate(GameObject root)
    {
        if (root == null)
            return;

        var transition = GetOrCreateTransition(root);
        if (transition != null)
        {
            transition.ShowImmediate();
        }
        else
        {
            root.SetActive(true);
        }
    }

    public static void HideImmediate(GameObject root)
    {
        if (root == null)
            return;

        var transition = GetExistingTransition(root);
        if (transition == null && root.activeSelf)
            transition = GetOrCreateTransition(root);
        if (transition != null)
        {
            transition.HideImmediate();
        }
        else
        {
            root.SetActive(false);
        }
    }

    private static UiPanelTransition GetExistingTransition(GameObject root)
    {
        return root.GetComponent<UiPanelTransition>();
    }

    /// <summary>
    /// A new component captures the layout and shows immediately only when the root is active in
    /// the hierarchy; on an inactive root it is added with nothing captured.
    /// </summary>
    private static UiPanelTransition GetOrCreateTransition(GameObject root)
    {
        var transition = GetExistingTransition(root);
        if (transition != null)
            return transition;

        transition = root.AddComponent<UiPanelTransition>();
        if (root.activeInHierarchy)
        {
            transition.CaptureCurrentLayoutAsShownState();
            transition.ShowImmediate();
        }

        return transition;
    }
}
