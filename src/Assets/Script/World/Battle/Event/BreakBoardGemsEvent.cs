/*
 * Applies the gem-break part of an action result to the board, if it has any values. It completes
 * in the same call, without waiting on a timer.
 */
using UnityEngine;

[System.Serializable]
public class BreakBoardGemsEvent : BattleEvent
{
    public BattleActionResult actionResult;

    public BreakBoardGemsEvent(BattleActionResult result)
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

        // A null or empty breakBoardGems leaves the board untouched.
        if (actionResult.breakBoardGems != null && actionResult.breakBoardGems.HasValues())
        {
            controller.uiController.DisplayAction("CRUSH GEMS");
            controller.battleState.board.BreakGems(actionResult.breakBoardGems);
        }

        this.status = BattleEventStatus.Completed;
        return true;
    }

    public override EventStateLog ConvertToEventStateLog()
    {
        // The log entry records the gem modifiers as a positive value for the source player. When
        // no gems were broken it returns null, so no entry is made.
        if (actionResult.breakBoardGems != null && actionResult.breakBoardGems.HasValues())
        {
            return new EventStateLog
            {
                eventType = BattleEventType.BreakBoardGems.ToString(),
                sourcePlayerIndex = actionResult.sourcePlayer.playerIndex,
                targetPlayerIndex = actionResult.targetPlayer.playerIndex,
                resultPositiveSource = actionResult.breakBoardGems.gemModifiers
            };
        }
        return null;
    }
}
