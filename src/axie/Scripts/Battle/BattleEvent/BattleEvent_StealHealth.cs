/*
 * Drains health from the target and heals the source by the damage actually dealt, capped by the
 * heal amount in the action result. StartEvent applies both sides at once and starts the battle
 * timer. ProgressEvent waits for the timer to stop, then queues the lifesteal triggers for both
 * players and completes. Returns true when finished and false while waiting.
 */
#pragma warning disable 0649
using UnityEngine;

/// <summary>
/// BattleEvent: steal the health from opposite player, recover it based on actual damage done.
/// </summary>

[System.Serializable]
public class StealHealthEvent : BattleEvent
{
    public BattleActionResult actionResult;

    public float delay = TimerConstants.MEDIUM_BATTLE_EVENT_DURATION;

    public StealHealthEvent(BattleActionResult result)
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

        // Either field being positive starts the effect, so a result with a heal but no damage
        // still runs.
        if (actionResult.stealHealthDamage > 0 || actionResult.stealHealthHeal > 0)
        {
            controller.uiController.DisplayAction("LIFESTEAL", actionResult.sourcePlayer);
            // Defense negation is computed from the raw steal damage and the ignoreDefense flag
            // before any damage is applied, then passed into the damage call.
            int defenseNegation = actionResult.targetPlayer.CalculateDefenseNegation(actionResult.stealHealthDamage, actionResult.ignoreDefense);
            // The heal is the smaller of the value the target's damage call returns and
            // stealHealthHeal. If the call returns 30 and the heal is 20, the source gains 20; if
            // it returns 0, no heal happens.
            int actualDamage = Mathf.Min(actionResult.targetPlayer.ReceiveCalculatedDamage(actionResult.stealHealthDamage, false, false, defenseNegation, true), actionResult.stealHealthHeal);
            if (actualDamage > 0)
            {
                // playerHeal is a running total kept across events, while ReceiveHeal applies the
                // heal to the player itself.
                actionResult.sourcePlayer.playerHeal += actualDamage;
                actionResult.sourcePlayer.ReceiveHeal(actualDamage);
            }
            controller.battleTimer.StartTimer(delay);
            status = BattleEventStatus.Progressing;
            return false;
        }
        status = BattleEventStatus.Completed;
        return true;
    }

    public override bool ProgressEvent(AxieBattleController controller)
    {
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
                BattleEventHelper.EnqueueImmediateEvent(new TriggerEvent(TriggerEventType.LifeSteal, actionResult.sourcePlayer, actionResult.targetPlayer));
                BattleEventHelper.EnqueueImmediateEvent(new TriggerEvent(TriggerEventType.ReceiveLifeSteal, actionResult.targetPlayer, actionResult.sourcePlayer));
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
        if (actionResult.stealHealthDamage > 0 || actionResult.stealHealthHeal > 0)
        {
            EventStateLog newLog = new EventStateLog();
            newLog.eventType = BattleEventType.StealHealth.ToString();
            newLog.sourcePlayerIndex = actionResult.sourcePlayer.playerIndex;
            newLog.targetPlayerIndex = actionResult.targetPlayer.playerIndex;
            newLog.resultPositiveSource = new int[] { actionResult.stealHealthHeal };
            // The log records the requested amounts, not the capped heal actually applied in
            // StartEvent.
            newLog.resultNegativeTarget = new int[] { actionResult.stealHealthDamage };
            return newLog;
        }
        return null;
    }
}
