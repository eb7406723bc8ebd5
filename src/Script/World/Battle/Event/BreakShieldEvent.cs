/*
 * Applies an action's shield-break factor to the target, counts the break for the source player
 * and waits for the battle timer. After the wait it may queue shield-break triggers for both
 * players. With a factor of zero or less it completes at once and logs nothing.
 */
using UnityEngine;

[System.Serializable]
public class BreakShieldEvent : BattleEvent
{
    public BattleActionResult actionResult;
    public float delay = TimerConstants.MEDIUM_BATTLE_EVENT_DURATION;

    public BreakShieldEvent(BattleActionResult result)
    {
        this.actionResult = result;
    }

    public override bool StartEvent(AxieBattleController controller)
    {

        if (controller.isEnded)
        {
            this.status = BattleEventStatus.Completed;
            return true;
        }

        if (actionResult.breakShieldFactor > 0f)
        {
            controller.uiController.DisplayAction("SHIELDBREAK", actionResult.sourcePlayer);

            // Incremented once per break, whatever the size of the factor.
            actionResult.sourcePlayer.playerBreakShield++;
            actionResult.targetPlayer.ReceiveShieldBreak(actionResult.breakShieldFactor);
            controller.battleTimer.StartTimer(this.delay);
            this.status = BattleEventStatus.Progressing;
        }
        else
        {
            this.status = BattleEventStatus.Completed;
            return true;
        }
        return false;
    }

    public override bool ProgressEvent(AxieBattleController controller)
    {
        if (controller.isEnded)
        {
            this.status = BattleEventStatus.Completed;
            return true;
        }

        // Wait until the timer are done
        if (!controller.battleTimer.running)
        {
            // Triggers are queued only after the timer stops, and only when shouldTrigger is set.
            // BreakShield has the source as first player; ReceiveShieldBreak follows with the
            // roles swapped.
            if (actionResult.shouldTrigger)
            {
                BattleEventHelper.EnqueueImmediateEvent(new TriggerEvent(TriggerEventType.BreakShield, actionResult.sourcePlayer, actionResult.targetPlayer));
                BattleEventHelper.EnqueueImmediateEvent(new TriggerEvent(TriggerEventType.ReceiveShieldBreak, actionResult.targetPlayer, actionResult.sourcePlayer));
            }

            this.status = BattleEventStatus.Completed;
            return true;
        }
        return false;
    }

    public override EventStateLog ConvertToEventStateLog()
    {
        if (actionResult.breakShieldFactor > 0)
        {
            EventStateLog eventStateLog = new EventStateLog();
            eventStateLog.eventType = BattleEventType.BreakShield.ToString();
            eventStateLog.sourcePlayerIndex = actionResult.sourcePlayer.playerIndex;
            eventStateLog.targetPlayerIndex = actionResult.targetPlayer.playerIndex;
            // The factor is logged as a whole percentage; for example, 0.35 becomes 35.
            eventStateLog.resultNegativeTarget = new int[] { Mathf.RoundToInt(actionResult.breakShieldFactor*100) };
            return eventStateLog;
        }
        return null;
    }
}
