/*
 * Battle event that has the battle state set up the battle with the controller's UI controller,
 * then completes at once.
 */
using UnityEngine;

[System.Serializable]
public class InitializeBattleEvent : BattleEvent
{

    public override bool StartEvent(AxieBattleController controller)
    {

        controller.battleState.InitializeBattle(controller.uiController);
        this.status = BattleEventStatus.Completed;
        return true;
    }
}
