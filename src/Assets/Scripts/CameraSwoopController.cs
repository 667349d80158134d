/*
 * Flies the camera from a start Transform to an end Transform over swoopDuration, turning it to
 * keep a target in view early on and then easing into the end point's own rotation. BeginSwoop
 * snaps to the start pose and starts the coroutine. StopAndGoToEnd stops all of this component's
 * coroutines and snaps to the end pose, which the coroutine also does when it finishes on its own.
 */
using UnityEngine;
using System.Collections;

public class CameraSwoopController : MonoBehaviour
{
    [Tooltip("The duration of the camera swoop in seconds.")]
    public float swoopDuration = 7f;

    [Tooltip("How quickly the camera turns to follow its calculated rotation.")]
    public float lookAtSpeed = 5f;

    [Tooltip("Controls the blend curve. Higher values mean the camera follows Macbeth for longer before locking to its final rotation. 2 is a good start.")]
    [Range(1f, 5f)]
    public float focusCurvePower = 2f;

    [Header("Swoop Path & Orientation")]
    [Tooltip("Assign the 'SwoopStartPoint' Transform here.")]
    public Transform startPoint;

    [Tooltip("Assign the 'SwoopEndPoint' Transform here. Its position AND final rotation will be used.")]
    public Transform endPoint;

    [Header("Look-At Target")]
    [Tooltip("The target the camera should look at initially (e.g., the Macbeth GameObject).")]
    public Transform lookAtTarget;

    public void BeginSwoop()
    {
        transform.position = startPoint.position;
        transform.rotation = startPoint.rotation;
        StartCoroutine(SwoopCoroutine());
    }

    public void StopAndGoToEnd()
    {
        StopAllCoroutines();
        transform.position = endPoint.position;
        transform.rotation = endPoint.rotation;
    }

    private IEnumerator SwoopCoroutine()
    {
        float timer = 0f;
        // The start position is fixed once, but endPoint is read every frame, so a moving end
        // point is followed.
        Vector3 initialPosition = startPoint.position;

        while (timer < swoopDuration)
        {
            float progress = timer / swoopDuration;
            // SmoothStep eases the position in and out: progress 0.5 stays 0.5, while 0.1 maps to
            // 0.028.
            float smoothedProgress = Mathf.SmoothStep(0f, 1f, progress);

            transform.position = Vector3.Lerp(initialPosition, endPoint.position, smoothedProgress);

            // Without a target, the rotation stays at the start pose until the final snap.
            if (lookAtTarget != null)
            {
                Quaternion sustainedLookRotation = Quaternion.LookRotation(lookAtTarget.position - transform.position);
                Quaternion finalLookRotation = endPoint.rotation;

                // Raising the progress to a power makes it stay closer to 0 for longer.
                float weight = Mathf.Pow(progress, focusCurvePower);
                // With focusCurvePower 2, halfway through the swoop the weight is 0.25, so the
                // wanted rotation still aims mostly at the target.
                Quaternion desiredRotation = Quaternion.Slerp(sustainedLookRotation, finalLookRotation, weight);

                // Turning only part of the way each frame smooths the motion: at 60 fps and
                // lookAtSpeed 5, about 8% of the remaining angle is covered per frame, and the
                // final snap closes any gap.
                transform.rotation = Quaternion.Slerp(transform.rotation, desiredRotation, Time.deltaTime * lookAtSpeed);
            }

            timer += Time.deltaTime;
            yield return null;
        }

        transform.position = endPoint.position;
        transform.rotation = endPoint.rotation;
    }
}
