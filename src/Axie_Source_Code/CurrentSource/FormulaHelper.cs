/// <summary>
/// Battle formulas shared by skill and primal effects.
/// </summary>
public static class FormulaHelper
{
    /// <summary>
    /// Lifesteal both deals damage and heals by the same amount,
    /// so its power is the mean of the axie's damage and healing power.
    /// </summary>
    public static float GetStealHealthPower(int damagePower, int healingPower)
    {
        return (damagePower + healingPower) / 2f;
    }
}
