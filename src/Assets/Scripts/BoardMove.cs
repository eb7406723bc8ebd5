/// <summary>
/// Gem move.
/// </summary>
public class BoardMove {

    public int fromX;
    public int fromY;

    public int toX;
    public int toY;
    /// <summary>
    /// The constructor does not set this array, so it stays null until something assigns it.
    /// </summary>
    public int[] explodedGemByType;

    public BoardMove(int fromX, int fromY, int toX, int toY ) {
        this.fromX = fromX;
        this.fromY = fromY;
        this.toX = toX;
        this.toY = toY;
    }

}
