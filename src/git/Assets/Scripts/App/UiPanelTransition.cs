/*
 * Shows and hides a UI panel by tweening its anchored position, local scale and CanvasGroup alpha
 * in a coroutine, with offset and scale picked by a transition mode. Every entry point calls
 * Initialize first, which runs once: it may pick the mode from the object's name, adds a
 * CanvasGroup if missing, picks the target RectTransform and records its current pose as the shown
 * rest pose. Show on an inactive object only activates it, and OnEnable then plays the show
 * animation. Hide animates out and can deactivate the object at the end. Each new animated
 * transition stops the tracked coroutine and restarts from a fixed start pose, not the current
 * mid-tween values.
 */
using System.Collections;
using UnityEngine;

[DisallowMultipleComponent]
public class UiPanelTransition : MonoBehaviour
{
    /// <summary>
    /// Replaced in Initialize by a name-based guess while autoConfigureMode is true, so an
    /// inspector value only holds when that flag is off.
    /// </summary>
    public UiTransitionMode transitionMode = UiTransitionMode.PanelSlide;
    public bool autoConfigureMode = true;
    public bool animateOnEnable = true;
    public bool deactivateOnHide = true;
    public bool ignoreTimeScale = true;
    /// <summary>
    /// Durations are in seconds; zero or less makes Animate jump straight to the end pose.
    /// </summary>
    public float showDuration = 0.2f;
    public float hideDuration = 0.14f;
    /// <summary>
    /// When left empty, Initialize fills this from a child whose name matches or from this object's
    /// own RectTransform.
    /// </summary>
    public RectTransform animatedTarget;

    private CanvasGroup canvasGroup;
    private RectTransform rectTransform;
    private Coroutine activeCoroutine;
    public bool isVisible;
    public bool isTransitioning;
    /// <summary>
    /// Makes the next OnEnable snap to shown instead of animating; it is cleared when that OnEnable
    /// consumes it.
    /// </summary>
    private bool suppressNextEnableAnimation;
    private bool initialized;
    /// <summary>
    /// Direction of the current or last transition, used by Show and Hide to ignore a repeat
    /// request in the same direction.
    /// </summary>
    private bool transitioningToVisible;
    /// <summary>
    /// Rest pose captured once; hidden poses are computed as offsets from it.
    /// </summary>
    private Vector2 shownAnchoredPosition = Vector2.zero;
    private Vector3 shownLocalScale = Vector3.one;

    public bool IsVisible
    {
        get { return isVisible; }
    }

    public bool IsTransitioning
    {
        get { return isTransitioning; }
    }

    private void Awake()
    {
        Initialize();
    }

    /// <summary>
    /// Enabling is how Show reveals an inactive panel, so this is where the animated show usually
    /// starts.
    /// </summary>
    private void OnEnable()
    {
        Initialize();

        if (suppressNextEnableAnimation)
        {
            suppressNextEnableAnimation = false;
            ApplyShownStateImmediate();
            return;
        }

        if (!animateOnEnable)
        {
            ApplyShownStateImmediate();
            return;
        }

        PlayShow();
    }

    /// <summary>
    /// Guarded by the initialized flag, so the rest pose is read only on the first call; later
    /// layout changes need CaptureCurrentLayoutAsShownState.
    /// </summary>
    private void Initialize()
    {
        if (initialized)
        {
            return;
        }

        if (autoConfigureMode)
        {
            transitionMode = GetSuggestedMode();
        }

        canvasGroup = GetComponent<CanvasGroup>();
        if (canvasGroup == null)
        {
            canvasGroup = gameObject.AddComponent<CanvasGroup>();
        }

        rectTransform = transform as RectTransform;

        if (animatedTarget == null)
        {
            animatedTarget = ResolveAnimatedTarget();
        }

        // With neither an animated target nor a RectTransform, position and scale stay untouched
        // and only alpha changes.
        var target = animatedTarget != null ? animatedTarget : rectTransform;
        if (target != null)
        {
            shownAnchoredPosition = target.anchoredPosition;
            shownLocalScale = target.localScale;
        }
        initialized = true;
    }

    /// <summary>
    /// Reads the target's current values, so calling it mid-tween stores an in-between pose as the
    /// new rest pose.
    /// </summary>
    public void CaptureCurrentLayoutAsShownState()
    {
        Initialize();
        var target = animatedTarget != null ? animatedTarget : rectTransform;
        if (target == null)
        {
            return;
        }

        shownAnchoredPosition = target.anchoredPosition;
        shownLocalScale = target.localScale;
    }

    public void Show()
    {
        Initialize();

        if (!gameObject.activeSelf)
        {
            // SetActive(true) fires OnEnable, which animates or snaps, so nothing more is done
            // here.
            gameObject.SetActive(true);
            return;
        }

        // The object is active but a parent is inactive or the component is disabled, so no
        // coroutine can run; snap to shown and make the next OnEnable snap too.
        if (!CanAnimateTransition())
        {
            suppressNextEnableAnimation = true;
            ApplyShownStateImmediate();
            return;
        }

        // A repeated Show while showing is ignored; a Show during a hide falls through to
        // PlayShow, which restarts from the hidden pose.
        if (isTransitioning && transitioningToVisible)
        {
            return;
        }

        // Already fully shown, so re-snap to the rest pose without animating.
        if (isVisible && !isTransitioning)
        {
            ApplyShownStateImmediate();
            return;
        }

        PlayShow();
    }

    public void Hide()
    {
        Initialize();

        // Hide on an inactive object changes no flags or pose.
        if (!gameObject.activeSelf)
        {
            return;
        }

        if (!CanAnimateTransition())
        {
            ApplyHiddenStateImmediate();
            if (deactivateOnHide)
            {
                gameObject.SetActive(false);
            }
            return;
        }

        if (isTransitioning && !transitioningToVisible)
        {
            return;
        }

        // Already hidden while still active, as happens when deactivateOnHide was off, so only
        // deactivation remains.
        if (!isVisible && !isTransitioning)
        {
            if (deactivateOnHide)
            {
                gameObject.SetActive(false);
            }
            return;
        }

        if (activeCoroutine != null)
        {
            StopCoroutine(activeCoroutine);
        }

        transitioningToVisible = false;
        activeCoroutine = StartCoroutine(Animate(false));
    }

    public void ShowImmediate()
    {
        Initialize();

        if (activeCoroutine != null)
        {
            StopCoroutine(activeCoroutine);
            activeCoroutine = null;
        }

        // Set before activating so the OnEnable fired by SetActive snaps instead of animating.
        suppressNextEnableAnimation = true;

        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
            return;
        }

        ApplyShownStateImmediate();
    }

    public void HideImmediate()
    {
        Initialize();

        if (activeCoroutine != null)
        {
            StopCoroutine(activeCoroutine);
            activeCoroutine = null;
        }

        ApplyHiddenStateImmediate();

        if (deactivateOnHide)
        {
            gameObject.SetActive(false);
        }
    }

    private void PlayShow()
    {
        if (!CanAnimateTransition())
        {
            suppressNextEnableAnimation = true;
            ApplyShownStateImmediate();
            return;
        }

        if (activeCoroutine != null)
        {
            StopCoroutine(activeCoroutine);
        }

        transitioningToVisible = true;
        activeCoroutine = StartCoroutine(Animate(true));
    }

    private IEnumerator Animate(bool show)
    {
        transitioningToVisible = show;
        isTransitioning = true;
        // Input is switched at the start, so a hiding panel stops taking clicks at once and a
        // showing one takes them from its first frame.
        canvasGroup.blocksRaycasts = show;
        canvasGroup.interactable = show;

        var hiddenPosition = GetHiddenPosition();
        var shownPosition = GetShownPosition();
        var hiddenScale = GetHiddenScale();
        var shownScale = shownLocalScale;
        var hiddenAlpha = 0f;
        var shownAlpha = 1f;

        var duration = show ? showDuration : hideDuration;
        var elapsed = 0f;
        var target = animatedTarget != null ? animatedTarget : rectTransform;
        var startPosition = show ? hiddenPosition : shownPosition;
        var endPosition = show ? shownPosition : hiddenPosition;
        var startScale = show ? hiddenScale : shownScale;
        var endScale = show ? shownScale : hiddenScale;
        var startAlpha = show ? hiddenAlpha : shownAlpha;
        var endAlpha = show ? shownAlpha : hiddenAlpha;

        if (target != null)
        {
            // The start pose is written before the first frame, so an interrupted transition jumps
            // to it rather than continuing from where the old one stopped.
            target.anchoredPosition = startPosition;
            target.localScale = startScale;
        }
        canvasGroup.alpha = startAlpha;

        // Avoids dividing by zero below; the coroutine ends here without waiting a frame.
        if (duration <= 0f)
        {
            if (target != null)
            {
                target.anchoredPosition = endPosition;
                target.localScale = endScale;
            }
            canvasGroup.alpha = endAlpha;
        }
        else
        {
            // With hideDuration 0.14 and 0.05 s frames, elapsed goes 0.05, 0.10, 0.15; the first
            // frame gives EaseIn(0.357) ≈ 0.046, so alpha ≈ 0.95, and the third clamps to 1 and
            // ends the loop.
            while (elapsed < duration)
            {
                // With ignoreTimeScale on, unscaled time keeps the tween running while
                // Time.timeScale is 0.
                elapsed += GetDeltaTime();
                var normalized = Mathf.Clamp01(elapsed / duration);
                var eased = show ? EaseOut(normalized) : EaseIn(normalized);

                if (target != null)
                {
                    target.anchoredPosition = Vector2.LerpUnclamped(startPosition, endPosition, eased);
                    target.localScale = Vector3.LerpUnclamped(startScale, endScale, eased);
                }

                canvasGroup.alpha = Mathf.LerpUnclamped(startAlpha, endAlpha, eased);
                yield return null;
            }

            if (target != null)
            {
                target.anchoredPosition = endPosition;
                target.localScale = endScale;
            }
            canvasGroup.alpha = endAlpha;
        }

        // Flags change only at completion, so isVisible stays true for the whole hide animation.
        isVisible = show;
        isTransitioning = false;
        activeCoroutine = null;

        if (!show && deactivateOnHide)
        {
            gameObject.SetActive(false);
        }
    }

    private void ApplyShownStateImmediate()
    {
        Initialize();

        var target = animatedTarget != null ? animatedTarget : rectTransform;
        if (target != null)
        {
            target.anchoredPosition = GetShownPosition();
            target.localScale = shownLocalScale;
        }

        canvasGroup.alpha = 1f;
        canvasGroup.interactable = true;
        canvasGroup.blocksRaycasts = true;
        isVisible = true;
        isTransitioning = false;
        transitioningToVisible = true;
        activeCoroutine = null;
    }

    private void ApplyHiddenStateImmediate()
    {
        Initialize();

        var target = animatedTarget != null ? animatedTarget : rectTransform;
        if (target != null)
        {
            target.anchoredPosition = GetHiddenPosition();
            target.localScale = GetHiddenScale();
        }

        canvasGroup.alpha = 0f;
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;
        isVisible = false;
        isTransitioning = false;
        transitioningToVisible = false;
        activeCoroutine = null;
    }

    /// <summary>
    /// Coroutines need the component enabled and the object active in the hierarchy.
    /// </summary>
    private bool CanAnimateTransition()
    {
        return isActiveAndEnabled && gameObject.activeInHierarchy;
    }

    /// <summary>
    /// Returns the first direct child whose lowercased name has a panel keyword and no "dim", so
    /// "DimBackground" is skipped and "ConfirmPanel" is chosen. If none match, it returns this
    /// object's RectTransform.
    /// </summary>
    private RectTransform ResolveAnimatedTarget()
    {
        if (rectTransform == null)
        {
            rectTransform = transform as RectTransform;
        }

        for (int i = 0; i < transform.childCount; i++)
        {
            var child = transform.GetChild(i);
            if (child == null)
            {
                continue;
            }

            var childName = child.name.ToLowerInvariant();
            if (childName.Contains("dim"))
            {
                continue;
            }

            if (childName.Contains("popup") || childName.Contains("panel") || childName.Contains("confirm") ||
                childName.Contains("message") || childName.Contains("error"))
            {
                return child as RectTransform;
            }
        }

        return rectTransform;
    }

    /// <summary>
    /// Order matters: "ErrorPopup" matches "error" first and gets ModalSlideUp, not ModalPop.
    /// </summary>
    private UiTransitionMode GetSuggestedMode()
    {
        var name = gameObject.name.ToLowerInvariant();
        if (name.Contains("connecting"))
        {
            return UiTransitionMode.OverlayFade;
        }
        if (name.Contains("error") || name.Contains("message"))
        {
            return UiTransitionMode.ModalSlideUp;
        }
        if (name.Contains("popup") || name.Contains("select") || name.Contains("settings") || name.Contains("vote"))
        {
            return UiTransitionMode.ModalPop;
        }
        return UiTransitionMode.PanelSlide;
    }

    private Vector2 GetShownPosition()
    {
        return shownAnchoredPosition;
    }

    /// <summary>
    /// ModalSlideUp hides 48 units below and PanelSlide 36 units to the right, so a rest pose of
    /// (0, 0) under PanelSlide hides at (36, 0). Other modes keep the same position and rely on
    /// alpha or scale.
    /// </summary>
    private Vector2 GetHiddenPosition()
    {
        var shownPosition = shownAnchoredPosition;

        switch (transitionMode)
        {
            case UiTransitionMode.ModalSlideUp:
                return shownPosition + new Vector2(0f, -48f);
            case UiTransitionMode.PanelSlide:
                return shownPosition + new Vector2(36f, 0f);
            default:
                return shownPosition;
        }
    }

    /// <summary>
    /// Hidden scale is an absolute value and not a multiple of shownLocalScale; ModalPop grows from
    /// 0.92 and ModalSlideUp from 0.98.
    /// </summary>
    private Vector3 GetHiddenScale()
    {
        switch (transitionMode)
        {
            case UiTransitionMode.ModalPop:
                return new Vector3(0.92f, 0.92f, 1f);
            case UiTransitionMode.ModalSlideUp:
                return new Vector3(0.98f, 0.98f, 1f);
            default:
                return Vector3.one;
        }
    }

    private float GetDeltaTime()
    {
        return ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
    }

    /// <summary>
    /// Cubic ease-out moves fast at the start: t = 0.5 gives 0.875. EaseIn gives 0.125 at the same
    /// t, and both map 0 to 0 and 1 to 1.
    /// </summary>
    private float EaseOut(float t)
    {
        var inverted = 1f - t;
        return 1f - (inverted * inverted * inverted);
    }

    private float EaseIn(float t)
    {
        return t * t * t;
    }
}
