/*
 * Controls one gem's physics on the board. SetActive lets an active gem fall straight down its
 * column and freezes an inactive one completely. A gem that is unsettled, or has been reset,
 * settles on touching a settled gem or any non-gem collider. Settling stores its rounded position
 * in gemObject, sets isFloored, queues a CheckGemFlooredEvent and puts the body to sleep.
 * ResetFloor wakes the body so the gem can settle again, and ConvertToStateData copies the gem's
 * type and position into serializable GemStateData.
 */
using UnityEngine;
using System.Collections.Generic;

public class GemState : MonoBehaviour
{
    public AxieGemObject gemObject;
    public Rigidbody2D body;

    public bool isActive;

    public bool isFloored;
    public bool isReset;

    public List<GameObject> explodeEffects;

    public void SetActive(bool isActive)
    {
        this.isActive = isActive;
        if (isActive)
        {

            // Only vertical motion is allowed while active, so the gem drops down its column
            // without drifting or spinning.
            body.constraints = RigidbodyConstraints2D.FreezePositionX;
            body.freezeRotation = true;
        }
        else
        {
            body.constraints = RigidbodyConstraints2D.FreezeAll;
        }
    }

    /// <summary>
    /// Setting isReset makes this floored gem pass the collision check again, and makes other gems
    /// stop treating it as a place to land.
    /// </summary>
    public void ResetFloor()
    {
        body.WakeUp();
        isReset = true;
    }

    public void OnCollisionEnter2D(Collision2D col)
    {
        if (!isFloored || isReset)
        {
            if (col.gameObject.GetComponent<GemState>() != null)
            {
                // Touching another gem settles this one only if that gem is floored and not reset,
                // so gems never stack on a neighbour that is still falling.
                if (col.gameObject.GetComponent<GemState>().isFloored && !col.gameObject.GetComponent<GemState>().isReset)
                {
                    CalculatePos();
                    isFloored = true;
                    isReset = false;

                    BattleEventHelper.EnqueueEvent(new CheckGemFlooredEvent());
                    body.Sleep();
                }
            }
            else
            {
                // Any collider without a GemState, such as the floor, settles the gem at once.
                CalculatePos();
                isFloored = true;
                isReset = false;

                BattleEventHelper.EnqueueEvent(new CheckGemFlooredEvent());
                body.Sleep();
            }
        }
    }

    /// <summary>
    /// Repeats the Enter logic each frame of contact, so a gem that is already touching a settled
    /// neighbour when it becomes eligible, for example after ResetFloor, still settles.
    /// </summary>
    public void OnCollisionStay2D(Collision2D col)
    {
        if (!isFloored || isReset)
        {
            if (col.gameObject.GetComponent<GemState>() != null)
            {
                if (col.gameObject.GetComponent<GemState>().isFloored && !col.gameObject.GetComponent<GemState>().isReset)
                {
                    CalculatePos();
                    isFloored = true;
                    isReset = false;

                    BattleEventHelper.EnqueueEvent(new CheckGemFlooredEvent());
                    body.Sleep();
                }
            }
            else
            {
                CalculatePos();
                isFloored = true;
                isReset = false;

                BattleEventHelper.EnqueueEvent(new CheckGemFlooredEvent());
                body.Sleep();
            }
        }
    }

    public void CalculatePos()
    {
        // Rounding the local position gives the grid cell: a local x of 2.6 becomes xPos 3.
        gemObject.xPos = Mathf.RoundToInt(transform.localPosition.x);
        gemObject.yPos = Mathf.RoundToInt(transform.localPosition.y);
    }

    public void OnExplode()
    {
        // The integer overload excludes the upper bound, so three effects give an index of 0 to 2.
        int rand = Random.Range(0, explodeEffects.Count);
        Instantiate(explodeEffects[rand], transform.position, transform.rotation);
    }

    public GemStateData ConvertToStateData()
    {
        // Only the type and grid position are kept; the physics flags are not.
        GemStateData data = new GemStateData();
        data.gemType = gemObject.gemType;
        data.xPos = gemObject.xPos;
        data.yPos = gemObject.yPos;

        return data;
    }
}

[System.Serializable]
public class GemStateData
{
    public AxieGemType gemType;
    public int xPos;
    public int yPos;
}
