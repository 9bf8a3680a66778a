/*
 * Samples this object's motion every physics step, keeping the distance moved in that step as
 * speed and the per-second velocity split into directional fields that each keep their last value.
 */
using UnityEngine;

public class velocity : MonoBehaviour {

    public float speed;
    public float speedUp;
    public float speedDown;
    public float speedRight;
    public float speedLeft;
                
    private Vector3 lastPosition = Vector3.zero;

    private Vector3 curVel;
    private Vector3 prevLoc;

    void FixedUpdate () {

        speed = ((transform.position - lastPosition)).magnitude;
        lastPosition = transform.position;

        // Inside FixedUpdate, Time.deltaTime is the fixed step, so moving 0.1 units in 0.02 s
        // gives 5.
        curVel = (transform.position - prevLoc) / Time.deltaTime;

        // up and right are positive
        if (curVel.y > 0f)
        {
            speedUp = curVel.y;
        }
        else
        {
            speedDown = curVel.y;
        }
        // up and right are positive
        if (curVel.x > 0f)
        {
            speedRight = curVel.x;
        }
        else
        {
            speedLeft = curVel.x;
        }
        prevLoc = transform.position;

    }

}
