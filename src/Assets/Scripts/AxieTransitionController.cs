/*
 * Exposes scene loading through TransitionHelper and URL opening as instance methods that UI
 * events can call.
 */
using UnityEngine;

public class AxieTransitionController : MonoBehaviour
{
    public void LoadScene(string sceneName)
    {
        TransitionHelper.LoadScene(sceneName);
    }

    public void OpenUrl(string url)
    {
        Application.OpenURL(url);
    }
}
