// Part of the stand-in for the Unity engine: UI components (UnityEngine.UI), EventTrigger and the SocialPlatforms namespace.
using System;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        private Material m_material;

        public Sprite sprite { get; set; }

        // Never null, like the engine's default UI material when none is set.
        public Material material
        {
            get
            {
                if (m_material == null) m_material = new Material();
                return m_material;
            }
            set { m_material = value; }
        }
    }

    public class Text : MaskableGraphic
    {
        private string m_text = "";

        public string text
        {
            get { return m_text; }
            set { m_text = value ?? ""; }
        }
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;

        public Animator animator { get { return GetComponent<Animator>(); } }
    }

    [RequireComponent(typeof(Image))]
    [RequireComponent(typeof(Animator))]
    public class Button : Selectable
    {
    }

    public class Toggle : Selectable
    {
        public bool isOn { get; set; }
    }

    public class InputField : Selectable
    {
        private string m_text = "";

        public string text
        {
            get { return m_text; }
            set { m_text = value ?? ""; }
        }
    }

    public class Slider : Selectable
    {
        private float m_minValue = 0f;
        private float m_maxValue = 1f;
        private float m_value = 0f;

        public RectTransform fillRect;

        public float minValue
        {
            get { return m_minValue; }
            set { m_minValue = value; m_value = Mathf.Clamp(m_value, m_minValue, m_maxValue); }
        }

        public float maxValue
        {
            get { return m_maxValue; }
            set { m_maxValue = value; m_value = Mathf.Clamp(m_value, m_minValue, m_maxValue); }
        }

        public float value
        {
            get { return m_value; }
            // Only the number changes: fillRect is left as it is, where Unity's slider moves the
            // fill's anchors to match the value.
            set { m_value = Mathf.Clamp(value, m_minValue, m_maxValue); }
        }
    }

    public class Scrollbar : Selectable
    {
        private float m_value = 0f;

        public float value
        {
            get { return m_value; }
            set { m_value = Mathf.Clamp01(value); }
        }
    }

    public class ScrollRect : MonoBehaviour
    {
        public RectTransform content;

        /// <summary>
        /// Only stored: the content does not move, unlike Unity's ScrollRect, which shifts it to
        /// the new position.
        /// </summary>
        public Vector2 normalizedPosition { get; set; }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventTrigger : MonoBehaviour
    {
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
    }
}
