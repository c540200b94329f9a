// Stand-in for UI Toolkit's VisualElement and Focusable: the element tree (hierarchy, contentContainer), names and USS
// classes, inline style, enabled state, panel attachment, focus, layout rects, userData, tooltip, schedule, dataSource.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    /// <summary>
    /// Imitates UI Toolkit's element tree, where each element keeps a list of children and a link
    /// to its parent. Hierarchy.Insert and RemoveAt change those links and mark the panel's layout
    /// dirty. Through SetPanel they also move the subtree between panels: focus inside it is
    /// cleared, then detach and attach events go to every descendant. The public Add, Insert and
    /// Remove family forwards to contentContainer. FocusController sends FocusOut, FocusIn, Blur
    /// and Focus in that order. layout and worldBound only hold the rects written by Panel.Layout.
    /// </summary>
    public abstract class Focusable : CallbackEventHandler
    {
        public virtual bool focusable { get; set; }

        public virtual bool canGrabFocus =>
            this is VisualElement ve && focusable && ve.panel != null && ve.enabledInHierarchy && ve.IsDisplayedInHierarchy();

        public virtual FocusController focusController => (this as VisualElement)?.panel?.focusController;

        public virtual void Focus()
        {
            if (canGrabFocus)
            {
                focusController.SwitchFocus(this);
            }
        }
    }

    /// <summary>The panel's focus: sends FocusOut, FocusIn, Blur and Focus when the focused element changes.</summary>
    public class FocusController
    {
        public Focusable focusedElement { get; private set; }

        internal void SwitchFocus(Focusable next)
        {
            Focusable previous = focusedElement;
            if (previous == next)
            {
                return;
            }
            focusedElement = next;
            if (previous != null)
            {
                Send(FocusOutEvent.GetPooled(), previous, next);
            }
            if (next != null)
            {
                Send(FocusInEvent.GetPooled(), next, previous);
            }
            if (previous != null)
            {
                Send(BlurEvent.GetPooled(), previous, next);
            }
            if (next != null)
            {
                Send(FocusEvent.GetPooled(), next, previous);
            }
        }

        private static void Send<T>(T evt, Focusable target, Focusable related) where T : FocusEventBase<T>, new()
        {
            evt.relatedTarget = related;
            evt.target = target;
            target.SendEvent(evt);
        }
    }

    public partial class VisualElement : Focusable
    {
        public static readonly string disabledUssClassName = "unity-disabled";

        private string m_Name;
        private readonly List<string> m_ClassList = new List<string>();
        private readonly List<VisualElement> m_Children = new List<VisualElement>();
        private VisualElement m_Parent;
        private InlineStyle m_Style;
        private bool m_EnabledSelf = true;
        private IVisualElementScheduler m_Schedule;
        internal Panel m_Panel;
        internal Rect m_Layout;
        internal Rect m_WorldBound;
        internal UIDocument m_Document;

        public VisualElement()
        {
            m_Style = new InlineStyle(this);
            resolvedStyle = new ResolvedStyle(this);
            hierarchy = new Hierarchy(this);
            pickingMode = PickingMode.Position;
        }

        public string name
        {
            get => m_Name;
            set => m_Name = value;
        }

        public IStyle style => m_Style;
        public IResolvedStyle resolvedStyle { get; }
        public object userData { get; set; }
        public string tooltip { get; set; }
        public PickingMode pickingMode { get; set; }

        internal InlineStyle inlineStyle => m_Style;

        // ---- classes ----

        public void AddToClassList(string className)
        {
            if (!string.IsNullOrEmpty(className) && !m_ClassList.Contains(className))
            {
                m_ClassList.Add(className);
            }
        }

        public void RemoveFromClassList(string className) => m_ClassList.Remove(className);

        public bool ClassListContains(string cls) => m_ClassList.Contains(cls);

        public void EnableInClassList(string className, bool enable)
        {
            if (enable)
            {
                AddToClassList(className);
            }
            else
            {
                RemoveFromClassList(className);
            }
        }

        public IEnumerable<string> GetClasses() => m_ClassList.ToList();

        public void ClearClassList() => m_ClassList.Clear();

        // ---- hierarchy ----

        public struct Hierarchy
        {
            private readonly VisualElement m_Owner;

            internal Hierarchy(VisualElement owner)
            {
                m_Owner = owner;
            }

            public VisualElement parent => m_Owner.m_Parent;
            public int childCount => m_Owner.m_Children.Count;
            public VisualElement this[int key] => m_Owner.m_Children[key];

            public void Add(VisualElement child) => Insert(childCount, child);

            public void Insert(int index, VisualElement child)
            {
                if (child == null)
                {
                    throw new ArgumentException("Cannot insert null child");
                }
                if (child == m_Owner)
                {
                    throw new ArgumentException("Cannot insert element as its own child");
                }
                if (child.m_Parent == m_Owner)
                {
                    int old = m_Owner.m_Children.IndexOf(child);
                    m_Owner.m_Children.RemoveAt(old);
                    if (old < index)
                    {
                        index--;
                    }
                    m_Owner.m_Children.Insert(Math.Min(index, m_Owner.m_Children.Count), child);
                    m_Owner.MarkLayoutDirty();
                    return;
                }
                child.RemoveFromHierarchy();
                m_Owner.m_Children.Insert(index, child);
                child.m_Parent = m_Owner;
                child.SetPanel(m_Owner.m_Panel);
                m_Owner.MarkLayoutDirty();
                m_Owner.OnChildAdded(child);
            }

            public void Remove(VisualElement child)
            {
                if (child == null || child.m_Parent != m_Owner)
                {
                    throw new ArgumentException("This VisualElement is not my child");
                }
                RemoveAt(m_Owner.m_Children.IndexOf(child));
            }

            public void RemoveAt(int index)
            {
                VisualElement child = m_Owner.m_Children[index];
                m_Owner.m_Children.RemoveAt(index);
                child.m_Parent = null;
                child.SetPanel(null);
                m_Owner.MarkLayoutDirty();
                m_Owner.OnChildRemoved(child);
            }

            public void Clear()
            {
                while (childCount > 0)
                {
                    RemoveAt(childCount - 1);
                }
            }

            public int IndexOf(VisualElement element) => m_Owner.m_Children.IndexOf(element);
            public VisualElement ElementAt(int index) => this[index];
            public IEnumerable<VisualElement> Children() => m_Owner.m_Children.ToList();
        }

        public Hierarchy hierarchy { get; }

        public VisualElement parent => m_Parent;

        internal virtual void OnChildAdded(VisualElement child)
        {
        }

        internal virtual void OnChildRemoved(VisualElement child)
        {
        }

        /// <summary>The element that Add/Insert/Remove and the indexer work on (a control's inner container, else itself).</summary>
        public virtual VisualElement contentContainer => this;

        public void Add(VisualElement child)
        {
            if (contentContainer == this)
            {
                hierarchy.Add(child);
            }
            else
            {
                contentContainer?.Add(child);
            }
        }

        public void Insert(int index, VisualElement element)
        {
            if (contentContainer == this)
            {
                hierarchy.Insert(index, element);
            }
            else
            {
                contentContainer?.Insert(index, element);
            }
        }

        public void Remove(VisualElement element)
        {
            if (contentContainer == this)
            {
                hierarchy.Remove(element);
            }
            else
            {
                contentContainer?.Remove(element);
            }
        }

        public void RemoveAt(int index)
        {
            if (contentContainer == this)
            {
                hierarchy.RemoveAt(index);
            }
            else
            {
                contentContainer?.RemoveAt(index);
            }
        }

        public void Clear()
        {
            if (contentContainer == this)
            {
                hierarchy.Clear();
            }
            else
            {
                contentContainer?.Clear();
            }
        }

        public int childCount => contentContainer == this ? m_Children.Count : contentContainer?.childCount ?? 0;

        public VisualElement this[int key] => contentContainer == this ? m_Children[key] : contentContainer[key];

        public int IndexOf(VisualElement element) => contentContainer == this ? m_Children.IndexOf(element) : contentContainer.IndexOf(element);

        public VisualElement ElementAt(int index) => this[index];

        public IEnumerable<VisualElement> Children() => contentContainer == this ? m_Children.ToList() : contentContainer.Children();

        public void RemoveFromHierarchy()
        {
            m_Parent?.hierarchy.Remove(this);
        }

        /// <summary>Whether child is this element or one of its descendants.</summary>
        public bool Contains(VisualElement child)
        {
            for (VisualElement e = child; e != null; e = e.m_Parent)
            {
                if (e == this)
                {
                    return true;
                }
            }
            return false;
        }

        public T GetFirstAncestorOfType<T>() where T : class
        {
            for (VisualElement e = m_Parent; e != null; e = e.m_Parent)
            {
                if (e is T t)
                {
                    return t;
                }
            }
            return null;
        }

        // ---- panel ----

        public IPanel panel => m_Panel;

        internal void SetPanel(Panel newPanel)
        {
            Panel old = m_Panel;
            if (old == newPanel)
            {
                return;
            }
            var all = new List<VisualElement>();
            Collect(this, all);
            if (old != null)
            {
                if (old.focusController.focusedElement is VisualElement f && all.Contains(f))
                {
                    old.focusController.SwitchFocus(null);
                }
                foreach (VisualElement e in all)
                {
                    var evt = DetachFromPanelEvent.GetPooled();
                    evt.originPanel = old;
                    evt.destinationPanel = newPanel;
                    evt.target = e;
                    e.SendEvent(evt);
                }
            }
            foreach (VisualElement e in all)
            {
                e.m_Panel = newPanel;
            }
            if (newPanel != null)
            {
                foreach (VisualElement e in all)
                {
                    var evt = AttachToPanelEvent.GetPooled();
                    evt.originPanel = old;
                    evt.destinationPanel = newPanel;
                    evt.target = e;
                    e.SendEvent(evt);
                }
            }
        }

        private static void Collect(VisualElement e, List<VisualElement> into)
        {
            into.Add(e);
            foreach (VisualElement c in e.m_Children)
            {
                Collect(c, into);
            }
        }

        // ---- enabled, visible ----

        public bool enabledSelf => m_EnabledSelf;

        public bool enabledInHierarchy => m_EnabledSelf && (m_Parent == null || m_Parent.enabledInHierarchy);

        public void SetEnabled(bool value)
        {
            m_EnabledSelf = value;
            EnableInClassList(disabledUssClassName, !value);
        }

        public bool visible
        {
            get => resolvedStyle.visibility == Visibility.Visible;
            set => style.visibility = value ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>Neither this element nor an ancestor has display None or visibility Hidden.</summary>
        internal bool IsDisplayedInHierarchy()
        {
            for (VisualElement e = this; e != null; e = e.m_Parent)
            {
                if (e.resolvedStyle.display == DisplayStyle.None || e.resolvedStyle.visibility == Visibility.Hidden)
                {
                    return false;
                }
            }
            return true;
        }

        // ---- layout ----

        public Rect layout => m_Layout;

        /// <summary>
        /// Only the layout rects are summed here, unlike Unity, where worldBound also applies the
        /// style's translate, rotate and scale.
        /// </summary>
        public Rect worldBound => m_WorldBound;

        /// <summary>
        /// A plain subtraction of worldBound's position, unlike Unity, which inverts the full world
        /// transform, so scaled or rotated elements give other results there.
        /// </summary>
        public Vector2 WorldToLocal(Vector2 p) => p - m_WorldBound.position;

        internal static Vector3 WorldToLocalOf(IEventHandler handler, Vector3 p) =>
            handler is VisualElement ve ? (Vector3)ve.WorldToLocal(p) : p;

        internal void MarkLayoutDirty()
        {
            if (m_Panel != null)
            {
                m_Panel.layoutDirty = true;
            }
        }

        // ---- schedule ----

        public IVisualElementScheduler schedule => m_Schedule = m_Schedule ?? new ElementScheduler(this);

        public override string ToString() => $"{GetType().Name} {name}";
    }
}
