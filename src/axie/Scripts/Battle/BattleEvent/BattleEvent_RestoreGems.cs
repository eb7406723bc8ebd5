#pragma warning disable 0649
using UnityEngine;

/// <summary>
/// BattleEvent: restore the gems in the board.
/// </summary>

[System.Serializable]
public class RestoreGemsEvent : BattleEvent
{
    public override bool StartEvent(AxieBattleController controller)
    {
        controller.battleState.board.RestoreGems();
        status = BattleEventStatus.Completed;
        return true;
    }
}
