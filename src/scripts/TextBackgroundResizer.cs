/*
 * Each LateUpdate, while AdjustCanvasSizeToLines is set, sets the background panel's height to fit
 * the rendered text and gives the text's RectTransform the same size.
 */
using UnityEngine;
using TMPro;

public class TextBackgroundResizer : MonoBehaviour
{
    public RectTransform BGPanel;
    public TMP_Text TextComponent;
    public bool AdjustCanvasSizeToLines;

    void Start()
    {
    }

    private void LateUpdate()
    {
        if (AdjustCanvasSizeToLines)
        {
            UpdateBackgroundPanel();
        }
    }

    void UpdateBackgroundPanel()
    {
        if (BGPanel)
        {
            // Forces a mesh rebuild now so that textInfo reflects text changed this frame. The
            // height is the vertical span from the first character's top to the last character's
            // bottom, plus 80 padding: a top of 20 and a bottom of -100 give 200, and empty text
            // gives 80.
            TextComponent.ForceMeshUpdate(true, true);
            var textInfo = TextComponent.textInfo;

            float textHeight = 80;
            if (textInfo.characterCount > 0)
            {
                var topTextLine = textInfo.characterInfo[0].vertex_TL.position.y;
                var bottomTextLine = textInfo.characterInfo[textInfo.characterCount - 1].vertex_BL.position.y;
                textHeight = Mathf.Abs(bottomTextLine - topTextLine) + 80;

            }
            Vector2 sizeData = BGPanel.sizeDelta;
            sizeData.y = textHeight;
            BGPanel.sizeDelta = sizeData;
            
            if(AdjustCanvasSizeToLines)
            {
                TextComponent.rectTransform.sizeDelta = sizeData;

            }

        }
    }
}
