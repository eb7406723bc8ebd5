/*
 * Battle event that adds count to the battle state's combo, refreshes the combo display and
 * completes within StartEvent.
 */
using UnityEngine;

[System.Serializable]
public class AddComboEvent : BattleEvent
{
    public int count;

    public AddComboEvent(int comboCount)
    {
        this.count = comboCount;
    }

    public override bool StartEvent(AxieBattleController controller)
    {
        controller.battleState.AddCombo(this.count);
        controller.uiController.RefreshCombo();

        this.status = BattleEventStatus.Completed;
        return true;
    }
}
