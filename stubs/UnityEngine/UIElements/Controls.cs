// Stand-in for UI Toolkit's controls: TextElement, Label, Button (Clickable), Image, TemplateContainer, GroupBox,
// BaseField<T> and the fields (TextField, Toggle, DropdownField, Slider, DoubleField, FloatField, IntegerField),
// ProgressBar, Foldout, ScrollView/Scroller; value changes send ChangeEvent<T> as in Unity.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine.UIElements
{
    public interface INotifyValueChanged<T>
    {
        T value { get; set; }
        void SetValueWithoutNotify(T newValue);
    }

    public static class INotifyValueChangedExtensions
    {
        public static bool RegisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            if (control is CallbackEventHandler handler)
            {
                handler.RegisterCallback(callback);
                return true;
            }
            return false;
        }

        public static bool UnregisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            if (control is CallbackEventHandler handler)
            {
                handler.UnregisterCallback(callback);
                return true;
            }
            return false;
        }
    }

    public class TextElement : VisualElement
    {
        private string m_Text = string.Empty;

        public TextElement()
        {
            AddToClassList("unity-text-element");
        }

        public virtual string text
        {
            get => m_Text;
            set
            {
                if (m_Text != (value ?? string.Empty))
                {
                    m_Text = value ?? string.Empty;
                    MarkLayoutDirty();
                    NotifyBindingTargetChanged();
                }
            }
        }
    }

    public class Label : TextElement
    {
        public Label() : this(string.Empty)
        {
        }

        public Label(string text)
        {
            AddToClassList("unity-label");
            this.text = text;
        }
    }

    public class Image : VisualElement
    {
        public Texture image { get; set; }
    }

    public class TemplateContainer : VisualElement
    {
        public TemplateContainer() : this(null)
        {
        }

        public TemplateContainer(string templateId)
        {
            this.templateId = templateId;
        }

        public string templateId { get; }
    }

    public class GroupBox : VisualElement
    {
        public string text { get; set; }
    }

    /// <summary>Turns a press and a release over the element into a click (Button and Toggle use it).</summary>
    public class Clickable
    {
        private VisualElement m_Target;
        private bool m_Active;

        public event Action clicked;

        public Clickable(Action handler)
        {
            clicked = handler;
        }

        public VisualElement target
        {
            get => m_Target;
            internal set
            {
                m_Target = value;
                m_Target.RegisterCallback<PointerDownEvent>(OnPointerDown);
                m_Target.RegisterCallback<PointerUpEvent>(OnPointerUp);
            }
        }

        private void OnPointerDown(PointerDownEvent evt)
        {
            if (evt.button != (int)MouseButton.LeftMouse)
            {
                return;
            }
            m_Active = true;
            evt.StopImmediatePropagation();
        }

        private void OnPointerUp(PointerUpEvent evt)
        {
            if (!m_Active || evt.button != (int)MouseButton.LeftMouse)
            {
                return;
            }
            m_Active = false;
            Rect r = m_Target.worldBound;
            if (r.width <= 0 || r.height <= 0 || r.Contains((Vector2)evt.position))
            {
                clicked?.Invoke();
            }
            evt.StopPropagation();
        }
    }

    public class Button : TextElement
    {
        private Clickable m_Clickable;

        public Button() : this(null)
        {
        }

        public Button(Action clickEvent)
        {
            AddToClassList("unity-button");
            focusable = true;
            clickable = new Clickable(clickEvent);
        }

        public Clickable clickable
        {
            get => m_Clickable;
            set
            {
                m_Clickable = value;
                m_Clickable.target = this;
            }
        }

        public event Action clicked
        {
            add => m_Clickable.clicked += value;
            remove => m_Clickable.clicked -= value;
        }
    }

    /// <summary>A labelled control holding a value; setting value sends ChangeEvent&lt;T&gt; when it changes.</summary>
    /// <summary>What the host reads and types into a field.</summary>
    internal interface IHostField
    {
        string ValueText { get; }
        void SetValueFromText(string text);
    }

    public abstract class BaseField<TValueType> : VisualElement, INotifyValueChanged<TValueType>, IHostField
    {
        public static readonly string ussClassName = "unity-base-field";
        public static readonly string labelUssClassName = ussClassName + "__label";
        public static readonly string mixedValuesUssClassName = ussClassName + "__mixed-values";

        protected TValueType m_Value;

        protected BaseField(string label)
        {
            AddToClassList(ussClassName);
            focusable = true;
            labelElement = new Label();
            labelElement.AddToClassList(labelUssClassName);
            this.label = label;
            hierarchy.Add(labelElement);
        }

        public Label labelElement { get; }

        public string label
        {
            get => labelElement.text;
            set
            {
                labelElement.text = value;
                labelElement.style.display = string.IsNullOrEmpty(value) ? DisplayStyle.None : DisplayStyle.Flex;
            }
        }

        public bool showMixedValue { get; set; }

        public virtual TValueType value
        {
            get => m_Value;
            set
            {
                if (EqualityComparer<TValueType>.Default.Equals(m_Value, value))
                {
                    return;
                }
                TValueType previous = m_Value;
                SetValueWithoutNotify(value);
                if (panel != null)
                {
                    using (ChangeEvent<TValueType> evt = ChangeEvent<TValueType>.GetPooled(previous, m_Value))
                    {
                        evt.target = this;
                        SendEvent(evt);
                    }
                }
                NotifyBindingTargetChanged();
            }
        }

        public virtual void SetValueWithoutNotify(TValueType newValue)
        {
            m_Value = newValue;
            MarkLayoutDirty();
        }

        string IHostField.ValueText => ValueText;

        void IHostField.SetValueFromText(string text) => SetValueFromText(text);

        /// <summary>The value as the host shows it (dump).</summary>
        internal virtual string ValueText => Convert.ToString(m_Value, CultureInfo.InvariantCulture);

        /// <summary>Sets the value from text, as the host's "set" command types it.</summary>
        internal virtual void SetValueFromText(string text) =>
            value = (TValueType)Convert.ChangeType(text, typeof(TValueType), CultureInfo.InvariantCulture);
    }

    public class TextField : BaseField<string>
    {
        public TextField() : this(null)
        {
        }

        public TextField(string label) : base(label)
        {
            AddToClassList("unity-text-field");
            m_Value = string.Empty;
        }

        public string text
        {
            get => value;
            set => this.value = value;
        }

        public bool isReadOnly { get; set; }

        public override void SetValueWithoutNotify(string newValue) => base.SetValueWithoutNotify(newValue ?? string.Empty);

        internal override void SetValueFromText(string text) => value = text;
    }

    public class Toggle : BaseField<bool>
    {
        private readonly Label m_TextElement = new Label();

        public Toggle() : this(null)
        {
        }

        public Toggle(string label) : base(label)
        {
            AddToClassList("unity-toggle");
            m_TextElement.AddToClassList("unity-toggle__text");
            m_TextElement.style.display = DisplayStyle.None;
            hierarchy.Add(m_TextElement);
            new Clickable(() => value = !value).target = this;
        }

        public string text
        {
            get => m_TextElement.text;
            set
            {
                m_TextElement.text = value;
                m_TextElement.style.display = string.IsNullOrEmpty(value) ? DisplayStyle.None : DisplayStyle.Flex;
            }
        }

        public override void SetValueWithoutNotify(bool value) => base.SetValueWithoutNotify(value);

        internal override void SetValueFromText(string text) => value = bool.Parse(text);
    }

    public class DropdownField : BaseField<string>
    {
        private List<string> m_Choices = new List<string>();

        public DropdownField() : this(null)
        {
        }

        public DropdownField(string label) : base(label)
        {
            AddToClassList("unity-base-popup-field");
        }

        public DropdownField(List<string> choices, int defaultIndex) : this(null, choices, defaultIndex)
        {
        }

        /// <summary>
        /// A click is also reported when the element has no width or height, so a press and release
        /// count even without layout; Unity only clicks when the pointer is released over the
        /// element.
        /// </summary>
        public DropdownField(string label, List<string> choices, int defaultIndex) : this(label)
        {
            this.choices = choices;
            index = defaultIndex;
        }

        public List<string> choices
        {
            get => m_Choices;
            set => m_Choices = value ?? throw new ArgumentNullException(nameof(value));
        }

        /// <summary>The position of the value among the choices (-1 if none); setting it sets the value.</summary>
        public int index
        {
            get => m_Choices.IndexOf(m_Value);
            set
            {
                if (value != index)
                {
                    this.value = value >= 0 && value < m_Choices.Count ? m_Choices[value] : null;
                }
            }
        }

        public string text => m_Value;

        internal override void SetValueFromText(string text)
        {
            if (!m_Choices.Contains(text))
            {
                throw new ArgumentException($"'{text}' is not one of the choices: {string.Join(", ", m_Choices)}");
            }
            value = text;
        }
    }

    public abstract class BaseSlider<TValueType> : BaseField<TValueType> where TValueType : IComparable<TValueType>
    {
        private TValueType m_LowValue;
        private TValueType m_HighValue;

        protected BaseSlider(string label, TValueType start, TValueType end) : base(label)
        {
            AddToClassList("unity-base-slider");
            m_LowValue = start;
            m_HighValue = end;
        }

        public TValueType lowValue
        {
            get => m_LowValue;
            set
            {
                m_LowValue = value;
                SetValueWithoutNotify(m_Value);
            }
        }

        public TValueType highValue
        {
            get => m_HighValue;
            set
            {
                m_HighValue = value;
                SetValueWithoutNotify(m_Value);
            }
        }

        public override TValueType value
        {
            get => base.value;
            set => base.value = Clamp(value);
        }

        public override void SetValueWithoutNotify(TValueType newValue) => base.SetValueWithoutNotify(Clamp(newValue));

        private TValueType Clamp(TValueType v)
        {
            bool reversed = m_LowValue.CompareTo(m_HighValue) > 0;
            TValueType min = reversed ? m_HighValue : m_LowValue, max = reversed ? m_LowValue : m_HighValue;
            return v.CompareTo(min) < 0 ? min : v.CompareTo(max) > 0 ? max : v;
        }
    }

    public class Slider : BaseSlider<float>
    {
        public Slider() : this(null)
        {
        }

        public Slider(string label, float start = 0f, float end = 10f) : base(label, start, end)
        {
            AddToClassList("unity-slider");
        }

        public Slider(float start, float end) : this(null, start, end)
        {
        }
    }

    /// <summary>A numeric field: the value shown through formatString.</summary>
    public abstract class TextValueField<TValueType> : BaseField<TValueType> where TValueType : IFormattable
    {
        protected TextValueField(string label) : base(label)
        {
        }

        /// <summary>
        /// A null formatString falls back to the general format of ToString in ValueText.
        /// </summary>
        public string formatString { get; set; }

        public string text => ValueText;

        internal override string ValueText => m_Value.ToString(formatString, CultureInfo.InvariantCulture);
    }

    public class DoubleField : TextValueField<double>
    {
        public DoubleField() : this(null)
        {
        }

        public DoubleField(string label) : base(label)
        {
            AddToClassList("unity-double-field");
        }
    }

    public class FloatField : TextValueField<float>
    {
        public FloatField() : this(null)
        {
        }

        public FloatField(string label) : base(label)
        {
            AddToClassList("unity-float-field");
        }
    }

    public class IntegerField : TextValueField<int>
    {
        public IntegerField() : this(null)
        {
        }

        public IntegerField(string label) : base(label)
        {
            AddToClassList("unity-integer-field");
        }
    }

    public class ProgressBar : VisualElement, INotifyValueChanged<float>
    {
        private readonly Label m_Title = new Label();
        private float m_Value;

        public ProgressBar()
        {
            AddToClassList("unity-progress-bar");
            m_Title.AddToClassList("unity-progress-bar__title");
            hierarchy.Add(m_Title);
        }

        public string title
        {
            get => m_Title.text;
            set => m_Title.text = value;
        }

        public float lowValue { get; set; }
        public float highValue { get; set; } = 100f;

        /// <summary>
        /// The value is only stored and a change event sent. No fill element is sized between
        /// lowValue and highValue as in Unity's bar, and neither bound limits the value here.
        /// </summary>
        public float value
        {
            get => m_Value;
            set
            {
                if (m_Value == value)
                {
                    return;
                }
                float previous = m_Value;
                SetValueWithoutNotify(value);
                if (panel != null)
                {
                    using (ChangeEvent<float> evt = ChangeEvent<float>.GetPooled(previous, value))
                    {
                        evt.target = this;
                        SendEvent(evt);
                    }
                }
                NotifyBindingTargetChanged();
            }
        }

        public void SetValueWithoutNotify(float newValue) => m_Value = newValue;
    }

    /// <summary>A toggle header (value = expanded) over a content container shown only while expanded.</summary>
    public class Foldout : BaseField<bool>
    {
        private readonly Toggle m_Toggle = new Toggle();
        private readonly VisualElement m_Container = new VisualElement { name = "unity-content" };

        public Foldout() : base(null)
        {
            AddToClassList("unity-foldout");
            m_Toggle.AddToClassList("unity-foldout__toggle");
            m_Toggle.RegisterValueChangedCallback(evt =>
            {
                value = m_Toggle.value;
                evt.StopPropagation();
            });
            m_Container.AddToClassList("unity-foldout__content");
            hierarchy.Add(m_Toggle);
            hierarchy.Add(m_Container);
            SetValueWithoutNotify(true);
        }

        public override VisualElement contentContainer => m_Container;

        public Toggle toggle => m_Toggle;

        public string text
        {
            get => m_Toggle.text;
            set => m_Toggle.text = value;
        }

        public override void SetValueWithoutNotify(bool newValue)
        {
            base.SetValueWithoutNotify(newValue);
            m_Toggle.SetValueWithoutNotify(newValue);
            m_Container.style.display = newValue ? DisplayStyle.Flex : DisplayStyle.None;
        }
    }

    public class Scroller : VisualElement
    {
        private float m_Value;

        internal Func<float> m_High = () => 0f;

        public event Action<float> valueChanged;

        public float lowValue { get; set; }

        public float highValue
        {
            get => m_High();
            set => m_High = () => value;
        }

        public float value
        {
            get => m_Value;
            set
            {
                float v = Mathf.Clamp(value, lowValue, Mathf.Max(lowValue, highValue));
                if (v != m_Value)
                {
                    m_Value = v;
                    valueChanged?.Invoke(v);
                }
            }
        }
    }

    public enum ScrollViewMode
    {
        Vertical,
        Horizontal,
        VerticalAndHorizontal
    }

    public class ScrollView : VisualElement
    {
        private readonly VisualElement m_Viewport = new VisualElement { name = "unity-content-viewport" };
        private readonly VisualElement m_Content = new VisualElement { name = "unity-content-container" };

        public ScrollView() : this(ScrollViewMode.Vertical)
        {
        }

        public ScrollView(ScrollViewMode scrollViewMode)
        {
            mode = scrollViewMode;
            AddToClassList("unity-scroll-view");
            m_Viewport.AddToClassList("unity-scroll-view__content-viewport");
            m_Content.AddToClassList("unity-scroll-view__content-container");
            m_Viewport.style.flexGrow = 1;
            m_Viewport.hierarchy.Add(m_Content);
            hierarchy.Add(m_Viewport);
            verticalScroller = new Scroller { m_High = () => Mathf.Max(0f, m_Content.layout.height - m_Viewport.layout.height) };
            horizontalScroller = new Scroller { m_High = () => Mathf.Max(0f, m_Content.layout.width - m_Viewport.layout.width) };
            verticalScroller.AddToClassList("unity-scroller--vertical");
            horizontalScroller.AddToClassList("unity-scroller--horizontal");
            verticalScroller.style.display = DisplayStyle.None;
            // Both scrollers stay hidden whatever the content size, unlike Unity, where by default
            // a scroller shows once the content overflows the viewport.
            horizontalScroller.style.display = DisplayStyle.None;
            hierarchy.Add(verticalScroller);
            hierarchy.Add(horizontalScroller);
        }

        /// <summary>
        /// The mode is only stored here and changes neither the content layout nor which scrollers
        /// apply, as it does in Unity.
        /// </summary>
        public ScrollViewMode mode { get; set; }
        public override VisualElement contentContainer => m_Content;
        public Scroller verticalScroller { get; }
        public Scroller horizontalScroller { get; }
    }
}
