/*
 * Heals the source player by the action's healAmount, updates their total and highest single heal,
 * and waits for the battle timer. After the wait, when shouldTrigger is set, it queues ReceiveHeal
 * for the healed player and EnemyHeal for the opponent. A heal of zero or less completes at once.
 */
using UnityEngine;

[System.Serializable]
public class HealEvent : BattleEvent
{
    public BattleActionResult actionResult;
    public float delay = TimerConstants.MEDIUM_BATTLE_EVENT_DURATION;
    public HealEvent(BattleActionResult result)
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

        if (actionResult.healAmount > 0)
        {
            controller.uiController.DisplayAction("HEAL UP", actionResult.sourcePlayer);
            // Statistics are updated before ReceiveHeal, from the requested amount. Example: heals
            // of 30 then 20 raise playerHeal by 50 and leave playerHighestHeal at 30, if it was
            // below that before.
            actionResult.sourcePlayer.playerHeal += actionResult.healAmount;

            if (actionResult.sourcePlayer.playerHighestHeal < actionResult.healAmount)
            {
                actionResult.sourcePlayer.playerHighestHeal = actionResult.healAmount;
            }

            actionResult.sourcePlayer.ReceiveHeal(actionResult.healAmount);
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

        if (!controller.battleTimer.running)
        {
            if (actionResult.shouldTrigger)
            { 
                // The source is the first player for ReceiveHeal and the target for EnemyHeal.
                BattleEventHelper.EnqueueImmediateEvent(new TriggerEvent(TriggerEventType.ReceiveHeal, actionResult.sourcePlayer, actionResult.targetPlayer));
                BattleEventHelper.EnqueueImmediateEvent(new TriggerEvent(TriggerEventType.EnemyHeal, actionResult.targetPlayer, actionResult.sourcePlayer));
            }
            // Wait until the timer are done
            this.status = BattleEventStatus.Completed;
            return true;
        }
        return false;

    }

    public override EventStateLog ConvertToEventStateLog()
    {

        if (actionResult.healAmount > 0)
        {
            EventStateLog eventStateLog = new EventStateLog();
            eventStateLog.eventType = BattleEventType.Heal.ToString();
            eventStateLog.sourcePlayerIndex = actionResult.sourcePlayer.playerIndex;
            eventStateLog.targetPlayerIndex = actionResult.targetPlayer.playerIndex;
            // The log holds the single heal amount; a healAmount of zero or less yields null.
            eventStateLog.resultPositiveSource = new int[] { actionResult.healAmount };
            return eventStateLog;
        }
        return null;


    }
}
