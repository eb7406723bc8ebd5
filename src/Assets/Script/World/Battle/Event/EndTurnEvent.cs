/*
 * Ends the current turn by queuing an EndTurn trigger for the current player, if there is one, and
 * then a NextPlayerEvent. It completes in StartEvent.
 */
using UnityEngine;


[System.Serializable]
public class EndTurnEvent : BattleEvent
{
    public override bool StartEvent(AxieBattleController controller)
    {
        this.status = BattleEventStatus.Completed;
        if (controller.battleState.currentPlayer != null)
        {
            BattleEventHelper.EnqueueImmediateEvent(new TriggerEvent(TriggerEventType.EndTurn, controller.battleState.currentPlayer, controller.battleState.targetPlayer));
        }
        BattleEventHelper.EnqueueEvent(new NextPlayerEvent());
        return true;
    }

    /// <summary>
    /// Overridden to return false and leave the status unchanged.
    /// </summary>
    public override bool ProgressEvent(AxieBattleController controller)
    {
        return false;
    }
}
