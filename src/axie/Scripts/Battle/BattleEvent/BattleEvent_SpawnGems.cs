#pragma warning disable 0649
using UnityEngine;

/// <summary>
/// BattleEvent: spawn gems in the board.
/// </summary>

[System.Serializable]
public class SpawnGemsEvent : BattleEvent
{
    public override bool StartEvent(AxieBattleController controller)
    {
        controller.battleState.board.SpawnGems();
        status = BattleEventStatus.Completed;
        return true;
    }
}
