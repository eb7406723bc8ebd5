/*
 * Makes sure a persistent object exists when a scene starts, creating one from the prefab when
 * none is found.
 */
using UnityEngine;

public class CoreController : MonoBehaviour
{
    public GameObject persistentPrefab;
    
    void Awake()
    {
        GameObject persistent = GameObject.Find("Persistent");

        GameObject clonedPersistent = GameObject.Find("Persistent(Clone)");

        // GameObject.Find only sees active objects.
        if(persistent == null && clonedPersistent == null)
        {
            //Initiate persistent prefab for debugging
            Instantiate(persistentPrefab, new Vector3(0f, 0f, 0f), new Quaternion(0f, 0f, 0f, 0f));
        }
    }
}
