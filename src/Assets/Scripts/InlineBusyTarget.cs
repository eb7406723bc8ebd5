/*
 * Turns a UI region into a busy state and restores it afterwards, counting nested SetBusy calls so
 * it stays busy until every request has ended. When busy begins, the state is Pressed, and a
 * coroutine promotes it to Busy after a short delay in unscaled time, which shows the spinner.
 * Callers can then move it to Slow or LongWait to change the label. Idle alpha, interactability,
 * label text, label colour and selectable states come from CaptureCurrentIdleState, SetIdleState
 * or CacheIdleText, and SyncState writes them back once the count reaches zero. A delay
 * interrupted by disabling the object is remembered and resumed in OnEnable.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InlineBusyTarget : MonoBehaviour
{
    public CanvasGroup targetCanvasGroup;
    public GameObject spinnerRoot;
    public CanvasGroup spinnerGroup;
    public GameObject skeletonRoot;
    public TextMeshProUGUI busyLabel;
    public TextMeshProUGUI primaryLabel;
    public string busyText = "Working...";
    public string slowText = "Still working...";
    public string longWaitText = "Still syncing...";
    public bool hidePrimaryLabelWhileBusy;
    public List<Selectable> disableWhileBusy = new List<Selectable>();
    public float busyAlpha = 0.65f;
    public bool hardLock = true;
    public bool allowDelayedSpinner = true;
    public float spinnerDelayOverride = 0.15f;

    [Header("Debug")]
    public int busyCount = 0;
    public bool isBusy = false;
    public BusyVisualState busyVisualState = BusyVisualState.Idle;

    private Coroutine delayedSpinnerCoroutine;
    private float idleAlpha = 1f;
    private bool idleInteractable = true;
    private bool idleBlocksRaycasts = true;
    private string idleLabelText;
    /// <summary>
    /// Parallel to disableWhileBusy by index; SyncState falls back to a selectable's current
    /// interactable value for indexes this list does not cover.
    /// </summary>
    private readonly List<bool> idleSelectableStates = new List<bool>();
    private Color idlePrimaryLabelColor = Color.white;
    /// <summary>
    /// Set when the delayed spinner should have started but could not run because the object was
    /// inactive; OnEnable uses it to resume.
    /// </summary>
    private bool pendingDelayedSpinnerStart;
    /// <summary>
    /// Guards the primary label colour so SyncState never writes the default white before a real
    /// colour has been captured.
    /// </summary>
    private bool idlePrimaryLabelColorCached;

    public void SetBusy(bool busy)
    {
        if (busy)
        {
            busyCount++;
        }
        else
        {
            // With two SetBusy(true) calls and then one SetBusy(false), the count goes 2 to 1 and
            // the state stays busy; an unmatched false stays at 0.
            busyCount = Mathf.Max(0, busyCount - 1);
        }

        bool shouldBeBusy = busyCount > 0;
        // Only idle/busy transitions go past this point; nested calls change the count alone.
        if (isBusy == shouldBeBusy)
        {
            return;
        }

        isBusy = shouldBeBusy;
        if (isBusy)
        {
            // The label text is cached only if none was cached before, so later busy periods reuse
            // the first idle text.
            CacheIdleText();
            busyVisualState = BusyVisualState.Pressed;
            RestartDelayedSpinner();
        }
        else
        {
            // Cleared so a later OnEnable does not restart a spinner for a state that has already
            // ended.
            pendingDelayedSpinnerStart = false;
            StopDelayedSpinner();
            busyVisualState = BusyVisualState.Idle;
        }
        SyncState();
    }

    /// <summary>
    /// While idle, only Idle is accepted. Setting any state other than Pressed while busy also ends
    /// the coroutine's wait, because its loop requires Pressed.
    /// </summary>
    public void SetBusyVisualState(BusyVisualState state)
    {
        if (!isBusy && state != BusyVisualState.Idle)
        {
            return;
        }

        busyVisualState = state;
        SyncState();
    }

    /// <summary>
    /// Drops every outstanding busy request at once, regardless of the count.
    /// </summary>
    public void ResetState()
    {
        busyCount = 0;
        isBusy = false;
        busyVisualState = BusyVisualState.Idle;
        pendingDelayedSpinnerStart = false;
        StopDelayedSpinner();
        SyncState();
    }

    private void OnEnable()
    {
        // Resumes a spinner delay that OnDisable interrupted; RestartDelayedSpinner starts a fresh
        // full delay.
        if (isBusy && pendingDelayedSpinnerStart && allowDelayedSpinner && busyVisualState == BusyVisualState.Pressed)
        {
            RestartDelayedSpinner();
            return;
        }
        SyncState();
    }

    private void OnDisable()
    {
        // Unity stops coroutines on disable, so a delay still in Pressed is flagged here to be
        // restarted later.
        if (isBusy && allowDelayedSpinner && busyVisualState == BusyVisualState.Pressed)
        {
            pendingDelayedSpinnerStart = true;
        }
        StopDelayedSpinner();
    }

    public void CaptureCurrentIdleState(bool captureLabel = true, bool captureSelectables = true, bool capturePrimaryLabelColor = true)
    {
        if (targetCanvasGroup != null)
        {
            idleAlpha = targetCanvasGroup.alpha;
            idleInteractable = targetCanvasGroup.interactable;
            idleBlocksRaycasts = targetCanvasGroup.blocksRaycasts;
        }

        if (captureLabel && busyLabel != null)
        {
            // When the primary label is hidden while busy, the busy label displays its text. In
            // that case the primary label's text is the one to restore.
            if (primaryLabel != null && hidePrimaryLabelWhileBusy && primaryLabel != busyLabel)
            {
                idleLabelText = primaryLabel.text;
            }
            else
            {
                idleLabelText = busyLabel.text;
            }
        }

        if (capturePrimaryLabelColor && primaryLabel != null)
        {
            idlePrimaryLabelColor = primaryLabel.color;
            idlePrimaryLabelColorCached = true;
        }

        if (captureSelectables)
        {
            idleSelectableStates.Clear();
            if (disableWhileBusy != null)
            {
                foreach (Selectable selectable in disableWhileBusy)
                {
                    // Null entries are recorded as false to keep the indexes aligned with
                    // disableWhileBusy.
                    idleSelectableStates.Add(selectable != null && selectable.interactable);
                }
            }
        }
    }

    /// <summary>
    /// A selectableInteractable value is applied to every entry of disableWhileBusy. Null arguments
    /// leave the matching cached values unchanged.
    /// </summary>
    public void SetIdleState(float alpha, bool interactable, bool blocksRaycasts, string labelText = null, bool? selectableInteractable = null, Color? primaryLabelColor = null)
    {
        idleAlpha = alpha;
        idleInteractable = interactable;
        idleBlocksRaycasts = blocksRaycasts;

        if (labelText != null)
        {
            idleLabelText = labelText;
            if (primaryLabel != null && primaryLabel != busyLabel)
            {
                primaryLabel.text = labelText;
            }
        }

        if (selectableInteractable.HasValue)
        {
            idleSelectableStates.Clear();
            if (disableWhileBusy != null)
            {
                for (int i = 0; i < disableWhileBusy.Count; i++)
                {
                    idleSelectableStates.Add(selectableInteractable.Value);
                }
            }
        }

        if (primaryLabelColor.HasValue)
        {
            idlePrimaryLabelColor = primaryLabelColor.Value;
            idlePrimaryLabelColorCached = true;
        }

        // While busy, the new values are only stored; they take effect in the SyncState call that
        // ends the busy period.
        if (!isBusy)
        {
            SyncState();
        }
    }

    public void SyncState()
    {
        if (targetCanvasGroup != null)
        {
            if (isBusy)
            {
                targetCanvasGroup.alpha = busyAlpha;
                // With hardLock off, the region is dimmed but stays clickable.
                bool interactableWhileBusy = !hardLock;
                targetCanvasGroup.interactable = interactableWhileBusy;
                targetCanvasGroup.blocksRaycasts = interactableWhileBusy;
            }
            else
            {
                targetCanvasGroup.alpha = idleAlpha;
                targetCanvasGroup.interactable = idleInteractable;
                targetCanvasGroup.blocksRaycasts = idleBlocksRaycasts;
            }
        }

        if (spinnerRoot != null)
        {
            spinnerRoot.SetActive(isBusy && ShouldShowSpinner());
        }

        if (spinnerGroup != null)
        {
            // Kept at zero alpha and non-blocking so the spinner overlay never intercepts input.
            spinnerGroup.alpha = (isBusy && ShouldShowSpinner()) ? 1f : 0f;
            spinnerGroup.interactable = false;
            spinnerGroup.blocksRaycasts = false;
        }

        if (skeletonRoot != null)
        {
            // The skeleton shows in every busy state except Pressed, so it appears together with
            // the spinner after the delay.
            skeletonRoot.SetActive(isBusy && busyVisualState != BusyVisualState.Pressed);
        }

        if (busyLabel != null)
        {
            busyLabel.text = GetCurrentLabelText();
        }

        if (primaryLabel != null && hidePrimaryLabelWhileBusy && primaryLabel != busyLabel && idlePrimaryLabelColorCached)
        {
            Color primaryColor = idlePrimaryLabelColor;
            // Only alpha is zeroed, so the label keeps its space and its colour returns exactly
            // when idle.
            primaryColor.a = isBusy ? 0f : idlePrimaryLabelColor.a;
            primaryLabel.color = primaryColor;
        }

        if (disableWhileBusy != null)
        {
            for (int i = 0; i < disableWhileBusy.Count; i++)
            {
                Selectable selectable = disableWhileBusy[i];
                if (selectable != null)
                {
                    // Without a cached state, the selectable's current value is kept, so the first
                    // busy period would not restore it.
                    bool idleInteractable = i < idleSelectableStates.Count ? idleSelectableStates[i] : selectable.interactable;
                    selectable.interactable = isBusy ? !hardLock : idleInteractable;
                }
            }
        }
    }

    private bool ShouldShowSpinner()
    {
        return busyVisualState == BusyVisualState.Busy ||
               busyVisualState == BusyVisualState.Slow ||
               busyVisualState == BusyVisualState.LongWait;
    }

    private string GetCurrentLabelText()
    {
        if (!isBusy)
        {
            // Falls back to the label's own text, which leaves it unchanged when nothing was
            // cached.
            return idleLabelText ?? busyLabel.text;
        }

        switch (busyVisualState)
        {
            case BusyVisualState.Slow:
                // Each longer-wait text falls back to the shorter one. LongWait uses slowText
                // without checking whether it is empty.
                return string.IsNullOrEmpty(slowText) ? busyText : slowText;
            case BusyVisualState.LongWait:
                return string.IsNullOrEmpty(longWaitText) ? slowText : longWaitText;
            case BusyVisualState.Pressed:
            default:
                return string.IsNullOrEmpty(busyText) ? (idleLabelText ?? busyLabel.text) : busyText;
        }
    }

    private void RestartDelayedSpinner()
    {
        StopDelayedSpinner();
        // With the delay disabled, the state jumps straight to Busy; the caller's following
        // SyncState shows the spinner at once.
        if (!allowDelayedSpinner)
        {
            pendingDelayedSpinnerStart = false;
            busyVisualState = BusyVisualState.Busy;
            return;
        }
        // Coroutines cannot start on an inactive object, so the start is deferred to OnEnable.
        if (!isActiveAndEnabled || !gameObject.activeInHierarchy)
        {
            pendingDelayedSpinnerStart = true;
            return;
        }

        pendingDelayedSpinnerStart = false;
        delayedSpinnerCoroutine = StartCoroutine(DelayedSpinnerCoroutine());
    }

    private IEnumerator DelayedSpinnerCoroutine()
    {
        // Negative delays clamp to zero. Unscaled time keeps the default 0.15 s delay running even
        // when timeScale is 0.
        float duration = Mathf.Max(0f, spinnerDelayOverride);
        float elapsed = 0f;
        while (elapsed < duration && isBusy && busyVisualState == BusyVisualState.Pressed)
        {
            elapsed += Time.unscaledDeltaTime;
            yield return null;
        }

        // Promotes only if nothing else changed the state during the wait. An external move to
        // Slow or Busy is left as it is.
        if (isBusy && busyVisualState == BusyVisualState.Pressed)
        {
            busyVisualState = BusyVisualState.Busy;
            SyncState();
        }

        delayedSpinnerCoroutine = null;
    }

    private void StopDelayedSpinner()
    {
        if (delayedSpinnerCoroutine != null)
        {
            StopCoroutine(delayedSpinnerCoroutine);
            delayedSpinnerCoroutine = null;
        }
    }

    private void CacheIdleText()
    {
        // Does not overwrite a label already supplied by CaptureCurrentIdleState or SetIdleState.
        if (idleLabelText == null)
        {
            if (primaryLabel != null && hidePrimaryLabelWhileBusy && primaryLabel != busyLabel)
            {
                idleLabelText = primaryLabel.text;
            }
            else if (busyLabel != null)
            {
                idleLabelText = busyLabel.text;
            }
        }
    }
}
