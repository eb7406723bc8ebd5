using UnityEngine.SceneManagement;

public static class TransitionHelper
{
    // Replaces the open scene with the named one.
    public static void LoadScene(string sceneName)
    {
        SceneManager.LoadScene(sceneName, LoadSceneMode.Single);
    }
}
