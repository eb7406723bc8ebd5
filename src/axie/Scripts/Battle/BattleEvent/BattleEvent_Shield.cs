/*
 * Adds a shield amount from a precomputed action result to the source player, then waits on the
 * battle timer before firing shield triggers. StartEvent applies the shield, shows the label and
 * starts the timer. ProgressEvent polls that timer, and when it stops it queues the trigger events
 * for both players and completes. Returning true means the event is finished; false means it must
 * be progressed again.
 */
#pragma warning disable 0649
using UnityEngine;

/// <summary>
/// BattleEvent: add shield / defense against damage
/// </summary>

[System.Serializable]
public class ShieldEvent : BattleEvent
{
    public BattleActionResult actionResult;

    public float delay = TimerConstants.MEDIUM_BATTLE_EVENT_DURATION;

    public ShieldEvent(BattleActionResult result)
    {
        actionResult = result;
    }

    public override bool StartEvent(AxieBattleController controller)
    {
        if (controller.isEnded)
        {
            // End the event, game was ended
            status = BattleEventStatus.Completed;
            return true;
        }

        // A zero or negative amount skips the whole effect, timer included, and the event
        // completes in one call.
        if (actionResult.shieldAmount > 0)
        {
            controller.uiController.DisplayAction("SHIELD UP", actionResult.sourcePlayer);
            actionResult.sourcePlayer.playerShield += actionResult.shieldAmount;
            // The highest value compares single grants, not the running total. For example, grants
            // of 5 then 8 leave playerShield at 13 and playerHighestShield at 8.
            if (actionResult.sourcePlayer.playerHighestShield < actionResult.shieldAmount)
            {
                actionResult.sourcePlayer.playerHighestShield = actionResult.shieldAmount;
            }
            actionResult.sourcePlayer.GainShield(actionResult.shieldAmount);
            controller.battleTimer.StartTimer(delay);
            status = BattleEventStatus.Progressing;
            return false;
        }
        status = BattleEventStatus.Completed;
        return true;
    }

    public override bool ProgressEvent(AxieBattleController controller)
    {
        // This check runs on every progress call, so if the battle ends while the timer runs, the
        // shield triggers are never queued.
        if (controller.isEnded)
        {
            // End the event, game was ended
            status = BattleEventStatus.Completed;
            return true;
        }

        if (controller.battleTimer.running == false)
        {
            // Should trigger in the event step
            if (actionResult.shouldTrigger)
            {
                // The source is told it received a shield and the target that its enemy shielded,
                // with the two player roles swapped in the second event.
                BattleEventHelper.EnqueueImmediateEvent(new TriggerEvent(TriggerEventType.ReceiveShield, actionResult.sourcePlayer, actionResult.targetPlayer));
                BattleEventHelper.EnqueueImmediateEvent(new TriggerEvent(TriggerEventType.EnemyShield, actionResult.targetPlayer, actionResult.sourcePlayer));
            }

            status = BattleEventStatus.Completed;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Example table log to be printed from the state log object
    /// </summary>
    public override EventStateLog ConvertToEventStateLog()
    {
        // Returns null when no shield was granted, matching the case where StartEvent did nothing.
        if (actionResult.shieldAmount > 0)
        {
            // Shield
            EventStateLog newLog = new EventStateLog();
            newLog.eventType = BattleEventType.Shield.ToString();
            newLog.sourcePlayerIndex = actionResult.sourcePlayer.playerIndex;
            newLog.targetPlayerIndex = actionResult.targetPlayer.playerIndex;
            newLog.resultPositiveSource = new int[] { actionResult.shieldAmount };
            return newLog;
        }
        return null;
    }
}
