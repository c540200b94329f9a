// Stand-in for UI Toolkit's inline style: IStyle with stored values, the Style* value types, Length, the style enums,
// resolvedStyle, and the parser for inline UXML "style" text (e.g. "display: none; width: 50%").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace UnityEngine.UIElements
{
    public enum StyleKeyword
    {
        Undefined = 0,
        Null,
        Auto,
        None,
        Initial
    }

    public enum LengthUnit
    {
        Pixel = 0,
        Percent = 1
    }

    public enum DisplayStyle
    {
        Flex = 0,
        None = 1
    }

    public enum Visibility
    {
        Visible = 0,
        Hidden = 1
    }

    public enum Position
    {
        Relative = 0,
        Absolute = 1
    }

    public enum FlexDirection
    {
        Column = 0,
        ColumnReverse = 1,
        Row = 2,
        RowReverse = 3
    }

    public enum Wrap
    {
        NoWrap = 0,
        Wrap = 1,
        WrapReverse = 2
    }

    public enum PickingMode
    {
        Position = 0,
        Ignore = 1
    }

    public struct Length : IEquatable<Length>
    {
        public float value { get; set; }
        public LengthUnit unit { get; set; }
        internal bool m_Auto;

        public Length(float value) : this(value, LengthUnit.Pixel)
        {
        }

        public Length(float value, LengthUnit unit)
        {
            this.value = value;
            this.unit = unit;
            m_Auto = false;
        }

        public static Length Percent(float value) => new Length(value, LengthUnit.Percent);

        public static Length Auto() => new Length { m_Auto = true };

        public bool IsAuto() => m_Auto;

        public static implicit operator Length(float value) => new Length(value, LengthUnit.Pixel);

        public static bool operator ==(Length a, Length b) => a.value == b.value && a.unit == b.unit && a.m_Auto == b.m_Auto;
        public static bool operator !=(Length a, Length b) => !(a == b);
        public bool Equals(Length other) => this == other;
        public override bool Equals(object obj) => obj is Length l && this == l;
        public override int GetHashCode() => value.GetHashCode() ^ (int)unit;

        public override string ToString() =>
            m_Auto ? "auto" : value.ToString(CultureInfo.InvariantCulture) + (unit == LengthUnit.Percent ? "%" : "px");

        /// <summary>The length in pixels against a parent size (percent), or null for auto.</summary>
        internal float? Resolve(float parentSize) => m_Auto ? (float?)null : unit == LengthUnit.Percent ? parentSize * value / 100f : value;
    }

    public struct StyleLength : IEquatable<StyleLength>
    {
        private Length m_Value;

        public Length value
        {
            get => keyword == StyleKeyword.Auto ? Length.Auto() : m_Value;
            set => m_Value = value;
        }

        public StyleKeyword keyword { get; set; }

        public StyleLength(float v) : this(new Length(v))
        {
        }

        public StyleLength(Length v)
        {
            m_Value = v;
            keyword = v.IsAuto() ? StyleKeyword.Auto : StyleKeyword.Undefined;
            m_Set = true;
        }

        public StyleLength(StyleKeyword keyword)
        {
            m_Value = default;
            this.keyword = keyword;
            m_Set = keyword != StyleKeyword.Undefined;
        }

        internal bool m_Set;

        /// <summary>Whether the inline style holds a value (a length or a keyword other than Null).</summary>
        internal bool IsSet => m_Set && keyword != StyleKeyword.Null;

        public static implicit operator StyleLength(float v) => new StyleLength(v);
        public static implicit operator StyleLength(Length v) => new StyleLength(v);
        public static implicit operator StyleLength(StyleKeyword k) => new StyleLength(k);

        public static bool operator ==(StyleLength a, StyleLength b) => a.keyword == b.keyword && a.m_Value == b.m_Value;
        public static bool operator !=(StyleLength a, StyleLength b) => !(a == b);
        public bool Equals(StyleLength other) => this == other;
        public override bool Equals(object obj) => obj is StyleLength s && this == s;
        public override int GetHashCode() => m_Value.GetHashCode() ^ (int)keyword;
        public override string ToString() => keyword != StyleKeyword.Undefined ? keyword.ToString() : m_Value.ToString();
    }

    public struct StyleFloat : IEquatable<StyleFloat>
    {
        public float value { get; set; }
        public StyleKeyword keyword { get; set; }
        internal bool m_Set;

        public StyleFloat(float v)
        {
            value = v;
            keyword = StyleKeyword.Undefined;
            m_Set = true;
        }

        public StyleFloat(StyleKeyword keyword)
        {
            value = 0;
            this.keyword = keyword;
            m_Set = keyword != StyleKeyword.Undefined;
        }

        internal bool IsSet => m_Set && keyword == StyleKeyword.Undefined;

        public static implicit operator StyleFloat(float v) => new StyleFloat(v);
        public static implicit operator StyleFloat(StyleKeyword k) => new StyleFloat(k);
        public static bool operator ==(StyleFloat a, StyleFloat b) => a.keyword == b.keyword && a.value == b.value;
        public static bool operator !=(StyleFloat a, StyleFloat b) => !(a == b);
        public bool Equals(StyleFloat other) => this == other;
        public override bool Equals(object obj) => obj is StyleFloat s && this == s;
        public override int GetHashCode() => value.GetHashCode() ^ (int)keyword;
        public override string ToString() => keyword != StyleKeyword.Undefined ? keyword.ToString() : value.ToString(CultureInfo.InvariantCulture);
    }

    public struct StyleColor : IEquatable<StyleColor>
    {
        public Color value { get; set; }
        public StyleKeyword keyword { get; set; }
        internal bool m_Set;

        public StyleColor(Color v)
        {
            value = v;
            keyword = StyleKeyword.Undefined;
            m_Set = true;
        }

        public StyleColor(StyleKeyword keyword)
        {
            value = default;
            this.keyword = keyword;
            m_Set = keyword != StyleKeyword.Undefined;
        }

        internal bool IsSet => m_Set && keyword == StyleKeyword.Undefined;

        public static implicit operator StyleColor(Color v) => new StyleColor(v);
        public static implicit operator StyleColor(StyleKeyword k) => new StyleColor(k);
        public static bool operator ==(StyleColor a, StyleColor b) => a.keyword == b.keyword && a.value == b.value;
        public static bool operator !=(StyleColor a, StyleColor b) => !(a == b);
        public bool Equals(StyleColor other) => this == other;
        public override bool Equals(object obj) => obj is StyleColor s && this == s;
        public override int GetHashCode() => value.GetHashCode() ^ (int)keyword;
        public override string ToString() => keyword != StyleKeyword.Undefined ? keyword.ToString() : value.ToString();
    }

    public struct StyleEnum<T> : IEquatable<StyleEnum<T>> where T : struct, IConvertible
    {
        public T value { get; set; }
        public StyleKeyword keyword { get; set; }
        internal bool m_Set;

        public StyleEnum(T v)
        {
            value = v;
            keyword = StyleKeyword.Undefined;
            m_Set = true;
        }

        public StyleEnum(StyleKeyword keyword)
        {
            value = default;
            this.keyword = keyword;
            m_Set = keyword != StyleKeyword.Undefined;
        }

        internal bool IsSet => m_Set && keyword == StyleKeyword.Undefined;

        public static implicit operator StyleEnum<T>(T v) => new StyleEnum<T>(v);
        public static implicit operator StyleEnum<T>(StyleKeyword k) => new StyleEnum<T>(k);
        public static bool operator ==(StyleEnum<T> a, StyleEnum<T> b) => a.keyword == b.keyword && a.value.Equals(b.value);
        public static bool operator !=(StyleEnum<T> a, StyleEnum<T> b) => !(a == b);
        public bool Equals(StyleEnum<T> other) => this == other;
        public override bool Equals(object obj) => obj is StyleEnum<T> s && this == s;
        public override int GetHashCode() => value.GetHashCode() ^ (int)keyword;
        public override string ToString() => keyword != StyleKeyword.Undefined ? keyword.ToString() : value.ToString();
    }

    public struct Background
    {
        /// <summary>
        /// Only a texture is kept here. Unity's Background can also hold a sprite, a render texture
        /// or a vector image.
        /// </summary>
        public Texture2D texture { get; set; }

        public static Background FromTexture2D(Texture2D t) => new Background { texture = t };
    }

    public struct StyleBackground
    {
        public Background value { get; set; }
        public StyleKeyword keyword { get; set; }

        public StyleBackground(Texture2D v)
        {
            value = Background.FromTexture2D(v);
            keyword = StyleKeyword.Undefined;
        }

        public StyleBackground(Background v)
        {
            value = v;
            keyword = StyleKeyword.Undefined;
        }

        public StyleBackground(StyleKeyword keyword)
        {
            value = default;
            this.keyword = keyword;
        }

        public static implicit operator StyleBackground(Background v) => new StyleBackground(v);
        public static implicit operator StyleBackground(Texture2D v) => new StyleBackground(v);
        public static implicit operator StyleBackground(StyleKeyword k) => new StyleBackground(k);
    }

    public struct Angle
    {
        /// <summary>
        /// Holds degrees only. Unity's Angle also carries a unit (degree, gradian, radian or turn)
        /// and converts between them, which this stub does not.
        /// </summary>
        private readonly float m_Degrees;

        public Angle(float value)
        {
            m_Degrees = value;
        }

        public float value => m_Degrees;

        public static implicit operator Angle(float value) => new Angle(value);
    }

    public struct Rotate
    {
        public Rotate(Angle angle)
        {
            this.angle = angle;
        }

        public Angle angle { get; set; }
    }

    public struct StyleRotate
    {
        public StyleRotate(Rotate v)
        {
            value = v;
            keyword = StyleKeyword.Undefined;
        }

        public StyleRotate(StyleKeyword keyword)
        {
            value = default;
            this.keyword = keyword;
        }

        public Rotate value { get; set; }
        public StyleKeyword keyword { get; set; }

        public static implicit operator StyleRotate(Rotate v) => new StyleRotate(v);
        public static implicit operator StyleRotate(StyleKeyword k) => new StyleRotate(k);
    }

    public struct TransformOrigin
    {
        public TransformOrigin(Length x, Length y)
        {
            this.x = x;
            this.y = y;
        }

        public Length x { get; set; }
        public Length y { get; set; }
    }

    public struct StyleTransformOrigin
    {
        public StyleTransformOrigin(TransformOrigin v)
        {
            value = v;
            keyword = StyleKeyword.Undefined;
        }

        public StyleTransformOrigin(StyleKeyword keyword)
        {
            value = default;
            this.keyword = keyword;
        }

        public TransformOrigin value { get; set; }
        public StyleKeyword keyword { get; set; }

        public static implicit operator StyleTransformOrigin(TransformOrigin v) => new StyleTransformOrigin(v);
        public static implicit operator StyleTransformOrigin(StyleKeyword k) => new StyleTransformOrigin(k);
    }

    /// <summary>The inline style of an element (the properties the scripts and the views set).</summary>
    public interface IStyle
    {
        /// <summary>
        /// This IStyle has only part of Unity's property set. Unity's also has maxWidth, maxHeight,
        /// border widths and colors, alignItems, justifyContent and others, none of which can be
        /// set through this stub.
        /// </summary>
        StyleEnum<DisplayStyle> display { get; set; }
        StyleEnum<Visibility> visibility { get; set; }
        StyleEnum<Position> position { get; set; }
        StyleLength left { get; set; }
        StyleLength top { get; set; }
        StyleLength right { get; set; }
        StyleLength bottom { get; set; }
        StyleLength width { get; set; }
        StyleLength height { get; set; }
        StyleLength minWidth { get; set; }
        StyleLength minHeight { get; set; }
        StyleFloat flexGrow { get; set; }
        StyleFloat flexShrink { get; set; }
        StyleEnum<FlexDirection> flexDirection { get; set; }
        StyleEnum<Wrap> flexWrap { get; set; }
        StyleLength marginLeft { get; set; }
        StyleLength marginRight { get; set; }
        StyleLength marginTop { get; set; }
        StyleLength marginBottom { get; set; }
        StyleLength paddingLeft { get; set; }
        StyleLength paddingRight { get; set; }
        StyleLength paddingTop { get; set; }
        StyleLength paddingBottom { get; set; }
        StyleColor backgroundColor { get; set; }
        StyleColor color { get; set; }
        StyleFloat opacity { get; set; }
        StyleBackground backgroundImage { get; set; }
        StyleEnum<FontStyle> unityFontStyleAndWeight { get; set; }
        StyleEnum<TextAnchor> unityTextAlign { get; set; }
        StyleTransformOrigin transformOrigin { get; set; }
        StyleRotate rotate { get; set; }
    }

    /// <summary>Stored inline style values; a change asks the panel for a new layout.</summary>
    internal sealed class InlineStyle : IStyle
    {
        private readonly VisualElement m_Owner;
        private readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();

        public InlineStyle(VisualElement owner)
        {
            m_Owner = owner;
        }

        /// <summary>
        /// An unset property reads as the type's default, with keyword Undefined. Unity's inline
        /// style reports StyleKeyword.Null for a property that has no inline value.
        /// </summary>
        private T Get<T>(string key) => m_Values.TryGetValue(key, out object v) ? (T)v : default;

        private void Set<T>(string key, T value)
        {
            m_Values[key] = value;
            m_Owner.MarkLayoutDirty();
        }

        public StyleEnum<DisplayStyle> display { get => Get<StyleEnum<DisplayStyle>>("display"); set => Set("display", value); }
        public StyleEnum<Visibility> visibility { get => Get<StyleEnum<Visibility>>("visibility"); set => Set("visibility", value); }
        public StyleEnum<Position> position { get => Get<StyleEnum<Position>>("position"); set => Set("position", value); }
        public StyleLength left { get => Get<StyleLength>("left"); set => Set("left", value); }
        public StyleLength top { get => Get<StyleLength>("top"); set => Set("top", value); }
        public StyleLength right { get => Get<StyleLength>("right"); set => Set("right", value); }
        public StyleLength bottom { get => Get<StyleLength>("bottom"); set => Set("bottom", value); }
        public StyleLength width { get => Get<StyleLength>("width"); set => Set("width", value); }
        public StyleLength height { get => Get<StyleLength>("height"); set => Set("height", value); }
        public StyleLength minWidth { get => Get<StyleLength>("minWidth"); set => Set("minWidth", value); }
        public StyleLength minHeight { get => Get<StyleLength>("minHeight"); set => Set("minHeight", value); }
        public StyleFloat flexGrow { get => Get<StyleFloat>("flexGrow"); set => Set("flexGrow", value); }
        public StyleFloat flexShrink { get => Get<StyleFloat>("flexShrink"); set => Set("flexShrink", value); }
        public StyleEnum<FlexDirection> flexDirection { get => Get<StyleEnum<FlexDirection>>("flexDirection"); set => Set("flexDirection", value); }
        public StyleEnum<Wrap> flexWrap { get => Get<StyleEnum<Wrap>>("flexWrap"); set => Set("flexWrap", value); }
        public StyleLength marginLeft { get => Get<StyleLength>("marginLeft"); set => Set("marginLeft", value); }
        public StyleLength marginRight { get => Get<StyleLength>("marginRight"); set => Set("marginRight", value); }
        public StyleLength marginTop { get => Get<StyleLength>("marginTop"); set => Set("marginTop", value); }
        public StyleLength marginBottom { get => Get<StyleLength>("marginBottom"); set => Set("marginBottom", value); }
        public StyleLength paddingLeft { get => Get<StyleLength>("paddingLeft"); set => Set("paddingLeft", value); }
        public StyleLength paddingRight { get => Get<StyleLength>("paddingRight"); set => Set("paddingRight", value); }
        public StyleLength paddingTop { get => Get<StyleLength>("paddingTop"); set => Set("paddingTop", value); }
        public StyleLength paddingBottom { get => Get<StyleLength>("paddingBottom"); set => Set("paddingBottom", value); }
        public StyleColor backgroundColor { get => Get<StyleColor>("backgroundColor"); set => Set("backgroundColor", value); }
        public StyleColor color { get => Get<StyleColor>("color"); set => Set("color", value); }
        public StyleFloat opacity { get => Get<StyleFloat>("opacity"); set => Set("opacity", value); }
        public StyleBackground backgroundImage { get => Get<StyleBackground>("backgroundImage"); set => Set("backgroundImage", value); }
        public StyleEnum<FontStyle> unityFontStyleAndWeight { get => Get<StyleEnum<FontStyle>>("unityFontStyleAndWeight"); set => Set("unityFontStyleAndWeight", value); }
        public StyleEnum<TextAnchor> unityTextAlign { get => Get<StyleEnum<TextAnchor>>("unityTextAlign"); set => Set("unityTextAlign", value); }
        public StyleTransformOrigin transformOrigin { get => Get<StyleTransformOrigin>("transformOrigin"); set => Set("transformOrigin", value); }
        public StyleRotate rotate { get => Get<StyleRotate>("rotate"); set => Set("rotate", value); }

        /// <summary>Applies inline CSS text ("name: value; ..."); unknown properties or values are skipped.</summary>
        public void Apply(string css)
        {
            foreach (string decl in css.Split(';'))
            {
                int colon = decl.IndexOf(':');
                if (colon <= 0)
                {
                    continue;
                }
                string name = decl.Substring(0, colon).Trim();
                string text = decl.Substring(colon + 1).Trim();
                if (name == "margin" || name == "padding")
                {
                    foreach (string side in new[] { "Left", "Right", "Top", "Bottom" })
                    {
                        // The first value of the shorthand is used for all four sides, so "margin:
                        // 4px 8px" sets 4 on every side. USS, like CSS, would give 4 to top and
                        // bottom and 8 to left and right.
                        SetFromText(name + side, text.Split(' ')[0]);
                    }
                    continue;
                }
                SetFromText(CamelCase(name), text);
            }
        }

        private static string CamelCase(string css)
        {
            string[] parts = css.TrimStart('-').Split('-');
            string s = parts[0];
            for (int i = 1; i < parts.Length; i++)
            {
                s += parts[i].Length > 0 ? char.ToUpperInvariant(parts[i][0]) + parts[i].Substring(1) : "";
            }
            return s;
        }

        private void SetFromText(string property, string text)
        {
            PropertyInfo p = typeof(IStyle).GetProperty(property);
            if (p == null)
            {
                return;
            }
            object value = ParseValue(p.PropertyType, text);
            if (value != null)
            {
                p.SetValue(this, value);
            }
        }

        internal static object ParseValue(Type type, string text)
        {
            text = text.Trim();
            var ci = CultureInfo.InvariantCulture;
            if (type == typeof(StyleLength))
            {
                // For lengths, only the auto keyword is recognized. A keyword such as initial
                // yields null and the declaration is skipped, whereas USS accepts it.
                if (text == "auto")
                {
                    return new StyleLength(StyleKeyword.Auto);
                }
                bool percent = text.EndsWith("%");
                string number = text.TrimEnd('%').Replace("px", "");
                return float.TryParse(number, NumberStyles.Float, ci, out float f)
                    ? new StyleLength(new Length(f, percent ? LengthUnit.Percent : LengthUnit.Pixel))
                    : (object)null;
            }
            if (type == typeof(StyleFloat))
            {
                return float.TryParse(text, NumberStyles.Float, ci, out float f) ? new StyleFloat(f) : (object)null;
            }
            if (type == typeof(StyleColor))
            {
                return TryParseColor(text, out Color c) ? new StyleColor(c) : (object)null;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(StyleEnum<>))
            {
                Type enumType = type.GetGenericArguments()[0];
                string name = CamelCase("-" + text).Replace("-", "");
                foreach (string n in Enum.GetNames(enumType))
                {
                    if (string.Equals(n, name, StringComparison.OrdinalIgnoreCase))
                    {
                        return Activator.CreateInstance(type, Enum.Parse(enumType, n));
                    }
                }
            }
            return null;
        }

        internal static bool TryParseColor(string text, out Color c)
        {
            c = default;
            var ci = CultureInfo.InvariantCulture;
            if (text.StartsWith("rgb"))
            {
                int open = text.IndexOf('(');
                string[] parts = text.Substring(open + 1).TrimEnd(')').Split(',');
                if (parts.Length < 3)
                {
                    return false;
                }
                float r = float.Parse(parts[0], ci), g = float.Parse(parts[1], ci), b = float.Parse(parts[2], ci);
                float a = parts.Length > 3 ? float.Parse(parts[3], ci) : 1f;
                c = new Color(r / 255f, g / 255f, b / 255f, a);
                return true;
            }
            return ColorUtility.TryParseHtmlString(text, out c);
        }
    }

    /// <summary>The computed values: the inline style or the default, and the size from the last layout.</summary>
    public interface IResolvedStyle
    {
        /// <summary>
        /// Only a few of Unity's resolved properties are present. Unity's IResolvedStyle also has
        /// margins, paddings, borders, text color, font settings and more.
        /// </summary>
        float width { get; }
        float height { get; }
        float left { get; }
        float top { get; }
        DisplayStyle display { get; }
        Visibility visibility { get; }
        float opacity { get; }
        Color backgroundColor { get; }
        FlexDirection flexDirection { get; }
    }

    internal sealed class ResolvedStyle : IResolvedStyle
    {
        private readonly VisualElement m_Owner;

        public ResolvedStyle(VisualElement owner)
        {
            m_Owner = owner;
        }

        public float width => m_Owner.layout.width;
        public float height => m_Owner.layout.height;
        public float left => m_Owner.layout.x;
        public float top => m_Owner.layout.y;
        /// <summary>
        /// Unity's resolvedStyle also reflects stylesheet rules and inherited values. This stub
        /// reads only the inline style and otherwise falls back to fixed defaults, so an element
        /// hidden by a USS class still resolves as Flex here.
        /// </summary>
        public DisplayStyle display => m_Owner.style.display.IsSet ? m_Owner.style.display.value : DisplayStyle.Flex;
        public Visibility visibility => m_Owner.style.visibility.IsSet ? m_Owner.style.visibility.value : Visibility.Visible;
        public float opacity => m_Owner.style.opacity.IsSet ? m_Owner.style.opacity.value : 1f;
        public Color backgroundColor => m_Owner.style.backgroundColor.IsSet ? m_Owner.style.backgroundColor.value : new Color(0, 0, 0, 0);
        public FlexDirection flexDirection => m_Owner.style.flexDirection.IsSet ? m_Owner.style.flexDirection.value : FlexDirection.Column;
    }
}
