using System.Collections;
using TMPro;
using UnityEngine;

namespace SpeechBubble
{
    /// <summary>
    /// A thought/speech bubble showing one line of text: it fades in, holds, fades out and removes itself.
    /// </summary>
    [RequireComponent(typeof(CanvasGroup))]
    public class SpeechBubble_TMP : MonoBehaviour
    {
        [Header("References")]
        [Tooltip("The TextMeshPro text inside the bubble.")]
        public TMP_Text dialogueText;

        [Tooltip("The visual shape of this bubble.")]
        public SpeechBubbleType bubbleType = SpeechBubbleType.Think;

        /// <summary>Puts the given line on the bubble's text.</summary>
        public void setDialogueText(string text)
        {
            if (dialogueText == null)
            {
                dialogueText = GetComponentInChildren<TMP_Text>();
            }
            if (dialogueText != null)
            {
                dialogueText.text = text;
            }
        }

        /// <summary>Fades the bubble in, holds it, fades it out, then destroys it.</summary>
        public IEnumerator AnimateLifecycle(float fadeIn, float hold, float fadeOut)
        {
            CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
            canvasGroup.alpha = 0f;
            yield return Fade(canvasGroup, 0f, 1f, fadeIn);
            yield return new WaitForSeconds(hold);
            yield return Fade(canvasGroup, 1f, 0f, fadeOut);
            Destroy(gameObject);
        }

        private IEnumerator Fade(CanvasGroup canvasGroup, float from, float to, float duration)
        {
            float timer = 0f;
            while (timer < duration)
            {
                timer += Time.deltaTime;
                canvasGroup.alpha = Mathf.Lerp(from, to, timer / duration);
                yield return null;
            }
            canvasGroup.alpha = to;
        }
    }
}
