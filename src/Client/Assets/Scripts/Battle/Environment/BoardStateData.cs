/*
 * Serializable board snapshot: gems, board modifier and special-gem chance.
 */
using System.Collections.Generic;

[System.Serializable]
public class BoardStateData
{
    public List<GemStateData> gems;
    public BoardModifier boardModifier;
    public float specialGemChance;
}
