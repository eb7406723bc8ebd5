/*
 * Holds four integer gem amounts in the order moon, star, sun, power, and supports summing them
 * element-wise and checking for any positive entry.
 */
using System;

[Serializable]
public class BoardModifier {

    public int[] gemModifiers = new int[4];

    public BoardModifier() {
        gemModifiers = new int[4];
    }

    public BoardModifier(int moon, int star, int sun, int power) {
        gemModifiers = new int[] {
            moon, star, sun, power
        };
    }

    /// <summary>
    /// Adds element by element over this array's length, and only where the other array has that
    /// index. For example, [1,0,2,0] merged with [0,3,1,5] becomes [1,3,3,5].
    /// </summary>
    public void MergeModifier(BoardModifier otherModifiers) {
        for (int i = 0; i < gemModifiers.Length; i++) {
            if (otherModifiers.gemModifiers.Length > i) {
                gemModifiers[i] += otherModifiers.gemModifiers[i];
            }
        }
    }

    /// <summary>
    /// Returns true as soon as any entry is above zero. All zeros or only negatives, such as
    /// [0,-2,0,0], give false.
    /// </summary>
    public bool HasValues() {
        bool hasValues = false;
        foreach (var value in gemModifiers) {
            hasValues = value > 0;
            if (hasValues) {
                break;
            }
        }
        return hasValues;
    }

    public string GetString() {
        return "[" + gemModifiers[0] + "," + gemModifiers[1] + "," + gemModifiers[2] + "," + gemModifiers[3] + "]";
    }

} 
