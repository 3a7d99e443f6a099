// Stand-in for the Unity engine: the UI controls. They hold their state and raise their events (onClick,
// onValueChanged, onEndEdit); the engine loop's click and type commands drive them as a player's taps would.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        public bool interactable = true;

        /// <summary>
        /// The setter ignores its value and the getter reads the object's Image, unlike Unity,
        /// where this property gets and sets the selectable's target graphic.
        /// </summary>
        public Image image { get { return GetComponent<Image>(); } set { } }
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }
    }

    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] bool m_IsOn;
        [SerializeField] ToggleEvent m_OnValueChanged = new ToggleEvent();
        [SerializeField] ToggleGroup m_Group;

        public ToggleEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public ToggleGroup group { get { return m_Group; } set { m_Group = value; } }

        /// <summary>As Unity's: in a group, a toggle switched on switches the others off, and the last one on that the group
        /// does not allow off stays on (its event raised with true).</summary>
        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                if (m_Group != null && isActiveAndEnabled && (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff)))
                {
                    m_IsOn = true;
                    foreach (Toggle other in m_Group.Toggles()) if (other != this) other.isOn = false;
                }
                onValueChanged.Invoke(m_IsOn);
            }
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        public bool allowSwitchOff;

        /// <summary>The active toggles of this group, in the objects under its own.</summary>
        internal Toggle[] Toggles() { return Array.FindAll(GetComponentsInChildren<Toggle>(), t => t.group == this); }

        /// <summary>
        /// Only toggles on this object or under it that name this group count here, unlike Unity,
        /// where a group counts the toggles registered with it wherever they sit in the hierarchy.
        /// </summary>
        public bool AnyTogglesOn() { return Array.Exists(Toggles(), t => t.isOn); }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        public float minValue, maxValue = 1f;
        [SerializeField] float m_Value;
        [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

        public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public float value
        {
            get { return m_Value; }
            set
            {
                float clamped = Mathf.Clamp(value, minValue, maxValue);
                if (m_Value == clamped) return;
                m_Value = clamped;
                onValueChanged.Invoke(clamped);
            }
        }

        public float normalizedValue
        {
            get { return Mathf.Approximately(minValue, maxValue) ? 0f : Mathf.InverseLerp(minValue, maxValue, m_Value); }
            set { this.value = Mathf.Lerp(minValue, maxValue, value); }
        }
    }

    public class Scrollbar : Selectable
    {
        public float size = 0.2f;
        /// <summary>
        /// A plain field: setting it neither clamps it nor raises an event, unlike Unity's
        /// Scrollbar.value, which clamps to 0–1 and invokes onValueChanged.
        /// </summary>
        public float value;
    }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content;
        public bool horizontal = true;
        public Scrollbar horizontalScrollbar;
        public float horizontalNormalizedPosition;
    }

    public class InputField : Selectable
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] string m_Text = "";
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }

        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public string text
        {
            get { return m_Text; }
            set
            {
                value = value ?? "";
                if (m_Text == value) return;
                m_Text = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    /// <summary>
    /// These layout components lay nothing out, unlike Unity's, which size and place
    /// RectTransforms.
    /// </summary>
    public class LayoutElement : UIBehaviour { }

    public class ContentSizeFitter : UIBehaviour { }

    public abstract class LayoutGroup : UIBehaviour { }

    public class GridLayoutGroup : LayoutGroup
    {
        public int constraintCount = 2;
    }
}

namespace UnityStandIn
{
    internal static class StandInText
    {
        /// <summary>What a player reads on a UI part, for the engine loop's scene print.</summary>
        internal static string Of(UnityEngine.Component c)
        {
            switch (c)
            {
                case UnityEngine.UI.Text t: return "\"" + t.text.Replace("\n", "\\n") + "\"";
                case UnityEngine.UI.InputField f: return "input \"" + f.text + "\"";
                case UnityEngine.UI.Toggle g: return g.isOn ? "on" : "off";
                case UnityEngine.UI.Slider s: return "value " + s.value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                default: return null;
            }
        }
    }
}
