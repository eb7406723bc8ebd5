/*
 * Tracks in-flight lobby requests by string key and escalates their visual feedback as the wait
 * grows. `BeginRequest` registers a key, puts the optional busy target into its busy state, may
 * show the shared connecting overlay, and starts a per-request coroutine. `EndRequest` removes the
 * key, stops that coroutine, releases the target and recomputes whether the overlay stays up. The
 * `requestStates` dictionary is the shared state: each coroutine loops only while its key is
 * present, and overlay visibility comes from the remaining requests that set `showingOverlay`.
 * Each tracked `BeginRequest` needs a matching `EndRequest` or `CancelRequestsOwnedBy`, or its
 * coroutine and overlay persist.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[DisallowMultipleComponent]
public class LobbyRequestFeedbackController : MonoBehaviour
{
    /// <summary>
    /// Per-request record. `showingOverlay` marks that this request raised the overlay, and
    /// `RefreshOverlayVisibility` relies on it.
    /// </summary>
    private class RequestState
    {
        public string key;
        public LobbyRequestVisualMode visualMode;
        public InlineBusyTarget busyTarget;
        public Object owner;
        public bool allowEscalation;
        public bool showingOverlay;
        public Coroutine lifecycleCoroutine;
    }

    public GameObject connectingPanel;
    public Animation connectingAnimation;
    public TMPro.TextMeshProUGUI connectingTitleText;
    public TMPro.TextMeshProUGUI connectingBodyText;
    /// <summary>
    /// Delays are in seconds of unscaled time from `BeginRequest`. With the defaults, the spinner
    /// delay is 0.15, the slow hint comes at 1, overlay escalation at 1.6 and the long-wait wording
    /// at 4.
    /// </summary>
    public float spinnerDelaySeconds = 0.15f;
    public float slowHintDelaySeconds = 1f;
    public float overlayEscalationDelaySeconds = 1.6f;
    public float longWaitCopyDelaySeconds = 4f;

    private readonly Dictionary<string, RequestState> requestStates = new Dictionary<string, RequestState>();

    public void ConfigureOverlay(
        GameObject panel,
        Animation animation,
        TMPro.TextMeshProUGUI titleText,
        TMPro.TextMeshProUGUI bodyText)
    {
        connectingPanel = panel;
        connectingAnimation = animation;
        connectingTitleText = titleText;
        connectingBodyText = bodyText;
    }

    public bool BeginRequest(
        string requestKey,
        LobbyRequestVisualMode visualMode,
        InlineBusyTarget busyTarget = null,
        Object owner = null,
        bool allowEscalation = true,
        bool showOverlayImmediately = false)
    {
        // An empty key returns true but tracks nothing, so the caller proceeds with no feedback,
        // and `EndRequest` with that key does nothing.
        if (string.IsNullOrEmpty(requestKey))
            return true;

        // A duplicate key returns false and leaves the existing request untouched, so callers can
        // treat false as "already in flight".
        if (requestStates.ContainsKey(requestKey))
            return false;

        var state = new RequestState
        {
            key = requestKey,
            visualMode = visualMode,
            busyTarget = busyTarget,
            owner = owner,
            allowEscalation = allowEscalation
        };
        requestStates.Add(requestKey, state);

        if (busyTarget != null)
        {
            // The target's own spinner delay is replaced by the controller's delay before it turns
            // busy.
            busyTarget.spinnerDelayOverride = spinnerDelaySeconds;
            busyTarget.allowDelayedSpinner = true;
            busyTarget.SetBusy(true);
        }

        // Scene transitions raise the overlay at once. Blocking operations do so only when asked;
        // otherwise the coroutine may escalate to it later.
        if (visualMode == LobbyRequestVisualMode.SceneTransition)
        {
            ShowOverlay("Connecting", "Preparing transition...", true);
            state.showingOverlay = true;
        }
        else if (visualMode == LobbyRequestVisualMode.BlockingOperation && showOverlayImmediately)
        {
            ShowOverlay("Connecting", "Please wait a moment...", true);
            state.showingOverlay = true;
        }

        state.lifecycleCoroutine = StartCoroutine(TrackRequestLifecycle(state));
        return true;
    }

    public void EndRequest(string requestKey, bool success = true)
    {
        if (string.IsNullOrEmpty(requestKey))
            return;

        RequestState state;
        if (!requestStates.TryGetValue(requestKey, out state))
            return;

        // The key is removed before the visuals are reset, so `RefreshOverlayVisibility` sees only
        // the requests still pending.
        requestStates.Remove(requestKey);

        if (state.lifecycleCoroutine != null)
        {
            StopCoroutine(state.lifecycleCoroutine);
            state.lifecycleCoroutine = null;
        }

        if (state.busyTarget != null)
        {
            state.busyTarget.SetBusy(false);
            // Only success forces the Idle visual; on failure or cancellation, whatever state
            // `SetBusy(false)` leaves stays.
            if (success)
                state.busyTarget.SetBusyVisualState(BusyVisualState.Idle);
        }

        // Requests that never raised the overlay leave it alone.
        if (state.showingOverlay)
            RefreshOverlayVisibility();
    }

    public void CancelRequestsOwnedBy(Object owner)
    {
        if (owner == null)
            return;

        // Keys are collected first because `EndRequest` removes entries, and changing a dictionary
        // inside its `foreach` throws.
        var keysToRemove = new List<string>();
        foreach (var pair in requestStates)
        {
            if (pair.Value.owner == owner)
                keysToRemove.Add(pair.Key);
        }

        foreach (var key in keysToRemove)
            EndRequest(key, false);
    }

    public bool HasPendingRequests(LobbyRequestVisualMode visualMode)
    {
        foreach (var state in requestStates.Values)
        {
            if (state.visualMode == visualMode)
                return true;
        }

        return false;
    }

    public bool IsRequestActive(string requestKey)
    {
        if (string.IsNullOrEmpty(requestKey))
            return false;

        return requestStates.ContainsKey(requestKey);
    }

    public bool HasBlockingRequests()
    {
        // `SceneTransition` counts as blocking as well.
        foreach (var state in requestStates.Values)
        {
            if (state.visualMode == LobbyRequestVisualMode.BlockingOperation ||
                state.visualMode == LobbyRequestVisualMode.SceneTransition)
                return true;
        }

        return false;
    }

    private IEnumerator TrackRequestLifecycle(RequestState state)
    {
        float elapsed = 0f;
        bool slowApplied = false;
        bool longWaitApplied = false;

        while (requestStates.ContainsKey(state.key))
        {
            // Unscaled time keeps the timers running when `timeScale` is 0. Example with defaults
            // for a blocking request with escalation: Slow at 1.0, overlay at 1.6, and at 4.0 the
            // overlay switches to "Still connecting".
            elapsed += Time.unscaledDeltaTime;

            if (!slowApplied && elapsed >= slowHintDelaySeconds)
            {
                slowApplied = true;
                if (state.busyTarget != null)
                    state.busyTarget.SetBusyVisualState(BusyVisualState.Slow);
            }

            if (state.visualMode == LobbyRequestVisualMode.BlockingOperation &&
                state.allowEscalation &&
                !state.showingOverlay &&
                elapsed >= overlayEscalationDelaySeconds)
            {
                state.showingOverlay = true;
                ShowOverlay("Connecting", "Please wait a moment...", true);
            }

            if (!longWaitApplied && elapsed >= longWaitCopyDelaySeconds)
            {
                longWaitApplied = true;
                // The long-wait stage fires once and goes to the overlay if this request raised
                // it; otherwise it goes to the busy target.
                if (state.showingOverlay)
                {
                    ShowOverlay("Still connecting", "This is taking longer than usual.", true);
                }
                else if (state.busyTarget != null)
                {
                    state.busyTarget.SetBusyVisualState(BusyVisualState.LongWait);
                }
            }

            // Advances one frame per pass. If the coroutine is not stopped first, it exits on the
            // first frame after its key is gone.
            yield return null;
        }
    }

    /// <summary>
    /// A null text reference or an empty string leaves the existing text as it is. The
    /// "LoadingSpin" clip is restarted on every call.
    /// </summary>
    private void ShowOverlay(string title, string body, bool showPanel)
    {
        if (connectingTitleText != null && !string.IsNullOrEmpty(title))
            connectingTitleText.text = title;
        if (connectingBodyText != null && !string.IsNullOrEmpty(body))
            connectingBodyText.text = body;
        if (connectingPanel != null && showPanel)
            LobbyUiTransitionUtility.Show(connectingPanel);
        if (connectingAnimation != null)
            connectingAnimation.Play("LoadingSpin");
    }

    /// <summary>
    /// If any remaining request still shows the overlay, the default "Connecting" wording is
    /// restored, replacing any long-wait text; if none does, the panel is hidden.
    /// </summary>
    private void RefreshOverlayVisibility()
    {
        foreach (var state in requestStates.Values)
        {
            if (!state.showingOverlay)
                continue;

            ShowOverlay("Connecting", "Please wait a moment...", true);
            return;
        }

        if (connectingPanel != null)
            LobbyUiTransitionUtility.Hide(connectingPanel);
    }
}
