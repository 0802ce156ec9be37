// Stand-in for Unity's UI (UnityEngine.UI), audio mixer (UnityEngine.Audio) and TextMeshPro
// (TMPro) packages: only the members that the scripts call. Nothing is drawn.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public class ButtonClickedEvent : UnityEvent
        {
        }
    }

    public class Image : MonoBehaviour
    {
        public Sprite sprite;
    }

    public class RawImage : MonoBehaviour
    {
        private static Material sharedDefault;
        private Material assigned;

        public Texture2D texture;

        public Material defaultMaterial => sharedDefault ??= new Material(Shader.Find("UI/Default"));

        /// <summary>
        /// The default material until another is assigned.
        /// </summary>
        public Material material
        {
            get => assigned ?? defaultMaterial;
            set => assigned = value;
        }
    }

    public class ScrollRect : MonoBehaviour
    {
        private Vector2 position;

        public RectTransform content;
        public RectTransform viewport;
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();

        /// <summary>
        /// Setting it raises onValueChanged.
        /// </summary>
        public Vector2 normalizedPosition
        {
            get => position;
            set
            {
                position = value;
                // Raised at once on every set, even with the same value, and no content moves.
                // Unity's ScrollRect raises it later, in LateUpdate, and only when the position
                // changed.
                onValueChanged.Invoke(value);
            }
        }

        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }
    }

    public class ContentSizeFitter : MonoBehaviour
    {
        public FitMode verticalFit;

        public enum FitMode
        {
            Unconstrained,
            PreferredSize
        }
    }

    public class VerticalLayoutGroup : MonoBehaviour
    {
        public float spacing;
        public TextAnchor childAlignment;
        public bool childForceExpandWidth;
        public bool childForceExpandHeight;
        public bool childControlWidth;
        public bool childControlHeight;
    }
}

namespace UnityEngine.Audio
{
    /// <summary>
    /// Keeps the values set by name.
    /// </summary>
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> values = new Dictionary<string, float>();

        /// <summary>
        /// Any name is accepted and kept; Unity's mixer returns false for a parameter that is not
        /// exposed.
        /// </summary>
        public bool SetFloat(string name, float value)
        {
            values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer;
    }
}

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        public string text;
        public TMP_FontAsset font;
    }

    public class TMP_FontAsset : ScriptableObject
    {
    }
}
