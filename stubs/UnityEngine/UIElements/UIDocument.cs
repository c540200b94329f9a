// Stand-in for UI Toolkit's runtime panel: UIDocument (a MonoBehaviour whose rootVisualElement is cloned from its
// visualTreeAsset and attached to the panel of its PanelSettings), PanelSettings, IPanel (Pick, focus), RuntimePanelUtils,
// and a plain layout pass (a column/row flex with pixel and percent sizes, grow and shrink, absolute positions) that
// gives layout/worldBound and sends GeometryChangedEvent.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    /// <summary>
    /// Imitates UI Toolkit's runtime panel. A UIDocument builds its root when it is enabled or when
    /// rootVisualElement is first read. That root is stretched absolutely, takes a clone of the
    /// UXML and is inserted into the panel shared by its PanelSettings, with one default panel when
    /// none is set, at a place set by sortingOrder. Panel.Layout places the whole tree with a
    /// simplified flex pass, then sends GeometryChangedEvent to each element whose rect moved. Pick
    /// searches those laid-out rects, so it depends on Layout having run first.
    /// </summary>
    public enum ContextType
    {
        Player = 0,
        Editor = 1
    }

    public interface IPanel
    {
        VisualElement visualTree { get; }
        FocusController focusController { get; }
        ContextType contextType { get; }
        VisualElement Pick(Vector2 point);
        VisualElement PickAll(Vector2 point, List<VisualElement> picked);
    }

    public class PanelSettings : ScriptableObject
    {
        public float sortingOrder { get; set; }
    }

    public static class RuntimePanelUtils
    {
        /// <summary>The panel has the screen's size and no scale, so a screen point (y down) is the panel point.</summary>
        public static Vector2 ScreenToPanel(IPanel panel, Vector2 screenPosition) => screenPosition;
    }

    internal sealed class Panel : IPanel
    {
        internal static readonly List<Panel> s_Panels = new List<Panel>();
        private static readonly Dictionary<PanelSettings, Panel> s_BySettings = new Dictionary<PanelSettings, Panel>();
        private static Panel s_Default;

        internal bool layoutDirty = true;

        private Panel()
        {
            visualTree = new VisualElement { name = "PanelRoot" };
            visualTree.AddToClassList("unity-panel");
            visualTree.m_Panel = this;
            s_Panels.Add(this);
        }

        public VisualElement visualTree { get; }
        public FocusController focusController { get; } = new FocusController();
        public ContextType contextType => ContextType.Player;

        internal static Panel For(PanelSettings settings)
        {
            if (ReferenceEquals(settings, null))
            {
                return s_Default = s_Default ?? new Panel();
            }
            if (!s_BySettings.TryGetValue(settings, out Panel p))
            {
                s_BySettings[settings] = p = new Panel();
            }
            return p;
        }

        public VisualElement Pick(Vector2 point) => PickIn(visualTree, point);

        public VisualElement PickAll(Vector2 point, List<VisualElement> picked)
        {
            VisualElement top = Pick(point);
            if (picked != null)
            {
                for (VisualElement e = top; e != null; e = e.hierarchy.parent)
                {
                    if (e.pickingMode == PickingMode.Position)
                    {
                        picked.Add(e);
                    }
                }
            }
            return top;
        }

        /// <summary>The deepest displayed element under the point, later siblings on top; Ignore elements are passed through.</summary>
        private static VisualElement PickIn(VisualElement e, Vector2 point)
        {
            if (e.resolvedStyle.display == DisplayStyle.None)
            {
                return null;
            }
            for (int i = e.hierarchy.childCount - 1; i >= 0; i--)
            {
                VisualElement hit = PickIn(e.hierarchy[i], point);
                if (hit != null)
                {
                    return hit;
                }
            }
            bool shown = e.resolvedStyle.visibility == Visibility.Visible;
            return shown && e.pickingMode == PickingMode.Position && e.worldBound.Contains(point) && e.hierarchy.parent != null ? e : null;
        }

        // ---- layout ----

        /// <summary>Lays the tree out over the screen and sends GeometryChangedEvent to each element whose rect changed.</summary>
        internal void Layout()
        {
            var changed = new List<(VisualElement e, Rect old)>();
            // The panel always takes the full screen size with no scaling, unlike Unity, where the
            // PanelSettings scale mode scales the runtime panel.
            Place(visualTree, new Rect(0, 0, Screen.width, Screen.height), Vector2.zero, changed);
            layoutDirty = false;
            foreach ((VisualElement e, Rect old) in changed)
            {
                using (var evt = GeometryChangedEvent.GetPooled(old, e.layout))
                {
                    evt.target = e;
                    e.SendEvent(evt);
                }
            }
        }

        private static void Place(VisualElement e, Rect rect, Vector2 parentWorld, List<(VisualElement, Rect)> changed)
        {
            if (e.m_Layout != rect)
            {
                changed.Add((e, e.m_Layout));
                e.m_Layout = rect;
            }
            e.m_WorldBound = new Rect(parentWorld + rect.position, rect.size);
            IStyle s = e.style;
            float padL = Px(s.paddingLeft, rect.width), padR = Px(s.paddingRight, rect.width);
            float padT = Px(s.paddingTop, rect.height), padB = Px(s.paddingBottom, rect.height);
            var content = new Rect(padL, padT, Mathf.Max(0, rect.width - padL - padR), Mathf.Max(0, rect.height - padT - padB));
            bool row = IsRow(e);
            var flow = new List<VisualElement>();
            for (int i = 0; i < e.hierarchy.childCount; i++)
            {
                VisualElement c = e.hierarchy[i];
                if (c.resolvedStyle.display == DisplayStyle.None)
                {
                    Zero(c, e.m_WorldBound.position, changed);
                }
                else if (c.style.position.IsSet && c.style.position.value == Position.Absolute)
                {
                    Place(c, AbsoluteRect(c, rect), e.m_WorldBound.position, changed);
                }
                else
                {
                    flow.Add(c);
                }
            }
            float mainSize = row ? content.width : content.height;
            float crossSize = row ? content.height : content.width;
            var basis = new float[flow.Count];
            float used = 0, grow = 0, shrink = 0;
            for (int i = 0; i < flow.Count; i++)
            {
                VisualElement c = flow[i];
                basis[i] = Clamp(c, row, MainSize(c, row, mainSize, crossSize), mainSize);
                used += basis[i] + MarginMain(c, row, mainSize);
                grow += c.style.flexGrow.IsSet ? c.style.flexGrow.value : 0;
                shrink += (c.style.flexShrink.IsSet ? c.style.flexShrink.value : 1) * basis[i];
            }
            float free = mainSize - used;
            // RowReverse and ColumnReverse still place children in forward order here, unlike
            // Unity, which reverses them; justifyContent is not applied either.
            float pos = row ? content.x : content.y;
            for (int i = 0; i < flow.Count; i++)
            {
                VisualElement c = flow[i];
                float size = basis[i];
                if (free > 0 && grow > 0)
                {
                    size += free * (c.style.flexGrow.IsSet ? c.style.flexGrow.value : 0) / grow;
                }
                else if (free < 0 && shrink > 0)
                {
                    size = Mathf.Max(0, size + free * (c.style.flexShrink.IsSet ? c.style.flexShrink.value : 1) * basis[i] / shrink);
                }
                size = Clamp(c, row, size, mainSize);
                IStyle cs = c.style;
                float mStart = Px(row ? cs.marginLeft : cs.marginTop, mainSize);
                float cStart = Px(row ? cs.marginTop : cs.marginLeft, crossSize);
                float cEnd = Px(row ? cs.marginBottom : cs.marginRight, crossSize);
                float? crossStyle = Len(row ? cs.height : cs.width, crossSize);
                // An unset cross size always stretches to fill the line; alignItems and alignSelf
                // are ignored, unlike Unity.
                float cross = crossStyle ?? Mathf.Max(0, crossSize - cStart - cEnd);
                pos += mStart;
                float crossPos = (row ? content.y : content.x) + cStart;
                Rect r = row ? new Rect(pos, crossPos, size, cross) : new Rect(crossPos, pos, cross, size);
                r.position += RelativeOffset(c, rect);
                Place(c, r, e.m_WorldBound.position, changed);
                pos += size + Px(row ? cs.marginRight : cs.marginBottom, mainSize);
            }
        }

        private static void Zero(VisualElement e, Vector2 parentWorld, List<(VisualElement, Rect)> changed)
        {
            Place(e, new Rect(0, 0, 0, 0), parentWorld, changed);
        }

        private static bool IsRow(VisualElement e) =>
            e.resolvedStyle.flexDirection == FlexDirection.Row || e.resolvedStyle.flexDirection == FlexDirection.RowReverse;

        private static float? Len(StyleLength l, float parent) => l.IsSet ? l.value.Resolve(parent) : null;

        private static float Px(StyleLength l, float parent) => Len(l, parent) ?? 0f;

        private static float MarginMain(VisualElement c, bool row, float parent) =>
            row ? Px(c.style.marginLeft, parent) + Px(c.style.marginRight, parent) : Px(c.style.marginTop, parent) + Px(c.style.marginBottom, parent);

        /// <summary>
        /// Only minWidth or minHeight bound the size here, unlike Unity, which also applies
        /// maxWidth and maxHeight.
        /// </summary>
        private static float Clamp(VisualElement c, bool row, float size, float parent)
        {
            float? min = Len(row ? c.style.minWidth : c.style.minHeight, parent);
            return min.HasValue ? Mathf.Max(min.Value, size) : size;
        }

        private static Vector2 RelativeOffset(VisualElement c, Rect parent)
        {
            float? l = Len(c.style.left, parent.width), t = Len(c.style.top, parent.height);
            return new Vector2(l ?? 0, t ?? 0);
        }

        private static float MainSize(VisualElement c, bool row, float parentMain, float parentCross)
        {
            float? fixedSize = Len(row ? c.style.width : c.style.height, parentMain);
            if (fixedSize.HasValue)
            {
                return fixedSize.Value;
            }
            Vector2 m = Measure(c, row ? 0 : parentCross);
            return row ? m.x : m.y;
        }

        private static Rect AbsoluteRect(VisualElement c, Rect parent)
        {
            IStyle s = c.style;
            float? l = Len(s.left, parent.width), t = Len(s.top, parent.height);
            float? r = Len(s.right, parent.width), b = Len(s.bottom, parent.height);
            float? w = Len(s.width, parent.width), h = Len(s.height, parent.height);
            Vector2 m = !w.HasValue || !h.HasValue ? Measure(c, w ?? 0) : Vector2.zero;
            float width = w ?? (l.HasValue && r.HasValue ? parent.width - l.Value - r.Value : m.x);
            float height = h ?? (t.HasValue && b.HasValue ? parent.height - t.Value - b.Value : m.y);
            float x = l ?? (r.HasValue ? parent.width - r.Value - width : 0);
            float y = t ?? (b.HasValue ? parent.height - b.Value - height : 0);
            return new Rect(x, y, Mathf.Max(0, width), Mathf.Max(0, height));
        }

        /// <summary>The content size of an element: text at 8 by 18 pixels a line, or its flowing children stacked.</summary>
        private static Vector2 Measure(VisualElement e, float availableWidth)
        {
            IStyle s = e.style;
            float? w = Len(s.width, availableWidth), h = Len(s.height, 0);
            if (w.HasValue && h.HasValue)
            {
                return new Vector2(w.Value, h.Value);
            }
            var size = Vector2.zero;
            if (e is TextElement t && !string.IsNullOrEmpty(t.text))
            {
                size = new Vector2(t.text.Length * 8f, 18f);
            }
            else if (e is BaseField<string> || e is Slider || e is DropdownField)
            {
                size = new Vector2(120f, 20f);
            }
            bool row = IsRow(e);
            for (int i = 0; i < e.hierarchy.childCount; i++)
            {
                VisualElement c = e.hierarchy[i];
                if (c.resolvedStyle.display == DisplayStyle.None || (c.style.position.IsSet && c.style.position.value == Position.Absolute))
                {
                    continue;
                }
                Vector2 cm = Measure(c, availableWidth);
                cm.x += Px(c.style.marginLeft, availableWidth) + Px(c.style.marginRight, availableWidth);
                cm.y += Px(c.style.marginTop, 0) + Px(c.style.marginBottom, 0);
                size = row ? new Vector2(size.x + cm.x, Mathf.Max(size.y, cm.y)) : new Vector2(Mathf.Max(size.x, cm.x), size.y + cm.y);
            }
            size += new Vector2(Px(s.paddingLeft, availableWidth) + Px(s.paddingRight, availableWidth), Px(s.paddingTop, 0) + Px(s.paddingBottom, 0));
            return new Vector2(w ?? size.x, h ?? size.y);
        }
    }

    public class UIDocument : MonoBehaviour
    {
        private VisualElement m_Root;
        private PanelSettings m_PanelSettings;
        private VisualTreeAsset m_VisualTreeAsset;

        /// <summary>The UXML of the document; setting it on a built document rebuilds the root's content.</summary>
        public VisualTreeAsset visualTreeAsset
        {
            get => m_VisualTreeAsset;
            set
            {
                m_VisualTreeAsset = value;
                if (m_Root != null)
                {
                    m_Root.Clear();
                    value?.CloneTree(m_Root);
                }
            }
        }

        /// <summary>
        /// Read only when Build inserts the root, unlike Unity, whose setter also re-sorts the
        /// document among the panel's roots.
        /// </summary>
        public float sortingOrder { get; set; }

        /// <summary>The document's root, built from visualTreeAsset when the document is enabled (or first asked for).</summary>
        public VisualElement rootVisualElement
        {
            get
            {
                if (m_Root == null && isActiveAndEnabled)
                {
                    Build();
                }
                return m_Root;
            }
        }

        private void OnEnable()
        {
            if (m_Root == null)
            {
                Build();
            }
        }

        private void OnDisable()
        {
            if (m_Root != null)
            {
                m_Root.RemoveFromHierarchy();
                m_Root = null;
            }
        }

        private void Build()
        {
            m_Root = new TemplateContainer { name = gameObject.name + "-container" };
            m_Root.AddToClassList("unity-ui-document__root");
            m_Root.style.position = Position.Absolute;
            m_Root.style.left = 0;
            m_Root.style.top = 0;
            m_Root.style.right = 0;
            m_Root.style.bottom = 0;
            m_VisualTreeAsset?.CloneTree(m_Root);
            Panel panel = Panel.For(m_PanelSettings);
            VisualElement tree = panel.visualTree;
            int index = 0;
            while (index < tree.hierarchy.childCount && OrderOf(tree.hierarchy[index]) <= sortingOrder)
            {
                index++;
            }
            m_Root.m_Document = this;
            tree.hierarchy.Insert(index, m_Root);
        }

        private static float OrderOf(VisualElement root) => root.m_Document?.sortingOrder ?? 0;
    }
}
