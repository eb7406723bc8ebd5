/*
 * Takes the given resources from the current player, shows the action text and waits for the
 * battle timer before completing.
 */
using UnityEngine;

[System.Serializable]
public class ConsumeResourcesEvent : BattleEvent
{
    public BoardModifier resources;
    /// <summary>
    /// Duration passed to battleTimer.StartTimer; the event stays Progressing until the timer
    /// stops.
    /// </summary>
    public float delay = TimerConstants.MEDIUM_BATTLE_EVENT_DURATION;

    public ConsumeResourcesEvent(BoardModifier modifier)
    {
        this.resources = modifier;
    }

    public override bool StartEvent(AxieBattleController controller)
    {
        if (controller.isEnded)
        {
            this.status = BattleEventStatus.Completed;
            return true;
        }

        controller.uiController.DisplayAction("IT'S SHOWTIME!");
        controller.battleState.currentPlayer.ReduceResources(this.resources);
        controller.battleTimer.StartTimer(this.delay);
        // StartEvent returns false here. Completion happens in ProgressEvent once
        // battleTimer.running turns false, or at once if the battle has ended.
        this.status = BattleEventStatus.Progressing;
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
            this.status = BattleEventStatus.Completed;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Reads the players through the controller field inherited from BattleEvent, as they stand
    /// when the log is built.
    /// </summary>
    public override EventStateLog ConvertToEventStateLog()
    {
        return new EventStateLog
        {
            eventType = BattleEventType.ConsumeResources.ToString(),
            sourcePlayerIndex = this.controller.battleState.currentPlayer.playerIndex,
            targetPlayerIndex = this.controller.battleState.targetPlayer.playerIndex,
            resultNegativeSource = this.resources.gemModifiers
        };
    }
}
