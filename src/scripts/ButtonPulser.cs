/*
 * Slides the object from its starting spot toward EndPosition until OnTranscribeButtonPressed is
 * called, then puts it back and removes the instruction text and line.
 */
using UnityEngine;

public class ButtonPulser : MonoBehaviour
{
   
    public bool PressedOnce = false;

    public float PulsePeriod = 2f;
    public Vector3 StartPosition;
    public Vector3 EndPosition;
    public GameObject InstructionalText;
    public GameObject Line;

    void Start()
    {
        StartPosition = this.transform.localPosition;
    }

    void Update()
    {
        if (!PressedOnce)
        {
            // The motion is a sawtooth: with PulsePeriod 2 and Time.time 5, t is 1, so the object
            // sits halfway, then snaps back to the start at time 6.
            float t = Mathf.Repeat(Time.time, PulsePeriod);
            this.transform.localPosition = Vector3.Lerp(StartPosition, EndPosition, t / PulsePeriod);
        }
        else
        {
            Destroy(InstructionalText);
            Destroy(Line);
        }
    }

    public void OnTranscribeButtonPressed()
    {
        PressedOnce = true;
        this.transform.localPosition = StartPosition;
    }
}
