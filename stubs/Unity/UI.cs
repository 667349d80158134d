// Stand-in for the Unity engine's UI packages: UnityEvent, uGUI (Button, Slider, ScrollRect,
// CanvasGroup), TextMeshPro (texts laid out in fixed-size glyphs, dropdown, input field), and the
// Camera, Cursor, Texture2D and Gizmos the scripts touch. Nothing is drawn: the stand-in keeps the
// state a person would see, which the player prints with `show`.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        internal readonly List<UnityAction> persistent = new List<UnityAction>();
        private readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke()
        {
            foreach (UnityAction call in persistent.Concat(listeners).ToArray()) call();
        }
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in listeners.ToArray()) call(arg0);
        }
    }
}

namespace UnityEditor.Events
{
    /// <summary>How a scene file's persistent listeners are wired: they survive RemoveAllListeners.</summary>
    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call) => unityEvent.persistent.Add(call);
    }
}

namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public class Texture2D : Object
    {
        /// <summary>
        /// Width and height are settable fields fixed at 32 by default here, whereas Unity's
        /// Texture2D exposes them as read-only values taken from the loaded image.
        /// </summary>
        public int width = 32;
        public int height = 32;
    }

    public enum CursorMode { Auto, ForceSoftware }
    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
        /// <summary>The texture the device shows now (null: the system cursor).</summary>
        public static Texture2D currentTexture { get; private set; }

        /// <summary>
        /// The hotspot and cursor mode are ignored here; Unity uses the hotspot to offset the click
        /// point within the texture.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) => currentTexture = texture;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        /// <summary>
        /// Width and height are fixed at 1920 by 1080 in this stub, whereas Unity reports the
        /// camera's actual render target size in pixels, so screen positions from
        /// WorldToScreenPoint assume that resolution.
        /// </summary>
        public int pixelWidth => 1920;
        public int pixelHeight => 1080;

        public static Camera main => Engine.LiveComponents<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera");

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float half = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
            float depth = Math.Abs(local.z) < 1e-5f ? 1e-5f : local.z;
            float aspect = (float)pixelWidth / pixelHeight;
            return new Vector3((local.x / (depth * half * aspect) + 1f) / 2f * pixelWidth, (local.y / (depth * half) + 1f) / 2f * pixelHeight, local.z);
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        /// <summary>
        /// Gizmo calls do nothing in this stub, while Unity draws them in the Scene view.
        /// </summary>
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
    }
}

namespace UnityEngine.UI
{
    public class Selectable : Behaviour
    {
        public bool interactable { get; set; } = true;

        public bool IsInteractable() => interactable && GetComponentsInParent<CanvasGroup>().All(g => g.interactable);
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        private float valueField;
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;
        public SliderEvent onValueChanged { get; } = new SliderEvent();

        public float value
        {
            get => valueField;
            set
            {
                float clamped = Mathf.Clamp(value, minValue, maxValue);
                if (clamped == valueField) return;
                valueField = clamped;
                onValueChanged.Invoke(clamped);
            }
        }
    }

    public class ScrollRect : Behaviour
    {
        public float verticalNormalizedPosition { get; set; }
    }
}

namespace TMPro
{
    public struct TMP_Vertex
    {
        public Vector3 position;
    }

    public struct TMP_CharacterInfo
    {
        public TMP_Vertex vertex_TL;
        public TMP_Vertex vertex_BL;
    }

    public class TMP_TextInfo
    {
        public int characterCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
    }

    public class TMP_Text : Behaviour
    {
        public string text { get; set; } = "";
        public float fontSize { get; set; } = 36f;
        public TMP_TextInfo textInfo { get; } = new TMP_TextInfo();
        public RectTransform rectTransform => transform as RectTransform;

        /// <summary>Lays the text out in glyphs half the font size wide and one line height tall, wrapping words at the rect's width.</summary>
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            string content = text ?? "";
            float glyph = fontSize * 0.5f, lineHeight = fontSize * 1.2f;
            float width = rectTransform != null ? rectTransform.sizeDelta.x : float.MaxValue;
            var chars = new TMP_CharacterInfo[content.Length];
            int line = 0;
            float x = 0f;
            for (int i = 0; i < content.Length; i++)
            {
                char c = content[i];
                if (c == '\n') { line++; x = 0f; }
                else
                {
                    if (c != ' ' && x > 0f && (i == 0 || content[i - 1] == ' '))
                    {
                        int wordEnd = content.IndexOfAny(new[] { ' ', '\n' }, i);
                        int wordLength = (wordEnd < 0 ? content.Length : wordEnd) - i;
                        if (x + wordLength * glyph > width) { line++; x = 0f; }
                    }
                    x += glyph;
                }
                chars[i] = new TMP_CharacterInfo
                {
                    vertex_TL = new TMP_Vertex { position = new Vector3(x - glyph, -line * lineHeight, 0f) },
                    vertex_BL = new TMP_Vertex { position = new Vector3(x - glyph, -line * lineHeight - fontSize, 0f) }
                };
            }
            textInfo.characterInfo = chars;
            // Every char of the raw string, including markup, gets an entry here, unlike
            // TextMeshPro, which parses rich-text tags out before counting characters.
            textInfo.characterCount = chars.Length;
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : UnityEngine.UI.Selectable
    {
        public string text { get; set; } = "";
    }

    public class TMP_Dropdown : UnityEngine.UI.Selectable
    {
        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }

        private int valueField;
        public List<OptionData> options { get; } = new List<OptionData>();

        public int value
        {
            get => valueField;
            set => valueField = Math.Max(0, Math.Min(value, options.Count - 1));
        }

        public void ClearOptions()
        {
            options.Clear();
            valueField = 0;
        }

        public void AddOptions(List<string> labels) => options.AddRange(labels.Select(l => new OptionData(l)));
    }
}
