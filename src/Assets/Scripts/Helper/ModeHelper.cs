/*
 * Finds game-mode entries by comparing each entry's type string to the ModeType enum name, and
 * reports either whether one exists or the factor it carries.
 */
using System.Collections.Generic;
using UnityEngine;

public class ModeHelper : MonoBehaviour {

    public static bool HasMode(List<ModeBaseObj> modeBaseList, ModeType modeType) {
        if (modeBaseList != null) {
            foreach (ModeBaseObj modeBaseObj in modeBaseList) {
                if (modeBaseObj.type.Equals(modeType.ToString())) {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// The first match wins. A null list or no match returns 0, which looks the same as a stored
    /// factor of 0, so HasMode is needed to tell them apart.
    /// </summary>
    public static float GetModeFactor(List<ModeBaseObj> modeBaseList, ModeType modeType) {
        if (modeBaseList != null) {
            foreach (ModeBaseObj modeBaseObj in modeBaseList) {
                if (modeBaseObj.type.Equals(modeType.ToString())) {
                    return modeBaseObj.factor;
                }
            }
        }
        return 0;
    }

}
