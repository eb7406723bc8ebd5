/// <summary>
/// Serializable record of one battle event: its type, source and target player indices, and
/// positive and negative result arrays for each side.
/// </summary>
[System.Serializable]
public class EventStateLog
{
    public string eventType;




    public int sourcePlayerIndex;
    public int targetPlayerIndex;

    public int[] resultPositiveSource;
    public int[] resultNegativeSource;

    public int[] resultPositiveTarget;
    public int[] resultNegativeTarget;
}
