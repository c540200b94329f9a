// The host side of the UI Toolkit stand-in (what Unity's player loop and input system do for UI Toolkit): ticks the
// scheduler, list rows, bindings and layout each frame, finds elements, sends pointer, click, wheel and value input to
// elements as Unity would (trickle-down, target, bubble-up; hover enter/leave; focus on press), drives list selection
// and drag-and-drop, and dumps the element tree. The player uses it; scripts never do.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace UnityEngine.UIElements
{
    public static class UIHost
    {
        private static int s_Pressed;
        private static Vector2 s_LastPosition;
        private static VisualElement s_Hover;
        private static VisualElement s_DownTarget;

        // ---- frame ----

        /// <summary>One UI frame at timeMs: due scheduled items, pending list rows, bindings, then layout (GeometryChangedEvent).</summary>
        public static void Tick(long timeMs)
        {
            ScheduledItem.RunDue(timeMs);
            foreach (Panel panel in Panel.s_Panels.ToList())
            {
                foreach (BaseVerticalCollectionView view in Walk(panel.visualTree).OfType<BaseVerticalCollectionView>().ToList())
                {
                    view.EnsureRows();
                }
                foreach (VisualElement e in Walk(panel.visualTree).Where(e => e.HasBindings).ToList())
                {
                    try
                    {
                        e.UpdateBindings();
                    }
                    catch (Exception ex)
                    {
                        Debug.LogException(ex);
                    }
                }
                if (panel.layoutDirty)
                {
                    panel.Layout();
                }
            }
        }

        /// <summary>One UI frame at the engine's clock (Time.time).</summary>
        public static void Tick() => Tick((long)(Time.time * 1000f));

        /// <summary>The panels (one per PanelSettings, UIDocument roots under each visualTree in sorting order).</summary>
        public static IReadOnlyList<IPanel> Panels => Panel.s_Panels.Cast<IPanel>().ToList();

        /// <summary>The element and its descendants, depth first (control parts included).</summary>
        public static IEnumerable<VisualElement> Walk(VisualElement from)
        {
            var stack = new Stack<VisualElement>();
            stack.Push(from);
            while (stack.Count > 0)
            {
                VisualElement e = stack.Pop();
                yield return e;
                for (int i = e.hierarchy.childCount - 1; i >= 0; i--)
                {
                    stack.Push(e.hierarchy[i]);
                }
            }
        }

        /// <summary>Whether neither the element nor an ancestor is display None or visibility Hidden.</summary>
        public static bool IsDisplayed(VisualElement e) => e.IsDisplayedInHierarchy();

        // ---- find ----

        /// <summary>
        /// The elements on the panels called by name, or failing that showing the text (label, button, tab, field label),
        /// displayed ones first, then the topmost (last drawn) first. "Parent/Child" looks for Child inside Parent.
        /// </summary>
        public static List<VisualElement> FindAll(string nameOrText, VisualElement scope = null)
        {
            string[] parts = nameOrText.Split('/');
            IEnumerable<VisualElement> scopes = scope != null ? new[] { scope } : Panel.s_Panels.Select(p => p.visualTree);
            List<VisualElement> found = null;
            foreach (string part in parts)
            {
                found = new List<VisualElement>();
                foreach (VisualElement s in scopes)
                {
                    List<VisualElement> all = Walk(s).Where(e => e != s).ToList();
                    List<VisualElement> matches = all.Where(e => e.name == part).ToList();
                    if (matches.Count == 0)
                    {
                        matches = all.Where(e => (e is TextElement t && t.text == part) || (e is Tab tab && tab.label == part)).ToList();
                    }
                    found.AddRange(matches.Where(m => !found.Contains(m)));
                }
                scopes = found;
            }
            List<VisualElement> all2 = Panel.s_Panels.SelectMany(p => Walk(p.visualTree)).ToList();
            return found.OrderBy(e => IsDisplayed(e) ? 0 : 1).ThenByDescending(e => all2.IndexOf(e)).ToList();
        }

        /// <summary>The best match of FindAll, or null.</summary>
        public static VisualElement Find(string nameOrText, VisualElement scope = null) => FindAll(nameOrText, scope).FirstOrDefault();

        /// <summary>What an element shows: a field's value, else its text (null if neither).</summary>
        public static string TextOf(VisualElement e)
        {
            switch (e)
            {
                case DropdownField d:
                    return d.value;
                case Toggle t:
                    return t.value ? "true" : "false";
                case BaseField<string> s:
                    return s.value;
                case ProgressBar p:
                    return p.value.ToString(CultureInfo.InvariantCulture);
                case TextElement te:
                    return te.text;
                case Tab tab:
                    return tab.label;
            }
            return (e as IHostField)?.ValueText;
        }

        // ---- pointer input ----

        private static Vector2 Center(VisualElement e) => e.worldBound.center;

        private static VisualElement PickOrTarget(VisualElement target, Vector2 position)
        {
            if (target != null)
            {
                return target;
            }
            for (int i = Panel.s_Panels.Count - 1; i >= 0; i--)
            {
                VisualElement hit = Panel.s_Panels[i].Pick(position);
                if (hit != null)
                {
                    return hit;
                }
            }
            return null;
        }

        private static void Check(VisualElement e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e), "no element");
            }
            if (e.panel == null)
            {
                throw new InvalidOperationException($"{e} is not on a panel");
            }
            if (!IsDisplayed(e))
            {
                throw new InvalidOperationException($"{e} is not displayed");
            }
            if (!e.enabledInHierarchy)
            {
                throw new InvalidOperationException($"{e} is disabled");
            }
        }

        private static void Send(EventBase evt, VisualElement target)
        {
            evt.target = target;
            target.SendEvent(evt);
        }

        /// <summary>Sends MouseLeave to the elements the pointer left and MouseEnter to those it entered.</summary>
        private static void Hover(VisualElement over, Vector2 position)
        {
            if (over == s_Hover)
            {
                return;
            }
            var oldChain = new List<VisualElement>();
            for (VisualElement e = s_Hover; e != null; e = e.hierarchy.parent)
            {
                oldChain.Add(e);
            }
            var newChain = new List<VisualElement>();
            for (VisualElement e = over; e != null; e = e.hierarchy.parent)
            {
                newChain.Add(e);
            }
            s_Hover = over;
            foreach (VisualElement e in oldChain.Where(e => !newChain.Contains(e) && e.panel != null))
            {
                Send(MouseLeaveEvent.Make(position, -1, s_Pressed, 0, Vector2.zero, EventModifiers.None), e);
            }
            for (int i = newChain.Count - 1; i >= 0; i--)
            {
                if (!oldChain.Contains(newChain[i]))
                {
                    Send(MouseEnterEvent.Make(position, -1, s_Pressed, 0, Vector2.zero, EventModifiers.None), newChain[i]);
                }
            }
        }

        /// <summary>A press at position on target (or on the element picked there): PointerDownEvent, then focus moves as in Unity.</summary>
        public static void PointerDown(VisualElement target, Vector2 position, int button = 0, int clickCount = 1, EventModifiers modifiers = EventModifiers.None)
        {
            target = PickOrTarget(target, position);
            if (target == null)
            {
                return;
            }
            Hover(target, position);
            s_Pressed |= 1 << button;
            s_LastPosition = position;
            s_DownTarget = target;
            var evt = PointerDownEvent.Make(position, button, s_Pressed, clickCount, Vector2.zero, modifiers);
            Send(evt, target);
            if (!evt.isDefaultPrevented && target.panel != null)
            {
                VisualElement focus = target;
                while (focus != null && !focus.canGrabFocus)
                {
                    focus = focus.hierarchy.parent;
                }
                if (focus != null)
                {
                    focus.Focus();
                }
                else
                {
                    target.panel.focusController.SwitchFocus(null);
                }
            }
        }

        /// <summary>A move to position over target (or the element picked there): hover enter/leave, PointerMoveEvent, MouseMoveEvent.</summary>
        public static void PointerMove(VisualElement target, Vector2 position, EventModifiers modifiers = EventModifiers.None)
        {
            target = PickOrTarget(target, position);
            Vector2 delta = position - s_LastPosition;
            s_LastPosition = position;
            Hover(target, position);
            if (target == null)
            {
                return;
            }
            Send(PointerMoveEvent.Make(position, -1, s_Pressed, 0, delta, modifiers), target);
            Send(MouseMoveEvent.Make(position, -1, s_Pressed, 0, delta, modifiers), target);
        }

        /// <summary>A release at position on target (or the element picked there): PointerUpEvent, then a ClickEvent to the
        /// pressed element if the release is on it (or inside it).</summary>
        public static void PointerUp(VisualElement target, Vector2 position, int button = 0, int clickCount = 1, EventModifiers modifiers = EventModifiers.None)
        {
            target = PickOrTarget(target, position);
            s_Pressed &= ~(1 << button);
            s_LastPosition = position;
            VisualElement down = s_DownTarget;
            s_DownTarget = null;
            if (target == null)
            {
                return;
            }
            Send(PointerUpEvent.Make(position, button, s_Pressed, clickCount, Vector2.zero, modifiers), target);
            if (down != null && down.panel != null && (down.Contains(target) || down.worldBound.Contains(position)))
            {
                Send(ClickEvent.Make(position, button, s_Pressed, clickCount, Vector2.zero, modifiers), down);
            }
        }

        /// <summary>A left click in the middle of the element: press, release and ClickEvent (Button.clicked, Toggle flips).</summary>
        public static void Click(VisualElement target, int clickCount = 1, EventModifiers modifiers = EventModifiers.None)
        {
            Check(target);
            Vector2 p = Center(target);
            PointerMove(target, p, modifiers);
            PointerDown(target, p, 0, clickCount, modifiers);
            PointerUp(target, p, 0, clickCount, modifiers);
        }

        public static void DoubleClick(VisualElement target)
        {
            Click(target, 1);
            Click(target, 2);
        }

        /// <summary>A wheel turn over the element (delta.y = delta, positive scrolls down).</summary>
        public static void Wheel(VisualElement target, float delta)
        {
            Check(target);
            var evt = WheelEvent.Make(Center(target), -1, s_Pressed, 0, Vector2.zero, EventModifiers.None);
            evt.delta = new Vector3(0, delta, 0);
            Send(evt, target);
        }

        // ---- values ----

        /// <summary>Focuses the element (FocusOut/FocusIn/Blur/Focus events) if it can take focus.</summary>
        public static void Focus(VisualElement e) => e.Focus();

        /// <summary>
        /// Types a value into the field that is the element or holds it (its label): the field is focused, then its value
        /// set from the text (Toggle true/false, DropdownField a choice's text, numbers in invariant culture), which sends
        /// ChangeEvent when the value changes.
        /// </summary>
        public static void SetValue(VisualElement element, string text)
        {
            Check(element);
            VisualElement field = element;
            while (field != null && !IsField(field))
            {
                field = field.hierarchy.parent;
            }
            if (field == null)
            {
                throw new InvalidOperationException($"{element} is not a field");
            }
            if (field is TextField tf && tf.isReadOnly)
            {
                throw new InvalidOperationException($"{field} is read-only");
            }
            field.Focus();
            switch (field)
            {
                case ProgressBar p:
                    p.value = float.Parse(text, CultureInfo.InvariantCulture);
                    break;
                default:
                    ((IHostField)field).SetValueFromText(text);
                    break;
            }
        }

        private static bool IsField(VisualElement e) => e is ProgressBar || e is IHostField;

        // ---- lists and trees ----

        /// <summary>The list, multi-column list or tree that is the element or holds it.</summary>
        public static BaseVerticalCollectionView CollectionOf(VisualElement e) =>
            e as BaseVerticalCollectionView ?? e?.GetFirstAncestorOfType<BaseVerticalCollectionView>();

        /// <summary>The root element of row (made and bound first if the view has pending work).</summary>
        public static VisualElement Row(BaseVerticalCollectionView view, int row)
        {
            view.EnsureRows();
            if (row < 0 || row >= view.Rows.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(row), $"{view} has {view.Rows.Count} rows");
            }
            return view.Rows[row];
        }

        /// <summary>Selects rows by clicking them: the first plainly, the others with ctrl (added to a Multiple selection).</summary>
        public static void SelectRows(BaseVerticalCollectionView view, IList<int> rows)
        {
            for (int i = 0; i < rows.Count; i++)
            {
                Click(Row(view, rows[i]), 1, i == 0 ? EventModifiers.None : EventModifiers.Control);
            }
        }

        public static void DoubleClickRow(BaseVerticalCollectionView view, int row) => DoubleClick(Row(view, row));

        /// <summary>
        /// Drags row sourceRow of source onto row targetRow of target: press on the source row (selecting it), canStartDrag
        /// and setupDragAndDrop on the source, dragAndDropUpdate then handleDrop on the target, release. Answers the drop's
        /// visual mode (Rejected or None when nothing was dropped).
        /// </summary>
        public static DragVisualMode DragRow(BaseVerticalCollectionView source, int sourceRow, BaseVerticalCollectionView target, int targetRow)
        {
            VisualElement from = Row(source, sourceRow);
            Check(from);
            VisualElement to = Row(target, targetRow);
            PointerDown(from, Center(from));
            DragVisualMode mode = DragVisualMode.None;
            try
            {
                if (source.StartDrag(sourceRow, out StartDragArgs _))
                {
                    PointerMove(to, Center(to));
                    mode = target.Drop(targetRow, Center(to), source);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            PointerUp(to, Center(to));
            return mode;
        }

        // ---- dump ----

        /// <summary>
        /// The tree from an element, one line each: type, #name, "text" or = value, [hidden], [disabled], lists with their
        /// columns, row count and selection, rows as [i]. Plain unnamed containers are folded into their parent; a hidden
        /// element's children are left out.
        /// </summary>
        public static string Dump(VisualElement from)
        {
            var sb = new StringBuilder();
            Dump(from, 0, null, sb);
            return sb.ToString();
        }

        private static bool IsPart(VisualElement e)
        {
            VisualElement p = e.hierarchy.parent;
            if (p == null)
            {
                return false;
            }
            if (p.GetType().IsGenericType || p is Toggle || p is ProgressBar || p is Foldout || p is TextField || p is DropdownField
                || p is Slider || p is DoubleField || p is FloatField || p is IntegerField)
            {
                return e is Label || e is Toggle;
            }
            return false;
        }

        private static void Dump(VisualElement e, int depth, string prefix, StringBuilder sb)
        {
            bool plain = prefix == null && (string.IsNullOrEmpty(e.name) || e.name.StartsWith("unity-")) && (e.GetType() == typeof(VisualElement) || e.GetType() == typeof(TemplateContainer) || !e.GetType().IsVisible) && e.enabledSelf
                && e.resolvedStyle.display == DisplayStyle.Flex && e.resolvedStyle.visibility == Visibility.Visible;
            if (IsPart(e) || e.ClassListContains("unity-tab-view__header-container") || e.ClassListContains("unity-multi-column-header")
                || e.ClassListContains("unity-list-view__header") || e is Scroller)
            {
                return;
            }
            int childDepth = depth;
            if (!plain && !(e is ScrollView && e.hierarchy.parent is BaseVerticalCollectionView))
            {
                sb.Append(' ', depth * 2);
                if (prefix != null)
                {
                    sb.Append(prefix).Append(' ');
                }
                sb.Append(e.GetType().Name);
                if (!string.IsNullOrEmpty(e.name))
                {
                    sb.Append(" #").Append(e.name);
                }
                string label = e.GetType().GetProperty("label")?.GetValue(e) as string;
                if (!string.IsNullOrEmpty(label) && !(e is Tab))
                {
                    sb.Append(" '").Append(label).Append('\'');
                }
                string text = TextOf(e);
                if (text != null && (text.Length > 0 || !(e is TextElement)))
                {
                    sb.Append(e is TextElement || e is Tab ? " \"" + text + "\"" : " = " + text);
                }
                if (e is DropdownField d)
                {
                    sb.Append(" [").Append(string.Join("|", d.choices)).Append(']');
                }
                if (e is MultiColumnListView mc)
                {
                    sb.Append(" columns: ").Append(string.Join(" | ", mc.columns.Select(c => c.title ?? c.name)));
                }
                if (e is BaseVerticalCollectionView v)
                {
                    sb.Append($" rows: {v.Rows.Count} selected: [{string.Join(",", v.selectedIndices)}]");
                }
                if (e is TabView tv && tv.activeTab != null)
                {
                    sb.Append(" active: ").Append(tv.activeTab.label);
                }
                if (e.resolvedStyle.display == DisplayStyle.None || e.resolvedStyle.visibility == Visibility.Hidden)
                {
                    sb.Append(" [hidden]");
                }
                if (!e.enabledSelf)
                {
                    sb.Append(" [disabled]");
                }
                sb.AppendLine();
                childDepth = depth + 1;
                if (e.resolvedStyle.display == DisplayStyle.None)
                {
                    return;
                }
            }
            var rows = (e.hierarchy.parent?.hierarchy.parent?.hierarchy.parent as BaseVerticalCollectionView)?.Rows;
            for (int i = 0; i < e.hierarchy.childCount; i++)
            {
                VisualElement c = e.hierarchy[i];
                int row = rows == null ? -1 : IndexOf(rows, c);
                Dump(c, childDepth, row >= 0 ? $"[{row}]" : null, sb);
            }
        }

        private static int IndexOf(IReadOnlyList<VisualElement> list, VisualElement e)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i] == e)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
