/*
 * Battle event that tells the board to explode its gems and completes in the same call.
 */
using UnityEngine;

[System.Serializable]
public class ExplodeGemsEvent : BattleEvent
{
    public override bool StartEvent(AxieBattleController controller)
    {
        controller.battleState.board.ExplodeGems();
        this.status = BattleEventStatus.Completed;
        return true;

    }
}
