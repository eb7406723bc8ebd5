/*
 * One key of an on-screen keyboard: it registers itself with its keyboard controller on Awake,
 * shows its key in upper or lower case, and passes the key on when typed.
 */
using UnityEngine;
using TMPro;

public class KeyboardButtonController : MonoBehaviour
{
    public KeyboardController keyboardController;
    public TextMeshProUGUI keyText;
    public string key;

    private void Awake()
    {
        keyboardController.AddButton(this);
    }

    public void SetUpper()
    {
        keyText.text = key.ToUpper();
    }

    public void SetLower()
    {
        keyText.text = key.ToLower();
    }

    public void Type()
    {
        keyboardController.Type(key);
    }
}
