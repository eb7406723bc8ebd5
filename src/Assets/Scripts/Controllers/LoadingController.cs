/*
 * Drives a loading screen whose slider and percentage text ease toward a target progress that
 * callers set from a finished/total item count, from a position inside a sub-range, or directly.
 * Every frame Update moves the displayed value toward the target. Once a finishing target has been
 * shown past the threshold, it fades the canvas group over fadingOutDelay seconds and then
 * deactivates the panel. Each new target cancels any fade under way and shows the panel again at
 * full alpha. A separate download indicator shows a file percentage until it is hidden.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.UI;

public class LoadingController : MonoBehaviour
{
    public CanvasGroup loadingCanvasGroup;
    public float fadingOutDelay = 2f;
    public float downloadMax = 1f;
    public float currTimer = 0f;
    public GameObject loadingPanel;
    public Slider loadingSlider;
    public TextMeshProUGUI downloadingText;
    public TextMeshProUGUI loadingText;
    public GameObject downloadRoot;
    public float downloadProgress = 0f;
    public int currCount = 0;
    public int maxCount = 1;
    public float progressFillSpeed = 1.5f;
    public float finalProgressDuration = 0.45f;
    public float minimumFinalProgressFillSpeed = 0.25f;
    /// <summary>
    /// The fade starts once the displayed value reaches this, so the eased value never has to land
    /// exactly on 1.
    /// </summary>
    public float finishProgressThreshold = 0.995f;
    public bool finishLoading;
    public float targetProgress = 0f;
    public float displayedProgress = 0f;

    private bool fadingOut = false;

    private void Awake()
    {
        targetProgress = 0f;
        displayedProgress = 0f;
        ApplyProgressImmediate(0f);
    }

    public void BypassLoading()
    {
        // Marking the count as complete and finishing at 1 makes the bar run the fast final fill
        // and then fade out.
        currCount = maxCount;
        SetProgressTarget(1f, true, false);
    }

    public void SetLoadCount(int initialCount, int inMaxCount)
    {
        currCount = initialCount;
        // Clamping to at least 1 keeps the ratio in SyncLoadingUI from dividing by zero, so
        // passing 0 acts as a total of 1.
        maxCount = Mathf.Max(1, inMaxCount);
        SyncLoadingUI();
    }

    public void IncreaseLoadCount(int incCount)
    {
        currCount = currCount + incCount;
        SyncLoadingUI();
    }

    public void HideProgress(float downloadProgress = 1f)
    {
        if(downloadRoot != null)
        {
            downloadRoot.SetActive(false);
        }
    }

    public void SetDownloadProgress(float downloadProgress)
    {
        this.downloadProgress = downloadProgress;
        if (downloadingText != null)
        {
            downloadingText.text = "Downloading file... " + string.Format("{0:0%}", downloadProgress);
        }
        if (downloadRoot != null)
        {
            downloadRoot.SetActive(true);
        }
    }

    public void SyncLoadingUI()
    {
        // For example, 3 of 4 gives a target of 0.75 that is not finished. A count of 0 or less
        // snaps the bar back to zero instead of easing it down.
        bool isComplete = currCount >= maxCount;
        float progress01 = Mathf.Clamp01(maxCount > 0 ? (float)currCount / maxCount : 0f);
        SetProgressTarget(progress01, isComplete, currCount <= 0);
    }

    private void Update()
    {
        float fillSpeed = GetCurrentFillSpeed();
        float newDisplayedProgress = Mathf.MoveTowards(displayedProgress, targetProgress, fillSpeed * Time.deltaTime);

        // The UI is written only while the value is still moving, so a settled bar costs no text
        // or slider updates.
        if (!Mathf.Approximately(newDisplayedProgress, displayedProgress))
        {
            displayedProgress = newDisplayedProgress;
            ApplyProgressImmediate(displayedProgress);
            UpdateLoadingText(displayedProgress);
        }

        if (finishLoading && !fadingOut && displayedProgress >= finishProgressThreshold)
        {
            fadingOut = true;
            currTimer = fadingOutDelay;
        }

        if(fadingOut)
        {
            currTimer = currTimer - Time.deltaTime;
            // Alpha is the fraction of delay left, so a 2 second delay with 0.5 s left gives 0.25.
            // A zero delay drops it straight to 0.
            float fadingOutVal = fadingOutDelay > 0f ? currTimer / fadingOutDelay : 0f;
            loadingCanvasGroup.alpha = fadingOutVal;
            if (currTimer <= 0)
            {
                loadingPanel.SetActive(false);
                fadingOut = false;
            }
        }
    }

    private void ApplyProgressImmediate(float progress01)
    {
        if (loadingSlider != null)
        {
            loadingSlider.value = Mathf.Clamp01(progress01);
        }
    }

    public void SetProgressTarget(float progress01, bool finish = false, bool resetDisplayedIfLower = false)
    {
        targetProgress = Mathf.Clamp01(progress01);
        finishLoading = finish;
        // Without this, a lower target is eased down at fill speed. With it, the bar jumps down at
        // once.
        if (resetDisplayedIfLower)
        {
            displayedProgress = Mathf.Min(displayedProgress, targetProgress);
            if (targetProgress <= 0f)
            {
                displayedProgress = 0f;
            }
        }

        if (loadingSlider != null)
        {
            loadingSlider.maxValue = 1f;
            loadingSlider.minValue = 0f;
        }

        if (loadingCanvasGroup != null)
        {
            loadingCanvasGroup.alpha = 1f;
        }

        // Any new target cancels a fade under way and restarts its timer.
        fadingOut = false;
        currTimer = fadingOutDelay;

        if (loadingPanel != null)
        {
            loadingPanel.SetActive(true);
        }

        ApplyProgressImmediate(displayedProgress);
        UpdateLoadingText(displayedProgress);
    }

    public void SetRangedProgress(float rangeStart01, float rangeEnd01, float progressWithinRange01, bool finish = false)
    {
        float rangeStart = Mathf.Clamp01(rangeStart01);
        float rangeEnd = Mathf.Clamp01(rangeEnd01);
        // A range of 0.5 to 0.8 with 0.5 of it done maps to 0.65.
        float mappedProgress = Mathf.Lerp(rangeStart, rangeEnd, Mathf.Clamp01(progressWithinRange01));
        SetProgressTarget(mappedProgress, finish, false);
    }

    private void UpdateLoadingText(float progress01)
    {
        if (loadingText != null)
        {
            loadingText.text = "Loading... " + string.Format("{0:0%}", Mathf.Clamp01(progress01));
        }
    }

    private float GetCurrentFillSpeed()
    {
        // On the final push the speed is sized so the remaining gap takes about
        // finalProgressDuration. A gap of 0.3 over 0.45 s gives about 0.67 per second. The speed
        // shrinks as the gap closes, down to the minimum.
        if (finishLoading && targetProgress >= 0.999f)
        {
            float remaining = Mathf.Max(0f, targetProgress - displayedProgress);
            if (remaining > 0f)
            {
                float duration = Mathf.Max(0.01f, finalProgressDuration);
                return Mathf.Max(minimumFinalProgressFillSpeed, remaining / duration);
            }
        }

        return progressFillSpeed;
    }
}
