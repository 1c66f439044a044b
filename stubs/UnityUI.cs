// Stand-in for UnityEngine.UI: graphics that take raycasts, and the selectables the scripts use
// (Button, Toggle, Slider, Scrollbar, ScrollRect). Nothing is drawn. Not Unity's code.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public bool raycastTarget = true;
        public Color color = Color.white;
        public Material material;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;
        public Color pressedColor;
        /// <summary>
        /// All three colours are white here, unlike Unity's default block, whose highlighted and
        /// pressed colours are light greys.
        /// </summary>
        public static ColorBlock defaultColorBlock => new ColorBlock { normalColor = Color.white, highlightedColor = Color.white, pressedColor = Color.white };
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
        public ColorBlock colors = ColorBlock.defaultColorBlock;

        /// <summary>Interactable unless it or a parent CanvasGroup says otherwise.</summary>
        public bool IsInteractable()
        {
            if (!interactable) return false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                foreach (CanvasGroup cg in t.GetComponents<CanvasGroup>()) if (cg.enabled && !cg.interactable) return false;
            }
            return true;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            // eventData is ignored, so any pointer button clicks, unlike Unity, which acts only on
            // the left button.
            if (IsActive() && IsInteractable()) onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        private bool m_bIsOn;

        public bool isOn
        {
            get { return m_bIsOn; }
            set
            {
                if (m_bIsOn == value) return;
                m_bIsOn = value;
                onValueChanged.Invoke(value);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // As in Button, which pointer button was pressed is not checked.
            if (IsActive() && IsInteractable()) isOn = !isOn;
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        public float minValue = 0f;
        public float maxValue = 1f;
        private float m_fValue;

        public float value
        {
            get { return m_fValue; }
            set
            {
                float f = Mathf.Clamp(value, minValue, maxValue);
                if (f == m_fValue) return;
                m_fValue = f;
                onValueChanged.Invoke(f);
            }
        }
    }

    public class Scrollbar : Selectable
    {
        public float value;
        public float size = 0.2f;
    }

    public class ScrollRect : UIBehaviour
    {
        public Vector2 normalizedPosition;
    }
}
