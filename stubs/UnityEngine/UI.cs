// Stand-in for Unity's UI (UGUI: Slider, Toggle, Button, Image, EventTrigger) and TextMeshPro's TMPro:
// each control holds its state and raises its event when a change reaches it; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Slider : MonoBehaviour
    {
        /// <summary>
        /// Plain fields: changing minValue or maxValue does not re-clamp the value, unlike Unity,
        /// whose setters do.
        /// </summary>
        public float minValue;
        public float maxValue = 1;
        public bool wholeNumbers;
        public SliderEvent onValueChanged;
        [SerializeField] private float m_Value;

        public float value
        {
            get { return m_Value; }
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (wholeNumbers) v = (float)Math.Round(v);
                if (v == m_Value) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }

        public class SliderEvent : UnityEvent<float> { }
    }

    public class Toggle : MonoBehaviour
    {
        public ToggleEvent onValueChanged;
        [SerializeField] private bool m_IsOn;

        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (value == m_IsOn) return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }

        public class ToggleEvent : UnityEvent<bool> { }
    }

    public class Button : MonoBehaviour
    {
        public UnityEvent onClick;
    }

    public class Image : MonoBehaviour
    {
        public Color color;
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData { }

    public enum EventTriggerType { PointerDown, PointerUp }

    public class EventTrigger : MonoBehaviour
    {
        public List<Entry> triggers;

        public void OnPointerDown(BaseEventData eventData) { Execute(EventTriggerType.PointerDown, eventData); }
        public void OnPointerUp(BaseEventData eventData) { Execute(EventTriggerType.PointerUp, eventData); }

        void Execute(EventTriggerType id, BaseEventData eventData)
        {
            foreach (var entry in triggers)
                if (entry.eventID == id) entry.callback.Invoke(eventData);
        }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID;
            public TriggerEvent callback = new TriggerEvent();
        }

        public class TriggerEvent : UnityEvent<BaseEventData> { }
    }
}

namespace TMPro
{
    using UnityEngine;

    public class TMP_FontAsset : ScriptableObject { }

    public class TMP_Text : MonoBehaviour
    {
        public string text;
        public TMP_FontAsset font;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : MonoBehaviour
    {
        /// <summary>
        /// A plain field: setting it raises no event, unlike TextMeshPro, whose setter raises
        /// onValueChanged.
        /// </summary>
        public string text;
        public bool isFocused;
        public SubmitEvent onEndEdit;

        public class SubmitEvent : UnityEvent<string> { }
    }

    public class TMP_Dropdown : MonoBehaviour
    {
        public List<OptionData> options;
        public DropdownEvent onValueChanged;
        [SerializeField] private int m_Value;

        public int value
        {
            get { return m_Value; }
            set
            {
                // No clamp to the option range here, unlike TextMeshPro, which clamps the value to
                // the options.
                if (value == m_Value) return;
                m_Value = value;
                onValueChanged.Invoke(value);
            }
        }

        public void ClearOptions() { options.Clear(); }

        [Serializable]
        public class OptionData
        {
            public string text;
        }

        public class DropdownEvent : UnityEvent<int> { }
    }
}
