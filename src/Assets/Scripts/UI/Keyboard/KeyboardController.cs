/*
 * An on-screen keyboard that appends typed text to one target TMP input field and trims its last
 * character on backspace. A shared case flag decides how typed text is cased, and switching case
 * also updates every registered button; Start puts the keyboard in lowercase.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class KeyboardController : MonoBehaviour
{
    public GameObject keyboardRoot;
    public TMP_InputField targetInputField;
    public bool isUpper;
    public List<KeyboardButtonController> buttons;

    public void DisplayKeyboard()
    {
    }
    public void HideKeyboard()
    {
    }

    public void AddButton(KeyboardButtonController button)
    {
        buttons.Add(button);
    }

    public void SetInputField(TMP_InputField inputField)
    {
        this.targetInputField = inputField;
    }

    public void Type(string inputText)
    {
        if (targetInputField != null)
        {
            // The case is applied to the incoming text, so a button's label casing does not
            // matter; with no target set, input is dropped.
            targetInputField.text += isUpper ? inputText.ToUpper() : inputText.ToLower();
        }
    }

    public void Backspace()
    {
        // The length check keeps Substring from being called with a negative length on empty text.
        if (targetInputField != null && targetInputField.text.Length > 0)
        {
            targetInputField.text = targetInputField.text.Substring(0, targetInputField.text.Length - 1);

        }
    }

    public void SetUpperKeys()
    {
        this.isUpper = true;

        foreach (var button in buttons)
        {
            button.SetUpper();
        }
    }

    public void SetLowerKeys()
    {
        this.isUpper = false;

        foreach (var button in buttons)
        {
            button.SetLower();
        }
    }

    void Start()
    {
        this.isUpper = false;

        SetLowerKeys();
    }
}
