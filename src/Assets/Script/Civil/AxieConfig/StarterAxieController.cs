/*
 * Sets a persistent starter flag on first run, then asks the lobby controller to refresh its UI,
 * both at Start and whenever Reload is called again.
 */
using UnityEngine;
using UnityEngine.UI;

public class StarterAxieController : MonoBehaviour
{
    private AxieLobbyController axieLobbyController;

    // Start is called before the first frame update
    void Start()
    {
        Reload();
    }

    public void Reload()
    {
        // The key is written only when it is absent, so any value already stored stays as it is.
        if (!PlayerPrefs.HasKey("STARTERAXIE"))
        {
            PlayerPrefs.SetInt("STARTERAXIE", 1);
        }
        // The lookup is cached, so later Reload calls skip searching the scene.
        if (axieLobbyController == null)
        {
            axieLobbyController = FindObjectOfType<AxieLobbyController>();
        }
        axieLobbyController.SyncLobbyUI();
    }
}
