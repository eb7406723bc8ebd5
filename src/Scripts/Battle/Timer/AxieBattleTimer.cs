/*
 * Measures elapsed frame time from zero after StartTimer and clears running once it passes the
 * duration; calls made while running are ignored.
 */
using UnityEngine;

public class AxieBattleTimer : MonoBehaviour
{
    public float currTimer;
    public float timerDuration;
    public bool running;

    public void StartTimer(float duration)
    {
        if (!this.running)
        {
            this.timerDuration = duration;
            this.currTimer = 0f;
            this.running = true;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (this.running)
        {
            this.currTimer += Time.deltaTime;
            // Strictly greater, so reaching exactly the duration still counts as running.
            if (this.currTimer > this.timerDuration)
            {
                this.running = false;
            }
        }
    }
}
