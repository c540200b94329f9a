// Stand-in for UI Toolkit's collection views: BaseVerticalCollectionView, ListView, MultiColumnListView (Columns,
// Column) and TreeView (TreeViewItemData<T>). Rows are made and bound for every item (no virtualisation) on the
// next host tick after Rebuild/RefreshItems/itemsSource changes, as children of the view's scroll content, so they
// can be dumped and clicked. Selection (pointer down on a row, ctrl/shift with Multiple), itemsChosen on a double
// click, and the drag-and-drop callbacks (run by UIHost.DragRow).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    public enum SelectionType
    {
        None,
        Single,
        Multiple
    }

    public enum CollectionVirtualizationMethod
    {
        FixedHeight,
        DynamicHeight
    }

    public enum AlternatingRowBackground
    {
        None,
        ContentOnly,
        All
    }

    public enum DragVisualMode
    {
        None,
        Copy,
        Move,
        Rejected
    }

    public enum DragAndDropPosition
    {
        OverItem,
        BetweenItems,
        OutsideItems
    }

    public struct CanStartDragArgs
    {
        public CanStartDragArgs(VisualElement draggedElement, int id, IEnumerable<int> selectedIds)
        {
            this.draggedElement = draggedElement;
            this.id = id;
            this.selectedIds = selectedIds;
        }

        public VisualElement draggedElement { get; }
        public int id { get; }
        public IEnumerable<int> selectedIds { get; }
    }

    public struct StartDragArgs
    {
        public StartDragArgs(string title, DragVisualMode visualMode)
        {
            this.title = title;
            this.visualMode = visualMode;
        }

        public string title { get; }
        public DragVisualMode visualMode { get; }
    }

    public struct SetupDragAndDropArgs
    {
        internal SetupDragAndDropArgs(VisualElement draggedElement, IEnumerable<int> selectedIds, StartDragArgs startDragArgs)
        {
            this.draggedElement = draggedElement;
            this.selectedIds = selectedIds;
            this.startDragArgs = startDragArgs;
        }

        public VisualElement draggedElement { get; }
        public IEnumerable<int> selectedIds { get; }
        public StartDragArgs startDragArgs { get; }
    }

    public struct HandleDragAndDropArgs
    {
        internal HandleDragAndDropArgs(Vector2 position, object target, int insertAtIndex, int parentId, int childIndex, DragAndDropPosition dropPosition)
        {
            this.position = position;
            this.target = target;
            this.insertAtIndex = insertAtIndex;
            this.parentId = parentId;
            this.childIndex = childIndex;
            this.dropPosition = dropPosition;
        }

        public Vector2 position { get; }
        public object target { get; }
        public int insertAtIndex { get; }
        public int parentId { get; }
        public int childIndex { get; }
        public DragAndDropPosition dropPosition { get; }
    }

    public abstract class BaseVerticalCollectionView : VisualElement
    {
        public static readonly string itemUssClassName = "unity-collection-view__item";
        public static readonly string itemSelectedVariantUssClassName = itemUssClassName + "--selected";

        private IList m_ItemsSource;
        private readonly List<int> m_Selected = new List<int>();
        private readonly List<VisualElement> m_Rows = new List<VisualElement>();
        private bool m_NeedsRebuild;
        private bool m_NeedsRefresh;
        private Func<VisualElement> m_MakeItem;
        private Action<VisualElement, int> m_BindItem;
        private SelectionType m_SelectionType = SelectionType.Single;
        internal readonly ScrollView m_ScrollView = new ScrollView();

        protected BaseVerticalCollectionView()
        {
            AddToClassList("unity-collection-view");
            focusable = true;
            m_ScrollView.AddToClassList("unity-collection-view__scroll-view");
            m_ScrollView.style.flexGrow = 1;
            hierarchy.Add(m_ScrollView);
            m_ScrollView.contentContainer.RegisterCallback<PointerDownEvent>(OnRowPointerDown);
        }

        public event Action<IEnumerable<object>> selectionChanged;
        public event Action<IEnumerable<int>> selectedIndicesChanged;
        public event Action<IEnumerable<object>> itemsChosen;
        public event Func<CanStartDragArgs, bool> canStartDrag;
        public event Func<SetupDragAndDropArgs, StartDragArgs> setupDragAndDrop;
        public event Func<HandleDragAndDropArgs, DragVisualMode> dragAndDropUpdate;
        public event Func<HandleDragAndDropArgs, DragVisualMode> handleDrop;

        public IList itemsSource
        {
            get => m_ItemsSource;
            set
            {
                m_ItemsSource = value;
                RefreshItems();
            }
        }

        public Func<VisualElement> makeItem
        {
            get => m_MakeItem;
            set
            {
                if (value != m_MakeItem)
                {
                    m_MakeItem = value;
                    Rebuild();
                }
            }
        }

        public Action<VisualElement, int> bindItem
        {
            get => m_BindItem;
            set
            {
                m_BindItem = value;
                RefreshItems();
            }
        }

        public float fixedItemHeight { get; set; } = 22f;
        public CollectionVirtualizationMethod virtualizationMethod { get; set; }
        /// <summary>
        /// Only stored: rows get no alternating background class here, as they would in Unity.
        /// </summary>
        public AlternatingRowBackground showAlternatingRowBackgrounds { get; set; }
        public bool reorderable { get; set; }
        public string bindingPath { get; set; }

        public override VisualElement contentContainer => m_ScrollView.contentContainer;

        // ---- rows ----

        /// <summary>Drops the rows; they are made and bound again on the next tick.</summary>
        public void Rebuild() => m_NeedsRebuild = true;

        /// <summary>Binds the rows again on the next tick (rows are added or removed to match the item count).</summary>
        public void RefreshItems() => m_NeedsRefresh = true;

        internal int ItemCount => ItemsForRows?.Count ?? 0;

        /// <summary>The items the rows show, in row order (the tree shows its expanded items).</summary>
        internal virtual IList ItemsForRows => m_ItemsSource;

        internal IReadOnlyList<VisualElement> Rows => m_Rows;

        /// <summary>Makes and binds the rows if a rebuild or refresh is pending (the host does this each tick).</summary>
        internal void EnsureRows()
        {
            if (!m_NeedsRebuild && !m_NeedsRefresh && !m_Rows.Exists(r => r.hierarchy.parent != m_ScrollView.contentContainer))
            {
                return;
            }
            VisualElement content = m_ScrollView.contentContainer;
            // rows taken out from outside (Clear on the view) are made again
            bool rebuild = m_NeedsRebuild || m_Rows.Exists(r => r.hierarchy.parent != content);
            m_NeedsRebuild = m_NeedsRefresh = false;
            if (rebuild)
            {
                content.Clear();
                m_Rows.Clear();
            }
            int count = ItemCount;
            m_Selected.RemoveAll(i => i >= count);
            while (m_Rows.Count > count)
            {
                content.Remove(m_Rows[m_Rows.Count - 1]);
                m_Rows.RemoveAt(m_Rows.Count - 1);
            }
            while (m_Rows.Count < count)
            {
                VisualElement row;
                try
                {
                    row = MakeRow();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    break;
                }
                row.AddToClassList(itemUssClassName);
                m_Rows.Add(row);
                content.Add(row);
            }
            for (int i = 0; i < m_Rows.Count; i++)
            {
                m_Rows[i].EnableInClassList(itemSelectedVariantUssClassName, m_Selected.Contains(i));
                try
                {
                    BindRow(m_Rows[i], i);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>Makes the element for one row (its root).</summary>
        internal virtual VisualElement MakeRow() => m_MakeItem != null ? m_MakeItem() : new Label();

        /// <summary>Binds a row's element(s) to item index.</summary>
        internal virtual void BindRow(VisualElement row, int index)
        {
            if (m_BindItem != null)
            {
                m_BindItem(row, index);
            }
            else if (row is Label label)
            {
                label.text = ItemsForRows[index]?.ToString() ?? "null";
            }
        }

        public VisualElement GetRootElementForIndex(int index) =>
            index >= 0 && index < m_Rows.Count && !m_NeedsRebuild && m_Rows[index].hierarchy.parent == m_ScrollView.contentContainer ? m_Rows[index] : null;

        /// <summary>The row of an element inside this view's content, or -1.</summary>
        internal int RowOf(VisualElement element)
        {
            for (VisualElement e = element; e != null && e != this; e = e.hierarchy.parent)
            {
                int i = m_Rows.IndexOf(e);
                if (i >= 0)
                {
                    return i;
                }
            }
            return -1;
        }

        public virtual int GetIdForIndex(int index) => index;

        public virtual int GetIndexForId(int id) => id;

        // ---- selection ----

        public SelectionType selectionType
        {
            get => m_SelectionType;
            set
            {
                m_SelectionType = value;
                if (value == SelectionType.None)
                {
                    ClearSelection();
                }
                else if (value == SelectionType.Single && m_Selected.Count > 1)
                {
                    SetSelection(m_Selected.First());
                }
            }
        }

        public int selectedIndex
        {
            get => m_Selected.Count == 0 ? -1 : m_Selected.First();
            set => SetSelection(value);
        }

        public IEnumerable<int> selectedIndices => m_Selected.ToList();

        public IEnumerable<object> selectedItems => m_Selected.Select(ItemAt).ToList();

        public IEnumerable<int> selectedIds => m_Selected.Select(GetIdForIndex).ToList();

        internal virtual object ItemAt(int index) => ItemsForRows != null && index >= 0 && index < ItemsForRows.Count ? ItemsForRows[index] : null;

        public void SetSelection(int index)
        {
            if (index < 0)
            {
                ClearSelection();
                return;
            }
            SetSelection(new[] { index });
        }

        public void SetSelection(IEnumerable<int> indices) => SetSelectionInternal(indices, true);

        public void SetSelectionWithoutNotify(IEnumerable<int> indices) => SetSelectionInternal(indices, false);

        public void AddToSelection(int index) => SetSelection(m_Selected.Concat(new[] { index }).ToList());

        public void RemoveFromSelection(int index) => SetSelection(m_Selected.Where(i => i != index).ToList());

        public void ClearSelection()
        {
            if (m_Selected.Count > 0)
            {
                SetSelectionInternal(new int[0], true);
            }
        }

        internal void SetSelectionInternal(IEnumerable<int> indices, bool notify)
        {
            if (indices == null || (m_SelectionType == SelectionType.None && indices.Any()))
            {
                return;
            }
            int count = ItemCount;
            List<int> next = indices.Where(i => i >= 0 && i < count).Distinct().ToList();
            if (m_SelectionType == SelectionType.Single && next.Count > 1)
            {
                next = new List<int> { next.Last() };
            }
            if (next.SequenceEqual(m_Selected))
            {
                return;
            }
            m_Selected.Clear();
            m_Selected.AddRange(next);
            for (int i = 0; i < m_Rows.Count; i++)
            {
                m_Rows[i].EnableInClassList(itemSelectedVariantUssClassName, m_Selected.Contains(i));
            }
            if (notify && ItemsForRows != null)
            {
                selectionChanged?.Invoke(selectedItems);
                selectedIndicesChanged?.Invoke(selectedIndices);
            }
        }

        private int m_Anchor = -1;

        private void OnRowPointerDown(PointerDownEvent evt)
        {
            int index = RowOf(evt.target as VisualElement);
            if (index < 0 || evt.button > 1 || m_SelectionType == SelectionType.None)
            {
                return;
            }
            if (m_SelectionType == SelectionType.Multiple && evt.actionKey)
            {
                if (m_Selected.Contains(index))
                {
                    RemoveFromSelection(index);
                }
                else
                {
                    AddToSelection(index);
                }
            }
            else if (m_SelectionType == SelectionType.Multiple && evt.shiftKey && m_Anchor >= 0)
            {
                int from = Math.Min(m_Anchor, index), to = Math.Max(m_Anchor, index);
                SetSelection(Enumerable.Range(from, to - from + 1));
            }
            else
            {
                m_Anchor = index;
                SetSelection(index);
            }
            if (evt.clickCount == 2 && evt.button == 0)
            {
                itemsChosen?.Invoke(selectedItems);
            }
        }

        // ---- drag and drop (driven by UIHost.DragRow) ----

        internal bool StartDrag(int index, out StartDragArgs args)
        {
            args = new StartDragArgs(string.Empty, DragVisualMode.Move);
            VisualElement row = GetRootElementForIndex(index);
            IEnumerable<int> ids = selectedIds;
            if (canStartDrag != null && !canStartDrag(new CanStartDragArgs(row, GetIdForIndex(index), ids)))
            {
                return false;
            }
            if (canStartDrag == null && !reorderable)
            {
                return false;
            }
            if (setupDragAndDrop != null)
            {
                args = setupDragAndDrop(new SetupDragAndDropArgs(row, ids, args));
            }
            return true;
        }

        internal DragVisualMode Drop(int index, Vector2 position, BaseVerticalCollectionView source)
        {
            var args = new HandleDragAndDropArgs(position, ItemAt(index), index, -1, index, DragAndDropPosition.OverItem);
            DragVisualMode mode = dragAndDropUpdate != null ? dragAndDropUpdate(args) : source == this && reorderable ? DragVisualMode.Move : DragVisualMode.Rejected;
            if (mode == DragVisualMode.Rejected || mode == DragVisualMode.None)
            {
                return mode;
            }
            if (handleDrop != null)
            {
                return handleDrop(args);
            }
            if (source == this && reorderable && m_ItemsSource != null && selectedIndex >= 0)
            {
                object item = m_ItemsSource[selectedIndex];
                m_ItemsSource.RemoveAt(selectedIndex);
                m_ItemsSource.Insert(Math.Min(index, m_ItemsSource.Count), item);
                SetSelection(Math.Min(index, m_ItemsSource.Count - 1));
                RefreshItems();
            }
            return mode;
        }
    }

    public abstract class BaseListView : BaseVerticalCollectionView
    {
        private readonly Label m_Header = new Label();

        protected BaseListView()
        {
            AddToClassList("unity-list-view");
            m_Header.AddToClassList("unity-list-view__header");
            m_Header.style.display = DisplayStyle.None;
            // The header label stays hidden, so headerTitle is never shown here; in Unity it
            // titles the foldout header shown when showFoldoutHeader is on.
            hierarchy.Insert(0, m_Header);
        }

        public string headerTitle
        {
            get => m_Header.text;
            set => m_Header.text = value;
        }

        public bool showBoundCollectionSize { get; set; } = true;
    }

    public class ListView : BaseListView
    {
        public ListView()
        {
        }

        public ListView(IList itemsSource, float itemHeight = -1, Func<VisualElement> makeItem = null, Action<VisualElement, int> bindItem = null)
        {
            if (itemHeight > 0)
            {
                fixedItemHeight = itemHeight;
            }
            this.makeItem = makeItem;
            this.bindItem = bindItem;
            this.itemsSource = itemsSource;
        }
    }

    public class Column
    {
        public string name { get; set; }
        public string title { get; set; }
        public Length width { get; set; }
        public Length minWidth { get; set; }
        public bool stretchable { get; set; }
        public bool visible { get; set; } = true;
        public string bindingPath { get; set; }
        public Func<VisualElement> makeCell { get; set; }
        public Action<VisualElement, int> bindCell { get; set; }
    }

    public class Columns : ICollection<Column>
    {
        private readonly List<Column> m_Columns = new List<Column>();

        internal event Action changed;

        public Column this[int index] => m_Columns[index];

        public Column this[string name] => m_Columns.FirstOrDefault(c => c.name == name);

        public int Count => m_Columns.Count;
        public bool IsReadOnly => false;

        public void Add(Column item)
        {
            m_Columns.Add(item);
            changed?.Invoke();
        }

        public void Insert(int index, Column column)
        {
            m_Columns.Insert(index, column);
            changed?.Invoke();
        }

        public bool Remove(Column item)
        {
            bool removed = m_Columns.Remove(item);
            changed?.Invoke();
            return removed;
        }

        public void Clear()
        {
            m_Columns.Clear();
            changed?.Invoke();
        }

        public bool Contains(Column item) => m_Columns.Contains(item);
        public void CopyTo(Column[] array, int arrayIndex) => m_Columns.CopyTo(array, arrayIndex);
        public IEnumerator<Column> GetEnumerator() => m_Columns.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Each row is a row container holding one cell per column, made by makeCell and bound by bindCell.</summary>
    public class MultiColumnListView : BaseListView
    {
        private readonly VisualElement m_HeaderRow = new VisualElement();

        public MultiColumnListView() : this(new Columns())
        {
        }

        public MultiColumnListView(Columns columns)
        {
            AddToClassList("unity-multi-column-view");
            m_HeaderRow.AddToClassList("unity-multi-column-header");
            m_HeaderRow.style.flexDirection = FlexDirection.Row;
            hierarchy.Insert(hierarchy.IndexOf(m_ScrollView), m_HeaderRow);
            this.columns = columns;
            columns.changed += () =>
            {
                RebuildHeader();
                Rebuild();
            };
            RebuildHeader();
        }

        public Columns columns { get; }

        private void RebuildHeader()
        {
            m_HeaderRow.Clear();
            // Every column gets a header label here, even one with visible set to false, unlike
            // Unity, which hides columns that are not visible.
            foreach (Column c in columns)
            {
                var title = new Label(c.title) { name = c.name };
                title.AddToClassList("unity-multi-column-header__column");
                m_HeaderRow.Add(title);
            }
        }

        internal override VisualElement MakeRow()
        {
            var row = new VisualElement();
            row.AddToClassList("unity-multi-column-view__row-container");
            row.style.flexDirection = FlexDirection.Row;
            // Every column gets a cell here whatever its visible flag, and minWidth is ignored;
            // only width and stretchable shape the cell.
            foreach (Column c in columns)
            {
                var cell = new VisualElement { name = c.name };
                cell.AddToClassList("unity-multi-column-view__cell");
                if (c.width != default(Length))
                {
                    cell.style.width = c.width;
                }
                cell.style.flexGrow = c.stretchable ? 1 : 0;
                cell.Add(c.makeCell != null ? c.makeCell() : new Label());
                row.Add(cell);
            }
            return row;
        }

        internal override void BindRow(VisualElement row, int index)
        {
            int i = 0;
            foreach (Column c in columns)
            {
                if (i >= row.childCount)
                {
                    break;
                }
                VisualElement cell = row[i++][0];
                try
                {
                    if (c.bindCell != null)
                    {
                        c.bindCell(cell, index);
                    }
                    else if (cell is Label label)
                    {
                        label.text = ItemsForRows[index]?.ToString() ?? "null";
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    internal interface ITreeViewItem
    {
        int id { get; }
        object data { get; }
        IEnumerable<ITreeViewItem> childItems { get; }
    }

    public readonly struct TreeViewItemData<T> : ITreeViewItem
    {
        private readonly List<TreeViewItemData<T>> m_Children;

        public TreeViewItemData(int id, T data, List<TreeViewItemData<T>> children = null)
        {
            this.id = id;
            this.data = data;
            m_Children = children ?? new List<TreeViewItemData<T>>();
        }

        public int id { get; }
        public T data { get; }
        public IEnumerable<TreeViewItemData<T>> children => m_Children ?? new List<TreeViewItemData<T>>();

        object ITreeViewItem.data => data;
        IEnumerable<ITreeViewItem> ITreeViewItem.childItems => children.Cast<ITreeViewItem>();
    }

    /// <summary>Rows are the expanded items in depth-first order; each row holds an expand toggle and the made item.</summary>
    public class TreeView : BaseVerticalCollectionView
    {
        private readonly List<ITreeViewItem> m_Roots = new List<ITreeViewItem>();
        private readonly HashSet<int> m_Expanded = new HashSet<int>();
        private List<(ITreeViewItem item, int depth)> m_Visible = new List<(ITreeViewItem, int)>();

        public TreeView()
        {
            AddToClassList("unity-tree-view");
        }

        public bool autoExpand { get; set; }

        public void SetRootItems<T>(IList<TreeViewItemData<T>> rootItems)
        {
            m_Roots.Clear();
            m_Roots.AddRange(rootItems.Cast<ITreeViewItem>());
            UpdateVisible();
            Rebuild();
        }

        private void UpdateVisible()
        {
            var ids = selectedIds.ToList();
            m_Visible = new List<(ITreeViewItem, int)>();
            foreach (ITreeViewItem root in m_Roots)
            {
                AddVisible(root, 0);
            }
            SetSelectionWithoutNotify(ids.Select(GetIndexForId).Where(i => i >= 0));
        }

        private void AddVisible(ITreeViewItem item, int depth)
        {
            m_Visible.Add((item, depth));
            if (autoExpand || m_Expanded.Contains(item.id))
            {
                foreach (ITreeViewItem child in item.childItems)
                {
                    AddVisible(child, depth + 1);
                }
            }
        }

        internal override IList ItemsForRows => m_Visible.Select(v => v.item.data).ToList();

        private static IEnumerable<ITreeViewItem> All(IEnumerable<ITreeViewItem> items) =>
            items.SelectMany(i => new[] { i }.Concat(All(i.childItems)));

        public T GetItemDataForIndex<T>(int index) => (T)m_Visible[index].item.data;

        public T GetItemDataForId<T>(int id)
        {
            ITreeViewItem item = All(m_Roots).FirstOrDefault(i => i.id == id);
            return item == null ? default : (T)item.data;
        }

        public override int GetIdForIndex(int index) => index >= 0 && index < m_Visible.Count ? m_Visible[index].item.id : -1;

        public override int GetIndexForId(int id) => m_Visible.FindIndex(v => v.item.id == id);

        public void ExpandItem(int id, bool expandAllChildren = false)
        {
            m_Expanded.Add(id);
            if (expandAllChildren)
            {
                ITreeViewItem item = All(m_Roots).FirstOrDefault(i => i.id == id);
                foreach (ITreeViewItem child in item == null ? new ITreeViewItem[0] : All(item.childItems))
                {
                    m_Expanded.Add(child.id);
                }
            }
            UpdateVisible();
            RefreshItems();
        }

        public void CollapseItem(int id, bool collapseAllChildren = false)
        {
            // The collapseAllChildren argument is ignored here, so only this id is collapsed and
            // its descendants keep their expanded state, unlike Unity, which also collapses them
            // when the argument is true.
            m_Expanded.Remove(id);
            UpdateVisible();
            RefreshItems();
        }

        internal override VisualElement MakeRow()
        {
            var row = new VisualElement();
            row.AddToClassList("unity-tree-view__item");
            row.style.flexDirection = FlexDirection.Row;
            var toggle = new Toggle();
            toggle.AddToClassList("unity-tree-view__item-toggle");
            toggle.RegisterValueChangedCallback(evt =>
            {
                int id = GetIdForIndex(RowOf(toggle));
                if (evt.newValue)
                {
                    ExpandItem(id);
                }
                else
                {
                    CollapseItem(id);
                }
                evt.StopPropagation();
            });
            var indents = new VisualElement();
            indents.AddToClassList("unity-tree-view__item-indents");
            var content = new VisualElement();
            content.AddToClassList("unity-tree-view__item-content");
            content.style.flexGrow = 1;
            content.Add(base.MakeRow());
            row.Add(indents);
            row.Add(toggle);
            row.Add(content);
            return row;
        }

        internal override void BindRow(VisualElement row, int index)
        {
            (ITreeViewItem item, int depth) = m_Visible[index];
            row[0].style.width = depth * 15;
            var toggle = (Toggle)row[1];
            toggle.SetValueWithoutNotify(m_Expanded.Contains(item.id) || autoExpand);
            toggle.style.visibility = item.childItems.Any() ? Visibility.Visible : Visibility.Hidden;
            base.BindRow(row[2][0], index);
        }
    }
}
