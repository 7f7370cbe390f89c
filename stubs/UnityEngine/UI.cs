// Stand-in for Unity's UI (UnityEngine.Events: UnityEvent; UnityEngine.UI: Graphic, Image, Button, InputField, Toggle,
// Slider, LayoutElement) and for TextMesh Pro (TMPro: TextMeshProUGUI). Nothing is drawn; the start program prints it.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public class UnityEventBase
    {
    }

    public class UnityEvent : UnityEventBase
    {
        private readonly List<Action> listeners = new List<Action>();

        public void AddListener(Action listener) => listeners.Add(listener);
        public void Invoke() => new List<Action>(listeners).ForEach(l => l());
    }

    public class UnityEvent<T> : UnityEventBase
    {
        private readonly List<Action<T>> listeners = new List<Action<T>>();

        public void AddListener(Action<T> listener) => listeners.Add(listener);
        public void Invoke(T value) => new List<Action<T>>(listeners).ForEach(l => l(value));
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
        /// <summary>
        /// The value is stored as given, unlike Unity, which clamps fillAmount to 0 to 1.
        /// </summary>
        public float fillAmount { get; set; } = 1f;
    }

    public class Button : Behaviour
    {
        public UnityEvent onClick { get; } = new UnityEvent();
    }

    public class InputField : Behaviour
    {
        public string text { get; set; } = "";
        public UnityEvent<string> onEndEdit { get; } = new UnityEvent<string>();
    }

    public class Toggle : Behaviour
    {
        private bool on;

        public UnityEvent<bool> onValueChanged { get; } = new UnityEvent<bool>();

        public bool isOn
        {
            get => on;
            set
            {
                if (on != value)
                {
                    on = value;
                    onValueChanged.Invoke(value);
                }
            }
        }
    }

    public class Slider : Behaviour
    {
        private float current;

        /// <summary>
        /// Changing minValue or maxValue leaves the current value as it is, unlike Unity's Slider,
        /// which clamps it again to the new range.
        /// </summary>
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;
        public UnityEvent<float> onValueChanged { get; } = new UnityEvent<float>();

        public float value
        {
            get => current;
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (v != current)
                {
                    current = v;
                    onValueChanged.Invoke(v);
                }
            }
        }
    }

    public class LayoutElement : Behaviour
    {
        public float preferredWidth { get; set; }
        public float preferredHeight { get; set; }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        public string text { get; set; } = "";
    }
}
