using UnityEngine;

public class SpeedController : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        Reload();
    }

    public void Reload()
    {
        TimerConstants.UpdateSpeed(AxieSessionHelper.GetFastMode());
    }
}
