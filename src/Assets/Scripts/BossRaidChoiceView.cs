/*
 * Holds Inspector references for one boss raid choice: its button, icon, label and selected frame.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BossRaidChoiceView : MonoBehaviour
{
    public Button button;
    public Image icon;
    public TMP_Text label;
    public GameObject selectedFrame;
}
