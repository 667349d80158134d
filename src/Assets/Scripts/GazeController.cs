/*
 * Each frame after animation runs, turns the neck bone to face a target, then clamps its local yaw
 * to ±twistLimit degrees and keeps the pitch and roll from LookAt.
 */
using UnityEngine;

public class GazeController : MonoBehaviour
{
    public Transform neck;
    public Transform lookat;
    public float twistLimit = 30f;

    void Start()
    {

    }

    void LateUpdate()
    {
        if (neck == null || lookat == null) 
        {
            return;
        }

        neck.LookAt(lookat);
        Vector3 localEuler = neck.localEulerAngles;

        // localEulerAngles run from 0 to 360, so 350 becomes -10 before clamping.
        if (localEuler.y > 180f)
        {
            localEuler.y -= 360f;
        }

        localEuler.y = Mathf.Clamp(localEuler.y, -twistLimit, twistLimit);

        neck.localEulerAngles = localEuler;
    }
}
