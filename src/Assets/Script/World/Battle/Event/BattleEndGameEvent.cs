/*
 * Battle event that calls the controller's EndGame and completes at once.
 */
using UnityEngine;


[System.Serializable]
public class BattleEndGameEvent : BattleEvent
{
    public override bool StartEvent(AxieBattleController controller)
    {
        controller.EndGame();
        this.status = BattleEventStatus.Completed;
        return true;
    }
}
