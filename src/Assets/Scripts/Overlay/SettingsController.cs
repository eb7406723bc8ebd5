/*
 * Drives an on/off setting stored in PlayerPrefs under key as 1 or 0, mirroring it with onObject
 * and offObject and raising afterToggleEvent after each change.
 */
using UnityEngine;
using UnityEngine.Events;

public class AxieSettingButtonController : MonoBehaviour
{
    public bool triggerToggleEventOnStart;
    public bool defaultToTrue = true;
    public string key;
    public GameObject onObject;
    public GameObject offObject;

    public UnityEvent afterToggleEvent;

    public bool isOn;

    /// <summary>
    /// Writes the opposite of the cached isOn rather than of a fresh PlayerPrefs read. It then
    /// reloads through RefreshToggle so that isOn and the visuals match the stored value before
    /// listeners run.
    /// </summary>
    public void ToggleValue()
    {

        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("ButtonClick");

        if (isOn)
        {
            PlayerPrefs.SetInt(key, 0);
        }
        else
        {
            PlayerPrefs.SetInt(key, 1);
        }
        PlayerPrefs.Save();

        RefreshToggle();
        TriggerToggleEvent();
    }

    public void TriggerToggleEvent()
    {
        if (afterToggleEvent != null)
        {
            afterToggleEvent.Invoke();
        }
    }

    public void RefreshToggle()
    {
        // When the key is present, 1 means on and any other stored value means off. When it is
        // missing, the default is written and saved at once, so later reads and ToggleValue find a
        // stored value.
        if (PlayerPrefs.HasKey(key))
        {
            if (PlayerPrefs.GetInt(key) == 1)
            {
                isOn = true;
                onObject.SetActive(true);
                offObject.SetActive(false);
            }
            else
            {
                isOn = false;
                onObject.SetActive(false);
                offObject.SetActive(true);
            }
        }
        else
        {
            // default value
            PlayerPrefs.SetInt(key, defaultToTrue ? 1 : 0);
            PlayerPrefs.Save();
            isOn = defaultToTrue;
            onObject.SetActive(defaultToTrue);
            offObject.SetActive(!defaultToTrue);
        }
    }

    private void Start()
    {
        RefreshToggle();

        // Lets listeners apply the stored setting once at start-up, after RefreshToggle has set
        // isOn.
        if (triggerToggleEventOnStart)
        {
            TriggerToggleEvent();
        }
    }
}
