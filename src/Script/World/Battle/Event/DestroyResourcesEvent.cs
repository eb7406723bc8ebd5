/*
 * Removes an action's destroyResources from the target player, shows DESTROY for the source and
 * waits for the battle timer; it queues no trigger events. A null or empty modifier completes the
 * event at once and produces no log entry.
 */
using UnityEngine;


[System.Serializable]
public class DestroyResourcesEvent : BattleEvent
{
    public BattleActionResult actionResult;
    public float delay = TimerConstants.MEDIUM_BATTLE_EVENT_DURATION;

    public DestroyResourcesEvent(BattleActionResult result)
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

        // The same HasValues check gates both the effect and the log entry, so they stay
        // consistent.
        if (actionResult.destroyResources != null && actionResult.destroyResources.HasValues())
        {
            controller.uiController.DisplayAction("DESTROY", actionResult.sourcePlayer);
            
            // Resources come off the target here, while ConsumeResourcesEvent takes them from the
            // current player.
            actionResult.targetPlayer.ReduceResources(actionResult.destroyResources);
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

            this.status = BattleEventStatus.Completed;
            return true;
        }
        return false;
    }

   

    public override EventStateLog ConvertToEventStateLog()
    {
        if (actionResult.destroyResources != null && actionResult.destroyResources.HasValues())
        {
            // The destroyed amounts go into resultNegativeTarget, the target's side of the log.
            return new EventStateLog
            {
                eventType = BattleEventType.ConsumeResources.ToString(),
                sourcePlayerIndex = actionResult.sourcePlayer.playerIndex,
                targetPlayerIndex = actionResult.targetPlayer.playerIndex,
                resultNegativeTarget = actionResult.destroyResources.gemModifiers
            };
        }
        return null;
    }
}
