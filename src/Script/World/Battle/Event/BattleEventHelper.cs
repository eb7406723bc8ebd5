using UnityEngine;

public static class BattleEventHelper
{
    private static AxieBattleController battleController;

    // Queued after every pending event (FIFO).
    public static void EnqueueEvent(BattleEvent battleEvent)
    {
        GetBattleController().EnqueueEvent(battleEvent);
    }

    // Queued at the head, so it runs before every pending event.
    public static void EnqueueImmediateEvent(BattleEvent battleEvent)
    {
        GetBattleController().EnqueueImmediateEvent(battleEvent);
    }

    private static AxieBattleController GetBattleController()
    {
        if (battleController == null)
        {
            battleController = Object.FindObjectOfType<AxieBattleController>();
        }

        return battleController;
    }
}
