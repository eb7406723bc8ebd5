/// <summary>
/// Three-phase battle event contract whose start, progress and end calls each receive the battle
/// controller.
/// </summary>
public interface BattleEventBase
{
    public bool StartEvent(AxieBattleController controller);
    public bool ProgressEvent(AxieBattleController controller);
    public void EndEvent(AxieBattleController controller);
}
