/*
 * Advances the battle to the next axie and drives a three-stage fade of the turn indicator around
 * that change. StartEvent marks the event completed and calls NextAxie at once. ProgressEvent does
 * anything only once isStarted is set, using the controller's battle timer. While the timer runs,
 * the indicator alpha follows the elapsed fraction, holds at 1, or follows the remaining fraction.
 * Each time the timer stops, the stage advances and the timer restarts, and after stage 2 alpha
 * goes to 0 and NextAxie is called.
 */
#pragma warning disable 0649
using UnityEngine;

/// <summary>
/// BattleEvent: transition to the next player
/// </summary>

[System.Serializable]
public class NextPlayerEvent : BattleEvent
{
    // Inspecteor only info
    public float fadingInDelay = TimerConstants.SHORT_BATTLE_EVENT_DURATION;
    public float stayInDelay = TimerConstants.SHORT_BATTLE_EVENT_DURATION;
    public float fadingOutDelay = TimerConstants.SHORT_BATTLE_EVENT_DURATION;

    public bool isStarted;
    public int stage = 0;

    public override bool StartEvent(AxieBattleController controller)
    {
        // Completion is set before NextAxie, so the event is finished on its first call and the
        // staged path is not reached from here.
        status = BattleEventStatus.Completed;
        controller.battleState.NextAxie(controller.uiController);
        return true;
    }

    public override bool ProgressEvent(AxieBattleController controller)
    {
        if (isStarted)
        {
            // Stage flags: 0 = FadingIn, 1 = Stay, 2 = FadingOut, then Completed
            // TurnIndicator will be changed by comparing remaining progress
            if (controller.battleTimer.running)
            {
                if (stage == 0)
                {
                    // currTimer is read as elapsed time and clamped, so alpha stays within 0 to 1;
                    // for example, 0.15 of a 0.3 duration gives alpha 0.5.
                    float elapsedProgress = Mathf.Clamp(controller.battleTimer.currTimer, 0, controller.battleTimer.timerDuration)
                        / controller.battleTimer.timerDuration;
                    controller.uiController.SetTurnIndicatorAlpha(elapsedProgress);
                }
                else if (stage == 1)
                {
                    controller.uiController.SetTurnIndicatorAlpha(1f);
                }
                else
                {
                    // Stage 2: fading out
                    float remainingProgress = Mathf.Clamp(controller.battleTimer.timerDuration - controller.battleTimer.currTimer, 0, controller.battleTimer.timerDuration)
                        / controller.battleTimer.timerDuration;
                    controller.uiController.SetTurnIndicatorAlpha(remainingProgress);
                }
            }
            else
            {
                if (stage == 0)
                {
                    // Continue to stage 1
                    stage = 1;
                    // The restarted timer keeps the next calls in the running branch with stage 1,
                    // so alpha holds at 1 for fadingOutDelay.
                    controller.battleTimer.StartTimer(fadingOutDelay);
                    float remainingProgress = Mathf.Clamp(controller.battleTimer.timerDuration - controller.battleTimer.currTimer, 0, controller.battleTimer.timerDuration)
                        / controller.battleTimer.timerDuration;
                    controller.uiController.SetTurnIndicatorAlpha(remainingProgress);
                }
                else if (stage == 1)
                {
                    // Continue to stage 2
                    stage = 2;
                    // The stage 2 fade-out is timed by stayInDelay.
                    controller.battleTimer.StartTimer(stayInDelay);
                }
                else
                {
                    // Completion
                    status = BattleEventStatus.Completed;
                    controller.uiController.SetTurnIndicatorAlpha(0f);
                    controller.battleState.NextAxie(controller.uiController);
                    return true;
                }
            }
        }

        // False means the event is still in progress or not started, so the caller should keep
        // calling ProgressEvent.
        return false;
    }
}
