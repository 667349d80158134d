using UnityEngine;
using System.Collections.Generic; // For Dictionary

public class CharacterAnimatorController : MonoBehaviour
{
    private Animator animator;

    // IMPORTANT: Define your exact reaction animation clip lengths here
    public Dictionary<string, float> reactionAnimationLengths = new Dictionary<string, float>()
    {
        { "PlayNod", 2.27f },
        { "PlayAcknowledge", 1.27f },
        { "PlayThank", 2.29f },
        { "PlayShake", 1.23f },
        { "PlayAngry", 3.07f },
        { "PlayDismiss", 3.07f },
        { "PlayShrug", 1.29f }
    };

    void Start()
    {
        animator = GetComponent<Animator>();
        if (animator == null)
        {
            Debug.LogError("Animator component not found on " + gameObject.name);
            // Disabling stops Unity callbacks, but public methods can still be called, hence the
            // null checks in each.
            enabled = false;
        }
    }

    // Plays a specific reaction animation and returns its length
    public float PlayReaction(string triggerToPlay)
    {
        // animator is also null before Start runs, so earlier calls return 0.
        if (animator == null) return 0f;
        
        if (string.IsNullOrEmpty(triggerToPlay))
        {
            Debug.LogWarning("PlayReaction called with empty trigger name.");
            return 0f;
        }

        Debug.Log(gameObject.name + " playing reaction animation trigger: " + triggerToPlay);
        animator.SetTrigger(triggerToPlay);

        // Keys must match the trigger names exactly and be kept in step with the clip lengths by
        // hand. An unknown trigger still fires but reports 0.
        if (reactionAnimationLengths.TryGetValue(triggerToPlay, out float delay))
        {
            return delay;
        }
        else
        {
            Debug.LogWarning("Animation length for trigger '" + triggerToPlay + "' not found in reactionAnimationLengths dictionary. Returning 0 delay.");
            return 0f;
        }
    }
    
    // Sets the IsSpeaking bool to true
    public void StartSpeaking()
    {
        if (animator != null)
        {
            // The name must match the Animator parameter exactly.
            animator.SetBool("IsSpeaking", true);
        }
    }

    // Sets the IsSpeaking bool to false, allowing return to idle state
    public void StopSpeaking()
    {
        if (animator != null)
        {
            animator.SetBool("IsSpeaking", false);
        }
    }
}
