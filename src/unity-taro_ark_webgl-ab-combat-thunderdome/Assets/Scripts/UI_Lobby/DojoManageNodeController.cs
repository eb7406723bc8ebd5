/*
 * Shows one owned dojo session as a row and handles its abandon and collect buttons.
 * SetGymOwnerSession stores the session, fills in the name, background and pending rewards, and
 * dims or enables each button. DisplayNode then hands the trainer to the mixer, shows the panel
 * and rebuilds the layout, so it needs a session set first. Update recomputes the elapsed time
 * every frame from the session's dates. The button handlers pass the stored session to
 * dojoManageController, and SetCollectBusy switches the collect button's busy look through lazily
 * cached button parts.
 */
using System;
using DarkTonic.MasterAudio;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class DojoManageNodeController : MonoBehaviour
{
    public DojoManageController dojoManageController;
    public GameObject rootPanel;

    // ------------------------------------------------------------------ //
    // Fields
    // ------------------------------------------------------------------ //
    public Image dojoBackgroundImage;

    public TextMeshProUGUI dojoNameText;

    public TextMeshProUGUI dojoShardEarningText;
    public TextMeshProUGUI dojoPointText;
    public TextMeshProUGUI honorCoreText;

    public GameObject shardEarningRoot;
    public GameObject dojoPointEarningRoot;
    public GameObject honorCoreEarningRoot;

    public GameObject takenInfoPanel;
    public GameObject playerTagPanel;

    public TextMeshProUGUI trainerAxieNameText;
    public TextMeshProUGUI trainerMasteryText;

    public TextMeshProUGUI nextRewardText;

    public Image trainerImage;

    public AxieMixerController axieMixer;

    public CanvasGroup collectButtonGroup;
    public CanvasGroup abandonButtonGroup;

    public HorizontalLayoutGroup layoutGroup;
    public ContentSizeFitter contentSizeFitter;

    /// <summary>
    /// Stays null until SetGymOwnerSession runs; RefreshDuration does nothing while it is null.
    /// </summary>
    public GymOwnerSessionObj gymOwnerSessionRef;
    public int gymOwnerSessionIndex;

    /// <summary>
    /// Written every frame by RefreshDuration; hours counts total hours, so it can go past 23.
    /// </summary>
    public int hours;
    public int minutes;
    public int seconds;

    /// <summary>
    /// While true, SetGymOwnerSession leaves the collect button's label and scale as they are, so a
    /// refresh does not wipe the busy look.
    /// </summary>
    public bool collectBusy;

    private Selectable collectSelectable;
    private TextMeshProUGUI collectButtonText;
    private string defaultCollectButtonText;
    private Transform collectButtonTransform;
    /// <summary>
    /// Holds Vector3.one until CacheCollectButtonUi first finds a button transform, then keeps that
    /// transform's scale from that moment.
    /// </summary>
    private Vector3 defaultCollectButtonScale = Vector3.one;

    // ------------------------------------------------------------------ //
    // Unity lifecycle
    // ------------------------------------------------------------------ //
    void Update()
    {
        RefreshDuration();
    }

    // ------------------------------------------------------------------ //
    // Duration
    // ------------------------------------------------------------------ //
    public void RefreshDuration()
    {
        if (gymOwnerSessionRef == null) return;

        System.DateTime now = System.DateTime.Now;
        System.DateTime start = DateUtil.UnixTimeStampToDateTime(gymOwnerSessionRef.startDate);
        System.DateTime end = DateUtil.UnixTimeStampToDateTime(gymOwnerSessionRef.endDate);
        System.DateTime lastCollection = DateUtil.UnixTimeStampToDateTime(gymOwnerSessionRef.lastCollectionDate);

        // Counts from the last collection if there was one, else from the session start, else from
        // now, which gives zero. Example: start set, lastCollectionDate 0, endDate 0 gives start
        // to now.
        System.DateTime elapsedSince = gymOwnerSessionRef.lastCollectionDate > 0
            ? lastCollection
            : gymOwnerSessionRef.startDate > 0
                ? start
                : now;
        // A session with an end date stops counting at that date instead of running on.
        System.DateTime elapsedTo = gymOwnerSessionRef.endDate > 0 ? end : now;
        System.TimeSpan duration = elapsedTo - elapsedSince;

        // TotalHours is truncated and does not wrap at days: 26 h 5 min 9 s gives hours 26,
        // minutes 5, seconds 9.
        hours = (int)duration.TotalHours;
        minutes = duration.Minutes;
        seconds = duration.Seconds;
    }

    // ------------------------------------------------------------------ //
    // Display
    // ------------------------------------------------------------------ //
    public void DisplayNode()
    {
        // Dereferences gymOwnerSessionRef, so SetGymOwnerSession has to run before this.
        axieMixer.axie = gymOwnerSessionRef.Gym.trainer;
        axieMixer.InitiateMix();
        rootPanel.SetActive(true);
        ForceContentCalculate();
    }

    public void ForceContentCalculate()
    {
        // The layout group is switched off, the canvases are forced, and the fitter and then the
        // group set their horizontal layout at once, so the row's width matches its new content
        // this frame rather than on a later layout pass.
        layoutGroup.enabled = false;
        Canvas.ForceUpdateCanvases();
        contentSizeFitter.SetLayoutHorizontal();
        layoutGroup.SetLayoutHorizontal();
        layoutGroup.enabled = true;
    }

    public void SetGymOwnerSession(DojoManageController dojoManageController, GymOwnerSessionObj gymOwnerSessionObj, int index)
    {
        this.dojoManageController = dojoManageController;
        gymOwnerSessionRef = gymOwnerSessionObj;
        gymOwnerSessionIndex = index;

        GymObj gymObj = gymOwnerSessionObj.Gym;
        Axie axie = gymObj.trainer;

        dojoBackgroundImage.sprite = ResourceHelper.LoadDojoSprite(gymObj.image);

        dojoNameText.text = gymObj.name;
        // Any endDate above zero marks the session as ended, whatever the pending rewards are.
        bool hasEnded = gymOwnerSessionObj.endDate > 0;
        bool hasEarning = gymOwnerSessionObj.pendingEarning > 0;
        bool hasDojoPoint = gymOwnerSessionObj.pendingDojoPoint > 0;
        bool hasHonorCore = gymOwnerSessionObj.pendingHonorCore > 0;

        if (hasEarning)
        {
            shardEarningRoot.SetActive(true);
            dojoShardEarningText.text = gymOwnerSessionObj.pendingEarning.ToString();
        }
        else
        {
            shardEarningRoot.SetActive(false);
        }

        if (hasDojoPoint)
        {
            dojoPointEarningRoot.SetActive(true);
            dojoPointText.text = gymOwnerSessionObj.pendingDojoPoint.ToString();
        }
        else
        {
            dojoPointEarningRoot.SetActive(false);
        }

        if (hasHonorCore)
        {
            honorCoreEarningRoot.SetActive(true);
            honorCoreText.text = gymOwnerSessionObj.pendingHonorCore.ToString();
        }
        else
        {
            honorCoreEarningRoot.SetActive(false);
        }

        if (hasEnded)
        {
            // An ended session shows the taken panel and skips the trainer texts, which keep their
            // earlier values, and abandon is always disabled.
            takenInfoPanel.SetActive(true);
            playerTagPanel.SetActive(false);

            abandonButtonGroup.alpha = 0.5f;
            abandonButtonGroup.interactable = false;
        }
        else
        {
            trainerAxieNameText.text = axie.name;
            trainerMasteryText.text = axie.mastery.ToString();

            takenInfoPanel.SetActive(false);
            playerTagPanel.SetActive(true);

            // Abandon is allowed only when nothing is pending. Example: pendingDojoPoint 3 and the
            // rest 0 dims abandon to 0.5 and blocks it.
            if (hasEarning | hasDojoPoint | hasHonorCore)
            {
                abandonButtonGroup.alpha = 0.5f;
                abandonButtonGroup.interactable = false;
            }
            else
            {
                abandonButtonGroup.alpha = 1;
                abandonButtonGroup.interactable = true;
            }
        }

        // Collect depends only on pending rewards, so it stays usable on an ended session that
        // still has earnings.
        if (hasEarning | hasDojoPoint | hasHonorCore)
        {
            collectButtonGroup.alpha = 1;
            collectButtonGroup.interactable = true;
        }
        else
        {
            collectButtonGroup.alpha = 0.5f;
            collectButtonGroup.interactable = false;
        }

        CacheCollectButtonUi();
        // The first non-empty label found becomes the default and is never replaced later, so a
        // busy "..." label read afterwards cannot overwrite it.
        if (collectButtonText != null && string.IsNullOrEmpty(defaultCollectButtonText))
        {
            defaultCollectButtonText = collectButtonText.text;
        }
        if (collectButtonText != null && !collectBusy)
        {
            // Falls back to "Collect" when the button had no label text when it was first cached.
            collectButtonText.text = string.IsNullOrEmpty(defaultCollectButtonText) ? "Collect" : defaultCollectButtonText;
        }
        if (collectButtonTransform != null && !collectBusy)
        {
            collectButtonTransform.localScale = defaultCollectButtonScale;
        }
    }

    // ------------------------------------------------------------------ //
    // Button Handlers
    // ------------------------------------------------------------------ //
    public void AbandonGym()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        // The busy target for the abandon button is built with "..." as busy text and no label,
        // and goes to the controller together with the session.
        dojoManageController.AttemptAbandonGym(gymOwnerSessionRef, LobbyBusyButtonUtility.Prepare(abandonButtonGroup, "...", null));
    }

    // ------------------------------------------------------------------ //
    // Collect Logic
    // ------------------------------------------------------------------ //
    public void CollectGymEarning()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        // Only passes the session on; this method does not change the collect button's busy state
        // itself.
        dojoManageController.CollectGymEarning(gymOwnerSessionRef);
    }

    public void SetCollectBusy(bool busy)
    {
        collectBusy = busy;
        CacheCollectButtonUi();

        InlineBusyTarget collectBusyTarget = collectButtonGroup != null
            ? LobbyBusyButtonUtility.Prepare(collectButtonGroup, "...", collectButtonText)
            : null;

        // False when no session is bound, which keeps the button blocked outside its busy state.
        bool hasCollectableReward = gymOwnerSessionRef != null
            && (gymOwnerSessionRef.pendingEarning > 0
                || gymOwnerSessionRef.pendingDojoPoint > 0
                || gymOwnerSessionRef.pendingHonorCore > 0);

        if (collectBusyTarget != null)
        {
            // The idle look is captured only on the step into busy, so a repeated busy call does
            // not record the busy look as the idle one.
            if (busy && !collectBusyTarget.isBusy)
            {
                collectBusyTarget.CaptureCurrentIdleState(true, true, true);
            }
            collectBusyTarget.SetBusy(busy);
        }
        else
        {
            if (collectButtonGroup != null)
            {
                collectButtonGroup.alpha = busy ? 0.85f : (hasCollectableReward ? 1f : 0.5f);
                collectButtonGroup.interactable = !busy && hasCollectableReward;
                collectButtonGroup.blocksRaycasts = !busy && hasCollectableReward;
            }
        }

        if (collectBusyTarget == null && collectSelectable != null)
        {
            collectSelectable.interactable = !busy && hasCollectableReward;
        }
    }

    /// <summary>
    /// Each part is looked up only while its field is null, so the searches run once and the
    /// results are reused. The searches include inactive children.
    /// </summary>
    private void CacheCollectButtonUi()
    {
        if (collectSelectable == null && collectButtonGroup != null)
        {
            collectSelectable = collectButtonGroup.GetComponentInChildren<Selectable>(true);
        }

        if (collectButtonTransform == null)
        {
            // Prefers the Selectable's own transform and falls back to the group's transform; the
            // default scale is read at this first find.
            collectButtonTransform = collectSelectable != null
                ? collectSelectable.transform
                : collectButtonGroup != null ? collectButtonGroup.transform : null;

            if (collectButtonTransform != null)
            {
                defaultCollectButtonScale = collectButtonTransform.localScale;
            }
        }

        if (collectButtonText == null)
        {
            Transform buttonTransform = collectSelectable != null
                ? collectSelectable.transform
                : collectButtonGroup != null ? collectButtonGroup.transform : null;

            if (buttonTransform != null)
            {
                // Takes the first TextMeshProUGUI under the button, including inactive ones, as
                // the label that SetGymOwnerSession resets and the busy target changes.
                collectButtonText = buttonTransform.GetComponentInChildren<TextMeshProUGUI>(true);
            }
        }
    }
}
