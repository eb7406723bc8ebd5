using UnityEngine;

/// <summary>
/// Encodes one part's skill selection as kept in the team skills string
/// ("00:00:00:00:00:00" per axie, axies joined by ','): the first digit is the
/// skill index (0 = default, 1-3 = evolution stage, 4 = morph), the rest is the
/// skill level (0 = the part's own level), e.g. "12" or "410".
/// </summary>
public static class SkillSelectionCodec
{
    public static SkillSelectionToken Decode(string selection)
    {
        SkillSelectionToken token = new SkillSelectionToken();
        if (string.IsNullOrEmpty(selection))
        {
            return token;
        }

        selection = selection.Trim();
        if (selection.Length == 0 || selection[0] < '0' || selection[0] > '9')
        {
            return token;
        }

        int levelIndex = 0;
        if (selection.Length > 1 && !int.TryParse(selection.Substring(1), out levelIndex))
        {
            return token;
        }

        token.skillIndex = selection[0] - '0';
        token.levelIndex = Mathf.Max(0, levelIndex);
        return token;
    }

    public static string Encode(int skillIndex, int levelIndex)
    {
        return Mathf.Clamp(skillIndex, 0, 9).ToString() + Mathf.Max(0, levelIndex).ToString();
    }

    public static string Normalize(string selection)
    {
        SkillSelectionToken token = Decode(selection);
        return Encode(token.skillIndex, token.levelIndex);
    }

    /// <summary>
    /// Highest skill level the axie may select: the max skill level allowed by its spirit grade,
    /// and never below the level the part has already reached within the game's max level.
    /// </summary>
    public static int GetMaxUsableSkillLevel(Part part, Axie axie)
    {
        int maxPartLevel = AxieDatabaseHelper.GetMaxPartLevel();
        int maxUsableLevel = Mathf.Min(maxPartLevel, AxieFormulaHelper.GetMaxSkillLevelForAxie(axie));
        if (part != null)
        {
            maxUsableLevel = Mathf.Max(maxUsableLevel, Mathf.Min(part.level, maxPartLevel));
        }

        return Mathf.Max(1, maxUsableLevel);
    }

    /// <summary>
    /// Turns a stored level index into the level to use: 0 means the part's current level;
    /// the result is kept within 1 and the max usable skill level.
    /// </summary>
    public static int ResolveLevelIndex(int levelIndex, Part part, Axie axie)
    {
        int resolvedLevelIndex = levelIndex;
        if (resolvedLevelIndex <= 0)
        {
            resolvedLevelIndex = part != null ? part.level : 1;
        }

        return Mathf.Clamp(resolvedLevelIndex, 1, GetMaxUsableSkillLevel(part, axie));
    }
}
