/*
 * Waits for the board to report that every gem is floored, then queues ExplodeGemsEvent. The check
 * runs in EndEvent, and the status stays Progressing until it passes.
 */
using UnityEngine;


[System.Serializable]
public class CheckGemFlooredEvent : BattleEvent
{
    public override bool StartEvent(AxieBattleController controller)
    {
        this.status = BattleEventStatus.Progressing;

        return true;
    }

    public override void EndEvent(AxieBattleController controller)
    {
        if (controller.battleState.board.CheckAllGemFloored())
        {
            BattleEventHelper.EnqueueEvent(new ExplodeGemsEvent());
            this.status = BattleEventStatus.Completed;
        }
    }
}
