/*
 * Deals an action's attack damage to the target, together with the defense negation the target
 * computes, then waits on a short battle timer. When the wait ends and shouldTrigger is set, it
 * queues attack, critical, damage-received and dodge triggers as the flags apply. An attack damage
 * of zero or less skips everything, including the log entry.
 */
using UnityEngine;

[System.Serializable]
public class DamageEvent : BattleEvent
{
    public BattleActionResult actionResult;
    /// <summary>
    /// Uses the short duration, while the other timed effect events here use the medium one.
    /// </summary>
    public float delay = TimerConstants.SHORT_BATTLE_EVENT_DURATION;

    public DamageEvent(BattleActionResult result)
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

        if (actionResult.attackDamage > 0)
        {
            controller.uiController.DisplayAction("ATTACK", actionResult.sourcePlayer);
            // Negation is computed from the raw damage and ignoreDefense, then passed along with
            // the raw damage and the critical and dodge flags.
            int negateDamage = actionResult.targetPlayer.CalculateDefenseNegation(actionResult.attackDamage, actionResult.ignoreDefense);
            actionResult.targetPlayer.ReceiveCalculatedDamage(actionResult.attackDamage, actionResult.isCritical, actionResult.isDodged, negateDamage, false);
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

            
            if (actionResult.shouldTrigger)
            {
                // Attack and DealCritical have the source first; ReceiveDamage and Dodge have the
                // target first. They are enqueued in that order, and the critical and dodge
                // triggers only when their flags are set.
                BattleEventHelper.EnqueueImmediateEvent(new TriggerEvent(TriggerEventType.Attack, actionResult.sourcePlayer, actionResult.targetPlayer));
                
                if (actionResult.isCritical)
                {
                    BattleEventHelper.EnqueueImmediateEvent(new TriggerEvent(TriggerEventType.DealCritical, actionResult.sourcePlayer, actionResult.targetPlayer));
                }

                BattleEventHelper.EnqueueImmediateEvent(new TriggerEvent(TriggerEventType.ReceiveDamage, actionResult.targetPlayer, actionResult.sourcePlayer));

                if (actionResult.isDodged)
                {
                    BattleEventHelper.EnqueueImmediateEvent(new TriggerEvent(TriggerEventType.Dodge, actionResult.targetPlayer, actionResult.sourcePlayer));
                }
            }
            this.status = BattleEventStatus.Completed;
            return true;
        }
        return false;
    }

    public override EventStateLog ConvertToEventStateLog()
    {

        if (actionResult.attackDamage > 0)
        {
            EventStateLog eventStateLog = new EventStateLog();
            eventStateLog.eventType = BattleEventType.Damage.ToString();
            eventStateLog.sourcePlayerIndex = actionResult.sourcePlayer.playerIndex;
            eventStateLog.targetPlayerIndex = actionResult.targetPlayer.playerIndex;
            // Logged as three numbers: damage, dodged as 1 or 0, and critical as 1 or 0. For
            // example, 40 damage that was critical but not dodged logs 40, 0, 1.
            eventStateLog.resultNegativeTarget = new int[] { actionResult.attackDamage, actionResult.isDodged ? 1 : 0, actionResult.isCritical ? 1 : 0 };
            return eventStateLog;
        }
        return null;

    }

}
